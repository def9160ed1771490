// Part of the plain engine stand-in (assembly UnityEngine): the engine's AudioClip, a block of PCM
// samples kept in memory (interleaved floats). Nothing is played or decoded from files.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] m_Data;

        /// <summary>Length in samples per channel.</summary>
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        /// <summary>Length in seconds.</summary>
        public float length { get { return (float)samples / frequency; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.channels = channels;
            clip.frequency = frequency;
            clip.m_Data = new float[lengthSamples * channels];
            return clip;
        }

        /// <summary>Reads data.Length floats from offsetSamples on, wrapping past the end to the start.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples >= samples) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) data[i] = m_Data[(start + i) % m_Data.Length];
            return true;
        }

        /// <summary>Writes data from offsetSamples on, wrapping past the end to the start.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples >= samples) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) m_Data[(start + i) % m_Data.Length] = data[i];
            return true;
        }
    }
}
