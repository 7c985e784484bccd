/*
 * Base class for global scripts: an Entity whose saved state is the single
 * GlobalScriptPersistentData object returned by GetPersistentData. Subclasses override Activate,
 * ScriptUpdate, IsIdle and the hook methods. GlobalScriptManager calls ScriptUpdate on each update
 * and removes the script once IsIdle returns true. The objective helpers read or mark entries in
 * m_stateData.m_objectives.
 */
namespace Solrelix
{
    using GLib;

    public class GlobalScript : Entity
    {
        public GlobalScriptPersistentData m_stateData;

        public GlobalScript()
            : base("EventScript", 97)
        {
            m_stateData = new GlobalScriptPersistentData();
            // Stores the runtime subclass name, such as "EventScriptPandemic", not "GlobalScript".
            m_stateData.m_scriptName = GetType().Name;
        }

        public override object GetPersistentData()
        {
            return m_stateData;
        }

        public virtual void ScriptUpdate(float deltaTime)
        {
        }

        public virtual void Activate()
        {
        }

        public float GetParam(int index)
        {
            // Indexes the fixed ten-slot m_params array, as SetParam does; an index outside 0 to 9
            // throws IndexOutOfRangeException.
            return m_stateData.m_params[index];
        }

        public void SetParam(int index, float value)
        {
            m_stateData.m_params[index] = value;
        }

        public virtual bool IsIdle()
        {
            // The default reports idle, so a subclass that does not override this is removed by
            // GlobalScriptManager.Update right after its first ScriptUpdate.
            return true;
        }

        public virtual void OnGlobalEvent(GlobalEvent globalEvent)
        {

        }

        public virtual void OnShiftStart(Shift shift)
        {

        }

        public virtual float GetRemainingTimeHours()
        {
            return 0f;
        }

        /**
         * Switch script state.
         */
        protected void SwitchState(string state)
        {
            if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInProcedures.m_value)
            {
                Log("EventScript " + GetType() + ": new state " + state);
            }

            // Resetting the timer on every switch lets subclasses measure time spent in each
            // state.
            m_stateData.m_timeInState = 0;
            m_stateData.m_state = state;
        }

        /**
         * Completes a 'Place room' objective when a room is placed
         */
        public void ObjectiveRoomsCheck(string roomTypeName)
        {
            // Every matching ObjectivePlaceRoom is marked, not just the first. A match needs the
            // room type's DatabaseID string to equal roomTypeName and IsRoomOutside to be false
            // for that type in the active department.
            foreach (GlobalScriptObjective objective in m_stateData.m_objectives)
            {
                if (objective is ObjectivePlaceRoom)
                {
                    ObjectivePlaceRoom objectiveRoom = objective as ObjectivePlaceRoom;

                    //Checks if room type matches and if the room being placed is not outside
                    if (objectiveRoom.m_roomType.Entry.DatabaseID.ToString() == roomTypeName && !MapScriptInterface.Instance.IsRoomOutside(objectiveRoom.m_roomType.Entry, MapScriptInterface.Instance.GetActiveDepartment()))
                    {
                        objectiveRoom.m_finished = true;
                    }
                }
            }
        }

        public bool ObjectivesComplete()
        {
            // An empty objective list counts as complete.
            foreach (GlobalScriptObjective objective in m_stateData.m_objectives)
            {
                if (!objective.IsCompleted())
                {
                    // Objective not finished
                    return false;
                }
            }

            return true;
        }

        public bool CustomObjectiveComplete(GlobalScriptObjective objective)
        {
            if (objective.IsCompleted())
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
