/*
 * Obsolete login session that opens the URL in the system browser.
 */
using System;

using UnityEngine;

using Caldatra.VroidSdk.Unity.Oauth.Legacy;

namespace Caldatra.VroidSdk.Legacy
{
    [Obsolete("AuthenticateSessionDefault is deprecated. Please use BrowserProvider")]
    class AuthenticateSessionDefault : IAuthenticateSession
    {
        public void OpenURL(string url, string urlScheme)
        {
            Application.OpenURL(url);
        }
        /// <summary>
        /// Has nothing to release.
        /// </summary>
        public void CleanUp() { }
    }
}
