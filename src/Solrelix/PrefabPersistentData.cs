using System.Collections.Generic;
using System.Xml.Serialization;
using GLib;

namespace Solrelix
{
/// <summary>
/// The saved form of a Prefab, written and read by GameSave.SavePrefab/LoadPrefab. m_size is one
/// more than the tile count on each axis; tiles and objects use 0..size-2, walls 0..size-1.
/// Positions in the lists are relative to the prefab's corner.
/// </summary>
[XmlRoot]
public class PrefabPersistentData
{
	public Vector2i m_size;
	public List<PrefabTile> m_tiles;
	public List<PrefabTileWalls> m_tileWalls;
	public List<PrefabTileObjects> m_tileObjects;
	public List<CompositeObjectPersistentData> m_compositeObjects;
	public List<PrefabRoom> m_rooms;

	public PrefabPersistentData()
	{
		
	}
}
}
