/*
 * Runs one examination that uses a bed and a piece of equipment, as a state machine keyed by
 * strings. Activate chooses the procedure room, computes the skill and duration parameters, and
 * picks the first state; ScriptUpdate then runs one handler per tick for the current state. The
 * employee goes to the equipment twice. On the first trip, while PARAM_PROCEDURE_FINISHED is below
 * 1, they walk on to the patient and perform the animated procedure. On the second trip they may
 * visit a biohazard bin, register a lab test, wash at a sink and consult before finishing.
 * Handlers share m_stateData, the numbered params and the equipment slots. Most handlers advance
 * only after a walk, use or animation goes idle, or after a timer in m_timeInState passes.
 */
using UnityEngine;

namespace Solrelix
{
	/// <summary>
	/// Hospitalized patients are examined where they lie, and the employee may first wait at a
	/// mobile workstation. Other patients are walked to the BED or told to sit on it. Doctors and
	/// lab specialists differ in where their skill comes from, which finish message they get, and
	/// whether they can consult by phone.
	/// </summary>
	public class ProcedureScriptExaminationGeneralEquipment : ProcedureScript
	{
		/// <summary>
		/// ScriptUpdate compares these names with string equality. STATE_IDLE has no branch there,
		/// so an idle script only accumulates time, and IsIdle reports that state.
		/// </summary>
		public const string STATE_DELAY                                  = "DELAY";
		public const string STATE_IDLE                                   = "IDLE";
		public const string STATE_STARTED                                = "STARTED";
		/// <summary>
		/// Entered for an outpatient who is not yet on an existing bed, when the employee is not a
		/// lab specialist. After 2 seconds the patient is sent to sit.
		/// </summary>
		public const string STATE_EMPLOYEE_ORDERING_PATIENT_SIT          = "EMPLOYEE_ORDERING_PATIENT_SIT";
		/// <summary>
		/// Waits for the patient's walk to end. Lab specialists then lay the patient on the bed's
		/// transport point.
		/// </summary>
		public const string STATE_PATIENT_GOING_TO_PROCEDURE             = "PATIENT_GOING_TO_PROCEDURE";
		/// <summary>
		/// The employee walks to the patient's lying or facing interaction position. On arrival,
		/// the patient's dress level decides between PATIENT_DRESS and ORDERING_PATIENT.
		/// </summary>
		public const string STATE_EMPLOYEE_GOING_TO_PROCEDURE            = "EMPLOYEE_GOING_TO_PROCEDURE";
		/// <summary>
		/// Used for an inpatient when the employee or the patient is outside the procedure room.
		/// The employee walks to a mobile workstation if one is free, otherwise to the main
		/// equipment, and then waits.
		/// </summary>
		public const string STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT    = "EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT";
		/// <summary>
		/// Shared by the walk to the equipment and the walk to the biohazard bin. Whichever object
		/// was reserved is used once on arrival.
		/// </summary>
		public const string STATE_EMPLOYEE_GOING_TO_CABINET              = "EMPLOYEE_GOING_TO_CABINET";
		public const string STATE_EMPLOYEE_USING_CABINET                 = "EMPLOYEE_USING_CABINET";
		/// <summary>
		/// Left once the patient's StretcherComponent reports idle.
		/// </summary>
		public const string STATE_EMPLOYEE_WAITING_FOR_PATIENT           = "EMPLOYEE_WAITING_FOR_PATIENT";
		public const string STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT   = "EMPLOYEE_STOPPED_WAITING_FOR_PATIENT";
		/// <summary>
		/// Used before the procedure to change into DressLevel and after it to change into
		/// DressLevelAfter. PARAM_PROCEDURE_FINISHED tells the two uses apart.
		/// </summary>
		public const string STATE_PROCEDURE_PATIENT_DRESS                = "PROCEDURE_PATIENT_DRESS";
		public const string STATE_EMPLOYEE_ORDERING_PATIENT              = "EMPLOYEE_ORDERING_PATIENT";
		/// <summary>
		/// Entered when the patient has the aggressive perk. It holds the start for 5 seconds.
		/// </summary>
		public const string STATE_PROCEDURE_DELAYED                      = "PROCEDURE_DELAYED";
		public const string STATE_PROCEDURE_STARTED                      = "PROCEDURE_STARTED";
		/// <summary>
		/// IDLE_ANIMATION_IN plays the in clip, and IDLE_ANIMATION loops the idle clip until
		/// PARAM_PROCEDURE_TIME passes. PROCEDURE_IDLE waits for the out clip, then marks the
		/// procedure finished.
		/// </summary>
		public const string STATE_PROCEDURE_IDLE                         = "PROCEDURE_IDLE";
		public const string STATE_PROCEDURE_IDLE_ANIMATION_IN            = "PROCEDURE_IDLE_ANIMATION_IN";
		public const string STATE_PROCEDURE_IDLE_ANIMATION               = "PROCEDURE_IDLE_ANIMATION";
		/// <summary>
		/// Reached only from CheckEndStep, when a doctor's next diagnostic approach is AMBIGUOUS.
		/// </summary>
		public const string STATE_PROCEDURE_CONSULTATION                 = "PROCEDURE_CONSULTATION";
		/// <summary>
		/// Sink states run only when the SINK slot holds an object; CheckSink otherwise skips them.
		/// </summary>
		public const string STATE_GOING_TO_SINK                          = "GOING_TO_SINK"; 
		public const string STATE_USE_SINK                               = "USE_SINK";                
		/// <summary>
		/// Runs a single tick of wrap-up and then drops to STATE_IDLE.
		/// </summary>
		public const string STATE_PROCEDURE_FINISHED                     = "PROCEDURE_FINISHED";

