/*
 * Panel for three hard-core options, each stored as an "All" and a "Controlled" flag in Hospital
 * state. Start wires six toggles. Each toggle flips its own flag, clears the other flag of the
 * same option, and makes InsuranceManager recompute requirements and objectives. Start also raises
 * a global hard-core-mode event. Update redraws every toggle icon and the mode name each frame
 * from the state. GetHardCoreModeLevel counts how many options are on, from 0 to 3.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class HardCoreModePanelController : MonoBehaviour {

    public GameObject m_closeButton;
    public GameObject m_hardCoreModeIcon;
    public GameObject m_textHardCoreModeName;
    public GameObject m_diagnosePercentageButtonAll;
    public GameObject m_hiddenSymptomNumberButtonAll;
    public GameObject m_pulsingHiddenSymptomButtonAll;
    public GameObject m_diagnosePercentageButtonControlled;
    public GameObject m_hiddenSymptomNumberButtonControlled;
    public GameObject m_pulsingHiddenSymptomButtonControlled;


    void Start() {

        // Closing only deactivates the panel; the flags stay as set.
        m_closeButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
            gameObject.SetActive(false);
        });

        m_diagnosePercentageButtonAll.GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
            // Turning the "All" variant on or off always clears "Controlled", so at most one of
            // the pair is ever true.
            Hospital.Instance.m_state.m_diagnosePercentageAll = !Hospital.Instance.m_state.m_diagnosePercentageAll;
            Hospital.Instance.m_state.m_diagnosePercentageControlled = false;
            InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives();
        });

        m_hiddenSymptomNumberButtonAll.GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
            Hospital.Instance.m_state.m_hiddenSymptomNumberAll = !Hospital.Instance.m_state.m_hiddenSymptomNumberAll;
            Hospital.Instance.m_state.m_hiddenSymptomNumberControlled = false;
            InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives();
        });

        m_pulsingHiddenSymptomButtonAll.GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
            Hospital.Instance.m_state.m_pulsingHiddenSymptomAll = !Hospital.Instance.m_state.m_pulsingHiddenSymptomAll;
            Hospital.Instance.m_state.m_pulsingHiddenSymptomControlled = false;
            // Turning pulsing on sets the critical character filter state to false; turning it off
            // leaves that state as it is.
            GameDBCharacterFilter criticalFilter = Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_CRITICAL");
            // After the line above clears "Controlled", this is true only when "All" was just
            // switched on.
            if (Hospital.Instance.m_state.m_pulsingHiddenSymptomAll || Hospital.Instance.m_state.m_pulsingHiddenSymptomControlled) {
                CharacterFilterManager.sm_instance.m_filterStates[criticalFilter] = false;
            }
            InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives();
        });

        m_diagnosePercentageButtonControlled.GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
            Hospital.Instance.m_state.m_diagnosePercentageControlled = !Hospital.Instance.m_state.m_diagnosePercentageControlled;
            Hospital.Instance.m_state.m_diagnosePercentageAll = false;
            InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives();
        });

        m_hiddenSymptomNumberButtonControlled.GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
            Hospital.Instance.m_state.m_hiddenSymptomNumberControlled = !Hospital.Instance.m_state.m_hiddenSymptomNumberControlled;
            Hospital.Instance.m_state.m_hiddenSymptomNumberAll = false;
            InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives();
        });

        m_pulsingHiddenSymptomButtonControlled.GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
            Hospital.Instance.m_state.m_pulsingHiddenSymptomControlled = !Hospital.Instance.m_state.m_pulsingHiddenSymptomControlled;
            Hospital.Instance.m_state.m_pulsingHiddenSymptomAll = false;
            GameDBCharacterFilter criticalFilter = Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_CRITICAL");
            // Here "All" was just cleared, so only the new "Controlled" value matters.
            if (Hospital.Instance.m_state.m_pulsingHiddenSymptomAll || Hospital.Instance.m_state.m_pulsingHiddenSymptomControlled) {
                CharacterFilterManager.sm_instance.m_filterStates[criticalFilter] = false;
            }
            InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives();
        });

        // Raised from Start, so it fires once per component lifetime, not on every reopen.
        GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent {
            m_eventType = GlobalEventType.GAME_MODE_HARD_CORE_MODE_SELECTED
        });
    }

    /// <summary>
    /// Redraws from state every frame, so changes made outside this panel also show here.
    /// </summary>
    void Update() {
        SetModeLevel(m_hardCoreModeIcon, m_textHardCoreModeName);
        CheckHardCoreModeSetup(Hospital.Instance.m_state.m_diagnosePercentageAll, m_diagnosePercentageButtonAll);
        CheckHardCoreModeSetup(Hospital.Instance.m_state.m_hiddenSymptomNumberAll, m_hiddenSymptomNumberButtonAll);
        CheckHardCoreModeSetup(Hospital.Instance.m_state.m_pulsingHiddenSymptomAll, m_pulsingHiddenSymptomButtonAll);
        CheckHardCoreModeSetup(Hospital.Instance.m_state.m_diagnosePercentageControlled, m_diagnosePercentageButtonControlled);
        CheckHardCoreModeSetup(Hospital.Instance.m_state.m_hiddenSymptomNumberControlled, m_hiddenSymptomNumberButtonControlled);
        CheckHardCoreModeSetup(Hospital.Instance.m_state.m_pulsingHiddenSymptomControlled, m_pulsingHiddenSymptomButtonControlled);
    }

    /// <summary>
    /// Shows icon 69 for a set flag and icon 71 for a cleared one; the icon lives on a child of the
    /// button.
    /// </summary>
    private void CheckHardCoreModeSetup(bool isBoxChecked, GameObject button) {
        if (isBoxChecked) {
            button.GetComponentInChildren<IconController>().SetIcon(69);
        } else {
            button.GetComponentInChildren<IconController>().SetIcon(71);
        }
    }
    /// <summary>
    /// Maps the level to a name and icon: 3 is HARDCORE_MODE, 2 is MEDIUM_MODE, 1 is EASY_MODE, and
    /// anything else is BEGINNER_MODE.
    /// </summary>
    public void SetModeLevel(GameObject modeIcon, GameObject modeNameText) {
        int hardCoreModeLevel = GetHardCoreModeLevel();
        if (hardCoreModeLevel == 3) {
            // Update calls this every frame, so the unlock request repeats for as long as level 3
            // is displayed.
            AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("DLC_ACHIEVEMENT_SPECIALIST_MODE"));
            modeIcon.GetComponent<IconController>().SetIcon(2468);
            // Passes no format arguments to the localized text.
            modeNameText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("HARDCORE_MODE", new string[0]);
        } else if (hardCoreModeLevel == 2) {
            modeIcon.GetComponent<IconController>().SetIcon(2493);
            modeNameText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("MEDIUM_MODE", new string[0]);
        } else if (hardCoreModeLevel == 1) {
            modeIcon.GetComponent<IconController>().SetIcon(2494);
            modeNameText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("EASY_MODE", new string[0]);
        } else {
            modeIcon.GetComponent<IconController>().SetIcon(2495);
            modeNameText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("BEGINNER_MODE", new string[0]);
        }
    }

    /// <summary>
    /// Static and side-effecting: it recomputes the level from scratch and stores it in
    /// m_hardCoreModelevel before returning it.
    /// </summary>
    public static int GetHardCoreModeLevel() {
        // Reset first so repeated calls do not accumulate.
        Hospital.Instance.m_state.m_hardCoreModelevel = 0;
        // An option counts once whether its "All" or "Controlled" flag is set. For example,
        // diagnose "All" plus pulsing "Controlled" gives level 2, which is MEDIUM_MODE.
        if (Hospital.Instance.m_state.m_diagnosePercentageAll || Hospital.Instance.m_state.m_diagnosePercentageControlled) {
            Hospital.Instance.m_state.m_hardCoreModelevel++;
        }
        if (Hospital.Instance.m_state.m_hiddenSymptomNumberAll || Hospital.Instance.m_state.m_hiddenSymptomNumberControlled) {
            Hospital.Instance.m_state.m_hardCoreModelevel++;
        }
        if (Hospital.Instance.m_state.m_pulsingHiddenSymptomAll || Hospital.Instance.m_state.m_pulsingHiddenSymptomControlled) {
            Hospital.Instance.m_state.m_hardCoreModelevel++;
        }
        return Hospital.Instance.m_state.m_hardCoreModelevel;
    }
}
