/*
 * Runs a chest physical examination as a per-frame state machine that moves a doctor and a patient
 * through walking, undressing, an examination animation sequence, redressing and wrap-up. Activate
 * chooses the first state from three facts: whether the patient is hospitalized, whether they
 * already sit on the bed equipment, and whether doctor and patient are outside the procedure room.
 * ScriptUpdate then dispatches on m_stateData.m_state each frame, and each update method calls
 * SwitchState once its wait condition holds. The patient-dress state is entered twice, and
 * PARAM_PROCEDURE_FINISHED tells the undress pass from the redress-and-finish pass.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class ProcedureScriptExaminationPhysicalChest : ProcedureScript
	{
		// Param
		private const int PARAM_PROCEDURE_FINISHED = 0;
		
		// Equipment
		private const int BED = 0;
		/// <summary>
		/// Equipment slot indices. Activate stores the mobile workstation found for a hospitalized
		/// patient in m_equipment at MOBILE_WORKSTATION, and the waiting states test GetEquipment
		/// with the same index to choose between using the workstation and plain waiting
		/// animations.
		/// </summary>
		private const int MOBILE_WORKSTATION = 1;
		
		 
		/// <summary>
		/// States are plain strings compared with ==, which compares contents in C#. DELAY, IDLE
		/// and STARTED have no branch in ScriptUpdate, so while in them only the timer advances.
		/// </summary>
		public const string STATE_DELAY = "DELAY";
		public const string STATE_IDLE = "IDLE";
		public const string STATE_STARTED = "STARTED";
		public const string STATE_PATIENT_GOING_TO_PROCEDURE = "PATIENT_GOING_TO_PROCEDURE";
		public const string STATE_DOCTOR_GOING_TO_PROCEDURE = "DOCTOR_GOING_TO_PROCEDURE";
		public const string STATE_PROCEDURE_PATIENT_DRESS = "PROCEDURE_PATIENT_DRESS";
		public const string STATE_DOCTOR_GOING_TO_ROOM = "DOCTOR_GOING_TO_ROOM";
		public const string STATE_EMPLOYEE_WAITING_FOR_PATIENT = "EMPLOYEE_WAITING_FOR_PATIENT";
		public const string STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT = "EMPLOYEE_STOPPED_WAITING_FOR_PATIENT";
		public const string STATE_PROCEDURE_DELAYED = "PROCEDURE_DELAYED";
		public const string STATE_PROCEDURE_STARTED = "PROCEDURE_STARTED";
		public const string STATE_PROCEDURE_IDLE = "PROCEDURE_IDLE";
		public const string STATE_PROCEDURE_IDLE_ANIMATION_IN = "PROCEDURE_IDLE_ANIMATION_IN";
		public const string STATE_PROCEDURE_IDLE_ANIMATION = "PROCEDURE_IDLE_ANIMATION";
		public const string STATE_PROCEDURE_CONSULTATION = "PROCEDURE_CONSULTATION";
		public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";
		
		public ProcedureScriptExaminationPhysicalChest()
		{
		}
		
		/// <summary>
		/// Called every frame. It adds deltaTime to m_timeInState before dispatching, so the time
		/// thresholds in the update methods (3, 5, 7 minus skill) are read in the same units as
		/// deltaTime.
		/// </summary>
		public override void ScriptUpdate(float deltaTime)
		{
			m_stateData.m_timeInState += deltaTime;
			
			if( m_stateData.m_state == STATE_PATIENT_GOING_TO_PROCEDURE )
			{
				UpdateStatePatientGoingToProcedure();
			}
			else if( m_stateData.m_state == STATE_DOCTOR_GOING_TO_PROCEDURE )
			{
				UpdateStateDoctorGoingToProcedure();
			}
			else if( m_stateData.m_state == STATE_PROCEDURE_PATIENT_DRESS )
			{
				UpdateStatePatientDress();  
			}
			else if( m_stateData.m_state == STATE_DOCTOR_GOING_TO_ROOM )
			{
				// This state is handled by UpdateStatePatientGoingToRoom, which waits on the
				// doctor's walk rather than the patient's.
				UpdateStatePatientGoingToRoom();
			}
			else if( m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_PATIENT )
			{
				UpdateStateEmployeeWaitingForPatient();
			}
			else if( m_stateData.m_state == STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT )
			{
				UpdateStateEmployeeStoppedWaitingForPatient();
			}
			else if( m_stateData.m_state == STATE_PROCEDURE_DELAYED )
			{
				// The delayed state re-applies the doctor's facing and idle animation every frame,
				// and ProcedureDelayed inside it runs the timer that ends the delay.
				SetExaminationOrientation();
			}
			else if( m_stateData.m_state == STATE_PROCEDURE_STARTED )
			{
				UpdateExamStarted();
			}
			else if( m_stateData.m_state == STATE_PROCEDURE_IDLE )
			{
				UpdateStateProcedureIdle();
			}
			else if( m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION_IN )
			{
				UpdateStateProcedureIdleAnimationIn();
			}
			else if( m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION )
			{
				UpdateStateProcedureIdleAnimation();
			}
			else if( m_stateData.m_state == STATE_PROCEDURE_CONSULTATION )
			{
				UpdateStateConsultation();
			}
			else if( m_stateData.m_state == STATE_PROCEDURE_FINISHED )
			{
				UpdateStateProcedureFinished();
			}
		}
		
		/// <summary>
		/// Sends the override message to the doctor first, applies the discomfort check once, and
		/// then picks the entry state. For a non-hospitalized patient who must still reach the bed,
		/// that state is PATIENT_GOING_TO_PROCEDURE. For a hospitalized patient it is
		/// DOCTOR_GOING_TO_ROOM or PATIENT_GOING_TO_PROCEDURE. Otherwise the patient is told to
		/// dress at once.
		/// </summary>
		public override void Activate()
		{
			GLib.Entity e_doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			GLib.Entity e_patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			SendMessage( e_doctor, new Message( Messages.OVERRIDE_BY_PROCEDURE_SCRIPT ));
			
			WalkComponent wc_patient = e_patient.GetComponent<WalkComponent>();
			
			DiscomfortCheck();
			
			// For outpatients the procedure room becomes the doctor's home room, and this script
			// is registered as the room's current procedure owner. When the home room is null, the
			// room already in the scene is left as it is.
			if (!e_patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				Room room = e_doctor.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
				if( room != null )
				{
					m_stateData.m_procedureScene.m_room = room;
					room.m_roomPersistentData.m_currentProcedureOwner = this;
				}
			}

			TileObject bed = GetEquipment(BED);

			if( bed == null)
				Debug.LogWarning("No bed for patient to sit on");
            
			// The patient walks to the bed only when a bed exists, they are not already on it, and
			// they are not hospitalized. A missing bed only logs a warning and falls through to
			// the later branches.
			if (bed != null && !wc_patient.IsSittingOn(bed) && !e_patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				wc_patient.GoSit( bed ,MovementType.WALKING );
				SpeakCharacter( e_doctor, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_EXAM_BED", -1.0f );
				SwitchState( STATE_PATIENT_GOING_TO_PROCEDURE );
			}
			else if( e_patient.GetComponent<HospitalizationComponent>().IsHospitalized() )
			{
				// Doctor and patient rooms are looked up from their current tile and floor, so
				// that they can be compared with the procedure room stored in the scene.
				Room doctor_room = MapScriptInterface.Instance.GetRoomAt(e_doctor.GetComponent<WalkComponent>().GetCurrentTile(), e_doctor.GetComponent<WalkComponent>().GetFloorIndex());
				Room patient_room = MapScriptInterface.Instance.GetRoomAt(e_patient.GetComponent<WalkComponent>().GetCurrentTile(), e_patient.GetComponent<WalkComponent>().GetFloorIndex());
				Room procedure_room = m_stateData.m_procedureScene.m_room.GetEntity();
				
				if( procedure_room != null )
				{
					m_stateData.m_procedureScene.m_room = procedure_room;
					procedure_room.m_roomPersistentData.m_currentProcedureOwner = this;
				}
				
				if( procedure_room != null )
				{
				// If either person stands outside the procedure room, the doctor is sent into it
				// first. A doctor who is already there with the patient skips straight to
				// PATIENT_GOING_TO_PROCEDURE.
				if((doctor_room != procedure_room) || (patient_room != procedure_room))
				{
					// The workstation is searched from the patient's tile inside the procedure
					// room with staff access. When one is found, it is stored in the
					// MOBILE_WORKSTATION slot, walked to at its default use position and reserved
					// for the doctor.
					TileObject workstation = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(e_patient, null, wc_patient.GetCurrentTile(), procedure_room,"mobile_workstation", AccessRights.STAFF, false, null, false);
					
					if( workstation != null )
					{
						m_stateData.m_procedureScene.m_equipment[ MOBILE_WORKSTATION ] = workstation;
						e_doctor.GetComponent<WalkComponent>().SetDestination(workstation.GetDefaultUsePosition(), workstation.GetFloorIndex(),MovementType.WALKING);
						e_doctor.GetComponent<UseComponent>().ReserveObject(workstation);
					}
					else
					{
						// With no free workstation, the doctor walks to a random free staff
						// position in the procedure room, and the later states fall back to the
						// stand_wait animation.
						e_doctor.GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomFreePosition(procedure_room, AccessRights.STAFF), procedure_room.GetFloorIndex(), MovementType.WALKING);
					}
						
					SwitchState(STATE_DOCTOR_GOING_TO_ROOM);
				}
				else
				{
					SwitchState( STATE_PATIENT_GOING_TO_PROCEDURE );
				}
				}
				else
				{
					// A hospitalized patient whose scene has no procedure room goes straight to
					// the patient-walk state. That state only waits for the patient's walk
					// component to become free.
					SwitchState( STATE_PATIENT_GOING_TO_PROCEDURE);
				}
				
			}
			else
			{
				// Reached when the patient is not hospitalized and either there is no bed or they
				// already sit on it. The 3.0 bubble duration matches the 3-second wait in
				// UpdateStatePatientDress.
				SpeakCharacter( e_doctor, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3.0f );
				SwitchState( STATE_PROCEDURE_PATIENT_DRESS );
			}
		}

		/// <summary>
		/// Waits until the doctor's walk finishes. Then EmployeeCharacter either uses the reserved
		/// workstation until interrupted or plays stand_wait while the patient's stretcher is still
		/// in motion.
		/// </summary>
		private void UpdateStatePatientGoingToRoom()
		{
			GLib.Entity e_doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			
			WalkComponent wc_doctor = e_doctor.GetComponent<WalkComponent>();
			
			if( !wc_doctor.IsBusy() )
			{
				GLib.Entity e_employee = m_stateData.m_procedureScene.EmployeeCharacter;
				AnimModelComponent anim_component = e_employee.GetComponent<AnimModelComponent>();
				
				if( GetEquipment( MOBILE_WORKSTATION ) == null )
				{
					anim_component.PlayAnimation("stand_wait");
				}
				else
				{
					e_employee.GetComponent<UseComponent>().Activate( UseComponentMode.UNTIL_INTERRUPTED);
				}
				
				SwitchState( STATE_EMPLOYEE_WAITING_FOR_PATIENT );
			}
		}
		/// <summary>
		/// The wait ends when the patient's StretcherComponent reports idle. The workstation use
		/// started in UpdateStatePatientGoingToRoom is interrupted here, because it runs in
		/// UNTIL_INTERRUPTED mode.
		/// </summary>
		private void UpdateStateEmployeeWaitingForPatient()
		{
			StretcherComponent stretcher_component = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<StretcherComponent>();
			
			if( stretcher_component.IsIdle() )
			{
				GLib.Entity e_employee = m_stateData.m_procedureScene.EmployeeCharacter;
				
				if( GetEquipment( MOBILE_WORKSTATION ) != null )
				{
					e_employee.GetComponent<UseComponent>().Interrupt();
				}
				SwitchState( STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT );
			}
		}
		
		/// <summary>
		/// After an interrupt, the workstation case waits for the employee's animation to go idle,
		/// and the no-workstation case waits for the UseComponent to stop being busy. Both then
		/// hand over to the patient-walk state.
		/// </summary>
		private void UpdateStateEmployeeStoppedWaitingForPatient()
		{
			GLib.Entity e_employee = m_stateData.m_procedureScene.EmployeeCharacter;
			
			if( GetEquipment( MOBILE_WORKSTATION ) != null )
			{
				AnimModelComponent anim_component = e_employee.GetComponent<AnimModelComponent>();
				
				if( anim_component.IsIdle() )
				{
					SwitchState( STATE_PATIENT_GOING_TO_PROCEDURE );
				}
			}
			else if( !e_employee.GetComponent<UseComponent>().IsBusy() )
			{
				SwitchState( STATE_PATIENT_GOING_TO_PROCEDURE );
			}
		}
		
		private void UpdateStatePatientGoingToProcedure()
		{
			GLib.Entity e_doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			GLib.Entity e_patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			
			WalkComponent wc_patient = e_patient.GetComponent<WalkComponent>();
			
			// Once the patient's walk component is free, the doctor's current bubble is silenced
			// and replaced by the dress order.
			if( !wc_patient.IsBusy() )
			{
				SilenceCharacter( e_doctor );
				SpeakCharacter( e_doctor, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3.0f );
				SwitchState( STATE_PROCEDURE_PATIENT_DRESS );
			}
		}
		
		private void UpdateStatePatientDress()
		{
			// Strictly more than 3 seconds must pass in this state before clothing changes.
			if( m_stateData.m_timeInState > 3.0f )
			{
				GLib.Entity e_patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				
				SilenceCharacter(e_patient);
				
				// A patient counts as bandaged when the main symptom is treated, the condition's
				// entry is marked fully bandaged, and the patient is in their own bed. In that
				// case both dress passes leave clothing untouched.
				bool bandaged = e_patient.GetComponent<BehaviorPatient>().MainSymptomTreated() && e_patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.FullyBandaged && e_patient.GetComponent<HospitalizationComponent>().IsInOwnBed();
				// The first pass (param still below 1) undresses to the procedure's DressLevel and
				// sends the doctor to the patient. The second pass, after UpdateStateProcedureIdle
				// sets the param to 1, redresses to DressLevelAfter and goes to CheckEndStep.
				if( GetParam( PARAM_PROCEDURE_FINISHED ) < 1.0f )
				{
					if (!bandaged)
					{
						e_patient.GetComponent<AnimModelComponent>().SetClothingLevel(e_patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(m_stateData.GetProcedure().DressLevel, false));
					}
					ChooseDoctorsPosition();
					SwitchState( STATE_DOCTOR_GOING_TO_PROCEDURE );
				}
				else
				{
					if (!bandaged)
					{
						e_patient.GetComponent<AnimModelComponent>().SetClothingLevel(e_patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(m_stateData.GetProcedure().DressLevelAfter, false));
					}
					CheckEndStep();
				}
			}
		}
		
		private void UpdateStateDoctorGoingToProcedure()
		{
			GLib.Entity e_doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			
			WalkComponent wc_doctor = e_doctor.GetComponent<WalkComponent>();
			
			// When the doctor arrives, they face the right side of a lying hospitalized patient,
			// or the front of a seated one. This matches the destination chosen in
			// ChooseDoctorsPosition.
			if( !wc_doctor.IsBusy() ) 
			{
				GLib.Entity e_patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				PerkComponent patient_perk_comp = e_patient.GetComponent<PerkComponent>();
				AnimModelComponent anim_model = e_doctor.GetComponent<AnimModelComponent>();
				BehaviorPatient behavior_patient = e_patient.GetComponent<BehaviorPatient>();
				
				anim_model.PlayAnimation("stand_idle");
				
				if (e_patient.GetComponent<HospitalizationComponent>().IsHospitalized())
				{
					anim_model.SetDirection( behavior_patient.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT) );
				}
				else
				{
					anim_model.SetDirection(behavior_patient.GetFacingInteractionOrientation() );
				}

				// An aggressive patient delays the exam through PROCEDURE_DELAYED. The angry
				// bubble has a -1 duration, and ProcedureDelayed silences it when the delay ends.
				if( patient_perk_comp.m_perkSet.HasPerk("PERK_AGGRESSIVE") )
				{
					SpeakCharacter( e_patient, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE", -1.0f );
					SwitchState( STATE_PROCEDURE_DELAYED );
				}
				else
				{
					SwitchState( STATE_PROCEDURE_STARTED );
				}
			}
		}

		/// <summary>
		/// Plays the chosen setup's intro animation once and shows the examination's icon bubble.
		/// The last SwitchState leaves the script in PROCEDURE_IDLE_ANIMATION_IN, which waits for
		/// the intro to end.
		/// </summary>
		private void UpdateExamStarted()
		{
			GLib.Entity e_doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			AnimModelComponent anim_model = e_doctor.GetComponent<AnimModelComponent>();
			AnimationSetup animationSetup = CheckAnimationSetup();
			anim_model.PlayAnimation(animationSetup.AnimationNameIn, false);
			SwitchState(STATE_PROCEDURE_IDLE_ANIMATION);
			SilenceCharacter(e_doctor);
			SpeakCharacter( e_doctor, "DIALOGUE_STAFF_ORDER_PATIENT", m_stateData.m_examination.Entry.IconIndex,-1.0f );
			SwitchState( STATE_PROCEDURE_IDLE_ANIMATION_IN );
		}
		
		private void UpdateStateProcedureIdleAnimationIn()
		{
			GLib.Entity e_doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			AnimModelComponent anim_model = e_doctor.GetComponent<AnimModelComponent>();
			// The intro animation has finished once the model reports idle. The doctor's clothing
			// then switches to DOCTOR_NO_STETHOSCOPE and the looping idle exam animation starts.
			if(  anim_model.IsIdle() )
			{
				e_doctor.GetComponent<AnimModelComponent>().SetClothingLevel( DressLevel.DOCTOR_NO_STETHOSCOPE );
				AnimationSetup animationSetup = CheckAnimationSetup();
				anim_model.PlayAnimation(animationSetup.AnimationNameIdle, true);
				SwitchState(STATE_PROCEDURE_IDLE_ANIMATION);
			}
		}
		
		private void UpdateStateProcedureIdleAnimation()
		{
			GLib.Entity e_doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			float doctor_skill_level = m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<EmployeeComponent>().GetSkillLevel( "SKILL_DOC_QUALIF_GENERAL_MEDICINE" );
			// Exam length shrinks with general medicine skill. Skill 2 gives more than 5 seconds,
			// and skill 5 gives more than 2 seconds. At skill 7 or above the threshold is 0 or
			// less, so the exam ends on the next frame.
			float skill_duration_mod = 7 - doctor_skill_level;
			
			if( m_stateData.m_timeInState > skill_duration_mod )
			{
				AnimModelComponent anim_model = e_doctor.GetComponent<AnimModelComponent>();
				// Full clothing is restored when the exam ends, and the outro animation plays
				// once. PROCEDURE_IDLE then waits for the outro to finish.
				anim_model.SetClothingLevel( DressLevel.FULL );
				AnimationSetup animationSetup = CheckAnimationSetup();
				anim_model.PlayAnimation(animationSetup.AnimationNameOut, false);
				SwitchState( STATE_PROCEDURE_IDLE );
			}
		}
		
		private void UpdateStateProcedureIdle()
		{
			GLib.Entity e_doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			
			// After the outro, the finished flag is set to 1 before PATIENT_DRESS is re-entered,
			// so that the dress state takes its redress branch instead of sending the doctor back.
			if( e_doctor.GetComponent<AnimModelComponent>().IsIdle() )
			{
				e_doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle");
				
				SilenceCharacter( e_doctor );
				
				SetParam( PARAM_PROCEDURE_FINISHED, 1.0f );
				
				GLib.Entity e_patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				SpeakCharacter( e_doctor, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3.0f );
				SwitchState( STATE_PROCEDURE_PATIENT_DRESS );
			}
		}
		
		private void UpdateStateConsultation()
		{
			// Uses EmployeeCharacter, the same entity CheckEndStep started the phone animation on.
			// The non-looping phone animation ends when the model reports idle.
			GLib.Entity e_doctor = m_stateData.m_procedureScene.EmployeeCharacter;
			
			AnimModelComponent anim_model = e_doctor.GetComponent<AnimModelComponent>();
			
			if( anim_model.IsIdle() )
			{
				e_doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle");
				SwitchState( STATE_PROCEDURE_FINISHED);
			}
		}
		
		private void UpdateStateProcedureFinished()
		{
			GLib.Entity e_doctor = m_stateData.m_procedureScene.Doctor.GetEntity();

			GLib.Entity e_patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			// The patient gets a boredom reduction of 10, and the doctor is notified of completion
			// before the scene's doctor reference is cleared. After that, Doctor.GetEntity() is no
			// longer used by this script.
			e_patient.GetComponent<BehaviorPatient>().ReceiveMessage( new Message( Messages.BOREDOM_REDUCED, 10.0f ) );
			SendMessage( e_doctor, new Message( Messages.DOCTOR_FINISHED_PROCEDURE ));
			
			m_stateData.m_procedureScene.Doctor = (GLib.Entity)null;

			SwitchState( STATE_IDLE );
		}
		
		/// <summary>
		/// Runs every frame of PROCEDURE_DELAYED. The facing uses the same lying-right or facing
		/// orientation as UpdateStateDoctorGoingToProcedure.
		/// </summary>
		private void SetExaminationOrientation()
		{
			GLib.Entity e_doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			GLib.Entity e_patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			AnimModelComponent anim_model = e_doctor.GetComponent<AnimModelComponent>();
			BehaviorPatient behavior_patient = e_patient.GetComponent<BehaviorPatient>();
			
			if (e_patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				anim_model.SetDirection( behavior_patient.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT) );
			}
			else
			{
				anim_model.SetDirection(behavior_patient.GetFacingInteractionOrientation() );
			}
			anim_model.PlayAnimation("stand_idle");
			ProcedureDelayed();
		}
		
		private void ProcedureDelayed()
		{
			// The delay lasts more than 5 seconds of time in state, after which the patient's
			// angry bubble is silenced and the exam starts.
			if( m_stateData.m_timeInState > 5.0f )
			{
				GLib.Entity e_patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				SilenceCharacter( e_patient );
				SwitchState( STATE_PROCEDURE_STARTED );
			}
		}
		
		private void CheckEndStep()
		{
			GLib.Entity e_employee = m_stateData.m_procedureScene.EmployeeCharacter;
			// A consultation step happens only when the employee has a BehaviorDoctor whose next
			// diagnostic approach is AMBIGUOUS. In every other case, including an employee without
			// BehaviorDoctor, the procedure finishes at once.
			if( e_employee.GetComponent<BehaviorDoctor>() != null && e_employee.GetComponent<BehaviorDoctor>().m_state.m_nextDiagnosticApproach == DiagnosticApproach.AMBIGUOUS )
			{
				SpeakCharacter( e_employee, "DIALOGUE_STAFF_QUESTION", "BUBBLE_QUESTION", 3.0f );
				e_employee.GetComponent<AnimModelComponent>().PlayAnimation("stand_consult_on_phone", false);
				SwitchState( STATE_PROCEDURE_CONSULTATION);
			}
			else
			{
				SwitchState( STATE_PROCEDURE_FINISHED );
			}
		}		
		
		private void DiscomfortCheck()
		{
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			GLib.Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			
			// A doctor with the comforting perk spares the patient the discomfort modifier, and a
			// hidden instance of the perk is revealed. Without the perk, discomfort is added from
			// the patient's active examination entry.
			if( doctor.GetComponent<PerkComponent>().m_perkSet.HasPerk( "PERK_COMFORTING" ) )
			{
				if( doctor.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk( "PERK_COMFORTING" ) )
				{
					doctor.GetComponent<PerkComponent>().RevealPerk( "PERK_COMFORTING", doctor.GetComponent<BehaviorDoctor>() != null && doctor.GetComponent<BehaviorDoctor>().m_state.m_bookmarked );
				}
			}
			else
			{
				patient.GetComponent<MoodComponent>().AddDiscomfortModifier( patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_activeExamination.Entry );
			}
		}
		
		/// <summary>
		/// Sends the doctor to the right-side lying interaction position for hospitalized patients,
		/// or to the facing position otherwise. Both use the patient's floor index.
		/// </summary>
		private void ChooseDoctorsPosition()
		{
			GLib.Entity e_doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			GLib.Entity e_patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent wc_doctor = e_doctor.GetComponent<WalkComponent>();
			BehaviorPatient behavior_patient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
			
			if (e_patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				wc_doctor.SetDestination(behavior_patient.GetLyingInteractionPosition(LyingInteractionPositions.RIGHT), e_patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
			}
			else
			{
				wc_doctor.SetDestination(behavior_patient.GetFacingInteractionPosition(), e_patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
			}
		}
		
		private AnimationSetup CheckAnimationSetup()
		{
			GLib.Entity e_patient = m_stateData.GetProcedure() != null ? m_stateData.m_procedureScene.m_patient.GetEntity() : m_stateData.m_procedureScene.m_patient.GetEntity();
			// The lying setup is returned when it exists and the patient is hospitalized, or
			// whenever no sitting setup exists. For example, a hospitalized patient with both
			// setups gets lying, and an outpatient with both gets sitting.
			if ( (m_stateData.GetProcedure().AnimationSetupLying != null && e_patient.GetComponent<HospitalizationComponent>().IsHospitalized()) || m_stateData.GetProcedure().AnimationSetupSitting == null)
				return m_stateData.GetProcedure().AnimationSetupLying;
			return m_stateData.GetProcedure().AnimationSetupSitting;
		}
		
		/// <summary>
		/// Reports idle only in STATE_IDLE, which UpdateStateProcedureFinished enters as its last
		/// step.
		/// </summary>
		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
