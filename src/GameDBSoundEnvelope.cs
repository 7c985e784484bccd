/*
 * Holds two float envelope values for a sound, Sustain and Release, read as XML elements.
 */
using Solrelix;
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
[XmlRoot]
public class GameDBSoundEnvelope : DatabaseEntry {
    public GameDBSoundEnvelope() : base() { }

    [XmlElement]
    public float Sustain { get; set; }

    [XmlElement]
    public float Release { get; set; }
}
