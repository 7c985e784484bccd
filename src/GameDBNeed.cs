using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBNeed : DatabaseEntry
{
	[XmlElement]
	public GameDBProcedure Procedure { get; private set; }

	[XmlElement]
	public float ChangePerSecondPercent { get; private set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSatisfactionModifier> SatisfactionModifierSatisfied { get; private set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSatisfactionModifier> SatisfactionModifierCritical { get; private set; }
}
