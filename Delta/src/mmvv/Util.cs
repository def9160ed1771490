using UnityEngine;

namespace mmvv
{
    /// <summary>
    /// Sample conversions of the voice engine. Float samples run from -1 to 1; 16-bit samples are
    /// little endian.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// -20 dB gives 0.1, 0 dB gives 1.
        /// </summary>
        public static float DecibelToLinear(float db)
        {
            return Mathf.Pow(10f, db / 20f);
        }

        /// <summary>
        /// Values outside -1..1 are clipped.
        /// </summary>
        public static short FloatToS16(float v)
        {
            return (short)(Mathf.Clamp(v, -1f, 1f) * short.MaxValue);
        }

        public static float S16ToFloat(short v)
        {
            return v / (float)short.MaxValue;
        }

        /// <summary>
        /// Reads len bytes of 16-bit samples from offset, so len / 2 floats come back.
        /// </summary>
        public static float[] BytesToFloat(byte[] bytes, int offset, int len)
        {
            var samples = new float[len / 2];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = S16ToFloat((short)MrsGen.get_u16(bytes, (uint)(offset + i * 2)));
            }
            return samples;
        }
    }
}//namespace mmvv
