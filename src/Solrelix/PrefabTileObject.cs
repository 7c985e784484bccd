/*
 * Captures tile objects for prefabs as serializable records of database object, position,
 * orientation and material color. PrefabTileObjects groups the six object slots of one tile. Its
 * copying constructor converts each slot through CreatePrefabTileObject, which drops empty slots
 * and composite parts and keeps objects tagged hidden_in_build only when running in the editor.
 */
using System.Xml.Serialization;
using UnityEngine;
using GLib;

namespace Solrelix
{
/// <summary>
/// For Prefabs - serializable constructor
/// </summary>
[XmlRoot]
public class PrefabTileObject
{
	public PrefabTileObject()
	{
		
	}
	
	public PrefabTileObject(GameDBObject gameDbObject, Vector2i position, Direction orientation, Color materialColor)
	{
		m_gameDBObject = gameDbObject;
		m_position = position;
		m_orientation = orientation;
		m_materialColor = materialColor;
	}
	
	public PrefabTileObject(TileObject tileObject)
	{
		m_gameDBObject = tileObject.m_state.m_gameDBObject.Entry;
		// The position is copied unchanged from the object's state.
		m_position = tileObject.m_state.m_position;
		m_orientation = tileObject.Orientation;
		m_materialColor = tileObject.m_state.m_materialColor;
	}
	
	public GameDBPointer <GameDBObject> m_gameDBObject;
	public Vector2i m_position;
	public Direction m_orientation;
	public Color m_materialColor;
}

[XmlRoot]
public class PrefabTileObjects
{
	public Vector2i m_position;
	public PrefabTileObject m_centerObject;
	public PrefabTileObject m_attachmentObject;
	public PrefabTileObject m_objectNW;
	public PrefabTileObject m_objectNE;
	public PrefabTileObject m_objectSE;
	public PrefabTileObject m_objectSW;

	public PrefabTileObjects()
	{
		
	}
	
	public PrefabTileObjects(Vector2i position)
	{
		m_position = position;
	}
	
	public PrefabTileObjects(Vector2i position, TileObjects tileObjects)
	{
		m_position = position;
		// Read once, so all six slots are filtered with the same editor flag.
		bool isEditor = Application.isEditor;
		
		m_centerObject = CreatePrefabTileObject(tileObjects.m_centerObject, isEditor);
		m_attachmentObject = CreatePrefabTileObject(tileObjects.m_attachmentObject, isEditor);
		m_objectNW = CreatePrefabTileObject(tileObjects.m_ObjectNW, isEditor);
		m_objectNE = CreatePrefabTileObject(tileObjects.m_ObjectNE, isEditor);
		m_objectSE = CreatePrefabTileObject(tileObjects.m_ObjectSE, isEditor);
		m_objectSW = CreatePrefabTileObject(tileObjects.m_ObjectSW, isEditor);
	}
	
	// parts of composite objects are skipped, hidden objects are kept only in the editor
	private static PrefabTileObject CreatePrefabTileObject(TileObject tileObject, bool isEditor)
	{
		if (tileObject == null || tileObject.m_state.m_compositeParent != null)
			return null;
		
		if (tileObject.m_state.m_gameDBObject.Entry.HasTag("hidden_in_build") && !isEditor)
			return null;
		
		return new PrefabTileObject(tileObject);
	}
	
	public PrefabTileObject[] AllObjects()
	{
		// Order is center, attachment, NE, NW, SE, SW. Empty or filtered slots stay in the array
		// as null, so callers must skip nulls.
		return new PrefabTileObject[] { m_centerObject, m_attachmentObject, m_objectNE, m_objectNW, m_objectSE, m_objectSW };
	}
}
}
