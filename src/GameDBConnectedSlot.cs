/*
 * XML-serialized connected slot at an integer position, with accepted tags, forced direction and
 * room tag strings, and the Required and CheckFreeCenterObject flags.
 */
using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBConnectedSlot : DatabaseItem
{
	[XmlElement]
	public int PositionX { get; set; }

	[XmlElement]
	public int PositionY { get; set; }

	[XmlArray("AllowedTags")]
	[XmlArrayItem("Tag")]
	public string[] AllowedTags { get; set; }

	[XmlElement]
	public string ForcedDirection { get; set; }

	[XmlElement]
	public string RoomTag { get; set; }

	[XmlElement]
	public bool Required { get; set; }

	[XmlElement]
	public bool CheckFreeCenterObject { get; set; }
}
