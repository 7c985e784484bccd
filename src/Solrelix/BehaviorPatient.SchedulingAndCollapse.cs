/*
 * Handles the patient's scheduling, control and collapse logic, all by reading and writing the
 * shared m_state together with the patient's ProcedureComponent, HospitalizationComponent and the
 * doctor, nurse and lab specialist behaviors it links to. Player choices reach the procedure queue
 * through the Schedule and Cancel methods, which also move a patient out of the two blocked states
 * back to GoingToDoctor. Examination results come back through the two Uncover methods, which
 * unhide symptoms, deactivate symptoms that already have a planned treatment, and refresh the
 * possible diagnoses. A collapse is prepared by SetupCollapseProcedure, which stores
 * m_collapseProcedure and rolls survival, while TryToCollapse reserves that procedure and a 3x3
 * floor area before walking the patient there. Control mode and bookmarking are kept in step with
 * BookmarkedCharacterManager.
 */
using System;
using System.Linq;
using UnityEngine;
using GLib;


namespace Solrelix
{
    //behavior is responsible for logic with changing states and doing appropriate actions during ticks / updates based on those states
    public partial class BehaviorPatient : Behavior
    {
		/// <summary>
		/// Turns a freshly arrived ambulance patient straight into a hospitalized one, skipping
		/// reception. The order matters: hospitalization state is reset first, then complained
		/// symptoms are unhidden so the diagnosis at certainty 100 sees them, then examinations and
		/// treatments are planned from that diagnosis. Only when a surgery hospitalization
		/// treatment exists is the patient hospitalized on it and that plan forced to the front and
		/// started at index 0. Placement checks run in every case, and player control is given when
		/// either the department or the ambulance manager asks for all such patients to be
		/// controlled.
		/// </summary>
		public void SetupDeliveredByAmbulance() {
			HospitalizationComponent hospitalizationComponent = GetComponent<HospitalizationComponent> ();
			hospitalizationComponent.m_state.m_deliveredByAmbulance = true;
			hospitalizationComponent.m_state.m_elapsedHospitalizationTime = 0f;
			// The field name is kept as it stands on the hospitalization state.
			hospitalizationComponent.m_state.m_oustideRoom = true;
			hospitalizationComponent.ResetFlags ();

			m_state.m_patientState = PatientState.OverriddenByHospitalization;
			m_state.m_hidden = false;

			ResolveComplainedAboutSymptoms ();
			// Diagnosing before planning lets the following two calls plan from the diagnosed
			// condition instead of from the undiagnosed one.
			m_state.m_medicalCondition.Diagnose (DiagnosticApproach.WAIT_TO_BE_CERTAIN, 100.0f, m_entity);
			this.GetComponent<ProcedureComponent> ().UpdateAllExaminationsForMedicalCondition (m_state.m_medicalCondition);
			this.GetComponent<ProcedureComponent> ().PlanAllTreatments (m_state.m_medicalCondition, true, true);

			m_state.m_finishedAtReception = true;
			hospitalizationComponent.m_state.m_hospitalizationState = HospitalizationState.DeliveredByAmbulance;
			GameDBTreatment surgery = this.GetComponent<ProcedureComponent>().GetSurgeryHospitalizationTreatment();
			if (surgery != null) {
				hospitalizationComponent.m_state.m_hospitalizationTreatment = surgery;
				hospitalizationComponent.SetHospitalized(surgery, null);
				this.GetComponent<ProcedureComponent> ().PlanHospitalization (surgery, true, false);
				this.GetComponent<ProcedureComponent> ().ForcePlannedHospitalizationToFront ();
				this.GetComponent<ProcedureComponent>().SwitchToNextTreatment(0);
			}
			hospitalizationComponent.CheckPatientPlacement();
			hospitalizationComponent.CheckHospitalizationPlace(false);

			if (m_state.m_department.GetEntity ().m_departmentPersistentData.m_allPatientsControlled || AmbulanceManager.Instance.m_state.m_allDeliveredPatientsControlled) {
				SetPlayerControl ();
			}
		}

		/// <summary>
		/// Unhides only symptoms that have already spawned, are still hidden, and that the patient
		/// knows about and complains of; every other symptom keeps its current visibility.
		/// </summary>
		public void ResolveComplainedAboutSymptoms() {
			for (int i = 0; i < m_state.m_medicalCondition.m_symptoms.Count; ++i) {
				Symptom currSymptom = m_state.m_medicalCondition.m_symptoms [i];
				if (currSymptom.m_spawned && currSymptom.m_hidden && currSymptom.m_patientKnowsAndComplains) {
					m_state.m_medicalCondition.m_symptoms [i].m_hidden = false;
				}
			}
		}

        /// <summary>
        /// The waiting room queue is sorted again right away so the new priority changes the
        /// patient's place in line, not just the stored value.
        /// </summary>
        public void SetPriority(SymptomHazard priority)
        {
            m_state.m_priority = priority;

            if (m_state.m_waitingRoom != null)
                m_state.m_waitingRoom.GetEntity().SortQueue(m_state.m_waitingRoom.GetEntity().m_roomPersistentData.m_characterQueue);
        }

