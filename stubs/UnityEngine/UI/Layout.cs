// Part of the plain engine stand-in: UI layout components (values kept; CalculateLayout/SetLayout place the children of
// horizontal and vertical groups from their preferred sizes).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        public virtual bool ignoreLayout { get; set; }
        public virtual float minWidth { get; set; } = -1f;
        public virtual float minHeight { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
        public virtual float flexibleWidth { get; set; } = -1f;
        public virtual float flexibleHeight { get; set; } = -1f;
        public virtual int layoutPriority { get; set; } = 1;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        protected Vector2 m_TotalMinSize, m_TotalPreferredSize, m_TotalFlexibleSize;

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
        public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }
        protected RectTransform rectTransform { get { return transform as RectTransform; } }

        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                foreach (Transform t in transform)
                {
                    var rt = t as RectTransform;
                    if (rt == null || !rt.gameObject.activeInHierarchy) continue;
                    var ig = rt.GetComponent<ILayoutIgnorer>();
                    if (ig != null && ig.ignoreLayout) continue;
                    list.Add(rt);
                }
                return list;
            }
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public abstract void CalculateLayoutInputVertical();
        public virtual float minWidth { get { return m_TotalMinSize.x; } }
        public virtual float preferredWidth { get { return m_TotalPreferredSize.x; } }
        public virtual float flexibleWidth { get { return m_TotalFlexibleSize.x; } }
        public virtual float minHeight { get { return m_TotalMinSize.y; } }
        public virtual float preferredHeight { get { return m_TotalPreferredSize.y; } }
        public virtual float flexibleHeight { get { return m_TotalFlexibleSize.y; } }
        public virtual int layoutPriority { get { return 0; } }
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            m_TotalMinSize[axis] = totalMin;
            m_TotalPreferredSize[axis] = totalPreferred;
            m_TotalFlexibleSize[axis] = totalFlexible;
        }

        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
        }

        /// <summary>
        /// Empty here, unlike Unity, which marks the group for a layout rebuild; positions change
        /// only when ForceRebuildLayoutImmediate runs.
        /// </summary>
        protected void SetDirty() { }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childScaleWidth { get; set; }
        public bool childScaleHeight { get; set; }
        public bool reverseArrangement { get; set; }

        /// <summary>
        /// totalFlexible stays 0 and childScaleWidth/childScaleHeight are ignored, unlike Unity,
        /// which sums flexible sizes and can scale child sizes.
        /// </summary>
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            float totalMin = combinedPadding, totalPreferred = combinedPadding, totalFlexible = 0f;
            bool alongOtherAxis = isVertical ^ (axis == 1);
            var children = rectChildren;
            foreach (var child in children)
            {
                float min = LayoutUtility.GetMinSize(child, axis), pref = LayoutUtility.GetPreferredSize(child, axis);
                if ((axis == 0 ? !childControlWidth : !childControlHeight)) { min = pref = child.sizeDelta[axis]; }
                if (alongOtherAxis)
                {
                    totalMin = Math.Max(min + combinedPadding, totalMin);
                    totalPreferred = Math.Max(pref + combinedPadding, totalPreferred);
                }
                else
                {
                    totalMin += min + spacing;
                    totalPreferred += pref + spacing;
                }
            }
            if (!alongOtherAxis && children.Count > 0) { totalMin -= spacing; totalPreferred -= spacing; }
            SetLayoutInputForAxis(totalMin, Math.Max(totalMin, totalPreferred), totalFlexible, axis);
        }

        /// <summary>
        /// Unlike Unity, childAlignment and flexible sizes are ignored, and along the stacking axis
        /// each child gets only its preferred or current size with spare room never shared out,
        /// even when childForceExpand is set.
        /// </summary>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            var children = rectChildren;
            if (reverseArrangement) children.Reverse();
            bool alongOtherAxis = isVertical ^ (axis == 1);
            float pos = axis == 0 ? padding.left : padding.top;
            foreach (var child in children)
            {
                bool control = axis == 0 ? childControlWidth : childControlHeight;
                bool expand = axis == 0 ? childForceExpandWidth : childForceExpandHeight;
                float size = control ? LayoutUtility.GetPreferredSize(child, axis) : child.sizeDelta[axis];
                // across the group, a controlled child that is forced to expand fills the room inside the padding
                float room = rectTransform.rect.size[axis] - (axis == 0 ? padding.horizontal : padding.vertical);
                if (alongOtherAxis && control && expand) size = Math.Max(size, room);
                if (alongOtherAxis) SetChildAlongAxis(child, axis, pos, size);
                else
                {
                    SetChildAlongAxis(child, axis, pos, size);
                    pos += size + spacing;
                }
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected HorizontalLayoutGroup() { }
        public override void CalculateLayoutInputHorizontal() { CalcAlongAxis(0, false); }
        public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, false); }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, false); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, false); }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected VerticalLayoutGroup() { }
        public override void CalculateLayoutInputHorizontal() { CalcAlongAxis(0, true); }
        public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, true); }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, true); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, true); }
    }

    /// <summary>
    /// startCorner, startAxis and childAlignment are ignored: cells always fill row by row from the
    /// upper left, whereas Unity honors them.
    /// </summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        public Corner startCorner { get; set; }
        public Axis startAxis { get; set; }
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;

        protected GridLayoutGroup() { }

        int Columns
        {
            get
            {
                int n = rectChildren.Count;
                if (constraint == Constraint.FixedColumnCount) return Math.Max(1, constraintCount);
                if (constraint == Constraint.FixedRowCount) return Math.Max(1, (n + constraintCount - 1) / Math.Max(1, constraintCount));
                float width = rectTransform.rect.width - padding.horizontal + spacing.x;
                return Math.Max(1, (int)Math.Floor(width / (cellSize.x + spacing.x)));
            }
        }

        /// <summary>
        /// With the Flexible constraint the width comes from the columns that fit the current rect,
        /// while Unity reports one cell as the minimum and about the square root of the child count
        /// as preferred columns.
        /// </summary>
        public override void CalculateLayoutInputHorizontal()
        {
            int cols = Columns;
            float w = padding.horizontal + (cellSize.x + spacing.x) * cols - spacing.x;
            SetLayoutInputForAxis(w, w, -1f, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            int n = rectChildren.Count, cols = Columns, rows = (n + cols - 1) / cols;
            float h = padding.vertical + (cellSize.y + spacing.y) * rows - spacing.y;
            SetLayoutInputForAxis(h, h, -1f, 1);
        }

        public override void SetLayoutHorizontal() { Place(0); }
        public override void SetLayoutVertical() { Place(1); }

        void Place(int axis)
        {
            var children = rectChildren;
            int cols = Columns;
            for (int i = 0; i < children.Count; i++)
            {
                int x = i % cols, y = i / cols;
                if (axis == 0) SetChildAlongAxis(children[i], 0, padding.left + (cellSize.x + spacing.x) * x, cellSize.x);
                else SetChildAlongAxis(children[i], 1, padding.top + (cellSize.y + spacing.y) * y, cellSize.y);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }

        protected ContentSizeFitter() { }

        void Fit(int axis, FitMode mode)
        {
            if (mode == FitMode.Unconstrained) return;
            var rt = transform as RectTransform;
            float size = mode == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
            rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }

        public virtual void SetLayoutHorizontal() { Fit(0, horizontalFit); }
        public virtual void SetLayoutVertical() { Fit(1, verticalFit); }
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {
        public enum AspectMode { None = 0, WidthControlsHeight = 1, HeightControlsWidth = 2, FitInParent = 3, EnvelopeParent = 4 }

        [SerializeField] AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] float m_AspectRatio = 1f;

        protected AspectRatioFitter() { }

        public AspectMode aspectMode { get { return m_AspectMode; } set { m_AspectMode = value; Apply(); } }
        public float aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; Apply(); } }

        void Apply()
        {
            var rt = transform as RectTransform;
            if (rt == null) return;
            switch (m_AspectMode)
            {
                case AspectMode.WidthControlsHeight: rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width / m_AspectRatio); break;
                case AspectMode.HeightControlsWidth: rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * m_AspectRatio); break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    var p = rt.parent as RectTransform;
                    var ps = p != null ? p.rect.size : new Vector2(Screen.width, Screen.height);
                    var size = new Vector2(ps.x, ps.x / m_AspectRatio);
                    if ((size.y > ps.y) == (m_AspectMode == AspectMode.FitInParent)) size = new Vector2(ps.y * m_AspectRatio, ps.y);
                    rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.anchoredPosition = Vector2.zero;
                    rt.sizeDelta = size - ps;
                    break;
            }
        }

        public virtual void SetLayoutHorizontal() { }
        /// <summary>
        /// Unity's fitter leaves both SetLayout methods empty and resizes on its own update; here
        /// the vertical pass applies the aspect.
        /// </summary>
        public virtual void SetLayoutVertical() { Apply(); }
        /// <summary>
        /// Both always return true here; Unity's IsAspectModeValid returns false for FitInParent or
        /// EnvelopeParent with no parent RectTransform.
        /// </summary>
        public bool IsComponentValidOnObject() { return true; }
        public bool IsAspectModeValid() { return true; }
    }

    public static class LayoutUtility
    {
        static float Get(RectTransform rect, Func<ILayoutElement, float> prop, float defaultValue)
        {
            if (rect == null) return 0f;
            float value = defaultValue;
            int priority = int.MinValue;
            foreach (var e in rect.GetComponents<ILayoutElement>())
            {
                if (e is Behaviour b && !b.isActiveAndEnabled) continue;
                float v = prop(e);
                if (v < 0f) continue;
                if (e.layoutPriority > priority) { priority = e.layoutPriority; value = v; }
                else if (e.layoutPriority == priority && v > value) value = v;
            }
            return value;
        }

        public static float GetMinSize(RectTransform rect, int axis) { return axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect); }
        public static float GetPreferredSize(RectTransform rect, int axis) { return axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect); }
        public static float GetFlexibleSize(RectTransform rect, int axis) { return axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect); }
        public static float GetMinWidth(RectTransform rect) { return Get(rect, e => e.minWidth, 0f); }
        public static float GetMinHeight(RectTransform rect) { return Get(rect, e => e.minHeight, 0f); }
        public static float GetPreferredWidth(RectTransform rect) { return Math.Max(GetMinWidth(rect), Get(rect, e => e.preferredWidth, 0f)); }
        public static float GetPreferredHeight(RectTransform rect) { return Math.Max(GetMinHeight(rect), Get(rect, e => e.preferredHeight, 0f)); }
        public static float GetFlexibleWidth(RectTransform rect) { return Get(rect, e => e.flexibleWidth, 0f); }
        public static float GetFlexibleHeight(RectTransform rect) { return Get(rect, e => e.flexibleHeight, 0f); }
    }

    public class LayoutRebuilder
    {
        // lays out the tree under the rect now: children first, then sizes of groups and fitters
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            foreach (Transform child in layoutRoot)
                if (child is RectTransform rt && child.gameObject.activeInHierarchy) ForceRebuildLayoutImmediate(rt);
            foreach (var e in layoutRoot.GetComponents<ILayoutElement>()) { e.CalculateLayoutInputHorizontal(); }
            foreach (var c in layoutRoot.GetComponents<ILayoutController>()) c.SetLayoutHorizontal();
            foreach (var e in layoutRoot.GetComponents<ILayoutElement>()) { e.CalculateLayoutInputVertical(); }
            foreach (var c in layoutRoot.GetComponents<ILayoutController>()) c.SetLayoutVertical();
        }

        /// <summary>
        /// Empty in this stub; Unity queues the layout for rebuild.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
