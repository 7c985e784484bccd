/*
 * Keeps an archived patient's hospital history as a list of visits, each a day number paired with
 * a medical condition. The persistent data class owns that list. The component either builds a new
 * record seeded with a first visit, or adopts a record passed in with a parent entity.
 * GetPersistentData returns the same object it holds, so changes made later through
 * AddHospitalVisit appear in what is saved.
 */
using System.Collections.Generic;

namespace Solrelix
{
    public class HospitalVisit
    {
        public int m_day;
        public GameDBPointer<GameDBMedicalCondition> m_medicalCondition;
    }

    public class ArchivedPatientComponentPersistentData
    {
        public List<HospitalVisit> m_hospitalVisits;

        public ArchivedPatientComponentPersistentData()
        {
            m_hospitalVisits = new List<HospitalVisit>();
        }

        public ArchivedPatientComponentPersistentData(GameDBMedicalCondition medicalCondition, int day)
        {
            m_hospitalVisits = new List<HospitalVisit>();
            AddHospitalVisit(medicalCondition, day);
        }

        public void AddHospitalVisit(GameDBMedicalCondition medicalCondition, int day)
        {
            // Visits are appended in call order with no check for duplicates, so the same day and
            // condition can be recorded twice.
            m_hospitalVisits.Add(new HospitalVisit { m_medicalCondition = medicalCondition, m_day = day });
        }
    }

    public class ArchivedPatientComponent : GLib.Component
    {
        ArchivedPatientComponentPersistentData m_state;

        public ArchivedPatientComponent(GameDBMedicalCondition medicalCondition, int day)
        {
            m_state = new ArchivedPatientComponentPersistentData(medicalCondition, day);
        }

        public ArchivedPatientComponent(GLib.Entity parent, ArchivedPatientComponentPersistentData archivedPatientComponentPersistentData)
            : base(parent)
        {
            m_state = archivedPatientComponentPersistentData;
        }

        public override void Update(float deltaTime)
        {
        }

        public override object GetPersistentData()
        {
            return m_state;
        }
    }
}
