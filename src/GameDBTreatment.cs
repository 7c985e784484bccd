using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[XmlRoot]
public class GameDBTreatment : DatabaseEntry
{
    [XmlElement]
    public string AbbreviationLocID { get; set; }

    [XmlElement]
    public GameDBProcedure Procedure { get; set; }

    [XmlElement]
    public int Cost { get; set; }

    [XmlElement]
    public int IconIndex { get; set; }

    [XmlElement]
    public DatabaseEntryRef<GameDBAsset> CustomIconBigAssetRef { get; set; }

    [XmlElement]
    public DatabaseEntryRef<GameDBAsset> CustomIconSmallAssetRef { get; set; }

    [XmlElement]
    public float DurationHours { get; set; }

    [XmlElement]
    public SymptomHazard DiscomfortLevel { get; set; }

    [XmlElement]
    public int SuccessRatePercent { get; set; }

    [XmlElement]
    public TreatmentType TreatmentType { get; set; }
    
    [XmlElement]
    public ReceiptType ReceiptType { get; set; }

    [XmlElement]
    public DatabaseEntryRef<GameDBTreatment> HospitalizationTreatmentRef { get; set; }

    [XmlElement]
    public bool AllowedWithAnyHospitalization { get; set; }

    [XmlElement]
    public bool PharmacyPickup { get; set; }

    /// <summary>
    /// Some treatments (e.g. treatment Culture) doesn't appear in UI if the case is not diagnosed,
    /// but they appear if the case is over.
    /// </summary>
    [XmlElement]
    public bool OnlyAfterDiagnosis { get; set; }

    // Xml De/Serialization limitation - do not rename to match the property
    [XmlArray("DepartmentNamingExceptions")]
    [XmlArrayItem("DepartmentNamingException")]
    public DepartmentNamingExceptions[] DepartmentNamingExceptions { get; set; }

    [XmlElement]
    public bool CancelWhenTransferredToICU { get; set; }
    
    // not part of the DB Entry, we keep track of how many causes are using this treatment
    private int m_referencedByMedicalConditionCount = 0;
    /// <summary>
    /// Read-only getter with no setter, derived at post-load rather than read from the XML entry.
    /// </summary>
    [XmlElement]
    public int ReferencedByMedicalConditionCount { get { return m_referencedByMedicalConditionCount; } }

    /// <summary>
    /// Recounts how many medical conditions list this treatment by walking every
    /// GameDBMedicalCondition, so it assumes those entries are already loaded.
    /// </summary>
    protected override void OnPostLoad()
    {
        base.OnPostLoad();

        // Reset before counting so a repeated post-load does not add to a stale total.
        m_referencedByMedicalConditionCount = 0;
        IEnumerable<GameDBMedicalCondition> causes = Database.Instance.GetEntries<GameDBMedicalCondition>();
        foreach(GameDBMedicalCondition cause in causes)
        {
            foreach(DatabaseEntryRef<GameDBTreatment> treatment in cause.Treatments)
            {
                // Compared as plain object references, so only this exact loaded instance counts,
                // not an equal-looking copy.
                if((object)treatment.Entry == (object)this)
                {
                    ++m_referencedByMedicalConditionCount;
                }
            }
        }

		// Only warns; loading goes on when both qualification lists are null, and a null Procedure
		// would throw here.
		if (Procedure.RequiredDoctorQualifications == null && Procedure.RequiredSkillsToPrescribe == null)
		{
            Debug.LogWarning("Missing required doctor/prescribing qualifications for " + DatabaseID);
        }
    }
}
