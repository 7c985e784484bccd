/*
 * Holds public, mutable fields with no logic of its own: ID-pointer references to entities and a
 * composite object, an integer parking cell beside a float position, a state with timers, flags
 * and counters.
 */
using GLib;

namespace Solrelix
{
	public class AmbulancePersistentData
	{
		public EntityIDPointer<Entity> m_paramedic;

		public EntityIDPointer<Entity> m_patient;

		public EntityIDPointer<CompositeObject> m_ambulanceObject;

		public Vector2i m_parkingPosition;

		public Vector2f m_position;

		public Direction m_orientation;

		public AmbulanceState m_state;

		public float m_speed;

		public float m_missionTime;

		public float m_timeInState;

		public bool m_external;

		public bool m_isHelicopter;

		public bool m_stopped;

		public bool m_activeToday;

		public int m_callCount;

		public int m_maintenanceCost;
	}
}
