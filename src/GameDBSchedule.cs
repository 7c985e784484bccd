/*
 * A named time window with start and end times, UI and night-clinic flags, and a list of
 * examination references.
 */
using System;
using System.Xml.Serialization;
using Solrelix;
using UnityEngine;

[Serializable]
[XmlRoot]
public class GameDBSchedule : DatabaseEntry {

	[XmlElement]
	public float StartTime { get; set; }

	[XmlElement]
	public float EndTime { get; set; }

	[XmlElement]
	public bool HiddenInUI { get; set; }

	[XmlElement]
	public bool FunctionalHospitalization { get; set; }

	[XmlElement]
	public bool FunctionalNightClinic { get; set; }

	[XmlElement]
	public bool HideIfNightClinic { get; set; }



	/// <summary>
	/// Read from an Examinations element with ExaminationRef children, although the property is
	/// named DoctorsRounds.
	/// </summary>
	[XmlArray("Examinations")]
	[XmlArrayItem("ExaminationRef")]
	public DatabaseEntryRef<GameDBExamination>[] DoctorsRounds { get; set; }

}
