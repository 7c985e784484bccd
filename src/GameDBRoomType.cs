/*
 * Describes a buildable room type read from XML, with its size limits, access rights, tags and
 * equipment requirements. After loading, OnPostLoad scans every GameDBObject,
 * GameDBCompositeObject and GameDBPrefabObject in the database and caches those carrying a tag
 * that a required-equipment entry names, so later lookups need no rescan. UpdateLocalizedData then
 * reorders the object and composite caches by their localized text. HasTag and HasAnyTag test the
 * room's own Tags array, not the equipment tags.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Solrelix;
using UnityEngine;

[Serializable]
[XmlRoot]
public class GameDBRoomType : DatabaseEntry {
	[XmlElement]
	public string AbbreviationLocID { get; set; }

	[XmlElement]
	public int TextureID { get; set; }

	[XmlElement]
	public int IconIndex { get; set; }

	[XmlElement]
	public AccessRights AccessRights { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSoundEvent> FullRoomSoundEvent { get; set; }

	/// <summary>
	/// Read from a RequiredEquipment element with GameDBRequiredEquipment children; OnPostLoad uses
	/// only each item's Tag, not MinCount or MaxCount.
	/// </summary>
	[XmlArray("RequiredEquipment")]
	[XmlArrayItem("GameDBRequiredEquipment")]
	public GameDBRoomEquipmentRequirement[] RequiredEquipment { get; set; }

	[XmlElement]
	public int MinWidth { get; set; }

	[XmlElement]
	public int MinHeight { get; set; }

	[XmlElement]
	public bool LockedByDefault { get; set; }

	[XmlArray("BuildingModeFilters")]
	[XmlArrayItem("Tag")]
	public string[] BuildingModeFilterTags { get; set; }


	[XmlElement]
	public bool AcceptsOutpatients { get; set; }

	[XmlElement]
	public bool NoNightShift { get; set; }

	[XmlElement]
	public bool NoBiohazardClothes { get; set; }

	[XmlArray("Tags")]
	[XmlArrayItem("Tag")]
	public string[] Tags { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSkill> RequiredSkill { get; set; }

	[XmlElement]
	public float StatisticsMultiplier { get; set; }

	[XmlElement]
	public bool AllFloors { get; set; }

	[XmlElement]
	public bool Hidden { get; set; }

	[XmlElement]
	public int MaxNumberInHospital { get; set; }

	[XmlElement]
	public string TagOnlySingleObject { get; set; }

	/// <summary>
	/// CACHE: All Game DB items that match the tags of the room. This is a performance cache, don't modify in runtime!
	/// </summary>
	[XmlIgnore]
	public List<GameDBObject> RequiredObjectsCached { get { return m_requiredObjectsCached; } }
	/// <summary>
	/// The backing lists stay null until OnPostLoad runs, so the cached properties return null
	/// before then.
	/// </summary>
	private List<GameDBObject> m_requiredObjectsCached;

	/// <summary>
	/// CACHE: All Game DB items that match the tags of the room. This is a performance cache, don't modify in runtime!
	/// </summary>
	[XmlIgnore]
	public List<GameDBCompositeObject> RequiredCompositeObjectsCached { get { return m_requiredCompositeObjectsCached; } }
	private List<GameDBCompositeObject> m_requiredCompositeObjectsCached;

	/// <summary>
	/// CACHE: All Game DB items that match the tags of the room. This is a performance cache, don't modify in runtime!
	/// </summary>
	[XmlIgnore]
	public List<GameDBPrefabObject> RequiredPrefabObjectsCached { get { return m_requiredPrefabsCached; } }
	private List<GameDBPrefabObject> m_requiredPrefabsCached;


	public GameDBRoomType() : base() {

	}
	/// <summary>
	/// Check tag 'Tags'
	/// </summary>
	public bool HasTag(string tag) {
		// A room with no Tags element deserializes with a null array, which counts as having no
		// tags.
		if (this.Tags == null) {
			return false;
		}

		// Array.IndexOf uses string equality, so the match is exact and case-sensitive: 'Surgery'
		// does not match 'surgery'.
		return Array.IndexOf(this.Tags, tag) > -1;
	}
	/// <summary>
	/// Check tags from 'Tags'
	/// </summary>
	public bool HasAnyTag(string[] tags) {
		if (this.Tags == null) {
			return false;
		}
		// Returns on the first match; an empty tags array returns false.
		foreach(string tag in tags) {
			if (Array.IndexOf(this.Tags, tag) > -1) {
				return true;
			}
		}
		return false;
	}


	protected override void OnPostLoad() {
		base.OnPostLoad();
		// The lists are rebuilt on every call, so running OnPostLoad again never doubles entries.
		this.m_requiredObjectsCached = new List<GameDBObject>();
		this.m_requiredCompositeObjectsCached = new List<GameDBCompositeObject>();
		this.m_requiredPrefabsCached = new List<GameDBPrefabObject>();

		if (this.RequiredEquipment != null) {
			//single objects
			foreach (GameDBRoomEquipmentRequirement requiredTag in this.RequiredEquipment) {
				// The whole table is enumerated once per requirement, so each cache is ordered by
				// requirement first and database order second.
				foreach (GameDBObject candidate in Database.Instance.GetEntries<GameDBObject>()) {
					// Contains keeps an object tagged with both A and B, under requirements A and
					// B, to one entry: it is added on the A pass and skipped on the B pass. The
					// check is a linear scan, so its cost grows with the list.
					if (candidate.HasTag(requiredTag.Tag) && !m_requiredObjectsCached.Contains(candidate)) {
						m_requiredObjectsCached.Add(candidate);
					}
				}
			}
			//composite objects
			foreach (GameDBRoomEquipmentRequirement requiredTag in this.RequiredEquipment) {
				foreach (GameDBCompositeObject candidate in Database.Instance.GetEntries<GameDBCompositeObject>()) {
					if (candidate.HasTag(requiredTag.Tag) && !m_requiredCompositeObjectsCached.Contains(candidate)) {
						m_requiredCompositeObjectsCached.Add(candidate);
					}
				}
			}
			//prefabs
			foreach (GameDBRoomEquipmentRequirement requiredTag in this.RequiredEquipment) {
				foreach (GameDBPrefabObject candidate in Database.Instance.GetEntries<GameDBPrefabObject>()) {
					if (candidate.HasTag(requiredTag.Tag) && !m_requiredPrefabsCached.Contains(candidate)) {
						m_requiredPrefabsCached.Add(candidate);
					}
				}
			}
		}
	}

	public override void UpdateLocalizedData() {
		if (m_requiredObjectsCached != null) {
			// Orders by String.Compare of each entry's localized text, a culture-sensitive
			// comparison; running this again after a language change reorders the list to match.
			m_requiredObjectsCached.Sort(delegate (GameDBObject gameDBObject1, GameDBObject gameDBObject2) {
				return String.Compare(StringTable.GetInstance().GetLocalizedText(gameDBObject1), StringTable.GetInstance().GetLocalizedText(gameDBObject2));
			});
		}
		if (m_requiredObjectsCached != null) {
			// The composite cache is sorted the same way; the prefab cache keeps its OnPostLoad
			// order.
			m_requiredCompositeObjectsCached.Sort(delegate (GameDBCompositeObject gameDBObject1, GameDBCompositeObject gameDBObject2) {
				return String.Compare(StringTable.GetInstance().GetLocalizedText(gameDBObject1), StringTable.GetInstance().GetLocalizedText(gameDBObject2));
			});
		}
	}
}

/// <summary>
/// Item in the GameDBRoomType required equipment list
/// </summary>
[Serializable]
[XmlRoot]
public class GameDBRoomEquipmentRequirement : DatabaseItem {

	/// <summary>
	/// A public field rather than a property; OnPostLoad matches this value against candidate tags.
	/// </summary>
	[XmlElement]
	public string Tag;

	[XmlElement]
	public int MinCount { get; set; }

	[XmlElement]
	public int MaxCount { get; set; }
}
