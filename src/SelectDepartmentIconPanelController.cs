/*
 * Shows one icon button per hospital department, and switches the active department by mouse
 * clicks, number keys, or O and P. CreateButtons rebuilds the buttons from
 * Hospital.Instance.m_departments, so button i always stands for department i. Update then redraws
 * each button every frame: highlight colour, open, closed or blinking-broken icon, hover scale and
 * tooltip. Clicks and key presses both go through OnSelectDepartment. It switches the department,
 * hides related panels and raises a global event, or opens the management view when the department
 * is already active. Start must run before CreateButtons, because Start allocates the button list.
 */
using Solrelix;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SelectDepartmentIconPanelController : MonoBehaviour
{
    //----------------------------------------------------

    public GameObject m_mainPanel;
    /// <summary>
    /// Template used both for each department button and for the optional "+" new-department
    /// button.
    /// </summary>
    public GameObject m_prefabButton;
    public GameObject m_prefabNewDepartmentPanel;
    /// <summary>
    /// Kept in the same order as Hospital.Instance.m_departments, so index i in one list matches
    /// index i in the other. Allocated in Start and rebuilt by CreateButtons.
    /// </summary>
    private System.Collections.Generic.List<GameObject> m_selectDepartmentButtons;
    /// <summary>
    /// Created lazily by CreateButtons, at most once, and only when m_createAddDepartmentButton is
    /// set.
    /// </summary>
    private GameObject m_newDepartmentButton;

    public GameObject m_departmentManagementButton;

    public GameObject m_employeesTable;

    /// <summary>
    /// Holds the first instance that ran Awake; Instance returns it.
    /// </summary>
    private static SelectDepartmentIconPanelController sm_instance;

    /// <summary>
    /// When true, CreateButtons adds the "+" button that opens m_prefabNewDepartmentPanel.
    /// </summary>
    public bool m_createAddDepartmentButton = false;

    /// <summary>
    /// Grows by Time.deltaTime each frame and drives the blink phase of broken departments. It is
    /// never reset.
    /// </summary>
    public float m_blinkingTime = 0;
    //----------------------------------------------------

    public void Awake()
    {
        // Singleton guard: the first instance registers itself, and any later instance destroys
        // its own GameObject.
        if (sm_instance == null)
        {
            sm_instance = this; //First(only) instantiation will be assigned here
        }
        else if (sm_instance != this)
        {
            Destroy(gameObject);
        }
    }
    public static SelectDepartmentIconPanelController Instance
    {
        get { return sm_instance; }
    }
    //----------------------------------------------------

    // Use this for initialization
    public void Start()
    {
        // Must exist before CreateButtons or Update touches it; Update reads its Count every
        // frame.
        m_selectDepartmentButtons = new System.Collections.Generic.List<GameObject>();
    }

    // Update is called once per frame
    public void Update()
    {
        m_blinkingTime += Time.deltaTime;

        // The non-null active-department check guards SetButtonColors, which dereferences the
        // active department's entity.
        if (m_selectDepartmentButtons.Count > 0
            &&Hospital.Instance.m_activeDepartment.GetEntity() != null)
        {
            SetButtonColors();

            if (m_newDepartmentButton != null)
            {
                // Keeps the "+" button just right of the last department button. With 3
                // departments the last one sits at x = 80 + 30*2 = 140, and "+" goes to 80 + 30*3
                // = 170.
                m_newDepartmentButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(80 + 30 * (m_selectDepartmentButtons.Count), -15);
            }
        }
        else
        {
            if (m_newDepartmentButton != null)
            {
                // With no department buttons, or no active department, "+" takes the first slot at
                // x = 80.
                m_newDepartmentButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(80, -15);
            }
        }

        var departmentManagementToolTip = m_departmentManagementButton.GetComponent<HoverTooltipDelay>();
        if (departmentManagementToolTip.ShouldShowToolTip() && TooltipManager.Instance.GetTooltipComponent<TooltipText>() != null)
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_DEPARTMENT_CURRENT");
        }

        // Everything below needs department buttons, so with none built the frame ends here, and
        // the keyboard shortcuts also stay off.
        if (m_selectDepartmentButtons.Count == 0)
        {
            return;
        }

        for (int i = 0; i < Hospital.Instance.m_departments.Count; i++)
        {
            
            // The loop bound is the department count, and it indexes the button list with the same
            // i, so both lists are expected to match in length.
            HoverTooltipDelay tooltipCheck = m_selectDepartmentButtons[i].GetComponent<HoverTooltipDelay>();
            if (tooltipCheck.ShouldShowToolTip())
            {
                // Departments with a DLC index get their localized name plus a "[SHIFT] + n" hint.
                // This matches the Shift+number shortcut in UpdateKeyboard, which finds the
                // department by that same m_DLCIndex.
                if(Hospital.Instance.m_departments[i].m_DLCIndex > 0)
                    TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetTextDirect(StringTable.GetInstance().GetLocalizedText(Hospital.Instance.m_departments[i].m_departmentPersistentData.m_departmentType.Entry.DatabaseID.ToString()) + "\n[SHIFT] + " + Hospital.Instance.m_departments[i].m_DLCIndex);
                else
                    TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText(Hospital.Instance.m_departments[i].m_departmentPersistentData.m_departmentType.Entry.DatabaseID.ToString());
            }

            bool isMalfunctioning = DepartmentManagementLogisticsHybridController.IsDepartmentBroken(Hospital.Instance.m_departments[i]);


            // Blinks icon 170 in while a department is broken. sin(t*3.14) has a period of about 2
            // s and exceeds 0.5 between roughly t = 0.17 and t = 0.83. So the icon shows for about
            // two thirds of a second in every two seconds; at t = 0.5, sin ≈ 1, and it shows.
            if(System.Math.Sin(m_blinkingTime * 3.14d) > 0.5 && isMalfunctioning)
            {
                m_selectDepartmentButtons[i].GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(170);
            }
            else
            {
                // This choice runs after SetButtonColors, so it wins each frame. A custom
                // dark-background or grayed-out asset replaces the default IconID + 1 (open) or
                // IconID + 3 (closed) sprite.
                if (Hospital.Instance.m_departments[i].AcceptsOutpatients() || Hospital.Instance.m_departments[i].AcceptsInpatients())
                {
                    if (Hospital.Instance.m_departments[i].GetDepartmentType().CustomIcon_1_DarkBackgroundAssetRef != null)
                    {
                        m_selectDepartmentButtons[i].GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(Hospital.Instance.m_departments[i].GetDepartmentType().CustomIcon_1_DarkBackgroundAssetRef.XmlID);
                    }
                    else
                    {
                        m_selectDepartmentButtons[i].GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(Hospital.Instance.m_departments[i].GetDepartmentType().IconID + 1);
                    }
                }
                else    //Is closed!
                {
                    if (Hospital.Instance.m_departments[i].GetDepartmentType().CustomIcon_3_GrayedOutAssetRef != null)
                    {
                        m_selectDepartmentButtons[i].GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(Hospital.Instance.m_departments[i].GetDepartmentType().CustomIcon_3_GrayedOutAssetRef.XmlID);
                    }
                    else
                    {
                        m_selectDepartmentButtons[i].GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(Hospital.Instance.m_departments[i].GetDepartmentType().IconID + 3);
                    }
                }
            }

            //Scale button when mouse over
            var img = m_selectDepartmentButtons[i].GetComponent<Image>();
            if (img != null)
            {
                // The hover grows the button to 110% and resets it to normal size as soon as the
                // mouse leaves.
                if (tooltipCheck.IsMouseOver())
                {
                    img.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1);
                }
                else
                {
                    img.gameObject.transform.localScale = Vector3.one;
                }
            }
        }

        /////////////////////////////////////
        ///// DEPARTMENT MANAGEMENT BUTTON
        /////////////////////////////////////

        m_departmentManagementButton.SetActive(true);
        // The management button shows the active department and scales more gently on hover, to
        // 105%.
        var img2 = m_departmentManagementButton.GetComponent<Image>();
        if (img2 != null)
        {
            if(m_departmentManagementButton.GetComponent<HoverTooltipDelay>().IsMouseOver())
            {
                img2.gameObject.transform.localScale = new Vector3(1.05f, 1.05f, 1);
            }
            else
            {
                img2.gameObject.transform.localScale = Vector3.one;
            }
        }

        // Number-key shortcuts are off while a tutorial script is present or a dialog is open.
        if (!GlobalScriptManager.GetInstance().HasTutorialScript() &&
            UIStateManager.GetInstance().GetState() != UIState.Dialog)
        {
            UpdateKeyboard();
        }
    }

    private void OnButtonNewDepartmentClicked()
    {
        m_prefabNewDepartmentPanel.SetActive(true);
    }

    /// <summary>
    /// Rebuilds every department button from scratch, so it can be called again whenever the
    /// department list changes. The old buttons are destroyed right away, before the list is
    /// cleared and refilled.
    /// </summary>
    public void CreateButtons()
    {
        foreach (var entry in m_selectDepartmentButtons)
        {
            DestroyImmediate(entry);
        }
        m_selectDepartmentButtons.Clear();

        for (int i = 0; i < Hospital.Instance.m_departments.Count; i++)
        {
            CreateDepartmentSelectionButton(i);
            // The plain IconID sprite is set only briefly: SetButtonColors below replaces it with
            // IconID + 1 or + 3, and Update refines it every frame.
            m_selectDepartmentButtons[i].GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(Hospital.Instance.m_departments[i].GetDepartmentType().IconID);
            m_selectDepartmentButtons[i].SetActive(true);
        }

        // The listener is removed before it is added, so calling CreateButtons more than once keeps
        // a single management handler.
        m_departmentManagementButton.GetComponent<Button>().onClick.RemoveListener(OnButtonDepartmentManagementClicked);
        m_departmentManagementButton.GetComponent<Button>().onClick.AddListener(OnButtonDepartmentManagementClicked);

        // The null check keeps repeated CreateButtons calls from stacking extra "+" buttons, since
        // this one is not destroyed with the others.
        if (m_newDepartmentButton == null && m_createAddDepartmentButton)
        {
            m_newDepartmentButton = Instantiate(m_prefabButton, new Vector3(0, 0, 0), Quaternion.identity);
            m_newDepartmentButton.transform.SetParent(m_mainPanel.transform, false);
            m_newDepartmentButton.GetComponent<RectTransform>().pivot = new Vector2(0, 0);
            m_newDepartmentButton.GetComponent<RectTransform>().position = new Vector3(0, 0, 0);

            m_newDepartmentButton.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(IconManager.ICON_PLUS);
            m_newDepartmentButton.GetComponent<Button>().onClick.AddListener(OnButtonNewDepartmentClicked);
            m_newDepartmentButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(80, -15);
        }

        SetButtonColors();
    }

    /// <summary>
    /// Colours the active department's button COLOR_ACTIVE and all others COLOR_DEFAULT. It also
    /// picks each button's base sprite: IconID + 1 for a department that accepts outpatients or
    /// inpatients, IconID + 1 + 2 for a closed one. For example, IconID 40 gives 41 open and 43
    /// closed.
    /// </summary>
    private void SetButtonColors()
    {
        for (int i = 0; i < Hospital.Instance.m_departments.Count; i++)
        {
            if (Hospital.Instance.m_activeDepartment == Hospital.Instance.m_departments[i])
            {
                m_selectDepartmentButtons[i].GetComponent<Image>().color = UISettings.Instance.COLOR_ACTIVE;
            }
            else
            {
                m_selectDepartmentButtons[i].GetComponent<Image>().color = UISettings.Instance.COLOR_DEFAULT;
            }

            m_selectDepartmentButtons[i].GetComponentInChildren<Image>().sprite = 
                IconManager.Instance.GetIcon( Hospital.Instance.m_departments[i].GetDepartmentType().IconID + 1 +
                (Hospital.Instance.m_departments[i].AcceptsOutpatients() || Hospital.Instance.m_departments[i].AcceptsInpatients() ? 0 : 2));
        }

        // The management button uses the large custom icon, or plain IconID, when the department
        // is open. When it is closed, it uses the grayed-out custom icon or IconID + 3. So it
        // follows the same open and closed split as the small buttons.
        if(Hospital.Instance.m_activeDepartment.GetEntity().AcceptsOutpatients() || Hospital.Instance.m_activeDepartment.GetEntity().AcceptsInpatients())
        {
            if(Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentType.Entry.CustomIcon_0_BigAssetRef != null)
            {
                m_departmentManagementButton.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentType.Entry.CustomIcon_0_BigAssetRef.XmlID);
            }
            else
            {
                m_departmentManagementButton.GetComponentInChildren<Image>().sprite
                = IconManager.Instance.GetIcon(Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentType.Entry.IconID);
            }
        }
        else
        {
            if(Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentType.Entry.CustomIcon_3_GrayedOutAssetRef != null)
            {
                m_departmentManagementButton.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentType.Entry.CustomIcon_3_GrayedOutAssetRef.XmlID);
            }
            else
            {
                m_departmentManagementButton.GetComponentInChildren<Image>().sprite
                = IconManager.Instance.GetIcon(Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentType.Entry.IconID + 3);
            }
        }
        
    }

    /// <summary>
    /// Places button `index` at x = 80 + 30*index, y = -15, with a bottom-left pivot; index 2 lands
    /// at x = 140. The lambda captures the parameter, which is separate for each call, so each
    /// button keeps its own index. The button stays inactive until CreateButtons turns it on.
    /// </summary>
    private void CreateDepartmentSelectionButton(int index)
    {
        GameObject button = Instantiate(m_prefabButton, new Vector3(0, 0, 0), Quaternion.identity);
        button.transform.SetParent(m_mainPanel.transform, false);
        button.GetComponent<RectTransform>().pivot = new Vector2(0, 0);
        button.GetComponent<RectTransform>().position = new Vector3(0, 0, 0);

        button.GetComponent<RectTransform>().anchoredPosition = new Vector2(80 + 30 * index, -15);

        button.GetComponent<Button>().onClick.AddListener(() => OnSelectDepartment(index));
        // Update needs a HoverTooltipDelay on every department button for its tooltip and
        // hover-scale checks.
        button.AddComponent<HoverTooltipDelay>();

        button.SetActive(false);
        m_selectDepartmentButtons.Add(button);
    }


    

    /// <summary>
    /// Ignored while a dialog is open. The window-open sound plays only when the view is not
    /// already in logistics mode, and the switch to logistics and the event are raised either way.
    /// </summary>
    private void OnButtonDepartmentManagementClicked()
    {
        if (UIStateManager.GetInstance().GetState() == UIState.Dialog)
        {
            return;
        }
        if (ViewModeController.Instance.m_currentMode != ViewModes.LOGISTICS)
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1f);
        }

        GameModePanelController.Instance.OnButtonLogisticsClicked();
        GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent { m_eventType = GlobalEventType.GAME_MODE_DEPARTMENT_CARD_OPENED });
    }
    /// <summary>
    /// The common path for clicks and shortcuts. Index -1 comes from GetDLCDepartmentIndex when no
    /// department has the requested DLC index, and it does nothing. Choosing the department that is
    /// already selected opens the management view instead of switching again.
    /// </summary>
    private void OnSelectDepartment(int index)
    {
        if(index == -1)
        {
            return;
        }

        if(Hospital.Instance.IsDepartmentSelected(index))
        {
            OnButtonDepartmentManagementClicked();
            return; 
        }

        // The employee table is hidden only when its selection listener is something other than an
        // EmployeesTable; an employees listing stays visible across the switch.
        if(m_employeesTable != null && m_employeesTable.GetComponent<TableController>() != null
            && m_employeesTable.GetComponent<TableController>().GetTableSelectionListener() != null && !(m_employeesTable.GetComponent<TableController>().GetTableSelectionListener() is EmployeesTable))
        {
            //Disable employee table
            m_employeesTable.SetActive(false);
        }

        // Selection comes first, so the event below reports the newly active department's type.
        Hospital.Instance.SelectDepartment(index);
        MapEditorUIController.Instance.m_hiringPanel.SetActive(false);
        MapEditorUIController.Instance.m_characterEditorPanel.SetActive(false);

        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
        // Hides the main panel while leaving this controller's own GameObject active.
        m_mainPanel.SetActive(false);
        gameObject.SetActive(true); // keep this panel 

        MapEditorUIController.Instance.m_departmentRoomsDirty = true;
        GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent { m_eventType = GlobalEventType.GAME_MODE_DEPARTMENT_SWITCHED, m_department=Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType() });
    }

    /// <summary>
    /// Finds the active department's position and moves one forward, wrapping past the end to 0. If
    /// the active department is not in the list, the loop leaves index at Count, the increment goes
    /// past the end, and selection wraps to 0.
    /// </summary>
    private void OnSelectNextDepartment()
    {
        int index = 0;
        foreach (var department in Hospital.Instance.m_departments)
        {
            if(department == Hospital.Instance.GetActiveDepartment())
            {
                break;
            }
            index++;
        }
        index++;

        if (index >= Hospital.Instance.m_departments.Count)
        {
            index = 0;//Rollover
        }
        OnSelectDepartment(index);
    }

    /// <summary>
    /// Mirrors OnSelectNextDepartment: it steps one back and wraps from 0 to the last index. If the
    /// active department is not found, index starts at Count, so the step back picks the last
    /// department.
    /// </summary>
    private void OnSelectPreviousDepartment()
    {
        int index = 0;
        foreach (var department in Hospital.Instance.m_departments)
        {
            if (department == Hospital.Instance.GetActiveDepartment())
            {
                break;
            }
            index++;
        }
        index--;

        if (index < 0)
        {
            index = (Hospital.Instance.m_departments.Count - 1);//Rollover
        }
        OnSelectDepartment(index);
    }

    /// <summary>
    /// The else-if chain handles at most one key per frame. Shift plus 1–4 selects a DLC department
    /// by m_DLCIndex, but only when IsDLCInstalled is true. Otherwise Shift+1 falls through to the
    /// plain branch and picks index 0. Keys 1–9 map to indices 0–8, O selects the previous
    /// department and P the next.
    /// </summary>
    private void UpdateKeyboard()
    {
        bool isDepartmentSelectionStarted = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
        if (IsDLCInstalled() && isDepartmentSelectionStarted && Input.GetKeyDown(KeyCode.Alpha1))
        {
            OnSelectDepartment(GetDLCDepartmentIndex(1));
        }
        else if (IsDLCInstalled() && isDepartmentSelectionStarted && Input.GetKeyDown(KeyCode.Alpha2))
        {
            OnSelectDepartment(GetDLCDepartmentIndex(2));
        }
        else if (IsDLCInstalled() && isDepartmentSelectionStarted && Input.GetKeyDown(KeyCode.Alpha3))
        {
            OnSelectDepartment(GetDLCDepartmentIndex(3));
        }
        else if (IsDLCInstalled() && isDepartmentSelectionStarted && Input.GetKeyDown(KeyCode.Alpha4))
        {
            OnSelectDepartment(GetDLCDepartmentIndex(4));
        }
        else if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            OnSelectDepartment(0);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            OnSelectDepartment(1);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            OnSelectDepartment(2);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            OnSelectDepartment(3);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            OnSelectDepartment(4);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            OnSelectDepartment(5);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha7))
        {
            OnSelectDepartment(6);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha8))
        {
            OnSelectDepartment(7);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha9))
        {
            OnSelectDepartment(8);
        }
        else if (Input.GetKeyDown(KeyCode.O))
        {
            OnSelectPreviousDepartment();
        }
        else if (Input.GetKeyDown(KeyCode.P))
        {
            OnSelectNextDepartment();
        }
    }

    /// <summary>
    /// Counts a DLC as installed when any of the three tweakable entries exists in the database;
    /// the stored values are not read.
    /// </summary>
    private bool IsDLCInstalled()
    {
        var dlc_p_enabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED");
        var dlc_i_enabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_INFECTIOUS_DISEASES_ENABLED");
        var dlc_t_enabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_TRAUMATOLOGY_ENABLED");

        return dlc_p_enabled != null || dlc_i_enabled != null || dlc_t_enabled != null;
    }

    /// <summary>
    /// Returns the list position of the first department whose m_DLCIndex equals the pressed
    /// number, or -1 when none match. With departments whose DLC indices are 0, 0, 2, pressing
    /// Shift+2 returns 2.
    /// </summary>
    private int GetDLCDepartmentIndex(int keyboardIndex)
    {
        int index = 0;
        foreach (var department in Hospital.Instance.m_departments)
        {
            if(department.m_DLCIndex == keyboardIndex)
            {
                return index;
            }

            index++;
        }

        return -1;
    }
}
