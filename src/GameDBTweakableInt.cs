/*
 * Database entry holding a single integer value loaded from XML.
 */
using System;
using System.Xml.Serialization;

[XmlRoot, Serializable]
public class GameDBTweakableInt : DatabaseEntry
{
    [XmlElement]
    public int Value { get; set; }    
}
