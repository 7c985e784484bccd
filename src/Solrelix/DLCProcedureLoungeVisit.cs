/*
 * Runs a lounge visit as a state machine. Activate walks the patient to the visitor's patient
 * chair, stores a random cycle count and starts the walking state. ScriptUpdate adds frame time to
 * m_timeInState and calls the handler for the current state. Once the patient arrives, visitor and
 * patient take turns showing a random speech bubble, each for as long as a database tweakable
 * allows. When the cycles run out, the patient walks back to bed, gets mood modifiers and the
 * script goes idle.
 */
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{
	/// <summary>
	/// Visiting patient family and friends.
	/// </summary>
	public class DLCProcedureLoungeVisit : ProcedureScript
	{
		// states
		public const string STATE_IDLE = "IDLE";
		/// <summary>
		/// STATE_IDLE has no case in ScriptUpdate, so once the visit ends each update only adds to
		/// the time counter.
		/// </summary>
		public const string STATE_PATIENT_GOING_TO_VISITOR = "PATIENT_GOING_TO_VISITOR";
		public const string STATE_PATIENT_ARRIVED = "PATIENT_ARRIVED";
		public const string STATE_VISITOR_TALKING = "VISITOR_TALKING";
		public const string STATE_PATIENT_TALKING = "PATIENT_TALKING";

		// params
		private const int PARAM_CYCLES = 1;

		// data
		public static List<string> sm_speechBubbles = new List<string> {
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
			"BUBBLE_DRINK",
		};

		//----------------------------------------
		// UPDATE()
		//----------------------------------------
		public override void ScriptUpdate(float deltaTime)
		{
			// count seconds in this state
			m_stateData.m_timeInState += deltaTime;

			// state machine for the visit
			switch (m_stateData.m_state)
			{
				// go to visitor
				case STATE_PATIENT_GOING_TO_VISITOR:
				{
					// The patient counts as arrived as soon as its walk component stops being
					// busy.
					UpdateStatePatientGoingToVisitor();
					break;
				}
				
				// patient arrived and stands next to visitor
				case STATE_PATIENT_ARRIVED:
				{
					// Lasts one update: it starts the visitor's bubble and moves straight on to
					// the visitor-talking state.
					UpdateStatePatientArrived();
					break;
				}
				
				// visitor talking
				case STATE_VISITOR_TALKING:
				{
					UpdateStateVisitorTalking();
					break;
				}
				
				// patient talking
				case STATE_PATIENT_TALKING:
				{
					UpdateStatePatientTalking();
					break;
				}
			}
			
		} // ScriptUpdate()

		
		//----------------------------------------
		// Activate()
		//----------------------------------------
		public override void Activate()
		{
			GLib.Entity visitor = m_stateData.m_procedureScene.MainCharacter;
			// The patient comes from the visitor's behavior state, not from the procedure scene.
			GLib.Entity patient = visitor.GetComponent<BehaviorVisitor>().m_state.m_patient.GetEntity();

			// Clears the owner of the visitor's patient chair before the patient is sent to sit on
			// it.
			visitor.GetComponent<BehaviorVisitor>().m_state.m_patientChair.GetEntity().m_state.m_owner = (GLib.Entity)null;

			// Random.Range(1, 5) on ints sets PARAM_CYCLES to 1 to 4.
			patient.GetComponent<WalkComponent>().GoSit(
				visitor.GetComponent<BehaviorVisitor>().m_state.m_patientChair.GetEntity(),
				MovementType.WALKING);

			// params
			SetParam(PARAM_CYCLES, Random.Range(1, 5));

			// reset state machine
			SwitchState(STATE_PATIENT_GOING_TO_VISITOR);
		} // Activate()
		
		//----------------------------------------
		// IsIdle()
		//----------------------------------------
		public override bool IsIdle()
		{
			// Only STATE_IDLE counts as idle, so the script is busy from Activate until
			// UpdateStatePatientTalking ends the visit.
			return m_stateData.m_state == STATE_IDLE;
		} // IsIdle()

		//----------------------------------------
		// State machine methods
		//----------------------------------------	
		private void UpdateStatePatientGoingToVisitor()
		{
			GLib.Entity visitor = m_stateData.m_procedureScene.MainCharacter;
			GLib.Entity patient = visitor.GetComponent<BehaviorVisitor>().m_state.m_patient.GetEntity();

			if (!patient.GetComponent<WalkComponent>().IsBusy())
			{
				SwitchState(STATE_PATIENT_ARRIVED);
			}
		} // UpdateStatePatientGoingToVisitor()

		private void UpdateStatePatientArrived()
		{
			GLib.Entity visitor = m_stateData.m_procedureScene.MainCharacter;

			// Random.Range(0, Count) on ints picks any index from 0 to Count-1. BUBBLE_EXCLAMATION
			// is listed twice, so it is twice as likely as any other bubble.
			SpeakCharacter(visitor, "DIALOGUE_STAFF_STATEMENT", sm_speechBubbles[Random.Range(0, sm_speechBubbles.Count)], -1.0f);

			SwitchState(STATE_VISITOR_TALKING);
		} // UpdateStatePatientArrived()

		private void UpdateStateVisitorTalking()
		{
			// The threshold is read from the database on every update, and the check is strictly
			// greater than.
			if (m_stateData.m_timeInState > Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_VISITOR_TALK_TIME").Value)
			{
				GLib.Entity visitor = m_stateData.m_procedureScene.MainCharacter;
				// The visitor's bubble is hidden before the patient answers, so only one bubble is
				// shown at a time.
				visitor.GetComponent<SpeechComponent>().HideBubble();

				GLib.Entity patient = visitor.GetComponent<BehaviorVisitor>().m_state.m_patient.GetEntity();
				SpeakCharacter(patient, "DIALOGUE_PATIENT_STATEMENT", sm_speechBubbles[Random.Range(0, sm_speechBubbles.Count)], -1.0f);

				SwitchState(STATE_PATIENT_TALKING);
			}
		} // UpdateStateVisitorTalking()

		private void UpdateStatePatientTalking()
		{
			if (m_stateData.m_timeInState > Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_PATIENT_TALK_TIME").Value)
			{
				GLib.Entity visitor = m_stateData.m_procedureScene.MainCharacter;

				GLib.Entity patient = visitor.GetComponent<BehaviorVisitor>().m_state.m_patient.GetEntity();
				patient.GetComponent<SpeechComponent>().HideBubble();

				// Each pass with cycles above zero goes back for another exchange and lowers the
				// count by one. Starting at 1, there are two exchanges. Starting at 4, there are
				// five.
				if (GetParam(PARAM_CYCLES) > 0)
				{
					SwitchState(STATE_PATIENT_ARRIVED);
				
					SetParam(PARAM_CYCLES, GetParam(PARAM_CYCLES) - 1);
				}
				else
				{
					// The patient is sent to the bed stored in its hospitalization state, and that
					// state is set to GoingToBed.
					patient.GetComponent<WalkComponent>().GoSit(
						patient.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity(),
						MovementType.WALKING);

					patient.GetComponent<HospitalizationComponent>().SwitchState(HospitalizationState.GoingToBed);
				
					// Patient had visitor and is happy about it.
					patient.GetComponent<MoodComponent>().AddSatisfactionModifier("DLC_HAD_VISITOR");
					// Marks the patient as having had a visitor. A gift modifier is added
					// depending on whether the visitor bought a gift.
					patient.GetComponent<BehaviorPatient>().m_state.m_hadVisitor = true;

					// If visitor brought a gift
					if (visitor.GetComponent<BehaviorVisitor>().m_state.m_giftBought)
						patient.GetComponent<MoodComponent>().AddSatisfactionModifier("DLC_GOT_GIFT");
					else
						patient.GetComponent<MoodComponent>().AddSatisfactionModifier("DLC_DID_NOT_GET_GIFT");

					// Idle ends the visit. IsIdle now returns true.
					SwitchState(STATE_IDLE);
				}
			}
		} // UpdateStatePatientTalking()

	} // class DLCProcedureLoungeVisit
} // namespace Solrelix
