/*
 * Exception that carries only a message, raised when an API is used before initialization.
 */
using System;

namespace Caldatra.VroidSdk.Api.Legacy
{
    /// <summary>
    /// API が初期化されていない時に発生する例外
    /// </summary>
    public class UnInitializedApiException : Exception
    {
        public UnInitializedApiException(string message) : base(message) { }
    }
}
