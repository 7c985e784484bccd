/*
 * Drives a doctor through prescribing a receipt treatment as a string-keyed state machine,
 * advanced by one handler per ScriptUpdate call. Activate sends the doctor to their chair, desk or
 * workplace, or for a hospitalized patient to a mobile workstation near the patient. The states
 * then bring the patient over, run a timed prescribing phase and branch by equipment: typing at a
 * computer, using slot 0 as a paper holder, or using a mobile workstation. Params 0–2 and
 * equipment slots 0 and 1 carry the choices from state to state. Outpatients receive the receipt
 * in hand; the other cases end in a saving state, and both endings release the doctor and return
 * to IDLE.
 */
using System;

namespace Solrelix
{
	public class ProcedureScriptTreatmentReceipt : ProcedureScript
	{
		/// <summary>
		/// Declared with new to hide the inherited constant; IsIdle and the finish and abort paths
		/// in this class use this one.
		/// </summary>
		public new const string STATE_IDLE = "IDLE";
		public const string STATE_DOCTOR_START_PRESCRIBING = "DOCTOR_START_PRESCRIBING";
		public const string STATE_DOCTOR_STOP_PRESCRIBING = "DOCTOR_STOP_WRITING";
		public const string STATE_DOCTOR_GOING_TO_DESK = "DOCTOR_GOING_TO_DESK";
		public const string STATE_PATIENT_GOING_TO_DESK = "PATIENT_GOING_TO_DESK";
		public const string STATE_DOCTOR_GOING_TO_PRINTER = "DOCTOR_GOING_TO_PRINTER";
		public const string STATE_DOCTOR_USING_PRINTER = "DOCTOR_USING_PRINTER";
		public const string STATE_DOCTOR_GOING_TO_PAPERHOLDER = "DOCTOR_GOING_TO_PAPERHOLDER";
		public const string STATE_DOCTOR_USING_PAPERHOLDER = "DOCTOR_USING_PAPERHOLDER";
		public const string STATE_DOCTOR_PREPARE_RECEIPT = "DOCTOR_PREPARE_RECEIPT";
		public const string STATE_DOCTOR_GOING_TO_PATIENT = "DOCTOR_GOING_TO_PATIENT";
		public const string STATE_DOCTOR_GIVING_RECEIPT = "DOCTOR_GIVING_RECEIPT";
		public const string STATE_DOCTOR_SAVING_RECEIPT = "DOCTOR_SAVING_RECEIPT";
		
		/// <summary>
		/// Indexes into the script's params. PARAM_PRINTER is also the equipment slot passed to
		/// GetEquipment, so slot 0 holds the printer or paper holder. Param 0 is a flag set to 1
		/// when prescribing is done by typing rather than with slot 0's own use animations.
		/// </summary>
		private const int PARAM_PRINTER = 0;
		private const int PARAM_PRESCRIBING_TIME = 1;
		private const int PARAM_MOBILE_WORK_STATION = 2;
		
		/// <summary>
		/// Stored in PARAM_MOBILE_WORK_STATION when a mobile workstation was chosen; the states
		/// test the flag as &gt; 0 or &lt; 1.
		/// </summary>
		private const int MOBILE_WORK_STATION = 1;
		
		public ProcedureScriptTreatmentReceipt()
		{
		}

