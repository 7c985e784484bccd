/*
 * Handles how a patient is called out of a waiting room by a doctor or lab specialist, where they
 * sit or stand while they wait, how they move between departments, and which procedure they start
 * next. Each call adds the patient's continuous waiting time to a short per-department history and
 * resets it, frees any reserved standing tile, and switches the patient state. ChangeDepartment
 * unlinks doctor, nurse, chair and waiting room before it replans work in the new department.
 * SelectNextProcedure is the main decision ladder, and TryToScheduleExamination is one of its
 * branches that can itself call ChangeDepartment. All of these read and write the shared m_state
 * of the patient.
 */
using System.Linq;
using GLib;
using UnityEngine;

namespace Solrelix
{
	public partial class BehaviorPatient : Behavior
	{
		#region Called by system

		/// <summary>
		/// Runs when a doctor calls this patient. If the waiting room on the patient's floor has
		/// both "queue" and "queue_next" objects, the patient is sent to the first "queue_next"
		/// tile through CONTROL_PROCEDURE_CALL_PATIENT. Otherwise it asks whether
		/// CONTROL_PROCEDURE_CALL_PATIENT_DOCTOR can run in the doctor's home room. If staff are
		/// unavailable, the patient leaves. Any other availability result leaves the patient as
		/// they were.
		/// </summary>
		private void GetCalled(global::GLib.Entity doctorEntity)
		{
			Department department = doctorEntity.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity();
			// This is a rolling history: the oldest entry is removed only when the count is above
			// ten, and then one entry is added. With 11 entries, one is removed and the new one
			// makes 11 again, so the list settles at eleven.
			if (department.m_departmentPersistentData.m_waitingTimesDoctors.Count > 10)
			{
				department.m_departmentPersistentData.m_waitingTimesDoctors.RemoveAt(0);
			}

			department.m_departmentPersistentData.m_waitingTimesDoctors.Add(this.m_state.m_continuousWaitingTime);
			// The wait is recorded before this reset, so the next wait starts from zero.
			this.m_state.m_continuousWaitingTime = 0f;
			int numberOfPatientsInQueue = this.m_state.m_waitingRoom.GetEntity().GetObjectCountWithTag("queue", this.GetComponent<WalkComponent>().Floor, true);
			int numberOfPatientsInSecondLine = this.m_state.m_waitingRoom.GetEntity().GetObjectCountWithTag("queue_next", this.GetComponent<WalkComponent>().Floor, true);
			if (numberOfPatientsInQueue > 0 && numberOfPatientsInSecondLine > 0)
			{
				TileObject firstTileObject = this.m_state.m_waitingRoom.GetEntity().GetFirstObjectWithTag("queue_next", this.GetComponent<WalkComponent>().Floor);
				// A "queue_next" tile held by a patient who is not in WaitingBeingCalled counts as
				// a stale blocker. Its user is cleared so the slot can be taken.
				if(firstTileObject != null && firstTileObject.User != null && firstTileObject.User.GetComponent<BehaviorPatient>().m_state.m_patientState !=  PatientState.WaitingBeingCalled)
				{
					firstTileObject.User.LogError("Cleared patient blocking waiting room calling system");
					firstTileObject.User = null;
				}

				// This is checked again after the clearing. If the tile still has a user, that
				// user is a patient already being called, and this call does nothing: no doctor is
				// linked and the state does not change.
				if(firstTileObject != null && firstTileObject.User == null)
				{
					BehaviorDoctor doctorComponent = doctorEntity.GetComponent<BehaviorDoctor>();
					// The doctor and the patient are linked both ways before the procedure starts.
					doctorComponent.CurrentPatient = m_entity;
					SetDoctor(doctorEntity);
					// Reserving the tile keeps a later call from sending a second patient to it.
					this.GetComponent<UseComponent>().ReserveObject(firstTileObject);		
					GameDBProcedure callPatient	= Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_CALL_PATIENT");
					this.GetComponent<ProcedureComponent>().StartProcedure(callPatient, this.m_entity, this.m_state.m_department.GetEntity(), AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ONLY_FREE);
					
					// ZERO_VECTOR stands for "no reserved tile". A patient who was standing gives
					// their spot back before walking to the doctor.
					if (this.m_state.m_reservedWaitingRoomTile != Vector2i.ZERO_VECTOR)
					{
						MapScriptInterface.Instance.FreeTile(this.m_state.m_reservedWaitingRoomTile, this.GetComponent<WalkComponent>().GetFloorIndex());
						this.m_state.m_reservedWaitingRoomTile = Vector2i.ZERO_VECTOR;
					}
					SwitchState(PatientState.WaitingBeingCalled);
				}
			}
			else
			{
				GameDBProcedure callPatientDoctor	= Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_CALL_PATIENT_DOCTOR");
				// Availability is judged for the doctor's home room, and only free equipment
				// counts.
				ProcedureSceneAvailability havePatientAndDoctorForCall = this.GetComponent<ProcedureComponent>().GetProcedureAvailabilty(callPatientDoctor, m_entity, doctorEntity, AccessRights.PATIENT_PROCEDURE, doctorEntity.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity(), EquipmentListRules.ONLY_FREE);
				if(havePatientAndDoctorForCall == ProcedureSceneAvailability.AVAILABLE)
				{
					BehaviorDoctor doctorComponent = doctorEntity.GetComponent<BehaviorDoctor>();
					doctorComponent.CurrentPatient = m_entity;
					SetDoctor(doctorEntity);
					this.GetComponent<ProcedureComponent>().StartProcedure(callPatientDoctor, this.m_entity, doctorEntity, (global::GLib.Entity)null, (global::GLib.Entity)null, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ONLY_FREE);
				
					if (this.m_state.m_reservedWaitingRoomTile != Vector2i.ZERO_VECTOR)
					{
						MapScriptInterface.Instance.FreeTile(this.m_state.m_reservedWaitingRoomTile, this.GetComponent<WalkComponent>().GetFloorIndex());
						this.m_state.m_reservedWaitingRoomTile = Vector2i.ZERO_VECTOR;
					}
					SwitchState(PatientState.WaitingBeingCalled);
				}
				else if (havePatientAndDoctorForCall == ProcedureSceneAvailability.STAFF_UNAVAILABLE)
				{
					// The patient is dequeued before Leave, so the waiting room queue no longer
					// holds them.
					this.m_state.m_waitingRoom.GetEntity().DequeueCharacter(this.m_entity);
					Leave(true, false, false);
				}
			}
		}
		
