// Part of the plain engine stand-in: RectTransform (layout values kept as plain state).
using System;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 m_anchorMin = new Vector2(0.5f, 0.5f), m_anchorMax = new Vector2(0.5f, 0.5f), m_pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_sizeDelta = new Vector2(100f, 100f);

        protected RectTransform() { }

        internal void CopyLayout(RectTransform o)
        {
            m_anchorMin = o.m_anchorMin; m_anchorMax = o.m_anchorMax; m_pivot = o.m_pivot;
            m_sizeDelta = o.m_sizeDelta;
        }

        // as in the engine, the anchored position is what stays when anchors or pivot change
        public Vector2 anchorMin { get { return m_anchorMin; } set { var a = anchoredPosition; m_anchorMin = value; anchoredPosition = a; } }
        public Vector2 anchorMax { get { return m_anchorMax; } set { var a = anchoredPosition; m_anchorMax = value; anchoredPosition = a; } }
        public Vector2 pivot { get { return m_pivot; } set { var a = anchoredPosition; m_pivot = value; anchoredPosition = a; } }
        public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }

        // the pivot's position from the anchor reference point (the anchors' point in the parent's rect, at the pivot's ratio)
        Vector2 AnchorReference
        {
            get
            {
                var p = parent as RectTransform;
                if (p == null) return Vector2.zero;
                var pr = p.rect;
                return new Vector2(pr.x + pr.width * Mathf.LerpUnclamped(m_anchorMin.x, m_anchorMax.x, m_pivot.x),
                                   pr.y + pr.height * Mathf.LerpUnclamped(m_anchorMin.y, m_anchorMax.y, m_pivot.y));
            }
        }

        public Vector2 anchoredPosition
        {
            get { var lp = localPosition; return new Vector2(lp.x, lp.y) - AnchorReference; }
            set { var r = AnchorReference; localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { var a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }

        // the parent's size, or the screen's for a root
        Vector2 ParentSize
        {
            get
            {
                var p = parent as RectTransform;
                return p != null ? p.rect.size : new Vector2(Screen.width, Screen.height);
            }
        }

        public Rect rect
        {
            get
            {
                var ps = ParentSize;
                var size = new Vector2((m_anchorMax.x - m_anchorMin.x) * ps.x + m_sizeDelta.x, (m_anchorMax.y - m_anchorMin.y) * ps.y + m_sizeDelta.y);
                return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot); }
            set
            {
                var offset = value - offsetMin;
                m_sizeDelta -= offset;
                anchoredPosition = anchoredPosition + Vector2.Scale(offset, Vector2.one - m_pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot); }
            set
            {
                var offset = value - offsetMax;
                m_sizeDelta += offset;
                anchoredPosition = anchoredPosition + Vector2.Scale(offset, m_pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var sd = m_sizeDelta;
            sd[i] = size - ParentSize[i] * (m_anchorMax[i] - m_anchorMin[i]);
            m_sizeDelta = sd;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float a = end ? 1f : 0f;
            var min = m_anchorMin; min[axis] = a; anchorMin = min;
            var max = m_anchorMax; max[axis] = a; anchorMax = max;
            var sd = m_sizeDelta; sd[axis] = size; m_sizeDelta = sd;
            var pos = anchoredPosition;
            pos[axis] = end ? -inset - size * (1f - m_pivot[axis]) : inset + size * m_pivot[axis];
            anchoredPosition = pos;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        /// <summary>
        /// Empty in this stub, since rect, the offsets and anchoredPosition are computed from the
        /// stored values on each read and nothing is left to refresh. In Unity this call forces a
        /// pending layout recalculation.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }
}
