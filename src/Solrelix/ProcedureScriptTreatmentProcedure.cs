/*
 * Runs one treatment procedure between an employee and a patient as a string-keyed state machine
 * that ScriptUpdate advances once per tick. Activate chooses the opening path from the employee's
 * behavior components and from whether the patient is hospitalized, already seated, or in the
 * procedure room. Each opening path in Activate leads to ReserveCabinet, which sends the employee
 * to the EQUIPMENT object. The cabinet-use and patient-dress states run twice, once before and
 * once after the treatment. PARAM_PROCEDURE_FINISHED, which AfterProcedureStep sets to 1, tells
 * those states which pass they are on. Timed waits read m_stateData.m_timeInState, and the run
 * ends in STATE_IDLE after skill points are granted and a finished message is sent.
 */
using GLib;
using Solrelix;
using UnityEngine;

namespace Solrelix
{
	public class ProcedureScriptTreatmentProcedure : ProcedureScript
	{
		#region Constants

		/// <summary>
		/// ScriptUpdate matches state names by string equality. STATE_IDLE, STATE_DELAY and
		/// STATE_STARTED have no branch there, so no per-tick work happens while the script is in
		/// them.
		/// </summary>
		public const string STATE_DELAY = "DELAY";
		public const string STATE_IDLE = "IDLE";
		public const string STATE_STARTED = "STARTED";
		public const string STATE_EMPLOYEE_ORDERING_PATIENT_SIT = "EMPLOYEE_ORDERING_PATIENT_SIT";
		public const string STATE_PATIENT_GOING_TO_PROCEDURE = "PATIENT_GOING_TO_PROCEDURE";
		public const string STATE_PROCEDURE_PATIENT_DRESS = "PROCEDURE_PATIENT_DRESS";
		public const string STATE_EMPLOYEE_ORDERING_PATIENT = "EMPLOYEE_ORDERING_PATIENT";
		public const string STATE_EMPLOYEE_GOING_TO_PROCEDURE = "EMPLOYEE_GOING_TO_PROCEDURE";
		public const string STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT = "EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT";
		public const string STATE_EMPLOYEE_GOING_TO_CABINET = "EMPLOYEE_GOING_TO_CABINET";
		public const string STATE_EMPLOYEE_USING_CABINET = "EMPLOYEE_USING_CABINET";
		public const string STATE_EMPLOYEE_WAITING_FOR_PATIENT = "EMPLOYEE_WAITING_FOR_PATIENT";
		public const string STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT = "EMPLOYEE_STOPPED_WAITING_FOR_PATIENT";
		public const string STATE_PROCEDURE_DELAYED = "PROCEDURE_DELAYED";
		public const string STATE_PROCEDURE_STARTED = "PROCEDURE_STARTED";
		public const string STATE_PROCEDURE_IDLE = "PROCEDURE_IDLE";
		public const string STATE_PROCEDURE_IDLE_ANIMATION_IN = "PROCEDURE_IDLE_ANIMATION_IN";
		public const string STATE_PROCEDURE_IDLE_ANIMATION = "PROCEDURE_IDLE_ANIMATION";
		public const string STATE_GOING_TO_MOBILE_WAIT = "GOING_TO_MOBILE_WAIT";
		public const string STATE_USE_MOBILE_WAIT = "USE_MOBILE_WAIT";
		public const string STATE_USE_MOBILE_WAIT_STOP = "USE_MOBILE_WAIT_STOP";
		public const string STATE_GOING_TO_SINK = "GOING_TO_SINK";
		public const string STATE_USE_SINK = "USE_SINK";
		public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";

		/// <summary>
		/// These are slots passed to GetParam and SetParam. The flag slots (finished, equipment
		/// returned, said ouch) count as set at 1f and are tested with "&lt; 1f", so a slot that
		/// has never been written reads as unset only if GetParam returns below 1 for it.
		/// </summary>
		private const int PARAM_PROCEDURE_FINISHED = 0;
		private const int PARAM_EMPLOYEE_SKILL = 1;
		private const int PARAM_PROCEDURE_TIME = 2;
		private const int PARAM_EQUIPMENT_RETURNED = 3;
		private const int PARAM_PATIENT_SAID_OUCH = 4;
		private const int PARAM_FREETIME_IN_PROCEDURE = 5;

		/// <summary>
		/// These are slot indexes passed to GetEquipment. Activate also writes m_equipment[4]
		/// directly, which is the MOBILE_WORKSTATION index, so a workstation found there is what
		/// later GetEquipment(MOBILE_WORKSTATION) checks see.
		/// </summary>
		private const int BED = 0;
		private const int EQUIPMENT = 1;
		private const int SINK = 2;
		private const int MOBILE_WORKSTATION_WAITING = 3;
		private const int MOBILE_WORKSTATION = 4;

		#endregion


		public ProcedureScriptTreatmentProcedure() : base()
		{
		}

