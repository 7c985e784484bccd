/*
 * Symptom rule with a probability percentage, a first-occurrence day and a symptom reference.
 * GameDBMedicalCondition reads ProbabilityPercent and GameDBSymptomRef.
 */
using System;
using System.Xml.Serialization;

[Serializable]
[XmlRoot]
public sealed class GameDBSymptomRules : DatabaseItem
{
	[XmlElement]
	public int ProbabilityPercent { get; set; }

	[XmlElement]
	public int DayOfFirstOccurence { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSymptom> GameDBSymptomRef { get; set; }
}
