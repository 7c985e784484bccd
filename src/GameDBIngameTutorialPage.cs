using System;
using System.Xml.Serialization;

/// <summary>
/// One tutorial page; TutorialUIItemID names the UI element the page refers to.
/// </summary>
[Serializable]
public class GameDBIngameTutorialPage : DatabaseEntry
{
	[XmlElement]
	public int IconIndex { get; private set; }

	[XmlElement]
	public string TextLocID { get; private set; }

	[XmlElement]
	public string TutorialUIItemID { get; private set; }
}
