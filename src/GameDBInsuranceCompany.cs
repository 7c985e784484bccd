/*
 * Insurance company entry read from XML, with a name ID and icon, lists of requirements and
 * objectives, per-day patient counts and their increase values, a cover cost percentage, and
 * availability flags. Each objective pairs a requirement with a reward, as defined in
 * GameDBInsuranceCompanyObjective.
 */
using System;
using System.Xml.Serialization;

[Serializable]
[XmlRoot]
public class GameDBInsuranceCompany : DatabaseEntry
{
	[XmlElement]
	public string NameLocID { get; set; }

	[XmlElement]
	public int IconIndex { get; set; }

	[XmlArray("Requirements")]
	[XmlArrayItem("Requirement")]
	public GameDBInsuranceCompanyRequirement[] Requirements { get; set; }

	[XmlArray("Objectives")]
	[XmlArrayItem("Objective")]
	public GameDBInsuranceCompanyObjective[] Objectives { get; set; }

	/// <summary>
	/// Plain integers, one PatientSpawnRate element each, kept in XML order.
	/// </summary>
	[XmlArray("PatientSpawnRates")]
	[XmlArrayItem("PatientSpawnRate")]
	public int[] PatientSpawnRates { get; set; }

	[XmlElement]
	public int CoverCostPercent { get; set; }

	[XmlElement]
	public bool AlwaysAvailable { get; set; }

	[XmlElement]
	public int PatientsPerDay { get; set; }

	[XmlElement]
	public int PatientsPerDayIncrease { get; set; }

	[XmlElement]
	public int ImmobilePerDay { get; set; }

	[XmlElement]
	public int ImmobilePerDayIncrease { get; set; }

	[XmlElement]
	public int UnlockedExtraPatientsPerDay { get; set; }

	[XmlElement]
	public int UnlockedExtraImmobilePerDay { get; set; }

	[XmlElement]
	public string UnlockCompany { get; set; }

	[XmlElement]
	public bool HiddenByDefault { get; set; }

	[XmlElement]
	public bool Deprecated { get; set; }
}
