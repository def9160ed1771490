using System;
using Caldatra.VroidSdk.Unity.Logger;

namespace Caldatra.VroidSdk.Logger
{
    /// <summary>
    /// The SDK's log: lines go to the engine's log through UnityLogWriter.
    /// </summary>
    public static class SdkLogger
    {
        private static readonly ISdkLogWriter s_writer = new UnityLogWriter();

        public static void Log(object message)
        {
            s_writer.Log(message);
        }

        public static void LogException(Exception e)
        {
            s_writer.LogException(e);
        }
    }
}
