using System;
using System.Xml.Serialization;

[Serializable]
[XmlRoot]
public class GameDBIngameTutorial : DatabaseEntry
{
	[XmlElement]
	public int IconIndex { get; private set; }

	[XmlArray("Pages")]
	[XmlArrayItem("Page")]
	public GameDBIngameTutorialPage[] Pages { get; private set; }
}
