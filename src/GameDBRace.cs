using System;

using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Appearance ranges for randomly generated characters; each Min is meant to be no greater than its
/// Max.
/// </summary>
[Serializable]
[XmlRoot]
public class GameDBRace : DatabaseEntry {
	[XmlElement]
	public float SkinHueMin { get; private set; }

	[XmlElement]
	public float SkinHueMax { get; private set; }

	[XmlElement]
	public float SkinSaturationMin { get; private set; }

	[XmlElement]
	public float SkinSaturationMax { get; private set; }

	[XmlElement]
	public float SkinValueMin { get; private set; }

	[XmlElement]
	public float SkinValueMax { get; private set; }

	[XmlElement]
	public float HairHueMin { get; private set; }

	[XmlElement]
	public float HairHueMax { get; private set; }

	[XmlElement]
	public float HairSaturationMin { get; private set; }

	[XmlElement]
	public float HairSaturationMax { get; private set; }

	[XmlElement]
	public float HairValueMin { get; private set; }

	[XmlElement]
	public float HairValueMax { get; private set; }

	/// <summary>
	/// Integer index ranges that select hair and eye variants.
	/// </summary>
	[XmlElement]
	public int HairIndexMin { get; private set; }

	[XmlElement]
	public int HairIndexMax { get; private set; }

	[XmlElement]
	public int EyeIndexMin { get; private set; }

	[XmlElement]
	public int EyeIndexMax { get; private set; }

	public GameDBRace() : base() {

	}
}
