/*
 * A scene component, found or created on first use, that hosts the request coroutines started by
 * UnityWebRequestConnection.
 */
using UnityEngine;

namespace Caldatra.VroidSdk.Unity.Networking
{
    internal class HttpConnectionBehavior : MonoBehaviour
    {
        private static HttpConnectionBehavior s_instance;

        public static HttpConnectionBehavior Instance
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed instance as null, so a new
                // one is then found or created.
                if (s_instance == null)
                {
                    s_instance = FindObjectOfType<HttpConnectionBehavior>();

                    // create a new instance
                    if (s_instance == null)
                    {
                        s_instance = new GameObject(System.Guid.NewGuid().ToString()).AddComponent<HttpConnectionBehavior>();
                    }
                }

                return s_instance;
            }
        }
    }
}
