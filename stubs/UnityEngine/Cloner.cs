// Stand-in for the engine's Instantiate: copies an object, or a GameObject with its hierarchy and components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        sealed class Identity : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
            public int GetHashCode(object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, bool setPosition, Vector3 position)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceRoot = original as GameObject;
            Component sourceComponent = original as Component;
            if ((object)sourceComponent != null) sourceRoot = sourceComponent.m_gameObject;
            if ((object)sourceRoot == null)
            {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                Dictionary<object, object> none = new Dictionary<object, object>(new Identity());
                Remap(copy, none, typeof(Object));
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(new Identity());
            List<GameObject> sources = new List<GameObject>();
            Collect(sourceRoot, sources);
            List<GameObject> clones = new List<GameObject>();
            foreach (GameObject source in sources)
            {
                GameObject go = new GameObject(source.name, source.m_placeholder, source.m_placeholderDepth, false, false);
                go.m_components.Clear();
                go.m_activeSelf = source.m_activeSelf;
                go.m_activeCached = false;
                go.tag = source.tag;
                map[source] = go;
                clones.Add(go);
                foreach (Component c in source.m_components)
                {
                    if (Object.IsNull(c)) continue;
                    Component copy = (Component)c.ShallowCopy();
                    copy.m_gameObject = go;
                    go.m_components.Add(copy);
                    map[c] = copy;
                    Transform t = copy as Transform;
                    if ((object)t != null)
                    {
                        go.m_transform = t;
                        t.m_children = new List<Transform>();
                        t.m_parent = null;
                    }
                    MonoBehaviour b = copy as MonoBehaviour;
                    if ((object)b != null)
                    {
                        b.m_awoken = false;
                        b.m_enabledState = false;
                        b.m_started = false;
                        b.m_fill = go.m_placeholder;
                    }
                }
            }
            GameObject root = (GameObject)map[sourceRoot];
            root.name = sourceRoot.name + "(Clone)";
            for (int i = 1; i < sources.Count; i++)
            {
                Transform t = clones[i].m_transform;
                t.m_parent = (Transform)map[sources[i].m_transform.m_parent];
                t.m_parent.m_children.Add(t);
            }
            foreach (GameObject go in clones)
            {
                foreach (Component c in go.m_components)
                {
                    if (!(c is Transform)) Remap(c, map, c is MonoBehaviour ? typeof(MonoBehaviour) : typeof(Component));
                }
            }
            if (setPosition) root.m_transform.position = position;
            if ((object)parent != null) root.m_transform.SetParent(parent, worldPositionStays);
            foreach (GameObject go in clones)
            {
                foreach (Component c in go.m_components)
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if ((object)b != null) EngineLoop.RegisterBehaviour(b);
                }
            }
            EngineLoop.RefreshActive(root);
            return (Object)map[original];
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.m_transform.m_children) Collect(child.m_gameObject, into);
        }

        // Points the copied fields at the copies inside the new hierarchy; arrays and lists get their own copy,
        // and so do the engine's own event objects (UnityEvent and the like).
        static void Remap(object target, Dictionary<object, object> map, Type stopAt)
        {
            for (Type t = target.GetType(); t != null && t != stopAt && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.FieldType.IsPrimitive || f.FieldType.IsEnum) continue;
                    object value = f.GetValue(target);
                    if (value == null) continue;
                    object copy = CopyValue(value, map, 0);
                    if (!ReferenceEquals(copy, value)) f.SetValue(target, copy);
                }
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            object mapped;
            if (map.TryGetValue(value, out mapped)) return mapped;
            if (value is Object || value is string || value is Delegate || value.GetType().IsValueType) return value;
            Array array = value as Array;
            if (array != null)
            {
                if (array.Rank != 1 || depth > 2) return value;
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), map, depth + 1), i);
                return copy;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (depth > 2) return value;
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (type.Assembly == typeof(Object).Assembly && depth <= 2)
            {
                object copy = s_memberwiseClone.Invoke(value, null);
                map[value] = copy;
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (f.FieldType.IsPrimitive || f.FieldType.IsEnum) continue;
                        object v = f.GetValue(copy);
                        object c = CopyValue(v, map, depth + 1);
                        if (!ReferenceEquals(c, v)) f.SetValue(copy, c);
                    }
                }
                return copy;
            }
            // The game's own classes and any other reference value stay shared between original
            // and clone here, whereas the engine's Instantiate gives the clone fresh copies of
            // serializable classes.
            return value;
        }

        static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    }
}
