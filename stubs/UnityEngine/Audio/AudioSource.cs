// Part of the plain engine stand-in (assembly UnityEngine): the engine's AudioSource. No sound is
// output; the play head moves with engine time (Time.time) at the clip's frequency, so timeSamples,
// isPlaying and looping behave as they would while playing; a one-shot counts as playing for its clip's length.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        private float m_OneShotEnd = float.NegativeInfinity;
        private bool m_Playing;
        private int m_StartSample;   // play head when m_StartTime was taken
        private float m_StartTime;

        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; m_Playing = false; m_StartSample = 0; }
        }

        public bool isPlaying { get { Advance(); return m_Playing || Time.time < m_OneShotEnd; } }

        public int timeSamples
        {
            get { Advance(); return m_StartSample; }
            set
            {
                int length = m_Clip != null ? m_Clip.samples : 0;
                m_StartSample = value < 0 || value >= length ? 0 : value;
                m_StartTime = Time.time;
            }
        }

        public void Play()
        {
            // A source without a clip plays too: it outputs what its object's OnAudioFilterRead filters make.
            Advance();
            m_Playing = true;
            m_StartTime = Time.time;
        }

        public void Stop()
        {
            m_Playing = false;
            m_StartSample = 0;
            m_OneShotEnd = float.NegativeInfinity;
        }

        public void Pause()
        {
            Advance();
            m_Playing = false;
        }

        public void UnPause()
        {
            if (m_Clip == null || m_Playing) return;
            m_Playing = true;
            m_StartTime = Time.time;
        }

        /// <summary>Plays a clip once over the current one: the source counts as playing until it has run out.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null) m_OneShotEnd = Mathf.Max(m_OneShotEnd, Time.time + clip.length);
        }

        private void Advance()
        {
            if (!m_Playing || m_Clip == null) return;
            float now = Time.time;
            long pos = m_StartSample + (long)((now - m_StartTime) * m_Clip.frequency);
            m_StartTime = now;
            if (pos < m_Clip.samples)
            {
                m_StartSample = (int)pos;
            }
            else if (loop)
            {
                m_StartSample = (int)(pos % m_Clip.samples);
            }
            else
            {
                m_Playing = false;
                m_StartSample = 0;
            }
        }
    }
}
