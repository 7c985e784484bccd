/*
 * Runs a patient's reception, waiting, blocked, collapse and leaving phases, and routes the
 * patient to a receptionist, queue machine, waiting room, doctor or lab specialist. Each
 * UpdateState handler is polled repeatedly: it checks whether a walk, use or procedure component
 * is still busy and calls SwitchState only once that action has ended. The handlers and helpers
 * share the references in m_state (department, waiting room, chair, reserved tile, doctor, nurse,
 * lab specialist), setting and clearing them as the patient moves. Waiting-room logic first needs
 * EnsureDepartment and EnsureWaitingRoom; when these fail, the patient gets a notification and
 * Leave(true).
 */
using GLib;

namespace Solrelix
{
	public partial class BehaviorPatient : Behavior
	{
		/// <summary>
		/// Waits for the pharmacy procedure to end. Then it applies the satisfaction modifier,
		/// releases the pharmacist's CurrentPatient, and sends the patient walking to a random
		/// spawn position in the Leaving state.
		/// </summary>
		private void UpdateStateBuyingMedicine()
		{
			if (!GetComponent<ProcedureComponent>().IsBusy())
			{
				m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("DLC_PHARMACY_VISITED");
				if (m_state.m_labSpecialist.GetEntity() != null)
				{
					m_state.m_labSpecialist.GetEntity().GetComponent<BehaviorLabSpecialist>().CurrentPatient = null;
				}
				else
				{
					UnityEngine.Debug.LogError("Patient buying medicine with null pharmacist!");
				}
				// Cleared only after the release above has read it. It is cleared even when the
				// pharmacist entity is already gone and only the error was logged.
				m_state.m_labSpecialist = null;
				m_state.m_waitingRoom = null;
				GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomSpawnPosition(), 0, MovementType.WALKING);
				SwitchState(PatientState.Leaving);
			}
		}
		/// <summary>
		/// A true result from the hospitalization check skips the rest of the tick, so leaving is
		/// handled on a later call. Once the walk ends, the patient is hidden, an ACTIVE event
		/// becomes HOSPITAL_FINISHED, and the state becomes Left.
		/// </summary>
		private void UpdateStateLeaving()
		{
			if (CheckHospitalization())
			{
				return;
			}
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				GetComponent<SpeechComponent>().HideBubble();
				m_state.m_hidden = true;
				if (m_state.m_eventState == PatientEventState.ACTIVE)
				{
					m_state.m_eventState = PatientEventState.HOSPITAL_FINISHED;
				}
				SwitchState(PatientState.Left);
			}
		}
		/// <summary>
		/// Left has no per-tick work; it is the end of this state chain.
		/// </summary>
		private void UpdateStateLeft()
		{
		}
		/// <summary>
		/// A diagnosis that arrives while blocked takes priority over the timeout and sends the
		/// patient back to the doctor.
		/// </summary>
		private void UpdateStateBlockedByAmbiguousResults()
		{
			if (m_state.m_medicalCondition.m_diagnosedMedicalCondition != (GameDBMedicalCondition)null)
			{
				SwitchState(PatientState.GoingToDoctor);
				return;
			}
			// The limit is half an in-game hour, converted to real seconds so it can be compared
			// with m_timeInState. Being sent home skips the wait.
			if (m_state.m_sentHome || m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
			{
				// An untreated patient counts once in each of the department's two daily counters.
				// The doctor's daily and all-time counters only increase when a doctor entity
				// still exists.
				m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_untreatedPatients++;
				m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_clinicUntreated++;
				if (m_state.m_doctor.GetEntity() != null)
				{
					BehaviorDoctor behaviorDoctor = m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>();
					behaviorDoctor.m_state.m_todaysStatistics.m_untreated++;
					behaviorDoctor.m_state.m_allTimeStatisics.m_untreated++;
				}
				m_state.m_untreated = true;
				// Hospitalization can still take the patient over; Leave only runs when it does
				// not.
				if (!CheckHospitalization())
				{
					Leave(true);
				}
			}
			else
			{
				CheckHospitalization();
			}
		}
		/// <summary>
		/// Three separate triggers send the patient back to the doctor: being sent home or the
		/// half-hour timeout, any planned examination, or a diagnosis. Unlike the other blocked
		/// states, no untreated statistics are recorded here.
		/// </summary>
		private void UpdateStateBlockedByComplicatedDiagnosis()
		{
			if (m_state.m_sentHome || m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
			{
				SwitchState(PatientState.GoingToDoctor);
			}
			else if (GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminationStates.Count > 0)
			{
				SwitchState(PatientState.GoingToDoctor);
			}
			else if (m_state.m_medicalCondition.m_diagnosedMedicalCondition != (GameDBMedicalCondition)null)
			{
				SwitchState(PatientState.GoingToDoctor);
			}
			else
			{
				CheckHospitalization();
			}
		}
		/// <summary>
		/// Follows the same timeout and statistics path as the ambiguous-results state, but it has
		/// no diagnosis shortcut and it posts a no-treatment notification before leaving.
		/// </summary>
		private void UpdateStateBlockedByNoTreatment()
		{
			if (m_state.m_sentHome || m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
			{
				m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_untreatedPatients++;
				m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_clinicUntreated++;
				if (m_state.m_doctor.GetEntity() != null)
				{
					BehaviorDoctor behaviorDoctor = m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>();
					behaviorDoctor.m_state.m_todaysStatistics.m_untreated++;
					behaviorDoctor.m_state.m_allTimeStatisics.m_untreated++;
				}
				m_state.m_untreated = true;
				if (!CheckHospitalization())
				{
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_TREATMENT_LEAVING");
					Leave(true);
				}
			}
			else
			{
				CheckHospitalization();
			}
		}
		/// <summary>
		/// Runs once the walk to the collapse spot has ended. The patient lies down, the reserved
		/// collapse procedure starts, a notification is posted (a separate one for bookmarked
		/// patients), possible diagnoses are refreshed, and the state moves to Collapsing.
		/// </summary>
		private void UpdateStateGoingToCollapse()
		{
			if (GetComponent<WalkComponent>().IsBusy())
			{
				return;
			}
			// Random.Range with int arguments excludes the upper bound, so the direction is 9, 10
			// or 11.
			m_entity.GetComponent<AnimModelComponent>().SetDirection((Direction)(9 + UnityEngine.Random.Range(0, 3)));
			m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_collapsed_idle", true);
			m_entity.GetComponent<WalkComponent>().m_state.m_lying = true;
			GetComponent<ProcedureComponent>().StartReservedProcedure(m_state.m_collapseProcedure.Entry, m_entity);
			if (IsBookmarked())
			{
				NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_FAVORITE_PATIENT_COLLAPSING");
			}
			else
			{
				NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_PATIENT_COLLAPSING");
			}
			m_state.m_medicalCondition.UpdatePossibleDiagnoses(m_entity);
			SwitchState(PatientState.Collapsing);
		}
		/// <summary>
		/// When the collapse procedure is no longer busy, control passes to
		/// OverriddenByHospitalization.
		/// </summary>
		private void UpdateStateCollapsing()
		{
			if (!GetComponent<ProcedureComponent>().IsBusy())
			{
				SwitchState(PatientState.OverriddenByHospitalization);
			}
		}
		/// <summary>
		/// Called repeatedly while the patient waits for reception. A referral patient outside
		/// emergency first moves to its BelongsToDepartment department, but only if that department
		/// has any receptionist, busy or not.
		/// </summary>
		private void CheckReception()
		{
			Department departmentOfType = MapScriptInterface.Instance.GetDepartmentOfType(m_entity.GetComponent<BehaviorPatient>().BelongsToDepartment());
			if (m_state.m_fromReferral && departmentOfType != null && departmentOfType.GetDepartmentType() != Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"))
			{
				if (MapScriptInterface.Instance.FindNurseAssignedToARoomType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_RECEPTION"), hasToBeFree: false, departmentOfType, Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_RECEPTIONIST"), Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_RECEPTIONIST")) != null)
				{
					ChangeDepartment(departmentOfType);
				}
			}
			SymptomHazard worstKnownComplainedAboutHazard = m_state.m_medicalCondition.GetWorstKnownComplainedAboutHazard();
			// A patient who is not a referral and whose worst known complained-about hazard ranks
			// below HAZARD_LEVEL_FOR_RECEPTION skips reception entirely.
			if (worstKnownComplainedAboutHazard < HAZARD_LEVEL_FOR_RECEPTION && !m_state.m_fromReferral)
			{
				GoToEmergency();
				return;
			}
			// A free receptionist is preferred. A busy one is accepted as a fallback, so the
			// patient can queue in her room instead of being turned away.
			GLib.Entity receptionist = MapScriptInterface.Instance.FindNurseAssignedToARoomType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_RECEPTION"), hasToBeFree: true, m_state.m_department.GetEntity(), Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_RECEPTIONIST"), Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_RECEPTIONIST"));
			if (receptionist == null)
			{
				receptionist = MapScriptInterface.Instance.FindNurseAssignedToARoomType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_RECEPTION"), hasToBeFree: false, m_state.m_department.GetEntity(), Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_RECEPTIONIST"), Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_RECEPTIONIST"));
			}
			if (receptionist != null)
			{
				// The receptionist's home room becomes the waiting room, and the patient is
				// enqueued only when no live waiting room is set. Later ticks keep the existing
				// queue position.
				if (m_state.m_waitingRoom == null || m_state.m_waitingRoom.GetEntity() == null)
				{
					m_state.m_waitingRoom = receptionist.GetComponent<EmployeeComponent>().m_state.m_homeRoom;
					m_state.m_waitingRoom.GetEntity().EnqueueCharacter(m_entity);
				}
				// The patient is called only when the nurse is free and the patient is at the head
				// of the waiting-room queue.
				if (receptionist.GetComponent<BehaviorNurse>().IsFree() && m_state.m_waitingRoom.GetEntity().IsCharactersTurn(m_entity))
				{
					Vector2i interactionPosition = receptionist.GetComponent<BehaviorNurse>().GetInteractionPosition();
					TileObject centerObjectAt = MapScriptInterface.Instance.GetCenterObjectAt(interactionPosition, receptionist.GetComponent<WalkComponent>().GetFloorIndex());
					// If the interaction position holds a sitting object, the patient sits there.
					// Otherwise the patient walks to it, using the floor of the receptionist's
					// home room, or the receptionist's own floor when that room is gone.
					if (centerObjectAt != null && centerObjectAt.HasTag("sitting"))
					{
						GetComponent<WalkComponent>().GoSit(centerObjectAt);
						m_state.m_chair = centerObjectAt;
					}
					else if (receptionist.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity() != null)
					{
						GetComponent<WalkComponent>().SetDestination(interactionPosition, receptionist.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().GetFloorIndex());
					}
					else
					{
						GetComponent<WalkComponent>().SetDestination(interactionPosition, receptionist.GetComponent<WalkComponent>().GetFloorIndex());
					}
					// ZERO_VECTOR marks "no reserved tile". A tile reserved while wandering is
					// freed here, so it is not left reserved once the patient is called.
					if (m_state.m_reservedWaitingRoomTile != Vector2i.ZERO_VECTOR)
					{
						MapScriptInterface.Instance.FreeTile(m_state.m_reservedWaitingRoomTile, receptionist.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().GetFloorIndex());
						m_state.m_reservedWaitingRoomTile = Vector2i.ZERO_VECTOR;
					}
					// The dequeue must come before m_waitingRoom is cleared, because it goes
					// through that reference.
					m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
					receptionist.GetComponent<BehaviorNurse>().CurrentPatient = m_entity;
					m_state.m_nurse = receptionist;
					m_state.m_waitingRoom = null;
					m_state.m_chair = null;
					SwitchState(PatientState.GoingToReceptionist);
				}
				else if (m_state.m_chair == null && m_state.m_reservedWaitingRoomTile == Vector2i.ZERO_VECTOR)
				{
					SwitchState(PatientState.GoingToReception);
					TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null, GetComponent<GridComponent>().GetGridPosition(), m_state.m_waitingRoom.GetEntity(), "sitting", AccessRights.PATIENT);
					if (m_state.m_triedToSitAndFailed || !TryToSit(tileObject, false))
					{
						TryToStand(true, true);
						m_state.m_triedToSitAndFailed = false;
					}
				}
				// With a receptionist found, the method returns here on every waiting tick. Being
				// called happens on a later invocation.
				return;
			}
			// No receptionist exists at all, so the patient leaves the waiting queue before being
			// routed to emergency.
			if (m_state.m_waitingRoom != null && m_state.m_waitingRoom.GetEntity() != null)
			{
				m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
			}
			GoToEmergency();
		}
		/// <summary>
		/// May reassign the patient to the least busy emergency department. It schedules the
		/// interview examination at low priority and marks reception as finished. The patient comes
		/// under player control when that department controls all its patients.
		/// </summary>
		private void GoToEmergency()
		{
			EnsureDepartment();
			m_state.m_priority = SymptomHazard.Low;
			ScheduleExamination(Database.Instance.GetEntry<GameDBExamination>("EXM_INTERVIEW"));
			m_state.m_finishedAtReception = true;
			if (m_state.m_department != null && m_state.m_department.GetEntity().m_departmentPersistentData.m_allPatientsControlled)
			{
				SetPlayerControl();
			}
		}
		/// <summary>
		/// Checks stat-lab work first: a sample to deliver, then results that are ready.
		/// onlyAssignSpecialist is passed through to GetCalledToStatLab. After that the method
		/// validates the doctor and waiting room, then tries to call the patient to a doctor or lab
		/// specialist.
		/// </summary>
		private void FindDoctorOrLabSpecialist(bool onlyAssignSpecialist = false)
		{
			LabProcedure firstLabSampleToDeliver = GetComponent<ProcedureComponent>().m_state.m_procedureQueue.GetFirstLabSampleToDeliver();
			if (firstLabSampleToDeliver != null && GetCalledToStatLab("CONTROL_PROCEDURE_PATIENT_DELIVER_SAMPLE", firstLabSampleToDeliver, onlyAssignSpecialist))
			{
				return;
			}
			LabProcedure firstLabProcedureWithResultReady = GetComponent<ProcedureComponent>().m_state.m_procedureQueue.GetFirstLabProcedureWithResultReady();
			if (firstLabProcedureWithResultReady != null && GetCalledToStatLab("CONTROL_PROCEDURE_PATIENT_STAT_LAB_RESULTS", firstLabProcedureWithResultReady, onlyAssignSpecialist))
			{
				return;
			}
			bool hasPlannedProcedures = GetComponent<ProcedureComponent>().HasAnyPlannedProcedures();
			// Example: a sample is waiting but the stat lab could not take the patient, and
			// nothing else is planned. The method returns and the patient waits for the lab.
			if ((firstLabSampleToDeliver != null || firstLabProcedureWithResultReady != null) && !hasPlannedProcedures)
			{
				return;
			}
			// A doctor on a different shift is dropped unless already treating this patient. The
			// player-assigned flag is also cleared, so the automatic search may pick a
			// replacement.
			if (m_state.m_doctor.GetEntity() != null && m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_shift != DayTime.Instance.GetShift() && m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_currentPatient != m_entity)
			{
				SetDoctor(null);
				m_state.m_doctorAssignedByPlayer = false;
			}
			if (!CheckDoctorValid())
			{
				GoToWaitingRoom();
				return;
			}
			// CheckEntity failing means the room entity is gone. Clearing it makes GoToWaitingRoom
			// choose a new room.
			if (m_state.m_waitingRoom != null && !m_state.m_waitingRoom.CheckEntity())
			{
				m_state.m_waitingRoom = null;
			}
			if (m_state.m_waitingRoom == null)
			{
				GoToWaitingRoom();
			}
			else
			{
				if (GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminationStates.Count > 0)
				{
					CheckScheduledExamination();
				}
				else if (m_state.m_doctor == null || !m_state.m_doctorAssignedByPlayer)
				{
					FindClinicDoctor();
				}
				// A doctor whose home room is a common room only triggers a warning; the patient
				// is still called.
				if (m_state.m_doctor != null && m_state.m_labSpecialist == null && m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().IsFree(m_entity) && m_state.m_waitingRoom.GetEntity().IsCharactersTurn(m_entity))
				{
					GameDBRoomType commonRoomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM");
					if (m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType == commonRoomType)
					{
						UnityEngine.Debug.LogWarning("Wrong doctor seleced for walk-in patient (from common room)!");
					}
					GetCalled(m_state.m_doctor.GetEntity());
					return;
				}
				else if (m_state.m_labSpecialist != null && m_state.m_labSpecialist.GetEntity().GetComponent<BehaviorLabSpecialist>().IsFree(m_entity) && m_state.m_labSpecialist.GetEntity().GetComponent<BehaviorLabSpecialist>().IsAtWorkplace(m_state.m_labSpecialist.GetEntity().GetComponent<BehaviorLabSpecialist>().GetComponent<EmployeeComponent>()) && GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminationStates.Count > 0)
				{
					// Radiology specialists call the patient without waiting for the patient's
					// queue turn.
					if (m_state.m_waitingRoom.GetEntity().IsCharactersTurn(m_entity) || m_state.m_labSpecialist.GetEntity().GetComponent<Behavior>().GetDepartment().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"))
					{
						Room roomEntity = m_state.m_labSpecialist.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
						if (roomEntity != null)
						{
							TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null, GetComponent<GridComponent>().GetGridPosition(), roomEntity, "transport_point", AccessRights.PATIENT_PROCEDURE);
							// Without a free transport point in the specialist's room, the method
							// returns and retries on a later call.
							if (tileObject != null)
							{
								GetCalledToLabSpecialistExamination(m_state.m_labSpecialist.GetEntity());
							}
							return;
						}
					}
					else if (m_state.m_patientState != PatientState.WaitingSitting && m_state.m_patientState != PatientState.WaitingStandingIdle)
					{
						GoToWaitingRoom();
					}
				}
				else if (m_state.m_labSpecialist != null && GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminationStates.Count == 0 && GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_labProcedures.Count == 0)
				{
					FreeLabSpecialist();
					GoToWaitingRoom();
				}
				// A second doctor search and call attempt. It lets a doctor call the patient in
				// the same pass when no specialist is set, and it also checks that the waiting
				// room entity still exists.
				if (m_state.m_department != null && m_state.m_doctor == null)
				{
					FindClinicDoctor();
				}
				if (m_state.m_labSpecialist == null && m_state.m_doctor != null && m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().IsFree(m_entity) && m_state.m_waitingRoom.GetEntity() != null && m_state.m_waitingRoom.GetEntity().IsCharactersTurn(m_entity))
				{
					GameDBRoomType commonRoomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM");
					if (m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType == commonRoomType)
					{
						m_entity.LogWarning("Common room doctor selected for a walk-in patient!");
					}
					GetCalled(m_state.m_doctor.GetEntity());
				}
			}
		}
		/// <summary>
		/// First searches for the closest free doctor with the EMPL_ROLE_EXM_TRT role, passing the
		/// current waiting room. If that fails and no qualified doctor exists even when busy ones
		/// count, it retries the free search with null in place of the room. If a busy qualified
		/// doctor exists, the patient stays without a doctor and waits.
		/// </summary>
		private void FindClinicDoctor()
		{
			Entity closestFreeDoctorWithQualification = MapScriptInterface.Instance.FindClosestFreeDoctorWithQualification(null, m_state.m_department.GetEntity(), (m_state.m_waitingRoom != null) ? m_state.m_waitingRoom.GetEntity() : null, GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex(), null, m_entity, Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_EXM_TRT"));
			SetDoctor(closestFreeDoctorWithQualification);
			if (m_state.m_doctor == null)
			{
				Room roomToIgnoreWhenSearchingForWaitingRoom = null;
				if (MapScriptInterface.Instance.FindClosestDoctorWithQualification(null, m_state.m_department.GetEntity(), (m_state.m_waitingRoom != null) ? m_state.m_waitingRoom.GetEntity() : roomToIgnoreWhenSearchingForWaitingRoom, GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex(), null, hasToBeFree: false, m_entity, Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_EXM_TRT")) == null)
				{
					SetDoctor(MapScriptInterface.Instance.FindClosestFreeDoctorWithQualification(null, m_state.m_department.GetEntity(), roomToIgnoreWhenSearchingForWaitingRoom, GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex(), null, m_entity, Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_EXM_TRT")));
				}
			}
		}
		/// <summary>
		/// Leaves with a notification when no department accepts outpatients or no waiting room can
		/// be found. Otherwise it reserves the closest free queue object in the waiting room,
		/// enqueues the patient, and walks there; without a queue object the patient goes straight
		/// to the waiting room.
		/// </summary>
		public void UpdateStateFindQueueMachine()
		{
			EnsureDepartment();
			if (m_state.m_department == null || !m_state.m_department.GetEntity().AcceptsOutpatients())
			{
				NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_DEPARTMENT_NOT_WORKING");
				Leave(true);
			}
			else if (!EnsureWaitingRoom())
			{
				ReportMissingWaitingRoom();
				Leave(true);
			}
			else
			{
				TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null, GetComponent<GridComponent>().GetGridPosition(), m_state.m_waitingRoom.GetEntity(), "queue", AccessRights.PATIENT);
				if (tileObject != null)
				{
					m_state.m_waitingRoom.GetEntity().EnqueueCharacter(m_entity);
					m_entity.GetComponent<WalkComponent>().SetDestination(tileObject.GetDefaultUsePosition(), tileObject.GetFloorIndex());
					m_entity.GetComponent<UseComponent>().ReserveObject(tileObject);
					SwitchState(PatientState.GoToQueueMachine);
				}
				else
				{
					GoToWaitingRoom();
				}
			}
		}
		/// <summary>
		/// Uses the object reserved in UpdateStateFindQueueMachine once the walk has ended.
		/// </summary>
		private void UpdateStateGoingToQueueMachine()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				SwitchState(PatientState.UseQueueMachine);
			}
		}
		/// <summary>
		/// The usage is recorded in m_usedQueueMachine before the patient is sent on to wait.
		/// </summary>
		private void UpdateStateUsingQueueMachine()
		{
			if (!GetComponent<UseComponent>().IsBusy())
			{
				m_state.m_usedQueueMachine = true;
				GoToWaitingRoom();
			}
		}
		/// <summary>
		/// The message depends on whom the patient is waiting for. Radiology specialists get a
		/// fixed message, other lab specialists get one naming their localized room type, and
		/// otherwise the message names the department.
		/// </summary>
		private void ReportMissingWaitingRoom()
		{
			if (m_state.m_labSpecialist != null)
			{
				if (m_state.m_labSpecialist.GetEntity().GetComponent<Behavior>().GetDepartment().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"))
				{
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_WAITING_ROOM_RADIOLOGY");
					return;
				}
				if (m_state.m_labSpecialist.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom != null)
				{
					string labRoomName = StringTable.GetInstance().GetLocalizedText(m_state.m_labSpecialist.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry);
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_WAITING_ROOM_LAB", labRoomName);
				}
				else
				{
					m_entity.LogError("Going to a lab guy with no room.");
				}
			}
			else
			{
				string departmentName = StringTable.GetInstance().GetLocalizedText(m_state.m_department.GetEntity().m_departmentPersistentData.m_departmentType.Entry);
				NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_WAITING_ROOM", departmentName);
			}
		}
		/// <summary>
		/// Clears doctor and lab specialist references whose entities were deleted, logging an
		/// error for each. Dropping a doctor also clears the player-assigned flag.
		/// </summary>
		public void CheckStaff()
		{
			if (!m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.CheckEntity())
			{
				m_entity.LogError("Patient had deleted doctor!");
				m_entity.GetComponent<BehaviorPatient>().SetDoctor(null);
				m_state.m_doctorAssignedByPlayer = false;
			}
			if (!m_entity.GetComponent<BehaviorPatient>().m_state.m_labSpecialist.CheckEntity())
			{
				m_entity.LogError("Patient had deleted lab specialist!");
				m_entity.GetComponent<BehaviorPatient>().m_state.m_labSpecialist = null;
			}
		}
		/// <summary>
		/// Drops the remembered chair if its entity is gone or it no longer lies inside a room. It
		/// also releases a doctor still holding this patient, then chooses to sit, stand, walk to a
		/// chair or reserved tile, or wander to a newly reserved tile.
		/// </summary>
		public void GoToWaitingRoom()
		{
			if (!EnsureWaitingRoom())
			{
				ReportMissingWaitingRoom();
				Leave(true);
				return;
			}
			if (m_state.m_chair != null && !m_state.m_chair.CheckEntity())
			{
				m_state.m_chair = null;
			}
			if (m_state.m_chair != null && MapScriptInterface.Instance.GetRoomAt(m_state.m_chair.GetEntity().m_state.m_position, m_state.m_chair.GetEntity().GetFloorIndex()) == null)
			{
				m_state.m_chair = null;
			}
			CheckStaff();
			if (m_state.m_doctor != null && m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient == m_entity)
			{
				m_entity.LogError("Released doctor of a patient that's going to waiting room");
				m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
			}
			// A patient already sitting on an object tagged waiting switches to WaitingSitting
			// instead of searching for a new seat.
			if (GetComponent<WalkComponent>().IsSitting() && GetComponent<WalkComponent>().m_state.m_objectSittingOn != null && GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity().HasTag("waiting"))
			{
				SwitchState(PatientState.WaitingSitting);
				m_entity.LogWarning("Already sitting!");
			}
			else if (m_state.m_chair == null && m_state.m_reservedWaitingRoomTile == Vector2i.ZERO_VECTOR)
			{
				Room roomAt = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>());
				// While the patient stands in a room whose type needs rights above PATIENT, the
				// seat search uses STAFF access rights.
				AccessRights accessRights = ((roomAt != null && roomAt.m_roomPersistentData.m_roomType.Entry.AccessRights > AccessRights.PATIENT) ? AccessRights.STAFF : AccessRights.PATIENT);
				TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null, GetComponent<GridComponent>().GetGridPosition(), m_state.m_waitingRoom.GetEntity(), "sitting", accessRights);
				// A recorded failed sit attempt skips straight to standing. The flag is reset only
				// when standing succeeds.
				if (m_state.m_triedToSitAndFailed || !TryToSit(tileObject, false))
				{
					if (TryToStand(false, false))
					{
						m_state.m_triedToSitAndFailed = false;
						SwitchState(PatientState.GoingToWaitingRoom);
					}
					else
					{
						// Last resort: the patient reserves a free 3x3 area near the waiting-room
						// center and wanders to it. CheckReception frees this tile when the
						// patient is called.
						Vector2i freeAreaTile = MapScriptInterface.Instance.FindClosestTileWithFree3x3Area(m_state.m_waitingRoom.GetEntity().GetCenter().ToVector2i(), m_state.m_waitingRoom.GetEntity().GetFloorIndex());
						GetComponent<WalkComponent>().SetDestination(freeAreaTile, m_state.m_waitingRoom.GetEntity().GetFloorIndex());
						m_state.m_reservedWaitingRoomTile = freeAreaTile;
						MapScriptInterface.Instance.ReserveTile(freeAreaTile, m_entity, m_state.m_waitingRoom.GetEntity().GetFloorIndex());
						SwitchState(PatientState.Wandering);
					}
				}
			}
			else if (m_state.m_chair != null)
			{
				GetComponent<WalkComponent>().GoSit(m_state.m_chair.GetEntity());
				SwitchState(PatientState.GoingToWaitingRoom);
			}
			else if (m_state.m_reservedWaitingRoomTile != Vector2i.ZERO_VECTOR)
			{
				GetComponent<WalkComponent>().SetDestination(m_state.m_reservedWaitingRoomTile, m_state.m_waitingRoom.GetEntity().GetFloorIndex());
				SwitchState(PatientState.GoingToWaitingRoom);
			}
		}

		/// <summary>
		/// Returns true and changes nothing while the current department is set, not the default
		/// one, and accepts outpatients. Otherwise it moves the patient to the least busy emergency
		/// department, updating both departments' patient lists. It returns whether that department
		/// accepts outpatients, or false when none exists.
		/// </summary>
		private bool EnsureDepartment()
		{
			if (m_state.m_department == null || m_state.m_department == MapScriptInterface.Instance.GetDefaultDepartment() || !m_state.m_department.GetEntity().AcceptsOutpatients())
			{
				Department leastBusyDepartmentOfType = MapScriptInterface.Instance.GetLeastBusyDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
				if (leastBusyDepartmentOfType != null)
				{
					if (m_state.m_department != null)
					{
						m_state.m_department.GetEntity().RemovePatient(m_entity);
					}
					m_state.m_department = leastBusyDepartmentOfType;
					leastBusyDepartmentOfType.AddPatient(m_entity);
					return leastBusyDepartmentOfType.AcceptsOutpatients();
				}
				return false;
			}
			return true;
		}
		/// <summary>
		/// Keeps an existing waiting room. Otherwise it picks the waiting room closest to the lab
		/// specialist's home room, or the least full one around the department's outpatient office.
		/// A specialist without a home room leaves the room unset, so the method returns false. The
		/// patient is enqueued in any newly assigned room.
		/// </summary>
		private bool EnsureWaitingRoom()
		{
			if (m_state.m_department == null)
			{
				return false;
			}
			CheckStaff();
			if (m_state.m_waitingRoom == null)
			{
				GameDBRoomType waitingRoomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_WAITING");
				Room room = null;
				if (m_state.m_labSpecialist != null)
				{
					EmployeeComponent labSpecialistEmployee = m_state.m_labSpecialist.GetEntity().GetComponent<EmployeeComponent>();
					if (labSpecialistEmployee.m_state.m_homeRoom != null)
					{
						room = MapScriptInterface.Instance.FindRoomClosestToOtherRoom(waitingRoomType, labSpecialistEmployee.m_state.m_department.GetEntity(), labSpecialistEmployee.m_state.m_homeRoom.GetEntity());
					}
				}
				else
				{
					room = MapScriptInterface.Instance.FindLeastFullRoomAroundOutpatientOffice(waitingRoomType, m_state.m_department.GetEntity());
				}
				if (room != null)
				{
					m_state.m_waitingRoom = room;
					room.EnqueueCharacter(m_entity);
					return true;
				}
				return false;
			}
			return true;
		}
	}
}
