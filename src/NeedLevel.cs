using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class NeedLevel : DatabaseEntry
{
	[XmlElement]
	public string NameLocId { get; private set; }

	[XmlElement]
	public string DescriptionLocId { get; private set; }
}
