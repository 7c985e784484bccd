/*
 * One equipment need of a procedure: the tag to match, whether it may be skipped, how many hours
 * it is used, and a specialist-blocking flag.
 */
using System;

using System.Xml.Serialization;
using Solrelix;
using UnityEngine;

/// <summary>
/// Item in the GameDBProcedure required equipment list
/// </summary>
[Serializable]
[XmlRoot]
public class RequiredEquipment : DatabaseEntry {

	[XmlElement]
	public string Tag { get; set; }


	[XmlElement]
	public bool EquipmentOptional { get; set; }

	[XmlElement]
	public float DurationHours { get; set; }

	[XmlElement]
	public bool BlocksSpecialist { get; set; }

	public RequiredEquipment() : base() {
		
	}
}
