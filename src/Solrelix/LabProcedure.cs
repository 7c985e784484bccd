/*
 * Tracks one patient's lab examination as an entity whose persistent state moves through
 * LabProcedureState values. Update adds elapsed time, forces the procedure to finish when the
 * patient has left or it has run too long, times out sample delivery, and ends a test once its
 * duration has passed. FindRoom assigns a stat lab by finding a suitable lab specialist. The
 * equipment used is claimed by setting its User to this procedure and released by FreeEquipment.
 * IsIdle and ShouldShowBubble tell callers whether the procedure is waiting and whether its
 * equipment should show an indicator.
 */
using System;
using UnityEngine;
using GLib;

namespace Solrelix
{
	/// <summary>
	/// All fields are public with a parameterless constructor so the whole state can be returned
	/// from GetPersistentData and stored with the entity.
	/// </summary>
	public class LabProcedurePersistentData
	{
		public LabProcedureState m_labProcedureState;
		public EntityIDPointer<Entity> m_patient;
		public GameDBPointer<GameDBExamination> m_examination;
		public int m_equipmentIndex;
		public EntityIDPointer<TileObject> m_usedEquipment;
		public EntityIDPointer<Room> m_statLab;
		/// <summary>
		/// Real seconds since the last SwitchState; several transitions assign the state directly
		/// and leave this running.
		/// </summary>
		public float m_timeInState;
		public int m_uncoveredSymptomCount;
		/// <summary>
		/// Test duration in in-game hours, compared against m_timeInState after conversion.
		/// </summary>
		public float m_durationHours;
		public bool m_abandoned;

		public LabProcedurePersistentData() { }


		/// <summary>
		/// A new procedure starts at SamplingFinished with the sample storage recorded as its used
		/// equipment.
		/// </summary>
		public LabProcedurePersistentData( Entity patient, GameDBExamination examination, TileObject storage )
		{
			m_patient = patient;
			m_examination = examination;
			m_usedEquipment = storage;
			m_labProcedureState = LabProcedureState.SamplingFinished;
		}
	}


	public class LabProcedure : Entity
	{
		// Presistent state
		public LabProcedurePersistentData m_state;

		/// <summary>
		/// Builds the persistent state from the patient, examination and storage object.
		/// </summary>
		public LabProcedure( Entity patient, GameDBExamination examination, TileObject storage ) : base( "LabProcedure", 99u )
		{
			m_state = new LabProcedurePersistentData( patient, examination, storage );
		}

		public LabProcedure() { }


		/// <summary>
		/// Wraps state that already exists instead of creating a new one.
		/// </summary>
		public LabProcedure( LabProcedurePersistentData state )
		{
			m_state = state;
		}


		public override object GetPersistentData()
		{
			return m_state;
		}



