/*
 * Runs the third tutorial level as a state machine whose current state is a string in
 * m_stateData.m_state. Activate covers and blocks most of the interface, prepares departments and
 * the campaign insurer, pauses the tutorial and enters the first waiting state. From then on the
 * state moves forward in three ways: Next clicks routed through SelectNextStep, specific game
 * events handled in OnGlobalEvent, and timers or patient conditions polled each frame in
 * ScriptUpdate. Each step method reveals interface elements, shows one text box and ends with
 * SwitchState, so the state it sets decides which input continues the tour. The patient held in
 * m_stateData.m_characters[0] drives the later hospitalization and treatment steps.
 */
using GLib;
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix
{
    /// <summary>
    /// Tutorial script built on GlobalScript; all progress lives in the inherited m_stateData
    /// (state name, time in state, tracked characters, objectives, current level). Step methods are
    /// private and run only when a handler finds the matching state, so adding a step means adding
    /// a constant, a step method that switches to it, and a branch in SelectNextStep, ScriptUpdate
    /// or OnGlobalEvent that leaves it.
    /// </summary>
    public class LevelScriptTutorial03v3 : GlobalScript
    {
        /// <summary>
        /// Within this class these values are only compared with ==, so each must differ from all
        /// the others; the text of a value has no other effect here.
        /// </summary>
        private const string STATE_IDLE = "IDLE";
        private const string STATE_WAITING_INTRODUCTION = "WAITING_INTRODUCTION";
        private const string STATE_WAITING_WELCOME_MANAGEMENT = "WAITING_WELCOME_MANAGEMENT";
        private const string STATE_WAITING_DEPARTMENT_CARD_OPEN = "WAITING_DEPARTMENT_CARD_OPEN";
        /// <summary>
        /// Waits for Next after the department card text; the card itself is opened through one of
        /// two events handled in OnGlobalEvent.
        /// </summary>
        private const string STATE_WAITING_DEPARTMENT_CARD_INFO = "WAITING_DEPARTMENT_CARD_INFO";
        private const string STATE_WAITING_TEXT_CHIEF_INFO = "STATE_WAITING_TEXT_CHIEF_INFO";
        private const string STATE_WAITING_CERTAINTY = "WAITING_CERTAINTY";
        private const string STATE_WAITING_VALIDATION_PANEL = "WAITING_VALIDATION_PANEL";
        private const string STATE_WAITING_HIRING = "WAITING_HIRING";
        private const string STATE_WAITING_HIRING_SELECTED = "WAITING_HIRING_SELECTED";
        private const string STATE_WAITING_HIRING_OPTIONS = "WAITING_HIRING_OPTIONS";
        private const string STATE_WAITING_HIRING_AGENCY = "WAITING_HIRING_AGENCY";
        private const string STATE_WAITING_HIRE_EMPLOYEE_INFO = "WAITING_HIRE_EMPLOYEE_INFO";
        /// <summary>
        /// Set by WorkSpaces; Next from here goes to Hiring, which then waits for the hiring card
        /// to open rather than for Next.
        /// </summary>
        private const string STATE_WAITING_WORKSPACES = "WAITING_WORKSPACES";
        /// <summary>
        /// Left only through a CHARACTER_SELECTED_DOCTOR, CHARACTER_SELECTED_LAB_SPECIALIST or
        /// CHARACTER_SELECTED_NURSE event, not through Next.
        /// </summary>
        private const string STATE_WAITING_EMPLOYEE_CARD = "WAITING_EMPLOYEE_CARD";
        private const string STATE_WAITING_EMPLOYEE_CARD_LEVELS = "WAITING_EMPLOYEE_CARD_LEVELS";
        private const string STATE_WAITING_EMPLOYEE_CARD_SKILLS = "WAITING_EMPLOYEE_CARD_SKILLS";
        private const string STATE_WAITING_EMPLOYEE_CARD_SPECIALIZATIONS = "WAITING_EMPLOYEE_CARD_SPECIALIZATIONS";
        private const string STATE_WAITING_EMPLOYEE_CARD_SECOND_SPECIALIZATION = "WAITING_EMPLOYEE_CARD_SECOND_SPECIALIZATION";
        private const string STATE_WAITING_EMPLOYEE_CARD_ROLES = "WAITING_EMPLOYEE_CARD_ROLES";
        /// <summary>
        /// Left when any of the five hospital management buttons reports a click in OnGlobalEvent.
        /// </summary>
        private const string STATE_WAITING_MANAGEMENT_TOOLS = "WAITING_MANAGEMENT_TOOLS";
        private const string STATE_WAITING_MANAGEMENT_TOOLS_OPENED = "WAITING_MANAGEMENT_TOOLS_OPENED";
        private const string STATE_WAITING_INSURANCE_OPENED = "WAITING_INSURANCE_OPENED";
        private const string STATE_WAITING_AMBULANCE = "WAITING_AMBULANCE";
        private const string STATE_WAITING_AMBULANCE_OPENED = "STATE_WAITING_AMBULANCE_OPENED";
        private const string STATE_WAITING_BUDGET = "WAITING_BUDGET";
        private const string STATE_WAITING_BUDGET_OPENED = "WAITING_BUDGET_OPENED";
        private const string STATE_WAITING_STATISTICS = "WAITING_STATISTICS";
        private const string STATE_WAITING_STATISTICS_OPENED = "WAITING_STATISTICS_OPENED";
        private const string STATE_WAITING_DEPARTMENT_HOSPITALIZATION_INFO = "WAITING_DEPARTMENT_HOSPITALIZATION_INFO";
        /// <summary>
        /// Left when General Surgery is selected while the logistics view is active; both
        /// GAME_MODE_SWITCHED_LOGISTICS and GAME_MODE_DEPARTMENT_SWITCHED can end it.
        /// </summary>
        private const string STATE_WAITING_HIDE_ARROW_GS = "WAITING_HIDE_ARROW_GS";
        /// <summary>
        /// Polled every frame by UpdateWaitingForBuiltRooms until the General Surgery rooms pass
        /// its checks.
        /// </summary>
        private const string STATE_WAITING_DEPARTMENT_HOSPITALIZATION_ROOMS = "WAITING_DEPARTMENT_HOSPITALIZATION_ROOMS";
        /// <summary>
        /// Polled every frame by SpawnAmbulancePatientWait, and also ended early by a
        /// FUNCTIONAL_HOSPITALIZATION_AT_DEPARTMENT event for General Surgery.
        /// </summary>
        private const string STATE_WAITING_DEPARTMENT_HOSPITALIZATION = "WAITING_DEPARTMENT_HOSPITALIZATION";
        /// <summary>
        /// One-second gap between the department becoming functional and the first patient
        /// spawning; ScriptUpdate maps it to SpawnAmbulancePatientWaitDone.
        /// </summary>
        private const string STATE_WAITING_AMBULANCE_PATIENT_WAIT = "AMBULANCE_PATIENT_WAIT";
        private const string STATE_WAITING_AMBULANCE_PATIENT = "WAITING_AMBULANCE_PATIENT";
        /// <summary>
        /// ScriptUpdate maps this state to UpdateStateAmbulancePatientSelect and the following
        /// SELECT state to UpdateStateAmbulancePatientSelected, so the method names run one step
        /// behind the state names.
        /// </summary>
        private const string STATE_WAITING_AMBULANCE_PATIENT_DELAY = "WAITING_AMBULANCE_PATIENT_DELAY";
        private const string STATE_WAITING_AMBULANCE_PATIENT_SELECT = "WAITING_AMBULANCE_PATIENT_SELECT";
        private const string STATE_HOSPITAL_OVERVIEW = "HOSPITAL_OVERVIEW";
        private const string STATE_OBSERVATION_OVERVIEW = "OBSERVATION_OVERVIEW";
        private const string STATE_OBSERVATION_INFO = "OBSERVATION_INFO";
        private const string STATE_TRAUMA_CENTER_OVERVIEW = "TRAUMA_CENTER_OVERVIEW";
        private const string STATE_TRAUMA_CENTER_INFO = "TRAUMA_CENTER_INFO";
        /// <summary>
        /// While in this state ScriptUpdate keeps checking the tracked patient's bed state; a
        /// PATIENT_DIAGNOSIS_SELECTED event leaves it.
        /// </summary>
        private const string STATE_TRAUMA_CENTER_TASK = "TRAUMA_CENTER_TASK";
        private const string STATE_DEPARTMENT_HOSPITALIZATION = "DEPARTMENT_HOSPITALIZATION";
        private const string STATE_NORMAL_HOSPITALIZATION = "NORMAL_HOSPITALIZATION";
        private const string STATE_HIGH_HOSPITALIZATION = "HIGH_HOSPITALIZATION";
        private const string STATE_ICU_HOSPITALIZATION = "ICU_HOSPITALIZATION";
        private const string STATE_CHANGE_DEPARTMENT = "CHANGE_DEPARTMENT";
        /// <summary>
        /// Polled by ChangeDepartmentWait until the moved patient is lying in bed.
        /// </summary>
        private const string STATE_CHANGE_DEPARTMENT_WAIT = "CHANGE_DEPARTMENT_WAIT";
        private const string STATE_DOCTORS_ROUNDS = "DOCTORS_ROUNDS";
        private const string STATE_NURSES_CHECKUPS = "NURSES_CHECKUPS";
        private const string STATE_NURSES_MEDICINE_LUNCH = "NURSES_MEDICINE_LUNCH";
        private const string STATE_DEATH = "DEATH";
        /// <summary>
        /// Polled by UpdateTreatPatientCheck, which leads either to Finished or to the FAILED state
        /// below.
        /// </summary>
        private const string STATE_WAITING_TREAT_PATIENT = "WAITING_TREAT_PATIENT";
        /// <summary>
        /// Entered when the tracked patient dies or is sent away; Next from here spawns a
        /// replacement through UpdateTreatAgainWait.
        /// </summary>
        private const string STATE_WAITING_TREAT_PATIENT_FAILED = "WAITING_TREAT_PATIENT_FAILED";
        private const string STATE_WAITING_TREAT_PATIENT_WAIT = "WAITING_TREAT_PATIENT_WAIT";
        /// <summary>
        /// Set by Finished; the next Next click runs EndTutorial and leaves the level.
        /// </summary>
        private const string STATE_WAITING_TUTORIAL_FINISHED = "WAITING_TUTORIAL_FINISHED";

        /// <summary>
        /// Prepares the level once before the tour starts: stores the campaign level, covers almost
        /// every panel, hides three top-level panels, restricts insurance, unlocks departments and
        /// finally enters STATE_WAITING_INTRODUCTION with the tutorial paused. The covers and
        /// blocks set here are lifted one group at a time by later steps, so removing one here
        /// exposes that control from the start.
        /// </summary>
        public override void Activate()
        {
            // SpawnPatient reads MedicalConditions[0] from this level entry, so it must be set
            // before any patient is spawned.
            m_stateData.m_currentLevel = (GameDBPointer<GameDBCampaignLevel>)PlayerProfile.Instance.m_currentLevel;
            // Set once for the whole level; later steps ask the player to build General Surgery
            // rooms that UpdateWaitingForBuiltRooms then checks for.
            Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding = true;

            // The doctor mode cover is shown only when this tweakable entry is found in the
            // database; without it the element is left as it is.
            if (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null)
            {
                TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockDoctorMode);
            }

            // The introduction text is shown first; its Next click is matched against
            // STATE_WAITING_INTRODUCTION, which is only set at the end of this method.
            TutorialController.Instance.ShowTextBox("TUTORIAL_MANAGEMENT_INTRODUCTION", (int)TutorialIlustrations.ID3INTRODUCTION, true, string.Empty);
            {
                // These three covers are lifted together in Hiring.
                TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverStaffStatistics);
                TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientsPanel);
                TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverRoomPanel);
                TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverAddDoctor);
                {
                    // All ten management covers in this group are lifted together in
                    // ManagementTools.
                    TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverHMdepartment);
                    TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverCardHMdepartment);
                    TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverInsurance);
                    TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverCardInsurance);
                    TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverAmbulance);
                    TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverCardAmbulance);
                    TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBudget);
                    TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverCardBudget);
                    TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverStatistics);
                    TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverCardStatistics);
                }
                TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverDepValidation);
                TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverDepButtons);
                {
                    // Blocks lifted later: BlockChangeDepartment in ChangeDepartment,
                    // BlockSendHomeButton in TreatOneAmbulacePaitent, and
                    // BlockPatientCardDiagnoses by ScriptUpdate during the trauma centre task once
                    // the patient is in bed.
                    TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockRoomPanel);
                    TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockSendHomeButton);
                    TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockChangeDepartment);
                    TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockPatientCardDiagnoses);
                }
            }
            {
                // Department selector covers: Department and Emergency are lifted in
                // OpenManagementCard, GS in BuildDepartmentHospitalization, Radiology and ICU in
                // SpawnAmbulancePatient; Emergency is covered again in HideGSArrow and lifted for
                // good in SpawnAmbulancePatientWait.
                TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectDepartment);
                TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectEmergency);
                TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectRadiology);
                TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectMedLab);
                TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectICU);
                TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectGS);
                TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectDepartmentRest);
            }
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockClosingAmbulance);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockClosingDepartment);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockClosingDepartmentManagement);
            // Employee card covers; EmployeeCardSkills, EmployeeCardSpecializations and
            // EmployeeCardRoles uncover them one at a time, and ManagementTools clears skills and
            // specializations.
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSkills);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSpecializations);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverRolesPanel);
            // The game mode panel returns in OpenManagementCard, events and objectives in
            // BuildDepartmentHospitalization, and schedules in DoctorsRounds.
            TutorialController.Instance.HideUIElement(TutorialUIElements.StandardUIGameModePanel);
            TutorialController.Instance.HideUIElement(TutorialUIElements.EventsAndObjectives);
            TutorialController.Instance.HideUIElement(TutorialUIElements.Schedules);

            // Every insurer is hidden and only the campaign company is contracted; HideGSArrow
            // later unhides that same company, and SpawnPatient assigns it to every spawned
            // patient.
            InsuranceManager.Instance.HideAllInsuranceCompanies();
            InsuranceManager.Instance.ContractInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_MANAGEMENT"));

            // Emergency gets only UnlockHospitalization here, with no Unlock call, unlike ICU and
            // General Surgery below.
            GameDBDepartment gameDBDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            Department department = MapScriptInterface.Instance.GetDepartmentOfType(gameDBDepartment);
            department.UnlockHospitalization();

            // Radiology is unlocked without hospitalization.
            GameDBDepartment gameDBDepartment2 = Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY");
            Department department2 = MapScriptInterface.Instance.GetDepartmentOfType(gameDBDepartment2);
            department2.Unlock();

            GameDBDepartment gameDBDepartment4 = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
            Department department4 = MapScriptInterface.Instance.GetDepartmentOfType(gameDBDepartment4);
            department4.Unlock();
            department4.UnlockHospitalization();

            // General Surgery is the department the player builds and staffs later;
            // UpdateWaitingForBuiltRooms and SpawnAmbulancePatientWait both look it up again by
            // the same database key.
            GameDBDepartment gameDBDepartment6 = Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT");
            Department department6 = MapScriptInterface.Instance.GetDepartmentOfType(gameDBDepartment6);
            department6.Unlock();
            department6.UnlockHospitalization();

            // The tutorial stays paused until a step method unpauses it; the first Next click
            // reaches WelcomeManagement in that paused state.
            TutorialController.Instance.SetPaused(true);

            m_stateData.m_tutorialLevel = true;

            // Switching last means the first Next click is matched against
            // STATE_WAITING_INTRODUCTION after all setup above is done.
            SwitchState(STATE_WAITING_INTRODUCTION);
        }

        /// <summary>
        /// Per-frame driver for the states that wait on time or on the patient instead of on Next
        /// or a game event; states not listed here do nothing per frame.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            // Accumulated in every state; the 1.0 s and 5.0 s thresholds in the wait methods read
            // this counter.
            m_stateData.m_timeInState += deltaTime;

            // Each branch calls one polling method, which switches state itself when its condition
            // holds; at most one branch runs per frame.
            if (m_stateData.m_state == STATE_WAITING_AMBULANCE_PATIENT)
            {
                UpdateStateAmbulancePatient();
            }
            else if (m_stateData.m_state == STATE_WAITING_AMBULANCE_PATIENT_DELAY)
            {
                UpdateStateAmbulancePatientSelect();
            }
            else if (m_stateData.m_state == STATE_WAITING_AMBULANCE_PATIENT_SELECT)
            {
                UpdateStateAmbulancePatientSelected();
            }
            else if (m_stateData.m_state == STATE_CHANGE_DEPARTMENT_WAIT)
            {
                ChangeDepartmentWait();
            }
            else if (m_stateData.m_state == STATE_WAITING_TREAT_PATIENT)
            {
                UpdateTreatPatientCheck();
            }
            else if (m_stateData.m_state == STATE_WAITING_AMBULANCE_PATIENT_WAIT)
            {
                SpawnAmbulancePatientWaitDone();
            }
            else if (m_stateData.m_state == STATE_WAITING_TREAT_PATIENT_WAIT)
            {
                UpdateTreatAgain();
            }
            else if (m_stateData.m_state == STATE_WAITING_DEPARTMENT_HOSPITALIZATION_ROOMS)
            {
                UpdateWaitingForBuiltRooms();
            }
            else if (m_stateData.m_state == STATE_WAITING_DEPARTMENT_HOSPITALIZATION)
            {
                SpawnAmbulancePatientWait();
            }
            else if (m_stateData.m_state == STATE_TRAUMA_CENTER_TASK)
            {
                if (m_stateData.m_characters[0].GetEntity() != null)
                {
                    if (m_stateData.m_characters[0].GetEntity().GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.InBed)
                    {
                        TutorialController.Instance.HideUIElement(TutorialUIElements.BlockPatientCardDiagnoses);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every TUTORIAL_CLICKED_NEXT event and advances only the states listed here; in
        /// any other state, such as STATE_WAITING_HIRING or STATE_WAITING_MANAGEMENT_TOOLS, Next
        /// does nothing and the game event must come first.
        /// </summary>
        private void SelectNextStep()
        {
            // Each branch names the step that follows the current state; for example
            // STATE_WAITING_CERTAINTY goes to WorkSpaces, which sets STATE_WAITING_WORKSPACES,
            // which the next Next sends to Hiring.
            if (m_stateData.m_state == STATE_WAITING_INTRODUCTION)
            {
                WelcomeManagement();
            }
            else if (m_stateData.m_state == STATE_WAITING_WELCOME_MANAGEMENT)
            {
                OpenManagementCard();
            }
            else if (m_stateData.m_state == STATE_WAITING_DEPARTMENT_CARD_INFO)
            {
                ChiefInfo();
            }
            else if (m_stateData.m_state == STATE_WAITING_TEXT_CHIEF_INFO)
            {
                Certainty();
            }
            else if (m_stateData.m_state == STATE_WAITING_CERTAINTY)
            {
                WorkSpaces();
            }
            else if (m_stateData.m_state == STATE_WAITING_HIRING_SELECTED)
            {
                HiringAgency();
            }
            else if (m_stateData.m_state == STATE_WAITING_HIRING_OPTIONS)
            {
            }
            else if (m_stateData.m_state == STATE_WAITING_HIRING_AGENCY)
            {
                HireEmployeeInfo();
            }
            else if (m_stateData.m_state == STATE_WAITING_HIRE_EMPLOYEE_INFO)
            {
                EmployeeCard();
            }
            else if (m_stateData.m_state == STATE_WAITING_VALIDATION_PANEL)
            {
            }
            else if (m_stateData.m_state == STATE_WAITING_WORKSPACES)
            {
                Hiring();
            }
            else if (m_stateData.m_state == STATE_WAITING_EMPLOYEE_CARD_LEVELS)
            {
                EmployeeCardSkills();
            }
            else if (m_stateData.m_state == STATE_WAITING_EMPLOYEE_CARD_SKILLS)
            {
                EmployeeCardSpecializations();
            }
            else if (m_stateData.m_state == STATE_WAITING_EMPLOYEE_CARD_SPECIALIZATIONS)
            {
                EmployeeCardSecondSpecialization();
            }
            else if (m_stateData.m_state == STATE_WAITING_EMPLOYEE_CARD_SECOND_SPECIALIZATION)
            {
                EmployeeCardRoles();
            }
            else if (m_stateData.m_state == STATE_WAITING_EMPLOYEE_CARD_ROLES)
            {
                ManagementTools();
            }
            else if (m_stateData.m_state == STATE_WAITING_MANAGEMENT_TOOLS_OPENED)
            {
                DepartmentHospitalizationInfo();
            }
            else if (m_stateData.m_state == STATE_WAITING_INSURANCE_OPENED)
            {
                Ambulances();
            }
            else if (m_stateData.m_state == STATE_WAITING_AMBULANCE_OPENED)
            {
                BudgetInfo();
            }
            else if (m_stateData.m_state == STATE_WAITING_BUDGET_OPENED)
            {
                StatisticsInfo();
            }
            else if (m_stateData.m_state == STATE_WAITING_STATISTICS_OPENED)
            {
                DepartmentHospitalizationInfo();
            }
            else if (m_stateData.m_state == STATE_WAITING_DEPARTMENT_HOSPITALIZATION_INFO)
            {
                BuildDepartmentHospitalization();
            }
            else if (m_stateData.m_state == STATE_HOSPITAL_OVERVIEW)
            {
                ObservationOverview();
            }
            else if (m_stateData.m_state == STATE_OBSERVATION_OVERVIEW)
            {
                ObservationInfo();
            }
            else if (m_stateData.m_state == STATE_OBSERVATION_INFO)
            {
                TraumaCenterOverview();
            }
            else if (m_stateData.m_state == STATE_TRAUMA_CENTER_OVERVIEW)
            {
                TraumaCenterInfo();
            }
            else if (m_stateData.m_state == STATE_TRAUMA_CENTER_INFO)
            {
                TraumaCenterTask();
            }
            else if (m_stateData.m_state == STATE_DEPARTMENT_HOSPITALIZATION)
            {
                NormalHospitalization();
            }
            else if (m_stateData.m_state == STATE_NORMAL_HOSPITALIZATION)
            {
                HighHospitalization();
            }
            else if (m_stateData.m_state == STATE_HIGH_HOSPITALIZATION)
            {
                IcuHospitalizationInfo();
            }
            else if (m_stateData.m_state == STATE_ICU_HOSPITALIZATION)
            {
                ChangeDepartment();
            }
            else if (m_stateData.m_state == STATE_DOCTORS_ROUNDS)
            {
                NursesCheckUps();
            }
            else if (m_stateData.m_state == STATE_NURSES_CHECKUPS)
            {
                MedicineLunch();
            }
            else if (m_stateData.m_state == STATE_NURSES_MEDICINE_LUNCH)
            {
                Death();
            }
            else if (m_stateData.m_state == STATE_DEATH)
            {
                TreatOneAmbulacePaitent();
            }
            else if (m_stateData.m_state == STATE_WAITING_TREAT_PATIENT_FAILED)
            {
                UpdateTreatAgainWait();
            }
            else if (m_stateData.m_state == STATE_WAITING_TUTORIAL_FINISHED)
            {
                EndTutorial();
            }
        }

        /// <summary>
        /// Like most text steps it unpauses the tutorial controller, shows its text, pauses again
        /// and only then switches state, so the next input is matched against the new state.
        /// </summary>
        private void WelcomeManagement()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_WELCOME_MANAGEMENT", (int)TutorialIlustrations.ID3INTRODUCTION, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_WELCOME_MANAGEMENT);
        }

        /// <summary>
        /// First step that waits for a player action: the text box is shown with false and
        /// STATE_WAITING_DEPARTMENT_CARD_OPEN is left only by GAME_MODE_DEPARTMENT_CARD_OPENED or
        /// GAME_MODE_SWITCHED_LOGISTICS. The view is forced to floor 0, both arrows are drawn in
        /// the objective colour, and the department and emergency selectors plus the game mode
        /// panel are made available.
        /// </summary>
        private void OpenManagementCard()
        {
            TutorialController.Instance.SetPaused(false);

            MapEditorController.sm_instance.ForceFloor(0);

            var uiRed = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;

            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowSelectDepartment, uiRed);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowSelectDepartment);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectDepartment);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectEmergency);

            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowLogisticsMode, uiRed);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowLogisticsMode);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.StandardUIGameModePanel);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEPARTMENT_CARD_OPEN", (int)TutorialIlustrations.ID3ARROWDEPARTMENTANDMODE, false, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_DEPARTMENT_CARD_OPEN);
        }

        /// <summary>
        /// Reached from either of the two events that can end STATE_WAITING_DEPARTMENT_CARD_OPEN;
        /// it removes both arrows from the previous step and waits for Next.
        /// </summary>
        private void DepartmentCardInfo()
        {
            TutorialController.Instance.SetPaused(false);

            // Unlocking Emergency
            GameDBDepartment gameDBEmergency = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            Department emergency = MapScriptInterface.Instance.GetDepartmentOfType(gameDBEmergency);
            // Emergency hospitalization is unlocked here as well as in Activate.
            emergency.UnlockHospitalization();

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowSelectDepartment);
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowLogisticsMode);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEPARTMENT_CARD_INFO", (int)TutorialIlustrations.ID3ARROWDEPARTMENTANDMODE, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_DEPARTMENT_CARD_INFO);
        }

        /// <summary>
        /// Adds the chief arrow on top of the department card and waits for Next; ArrowChief is
        /// hidden again in Certainty.
        /// </summary>
        private void ChiefInfo()
        {
            TutorialController.Instance.SetPaused(false);

            var uiWhite = UISettings.Instance.TUTORIAL_COLOR_INFO;

            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowSelectDepartment, uiWhite);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowChief);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_CHIEF_INFO", (int)TutorialIlustrations.ID3ARROWDEPARTMENTANDMODE, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_TEXT_CHIEF_INFO);
        }

        /// <summary>
        /// Replaces the chief arrow with the certainty arrow in the info colour; WorkSpaces hides
        /// it again.
        /// </summary>
        private void Certainty()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowChief);

            var uiWhite = UISettings.Instance.TUTORIAL_COLOR_INFO;

            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowCertainty, uiWhite);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowCertainty);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_CERTAINTY", (int)TutorialIlustrations.ID3PATIENTSPANELS, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_CERTAINTY);
        }

        /// <summary>
        /// Forces floor 0 and switches to logistics mode by calling GameModePanelController's
        /// logistics click handler directly, so the workspace text appears in that mode whichever
        /// event opened the card.
        /// </summary>
        private void WorkSpaces()
        {
            MapEditorController.sm_instance.ForceFloor(0);

            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowCertainty);

            GameModePanelController.Instance.OnButtonLogisticsClicked();
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowHiringSelection);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_WORKSPACES_V2", (int)TutorialIlustrations.ID3ARROWHIRING, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_WORKSPACES);
        }

        /// <summary>
        /// Uncovers the staff statistics, patients and room panels covered in Activate, then waits
        /// with a false text box until GAME_MODE_HIRING_CARD_OPENED arrives.
        /// </summary>
        private void Hiring()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverStaffStatistics);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverPatientsPanel);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverRoomPanel);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HIRING_V2", (int)TutorialIlustrations.ID3ARROWHIRING, false, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_HIRING);
        }

        /// <summary>
        /// Runs when the hiring card opens in STATE_WAITING_HIRING; CoverHireStaff is shown here
        /// and removed again in HireEmployeeInfo, so during the profession and agency texts that
        /// part stays covered.
        /// </summary>
        private void HiringSelected()
        {
            TutorialController.Instance.SetPaused(false);


            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowAddDoctor);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverHireStaff);

            var uiWhite = UISettings.Instance.TUTORIAL_COLOR_INFO;

            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowHiringProfesion, uiWhite);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowHiringProfesion);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HIRING_SELECTED", (int)TutorialIlustrations.ID3ARROWHIRING, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_HIRING_SELECTED);
        }

        /// <summary>
        /// Moves the arrow from the profession choice to the agency choice and waits for Next.
        /// </summary>
        private void HiringAgency()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowHiringProfesion);

            var uiWhite = UISettings.Instance.TUTORIAL_COLOR_INFO;

            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowHiringAgency, uiWhite);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowHiringAgency);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HIRING_AGENCY", (int)TutorialIlustrations.ID3HIREEMPLOYEE, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_HIRING_AGENCY);
        }

        /// <summary>
        /// Moves the arrow to the candidate selection and lifts CoverHireStaff, so the player can
        /// now hire; the arrow stays until EmployeeCard.
        /// </summary>
        private void HireEmployeeInfo()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowHiringAgency);

            var uiWhite = UISettings.Instance.TUTORIAL_COLOR_INFO;

            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowHiringSelection, uiWhite);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowHiringSelection);

            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverHireStaff);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HIRE_EMPLOYEE_INFO_V2", (int)TutorialIlustrations.ID3ARROWHIRING, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_HIRE_EMPLOYEE_INFO);
        }

        /// <summary>
        /// Waits with a false text box for the player to select a doctor, lab specialist or nurse;
        /// the selection arrow is hidden after the pause call, and CoverHiringCard is only hidden
        /// here.
        /// </summary>
        private void EmployeeCard()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverHiringCard);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EMPLOYEE_CARD_V2", (int)TutorialIlustrations.ID3INTRODUCTION, false, string.Empty);

            TutorialController.Instance.SetPaused(true);

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowHiringSelection);

            SwitchState(STATE_WAITING_EMPLOYEE_CARD);
        }

        /// <summary>
        /// Reached only from OnGlobalEvent when one of the three profession selection events
        /// arrives in STATE_WAITING_EMPLOYEE_CARD; from here the employee card texts advance on
        /// Next.
        /// </summary>
        private void EmployeeCardLevels()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EMPLOYEE_CARD_LEVELS", (int)TutorialIlustrations.ID3INTRODUCTION, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_EMPLOYEE_CARD_LEVELS);
        }

        /// <summary>
        /// Moves the focus from levels to skills by covering levels and uncovering skills; each
        /// following card step moves the focus the same way.
        /// </summary>
        private void EmployeeCardSkills()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverLevels);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSkills);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EMPLOYEE_CARD_SKILLS", (int)TutorialIlustrations.ID3INTRODUCTION, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_EMPLOYEE_CARD_SKILLS);
        }

        /// <summary>
        /// Covers skills again and uncovers specializations; both stay in that state through the
        /// second specialization text.
        /// </summary>
        private void EmployeeCardSpecializations()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSkills);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSpecializations);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EMPLOYEE_CARD_SPECIALIZATIONS", (int)TutorialIlustrations.ID3INTRODUCTION, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_EMPLOYEE_CARD_SPECIALIZATIONS);
        }

        /// <summary>
        /// Keeps the covers from the previous step, so the specializations part stays visible for
        /// this text.
        /// </summary>
        private void EmployeeCardSecondSpecialization()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EMPLOYEE_CARD_SECOND_SPECIALIZATION", (int)TutorialIlustrations.ID3INTRODUCTION, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_EMPLOYEE_CARD_SECOND_SPECIALIZATION);
        }

        /// <summary>
        /// Covers specializations and uncovers the roles panel, which stays uncovered for the rest
        /// of the level.
        /// </summary>
        private void EmployeeCardRoles()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSpecializations);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverRolesPanel);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EMPLOYEE_CARD_ROLES", (int)TutorialIlustrations.ID3INTRODUCTION, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_EMPLOYEE_CARD_ROLES);
        }

        /// <summary>
        /// Lifts the ten management covers from Activate together with the staff card, levels,
        /// skills and specializations covers, then points the objective-coloured arrow at the
        /// management department button. The state waits for any one of five management button
        /// clicks in OnGlobalEvent.
        /// </summary>
        private void ManagementTools()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverHMdepartment);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCardHMdepartment);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCardInsurance);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverInsurance);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverAmbulance);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCardAmbulance);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverBudget);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCardBudget);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverStatistics);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCardStatistics);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverStaffCard);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverLevels);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSkills);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSpecializations);

            var uiRed = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;

            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowHMdepartment, uiRed);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowHMdepartment);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_MANAGEMENT_TOOLS", (int)TutorialIlustrations.ID3INTRODUCTION, false, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_MANAGEMENT_TOOLS);
        }

        /// <summary>
        /// Reached from any of the five management click events in STATE_WAITING_MANAGEMENT_TOOLS;
        /// it adds the hospital tools arrow, and Next then goes to DepartmentHospitalizationInfo,
        /// which hides both arrows.
        /// </summary>
        private void ManagementToolsOpened()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowHospitalTools);
            var uiRed = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowHospitalTools, uiRed);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_MANAGEMENT_TOOLS_OPENED", (int)TutorialIlustrations.ID3INTRODUCTION, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_MANAGEMENT_TOOLS_OPENED);
        }

        /// <summary>
        /// Uncovers the ambulance tool and its card and points ArrowAmbulance at it using the
        /// objective colour held in uiWhite.
        /// </summary>
        private void Ambulances()
        {
            TutorialController.Instance.SetPaused(false);

            var uiWhite = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;

            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowAmbulance, uiWhite);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowAmbulance);

            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverAmbulance);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCardAmbulance);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_AMBULANCE", (int)TutorialIlustrations.ID3AMBULANCEPANEL, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_AMBULANCE);
        }

        /// <summary>
        /// Uncovers the budget tool and its card, points ArrowBudget at it in the objective colour
        /// and waits with a false text box.
        /// </summary>
        private void BudgetInfo()
        {
            TutorialController.Instance.SetPaused(false);


            var uiWhite = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;

            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowBudget, uiWhite);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowBudget);

            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverBudget);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCardBudget);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_BUDGET", (int)TutorialIlustrations.ID3BUDGET, false, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_BUDGET);

        }

        /// <summary>
        /// Uncovers the statistics tool and its card, points ArrowStatictics at it in the objective
        /// colour and waits with a false text box.
        /// </summary>
        private void StatisticsInfo()
        {
            TutorialController.Instance.SetPaused(false);



            var uiWhite = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;

            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowStatictics, uiWhite);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowStatictics);

            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverStatistics);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCardStatistics);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_STATISTICS", (int)TutorialIlustrations.ID3EXITBUTTON, false, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_STATISTICS);

        }

        /// <summary>
        /// Clears the arrows and cards of the management step before the General Surgery
        /// explanation, then waits for Next.
        /// </summary>
        private void DepartmentHospitalizationInfo()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowHMdepartment);
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowHospitalTools);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverHospitalManagementCard);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverStaffCard);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEPARTMENT_HOSPITALIZATION_INFO", (int)TutorialIlustrations.ID3GENERALSURGERY, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_DEPARTMENT_HOSPITALIZATION_INFO);
        }

        /// <summary>
        /// Points the objective-coloured arrow at the General Surgery selector, uncovers it and
        /// shows the events and objectives panel; STATE_WAITING_HIDE_ARROW_GS is left only when
        /// General Surgery is chosen while the logistics view is active.
        /// </summary>
        private void BuildDepartmentHospitalization()
        {
            TutorialController.Instance.SetPaused(false);

            var uiWhite = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;

            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowSwitchToGS, uiWhite);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowSwitchToGS);

            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectGS);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.EventsAndObjectives);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_BUILD_DEPARTMENT_HOSPITALIZATION_V2", (int)TutorialIlustrations.ID3GENERALSURGERY, false, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_HIDE_ARROW_GS);
        }

        /// <summary>
        /// Runs once General Surgery is selected in logistics view. It covers the Emergency
        /// selector again, forces floor 1, unhides the campaign insurer hidden in Activate while
        /// covering its closing control, frames the General Surgery on-call room and enters the
        /// polled room check.
        /// </summary>
        private void HideGSArrow()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowSwitchToGS);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectEmergency);

            MapEditorController.sm_instance.ForceFloor(1);

            InsuranceManager.Instance.UnhideInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_MANAGEMENT"));

            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockClosingInsurance);

            GameDBDepartment gameDBDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT");
            Department department = MapScriptInterface.Instance.GetDepartmentOfType(gameDBDepartment);

            GameDBRoomType gameDBOnCallRoom = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM");
            Room roomTarget = MapScriptInterface.Instance.FindValidRoomWithType(gameDBOnCallRoom, department);
            // If no valid on-call room is found the camera is left where it is and the step
            // continues.
            if (roomTarget != null)
            {
                CameraController.sm_instance.ForceToWithCameraRotation(roomTarget.GetCenter(), roomTarget.GetFloorIndex());
                CameraController.sm_instance.SetMaxZoom();
            }

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEPARTMENT_HOSPITALIZATION_ROOM", (int)TutorialIlustrations.ID3GENERALSURGERY, false, string.Empty);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowMandatoryRoomsHospitalization);

            // Paused here, unlike the staffing branch of UpdateWaitingForBuiltRooms, which leaves
            // the tutorial unpaused.
            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_DEPARTMENT_HOSPITALIZATION_ROOMS);
        }

        /// <summary>
        /// Polled each frame in STATE_WAITING_DEPARTMENT_HOSPITALIZATION_ROOMS. Nothing happens
        /// until the department reports valid inpatient rooms and a valid high-priority inpatient
        /// ward exists; then, if clinic and hospitalization already work, the staffing text is
        /// skipped, otherwise the staffing arrow and text are shown. Both branches enter
        /// STATE_WAITING_DEPARTMENT_HOSPITALIZATION, so each runs at most once.
        /// </summary>
        private void UpdateWaitingForBuiltRooms()
        {
            GameDBDepartment gameDBDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT");
            Department department = MapScriptInterface.Instance.GetDepartmentOfType(gameDBDepartment);

            GameDBRoomType gameDBHighPriorityIpWard = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_HIGH_PRIORITY_INPATIENT_WARD");
            Room roomTarget = MapScriptInterface.Instance.FindValidRoomWithType(gameDBHighPriorityIpWard, department);
            if (department.m_departmentPersistentData.m_departmentValidity.m_inpatientRooms && roomTarget != null)
            {
                // With staff already in place the next frame's SpawnAmbulancePatientWait finds
                // both checks true and moves on without the staffing text.
                if (department.HasWorkingClinic() && department.HasWorkingHospitalization())
                {
                    TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowMandatoryRoomsHospitalization);
                    SwitchState(STATE_WAITING_DEPARTMENT_HOSPITALIZATION);
                }
                else
                {
                    // Unpauses without pausing again, so the player can hire and place staff while
                    // the state is polled.
                    TutorialController.Instance.SetPaused(false);

                    TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowMandatoryRoomsHospitalization);
                    TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowMandatoryStaffHospitalization);

                    // Returns to logistics mode on floor 1 and frames the on-call room, as
                    // HideGSArrow does, before showing the staffing text.
                    GameModePanelController.Instance.OnButtonLogisticsClicked();
                    MapEditorController.sm_instance.ForceFloor(1);

                    GameDBDepartment gameDBDepartment2 = Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT");
                    Department department2 = MapScriptInterface.Instance.GetDepartmentOfType(gameDBDepartment2);

                    GameDBRoomType gameDBOnCallRoom = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM");
                    Room roomTarget2 = MapScriptInterface.Instance.FindValidRoomWithType(gameDBOnCallRoom, department2);
                    if (roomTarget2 != null)
                    {
                        CameraController.sm_instance.ForceToWithCameraRotation(roomTarget2.GetCenter(), roomTarget2.GetFloorIndex());
                        CameraController.sm_instance.SetMaxZoom();
                    }

                    TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEPARTMENT_HOSPITALIZATION_STAFF_V2", (int)TutorialIlustrations.ID3GENERALSURGERYDOCTORS, false, string.Empty);

                    SwitchState(STATE_WAITING_DEPARTMENT_HOSPITALIZATION);
                }
            }
        }

        /// <summary>
        /// Called both each frame in STATE_WAITING_DEPARTMENT_HOSPITALIZATION and from the
        /// FUNCTIONAL_HOSPITALIZATION_AT_DEPARTMENT event for General Surgery; it acts only when
        /// General Surgery has a working clinic and working hospitalization. Because it switches
        /// state on success, a second trigger finds another state and is ignored.
        /// </summary>
        private void SpawnAmbulancePatientWait()
        {
            GameDBDepartment gameDBDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT");
            Department department = MapScriptInterface.Instance.GetDepartmentOfType(gameDBDepartment);

            if (department.HasWorkingClinic() && department.HasWorkingHospitalization())
            {
                TutorialController.Instance.SetPaused(false);

                TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowMandatoryStaffHospitalization);
                TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectEmergency);

                // Returns to the game view at normal speed so the ambulance patient can arrive,
                // and lifts the Emergency cover for good.
                GameModePanelController.Instance.OnButtonGameClicked(false);
                GameTimeController.Instance.OnGameSpeedNormal();

                SwitchState(STATE_WAITING_AMBULANCE_PATIENT_WAIT);
            }
        }

        /// <summary>
        /// Waits until m_timeInState is strictly above 1.0; if the counter starts the state at 0
        /// and frames take 0.5 s, it reads 0.5, 1.0, 1.5 and the spawn happens on the third frame.
        /// </summary>
        private void SpawnAmbulancePatientWaitDone()
        {
            if (m_stateData.m_timeInState > 1.0f)
            {
                SpawnAmbulancePatient();
            }
        }

        /// <summary>
        /// Spawns the first, protected patient and uncovers the radiology and ICU selectors; the
        /// state then waits for that patient to be moved back to a room.
        /// </summary>
        private void SpawnAmbulancePatient()
        {
            GameModePanelController.Instance.OnButtonGameClicked(false);

            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectRadiology);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectICU);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_AMBULANCE_PATIENT", (int)TutorialIlustrations.ID3INTRODUCTION, false, string.Empty);

            // The true argument makes the patient immortal and unable to collapse until
            // TreatOneAmbulacePaitent clears both flags.
            SpawnPatient(true);

            SwitchState(STATE_WAITING_AMBULANCE_PATIENT);
        }

        /// <summary>
        /// Polls the tracked patient each frame and moves on once its hospitalization state is
        /// BeingTransportedBackToRoom; a missing entity or missing HospitalizationComponent leaves
        /// the state unchanged.
        /// </summary>
        private void UpdateStateAmbulancePatient()
        {
            Entity luckyPatient = m_stateData.m_characters[0].GetEntity();
            if (luckyPatient != null)
            {
                if (luckyPatient.GetComponent<HospitalizationComponent>() != null)
                {
                    if (luckyPatient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.BeingTransportedBackToRoom)
                    {
                        SwitchState(STATE_WAITING_AMBULANCE_PATIENT_DELAY);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the transport five seconds (m_timeInState strictly above 5.0) before forcing floor
        /// 0, framing the patient and asking the player to take control of it with an
        /// objective-coloured arrow.
        /// </summary>
        private void UpdateStateAmbulancePatientSelect()
        {
            if (m_stateData.m_timeInState > 5.0f)
            {
                TutorialController.Instance.SetPaused(false);

                MapEditorController.sm_instance.ForceFloor(0);

                Entity luckyPatient = m_stateData.m_characters[0].GetEntity();
                if (luckyPatient != null)
                {
                    // The camera is moved only if the tracked patient entity still exists; the
                    // arrow and text are shown either way.
                    CameraController.sm_instance.ForceTo(luckyPatient.GetComponent<WalkComponent>().GetCurrentTile(), luckyPatient.GetComponent<WalkComponent>().GetFloorIndex());
                    CameraController.sm_instance.SetMaxZoom();
                }

                var uiWhite = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
                TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowPlayersControl, uiWhite);
                TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowPlayersControl);

                TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_AMBULANCE_PATIENT_SELECT", (int)TutorialIlustrations.ID3INTRODUCTION, false, string.Empty);

                TutorialController.Instance.SetPaused(true);

                SwitchState(STATE_WAITING_AMBULANCE_PATIENT_SELECT);
            }
        }

        /// <summary>
        /// Polled each frame; once the player has taken control of the tracked patient the control
        /// arrow is replaced by BlockPlayersControl and the Next-driven overview chain begins.
        /// </summary>
        private void UpdateStateAmbulancePatientSelected()
        {
            Entity luckyPatient = m_stateData.m_characters[0].GetEntity();
            if (luckyPatient != null)
            {
                if (luckyPatient.GetComponent<BehaviorPatient>().GetControlMode() == PatientControlMode.PlayerControl)
                {
                    // BlockPlayersControl stays up until TreatOneAmbulacePaitent hides it.
                    TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockPlayersControl);
                    TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowPlayersControl);

                    HospitalizationOverView();
                }
            }
        }

        /// <summary>
        /// Opens the first text of the overview chain; SelectNextStep then advances through
        /// observation and trauma centre texts.
        /// </summary>
        private void HospitalizationOverView()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_OVERVIEW", (int)TutorialIlustrations.ID3INTRODUCTION, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_HOSPITAL_OVERVIEW);
        }

        /// <summary>
        /// Observation overview text; Next goes to ObservationInfo.
        /// </summary>
        private void ObservationOverview()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_OBSERVATION", (int)TutorialIlustrations.ID3OBSERVATIONROOM, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_OBSERVATION_OVERVIEW);
        }

        /// <summary>
        /// Observation details text; Next goes to TraumaCenterOverview.
        /// </summary>
        private void ObservationInfo()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_OBSERVATION_INFO", (int)TutorialIlustrations.ID3OBSERVATIONROOM, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_OBSERVATION_INFO);
        }

        /// <summary>
        /// Trauma centre overview text; Next goes to TraumaCenterInfo.
        /// </summary>
        private void TraumaCenterOverview()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_TRAUMA_CENTER_OVERVIEW", (int)TutorialIlustrations.ID3TRAUMATICPATIENT, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_TRAUMA_CENTER_OVERVIEW);
        }

        /// <summary>
        /// Trauma centre details text; Next goes to TraumaCenterTask.
        /// </summary>
        private void TraumaCenterInfo()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_TRAUMA_CENTER_INFO", (int)TutorialIlustrations.ID3TRAUMATICPATIENT, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_TRAUMA_CENTER_INFO);
        }

        /// <summary>
        /// Leaves the tutorial unpaused at normal speed so the player can act; the state is left
        /// when a PATIENT_DIAGNOSIS_SELECTED event arrives, while ScriptUpdate lifts the diagnoses
        /// block once the patient is in bed.
        /// </summary>
        private void TraumaCenterTask()
        {
            TutorialController.Instance.SetPaused(false);

            GameTimeController.Instance.OnGameSpeedNormal();

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_TRAUMA_CENTER_TASK", (int)TutorialIlustrations.ID3INTRODUCTION, false, string.Empty);

            SwitchState(STATE_TRAUMA_CENTER_TASK);
        }

        /// <summary>
        /// Reached from the diagnosis event during the trauma centre task and starts the
        /// Next-driven hospitalization texts that end in ChangeDepartment.
        /// </summary>
        private void DepartmentHospitalization()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEPARTMENT_HOSPITALIZATION", (int)TutorialIlustrations.ID3INTRODUCTION, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_DEPARTMENT_HOSPITALIZATION);
        }

        /// <summary>
        /// Normal hospitalization text; Next goes to HighHospitalization.
        /// </summary>
        private void NormalHospitalization()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_NORMAL_HOSPITALIZATION", (int)TutorialIlustrations.ID3NORMAL, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_NORMAL_HOSPITALIZATION);
        }

        /// <summary>
        /// High hospitalization text; Next goes to IcuHospitalizationInfo.
        /// </summary>
        private void HighHospitalization()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HIGH_HOSPITALIZATION", (int)TutorialIlustrations.ID3HIGH, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_HIGH_HOSPITALIZATION);
        }

        /// <summary>
        /// ICU hospitalization text; Next goes to ChangeDepartment.
        /// </summary>
        private void IcuHospitalizationInfo()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_ICU_HOSPITALIZATION", (int)TutorialIlustrations.ID3ICU, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_ICU_HOSPITALIZATION);
        }

        /// <summary>
        /// Lifts BlockChangeDepartment from Activate and points the objective-coloured arrow at it;
        /// the state waits for the patient to be moved to General Surgery or ICU.
        /// </summary>
        private void ChangeDepartment()
        {
            TutorialController.Instance.SetPaused(false);

            var uiRed = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.HideUIElement(TutorialUIElements.BlockChangeDepartment);
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowChangeDepartment, uiRed);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowChangeDepartment);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_CHANGE_DEPARTMENT", (int)TutorialIlustrations.ID3INTRODUCTION, false, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_CHANGE_DEPARTMENT);
        }

        /// <summary>
        /// Runs when the patient has changed department; it stays unpaused and hands over to
        /// ChangeDepartmentWait, which is polled each frame.
        /// </summary>
        private void ChangeDepartmentWaitText()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowChangeDepartment);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_CHANGE_DEPARTMENT_WAIT", (int)TutorialIlustrations.ID3INTRODUCTION, false, string.Empty);

            SwitchState(STATE_CHANGE_DEPARTMENT_WAIT);
        }

        /// <summary>
        /// Waits for the tracked patient to be in bed in its new department; a missing entity or
        /// HospitalizationComponent leaves the state unchanged.
        /// </summary>
        private void ChangeDepartmentWait()
        {
            Entity luckyPatient = m_stateData.m_characters[0].GetEntity();
            if (luckyPatient != null)
            {
                if (luckyPatient.GetComponent<HospitalizationComponent>() != null)
                {
                    if (luckyPatient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.InBed)
                    {
                        DoctorsRounds();
                    }
                }
            }
        }

        /// <summary>
        /// Shows the schedules panel hidden in Activate and points an info-coloured arrow at it;
        /// Death hides that arrow three Next clicks later.
        /// </summary>
        private void DoctorsRounds()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.Schedules);

            var uiWhite = UISettings.Instance.TUTORIAL_COLOR_INFO;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowSchedule, uiWhite);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowSchedule);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DOCTORS_ROUNDS", (int)TutorialIlustrations.ID3INTRODUCTION, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_DOCTORS_ROUNDS);
        }

        /// <summary>
        /// Nurses checkups text; Next goes to MedicineLunch.
        /// </summary>
        private void NursesCheckUps()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_NURSES_CHECKUPS", (int)TutorialIlustrations.ID3INTRODUCTION, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_NURSES_CHECKUPS);
        }

        /// <summary>
        /// Nurses medicine lunch text; Next goes to Death.
        /// </summary>
        private void MedicineLunch()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_NURSES_MEDICINE_LUNCH", (int)TutorialIlustrations.ID3INTRODUCTION, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_NURSES_MEDICINE_LUNCH);
        }

        /// <summary>
        /// Hides the schedule arrow and shows the death text; Next goes to TreatOneAmbulacePaitent.
        /// </summary>
        private void Death()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowSchedule);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEATH", (int)TutorialIlustrations.ID3INTRODUCTION, true, string.Empty);

            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_DEATH);
        }

        /// <summary>
        /// Turns the tracked patient into a real task: the controls blocked earlier are released,
        /// the protection set by SpawnPatient(true) is removed, and a stabilize objective is added
        /// for that patient. The tutorial stays unpaused while UpdateTreatPatientCheck polls the
        /// outcome.
        /// </summary>
        private void TreatOneAmbulacePaitent()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.HideUIElement(TutorialUIElements.BlockPlayersControl);
            TutorialController.Instance.HideUIElement(TutorialUIElements.BlockSendHomeButton);

            // Clears both flags that SpawnPatient(true) set, so from here the death and sent-away
            // checks in UpdateTreatPatientCheck can apply to this patient.
            m_stateData.m_characters[0].GetEntity().GetComponent<BehaviorPatient>().m_state.m_fromLevelImmortal = false;
            m_stateData.m_characters[0].GetEntity().GetComponent<BehaviorPatient>().m_state.m_fromLevelNoCollapse = false;
            // UpdateTreatPatientCheck waits on ObjectivesComplete after this objective is added.
            m_stateData.m_objectives.Add(new ObjectiveStabilizePatient(m_stateData.m_characters[0].GetEntity()));

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowSchedule);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TREAT_AMBULACE_PATIENT_V2", (int)TutorialIlustrations.ID3INTRODUCTION, false, string.Empty);

            SwitchState(STATE_WAITING_TREAT_PATIENT);
        }

        /// <summary>
        /// Polled each frame in STATE_WAITING_TREAT_PATIENT with three outcomes: completed
        /// objectives lead to Finished; otherwise a triggered death or a sent-away patient clears
        /// the objectives, drops the patient from m_characters and shows a failure text that waits
        /// for Next. Death is checked first and returns, so a patient flagged both ways gets only
        /// the death text.
        /// </summary>
        private void UpdateTreatPatientCheck()
        {
            if (ObjectivesComplete())
            {
                if (m_stateData.m_state == STATE_WAITING_TREAT_PATIENT && ObjectivesComplete())
                {
                    // Objectives are cleared before Finished so nothing from this attempt remains.
                    m_stateData.m_objectives.Clear();
                    Finished();
                }
            }
            else
            {
                if (m_stateData.m_characters[0].GetEntity() != null)
                {
                    if (m_stateData.m_characters[0].GetEntity().GetComponent<BehaviorPatient>().m_state.m_deathTriggered)
                    {
                        TutorialController.Instance.SetPaused(false);

                        m_stateData.m_objectives.Clear();
                        // The failed patient is removed from m_characters before
                        // UpdateTreatAgainWait spawns a replacement, and every later step reads
                        // the patient through m_characters[0].
                        m_stateData.m_characters.Remove(m_stateData.m_characters[0].GetEntity());

                        TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TREAT_AMBULACE_PATIENT_DEAD_V2", (int)TutorialIlustrations.ID3INTRODUCTION, true, string.Empty);

                        TutorialController.Instance.SetPaused(true);

                        SwitchState(STATE_WAITING_TREAT_PATIENT_FAILED);

                        return;
                    }
                }

                if (m_stateData.m_characters[0].GetEntity() != null)
                {
                    if (m_stateData.m_characters[0].GetEntity().GetComponent<BehaviorPatient>().m_state.m_sentAway)
                    {
                        TutorialController.Instance.SetPaused(false);

                        m_stateData.m_objectives.Clear();
                        m_stateData.m_characters.Remove(m_stateData.m_characters[0].GetEntity());

                        TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TREAT_AMBULACE_PATIENT_SENT_AWAY_V2", (int)TutorialIlustrations.ID3INTRODUCTION, true, string.Empty);

                        TutorialController.Instance.SetPaused(true);

                        SwitchState(STATE_WAITING_TREAT_PATIENT_FAILED);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on Next in STATE_WAITING_TREAT_PATIENT_FAILED: shows the task text again, spawns an
        /// unprotected patient and ties a new stabilize objective to m_characters[0], then waits
        /// one second before polling resumes.
        /// </summary>
        private void UpdateTreatAgainWait()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TREAT_AMBULACE_PATIENT_V2", (int)TutorialIlustrations.ID3INTRODUCTION, false, string.Empty);

            SpawnPatient(false);
            // Built from m_characters[0], after UpdateTreatPatientCheck removed the failed patient
            // from m_characters and SpawnPatient added the new one.
            m_stateData.m_objectives.Add(new ObjectiveStabilizePatient(m_stateData.m_characters[0].GetEntity()));

            SwitchState(STATE_WAITING_TREAT_PATIENT_WAIT);
        }

        /// <summary>
        /// After m_timeInState passes 1.0, returns to STATE_WAITING_TREAT_PATIENT so
        /// UpdateTreatPatientCheck judges the new patient.
        /// </summary>
        private void UpdateTreatAgain()
        {

            if (m_stateData.m_timeInState > 1.0f)
            {
                SwitchState(STATE_WAITING_TREAT_PATIENT);
            }
        }

        /// <summary>
        /// Creates an immobile patient at a random spawn position on the ground floor with the
        /// level's first medical condition and the campaign insurer, marks it as a level patient
        /// with an active event state, adds it to the floor and tracks it in m_characters. With
        /// easyPatient true the patient is immortal and cannot collapse; false leaves both flags
        /// off.
        /// </summary>
        private void SpawnPatient(bool easyPatient)
        {
            Floor floor = Hospital.Instance.GetGroundFloor();
            Vector2i spawnPos = MapScriptInterface.Instance.GetRandomSpawnPosition();
            // Fixed amount of 35 passed to the factory with every tutorial patient.
            int money = 35;
            // Always uses MedicalConditions[0] of the level stored in Activate, so the replacement
            // patient has the same condition as the first one.
            Entity patient = SolrelixEntityFactory.CreateCharacterPatient(floor, spawnPos, m_stateData.m_currentLevel.Entry.MedicalConditions[0].Entry, PatientMobility.IMOBILE, Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_MANAGEMENT"), money, null, null);
            patient.GetComponent<BehaviorPatient>().m_state.m_fromLevel = true;
            patient.GetComponent<BehaviorPatient>().m_state.m_fromLevelImmortal = easyPatient;
            patient.GetComponent<BehaviorPatient>().m_state.m_fromLevelNoCollapse = easyPatient;
            patient.GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.ACTIVE;

            // The patient is added to the floor before it is tracked, and m_characters[0] is what
            // every later step reads.
            floor.AddCharacter(patient);

            m_stateData.m_characters.Add(patient);
        }

        /// <summary>
        /// Shows the closing text with Next, unlocks the level achievement and records
        /// LEVEL_TUTORIAL_03 as finished, all before the player leaves; the state set here makes
        /// the next Next run EndTutorial.
        /// </summary>
        private void Finished()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITALIZATION_END", (int)TutorialIlustrations.ID3INTRODUCTION, true, string.Empty);

            AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_3"));
            PlayerProfile.Instance.FinishCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_TUTORIAL_03"));
            SwitchState(STATE_WAITING_TUTORIAL_FINISHED);
        }

        /// <summary>
        /// Destroys the in-game menu, sets m_campaingPanel on the player profile and loads the
        /// title_screen scene.
        /// </summary>
        private void EndTutorial()
        {
            InGameMenuController.Instance.Destroy();
            PlayerProfile.Instance.m_campaingPanel = true;
            UnityEngine.SceneManagement.SceneManager.LoadScene("title_screen");
        }

        /// <summary>
        /// Reports idle only when the state string equals STATE_IDLE.
        /// </summary>
        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        /// <summary>
        /// Routes game events to steps; every case first checks the current state, so an event
        /// arriving in any other state is ignored and the tour cannot skip ahead.
        /// </summary>
        public override void OnGlobalEvent(GlobalEvent globalEvent)
        {
            switch (globalEvent.m_eventType)
            {
                // Any of the five management buttons ends STATE_WAITING_MANAGEMENT_TOOLS the same
                // way.
                case GlobalEventType.GAME_MODE_HM_DEPARTMENT_CLICKED:
                    if (m_stateData.m_state == STATE_WAITING_MANAGEMENT_TOOLS)
                    {
                        ManagementToolsOpened();
                    }
                    break;
                case GlobalEventType.GAME_MODE_INSURANCE_CLICKED:
                    if (m_stateData.m_state == STATE_WAITING_MANAGEMENT_TOOLS)
                    {
                        ManagementToolsOpened();
                    }
                    break;
                case GlobalEventType.GAME_MODE_AMBULANCE_CLICKED:
                    if (m_stateData.m_state == STATE_WAITING_MANAGEMENT_TOOLS)
                    {
                        ManagementToolsOpened();
                    }
                    break;
                case GlobalEventType.GAME_MODE_BUDGET_CLICKED:
                    if (m_stateData.m_state == STATE_WAITING_MANAGEMENT_TOOLS)
                    {
                        ManagementToolsOpened();
                    }
                    break;
                case GlobalEventType.GAME_MODE_STATICTICS_CLICKED:
                    if (m_stateData.m_state == STATE_WAITING_MANAGEMENT_TOOLS)
                    {
                        ManagementToolsOpened();
                    }
                    break;
                // Selecting a doctor, lab specialist or nurse all continue to the employee card
                // texts.
                case GlobalEventType.CHARACTER_SELECTED_DOCTOR:
                    if (m_stateData.m_state == STATE_WAITING_EMPLOYEE_CARD)
                    {
                        EmployeeCardLevels();
                    }
                    break;
                case GlobalEventType.CHARACTER_SELECTED_LAB_SPECIALIST:
                    if (m_stateData.m_state == STATE_WAITING_EMPLOYEE_CARD)
                    {
                        EmployeeCardLevels();
                    }
                    break;
                case GlobalEventType.CHARACTER_SELECTED_NURSE:
                    if (m_stateData.m_state == STATE_WAITING_EMPLOYEE_CARD)
                    {
                        EmployeeCardLevels();
                    }
                    break;
                case GlobalEventType.GAME_MODE_HIRING_CARD_OPENED:
                    if (m_stateData.m_state == STATE_WAITING_HIRING)
                    {
                        HiringSelected();
                    }
                    break;
                // Two separate checks: the first ends the department card wait, the second ends
                // the General Surgery wait. DepartmentCardInfo switches to
                // STATE_WAITING_DEPARTMENT_CARD_INFO, so at most one of them acts per event.
                case GlobalEventType.GAME_MODE_SWITCHED_LOGISTICS:
                    {
                        if (m_stateData.m_state == STATE_WAITING_DEPARTMENT_CARD_OPEN)
                        {
                            DepartmentCardInfo();
                        }

                        if (m_stateData.m_state == STATE_WAITING_HIDE_ARROW_GS)
                        {
                            // The department is matched against the database entry for General
                            // Surgery; switching to logistics with another department selected
                            // keeps waiting.
                            if (globalEvent.m_department == Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT"))
                            {
                                HideGSArrow();
                            }
                        }
                        break;
                    }
                case GlobalEventType.GAME_MODE_DEPARTMENT_SWITCHED:
                    {
                        if (m_stateData.m_state == STATE_WAITING_HIDE_ARROW_GS)
                        {
                            if (globalEvent.m_department == Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT"))
                            {
                                // A department switch counts only while the logistics view is
                                // active; switching to General Surgery elsewhere waits for the
                                // later switch to logistics handled above.
                                if (ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS)
                                {
                                    HideGSArrow();
                                }
                            }
                        }
                        break;
                    }
                case GlobalEventType.GAME_MODE_DEPARTMENT_CARD_OPENED:
                    if (m_stateData.m_state == STATE_WAITING_DEPARTMENT_CARD_OPEN)
                    {
                        DepartmentCardInfo();
                    }
                    break;
                // Lets the spawn wait start on the event rather than on the next frame's poll;
                // SpawnAmbulancePatientWait still checks clinic and hospitalization itself.
                case GlobalEventType.FUNCTIONAL_HOSPITALIZATION_AT_DEPARTMENT:
                    if (m_stateData.m_state == STATE_WAITING_DEPARTMENT_HOSPITALIZATION)
                    {
                        if (globalEvent.m_department == Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT"))
                        {
                            SpawnAmbulancePatientWait();
                        }
                    }
                    break;
                case GlobalEventType.PATIENT_DIAGNOSIS_SELECTED:
                    if (m_stateData.m_state == STATE_TRAUMA_CENTER_TASK)
                    {
                        DepartmentHospitalization();
                    }
                    break;
                case GlobalEventType.PATIENT_CHANGED_DEPARTMENT:
                    if (m_stateData.m_state == STATE_CHANGE_DEPARTMENT)
                    {
                        // Moving the patient to either General Surgery or ICU is accepted; any
                        // other department keeps the state.
                        if ((globalEvent.m_department == Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT")) || (globalEvent.m_department == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU")))
                        {
                            ChangeDepartmentWaitText();
                        }
                    }
                    break;
                // Every Next click goes to SelectNextStep, which decides from the current state
                // whether it advances anything.
                case GlobalEventType.TUTORIAL_CLICKED_NEXT:
                    SelectNextStep();
                    break;
                default:
                    {

                        break;
                    }
            }
        }
    }
}
