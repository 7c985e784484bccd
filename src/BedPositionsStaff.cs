/*
 * Groups one BedPositions value per surgical staff role, each read from an XML element named after
 * its property.
 */
using System;
using System.Xml.Serialization;
using Solrelix;
using UnityEngine;

[Serializable]
[XmlRoot]
public class BedPositionsStaff : DatabaseEntry {

	[XmlElement]
	public BedPositions MainSurgeonPosition { get; set; }

	/// <summary>
	/// The element name comes from this property name as spelled, so the XML must use the same
	/// spelling.
	/// </summary>
	[XmlElement]
	public BedPositions SurgeonAsistantPosition { get; set; }

	[XmlElement]
	public BedPositions AnesthesiologistPosition { get; set; }

	[XmlElement]
	public BedPositions SurgeryNursePosition { get; set; }

	[XmlElement]
	public BedPositions AssistantNursePosition { get; set; }


	public BedPositionsStaff() : base() {

	}

}
