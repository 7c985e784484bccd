/*
 * Spawns a batch of patients for the chosen event variation and stays ACTIVE until its single cure
 * objective is complete. Activate creates PatientCount patients on the ground floor with random
 * conditions from the variation and staggers their visit times. It then adds an
 * ObjectiveCurePatients over m_characters. ScriptUpdate polls ObjectivesComplete and switches to
 * IDLE, which lets the manager remove the script.
 */
namespace Solrelix
{
    using GLib;
    using UnityEngine;

    public class EventScriptTest : GlobalScript
    {
        public const string STATE_ACTIVE = "ACTIVE";
        public const string STATE_IDLE = "IDLE";

        public EventScriptTest()
        {
        }

        public override void Activate()
        {
            Floor groundFloor = Hospital.Instance.GetGroundFloor();

            for (int i = 0; i < m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].PatientCount; i++)
            {
                Vector2i pos = MapScriptInterface.Instance.GetRandomSpawnPosition();
                Entity character = SolrelixEntityFactory.CreateCharacterPatient(
                    groundFloor,
                    pos,
                    m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].MedicalConditions[UnityEngine.Random.Range(0, m_stateData.m_event.Entry.m_variations[m_stateData.m_variationIndex].MedicalConditions.Length)].Entry,
                    PatientMobility.MOBILE, null);
                // Visit times are spaced by (i + 0, 1 or 2) * 0.016 hours; for example, i = 1 with
                // a random 2 gives 3 * 0.016 = 0.048 hours after now.
                character.GetComponent<BehaviorPatient>().m_state.m_fVisitTime = DayTime.Instance.GetDayTimeHours() + (i + Random.Range(0, 3)) * 0.016f;
                groundFloor.AddCharacter(character);
                m_stateData.m_characters.Add(character);
            }

            // Check if patients are cured
            m_stateData.m_objectives.Add(new ObjectiveCurePatients(m_stateData.m_characters));

            SwitchState(STATE_ACTIVE);
        }

        public override void ScriptUpdate(float deltaTime)
        {
            if (m_stateData.m_state == STATE_ACTIVE)
            {
                // There is no time limit or failure check here; the script ends only on
                // completion.
                if (ObjectivesComplete())
                {
                    Debug.Log("EventScriptTest complete!");
                    SwitchState(STATE_IDLE);
                }
            }
        }

        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }
    }
}
