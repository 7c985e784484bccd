/*
 * Fills a character panel's patient list for one doctor, placing the doctor's current and released
 * patients from the hospital into one row of segment items. UpdatePatients is meant to be called
 * repeatedly. It rebuilds the layout and click listeners only when the doctor changes or either
 * patient count changes. On every call it rewrites each item's name, colors, portrait,
 * satisfaction gauge and tooltip. Current patients take the first slots and released ones follow,
 * sharing one running index, and a click hands that patient to the parent CharacterPanelController
 * through SelectPatient.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterPanelPatientsPanelController : MonoBehaviour 
{
   
	/// <summary>
	/// Holds the SegmentController whose items show the patients; every item lookup below goes
	/// through GetComponent on this object.
	/// </summary>
	public GameObject m_allPatientsSegmentStatic;

    /// <summary>
    /// Counts seen on the previous UpdatePatients call; a difference in either one triggers a
    /// rebuild of layout and listeners.
    /// </summary>
    private int m_releasedPatientsCount = 0;
    /// <summary>
    /// Starts at -1, which no list Count can equal, so the first call always rebuilds.
    /// </summary>
    private int m_currentPatientsCount = -1;
    /// <summary>
    /// Doctor shown last; compared with the incoming entity to detect a switch, and read again
    /// inside click handlers.
    /// </summary>
    private GLib.EntityIDPointer<GLib.Entity> m_character;

    public void Init()
    {
        // Adds a SegmentedPanelController to this object at runtime and gives it 5 segments before
        // the first refresh.
        SegmentedPanelController segmentedPanelController = gameObject.AddComponent<SegmentedPanelController>();
        segmentedPanelController.Init();
        segmentedPanelController.SetSegmentCount(5);
        segmentedPanelController.UpdateSegments();
    }

    public void UpdatePatients(GLib.Entity character)
    {
        // A switch of doctor forces a rebuild even when the new doctor has the same patient counts
        // as the old one.
        bool changedCharacter = m_character != character;
        m_character = character;

        Solrelix.PatientsOfADoctor doctorPatients = Solrelix.Hospital.Instance.GetPatientsOfADoctor(m_character.GetEntity());

        int segmentItemsCount = 0;
        if ((m_currentPatientsCount != doctorPatients.m_currentPatients.Count)
            || (m_releasedPatientsCount != doctorPatients.m_releasedPatients.Count)
            || changedCharacter)
        {
            // One item per patient of both lists, e.g. 3 current and 2 released give 5 items, with
            // current patients in slots 0-2 and released ones in 3-4.
            m_allPatientsSegmentStatic.GetComponent<SegmentController>().SetLayout(doctorPatients.m_currentPatients.Count + doctorPatients.m_releasedPatients.Count, 2);

            for (int patientIdx = 0; patientIdx < doctorPatients.m_currentPatients.Count; ++patientIdx)
            {
                // Items outside the layout's range are skipped, but the index still advances, so
                // slot numbers stay aligned with list positions.
                if (m_allPatientsSegmentStatic.GetComponent<SegmentController>().IsInRange(segmentItemsCount))							
                {
                    Button button = m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(segmentItemsCount);
			        if (button != null) 
			        {
                        // Per-iteration copy: a C# for loop variable is shared by all iterations,
                        // so without it every listener would read the final patientIdx.
                        int indexForCallback = patientIdx;
                        button.onClick.AddListener(delegate{
                            // The list is fetched again at click time, so the captured index
                            // selects whoever sits at that position when the button is pressed.
                            Solrelix.PatientsOfADoctor doctorPatientsCallback = Solrelix.Hospital.Instance.GetPatientsOfADoctor(m_character.GetEntity());
                            SelectPatient(doctorPatientsCallback.m_currentPatients[indexForCallback]);
						});
			        }
                }
			    ++segmentItemsCount;
            }

            // Released patients continue the same running index after the current ones.
            for (int patientIdx = 0; patientIdx < doctorPatients.m_releasedPatients.Count; ++patientIdx)
			{
                if (m_allPatientsSegmentStatic.GetComponent<SegmentController>().IsInRange(segmentItemsCount))
                {
				    Button button = m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(segmentItemsCount);
				    if (button != null) 
				    {
                        int indexForCallback = patientIdx;
                        button.onClick.AddListener(delegate{
                            Solrelix.PatientsOfADoctor doctorPatientsCallback = Solrelix.Hospital.Instance.GetPatientsOfADoctor(m_character.GetEntity());
                            SelectPatient(doctorPatientsCallback.m_releasedPatients[indexForCallback]);
						});
				    }
                }
			    ++segmentItemsCount;
            }
        }

        // Reset so this refresh pass walks the same slot order as the rebuild pass; unlike the
        // rebuild, this pass runs on every call.
        segmentItemsCount = 0;
        for (int patientIdx = 0; patientIdx < doctorPatients.m_currentPatients.Count; ++patientIdx)
        {
            if (m_allPatientsSegmentStatic.GetComponent<SegmentController>().IsInRange(segmentItemsCount))
            {
            m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>(segmentItemsCount).text = doctorPatients.m_currentPatients[patientIdx].GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
            // Current patients get dark gray text and gauge with an opaque white portrait.
            m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>(segmentItemsCount).color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
            m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(segmentItemsCount).SetColor(UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY);
            m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(segmentItemsCount).texture = PortraitManager.Instance.GetSlot(doctorPatients.m_currentPatients[patientIdx]).GetTexture();
            m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(segmentItemsCount).color = Color.white;
            // The gauge shows total satisfaction against a maximum of 100.
            m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(segmentItemsCount).SetValues(doctorPatients.m_currentPatients[patientIdx].GetComponent<Solrelix.MoodComponent>().GetTotalSatisfaction(), 100);

            HoverTooltipDelay tooltip = m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(segmentItemsCount);
                // Only an item whose hover delay has elapsed pushes its patient into the shared
                // patient tooltip.
                if (tooltip.ShouldShowToolTip())
            {
                        TooltipManager.Instance.GetTooltipComponent<TooltipPatient>().UpdateData(doctorPatients.m_currentPatients[patientIdx]);
                }
            }
            ++segmentItemsCount;
        }
        for (int patientIdx = 0; patientIdx < doctorPatients.m_releasedPatients.Count; ++patientIdx)
        {
            if (m_allPatientsSegmentStatic.GetComponent<SegmentController>().IsInRange(segmentItemsCount))
            {
            m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>(segmentItemsCount).text = doctorPatients.m_releasedPatients[patientIdx].GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
            // Released patients are drawn dimmed, with disabled text color and a half-transparent
            // gauge and portrait.
            m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>(segmentItemsCount).color = UISettings.Instance.COLOR_DISABLED;
            m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(segmentItemsCount).SetColor(COLOR_HALF_TRANSPARENT);
            m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(segmentItemsCount).texture = PortraitManager.Instance.GetSlot(doctorPatients.m_releasedPatients[patientIdx]).GetTexture();
            m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(segmentItemsCount).color = COLOR_HALF_TRANSPARENT;
            m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(segmentItemsCount).SetValues(doctorPatients.m_releasedPatients[patientIdx].GetComponent<Solrelix.MoodComponent>().GetTotalSatisfaction(), 100);

            HoverTooltipDelay tooltip = m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(segmentItemsCount);
                if (tooltip.ShouldShowToolTip())
            {
                        TooltipManager.Instance.GetTooltipComponent<TooltipPatient>().UpdateData(doctorPatients.m_releasedPatients[patientIdx]);
                }
            }
            ++segmentItemsCount;
        }

        // Stored after both passes so the next call compares against what is now on screen.
        m_currentPatientsCount = doctorPatients.m_currentPatients.Count;
        m_releasedPatientsCount = doctorPatients.m_releasedPatients.Count;
    }

    /// <summary>
    /// White at 50% alpha, used to fade the gauge and portrait of released patients.
    /// </summary>
    static Color COLOR_HALF_TRANSPARENT = new Color(1.0f, 1.0f, 1.0f, 0.5f);

    private void SelectPatient(GLib.Entity patient)
    {
        // A null patient is ignored and the panel stays as it is.
        if (patient != null)
        {
            GameObject parentGameObject = transform.parent.gameObject;
            // Reuses the parent character panel to show the patient, then activates it and brings
            // it in front of other draggable panels.
            parentGameObject.GetComponent<CharacterPanelController>().Character = patient;
            parentGameObject.SetActive(true);
            parentGameObject.GetComponent<DraggablePanelController>().MoveToFront();
        }
    }
}