		// Parameters
		private const int PARAM_PROCEDURE_FINISHED      = 0;
		/// <summary>
		/// Indexes passed to SetParam and GetParam. Flags are stored as floats and count as set
		/// once they reach 1.0. PARAM_PROCEDURE_FINISHED turns to 1 in UpdateStateProcedureIdle.
		/// Skill is written in Activate from the doctor or lab qualification.
		/// </summary>
		private const int PARAM_EMPLOYEE_SKILL          = 1;
		/// <summary>
		/// Seconds the idle animation loops, derived in Activate from GetActionTime with base 20
		/// and the skill level.
		/// </summary>
		private const int PARAM_PROCEDURE_TIME          = 2;
		/// <summary>
		/// Set to 1 when the biohazard bin is visited. Later returns from an object use then skip
		/// the bin.
		/// </summary>
		private const int PARAM_EQUIPMENT_RETURNED      = 3;
		/// <summary>
		/// Set once the patient has spoken during the idle animation, so the line is played only
		/// once.
		/// </summary>
		private const int PARAM_PATIENT_SAID_OUCH       = 4;

		// Equipment indexes
		private const int BED               = 0;
		/// <summary>
		/// Slots passed to GetEquipment. EQUIPMENT is the examined device that the state names call
		/// the cabinet.
		/// </summary>
		private const int EQUIPMENT         = 1;
		/// <summary>
		/// This slot may be empty; CheckSink then goes straight to CheckEndStep.
		/// </summary>
		private const int SINK              = 2;
		/// <summary>
		/// Activate writes a found workstation into this slot of m_equipment. Later states branch
		/// on whether GetEquipment(MOBILE_WORKSTATION) is null.
		/// </summary>
		private const int MOBILE_WORKSTATION = 3;

		public ProcedureScriptExaminationGeneralEquipment() {}

		/// <summary>
		/// Time is added before dispatch, so a threshold test sees this tick's delta. For example,
		/// with m_timeInState at 1.8 and deltaTime 0.3, the sit handler sees 2.1 and fires on this
		/// tick rather than the next. Each call runs at most one handler.
		/// </summary>
		public override void ScriptUpdate( float deltaTime )
		{
			m_stateData.m_timeInState += deltaTime;
			
			// Handlers below dereference EmployeeCharacter, so a missing employee forces the
			// script to IDLE and the error is logged on the patient. STATE_IDLE is excluded
			// because UpdateStateProcedureFinished clears EmployeeCharacter for doctors before
			// switching to IDLE.
			if ( m_stateData.m_procedureScene.EmployeeCharacter == null && m_stateData.m_state != STATE_IDLE )
			{
				m_stateData.m_procedureScene.m_patient.GetEntity().LogError( "Cleared a broken employee in ProcedureScriptExaminationGeneralEquipment" );
				SwitchState( STATE_IDLE );
			}

			if ( m_stateData.m_state == STATE_PROCEDURE_STARTED )
			{
				UpdateProcedureStarted();
			}
			else if ( m_stateData.m_state == STATE_EMPLOYEE_ORDERING_PATIENT_SIT )
			{
				UpdateStateEmployeeOrderingPatientSit();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_DELAYED)
			{
				// The delayed state is driven through SetExaminationOrientation. It re-faces the
				// employee every tick and then calls ProcedureDelayed, which checks the 5-second
				// timeout.
				SetExaminationOrientation();
			}
			else if (m_stateData.m_state == STATE_PATIENT_GOING_TO_PROCEDURE)
			{
				UpdateStatePatientGoingToProcedure();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT )
			{
				UpdateStateEmployeeGoingToEquipmentToWait();
			}
			else if ( m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_CABINET )
			{
				UpdateStateEmployeeGoingToCabinet();
			}
			else if ( m_stateData.m_state == STATE_EMPLOYEE_USING_CABINET )
			{
				UpdateStateEmployeeUsingCabinet();
			}
			else if ( m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_PATIENT )
			{
				UpdateStateEmployeeWaitingForPatient();
			}
			else if ( m_stateData.m_state == STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT )
			{
				UpdateStateEmployeeStoppedWaitingForPatient();
			}
			else if ( m_stateData.m_state == STATE_EMPLOYEE_GOING_TO_PROCEDURE )
			{
				UpdateStateEmployeeGoingToProcedure();
			}
			else if ( m_stateData.m_state == STATE_PROCEDURE_PATIENT_DRESS )
			{
				UpdateStatePatientDress();
			}
			else if ( m_stateData.m_state == STATE_EMPLOYEE_ORDERING_PATIENT )
			{
				UpdateStateEmployeeOrderingPatient();
			}
			else if ( m_stateData.m_state == STATE_PROCEDURE_IDLE )
			{
				UpdateStateProcedureIdle();
			}
			else if ( m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION_IN )
			{
				UpdateStateProcedureIdleAnimationIn();
			}
			else if ( m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION )
			{
				UpdateStateProcedureIdleAnimation();
			}
			else if ( m_stateData.m_state == STATE_PROCEDURE_CONSULTATION )
			{
				UpdateStateConsultation();
			
			}
			else if ( m_stateData.m_state == STATE_GOING_TO_SINK )
			{
				UpdateStateGoingToSink();
			}
			else if ( m_stateData.m_state == STATE_USE_SINK )
			{
				UpdateStateUseSink();
			}			
			else if ( m_stateData.m_state == STATE_PROCEDURE_FINISHED )
			{
				UpdateStateProcedureFinished();
			}
		}

