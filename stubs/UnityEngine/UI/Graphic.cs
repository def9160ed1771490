// Part of the plain engine stand-in: UI graphics (Graphic, Text, Image, RawImage, masks, CanvasScaler,
// GraphicRaycaster); their properties are plain state and nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public interface IMaskable { void RecalculateMasking(); }
    public interface IClippable { void RecalculateClipping(); }

    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [SerializeField] Material m_Material;

        public static Material defaultGraphicMaterial { get; } = new Material((Shader)null) { name = "Default UI Material" };

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public Vector4 raycastPadding { get; set; }
        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; } }
        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
        public virtual Material materialForRendering { get { return material; } }
        public virtual Texture mainTexture { get { return null; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        public CanvasRenderer canvasRenderer { get { var r = GetComponent<CanvasRenderer>(); return r != null ? r : gameObject.AddComponent<CanvasRenderer>(); } }
        public int depth { get { return -1; } }

        /// <summary>
        /// Every dirty method and Rebuild is empty here; in Unity the dirty calls queue the graphic
        /// for rebuild before the canvas renders.
        /// </summary>
        public virtual void SetAllDirty() { }
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void SetNativeSize() { }
        /// <summary>
        /// The point and camera are ignored, so only active, enabled raycast targets count, where
        /// Unity also consults ICanvasRaycastFilter components and CanvasGroups.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) { return isActiveAndEnabled && raycastTarget; }
        /// <summary>
        /// Unity pixel-snaps this rect on pixel-perfect canvases; here it is returned unchanged.
        /// </summary>
        public Rect GetPixelAdjustedRect() { return rectTransform.rect; }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true); }
        /// <summary>
        /// Applied at once, ignoring duration, where Unity tweens: a renderer colour of (1,1,1,0.5)
        /// with target (1,0,0,1) and useAlpha false gives (1,0,0,0.5).
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            var c = canvasRenderer.GetColor();
            if (useRGB) { c.r = targetColor.r; c.g = targetColor.g; c.b = targetColor.b; }
            if (useAlpha) c.a = targetColor.a;
            canvasRenderer.SetColor(c);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }
    }

    public abstract class MaskableGraphic : Graphic, IMaskable, IClippable
    {
        [Serializable] public class CullStateChangedEvent : Events.UnityEvent<bool> { }

        public bool maskable { get; set; } = true;
        public bool isMaskingGraphic { get; set; }
        public CullStateChangedEvent onCullStateChanged { get; set; } = new CullStateChangedEvent();
        /// <summary>
        /// Empty masking hooks and an unchanged material mean masks never affect a graphic here,
        /// unlike Unity's stencil materials.
        /// </summary>
        public virtual void RecalculateMasking() { }
        public virtual void RecalculateClipping() { }
        public virtual void SetClipRect(Rect clipRect, bool validRect) { }
        public virtual void Cull(Rect clipRect, bool validRect) { }
        public virtual Material GetModifiedMaterial(Material baseMaterial) { return baseMaterial; }
    }

    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] Font m_Font;
        [TextArea(3, 10)] [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] float m_LineSpacing = 1f;

        protected Text() { }

        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
        public Font font { get { return m_Font; } set { m_Font = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public bool alignByGeometry { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;
        public VerticalWrapMode verticalOverflow { get; set; } = VerticalWrapMode.Truncate;
        public float pixelsPerUnit { get { return 1f; } }
        public override Texture mainTexture { get { return m_Font != null && m_Font.material != null ? m_Font.material.mainTexture : null; } }

        // sizes estimated from the characters: half the font size for narrow ones, the full size for wide ones
        static float LineWidth(string line, int size)
        {
            float w = 0f;
            foreach (char c in line) w += c < 0x2E80 ? size * 0.5f : size;
            return w;
        }

        string PlainText
        {
            get
            {
                if (!supportRichText || m_Text.IndexOf('<') < 0) return m_Text;
                return System.Text.RegularExpressions.Regex.Replace(m_Text, "</?(b|i|size|color|material|quad)(=[^>]*)?>", "");
            }
        }

        public virtual float preferredWidth
        {
            get
            {
                float w = 0f;
                foreach (var line in PlainText.Split('\n')) w = Math.Max(w, LineWidth(line, m_FontSize));
                return w;
            }
        }

        public virtual float preferredHeight
        {
            get
            {
                int lines = PlainText.Split('\n').Length;
                if (horizontalOverflow == HorizontalWrapMode.Wrap && rectTransform != null && rectTransform.rect.width > 0f)
                {
                    lines = 0;
                    foreach (var line in PlainText.Split('\n')) lines += Math.Max(1, (int)Math.Ceiling(LineWidth(line, m_FontSize) / rectTransform.rect.width));
                }
                return lines * m_FontSize * m_LineSpacing;
            }
        }

        public virtual float minWidth { get { return 0f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public void FontTextureChanged() { }
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }
        public enum OriginHorizontal { Left = 0, Right = 1 }
        public enum OriginVertical { Bottom = 0, Top = 1 }
        public enum Origin90 { BottomLeft = 0, TopLeft = 1, TopRight = 2, BottomRight = 3 }
        public enum Origin180 { Bottom = 0, Left = 1, Top = 2, Right = 3 }
        public enum Origin360 { Bottom = 0, Right = 1, Top = 2, Left = 3 }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] float m_FillAmount = 1f;
        Sprite m_OverrideSprite;

        protected Image() { }

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; } }
        public Type type { get { return m_Type; } set { m_Type = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public int fillOrigin { get; set; }
        public bool fillClockwise { get; set; } = true;
        public bool fillCenter { get; set; } = true;
        public bool preserveAspect { get; set; }
        public bool useSpriteMesh { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public float alphaHitTestMinimumThreshold { get; set; }
        public bool hasBorder { get { return m_Sprite != null && m_Sprite.border.sqrMagnitude > 0f; } }
        /// <summary>
        /// Divides by a fixed 100, where Unity uses the canvas's referencePixelsPerUnit; 200 gives
        /// 2, so a 64×32 sprite prefers 32×16.
        /// </summary>
        public float pixelsPerUnit { get { return m_Sprite != null ? m_Sprite.pixelsPerUnit / 100f * pixelsPerUnitMultiplier : 1f; } }
        public override Texture mainTexture { get { return overrideSprite != null ? overrideSprite.texture : null; } }

        public override void SetNativeSize()
        {
            var s = overrideSprite;
            if (s == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(s.rect.width / pixelsPerUnit, s.rect.height / pixelsPerUnit);
        }

        /// <summary>
        /// Unity uses only the border size for Sliced and Tiled images; here the full sprite rect
        /// counts for every type.
        /// </summary>
        public virtual float preferredWidth { get { return overrideSprite == null ? 0f : overrideSprite.rect.width / pixelsPerUnit; } }
        public virtual float preferredHeight { get { return overrideSprite == null ? 0f : overrideSprite.rect.height / pixelsPerUnit; } }
        public virtual float minWidth { get { return 0f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        protected RawImage() { }

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
        public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; } }
        public override Texture mainTexture { get { return m_Texture; } }

        public override void SetNativeSize()
        {
            if (m_Texture == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(m_Texture.width * uvRect.width, m_Texture.height * uvRect.height);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Graphic graphic { get { return GetComponent<Graphic>(); } }
        public virtual bool MaskEnabled() { return IsActive() && graphic != null; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        public Vector4 padding { get; set; }
        public Vector2Int softness { get; set; }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Rect canvasRect { get { return rectTransform.rect; } }
        /// <summary>
        /// These are empty, so a RectMask2D never clips anything here, unlike in Unity.
        /// </summary>
        public void AddClippable(IClippable clippable) { }
        public void RemoveClippable(IClippable clippable) { }
        public virtual void PerformClipping() { }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters = 0, Millimeters = 1, Inches = 2, Points = 3, Picas = 4 }

        /// <summary>
        /// Stored only; Unity's scaler recomputes the Canvas scaleFactor from these values.
        /// </summary>
        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; } = ScreenMatchMode.MatchWidthOrHeight;
        public float matchWidthOrHeight { get; set; }
        public Unit physicalUnit { get; set; } = Unit.Points;
        public float fallbackScreenDPI { get; set; } = 96f;
        public float defaultSpriteDPI { get; set; } = 96f;
        public float dynamicPixelsPerUnit { get; set; } = 1f;
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }

        public bool ignoreReversedGraphics { get; set; } = true;
        public BlockingObjects blockingObjects { get; set; } = BlockingObjects.None;
        public override Camera eventCamera
        {
            get
            {
                var c = GetComponent<Canvas>();
                return c == null || c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera;
            }
        }
        /// <summary>
        /// Adds no results, so nothing is ever hit; Unity collects the graphics under the pointer.
        /// </summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }

}
