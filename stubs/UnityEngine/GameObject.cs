// Stand-in for the engine's GameObject: components, activation, and the placeholders that stand in for scene and prefab content.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        // The activity the components were last told about (OnEnable/OnDisable sent).
        internal bool m_activeCached;
        internal bool m_dontDestroyOnLoad;
        // Placeholder: stands in for content a scene or prefab would hold; GetComponent and Find make what is asked for.
        internal bool m_placeholder;
        internal int m_placeholderDepth;
        // Asset: a prefab that is not in the scene (active but not in the hierarchy, as the engine's prefab assets are).
        internal bool m_isAsset;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            EngineLoop.RegisterGameObject(this);
            m_activeCached = true;
        }

        internal GameObject(string name, bool placeholder, int depth, bool asset, bool rectTransform)
        {
            this.name = name;
            m_placeholder = placeholder;
            m_placeholderDepth = depth;
            m_isAsset = asset;
            m_transform = rectTransform ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            EngineLoop.RegisterGameObject(this);
            m_activeCached = !asset;
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public string tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_activeSelf) return false;
                Transform parent = m_transform.m_parent;
                if ((object)parent == null) return !m_isAsset;
                return parent.m_gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            m_activeSelf = value;
            EngineLoop.RefreshActive(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return null;
            if (componentType == typeof(RectTransform)) return UseRectTransform();
            if (NeedsRectTransform(componentType)) UseRectTransform();
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.m_gameObject = this;
            m_components.Add(component);
            // A text mesh draws on a renderer of its own, with the default font's material.
            if (componentType == typeof(TextMesh) && (object)FindComponent(typeof(MeshRenderer), false) == null) ((Renderer)AddComponent(typeof(MeshRenderer))).material = new Material(Shader.Find("GUI/Text Shader"));
            MonoBehaviour behaviour = component as MonoBehaviour;
            if ((object)behaviour != null)
            {
                behaviour.m_fill = m_placeholder || EngineLoop.s_building;
                EngineLoop.RegisterBehaviour(behaviour);
                // While a scene is built, every behaviour is noted to be filled once the scene is
                // there (a scene's fields are there whether its object is active or not).
                if (m_activeCached || EngineLoop.s_building) EngineLoop.Activate(behaviour);
                // A prefab's too.
                else if (m_placeholder) Placeholders.Fill(behaviour);
            }
            return component;
        }

        // UI components sit on a RectTransform, as the engine's UI components require.
        static bool NeedsRectTransform(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.Namespace == "UnityEngine.UI" || t.FullName == "UnityEngine.Canvas") return true;
            }
            return false;
        }

        internal RectTransform UseRectTransform()
        {
            RectTransform rect = m_transform as RectTransform;
            if ((object)rect != null) return rect;
            Transform old = m_transform;
            rect = new RectTransform();
            rect.m_gameObject = this;
            rect.m_parent = old.m_parent;
            rect.m_children = old.m_children;
            rect.m_localPosition = old.m_localPosition;
            rect.m_localScale = old.m_localScale;
            foreach (Transform child in rect.m_children) child.m_parent = rect;
            if ((object)old.m_parent != null)
            {
                int index = old.m_parent.m_children.IndexOf(old);
                old.m_parent.m_children[index] = rect;
            }
            m_components[m_components.IndexOf(old)] = rect;
            m_transform = rect;
            old.m_destroyed = true;
            return rect;
        }

        internal Component FindComponent(Type type, bool make)
        {
            foreach (Component c in m_components)
            {
                if (!IsNull(c) && type.IsInstanceOfType(c)) return c;
            }
            if (make && m_placeholder && !m_destroyed && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !EngineLoop.AddedByGame.Contains(type))
            {
                return AddComponent(type);
            }
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)FindComponent(typeof(T), true);
        }

        public Component GetComponent(Type type)
        {
            return FindComponent(type, true);
        }

        internal Component FindInChildren(Type type, bool includeInactive)
        {
            if (activeInHierarchy || includeInactive || m_isAsset)
            {
                Component c = FindComponent(type, false);
                if ((object)c != null) return c;
            }
            foreach (Transform child in m_transform.m_children)
            {
                Component c = child.m_gameObject.FindInChildren(type, includeInactive);
                if ((object)c != null) return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Component c = FindInChildren(typeof(T), includeInactive);
            if ((object)c == null) c = FindComponent(typeof(T), true);
            return (T)(object)c;
        }

        internal void CollectInChildren(Type type, bool includeInactive, List<Component> into)
        {
            if (activeInHierarchy || includeInactive || m_isAsset)
            {
                foreach (Component c in m_components)
                {
                    if (!IsNull(c) && type.IsInstanceOfType(c)) into.Add(c);
                }
            }
            foreach (Transform child in m_transform.m_children)
            {
                child.m_gameObject.CollectInChildren(type, includeInactive, into);
            }
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<Component> found = new List<Component>();
            CollectInChildren(typeof(T), includeInactive, found);
            // A placeholder stands in for a prefab whose parts the code takes by index (a button's
            // background and icon): when it holds fewer than two and none of its own, it gets two, its
            // own and a child's, ahead of one the game has since put on a child.
            if ((found.Count == 0 || found.Count == 1 && (object)found[0].m_gameObject != this) && m_placeholder && !m_destroyed && typeof(Component).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract && !EngineLoop.AddedByGame.Contains(typeof(T)))
            {
                found.Insert(0, FindComponent(typeof(T), true));
                found.Insert(1, Placeholders.MakeChild(this, typeof(T).Name).FindComponent(typeof(T), true));
            }
            T[] result = new T[found.Count];
            for (int i = 0; i < found.Count; i++) result[i] = (T)(object)found[i];
            return result;
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; (object)t != null; t = t.m_parent)
            {
                if (!t.m_gameObject.activeInHierarchy) continue;
                Component c = t.m_gameObject.FindComponent(typeof(T), false);
                if ((object)c != null) return (T)(object)c;
            }
            if (m_placeholder) return (T)(object)FindComponent(typeof(T), true);
            return default(T);
        }
    }
}
