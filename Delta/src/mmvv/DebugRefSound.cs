using UnityEngine;

namespace mmvv
{
    /// <summary>
    /// Reference tone played into the first receive buffer while MMVVEngine.enableDebugRefSound is
    /// set: a 1 kHz sine at the mic rate, one sample a call.
    /// </summary>
    public static class DebugRefSound
    {
        const float Frequency = 1000f;
        const float Volume = 0.2f;
        static double phase;

        public static float GetNextSample()
        {
            phase += 2 * Mathf.PI * Frequency / MMVVEngine.micFrequency;
            if (phase > 2 * Mathf.PI) phase -= 2 * Mathf.PI;
            return (float)System.Math.Sin(phase) * Volume;
        }
    }
}//namespace mmvv
