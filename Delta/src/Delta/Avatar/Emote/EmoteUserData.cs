/*
 * A serialized asset holding a list of emote IDs; EmoteIDs returns the stored list itself, not a
 * copy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Avatar.Emote
{
    public class EmoteUserData : ScriptableObject
    {
        [SerializeField] private List<int> emoteIDList = new List<int>();

        public List<int> EmoteIDs { get { return emoteIDList; } }
    }
}
