/*
 * Names an audio mixer group and an integer playback limit for a sound bus, read from XML.
 */
using Solrelix;
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
[XmlRoot]
public class GameDBSoundBus : DatabaseEntry {
    public GameDBSoundBus() : base() { }

    [XmlElement]
    public string MixerGroup { get; set; }

    [XmlElement]
    public int PlaybackLimit { get; set; }
}
