/*
 * Describes an employee role loaded from XML: the occupations and skills it allows or needs, where
 * it may or may not work, and its icons and texts. It has no behaviour of its own.
 */
using System.Xml.Serialization;

/// <summary>
/// Employee prototype data for the character creator
/// </summary>


[XmlRoot("GameDBEmployeeRole")]
public class GameDBEmployeeRole : DatabaseEntry
{
    [XmlElement] public uint FlagBit { get; set; }
    [XmlArray("AllowedOccupations")]
    [XmlArrayItem("OccupationRef")]
    public DatabaseEntryRef<GameDBOccupation>[] AllowedOccupations { get; set; }
    [XmlArray("RequiredSkills")]
    [XmlArrayItem("SkillRef")]
    public DatabaseEntryRef<GameDBSkill>[] RequiredSkills { get; set; }
    [XmlElement] public bool AlwaysChecked { get; set; }
    [XmlElement] public int Icon { get; set; }
    [XmlElement] public bool OnlyHospitalization { get; set; }
    [XmlElement] public bool OnlyClinic { get; set; }
    [XmlElement] public bool OnlySpecializedDepartments { get; set; }
    [XmlElement] public bool OnlyForSurgery { get; set; }
    [XmlElement] public bool BlockedOnICU { get; set; }
    [XmlElement] public bool BlockedOnAdmin { get; set; }
    [XmlElement] public bool ForceWorkSpace { get; set; }
    /// <summary>
    /// This property has no XmlElement attribute. XmlSerializer still reads public read-write
    /// properties by default, so it loads from an element named ForceWorkSpaceTag.
    /// </summary>
    public string ForceWorkSpaceTag{ get; set; }
    [XmlElement] public bool NoSkillRequiredOnEmergency { get; set; }
    [XmlElement] public bool DoubleRole { get; set; }
    [XmlElement] public int EmergencyIcon { get; set; }
    [XmlElement] public string EmergencyText { get; set; }
    [XmlElement] public string DepartmentText { get; set; }
}
