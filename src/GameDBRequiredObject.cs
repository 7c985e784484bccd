using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBRequiredObject : DatabaseItem
{
	[XmlElement]
	public string Tag { get; private set; }

	[XmlElement]
	public int MaxDistance { get; private set; }

	[XmlElement]
	public string RoomTag { get; private set; }
}
