// Part of the plain engine stand-in (assembly UnityEngine): the engine's AudioSettings. There is no
// output device; the mixer rate is the engine's usual default.
namespace UnityEngine
{
    public static class AudioSettings
    {
        private static int s_OutputSampleRate = 48000;

        public static int outputSampleRate { get { return s_OutputSampleRate; } }
    }
}
