using UnityEngine;

namespace IwSdk.Common
{
    /// <summary>
    /// Log of the gimmick runtime; writes through the engine's Debug log.
    /// </summary>
    public static class IWLog
    {
        //--------------------------------------------------------------
        public static ulong EnabledCategories = ulong.MaxValue;     //出すログの種類（ビット）

        //--------------------------------------------------------------
        public static void Log(object message)
        {
            // Log and the one-argument Warning ignore EnabledCategories and always write.
            Debug.Log(message);
        }

        //--------------------------------------------------------------
        public static void Warning(object message)
        {
            Debug.LogWarning(message);
        }

        // category のビットが EnabledCategories に入っている時だけ出す
        public static void Warning(object message, ulong category)
        {
            // A category of 0 never logs. A category with several bits logs if any one of them is
            // enabled.
            if ((EnabledCategories & category) != 0)
            {
                Debug.LogWarning(message);
            }
        }
    }
}
