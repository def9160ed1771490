namespace Delta.Sound
{
    public class AudioConst
    {
        public const float MIXER_PITCH_DEFAULT  = 1.0f;     //Mixer Pitch Default
        public const float MIXER_PITCH_MIN      = 0.01f;    //Mixer Pitch Min
        public const float MIXER_PITCH_MAX      = 10.0f;    //Mixer Pitch Max

        /// <summary>
        /// Volume values are in decibels, where -80 is the mixer's silent floor and 0 is unity
        /// gain.
        /// </summary>
        public const float MIXER_VOLUME_DEFAULT = -6.0f;    //Mixer Volume Default
        public const float MIXER_VOLUME_MIN     = -80.0f;   //Mixer Volume Min
        public const float MIXER_VOLUME_MAX     = 0.0f;     //Mixer Volume Max

        /// <summary>
        /// These are the names of parameters exposed on the audio mixer and must match them
        /// exactly.
        /// </summary>
        public const string PITCH_STR = "Pitch";
        public const string VOLUME_STR = "Volume";

        //ローカルリソースパス
        public const string LOCAL_RESOURCE_AMIXER_PATH = "Sound/";
        /// <summary>
        /// These paths are relative to a Resources folder and are used with Resources.Load.
        /// </summary>
        public const string LOCAL_RESOURCE_ACLIP_PATH = "Sound/Clips";
        public const string LOCAL_RESOURCE_ASOURCE_PATH = "Sound/Prefab";

        /// <summary>
        /// Limits the number of pooled AudioSources.
        /// </summary>
        public const int AUDIO_SOURCE_POOL_LIMIT = 10;
    }
}
