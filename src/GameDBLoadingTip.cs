using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBLoadingTip : DatabaseEntry
{
	[XmlElement]
	public string TexturePath { get; private set; }

	[XmlElement]
	public bool HideWithHiddenBlood { get; private set; }

	[XmlElement]
	public string DLCName { get; private set; }
}
