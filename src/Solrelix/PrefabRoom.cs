/*
 * Stores a room's type and its two corners relative to a given origin, so the room can be
 * serialized as part of a prefab and placed again elsewhere.
 */
using System.Xml.Serialization;
using GLib;

namespace Solrelix
{
/// <summary>
/// For Prefabs - serializable constructor
/// </summary>
[XmlRoot]
public class PrefabRoom
{
	public GameDBPointer<GameDBRoomType> m_roomType;
	public Vector2i m_positionTop;
	public Vector2i m_positionBottom;

	public PrefabRoom()
	{
		
	}
	
	public PrefabRoom(Room room, Vector2i position)
	{
		m_roomType = room.m_roomPersistentData.m_roomType;
		m_positionTop = room.m_roomPersistentData.m_positionTop - position;
		m_positionBottom = room.m_roomPersistentData.m_positionBottom - position;
	}
}
}
