using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBInsuranceCompanyReward : DatabaseItem
{
	[XmlElement]
	public InsuranceCompanyReward RewardType { get; private set; }

	[XmlElement]
	public string RewardParam { get; private set; }

	[XmlElement]
	public string RewardDuration { get; private set; }
}
