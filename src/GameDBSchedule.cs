using System;
using System.Xml.Serialization;
using Solrelix;
using UnityEngine;

/// <summary>
/// Daily schedule block bounded by StartTime and EndTime.
/// </summary>
[Serializable]
[XmlRoot]
public class GameDBSchedule : DatabaseEntry {

	[XmlElement]
	public float StartTime { get; private set; }

	[XmlElement]
	public float EndTime { get; private set; }

	[XmlElement]
	public bool HiddenInUI { get; private set; }

	[XmlElement]
	public bool FunctionalHospitalization { get; private set; }

	[XmlElement]
	public bool FunctionalNightClinic { get; private set; }

	[XmlElement]
	public bool HideIfNightClinic { get; private set; }



	/// <summary>
	/// Read from the Examinations element, but exposed as DoctorsRounds.
	/// </summary>
	[XmlArray("Examinations")]
	[XmlArrayItem("ExaminationRef")]
	public DatabaseEntryRef<GameDBExamination>[] DoctorsRounds { get; private set; }

}
