/*
 * Holds dark, light and text colors, serialized from public fields rather than properties.
 */
using System;
using System.Xml.Serialization;

[Serializable]
public class GameDBNotificationColor : DatabaseEntry
{
	[XmlElement]
	public GameDBColor ColorDark;

	[XmlElement]
	public GameDBColor ColorLight;

	[XmlElement]
	public GameDBColor ColorText;
}
