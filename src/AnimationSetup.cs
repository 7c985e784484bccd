/*
 * Three animation names, for in, idle and out, each read from the XML element named after its
 * property.
 */
using System;
using System.Xml.Serialization;
using Solrelix;
using UnityEngine;

[Serializable]
[XmlRoot]
public class AnimationSetup : DatabaseEntry {

	[XmlElement]
	public string AnimationNameIn { get; set; }

	[XmlElement]
	public string AnimationNameIdle { get; set; }

	[XmlElement]
	public string AnimationNameOut { get; set; }

	public AnimationSetup() : base() {

	}

}
