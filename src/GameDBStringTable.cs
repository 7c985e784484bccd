/*
 * Holds one language's strings: its code, its localized name, a contributor list and LocID/Text
 * pairs. CheckStrings tallies the words and logs entries that have no text.
 */
using Solrelix;
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
[XmlRoot]
public sealed class GameDBStringTable : DatabaseEntry {

	[XmlElement]
	public string LanguageCode { get; set; }

	[XmlElement]
	public string LanguageNameLocalized { get; set; }

	[XmlArray("Contributors"), XmlArrayItem("Name")]
	public string[] ContributorNames { get; set; }

	[XmlArray("LocalizedStrings")]
	[XmlArrayItem("GameDBLocalizedString")]
	public GameDBLocalizedString[] LocalizedStrings { get; set; }

	/// <summary>
	/// Helper method for counting words in the string table.
	/// </summary>
	public void CheckStrings() {
		int totalStringLength = 0;

		foreach(GameDBLocalizedString locString in LocalizedStrings) {
			if (locString.Text != null) {
				// Splitting on single spaces counts pieces, so 'Open the door' gives 3, two
				// adjacent spaces add an extra empty piece, and an empty Text still counts 1.
				int count = locString.Text.Split(new Char[] {' '}).Length;
				totalStringLength += count;
			} else if (locString.LocID != null) {
				Debug.LogError("Missing string " + LanguageCode + ":" + locString.LocID);
			}
		}
		
		if (DebugControllerEngine.DEVELOPER_BUILD) {
			Debug.Log("Word count in " + DatabaseID + ": \t" + totalStringLength);
		}
	}

}
