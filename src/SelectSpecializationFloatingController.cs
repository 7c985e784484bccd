/*
 * Floating panel that lets the player pick a specialization skill for one character and applies
 * the choice to that character's skill set. Each time it is enabled it builds one button per
 * candidate skill, with the candidate list chosen by m_specializationLevel, and it adds itself to
 * the editor's list of input-blocking panels until it is disabled. Update enlarges the icon of the
 * hovered button, shows that skill's tooltip, and hides the panel on a left click outside its
 * rectangle. Clicking a button calls OnSpecializationSelected, which swaps the skill in the right
 * slot, refreshes roles and validates the department, then plays a beep and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SelectSpecializationFloatingController : MonoBehaviour
{
    /// <summary>
    /// Decides both which skills are offered and which specialization slot a click replaces; it
    /// must be set before the panel is enabled, because OnEnable builds the buttons right away.
    /// </summary>
    public DisplayedSpecializationLevel m_specializationLevel;
    /// <summary>
    /// Resolved in CreateButtons and again on every click, so it must point at an entity with
    /// Behavior and EmployeeComponent components.
    /// </summary>
    public GLib.EntityIDPointer<GLib.Entity> m_character;

    /// <summary>
    /// Kept in step with m_specializationPointers: CreateSpecializationSelectionButton appends to
    /// both, so index i of one belongs with index i of the other, and Update depends on this
    /// pairing.
    /// </summary>
    private List<GameObject> m_selectSpecializationButtons = new List<GameObject>();
    private List<GameDBPointer<GameDBSkill>> m_specializationPointers = new List<GameDBPointer<GameDBSkill>>();

    /// <summary>
    /// Button i sits at x = OFFSET_LEFT + SPACING * i and y = -OFFSET_TOP, and the panel is 22 +
    /// count * SPACING wide; with three buttons they sit at 16, 104 and 192, and the panel is 286
    /// wide and HEIGHT tall.
    /// </summary>
    public const int OFFSET_LEFT = 16;
    public const int OFFSET_TOP = 38;
    public const int HEIGHT = 120;
    public const int SPACING = 88;

    public void OnEnable()
    {
        // The buttons are rebuilt on every enable, so a level or character changed while the panel
        // was hidden is picked up the next time it opens.
        CreateButtons();

        // This Add is paired with the Remove in OnDisable; hiding the panel by any route,
        // including the outside-click in Update, clears the block.
        MapEditorUIController.Instance.m_panelsBlockingInput.Add(gameObject);
    }

    public void OnDisable()
    {
        MapEditorUIController.Instance.m_panelsBlockingInput.Remove(gameObject);
    }

    public void Update()
    {
        if (m_selectSpecializationButtons.Count > 0)
        {
            int i = 0;
            foreach (GameObject button in m_selectSpecializationButtons)
            {
                // Image index 1 is the skill icon that CreateSpecializationSelectionButton sets;
                // index 0 is the background it makes transparent, so scaling [1] grows only the
                // icon, to 1.1 on hover.
                if (button.GetComponent<HoverTooltipDelay>().IsMouseOver())
                {
                    button.GetComponentsInChildren<Image>()[1].gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1);
                }
                else
                {
                    button.GetComponentsInChildren<Image>()[1].gameObject.transform.localScale = Vector3.one;
                }
                // i counts buttons in list order, so m_specializationPointers[i] is the skill
                // behind the button being checked.
                if (button.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
                {
                    // The tooltip uses the custom icon asset when there is one, and otherwise the
                    // skill's plain IconIndex, without the +1 that the button itself uses.
                    if (m_specializationPointers[i].Entry.CustomIconAssetRef != null)
                    {
                        TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(
                            StringTable.GetInstance().GetLocalizedText(m_specializationPointers[i].Entry),
                            StringTable.GetInstance().GetLocalizedText(m_specializationPointers[i].Entry.AbbreviationLocID) + "\n\n" + StringTable.GetInstance().GetLocalizedText("SELECT_SPECIALIZATION_WARNING"),
                            m_specializationPointers[i].Entry.CustomIconAssetRef.XmlID,
                            TextAnchor.UpperLeft
                        );
                    }
                    else
                    {
                        TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(
                            StringTable.GetInstance().GetLocalizedText(m_specializationPointers[i].Entry),
                            StringTable.GetInstance().GetLocalizedText(m_specializationPointers[i].Entry.AbbreviationLocID) + "\n\n" + StringTable.GetInstance().GetLocalizedText("SELECT_SPECIALIZATION_WARNING"),
                            m_specializationPointers[i].Entry.IconIndex,
                            TextAnchor.UpperLeft
                        );
                    }
                }
                i++;
            }
        }

        Vector2 mousePosition = Input.mousePosition;
        // A left click inside the panel, including one on a button, leaves it open here; a click
        // outside hides it, which also runs OnDisable and removes the input block.
        if (Input.GetMouseButtonDown(0) && !RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), mousePosition))
        {
            gameObject.SetActive(false);
        }
    }

    public void CreateButtons()
    {
        // The department is read before the switch; when it is null, the DOCTOR_SECOND, NURSE,
        // LAB_SPECIALIST and JANITOR levels end with no buttons and a panel 22 wide, while
        // DOCTOR_FIRST does not need it.
        Solrelix.Department department = m_character.GetEntity().GetComponent<Solrelix.Behavior>().GetDepartment();

        foreach (GameObject button in m_selectSpecializationButtons)
        {
            // DestroyImmediate removes the old buttons at once, so they are gone before the new
            // ones are added in the same call.
            DestroyImmediate(button);
        }

        // Both lists are cleared together, so the next button created lands at index 0 in each and
        // the pairing stays intact.
        m_selectSpecializationButtons.Clear();
        m_specializationPointers.Clear();

        int buttonsCount = 0;

        switch(m_specializationLevel) {
            case DisplayedSpecializationLevel.DOCTOR_FIRST:
                // One button per department type that has a first doctor specialization; types
                // without one are skipped, so a button's index need not match the department
                // type's position in the database.
                foreach (GameDBDepartment departmentType in Database.Instance.GetEntries<GameDBDepartment>())
                {
                    if (departmentType.FirstDoctorSpecialization != null)
                    {
                        CreateSpecializationSelectionButton(buttonsCount, departmentType.FirstDoctorSpecialization);
                        // The helper creates the button inactive and appends it, so after the
                        // clear above it is always at index buttonsCount, and it is shown here.
                        m_selectSpecializationButtons[buttonsCount].SetActive(true);
                        buttonsCount++;
                    }
                }
                break;

            case DisplayedSpecializationLevel.DOCTOR_SECOND:
                if (department != null)
                {
                    // The second-level choices come from the character's own department type, not
                    // from every department type.
                    foreach (GameDBSkill specialization in department.m_departmentPersistentData.m_departmentType.Entry.SecondDoctorSpecializations)
                    {
                        CreateSpecializationSelectionButton(buttonsCount, specialization);
                        m_selectSpecializationButtons[buttonsCount].SetActive(true);
                        buttonsCount++;
                    }
                }
                break;

            case DisplayedSpecializationLevel.NURSE:
                if (department != null)
                {
                    // Nurses always get the same three skills, looked up by key, as long as a
                    // department exists.
                    foreach (GameDBSkill specialization in new GameDBSkill[] { 
                        Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_RECEPTIONIST"),
                        Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_MEDICAL_SURGERY"),
                        Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_CLINICAL_SPECIALIST")
                    })
                    {
                        CreateSpecializationSelectionButton(buttonsCount, specialization);
                        m_selectSpecializationButtons[buttonsCount].SetActive(true);
                        buttonsCount++;
                    }
                }
                break;
                    
            case DisplayedSpecializationLevel.LAB_SPECIALIST:
                // Only the presence of this tweakable entry is tested, not its value: when it
                // exists the lab list has six skills, the last one being the pharmacology skill;
                // when it is absent the list has the first five.
                bool dlcAdminPathologyEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
                if (department != null)
                {
                    if (dlcAdminPathologyEnabled)
                    {
                        foreach (GameDBSkill specialization in new GameDBSkill[] { 
                            Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY"),
                            Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_RADIOLOGY"),
                            Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_USG"),
                            Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_CARDIOLOGY"),
                            Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_NEUROLOGY"),
                            Database.Instance.GetEntry<GameDBSkill>("DLC_SKILL_LAB_SPECIALIST_SPEC_PHARMACOLOGY")
                        })
                        {
                            CreateSpecializationSelectionButton(buttonsCount, specialization);
                            m_selectSpecializationButtons[buttonsCount].SetActive(true);
                            buttonsCount++;
                        }
                    }
                    else
                    {
                        foreach (GameDBSkill specialization in new GameDBSkill[] { 
                            Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY"),
                            Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_RADIOLOGY"),
                            Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_USG"),
                            Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_CARDIOLOGY"),
                            Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_NEUROLOGY")                        
                        })
                        {
                            CreateSpecializationSelectionButton(buttonsCount, specialization);
                            m_selectSpecializationButtons[buttonsCount].SetActive(true);
                            buttonsCount++;
                        }
                    }
                }
                break;

            case DisplayedSpecializationLevel.JANITOR:
                // Janitors are offered their two skills only when the same entry exists and the
                // character has a department; otherwise no buttons are made.
                bool dlcJanitorPathologyEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
                if (department != null && dlcJanitorPathologyEnabled == true)
                {
                    foreach (GameDBSkill specialization in new GameDBSkill[] { 
                        Database.Instance.GetEntry<GameDBSkill>("DLC_SKILL_JANITOR_SPEC_VENDOR"),
                        Database.Instance.GetEntry<GameDBSkill>("DLC_SKILL_JANITOR_SPEC_MANAGER")                        
                    })
                    {
                        CreateSpecializationSelectionButton(buttonsCount, specialization);
                        m_selectSpecializationButtons[buttonsCount].SetActive(true);
                        buttonsCount++;
                    }
                }
                break;
        }

        // The width grows by SPACING per button plus a fixed 22, and the height stays HEIGHT,
        // matching the button positions set in CreateSpecializationSelectionButton.
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(22 + buttonsCount * SPACING, HEIGHT);
    }

    private void CreateSpecializationSelectionButton(int index, GameDBSkill specialization) 
    {
        // Builds one inactive button from the large segment prefab, sets its icon, label and click
        // handler, and appends it and its skill to the two parallel lists. The parent is set with
        // worldPositionStays false so the button keeps its local layout; with the anchors at the
        // left middle and the pivot at the bottom left, the anchored position works out to
        // OFFSET_LEFT + SPACING * index to the right and OFFSET_TOP below the middle.
        GameObject button = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_segmentItemLargePrefab, new Vector3(0, 0, 0), Quaternion.identity);
        button.transform.SetParent(gameObject.transform, false);
        button.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0.5f);
        button.GetComponent<RectTransform>().anchorMax = new Vector2(0, 0.5f);
        button.GetComponent<RectTransform>().pivot = new Vector2(0, 0);
        button.GetComponent<RectTransform>().position = new Vector3(0, 0, 0);
        button.GetComponent<RectTransform>().anchoredPosition = new Vector2(OFFSET_LEFT + SPACING * index, -OFFSET_TOP);
        // The custom light-background asset takes precedence; without it the sprite index comes
        // from IconIndex.
        if (specialization.CustomIconLightBackgroundAssetRef != null)
        {
            button.GetComponentsInChildren<Image>()[1].sprite = IconManager.Instance.GetIcon(specialization.CustomIconLightBackgroundAssetRef.XmlID);
        }
        else
        {
            button.GetComponentsInChildren<Image>()[1].sprite = IconManager.Instance.GetIcon(specialization.IconIndex + 1); //+1 for light background version
        }
        button.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(specialization);
        // The lambda captures this call's specialization parameter, so each button reports its own
        // skill when clicked.
        button.GetComponentInChildren<Button>().onClick.AddListener(() => OnSpecializationSelected(specialization));
        // Image [0] is the prefab's background; making it fully transparent leaves only the icon
        // from [1] visible.
        button.GetComponentsInChildren<Image>()[0].color = new Color(0,0,0,0);
        button.SetActive(false);
        m_selectSpecializationButtons.Add(button);
        m_specializationPointers.Add(specialization);
        // Update calls GetComponent<HoverTooltipDelay> on every button in the list, so every
        // button must get this component.
        button.AddComponent<HoverTooltipDelay>();
    }

    /// <summary>
    /// For each level the same steps run on one slot, m_specialization2 for DOCTOR_SECOND and
    /// m_specialization1 for every other level, and only when the chosen skill differs from the one
    /// in that slot. The old skill is passed to UpdateUnusedSkillLevel before the slot is
    /// overwritten, and the new Skill takes its level from GetUnusedSkillLevel for the chosen
    /// skill. Then roles are reset, janitor bosses are updated and the department entity is
    /// validated. Re-picking the current skill changes nothing, but still beeps and closes the
    /// panel.
    /// </summary>
    public void OnSpecializationSelected(GameDBSkill specialization) {
        
        if (m_specializationLevel == DisplayedSpecializationLevel.DOCTOR_FIRST)
        {
            Solrelix.EmployeeComponent doctor = m_character.GetEntity().GetComponent<Solrelix.EmployeeComponent>();
            if (doctor.m_state.m_skillSet.m_specialization1.m_gameDBSkill.Entry != specialization)
            {
                doctor.m_state.m_skillSet.UpdateUnusedSkillLevel(doctor.m_state.m_skillSet.m_specialization1);
                doctor.m_state.m_skillSet.m_specialization1 = new Solrelix.Skill(specialization, doctor.m_state.m_skillSet.GetUnusedSkillLevel(specialization));
                doctor.ResetRoles();
                Solrelix.Hospital.Instance.UpdateJanitorBosses();
                doctor.m_state.m_department.GetEntity().Validate();
            }
        }
        else if (m_specializationLevel == DisplayedSpecializationLevel.DOCTOR_SECOND)
        {
            Solrelix.EmployeeComponent doctor = m_character.GetEntity().GetComponent<Solrelix.EmployeeComponent>();
            if (doctor.m_state.m_skillSet.m_specialization2.m_gameDBSkill.Entry != specialization)
            {
                doctor.m_state.m_skillSet.UpdateUnusedSkillLevel(doctor.m_state.m_skillSet.m_specialization2);
                doctor.m_state.m_skillSet.m_specialization2 = new Solrelix.Skill(specialization, doctor.m_state.m_skillSet.GetUnusedSkillLevel(specialization));
                doctor.ResetRoles();
                Solrelix.Hospital.Instance.UpdateJanitorBosses();
                doctor.m_state.m_department.GetEntity().Validate();
            }
        } 
        else if (m_specializationLevel == DisplayedSpecializationLevel.NURSE)
        {
            Solrelix.EmployeeComponent nurse = m_character.GetEntity().GetComponent<Solrelix.EmployeeComponent>();
            if (nurse.m_state.m_skillSet.m_specialization1.m_gameDBSkill.Entry != specialization)
            {
                nurse.m_state.m_skillSet.UpdateUnusedSkillLevel(nurse.m_state.m_skillSet.m_specialization1);
                nurse.m_state.m_skillSet.m_specialization1 = new Solrelix.Skill(specialization, nurse.m_state.m_skillSet.GetUnusedSkillLevel(specialization));
                nurse.ResetRoles();
                Solrelix.Hospital.Instance.UpdateJanitorBosses();
                nurse.m_state.m_department.GetEntity().Validate();
            }
        } 
        else if (m_specializationLevel == DisplayedSpecializationLevel.LAB_SPECIALIST)
        {
            Solrelix.EmployeeComponent lab = m_character.GetEntity().GetComponent<Solrelix.EmployeeComponent>();
            if (lab.m_state.m_skillSet.m_specialization1.m_gameDBSkill.Entry != specialization)
            {
                lab.m_state.m_skillSet.UpdateUnusedSkillLevel(lab.m_state.m_skillSet.m_specialization1);
                lab.m_state.m_skillSet.m_specialization1 = new Solrelix.Skill(specialization, lab.m_state.m_skillSet.GetUnusedSkillLevel(specialization));
                lab.ResetRoles();
                Solrelix.Hospital.Instance.UpdateJanitorBosses();
                lab.m_state.m_department.GetEntity().Validate();
            }
        } 
        else if (m_specializationLevel == DisplayedSpecializationLevel.JANITOR)
        {
            Solrelix.EmployeeComponent janitor = m_character.GetEntity().GetComponent<Solrelix.EmployeeComponent>();
            if (janitor.m_state.m_skillSet.m_specialization1.m_gameDBSkill.Entry != specialization)
            {
                janitor.m_state.m_skillSet.UpdateUnusedSkillLevel(janitor.m_state.m_skillSet.m_specialization1);
                janitor.m_state.m_skillSet.m_specialization1 = new Solrelix.Skill(specialization, janitor.m_state.m_skillSet.GetUnusedSkillLevel(specialization));
                janitor.ResetRoles();
                Solrelix.Hospital.Instance.UpdateJanitorBosses();
                janitor.m_state.m_department.GetEntity().Validate();
            }
        }
        
        // These run for every level and even when the choice was unchanged; deactivating the panel
        // also fires OnDisable.
        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
        gameObject.SetActive(false);
    }

}
