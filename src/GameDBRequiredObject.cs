/*
 * Object requirement made of a tag, an integer maximum distance and a room tag string.
 */
using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBRequiredObject : DatabaseItem
{
	[XmlElement]
	public string Tag { get; set; }

	[XmlElement]
	public int MaxDistance { get; set; }

	[XmlElement]
	public string RoomTag { get; set; }
}
