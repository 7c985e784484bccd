// Stand-in for the engine's Resources: no resource files exist, so each load gives a blank placeholder asset.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

        // Without a type: the folder names the asset type when it is an engine type (e.g. "AudioMixer/..."),
        // otherwise the path is a prefab.
        public static Object Load(string path)
        {
            string folder = path.Split('/')[0];
            Type type = typeof(Object).Assembly.GetTypes().FirstOrDefault(
                t => t.Name == folder && t.IsPublic && typeof(Object).IsAssignableFrom(t) && t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t));
            return Load(path, type ?? typeof(GameObject));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = systemTypeInstance.FullName + ":" + path;
            Object asset;
            if (s_loaded.TryGetValue(key, out asset) && !Object.IsNull(asset)) return asset;
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (systemTypeInstance == typeof(GameObject) || systemTypeInstance == typeof(Object))
            {
                asset = Placeholders.MakeAsset(name, 0);
            }
            else if (typeof(Component).IsAssignableFrom(systemTypeInstance))
            {
                asset = Placeholders.MakeAsset(name, 0).FindComponent(systemTypeInstance, true);
            }
            else
            {
                asset = Blank(systemTypeInstance);
                if ((object)asset == null) return null;
                asset.name = name;
            }
            s_loaded[key] = asset;
            return asset;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (KeyValuePair<string, Object> pair in s_loaded.ToArray())
            {
                if ((object)pair.Value == (object)assetToUnload) s_loaded.Remove(pair.Key);
            }
        }

        internal static void Clear()
        {
            s_loaded.Clear();
        }

        // A blank asset of the type: made with its parameterless constructor, or else with the fewest
        // arguments (1 for sizes, defaults for the rest; never a copy constructor). An abstract texture type gives a Texture2D.
        static Object Blank(Type type)
        {
            if (type.IsAbstract)
            {
                if (!type.IsAssignableFrom(typeof(Texture2D))) return null;
                type = typeof(Texture2D);
            }
            ConstructorInfo best = null;
            foreach (ConstructorInfo ctor in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Not a copy constructor: there is nothing to copy from.
                if (ctor.GetParameters().Any(p => p.ParameterType.IsAssignableFrom(type))) continue;
                if (best == null || ctor.GetParameters().Length < best.GetParameters().Length) best = ctor;
            }
            if (best == null) return null;
            ParameterInfo[] parameters = best.GetParameters();
            object[] args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                Type p = parameters[i].ParameterType;
                if (p == typeof(int)) args[i] = 1;
                else if (p.IsValueType) args[i] = Activator.CreateInstance(p);
                else args[i] = null;
            }
            return (Object)best.Invoke(args);
        }
    }
}
