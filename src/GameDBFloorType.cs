/*
 * XML-serialized floor type definition with texture indices, icon and UI flags, tiling flags, a
 * path cost and a build cost, dirt and texture variation limits, and placement flags such as
 * Outdoors and AllowedOnParking. Its only behaviour is IsTransparent, which depends on TextureID
 * alone.
 */
using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBFloorType : DatabaseEntry
{
	[XmlElement]
	public string AbbreviationLocID { get; set; }

	[XmlElement]
	public int TextureID { get; set; }

	[XmlElement]
	public int TextureIDSW { get; set; }

	[XmlElement]
	public int TextureIDSE { get; set; }

	[XmlElement]
	public int TextureIDNE { get; set; }

	[XmlElement]
	public int IconIndex { get; set; }

	[XmlElement]
	public bool ConnectedTiles { get; set; }

	[XmlElement]
	public bool ConnectedTilesByColor { get; set; }

	[XmlElement]
	public bool HighPriority { get; set; }

	[XmlElement]
	public float PathCost { get; set; }

	[XmlElement]
	public int Cost { get; set; }

	[XmlElement]
	public int MaxDirtLevel { get; set; }

	[XmlElement]
	public int TextureVariations { get; set; }

	[XmlElement]
	public bool TextureVariationsSequential { get; set; }

	[XmlElement]
	public bool Outdoors { get; set; }

	[XmlElement]
	public bool HiddenInUI { get; set; }

	[XmlElement]
	public float Specular { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBAsset> CustomIconAssetRef { get; set; }

	[XmlElement]
	public bool Colored { get; set; }

	[XmlElement]
	public bool AllowedOnParking { get; set; }

	/// <summary>
	/// Only the sign of TextureID matters: -1 gives true, while 0 and any positive index give
	/// false. The SW, SE and NE texture indices are not consulted.
	/// </summary>
	public bool IsTransparent()
	{
		return TextureID < 0;
	}
}
