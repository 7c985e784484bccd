namespace Solrelix {
	public enum ProcedureSceneType {
		QUERY,
		INSTANTIATION
	}
	/**
	 * If and how a procedure scene can currently be scheduled.
	 */
	[System.Flags]
	public enum ProcedureSceneAvailability {
		/// <summary>
		/// Each value is a distinct power of two so several reasons can be combined in one value; a
		/// new member must take the next unused bit, 8388608.
		/// </summary>
		UNKNOWN = 1,
		/**
		 * No problems found, procedure scene can be scheduled right now.
		 */
		AVAILABLE = 2,
		/**
		 * No staff member is currently available to do the procedure.
		 */
		STAFF_BUSY = 4,
		/**
		 * A staff member is available, but is not qualified for this procedure.
		 */
		STAFF_NOT_QUALIFIED = 8,
		/**
		 * No staff member is at the hospital or within range of it to do the procedure.
		 */
		STAFF_UNAVAILABLE = 16,
		/// <summary>
		/// Values are not defaulted from zero, so no member means an empty set; a cleared value of
		/// 0 matches none of them.
		/// </summary>
		STAFF_UNAVAILABLE_LAB = 32,
		/**
		 * All rooms that can perform the procedure have reserved their required equipment already.
		 */
		EQUIPMENT_BUSY = 64,
		/**
		 * At least one piece of equipment is not at the hospital
		 */
		EQUIPMENT_UNAVAILABLE = 128,
		/**
		 * No room can be selected.
		 */
		NO_ROOM = 256,
		/// <summary>
		/// Members from here on carry no description, so their meaning rests on the code that sets
		/// them.
		/// </summary>
		DOCTOR_CAN_NOT_PRESCRIBE = 512,
		EMERGENCY_NO_SURGERY = 1024,
		STAFF_UNAVAILABLE_NIGHT = 2048,
		NO_FREE_BED = 4096,
		PATIENT_CAN_NOT_TALK = 8192,
		ALREADY_HOSPITALIZED = 16384,
		REQUIRED_HOSPITALIZATION_UNAVAILABLE = 32768,
		EMERGENCY_NO_HOSPITALIZATION = 65536,
		ONLY_CLINIC = 131072,
		NOT_AVAILABLE_DEPARTMENT = 262144,
		ICU_ONLY_AFTER_DIAGNOSIS = 524288,
		TREATMENT_HOSPITALIZATION_UNAVAILABLE = 1048576,
		NOT_PRESCRIBABLE_DEPARTMENT = 2097152,
		STAFF_UNAVAILABLE_LAB_ROLES = 4194304,
		PROCEDURE_FINISHED = 8388608,
	}
	public enum RoomBedCheck {
		ANY_ROOM,
		CURRENT_ROOM
	}
}
