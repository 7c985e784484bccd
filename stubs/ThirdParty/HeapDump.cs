// Small working replacement of the vendored helper UnityHeapEx.HeapDump (walks the objects reachable from the game's static fields and writes them as XML).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using UnityEngine;

namespace UnityHeapEx
{
    /// <summary>
    /// Writes heapdump.xml to the persistent data folder: for each type of the game assembly its
    /// static fields, each with the estimated bytes first reached through it (an object reached
    /// earlier is counted once, where it was first seen).
    /// </summary>
    public static class HeapDump
    {
        public static void DumpToXml()
        {
            string path = Path.Combine(Application.persistentDataPath, "heapdump.xml");
            HeapWalker walker = new HeapWalker();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(path, settings))
            {
                writer.WriteStartElement("heapdump");
                long total = 0;
                foreach (Type type in HeapWalker.GetGameTypes())
                {
                    bool typeStarted = false;
                    foreach (FieldInfo field in HeapWalker.GetStaticFields(type))
                    {
                        object value;
                        if (!HeapWalker.TryGetStaticValue(field, out value))
                        {
                            continue;
                        }
                        if (!typeStarted)
                        {
                            writer.WriteStartElement("type");
                            writer.WriteAttributeString("name", type.GetFormattedName());
                            typeStarted = true;
                        }
                        long size = walker.Walk(value);
                        total += size;
                        writer.WriteStartElement("static");
                        writer.WriteAttributeString("name", field.Name);
                        writer.WriteAttributeString("type", value == null ? field.FieldType.GetFormattedName() : value.GetType().GetFormattedName());
                        writer.WriteAttributeString("size", size.ToString());
                        writer.WriteEndElement();
                    }
                    if (typeStarted)
                    {
                        writer.WriteEndElement();
                    }
                }
                writer.WriteStartElement("total");
                writer.WriteAttributeString("size", total.ToString());
                writer.WriteAttributeString("objects", walker.m_objectCount.ToString());
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            Debug.Log("Heap dump written to " + path);
        }
    }

    /// <summary>
    /// Follows references from a root through every field (base-class fields included, see
    /// TypeEx.EnumerateAllFields) and array element, visiting each object once. Sizes are estimates:
    /// an object header of two pointers plus its fields, strings two bytes a character.
    /// </summary>
    internal class HeapWalker
    {
        private class ReferenceComparer : IEqualityComparer<object>
        {
            bool IEqualityComparer<object>.Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }

        public long m_objectCount;
        public Dictionary<Type, long[]> m_typeStats = new Dictionary<Type, long[]>();

        private HashSet<object> m_visited = new HashSet<object>(new ReferenceComparer());
        private static Dictionary<Type, FieldInfo[]> sm_fields = new Dictionary<Type, FieldInfo[]>();
        private static Dictionary<Type, bool> sm_holdsReferences = new Dictionary<Type, bool>();

        /// <summary>The types of the game assembly, without the walker's own field cache.</summary>
        public static IEnumerable<Type> GetGameTypes()
        {
            Type[] types;
            try
            {
                types = typeof(HeapWalker).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }
            foreach (Type type in types)
            {
                if (type != null && !type.ContainsGenericParameters && type != typeof(HeapWalker))
                {
                    yield return type;
                }
            }
        }

        public static IEnumerable<FieldInfo> GetStaticFields(Type type)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!field.IsLiteral && !field.FieldType.IsPointer)
                {
                    yield return field;
                }
            }
        }

        /// <summary>False when the type cannot be initialised (its static constructor throws).</summary>
        public static bool TryGetStaticValue(FieldInfo field, out object value)
        {
            try
            {
                value = field.GetValue(null);
                return true;
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }

        /// <summary>Returns the estimated bytes of the objects first reached from root.</summary>
        public long Walk(object root)
        {
            long total = 0;
            Stack<object> pending = new Stack<object>();
            Push(root, pending);
            while (pending.Count > 0)
            {
                object obj = pending.Pop();
                Type type = obj.GetType();
                long size = 2 * IntPtr.Size;
                if (obj is string)
                {
                    size += 2 * ((string)obj).Length;
                }
                else if (type.IsArray)
                {
                    Array array = (Array)obj;
                    Type elementType = type.GetElementType();
                    size += (long)array.Length * FieldSize(elementType);
                    if (HoldsReferences(elementType))
                    {
                        foreach (object element in array)
                        {
                            PushContents(element, elementType, pending);
                        }
                    }
                }
                else
                {
                    foreach (FieldInfo field in GetInstanceFields(type))
                    {
                        size += FieldSize(field.FieldType);
                        PushContents(field.GetValue(obj), field.FieldType, pending);
                    }
                }
                total += size;
                m_objectCount++;
                long[] stats;
                if (!m_typeStats.TryGetValue(type, out stats))
                {
                    stats = new long[2];
                    m_typeStats[type] = stats;
                }
                stats[0]++;
                stats[1] += size;
            }
            return total;
        }

        private void Push(object obj, Stack<object> pending)
        {
            if (obj != null && !(obj is Pointer) && m_visited.Add(obj))
            {
                pending.Push(obj);
            }
        }

        /// <summary>A reference is followed; a struct held inline is searched for the references it holds.</summary>
        private void PushContents(object value, Type declaredType, Stack<object> pending)
        {
            if (value == null)
            {
                return;
            }
            if (!declaredType.IsValueType)
            {
                Push(value, pending);
                return;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum)
            {
                return;
            }
            foreach (FieldInfo field in GetInstanceFields(type))
            {
                PushContents(field.GetValue(value), field.FieldType, pending);
            }
        }

        private static FieldInfo[] GetInstanceFields(Type type)
        {
            FieldInfo[] fields;
            if (!sm_fields.TryGetValue(type, out fields))
            {
                List<FieldInfo> list = new List<FieldInfo>();
                foreach (FieldInfo field in type.EnumerateAllFields())
                {
                    if (!field.FieldType.IsPointer)
                    {
                        list.Add(field);
                    }
                }
                fields = list.ToArray();
                sm_fields[type] = fields;
            }
            return fields;
        }

        /// <summary>Whether a value of the type can lead to an object: a reference, or a struct holding one.</summary>
        private static bool HoldsReferences(Type type)
        {
            if (type.IsPointer || type.IsPrimitive || type.IsEnum)
            {
                return false;
            }
            bool holds = !type.IsValueType;
            if (!holds && !sm_holdsReferences.TryGetValue(type, out holds))
            {
                foreach (FieldInfo field in GetInstanceFields(type))
                {
                    holds |= HoldsReferences(field.FieldType);
                }
                sm_holdsReferences[type] = holds;
            }
            return holds;
        }

        private static long FieldSize(Type type)
        {
            if (!type.IsValueType || type.IsPointer)
            {
                return IntPtr.Size;
            }
            if (type.IsEnum)
            {
                type = Enum.GetUnderlyingType(type);
            }
            if (type.IsPrimitive)
            {
                if (type == typeof(IntPtr) || type == typeof(UIntPtr))
                {
                    return IntPtr.Size;
                }
                if (type == typeof(bool))
                {
                    return 1;
                }
                if (type == typeof(char))
                {
                    return 2;
                }
                return System.Runtime.InteropServices.Marshal.SizeOf(type);
            }
            long size = 0;
            foreach (FieldInfo field in GetInstanceFields(type))
            {
                size += FieldSize(field.FieldType);
            }
            return size;
        }
    }
}
