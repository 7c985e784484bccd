/*
 * Fills a character info panel from the entity's components, choosing an employee layout or a
 * patient/visitor layout, then sets the favorite or control icons, the need gauges and the gauge
 * hover tooltips. FillPersonalInfo is the entry point. It stores the character so that the
 * employee favorite button wired in Awake toggles the bookmark of that same entity. Update only
 * sets m_initialized once the streaming asset manager reports ready, and until then
 * FillPersonalInfo skips all tooltip work. ShowSatisfactionTooltip builds the satisfaction
 * tooltip, while the hunger, bladder, discomfort and rest tooltips are built inline.
 */
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public class PersonalInfoPanelController : MonoBehaviour
{
    public GameObject m_patientPersonalInfoPanel;
    public GameObject m_nameText;
    public GameObject m_genderageText;
    public GameObject m_occupationText;
    public GameObject m_insuranceText;
    public GameObject m_balanceText;

    public GameObject m_employeePersonalInfoPanel;
    public GameObject m_employeeGenderageText;
    public GameObject m_employeeOccupationText;
    public GameObject m_employeeSalaryText;
    public GameObject m_employeeEmployedText;

    public GameObject m_needGaugeHunger;
    public GameObject m_needGaugeBladder;
    public GameObject m_needGaugeRest;
    public GameObject m_needGaugeDiscomfort;
    public GameObject m_needGaugeSatisfaction;

    public GameObject m_buttonFavoritePatient;
    public GameObject m_textFavoritePatient;
    public GameObject m_iconFavoritePatient;
    public GameObject m_buttonFavoriteEmployee;
    public GameObject m_iconFavoriteEmployee;

    /// <summary>
    /// Set once by Update and never cleared. It gates the tooltip section of FillPersonalInfo.
    /// </summary>
    private bool m_initialized;
    /// <summary>
    /// Written by FillPersonalInfo and read by the favorite-button delegate when a click happens,
    /// not when Awake runs.
    /// </summary>
    private EntityIDPointer<Entity> m_character;

    void Awake()
    {
        // The delegate resolves m_character at click time, so it always acts on whichever
        // character was last passed to FillPersonalInfo. The icons set in FillPersonalInfo are not
        // refreshed here; they change on the next fill.
        m_buttonFavoriteEmployee.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
        {
            // When SwitchBookmarked returns false, the forbidden UI sound plays and nothing else
            // happens.
            if (!m_character.GetEntity().GetComponent<Behavior>().SwitchBookmarked())
            {
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
            }
        });
    }

    public void Update()
    {
        if (!m_initialized && StreamingAssetManager.GetInstance().IsReady())
        {
            m_initialized = true;
        }
    }

    public void FillPersonalInfo(Entity character)
    {
        m_character = character;
        string name = character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_firstName + " " + character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_lastName;
        m_nameText.GetComponent<Text>().text = (name);
        UIManager.UpdateFont(m_nameText);

        // Presence of an EmployeeComponent alone picks the layout, and the same flag later picks
        // which need gauges are shown.
        bool isEmployee = character.GetComponent<EmployeeComponent>() != null;

        if (isEmployee)
        {
            m_employeePersonalInfoPanel.SetActive(true);
            m_patientPersonalInfoPanel.SetActive(false);
            m_iconFavoritePatient.SetActive(false);

            // A doctor under player control shows a fixed icon whatever its bookmark state.
            // Otherwise the icon is visible only when the character is bookmarked.
            if (character.GetComponent<BehaviorDoctor>() != null && character.GetComponent<BehaviorDoctor>().m_state.m_controlled)
            {
                m_iconFavoriteEmployee.SetActive(true);
                m_iconFavoriteEmployee.GetComponent<IconButtonController>().SetIcon(2476);
            }
            else
            {
                m_iconFavoriteEmployee.SetActive(character.GetComponent<Behavior>().IsBookmarked());
                m_iconFavoriteEmployee.GetComponent<IconButtonController>().SetIcon(character.GetComponent<Behavior>().IsBookmarked() ? 81 : 0);
            }
            // The button icon follows only the bookmark state, even when the controlled-doctor
            // branch above was taken.
            m_buttonFavoriteEmployee.GetComponent<IconButtonController>().SetIcon(character.GetComponent<Behavior>().IsBookmarked() ? 2487 : 2486);

            m_employeeGenderageText.GetComponent<Text>().text = character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetGendrage();
            UIManager.UpdateFont(m_employeeGenderageText);
            // The employee occupation is looked up by the entry's DatabaseID string, while the
            // patient branch passes the entry itself.
            m_employeeOccupationText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_occupation.Entry.DatabaseID.ToString());
            UIManager.UpdateFont(m_employeeOccupationText);

            m_employeeSalaryText.GetComponent<Text>().text = "$" + character.GetComponent<EmployeeComponent>().m_state.m_salary;
            UIManager.UpdateFont(m_employeeSalaryText);

            // The day count is inclusive of the start day. For example, startDay 5 and current day
            // 7 give 1 - 5 + 7 = 3, followed by the localized day abbreviation.
            m_employeeEmployedText.GetComponent<Text>().text = (1 - character.GetComponent<EmployeeComponent>().m_state.m_startDay + DayTime.Instance.GetDay()) + StringTable.GetInstance().GetLocalizedText("DAY_ABBREVIATION");
            UIManager.UpdateFont(m_employeeEmployedText);
        }
        else
        {
            m_employeePersonalInfoPanel.SetActive(false);
            m_patientPersonalInfoPanel.SetActive(true);

            // Both components are fetched because the visitor check runs first, so an entity that
            // has both is shown as a visitor.
            BehaviorPatient story = character.GetComponent<BehaviorPatient>();
            BehaviorVisitor storyV = character.GetComponent<BehaviorVisitor>();

            if (storyV != null)
            {
                m_iconFavoritePatient.SetActive(false);
                m_iconFavoriteEmployee.SetActive(false);

                // m_balanceText may be left unassigned, so every write to it is null-checked.
                // Visitors always show $0.
                if (m_balanceText != null)
                {
                    m_balanceText.GetComponent<Text>().text = "$0";
                    UIManager.UpdateFont(m_balanceText);
                }
            }
            else if (story != null)
            {
                // Counts as controlled only if a doctor pointer exists, it still resolves to an
                // entity, and that doctor's BehaviorDoctor is flagged as controlled.
                bool controlled = story.m_state.m_doctor != null && story.m_state.m_doctor.GetEntity() != null && story.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_controlled;
                // The icon, its visibility and the label use the same precedence: player control,
                // then bookmark, then controlled by the player's doctor, then AI control. Only the
                // last case hides the icon, and it uses icon 0.
                m_iconFavoritePatient.SetActive(story.m_state.m_controlMode == PatientControlMode.PlayerControl || story.IsBookmarked() || controlled);
                m_iconFavoriteEmployee.SetActive(false);

                m_iconFavoritePatient.GetComponent<IconButtonController>().SetIcon(story.m_state.m_controlMode == PatientControlMode.PlayerControl ? 162 : story.IsBookmarked() ? 81 : controlled ? 2476 : 0);

                m_textFavoritePatient.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(story.m_state.m_controlMode == PatientControlMode.PlayerControl ? "PLAYER_CONTROL" : story.IsBookmarked() ? "FAVORITE" : controlled ? "CONTROLLED_BY_PLAYERS_DOCTOR" : "AI_CONTROL");

                if (m_balanceText != null)
                {
                    m_balanceText.GetComponent<Text>().text = "$" + story.GetInsurancePayment(false);
                    UIManager.UpdateFont(m_balanceText);
                }
            }

            // The shared patient/visitor fields are written only when one of those behaviors
            // exists. An entity with neither keeps whatever text a previous fill left.
            if (storyV != null || story != null)
            {
                m_genderageText.GetComponent<Text>().text = character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetGendrage();
                UIManager.UpdateFont(m_genderageText);

                m_occupationText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_occupation.Entry);
                UIManager.UpdateFont(m_occupationText);

                if (character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany != null)
                {
                    m_insuranceText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry.NameLocID);
                }
                else
                {
                    // Characters without an insurance company get this literal, unlocalized text.
                    m_insuranceText.GetComponent<Text>().text = "Deprecated insurance!";
                }

                UIManager.UpdateFont(m_insuranceText);
            }
        }
        // Only the bladder gauge is null-checked, yet the other four gauges are used unchecked
        // inside, so they are expected to be assigned together with it.
        if (m_needGaugeBladder != null)
        {
            // The rest gauge is shown for employees and the discomfort gauge for everyone else.
            m_needGaugeRest.SetActive(isEmployee);
            m_needGaugeDiscomfort.SetActive(!isEmployee);

            if (!isEmployee)
            {
                m_needGaugeDiscomfort.GetComponentInChildren<GaugeIconsController>().SetValues(character.GetComponent<MoodComponent>().GetTotalDiscomfort(), 100);
            }
            else
            {
                // Need values are inverted for display, so a current value of 30 fills the gauge
                // to 70 of 100. Total discomfort and total satisfaction are passed through
                // uninverted.
                m_needGaugeRest.GetComponentInChildren<GaugeIconsController>().SetValues(100 - (int)(character.GetComponent<MoodComponent>().GetNeed("NEED_REST").m_currentValue), 100);
            }

            m_needGaugeBladder.GetComponentInChildren<GaugeIconsController>().SetValues(100 - (int)(character.GetComponent<MoodComponent>().GetNeed("NEED_BLADDER").m_currentValue), 100);
            // The hunger need key follows the character's role. A character that is neither
            // patient nor employee, such as a visitor, matches neither branch and leaves the
            // hunger gauge unchanged.
            if (character.GetComponent<BehaviorPatient>() != null)
            {
                m_needGaugeHunger.GetComponentInChildren<GaugeIconsController>().SetValues(100 - (int)(character.GetComponent<MoodComponent>().GetNeed("NEED_HUNGER_PATIENT").m_currentValue), 100);
            }
            else if (character.GetComponent<EmployeeComponent>() != null)
            {
                m_needGaugeHunger.GetComponentInChildren<GaugeIconsController>().SetValues(100 - (int)(character.GetComponent<MoodComponent>().GetNeed("NEED_HUNGER_STAFF").m_currentValue), 100);
            }
            m_needGaugeSatisfaction.GetComponentInChildren<GaugeIconsController>().SetValues(character.GetComponent<MoodComponent>().GetTotalSatisfaction(), 100);
        }
        if (m_initialized)
        {
            // One heading-icon tooltip is fetched up front and shared by the hunger, bladder and
            // rest checks. Each hovered gauge overwrites its contents.
            GameObject toolTip = TooltipManager.Instance.GetTooltip<TooltipHeadingIconTextController>();
            string headingLocId = string.Empty;
            string descriptionLocId = string.Empty;
            int iconlId = 0;

            int iconId = 0;

            MoodComponent mood = character.GetComponent<MoodComponent>();

            // The satisfaction and discomfort gauges use the TooltipTextList tooltip instead of
            // the shared heading-icon one.
            if (m_needGaugeSatisfaction != null && m_needGaugeSatisfaction.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
            {
                ShowSatisfactionTooltip(character);
            }
            // Non-patients, including visitors, get the staff hunger text.
            if (m_needGaugeHunger != null && m_needGaugeHunger.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
            {
                iconlId = 194;
                if (character.GetComponent<BehaviorPatient>() != null)
                {
                    toolTip.GetComponent<TooltipHeadingIconTextController>().UpdateData(StringTable.GetInstance().GetLocalizedText("NEED_HUNGER_PATIENTS"), StringTable.GetInstance().GetLocalizedText("NEED_HUNGER_PATIENTS_DESC"), iconlId, TextAnchor.UpperCenter);
                }
                else
                {
                    toolTip.GetComponent<TooltipHeadingIconTextController>().UpdateData(StringTable.GetInstance().GetLocalizedText("NEED_HUNGER_STAFF"), StringTable.GetInstance().GetLocalizedText("NEED_HUNGER_STAFF_DESC"), iconlId, TextAnchor.UpperCenter);
                }
            }
            if (m_needGaugeBladder != null && m_needGaugeBladder.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
            {
                iconlId = 196;
                toolTip.GetComponent<TooltipHeadingIconTextController>().UpdateData(StringTable.GetInstance().GetLocalizedText("NEED_BLADDER"), StringTable.GetInstance().GetLocalizedText("NEED_BLADDER_DESC"), iconlId, TextAnchor.UpperCenter);
            }
            if (m_needGaugeDiscomfort != null && m_needGaugeDiscomfort.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
            {
                // The text lists known symptoms, then a count of unknown symptoms, then
                // examinations, then treatments, each line being a localized name followed by its
                // discomfort level.
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                // The symptom map's value marks an entry as unknown. True entries are only
                // counted, and false ones are listed by name.
                int sympSize = character.GetComponent<MoodComponent>().m_state.m_discomfortModifiersSymptoms.Count;
                int sympUnknownCount = 0;
                bool first = false;
                foreach (GameDBPointer<GameDBSymptom> symp in character.GetComponent<MoodComponent>().m_state.m_discomfortModifiersSymptoms.m_keys)
                {
                    if (!character.GetComponent<MoodComponent>().m_state.m_discomfortModifiersSymptoms[symp])
                    {
                        sb.Append(StringTable.GetInstance().GetLocalizedText(symp.Entry) + character.GetComponent<MoodComponent>().GetDiscomfortLevelSymptom(symp.Entry));
                        first = true;
                    }
                    else
                    {
                        first = false;
                        sympUnknownCount++;
                    }
                    iconId++;
                    // A newline follows a known symptom unless it is the last key. For two known
                    // symptoms A and B, the output is "A<level>\nB<level>". Unknown symptoms add
                    // no newline.
                    if (sympSize != iconId && first)
                    {
                        sb.Append("\n");
                    }
                }

                if (sympUnknownCount != 0)
                {
                    sb.Append(sympUnknownCount + "x " + StringTable.GetInstance().GetLocalizedText("DISC_DISCOMFORT_UNKNOWN"));
                }

                int examSize = character.GetComponent<MoodComponent>().m_state.m_discomfortModifiersExaminations.Count;
                iconId = 0;
                foreach (GameDBPointer<GameDBExamination> exam in character.GetComponent<MoodComponent>().m_state.m_discomfortModifiersExaminations)
                {
                    // A separator is added before the first examination only when there were
                    // symptom entries.
                    if (iconId == 0 && sympSize != 0)
                    {
                        sb.Append("\n");
                    }
                    sb.Append(StringTable.GetInstance().GetLocalizedText(exam.Entry) + character.GetComponent<MoodComponent>().GetDiscomfortLevelExamination(exam.Entry));
                    iconId++;
                    // Examinations are newline-separated, with no newline after the last one.
                    if (examSize != iconId)
                    {
                        sb.Append("\n");
                    }
                }


                int treatSize = character.GetComponent<MoodComponent>().m_state.m_discomfortModifiersTreatments.Count;
                iconId = 0;
                foreach (GameDBPointer<GameDBTreatment> treatment in character.GetComponent<MoodComponent>().m_state.m_discomfortModifiersTreatments)
                {
                    // Before the first treatment, a newline is added only when both symptoms and
                    // examinations were present.
                    if (iconId == 0 && sympSize != 0 && examSize != 0)
                    {
                        sb.Append("\n");
                    }

                    sb.Append(StringTable.GetInstance().GetLocalizedText(treatment.Entry) + character.GetComponent<MoodComponent>().GetDiscomfortLevelTreatment(treatment.Entry));
                    iconId++;

                    if (treatSize != iconId)
                    {
                        sb.Append("\n");
                    }
                }

                headingLocId = "NEED_DISCOMFORT";
                descriptionLocId = "NEED_DISCOMFORT_DESC";
                iconlId = 198;

                // When all three collections are empty, the localized "none" text replaces the
                // built list.
                TooltipManager.Instance.GetTooltip<TooltipTextList>().GetComponent<TooltipTextList>().UpdateData(StringTable.GetInstance().GetLocalizedText(headingLocId),
                                                   StringTable.GetInstance().GetLocalizedText(descriptionLocId),
                                                   sympSize + examSize + treatSize == 0 ? StringTable.GetInstance().GetLocalizedText("DISC_DISCOMFORT_NONE") : sb.ToString(),
                                                   iconlId, TextAnchor.UpperCenter);
            }
            if (m_needGaugeRest != null && m_needGaugeRest.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
            {
                iconlId = 192;
                toolTip.GetComponent<TooltipHeadingIconTextController>().UpdateData(StringTable.GetInstance().GetLocalizedText("NEED_REST"), StringTable.GetInstance().GetLocalizedText("NEED_REST_DESC"), iconlId, TextAnchor.UpperCenter);
            }
        }
    }
    /// <summary>
    /// Builds one line per satisfaction modifier, each a localized name followed by that modifier's
    /// value, separated by newlines with none after the last. For example, two modifiers give
    /// "A&lt;v&gt;\nB&lt;v&gt;", and zero modifiers show SAT_MOD_NONE instead. The result goes to
    /// the shared text-list tooltip.
    /// </summary>
    public void ShowSatisfactionTooltip(Entity character)
    {
        string headingLocId = string.Empty;
        string descriptionLocId = string.Empty;
        int iconlId = 0;
        int iconId = 0;

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        int size = character.GetComponent<MoodComponent>().m_state.m_satisfactionModifiers.Count;
        foreach (GameDBPointer<GameDBSatisfactionModifier> modi in character.GetComponent<MoodComponent>().m_state.m_satisfactionModifiers)
        {
            sb.Append(StringTable.GetInstance().GetLocalizedText(modi.Entry) + character.GetComponent<MoodComponent>().GetSingleModifierSatisfaction(modi.Entry));
            iconId++;

            if (size != iconId)
            {
                sb.Append("\n");
            }
        }

        descriptionLocId = "NEED_SATISFACTION_DESC";
        iconlId = 200;

        TooltipManager.Instance.GetTooltip<TooltipTextList>().GetComponent<TooltipTextList>().UpdateData(StringTable.GetInstance().GetLocalizedText("NEED_SATISFACTION"),
                                            StringTable.GetInstance().GetLocalizedText(descriptionLocId),
                                            size == 0 ? StringTable.GetInstance().GetLocalizedText("SAT_MOD_NONE") : sb.ToString(),
                                            iconlId, TextAnchor.UpperCenter);
    }
}
