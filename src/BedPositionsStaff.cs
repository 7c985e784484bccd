using System;
using System.Xml.Serialization;
using Solrelix;
using UnityEngine;

/// <summary>
/// Bed position for each surgery team member, one entry per staff role.
/// </summary>
[Serializable]
[XmlRoot]
public class BedPositionsStaff : DatabaseEntry {

	[XmlElement]
	public BedPositions MainSurgeonPosition { get; private set; }

	[XmlElement]
	public BedPositions SurgeonAsistantPosition { get; private set; }

	[XmlElement]
	public BedPositions AnesthesiologistPosition { get; private set; }

	[XmlElement]
	public BedPositions SurgeryNursePosition { get; private set; }

	[XmlElement]
	public BedPositions AssistantNursePosition { get; private set; }


	public BedPositionsStaff() : base() {

	}

}
