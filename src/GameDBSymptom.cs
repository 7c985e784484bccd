/*
 * Defines a symptom read from XML: its department, the examinations and treatments that apply,
 * collapse and death risk windows, and mobility, hazard and icon settings. After loading,
 * OnPostLoad walks every enabled GameDBMedicalCondition and counts how many of its symptom rules
 * point at this symptom, exposing the total as ReferencedByDiagnosisCount. Other database entries
 * must already be loaded for that count to be complete.
 */
using System;
using System.Xml.Serialization;
using Solrelix;
using UnityEngine;

[Serializable]
[XmlRoot]
public class GameDBSymptom : DatabaseEntry {

	[XmlElement]
	public DressLevel DressLevelWhenTreated;

	[XmlElement]
	public string LyingAnimationSuffix;

	[XmlElement]
	public string DescriptionLocID { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBDepartment> DepartmentRef { get; set; }

	[XmlArray("Examinations")]
	[XmlArrayItem("ExaminationRef")]
	public DatabaseEntryRef<GameDBExamination>[] Examinations { get; set; }

	[XmlArray("Treatments")]
	[XmlArrayItem("TreatmentRef")]
	public DatabaseEntryRef<GameDBTreatment>[] Treatments { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBProcedure> CollapseProcedureRef { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSymptom> CollapseSymptomRef { get; set; }

	[XmlElement]
	public float RiskOfCollapseStartHours { get; set; }

	[XmlElement]
	public float RiskOfCollapseEndHours { get; set; }

	[XmlElement]
	public bool PlanAllTreatments { get; set; }

	[XmlElement]
	public bool Visible { get; set; }

	[XmlElement]
	public bool PatientComplains { get; set; }

	[XmlElement]
	public SymptomHazard Hazard { get; set; }

	[XmlElement]
	public int ShameLevel { get; set; }

	[XmlElement]
	public SymptomHazard DiscomfortLevel { get; set; }

	[XmlElement]
	public bool IsMainSymptom { get; set; }

	[XmlElement]
	public float RiskOfDeathStartHours { get; set; }

	[XmlElement]
	public float RiskOfDeathEndHours { get; set; }

	[XmlElement]
	public PatientMobility PatientMobility { get; set; }

	[XmlElement]
	public bool CanNotTalk { get; set; }

	[XmlElement]
	public int BleedingLevel { get; set; }

	[XmlElement]
	public bool DiscoveredByMonitoring { get; set; }

	[XmlElement]
	public int IconIndex { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBAsset> CustomIconBigAssetRef { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBAsset> CustomIconSmallAssetRef { get; set; }

	/// <summary>
	/// How many diagnoses this symptom is used. Filled on OnPostLoad
	/// </summary>
	[XmlIgnore]
	public int ReferencedByDiagnosisCount { get { return m_referencedByDiagnosisCount; } }
	private int m_referencedByDiagnosisCount;

	protected override void OnPostLoad() {
		base.OnPostLoad();

		// Reset first, so the count reflects only this pass even if OnPostLoad runs more than
		// once.
		m_referencedByDiagnosisCount = 0;

		foreach (GameDBMedicalCondition diagnosis in Database.Instance.GetEntries<GameDBMedicalCondition>()) {
			// Disabled conditions are skipped and add nothing to the count.
			if (diagnosis.Disabled) {
				continue;
			}
			foreach (GameDBSymptomRules rule in diagnosis.Symptoms) {
				// missing symptom, warn in log
				if (rule.GameDBSymptomRef == null) {
					// A null reference is logged with the condition's DatabaseID and skipped, so
					// it does not stop the count.
					Debug.LogWarning("Missing symptom in symptom rules in " + diagnosis.DatabaseID);
					continue;
				}

				// This counts rules, not conditions: a condition listing this symptom in two rules
				// adds 2, so two enabled conditions with one and two such rules give 3.
				if (rule.GameDBSymptomRef.Entry == this) {
					m_referencedByDiagnosisCount++;
				}
			}
		}
	}
}
