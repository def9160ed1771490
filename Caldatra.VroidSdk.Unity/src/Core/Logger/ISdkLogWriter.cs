using System;

namespace Caldatra.VroidSdk.Logger
{
    /// <summary>
    /// Destination of the SDK's log lines.
    /// </summary>
    public interface ISdkLogWriter
    {
        void Log(object message);
        void LogException(Exception e);
    }
}
