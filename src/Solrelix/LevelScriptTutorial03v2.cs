/*
 * Runs a scripted hospital tutorial level as a state machine whose current step is the string in
 * m_stateData.m_state. Activate covers most of the interface, contracts one insurance company,
 * unlocks the needed departments, then pauses and waits for the first Next click. Three paths move
 * the state on: TUTORIAL_CLICKED_NEXT goes through SelectNextStep, player actions arrive as global
 * events in OnGlobalEvent, and ScriptUpdate polls steps that depend on elapsed time or on a
 * spawned patient's condition. Each step method reveals or hides UI pieces, shows one text box and
 * calls SwitchState, so the current state decides which single next step any input can start. The
 * patient held at m_stateData.m_characters[0] links the later steps, up to a stabilization
 * objective that either finishes the level or leads to a retry.
 */
using UnityEngine;
using UnityEngine.UI;
using GLib;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Solrelix
{
    /// <summary>
    /// The class is not partial, so m_stateData, SwitchState and ObjectivesComplete, which are used
    /// but not declared here, come from GlobalScript or its ancestors. m_stateData carries
    /// everything shared between steps: the state string, the time spent in it, the level entry,
    /// the tracked characters and the objectives list.
    /// </summary>
    public class LevelScriptTutorial03v2 : GlobalScript
    {
        /// <summary>
        /// Does no setup. All level state is prepared in Activate, which has to run before any
        /// update or event handling because SpawnPatient reads the m_currentLevel that Activate
        /// stores.
        /// </summary>
        public LevelScriptTutorial03v2()
        {
        }

        public override void Activate()
        {
            // Stored before anything else because SpawnPatient later takes each patient's medical
            // condition from this level entry's MedicalConditions[0].
            m_stateData.m_currentLevel = PlayerProfile.Instance.m_currentLevel;
                
            // Add UI elements to cover and not allow player to click on them
            TutorialController.Instance.ShowTextBox("TUTORIAL_MANAGEMENT_INTRODUCTION", 384);
            // Each ShowUIElement call below raises a Cover or Block element. Later steps lift them
            // one at a time with HideUIElement as the tutorial reaches each part, and some, such
            // as CoverChiefSelect, are raised again once their page is done.
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverChiefSelect);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverCertainty);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverStaffStatistics);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientsPanel);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverRoomPanel);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverAddDoctor);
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
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverNightTime);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverDepValidation);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverDepButtons);
            // The Block elements stay up much longer than the covers. BlockChangeDepartment is
            // lifted in ChangeDepartment, BlockPatientCardDiagnoses once the trauma patient is in
            // bed, and BlockSendHomeButton in TreatOneAmbulacePaitent.
            TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockRoomPanel);       
            TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockSendHomeButton);  
            TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockChangeDepartment);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockPatientCardDiagnoses);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectDepartment);  
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectEmergency);    
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectRadiology);       
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectICU);           
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectGS);          
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectDepartmentRest);      
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockClosingAmbulance);      
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockClosingDepartment);     
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockClosingDepartmentManagement);   

            // Hide elements, will be shown at specific time during the level
            TutorialController.Instance.HideUIElement(TutorialUIElements.StandardUIGameModePanel);
            TutorialController.Instance.HideUIElement(TutorialUIElements.EventsAndObjectives);
            TutorialController.Instance.HideUIElement(TutorialUIElements.Schedules);

            // Hide all insurance companies to only show the one this level, otherwise the user could already access the management mode and the investor access
            InsuranceManager.Instance.HideAllInsuranceCompanies();

            // Contract the insurance company this level
            GameDBInsuranceCompany insuranceCampaign = Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_MANAGEMENT");
            // The contract is made after every company has been hidden. HideGSArrow later unhides
            // this same entry, looked up by the same id, and SpawnPatient gives each tutorial
            // patient this company as well.
            InsuranceManager.Instance.ContractInsuranceCompany(insuranceCampaign);

            // Unlock the necessary departments
            GameDBDepartment emergencyDepartmentEntry = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            // Each department is resolved from its database entry by id. The unlocks differ by
            // department: emergency only gets hospitalization unlocked, radiology only gets
            // Unlock, and ICU and general surgery get both.
            Department emergencyDepartment = MapScriptInterface.Instance.GetDepartmentOfType(emergencyDepartmentEntry);
            emergencyDepartment.UnlockHospitalization();

            GameDBDepartment radiologyDepartmentEntry = Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY");
            Department radiologyDepartment = MapScriptInterface.Instance.GetDepartmentOfType(radiologyDepartmentEntry);
            radiologyDepartment.Unlock();

            // Unlock the ICU department which is the Trauma Center
            GameDBDepartment traumaDepartmentEntry = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
            Department traumaDepartment = MapScriptInterface.Instance.GetDepartmentOfType(traumaDepartmentEntry);
            traumaDepartment.Unlock();
            traumaDepartment.UnlockHospitalization();

            // Unlock general surgery
            GameDBDepartment departmentGeneralSurgeryEntry = Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT");
            // General surgery is the department the player later completes with rooms and staff.
            // UpdateWaitingForBuiltRooms and the FUNCTIONAL_HOSPITALIZATION_AT_DEPARTMENT event
            // both check for this same entry.
            Department departmentGeneralSurgery = MapScriptInterface.Instance.GetDepartmentOfType(departmentGeneralSurgeryEntry);
            departmentGeneralSurgery.Unlock();
            departmentGeneralSurgery.UnlockHospitalization();

            // Pause the level initially.
		    TutorialController.Instance.SetPaused(true);

            // Leaves the level paused in WAITING_INTRODUCTION. Only a TUTORIAL_CLICKED_NEXT event
            // moves on from here, through SelectNextStep into WelcomeManagement.
            SwitchState(STATE_WAITING_INTRODUCTION);
        }
        /// <summary>
        /// The three dispatchers (ScriptUpdate, SelectNextStep and OnGlobalEvent) compare these
        /// values as strings. Each constant's value must therefore differ from every other one; two
        /// equal values would make the dispatchers treat two steps as the same step.
        /// </summary>
        const string STATE_IDLE = "IDLE";

        // DOCTOR HIRE STATES
        const string STATE_WAITING_INTRODUCTION = "WAITING_INTRODUCTION";
        const string STATE_WAITING_WELCOME_MANAGEMENT = "WAITING_WELCOME_MANAGEMENT"; 
        /// <summary>
        /// SelectNextStep has no branch for WAITING_DEPARTMENT_CARD_OPEN, so Next clicks are
        /// ignored in it. Only a logistics switch or the department-card-opened event moves the
        /// state on.
        /// </summary>
        const string STATE_WAITING_DEPARTMENT_CARD_OPEN = "WAITING_DEPARTMENT_CARD_OPEN";
        const string STATE_WAITING_DEPARTMENT_CARD_INFO = "WAITING_DEPARTMENT_CARD_INFO";
        const string STATE_WAITING_TEXT_CHIEF_INFO = "STATE_WAITING_TEXT_CHIEF_INFO";
        const string STATE_WAITING_CERTAINTY = "WAITING_CERTAINTY";
        const string STATE_WAITING_VALIDATION_PANEL = "WAITING_VALIDATION_PANEL"; 
        /// <summary>
        /// WAITING_HIRING also has no Next branch. It waits for GAME_MODE_ADD_DOCTOR_CLICKED, and
        /// the three hiring pages after it are plain Next clicks.
        /// </summary>
        const string STATE_WAITING_HIRING = "WAITING_HIRING";
        const string STATE_WAITING_HIRING_SELECTED = "WAITING_HIRING_SELECTED";
        const string STATE_WAITING_HIRING_OPTIONS = "WAITING_HIRING_OPTIONS";
        const string STATE_WAITING_HIRING_AGENCY = "WAITING_HIRING_AGENCY";
        const string STATE_WAITING_HIRE_EMPLOYEE_INFO = "WAITING_HIRE_EMPLOYEE_INFO";
        const string STATE_WAITING_WORKSPACES = "WAITING_WORKSPACES";
        /// <summary>
        /// WAITING_EMPLOYEE_CARD ends when a doctor, lab specialist or nurse is selected. The card
        /// states after it each advance on a Next click.
        /// </summary>
        const string STATE_WAITING_EMPLOYEE_CARD = "WAITING_EMPLOYEE_CARD";
        const string STATE_WAITING_EMPLOYEE_CARD_LEVELS = "WAITING_EMPLOYEE_CARD_LEVELS";
        const string STATE_WAITING_EMPLOYEE_CARD_SKILLS = "WAITING_EMPLOYEE_CARD_SKILLS";
        const string STATE_WAITING_EMPLOYEE_CARD_SPECIALIZATIONS = "WAITING_EMPLOYEE_CARD_SPECIALIZATIONS";
        const string STATE_WAITING_EMPLOYEE_CARD_SECOND_SPECIALIZATION = "WAITING_EMPLOYEE_CARD_SECOND_SPECIALIZATION";
        const string STATE_WAITING_EMPLOYEE_CARD_ROLES = "WAITING_EMPLOYEE_CARD_ROLES";

        // MANAGEMENT MODE
        const string STATE_WAITING_NIGHT_SHIFT = "WAITING_NIGHT_SHIFT";
        /// <summary>
        /// Each management tab uses a pair of states. The plain state waits for the matching
        /// GAME_MODE_*_CLICKED event, and the _OPENED state waits for a Next click that moves on to
        /// the next tab's arrow.
        /// </summary>
        const string STATE_WAITING_DEPATMENTS = "WAITING_DEPATMENTS";
        const string STATE_WAITING_DEPATMENTS_OPENED = "WAITING_DEPATMENTS_OPENED";
        const string STATE_WAITING_INSURANCE = "WAITING_INSURANCE";
        const string STATE_WAITING_INSURANCE_OPENED = "WAITING_INSURANCE_OPENED";
        const string STATE_WAITING_AMBULANCE = "WAITING_AMBULANCE";
        const string STATE_WAITING_AMBULANCE_OPENED = "STATE_WAITING_AMBULANCE_OPENED";
        const string STATE_WAITING_BUDGET = "WAITING_BUDGET";
        const string STATE_WAITING_BUDGET_OPENED = "WAITING_BUDGET_OPENED";
        const string STATE_WAITING_STATISTICS = "WAITING_STATISTICS";
        const string STATE_WAITING_STATISTICS_OPENED = "WAITING_STATISTICS_OPENED";

        // BUILD DEPARTMENT HOSPITALIZATION
        const string STATE_WAITING_DEPARTMENT_HOSPITALIZATION_INFO = "WAITING_DEPARTMENT_HOSPITALIZATION_INFO";
        /// <summary>
        /// WAITING_HIDE_ARROW_GS ends once general surgery is selected in logistics mode. The
        /// _ROOMS state is then polled every frame, and WAITING_DEPARTMENT_HOSPITALIZATION waits
        /// for that department to be reported functional.
        /// </summary>
        const string STATE_WAITING_HIDE_ARROW_GS = "WAITING_HIDE_ARROW_GS";
        const string STATE_WAITING_DEPARTMENT_HOSPITALIZATION_ROOMS = "WAITING_DEPARTMENT_HOSPITALIZATION_ROOMS";
        const string STATE_WAITING_DEPARTMENT_HOSPITALIZATION = "WAITING_DEPARTMENT_HOSPITALIZATION";

        // PATIENT AMBULANCE
        const string STATE_WAITING_AMBULANCE_PATIENT_WAIT = "AMBULANCE_PATIENT_WAIT";
        /// <summary>
        /// ScriptUpdate polls the ambulance patient states. AMBULANCE_PATIENT_WAIT waits for
        /// m_timeInState to pass 1.0, WAITING_AMBULANCE_PATIENT waits on the patient's transport
        /// state, _DELAY waits for 6.0, and _SELECT waits for the patient to be put under player
        /// control.
        /// </summary>
        const string STATE_WAITING_AMBULANCE_PATIENT = "WAITING_AMBULANCE_PATIENT";
        const string STATE_WAITING_AMBULANCE_PATIENT_DELAY = "WAITING_AMBULANCE_PATIENT_DELAY";
        const string STATE_WAITING_AMBULANCE_PATIENT_SELECT = "WAITING_AMBULANCE_PATIENT_SELECT";

        // HOSPITALIZATION CENTER
        const string STATE_HOSPITAL_OVERVIEW = "HOSPITAL_OVERVIEW";
        /// <summary>
        /// The hospitalization center states are text pages that advance on Next clicks.
        /// TRAUMA_CENTER_TASK is the exception: ScriptUpdate polls it and the
        /// PATIENT_DIAGNOSIS_SELECTED event ends it.
        /// </summary>
        const string STATE_OBSERVATION_OVERVIEW = "OBSERVATION_OVERVIEW";
        const string STATE_OBSERVATION_INFO = "OBSERVATION_INFO";
        const string STATE_TRAUMA_CENTER_OVERVIEW = "TRAUMA_CENTER_OVERVIEW";
        const string STATE_TRAUMA_CENTER_INFO = "TRAUMA_CENTER_INFO";
        const string STATE_TRAUMA_CENTER_TASK = "TRAUMA_CENTER_TASK";

        const string STATE_DEPARTMENT_HOSPITALIZATION = "DEPARTMENT_HOSPITALIZATION";
        const string STATE_NORMAL_HOSPITALIZATION = "NORMAL_HOSPITALIZATION";
        const string STATE_HIGH_HOSPITALIZATION = "HIGH_HOSPITALIZATION";
        const string STATE_ICU_HOSPITALIZATION = "ICU_HOSPITALIZATION";

        /// <summary>
        /// CHANGE_DEPARTMENT waits for PATIENT_CHANGED_DEPARTMENT. CHANGE_DEPARTMENT_WAIT is then
        /// polled until the patient is back in bed.
        /// </summary>
        const string STATE_CHANGE_DEPARTMENT = "CHANGE_DEPARTMENT";
        const string STATE_CHANGE_DEPARTMENT_WAIT = "CHANGE_DEPARTMENT_WAIT";
        const string STATE_DOCTORS_ROUNDS = "DOCTORS_ROUNDS";
        const string STATE_NURSES_CHECKUPS = "NURSES_CHECKUPS";
        const string STATE_NURSES_MEDICINE_LUNCH = "NURSES_MEDICINE_LUNCH";

        const string STATE_DEATH = "DEATH";

        /// <summary>
        /// The treatment loop works as follows. WAITING_TREAT_PATIENT is polled for success or
        /// failure, _FAILED waits for a Next click to spawn a replacement, and _WAIT holds until
        /// m_timeInState passes 1.0 before polling resumes.
        /// </summary>
        const string STATE_WAITING_TREAT_PATIENT = "WAITING_TREAT_PATIENT";
        const string STATE_WAITING_TREAT_PATIENT_FAILED = "WAITING_TREAT_PATIENT_FAILED";
        const string STATE_WAITING_TREAT_PATIENT_WAIT = "WAITING_TREAT_PATIENT_WAIT";
        const string STATE_WAITING_TUTORIAL_FINISHED = "WAITING_TUTORIAL_FINISHED";



        /// <summary>
        /// Runs every frame. It adds deltaTime to m_timeInState, then dispatches only the states
        /// that advance on time or on the patient's condition; every other state does nothing here
        /// and waits for OnGlobalEvent. The else-if chain runs at most one branch per call, so
        /// polling for a newly entered state starts on the next frame.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            // The delay checks further down compare against 1.0 and 6.0. With deltaTime near
            // 0.0167 per frame, the 6.0 check passes after roughly 360 frames of accumulated time.
            m_stateData.m_timeInState += deltaTime;

            if (m_stateData.m_state == STATE_WAITING_AMBULANCE_PATIENT)
            {
                // Precondition for this branch and the other patient branches:
                // SpawnAmbulancePatient has already put the patient at m_characters[0] before the
                // state is entered.
                UpdateStateAmbulancePatient();
            }
            else if (m_stateData.m_state == STATE_WAITING_AMBULANCE_PATIENT_DELAY)
            {
                // In the DELAY state the method that runs is UpdateStateAmbulancePatientSelect,
                // which shows the player-control arrow after the delay. In the SELECT state,
                // UpdateStateAmbulancePatientSelected waits for that control change.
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
            else if (m_stateData.m_state == STATE_TRAUMA_CENTER_TASK)
            {
                // On every frame that the trauma patient is InBed, the diagnosis block is hidden
                // again. Once the block is down, picking a diagnosis raises
                // PATIENT_DIAGNOSIS_SELECTED, which OnGlobalEvent turns into
                // DepartmentHospitalization.
                if(m_stateData.m_characters[0].GetEntity() != null)
                {
                    if(m_stateData.m_characters[0].GetEntity().GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.InBed)
                    {
                        TutorialController.Instance.HideUIElement(TutorialUIElements.BlockPatientCardDiagnoses);
                    }
                } 
            }                       
        }

        /// <summary>
        /// Maps the current state to the step that a Next click starts. States without a branch
        /// here, such as WAITING_HIRING or WAITING_AMBULANCE, ignore the click and wait for a game
        /// event or a polled condition. Each step except EndTutorial ends in SwitchState, so one
        /// click advances exactly one step.
        /// </summary>
        private void SelectNextStep()
        {            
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
               // WAITING_DEPARTMENT_CARD_INFO is entered through an event in OnGlobalEvent, but
               // leaving it takes a Next click.
               ChiefInfo();
            }
            else if (m_stateData.m_state == STATE_WAITING_TEXT_CHIEF_INFO)
            {
              Certainty();
            }
            else if (m_stateData.m_state == STATE_WAITING_CERTAINTY)
            {
               Hiring();
            }
            else if (m_stateData.m_state == STATE_WAITING_HIRING_SELECTED)
            {
               // HiringSelected is entered from GAME_MODE_ADD_DOCTOR_CLICKED. From there,
               // HiringOptions, HiringAgency and HireEmployeeInfo each follow a single click.
               HiringOptions();
            }
            else if (m_stateData.m_state == STATE_WAITING_HIRING_OPTIONS)
            {
               HiringAgency();
            }
            else if (m_stateData.m_state == STATE_WAITING_HIRING_AGENCY)
            {
               HireEmployeeInfo();
            }
            else if (m_stateData.m_state == STATE_WAITING_HIRE_EMPLOYEE_INFO)
            {
               WorkSpaces();
            }
           
            else if (m_stateData.m_state == STATE_WAITING_VALIDATION_PANEL)
            {
                // A Next click in WAITING_VALIDATION_PANEL runs the same Hiring step as
                // WAITING_CERTAINTY does.
                Hiring();
            }
            else if (m_stateData.m_state == STATE_WAITING_WORKSPACES)
            {
                EmployeeCard();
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
                // NightShift starts the management-mode part. From here on, the tab states
                // alternate between event waits and Next waits.
                NightShift();
            }
            else if (m_stateData.m_state == STATE_WAITING_DEPATMENTS_OPENED)
            {
                InsuranceCompany();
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
                // After the statistics page, the script moves on to building hospitalization in
                // general surgery.
                DepartmentHospitalizationInfo();
            }
            else if (m_stateData.m_state ==  STATE_WAITING_DEPARTMENT_HOSPITALIZATION_INFO)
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
                // TraumaCenterTask leaves the game running. The next move comes from ScriptUpdate
                // and the diagnosis event, not from a Next click.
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
                 // DEATH is the last text page; the click after it starts the stabilization
                 // objective.
                 TreatOneAmbulacePaitent();
            }
            else if (m_stateData.m_state == STATE_WAITING_TREAT_PATIENT_FAILED)
            {
                 // A Next click after a failed attempt runs UpdateTreatAgainWait, which spawns a
                 // replacement patient.
                 UpdateTreatAgainWait();
            }
            else if (m_stateData.m_state == STATE_WAITING_TUTORIAL_FINISHED)
            {
                 // The click after Finished leaves the level.
                 EndTutorial();
            }
        }

        /// <summary>
        /// Like most steps below, it clears the pause, changes the UI and shows its text, then sets
        /// the pause again, so the level is paused when the step returns. Steps whose next state is
        /// polled while the simulation runs leave out the final SetPaused(true): TraumaCenterTask,
        /// ChangeDepartmentWaitText, SpawnAmbulancePatientWait, TreatOneAmbulacePaitent,
        /// UpdateTreatAgainWait and Finished.
        /// </summary>
        private void WelcomeManagement()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_WELCOME_MANAGEMENT", 384);
            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_WELCOME_MANAGEMENT);
        }
        /// <summary>
        /// Reveals the department selector and the logistics button, each with an arrow, and moves
        /// the view to floor 0. The next step starts on either switching to logistics or opening
        /// the department card; OnGlobalEvent handles both.
        /// </summary>
        private void OpenManagementCard()
        {
            TutorialController.Instance.SetPaused(false);

            MapEditorController.sm_instance.ForceFloor(0); 

            // In this class, arrows colored TUTORIAL_COLOR_OBJECTIVE mark a step the player must
            // carry out (a click, a selection or building). Arrows colored TUTORIAL_COLOR_INFO go
            // with pages that close on a Next click.
            Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowSelectDepartment, arrowColor);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowSelectDepartment);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectDepartment);      
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectEmergency);    
 

            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowLogisticsMode, arrowColor);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowLogisticsMode);
            // This panel was hidden in Activate and is shown again from this step onward.
            TutorialController.Instance.ShowUIElement(TutorialUIElements.StandardUIGameModePanel);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEPARTMENT_CARD_OPEN", 391, false);
            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_DEPARTMENT_CARD_OPEN);
    }

        /// <summary>
        /// Two different events lead here, yet it runs only once. Whichever event arrives first
        /// moves the state away from WAITING_DEPARTMENT_CARD_OPEN, and the state check then ignores
        /// the other. Emergency hospitalization is unlocked again here, as in Activate.
        /// </summary>
        private void DepartmentCardInfo()
        {
            TutorialController.Instance.SetPaused(false);   

            GameDBDepartment emergencyDepartmentEntry = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            Department emergencyDepartment = MapScriptInterface.Instance.GetDepartmentOfType(emergencyDepartmentEntry);
            emergencyDepartment.UnlockHospitalization();

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowSelectDepartment);
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowLogisticsMode);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEPARTMENT_CARD_INFO", 384);

            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_DEPARTMENT_CARD_INFO);
        }
        /// <summary>
        /// Recolors the department arrow, which the previous step hid, to the info color and points
        /// at the chief area instead. CoverChiefSelect is lifted only for this page; Certainty
        /// raises it again.
        /// </summary>
        private void ChiefInfo()
        {
            TutorialController.Instance.SetPaused(false);    
            
            Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_INFO;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowSelectDepartment, arrowColor);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowChief);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverChiefSelect);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_CHIEF_INFO", 384);               
            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_TEXT_CHIEF_INFO); 
        }
        /// <summary>
        /// Swaps the chief arrow for the certainty arrow. The single gap in the covers moves from
        /// the chief selector to the certainty display.
        /// </summary>
        private void Certainty()
        {
            TutorialController.Instance.SetPaused(false);      
                               
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowChief);
            
            Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_INFO;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowCertainty, arrowColor);

            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowCertainty);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverChiefSelect);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCertainty);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_CERTAINTY", 174);                                              
            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WAITING_CERTAINTY);
        }
        /// <summary>
        /// Lifts the covers on the chief, certainty, staff statistics, patient and room panels
        /// together, so the whole staff side is open after this page. The state then waits for
        /// GAME_MODE_ADD_DOCTOR_CLICKED.
        /// </summary>
        private void Hiring()
        {
            TutorialController.Instance.SetPaused(false);        
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverAddDoctor);   
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowCertainty);   

            Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowAddDoctor, arrowColor);   

            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowAddDoctor);            
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverChiefSelect);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCertainty);
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverStaffStatistics);  
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverPatientsPanel);  
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverRoomPanel);   
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HIRING", 92, false);                                              
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_HIRING);
        }
        /// <summary>
        /// Raises CoverHireStaff over the hiring window while its pages are read. HireEmployeeInfo
        /// lifts it three clicks later, when the arrow moves to the selection list.
        /// </summary>
        private void HiringSelected()
        {
            TutorialController.Instance.SetPaused(false);     
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowAddDoctor);   
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverHireStaff);    
            
            Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_INFO;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowHiringProfesion, arrowColor);   
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowHiringProfesion);   

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HIRING_SELECTED", 92);                                              
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_HIRING_SELECTED);
        }
         /// <summary>
         /// Shows text only. ArrowHiringProfesion therefore stays on screen until HiringAgency
         /// hides it.
         /// </summary>
         private void HiringOptions()
        {
            TutorialController.Instance.SetPaused(false);     
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HIRING_OPTIONS", 92);                                              
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_HIRING_OPTIONS);
        }

        /// <summary>
        /// Moves the info arrow from the profession choice to the agency choice.
        /// </summary>
        private void HiringAgency()
        {
            TutorialController.Instance.SetPaused(false);     
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowHiringProfesion);  
            
            Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_INFO;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowHiringAgency, arrowColor); 
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowHiringAgency);  
                       
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HIRING_AGENCY", 480);                                              
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_HIRING_AGENCY);
        }
        /// <summary>
        /// Moves the info arrow to the selection list and lifts CoverHireStaff, so the candidates
        /// can now be clicked.
        /// </summary>
        private void HireEmployeeInfo()
        {
            TutorialController.Instance.SetPaused(false);     
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowHiringAgency);  
            
             Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_INFO;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowHiringSelection, arrowColor);   
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowHiringSelection);  

            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverHireStaff);   
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HIRE_EMPLOYEE_INFO", 92);                                              
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_HIRE_EMPLOYEE_INFO);

        }
        /// <summary>
        /// Forces floor 0 before the pause is lifted, then shows the workspaces text and pauses
        /// again.
        /// </summary>
        private void WorkSpaces()
        {
            MapEditorController.sm_instance.ForceFloor(0); 

            TutorialController.Instance.SetPaused(false);    
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowHiringSelection);        
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_WORKSPACES", 895);       
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_WORKSPACES);

        }
        /// <summary>
        /// Switches the panel back to game mode through OnButtonGameClicked(false) and lifts
        /// CoverHiringCard. The state then waits for a staff member to be selected: the doctor, lab
        /// specialist and nurse selection events all qualify.
        /// </summary>
        private void EmployeeCard()
        {          
            TutorialController.Instance.SetPaused(false); 
            GameModePanelController.Instance.OnButtonGameClicked(false);

            
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverHiringCard);                
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EMPLOYEE_CARD", 384, false);                                              
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_EMPLOYEE_CARD);
        }
        /// <summary>
        /// Covers skills, specializations and roles, so only the levels section stays open. Each
        /// following page uncovers one section and covers the previous one, in this order: levels,
        /// skills, specializations, roles.
        /// </summary>
        private void EmployeeCardLevels()
        {          
            TutorialController.Instance.SetPaused(false);           
            
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSkills);            
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSpecializations);            
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverRolesPanel);                                        
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EMPLOYEE_CARD_LEVELS", 384);                                              
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_EMPLOYEE_CARD_LEVELS);
        }
        private void EmployeeCardSkills()
        {          
            TutorialController.Instance.SetPaused(false);     
            
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverLevels);            
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSkills); 
                           
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EMPLOYEE_CARD_SKILLS", 384);                                              
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_EMPLOYEE_CARD_SKILLS);
        }
        private void EmployeeCardSpecializations()
        {           
            TutorialController.Instance.SetPaused(false);                       
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSkills);            
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSpecializations); 

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EMPLOYEE_CARD_SPECIALIZATIONS", 384);                                              
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_EMPLOYEE_CARD_SPECIALIZATIONS);
        }
        /// <summary>
        /// Makes no cover changes; this page uses the specialization section that the previous step
        /// uncovered.
        /// </summary>
        private void EmployeeCardSecondSpecialization()
        {
            TutorialController.Instance.SetPaused(false);          

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EMPLOYEE_CARD_SECOND_SPECIALIZATION", 384);                                              
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_EMPLOYEE_CARD_SECOND_SPECIALIZATION);
        }
        /// <summary>
        /// Re-covers specializations and uncovers the roles panel, the last of the four card
        /// sections.
        /// </summary>
        private void EmployeeCardRoles()
        {           
            TutorialController.Instance.SetPaused(false);                       
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSpecializations);            
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverRolesPanel); 

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_EMPLOYEE_CARD_ROLES", 384);                                              
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_EMPLOYEE_CARD_ROLES);
        }
        /// <summary>
        /// Switches the panel to logistics and lifts the level, skill and specialization covers.
        /// CoverRolesPanel was already lifted, so all four employee-card sections end up uncovered.
        /// The state then waits for a click on the night-time control.
        /// </summary>
        private void NightShift()
        {
            TutorialController.Instance.SetPaused(false); 
            GameModePanelController.Instance.OnButtonLogisticsClicked();
            
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverLevels);            
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSkills);            
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSpecializations);  

            Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowNightTime, arrowColor); 
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverNightTime);   
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowNightTime); 
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_NIGHT_SHIFT", 104, false);            
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_NIGHT_SHIFT);
        }
        /// <summary>
        /// Reached only from GAME_MODE_NIGHT_SHIFT_CLICKED in WAITING_NIGHT_SHIFT. Opens the
        /// hospital-management department tab, its card and the staff card, then waits for
        /// GAME_MODE_HM_DEPARTMENT_CLICKED.
        /// </summary>
        private void Departments()
        {
            TutorialController.Instance.SetPaused(false);          
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowNightTime);

            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverHMdepartment);            
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCardHMdepartment);    
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverStaffCard);    

            Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowHMdepartment, arrowColor); 
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowHMdepartment); 
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEPARTMENTS", 225, false);            
                    
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_DEPATMENTS);
        }
        /// <summary>
        /// Each *Opened method only hides the arrow of the tab just clicked and shows that tab's
        /// follow-up text. The tab's cover stays lifted, so the tab remains usable for the rest of
        /// the level.
        /// </summary>
        private void DepartmentsOpened()
        {
            TutorialController.Instance.SetPaused(false);               

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowHMdepartment);            
           
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEPARTMENTS_OPENED", 225);            
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_DEPATMENTS_OPENED);
        }
        /// <summary>
        /// Follows a Next click in WAITING_DEPATMENTS_OPENED. Opens the insurance tab and its card
        /// with an arrow, then waits for GAME_MODE_INSURANCE_CLICKED.
        /// </summary>
        private void InsuranceCompany()
        {
            TutorialController.Instance.SetPaused(false);  
           
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCardInsurance);            
            
            Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowInsurance, arrowColor); 

            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverInsurance);            
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowInsurance);            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_INSURANCE_COMPANY", 227, false);            
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_INSURANCE);
        }
        private void InsuranceCompanyOpened()
        {
            TutorialController.Instance.SetPaused(false);  
           
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowInsurance); 
                      
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_INSURANCE_COMPANY_OPENED", 227);            
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_INSURANCE_OPENED);
        }
        /// <summary>
        /// Has the same shape as InsuranceCompany but for the ambulance tab and card.
        /// GAME_MODE_AMBULANCE_CLICKED then leads to AmbulanceOpened.
        /// </summary>
        private void Ambulances()
        {
            TutorialController.Instance.SetPaused(false);          
            
            Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowAmbulance, arrowColor);                          

            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowAmbulance);   
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverAmbulance);       
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCardAmbulance);            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_AMBULANCE", 250);            
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_AMBULANCE);
        }
        private void AmbulanceOpened()
        {
            TutorialController.Instance.SetPaused(false);                      

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowAmbulance);            
           
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_AMBULANCE_OPENED", 250);            
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_AMBULANCE_OPENED);
        }
        /// <summary>
        /// Opens the budget tab and card; GAME_MODE_BUDGET_CLICKED then leads to BudgetInfoOpened.
        /// </summary>
        private void BudgetInfo()
        {
            TutorialController.Instance.SetPaused(false);          
            
            Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowBudget, arrowColor);             
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowBudget);        

            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverBudget);       
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCardBudget);            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_BUDGET", 229, false);            
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_BUDGET);
        }

        private void BudgetInfoOpened()
        {
            TutorialController.Instance.SetPaused(false);                      

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowBudget);            
           
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_BUDGET_OPENED", 229);            
            TutorialController.Instance.SetPaused(true);            
            SwitchState(STATE_WAITING_BUDGET_OPENED);
        }

        /// <summary>
        /// Opens the statistics tab and card; GAME_MODE_STATICTICS_CLICKED then leads to
        /// StatisticsInfoOpened.
        /// </summary>
        private void StatisticsInfo()
        {
            TutorialController.Instance.SetPaused(false);           
            
            Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowStatictics, arrowColor);           
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowStatictics);   
            
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverStatistics);       
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverCardStatistics);            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_STATISTICS", 231, false);            
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_STATISTICS);
        }
        private void StatisticsInfoOpened()
        {
            TutorialController.Instance.SetPaused(false);                      

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowStatictics);            
           
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_STATISTICS_OPENED", 231);            
            TutorialController.Instance.SetPaused(true);
            
            SwitchState(STATE_WAITING_STATISTICS_OPENED);
        }

        /// <summary>
        /// Lifts the hospital-management card and staff card covers, then shows the first
        /// hospitalization page.
        /// </summary>
        private void DepartmentHospitalizationInfo()
        {
            TutorialController.Instance.SetPaused(false);           
                        
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverHospitalManagementCard);   
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverStaffCard);   
           
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEPARTMENT_HOSPITALIZATION_INFO", 396);            
            TutorialController.Instance.SetPaused(true);            
            
            SwitchState(STATE_WAITING_DEPARTMENT_HOSPITALIZATION_INFO);
        }
        /// <summary>
        /// Opens the general surgery selector with an arrow and brings back the events and
        /// objectives panel hidden in Activate. The state only ends when general surgery is the
        /// selected department in logistics mode; OnGlobalEvent offers two event paths to that.
        /// </summary>
        private void BuildDepartmentHospitalization()
        {
            TutorialController.Instance.SetPaused(false);           
           
            Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowSwitchToGS, arrowColor);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowSwitchToGS);   
            
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectGS); 
            TutorialController.Instance.ShowUIElement(TutorialUIElements.EventsAndObjectives); 
          
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_BUILD_DEPARTMENT_HOSPITALIZATION_V2", 396, false);            
            TutorialController.Instance.SetPaused(true);            
            
            SwitchState(STATE_WAITING_HIDE_ARROW_GS);
        }
        /// <summary>
        /// Re-covers the emergency selector, forces floor 1, and unhides the campaign insurance
        /// company while raising CoverBlockClosingInsurance over its closing control. The level is
        /// left paused here; UpdateWaitingForBuiltRooms lifts the pause once the rooms check
        /// passes.
        /// </summary>
        private void HideGSArrow()
        {
            TutorialController.Instance.SetPaused(false);         

            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowSwitchToGS);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverSelectEmergency); 
            MapEditorController.sm_instance.ForceFloor(1);    

            GameDBInsuranceCompany insuranceCampaign = Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_MANAGEMENT");
            InsuranceManager.Instance.UnhideInsuranceCompany(insuranceCampaign);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverBlockClosingInsurance); 

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEPARTMENT_HOSPITALIZATION_ROOM", 396, false);            
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowMandatoryRoomsHospitalization);            
            TutorialController.Instance.SetPaused(true);            
            
            SwitchState(STATE_WAITING_DEPARTMENT_HOSPITALIZATION_ROOMS);
        }
        
        /// <summary>
        /// Polled every frame in the _ROOMS state. It fetches general surgery by id on each call
        /// and advances once the department's m_inpatientRooms validity flag is true. While the
        /// flag stays false nothing changes, so the state can last any length of time.
        /// </summary>
        private void UpdateWaitingForBuiltRooms()
        {
            GameDBDepartment departmentGeneralSurgeryEntry = Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT");
            Department departmentGeneralSurgery = MapScriptInterface.Instance.GetDepartmentOfType(departmentGeneralSurgeryEntry);
            if(departmentGeneralSurgery.m_departmentPersistentData.m_departmentValidity.m_inpatientRooms)
            {
                // On the frame the rooms check passes, the rooms arrow is swapped for the staff
                // arrow. The view goes to logistics on floor 1 and the game is left unpaused,
                // while FUNCTIONAL_HOSPITALIZATION_AT_DEPARTMENT is awaited.
                TutorialController.Instance.SetPaused(false); 
                TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowMandatoryRoomsHospitalization);  
                TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowMandatoryStaffHospitalization);  
                GameModePanelController.Instance.OnButtonLogisticsClicked();
                MapEditorController.sm_instance.ForceFloor(1);     
                TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEPARTMENT_HOSPITALIZATION_STAFF", 396, false);            
                
                SwitchState(STATE_WAITING_DEPARTMENT_HOSPITALIZATION);
            }
        }
        /// <summary>
        /// Entered from FUNCTIONAL_HOSPITALIZATION_AT_DEPARTMENT for general surgery. Hides the
        /// staff arrow and the emergency selector cover, then returns to game mode at normal speed.
        /// SpawnAmbulancePatient creates the patient itself once m_timeInState passes 1.0.
        /// </summary>
        private void SpawnAmbulancePatientWait()
        {
            TutorialController.Instance.SetPaused(false); 
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowMandatoryStaffHospitalization);  
            TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectEmergency);  
            GameModePanelController.Instance.OnButtonGameClicked(false);
            GameTimeController.Instance.OnGameSpeedNormal();
            
            SwitchState(STATE_WAITING_AMBULANCE_PATIENT_WAIT);
        }      
        private void SpawnAmbulancePatientWaitDone()
        {     
            // Example: with deltaTime of 0.4 per frame, m_timeInState reads 0.4, 0.8, then 1.2, so
            // the spawn happens on the third frame, provided the count started near zero when this
            // state was entered.
            if(m_stateData.m_timeInState > 1.0f)
            {
                SpawnAmbulancePatient();
            }
        }        
        /// <summary>
        /// Lifts the radiology and ICU selector covers and shows the ambulance patient text. It
        /// spawns an easy patient (immortal and unable to collapse) as m_characters[0]. The game is
        /// not paused here.
        /// </summary>
        private void SpawnAmbulancePatient()
        { 
          GameModePanelController.Instance.OnButtonGameClicked(false);
          TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectRadiology);            
          TutorialController.Instance.HideUIElement(TutorialUIElements.CoverSelectICU);        
          TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_AMBULANCE_PATIENT", 396, false);            
          SpawnPatient(true); 

          SwitchState(STATE_WAITING_AMBULANCE_PATIENT);
        }
        /// <summary>
        /// Checks both the entity and its HospitalizationComponent for null before reading the
        /// state, so a frame where either is missing simply waits. Advances when the patient's
        /// hospitalization state is BeingTransportedBackToRoom.
        /// </summary>
        private void UpdateStateAmbulancePatient()
        {
            GLib.Entity patient = m_stateData.m_characters[0].GetEntity();

            if( patient != null && patient.GetComponent<HospitalizationComponent>() != null &&
                patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.BeingTransportedBackToRoom)
            {
                SwitchState(STATE_WAITING_AMBULANCE_PATIENT_DELAY);
            }
        }        
        /// <summary>
        /// Waits until m_timeInState passes 6.0, then forces floor 0, points an arrow at the
        /// patient control and pauses. This is the only place in the class that shows
        /// ArrowPlayersControl.
        /// </summary>
        private void UpdateStateAmbulancePatientSelect()
        {
            if(m_stateData.m_timeInState > 6.0f)
            {
                TutorialController.Instance.SetPaused(false);  
                MapEditorController.sm_instance.ForceFloor(0);      

                Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
                TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowPlayersControl, arrowColor); 
                TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowPlayersControl); 
                TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_AMBULANCE_PATIENT_SELECT", 384, false);            
                TutorialController.Instance.SetPaused(true);
                
                SwitchState(STATE_WAITING_AMBULANCE_PATIENT_SELECT);
            }
        }
        /// <summary>
        /// Polled in the SELECT state. Once the patient's BehaviorPatient reports PlayerControl,
        /// BlockPlayersControl goes up over the control and the arrow is hidden. The overview text
        /// follows in the same frame through HospitalizationOverView. BlockPlayersControl stays up
        /// until TreatOneAmbulacePaitent.
        /// </summary>
        private void UpdateStateAmbulancePatientSelected()
        {
            GLib.Entity patient = m_stateData.m_characters[0].GetEntity();

            if( patient != null && patient.GetComponent<BehaviorPatient>().GetControlMode() == PatientControlMode.PlayerControl)
            {
                TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockPlayersControl);
                TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowPlayersControl);
                
                HospitalizationOverView();
            }
        }
        /// <summary>
        /// Called directly from the polling method rather than through SelectNextStep. Next clicks
        /// then lead on through the observation and trauma center pages.
        /// </summary>
        private void HospitalizationOverView()
        {
            TutorialController.Instance.SetPaused(false);   
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_OVERVIEW", 384);            
            TutorialController.Instance.SetPaused(true);            
            
            SwitchState(STATE_HOSPITAL_OVERVIEW);
        }
        /// <summary>
        /// Each of the four pages from here to TraumaCenterInfo is a text step that advances on
        /// Next.
        /// </summary>
        private void ObservationOverview()
        {
            TutorialController.Instance.SetPaused(false);   
                      
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_OBSERVATION", 820);            
            TutorialController.Instance.SetPaused(true);            
            
            SwitchState(STATE_OBSERVATION_OVERVIEW);
        }
        private void ObservationInfo()
        {
            TutorialController.Instance.SetPaused(false);  
                        
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_OBSERVATION_INFO", 820);            
            TutorialController.Instance.SetPaused(true);            
            
            SwitchState(STATE_OBSERVATION_INFO);
        }
        private void TraumaCenterOverview()
        {
            TutorialController.Instance.SetPaused(false);   
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_TRAUMA_CENTER_OVERVIEW", 814);            
            TutorialController.Instance.SetPaused(true);            
            
            SwitchState(STATE_TRAUMA_CENTER_OVERVIEW);
        }
        private void TraumaCenterInfo()
        {
            TutorialController.Instance.SetPaused(false);  
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_TRAUMA_CENTER_INFO", 814);            
            TutorialController.Instance.SetPaused(true);            
            
            SwitchState(STATE_TRAUMA_CENTER_INFO);
        }
        /// <summary>
        /// Sets normal game speed and leaves the level unpaused, so the patient's hospitalization
        /// can progress while ScriptUpdate watches for InBed. The diagnosis event then leads to
        /// DepartmentHospitalization.
        /// </summary>
        private void TraumaCenterTask()
        {
            TutorialController.Instance.SetPaused(false); 
            GameTimeController.Instance.OnGameSpeedNormal();
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_TRAUMA_CENTER_TASK", 384, false);            
     
            SwitchState(STATE_TRAUMA_CENTER_TASK);
        }
        /// <summary>
        /// Reached from PATIENT_DIAGNOSIS_SELECTED in the trauma task state. Starts the run of Next
        /// pages on hospitalization levels, which ends at ChangeDepartment.
        /// </summary>
        private void DepartmentHospitalization()
        {
            TutorialController.Instance.SetPaused(false);  
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEPARTMENT_HOSPITALIZATION", 384);            
            TutorialController.Instance.SetPaused(true);            
            
            SwitchState(STATE_DEPARTMENT_HOSPITALIZATION);
        }
        private void NormalHospitalization()
        {
            TutorialController.Instance.SetPaused(false);  
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_NORMAL_HOSPITALIZATION", 836);            
            TutorialController.Instance.SetPaused(true);            
            
            SwitchState(STATE_NORMAL_HOSPITALIZATION);
        }
        private void HighHospitalization()
        {
            TutorialController.Instance.SetPaused(false);  
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HIGH_HOSPITALIZATION", 838);            
            TutorialController.Instance.SetPaused(true);            
            
            SwitchState(STATE_HIGH_HOSPITALIZATION);
        }
        private void IcuHospitalizationInfo()
        {
            TutorialController.Instance.SetPaused(false);  
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_ICU_HOSPITALIZATION", 826);            
            TutorialController.Instance.SetPaused(true);            
            
            SwitchState(STATE_ICU_HOSPITALIZATION);
        } 

        /// <summary>
        /// Lifts BlockChangeDepartment and points at the change control. A
        /// PATIENT_CHANGED_DEPARTMENT event naming general surgery or ICU then calls
        /// ChangeDepartmentWaitText.
        /// </summary>
        private void ChangeDepartment()
        {
            TutorialController.Instance.SetPaused(false);   

            Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_OBJECTIVE;
            TutorialController.Instance.HideUIElement(TutorialUIElements.BlockChangeDepartment);
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowChangeDepartment, arrowColor);             
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowChangeDepartment);            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_CHANGE_DEPARTMENT", 384, false);            
            TutorialController.Instance.SetPaused(true);            
            
            SwitchState(STATE_CHANGE_DEPARTMENT);
        }     
        /// <summary>
        /// Hides the change arrow and leaves the game running while the patient is moved.
        /// ScriptUpdate then polls ChangeDepartmentWait until the patient is InBed.
        /// </summary>
        private void ChangeDepartmentWaitText()
        {
            TutorialController.Instance.SetPaused(false);   
          
          
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowChangeDepartment);            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_CHANGE_DEPARTMENT_WAIT", 384, false);            
              
            
            SwitchState(STATE_CHANGE_DEPARTMENT_WAIT);
        }  
        /// <summary>
        /// Uses the same null checks as UpdateStateAmbulancePatient. When the patient reaches
        /// InBed, DoctorsRounds runs in the same frame.
        /// </summary>
        private void ChangeDepartmentWait()
        {
            GLib.Entity patient = m_stateData.m_characters[0].GetEntity();

            if( patient != null && patient.GetComponent<HospitalizationComponent>() != null &&
                patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.InBed)
            {
               DoctorsRounds();
            }
        }   
        /// <summary>
        /// Brings back the Schedules element hidden in Activate and points an info arrow at it. The
        /// arrow stays through the nurses pages and is hidden by Death.
        /// </summary>
        private void DoctorsRounds()
        {
            TutorialController.Instance.SetPaused(false);            

            TutorialController.Instance.ShowUIElement(TutorialUIElements.Schedules);
            Color arrowColor = UISettings.Instance.TUTORIAL_COLOR_INFO;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowSchedule, arrowColor); 
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowSchedule);       
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DOCTORS_ROUNDS", 384);            
            TutorialController.Instance.SetPaused(true);                        
            
            SwitchState(STATE_DOCTORS_ROUNDS);
        } 
         private void NursesCheckUps()
        {
            TutorialController.Instance.SetPaused(false);   
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_NURSES_CHECKUPS", 384);            
            TutorialController.Instance.SetPaused(true);                        
            
            SwitchState(STATE_NURSES_CHECKUPS);
        }
        private void MedicineLunch()
        {
            TutorialController.Instance.SetPaused(false);   
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_NURSES_MEDICINE_LUNCH", 384);            
            TutorialController.Instance.SetPaused(true);                        
            
            SwitchState(STATE_NURSES_MEDICINE_LUNCH);
        }
        private void Death()
        {
            TutorialController.Instance.SetPaused(false);        
              
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowSchedule);            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEATH", 384);            
            TutorialController.Instance.SetPaused(true);                        
            
            SwitchState(STATE_DEATH);
        } 

        /// <summary>
        /// Turns the easy patient into a normal one and unblocks the player-control and send-home
        /// controls. It then adds an ObjectiveStabilizePatient for that patient and leaves the game
        /// running. UpdateTreatPatientCheck then chooses between Finished and a retry.
        /// </summary>
        private void TreatOneAmbulacePaitent()
        {
            TutorialController.Instance.SetPaused(false);   

            TutorialController.Instance.HideUIElement(TutorialUIElements.BlockPlayersControl);
            TutorialController.Instance.HideUIElement(TutorialUIElements.BlockSendHomeButton); 

            // SpawnPatient(true) set both flags to true. Once they are cleared the patient can die
            // or be sent away, which is what the failure branches of UpdateTreatPatientCheck react
            // to.
            m_stateData.m_characters[0].GetEntity().GetComponent<BehaviorPatient>().m_state.m_fromLevelImmortal = false;  
            m_stateData.m_characters[0].GetEntity().GetComponent<BehaviorPatient>().m_state.m_fromLevelNoCollapse = false;     

            m_stateData.m_objectives.Add(new ObjectiveStabilizePatient(m_stateData.m_characters[0].GetEntity()));  
                        
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowSchedule);          
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TREAT_AMBULACE_PATIENT_V2", 384, false);            
               
            
            SwitchState(STATE_WAITING_TREAT_PATIENT);
        }
        /// <summary>
        /// Success is checked first: when ObjectivesComplete is true, the objectives are cleared
        /// and Finished runs. Otherwise, if the entity exists, death is tested before being sent
        /// away, so a patient with both flags set gets the death text. When the entity is null and
        /// the objectives are incomplete, the frame does nothing.
        /// </summary>
        private void UpdateTreatPatientCheck()
        {                
            if(ObjectivesComplete())
            {                
                if( m_stateData.m_state == STATE_WAITING_TREAT_PATIENT && ObjectivesComplete())
                {
                    m_stateData.m_objectives.Clear();
                    Finished();
                }
            }
            else if(m_stateData.m_characters[0].GetEntity() != null)
            {
                GLib.Entity patient = m_stateData.m_characters[0].GetEntity();
                
                if(m_stateData.m_characters[0].GetEntity().GetComponent<BehaviorPatient>().m_state.m_deathTriggered)
                {
                    TutorialController.Instance.SetPaused(false);   
                    
                    // Each failure branch clears the objectives, drops the patient from
                    // m_characters and pauses in the FAILED state. From there, a Next click spawns
                    // a new patient.
                    m_stateData.m_objectives.Clear();                    
                    // Once the failed patient is removed, the replacement that
                    // UpdateTreatAgainWait spawns takes index 0, as long as the list holds no
                    // other character.
                    m_stateData.m_characters.Remove(m_stateData.m_characters[0].GetEntity());  

                    TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TREAT_AMBULACE_PATIENT_DEAD_V2", 384);            
                    TutorialController.Instance.SetPaused(true);     
                                                    
                    SwitchState(STATE_WAITING_TREAT_PATIENT_FAILED); 
                }
                else if(m_stateData.m_characters[0].GetEntity().GetComponent<BehaviorPatient>().m_state.m_sentAway)
                {
                    TutorialController.Instance.SetPaused(false);   
                    
                    m_stateData.m_objectives.Clear(); 
                    m_stateData.m_characters.Remove(m_stateData.m_characters[0].GetEntity());  
                    TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TREAT_AMBULACE_PATIENT_SENT_AWAY_V2", 384);            
                    TutorialController.Instance.SetPaused(true);     
                                        
                    SwitchState(STATE_WAITING_TREAT_PATIENT_FAILED); 
                }                 
            }        
        } 

        /// <summary>
        /// Runs on a Next click in the FAILED state. It spawns a normal patient (easyPatient is
        /// false, so the patient can die or collapse from the start) and binds a new stabilization
        /// objective to m_characters[0].
        /// </summary>
        private void UpdateTreatAgainWait()
        {
            TutorialController.Instance.SetPaused(false);  
            
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_TREAT_AMBULACE_PATIENT_V2", 384, false);            
             
            SpawnPatient(false); 
            
            // Depends on the earlier Remove, so that index 0 is the patient just added and not the
            // one that failed.
            m_stateData.m_objectives.Add(new ObjectiveStabilizePatient(m_stateData.m_characters[0].GetEntity()));  
            SwitchState(STATE_WAITING_TREAT_PATIENT_WAIT);
        } 
        /// <summary>
        /// Example: a frame that takes m_timeInState from 0.9 to 1.05 switches back to
        /// WAITING_TREAT_PATIENT, and UpdateTreatPatientCheck first runs on the following frame.
        /// </summary>
        private void UpdateTreatAgain()
        {                    
            if(m_stateData.m_timeInState > 1.0f)
            {
                SwitchState(STATE_WAITING_TREAT_PATIENT);
            }
        }   
 
        /// <summary>
        /// Creates a patient on the ground floor at a random spawn position. It uses the current
        /// level's first medical condition, IMOBILE mobility, the campaign insurance company
        /// contracted in Activate and a maxWaitingTime of 35. The level entry must list at least
        /// one medical condition, since index 0 is read directly.
        /// </summary>
        private void SpawnPatient(bool easyPatient)
        {
            Floor floor = Hospital.Instance.GetGroundFloor();
            Vector2i pos = MapScriptInterface.Instance.GetRandomSpawnPosition();
            int maxWaitingTime = 35; 

            GLib.Entity patient = SolrelixEntityFactory.CreateCharacterPatient(floor, pos, m_stateData.m_currentLevel.Entry.MedicalConditions[0].Entry, PatientMobility.IMOBILE, Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_CAMPAIGN_MANAGEMENT"), maxWaitingTime);
            
            // m_fromLevel and the ACTIVE event state are set for every spawned patient.
            // easyPatient sets only the immortal and no-collapse flags: SpawnPatient(true) makes
            // both true, SpawnPatient(false) makes both false.
            patient.GetComponent<BehaviorPatient>().m_state.m_fromLevel = true;
            patient.GetComponent<BehaviorPatient>().m_state.m_fromLevelImmortal = easyPatient;
            patient.GetComponent<BehaviorPatient>().m_state.m_fromLevelNoCollapse = easyPatient;
            patient.GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.ACTIVE;

            // The patient is added to the floor first and then appended to m_characters. The rest
            // of the script reads the list at index 0.
            floor.AddCharacter(patient);
            m_stateData.m_characters.Add(patient);
        }       

        /// <summary>
        /// Unlocks the level's achievement and records LEVEL_TUTORIAL_03 as finished in the player
        /// profile. Completion is recorded here, before the final Next click, not in EndTutorial.
        /// </summary>
        private void Finished()
        {            
            TutorialController.Instance.SetPaused(false);   
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITALIZATION_END", 384);
            AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_3"));
            PlayerProfile.Instance.FinishCampaignLevel(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_TUTORIAL_03"));        

            SwitchState(STATE_WAITING_TUTORIAL_FINISHED);
        }
        /// <summary>
        /// Destroys the in-game menu and sets m_campaingPanel on the profile before the
        /// title_screen scene load is requested, so the flag is already set when that scene starts.
        /// </summary>
        private void EndTutorial()
		{
            InGameMenuController.Instance.Destroy();
            PlayerProfile.Instance.m_campaingPanel = true;
			UnityEngine.SceneManagement.SceneManager.LoadScene("title_screen");		
		}

        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        /// <summary>
        /// Each case first checks that the script is in the matching waiting state, so an event at
        /// any other point is ignored, for example GAME_MODE_INSURANCE_CLICKED while in
        /// WAITING_BUDGET. Only TUTORIAL_CLICKED_NEXT is passed on without a state check, and
        /// SelectNextStep then does its own.
        /// </summary>
        public override void OnGlobalEvent(GlobalEvent globalEvent)
        {
            switch (globalEvent.m_eventType)
            {        
                case GlobalEventType.GAME_MODE_HM_DEPARTMENT_CLICKED:
                {
                    if (m_stateData.m_state == STATE_WAITING_DEPATMENTS) 
                        DepartmentsOpened();                         
                }
                break;  
                case GlobalEventType.GAME_MODE_INSURANCE_CLICKED:
                {
                    if (m_stateData.m_state == STATE_WAITING_INSURANCE) 
                        InsuranceCompanyOpened();                         
                }
                break;   
                case GlobalEventType.GAME_MODE_AMBULANCE_CLICKED:
                {
                    if (m_stateData.m_state == STATE_WAITING_AMBULANCE) 
                        AmbulanceOpened();                         
                }
                break;    
                  case GlobalEventType.GAME_MODE_BUDGET_CLICKED:
                {
                    if (m_stateData.m_state == STATE_WAITING_BUDGET) 
                        BudgetInfoOpened();                         
                }
                break;
                  case GlobalEventType.GAME_MODE_STATICTICS_CLICKED:
                {
                    if (m_stateData.m_state == STATE_WAITING_STATISTICS) 
                        StatisticsInfoOpened();                         
                }
                break;   
                // The three CHARACTER_SELECTED cases share one action: selecting a doctor, lab
                // specialist or nurse in WAITING_EMPLOYEE_CARD opens the card pages.
                case GlobalEventType.CHARACTER_SELECTED_DOCTOR:
                {
                    if (m_stateData.m_state == STATE_WAITING_EMPLOYEE_CARD)                     
                                EmployeeCardLevels();
                        
                }
                break;  
                case GlobalEventType.CHARACTER_SELECTED_LAB_SPECIALIST:
                {
                    if (m_stateData.m_state == STATE_WAITING_EMPLOYEE_CARD)                     
                                EmployeeCardLevels();   
                        
                }
                break;
                case GlobalEventType.CHARACTER_SELECTED_NURSE:
                {
                    if (m_stateData.m_state == STATE_WAITING_EMPLOYEE_CARD)                     
                                EmployeeCardLevels();  
                        
                }
                break;   
                case GlobalEventType.GAME_MODE_ADD_DOCTOR_CLICKED:
                {
                    if (m_stateData.m_state == STATE_WAITING_HIRING)                     
                                HiringSelected();  
                        
                }
                break; 
                // The two checks are separate ifs, but they cannot both fire on one event. After
                // DepartmentCardInfo runs, the state is WAITING_DEPARTMENT_CARD_INFO, which the
                // second check does not match.
                case GlobalEventType.GAME_MODE_SWITCHED_LOGISTICS:
                {
                    if (m_stateData.m_state == STATE_WAITING_DEPARTMENT_CARD_OPEN)                     
                        DepartmentCardInfo();        

                    if (m_stateData.m_state == STATE_WAITING_HIDE_ARROW_GS)                     
                    {                        
                        GameDBDepartment generalSurgeryEntry = Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT");
                        // The event itself reports a switch into logistics, so only the department
                        // is checked here; the DEPARTMENT_SWITCHED case below checks the view mode
                        // instead. Example: switching to logistics with general surgery selected
                        // ends here, while selecting general surgery when already in logistics
                        // ends in the other case.
                        if(globalEvent.m_department == generalSurgeryEntry)
                        { 
                          HideGSArrow();
                        }      
                    }
                }
                break;  
                case GlobalEventType.GAME_MODE_DEPARTMENT_SWITCHED:
                {
                    if (m_stateData.m_state == STATE_WAITING_HIDE_ARROW_GS)                     
                    {                        
                        GameDBDepartment generalSurgeryEntry = Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT");
                        // Selecting general surgery outside logistics mode leaves the state
                        // waiting; the player then has to switch to logistics, which the case
                        // above handles.
                        if(globalEvent.m_department == generalSurgeryEntry && ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS)
                        { 
                          HideGSArrow();
                        }     
                    }
                }
                break; 
                case GlobalEventType.GAME_MODE_DEPARTMENT_CARD_OPENED:
                {
                    if (m_stateData.m_state == STATE_WAITING_DEPARTMENT_CARD_OPEN)                     
                        DepartmentCardInfo();                 
                }
                break;  
                case GlobalEventType.FUNCTIONAL_HOSPITALIZATION_AT_DEPARTMENT:
                {
                    if (m_stateData.m_state == STATE_WAITING_DEPARTMENT_HOSPITALIZATION)                     
                    {          
                        GameDBDepartment departmentEntry = Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT");
                        // Only general surgery counts; if hospitalization becomes functional in
                        // any other department, the state keeps waiting.
                        if(globalEvent.m_department == departmentEntry)
                        {
                          SpawnAmbulancePatientWait();
                        }
                    }    
                }
                break;  
                
                case GlobalEventType.PATIENT_DIAGNOSIS_SELECTED:
                {
                    // Diagnosis selection only matters during the trauma task. ScriptUpdate lifts
                    // the diagnosis block once the patient is InBed.
                    if (m_stateData.m_state == STATE_TRAUMA_CENTER_TASK)                     
                    {          
                         DepartmentHospitalization();                        
                    }    
                }
                break; 
                case GlobalEventType.GAME_MODE_NIGHT_SHIFT_CLICKED:
                {
                    if (m_stateData.m_state == STATE_WAITING_NIGHT_SHIFT)                     
                    {          
                         Departments();                        
                    }    
                }
                break; 
                case GlobalEventType.PATIENT_CHANGED_DEPARTMENT:
                {
                    if (m_stateData.m_state == STATE_CHANGE_DEPARTMENT)                     
                    {          
                        GameDBDepartment departmentEntry = Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT");
                        GameDBDepartment lowIcuEntry    = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
                        
                        // A move into either general surgery or ICU is accepted as the patient's
                        // new department.
                        if(globalEvent.m_department == departmentEntry || globalEvent.m_department == lowIcuEntry)
                        {       
                            ChangeDepartmentWaitText();
                        }                       
                    }    
                }  
                break;       
                case GlobalEventType.TUTORIAL_CLICKED_NEXT:
                {
                    // Next clicks reach SelectNextStep in every state; states without a branch
                    // there ignore them.
                    SelectNextStep();
                }
                break;         
            }
        }
    }
}
