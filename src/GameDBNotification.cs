using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBNotification : DatabaseEntry
{
	[XmlElement]
	public string TextLocID { get; private set; }

	[XmlElement]
	public Solrelix.NotificationLevel DefaultMessageLevel { get; private set; }

	[XmlElement]
	public PopupButtonAction PopupButtonActionA { get; private set; }

	[XmlElement]
	public PopupButtonAction PopupButtonActionB { get; private set; }

	[XmlElement]
	public PopupButtonAction PopupButtonActionC { get; private set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSoundEvent> SoundEventRef { get; private set; }

	[XmlElement]
	public int IconIndex { get; private set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBNotificationColor> DefaultColorRef { get; private set; }

	/// <summary>
	/// When set, the player cannot close the notification.
	/// </summary>
	[XmlElement]
	public bool UnClosable { get; private set; }

	[XmlElement]
	public bool MenuInvisible { get; private set; }
}
