/*
 * Opens the login URL in the system browser and holds the code callback. A code entered by hand
 * through OnRegisterCode is handed to that callback.
 */
using System;
using UnityEngine;

namespace Caldatra.VroidSdk.Browser
{
    public class RegisterCodeFailedException: Exception {
        public RegisterCodeFailedException(string message) : base(message) { }
    }
    public class RegisterCodeCancelException: Exception {
        public RegisterCodeCancelException(string message) : base(message) { }
    }
}

namespace Caldatra.VroidSdk.Browser
{
    sealed class DefaultBrowser : Oauth.IBrowserControllable, IManualCodeRegistrable
    {
        /// <summary>
        /// Holds the callback from the latest OpenBrowserWindow call; a new call replaces it.
        /// </summary>
        Action<string> _onRegistered;

        public void OpenBrowserWindow(string url, Action<string> onRegisterCodeReceived, Action<Exception> onFailed)
        {
            // The failure callback is not stored, so this class never reports errors through it.
            _onRegistered = onRegisterCodeReceived;
            Application.OpenURL(url);
        }

        public void CleanUp() { }
        /// <summary>
        /// Does nothing if no browser window has been opened yet.
        /// </summary>
        public void OnRegisterCode(string authCode) { _onRegistered?.Invoke(authCode); }
    }
}
