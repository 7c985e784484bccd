/*
 * Objective that passes while one patient's worst current symptom hazard is below High.
 * IsCompleted reads the medical condition on every call, so the result can switch back if the
 * condition worsens. Progress is 100 or 0 from the same test, and the text appends the patient's
 * full name, or nothing when the patient is gone.
 */
namespace Solrelix
{
    using GLib;

    public class ObjectiveStabilizePatient : GlobalScriptObjective
    {
        public EntityIDPointer<Entity> m_patient;

        public ObjectiveStabilizePatient()
        {
        }

        public ObjectiveStabilizePatient(Entity patient)
        {
            m_patient = patient;
        }

        /// <summary>
        /// Stable means the worst current hazard is below SymptomHazard.High. Unlike
        /// GetText, this reports a despawned patient as not stable.
        /// </summary>
        public override bool IsCompleted()
        {
            if (m_patient.GetEntity() == null)
            {
                return false;
            }
            MedicalCondition med = m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_medicalCondition;
            // Relies on the ordering of SymptomHazard values: any hazard at or above High fails
            // the test.
            return (med.GetWorstCurrentHazard() < SymptomHazard.High);
        }

        public override int GetProgressPercent()
        {
            return IsCompleted() ? 100 : 0;
        }

        public override string GetText()
        {
            return StringTable.GetInstance().GetLocalizedText("OBJECTIVE_STABILIZE_PATIENT") + " " + ((m_patient.GetEntity() == null) ? string.Empty : m_patient.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName());
        }
    }
}
