using System.Xml.Serialization;
using System.Collections.Generic;
using GLib;
using UnityEngine;
using System.Text;

namespace Solrelix
{
	/// <summary>
	/// The ProcedureScene class represents "The Stage" - the progress will happen within the procedure scene of a procedure script.
	/// </summary>
	[XmlRoot]
	public class ProcedureScene
	{

		// Constructor
		public ProcedureScene()
		{
			// Availability stays UNKNOWN until a check fills it in.
			m_availability = ProcedureSceneAvailability.UNKNOWN;
			m_equipment = new EntityIDPointer<TileObject>[MAX_EQUIPMENT_COUNT];
			m_doctors = new List<EntityIDPointer<Entity>>();
			m_nurses = new List<EntityIDPointer<Entity>>();
			m_indistinctEmployees = new List<EntityIDPointer<Entity>>();
			// The debug lists are created only when running in the editor.
			if( Application.isEditor )
			{
				m_DEBUGmissingSkills = new List<GameDBPointer<GameDBSkill>>();
				m_DEBUGmissingObjectTags = new List<string>();
			}
		}

		// Fixed up version of the procedure scene, where the old employees code has been moved to lists
		public void Validate()
		{
			if( m_doctor != null )
			{
				Debug.LogWarning("Fixed old format of doctor in procedure scene");
				m_doctors.Add(m_doctor);
				m_doctor = null;
			}

			if( m_nurse != null )
			{
				Debug.LogWarning("Fixed old format of nurse in procedure scene");
				m_nurses.Add(m_nurse);
				m_nurse = null;
			}
		}

		// External readonly accessors
		/// <summary>The patient.</summary>
		public Entity MainCharacter
		{
			get { return m_patient.GetEntity(); }
		}

		/// <summary>The employee that is attending the patient.</summary>
		[XmlIgnore]
		public Entity EmployeeCharacter
		{
			// Priority order: lab specialist, then janitor, then the first doctor, then the first
			// nurse. Only slots that still resolve are returned.
			get
			{
				if( m_labSpecialist != null && m_labSpecialist.GetEntity() != null)
					return m_labSpecialist.GetEntity();
				if( m_janitor != null && m_janitor.GetEntity() != null)
					return m_janitor.GetEntity();
				if( m_doctors != null && m_doctors.Count > 0 )
				{
					if(m_doctors[0].GetEntity() != null)
						return m_doctors[0].GetEntity();
				}
				if( m_nurses != null && m_nurses.Count > 0 )
				{
					if(m_nurses[0].GetEntity() != null)
						return m_nurses[0].GetEntity();
				}
				return null;
			}
			// Every slot that currently resolves is overwritten, not just the one the getter would
			// return. Passing anything other than null is logged as an error, but it is still
			// written.
			set
			{
				// This is intentional, setting this is not allowed (doesn't work) but resetting should work.
				if(value != null)
				{
					Debug.LogError("Setting EmployeeCharacter is only intended to reset it to null");
				}

				if( m_labSpecialist != null && m_labSpecialist.GetEntity() != null)
					m_labSpecialist = value;
				if( m_janitor != null && m_janitor.GetEntity() != null )
					m_janitor = value;
				if( m_doctors != null && m_doctors.Count > 0 )
				{
					if(m_doctors[0].GetEntity() != null)
						m_doctors[0] = value;
				}
				if( m_nurses != null && m_nurses.Count > 0 )
				{
					if(m_nurses[0].GetEntity() != null)
						m_nurses[0] = value;
				}

			}
		}

		/// <summary>The doctor that is attending the patient.</summary>
		[XmlIgnore]
		public EntityIDPointer<Entity> Doctor
		{
			get
			{
				if( m_doctors != null && m_doctors.Count > 0 )
					return m_doctors[0];
				return null;
			}
			// Setting the doctor replaces the whole list with this single entry, so any other
			// doctors are dropped.
			set
			{
				if( m_doctors.Count > 0)
					m_doctors.Clear();
				m_doctors.Add(value);
			}
		}

