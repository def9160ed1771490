/*
 * Plays one sound through the shared audio manager when the object is enabled. It plays either at
 * once or after a delay run by a coroutine, with a configurable fade-in time.
 */
using UnityEngine;

namespace Delta.Sound
{
    public class ActiveSePlayer : MonoBehaviour
    {
        [SerializeField]
        private string soundPath = string.Empty;
        [SerializeField]
        private float delaySeconds;
        [SerializeField]
        private float fadeInTime;

        void OnEnable()
        {
            // A delay of zero or less plays in the same OnEnable call.
            if (delaySeconds > 0.0f)
            {
                StartCoroutine(Delay());
            }
            else
            {
                PlaySE();
            }
        }

        void OnDisable()
        {
            // Stopping coroutines cancels a pending delayed play, so disabling the object before
            // the delay ends plays nothing.
            StopAllCoroutines();
        }

        private System.Collections.IEnumerator Delay()
        {
            yield return new WaitForSeconds(delaySeconds);
            PlaySE();
        }

        private void PlaySE()
        {
            IWAudioManager.Instance.PlaySound(soundPath, fadeInTime);
        }
    }
}
