/*
 * Fixed strings for a streaming speech-to-text exchange: RequestConstants holds command names and
 * ResponseConstants holds reply type names. As consts they are compiled into each place that uses
 * them.
 */
namespace StreamingSTT
{
    class RequestConstants
    {
        public const string SetLanguage = "SET_LANGUAGE";
        public const string SetSamplingRate = "SET_SAMPLING_RATE";
        public const string EndStream = "END_STREAM";
        public const string EndSession = "END_SESSION";
    }

    class ResponseConstants
    {
        public const string LanguageReady = "LANGUAGE_READY";
        public const string SamplingRateReady = "SAMPLING_RATE_READY";
        public const string RecognitionResult = "RECOGNITION_RESULT";
        public const string RecognitionError = "RECOGNITION_ERROR";
    }
}
