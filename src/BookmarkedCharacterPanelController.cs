/*
 * Shows bookmarked characters as a row of portrait buttons running right to left. After the
 * database loads, LateInit builds a fixed pool of buttons sized by a tweakable. It wires each
 * button to move the floor and camera to its character and open the character panel, and wires the
 * list button to open the patients table. Each Update fills the pool from the bookmarked list with
 * hidden characters left out. It skips leading entries so the tail of the list fits, gives a
 * separator its own slot where a non-patient first follows a patient, tints patient backgrounds in
 * doctor mode, refreshes a tooltip that is due, and hides any slots left over.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GLib;
using Solrelix;

public class BookmarkedCharacterPanelController : MonoBehaviour
{
    public GameObject m_prefabPortraitButton;
	public GameObject m_characterPanel;
	public GameObject m_patientsTable;
	public GameObject m_buttonOpenList;
	public GameObject m_separator;

	/// <summary>
	/// Pool of portrait buttons, one per visible slot, created once in LateInit and reassigned
	/// every frame.
	/// </summary>
	private List<GameObject> m_portraitButtons;
	private bool m_initialized;

    public void Awake()
	{
		m_portraitButtons = new List<GameObject>();
	}

    private void LateInit()
	{
		// Open patients table button
		m_buttonOpenList.GetComponent<IconButtonController>().SetOnClickedDelegate((IconButtonController.IconButtonOnClickDelegate)delegate
			{
				m_patientsTable.SetActive(true);
                m_patientsTable.GetComponent<PatientsTable>().SetBookmarkeAllDepartmentsCategory();
				m_patientsTable.GetComponent<DraggablePanelController>().MoveToFront();
			});
		
		// The pool size comes from this tweakable, and Update rereads the same tweakable and
		// indexes the pool up to that count.
		int max_portraits = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_VISIBLE_BOOKMARKED_PORTRAITS").Value;
		for(int index=0; index<max_portraits; index++)
		{
			GameObject button = Instantiate(m_prefabPortraitButton, this.gameObject.transform);
			button.AddComponent<BookmarkedPortraitController>();
			button.GetComponent<RectTransform>().localScale = Vector3.one;
			// Slots step leftward 30 units apart starting at -45, so slot 0 sits at x -45 and slot
			// 2 at x -105.
			button.GetComponent<RectTransform>().anchoredPosition = new Vector2(-45 - 30 * index, 0);
			// bookmarked character open button
			button.GetComponentInChildren<Button>().onClick.AddListener(delegate 
				{						
					// The character is looked up at click time, so the button follows whichever
					// character Update last put in its slot.
					Entity ent = button.GetComponent<BookmarkedPortraitController>().m_character.GetEntity();
					// The shown floor is switched to the character's floor and the map editor
					// notified before the camera is forced to the rotated tile position on that
					// floor.
					Solrelix.Hospital.Instance.m_currentFloorIndex = ent.GetComponent<WalkComponent>().GetFloorIndex();
                    MapEditorController.sm_instance.OnFloorChanged();
                    Vector2i pos = ent.GetComponent<WalkComponent>().GetCurrentTile();
                    CameraController.sm_instance.ForceTo(IsometricCameraUtils.GetRotatedPositionInverse(pos.m_x, pos.m_y), ent.GetComponent<WalkComponent>().GetFloorIndex());
					m_characterPanel.GetComponent<CharacterPanelController>().Character = ent;
					m_characterPanel.SetActive(true);
					m_characterPanel.GetComponent<DraggablePanelController>().MoveToFront();                                        
				});
			// Buttons start hidden, and Update shows only the slots it fills.
			button.SetActive(false);
			button.AddComponent<HoverTooltipDelay>();
			this.m_portraitButtons.Add(button);
		}
		this.m_initialized = true;
	}

    private int GetOffset(int portraitSlots)
    {
        // this function will test if there are employees or not so that it knows whether to add +1 with the bookmarked characters or not
        bool hasEmployee = true;
        var characters = BookmarkedCharacterManager.Instance.GetBookmarkedCharactersWithoutHidden();
        foreach (var character in characters)
        {
            if (character.GetEntity().GetComponent<EmployeeComponent>() != null)
            {
                hasEmployee = false;
                break;
            }
        }

        // offset calc, look at if there are employees bookmarked first
        int offset = Math.Max(0, characters.Count + (hasEmployee ? 0 : 1) - portraitSlots);
        return offset;
    }

    public void Update()
	{
        // check if the database aka tweakables are loaded
		if(!this.m_initialized)
		{
			if(Database.Instance.Loaded)
			{
				this.LateInit();
			}
			else
			{
				return;
			}
		}

		// The list and slot count are fetched again each frame, so bookmark changes show up on the
		// next frame.
		var characters = BookmarkedCharacterManager.Instance.GetBookmarkedCharactersWithoutHidden();
		int maxPortraits = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_VISIBLE_BOOKMARKED_PORTRAITS").Value;

		int bookmarkedIndex = 0;
        bool firstEmployee = true;
        bool beforePatient = false;
        m_separator.SetActive(false);

        // offset calc, look at if there are employees bookmarked first
        int offset = GetOffset(maxPortraits);
        
        // Starting at the offset leaves the tail of the list for the slots, and the
        // bookmarkedIndex check still stops once every slot is used.
        for (int i = offset; i < characters.Count; i++)
        {
            if (bookmarkedIndex >= maxPortraits)
            {
                break;
            }
            var entID = characters[i];
            bool isPatient = entID.GetEntity().GetComponent<Solrelix.BehaviorPatient>() != null;

            // The first non-patient after at least one patient gets a slot of its own for the
            // separator, which is placed at that slot's x while its button is hidden. Example:
            // with patient, patient, employee the separator takes slot 2 at x -105 and the
            // employee moves to slot 3.
            if (beforePatient && firstEmployee && !isPatient)
            {
                m_separator.SetActive(true);
                m_separator.GetComponent<RectTransform>().anchoredPosition = new Vector2(-45 - 30 * (bookmarkedIndex), 0);
                m_portraitButtons[bookmarkedIndex].SetActive(false);
                bookmarkedIndex++;
                firstEmployee = false;
            }
            if(isPatient)
            {
                beforePatient = true;
            }

            m_portraitButtons[bookmarkedIndex].GetComponentInChildren<RawImage>().texture = PortraitManager.Instance.GetSlot(entID.GetEntity()).GetTexture();

            // Doctor mode counts as on whenever this tweakable entry exists, whatever its value.
            bool isDoctorModeEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null;
            if (isDoctorModeEnabled && entID.GetEntity().GetComponent<Solrelix.BehaviorPatient>() != null)
            {
                // Patients get their background tint from the controlled-patient portrait helper,
                // and everyone else gets a transparent background.
                ControlledPatientPortraitSegmentController.UpdateBackgroundColor(entID.GetEntity(), m_portraitButtons[bookmarkedIndex].GetComponentInChildren<Image>().gameObject, 0.333f);
            }
            else
            {
                m_portraitButtons[bookmarkedIndex].GetComponentInChildren<Image>().color = ControlledPatientPortraitSegmentController.COLOR_TRANSPARENT;
            }

            m_portraitButtons[bookmarkedIndex].SetActive(true);
            // The slot's click handler reads the character stored here.
            m_portraitButtons[bookmarkedIndex].GetComponent<BookmarkedPortraitController>().m_character = entID;
            // Only a slot whose hover delay says a tooltip is due refreshes it, using the patient
            // tooltip for patients and the staff tooltip otherwise.
            if (m_portraitButtons[bookmarkedIndex].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                if (entID.GetEntity().GetComponent<Solrelix.BehaviorPatient>() != null)
                {
                    TooltipManager.Instance.GetTooltipComponent<TooltipPatient>().UpdateData(entID.GetEntity());
                }
                else
                {
                    TooltipManager.Instance.GetTooltipComponent<TooltipStaff>().UpdateData(entID.GetEntity());
                }
            }

            bookmarkedIndex++;
		}

		// Slots left unused, such as after bookmarks are removed, are hidden.
		for(int index=bookmarkedIndex; index<maxPortraits; index++)
		{
			m_portraitButtons[index].SetActive(false);
		}
	}
}
