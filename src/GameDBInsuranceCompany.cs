using System;
using System.Xml.Serialization;

[Serializable]
[XmlRoot]
public class GameDBInsuranceCompany : DatabaseEntry
{
	[XmlElement]
	public string NameLocID { get; private set; }

	[XmlElement]
	public int IconIndex { get; private set; }

	[XmlArray("Requirements")]
	[XmlArrayItem("Requirement")]
	public GameDBInsuranceCompanyRequirement[] Requirements { get; private set; }

	[XmlArray("Objectives")]
	[XmlArrayItem("Objective")]
	public GameDBInsuranceCompanyObjective[] Objectives { get; private set; }

	/// <summary>
	/// One spawn rate per entry, read from repeated PatientSpawnRate elements.
	/// </summary>
	[XmlArray("PatientSpawnRates")]
	[XmlArrayItem("PatientSpawnRate")]
	public int[] PatientSpawnRates { get; private set; }

	/// <summary>
	/// Share of treatment cost the company covers, as a percent.
	/// </summary>
	[XmlElement]
	public int CoverCostPercent { get; private set; }

	[XmlElement]
	public bool AlwaysAvailable { get; private set; }

	/// <summary>
	/// Base daily patient count plus the growth amount; immobile patients have their own pair.
	/// </summary>
	[XmlElement]
	public int PatientsPerDay { get; private set; }

	[XmlElement]
	public int PatientsPerDayIncrease { get; private set; }

	[XmlElement]
	public int ImmobilePerDay { get; private set; }

	[XmlElement]
	public int ImmobilePerDayIncrease { get; private set; }

	[XmlElement]
	public int UnlockedExtraPatientsPerDay { get; private set; }

	[XmlElement]
	public int UnlockedExtraImmobilePerDay { get; private set; }

	/// <summary>
	/// Names another company that this one unlocks.
	/// </summary>
	[XmlElement]
	public string UnlockCompany { get; private set; }

	[XmlElement]
	public bool HiddenByDefault { get; private set; }

	/// <summary>
	/// Kept so saved data still resolves, but marked as no longer in use.
	/// </summary>
	[XmlElement]
	public bool Deprecated { get; private set; }
}