		/// <summary>
		/// Expects EmployeeCharacter and the BED slot to be set, since both are dereferenced here
		/// without checks. It assigns the room, announces control to the employee, stores the skill
		/// and time params, and picks the first state.
		/// </summary>
		public override void Activate()
		{
			// The room that holds the bed becomes the procedure room for hospitalized patients.
			Room objectRefRoom = MapScriptInterface.Instance.GetRoomAt( GetEquipment( BED ).m_state.m_position, GetEquipment( BED ).GetFloorIndex());
			
			// The `is var` pattern always matches and only binds the room. The warning appears
			// only when the workplace room exists, differs from the bed's room, and is not an
			// on-call room. Execution continues in every case.
			if ( MapScriptInterface.Instance.GetRoomAt(
				 m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().m_state.m_workPlacePosition ,
				 m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().m_state.m_workPlaceFloorIndex) is var employeeRefRoom
				 && ( objectRefRoom != employeeRefRoom )
				 && ( employeeRefRoom != null )
				 && ( employeeRefRoom.m_roomPersistentData.m_roomType != Database.Instance.GetEntry<GameDBRoomType>( "ROOM_TYPE_ON_CALL_ROOM" ) ) )
			{
				Debug.LogWarning( "Wrong room, wrong object!" ); 
			}

			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			
			// Outpatients are examined in the employee's home room, inpatients in the bed's room.
			// The chosen room records this script as its procedure owner. If that room is null,
			// m_room is not changed.
			if ( patient.GetComponent<HospitalizationComponent>().IsHospitalized() == false )
			{
				Room employeeHomeRoom = employee.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
				
				if ( employeeHomeRoom != null )
				{
					m_stateData.m_procedureScene.m_room = employeeHomeRoom;
					employeeHomeRoom.m_roomPersistentData.m_currentProcedureOwner = this;
				}
			}
			else
			{
				if ( objectRefRoom != null )
				{
					m_stateData.m_procedureScene.m_room = objectRefRoom;
					objectRefRoom.m_roomPersistentData.m_currentProcedureOwner = this;
				}
			}
			
			// Only logs. A doctor that is Idle, FinishedProcedure or GoingToWorkPlace passes, and
			// employees without BehaviorDoctor skip the check.
			if ( ( employee.GetComponent<BehaviorDoctor>() != null ) &&
			   ( ( employee.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.Idle ) &&
			     ( employee.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.FinishedProcedure ) &&
			     ( employee.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.GoingToWorkPlace ) ) )
			{
				employee.LogError( "Doctor is in a wrong state: " + employee.GetComponent<BehaviorDoctor>().m_state.m_doctorState );
			}

			// Tells the employee that this script now controls it, before any walking is ordered
			// below.
			SendMessage( employee, new Message( Messages.OVERRIDE_BY_PROCEDURE_SCRIPT ) );
			DiscomfortCheck();

			// Skill defaults to 1.0 when the employee is neither a doctor nor a lab specialist.
			// For a doctor, it is the Doctor entity's level in any required qualification. For a
			// lab specialist, it is the level in the single lab qualification. If both behaviors
			// exist, the lab value is computed second and wins.
			float skillLevel = 1.0f;
			if ( employee.GetComponent< BehaviorDoctor >() != null )
			{
				skillLevel = m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<EmployeeComponent>().GetAnyApplicableSkillLevel( m_stateData.GetProcedure().RequiredDoctorQualifications );
				SetParam( PARAM_EMPLOYEE_SKILL, skillLevel );
			}

			if ( employee.GetComponent<BehaviorLabSpecialist>() != null )
			{
				skillLevel = m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().GetSkillLevel( m_stateData.GetProcedure().RequiredStatLabQualificationRef.Entry );
				SetParam( PARAM_EMPLOYEE_SKILL, skillLevel );
			}

			// The result is stored so that UpdateStateProcedureIdleAnimation can compare
			// m_timeInState against it.
			SetParam( PARAM_PROCEDURE_TIME, GetActionTime( employee, 20, skillLevel ) );

			WalkComponent procedureCharacterWalkComponent = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>();
			TileObject examinationBed = GetEquipment(BED);

			// Picks the first state. Lab specialists send an outpatient to the bed or wait for an
			// inpatient's stretcher. For other employees, an outpatient not sitting on an existing
			// bed is ordered to sit, and an inpatient outside the procedure room triggers the
			// waiting walk. Everyone else goes straight to the equipment.
			if ( employee.GetComponent<BehaviorLabSpecialist>() != null ) 
			{
				if ( patient.GetComponent<HospitalizationComponent>().IsHospitalized() == false )
				{
					// Unlike the doctor path, the patient is sent to the bed at once, with no
					// spoken order and no 2-second wait.
					procedureCharacterWalkComponent.GoSit(GetEquipment(BED), MovementType.WALKING);
					SwitchState( STATE_PATIENT_GOING_TO_PROCEDURE );
				}
				else
				{
					SwitchState( STATE_EMPLOYEE_WAITING_FOR_PATIENT );
				}
			}
			else if ( examinationBed != null && procedureCharacterWalkComponent.IsSittingOn( examinationBed ) == false &&
				      patient.GetComponent<HospitalizationComponent>().IsHospitalized() == false ) 
			{
				SpeakCharacter( employee, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_EXAM_BED" );
				SwitchState( STATE_EMPLOYEE_ORDERING_PATIENT_SIT );
			}
			else if ( patient.GetComponent<HospitalizationComponent>().IsHospitalized() )
			{
				// An inpatient skips the waiting walk only when both the employee and the patient
				// already stand in the procedure room.
				Room employeeRoom = MapScriptInterface.Instance.GetRoomAt( employee.GetComponent<WalkComponent>().GetCurrentTile(),
				                                                           employee.GetComponent<WalkComponent>().GetFloorIndex());
				
				Room patientRoom = MapScriptInterface.Instance.GetRoomAt( patient.GetComponent<WalkComponent>().GetCurrentTile(),
				                                                          patient.GetComponent<WalkComponent>().GetFloorIndex());
				
				Room procedureRoom = m_stateData.m_procedureScene.m_room.GetEntity();

				
				if ( ( employeeRoom != procedureRoom ) ||
				     ( patientRoom != procedureRoom ) )
				{
					// Searches the procedure room, with staff access, for the free mobile
					// workstation nearest the patient's tile. If found, it is stored in its slot
					// and reserved. Otherwise the employee walks to and reserves the main
					// EQUIPMENT, and waits there instead.
					TileObject mobileWorkstation = MapScriptInterface.Instance.FindClosestFreeObjectWithTag( patient,
					                                                                                         null,
					                                                                                         procedureCharacterWalkComponent.GetCurrentTile(),
					                                                                                         procedureRoom,
					                                                                                         "mobile_workstation",
					                                                                                         AccessRights.STAFF );

					if ( mobileWorkstation != null ) 
					{
						m_stateData.m_procedureScene.m_equipment[ MOBILE_WORKSTATION ] = mobileWorkstation;
						employee.GetComponent<WalkComponent>().SetDestination( mobileWorkstation.GetDefaultUsePosition(), mobileWorkstation.GetFloorIndex(), MovementType.WALKING );
						employee.GetComponent<UseComponent>().ReserveObject( mobileWorkstation );
					}
					else
					{
						employee.GetComponent<WalkComponent>().SetDestination( GetEquipment( EQUIPMENT ).GetDefaultUsePosition(), GetEquipment( EQUIPMENT ).GetFloorIndex(), MovementType.WALKING );
						employee.GetComponent<UseComponent>().ReserveObject( GetEquipment( EQUIPMENT ) );
					}
					
				    // Both branches then wait in the next state for the employee's walk to end.
				    SwitchState( STATE_EMPLOYEE_GOING_TO_EQUIPMENT_TO_WAIT );
				}
				else
				{
					// Employee and patient are already in the procedure room, so the employee goes
					// straight to the equipment.
					ReserveCabinet();
				}
			}
			else
			{
				ReserveCabinet();
			}
		}

		/// <summary>
		/// Polls until the patient's walk ends. Lab specialists then turn the patient to the bed's
		/// stretcher orientation, move them onto its transport point and lay them down; for others
		/// the patient stays seated. Both paths continue to the equipment.
		/// </summary>
		private void UpdateStatePatientGoingToProcedure()
		{
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent patientWalkComponent = patient.GetComponent<WalkComponent>();
			
			if ( patientWalkComponent.IsBusy() == false )
			{
				GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

				if ( employee.GetComponent<BehaviorLabSpecialist>() != null )
				{
					patient.GetComponent<AnimModelComponent>().SetDirection( GetEquipment( BED ).GetDefaultStretcherOrientation() );
					patient.GetComponent<WalkComponent>().MoveTo( GetEquipment( BED ).GetPartWithTag( "transport_point" ), true );
					patient.GetComponent<WalkComponent>().LieDown();
				}

				ReserveCabinet();
			}
		}

		/// <summary>
		/// On arrival, a reserved workstation is used until interrupted, and
		/// UpdateStateEmployeeWaitingForPatient interrupts it. Without a workstation, the employee
		/// loops a waiting animation.
		/// </summary>
		private void UpdateStateEmployeeGoingToEquipmentToWait()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			
			if ( employee.GetComponent<WalkComponent>().IsBusy() == false )
			{
				if ( GetEquipment( MOBILE_WORKSTATION ) != null )
				{
					employee.GetComponent<UseComponent>().Activate( UseComponentMode.UNTIL_INTERRUPTED );
				}
				else
				{
					employee.GetComponent< AnimModelComponent >().PlayAnimation( "stand_wait", true );
				}

				SwitchState( STATE_EMPLOYEE_WAITING_FOR_PATIENT );
			}
		}

