/*
 * Objective that pairs one requirement with one reward, both nested as XML elements.
 */
using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBInsuranceCompanyObjective : DatabaseItem
{
	[XmlElement]
	public GameDBInsuranceCompanyRequirement Requirement { get; set; }

	[XmlElement]
	public GameDBInsuranceCompanyReward Reward { get; set; }
}
