/*
 * Reflection helpers: one lists every instance field of a type, including private ones from base
 * classes, and the other builds a readable name for a type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System;

namespace UnityHeapEx
{
    public static class TypeEx
    {
        public static IEnumerable<FieldInfo> EnumerateAllFields(this Type type)
        {
            // Recursing into the base type first yields base-class fields before derived ones;
            // DeclaredOnly keeps any field from appearing twice.
            if(type.BaseType != null)
            {
                foreach(var fieldInfo in EnumerateAllFields(type.BaseType))
                {
                    yield return fieldInfo;
                }
            }
            
            foreach(var fieldInfo in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                yield return fieldInfo;
            }
        }

        public static string GetFormattedName(this Type type)
        {
            String formattedName = type.Name;
            formattedName = formattedName.Replace("<", "(").Replace(">", ")");

            // For closed generic types the arguments are appended in parentheses, e.g.
            // Dictionary<string, List<int>> becomes "Dictionary`2(String, List`1(Int32))"; open
            // generic types keep only the name.
            if(type.IsGenericType)
            {
                if(!type.ContainsGenericParameters)
                {
                    formattedName = formattedName +
                        "(" +
                        string.Join(", ", type.GetGenericArguments().Select(GetFormattedName).ToArray()) +
                        ")";
                }
            }

            if(type.IsNested)
            {
                formattedName = GetFormattedName(type.DeclaringType) + "." + formattedName;
            }

            return formattedName;
        }

    }
}
