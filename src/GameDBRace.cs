/*
 * Holds per-race ranges, as Min and Max pairs, for skin and hair hue, saturation and value, and
 * for hair and eye index numbers, all read from XML.
 */
using System;

using System.Xml.Serialization;
using UnityEngine;

[Serializable]
[XmlRoot]
public class GameDBRace : DatabaseEntry {
	[XmlElement]
	public float SkinHueMin { get; set; }

	[XmlElement]
	public float SkinHueMax { get; set; }

	[XmlElement]
	public float SkinSaturationMin { get; set; }

	[XmlElement]
	public float SkinSaturationMax { get; set; }

	[XmlElement]
	public float SkinValueMin { get; set; }

	[XmlElement]
	public float SkinValueMax { get; set; }

	[XmlElement]
	public float HairHueMin { get; set; }

	[XmlElement]
	public float HairHueMax { get; set; }

	[XmlElement]
	public float HairSaturationMin { get; set; }

	[XmlElement]
	public float HairSaturationMax { get; set; }

	[XmlElement]
	public float HairValueMin { get; set; }

	[XmlElement]
	public float HairValueMax { get; set; }

	/// <summary>
	/// The index bounds are ints, unlike the float colour bounds; nothing in this class checks that
	/// a Min is at most its Max.
	/// </summary>
	[XmlElement]
	public int HairIndexMin { get; set; }

	[XmlElement]
	public int HairIndexMax { get; set; }

	[XmlElement]
	public int EyeIndexMin { get; set; }

	[XmlElement]
	public int EyeIndexMax { get; set; }

	public GameDBRace() : base() {

	}
}
