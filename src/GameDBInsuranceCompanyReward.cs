/*
 * Reward description with a reward type, plus a parameter and a duration that are both kept as
 * strings.
 */
using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBInsuranceCompanyReward : DatabaseItem
{
	[XmlElement]
	public InsuranceCompanyReward RewardType { get; set; }

	[XmlElement]
	public string RewardParam { get; set; }

	[XmlElement]
	public string RewardDuration { get; set; }
}
