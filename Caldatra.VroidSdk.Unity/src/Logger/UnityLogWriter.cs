/*
 * Routes SDK log messages and exceptions to Unity's console through Debug.Log and
 * Debug.LogException.
 */
using System;
using Caldatra.VroidSdk.Logger;
using UnityEngine;
using Object = System.Object;

namespace Caldatra.VroidSdk.Unity.Logger
{
    public class UnityLogWriter : ISdkLogWriter
    {
        public void Log(Object message)
        {
            Debug.Log(message);
        }

        public void LogException(Exception e)
        {
            Debug.LogException(e);
        }
    }
}
