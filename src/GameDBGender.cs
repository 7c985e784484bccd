/*
 * Gender entry that links an animated model controller entry and a GameDBFacialFeatures entry,
 * with a localization ID for its name and a suffix string for sound events.
 */
using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBGender : DatabaseEntry
{
	[XmlElement]
	public DatabaseEntryRef<GameDBAnimatedModel8DirController> GameDBAnimatedModel8DirControllerRef { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBFacialFeatures> GameDBFacialFeaturesRef { get; set; }

	[XmlElement]
	public string NameLocID { get; set; }

	[XmlElement]
	public string SoundEventSuffix { get; set; }
}