		public override void Update( int updateCount, float deltaTime )
		{
			// Several batched updates are counted together: 3 updates of 0.02 s add 0.06 s.
			m_state.m_timeInState += updateCount * deltaTime;

			var patient = m_state.m_patient.GetEntity();

			// Despite potential narrative implications it's likely a good bet to always stop procedures using equipment,
			// when the patient is out of the clinic. It won't be difficult for the stuff to come and check the results anyway
			if ( m_state.m_labProcedureState != LabProcedureState.Finished && patient == null ) {
				// Set directly, not through SwitchState, so the timer is not reset.
				m_state.m_labProcedureState = LabProcedureState.Finished;
				FreeEquipment();
			}

			// Safety exits. After 24 in-game hours with the patient not on site (Spawned), or after 1 hour of a
			// player-controlled patient going to the doctor, the results are forced ready and the
			// equipment is freed.
			if ( patient != null && patient.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Spawned && m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds( 24 ) ) {
				// Very rarely, things might get stuck.
				m_state.m_labProcedureState = LabProcedureState.Finished;
				patient.GetComponent<ProcedureComponent>().FinishLabProceduresWithResultsReady();
				FreeEquipment();
			} else if ( patient != null && patient.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.GoingToDoctor && patient.GetComponent<BehaviorPatient>().m_state.m_controlMode == PatientControlMode.PlayerControl && m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds( 1 ) ) {
				// This transition is necessary to ensure results appear good to the player
				m_state.m_labProcedureState = LabProcedureState.Finished;
				patient.GetComponent<ProcedureComponent>().FinishLabProceduresWithResultsReady();
				FreeEquipment();
			}



			// States without a case body wait for other code to move them on; only the delivery,
			// testing and results states act here.
			switch ( m_state.m_labProcedureState ) {
				case LabProcedureState.SamplingFinished:
					break;
				case LabProcedureState.SampleBeingDelivered:
					// Four in-game hours after the last SwitchState, delivery is treated as done;
					// the warning is logged only when the patient still exists.
					if ( m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds( 4 ) ) { // It's unlikely the cleaning person would be so slow ...
						if ( patient != null ) {
							patient.LogWarning( "Lab procedure delivery timed out, switched to DeliveredToStatLab" );
						}
						// Set directly, so the timer keeps counting from the delivery state.
						m_state.m_labProcedureState = LabProcedureState.DeliveredToStatLab;
					}
					break;
				case LabProcedureState.DeliveredToStatLab:
					break;
				case LabProcedureState.ReadyForTesting:
					break;
				case LabProcedureState.ReservedForTesting:
					break;
				case LabProcedureState.BeingTested:

					UpdateBeingTested();
					break;
				case LabProcedureState.ProcessingResults:
					break;
				case LabProcedureState.ResultsReady:
					// Index at or above Length - 1 means the last required piece of equipment;
					// example: with 2 items, index 1 qualifies. Only hospitalized patients have
					// their results finished here.
					if ( m_state.m_equipmentIndex >= m_state.m_examination.Entry.LabTestingExaminationRef.Entry.Procedure.RequiredEquipment.Length - 1 &&
						 patient != null && patient.GetComponent<HospitalizationComponent>().IsHospitalized() ) {
						patient.GetComponent<ProcedureComponent>().FinishLabProceduresWithResultsReady();
					}
					break;
				case LabProcedureState.Finished:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Does nothing once a stat lab is set. Otherwise it looks for one only when the procedure
		/// has moved past SamplingFinished or the patient is hospitalized.
		/// </summary>
		public void FindRoom( bool onlyFree = true )
		{
			Entity patient = m_state.m_patient.GetEntity();
			if ( m_state.m_statLab == null ) {
				// Hospitalized patients use their own lab role.
				if ( m_state.m_labProcedureState != LabProcedureState.SamplingFinished || patient.GetComponent<HospitalizationComponent>().IsHospitalized() ) {
					var wantedRole = patient.GetComponent<HospitalizationComponent>().IsHospitalized() ? Database.Instance.GetEntry<GameDBEmployeeRole>( "EMPL_ROLE_LAB_FOR_HOSPITALIZED" ) : Database.Instance.GetEntry<GameDBEmployeeRole>( "EMPL_ROLE_LAB" );
					Entity employee = patient.GetComponent<BehaviorPatient>().FindLabSpecialist( m_state.m_examination.Entry.LabTestingExaminationRef.Entry, true, wantedRole );

					// A busy specialist is accepted for hospitalized patients, or when the caller
					// passes onlyFree = false.
					if ( employee == null && ( patient.GetComponent<HospitalizationComponent>().IsHospitalized() || !onlyFree ) ) {
						// If there is no free lab specialist, look for an occupied one
						employee = patient.GetComponent<BehaviorPatient>().FindLabSpecialist( m_state.m_examination.Entry.LabTestingExaminationRef.Entry, false, wantedRole );
					}

					if ( employee != null ) {
						var employeeRole = employee.GetComponent<EmployeeComponent>().GetHomeRoomType();
						// The lab is taken from the specialist's home room, and only when that
						// room type carries the stat_lab tag; otherwise m_statLab stays null.
						if ( employeeRole != null && employeeRole.HasTag( "stat_lab" ) ) {
							m_state.m_statLab = employee.GetComponent<EmployeeComponent>().m_state.m_homeRoom;
						}
					}
				}
			}
		}


		/// <summary>
		/// The only transition that resets m_timeInState, so timed checks measure from the last
		/// call here.
		/// </summary>
		public void SwitchState( LabProcedureState labProcedureState )
		{
			if ( SettingsManager.Instance.m_debugSettings.m_printStateChangesInLabProcedures.m_value ) {
				Log( "LabProcedure " + this.GetType() + ": new state " + labProcedureState );
			}

			m_state.m_labProcedureState = labProcedureState;
			m_state.m_timeInState = 0.0f;
		}

		/// <summary>
		/// When the test time passes, the procedure advances to the next equipment index and
		/// releases the current equipment.
		/// </summary>
		private void UpdateBeingTested()
		{
			if ( DayTime.Instance.RealTimeSecondsToIngameTimeHours( m_state.m_timeInState ) > m_state.m_durationHours ) {
				m_state.m_equipmentIndex++;
				FreeEquipment();
				SwitchState( LabProcedureState.ProcessingResults );
			}
		}

		/// <summary>
		/// True while the procedure waits in a queue state. Also true in SamplingFinished after
		/// 0.1666 in-game hours, about ten minutes, when the equipment is gone or neither used nor
		/// owned.
		/// </summary>
		public bool IsIdle()
		{
			if (
				m_state.m_labProcedureState == LabProcedureState.ReadyForTesting ||
				m_state.m_labProcedureState == LabProcedureState.DeliveredToStatLab ||
				m_state.m_labProcedureState == LabProcedureState.ProcessingResults
			) {
				return true;
			}

			// Give the procedure 10 minutes cooldown before its equipment can be freed
			if (
				m_state.m_labProcedureState == LabProcedureState.SamplingFinished &&
				m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.1666f) &&
				(m_state.m_usedEquipment == null || m_state.m_usedEquipment.GetEntity() == null || ( m_state.m_usedEquipment.GetEntity().User == null && m_state.m_usedEquipment.GetEntity().Owner == null ))
			) {
				return true;
			}


			return false;
		}

		/// <summary>
		/// Claims the equipment by setting its User to this procedure; nothing happens when no
		/// equipment is recorded.
		/// </summary>
		public void ReserveEquipment()
		{
			if ( m_state.m_usedEquipment == null ) {
				return;
			}
			m_state.m_usedEquipment.GetEntity().User = this;
		}

		/// <summary>
		/// Stores how many symptoms the lab result revealed, then marks the procedure finished
		/// without resetting the timer.
		/// </summary>
		public void Finish()
		{
			m_state.m_uncoveredSymptomCount = m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().UncoverSymptomsFromLabExamination( m_state.m_examination.Entry.LabTestingExaminationRef.Entry );
			m_state.m_labProcedureState = LabProcedureState.Finished;
		}

		/// <summary>
		/// Logs and returns when the equipment pointer or its entity is gone.
		/// </summary>
		public void FreeEquipment()
		{
			if ( m_state.m_usedEquipment == null || m_state.m_usedEquipment.GetEntity() == null ) {
				Debug.LogWarning( "Lab procedure, freeing deleted equipment." );
				return;
			}

			// Clears User only when it is this procedure or already empty; another user is
			// interrupted instead, and their UseComponent is expected to release the equipment.
			if ( m_state.m_usedEquipment.GetEntity().User == this || m_state.m_usedEquipment.GetEntity().User == null) {
				m_state.m_usedEquipment.GetEntity().User = null;
			} else {
				// Someone else is using the equipment, interrupt them so it gets released
				if ( m_state.m_usedEquipment.GetEntity().User.GetComponent<UseComponent>() != null ) {
					m_state.m_usedEquipment.GetEntity().User.GetComponent<UseComponent>().Interrupt();
				}
			}
		}

		public override string ToString()
		{
			// Builds a one-line debug summary; patient and department read "(Patient left)" once
			// the patient entity is gone.
			string patientString = m_state.m_patient.GetEntity() == null ? "(Patient left)" : m_state.m_patient.GetEntity().Name;
			string departmentName = m_state.m_patient.GetEntity() == null ? "(Patient left)" : StringTable.GetInstance().GetLocalizedText( m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_department.GetEntity().m_departmentPersistentData.m_departmentType.Entry );
			string roomString = m_state.m_statLab == null ? "[NONE]" : m_state.m_statLab.m_entityID.ToString();
			return m_state.m_examination.Entry.DatabaseID + " " + patientString + ", " + departmentName + "   ROOM " + roomString + " " + m_state.m_labProcedureState + "   EQ " + m_state.m_equipmentIndex + "   Time "  + (int)m_state.m_timeInState + "\n";
		}

		/// <summary>
		/// Never shown for the last equipment step. A deleted equipment entity is not just skipped:
		/// the procedure jumps to ResultsReady and drops the pointer.
		/// </summary>
		public bool ShouldShowBubble( int floorIndex )
		{
			if ( m_state.m_equipmentIndex >= m_state.m_examination.Entry.LabTestingExaminationRef.Entry.Procedure.RequiredEquipment.Length - 1 ) {
				return false;//a lab procedure can appear as being BeingTested/ResultsReady if it takes longer than the procedure time to test the patient or the results are ready and he hasn't returned home yet
			}

			if ( m_state.m_usedEquipment == null ) {
				return false;
			}

			if ( m_state.m_usedEquipment.GetEntity() == null ) {
				Debug.LogWarning( "Lab procedure, deleted equipment." );
				m_state.m_labProcedureState = LabProcedureState.ResultsReady;
				m_state.m_usedEquipment = null;
				return false;
			}

			// The indicator appears only on the floor that holds the equipment.
			if ( m_state.m_usedEquipment.GetEntity().GetFloorIndex() != floorIndex ) {
				return false;
			}

			return m_state.m_labProcedureState == LabProcedureState.BeingTested || m_state.m_labProcedureState == LabProcedureState.ResultsReady;
		}
	}
}
