/*
 * Runs one special-equipment examination as a state machine. Activate takes over the employee,
 * records the skill and the action time, and picks the first state from three facts: whether the
 * patient is on the bed, whether they are hospitalized, and how they are dressed. ScriptUpdate
 * then runs the handler for the current state on each update. The usual path gets the patient onto
 * the bed, or the doctor into the equipment room. It then undresses the patient, plays the exam
 * animations and redresses them. Next the employee goes to the special equipment, then to the sink
 * if one is listed, then to a phone consultation when needed. The finishing state dresses the
 * patient, awards skill, releases the employee and returns to IDLE; numbers pass between states
 * through SetParam/GetParam, and objects through GetEquipment slots.
 */
using System;
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class ProcedureScriptExaminationSpecialEquipment : ProcedureScript
	{
		/// <summary>
		/// IDLE has no branch in ScriptUpdate, so an update in this state only adds time; IsIdle
		/// reports exactly this state.
		/// </summary>
		public const String STATE_IDLE = "IDLE";

		public const String STATE_EMPLOYEE_ORDERING_PATIENT_SIT = "EMPLOYEE_ORDERING_PATIENT_SIT";
		public const String STATE_PATIENT_GOING_TO_PROCEDURE = "PATIENT_GOING_TO_PROCEDURE";

		public const String STATE_PROCEDURE_PATIENT_DRESS = "PROCEDURE_PATIENT_DRESS";

		public const String STATE_DOCTOR_GOING_TO_ROOM = "DOCTOR_GOING_TO_ROOM";
		public const String STATE_EMPLOYEE_WAITING_FOR_PATIENT = "EMPLOYEE_WAITING_FOR_PATIENT";
		public const String STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT = "EMPLOYEE_STOPPED_WAITING_FOR_PATIENT";
		public const String STATE_EMPLOYEE_GOING_TO_PROCEDURE = "EMPLOYEE_GOING_TO_PROCEDURE";
		public const String STATE_EMPLOYEE_ORDERING_PATIENT_EXAM = "EMPLOYEE_ORDERING_PATIENT";
		public const String STATE_PROCEDURE_DELAYED = "PROCEDURE_DELAYED";
		public const String STATE_PROCEDURE_STARTED = "PROCEDURE_STARTED";
		public const String STATE_PROCEDURE_IDLE = "PROCEDURE_IDLE";
		public const String STATE_PROCEDURE_IDLE_ANIMATION_IN = "PROCEDURE_IDLE_ANIMATION_IN";
		public const String STATE_PROCEDURE_IDLE_ANIMATION = "PROCEDURE_IDLE_ANIMATION";
		public const String STATE_PROCEDURE_CONSULTATION = "PROCEDURE_CONSULTATION";
		public const String STATE_GOING_TO_SINK = "GOING_TO_SINK";
		public const String STATE_USE_SINK = "USE_SINK";
		public const String STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";
		public const String STATE_GOING_TO_SPEC_EQUIPMENT = "GOING_TO_SPEC_EQUIPMENT";
		public const String STATE_USE_SPEC_EQUIPMENT = "USE_SPEC_EQUIPMENT";
		
		// These constants mark indices into given lists and must always match with the indices into those lists as defined in ReserveSpecEquipment() et al
		const int PARAM_PROCEDURE_FINISHED = 0;
		const int PARAM_EMPLOYEE_SKILL = 1;
		/// <summary>
		/// PARAM_PROCEDURE_TIME holds the seconds the looping exam animation runs before the out
		/// animation; it is compared with m_timeInState in UpdateStateProcedureIdleAnimation.
		/// </summary>
		const int PARAM_PROCEDURE_TIME = 2;
		/// <summary>
		/// PARAM_PATIENT_SAID_OUCH starts below 1 and is set to 1 the first time the ouch check
		/// runs, so the check happens at most once.
		/// </summary>
		const int PARAM_PATIENT_SAID_OUCH = 3;
		/// <summary>
		/// These are slots of m_procedureScene.m_equipment, read through GetEquipment. BED and
		/// EQUIPMENT are used directly, while a null SINK or MOBILE_WORKSTATION slot skips or
		/// changes a step; Activate fills MOBILE_WORKSTATION itself.
		/// </summary>
		const int BED = 0;
		const int EQUIPMENT = 1;
		const int SINK = 2;
		const int MOBILE_WORKSTATION = 3;
		
		public ProcedureScriptExaminationSpecialEquipment()
		{
		}
		
		/// <summary>
		/// Adds the frame time to m_timeInState, which every timed state compares against, then
		/// runs the one handler that matches the current state.
		/// </summary>
		public override void ScriptUpdate(float deltaTime)
		{
			m_stateData.m_timeInState += deltaTime;

			// A null state is recovered by logging on the patient, sending the employee the
			// cancel-override message and switching to IDLE; the dispatch below then finds no
			// handler for this update.
			if(m_stateData.m_state == null)
			{
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				patient.LogError("Special equipment scrip has null m_state - fishing script now");

				Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
				if(employeeCharacter != null)
				{
					SendMessage(employeeCharacter,new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
				}
				SwitchState(STATE_IDLE);

			}


			// Some states use handlers with other names: DOCTOR_GOING_TO_ROOM runs
			// UpdateStatePatientGoingToRoom, and PROCEDURE_DELAYED runs SetExaminationOrientation,
			// which also counts down the delay.
			if (m_stateData.m_state == STATE_EMPLOYEE_ORDERING_PATIENT_SIT)
				UpdateStateEmployeeOrderingPatientSit();
			
			else if (m_stateData.m_state == STATE_PATIENT_GOING_TO_PROCEDURE)
				UpdateStatePatientGoingToProcedure();
			
			else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_ROOM)
				UpdateStatePatientGoingToRoom();

			else if (m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_PATIENT)
				UpdateStateEmployeeWaitingForPatient();

			else if (m_stateData.m_state == STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT)
				UpdateStateEmployeeStoppedWaitingForPatient();
			
			else if (m_stateData.m_state == STATE_PROCEDURE_PATIENT_DRESS)
				UpdateStatePatientDress();
			
			else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_PROCEDURE)
				UpdateStateEmployeeGoingToProcedure();
			
			else if (m_stateData.m_state == STATE_EMPLOYEE_ORDERING_PATIENT_EXAM)
				UpdateStateEmployeeOrderingPatientExam();
			
			else if (m_stateData.m_state == STATE_PROCEDURE_STARTED)
				UpdateExamStarted();
			
			else if (m_stateData.m_state == STATE_PROCEDURE_DELAYED)
				SetExaminationOrientation();
			
			else if (m_stateData.m_state == STATE_PROCEDURE_IDLE)
				UpdateStateProcedureIdle();
			
			else if (m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION_IN)
				UpdateStateProcedureIdleAnimationIn();

			else if (m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION)
				UpdateStateProcedureIdleAnimation();
			
			else if (m_stateData.m_state == STATE_PROCEDURE_CONSULTATION)
				UpdateStateConsultation();
			
			else if (m_stateData.m_state == STATE_GOING_TO_SINK)
				UpdateStateGoingToSink();
			
			else if (m_stateData.m_state == STATE_USE_SINK)
				UpdateStateUseSink();

			else if (m_stateData.m_state == STATE_GOING_TO_SPEC_EQUIPMENT)
				UpdateStateGoingToSpecEquipment();

			else if (m_stateData.m_state == STATE_USE_SPEC_EQUIPMENT)
				UpdateStateUseSpecEquipment();

			else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED)
				UpdateStateProcedureFinished();
		}
		
		/// <summary>
		/// Checks run in order. An outpatient who is not on the bed is told to sit; a hospitalized
		/// patient makes the doctor walk to the equipment room or straight to the procedure. A
		/// wrong dress level leads to the dress order. Otherwise the employee walks to the patient,
		/// or starts at once when already in place, with a delay for aggressive patients.
		/// </summary>
		public override void Activate()
		{
			Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			
			// The override message makes the employee follow this script until
			// UpdateStateProcedureFinished sends DOCTOR_FINISHED_PROCEDURE, or until the
			// null-state recovery cancels it.
			SendMessage(employeeCharacter,new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

			WalkComponent patientWalkComponent = patient.GetComponent<WalkComponent>();

			// Discomfort is applied here, once per activation, unless the employee has the
			// comforting perk.
			DiscomfortCheck();

			// BED (props)
			TileObject bed = GetEquipment(BED);

			// ---PARAMS---
			float skillLevel = m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<EmployeeComponent>().GetAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications);
			// Skill is read from the scene's Doctor, while speech, walking and messages go to
			// EmployeeCharacter.
			SetParam(PARAM_EMPLOYEE_SKILL, skillLevel);
			// GetActionTime, with base 20 and this skill, gives the number of seconds the exam
			// animation loops before the out animation.
			SetParam(PARAM_PROCEDURE_TIME, GetActionTime(employeeCharacter, 20, skillLevel));
			
			// sets doctor exam room, return to home room if not in hospital
			if(!patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				// For outpatients the employee's home room becomes the scene room and is marked as
				// owned by this script; with no home room, the scene room is left unchanged.
				Room destRoom = employeeCharacter.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
				
				if(destRoom != null)
				{
					// ownership of the tile stuffs
					m_stateData.m_procedureScene.m_room = destRoom;
					
					destRoom.m_roomPersistentData.m_currentProcedureOwner = this;
				}
			}
			
			// BED CHECK (props)
			if(!patientWalkComponent.IsSittingOn(bed) && !patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				// The sit order is shown first; after 2 seconds
				// UpdateStateEmployeeOrderingPatientSit sends the patient to the BED slot.
				SpeakCharacter(employeeCharacter, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_EXAM_BED");
				
				SwitchState(STATE_EMPLOYEE_ORDERING_PATIENT_SIT);
			}

			else if(patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				// Each character's room is found from their current tile and floor so it can be
				// compared with the scene's equipment room.
				Room doctorRoom = MapScriptInterface.Instance.GetRoomAt(employeeCharacter.GetComponent<WalkComponent>().GetCurrentTile(), employeeCharacter.GetComponent<WalkComponent>().GetFloorIndex());
				Room patientRoom = MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>().GetCurrentTile(), patient.GetComponent<WalkComponent>().GetFloorIndex());
				Room equipmentRoom = m_stateData.m_procedureScene.m_room.GetEntity();

				if(equipmentRoom != null)
				{
					m_stateData.m_procedureScene.m_room = equipmentRoom;

					// ownership of the tile stuffs
					equipmentRoom.m_roomPersistentData.m_currentProcedureOwner = this;
				}

				// The doctor has to move only if either character is outside the equipment room.
				// Example: doctor in room A, patient in equipment room B gives doctorRoom != B, so
				// the walk branch runs; with both in B, the script goes straight to
				// PATIENT_GOING_TO_PROCEDURE.
				if(equipmentRoom != null && ((doctorRoom != equipmentRoom) || (patientRoom != equipmentRoom)))
				{
					// The script looks for the free staff-access mobile workstation closest to the
					// patient's tile inside the equipment room. If one is found, it is stored in
					// the MOBILE_WORKSTATION slot and reserved, and the doctor walks to its use
					// position. Otherwise the doctor walks to a random free staff position in the
					// room.
					TileObject foundMobileWorkstation = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, null, patientWalkComponent.GetCurrentTile(), equipmentRoom, "mobile_workstation", AccessRights.STAFF, false);

					if(foundMobileWorkstation != null)
					{
						m_stateData.m_procedureScene.m_equipment[MOBILE_WORKSTATION] = foundMobileWorkstation;

						employeeCharacter.GetComponent<WalkComponent>().SetDestination(foundMobileWorkstation.GetDefaultUsePosition(), foundMobileWorkstation.GetFloorIndex());
						employeeCharacter.GetComponent<UseComponent>().ReserveObject(foundMobileWorkstation);
					}

					else
					{
						employeeCharacter.GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomFreePosition(equipmentRoom, AccessRights.STAFF), equipmentRoom.GetFloorIndex());
					}

					SwitchState(STATE_DOCTOR_GOING_TO_ROOM);
				}

				else
				{
					SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
				}
			}

			// STRIP CHECK (clothes)
			else if(patient.GetComponent<AnimModelComponent>().m_state.m_dressLevel != m_stateData.GetProcedure().DressLevel)
			{
				SpeakCharacter(employeeCharacter, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3f);

				SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
			}
			
			else
			{
				// Only outpatients on the bed with the right dress level reach this branch,
				// because every hospitalized patient was handled above.
				WalkComponent doctorWalkComponent = employeeCharacter.GetComponent<WalkComponent>();
				BehaviorPatient behaviorPatient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
				Vector2i targetPosition = behaviorPatient.GetFacingInteractionPosition();
				
				// If the employee already stands on the facing position, the walk is skipped and
				// the exam starts now, with the same aggressive-patient delay as in
				// UpdateStateEmployeeOrderingPatientExam.
				if (doctorWalkComponent.GetCurrentTile() != targetPosition)
				{			
					SilenceCharacter(employeeCharacter);
					ChooseDoctorsPosition();
					SwitchState(STATE_EMPLOYEE_GOING_TO_PROCEDURE);
				}
				else
				{
					PerkComponent patientPerk = patient.GetComponent<PerkComponent>();
					
					if(patientPerk.m_perkSet.HasPerk("PERK_AGGRESSIVE"))
					{
						SpeakCharacter(patient, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE");
						SwitchState(STATE_PROCEDURE_DELAYED);
					}
					else 
					{
						SwitchState(STATE_PROCEDURE_STARTED);
					}
				}
			}
		}

		/// <summary>
		/// Waits until the doctor stops walking. Without a workstation it then plays a looping wait
		/// pose; with one, it uses the workstation until interrupted while waiting on the patient's
		/// stretcher.
		/// </summary>
		void UpdateStatePatientGoingToRoom()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();

			WalkComponent doctorWalkComponent = doctor.GetComponent<WalkComponent>();

			if(!doctorWalkComponent.IsBusy())
			{
				Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

				if(GetEquipment(MOBILE_WORKSTATION) == null)
				{
					employee.GetComponent<AnimModelComponent>().PlayAnimation("stand_wait", true);
				}
				else
				{
					employee.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
				}

				SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);
			}
		}

		/// <summary>
		/// Leaves the wait once the patient's StretcherComponent is idle. A workstation in use is
		/// interrupted so the next state can wait for that use to wind down.
		/// </summary>
		void UpdateStateEmployeeWaitingForPatient()
		{
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			if(patient.GetComponent<StretcherComponent>().IsIdle())
			{
				Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

				if(GetEquipment(MOBILE_WORKSTATION) != null)
				{
					employee.GetComponent<UseComponent>().Interrupt(); 
				}

				SwitchState(STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT);
			}
		}

		/// <summary>
		/// With a workstation, this waits for the employee's animation to go idle after the
		/// interrupt; without one, it waits for the UseComponent to be free. Either way it
		/// continues to PATIENT_GOING_TO_PROCEDURE.
		/// </summary>
		void UpdateStateEmployeeStoppedWaitingForPatient()
		{
			if(GetEquipment(MOBILE_WORKSTATION) != null)
			{
				if(m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<AnimModelComponent>().IsIdle())
				{
					SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
				}
			}

			else if(!m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<UseComponent>().IsBusy())
			{
				SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
			}
		}

		/// <summary>
		/// The patient is sent to sit on the BED slot only once more than 2 seconds have been spent
		/// here, after the sit order was spoken.
		/// </summary>
		void UpdateStateEmployeeOrderingPatientSit()
		{
			if(m_stateData.m_timeInState > 2)
			{
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				
				WalkComponent patientWalkComponent = patient.GetComponent<WalkComponent>();
				patientWalkComponent.GoSit(GetEquipment(BED), MovementType.WALKING);
				
				SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
			}
		}
		
		/// <summary>
		/// When the patient stops walking, the dress level is checked again. A mismatch leads to
		/// the dress state; otherwise the doctor is sent to the exam position.
		/// </summary>
		void UpdateStatePatientGoingToProcedure()
		{
			Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			WalkComponent patientWalkComponent = patient.GetComponent<WalkComponent>();
			
			if (!patientWalkComponent.IsBusy())
			{	
				SilenceCharacter(employeeCharacter);
				if (patient.GetComponent<AnimModelComponent>().m_state.m_dressLevel != m_stateData.GetProcedure().DressLevel)
				{
					SpeakCharacter(employeeCharacter, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3f);
					
					SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
				}
				else
				{
					ChooseDoctorsPosition();
					
					SwitchState(STATE_EMPLOYEE_GOING_TO_PROCEDURE);
				}
			}
		}
		
		/// <summary>
		/// Serves both dressing steps, told apart by PARAM_PROCEDURE_FINISHED. Before the exam
		/// (below 1), the patient takes the procedure's DressLevel and the doctor walks to the
		/// right lying position or the facing position. After the exam (set to 1 in
		/// UpdateStateProcedureIdle), the patient takes DressLevelAfter and the employee heads for
		/// the special equipment.
		/// </summary>
		void UpdateStatePatientDress()
		{
			if (m_stateData.m_timeInState > 3.0f)
			{
				Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

				SilenceCharacter(patient);

				if(GetParam(PARAM_PROCEDURE_FINISHED) < 1.0f)
				{
					WalkComponent doctorWalkComponent = employeeCharacter.GetComponent<WalkComponent>();
					WalkComponent patientWalkComponent = patient.GetComponent<WalkComponent>();
					BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();
					
					patient.GetComponent<AnimModelComponent>().SetClothingLevel(patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(m_stateData.GetProcedure().DressLevel, false));

					if(patient.GetComponent<HospitalizationComponent>().IsHospitalized())
					{
						doctorWalkComponent.SetDestination(behaviorPatient.GetLyingInteractionPosition(LyingInteractionPositions.RIGHT), patientWalkComponent.GetFloorIndex());
					}
					else
					{
						doctorWalkComponent.SetDestination(behaviorPatient.GetFacingInteractionPosition(), patientWalkComponent.GetFloorIndex());
					}
					SwitchState(STATE_EMPLOYEE_GOING_TO_PROCEDURE);
				}
				else
				{
					patient.GetComponent<AnimModelComponent>().SetClothingLevel(patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(m_stateData.GetProcedure().DressLevelAfter, false));
					ReserveSpecEquipment();
				}			
			}
		}
		
		/// <summary>
		/// When the walk ends, the employee faces the patient (from the right side when the patient
		/// is lying) and shows the examination's icon bubble. The ordering state that follows waits
		/// 1 second before starting.
		/// </summary>
		void UpdateStateEmployeeGoingToProcedure()
		{
			Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			WalkComponent employeeWalkComponent = employeeCharacter.GetComponent<WalkComponent>();

			if(!employeeWalkComponent.IsBusy())
			{
				AnimModelComponent modelComponent =employeeCharacter.GetComponent<AnimModelComponent>();

				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();
			
				modelComponent.PlayAnimation("stand_idle", true);
				SilenceCharacter(employeeCharacter);
				SpeakCharacter(employeeCharacter, "DIALOGUE_STAFF_ORDER_PATIENT", m_stateData.m_examination.Entry.IconIndex);

				if(patient.GetComponent<HospitalizationComponent>().IsHospitalized())
				{
					modelComponent.SetDirection(behaviorPatient.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));
				}
				else
				{
					modelComponent.SetDirection(behaviorPatient.GetFacingInteractionOrientation());
				}

				SwitchState(STATE_EMPLOYEE_ORDERING_PATIENT_EXAM);
			}
		}
		
		/// <summary>
		/// Aggressive patients delay the start: they speak an angry line, and PROCEDURE_DELAYED
		/// holds the exam for 5 seconds before returning to PROCEDURE_STARTED.
		/// </summary>
		void UpdateStateEmployeeOrderingPatientExam()
		{
			if (m_stateData.m_timeInState > 1f)
			{
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				PerkComponent patientPerkComponent = patient.GetComponent<PerkComponent>();

				if(patientPerkComponent.m_perkSet.HasPerk("PERK_AGGRESSIVE"))
				{
					SpeakCharacter(patient, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE");
					SwitchState(STATE_PROCEDURE_DELAYED);
				}
				else 
				{
					SwitchState(STATE_PROCEDURE_STARTED);
				}
			}
		}
		
		/// <summary>
		/// Runs for a single update. An employee with the people-person perk reveals all of the
		/// patient's hidden perks, and reveals their own perk if it is still hidden. Then the exam
		/// animation starts. With an in animation the flow is in, looping idle, out. Without one,
		/// the out animation plays at once and the timed loop, including the ouch check, is
		/// skipped.
		/// </summary>
		void UpdateExamStarted()
		{	
			Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			AnimModelComponent doctorAnimModelComponent = employeeCharacter.GetComponent<AnimModelComponent>();
			BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();

			PerkComponent employeePerk = employeeCharacter.GetComponent<PerkComponent>();
			PerkComponent patientPerk = patient.GetComponent<PerkComponent>();
			
			if(employeePerk.m_perkSet.HasPerk("PERK_PEOPLE_PERSON") && patientPerk.m_perkSet.GetHiddenPerkCount() > 0)
			{
				if(employeePerk.m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON"))
				{
					employeePerk.RevealPerk("PERK_PEOPLE_PERSON", true);
				}
				
				patientPerk.RevealAllPerks(behaviorPatient.IsBookmarked());
			}
			
			AnimationSetup animationSetup = CheckAnimationSetup();
			
			if(animationSetup.AnimationNameIn != null)
			{
				doctorAnimModelComponent.PlayAnimation(animationSetup.AnimationNameIn, false);
				SwitchState(STATE_PROCEDURE_IDLE_ANIMATION_IN);
			}
			else
			{
				doctorAnimModelComponent.PlayAnimation(animationSetup.AnimationNameOut, false);
				SwitchState(STATE_PROCEDURE_IDLE);
			}
		}
		
		/// <summary>
		/// Waits for the out animation to end, then sets PARAM_PROCEDURE_FINISHED to 1 before
		/// deciding between redressing and the equipment.
		/// </summary>
		void UpdateStateProcedureIdle()
		{
			Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			
			if(employeeCharacter.GetComponent<AnimModelComponent>().IsIdle())
			{
				SetParam(PARAM_PROCEDURE_FINISHED, 1f);		
				SilenceCharacter(employeeCharacter);

				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				
				// The check compares against NONE rather than against the procedure's DressLevel.
				// Any other dress level sends the flow through the dress state again, which then
				// takes the post-exam branch.
				if(patient.GetComponent<AnimModelComponent>().m_state.m_dressLevel != DressLevel.NONE)
				{
					SpeakCharacter(employeeCharacter, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3f);
					SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
				}

				else
				{
					ReserveSpecEquipment();
				}
			}
		}
		
		/// <summary>
		/// Waits for the in animation to end, then loops the setup's idle animation.
		/// CheckAnimationSetup is called again here, so it returns the same setup as long as the
		/// patient's hospitalization and the procedure are unchanged.
		/// </summary>
		void UpdateStateProcedureIdleAnimationIn()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();

			AnimModelComponent doctorAnimModelComponent  = doctor.GetComponent<AnimModelComponent>();
			
			if(doctorAnimModelComponent.IsIdle())
			{		
				AnimationSetup animationSetup = CheckAnimationSetup();
				
				doctorAnimModelComponent.PlayAnimation(animationSetup.AnimationNameIdle, true);
				SwitchState(STATE_PROCEDURE_IDLE_ANIMATION);
			}
		}

		void UpdateStateProcedureIdleAnimation()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			// Once more than 1 second has passed, the ouch check runs a single time; the line
			// plays only when the examination's discomfort is above Low.
			if(m_stateData.m_timeInState > 1f && GetParam(PARAM_PATIENT_SAID_OUCH) < 1f)
			{
				SetParam(PARAM_PATIENT_SAID_OUCH, 1f);

				if(m_stateData.m_examination.Entry.DiscomfortLevel > SymptomHazard.Low)
				{
					patient.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_OUCH");
				}
			}

			// Example: with PARAM_PROCEDURE_TIME at 12, the loop runs until more than 12 seconds
			// have passed in this state. Then the out animation plays and PROCEDURE_IDLE waits for
			// it to end.
			if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME))
			{
				AnimModelComponent doctorAnimModelComponent  = doctor.GetComponent<AnimModelComponent>();
				
				AnimationSetup animationSetup = CheckAnimationSetup();
				
				doctorAnimModelComponent.PlayAnimation(animationSetup.AnimationNameOut, false);
				
				SwitchState(STATE_PROCEDURE_IDLE);
			}
		}
		
		/// <summary>
		/// Runs on every update of PROCEDURE_DELAYED. It keeps the doctor facing the patient in the
		/// looping stand_idle pose, and ProcedureDelayed ends the wait.
		/// </summary>
		void SetExaminationOrientation()
		{
			Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			AnimModelComponent doctorAnimModelComponent  = employeeCharacter.GetComponent<AnimModelComponent>();
			BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();

			if(patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				doctorAnimModelComponent.SetDirection(behaviorPatient.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));
			}
			else
			{
				doctorAnimModelComponent.SetDirection(behaviorPatient.GetFacingInteractionOrientation());
			}

			doctorAnimModelComponent.PlayAnimation("stand_idle", true);
			
			ProcedureDelayed();
		}
		
		void ProcedureDelayed()
		{
			// After more than 5 seconds, the patient's angry speech is silenced and the exam
			// starts.
			if(m_stateData.m_timeInState > 5)
			{
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

				SilenceCharacter(patient);
				SwitchState(STATE_PROCEDURE_STARTED);
			}
		}

		/// <summary>
		/// When the walk to the reserved equipment ends, a single use starts, and
		/// UpdateStateUseSpecEquipment waits for it.
		/// </summary>
		void UpdateStateGoingToSpecEquipment()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

			if(!employee.GetComponent<WalkComponent>().IsBusy())
			{
				employee.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				SwitchState(STATE_USE_SPEC_EQUIPMENT);
			}
		}

		/// <summary>
		/// After the single use, CheckSink goes to the sink when the SINK slot is filled, or
		/// straight to CheckEndStep.
		/// </summary>
		void UpdateStateUseSpecEquipment()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

			if(!employee.GetComponent<UseComponent>().IsBusy())
			{
				CheckSink();
			}
		}
		
		/// <summary>
		/// When the walk to the reserved sink ends, a single use starts, and UpdateStateUseSink
		/// waits for it.
		/// </summary>
		void UpdateStateGoingToSink()
		{
			Entity employeeCharater = m_stateData.m_procedureScene.EmployeeCharacter;
			
			if(!employeeCharater.GetComponent<WalkComponent>().IsBusy())
			{
				employeeCharater.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				
				SwitchState(STATE_USE_SINK);
			}
		}
		
		void UpdateStateUseSink()
		{
			Entity employeeCharater = m_stateData.m_procedureScene.EmployeeCharacter;
			
			if(!employeeCharater.GetComponent<UseComponent>().IsBusy())
			{
				CheckEndStep();
			}
		}
		
		/// <summary>
		/// Waits for the phone animation started in CheckEndStep to end, then returns to a looping
		/// idle pose before finishing.
		/// </summary>
		void UpdateStateConsultation()
		{
			Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			AnimModelComponent animModelComponent = employeeCharacter.GetComponent<AnimModelComponent>();

			if(animModelComponent.IsIdle())
			{
				employeeCharacter.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle",true);
				
				SwitchState(STATE_PROCEDURE_FINISHED);
			}
		}
		
		/// <summary>
		/// Ends the exam. The patient is dressed fully through GetTreatedSymptomDressLevel. The
		/// employee gains the tweakable number of skill points for the procedure's qualifications
		/// and is told the procedure is done. The patient's boredom is reduced by 10 and the script
		/// goes to IDLE.
		/// </summary>
		void UpdateStateProcedureFinished()
		{
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			patient.GetComponent<AnimModelComponent>().SetClothingLevel(patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(DressLevel.FULL, false));
			
			Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			
			// update employee skill for the used procedure
			employeeCharacter.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications, Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EXAMINATION_EQUIPMENT_SKILL_POINTS").Value);
			
			SendMessage(employeeCharacter,new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
			
			// The scene has no employee from here on; the message above was sent through the local
			// reference taken before this line.
			m_stateData.m_procedureScene.EmployeeCharacter = null;

			patient.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10f));

			SwitchState(STATE_IDLE);
		}
		
		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}

		/// <summary>
		/// Reserves the EQUIPMENT slot for the employee and walks them to its default use position
		/// on its floor, with the same pattern that ReserveSink uses for the SINK slot.
		/// </summary>
		void ReserveSpecEquipment()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

			employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(EQUIPMENT));
			employee.GetComponent<WalkComponent>().SetDestination(GetEquipment(EQUIPMENT).GetDefaultUsePosition(), GetEquipment(EQUIPMENT).GetFloorIndex());
			SwitchState(STATE_GOING_TO_SPEC_EQUIPMENT);
		}

		void ReserveSink()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			
			employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(SINK));
			employee.GetComponent<WalkComponent>().SetDestination(GetEquipment(SINK).GetDefaultUsePosition(), GetEquipment(SINK).GetFloorIndex());
			SwitchState(STATE_GOING_TO_SINK);
		}

		/// <summary>
		/// Hospitalized patients are approached at the right lying position and others at the
		/// facing position; the destination floor is the patient's floor in both cases.
		/// </summary>
		void ChooseDoctorsPosition()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			WalkComponent doctorWalkComponent = doctor.GetComponent<WalkComponent>();
			BehaviorPatient behaviorPatient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();

			if(patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				doctorWalkComponent.SetDestination(behaviorPatient.GetLyingInteractionPosition(LyingInteractionPositions.RIGHT), patient.GetComponent<WalkComponent>().GetFloorIndex());
			}
			else
			{
				doctorWalkComponent.SetDestination(behaviorPatient.GetFacingInteractionPosition(), patient.GetComponent<WalkComponent>().GetFloorIndex());
			}
		}
		
		/// <summary>
		/// Lying is chosen when a lying setup exists and the patient is hospitalized, or when there
		/// is no sitting setup. Example: both setups present and an outpatient gives sitting; no
		/// sitting setup gives lying whatever the hospitalization.
		/// </summary>
		AnimationSetup CheckAnimationSetup()
		{
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			if(((m_stateData.GetProcedure().AnimationSetupLying != null)&&(patient.GetComponent<HospitalizationComponent>().IsHospitalized()))||(m_stateData.GetProcedure().AnimationSetupSitting == null))
			{
				return m_stateData.GetProcedure().AnimationSetupLying;
			}
			return m_stateData.GetProcedure().AnimationSetupSitting;
		}
		
		void CheckSink()
		{
			if(GetEquipment(SINK) != null)
			{
				ReserveSink();
			}
			
			else
			{
				CheckEndStep();
			}
		}
		
		/// <summary>
		/// Only an employee with BehaviorDoctor whose next diagnostic approach is AMBIGUOUS goes
		/// through the phone consultation; everyone else goes straight to PROCEDURE_FINISHED.
		/// </summary>
		void CheckEndStep()
		{
			Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
			
			if(employeeCharacter.GetComponent<BehaviorDoctor>() != null && employeeCharacter.GetComponent<BehaviorDoctor>().m_state.m_nextDiagnosticApproach == DiagnosticApproach.AMBIGUOUS)
			{
				SpeakCharacter(employeeCharacter, "DIALOGUE_STAFF_QUESTION", "BUBBLE_QUESTION", 3f);
				employeeCharacter.GetComponent<AnimModelComponent>().PlayAnimation("stand_consult_on_phone", false);
				
				SwitchState(STATE_PROCEDURE_CONSULTATION);
			}
			
			else
			{
				SwitchState(STATE_PROCEDURE_FINISHED);
			}
		}

		/// <summary>
		/// The comforting perk spares the patient the discomfort modifier for the active
		/// examination. If that perk is still hidden, it is revealed, with MainCharacterBookmarked
		/// passed as the flag.
		/// </summary>
		void DiscomfortCheck()
		{
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			
			if(employee.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_COMFORTING"))
			{
				if(employee.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_COMFORTING"))
				{
					employee.GetComponent<PerkComponent>().RevealPerk("PERK_COMFORTING", MainCharacterBookmarked());
				}
			}
			
			else
			{
				patient.GetComponent<MoodComponent>().AddDiscomfortModifier(patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_activeExamination.Entry);
			}
		}

		/// <summary>
		/// Returns true when the employee's doctor or lab-specialist behavior, whichever is
		/// present, is bookmarked, and false when neither is.
		/// </summary>
		bool MainCharacterBookmarked()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

			if(employee.GetComponent<BehaviorDoctor>() != null)
			{
				if(employee.GetComponent<BehaviorDoctor>().m_state.m_bookmarked)
				{
					return true;
				}
			}
			
			if(employee.GetComponent<BehaviorLabSpecialist>() != null)
			{
				if(employee.GetComponent<BehaviorLabSpecialist>().m_state.m_bookmarked)
				{
					return true;
				}
			}

			return false;
		}
	}
}
