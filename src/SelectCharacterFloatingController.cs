/*
 * A floating picker showing a row of portrait buttons for the employees of one department,
 * filtered by character type and, for some types, by a room's required skill; a click reports the
 * employee's index to a delegate. OnEnable rebuilds the buttons and sizes the panel; Update lazily
 * adds an overflow button that opens an employees table when m_table is set, feeds staff tooltips,
 * rescales, and closes the picker on a click outside it. The table calls back through
 * OnRowSelected, which converts table rows into the same indices the buttons report. Those indices
 * are positions in the department's source list (doctors, nurses, lab specialists or civilian
 * employees), not button positions.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Solrelix;
using GLib;

public class SelectCharacterFloatingController : MonoBehaviour, TableSelectionListener
{
	/// <summary>
	/// Decides which department lists CreateButtons reads and, for the two doctor-by-home-room
	/// types, how OnRowSelected maps table rows.
	/// </summary>
	public DisplayedCharacterType m_characterType;
    /// <summary>
    /// When set, the doctor, nurse, lab and civilian loops skip employees lacking the room type's
    /// required skill; the clinic and hospitalization doctor loop ignores it.
    /// </summary>
    public EntityIDPointer<Room> m_room;
    /// <summary>
    /// Reserves a 64-unit slot on the left of every button and counts as one extra slot in the
    /// panel width.
    /// </summary>
    public bool m_openHiringPanelButton = false;


	public GameObject m_prefabPortraitButton;
    public GameObject m_prefabPortaritButtonBackgound;
    public GameObject m_prefabIconButton;
    /// <summary>
    /// Parallel to m_charactersPointers: button i shows the entity at index i, which Update uses to
    /// fill the staff tooltip.
    /// </summary>
    private List<GameObject> m_selectCharacterButtons;
    private List<EntityIDPointer<Entity>> m_charactersPointers;
    /// <summary>
    /// When null, CreateButtons and OnRowSelected fall back to the hospital's active department.
    /// </summary>
    public EntityIDPointer<Department> m_department;
    private GameObject m_openCharacterListButton;

    public const int OFFSET_LEFT = 16;
    public const int OFFSET_TOP = 22;
    public const int HEIGHT = 120;

    public bool m_automaticScale = false;

    private SelectCharacterDelegate m_delegateOnClicked;

    /// <summary>
    /// Receives the source-list index; returning false keeps the picker open and plays the
    /// forbidden sound.
    /// </summary>
    public delegate bool SelectCharacterDelegate(int value);
    public GameObject m_table;

    /// <summary>
    /// Used only by UpdateScale, when m_automaticScale is on and the pivot is at or left of centre.
    /// </summary>
    public int positionX = 64;
    public int positionY = -256;

    public void Awake()
    {
        m_selectCharacterButtons = new List<GameObject>();
        m_charactersPointers = new List<EntityIDPointer<Entity>>();
    }

    public void OnEnable()
    {
        CreateButtons();
        // Registered while visible so the map editor treats this panel as blocking input;
        // OnDisable undoes it.
        MapEditorUIController.Instance.m_panelsBlockingInput.Add(this.gameObject);
    }

    public void OnDisable()
    {
        MapEditorUIController.Instance.m_panelsBlockingInput.Remove(this.gameObject);
    }

    public void Update()
    {
        if (m_selectCharacterButtons.Count > 0)
        {
            // Created once and then kept, because CreateButtons destroys only the portrait
            // buttons; it appears only when a table is assigned.
            if(m_openCharacterListButton == null && m_table != null)
            {
                m_openCharacterListButton = (GameObject)Instantiate(m_prefabIconButton, new Vector3(0, 0, 0), Quaternion.identity);
                m_openCharacterListButton.transform.SetParent(transform, false);
                m_openCharacterListButton.GetComponent<RectTransform>().pivot = new Vector2(0, 0);
                m_openCharacterListButton.GetComponent<RectTransform>().position = new Vector3(0, 0, 0);

                m_openCharacterListButton.GetComponent<RectTransform>().sizeDelta = new Vector2(60, 60);
                m_openCharacterListButton.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(IconManager.ICON_THREE_DOTS_VERTICAL);
                if (m_openCharacterListButton.GetComponent<Button>() != null)
                {
                    m_openCharacterListButton.GetComponent<Button>().onClick.AddListener(OnButtonCharacterListClicked);
                }
            }

            if (m_openCharacterListButton != null)
            {
                // Placed just after the last portrait: 8 + hiring offset + 64 per button, e.g.
                // three buttons with no hiring slot put it at 200.
                m_openCharacterListButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(8 + GetHiringButtonOffset() + 64 * m_selectCharacterButtons.Count, -OFFSET_TOP);
            }

            int i = 0;
            foreach (GameObject b in m_selectCharacterButtons)
            {
                // i walks both parallel lists together, so the hovered button's tooltip shows its
                // own employee.
                if (b.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
                {
                    TooltipManager.Instance.GetTooltipComponent<TooltipStaff>().UpdateData(m_charactersPointers[i].GetEntity());
                }
                i++;
            }
            UpdateScale();
        }

        Vector2 mousePos = Input.mousePosition;
        // Any left click outside this panel's rect hides the picker.
        if (Input.GetMouseButtonDown(0) && !RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), mousePos)){
            gameObject.SetActive(false);
        }
    }

    public void UpdateScale()
    {
        if (m_automaticScale)
        {
            // From 16 buttons on, the scale falls linearly from 1 towards 0.5: 20 buttons give t =
            // 5/15 and a scale of about 0.83, 30 give 0.5, and Mathf.Lerp clamps t so larger
            // counts stay at 0.5.
            if (m_selectCharacterButtons.Count > 15)
            {
                float scale = Mathf.Lerp(1, 0.5f, ((float)m_selectCharacterButtons.Count - 15) / 15);
                transform.localScale = new Vector3(scale, scale, 1);
            }
            else
            {
                transform.localScale = Vector3.one;
            }

            // Shifts the panel right by half its scaled width plus positionX, so a left or centre
            // pivot keeps the shrunken panel at the same offset.
            if (GetComponent<RectTransform>().pivot.x<=0.5f)
            {
                GetComponent<RectTransform>().anchoredPosition = new Vector2(GetComponent<RectTransform>().sizeDelta.x * transform.localScale.x * 0.5f + positionX, positionY);
            }
        }
    }

    public void SetOnClickedDelegate(SelectCharacterDelegate selectCharacterDelegate)
    {
        m_delegateOnClicked = selectCharacterDelegate;
    }

    private void OnButtonCharacterListClicked()
    {
        // Hands the table this object as its selection listener, plus the department and a filter
        // matching m_characterType, then hides the picker.
        m_table.SetActive(true);
        m_table.GetComponent<TableController>().SetTableSelectionListener(this);
        if(m_department != null)
        {
            m_table.GetComponent<EmployeesTable>().m_currentDepartment = m_department.GetEntity();
        }
        m_table.GetComponent<EmployeesTable>().SwitchFilter(m_characterType);
        gameObject.SetActive(false);
    }

    public void CreateButtons()
    {
        Department department = m_department != null ? m_department.GetEntity() : Hospital.Instance.m_activeDepartment.GetEntity(); 
        int addedCount = 0;
        // Old portrait buttons are destroyed immediately so the new ones are not laid out beside
        // them; the overflow button is kept.
        foreach (GameObject b in m_selectCharacterButtons)
        {
            DestroyImmediate(b);
        }
        m_selectCharacterButtons.Clear();
        m_charactersPointers.Clear();

        // index counts the buttons made so far and sets their positions; i is the position in the
        // source list and is what a click reports.
        int index = 0;

        if (m_characterType == DisplayedCharacterType.DOCTOR || m_characterType == DisplayedCharacterType.ALL_EMPLOYEES || m_characterType == DisplayedCharacterType.DOCTORS_NURSES)
        {
            for (int i = 0; i < department.m_departmentPersistentData.m_doctors.Count; i++)
            {
                Entity character = department.m_departmentPersistentData.m_doctors[i].GetEntity();
                if(m_room != null && m_room.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredSkill != null && !character.GetComponent<EmployeeComponent>().HasSkill(m_room.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry))
                {
                    continue;
                }


                CreateCharacterSelectionButton(i, index, character);
                m_selectCharacterButtons[index].GetComponentInChildren<RawImage>().texture = PortraitManager.Instance.GetSlot(character).GetTexture();
                // Portraits of employees who are not on the current shift are drawn at half
                // opacity.
                m_selectCharacterButtons[index].GetComponentInChildren<RawImage>().color = new Color(1, 1, 1, character.GetComponent<EmployeeComponent>().m_state.m_shift == DayTime.Instance.GetShift() ? 1 : 0.5f);
                m_selectCharacterButtons[index].GetComponentInChildren<Text>().text = character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName(); 
                m_selectCharacterButtons[index].SetActive(true);

                addedCount++;
                index++;
            }
        }

        // Splits doctors by whether their home room type accepts outpatients; doctors with no home
        // room type are left out of both lists.
        if (m_characterType == DisplayedCharacterType.DOCTOR_CLINIC || m_characterType == DisplayedCharacterType.DOCTOR_HOSPITALIZATION)
        {
            for (int i = 0; i < department.m_departmentPersistentData.m_doctors.Count; i++)
            {
                Entity character = department.m_departmentPersistentData.m_doctors[i].GetEntity();
                bool isClinic = (m_characterType == DisplayedCharacterType.DOCTOR_CLINIC);

                GameDBRoomType home = character.GetComponent<EmployeeComponent>().GetHomeRoomType();
                if (home == null || home.AcceptsOutpatients != isClinic)
                {
                    continue;
                }

                CreateCharacterSelectionButton(i, index, character);
                m_selectCharacterButtons[index].GetComponentInChildren<RawImage>().texture = PortraitManager.Instance.GetSlot(character).GetTexture();
                m_selectCharacterButtons[index].GetComponentInChildren<RawImage>().color = new Color(1, 1, 1, character.GetComponent<EmployeeComponent>().m_state.m_shift == DayTime.Instance.GetShift() ? 1 : 0.5f);
                m_selectCharacterButtons[index].GetComponentInChildren<Text>().text = character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
                m_selectCharacterButtons[index].SetActive(true);

                addedCount++;
                index++;
            }
        }

        // For DOCTORS_NURSES and ALL_EMPLOYEES this block adds to the same row, but i restarts at
        // 0, so a click reports an index within the nurse list.
        if (m_characterType == DisplayedCharacterType.NURSE || m_characterType == DisplayedCharacterType.ALL_EMPLOYEES || m_characterType == DisplayedCharacterType.DOCTORS_NURSES)
        {
            for (int i = 0; i < department.m_departmentPersistentData.m_nurses.Count; i++)
            {
                Entity character = department.m_departmentPersistentData.m_nurses[i].GetEntity();
                if (m_room != null && m_room.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredSkill != null && !character.GetComponent<EmployeeComponent>().HasSkill(m_room.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry))
                {
                    continue;
                }

                CreateCharacterSelectionButton(i, index, character);
                m_selectCharacterButtons[index].GetComponentInChildren<RawImage>().texture = PortraitManager.Instance.GetSlot(character).GetTexture();
                m_selectCharacterButtons[index].GetComponentInChildren<RawImage>().color = new Color(1, 1, 1, character.GetComponent<EmployeeComponent>().m_state.m_shift == DayTime.Instance.GetShift() ? 1 : 0.5f);
                m_selectCharacterButtons[index].GetComponentInChildren<Text>().text = character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName(); 
                m_selectCharacterButtons[index].SetActive(true);

                addedCount++;
                index++;
            }
        }

        if(m_characterType == DisplayedCharacterType.LAB_SPECIALIST || m_characterType == DisplayedCharacterType.ALL_EMPLOYEES)
        {
            for (int i = 0; i < department.m_departmentPersistentData.m_labSpecialists.Count; i++)
            {
                Entity character = department.m_departmentPersistentData.m_labSpecialists[i].GetEntity();
                if (m_room != null && m_room.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredSkill != null && !character.GetComponent<EmployeeComponent>().HasSkill(m_room.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry))
                {
                    continue;
                }
                CreateCharacterSelectionButton(i, index, character);
                m_selectCharacterButtons[index].GetComponentInChildren<RawImage>().texture = PortraitManager.Instance.GetSlot(character).GetTexture();
                m_selectCharacterButtons[index].GetComponentInChildren<RawImage>().color = new Color(1, 1, 1, character.GetComponent<EmployeeComponent>().m_state.m_shift == DayTime.Instance.GetShift() ? 1 : 0.5f);
                m_selectCharacterButtons[index].GetComponentInChildren<Text>().text = character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName(); ;
                m_selectCharacterButtons[index].SetActive(true);

                addedCount++;
                index++;
            }
        }

        if(m_characterType == DisplayedCharacterType.JANITOR || m_characterType == DisplayedCharacterType.ALL_EMPLOYEES)
        {
            for (int i = 0; i < department.m_departmentPersistentData.m_civilianEmployees.Count; i++)
            {
                Entity character = department.m_departmentPersistentData.m_civilianEmployees[i].GetEntity();
                if (m_room != null && m_room.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredSkill != null && !character.GetComponent<EmployeeComponent>().HasSkill(m_room.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry))
                {
                    continue;
                }
                CreateCharacterSelectionButton(i, index, character);
                m_selectCharacterButtons[index].GetComponentInChildren<RawImage>().texture = PortraitManager.Instance.GetSlot(character).GetTexture();
                m_selectCharacterButtons[index].GetComponentInChildren<RawImage>().color = new Color(1, 1, 1, character.GetComponent<EmployeeComponent>().m_state.m_shift == DayTime.Instance.GetShift() ? 1 : 0.5f);
                m_selectCharacterButtons[index].GetComponentInChildren<Text>().text = character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
                m_selectCharacterButtons[index].SetActive(true);

                addedCount++;
                index++;
            }
        }


        // Width per slot is 64, or 48 when only the hiring slot exists; that slot adds one to the
        // count.
        int hiringOffset = 64;
        if (m_openHiringPanelButton)
        {
            if (addedCount == 0)
            {
                hiringOffset = 48;
            }
            addedCount = addedCount + 1;
        }

        // E.g. three employees with the hiring slot give addedCount 4: with a table the width is
        // (4 + 1) * 64 = 320, without it 30 + 4 * 64 = 286.
        if (m_table == null)
        {
            GetComponent<RectTransform>().sizeDelta = new Vector2(30 + addedCount * hiringOffset, HEIGHT);
        }
        else
        {
            GetComponent<RectTransform>().sizeDelta = new Vector2((addedCount + 1) * hiringOffset, HEIGHT);
        }
        UpdateScale();
    }

    private void CreateCharacterSelectionButton(int index, int positionIndex, Entity character)
    {
        GameObject newButton = (GameObject)Instantiate(m_prefabPortraitButton, new Vector3(0, 0, 0), Quaternion.identity);
        newButton.transform.SetParent(transform, false);
        
       

        newButton.GetComponent<RectTransform>().pivot = new Vector2(0, 0);
        newButton.GetComponent<RectTransform>().position = new Vector3(0, 0, 0);
        // X is 16 + hiring offset + 64 per position, e.g. the second button with a hiring slot
        // sits at 16 + 64 + 64 = 144.
        newButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(OFFSET_LEFT + GetHiringButtonOffset() + 64 * positionIndex, -OFFSET_TOP);
        // The closure captures the source-list index, not the button position.
        newButton.GetComponent<Button>().onClick.AddListener(() => OnSelectCharacter(index));
        // Kept hidden until CreateButtons has set the portrait, opacity and name.
        newButton.SetActive(false);


        // The extra-info icon appears only when the employee has no EmployeeComponent or no work
        // desk.
        if (character.GetComponent<EmployeeComponent>() != null && character.GetComponent<EmployeeComponent>().m_state.m_workDesk != null)
        {
            newButton.GetComponentInChildren<PortraitPanelController>().HideExtraInfoIcon();
        }
        else
        {
            newButton.GetComponentInChildren<PortraitPanelController>().SetExtraInfoIcon(8, "TOOLTIP_CHARACTER_HAS_WORKSPACE");
        }

        m_selectCharacterButtons.Add(newButton);
        m_charactersPointers.Add(character);

        newButton.AddComponent<HoverTooltipDelay>();
    }

    /// <summary>
    /// Table rows for the clinic and hospitalization types count only matching doctors, so the
    /// doctor list is walked again, counting matches until the row is reached. E.g. doctors
    /// [clinic, ward, clinic] with DOCTOR_CLINIC and row 1 select source index 2. Other types pass
    /// the row through unchanged.
    /// </summary>
    public void OnRowSelected(int index)
    {
        Department department = m_department != null ? m_department.GetEntity() : Hospital.Instance.m_activeDepartment.GetEntity(); 
        if(m_characterType == DisplayedCharacterType.DOCTOR_CLINIC || m_characterType == DisplayedCharacterType.DOCTOR_HOSPITALIZATION)
        {
            int clinicDocIndex = 0;
            for (int i = 0; i < department.m_departmentPersistentData.m_doctors.Count; i++)
            {
                Entity character = department.m_departmentPersistentData.m_doctors[i].GetEntity();
                bool isClinic = (m_characterType == DisplayedCharacterType.DOCTOR_CLINIC);

                GameDBRoomType home = character.GetComponent<EmployeeComponent>().GetHomeRoomType();
                if(home == null || home.AcceptsOutpatients != isClinic)
                {
                    continue;
                }

                if(clinicDocIndex == index)
                {
                    // The loop keeps going after a match, but clinicDocIndex is then past index,
                    // so only one selection is made.
                    OnSelectCharacter(i);
                }
                clinicDocIndex++;
            }
        }
        else
        {
            OnSelectCharacter(index);
        }
    }

    private void OnSelectCharacter(int index)
    {
        // With no delegate a click simply closes the picker.
        if(m_delegateOnClicked != null)
        {
            bool chosen = m_delegateOnClicked(index);
			if(!chosen)
			{
				UISoundManager.sm_instance.PlaySoundEvent ("SFX_UI_FORBIDDEN",1.0f);
				return;
			}
				
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns 64 when the hiring slot is reserved, otherwise 0; button and overflow positions both
    /// add it.
    /// </summary>
    private int GetHiringButtonOffset()
    {
        int hiringOffset = 0;
        if (m_openHiringPanelButton)
        {
            hiringOffset = 64;            
        }
        return hiringOffset;
    }

	
}
