/*
 * Runs one examination as a state machine between a doctor, the patient and an optional piece of
 * equipment. Activate picks the first state from where the patient sits, how they are dressed and
 * whether they are hospitalized. Each tick, ScriptUpdate adds the frame time to
 * m_stateData.m_timeInState and calls the handler for the current state string. Handlers poll
 * walk, use and animation components and call SwitchState when their wait ends. State shared
 * between them lives in m_stateData: the procedure scene with its equipment slots, and numbered
 * parameters read with GetParam and written with SetParam.
 */
using Entity = GLib.Entity;



namespace Solrelix
{
	public class ProcedureScriptExaminationOptionalEquipment : ProcedureScript
	{
		/// <summary>
		/// Waiting for current activity to finish
		/// </summary>
		public const string STATE_IDLE							= "IDLE";
		/// <summary>
		/// States are matched by string value with ==, so every constant must keep a distinct
		/// value; the value of STATE_EMPLOYEE_ORDERING_PATIENT_EXAM differs from its name, and only
		/// the value counts.
		/// </summary>
		public const string STATE_EMPLOYEE_ORDERING_PATIENT_SIT						= "EMPLOYEE_ORDERING_PATIENT_SIT";
		public const string STATE_PATIENT_GOING_TO_PROCEDURE						= "PATIENT_GOING_TO_PROCEDURE";
		public const string STATE_PROCEDURE_PATIENT_DRESS				= "PROCEDURE_PATIENT_DRESS";
		public const string STATE_DOCTOR_GOING_TO_ROOM			= "DOCTOR_GOING_TO_ROOM";
		public const string STATE_DOCTOR_GOING_TO_OPTIONAL_EQUIPMENT						= "DOCTOR_GOING_TO_OPTIONAL_EQUIPMENT";
		public const string STATE_USING_OPTIONAL_EQUIPMENT								= "USING_OPTIONAL_EQUIPMENT";
		public const string STATE_EMPLOYEE_WAITING_FOR_PATIENT						= "EMPLOYEE_WAITING_FOR_PATIENT";
		public const string STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT						= "EMPLOYEE_STOPPED_WAITING_FOR_PATIENT";
		public const string STATE_DOCTOR_GOING_TO_PROCEDURE				= "DOCTOR_GOING_TO_PROCEDURE";
		public const string STATE_EMPLOYEE_ORDERING_PATIENT_EXAM			= "EMPLOYEE_ORDERING_PATIENT";
		public const string STATE_PROCEDURE_DELAYED						= "PROCEDURE_DELAYED";
		public const string STATE_PROCEDURE_STARTED						= "PROCEDURE_STARTED";
		public const string STATE_PROCEDURE_IDLE							= "PROCEDURE_IDLE";
		public const string STATE_PROCEDURE_IDLE_ANIMATION_IN = "PROCEDURE_IDLE_ANIMATION_IN";
		public const string STATE_PROCEDURE_IDLE_ANIMATION = "PROCEDURE_IDLE_ANIMATION";
		public const string STATE_PROCEDURE_CONSULTATION		= "PROCEDURE_CONSULTATION";
		public const string STATE_GOING_TO_SINK				= "GOING_TO_SINK";
		public const string STATE_USE_SINK					= "USE_SINK";
		public const string STATE_PROCEDURE_FINISHED					= "PROCEDURE_FINISHED";
		
		/// <summary>
		/// Indices for the numbered parameters used with SetParam and GetParam.
		/// PARAM_PROCEDURE_FINISHED is written as 1 once the exam animation is over, which tells
		/// the dress state to redress the patient instead of starting the exam.
		/// </summary>
		const int PARAM_PROCEDURE_FINISHED			= 0;
		const int PARAM_EMPLOYEE_SKILL				= 1;
		const int PARAM_PROCEDURE_TIME				= 2;
		const int PARAM_PATIENT_SAID_OUCH			= 3;
		
