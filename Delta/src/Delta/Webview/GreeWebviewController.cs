/*
 * Implements WebviewObjectBase with a WebViewObject component on a new GameObject.
 * LoadCanvasWebView creates the component and hands it to onInitialized. It then sets a top margin
 * and visibility, loads the optional URL, and sets isWebviewInitialized. LoadUrl and Reload
 * require that flag, and GoBack and GoForward also require a component reference. Close clears
 * both, after which those calls return early.
 */
using System;
using UnityEngine;

namespace Delta.Webview
{
    public class GreeWebviewController : WebviewObjectBase
    {
        private WebViewObject greeObject_;

        /// <summary>
        /// Canvas上にWebViewを生成する
        /// </summary>
        public override void LoadCanvasWebView(string url = null, Action<UnityEngine.Object> onInitialized = null, GameObject preLoaded = null, Transform parent = null)
        {
            GameObject webViewObject = new GameObject("GreeWebViewObject");
            greeObject_ = webViewObject.AddComponent<WebViewObject>();
            if (onInitialized != null)
            {
                // The callback runs before the margins, visibility and first URL are applied, so
                // it receives the component before any page is requested.
                onInitialized(greeObject_);
            }

            // Only the top edge is inset, by WebviewControl.DEFAULT_HEADER_PIXEL truncated to an
            // int.
            greeObject_.SetMargins(0, (int)WebviewControl.DEFAULT_HEADER_PIXEL, 0, 0, false);
            greeObject_.SetVisibility(true);

            if (!string.IsNullOrEmpty(url))
            {
                greeObject_.LoadURL(url);
            }

            if (parent != null)
            {
                webViewObject.transform.SetParent(parent);
            }
            isWebviewInitialized = true;
        }

        public override void Close()
        {
            isWebviewInitialized = false;
            greeObject_ = null;
        }

        /// <summary>
        /// Graphic Rayrcast TargetのRectTransform等に合わせて
        /// WebViewサイズを合わせる
        /// </summary>
        public override void Resize(float width, float height)
        {
            // WebView for Windows doesn't support canvas.
        }

        public override void LoadUrl(string url)
        {
            if (!isWebviewInitialized)
            {
                return;
            }
            this.greeObject_?.LoadURL(url);
            Debug.Log("[GreeWebview.LoadUrl]");
        }

        public override void Reload()
        {
            if (!isWebviewInitialized)
            {
                return;
            }
            this.greeObject_?.Reload();
            Debug.Log("[GreeWebview.Reload]");
        }

        public override void GoBack()
        {
            if (!isWebviewInitialized || this.greeObject_ == null)
            {
                return;
            }
            // Navigation is attempted only when the view reports history in that direction.
            if (this.greeObject_.CanGoBack())
            {
                this.greeObject_.GoBack();
            }
        }

        public override void GoForward()
        {
            if (!isWebviewInitialized || this.greeObject_ == null)
            {
                return;
            }
            if (this.greeObject_.CanGoForward())
            {
                this.greeObject_.GoForward();
            }
        }
    }
}
