using System;
using System.Xml.Serialization;

[Serializable]
[XmlRoot]
public sealed class GameDBSymptomRules : DatabaseItem
{
	[XmlElement]
	public int ProbabilityPercent { get; private set; }

	[XmlElement]
	public int DayOfFirstOccurence { get; private set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSymptom> GameDBSymptomRef { get; private set; }
}