		public override void ScriptUpdate(float deltaTime)
		{
			// Time in the current state drives every timed transition here: the 5 s wait, the
			// prescribing time and the 30 s guard.
			m_stateData.m_timeInState += deltaTime;
			
			// A missing state is logged against the patient and the override is cancelled if there
			// is an employee character. The script is then parked in IDLE, which matches none of
			// the handlers below.
			if (m_stateData.m_state == null)
			{
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				patient.LogError("ProcedureScriptTreatmentReceipt procedure has null m_state - finishing script now");
				GLib.Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
				if (doctor != null)
				{
					SendMessage(doctor, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
				}
				SwitchState(STATE_IDLE);
			}
			
			// Only one handler runs per call, so a SwitchState made inside a handler is first
			// acted on at the next update.
			if (m_stateData.m_state == STATE_DOCTOR_START_PRESCRIBING)
			{
				UpdateStateDoctorStartPrescribing();				
			}
			else if (m_stateData.m_state == STATE_DOCTOR_STOP_PRESCRIBING)
			{
				UpdateStateDoctorStopPrescribing();				
			}
			else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_DESK)
			{
				UpdateStateDoctorGoingToDesk();				
			}
			else if (m_stateData.m_state == STATE_PATIENT_GOING_TO_DESK)
			{
				UpdateStatePatientGoingToDesk();				
			}
			else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_PATIENT)
			{
				UpdateStateDoctorGoingToPatient();				
			}
			else if (m_stateData.m_state == STATE_DOCTOR_GIVING_RECEIPT)
			{
				UpdateStateDoctorGivingReceipt();				
			}
			else if (m_stateData.m_state == STATE_DOCTOR_SAVING_RECEIPT)
			{
				UpdateStateDoctorSavingReceipt();				
			}
			else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_PRINTER)
			{
				UpdateStateDoctorGoingToPrinter();				
			}
			else if (m_stateData.m_state == STATE_DOCTOR_USING_PRINTER)
			{
				UpdateStateDoctorUsingPrinter();				
			}
			else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_PAPERHOLDER)
			{
				UpdateStateDoctorGoingToPaperHolder();				
			}
			else if (m_stateData.m_state == STATE_DOCTOR_PREPARE_RECEIPT)
			{
				UpdateStateDoctorPrepareReceipt();
			}
		}

		public override void Activate()
		{	
			GLib.Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			
			// This is only logged and the procedure continues; Idle, FinishedProcedure and
			// GoingToWorkPlace are the doctor states expected at the start.
			if (doctor.GetComponent<BehaviorDoctor>() != null && doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.Idle
			    && doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.FinishedProcedure && doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.GoingToWorkPlace)
			{
				doctor.LogError("Doctor is in a wrong state: " + doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState);
			}
			
			// Takes the doctor off their own behavior so the handlers can steer walking, use and
			// animations; the abort paths release it with CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT and
			// the finish paths with DOCTOR_FINISHED_PROCEDURE.
			SendMessage(doctor, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			
			EmployeeComponent employeeComponent = doctor.GetComponent<EmployeeComponent>();
			
			// The scene's room becomes the doctor's home room, and that room records this script
			// as its current procedure owner.
			Room doctorRoom = doctor.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
			if( doctorRoom != null )
			{
				m_stateData.m_procedureScene.m_room = doctorRoom;
				doctorRoom.m_roomPersistentData.m_currentProcedureOwner = this as GLib.Entity;
			}
			
			// Outpatient case: a doctor away from the workplace is sent back to it. A doctor
			// already there is not moved, and GOING_TO_DESK passes as soon as the walk is idle.
			if (!doctor.GetComponent<BehaviorDoctor>().IsAtWorkplace(employeeComponent)
				&& !patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				GoToWorkPlace();
			}
			
			// Hospitalized case: the doctor heads for a mobile workstation in the patient's room,
			// and falls back to the workplace only when none is found.
			if (!doctor.GetComponent<BehaviorDoctor>().IsAtWorkplace(employeeComponent)
				&& patient.GetComponent<HospitalizationComponent>().IsHospitalized())
			{

				Room patientRoom = MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>());
				// When the patient is not in any room, the doctor's home room is searched instead.
				if (patientRoom == null) 
				{
					patient.LogWarning("Treatment receipt - patient is outside of room!");
					patientRoom = doctor.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
				}
				
				TileObject workStation = null;

				// Slot 0 is reused directly when it is itself tagged mobile_workstation. Otherwise
				// the nearest free tagged object is searched from the patient's tile, with staff
				// access.
				if (GetEquipment(PARAM_PRINTER) != null && GetEquipment(PARAM_PRINTER).HasTag("mobile_workstation"))
				{
					workStation = GetEquipment(PARAM_PRINTER);					
				}
				else
				{
					WalkComponent walkComponent = patient.GetComponent<WalkComponent>();
					
					workStation = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, null,
						walkComponent.GetCurrentTile(), patientRoom, "mobile_workstation", AccessRights.STAFF, false);
				}
				
				if (workStation != null)
				{
					// Stores the station in equipment slot 1 and sets the mobile flag to 1, which
					// later states read to choose the bedside path. The station is reserved so the
					// doctor can activate its use on arrival.
					m_stateData.m_procedureScene.m_equipment[1] = workStation;
					SetParam(PARAM_MOBILE_WORK_STATION, MOBILE_WORK_STATION);
					doctor.GetComponent<WalkComponent>().SetDestination(workStation.GetDefaultUsePosition(), workStation.GetFloorIndex(), MovementType.WALKING);
					doctor.GetComponent<UseComponent>().ReserveObject(workStation);
				}
				else
				{
					GoToWorkPlace();
				}
			}

			// Every case continues in GOING_TO_DESK, which waits for whatever walk was started
			// here.
			SwitchState(STATE_DOCTOR_GOING_TO_DESK);
		}
		
		/// <summary>
		/// Sends the doctor to the first available of: work chair (sits down), work desk use
		/// position, or workplace tile. The chair and tile orders are skipped when the doctor is
		/// already sitting, heading there or standing on it, so movement isn't restarted.
		/// </summary>
		private void GoToWorkPlace()
		{
			GLib.Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			EmployeeComponent employeeComponent = doctor.GetComponent<EmployeeComponent>();
						
			WalkComponent doctorWalkComponent = doctor.GetComponent<WalkComponent>();
			TileObject workChair = employeeComponent.GetWorkChair();
			
			if (workChair != null)
			{
				if (!doctorWalkComponent.IsSittingOn(workChair) && !doctorWalkComponent.IsWalkingTo(workChair))
				{
					doctorWalkComponent.GoSit(employeeComponent.GetWorkChair(), MovementType.WALKING);
				}
			}
			else if (employeeComponent.m_state.m_workDesk != null)
			{
				doctorWalkComponent.SetDestination(employeeComponent.m_state.m_workDesk.GetEntity().GetDefaultUsePosition(), employeeComponent.m_state.m_workDesk.GetEntity().GetFloorIndex(), MovementType.WALKING);
			}
			else if (employeeComponent.m_state.m_workPlacePosition != doctor.GetComponent<WalkComponent>().GetCurrentTile())
			{
				doctorWalkComponent.SetDestination(employeeComponent.m_state.m_workPlacePosition, employeeComponent.m_state.m_workPlaceFloorIndex, MovementType.WALKING);
			}
		}

		public void UpdateStateDoctorGoingToDesk()
		{
			GLib.Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent walk = doctor.GetComponent<WalkComponent>();
			
			if (!walk.IsBusy())
			{
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				GLib.Vector2i doctorTile = walk.GetCurrentTile();
				
				// The state switches before the patient is ordered, so PATIENT_GOING_TO_DESK waits
				// on the walk issued below.
				SwitchState(STATE_PATIENT_GOING_TO_DESK);
				
				if (!patient.GetComponent<HospitalizationComponent>().IsHospitalized())
				{
					// An outpatient takes the closest free patient seat in the doctor's current
					// room, searched from the doctor's tile. Without one, they walk to the
					// doctor's interaction position and stand.
					TileObject chair = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, this, doctorTile,
						MapScriptInterface.Instance.GetRoomAt(walk), "sitting", AccessRights.PATIENT);
					
					if (chair != null)
					{
						if (!patient.GetComponent<WalkComponent>().IsSittingOn(chair))
						{
							patient.GetComponent<WalkComponent>().GoSit(chair, MovementType.WALKING);
						}
					}
					else
					{			
						patient.GetComponent<WalkComponent>().SetDestination(doctor.GetComponent<BehaviorDoctor>().GetInteractionPosition(),
						                                                 doctor.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
					}
				}
				else if (GetParam(PARAM_MOBILE_WORK_STATION) > 0) // in hospital procedure
				{
					doctor.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
					
				}
			}
		}
		
		public void UpdateStatePatientGoingToDesk() 
		{
			GLib.Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent doctorWalk = doctor.GetComponent<WalkComponent>();
			GLib.Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent patientWalk = patientEntity.GetComponent<WalkComponent>();
			
			// Waits for the patient to arrive; a standing patient is turned toward the doctor and
			// idles, while a seated one is left as is.
			if (!patientWalk.IsBusy())
			{
				SilenceCharacter(doctor);
				
				if (!patientWalk.IsSitting())
				{
					patientEntity.GetComponent<AnimModelComponent>().SetDirection(doctor.GetComponent<BehaviorDoctor>().GetInteractionOrientation(patientEntity));
					patientEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				}
					
				// Chooses typing (printer flag 1, 3 s) for a hospitalized patient without a mobile
				// workstation, for an empty slot 0, at a mobile workstation, or when slot 0 is
				// tagged printer_use. Only an untagged slot 0 object without a mobile station
				// takes the paper-holder path below.
				if ((patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized() && GetParam(PARAM_MOBILE_WORK_STATION) < 1.0f)
						|| GetEquipment(PARAM_PRINTER) == null)
				{
					SetParam(PARAM_PRINTER, 1.0f);
					SetParam(PARAM_PRESCRIBING_TIME, 3.0f);
					
					SwitchState(STATE_DOCTOR_START_PRESCRIBING);
				}
				else
				{
					TileObject printer = GetEquipment(PARAM_PRINTER);
					
					if (GetParam(PARAM_MOBILE_WORK_STATION) > 0 || printer.HasTag("printer_use"))
					{
						SetParam(PARAM_PRINTER, 1.0f);
						SetParam(PARAM_PRESCRIBING_TIME, 3.0f);
						
						SwitchState(STATE_DOCTOR_START_PRESCRIBING);					
					}
					else
					{
						// Paper-holder path, e.g. an outpatient with an untagged slot 0 object: 6
						// s of prescribing after the doctor walks there. The printer flag is left
						// untouched, so StartPrescribing plays slot 0's use animations whenever
						// that flag is not above 0.
						SetParam(PARAM_PRESCRIBING_TIME, 6.0f);
						doctorWalk.SetDestination(printer.GetDefaultUsePosition(), printer.GetFloorIndex(), MovementType.WALKING);
						doctor.GetComponent<AnimModelComponent>().SetDirection(printer.GetUseOrientation());						
						doctor.GetComponent<UseComponent>().ReserveObject(printer);
						
						SwitchState(STATE_DOCTOR_GOING_TO_PAPERHOLDER);
					}
				}
			}
		}
		
		public void UpdateStateDoctorStartPrescribing() 
		{
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			GLib.Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();
			
			// An outpatient waits more than 5 s in this state; for an inpatient, prescribing
			// starts once the doctor's animation is idle.
			if (m_stateData.m_timeInState > 5.0f || 
			  (patient.GetComponent<HospitalizationComponent>().IsHospitalized()
			   && doctorEntity.GetComponent<AnimModelComponent>().IsIdle()))
			{
				// don't talk - notice patient
				SilenceCharacter(patient);
				
				// doctor starts writing
				ProcedureComponent procedureComponent = patient.GetComponent<ProcedureComponent>();
								
				// The last entry of m_activeTreatmentStates, the most recently activated
				// treatment, supplies the speech icon, the discomfort modifier and the receipt
				// type; the list must not be empty.
				SpeakCharacter(doctorEntity, "DIALOGUE_STAFF_STATEMENT", 
	               procedureComponent.m_state.m_procedureQueue.m_activeTreatmentStates[procedureComponent.m_state.m_procedureQueue.m_activeTreatmentStates.Count-1].m_treatment.Entry.IconIndex);
				
				// treatment appears in patient's mood discomfort
				patient.GetComponent<MoodComponent>().AddDiscomfortModifier(
					procedureComponent.m_state.m_procedureQueue.m_activeTreatmentStates[procedureComponent.m_state.m_procedureQueue.m_activeTreatmentStates.Count-1].m_treatment.Entry);
				
				// For an inpatient, the receipt type sets the matching hospital flag (blood bag,
				// IV fluid or oxygen mask); any other receipt type sets none.
				if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
				{	
					GameDBTreatment gameDBTreatment = procedureComponent.m_state.m_procedureQueue.m_activeTreatmentStates[procedureComponent.m_state.m_procedureQueue.m_activeTreatmentStates.Count-1].m_treatment.Entry;
					if(gameDBTreatment.ReceiptType == ReceiptType.BLOOD_BAG)
					{
						patient.GetComponent<HospitalizationComponent>().m_state.m_bloodBag = true;
					}
					if(gameDBTreatment.ReceiptType == ReceiptType.IV_BAG)
					{
						patient.GetComponent<HospitalizationComponent>().m_state.m_fluidstandMedicine = true;
					}
					if(gameDBTreatment.ReceiptType == ReceiptType.OXYGEN_MASK)
					{
						patient.GetComponent<HospitalizationComponent>().m_state.m_oxygenMask = true;
					}
				}

				
				// Typing: at a desk the doctor queues a type-in animation and then a looping type
				// idle, while at a mobile workstation no animation is queued; the typing sound
				// plays in both cases.
				if (GetParam(PARAM_PRINTER) > 0)
				{
					if (GetParam(PARAM_MOBILE_WORK_STATION) < 1)
					{
						doctorEntity.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_in", false, true);
						doctorEntity.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_idle", true, false);
					}
					
					doctorEntity.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_COMPUTER_TYPE", GLib.SoundEventCategory.SFX, 1f, 0f, true, false);
				}
				else
				{	
					// Paper-holder path: the first start and loop animations listed for slot 0's
					// object type are queued, so both lists must be non-empty.
					TileObject printer = GetEquipment(PARAM_PRINTER);
					
					String doctorAnimation = printer.m_state.m_gameDBObject.Entry.DefaultUseStartAnimations[0];
					String doctorLoopAnimation = printer.m_state.m_gameDBObject.Entry.DefaultUseAnimations[0];
					
					doctorEntity.GetComponent<AnimModelComponent>().QueueAnimation(doctorAnimation, false, true);
					doctorEntity.GetComponent<AnimModelComponent>().QueueAnimation(doctorLoopAnimation, true, false);				
				}
				
				SwitchState(STATE_DOCTOR_STOP_PRESCRIBING);
			}
		}
		
		public void UpdateStateDoctorStopPrescribing() 
		{
			GLib.Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity(); 
			if ( patient == null )
			{
				doctor.LogError("Patient is null abandoning script");
				SendMessage(doctor, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
				SwitchState(STATE_IDLE);
				return;				
			}

			ProcedureComponent procedureComponent = patient.GetComponent<ProcedureComponent>();
			// Guard against a stuck state: after 30 s the override is cancelled and the script
			// idles. With the 3 s and 6 s prescribing times set in this class, the check below
			// normally fires first.
			if (m_stateData.m_timeInState > 30.0f )
			{
				doctor.LogError("Suspiciously long prescribing, abandoning script");
				SendMessage(doctor, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
				SwitchState(STATE_IDLE);
				return;
			}
				
			// Example: on the paper-holder path the value is 6, so this ends once more than 6 s
			// have passed in STOP_PRESCRIBING.
			if (m_stateData.m_timeInState > GetParam(PARAM_PRESCRIBING_TIME))
			{
				SilenceCharacter(doctor);
				
				// The closing step mirrors the start: sit_type_out at a desk, Interrupt at a
				// mobile workstation, and otherwise the first end animation of slot 0's object.
				if (GetParam(PARAM_PRINTER) > 0)
				{
					if (GetParam(PARAM_MOBILE_WORK_STATION) < 1)
					{
						doctor.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_out", false, true);
					}
					else
					{
						doctor.GetComponent<UseComponent>().Interrupt();
					}										
				}
				else
				{
					TileObject printer = GetEquipment(PARAM_PRINTER);
					String doctorAnimation = printer.m_state.m_gameDBObject.Entry.DefaultUseEndAnimations[0];
					
					doctor.GetComponent<AnimModelComponent>().QueueAnimation(doctorAnimation, false, true);
				}
				
				// Skill points come from a tweakable database entry and are granted once per
				// prescribed treatment, so once per loop below.
				doctor.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(
					m_stateData.GetProcedure().RequiredDoctorQualifications,
					Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_TREATMENT_SKILL_POINTS").Value);				
				
				// Consecutive receipt treatments are prescribed in one visit: the queue advances
				// and START_PRESCRIBING runs again, including its 5 s wait for an outpatient,
				// before anything is handed over.
				if (procedureComponent.GetNextTreatmentType() == TreatmentType.RECEIPT)
				{
					procedureComponent.SwitchToNextTreatment(0);
                    SwitchState(STATE_DOCTOR_START_PRESCRIBING);					
				}
				else
				{
			        SwitchState(STATE_DOCTOR_PREPARE_RECEIPT);
				}
			}
		}
		
		private void UpdateStateDoctorPrepareReceipt()
		{
			GLib.Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			
			// Waits for the closing animation to finish; a fired doctor skips the wait.
			if (doctor.GetComponent<AnimModelComponent>().IsIdle() || doctor.GetComponent<EmployeeComponent>().IsFired() )
			{
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				
				// Inpatients get no paper receipt: any workstation use is interrupted, medicine is
				// marked prescribed, and the script ends through SAVING_RECEIPT.
				if ( patient.GetComponent<HospitalizationComponent>().IsHospitalized() )
				{
					if( doctor.GetComponent<UseComponent>().IsUsing() )
					{
						doctor.GetComponent<UseComponent>().Interrupt();
					}
					patient.GetComponent<HospitalizationComponent>().m_state.m_medicinePrescribed = true;
					SwitchState(STATE_DOCTOR_SAVING_RECEIPT);
					return;
				}
				
				// Typing path: the doctor walks to slot 0 to print, or ends through SAVING_RECEIPT
				// when slot 0 is empty. Being outside any room is only logged.
				if ( GetParam(PARAM_PRINTER) > 0 )
				{
					WalkComponent doctorWalkComponent = doctor.GetComponent<WalkComponent>();
					if ( MapScriptInterface.Instance.GetRoomAt(doctorWalkComponent) == null)
					{
						doctor.LogWarning("Doctor outside of their office when running ProcedureScriptTreatmentReceipt");
					}
					
					TileObject printer = GetEquipment(PARAM_PRINTER);
					if ( printer == null )
					{
						SwitchState(STATE_DOCTOR_SAVING_RECEIPT);
						return;
					}
					
					doctorWalkComponent.SetDestination(printer.GetDefaultUsePosition(), printer.GetFloorIndex(), MovementType.WALKING);					
					doctor.GetComponent<UseComponent>().ReserveObject(printer);
					SwitchState(STATE_DOCTOR_GOING_TO_PRINTER);
				}
				else
				{
					// Paper-holder path: the doctor is already at slot 0, so its use is
					// interrupted and USING_PRINTER waits until the use component is free.
					doctor.GetComponent<UseComponent>().Interrupt();
					SwitchState(STATE_DOCTOR_USING_PRINTER);
				}
			}
			
		}
		
		private void UpdateStateDoctorGoingToPrinter()
		{
			GLib.Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent doctorWalkComponent = doctor.GetComponent<WalkComponent>();
			
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			
			if (!doctorWalkComponent.IsBusy())
			{
				SilenceCharacter(patient);
				
				// A single use of the printer; USING_PRINTER waits for it to finish.
				doctor.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				
				SwitchState(STATE_DOCTOR_USING_PRINTER);
			}
		}
		
		private void UpdateStateDoctorUsingPrinter() 
		{
			GLib.Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent doctorWalkComponent = doctor.GetComponent<WalkComponent>();
			
			if (!doctor.GetComponent<UseComponent>().IsBusy())
			{
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			    // With the printout done, the doctor walks to the patient's interaction position
			    // showing a prescription bubble.
			    doctorWalkComponent.SetDestination(patient.GetComponent<BehaviorPatient>().GetInteractionPosition(), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
				
				SpeakCharacter(doctor, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_PRESCRIPTION");
				
				SwitchState(STATE_DOCTOR_GOING_TO_PATIENT);
			}
		}
		
		private void UpdateStateDoctorGoingToPaperHolder() 
		{
			GLib.Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent doctorWalkComponent = doctor.GetComponent<WalkComponent>();
			
			if (!doctorWalkComponent.IsBusy())
			{
				TileObject printer = GetEquipment(PARAM_PRINTER);
				doctor.GetComponent<AnimModelComponent>().SetDirection(printer.GetUseOrientation());
				doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				
				SwitchState(STATE_DOCTOR_START_PRESCRIBING);
			}
		}
		
		private void UpdateStateDoctorGoingToPatient() 
		{
			GLib.Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent doctorWalkComponent = doctor.GetComponent<WalkComponent>();
			
			if (!doctorWalkComponent.IsBusy())
			{
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				
				AnimModelComponent doctorModel = doctor.GetComponent<AnimModelComponent>();
				BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();
				
				// The doctor faces the patient; a standing patient also turns to the doctor, while
				// a seated one keeps their pose.
				doctor.GetComponent<AnimModelComponent>().SetDirection(behaviorPatient.GetInteractionOrientation(doctor));
				
				if (!patient.GetComponent<WalkComponent>().IsSitting())
				{
					patient.GetComponent<AnimModelComponent>().SetDirection(behaviorPatient.GetInteractionOrientationSelf(doctor));
				}
				
				// dialog
				doctor.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT");

				// The non-looping give-receipt animation is what GIVING_RECEIPT waits on.
				doctorModel.PlayAnimation("stand_doc_give_receipt", false);			
				
				SwitchState(STATE_DOCTOR_GIVING_RECEIPT);
			}
		}
		
		private void UpdateStateDoctorGivingReceipt()
		{
			GLib.Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			
			if (doctor.GetComponent<AnimModelComponent>().IsIdle())
			{
				// boredom
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				// Handing over the receipt reduces the patient's boredom by 10; the rest matches
				// the SAVING_RECEIPT ending.
				patient.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10f));
				
				// don't talk
				SilenceCharacter(doctor);
				
				SendMessage(doctor, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
				
				// The doctor is detached from the scene only after the finish message has been
				// sent to it.
				m_stateData.m_procedureScene.Doctor = null;
				
				SwitchState(STATE_IDLE);
			}
		}
		
		private void UpdateStateDoctorSavingReceipt()
		{
			GLib.Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
			
			// Ending for inpatients and for the case with an empty slot 0: waits until the
			// doctor's use component is free, then finishes as GivingReceipt does.
			if (!doctor.GetComponent<UseComponent>().IsBusy())
			{
				// boredom
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				patient.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, 10f));
				
				// don't talk
				SilenceCharacter(doctor);
				
				SendMessage(doctor, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
				
				m_stateData.m_procedureScene.Doctor = null;
				
				SwitchState(STATE_IDLE);
			}
		}

		/// <summary>
		/// The procedure counts as done once a finish or abort path has set IDLE.
		/// </summary>
		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}	
	}
}
