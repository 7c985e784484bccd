/*
 * Condition for an insurance company, made of a condition type, a database ID string, an integer
 * value and a hidden flag.
 */
using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBInsuranceCompanyRequirement : DatabaseItem
{
	[XmlElement]
	public InsuranceCompanyConditionType ConditionType { get; set; }

	[XmlElement]
	public string ConditionDatabaseID { get; set; }

	[XmlElement]
	public int ConditionValue { get; set; }

	[XmlElement]
	public bool Hidden { get; set; }
}
