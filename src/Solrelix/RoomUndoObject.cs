/*
 * Saves a room's covered-tile grid when built, and gathers in lists, through the Add and Set
 * methods, each object whose state should point back at the room. Revert puts the saved grid back
 * and points every gathered object's state at the room again, so all references must be registered
 * before Revert runs. Every list starts empty, and the fake flag is only stored and reported.
 */
using System.Collections.Generic;

namespace Solrelix
{
	public class RoomUndoObject
	{
		public Room m_room;
		private bool[,] m_coveredTiles;
		private List<LabProcedure> m_labProcedures;
		private List<BehaviorJanitor> m_janitorAssignedRooms;
		private Department m_department;
		public readonly List<EmployeeComponent> m_employeeHomeRoom;
		private List<BehaviorJanitor> m_janitors;
		private List<BehaviorPatient> m_patientWaiting;
		private List<ProcedureScript> m_procedureScriptRooms;

		private bool m_fake;

		public RoomUndoObject(Room room, bool fake = false)
		{
			m_room = room;
			// Cloned so later edits to the room's grid leave this copy unchanged; Revert installs
			// this same array, so after it the room and this object share one grid.
			m_coveredTiles = (bool[,])room.m_roomPersistentData.m_coveredTiles.m_data.Clone();
			m_labProcedures = new List<LabProcedure>();
			m_janitorAssignedRooms = new List<BehaviorJanitor>();
			m_employeeHomeRoom = new List<EmployeeComponent>();
			m_janitors = new List<BehaviorJanitor>();
			m_patientWaiting = new List<BehaviorPatient>();
			m_procedureScriptRooms = new List<ProcedureScript>();
			m_fake = fake;
		}

		public bool IsFake()
		{
			return m_fake;
		}

		public void AddLabProcedure(LabProcedure labProcedure)
		{
			m_labProcedures.Add(labProcedure);
		}

		public void AddJanitorAssignedRoom(BehaviorJanitor janitor)
		{
			m_janitorAssignedRooms.Add(janitor);
		}

		public void SetDepartment(Department department)
		{
			m_department = department;
		}

		public void AddEmployeeHomeRoom(EmployeeComponent employee)
		{
			m_employeeHomeRoom.Add(employee);
		}

		/// <summary>
		/// Appends rather than replaces, so more than one janitor can be recorded.
		/// </summary>
		public void SetJanitor(BehaviorJanitor janitor)
		{
			m_janitors.Add(janitor);
		}

		public void AddPatientInWaitingRoom(BehaviorPatient patient)
		{
			m_patientWaiting.Add(patient);
		}

		public void AddProcedureScriptRoom(ProcedureScript procedureScript)
		{
			m_procedureScriptRooms.Add(procedureScript);
		}

		public void Revert()
		{
			m_room.m_roomPersistentData.m_coveredTiles.m_data = m_coveredTiles;
			m_labProcedures.ForEach(labProcedure => labProcedure.m_state.m_statLab = m_room);
			m_janitorAssignedRooms.ForEach(janitor => janitor.m_state.m_assignedRooms.Add(m_room));
			// Department stays null unless SetDepartment was called, and then AddRoom is skipped.
			if (m_department != null)
			{
				m_department.AddRoom(m_room);
			}
			m_employeeHomeRoom.ForEach(employee => employee.m_state.m_homeRoom = m_room);
			m_janitors.ForEach(janitor => janitor.m_state.m_room = m_room);
			m_patientWaiting.ForEach(patient => patient.m_state.m_waitingRoom = m_room);
			m_procedureScriptRooms.ForEach(procedureScript => procedureScript.m_stateData.m_procedureScene.m_room = m_room);
		}
	}
}
