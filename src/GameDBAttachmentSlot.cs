using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBAttachmentSlot : DatabaseItem
{
	[XmlElement]
	public float HeightOffset { get; private set; }

	[XmlElement]
	public float DepthOffset { get; private set; }

	[XmlArray("AllowedTags")]
	[XmlArrayItem("Tag")]
	public string[] AllowedTags { get; private set; }

	[XmlElement]
	public bool ForcesAttachmentOrientation { get; private set; }
}
