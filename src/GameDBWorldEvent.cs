/*
 * Holds the XML-loaded definition of one world event. It stores a description key, an icon, a
 * modifier type, paired minimum and maximum bounds for the modifier and for the duration in days,
 * a tag, and switches for skipping random selection and forcing biohazard clothes.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[XmlRoot]
public class GameDBWorldEvent : DatabaseEntry
{
    [XmlElement]
    public string DescriptionID { get; set; }
    [XmlElement]
    public int IconIndex { get; set; }
    [XmlElement]
    public GameDBWorldEventModifierType Type { get; set; }
    [XmlElement]
    public int ModifierMin { get; set; }
    [XmlElement]
    public int ModifierMax { get; set; }
    [XmlElement]
    public int DurationDaysMin { get; set; }
    [XmlElement]
    public int DurationDaysMax { get; set; }
    [XmlElement]
    public bool SkipRandomSelection { get; set; }
    [XmlElement]
    public string Tag { get; set; }
    [XmlElement]
    public bool ForceBiohazardClothes { get; set; }
}
