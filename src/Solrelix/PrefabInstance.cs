/*
 * Tracks one placed prefab on the map as an entity. Its persistent data lists the tiles, walls,
 * doors, tile objects and composite objects it created, plus the database entry used to price it.
 * CanBeDeleted and DirtyAllObjects walk the tile-object list and skip references that no longer
 * resolve. Delete removes composite objects first, then picks the floor from the first resolvable
 * tile object, pays back a share of the cost, and finally asks that floor to strip the instance's
 * doors and objects.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using GLib;

namespace Solrelix
{
public class PrefabInstance : Entity
{
	/// <summary>
	/// Handed to the save system through GetPersistentData; the parameterless constructor fills it
	/// with empty lists.
	/// </summary>
	public PrefabInstancePersistentData m_persistentData;

	public PrefabInstance () : base()
	{
		m_persistentData = new PrefabInstancePersistentData();
	}
	
	public PrefabInstance ( PrefabInstancePersistentData prefabInstancePersistentData ) : base()
	{
		m_persistentData = prefabInstancePersistentData;
	}

	public override System.Object GetPersistentData ()
	{
		return m_persistentData;
	}

	/// <summary>
	/// Returns false as soon as any resolvable tile object has a user or an owner. References that
	/// do not resolve only log a warning and never block deletion, so an empty list or one whose
	/// objects are all missing is deletable.
	/// </summary>
	public bool CanBeDeleted()
	{
		foreach(EntityIDPointer<TileObject> tileObjectRef in m_persistentData.m_tileObjects)
		{
			if(!tileObjectRef.CheckEntity())
			{
				Debug.LogWarning("Object in prefab isntance is missing, probably moved?");
				continue;
			}
			
			if(tileObjectRef.GetEntity().User != null || tileObjectRef.GetEntity().Owner != null)
			{
				return false;
			}
		}
		
		return true;
	}
	
	public void Delete()
	{
		// remove all composite objects
		foreach(EntityIDPointer<CompositeObject> compositeObjectRef in m_persistentData.m_compositeObjects)
		{
			if(compositeObjectRef.GetEntity() != null)
			{
				// Asks the current floor to remove composite objects at the position of the
				// composite's first part, with both flags false.
				Hospital.Instance.GetCurrentFloor().RemoveCompositeObjects(compositeObjectRef.GetEntity().m_compositeObjectPersistentData.m_parts[0].GetEntity().m_state.m_position, false, false);
			}
			else
			{
				Debug.LogWarning("Composite object in prefab isntance is missing, probably moved?");
				continue;
			}
		}

		// Starts from the current floor but switches to the floor of the first tile object that
		// still resolves, so an instance on another floor is cleared there. If none resolve, the
		// current floor is kept.
		Floor floor = Hospital.Instance.GetCurrentFloor();
		if(m_persistentData.m_tileObjects.Count > 0)
		{
			foreach(EntityIDPointer<TileObject> tileObjectRef in m_persistentData.m_tileObjects)
			{
				if(tileObjectRef.GetEntity() != null)
				{
					floor = Hospital.Instance.m_floors[tileObjectRef.GetEntity().GetFloorIndex()];
					break;
				}
				else
				{
					Debug.LogError("Skipped broken objects in prefab instance");
				}
			}
		}
		
		if (m_persistentData.m_prefabObject != null)
		{
			// Integer arithmetic multiplies before dividing and truncates: a refund percent of 50
			// and a cost of 1999 give 50*1999/100 = 999.
			int refund = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_BUILDING_REFUND_PERCENT").Value * m_persistentData.m_prefabObject.Entry.Cost / 100;
			Hospital.Instance.Pay(refund, PaymentCategory.BUILDING_REFUNDS);
		}
		
		// Both removals run on the floor chosen above, after the composite removal and the refund.
		floor.RemovePrefabInstanceDoors(this);
		floor.RemovePrefabInstanceObjects(this);
	}

	/// <summary>
	/// Marks every resolvable tile object dirty. When a floor is given, also marks the floor's
	/// tile-object container at that object's position; a null floor only dirties the objects
	/// themselves.
	/// </summary>
	public void DirtyAllObjects(Floor floor)
	{
		foreach(EntityIDPointer<TileObject> tileObjectRef in m_persistentData.m_tileObjects)
		{
			if(!tileObjectRef.CheckEntity())
			{
				Debug.LogWarning("Object in prefab isntance is missing, probably moved?");
				continue;
			}
			else
			{
				TileObject tileObject = tileObjectRef.GetEntity();
				
				tileObject.SetDirty(true);
				if (floor != null)
					floor.m_tileObjects[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].SetDirty(true);
			}
		}
	}
}

[XmlRoot]
public class PrefabInstancePersistentData
{
	public Vector2i m_position;
	public Direction m_orientation;
	public Vector2i m_size;
	
	public List<EntityIDPointer<Tile>> m_tiles;			// optimalization, these are existing new tiles, not the prefab again
	public List<EntityIDPointer<TileWalls>> m_tileWalls;	// optimalization, these are existing new tilewalls, not the prefab again
	public List<EntityIDPointer<Door>> m_doors;			// inutivve, needed
	public List<EntityIDPointer<TileObject>> m_tileObjects;	// inutivve, needed
	public List<EntityIDPointer<CompositeObject>> m_compositeObjects;	// inutivve, needed

	public GameDBPointer <GameDBPrefabObject> m_prefabObject;	// for refund purposes
	
	public PrefabInstancePersistentData()
	{
		m_tiles = new List<EntityIDPointer<Tile>>();
		m_tileWalls = new List<EntityIDPointer<TileWalls>>();
		m_doors = new List<EntityIDPointer<Door>>();
		m_tileObjects = new List<EntityIDPointer<TileObject>>();
		m_compositeObjects = new List<EntityIDPointer<CompositeObject>>();
	}
}
}
