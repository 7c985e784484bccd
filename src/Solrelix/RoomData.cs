/*
 * Defines the XML-serializable records for rooms and prefabs. RoomSegment is an inclusive
 * rectangle between bottom and top corners. PrefabTile and PrefabTileWalls hold per-tile floor,
 * wall and door settings. RoomPersistentData is the saved state that Room reads and writes; Room
 * converts any loaded segments into m_coveredTiles and clears them, so afterwards coverage lives
 * in the bitmap and the bounds.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using GLib;

namespace Solrelix
{
/// <summary>
/// A portion of the room
/// </summary>
[XmlRoot]
public class RoomSegment
{
	public Vector2i m_positionTop;
	public Vector2i m_positionBottom;

	public RoomSegment () { }
	
	public RoomSegment( Vector2i positionTop, Vector2i positionBotton )
	{
		m_positionTop = positionTop;
		m_positionBottom = positionBotton;
	}
	
	public RoomSegment Clone ()
	{
		return new RoomSegment() { m_positionTop = m_positionTop, m_positionBottom = m_positionBottom };
	}

	/// <summary>
	/// Both corners are inclusive: bottom (1,1) and top (3,2) contain (3,2) but not (4,2).
	/// </summary>
	public bool IsPositionInSegment( Vector2i position )
	{
		return ( position.m_x >= m_positionBottom.m_x && position.m_y >= m_positionBottom.m_y && position.m_x <= m_positionTop.m_x && position.m_y <= m_positionTop.m_y );
	}

	public Vector2i GetSize ()
	{
		// Inclusive size, so equal corners give 1x1.
		return new Vector2i( m_positionTop.m_x - m_positionBottom.m_x + 1, m_positionTop.m_y - m_positionBottom.m_y + 1 );
	}

	public Vector2f GetCenter ()
	{
		// Midpoint of the corner coordinates: corners (0,0) and (3,1) give (1.5, 0.5).
		return new Vector2f( (m_positionTop.m_x + m_positionBottom.m_x) / 2.0f, (m_positionTop.m_y + m_positionBottom.m_y) / 2.0f );
	}

}

[XmlRoot]
public class PrefabTile
{
	public PrefabTile()
	{
		
	}
	
	public PrefabTile (Vector2i position)
	{
		m_position = position;
	}
	
	public GameDBPointer<GameDBFloorType> m_floorType;
	public Vector2i m_position;
	public Color m_materialColor;
	public int m_foundations;
}

[XmlRoot]
public class PrefabTileWalls
{
	public PrefabTileWalls()
	{
		
	}
	
	public Vector2i m_position;
	public GameDBPointer<GameDBWall> m_wallSW;
	public GameDBPointer<GameDBWall> m_wallSE;
	public Color m_wallColorSW;
	public Color m_wallColorSE;
	public GameDBPointer<GameDBDoor> m_doorSW;
	public GameDBPointer<GameDBDoor> m_doorSE;
	public Color m_doorColorSW;
	public Color m_doorColorSE;
	public Direction m_doorSWOrientation;
	public Direction m_doorSEOrientation;
	public GameDBPointer<GameDBWall> m_wallSWOpposite;
	public GameDBPointer<GameDBWall> m_wallSEOpposite;
	public Color m_wallColorSWOpposite;
	public Color m_wallColorSEOpposite;
}

/// <summary>
/// Created to help with xmlserialization
/// So far here are only serializable variables
/// GameData data for the room is taken from GameDBRoomType
/// </summary>
[XmlRoot]
public class RoomPersistentData
{
	/// <summary>
	/// Three channels summed by Room.UpdateLightLevel; Room's loading constructor replaces the
	/// array if it is shorter than three.
	/// </summary>
	public int[] m_lightLevel = new int[3];
	public Vector2i m_positionTop;
	public Vector2i m_positionBottom;
	public List<RoomSegment> m_segments;
	public GameDBPointer<GameDBRoomType> m_roomType;
	public EntityIDPointer<Department> m_department;
	public List<EntityIDPointer <Entity>> m_characterQueue;
	public List<EntityIDPointer<Entity>> m_characterQueueLab;
	public List<EntityIDPointer<Entity>> m_characterQueueUnits;
	public EntityIDPointer<Entity> m_reservedByCharacter;
	public List<EntityIDPointer<Entity>> m_assignedJanitors;
	public EntityIDPointer<Entity> m_currentProcedureOwner;
	public EntityIDPointer<Entity> m_currentLyingPatient;

	/// <summary>
	/// Combinable flags; Room tests them with &amp; for messages and with equality in
	/// GetEquipmentOk.
	/// </summary>
	public RoomValidity m_valid;
	public List<EntityIDPointer <Room>> m_nearbyRooms;
	public FakeMap<GameDBPointer<GameDBRoomType>, int> m_nearbyRoomTypeCount;
	public int m_chairCount;

	public FakeMap<string, int> m_missingTags;
	public FakeMap<string, int> m_missingOptionalTags;

	public float m_characterLightTimer;
	public bool m_characterLightOn;

	/// <summary>
	/// Tiles belonging to the room, indexed relative to m_positionBottom and sized to the inclusive
	/// bounds.
	/// </summary>
	public BoolArraySerializable m_coveredTiles;
	public int m_floorIndex;

	/// <summary>
	/// Both accumulate elapsed real seconds until together they exceed one in-game hour; then a
	/// usage sample is taken and both reset to zero.
	/// </summary>
	public float m_timeFreeLastHour;
	public float m_timeUsedLastHour;


	/// <summary>
	/// The twelve most recent hourly usage samples, oldest first; the average of all twelve is kept
	/// in the next field.
	/// </summary>
	public float[] m_usageStatisticsDay;
	public float m_usageStatisticsAverageDay;

	public float[] m_usageStatisticsNight;
	public float m_usageStatisticsAverageNight;

	public bool m_exposedToOutdoors;
}
}
