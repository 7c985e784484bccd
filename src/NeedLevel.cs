/*
 * Need level entry holding localization IDs for its name and description.
 */
using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class NeedLevel : DatabaseEntry
{
	[XmlElement]
	public string NameLocId { get; set; }

	[XmlElement]
	public string DescriptionLocId { get; set; }
}
