using System;

namespace Caldatra.VroidSdk.Oauth
{
    /// <summary>
    /// Shows the platform's sign-in page and hands back the authorization code it returns.
    /// </summary>
    public interface IBrowserControllable
    {
        void OpenBrowserWindow(string url, Action<string> onRegisterCodeReceived, Action<Exception> onFailed);
        /// <summary>
        /// Called once the flow has ended, whether or not it succeeded.
        /// </summary>
        void CleanUp();
    }
}
