// Part of the plain engine stand-in: Canvas, CanvasGroup, CanvasRenderer, RectOffset, Font and the text enums
// (namespace UnityEngine; plain state, nothing is drawn).
using System;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }
    [Flags] public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;
        public static event WillRenderCanvases preWillRenderCanvases;

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public int targetDisplay { get; set; }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public bool isRootCanvas { get { var p = transform.parent; return p == null || p.GetComponentInParent<Canvas>() == null; } }
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) root = c; }
                return root;
            }
        }
        public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
        /// <summary>
        /// Unity's renderOrder is the order in which the canvas is emitted for rendering, not
        /// sortingOrder as here.
        /// </summary>
        public int renderOrder { get { return sortingOrder; } }

        public static void ForceUpdateCanvases() { preWillRenderCanvases?.Invoke(); willRenderCanvases?.Invoke(); }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        float m_Alpha = 1f;
        Color m_Color = Color.white;
        public bool cull { get; set; }
        /// <summary>
        /// Always false here; Unity sets it when a change invalidates the generated geometry's
        /// positions.
        /// </summary>
        public bool hasMoved { get { return false; } }
        public int materialCount { get; set; }
        public void SetAlpha(float alpha) { m_Alpha = alpha; }
        public float GetAlpha() { return m_Alpha; }
        public void SetColor(Color color) { m_Color = color; }
        public Color GetColor() { return m_Color; }
        /// <summary>
        /// Empty here; Unity's Clear removes the renderer's generated geometry.
        /// </summary>
        public void Clear() { }
    }

    [Serializable]
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

        public Rect Add(Rect rect) { return new Rect(rect.x - left, rect.y - top, rect.width + horizontal, rect.height + vertical); }
        public Rect Remove(Rect rect) { return new Rect(rect.x + left, rect.y + top, rect.width - horizontal, rect.height - vertical); }
        public override string ToString() { return "RectOffset (l:" + left + " r:" + right + " t:" + top + " b:" + bottom + ")"; }
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize { get; set; } = 16;
        /// <summary>
        /// Fixed at true in this stub; Unity reports whether the font really is dynamic.
        /// </summary>
        public bool dynamic { get { return true; } }
        public Material material { get; set; }
        public string[] fontNames { get; set; } = new string[0];
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font(fontname) { fontSize = size }; }
        /// <summary>
        /// Empty here; Unity lists the fonts installed on the system.
        /// </summary>
        public static string[] GetOSInstalledFontNames() { return new string[0]; }
        /// <summary>
        /// Always true here; Unity checks whether the font contains the character.
        /// </summary>
        public bool HasCharacter(char c) { return true; }
    }
}
