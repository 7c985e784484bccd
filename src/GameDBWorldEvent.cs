using System;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// A world event; the modifier and the duration in days are each given as a min and max pair.
/// </summary>
[XmlRoot]
public class GameDBWorldEvent : DatabaseEntry
{
    [XmlElement]
    public string DescriptionID { get; private set; }
    [XmlElement]
    public int IconIndex { get; private set; }
    [XmlElement]
    public GameDBWorldEventModifierType Type { get; private set; }
    [XmlElement]
    public int ModifierMin { get; private set; }
    [XmlElement]
    public int ModifierMax { get; private set; }
    [XmlElement]
    public int DurationDaysMin { get; private set; }
    [XmlElement]
    public int DurationDaysMax { get; private set; }
    /// <summary>
    /// When set, the event is left out of random picks.
    /// </summary>
    [XmlElement]
    public bool SkipRandomSelection { get; private set; }
    [XmlElement]
    public string Tag { get; private set; }
    [XmlElement]
    public bool ForceBiohazardClothes { get; private set; }
}
