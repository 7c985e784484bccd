using Solrelix;
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
[XmlRoot]
public class GameDBSoundConfig : DatabaseEntry {
    public GameDBSoundConfig() : base() { }

    /// <summary>
    /// low-pass filter cutoff frequency on normal zoom level
    /// </summary>
    [XmlElement]
    public float LowPassCenter { get; set; }

    /// <summary>
    /// Cutoff frequency away from the center zoom level, paired with LowPassCenter.
    /// </summary>
    [XmlElement]
    public float LowPassEdge { get; set; }

    /// <summary>
    /// logarithmic volume scale on zoomed IN level
    /// </summary>
    [XmlElement]
    public float VolumeDBZoomIn { get; set; }

    /// <summary>
    /// logarithmic volume scale on zoomed OUT level
    /// </summary>
    [XmlElement]
    public float VolumeDBZoomOut { get; set; }
}
