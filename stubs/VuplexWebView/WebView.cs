// Stand-in for Vuplex's 3D WebView (Vuplex.WebView). There is no browser engine here: a web view keeps the URL
// history it was sent to, reports each load as started and then finished, and takes clicks, scrolls, zoom and
// keyboard input without a page to act on (no page script posts messages). Prefabs place a web view in the scene and pass pointer presses on
// to it as clicks. The bridge messages a page posts are JSON objects {"type": ..., "value": ...}.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vuplex.WebView
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public readonly T Value;
    }

    public enum ProgressChangeType { Started, Updated, Finished, Failed }

    public class ProgressChangedEventArgs : EventArgs
    {
        public ProgressChangedEventArgs(ProgressChangeType type, float progress)
        {
            Type = type;
            Progress = progress;
        }

        public readonly ProgressChangeType Type;
        public readonly float Progress;
    }

    public class UrlChangedEventArgs : EventArgs
    {
        public UrlChangedEventArgs(string url, string type)
        {
            Url = url;
            Type = type;
        }

        public readonly string Url;
        public readonly string Type;
    }

    public enum FocusedInputFieldType { Text, Focused, None }

    public class FocusedInputFieldChangedEventArgs : EventArgs
    {
        public FocusedInputFieldChangedEventArgs(FocusedInputFieldType type)
        {
            Type = type;
        }

        public readonly FocusedInputFieldType Type;
    }

    public class ClickedEventArgs : EventArgs
    {
        public ClickedEventArgs(Vector2 point)
        {
            Point = point;
        }

        /// <summary>Normalized point on the page, (0, 0) at the top left.</summary>
        public readonly Vector2 Point;
    }

    public class PointerEventArgs : EventArgs
    {
        public Vector2 Point;
    }

    public interface IWebView
    {
        event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;
        event EventHandler<EventArgs<string>> MessageEmitted;
        event EventHandler<FocusedInputFieldChangedEventArgs> FocusedInputFieldChanged;
        event EventHandler<UrlChangedEventArgs> UrlChanged;

        void LoadUrl(string url);
        void Reload();
        bool CanGoBack();
        bool CanGoForward();
        void GoBack();
        void GoForward();
        void Click(Vector2 normalizedPoint);
        void Scroll(Vector2 scrollDelta);
        void ZoomIn();
        void ZoomOut();
        void SelectAll();
        void HandleKeyboardInput(string key);
    }

    /// <summary>The stand-in's web view: history and events, no page.</summary>
    public class StandInWebView : IWebView
    {
        private readonly List<string> history = new List<string>();
        private int current = -1;

        public event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;
        public event EventHandler<EventArgs<string>> MessageEmitted;
        public event EventHandler<FocusedInputFieldChangedEventArgs> FocusedInputFieldChanged;
        public event EventHandler<UrlChangedEventArgs> UrlChanged;

        public string Url { get { return current >= 0 ? history[current] : null; } }

        public void LoadUrl(string url)
        {
            history.RemoveRange(current + 1, history.Count - current - 1);
            history.Add(url);
            current = history.Count - 1;
            Open("New");
        }

        public void Reload()
        {
            if (current >= 0) {
                Open("Reload");
            }
        }

        public bool CanGoBack()
        {
            return current > 0;
        }

        public bool CanGoForward()
        {
            return current < history.Count - 1;
        }

        public void GoBack()
        {
            if (CanGoBack()) {
                current--;
                Open("Back");
            }
        }

        public void GoForward()
        {
            if (CanGoForward()) {
                current++;
                Open("Forward");
            }
        }

        public void Click(Vector2 normalizedPoint)
        {
        }

        public void Scroll(Vector2 scrollDelta)
        {
        }

        public void ZoomIn()
        {
        }

        public void ZoomOut()
        {
        }

        public void SelectAll()
        {
        }

        public void HandleKeyboardInput(string key)
        {
        }

        private void Open(string type)
        {
            LoadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(ProgressChangeType.Started, 0f));
            UrlChanged?.Invoke(this, new UrlChangedEventArgs(Url, type));
            LoadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(ProgressChangeType.Finished, 1f));
        }
    }

    public abstract class BaseWebViewPrefab : MonoBehaviour
    {
        private IWebView webView;
        private bool visible = true;

        public event EventHandler<ClickedEventArgs> Clicked;

        public bool ClickingEnabled = true;
        public bool ScrollingEnabled = true;

        /// <summary>The prefab's web view, made on first use.</summary>
        public IWebView WebView
        {
            get { return webView ?? (webView = new StandInWebView()); }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        /// <summary>A pointer press on the view: a click at the pressed point when clicking is enabled.</summary>
        protected virtual void InputDetector_PointerDown(object sender, PointerEventArgs eventArgs)
        {
            if (!ClickingEnabled) {
                return;
            }
            WebView.Click(eventArgs.Point);
            Clicked?.Invoke(this, new ClickedEventArgs(eventArgs.Point));
        }
    }

    public class WebViewPrefab : BaseWebViewPrefab
    {
    }

    public class CanvasWebViewPrefab : BaseWebViewPrefab
    {
    }

    public static class Web
    {
        private static string userAgent;

        public static void SetUserAgent(string userAgent)
        {
            Web.userAgent = userAgent;
        }

        /// <summary>There is no stored browser data (cookies, storage) in the stand-in to clear.</summary>
        public static void ClearAllData()
        {
        }
    }

    public static class StandaloneWebView
    {
        private static string commandLineArguments;

        public static void SetCommandLineArguments(string args)
        {
            commandLineArguments = args;
        }
    }

    [Serializable]
    public class BridgeMessage
    {
        public string type;

        /// <summary>The "type" of a page's JSON message, or null when it is not one.</summary>
        public static string ParseType(string serializedMessage)
        {
            try {
                return JsonUtility.FromJson<BridgeMessage>(serializedMessage).type;
            }
            catch (ArgumentException) {
                return null;
            }
        }
    }

    [Serializable]
    public class StringBridgeMessage : BridgeMessage
    {
        public string value;

        /// <summary>The string "value" of a page's JSON message, or null when it has none.</summary>
        public static string ParseValue(string serializedMessage)
        {
            try {
                return JsonUtility.FromJson<StringBridgeMessage>(serializedMessage).value;
            }
            catch (ArgumentException) {
                return null;
            }
        }
    }
}