		/// <summary>
		/// Handles arrival at the object that ReserveCabinet or the biohazard branch reserved,
		/// using it once.
		/// </summary>
		private void UpdateStateEmployeeGoingToCabinet()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			
			if ( employee.GetComponent<WalkComponent>().IsBusy() == false )
			{
				employee.GetComponent<UseComponent>().Activate( UseComponentMode.SINGLE_USE );
				SwitchState(STATE_EMPLOYEE_USING_CABINET);
			}
		}

		/// <summary>
		/// Polls the patient's StretcherComponent. When it is idle, a non-lab employee using a
		/// workstation interrupts that use. Lab specialists are never interrupted here.
		/// </summary>
		private void UpdateStateEmployeeWaitingForPatient()
		{
			if ( m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle() )
			{
				GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
				
				if ( GetEquipment( MOBILE_WORKSTATION ) != null &&
					 employee.GetComponent<BehaviorLabSpecialist>() == null )
				{
					employee.GetComponent<UseComponent>().Interrupt();
				}

				SwitchState( STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT );
			}
		}

		/// <summary>
		/// With a workstation, waits until the interrupted use stops being busy before heading to
		/// the equipment. Without one, it leaves on the first tick.
		/// </summary>
		private void UpdateStateEmployeeStoppedWaitingForPatient()
		{
			if ( GetEquipment( MOBILE_WORKSTATION ) != null )
			{
				if ( m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<UseComponent>().IsBusy() == false )
				{
					ReserveCabinet();
				}
			}
			else
			{
				ReserveCabinet();
			}
		}

		/// <summary>
		/// Gives the spoken order 2 seconds of m_timeInState before the patient starts walking to
		/// sit on the bed.
		/// </summary>
		private void UpdateStateEmployeeOrderingPatientSit()
		{
			if ( m_stateData.m_timeInState > 2.0f )
			{
				GLib.Entity procedureCharacter = m_stateData.m_procedureScene.m_patient.GetEntity();
				WalkComponent procedureCharacterWalkComponent = procedureCharacter.GetComponent< WalkComponent >();
				procedureCharacterWalkComponent.GoSit( GetEquipment( BED ), MovementType.WALKING );
				SwitchState( STATE_PATIENT_GOING_TO_PROCEDURE );
			}
		}

