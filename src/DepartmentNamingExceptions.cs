/*
 * Per-department override of the name and abbreviation localization IDs and the icon index, read
 * from XML; it has no database base class.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class DepartmentNamingExceptions {

	[XmlElement]
	public string DepartmentID { get; set; }

	[XmlElement]
	public string NameLocID { get; set; }

	[XmlElement]
	public string AbbreviationLocID { get; set; }

	[XmlElement]
	public int IconID { get; set; }
}
