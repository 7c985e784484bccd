/*
 * Holds the XML data for a diagnosis and a small occurrence-rate entry it references. OnPostLoad
 * disables conditions that have unresolved symptom references and records the main symptom. It
 * then warns when no listed treatment matches a main symptom's treatments and patches examination
 * sequences through TryToFixShameSymptomExaminations. The query methods scan Symptoms linearly.
 * GetMainSymptom returns what OnPostLoad stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Occurrence rate entry, referenced from GameDBMedicalCondition.OccurrenceRef.
/// </summary>
[Serializable]
[XmlRoot]
public class GameDBDiagnosisOccurrence : DatabaseEntry
{
	[XmlElement]
	public int OccurrenceRate { get; set; }
}

[XmlRoot]
[Serializable]
public class GameDBMedicalCondition : DatabaseEntry
{
	[XmlElement]
	public string AbbreviationLocID { get; set; }

	[XmlElement]
	public int Duration { get; set; }

	[XmlArray("Symptoms")]
	[XmlArrayItem("GameDBSymptomRules")]
	public GameDBSymptomRules[] Symptoms { get; set; }

	[XmlArray("Examinations")]
	[XmlArrayItem("ExaminationRef")]
	public DatabaseEntryRef<GameDBExamination>[] Examinations { get; set; }

	[XmlArray("Treatments")]
	[XmlArrayItem("TreatmentRef")]
	public DatabaseEntryRef<GameDBTreatment>[] Treatments { get; set; }

	[XmlElement]
	public bool Disabled { get; set; }

	[XmlElement]
	public int IconIndex { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBAsset> CustomIconBigAssetRef { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBAsset> CustomIconSmallAssetRef { get; set; }

	[XmlElement]
	public string WalkAnimSuffix { get; set; }

	[XmlElement]
	public string WalkAnimSuffixTreated { get; set; }

	[XmlElement]
	public float WalkSpeedModifier { get; set; }

	[XmlElement]
	public bool FullyBandaged { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBDiagnosisOccurrence> OccurrenceRef { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBDepartment> DepartmentRef { get; set; }

	[XmlElement]
	public int InsurancePayment { get; set; }

	[XmlArray("Tags")]
	[XmlArrayItem("Tag")]
	public string[] Tags { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBGender> MatchingGenderRef { get; set; }

	[XmlElement]
	public bool DontSendToHDU { get; set; }

	[XmlElement]
	public bool BiohazardStretchers { get; set; }

	/// <summary>
	/// Set by OnPostLoad and not serialized. If several rules point at main symptoms, the last one
	/// in Symptoms order wins. It stays null if no rule does.
	/// </summary>
	[XmlIgnore]
	private GameDBSymptom m_mainSymptom;

	/// <summary>
	/// Returns false for a disabled condition without reading Symptoms. Otherwise returns true if
	/// some rule's resolved symptom equals the argument.
	/// </summary>
	public bool HasSymptom(GameDBSymptom symptom)
	{
		if (!Disabled)
		{
			GameDBSymptomRules[] symptoms = Symptoms;
			foreach (GameDBSymptomRules gameDBSymptomRules in symptoms)
			{
				if (gameDBSymptomRules.GameDBSymptomRef.Entry == symptom)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Checks for PatientMobility IMOBILE or INTUBATED. The Disabled guard also keeps it off the
	/// null entries that OnPostLoad found.
	/// </summary>
	public bool HasImmobileSymptom()
	{
		if (!Disabled)
		{
			GameDBSymptomRules[] symptoms = Symptoms;
			foreach (GameDBSymptomRules gameDBSymptomRules in symptoms)
			{
				if (gameDBSymptomRules.GameDBSymptomRef.Entry.PatientMobility == PatientMobility.IMOBILE || gameDBSymptomRules.GameDBSymptomRef.Entry.PatientMobility == PatientMobility.INTUBATED)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Unlike HasSymptom, this ignores Disabled. Returns the first matching rule's percent: rules
	/// [A 30, B 70] give 70 for B and 0 for an unlisted symptom.
	/// </summary>
	public int GetSymptomProbability(GameDBSymptom symptom)
	{
		GameDBSymptomRules[] symptoms = Symptoms;
		foreach (GameDBSymptomRules gameDBSymptomRules in symptoms)
		{
			if (gameDBSymptomRules.GameDBSymptomRef.Entry == symptom)
			{
				return gameDBSymptomRules.ProbabilityPercent;
			}
		}
		return 0;
	}

	public GameDBSymptom GetMainSymptom()
	{
		return m_mainSymptom;
	}

	/// <summary>
	/// Order matters here, because the first loop sets Disabled and m_mainSymptom before the
	/// treatment check and the examination fix read symptom entries.
	/// </summary>
	protected override void OnPostLoad()
	{
		GameDBSymptomRules[] symptoms = Symptoms;
		foreach (GameDBSymptomRules gameDBSymptomRules in symptoms)
		{
			// Reported here and the diagnosis is disabled, so the checks below are skipped.
			if (gameDBSymptomRules.GameDBSymptomRef.Entry == null)
			{
				string message = "Disabled diagnosis with a broken symptom: " + DatabaseID + ", " + gameDBSymptomRules.GameDBSymptomRef.XmlID;
				// Errors are collected rather than thrown, so the loop goes on to the next rule.
				Database.sm_modErrors.Add(message);
				Disabled = true;
			}
			else if (gameDBSymptomRules.GameDBSymptomRef.Entry.IsMainSymptom)
			{
				m_mainSymptom = gameDBSymptomRules.GameDBSymptomRef.Entry;
			}
		}
		if (Disabled)
		{
			return;
		}
		// Becomes true when any entry in Treatments resolves to a treatment listed by any main
		// symptom. The break exits only the innermost loop, but the flag stays true.
		bool hasMainTreatment = false;
		DatabaseEntryRef<GameDBTreatment>[] treatments = Treatments;
		foreach (DatabaseEntryRef<GameDBTreatment> treatmentRef in treatments)
		{
			symptoms = Symptoms;
			foreach (GameDBSymptomRules symptomRules in symptoms)
			{
				GameDBSymptom symptom = symptomRules.GameDBSymptomRef.Entry;
				if (!symptom.IsMainSymptom || symptom.Treatments == null)
				{
					continue;
				}
				DatabaseEntryRef<GameDBTreatment>[] symptomTreatments = symptom.Treatments;
				foreach (DatabaseEntryRef<GameDBTreatment> symptomTreatmentRef in symptomTreatments)
				{
					if (treatmentRef.Entry == symptomTreatmentRef.Entry)
					{
						hasMainTreatment = true;
						break;
					}
				}
			}
		}
		if (!hasMainTreatment)
		{
			Debug.LogWarning("Missing treatment for main symptom of " + DatabaseID + " in treatment sequence!");
		}
		// Exceptions are logged with context and rethrown, so they still reach the caller of
		// OnPostLoad.
		try
		{
			TryToFixShameSymptomExaminations();
		}
		catch (Exception ex)
		{
			Debug.LogError("Error in TryToFixShameSymptomExaminations()" + ex);
			throw;
		}
	}

	/// <summary>
	/// For each rule, checks whether this condition's Examinations reveal the symptom by more than
	/// the interview alone. Trace: symptom S has ShameLevel 2, Examinations [interview, E2] and
	/// probability 50, and the condition lists only [interview]. The interview match sets
	/// hasInterview but not isCovered, so E2 is appended.
	/// </summary>
	private void TryToFixShameSymptomExaminations()
	{
		GameDBExamination interview = Database.Instance.GetEntry<GameDBExamination>("EXM_INTERVIEW");
		GameDBSymptomRules[] symptoms = Symptoms;
		foreach (GameDBSymptomRules gameDBSymptomRules in symptoms)
		{
			bool isCovered = false;
			bool hasInterview = false;
			DatabaseEntryRef<GameDBExamination>[] symptomExaminations = gameDBSymptomRules.GameDBSymptomRef.Entry.Examinations;
			foreach (DatabaseEntryRef<GameDBExamination> symptomExam in symptomExaminations)
			{
				DatabaseEntryRef<GameDBExamination>[] examinations = Examinations;
				foreach (DatabaseEntryRef<GameDBExamination> exam in examinations)
				{
					if (exam.Entry == symptomExam.Entry && symptomExam.Entry == interview)
					{
						hasInterview = true;
					}
					if (exam.Entry == symptomExam.Entry)
					{
						// A shared interview covers the symptom only at ShameLevel 0. Any other
						// shared examination covers it regardless.
						if (symptomExam.Entry != interview || gameDBSymptomRules.GameDBSymptomRef.Entry.ShameLevel == 0)
						{
							isCovered = true;
							break;
						}
					}
					// A condition examination whose LabTestingExaminationRef points at the
					// symptom's examination also covers it.
					if (!(exam.Entry.LabTestingExaminationRef != null) || !(exam.Entry.LabTestingExaminationRef.Entry == symptomExam.Entry))
					{
						continue;
					}
					isCovered = true;
					break;
				}
			}
			// Skips covered symptoms, symptoms where the interview is not shared with this
			// sequence, and rules with zero or negative probability.
			if (isCovered || !hasInterview || gameDBSymptomRules.ProbabilityPercent <= 0)
			{
				continue;
			}
			// With two or more symptom examinations, the one at index 1 is appended to this
			// condition's sequence.
			if (gameDBSymptomRules.GameDBSymptomRef.Entry.Examinations.Length > 1)
			{
				List<DatabaseEntryRef<GameDBExamination>> list = Examinations.ToList();
				list.Add(gameDBSymptomRules.GameDBSymptomRef.Entry.Examinations[1]);
				Examinations = list.ToArray();
				Debug.LogWarning(string.Concat("Only interview for symptom ", gameDBSymptomRules.GameDBSymptomRef.Entry.DatabaseID, " with shame level ", gameDBSymptomRules.GameDBSymptomRef.Entry.ShameLevel, " of ", DatabaseID, " in examination sequence, added ", gameDBSymptomRules.GameDBSymptomRef.Entry.Examinations[1].Entry.DatabaseID));
			}
			else
			{
				// With a single examination, the symptom entry's own ShameLevel is set to 0 and
				// this condition is left unchanged.
				gameDBSymptomRules.GameDBSymptomRef.Entry.ShameLevel = 0;
				Debug.LogWarning(string.Concat("Only interview for symptom ", gameDBSymptomRules.GameDBSymptomRef.Entry.DatabaseID, " with shame level ", gameDBSymptomRules.GameDBSymptomRef.Entry.ShameLevel, " of ", DatabaseID, " in examination sequence, reset shame level to 0"));
			}
		}
	}

	/// <summary>
	/// A null Tags array means no tags. Otherwise the match is exact and case-sensitive through
	/// Array.IndexOf.
	/// </summary>
	public bool HasTag(string tag)
	{
		if (Tags == null)
		{
			return false;
		}
		return Array.IndexOf(Tags, tag) > -1;
	}
}
