/*
 * Drives the hiring panel: it lists up to four candidates of one selected staff type for the
 * active department, lets the player reroll them or reveal their perks for a fee, and shows
 * per-category filter buttons with hired and needed counts. Init runs once, from Start or Update;
 * it builds the candidate cards and wires the fixed buttons. Update then rereads the matching
 * candidate list from HiringManager each frame and refreshes the cards, labels, statistics and
 * hover tooltips. The Sort*Buttons methods decide which filter icons appear for the department and
 * shift. The Setup*FiltersDelegates methods bind their clicks, SetBackGrounds and DisableDelegates
 * grey out and unbind the other categories, and the Setup*Numbers methods tint the counts.
 * m_characterType, m_clinic and HiringManager.Instance.m_workspace are shared between these paths:
 * filter clicks change the type through SetCharacterType, but only while the workspace they were
 * bound for is still current.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using Solrelix;
using UnityEngine;
using GLib;
using System.Collections.Generic;

//------------------------------------------------------------------------
/// Controlls the selection of hiring
//------------------------------------------------------------------------
public class HiringPanelController : MonoBehaviour, SelectDepartmentListener
{
    //------------------------------------------------------------------------
    public GameObject m_panel;
    /// <summary>
    /// Candidate list the cards display. Update points it at one of HiringManager's per-department
    /// lists each frame, so it refers to that list rather than holding its own copy. It stays null
    /// until Update first reaches a type that has a case.
    /// </summary>
    private List<Entity> m_characters = null;
    /// <summary>
    /// Selected candidate category. It picks the list Update reads, the list Uncover Perks walks
    /// and the pool Reroll regenerates. It changes only through SetCharacterType, and Init raises
    /// any value numerically below CharacterDoctor to CharacterDoctor.
    /// </summary>
    private SolrelixTypes m_characterType;
    /// <summary>
    /// Label naming the current shift; UpdateShiftButtons fills it from a string key chosen by both
    /// shift and clinic flag.
    /// </summary>
    public GameObject m_shiftText;
    /// <summary>
    /// UpdateShiftButtons keeps exactly one of the day and night buttons active, matching
    /// HiringManager.Instance.m_shift.
    /// </summary>
    public GameObject m_buttonDayShift;
    public GameObject m_buttonNightShift;
    /// <summary>
    /// Update resets its sprite each frame to the active department's icon. Clicking it opens
    /// m_panelSelectDepartment, but only while no workspace is set.
    /// </summary>
    public GameObject m_buttonSelectDepartment;
    public GameObject m_panelSelectDepartment;
    /// <summary>
    /// Update writes the department name here, and appends the name of the workspace's room when a
    /// workspace is set and the room lookup succeeds.
    /// </summary>
    public GameObject m_textDepartmentName;
    public GameObject m_buttonClose;
    /// <summary>
    /// Reroll regenerates the candidates for 2500 and is throttled by
    /// m_agencyPortraitGenerationSafetyDelay.
    /// </summary>
    public GameObject m_buttonReroll;
    /// <summary>
    /// Reveals the perks of every listed candidate of the current type for a single charge of 1000
    /// per click.
    /// </summary>
    public GameObject m_buttonUncoverPerks;
    public GameObject m_buttonCycleLevels;
    /// <summary>
    /// These four labels show staff count over matching workspace count for the active department
    /// and are rewritten every Update.
    /// </summary>
    public GameObject m_textStatisticsDoctors;
    public GameObject m_textStatisticsNurses;
    public GameObject m_textStatisticsSpecialists;
    public GameObject m_textStatisticsJanitors;
    /// <summary>
    /// Init moves it to the last sibling position, after the cards are instantiated, so it is drawn
    /// above them.
    /// </summary>
    public GameObject m_tutorialCoverForHiring;
    /// <summary>
    /// While this object is active, the close button hides the panel but leaves
    /// HiringManager.Instance.m_workspace set.
    /// </summary>
    public GameObject m_characterEditor;
    //------------------------------------------------------------------------
    public GameObject m_personalInfoPanelPrefab;
    /// <summary>
    /// The four candidate cards built in Init. Card i shows m_characters[i] and is hidden whenever
    /// the list has fewer than i + 1 entries.
    /// </summary>
    private List<GameObject> m_personalInfoPanels = null;
    /// <summary>
    /// Set only at the end of Init. Start and Update both test it, so the cards and button handlers
    /// are created once.
    /// </summary>
    private bool m_initialized = false;

    /// <summary>
    /// Frame countdown that blocks repeated rerolls. A reroll sets it to 2 and each Update
    /// subtracts 1, so two Update calls must pass (2 to 1 to 0) before the next reroll click is
    /// accepted.
    /// </summary>
    int m_agencyPortraitGenerationSafetyDelay = 0;

    /// <summary>
    /// Enabled or greyed out every Update depending on whether the DLC_DOC_MODE_MODE_ENABLED
    /// database entry exists. Clicking it while enabled opens m_characterEditorPanel.
    /// </summary>
    public GameObject m_characterEditorButton;
    public GameObject m_characterEditorPanel;

    /// <summary>
    /// Button indices within each filter list; the numbering restarts at 0 for every list. They
    /// match the literal indices used by the Sort, Setup and SetBackGrounds methods:
    /// m_doctorCharacters[2] is bound to CharacterSurgeon, and SURGEON is 2.
    /// </summary>
    private const int DOCTOR = 0;
    private const int ADVANCED_DIAGNOSES = 1;
    private const int SURGEON = 2;
    private const int ANESTEZIOLOGIST = 3;
    /// <summary>
    /// Indices into m_nurseCharacters. Index 3, RECEPTIONIST, is the only nurse button left visible
    /// in clinic shifts.
    /// </summary>
    private const int NURSE = 0;
    private const int SURGERY_NURSE = 1;
    private const int SPECIALIST_NURSE = 2;
    private const int RECEPTIONIST = 3;
    /// <summary>
    /// Indices into m_technologistCharacters. The code addresses this list up to index 6, so it
    /// needs at least seven entries.
    /// </summary>
    private const int TECHNOLOGIST = 0;
    private const int ADVANCED_BIOCHEMIST = 1;
    private const int USG_TECHNOLOGIST = 2;
    private const int CARDIOLOGIST = 3;
    private const int NEUROLOG = 4;
    private const int RADIOLOGIST = 5;
    private const int PHARMACOLOGIST = 6;
    /// <summary>
    /// Indices into m_administrationCharacters, which the code addresses up to index 2.
    /// </summary>
    private const int JANITOR = 0;
    private const int JANITOR_VENDOR = 1;
    private const int JANITOR_MANAGER = 2;

    /// <summary>
    /// Category buttons whose icons SetButtons swaps when the selected type changes. Init also
    /// binds the lab specialists button to select CharacterLabSpecialist.
    /// </summary>
    public GameObject m_buttonDoctors;
    public GameObject m_buttonNurses;
    public GameObject m_buttonLabSpecialists;

    /// <summary>
    /// Unity calls Start before this component's first Update. Update repeats the same check.
    /// </summary>
    public void Start()
    {
        if (!m_initialized)
        {
            Init();
        }
    }

    /// <summary>
    /// Creates the four candidate cards and stacks them downward, raises the tutorial cover above
    /// them, and wires the select-department, lab specialists, close, reroll, editor and
    /// uncover-perks buttons. The select-department handler is added to onClick rather than
    /// replacing it, so only the m_initialized guard keeps it from being added twice.
    /// </summary>
    private void Init()
    {
        // default
        if ((int)m_characterType < (int)SolrelixTypes.CharacterDoctor)
        {
            // The panel therefore starts on doctors whenever the stored type is numerically below
            // CharacterDoctor.
            m_characterType = SolrelixTypes.CharacterDoctor;
        }

        // Update indexes this list without a null check, so Init has to run before the card loop
        // there; the guard at the top of Update ensures that.
        m_personalInfoPanels = new List<GameObject>();
        // Must equal CHARACTER_COUNT in Update, which indexes m_personalInfoPanels[0] to [3].
        // Creating fewer cards here would make that loop run past the end of the list.
        const int DOCTOR_COUNT = 4;
        for (int i = 0; i < DOCTOR_COUNT; ++i)
        {
            // Each card is a fresh copy of the prefab and is parented to this panel next.
            GameObject newBar = GameObject.Instantiate(m_personalInfoPanelPrefab);
            newBar.transform.SetParent(gameObject.transform);
            // Cards stack downward, one card height apart, starting half a height above a fixed
            // offset of -398. For a card 100 units tall, i = 0 gives 50 - 0 - 398 = -348, i = 1
            // gives -448 and i = 3 gives -648.
            newBar.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, newBar.GetComponent<RectTransform>().sizeDelta.y / 2 - newBar.GetComponent<RectTransform>().sizeDelta.y * i - 398);
            // Hands the card this panel's GameObject.
            newBar.GetComponent<HiringCardCharacterPanelController>().Init(gameObject);
            // SetParent keeps world scale by default, so the local scale is reset to 1 to make the
            // card follow the panel's own scale.
            newBar.GetComponent<RectTransform>().localScale = Vector3.one;
            m_personalInfoPanels.Add(newBar);
        }

        // cover tutorial
        m_tutorialCoverForHiring.GetComponent<RectTransform>().SetSiblingIndex(transform.childCount - 1);

        // The department picker starts hidden; the select-department button is what shows it.
        m_panelSelectDepartment.SetActive(false);
        // AddListener appends to the Button's onClick event, which is why Init must not run twice.
        m_buttonSelectDepartment.GetComponent<Button>().onClick.AddListener(() =>
        {
            // While HiringManager holds a workspace, switching department is refused; the picker
            // opens only when that workspace is null.
            if (HiringManager.Instance.m_workspace == null)
            {
                m_panelSelectDepartment.SetActive(true);
            }
        });

        // specialists
        m_buttonLabSpecialists.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            // Acts only while browsing without a workspace; with a workspace set, the click does
            // nothing.
            if (HiringManager.Instance.m_workspace == null)
            {
                // Passes the button's current icon index, which SetCharacterType shows minus one,
                // and the localized LAB_TECHNOLOGISTS label as the header name.
                SetCharacterType(SolrelixTypes.CharacterLabSpecialist,
                    m_buttonLabSpecialists.GetComponent<IconButtonController>().m_iconIndex,
                    StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGISTS"));
            }
        });

        // Close always hides the panel. Unless the character editor is open, it also clears the
        // workspace, which returns the panel to browsing without one.
        m_buttonClose.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            if (!m_characterEditor.activeSelf)
            {
                // Filter handlers compare HiringManager.Instance.m_workspace with the workspace
                // they captured. Clearing it makes every such handler ignore clicks until it is
                // bound again for a new workspace.
                HiringManager.Instance.m_workspace = null;    
            }

            m_panel.SetActive(false);              
        });
        // Reroll replaces the candidates of the current type in the active department's pool and
        // charges the hiring agency.
        m_buttonReroll.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            // Clicks made while the countdown from a previous reroll is still running are ignored
            // and not charged.
            if (m_agencyPortraitGenerationSafetyDelay <= 0)
            {
                // The active department's type is the key into HiringManager's per-department
                // candidate pools.
                GameDBDepartment departmentType = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType();
                // The pool's existing candidates of this type are destroyed first and new ones are
                // then generated into the same pool object.
                HiringManager.Instance.DestroyAvailableCharacters(HiringManager.Instance.m_availableCharacters[departmentType], m_characterType);
                // Update reads this pool each frame, so the new candidates appear on the cards on
                // the next frame without any further call.
                HiringManager.Instance.GenerateAvailableCharacters(HiringManager.Instance.m_availableCharacters[departmentType], departmentType, m_characterType);
                // Charged after generation, once per accepted click, under the HIRING_AGENCY
                // expense category.
                Hospital.Instance.Spend(2500, ExpenseCategory.HIRING_AGENCY);
                // Starts the two-frame countdown that Update decrements.
                m_agencyPortraitGenerationSafetyDelay = 2;                
            }
        });

        // Opens the character editor for the current type, but only while the
        // DLC_DOC_MODE_MODE_ENABLED entry exists; otherwise the click does nothing.
        m_characterEditorButton.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {

                // Only the presence of the tweakable entry is tested, not its value.
                if (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null)
                {
                    m_characterEditorPanel.SetActive(true);
                    // The second argument, true, is passed only from this click. The per-frame
                    // sync in Update uses the call without it.
                    CharacterEditorController.Instance.SetCharacterType(m_characterType, true);
                }

        });


        // Reveals every perk of every candidate listed for the current type in the active
        // department, then charges 1000 once, whatever the number of candidates.
        m_buttonUncoverPerks.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {

            GameDBDepartment departmentType = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType();

            // Each case walks the same per-type list that Update displays. Candidates beyond the
            // four visible cards are revealed as well.
            switch(m_characterType)
            {
                case SolrelixTypes.CharacterDoctor:
                    {
                        foreach (Entity character in HiringManager.Instance.m_availableCharacters[departmentType].m_availableNormalDoctors)
                        {
                            character.GetComponent<PerkComponent>().RevealAllPerks(false);
                        }
                    }
                    break;
                case SolrelixTypes.CharacterDoctorWithInterns:
                    {
                        foreach (Entity character in HiringManager.Instance.m_availableCharacters[departmentType].m_availableDoctorsWithInterns)
                        {
                            character.GetComponent<PerkComponent>().RevealAllPerks(false);
                        }
                    }
                    break;
                case SolrelixTypes.CharacterSurgeon:
                    {
                        foreach (Entity character in HiringManager.Instance.m_availableCharacters[departmentType].m_availableSurgeons)
                        {
                            character.GetComponent<PerkComponent>().RevealAllPerks(false);
                        }
                    }
                    break;
                case SolrelixTypes.CharacterAnesteziologist:
                    {
                        foreach (Entity character in HiringManager.Instance.m_availableCharacters[departmentType].m_availableAnesteziologists)
                        {
                            character.GetComponent<PerkComponent>().RevealAllPerks(false);
                        }
                    }
                    break;
                case SolrelixTypes.CharacterAdvancedDiagnoses:
                    {
                        foreach (Entity character in HiringManager.Instance.m_availableCharacters[departmentType].m_availableAdvancedDiagnoses)
                        {
                            character.GetComponent<PerkComponent>().RevealAllPerks(false);
                        }
                    }
                    break;
                case SolrelixTypes.CharacterNurse:
                    {
                        foreach (Entity character in HiringManager.Instance.m_availableCharacters[departmentType].m_availableNormalNurses)
                        {
                            character.GetComponent<PerkComponent>().RevealAllPerks(false);
                        }
                    }
                    break;
                case SolrelixTypes.CharacterReceptionist:
                    {
                        foreach (Entity character in HiringManager.Instance.m_availableCharacters[departmentType].m_availableReceptionists)
                        {
                            character.GetComponent<PerkComponent>().RevealAllPerks(false);
                        }
                    }
                    break;
                case SolrelixTypes.CharacterSurgeryNurse:
                    {
                        foreach (Entity character in HiringManager.Instance.m_availableCharacters[departmentType].m_availableSurgeryNurses)
                        {
                            character.GetComponent<PerkComponent>().RevealAllPerks(false);
                        }
                    }
                    break;
                case SolrelixTypes.CharacterSpecialistNurse:
                    {
                        foreach (Entity character in HiringManager.Instance.m_availableCharacters[departmentType].m_availableSpecialistNurses)
                        {
                            character.GetComponent<PerkComponent>().RevealAllPerks(false);
                        }
                    }
                    break;
                case SolrelixTypes.CharacterTechnologist:
                    {
                        foreach (Entity character in HiringManager.Instance.m_availableCharacters[departmentType].m_availableTechnologists)
                        {
                            character.GetComponent<PerkComponent>().RevealAllPerks(false);
                        }
                    }
                    break;
                case SolrelixTypes.CharacterAdvancedBiochemist:
                    {
                        foreach (Entity character in HiringManager.Instance.m_availableCharacters[departmentType].m_availableAdvancedBiochemists)
                        {
                            character.GetComponent<PerkComponent>().RevealAllPerks(false);
                        }
                    }
                    break;
                case SolrelixTypes.CharacterUSGTechnologist:
                    {
                        foreach (Entity character in HiringManager.Instance.m_availableCharacters[departmentType].m_availableUSGTechnologists)
                        {
                            character.GetComponent<PerkComponent>().RevealAllPerks(false);
                        }
                    }
                    break;
                case SolrelixTypes.CharacterCardiolog:
                    {
                        foreach (Entity character in HiringManager.Instance.m_availableCharacters[departmentType].m_availableCardiologists)
                        {
                            character.GetComponent<PerkComponent>().RevealAllPerks(false);
                        }
                    }
                    break;
                case SolrelixTypes.CharacterNeurolog:
                    {
                        foreach (Entity character in HiringManager.Instance.m_availableCharacters[departmentType].m_availableNeurologists)
                        {
                            character.GetComponent<PerkComponent>().RevealAllPerks(false);
                        }
                    }
                    break;
                    
                case SolrelixTypes.CharacterRadiolog:
                    {
                        foreach (Entity character in HiringManager.Instance.m_availableCharacters[departmentType].m_availableRadiologists)
                        {
                            character.GetComponent<PerkComponent>().RevealAllPerks(false);
                        }
                    }
                    break;
                case SolrelixTypes.CharacterJanitor:
                    {
                        foreach (Entity character in HiringManager.Instance.m_availableCharacters[departmentType].m_availableNormalJanitors)
                        {
                            character.GetComponent<PerkComponent>().RevealAllPerks(false);
                        }
                    }
                    break;
                case SolrelixTypes.CharacterPharmacologist:
                    {
                        foreach (Entity character in HiringManager.Instance.m_availableCharacters[departmentType].m_availablePharmacologists)
                        {
                            character.GetComponent<PerkComponent>().RevealAllPerks(false);
                        }
                    }
                    break;
                case SolrelixTypes.CharacterVendorJanitor:
                    {
                        foreach (Entity character in HiringManager.Instance.m_availableCharacters[departmentType].m_availableVendorJanitors)
                        {
                            character.GetComponent<PerkComponent>().RevealAllPerks(false);
                        }
                    }
                    break;
                case SolrelixTypes.CharacterManagerJanitor:
                    {
                        foreach (Entity character in HiringManager.Instance.m_availableCharacters[departmentType].m_availableManagerJanitors)
                        {
                            character.GetComponent<PerkComponent>().RevealAllPerks(false);
                        }
                    }
                    break;
                default:
                    // A type without a case returns before the charge, so the click costs nothing.
                    return;
            }

            // Also charged when the list was empty.
            Hospital.Instance.Spend(1000, ExpenseCategory.HIRING_AGENCY);

        });

        // Registers this panel as the picker's listener, so a chosen department comes back through
        // OnDepartmentSelected.
        m_panelSelectDepartment.GetComponent<SelectDepartmentFloatingController>().SetListener(this);

        m_initialized = true;
    }

    /// <summary>
    /// Stores the shift in HiringManager, then refreshes the logistics panel's day and night
    /// buttons and this panel's shift buttons and text. UpdateShiftButtons reads
    /// HiringManager.Instance.m_shift, so it has to run after the assignment.
    /// </summary>
    public void UpdateShift(Shift shift, bool clinic)
    {
        HiringManager.Instance.m_shift = shift;
        LogisticsUIController.Instance.UpdateDayNightButtons();
        UpdateShiftButtons(clinic);
    }

    /// <summary>
    /// Records whether the clinic shift is shown and lays out all four filter groups. m_clinic is
    /// read later by the doctor filter click and the doctor tooltip. In some branches the nurse and
    /// technologist layouts read HiringManager.Instance.m_workspace, so a workspace must be set
    /// before this is called for a department with diagnoses.
    /// </summary>
    public void SortHiringSpecializationsButtons(bool clinic)
    {
        m_clinic = clinic;
        SortDoctorButtons(clinic);
        SortNurseButtons(clinic);
        SortTechnologistButtons(clinic);
        SortAdministrationButtons(clinic);
    }

    /// <summary>
    /// Shows the day button and hides the night button for Shift.DAY, and does the reverse for any
    /// other shift. The text key depends on both the shift and the clinic flag.
    /// </summary>
    public void UpdateShiftButtons(bool clinic)
    {
        if (HiringManager.Instance.m_shift == Shift.DAY)
        {
            m_buttonDayShift.SetActive(true);
            m_buttonNightShift.SetActive(false);
            m_shiftText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(clinic ? "HIRING_SHIFT_DAY_CLINIC" : "HIRING_SHIFT_DAY_HOSPITALIZATION");
        }
        else
        {
            m_buttonDayShift.SetActive(false);
            m_buttonNightShift.SetActive(true);
            m_shiftText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(clinic ? "HIRING_SHIFT_NIGHT_CLINIC" : "HIRING_SHIFT_NIGHT_CLINIC_HOSPITALIZATION");
        }
    }

    /// <summary>
    /// Per-frame refresh. It rereads the candidate list for m_characterType, then updates the
    /// department button and name, the staff statistics, the four cards and the hover tooltips.
    /// </summary>
    public void Update()
    {
        if (!m_initialized)
        {
            Init();
        }

        // Counts the reroll throttle down by one per frame until it reaches 0.
        if(m_agencyPortraitGenerationSafetyDelay > 0)
        {
            m_agencyPortraitGenerationSafetyDelay--;
        }

        // Read every frame, so a department change made through OnDepartmentSelected shows up on
        // the next frame.
        GameDBDepartment departmentType = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType();
        // Maps the selected type to its list in the active department's pool; the card loop below
        // reads m_characters.
        switch (m_characterType)
        {
            case SolrelixTypes.CharacterDoctor:
                {
                    m_characters = HiringManager.Instance.m_availableCharacters[departmentType].m_availableNormalDoctors;
                }
                break;
            case SolrelixTypes.CharacterDoctorWithInterns:
                {
                    m_characters = HiringManager.Instance.m_availableCharacters[departmentType].m_availableDoctorsWithInterns;
                }
                break;
            case SolrelixTypes.CharacterSurgeon:
                {
                    m_characters = HiringManager.Instance.m_availableCharacters[departmentType].m_availableSurgeons;
                }
                break;
            case SolrelixTypes.CharacterAnesteziologist:
                {
                    m_characters = HiringManager.Instance.m_availableCharacters[departmentType].m_availableAnesteziologists;
                }
                break;
            case SolrelixTypes.CharacterAdvancedDiagnoses:
                {
                    m_characters = HiringManager.Instance.m_availableCharacters[departmentType].m_availableAdvancedDiagnoses;
                }
                break;
            case SolrelixTypes.CharacterNurse:
                {
                    m_characters = HiringManager.Instance.m_availableCharacters[departmentType].m_availableNormalNurses;
                }
                break;
            case SolrelixTypes.CharacterReceptionist:
                {
                    m_characters = HiringManager.Instance.m_availableCharacters[departmentType].m_availableReceptionists;
                }
                break;
            case SolrelixTypes.CharacterSurgeryNurse:
                {
                    m_characters = HiringManager.Instance.m_availableCharacters[departmentType].m_availableSurgeryNurses;
                }
                break;
            case SolrelixTypes.CharacterSpecialistNurse:
                {
                    m_characters = HiringManager.Instance.m_availableCharacters[departmentType].m_availableSpecialistNurses;
                }
                break;
            case SolrelixTypes.CharacterJanitor:
                {
                    m_characters = HiringManager.Instance.m_availableCharacters[departmentType].m_availableNormalJanitors;
                }
                break;
            case SolrelixTypes.CharacterTechnologist:
                {
                    m_characters = HiringManager.Instance.m_availableCharacters[departmentType].m_availableTechnologists;
                }
                break;
            case SolrelixTypes.CharacterUSGTechnologist:
                {
                    m_characters = HiringManager.Instance.m_availableCharacters[departmentType].m_availableUSGTechnologists;
                }
                break;
            case SolrelixTypes.CharacterAdvancedBiochemist:
                {
                    m_characters = HiringManager.Instance.m_availableCharacters[departmentType].m_availableAdvancedBiochemists;
                }
                break;
            case SolrelixTypes.CharacterCardiolog:
                {
                    m_characters = HiringManager.Instance.m_availableCharacters[departmentType].m_availableCardiologists;
                }
                break;
            case SolrelixTypes.CharacterNeurolog:
                {
                    m_characters = HiringManager.Instance.m_availableCharacters[departmentType].m_availableNeurologists;
                }
                break;
            case SolrelixTypes.CharacterRadiolog:
                {
                    m_characters = HiringManager.Instance.m_availableCharacters[departmentType].m_availableRadiologists;
                }
                break;
            case SolrelixTypes.CharacterPharmacologist:
                {
                    m_characters = HiringManager.Instance.m_availableCharacters[departmentType].m_availablePharmacologists;
                }
                break;
            case SolrelixTypes.CharacterVendorJanitor:
                {
                    m_characters = HiringManager.Instance.m_availableCharacters[departmentType].m_availableVendorJanitors;
                }
                break;
            case SolrelixTypes.CharacterManagerJanitor:
                {
                    m_characters = HiringManager.Instance.m_availableCharacters[departmentType].m_availableManagerJanitors;
                }
                break;
            default:
                // Any type without a case returns here and skips all of the refreshing below,
                // including the cards and tooltips.
                return;
        }

        Department department = Hospital.Instance.m_activeDepartment.GetEntity();
        // A custom dark-background asset takes precedence. Otherwise the sprite is the one at the
        // department's IconID + 1; SortDoctorButtons takes IconID + 2 and + 3 from the same base
        // for the doctor filter icons.
        if (department.GetDepartmentType().CustomIcon_1_DarkBackgroundAssetRef != null)
        {
            m_buttonSelectDepartment.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(department.GetDepartmentType().CustomIcon_1_DarkBackgroundAssetRef.XmlID);
        }
        else
        {
            m_buttonSelectDepartment.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(department.GetDepartmentType().IconID + 1);
        }

        // The DLC entry's presence both enables the editor button and allows the editor's
        // character type to be synced.
        bool characterGeneratorEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null;
        m_characterEditorButton.GetComponent<IconButtonController>().SetInactive(!characterGeneratorEnabled);
        if(!characterGeneratorEnabled)
        {
            // Set only while the editor is disabled; nothing here changes it back once the entry
            // exists.
            m_characterEditorButton.GetComponent<IconButtonController>().m_toolTipTextLocalizationID = "TOOLTIP_CHAR_EDITOR";
        }
        // Keeps an existing editor in step with the type chosen here, every frame. The null check
        // covers the case where no editor instance exists.
        if(characterGeneratorEnabled && CharacterEditorController.Instance != null)
        {
            CharacterEditorController.Instance.SetCharacterType(m_characterType);
        }

        // With a workspace set, the label reads department name, a comma, then the name of the
        // room holding the workspace. Without a room, or without a workspace, it shows the
        // department name alone.
        if (HiringManager.Instance.m_workspace != null)
        {
            // Looks up the room from the workspace entity's position and floor index.
            Room room = MapScriptInterface.Instance.GetRoomAt(HiringManager.Instance.m_workspace.GetEntity().m_state.m_position, HiringManager.Instance.m_workspace.GetEntity().GetFloorIndex());
            if (room != null)
            {
                m_textDepartmentName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(department.m_departmentPersistentData.m_departmentType.Entry) + ", " + StringTable.GetInstance().GetLocalizedText(room.m_roomPersistentData.m_roomType.Entry);
            }
            else
            {
                m_textDepartmentName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(department.m_departmentPersistentData.m_departmentType.Entry);
            }
        }
        else
        {
            m_textDepartmentName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(department.m_departmentPersistentData.m_departmentType.Entry);
        }

        // Doctors over on-call workspaces plus outpatient offices. For 3 doctors, 2 on-call
        // workspaces and 2 offices, the label reads 3/4.
        m_textStatisticsDoctors.GetComponentInChildren<Text>().text = department.m_departmentPersistentData.m_doctors.Count + "/" + (department.m_workspaceStatistics.m_onCallWorkspaceCount + department.m_workspaceStatistics.m_outpatientOfficeCount);
        // Nurses over nurse-station workspaces plus reception workspaces.
        m_textStatisticsNurses.GetComponentInChildren<Text>().text = department.m_departmentPersistentData.m_nurses.Count + "/" + (department.m_workspaceStatistics.m_nursesStationWorkspaceCount + department.m_workspaceStatistics.m_receptionWorkspaceCount);
        // Lab specialists over statlab workspaces plus x-ray workspaces.
        m_textStatisticsSpecialists.GetComponentInChildren<Text>().text = department.m_departmentPersistentData.m_labSpecialists.Count + "/" + (department.m_workspaceStatistics.m_statlabWorkspaceCount + department.m_workspaceStatistics.m_xrayWorkspaceCount);
        // Civilian employees over cleaning carts.
        m_textStatisticsJanitors.GetComponentInChildren<Text>().text = department.m_departmentPersistentData.m_civilianEmployees.Count + "/" + (department.m_workspaceStatistics.m_cleaningCartCount);

        // Same count as the cards built in Init.
        const int CHARACTER_COUNT = 4;
        for (int i = 0; i < CHARACTER_COUNT; ++i)
        {
            // Only the first four candidates get a card; any further entries stay in the pool
            // without one.
            if (i < m_characters.Count)
            {
                // The salary is recomputed each frame before the card is filled.
                m_characters[i].GetComponent<EmployeeComponent>().ComputeSalary();
                m_personalInfoPanels[i].GetComponentInChildren<HiringCardCharacterPanelController>().FillPersonalInfo(m_characters[i]);
            }
            // Cards without a candidate are hidden. With 2 candidates, cards 0 and 1 are shown and
            // cards 2 and 3 are hidden; with an empty list all four are hidden.
            m_personalInfoPanels[i].SetActive(i < m_characters.Count);
        }

        // Runs last, after the labels and cards are refreshed, to poll each filter button's hover
        // state.
        ShowHiringTooltips(department);
    }

    /// <summary>
    /// Selects the type Update will show and sets the candidates header to the localized CANDIDATES
    /// text, " - ", and the given name. The header icon is candidatesIcon - 1: a button that
    /// reports icon index 242 sets icon 241.
    /// </summary>
    public void SetCharacterType(SolrelixTypes characterType, int candidatesIcon, string candidatesName)
    {
        m_characterType = characterType;
        m_candidatesIcon.GetComponent<IconController>().SetIcon(candidatesIcon - 1);
        m_candidatesText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("CANDIDATES") + " - " + candidatesName;

        // Refreshes the category button icons for the new type.
        UpdateButtons();
    }
    /// <summary>
    /// Works like the index overload, but the header icon is set by asset ID with no offset.
    /// </summary>
    public void SetCharacterType(SolrelixTypes characterType, string candidatesIconAssetID, string candidatesName)
    {
        m_characterType = characterType;
        m_candidatesIcon.GetComponent<IconController>().SetIcon(candidatesIconAssetID);
        m_candidatesText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("CANDIDATES") + " - " + candidatesName;

        UpdateButtons();
    }

    /// <summary>
    /// Only the four base types change the category icons; any other type, such as
    /// CharacterSurgeon, leaves them as they were.
    /// </summary>
    private void UpdateButtons()
    {
        if(m_characterType == SolrelixTypes.CharacterDoctor)
        {
            SetButtons(242, 243, 245, 247);
        }
        else if(m_characterType == SolrelixTypes.CharacterNurse)
        {
            SetButtons(241, 244, 245, 247);
        }
        else if(m_characterType == SolrelixTypes.CharacterJanitor)
        {
            SetButtons(241, 243, 245, 248);
        }
        else if(m_characterType == SolrelixTypes.CharacterLabSpecialist)
        {
            SetButtons(241, 243, 246, 247);
        }
    }

    /// <summary>
    /// Applies the given indices to the icons of the doctor, nurse and lab specialists category
    /// buttons.
    /// </summary>
    public void SetButtons(int doctors, int nurses, int specialists, int janitors)
    {
        m_buttonDoctors.GetComponent<IconButtonController>().SetIcon(doctors);
        m_buttonNurses.GetComponent<IconButtonController>().SetIcon(nurses);
        m_buttonLabSpecialists.GetComponent<IconButtonController>().SetIcon(specialists);
    }

    /// <summary>
    /// Picker callback. It switches the hospital's active department and refreshes the map editor's
    /// room buttons. Update reads the active department each frame, so the panel follows on the
    /// next frame.
    /// </summary>
    public bool OnDepartmentSelected(int index)
    {
        Hospital.Instance.SelectDepartment(index);
        MapEditorUIController.Instance.UpdateRoomButtons();
        return true;
    }
    /// <summary>
    /// Horizontal spacing between filter icons: slot k sits at x = 30 * k, so slots 0 to 3 sit at
    /// 0, 30, 60 and 90.
    /// </summary>
    const int SORTING_STEP = 30;
    /// <summary>
    /// Header icon and text, both set by SetCharacterType.
    /// </summary>
    public GameObject m_candidatesIcon;
    public GameObject m_candidatesText;

    /// <summary>
    /// Clinic flag recorded by SortHiringSpecializationsButtons. Doctor clicks use it to choose
    /// CharacterDoctorWithInterns over CharacterDoctor, and it is passed to the doctor tooltip.
    /// </summary>
    bool m_clinic = false;

    /// <summary>
    /// Reactivates every doctor filter, then places them by department and shift. Button 0 keeps
    /// its position and gets the department's icons, and button 1 takes slot 1. For a
    /// hospitalization shift in a department with surgeons, buttons sit at 0, 30, 60 and 90. In
    /// DPT_EMERGENCY outside clinic, the surgeon is hidden and the anesthesiologist takes x = 60.
    /// In a clinic shift only buttons 0 and 1 remain, and NoDiagnoses departments hide all four.
    /// </summary>
    public void SortDoctorButtons(bool clinic)
    {
        int offset = 0;

        GameDBDepartment departmentType = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType();
        // Starts from all doctor filters visible, so a previous layout that hid some cannot carry
        // over.
        for (int i = 0; i < m_doctorCharacters.Count; ++i)
        {
            m_doctorCharacters[i].SetActive(true);
        }

        if (!departmentType.NoDiagnoses)
        {
            if (Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().CustomIcon_2_LightBackgroundAssetRef != null)
            {
                // A custom light-background asset overrides the normal icon; otherwise the icon at
                // IconID + 2 is used.
                Sprite icon = IconManager.Instance.GetIcon(Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().CustomIcon_2_LightBackgroundAssetRef.XmlID);
                m_doctorCharacters[0].GetComponentInChildren<IconButtonController>().SetIcon(icon);
            }
            else
            {
                m_doctorCharacters[0].GetComponentInChildren<IconButtonController>().SetIcon(Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().IconID + 2);
            }

            // The inactive icon uses the grayed-out asset when one exists, otherwise IconID + 3.
            if (Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().CustomIcon_3_GrayedOutAssetRef != null)
            {
                Sprite icon = IconManager.Instance.GetIcon(Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().CustomIcon_3_GrayedOutAssetRef.XmlID);
                m_doctorCharacters[0].GetComponentInChildren<IconButtonController>().SetInactiveIcon(icon);
            }
            else
            {
                m_doctorCharacters[0].GetComponentInChildren<IconButtonController>().SetInactiveIcon(Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().IconID + 3);
            }

            // offset counts the slots in use; after this pair it is 2, the next free slot.
            offset++;
            m_doctorCharacters[1].GetComponent<RectTransform>().anchoredPosition = new Vector3(offset * SORTING_STEP, 0, 0);
            offset++;

            // Surgeons are listed only outside clinic shifts, in departments not flagged
            // HospitalizationWithoutSurgeons, and never in DPT_EMERGENCY.
            if (!clinic && !departmentType.HospitalizationWithoutSurgeons && departmentType != Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"))
            {
                m_doctorCharacters[2].GetComponent<RectTransform>().anchoredPosition = new Vector3(offset * SORTING_STEP, 0, 0);
                offset++;
            }
            else
            {
                m_doctorCharacters[2].SetActive(false);
            }

            // The anesthesiologist takes the next free slot, which is 3 when the surgeon was
            // placed and 2 when it was not.
            if (!clinic)
            {
                m_doctorCharacters[3].GetComponent<RectTransform>().anchoredPosition = new Vector3(offset * SORTING_STEP, 0, 0);
            }
            else
            {
                m_doctorCharacters[3].SetActive(false);
            }
        }
        else
        {
            // Departments flagged NoDiagnoses show no doctor filters at all.
            for (int i = 0; i < m_doctorCharacters.Count; ++i)
            {
                m_doctorCharacters[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Clinic shifts show only the receptionist. Hospitalization shifts show nurse, surgery nurse
    /// and specialist nurse at x = 0, 30 and 60 and hide the receptionist. In DPT_EMERGENCY the
    /// surgery nurse is also hidden and the specialist nurse moves to x = 30. NoDiagnoses
    /// departments hide every nurse filter.
    /// </summary>
    public void SortNurseButtons(bool clinic)
    {
        GameDBDepartment departmentType = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType();

        for (int i = 0; i < m_nurseCharacters.Count; ++i)
        {
            m_nurseCharacters[i].SetActive(true);
        }
        if (!departmentType.NoDiagnoses)
        {
            // Dereferences HiringManager.Instance.m_workspace, so for departments with diagnoses
            // this method may be called only while a workspace is set.
            Room workspaceRoom = MapScriptInterface.Instance.GetRoomAt(HiringManager.Instance.m_workspace.GetEntity().GetDefaultUseTile(), HiringManager.Instance.m_workspace.GetEntity().GetFloorIndex());
            int noReceptionSubstraction = 0;
            if (clinic)
            {
                // Clinic: everything is hidden first and then only the receptionist is turned back
                // on.
                for (int i = 0; i < m_nurseCharacters.Count; ++i)
                {
                    m_nurseCharacters[i].SetActive(false);
                }
                m_nurseCharacters[3].SetActive(true);
            }
            else
            {
                // Drops the last button, the receptionist at index 3, from the placement loop
                // below.
                noReceptionSubstraction = 1;
                m_nurseCharacters[3].SetActive(false);

                // With four nurse buttons this places indices 0 to 2, at x = 0, 30 and 60.
                for (int i = 0; i < m_nurseCharacters.Count - noReceptionSubstraction; ++i)
                {
                    m_nurseCharacters[i].SetActive(true);
                    m_nurseCharacters[i].GetComponent<RectTransform>().anchoredPosition = new Vector3(i * SORTING_STEP, 0, 0);
                }
                if (departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"))
                {
                    // Emergency hospitalization closes the gap left by the surgery nurse by moving
                    // the specialist nurse into slot 1.
                    m_nurseCharacters[1].SetActive(false);
                    m_nurseCharacters[2].GetComponent<RectTransform>().anchoredPosition = new Vector3(SORTING_STEP, 0, 0);
                }
            }
        }
        else
        {
            // Departments flagged NoDiagnoses show no nurse filters.
            for (int i = 0; i < m_nurseCharacters.Count; ++i)
            {
                m_nurseCharacters[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Resets every technologist filter to active at x = 0, then picks a layout. The administrative
    /// department with the DLC_ADMIN_PATHOLOGY_ENABLED entry shows only button 6. DPT_RADIOLOGY and
    /// DPT_ICU hide everything, and radiology then shows buttons 5, 2 and 3 at 0, 30 and 60. Any
    /// other department shows buttons 0 and 1 at 0 and 30 in clinic shifts; outside clinic and
    /// emergency it shows the recommended specialists instead.
    /// </summary>
    public void SortTechnologistButtons(bool clinic)
    {
        GameDBDepartment departmentType = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType();
        // Only the presence of the entry is tested.
        bool panadelEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
        for (int i = 0; i < m_technologistCharacters.Count; ++i)
        {
            // The reset to x = 0 matters later: buttons that are shown but not moved, such as the
            // cardiologist or the radiologist, rely on it.
            m_technologistCharacters[i].SetActive(true);
            m_technologistCharacters[i].GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0);
        }
        if (panadelEnabled && departmentType == Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"))
        {
            for (int i = 0; i < m_technologistCharacters.Count; ++i)
            {
                m_technologistCharacters[i].SetActive(false);
            }
            // Only the pharmacology filter remains in the administrative department.
            m_technologistCharacters[6].SetActive(true);
        }
        else if (departmentType != Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY") && departmentType != Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
        {
            for (int i = 0; i < 2; ++i)
            {
                // Buttons 0 and 1 are visible exactly when the shift is a clinic shift.
                m_technologistCharacters[i].SetActive(clinic);
                m_technologistCharacters[i].GetComponent<RectTransform>().anchoredPosition = new Vector3(i * SORTING_STEP, 0, 0);
            }

            // Clinic shifts and DPT_EMERGENCY hide every filter from index 2 on, leaving at most
            // the two general ones.
            if (clinic || departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"))
            {
                for (int i = 2; i < m_technologistCharacters.Count; ++i)
                {
                    m_technologistCharacters[i].SetActive(false);
                }
            }

            else
            {
                // Hospitalization outside emergency starts from nothing visible and adds only the
                // recommended specialists.
                for (int i = 0; i < m_technologistCharacters.Count; ++i)
                {
                    m_technologistCharacters[i].SetActive(false);
                }

                int position = 0;
                // Reads the workspace's room, so a workspace must be set whenever this branch
                // runs.
                Room workspaceRoom = MapScriptInterface.Instance.GetRoomAt(HiringManager.Instance.m_workspace.GetEntity().GetDefaultUseTile(), HiringManager.Instance.m_workspace.GetEntity().GetFloorIndex());
                bool isCardio = workspaceRoom.m_roomPersistentData.m_roomType.Entry.HasTag("cardio_unit");
                bool isUSG = workspaceRoom.m_roomPersistentData.m_roomType.Entry.HasTag("sonography_unit");
                bool isPsych = workspaceRoom.m_roomPersistentData.m_roomType.Entry.HasTag("neurology_unit");

                // Recommended specialists take consecutive slots in the order cardiologist, USG
                // technologist, neurologist. The cardiologist is not moved and keeps x = 0 from
                // the reset. With only USG and neurologist recommended they sit at 0 and 30; with
                // all three, at 0, 30 and 60.
                if (departmentType.RecommendedCardiologist)
                {
                    m_technologistCharacters[3].SetActive(true);
                    position++;
                }
                if (departmentType.RecommendedUSGTechnlogist)
                {
                    m_technologistCharacters[2].SetActive(true);
                    m_technologistCharacters[2].GetComponent<RectTransform>().anchoredPosition = new Vector3(position * SORTING_STEP, 0, 0);
                    position++;
                }
                if (departmentType.RecommendedNeurologist)
                {
                    m_technologistCharacters[4].SetActive(true);
                    m_technologistCharacters[4].GetComponent<RectTransform>().anchoredPosition = new Vector3(position * SORTING_STEP, 0, 0);
                    position++;
                }
            }
        }
        else
        {
            for (int i = 0; i < m_technologistCharacters.Count; ++i)
            {
                m_technologistCharacters[i].SetActive(false);
            }

            // DPT_ICU leaves every technologist filter hidden. Radiology shows the radiologist at
            // x = 0 from the reset, and buttons 2 and 3 at 15 * 2 = 30 and 30 * 2 = 60.
            if (departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"))
            {
                m_technologistCharacters[5].SetActive(true);
                m_technologistCharacters[2].SetActive(true);
                m_technologistCharacters[2].GetComponent<RectTransform>().anchoredPosition = new Vector3(15 * 2, 0, 0);
                m_technologistCharacters[3].SetActive(true);
                m_technologistCharacters[3].GetComponent<RectTransform>().anchoredPosition = new Vector3(30 * 2, 0, 0);
            }
        }
    }

    /// <summary>
    /// Resets every administration filter to active at x = 0. In the administrative department with
    /// the DLC entry, the whole segment moves to x = 449 and buttons 0, 1 and 2 appear only in
    /// clinic shifts, at 0, 30 and 60. Anywhere else the segment sits at x = 504 and only button 0
    /// is shown.
    /// </summary>
    public void SortAdministrationButtons(bool clinic)
    {
        GameDBDepartment departmentType = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType();
        bool panadelEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
        for (int i = 0; i < m_administrationCharacters.Count; ++i)
        {
            m_administrationCharacters[i].SetActive(true);
            m_administrationCharacters[i].GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0);
        }
        if (panadelEnabled && departmentType == Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"))
        {
            // Only x changes; the segment keeps its current y in both branches.
            m_administrationSegment.GetComponent<RectTransform>().anchoredPosition = new Vector3(449, m_administrationSegment.GetComponent<RectTransform>().anchoredPosition.y);
            for(int i = 0; i < m_administrationCharacters.Count; ++i)
            {
                m_administrationCharacters[i].SetActive(clinic);
                m_administrationCharacters[i].GetComponent<RectTransform>().anchoredPosition = new Vector3(i * SORTING_STEP, 0, 0);
            }
        }
        else
        {
            m_administrationSegment.GetComponent<RectTransform>().anchoredPosition = new Vector3(504, m_administrationSegment.GetComponent<RectTransform>().anchoredPosition.y);
            for (int i = 0; i < m_administrationCharacters.Count; ++i)
            {
                m_administrationCharacters[i].SetActive(false);
            }
            // Outside the administrative case only the janitor filter stays visible.
            m_administrationCharacters[0].SetActive(true);
        }
    }
    /// <summary>
    /// Filter buttons per category. Each is paired by index with a background object in the
    /// matching BackGround list, which the Setup*Numbers methods show and tint.
    /// </summary>
    public List<GameObject> m_doctorCharacters;
    public List<GameObject> m_doctorCharactersBackGround;

    public List<GameObject> m_nurseCharacters;
    public List<GameObject> m_nurseCharactersBackGround;

    public List<GameObject> m_technologistCharacters;
    public List<GameObject> m_technologistCharactersBackGround;

    public List<GameObject> m_administrationCharacters;
    public List<GameObject> m_administrationCharactersBackGround;

    /// <summary>
    /// Parent of the administration filters, shifted sideways by SortAdministrationButtons.
    /// </summary>
    public GameObject m_administrationSegment;


    /// <summary>
    /// Makes the doctor filters the clickable group: SetBackGrounds greys out and unbinds the other
    /// three categories, then each doctor button is bound to select its type. Every handler
    /// captures workspace and acts only while HiringManager.Instance.m_workspace equals it by ==,
    /// so handlers bound for an earlier workspace do nothing.
    /// </summary>
    public void SetupDoctorFiltersDelegates(EntityIDPointer<TileObject> workspace)
    {
        // Runs before the bindings below. Its DisableDelegates step clears the other categories
        // and leaves the doctor handlers to be set here.
        SetBackGrounds(false, true, true, true);

        m_doctorCharacters[0].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            if (HiringManager.Instance.m_workspace == workspace)
            {
                // m_clinic is read at click time, not when the handler is bound, so it follows the
                // latest SortHiringSpecializationsButtons call.
                if (m_clinic)
                {
                    SetCharacterType(SolrelixTypes.CharacterDoctorWithInterns,
                        m_doctorCharacters[0].GetComponentInChildren<IconButtonController>().m_iconIndex,
                        StringTable.GetInstance().GetLocalizedText("DOCTOR"));
                }
                else
                {
                    SetCharacterType(SolrelixTypes.CharacterDoctor,
                        m_doctorCharacters[0].GetComponentInChildren<IconButtonController>().m_iconIndex,
                        StringTable.GetInstance().GetLocalizedText("DOCTOR"));
                }
            } 
        });
        m_doctorCharacters[2].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            if (HiringManager.Instance.m_workspace == workspace)
            {
                SetCharacterType(SolrelixTypes.CharacterSurgeon,
                    m_doctorCharacters[2].GetComponentInChildren<IconButtonController>().m_iconIndex,
                    StringTable.GetInstance().GetLocalizedText("SURGEON"));
            }
        });
        m_doctorCharacters[3].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            if (HiringManager.Instance.m_workspace == workspace)
            {
                SetCharacterType(SolrelixTypes.CharacterAnesteziologist,
                    m_doctorCharacters[3].GetComponentInChildren<IconButtonController>().m_iconIndex,
                    StringTable.GetInstance().GetLocalizedText("ANESTHESIOLOGIST"));
            }
        });

        // Advanced diagnoses sits at index 1, and its header name comes from the skill database
        // entry rather than a fixed text key.
        m_doctorCharacters[1].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            if (HiringManager.Instance.m_workspace == workspace)
            {
                SetCharacterType(SolrelixTypes.CharacterAdvancedDiagnoses,
                    m_doctorCharacters[1].GetComponentInChildren<IconButtonController>().m_iconIndex,
                    StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBSkill>("SKILL_DOC_SPEC_ADVANCED_DIAGNOSIS")));
            }
        });
    }

    /// <summary>
    /// Nurse variant. With forceReception, nurse buttons 0 to 2 are greyed out and only the
    /// receptionist is bound here; without it, all four are bound.
    /// </summary>
    public void SetupNursesFiltersDelegates(EntityIDPointer<TileObject> workspace, bool forceReception)
    {
        SetBackGrounds(true, false, true, true,forceReception);
        if (!forceReception)
        {
            m_nurseCharacters[0].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
            {
                if (HiringManager.Instance.m_workspace == workspace)
                {
                    SetCharacterType(SolrelixTypes.CharacterNurse,
                        m_nurseCharacters[0].GetComponentInChildren<IconButtonController>().m_iconIndex,
                        StringTable.GetInstance().GetLocalizedText("NURSE"));
                }
            });
            m_nurseCharacters[1].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
            {
                if (HiringManager.Instance.m_workspace == workspace)
                {
                    SetCharacterType(SolrelixTypes.CharacterSurgeryNurse,
                        m_nurseCharacters[1].GetComponentInChildren<IconButtonController>().m_iconIndex,
                        StringTable.GetInstance().GetLocalizedText("SURGERY_NURSE"));
                }
            });
            m_nurseCharacters[2].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
            {
                if (HiringManager.Instance.m_workspace == workspace)
                {
                    SetCharacterType(SolrelixTypes.CharacterSpecialistNurse,
                        m_nurseCharacters[2].GetComponentInChildren<IconButtonController>().m_iconIndex,
                        StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_CLINICAL_SPECIALIST")));
                }
            });
        }
        // The receptionist is bound in every nurse setup, forced or not.
        m_nurseCharacters[3].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            if (HiringManager.Instance.m_workspace == workspace)
            {
                SetCharacterType(SolrelixTypes.CharacterReceptionist,
                    m_nurseCharacters[3].GetComponentInChildren<IconButtonController>().m_iconIndex,
                    StringTable.GetInstance().GetLocalizedText("RECEPTIONIST"));
            }
        });
    }

    /// <summary>
    /// Technologist variant. The neuro, cardio and sono flags pick a specialist unit: when any of
    /// them is set, the general technologist and biochemist are greyed out and are not bound here.
    /// Each forced specialist is bound, pharmacy is handled on its own flag, and the radiologist at
    /// index 5 is bound in every case.
    /// </summary>
    public void SetupTechnologistFiltersDelegates(EntityIDPointer<TileObject> workspace, bool forceNeuroUnit, bool forceCardioUnit, bool forceSonoUnit, bool forcePharmacy)
    {
        // Passes all four unit flags so the look of each specialist button matches the forced
        // unit.
        SetBackGrounds(true, true, false, true, false, forceNeuroUnit, forceCardioUnit, forceSonoUnit, forcePharmacy);
        if (!forceNeuroUnit && !forceCardioUnit && !forceSonoUnit)
        {
            m_technologistCharacters[0].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
            {
                if (HiringManager.Instance.m_workspace == workspace)
                {
                    SetCharacterType(SolrelixTypes.CharacterTechnologist,
                        m_technologistCharacters[0].GetComponentInChildren<IconButtonController>().m_iconIndex,
                        StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST"));
                }
            });
            m_technologistCharacters[1].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
            {
                if (HiringManager.Instance.m_workspace == workspace)
                {
                    SetCharacterType(SolrelixTypes.CharacterAdvancedBiochemist,
                        m_technologistCharacters[1].GetComponentInChildren<IconButtonController>().m_iconIndex,
                        StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY")));
                }
            });
        }
        if(forceSonoUnit)
        {
            m_technologistCharacters[2].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
            {
                if (HiringManager.Instance.m_workspace == workspace)
                {
                    SetCharacterType(SolrelixTypes.CharacterUSGTechnologist,
                        m_technologistCharacters[2].GetComponentInChildren<IconButtonController>().m_iconIndex,
                        StringTable.GetInstance().GetLocalizedText("LAB_TECH_USG"));
                }
            });
        }
        if(forceNeuroUnit)
        {
            m_technologistCharacters[4].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
            {
                if (HiringManager.Instance.m_workspace == workspace)
                {
                    SetCharacterType(SolrelixTypes.CharacterNeurolog,
                        m_technologistCharacters[4].GetComponentInChildren<IconButtonController>().m_iconIndex,
                        StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST_NEURO"));
                }
            });

        }
        if (forceCardioUnit)
        {
            m_technologistCharacters[3].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
            {
                if (HiringManager.Instance.m_workspace == workspace)
                {
                        SetCharacterType(SolrelixTypes.CharacterCardiolog,
                            m_technologistCharacters[3].GetComponentInChildren<IconButtonController>().m_iconIndex,
                            StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST_CARDIO"));
                }
            });
        }
        // Pharmacology is bound at index 6, independently of the neuro, cardio and sono flags.
        if (forcePharmacy)
        {
            m_technologistCharacters[6].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
            {
                if (HiringManager.Instance.m_workspace == workspace)
                {
                    SetCharacterType(SolrelixTypes.CharacterPharmacologist,
                        m_technologistCharacters[6].GetComponentInChildren<IconButtonController>().m_iconIndex,
                        StringTable.GetInstance().GetLocalizedText("DLC_PHARMACOLOGIST"));
                }
            });
        }

        // Bound in every technologist setup; SetBackGrounds decides whether it is shown as
        // inactive.
        m_technologistCharacters[5].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            if (HiringManager.Instance.m_workspace == workspace)
            {
                SetCharacterType(SolrelixTypes.CharacterRadiolog,
                    m_technologistCharacters[5].GetComponentInChildren<IconButtonController>().m_iconIndex,
                    StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST_RADIOLOGIST"));
            }
        });
    }

    /// <summary>
    /// Administration variant. The janitor is bound when neither gift shop nor admin is forced;
    /// otherwise each forced specialist is bound, and DisableDelegates has cleared the other
    /// administration buttons.
    /// </summary>
    public void SetupAdministrationFiltersDelegates(EntityIDPointer<TileObject> workspace, bool forceGiftShop, bool forceAdmin)
    {
        SetBackGrounds(true, true, true, false, false, false, false, false, false, forceGiftShop, forceAdmin); 
        if (!forceGiftShop && !forceAdmin)
        {
            m_administrationCharacters[0].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
            {
                if (HiringManager.Instance.m_workspace == workspace)
                {
                    SetCharacterType(SolrelixTypes.CharacterJanitor,
                        m_administrationCharacters[0].GetComponentInChildren<IconButtonController>().m_iconIndex,
                        StringTable.GetInstance().GetLocalizedText("JANITOR"));
                }
            });
        }

        if (forceGiftShop)
        {
            m_administrationCharacters[1].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
            {
                if (HiringManager.Instance.m_workspace == workspace)
                {
                    SetCharacterType(SolrelixTypes.CharacterVendorJanitor,
                        m_administrationCharacters[1].GetComponentInChildren<IconButtonController>().m_iconIndex,
                        StringTable.GetInstance().GetLocalizedText("DLC_GIFT_SHOP_VENDOR"));
                }
            });
        }

        if (forceAdmin)
        {
          m_administrationCharacters[2].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
           {
               if (HiringManager.Instance.m_workspace == workspace)
               {
                   SetCharacterType(SolrelixTypes.CharacterManagerJanitor,
                       m_administrationCharacters[2].GetComponentInChildren<IconButtonController>().m_iconIndex,
                       StringTable.GetInstance().GetLocalizedText("DLC_JANITOR_MANAGER"));
               }
           });
        }
    }

    /// <summary>
    /// Sets the inactive look of every filter button, then clears handlers through
    /// DisableDelegates. A category flag greys out its whole group. Within a group, specialist
    /// buttons stay active only when their own force flag is set, and the general buttons are
    /// greyed out once any specialist is forced. For a technologist setup with forceNeuroUnit,
    /// buttons 0, 1 and 5 go inactive because a unit is forced, buttons 2, 3 and 6 because their
    /// own flags are false, and only button 4 stays active.
    /// </summary>
    public void SetBackGrounds(bool doctorInActive, bool nurseInActive, bool technologistInActive, bool administratorInActive, bool forceReception = false, bool forceNeuroUnit = false, bool forceCardioUnit = false, bool forceSonoUnit = false, bool forcePharmacy = false, bool forceGiftShop = false, bool forceAdim = false)
    {
        // Doctor delegation
        m_doctorCharacters[0].GetComponentInChildren<IconButtonController>().SetInactive(doctorInActive);
        m_doctorCharacters[2].GetComponentInChildren<IconButtonController>().SetInactive(doctorInActive);
        m_doctorCharacters[3].GetComponentInChildren<IconButtonController>().SetInactive(doctorInActive);
        m_doctorCharacters[1].GetComponentInChildren<IconButtonController>().SetInactive(doctorInActive);

        // forceReception greys out the first three nurse buttons but not the receptionist.
        m_nurseCharacters[0].GetComponentInChildren<IconButtonController>().SetInactive(forceReception || nurseInActive);
        m_nurseCharacters[1].GetComponentInChildren<IconButtonController>().SetInactive(forceReception || nurseInActive);
        m_nurseCharacters[2].GetComponentInChildren<IconButtonController>().SetInactive(forceReception || nurseInActive);
        m_nurseCharacters[3].GetComponentInChildren<IconButtonController>().SetInactive(nurseInActive);

        // True once any of the three technologist units is forced; pharmacy does not count toward
        // it.
        bool technologistBackground = forceSonoUnit || forceCardioUnit || forceNeuroUnit;
        m_technologistCharacters[0].GetComponentInChildren<IconButtonController>().SetInactive(technologistBackground || technologistInActive);
        m_technologistCharacters[1].GetComponentInChildren<IconButtonController>().SetInactive(technologistBackground || technologistInActive);

        // Specialist buttons are the inverse of the general ones: active only when their own unit
        // is forced and the category itself is active.
        m_technologistCharacters[2].GetComponentInChildren<IconButtonController>().SetInactive(!forceSonoUnit || technologistInActive);
        m_technologistCharacters[3].GetComponentInChildren<IconButtonController>().SetInactive(!forceCardioUnit || technologistInActive);
        m_technologistCharacters[4].GetComponentInChildren<IconButtonController>().SetInactive(!forceNeuroUnit || technologistInActive);
        m_technologistCharacters[5].GetComponentInChildren<IconButtonController>().SetInactive(technologistBackground || technologistInActive);

        m_technologistCharacters[6].GetComponentInChildren<IconButtonController>().SetInactive(!forcePharmacy || technologistInActive);

        // True once either administration specialist is forced.
        bool administrationBackground = forceGiftShop || forceAdim;

        m_administrationCharacters[0].GetComponentInChildren<IconButtonController>().SetInactive(administrationBackground || administratorInActive);
        m_administrationCharacters[1].GetComponentInChildren<IconButtonController>().SetInactive(!forceGiftShop || administratorInActive);
        m_administrationCharacters[2].GetComponentInChildren<IconButtonController>().SetInactive(!forceAdim || administratorInActive);


        // forceReception and forcePharmacy are not passed on, so they change only the look, not
        // the bindings.
        DisableDelegates(doctorInActive, nurseInActive, technologistInActive, administratorInActive, forceNeuroUnit, forceCardioUnit, forceSonoUnit, forceGiftShop, forceAdim);
    }

    /// <summary>
    /// Passes null to SetOnClickedDelegate for every button of each inactive category. Within
    /// administration and technologists, it then does the same for the buttons other than the
    /// forced specialist. The forced checks are else-if chains, so per group only the first set
    /// flag applies, in the order gift shop then admin, and neuro, cardio, sono.
    /// </summary>
    public void DisableDelegates(bool doctorInActive, bool nurseInActive, bool technologistInActive, bool administratorInActive, bool forceNeuroUnit = false, bool forceCardioUnit = false, bool forceSonoUnit = false, bool forceGiftShop = false, bool forceAdmin = false)
    {
        if (doctorInActive)
        {
            foreach (GameObject b in m_doctorCharacters)
            {
                b.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(null);
            }
        }
        if (nurseInActive)
        {
            foreach (GameObject b in m_nurseCharacters)
            {
                b.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(null);
            }
        }
        if (technologistInActive)
        {
            foreach (GameObject b in m_technologistCharacters)
            {
                b.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(null);
            }
        }

        if (administratorInActive)
        {
            foreach (GameObject b in m_administrationCharacters)
            {
                b.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(null);
            }
        }

        // Gift shop forced: the janitor and manager lose their handlers, leaving the vendor.
        if (forceGiftShop)
        {
            m_administrationCharacters[0].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(null);
            m_administrationCharacters[2].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(null);
        }
        else if (forceAdmin)
        {
            m_administrationCharacters[0].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(null);
            m_administrationCharacters[1].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(null);
        }
        // Each forced unit clears the radiologist and the two other specialist units, leaving its
        // own button and the general ones untouched.
        if (forceNeuroUnit)
        {
            m_technologistCharacters[5].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(null);
            m_technologistCharacters[2].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(null);
            m_technologistCharacters[3].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(null);
        }
        else if (forceCardioUnit)
        {
            m_technologistCharacters[5].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(null);
            m_technologistCharacters[2].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(null);
            m_technologistCharacters[4].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(null);
        }
        else if (forceSonoUnit)
        {
            m_technologistCharacters[5].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(null);
            m_technologistCharacters[4].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(null);
            m_technologistCharacters[3].GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(null);
        }
    }

    /// <summary>
    /// Writes counts and tints for the doctor filters. A background is shown with HIRING_MISSING
    /// when a required role is short and with HIRING_OPTIONAL when an optional role has nobody
    /// hired. Text turns SYMPTOM_COLOR_HAZARD_LOW when a role is missing and
    /// EXAMINATION_COLOR_SUCCESSFUL otherwise. Required roles show hired/needed; optional roles
    /// show only the hired count.
    /// </summary>
    public void SetupDoctorNumbers(bool clinic, bool dayShift, int doctorHired, int doctorNeeded, int surgeonsHired, int surgeonsNeeded, int anestezilogistHired, int anestezilogistNeeded, int advancedDiagnosesHired)
    {
        GameDBDepartment departmentType = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType();
        // In an emergency clinic shift, button 0 gets fixed icon indices in place of the
        // department icons.
        if (departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY") && clinic)
        {
            m_doctorCharacters[0].GetComponentInChildren<IconButtonController>().SetIcon(2305);
            m_doctorCharacters[0].GetComponentInChildren<IconButtonController>().SetInactiveIcon(2306);
        }

        // doctors
        if (clinic)
        {
            // hide missing if no skilled doctor is needed
            if (doctorHired == 0)
            {
                // In clinic shifts the count is shown alone. Nobody hired is marked missing on the
                // day shift and optional at night.
                m_doctorCharactersBackGround[0].SetActive(true);
                if (dayShift)
                {
                    m_doctorCharactersBackGround[0].GetComponent<Image>().color = UISettings.Instance.HIRING_MISSING;
                    m_doctorCharacters[0].GetComponentInChildren<Text>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
                }
                else
                {
                    m_doctorCharactersBackGround[0].GetComponent<Image>().color = UISettings.Instance.HIRING_OPTIONAL;
                    m_doctorCharacters[0].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
                }
            }
            else
            {
                // At least one doctor hired clears the background in clinic shifts, on either
                // shift.
                m_doctorCharactersBackGround[0].SetActive(false);
                m_doctorCharacters[0].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
            }
            m_doctorCharacters[0].GetComponentInChildren<Text>().text = doctorHired.ToString();
        }
        else
        {
            // display missing...
            if (doctorHired < doctorNeeded)
            {
                // Outside clinic, fewer hired than needed counts as missing: 1 hired of 2 needed
                // shows 1/2 with the missing tint, while 2 of 2 shows 2/2 with no background.
                m_doctorCharactersBackGround[0].SetActive(true);
                m_doctorCharactersBackGround[0].GetComponent<Image>().color = UISettings.Instance.HIRING_MISSING;
                m_doctorCharacters[0].GetComponentInChildren<Text>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
            }
            else
            {
                m_doctorCharactersBackGround[0].SetActive(false);
                m_doctorCharacters[0].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
            }
            m_doctorCharacters[0].GetComponentInChildren<Text>().text = doctorHired + "/" + doctorNeeded;
        }

        // Surgeons are a required role on the day shift and an optional count at night.
        if (dayShift)
        {
            // display missing...
            if (surgeonsHired < surgeonsNeeded)
            {
                m_doctorCharactersBackGround[2].SetActive(true);
                m_doctorCharactersBackGround[2].GetComponent<Image>().color = UISettings.Instance.HIRING_MISSING;
                m_doctorCharacters[2].GetComponentInChildren<Text>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
            }
            else
            {
                m_doctorCharactersBackGround[2].SetActive(false);
                m_doctorCharacters[2].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
            }
            m_doctorCharacters[2].GetComponentInChildren<Text>().text = surgeonsHired + "/" + surgeonsNeeded;
        }
        else
        {
            // At night the background is cleared first and then shown again only when no surgeon
            // is hired.
            m_doctorCharactersBackGround[2].SetActive(false);
            if (surgeonsHired == 0)
            {
                m_doctorCharactersBackGround[2].SetActive(true);
                m_doctorCharactersBackGround[2].GetComponent<Image>().color = UISettings.Instance.HIRING_OPTIONAL;
            }
            m_doctorCharacters[2].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
            m_doctorCharacters[2].GetComponentInChildren<Text>().text = surgeonsHired.ToString();
        }

        // anestezilogist
        m_doctorCharactersBackGround[3].SetActive(false);
        // When the department validity reports m_anesthesiologistsDayICU above 0, the
        // anesthesiologist requirement is overridden to zero, turning this button into an optional
        // count.
        if (Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsDayICU > 0)
        {
            anestezilogistNeeded = 0;
        }
        if (anestezilogistNeeded == 0)
        {
            if (anestezilogistHired == 0)
            {
                m_doctorCharactersBackGround[3].SetActive(true);
                m_doctorCharactersBackGround[3].GetComponent<Image>().color = UISettings.Instance.HIRING_OPTIONAL;
            }
            m_doctorCharacters[3].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
        }
        else
        {
            // display missing...
            if (anestezilogistHired < anestezilogistNeeded)
            {
                m_doctorCharactersBackGround[3].SetActive(true);
                m_doctorCharactersBackGround[3].GetComponent<Image>().color = UISettings.Instance.HIRING_MISSING;
                m_doctorCharacters[3].GetComponentInChildren<Text>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
            }
            else
            {
                m_doctorCharactersBackGround[3].SetActive(false);
                m_doctorCharacters[3].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
            }
        }
        // The text format follows the possibly overridden requirement: 2 hired shows 2 when the
        // need is 0, and 2/3 when the need is 3.
        if (anestezilogistNeeded == 0)
        {
            m_doctorCharacters[3].GetComponentInChildren<Text>().text = anestezilogistHired.ToString();
        }
        else
        {
            m_doctorCharacters[3].GetComponentInChildren<Text>().text = anestezilogistHired + "/" + anestezilogistNeeded;
        }

        // Advanced diagnoses is handled as optional: a background appears only when nobody is
        // hired.
        m_doctorCharactersBackGround[1].SetActive(false);
        if (advancedDiagnosesHired == 0)
        {
            m_doctorCharactersBackGround[1].SetActive(true);
            m_doctorCharactersBackGround[1].GetComponent<Image>().color = UISettings.Instance.HIRING_OPTIONAL;
        }
        m_doctorCharacters[1].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
        m_doctorCharacters[1].GetComponentInChildren<Text>().text = advancedDiagnosesHired.ToString();
    }

    /// <summary>
    /// Nurse counts. General nurses are required and show hired/needed. Receptionists and
    /// specialist nurses are optional counts. Surgery nurses are required or optional depending on
    /// whether surgeryNurseNeeded is zero.
    /// </summary>
    public void SetupNurseNumbers(bool clinic, bool dayShift, int nurseHired, int nurseNeeded, int receptionistHired, int surgeryNurseHired, int surgeryNurseNeeded, int speccialistNurseHired)
    {
        // For 2 nurses hired and 3 needed, the label reads 2/3 with the missing tint.
        if (nurseHired < nurseNeeded)
        {
            m_nurseCharactersBackGround[0].SetActive(true);
            m_nurseCharactersBackGround[0].GetComponent<Image>().color = UISettings.Instance.HIRING_MISSING;
            m_nurseCharacters[0].GetComponentInChildren<Text>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
        }
        else
        {
            m_nurseCharactersBackGround[0].SetActive(false);
            m_nurseCharacters[0].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
        }
        m_nurseCharacters[0].GetComponentInChildren<Text>().text = nurseHired + "/" + nurseNeeded;

        // The receptionist's background is cleared first and shown again only when none is hired.
        m_nurseCharactersBackGround[3].SetActive(false);
        if (receptionistHired == 0)
        {
            m_nurseCharactersBackGround[3].SetActive(true);
            m_nurseCharactersBackGround[3].GetComponent<Image>().color = UISettings.Instance.HIRING_OPTIONAL;
        }
        m_nurseCharacters[3].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
        m_nurseCharacters[3].GetComponentInChildren<Text>().text = receptionistHired.ToString();

        // With no surgery nurses needed, the button shows only the count and is marked optional
        // when that count is 0.
        if (surgeryNurseNeeded == 0)
        {
            if (surgeryNurseHired == 0)
            {
                m_nurseCharactersBackGround[1].SetActive(true);
                m_nurseCharactersBackGround[1].GetComponent<Image>().color = UISettings.Instance.HIRING_OPTIONAL;
            }
            m_nurseCharacters[1].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
        }
        else
        {
            // display missing...
            if (surgeryNurseHired < surgeryNurseNeeded)
            {
                m_nurseCharactersBackGround[1].SetActive(true);
                m_nurseCharactersBackGround[1].GetComponent<Image>().color = UISettings.Instance.HIRING_MISSING;
                m_nurseCharacters[1].GetComponentInChildren<Text>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
            }
            else
            {
                m_nurseCharactersBackGround[1].SetActive(false);
                m_nurseCharacters[1].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
            }
        }

        if (surgeryNurseNeeded == 0)
        {
            m_nurseCharacters[1].GetComponentInChildren<Text>().text = surgeryNurseHired.ToString();
        }
        else
        {
            m_nurseCharacters[1].GetComponentInChildren<Text>().text = surgeryNurseHired + "/" + surgeryNurseNeeded;
        }

        // Specialist nurses are an optional count, like the receptionist.
        m_nurseCharactersBackGround[2].SetActive(false);
        if (speccialistNurseHired == 0)
        {
            m_nurseCharactersBackGround[2].SetActive(true);
            m_nurseCharactersBackGround[2].GetComponent<Image>().color = UISettings.Instance.HIRING_OPTIONAL;
        }
        m_nurseCharacters[2].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
        m_nurseCharacters[2].GetComponentInChildren<Text>().text = speccialistNurseHired.ToString();

    }

    /// <summary>
    /// Technologist counts, all shown as plain numbers. Button 0 and the radiologist are the two
    /// that can be marked missing. Every other button just gets an optional background when its
    /// count is zero.
    /// </summary>
    public void SetupTechnologistNumbers(bool clinic, bool dayShift, int technologistsHired, int usgTechblonogistsHired, int advancedBiochemistsHired, int neurologistsHired, int caridologsHired, int radiologistsHired)
    {
        GameDBDepartment departmentType = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType();
        m_technologistCharactersBackGround[0].SetActive(false);
        m_technologistCharacters[0].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
        // Cases with 0 hired: a department with diagnoses is optional; a NoDiagnoses department on
        // the night shift is optional; a NoDiagnoses department on the day shift reaches the
        // missing branch below.
        if (technologistsHired == 0 && (!departmentType.NoDiagnoses || !dayShift))
        {
            m_technologistCharactersBackGround[0].SetActive(true);
            m_technologistCharactersBackGround[0].GetComponent<Image>().color = UISettings.Instance.HIRING_OPTIONAL;
        }
        else
        {
            if (technologistsHired == 0 && departmentType.NoDiagnoses)
            {
                m_technologistCharactersBackGround[0].SetActive(true);
                m_technologistCharactersBackGround[0].GetComponent<Image>().color = UISettings.Instance.HIRING_MISSING;
                m_technologistCharacters[0].GetComponentInChildren<Text>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
            }
        }
        m_technologistCharacters[0].GetComponentInChildren<Text>().text = technologistsHired.ToString();

        m_technologistCharactersBackGround[1].SetActive(false);
        if (advancedBiochemistsHired == 0)
        {
            m_technologistCharactersBackGround[1].SetActive(true);
            m_technologistCharactersBackGround[1].GetComponent<Image>().color = UISettings.Instance.HIRING_OPTIONAL;
        }
        m_technologistCharacters[1].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
        m_technologistCharacters[1].GetComponentInChildren<Text>().text = advancedBiochemistsHired.ToString();

        m_technologistCharactersBackGround[5].SetActive(false);
        // With no radiologist hired, the button is missing on the day shift and optional at night.
        if (radiologistsHired == 0)
        {
            m_technologistCharactersBackGround[5].SetActive(true);
            if (dayShift)
            {
                m_technologistCharactersBackGround[5].GetComponent<Image>().color = UISettings.Instance.HIRING_MISSING;
                m_technologistCharacters[5].GetComponentInChildren<Text>().color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
            }
            else
            {
                m_technologistCharactersBackGround[5].GetComponent<Image>().color = UISettings.Instance.HIRING_OPTIONAL;
                m_technologistCharacters[5].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
            }
        }
        else
        {
            m_technologistCharactersBackGround[5].SetActive(false);
            m_technologistCharacters[5].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
        }
        m_technologistCharacters[5].GetComponentInChildren<Text>().text = radiologistsHired.ToString();

        m_technologistCharactersBackGround[2].SetActive(false);
        if (usgTechblonogistsHired == 0)
        {
            m_technologistCharactersBackGround[2].SetActive(true);
            m_technologistCharactersBackGround[2].GetComponent<Image>().color = UISettings.Instance.HIRING_OPTIONAL;
        }
        m_technologistCharacters[2].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
        m_technologistCharacters[2].GetComponentInChildren<Text>().text = usgTechblonogistsHired.ToString();

        m_technologistCharactersBackGround[3].SetActive(false);
        if (caridologsHired == 0)
        {
            m_technologistCharactersBackGround[3].SetActive(true);
            m_technologistCharactersBackGround[3].GetComponent<Image>().color = UISettings.Instance.HIRING_OPTIONAL;
        }
        m_technologistCharacters[3].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
        m_technologistCharacters[3].GetComponentInChildren<Text>().text = caridologsHired.ToString();

        m_technologistCharactersBackGround[4].SetActive(false);
        if (neurologistsHired == 0)
        {
            m_technologistCharactersBackGround[4].SetActive(true);
            m_technologistCharactersBackGround[4].GetComponent<Image>().color = UISettings.Instance.HIRING_OPTIONAL;
        }
        m_technologistCharacters[4].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
        m_technologistCharacters[4].GetComponentInChildren<Text>().text = neurologistsHired.ToString();

        // The pharmacology button takes its count and optional state from technologistsHired, the
        // same value as button 0.
        m_technologistCharactersBackGround[6].SetActive(false);
        if (technologistsHired == 0)
        {
            m_technologistCharactersBackGround[6].SetActive(true);
            m_technologistCharactersBackGround[6].GetComponent<Image>().color = UISettings.Instance.HIRING_OPTIONAL;
        }
        m_technologistCharacters[6].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
        m_technologistCharacters[6].GetComponentInChildren<Text>().text = technologistsHired.ToString();

    }

    /// <summary>
    /// Administration counts. The janitor filter is shown in clinic shifts or in departments
    /// flagged HospitalizationWithoutSurgeons, and hidden otherwise. Vendor and manager counts are
    /// filled only inside that case, and only in the administrative department with the
    /// DLC_ADMIN_PATHOLOGY_ENABLED entry.
    /// </summary>
    public void SetupAdministrationNumbers(bool clinic, bool dayShift, int janitorsHired, int janitorVendorHired, int janitorManagerHired )
    {
        // hide janitors in hospitalization shifts w/o surgeons
        if (clinic || Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().HospitalizationWithoutSurgeons)
        {
            m_administrationCharacters[0].SetActive(true);
            m_administrationCharactersBackGround[0].SetActive(false);
            if (janitorsHired == 0)
            {
                m_administrationCharactersBackGround[0].SetActive(true);
                m_administrationCharactersBackGround[0].GetComponent<Image>().color = UISettings.Instance.HIRING_OPTIONAL;
            }
            m_administrationCharacters[0].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
            m_administrationCharacters[0].GetComponentInChildren<Text>().text = janitorsHired.ToString();

            // Checked inside the janitor branch, so the vendor and manager counts also depend on
            // the clinic or HospitalizationWithoutSurgeons condition.
            bool testGiftShopDLC = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
            if (testGiftShopDLC && Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"))
            {
                // The vendor is re-shown here, and its background is cleared and then set again
                // only when no vendor is hired.
                m_administrationCharacters[1].SetActive(true);
                m_administrationCharactersBackGround[1].SetActive(false);
                if (janitorVendorHired == 0)
                {
                    m_administrationCharactersBackGround[1].SetActive(true);
                    m_administrationCharactersBackGround[1].GetComponent<Image>().color = UISettings.Instance.HIRING_OPTIONAL;
                }
                m_administrationCharacters[1].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
                m_administrationCharacters[1].GetComponentInChildren<Text>().text = janitorVendorHired.ToString();

                // The manager follows the same optional pattern as the vendor.
                m_administrationCharacters[2].SetActive(true);
                m_administrationCharactersBackGround[2].SetActive(false);
                if (janitorManagerHired == 0)
                {
                    m_administrationCharactersBackGround[2].SetActive(true);
                    m_administrationCharactersBackGround[2].GetComponent<Image>().color = UISettings.Instance.HIRING_OPTIONAL;
                }
                m_administrationCharacters[2].GetComponentInChildren<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
                m_administrationCharacters[2].GetComponentInChildren<Text>().text = janitorManagerHired.ToString();
            }

        }
        else
        {
            // Only button 0 is hidden here; buttons 1 and 2 keep whatever state
            // SortAdministrationButtons left them in.
            m_administrationCharacters[0].SetActive(false);
        }
    }

    // tooltips
    public void ShowHiringTooltips(Department department)
    {
        // doctor
        if (m_doctorCharacters[0].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            // Polled from the end of Update. Each button's HoverTooltipDelay decides when its
            // tooltip is due. General roles delegate to the logistics panel's controller with the
            // department, and m_clinic is passed so the doctor tooltip matches the shift.
            MapEditorUIController.Instance.m_logisticsPanel.GetComponent<DepartmentManagementLogisticsHybridController>().ShowDoctorTooltip(department, m_clinic);
        }
        if (m_doctorCharacters[2].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            MapEditorUIController.Instance.m_logisticsPanel.GetComponent<DepartmentManagementLogisticsHybridController>().ShowHospitalizationSurgeonTooltip(department);
        }
        if (m_doctorCharacters[3].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            MapEditorUIController.Instance.m_logisticsPanel.GetComponent<DepartmentManagementLogisticsHybridController>().ShowHospitalizationAnesthesiologistTooltip(department);
        }

        if (m_doctorCharacters[1].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            // Specialist skill buttons fill the TooltipPerks component from the skill database
            // entry: localized name, localized abbreviation and icon index.
            GameDBSkill skill = Database.Instance.GetEntry<GameDBSkill>("SKILL_DOC_SPEC_ADVANCED_DIAGNOSIS");
            TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(StringTable.GetInstance().GetLocalizedText(skill), StringTable.GetInstance().GetLocalizedText(skill.AbbreviationLocID), skill.IconIndex);
        }

        // nurse
        if (m_nurseCharacters[0].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            MapEditorUIController.Instance.m_logisticsPanel.GetComponent<DepartmentManagementLogisticsHybridController>().ShowHospitalizationNurseTooltip(department);
        }
        if (m_nurseCharacters[1].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            MapEditorUIController.Instance.m_logisticsPanel.GetComponent<DepartmentManagementLogisticsHybridController>().ShowHospitalizationSurgeryNurseTooltip(department);
        }

        if (m_nurseCharacters[2].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            GameDBSkill skill = Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_CLINICAL_SPECIALIST");
            TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(StringTable.GetInstance().GetLocalizedText(skill), StringTable.GetInstance().GetLocalizedText(skill.AbbreviationLocID), skill.IconIndex);
        }

        if (m_nurseCharacters[3].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            MapEditorUIController.Instance.m_logisticsPanel.GetComponent<DepartmentManagementLogisticsHybridController>().ShowReceptionistTooltip();
        }

        // technologist
        if (m_technologistCharacters[5].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip() || m_technologistCharacters[0].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            // The radiologist and the general technologist share this one tooltip.
            MapEditorUIController.Instance.m_logisticsPanel.GetComponent<DepartmentManagementLogisticsHybridController>().ShowClinicTechnologistTooltip(department);
        }
        if(m_technologistCharacters[3].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            MapEditorUIController.Instance.m_logisticsPanel.GetComponent<DepartmentManagementLogisticsHybridController>().ShowCardiologistTooltip();
        }
        if (m_technologistCharacters[2].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip() || m_technologistCharacters[4].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            // The USG technologist and the neurologist share the special technologist tooltip.
            MapEditorUIController.Instance.m_logisticsPanel.GetComponent<DepartmentManagementLogisticsHybridController>().ShowSpecialTechnologistTooltip(department);
        }

        if (m_technologistCharacters[1].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            GameDBSkill skill = Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY");
            TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(StringTable.GetInstance().GetLocalizedText(skill), StringTable.GetInstance().GetLocalizedText(skill.AbbreviationLocID), skill.IconIndex);
        }

        // janitor
        if (m_administrationCharacters[0].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            MapEditorUIController.Instance.m_logisticsPanel.GetComponent<DepartmentManagementLogisticsHybridController>().ShowJanitorsTooltip();
        }
        if (m_technologistCharacters[6].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            // The pharmacology filter, technologist index 6, shows the pharmacology skill's perk
            // tooltip.
            GameDBSkill skill = Database.Instance.GetEntry<GameDBSkill>("DLC_SKILL_LAB_SPECIALIST_SPEC_PHARMACOLOGY");
            TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(StringTable.GetInstance().GetLocalizedText(skill), StringTable.GetInstance().GetLocalizedText(skill.AbbreviationLocID), skill.IconIndex);
        }
        if (m_administrationCharacters[1].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            // The vendor and manager filters show their janitor specialisation skills, in the same
            // way as the other skill buttons.
            GameDBSkill skill = Database.Instance.GetEntry<GameDBSkill>("DLC_SKILL_JANITOR_SPEC_VENDOR");
            TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(StringTable.GetInstance().GetLocalizedText(skill), StringTable.GetInstance().GetLocalizedText(skill.AbbreviationLocID), skill.IconIndex);
        }
        if (m_administrationCharacters[2].GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            GameDBSkill skill = Database.Instance.GetEntry<GameDBSkill>("DLC_SKILL_JANITOR_SPEC_MANAGER");
            TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(StringTable.GetInstance().GetLocalizedText(skill), StringTable.GetInstance().GetLocalizedText(skill.AbbreviationLocID), skill.IconIndex);
        }
        
    }
}
