using GLib;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Solrelix
{
    /// <summary>
    /// XML-serializable state record for a doctor's behavior: the current state and timers, patient
    /// pointers, the bookmark, lunch and control flags, diagnosis counts, statistics for today, the
    /// last shift and all time, and a list of recent patient scores.
    /// </summary>
    [XmlRoot]
    public class BehaviorDoctorPrototypeData
    {
        public DoctorState m_doctorState;
        public float m_timeInState;
        public float m_timeCounter;
        public int m_reportsToFileCount;
        public EntityIDPointer<Entity> m_currentPatient;
        public EntityIDPointer<Entity> m_lastProcedurePatient;
        public bool m_bookmarked;
        public bool m_isBrowsing;
        public bool m_hadLunch;
        public int m_correctlyDiagnosedPatients;
        public int m_misdiagnosedPatients;
        public DiagnosticApproach m_nextDiagnosticApproach;
        public bool m_controlled;
        public DoctorsStatistics m_todaysStatistics;
        public DoctorsStatistics m_lastShiftStatistics;
        public DoctorsStatistics m_allTimeStatisics;
        public List<EntityIDPointer<Entity>> m_previousShiftPatients;
        public List<int> m_patientScores;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild this record.
        /// </summary>
        public BehaviorDoctorPrototypeData() {}

        /// <summary>
        /// The score list is rebuilt when it is null, empty or shorter than the
        /// TWEAKABLE_DOCTOR_SCORE_PATIENT_COUNT value, and every slot is filled with -1. A list
        /// that is long enough is kept, including one longer than the setting. Example: with a
        /// setting of 5 and three stored scores, those scores are replaced by five -1 entries.
        /// </summary>
        public void CreatePatientScores()
        {
            int numPatients = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_DOCTOR_SCORE_PATIENT_COUNT").Value;

            if (m_patientScores == null || m_patientScores.Count == 0 || m_patientScores.Count < numPatients)
            {
                m_patientScores = new List<int>(numPatients);
                for(int i = 0; i < numPatients; ++i)
                {
                    m_patientScores.Add(-1);
                }
            }

        }
    }
}
