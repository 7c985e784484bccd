/*
 * Runs a visitor's bedside visit as a per-frame state machine. Activate walks the scene's main
 * character to the right side of its patient's bed and picks a random number of extra exchanges.
 * ScriptUpdate then dispatches on the current state string. Visitor and patient take turns showing
 * random speech bubbles, each turn lasting a database-tuned time, until the counter runs out. The
 * last turn puts the patient back in bed, marks the visit, applies mood modifiers that depend on
 * whether the visitor bought a gift, and leaves the script idle.
 */
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class DLCProcedureRoomVisit : ProcedureScript
    {
		public const string STATE_IDLE                          = "IDLE";
		public const string STATE_VISITOR_GOING_TO_PATIENT      = "VISITOR_GOING_TO_PATIENT";
		public const string STATE_VISITOR_ARRIVED               = "VISITOR_ARRIVED";
		public const string STATE_VISITOR_TALKING               = "VISITOR_TALKING";
		public const string STATE_PATIENT_TALKING               = "PATIENT_TALKING";

		/// <summary>
		/// Bubble ids drawn at random for both speakers; the exclamation entry appears twice among
		/// the 22 entries, so it is picked with probability 2/22 and every other entry with 1/22.
		/// </summary>
		public static List<string> sm_speechBubbles = new List<string>
		{
			"BUBBLE_EXCLAMATION",
            "BUBBLE_EXCLAMATION",
            "BUBBLE_HAPPY",
            "BUBBLE_HOME",
            "BUBBLE_GAME",
            "BUBBLE_QUESTION",
            "BUBBLE_BORED",
            "BUBBLE_THRILED",
            "BUBBLE_SAD",
            "BUBBLE_THUMB_UP",
            "BUBBLE_SWEATING",
            "BUBBLE_UNHAPPY",
            "BUBBLE_NEUTRAL",
            "BUBBLE_FREETIME",
            "BUBBLE_RUN",
            "BUBBLE_APPLE",
            "BUBBLE_SYRINGE",
            "BUBBLE_PILLS",
            "BUBBLE_BANANA",
            "BUBBLE_GIFT",
            "BUBBLE_MEAL",
            "BUBBLE_DRINK"
        };

		/// <summary>
		/// Parameter slot holding the count of remaining extra visitor/patient exchanges; it is set
		/// in Activate and decremented in UpdateStatePatientTalking.
		/// </summary>
		private const int PARAM_CYCLES = 1;

		public DLCProcedureRoomVisit() { }

		public override void ScriptUpdate(float deltaTime)
		{
			// The talk states compare this accumulated time against tweakable durations, so it
			// must advance before the dispatch below. IDLE and any unlisted state do nothing
			// further.
			m_stateData.m_timeInState += deltaTime;

			if (m_stateData.m_state == STATE_VISITOR_GOING_TO_PATIENT)
			{
				UpdateStateVisitorGoingToPatient();
			}
			else if (m_stateData.m_state == STATE_VISITOR_ARRIVED)
			{
				UpdateStateVisitorArrived();
			}
			else if (m_stateData.m_state == STATE_VISITOR_TALKING)
			{
				UpdateStateVisitorTalking();
			}
			else if (m_stateData.m_state == STATE_PATIENT_TALKING)
			{
				UpdateStatePatientTalking();
			}
		}

		public override void Activate()
		{
			Entity visitor = m_stateData.m_procedureScene.MainCharacter;
			Entity patient = visitor.GetComponent<BehaviorVisitor>().m_state.m_patient.GetEntity();

			// Clears the owner of the visitor's chair before the visitor walks off to the bed.
			visitor.GetComponent<BehaviorVisitor>().m_state.m_patientChair.GetEntity().m_state.m_owner = (Entity)null;

			visitor.GetComponent<WalkComponent>().SetDestination(patient.GetComponent<BehaviorPatient>().GetLyingInteractionPosition(LyingInteractionPositions.RIGHT),
                                                                 patient.GetComponent<WalkComponent>().GetFloorIndex(), 
                                                                 MovementType.WALKING);

			// UnityEngine.Random.Range with int bounds excludes the upper bound, so this stores 1
			// to 4. The counter is checked before it is decremented, which gives N+1 exchanges:
			// with 1, the first exchange ends with 1 > 0 and sets 0, and the second ends as the
			// last, so there are 2 to 5 exchanges.
			SetParam(PARAM_CYCLES, UnityEngine.Random.Range(1, 5));

			SwitchState(STATE_VISITOR_GOING_TO_PATIENT);
		}

		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}

		private void UpdateStateVisitorGoingToPatient()
		{
			Entity visitor = m_stateData.m_procedureScene.MainCharacter;

			// Waits until the walk has ended, then turns the visitor to the orientation that
			// matches the right-side position used in Activate.
			if (!visitor.GetComponent<WalkComponent>().IsBusy())
			{
				Entity patient = visitor.GetComponent<BehaviorVisitor>().m_state.m_patient.GetEntity();

				visitor.GetComponent<AnimModelComponent>().SetDirection(patient.GetComponent<BehaviorPatient>().GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));

				SwitchState(STATE_VISITOR_ARRIVED);
			}
		}

		private void UpdateStateVisitorArrived()
		{
			Entity visitor = m_stateData.m_procedureScene.MainCharacter;

			SpeechComponent speechComponent = visitor.GetComponent<SpeechComponent>();

			// These are two separate random draws, one for SetBubble and one for SpeakCharacter,
			// so they can pick different bubbles.
			speechComponent.SetBubble(sm_speechBubbles[UnityEngine.Random.Range(0, sm_speechBubbles.Count)], -1);
			SpeakCharacter(visitor, "DIALOGUE_STAFF_STATEMENT", sm_speechBubbles[UnityEngine.Random.Range(0, sm_speechBubbles.Count)], -1);

            // VISITOR_ARRIVED lasts a single update; it only starts a turn and is also the
            // re-entry point for each further exchange.
            SwitchState(STATE_VISITOR_TALKING);
		}

		private void UpdateStateVisitorTalking()
		{
			// Read from the database on every frame; the visitor's turn ends once the time spent
			// in this state exceeds it.
			if (m_stateData.m_timeInState > Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_VISITOR_TALK_TIME").Value)
			{
				Entity visitor = m_stateData.m_procedureScene.MainCharacter;
				visitor.GetComponent<SpeechComponent>().HideBubble();

				Entity patient = visitor.GetComponent<BehaviorVisitor>().m_state.m_patient.GetEntity();
				SpeakCharacter(patient, "DIALOGUE_PATIENT_STATEMENT", sm_speechBubbles[UnityEngine.Random.Range(0, sm_speechBubbles.Count)], -1);

                SwitchState(STATE_PATIENT_TALKING);
			}
		}

		private void UpdateStatePatientTalking()
		{
			if (m_stateData.m_timeInState > Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_PATIENT_TALK_TIME").Value)
			{
				Entity visitor = m_stateData.m_procedureScene.MainCharacter;
				Entity patient = visitor.GetComponent<BehaviorVisitor>().m_state.m_patient.GetEntity();
				patient.GetComponent<SpeechComponent>().HideBubble();
				// A count of 0 or less ends the visit; otherwise the loop goes back to the
				// visitor's turn.
				bool isLastCycle = GetParam(PARAM_CYCLES) <= 0;

				if (!isLastCycle)
				{
					SwitchState(STATE_VISITOR_ARRIVED);

					SetParam(PARAM_CYCLES, GetParam(PARAM_CYCLES) - 1);
				}
				else {
					// Final step: the patient returns to the InBed hospitalization state and
					// receives exactly one of the two gift modifiers in addition to the visit
					// modifier.
					patient.GetComponent<HospitalizationComponent>().SwitchState(HospitalizationState.InBed);

					patient.GetComponent<MoodComponent>().AddSatisfactionModifier("DLC_HAD_VISITOR");
					patient.GetComponent<BehaviorPatient>().m_state.m_hadVisitor = true;

					if (visitor.GetComponent<BehaviorVisitor>().m_state.m_giftBought)
					{
						patient.GetComponent<MoodComponent>().AddSatisfactionModifier("DLC_GOT_GIFT");
					}
					else
					{
						patient.GetComponent<MoodComponent>().AddSatisfactionModifier("DLC_DID_NOT_GET_GIFT");
					}

					SwitchState(STATE_IDLE);
				}
			}
        }
    }
}
