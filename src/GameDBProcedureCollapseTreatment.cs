using UnityEngine;
using System.Xml.Serialization;
using Solrelix;

/// <summary>
/// Treatments to use on a collapse, optionally limited to certain hospitalization levels.
/// </summary>
[XmlRootAttribute]
public class GameDBProcedureCollapseTreatment : DatabaseItem
{
	[XmlArray( "Treatments" )]
	[XmlArrayItem( "TreatmentRef" )]
	public DatabaseEntryRef<GameDBTreatment>[] Treatments { get; set; }

	// allows to define which collapse treatment to use based on the hospitalization level of the hospital, if empty then for all hospitalization levels
	[XmlArray( "HospitalizationLevels" )]
	[XmlArrayItem( "HospitalizationLevel" )]
	public HospitalizationLevel[] Hospitalizations { get; set; }
}
