/*
 * Holds saved values in two serializable containers, one for integers and one for strings, each
 * keyed by a string.
 */
using static Delta.Utility.JsonUtilityExtensions;
using UnityEngine;

namespace Delta.SaveData
{
    [System.Serializable]
    public class UserSaveData
    {
        public Serialization<string, int> DataInt = new Serialization<string, int>();
        public Serialization<string, string> DataStr = new Serialization<string, string>();
    }
}
