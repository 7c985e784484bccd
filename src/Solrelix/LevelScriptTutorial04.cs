/*
 * Tutorial level script run as a linear state machine. Activate blocks parts of the UI, shows the
 * welcome text, pauses and enters the first state. After that, each TUTORIAL_CLICKED_NEXT event
 * calls SelectNextStep, which runs the step for the current state. A typical step unpauses, may
 * force a floor and move the camera to a room found by department and room type, shows a text box,
 * pauses again and switches to its own state. The observation step instead waits for a
 * treatment-selected event, and the final click loads the title screen.
 */
namespace Solrelix
{
    public class LevelScriptTutorial04 : GlobalScript
    {
        // states
        private const string STATE_IDLE = "IDLE";
        /// <summary>
        /// State names are stored in m_stateData.m_state and compared by string value in
        /// SelectNextStep and OnGlobalEvent.
        /// </summary>
        private const string STATE_WELCOME_HOSPITALIZATION = "WELCOME_HOSPITALIZATION";
        private const string STATE_HOSPITAL_OVERVIEW = "HOSPITAL_OVERVIEW";
        private const string STATE_OBSERVATION_SEND = "OBSERVATION_SEND";
        private const string STATE_OBSERVATION_SENT = "OBSERVATION_SENT";
        private const string STATE_TRAUMA_CENTER_OVERVIEW = "TRAUMA_CENTER_OVERVIEW";
        private const string STATE_TRAUMA_CENTER_INFO = "TRAUMA_CENTER_INFO";
        private const string STATE_DEPARTMENT_HOSPITALIZATION = "DEPARTMENT_HOSPITALIZATION";
        private const string STATE_NORMAL_HOSPITALIZATION = "NORMAL_HOSPITALIZATION";
        private const string STATE_HIGH_HOSPITALIZATION = "HIGH_HOSPITALIZATION";
        private const string STATE_ICU_HOSPITALIZATION = "ICU_HOSPITALIZATION";
        private const string STATE_DOCTORS_ROUNDS = "DOCTORS_ROUNDS";
        private const string STATE_NURSES_CHECKUPS = "NURSES_CHECKUPS";
        private const string STATE_NURSES_MEDICINE_LUNCH = "NURSES_MEDICINE_LUNCH";
        private const string STATE_DEATH = "DEATH";
        private const string STATE_HOSPITALIZATION_END = "HOSPITALIZATION_END";

        public LevelScriptTutorial04()
        {                
        }       

