// Stands in for UnityEngine.Transform and RectTransform: hierarchy, local/world placement and anchored rects (no layout pass).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        [SerializeField] internal Vector3 m_LocalPosition;
        [SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();

        internal Transform() { hasChanged = true; }

        public bool hasChanged { get; set; }
        /// <summary>
        /// Read-only in this stub, so reparenting must go through SetParent; Unity's parent also
        /// has a setter that reparents and keeps the world position.
        /// </summary>
        public Transform parent { get { return m_Parent; } }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount { get { return m_Children.Count; } }
        public Transform GetChild(int index) { return m_Children[index]; }

        internal virtual Vector3 GetLocalPosition() { return m_LocalPosition; }
        internal virtual void SetLocalPosition(Vector3 v) { m_LocalPosition = v; }

        public Vector3 localPosition { get { return GetLocalPosition(); } set { SetLocalPosition(value); hasChanged = true; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; hasChanged = true; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; hasChanged = true; } }

        public Vector3 position
        {
            get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        /// <summary>
        /// Public in Unity; internal in this stub, as are TransformPoint and InverseTransformPoint
        /// below.
        /// </summary>
        internal Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        internal Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return m_Parent == null ? v : m_Parent.TransformPoint(v);
        }

        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(m_LocalRotation) * (p - localPosition), m_LocalScale);
        }

        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }
        static Vector3 Div(Vector3 a, Vector3 b) { return new Vector3(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z)); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_Parent) return;
            Vector3 p = position, s = lossyScale;
            Quaternion r = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            SetParentRaw(parent);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
                localScale = parent == null ? s : Div(s, parent.lossyScale);
            }
            hasChanged = true;
            if (gameObject.activeInHierarchy != wasActive) gameObject.Refresh();
        }

        internal void SetParentRaw(Transform parent)
        {
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = parent;
            if (parent != null) parent.m_Children.Add(this);
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchoredPosition;
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);
        /// <summary>
        /// Unity exposes pivot as a public property; this stub has none, so code here can only read
        /// this field.
        /// </summary>
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; hasChanged = true; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; hasChanged = true; } }
        public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; hasChanged = true; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; hasChanged = true; } }

        static Vector2 Mul(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
        Vector2 ParentSize { get { var p = m_Parent as RectTransform; return p == null ? Vector2.zero : p.rect.size; } }

        public Rect rect
        {
            get
            {
                var size = m_SizeDelta + Mul(m_AnchorMax - m_AnchorMin, ParentSize);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>The point in the parent's space that anchoredPosition is measured from.</summary>
        Vector2 AnchorReference
        {
            get
            {
                var p = m_Parent as RectTransform;
                if (p == null) return Vector2.zero;
                var pr = p.rect;
                return pr.min + Mul(pr.size, m_AnchorMin + Mul(m_AnchorMax - m_AnchorMin, m_Pivot));
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            var v = AnchorReference + m_AnchoredPosition;
            return new Vector3(v.x, v.y, m_LocalPosition.z);
        }

        internal override void SetLocalPosition(Vector3 v)
        {
            m_AnchoredPosition = (Vector2)v - AnchorReference;
            m_LocalPosition.z = v.z;
        }

        public Vector2 offsetMin
        {
            get { return m_AnchoredPosition - Mul(m_SizeDelta, m_Pivot); }
            set
            {
                var d = value - offsetMin;
                m_SizeDelta -= d;
                m_AnchoredPosition += Mul(d, Vector2.one - m_Pivot);
                hasChanged = true;
            }
        }

        public Vector2 offsetMax
        {
            get { return m_AnchoredPosition + Mul(m_SizeDelta, Vector2.one - m_Pivot); }
            set
            {
                var d = value - offsetMax;
                m_SizeDelta += d;
                m_AnchoredPosition += Mul(d, m_Pivot);
                hasChanged = true;
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var parent = ParentSize;
            var span = m_AnchorMax - m_AnchorMin;
            if (axis == Axis.Horizontal) m_SizeDelta.x = size - parent.x * span.x;
            else m_SizeDelta.y = size - parent.y * span.y;
            hasChanged = true;
        }
    }
}
