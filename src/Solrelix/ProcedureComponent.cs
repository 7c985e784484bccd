/*
 * Manages one patient's examinations and treatments: it plans them into a persistent queue, rates
 * whether each candidate can be done now, reserves staff and equipment, starts procedure scripts
 * and closes them out once they go idle. The planning methods fill m_examinationAvailability and
 * m_treatmentAvailability by building QUERY procedure scenes. Later selection and planning read
 * those cached maps, so a refresh must run before they are read. Starting a procedure creates an
 * INSTANTIATION scene and a script that is stored as the current script. Update then checks that
 * script and, when it is idle, moves the examination or treatment into the finished lists, updates
 * statistics and destroys the script. Lab sample procedures held in the queue are moved through
 * their states by separate calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix
{
    /// <summary>
    /// Component on a patient entity whose queue state lives entirely in m_state, so saving
    /// GetPersistentData captures planned, active and finished procedures. Many methods fetch
    /// BehaviorPatient and HospitalizationComponent from the same entity and use them without null
    /// checks, so both components must be present.
    /// </summary>
    public class ProcedureComponent : GLib.Component
    {
        /// <summary>
        /// Cached availability for each examination. UpdateAllExaminationsForMedicalCondition
        /// rebuilds it, and SelectExaminationForMedicalCondition and GetAvailableExaminationCount
        /// read it. A value is only as fresh as the last update window that covered its entry.
        /// </summary>
        public readonly FakeMap<GameDBExamination, ProcedureSceneAvailability> m_examinationAvailability =
            new FakeMap<GameDBExamination, ProcedureSceneAvailability>();

        /// <summary>
        /// Cached availability for each treatment, cleared and refilled on every
        /// GetAllTreatmentsForMedicalCondition call. PlanAllTreatments and PlanHospitalization call
        /// that refresh first and then look up treatments and their hospitalizations in this map.
        /// </summary>
        public readonly FakeMap<GameDBTreatment, ProcedureSceneAvailability> m_treatmentAvailability =
            new FakeMap<GameDBTreatment, ProcedureSceneAvailability>();

        /// <summary>
        /// Persistent state returned by GetPersistentData. It holds the procedure queue, the
        /// current and reserved script pointers, the last finished procedure ID, and the
        /// unnecessary-surgery flag that SwitchToNextTreatment sets and Update consumes.
        /// </summary>
        public ProcedureComponentPersistentData m_state;

        /// <summary>
        /// Set by the loading constructor. Cleared when the examination availability is fully
        /// rebuilt or when a rolling update wraps back to index 0.
        /// </summary>
        public bool m_examinationAvailabilityDirty;

        /// <summary>
        /// Raised whenever the examination availability finishes a full rebuild or wraps around.
        /// Nothing in this component lowers it again.
        /// </summary>
        public bool m_examinationAvailabilityUIDirty;

        /// <summary>
        /// Start of the rolling window of examinations that
        /// UpdateAllExaminationsForMedicalCondition re-rates. It advances by
        /// EXAMINATION_UPDATE_STEPS on each call and returns to 0 on a full rebuild or a
        /// wraparound.
        /// </summary>
        private int m_lastUpdatedIndex;

        /// <summary>
        /// Window size for the rolling update: at most this many examinations beyond forceCount are
        /// re-queried per call, which spreads the cost of building query scenes over several calls.
        /// </summary>
        private const int EXAMINATION_UPDATE_STEPS = 5;

        /// <summary>
        /// Static switch for extra warnings when procedures finish; one value is shared by every
        /// instance.
        /// </summary>
        public static bool DEBUG_RESERVATION = false;

        /// <summary>
        /// Fresh component with an empty queue and no running script. Unlike the loading
        /// constructor, it leaves m_examinationAvailabilityDirty at its default of false.
        /// </summary>
        public ProcedureComponent(GLib.Entity entity) : base(entity)
        {
            m_state = new ProcedureComponentPersistentData();
            m_state.m_procedureQueue = new ProcedureQueue();
            m_state.m_currentProcedureScript = null;
        }

        /// <summary>
        /// Loading constructor that takes the saved state object as it is, so the component and its
        /// persisted data are the same instance.
        /// </summary>
        public ProcedureComponent(GLib.Entity parent, ProcedureComponentPersistentData state) : base(parent)
        {
            m_state = state;

            // Marks the examination availability as stale after a load, because the cached maps
            // are not part of the saved state.
            m_examinationAvailabilityDirty = true;

            // When the loaded queue still carries the plain pointer list of planned treatments,
            // each pointer is wrapped in a PlannedTreatmentState with reservation status NONE. The
            // wrapped entries are appended after any states already present.
            if (m_state.m_procedureQueue.m_plannedTreatments != null)
            {
                foreach (GameDBPointer<GameDBTreatment> treatment in m_state.m_procedureQueue.m_plannedTreatments)
                {
                    m_state.m_procedureQueue.m_plannedTreatmentStates.Add(new PlannedTreatmentState()
                    {
                        m_treatment = treatment,
                        m_reservationStatus = ProcedureReservationStatus.NONE
                    });
                }

                // Nulling the list makes the conversion run only once: the next save writes only
                // the state list, so a reload won't append the same treatments again.
                m_state.m_procedureQueue.m_plannedTreatments = null;
            }

            // Same conversion for planned examinations, producing PlannedExaminationState entries
            // with reservation status NONE; the old list is then nulled for the same reason.
            if (m_state.m_procedureQueue.m_plannedExaminations != null)
            {
                foreach (GameDBPointer<GameDBExamination> examination in m_state.m_procedureQueue.m_plannedExaminations)
                {
                    m_state.m_procedureQueue.m_plannedExaminationStates.Add(new PlannedExaminationState()
                    {
                        m_examination = examination,
                        m_reservationStatus = ProcedureReservationStatus.NONE
                    });
                }

                m_state.m_procedureQueue.m_plannedExaminations = null;
            }
        }

        /// <summary>
        /// Returns m_state itself, the same object that every method in this component mutates.
        /// </summary>
        public override object GetPersistentData()
        {
            return m_state;
        }

        /// <summary>
        /// Checks the current procedure script on each call. A script that reports idle is treated
        /// as finished, whether it completed or was switched to IDLE after a failed Activate. All
        /// the bookkeeping below runs once, and then the pointer is cleared.
        /// </summary>
        public override void Update(float deltaTime)
        {
            // Both the pointer and its entity must exist for the idle check. A pointer whose
            // entity is gone is handled by the final branch, which drops it without statistics or
            // equipment cleanup.
            if (m_state.m_currentProcedureScript != null && m_state.m_currentProcedureScript.GetEntity() != null)
            {
                if (m_state.m_currentProcedureScript.GetEntity().IsIdle())
                {
                    // An active examination takes precedence over a treatment. The finished script
                    // is credited to m_activeExamination, which StartExamination or
                    // StartReservedExamination set.
                    if (m_state.m_procedureQueue.m_activeExamination != null)
                    {
                        ExaminationState examinationPointer = new ExaminationState()
                        {
                            m_examination = m_state.m_procedureQueue.m_activeExamination
                        };
                        // The finished record is added before symptoms are uncovered, and the
                        // count returned afterwards is written onto that same object.
                        m_state.m_procedureQueue.m_finishedExaminations.Add(examinationPointer);
                        // Uncovering symptoms is left to BehaviorPatient, which receives the
                        // finished script and returns how many symptoms it revealed.
                        int discoveredSymptoms =
                            m_entity.GetComponent<BehaviorPatient>()
                                .UncoverSymptomsFromLastExamination(
                                    m_state.m_currentProcedureScript
                                        .GetEntity());
                        examinationPointer.m_discoveredSymptoms = discoveredSymptoms;

                        // m_lastProcedureID keeps the database ID of the most recent finished
                        // examination or treatment.
                        m_state.m_lastProcedureID = m_state.m_procedureQueue.m_activeExamination.Entry.DatabaseID;
                        if (DEBUG_RESERVATION)
                        {
                            Debug.LogWarning("Finished examination " + m_state.m_lastProcedureID);
                        }

                        // Once cleared, the examination no longer counts as active for the
                        // candidate filters in GetAllExaminationsForMedicalCondition, which
                        // compare against m_activeExamination.
                        m_state.m_procedureQueue.m_activeExamination = null;

                        // Statistics go to the department of the scene's employee character when
                        // there is one, and that employee's reservation is released by passing an
                        // empty string. Without an employee, the examination is counted for the
                        // patient's department.
                        GLib.Entity employee = m_state.m_currentProcedureScript.GetEntity().m_stateData.m_procedureScene
                            .EmployeeCharacter;

                        if (employee != null)
                        {
                            employee.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity()
                                .m_departmentPersistentData.m_todaysStatistics.m_examinations++;
                            employee.GetComponent<EmployeeComponent>().SetReserved("");
                        }
                        else
                        {
                            m_entity.GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData
                                .m_todaysStatistics.m_examinations++;
                        }
                    }
                    else if (m_state.m_currentProcedureScript.GetEntity().m_stateData.m_treatment != null)
                    {
                        // A script with a treatment in its state data finishes that treatment. The
                        // treatment is read from the script, not from the queue.
                        GameDBTreatment finishedTreatment =
                            m_state.m_currentProcedureScript.GetEntity().m_stateData.m_treatment.Entry;
                        m_state.m_lastProcedureID = finishedTreatment.DatabaseID;
                        if (DEBUG_RESERVATION)
                        {
                            Debug.LogWarning("Finished treatment " + m_state.m_lastProcedureID);
                        }

                        // Completion needs at least one active treatment state. Only the PROCEDURE
                        // and SURGERY types are matched against those states; any other type gets
                        // only its ID recorded.
                        if (m_state.m_procedureQueue.m_activeTreatmentStates.Count > 0)
                        {
                            if (finishedTreatment.TreatmentType == TreatmentType.PROCEDURE
                                || finishedTreatment.TreatmentType == TreatmentType.SURGERY)
                            {
                                // Linear search for the active state of the finished treatment. If
                                // the same treatment is active more than once, the last match is
                                // used.
                                TreatmentState treatmentState = null;
                                foreach (TreatmentState state in m_state.m_procedureQueue.m_activeTreatmentStates)
                                {
                                    if (state.m_treatment == finishedTreatment)
                                    {
                                        treatmentState = state;
                                    }
                                }

                                if (treatmentState != null)
                                {
                                    // Moving the state from active to finished is what
                                    // DidPatientHaveSurgery and AddSurgeryComplicationExaminations
                                    // later read.
                                    m_state.m_procedureQueue.m_finishedTreatmentStates.Add(treatmentState);
                                    m_state.m_procedureQueue.m_activeTreatmentStates.Remove(treatmentState);

                                    // Complications are added only for surgery on patients without
                                    // the m_fromLevelImmortal flag. They receive the employee
                                    // level stored on the script.
                                    if (!m_entity.GetComponent<BehaviorPatient>().m_state.m_fromLevelImmortal &&
                                        finishedTreatment.TreatmentType == TreatmentType.SURGERY)
                                    {
                                        float employeeLevel = m_state.m_currentProcedureScript.GetEntity()
                                            .m_stateData.m_employeeLevel;
                                        m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition
                                            .AddSurgeryComplications(finishedTreatment, employeeLevel);
                                    }
                                }
                                else
                                {
                                    m_entity.LogError("Finished treatment that's not in active list " +
                                                      finishedTreatment.DatabaseID);
                                }

                                // The surgery-only bookkeeping below runs even when no matching
                                // active state was found.
                                if (finishedTreatment.TreatmentType == TreatmentType.SURGERY)
                                {
                                    // Caps elapsed hospitalization time at the prescribed hours
                                    // minus four, converted to real seconds. Example: 10
                                    // prescribed in-game hours give 6 hours' worth of seconds. An
                                    // elapsed value already below that is kept, and a larger one
                                    // is cut down to it.
                                    float hospitalizationTimeAfterSurgery =
                                        DayTime.Instance.IngameTimeHoursToRealTimeSeconds(
                                            m_entity.GetComponent<HospitalizationComponent>().m_state
                                                .m_prescribedHospitalizationTime - 4);
                                    m_entity.GetComponent<HospitalizationComponent>().m_state
                                            .m_elapsedHospitalizationTime =
                                        Mathf.Min(
                                            m_entity.GetComponent<HospitalizationComponent>().m_state
                                                .m_elapsedHospitalizationTime,
                                            hospitalizationTimeAfterSurgery);

                                    // The flag was set by SwitchToNextTreatment when the surgery
                                    // suppressed no symptom. It triggers a notification and a
                                    // charge of 20000 under penalties, then resets, so each
                                    // surgery is charged at most once.
                                    if (m_state.m_lastSurgeryUnnecessary)
                                    {
                                        NotificationManager.GetInstance().AddMessage(
                                            m_entity, "NOTIF_UNNECESSARY_SURGERY", "20 000");
                                        Hospital.Instance.Spend(20000, ExpenseCategory.PENALTIES);
                                        m_state.m_lastSurgeryUnnecessary = false;
                                    }


                                    // Picks the department whose type's surgery specialization
                                    // equals the surgery's first required doctor qualification.
                                    // With several matches the last one in Hospital's list wins;
                                    // with no match, no department statistic changes.
                                    Department department = null;
                                    foreach (var d in Hospital.Instance.m_departments)
                                    {
                                        if (d.m_departmentPersistentData.m_departmentType.Entry.SurgerySpecialization !=
                                            null
                                            && d.m_departmentPersistentData.m_departmentType.Entry
                                                .SurgerySpecialization.Entry ==
                                            finishedTreatment.Procedure.RequiredDoctorQualifications[0].Entry)
                                        {
                                            department = d;
                                        }
                                    }

                                    if (department != null)
                                    {
                                        department.m_departmentPersistentData.m_todaysStatistics.m_surgeries++;
                                        department.m_departmentPersistentData.m_surgeries++;
                                    }


                                    // Bumps the hospital-wide insurance surgery counter and
                                    // re-evaluates insurance requirements immediately.
                                    InsuranceManager.Instance.m_state.m_surgeries++;
                                    InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);
                                }
                                else
                                {
                                    // A finished treatment of the PROCEDURE type counts toward the
                                    // patient's current department.
                                    m_entity.GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData
                                        .m_todaysStatistics.m_treatments++;
                                }
                            }
                        }
                    }
                    else if (DEBUG_RESERVATION)
                    {
                        Debug.LogWarning("Finished procedure script " + m_state.m_currentProcedureScript.GetEntity()
                            .GetType());
                    }

                    // Cleanup order: equipment ownership and patient reservation info are reset
                    // while the script entity still exists. Then the script is removed from
                    // ProcedureManager and destroyed, and finally the pointer is cleared so IsBusy
                    // reports false.
                    m_state.m_currentProcedureScript.GetEntity().ResetOwnerOfEquipment();
                    m_state.m_currentProcedureScript.GetEntity().ResetPatientReservationInfo();
                    ProcedureManager.GetInstance().RemoveScript(m_state.m_currentProcedureScript.GetEntity());
                    m_state.m_currentProcedureScript.GetEntity().Destroy();
                    m_state.m_currentProcedureScript = null;
                }
            }
            else if (m_state.m_currentProcedureScript != null &&
                     !m_state.m_currentProcedureScript.CheckEntity())
            {
                // A script deleted elsewhere is dropped without any finishing bookkeeping, so an
                // active examination stays set in the queue.
                m_state.m_currentProcedureScript = null;
                m_entity.LogWarning("Cancelled deleted procedure script!");
            }
        }

        /// <summary>
        /// Query-only availability for the given patient and doctor with no nurse or lab
        /// specialist. The method returns the scene's rating without creating a script.
        /// </summary>
        public ProcedureSceneAvailability GetProcedureAvailabilty(GameDBProcedure procedure, GLib.Entity patient,
            GLib.Entity doctor, AccessRights accessRights, Room room = null,
            EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE)
        {
            // QUERY scenes only report availability; nothing is reserved or instantiated.
            ProcedureScene procedureScene = ProcedureSceneFactory.CreateProcedureScene(procedure, patient, doctor, null,
                null, accessRights, room, ProcedureSceneType.QUERY, EquipmentListRules.ONLY_FREE);
            return procedureScene.m_availability;
        }

        /// <summary>
        /// Same query with an explicit nurse and lab specialist; the caller's equipment rules are
        /// passed through.
        /// </summary>
        public ProcedureSceneAvailability GetProcedureAvailabilty(GameDBProcedure procedure, GLib.Entity patient,
            GLib.Entity doctor, GLib.Entity nurse, GLib.Entity labSpecialist, AccessRights accessRights,
            Room room = null, EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE)
        {
            ProcedureScene procedureScene = ProcedureSceneFactory.CreateProcedureScene(procedure, patient, doctor, nurse,
                labSpecialist, accessRights, room, ProcedureSceneType.QUERY, equipmentListRules);
            return procedureScene.m_availability;
        }

        /// <summary>
        /// Department-based query: the factory picks staff from the department instead of taking
        /// them as arguments. Staff selection rules are IGNORE and no room is fixed.
        /// </summary>
        public ProcedureSceneAvailability GetProcedureAvailabilty(
            GameDBProcedure procedure,
            GLib.Entity patient,
            Department department,
            AccessRights accessRights,
            EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE
        )
        {
            ProcedureScene procedureScene =
                ProcedureSceneFactory.CreateProcedureScene(procedure, patient, department, null, accessRights,
                    ProcedureSceneType.QUERY, equipmentListRules, StaffSelectionRules.IGNORE);
            return procedureScene.m_availability;
        }

        /// <summary>
        /// Department-based query limited to the given room.
        /// </summary>
        public ProcedureSceneAvailability GetProcedureAvailabilty(
            GameDBProcedure procedure,
            GLib.Entity patient,
            Department department, Room room,
            AccessRights accessRights,
            EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE
        )
        {
            ProcedureScene procedureScene =
                ProcedureSceneFactory.CreateProcedureScene(procedure, patient, department, room, accessRights,
                    ProcedureSceneType.QUERY, equipmentListRules, StaffSelectionRules.IGNORE);
            return procedureScene.m_availability;
        }

        /// <summary>
        /// Department-and-room query that returns only the scene's availability.
        /// </summary>
        public ProcedureSceneAvailability GetProcedureAvailability(
            GameDBProcedure procedure,
            GLib.Entity patient,
            Department department,
            Room room,
            AccessRights accessRights,
            EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE
        )
        {
            ProcedureScene procedureScene =
                ProcedureSceneFactory.CreateProcedureScene(procedure, patient, department, room, accessRights,
                    ProcedureSceneType.QUERY, equipmentListRules, StaffSelectionRules.IGNORE);
            return procedureScene.m_availability;
        }

        /// <summary>
        /// Starts an examination immediately with explicit staff. The script becomes the current
        /// script and the examination becomes the queue's active examination before Activate, so
        /// Update can credit the examination when the script goes idle.
        /// </summary>
        public void StartExamination(
            GameDBExamination examination,
            GLib.Entity patient,
            GLib.Entity doctor,
            GLib.Entity nurse = null,
            GLib.Entity labSpecialist = null,
            AccessRights accessRights = AccessRights.PATIENT_PROCEDURE,
            EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE
        )
        {
            // Each start creates a fresh script for the procedure. The scene built next is
            // attached to it before SetOwnerOfEquipment and Activate run.
            ProcedureScript procedureScript = SolrelixEntityFactory.InstantiateProcedureScript(examination.Procedure);
            procedureScript.Init(96u);
            ProcedureScene procedureScene = ProcedureSceneFactory.CreateProcedureScene(examination.Procedure, patient,
                doctor, nurse ,labSpecialist, accessRights, null, ProcedureSceneType.INSTANTIATION, equipmentListRules);
            procedureScript.m_stateData.m_procedureScene = procedureScene;
            m_state.m_currentProcedureScript = procedureScript;
            m_state.m_procedureQueue.m_activeExamination = examination;
            procedureScript.m_stateData.m_examination = examination;
            procedureScript.SetOwnerOfEquipment();
            // If Activate throws, the script is switched to IDLE rather than left active. Update
            // finalizes any script that reports idle, and the exception is logged and reported to
            // analytics.
            try
            {
                procedureScript.Activate();
            }
            catch (Exception e)
            {
                procedureScript.SwitchState("IDLE");
                m_entity.LogError("Activate failed " + e.Message + "\n" + e.StackTrace);
                AnalyticsManager.Instance.ReportException(e);
            }
        }

        /// <summary>
        /// Department-based variant: the factory chooses staff from the department and no room is
        /// fixed.
        /// </summary>
        public void StartExamination(GameDBExamination examination, GLib.Entity patient, Department department, AccessRights accessRights = AccessRights.PATIENT_PROCEDURE,
            EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE)
        {
            ProcedureScript procedureScript = SolrelixEntityFactory.InstantiateProcedureScript(examination.Procedure);
            procedureScript.Init(96u);
            ProcedureScene procedureScene = ProcedureSceneFactory.CreateProcedureScene(examination.Procedure, patient, department, null , accessRights, ProcedureSceneType.INSTANTIATION, equipmentListRules, StaffSelectionRules.IGNORE);
            procedureScript.m_stateData.m_procedureScene = procedureScene;
            m_state.m_currentProcedureScript = procedureScript;
            m_state.m_procedureQueue.m_activeExamination = examination;
            procedureScript.m_stateData.m_examination = examination;
            procedureScript.SetOwnerOfEquipment();
            try
            {
                procedureScript.Activate();
            }
            catch (Exception e)
            {
                procedureScript.SwitchState("IDLE");
                m_entity.LogError("Activate failed " + e.Message + "\n" + e.StackTrace);
                AnalyticsManager.Instance.ReportException(e);
            }
        }

        /// <summary>
        /// Starts a treatment immediately with a given doctor. Only the script's state data records
        /// the treatment; the queue is not touched here. Completion in Update therefore needs the
        /// treatment to be in the active list, which SwitchToNextTreatment fills.
        /// </summary>
        public void StartTreatment(
            GameDBTreatment treatment,
            GLib.Entity patient,
            GLib.Entity doctor,
            Department department,
            Room room,
            AccessRights accessRights = AccessRights.PATIENT_PROCEDURE,
            EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE
        )
        {
            ProcedureScript procedureScript = SolrelixEntityFactory.InstantiateProcedureScript(treatment.Procedure);
            procedureScript.Init(96u);
            ProcedureScene procedureScene = ProcedureSceneFactory.CreateProcedureScene(treatment.Procedure, patient,
                doctor, null, null, accessRights, room, ProcedureSceneType.INSTANTIATION, equipmentListRules);
            procedureScript.m_stateData.m_procedureScene = procedureScene;
            procedureScript.m_stateData.m_treatment = treatment;
            m_state.m_currentProcedureScript = procedureScript;
            procedureScript.SetOwnerOfEquipment();
            try
            {
                procedureScript.Activate();
            }
            catch (Exception e)
            {
                procedureScript.SwitchState("IDLE");
                m_entity.LogError("Activate failed " + e.Message + "\n" + e.StackTrace);
                AnalyticsManager.Instance.ReportException(e);
            }
        }

        /// <summary>
        /// Department-based treatment start. Unlike the doctor variant, it also assigns the patient
        /// to the selected staff before activation.
        /// </summary>
        public void StartTreatment(
            GameDBTreatment treatment,
            GLib.Entity patient,
            Department department,
            Room room,
            AccessRights accessRights = AccessRights.PATIENT_PROCEDURE,
            EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE
        )
        {
            ProcedureScript procedureScript = SolrelixEntityFactory.InstantiateProcedureScript(treatment.Procedure);
            procedureScript.Init(96u);
            ProcedureScene procedureScene = ProcedureSceneFactory.CreateProcedureScene(treatment.Procedure, patient,
                department, room, accessRights, ProcedureSceneType.INSTANTIATION, EquipmentListRules.ONLY_FREE,
                StaffSelectionRules.IGNORE);
            procedureScript.m_stateData.m_procedureScene = procedureScene;
            procedureScript.m_stateData.m_treatment = treatment;
            m_state.m_currentProcedureScript = procedureScript;
            procedureScript.SetOwnerOfEquipment();
            procedureScript.SetPatientToStaff();
            try
            {
                procedureScript.Activate();
            }
            catch (Exception e)
            {
                procedureScript.SwitchState("IDLE");
                m_entity.LogError("Activate failed " + e.Message + "\n" + e.StackTrace);
                AnalyticsManager.Instance.ReportException(e);
            }
        }

        /// <summary>
        /// Tries to book a procedure without starting it. Only a fully AVAILABLE instantiation
        /// scene leads to a reservation: a script is created in the RESERVED state and stored as
        /// m_reservedProcedureScript. Every doctor, nurse, lab specialist and other employee of the
        /// scene is marked reserved under procedureLocID, and equipment not owned by the patient
        /// passes to the script. Any other availability is returned unchanged and nothing is
        /// reserved.
        /// </summary>
        public ProcedureSceneAvailability ReserveProcedure(GameDBProcedure procedure, GLib.Entity patient,
            Department department, Room room, AccessRights accessRights, string procedureLocID, bool assignProcedureData = true)
        {
            ProcedureScene procedureScene = ProcedureSceneFactory.CreateProcedureScene(procedure, patient, department,
                room, accessRights, ProcedureSceneType.INSTANTIATION, EquipmentListRules.ONLY_FREE,
                StaffSelectionRules.IGNORE);
            if (procedureScene.m_availability == ProcedureSceneAvailability.AVAILABLE)
            {
                ProcedureScript procedureScript = SolrelixEntityFactory.InstantiateProcedureScript(procedure);
                procedureScript.Init(96u);
                procedureScript.m_stateData.m_procedureScene = procedureScene;
                // The state string is written directly instead of through SwitchState. The
                // StartReserved methods later activate the script from this state.
                procedureScript.m_stateData.m_state = "RESERVED";
                // ReserveExamination and ReserveTreatment pass false here and set m_examination or
                // m_treatment themselves once the reservation succeeds.
                if (assignProcedureData)
                {
                    procedureScript.m_stateData.m_procedure = procedure;
                }

                // There is a single reserved-script pointer per patient, and a successful call
                // replaces it.
                m_state.m_reservedProcedureScript = procedureScript;

                foreach (var doctor in procedureScene.m_doctors)
                {
                    doctor.GetEntity().GetComponent<Behavior>().SetReserved(true, procedureLocID, patient);
                }

                foreach (var nurse in procedureScene.m_nurses)
                {
                    nurse.GetEntity().GetComponent<Behavior>().SetReserved(true, procedureLocID, patient);
                }

                if (procedureScene.m_labSpecialist != null)
                {
                    procedureScene.m_labSpecialist.GetEntity().GetComponent<Behavior>().SetReserved(true, procedureLocID, patient);
                }

                foreach (var employee in procedureScene.m_indistinctEmployees)
                {
                    employee.GetEntity().GetComponent<Behavior>().SetReserved(true, procedureLocID, patient);
                }

                foreach (var equipment in procedureScene.m_equipment)
                {
                    // reserve equipment from patient - but if it's the patient's procedure, then leave it
                    if (equipment != null && equipment.GetEntity().Owner != patient)
                    {
                        // Ownership by the script marks the equipment as taken; UnreserveScene
                        // later clears the owner back to null.
                        equipment.GetEntity().Owner = procedureScript;
                    }
                }

                return ProcedureSceneAvailability.AVAILABLE;

            }

            // Outside the editor, or with procedure debugging off, a failure produces no log; only
            // the returned availability reports it.
            if (Application.isEditor &&
                SettingsManager.Instance.m_debugSettings.m_debugProcedures.m_value)
            {
                m_entity.LogWarning("Waiting for procedure because " + procedureScene.DEBUG_GetAvalabilityDescription()); 
            }

            return procedureScene.m_availability;
        }

        /// <summary>
        /// Reserves an examination's procedure using the examination's database ID as the location
        /// ID given to SetReserved, then records the examination on the reserved script. An
        /// exception during reservation is reported as a handled error and turned into
        /// EQUIPMENT_UNAVAILABLE, so callers see an ordinary refusal.
        /// </summary>
        public ProcedureSceneAvailability ReserveExamination(GameDBExamination examination, GLib.Entity patient,
            Department department, Room room, AccessRights accessRights)
        {
            try
            {
                ProcedureSceneAvailability procedureSceneAvailability = ReserveProcedure(examination.Procedure, patient,
                    department, room, accessRights, examination.DatabaseID, false);
                if (procedureSceneAvailability == ProcedureSceneAvailability.AVAILABLE)
                {
                    m_state.m_reservedProcedureScript.GetEntity().m_stateData.m_examination = examination;
                }

                return procedureSceneAvailability;
            }
            catch (Exception)
            {
                string errorType = "Exception when reserving an examination";
                string message = examination.DatabaseID + " script " + examination.Procedure.ProcedureScript;
                AnalyticsManager.Instance.CreateEvent("core.HandledError", "core.ErrorType", errorType, "game.procedure", message);

                m_entity.LogError(errorType);
                return ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
            }
            
        }

        /// <summary>
        /// Treatment counterpart of ReserveExamination without the exception handling, so
        /// exceptions reach the caller.
        /// </summary>
        public ProcedureSceneAvailability ReserveTreatment(GameDBTreatment treatment, GLib.Entity patient,
            Department department, Room room, AccessRights accessRights)
        {
            ProcedureSceneAvailability procedureSceneAvailability = ReserveProcedure(treatment.Procedure, patient,
                department, room, accessRights, treatment.DatabaseID, false);
            if (procedureSceneAvailability == ProcedureSceneAvailability.AVAILABLE)
            {
                m_state.m_reservedProcedureScript.GetEntity().m_stateData.m_treatment = treatment;
            }

            return procedureSceneAvailability;
        }

        /// <summary>
        /// Turns the reservation into the running script. UnreserveScene frees staff, equipment and
        /// room and then hands them back to the script. Only if every staff entity still exists is
        /// the script made current and activated. The reserved pointer is cleared either way, so a
        /// second call has no reserved script to read.
        /// </summary>
        public void StartReservedTreatment(GameDBTreatment treatment)
        {
            ProcedureScript reservedScript = m_state.m_reservedProcedureScript.GetEntity();
            if (UnreserveScene(reservedScript))
            {
                // The script must be in ProcedureManager's list before activation; a missing entry
                // is logged and added back.
                if (!ProcedureManager.GetInstance().m_scriptEntities.Contains(reservedScript))
                {
                    m_entity.LogError("Reserved treatment script was missing in ProcedureManager!");
                    ProcedureManager.GetInstance().m_scriptEntities.Add(reservedScript);
                }

                m_state.m_currentProcedureScript = reservedScript;
                reservedScript.Activate();
            }

            m_state.m_reservedProcedureScript = null;
        }


        /// <summary>
        /// Examination variant that also sets the queue's active examination, so Update credits it
        /// on completion.
        /// </summary>
        public void StartReservedExamination(GameDBExamination examination, GLib.Entity patient)
        {
            ProcedureScript reservedScript = m_state.m_reservedProcedureScript.GetEntity();
            if (UnreserveScene(reservedScript))
            {
                if (!ProcedureManager.GetInstance().m_scriptEntities.Contains(reservedScript))
                {
                    m_entity.LogError("Reserved examination script was missing in ProcedureManager!");
                    ProcedureManager.GetInstance().m_scriptEntities.Add(reservedScript);
                }


                m_state.m_currentProcedureScript = reservedScript;
                m_state.m_procedureQueue.m_activeExamination = examination;
                reservedScript.Activate();
            }

            m_state.m_reservedProcedureScript = null;
        }

        /// <summary>
        /// Generic variant for procedures reserved through ReserveProcedure; no examination or
        /// active-examination bookkeeping happens here.
        /// </summary>
        public void StartReservedProcedure(GameDBProcedure procedure, GLib.Entity patient)
        {
            ProcedureScript reservedScript = m_state.m_reservedProcedureScript.GetEntity();
            if (UnreserveScene(reservedScript))
            {
                if (!ProcedureManager.GetInstance().m_scriptEntities.Contains(reservedScript))
                {
                    m_entity.LogError("Reserved procedure script was missing in ProcedureManager!");
                    ProcedureManager.GetInstance().m_scriptEntities.Add(reservedScript);
                }

                m_state.m_currentProcedureScript = reservedScript;
                reservedScript.Activate();
            }

            m_state.m_reservedProcedureScript = null;
        }

        /// <summary>
        /// Releases the pending reservation without handing anything to the script: with
        /// switchToScript false, UnreserveScene only frees staff, equipment and room. The script is
        /// then removed from ProcedureManager and destroyed. The ProcedureManager clean-up for this
        /// patient runs even when nothing was reserved.
        /// </summary>
        public void CancelReservation()
        {
            if (m_state.m_reservedProcedureScript != null)
            {
                m_entity.GetComponent<ProcedureComponent>().UnreserveScene(m_state.m_reservedProcedureScript.GetEntity(), false);
                ProcedureManager.GetInstance().RemoveScript(m_state.m_reservedProcedureScript.GetEntity());
                m_state.m_reservedProcedureScript.GetEntity().Destroy();
                m_state.m_reservedProcedureScript = null;
            }

            ProcedureManager.GetInstance().DEBUG_ClearScriptsForPatient(m_entity);
        }

        /// <summary>
        /// Releases everything a reserved scene holds and reports whether every staff slot still
        /// had a live entity. A missing staff entity makes it return false and skips the hand-back
        /// step, while equipment and room are released in every case. The StartReserved methods
        /// call it with switchToScript true, and CancelReservation calls it with false.
        /// </summary>
        public bool UnreserveScene(ProcedureScript reservedScript, bool switchToScript = true)
        {
            bool success = true;

            ProcedureScene procedureScene = reservedScript.m_stateData.m_procedureScene;

            foreach (var doctor in procedureScene.m_doctors)
            {
                if (doctor.GetEntity() != null)
                {
                    // A doctor reserved under a different location ID than this script's is only
                    // logged; the reservation is cleared anyway.
                    if (doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_reservedForProcedureLocID !=
                        reservedScript.m_stateData.GetProcedureLocID())
                    {
                        doctor.GetEntity().LogError("Unreserve scene mismatch! (" +
                                                    doctor.GetEntity().GetComponent<EmployeeComponent>().m_state
                                                        .m_reservedForProcedureLocID + " <-- " +
                                                    reservedScript.m_stateData.GetProcedureLocID());
                    }

                    doctor.GetEntity().GetComponent<Behavior>().SetReserved(false);
                }
                else
                {
                    success = false;
                }
            }

            foreach (var nurse in procedureScene.m_nurses)
            {
                if (nurse.GetEntity() != null)
                {
                    nurse.GetEntity().GetComponent<Behavior>().SetReserved(false);
                }
                else
                {
                    success = false;
                }
            }

            foreach (var employee in procedureScene.m_indistinctEmployees)
            {
                if (employee.GetEntity() != null)
                {
                    employee.GetEntity().GetComponent<Behavior>().SetReserved(false);
                }
                else
                {
                    success = false;
                }
            }

            if (procedureScene.m_labSpecialist != null)
            {
                if (procedureScene.m_labSpecialist.GetEntity() != null)
                {
                    procedureScene.m_labSpecialist.GetEntity().GetComponent<Behavior>().SetReserved(false);
                }
                else
                {
                    success = false;
                }
            }


            // Equipment is released by nulling its owner, except equipment owned by this patient
            // entity, which reservation also left alone.
            foreach (var equipment in procedureScene.m_equipment)
            {
                if (equipment != null && equipment.GetEntity().Owner != m_entity)
                {
                    equipment.GetEntity().Owner = null;
                }
            }

            // Clears the room's current procedure owner, provided the room entity still exists.
            if (procedureScene.m_room.GetEntity() != null)
            {   
                procedureScene.m_room.GetEntity().m_roomPersistentData.m_currentProcedureOwner = null;
            }

            // With switchToScript true and all staff present, equipment and the patient are handed
            // straight to the script, which is now the running procedure.
            if (switchToScript && success)
            {
                reservedScript.SetOwnerOfEquipment();
                reservedScript.SetPatientToStaff();
            }
            else if (!success)
            {
                m_entity.LogError("Broken staff in reserved scene, reservation will be cancelled!");
            }

            return success;
        }

        /// <summary>
        /// Starts a procedure whose main character may be staff or a patient. Procedure data and
        /// the patient-to-staff assignment are set only when the main character has a patient or
        /// visitor behavior. No exception handling wraps Activate here.
        /// </summary>
        public void StartProcedure(
            GameDBProcedure procedure,
            GLib.Entity mainCharacter,
            Department department,
            AccessRights accessRights,
            EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE
        )
        {
            ProcedureScript procedureScript = SolrelixEntityFactory.InstantiateProcedureScript(procedure);
            procedureScript.Init(96u);
            ProcedureScene procedureScene =
                ProcedureSceneFactory.CreateProcedureScene(procedure, mainCharacter, department, null, accessRights,
                    ProcedureSceneType.INSTANTIATION, equipmentListRules, StaffSelectionRules.IGNORE);
            procedureScript.m_stateData.m_procedureScene = procedureScene;
            m_state.m_currentProcedureScript = procedureScript;
            procedureScript.SetOwnerOfEquipment();
            if (mainCharacter.GetComponent<BehaviorPatient>() != null || mainCharacter.GetComponent<BehaviorVisitor>() != null)
            {
                m_state.m_currentProcedureScript.GetEntity().m_stateData.m_procedure = procedure;
                procedureScript.SetPatientToStaff();
            }

            procedureScript.Activate();
        }

        /// <summary>
        /// Patient-based start in a given room. It always records the procedure on the script and
        /// assigns the patient to staff before activation.
        /// </summary>
        public void StartProcedure(
            GameDBProcedure procedure,
            GLib.Entity patient,
            Department department,
            Room room,
            AccessRights accessRights,
            EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE
        )
        {
            ProcedureScript procedureScript = SolrelixEntityFactory.InstantiateProcedureScript(procedure);
            procedureScript.Init(96u);
            ProcedureScene procedureScene = ProcedureSceneFactory.CreateProcedureScene(procedure, patient, department,
                room, accessRights, ProcedureSceneType.INSTANTIATION, equipmentListRules,
                StaffSelectionRules.IGNORE);
            procedureScript.m_stateData.m_procedureScene = procedureScene;
            m_state.m_currentProcedureScript = procedureScript;
            procedureScript.SetOwnerOfEquipment();
            m_state.m_currentProcedureScript.GetEntity().m_stateData.m_procedure = procedure;
            procedureScript.SetPatientToStaff();
            procedureScript.Activate();
        }


        /// <summary>
        /// Explicit-staff start that neither records the procedure on the script nor assigns the
        /// patient to staff.
        /// </summary>
        public void StartProcedure(
            GameDBProcedure procedure,
            GLib.Entity patient,
            GLib.Entity doctor,
            GLib.Entity nurse,
            GLib.Entity labSpecialist,
            AccessRights accessRights,
            EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE
        )
        {
            ProcedureScript procedureScript = SolrelixEntityFactory.InstantiateProcedureScript(procedure);
            procedureScript.Init(96u);
            ProcedureScene procedureScene = ProcedureSceneFactory.CreateProcedureScene(procedure, patient, doctor,
                nurse, labSpecialist, accessRights, null, ProcedureSceneType.INSTANTIATION, equipmentListRules);
            procedureScript.m_stateData.m_procedureScene = procedureScene;
            m_state.m_currentProcedureScript = procedureScript;
            procedureScript.SetOwnerOfEquipment();
            procedureScript.Activate();
        }

        /// <summary>
        /// Busy means a current script pointer exists and still resolves to an entity; a reserved
        /// script alone does not count.
        /// </summary>
        public bool IsBusy()
        {
            if (m_state.m_currentProcedureScript == null || m_state.m_currentProcedureScript.GetEntity() == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the ordered list of examinations still worth doing. A dead patient gets only the
        /// autopsy when the pathology entry exists. forceAll returns every eligible database
        /// examination. Otherwise, examinations of the possible diagnoses, plus the interview while
        /// undiagnosed, are sorted by priority and followed by complication checks. The main lists
        /// skip finished, planned and active examinations; complication checks skip only planned
        /// and active ones.
        /// </summary>
        public List<GameDBExamination> GetAllExaminationsForMedicalCondition(MedicalCondition medicalCondition, bool diagnosed, bool forceAll = false)
        {
            List<GameDBExamination> examinations = new List<GameDBExamination>();

            // The autopsy branch turns on when this tweakable entry exists in the database,
            // regardless of its value.
            bool pandemicSpawned = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;

            if (pandemicSpawned &&
                m_entity.GetComponent<BehaviorPatient>().m_entity.GetComponent<HospitalizationComponent>().m_state
                    .m_dead)
            {
                // A patient is dead - schedule autopsy
                GameDBExamination autopsy = Database.Instance.GetEntry<GameDBExamination>("EXM_AUTOPSY");
                if (!m_state.m_procedureQueue.HasFinishedExamination(autopsy) &&
                    !m_state.m_procedureQueue.HasPlannedExamination(autopsy) &&
                    m_state.m_procedureQueue.m_activeExamination != autopsy
                    && !examinations.Contains(autopsy))
                {
                    examinations.Add(autopsy);
                }

                return examinations;
            }

            // forceAll ignores the medical condition. It offers every database examination that is
            // not an observation, not a testing entry, and has required room tags defined.
            if (forceAll)
            {
                foreach (var examination in Database.Instance.GetEntries<GameDBExamination>())
                {
                    if (!m_state.m_procedureQueue.HasFinishedExamination(examination) &&
                        !m_state.m_procedureQueue.HasPlannedExamination(examination) &&
                        m_state.m_procedureQueue.m_activeExamination != examination &&
                        examination.ExaminationType != ExaminationType.OBSERVATION &&
                        !examination.m_isTesting &&
                        examination.Procedure.RequiredRoomTags != null)
                    {
                        examinations.Add(examination);
                    }
                }

                // In this branch, complication examinations are added before sorting, so they are
                // ordered by priority together with the rest.
                AddSurgeryComplicationExaminations(examinations, diagnosed);

                // The collection index is written onto the examination entries themselves, so it
                // holds only until the next call overwrites it.
                for (int i = 0; i < examinations.Count; i++)
                {
                    examinations[i].m_sortingOrder = i;
                }

                // sort by priority, then by the order in which they were collected
                examinations.Sort((examination1, examination2) =>
                {
                    // List.Sort is not stable, so ties on priority are broken by the recorded
                    // collection order. Example: A (priority 2), B (priority 5) and C (priority
                    // 2), collected in that order, sort to B, A, C.
                    if (examination1.Procedure.Priority > examination2.Procedure.Priority)
                    {
                        return -1;
                    }

                    if (examination1.Procedure.Priority < examination2.Procedure.Priority)
                    {
                        return 1;
                    }

                    if (examination1.m_sortingOrder == examination2.m_sortingOrder)
                    {
                        return 0;
                    }

                    return examination1.m_sortingOrder > examination2.m_sortingOrder ? 1 : -1;
                });

                return examinations;
            }

            GameDBExamination interview = Database.Instance.GetEntry<GameDBExamination>("EXM_INTERVIEW");

            // Examinations are gathered from every still-possible diagnosis in diagnosis order,
            // and Contains removes duplicates.
            foreach (PossibleDiagnosis possibleDiagnosis in medicalCondition.m_possibleDiagnoses)
            {
                GameDBMedicalCondition gameDbMedicalCondition = possibleDiagnosis.m_diagnosis.Entry;
                if (gameDbMedicalCondition.Examinations == null)
                {
                    continue;
                }

                foreach (GameDBExamination examination in gameDbMedicalCondition.Examinations)
                {
                    if (!m_state.m_procedureQueue.HasFinishedExamination(examination) &&
                        !m_state.m_procedureQueue.HasPlannedExamination(examination) &&
                        m_state.m_procedureQueue.m_activeExamination != examination &&
                        !examinations.Contains(examination))
                    {
                        // Once the patient is diagnosed, observation examinations are dropped;
                        // before diagnosis they are offered like any other.
                        if (examination.ExaminationType == ExaminationType.OBSERVATION && diagnosed)
                        {
                            continue;
                        }

                        examinations.Add(examination);
                    }
                }
            }

            if (!diagnosed)
            {
                if (!m_state.m_procedureQueue.HasFinishedExamination(interview) &&
                    !m_state.m_procedureQueue.HasPlannedExamination(interview) &&
                    m_state.m_procedureQueue.m_activeExamination != interview &&
                    !examinations.Contains(interview))
                {
                    examinations.Add(interview);
                }
            }

            // Descending priority. Equal priorities compare as 0, and because List.Sort is not
            // stable, their relative order is not guaranteed.
            examinations.Sort((examination1, examination2) =>
            {
                if (examination1.Procedure.Priority > examination2.Procedure.Priority)
                {
                    return -1;
                }

                if (examination1.Procedure.Priority < examination2.Procedure.Priority)
                {
                    return 1;
                }

                return 0;
            });

            // Complication checks are appended after the sort, so they follow every diagnosis
            // examination regardless of priority.
            AddSurgeryComplicationExaminations(examinations, diagnosed);

            return examinations;
        }

        /// <summary>
        /// Appends examinations that uncover complication symptoms of every finished surgery.
        /// Finished status is not checked, so a complication check done before can be offered
        /// again. Planned, active and already listed examinations are skipped.
        /// </summary>
        private void AddSurgeryComplicationExaminations(List<GameDBExamination> examinations, bool diagnosed)
        {
            foreach (TreatmentState treatmentState in m_state.m_procedureQueue.m_finishedTreatmentStates)
            {
                if (treatmentState.m_treatment.Entry.TreatmentType == TreatmentType.SURGERY &&
                    treatmentState.m_treatment.Entry.Procedure.Complications != null)
                {
                    // Add complications that didn't do the checkup yet
                    foreach (GameDBProcedureComplication complication in treatmentState.m_treatment.Entry.Procedure
                        .Complications)
                    {
                        GameDBSymptom symptom = complication.SymptomRef.Entry;
                        foreach (GameDBExamination examination in symptom.Examinations)
                        {
                            if (!m_state.m_procedureQueue.HasPlannedExamination(examination) &&
                                m_state.m_procedureQueue.m_activeExamination != examination &&
                                !examinations.Contains(examination))
                            {
                                // No interview or observation once diagnosed
                                if (examination.ExaminationType != ExaminationType.INTERVIEW &&
                                    examination.ExaminationType != ExaminationType.OBSERVATION || !diagnosed)
                                {
                                    // The condition groups as (not interview and not observation)
                                    // or undiagnosed, so before diagnosis every type passes.
                                    examinations.Add(examination);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes m_examinationAvailability for the current candidate list and returns that same
        /// map. If the candidate count differs from the cache, everything is cleared and rated.
        /// Otherwise only indices up to forceCount, plus a rolling window of
        /// EXAMINATION_UPDATE_STEPS entries, are re-rated. Example with 12 cached examinations and
        /// forceCount -1: after a full rebuild, calls cover 5–9, then 10–11, then the index 15
        /// exceeds 12 and the window returns to 0–4.
        /// </summary>
        public FakeMap<GameDBExamination, ProcedureSceneAvailability> UpdateAllExaminationsForMedicalCondition(
                    MedicalCondition medicalCondition, int forceCount = -1, bool forceAll = false)
        {
            // Diagnosed status comes from the patient's own medical condition, which may differ
            // from the medicalCondition argument used for everything else.
            List<GameDBExamination> examinations = GetAllExaminationsForMedicalCondition(medicalCondition, m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition != null, forceAll);
            bool initialUpdate = false;
            // A changed count is the only trigger for a full rebuild. A list that swaps one
            // examination for another keeps its count and is refreshed through the window.
            if (examinations.Count != m_examinationAvailability.Count)
            {
                m_lastUpdatedIndex = 0;
                m_examinationAvailability.Clear();
                m_examinationAvailabilityDirty = false; // just cleared, so OK for now
                m_examinationAvailabilityUIDirty = true;
                initialUpdate = true;
            }
            else
            {
                m_lastUpdatedIndex += EXAMINATION_UPDATE_STEPS;
                if (m_lastUpdatedIndex > m_examinationAvailability.Count)
                {
                    m_lastUpdatedIndex = 0;
                    m_examinationAvailabilityDirty = false; // just cleared, so OK for now
                    m_examinationAvailabilityUIDirty = true;
                }
            }

            int index = -1;
            foreach (GameDBExamination examination in examinations)
            {
                index++;
                // Indices up to forceCount are re-rated on every call; with the default of -1,
                // only the window applies.
                if (!initialUpdate && index > forceCount)
                {
                    if (index < m_lastUpdatedIndex || index >= m_lastUpdatedIndex + EXAMINATION_UPDATE_STEPS)
                    {
                        continue; // skip examination
                    }
                }

                // Examinations that need speech are rated PATIENT_CAN_NOT_TALK when the patient
                // has a can't-talk symptom, or when any current, planned or active hospitalization
                // is at trauma or ICU level.
                if (examination.PatientNeedsToBeAbleToTalk)
                {
                    HospitalizationLevel hospitalizationLevel = GetHighestHospitalizationLevel();
                    if (medicalCondition.HasCanNotTalkSymptom() || hospitalizationLevel == HospitalizationLevel.TRAUMA ||
                        hospitalizationLevel == HospitalizationLevel.ICU)
                    {
                        m_examinationAvailability.Put(examination, ProcedureSceneAvailability.PATIENT_CAN_NOT_TALK);
                        continue;
                    }
                }

                // With no doctor assigned, the patient counts as qualified and room and staff
                // checks decide. A doctor pointer to a deleted entity is cleared and also leaves
                // this true.
                bool doctorQualified = true;
                if (m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor != null)
                {
                    if (!m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.CheckEntity())
                    {
                        m_entity.LogError("Patient had deleted doctor!");
                        m_entity.GetComponent<BehaviorPatient>().SetDoctor(null);
                    }
                    else
                    {
                        // The doctor is checked against RequiredSkillsToPrescribe when it is
                        // defined, otherwise against RequiredDoctorQualifications.
                        if (examination.Procedure.RequiredSkillsToPrescribe == null)
                        {
                            doctorQualified =
                                m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity()
                                    .GetComponent<EmployeeComponent>()
                                    .HasAnySkill(examination.Procedure.RequiredDoctorQualifications);
                        }
                        else
                        {
                            doctorQualified =
                                m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity()
                                    .GetComponent<EmployeeComponent>()
                                    .HasAnySkill(examination.Procedure.RequiredSkillsToPrescribe);
                        }
                    }
                }
                

                // change original department to the required one, if defined
                // if department was detached - check wards only if available
                Department department = examination.Procedure.DetachedDepartmentRef == null
                    ? m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity()
                    : MapScriptInterface.Instance.GetDepartmentOfType(examination.Procedure.DetachedDepartmentRef
                        .Entry);

                // The fallback lab department applies only when the procedure names one. It
                // replaces a missing department and is also tried when the primary scene query
                // fails.
                Department fallbackDepartment = examination.Procedure.FallbackLabDepartmentRef == null
                    ? null
                    : MapScriptInterface.Instance.GetDepartmentOfType(examination.Procedure
                        .FallbackLabDepartmentRef.Entry);

                if (department == null)
                {
                    department = fallbackDepartment;
                }

                // The condition groups as (no usable department and no fallback) or (a fallback
                // that is closed), and either case is rated STAFF_UNAVAILABLE. A closed primary
                // department with an open fallback passes on to the checks below.
                if ((department == null || department != null && department.IsClosed()) && fallbackDepartment == null || fallbackDepartment != null && fallbackDepartment.IsClosed())
                {
                    m_examinationAvailability.Put(examination, ProcedureSceneAvailability.STAFF_UNAVAILABLE);
                    continue;
                }

                // Equipment must be checked without queue availability, if there is any queue
                // Availability can use script checking availability (ReturnAllReservedEquipment)

                if (doctorQualified)
                {
                    // If the room is not specified, there doesn't need to be any there as staff reservation is handling it
                    if (!department.GetDepartmentType().CanHaveAnyRoom(examination.Procedure.RequiredRoomTags) || (
                        examination.LabTestingExaminationRef != null &&
                        !department.GetDepartmentType().CanHaveAnyRoom(
                            examination.LabTestingExaminationRef.Entry.Procedure.RequiredRoomTags)))
                    {
                        // NOT_AVAILABLE_DEPARTMENT is recorded when the department's type can't
                        // hold a room with the procedure's tags, or with the tags of its lab
                        // testing examination.
                        m_examinationAvailability.Put(examination,
                            ProcedureSceneAvailability.NOT_AVAILABLE_DEPARTMENT);
                    } else if (examination.Procedure.RequiredStatLabQualificationRef != null && examination.Procedure.RequiredRoomTags != null && examination.Procedure.RequiredRoomTags.Length > 0)
                    {
                        // Special logic for diagnostic exams that need tagged staff in the lab department
                        // E.g. resuscitation: It's allowed to reserve it without specifiyng a room browsing the exam in manual selection, 
                        // so it needs to be checked here and also in StaffComponent to correctly resolve the last priority assignment

                        bool success = false;

                        // There are problems in resolving correct lab because department combo may be wrong, so this must be checked in every room of the lab room type
                        GameDBEmployeeRole defaultRole = m_entity.GetComponent<HospitalizationComponent>().IsHospitalized()? Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_LAB_FOR_HOSPITALIZED") : Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_LAB");

                        // Each required room tag is searched for a lab specialist with the stat
                        // lab qualification, first in the department and then in the fallback, and
                        // one hit for any tag is enough. Hospitalized patients use a different
                        // default lab role.
                        foreach (string roomTag in examination.Procedure.RequiredRoomTags)
                        {
                            GLib.Entity foundEmployee = MapScriptInterface.Instance
                        .FindLabSpecialistAssingedToARoomTag(m_entity, department,
                            roomTag, examination.Procedure.RequiredStatLabQualificationRef.Entry, defaultRole, false, Shift.ANY);

                            if (foundEmployee != null)
                            {
                                success = true;
                                break;
                            }

                            // Try in fallback as well
                            if (fallbackDepartment != null)
                            {
                                foundEmployee = MapScriptInterface.Instance
                       .FindLabSpecialistAssingedToARoomTag(m_entity, fallbackDepartment,
                           roomTag, examination.Procedure.RequiredStatLabQualificationRef.Entry, defaultRole, false, Shift.ANY);

                                if (foundEmployee != null)
                                {
                                    success = true;
                                    break;
                                }
                            }
                        }
                        
                        // If no specialist is found for any tag, the result is
                        // STAFF_UNAVAILABLE_LAB and the scene query is skipped.
                        if (!success)
                        {
                            m_examinationAvailability.Put(examination, ProcedureSceneAvailability.STAFF_UNAVAILABLE_LAB);
                            continue;
                        }
                    }

                    // The query uses EquipmentListRules.ANY and ignores staff selection. A failing
                    // result is retried once in the fallback department.
                    ProcedureScene procedureScene = ProcedureSceneFactory.CreateProcedureScene(examination.Procedure,
                        m_entity, department, null, AccessRights.PATIENT_PROCEDURE, ProcedureSceneType.QUERY,
                        EquipmentListRules.ANY, StaffSelectionRules.IGNORE);

                    // Could be in ICU and need to check ICU first
                    if (!ProcedureScene.IsProcedureAvailable(procedureScene.m_availability) && fallbackDepartment != null)
                    {
                        procedureScene = ProcedureSceneFactory.CreateProcedureScene(examination.Procedure,
                        m_entity, fallbackDepartment, null, AccessRights.PATIENT_PROCEDURE, ProcedureSceneType.QUERY,
                        EquipmentListRules.ANY, StaffSelectionRules.IGNORE);
                    }

                    // An available examination that has a lab test takes the lab test's own scene
                    // rating, still queried in the primary department. When the lab test has no
                    // room tags, a specialist search decides instead.
                    if (ProcedureScene.IsProcedureAvailable(procedureScene.m_availability))
                    {
                        if (examination.LabTestingExaminationRef != null)
                        {
                            // Try delivering this procedure to its stat labs
                            if (examination.LabTestingExaminationRef.Entry.Procedure.RequiredRoomTags != null && examination.LabTestingExaminationRef.Entry.Procedure.RequiredRoomTags.Length > 0)
                            {
                                ProcedureScene labProcedureScene = ProcedureSceneFactory.CreateProcedureScene(examination.LabTestingExaminationRef.Entry.Procedure,
                                m_entity, department, null, AccessRights.PATIENT_PROCEDURE, ProcedureSceneType.QUERY,
                                EquipmentListRules.ANY, StaffSelectionRules.IGNORE);

                                m_examinationAvailability.Put(examination, labProcedureScene.m_availability);

                              
                            }
                            else
                            {
                                // if room tags are missing in the lab examination, use the stat lab room type
                                GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_STAT_LAB");
                                // Without room tags, the stat lab room type is searched in the
                                // patient's department. Any specialist found gives AVAILABLE,
                                // otherwise STAFF_UNAVAILABLE_LAB.
                                GameDBEmployeeRole defaultRole = m_entity.GetComponent<HospitalizationComponent>().IsHospitalized()? Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_LAB_FOR_HOSPITALIZED") : Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_LAB");
                                GLib.Entity foundEmployee = MapScriptInterface.Instance
                        .FindLabSpecialistAssingedToARoomType(m_entity, m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(),
                            roomType, examination.LabTestingExaminationRef.Entry.Procedure.RequiredStatLabQualificationRef.Entry, defaultRole, false, Shift.ANY);

                                m_examinationAvailability.Put(examination, (foundEmployee != null)?ProcedureSceneAvailability.AVAILABLE: ProcedureSceneAvailability.STAFF_UNAVAILABLE_LAB);
                                Debug.LogWarning("Stat lab testing " + examination.LabTestingExaminationRef.Entry.DatabaseID + "doesn't have room tags specified, using ROOM_TYPE_STAT_LAB");
                            }

                        }
                        else
                        {
                            m_examinationAvailability.Put(examination, procedureScene.m_availability);
                        }
                    }
                    else
                    {
                        m_examinationAvailability.Put(examination, procedureScene.m_availability);
                    }
                    
                }
                else
                {
                    // An unqualified doctor is told apart from a department that can't prescribe
                    // at all. Example: a required skill listed as the department type's first or a
                    // second doctor specialization gives DOCTOR_CAN_NOT_PRESCRIBE. A skill that no
                    // specialization lists gives NOT_PRESCRIBABLE_DEPARTMENT.
                    BehaviorPatient behaviorPatient = m_entity.GetComponent<BehaviorPatient>();
                    bool cureMissingAny = false;

                    // Prescribing skills are checked when present, otherwise the doctor
                    // qualifications; with neither, the flag stays false.
                    if(examination.Procedure.RequiredSkillsToPrescribe != null)
                    {
                        foreach (DatabaseEntryRef<GameDBSkill> cure in examination.Procedure.RequiredSkillsToPrescribe)
                        {
                            if (cure.Entry == behaviorPatient.GetDepartment().GetDepartmentType().FirstDoctorSpecialization.Entry)
                            {
                                cureMissingAny = true;
                            }

                            foreach (DatabaseEntryRef<GameDBSkill> missing in behaviorPatient.GetDepartment().GetDepartmentType().SecondDoctorSpecializations)
                            {
                                if (cure.Entry == missing.Entry)
                                {
                                    cureMissingAny = true;
                                }
                            }
                        }
                    } else if (examination.Procedure.RequiredDoctorQualifications != null)
                    {
                        // Same logic here, even though required skills to prescribe are the required doctor qualifications
                        foreach (DatabaseEntryRef<GameDBSkill> requiredSkill in examination.Procedure.RequiredDoctorQualifications)
                        {
                            if (requiredSkill.Entry == behaviorPatient.GetDepartment().GetDepartmentType().FirstDoctorSpecialization.Entry)
                            {
                                cureMissingAny = true;
                            }

                            foreach (DatabaseEntryRef<GameDBSkill> missing in behaviorPatient.GetDepartment().GetDepartmentType().SecondDoctorSpecializations)
                            {
                                if (requiredSkill.Entry == missing.Entry)
                                {
                                    cureMissingAny = true;
                                }
                            }
                        }
                    }

                    if (cureMissingAny)
                    {
                        m_examinationAvailability.Put(examination, ProcedureSceneAvailability.DOCTOR_CAN_NOT_PRESCRIBE);
                    }
                    else
                    {
                        m_examinationAvailability.Put(examination, ProcedureSceneAvailability.NOT_PRESCRIBABLE_DEPARTMENT);
                    }
                }
            }

            // The returned map is the component's own cache, so callers see later updates through
            // it.
            return m_examinationAvailability;
        }

        /// <summary>
        /// Picks the next examination to perform. It first advances the availability cache, then
        /// returns the first key, in the cache's key order, rated AVAILABLE, STAFF_BUSY or
        /// EQUIPMENT_BUSY. Examinations whose alternative blocks them are skipped.
        /// </summary>
        public GameDBExamination SelectExaminationForMedicalCondition(
            MedicalCondition medicalCondition,
            Department department,
            Room room,
            bool byPriority = false
        )
        {
            UpdateAllExaminationsForMedicalCondition(medicalCondition);
            // With no possible diagnoses left there is nothing to examine; uncovered symptoms in
            // that state only trigger a warning.
            if (medicalCondition.m_possibleDiagnoses.Count == 0)
            {
                if (medicalCondition.GetNumberOfUncoveredSymptoms() > 0)
                {
                    m_entity.LogWarning(
                        "Invalid symptoms, they don't match any diagnosis!");
                }

                return null; // nothing to examine in this medical condition
            }

            foreach (GameDBExamination examination in m_examinationAvailability.m_keys)
            {
                // no alternative, or alternative examination that is not pending
                if (examination.AlternativeExaminationRef != null)
                {
                    // The condition groups as (alternative planned) or (alternative finished and
                    // no surgery yet), so after a surgery a finished alternative no longer blocks
                    // this examination.
                    if (m_state.m_procedureQueue.HasPlannedExamination(examination.AlternativeExaminationRef.Entry) ||
                        m_state.m_procedureQueue.HasFinishedExamination(examination.AlternativeExaminationRef.Entry) &&
                        !m_state.m_procedureQueue.HadSurgery()) // Post-op complication: must redo examination
                    {
                        continue;
                    }
                }

                // Busy staff or equipment still qualify, so the returned examination may not be
                // startable right away.
                if (m_examinationAvailability[examination] == ProcedureSceneAvailability.AVAILABLE ||
                    m_examinationAvailability[examination] == ProcedureSceneAvailability.STAFF_BUSY ||
                    m_examinationAvailability[examination] == ProcedureSceneAvailability.EQUIPMENT_BUSY)
                {
                    return examination;
                }
            }

            // should never fail, as last resort, there is interview
            return null;
        }

        /// <summary>
        /// Drops planned examinations and treatments that can no longer happen, given the patient's
        /// hospitalization and department.
        /// </summary>
        public void CancelImpossibleProcedures(HospitalizationLevel hospitalizationLevel)
        {
            int examinationIndex = 0;
            // The index advances only when an entry is kept, so RemoveAt never skips the entry
            // that moves into its place.
            while (examinationIndex < m_state.m_procedureQueue.m_plannedExaminationStates.Count)
            {
                PlannedExaminationState plannedExamination =
                    m_state.m_procedureQueue.m_plannedExaminationStates[examinationIndex];

                // change original department to the required one, if defined
                // if department was detached - check wards only if available
                Department department = plannedExamination.m_examination.Entry.Procedure.DetachedDepartmentRef == null
                    ? m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity()
                    : MapScriptInterface.Instance.GetDepartmentOfType(plannedExamination.m_examination.Entry
                        .Procedure.DetachedDepartmentRef.Entry);

                bool onlyInClinic = false;
                // While the patient is hospitalized, any required room tag equal to only_clinic
                // removes the examination outright.
                if (m_entity.GetComponent<HospitalizationComponent>().IsHospitalized())
                {
                    foreach (var tag in plannedExamination.m_examination.Entry.Procedure.RequiredRoomTags)
                    {
                        if (tag == "only_clinic")
                        {
                            onlyInClinic = true;
                        }
                    }
                }

                if (onlyInClinic)
                {
                    m_state.m_procedureQueue.m_plannedExaminationStates.RemoveAt(examinationIndex);
                }
                else if (plannedExamination.m_examination.Entry.LabTestingExaminationRef != null &&
                         !department.GetDepartmentType().CanHaveAnyRoom(
                             plannedExamination.m_examination.Entry.LabTestingExaminationRef.Entry.Procedure
                                 .RequiredRoomTags))
                {
                    examinationIndex++; // must be evaluated in PatientComponent, since the lab procedure to menage this is not alocated yet
                }
                else
                {
                    // An examination flagged CancelWhenTransportedToICUOrTrauma is dropped when
                    // the given level is ICU or trauma. Otherwise it is dropped when
                    // IsProcedureImpossible finds no actual room or an unqualified doctor.
                    bool cancelTransportationToNonIntensiveCare =
                        (hospitalizationLevel == HospitalizationLevel.ICU ||
                         hospitalizationLevel == HospitalizationLevel.TRAUMA) && plannedExamination.m_examination.Entry
                            .CancelWhenTransportedToICUOrTrauma;
                    if (cancelTransportationToNonIntensiveCare ||
                        IsProcedureImpossible(plannedExamination.m_examination.Entry.Procedure, true))
                    {
                        m_state.m_procedureQueue.m_plannedExaminationStates.RemoveAt(examinationIndex);
                    }
                    else
                    {
                        examinationIndex++;
                    }
                }
            }

            // ICU status comes from the patient's current department type, not from the
            // hospitalizationLevel argument.
            bool icu = (m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity().m_departmentPersistentData
                .m_departmentType.Entry == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"));
            int treatmentIndex = 0;
            while (treatmentIndex < m_state.m_procedureQueue.m_plannedTreatmentStates.Count)
            {
                PlannedTreatmentState plannedTreatment =
                    m_state.m_procedureQueue.m_plannedTreatmentStates[treatmentIndex];
                // The condition groups as (not ICU and impossible by department type) or (ICU and
                // CancelWhenTransferredToICU), so in ICU the feasibility check is skipped.
                if (!icu &&
                    IsProcedureImpossible(plannedTreatment.m_treatment.Entry.Procedure, false) ||
                    icu &&
                    plannedTreatment.m_treatment.Entry.CancelWhenTransferredToICU)
                {
                    m_state.m_procedureQueue.m_plannedTreatmentStates.RemoveAt(treatmentIndex);
                }
                else
                {
                    treatmentIndex++;
                }
            }
        }

        /// <summary>
        /// Used for reserving patient during planning of the procedure
        /// </summary>
        /// <param name="procedure"></param>
        /// <param name="checkActualRooms"></param>
        /// <returns></returns>
        private bool IsProcedureImpossible(GameDBProcedure procedure, bool checkActualRooms)
        {
            // Rooms are checked first, then prescribing rights. With checkActualRooms false the
            // question is whether the department type can have a suitable room; with true, a valid
            // existing room must be found. The fallback lab department replaces the primary only
            // when the primary fails, and a failure there returns true. With no doctor assigned,
            // rooms alone decide.
            Department department = procedure.DetachedDepartmentRef == null
                ? m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity()
                : MapScriptInterface.Instance.GetDepartmentOfType(procedure.DetachedDepartmentRef.Entry);
            if (!checkActualRooms)
            {
                if (!department.GetDepartmentType().CanHaveAnyRoom(procedure.RequiredRoomTags) &&
                    procedure.FallbackLabDepartmentRef != null)
                {
                    department =
                        MapScriptInterface.Instance.GetDepartmentOfType(procedure.FallbackLabDepartmentRef.Entry);
                }

                if (!department.GetDepartmentType().CanHaveAnyRoom(procedure.RequiredRoomTags))
                {
                    return true;
                }
            }
            else
            {
                if (MapScriptInterface.Instance.FindValidRoomWithTags(procedure.RequiredRoomTags,
                        department) == null &&
                    procedure.FallbackLabDepartmentRef != null)
                {
                    department =
                        MapScriptInterface.Instance.GetDepartmentOfType(procedure.FallbackLabDepartmentRef.Entry);
                }

                if (MapScriptInterface.Instance.FindValidRoomWithTags(procedure.RequiredRoomTags,
                        department) == null)
                {
                    return true;
                }
            }

            // A doctor is judged by prescribing skills when they are defined, otherwise by doctor
            // qualifications, and lacking them makes the procedure impossible.
            if (m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor != null)
            {
                bool doctorQualifiedToPrescribe;
                if (procedure.RequiredSkillsToPrescribe == null)
                {
                    doctorQualifiedToPrescribe =
                        m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity()
                            .GetComponent<EmployeeComponent>().HasAnySkill(procedure.RequiredDoctorQualifications);
                }
                else
                {
                    doctorQualifiedToPrescribe =
                        m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity()
                            .GetComponent<EmployeeComponent>().HasAnySkill(procedure.RequiredSkillsToPrescribe);
                }


                if (!doctorQualifiedToPrescribe)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds an examination to the plan unless it is already finished; duplicates among planned
        /// entries are left to AddPlannedExamination.
        /// </summary>
        public void PlanExamination(GameDBExamination examination)
        {
            if (!m_state.m_procedureQueue.HasFinishedExamination(examination))
            {
                m_state.m_procedureQueue.AddPlannedExamination(examination);
            }
        }

        /// <summary>
        /// Plans examinations in advance that would reveal risky hidden symptoms of the diagnosed
        /// condition. It then plans checks for complication symptoms of finished surgeries, and
        /// finally removes examinations whose alternative is also planned. Each candidate needs a
        /// doctor with the prescribing or qualification skills and an AVAILABLE or STAFF_BUSY query
        /// scene, and the same again for its lab test if it has one.
        /// </summary>
        public void PlanPreemptiveExaminationsForMedicalCondition(MedicalCondition medicalCondition,
            Department department, Room room, bool force = false)
        {
            // With no hidden symptoms the method returns early, skipping the complication checks
            // and the duplicate pass as well.
            if (medicalCondition.GetNumberOfHiddenSymptoms() == 0)
            {
                return;
            }

            GameDBMedicalCondition diagnosedCondition = medicalCondition.m_diagnosedMedicalCondition.Entry;
            if (diagnosedCondition == null)
            {
                return;
            }

            // The department's threshold of certainty is read here as the discomfort level used by
            // the hazard test below.
            int discomfortLevel = m_entity.GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData
                .m_thresholdOfCertainty;
            foreach (DatabaseEntryRef<GameDBExamination> examination in diagnosedCondition.Examinations)
            {
                // The condition groups as (not finished) or (force and no lab test). force lets
                // non-lab examinations repeat, while lab examinations can't be repeated through
                // force.
                if (!m_state.m_procedureQueue.HasFinishedExamination(examination.Entry) ||
                    force &&
                    examination.Entry.LabTestingExaminationRef == null
                ) // retesting is for now considered as an undesirable effect rather than feature
                {
                    if (!m_state.m_procedureQueue.HasPlannedExamination(examination.Entry))
                    {
                        foreach (GameDBSymptomRules rule in diagnosedCondition.Symptoms)
                        {
                            GameDBSymptom symptom = rule.GameDBSymptomRef.Entry;
                            // A symptom qualifies when its hazard or discomfort is High, or the
                            // threshold is above 33 and either value's integer is at least 3, or
                            // the threshold is above 66. Example: at threshold 50, a symptom with
                            // both values below 3 is skipped; at 70, every symptom qualifies.
                            if (symptom.Hazard == SymptomHazard.High ||
                                symptom.DiscomfortLevel == SymptomHazard.High ||
                                discomfortLevel > 33 && ((int) symptom.DiscomfortLevel >= 3 ||
                                                         (int) symptom.Hazard >= 3) ||
                                discomfortLevel > 66)
                            {
                                // If a hidden symptom can cause problems
                                if (!medicalCondition.HasVisibleSymptom(symptom))
                                {
                                    // An examination matches a symptom when it is one of the
                                    // symptom's examinations or when its lab test is.
                                    foreach (DatabaseEntryRef<GameDBExamination> uncoverCandidate in symptom
                                        .Examinations)
                                    {
                                        // here, examination or symptoms exam are matching by DatabaseEntry, not trying real match because here we are interested only in existence of examinations that addrress certain symptom, and not in available examinations if they are ready useable (may required doctor/staff skills...). Also lab examinations here refer their cousins in real examination.
                                        if (examination.Entry == uncoverCandidate.Entry ||
                                            examination.Entry.LabTestingExaminationRef != null &&
                                            examination.Entry.LabTestingExaminationRef.Entry ==
                                            uncoverCandidate.Entry)
                                        {
                                            // symptom examination is to be conducted
                                            if (!m_state.m_procedureQueue.HasPlannedExamination(examination.Entry))
                                            {
                                                HospitalizationLevel hospitalizationLevel =
                                                    GetHighestHospitalizationLevel();
                                                // Examinations that need speech are skipped for
                                                // patients who can't talk or who are at trauma or
                                                // ICU level, counting planned and active
                                                // hospitalizations.
                                                if ((medicalCondition.HasCanNotTalkSymptom() ||
                                                     hospitalizationLevel == HospitalizationLevel.TRAUMA ||
                                                     hospitalizationLevel == HospitalizationLevel.ICU) &&
                                                    examination.Entry.PatientNeedsToBeAbleToTalk)
                                                {
                                                    continue;
                                                }

                                                // Plan membership is checked again because an
                                                // earlier symptom in this loop may have added this
                                                // examination already.
                                                bool plannedExamination = false;
                                                foreach (PlannedExaminationState plannedExaminationState in
                                                m_state.m_procedureQueue.m_plannedExaminationStates)
                                                {
                                                    if (plannedExaminationState.m_examination.Entry ==
                                                        examination.Entry)
                                                    {
                                                        plannedExamination = true;
                                                        break;
                                                    }
                                                }

                                                if (plannedExamination)
                                                {
                                                    continue;
                                                }

                                                // Unlike the availability update, a missing doctor
                                                // counts as unqualified here, so nothing is planned
                                                // in advance for a patient without a doctor.
                                                bool doctorQualified = false;
                                                if (m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor !=
                                                    null)
                                                {
                                                    if (examination.Entry.Procedure.RequiredSkillsToPrescribe ==
                                                        null)
                                                    {
                                                        doctorQualified =
                                                            m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor
                                                                .GetEntity().GetComponent<EmployeeComponent>()
                                                                .HasAnySkill(examination.Entry.Procedure
                                                                    .RequiredDoctorQualifications);
                                                    }
                                                    else
                                                    {
                                                        doctorQualified =
                                                            m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor
                                                                .GetEntity().GetComponent<EmployeeComponent>()
                                                                .HasAnySkill(examination.Entry.Procedure
                                                                    .RequiredSkillsToPrescribe);
                                                    }
                                                }

                                                if (!doctorQualified)
                                                {
                                                    continue;
                                                }

                                                // A detached department reference overrides the
                                                // passed department, and a null result skips the
                                                // examination.
                                                Department departmentToUse = department;
                                                if (examination.Entry.Procedure.DetachedDepartmentRef != null)
                                                {
                                                    departmentToUse =
                                                        MapScriptInterface.Instance.GetDepartmentOfType(examination
                                                            .Entry.Procedure.DetachedDepartmentRef.Entry);
                                                }

                                                if (departmentToUse != null)
                                                {
                                                    // Queries use IGNORE for both equipment and staff
                                                    // selection, and STAFF_BUSY still counts as
                                                    // plannable.
                                                    ProcedureScene procedureScene =
                                                        ProcedureSceneFactory.CreateProcedureScene(examination.Entry
                                                                .Procedure,
                                                            m_entity, departmentToUse, null,
                                                            AccessRights.PATIENT_PROCEDURE, ProcedureSceneType.QUERY,
                                                            EquipmentListRules.IGNORE, StaffSelectionRules.IGNORE);
                                                    // A result other than AVAILABLE or STAFF_BUSY is
                                                    // retried once in the fallback lab department, if
                                                    // the procedure names one.
                                                    if (procedureScene.m_availability !=
                                                        ProcedureSceneAvailability.AVAILABLE &&
                                                        procedureScene.m_availability !=
                                                        ProcedureSceneAvailability.STAFF_BUSY &&
                                                        examination.Entry.Procedure.FallbackLabDepartmentRef != null)
                                                    {
                                                        Department fallbackDepartment =
                                                            MapScriptInterface.Instance.GetDepartmentOfType(
                                                                examination.Entry.Procedure
                                                                    .FallbackLabDepartmentRef.Entry);
                                                        procedureScene =
                                                            ProcedureSceneFactory.CreateProcedureScene(
                                                                examination.Entry.Procedure,
                                                                m_entity, fallbackDepartment, null,
                                                                AccessRights.PATIENT_PROCEDURE,
                                                                ProcedureSceneType.QUERY,
                                                                EquipmentListRules.IGNORE, StaffSelectionRules.IGNORE);
                                                    }


                                                    if (procedureScene.m_availability ==
                                                        ProcedureSceneAvailability.AVAILABLE ||
                                                        procedureScene.m_availability ==
                                                        ProcedureSceneAvailability.STAFF_BUSY)
                                                    {
                                                        // Planning lab exam?
                                                        if (examination.Entry.LabTestingExaminationRef != null)
                                                        {
                                                            // The lab test is queried in the same department as
                                                            // the examination, not in the fallback.
                                                            ProcedureScene procedureSceneLab =
                                                                ProcedureSceneFactory.CreateProcedureScene(
                                                                    examination.Entry.LabTestingExaminationRef.Entry
                                                                        .Procedure, m_entity,
                                                                    departmentToUse, null,
                                                                    AccessRights.PATIENT_PROCEDURE,
                                                                    ProcedureSceneType.QUERY,
                                                                    EquipmentListRules.IGNORE,
                                                                    StaffSelectionRules.IGNORE);
                                                            if (procedureSceneLab.m_availability ==
                                                                ProcedureSceneAvailability.AVAILABLE ||
                                                                procedureSceneLab.m_availability ==
                                                                ProcedureSceneAvailability.STAFF_BUSY)
                                                            {
                                                                m_state.m_procedureQueue.AddPlannedExamination(
                                                                    examination.Entry);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            m_state.m_procedureQueue.AddPlannedExamination(
                                                                examination.Entry);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // add in post op complications - regardless of the hazard, since they are incidental and in any case
            // if scheduled and unresolved, may steal doctor's time from another patients (plus, would challenge resolution without second round)
            foreach (TreatmentState treatmentState in m_state.m_procedureQueue.m_finishedTreatmentStates)
            {
                // Unlike the first pass, this loop doesn't check whether a complication
                // examination was already finished, only whether it is planned.
                if (treatmentState.m_treatment.Entry.TreatmentType == TreatmentType.SURGERY &&
                    treatmentState.m_treatment.Entry.Procedure.Complications != null)
                {
                    foreach (GameDBProcedureComplication complication in treatmentState.m_treatment.Entry.Procedure
                        .Complications)
                    {
                        GameDBSymptom symptom = complication.SymptomRef.Entry;
                        foreach (GameDBExamination examination in symptom.Examinations)
                        {
                            if (!m_state.m_procedureQueue.HasPlannedExamination(examination))
                            {
                                // change final department to the required one, if defined
                                Department finalDepartment = department;
                                if (examination.Procedure.DetachedDepartmentRef != null)
                                {
                                    finalDepartment = MapScriptInterface.Instance.GetDepartmentOfType(examination
                                        .Procedure.DetachedDepartmentRef.Entry);
                                }


                                // The primary query uses the passed room with ANY equipment rules,
                                // while the fallback retry uses no room and IGNORE equipment
                                // rules.
                                ProcedureScene procedureScene =
                                    ProcedureSceneFactory.CreateProcedureScene(examination.Procedure, m_entity,
                                        finalDepartment, room, AccessRights.PATIENT_PROCEDURE, ProcedureSceneType.QUERY,
                                        EquipmentListRules.ANY, StaffSelectionRules.IGNORE);
                                if (procedureScene.m_availability != ProcedureSceneAvailability.AVAILABLE &&
                                    procedureScene.m_availability != ProcedureSceneAvailability.STAFF_BUSY &&
                                    examination.Procedure.FallbackLabDepartmentRef != null)
                                {
                                    Department fallbackDepartment =
                                        MapScriptInterface.Instance.GetDepartmentOfType(examination.Procedure
                                            .FallbackLabDepartmentRef.Entry);
                                    procedureScene =
                                        ProcedureSceneFactory.CreateProcedureScene(examination.Procedure, m_entity,
                                            fallbackDepartment, null, AccessRights.PATIENT_PROCEDURE,
                                            ProcedureSceneType.QUERY,
                                            EquipmentListRules.IGNORE, StaffSelectionRules.IGNORE);
                                }

                                bool doctorQualified = false;
                                if (m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor != null)
                                {
                                    if (examination.Procedure.RequiredSkillsToPrescribe == null)
                                    {
                                        doctorQualified = m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor
                                            .GetEntity().GetComponent<EmployeeComponent>()
                                            .HasAnySkill(examination.Procedure.RequiredDoctorQualifications);
                                    }
                                    else
                                    {
                                        doctorQualified = m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor
                                            .GetEntity().GetComponent<EmployeeComponent>()
                                            .HasAnySkill(examination.Procedure.RequiredSkillsToPrescribe);
                                    }
                                }

                                if (!doctorQualified)
                                {
                                    continue;
                                }

                                if (procedureScene.m_availability == ProcedureSceneAvailability.AVAILABLE ||
                                    procedureScene.m_availability == ProcedureSceneAvailability.STAFF_BUSY)
                                {
                                    // Planning lab exam?
                                    if (examination.LabTestingExaminationRef != null)
                                    {
                                        // The lab test here is queried in the passed department
                                        // and room, not in the detached or fallback one.
                                        ProcedureScene procedureSceneLab =
                                            ProcedureSceneFactory.CreateProcedureScene(
                                                examination.LabTestingExaminationRef.Entry.Procedure, m_entity,
                                                department, room, AccessRights.PATIENT_PROCEDURE,
                                                ProcedureSceneType.QUERY,
                                                EquipmentListRules.ANY, StaffSelectionRules.IGNORE);

                                        if (procedureSceneLab.m_availability == ProcedureSceneAvailability.AVAILABLE ||
                                            procedureSceneLab.m_availability == ProcedureSceneAvailability.STAFF_BUSY)
                                        {
                                            m_state.m_procedureQueue.AddPlannedExamination(examination);
                                        }
                                    }
                                    else
                                    {
                                        m_state.m_procedureQueue.AddPlannedExamination(examination);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Remove duplicates in planned examinations for alternative exams (e.g. blood & urine sample vs standalone blood sample)
            int plannedExaminationIndex = 0;
            // An examination is removed while its alternative is planned. Example: A names B and B
            // names A, and both are planned. A is removed first; B then stays because A is no
            // longer planned.
            while (plannedExaminationIndex < m_state.m_procedureQueue.m_plannedExaminationStates.Count)
            {
                GameDBExamination plannedExamination =
                    m_state.m_procedureQueue.m_plannedExaminationStates[plannedExaminationIndex].m_examination.Entry;
                if (plannedExamination.AlternativeExaminationRef != null &&
                    m_state.m_procedureQueue.HasPlannedExamination(plannedExamination.AlternativeExaminationRef
                        .Entry))
                {
                    m_state.m_procedureQueue.m_plannedExaminationStates.RemoveAt(plannedExaminationIndex);
                }
                else
                {
                    plannedExaminationIndex++;
                }
            }
        }

        /// <summary>
        /// Rebuilds m_treatmentAvailability for the patient. Candidates are the diagnosis crossed
        /// with visible symptoms, main-symptom treatments, every visible spawned symptom's
        /// treatments in ALL_SYMPTOMS mode, or the diagnosis crossed with visible spawned symptoms
        /// in SEQUENCE mode. GetHospitalizations then adds and rates hospitalization options, and
        /// UpdateTreatmentAvailability rates the rest.
        /// </summary>
        public FakeMap<GameDBTreatment, ProcedureSceneAvailability> GetAllTreatmentsForMedicalCondition(
            MedicalCondition medicalCondition, TreatmentPlanningMode treatmentPlanningMode)
        {
            // The map is cleared first, so the early returns below leave it empty.
            m_treatmentAvailability.Clear();

            List<GameDBTreatment> treatments = new List<GameDBTreatment>();

            GameDBMedicalCondition diagnosedCondition = null;
            if (medicalCondition.m_diagnosedMedicalCondition != null)
            {
                diagnosedCondition = medicalCondition.m_diagnosedMedicalCondition.Entry;
            }

            // A diagnosis without treatments returns the empty map, while an undiagnosed patient
            // carries on.
            if (diagnosedCondition != null && diagnosedCondition.Treatments == null)
            {
                return m_treatmentAvailability;
            }

            // Dead patient can't be treated
            bool pandemicSpawned = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;

            // The dead-patient cut-off turns on when the pathology entry exists, regardless of its
            // value.
            if (pandemicSpawned && m_entity.GetComponent<BehaviorPatient>().m_entity.GetComponent<HospitalizationComponent>().m_state.m_dead)
            {
                return m_treatmentAvailability;
            }


            BehaviorPatient behaviorPatient = m_entity.GetComponent<BehaviorPatient>();
            HospitalizationComponent hospitalizationComponent = m_entity.GetComponent<HospitalizationComponent>();

            // main symptom based ones if diagnosed
            if (diagnosedCondition != null)
            {
                    // A diagnosis treatment is kept only when a visible symptom also lists it and
                    // it is not planned, active, finished or the current hospitalization.
                    foreach (DatabaseEntryRef<GameDBTreatment> gameDbTreatment in diagnosedCondition.Treatments)
                    {
                        foreach (Symptom medicalConditionSymptom in medicalCondition.m_symptoms)
                        {
                            if (medicalConditionSymptom.m_symptom.Entry.Treatments != null)
                            {
                                foreach (DatabaseEntryRef<GameDBTreatment> symptomTreatment in medicalConditionSymptom.m_symptom
                                    .Entry
                                    .Treatments)
                                {
                                    if (!medicalConditionSymptom.m_hidden)
                                    {
                                        GameDBTreatment availableTreatment = gameDbTreatment.Entry;
                                        if (availableTreatment == symptomTreatment.Entry &&
                                            !m_state.m_procedureQueue.HasPlannedTreatment(availableTreatment) &&
                                            !m_state.m_procedureQueue.HasActiveTreatment(availableTreatment) &&
                                            hospitalizationComponent.GetHospitalizationTreatment() !=
                                            availableTreatment &&
                                            !m_state.m_procedureQueue.HasFinishedTreatment(availableTreatment) &&
                                            !treatments.Contains(availableTreatment))
                                        {
                                            treatments.Add(availableTreatment);
                                        }
                                    }
                                }
                            }
                        }

                        // Main symptoms of the diagnosis add their matching treatments even while
                        // hidden.
                        foreach (GameDBSymptomRules rules in medicalCondition.m_diagnosedMedicalCondition.Entry.Symptoms)
                        {
                            // also add hospitalization treatments from main symptoms to choose from, even though symptoms are not visible
                            GameDBSymptom gameDbSymptom = rules.GameDBSymptomRef.Entry;
                            if (gameDbSymptom.IsMainSymptom && gameDbSymptom.Treatments != null)
                            {
                                foreach (DatabaseEntryRef<GameDBTreatment> gameDbMainSymptomTreatment in gameDbSymptom
                                    .Treatments)
                                {
                                    GameDBTreatment availableTreatment = gameDbTreatment.Entry;
                                    if (availableTreatment == gameDbMainSymptomTreatment.Entry &&
                                        !m_state.m_procedureQueue.HasPlannedTreatment(availableTreatment) &&
                                        !m_state.m_procedureQueue.HasActiveTreatment(availableTreatment) &&
                                        hospitalizationComponent.GetHospitalizationTreatment() != availableTreatment &&
                                        !m_state.m_procedureQueue.HasFinishedTreatment(availableTreatment) &&
                                        !treatments.Contains(availableTreatment))
                                    {
                                        treatments.Add(availableTreatment);
                                    }
                                }
                            }
                        }
                    }
            }

            // ALL_SYMPTOMS takes every treatment of every visible spawned symptom, whether or not
            // the diagnosis lists it.
            if (treatmentPlanningMode == TreatmentPlanningMode.ALL_SYMPTOMS)
            {
                // ALL SYMPTOMS - ignore current hospitalization level
                foreach (Symptom medicalConditionSymptom in medicalCondition.m_symptoms)
                {
                    if (medicalConditionSymptom.m_symptom.Entry.Treatments != null)
                    {
                        foreach (DatabaseEntryRef<GameDBTreatment> symptomTreatment in medicalConditionSymptom.m_symptom
                            .Entry
                            .Treatments)
                        {
                            if (!medicalConditionSymptom.m_hidden && medicalConditionSymptom.m_spawned)
                            {
                                GameDBTreatment availableTreatment = symptomTreatment.Entry;
                                if (!m_state.m_procedureQueue.HasPlannedTreatment(availableTreatment) &&
                                    !m_state.m_procedureQueue.HasActiveTreatment(availableTreatment) &&
                                    hospitalizationComponent.GetHospitalizationTreatment() != availableTreatment &&
                                    !m_state.m_procedureQueue.HasFinishedTreatment(availableTreatment) &&
                                    !treatments.Contains(availableTreatment))
                                {
                                    treatments.Add(availableTreatment);
                                }
                            }
                        }
                    }
                }
            }


            // SEQUENCE (only critical) keeps the intersection of diagnosis and visible spawned symptoms. The
            // Hazard filter is applied later in PlanAllTreatments.
            if (treatmentPlanningMode == TreatmentPlanningMode.SEQUENCE && diagnosedCondition != null)
            {
                // only critical are added
                foreach (DatabaseEntryRef<GameDBTreatment> gameDbTreatment in medicalCondition
                    .m_diagnosedMedicalCondition.Entry.Treatments)
                {
                    // SEQUENCE repeats the diagnosis-by-symptom intersection but also requires the
                    // symptom to be spawned.
                    foreach (Symptom medicalConditionSymptom in medicalCondition.m_symptoms)
                    {
                        if (medicalConditionSymptom.m_symptom.Entry.Treatments != null)
                        {
                            foreach (DatabaseEntryRef<GameDBTreatment> symptomTreatment in medicalConditionSymptom.m_symptom
                                .Entry
                                .Treatments)
                            {
                                if (!medicalConditionSymptom.m_hidden && medicalConditionSymptom.m_spawned)
                                {
                                    GameDBTreatment availableTreatment = gameDbTreatment.Entry;
                                    if (availableTreatment == symptomTreatment.Entry &&
                                        !m_state.m_procedureQueue.HasPlannedTreatment(availableTreatment) &&
                                        !m_state.m_procedureQueue.HasActiveTreatment(availableTreatment) &&
                                        hospitalizationComponent.GetHospitalizationTreatment() != availableTreatment &&
                                        !m_state.m_procedureQueue.HasFinishedTreatment(availableTreatment) &&
                                        !treatments.Contains(availableTreatment))
                                    {
                                        treatments.Add(availableTreatment);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Hospitalizations are rated before the rest, since UpdateTreatmentAvailability looks
            // up their entries in the map.
            GetHospitalizations(medicalCondition, hospitalizationComponent, behaviorPatient, treatments);

            UpdateTreatmentAvailability(behaviorPatient, treatments);

            return m_treatmentAvailability;
        }

        /// <summary>
        /// Adds hospitalization candidates and rates every hospitalization-type entry in the list.
        /// Sources are the hospitalizations referenced by planned, active and finished treatments,
        /// the main symptom's first treatment, and the fixed trauma, ICU, high priority, normal and
        /// observation entries. Each is added only when it is not already listed, planned or
        /// active.
        /// </summary>
        private void GetHospitalizations(MedicalCondition medicalCondition,
            HospitalizationComponent hospitalizationComponent, BehaviorPatient behaviorPatient,
                List<GameDBTreatment> treatments)
        {
            // already planned hospitalization
            foreach (PlannedTreatmentState plannedTreatmentState in m_state.m_procedureQueue
                .m_plannedTreatmentStates)
            {
                // Only references from planned treatments are also checked against the current
                // hospitalization; the active and finished loops skip that test.
                if (plannedTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef != null &&
                        !treatments.Contains(plannedTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef.Entry) &&
                        !m_state.m_procedureQueue.HasPlannedTreatment(plannedTreatmentState.m_treatment.Entry
                            .HospitalizationTreatmentRef.Entry) &&
                        !m_state.m_procedureQueue.HasActiveTreatment(plannedTreatmentState.m_treatment.Entry
                            .HospitalizationTreatmentRef.Entry) &&
                        hospitalizationComponent.GetHospitalizationTreatment() != plannedTreatmentState.m_treatment.Entry
                            .HospitalizationTreatmentRef.Entry)
                {
                    treatments.Add(plannedTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef.Entry);
                }
            }

            // ACTIVE ones
            foreach (TreatmentState activeTreatmentState in m_state.m_procedureQueue.m_activeTreatmentStates)
            {
                if (activeTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef != null &&
                        !treatments.Contains(activeTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef
                            .Entry) &&
                        !m_state.m_procedureQueue.HasPlannedTreatment(activeTreatmentState.m_treatment.Entry
                            .HospitalizationTreatmentRef.Entry) &&
                        !m_state.m_procedureQueue.HasActiveTreatment(activeTreatmentState.m_treatment.Entry
                            .HospitalizationTreatmentRef.Entry))
                {
                    treatments.Add(activeTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef.Entry);
                }
            }

            foreach (TreatmentState finishedTreatmentState in m_state.m_procedureQueue
                .m_finishedTreatmentStates)
            {
                if (finishedTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef != null &&
                        !treatments.Contains(
                            finishedTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef.Entry) &&
                        !m_state.m_procedureQueue.HasPlannedTreatment(finishedTreatmentState.m_treatment.Entry
                            .HospitalizationTreatmentRef.Entry) &&
                        !m_state.m_procedureQueue.HasActiveTreatment(finishedTreatmentState.m_treatment.Entry
                            .HospitalizationTreatmentRef.Entry))
                {
                    treatments.Add(finishedTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef.Entry);
                }
            }            

            // hospitalization from main symptom
            if (medicalCondition.m_diagnosedMedicalCondition != null &&
                medicalCondition.m_diagnosedMedicalCondition.Entry.GetMainSymptom().Treatments[0]
                    .Entry.HospitalizationTreatmentRef != null)
            {
                // Only the first treatment of the main symptom is consulted for a hospitalization
                // reference.
                GameDBTreatment symptomTreatment = medicalCondition.m_diagnosedMedicalCondition.Entry
                    .GetMainSymptom().Treatments[0].Entry.HospitalizationTreatmentRef.Entry;
                if (!treatments.Contains(symptomTreatment) &&
                    !m_state.m_procedureQueue.HasPlannedTreatment(symptomTreatment) &&
                    !m_state.m_procedureQueue.HasActiveTreatment(symptomTreatment))
                {
                    treatments.Add(symptomTreatment);
                }
            }

            // this is needed for case where patient is already dead and they need to get hospitalized and trauma hospitalization is not among treatments chosen
            GameDBTreatment hospitalizationTraumaTreatment =
                Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA");
            GameDBTreatment hospitalizationIcuTreatment =
                Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU");
            GameDBTreatment hospitalizationHighPriority =
                Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY");
            GameDBTreatment hospitalizationNormal =
                Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_NORMAL");
            GameDBTreatment hospitalizationObservation =
                Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION");
            // list all possible hospitalizations
            if (medicalCondition.GetWorstKnownHazard(m_state.m_procedureQueue) == SymptomHazard.High ||
                hospitalizationComponent.IsHospitalized())
            {
                // ICU is a candidate only when the worst known hazard is High or the patient is
                // already hospitalized. High priority, trauma and normal are added whenever they
                // are not listed, planned or active, and observation only while the patient is
                // undiagnosed.
                if (!treatments.Contains(hospitalizationIcuTreatment) &&
                    !m_state.m_procedureQueue.HasPlannedTreatment(hospitalizationIcuTreatment) &&
                    !m_state.m_procedureQueue.HasActiveTreatment(hospitalizationIcuTreatment))
                {
                    treatments.Add(hospitalizationIcuTreatment);
                }
            }

            if (!treatments.Contains(hospitalizationHighPriority) &&
                !m_state.m_procedureQueue.HasPlannedTreatment(hospitalizationHighPriority) &&
                !m_state.m_procedureQueue.HasActiveTreatment(hospitalizationHighPriority))
            {
                treatments.Add(hospitalizationHighPriority);
            }

            if(!treatments.Contains(hospitalizationTraumaTreatment) &&
                !m_state.m_procedureQueue.HasPlannedTreatment(hospitalizationTraumaTreatment) &&
                !m_state.m_procedureQueue.HasActiveTreatment(hospitalizationTraumaTreatment))
            {
                treatments.Add(hospitalizationTraumaTreatment);
            }

            if (!treatments.Contains(hospitalizationNormal) &&
                !m_state.m_procedureQueue.HasPlannedTreatment(hospitalizationNormal) &&
                !m_state.m_procedureQueue.HasActiveTreatment(hospitalizationNormal))
            {
                treatments.Add(hospitalizationNormal);
            }

            if (behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null && !treatments.Contains(hospitalizationObservation) &&
                !m_state.m_procedureQueue.HasPlannedTreatment(hospitalizationObservation) &&
                !m_state.m_procedureQueue.HasActiveTreatment(hospitalizationObservation))
            {
                treatments.Add(hospitalizationObservation);
            }



            // Only hospitalization-type entries are rated here; other types in the list are left
            // to UpdateTreatmentAvailability.
            foreach (GameDBTreatment availableTreatment in treatments)
            {

                // change original department to the required one, if defined
                if (availableTreatment.TreatmentType == TreatmentType.HOSPITALIZATION)
                {
                    Department department = behaviorPatient.m_state.m_department.GetEntity();
                    // Normal and high priority hospitalization are refused in the emergency
                    // department with EMERGENCY_NO_HOSPITALIZATION.
                    if (availableTreatment == hospitalizationNormal ||
                        availableTreatment == hospitalizationHighPriority)
                    {
                        if (department.GetDepartmentType() ==
                            Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"))
                        {
                            m_treatmentAvailability.Put(availableTreatment,
                                ProcedureSceneAvailability.EMERGENCY_NO_HOSPITALIZATION);
                            continue;
                        }
                    }
                    
                    // Trauma and observation are checked against the emergency department and ICU
                    // against the ICU department; other hospitalizations use the patient's own
                    // department.
                    if (availableTreatment == hospitalizationTraumaTreatment)
                    {
                        department = MapScriptInterface.Instance.GetDepartmentOfType(
                            Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
                    }
                    else if (availableTreatment == hospitalizationObservation)
                    {
                        department = MapScriptInterface.Instance.GetDepartmentOfType(
                            Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
                    }
                    else if (availableTreatment == hospitalizationIcuTreatment)
                    {
                        department = MapScriptInterface.Instance.GetDepartmentOfType(
                            Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"));
                    }

                    // If no department of the needed type exists, the result is
                    // REQUIRED_HOSPITALIZATION_UNAVAILABLE.
                    if (department == null)
                    {
                        m_treatmentAvailability.Put(availableTreatment,
                            ProcedureSceneAvailability.REQUIRED_HOSPITALIZATION_UNAVAILABLE);
                        continue;
                    }

                    ProcedureSceneAvailability availability = department.CanHospitalize(availableTreatment.Procedure);

                    // Trauma and observation are offered only to patients currently in the
                    // emergency department. Elsewhere they become NOT_AVAILABLE_DEPARTMENT,
                    // whatever CanHospitalize returned.
                    if (availableTreatment == hospitalizationTraumaTreatment && behaviorPatient.GetDepartment()
                            .GetDepartmentType() !=
                            Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"))
                    {
                        availability = ProcedureSceneAvailability.NOT_AVAILABLE_DEPARTMENT;
                    } else if (availableTreatment == hospitalizationObservation && behaviorPatient.GetDepartment()
                            .GetDepartmentType() !=
                            Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"))
                    {
                        availability = ProcedureSceneAvailability.NOT_AVAILABLE_DEPARTMENT;
                    }

                    GameDBTreatment currentHospitalizationTreatment =
                        m_entity.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment();

                    // Status precedence: ALREADY_HOSPITALIZED comes first, when the current
                    // hospitalization's level is equal or higher, or for observation while in
                    // trauma. Next is ICU_ONLY_AFTER_DIAGNOSIS for OnlyAfterDiagnosis entries on
                    // an undiagnosed patient, and otherwise the department result. Example: a
                    // current level equal to the candidate's gives ALREADY_HOSPITALIZED even if
                    // the department could hospitalize.
                    if (currentHospitalizationTreatment != null &&
                                currentHospitalizationTreatment.Procedure.HospitalizationLevel >=
                                availableTreatment.Procedure.HospitalizationLevel)
                    {
                        m_treatmentAvailability.Put(availableTreatment,
                            ProcedureSceneAvailability.ALREADY_HOSPITALIZED);
                    }
                    else if (availableTreatment ==
                            hospitalizationObservation
                            && currentHospitalizationTreatment ==
                            hospitalizationTraumaTreatment)
                    {
                        m_treatmentAvailability.Put(availableTreatment,
                            ProcedureSceneAvailability.ALREADY_HOSPITALIZED);
                    }
                    else if (
                        availableTreatment.OnlyAfterDiagnosis &&
                            medicalCondition.m_diagnosedMedicalCondition == null)
                    {
                        m_treatmentAvailability.Put(availableTreatment,
                                ProcedureSceneAvailability.ICU_ONLY_AFTER_DIAGNOSIS);
                    }
                    else
                    {
                        m_treatmentAvailability.Put(availableTreatment, availability);
                    }
                }
            }
        }

        /// <summary>
        /// Rates every candidate that is not a hospitalization. Surgery is filtered by department
        /// first; then the doctor's skills decide between a scene query and a reason why the
        /// treatment can't be prescribed.
        /// </summary>
        private void UpdateTreatmentAvailability(BehaviorPatient behaviorPatient, List<GameDBTreatment> treatments)
        {
            foreach (GameDBTreatment availableTreatment in treatments)
            {
                if (availableTreatment.TreatmentType == TreatmentType.HOSPITALIZATION)
                {
                    // already evaluated in GetHospitalizations
                    continue;
                }

                // Surgery is refused in the emergency department. In ICU with a diagnosis, the
                // diagnosed condition's department is checked for surgery staff instead of ICU.
                if (availableTreatment.TreatmentType == TreatmentType.SURGERY)
                {
                    if (behaviorPatient.GetDepartment().GetDepartmentType() ==
                        Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"))
                    {
                        m_treatmentAvailability.Put(availableTreatment,
                            ProcedureSceneAvailability.EMERGENCY_NO_SURGERY);
                        continue;
                    }
                    
                    Department department = behaviorPatient.GetDepartment();


                    // If patient is in ICU from insurance department, surgery is rejected to be scheduled here, need to send patient to required department, but only when diagnosed
                    if (availableTreatment.TreatmentType == TreatmentType.SURGERY && behaviorPatient.GetDepartment()
                            .GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU") && behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
                    {
                        department= MapScriptInterface.Instance.GetDepartmentOfType(behaviorPatient.m_state
                            .m_medicalCondition.m_diagnosedMedicalCondition.Entry.DepartmentRef.Entry);
                    }


                    // A missing department, or one without surgery staff validity, gives
                    // STAFF_UNAVAILABLE.
                    if (department == null || !department.m_departmentPersistentData.m_departmentValidity.m_surgeryStaff)
                    {
                        m_treatmentAvailability.Put(availableTreatment,
                            ProcedureSceneAvailability.STAFF_UNAVAILABLE);
                        continue;
                    }
                }

                // Doctor skills are checked only when a doctor is assigned and the patient isn't
                // in ICU; otherwise the doctor counts as qualified.
                bool doctorQualified = true;
                if (behaviorPatient.m_state.m_doctor != null)
                {
                    if (behaviorPatient.GetDepartment().GetDepartmentType() !=
                        Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
                    {
                        if (availableTreatment.Procedure.RequiredSkillsToPrescribe != null)
                        {
                            doctorQualified =
                                behaviorPatient.m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>()
                                    .HasAnySkill(availableTreatment.Procedure.RequiredSkillsToPrescribe);
                        } else if (availableTreatment.Procedure.RequiredDoctorQualifications != null)
                        {
                            doctorQualified =
                                behaviorPatient.m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>()
                                    .HasAnySkill(availableTreatment.Procedure.RequiredDoctorQualifications);
                        } else
                        {
                            m_entity.LogWarning("Missing required doctor qualifications for " + availableTreatment.DatabaseID);
                        }
                    }
                }

                if (doctorQualified)
                {
                    // change original department to the required one, if defined, but only when diagnosed - default diagnosis is used in doctor specializations 
                    if (availableTreatment.TreatmentType == TreatmentType.SURGERY && behaviorPatient.GetDepartment()
                            .GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
                    {
                        // ICU surgery is queried in the diagnosed condition's department. Without
                        // a diagnosis or without that department, no entry is put for the surgery.
                        if (behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
                        {
                            Department diagnosedDepartment = MapScriptInterface.Instance.GetDepartmentOfType(
                                behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DepartmentRef
                                    .Entry);
                            if (diagnosedDepartment != null)
                            {
                                ProcedureScene procedureScene = ProcedureSceneFactory.CreateProcedureScene(
                                    availableTreatment.Procedure,
                                    m_entity, diagnosedDepartment, null, AccessRights.PATIENT_PROCEDURE,
                                    ProcedureSceneType.QUERY, EquipmentListRules.ANY, StaffSelectionRules.IGNORE);
                                m_treatmentAvailability.Put(availableTreatment, procedureScene.m_availability);
                            }
                        }
                    }
                    else
                    {
                        Department department = availableTreatment.Procedure.DetachedDepartmentRef == null
                            ? m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity()
                            : MapScriptInterface.Instance.GetDepartmentOfType(availableTreatment.Procedure
                                .DetachedDepartmentRef.Entry);

                        // A detached or patient department of the DPT_DEFAULT type is replaced by
                        // the emergency department.
                        if (department != null && department.GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_DEFAULT"))
                        {
                            department = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
                        }

                        GameDBTreatment availableTreatmentHospitalization =
                            availableTreatment.HospitalizationTreatmentRef != null
                                ? availableTreatment.HospitalizationTreatmentRef.Entry
                                : null;
                        // A treatment allowed with any hospitalization, on a patient who is
                        // already hospitalized, is rated by its own scene and its
                        // hospitalization's rating is ignored. Otherwise, a hospitalization rated
                        // unavailable for any reason except ALREADY_HOSPITALIZED blocks the
                        // treatment with TREATMENT_HOSPITALIZATION_UNAVAILABLE.
                        if (availableTreatmentHospitalization != null &&
                            availableTreatment.AllowedWithAnyHospitalization &&
                            m_entity.GetComponent<HospitalizationComponent>()
                                .GetHospitalizationTreatment() != null)
                        {
                            // Surgery does not require patient hospitalization when patient is already in different hospitalization.
                            ProcedureScene procedureScene = ProcedureSceneFactory.CreateProcedureScene(
                                availableTreatment.Procedure,
                                m_entity, department, null, AccessRights.PATIENT_PROCEDURE,
                                ProcedureSceneType.QUERY, EquipmentListRules.ANY, StaffSelectionRules.IGNORE);
                            m_treatmentAvailability.Put(availableTreatment, procedureScene.m_availability);
                        } else if (availableTreatmentHospitalization != null &&
                                   !ProcedureScene.IsProcedureAvailable(
                                       m_treatmentAvailability[availableTreatmentHospitalization]) &&
                                   m_treatmentAvailability[availableTreatmentHospitalization] !=
                                   ProcedureSceneAvailability.ALREADY_HOSPITALIZED)
                        {
                            m_treatmentAvailability.Put(availableTreatment,
                                ProcedureSceneAvailability.TREATMENT_HOSPITALIZATION_UNAVAILABLE);
                        }
                        else
                        {
                            ProcedureScene procedureScene = ProcedureSceneFactory.CreateProcedureScene(
                                availableTreatment.Procedure,
                                m_entity, department, null, AccessRights.PATIENT_PROCEDURE, ProcedureSceneType.QUERY,
                                EquipmentListRules.ANY, StaffSelectionRules.IGNORE);
                            m_treatmentAvailability.Put(availableTreatment, procedureScene.m_availability);
                        }
                    }
                }
                else
                {
                    // Same specialization test as for examinations: a missing skill that the
                    // department type specializes in gives DOCTOR_CAN_NOT_PRESCRIBE, otherwise
                    // NOT_PRESCRIBABLE_DEPARTMENT.
                    bool cureMissingAny = false;

                    // Doctor has no desired skills to prescribe
                    if (availableTreatment.Procedure.RequiredSkillsToPrescribe != null)
                    {
                        foreach (DatabaseEntryRef<GameDBSkill> cure in availableTreatment.Procedure
                            .RequiredSkillsToPrescribe)
                        {
                            if (cure.Entry == behaviorPatient.GetDepartment().GetDepartmentType()
                                    .FirstDoctorSpecialization.Entry)
                            {
                                cureMissingAny = true;
                            }

                            foreach (DatabaseEntryRef<GameDBSkill> missing in behaviorPatient.GetDepartment()
                                .GetDepartmentType().SecondDoctorSpecializations)
                            {
                                if (cure.Entry == missing.Entry)
                                {
                                    cureMissingAny = true;
                                }
                            }
                        }
                    }
                    else if (availableTreatment.Procedure.RequiredDoctorQualifications != null)
                    {
                        foreach (DatabaseEntryRef<GameDBSkill> missing in availableTreatment.Procedure
                            .RequiredDoctorQualifications)
                        {
                            if (missing.Entry == behaviorPatient.GetDepartment().GetDepartmentType()
                                    .FirstDoctorSpecialization.Entry)
                            {
                                cureMissingAny = true;
                            }

                            foreach (DatabaseEntryRef<GameDBSkill> cure in behaviorPatient.GetDepartment()
                                .GetDepartmentType().SecondDoctorSpecializations)
                            {
                                if (missing.Entry == cure.Entry)
                                {
                                    cureMissingAny = true;
                                }
                            }
                        }
                    }
                    

                    if (cureMissingAny)
                    {
                        m_treatmentAvailability.Put(availableTreatment,
                            ProcedureSceneAvailability.DOCTOR_CAN_NOT_PRESCRIBE);
                    }
                    else
                    {
                        m_treatmentAvailability.Put(availableTreatment,
                            ProcedureSceneAvailability.NOT_PRESCRIBABLE_DEPARTMENT);
                    }
                }
            }
        }

        /// <summary>
        /// Finished examinations are appended in completion order, so the last element is the most
        /// recent.
        /// </summary>
        public GameDBExamination GetLastFinishedExamination()
        {
            if (m_state.m_procedureQueue.m_finishedExaminations.Count > 0)
            {
                return m_state.m_procedureQueue.m_finishedExaminations[
                    m_state.m_procedureQueue.m_finishedExaminations.Count - 1].m_examination.Entry;
            }

            return null;
        }

        /// <summary>
        /// The last finished treatment may also be a hospitalization added by
        /// AddFinishedHospitalization or an IV moved by FinishIntravenousTreatments.
        /// </summary>
        public GameDBTreatment GetLastFinishedTreatment()
        {
            if (m_state.m_procedureQueue.m_finishedTreatmentStates.Count > 0)
            {
                return m_state.m_procedureQueue.m_finishedTreatmentStates[
                    m_state.m_procedureQueue.m_finishedTreatmentStates.Count - 1].m_treatment.Entry;
            }

            return null;
        }

        /// <summary>
        /// True once any treatment is planned, active or finished.
        /// </summary>
        public bool TreatmentsStarted()
        {
            return m_state.m_procedureQueue.m_plannedTreatmentStates.Count > 0
                   || m_state.m_procedureQueue.m_activeTreatmentStates.Count > 0
                   || m_state.m_procedureQueue.m_finishedTreatmentStates.Count > 0;
        }


        /// <summary>
        /// Plans treatments from a freshly rebuilt availability map. Undiagnosed ambulance patients
        /// first get emergency treatments. Then each available treatment is planned for the main
        /// symptom (unless onlyCritical) and for matching symptoms, together with its
        /// hospitalization whenever that is available. With canFail true the result is always
        /// PLANNED; otherwise success needs the main symptom treated.
        /// </summary>
        public TreatmentPlanningResult PlanAllTreatments(
            MedicalCondition medicalCondition,
            bool canFail,
            bool onlyCritical
        )
        {
            // onlyCritical selects SEQUENCE mode, otherwise ALL_SYMPTOMS.
            GetAllTreatmentsForMedicalCondition(
                medicalCondition,
                onlyCritical ? TreatmentPlanningMode.SEQUENCE : TreatmentPlanningMode.ALL_SYMPTOMS
            );

            bool mainSymptomTreated = false;
            // Remembers a treatment that couldn't be planned because its hospitalization is
            // unavailable while the patient isn't hospitalized. It names the notification when
            // nothing else gets planned.
            GameDBTreatment hospitalizationAvoidingTreatment = null;
            GameDBSymptom mainSymptom = medicalCondition.m_diagnosedMedicalCondition != null
                ? medicalCondition.m_diagnosedMedicalCondition.Entry.GetMainSymptom()
                : null;

            // Ambulance patients who are undiagnosed and haven't visited emergency get emergency
            // department treatments for their active visible symptoms.
            bool emergencyAmbulancyPatient = medicalCondition.m_diagnosedMedicalCondition == null &&
                                             m_entity.GetComponent<HospitalizationComponent>().m_state
                                                 .m_deliveredByAmbulance &&
                                             !m_entity.GetComponent<HospitalizationComponent>().m_state.m_visitedEmergency;
            if (emergencyAmbulancyPatient)
            {
                // Under player control, only the hospitalization part is planned, not the
                // emergency treatment itself.
                bool onlyMainSymptomalTreatment =
                    m_entity.GetComponent<BehaviorPatient>().GetControlMode() ==
                    PatientControlMode.PlayerControl;
                foreach (DatabaseEntryRef<GameDBTreatment> emergencyTreatment in Database.Instance
                    .GetEntry<GameDBDepartment>("DPT_EMERGENCY").EmergencyTreatments)
                {
                    foreach (Symptom symptom in medicalCondition.m_symptoms)
                    {
                        if (symptom.m_active && !symptom.m_hidden && symptom.m_symptom.Entry.Treatments != null)
                        {
                            foreach (DatabaseEntryRef<GameDBTreatment> treatmentDependency in symptom.m_symptom.Entry
                                .Treatments)
                            {
                                if (treatmentDependency.Entry == emergencyTreatment.Entry)
                                {
                                    GameDBTreatment hospitalizationTreatment =
                                        emergencyTreatment.Entry.HospitalizationTreatmentRef != null
                                            ? emergencyTreatment.Entry.HospitalizationTreatmentRef.Entry
                                            : null;

                                    // The condition groups as: no hospitalization needed, or
                                    // already hospitalized at an equal or higher level, or the
                                    // hospitalization itself is available.
                                    bool hospitalizationTreatmentAvailable = hospitalizationTreatment == null ||
                                                                             m_entity.GetComponent<HospitalizationComponent>()
                                                                                     .IsHospitalized() &&
                                                                             (int) m_entity
                                                                                 .GetComponent<HospitalizationComponent>()
                                                                                 .GetHospitalizationTreatment()
                                                                                 .Procedure.HospitalizationLevel >=
                                                                             (int) hospitalizationTreatment.Procedure
                                                                                 .HospitalizationLevel ||
                                                                             ProcedureScene
                                                                                 .IsProcedureAvailable(m_treatmentAvailability[
                                                                                     hospitalizationTreatment]);
                                    bool emergencyTreatmentAvailable =
                                        ProcedureScene.IsProcedureAvailable(
                                            m_treatmentAvailability[emergencyTreatment.Entry]);
                                    if (hospitalizationTreatmentAvailable &&
                                        emergencyTreatmentAvailable && !IsAlreadyDone(emergencyTreatment.Entry))
                                    {
                                        if (hospitalizationTreatment != null && ProcedureScene.IsProcedureAvailable(
                                                m_treatmentAvailability[hospitalizationTreatment]))
                                        {
                                            m_state.m_procedureQueue.AddPlannedTreatment(hospitalizationTreatment);
                                        }

                                        if (!onlyMainSymptomalTreatment)
                                        {
                                            m_state.m_procedureQueue.AddPlannedTreatment(emergencyTreatment.Entry);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Check if any of these available treatments treat a currently inactive or a main symptom - add those to treatment queue
            foreach (GameDBTreatment availableTreatment in m_treatmentAvailability.m_keys)
            {
                // First, try adding main treatment (skip on critical)
                if (mainSymptom != null && mainSymptom.Treatments != null && !onlyCritical)
                {
                    // missing main symptom - is there are symptom that is among the possible ones but isn't spawned?
                    if (medicalCondition.GetSymptom(mainSymptom) != null &&
                        !medicalCondition.GetSymptom(mainSymptom).m_active)
                    {
                        // A main symptom that is present but inactive counts as treated without
                        // anything being planned.
                        mainSymptomTreated = true; // Assume treated
                    }

                    foreach (DatabaseEntryRef<GameDBTreatment> symptomTreatment in mainSymptom.Treatments)
                    {
                        if (symptomTreatment.Entry == availableTreatment)
                        {
                            GameDBTreatment hospitalizationTreatment = availableTreatment.HospitalizationTreatmentRef !=
                                                                       null
                                ? availableTreatment.HospitalizationTreatmentRef.Entry
                                : null;

                            if (IsAlreadyDone(availableTreatment))
                            {
                                mainSymptomTreated = true;
                            }
                            else
                            {
                                if (ProcedureScene.IsProcedureAvailable(m_treatmentAvailability[availableTreatment]))
                                {
                                    // The treatment can go ahead when it needs no hospitalization,
                                    // or the patient is hospitalized and it is allowed with any
                                    // hospitalization, or the current level is at least the needed
                                    // one, or the needed hospitalization is available. That
                                    // hospitalization is queued just ahead of the treatment
                                    // whenever it is available.
                                    if (hospitalizationTreatment == null ||
                                        m_entity.GetComponent<HospitalizationComponent>()
                                            .IsHospitalized() && availableTreatment.AllowedWithAnyHospitalization ||
                                        m_entity.GetComponent<HospitalizationComponent>()
                                            .IsHospitalized() && (int) m_entity
                                            .GetComponent<HospitalizationComponent>()
                                            .GetHospitalizationTreatment().Procedure
                                            .HospitalizationLevel >=
                                        (int) hospitalizationTreatment.Procedure.HospitalizationLevel ||
                                        ProcedureScene.IsProcedureAvailable(
                                            m_treatmentAvailability[hospitalizationTreatment]))
                                    {
                                        if (hospitalizationTreatment != null &&
                                            ProcedureScene.IsProcedureAvailable(
                                                m_treatmentAvailability[hospitalizationTreatment]))
                                        {
                                            m_state.m_procedureQueue.AddPlannedTreatment(hospitalizationTreatment);
                                        }

                                        m_state.m_procedureQueue.AddPlannedTreatment(availableTreatment);
                                        mainSymptomTreated = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Second pass over every symptom that lists this treatment: visible symptoms, and
                // the main symptom even when hidden.
                foreach (Symptom symptom in medicalCondition.m_symptoms)
                {

                    if (symptom.m_symptom.Entry.Treatments != null)
                    {
                        foreach (DatabaseEntryRef<GameDBTreatment> symptomTreatment in symptom.m_symptom
                            .Entry.Treatments)
                        {
                            // skip non critical symptoms here, they would not yield hospitalization planning for critical symptom treatment and they were already paid attention to above
                            if (onlyCritical && symptom.m_symptom.Entry.Hazard != SymptomHazard.High)
                            {
                                continue;
                            }

                            // but treat main symptoms for which it was attempted earlier to be satisfied, true planning will happen only if necessary or possible
                                if (!symptom.m_hidden || symptom.m_symptom.Entry == mainSymptom)
                            {
                                if (symptomTreatment.Entry == availableTreatment)
                                {
                                    GameDBTreatment hospitalizationTreatment =
                                        availableTreatment.HospitalizationTreatmentRef != null
                                            ? availableTreatment.HospitalizationTreatmentRef.Entry
                                            : null;


                                    if (IsAlreadyDone(availableTreatment))
                                    {
                                        if (symptom.m_symptom.Entry ==
                                            mainSymptom)
                                        {
                                            mainSymptomTreated = true;
                                        }
                                    }
                                    else
                                    {
                                        if (ProcedureScene.IsProcedureAvailable(
                                            m_treatmentAvailability[availableTreatment]))
                                        {
                                            if (hospitalizationTreatment == null ||
                                                m_entity.GetComponent<HospitalizationComponent>()
                                                    .IsHospitalized() && availableTreatment.AllowedWithAnyHospitalization ||
                                                m_entity.GetComponent<HospitalizationComponent>()
                                                    .IsHospitalized() && (int) m_entity.GetComponent<HospitalizationComponent>()
                                                    .GetHospitalizationTreatment().Procedure.HospitalizationLevel >=
                                                (int) hospitalizationTreatment.Procedure.HospitalizationLevel ||
                                                ProcedureScene.IsProcedureAvailable(
                                                    m_treatmentAvailability[hospitalizationTreatment]))

                                            {
                                                // Critical planning for patients other than
                                                // emergency ambulance patients uses front insertion.
                                                // Treatments for symptoms with a collapse trigger go
                                                // to the front and others to the back, and an
                                                // available hospitalization is then inserted at the
                                                // front. Example: queue [X], collapse treatment T
                                                // with hospitalization H gives [H, T, X].
                                                if (onlyCritical &&
                                                    !emergencyAmbulancyPatient)
                                                {
                                                    if (symptom.m_collapseTriggerTimeHours > 0)
                                                    {
                                                        m_state.m_procedureQueue.InsertPlannedTreatmentToFront(
                                                            availableTreatment);
                                                    }
                                                    else
                                                    {
                                                        m_state.m_procedureQueue.AddPlannedTreatment(
                                                            availableTreatment);
                                                    }

                                                    if (hospitalizationTreatment != null
                                                        && ProcedureScene.IsProcedureAvailable(
                                                            m_treatmentAvailability[
                                                                hospitalizationTreatment]))
                                                        // Plan ICU even if the department is different
                                                    {
                                                        m_state.m_procedureQueue
                                                            .InsertPlannedTreatmentToFront(
                                                                hospitalizationTreatment);
                                                    }
                                                }
                                                else
                                                {
                                                    // Otherwise the hospitalization is appended right
                                                    // before its treatment, keeping the two adjacent in
                                                    // that order.
                                                    if (hospitalizationTreatment != null &&
                                                        ProcedureScene.IsProcedureAvailable(
                                                            m_treatmentAvailability[
                                                                hospitalizationTreatment]))
                                                    {
                                                        m_state.m_procedureQueue.AddPlannedTreatment(
                                                            hospitalizationTreatment);
                                                    }

                                                    m_state.m_procedureQueue.AddPlannedTreatment(availableTreatment);
                                                }

                                                if (symptom.m_symptom.Entry == mainSymptom)
                                                {
                                                    mainSymptomTreated = true;
                                                }

                                                // stop checking availability of other options or hospitalization
                                                continue;
                                            }
                                        }


                                        // Reached only when the treatment was not planned. A
                                        // needed but unavailable hospitalization for a patient not
                                        // yet hospitalized is remembered, and a later match
                                        // overwrites an earlier one.
                                        if (hospitalizationTreatment != null &&
                                            !m_entity.GetComponent<HospitalizationComponent>().IsHospitalized() &&
                                            !ProcedureScene.IsProcedureAvailable(
                                                m_treatmentAvailability[hospitalizationTreatment]))
                                        {
                                            hospitalizationAvoidingTreatment =
                                                availableTreatment;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // This block plans nothing. It only sets the flag when the main symptom is inactive or
            // one of its treatments is already in the queue, and logs when it does.
            if (!mainSymptomTreated && mainSymptom != null && mainSymptom.Treatments != null && !onlyCritical)
            {
                // missing main symptom - is there are symptom that is among the possible ones but isn't spawned?
                if (medicalCondition.GetSymptom(mainSymptom) != null &&
                    !medicalCondition.GetSymptom(mainSymptom).m_active)
                {
                    mainSymptomTreated = true; // Assume treated
                }

                // force treat main symptoms
                foreach (DatabaseEntryRef<GameDBTreatment> symptomTreatment in mainSymptom.Treatments)
                {
                    if (IsAlreadyDone(symptomTreatment.Entry))
                    {
                        mainSymptomTreated = true;
                    }
                }

                if (mainSymptomTreated)
                {
                    m_entity.LogWarning("Forced main symptom treatment outside of available treatments!");
                }
            }

            // Refusal with notification: the main symptom counts as treated, the queue is still
            // empty, a treatment was blocked by hospitalization, and the patient is in the
            // diagnosed condition's department.
            if (!canFail && mainSymptomTreated && m_state.m_procedureQueue.m_plannedTreatmentStates.Count == 0 &&
                hospitalizationAvoidingTreatment !=
                null &&
                medicalCondition.m_diagnosedMedicalCondition != null
                && m_entity.GetComponent<BehaviorPatient>().GetDepartment().GetDepartmentType() ==
                medicalCondition.m_diagnosedMedicalCondition.Entry.DepartmentRef.Entry)
            {
                NotificationManager.GetInstance().AddMessage(
                    m_entity, "NOTIF_NO_TREATMENT",
                    StringTable.GetInstance().GetLocalizedText(hospitalizationAvoidingTreatment.DatabaseID));
                return TreatmentPlanningResult.NOT_PLANNED_NO_HOSPITALIZATION;
            }

            // An empty queue for a patient whose worst known hazard is High counts as failure.
            if (!canFail && m_state.m_procedureQueue.m_plannedTreatmentStates.Count == 0 &&
                m_entity.GetComponent<BehaviorPatient>().GetWorstKnownHazard() == SymptomHazard.High)
            {
                return TreatmentPlanningResult.NOT_PLANNED;
            }

            // Final result: canFail or a treated main symptom gives PLANNED.
            return canFail || mainSymptomTreated
                ? TreatmentPlanningResult.PLANNED
                : TreatmentPlanningResult.NOT_PLANNED;
        }

        /// <summary>
        /// Done here means present anywhere in the queue, whether planned, active or finished.
        /// </summary>
        private bool IsAlreadyDone(GameDBTreatment availableTreatment)
        {
            return
                m_state.m_procedureQueue.HasPlannedTreatment(availableTreatment) ||
                m_state.m_procedureQueue.HasActiveTreatment(availableTreatment) ||
                m_state.m_procedureQueue.HasFinishedTreatment(availableTreatment);
        }

        /// <summary>
        /// Orders planned treatments by descending TreatmentType enum value, with entries whose
        /// pointer resolves to null placed last. Equal types compare as 0, and List.Sort is not
        /// stable, so their relative order may change.
        /// </summary>
        public void SortPlannedTreatments()
        {
            m_state.m_procedureQueue.m_plannedTreatmentStates.Sort((treatmentPointer1, treatmentPointer2) =>
            {
                GameDBTreatment treatment1 =
                    treatmentPointer1.m_treatment.Entry;
                GameDBTreatment treatment2 =
                    treatmentPointer2.m_treatment.Entry;

                if (treatment1 == null && treatment2 == null)
                {
                    return 0;
                }

                if (treatment1 == null)
                {
                    return 1;
                }

                if (treatment2 == null)
                {
                    return -1;
                }

                if (treatment1.TreatmentType > treatment2.TreatmentType)
                {
                    return -1;
                }

                if (treatment1.TreatmentType == treatment2.TreatmentType)
                {
                    return 0;
                }

                return 1;
            });
        }

        /// <summary>
        /// Type of the head of the queue, or NONE when nothing is planned.
        /// </summary>
        public TreatmentType GetNextTreatmentType()
        {
            if (m_state.m_procedureQueue.m_plannedTreatmentStates.Count == 0)
            {
                return TreatmentType.NONE;
            }

            return m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry.TreatmentType;
        }

        /// <summary>
        /// Starts the planned treatment at index. A hospitalization resets the hospitalization
        /// timer and requests a ward if none is requested yet, but stays in the planned list. Any
        /// other type becomes an active state, suppresses its symptoms and is removed from the
        /// plan. An index past the end only logs a warning.
        /// </summary>
        public void SwitchToNextTreatment(int index)
        {
            if (index >= m_state.m_procedureQueue.m_plannedTreatmentStates.Count)
            {
                m_entity.LogWarning("Treatment out of range!");
                return;
            }

            if (m_state.m_procedureQueue.m_plannedTreatmentStates[index].m_treatment.Entry.TreatmentType ==
                TreatmentType.HOSPITALIZATION)
            {
                // Elapsed time restarts and the prescribed time takes the treatment's
                // DurationHours; Update later caps elapsed time after surgery relative to this
                // value.
                m_entity.GetComponent<HospitalizationComponent>().m_state.m_elapsedHospitalizationTime = 0.0f;
                m_entity.GetComponent<HospitalizationComponent>().m_state.m_prescribedHospitalizationTime =
                    m_state.m_procedureQueue.m_plannedTreatmentStates[index].m_treatment.Entry.DurationHours;

                if (m_entity.GetComponent<BehaviorPatient>().m_state.m_requestedHospitalizationTreatment == null)
                {
                    // The ward type comes from the department type, matched against the
                    // treatment's required room tags.
                    GameDBRoomType wardForTags = m_entity.GetComponent<BehaviorPatient>().GetDepartment()
                        .GetDepartmentType()
                        .GetWardForTags(m_state.m_procedureQueue.m_plannedTreatmentStates[index].m_treatment.Entry
                            .Procedure.RequiredRoomTags);
                    m_entity.GetComponent<BehaviorPatient>().RequestHospitalization(
                        m_state.m_procedureQueue.m_plannedTreatmentStates[index].m_treatment.Entry,
                        wardForTags);
                }
            }
            else
            {
                if (m_state.m_procedureQueue.m_plannedTreatmentStates[index].m_treatment.Entry.TreatmentType !=
                    TreatmentType.HOSPITALIZATION)
                {
                    // The active state carries the treatment's duration in hours.
                    m_state.m_procedureQueue.m_activeTreatmentStates.Add(new TreatmentState()
                    {
                        m_treatment = m_state.m_procedureQueue.m_plannedTreatmentStates[index].m_treatment,
                        m_durationHours = m_state.m_procedureQueue.m_plannedTreatmentStates[index].m_treatment.Entry
                            .DurationHours,
                    });

                    // if the current collapse symptom is towards this treatment, erase the collapse data just to be safe. Shouldn't happen normally, since no such planned treatment should be available
                    if (m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseSymptom != null &&        // patient is collapsing...
                        m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseSymptom.Entry.Treatments[0].Entry == m_state.m_procedureQueue.m_plannedTreatmentStates[index].m_treatment.Entry) // treatment will suppress the symptom that is causing his collapse
                    {
                        m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseProcedure = null;
                        m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseSymptom = null;
                    }
                }

                // A surgery that suppresses no symptom raises m_lastSurgeryUnnecessary, which
                // Update turns into a penalty once the surgery finishes.
                int suppressedSymptoms = SuppressSymptoms(m_state.m_procedureQueue.m_plannedTreatmentStates[index].m_treatment.Entry);
                if (m_state.m_procedureQueue.m_plannedTreatmentStates[index].m_treatment.Entry.TreatmentType == TreatmentType.SURGERY &&
                     suppressedSymptoms == 0)
                {
                    m_state.m_lastSurgeryUnnecessary = true;
                }

                // The plan entry is removed only after suppression, because the code above still
                // reads it by index.
                m_state.m_procedureQueue.m_plannedTreatmentStates.RemoveAt(index);

                // Mood discomfort modifiers are refreshed because symptoms may have just been
                // deactivated.
                m_entity.GetComponent<MoodComponent>().UpdateSymptomDiscomfortModifiers();
            }
        }

        /// <summary>
        /// Deactivates every symptom of the patient that lists the treatment and returns how many
        /// matches were found. Example: a treatment listed by two of the patient's symptoms returns
        /// 2 and calls CheckSurvivedCollapseCount twice. A symptom that lists the treatment twice
        /// is counted twice.
        /// </summary>
        public int SuppressSymptoms(GameDBTreatment gameDBTreatment)
        {
            int suppressed = 0;
            MedicalCondition medicalCondition = m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition;
            foreach (Symptom symptom in medicalCondition
                .m_symptoms)
            {
                if (symptom.m_symptom.Entry.Treatments != null)
                {
                    foreach (DatabaseEntryRef<GameDBTreatment> available in symptom.m_symptom.Entry.Treatments)
                    {
                        if (available.Entry == gameDBTreatment)
                        {
                            symptom.m_active = false;
                            suppressed++;
                            m_entity.GetComponent<HospitalizationComponent>().CheckSurvivedCollapseCount();
                        }
                    }
                }
            }

            return suppressed;
        }

        /// <summary>
        /// True when the symptom's treatments include an active treatment, the current
        /// hospitalization or a finished treatment. A symptom without treatments returns false.
        /// </summary>
        public bool HasTreatmentForSymptom(GameDBSymptom symptom)
        {
            foreach (TreatmentState treatmentState in m_state.m_procedureQueue.m_activeTreatmentStates)
            {
                GameDBTreatment availableTreatment = treatmentState.m_treatment.Entry;
                if (symptom.Treatments != null)
                {
                    foreach (DatabaseEntryRef<GameDBTreatment> symptomTreatment in symptom.Treatments)
                    {
                        if (symptomTreatment.Entry == availableTreatment)
                        {
                            return true;
                        }
                    }
                }
            }

            GameDBTreatment hospitalizationTreatment = m_entity.GetComponent<HospitalizationComponent>()
                .GetHospitalizationTreatment();
            if (symptom.Treatments != null)
            {
                foreach (DatabaseEntryRef<GameDBTreatment> symptomTreatment in symptom.Treatments)
                {
                    if (symptomTreatment.Entry == hospitalizationTreatment)
                    {
                        return true;
                    }
                }
            }

            foreach (TreatmentState treatmentState in m_state.m_procedureQueue.m_finishedTreatmentStates)
            {
                GameDBTreatment availableTreatment = treatmentState.m_treatment.Entry;
                if (symptom.Treatments != null)
                {
                    foreach (DatabaseEntryRef<GameDBTreatment> symptomTreatment in symptom.Treatments)
                    {
                        if (symptomTreatment.Entry == availableTreatment)
                        {
                            return true; // if it's finished should no longer be suppressing symptoms, but for a case of more complex treatments, suppress check them too
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Planned-only version of the same test.
        /// </summary>
        public bool HasPlannedTreatmentForSymptom(GameDBSymptom symptom)
        {
            foreach (PlannedTreatmentState plannedTreatmentState in m_state.m_procedureQueue.m_plannedTreatmentStates)
            {
                GameDBTreatment availableTreatment = plannedTreatmentState.m_treatment.Entry;
                if (symptom.Treatments != null)
                {
                    foreach (DatabaseEntryRef<GameDBTreatment> symptomTreatment in symptom.Treatments)
                    {
                        if (symptomTreatment.Entry == availableTreatment)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Plain membership test on the planned treatment list.
        /// </summary>
        public bool HasPlannedTreatmet(GameDBTreatment treatment)
        {
            foreach (PlannedTreatmentState plannedTreatmentState in m_state.m_procedureQueue.m_plannedTreatmentStates)
            {
                GameDBTreatment availableTreatment = plannedTreatmentState.m_treatment.Entry;
                if (availableTreatment == treatment)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Empties both planned lists; active, finished and lab procedures remain.
        /// </summary>
        public void ClearPlannedProcedures()
        {
            m_state.m_procedureQueue.m_plannedTreatmentStates.Clear();
            m_state.m_procedureQueue.m_plannedExaminationStates.Clear();
        }

        /// <summary>
        /// Moves lab procedures whose sampling finished into delivery and chooses their stat lab.
        /// The home room of the patient's assigned lab specialist is kept when its room type has at
        /// least one of the lab test's required tags. Otherwise the specialist is cleared, FindRoom
        /// picks a new stat lab, and the specialist assigned to that room becomes the patient's.
        /// </summary>
        public void SwitchLabProceduresToBeingDelivered()
        {
            // Stale entries are purged first so that GetEntity below returns live procedures.
            CheckLabProcedures();
            foreach (GLib.EntityIDPointer<LabProcedure> labProcedure in m_state.m_procedureQueue.m_labProcedures)
            {
                LabProcedure labProcedureEntity = labProcedure.GetEntity();
                if (labProcedureEntity.m_state.m_labProcedureState ==
                    LabProcedureState.SamplingFinished) // since now, it directly starts with transport
                {
                    labProcedureEntity.SwitchState(LabProcedureState.SampleBeingDelivered);
                    Room fixedStatLabAssingedToPatient = null;
                    if (m_entity.GetComponent<BehaviorPatient>().m_state.m_labSpecialist != null &&
                        m_entity.GetComponent<BehaviorPatient>().m_state.m_labSpecialist.GetEntity() != null)
                    {
                        fixedStatLabAssingedToPatient = m_entity.GetComponent<BehaviorPatient>().m_state.m_labSpecialist
                            .GetEntity()
                            .GetComponent<EmployeeComponent>().m_state.m_homeRoom
                            .GetEntity();
                    }

                    bool fixedStatLabSuitable = false;
                    if (fixedStatLabAssingedToPatient != null)
                    {
                        GameDBRoomType type = fixedStatLabAssingedToPatient.m_roomPersistentData
                            .m_roomType.Entry;
                        // Missing room tags on the lab test leave the fixed lab unsuitable, after
                        // an error is logged.
                        if (labProcedureEntity.m_state.m_examination.Entry.LabTestingExaminationRef.Entry.Procedure
                                .RequiredRoomTags != null)
                        {
                            foreach (string tag in labProcedureEntity.m_state.m_examination.Entry
                                .LabTestingExaminationRef.Entry.Procedure.RequiredRoomTags)
                            {
                                if (type.HasTag(tag))
                                {
                                    fixedStatLabSuitable = true;
                                }
                            }
                        }
                        else
                        {
                            Debug.LogError("Lab procedure with missing room tags: " + 
                                           labProcedureEntity.m_state.m_examination.Entry.LabTestingExaminationRef.Entry.DatabaseID);
                        }
                    }

                    if (!fixedStatLabSuitable)
                    {
                        m_entity.LogWarning("Had to switch stat lab, current one didn't allow " +
                                            labProcedureEntity.m_state.m_examination.Entry.DatabaseID);
                        // the fixed lab isn't suitable, switch to another stat lab
                        m_entity.GetComponent<BehaviorPatient>().m_state.m_labSpecialist = null;
                        labProcedureEntity.m_state.m_statLab = null;
                        labProcedureEntity.FindRoom(false);
                        if (labProcedureEntity.m_state.m_statLab != null)
                        {
                            m_entity.GetComponent<BehaviorPatient>().m_state.m_labSpecialist = MapScriptInterface
                                .Instance
                                .FindLabSpecialistAssingedToRoom(
                                    labProcedureEntity.m_state.m_statLab.GetEntity().m_roomPersistentData
                                        .m_department
                                        .GetEntity(), labProcedureEntity.m_state.m_statLab.GetEntity(), false);
                        }
                    }
                    else
                    {
                        labProcedureEntity.m_state.m_statLab = fixedStatLabAssingedToPatient;
                    }
                }
            }
        }

        /// <summary>
        /// Advances every procedure in SampleBeingDelivered to DeliveredToStatLab; the others are
        /// untouched.
        /// </summary>
        public void SwitchLabProceduresToDeliveredToStatLab()
        {
            CheckLabProcedures();
            foreach (GLib.EntityIDPointer<LabProcedure> labProcedure in m_state.m_procedureQueue.m_labProcedures)
            {
                LabProcedure labProcedureEntity = labProcedure.GetEntity();
                if (labProcedureEntity.m_state.m_labProcedureState == LabProcedureState.SampleBeingDelivered)
                {
                    labProcedureEntity.SwitchState(LabProcedureState.DeliveredToStatLab);
                }
            }
        }

        /// <summary>
        /// Removes queue entries whose lab procedure entity no longer exists. The index stays in
        /// place after a removal, so no entry is skipped.
        /// </summary>
        public void CheckLabProcedures()
        {
            int i = 0;
            while (i < m_state.m_procedureQueue.m_labProcedures.Count)
            {
                LabProcedure labProcedureEntity = m_state.m_procedureQueue.m_labProcedures[i].GetEntity();
                if (labProcedureEntity == null)
                {
                    m_entity.LogWarning("Removed lab procedure was still in the queue");
                    m_state.m_procedureQueue.m_labProcedures.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Completes lab procedures in ResultsReady or Finished. Each is finished, the patient's
        /// possible diagnoses are updated, and the stat lab's department counts an examination.
        /// Queue removal happens in a second loop because changing a List during a foreach over it
        /// throws. Each removed lab adds a finished examination for its lab testing examination
        /// with the uncovered symptom count.
        /// </summary>
        public void FinishLabProceduresWithResultsReady()
        {
            CheckLabProcedures();
            List<LabProcedure> toFinish = new List<LabProcedure>();
            foreach (GLib.EntityIDPointer<LabProcedure> labProcedure in m_state.m_procedureQueue.m_labProcedures)
            {
                LabProcedure labProcedureEntity = labProcedure.GetEntity();
                if (labProcedureEntity.m_state.m_labProcedureState == LabProcedureState.ResultsReady ||
                    labProcedureEntity.m_state.m_labProcedureState == LabProcedureState.Finished)
                {
                    labProcedureEntity.Finish();
                    toFinish.Add(labProcedureEntity);
                    m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.UpdatePossibleDiagnoses(m_entity, true);
                    if (labProcedureEntity.m_state.m_statLab.GetEntity() != null)
                    {
                        labProcedureEntity.m_state.m_statLab.GetEntity().m_roomPersistentData.m_department.GetEntity()
                            .m_departmentPersistentData.m_todaysStatistics.m_examinations++;
                    }
                }
            }

            foreach (LabProcedure lab in toFinish)
            {
                if (m_state.m_procedureQueue.m_labProcedures.Contains(lab))
                {
                    m_state.m_procedureQueue.m_labProcedures.Remove(lab);
                    m_state.m_procedureQueue.m_finishedExaminations.Add(new ExaminationState()
                    {
                        m_examination = lab.m_state.m_examination.Entry.LabTestingExaminationRef.Entry,
                        m_discoveredSymptoms = lab.m_state.m_uncoveredSymptomCount
                    });
                }
                else
                {
                    m_entity.LogWarning("Missing lab procedure " + lab.m_state.m_examination.Entry.DatabaseID);
                }
            }
        }

        /// <summary>
        /// Moves the first planned hospitalization to the front of the queue; the other entries
        /// keep their order.
        /// </summary>
        public void ForcePlannedHospitalizationToFront()
        {
            GameDBTreatment treatment = null;
            foreach (PlannedTreatmentState plannedTreatmentState in m_state.m_procedureQueue
                .m_plannedTreatmentStates)
            {
                if (plannedTreatmentState.m_treatment.Entry.TreatmentType == TreatmentType.HOSPITALIZATION)
                {
                    treatment = plannedTreatmentState.m_treatment.Entry;
                    break;
                }
            }

            if (treatment != null) // moving from triage
            {
                m_state.m_procedureQueue.RemovePlannedTreatment(treatment);
                m_state.m_procedureQueue.InsertPlannedTreatmentToFront(
                    treatment);
            }
        }

        /// <summary>
        /// Replaces planned hospitalizations with the given one when it raises the highest level or
        /// force is set. Availability is refreshed first so the check reads current data. If the
        /// hospitalization is unavailable, the ICU treatment moves the patient to the ICU
        /// department, and any other treatment sends a notification. In both of those cases the
        /// planned hospitalizations stay removed.
        /// </summary>
        public void PlanHospitalization(GameDBTreatment hospitalizationTreatment, bool force, bool toFront)
        {
            GetAllTreatmentsForMedicalCondition(m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition,
                TreatmentPlanningMode.ALL_SYMPTOMS);
            HospitalizationLevel currentHospitalizationLevel = this.GetHighestHospitalizationLevel();
            HospitalizationLevel newHospitalizationLevel = hospitalizationTreatment.Procedure.HospitalizationLevel;
            if ((int) newHospitalizationLevel > (int) currentHospitalizationLevel || force)
            {
                // The loop runs backward so RemoveAt doesn't shift entries that are still to be
                // visited.
                for (int i = m_state.m_procedureQueue.m_plannedTreatmentStates.Count - 1; i >= 0; i--)
                {
                    if (m_state.m_procedureQueue.m_plannedTreatmentStates[i].m_treatment.Entry.TreatmentType ==
                        TreatmentType.HOSPITALIZATION)
                    {
                        m_state.m_procedureQueue.m_plannedTreatmentStates.RemoveAt(i);
                    }
                }

                if (m_treatmentAvailability.ContainsKey(hospitalizationTreatment) &&
                    ProcedureScene.IsProcedureAvailable(m_treatmentAvailability[hospitalizationTreatment]))
                {
                    if (toFront)
                    {
                        m_state.m_procedureQueue.InsertPlannedTreatmentToFront(hospitalizationTreatment);
                    }
                    else
                    {
                        m_state.m_procedureQueue.AddPlannedTreatment(hospitalizationTreatment);
                    }

                    // The interview is cancelled when the highest level before this call was
                    // already trauma or ICU.
                    if (currentHospitalizationLevel == HospitalizationLevel.TRAUMA ||
                        currentHospitalizationLevel == HospitalizationLevel.ICU)
                    {
                        // canceling interview when escalating to intensive care
                        CancelInterview();
                    }
                }
                else if (hospitalizationTreatment ==
                         Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
                {
                    // ER - transferred from emergency to ICU
                    Department icuDepartment = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance
                        .GetEntry<GameDBDepartment>("DPT_ICU"));
                    if (icuDepartment != null)
                    {
                        m_entity.Log("Department changed to " + icuDepartment.GetDepartmentType().DatabaseID);
                        m_entity.GetComponent<BehaviorPatient>().ChangeDepartment(icuDepartment, false, false, HospitalizationLevel.NONE);
                    }
                }
                else
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_HOSPITALIZATION",
                        StringTable.GetInstance().GetLocalizedText(hospitalizationTreatment));
                }
            }
        }

        public void AddFinishedHospitalization(GameDBTreatment hospitalizationTreatment, float durationHours)
        {
            m_state.m_procedureQueue.m_finishedTreatmentStates.Add(new TreatmentState
            {
                m_treatment = hospitalizationTreatment,
                m_durationHours = durationHours
            });
        }

        /// <summary>
        /// Removes all planned hospitalizations, iterating backward so removals don't skip entries.
        /// </summary>
        public void CancelPlannedHospitalizations()
        {
            for (int i = m_state.m_procedureQueue.m_plannedTreatmentStates.Count - 1; i >= 0; i--)
            {
                if (m_state.m_procedureQueue.m_plannedTreatmentStates[i].m_treatment.Entry.TreatmentType ==
                    TreatmentType.HOSPITALIZATION)
                {
                    m_state.m_procedureQueue.m_plannedTreatmentStates.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Removes only the first planned interview.
        /// </summary>
        public void CancelInterview()
        {
            for (int i = 0; i < m_state.m_procedureQueue.m_plannedExaminationStates.Count; i++)
            {
                if (m_state.m_procedureQueue.m_plannedExaminationStates[i].m_examination.Entry.ExaminationType ==
                    ExaminationType.INTERVIEW)
                {
                    m_state.m_procedureQueue.m_plannedExaminationStates.RemoveAt(i);
                    break; // interview is currently only scheduled once
                }
            }
        }

        /// <summary>
        /// Highest level among the current hospitalization, planned treatments and active
        /// treatments, compared by integer enum value. Returns NONE when nothing raises it.
        /// </summary>
        public HospitalizationLevel GetHighestHospitalizationLevel()
        {
            HospitalizationLevel result = HospitalizationLevel.NONE;
            HospitalizationComponent hospitalizationComponent = m_entity.GetComponent<HospitalizationComponent>();
            if (hospitalizationComponent.IsHospitalized())
            {
                result = hospitalizationComponent.m_state.m_hospitalizationTreatment.Entry.Procedure
                    .HospitalizationLevel;
            }

            foreach (PlannedTreatmentState plannedTreatmentState in m_state.m_procedureQueue
                .m_plannedTreatmentStates)
            {
                if ((int) plannedTreatmentState.m_treatment.Entry.Procedure.HospitalizationLevel > (int) result)
                {
                    result = plannedTreatmentState.m_treatment.Entry.Procedure.HospitalizationLevel;
                }
            }

            foreach (TreatmentState activeTreatmentState in m_state.m_procedureQueue.m_activeTreatmentStates)
            {
                if ((int) activeTreatmentState.m_treatment.Entry.Procedure.HospitalizationLevel > (int) result)
                {
                    result = activeTreatmentState.m_treatment.Entry.Procedure.HospitalizationLevel;
                }
            }

            return result;
        }

        /// <summary>
        /// Current hospitalization level only, ignoring the queue.
        /// </summary>
        public HospitalizationLevel GetCurrentospitalizationLevel()
        {
            HospitalizationLevel result = HospitalizationLevel.NONE;
            HospitalizationComponent hospitalizationComponent = m_entity.GetComponent<HospitalizationComponent>();
            if (hospitalizationComponent.IsHospitalized())
            {
                result = hospitalizationComponent.m_state.m_hospitalizationTreatment.Entry.Procedure
                    .HospitalizationLevel;
            }

            return result;
        }

        /// <summary>
        /// Finds the hospitalization that planned or active treatments call for, keeping the
        /// highest level seen. A treatment allowed with any hospitalization is satisfied by the
        /// current hospitalization when that level is at least the best level found so far. Because
        /// the comparison is with the best so far, a lower current hospitalization can be picked
        /// before any higher requirement has been seen.
        /// </summary>
        public GameDBTreatment GetSurgeryHospitalizationTreatment()
        {
            GameDBTreatment result = null;
            HospitalizationLevel highest = HospitalizationLevel.NONE;
            GameDBTreatment currentHospitalization =
                m_entity.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment();

            foreach (PlannedTreatmentState plannedTreatmentState in m_state.m_procedureQueue
                .m_plannedTreatmentStates)
            {
                if (plannedTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef != null &&
                    (int) plannedTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef.Entry.Procedure
                        .HospitalizationLevel >
                    (int) highest)
                {
                    if (plannedTreatmentState.m_treatment.Entry.AllowedWithAnyHospitalization && currentHospitalization != null && (int) currentHospitalization.Procedure.HospitalizationLevel >= (int) highest)
                    {
                        result = currentHospitalization;
                        highest = currentHospitalization.Procedure.HospitalizationLevel;
                    }
                    else
                    {
                        highest = plannedTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef.Entry.Procedure
                            .HospitalizationLevel;
                        result = plannedTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef.Entry;
                    }
                }
            }

            foreach (TreatmentState activeTreatmentState in m_state.m_procedureQueue.m_activeTreatmentStates)
            {
                if (activeTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef != null &&
                    (int) activeTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef.Entry.Procedure
                        .HospitalizationLevel >
                    (int) highest)
                {
                    if (activeTreatmentState.m_treatment.Entry.AllowedWithAnyHospitalization && currentHospitalization != null && (int)currentHospitalization.Procedure.HospitalizationLevel >= (int)highest)
                    {
                        result = currentHospitalization;
                        highest = currentHospitalization.Procedure.HospitalizationLevel;
                    }
                    else
                    {
                        highest = activeTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef.Entry.Procedure
                            .HospitalizationLevel;
                        result = activeTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef.Entry;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Highest receipt type among active RECEIPT treatments. The search starts at PILLS, so
        /// PILLS is returned when nothing is higher.
        /// </summary>
        public ReceiptType GetHighestReceiptType()
        {
            ReceiptType result = ReceiptType.PILLS;
            foreach (TreatmentState activeTreatmentState in m_state.m_procedureQueue.m_activeTreatmentStates)
            {
                if (activeTreatmentState.m_treatment.Entry.TreatmentType == TreatmentType.RECEIPT &&
                    activeTreatmentState.m_treatment.Entry.ReceiptType > result)
                {
                    result = activeTreatmentState.m_treatment.Entry.ReceiptType;
                }
            }

            return result;
        }

        /// <summary>
        /// True when any active treatment requires pharmacy pickup.
        /// </summary>
        public bool CheckPharmacyPickUp()
        {
            foreach (TreatmentState activeTreatmentState in m_state.m_procedureQueue.m_activeTreatmentStates)
            {
                if (activeTreatmentState.m_treatment.Entry.PharmacyPickup)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sums the cost of active pharmacy-pickup treatments; 0 when there are none.
        /// </summary>
        public int GetReceiptPillsPrice()
        {
            int price = 0;
            foreach (TreatmentState activeTreatmentState in m_state.m_procedureQueue.m_activeTreatmentStates)
            {
                if (activeTreatmentState.m_treatment.Entry.PharmacyPickup)
                {
                    price += activeTreatmentState.m_treatment.Entry.Cost;
                }
            }

            return price;
        }

        /// <summary>
        /// Checks finished treatments only, so a surgery still running reports false;
        /// IsPatientInSurgery covers that case.
        /// </summary>
        public bool DidPatientHaveSurgery()
        {
            foreach (TreatmentState finishedTreatmentState in m_state.m_procedureQueue.m_finishedTreatmentStates)
            {
                if (finishedTreatmentState.m_treatment.Entry.TreatmentType == TreatmentType.SURGERY)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True while a surgery is in the active list, which SwitchToNextTreatment fills and Update
        /// empties on completion.
        /// </summary>
        public bool IsPatientInSurgery()
        {
            foreach (TreatmentState activeTreatmentState in m_state.m_procedureQueue.m_activeTreatmentStates)
            {
                if (activeTreatmentState.m_treatment.Entry.TreatmentType == TreatmentType.SURGERY)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Moves active RECEIPT treatments above PILLS into the finished list without applying
        /// effects. The index stays in place after a removal so the next entry is not skipped.
        /// </summary>
        public void FinishIntravenousTreatments()
        {
            int i = 0;
            while (i < m_state.m_procedureQueue.m_activeTreatmentStates.Count)
            {
                TreatmentState activeTreatmentState = m_state.m_procedureQueue.m_activeTreatmentStates[i];
                if (activeTreatmentState.m_treatment.Entry.TreatmentType == TreatmentType.RECEIPT &&
                    activeTreatmentState.m_treatment.Entry.ReceiptType > ReceiptType.PILLS)
                {
                    // finish the IVs and don't apply any effects, since they were already applied by their state machines just for show
                    m_state.m_procedureQueue.m_finishedTreatmentStates.Add(activeTreatmentState);
                    m_state.m_procedureQueue.m_activeTreatmentStates.Remove(activeTreatmentState);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Counts planned examinations and treatments only; a reserved or running script is not
        /// considered.
        /// </summary>
        public bool HasAnyPlannedProcedures()
        {
            return m_state.m_procedureQueue.m_plannedExaminationStates.Count > 0 ||
                   m_state.m_procedureQueue.m_plannedTreatmentStates.Count > 0;
        }

        /// <summary>
        /// True when the head of the plan is a surgery; sorting or front insertion can change the
        /// head.
        /// </summary>
        public bool IsWaitingForSurgery()
        {
            return m_state.m_procedureQueue.m_plannedTreatmentStates.Count > 0 &&
                   m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry.TreatmentType ==
                   TreatmentType.SURGERY;
        }

        /// <summary>
        /// Counts cached examinations rated AVAILABLE or STAFF_BUSY. The result reflects the last
        /// update window, not a fresh query.
        /// </summary>
        public int GetAvailableExaminationCount()
        {
            int remaining = 0;
            foreach (var availability in m_examinationAvailability.m_values)
            {
                if (availability == ProcedureSceneAvailability.AVAILABLE ||
                    availability == ProcedureSceneAvailability.STAFF_BUSY)
                {
                    remaining++;
                }
            }

            return remaining;
        }
    }
}
