/*
 * Need entry with a nested GameDBProcedure, a per-second change percentage, and satisfaction
 * modifier references for the satisfied and critical states.
 */
using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBNeed : DatabaseEntry
{
	[XmlElement]
	public GameDBProcedure Procedure { get; set; }

	[XmlElement]
	public float ChangePerSecondPercent { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSatisfactionModifier> SatisfactionModifierSatisfied { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSatisfactionModifier> SatisfactionModifierCritical { get; set; }
}
