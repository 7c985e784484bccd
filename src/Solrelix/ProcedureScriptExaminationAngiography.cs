/*
 * Runs an angiography examination as a state machine that ScriptUpdate advances. The patient
 * reaches the bed, and the employee uses the MEDICINE object and then attends the patient from the
 * right side. The employee then works the control panel through two timed phases while the viewer
 * is lit and the machine plays its start and end animations. Each handler waits for a walk, a use,
 * an animation or a timer before switching, so the states follow a fixed order from Activate to
 * PROCEDURE_FINISHED. That final state awards skill points, sends TECHNOLOGIST_FINISHED_PROCEDURE
 * and goes IDLE.
 */
using GLib;


namespace Solrelix
{
	public class ProcedureScriptExaminationAngiography : ProcedureScript
	{
		/// <summary>
		/// ScriptUpdate matches these state names by string; IDLE has no handler, so an idle script
		/// does nothing.
		/// </summary>
		public const string STATE_IDLE = "IDLE";
		public const string STATE_EMPLOYEE_WAITING_FOR_PATIENT = "EMPLOYEE_WAITING_FOR_PATIENT";
		public const string STATE_EMPLOYEE_WAITING_FOR_HOSPITALIZED_PATIENT = "EMPLOYEE_WAITING_FOR_HOSPITALIZED_PATIENT";
		public const string STATE_EMPLOYEE_GOING_TO_CABINET = "EMPLOYEE_GOING_TO_CABINET";
		public const string STATE_EMPLOYEE_USING_CABINET = "EMPLOYEE_USING_CABINET";
		public const string STATE_EMPLOYEE_GOING_TO_PATIENT = "EMPLOYEE_GOING_TO_PATIENT";
		public const string STATE_EMPLOYEE_GIVE_CONTRAST = "EMPLOYEE_GIVE_CONTRAST";
		public const string STATE_EMPLOYEE_TURN_TO_VIEWER = "EMPLOYEE_TURN_TO_VIEWER";
		public const string STATE_EMPLOYEE_TURN_TO_VIEWER_AGAIN = "EMPLOYEE_TURN_TO_VIEWER_AGAIN";
		public const string STATE_PROCEDURE_ONLINE = "PROCEDURE_ONLINE";
		public const string STATE_PROCEDURE_DELAYED = "PROCEDURE_DELAYED";
		public const string STATE_PROCEDURE_START = "PROCEDURE_START";
		public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";
		public const string STATE_ANIMATION_FINISHED = "ANIMATION_FINISHED";

		/// <summary>
		/// Parameter slots: the lab skill, written only for lab specialists, and the length of each
		/// timed control-panel phase.
		/// </summary>
		private const int PARAM_EMPLOYEE_SKILL = 0;
		private const int PARAM_PROCEDURE_TIME = 1;
		
		/// <summary>
		/// Indexes into the procedure scene's equipment. MEDICINE is the object used before the
		/// patient is attended, and CONTROL_PANEL is used three times.
		/// </summary>
		private const int BED = 0;
		private const int BED_LEGS = 1;
		private const int CONTROL_PANEL = 2;
		private const int VIEWER = 3;
		private const int MACHINE = 4;
		private const int MEDICINE = 5;

		/// <summary>
		/// Accumulates time before dispatching, so the two timed states can compare it against
		/// PARAM_PROCEDURE_TIME. At most one handler runs per call.
		/// </summary>
		public override void ScriptUpdate(float deltaTime)
		{
			m_stateData.m_timeInState += deltaTime;
			
			if (m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_PATIENT)
			{
				UpdateStateEmployeeWaitingForPatient();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_HOSPITALIZED_PATIENT)
			{
				UpdateStateEmployeeWaitingForHospitalizedPatient();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_CABINET)
			{
				UpdateStateEmployeeGoingToCabinet();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_USING_CABINET)
			{
				UpdateStateEmployeeUsingCabinet();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_PATIENT)
			{
				UpdateStateEmployeeGoingToPatient();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_GIVE_CONTRAST)
			{
				UpdateStateEmployeeGiveContrast();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_TURN_TO_VIEWER)
			{
				UpdateStateEmployeeTurnToViewer();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_TURN_TO_VIEWER_AGAIN)
			{
				UpdateStateEmployeeTurnToViewerAgain();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_ONLINE)
			{
				UpdateStateProcedureOnline();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_START)
			{
				UpdateStateProcedureStart();
			}
			else if (m_stateData.m_state == STATE_ANIMATION_FINISHED)
			{
				UpdateStateAnimationFinished();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED)
			{
				UpdateStateProcedureFinished();
			}
		}

