/*
 * OpenBrowserWindow starts an HttpListener on the redirect URI's scheme, host, port and path, and
 * only then opens the sign-in URL. When one request arrives, OnCallback reads code and state from
 * its query and answers with a short page. It then hands the code to the stored success callback,
 * or an InvalidCallbackUrlException to the failure callback. CleanUp closes the listener, which
 * also ends the pending wait.
 */
using System;
using System.Net;
using System.Text;
using Caldatra.VroidSdk.Oauth;
using UnityEngine;

namespace Caldatra.VroidSdk.Browser
{
    /// <summary>
    /// Desktop sign-in: opens the sign-in page in the system browser and waits on the redirect
    /// URI (a local address) for the browser to come back with the code and state. A reply whose
    /// state is not the client's fails; a code can also be typed in through OnRegisterCode.
    /// </summary>
    sealed class WindowsDesktopBrowser : IManualCodeRegistrable
    {
        /// <summary>
        /// Compared exactly, case included, with the state value in the callback query.
        /// </summary>
        private readonly string _state;
        private readonly string _redirectUri;
        /// <summary>
        /// At most one listener is open at a time. The field is null whenever nothing is listening.
        /// </summary>
        private HttpListener _listener;
        private Action<string> _onRegistered;
        private Action<Exception> _onFailed;

        public WindowsDesktopBrowser(string state, string redirectUri)
        {
            _state = state;
            _redirectUri = redirectUri;
        }

        public void OpenBrowserWindow(string url, Action<string> onRegisterCodeReceived, Action<Exception> onFailed)
        {
            // The success callback is stored before CleanUp and before the listener starts. So a
            // typed-in code can still reach it through OnRegisterCode even when listening fails.
            // CleanUp closes any listener left from an earlier call.
            _onRegistered = onRegisterCodeReceived;
            CleanUp();
            try
            {
                var redirect = new Uri(_redirectUri);
                _listener = new HttpListener();
                _listener.Prefixes.Add(redirect.GetLeftPart(UriPartial.Authority) + redirect.AbsolutePath.TrimEnd('/') + "/");
                _listener.Start();
                // The listener is passed as state so OnCallback ends the wait on the instance that
                // started it, even after CleanUp has nulled or replaced _listener.
                _listener.BeginGetContext(OnCallback, _listener);
            }
            catch (Exception e)
            {
                // This closes a listener that was created but could not start, for example when
                // the prefix is refused.
                CleanUp();
                onFailed?.Invoke(e);
                return;
            }
            // The failure callback is kept only once listening works. On the error path above, the
            // parameter is invoked directly.
            _onFailed = onFailed;
            Application.OpenURL(url);
        }

        private void OnCallback(IAsyncResult result)
        {
            var listener = (HttpListener)result.AsyncState;
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
            }
            catch (Exception)
            {
                // The listener was stopped by CleanUp.
                return;
            }

            var urlQuery = new AuthCodeUrlQuery();
            // For "?code=a%2Fb&state=x", the code is "a/b" and the state is "x". Splitting at the
            // first '=' keeps later '=' inside the value. A key without '=' gets "". A repeated
            // key keeps its last value. '+' is not turned into a space.
            foreach (var pair in context.Request.Url.Query.TrimStart('?').Split('&'))
            {
                var kv = pair.Split(new[] { '=' }, 2);
                var value = kv.Length == 2 ? Uri.UnescapeDataString(kv[1]) : "";
                if (kv[0] == "code") urlQuery.AuthCode = value;
                else if (kv[0] == "state") urlQuery.State = value;
            }
            // The page is written before the check, so the browser tab gets an answer whether or
            // not the code is accepted.
            var body = Encoding.UTF8.GetBytes("<html><body>You can close this window.</body></html>");
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();

            // A reply with no state parameter leaves State unset, so it fails this comparison too.
            if (string.IsNullOrEmpty(urlQuery.AuthCode) || urlQuery.State != _state)
            {
                _onFailed?.Invoke(new InvalidCallbackUrlException(context.Request.Url.ToString()));
                return;
            }
            // This runs on the thread completing the listener's asynchronous wait, not necessarily
            // Unity's main thread, so both callbacks run there as well.
            _onRegistered?.Invoke(urlQuery.AuthCode);
        }

        public void CleanUp()
        {
            // A second CleanUp, or one before any OpenBrowserWindow, does nothing.
            if (_listener == null)
            {
                return;
            }
            // Closing aborts the pending BeginGetContext, which makes EndGetContext in OnCallback
            // throw.
            _listener.Close();
            _listener = null;
        }

        /// <summary>
        /// This skips the state check. Before OpenBrowserWindow has stored a callback, the code is
        /// dropped.
        /// </summary>
        public void OnRegisterCode(string authCode)
        {
            _onRegistered?.Invoke(authCode);
        }
    }
}
