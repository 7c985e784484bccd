using System;
using System.Collections.Generic;
using System.IO;
using GLib;
using Solrelix;
using UnityEngine;

/// <summary>
/// Holds the room layouts (prefabs) of the map editor. Dev prefabs ship with the game as
/// PrefabPersistentData files in streaming assets under SettingsManager's prefabs path; user
/// prefabs are the player's saved copies in the same folder under the persistent data path. Both
/// are keyed by file name. GameDBPrefabObject entries name their dev prefab in PrefabNW; the
/// other three facings are made by rotating it. The copy the player last made (or picked from the
/// saved ones) is kept for every facing.
/// </summary>
public class PrefabManager
{
	public static PrefabManager sm_instance = new PrefabManager();

	public Dictionary<string, Prefab> m_devPrefabs;
	public Dictionary<string, Prefab> m_userPrefabs;

	/// <summary>
	/// The database layout chosen in the build menu, or null when placing a copy.
	/// </summary>
	public GameDBPrefabObject m_selectedGameDBPrefab;
	/// <summary>
	/// The prefab currently under the mouse, in the facing being placed.
	/// </summary>
	public Prefab m_selectedPrefab;
	/// <summary>
	/// Last placement check, reused by the prefab renderer while a layout is being placed.
	/// </summary>
	public PlacementValidationResult m_lastPrefabValidationResult;

	/// <summary>
	/// The user copy as captured (facing NW); null until a copy is made or a saved one is picked.
	/// </summary>
	public Prefab m_prefabCopyNW;
	private Prefab m_prefabCopyNE;
	private Prefab m_prefabCopySE;
	private Prefab m_prefabCopySW;

	/// <summary>
	/// The dev prefabs are read on first use, so the database must already be loaded.
	/// </summary>
	private PrefabManager()
	{
		m_devPrefabs = new Dictionary<string, Prefab>();
		m_userPrefabs = new Dictionary<string, Prefab>();

		LoadDevPrefabs();
		LoadDevPrefabAssets();
		FillInPrefabsForDirections();
	}

	/// <summary>
	/// Rereads the shipped prefabs; the rotated facings and prefab assets must be filled in again
	/// afterwards.
	/// </summary>
	public void LoadDevPrefabs()
	{
		m_devPrefabs = LoadPrefabs(Path.Combine(Application.streamingAssetsPath, SettingsManager.Instance.m_gameSettings.m_prefabsPath));
	}

	public void LoadUserPrefabs()
	{
		m_userPrefabs = LoadPrefabs(Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_prefabsPath));
	}

	/// <summary>
	/// Every *.xml file of the folder, in name order; files that fail to load are left out
	/// (GameSave.LoadPrefab logs them). A missing folder gives no prefabs.
	/// </summary>
	private Dictionary<string, Prefab> LoadPrefabs(string path)
	{
		Dictionary<string, Prefab> prefabs = new Dictionary<string, Prefab>();

		if (!Directory.Exists(path))
		{
			return prefabs;
		}

		string[] files = Directory.GetFiles(path, "*.xml");
		Array.Sort(files, StringComparer.Ordinal);
		foreach (string file in files)
		{
			Prefab prefab = GameSave.LoadPrefab(file);
			if (prefab != null)
			{
				prefabs[Path.GetFileName(file)] = prefab;
			}
		}

		return prefabs;
	}

	/// <summary>
	/// Layouts that bring their prefab as an asset (for example from a mod) are read from the
	/// asset's file and stored under the asset's ID, which becomes their PrefabNW. Files starting
	/// with MOD_ROOT resolve against the folder the asset was loaded from, others under streaming
	/// assets, as for texture assets.
	/// </summary>
	public void LoadDevPrefabAssets()
	{
		foreach (GameDBPrefabObject prefabObject in Database.Instance.GetEntries<GameDBPrefabObject>())
		{
			if (prefabObject.PrefabAssetRef == null)
			{
				continue;
			}

			GameDBAsset asset = prefabObject.PrefabAssetRef.Entry;
			string path = asset.File.StartsWith("MOD_ROOT")
				? Path.Combine(asset.RootPath, asset.File).Replace("MOD_ROOT/", string.Empty)
				: Path.Combine(Application.streamingAssetsPath, asset.File);

			Prefab prefab = GameSave.LoadPrefab(path);
			if (prefab != null)
			{
				string key = asset.DatabaseID.ToString();
				m_devPrefabs[key] = prefab;
				prefabObject.SetPrefabNW(key);
			}
		}
	}

	/// <summary>
	/// For every database layout whose PrefabNW is loaded, adds the NE, SE and SW facings (each one
	/// 90 degrees clockwise from the one before, the order of RotateDirection90CW) under the
	/// PrefabNW key with "_NE", "_SE" or "_SW" appended, and points the entry at them.
	/// </summary>
	public void FillInPrefabsForDirections()
	{
		foreach (GameDBPrefabObject prefabObject in Database.Instance.GetEntries<GameDBPrefabObject>())
		{
			Prefab prefabNW;
			if (prefabObject.PrefabNW == null || !m_devPrefabs.TryGetValue(prefabObject.PrefabNW, out prefabNW))
			{
				continue;
			}

			Prefab prefabNE = prefabNW.Rotate90CW();
			Prefab prefabSE = prefabNE.Rotate90CW();
			Prefab prefabSW = prefabSE.Rotate90CW();

			string keyNE = prefabObject.PrefabNW + "_NE";
			string keySE = prefabObject.PrefabNW + "_SE";
			string keySW = prefabObject.PrefabNW + "_SW";

			m_devPrefabs[keyNE] = prefabNE;
			m_devPrefabs[keySE] = prefabSE;
			m_devPrefabs[keySW] = prefabSW;

			prefabObject.SetPrefabNE(keyNE);
			prefabObject.SetPrefabSE(keySE);
			prefabObject.SetPrefabSW(keySW);
		}
	}

	/// <summary>
	/// Makes the given prefab the user copy (facing NW) and prepares its other three facings.
	/// </summary>
	public void SetUserPrefab(Prefab prefab)
	{
		m_prefabCopyNW = prefab;
		m_prefabCopyNE = m_prefabCopyNW.Rotate90CW();
		m_prefabCopySE = m_prefabCopyNE.Rotate90CW();
		m_prefabCopySW = m_prefabCopySE.Rotate90CW();
	}

	/// <summary>
	/// The user copy in the given facing; null when there is no copy or for any other direction.
	/// </summary>
	public Prefab GetUserPrefabCopy(Direction direction)
	{
		switch (direction)
		{
		case Direction.NW:
			return m_prefabCopyNW;
		case Direction.NE:
			return m_prefabCopyNE;
		case Direction.SE:
			return m_prefabCopySE;
		case Direction.SW:
			return m_prefabCopySW;
		}

		return null;
	}
}
