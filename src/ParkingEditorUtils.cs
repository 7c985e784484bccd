using System.Collections.Generic;
using GLib;
using Solrelix;

/// <summary>
/// Map editor helpers for the ambulance templates on the ground floor: the road that joins an
/// ambulance parking template to the main road, and the removal of the old drop-off point when a
/// new one is placed. Positions given to GetRoadStart and GetRoadEnd are in floor (map)
/// coordinates; AddRoad takes the view position under the mouse.
/// </summary>
public static class ParkingEditorUtils
{
	/// <summary>
	/// The road runs from the tile next to the main road column (AmbulanceManager.ROAD_X) on the
	/// row of the template's corner.
	/// </summary>
	public static Vector2i GetRoadStart(Vector2i position)
	{
		return new Vector2i(AmbulanceManager.ROAD_X + 1, position.m_y);
	}

	/// <summary>
	/// The road ends on the tile before the template and is as wide as the template's tiles (size
	/// minus one, see Prefab).
	/// </summary>
	public static Vector2i GetRoadEnd(Vector2i position, Prefab prefab)
	{
		return new Vector2i(position.m_x - 1, position.m_y + prefab.m_persistentData.m_size.m_y - 2);
	}

	/// <summary>
	/// Paves the road for the parking template about to be placed at the view position, using the
	/// selected prefab for its width.
	/// </summary>
	public static void AddRoad(Vector2i position)
	{
		Floor floor = Hospital.Instance.GetGroundFloor();
		GameDBFloorType roadFloorType = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_ROAD");

		Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(position);
		Vector2i roadStart = GetRoadStart(rotatedPosition);
		Vector2i roadEnd = GetRoadEnd(rotatedPosition, PrefabManager.sm_instance.m_selectedPrefab);

		int minX = System.Math.Min(roadStart.m_x, roadEnd.m_x);
		int maxX = System.Math.Max(roadStart.m_x, roadEnd.m_x);
		int minY = System.Math.Min(roadStart.m_y, roadEnd.m_y);
		int maxY = System.Math.Max(roadStart.m_y, roadEnd.m_y);

		for (int x = minX; x <= maxX; x++)
		{
			for (int y = minY; y <= maxY; y++)
			{
				floor.m_mapPersistentData.m_tiles[x, y].FloorType = roadFloorType;
			}
		}

		// One tile of margin, so the edges of the road blend with the tiles around it.
		for (int x = minX - 1; x <= maxX + 1; x++)
		{
			for (int y = minY - 1; y <= maxY + 1; y++)
			{
				floor.DirtyTileSafe(new Vector2i(x, y));
			}
		}
		floor.ComputeTileTextures();
	}

	/// <summary>
	/// Removes every placed drop-off template (prefab instances tagged "ambulance_unloading") from
	/// the ground floor, so only the one placed next remains.
	/// </summary>
	public static void ClearAmbulanceDropOffPoint()
	{
		Floor floor = Hospital.Instance.GetGroundFloor();

		foreach (PrefabInstance prefabInstance in new List<PrefabInstance>(floor.m_prefabInstances))
		{
			if (prefabInstance.m_persistentData.m_prefabObject != null && prefabInstance.m_persistentData.m_prefabObject.Entry.HasTag("ambulance_unloading"))
			{
				prefabInstance.Delete();
				floor.m_prefabInstances.Remove(prefabInstance);
			}
		}
	}
}
