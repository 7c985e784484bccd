/*
 * One localization pair, a LocID key and its Text, read from XML.
 */
using Solrelix;
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
[XmlRoot]
public class GameDBLocalizedString : DatabaseItem {

	[XmlElement]
	public string LocID { get; set; }

	[XmlElement]
	public string Text { get; set; }

}
