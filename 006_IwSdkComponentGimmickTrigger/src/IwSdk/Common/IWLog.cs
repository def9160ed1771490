using UnityEngine;

namespace IwSdk.Common
{
    /// <summary>
    /// Log of the gimmick runtime; writes through the engine's Debug log.
    /// </summary>
    public static class IWLog
    {
        //--------------------------------------------------------------
        public static void Log(object message)
        {
            Debug.Log(message);
        }

        //--------------------------------------------------------------
        public static void Warning(object message)
        {
            Debug.LogWarning(message);
        }
    }
}
