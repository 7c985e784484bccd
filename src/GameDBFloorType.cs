using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBFloorType : DatabaseEntry
{
	[XmlElement]
	public string AbbreviationLocID { get; private set; }

	[XmlElement]
	public int TextureID { get; private set; }

	[XmlElement]
	public int TextureIDSW { get; private set; }

	[XmlElement]
	public int TextureIDSE { get; private set; }

	[XmlElement]
	public int TextureIDNE { get; private set; }

	[XmlElement]
	public int IconIndex { get; private set; }

	[XmlElement]
	public bool ConnectedTiles { get; private set; }

	[XmlElement]
	public bool ConnectedTilesByColor { get; private set; }

	[XmlElement]
	public bool HighPriority { get; private set; }

	/// <summary>
	/// Movement cost weight for pathfinding over this floor.
	/// </summary>
	[XmlElement]
	public float PathCost { get; private set; }

	[XmlElement]
	public int Cost { get; private set; }

	[XmlElement]
	public int MaxDirtLevel { get; private set; }

	/// <summary>
	/// Count of alternative textures; the sequential flag chooses ordered rather than free
	/// variation.
	/// </summary>
	[XmlElement]
	public int TextureVariations { get; private set; }

	[XmlElement]
	public bool TextureVariationsSequential { get; private set; }

	[XmlElement]
	public bool Outdoors { get; private set; }

	[XmlElement]
	public bool HiddenInUI { get; private set; }

	[XmlElement]
	public float Specular { get; private set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBAsset> CustomIconAssetRef { get; private set; }

	[XmlElement]
	public bool Colored { get; private set; }

	[XmlElement]
	public bool AllowedOnParking { get; private set; }

	/// <summary>
	/// A negative TextureID marks a floor drawn without a texture, so zero is still a real texture
	/// index.
	/// </summary>
	public bool IsTransparent()
	{
		return TextureID < 0;
	}
}
