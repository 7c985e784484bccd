/*
 * Holds one possible procedure complication: the symptom it causes, its start time in hours, and
 * two percentage probabilities.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Xml;
using Solrelix;

[XmlRootAttribute]
public class GameDBProcedureComplication : DatabaseItem
{
	[XmlElement]
	public DatabaseEntryRef<GameDBSymptom> SymptomRef;
	[XmlElement]
	public int StartTimeHours;
	[XmlElement]
	public int ProbabilityPercent;
	[XmlElement]
	public int ProbabilityPercentMaxSkillLevel;
}
