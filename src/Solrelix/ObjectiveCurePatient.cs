/*
 * Objective for one patient: complete once that patient has been correctly treated, or once the
 * patient entity no longer exists. Progress is all or nothing. The text appends the patient's full
 * name, or nothing after the space when the patient is gone.
 */
namespace Solrelix
{
    using GLib;

    public class ObjectiveCurePatient : GlobalScriptObjective
    {
        public EntityIDPointer<Entity> m_patient;

        public ObjectiveCurePatient()
        {
        }

        public ObjectiveCurePatient(Entity patient)
        {
            m_patient = patient;
        }

        public override bool IsCompleted()
        {
            return (m_patient.GetEntity() == null) ? true : m_patient.GetEntity().GetComponent<BehaviorPatient>().HasBeenCorrectlyTreated();
        }

        public override int GetProgressPercent()
        {
            return IsCompleted() ? 100 : 0;
        }

        public override string GetText()
        {
            return StringTable.GetInstance().GetLocalizedText("OBJECTIVE_CURE_PATIENT") + " " + ((m_patient.GetEntity() == null) ? string.Empty : m_patient.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName());
        }
    }
}