		/// <summary>
		/// Runs each time the employee finishes using an object. On the first pass
		/// (PARAM_PROCEDURE_FINISHED below 1), an equipment that only animates by forced frame is
		/// set to frame 1. The employee then walks to the patient's lying position for inpatients
		/// or lying patients, and to the facing position otherwise.
		/// </summary>
		private void UpdateStateEmployeeUsingCabinet()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			
			if ( employee.GetComponent<UseComponent>().IsBusy() == false )
			{
				SilenceCharacter( employee );
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

				if ( GetParam( PARAM_PROCEDURE_FINISHED ) < 1.0f )
				{
					if ( GetEquipment( EQUIPMENT ).m_state.m_gameDBObject.Entry.AnimationOnlyForceFrame )
					{
						GetEquipment( EQUIPMENT ).GetComponent<AnimatedObjectComponent>().ForceFrame( 1 );
					}

					WalkComponent walkComponent = employee.GetComponent<WalkComponent>();
					BehaviorPatient behaviorPatient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent< BehaviorPatient>();

					if ( patient.GetComponent<HospitalizationComponent>().IsHospitalized() ||
					     patient.GetComponent<WalkComponent>().m_state.m_lying)
					{
						walkComponent.SetDestination( behaviorPatient.GetLyingInteractionPosition( LyingInteractionPositionsCheck() ), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING );
					}
					else
					{
						walkComponent.SetDestination( behaviorPatient.GetFacingInteractionPosition(), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING );
					}
					
					SwitchState( STATE_EMPLOYEE_GOING_TO_PROCEDURE );
				}
				else
				{
					// Second pass, after the procedure. The forced frame resets to 0, except for
					// heart monitoring, which is left on its current frame.
					if ( GetEquipment( EQUIPMENT ).m_state.m_gameDBObject.Entry.AnimationOnlyForceFrame &&
						 m_stateData.m_examination != Database.Instance.GetEntry<GameDBExamination>( "EXM_HEART_MONITORING" ) )
					{
						GetEquipment( EQUIPMENT ).GetComponent<AnimatedObjectComponent>().ForceFrame( 0 );
					}
				    WalkComponent walkComponent = employee.GetComponent<WalkComponent>();
				    GLib.Vector2i currentTile = walkComponent.GetCurrentTile();
				    // Searches the employee's current room for the bin nearest the employee's
				    // tile, passing this script as the requester.
				    TileObject biohazardTrash = MapScriptInterface.Instance.FindClosestFreeObjectWithTag( m_stateData.m_procedureScene.m_patient.GetEntity(),
				                                                                                          this,
				                                                                                          currentTile,
				                                                                                          MapScriptInterface.Instance.GetRoomAt( walkComponent ),
				                                                                                          "biohazard_trash",
				                                                                                          AccessRights.STAFF );
					
					// A biohazard procedure visits the bin once. The flag is set before leaving,
					// and the bin is used through STATE_EMPLOYEE_GOING_TO_CABINET, so this method
					// runs again. For example, the first return from the equipment, with the flag
					// at 0, goes to the bin; the return from the bin sees 1 and moves on to the
					// lab test and the sink.
					if ( m_stateData.GetProcedure().Biohazard &&
					     biohazardTrash != null &&
					     GetParam( PARAM_EQUIPMENT_RETURNED ) < 1.0f )
					{
						SetParam( PARAM_EQUIPMENT_RETURNED, 1.0f );
						SpeakCharacter( employee, null, "BUBBLE_BIOHAZARD" );
						walkComponent.SetDestination( biohazardTrash.GetDefaultUsePosition(), biohazardTrash.GetFloorIndex(),MovementType.WALKING );
						employee.GetComponent< UseComponent >().ReserveObject( biohazardTrash );
						SwitchState( STATE_EMPLOYEE_GOING_TO_CABINET );
					}
					else
					{
						// An examination with a lab test creates a LabProcedure tied to this
						// patient, examination and equipment, and the patient records it as well.
						if ( m_stateData.m_examination.Entry.LabTestingExaminationRef != null )
						{
							LabProcedure labProcedure = LabProcedureManager.Instance.AddLabProcedure( m_stateData.m_procedureScene.m_patient.GetEntity(), m_stateData.m_examination.Entry, GetEquipment( EQUIPMENT ) );
							m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().AddLabProcedure( labProcedure );
						}

						CheckSink();
					}
				}
			}
		}

		/// <summary>
		/// On arrival, the employee faces the side chosen by the same hospitalized-or-lying test
		/// used to set the walk, so the two tests must stay matched. A patient whose dress level
		/// differs from the procedure's DressLevel is told to change first.
		/// </summary>
		private void UpdateStateEmployeeGoingToProcedure()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			WalkComponent employeeWalkComponent = employee.GetComponent<WalkComponent>();
			
			if ( employeeWalkComponent.IsBusy() == false )
			{
				AnimModelComponent employeeAnimModelComponent = employee.GetComponent< AnimModelComponent >();
				
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				BehaviorPatient behaviorPatient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent< BehaviorPatient>();

				employee.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);

				if (patient.GetComponent<HospitalizationComponent>().IsHospitalized() ||
				    patient.GetComponent<WalkComponent>().m_state.m_lying)
				{
					employeeAnimModelComponent.SetDirection( behaviorPatient.GetLyingInteractionOrientation( LyingInteractionPositionsCheck() ) );
				}
				else
				{
					employeeAnimModelComponent.SetDirection( behaviorPatient.GetFacingInteractionOrientation() );
				}

				if ( patient.GetComponent<AnimModelComponent>().m_state.m_dressLevel != m_stateData.GetProcedure().DressLevel )
				{
					SilenceCharacter( patient );
					SpeakCharacter( employee, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3.0f );
					SwitchState( STATE_PROCEDURE_PATIENT_DRESS );
				}
				else 
				{
					SilenceCharacter( employee );
					// The bubble shows the examination's icon.
					SpeakCharacter( employee, "DIALOGUE_STAFF_ORDER_PATIENT", m_stateData.m_examination.Entry.IconIndex );
					SwitchState( STATE_EMPLOYEE_ORDERING_PATIENT );
				}
			}
		}

		/// <summary>
		/// After 3 seconds of dressing, serves both directions. A patient whose main symptom is
		/// treated, whose condition is fully bandaged and who lies in their own bed keeps their
		/// clothing. Before the procedure, clothing goes to DressLevel and the employee orders the
		/// patient. Afterwards it goes to DressLevelAfter and the employee returns to the
		/// equipment.
		/// </summary>
		private void UpdateStatePatientDress()
		{
			if ( m_stateData.m_timeInState > 3.0f )
			{
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				SilenceCharacter( patient );

				bool bandages = patient.GetComponent<BehaviorPatient>().MainSymptomTreated() &&
								patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.FullyBandaged &&
								patient.GetComponent<HospitalizationComponent>().IsInOwnBed();

				if ( GetParam( PARAM_PROCEDURE_FINISHED ) < 1.0f )
				{
					GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
					SilenceCharacter( employee );
					SpeakCharacter( employee, "DIALOGUE_STAFF_ORDER_PATIENT", m_stateData.m_examination.Entry.IconIndex );

					if (bandages == false)
					{
						patient.GetComponent<AnimModelComponent>().SetClothingLevel(patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(m_stateData.GetProcedure().DressLevel));
					}

					SwitchState( STATE_EMPLOYEE_ORDERING_PATIENT );
				}
				else
				{
					if (bandages == false)
					{
						patient.GetComponent<AnimModelComponent>().SetClothingLevel(patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(m_stateData.GetProcedure().DressLevelAfter));
					}
					ReserveCabinet();
				}
			}
		}

		/// <summary>
		/// After 1 second of ordering, an aggressive patient complains and delays the start;
		/// otherwise the procedure starts.
		/// </summary>
		private void UpdateStateEmployeeOrderingPatient()
		{
			if ( m_stateData.m_timeInState > 1.0f )
			{
			    GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			    PerkComponent patientPerkComponent = patient.GetComponent<PerkComponent>();

			    if ( patientPerkComponent.m_perkSet.HasPerk( "PERK_AGGRESSIVE" ) )
			    {
			    	SpeakCharacter( patient, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE" );
			    	SwitchState( STATE_PROCEDURE_DELAYED );
			    }
			    else 
			    {
					SwitchState( STATE_PROCEDURE_STARTED );
			    }
			}
		}

		/// <summary>
		/// Runs for a single tick. It applies perk modifiers, lets a people-person employee reveal
		/// the patient's hidden perks, then picks the animation. A setup with an in clip goes
		/// through the in and idle loop. A setup without one plays the out clip and jumps to
		/// PROCEDURE_IDLE, so PARAM_PROCEDURE_TIME is never waited out.
		/// </summary>
		private void UpdateProcedureStarted()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			CheckPerkModifiers( patient, employee );
			
			AnimModelComponent employeeAnimModelComponent = employee.GetComponent< AnimModelComponent >();
			BehaviorPatient behaviorPatient = patient.GetComponent< BehaviorPatient>();

			if ( employee.GetComponent< PerkComponent>().m_perkSet.HasPerk("PERK_PEOPLE_PERSON") &&
				 patient.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0 )
			{
				// The employee's own perk is revealed if it is still hidden. RevealAllPerks
				// receives whether the patient is bookmarked.
				if ( employee.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON") )
				{
					employee.GetComponent<PerkComponent>().RevealPerk("PERK_PEOPLE_PERSON", true );
				}

				patient.GetComponent<PerkComponent>().RevealAllPerks( behaviorPatient.IsBookmarked() );
			}

			AnimationSetup animationSetup = CheckAnimationSetup();

			if ( animationSetup.AnimationNameIn != null )
			{
				employeeAnimModelComponent.PlayAnimation(animationSetup.AnimationNameIn, false);
				SwitchState( STATE_PROCEDURE_IDLE_ANIMATION_IN );
			}
			else
			{
				employeeAnimModelComponent.PlayAnimation( animationSetup.AnimationNameOut, false );
				SwitchState( STATE_PROCEDURE_IDLE );
			}
		}

		/// <summary>
		/// Waits for the out clip to end, then marks the procedure finished, which moves the
		/// cabinet and dress handlers to their second-pass branches. A patient not fully dressed
		/// goes through PATIENT_DRESS, which later calls ReserveCabinet; otherwise the employee
		/// returns to the equipment directly.
		/// </summary>
		private void UpdateStateProcedureIdle()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			AnimModelComponent employeeAnimModelComponent = employee.GetComponent< AnimModelComponent >();
			
			if ( employeeAnimModelComponent.IsIdle() )
			{
				// The blood-draw statistic counts only when the patient is player-controlled.
				if ( m_stateData.m_examination == Database.Instance.GetEntry<GameDBExamination>( "EXM_BLOOD_TEST_SAMPLING" ) && 
				     m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_controlMode == PatientControlMode.PlayerControl )
				{
					PlayerStatistics.Instance.IncrementStatistic( "STAT_EXM_BLOOD_DRAW" );
				}

				SilenceCharacter( employee );
				// Must be set before the dress or cabinet state runs again, or they would repeat
				// the first-pass branch.
				SetParam( PARAM_PROCEDURE_FINISHED, 1.0f );

				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

				if ( patient.GetComponent<AnimModelComponent>().m_state.m_dressLevel != DressLevel.FULL )
				{
					SpeakCharacter( employee, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3.0f );
					SwitchState( STATE_PROCEDURE_PATIENT_DRESS );
				}
				else
				{
					ReserveCabinet();
				}

			}
		}

		/// <summary>
		/// Once the in clip ends, the idle clip of the same setup loops. CheckAnimationSetup is
		/// evaluated again here, so its choice must not change between these states.
		/// </summary>
		private void UpdateStateProcedureIdleAnimationIn()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			AnimModelComponent employeeAnimModelComponent = employee.GetComponent< AnimModelComponent >();
			
			if ( employeeAnimModelComponent.IsIdle() )
			{
				AnimationSetup animationSetup = CheckAnimationSetup();
				employeeAnimModelComponent.PlayAnimation( animationSetup.AnimationNameIdle, true );
				SwitchState( STATE_PROCEDURE_IDLE_ANIMATION );
			}
		}

		/// <summary>
		/// After 1 second, the patient speaks once: the AAA line for oral cavity inspection, or
		/// OUCH when discomfort is above Medium. The loop ends on the first tick past
		/// PARAM_PROCEDURE_TIME; for example, a stored 12 ends it once m_timeInState exceeds 12.
		/// </summary>
		private void UpdateStateProcedureIdleAnimation()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;

			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			
			if ( ( m_stateData.m_timeInState > 1.0f ) && ( GetParam( PARAM_PATIENT_SAID_OUCH ) < 1.0f ) )
			{
				// The flag is set before the checks, so an examination that plays no line still
				// stops checking.
				SetParam( PARAM_PATIENT_SAID_OUCH, 1.0f );
				
				if ( m_stateData.m_examination.Entry.DatabaseID.ToString() == "EXM_ORAL_CAVITY_INSPECTION" )
				{
					patient.GetComponent< SpeechComponent >().PlayDialogue( "DIALOGUE_PATIENT_AAA" );
				}
				else if( m_stateData.m_examination.Entry.DiscomfortLevel > SymptomHazard.Medium )
				{
					patient.GetComponent< SpeechComponent >().PlayDialogue( "DIALOGUE_PATIENT_OUCH" );
				}
			}

			if ( m_stateData.m_timeInState > GetParam( PARAM_PROCEDURE_TIME ) )
			{
				AnimationSetup animationSetup = CheckAnimationSetup();
				AnimModelComponent employeeAnimModelComponent = employee.GetComponent< AnimModelComponent >();
				employeeAnimModelComponent.PlayAnimation(animationSetup.AnimationNameOut, false);
				SwitchState( STATE_PROCEDURE_IDLE );
			}
		}

		/// <summary>
		/// On arrival at the sink, it is used once.
		/// </summary>
		private void UpdateStateGoingToSink()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			
			if ( employee.GetComponent<WalkComponent>().IsBusy() == false )
			{
				employee.GetComponent<UseComponent>().Activate( UseComponentMode.SINGLE_USE );
				SwitchState(STATE_USE_SINK);
			}
		}

		/// <summary>
		/// After washing, CheckEndStep decides between consultation and finishing.
		/// </summary>
		private void UpdateStateUseSink()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			
			if ( employee.GetComponent<UseComponent>().IsBusy() == false )
			{
				CheckEndStep();
			}
		}

		/// <summary>
		/// Waits for the phone-consultation clip to end before finishing.
		/// </summary>
		private void UpdateStateConsultation()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			AnimModelComponent employeeAnimModelComponent = employee.GetComponent< AnimModelComponent >();
			
			if ( employeeAnimModelComponent.IsIdle() )
			{
				employee.GetComponent< AnimModelComponent >().PlayAnimation( "stand_idle",true );
				SwitchState(STATE_PROCEDURE_FINISHED);
			}
		}

		/// <summary>
		/// Runs for a single tick. It redresses the patient fully unless bandaged, idles the
		/// employee, notifies the employee by role, reduces boredom by 10, awards skill points,
		/// seats outpatients again and switches to IDLE.
		/// </summary>
		private void UpdateStateProcedureFinished()
		{
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			bool bandages = patient.GetComponent<BehaviorPatient>().MainSymptomTreated() &&
							patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.FullyBandaged &&
							patient.GetComponent<HospitalizationComponent>().IsInOwnBed();

			if (bandages == false)
			{
				patient.GetComponent<AnimModelComponent>().SetClothingLevel(patient.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(DressLevel.FULL));
			}

			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			m_stateData.m_procedureScene.EmployeeCharacter.GetComponent< AnimModelComponent >().PlayAnimation( "stand_idle" ,true );
			
			// Doctors are released by clearing EmployeeCharacter. The local employee variable
			// still holds the entity for the skill award below. Other employees stay assigned.
			if ( employee.GetComponent< BehaviorDoctor >() != null )
			{
				SendMessage( employee, new Message( Messages.DOCTOR_FINISHED_PROCEDURE ) );
				m_stateData.m_procedureScene.EmployeeCharacter = null;
			}
			else
			{
				SendMessage( employee, new Message( Messages.TECHNOLOGIST_FINISHED_PROCEDURE ) );

			}

		    patient.GetComponent< BehaviorPatient>().ReceiveMessage(
		       new Message( Messages.BOREDOM_REDUCED, 10.0f ) );

			// Points go to the lab qualification when the procedure names one, and otherwise to
			// any matching doctor qualification. The amount is a database tweakable.
			if ( m_stateData.GetProcedure().RequiredStatLabQualificationRef != null )
			{
				employee.GetComponent< EmployeeComponent >().AddPointsToAnyApplicableSkillLevel( new[] { m_stateData.GetProcedure().RequiredStatLabQualificationRef }, 
				                                                                                 Database.Instance.GetEntry<GameDBTweakableInt>( "TWEAKABLE_EXAMINATION_EQUIPMENT_SKILL_POINTS" ).Value );
			}
			else
			{
				employee.GetComponent< EmployeeComponent >().AddPointsToAnyApplicableSkillLevel( m_stateData.GetProcedure().RequiredDoctorQualifications,
				                                                                                 Database.Instance.GetEntry<GameDBTweakableInt>( "TWEAKABLE_EXAMINATION_EQUIPMENT_SKILL_POINTS" ).Value );
			}

			if ( patient.GetComponent<HospitalizationComponent>().IsHospitalized() == false )
			{
				MakePatientSitAgain();
			}

			SwitchState( STATE_IDLE );
		}

		/// <summary>
		/// The shared route to the main EQUIPMENT: it silences the employee, walks to the use
		/// position and reserves it. It is reached at the start, once the patient is ready, and
		/// after the procedure.
		/// </summary>
		private void ReserveCabinet()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			WalkComponent walkComponent = employee.GetComponent<WalkComponent>();
			SilenceCharacter( employee );
			walkComponent.SetDestination( GetEquipment( EQUIPMENT ).GetDefaultUsePosition(), GetEquipment( EQUIPMENT ).GetFloorIndex(), MovementType.WALKING );
			employee.GetComponent< UseComponent >().ReserveObject( GetEquipment( EQUIPMENT ) );
			SwitchState( STATE_EMPLOYEE_GOING_TO_CABINET );
		}

		/// <summary>
		/// Reserves the sink and sends the employee to its use position. UpdateStateGoingToSink
		/// handles the arrival.
		/// </summary>
		private void ReserveSink()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			employee.GetComponent< UseComponent >().ReserveObject( GetEquipment( SINK ) );
			employee.GetComponent<WalkComponent>().SetDestination( GetEquipment( SINK ).GetDefaultUsePosition(), GetEquipment( SINK ).GetFloorIndex(), MovementType.WALKING );
			SwitchState( STATE_GOING_TO_SINK );
		}

		/// <summary>
		/// Called every tick during PROCEDURE_DELAYED. It faces the employee toward the lying side
		/// for inpatients and the facing side otherwise, choosing by hospitalization alone, and
		/// keeps stand_idle looping.
		/// </summary>
		private void SetExaminationOrientation()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			
			AnimModelComponent employeeAnimModelComponent = employee.GetComponent< AnimModelComponent >();
			BehaviorPatient behaviorPatient = patient.GetComponent< BehaviorPatient>();

			if ( patient.GetComponent<HospitalizationComponent>().IsHospitalized() )
			{
				employeeAnimModelComponent.SetDirection( behaviorPatient.GetLyingInteractionOrientation( LyingInteractionPositionsCheck() ) );
			}
			else
			{
				employeeAnimModelComponent.SetDirection( behaviorPatient.GetFacingInteractionOrientation() );
			}
			employeeAnimModelComponent.PlayAnimation("stand_idle", true);

			ProcedureDelayed();
		}

		/// <summary>
		/// After 5 seconds of delay, the angry patient is silenced and the procedure starts.
		/// </summary>
		private void ProcedureDelayed()
		{
			if (m_stateData.m_timeInState > 5.0f)
			{
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				SilenceCharacter( patient );
				SwitchState(STATE_PROCEDURE_STARTED);
			}
		}

		/// <summary>
		/// Uses the lying setup for an inpatient when one exists, and whenever no sitting setup
		/// exists; otherwise the sitting setup. For example, an outpatient with both setups gets
		/// sitting, and an inpatient with only a sitting setup also gets sitting.
		/// </summary>
		private AnimationSetup CheckAnimationSetup()
		{

			if (( m_stateData.GetProcedure().AnimationSetupLying != null &&
				m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<HospitalizationComponent>().IsHospitalized() ) || 
				 m_stateData.GetProcedure().AnimationSetupSitting == null)
		    {
				return m_stateData.GetProcedure().AnimationSetupLying;
			}
			else
			{
				return m_stateData.GetProcedure().AnimationSetupSitting;
			}
		}

		/// <summary>
		/// Washing happens only when the SINK slot holds an object.
		/// </summary>
		private void CheckSink()
		{
			if ( GetEquipment( SINK ) != null )
			{
				ReserveSink();
			}
			else
			{
				CheckEndStep();
			}
		}

		/// <summary>
		/// Only a doctor whose next diagnostic approach is AMBIGUOUS asks a question and consults
		/// by phone. Everyone else finishes directly.
		/// </summary>
		private void CheckEndStep()
		{
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			if ( employee.GetComponent<BehaviorDoctor>() != null &&
			     employee.GetComponent<BehaviorDoctor>().m_state.m_nextDiagnosticApproach == DiagnosticApproach.AMBIGUOUS )
			{
				SpeakCharacter( employee, "DIALOGUE_STAFF_QUESTION", "BUBBLE_QUESTION", 3.0f );
				employee.GetComponent< AnimModelComponent >().PlayAnimation( "stand_consult_on_phone", false );
				SwitchState( STATE_PROCEDURE_CONSULTATION );
			}
			else
			{
				SwitchState( STATE_PROCEDURE_FINISHED );
			}
		}

		/// <summary>
		/// Picks the side for lying interactions. The tags staff_use_close_left and
		/// staff_use_close_right select the side, left tested first, and TopProcedure moves to the
		/// top variant. Without a tag, BottomProcedure gives RIGHT_BOTTOM, else RIGHT or RIGHT_TOP;
		/// for example, a tagless top procedure gives RIGHT_TOP. With a tag, BottomProcedure is
		/// ignored.
		/// </summary>
		private LyingInteractionPositions LyingInteractionPositionsCheck()
		{
			if ( GetEquipment( EQUIPMENT ).HasTag( "staff_use_close_left" ) )
			{
				return m_stateData.GetProcedure().TopProcedure ? LyingInteractionPositions.LEFT_TOP : LyingInteractionPositions.LEFT;
			}
			
			if ( GetEquipment( EQUIPMENT ).HasTag( "staff_use_close_right" ) )
			{
				return m_stateData.GetProcedure().TopProcedure ? LyingInteractionPositions.RIGHT_TOP : LyingInteractionPositions.RIGHT;
			}

			if ( m_stateData.GetProcedure().BottomProcedure )
			{
				return LyingInteractionPositions.RIGHT_BOTTOM;
			}

			return m_stateData.GetProcedure().TopProcedure ? LyingInteractionPositions.RIGHT_TOP : LyingInteractionPositions.RIGHT;
		}

		/// <summary>
		/// An employee with the comforting perk spares the patient the discomfort modifier, and
		/// reveals that perk if it is hidden. Other employees add a modifier taken from the
		/// patient's active queued examination.
		/// </summary>
		private void DiscomfortCheck()
		{
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			
			if ( employee.GetComponent<PerkComponent>().m_perkSet.HasPerk( "PERK_COMFORTING" ) )
			{
				if ( employee.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk( "PERK_COMFORTING" ) )
				{
					employee.GetComponent<PerkComponent>().RevealPerk( "PERK_COMFORTING", MainCharacterBookmarked() );
				}
			}
			else
			{
				patient.GetComponent<MoodComponent>().AddDiscomfortModifier( patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_activeExamination.Entry );
			}
		}

		/// <summary>
		/// True when the main character is a bookmarked doctor or a bookmarked lab specialist,
		/// checked in that order.
		/// </summary>
		private bool MainCharacterBookmarked()
		{
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;
			
			if ( mainCharacter.GetComponent< BehaviorDoctor >() != null &&
			     mainCharacter.GetComponent< BehaviorDoctor >().m_state.m_bookmarked )
			{
				return true;
			}
			if ( mainCharacter.GetComponent< BehaviorLabSpecialist >() != null &&
			     mainCharacter.GetComponent< BehaviorLabSpecialist >().m_state.m_bookmarked )
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Idle only in STATE_IDLE, which is reached after the finish step or after a missing
		/// employee is cleared.
		/// </summary>
		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
