// Stand-in for the content of the engine's scene and prefab files, which are not written: blank placeholder objects.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    static class Placeholders
    {
        // Placeholders made for the fields of placeholders go this deep, no deeper.
        const int MaxDepth = 3;

        internal static GameObject MakeChild(GameObject owner, string name)
        {
            GameObject go = new GameObject(name, true, owner.m_placeholderDepth + 1, false, true);
            go.m_transform.SetParent(owner.m_transform, false);
            return go;
        }

        // A prefab that is not in the scene; Instantiate gives placeholder clones of it.
        internal static GameObject MakeAsset(string name, int depth)
        {
            return new GameObject(name, true, depth, true, true);
        }

        // What the engine's serializer leaves in the fields a scene or a prefab wires: null GameObject and
        // Component fields get a blank placeholder (a field named as a prefab gets a prefab placeholder, the
        // others a child placeholder), null arrays and lists are empty, null strings "".
        internal static void Fill(MonoBehaviour b)
        {
            b.m_fill = false;
            GameObject owner = b.m_gameObject;
            int depth = owner.m_placeholder ? owner.m_placeholderDepth : 0;
            foreach (FieldInfo f in b.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.IsInitOnly || f.IsNotSerialized) continue;
                Type type = f.FieldType;
                object value = f.GetValue(b);
                if (type == typeof(string))
                {
                    if (value == null) f.SetValue(b, "");
                }
                else if (type.IsArray)
                {
                    if (value == null && type.GetArrayRank() == 1) f.SetValue(b, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    if (value == null) f.SetValue(b, Activator.CreateInstance(type));
                }
                else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                {
                    if (!Object.IsNull(value as Object) || depth >= MaxDepth) continue;
                    if (type != typeof(GameObject) && type.IsAbstract) continue;
                    GameObject go = f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0
                        ? MakeAsset(f.Name, depth + 1)
                        : MakeChild(owner, f.Name);
                    if (type == typeof(GameObject)) f.SetValue(b, go);
                    else f.SetValue(b, go.FindComponent(type, true));
                }
            }
            if (EngineLoop.SceneValues != null) EngineLoop.SceneValues(b);
        }
    }
}
