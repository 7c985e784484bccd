/*
 * Defines daily events and their variations loaded from XML. Each GameDBEventVariation registers
 * itself in its parent event's m_variations during post-load. An event's variation list is
 * therefore filled only from variations that reference it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// Daily event data
/// Events are things that happen on certain days of the week and can bring additional patients.
/// </summary>


[XmlRoot("GameDBEvent")]
public class GameDBEvent : DatabaseEntry
{
    [XmlElement] public string EventScriptName { get; set; }
    /// <summary>
    /// Not serialized; starts empty and is filled by GameDBEventVariation.OnPostLoad.
    /// </summary>
    [XmlIgnore]   public List<GameDBEventVariation> m_variations = new List<GameDBEventVariation>();
    [XmlElement] public int IconIndex { get; set; }
    [XmlElement] public bool OnlyDay { get; set; }
    [XmlElement] public DatabaseEntryRef<GameDBSoundEvent> SoundEventRef { get; set; }
}

public class GameDBEventVariation : DatabaseEntry
{
    [XmlElement] public string DescriptionLocID { get; set; }
    [XmlElement] public DatabaseEntryRef<GameDBEvent> EventRef { get; set; }
    [XmlElement] public int PatientCount { get; set; }
    [XmlElement] public int PatientCountDisaster { get; set; }
    [XmlElement] public float DurationHours { get; set; }
    [XmlElement] public int PatientPercentage { get; set; }
    [XmlElement] public int PatientDisasterPercentage { get; set; }
    [XmlElement] public string PatientOccupation { get; set; }
    [XmlElement] public string PatientDisasterOccupation { get; set; }
    [XmlElement] public bool LaunchWorldEvent { get; set; }
    [XmlElement] public string WorldEventType { get; set; }

    /// <summary>
    /// The normal and disaster condition lists share the MedicalConditionRef item name but come
    /// from separate XML arrays.
    /// </summary>
    [XmlArray("MedicalConditions")]
    [XmlArrayItem("MedicalConditionRef")]
    public DatabaseEntryRef<GameDBMedicalCondition>[] MedicalConditions { get; set; }

    [XmlArray("MedicalConditionsDisaster")]
    [XmlArrayItem("MedicalConditionRef")]
    public DatabaseEntryRef<GameDBMedicalCondition>[] MedicalConditionsDisaster { get; set; }

    [XmlArray("RequiredDepartmentTypeList")]
    [XmlArrayItem("RequiredDepartmentTypeRef")]
    public DatabaseEntryRef<GameDBDepartment>[] RequiredDepartmentTypeList { get; set; }

    protected override void OnPostLoad()
    {
        // Adds this variation only once; the Contains check keeps repeated post-load calls from
        // listing it twice. A variation with no EventRef stays unattached to any event.
        if(EventRef != null && !EventRef.Entry.m_variations.Contains(this))
        {
            EventRef.Entry.m_variations.Add(this);
        }
    }
}
