/*
 * Mixes voice audio from MMVV engines into the output buffer of this object's AudioSource.
 * Initialize must run first: it caches the service manager and starts a looping AudioSource, and
 * until then the filter callback returns without touching the buffer. On each callback the buffer
 * is zeroed, then the samples of each engine in connectionTypes1 are added, plus those of
 * connectionTypes2 engines that are transmitting at that moment. Each engine's samples are scaled
 * by the shared output volume.
 */
using System.Collections.Generic;
using mmvv;
using UnityEngine;

namespace Delta.Core.Utility
{
    /// <summary>
    /// Plays the voice of MMVV engines through the AudioSource on its object: every engine of
    /// connectionTypes1, and of connectionTypes2 only the one that transmits (the channel the user
    /// talks in).
    /// </summary>
    public class MMVVAudioController : MonoBehaviour
    {
        public List<MMVVServiceManager.ConnectionType> connectionTypes1 = new List<MMVVServiceManager.ConnectionType>();
        public List<MMVVServiceManager.ConnectionType> connectionTypes2 = new List<MMVVServiceManager.ConnectionType>();

        MMVVServiceManager serviceManager_;
        float outputVolume_ = 1f;
        float[] work_;

        /// <summary>
        /// Starts the AudioSource whose filter callback pulls the engines' samples.
        /// </summary>
        public void Initialize()
        {
            serviceManager_ = MMVVServiceManager.Instance;
            var source = GetComponent<AudioSource>();
            if (source == null) source = gameObject.AddComponent<AudioSource>();
            source.loop = true;
            if (!source.isPlaying) source.Play();
        }

        public void ClearConnectionTypes()
        {
            connectionTypes1.Clear();
            connectionTypes2.Clear();
        }

        public void SetOutputVolume(float volume)
        {
            outputVolume_ = volume;
        }

        void OnAudioFilterRead(float[] data, int channels)
        {
            if (serviceManager_ == null) return;
            // The scratch array is reallocated only when the buffer size changes, and it holds one
            // engine's samples at a time.
            if (work_ == null || work_.Length != data.Length) work_ = new float[data.Length];
            // Zeroing first means empty lists or null engines give silence.
            for (int i = 0; i < data.Length; i++) data[i] = 0f;
            foreach (var type in connectionTypes1)
            {
                Mix(serviceManager_.GetMMVVEngine(type), data, channels);
            }
            foreach (var type in connectionTypes2)
            {
                var engine = serviceManager_.GetMMVVEngine(type);
                if (engine != null && engine.IsTransmitting()) Mix(engine, data, channels);
            }
        }

        void Mix(MMVVEngine engine, float[] data, int channels)
        {
            if (engine == null) return;
            // Cleared per engine so that samples an engine leaves unwritten are zero rather than
            // the previous engine's values.
            System.Array.Clear(work_, 0, work_.Length);
            engine.ReadMixedPlaybackSamples(work_, channels);
            // Engines are summed. For example, two engines at 0.6 with volume 1 give 1.2.
            for (int i = 0; i < data.Length; i++) data[i] += work_[i] * outputVolume_;
        }
    }
}
