/*
 * Plain data holder pairing a patient entity pointer with a private float time.
 */
using GLib;

namespace Solrelix
{
	public class PatientSpawnSlot
	{
		public EntityIDPointer<Entity> m_patient;
		float m_time;
	}
}
