/*
 * Drives a hospital doctor character as a state machine stored in m_state, which GetPersistentData
 * hands out for saving. Update advances two timers each frame and dispatches on
 * m_state.m_doctorState. Most work is picked in the Idle handler: go home, train, eat lunch, do
 * rounds, meet needs, file reports or take free time. Longer tasks run through ProcedureComponent,
 * and their handlers wait until it is no longer busy before returning to the workplace or to Idle.
 * Shift changes snapshot this doctor's patients so TakeBackPatients can reclaim them after the
 * commute back. The reserved and override states are set from outside through ReceiveMessage and
 * SetReserved.
 */
using System.Collections.Generic;
using UnityEngine;
using GLib;

namespace Solrelix
{
	public class BehaviorDoctor : Behavior
	{
		/// <summary>
		/// Saved state for this doctor: current state, timers, patients, counters and statistics.
		/// </summary>
		public BehaviorDoctorPrototypeData m_state;

		/// <summary>
		/// Cap on pending reports, applied when the doctor leaves for home. For example, 14 pending
		/// reports become 10.
		/// </summary>
		const int MAX_REPORTS_TO_FILE = 10;

		/// <summary>
		/// Constructor for a new doctor. It builds fresh state and starts the looping idle
		/// animation.
		/// </summary>
		public BehaviorDoctor (Entity character) : base (character)
		{
			m_state = new BehaviorDoctorPrototypeData();
			m_state.CreatePatientScores();

			m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
		}

		/// <summary>
		/// Constructor that restores a doctor from saved state. CreatePatientScores is still called
		/// here, as in the other constructor, before any score is read. The entity name becomes
		/// "Doctor " followed by the full name from the personal info component.
		/// </summary>
		public BehaviorDoctor(Entity character, BehaviorDoctorPrototypeData stateData)
			: base (character)
		{
			m_state = stateData;
			m_state.CreatePatientScores();
			m_entity.Name = "Doctor " + m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
		}

		/// <summary>
		/// Places a newly hired doctor in the active department. If the walk destination lies in a
		/// room tagged for this doctor's workspace, that room becomes the home room. Otherwise the
		/// closest matching workspace on the current floor is used. If none is found, the doctor
		/// goes to a common room. The department's chief doctor, if there is one, becomes the
		/// supervisor, and boss modifiers are rechecked.
		/// </summary>
		public override void AddToHospital ()
		{
			EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
			employeeComponent.m_state.m_department = MapScriptInterface.Instance.GetActiveDepartment();

			Room curRoom = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>().GetDestinationTile(), Hospital.Instance.GetCurrentFloor().m_floorIndex);

			if (curRoom != null && curRoom.m_roomPersistentData.m_roomType.Entry.HasTag(GetWorkspaceRoomTag()))
			{
				employeeComponent.m_state.m_homeRoom = curRoom;
			} else {
				TileObject testWorkplace = MapScriptInterface.Instance.FindClosestWorkspace(
					GetComponent<WalkComponent>().GetDestinationTile(),
					Hospital.Instance.GetCurrentFloor().m_floorIndex,
					Hospital.Instance.m_activeDepartment.GetEntity(),
					GetWorkspaceRoomTag(), employeeComponent.m_state.m_shift, employeeComponent);
				if (testWorkplace != null)
				{
					// Takes the shift from HiringManager, not from the employee's own shift field.
					employeeComponent.SetWorkplace(testWorkplace.m_state.m_position, Hospital.Instance.GetCurrentFloor().m_floorIndex, HiringManager.Instance.m_shift, null);
				} else {
					employeeComponent.GoToCommonRoom();
					if(employeeComponent.m_state.m_homeRoom == null)
					{
						SwitchState(DoctorState.Idle);
					}
				}
			}

			// Records the hiring day. The walk floor is set to the current floor at the end of
			// this method.
			employeeComponent.m_state.m_startDay = DayTime.Instance.GetDay();

			if(employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_chiefDoctor != null)
			{
				employeeComponent.m_state.m_supervisor = employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_chiefDoctor;
				employeeComponent.CheckBossModifiers();
			}

			GetComponent<WalkComponent>().Floor = Hospital.Instance.GetCurrentFloor();
		}

		public override object GetPersistentData()
		{
			return m_state;
		}

		/// <summary>
		/// The only path here that resets both timers. Handlers compare m_timeInState against their
		/// thresholds, so any state entered through this method starts its countdowns from zero.
		/// </summary>
		public void SwitchState(DoctorState state)
		{
			m_state.m_doctorState = state;
			m_state.m_timeInState = 0.0f;
			m_state.m_timeCounter = 0.0f;
			if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
			{
				m_entity.Log("Character " + m_entity.Name + " switched to " + m_state.m_doctorState);
			}
		}

		/// <summary>
		/// Both timers grow before dispatch, so a handler sees time that includes this frame. A
		/// state with no case here, such as FiredAtHome, only advances the timers.
		/// </summary>
		public override void Update(float deltaTime)
		{
			m_state.m_timeInState += deltaTime;
			m_state.m_timeCounter += deltaTime;

			bool updateHospitalStatus = true;

			switch(m_state.m_doctorState)
			{
				case DoctorState.Idle:
				{
					UpdateStateIdle(deltaTime);
					break;
				}
				case DoctorState.GoingToWorkPlace:
				{
					UpdateStateGoingToWorkplace();
					break;
				}
				case DoctorState.FulfilingNeeds:
				{
					UpdateFulfilingNeeds();
					break;
				}
				case DoctorState.FilingReports:
				{
					UpdateStateFilingReports();
					break;
				}
				case DoctorState.FillingFreeTime:
				{
					UpdateStateFillingFreeTime(deltaTime);
					break;
				}
				case DoctorState.OverridenReservedForProcedure:
				{
					CheckPatientReservation();
					break;
				}
				case DoctorState.OverridenByProcedureScript:
				{
					CheckPatientReservation();
					break;
				}
				case DoctorState.DoctorsRounds:
				{
					UpdateStateDoctorsRounds();
					break;
				}
				case DoctorState.GoingHome:
				{
					UpdateStateGoingHome();
					break;
				}
				// Only the AtHome case leaves the hospital-wide "active characters this frame"
				// flag untouched. Every other state, including those with no case, sets it.
				case DoctorState.AtHome:
				{
					UpdateStateAtHome();

					updateHospitalStatus = false;
					break;
				}
				case DoctorState.Commuting:
				{
					UpdateStateCommuting();
					break;
				}
				case DoctorState.FinishedProcedure :
				{
					UpdateFinishedProcedure();
					break;
				}
				case DoctorState.Training :
				{
					UpdateTraining();
					break;
				}
			}

			if (updateHospitalStatus)
			{
				Hospital.Instance.m_currentHospitalStatus.m_hadAnyActiveCharactersThisFrame = true;
			}
		}