		public override void ScriptUpdate(float deltaTime)
		{
			// The state timers (2 s, 3 s, 1 s, 5 s, procedure time, treatment duration) all
			// compare against this value, which grows by deltaTime on every tick.
			m_stateData.m_timeInState += deltaTime;

			// This check runs before dispatch so that no handler dereferences a missing employee.
			// It does not fire after a normal finish, because UpdateStateProcedureFinished nulls a
			// doctor only after switching to STATE_IDLE.
			if(m_stateData.m_procedureScene.EmployeeCharacter == null && m_stateData.m_state != STATE_IDLE)
			{
				m_stateData.m_procedureScene.m_patient.GetEntity().LogError("Cleared a broken employee in ProcedureScriptTreatmentProcedure");
				SwitchState(STATE_IDLE);
			}

			// Only one handler runs per tick. A handler that switches state leaves the next
			// state's work for the following tick.
			if(m_stateData.m_state == STATE_PROCEDURE_STARTED)
			{
				UpdateExamStarted();
			}
			else if(m_stateData.m_state == STATE_EMPLOYEE_ORDERING_PATIENT_SIT)
			{
				UpdateStateEmployeeOrderingPatientSit();
			}
			else if(m_stateData.m_state == STATE_PROCEDURE_DELAYED)
			{
				SetTreatmentOrientation();
			}
			else if(m_stateData.m_state == STATE_PATIENT_GOING_TO_PROCEDURE)
			{
				UpdateStatePatientGoingToProcedure();
			}
			else if(m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT)
			{
				UpdateStateEmployeeGoingToEquipmentToWait();
			}
			else if(m_stateData.m_state == STATE_PROCEDURE_PATIENT_DRESS)
			{
				UpdateStatePatientDress();
			}
			else if(m_stateData.m_state == STATE_EMPLOYEE_ORDERING_PATIENT)
			{
				UpdateStateEmployeeOrderingPatient();
			}
			else if(m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_CABINET)
			{
				UpdateStateEmployeeGoingToCabinet();
			}
			else if(m_stateData.m_state == STATE_EMPLOYEE_USING_CABINET)
			{
				UpdateStateEmployeeUsingCabinet();
			}
			else if(m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_PATIENT)
			{
				UpdateStateEmployeeWaitingForPatient();
			}
			else if(m_stateData.m_state == STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT)
			{
				UpdateStateEmployeeStoppedWaitingForPatient();
			}
			else if(m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_PROCEDURE)
			{
				UpdateStateEmployeeGoingToProcedure();
			}
			else if(m_stateData.m_state == STATE_PROCEDURE_IDLE)
			{
				UpdateStateProcedureIdle();
			}
			else if(m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION_IN)
			{
				UpdateStateProcedureIdleAnimationIn();
			}
			else if(m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION)
			{
				UpdateStateProcedureIdleAnimation();
			}
			else if(m_stateData.m_state == STATE_GOING_TO_MOBILE_WAIT)
			{
				UpdateStateGoingToMobileWait();
			}
			else if(m_stateData.m_state == STATE_USE_MOBILE_WAIT)
			{
				UpdateStateUseMobileWait();
			}
			else if(m_stateData.m_state == STATE_USE_MOBILE_WAIT_STOP)
			{
				UpdateStateMobileWaitStop();
			}
			else if(m_stateData.m_state == STATE_GOING_TO_SINK)
			{
				UpdateStateGoingToSink();
			}
			else if(m_stateData.m_state == STATE_USE_SINK)
			{
				UpdateStateUseSink();
			}
			else if(m_stateData.m_state == STATE_PROCEDURE_FINISHED)
			{
				UpdateStateProcedureFinished();
			}
		}

