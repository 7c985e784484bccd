/*
 * Objective that passes while an equipped room of the given type exists in the active department,
 * with all-or-nothing progress and the room type's name in its text.
 */
namespace Solrelix
{
    using GLib;

    public class ObjectiveEquipRoom : GlobalScriptObjective
    {
        public GameDBPointer<GameDBRoomType> m_roomType;

        public ObjectiveEquipRoom()
        {
        }

        public ObjectiveEquipRoom(GameDBRoomType roomType)
        {
            m_roomType = roomType;
        }

        public override bool IsCompleted()
        {
            // The room is searched again on every call, so completion follows the current map
            // rather than staying set.
            Room room = MapScriptInterface.Instance.FindEquipedRoomWithType(m_roomType.Entry, MapScriptInterface.Instance.GetActiveDepartment());
            return room != null ? true : false;
        }

        public override int GetProgressPercent()
        {
            return IsCompleted() ? 100 : 0;
        }

        public override string GetText()
        {
            return StringTable.GetInstance().GetLocalizedText("OBJECTIVE_EQUIP_ROOM") + " " + StringTable.GetInstance().GetLocalizedText((DatabaseEntry)m_roomType.Entry);
        }
    }
}
