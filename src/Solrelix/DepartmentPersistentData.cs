/*
 * Serializable per-department state: entity references for staff, patients, rooms and objects, the
 * department type, daily statistics, and assorted flags and counters. The constructor replaces the
 * null field defaults with empty lists, default dress-code colors and a certainty threshold of
 * 100. It creates today's statistics only when the DayTime singleton already exists, so that field
 * is null for objects built earlier. m_departmentValidity and the two accept flags keep their type
 * defaults here.
 */
using GLib;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Solrelix
{
	/// <summary>
	/// XmlRoot fixes the root element name used when XmlSerializer writes or reads this class.
	/// </summary>
	[XmlRoot("DepartmentPersistentData")]
	public class DepartmentPersistentData
	{
        public List<EntityIDPointer<Entity>> m_doctors = null;	    // Doctors working in hospital
        public List<EntityIDPointer<Entity>> m_nurses = null;		// Nurses working in hospital
        public List<EntityIDPointer<Entity>> m_labSpecialists = null;		
        public List<EntityIDPointer<Entity>> m_civilianEmployees = null;		// Non health doctors
        public List<EntityIDPointer<Entity>> m_patients = null;		// Patients in hospital
		public List<EntityIDPointer<Room>> m_rooms = null;
		public List<EntityIDPointer<TileObject>> m_objects = null;

		public GameDBPointer<GameDBDepartment> m_departmentType = null;

		/// <summary>
		/// m_statistics starts empty; m_todaysStatistics is tagged with DayTime's current day when
		/// it is created.
		/// </summary>
		public List<DailyStatistics> m_statistics = null;
		public DailyStatistics m_todaysStatistics = null;

		public EntityIDPointer<Entity>	m_chiefDoctor = null;	// chief of department doctor

		public FakeMap<DressCodeCategories, GameDBColor> m_dressCodes = null;
		public int m_thresholdOfCertainty = 0;
		public bool m_roomsValid = false;
		public int m_waitingPatientCount = 0;

        public DepartmentValidity m_departmentValidity;

		public bool m_closed = false;
		public bool m_locked = false;
		public bool m_hospitalizationLocked = false;
        public bool m_missingAssistSurgeryRoleReported = false;
        public bool m_acceptsOutpatients;               // True if department is accepting patients from emergency station
        public bool m_acceptsInpatients;
        public bool m_notEnoughStretchersReported = false;
        public bool m_fullPharmacyReported = false;

        public int m_createdDepartmentDoctors = 0;		// doctors created by this department

        public int m_surgeries = 0;
        public List<float> m_waitingTimesDoctors;
        public List<float> m_waitingTimesSpecialists;

        public bool m_allPatientsControlled;

		public DepartmentPersistentData()
		{
			m_doctors = new List<EntityIDPointer<Entity>>();
			m_nurses = new List<EntityIDPointer<Entity>>();
			m_labSpecialists = new List<EntityIDPointer<Entity>>();
			m_civilianEmployees = new List<EntityIDPointer<Entity>>();
			m_patients = new List<EntityIDPointer<Entity>>();
			m_rooms = new List<EntityIDPointer<Room>>();
			m_objects = new List<EntityIDPointer<TileObject>>();
			m_statistics = new List<DailyStatistics>();
			// Without an initialized DayTime, m_todaysStatistics stays null, so DayTime must be
			// created first or callers must handle null.
			if(DayTime.Instance != null)
				m_todaysStatistics = new DailyStatistics(DayTime.Instance.GetDay());
			FillDressCodeColors();
			m_thresholdOfCertainty = 100;
            m_waitingTimesDoctors = new List<float>();
            m_waitingTimesSpecialists = new List<float>();
		}

		/// <summary>
		/// Builds a new map each call with default colors per staff category, as RGB in the 0–1
		/// range; clinic and on-call doctors share pure blue.
		/// </summary>
		private void FillDressCodeColors()
		{
			m_dressCodes = new FakeMap<DressCodeCategories, GameDBColor>();
			m_dressCodes.Put (DressCodeCategories.DRESS_CODE_DOCTORS_CLINIC, new GameDBColor() { R = 0.0f, G = 0.0f, B = 1.0f});
			m_dressCodes.Put (DressCodeCategories.DRESS_CODE_DOCTORS_ON_CALL, new GameDBColor() { R = 0.0f, G = 0.0f, B = 1.0f});
			m_dressCodes.Put (DressCodeCategories.DRESS_CODE_SURGERY, new GameDBColor() { R = 0.6f, G = 0.43f, B = 0.7f});
			m_dressCodes.Put (DressCodeCategories.DRESS_CODE_NURSES, new GameDBColor() { R = 0.89f, G = 0.25f, B = 0.75f});
			m_dressCodes.Put (DressCodeCategories.DRESS_CODE_TECHNOLOGISTS, new GameDBColor() { R = 0.6f, G = 0.43f, B = 0.84f});
			m_dressCodes.Put (DressCodeCategories.DRESS_CODE_JANITORS, new GameDBColor() { R = 0.0625f, G = 0.7f, B = 0.7f});
		}
	}
}
