using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBConnectedSlot : DatabaseItem
{
	[XmlElement]
	public int PositionX { get; private set; }

	[XmlElement]
	public int PositionY { get; private set; }

	[XmlArray("AllowedTags")]
	[XmlArrayItem("Tag")]
	public string[] AllowedTags { get; private set; }

	[XmlElement]
	public string ForcedDirection { get; private set; }

	[XmlElement]
	public string RoomTag { get; private set; }

	/// <summary>
	/// A required slot must be filled for placement to count as valid.
	/// </summary>
	[XmlElement]
	public bool Required { get; private set; }

	[XmlElement]
	public bool CheckFreeCenterObject { get; private set; }
}
