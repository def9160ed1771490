/*
 * Plays a sound by path through the shared audio manager, without a fade-in.
 */
using UnityEngine;

namespace Delta.Sound
{
    public class AnimationSePlayer : MonoBehaviour
    {
        private void PlaySE(string soundPath)
        {
            IWAudioManager.Instance.PlaySound(soundPath);
        }
    }
}