		/// <summary>
		/// Reads and writes the patient stored in m_state. The setter never refuses a value. It
		/// only logs a warning when one patient replaces another, and an error when the new
		/// patient's doctor is a different doctor who is still treating them.
		/// </summary>
		public Entity CurrentPatient
		{
			get
			{
				if(m_state.m_currentPatient == null)
					return null;
				return m_state.m_currentPatient.GetEntity();
			}
			set
			{
				if( m_state.m_currentPatient != null && value != null && m_state.m_currentPatient != value)
				{
					m_entity.LogWarning("Overwriting current patient (" + m_state.m_currentPatient + " -> " + value.GetEntityID() + ")");
				}
				if(value != null && value.GetComponent<BehaviorPatient>().m_state.m_doctor != null
					&& value.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() != m_entity
					&& value.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_currentPatient != null
					&& value.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_currentPatient.GetEntity() == value) 
				{
					m_entity.LogError("Stealing a patient! (" + value.GetEntityID() + ")");
				}
				m_state.m_currentPatient = value;
			}
		}

		/// <summary>
		/// A doctor with a work chair counts as at work only while sitting on it. Without a chair,
		/// standing on the workplace tile counts.
		/// </summary>
		public bool IsAtWorkplace(EmployeeComponent employeeComponent)
		{
			if(employeeComponent.GetWorkChair() != null)
			{
				return GetComponent<WalkComponent>().IsSittingOn(employeeComponent.GetWorkChair());
			} else if (employeeComponent.m_state.m_workPlacePosition == GetComponent<WalkComponent>().GetCurrentTile()) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// True only when the doctor is standing in the home room and that room is an on-call room.
		/// Doctors' rounds are started only from there.
		/// </summary>
		bool IsInHomeRoom()
		{
			Room curRoom = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>());
			Room workRoom = GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
			GameDBRoomType expectedType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM");

			if (curRoom == workRoom && workRoom.m_roomPersistentData.m_roomType == expectedType)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Lets a doctor leave once the department is closed, which an open department never
		/// allows. An on-call doctor waits until no hospitalized patients remain. In a pathology
		/// department, with that content present, the doctor instead waits until no active dead
		/// patients remain. Any other doctor only needs to have no current patient.
		/// </summary>
		bool CanLeaveClosedDepartment()
		{
			if (GetDepartment().IsClosed() == false)
			{
				return false;
			}

			GameDBRoomType expectedType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM");

			if (GetComponent<EmployeeComponent>().m_state.m_homeRoom != null && GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == expectedType)
			{
				// The presence of this database entry decides whether the pathology rule applies
				// at all.
				bool includePathology = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
				if (includePathology)
				{
					Department pathology = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY"));

					if (pathology != null && GetDepartment() == pathology)
					{
						return GetDepartment().GetActiveDeadPatientCount() == 0;
					}
				}

				return GetDepartment().GetHospitalizedPatientCount() == 0;
			}

			return m_state.m_currentPatient == null;
		}

		/// <summary>
		/// Runs on a shift change. When the current shift is not this doctor's shift, their shift
		/// has just ended. A controlled doctor then records their current patients, without
		/// duplicates, for TakeBackPatients. Every doctor rolls today's statistics into last-shift
		/// statistics and starts a fresh set.
		/// </summary>
		public void OnShiftChange()
		{
			if(m_state.m_controlled)
			{
				if(m_state.m_previousShiftPatients == null)
				{
					m_state.m_previousShiftPatients = new List<EntityIDPointer<Entity>>();
				}

				if (DayTime.Instance.GetShift() != GetComponent<EmployeeComponent>().m_state.m_shift)
				{
					m_state.m_previousShiftPatients.Clear();
					PatientsOfADoctor patientsOfADoctor = Hospital.Instance.GetPatientsOfADoctor(m_entity, false, false, false);

					foreach(Entity e in patientsOfADoctor.m_currentPatients)
					{
						if(m_state.m_previousShiftPatients.Contains(e) == false)
						{
							m_state.m_previousShiftPatients.Add(e);
						}
					}
				}
			}

			if (DayTime.Instance.GetShift() != GetComponent<EmployeeComponent>().m_state.m_shift)
			{
				m_state.m_lastShiftStatistics = m_state.m_todaysStatistics;
				m_state.m_todaysStatistics = new DoctorsStatistics();
			}
		}

		/// <summary>
		/// Decides what an idle doctor does next. A zero or negative delta returns at once, so
		/// nothing is decided on frames where no time passes.
		/// </summary>
		void UpdateStateIdle(float deltaTime)
		{
			EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();

			if (deltaTime <= 0.0f)
			{
				return;
			}

			CheckNoWorkplaceTimer(deltaTime);

			// Drops a patient who has left. It also drops one who is walking to a hospital bed, so
			// the patient no longer holds this doctor.
			if (m_state.m_currentPatient.GetEntity() != null)
			{
				if (m_state.m_currentPatient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Left)
				{
					m_state.m_currentPatient = null;
				} else if (m_state.m_currentPatient.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.GoingToBed) { 
					m_entity.LogError("Cleared hospitalized patient still reserving a doctor while walking around");
					m_state.m_currentPatient = null;
				}
			}

			// By operator precedence, the doctor goes home when the shift is over, or when they
			// are fired, or when a closed department allows leaving. All three cases apply only
			// while the doctor has no patient. The doctor also goes home after a long time with no
			// workspace, even if a patient is still set.
			if ((DayTime.Instance.GetShift() != employeeComponent.m_state.m_shift
				|| employeeComponent.IsFired()
				|| CanLeaveClosedDepartment()) && m_state.m_currentPatient == null
			|| employeeComponent.m_state.m_noWorkSpaceForLongTime)
			{
				// if he's getting fired, send him home
				GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomSpawnPosition(), 0, MovementType.WALKING);
				// The desk light is switched off and its animation reset, and the null-conditional
				// call skips this when there is no desk. Lunch and the diagnosis counters reset
				// here, so these counters run per shift.
				GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity()?.SetLightEnabled(false);
				GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity()?.GetComponent<AnimatedObjectComponent>().ForceFrame(0);

				m_state.m_hadLunch = false;
				m_state.m_correctlyDiagnosedPatients = 0;
				m_state.m_misdiagnosedPatients = 0;

				if (employeeComponent.IsFired())
				{
					employeeComponent.ResetWorkspace(false);
				}
				employeeComponent.ResetNoWorkSpaceFlags();

				m_state.m_reportsToFileCount = Mathf.Min(m_state.m_reportsToFileCount, MAX_REPORTS_TO_FILE);

				// Today's counts are added to the all-time totals.
				m_state.m_allTimeStatisics.m_correctlyDiagnosed += m_state.m_todaysStatistics.m_correctlyDiagnosed;
				m_state.m_allTimeStatisics.m_misdiagnosed += m_state.m_todaysStatistics.m_misdiagnosed;

				SwitchState(DoctorState.GoingHome);
			}
			else
			{
				// Needs come before training. The TrainingOverride check keeps a surgeon with
				// pending surgery, or a doctor whose patient is on the way, from leaving for
				// training.
				if(employeeComponent.ShouldGoToTraining())
				{
					if (CheckNeeds(AccessRights.STAFF_ONLY))
					{
						m_entity.GetComponent<SpeechComponent>().HideBubble();
						SwitchState( DoctorState.FulfilingNeeds);
						m_state.m_timeCounter = 0f;
						return;
					}

					if(TrainingOverride() == false && employeeComponent.GoToTraining(GetComponent<ProcedureComponent>()))
					{
						SwitchState(DoctorState.Training);
						return;
					}
				}

				// Path for a doctor who has a home room. FindWorkplace refreshes the seat, and the
				// doctor walks back to it when not already there.
				if(employeeComponent.m_state.m_homeRoom != null && employeeComponent.m_state.m_homeRoom.GetEntity() != null)
				{
					employeeComponent.FindWorkplace();

					if (IsAtWorkplace(employeeComponent) == false)
					{
						GoToWorkPlace();
					}

					// The one-second wait gives the state time to settle before a deleted
					// patient's reference is cleared.
					if(m_state.m_timeInState > 1f && m_state.m_currentPatient != null && m_state.m_currentPatient.GetEntity() == null)
					{
						m_entity.LogWarning("Cleared deleted patient still reserving a doctor");
						m_state.m_currentPatient = null;
					}

					if(m_state.m_isBrowsing == false && GetComponent<EmployeeComponent>().m_state.m_workDesk != null)
					{
						GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
					}

					// Browsing starts only once the doctor is seated at a chair. The desk shows a
					// random frame from 1 to 4, because the upper bound of the integer
					// Random.Range is exclusive.
					if(m_state.m_isBrowsing == false && employeeComponent.GetWorkChair() != null && IsAtWorkplace(employeeComponent))
					{
						GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_in", false, true);
						GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_idle", true);

						GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(Random.Range(1, 5));
						m_state.m_isBrowsing = true;
					}

					if(m_state.m_currentPatient == null)
					{
						// check for needs
						if (m_state.m_timeCounter > 1f)
						{							
							// Lunch is taken at most once per shift, guarded by m_hadLunch.
							// Night-shift doctors have m_hadLunch set when they start commuting,
							// so they skip it.
							if (DayTime.Instance.IsScheduledActionTime("SCHEDULE_STAFF_LUNCH", true)
								&& m_state.m_hadLunch == false)
							{
								GameDBProcedure procedureEntry = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_STAFF_LUNCH");

								if (GetComponent<ProcedureComponent>().GetProcedureAvailabilty(procedureEntry, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT) == ProcedureSceneAvailability.AVAILABLE)
								{
									GetComponent<ProcedureComponent>().StartProcedure(procedureEntry, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT);
									m_state.m_hadLunch = true;

									CancelBrowsing();
									m_entity.GetComponent<SpeechComponent>().HideBubble();
									SwitchState(DoctorState.FulfilingNeeds);

									return;
								}
							}

							// Rounds need both the rounds schedule and the doctor being in an
							// on-call home room, plus a room tagged "patient_medicine" chosen for
							// rounds.
							if (DayTime.Instance.IsScheduledActionTime("SCHEDULE_DOCTORS_ROUNDS", false) && IsInHomeRoom())
							{
								Room patientRoom = MapScriptInterface.Instance.FindRoomWithTagInDepartmentForDoctorsRounds(GetDepartment(), "patient_medicine", m_entity);
								if (patientRoom != null)
								{
									GameDBProcedure procedureEntry = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_DOCTORS_ROUNDS");
									GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, false);
									GetComponent<ProcedureComponent>().StartProcedure(procedureEntry, m_entity, GetDepartment(), patientRoom, AccessRights.STAFF, EquipmentListRules.ONLY_FREE);
									CancelBrowsing();

									SwitchState(DoctorState.DoctorsRounds);

									return;
								}
							}

							Department department = GetDepartment();
							// outpatient and inpatient mean "my kind of work is empty right now".
							// They are checked for clinic and non-clinic doctors respectively.
							bool outpatient = (GetDepartment().HasAnyWaitingPatients() == false) && GetComponent<EmployeeComponent>().IsClinicEmployee();
							bool inpatient  = (GetDepartment().HasAnyCriticalPatients() == false) && (GetComponent<EmployeeComponent>().IsClinicEmployee() == false);
							// Don't call inpatient doctors to check on stable people.
							bool criticalInpatient  = (employeeComponent.IsIdleEmployee() == false) && (GetDepartment().HasAnyCriticalPatients() == true) && (GetComponent<EmployeeComponent>().IsClinicEmployee() == false);
							// With more than three idle inpatient doctors, each check has a 5 in
							// 100 chance (rolls 0 to 4 out of 0 to 99) of letting this doctor
							// ignore critical patients.
							if (criticalInpatient && GetDepartment().GetIdleInpatientDoctors() > 3 && Random.Range(0, 100) < 5) {
								criticalInpatient = false;
							}

							// This flag holds only during the first in-game hour spent in the
							// current state. After that, scheduled procedures no longer keep the
							// doctor from needs and free time.
							bool hospitalizedPatientsWithProceduresScheduled = 
							(employeeComponent.IsIdleEmployee() == false)
							&& GetDepartment().HasAnyHospitalizedPatientsWithScheduledProcedures()
							&& GetComponent<EmployeeComponent>().IsClinicEmployee() == false 
							&& m_state.m_timeInState < DayTime.Instance.IngameTimeHoursToRealTimeSeconds(1)
							;

							GameDBEmployeeRole surgeryRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY");
							GameDBEmployeeRole anesthesiologyRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_ANESTHESIOLOGY");
							GameDBEmployeeRole assistRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_ASSIST");
							// The doctor counts as an on-duty surgeon only if they hold any of the
							// surgery roles, the department has valid surgery staff for their
							// shift, they are not an idle employee, and surgery is waiting or
							// critical surgery is scheduled. Clinic employees never count.
							bool surgeon = (employeeComponent.HasRole(surgeryRole) || employeeComponent.HasRole(anesthesiologyRole) || employeeComponent.HasRole(assistRole))
							&& ((department.m_departmentPersistentData.m_departmentValidity.m_surgeryStaff && employeeComponent.m_state.m_shift == Shift.DAY)
								|| (department.m_departmentPersistentData.m_departmentValidity.m_surgeryStaffNight && employeeComponent.m_state.m_shift == Shift.NIGHT))
							&& employeeComponent.IsIdleEmployee() == false
							&& (GetDepartment().HasWaitingSurgery() || GetDepartment().HasAnyCriticalSurgeryScheduled())
							&& GetComponent<EmployeeComponent>().IsClinicEmployee() == false;

							// Needs are met only when no critical inpatient, surgery or scheduled
							// procedure calls for the doctor.
							if(criticalInpatient == false && surgeon == false && hospitalizedPatientsWithProceduresScheduled == false && CheckNeeds(AccessRights.STAFF_ONLY))
							{
								CancelBrowsing();

								m_entity.GetComponent<SpeechComponent>().HideBubble();
								SwitchState( DoctorState.FulfilingNeeds);
							}
							else if (criticalInpatient == false && surgeon == false && hospitalizedPatientsWithProceduresScheduled == false)
							{
								if (outpatient || inpatient || employeeComponent.IsIdleEmployee())
								{
									// Filing a report uses one pending report, counted up by
									// PATIENT_RELEASED. Idle employees never file.
									if(m_state.m_reportsToFileCount > 0 && employeeComponent.IsIdleEmployee() == false)
									{
										GameDBProcedure procedureEntry = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_DOCTOR_FILING_REPORTS");

										if (GetComponent<ProcedureComponent>().GetProcedureAvailabilty(procedureEntry, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE) == ProcedureSceneAvailability.AVAILABLE)
										{
											GetComponent<ProcedureComponent>().StartProcedure(procedureEntry, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE);

											m_state.m_reportsToFileCount--;

											CancelBrowsing();
											SwitchState(DoctorState.FilingReports);
										}
									}
									else if(GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_HARD_WORKER") == false)
									{
										GameDBProcedure entry = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_NURSE_FREE_TIME");
										if (GetComponent<ProcedureComponent>().GetProcedureAvailabilty(entry, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT) == ProcedureSceneAvailability.AVAILABLE
										 && SettingsManager.Instance.m_debugSettings.m_disableFreeTime.m_value == false
										 && m_state.m_timeInState > 20)
										{
											GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, false);
											GetComponent<ProcedureComponent>().StartProcedure(entry, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT);

											CancelBrowsing();
											m_entity.GetComponent<SpeechComponent>().HideBubble();
											SwitchState(DoctorState.FillingFreeTime);
										}
									}
								}
							}

							m_state.m_timeCounter = 0f;
						}
					}
				}
				else if(employeeComponent.m_state.m_workPlacePosition != Vector2i.ZERO_VECTOR)
				{
					Room currentRoom = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex());
					if(currentRoom != null)
					{
						employeeComponent.m_state.m_homeRoom = currentRoom;
						employeeComponent.FindWorkplace();
						GoToWorkPlace();
					}
					else
					{
						employeeComponent.ResetWorkspace(true);
						employeeComponent.GoToCommonRoom();
					}
				}
				else
				{
					// Path for a doctor with no workplace at all, since ZERO_VECTOR means unset.
					// They walk to a random free spot in a valid common room. If ZERO_VECTOR comes
					// back, no spot was free and no walk starts.
					GameDBRoomType commonRoomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM");
					Room commonRoom = MapScriptInterface.Instance.FindValidRoomWithType(commonRoomType, GetDepartment());
					if (commonRoom != null)
					{
						Vector2i position = MapScriptInterface.Instance.GetRandomFreePosition(commonRoom, GetAccessRights());
						if(position != Vector2i.ZERO_VECTOR) {
							GetComponent<WalkComponent>().SetDestination(position, commonRoom.GetFloorIndex(), MovementType.WALKING);
							SwitchState(DoctorState.GoingToWorkPlace);
						}
					}
				}
			}
		}

		/// <summary>
		/// Waits for walking to finish, then settles in. A standing doctor turns toward the
		/// workplace.
		/// </summary>
		void UpdateStateGoingToWorkplace()
		{
			if(GetComponent<WalkComponent>().IsBusy() == false)
			{
				EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
				// If you're not sitting but you are in a work room and not going to your desk then turn in the direction of your desk.
				if(GetComponent<WalkComponent>().IsSitting() == false)
				{
					m_entity.GetComponent<AnimModelComponent>().SetDirection(GetWorkplaceUseDirection());
					m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);

					// If we ended up in a common room with no work then let the bubble know we don't have work to make.
					if(employeeComponent.m_state.m_homeRoom.GetEntity() != null && employeeComponent.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM"))
					{
						// Notify we don't have any work location for this employee.
						if(employeeComponent.m_state.m_noWorkSpaceReported == false && employeeComponent.IsFired() == false)
						{
							NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_WORKSPACE");
							employeeComponent.m_state.m_noWorkSpaceReported = true;
						}

						m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_QUESTION", -1);
					}
				}

				// Arriving turns the desk light on and shows desk frame 1. Mood, room and boss
				// modifiers are checked again, with the bookmark flag passed along.
				GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity()?.SetLightEnabled(true);
				GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity()?.GetComponent<AnimatedObjectComponent>().ForceFrame(1);

				// check satisfaction bonuses
				GetComponent<EmployeeComponent>().CheckMoodModifiers(IsBookmarked());
				GetComponent<EmployeeComponent>().CheckRoomSatisfactionBonuses();
				GetComponent<EmployeeComponent>().CheckBossModifiers();

				GetComponent<EmployeeComponent>().UpdateHomeRoom();

				CancelBrowsing();

				// Default clothes are restored only when the doctor is not standing on a biohazard
				// tile.
				if(GetComponent<WalkComponent>().IsOnBiohazard() == false)
				{
					GetComponent<AnimModelComponent>().RevertToDefaultClothes();
				}

				SwitchState(DoctorState.Idle);
			}
		}

		/// <summary>
		/// Waits for the need procedure to end. A fired doctor's workspace is reset every frame
		/// while waiting. Afterwards the doctor trains if due and able, and otherwise walks back to
		/// work. A fired doctor goes to Idle instead, and the Idle handler then sends them home.
		/// </summary>
		void UpdateFulfilingNeeds()
		{
			if(GetComponent<EmployeeComponent>().IsFired())
			{
				GetComponent<EmployeeComponent>().ResetWorkspace(false);
			}

			if(GetComponent<ProcedureComponent>().IsBusy() == false)
			{
				if(GetComponent<EmployeeComponent>().IsFired() == false)
				{
					if(GetComponent<EmployeeComponent>().ShouldGoToTraining())
					{
						if(GetComponent<EmployeeComponent>().GoToTraining(GetComponent<ProcedureComponent>()))
						{
							SwitchState(DoctorState.Training);
						}
						else
						{						
							GoToWorkPlace();
						}
					}
					else
					{
						GoToWorkPlace();
					}
				}
				else
				{
					SwitchState(DoctorState.Idle);
				}
			}
		}

		/// <summary>
		/// Rounds run as a procedure. When it ends, the doctor walks back to the workplace.
		/// </summary>
		void UpdateStateDoctorsRounds()
		{
			if (GetComponent<ProcedureComponent>().IsBusy() == false)
			{
				GoToWorkPlace();
			}
		}

		void UpdateStateFilingReports()
		{
			if(GetComponent<ProcedureComponent>().IsBusy() == false)
			{
				SwitchState(DoctorState.Idle);
			}
		}

		/// <summary>
		/// Like the needs handler, but the no-workplace timer keeps running during free time.
		/// Afterwards a doctor not at the workplace is sent back there, or goes to Idle otherwise.
		/// </summary>
		void UpdateStateFillingFreeTime(float deltaTime)
		{
			if(GetComponent<EmployeeComponent>().IsFired())
			{
				GetComponent<EmployeeComponent>().ResetWorkspace(false);
			}

			CheckNoWorkplaceTimer(deltaTime);

			if(GetComponent<ProcedureComponent>().IsBusy() == false)
			{
				if(IsAtWorkplace(GetComponent<EmployeeComponent>()) == false && GetComponent<EmployeeComponent>().IsFired() == false)
				{
					// If we ended up in the wrong room for our work then fix it.
					GoToWorkPlace();
				}
				else
				{
					SwitchState(DoctorState.Idle);
				}
			}
		}

		/// <summary>
		/// Runs once the walk to the spawn point has ended. A fired doctor unlinks every patient
		/// who still names them as doctor before entering FiredAtHome, which this class never
		/// leaves.
		/// </summary>
		void UpdateStateGoingHome()
		{
			if(GetComponent<WalkComponent>().IsBusy() == false)
			{
				if(GetComponent<EmployeeComponent>().IsFired())
				{
					foreach(Entity e in Hospital.Instance.m_characters)
					{
						if(e.GetComponent<BehaviorPatient>() != null && e.GetComponent<BehaviorPatient>().m_state.m_doctor == m_entity)
						{
							e.GetComponent<BehaviorPatient>().SetDoctor(null);
						}
					}
					SwitchState(DoctorState.FiredAtHome);
				}
				else
				{
					GetComponent<EmployeeComponent>().ResetNoWorkSpaceFlags();
					SwitchState(DoctorState.AtHome);
				}
			}
		}

		/// <summary>
		/// Every 20 seconds at home, mood is reset with 10, and the state timer restarts to measure
		/// the next interval.
		/// </summary>
		void UpdateStateAtHome ()
		{
			if(m_state.m_timeInState > 20f)
			{
				GetComponent<MoodComponent>().Reset(10f);
				m_state.m_timeInState = 0f;
			}

			m_entity.GetComponent<EmployeeComponent>().CheckNoWorkplaceAtHome();

			// Commuting starts in the doctor's own shift, or earlier when the employee component
			// says to start. It also requires an open department and a home room other than a
			// common room. A negative commute time means it is not set yet, so a simple duration
			// is assigned.
			if (DayTime.Instance.GetShift() == GetComponent<EmployeeComponent>().m_state.m_shift || GetComponent<EmployeeComponent>().ShouldStartCommuting())
			{
				if (GetDepartment().IsClosed() == false
				 && GetComponent<EmployeeComponent>().m_state.m_homeRoom != null
				 && GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType != Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM"))
				{
					GetComponent<MoodComponent>().Reset(-1f);
					if (GetComponent<EmployeeComponent>().m_state.m_shift == Shift.NIGHT)
					{
						m_state.m_hadLunch = true;
					}

					if(GetComponent<EmployeeComponent>().m_state.m_commuteTime < 0)
					{
						GetComponent<EmployeeComponent>().SetSimpleCommuteDuration();
					}

					SwitchState(DoctorState.Commuting);
				}
			}
		}

		/// <summary>
		/// The commute lasts m_commuteTime in-game hours, converted to real seconds. After that the
		/// doctor keeps waiting until the opposite-shift colleague is home, going home or
		/// commuting. This avoids two doctors holding the workplace at once.
		/// </summary>
		void UpdateStateCommuting()
		{
			if (m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(GetComponent<EmployeeComponent>().m_state.m_commuteTime))
			{
				if(GetDepartment().IsClosed() == false)
				{
					Entity oppositeShiftEmployee = GetComponent<EmployeeComponent>().GetOppositeShiftEmployee();
					if(oppositeShiftEmployee != null)
					{
						BehaviorDoctor behaviorDoctor = oppositeShiftEmployee.GetComponent<BehaviorDoctor>();
						if(behaviorDoctor.m_state.m_doctorState != DoctorState.AtHome
						&& behaviorDoctor.m_state.m_doctorState != DoctorState.GoingHome
						&& behaviorDoctor.m_state.m_doctorState != DoctorState.Commuting)
						{
							return;
						}
					}

					GetComponent<MoodComponent>().Reset(-1f);
					GetComponent<EmployeeComponent>().FindWorkplace();
					GoToWorkPlace();

					// Patients are taken back only by controlled doctors who are not due for
					// training, and only after the walk to work has started.
					if(m_state.m_controlled && GetComponent<EmployeeComponent>().ShouldGoToTraining() == false)
					{
						TakeBackPatients();
					}
				}
				else
				{
					GetComponent<EmployeeComponent>().ResetNoWorkSpaceFlags();
					SwitchState(DoctorState.AtHome);
				}
			}
		}

		/// <summary>
		/// Chooses a target by priority: the work chair, then the desk's use position, then the
		/// workplace tile. No walk is issued when the doctor is already there, for example within
		/// 0.25 units of the desk. The method always ends in GoingToWorkPlace, so the arrival
		/// handler runs on the next update.
		/// </summary>
		public void GoToWorkPlace()
		{
			EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();

			if (employeeComponent.GetWorkChair() != null)
			{
				TileObject chair = employeeComponent.GetWorkChair();
				WalkComponent walkComponent = GetComponent<WalkComponent>();

				if (walkComponent.IsSittingOn(chair) == false && walkComponent.IsWalkingTo(chair) == false)
				{
					GetComponent<WalkComponent>().GoSit(chair, MovementType.WALKING);
				}
			}
			else if (GetWorkDesk() != null)
			{
				Vector2f deskPosition = GetWorkDesk().GetDefaultUsePosition();
				if (deskPosition.subtract(GetComponent<WalkComponent>().m_state.m_currentPosition).length() > 0.25f)
				{
					GetComponent<WalkComponent>().SetDestination(deskPosition, GetWorkDesk().GetFloorIndex(), MovementType.WALKING);
				}
			}
			else if (GetComponent<EmployeeComponent>().m_state.m_workPlacePosition != GetComponent<WalkComponent>().GetCurrentTile())
			{
				// A zero workplace tile means no workplace, so the doctor is sent to a common
				// room.
				if(GetComponent<EmployeeComponent>().m_state.m_workPlacePosition == Vector2i.ZERO_VECTOR)
				{
					employeeComponent.GoToCommonRoom();
					if(employeeComponent.m_state.m_homeRoom == null)
					{
						SwitchState(DoctorState.Idle);
					}
				}
				else
				{
					GetComponent<WalkComponent>().SetDestination(GetComponent<EmployeeComponent>().m_state.m_workPlacePosition, GetComponent<EmployeeComponent>().m_state.m_workPlaceFloorIndex, MovementType.WALKING);
				}
			}

			SwitchState(DoctorState.GoingToWorkPlace);
		}

		/// <summary>
		/// Walks the needs from most critical down and starts the first available procedure for a
		/// need above 50. If needs of 70 and 60 exist and only the second one's procedure is free,
		/// the second is served. Returns false when nothing starts.
		/// </summary>
		bool CheckNeeds(AccessRights accessRights)
		{
			List<Need> needs = GetComponent<MoodComponent>().GetNeedsSortedFromMostCritical();
			foreach(Need need in needs)
			{
				if(need.m_currentValue > 50f)
				{
					// A doctor due for training looks for free equipment hospital-wide (ONLY_FREE) for needs.
					EquipmentListRules rules = GetComponent<EmployeeComponent>().ShouldGoToTraining() ? EquipmentListRules.ONLY_FREE : EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT;
					if(GetComponent<ProcedureComponent>().GetProcedureAvailabilty(need.m_gameDBNeed.Entry.Procedure, m_entity, GetDepartment(), accessRights, rules) == ProcedureSceneAvailability.AVAILABLE)
					{
						GetComponent<ProcedureComponent>().StartProcedure(need.m_gameDBNeed.Entry.Procedure, m_entity, GetDepartment(), accessRights, rules);
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Short pause of 3 seconds after a procedure. IsFree still reports the doctor as available
		/// during it.
		/// </summary>
		void UpdateFinishedProcedure()
		{
			if(m_state.m_timeInState > 3f)
			{
				SwitchState(DoctorState.Idle);
			}
		}

		/// <summary>
		/// Counts time spent with a common room as home room. Past half an in-game hour, the doctor
		/// is flagged, and the Idle handler then sends them home.
		/// </summary>
		void CheckNoWorkplaceTimer(float deltaTime)
		{
			EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
			if(employeeComponent.m_state.m_homeRoom != null && employeeComponent.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM"))
			{
				employeeComponent.m_state.m_noWorkSpaceTimeCounter += deltaTime;
				if(employeeComponent.m_state.m_noWorkSpaceTimeCounter > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
				{
					employeeComponent.m_state.m_noWorkSpaceForLongTime = true;
				}
			}
		}

		/// <summary>
		/// Picks how the next diagnosis proceeds. The chance of a different approach is (4 - skill)
		/// * 10 percent, with the diagnostic-genius perk adding 1 to skill. Skill 2 without the
		/// perk gives 20%, and skill 3 with it gives 0%. Certainty up to 33 picks RANDOM. Up to
		/// 66.7 it picks INVESTIGATION on rolls 51 to 99, otherwise HIGH_LIKELIHOOD. Higher
		/// certainty picks AMBIGUOUS.
		/// </summary>
		public void SelectNextDiagnosticApproach(float certainty)
		{
			float deciscionPower = GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_DOC_QUALIF_DIAGNOSIS");
			deciscionPower += GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_DIAGNOSTIC_GENIUS") ? 1 : 0;
			float percentageForDifferentApproach = (4 - deciscionPower) * 10;
			if (Random.Range(0, 100) < percentageForDifferentApproach)
			{
				if (certainty <= 33f)
					m_state.m_nextDiagnosticApproach = DiagnosticApproach.RANDOM;
				else if (certainty <= 66.7f)
					m_state.m_nextDiagnosticApproach = Random.Range(0, 100) > 50 ? DiagnosticApproach.INVESTIGATION : DiagnosticApproach.HIGH_LIKELIHOOD;
				else
					m_state.m_nextDiagnosticApproach = DiagnosticApproach.AMBIGUOUS;
			}
			else
			{
				m_state.m_nextDiagnosticApproach = DiagnosticApproach.WAIT_TO_BE_CERTAIN;
			}
		}

		/// <summary>
		/// Stops the browsing flag and puts the desk, if any, back on frame 1, so the next Idle
		/// pass can start browsing again.
		/// </summary>
		public void CancelBrowsing()
		{
			m_state.m_isBrowsing = false;
			if(GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity() != null)
			{
				GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
			}
		}

		/// <summary>
		/// Every message cancels browsing first. The override messages set the state directly,
		/// bypassing SwitchState, so the timers are not reset.
		/// </summary>
		public override void ReceiveMessage(Message message)
		{
			CancelBrowsing();

			if(message.m_messageID == Messages.OVERRIDE_BY_PROCEDURE_SCRIPT)
			{
				m_state.m_doctorState = DoctorState.OverridenByProcedureScript;
			}
			else if (message.m_messageID == Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT)
			{
				m_state.m_doctorState = DoctorState.Idle;
			}
			else if (message.m_messageID == Messages.BLADDER_REDUCED)
			{
				GetComponent<MoodComponent>().GetNeed("NEED_BLADDER").ReduceRandomized(message.m_mainParameter, GetComponent<MoodComponent>());
			}
			else if (message.m_messageID == Messages.HUNGER_REDUCED)
			{
				GetComponent<MoodComponent>().GetNeed("NEED_HUNGER_STAFF").ReduceRandomized(message.m_mainParameter, GetComponent<MoodComponent>());
			}
			else if (message.m_messageID == Messages.REST_REDUCED)
			{
				GetComponent<MoodComponent>().GetNeed("NEED_REST").Reduce(message.m_mainParameter, GetComponent<MoodComponent>());
			}
			else if (message.m_messageID == Messages.PATIENT_RELEASED)
			{
				// Each released patient adds one report to file. The count is capped at
				// MAX_REPORTS_TO_FILE when the doctor goes home.
				m_state.m_reportsToFileCount++;
			}
			else if (message.m_messageID == Messages.DOCTOR_FINISHED_PROCEDURE)
			{
				// Releases the reservation, which sets Idle, then moves straight to
				// FinishedProcedure for its 3-second pause.
				SetReserved(false, string.Empty, null);
				SwitchState(DoctorState.FinishedProcedure);
			}

		}

		/// <summary>
		/// A doctor due for training is never free. Otherwise a doctor is free while walking to
		/// work with no patient, or, when not fired, while Idle with no patient or in
		/// FinishedProcedure.
		/// </summary>
		public override bool IsFree()
		{
			if(GetComponent<EmployeeComponent>().ShouldGoToTraining())
			{
				return false;
			}

			if (m_state.m_doctorState == DoctorState.GoingToWorkPlace && m_state.m_currentPatient == null)
			{
				return true;
			}

			return (m_state.m_doctorState == DoctorState.Idle && m_state.m_currentPatient == null
				|| m_state.m_doctorState == DoctorState.FinishedProcedure)
				&& GetComponent<EmployeeComponent>().IsFired() == false;
		}

		/// <summary>
		/// Availability for a given patient. A null or hospitalized patient falls back to the
		/// general check. An idle doctor with no patient is free. A doctor who is not fired stays
		/// free, while Idle or finishing, for the patient they hold or the one from their last
		/// procedure.
		/// </summary>
		public override bool IsFree(Entity patient)
		{
			if(GetComponent<EmployeeComponent>().ShouldGoToTraining())
			{
				return false;
			}

			if (patient == null || patient.GetComponent<HospitalizationComponent>().IsHospitalized())
				return IsFree();

			if (m_state.m_doctorState == DoctorState.Idle && m_state.m_currentPatient == null)
				return true;

			if (m_state.m_currentPatient == patient && (m_state.m_doctorState == DoctorState.Idle || m_state.m_doctorState == DoctorState.FinishedProcedure)
			 && GetComponent<EmployeeComponent>().IsFired() == false)
				return true;

			if (m_state.m_lastProcedurePatient == patient && (m_state.m_doctorState == DoctorState.Idle || m_state.m_doctorState == DoctorState.FinishedProcedure)
			 && GetComponent<EmployeeComponent>().IsFired() == false)
				return true;

			return false;
		}

		/// <summary>
		/// Hidden while off the map: at home, commuting, or fired at home.
		/// </summary>
		public override bool IsHidden()
		{
			return m_state.m_doctorState == DoctorState.AtHome || m_state.m_doctorState == DoctorState.Commuting || m_state.m_doctorState == DoctorState.FiredAtHome;
		}

		/// <summary>
		/// The employee component runs the training and returns true when it is done.
		/// </summary>
		public void UpdateTraining()
		{
			if(GetComponent<EmployeeComponent>().UpdateTraining(GetComponent<ProcedureComponent>()))
			{
				SwitchState(DoctorState.Idle);
			}
		}

		/// <summary>
		/// True when an idle doctor is needed more than training is. That covers an on-duty surgeon
		/// while surgery waits, or a doctor whose patient is being called or walking over.
		/// </summary>
		public bool TrainingOverride()
		{
			GameDBEmployeeRole surgeryRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY");
			GameDBEmployeeRole anesthesiologyRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_ANESTHESIOLOGY");
			GameDBEmployeeRole assistRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_ASSIST");
			EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();

			bool surgeon = (employeeComponent.HasRole(surgeryRole) || employeeComponent.HasRole(anesthesiologyRole) || employeeComponent.HasRole(assistRole))
				&& ((GetDepartment().m_departmentPersistentData.m_departmentValidity.m_surgeryStaff && employeeComponent.m_state.m_shift == Shift.DAY)
					|| (GetDepartment().m_departmentPersistentData.m_departmentValidity.m_surgeryStaffNight && employeeComponent.m_state.m_shift == Shift.NIGHT))
			&& (GetComponent<Behavior>().GetDepartment().HasWaitingSurgery() || GetComponent<Behavior>().GetDepartment().HasAnyCriticalSurgeryScheduled());

			if(m_state.m_doctorState == DoctorState.Idle && surgeon)
			{
				return true;
			}

			if(m_state.m_doctorState == DoctorState.Idle && m_state.m_currentPatient != null && m_state.m_currentPatient.GetEntity() != null)
			{
				if(m_state.m_currentPatient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.WaitingBeingCalled
				|| m_state.m_currentPatient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.GoingToDoctor)
				{
					return true;
				}
			}

			return false;
		}

		public override bool IsBookmarked()
		{
			return m_state.m_bookmarked;
		}

		/// <summary>
		/// Toggles the bookmark and returns true when it changed. It returns false if the manager
		/// refused to add the doctor, and the flag then stays off.
		/// </summary>
		public override bool SwitchBookmarked()
		{
			if(m_state.m_bookmarked)
			{
				BookmarkedCharacterManager.Instance.RemoveCharacter(m_entity);
				m_state.m_bookmarked = false;

				return true;
			}
			else
			{
				if(BookmarkedCharacterManager.Instance.AddBookmarkedCharacter(m_entity))
				{
					m_state.m_bookmarked = true;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Counts per-shift diagnosis results, since the counters reset when the doctor goes home.
		/// From the fifth correct diagnosis, each call adds the productive modifier. From the third
		/// misdiagnosis, it adds the doubtful modifier.
		/// </summary>
		public void UpdatePatientsDoctorModifier(bool correctDiagnose)
		{
			if(correctDiagnose)
			{
				m_state.m_correctlyDiagnosedPatients++;
			}
			else
			{
				m_state.m_misdiagnosedPatients++;
			}

			if(m_state.m_correctlyDiagnosedPatients >= 5)
			{
				GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_PRODUCTIVE");
			}

			if(m_state.m_misdiagnosedPatients >= 3)
			{
				GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_DOUBTFUL");
			}
		}

		/// <summary>
		/// Walking switches to "walk_slow" when the need at index 2 is above 80, or when the
		/// infected modifier is present. Every other animation ID passes through unchanged.
		/// </summary>
		public override string GetSpecificAnimation(string animationID)
		{
			if(animationID == "walk")
			{
				if(GetComponent<MoodComponent>().m_state.m_needs[2].m_currentValue > 80 || GetComponent<MoodComponent>().HasSatisfactionModifier("DLC_INFECTED"))
				{
					return "walk_slow";
				}
			}

			return animationID;
		}

		/// <summary>
		/// Reserving sets the state directly, and unreserving returns to Idle. The procedure and
		/// patient are passed on to the employee component.
		/// </summary>
		public override void SetReserved(bool reserved, string procedureLocID, Entity patient)
		{
			m_state.m_doctorState = (reserved ? DoctorState.OverridenReservedForProcedure : DoctorState.Idle);
			GetComponent<EmployeeComponent>().SetReserved(procedureLocID, patient);
		}

		public override bool GetReserved()
		{
			return m_state.m_doctorState == DoctorState.OverridenReservedForProcedure;
		}

		/// <summary>
		/// A workspace move is postponed while the doctor is overridden, reserved, taking free time
		/// or meeting needs.
		/// </summary>
		public override bool ShouldMoveToNewWorkspace()
		{
			return m_state.m_doctorState != DoctorState.OverridenByProcedureScript
				&& m_state.m_doctorState != DoctorState.OverridenReservedForProcedure
				&& m_state.m_doctorState != DoctorState.FillingFreeTime
				&& m_state.m_doctorState != DoctorState.FulfilingNeeds;
		}

		/// <summary>
		/// Level-1 doctors use intern workspaces. All other levels use doctor workspaces.
		/// </summary>
		public override string GetWorkspaceRoomTag()
		{
			if(GetComponent<EmployeeComponent>().m_state.m_level == 1)
			{
				return "intern_workspace";
			}
			else
			{
				return "doctor_workspace";
			}
		}

		/// <summary>
		/// Frees a reserved or overridden doctor in three cases. The first, after 1000 seconds, is
		/// when the reserving patient was deleted. The second is when the reserving patient has
		/// left or is leaving. The third is when a clinic doctor, whose home room accepts
		/// outpatients, is reserved by a hospitalized patient collapsing outside bed who is not
		/// their own.
		/// </summary>
		void CheckPatientReservation()
		{
			if(m_state.m_timeInState > 1000f) // 1000f is an arbitrary number to avoid hitting this block so quickly that it would cause visual issues
			{
				if (GetComponent<EmployeeComponent>().m_state.m_reservedByPatient != null && GetComponent<EmployeeComponent>().m_state.m_reservedByPatient.GetEntity() == null)
				{
					m_entity.LogError("Doctor reserved by a deleted patient for " + m_state.m_timeInState);
					SwitchState(DoctorState.Idle);
					return;
				}
			}

			if(GetComponent<EmployeeComponent>().m_state.m_reservedByPatient.GetEntity() != null)
			{
				Entity reservedByPatient = GetComponent<EmployeeComponent>().m_state.m_reservedByPatient.GetEntity();
				if(reservedByPatient.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Left
					|| reservedByPatient.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Leaving)
				{
					SwitchState(DoctorState.Idle);
					m_entity.LogError("Doctor reserved by a patient who left");
					return;
				}

				GameDBRoomType roomEntry = GetComponent<EmployeeComponent>().GetHomeRoomType();

				if (roomEntry != null
					&& roomEntry.AcceptsOutpatients
					&& reservedByPatient.GetComponent<HospitalizationComponent>().IsHospitalized()
					&& reservedByPatient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState != HospitalizationState.CollapsingInBed
					&& reservedByPatient.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Collapsing
					&& reservedByPatient.GetComponent<BehaviorPatient>().m_state.m_doctor != m_entity)
				{
					SwitchState(DoctorState.Idle);
					m_entity.LogError("Clinic doctor reserved by a hospitalized patient " + reservedByPatient.Name);
					return;
				}
			}
		}

		/// <summary>
		/// Keeps a rolling window of the last N patient scores, N taken from the tweakable count.
		/// Each entry shifts down one slot, the oldest falls off, and the newest goes in the last
		/// slot. For example, with satisfaction 80 at weight 50, the satisfaction term is 80 * 50 /
		/// 100 = 40. The summed score is cut to an int and raised to at least 0.
		/// </summary>
		public void AddPatientScore(int satisfaction, int discomfort, int collapseCount, int misdiagnosedCount, bool dead)
		{
			int arraySize = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_DOCTOR_SCORE_PATIENT_COUNT").Value;
			for (int i = 0; i < arraySize - 1; i++)
			{
				m_state.m_patientScores[i] = m_state.m_patientScores[i + 1];
			}

			// / 100f because they are stored as percentages in the table all the other values are int directly
			m_state.m_patientScores[arraySize - 1] =
				System.Math.Max(0, (int)(
					  (satisfaction * Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_DOC_RATING_SATISFACTION").Value / 100f) 
					+ (discomfort   * Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_DOC_RATING_DISCOMFORT").Value   / 100f)
					+ collapseCount * Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_DOC_RATING_EACH_COLLAPSE").Value
					+ misdiagnosedCount * Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_DOC_RATING_EACH_MISDIAGNOSIS").Value
					+ (dead ? Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_DOC_RATING_DEAD").Value : 0)
				));
			
		}

		/// <summary>
		/// Averages only filled slots, so -1 entries are skipped. Integer division truncates: 70
		/// and 55 give 125 / 2 = 62. With no scores yet, the result is 50.
		/// </summary>
		public int GetAveragePatientScore()
		{
			int arraySize = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_DOCTOR_SCORE_PATIENT_COUNT").Value;
			int sum= 0;
			int count = 0;

			for (int i = 0; i < arraySize; i++)
			{
				if(m_state.m_patientScores[i] > -1) // if the rating is -1 it means that this patient entry is empty
				{
					sum += m_state.m_patientScores[i];
					count++;
				}
			}

			if(count == 0) // divide by 0 check
			{
				return 50;
			}

			return sum / count;
		}

		/// <summary>
		/// Runs after the commute back. It reclaims patients saved at shift change whose
		/// hospitalization matches this doctor's kind (inpatient or clinic) and who are still in
		/// this department. Each must have a current doctor who is not actively treating them as
		/// current patient. The saved list is then emptied, so each snapshot is used once.
		/// </summary>
		public void  TakeBackPatients()
		{
			if(m_state.m_previousShiftPatients == null)
			{
				m_state.m_previousShiftPatients = new List<EntityIDPointer<Entity>>();
			}

			bool isInpatientDoctor = GetComponent<EmployeeComponent>().IsClinicEmployee() == false;
			Department department = GetDepartment();
			foreach(EntityIDPointer<Entity> e in m_state.m_previousShiftPatients)
			{
				if(e.GetEntity() != null
					&& isInpatientDoctor == e.GetEntity().GetComponent<HospitalizationComponent>().IsHospitalized()
					&& department == e.GetEntity().GetComponent<BehaviorPatient>().GetDepartment()
					&& e.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor != null
					&& e.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() != null
					&& e.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_currentPatient != e.GetEntity())
				{
					e.GetEntity().GetComponent<BehaviorPatient>().SetDoctor(m_entity);
				}
			}

			m_state.m_previousShiftPatients.Clear();
		}

		/// <summary>
		/// Label under which this behavior's update is profiled.
		/// </summary>
		public override string GetProfilerName()
		{
			return "Hospital::UpdateCharacterDoctor";
		}
	}
}