		public override void Activate() 
		{
			Entity character = m_stateData.m_procedureScene.EmployeeCharacter;
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			SendMessage(character, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			// Runs first, so the comfort check and any discomfort apply as soon as the procedure
			// starts.
			DiscomfortCheck();

			// The skill defaults to 1.0 for employees without BehaviorLabSpecialist. In that case
			// the skill parameter is not written, and only the action time below uses the default.
			float skill = 1.0f;
			if (character.GetComponent<BehaviorLabSpecialist>() != null)
			{
				skill = m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>()
					.GetSkillLevel(m_stateData.GetProcedure().RequiredStatLabQualificationRef.Entry);
				SetParam(PARAM_EMPLOYEE_SKILL, skill);
			}

			
			// The employee's home room becomes the scene room, with this script as its current
			// procedure owner. Without a home room, the scene room is left as it was.
			Room room = character.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
			if (room != null)
			{
				m_stateData.m_procedureScene.m_room = room;
				room.m_roomPersistentData.m_currentProcedureOwner = this;
			}
			
			// GetActionTime, with a base of 20 and the skill, gives the duration that each of the
			// two timed panel phases waits.
			SetParam(PARAM_PROCEDURE_TIME, GetActionTime(character, 20, skill));

			// A walking patient is sent to sit on BED. A hospitalized patient first waits for its
			// stretcher to go idle, then passes through the same wait on the patient's walk.
			if (!patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				WalkComponent patientWalkComponent = patient.GetComponent<WalkComponent>();
				patientWalkComponent.GoSit(GetEquipment(BED), MovementType.WALKING);
				SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);
			}
			else
			{
				SwitchState(STATE_EMPLOYEE_WAITING_FOR_HOSPITALIZED_PATIENT);					
			}
		}

		private void UpdateStateEmployeeWaitingForHospitalizedPatient()
		{
			if (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle())
			{
				SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);					
			}
		}
		
