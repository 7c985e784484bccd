/*
 * Drives the panel of portrait slots for the doctors the player controls, plus the statistics of
 * the selected one and a camera-follow toggle. Awake wires the slot, add, remove and follow
 * buttons, each capturing its slot index. Update then, every frame, shows one slot per entry in
 * Hospital's controlled-doctor list and refreshes its highlight color, name, portrait, rating
 * gauge and tooltips. AddDoctor, SelectDoctor and RemoveDoctor change that list and the selected
 * doctor in Hospital state, which the next Update picks up. While following is on, Update also
 * moves the camera, and the current floor, to the selected doctor.
 */
using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public class ControlledDoctorsPanelController : MonoBehaviour
{
    /// <summary>
    /// One portrait segment per slot. Update walks its length and uses the same index into
    /// m_addDoctorButtons and m_highlightArrows, so those arrays need at least as many entries.
    /// </summary>
    public GameObject[] m_segmentDoctors;
    /// <summary>
    /// Only the button whose index equals the controlled-doctor count is shown, so it always sits
    /// at the first free slot.
    /// </summary>
    public GameObject[] m_addDoctorButtons;
    /// <summary>
    /// Button i removes the doctor at position i of the controlled list at the moment of the click.
    /// </summary>
    public GameObject[] m_removeDoctorButtons;
    public GameObject[] m_highlightArrows;
    /// <summary>
    /// Floating picker that AddDoctor opens and positions next to the free slot.
    /// </summary>
    public GameObject m_selectDoctorPanel;

    public GameObject m_statisticsTextCuredToday;
    public GameObject m_statisticsTextCuredTotal;
    public GameObject m_statisticsTextDead;
    public GameObject m_statisticsTextDiagnosticPercentage;
    public GameObject m_followButton;
    
    /// <summary>
    /// Toggled by the follow button; Update clears it when no selected doctor entity exists.
    /// </summary>
    public bool m_followEnabled;

    /// <summary>
    /// Reused for the tooltip and statistics strings; its Length is set to 0 before each use, so
    /// earlier text never leaks in.
    /// </summary>
    private readonly System.Text.StringBuilder m_cachedStringBuilder = new System.Text.StringBuilder();

    void Awake()
    {
        int doctorIndex = 0;
        foreach (GameObject doctor in m_segmentDoctors)
        {
            // Copies the index into a fresh local so each lambda keeps its own slot number;
            // capturing doctorIndex itself would make every slot use its final value.
            int indexForCallback = doctorIndex;
            doctor.GetComponentInChildren<Button>().onClick.AddListener(() => SelectDoctor(indexForCallback));
            // Update later asks these exact HoverTooltipDelay components whether a tooltip should
            // show, so the gauge and the button each need one.
            doctor.GetComponentInChildren<GaugeIconsController>().gameObject.AddComponent<HoverTooltipDelay>();
            doctor.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
            doctorIndex++;
        }

        foreach (GameObject btn in m_addDoctorButtons)
        {
            // Every add button shares AddDoctor with no index, since a picked doctor is always
            // appended to the end of the list.
            btn.GetComponent<IconButtonController>().SetOnClickedDelegate(AddDoctor);
        }
        // Resets the counter so the remove buttons are numbered from 0, matching the slot order.
        doctorIndex = 0;

        foreach (GameObject btn in m_removeDoctorButtons)
        {
            int indexForCallback = doctorIndex;
            btn.GetComponent<IconButtonController>().SetOnClickedDelegate(() => RemoveDoctor(indexForCallback));
            doctorIndex++;
        }
        doctorIndex = 0;

        foreach (GameObject btn in m_removeDoctorButtons)
        {
            int indexForCallback = doctorIndex;
            btn.GetComponent<IconButtonController>().SetOnClickedDelegate(() => RemoveDoctor(indexForCallback));
            doctorIndex++;
        }

        // Turning following on here also turns off the character panel's follow flag and refreshes
        // its button, so only this panel moves the camera.
        m_followButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_followEnabled = !m_followEnabled;
            if (m_followEnabled)
            {                
                CameraController.sm_instance.m_characterPanel.GetComponent<CharacterPanelController>().m_follow = false;
                CameraController.sm_instance.m_characterPanel.GetComponent<CharacterPanelController>().UpdateFollowButton();
            }
        });
    }

    private float m_blinkingCounter;

    public void Update()
    {
        m_blinkingCounter = 2;
        // Slot contents are refreshed only once the database and streaming assets are ready; the
        // follow logic below runs either way.
        if (Database.Instance.Loaded && StreamingAssetManager.GetInstance().IsReady())
        {
            for (int i = 0; i < m_segmentDoctors.Length; i++)
            {
                // Example with 2 controlled doctors and 4 slots: segments 0 and 1 are shown, add
                // button 2 is shown, and add buttons 0, 1 and 3 are hidden. With 4 or more
                // doctors, no add button shows.
                m_segmentDoctors[i].SetActive(Hospital.Instance.m_state.m_controlledDoctors.Count > i);
                m_addDoctorButtons[i].SetActive(Hospital.Instance.m_state.m_controlledDoctors.Count == i);
                if (Hospital.Instance.m_state.m_controlledDoctors.Count > i)
                {
                    Entity d = Hospital.Instance.m_state.m_controlledDoctors[i].GetEntity();
                    UpdateDoctorData(d, m_segmentDoctors[i]);
                    // Hovering the slot button shows the staff tooltip for this doctor.
                    if (m_segmentDoctors[i].GetComponentInChildren<Button>().GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
                    {
                        TooltipManager.Instance.GetTooltipComponent<TooltipStaff>().UpdateData(d);
                    }
                    if (m_segmentDoctors[i].GetComponentInChildren<GaugeIconsController>().GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
                    {
                        // Builds the gauge tooltip as the localized rating label, then ": ", the
                        // average patient score and "%".
                        m_cachedStringBuilder.Length = 0;
                        m_cachedStringBuilder.Append(StringTable.GetInstance().GetLocalizedText("RATING"));
                        m_cachedStringBuilder.Append(": ");
                        m_cachedStringBuilder.Append(d.GetComponent<BehaviorDoctor>().GetAveragePatientScore());
                        m_cachedStringBuilder.Append("%");
                        TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetTextDirect(m_cachedStringBuilder.ToString(), true);
                    }
                }
                // The arrow marks the slot whose doctor equals the selected controlled doctor; the
                // count checks keep the list index in range.
                m_highlightArrows[i].SetActive(Hospital.Instance.m_state.m_controlledDoctors.Count >= 1 && Hospital.Instance.m_state.m_controlledDoctors.Count > i && Hospital.Instance.m_state.m_controlledDoctors[i] == Hospital.Instance.m_state.m_selectedControlledDoctor);
            }

            UpdateDoctorsStatistics();
        }

        if (m_followEnabled)
        {
            if (Hospital.Instance.m_state.m_selectedControlledDoctor != null && Hospital.Instance.m_state.m_selectedControlledDoctor.GetEntity() != null)
            {
                Entity d = Hospital.Instance.m_state.m_selectedControlledDoctor.GetEntity();
                // The floor is stored before ForceTo so a floor change can be detected afterwards.
                var oldIndex = Hospital.Instance.m_currentFloorIndex;
                // Centers the camera on the doctor's walk position, passed through the isometric
                // inverse rotation, on the doctor's floor.
                CameraController.sm_instance.ForceTo(IsometricCameraUtils.GetRotatedPositionInverse(d.GetComponent<WalkComponent>().m_state.m_currentPosition.m_x, d.GetComponent<WalkComponent>().m_state.m_currentPosition.m_y), d.GetComponent<WalkComponent>().GetFloorIndex());
                // When the doctor is on another floor, the hospital's current floor is switched
                // and the map editor is told to redraw.
                if (d.GetComponent<WalkComponent>().GetFloorIndex() != oldIndex)
                {
                    Hospital.Instance.m_currentFloorIndex = d.GetComponent<WalkComponent>().GetFloorIndex();
                    MapEditorController.sm_instance.OnFloorChanged();
                }

                m_followButton.GetComponent<Image>().color = Color.white;
            }
            else
            {
                // Following stops by itself once no selected doctor entity exists, and the button
                // turns gray.
                m_followEnabled = false;
                m_followButton.GetComponent<Image>().color = Color.gray;
            }
        }
        else
        {
            m_followButton.GetComponent<Image>().color = Color.gray;
        }
    }

    /// <summary>
    /// Picks the slot background by priority: a critical patient, then a patient waiting for the
    /// player, then the current patient's color, then a procedure reservation, then fulfilling
    /// needs, and otherwise transparent. It then sets the name, portrait and gauge.
    /// </summary>
    private void UpdateDoctorData(Entity doctor, GameObject doctorSegment)
    {
        PatientsOfADoctor patientsOfADoctor = Hospital.Instance.GetPatientsOfADoctor(doctor, false, false, false);
        bool anyCriticalPatient = false;
        bool anyPatientWaitingForPlayer = false;
        foreach (Entity e in patientsOfADoctor.m_currentPatients)
        {
            // A patient with any planned treatment or examination, an active examination, queued
            // lab work or the BeingTreated state is already being handled, so it raises neither
            // alert below.
            bool patientBeingTreated =
                e.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatmentStates.Count > 0 ||
                e.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminationStates.Count > 0 ||
                e.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_activeExamination != null ||
                e.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_labProcedures.Count > 0 ||
                e.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.BeingTreated;

            // Once a flag is true, later patients skip the check, but the loop still runs to
            // settle the other flag.
            if (!anyCriticalPatient)
            {
                if (!patientBeingTreated && ControlledPatientPortraitSegmentController.ShowAsCritical(e))
                    anyCriticalPatient = true;
                    
            }
            if (!anyPatientWaitingForPlayer)
            {
                if (!patientBeingTreated && ControlledPatientPortraitSegmentController.IsWaitingForPlayer(e))
                    anyPatientWaitingForPlayer = true;
            }
        }

        if (anyCriticalPatient)
        {
            if (m_blinkingCounter > 1)
            {
                // Channels are divided by 256, so 218/256 gives about 0.852 red at full alpha.
                doctorSegment.GetComponentInChildren<Image>().color = new Color(218f / 256f, 74f / 256f, 81f / 256f, 1);
            }
            else
            {
                doctorSegment.GetComponentInChildren<Image>().color = ControlledPatientPortraitSegmentController.COLOR_TRANSPARENT;
            }
        }
        else if(anyPatientWaitingForPlayer)
        {
            if (m_blinkingCounter > 1)
            {
                GameDBCharacterFilter filterData = Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_CONTROLLED");
                // Uses the database filter color for controlled characters, with each byte divided
                // by 256, at the shared highlighting opacity.
                doctorSegment.GetComponentInChildren<Image>().color = new Color((float)filterData.Color.R / 256.0f, (float)filterData.Color.G / 256.0f, (float)filterData.Color.B / 256.0f, ControlledPatientPortraitSegmentController.HIGHLIGHTING_OPACITY);
            }
            else
            {
                doctorSegment.GetComponentInChildren<Image>().color = ControlledPatientPortraitSegmentController.COLOR_TRANSPARENT;
            }
        }
        else if (doctor.GetComponent<BehaviorDoctor>().m_state.m_currentPatient != null && doctor.GetComponent<BehaviorDoctor>().m_state.m_currentPatient.GetEntity() != null)
        {
            // Takes the color of the patient the doctor is currently working on, at the
            // highlighting opacity.
            doctorSegment.GetComponentInChildren<Image>().color = ControlledPatientPortraitSegmentController.GetCharacterColor(doctor.GetComponent<BehaviorDoctor>().m_state.m_currentPatient.GetEntity(), ControlledPatientPortraitSegmentController.HIGHLIGHTING_OPACITY); ;
        }
        else if (doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.OverridenByProcedureScript || doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.OverridenReservedForProcedure)
        {
            // A reserved doctor with no reserving patient gets no assignment, so the image keeps
            // whatever color an earlier frame set.
            if (doctor.GetComponent<EmployeeComponent>().m_state.m_reservedByPatient != null)
            {

                // The reserved procedure ID is looked up as an examination; if no examination
                // entry exists, the reservation is treated as a treatment.
                GameDBExamination examination = Database.Instance.GetEntry<GameDBExamination>(doctor.GetComponent<EmployeeComponent>().m_state.m_reservedForProcedureLocID);
                if(examination != null)
                {
                    GameDBCharacterFilter filterData = Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_WAITING_FOR_EXM");
                    doctorSegment.GetComponentInChildren<Image>().color = new Color((float)filterData.Color.R / 256.0f, (float)filterData.Color.G / 256.0f, (float)filterData.Color.B / 256.0f, ControlledPatientPortraitSegmentController.HIGHLIGHTING_OPACITY);
                }
                else
                {
                    GameDBCharacterFilter filterData = Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_WAITING_FOR_TRT");
                    doctorSegment.GetComponentInChildren<Image>().color = new Color((float)filterData.Color.R / 256.0f, (float)filterData.Color.G / 256.0f, (float)filterData.Color.B / 256.0f, ControlledPatientPortraitSegmentController.HIGHLIGHTING_OPACITY);
                }            
            }
        }
        else if (doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.FulfilingNeeds)
        {
            // Yellow at full alpha, for example 233/256 ≈ 0.910 red.
            doctorSegment.GetComponentInChildren<Image>().color = new Color(233f / 256f, 220f / 256f, 87f / 256f, 1);
        }
        else
        {
            doctorSegment.GetComponentInChildren<Image>().color = ControlledPatientPortraitSegmentController.COLOR_TRANSPARENT;
        }

        doctorSegment.GetComponentInChildren<Text>().text = doctor.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
        doctorSegment.GetComponentInChildren<RawImage>().texture = PortraitManager.Instance.GetSlot(doctor).m_portraitTexture as Texture;

        // A doctor who is at home or going home has the portrait and the name drawn at half alpha.
        bool doctorAtHomeOrGoingHome = doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.AtHome || doctor.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.GoingHome;
        doctorSegment.GetComponentInChildren<RawImage>().color = doctorAtHomeOrGoingHome ? new Color(1, 1, 1, 0.5f) : Color.white;
        doctorSegment.GetComponentInChildren<Text>().color = doctorAtHomeOrGoingHome ?  new Color(0, 0, 0, 0.5f) : UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
        // The gauge shows the average patient score on a scale of 100.
        doctorSegment.GetComponentInChildren<GaugeIconsController>().SetValues(doctor.GetComponent<BehaviorDoctor>().GetAveragePatientScore(), 100);
    }

    /// <summary>
    /// Fills the four statistic texts in black for the selected doctor, or falls back to gray
    /// placeholders when none is selected.
    /// </summary>
    private void UpdateDoctorsStatistics()
    {
        if (Hospital.Instance.m_state.m_selectedControlledDoctor != null && Hospital.Instance.m_state.m_selectedControlledDoctor.GetEntity() != null)
        {
            BehaviorDoctor doc = Hospital.Instance.m_state.m_selectedControlledDoctor.GetEntity().GetComponent<BehaviorDoctor>();

            //cured today
            m_cachedStringBuilder.Length = 0;
            // Example: 3 treated and 1 untreated today gives "3/4".
            m_cachedStringBuilder.Append(doc.m_state.m_todaysStatistics.m_treated);
            m_cachedStringBuilder.Append("/");
            m_cachedStringBuilder.Append(doc.m_state.m_todaysStatistics.m_treated + doc.m_state.m_todaysStatistics.m_untreated);
            m_statisticsTextCuredToday.GetComponent<Text>().text = m_cachedStringBuilder.ToString();

            //cured total            
            m_cachedStringBuilder.Length = 0;
            m_cachedStringBuilder.Append(doc.m_state.m_allTimeStatisics.m_treated);
            m_cachedStringBuilder.Append("/");
            m_cachedStringBuilder.Append(doc.m_state.m_allTimeStatisics.m_treated + doc.m_state.m_allTimeStatisics.m_untreated);
            m_statisticsTextCuredTotal.GetComponent<Text>().text = m_cachedStringBuilder.ToString();

            //dead
            m_statisticsTextDead.GetComponent<Text>().text = doc.m_state.m_allTimeStatisics.m_dead.ToString();

            //diagnostic success
            if (doc.m_state.m_allTimeStatisics.m_correctlyDiagnosed + doc.m_state.m_allTimeStatisics.m_misdiagnosed == 0)
            {
                // With no diagnoses at all, "?" is shown instead of dividing by zero.
                m_statisticsTextDiagnosticPercentage.GetComponent<Text>().text = "?";
            }
            else
            {
                m_cachedStringBuilder.Length = 0;
                // The 100f makes the division floating point; for example, 7 correct and 2
                // misdiagnosed gives 700/9 ≈ 77.8, and the cast truncates it to 77.
                var diagnosticPercentage = (int)(100f * doc.m_state.m_allTimeStatisics.m_correctlyDiagnosed / (doc.m_state.m_allTimeStatisics.m_correctlyDiagnosed + doc.m_state.m_allTimeStatisics.m_misdiagnosed));
                m_cachedStringBuilder.Append(diagnosticPercentage);
                m_cachedStringBuilder.Append("%");
                m_statisticsTextDiagnosticPercentage.GetComponent<Text>().text = m_cachedStringBuilder.ToString();
            }

            //color
            m_statisticsTextCuredToday.GetComponent<Text>().color = Color.black;
            m_statisticsTextCuredTotal.GetComponent<Text>().color = Color.black;
            m_statisticsTextDead.GetComponent<Text>().color = Color.black;
            m_statisticsTextDiagnosticPercentage.GetComponent<Text>().color = Color.black;
        }
        else
        {
            ClearDoctorsStatistics();
        }
    }

    /// <summary>
    /// Shows zeroed placeholder statistics in gray, so the empty state looks different from real
    /// zero values.
    /// </summary>
    private void ClearDoctorsStatistics()
    {
        m_statisticsTextCuredToday.GetComponent<Text>().text = "0/0";
        m_statisticsTextCuredTotal.GetComponent<Text>().text = "0/0";
        m_statisticsTextDead.GetComponent<Text>().text = "0";
        m_statisticsTextDiagnosticPercentage.GetComponent<Text>().text = "?";

        m_statisticsTextCuredToday.GetComponent<Text>().color = Color.gray;
        m_statisticsTextCuredTotal.GetComponent<Text>().color = Color.gray;
        m_statisticsTextDead.GetComponent<Text>().color = Color.gray;
        m_statisticsTextDiagnosticPercentage.GetComponent<Text>().color = Color.gray;
    }

    /// <summary>
    /// Opens the doctor picker only when the active department has doctors; otherwise it plays the
    /// forbidden sound.
    /// </summary>
    private void AddDoctor()
    {
        if (Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_doctors.Count > 0)
        {
            m_selectDoctorPanel.SetActive(true);
            m_selectDoctorPanel.GetComponent<SelectCharacterFloatingController>().m_characterType = DisplayedCharacterType.DOCTOR;
            m_selectDoctorPanel.GetComponent<SelectCharacterFloatingController>().CreateButtons();
            // Places the picker in a three-column grid by the current count; for example, a count
            // of 4 gives column 1 and row 1, so x = 110 and y = -128.
            m_selectDoctorPanel.GetComponent<RectTransform>().anchoredPosition = new Vector3(20 + 90 * (Hospital.Instance.m_state.m_controlledDoctors.Count % 3), -64 - 64 * (Hospital.Instance.m_state.m_controlledDoctors.Count / 3), 0);
            m_selectDoctorPanel.GetComponent<SelectCharacterFloatingController>().SetOnClickedDelegate((int value) => 
            {
                
                // The picker's value indexes the active department's doctor list, not the
                // controlled list.
                Entity doctor = Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_doctors[value].GetEntity();
                // A doctor who is already controlled is ignored; a new one is marked controlled
                // and becomes the selection.
                if (!Hospital.Instance.m_state.m_controlledDoctors.Contains(doctor))
                {
                    Hospital.Instance.m_state.m_controlledDoctors.Add(doctor);
                    doctor.GetComponent<BehaviorDoctor>().m_state.m_controlled = true;
                    Hospital.Instance.m_state.m_selectedControlledDoctor = doctor;
                }
                return true;
            });
        }
        else
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
        }
    }

    /// <summary>
    /// The first click on a slot selects its doctor; a click on the already selected doctor opens
    /// the character panel for it.
    /// </summary>
    private void SelectDoctor(int index)
    {
        Entity doctor = Hospital.Instance.m_state.m_controlledDoctors[index].GetEntity();
        if (Hospital.Instance.m_state.m_selectedControlledDoctor == doctor)
        {
            CharacterPanelController.Instance.Character = doctor;
            CharacterPanelController.Instance.gameObject.SetActive(true);
        }
        else
        {
            Hospital.Instance.m_state.m_selectedControlledDoctor = doctor;
        }
    }

    private void RemoveDoctor(int index)
    {
        // Resets the insurance tracking of controlled dead patients before the doctor leaves the
        // list.
        InsuranceCompany.ResetControlledDeadPatients();

        Entity doctor = Hospital.Instance.m_state.m_controlledDoctors[index].GetEntity();
        doctor.GetComponent<BehaviorDoctor>().m_state.m_controlled = false;
        Hospital.Instance.m_state.m_controlledDoctors.Remove(doctor);
        // The selection always moves to the first remaining doctor, even if the removed doctor was
        // not the selected one, or is cleared when the list is empty.
        if (Hospital.Instance.m_state.m_controlledDoctors.Count > 0)
        {
            Hospital.Instance.m_state.m_selectedControlledDoctor = Hospital.Instance.m_state.m_controlledDoctors[0];
        }
        else
        {
            Hospital.Instance.m_state.m_selectedControlledDoctor = null;
        }
    }
}