		/// <summary>
		/// Finds a technologist for a stat-lab sample. With no stat lab on the lab procedure, it
		/// searches by the lab examination, free specialists first. In assign-only mode it then
		/// also accepts busy ones. With a stat lab, it uses the specialist assigned to that room.
		/// It returns true only when the counter procedure was started. In assign-only mode it
		/// returns false, yet m_labSpecialist has still been set.
		/// </summary>
		private bool GetCalledToStatLab(string procedureName, LabProcedure labProcedure, bool onlyAssignSpecialist=false)
		{
			GameDBProcedure takeLabSampleAtCounterProcedure = Database.Instance.GetEntry<GameDBProcedure>(procedureName);
			Room statLab = labProcedure.m_state.m_statLab.GetEntity();
			global::GLib.Entity technologicianEntity;
			if (statLab == null)
			{
				GameDBExamination examination = labProcedure.m_state.m_examination.Entry.LabTestingExaminationRef.Entry;
				technologicianEntity = FindLabSpecialist(examination, true);
				// The search for a busy specialist happens only in assign-only mode. A normal call
				// that finds no free specialist returns false.
				if (technologicianEntity == null && onlyAssignSpecialist)
				{
					technologicianEntity = FindLabSpecialist(examination, false);
				}
			}
			else
			{
				technologicianEntity = MapScriptInterface.Instance.FindLabSpecialistAssingedToRoom(statLab.m_roomPersistentData.m_department.GetEntity(), statLab, true);
			}

			if (technologicianEntity != null)
			{
				Department department = technologicianEntity.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity();
				if (department.m_departmentPersistentData.m_waitingTimesSpecialists.Count > 10)
				{
					department.m_departmentPersistentData.m_waitingTimesSpecialists.RemoveAt(0);
				}

				department.m_departmentPersistentData.m_waitingTimesSpecialists.Add(this.m_state.m_continuousWaitingTime);
				// The previous specialist is freed before the new one is stored in
				// m_labSpecialist, so the old reference is still there to release.
				FreeLabSpecialist();
				this.m_state.m_labSpecialist = technologicianEntity;
				if (this.m_state.m_waitingRoom != (Room)null && !onlyAssignSpecialist)
				{
					technologicianEntity.GetComponent<BehaviorLabSpecialist>().CurrentPatient = m_entity;
					this.m_state.m_waitingRoom.GetEntity().DequeueCharacter(this.m_entity);
					// The chair is dropped because the patient is leaving the waiting room for the
					// counter.
					this.m_state.m_chair = (TileObject)null;
					this.GetComponent<ProcedureComponent>().StartProcedure(takeLabSampleAtCounterProcedure, this.m_entity, (global::GLib.Entity)null, (global::GLib.Entity)null, technologicianEntity, AccessRights.STAFF, EquipmentListRules.ONLY_FREE);
					
					// The specialist's reservation is keyed by the procedure's DatabaseID string.
					technologicianEntity.GetComponent<EmployeeComponent>().SetReserved(takeLabSampleAtCounterProcedure.DatabaseID.ToString(), this.m_entity);
					// The continuous waiting time is reset only on this path. When the specialist
					// is only assigned, the time is recorded but keeps counting.
					this.m_state.m_continuousWaitingTime = 0f;
					SwitchState(PatientState.GoingToStatLab);
					return true;
				}
				if (onlyAssignSpecialist)
				{
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the lowest-workload specialist for the current shift, with EMPL_ROLE_LAB as the
		/// default role. It tries each required room tag in the patient's department in order and
		/// stops at the first hit. Only if every tag fails, and a fallback lab department is set,
		/// does it repeat the search there. It returns null when nobody matches.
		/// </summary>
		public global::GLib.Entity FindLabSpecialist(GameDBExamination examination, bool hasToBeFree, GameDBEmployeeRole role = null)
		{
			global::GLib.Entity technologicianEntity = null;
			if (role == null)
			{
				role = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_LAB");
			}
			
			foreach (string roomTag in examination.Procedure.RequiredRoomTags)
			{
				technologicianEntity = MapScriptInterface.Instance.FindLabSpecialistAssingedToARoomTagLowestWorkload(this.m_entity, this.m_state.m_department.GetEntity(), roomTag, examination.Procedure.RequiredStatLabQualificationRef, role, hasToBeFree, DayTime.Instance.GetShift());
				if (technologicianEntity != null)
				{
					break;
				}
			}

			if (technologicianEntity == null && examination.Procedure.FallbackLabDepartmentRef != null)
			{
				Department department = MapScriptInterface.Instance.GetDepartmentOfType(examination.Procedure.FallbackLabDepartmentRef.Entry);
				foreach (string roomTag in examination.Procedure.RequiredRoomTags)
				{
					technologicianEntity = MapScriptInterface.Instance.FindLabSpecialistAssingedToARoomTagLowestWorkload(this.m_entity, department, roomTag, examination.Procedure.RequiredStatLabQualificationRef, role, hasToBeFree, DayTime.Instance.GetShift());
					if (technologicianEntity != null)
					{
						break;
					}
				}
			}

			return technologicianEntity;
		}

		/// <summary>
		/// Converts m_waitingTime from real seconds to in-game hours. Under one hour adds the
		/// short-wait modifier. Over two hours swaps the short-wait modifier for the long-wait one.
		/// Between one and two hours nothing changes, so 1.5 hours adds and removes nothing.
		/// </summary>
		private void UpdateWaitingTimeModifiers()
		{
			float waitingTimeHours = DayTime.Instance.RealTimeSecondsToIngameTimeHours(this.m_state.m_waitingTime);
			if (waitingTimeHours < 1)
			{
				GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_SHORT_WAIT");
			}

			if (waitingTimeHours > 2)
			{
				if (this.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_SHORT_WAIT"))
				{
					this.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_SHORT_WAIT");
				}
				
				this.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_LONG_WAIT");
			}
		}
		

		/// <summary>
		/// Under one in-game hour of player-controlled time, the patient gets "cared for" in place
		/// of "neglected". Over one hour they get "neglected" in place of "cared for". The
		/// HasSatisfactionModifier guards stop a modifier from being added twice, and exactly 1.0
		/// hour matches neither branch. The achievement needs more than 2.1 hours, and the patient
		/// must not be hospitalized.
		/// </summary>
		public void CheckPlayerControlTimes(float playerControledTime)
		{
			float playerControledTimeHours = DayTime.Instance.RealTimeSecondsToIngameTimeHours(playerControledTime);
			
			if (playerControledTimeHours < 1f && !this.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_CARED_FOR"))
			{
				if (this.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_NEGLECTED"))
				{	
					this.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_NEGLECTED");
				}
				this.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_CARED_FOR");
			}
			else if (playerControledTimeHours > 1f && !this.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_NEGLECTED"))
			{
				if (this.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_CARED_FOR"))
				{
					this.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_CARED_FOR");
				}

				this.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_NEGLECTED");
			}

			if (playerControledTimeHours > 2.1f && !this.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_HELLO_ANYBODY"));
			}
		}

		/// <summary>
		/// Calls the patient to a lab specialist after recording and resetting their wait. If a
		/// "queue" object reachable with patient access exists in the patient's department near
		/// their tile, the call procedure starts and the patient waits to be called. If none
		/// exists, the specialist takes the patient at once and the patient goes to the office.
		/// Unlike GetCalled, no queue tile is reserved here.
		/// </summary>
		private void GetCalledToLabSpecialistExamination(global::GLib.Entity statLabSpecialist)
		{
			Department department = statLabSpecialist.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity();
			if (department.m_departmentPersistentData.m_waitingTimesSpecialists.Count > 10)
			{
				department.m_departmentPersistentData.m_waitingTimesSpecialists.RemoveAt(0);
			}

			department.m_departmentPersistentData.m_waitingTimesSpecialists.Add(this.m_state.m_continuousWaitingTime);
			this.m_state.m_continuousWaitingTime = 0f;
			TileObject tileObject = MapScriptInterface.Instance.FindClosestObjectWithTag(this.GetComponent<WalkComponent>().GetCurrentTile(), this.GetComponent<WalkComponent>().GetFloorIndex(), this.m_state.m_department.GetEntity(), "queue", AccessRights.PATIENT, null, false, true, false, false);

			// A specialist whose home room is a stat lab only triggers an error log. The call
			// still goes ahead.
			if (statLabSpecialist.GetComponent<EmployeeComponent>().m_state.m_homeRoom != (Room)null &&
			    statLabSpecialist.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_STAT_LAB"))
			{
				Debug.LogError("Called to examination, but technologist is from stat lab!");
			}

			if (tileObject != null)
			{
				BehaviorLabSpecialist statLabComponent = statLabSpecialist.GetComponent<BehaviorLabSpecialist>();
				statLabComponent.CurrentPatient = m_entity;
				GameDBProcedure callPatient = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_CALL_PATIENT");
				this.GetComponent<ProcedureComponent>().StartProcedure(callPatient, this.m_entity, this.m_state.m_department.GetEntity(), AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ONLY_FREE);

				if (this.m_state.m_reservedWaitingRoomTile != Vector2i.ZERO_VECTOR)
				{
					MapScriptInterface.Instance.FreeTile(this.m_state.m_reservedWaitingRoomTile, this.GetComponent<WalkComponent>().GetFloorIndex());
					this.m_state.m_reservedWaitingRoomTile = Vector2i.ZERO_VECTOR;
				}

				SwitchState(PatientState.WaitingBeingCalled);
			}
			else
			{
				BehaviorLabSpecialist friendComponent = statLabSpecialist.GetComponent<BehaviorLabSpecialist>();
				friendComponent.CurrentPatient = this.m_entity;
				GoToOffice();
			}
		}
		#endregion

		#region Sitting and Standing

		/// <summary>
		/// Returns false without changing state when there is no chair, when the chair has no
		/// GridComponent, or when the patient already sits on it. On success, the chair is stored
		/// and the state tells whether the patient is heading to a pharmacy seat or a waiting seat.
		/// </summary>
		private bool TryToSit(TileObject chairObject, bool pharmacyChair = false)
		{
			if (chairObject != null && chairObject.GetComponent<GridComponent>() != null &&
			    !this.GetComponent<WalkComponent>().IsSittingOn(chairObject))
			{
				this.GetComponent<WalkComponent>().GoSit(chairObject, MovementType.WALKING);
				this.m_state.m_chair = chairObject;
				if (pharmacyChair)
				{
					// A pharmacy chair outside a pharmacy room is only logged. The patient still
					// goes there.
					if (!MapScriptInterface.Instance.GetRoomAt(chairObject).m_roomPersistentData.m_roomType.Entry.HasTag("pharmacy"))
					{
						m_entity.LogError("Patient chose a chair outside of pharmacy!");
					}
					SwitchState(PatientState.GoingToPharmacyChair);
				}
				else
				{
					SwitchState(PatientState.WaitingGoingToChair);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// First tries a random free tile in the waiting room, either anywhere or only at the
		/// front. If none is found and tryAreasAround is set, it tries the tile nearest the room
		/// centre that has a free 3x3 area. The chosen tile is reserved and stored so a later call
		/// can free it. ZERO_VECTOR from either search means nothing was found.
		/// </summary>
		private bool TryToStand(bool tryAreasAround, bool onlyInFront)
		{
			Vector2i freeTile = onlyInFront ? MapScriptInterface.Instance.GetRandomFreeFrontPosition(this.m_state.m_waitingRoom.GetEntity(), GetAccessRights()) : MapScriptInterface.Instance.GetRandomFreePosition(this.m_state.m_waitingRoom.GetEntity(), GetAccessRights());
			
			if (freeTile != Vector2i.ZERO_VECTOR)
			{
				MapScriptInterface.Instance.ReserveTile(freeTile, this.m_entity, this.m_state.m_waitingRoom.GetEntity().GetFloorIndex());
				this.m_state.m_reservedWaitingRoomTile = freeTile;
				this.GetComponent<WalkComponent>().SetDestination(freeTile, this.m_state.m_waitingRoom.GetEntity().GetFloorIndex(), MovementType.WALKING);
				return true;
			}

			if (tryAreasAround)
			{
				Vector2i position = MapScriptInterface.Instance.FindClosestTileWithFree3x3Area(this.m_state.m_waitingRoom.GetEntity().GetCenter().ToVector2i(false), this.m_state.m_waitingRoom.GetEntity().GetFloorIndex());
				if (position != Vector2i.ZERO_VECTOR)
				{
					this.GetComponent<WalkComponent>().SetDestination(position, this.m_state.m_waitingRoom.GetEntity().GetFloorIndex(), MovementType.WALKING);
					this.m_state.m_reservedWaitingRoomTile = position;
					MapScriptInterface.Instance.ReserveTile(position, this.m_entity, this.m_state.m_waitingRoom.GetEntity().GetFloorIndex());
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// While sitting, the room of the seat object decides the answer, not the patient's walk
		/// position. Otherwise the room at the walk position is compared with the assigned waiting
		/// room.
		/// </summary>
		public bool IsInWaitingRoom()
		{
			if (this.m_state.m_waitingRoom == (Room)null)
			{
				return false;
			}

			if (this.GetComponent<WalkComponent>().IsSitting() && this.GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity() != null)
			{
				return MapScriptInterface.Instance.GetRoomAt(this.GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity().m_state.m_position, this.GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity().GetFloorIndex()) == this.m_state.m_waitingRoom;
			}

			return MapScriptInterface.Instance.GetRoomAt(this.GetComponent<WalkComponent>()) == this.m_state.m_waitingRoom;
		}
		#endregion

		public bool CanBeControlled()
		{
			// Only Leaving and Spawned patients cannot be controlled.
			return this.m_state.m_patientState != PatientState.Leaving && this.m_state.m_patientState != PatientState.Spawned;
		}

		/// <summary>
		/// Moves the patient to another department. It does nothing for leaving patients or for the
		/// same department. It counts the transfer against the old department, then moves
		/// membership. It unlinks the chair, doctor, nurse and waiting room, and then replans
		/// treatments, hospitalization and examinations for the new department. At the end it
		/// raises a PATIENT_CHANGED_DEPARTMENT event.
		/// </summary>
		public void ChangeDepartment(Department department, bool checkHospitalizationPlace = false, bool playerControlledDepartmentChange = false, HospitalizationLevel hospitalizationLevel = HospitalizationLevel.NONE)
		{
			if (this.m_state.m_patientState == PatientState.Leaving)
			{
				return;
			}

			if (this.m_state.m_department == department)
			{
				return;
			}
			
			this.m_state.m_doctorAssignedByPlayer = false;
			// The statistic must be raised before m_department is overwritten below, or the new
			// department would be credited.
			this.m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_sentToOtherDepartment++;
			if (this.m_state.m_patientState != PatientState.OverriddenByHospitalization)
			{
				// A patient sitting in the waiting room is reset to Idle even while busy. Other
				// busy patients keep their state, and hospitalization-overridden patients are
				// never reset.
				if (this.m_state.m_patientState == PatientState.WaitingSitting || !this.GetComponent<ProcedureComponent>().IsBusy())
				{
					this.m_entity.Log("Switching department from " + this.m_state.m_patientState);
					SwitchState(PatientState.Idle);
				}
			}

			this.m_state.m_department.GetEntity().RemovePatient(this.m_entity);
			department.AddPatient(this.m_entity);
			this.m_state.m_department = department;
			// A department that controls all its patients puts the arriving patient under player
			// control as well.
			if (department.m_departmentPersistentData.m_allPatientsControlled)
			{
				this.SetPlayerControl();
			}

			if (this.m_state.m_chair != (TileObject)null)
			{
				this.GetComponent<UseComponent>().Interrupt();
			}

			if (this.m_state.m_doctor != (global::GLib.Entity)null)
			{
				// The doctor's CurrentPatient is cleared only when it is this patient, so the
				// doctor's link to another patient is left alone.
				if (this.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient == this.m_entity)
				{
					this.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = (global::GLib.Entity)null;
				}

				SetDoctor(null);
			}
			
			if (this.m_state.m_nurse != (global::GLib.Entity)null)
			{
				if (this.m_state.m_nurse.GetEntity().GetComponent<BehaviorNurse>().CurrentPatient == this.m_entity)
				{
					this.m_state.m_nurse.GetEntity().GetComponent<BehaviorNurse>().CurrentPatient = (global::GLib.Entity)null;
				}

				this.m_state.m_nurse = (global::GLib.Entity)null;
			}
			
			if (this.m_state.m_waitingRoom != (Room)null)
			{
				this.m_state.m_waitingRoom.GetEntity().DequeueCharacter(this.m_entity);
				// The reserved tile is freed on the floor of the old waiting room before that room
				// reference is dropped.
				if (this.m_state.m_reservedWaitingRoomTile != Vector2i.ZERO_VECTOR)
				{
					MapScriptInterface.Instance.FreeTile(this.m_state.m_reservedWaitingRoomTile, this.m_state.m_waitingRoom.GetEntity().GetFloorIndex());
				}
				this.m_state.m_waitingRoom = (Room)null;
				this.m_state.m_chair = (TileObject)null;
				this.m_state.m_reservedWaitingRoomTile = Vector2i.ZERO_VECTOR;
			}

			// A transferred patient gets at least Low priority.
			if (this.m_state.m_priority == SymptomHazard.None)
			{
				this.m_state.m_priority = SymptomHazard.Low;
			}

			// The patient counts as done with reception, so a transfer does not send them back
			// through it.
			this.m_state.m_finishedAtReception = true;
			
			this.GetComponent<ProcedureComponent>().GetAllTreatmentsForMedicalCondition(this.m_state.m_medicalCondition, TreatmentPlanningMode.ALL_SYMPTOMS);

			HospitalizationComponent hospitalizationComponent = this.GetComponent<HospitalizationComponent>();
			if (hospitalizationComponent.IsHospitalized())
			{
				// A hospitalized patient stops waiting for the player, and a doctor is reserved
				// for their current hospitalization treatment.
				this.m_state.m_waitingForPlayer = false;
				hospitalizationComponent.ReserveDoctor(hospitalizationComponent.GetHospitalizationTreatment());
			}

			if (checkHospitalizationPlace)
			{
				// The first argument is true only when the target is the ICU department.
				hospitalizationComponent.CheckHospitalizationPlace(department == MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU")), playerControlledDepartmentChange);
				hospitalizationComponent.m_state.m_unclearDepartmentReported = false;
			}

			// Impossible procedures are cancelled before the examinations are refreshed, so the
			// refresh runs on the cleaned-up queue.
			this.GetComponent<ProcedureComponent>().CancelImpossibleProcedures(hospitalizationLevel);
			this.GetComponent<ProcedureComponent>().UpdateAllExaminationsForMedicalCondition(this.m_state.m_medicalCondition, 8, false);
 			GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent { m_eventType = GlobalEventType.PATIENT_CHANGED_DEPARTMENT, m_department = department.GetDepartmentType() });
		}

		/// <summary>
		/// Picks the patient's next step in fixed order. An AI patient without a diagnosis may stop
		/// when diagnosis is complicated. With a doctor, a planned treatment is tried first, then
		/// planned examinations, then sample delivery for non-hospitalized patients, then planned
		/// treatments. After that, AI patients leave when correctly treated or schedule more work.
		/// Player-controlled patients first signal that they are waiting, then act on being sent
		/// home, on death, or on hospitalization.
		/// </summary>
		private void SelectNextProcedure()
		{
			ProcedureComponent procedureComponent = this.GetComponent<ProcedureComponent>();
			// Because of short-circuit evaluation, Diagnose runs only for AI patients who have a
			// doctor and no diagnosis.
			if (this.m_state.m_doctor != (global::GLib.Entity)null && this.m_state.m_medicalCondition.m_diagnosedMedicalCondition == (GameDBMedicalCondition)null && this.GetControlMode() == PatientControlMode.AI && Diagnose(this.m_state.m_department.GetEntity().m_departmentPersistentData.m_thresholdOfCertainty, true) == DiagnosisResult.COMPLICATED)
			{
				//nema dostatek informaci
				return;
			}

			// If the treatment cannot start, control falls through to the examination checks
			// below.
			if (this.m_state.m_doctor != (global::GLib.Entity)null && procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count > 0 && TryToStartScheduledTreatment(EquipmentListRules.ONLY_FREE, 0))
			{
				return;
			}
			
			if (procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.Count > 0)
			{
				TryToStartScheduledExamination();
			}
			else if (procedureComponent.m_state.m_procedureQueue.GetFirstLabSampleToDeliver() != null && !this.GetComponent<HospitalizationComponent>().IsHospitalized())
			{
				// Hospitalized patients never walk off to deliver a lab sample.
				TryToDeliverSample();
			}
			else if(procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count > 0)
			{
				// This branch is reached when there is no doctor, or when the attempt above
				// failed, so starting the treatment is tried again.
				TryToStartScheduledTreatment(EquipmentListRules.ONLY_FREE, 0);
			}
			else if (this.GetControlMode() == PatientControlMode.AI)
			{
				// Example: a diagnosed AI patient with no planned examinations and no planned
				// treatments who was correctly treated is counted once, insurance objectives are
				// updated, and the patient leaves.
				if (this.m_state.m_medicalCondition.m_diagnosedMedicalCondition != (GameDBMedicalCondition)null && procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.Count == 0)
				{
					if (procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count == 0)
					{
						if (this.HasBeenCorrectlyTreated())
						{
							// m_treatedCounted keeps the statistic from being counted twice. A
							// duplicate only logs a warning, and the patient still leaves.
							if (!this.m_state.m_treatedCounted)
							{
								this.CountTreatedPatient();
							}
							else
							{
								m_entity.LogWarning("Treated patient already counted in statistics!");
							}
							
							InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);
							Leave(true, false, false);
						}
						else
						{
							TryToScheduleTreatments(false);
						}
					}
					else
					{
						TryToStartScheduledTreatment(EquipmentListRules.ONLY_FREE, 0);
					}
				}
				else
				{
					// When CheckHospitalization handles the patient, no examination is scheduled.
					if (CheckHospitalization())
					{
						return;
					}

					TryToScheduleExamination(true);
				}
			}
			else if (!this.m_state.m_waitingForPlayer)
			{
				// This is the first pass while waiting for the player. The notification names the
				// last procedure and depends on whether a diagnosis exists. Setting
				// m_waitingForPlayer makes later passes take the next branch, so the message is
				// sent only once.
				if (procedureComponent.m_state.m_lastProcedureID != null)
				{
					if (this.m_state.m_medicalCondition.m_diagnosedMedicalCondition == (GameDBMedicalCondition)null)
					{
						NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_WAITING_FOR_PLAYER_DIAGNOSIS", StringTable.GetInstance().GetLocalizedText(procedureComponent.m_state.m_lastProcedureID, new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					}
					else
					{
						NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_WAITING_FOR_PLAYER_TREATMENT", StringTable.GetInstance().GetLocalizedText(procedureComponent.m_state.m_lastProcedureID, new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					}
				}

				this.m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_WAITING", -1f);
				this.m_state.m_waitingForPlayer = true;
			}
			else if (this.m_state.m_waitingForPlayer)
			{
				// Player decisions are read from flags: sent home leaves with the current treated
				// result, a triggered death dies, and otherwise hospitalization is checked.
				if (m_state.m_sentHome)
				{
					Leave(HasBeenTreated(), false, false);
				}
				else if (m_state.m_deathTriggered)
				{
					Die();
				}
				else
				{
					CheckHospitalization();
				}
			}
		}

		/// <summary>
		/// Plans the next examination for the patient's condition. Examinations of priority 30 or
		/// less may be replaced by observation. An examination that needs doctor qualifications but
		/// no stat lab is checked with the doctor in its examination room, counting any equipment.
		/// Other examinations are checked in their detached department or the patient's own, then
		/// in the fallback lab department, with equipment ignored. If no examination is available,
		/// ambiguity handling may move or block the patient.
		/// </summary>
		public bool TryToScheduleExamination(bool automaticallyChangeDepartment = true)
		{
			global::GLib.Entity doctorEntity = this.m_state.m_doctor.GetEntity();
			ProcedureComponent procedureComponent = this.GetComponent<ProcedureComponent>();
			GameDBExamination examination = procedureComponent.SelectExaminationForMedicalCondition(this.m_state.m_medicalCondition, this.m_state.m_department.GetEntity(), null, false);
			
			if (examination != null)
			{
				// Returning true here means observation handled the patient instead of the
				// examination.
				if (examination.Procedure.Priority <= 30 && ObservationCheck(false))
				{
					return true;
				}

				if (examination.Procedure.RequiredDoctorQualifications != null && examination.Procedure.RequiredStatLabQualificationRef == null)
				{
					Room room = GetExaminationRoom(examination);
					ProcedureSceneAvailability procedureAvailabilty = procedureComponent.GetProcedureAvailabilty(examination.Procedure, this.m_entity, doctorEntity, (global::GLib.Entity)null, null, AccessRights.PATIENT_PROCEDURE, room, EquipmentListRules.ANY);
					if (ProcedureScene.IsProcedureAvailable(procedureAvailabilty))
					{
						procedureComponent.PlanExamination(examination);
						return true;
					}

					// A failed check sends a non-hospitalized patient back to the doctor. A
					// hospitalized one stays where they are.
					this.m_entity.LogWarning($"Available examination can't be performed in patient's room - {procedureAvailabilty} {examination.DatabaseID}");
					if (!this.GetComponent<HospitalizationComponent>().IsHospitalized())
					{
						SwitchState(PatientState.GoingToDoctor);
					}

					return false;
				}

				Department department = examination.Procedure.DetachedDepartmentRef == null ? this.m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity() : MapScriptInterface.Instance.GetDepartmentOfType(examination.Procedure.DetachedDepartmentRef.Entry);
				ProcedureSceneAvailability procedureAvailabilty2 = procedureComponent.GetProcedureAvailabilty(examination.Procedure, this.m_entity, department, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.IGNORE);
				// The fallback lab department is tried only after the first department fails.
				if (!ProcedureScene.IsProcedureAvailable(procedureAvailabilty2) && examination.Procedure.FallbackLabDepartmentRef != null)
				{
					GameDBDepartment fallbackDepartmentType = examination.Procedure.FallbackLabDepartmentRef.Entry;
					Department department2 = MapScriptInterface.Instance.GetDepartmentOfType(fallbackDepartmentType);
					procedureAvailabilty2 = procedureComponent.GetProcedureAvailabilty(examination.Procedure, this.m_entity, department2, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.IGNORE);
				}

				if (ProcedureScene.IsProcedureAvailable(procedureAvailabilty2))
				{
					procedureComponent.PlanExamination(examination);
					return true;
				}

				if (!this.GetComponent<HospitalizationComponent>().IsHospitalized())
				{
					SwitchState(PatientState.GoingToDoctor);
				}

				return false;
			}
			// Ambiguity handling needs three things: no pending lab procedures, no diagnosis yet,
			// and permission to change department.
			if (procedureComponent.m_state.m_procedureQueue.m_labProcedures.Count == 0 && this.m_state.m_medicalCondition.m_diagnosedMedicalCondition == (GameDBMedicalCondition)null &&
			    automaticallyChangeDepartment)
			{
				if (ObservationCheck(false))
				{
					return true;
				}

				// Only the first possible diagnosis decides the target department, and only when
				// it differs from the current one.
				if (m_state.m_medicalCondition.m_possibleDiagnoses.Count > 0 && m_state.m_medicalCondition.m_possibleDiagnoses[0].m_diagnosis.Entry.DepartmentRef.Entry != m_state.m_department.GetEntity().GetDepartmentType())
				{
					Department bestDepartment = MapScriptInterface.Instance.GetLeastBusyDepartmentOfType(this.m_state.m_medicalCondition.m_possibleDiagnoses[0].m_diagnosis.Entry.DepartmentRef.Entry);
					// The least busy department of that type is used, provided it exists and is
					// not the patient's current department.
					if (bestDepartment != null && bestDepartment != this.m_state.m_department.GetEntity())
					{
						this.m_entity.Log("Department changed to " + bestDepartment.GetDepartmentType().DatabaseID);
						ChangeDepartment(bestDepartment, false, false, HospitalizationLevel.NONE);
						if (this.GetComponent<HospitalizationComponent>().IsHospitalized())
						{
							// A hospitalized patient's hospitalization is updated after the move.
							this.GetComponent<HospitalizationComponent>().HospitalizationChange();
						}

						return true;
					}
				}

				// No department change was possible, so the case is marked ambiguous and the
				// doctor keeps the patient. Only non-hospitalized patients get the notification
				// and the blocked state.
				this.GetComponent<SpeechComponent>().SetBubble("BUBBLE_UNHAPPY", 5f);
				doctorEntity.GetComponent<BehaviorDoctor>().CurrentPatient = this.m_entity;
				this.m_state.m_medicalCondition.m_ambiguous = true;
				if (!this.GetComponent<HospitalizationComponent>().IsHospitalized())
				{
					NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_AMBIGUOUS_DIAGNOSIS", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					SwitchState(PatientState.BlockedByAmbiguousResults);
				}
			}

			// False is returned both when nothing was done and when the case was marked ambiguous.
			return false;
		}
	}
}
