/*
 * Declares the abstract contract for webview wrappers, leaving loading, navigation, resizing and
 * closing to subclasses, which share one initialization flag.
 */
using System;
using UnityEngine;

namespace Delta.Webview
{
    /// <summary>
    /// WebviewObject の基底クラス
    /// </summary>
    public abstract class WebviewObjectBase
    {
        /// <summary>
        /// Starts false, and nothing in this class changes it.
        /// </summary>
        protected bool isWebviewInitialized = false;

        /// <summary>
        /// Every parameter is optional and defaults to null.
        /// </summary>
        public abstract void LoadCanvasWebView(
            string url = null,
            Action<UnityEngine.Object> onInitialized = null, 
            GameObject preLoaded = null,
            Transform parent = null);
        public abstract void LoadUrl(string url);
        public abstract void Reload();
        public abstract void Resize(float width, float height);
        public abstract void Close();
        public abstract void GoBack();
        public abstract void GoForward();
            
    }
}
