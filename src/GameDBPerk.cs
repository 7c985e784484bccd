/*
 * Defines a perk read from XML: the skill it changes and by how much, display text, icon,
 * PerkType, and whether it is hidden by default or removable.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Xml;
using Solrelix;

[XmlRootAttribute]
public class GameDBPerk : DatabaseEntry
{
	[XmlElement]
	public DatabaseEntryRef<GameDBSkill> ModifiedSkill { get; set; }
	[XmlElement]
	public int ModifiedSkillValue { get; set; }

	[XmlElement]
	public string AbbreviationLocID { get; set; }
	[XmlElement]
	public bool HiddenByDefault { get; set; }
	[XmlElement]
	public int IconIndex { get; set; }

	[XmlElement]
	public PerkType PerkType { get; set; }

	[XmlElement]
	public bool NotRemovable { get; set; }

	[XmlElement]
	public string LosingPerkLocID { get; set; }
}
