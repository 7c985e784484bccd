/*
 * Database entry holding a single string value loaded from XML.
 */
using System;
using System.Xml.Serialization;

[XmlRoot, Serializable]
public class GameDBTweakableString : DatabaseEntry
{
    [XmlElement]
    public string Value { get; set; }    
}
