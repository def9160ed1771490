/*
 * Wraps the Vuplex web view plugin behind WebviewObjectBase, creating either a canvas web view or
 * an object web view from a given or new GameObject. Both load methods go through CreatePrefab,
 * set isWebviewInitialized, run the callback and then load the URL if one is given. Navigation and
 * key calls go to whichever view Webview returns, and do nothing until a load has run or after
 * Close.
 */
using System;
using UnityEngine;
using Vuplex.WebView;

namespace Delta.Webview
{
    /// <summary>
    /// WebviewObject for the Vuplex plugin: a canvas web view for the full-screen panel, or an object web
    /// view for a world's web page display.
    /// </summary>
    public class VuplexWebviewController : WebviewObjectBase
    {
        /// <summary>
        /// Set by LoadCanvasWebView and cleared by Close; while set, Webview returns its view even
        /// if an object view also exists.
        /// </summary>
        private CanvasWebViewPrefab canvasPrefab_;
        private WebViewPrefab objectPrefab_;

        /// <summary>
        /// The object web view made by LoadObjectWebView.
        /// </summary>
        public WebViewPrefab VuplexWebviewPrefab { get { return objectPrefab_; } }

        /// <summary>
        /// The web view of the canvas prefab, or of the object prefab when there is no canvas one.
        /// </summary>
        public IWebView Webview
        {
            get
            {
                if (canvasPrefab_ != null)
                {
                    return canvasPrefab_.WebView;
                }
                return objectPrefab_?.WebView;
            }
        }

        public CanvasWebViewPrefab GetCanvasWebViewPrefab()
        {
            return canvasPrefab_;
        }

        /// <summary>
        /// Canvas上にWebViewを生成する
        /// </summary>
        public override void LoadCanvasWebView(string url = null, Action<UnityEngine.Object> onInitialized = null, GameObject preLoaded = null, Transform parent = null)
        {
            // The flag is set before the callback runs, so LoadUrl and the other commands called
            // from inside onInitialized pass their guard.
            canvasPrefab_ = CreatePrefab<CanvasWebViewPrefab>("CanvasWebViewPrefab", preLoaded, parent);
            isWebviewInitialized = true;
            onInitialized?.Invoke(canvasPrefab_);
            if (!string.IsNullOrEmpty(url))
            {
                canvasPrefab_.WebView.LoadUrl(url);
            }
        }

        /// <summary>
        /// ワールド空間にWebViewを生成する
        /// </summary>
        public void LoadObjectWebView(string url = null, Action<UnityEngine.Object> onInitialized = null, GameObject preLoaded = null, Transform parent = null)
        {
            objectPrefab_ = CreatePrefab<WebViewPrefab>("WebViewPrefab", preLoaded, parent);
            isWebviewInitialized = true;
            onInitialized?.Invoke(objectPrefab_);
            if (!string.IsNullOrEmpty(url))
            {
                objectPrefab_.WebView.LoadUrl(url);
            }
        }

        private static T CreatePrefab<T>(string name, GameObject preLoaded, Transform parent) where T : BaseWebViewPrefab
        {
            // A preLoaded object is reused and gets the component only if it lacks one; parenting
            // with worldPositionStays false keeps its local position, rotation and scale under the
            // new parent.
            GameObject obj = preLoaded != null ? preLoaded : new GameObject(name);
            if (parent != null)
            {
                obj.transform.SetParent(parent, false);
            }
            T prefab = obj.GetComponent<T>();
            if (prefab == null)
            {
                prefab = obj.AddComponent<T>();
            }
            return prefab;
        }

        public override void Close()
        {
            // Clearing the flag first makes later LoadUrl, Reload, GoBack, GoForward and key calls
            // return without acting; each whole GameObject is destroyed, including one passed in
            // as preLoaded.
            isWebviewInitialized = false;
            if (canvasPrefab_ != null)
            {
                UnityEngine.Object.Destroy(canvasPrefab_.gameObject);
                canvasPrefab_ = null;
            }
            if (objectPrefab_ != null)
            {
                UnityEngine.Object.Destroy(objectPrefab_.gameObject);
                objectPrefab_ = null;
            }
        }

        /// <summary>
        /// Graphic Rayrcast TargetのRectTransform等に合わせて
        /// WebViewサイズを合わせる
        /// </summary>
        public override void Resize(float width, float height)
        {
            // Only the canvas view is sized; an object web view keeps its size. Example:
            // Resize(800, 600) sets sizeDelta to (800, 600), which equals width and height only
            // when the anchors meet.
            if (canvasPrefab_ == null)
            {
                return;
            }
            RectTransform rectTransform = canvasPrefab_.GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                rectTransform.sizeDelta = new Vector2(width, height);
            }
        }

        public override void LoadUrl(string url)
        {
            if (!isWebviewInitialized)
            {
                return;
            }
            Webview?.LoadUrl(url);
        }

        public override void Reload()
        {
            if (!isWebviewInitialized)
            {
                return;
            }
            Webview?.Reload();
        }

        public override void GoBack()
        {
            // Webview re-reads the prefabs on each access and may be null when neither holds a
            // view, so it is checked before CanGoBack is called on it.
            if (!isWebviewInitialized || Webview == null)
            {
                return;
            }
            if (Webview.CanGoBack())
            {
                Webview.GoBack();
            }
        }

        public override void GoForward()
        {
            if (!isWebviewInitialized || Webview == null)
            {
                return;
            }
            if (Webview.CanGoForward())
            {
                Webview.GoForward();
            }
        }

        /// <summary>
        /// Sends one key (a character, or a key name such as "Enter" or "Backspace") to the page.
        /// </summary>
        public void HandleKeyboardInput(string key)
        {
            if (!isWebviewInitialized)
            {
                return;
            }
            Webview?.HandleKeyboardInput(key);
        }
    }
}
