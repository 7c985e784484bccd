/*
 * Notification definition loaded from XML, with a text localization ID, a default message level,
 * three popup button actions, a sound event reference, an icon index, a default color entry and
 * two visibility flags.
 */
using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBNotification : DatabaseEntry
{
	[XmlElement]
	public string TextLocID { get; set; }

	[XmlElement]
	public Solrelix.NotificationLevel DefaultMessageLevel { get; set; }

	/// <summary>
	/// A, B and C are separate action slots, each serialized as its own element.
	/// </summary>
	[XmlElement]
	public PopupButtonAction PopupButtonActionA { get; set; }

	[XmlElement]
	public PopupButtonAction PopupButtonActionB { get; set; }

	[XmlElement]
	public PopupButtonAction PopupButtonActionC { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSoundEvent> SoundEventRef { get; set; }

	[XmlElement]
	public int IconIndex { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBNotificationColor> DefaultColorRef { get; set; }

	[XmlElement]
	public bool UnClosable { get; set; }

	[XmlElement]
	public bool MenuInvisible { get; set; }
}
