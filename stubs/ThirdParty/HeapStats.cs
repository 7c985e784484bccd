// Small working replacement of the vendored helper UnityHeapEx.HeapStats (per-type counts and sizes of the objects reachable from the game's static fields, as text).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace UnityHeapEx
{
    /// <summary>
    /// Writes heapstats.txt to the persistent data folder: one line per type reached from the game
    /// assembly's static fields, with its object count and estimated bytes, largest first.
    /// </summary>
    public static class HeapStats
    {
        public static void DumpToTxt()
        {
            string path = Path.Combine(Application.persistentDataPath, "heapstats.txt");
            HeapWalker walker = new HeapWalker();
            long total = 0;
            foreach (Type type in HeapWalker.GetGameTypes())
            {
                foreach (FieldInfo field in HeapWalker.GetStaticFields(type))
                {
                    object value;
                    if (HeapWalker.TryGetStaticValue(field, out value))
                    {
                        total += walker.Walk(value);
                    }
                }
            }

            List<KeyValuePair<Type, long[]>> stats = new List<KeyValuePair<Type, long[]>>(walker.m_typeStats);
            stats.Sort((a, b) => b.Value[1].CompareTo(a.Value[1]));
            using (StreamWriter writer = new StreamWriter(path, false))
            {
                writer.WriteLine("Total: " + walker.m_objectCount + " objects, " + total + " bytes");
                foreach (KeyValuePair<Type, long[]> entry in stats)
                {
                    writer.WriteLine(entry.Key.GetFormattedName() + "\t" + entry.Value[0] + "\t" + entry.Value[1]);
                }
            }
            Debug.Log("Heap stats written to " + path);
        }
    }
}
