/*
 * Loading tip with a texture path, a hidden-blood flag and a DLC name string.
 */
using System;
using System.Xml.Serialization;

[XmlRoot]
[Serializable]
public class GameDBLoadingTip : DatabaseEntry
{
	[XmlElement]
	public string TexturePath { get; set; }

	[XmlElement]
	public bool HideWithHiddenBlood { get; set; }

	[XmlElement]
	public string DLCName { get; set; }
}
