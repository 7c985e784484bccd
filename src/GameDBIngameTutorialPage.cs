/*
 * Tutorial page with an icon index, a text localization ID and a UI item identifier string.
 */
using System;
using System.Xml.Serialization;

[Serializable]
public class GameDBIngameTutorialPage : DatabaseEntry
{
	[XmlElement]
	public int IconIndex { get; set; }

	[XmlElement]
	public string TextLocID { get; set; }

	[XmlElement]
	public string TutorialUIItemID { get; set; }
}