        /// <summary>
        /// Rebuilds the patient with a new random condition of any mobility and drops the links to
        /// chair, doctor and nurse. A staff member's CurrentPatient is cleared only when it still
        /// points to this patient, so a doctor or nurse who has already moved on keeps their own
        /// patient.
        /// </summary>
        public void DebugReset()
        {
            RandomizeMedicalCondition(PatientMobility.ANY);
            if (m_state.m_chair != null)
            {
                m_state.m_chair.GetEntity().User = null;
                m_state.m_chair = null;
            }
            if (m_state.m_doctor != null)
            {
                BehaviorDoctor doctorBehavior = m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>();
                if (doctorBehavior.CurrentPatient == m_entity)
                {
                    doctorBehavior.CurrentPatient = null;
                }
                SetDoctor(null);
                m_state.m_doctorAssignedByPlayer = false;
            }
            if (m_state.m_nurse != null)
            {
                BehaviorNurse nurseBehavior = m_state.m_nurse.GetEntity().GetComponent<BehaviorNurse>();
                if (nurseBehavior.CurrentPatient == m_entity)
                    nurseBehavior.CurrentPatient = null;
        
                m_state.m_nurse = null;
            }
            m_state.m_priority = SymptomHazard.Unknown;
            m_state.m_finishedAtReception = false;
            m_state.m_usedQueueMachine = false;
            m_state.m_waitingRoom = null;
            SwitchState(PatientState.Idle);
        }

        /// <summary>
        /// Adds the examination without any availability check, unlike the index overload, and also
        /// clears m_waitingForPlayer and hides the speech bubble.
        /// </summary>
        public void ScheduleExamination(GameDBExamination examination)
        {
            GetComponent<ProcedureComponent>().m_state.m_procedureQueue.AddPlannedExamination(examination);
            m_entity.GetComponent<SpeechComponent>().HideBubble();
            m_state.m_waitingForPlayer = false;
        }

        /// <summary>
        /// The index refers to the list built by UpdateAllExaminationsForMedicalCondition with the
        /// same hardcore flag, so it must match the list the caller showed. The examination is
        /// queued and the event sent only when that entry is available. This overload leaves
        /// m_waitingForPlayer and the speech bubble untouched.
        /// </summary>
        public void ScheduleExamination(int index)
        {
			// Works out whether hardcore mode applies from the hospital's diagnose percentages,
			// whether this patient is player controlled and the assigned doctor; the result
			// changes which examinations the list below reports.
			bool hardcore = SymptomsPanelController.DLCHardCoreModeCheck (Hospital.Instance.m_state.m_diagnosePercentageAll, Hospital.Instance.m_state.m_diagnosePercentageControlled, 
				GetComponent<BehaviorPatient> ().GetControlMode () == PatientControlMode.PlayerControl, GetComponent<BehaviorPatient> ().m_state.m_doctor);

            FakeMap<GameDBExamination, ProcedureSceneAvailability> examinations = GetComponent<ProcedureComponent>().UpdateAllExaminationsForMedicalCondition(GetComponent<BehaviorPatient>().m_state.m_medicalCondition, -1, hardcore);
            if (ProcedureScene.IsProcedureAvailable(examinations.ValueAt(index)))
            {
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent() { m_eventType = GlobalEventType.PATIENT_EXAMINATION_SELECTED, m_databaseID = examinations.KeyAt(index).DatabaseID.ToString() });
                GetComponent<ProcedureComponent>().m_state.m_procedureQueue.AddPlannedExamination(examinations.KeyAt(index));
                // Either blocked state resumes at GoingToDoctor once a new examination is queued;
                // any other state is left as it is.
                if (m_state.m_patientState == PatientState.BlockedByAmbiguousResults)
                {
                    SwitchState(PatientState.GoingToDoctor);
                }
                if (m_state.m_patientState == PatientState.BlockedByNoTreatment)
                {
                    SwitchState(PatientState.GoingToDoctor);
                }
            }
        }

        /// <summary>
        /// The reservation is cancelled only for index 0 and only when the reserved procedure
        /// script is for this same examination, since that is the only queue entry a reservation
        /// can belong to here. Removing the entry without this step would leave a reservation for
        /// an examination no longer planned.
        /// </summary>
        public void CancelPlannedExamination(int index)
        {
            GameDBExamination examination = GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminationStates[index].m_examination.Entry;
            if (index == 0 &&
                GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript != null &&
                GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript.GetEntity().m_stateData.m_examination == examination)
            {
                GetComponent<ProcedureComponent>().CancelReservation();
            }
            GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminationStates.RemoveAt(index);
            // Resetting the reservation status keeps the hospitalization state description from
            // reporting a reservation that no longer exists.
            GetComponent<HospitalizationComponent>().m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
        }

