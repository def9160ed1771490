/*
 * Adapts a legacy IAuthenticateSession to IBrowserControllable. Opening the browser stores the
 * code callback and asks the session to open the URL with the current RedirectUri.
 */
using System;
using Caldatra.VroidSdk.Oauth;

namespace Caldatra.VroidSdk.Unity.Oauth.Legacy
{
    [Obsolete("BrowserAuthorizer is deprecated. Please use IBrowserControllable")]
    class BrowserAuthorizer: IBrowserControllable
    {
        private IAuthenticateSession _session;
        
        /// <summary>
        /// Set by OpenBrowserWindow and invoked by the legacy RegisterCode, so it stays null until
        /// a browser window has been opened.
        /// </summary>
        public Action<string> OnRegisterCode { get; private set; }
        
        public string RedirectUri { get; set; }

        public BrowserAuthorizer(IAuthenticateSession session)
        {
            _session = session;
        }

        public void CleanUp()
        {
            _session.CleanUp();
        }

        public void OpenBrowserWindow(string url, Action<string> onRegisterCodeReceived, Action<Exception> onFailed)
        {
            OnRegisterCode = onRegisterCodeReceived;
            _session.OpenURL(url, RedirectUri);
        }
    }
}
