/*
 * Describes an occupation as XML data. It lists the body types, age categories and clothing styles
 * that rule it out or allow it, whether it can be generated, and a preferred gender with a
 * probability. It also holds salary figures. It has no logic of its own, and each reference list
 * stays null when its XML element is absent.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Xml;

[XmlRootAttribute]
public class GameDBOccupation : DatabaseEntry
{
	[XmlArray( "IncompatibleBodyTypes" )]
	[XmlArrayItem( "BodyTypeRef" )]
	public DatabaseEntryRef<GameDBBodyType>[] IncompatibleBodyTypes { get; set; }

	[XmlArray( "IncompatibleAgeCategories" )]
	[XmlArrayItem( "AgeCategoryRef" )]
	public DatabaseEntryRef<GameDBAgeCategory>[] IncompatibleAgeCategories { get; set; }

	[XmlArray( "CompatibleClothingStyles" )]
	[XmlArrayItem( "ClothingStyleRef" )]
	public DatabaseEntryRef<GameDBClothingStyle>[] CompatibleClothingStyles { get; set; }

	[XmlArray( "IncompatibleClothingStyles" )]
	[XmlArrayItem( "ClothingStyleRef" )]
	public DatabaseEntryRef<GameDBClothingStyle>[] IncompatibleClothingStyles { get; set; }

	[XmlElement]
	public bool CanBeGenerated { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBGender> PreferredGender { get; set; }
	[XmlElement]
	public int PreferredGenderProbability { get; set; }

	[XmlElement]
	public int SalaryBase { get; set; }             // the salary that the unhired doc does cost
	[XmlElement]
	public int SalaryPerLevel { get; set; }        // the salary progressively increases with each level of expertise that the doctor has
	/// <summary>
	/// Min and Max bound the extra paid per level once the person is hired, on top of
	/// SalaryPerLevel.
	/// </summary>
	[XmlElement]
	public int SalaryHiredExtraPerLevelMin { get; set; }
	[XmlElement]
	public int SalaryHiredExtraPerLevelMax { get; set; }
}
