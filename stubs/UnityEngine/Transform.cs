// Stand-in for the engine's Transform and RectTransform: the hierarchy and the values set on it (no layout is computed).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition;
        internal Vector3 m_localScale = new Vector3(1f, 1f, 1f);

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        internal Transform root
        {
            get
            {
                Transform t = this;
                while ((object)t.m_parent != null) t = t.m_parent;
                return t;
            }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        internal Vector3 lossyScale
        {
            get
            {
                if ((object)m_parent == null) return m_localScale;
                Vector3 p = m_parent.lossyScale;
                return new Vector3(p.x * m_localScale.x, p.y * m_localScale.y, p.z * m_localScale.z);
            }
        }

        // World position: the parent's position plus the local position in the parent's scale (rotation is not kept).
        public Vector3 position
        {
            get
            {
                if ((object)m_parent == null) return m_localPosition;
                Vector3 p = m_parent.position;
                Vector3 s = m_parent.lossyScale;
                return new Vector3(p.x + s.x * m_localPosition.x, p.y + s.y * m_localPosition.y, p.z + s.z * m_localPosition.z);
            }
            set
            {
                if ((object)m_parent == null) { m_localPosition = value; return; }
                Vector3 p = m_parent.position;
                Vector3 s = m_parent.lossyScale;
                m_localPosition = new Vector3(Divide(value.x - p.x, s.x), Divide(value.y - p.y, s.y), Divide(value.z - p.z, s.z));
            }
        }

        static float Divide(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        public void Translate(Vector3 translation)
        {
            Vector3 p = position;
            position = new Vector3(p.x + translation.x, p.y + translation.y, p.z + translation.z);
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (IsNull(parent)) parent = null;
            if ((object)parent == (object)m_parent) return;
            Vector3 worldPosition = position;
            Vector3 worldScale = lossyScale;
            if ((object)m_parent != null) m_parent.m_children.Remove(this);
            m_parent = parent;
            if ((object)parent != null) parent.m_children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                if ((object)parent != null)
                {
                    Vector3 s = parent.lossyScale;
                    m_localScale = new Vector3(Divide(worldScale.x, s.x), Divide(worldScale.y, s.y), Divide(worldScale.z, s.z));
                }
                else
                {
                    m_localScale = worldScale;
                }
            }
            EngineLoop.RefreshActive(m_gameObject);
        }

        // Finds a child by name, or by a path of names separated by '/'. On a placeholder, what is missing is made.
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.m_children)
                {
                    if (child.m_gameObject.name == part) { next = child; break; }
                }
                if ((object)next == null)
                {
                    GameObject owner = current.m_gameObject;
                    if (!owner.m_placeholder) return null;
                    GameObject made = Placeholders.MakeChild(owner, part);
                    next = made.m_transform;
                }
                current = next;
            }
            return current;
        }

        public void SetSiblingIndex(int index)
        {
            if ((object)m_parent == null) return;
            List<Transform> siblings = m_parent.m_children;
            siblings.Remove(this);
            if (index < 0) index = 0;
            if (index > siblings.Count) index = siblings.Count;
            siblings.Insert(index, this);
        }
    }

    public sealed class RectTransform : Transform
    {
        internal Vector2 m_sizeDelta = new Vector2(100f, 100f);
        internal Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_pivot = new Vector2(0.5f, 0.5f);

        // The anchored position is kept as the local position (anchors are not laid out).
        public Vector2 anchoredPosition
        {
            get { return new Vector2(m_localPosition.x, m_localPosition.y); }
            set { m_localPosition = new Vector3(value.x, value.y, m_localPosition.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Vector2 sizeDelta
        {
            get { return m_sizeDelta; }
            set { m_sizeDelta = value; }
        }

        public Vector2 anchorMin
        {
            get { return m_anchorMin; }
            set { m_anchorMin = value; }
        }

        public Vector2 anchorMax
        {
            get { return m_anchorMax; }
            set { m_anchorMax = value; }
        }

        public Vector2 pivot
        {
            get { return m_pivot; }
            set { m_pivot = value; }
        }

        // Size: the sizeDelta plus the stretch between the anchors of the parent's rect.
        public Rect rect
        {
            get
            {
                float width = m_sizeDelta.x;
                float height = m_sizeDelta.y;
                RectTransform parentRect = m_parent as RectTransform;
                if ((object)parentRect != null)
                {
                    Rect p = parentRect.rect;
                    width += p.width * (m_anchorMax.x - m_anchorMin.x);
                    height += p.height * (m_anchorMax.y - m_anchorMin.y);
                }
                return new Rect(-m_pivot.x * width, -m_pivot.y * height, width, height);
            }
        }

        // Bottom-left, top-left, top-right, bottom-right, in world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // No rotation is kept, so all four corners share the pivot's z and stay axis-aligned.
            // In Unity a rotated rect's corners follow its rotation.
            Rect r = rect;
            Vector3 p = position;
            Vector3 s = lossyScale;
            float x0 = p.x + r.x * s.x, x1 = p.x + (r.x + r.width) * s.x;
            float y0 = p.y + r.y * s.y, y1 = p.y + (r.y + r.height) * s.y;
            fourCornersArray[0] = new Vector3(x0, y0, p.z);
            fourCornersArray[1] = new Vector3(x0, y1, p.z);
            fourCornersArray[2] = new Vector3(x1, y1, p.z);
            fourCornersArray[3] = new Vector3(x1, y0, p.z);
        }
    }
}
