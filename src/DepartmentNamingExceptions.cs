using System;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Per-department override of its name, abbreviation and icon; not a database entry.
/// </summary>
[Serializable]
public class DepartmentNamingExceptions {

	[XmlElement]
	public string DepartmentID { get; private set; }

	[XmlElement]
	public string NameLocID { get; private set; }

	[XmlElement]
	public string AbbreviationLocID { get; private set; }

	[XmlElement]
	public int IconID { get; private set; }
}