        /// <summary>
        /// The index refers to the list from GetAllTreatmentsForMedicalCondition with ALL_SYMPTOMS.
        /// Hospitalization treatments go through PlanHospitalization, every other type is appended
        /// to the planned treatments. For a patient already hospitalized, m_timeInState is reset to
        /// 0 so the time spent in the current hospitalization state starts counting again from the
        /// new plan.
        /// </summary>
        public void ScheduleTreatment(int index)
        {
            FakeMap<GameDBTreatment, ProcedureSceneAvailability> treatments = GetComponent<ProcedureComponent>().GetAllTreatmentsForMedicalCondition(GetComponent<BehaviorPatient>().m_state.m_medicalCondition, TreatmentPlanningMode.ALL_SYMPTOMS);
            if (ProcedureScene.IsProcedureAvailable(treatments.ValueAt(index)))
            {
                GameDBTreatment surgery = GetComponent<ProcedureComponent>().GetSurgeryHospitalizationTreatment();
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent() { m_eventType = GlobalEventType.PATIENT_TREATMENT_SELECTED, m_databaseID = treatments.KeyAt(index).DatabaseID.ToString() });
                if (treatments.KeyAt(index).TreatmentType == TreatmentType.HOSPITALIZATION)
                {
                    GetComponent<ProcedureComponent>().PlanHospitalization(treatments.KeyAt(index), false, true);
                }
                else
                {
                    GetComponent<ProcedureComponent>().m_state.m_procedureQueue.AddPlannedTreatment(treatments.KeyAt(index));
                    if (GetComponent<HospitalizationComponent>().IsHospitalized())
                    {
                        GetComponent<HospitalizationComponent>().m_state.m_timeInState = 0.0f;
                    }
                }
                // As with examinations, a newly scheduled treatment unblocks the patient and sends
                // them back to GoingToDoctor.
                if (m_state.m_patientState == PatientState.BlockedByAmbiguousResults)
                {
                    SwitchState(PatientState.GoingToDoctor);
                }
                if (m_state.m_patientState == PatientState.BlockedByNoTreatment)
                {
                    SwitchState(PatientState.GoingToDoctor);
                }
            }
        }

        /// <summary>
        /// Mirrors the examination cancel: the reservation is dropped only for the head of the
        /// queue when it is for this same treatment. The local named examination holds the
        /// treatment being cancelled, and it is also compared with the requested hospitalization
        /// treatment so that request is cleared along with the plan.
        /// </summary>
        public void CancelPlannedTreatment(int index)
        {
            GameDBTreatment examination = GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatmentStates[index].m_treatment.Entry;
            if (index == 0 &&
                GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript != null &&
                GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript.GetEntity().m_stateData.m_treatment == examination)
            {
                GetComponent<ProcedureComponent>().CancelReservation();
            }
            if (m_state.m_requestedHospitalizationTreatment.Entry == examination)
            {
                m_state.m_requestedHospitalizationTreatment = null;
            }
            GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatmentStates.RemoveAt(index);
            GetComponent<HospitalizationComponent>().m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
        }

        /// <summary>
        /// Removes by value rather than by index and does not touch any reservation, only resetting
        /// the reservation status.
        /// </summary>
        public void CancelPlannedExamination(GameDBExamination examination)
        {
            GetComponent<ProcedureComponent>().m_state.m_procedureQueue.RemovePlannedExamination(examination);
            GetComponent<HospitalizationComponent>().m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
        }

        public void AddLabProcedure(LabProcedure procedure)
        {
            GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_labProcedures.Add(procedure);
        }

        /// <summary>
        /// Acts only while the patient stands in a doctor's office room. It runs GoToEmergency,
        /// then looks for the closest qualified doctor on the patient's floor; if one is found the
        /// patient and doctor are linked both ways and the patient walks to the doctor's
        /// interaction position on the doctor's floor.
        /// </summary>
        public void DEBUG_ForceGoToDoctor()
        {
            GameDBRoomType doctorRoomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_DOCTORS_OFFICE");
            Room currentRoom = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>());
            WalkComponent walk = GetComponent<WalkComponent>();
            if (currentRoom != null && currentRoom.m_roomPersistentData.m_roomType == doctorRoomType)
            {
                GoToEmergency();
                Entity doctor = MapScriptInterface.Instance.FindClosestDoctorWithQualification(null, m_state.m_department.GetEntity(), currentRoom, walk.GetCurrentTile(), GetComponent<WalkComponent>().Floor.m_floorIndex, null, false);
                if (doctor != null)
                {
                    SetDoctor(doctor);
                    m_state.m_hidden = false;
                    SwitchState(PatientState.GoingToDoctor);
                    doctor.GetComponent<BehaviorDoctor>().CurrentPatient = m_entity;
                    walk.SetDestination(doctor.GetComponent<BehaviorDoctor>().GetInteractionPosition(), doctor.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
                }
            }
        }

        /// <summary>
        /// Expects at least one planned examination, since every lookup uses entry 0. A lab
        /// specialist is released when that examination needs no lab qualification. The scene is
        /// only queried with free equipment: without an assigned doctor the staff must come from
        /// the required room, otherwise staff selection is ignored. When no staff in the chosen
        /// department qualifies, each hospital department is tried in turn and the first one that
        /// qualifies takes the patient and provides the doctor; if none does, nothing changes.
        /// </summary>
        private void CheckScheduledExamination()
        {
            ProcedureComponent procedure = GetComponent<ProcedureComponent>();
            if (procedure.m_state.m_procedureQueue.m_plannedExaminationStates[0].m_examination.Entry.Procedure.RequiredStatLabQualificationRef == null)
            {
                FreeLabSpecialist();
            }
            // A detached department reference sends the examination to the department of that
            // type; without one the patient's own department is used.
            Department examinationDepartment = procedure.m_state.m_procedureQueue.m_plannedExaminationStates[0].
                m_examination.Entry.Procedure.DetachedDepartmentRef == null ? m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity() :
                MapScriptInterface.Instance.GetDepartmentOfType(procedure.m_state.m_procedureQueue.m_plannedExaminationStates[0].m_examination.Entry.Procedure.DetachedDepartmentRef.Entry);

            ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(procedure.m_state.m_procedureQueue.m_plannedExaminationStates[0].m_examination.Entry.Procedure,
                m_entity, examinationDepartment, m_state.m_waitingRoom == null ? null : m_state.m_waitingRoom.GetEntity(),
                AccessRights.PATIENT_PROCEDURE, ProcedureSceneType.QUERY, EquipmentListRules.ONLY_FREE, m_state.m_doctor == null ? StaffSelectionRules.REQUIRED_ROOM : StaffSelectionRules.IGNORE);
            if ((scene.m_availability & ProcedureSceneAvailability.STAFF_NOT_QUALIFIED) == 0)
            {
                // A doctor picked by the player is kept even when the scene proposes another.
                if (scene.Doctor != null && !m_state.m_doctorAssignedByPlayer)
                {
                    SetDoctor(scene.Doctor.GetEntity());
                }
                if (scene.m_labSpecialist != null)
                {
                    // The old lab specialist's back-reference is cleared before the new one is
                    // stored, so only the new specialist points at this patient.
                    FreeLabSpecialist();
                    m_state.m_labSpecialist = scene.m_labSpecialist.GetEntity();
                }
            }
            else
            {
                foreach (Department department in Hospital.Instance.m_departments)
                {
                    ProcedureScene altScene = ProcedureSceneFactory.CreateProcedureScene(procedure.m_state.m_procedureQueue.m_plannedExaminationStates[0].m_examination.Entry.Procedure,
                        m_entity, department, null,
                        AccessRights.PATIENT_PROCEDURE, ProcedureSceneType.QUERY, EquipmentListRules.ONLY_FREE, StaffSelectionRules.IGNORE);
                    // The condition tests altScene for this department.
                    if ((altScene.m_availability & ProcedureSceneAvailability.STAFF_NOT_QUALIFIED) == 0)
                    {
                        // The move to the new department happens before SetDoctor so the doctor is
                        // set for the department the patient now belongs to.
                        ChangeDepartment(department, false, false, HospitalizationLevel.NONE);
                        SetDoctor(altScene.Doctor.GetEntity());
                        break;
                    }
                }
            }
        }

        private void CheckDoctorForDiagnosis()
        {
            Department department = m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity();
            FindDoctorOrLabSpecialist(false);
        }

        /// <summary>
        /// Returns how many symptoms the last examination revealed. For a doctor's interview or
        /// fast reception examination the count comes from the script's parameter 1 and no symptom
        /// is unhidden here. For any other examination each hidden symptom that lists the last
        /// finished examination is unhidden and counted once, because after unhiding it no longer
        /// matches a duplicate entry. In all cases symptoms that already have a treatment planned
        /// are made inactive and the possible diagnoses are refreshed.
        /// </summary>
        public int UncoverSymptomsFromLastExamination(ProcedureScript procedureScript)
        {
            GameDBExamination lastExam = GetComponent<ProcedureComponent>().GetLastFinishedExamination();
            int revealedSymptomsCount = 0;
            if (procedureScript is ProcedureScriptExaminationDoctorsInterview)
            {
                revealedSymptomsCount = (int)procedureScript.GetParam(1);
            }
            else if (procedureScript is ProcedureScriptExaminationReceptionFast)
            {
                revealedSymptomsCount = (int)procedureScript.GetParam(1);
            }
            else
            {
                // Holds the ID of the last symptom uncovered in the loop; it stays empty when
                // nothing was uncovered, which suppresses the notification below.
                string symptomDBID = string.Empty;
                foreach (Symptom symptom in m_state.m_medicalCondition.m_symptoms)
                {
                    foreach (DatabaseEntryRef<GameDBExamination> e in symptom.m_symptom.Entry.Examinations)
                    {
                        if (e.Entry != null && e.Entry == lastExam && symptom.m_hidden)
                        {
                            symptom.m_hidden = false;
                            symptomDBID = symptom.m_symptom.Entry.DatabaseID.ToString();
                            ++revealedSymptomsCount;
                        }
                    }
                }
                // The notification is sent only for a bookmarked patient, only when something was
                // uncovered, and only when the examination needs a lab qualification.
                if (!string.IsNullOrEmpty(symptomDBID) && m_state.m_bookmarked && lastExam.Procedure.RequiredStatLabQualificationRef != null)
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_FAVORITE_PATIENT_LAB_UNCOVERED", StringTable.GetInstance().GetLocalizedText(symptomDBID), string.Empty, string.Empty, 0, 0, 0, 0, null);
                }
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent() { m_eventType = GlobalEventType.PATIENT_RESULTS_READY });
				GetComponent<MoodComponent>().UpdateSymptomDiscomfortModifiers();
            }
            // Runs for every kind of examination, so a symptom with a planned treatment stops
            // being active whether or not it was just revealed.
            foreach (Symptom symptom in m_state.m_medicalCondition.m_symptoms)
            {
                if (GetComponent<ProcedureComponent>().HasTreatmentForSymptom(symptom.m_symptom.Entry))
                {
                    symptom.m_active = false;
                }
            }
            m_state.m_medicalCondition.UpdatePossibleDiagnoses(m_entity);
            return revealedSymptomsCount;
        }

        /// <summary>
        /// Same unhiding and counting as the general branch above, but for a given lab examination.
        /// A bookmarked patient always gets a notification: the uncovered symptom's name when one
        /// was revealed, otherwise a prompt to diagnose when no condition is diagnosed yet, or to
        /// pick a treatment when one is.
        /// </summary>
        public int UncoverSymptomsFromLabExamination(GameDBExamination labExamination)
        {
            string symptomDBID = string.Empty;
            int revealedSymptomsCount = 0;
            foreach (Symptom symptom in m_state.m_medicalCondition.m_symptoms)
            {
                foreach (DatabaseEntryRef<GameDBExamination> e in symptom.m_symptom.Entry.Examinations)
                {
                    if (e.Entry != null && e.Entry == labExamination && symptom.m_hidden)
                    {
                        symptom.m_hidden = false;
                        symptomDBID = symptom.m_symptom.Entry.DatabaseID.ToString();
                        ++revealedSymptomsCount;
                    }
                }
            }
            if (!string.IsNullOrEmpty(symptomDBID) && m_state.m_bookmarked)
            {
                NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_FAVORITE_PATIENT_LAB_UNCOVERED", StringTable.GetInstance().GetLocalizedText(symptomDBID), string.Empty, string.Empty, 0, 0, 0, 0, null);
            }
            else if (m_state.m_bookmarked)
            {
                if (m_state.m_medicalCondition.m_diagnosedMedicalCondition == null)
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_WAITING_FOR_PLAYER_DIAGNOSIS", StringTable.GetInstance().GetLocalizedText(labExamination), string.Empty, string.Empty, 0, 0, 0, 0, null);
                }
                else
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_WAITING_FOR_PLAYER_TREATMENT", StringTable.GetInstance().GetLocalizedText(labExamination), string.Empty, string.Empty, 0, 0, 0, 0, null);
                }
            }
            m_state.m_medicalCondition.UpdatePossibleDiagnoses(m_entity);
            GetComponent<MoodComponent>().UpdateSymptomDiscomfortModifiers();
            return revealedSymptomsCount;
        }

        /// <summary>
        /// Returns 1 when the patient has no PerkComponent, 0.5 for the shameless perk, 2 for the
        /// shy perk and 1 otherwise. Shameless is checked first, so a patient with both perks gets
        /// 0.5.
        /// </summary>
        public float GetShameLevelMultiplier()
        {
			if (GetComponent<PerkComponent>() == null) {
				UnityEngine.Debug.LogWarning ("Fixing broken patient on load");
				return 1f;
			}
            if (GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_SHAMELESS"))
            {
                return 0.5f;
            }
            if (GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_SHY"))
            {
                return 2.0f;
            }
            return 1.0f;
        }

        public void TriggerDeath()
        {
            m_state.m_deathTriggered = true;
        }

        public void SetCollapseOnSymptom(GameDBSymptom symptom)
        {
            m_state.m_collapseSymptom = symptom;
        }

        /// <summary>
        /// Returns false when collapsing is disabled for the level, when no tile with a free 3x3
        /// area is found (a zero vector means none), or when the stored collapse procedure cannot
        /// be reserved. On success nine tiles around the chosen one are reserved, the patient walks
        /// there, the collapse symptom is activated, both stored collapse fields are cleared and
        /// the collapse counters rise before switching to GoingToCollapse.
        /// </summary>
        public bool TryToCollapse()
        {
			if (m_state.m_fromLevelNoCollapse) {
				return false;
			}

            GameDBDepartment emergencyDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            Department department = MapScriptInterface.Instance.GetDepartmentOfType(emergencyDepartment);
            if (m_state.m_labSpecialist != null)
            {
                FreeLabSpecialist();
            }

            Vector2i tileToCollapse = MapScriptInterface.Instance.FindClosestTileWithFree3x3Area(GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex());

            if (tileToCollapse != Vector2i.ZERO_VECTOR)
            {
                ProcedureSceneAvailability availability = GetComponent<ProcedureComponent>().ReserveProcedure(m_state.m_collapseProcedure.Entry, m_entity, GetDepartment(), null,
                    AccessRights.PATIENT_PROCEDURE, m_state.m_collapseProcedure.Entry.DatabaseID.ToString(), true
                );
                if (availability == ProcedureSceneAvailability.AVAILABLE)
                {
                    // Offsets from -1 to 1 on each axis reserve the 3x3 block centred on the tile;
                    // for a tile at (10, 5) that is x 9 to 11 and y 4 to 6.
                    for (int curX = -1; curX <= 1; ++curX)
                    {
                        for (int curY = -1; curY <= 1; ++curY)
                        {
                            MapScriptInterface.Instance.ReserveTile(new Vector2i(tileToCollapse.m_x + curX, tileToCollapse.m_y + curY), m_entity, GetComponent<WalkComponent>().GetFloorIndex());
                        }
                    }
                    GetComponent<WalkComponent>().SetDestination(tileToCollapse, GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
                    // The symptom is activated before m_collapseSymptom is cleared on the next
                    // line, since that field supplies the entry.
                    ActivateCollapseSymptom(m_state.m_collapseSymptom.Entry);
                    m_state.m_collapseSymptom = null;
                    m_state.m_collapseProcedure = null;
                    m_state.m_collapseCount++;
                    m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_clinicCollapsed++;
                    SwitchState(PatientState.GoingToCollapse);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Prepares a collapse without moving the patient. With needsPlaceToCollapse false the
        /// free-area search is skipped and the check passes. The top collapse symptom must lead to
        /// a collapse procedure, and that procedure must be available with free equipment and no
        /// busy staff. On success the survival roll is made, the symptom is activated or added,
        /// m_collapseProcedure is stored for TryToCollapse and m_collapseSymptom is cleared; false
        /// leaves them as they were.
        /// </summary>
        public bool SetupCollapseProcedure(bool needsPlaceToCollapse)
        {
			if (m_state.m_fromLevelNoCollapse) {
				return false;
			}

            GameDBDepartment emergencyDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            Department department = MapScriptInterface.Instance.GetDepartmentOfType(emergencyDepartment);
            if (m_state.m_labSpecialist != null)
            {
                FreeLabSpecialist();
            }
            Vector2i tileToCollapse = Vector2i.ZERO_VECTOR;
            if (needsPlaceToCollapse)
            {
                tileToCollapse = MapScriptInterface.Instance.FindClosestTileWithFree3x3Area(GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex());
            }

            if (tileToCollapse != Vector2i.ZERO_VECTOR || !needsPlaceToCollapse)
            {
                // The symptom set by SetCollapseOnSymptom is passed in, but the condition picks
                // the top collapse symptom, which decides the procedure used below.
                GameDBSymptom collapseSymptom = m_state.m_medicalCondition.GetTopCollapseSymptom(m_state.m_collapseSymptom.Entry);
                if (collapseSymptom.CollapseProcedureRef == null)
                {
                    m_entity.LogError("Collapse symptom doesn't lead to a CollapseProcedureRef: " + m_state.m_collapseSymptom);
                    return false;
                }
                ProcedureSceneAvailability availability = GetComponent<ProcedureComponent>().GetProcedureAvailability(collapseSymptom.CollapseProcedureRef.Entry, m_entity, GetDepartment(), null,
                    AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ONLY_FREE);
                if (ProcedureScene.IsProcedureAvailable(availability) && (availability & ProcedureSceneAvailability.STAFF_BUSY) == 0)
                {
                    m_state.m_watchingNurse = null;

					// Collapses whose stored symptom leads to neither the medium nor the high
					// collapse procedure keep survivability at 100 and do not raise the critical
					// count.
					int survivability = 100;
					if (m_state.m_collapseSymptom.Entry.CollapseProcedureRef.Entry == Database.Instance.GetEntry<GameDBProcedure> ("CONTROL_PROCEDURE_COLLAPSE_MEDIUM") ||
						m_state.m_collapseSymptom.Entry.CollapseProcedureRef.Entry == Database.Instance.GetEntry<GameDBProcedure> ("CONTROL_PROCEDURE_COLLAPSE_HIGH")) {
						// An immortal patient always gets 100. Otherwise the chance comes from
						// COLLAPSE_SURVIVAL indexed by how many critical collapses came before,
						// and drops to 0 once the count reaches the table's length, so the first
						// critical collapse uses entry 0, the second entry 1, and so on.
						survivability = m_state.m_fromLevelImmortal ? 100 : m_state.m_criticalCollapseCount < COLLAPSE_SURVIVAL.Length ? COLLAPSE_SURVIVAL [m_state.m_criticalCollapseCount] : 0;
	                    m_state.m_criticalCollapseCount++;
					}
					WillSuriveCollapse (survivability);
					ActivateOrAddCollapseSymptom (collapseSymptom);
                    if (collapseSymptom.CollapseProcedureRef != null)
                    {
                        m_state.m_collapseProcedure = collapseSymptom.CollapseProcedureRef.Entry;
                    }
                    else
                    {
                        m_entity.LogWarning("Collapse symptom is missing procedure! " + collapseSymptom.DatabaseID);
                    }
                    m_state.m_medicalCondition.UpdatePossibleDiagnoses(m_entity);
                    m_state.m_collapseSymptom = null;
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Random.Range(0, 100) on integers gives 0 to 99, so a survivability of 100 always
		/// survives and 0 never does; at 70 the roll succeeds seven times in ten. The roll happens
		/// only while the patient is still set to survive or when an anesthesiologist is present,
		/// so once a roll fails it stays failed unless an anesthesiologist is present, in which
		/// case the tweakable boost is added first.
		/// </summary>
		public void WillSuriveCollapse(int calculatedSurvivability, bool anestheziologistPresent = false) {
			int survivability = calculatedSurvivability; 
			if (anestheziologistPresent) {
				survivability += Database.Instance.GetEntry<GameDBTweakableInt> ("TWEAKABLE_COLLAPSE_ANESTHEZIOLOGIST_PERCENT_BOOST").Value;
			}

			if (m_state.m_willSurviveCollapse || anestheziologistPresent) {
				m_state.m_willSurviveCollapse = UnityEngine.Random.Range (0, 100) < survivability;
			}
		}

        /// <summary>
        /// Reuses a hidden symptom of this type when the condition has one; otherwise a new symptom
        /// is created and added. Either way it is marked as spawned from collapse and made visible,
        /// and it is active only while no treatment for it is planned.
        /// </summary>
        private void ActivateOrAddCollapseSymptom(GameDBSymptom collapseSymptom)
        {
            Symptom effectiveSymptom = m_state.m_medicalCondition.GetHiddenSymptom(collapseSymptom);
            if (effectiveSymptom == null)
            {
                // The new symptom's spawn time is set 0.005 days before the condition's current
                // age, so it counts as already appeared.
                effectiveSymptom = new Symptom(collapseSymptom, collapseSymptom.Visible, m_state.m_medicalCondition.m_ageDays - 0.005f);
                // CollapseTriggerTimeHours is an offset from the time of symptom's appearance (in hours) to the time when the patient will collapse
                // this offset is in ranged by RiskOfCollapse{Start,End}Hours and is weighted by previously defined percentage of this range ([TWEAKABLE_COLLAPSE_TIME_PERCENT])
                // example 1: TWEAKABLE_COLLAPSE_TIME_PERCENT is 100% - patient's going to collapse at random time between RiskOfCollapseStartHours and RiskOfCollapseEndHours
                // example 2: TWEAKABLE_COLLAPSE_TIME_PERCENT is 50% - patient's going to collapse at random time between RiskOfCollapseStartHours and 50% of RiskOfCollapseEndHours
                // example 3: TWEAKABLE_COLLAPSE_TIME_PERCENT is 0% - patient's going to collapse as soon as she feels the first symptoms
                float elapsedTimeSinceSymptomSpawn = (m_state.m_medicalCondition.m_ageDays - effectiveSymptom.m_spawnTimeDays) * 24;
                // Only symptoms with a positive end of the collapse risk window get a trigger
                // time; otherwise m_collapseTriggerTimeHours keeps whatever the Symptom
                // constructor gave it.
                if (effectiveSymptom.m_symptom.Entry.RiskOfCollapseEndHours > 0.0f)
                {
                    float collapsePercent = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_COLLAPSE_TIME_PERCENT").Value / 100.0f;
                    // Only the offset within the window is scaled by the percent, not the elapsed
                    // time. For example, with elapsed 4, start 2, end 10 and a percent of 50, the
                    // trigger falls between 5 and 9 hours.
                    effectiveSymptom.m_collapseTriggerTimeHours = elapsedTimeSinceSymptomSpawn + UnityEngine.Random.Range(effectiveSymptom.m_symptom.Entry.RiskOfCollapseStartHours, effectiveSymptom.m_symptom.Entry.RiskOfCollapseEndHours) * collapsePercent;
                }
                m_state.m_medicalCondition.m_symptoms.Add(effectiveSymptom);
            }
            effectiveSymptom.m_active = !GetComponent<ProcedureComponent>().HasTreatmentForSymptom(effectiveSymptom.m_symptom.Entry);
            effectiveSymptom.m_fromCollapse = true;
            effectiveSymptom.m_spawned = true;
            effectiveSymptom.m_hidden = false;
        }

        /// <summary>
        /// Unlike ActivateOrAddCollapseSymptom, this only updates a symptom the condition already
        /// has and does nothing when none is found.
        /// </summary>
        private void ActivateCollapseSymptom(GameDBSymptom collapseSymptom)
        {
            Symptom effectiveSymptom = m_state.m_medicalCondition.GetSymptom(collapseSymptom);
            if (effectiveSymptom != null)
            {
                effectiveSymptom.m_active = !GetComponent<ProcedureComponent>().HasTreatmentForSymptom(effectiveSymptom.m_symptom.Entry);
                effectiveSymptom.m_fromCollapse = true;
                effectiveSymptom.m_spawned = true;
                effectiveSymptom.m_hidden = false;
            }
        }

        public int GetBleedingLevel()
        {
            return m_state.m_medicalCondition.m_bleedingLevel;
        }

        /// <summary>
        /// Picks the first text that applies, in this order: sent home (unless heading to the
        /// pharmacy), waiting for the player's guidance, the hospitalization texts, the
        /// hospitalizing prefix when a hospitalization treatment is requested, and finally the
        /// localized patient state name.
        /// </summary>
        public string GetStateDescription()
        {
            if (m_state.m_sentHome && !IsOnWayToPharmacy())
            {
                return StringTable.GetInstance().GetLocalizedText("SENT_HOME");
            }
            if(m_state.m_patientState == PatientState.GoingToDoctor && m_state.m_waitingForPlayer && GetControlMode() == PatientControlMode.PlayerControl)
            {
                return StringTable.GetInstance().GetLocalizedText("TOOLTIP_COLOR_GUIDE_PLAYER");
            }
            else
            {
                HospitalizationComponent hospitalizationComponent = GetComponent<HospitalizationComponent>();
                if (hospitalizationComponent.IsHospitalized())
                {
                    // && binds tighter than ||, so this reads as: no reservation and no bed wait,
                    // or the hospitalization state is Dead, or the patient was sent away, or is
                    // dead.
                    if (hospitalizationComponent.m_state.m_procedureReservationStatus == ProcedureReservationStatus.NONE &&
                       hospitalizationComponent.m_state.m_bedWaitingStatus == BedWaitingStatus.NONE ||
                       hospitalizationComponent.m_state.m_hospitalizationState == HospitalizationState.Dead ||
						m_state.m_sentAway == true || 
						m_entity.GetComponent<BehaviorPatient>().m_entity.GetComponent<HospitalizationComponent>().m_state.m_dead)
                    {
                        // Dead in both the flag and the hospitalization state gives "DEAD" alone;
                        // a dead flag with any other state falls through to "DEAD" followed by
                        // that state's text.
                        if (hospitalizationComponent.m_state.m_dead && hospitalizationComponent.m_state.m_hospitalizationState == HospitalizationState.Dead)
                        {
							return StringTable.GetInstance().GetLocalizedText("DEAD");
                        }

                        // The second key is built from the enum name, so the DeliveredByAmbulance
                        // state looks up "HOSPITALIZED_DeliveredByAmbulance".
                        return StringTable.GetInstance().GetLocalizedText(hospitalizationComponent.m_state.m_dead ? "DEAD" : "HOSPITALIZED") + ", " + StringTable.GetInstance().GetLocalizedText("HOSPITALIZED_" + hospitalizationComponent.m_state.m_hospitalizationState);
                    }
                    if (hospitalizationComponent.m_state.m_procedureReservationStatus != ProcedureReservationStatus.NONE)
                    {
                        return StringTable.GetInstance().GetLocalizedText("HOSPITALIZED") + ", " + StringTable.GetInstance().GetLocalizedText(hospitalizationComponent.m_state.m_procedureReservationStatus.ToString());
                    }
                    if (hospitalizationComponent.m_state.m_bedWaitingStatus != BedWaitingStatus.NONE)
                    {
                        return StringTable.GetInstance().GetLocalizedText("HOSPITALIZED") + ", " + StringTable.GetInstance().GetLocalizedText(hospitalizationComponent.m_state.m_bedWaitingStatus.ToString());
                    }
                }

                if (m_state.m_requestedHospitalizationTreatment != null)
                {
                    return StringTable.GetInstance().GetLocalizedText("HOSPITALIZING") + ", " + StringTable.GetInstance().GetLocalizedText(m_state.m_patientState.ToString());
                }

                return StringTable.GetInstance().GetLocalizedText(m_state.m_patientState.ToString());
            }
        }

        public override bool IsBookmarked()
        {
            return m_state.m_bookmarked;
        }

        /// <summary>
        /// Clears only the doctor's back-reference, and only when it still points to this patient;
        /// m_doctor itself is kept, unlike FreeLabSpecialist, which also clears m_lab specialist
        /// link.
        /// </summary>
        public void FreeDoctor()
        {
            if (m_state.m_doctor != null)
            {
                BehaviorDoctor doctorBehavior = m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>();
                if (doctorBehavior.CurrentPatient == m_entity)
                {
                    doctorBehavior.CurrentPatient = null;
                }
            }
        }

        public void FreeLabSpecialist()
        {
            if (m_state.m_labSpecialist != null)
            {
                BehaviorLabSpecialist labSpecBehavior = m_state.m_labSpecialist.GetEntity().GetComponent<BehaviorLabSpecialist>();
                if (labSpecBehavior.CurrentPatient == m_entity)
                {
                    labSpecBehavior.CurrentPatient = null;
                }
                m_state.m_labSpecialist = null;
            }
        }

        /// <summary>
        /// Hands the patient back to AI control and removes the bookmark. The removal from
        /// BookmarkedCharacterManager runs first whatever the current flags say, so the manager
        /// stays in step with m_bookmarked.
        /// </summary>
        public void SetDoctorControl()
        {
            BookmarkedCharacterManager.Instance.RemoveCharacter(m_entity);
            if (m_state.m_controlMode == PatientControlMode.PlayerControl)
            {
                m_state.m_waitingForPlayer = false;
                m_state.m_controlMode = PatientControlMode.AI;
                GetComponent<SpeechComponent>().HideBubble();
            }
            if (m_state.m_bookmarked)
            {
                BookmarkedCharacterManager.Instance.RemoveCharacter(m_entity);
                m_state.m_bookmarked = false;
                GetComponent<SpeechComponent>().HideBubble();
            }
        }

        /// <summary>
        /// Player control always bookmarks the patient too. The taken-over statistic is counted at
        /// most once per patient thanks to m_wasControled. A hospitalized patient with nothing
        /// planned starts out waiting for the player.
        /// </summary>
        public void SetPlayerControl()
        {
            m_state.m_bookmarked = true;
            m_state.m_controlMode = PatientControlMode.PlayerControl;
			if (!m_state.m_wasControled) {
				m_state.m_wasControled = true;
				PlayerStatistics.Instance.IncrementStatistic ("STAT_TAKEN_OVER");
			}
            if (GetComponent<HospitalizationComponent>().IsHospitalized() && !GetComponent<ProcedureComponent>().HasAnyPlannedProcedures())
                m_state.m_waitingForPlayer = true;
            BookmarkedCharacterManager.Instance.AddBookmarkedCharacter(m_entity);
        }

        /// <summary>
        /// Keeps the patient AI controlled but bookmarked: an unbookmarked AI patient gets
        /// bookmarked, and a player-controlled one returns to AI while keeping the bookmark it
        /// already has.
        /// </summary>
        public void SetOnlyBookmarked()
        {
            if (m_state.m_controlMode == PatientControlMode.AI && !m_state.m_bookmarked)
            {
                m_state.m_bookmarked = true;
                BookmarkedCharacterManager.Instance.AddBookmarkedCharacter(m_entity);
            }
            if (m_state.m_controlMode == PatientControlMode.PlayerControl)
            {
                m_state.m_waitingForPlayer = false;
                m_state.m_controlMode = PatientControlMode.AI;
                GetComponent<SpeechComponent>().HideBubble();
            }
        }
    }
}