		/// <summary>The nurse that is attending the patient.</summary>
		[XmlIgnore]
		public EntityIDPointer<Entity> Nurse
		{
			get
			{
				if ( m_nurses != null && m_nurses.Count > 0 )
					return m_nurses[0];
				return null;
			}
			// Setting the nurse replaces the whole list with this single entry, so any other
			// nurses are dropped.
			set
			{
				if( m_nurses.Count > 0)
					m_nurses.Clear();
				m_nurses.Add(value);
			}
		}

		/// <summary>
		/// Ownership is released only where the object's user is a Department; other users are left
		/// alone. All 20 slots are nulled in every case.
		/// </summary>
		public void ClearEquipment()
		{
			for( int i = 0; i < MAX_EQUIPMENT_COUNT; ++i )
			{
				if( m_equipment[i] != null && m_equipment[i].GetEntity().User is Department)
					m_equipment[i].GetEntity().User = null;
				m_equipment[i] = null;
			}
		}

		/// <summary>
		/// Any failure bit makes the procedure unavailable; STAFF_BUSY and EQUIPMENT_BUSY alone
		/// still count as available (the procedure can wait for them).
		/// </summary>
		public static bool IsProcedureAvailable(ProcedureSceneAvailability availability)
		{
			return (availability & ~(ProcedureSceneAvailability.UNKNOWN | ProcedureSceneAvailability.AVAILABLE | ProcedureSceneAvailability.STAFF_BUSY | ProcedureSceneAvailability.EQUIPMENT_BUSY)) == 0;
		}

		public string DEBUG_GetAvalabilityDescription()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(m_availability);
			foreach( GameDBPointer<GameDBSkill> skillPointer in m_DEBUGmissingSkills )
			{
				builder.Append(skillPointer.Entry.DatabaseID);
				builder.Append(", ");
			}
			foreach( string tag in m_DEBUGmissingObjectTags )
			{
				builder.Append(tag);
				builder.Append(", ");
			}
			return builder.ToString();
		}

		/// <summary>
		/// Fixes the length of the equipment array; ClearEquipment walks every slot up to this
		/// count.
		/// </summary>
		public const int MAX_EQUIPMENT_COUNT = 20;					// One could discuss whether this class is the most reasonable place for this constant, but since it regards the stage of our script operation I think it's fine here
		public List<EntityIDPointer<Entity>> m_doctors;						// The doctor that is taking care of the patient. Will be null if we have a lab procedure
		/// <summary>
		/// Legacy field, still read by Validate so that older saves can be migrated into the doctor
		/// list.
		/// </summary>
		public EntityIDPointer<Entity> m_doctor;							// The doctor that is taking care of the patient. Will be null if we have a lab procedure
		public List<EntityIDPointer<Entity>> m_nurses;						// The nurse that is taking care of the patient. Will be null if we have a lab procedure
		/// <summary>
		/// Legacy field, still read by Validate so that older saves can be migrated into the nurse
		/// list.
		/// </summary>
		public EntityIDPointer<Entity> m_nurse;								// The nurse that is taking care of the patient. Will be null if we have a lab procedure
		public List<EntityIDPointer<Entity>> m_indistinctEmployees;					// Indistinct employees, the shouldn't have rights to roles (e.g. summary, dentist)
		public EntityIDPointer<Entity> m_patient;							// The patient
		public EntityIDPointer<Entity> m_labSpecialist;						// The lab specialist if we have a lab procedure
		public EntityIDPointer<Entity> m_janitor;							// The janitor if we have a surgery
		public EntityIDPointer<TileObject>[] m_equipment;					// The objects necessary for this procedure
		public ProcedureSceneAvailability m_availability;		// Indicates whether all parts of the procedure scene are available
		public List<GameDBPointer<GameDBSkill>> m_DEBUGmissingSkills;				// A list of skills that the hospital can't make available to help debugging
		public List<string> m_DEBUGmissingObjectTags;				// A list of tags to required object that the hospital can't provide to help debugging
		public EntityIDPointer<Room> m_room;					                            // The room where the procedure is taking place
	}

}
