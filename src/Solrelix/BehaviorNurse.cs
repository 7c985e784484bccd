/*
 * Runs one nurse's behaviour as a per-frame state machine. Update dispatches on the NurseState
 * stored in m_state, and each handler polls the walk, procedure and employee components. When the
 * work it waits for is done, the handler moves on through SwitchState, which also restarts the
 * in-state timer. Idle is the hub: it sends the nurse home at shift end, to training, to scheduled
 * medicine, food or check-up rounds, to lunch, to needs or to free time. Procedure scripts and
 * stretcher handling take control through ReceiveMessage, SetReserved and ReturnStretcher. Other
 * systems read the result through queries such as IsFree, GetSpeedModifier and
 * GetSpecificAnimation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GLib;

namespace Solrelix
{
    public class BehaviorNurse : Behavior
    {
        /// <summary>
        /// Holds all per-nurse state: the current NurseState, the seconds spent in it, the lunch
        /// and browsing flags, the stretcher references and the bookmark flag. GetPersistentData
        /// hands out this same object, so every field written in this class is part of what gets
        /// persisted.
        /// </summary>
        public BehaviorNursePrototypeData m_state;

        /// <summary>
        /// Names the two animation IDs that GetSpecificAnimation can swap for pushing or slow-walk
        /// variants.
        /// </summary>
        private static readonly string[] overridenAnimations =
        {
            "walk",
            "run"
        };

        /// <summary>
        /// Starts the nurse with default prototype data. Unlike the other constructor, it leaves
        /// the entity name untouched.
        /// </summary>
        public BehaviorNurse(Entity character)
            : base(character)
        {
            m_state = new BehaviorNursePrototypeData();
        }

        /// <summary>
        /// Wraps a state object that is passed in instead of creating one. It names the entity
        /// "Nurse " plus the full name from CharacterPersonalInfoComponent, so that component must
        /// already be attached when this constructor runs.
        /// </summary>
        public BehaviorNurse(Entity character, BehaviorNursePrototypeData state)
            : base(character)
        {
            m_state = state;

            m_entity.Name = "Nurse " + GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
        }

        /// <summary>
        /// Places a newly added nurse. The nurse joins the active department and gets a home room
        /// from the tile it is walking to, or else the closest free workspace. Failing both, it
        /// goes to the common room. Afterwards the start day, the supervisor and the walk floor are
        /// recorded.
        /// </summary>
        public override void AddToHospital()
        {
            EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
            employeeComponent.m_state.m_department = MapScriptInterface.Instance.GetActiveDepartment();
            Room room = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>().GetDestinationTile(), Hospital.Instance.m_currentFloorIndex);
            // The room at the walk destination on the current floor becomes the home room only if
            // its type carries the "nurse_workspace" tag from GetWorkspaceRoomTag. Any other room,
            // or no room at all, falls through to the workspace search.
            if (room != null && room.m_roomPersistentData.m_roomType.Entry.HasTag(GetWorkspaceRoomTag()))
            {
                employeeComponent.m_state.m_homeRoom = room;
            }
            else
            {
                // Looks for the nearest workspace with the same tag, on the current floor and in
                // the active department, matching this employee's shift.
                var workplace = MapScriptInterface.Instance.FindClosestWorkspace(GetComponent<WalkComponent>().GetDestinationTile(), Hospital.Instance.GetCurrentFloor().m_floorIndex, Hospital.Instance.m_activeDepartment.GetEntity(),
                    GetWorkspaceRoomTag(), employeeComponent.m_state.m_shift, employeeComponent);
                if (workplace != null)
                {
                    // The workplace is set with the shift taken from HiringManager, not with the
                    // employee's own m_shift that the search used.
                    employeeComponent.SetWorkplace(workplace.m_state.m_position, Hospital.Instance.GetCurrentFloor().m_floorIndex, HiringManager.Instance.m_shift);
                }
                else
                {
                    // Without a workspace the nurse is sent to the common room. If that still
                    // leaves no home room, the nurse is put in Idle, whose final branch keeps
                    // trying to find a common room.
                    employeeComponent.GoToCommonRoom();
                    if (employeeComponent.m_state.m_homeRoom == null)
                        SwitchState(NurseState.Idle);
                }
            }
            employeeComponent.m_state.m_startDay = DayTime.Instance.GetDay();
            // When the department has a chief doctor, that doctor becomes the supervisor.
            // CheckBossModifiers runs only after the supervisor is set, so it sees the new boss.
            if (employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_chiefDoctor != null)
            {
                employeeComponent.m_state.m_supervisor = employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_chiefDoctor;
                employeeComponent.CheckBossModifiers();
            }
            // Puts the walk component on the current floor, matching the floor index used for the
            // room lookups above.
            GetComponent<WalkComponent>().Floor = Hospital.Instance.GetCurrentFloor();
        }

        public override object GetPersistentData()
        {
            return m_state;
        }

        /// <summary>
        /// Every proper state change goes through here, because the handlers measure their waits
        /// from m_timeInState: FinishedProcedure waits for more than 1 s, AtHome 20 s, Idle 5 s.
        /// ReceiveMessage and SetReserved assign m_nurseState directly instead, so those changes
        /// keep the old timer and are not logged.
        /// </summary>
        public void SwitchState(NurseState state)
        {
            m_state.m_nurseState = state;
            m_state.m_timeInState = 0;
            if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
            {
                m_entity.Log("Character " + m_entity.Name + " switched to " + m_state.m_nurseState);
            }
        }

        /// <summary>
        /// The timer is advanced before dispatch, so a handler already sees the time of the current
        /// frame.
        /// </summary>
        public override void Update(float deltaTime)
        {
            m_state.m_timeInState += deltaTime;
            // Every state except AtHome flags the hospital as having an active character this
            // frame. A state with no case here, such as FiredAtHome, does nothing but still sets
            // the flag.
            var updateDischarged = true;

            switch (m_state.m_nurseState)
            {
                case NurseState.Idle:
                    UpdateStateIdle(deltaTime);
                    break;
                case NurseState.GoingToWorkplace:
                    UpdateStateGoingToWorkplace();
                    break;
                case NurseState.FulfillingNeeds:
                    UpdateStateFulfillingNeeds();
                    break;
                case NurseState.FillingFreeTime:
                    UpdateStateFillingFreeTime(deltaTime);
                    break;
                case NurseState.DeliveringFood:
                    UpdateStateDeliveringFood();
                    break;
                case NurseState.PatientCheckUp:
                    UpdateStatePatientCheckUp();
                    break;
                case NurseState.DeliveringMedicine:
                    UpdateStateDeliveringMedicine();
                    break;
                // In these states the procedure script or the stretcher code moves and animates
                // the nurse. The behaviour only waits for the message that ends the override.
                case NurseState.OverridenByProcedureScript:
                case NurseState.OverridenGoingToStretcher:
                case NurseState.OverridenMovingStretcher:
                    break;
                // While reserved, the only work is checking that the reserving patient is still
                // valid.
                case NurseState.OverridenReservedForProcedure:
                    CheckPatientReservation();
                    break;
                case NurseState.OverridenReturningStretcher:
                    UpdateOverridenReturningStretcher();
                    break;
                case NurseState.GoingHome:
                    UpdateStateGoingHome();
                    break;
                case NurseState.AtHome:
                    UpdateStateAtHome();
                    updateDischarged = false;
                    break;
                case NurseState.Commuting:
                    UpdateStateCommuting();
                    break;
                case NurseState.FinishedProcedure:
                    UpdateFinishedProcedure();
                    break;
                case NurseState.FinishedProcedureWaitWithPatient:
                    UpdateStateFinishedProcedureWaitWithPatient();
                    break;
                case NurseState.Training:
                    UpdateTraining();
                    break;
            }
            if (updateDischarged)
                Hospital.Instance.m_currentHospitalStatus.m_hadAnyActiveCharactersThisFrame = true;
        }

        /// <summary>
        /// Drops a stale reservation back to Idle in three checks, taken in order. First, after
        /// 1000 s, if the stored patient reference no longer resolves to an entity. Second, after
        /// 150 s, if there is no reservation at all. Third, if the patient exists but is Leaving or
        /// Left. SetReserved does not reset m_timeInState, so both thresholds count from the last
        /// SwitchState, not from the moment of reservation.
        /// </summary>
        void CheckPatientReservation()
        {
            if (m_state.m_timeInState > 1000 && GetComponent<EmployeeComponent>().m_state.m_reservedByPatient != null && GetComponent<EmployeeComponent>().m_state.m_reservedByPatient.GetEntity() == null)
            {
                m_entity.LogError("Nurse reserved by a deleted patient for " + m_state.m_timeInState);
                SwitchState(NurseState.Idle);
            }
            else if (m_state.m_timeInState > 150 && GetComponent<EmployeeComponent>().m_state.m_reservedByPatient == null)
            {
                m_entity.LogError("Nurse reserved by no patient for " + m_state.m_timeInState);
                SwitchState(NurseState.Idle);
            }
            else if (GetComponent<EmployeeComponent>().m_state.m_reservedByPatient.GetEntity() != null)
            {
                var patient = GetComponent<EmployeeComponent>().m_state.m_reservedByPatient.GetEntity();
                var behavior = patient.GetComponent<BehaviorPatient>();
                if (behavior.m_state.m_patientState == PatientState.Left || behavior.m_state.m_patientState == PatientState.Leaving)
                {
                    SwitchState(NurseState.Idle);
                    m_entity.LogError("Nurse reserved by a patient who left");
                }
            }
        }

        /// <summary>
        /// With a work chair, the nurse is at the workplace only while sitting on that chair.
        /// Without one, it must stand exactly on m_workPlacePosition. A position one tile off
        /// counts as not there.
        /// </summary>
        public bool IsAtWorkplace(EmployeeComponent employeeComponent)
        {
            if (employeeComponent.GetWorkChair() != null)
            {
                return GetComponent<WalkComponent>().IsSittingOn(employeeComponent.GetWorkChair());
            }

            if (employeeComponent.m_state.m_workPlacePosition == GetComponent<WalkComponent>().GetCurrentTile())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when the room under the nurse is the home room and that room is a nurses'
        /// station. This is how the medicine, food and check-up rounds in Idle are limited to
        /// station nurses who are at their post. The home room is read without a null check; the
        /// only caller is the Idle branch that has already confirmed it exists.
        /// </summary>
        private bool IsInHomeRoom()
        {
            var currentRoom = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>());
            var homeRoom = GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
            var nursesStationType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION");
            if (currentRoom == homeRoom && homeRoom.m_roomPersistentData.m_roomType == nursesStationType)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decides whether a closed department may release the nurse; an open department always
        /// returns false. A nurse based in a nurses' station waits until the ward is empty. A nurse
        /// based anywhere else only waits for the current patient to be cleared.
        /// </summary>
        private bool CanLeaveClosedDepartment()
        {
            if (!GetDepartment().IsClosed())
                return false;
            var nursesStationType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION");
            if (GetComponent<EmployeeComponent>().m_state.m_homeRoom != null && GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == nursesStationType)
            {
                // The pathology rule applies whenever the tweakable entry exists in the database;
                // the entry's value is never read.
                var pathologyDLC = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
                if (pathologyDLC)
                {
                    var pathologyDepartment = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY")) as Department;
                    // In the pathology department, a station nurse stays until no dead patients
                    // remain active. In every other department, the nurse stays until no patients
                    // remain hospitalized.
                    if (pathologyDepartment != null && GetDepartment() == pathologyDepartment)
                        return GetDepartment().GetActiveDeadPatientCount() == 0;
                }
                return GetDepartment().GetHospitalizedPatientCount() == 0;
            }

            return m_state.m_currentPatient == null;
        }

        /// <summary>
        /// The main decision step. It checks, in order: reasons to go home, training, the home-room
        /// work loop, a workplace that has no home room yet, and finally the search for a common
        /// room. A branch that starts something returns right after switching state.
        /// </summary>
        private void UpdateStateIdle(float deltaTime)
        {
            // With zero or negative deltaTime (a paused frame, for example), nothing is evaluated,
            // so no timers or decisions advance.
            if (deltaTime <= 0)
            {
                return;
            }

            EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();

            // Counts time spent with the common room as home room. Once that has lasted long
            // enough, the flag checked just below sends the nurse home.
            CheckNoWorkplaceTimer(deltaTime);

            // The nurse leaves when the current shift is not theirs, when they are fired, when the
            // closed-department rule allows it, or when they have had no workspace for too long.
            if (DayTime.Instance.GetShift() != employeeComponent.m_state.m_shift || employeeComponent.IsFired() ||
                CanLeaveClosedDepartment() || employeeComponent.m_state.m_noWorkSpaceForLongTime)
            {
                // Walks to a random spawn position on floor 0. The desk light goes off and the
                // desk frame is reset to 0, hadLunch is cleared so the next shift can lunch again,
                // and the no-workspace flags are cleared so their timer starts over. Only fired
                // nurses also give up their workspace here.
                GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomSpawnPosition(), 0, MovementType.WALKING);
                SwitchState(NurseState.GoingHome);

                var workdesk = GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
                if (workdesk != null)
                {
                    workdesk.SetLightEnabled(false);
                    workdesk.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                }

                m_state.m_hadLunch = false;
                if (employeeComponent.IsFired())
                {
                    employeeComponent.ResetWorkspace(false);
                }
                employeeComponent.ResetNoWorkSpaceFlags();
            }
            else
            {
                // Needs come before training. A need procedure that starts puts the nurse in
                // FulfillingNeeds, and that state tries training again once the procedure ends. If
                // training cannot start, the nurse falls through to normal Idle work in this same
                // frame.
                if (employeeComponent.ShouldGoToTraining())
                {
                    // CheckNeeds refuses during the first 2 s in a state, so just after arriving
                    // in Idle this check never starts a need.
                    if (CheckNeeds(AccessRights.STAFF, false))
                    {
                        m_entity.GetComponent<SpeechComponent>().HideBubble();
                        SwitchState(NurseState.FulfillingNeeds);
                        return;
                    }
                    else
                    {
                        if (employeeComponent.GoToTraining(GetComponent<ProcedureComponent>()))
                        {
                            SwitchState(NurseState.Training);
                            return;
                        }
                    }
                }

                if (employeeComponent.m_state.m_homeRoom != null && employeeComponent.m_state.m_homeRoom.GetEntity() != null)
                {
                    // GoToWorkplace may switch to GoingToWorkplace, but there is no return, so the
                    // rest of this branch still runs in the current frame under the new state.
                    employeeComponent.FindWorkplace();

                    if (!IsAtWorkplace(employeeComponent))
                    {
                        GoToWorkplace();
                    }

                    // The desk frame is set to 1 while not browsing. Once the nurse sits at a
                    // chair workplace, the sit-in and looping idle animations are queued, and the
                    // desk shows a random frame from 1 to 4 (Unity's integer Range excludes 5).
                    // m_isBrowsing keeps this block from re-queuing the animations until
                    // CancelBrowsing clears it.
                    if (m_state.m_isBrowsing == false && GetComponent<EmployeeComponent>().m_state.m_workDesk != null)
                    {
                        GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                    }

                    if (m_state.m_isBrowsing == false && employeeComponent.GetWorkChair() != null && IsAtWorkplace(employeeComponent))
                    {
                        GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_in", false, true);
                        GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_idle", true, false);
                        GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(UnityEngine.Random.Range(1, 5));
                        m_state.m_isBrowsing = true;
                    }

                    var patientCareRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_PATIENT_CARE");
                    var surgeryCareRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_NURSE");
                    var department = GetDepartment();
                    // A surgery nurse counts as scheduled when the department has valid surgery
                    // staff for her shift (the day flag for DAY, the night flag for NIGHT), she is
                    // neither idle nor a clinic employee, and a surgery is waiting or a critical
                    // one is scheduled. In that case she stays at her post and skips everything
                    // below.
                    var isSurgeryScheduled = employeeComponent.HasRole(surgeryCareRole)
                        && ((department.m_departmentPersistentData.m_departmentValidity.m_surgeryStaff
                        && employeeComponent.m_state.m_shift == Shift.DAY)
                        || (department.m_departmentPersistentData.m_departmentValidity.m_surgeryStaffNight
                        && employeeComponent.m_state.m_shift == Shift.NIGHT))
                        && !employeeComponent.IsIdleEmployee() && (GetDepartment().HasWaitingSurgery() || GetDepartment().HasAnyCriticalSurgeryScheduled()) && !GetComponent<EmployeeComponent>().IsClinicEmployee();

                    if (isSurgeryScheduled)
                    {
                        return;
                    }

                    // The remaining choices are evaluated only after more than 5 s in Idle. Each
                    // evaluation that starts nothing resets the timer, so at 0.1 s frames the
                    // checks run about once every 51 frames.
                    if (m_state.m_timeInState > 5)
                    {
                        // Medicine round: during the morning or evening pill schedule, a
                        // patient-care nurse at her station needs an unreserved "patient_medicine"
                        // room in the department. She also needs a "doc_equipment" object in her
                        // home room that is free and has no user.
                        if ((DayTime.Instance.IsScheduledActionTime("SCHEDULE_NURSE_PILLS_MORNING") ||
                            DayTime.Instance.IsScheduledActionTime("SCHEDULE_NURSE_PILLS_EVENING")) &&
                            IsInHomeRoom() && employeeComponent.HasRole(patientCareRole))
                        {
                            var roomForMedicine = MapScriptInterface.Instance.FindUnreservedRoomWithTagInDepartmentForMedicine(GetDepartment(), "patient_medicine");
                            if (roomForMedicine != null)
                            {
                                var myPosition = m_entity.GetComponent<WalkComponent>().GetCurrentTile();
                                var myHomeRoom = GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
                                var freeCart = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null, myPosition, myHomeRoom, "doc_equipment", AccessRights.STAFF);
                                if (freeCart != null && freeCart.User == null)
                                {
                                    // Reserves the room for this nurse before starting the
                                    // procedure, so other nurses see it as taken. The stand-up
                                    // animation and CancelBrowsing release the desk before the
                                    // state becomes DeliveringMedicine.
                                    roomForMedicine.m_roomPersistentData.m_reservedByCharacter = m_entity;
                                    var procedure = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_MEDICINE_DELIVERY_NURSE");
                                    GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, false);
                                    GetComponent<ProcedureComponent>().StartProcedure(procedure, m_entity, GetDepartment(), roomForMedicine, AccessRights.STAFF);
                                    CancelBrowsing();
                                    SwitchState(NurseState.DeliveringMedicine);
                                    return;
                                }
                            }
                        }

                        // Food round: the same pattern as medicine, triggered by the breakfast,
                        // lunch or dinner schedule. It uses a "patient_lunch" room and a free
                        // "lunch_cart" from the home room.
                        if ((DayTime.Instance.IsScheduledActionTime("SCHEDULE_HOSPITALIZED_PATIENTS_BREAKFAST") ||
                            DayTime.Instance.IsScheduledActionTime("SCHEDULE_HOSPITALIZED_PATIENTS_LUNCH") ||
                            DayTime.Instance.IsScheduledActionTime("SCHEDULE_HOSPITALIZED_PATIENTS_DINNER")) &&
                            IsInHomeRoom() && employeeComponent.HasRole(patientCareRole))
                        {
                            var roomForLunch = MapScriptInterface.Instance.FindUnreservedRoomWithTagInDepartmentForLunch(GetDepartment(), "patient_lunch");
                            if (roomForLunch != null)
                            {
                                var myPosition = m_entity.GetComponent<WalkComponent>().GetCurrentTile();
                                var myHomeRoom = GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
                                var freeCart = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null, myPosition, myHomeRoom, "lunch_cart", AccessRights.STAFF);
                                if (freeCart != null && freeCart.User == null)
                                {
                                    roomForLunch.m_roomPersistentData.m_reservedByCharacter = m_entity;
                                    var procedure = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_FOOD_DELIVERY_NURSE");
                                    GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, false);
                                    GetComponent<ProcedureComponent>().StartProcedure(procedure, m_entity, GetDepartment(), roomForLunch, AccessRights.STAFF);
                                    CancelBrowsing();
                                    SwitchState(NurseState.DeliveringFood);
                                    return;
                                }
                            }
                        }

                        // Check-up round: it runs only outside the pill schedules, so check-ups
                        // never compete with medicine delivery. It takes the first hospitalized
                        // patient due for a check-up in a suitable "patient_medicine" room.
                        if (!DayTime.Instance.IsScheduledActionTime("SCHEDULE_NURSE_PILLS_MORNING") &&
                            !DayTime.Instance.IsScheduledActionTime("SCHEDULE_NURSE_PILLS_EVENING") &&
                            IsInHomeRoom() && employeeComponent.HasRole(patientCareRole))
                        {
                            var roomForCheckUp = MapScriptInterface.Instance.FindRoomWithTagInDepartmentForPatientCheckUp(GetDepartment(), "patient_medicine");
                            if (roomForCheckUp != null)
                            {
                                var hospitalization = MapScriptInterface.Instance.GetFirstHospitalizedPatientForCheckUp(roomForCheckUp);
                                var patient = hospitalization.Owner;

                                // The patient is claimed only when hospitalization reports it free
                                // and no nurse is assigned. Setting the patient's m_nurse and the
                                // OverridenByNurseCheckUp state is what makes other nurses skip
                                // this patient.
                                if (patient != null && patient.GetComponent<HospitalizationComponent>().IsFree() && patient.GetComponent<BehaviorPatient>().m_state.m_nurse == null)
                                {
                                    patient.GetComponent<BehaviorPatient>().m_state.m_nurse = m_entity;
                                    patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState = HospitalizationState.OverridenByNurseCheckUp;
                                    var procedure = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_PATIENT_CARE_NURSE");
                                    GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, false);
                                    GetComponent<ProcedureComponent>().StartProcedure(procedure, m_entity, GetDepartment(), roomForCheckUp, AccessRights.STAFF);
                                    CancelBrowsing();
                                    SwitchState(NurseState.PatientCheckUp);
                                    return;
                                }
                            }
                        }

                        // While the department has critical patients, a regular (non-idle,
                        // non-clinic) nurse gets neither lunch, nor needs, nor free time.
                        // Hospitalized patients with scheduled procedures block lunch and free
                        // time, but only while m_timeInState is below one in-game hour converted
                        // to real seconds.
                        var neverEnoughCriticalCharacters = !employeeComponent.IsIdleEmployee() &&
                            GetDepartment().HasAnyCriticalPatients() && !GetComponent<EmployeeComponent>().IsClinicEmployee();
                        var neverEnoughPatientsInHospitalCharacters = !employeeComponent.IsIdleEmployee() &&
                            GetDepartment().HasAnyHospitalizedPatientsWithScheduledProcedures() && !GetComponent<EmployeeComponent>().IsClinicEmployee() && m_state.m_timeInState < DayTime.Instance.IngameTimeHoursToRealTimeSeconds(1f);
                        // Staff lunch happens at most once per shift through m_hadLunch. That flag
                        // is cleared when the nurse goes home, and AtHome sets it in advance for
                        // night-shift nurses, so they skip lunch.
                        if (!neverEnoughCriticalCharacters && !neverEnoughPatientsInHospitalCharacters && !isSurgeryScheduled && DayTime.Instance.IsScheduledActionTime("SCHEDULE_STAFF_LUNCH", true) && !m_state.m_hadLunch)
                        {
                            var procedure = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_STAFF_LUNCH");
                            if (GetComponent<ProcedureComponent>().GetProcedureAvailabilty(procedure, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT) == ProcedureSceneAvailability.AVAILABLE)
                            {
                                GetComponent<ProcedureComponent>().StartProcedure(procedure, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT);
                                m_state.m_hadLunch = true;
                                m_entity.GetComponent<SpeechComponent>().HideBubble();
                                SwitchState(NurseState.FulfillingNeeds);
                                return;
                            }
                        }

                        // Needs use STAFF_ONLY access here, unlike the STAFF access in the
                        // training path, and they wait until the nurse has no current patient.
                        if (!neverEnoughCriticalCharacters && m_state.m_currentPatient == null && CheckNeeds(AccessRights.STAFF_ONLY, isSurgeryScheduled))
                        {
                            m_entity.GetComponent<SpeechComponent>().HideBubble();
                            SwitchState(NurseState.FulfillingNeeds);
                        }
                        else if (!neverEnoughCriticalCharacters && !neverEnoughPatientsInHospitalCharacters && m_state.m_currentPatient == null && !isSurgeryScheduled && !GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_HARD_WORKER"))
                        {
                            var procedure = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_NURSE_FREE_TIME");
                            if (GetComponent<ProcedureComponent>().GetProcedureAvailabilty(procedure, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT) == ProcedureSceneAvailability.AVAILABLE
                                && !SettingsManager.Instance.m_debugSettings.m_disableFreeTime.m_value)
                            {
                                if (employeeComponent.m_state.m_homeRoom == null ||
                                    employeeComponent.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType !=
                                    Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_RECEPTION"))
                                {
                                    GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, false);
                                    GetComponent<ProcedureComponent>().StartProcedure(procedure, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT);
                                    CancelBrowsing();
                                    m_entity.GetComponent<SpeechComponent>().HideBubble();
                                    SwitchState(NurseState.FillingFreeTime);
                                }
                            }
                        }

                        // Restarts the 5-second cycle when nothing was started.
                        m_state.m_timeInState = 0;
                    }
                }
                else if (employeeComponent.m_state.m_workPlacePosition != Vector2i.ZERO_VECTOR)
                {
                    var thisFloor = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex());
                    if (thisFloor != null)
                    {
                        employeeComponent.m_state.m_homeRoom = thisFloor;
                        employeeComponent.FindWorkplace();
                        GoToWorkplace();
                    }
                    else
                    {
                        employeeComponent.ResetWorkspace(true);
                        employeeComponent.GoToCommonRoom();
                    }
                }
                else
                {
                    // Neither a home room nor a workplace: the nurse heads for a random free spot
                    // in a valid common room of the department. If no room or spot is found, the
                    // nurse stays in Idle and tries again on later frames.
                    var commonRoomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM");
                    var commonRoom = MapScriptInterface.Instance.FindValidRoomWithType(commonRoomType, GetDepartment()) as Room;
                    if (commonRoom != null)
                    {
                        var dest = MapScriptInterface.Instance.GetRandomFreePosition(commonRoom, GetAccessRights());
                        if (dest != Vector2i.ZERO_VECTOR)
                        {
                            GetComponent<WalkComponent>().SetDestination(dest, commonRoom.GetFloorIndex(), MovementType.WALKING);
                            SwitchState(NurseState.GoingToWorkplace);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Completes arrival once the walk component is idle. A standing nurse faces the workplace.
        /// A nurse whose home room is the common room raises NOTIF_NO_WORKSPACE at most once (never
        /// when fired) and shows a question bubble. Then the desk is lit, the room, mood and boss
        /// bonuses are refreshed, the home room is updated and the state returns to Idle.
        /// </summary>
        private void UpdateStateGoingToWorkplace()
        {
            if (!GetComponent<WalkComponent>().IsBusy())
            {
                EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
                if (!GetComponent<WalkComponent>().IsSitting())
                {
                    m_entity.GetComponent<AnimModelComponent>().SetDirection(GetWorkplaceUseDirection());
                    m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);

                    if (employeeComponent.m_state.m_homeRoom.GetEntity() != null && employeeComponent.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM"))
                    {
                        if (!employeeComponent.m_state.m_noWorkSpaceReported && !employeeComponent.IsFired())
                        {
                            NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_WORKSPACE");
                            employeeComponent.m_state.m_noWorkSpaceReported = true;
                        }
                        // The duration of -1 is passed to SetBubble for the question bubble;
                        // nothing in this file hides it until HideBubble is called when a need,
                        // lunch or free-time procedure starts from Idle.
                        m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_QUESTION", -1);
                    }
                }


                var workdesk = GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
                if (workdesk != null)
                {
                    workdesk.SetLightEnabled(true);
                    workdesk.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                }

                GetComponent<EmployeeComponent>().CheckRoomSatisfactionBonuses();
                GetComponent<EmployeeComponent>().CheckMoodModifiers(IsBookmarked());
                GetComponent<EmployeeComponent>().CheckBossModifiers();
                GetComponent<EmployeeComponent>().UpdateHomeRoom();
                CancelBrowsing();

                // Work clothes are restored on arrival unless the nurse stands on a biohazard
                // tile.
                if (!GetComponent<WalkComponent>().IsOnBiohazard())
                {
                    GetComponent<AnimModelComponent>().RevertToDefaultClothes();
                }

                SwitchState(NurseState.Idle);
            }
        }

        /// <summary>
        /// Waits for the need or lunch procedure to end. A fired nurse has the workspace reset on
        /// every frame meanwhile. Afterwards, a nurse still employed tries training, then the
        /// workplace; a fired one goes to Idle, whose fired check sends her home.
        /// </summary>
        private void UpdateStateFulfillingNeeds()
        {
            if (GetComponent<EmployeeComponent>().IsFired())
            {
                GetComponent<EmployeeComponent>().ResetWorkspace();
            }

            if (!GetComponent<ProcedureComponent>().IsBusy())
            {
                if (!GetComponent<EmployeeComponent>().IsFired())
                {
                    if (GetComponent<EmployeeComponent>().ShouldGoToTraining())
                    {
                        if (GetComponent<EmployeeComponent>().GoToTraining(GetComponent<ProcedureComponent>()))
                        {
                            SwitchState(NurseState.Training);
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
                    SwitchState(NurseState.Idle);
                }
            }
        }

        /// <summary>
        /// Same flow as needs. The no-workplace timer keeps running during free time, so a nurse
        /// based in the common room can still reach the go-home limit. A nurse already at the
        /// workplace, or fired, goes straight to Idle.
        /// </summary>
        private void UpdateStateFillingFreeTime(float deltaTime)
        {
            if (GetComponent<EmployeeComponent>().IsFired())
            {
                GetComponent<EmployeeComponent>().ResetWorkspace();
            }

            CheckNoWorkplaceTimer(deltaTime);

            if (!GetComponent<ProcedureComponent>().IsBusy())
            {
                if (!IsAtWorkplace(GetComponent<EmployeeComponent>()) && !GetComponent<EmployeeComponent>().IsFired())
                {
                    GoToWorkplace();
                }
                else
                {
                    SwitchState(NurseState.Idle);
                }
            }
        }

        /// <summary>
        /// Undoes ReturnStretcher once the walk ends. If the nurse stopped short of the
        /// destination, she is moved onto it, and an error is logged, so the object placement below
        /// uses the intended tile. She then faces 90° clockwise of the stretcher orientation (for
        /// stretchers only) and fades back in. Both halves are detached, sounds stop, and the
        /// objects are placed or removed.
        /// </summary>
        private void UpdateOverridenReturningStretcher()
        {
            if (!GetComponent<WalkComponent>().IsBusy())
            {
                var teleported = false;

                var walkTile = GetComponent<WalkComponent>().GetCurrentTile();
                var destTile = GetComponent<WalkComponent>().GetDestinationTile();
                if (walkTile != destTile)
                {
                    GetComponent<WalkComponent>().ForceWorldPosition(destTile.m_x, destTile.m_y);
                    teleported = true;
                    m_entity.LogError("Teleported stretcher from " + walkTile.m_x + ", " + walkTile.m_y + "to destination " + destTile.m_x + ", " + destTile.m_y + " walk result " + GetComponent<WalkComponent>().m_state.m_walkState);
                }

                if (!m_state.m_stretcherPatientSide.GetEntity().HasTag("wheelchair_patient"))
                    GetComponent<AnimModelComponent>().m_state.m_direction = MapEditorController.RotateDirection90CW(m_state.m_stretcherOrientation);

                GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                GetComponent<AnimModelComponent>().FadeIn(0);
                
                // Refreshes both halves' rendering before they are detached, as ReturnStretcher
                // does after attaching them.
                m_state.m_stretcherNurseSide.GetEntity().Update(1,0);
                m_state.m_stretcherPatientSide.GetEntity().Update(1,0);

                m_state.m_stretcherNurseSide.GetEntity().SetAttachedToCharacter(false);
                m_state.m_stretcherNurseSide.GetEntity().User = null;
                m_state.m_stretcherPatientSide.GetEntity().SetAttachedToCharacter(false);
                m_state.m_stretcherPatientSide.GetEntity().User = null;

                m_state.m_stretcherNurseSide.GetEntity().StopSounds();

                // A wheelchair goes to the destination tile with the stored orientation. If that
                // tile is blocked, it is removed from the map and a warning is logged.
                if (m_state.m_stretcherPatientSide.GetEntity().m_state.m_gameDBObject.Entry.HasTag("wheelchair_patient"))
                {
                    m_state.m_stretcherPatientSide.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(0);
                    if (MapScriptInterface.Instance.CanMoveObject(m_state.m_stretcherPatientSide.GetEntity(), destTile))
                    {
                        m_state.m_stretcherPatientSide.GetEntity().m_state.m_moveOrientation = m_state.m_stretcherOrientation;
                        MapScriptInterface.Instance.MoveObject(m_state.m_stretcherPatientSide.GetEntity(), destTile);
                    }
                    else
                    {
                        MapScriptInterface.Instance.RemoveMovingObject(m_state.m_stretcherPatientSide.GetEntity());
                        m_entity.LogWarning("Had to delete blocked wheelchair!");
                    }
                }
                else if (MapScriptInterface.Instance.CanMoveObject(m_state.m_stretcherNurseSide.GetEntity(), m_state.m_stretcherNurseSide.GetEntity().m_state.m_movePosition.ToVector2i()) &&
                    MapScriptInterface.Instance.CanMoveObject(m_state.m_stretcherPatientSide.GetEntity(), m_state.m_stretcherPatientSide.GetEntity().m_state.m_movePosition.ToVector2i()))
                {
                    MapScriptInterface.Instance.MoveObject(m_state.m_stretcherPatientSide.GetEntity(), m_state.m_stretcherPatientSide.GetEntity().m_state.m_movePosition.ToVector2i());
                    MapScriptInterface.Instance.MoveObject(m_state.m_stretcherNurseSide.GetEntity(), m_state.m_stretcherNurseSide.GetEntity().m_state.m_movePosition.ToVector2i());
                }
                else
                {
                    var compositeStretcher = m_state.m_stretcherPatientSide.GetEntity().m_state.m_compositeParent.GetEntity();
                    if (compositeStretcher != null)
                    {
                        MapScriptInterface.Instance.RemoveMovingCompositeObject(compositeStretcher);
                        m_entity.LogWarning("Had to delete broken stretcher!");
                    }
                }

                // Clears the references so later code cannot act on objects that were moved or
                // removed.
                m_state.m_stretcherNurseSide = null;
                m_state.m_stretcherPatientSide = null;

                // its critical to bring him back at the end, otherwise the walk component wont be notified
                // also the animation manager will get wrong state
                if (teleported)
                {
                    GetComponent<WalkComponent>().ForceWorldPosition(walkTile.m_x, walkTile.m_y);
                }

                SwitchState(NurseState.Idle);
            }
        }

        /// <summary>
        /// When the walk home ends, a fired nurse goes to FiredAtHome, which Update no longer
        /// handles and IsHidden reports as hidden. Anyone else clears the no-workspace flags and
        /// rests in AtHome.
        /// </summary>
        private void UpdateStateGoingHome()
        {
            if (!GetComponent<WalkComponent>().IsBusy())
            {
                if (GetComponent<EmployeeComponent>().IsFired())
                {
                    SwitchState(NurseState.FiredAtHome);
                }
                else
                {
                    GetComponent<EmployeeComponent>().ResetNoWorkSpaceFlags();
                    SwitchState(NurseState.AtHome);
                }
            }
        }

        /// <summary>
        /// Every 20 s at home, mood is reset with 10.0 and the timer restarts. Commuting starts
        /// when the shift is the nurse's own, or when the employee component says to start early.
        /// It also needs an open department and a home room other than the common room, so a nurse
        /// without a home room stays home.
        /// </summary>
        private void UpdateStateAtHome()
        {
            if (m_state.m_timeInState > 20)
            {
                GetComponent<MoodComponent>().Reset(10.0f);
                m_state.m_timeInState = 0;
            }
            GetComponent<EmployeeComponent>().CheckNoWorkplaceAtHome();
            if (DayTime.Instance.GetShift() == GetComponent<EmployeeComponent>().m_state.m_shift || GetComponent<EmployeeComponent>().ShouldStartCommuting())
            {
                if (!GetDepartment().IsClosed() && GetComponent<EmployeeComponent>().m_state.m_homeRoom != null && GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType != Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM"))
                {
                    GetComponent<MoodComponent>().Reset(-1);
                    if (GetComponent<EmployeeComponent>().m_state.m_shift == Shift.NIGHT)
                    {
                        m_state.m_hadLunch = true;
                    }
                    // A negative commute time means none is set yet, so a simple duration is
                    // assigned before the trip starts.
                    if (GetComponent<EmployeeComponent>().m_state.m_commuteTime < 0)
                        GetComponent<EmployeeComponent>().SetSimpleCommuteDuration();
                    SwitchState(NurseState.Commuting);
                }
            }
        }

        /// <summary>
        /// The commute lasts m_commuteTime in-game hours, converted to real seconds. If the
        /// department closed meanwhile, the nurse goes back to AtHome without visiting the
        /// hospital.
        /// </summary>
        private void UpdateStateCommuting()
        {
            if (m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(GetComponent<EmployeeComponent>().m_state.m_commuteTime))
            {
                if (!GetDepartment().IsClosed())
                {
                    GetComponent<MoodComponent>().Reset(-1);
                    GetComponent<EmployeeComponent>().FindWorkplace();
                    GoToWorkplace();
                }
                else
                {
                    GetComponent<EmployeeComponent>().ResetNoWorkSpaceFlags();
                    SwitchState(NurseState.AtHome);
                }
            }
        }

        /// <summary>
        /// Food, medicine and check-up rounds all end the same way: the nurse returns to the
        /// workplace as soon as the procedure component is idle.
        /// </summary>
        private void UpdateStateDeliveringFood()
        {
            if (!GetComponent<ProcedureComponent>().IsBusy())
            {
                GoToWorkplace();
            }
        }

        private void UpdateStatePatientCheckUp()
        {
            if (!GetComponent<ProcedureComponent>().IsBusy())
            {
                GoToWorkplace();
            }
        }

        private void UpdateStateDeliveringMedicine()
        {
            if (!GetComponent<ProcedureComponent>().IsBusy())
            {
                GoToWorkplace();
            }
        }

        /// <summary>
        /// Sends the nurse to, in order of preference: the work chair, the desk's default use
        /// position, the stored workplace position, or the common room. If she is already standing
        /// on the workplace tile, she goes directly to Idle.
        /// </summary>
        public void GoToWorkplace()
        {
            var employeeComponent = GetComponent<EmployeeComponent>();
            if (GetComponent<EmployeeComponent>().GetWorkChair() != null)
            {
                GetComponent<WalkComponent>().GoSit(employeeComponent.GetWorkChair());
                SwitchState(NurseState.GoingToWorkplace);
            }
            else if (GetWorkDesk() != null)
            {
                // The walk is started only when the nurse is more than 0.25 tiles from the desk
                // position. At 0.1 tiles away no path is set, and GoingToWorkplace finishes as
                // soon as the walk component is idle.
                var destTile = GetWorkDesk().GetDefaultUsePosition();
                if (destTile.subtract(GetComponent<WalkComponent>().m_state.m_currentPosition).length() > 0.25f)
                    GetComponent<WalkComponent>().SetDestination(destTile, GetWorkDesk().GetFloorIndex(), MovementType.WALKING);
                SwitchState(NurseState.GoingToWorkplace);
            }
            else if (employeeComponent.m_state.m_workPlacePosition != GetComponent<WalkComponent>().GetCurrentTile())
            {
                // A zero workplace position means there is none. GoToCommonRoom may assign the
                // common room as home room; if it does not, Idle retries.
                if (employeeComponent.m_state.m_workPlacePosition == Vector2i.ZERO_VECTOR)
                {
                    employeeComponent.GoToCommonRoom();
                    if (employeeComponent.m_state.m_homeRoom == null)
                        SwitchState(NurseState.Idle);
                }
                else
                {
                    GetComponent<WalkComponent>().SetDestination(employeeComponent.m_state.m_workPlacePosition,
                        employeeComponent.m_state.m_workPlaceFloorIndex, MovementType.WALKING);
                    SwitchState(NurseState.GoingToWorkplace);
                }
            }
            else
            {
                SwitchState(NurseState.Idle);
            }
        }

        /// <summary>
        /// Starts the procedure for the most critical need above 50 that is available, and returns
        /// true. Nothing starts in the first 2 s of a state, in the first 20 s when a surgery is
        /// scheduled, or while the department has critical patients. Example: needs sorted as
        /// hunger 70, bladder 60; if hunger's procedure is unavailable, bladder's is started.
        /// </summary>
        private bool CheckNeeds(AccessRights accessRights, bool surgeryScheduled)
        {
            if (m_state.m_timeInState < 2
                || (surgeryScheduled && m_state.m_timeInState < 20)
                || GetDepartment().HasAnyCriticalPatients())
                return false;
            List<Need> sortedNeeds = GetComponent<MoodComponent>().GetNeedsSortedFromMostCritical();
            var skipClothesChange = !GetComponent<EmployeeComponent>().ShouldGoToTraining();

            foreach (Need need in sortedNeeds)
            {
                if (need.m_currentValue > 50)
                {
                    // Heading to training or not, the need uses ONLY_FREE equipment; no rule skips the
                    // clothes-changing step.
                    var equipment = skipClothesChange ? EquipmentListRules.ONLY_FREE : EquipmentListRules.ONLY_FREE;
                    if (GetComponent<ProcedureComponent>().GetProcedureAvailabilty(need.m_gameDBNeed.Entry.Procedure, m_entity, GetDepartment(), accessRights, equipment) == ProcedureSceneAvailability.AVAILABLE)
                    {
                        GetComponent<ProcedureComponent>().StartProcedure(need.m_gameDBNeed.Entry.Procedure, m_entity, GetDepartment(), accessRights, equipment);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Holds for just over one second before Idle. IsFree reports this state as free, so a new
        /// procedure can claim the nurse during the pause.
        /// </summary>
        private void UpdateFinishedProcedure()
        {
            if (m_state.m_timeInState > 1)
            {
                SwitchState(NurseState.Idle);
            }
        }

        /// <summary>
        /// Applies only while the home room is the common room. The counter grows by deltaTime, and
        /// once it passes half an in-game hour in real seconds, m_noWorkSpaceForLongTime is set.
        /// ResetNoWorkSpaceFlags clears it when the nurse goes or arrives home.
        /// </summary>
        private void CheckNoWorkplaceTimer(float deltaTime)
        {
            EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();

            if (employeeComponent.m_state.m_homeRoom != null)
            {
                if (employeeComponent.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM"))
                {
                    employeeComponent.m_state.m_noWorkSpaceTimeCounter += deltaTime;

                    if (employeeComponent.m_state.m_noWorkSpaceTimeCounter > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
                    {
                        employeeComponent.m_state.m_noWorkSpaceForLongTime = true;
                    }
                }
            }
        }

        /// <summary>
        /// The nurse stays with the patient until fired or until half an in-game hour passes. Then
        /// every patient watched by this nurse is released, and for each one the nurse sends
        /// herself NURSE_FINISHED_PROCEDURE, which runs the reservation cleanup. The
        /// SwitchState(Idle) after the loop replaces the FinishedProcedure state that message sets.
        /// </summary>
        private void UpdateStateFinishedProcedureWaitWithPatient()
        {
            if (GetComponent<EmployeeComponent>().IsFired() || m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
            {
                foreach (var character in Hospital.Instance.m_characters)
                {
                    if (character.GetComponent<BehaviorPatient>() != null && character.GetComponent<BehaviorPatient>().m_state.m_watchingNurse == (EntityIDPointer<Entity>)m_entity)
                    {
                        character.GetComponent<BehaviorPatient>().m_state.m_watchingNurse = null;
                        m_entity.GetComponent<BehaviorNurse>().ReceiveMessage(new Message(Messages.NURSE_FINISHED_PROCEDURE));
                    }
                }

                SwitchState(NurseState.Idle);
            }

        }

        /// <summary>
        /// Begins returning a stretcher or wheelchair. The state is set first, then the halves and
        /// orientation are stored, the walk to the drop position is started, and both halves are
        /// attached with this nurse as user. UpdateOverridenReturningStretcher reverses each of
        /// these steps when the walk ends.
        /// </summary>
        public void ReturnStretcher(Vector2f position, Direction orientation, int floorIndex, TileObject stretcherPatientSide, TileObject stretcherNurseSide)
        {
            SwitchState(NurseState.OverridenReturningStretcher);
            m_state.m_stretcherNurseSide = stretcherNurseSide;
            m_state.m_stretcherPatientSide = stretcherPatientSide;
            m_state.m_stretcherOrientation = orientation;

            GetComponent<WalkComponent>().SetDestination(position, floorIndex, MovementType.WALKING);

            GetComponent<AnimModelComponent>().SetDirection(stretcherNurseSide.GetDefaultStretcherOrientation());

            stretcherNurseSide.SetAttachedToCharacter(true);
            stretcherNurseSide.User = m_entity;
            stretcherPatientSide.SetAttachedToCharacter(true);
            stretcherPatientSide.User = m_entity;

            stretcherNurseSide.Update(1, 0); // must update render to refresh occlusion
            stretcherPatientSide.Update(1, 0);
        }

        /// <summary>
        /// Clearing m_isBrowsing lets Idle queue the sitting animations again next time. Frame 1 is
        /// the desk frame Idle shows while not browsing.
        /// </summary>
        public void CancelBrowsing()
        {
            m_state.m_isBrowsing = false;
            if (GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity() != null)
            {
                GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
            }
        }

        /// <summary>
        /// Any message cancels browsing. Override messages set the state directly, without
        /// resetting the timer. CheckOverrides logs an error when a stretcher state is cut off by a
        /// procedure-script, going-to-stretcher or finish message; the moving-stretcher messages
        /// skip that check. Need messages lower the named need by m_mainParameter.
        /// </summary>
        public override void ReceiveMessage(Message message)
        {
            if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
            {
                m_entity.Log("Received message " + message.m_messageID);
            }

            CancelBrowsing();

            if (message.m_messageID == Messages.OVERRIDE_BY_PROCEDURE_SCRIPT)
            {
                // Plays a stand-up or standing animation before the procedure script takes over
                // the character.
                if (GetComponent<WalkComponent>().IsSitting())
                {
                    GetComponent<AnimModelComponent>().PlayAnimation("sit_relax_pc_out", false);
                }
                else
                {
                    GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", false);
                }
                CheckOverrides(message.m_messageID);
                m_state.m_nurseState = NurseState.OverridenByProcedureScript;
            }
            else if (message.m_messageID == Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT)
            {
                CheckOverrides(message.m_messageID);
                m_state.m_nurseState = NurseState.Idle;
            }
            else if (message.m_messageID == Messages.OVERRIDE_BY_GOING_TO_STRETCHER)
            {
                CheckOverrides(message.m_messageID);
                m_state.m_nurseState = NurseState.OverridenGoingToStretcher;
            }
            else if (message.m_messageID == Messages.OVERRIDE_BY_MOVING_STRETCHER)
            {
                m_state.m_nurseState = NurseState.OverridenMovingStretcher;
            }
            else if (message.m_messageID == Messages.CANCEL_OVERRIDE_BY_MOVING_STRETCHER)
            {
                m_state.m_nurseState = NurseState.Idle;
            }
            else if (message.m_messageID == Messages.HUNGER_REDUCED)
            {
                // Hunger and bladder reductions are randomized; rest below is reduced by the exact
                // amount.
                GetComponent<MoodComponent>().GetNeed("NEED_HUNGER_STAFF").ReduceRandomized(message.m_mainParameter, GetComponent<MoodComponent>());
            }
            else if (message.m_messageID == Messages.BLADDER_REDUCED)
            {
                GetComponent<MoodComponent>().GetNeed("NEED_BLADDER").ReduceRandomized(message.m_mainParameter, GetComponent<MoodComponent>());
            }
            else if (message.m_messageID == Messages.REST_REDUCED)
            {
                GetComponent<MoodComponent>().GetNeed("NEED_REST").Reduce(message.m_mainParameter, GetComponent<MoodComponent>());
            }
            else if (message.m_messageID == Messages.NURSE_FINISHED_PROCEDURE)
            {
                CheckOverrides(message.m_messageID);
                // SetReserved(false, …) already sets Idle and clears the employee's reservation.
                // SwitchState then moves the nurse into the finished state with the timer at zero.
                SetReserved(false, string.Empty, null);
                SwitchState(NurseState.FinishedProcedure);
            }
            else if (message.m_messageID == Messages.NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT)
            {
                CheckOverrides(message.m_messageID);
                SetReserved(false, string.Empty, null);
                SwitchState(NurseState.FinishedProcedureWaitWithPatient);
            }
        }

        /// <summary>
        /// Interrupting any of the three stretcher states is logged as an error together with the
        /// message that caused it. The state change itself still goes ahead in the caller.
        /// </summary>
        private void CheckOverrides(string message)
        {
            if (m_state.m_nurseState == NurseState.OverridenGoingToStretcher
                || m_state.m_nurseState == NurseState.OverridenMovingStretcher
                || m_state.m_nurseState == NurseState.OverridenReturningStretcher)
            {
                m_entity.LogError("Breaking stretcher nurse! Message: " + message);
            }
        }

        /// <summary>
        /// Stores the patient as an ID pointer. Reading it returns null when unset, or whatever
        /// GetEntity resolves. Writing a different non-null patient over an existing one logs a
        /// warning but still replaces it; writing null clears it without a warning.
        /// </summary>
        public Entity CurrentPatient
        {
            get
            {
                if (m_state.m_currentPatient == null)
                    return null;
                else
                    return m_state.m_currentPatient.GetEntity();
            }
            set
            {
                if (m_state.m_currentPatient != null && value != null && m_state.m_currentPatient != value)
                {
                    m_entity.LogWarning("Overwriting current patient (" + m_state.m_currentPatient + " -> " + value.GetEntityID() + ")");
                }

                m_state.m_currentPatient = value;
            }
        }



        /// <summary>
        /// A fired nurse is never free. Idle and GoingToWorkplace count as free only without a
        /// current patient; FinishedProcedure counts as free whatever the patient.
        /// </summary>
        public override bool IsFree()
        {
            if (GetComponent<EmployeeComponent>().IsFired())
            {
                return false;
            }
            else
            {
                return (((m_state.m_nurseState == NurseState.Idle && m_state.m_currentPatient == null)
                    || (m_state.m_nurseState == NurseState.GoingToWorkplace && m_state.m_currentPatient == null)
                    || m_state.m_nurseState == NurseState.FinishedProcedure)
                );
            }
        }

        /// <summary>
        /// These are the off-site states: at home, commuting or fired and gone.
        /// </summary>
        public override bool IsHidden()
        {
            return m_state.m_nurseState == NurseState.AtHome || m_state.m_nurseState == NurseState.Commuting || m_state.m_nurseState == NurseState.FiredAtHome;
        }

        /// <summary>
        /// The employee component runs the training step and returns true when training is over,
        /// which sends the nurse back to Idle.
        /// </summary>
        public void UpdateTraining()
        {
            if (GetComponent<EmployeeComponent>().UpdateTraining(GetComponent<ProcedureComponent>()))
            {
                SwitchState(NurseState.Idle);
            }
        }

        public override bool IsBookmarked()
        {
            return m_state.m_bookmarked;
        }

        /// <summary>
        /// Removing a bookmark always succeeds and returns true. Adding one sets the flag only if
        /// the manager accepts the character; otherwise the method returns false and the flag is
        /// unchanged.
        /// </summary>
        public override bool SwitchBookmarked()
        {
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

        /// <summary>
        /// True in both stretcher-moving states, so it also covers a nurse pushing a wheelchair.
        /// </summary>
        private bool IsPushingStretcher()
        {
            return m_state.m_nurseState == NurseState.OverridenMovingStretcher || m_state.m_nurseState == NurseState.OverridenReturningStretcher;
        }

        /// <summary>
        /// The m_wheelchair flag counts only while in a stretcher-moving state; otherwise this
        /// returns false whatever the flag.
        /// </summary>
        private bool IsPushingWheelchair()
        {
            if (m_state.m_nurseState != NurseState.OverridenMovingStretcher && m_state.m_nurseState != NurseState.OverridenReturningStretcher)
                return false;
            return m_state.m_wheelchair;
        }

        /// <summary>
        /// A nurse pushing a stretcher looks 3 tiles ahead instead of 1.
        /// </summary>
        public override int GetLookAheadDistance()
        {
            return IsPushingStretcher() ? 3 : 1;
        }

        /// <summary>
        /// Exhaustion slows the nurse when rest is above 80 or the DLC_INFECTED modifier is
        /// present, except in the three stretcher states. PERK_SLOW is checked before PERK_FAST, so
        /// a nurse with both gets 0.8. Example: rest 85 with PERK_FAST gives 1.2 ×
        /// EXHAUSTED_WALK_SPEED, the inherited constant.
        /// </summary>
        public override float GetSpeedModifier()
        {
            float exhaustedSpeedModifier = 1.0f;
            if (m_state.m_nurseState != NurseState.OverridenGoingToStretcher
                && m_state.m_nurseState != NurseState.OverridenMovingStretcher
                && m_state.m_nurseState != NurseState.OverridenReturningStretcher
                && GetComponent<EmployeeComponent>() != null
                && (GetComponent<MoodComponent>().m_state.m_needs[(int)NeedType.REST].m_currentValue > 80
                || GetComponent<MoodComponent>().HasSatisfactionModifier("DLC_INFECTED")))
            {
                exhaustedSpeedModifier = EXHAUSTED_WALK_SPEED;
            }

            if (GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_SLOW"))
            {
                return 0.8f * exhaustedSpeedModifier;
            }
            else if (GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_FAST"))
            {
                return 1.2f * exhaustedSpeedModifier;
            }
            else
            {
                return 1.0f * exhaustedSpeedModifier;
            }
        }

        /// <summary>
        /// The wheelchair case comes first, so a wheelchair walk becomes walk_push_wheelchair and
        /// never walk_push_stretcher. Running while pushing either object becomes
        /// walk_fast_push_stretcher. A tired or infected nurse walks with walk_slow, except on the
        /// way to a stretcher. Every other ID is returned unchanged.
        /// </summary>
        public override string GetSpecificAnimation(string animationID)
        {
            if (IsPushingWheelchair() && animationID == "walk")
            {
                return "walk_push_wheelchair";
            }
            if (IsPushingStretcher() && animationID == "walk")
            {
                return animationID + "_push_stretcher";
            }
            else if (IsPushingStretcher() && animationID == "run")
            {
                return "walk_fast_push_stretcher";
            }
            else if (m_state.m_nurseState != NurseState.OverridenGoingToStretcher && animationID == "walk")
            {
                if (GetComponent<MoodComponent>().m_state.m_needs[(int)NeedType.REST].m_currentValue > 80 || GetComponent<MoodComponent>().HasSatisfactionModifier("DLC_INFECTED"))
                {
                    return "walk_slow";
                }
            }

            return animationID;
        }

        /// <summary>
        /// Doors open from 3 tiles away when pushing a stretcher, from 1 otherwise.
        /// </summary>
        public override int GetDoorOpeningDistance()
        {
            return IsPushingStretcher() ? 3 : 1;
        }

        /// <summary>
        /// Sets the state directly, so m_timeInState is not reset, which CheckPatientReservation
        /// depends on. Unreserving always drops the nurse to Idle, whatever state she was in. The
        /// procedure and patient are passed on to EmployeeComponent, and an error is logged if the
        /// nurse is reserved with an empty procedure ID.
        /// </summary>
        public override void SetReserved(bool reserved, string procedureLocID, Entity patient)
        {
            m_state.m_nurseState = reserved ? NurseState.OverridenReservedForProcedure : NurseState.Idle;
            GetComponent<EmployeeComponent>().SetReserved(procedureLocID, patient);
            if (reserved && string.IsNullOrEmpty(procedureLocID)) Debug.LogError("Nurse reserved without setting procedure info");
        }

        public override bool GetReserved()
        {
            return m_state.m_nurseState == NurseState.OverridenReservedForProcedure;
        }

        /// <summary>
        /// Allows a move to a new workspace only outside the overridden, reserved, procedure, need
        /// and free-time states. It returns true in states such as Idle, GoingHome or Training.
        /// </summary>
        public override bool ShouldMoveToNewWorkspace()
        {
            return m_state.m_nurseState != NurseState.OverridenByProcedureScript
                && m_state.m_nurseState != NurseState.OverridenReservedForProcedure
                && m_state.m_nurseState != NurseState.OverridenGoingToStretcher
                && m_state.m_nurseState != NurseState.OverridenMovingStretcher
                && m_state.m_nurseState != NurseState.OverridenReturningStretcher
                && m_state.m_nurseState != NurseState.FillingFreeTime
                && m_state.m_nurseState != NurseState.FulfillingNeeds
                && m_state.m_nurseState != NurseState.DeliveringFood
                && m_state.m_nurseState != NurseState.PatientCheckUp
                && m_state.m_nurseState != NurseState.DeliveringMedicine;
        }

        /// <summary>
        /// This tag both marks valid nurse rooms and drives the workspace search in AddToHospital.
        /// </summary>
        public override string GetWorkspaceRoomTag()
        {
            return "nurse_workspace";
        }

        /// <summary>
        /// Fading starts early only while moving or returning a stretcher; the return handler fades
        /// the nurse back in when she lets go.
        /// </summary>
        public override bool ShouldFadeEarly()
        {
            return m_state.m_nurseState == NurseState.OverridenMovingStretcher || m_state.m_nurseState == NurseState.OverridenReturningStretcher;
        }

        /// <summary>
        /// The label under which this behaviour's update is profiled.
        /// </summary>
        public override string GetProfilerName()
        {
            return "Hospital::UpdateCharacterNurse";
        }
    }
}
