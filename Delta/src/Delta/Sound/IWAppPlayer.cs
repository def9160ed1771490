/*
 * Audio player that runs base Awake setup, then marks itself APP type.
 */
using UnityEngine;

namespace Delta.Sound
{
    public class IWAppPlayer : IWAudioPlayer
    {
        protected override void Awake()
        {
            base.Awake();

            audioType = AudioType.APP;
        }
    }
}
