/*
 * XML-serialized slot record with height and depth offsets, the tags the slot accepts, and a flag
 * for forcing attachment orientation.
 */
using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBAttachmentSlot : DatabaseItem
{
	[XmlElement]
	public float HeightOffset { get; set; }

	[XmlElement]
	public float DepthOffset { get; set; }

	[XmlArray("AllowedTags")]
	[XmlArrayItem("Tag")]
	public string[] AllowedTags { get; set; }

	[XmlElement]
	public bool ForcesAttachmentOrientation { get; set; }
}
