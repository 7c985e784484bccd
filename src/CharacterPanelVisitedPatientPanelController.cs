/*
 * Shows the patient a visitor character is visiting as one clickable segment with name, portrait
 * and satisfaction gauge, and opens that patient in the parent character panel when clicked. Init
 * adds a one-segment panel controller. UpdatePatient is called repeatedly and only changes the
 * segment layout and attaches the click handler when a patient appears or disappears since the
 * previous call; it refills the segment contents on every call while a patient is present.
 */
using UnityEngine;
using UnityEngine.UI;
using GLib;
using Solrelix;

public class CharacterPanelVisitedPatientPanelController : MonoBehaviour
{
    public GameObject m_patientSegmentStatic;

    /// <summary>
    /// Kept so the click handler reads the visitor's patient at click time rather than when the
    /// listener was added.
    /// </summary>
    private EntityIDPointer<Entity> m_character;
    /// <summary>
    /// Starts false, so a first call with no patient skips the layout change.
    /// </summary>
    private bool m_hasPatient;

    public void Init()
    {
        SegmentedPanelController segmentedPanelController = gameObject.AddComponent<SegmentedPanelController>();
        segmentedPanelController.Init();
        segmentedPanelController.SetSegmentCount(1);
        segmentedPanelController.UpdateSegments();
    }

    public void UpdatePatient(Entity character)
    {
        m_character = character;
        // A patient counts only if the pointer exists and still resolves to an entity; a pointer
        // to a removed entity is treated as no patient.
        bool patientIsSet = character.GetComponent<BehaviorVisitor>().m_state.m_patient != null && character.GetComponent<BehaviorVisitor>().m_state.m_patient.GetEntity() != null;
        if (patientIsSet != m_hasPatient)
        {
            // Layout 1 is used when a patient is present and 0 otherwise; the button is fetched
            // after the layout is set.
            m_patientSegmentStatic.GetComponent<SegmentController>().SetLayout(patientIsSet ? 1 : 0, 1);
            Button segmentControllerButton = m_patientSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0);
            if (segmentControllerButton)
            {
                segmentControllerButton.onClick.AddListener(() => { SelectPatient(); });
            }
        }

        if (patientIsSet)
        {
            // Read through the character just stored, so it is the same patient the check above
            // found.
            Entity patient = m_character.GetEntity().GetComponent<BehaviorVisitor>().m_state.m_patient.GetEntity();
            m_patientSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>(0).text = patient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
            m_patientSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>(0).color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
            m_patientSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(0).SetColor(UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY);
            m_patientSegmentStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(0).texture = PortraitManager.Instance.GetSlot(patient).GetTexture();
            m_patientSegmentStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(0).color = Color.white;
            // Total satisfaction is drawn on a gauge scaled to 100.
            m_patientSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(0).SetValues(patient.GetComponent<MoodComponent>().GetTotalSatisfaction(), 100);

            if (m_patientSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0).ShouldShowToolTip())
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipPatient>().UpdateData(patient);
            }
        }

        m_hasPatient = patientIsSet;
    }

    private void SelectPatient()
    {
        // Checked again because the click can come after the patient has gone or been removed.
        if (m_character.GetEntity().GetComponent<BehaviorVisitor>().m_state.m_patient != null && m_character.GetEntity().GetComponent<BehaviorVisitor>().m_state.m_patient.GetEntity() != null)
        {
            // Assumes the parent object carries CharacterPanelController and
            // DraggablePanelController; the panel is retargeted to the patient, activated and
            // raised.
            GameObject characterPanel = transform.parent.gameObject;
            characterPanel.GetComponent<CharacterPanelController>().Character = m_character.GetEntity().GetComponent<BehaviorVisitor>().m_state.m_patient.GetEntity();
            characterPanel.SetActive(true);
            characterPanel.GetComponent<DraggablePanelController>().MoveToFront();
        }
    }
}
