/*
 * Objective over a list of patients that is complete when no patient still present is untreated,
 * with progress as the share of correctly treated patients.
 */
namespace Solrelix
{
    using System.Collections.Generic;
    using GLib;

    public class ObjectiveCurePatients : GlobalScriptObjective
    {
        public List<EntityIDPointer<Entity>> m_patients;

        public ObjectiveCurePatients()
        {
        }

        public ObjectiveCurePatients(List<EntityIDPointer<Entity>> patients)
        {
            // Keeps the caller's list itself, so patients added to it later are included; the
            // event scripts pass their m_characters.
            m_patients = patients;
        }

        public override bool IsCompleted()
        {
            // Patients whose entity is gone are skipped, so an empty list, or one whose patients
            // are all gone, counts as complete.
            foreach (EntityIDPointer<Entity> patient in m_patients)
            {
                if (patient.GetEntity() != null 
                    && !patient.GetEntity().GetComponent<BehaviorPatient>().HasBeenCorrectlyTreated())
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetProgressPercent()
        {
            // An empty list reports 0 here, even though IsCompleted returns true for it.
            if (m_patients.Count == 0)
            {
                return 0;
            }

            int numCorrect = 0;
            foreach (EntityIDPointer<Entity> patient in m_patients)
            {
                if (patient.GetEntity() != null
                    && patient.GetEntity().GetComponent<BehaviorPatient>().HasBeenCorrectlyTreated())
                {
                    ++numCorrect;
                }
            }

            // Gone patients stay in the denominator but never count as correct. 4 patients with 1
            // treated and 1 gone give 100 * 1 / 4 = 25, and 2 of 3 give 66 by integer division.
            return 100 * numCorrect / m_patients.Count;
        }
        public override string GetText()
        {
            return StringTable.GetInstance().GetLocalizedText("OBJECTIVE_CURE_PATIENTS");
        }
    }
}
