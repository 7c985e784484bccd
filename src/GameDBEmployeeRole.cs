using System.Xml.Serialization;

/// <summary>
/// Employee prototype data for the character creator
/// </summary>


[XmlRoot("GameDBEmployeeRole")]
public class GameDBEmployeeRole : DatabaseEntry
{
    /// <summary>
    /// Unsigned so it can carry a single bit for use in a role mask.
    /// </summary>
    [XmlElement] public uint FlagBit { get; private set; }
    [XmlArray("AllowedOccupations")]
    [XmlArrayItem("OccupationRef")]
    public DatabaseEntryRef<GameDBOccupation>[] AllowedOccupations { get; private set; }
    [XmlArray("RequiredSkills")]
    [XmlArrayItem("SkillRef")]
    public DatabaseEntryRef<GameDBSkill>[] RequiredSkills { get; private set; }
    [XmlElement] public bool AlwaysChecked { get; private set; }
    [XmlElement] public int Icon { get; private set; }
    [XmlElement] public bool OnlyHospitalization { get; private set; }
    [XmlElement] public bool OnlyClinic { get; private set; }
    [XmlElement] public bool OnlySpecializedDepartments { get; private set; }
    [XmlElement] public bool OnlyForSurgery { get; private set; }
    [XmlElement] public bool BlockedOnICU { get; private set; }
    [XmlElement] public bool BlockedOnAdmin { get; private set; }
    [XmlElement] public bool ForceWorkSpace { get; private set; }
    /// <summary>
    /// Has no XmlElement attribute, unlike its neighbours; XmlSerializer still maps public
    /// read/write properties by default.
    /// </summary>
    public string ForceWorkSpaceTag{ get; private set; }
    [XmlElement] public bool NoSkillRequiredOnEmergency { get; private set; }
    [XmlElement] public bool DoubleRole { get; private set; }
    [XmlElement] public int EmergencyIcon { get; private set; }
    [XmlElement] public string EmergencyText { get; private set; }
    [XmlElement] public string DepartmentText { get; private set; }
}
