// Stand-in for the Gree web view plugin's WebViewObject. There is no browser here: a page load is taken
// as started and finished at once (the started and loaded callbacks get the URL), and the view keeps the
// back/forward history of the URLs it was given, its margins and visibility.
using System.Collections.Generic;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    public delegate void Callback(string msg);

    private Callback onStarted;
    private Callback onLoaded;
    private readonly List<string> history = new List<string>();
    private int current = -1;

    private bool visibility;
    private RectInt margins;

    public void Init(Callback cb, bool transparent, bool zoom, string ua, Callback err, Callback httpErr, Callback ld,
        int androidForceDarkMode, bool enableWKWebView, int wkContentMode, Callback started, Callback hooked)
    {
        onLoaded = ld;
        onStarted = started;
    }

    public void SetMargins(int left, int top, int right, int bottom, bool relative)
    {
        margins = new RectInt(left, top, right, bottom);
    }

    public void SetVisibility(bool v)
    {
        visibility = v;
    }

    public void LoadURL(string url)
    {
        if (string.IsNullOrEmpty(url)) {
            return;
        }
        history.RemoveRange(current + 1, history.Count - current - 1);
        history.Add(url);
        current = history.Count - 1;
        Open(url);
    }

    public void Reload()
    {
        if (current >= 0) {
            Open(history[current]);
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
            Open(history[--current]);
        }
    }

    public void GoForward()
    {
        if (CanGoForward()) {
            Open(history[++current]);
        }
    }

    private void Open(string url)
    {
        onStarted?.Invoke(url);
        onLoaded?.Invoke(url);
    }
}
