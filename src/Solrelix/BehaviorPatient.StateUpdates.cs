/*
 * Per-frame update handlers for the patient state machine, each run while the patient is in one
 * PatientState and ending, when its condition is met, in a SwitchState call or in a helper such as
 * GoToWaitingRoom, Leave or Die. They share the patient's m_state: the waiting room, chair and
 * reserved standing tile, the assigned doctor, nurse or lab specialist, and the m_timeInState and
 * waiting timers. Most handlers do nothing until the WalkComponent or ProcedureComponent reports
 * it is no longer busy. A triggered death and pending hospitalization are checked ahead of most
 * other transitions. Handlers that send a waiting patient off to fulfil needs dequeue it from the
 * waiting room first, and FulfillingNeeds re-enqueues it when done.
 */
using GLib;

namespace Solrelix
{
    public partial class BehaviorPatient : Behavior
    {
        /// <summary>
        /// Acts only once the walk has finished. On arrival it re-enqueues the patient and then
        /// picks the wait posture: seated in the waiting room gives WaitingSitting, standing on the
        /// reserved tile gives WaitingStandingIdle, and anything else retries via Idle.
        /// </summary>
        private void UpdateStateGoingToWaitingRoom()
        {
            // A waiting room that is gone, no longer resolves, or is inaccessible (doors covered) is
            // dropped. The patient goes back to Idle so a new room can be picked.
            if (m_state.m_waitingRoom == null || !m_state.m_waitingRoom.CheckEntity() || m_state.m_waitingRoom.GetEntity().m_roomPersistentData.m_valid
                .HasFlag(RoomValidity.INACCESSIBLE))
            {
                m_state.m_waitingRoom = null;
                SwitchState(PatientState.Idle);
            }
            else if (!GetComponent<WalkComponent>().IsBusy())
            {
                // Death is handled before the patient is enqueued, so a dying patient is not added
                // back to the room's queue.
                if (m_state.m_deathTriggered)
                {
                    Die();
                    return;
                }

                m_state.m_waitingRoom.GetEntity().EnqueueCharacter(m_entity, true);
                // Room satisfaction is re-evaluated on each arrival, using whatever room the
                // patient is standing in.
                CheckRoomSatisfactionBonuses();
                if (GetComponent<WalkComponent>().IsSitting() && IsInWaitingRoom())
                {
                    SwitchState(PatientState.WaitingSitting);
                }
                else if (m_state.m_reservedWaitingRoomTile == GetComponent<WalkComponent>().GetCurrentTile())
                {
                    // The patient ended its walk on its own reserved standing tile, so it waits
                    // standing there.
                    GetComponent<AnimModelComponent>().PlayAnimation("stand_idle");
                    SwitchState(PatientState.WaitingStandingIdle);
                }
                else
                {
                    // Idle is set first, so if neither TryToSit nor TryToStand moves the patient
                    // into another state, it stays in Idle and looks for a room again.
                    GetComponent<AnimModelComponent>().PlayAnimation("stand_idle");
                    SwitchState(PatientState.Idle);

                    // Nearest free "sitting" object in the current waiting room, measured from the
                    // patient's grid position. When sitting fails, TryToStand is the fallback.
                    TileObject freeSittingTile = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null, GetComponent<GridComponent>().GetGridPosition(), m_state.m_waitingRoom.GetEntity(), "sitting", AccessRights.PATIENT);
                    if (!TryToSit(freeSittingTile))
                    {
                        TryToStand(false, false);
                    }
                }
            }
        }
        /// <summary>
        /// Nice and ugly environment modifiers are kept exclusive: the opposite one is removed
        /// before the matching one is added. A free "decoration" object in the room at the
        /// patient's walk position earns the nice modifier; no such object earns the ugly one.
        /// </summary>
        private void CheckRoomSatisfactionBonuses()
        {
            TileObject decoration = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null, GetComponent<GridComponent>().GetGridPosition(), MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>()), "decoration", AccessRights.PATIENT_PROCEDURE);
            if (decoration != null)
            {
                if (GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_UGLY_ENVIRONMENT"))
                {
                    GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_UGLY_ENVIRONMENT");
                }
                GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_NICE_ENVIRONMENT");
            }
            else
            {
                if (GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_NICE_ENVIRONMENT"))
                {
                    GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_NICE_ENVIRONMENT");
                }
                GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_UGLY_ENVIRONMENT");
            }
        }

        /// <summary>
        /// The patient stays in BeingCalled until its current procedure finishes, and only then
        /// walks to the office.
        /// </summary>
        private void UpdateStateBeingCalled()
        {
            if (!GetComponent<ProcedureComponent>().IsBusy())
            {
                GoToOffice();
            }
        }

        /// <summary>
        /// Without a waiting room the patient is not in a queue to leave, so it falls back to Idle.
        /// Otherwise it leaves the queue, drops its chair and walks to the staff member who called
        /// it. A lab specialist takes precedence over the doctor.
        /// </summary>
        private void GoToOffice()
        {
            if (m_state.m_waitingRoom != null)
            {
                // leave the waiting room
                m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
                m_state.m_waitingRoom = null;
                m_state.m_chair = null;
                Entity officeCharacter = null;
                if (m_state.m_labSpecialist != null)
                {
                    officeCharacter = m_state.m_labSpecialist.GetEntity();
                }
				else
				{
					// In this branch m_doctor is dereferenced without a null check, so a doctor
					// must be assigned whenever no lab specialist is set.
					officeCharacter = m_state.m_doctor.GetEntity();
                }

                // The chair is looked up in the staff member's home room, nearest to that person's
                // current tile, so the patient sits close to whoever will serve it.
                EntityIDPointer<Room> homeRoom = officeCharacter.GetComponent<EmployeeComponent>().m_state.m_homeRoom;
                Vector2i doctorPosition = officeCharacter.GetComponent<WalkComponent>().GetCurrentTile();
                TileObject freeSittingTile = null;
                if (homeRoom != null)
                {
                    freeSittingTile = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null, doctorPosition, homeRoom.GetEntity(), "sitting", AccessRights.PATIENT);
                }

                // The state is switched before the walk is issued, so UpdateStateGoingToDoctor
                // tracks this walk from its first frame.
                SwitchState(PatientState.GoingToDoctor);
                if (freeSittingTile != null)
                {
                    GetComponent<WalkComponent>().GoSit(freeSittingTile);
                }
                else
                {
                    // No free chair, or no home room: the patient walks to the staff member's
                    // interaction position on that person's floor.
                    GetComponent<WalkComponent>().SetDestination(officeCharacter.GetComponent<Behavior>().GetInteractionPosition(), officeCharacter.GetComponent<WalkComponent>().GetFloorIndex());
                }
            }
            else
            {
                SwitchState(PatientState.Idle);
            }
        }

        /// <summary>
        /// Arrival normally means the walk has finished. The radiology case below can also count a
        /// patient as arrived while it is still walking.
        /// </summary>
        private void UpdateStateGoingToDoctor(float deltaTime)
        {
            // Is walking OR just came to the laboratory as StatPatient
            bool arrivedAtLab = !GetComponent<WalkComponent>().IsBusy();
			// if going to a special lab, but for some reason no longer in the lab, return to waiting room
			if (m_state.m_labSpecialist != null &&
				        m_state.m_labSpecialist.GetEntity().GetComponent<EmployeeComponent>().m_state.m_department.GetEntity().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY") )
            {
                // For a radiology lab specialist, being inside the specialist's home room counts
                // as arrival even in mid-walk.
                if (GetComponent<WalkComponent>().m_state.m_walkState == WalkState.Walking &&
                    MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>()) == m_state.m_labSpecialist.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom)
                {
                    arrivedAtLab = true;
                }
            }
            // Avoid patient getting stuck in a state while
            // their doctor is busy until the next day.
            else if (m_state.m_doctor != null && 
                m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient != m_entity && 
                m_state.m_waitingForPlayer && m_state.m_doctorAssignedByPlayer) {
                // A player-controlled patient whose doctor is serving someone else is logged and
                // sent back to the waiting room, rather than waiting on that doctor.
                m_entity.LogError("NOT MY DOCTOR FOR CONTROLLED PATIENT? " + m_state.m_doctor.GetEntity().Name + (" " + m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_doctorState));
                GoToWaitingRoom();
                return;
            }

            if (arrivedAtLab)
            {
                // All of the following runs only after arrival.
                CheckRoomSatisfactionBonuses();

                // Player-control waiting time accumulates only while the patient is at the office
                // and waiting for a player decision.
                if (m_state.m_waitingForPlayer && GetControlMode() == PatientControlMode.PlayerControl)
                {
                    m_state.m_playerControlwaitingTime += deltaTime;
                    CheckPlayerControlTimes(m_state.m_playerControlwaitingTime);
                }

                if (m_state.m_deathTriggered)
                {
                    Die();
                    return;
                }

                // Hospitalization takes priority; when CheckHospitalization returns true, this
                // frame stops here.
                if (CheckHospitalization())
                {
                    return;
                }
                else if (m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(1) &&
                         GetControlMode() == PatientControlMode.AI)
                {
                    // The one-hour limit is in in-game time, converted to real seconds so it can
                    // be compared with m_timeInState. It applies only to AI-controlled patients.
                    m_entity.LogWarning("Waited at the office for an hour, going back to waiting room.");

                    // Staff links are cleared only while they still point at this patient, so a
                    // claim made by another patient is left intact.
                    if (m_state.m_doctor != null && m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient == m_entity)
                    {
                        m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
                    }

                    if (m_state.m_labSpecialist != null && m_state.m_labSpecialist.GetEntity().GetComponent<BehaviorLabSpecialist>().CurrentPatient == m_entity)
                    {
                        m_state.m_labSpecialist.GetEntity().GetComponent<BehaviorLabSpecialist>().CurrentPatient = null;
                    }
                    // When the diagnosis differs from the true condition and IsClear() holds, the
                    // diagnosis is wiped and the patient stays in this state. Otherwise the
                    // patient goes back to the waiting room.
                    if (m_state.m_medicalCondition.m_diagnosedMedicalCondition != m_state.m_medicalCondition.m_gameDBMedicalCondition && m_state.m_medicalCondition.IsClear())
                    {
                        // doctor couldn't diagnose the patient
                        m_state.m_medicalCondition.m_diagnosedMedicalCondition = null;
                        // Resetting the state timer gives another full in-game hour before this
                        // timeout branch can fire again.
                        m_state.m_timeInState = 0;
                    }
                    else
                    {
                        GoToWaitingRoom();
                    }
                }
                else if (m_state.m_labSpecialist != null && !m_state.m_sentHome && !m_state.m_deathTriggered)
                {
                    // Lab specialist patients go straight to the next procedure, without the
                    // doctor and nurse validation below.
                    SelectNextProcedure();
                }
                else if (m_state.m_doctor != null && !m_state.m_sentHome && !m_state.m_deathTriggered)
                {
                    // Doctor patients update their waiting-time modifiers and validate their staff
                    // before choosing a procedure.
                    UpdateWaitingTimeModifiers();

                    // Either check can clear the staff reference. A false result sends the patient
                    // back to the waiting room to find someone new.
                    if (!CheckDoctorValid() || !CheckNurseValid())
                    {
                        GoToWaitingRoom();
                        return;
                    }

                    if (m_state.m_doctor.GetEntity() != null)
                    {
                        BehaviorDoctor doctorBehavior = m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>();
                        if (!GetComponent<WalkComponent>().IsSitting())
                        {
                            // A standing patient is turned toward the doctor's interaction
                            // orientation; a seated patient keeps the chair's facing.
                            GetComponent<AnimModelComponent>().SetDirection(doctorBehavior.GetInteractionOrientation(m_entity));
                        }
                        SelectNextProcedure();
                    }
                    else
                    {
                        SwitchState(PatientState.Idle);
                    }
                }
                else
                {
                    // No staff member to serve the patient, or it was sent home: it returns to
                    // Idle.
                    SwitchState(PatientState.Idle);
                }
            }
        }

        // Validate doctor: can't recall for the first time a case when
        // doctor being fired or their office being destroyed, but it might
        // be a good idea to keep this measure to prevent bugs.
        private bool CheckDoctorValid(bool leavingHospitalizationPatient = false)
        {
			// no doctor - ok (lab specialist patients or waiting to be hospitalized)
			if ( m_state.m_doctor == null)
			{
				// No doctor is a valid case, so nothing is cleared.
				return true;
            }
			// doctor not valid -> reset doctor
			if ( m_state.m_doctor.GetEntity() == null)
			{
				// The doctor entity no longer resolves. The reservation and the player-assignment
				// flag are cleared, and false tells the caller to reroute the patient.
				m_entity.LogWarning("Cleared deleted doctor reserved by a patient");
				SetDoctor(null);
				m_state.m_doctorAssignedByPlayer = false;
				return false;
			}
			// An on-call room doctor is dropped for a clinic patient (not hospitalized and not
			// leaving hospitalization). This returns true, so the caller carries on with m_doctor
			// now null.
			if (!leavingHospitalizationPatient && !GetComponent<HospitalizationComponent>().IsHospitalized() && m_state.m_doctor != null &&
				m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().GetHomeRoomType() == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"))
			{
				SetDoctor(null);
				m_state.m_doctorAssignedByPlayer = false;
				m_entity.Log("Cleared on-call room doctor reserved by a clinic patient (finished observation / player changed workspace?)");
				return true;
			}

			// A fired doctor has its CurrentPatient released before the patient forgets it, so the
			// doctor is not left pointing at this patient.
			if ( m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().IsFired() )
			{
				m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
				SetDoctor(null);
				m_state.m_doctorAssignedByPlayer = false;
				return false;
			}

			// The doctor's home room is gone or has any validity other than OK, which is stricter
			// than the INACCESSIBLE-only test used for waiting rooms above.
			if (m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity() == null ||
			    m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_valid != RoomValidity.OK)
			{
				m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
				SetDoctor(null);
				m_state.m_doctorAssignedByPlayer = false;
				return false;
			}
			return true; 
		}

        // Validate nurse: same as with doctor, all patients go to assistant room,
        // so there is no reason for a nurse to be null.
        private bool CheckNurseValid()
        {
			// No nurse counts as valid.
			if ( m_state.m_nurse == null )
			{
				return true;
			}
			if ( m_state.m_nurse.GetEntity() == null )
			{
				// The nurse entity no longer resolves, so the reference is dropped and false is
				// returned.
				m_entity.LogWarning("Cleared deleted nurse reserved by a patient");
				m_state.m_nurse = null;
				return false;
			}
			if ( m_state.m_nurse.GetEntity().GetComponent<EmployeeComponent>().IsFired() )
			{
				// Only the nurse's CurrentPatient link is cleared. m_nurse keeps its reference,
				// and the false result sends the caller back to the waiting room.
				m_state.m_nurse.GetEntity().GetComponent<BehaviorNurse>().CurrentPatient = null;
				return false;
			}
			return true;
        }

        /// <summary>
        /// Runs while the patient walks to a chosen chair. Hospitalization comes first, then a
        /// periodic needs check, then the outcome of the walk.
        /// </summary>
        private void UpdateStateGoingToChair()
        {
            if (CheckHospitalization())
            {
                return;
            }

            // m_timeInState is reset on each check, so the needs and death test runs about once
            // every 5 seconds rather than every frame.
            if (m_state.m_timeInState > 5)
            {
                m_state.m_timeInState = 0;
                if (m_state.m_deathTriggered)
                {
                    Die();
                    return;
                }

                // Needs interrupt only while the patient is still walking. The patient leaves the
                // queue and drops its chair so FulfillingNeeds starts clean.
                if (GetComponent<WalkComponent>().IsWalking() && CheckNeeds(AccessRights.PATIENT))
                {
                    if (m_state.m_waitingRoom != null)
                    {
                        m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
                        m_state.m_chair = null;
                    }
                    SwitchState(PatientState.FulfillingNeeds);
                    return;
                }
            }

            // The walk ended with a path, so the patient reached the chair. A null chair at this
            // point is logged and handled as Idle.
            if (!GetComponent<WalkComponent>().IsBusy() && GetComponent<WalkComponent>().m_state.m_walkState != WalkState.NoPath)
            {
                if (m_state.m_chair == null)
                {
                    m_entity.LogWarning("No chair when finished walking to it!");
                    SwitchState(PatientState.Idle);
                    return;
                }
                SwitchState(PatientState.WaitingSitting);
            }
            else if (!GetComponent<WalkComponent>().IsBusy() && GetComponent<WalkComponent>().m_state.m_walkState == WalkState.NoPath)
            {
                // No path to the chair. The flag records the failed attempt, and Idle lets the
                // patient choose again.
                m_state.m_triedToSitAndFailed = true;
                SwitchState(PatientState.Idle);
            }
        }

        private void UpdateStateWaitingSitting(float deltaTime)
        {
            // m_waitingTime sums all waiting, while m_continuousWaitingTime drives the
            // leave-after-long-wait rule below.
            m_state.m_waitingTime += deltaTime;
            // The warning threshold is one in-game hour before the maximum wait. For example, a
            // 4-hour maximum warns at 3 in-game hours, converted to real seconds.
            float showNotificationTimeSeconds = DayTime.Instance.IngameTimeHoursToRealTimeSeconds(Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_PATIENT_MAX_WAIT_TIME_HOURS").Value - 1f);
            // This fires on the single frame where the timer crosses the threshold. With a 300 s
            // threshold, 299.9 + 0.2 fires, and the next frame starts at 300.1, which fails the
            // first test. That is why the increment comes after the check.
            if (m_state.m_continuousWaitingTime < showNotificationTimeSeconds && 
                m_state.m_continuousWaitingTime + deltaTime >= showNotificationTimeSeconds)
            {
                // long wait notification
                NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_PATIENT_LONG_WAIT");
            }
            m_state.m_continuousWaitingTime += deltaTime;

            // A seated waiting patient should not be its doctor's current patient, so the link is
            // logged and released to free the doctor.
            if (m_state.m_doctor != null &&
                m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient == m_entity)
            {
                m_entity.LogError("Released doctor of a patient that's waiting sitting");
                m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
            }



            if (m_state.m_deathTriggered)
            {
                Die();
                return;
            }

            // Bug fix: This patient waited so long that his needs failed after a while so he left
            // the room and got back in.  But at that time the collapse symptom and procedure were
            // already destroyed by the removal and the normal behavior state, which is used here, 
            // was checking for collapses that got prematurely removed.  The obvious solution is
            // to save the data separately in a new behavior state and use that from hereon out.
            if (m_state.m_collapseProcedure != null && CanCollapse() && TryToCollapse())
            {
                return;
            }

            // if we already have a collapse symptom
            // and the patient has a doctor then go get diagnosed and setup our collapse procedure
            if (m_state.m_collapseSymptom != null && CanCollapse() && SetupCollapseProcedure(true))
            {
                // After the collapse procedure has been set up successfully, the patient tries to
                // collapse right away.
                TryToCollapse();
                return;
            }

            // Leaving conditions are checked in priority order: hospitalization, then sent home or
            // closed (hours, missing department or closed department), then the maximum wait, then
            // the total visit length.
            if (CheckHospitalization())
            {
                return;
            }
            else if (m_state.m_sentHome ||
				     !DayTime.Instance.IsOpenForPatients() || 
				              GetDepartment() == null || 
				              GetDepartment().IsClosed())
            {
                // A missing department is treated the same as a closed one.
                LeaveAfterClosingHours();
            }
            else if (m_state.m_continuousWaitingTime >
                        DayTime.Instance.IngameTimeHoursToRealTimeSeconds(Database.Instance.GetEntry<GameDBTweakableFloat>(
                            "TWEAKABLE_PATIENT_MAX_WAIT_TIME_HOURS").Value))
            {
                // leaving after a too long wait, notification
                NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_PATIENT_LEFT_AFTER_LONG_WAIT");
                // Because the warning threshold is one hour lower, the long-wait notification
                // comes before this one.
                LeaveAfterClosingHours();
            }
            else if (m_state.m_fVisitDuration >
                        DayTime.Instance.IngameTimeHoursToRealTimeSeconds(Database.Instance.GetEntry<GameDBTweakableFloat>(
                            "TWEAKABLE_PATIENT_LEAVE_TIME_HOURS").Value))
            {
                // leaving after a too long visit overall, notification 
                NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_PATIENT_LEFT_AFTER_LONG_VISIT");
                // m_fVisitDuration covers the whole visit, not just the current wait, so a patient
                // can leave here even with a short continuous wait.
                LeaveAfterClosingHours();
            }
            else if (!m_state.m_finishedAtReception)
            {
                // Until reception is finished, the patient only retries reception and runs the
                // 5-second needs check.
                CheckReception();
                if (m_state.m_timeInState > 5)
                {
                    m_state.m_timeInState = 0;
                    if (CheckNeeds(AccessRights.PATIENT))
                    {
                        if (m_state.m_waitingRoom != null)
                        {
                            m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
                        }
                        m_state.m_chair = null;
                        SwitchState(PatientState.FulfillingNeeds);
                    }
                }

            }

            else
            {

                // Reception is done but the patient is still queued in the reception room. It
                // leaves that queue and is sent on to a proper waiting room.
                if (m_state.m_waitingRoom != null && m_state.m_waitingRoom.GetEntity() != null && m_state.m_waitingRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_RECEPTION"))
                {
                    m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
                    m_state.m_waitingRoom = null;
                    m_state.m_chair = null;
                    GoToWaitingRoom();
                    return;
                }

                // Looking for staff can change the patient's state. The check below runs the
                // remaining logic only if the patient is still waiting seated.
                FindDoctorOrLabSpecialist(false);

                if (m_state.m_patientState == PatientState.WaitingSitting)
                {
                    if (m_state.m_timeInState > 5)
                    {
                        m_state.m_timeInState = 0;
                        if (CheckNeeds(AccessRights.PATIENT))
                        {
                            if (m_state.m_waitingRoom != null)
                            {
                                m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
                            }
                            m_state.m_chair = null;
                            SwitchState(PatientState.FulfillingNeeds);
                            return;
                        }
                    }

                    // A hospitalization at the head of the treatment plan is requested while the
                    // patient waits.
                    CheckPlannedHospitalization();
                }
            }
        }

        /// <summary>
        /// The standing counterpart of the seated wait. It runs the same death, collapse and
        /// hospitalization checks, and every 5 seconds it looks for a chair as well as staff.
        /// </summary>
        private void UpdateStateWaitingStandingIdle(float deltaTime)
        {
            m_state.m_waitingTime += deltaTime;
            m_state.m_continuousWaitingTime += deltaTime;
            if (m_state.m_deathTriggered)
            {
                Die();
                return;
            }

            // Bug fix: This patient waited so long that his needs failed after a while so he left
            // the room and got back in.  But at that time the collapse symptom and procedure were
            // already destroyed by the removal and the normal behavior state, which is used here, 
            // was checking for collapses that got prematurely removed.  The obvious solution is
            // to save the data separately in a new behavior state and use that from hereon out.
            if (m_state.m_collapseProcedure != null && CanCollapse() && TryToCollapse())
            {
                return;
            }

            // if we already have a collapse symptom
            // and the patient has a doctor then go get diagnosed and setup our collapse procedure
            if (m_state.m_collapseSymptom != null && SetupCollapseProcedure(true))
            {
                return;
            }

            if (CheckHospitalization())
            {
                return;
            }

            // The modifier is added on each frame that gets this far.
            this.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_COULDNT_SIT");

            // A missing department is treated as closed, as in the sitting state.
            if (!DayTime.Instance.IsOpenForPatients() || GetDepartment() == null || GetDepartment().IsClosed())
            {
                LeaveAfterClosingHours();
            }
            else if (m_state.m_timeInState > 5)
            {
                // As in the seated state, resetting the timer turns these into checks about every
                // 5 seconds.
                m_state.m_timeInState = 0;
                if (CheckNeeds(AccessRights.PATIENT))
                {
                    // dequeue from waiting room if character bothered to fill needs
                    if (m_state.m_waitingRoom.GetEntity() != null)
                    {
                        m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
                    }
                    SwitchState(PatientState.FulfillingNeeds);
                    // The reserved standing tile is released, and ZERO_VECTOR marks it as unset;
                    // the pharmacy code tests against that same value.
                    MapScriptInterface.Instance.FreeTile(m_state.m_reservedWaitingRoomTile, GetComponent<WalkComponent>().GetFloorIndex());
                    m_state.m_reservedWaitingRoomTile = Vector2i.ZERO_VECTOR;
                }
                else if (m_state.m_waitingRoom != null && m_state.m_waitingRoom.GetEntity() != null)
                {
                    // Each periodic pass retries for a free chair in the waiting room. On success
                    // the standing tile is freed on the chair's floor.
                    TileObject freeSittingTile = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null, GetComponent<GridComponent>().GetGridPosition(), m_state.m_waitingRoom.GetEntity(), "sitting", AccessRights.PATIENT);
                    if (TryToSit(freeSittingTile))
                    {
                        MapScriptInterface.Instance.FreeTile(m_state.m_reservedWaitingRoomTile, freeSittingTile.GetFloorIndex());
                        m_state.m_reservedWaitingRoomTile = Vector2i.ZERO_VECTOR;
                    }
                    else if (!m_state.m_finishedAtReception)
                    {
                        // Reception comes before looking for staff, as in the seated wait.
                        CheckReception();
                    }
                    else
                    {
                        // As in the seated wait, planned hospitalization is checked only if
                        // looking for staff left the patient in this state.
                        FindDoctorOrLabSpecialist(false);
                        if (m_state.m_patientState == PatientState.WaitingStandingIdle)
                        {
                            CheckPlannedHospitalization();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the head of the planned treatment queue is considered, and only when its treatment
        /// type is HOSPITALIZATION.
        /// </summary>
        private void CheckPlannedHospitalization()
        {
            ProcedureComponent procComponent = GetComponent<ProcedureComponent>();
            if (procComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count > 0 &&
                        procComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry.TreatmentType ==
                        TreatmentType.HOSPITALIZATION)
            {
                // A procedure without required room tags uses its first required room type, so
                // RequiredRoomTypes must then be non-empty. With tags, the ward comes from the
                // department type via GetWardForTags.
                GameDBRoomType roomEntry =
                            procComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry.Procedure.RequiredRoomTags == null
                                ? (GameDBRoomType) procComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry.Procedure.RequiredRoomTypes[0]
                                    .Entry
                                : (m_entity.GetComponent<BehaviorPatient>().GetDepartment().GetDepartmentType().GetWardForTags(procComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry.Procedure.RequiredRoomTags));

                RequestHospitalization(procComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry, roomEntry);
            }
        }

        /// <summary>
        /// Once the needs procedure finishes, the patient rejoins the queue. It returns to
        /// WaitingSitting only if it is still on its remembered chair. The sitting and GoingToChair
        /// paths clear m_chair before FulfillingNeeds, so those patients come back through Idle.
        /// </summary>
        private void UpdateStateFulfillingNeeds()
        {
            if (!GetComponent<ProcedureComponent>().IsBusy())
            {
                if (m_state.m_waitingRoom.GetEntity() != null)
                {
                    m_state.m_waitingRoom.GetEntity().EnqueueCharacter(m_entity, true);
                }

                if (m_state.m_chair != null && GetComponent<WalkComponent>().IsSittingOn(m_state.m_chair.GetEntity()))
                {
                    SwitchState(PatientState.WaitingSitting);
                }
                else
                {
                    SwitchState(PatientState.Idle);
                }
            }
        }

        /// <summary>
        /// When the stat lab procedure ends, the stored waiting room is cleared before
        /// GoToWaitingRoom runs.
        /// </summary>
        private void UpdateStateGoingToStatLab()
        {
            if (!GetComponent<ProcedureComponent>().IsBusy())
            {
                m_state.m_waitingRoom = null;
                GoToWaitingRoom();
            }
        }

        /// <summary>
        /// When the examination ends, a lab specialist patient frees the specialist, schedules any
        /// planned examination and returns to the waiting room. A doctor patient goes back to
        /// GoingToDoctor, where SelectNextProcedure picks the next step.
        /// </summary>
        private void UpdateStateBeingExamined()
        {
            if (!GetComponent<ProcedureComponent>().IsBusy())
            {
                if (m_state.m_doctor.GetEntity() != null && ProcedureComponent.DEBUG_RESERVATION)
                {
                    m_entity.LogWarning("Finished examination " + GetComponent<ProcedureComponent>().m_state.m_lastProcedureID);
                }

                if (GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany != null)
                {
                }
                else
                {
                    m_entity.LogWarning("No insurance company (not even 'uninsured')");
                }
                if (m_state.m_labSpecialist != null)
                {
                    FreeLabSpecialist();
                    if (GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminationStates.Count > 0)
                    {
                        CheckScheduledExamination();
                    }
                    GoToWaitingRoom();
                }
                else
                {
                    SwitchState(PatientState.GoingToDoctor);
                }
            }
        }

        private void UpdateStateGoingToTreatment()
        {
            if (!GetComponent<WalkComponent>().IsBusy())
            {
                SwitchState(PatientState.BeingTreated);
            }
        }

        /// <summary>
        /// When the treatment ends, the doctor's reservation is cleared with an empty string, and
        /// then the patient either leaves or returns to the doctor or the waiting room.
        /// </summary>
        private void UpdateStateBeingTreated()
        {
            if (!GetComponent<ProcedureComponent>().IsBusy())
            {
                if (m_state.m_doctor.GetEntity() != null)
                {
                    m_state.m_doctor.GetEntity()
                        .GetComponent<EmployeeComponent>()
                        .SetReserved(string.Empty);
                }

                if (GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatmentStates.Count == 0)
                {
                    // An AI patient leaves cured only if it was not sent home, HasBeenTreated
                    // holds, and either no examinations are pending or it has no critical hidden
                    // symptom.
                    if (!m_state.m_sentHome && GetControlMode() == PatientControlMode.AI && HasBeenTreated() &&
                        (GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminationStates.Count == 0 ||
                         !m_state.m_medicalCondition.HasCriticalHiddenSymptom()))
                    {
                        if (GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatmentStates.Count == 0)
                        {
                            // m_treatedCounted keeps a patient from being counted twice in the
                            // treated statistics; a second attempt only logs a warning.
                            if (!m_state.m_treatedCounted)
                            {
                                CountTreatedPatient();
                            }
                            else
                            {
                                m_entity.LogWarning("Treated patient already counted in statistics!");
                            }

                            if (m_state.m_bookmarked)
                            {
                                NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_FAVORITE_PATIENT_TREATED");
                            }

                            // Insurance requirements and objectives are refreshed right away with
                            // IMMEDIATE, before the patient leaves.
                            InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);
                            Leave(true, false);
                        }
                    }
                    else
                    {
						// Otherwise the speech bubble is hidden and any player wait is dropped.
						// The patient returns to the doctor if it is still in the doctor's home
						// room, and to the waiting room if not.
						m_entity.GetComponent<SpeechComponent>().HideBubble();
						m_state.m_waitingForPlayer = false;
						if (m_state.m_doctor.GetEntity() == null || MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>()) !=
						    m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity())
						{
							GoToWaitingRoom();
						}
						else
						{
							SwitchState(PatientState.GoingToDoctor);
						}
                        
                    }
                }
                else if (m_state.m_doctor.GetEntity() == null || 
						 m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom == null ||
				         MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>()) !=
				         m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity())
                {
                    // Treatments remain, but the doctor is gone, has no home room, or the patient
                    // is not in that room, so it queues again in the waiting room.
                    GoToWaitingRoom();
                }
                else
                {
                    SwitchState(PatientState.GoingToDoctor);
                }
            }
        }

        // wait for pharmacist assistant to call, or patient could wander randomly too
        private void UpdateStateGoingToPharmacy()
        {
            // On arrival the patient faces the desk of a pharmacist found in the room, if that
            // pharmacist has a desk, then idles standing while it waits to be called.
            if (!GetComponent<WalkComponent>().IsBusy())
            {
                Entity pharmacist = FindPharmacistInRoom();

                if (pharmacist != null)
                {
                    TileObject tile = pharmacist.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
                    if (tile != null)
                    {
                        GetComponent<AnimModelComponent>().SetDirection(TileObject.GetAccessOrientation(GetComponent<WalkComponent>().GetCurrentTile(), tile.m_state.m_position));
                    }
                }

                GetComponent<AnimModelComponent>().PlayAnimation("stand_idle");
                SwitchState(PatientState.WaitingStandingInPharmacy);
            }
        }

        // QOL for a patient: change their position to chair
        // used only when there's no long way to the chair required, 
        // otherwise use an Idle state and call them back when ready to return
        private void UpdateStateGoingToPharmacyChair()
        {
            // Once the short walk to a pharmacy chair ends, the patient waits seated.
            if (!GetComponent<WalkComponent>().IsBusy())
            {
                SwitchState(PatientState.WaitingSittingInPharmacy);
            }
        }

        // wait until pharmacist come back to us
        private void UpdateStateWaitingInPharmacy(bool shouldCheckForChair = false)
        {
            // The pharmacy is the department of type DLC_DPT_ADMINISTRATIVE. If it is missing or
            // closed, or it is outside patient hours, the patient frees its waiting room and
            // leaves toward a random spawn position on floor 0.
            Department pharmacy = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));
            if (!DayTime.Instance.IsOpenForPatients() || pharmacy == null || pharmacy.IsClosed())
            {
                FreeWaitingRoom();
                GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomSpawnPosition(), 0);
                SwitchState(PatientState.Leaving);
                return;
            }

            // m_waitingPharmacyReported limits the long-wait warning to one per stay in this
            // state.
            if (m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_PHARMACY_WARNING_WAIT").Value) && 
                     m_state.m_waitingPharmacyReported == false)
            {
                // pharmacist notification: long wait in pharmacy
                m_state.m_waitingPharmacyReported = true;
                NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_LONG_WAIT_IN_PHARMACY");
            }

            // Past the maximum pharmacy wait, the patient gets a satisfaction penalty and leaves
            // the same way as when the pharmacy is closed.
            if (m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_PHARMACY_MAX_WAIT").Value))
            {
                // pharmacist notification: left after a too long wait in pharmacy
                NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_LEAVING_PHARMACY");
                m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("DLC_PHARMACY_LONG_WAIT");

                GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomSpawnPosition(), 0);
                FreeWaitingRoom();
                SwitchState(PatientState.Leaving);
            }
            else
            {
                Entity pharmacist = FindPharmacistInRoom();

                // With no pharmacist in the room or no waiting room, there is nobody to wait for,
                // so the patient leaves.
                if (pharmacist == null || m_state.m_waitingRoom == null)
                {
                    GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomSpawnPosition(), 0);
                    FreeWaitingRoom();
                    SwitchState(PatientState.Leaving);
                }
                else if (shouldCheckForChair)
                {
                    // With shouldCheckForChair set, the patient tries a free chair in its waiting
                    // room. On success a reserved standing tile is freed only if one is set, since
                    // ZERO_VECTOR means none.
                    TileObject freeSittingTile = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null, GetComponent<GridComponent>().GetGridPosition(), m_state.m_waitingRoom.GetEntity(), "sitting", AccessRights.PATIENT);
                    if (TryToSit(freeSittingTile, true))
                    {
                        if (m_state.m_reservedWaitingRoomTile != Vector2i.ZERO_VECTOR)
                        {
                            MapScriptInterface.Instance.FreeTile(m_state.m_reservedWaitingRoomTile, GetComponent<WalkComponent>().GetFloorIndex());
                            m_state.m_reservedWaitingRoomTile = Vector2i.ZERO_VECTOR;
                        }

                        // The chosen chair is expected to be in a room whose type has the
                        // "pharmacy" tag; any other room is logged as an error.
                        if (!MapScriptInterface.Instance.GetRoomAt(freeSittingTile).m_roomPersistentData.m_roomType.Entry.HasTag("pharmacy"))
                        {
                            m_entity.LogError("Patient chose a chair outside of pharmacy!");
                        }
                        SwitchState(PatientState.GoingToPharmacyChair);
                    } 
                    else
                    {
                        // No chair could be taken, so the patient keeps waiting standing and the
                        // pharmacist's procedure is checked instead.
                        CheckPharmacistProcedure(pharmacist);
                    }
                }
                else
                {
                    CheckPharmacistProcedure(pharmacist);
                }
            }
        }
    }
}