		/// <summary>
		/// Slot indices into m_procedureScene.m_equipment, read back through GetEquipment.
		/// MOBILE_WORKSTATION and OPTIONAL_EQUIPMENT are filled by this class when such objects are
		/// found.
		/// </summary>
		const int BED								= 0;
		const int SINK								= 1;
		const int MOBILE_WORKSTATION				= 2;
		const int OPTIONAL_EQUIPMENT				= 3;
		
		
		public ProcedureScriptExaminationOptionalEquipment()
		{
		}

		
		/// <summary>
		/// A state string with no branch here, STATE_IDLE included, does nothing on its tick apart
		/// from the time update.
		/// </summary>
		public override void ScriptUpdate(float deltaTime)
		{
			m_stateData.m_timeInState += deltaTime;
			
			if (m_stateData.m_state == STATE_EMPLOYEE_ORDERING_PATIENT_SIT)
			{
				UpdateStateEmployeeOrderingPatientSit();
			}
			else if (m_stateData.m_state == STATE_PATIENT_GOING_TO_PROCEDURE)
			{
				UpdateStatePatientGoingToProcedure();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_ROOM)
			{
				UpdateStatePatientGoingToRoom();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_PATIENT)
			{
				UpdateStateEmployeeWaitingForPatient();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT)
			{
				UpdateStateEmployeeStoppedWaitingForPatient();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_PATIENT_DRESS)
			{
				UpdateStatePatientDress();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_PROCEDURE)
			{
				UpdateStateDoctorGoingToProcedure();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_OPTIONAL_EQUIPMENT)
			{
				UpdateGoingToOptionalEquipment();
			}
			else if (m_stateData.m_state == STATE_USING_OPTIONAL_EQUIPMENT)
			{
				UpdateStateUsingOptionalEquipment();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_ORDERING_PATIENT_EXAM)
			{
				UpdateStateEmployeeOrderingPatientExam();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_STARTED)
			{
				UpdateExamStarted();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_DELAYED)
			{
				// The delayed state runs SetExaminationOrientation on every tick, so the doctor is
				// re-aimed and stand_idle is replayed until ProcedureDelayed's five seconds have
				// passed.
				SetExaminationOrientation();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_IDLE)
			{
				UpdateStateProcedureIdle();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION_IN)
			{
				UpdateStateProcedureIdleAnimationIn();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION)
			{
				UpdateStateProcedureIdleAnimation();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_CONSULTATION)
			{
				UpdateStateConsultation();
			}
			else if (m_stateData.m_state == STATE_GOING_TO_SINK)
			{
				UpdateStateGoingToSink();
			}
			else if (m_stateData.m_state == STATE_USE_SINK)
			{
				UpdateStateUseSink();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED)
			{
				UpdateStateProcedureFinished();
			}
		}

		
		/// <summary>
		/// Sets up the procedure and chooses the first state. The four outer branches are checked
		/// in order: a free bed the patient is not sitting on, then hospitalization, then wrong
		/// dress level, then the case where the patient is ready.
		/// </summary>
		public override void Activate()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			// The doctor is only expected in the Idle, FinishedProcedure or GoingToWorkPlace
			// states. Any other state is logged, but activation still goes on.
			if (doctor.GetComponent<BehaviorDoctor>() != null && doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.Idle && doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.FinishedProcedure && doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.GoingToWorkPlace)
			{
				doctor.LogError("Doctor is in a wrong state: " + doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState );
			}

			// The doctor is told that this script now drives them before any walking or speech is
			// ordered below.
			SendMessage(doctor, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			WalkComponent patientWalk = patient.GetComponent<WalkComponent>();

			DiscomfortCheck();

			TileObject curBed = GetEquipment(BED);

			float employeeSkillLevel = m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<EmployeeComponent>().GetAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications);
			SetParam(PARAM_EMPLOYEE_SKILL, employeeSkillLevel);
			// The exam duration comes from GetActionTime with a base of 20 and the doctor's skill.
			// UpdateStateProcedureIdleAnimation later scales this value by a tweakable multiplier.
			SetParam(PARAM_PROCEDURE_TIME, GetActionTime(doctor, 20, employeeSkillLevel));
			
			Room selectedRoom;
			// For a patient who is not hospitalized, the doctor's home room becomes the procedure
			// room, and this script is recorded as that room's current owner.
			if (!patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				selectedRoom = doctor.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
				if (selectedRoom != null)
				{
					m_stateData.m_procedureScene.m_room = selectedRoom;
					selectedRoom.m_roomPersistentData.m_currentProcedureOwner = this;
				}
			}
			
