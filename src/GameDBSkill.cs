/*
 * Defines a skill with its abbreviation, icon choices and leveling percent, all read from XML.
 */
using System;

using System.Xml.Serialization;
using UnityEngine;

[Serializable]
[XmlRoot]
public class GameDBSkill : DatabaseEntry {
	[XmlElement]
	public string AbbreviationLocID { get; set; }

	[XmlElement]
	public int IconIndex { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBAsset> CustomIconAssetRef { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBAsset> CustomIconLightBackgroundAssetRef { get; set; }

	/// <summary>
	/// Points to another GameDBSkill entry, so skills can form parent chains through this
	/// reference.
	/// </summary>
	[XmlElement]
	public DatabaseEntryRef<GameDBSkill> ParentSkill { get; set; }

	[XmlElement]
	public int ExtraLevelingPercent { get; set; }

	public GameDBSkill() : base() {

	}

}
