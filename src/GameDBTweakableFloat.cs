/*
 * Database entry holding a single float value loaded from XML.
 */
using System;
using System.Xml.Serialization;

[XmlRoot, Serializable]
public class GameDBTweakableFloat : DatabaseEntry
{
    [XmlElement]
    public float Value { get; set; }    
}
