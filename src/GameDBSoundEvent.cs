using Solrelix;
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
[XmlRoot]
public class GameDBSoundEvent : DatabaseEntry {

    public GameDBSoundEvent() : base() {
    }

    /// <summary>
    /// Clip names; null when the element is missing.
    /// </summary>
    [XmlArray("AudioClips")]
    [XmlArrayItem("AudioClip")]
	public string[] AudioClips { get; set; }

    [XmlElement]
    public DatabaseEntryRef<GameDBSoundBus> SoundBusRef { get; set; }

    /// <summary>
    /// Relative volume for the clip, must be below 0!
    /// </summary>
    [XmlElement]
    public float VolumeDB { get; set; }

}
