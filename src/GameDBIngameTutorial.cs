/*
 * Tutorial entry with an icon index and ordered pages, stored as Page elements inside Pages.
 */
using System;
using System.Xml.Serialization;

[Serializable]
[XmlRoot]
public class GameDBIngameTutorial : DatabaseEntry
{
	[XmlElement]
	public int IconIndex { get; set; }

	[XmlArray("Pages")]
	[XmlArrayItem("Page")]
	public GameDBIngameTutorialPage[] Pages { get; set; }
}
