/*
 * A statistic entry with an integer Value, a PlatformValue string and a ReportStep, read from XML.
 */
using System;
using System.Xml.Serialization;
using Solrelix;
using UnityEngine;

[Serializable]
[XmlRoot]
public class GameDBStatistic : DatabaseEntry {

	[XmlElement]
	public int Value { get; set; }

	[XmlElement]
	public string PlatformValue { get; set; }

	[XmlElement]
	public int ReportStep { get; set; }

}
