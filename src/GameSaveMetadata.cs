/*
 * Holds a save's summary data in XML-serializable form: the addon list, in-game day and hour,
 * budget balance, cloud-save flag and hospital configuration, each written as its own element.
 */
using System.Collections.Generic;

using System.Xml.Serialization;


#region GameSaveMetadata
public class GameSaveMetadata
{
	[System.Xml.Serialization.XmlElement]
	public List<string> InstalledAddons {
		get;
		set;
	}

	[System.Xml.Serialization.XmlElement]
	public int TimeDay {
		get;
		set;
	}

	[System.Xml.Serialization.XmlElement]
	public float TimeHour {
		get;
		set;
	}

	[System.Xml.Serialization.XmlElement]
	public int BudgetBalance {
		get;
		set;
	}

	[System.Xml.Serialization.XmlElement]
	public bool CloudSaveEnabled {
		get;
		set;
	}

	[System.Xml.Serialization.XmlElement]
	public Solrelix.HospitalConfiguration HospitalConfiguration {
		get;
		set;
	}
}
#endregion
