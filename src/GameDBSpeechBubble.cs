/*
 * A speech bubble entry holding only an integer TextureID read from XML.
 */
using System;
using System.Xml.Serialization;
using Solrelix;
using UnityEngine;

[Serializable]
[XmlRoot]
public class GameDBSpeechBubble : DatabaseEntry {

	[XmlElement]
	public int TextureID { get; set; }
}
