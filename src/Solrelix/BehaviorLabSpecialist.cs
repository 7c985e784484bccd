/*
 * Runs a lab specialist as a per-frame state machine. Update adds the frame time to the time in
 * state and drops references to patients that were deleted or have left. It then calls one handler
 * for the current LabSpecialistState, and most handlers call SwitchState once their walk, use or
 * procedure component is no longer busy. In a stat lab the idle handler scans idle lab procedures,
 * and SelectNextLabProcedureStep turns a procedure's LabProcedureState into a walk, a reservation
 * and a new specialist state; the sample, note-writing and equipment handlers then move both the
 * procedure and the specialist forward until no further step is found. Around this work the same
 * loop handles shifts, commuting, going home, lunch, needs, free time and training. All of this
 * state lives in m_state, which is returned for saving, and ReceiveMessage and SetReserved let
 * procedure scripts and reservations set the state from outside.
 */
using System;
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{
/**
 *  117 Lab Specialist Behavior
 */

	public class BehaviorLabSpecialist : Behavior
	{
		/// <summary>
		/// Holds every value this behavior keeps between frames. GetPersistentData returns this
		/// same object, so any value that must survive a save has to be a field of it and not of
		/// the class.
		/// </summary>
		public BehaviorLabSpecialistData m_state;

		/// <summary>
		/// Starts with fresh default state. Unlike the loading constructor below, it does not
		/// rename the entity.
		/// </summary>
		public BehaviorLabSpecialist(GLib.Entity character) : base(character)
		{
			m_state = new BehaviorLabSpecialistData();
		}
		/// <summary>
		/// Builds the behavior from saved state, so the specialist resumes whatever state and
		/// timers were stored. It also names the entity "Technologist " followed by the full name
		/// held in its CharacterPersonalInfoComponent.
		/// </summary>
		public BehaviorLabSpecialist(GLib.Entity character, BehaviorLabSpecialistData state) : base(character)
		{
			m_state = state;

			m_entity.Name = "Technologist " + m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
		}

		/// <summary>
		/// Places a newly placed specialist. It first assigns the active department. It then picks
		/// a home room: the room under the walk destination if that room carries the workspace tag,
		/// otherwise the closest matching workspace desk, otherwise the common room. After that it
		/// records the start day, the supervisor and the floor.
		/// </summary>
		public override void AddToHospital()
		{
			var employeeComponent = GetComponent<EmployeeComponent>();
			employeeComponent.m_state.m_department = (EntityIDPointer<Department>)MapScriptInterface.Instance.GetActiveDepartment();

			// The room is looked up at the walk destination tile on the floor currently shown, not
			// at the character's present tile.
			Room activeRoom = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>().GetDestinationTile(), Hospital.Instance.GetCurrentFloor().m_floorIndex);
			if (activeRoom != null &&
				activeRoom.m_roomPersistentData.m_roomType.Entry.HasTag(GetWorkspaceRoomTag()))
			{
				employeeComponent.m_state.m_homeRoom = (EntityIDPointer<Room>)activeRoom;
			}
			else
			{
				// The desk search is limited to the active department, the workspace room tag and
				// the employee's own shift. The employee component is also passed in.
				TileObject workDesk = MapScriptInterface.Instance.FindClosestWorkspace(GetComponent<WalkComponent>().GetDestinationTile(), Hospital.Instance.GetCurrentFloor().m_floorIndex, Hospital.Instance.m_activeDepartment.GetEntity(), GetWorkspaceRoomTag(), employeeComponent.m_state.m_shift, employeeComponent);
				if (workDesk != null)
				{
					// The workplace is set using the hiring manager's current shift value.
					employeeComponent.SetWorkplace(workDesk.m_state.m_position, Hospital.Instance.GetCurrentFloor().m_floorIndex, HiringManager.Instance.m_shift);
				}
				else
				{
					// Falls back to the common room when no workspace desk was found.
					employeeComponent.GoToCommonRoom();

					//No door available, shouldn't happen since GoToCommonRoom checks FindValidRoomWithType
					if (employeeComponent.m_state.m_homeRoom == null)
					{
						// If GoToCommonRoom left no home room, the specialist starts in Idle. The
						// idle handler then searches for a common room spot on its own.
						SwitchState(LabSpecialistState.Idle);
					}
				}
			}

			employeeComponent.m_state.m_startDay = DayTime.Instance.GetDay();
			// The chief doctor becomes supervisor only when the department has one.
			// CheckBossModifiers is only called in that case.
			if (employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_chiefDoctor != null)
			{
				employeeComponent.m_state.m_supervisor = employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_chiefDoctor;
				employeeComponent.CheckBossModifiers();
			}

			// Called with false here, the same argument used when arriving at the workplace.
			employeeComponent.CheckChiefNodiagnoseDepartment(false);

			// Puts the walk component on the currently displayed floor, the same floor used for
			// the room and desk lookups above.
			GetComponent<WalkComponent>().Floor = Hospital.Instance.GetCurrentFloor();
		}

		public override object GetPersistentData()
		{
			return m_state;
		}

		/// <summary>
		/// Every state change goes through here and sets m_timeInState back to 0. Timers such as
		/// the 3 s note writing, the 20 s mood reset at home, the commute and the equipment timeout
		/// therefore count from the most recent switch. ReceiveMessage and SetReserved write the
		/// state directly and do not reset the timer.
		/// </summary>
		public void SwitchState(LabSpecialistState state)
		{
			m_state.m_labSpecialistState = state;
			m_state.m_timeInState = 0f;

			if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
				m_entity.Log("Character " + m_entity.Name + " switched to " + m_state.m_labSpecialistState);
		}

		override public void Update(float deltaTime)
		{
			// Time in state grows every frame before the handlers run, so a handler sees the time
			// that includes the current frame.
			m_state.m_timeInState += deltaTime;
		 
			// A patient pointer whose entity no longer exists is cleared with an error. A patient
			// still present but in PatientState.Left is cleared with a warning. Handlers after
			// this point can then assume any patient they find still exists.
			if (m_state.m_currentPatient != null && m_state.m_currentPatient.GetEntity() == null)
			{
				m_entity.LogError("Cleaned up deleted patient " + m_state.m_currentPatient.m_entityID);
				m_state.m_currentPatient = null;
			}
			else
			if (m_state.m_currentPatient != null &&
				m_state.m_currentPatient.GetEntity() != null &&
				m_state.m_currentPatient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Left)
			{
				m_entity.LogWarning("Cleaned up left patient " + m_state.m_currentPatient.m_entityID);
				m_state.m_currentPatient = null;
			}

			// Only the AtHome case clears this flag. Any state without a case here, such as
			// FiredAtHome, does nothing per frame but still counts as an active character.
			bool countAsActiveCharacter = true;
			switch (m_state.m_labSpecialistState)
			{
				case LabSpecialistState.Idle:
					UpdateStateIdle(deltaTime);
					break;
				case LabSpecialistState.GoingToWorkplace:
					UpdateStateGoingToWorkplace();
					break;
				case LabSpecialistState.FulfillingNeeds:
					UpdateStateFulfillingNeeds();
					break;
				case LabSpecialistState.FillingFreeTime:
					UpdateStateFillingFreeTime(deltaTime);
					break;
				case LabSpecialistState.OverridenByProcedureScript:
					// While a procedure script drives the character, this behavior only checks
					// whether it should release itself.
					UpdeteSafetyReleaseCheck();
					break;
				case LabSpecialistState.OverridenReservedForProcedure:
					// A reservation is dropped only when the reserving patient's entity has been
					// deleted. Any other reservation stays until SetReserved or the
					// finished-procedure message ends it.
					if (GetComponent<EmployeeComponent>().m_state.m_reservedByPatient != null &&
					    GetComponent<EmployeeComponent>().m_state.m_reservedByPatient.GetEntity() == null)
					{
						m_entity.LogError("Reserved by a patient who left, cleared!");
						SwitchState(LabSpecialistState.Idle);
					}

					break;
				case LabSpecialistState.GoingHome:
					UpdateStateGoingHome();
					break;
				case LabSpecialistState.AtHome:
					UpdateStateAtHome();
					
					//Hide the guy
					countAsActiveCharacter = false;

					break;
				case LabSpecialistState.Commuting:
					UpdateStateCommuting();
					break;
				case LabSpecialistState.GoingForSample:
					UpdateStateGoingForSample();
					break;
				case LabSpecialistState.GoingForSampleFromHospitalizedPatient:
					UpdateStateGoingForSampleFromHospitalizedPatient();
					break;
				case LabSpecialistState.TakingSample:
					UpdateStateTakingSample();
					break;
				case LabSpecialistState.ProcessingSampleFromPatient:
					UpdateStateProcessingSampleFromPatient();
					break;
				case LabSpecialistState.GoingToStoreSampleFromPatient:
					UpdateStateGoingToStoreSampleFromPatient();
					break;
				case LabSpecialistState.StoringSampleFromPatient:
					UpdateStateStoringSampleFromPatient();
					break;
				case LabSpecialistState.SampleFromPatientStored:
					UpdateStateSampleFromPatientStored();
					break;
				case LabSpecialistState.ReturningWithSample:
					UpdateStateReturningWithSample();
					break;
				case LabSpecialistState.GoingToEquipment:
					UpdateStateGoingToEquipment();
					break;
				case LabSpecialistState.UsingEquipment:
					UpdateStateUsingEquipment();
					break;
				case LabSpecialistState.StoppedUsingEquipment:
					UpdateStateStoppedUsingEquipment();
					break;
				case LabSpecialistState.StartWritingNotes:
					UpdateStateWritingNotes();
					break;
				case LabSpecialistState.StopWritingNotes:
					UpdateStopWritingNotes();
					break;
				case LabSpecialistState.FinishedProcedure:
					UpdateFinishedProcedure();
					break;
				case LabSpecialistState.Training:
					UpdateTraining();
					break;
			}

			// One active specialist in a frame is enough to set the hospital-wide flag for that
			// frame.
			if (countAsActiveCharacter)
				Hospital.Instance.m_currentHospitalStatus.m_hadAnyActiveCharactersThisFrame = true;
		}


		/// <summary>
		/// With a work chair, being at the workplace means sitting on that chair. Without one, it
		/// means standing exactly on the stored workplace tile. For example, a specialist standing
		/// at (5,7) with workplace (5,7) and no chair counts as present; one tile away does not.
		/// </summary>
		public bool IsAtWorkplace(EmployeeComponent employeeComponent)
		{
			if (employeeComponent.GetWorkChair() != null)
			{
				return GetComponent<WalkComponent>().IsSittingOn(employeeComponent.GetWorkChair());
			}
			else
			if (employeeComponent.m_state.m_workPlacePosition == GetComponent<WalkComponent>().GetCurrentTile())
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The getter returns null both when no patient is set and when the stored pointer no
		/// longer resolves to an entity.
		/// </summary>
		public Entity CurrentPatient
		{
			get
			{
				if (m_state.m_currentPatient == null)
					return null;
				return m_state.m_currentPatient.GetEntity();
			}
			set
			{
				// Only a change from one non-null patient to a different non-null one is logged.
				// Clearing with null, or setting a patient when none was set, is silent.
				if (m_state.m_currentPatient != null && value != null && m_state.m_currentPatient != value)
					m_entity.LogWarning($"Overwriting current patient ({m_state.m_currentPatient} -> {value.GetEntityID()})");
				m_state.m_currentPatient = value;
			}
		}


		// ---------------------------------------------
		// UPDATE STATE FUNCTIONS -----------------------
		// ---------------------------------------------

		private void UpdateStateIdle(float deltaTime)
		{
			// A zero or negative frame time, as in a paused frame, skips every idle decision and
			// leaves idle time unchanged.
			if (deltaTime <= 0)
				return ;

			// Idle time adds up across frames and is only reset when the specialist leaves for
			// needs or free time. The 10 s and free-time delay checks below read this total, not
			// m_timeInState.
			m_state.m_idleTime += deltaTime;

			EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();

			// The common-room timer runs before the go-home test, so the flag it may set is acted
			// on in this same frame.
			CheckNoWorkplaceTimer(deltaTime);

			// The specialist goes home when the current shift is not theirs, they are fired, the
			// department is closed, or they have spent too long without a workspace.
			if (DayTime.Instance.GetShift() != GetComponent<EmployeeComponent>().m_state.m_shift ||
			    employeeComponent.IsFired() ||
			    GetDepartment().m_departmentPersistentData.m_closed ||
			    employeeComponent.m_state.m_noWorkSpaceForLongTime)
			{
				// The exit is a random spawn position, given floor index 0.
				GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomSpawnPosition(), 0);
				SwitchState(LabSpecialistState.GoingHome);

				// The desk is switched off and set to frame 0 so it looks unused until the next
				// arrival.
				var workDesk = GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
				if (workDesk != null)
				{
					workDesk.SetLightEnabled(false);
					workDesk.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				}

				// Clearing this lets the specialist take lunch again on the next shift.
				m_state.m_hadLunch = false;

				if (employeeComponent.IsFired())
				{
					employeeComponent.ResetWorkspace(false);
				}

				// Clearing these flags on the way home makes the no-workspace timer start from
				// zero on the next shift.
				employeeComponent.ResetNoWorkSpaceFlags();
			}
			else
			{
				// When training is due, urgent needs come first (staff access). Training is
				// attempted only if no need procedure was started. If GoToTraining fails, normal
				// idle work continues below.
				if (employeeComponent.ShouldGoToTraining())
				{
					bool patientSocial = CheckNeeds(AccessRights.STAFF);
					if (patientSocial)
					{
						m_entity.GetComponent<SpeechComponent>().HideBubble();
						SwitchState(LabSpecialistState.FulfillingNeeds);
						return;
					}
					
					if (employeeComponent.GoToTraining(GetComponent<ProcedureComponent>()))
					{
						SwitchState(LabSpecialistState.Training);
						return;
					}

				}

				// The question bubble is set by UpdateStateGoingToWorkplace for specialists whose
				// home is the common room. Once the home room is something else, it is hidden
				// here.
				if (employeeComponent.m_state.m_homeRoom != null &&
				    employeeComponent.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType != Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM"))
				{
					m_entity.GetComponent<SpeechComponent>().HideBubble();
				}

				if (employeeComponent.m_state.m_homeRoom != null && employeeComponent.m_state.m_homeRoom.GetEntity() != null)
				{
					// The workplace is looked up again on every idle frame, so a newly built or
					// freed desk is picked up. When GoToWorkplace switches state, m_timeInState
					// becomes 0 and the decision block below is skipped for this frame.
					employeeComponent.FindWorkplace();

					if (!IsAtWorkplace(employeeComponent))
					{
						GoToWorkplace();
					}

					// Lab procedures are only scanned in a room tagged stat_lab. The pharmacy tag
					// changes the free-time rules further down.
					bool isInStatLab = GetComponent<EmployeeComponent>().m_state.m_homeRoom != null &&
					                   GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag("stat_lab");
					bool isInPharmacy = GetComponent<EmployeeComponent>().m_state.m_homeRoom != null &&
					                    GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag("pharmacy");

					// The decisions below run about once per second. They need more than 1 s in
					// state, and the timer is set back to 0 at the end of the block. At 60 frames
					// per second, that is roughly every 61st idle frame.
					if (m_state.m_timeInState > 1 &&
					    m_state.m_labSpecialistState != LabSpecialistState.OverridenByProcedureScript)
					{
						if (isInStatLab){
							bool isLab = GetComponent<EmployeeComponent>().HasRole(Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_LAB"));
							bool isLabForHospitalized = GetComponent<EmployeeComponent>().HasRole(Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_LAB_FOR_HOSPITALIZED"));
							// The manager filters idle procedures by the specialist's department,
							// home room and the two lab roles it holds.
							List<LabProcedure> idleLabProcedures = LabProcedureManager.Instance.GetIdleLabProcedures(GetComponent<EmployeeComponent>().m_state.m_department.GetEntity(),
							                                                                                         GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity(),
							                                                                                         isLab, isLabForHospitalized);

							foreach (LabProcedure procedure in idleLabProcedures)
							{
								// A true result means SelectNextLabProcedureStep has already
								// switched this specialist's state. The procedure is stored and
								// the method returns, skipping lunch, needs and free time.
								if (SelectNextLabProcedureStep(procedure))
								{
									m_state.m_currentLabProcedure = procedure;

									if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInLabProcedures.m_value)
										m_entity.Log("SELECTED " + procedure);

									return;
								}
							}
						}

						// The desk shows frame 1 while the specialist is idle but not browsing.
						if (!m_state.m_isBrowsing && GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity() != null)
						{
							GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
						}

						// Browsing starts only when seated at the work chair. The sit-in animation
						// is queued, then the looping idle, and the desk is given a random frame.
						// UnityEngine's integer Random.Range excludes the upper bound, so the
						// frame is 1 to 4. m_isBrowsing keeps this from repeating until
						// CancelBrowsing clears it.
						if (!m_state.m_isBrowsing && employeeComponent.GetWorkChair() != null && IsAtWorkplace(employeeComponent))
						{
							GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_in", false, true);
							GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_idle", true);
							GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(UnityEngine.Random.Range(1, 5));

							m_state.m_isBrowsing = true;
						}

						// LUNCH
						if (DayTime.Instance.IsScheduledActionTime("SCHEDULE_STAFF_LUNCH", true)
						 && !m_state.m_hadLunch)
						{
							// No lunch while performing important work
							if (CurrentPatient == null || (CurrentPatient.GetComponent<BehaviorPatient>().m_state.m_patientState != PatientState.GoingToDoctor &&
							 CurrentPatient.GetComponent<BehaviorPatient>().m_state.m_patientState != PatientState.WaitingBeingCalled))
							{
								// Lunch starts only if its procedure is AVAILABLE under the free,
								// same-floor, prefer-department rule. If it is not, m_hadLunch
								// stays false and the check is repeated on the next one-second
								// pass.
								GameDBProcedure procedure = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_STAFF_LUNCH");
								if (GetComponent<ProcedureComponent>().GetProcedureAvailabilty(procedure, m_entity, GetDepartment(),
																							   AccessRights.STAFF, EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT) ==
									ProcedureSceneAvailability.AVAILABLE)
								{
									GetComponent<ProcedureComponent>().StartProcedure(procedure, m_entity, GetDepartment(),
																					  AccessRights.STAFF, EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT);
									// Marking lunch as taken stops a second lunch this shift. The
									// go-home path clears the mark, and arriving for a night shift
									// sets it in advance.
									m_state.m_hadLunch = true;
									CancelBrowsing();
									m_entity.GetComponent<SpeechComponent>().HideBubble();
									SwitchState(LabSpecialistState.FulfillingNeeds);
									return;
								}
							}
						}

						// Needs and free time are considered only after more than 10 s of
						// accumulated idle time, and never while the current patient is walking to
						// the doctor or waiting to be called.
						if (m_state.m_idleTime > 10f)
						{
							if (CurrentPatient == null || (CurrentPatient.GetComponent<BehaviorPatient>().m_state.m_patientState != PatientState.GoingToDoctor &&
							 CurrentPatient.GetComponent<BehaviorPatient>().m_state.m_patientState != PatientState.WaitingBeingCalled))
							{
								// This uses the STAFF_ONLY access rule, while the training path
								// above uses STAFF.
								if (CheckNeeds(AccessRights.STAFF_ONLY))
								{
									CancelBrowsing();

									// Starting a need procedure sets idle time back to 0, so the
									// 10 s wait starts again after the need is met.
									m_state.m_idleTime = 0f;
									SwitchState(LabSpecialistState.FulfillingNeeds);
								}
								else
								if (CheckPharmacistFreeTime(isInPharmacy) ||
								    (!isInPharmacy &&
										(!GetDepartment().HasAnyWaitingPatients() || employeeComponent.IsIdleEmployee()) &&
								    (m_state.m_currentPatient == null && m_state.m_idleTime > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_TECHNOLOGISTS_FREE_TIME_DELAY").Value))))
								{
									// Free time applies either to a pharmacist under
									// CheckPharmacistFreeTime, or to someone outside a pharmacy
									// when the department has no waiting patients (or the employee
									// counts as idle), no patient is held, and idle time exceeds
									// the tweakable delay converted from in-game hours.
									// Specialists with PERK_HARD_WORKER never take free time here.
									if (!GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_HARD_WORKER"))
									{
										// In a pharmacy, free time also needs zero patients
										// waiting for the pharmacy in the last frame.
										if (!isInPharmacy || Hospital.Instance.m_currentHospitalStatus.m_patientsWaitingForPharmacyLastFrame == 0)
										{
											// The free-time procedure entry used here is
											// CONTROL_PROCEDURE_NURSE_FREE_TIME.
											GameDBProcedure procedure =
												Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_NURSE_FREE_TIME");
											if (GetComponent<ProcedureComponent>().GetProcedureAvailabilty(procedure, m_entity,
																										   GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT) ==
												ProcedureSceneAvailability.AVAILABLE && !SettingsManager.Instance.m_debugSettings.m_disableFreeTime.m_value)
											{
												// The stand-up animation is queued before the
												// free-time procedure takes over the character.
												GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out");
												GetComponent<ProcedureComponent>().StartProcedure(procedure, m_entity, GetDepartment(),
																								  AccessRights.STAFF, EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT);
												CancelBrowsing();
												m_entity.GetComponent<SpeechComponent>().HideBubble();

												m_state.m_idleTime = 0f;
												SwitchState(LabSpecialistState.FillingFreeTime);
											}
										}
									}
								}
							}
						}

						// Setting the timer to 0 here is what limits the block to once per second.
						// Paths that return early skip it, because their SwitchState has already
						// reset the timer.
						m_state.m_timeInState = 0;
					}
				}
				else
				if (employeeComponent.m_state.m_workPlacePosition != Vector2i.ZERO_VECTOR)
				{
					// Without a home room but with a stored workplace position, the room under the
					// specialist's current tile becomes the home room and the workplace is
					// searched again there.
					Room activeRoom = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex());
					if (activeRoom != null)
					{
						employeeComponent.m_state.m_homeRoom = (EntityIDPointer<Room>)activeRoom;
						employeeComponent.FindWorkplace();
						GoToWorkplace();
					}
					else
					{//Reset workspace if not found

						// Standing outside any room: the workspace is reset and the specialist is
						// sent to the common room.
						employeeComponent.ResetWorkspace(true);
						employeeComponent.GoToCommonRoom();
					}
				}
				else
				{
					// With neither a home room nor a workplace, the specialist walks to a random
					// free spot in a valid common room. If no room or free spot is found (the zero
					// vector), nothing changes and the search repeats on the next idle frame.
					GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM");

					Room room = MapScriptInterface.Instance.FindValidRoomWithType(roomType, GetDepartment());
					if (room != null)
					{
						Vector2i pos = MapScriptInterface.Instance.GetRandomFreePosition(room, GetAccessRights());
						if (pos != Vector2i.ZERO_VECTOR)
						{
							GetComponent<WalkComponent>().SetDestination(pos, room.GetFloorIndex());
							SwitchState(LabSpecialistState.GoingToWorkplace);
						}
					}
				}

			}
		}

		private void UpdateStateGoingToWorkplace()
		{
			// Everything below waits until the walk has finished.
			if (GetComponent<WalkComponent>().IsBusy() == false)
			{
				var employeeComponent = GetComponent<EmployeeComponent>();
				if (!GetComponent<WalkComponent>().IsSitting())
				{
					// A specialist who arrived standing rather than seated turns to face the
					// workplace and stands idle.
					m_entity.GetComponent<AnimModelComponent>().SetDirection(GetWorkplaceUseDirection());
					m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle");

					if (employeeComponent.m_state.m_homeRoom.GetEntity() != null && employeeComponent.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM"))
					{
						// The no-workspace notification is sent once per report flag and never for
						// fired staff. ResetNoWorkSpaceFlags, called on the way home or while the
						// department is closed, allows it again.
						if (!employeeComponent.m_state.m_noWorkSpaceReported && !employeeComponent.IsFired())
						{
							NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_WORKSPACE", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0);
							employeeComponent.m_state.m_noWorkSpaceReported = true;
						}

						m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_QUESTION");
					}

				}

				// Arriving switches the desk light on and sets the desk to frame 1, undoing the
				// changes made on the way home.
				var workDesk = GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
				if (workDesk != null)
				{
					workDesk.SetLightEnabled(true);
					workDesk.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
				}

				// Room, mood and boss modifiers are checked again on each arrival, because the
				// home room may have changed since the last one.
				employeeComponent.CheckChiefNodiagnoseDepartment(false);
				employeeComponent.CheckRoomSatisfactionBonuses();
				employeeComponent.CheckMoodModifiers(IsBookmarked());
				employeeComponent.CheckBossModifiers();
				employeeComponent.UpdateHomeRoom();

				CancelBrowsing();

				// Default clothes are restored unless the specialist is standing on a biohazard
				// tile.
				if (!m_entity.GetComponent<WalkComponent>().IsOnBiohazard())
					m_entity.GetComponent<AnimModelComponent>().RevertToDefaultClothes();

				SwitchState(LabSpecialistState.Idle);
			}
		}

		private void UpdateStateFulfillingNeeds()
		{
			// A fired specialist loses the workspace on every frame of this state, even before the
			// need procedure ends.
			if (GetComponent<EmployeeComponent>().IsFired())
			{
				GetComponent<EmployeeComponent>().ResetWorkspace(false);
			}

			// Once the need procedure has finished, a specialist who is still employed goes to
			// training if due and possible, otherwise back to the workplace. A fired one returns
			// to Idle, and the idle handler then sends them home.
			if (GetComponent<ProcedureComponent>().IsBusy() == false)
			{
				if (!GetComponent<EmployeeComponent>().IsFired())
				{
					if (GetComponent<EmployeeComponent>().ShouldGoToTraining())
					{
						if (GetComponent<EmployeeComponent>().GoToTraining(GetComponent<ProcedureComponent>()))
						{
							SwitchState(LabSpecialistState.Training);
						}
						else
						{
							GoToWorkplace();
						}
					}
					else
					{
						GoToWorkplace();
					}
				}
				else
				{
					SwitchState(LabSpecialistState.Idle);
				}
			}
		}

		private void UpdateStateFillingFreeTime(float deltaTime)
		{
			if (GetComponent<EmployeeComponent>().IsFired())
			{
				GetComponent<EmployeeComponent>().ResetWorkspace(false);
			}

			// The common-room timer keeps running during free time, so a specialist without a
			// workspace can be sent home right after free time ends.
			CheckNoWorkplaceTimer(deltaTime);
			if (GetComponent<ProcedureComponent>().IsBusy() == false)
			{
				// After free time ends, a specialist already at the workplace, or one who is
				// fired, goes straight to Idle. Only employed specialists away from it walk back.
				if (!IsAtWorkplace(GetComponent<EmployeeComponent>()) && !GetComponent<EmployeeComponent>().IsFired())
				{
					GoToWorkplace();
				}
				else
				{
					SwitchState(LabSpecialistState.Idle);
				}
			}
		}

		private void UpdateStateGoingHome()
		{
			// When the walk home ends, the last switch decides the state: FiredAtHome for fired
			// staff, which has no Update case and is hidden by IsHidden, otherwise AtHome.
			if (GetComponent<WalkComponent>().IsBusy() == false)
			{
				SwitchState(LabSpecialistState.AtHome);
				if (GetComponent<EmployeeComponent>().IsFired())
				{
					SwitchState(LabSpecialistState.FiredAtHome);
				}
				else
				{
					SwitchState(LabSpecialistState.AtHome);
				}
			}
		}

		private void UpdateStateAtHome()
		{
			// Every 20 s spent at home the mood component is reset with 10, and the timer starts
			// over.
			if (m_state.m_timeInState > 20f)
			{
				GetComponent<MoodComponent>().Reset(10);
				m_state.m_timeInState = 0f;
			}

			//can happen if people are hired when hospital is empty
			GetComponent<EmployeeComponent>().CheckNoWorkplaceAtHome();

			// Leaving home starts either when the shift is the specialist's own or when the
			// employee component reports that commuting should begin.
			if (DayTime.Instance.GetShift() == GetComponent<EmployeeComponent>().m_state.m_shift || GetComponent<EmployeeComponent>().ShouldStartCommuting())
			{
				// Specialists whose home room is the common room, or whose department is closed,
				// stay home.
				if (!GetDepartment().IsClosed() && GetComponent<EmployeeComponent>().m_state.m_homeRoom != null &&
				    GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType != Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM"))
				{
					GetComponent<MoodComponent>().Reset(-1);

					if (GetComponent<EmployeeComponent>().m_state.m_shift == Shift.NIGHT)
					{
						// Night-shift workers are marked as having had lunch, so the idle handler
						// never starts a lunch for them.
						m_state.m_hadLunch = true;
					}

					// A negative commute time means none has been set yet, so a simple duration is
					// calculated before commuting.
					if (GetComponent<EmployeeComponent>().m_state.m_commuteTime < 0f)
					{
						GetComponent<EmployeeComponent>().SetSimpleCommuteDuration();
					}

					SwitchState(LabSpecialistState.Commuting);
				}
			}
		}

		private void UpdateStateCommuting()
		{
			// The commute lasts its length in in-game hours, converted to real seconds and
			// compared with time in state.
			if (m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(GetComponent<EmployeeComponent>().m_state.m_commuteTime))
			{
				// If the department closed during the commute, the specialist goes back home with
				// cleared no-workspace flags instead of going to work.
				if (!GetDepartment().IsClosed())
				{
					GetComponent<MoodComponent>().Reset(-1);
					GetComponent<EmployeeComponent>().FindWorkplace();

					GoToWorkplace();
				}
				else
				{
					GetComponent<EmployeeComponent>().ResetNoWorkSpaceFlags();
					SwitchState(LabSpecialistState.AtHome);
				}
			}
		}

		/// <summary>
		/// Decides the specialist's next action for one lab procedure. A true result means this
		/// method has switched the specialist's state (and usually the procedure's). False means
		/// nothing was started and the procedure stays as it was, unless the ReadyForTesting branch
		/// finished it.
		/// </summary>
		private bool SelectNextLabProcedureStep(LabProcedure procedure)
		{
			switch (procedure.m_state.m_labProcedureState)
			{
				// A finished sample is fetched only from a hospitalized patient, and only when
				// nobody is using the equipment that holds it. Otherwise false is returned and the
				// procedure waits.
				case LabProcedureState.SamplingFinished:
					Entity patient = procedure.m_state.m_patient.GetEntity();
					bool isHospitalized = patient.GetComponent<HospitalizationComponent>().IsHospitalized();
					
					if (procedure.m_state.m_usedEquipment.GetEntity().User == null && isHospitalized)
					{
						//Free the pre-used equipment as we are going to use something else now
						procedure.FreeEquipment();

						// This writes the field directly, so the overwrite warning in the
						// CurrentPatient setter does not apply.
						m_state.m_currentPatient = patient;
						GameDBExamination exam = procedure.m_state.m_examination.Entry.LabTestingExaminationRef.Entry;
						if (exam.CustomIconBigAssetRef != null)
						{
							// The bubble shows the lab test's icon (custom asset or icon index),
							// with 4 passed as the last argument.
							GetComponent<SpeechComponent>().SetBubble("BUBBLE_EMPTY", exam.CustomIconBigAssetRef.XmlID, 4);
						}
						else
						{
							GetComponent<SpeechComponent>().SetBubble("BUBBLE_EMPTY", exam.IconIndex, 4);
						}

						// The walk targets the equipment's own position, not its default use
						// position.
						GetComponent<WalkComponent>().SetDestination(procedure.m_state.m_usedEquipment.GetEntity().m_state.m_position, procedure.m_state.m_usedEquipment.GetEntity().GetFloorIndex());
						GetComponent<UseComponent>().ReserveObject(procedure.m_state.m_usedEquipment.GetEntity());

						procedure.SwitchState(LabProcedureState.SampleBeingDelivered);
						SwitchState(LabSpecialistState.GoingForSampleFromHospitalizedPatient);
						return true;
					}

					return false;
				case LabProcedureState.SampleBeingDelivered:
					break;

				// A sample delivered to the stat lab only changes the specialist's state. The idle
				// scan then stores this procedure as current and returns.
				case LabProcedureState.DeliveredToStatLab:
					SwitchState(LabSpecialistState.ProcessingSampleFromPatient);
					return true;

				case LabProcedureState.ReadyForTesting:
					GameDBExamination exam2 = procedure.m_state.m_examination.Entry.LabTestingExaminationRef.Entry;

					// m_equipmentIndex counts through the test's required equipment. While it is
					// below the array length, a free object with the next required tag is searched
					// for. For example, with three required items, indexes 0 to 2 each send the
					// specialist to a device, and index 3 marks the results ready.
					if (procedure.m_state.m_equipmentIndex < exam2.Procedure.RequiredEquipment.Length)
					{
						// The search starts from the specialist's current tile and is limited to
						// the room at that tile, with staff access.
						TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, procedure, GetComponent<WalkComponent>().GetCurrentTile(),
						                                                                                 MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex()),
						                                                                                 exam2.Procedure.RequiredEquipment[procedure.m_state.m_equipmentIndex].Tag, AccessRights.STAFF);
						
						// When no free object is found but the equipment already used by this
						// procedure has the required tag, that object is reused with a warning.
						if (tileObject == null &&
						    procedure.m_state.m_usedEquipment != null &&
						    procedure.m_state.m_usedEquipment.GetEntity() != null &&
						    procedure.m_state.m_usedEquipment.GetEntity().m_state.m_gameDBObject.Entry.HasTag(exam2.Procedure.RequiredEquipment[procedure.m_state.m_equipmentIndex].Tag))
						{
							m_entity.LogWarning("Already using the equipment");
							tileObject = procedure.m_state.m_usedEquipment.GetEntity();
						}

						if (tileObject != null)
						{
							// Skill is the science education level plus the biochemistry level
							// when that skill is held. For example, 3 plus 2 gives 5, which
							// SetProcedureTime uses to shorten blocking steps.
							float skillLevel = GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_LAB_SPECIALIST_QUALIF_SCIENCE_EDUCATION");
							if (GetComponent<EmployeeComponent>().HasSkill("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY"))
							{
								skillLevel += GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY");
							}

							SetProcedureTime(skillLevel, procedure);
							
							GetComponent<UseComponent>().ReserveObject(tileObject);


							procedure.m_state.m_usedEquipment = tileObject;

							// Unlike the sample pickup, this walk goes to the equipment's default
							// use position.
							GetComponent<WalkComponent>().SetDestination(tileObject.GetDefaultUsePosition(), tileObject.GetFloorIndex());

							procedure.SwitchState(LabProcedureState.ReservedForTesting);
							SwitchState(LabSpecialistState.GoingToEquipment);

							m_state.m_currentEquipmentBlocking = exam2.Procedure.RequiredEquipment[procedure.m_state.m_equipmentIndex].BlocksSpecialist;
							return true;
						}
					}
					else
					{
						// With every required device used, the procedure moves to ResultsReady,
						// and a hospitalized patient's procedures with results are finished at
						// once. The method still returns false, so the caller treats the
						// specialist as free.
						procedure.SwitchState(LabProcedureState.ResultsReady);

						Entity currentPatient = procedure.m_state.m_patient.GetEntity();
						if (procedure.m_state.m_patient.GetEntity().GetComponent<HospitalizationComponent>().IsHospitalized())
						{
							currentPatient.GetComponent<ProcedureComponent>().FinishLabProceduresWithResultsReady();
						}
					}

					// This also returns false when no suitable object was found. The procedure
					// stays ReadyForTesting and a later idle scan tries again.
					return false;
				
				case LabProcedureState.BeingTested:
					break;
				case LabProcedureState.ReservedForTesting:
					break;
				// For ProcessingResults, the specialist goes back to the used equipment only if it
				// still exists and has no user. The procedure moves back to SampleBeingDelivered.
				case LabProcedureState.ProcessingResults:
					TileObject tempEq = procedure.m_state.m_usedEquipment.GetEntity();
					if (tempEq != null && tempEq.User== null)
					{
						GetComponent<UseComponent>().ReserveObject(tempEq);
						GetComponent<WalkComponent>().SetDestination(tempEq.GetDefaultUsePosition(), tempEq.GetFloorIndex());

						procedure.SwitchState(LabProcedureState.SampleBeingDelivered);
						SwitchState(LabSpecialistState.GoingForSample);
						return true;
					}

					break;
				case LabProcedureState.ResultsReady:
					break;
				case LabProcedureState.Finished:
					break;

				default:
					// Any LabProcedureState not listed above throws.
					throw new ArgumentOutOfRangeException();
			}
			return false;
		}

		private void UpdateStateGoingForSample()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				// Non-blocking equipment is used once to take the sample. For blocking equipment
				// the specialist goes straight to note writing. GoToWorkplace is called only for
				// its walk destination, and the later SwitchState replaces whatever state it
				// chose.
				if (!m_state.m_currentEquipmentBlocking)
				{
					GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
					SwitchState(LabSpecialistState.TakingSample);
				}
				else
				{
					GoToWorkplace();
					GetComponent<UseComponent>().Interrupt();
					SwitchState(LabSpecialistState.StartWritingNotes);
				}
			}
		}
		private void UpdateStateGoingForSampleFromHospitalizedPatient()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				// Arriving at a hospitalized patient's equipment starts a single use. The next
				// state waits for that use to end before looking for a fridge.
				GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				SwitchState(LabSpecialistState.GoingToStoreSampleFromPatient);
			}
		}

		private void UpdateStateTakingSample()
		{
			if (GetComponent<UseComponent>().IsBusy() == false)
			{
				GetComponent<SpeechComponent>().HideBubble();
				// Same pattern as above: GoToWorkplace sets the walk, and StartWritingNotes
				// replaces its state.
				GoToWorkplace();
				SwitchState(LabSpecialistState.StartWritingNotes);
			}
		}

		private void UpdateStateGoingToStoreSampleFromPatient()
		{
			// The fridge search runs only after the pickup use has ended, and only inside the home
			// room, looking for the medical_fridge tag.
			if (GetComponent<UseComponent>().IsBusy() == false)
			{
				Room workRoom = GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
				TileObject fridge = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null, GetComponent<WalkComponent>().GetCurrentTile(),
				                                                                             workRoom,
				                                                                             "medical_fridge", AccessRights.STAFF);

				if (fridge != null)
				{
					GetComponent<UseComponent>().ReserveObject(fridge);

					GetComponent<WalkComponent>().SetDestination(fridge.GetDefaultUsePosition(), fridge.GetFloorIndex());
					SwitchState(LabSpecialistState.StoringSampleFromPatient);
				}
				else
				{
					// If no fridge is free while the room still exists as a stat lab, the state is
					// kept and the search is repeated next frame. Only a missing or re-tagged room
					// sends the specialist back to Idle.
					if (workRoom == null || !workRoom.m_roomPersistentData.m_roomType.Entry.HasTag("stat_lab"))
					{
						m_entity.LogWarning("Lab specialist's room deleted while getting sample from a patient");
						SwitchState(LabSpecialistState.Idle);
					}
					//Retry finding the fridge
				}
			}
		}

		private void UpdateStateStoringSampleFromPatient()
		{
			// When the walk to the fridge ends, the fridge is used once. The next state waits for
			// that use to end.
			if (GetComponent<WalkComponent>().IsBusy() == false)
			{
				GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				SwitchState(LabSpecialistState.SampleFromPatientStored);
			}
		}

		private void UpdateStateSampleFromPatientStored()
		{
			if (GetComponent<UseComponent>().IsBusy() == false)
			{
				// Without a current patient, which Update may have cleared, the specialist simply
				// returns to work and the patient's procedures are not advanced.
				if (m_state.m_currentPatient == null)
				{
					m_entity.LogWarning("Sample from a non-existent patient still processing");
					GoToWorkplace();
					return;
				}
				
				// This moves the patient's lab procedures to DeliveredToStatLab. A later idle scan
				// then picks them up through SelectNextLabProcedureStep.
				m_state.m_currentPatient.GetEntity().GetComponent<ProcedureComponent>().SwitchLabProceduresToDeliveredToStatLab();
				m_state.m_currentPatient = null;
				GoToWorkplace();
			}
		}

		private void UpdateStateProcessingSampleFromPatient()
		{
			EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();

			// If not at the workplace, GoToWorkplace usually leaves this state for
			// GoingToWorkplace, which returns to Idle on arrival. Reaching the writing step then
			// depends on the idle scan selecting the procedure again.
			if (!IsAtWorkplace(employeeComponent))
			{
				GoToWorkplace();
			}
			else
			{
				SwitchState(LabSpecialistState.StartWritingNotes);
			}

			
		}

		public void UpdateStateWritingNotes()
		{
			if (GetComponent<WalkComponent>().IsBusy() == false)
			{
				// Only the work-desk pointer is tested, not whether its entity still exists.
				// Without a desk pointer, notes are skipped and the specialist goes to Idle.
				if (GetComponent<EmployeeComponent>().m_state.m_workDesk != null)
				{
					GetComponent<AnimModelComponent>().QueueAnimation("sit_type_in", false, true);
					GetComponent<AnimModelComponent>().QueueAnimation("sit_type_idle", true);
					SwitchState(LabSpecialistState.StopWritingNotes);
				}
				else
				{
					SwitchState(LabSpecialistState.Idle);
				}
			}
		}

		public void UpdateStopWritingNotes()
		{
			// Typing lasts a little over 3 s of state time before the stand-up animations are
			// queued.
			if (m_state.m_timeInState > 3f)
			{
				GetComponent<AnimModelComponent>().QueueAnimation("sit_type_out", false, true);
				GetComponent<AnimModelComponent>().QueueAnimation("sit_idle");
				SwitchState(LabSpecialistState.ReturningWithSample);
			}
		}

		private void UpdateStateReturningWithSample()
		{
			if (GetComponent<WalkComponent>().IsBusy() == false)
			{
				// The procedure is made ReadyForTesting before the state switch. The step
				// selection after Idle can then send the specialist directly to the next device.
				if (m_state.m_currentLabProcedure.GetEntity() != null)
				{
					m_state.m_currentLabProcedure.GetEntity().SwitchState(LabProcedureState.ReadyForTesting);
				}
				else
				{
					m_entity.LogError("Removed a delete lab procedure during ReturningWithSample");
					m_state.m_currentLabProcedure = null;
				}

				CancelBrowsing();
				SwitchState(LabSpecialistState.Idle);

				// The return value is ignored. If no step is found, the specialist stays Idle with
				// this procedure still stored as current.
				if (m_state.m_currentLabProcedure != null && m_state.m_currentLabProcedure.GetEntity() != null)
				{
					SelectNextLabProcedureStep(m_state.m_currentLabProcedure.GetEntity());
				}
			}
		}

		private void UpdateStateGoingToEquipment()
		{
			if (GetComponent<WalkComponent>().IsBusy() == false)
			{
				GetComponent<SpeechComponent>().HideBubble();
				// A procedure deleted during the walk ends the trip in Idle without using the
				// equipment.
				if (m_state.m_currentLabProcedure.GetEntity() == null)
				{
					SwitchState(LabSpecialistState.Idle);
					return;
				}

				GetComponent<AnimModelComponent>().SetDirection(m_state.m_currentLabProcedure.GetEntity().m_state.m_usedEquipment.GetEntity().GetUseOrientation());

				float skillLevel = GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_LAB_SPECIALIST_QUALIF_SCIENCE_EDUCATION");
				if (GetComponent<EmployeeComponent>().HasSkill("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY"))
				{
					skillLevel += GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY");
				}

				// The use timeout is 12 seconds minus skill. For example, with a skill of 5 the
				// specialist leaves non-blocking equipment after 7 s. A skill of 12 or more gives
				// a timeout of zero or less, which ends use on the next frame.
				m_state.m_equipmentUseTime = 12f - skillLevel;

				// A procedure with a positive duration keeps the equipment in use until it is
				// interrupted. A zero duration uses it once and goes straight to the stopped
				// state.
				if (m_state.m_currentLabProcedure.GetEntity().m_state.m_durationHours > 0f)
				{
					// time to stop when procedure is done
					GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
					SwitchState(LabSpecialistState.UsingEquipment);
				}
				else
				{
					GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
					SwitchState(LabSpecialistState.StoppedUsingEquipment);
				}

				m_state.m_currentLabProcedure.GetEntity().SwitchState(LabProcedureState.BeingTested);
			}
		}

		private void UpdateStateUsingEquipment()
		{
			// Each of these five checks (procedure deleted, abandoned, patient deleted, Finished,
			// ResultsReady) clears the procedure, interrupts use and moves to
			// StoppedUsingEquipment. That state then sees no procedure and returns to Idle.
			if (m_state.m_currentLabProcedure.GetEntity() == null)
			{
				m_entity.LogError("Lab specialist saved using equipment but with no procedure");
				m_state.m_currentLabProcedure = null;
				GetComponent<UseComponent>().Interrupt();
				SwitchState(LabSpecialistState.StoppedUsingEquipment);
				return;
			}
			if (m_state.m_currentLabProcedure.GetEntity().m_state.m_abandoned)
			{
				m_entity.LogError("Lab specialist stuck at equipment but with a cleared lab procedure");
				m_state.m_currentLabProcedure = null;
				GetComponent<UseComponent>().Interrupt();
				SwitchState(LabSpecialistState.StoppedUsingEquipment);
				return;
			}
			
			//Technical problem
			if (m_state.m_currentLabProcedure.GetEntity().m_state.m_patient.GetEntity() == null)
			{
				m_entity.LogWarning("Lab specialist is running procedure for a deleted patient!");

				m_state.m_currentLabProcedure = null;
				GetComponent<UseComponent>().Interrupt();
				SwitchState(LabSpecialistState.StoppedUsingEquipment);
				return;
			}

			if (m_state.m_currentLabProcedure.GetEntity().m_state.m_labProcedureState == LabProcedureState.Finished)
			{
				m_entity.LogWarning("Lab specialist using equipment for finished procedure " + m_state.m_currentLabProcedure);
				m_state.m_currentLabProcedure = null;
				GetComponent<UseComponent>().Interrupt();
				SwitchState(LabSpecialistState.StoppedUsingEquipment);
				return;
			}
			if (m_state.m_currentLabProcedure.GetEntity().m_state.m_labProcedureState == LabProcedureState.ResultsReady)
			{
				m_entity.LogWarning("Lab specialist using equipment for procedure with results ready " + m_state.m_currentLabProcedure);
				m_state.m_currentLabProcedure = null;
				GetComponent<UseComponent>().Interrupt();
				SwitchState(LabSpecialistState.StoppedUsingEquipment);
				return;
			}

			//time out and > duration
			bool timeout = m_state.m_timeInState > m_state.m_equipmentUseTime && !m_state.m_currentEquipmentBlocking;
			//finish for blocking
			bool blockingEquipmentIdle = m_state.m_currentLabProcedure.GetEntity().IsIdle() && m_state.m_currentEquipmentBlocking;

			if (timeout || blockingEquipmentIdle)
			{
				GetComponent<UseComponent>().Interrupt();
				SwitchState(LabSpecialistState.StoppedUsingEquipment);
			}
		}

		private void UpdateStateStoppedUsingEquipment()
		{
			// Waits for the interrupted or single use to end before looking at the procedure.
			if (GetComponent<UseComponent>().IsBusy() == false)
			{
				if (m_state.m_currentLabProcedure == null || m_state.m_currentLabProcedure.GetEntity() == null)
				{
					SwitchState(LabSpecialistState.Idle);
					return;
				}

				CancelBrowsing();

				GameDBExamination exam = m_state.m_currentLabProcedure.GetEntity().m_state.m_examination.Entry.LabTestingExaminationRef.Entry;

				// Once the index has passed the last required device, results are ready and skill
				// points are awarded. The tweakable value is used if present, otherwise 10, and
				// biochemistry also gains points when that skill is held.
				if (m_state.m_currentLabProcedure.GetEntity().m_state.m_equipmentIndex >= exam.Procedure.RequiredEquipment.Length)
				{
					m_state.m_currentLabProcedure.GetEntity().SwitchState(LabProcedureState.ResultsReady);

					Entity currentPatient = m_state.m_currentLabProcedure.GetEntity().m_state.m_patient.GetEntity();
					GameDBTweakableInt skillForNoEquipmentProcedures = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EXAMINATION_LAB_SKILL_POINTS");

					int toSkill = skillForNoEquipmentProcedures != null ? skillForNoEquipmentProcedures.Value : 10;

					GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_LAB_SPECIALIST_QUALIF_SCIENCE_EDUCATION", toSkill, true);

					if (GetComponent<EmployeeComponent>().HasSkill("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY"))
					{
						GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY", toSkill, true);
					}

					if (m_state.m_currentLabProcedure.GetEntity().m_state.m_patient.GetEntity().GetComponent<HospitalizationComponent>().IsHospitalized())
					{
						currentPatient.GetComponent<ProcedureComponent>().FinishLabProceduresWithResultsReady();

						// An abandoned procedure is dropped here, after the patient's finished
						// procedures have been handled.
						if (m_state.m_currentLabProcedure.GetEntity().m_state.m_abandoned)
						{
							m_state.m_currentLabProcedure = null;
							SwitchState(LabSpecialistState.Idle);
							return;
						}
					}
				}
				else
				{
					// Between devices, non-blocking equipment stays reserved for the procedure so
					// it cannot be taken before the next step.
					if (!m_state.m_currentEquipmentBlocking)
					{
						//reserve the equipment so that nobody else takes it over
						m_state.m_currentLabProcedure.GetEntity().ReserveEquipment();
					}
				}

				// In the results-ready branch the procedure is now ResultsReady, which returns
				// false here. The current procedure is then cleared and the specialist goes Idle.
				if (!SelectNextLabProcedureStep(m_state.m_currentLabProcedure.GetEntity()))
				{
					m_state.m_currentLabProcedure = null;
					SwitchState(LabSpecialistState.Idle);
				}
			}
		}

		private void UpdeteSafetyReleaseCheck()
		{
			// A fired specialist under a procedure script is released to Idle once they are
			// outside the home room and more than 2 s have passed in the state. That timer is not
			// reset when ReceiveMessage sets the override.
			if (GetComponent<EmployeeComponent>().IsFired() &&
			    MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>()) != GetComponent<EmployeeComponent>().m_state.m_homeRoom &&
			    m_state.m_timeInState > 2f)
			{
				m_entity.LogError("Relased technologist in UpdeteSafetyReleaseCheck");
				SwitchState(LabSpecialistState.Idle);
			}

			// A reservation by a patient whose entity has been deleted is cleared and the
			// specialist returns to Idle.
			if (GetComponent<EmployeeComponent>().m_state.m_reservedByPatient != null &&
			    GetComponent<EmployeeComponent>().m_state.m_reservedByPatient.GetEntity() == null)
			{
				m_entity.LogError("Cleaned up reserved patient " + GetComponent<EmployeeComponent>().m_state.m_reservedByPatient);
				GetComponent<EmployeeComponent>().m_state.m_reservedByPatient = null;

				SwitchState(LabSpecialistState.Idle);
			}
		}

		// ---------------------------------------------
		// UPDATE STATE FUNCTION END --------------------
		// ---------------------------------------------

		public void GoToWorkplace()
		{
			// Browsing is cancelled first so the desk shows frame 1 whatever route follows.
			CancelBrowsing();

			EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();

			// A home room whose equipment check fails is given up: the workspace is reset and the
			// specialist heads for the common room.
			if (employeeComponent.m_state.m_homeRoom != null && !employeeComponent.m_state.m_homeRoom.GetEntity().GetEquipmentOk())
			{
				employeeComponent.ResetWorkspace(true);
				employeeComponent.GoToCommonRoom();
				SwitchState(LabSpecialistState.GoingToWorkplace);
			}
			else
			if (GetComponent<EmployeeComponent>().GetWorkChair() != null)
			{
				// A work chair takes priority over a desk or a bare workplace tile.
				GetComponent<WalkComponent>().GoSit(GetComponent<EmployeeComponent>().GetWorkChair());
				SwitchState(LabSpecialistState.GoingToWorkplace);
			}
			else if (GetWorkDesk() != null)
			{
				Vector2f desiredPosition = GetWorkDesk().GetDefaultUsePosition();
				// The specialist only walks to the desk when more than 0.25 units away from its
				// use position. The state is GoingToWorkplace either way, so arrival handling runs
				// even without a walk.
				if (desiredPosition.subtract(GetComponent<WalkComponent>().m_state.m_currentPosition).length() > 0.25f)
				{
					GetComponent<WalkComponent>().SetDestination(desiredPosition, GetWorkDesk().GetFloorIndex());
				}

				SwitchState(LabSpecialistState.GoingToWorkplace);
			}
			else if (GetComponent<EmployeeComponent>().m_state.m_workPlacePosition != GetComponent<WalkComponent>().GetCurrentTile())
			{
				// A zero workplace position means no workplace is set, so the specialist is sent
				// to the common room instead.
				if (GetComponent<EmployeeComponent>().m_state.m_workPlacePosition == Vector2i.ZERO_VECTOR)
				{
					employeeComponent.GoToCommonRoom();

					//No door available, shouldn't happen since GoToCommonRoom checks FindValidRoomWithType
					if (employeeComponent.m_state.m_homeRoom == null)
					{
						SwitchState(LabSpecialistState.Idle);
					}
				}
				else
				{
					GetComponent<WalkComponent>().SetDestination(GetComponent<EmployeeComponent>().m_state.m_workPlacePosition, GetComponent<EmployeeComponent>().m_state.m_workPlaceFloorIndex);
					SwitchState(LabSpecialistState.GoingToWorkplace);
				}
			}
			else
			{
				// Already standing on the workplace tile, the specialist simply returns to Idle.
				SwitchState(LabSpecialistState.Idle);
			}
		}


		//Fallback in case the workplace is occupied...
		public Vector2i GetStandingInteractionPosition()
		{
			// Checks the tiles next to the current one in the order of Vector2i.ALL_DIRECTIONS,
			// skipping negative coordinates. It returns the first tile with no center object that
			// can be reached from the current tile without crossing walls. If none qualifies, it
			// logs a warning and returns the current tile.
			WalkComponent walkComponent = GetComponent<WalkComponent>();
			Vector2i interactionPosition = walkComponent.GetCurrentTile();

			foreach (Vector2i direction in Vector2i.ALL_DIRECTIONS)
			{
				Vector2i adjacentPoint = interactionPosition + direction;

				if (adjacentPoint.m_x < 0 || adjacentPoint.m_y < 0)
				{
					continue;
				}

				if (MapScriptInterface.Instance.GetCenterObjectAt(adjacentPoint, walkComponent.GetFloorIndex()) == null &&
				    MapScriptInterface.Instance.IsAccessibleNoWalls(adjacentPoint, interactionPosition, walkComponent.GetFloorIndex()))
				{
					return adjacentPoint;
				}
			}

			m_entity.LogWarning("No accessible interaction position for " + interactionPosition);
			return interactionPosition;
		}

		private void UpdateFinishedProcedure()
		{
			// After the finished-procedure message the specialist pauses for just over 3 s before
			// becoming Idle again.
			if (m_state.m_timeInState > 3f)
			{
				SwitchState(LabSpecialistState.Idle);
			}
		}

		private bool CheckNeeds(AccessRights accessRights)
		{
			// Needs are checked from most to least critical, and the first one above 50 whose
			// procedure is AVAILABLE is started. For example, with hunger at 70 but its procedure
			// unavailable and bladder at 60 available, the bladder procedure starts. Returns false
			// if no need qualifies.
			List<Need> needs = GetComponent<MoodComponent>().GetNeedsSortedFromMostCritical();
			foreach (Need need in needs)
			{
				if (need.m_currentValue > 50f)
				{
					// When training is due, need procedures are limited to free equipment on the
					// same floor. Otherwise any free equipment is allowed.
					EquipmentListRules rules = GetComponent<EmployeeComponent>().ShouldGoToTraining()
						? EquipmentListRules.ONLY_FREE_SAME_FLOOR
						: EquipmentListRules.ONLY_FREE;


					if (GetComponent<ProcedureComponent>().GetProcedureAvailabilty(need.m_gameDBNeed.Entry.Procedure, m_entity,
					 GetDepartment(), accessRights, rules) ==
						ProcedureSceneAvailability.AVAILABLE)
					{
						GetComponent<ProcedureComponent>().StartProcedure(need.m_gameDBNeed.Entry.Procedure, m_entity,
						 GetDepartment(), accessRights, rules);
						return true;
					}
				}
			}

			return false;
		}

		//"timer" how long the technologist has been in the common room
		private void CheckNoWorkplaceTimer(float deltaTime)
		{
			// Counts only while the home room is the common room, and the counter is not reset
			// here. After half an in-game hour the flag is set, the idle handler sends the
			// specialist home, and ResetNoWorkSpaceFlags then clears it.
			EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
			if (employeeComponent.m_state.m_homeRoom != null && employeeComponent.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM"))
			{
				employeeComponent.m_state.m_noWorkSpaceTimeCounter += deltaTime;
				if (employeeComponent.m_state.m_noWorkSpaceTimeCounter > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
				{
					employeeComponent.m_state.m_noWorkSpaceForLongTime = true;
				}
			}
		}

		private bool CheckPharmacistFreeTime(bool isAssignedToPharmacy) {
			// The DLC is treated as loaded when its tweakable entry exists in the database.
			bool dlcLoaded = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
			
			if (isAssignedToPharmacy && dlcLoaded) {
				EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
				// Pharmacist free time needs the pharmacology skill, no patients waiting for the
				// pharmacy, no current patient, and idle time beyond the pharmacologist delay
				// converted from in-game hours.
				if (employeeComponent.HasSkill("DLC_SKILL_LAB_SPECIALIST_SPEC_PHARMACOLOGY")
						&& Hospital.Instance.m_currentHospitalStatus.m_patientsWaitingForPharmacy == 0
						&& m_state.m_currentPatient == null
						&& m_state.m_idleTime > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_PHARMACOLOGIST_FREE_TIME_DELAY").Value))
					{
						return true;
					}
				}
			return false;
		}

		public void CancelBrowsing()
		{
			// Clears the browsing flag so the idle handler can start the browse animation again.
			// An existing desk is set to frame 1.
			m_state.m_isBrowsing = false;
			if (GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity() != null) GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
		}

		public override void ReceiveMessage(Message message)
		{
			// Any incoming message stops browsing, even one that only changes a need.
			CancelBrowsing();

			if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
				m_entity.Log("Received message " + message.m_messageID);
			
			if (message.m_messageID == Messages.OVERRIDE_BY_PROCEDURE_SCRIPT)
			{
				// The override states are set directly without SwitchState, so m_timeInState keeps
				// counting from the previous state.
				m_state.m_labSpecialistState = LabSpecialistState.OverridenByProcedureScript;
			}
			else if (message.m_messageID == Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT)
			{
				m_state.m_labSpecialistState = LabSpecialistState.Idle;
			}
			else if (message.m_messageID == Messages.BLADDER_REDUCED)
			{
				// Bladder and hunger are reduced by a randomized amount based on the message's
				// main parameter. Rest is reduced by the exact amount.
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
			else if (message.m_messageID == Messages.TECHNOLOGIST_FINISHED_PROCEDURE)
			{
				// SetReserved(false) first sets the state to Idle and clears the employee
				// reservation. FinishedProcedure then starts the 3 s pause.
				SetReserved(false, string.Empty, null);
				SwitchState(LabSpecialistState.FinishedProcedure);
			}
		}

		override public bool IsFree()
		{
			// A specialist is free when Idle with no patient, or during the pause after a
			// procedure, and only when not fired.
			return ((m_state.m_labSpecialistState == LabSpecialistState.Idle && m_state.m_currentPatient == null) ||
			        m_state.m_labSpecialistState == LabSpecialistState.FinishedProcedure) && !GetComponent<EmployeeComponent>().IsFired();
		}

		override public bool IsFree(Entity patient)
		{
			// Same as IsFree, except an Idle specialist who already holds this exact patient also
			// counts as free for that patient.
			return ((m_state.m_labSpecialistState == LabSpecialistState.Idle && (m_state.m_currentPatient == null || m_state.m_currentPatient.GetEntity() == patient)) ||
			        m_state.m_labSpecialistState == LabSpecialistState.FinishedProcedure) && !GetComponent<EmployeeComponent>().IsFired();
		}

		override public bool IsHidden()
		{
			// These three states are the ones reported as hidden; AtHome is the only one that also
			// stops counting as an active character in Update.
			return m_state.m_labSpecialistState == LabSpecialistState.AtHome ||
					m_state.m_labSpecialistState == LabSpecialistState.Commuting ||
					m_state.m_labSpecialistState == LabSpecialistState.FiredAtHome;
		}

		public void UpdateTraining()
		{
			// The employee component's training update returns true once training is over, and the
			// specialist then goes back to Idle.
			if (GetComponent<EmployeeComponent>().UpdateTraining(GetComponent<ProcedureComponent>()))
			{
				SwitchState(LabSpecialistState.Idle);
			}
		}

		public void SetProcedureTime(float skillLevel, LabProcedure procedure)
		{
			GameDBExamination exam = procedure.m_state.m_examination.Entry.LabTestingExaminationRef.Entry;
			// The base duration comes from the required equipment entry at the procedure's current
			// index, in hours.
			float procedureTime = exam.Procedure.RequiredEquipment[procedure.m_state.m_equipmentIndex].DurationHours;

			// Biohazard trash shows a biohazard bubble, a lab sink shows no new bubble, and any
			// other device shows the test's icon.
			if (exam.Procedure.RequiredEquipment[procedure.m_state.m_equipmentIndex].Tag.Equals("biohazard_trash"))
			{
				GetComponent<SpeechComponent>().SetBubble("BUBBLE_BIOHAZARD");
			}
			else
			if (exam.Procedure.RequiredEquipment[procedure.m_state.m_equipmentIndex].Tag.Equals("lab_sink") == false)
			{
				if (exam.CustomIconBigAssetRef != null)
				{
					GetComponent<SpeechComponent>().SetBubble("BUBBLE_EMPTY", exam.CustomIconBigAssetRef.XmlID);
				}
				else
				{
					GetComponent<SpeechComponent>().SetBubble("BUBBLE_EMPTY", exam.IconIndex);
				}
			}

			m_state.m_currentEquipmentBlocking = exam.Procedure.RequiredEquipment[procedure.m_state.m_equipmentIndex].BlocksSpecialist;

			// Blocking equipment has its duration divided by skill. For example, a 6 hour step
			// with skill 4 becomes 1.5 hours. Non-blocking steps keep the full duration.
			if (m_state.m_currentEquipmentBlocking)
			{
				procedure.m_state.m_durationHours = procedureTime / skillLevel;
			}
			else
			{
				procedure.m_state.m_durationHours = procedureTime;
			}
		}

		public override bool IsBookmarked()
		{
			return m_state.m_bookmarked;
		}

		public override bool SwitchBookmarked()
		{
			// Removing a bookmark always reports success. Adding one can be refused by the
			// manager, and then the flag stays unset and false is returned.
			if (m_state.m_bookmarked)
			{
				BookmarkedCharacterManager.Instance.RemoveCharacter(m_entity);
				m_state.m_bookmarked = false;

				return true;
			}
			else
			{
				if (BookmarkedCharacterManager.Instance.AddBookmarkedCharacter(m_entity))
				{
					m_state.m_bookmarked = true;

					return true;
				}
			}

			return false;
		}

		public override string GetSpecificAnimation(string animationID)
		{
			if (animationID == "walk")
			{
				// Walking is slowed when hunger is above 80 or the DLC_INFECTED satisfaction
				// modifier is present. All other animation IDs pass through unchanged.
				if (GetComponent<MoodComponent>().m_state.m_needs[(int)NeedType.HUNGER].m_currentValue > 80 || GetComponent<MoodComponent>().HasSatisfactionModifier("DLC_INFECTED"))
				{
					return "walk_slow";
				}
			}

			return animationID;
		}

		public override void SetReserved(bool reserved, string procedureLocID, Entity patient)
		{
			// The state is written directly without resetting time in state. Ending a reservation
			// always returns the specialist to Idle, whatever state came before.
			m_state.m_labSpecialistState = reserved ? LabSpecialistState.OverridenReservedForProcedure : LabSpecialistState.Idle;
			GetComponent<EmployeeComponent>().SetReserved(procedureLocID, patient);
		}

		public override bool GetReserved()
		{
			return m_state.m_labSpecialistState == LabSpecialistState.OverridenReservedForProcedure;
		}

		public override bool ShouldMoveToNewWorkspace()
		{
			// A specialist under a procedure script, reserved, on free time or meeting a need is
			// never moved to a new workspace.
			return m_state.m_labSpecialistState != LabSpecialistState.OverridenByProcedureScript &&
				   m_state.m_labSpecialistState != LabSpecialistState.OverridenReservedForProcedure &&
				   m_state.m_labSpecialistState != LabSpecialistState.FillingFreeTime &&
				   m_state.m_labSpecialistState != LabSpecialistState.FulfillingNeeds;
		}

		public override string GetWorkspaceRoomTag()
		{
			// AddToHospital compares room tags with this value, both for the room under the
			// destination tile and for the closest workspace search.
			return "lab_specialist_workspace";
		}

		public override string GetProfilerName()
		{
			// Label under which this behavior's update is reported to the profiler.
			return "Hospital::UpdateCharacterLabSpecialist";
		}
	}

}