		private void UpdateStateEmployeeWaitingForPatient()
		{
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent patientWalkComponent = patient.GetComponent<WalkComponent>();
			// Waits only on the patient's walk. MEDICINE is reserved before the employee sets off,
			// and is used on arrival in the next state.
			if (!patientWalkComponent.IsBusy())
			{
				// Now that patient is sitting, reserve cabinet, go to cabinet
				Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
				employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(MEDICINE));

				employee.GetComponent<WalkComponent>().SetDestination(GetEquipment(MEDICINE).GetDefaultUsePosition(), 
					GetEquipment(MEDICINE).GetFloorIndex(), MovementType.WALKING);
				SwitchState(STATE_EMPLOYEE_GOING_TO_CABINET);
			}
		}

		private void UpdateStateEmployeeGoingToCabinet()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			WalkComponent walk = employee.GetComponent<WalkComponent>();
			if (!walk.IsBusy())
			{
				// Use cabinet, which will give a contrast agent item
				employee.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);

				SwitchState(STATE_EMPLOYEE_USING_CABINET);
			}
		}
		
		private void UpdateStateEmployeeUsingCabinet()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			UseComponent useComponent = employee.GetComponent<UseComponent>();
			// Once the single use ends, the employee walks to the patient's right-side lying
			// interaction position on the patient's floor.
			if (!useComponent.IsBusy())
			{
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				WalkComponent walk = employee.GetComponent<WalkComponent>();
				walk.SetDestination(patient.GetComponent<BehaviorPatient>().GetLyingInteractionPosition(LyingInteractionPositions.RIGHT), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
				SwitchState(STATE_EMPLOYEE_GOING_TO_PATIENT);
			}
		}

		private void UpdateStateEmployeeGoingToPatient()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			WalkComponent walk = employee.GetComponent<WalkComponent>();
			// On arrival, the employee faces the right-side lying orientation, perk modifiers are
			// applied, and the examination animations are queued in, idle, out order.
			if (!walk.IsBusy())
			{
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				AnimModelComponent animModelComponent = employee.GetComponent<AnimModelComponent>();

				BehaviorPatient patientBehavior = patient.GetComponent<BehaviorPatient>();
				
				animModelComponent.SetDirection(patientBehavior.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));
				CheckPerkModifiers(patient, employee);
				
				employee.GetComponent<AnimModelComponent>().QueueAnimation("stand_examination_in", false, true);
				employee.GetComponent<AnimModelComponent>().QueueAnimation("stand_examination_idle", false, false);
				employee.GetComponent<AnimModelComponent>().QueueAnimation("stand_examination_out", false, false);
				
				SwitchState(STATE_EMPLOYEE_GIVE_CONTRAST);
			}
		}

		private void UpdateStateEmployeeGiveContrast()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			// After the queued examination animations end, the control panel is reserved and
			// walked to, and the procedure starts on arrival.
			if (employee.GetComponent<AnimModelComponent>().IsIdle())
			{
				employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(CONTROL_PANEL));

				WalkComponent walk = employee.GetComponent<WalkComponent>();
				walk.SetDestination(GetEquipment(CONTROL_PANEL).GetDefaultUsePosition(), GetEquipment(CONTROL_PANEL).GetFloorIndex(), MovementType.WALKING);
				SwitchState(STATE_PROCEDURE_START);
			}
		}
		
		private void UpdateStateProcedureStart()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			WalkComponent walk = employee.GetComponent<WalkComponent>();
			
			if (!walk.IsBusy())
			{
				// The panel use lasts until interrupted, so the next timed state ends it. The
				// viewer is set to frame 1 here and back to frame 0 in
				// UpdateStateAnimationFinished.
				employee.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
				
				// Turn on viewer
				Entity viewer = GetEquipment(VIEWER);
				viewer.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
				
				// Trigger animation
				Entity machine = GetEquipment(MACHINE);
				machine.GetComponent<AnimModelComponent>().PlayAnimation("move_start", false);
				
				SwitchState(STATE_EMPLOYEE_TURN_TO_VIEWER);
			}
		}
		
		private void UpdateStateEmployeeTurnToViewer()
		{
			// First timed phase: after PARAM_PROCEDURE_TIME in this state, the panel use stops and
			// the employee faces the viewer's use orientation to play stand_look.
			if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME))
			{
				Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
				employee.GetComponent<UseComponent>().Interrupt();
				
				AnimModelComponent animModelComponent = employee.GetComponent<AnimModelComponent>();
				animModelComponent.SetDirection(GetEquipment(VIEWER).GetUseOrientation());
				animModelComponent.PlayAnimation("stand_look", false);
				
				SwitchState(STATE_PROCEDURE_ONLINE);
			}
		}
		
		private void UpdateStateProcedureOnline()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			AnimModelComponent animModelComponent = employee.GetComponent<AnimModelComponent>();
			
			// Once the look animation ends, the panel is reserved and used again for the second
			// timed phase.
			if (animModelComponent.IsIdle())
			{
				employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(CONTROL_PANEL));
				employee.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);

				SwitchState(STATE_EMPLOYEE_TURN_TO_VIEWER_AGAIN);
			}
		}

		private void UpdateStateEmployeeTurnToViewerAgain()
		{
			// The second timed phase has the same length as the first and ends with another look
			// at the viewer.
			if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME))
			{
				Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
				employee.GetComponent<UseComponent>().Interrupt();

				AnimModelComponent animModelComponent = employee.GetComponent<AnimModelComponent>();
				animModelComponent.SetDirection(GetEquipment(VIEWER).GetUseOrientation());
				animModelComponent.PlayAnimation("stand_look", false);
				
				SwitchState(STATE_ANIMATION_FINISHED);
			}
		}
		
		private void UpdateStateAnimationFinished()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			AnimModelComponent animModelComponent = employee.GetComponent<AnimModelComponent>();
			
			// A third, untimed panel use runs while the machine plays move_end.
			// UpdateStateProcedureFinished interrupts it once the machine animation has ended.
			if (animModelComponent.IsIdle())
			{
				employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(CONTROL_PANEL));
				employee.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);

				// Turn off viewer
				Entity viewer = GetEquipment(VIEWER);
				viewer.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				
				// Trigger animation
				Entity machine = GetEquipment(MACHINE);
				machine.GetComponent<AnimModelComponent>().PlayAnimation("move_end", false);
				
				SwitchState(STATE_PROCEDURE_FINISHED);
			}
		}

		private void UpdateStateProcedureFinished()
		{
			Entity machine = GetEquipment(MACHINE);
			AnimModelComponent animModelComponent = machine.GetComponent<AnimModelComponent>();
			// The machine's own animation going idle marks the end. The employee's panel use is
			// interrupted before points are awarded and the finish message is sent.
			if (animModelComponent.IsIdle())
			{
				Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
				employee.GetComponent<UseComponent>().Interrupt();
				
				// Points go to the procedure's required lab qualification where it applies, in the
				// amount set by the radiology tweakable.
				employee.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(
					new DatabaseEntryRef<GameDBSkill>[] {m_stateData.GetProcedure().RequiredStatLabQualificationRef}, 
					Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EXAMINATION_RADIOLOGY_SKILL_POINTS").Value);
				SendMessage(employee, new Message(Messages.TECHNOLOGIST_FINISHED_PROCEDURE));
				SwitchState(STATE_IDLE);
			}
		}

		/// <summary>
		/// An employee with the comforting perk spares the patient the discomfort modifier. A
		/// hidden comforting perk is also revealed, with the second argument true only for a
		/// bookmarked lab specialist.
		/// </summary>
		private void DiscomfortCheck()
		{
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			Entity character = m_stateData.m_procedureScene.EmployeeCharacter;

			if (character.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_COMFORTING"))
			{
				if (character.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_COMFORTING"))
				{
					character.GetComponent<PerkComponent>().RevealPerk("PERK_COMFORTING", character.GetComponent<BehaviorLabSpecialist>() != null && character.GetComponent<BehaviorLabSpecialist>().m_state.m_bookmarked);
				}
			} 
			else
			{
				// The modifier is keyed to the patient's active examination in its procedure
				// queue.
				patient.GetComponent<MoodComponent>().AddDiscomfortModifier(patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_activeExamination.Entry);
			}
		}
		
		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
