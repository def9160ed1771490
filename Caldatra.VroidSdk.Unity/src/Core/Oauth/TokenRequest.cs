using System;

namespace Caldatra.VroidSdk.Oauth
{
    /// <summary>
    /// A token request prepared by Client. Nothing is sent until GetTokenAsync is called; the
    /// outcome arrives through the callbacks given to Client.
    /// </summary>
    public sealed class TokenRequest
    {
        private readonly Action _start;

        internal TokenRequest(Action start)
        {
            _start = start;
        }

        /// <summary>
        /// Starts the request. Failures of the request itself go to the error callback; a stored
        /// account that cannot be read throws here.
        /// </summary>
        public void GetTokenAsync()
        {
            _start();
        }
    }
}
