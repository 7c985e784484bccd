/*
 * Maps the full name of every concrete DatabaseEntry subclass in the executing assembly to a
 * delegate that deserializes that type with XmlSerializer. The map is built once, when the class
 * is initialized. Create picks the delegate by name; an unknown name is logged and gives null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public class DatabaseEntryFactory
{
  private static Dictionary<string, DatabaseEntryFactoryDelegate> typeMap = DatabaseEntryFactory.CreateTypeMap();

  public static Dictionary<string, DatabaseEntryFactoryDelegate> CreateTypeMap()
  {
    Dictionary<string, DatabaseEntryFactoryDelegate> dictionary = new Dictionary<string, DatabaseEntryFactoryDelegate>();
    Type type = typeof (DatabaseEntry);
    Assembly executingAssembly = Assembly.GetExecutingAssembly();
    foreach (Type type1 in executingAssembly.GetTypes())
    {
      // Abstract classes and DatabaseEntry itself are skipped, since IsSubclassOf is false for the
      // type itself.
      if (type1.IsClass && !type1.IsAbstract && type1.IsSubclassOf(type))
      {
        Type tempType = type1;
        // Keys come from Type.ToString(), the namespace-qualified name, so Create needs that exact
        // spelling.
        dictionary.Add(tempType.ToString(), (DatabaseEntryFactoryDelegate) (reader =>
        {
          XmlSerializer xmlSerializer = new XmlSerializer(tempType);
          return (DatabaseEntry) xmlSerializer.Deserialize(reader);
        }));
      }
    }
    return dictionary;
  }

  public static DatabaseEntry Create(string entryTypeName, XmlReader reader)
  {
    // A null name returns null without logging.
    if (entryTypeName == null)
      return (DatabaseEntry) null;
    DatabaseEntryFactoryDelegate entryFactoryDelegate;
    if (DatabaseEntryFactory.typeMap.TryGetValue(entryTypeName, out entryFactoryDelegate))
      return entryFactoryDelegate(reader);
    Debug.LogError((object) ("Unknown Database Entry type: " + entryTypeName));
    return (DatabaseEntry) null;
  }
}