			// Only reached with a non-null bed, so UpdateStateEmployeeOrderingPatientSit can pass
			// GetEquipment(BED) to GoSit without a check.
			if (curBed != null && !patientWalk.IsSittingOn(curBed) && !patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				SpeakCharacter(doctor, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_EXAM_BED", -1);
				SwitchState(STATE_EMPLOYEE_ORDERING_PATIENT_SIT);
			}
			else if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				Room employeeRoom = MapScriptInterface.Instance.GetRoomAt(doctor.GetComponent<WalkComponent>().GetCurrentTile(), doctor.GetComponent<WalkComponent>().GetFloorIndex());
				Room patientRoom = MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>().GetCurrentTile(), patient.GetComponent<WalkComponent>().GetFloorIndex());
				
				// For hospitalized patients the room already on the scene is kept. It is
				// reassigned, and this script is marked as its owner.
				selectedRoom = m_stateData.m_procedureScene.m_room.GetEntity();
				if (selectedRoom != null)
				{
					m_stateData.m_procedureScene.m_room = selectedRoom;
					selectedRoom.m_roomPersistentData.m_currentProcedureOwner = this;
				}	
				// When selectedRoom is null, or doctor and patient already stand in it, the code
				// skips the meeting walk and goes straight to STATE_PATIENT_GOING_TO_PROCEDURE.
				if (selectedRoom != null && (employeeRoom != selectedRoom || patientRoom != selectedRoom)) //doctor and patient need to meet in one room
				{
					// The workstation search starts from the patient's tile, so the doctor walks
					// to the workstation nearest the patient and reserves it. That reservation is
					// used later, when the waiting employee activates it.
					TileObject mobileWorkstation = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, null, patientWalk.GetCurrentTile(), selectedRoom, "mobile_workstation", AccessRights.STAFF);
					if (mobileWorkstation != null)
					{
						m_stateData.m_procedureScene.m_equipment[MOBILE_WORKSTATION] = mobileWorkstation;
						doctor.GetComponent<WalkComponent>().SetDestination(mobileWorkstation.GetDefaultUsePosition(), mobileWorkstation.GetFloorIndex(), MovementType.WALKING);
						doctor.GetComponent<UseComponent>().ReserveObject(mobileWorkstation);
					}
					else
					{
						doctor.GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomFreePosition(selectedRoom, AccessRights.STAFF), selectedRoom.GetFloorIndex(), MovementType.WALKING);
					}
					SwitchState(STATE_DOCTOR_GOING_TO_ROOM);
				}
				else
				{
					SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
				}
				
			}
			else if (patient.GetComponent<AnimModelComponent>().m_state.m_dressLevel != m_stateData.GetProcedure().DressLevel)
			{
				SpeakCharacter(doctor, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3f);
				SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
			}
			else //patient is sitting and dressed correctly
			{
				//send doctor to correct tile
				WalkComponent doctorWalk = doctor.GetComponent<WalkComponent>();
				BehaviorPatient patientScript = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();

				// The doctor is already in place only when standing on the patient's facing tile.
				// Otherwise the doctor walks to the optional equipment if there is any, or else to
				// the exam position.
				GLib.Vector2i doctorDestTile = patientScript.GetFacingInteractionPosition();
				if (doctorWalk.GetCurrentTile() != doctorDestTile)
				{
					SilenceCharacter(doctor);
					// CheckForOptionalEquipment switches state itself when it finds equipment. The
					// fallback runs only when it returns false, so a second SwitchState cannot
					// overwrite that state.
					if (!CheckForOptionalEquipment())
					{
						ChooseDoctorsPosition();
						SwitchState(STATE_DOCTOR_GOING_TO_PROCEDURE);
					}
				}
				else
				{
					//patient checking for possible perk interaction
					PerkComponent patientPerk = patient.GetComponent<PerkComponent>();

					// if patient is agressive
					if (patientPerk.m_perkSet.HasPerk("PERK_AGGRESSIVE"))
					{
						SpeakCharacter(patient, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE", -1f);
						// An aggressive patient delays the exam. The optional-equipment check for
						// this path runs later, in ProcedureDelayed.
						SwitchState(STATE_PROCEDURE_DELAYED);						
					}
					else
					{
						if (!CheckForOptionalEquipment())
						{
							SwitchState(STATE_PROCEDURE_STARTED);
						}
					}
					
				}
			}
		}
		
		/// <summary>
		/// Handles STATE_DOCTOR_GOING_TO_ROOM. Once the doctor stops walking, the employee either
		/// loops stand_wait or keeps using the reserved workstation until interrupted, while
		/// waiting for the patient to arrive.
		/// </summary>
		void UpdateStatePatientGoingToRoom()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent walk = doctor.GetComponent<WalkComponent>();
			
			if (!walk.IsBusy())
			{
				Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
				//if there is no workstation, then employee is waiting with idle animation
				if (GetEquipment(MOBILE_WORKSTATION) == null)
				{
					employee.GetComponent<AnimModelComponent>().PlayAnimation("stand_wait", true);
				}
				//if there is a workstation, doctor is using, while employee is waiting
				else
				{
					employee.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
				}
				SwitchState(STATE_EMPLOYEE_WAITING_FOR_PATIENT);
			}
		}

		void UpdateStateEmployeeWaitingForPatient()
		{
			// The wait ends when the patient's stretcher reports idle. Only the workstation case
			// needs an Interrupt, because the plain looping animation has no use action to stop.
			if (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle())
			{
				Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
				if (GetEquipment(MOBILE_WORKSTATION) != null)
				{
					employee.GetComponent<UseComponent>().Interrupt();
				}
				SwitchState(STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT);
			}
		}

		/// <summary>
		/// Gives the employee time to leave the workstation or its animation before the patient's
		/// arrival is handled. The next state then sees the patient no longer moving and continues
		/// with dressing or positioning.
		/// </summary>
		void UpdateStateEmployeeStoppedWaitingForPatient()
		{
			//wait for employee to finish interacting or animations
			if (GetEquipment(MOBILE_WORKSTATION) != null)
			{
				if (m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<AnimModelComponent>().IsIdle())
				{
					SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
				}
			}
			else if (!m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<UseComponent>().IsBusy())
			{
				SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
			}
		}

		void UpdateStateEmployeeOrderingPatientSit()
		{
			// The two-second threshold leaves time for the "sit on the exam bed" line from
			// Activate before the patient starts moving.
			if (m_stateData.m_timeInState > 2f)
			{
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				WalkComponent patientWalk = patient.GetComponent<WalkComponent>();
				patientWalk.GoSit(GetEquipment(BED), MovementType.WALKING);	
				SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);
			}
		}
		
		void UpdateStatePatientGoingToProcedure()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent patientWalk = patient.GetComponent<WalkComponent>();
			
			// Waits until the patient has finished walking or sitting down. The dress check then
			// runs before any positioning, the same order Activate uses.
			if (!patientWalk.IsBusy())
			{
				SilenceCharacter(doctor);
				if (patient.GetComponent<AnimModelComponent>().m_state.m_dressLevel != m_stateData.GetProcedure().DressLevel)
				{
					SpeakCharacter(doctor, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3f);
					SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
				}
				else
				{
					if (!CheckForOptionalEquipment())
					{
						ChooseDoctorsPosition();
						SwitchState(STATE_DOCTOR_GOING_TO_PROCEDURE);
					}
				}
			}
		}
		
		/// <summary>
		/// Serves both dressing phases. While PARAM_PROCEDURE_FINISHED is below 1 the patient
		/// undresses for the exam; once it is 1, after the exam, they change to the procedure's
		/// DressLevelAfter and the sink or end step follows.
		/// </summary>
		void UpdateStatePatientDress()
		{
			if (m_stateData.m_timeInState > 3f)
			{
				Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				
				SilenceCharacter(patient);
				
				if (GetParam(PARAM_PROCEDURE_FINISHED) < 1)
				{
					if (!CheckForOptionalEquipment())
					{
						// The dress level is passed through GetTreatedSymptomDressLevel, so the
						// clothing that is set can differ from the procedure's DressLevel. This
						// only happens when no optional equipment took over.
						patient.GetComponent<AnimModelComponent>().SetClothingLevel(patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(m_stateData.GetProcedure().DressLevel));
						ChooseDoctorsPosition();
						SwitchState(STATE_DOCTOR_GOING_TO_PROCEDURE);
					}
				}
				else
				{
					patient.GetComponent<AnimModelComponent>().SetClothingLevel(patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(m_stateData.GetProcedure().DressLevelAfter));
					
					CheckSink();
				}
			}
		}
		
		/// <summary>
		/// Searches the room the patient currently stands in for the closest free object carrying
		/// the procedure's OptionalEquipment tag, with staff access. When one is found, it fills
		/// slot OPTIONAL_EQUIPMENT, sends the doctor there with a reservation, and switches to
		/// STATE_DOCTOR_GOING_TO_OPTIONAL_EQUIPMENT before returning true.
		/// </summary>
		bool CheckForOptionalEquipment()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent doctorWalk = doctor.GetComponent<WalkComponent>();
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent patientWalk = patient.GetComponent<WalkComponent>();

			Room examinationRoom = MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>().GetCurrentTile(), patient.GetComponent<WalkComponent>().GetFloorIndex());

			TileObject optionalEquipment = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, null, patientWalk.GetCurrentTile(), examinationRoom, m_stateData.GetProcedure().OptionalEquipment, AccessRights.STAFF);
			if (optionalEquipment != null)
			{
				m_stateData.m_procedureScene.m_equipment[OPTIONAL_EQUIPMENT] = optionalEquipment;
				doctorWalk.SetDestination(optionalEquipment.GetDefaultUsePosition(), optionalEquipment.GetFloorIndex(), MovementType.WALKING);
				doctor.GetComponent<UseComponent>().ReserveObject(optionalEquipment);
				SwitchState(STATE_DOCTOR_GOING_TO_OPTIONAL_EQUIPMENT);
				return true;
			}
			
			return false;
		}

		
		/// <summary>
		/// Once the doctor reaches the reserved equipment, a single use is started. The next state
		/// waits for it to end.
		/// </summary>
		void UpdateGoingToOptionalEquipment()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			if (!doctor.GetComponent<WalkComponent>().IsBusy())
			{
				doctor.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				SwitchState(STATE_USING_OPTIONAL_EQUIPMENT);
			}
		}
		
		void UpdateStateUsingOptionalEquipment()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			// When the equipment use ends, the flow goes directly to the sink or end step. The
			// exam animation states and the redress step are not entered on this path, so
			// PARAM_PROCEDURE_FINISHED stays 0.
			if (!doctor.GetComponent<UseComponent>().IsBusy())
			{
				CheckSink();
			}
		}

		/// <summary>
		/// On arrival, the doctor turns to the same side that ChooseDoctorsPosition walked to: the
		/// lying side for hospitalized patients, otherwise the facing side. After that the doctor
		/// announces the exam.
		/// </summary>
		void UpdateStateDoctorGoingToProcedure()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent doctorWalk = doctor.GetComponent<WalkComponent>();
			
			if (!doctorWalk.IsBusy())
			{
				AnimModelComponent doctorModel = doctor.GetComponent<AnimModelComponent>();
				
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				BehaviorPatient patientScript = patient.GetComponent<BehaviorPatient>();
				
				doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				
				SilenceCharacter(doctor);
				SpeakCharacter(doctor, "DIALOGUE_STAFF_ORDER_PATIENT", m_stateData.m_examination.Entry.IconIndex);
				
				if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
				{
					doctorModel.SetDirection(patientScript.GetLyingInteractionOrientation(LyingInteractionPositionsCheck()));
				}
				else
				{
					doctorModel.SetDirection(patientScript.GetFacingInteractionOrientation());	
				}
				SwitchState(STATE_EMPLOYEE_ORDERING_PATIENT_EXAM);
			}
		}
		
		void UpdateStateEmployeeOrderingPatientExam()
		{
			// A one-second pause after the order lets the line play before the aggressive-perk
			// check chooses between a delay and the start of the exam.
			if (m_stateData.m_timeInState > 1f)
			{
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

				//checking for aggressive perk
				PerkComponent patientPerk = patient.GetComponent<PerkComponent>();

				// if patient is agressive
				if (patientPerk.m_perkSet.HasPerk("PERK_AGGRESSIVE"))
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
		
		void UpdateExamStarted()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			//CHECKING FOR EXAM PERKS
			CheckPerkModifiers(patient, doctor);
			
			AnimModelComponent doctorModel = doctor.GetComponent<AnimModelComponent>();
			
			BehaviorPatient patientScript = patient.GetComponent<BehaviorPatient>();

			PerkComponent doctorPerk = doctor.GetComponent<PerkComponent>();

			// The patient's hidden perks are revealed only when the doctor has PERK_PEOPLE_PERSON
			// and at least one patient perk is still hidden. The doctor's own perk is revealed
			// first if it is hidden.
			if (doctorPerk.m_perkSet.HasPerk("PERK_PEOPLE_PERSON") && patient.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0)
			{
				if (doctorPerk.m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON"))
				{
					doctor.GetComponent<PerkComponent>().RevealPerk("PERK_PEOPLE_PERSON", true);
				}

				patient.GetComponent<PerkComponent>().RevealAllPerks(patientScript.IsBookmarked());
			}

			AnimationSetup animationSetup = CheckAnimationSetup();
			
			// Procedures with an intro animation go through the in, looped-idle and out stages,
			// which apply the timed duration. Without one, only the out animation plays, and the
			// exam ends as soon as that animation finishes.
			if (animationSetup.AnimationNameIn != null)
			{
				doctorModel.PlayAnimation(animationSetup.AnimationNameIn, false);
				SwitchState(STATE_PROCEDURE_IDLE_ANIMATION_IN);
			}
			else
			{
				doctorModel.PlayAnimation(animationSetup.AnimationNameOut, false);
				SwitchState(STATE_PROCEDURE_IDLE);
			}
		}
		
		/// <summary>
		/// Waits for the out animation. It then marks the exam finished, so that a following dress
		/// state redresses the patient. Redressing is needed whenever the patient's dress level is
		/// anything other than NONE.
		/// </summary>
		void UpdateStateProcedureIdle()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			if (doctor.GetComponent<AnimModelComponent>().IsIdle())
			{
				SetParam(PARAM_PROCEDURE_FINISHED, 1);
				SilenceCharacter(doctor);
				
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				if (patient.GetComponent<AnimModelComponent>().m_state.m_dressLevel != DressLevel.NONE)
				{
					SpeakCharacter(doctor, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3f);
					SwitchState(STATE_PROCEDURE_PATIENT_DRESS);
				}
				else
				{
					CheckSink();
				}
			}
		}
		
		void UpdateStateProcedureIdleAnimationIn()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			AnimModelComponent doctorModel = doctor.GetComponent<AnimModelComponent>();
			
			if (doctorModel.IsIdle())
			{
				// The setup is looked up again here rather than stored, so it follows the same
				// lying-or-sitting choice that UpdateExamStarted made.
				AnimationSetup animationSetup = CheckAnimationSetup();
				
				doctorModel.PlayAnimation(animationSetup.AnimationNameIdle, true);
				SwitchState(STATE_PROCEDURE_IDLE_ANIMATION);
			}
		}
		
		void UpdateStateProcedureIdleAnimation()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			// The parameter is set to 1 on the first pass after one second, so the ouch check runs
			// at most once per pass through this state. The patient only speaks when the
			// discomfort level is above Low.
			if (m_stateData.m_timeInState > 1f && GetParam(PARAM_PATIENT_SAID_OUCH) < 1f)
			{
				SetParam(PARAM_PATIENT_SAID_OUCH, 1);
				if (m_stateData.m_examination.Entry.DiscomfortLevel > SymptomHazard.Low)
				{
					patient.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_OUCH");
				}
				
				
			}
			
			// The exam length is PARAM_PROCEDURE_TIME times the tweakable multiplier, read from
			// the database on every tick. For example, a procedure time of 10 and a multiplier of
			// 1.5 keeps the idle loop running until m_timeInState passes 15 seconds.
			if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME) *  Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_OPTIONAL_EQUIPMENT_MULTIPLIER").Value)
			{
				AnimModelComponent doctorModel = doctor.GetComponent<AnimModelComponent>();
				
				AnimationSetup animationSetup = CheckAnimationSetup();
				
				doctorModel.PlayAnimation(animationSetup.AnimationNameOut, false);
				
				SwitchState(STATE_PROCEDURE_IDLE);
			}
		}

		/// <summary>
		/// The handler for STATE_PROCEDURE_DELAYED. Orientation and animation are set first, and
		/// then ProcedureDelayed decides whether the wait is over.
		/// </summary>
		void SetExaminationOrientation()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			
			AnimModelComponent doctorModel = doctor.GetComponent<AnimModelComponent>();

			BehaviorPatient patientScript = patient.GetComponent<BehaviorPatient>();
			if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				doctorModel.SetDirection(patientScript.GetLyingInteractionOrientation(LyingInteractionPositionsCheck()));
			}
			else
			{
				doctorModel.SetDirection(patientScript.GetFacingInteractionOrientation());	
			}
			doctorModel.PlayAnimation("stand_idle", true);
			ProcedureDelayed();
		}

		void ProcedureDelayed()
		{
			// After five seconds in the delayed state, the patient's angry line is stopped. The
			// exam then resumes through the optional-equipment check, the same way Activate
			// resumes a patient who is ready.
			if (m_stateData.m_timeInState > 5)
			{
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

				SilenceCharacter(patient);
				if (!CheckForOptionalEquipment())
				{
					SwitchState(STATE_PROCEDURE_STARTED);
				}
			}
		}
		
		void UpdateStateGoingToSink()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();

			// The sink walk and use were started by ReserveSink. This state waits for the doctor's
			// walk to end before starting a single use.
			if (!doctor.GetComponent<WalkComponent>().IsBusy())
			{
				doctor.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				SwitchState(STATE_USE_SINK);
			}
		}

		void UpdateStateUseSink()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();

			if (!doctor.GetComponent<UseComponent>().IsBusy())
			{
				// After the sink, CheckEndStep decides between a phone consultation and finishing.
				CheckEndStep();
			}
		}
		
		void UpdateStateConsultation()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			AnimModelComponent doctorModel = doctor.GetComponent<AnimModelComponent>();
			
			// Waits for the phone consultation animation started in CheckEndStep to finish. The
			// doctor then returns to stand_idle before the wrap-up.
			if (doctorModel.IsIdle())
			{
				doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				SwitchState(STATE_PROCEDURE_FINISHED);
			}
		}
		
		/// <summary>
		/// Runs once and ends in STATE_IDLE, which no branch of ScriptUpdate handles. IsIdle then
		/// reports true.
		/// </summary>
		void UpdateStateProcedureFinished()
		{
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			
			// The patient is fully dressed again at the end, whatever dress level was set before.
			// The level still goes through GetTreatedSymptomDressLevel.
			patient.GetComponent<AnimModelComponent>().SetClothingLevel(patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(DressLevel.FULL));
			
			if (m_stateData.m_examination == Database.Instance.GetEntry<GameDBExamination>("EXM_DIFFERENTIAL_DIAGNOSIS"))
			{
				patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.EliminateDiagnoses();
			}
			
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			
			//employee finished the procedure
			SendMessage(employee, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
			// The scene's employee reference is cleared after the message is sent. The local
			// employee variable is kept so that the skill points below still reach the same
			// character.
			m_stateData.m_procedureScene.EmployeeCharacter = null;
			
			//stat lab has different requirements
			patient.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10f));
			// When the procedure names a stat-lab qualification, it is the only skill that gains
			// points. Otherwise points go to any of the required doctor qualifications, and both
			// paths use the same tweakable amount.
			if (m_stateData.GetProcedure().RequiredStatLabQualificationRef != null)
			{
				employee.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(new DatabaseEntryRef<GameDBSkill>[]{m_stateData.GetProcedure().RequiredStatLabQualificationRef}, Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EXAMINATION_SKILL_POINTS").Value);
			}
			else
			{
				employee.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications, Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EXAMINATION_SKILL_POINTS").Value);
			}
			
			SwitchState(STATE_IDLE);
		}
		
		/// <summary>
		/// Sends the doctor to the lying-side position for a hospitalized patient, or else to the
		/// facing tile. The destination floor is always taken from the patient.
		/// </summary>
		void ChooseDoctorsPosition()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent doctorWalk = doctor.GetComponent<WalkComponent>();
			BehaviorPatient patientScript = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
			
			if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				doctorWalk.SetDestination(patientScript.GetLyingInteractionPosition(LyingInteractionPositionsCheck()), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
			}
			else
			{
				doctorWalk.SetDestination(patientScript.GetFacingInteractionPosition(), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
			}
			
		}
		
		AnimationSetup CheckAnimationSetup()
		{
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			
			// && binds tighter than ||, so the lying setup is returned when it exists and the
			// patient is hospitalized, or when there is no sitting setup. For example, a patient
			// who is not hospitalized, on a procedure with no sitting setup, gets the lying setup.
			if (m_stateData.GetProcedure().AnimationSetupLying != null && patient.GetComponent<HospitalizationComponent>().IsHospitalized() || m_stateData.GetProcedure().AnimationSetupSitting == null)
			{
				return m_stateData.GetProcedure().AnimationSetupLying;
			}
			else
			{
				return m_stateData.GetProcedure().AnimationSetupSitting;
			}
		}
		
		/// <summary>
		/// The sink step is used only when the scene supplies a sink in slot SINK. Otherwise the
		/// procedure goes directly to the end step.
		/// </summary>
		void CheckSink()
		{
			if (GetEquipment(SINK) != null)
			{
				ReserveSink();
			}
			else
			{
				CheckEndStep();
			}
		}
		
		void CheckEndStep()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();

			// behavior-specific finishing animation
			if (doctor.GetComponent<BehaviorDoctor>() != null && doctor.GetComponent<BehaviorDoctor>().m_state.m_nextDiagnosticApproach == DiagnosticApproach.AMBIGUOUS)
			{
				SpeakCharacter(doctor, "DIALOGUE_STAFF_QUESTION", "BUBBLE_QUESTION", 3f);
				doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_consult_on_phone", false);
				SwitchState(STATE_PROCEDURE_CONSULTATION);
			}
			else
			{
				SwitchState(STATE_PROCEDURE_FINISHED);
			}
		}
		
		/// <summary>
		/// BottomProcedure is checked before TopProcedure, so a procedure with both flags gets
		/// RIGHT_BOTTOM. With neither flag it gets plain RIGHT.
		/// </summary>
		LyingInteractionPositions LyingInteractionPositionsCheck()
		{
			if (m_stateData.GetProcedure().BottomProcedure)
			{
				return LyingInteractionPositions.RIGHT_BOTTOM;
			}
			else if (m_stateData.GetProcedure().TopProcedure)
			{
				return LyingInteractionPositions.RIGHT_TOP;
			}
			else
			{
				return LyingInteractionPositions.RIGHT;
			}
		}
		
		/// <summary>
		/// A doctor with PERK_COMFORTING spares the patient the discomfort modifier. The perk is
		/// revealed if it is hidden, with the bookmark flag from BehaviorDoctor, or false when the
		/// doctor has no BehaviorDoctor.
		/// </summary>
		void DiscomfortCheck()
		{
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			
			//check for comforting perk
			if (doctor.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_COMFORTING"))
			{
				if (doctor.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_COMFORTING"))
				{
					doctor.GetComponent<PerkComponent>().RevealPerk("PERK_COMFORTING", doctor.GetComponent<BehaviorDoctor>() != null && doctor.GetComponent<BehaviorDoctor>().m_state.m_bookmarked);
				}
			}
			else
			{
				// The modifier comes from the active examination in the patient's procedure queue,
				// not from m_stateData.m_examination.
				patient.GetComponent<MoodComponent>().AddDiscomfortModifier(patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_activeExamination.Entry);
			}
		}

		/// <summary>
		/// The reservation and walk use the scene's EmployeeCharacter. The next state,
		/// STATE_GOING_TO_SINK, waits on the doctor's walk before the sink is used.
		/// </summary>
		void ReserveSink()
		{
			Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			employee.GetComponent<UseComponent>().ReserveObject(GetEquipment(SINK));
			employee.GetComponent<WalkComponent>().SetDestination(GetEquipment(SINK).GetDefaultUsePosition(), GetEquipment(SINK).GetFloorIndex(), MovementType.WALKING);
			SwitchState(STATE_GOING_TO_SINK);
		}
		
		public override bool IsIdle()
		{
			// Reports idle only after UpdateStateProcedureFinished has switched to STATE_IDLE.
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
