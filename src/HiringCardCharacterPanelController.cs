/*
 * Fills one applicant card in the hiring UI with a character's details and turns its hire button
 * into the entry point for hiring that character. Init must run first: it caches and initialises
 * the perk panel, wires the hire button and sets the level label. FillPersonalInfo then stores the
 * character the button will act on and writes name, role, salary, portrait, skills,
 * specializations, level gauge and perks onto the card. On click, the character is checked against
 * the hospital's character limit and, when HiringManager holds a pending workspace, against that
 * room's skill and level rules. A character who passes is either hired straight into the workspace
 * or handed to the map editor to be placed; one who fails gets a forbidden sound and, where
 * relevant, a blinking warning.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using Solrelix;
using UnityEngine.Video;
// Makes all images within a hiring card show the employees personal info
public class HiringCardCharacterPanelController : MonoBehaviour
{
    public GameObject m_employeePersonalInfoPanel;
    public GameObject m_employeeNameText;
    public GameObject m_employeeGenderageText;
    public GameObject m_employeeOccupationText;
    public GameObject m_employeeSalaryText;
    public GameObject m_portrait;
    public GameObject m_skill01Icon;
    public GameObject m_skill01Text;
    public GameObject m_skill02Icon;
    public GameObject m_skill02Text;
    public GameObject m_specialization01Icon;
    public GameObject m_specialization01Text;
    public GameObject m_specialization02Icon;
    public GameObject m_specialization02Text;
    
    /// <summary>
    /// One level gauge per role; SetLevelGauge keeps exactly one of them visible for the character
    /// on the card.
    /// </summary>
    public GameObject m_levelGaugeDoctors;
    public GameObject m_levelGaugeNurses;
    public GameObject m_levelGaugeTechnologosts;
    public GameObject m_levelGaugeJanitors;
    public GameObject m_perkPanel;
    /// <summary>
    /// Taken from m_perkPanel in Init and filled with the character's perks at the end of
    /// FillPersonalInfo, so Init has to run before any FillPersonalInfo call.
    /// </summary>
    PerkPanelController m_perkPanelController;
    public GameObject m_buttonHire;
    public GameObject m_labelLevel;
    /// <summary>
    /// Set in Init. A workspace hire hides this object, while choosing map placement hides its
    /// parent instead.
    /// </summary>
    GameObject m_parent;
    /// <summary>
    /// Set only by FillPersonalInfo and read by the hire listener, so a card must be filled before
    /// its hire button is clicked.
    /// </summary>
    GLib.Entity m_character;
    /// <summary>
    /// Each call adds another click listener to the hire button, so a second call would run the
    /// hire logic twice per click.
    /// </summary>
    public void Init(GameObject parent)
    { 
        m_parent = parent;
        m_perkPanelController = m_perkPanel.GetComponent<PerkPanelController>(); 
        m_perkPanelController.Init(); 
        
        m_buttonHire.GetComponent<Button>().onClick.AddListener(() => 
        {
            // canHire starts false, so a character with none of the four role behaviours can never
            // be hired from this card.
            bool canHire = false;
            bool showLevelWarning = false;
            // Each of the four role branches allows hiring unless the hospital is at its character
            // limit. At the limit, the employee count in the statistics panel blinks, but only
            // when a main panel instance exists.
            if (m_character.GetComponent<BehaviorDoctor>() != null)
            {

                if(Hospital.Instance.ReachedCharacterLimit())
                {
                    if(MainPanelController.sm_instance != null)
                    {
                        MainPanelController.sm_instance.m_panelStatistics.GetComponent<StatisticsPanelController>().m_textEmployees.GetComponent<Blinker>().Blink();
                    }
                }
                else
                {
                    canHire = true;
                }
            }

            else if (m_character.GetComponent<BehaviorNurse>() != null)
            {
                if(Hospital.Instance.ReachedCharacterLimit())
                {
                    if(MainPanelController.sm_instance != null)
                    {
                        MainPanelController.sm_instance.m_panelStatistics.GetComponent<StatisticsPanelController>().m_textEmployees.GetComponent<Blinker>().Blink();
                    }
                }
                else
                {
                    canHire = true;
                }
            }

            else if (m_character.GetComponent<BehaviorLabSpecialist>() != null)
            {
                if(Hospital.Instance.ReachedCharacterLimit())
                {
                    if(MainPanelController.sm_instance != null)
                    {
                        MainPanelController.sm_instance.m_panelStatistics.GetComponent<StatisticsPanelController>().m_textEmployees.GetComponent<Blinker>().Blink();
                    }
                }
                else
                {
                    canHire = true;
                }
            }

            else if (m_character.GetComponent<BehaviorJanitor>() != null)
            {
                if(Hospital.Instance.ReachedCharacterLimit()) 
                {
                    if(MainPanelController.sm_instance != null)
                    {
                        MainPanelController.sm_instance.m_panelStatistics.GetComponent<StatisticsPanelController>().m_textEmployees.GetComponent<Blinker>().Blink();
                    }
                }
                else
                {
                    canHire = true;
                }
            }

            // A pending workspace means the hire targets a specific station. The checks below can
            // only clear canHire, never set it.
            if (HiringManager.Instance.m_workspace != null)
            {
                // Looks up the room that contains the workspace's position on the workspace's
                // floor. When no room is found, both room rules are skipped.
                Room room = MapScriptInterface.Instance.GetRoomAt(HiringManager.Instance.m_workspace.GetEntity().m_state.m_position, HiringManager.Instance.m_workspace.GetEntity().GetFloorIndex());

                // if this is a room with a required skill, we can't hire someone that doesn't meet the requirements.
                if(room != null && room.m_roomPersistentData.m_roomType.Entry.RequiredSkill != null
                    && !m_character.GetComponent<EmployeeComponent>().HasSkill(room.m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry))
                {
                    canHire = false;
                }

                // level 1 employees cannot be assigned to on-call rooms, so blink the level gauge
                if(m_character.GetComponent<EmployeeComponent>().m_state.m_level == 1
                    && room != null
                    && room.m_roomPersistentData.m_roomType
                        == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM")) 
                {
                    // showLevelWarning is only set here, so the gauge blink further down appears
                    // only for this on-call room case.
                    canHire = false;
                    showLevelWarning = true;
                }
            }
            
            if(canHire)
            {
                // HiredCharacter is set before either branch because the placement branch reads
                // the character back through HiringManager to play its animation.
                HiringManager.Instance.HiredCharacter = m_character;

                if(HiringManager.Instance.m_workspace != null)
                {
                    // finish hiring a station employee
                    m_character.GetComponent<EmployeeComponent>().m_state.m_shift = HiringManager.Instance.m_shift;
                    // Hires into the workspace's department, on the floor with the workspace's
                    // floor index and at the workspace's own position.
                    HiringManager.Instance.Hire(HiringManager.Instance.m_workspace.GetEntity().m_state.m_department.GetEntity(),
                        Hospital.Instance.m_floors[HiringManager.Instance.m_workspace.GetEntity().GetFloorIndex()],
                        HiringManager.Instance.m_workspace.GetEntity().m_state.m_position);
                    m_parent.SetActive(false);
                    // Clearing the workspace after use sends the next hire, which has no
                    // workspace, down the map-placement branch.
                    HiringManager.Instance.m_workspace = null;
                }
                else
                {
                    // drop character into the map
                    MapEditorController.sm_instance.m_mapEditorState = MapEditorState.PlacingCharacter;
                    MapEditorController.sm_instance.m_currentEntityType = (uint)MapEditorEntityType.Character;
                    MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.SingleTile;       
                        
                    // The shift is read from the state of the day-shift button: an icon index
                    // equal to 298 means DAY, and any other value means NIGHT.
                    if (MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().m_buttonDayShift.GetComponent<IconButtonController>().m_iconIndex
                        == 298)
                    {
                        HiringManager.Instance.m_shift = Shift.DAY;
                    }
                    else
                    {
                        HiringManager.Instance.m_shift = Shift.NIGHT;
                    }  
                    
                    HiringManager.Instance.HiredCharacter.GetComponent<AnimModelComponent>().PlayAnimation("hanging", true);
                    // Hides the card's grandparent, which is a wider part of the hiring UI than
                    // the card's parent that a workspace hire hides.
                    m_parent.transform.parent.gameObject.SetActive(false);
                }
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
            }
            else
            {
                // Blinks the doctors' gauge only, whatever the character's role.
                if(showLevelWarning)
                {
                    m_levelGaugeDoctors.GetComponent<Blinker>().Blink();
                }
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
            }
        });

        // The label text is set once here, using the same localized key plus a colon for every
        // role.
        m_labelLevel.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_DOCTORS_LEVEL") + ":";
    }

    public void Update()
    {
    }

    /// <summary>
    /// Besides filling the card, this sets the character that the hire button acts on. A card's
    /// visible contents and its hire target always come from the most recent call.
    /// </summary>
    public void FillPersonalInfo(GLib.Entity character)
    {
        m_character = character;
        EmployeeComponent employeeComponent = character.GetComponent<EmployeeComponent>();
        SkillSet skillSet = employeeComponent.m_state.m_skillSet;

        // re-color the applicant card based on great perk
        this.GetComponent<Image>().color = (character.GetComponent<PerkComponent>().m_perkSet.m_great)? 
            new Color(0.9f, 1f,0.9f, 0.9f):
            new Color(1f, 1f, 1f, 0.9f);
        string fullName = character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_firstName + " " + character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_lastName;
        m_employeeNameText.GetComponent<Text>().text = fullName;
        
        // show employee infos
        m_employeePersonalInfoPanel.SetActive(true);
        m_employeeGenderageText.GetComponent<Text>().text = character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetGendrage(); // age and gender
        if(character.GetComponent<BehaviorDoctor>() != null)
        {
            // Each role indexes its own localization ID array by the employee's level, so the
            // level must lie within that array's bounds.
            m_employeeOccupationText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(EmployeeComponent.sm_levelLocalizationIDsDoctor[employeeComponent.m_state.m_level]);
        }
        else if (character.GetComponent<BehaviorNurse>() != null)
        {
            m_employeeOccupationText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(EmployeeComponent.sm_levelLocalizationIDsNurse[employeeComponent.m_state.m_level]);
        }         
        else if (character.GetComponent<BehaviorLabSpecialist>() != null)
        {
            m_employeeOccupationText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(EmployeeComponent.sm_levelLocalizationIDsLabSpecialist[employeeComponent.m_state.m_level]);
        }         
        else if (character.GetComponent<BehaviorJanitor>() != null)
        {
            m_employeeOccupationText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(EmployeeComponent.sm_levelLocalizationIDsJanitor[employeeComponent.m_state.m_level]);
        }
        else
        {
            // A character with none of the four roles shows the occupation entry from its personal
            // info instead.
            m_employeeOccupationText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_occupation.Entry);
        }
        m_employeeSalaryText.GetComponent<Text>().text = "$" + character.GetComponent<EmployeeComponent>().m_state.m_salary.ToString();
        if (character.GetComponent<CharacterPersonalInfoComponent>() != null)
        {
            // The portrait texture comes from the PortraitManager slot for this character.
            m_portrait.GetComponent<RawImage>().texture = PortraitManager.Instance.GetSlot(character).GetTexture();
        }

        // fill in skills
        if (skillSet.m_qualifications[0].m_gameDBSkill.IsDeleted)
        {
            skillSet.FixCompatibility(character);
        }
        else
        {
            // A custom icon asset, when present, wins over the numeric icon index; the same rule
            // applies to every skill icon below and to the tooltips.
            m_skill01Icon.GetComponent<Image>().sprite = (skillSet.m_qualifications[0].m_gameDBSkill.Entry.CustomIconAssetRef != null)?
                IconManager.Instance.GetIcon(skillSet.m_qualifications[0].m_gameDBSkill.Entry.CustomIconAssetRef.XmlID):
                IconManager.Instance.GetIcon(skillSet.m_qualifications[0].m_gameDBSkill.Entry.IconIndex);

            m_skill01Text.GetComponent<Text>().text =
                StringTable.GetInstance().GetLocalizedText(skillSet.m_qualifications[0].m_gameDBSkill.Entry) 
                + GetSkillLevelText(skillSet.m_qualifications[0]);

            // When the pointer has rested long enough on either the icon or its label, the shared
            // tooltip is refilled with this skill's data.
            if (m_skill01Icon.GetComponent<HoverTooltipDelay>().ShouldShowToolTip() ||
                m_skill01Text.GetComponent<HoverTooltipDelay>().ShouldShowToolTip()) 
            {
                ShowSkillToolTip(skillSet, 0);
            }
        }

        // A second qualification is optional. Without one, the slot shows the none icon and the
        // localized SEGMENT_NONE text.
        if (skillSet.m_qualifications.Count > 1) 
        {
            m_skill02Icon.GetComponent<Image>().sprite = (skillSet.m_qualifications[1].m_gameDBSkill.Entry.CustomIconAssetRef != null)?
                IconManager.Instance.GetIcon(skillSet.m_qualifications[1].m_gameDBSkill.Entry.CustomIconAssetRef.XmlID):
                IconManager.Instance.GetIcon(skillSet.m_qualifications[1].m_gameDBSkill.Entry.IconIndex);
            
            m_skill02Text.GetComponent<Text>().text =
                StringTable.GetInstance().GetLocalizedText(skillSet.m_qualifications[1].m_gameDBSkill.Entry)
                + GetSkillLevelText(skillSet.m_qualifications[1]);

            if (m_skill02Icon.GetComponent<HoverTooltipDelay>().ShouldShowToolTip() ||
                m_skill02Text.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
            {
                ShowSkillToolTip(skillSet, 1);
            }
        }
        else
        {
            m_skill02Icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(IconManager.ICON_NONE_WHITE);
            m_skill02Text.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE");
        }
        // fill in specialization skills

        if(skillSet.m_specialization1 == null)
        {
            m_specialization01Icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(IconManager.ICON_NONE_WHITE);
        }
        else
        {
            m_specialization01Icon.GetComponent<Image>().sprite = (skillSet.m_specialization1.m_gameDBSkill.Entry.CustomIconAssetRef != null)?
                IconManager.Instance.GetIcon(skillSet.m_specialization1.m_gameDBSkill.Entry.CustomIconAssetRef.XmlID):
                IconManager.Instance.GetIcon(skillSet.m_specialization1.m_gameDBSkill.Entry.IconIndex);
        }

        m_specialization01Text.GetComponent<Text>().text = 
            (skillSet.m_specialization1 == null)? StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE"): 
            StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization1.m_gameDBSkill.Entry) 
                + GetSkillLevelText(skillSet.m_specialization1);

        // The hover check runs even when the specialization is null; ShowSpecialization1ToolTip
        // handles that case with a plain text tooltip.
        if (m_specialization01Icon.GetComponent<HoverTooltipDelay>().ShouldShowToolTip() ||
            m_specialization01Text.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            ShowSpecialization1ToolTip(skillSet);
        }

        if (skillSet.m_specialization2 == null)
        {
            m_specialization02Icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(IconManager.ICON_NONE_WHITE);
        }
        else
        {
            m_specialization02Icon.GetComponent<Image>().sprite = (skillSet.m_specialization2.m_gameDBSkill.Entry.CustomIconAssetRef != null) ?
                IconManager.Instance.GetIcon(skillSet.m_specialization2.m_gameDBSkill.Entry.CustomIconAssetRef.XmlID) :
                IconManager.Instance.GetIcon(skillSet.m_specialization2.m_gameDBSkill.Entry.IconIndex);
        }
        
        m_specialization02Text.GetComponent<Text>().text = 
            (skillSet.m_specialization2 == null)? StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE"): 
            StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization2.m_gameDBSkill.Entry) 
                + GetSkillLevelText(skillSet.m_specialization2);
        
        if (m_specialization02Icon.GetComponent<HoverTooltipDelay>().ShouldShowToolTip() ||
            m_specialization02Text.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            ShowSpecialization2ToolTip(skillSet);
        }

        // Doctors' gauges have a maximum of 5 and the other roles' have 3. A character with none
        // of the four roles leaves the gauges as they were.
        if(character.GetComponent<BehaviorDoctor>() != null)
        {
            SetLevelGauge(true, false, false, false);
            m_levelGaugeDoctors.GetComponentInChildren<GaugeIconsController>().SetValues(employeeComponent.m_state.m_level, 5);
        }
        else if (character.GetComponent<BehaviorNurse>() != null)
        {
            SetLevelGauge(false, true, false, false);
            m_levelGaugeNurses.GetComponentInChildren<GaugeIconsController>().SetValues(employeeComponent.m_state.m_level, 3);
        }
        else if (character.GetComponent<BehaviorLabSpecialist>() != null)
        {
            SetLevelGauge(false, false, true, false);
            m_levelGaugeTechnologosts.GetComponentInChildren<GaugeIconsController>().SetValues(employeeComponent.m_state.m_level, 3);
        }
        else if (character.GetComponent<BehaviorJanitor>() != null)
        {
            SetLevelGauge(false, false, false, true);
            m_levelGaugeJanitors.GetComponentInChildren<GaugeIconsController>().SetValues(employeeComponent.m_state.m_level, 3);
        }
        // Perks are filled last and read through m_character, which was set at the top of this
        // method.
        m_perkPanelController.FillPerks(m_character.GetComponent<PerkComponent>().m_perkSet);
    }

    /// <summary>
    /// Maps a skill level to a percentage label, with level 1 as 0% and each further level adding
    /// 25%. For example, level 3 gives 25 × 2 = 50, so " (50%)", and level 5 gives " (100%)". The
    /// int cast truncates, so 2.5 would give 37.
    /// </summary>
    private string GetSkillLevelText(Solrelix.Skill skill)
    {
        return " (" + (int)(25f*(skill.m_level-1f)) + "%)";
    }

    /// <summary>
    /// The index must be valid for skillSet.m_qualifications. The tooltip gets the skill's
    /// localized name, its localized abbreviation and either the custom icon XmlID or the icon
    /// index, the same choice the card's icon makes.
    /// </summary>
    public void ShowSkillToolTip(SkillSet skillSet, int index) 
    {
        if(skillSet.m_qualifications[index].m_gameDBSkill.Entry.CustomIconAssetRef != null)
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(StringTable.GetInstance().GetLocalizedText(skillSet.m_qualifications[index].m_gameDBSkill.Entry), 
                StringTable.GetInstance().GetLocalizedText(skillSet.m_qualifications[index].m_gameDBSkill.Entry.AbbreviationLocID), 
                skillSet.m_qualifications[index].m_gameDBSkill.Entry.CustomIconAssetRef.XmlID);
        }
        else
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(StringTable.GetInstance().GetLocalizedText(skillSet.m_qualifications[index].m_gameDBSkill.Entry), 
                StringTable.GetInstance().GetLocalizedText(skillSet.m_qualifications[index].m_gameDBSkill.Entry.AbbreviationLocID), 
                skillSet.m_qualifications[index].m_gameDBSkill.Entry.IconIndex);
        }
    }

    /// <summary>
    /// For a null specialization, the text tooltip receives the SEGMENT_NONE key itself. Otherwise
    /// the perks tooltip is filled the same way ShowSkillToolTip fills it.
    /// </summary>
    public void ShowSpecialization1ToolTip(SkillSet skillSet) 
    {
        if(skillSet.m_specialization1 == null)
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("SEGMENT_NONE");
        } 
        else if(skillSet.m_specialization1.m_gameDBSkill.Entry.CustomIconAssetRef != null)
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization1.m_gameDBSkill.Entry), 
                StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization1.m_gameDBSkill.Entry.AbbreviationLocID), 
                skillSet.m_specialization1.m_gameDBSkill.Entry.CustomIconAssetRef.XmlID);
        }
        else
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization1.m_gameDBSkill.Entry), 
                StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization1.m_gameDBSkill.Entry.AbbreviationLocID), 
                skillSet.m_specialization1.m_gameDBSkill.Entry.IconIndex);
        }
    }

    /// <summary>
    /// Same as ShowSpecialization1ToolTip, but reads the second specialization.
    /// </summary>
    public void ShowSpecialization2ToolTip(SkillSet skillSet) 
    {
        if(skillSet.m_specialization2 == null)
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("SEGMENT_NONE");
        } 
        else if(skillSet.m_specialization2.m_gameDBSkill.Entry.CustomIconAssetRef != null)
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization2.m_gameDBSkill.Entry), 
                StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization2.m_gameDBSkill.Entry.AbbreviationLocID), 
                skillSet.m_specialization2.m_gameDBSkill.Entry.CustomIconAssetRef.XmlID);
        }
        else
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization2.m_gameDBSkill.Entry), 
                StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization2.m_gameDBSkill.Entry.AbbreviationLocID), 
                skillSet.m_specialization2.m_gameDBSkill.Entry.IconIndex);
        }
    }

    /// <summary>
    /// Each flag switches its gauge object on or off independently. Callers in this class pass
    /// exactly one true flag, so only the current role's gauge stays visible.
    /// </summary>
    public void SetLevelGauge(bool doctorOn, bool nurseOn, bool labSpecialistOn, bool janitor)
    {
        m_levelGaugeDoctors.SetActive(doctorOn);
        m_levelGaugeNurses.SetActive(nurseOn);
        m_levelGaugeTechnologosts.SetActive(labSpecialistOn);
        m_levelGaugeJanitors.SetActive(janitor);
    }
}