		public override void Activate()
		{
			// A mismatch between the bed's room and the employee's workplace room only produces a
			// warning. An employee whose workplace is an on-call room is exempt from it. Execution
			// continues either way.
			Room equipmentRoom = MapScriptInterface.Instance.GetRoomAt(GetEquipment(BED).m_state.m_position, GetEquipment(BED).GetFloorIndex());
			Room employeeRoom = MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().m_state.m_workPlacePosition, m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().m_state.m_workPlaceFloorIndex);
			if (equipmentRoom != employeeRoom && employeeRoom.m_roomPersistentData.m_roomType != Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"))
			{
				Debug.LogWarning("Wrong room, wrong object!");
			}

			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			// A doctor in any state other than Idle, FinishedProcedure or GoingToWorkPlace is
			// logged as an error, but the procedure still starts.
			if(employee.GetComponent<BehaviorDoctor>() != null && employee.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.Idle && employee.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.FinishedProcedure && employee.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.GoingToWorkPlace)
			{
				employee.LogError("Doctor is in a wrong state: "+employee.GetComponent<BehaviorDoctor>().m_state.m_doctorState);
			}

			// Do not cancel procedure if ordered doctor was called elsewhere
			SendMessage(employee, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

			// Discomfort is applied once, here at activation, not per tick.
			DiscomfortCheck();

			// The skill level stays 1f when the employee has neither behavior component. If both
			// components are present, the lab-specialist skill overwrites the doctor skill,
			// because it is assigned second.
			float skillLevel = 1f;
			if(employee.GetComponent<BehaviorDoctor>() != null)
			{
				skillLevel = m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().GetAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications);
				SetParam(PARAM_EMPLOYEE_SKILL, skillLevel);
			}
			if(employee.GetComponent<BehaviorLabSpecialist>() != null)
			{
				skillLevel = m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().GetSkillLevel(m_stateData.GetProcedure().RequiredStatLabQualificationRef.Entry);
				SetParam(PARAM_EMPLOYEE_SKILL, skillLevel);
			}
			// The value stored here is the number of seconds UpdateStateProcedureIdleAnimation
			// waits in the looping idle animation before it plays the out animation.
			SetParam(PARAM_PROCEDURE_TIME, GetActionTime(employee, 20, skillLevel));

			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent walk = patient.GetComponent<WalkComponent>();
			TileObject mainEquipment = GetEquipment(BED);
			// A lab specialist always seats a non-hospitalized patient on the BED, even when the
			// patient is already sitting there. For a hospitalized patient it waits for the
			// stretcher instead of ordering anything.
			if(employee.GetComponent<BehaviorLabSpecialist>() != null)
			{
				if(!patient.GetComponent<HospitalizationComponent>().IsHospitalized())
				{
					walk.GoSit(GetEquipment(BED), MovementType.WALKING);
					SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
				}
				else
				{
					SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);
				}
			}
			else if(mainEquipment != null && !walk.IsSittingOn(mainEquipment) && !patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				// This branch applies only when a BED exists and the patient is neither on it nor
				// hospitalized. The employee first speaks the order, and
				// UpdateStateEmployeeOrderingPatientSit moves the patient after 2 seconds.
				SpeakCharacter(employee, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_EXAM_BED", -1f);
				SwitchState(STATE_EMPLOYEE_ORDERING_PATIENT_SIT);
			}
			else if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				// A hospitalized patient is visited where they lie. If the employee is not yet in
				// the procedure room, they wait at equipment until the patient arrives. If they
				// are already in the room, they go straight to the cabinet.
				Room employeeRoom2 = MapScriptInterface.Instance.GetRoomAt(employee.GetComponent<WalkComponent>().GetCurrentTile(), employee.GetComponent<WalkComponent>().GetFloorIndex());
				Room procedureRoom = m_stateData.m_procedureScene.m_room.GetEntity();
				if (employeeRoom2 != procedureRoom)
				{
					// The search for a free mobile workstation starts from the patient's tile and
					// is limited to the procedure room. When none is found, the employee waits at
					// the EQUIPMENT object instead.
					TileObject mobile_wait = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, this, walk.GetCurrentTile(), procedureRoom, "mobile_workstation", AccessRights.STAFF, false, null, false);
					if (mobile_wait != null)
					{
						m_stateData.m_procedureScene.m_equipment[4] = mobile_wait;
						employee.GetComponent<WalkComponent>().SetDestination(mobile_wait.GetDefaultUsePosition(), mobile_wait.GetFloorIndex(), MovementType.WALKING);
						employee.GetComponent<UseComponent>().ReserveObject(mobile_wait);
					}
					else
					{
						employee.GetComponent<WalkComponent>().SetDestination(GetEquipment(EQUIPMENT).GetDefaultUsePosition(), GetEquipment(EQUIPMENT).GetFloorIndex(), MovementType.WALKING);
						employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(EQUIPMENT));
					}
					SwitchState(STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT);
				}
				else
				{
					ReserveCabinet();
				}
			}
			else
			{
				// This is the case of a non-hospitalized patient already seated on the BED, or of
				// a missing BED. With no patient movement needed, the employee goes directly to
				// the cabinet.
				ReserveCabinet();
			}
		}

		private void UpdateStatePatientGoingToProcedure()
		{
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent patientWalk = patient.GetComponent<WalkComponent>();
			// The handler waits until the patient's walk finishes. Only then does a lab
			// specialist's patient get turned to the stretcher orientation, moved onto the bed's
			// "transport_point" part and laid down.
			if(!patientWalk.IsBusy())
			{
				GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
				if(employee.GetComponent<BehaviorLabSpecialist>() != null)
				{
					patient.GetComponent<AnimModelComponent>().SetDirection(GetEquipment(BED).GetDefaultStretcherOrientation());
					patient.GetComponent<WalkComponent>().MoveTo(GetEquipment(BED).GetPartWithTag("transport_point"), true);
					patient.GetComponent<WalkComponent>().LieDown();
				}
				ReserveCabinet();
			}
		}

		/// <summary>
		/// On arrival, a reserved mobile workstation is used until interrupted. Without one, the
		/// employee only loops "stand_wait", which is why the stop logic later branches on the same
		/// null check.
		/// </summary>
		private void UpdateStateEmployeeGoingToEquipmentToWait()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			if(!employee.GetComponent<WalkComponent>().IsBusy())
			{
				if(GetEquipment(MOBILE_WORKSTATION) != null)
				{
					employee.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
				}
				else
				{
					employee.GetComponent<AnimModelComponent>().PlayAnimation("stand_wait", true);
				}
				SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);
			}
		}

		private void UpdateStateEmployeeGoingToCabinet()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			if(!employee.GetComponent<WalkComponent>().IsBusy())
			{
				// This state is also entered after reserving biohazard trash, so here SINGLE_USE
				// applies to whichever object ReserveObject was last given.
				employee.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				SwitchState(STATE_EMPLOYEE_USING_CABINET);
			}
		}

		private void UpdateStateEmployeeWaitingForPatient()
		{
			if(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle() && m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle())
			{
				GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
				// The UNTIL_INTERRUPTED workstation use started in
				// UpdateStateEmployeeGoingToEquipmentToWait must be interrupted. Lab specialists
				// skip this, because their waiting path in Activate never starts such a use.
				if(GetEquipment(MOBILE_WORKSTATION) != null && employee.GetComponent<BehaviorLabSpecialist>() == null)
				{
					employee.GetComponent<UseComponent>().Interrupt();
				}
				SwitchState(STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT);
			}
		}

		private void UpdateStateEmployeeStoppedWaitingForPatient()
		{
			// With a workstation, the handler waits for the employee's animation to return to idle
			// after the interrupt. Otherwise it waits for the use component to stop being busy.
			// Either way it then heads to the cabinet.
			if(GetEquipment(MOBILE_WORKSTATION) != null)
			{
				if(m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<AnimModelComponent>().IsIdle())
				{
					ReserveCabinet();
				}
			}
			else
			{
				if(!m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<UseComponent>().IsBusy())
				{
					ReserveCabinet();
				}
			}
		}

		private void UpdateStateEmployeeOrderingPatientSit()
		{
			// This gives the spoken order 2 seconds on screen before the patient starts walking to
			// the BED.
			if(m_stateData.m_timeInState > 2f)
			{
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				WalkComponent patientWalk = patient.GetComponent<WalkComponent>();
				patientWalk.GoSit(GetEquipment(BED), MovementType.WALKING);
				SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
			}
		}

		/// <summary>
		/// The same state handles both cabinet visits and the biohazard-trash visit, and it acts
		/// only once the SINGLE_USE has ended.
		/// </summary>
		private void UpdateStateEmployeeUsingCabinet()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			if(!employee.GetComponent<UseComponent>().IsBusy())
			{
				SilenceCharacter(employee);
				// First pass: the treatment has not run yet. The equipment is switched to frame 1
				// if it animates only by forced frame, then the employee walks to the patient.
				if(GetParam(PARAM_PROCEDURE_FINISHED) < 1f)
				{
					if(GetEquipment(EQUIPMENT).m_state.m_gameDBObject.Entry.AnimationOnlyForceFrame)
					{
						GetEquipment(EQUIPMENT).GetComponent<AnimatedObjectComponent>().ForceFrame(1);
					}

					GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
					BehaviorPatient patientBehavior = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
					if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
					{
						// A hospitalized patient is approached at the lying-interaction side
						// chosen by LyingInteractionPositionsCheck. Any other patient is
						// approached at their facing position.
						employee.GetComponent<WalkComponent>().SetDestination(patientBehavior.GetLyingInteractionPosition(LyingInteractionPositionsCheck()), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
					}
					else
					{ 
						employee.GetComponent<WalkComponent>().SetDestination(patient.GetComponent<BehaviorPatient>().GetFacingInteractionPosition(), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
					}

					SwitchState(STATE_EMPLOYEE_GOING_TO_PROCEDURE);
				}
				else
				{
					if(GetEquipment(EQUIPMENT).m_state.m_gameDBObject.Entry.AnimationOnlyForceFrame)
					{
						// Second pass: frame 0 returns forced-frame equipment to its resting frame
						// before the clean-up steps.
						GetEquipment(EQUIPMENT).GetComponent<AnimatedObjectComponent>().ForceFrame(0);
					}
					WalkComponent employeeWalk = employee.GetComponent<WalkComponent>();
					Vector2i currentPos = employeeWalk.GetCurrentTile();

					// The nearest free biohazard trash is searched for in the employee's current
					// room, starting from the employee's tile.
					TileObject biohazardTrash = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_stateData.m_procedureScene.m_patient.GetEntity(), this, currentPos, MapScriptInterface.Instance.GetRoomAt(employeeWalk), "biohazard_trash", AccessRights.STAFF, false, null, false);
					// The PARAM_EQUIPMENT_RETURNED flag makes the trash trip happen once. After
					// the trash use, this state runs again with the flag set and falls through to
					// the sink or to finishing.
					if(biohazardTrash != null && m_stateData.GetProcedure().Biohazard && GetParam(PARAM_EQUIPMENT_RETURNED) < 1f)
					{
						SetParam(PARAM_EQUIPMENT_RETURNED, 1f);
						SpeakCharacter(employee, null, "BUBBLE_BIOHAZARD", -1f);
						employeeWalk.SetDestination(biohazardTrash.GetDefaultUsePosition(), biohazardTrash.GetFloorIndex(), MovementType.WALKING);
						employee.GetComponent<UseComponent>().ReserveObject(biohazardTrash);
						SwitchState(STATE_EMPLOYEE_GOING_TO_CABINET);
					}
					else if(GetEquipment(SINK) != null)
					{
						// The sink is optional. Without one, and with no trash trip due, the
						// procedure finishes at once.
						ReserveSink();
					}
					else
					{
						SwitchState(STATE_PROCEDURE_FINISHED);
					}
				}
			}
		}

		private void UpdateStateEmployeeGoingToProcedure()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			WalkComponent employeeWalk = employee.GetComponent<WalkComponent>();
			// Once the employee stands next to the patient, they face the patient and idle. Then
			// either the patient changes clothes first, or the treatment order is spoken.
			if(!employeeWalk.IsBusy())
			{
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				AnimModelComponent employeeAnimModel = employee.GetComponent<AnimModelComponent>();
				BehaviorPatient patientBehavior = patient.GetComponent<BehaviorPatient>();

				if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
				{
					employeeAnimModel.SetDirection(patientBehavior.GetLyingInteractionOrientation(LyingInteractionPositionsCheck()));
				}
				else
				{
					employeeAnimModel.SetDirection(patientBehavior.GetFacingInteractionOrientation());
				}
				employeeAnimModel.PlayAnimation("stand_idle", true);
				// A patient whose current dress level differs from the procedure's DressLevel is
				// sent through STATE_PROCEDURE_PATIENT_DRESS. That state then moves on to
				// STATE_EMPLOYEE_ORDERING_PATIENT.
				if(patient.GetComponent<AnimModelComponent>().m_state.m_dressLevel != m_stateData.GetProcedure().DressLevel)
				{
					SilenceCharacter(patient);
					SpeakCharacter(employee, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3f);
					SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
				}
				else
				{
					SilenceCharacter(employee);
					SpeakCharacter(employee, "DIALOGUE_STAFF_ORDER_PATIENT", m_stateData.m_treatment.Entry.IconIndex, -1f);
					SwitchState(STATE_EMPLOYEE_ORDERING_PATIENT);
				}
			}
		}

		private void UpdateStatePatientDress()
		{
			// The 3-second wait matches the 3-second "BUBBLE_DRESS" speech set before entering
			// this state.
			if(m_stateData.m_timeInState > 3f)
			{
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				SilenceCharacter(patient);

				// A patient whose main symptom is treated, whose condition is marked
				// FullyBandaged, and who is in their own bed keeps their clothing. Both passes
				// skip SetClothingLevel in that case.
				bool fullyBandagedCheck = patient.GetComponent<BehaviorPatient>().MainSymptomTreated() && patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.FullyBandaged && patient.GetComponent<HospitalizationComponent>().IsInOwnBed();

				// Before the treatment, clothing is set to the procedure's DressLevel, adjusted by
				// GetTreatedSymptomDressLevel, and then the treatment order is spoken.
				if(GetParam(PARAM_PROCEDURE_FINISHED) < 1f)
				{
					GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
					SilenceCharacter(employee);
					SpeakCharacter(employee, "DIALOGUE_STAFF_ORDER_PATIENT", m_stateData.m_treatment.Entry.IconIndex, -1f);
					if (!fullyBandagedCheck)
					{
						patient.GetComponent<AnimModelComponent>().SetClothingLevel(patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(m_stateData.GetProcedure().DressLevel, false));
					}
					UpdateWounds();
					SwitchState(STATE_EMPLOYEE_ORDERING_PATIENT);
				}
				else
				{
					// After the treatment, the symptom-adjusted dress level is computed from FULL.
					// Only when that yields NONE is the procedure's DressLevelAfter used instead.
					DressLevel symptomDress = patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(DressLevel.FULL, false);

					if (!fullyBandagedCheck)
					{
						// A treated-symptom dress level of NONE is never applied after the
						// procedure. In that case the procedure's DressLevelAfter, adjusted for
						// the symptom, is used instead.
						if (symptomDress != DressLevel.NONE)
						{
							patient.GetComponent<AnimModelComponent>().SetClothingLevel(symptomDress);
						}
						else
						{
							patient.GetComponent<AnimModelComponent>().SetClothingLevel(patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(m_stateData.GetProcedure().DressLevelAfter, false));
						}
					}

					UpdateWounds();				
					// This re-enters the cabinet with PARAM_PROCEDURE_FINISHED at 1, so
					// UpdateStateEmployeeUsingCabinet takes its clean-up branch.
					ReserveCabinet();
				}
			}
		}

		private void UpdateWounds()
		{
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			// The lying animation is replayed only for a patient who is sitting with the lying
			// flag set. A standing or upright patient is left unchanged.
			if (patient.GetComponent<WalkComponent>().IsSitting() && patient.GetComponent<WalkComponent>().m_state.m_lying)
			{
				TileObject lyingOn = patient.GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity();
				// The operating-table check comes first. Then any bed other than the patient's own
				// gets the plain bed idle. Only the patient's own bed uses the head variants and
				// the covered state.
				if (lyingOn != null && lyingOn.HasTag("operating_table"))
				{
					patient.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_idle", patient.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(), true);
				}
				else if (!patient.GetComponent<HospitalizationComponent>().IsInOwnBed())
				{
					patient.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle", patient.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(), true);
				}
				else if (lyingOn != null)
				{
					// An ICU hospitalization treatment selects the respirator variant of the
					// head-lying animation.
					if(patient.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment() == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
					{
						patient.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle_head_respirator", patient.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(), true);
					}
					else
					{
						patient.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle_head", patient.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(), true);						
					}
					patient.GetComponent<HospitalizationComponent>().GetCovered(LyingState.COVERED);
				}
			}
		}

		private void UpdateStateEmployeeOrderingPatient()
		{
			// This waits 1 second after the order is spoken. An aggressive patient then delays the
			// start through STATE_PROCEDURE_DELAYED for another 5 seconds.
			if(m_stateData.m_timeInState > 1f)
			{
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				PerkComponent perks = patient.GetComponent<PerkComponent>();

				if (perks.m_perkSet.HasPerk("PERK_AGGRESSIVE"))
				{
					SpeakCharacter(patient, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE", -1f);
					SwitchState(STATE_PROCEDURE_DELAYED);
				}
				else
				{
					SwitchState(STATE_PROCEDURE_STARTED);
				}
			}
		}

		private void UpdateExamStarted()
		{
			// This runs for a single tick, because both branches below leave
			// STATE_PROCEDURE_STARTED.
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			AnimModelComponent employeeAnimModel = employee.GetComponent<AnimModelComponent>();
			BehaviorPatient patientBehavior = patient.GetComponent<BehaviorPatient>();

			// A people-person employee reveals all of the patient's perks, but only if the patient
			// has hidden ones. The employee's own perk is revealed first if it was still hidden.
			if (employee.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PEOPLE_PERSON") && patient.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0)
			{
				if (employee.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON"))
				{
					employee.GetComponent<PerkComponent>().RevealPerk("PERK_PEOPLE_PERSON", true);
				}

				patient.GetComponent<PerkComponent>().RevealAllPerks(patientBehavior.IsBookmarked());
			}
			
			AnimationSetup animationSetup = CheckAnimationSetup();
			// Without an in animation, the out animation plays at once and the looping idle phase
			// is skipped. In that case the PARAM_PROCEDURE_TIME wait and the ouch line never
			// happen.
			if (animationSetup.AnimationNameIn != null)
			{
				employeeAnimModel.PlayAnimation(animationSetup.AnimationNameIn, false);
				SwitchState(STATE_PROCEDURE_IDLE_ANIMATION_IN);
			}
			else
			{
				employeeAnimModel.PlayAnimation(animationSetup.AnimationNameOut, false);
				SwitchState(STATE_PROCEDURE_IDLE);
			}
		}

		private void UpdateStateProcedureIdle()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			// The handler waits for the out animation to end before the employee moves on.
			if(employee.GetComponent<AnimModelComponent>().IsIdle())
			{
				SilenceCharacter(employee);
				// A procedure with a MOBILE_WORKSTATION_WAITING object adds a timed use of it
				// before the after-procedure step. When RequiredMobileWorkStationEquipmentSwitch
				// is set, the EQUIPMENT object is used instead, but only if the waiting slot is
				// non-null.
				if(GetEquipment(MOBILE_WORKSTATION_WAITING) != null)
				{
					int switchParam = MOBILE_WORKSTATION_WAITING;
					if(m_stateData.GetProcedure().RequiredMobileWorkStationEquipmentSwitch)
					{
						switchParam = EQUIPMENT;
					}
					TileObject mobileWorkstation = GetEquipment(switchParam);
					employee.GetComponent<WalkComponent>().SetDestination(mobileWorkstation.GetDefaultUsePosition(), mobileWorkstation.GetFloorIndex(), MovementType.WALKING);
					employee.GetComponent<UseComponent>().ReserveObject(mobileWorkstation);
					SwitchState(STATE_GOING_TO_MOBILE_WAIT);
				}
				else
				{
					AfterProcedureStep();
				}
			}
		}

		private void UpdateStateProcedureIdleAnimationIn()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			AnimModelComponent animModel = employee.GetComponent<AnimModelComponent>();
			// After the in animation ends, the idle animation loops, and the state timer measures
			// the treatment length from here.
			if(animModel.IsIdle())
			{
				AnimationSetup animationSetup = CheckAnimationSetup();
				animModel.PlayAnimation(animationSetup.AnimationNameIdle, true);
				SwitchState(STATE_PROCEDURE_IDLE_ANIMATION);
			}
		}

		private void UpdateStateProcedureIdleAnimation()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			if(m_stateData.m_timeInState > 1f)
			{
				// The ouch line is considered once, after 1 second. For example, a DiscomfortLevel
				// that casts to 3 speaks it, and one that casts to 2 does not. The flag stops
				// repeats, since this class never clears it.
				if(GetParam(PARAM_PATIENT_SAID_OUCH) < 1f)
				{
					SetParam(PARAM_PATIENT_SAID_OUCH, 1f);
					if(((int)m_stateData.m_treatment.Entry.DiscomfortLevel) > 2)
					{
						patient.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_OUCH");
					}
				}
			}
			// When the stored procedure time has passed, the out animation starts. The patient's
			// clothing is set to the treated-symptom level, unless that level is NONE or the
			// fully-bandaged case applies. The wounds are then refreshed.
			if(m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME))
			{
				AnimationSetup animationSetup = CheckAnimationSetup();
				AnimModelComponent animModel = employee.GetComponent<AnimModelComponent>();
				animModel.PlayAnimation(animationSetup.AnimationNameOut, false);

				DressLevel symptomDress = patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(DressLevel.FULL, false);
				bool fullyBandagedCheck = patient.GetComponent<BehaviorPatient>().MainSymptomTreated() && patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.FullyBandaged && patient.GetComponent<HospitalizationComponent>().IsInOwnBed();

				if (!fullyBandagedCheck && symptomDress != DressLevel.NONE)
				{
					patient.GetComponent<AnimModelComponent>().SetClothingLevel(symptomDress);
				}
				UpdateWounds();

				SwitchState(STATE_PROCEDURE_IDLE);
			}
		}

		private void UpdateStateGoingToMobileWait()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			// On arrival, the workstation is used until interrupted. UpdateStateUseMobileWait ends
			// that use.
			if(!employee.GetComponent<WalkComponent>().IsBusy())
			{
				employee.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
				SwitchState(STATE_USE_MOBILE_WAIT);
			}
		}

		private void UpdateStateUseMobileWait()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			// The treatment's DurationHours is in-game time. It is converted to real seconds so it
			// can be compared with the timer, which is accumulated in real deltaTime.
			if(m_stateData.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(m_stateData.m_treatment.Entry.DurationHours))
			{
				employee.GetComponent<UseComponent>().Interrupt();
				SwitchState(STATE_USE_MOBILE_WAIT_STOP);
			}
		}

		private void UpdateStateMobileWaitStop()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			int switchParam = MOBILE_WORKSTATION_WAITING;
			if(m_stateData.GetProcedure().RequiredMobileWorkStationEquipmentSwitch)
			{
				switchParam = EQUIPMENT;
			}
			TileObject mobileWorkstation = GetEquipment(switchParam);
			// The handler moves on once the employee is no longer using anything, or no longer
			// using this particular workstation. This lets the interrupt from the previous state
			// take effect over one or more ticks.
			if(!employee.GetComponent<UseComponent>().IsUsing() || !employee.GetComponent<UseComponent>().IsUsing(mobileWorkstation))
			{
				AfterProcedureStep();
			}
		}

		private void UpdateStateGoingToSink()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			if(!employee.GetComponent<WalkComponent>().IsBusy())
			{
				// The sink was reserved in ReserveSink, so this SINGLE_USE applies to it.
				employee.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				SwitchState(STATE_USE_SINK);
			}
		}

		private void UpdateStateUseSink()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			if(!employee.GetComponent<UseComponent>().IsBusy())
			{
				SwitchState(STATE_PROCEDURE_FINISHED);
			}
		}

		private void UpdateStateProcedureFinished()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

			// Skill points go to the lab qualification when the procedure defines one. Otherwise
			// they are spread over the doctor qualifications, using the same tweakable point
			// amount in both cases.
			if (m_stateData.GetProcedure().RequiredStatLabQualificationRef != null)
			{
				employee.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(new DatabaseEntryRef<GameDBSkill>[] { m_stateData.GetProcedure().RequiredStatLabQualificationRef }, Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_TREATMENT_EQUIPMENT_SKILL_POINTS").Value);
			}
			else
			{
				employee.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications, Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_TREATMENT_EQUIPMENT_SKILL_POINTS").Value);
			}

			// Only a doctor is detached from the scene. A technologist gets its own finished
			// message and stays assigned as EmployeeCharacter.
			if(employee.GetComponent<BehaviorDoctor>() != null)
			{
				SendMessage(employee, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));

				// Free up doctor from being ordered
				m_stateData.m_procedureScene.EmployeeCharacter = null;
			}
			else
			{
				SendMessage(employee, new Message(Messages.TECHNOLOGIST_FINISHED_PROCEDURE));
			}

			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			// The patient's boredom is reduced by 10 at the end of every completed procedure.
			patient.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10f));
			SwitchState(STATE_IDLE);
		}

		private void AfterProcedureStep()
		{
			// This flag switches the cabinet and dress states to their after-treatment branches.
			SetParam(PARAM_PROCEDURE_FINISHED, 1f);

			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			// If the treated symptom would leave the patient undressed but the patient is not
			// undressed yet, they are sent through the dress state. Its after-treatment branch
			// then applies the symptom-adjusted DressLevelAfter and continues to the cabinet.
			if(patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(DressLevel.FULL, false) == DressLevel.NONE && patient.GetComponent<AnimModelComponent>().m_state.m_dressLevel != DressLevel.NONE)
			{
				GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
				SpeakCharacter(employee, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3f);
				SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
			}
			else
			{
				bool fullyBandagedCheck = patient.GetComponent<BehaviorPatient>().MainSymptomTreated() && patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.FullyBandaged && patient.GetComponent<HospitalizationComponent>().IsInOwnBed();
				if(!fullyBandagedCheck)
				{
					// Here DressLevelAfter is applied as stored, without the symptom adjustment
					// that the dress state uses, whenever the treated-symptom level is NONE.
					DressLevel tmpDress = patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(DressLevel.FULL, false);
					if(tmpDress != DressLevel.NONE)
					{
						patient.GetComponent<AnimModelComponent>().SetClothingLevel(tmpDress);
					}
					else
					{
						patient.GetComponent<AnimModelComponent>().SetClothingLevel(m_stateData.GetProcedure().DressLevelAfter);
					}
				}
				ReserveCabinet();
			}
		}

		private AnimationSetup CheckAnimationSetup()
		{
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			// A lying setup is used for a hospitalized patient, or for any patient when no sitting
			// setup exists. Otherwise the sitting setup is used. For example, a hospitalized
			// patient with only a sitting setup gets the sitting one. With both setups null, the
			// result is null.
			if (m_stateData.GetProcedure().AnimationSetupLying != null && patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				return m_stateData.GetProcedure().AnimationSetupLying;
			}
			else if (m_stateData.GetProcedure().AnimationSetupSitting == null && m_stateData.GetProcedure().AnimationSetupLying != null)
			{
				return m_stateData.GetProcedure().AnimationSetupLying;
			}
			else
			{
				return m_stateData.GetProcedure().AnimationSetupSitting;
			}
		}

		private void SetTreatmentOrientation()
		{
			// This runs on every tick of STATE_PROCEDURE_DELAYED. It keeps the employee facing the
			// patient and idling, and ProcedureDelayed decides when to leave the state.
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			AnimModelComponent employeeAnimModel = employee.GetComponent<AnimModelComponent>();
			BehaviorPatient patientBehavior = patient.GetComponent<BehaviorPatient>();

			if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				employeeAnimModel.SetDirection(patientBehavior.GetLyingInteractionOrientation(LyingInteractionPositionsCheck()));
			}
			else
			{
				employeeAnimModel.SetDirection(patientBehavior.GetFacingInteractionOrientation());
			}
			employeeAnimModel.PlayAnimation("stand_idle", true);
			ProcedureDelayed();
		}

		private void ProcedureDelayed()
		{
			// The delay for an aggressive patient lasts 5 seconds of the state timer. After that,
			// the angry speech is silenced and the treatment starts.
			if(m_stateData.m_timeInState > 5f)
			{
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				SilenceCharacter(patient);
				SwitchState(STATE_PROCEDURE_STARTED);
			}
		}

		private void ReserveCabinet()
		{
			// The shared entry point to the cabinet. Every call silences the employee, walks them
			// to the EQUIPMENT use position, and reserves the object so that the later SINGLE_USE
			// activation targets it.
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			WalkComponent employeeWalk = employee.GetComponent<WalkComponent>();
			SilenceCharacter(employee);
			employeeWalk.SetDestination(GetEquipment(EQUIPMENT).GetDefaultUsePosition(), GetEquipment(EQUIPMENT).GetFloorIndex(), MovementType.WALKING);
			employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(EQUIPMENT));
			SwitchState(STATE_EMPLOYEE_GOING_TO_CABINET);
		}

		private void ReserveSink()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			// The sink is reserved before walking, and UpdateStateGoingToSink activates it once
			// the walk ends.
			employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(SINK));
			employee.GetComponent<WalkComponent>().SetDestination(GetEquipment(SINK).GetDefaultUsePosition(), GetEquipment(SINK).GetFloorIndex(), MovementType.WALKING);
			SwitchState(STATE_GOING_TO_SINK);
		}

		private LyingInteractionPositions LyingInteractionPositionsCheck()
		{
			// Equipment tagged for left-side use takes priority over the right tag. With either
			// tag, TopProcedure selects the top variant and BottomProcedure is ignored. With no
			// tag, the right side is used, with BottomProcedure taking priority over TopProcedure.
			if (GetEquipment(EQUIPMENT).HasTag("staff_use_close_left"))
			{
				if(m_stateData.GetProcedure().TopProcedure)
				{
					return LyingInteractionPositions.LEFT_TOP;
				}
				return LyingInteractionPositions.LEFT;
			}
			else if (GetEquipment(EQUIPMENT).HasTag("staff_use_close_right"))
			{
				if(m_stateData.GetProcedure().TopProcedure)
				{
					return LyingInteractionPositions.RIGHT_TOP;
				}
				return LyingInteractionPositions.RIGHT;
			}
			else
			{
				if(m_stateData.GetProcedure().BottomProcedure)
				{
					return LyingInteractionPositions.RIGHT_BOTTOM;
				}
				else if(m_stateData.GetProcedure().TopProcedure)
				{
					return LyingInteractionPositions.RIGHT_TOP;
				}
				else
				{
					return LyingInteractionPositions.RIGHT;
				}
			}
		}

		private void DiscomfortCheck()
		{
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			GLib.Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;

			// An employee with the comforting perk spares the patient the treatment's discomfort
			// modifier. If the perk is still hidden, it is revealed, using the main character's
			// bookmark state as the flag.
			if (doctor.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_COMFORTING"))
			{
				if (doctor.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_COMFORTING"))
				{
					doctor.GetComponent<PerkComponent>().RevealPerk("PERK_COMFORTING", MainCharacterBookmarked());
				}
			}
			else
			{
				patient.GetComponent<MoodComponent>().AddDiscomfortModifier(m_stateData.m_treatment.Entry);
			}
		}

		private bool MainCharacterBookmarked()
		{
			// Returns true when the scene's main character is a bookmarked doctor or a bookmarked
			// lab specialist, and false for any other entity.
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;
			if(mainCharacter.GetComponent<BehaviorDoctor>() != null && mainCharacter.GetComponent<BehaviorDoctor>().m_state.m_bookmarked)
			{
				return true;
			}
			else if(mainCharacter.GetComponent<BehaviorLabSpecialist>() != null && mainCharacter.GetComponent<BehaviorLabSpecialist>().m_state.m_bookmarked)
			{
				return true;
			}
			return false;
		}

		public override bool IsIdle()
		{
			// Only STATE_IDLE counts as idle. Every other state, including the constants that
			// ScriptUpdate does not handle, reports as busy.
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
