/*
 * Drives the hospital management window as a singleton. Start wires every button's click delegate
 * and then opens the departments tab. SetTab makes one of five tab objects active, highlights its
 * tab button, raises a global event, refreshes that tab's controller, retitles the header and
 * resizes the window around the tab. Update runs each frame to refill the header name and icon and
 * the delivered-patients toggle icon. The rename dialog is shared state: opening it puts the UI
 * into Dialog state and registers it as the active dialog, and both OnEditTextDelegate and the
 * close button undo that pairing.
 */
using System;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public class HospitalManagementPanelController : MonoBehaviour
{
    public GameObject m_panel;
    public GameObject m_panelInsurance;


    public GameObject m_icon;
    public GameObject m_textHospitalName;

    public GameObject m_textCurrentSheet;

    public GameObject m_closeButton; 

    public GameObject m_tabDepartments;
    public GameObject m_tabInsurance;
    public GameObject m_tabStatistics;
    public GameObject m_tabBudget;
    public GameObject m_tabAmbulances;

    public GameObject m_tabButtonDepartments; 
    public GameObject m_tabButtonInsurance;
    public GameObject m_tabButtonStatistics;
    public GameObject m_tabButtonBudget;
    public GameObject m_tabButtonAmbulances;

    public GameObject m_buttonPurchaseAmbulances;

    public GameObject m_controlAllDeliveredPatientsButton;

    public GameObject m_buttonEmployeesTable;

    public GameObject m_buttonPatientsTable;

    public GameObject m_techTreeButton;


    public GameObject m_techTreePanel;

    public GameObject m_patientsTable;

    public GameObject m_employeesTable;

    public GameObject m_nameHospitalButton;

    public GameObject m_nameHospitalPanel;


    /// <summary>
    /// The member names double as string table keys, because SetTab localizes
    /// m_activeTabType.ToString() for the header, so renaming a member needs a matching key.
    /// </summary>
    public enum HospitalManagementTabs
    {
        DEPARTMENT_STATISTICS,
        INSURANCE,
        STATISTICS,
        BUDGET,
        AMBULANCES
    }


    /// <summary>
    /// Read by Update to decide what the header shows; it holds its default, DEPARTMENT_STATISTICS,
    /// until SetTab runs at the end of Start.
    /// </summary>
    private HospitalManagementTabs m_activeTabType;
    /// <summary>
    /// The tab whose RectTransform height UpdateSize measures; it is null until the first SetTab,
    /// and UpdateSize does nothing while it is null.
    /// </summary>
    public GameObject m_activeTab;


    public static HospitalManagementPanelController Instance { get; private set; }


    /// <summary>
    /// The first instance to wake claims Instance and any later copy destroys its own GameObject,
    /// so code reaching the panel through Instance always gets the first one.
    /// </summary>
    public void Awake()
    {
        if (Instance == null)
        {
            Instance = this;

        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }





    /// <summary>
    /// Every call sets all five tab objects so that only the chosen one is active, then does the
    /// per-tab work. UpdateSize at the end measures m_activeTab, which the switch has just
    /// assigned, so it must stay after the switch.
    /// </summary>
    public void SetTab(HospitalManagementTabs tab)
    {
        m_activeTabType = tab;
        
        m_tabDepartments.SetActive(m_activeTabType == HospitalManagementTabs.DEPARTMENT_STATISTICS);
        m_tabInsurance.SetActive(m_activeTabType == HospitalManagementTabs.INSURANCE);
        m_tabStatistics.SetActive(m_activeTabType == HospitalManagementTabs.STATISTICS);
        m_tabBudget.SetActive(m_activeTabType == HospitalManagementTabs.BUDGET);
        m_tabAmbulances.SetActive(m_activeTabType == HospitalManagementTabs.AMBULANCES);



        switch (m_activeTabType)
        {
            case HospitalManagementTabs.DEPARTMENT_STATISTICS:
                m_activeTab = m_tabDepartments;
                // SetButtons takes its arguments as departments, insurance, ambulance, budget,
                // statistics, which is not the enum order. In every case the active tab's button
                // gets its usual value plus one, for example departments gets 225 here and 224 in
                // the other cases.
                SetButtons(225, 226, 77, 228, 230);    
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
                {
                    m_eventType = GlobalEventType.GAME_MODE_HM_DEPARTMENT_CLICKED
                });
                // The departments controller only receives today's day here; unlike the insurance,
                // budget and ambulance tabs, it gets no explicit refresh call.
                m_tabDepartments.GetComponent<HospitalManagementDepartmentStatisticsController>().m_day = DayTime.Instance.GetDay();
                    
                break;

            case HospitalManagementTabs.INSURANCE:
                m_activeTab = m_tabInsurance;
                SetButtons(224, 227, 77, 228, 230);
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
                {
                    m_eventType = GlobalEventType.GAME_MODE_INSURANCE_CLICKED
                });
                m_tabInsurance.GetComponent<HospitalManagementInsuranceController>().UpdateInsurancePanels();
                break;

            case HospitalManagementTabs.STATISTICS:
                m_activeTab = m_tabStatistics;
                SetButtons(224, 226, 77, 228, 231);
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
                {
                    m_eventType = GlobalEventType.GAME_MODE_STATICTICS_CLICKED
                });
                break;

            case HospitalManagementTabs.BUDGET:
                m_activeTab = m_tabBudget;
                SetButtons(224,226, 77, 229, 230);
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
                {
                    m_eventType = GlobalEventType.GAME_MODE_BUDGET_CLICKED
                });
              
                // The day is set before the two update calls so both of them work from the current
                // day.
                m_tabBudget.GetComponent<HospitalManagementBudgetController>().m_day = DayTime.Instance.GetDay();
                m_tabBudget.GetComponent<HospitalManagementBudgetController>().UpdateDepartmentBudgetPanels();
                m_tabBudget.GetComponent<HospitalManagementBudgetController>().UpdateBudgets();

                break;
            case HospitalManagementTabs.AMBULANCES:
                m_activeTab = m_tabAmbulances;
                SetButtons(224, 226, 78, 228, 230);
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
                {
                    m_eventType = GlobalEventType.GAME_MODE_AMBULANCE_CLICKED
                });

                m_tabAmbulances.GetComponent<HospitalManagementAmbulancesController>().UpdateAmbulancePanels();
                break;
            default:
                // Only reached with a value outside the five members, such as an integer cast to
                // the enum.
                throw new ArgumentOutOfRangeException();
        }
        
        // The header is looked up with the enum name as its key, e.g. "BUDGET" for the budget tab.
        m_textCurrentSheet.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_activeTabType.ToString());

        UIManager.UpdateFont(m_textCurrentSheet);

        // Resizing and FixMacTexts come after the new header text and font are set.
        UpdateSize();
        UIManager.FixMacTexts();
    }

    /// <summary>
    /// Fits the window to the active tab: the window's height becomes the tab's height plus 155,
    /// and the tab's anchored y becomes minus half its height minus 165. For a tab 400 high, the
    /// window becomes 555 high and the tab's y is -365. The window's width is left unchanged.
    /// </summary>
    public void UpdateSize()
    {
        if(m_activeTab != null)
        {
            GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, m_activeTab.GetComponent<RectTransform>().sizeDelta.y + 155f);

            m_activeTab.GetComponent<RectTransform>().anchoredPosition =
                new Vector2(0, -m_activeTab.GetComponent<RectTransform>().sizeDelta.y/2 - 165);
        }
    }




    /// <summary>
    /// Sets the icon of each tab button; SetTab calls it so the active tab's button differs from
    /// the other four.
    /// </summary>
    public void SetButtons(int departments, int insurance, int ambulance, int budget, int statistics)
    {
        m_tabButtonDepartments.GetComponent<IconButtonController>().SetIcon(departments);
        m_tabButtonInsurance.GetComponent<IconButtonController>().SetIcon(insurance);
        m_tabButtonAmbulances.GetComponent<IconButtonController>().SetIcon(ambulance);
        m_tabButtonBudget.GetComponent<IconButtonController>().SetIcon(budget);
        m_tabButtonStatistics.GetComponent<IconButtonController>().SetIcon(statistics);
    }


    /// <summary>
    /// Registers the click handlers once, then opens the departments tab so m_activeTab and the
    /// layout are set before the first frame. The m_panel hidden here is set active again by every
    /// Update.
    /// </summary>
    public void Start()
    {
        m_panel.SetActive(false);

        m_closeButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
           {

               // If the rename dialog is the registered dialog, it is closed and the UI state
               // reset to Normal first; otherwise the state would stay Dialog after the window
               // closes.
               if (UIStateManager.GetInstance().GetState() == UIState.Dialog && InGameMenuController.Instance.m_activeDialogPanel == m_nameHospitalPanel)
               {
                   UIStateManager.GetInstance().SetState(UIState.Normal);
                   m_nameHospitalPanel.SetActive(false);
               }

               gameObject.SetActive(false);

               UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED");
           });

        m_tabButtonDepartments.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            SetTab(HospitalManagementTabs.DEPARTMENT_STATISTICS);
        });

        m_tabButtonInsurance.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            SetTab(HospitalManagementTabs.INSURANCE);
        });

        m_tabButtonStatistics.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            SetTab(HospitalManagementTabs.STATISTICS);
        });

        m_tabButtonBudget.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            SetTab(HospitalManagementTabs.BUDGET);
        });
        m_tabButtonAmbulances.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            SetTab(HospitalManagementTabs.AMBULANCES);
        });

        m_nameHospitalButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            // Prefills the editor with the current name, then puts the UI in Dialog state and
            // records this panel as the active dialog; OnEditTextDelegate and the close button
            // check and clear these two.
            m_nameHospitalPanel.GetComponent<EditTextPanelController>().SetText(Hospital.Instance.m_state.m_hospitalName);
            m_nameHospitalPanel.SetActive(true);
            UIStateManager.GetInstance().SetState(UIState.Dialog);
            InGameMenuController.Instance.m_activeDialogPanel = m_nameHospitalPanel;


        }
        );

        

        m_buttonPurchaseAmbulances.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            // Switches the view mode first, then turns the game mode panel to building, then opens
            // the building panel on its ambulance category.
            ViewModeController.Instance.SwitchMode(ViewModes.BUILDING_FLOORS);
            MapEditorUIController.Instance.m_gameModePanel.GetComponent<GameModePanelController>().SwitchToBuilding();
            BuildingPanelController.Instance.SwitchMainCategory(BuildingModeCategories.AMBULANCES, string.Empty);


        });

        m_buttonEmployeesTable.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            // Puts the table in standalone use and refreshes it before showing it.
            m_employeesTable.GetComponent<EmployeesTable>().SetStandlone();
            m_employeesTable.GetComponent<EmployeesTable>().Update();
            m_employeesTable.SetActive(true);

            // Moving it to the last sibling index makes Unity UI draw it above its siblings under
            // the same parent.
            m_employeesTable.GetComponent<RectTransform>().SetSiblingIndex(m_employeesTable.transform.parent.childCount - 1);
        });

        m_buttonPatientsTable.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            
            // The filter is reset, then the table is shown and refreshed, then raised above its
            // siblings as the employees table is.
            m_patientsTable.GetComponent<PatientsTable>().ResetFilter();
            m_patientsTable.SetActive(true);
            m_patientsTable.GetComponent<PatientsTable>().Update();

            m_patientsTable.GetComponent<RectTransform>().SetSiblingIndex(m_patientsTable.transform.parent.childCount - 1);
        });

        m_techTreeButton.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
         {
        
            // Shows the tech tree panel and raises it above its siblings in the same way.
            m_techTreePanel.SetActive(true);

            m_techTreePanel.GetComponent<RectTransform>().SetSiblingIndex(m_techTreePanel.transform.parent.childCount - 1);
        });


        m_controlAllDeliveredPatientsButton.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
         {
             // Flips the flag on the ambulance manager's shared state; Update reads it to choose
             // the toggle icon.
             AmbulanceManager.Instance.m_state.m_allDeliveredPatientsControlled = !AmbulanceManager.Instance.m_state.m_allDeliveredPatientsControlled;

         });


        // The rename panel hands its edited text to OnEditTextDelegate.
        m_nameHospitalPanel.GetComponent<EditTextPanelController>().SetDelegateOnTextEdited(OnEditTextDelegate);

        // Opens the default tab, which also sets m_activeTab and sizes the window.
        SetTab(HospitalManagementTabs.DEPARTMENT_STATISTICS);
    }

    /// <summary>
    /// Refreshes the header every frame. On the departments tab it shows the active department's
    /// localized name and icon. On the other tabs it shows the hospital's name, or the localized
    /// NO_NAME text when the name is null or empty.
    /// </summary>
    public void Update()
    {
        m_panel.SetActive(true);

        if (m_activeTabType == HospitalManagementTabs.DEPARTMENT_STATISTICS)
        {
            m_textHospitalName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(Hospital.Instance.GetActiveDepartment().GetDepartmentType());

            // A department type with a custom dark-background asset uses the icon looked up by
            // that asset's XmlID; otherwise its IconID plus one is used.
            if (Hospital.Instance.GetActiveDepartment().GetDepartmentType().CustomIcon_1_DarkBackgroundAssetRef != null)
            {
                m_icon.GetComponentInChildren<IconButtonController>().SetIcon(IconManager.Instance.GetIcon(Hospital.Instance.GetActiveDepartment().GetDepartmentType().CustomIcon_1_DarkBackgroundAssetRef.XmlID));
            }
            else
            {
                m_icon.GetComponentInChildren<IconButtonController>().SetIcon(Hospital.Instance.GetActiveDepartment().GetDepartmentType().IconID + 1);
            }
        }
        else
        {
            m_textHospitalName.GetComponent<Text>().text = string.IsNullOrEmpty(Hospital.Instance.m_state.m_hospitalName) ? StringTable.GetInstance().GetLocalizedText("NO_NAME") : Hospital.Instance.m_state.m_hospitalName;
            m_icon.GetComponentInChildren<IconButtonController>().SetIcon(385);
        }

        // The toggle icon is only updated while the ambulances tab is active; on other tabs it
        // keeps whatever it last showed.
        if (m_activeTabType == HospitalManagementTabs.AMBULANCES)
        {
            if (AmbulanceManager.Instance.m_state.m_allDeliveredPatientsControlled)
            {
                m_controlAllDeliveredPatientsButton.GetComponentInChildren<IconButtonController>().SetIcon(164);
            }
            else
            {
                m_controlAllDeliveredPatientsButton.GetComponentInChildren<IconButtonController>().SetIcon(163);
            }
        }


        UIManager.UpdateFont(m_textHospitalName);
    }


    /// <summary>
    /// Stores the value as given, so an empty string is kept, and Update then shows NO_NAME. It
    /// then undoes the Dialog state and the active-dialog registration made when the rename panel
    /// opened, and hides the panel.
    /// </summary>
    public void OnEditTextDelegate(string value)
    {
        Hospital.Instance.m_state.m_hospitalName = value;

        UIStateManager.GetInstance().SetState(UIState.Normal);
        InGameMenuController.Instance.m_activeDialogPanel = null;
        m_nameHospitalPanel.SetActive(false);
    }


    /// <summary>
    /// Only resizes the window to the active tab's current height.
    /// </summary>
    public void UpdateDepartments()
    {
        UpdateSize();
    }


    /// <summary>
    /// Refreshes the insurance company list, then resizes so the window matches the tab's height
    /// after the refresh.
    /// </summary>
    public void UpdateInsurance()
    {
        m_tabInsurance.GetComponent<HospitalManagementInsuranceController>().UpdateIncuranceCompanies();
        UpdateSize();
    }
}
