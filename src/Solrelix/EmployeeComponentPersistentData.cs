/*
 * Holds an employee's saved state: their department, room, desk and floor position, shift and
 * supervisor links, pay and level progress, and flags for a missing workspace, firing and
 * reservation by a patient.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix
{
    public class EmployeeComponentPersistentData
    {
        public GLib.EntityIDPointer<Department> m_department;
        public GLib.EntityIDPointer<Room> m_homeRoom;
        public SkillSet m_skillSet;
        public int m_salary;
        public int m_hiredLevel;
        public float m_hiredSalaryRandomization;
        /// <summary>
        /// Read together with m_workPlaceFloorIndex, since the position alone does not say which
        /// floor it is on.
        /// </summary>
        public GLib.Vector2i m_workPlacePosition;
        public int m_workPlaceFloorIndex;
        public GLib.EntityIDPointer<TileObject> m_workDesk;
        public float m_commuteTime;
        public float m_efficiency;
        public int m_level;
        public int m_points;
        public bool m_leveledUpAfterHire;
        public int m_startDay;
        public GLib.EntityIDPointer<GLib.Entity> m_supervisor;
        public List<GLib.EntityIDPointer<GLib.Entity>> m_supervisedEmployees;
        public GameDBPointer<GameDBDepartment> m_hiredForDepartment;
        public Shift m_shift;
        public bool m_fired;
        /// <summary>
        /// Packs the permitted roles into the bits of one unsigned integer.
        /// </summary>
        public uint m_allowedRolesFlags;
        public bool m_noWorkSpaceReported;
        public bool m_noWorkSpaceForLongTime;
        /// <summary>
        /// Kept alongside the two missing-workspace flags above it.
        /// </summary>
        public float m_noWorkSpaceTimeCounter;
        public bool m_playerCreatedCharacter;
        public SolrelixTypes m_employeeType;
        /// <summary>
        /// Paired with m_reservedForProcedureLocID, which names the procedure for that reservation.
        /// </summary>
        public GLib.EntityIDPointer<GLib.Entity> m_reservedByPatient;
        public string m_reservedForProcedureLocID;
        public TrainingData m_trainingData;
    }
}
