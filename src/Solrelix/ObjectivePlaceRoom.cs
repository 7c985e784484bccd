/*
 * Objective completed from outside: GlobalScript.ObjectiveRoomsCheck sets m_finished when a
 * matching room type is placed, and nothing in this class clears it again.
 */
namespace Solrelix
{
    using GLib;

    public class ObjectivePlaceRoom : GlobalScriptObjective
    {
        public GameDBPointer<GameDBRoomType> m_roomType;

        public bool m_finished = false;

        public ObjectivePlaceRoom()
        {
        }

        public ObjectivePlaceRoom(GameDBRoomType roomType)
        {
            m_roomType = roomType;
        }

        public override bool IsCompleted()
        {
            return m_finished;
        }

        public override int GetProgressPercent()
        {
            return m_finished ? 100 : 0;
        }

        public override string GetText()
        {
            return StringTable.GetInstance().GetLocalizedText("OBJECTIVE_PLACE_ROOM") + " " + StringTable.GetInstance().GetLocalizedText((DatabaseEntry)m_roomType.Entry);
        }
    }
}