        /// <summary>
        /// The blocks and hidden panels set here are not undone by any step in this script, so they
        /// stay in place until the scene is left.
        /// </summary>
        public override void Activate()
        {
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_WELCOME_HOSPITALIZATION", 384);

            // Block everything
            TutorialController.Instance.ShowUIElement(TutorialUIElements.CoverPatientCardExaminations);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockPatientCardDiagnoses);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockPlayersControl);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.BlockSendHomeButton);

            TutorialController.Instance.HideUIElement(TutorialUIElements.StandardUIGameModePanel);
            TutorialController.Instance.HideUIElement(TutorialUIElements.EventsAndObjectives);

            // The game stays paused until the player clicks next, which moves on to
            // HospitalOverView.
            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_WELCOME_HOSPITALIZATION);
        }

        /// <summary>
        /// Only the time spent in the current state is tracked; moving from one step to the next is
        /// driven entirely by events.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;
        }

        /// <summary>
        /// Each state maps to the step that follows it. OBSERVATION_SEND and IDLE have no branch,
        /// so a next click in those states does nothing. Example: in HOSPITAL_OVERVIEW a click runs
        /// ObservationSend, which sets OBSERVATION_SEND; further clicks are ignored until a
        /// treatment is chosen and ObservationSent sets OBSERVATION_SENT; the next click then runs
        /// TraumaCenterOverview.
        /// </summary>
        private void SelectNextStep()
        {
            if(m_stateData.m_state == STATE_WELCOME_HOSPITALIZATION)
            {
                HospitalOverView();
            }
            else if(m_stateData.m_state == STATE_HOSPITAL_OVERVIEW)
            {
                ObservationSend();
            }
            else if(m_stateData.m_state == STATE_OBSERVATION_SENT)
            {
                TraumaCenterOverview();
            }
            else if(m_stateData.m_state == STATE_TRAUMA_CENTER_OVERVIEW)
            {
                TraumaCenterInfo();
            }
            else if(m_stateData.m_state == STATE_TRAUMA_CENTER_INFO)
            {
                DepartmentHospitalization();
            }
            else if(m_stateData.m_state == STATE_DEPARTMENT_HOSPITALIZATION)
            {
                NormalHospitalization();
            }
            else if(m_stateData.m_state == STATE_NORMAL_HOSPITALIZATION)
            {
                HighHospitalization();
            }
            else if(m_stateData.m_state == STATE_HIGH_HOSPITALIZATION)
            {
                IcuHospitalizationInfo();
            }
            else if(m_stateData.m_state == STATE_ICU_HOSPITALIZATION)
            {
                DoctorsRounds();
            }
            else if(m_stateData.m_state == STATE_DOCTORS_ROUNDS)
            {
                NursesCheckUps();
            }
            else if(m_stateData.m_state == STATE_NURSES_CHECKUPS)
            {
                MedicineLunch();
            }
            else if(m_stateData.m_state == STATE_NURSES_MEDICINE_LUNCH)
            {
                Death();
            }
            else if(m_stateData.m_state == STATE_DEATH)
            {
                HospitalizationEnd();
            }
            else if(m_stateData.m_state == STATE_HOSPITALIZATION_END)
            {
                EndTutorial();
            }
        }

        /// <summary>
        /// Unpausing around the text box and pausing again is the pattern most steps follow.
        /// </summary>
        private void HospitalOverView()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_OVERVIEW", 384);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_HOSPITAL_OVERVIEW);
        }

        /// <summary>
        /// Forcing floor 0 before the camera move keeps the shown floor in line with the emergency
        /// rooms. This step's text box takes an extra false argument and, unlike the others, waits
        /// for a treatment choice instead of a next click.
        /// </summary>
        private void ObservationSend()
        {
            TutorialController.Instance.SetPaused(false);
            
            MapEditorController.sm_instance.ForceFloor(0);

            GameDBDepartment departmentDB = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            Department department = MapScriptInterface.Instance.GetDepartmentOfType(departmentDB);
            // The level must contain a doctor's office in the emergency department, because the
            // room is used below without a null check.
            Room targetRoom = MapScriptInterface.Instance.FindValidRoomWithType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_DOCTORS_OFFICE"), department);
                        
            CameraController.sm_instance.ForceToWithCameraRotation(targetRoom.GetCenter(), targetRoom.GetFloorIndex());
            CameraController.sm_instance.SetMaxZoom();

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_OBSERVATION_SEND", 384, false);

            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_OBSERVATION_SEND);
        }

        /// <summary>
        /// Reached only from OnGlobalEvent, when a treatment is selected while the script is in
        /// OBSERVATION_SEND.
        /// </summary>
        private void ObservationSent()
        {
            TutorialController.Instance.SetPaused(false);
            
            MapEditorController.sm_instance.ForceFloor(0);

            GameDBDepartment departmentDB = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            Department department = MapScriptInterface.Instance.GetDepartmentOfType(departmentDB);
            // Moves the camera to the emergency observation room, the ward the player was asked to
            // send the patient to.
            Room targetRoom = MapScriptInterface.Instance.FindValidRoomWithType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ER_OBSERVATION_ROOM"), department);

            CameraController.sm_instance.ForceToWithCameraRotation(targetRoom.GetCenter(), targetRoom.GetFloorIndex());
            CameraController.sm_instance.SetMaxZoom();

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_OBSERVATION_SENT", 384);

            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_OBSERVATION_SENT);
        }

        private void TraumaCenterOverview()
        {
            TutorialController.Instance.SetPaused(false);
            
            MapEditorController.sm_instance.ForceFloor(0);

            GameDBDepartment departmentDB = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            Department department = MapScriptInterface.Instance.GetDepartmentOfType(departmentDB);
            Room targetRoom = MapScriptInterface.Instance.FindValidRoomWithType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_TRAUMA_CENTER"), department);

            CameraController.sm_instance.ForceToWithCameraRotation(targetRoom.GetCenter(), targetRoom.GetFloorIndex());
            CameraController.sm_instance.SetMaxZoom();

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_TRAUMA_CENTER_OVERVIEW", 384);

            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_TRAUMA_CENTER_OVERVIEW);
        }

        /// <summary>
        /// A text-only step that leaves the camera where the previous step put it.
        /// </summary>
        private void TraumaCenterInfo()
        {
            TutorialController.Instance.SetPaused(false);
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITAL_TRAUMA_CENTER_INFO", 384);
            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_TRAUMA_CENTER_INFO);
        }

        /// <summary>
        /// Also text-only; the camera still points at the trauma center.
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

            // The inpatient wards shown in this step and the next are on floor 1.
            MapEditorController.sm_instance.ForceFloor(1);
            
            GameDBDepartment departmentDB = Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT");  
            Department department = MapScriptInterface.Instance.GetDepartmentOfType(departmentDB);
            Room targetRoom = MapScriptInterface.Instance.FindValidRoomWithType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_INPATIENT_WARD"), department);

            CameraController.sm_instance.ForceToWithCameraRotation(targetRoom.GetCenter(), targetRoom.GetFloorIndex());
            CameraController.sm_instance.SetMaxZoom();

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_NORMAL_HOSPITALIZATION", 384);

            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_NORMAL_HOSPITALIZATION);
        }

        private void HighHospitalization()
        {
            TutorialController.Instance.SetPaused(false);
            MapEditorController.sm_instance.ForceFloor(1);

            GameDBDepartment departmentDB = Database.Instance.GetEntry<GameDBDepartment>("DPT_GENERAL_SURGERY_DEPARTMENT");
            Department department = MapScriptInterface.Instance.GetDepartmentOfType(departmentDB);
            Room targetRoom = MapScriptInterface.Instance.FindValidRoomWithType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_HIGH_PRIORITY_INPATIENT_WARD"), department);
                        
            CameraController.sm_instance.ForceToWithCameraRotation(targetRoom.GetCenter(), targetRoom.GetFloorIndex());
            CameraController.sm_instance.SetMaxZoom();

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HIGH_HOSPITALIZATION", 384);

            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_HIGH_HOSPITALIZATION);
        }

        private void IcuHospitalizationInfo()
        {
            TutorialController.Instance.SetPaused(false);

            GameDBDepartment departmentDB = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
            Department department = MapScriptInterface.Instance.GetDepartmentOfType(departmentDB);

            MapEditorController.sm_instance.ForceFloor(1);

            // The ICU room is searched in the ICU department; like every other step, this needs
            // the room to exist.
            Room targetRoomICU = MapScriptInterface.Instance.FindValidRoomWithType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_INTENSIVE_CARE_UNIT"), department);
             
            CameraController.sm_instance.ForceToWithCameraRotation(targetRoomICU.GetCenter(), targetRoomICU.GetFloorIndex());
            CameraController.sm_instance.SetMaxZoom();

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_ICU_HOSPITALIZATION", 384);

            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_ICU_HOSPITALIZATION);
        }

        /// <summary>
        /// Leaves the game running; the existing note explains why. The schedule arrow is tinted
        /// with the info colour and stays visible until Death hides it.
        /// </summary>
        private void DoctorsRounds()
        {    
            TutorialController.Instance.SetPaused(false);

            GameDBDepartment departmentDB = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
            Department department = MapScriptInterface.Instance.GetDepartmentOfType(departmentDB);

            MapEditorController.sm_instance.ForceFloor(1);

            Room targetRoomDocsOnCall = MapScriptInterface.Instance.FindValidRoomWithType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"), department);
            CameraController.sm_instance.ForceToWithCameraRotation(targetRoomDocsOnCall.GetCenter(), targetRoomDocsOnCall.GetFloorIndex());
            CameraController.sm_instance.SetMaxZoom();

            UnityEngine.Color col = UISettings.Instance.TUTORIAL_COLOR_INFO;
            TutorialController.Instance.ChangeIElementColor(TutorialUIElements.ArrowSchedule, col);
            TutorialController.Instance.ShowUIElement(TutorialUIElements.ArrowSchedule);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DOCTORS_ROUNDS", 384);
            
            // Sadly, pause doesn't work at this moment since behaviors are taken into account in simulated time, 
            // so we need to wait till doctors are in before we can pause the simulation somehow.

            SwitchState(STATE_DOCTORS_ROUNDS);
        }

        /// <summary>
        /// There is no unpause here because DoctorsRounds left the simulation running; this step
        /// pauses it again.
        /// </summary>
        private void NursesCheckUps()
        {
            GameDBDepartment departmentDB = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
            Department department = MapScriptInterface.Instance.GetDepartmentOfType(departmentDB);

            MapEditorController.sm_instance.ForceFloor(1);

            Room targetRoomNursesStation = MapScriptInterface.Instance.FindValidRoomWithType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION"), department);
            CameraController.sm_instance.ForceToWithCameraRotation(targetRoomNursesStation.GetCenter(), targetRoomNursesStation.GetFloorIndex());
            CameraController.sm_instance.SetMaxZoom();

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_NURSES_CHECKUPS", 384);

            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_NURSES_CHECKUPS);
        }

        /// <summary>
        /// Text-only step; the camera stays on the nurses' station.
        /// </summary>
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
            // The schedule arrow shown in DoctorsRounds is removed here, the only UI element this
            // script undoes.
            TutorialController.Instance.HideUIElement(TutorialUIElements.ArrowSchedule);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_DEATH", 384);

            // This we can pause, since Death is triggered manually in the ProcedureMaxMoodDecay.
            // For example, from the patient collapsing
            TutorialController.Instance.SetPaused(true);

            SwitchState(STATE_DEATH);
        }

        private void HospitalizationEnd()
        {
            TutorialController.Instance.SetPaused(false);

            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_HOSPITALIZATION_END", 384);

            TutorialController.Instance.SetPaused(true);
            SwitchState(STATE_HOSPITALIZATION_END);
        }

        /// <summary>
        /// Ends the level by destroying the in-game menu controller and loading the title_screen
        /// scene; no further state is set.
        /// </summary>
        private void EndTutorial()
        {
            InGameMenuController.Instance.Destroy();
            UnityEngine.SceneManagement.SceneManager.LoadScene("title_screen");
        }

        /// <summary>
        /// None of the steps in this script switch to IDLE, so the script reports idle only when
        /// its state data holds that value.
        /// </summary>
        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        /// <summary>
        /// All other event types are ignored. A treatment selection matters only in
        /// OBSERVATION_SEND, so a treatment chosen during any other step does not change the
        /// tutorial.
        /// </summary>
        public override void OnGlobalEvent(GlobalEvent globalEvent)
        {
            switch(globalEvent.m_eventType)
            {
                case GlobalEventType.PATIENT_TREATMENT_SELECTED:

                    if(m_stateData.m_state == STATE_OBSERVATION_SEND)
                        ObservationSent();

                    break;
                case GlobalEventType.TUTORIAL_CLICKED_NEXT:

                    SelectNextStep();
                    break;
            }
        }
    }
}
