/*
 * A named satisfaction modifier carrying one integer Value read from XML.
 */
using System;
using System.Xml.Serialization;
using Solrelix;
using UnityEngine;

[Serializable]
[XmlRoot]
public class GameDBSatisfactionModifier : DatabaseEntry {

	[XmlElement]
	public int Value { get; set; }

}
