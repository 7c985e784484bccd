using System;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J08, J33, J41 with the doctor mode DLC's data: its character filters, the character editor, the
// hard-core mode and its own levels. No such data ships: an addon written into the test's own temp
// copy of StreamingAssets, in its own AppDomain (the database is read once per process).
public class DocModeTests
{
    static readonly string[] sm_filters = { "CRITICAL", "WAITING_FOR_TRT", "WAITING_FOR_EXM", "NO_DIAGNOSIS", "CONTROLLED", "PROFIT", "HAZARD", "SATISFACTION" };

    static readonly string[] sm_addon =
    {
        "Addons/DocMode/Database/DocMode.xml",
        "<GameDBTweakableInt ID=\"DLC_DOC_MODE_MODE_ENABLED\"><Value>1</Value></GameDBTweakableInt><GameDBAchievement ID=\"DLC_ACHIEVEMENT_SPECIALIST_MODE\"/>"
        // Each filter its own colour (blue rising with its index); the hazard and satisfaction ones colour on a spectrum.
        + string.Concat(sm_filters.Select((f, i) => "<GameDBCharacterFilter ID=\"CHAR_FILTER_" + f + "\"><Color><R>255</R><G>0</G><B>" + (i * 32) + "</B></Color>"
            + (f == "HAZARD" || f == "SATISFACTION" ? "<ColorSpectrum>true</ColorSpectrum>" : "") + "</GameDBCharacterFilter>"))
    };

    static void Click(GameObject button)
    {
        button.GetComponent<Button>().onClick.Invoke();
    }

    // The tint the renderer last gave the character.
    static Color Tint(Entity character)
    {
        GameObject body = GameObjectManager.Instance.m_entities.First(e => e.Value == character).Key;
        return body.GetComponent<MeshRenderer>().material.GetColor("_ColorTint");
    }

    // J41: in doctor mode the filter panel's buttons switch each filter on and off; a patient who waits
    // for his examinations without a diagnosis, controlled by the player, takes the colour of each filter
    // he matches (the spectrum of his hazard and satisfaction for those two), and is left white by the
    // filters he does not match (not critical, no treatment planned, nothing paid yet), as the doctor is by all.
    [Fact]
    public void EachCharacterFilterColoursTheCharactersItMatches()
    {
        DatabaseTests.Isolated(() =>
        {
            HelicopterTests.BootWithAddon(sm_addon);
            SandboxTests.RunLogged(Filters);
        });
    }

    // The clinic's first patient who waits (received, not examined), in doctor mode (F5), his panel open.
    static BehaviorPatient StartInDoctorMode(out Entity doctor)
    {
        PatientVisitTests.StartWithClinic(out doctor);
        EngineLoop.FrameStep = 0.1f;
        BehaviorPatient patient = null;
        Assert.True(EngineLoop.RunUntil(() =>
        {
            patient = Hospital.Instance.m_characters.Select(c => c.GetComponent<BehaviorPatient>())
                .FirstOrDefault(p => p != null && p.m_state.m_patientState == PatientState.WaitingSitting);
            return patient != null;
        }, 2000));
        StaffingTests.Press(KeyCode.F5);
        CharacterPanelController.Instance.gameObject.SetActive(true);
        CharacterPanelController.Instance.Character = patient.m_entity;
        EngineLoop.RunFrames(2);
        return patient;
    }

    static CharacterFilterController FilterPanel()
    {
        return (CharacterFilterController)UnityEngine.Object.FindObjectsOfType(typeof(CharacterFilterController))[0];
    }

    static void Filters()
    {
        Entity doctor;
        BehaviorPatient patient = StartInDoctorMode(out doctor);
        CharacterFilterController filters = FilterPanel();
        Assert.True(filters.gameObject.activeInHierarchy);
        Click(CharacterPanelController.Instance.m_patientPanel.GetComponent<CharacterPanelPatientPanelController>().m_buttonPatientControlPlayer);
        // The camera follows him (nothing off screen is drawn).
        CharacterPanelController.Instance.m_buttonFollow.GetComponent<IconButtonController>().OnClick();

        for (int i = 0; i < sm_filters.Length; i++)
        {
            Button button = filters.GetComponentsInChildren<Button>()[i];
            Click(button.gameObject);
            EngineLoop.RunFrames(3);
            Color tint = Tint(patient.m_entity);
            string filter = sm_filters[i];
            if (filter == "WAITING_FOR_EXM" || filter == "NO_DIAGNOSIS" || filter == "CONTROLLED")
                Assert.Equal(new Color(255 / 256f, 0, i * 32 / 256f, tint.a), tint);
            else if (filter == "HAZARD")
                // His cold's hazard is medium, two thirds of the way from none to high: two thirds red.
                Assert.True(Math.Abs(tint.r - 2 / 3f) < 0.01f && Math.Abs(tint.g - 1 / 3f) < 0.01f && tint.b == 0, filter + " " + tint);
            else if (filter == "SATISFACTION")
                Assert.True(tint.b == 0 && tint.r + tint.g > 0.99f && tint.r + tint.g < 1.01f, filter + " " + tint);
            else
                Assert.True(tint.r == 1 && tint.g == 1 && tint.b == 1, filter + " " + tint);
            Assert.True(Tint(doctor).r == 1 && Tint(doctor).g == 1 && Tint(doctor).b == 1, filter + " doctor " + Tint(doctor));
            Assert.True(CharacterFilterManager.sm_instance.m_filterStates[Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_" + filter)]);
            Click(button.gameObject);
        }
        Assert.DoesNotContain(true, CharacterFilterManager.sm_instance.m_filterStates.Values);
        SandboxTests.ExitToMenu();
    }

    // J33 with the DLC: the hiring panel's character editor button opens the editor on the kind of
    // employee the panel shows (its doctors), and the editor follows the panel to its nurses.
    [Fact]
    public void TheHiringPanelsCharacterEditorFollowsItsCandidates()
    {
        DatabaseTests.Isolated(() =>
        {
            HelicopterTests.BootWithAddon(sm_addon);
            SandboxTests.RunLogged(Editor);
        });
    }

    static void Editor()
    {
        TileObject desk;
        StaffingTests.StartWithOffice(out desk);
        HiringPanelController hiring = StaffingTests.OpenHiring();
        Assert.False(hiring.m_characterEditorPanel.activeSelf);
        hiring.m_characterEditorButton.GetComponentInChildren<IconButtonController>().OnClick();
        Assert.True(hiring.m_characterEditorPanel.activeSelf);
        Assert.Equal(SolrelixTypes.CharacterDoctor, CharacterEditorController.Instance.m_characterType);
        // The panel turned to nurses, as a workspace's nurse slot turns it.
        hiring.SetCharacterType(SolrelixTypes.CharacterNurse, IconManager.ICON_NURSE_MANAGEMENT - 4, "Nurse");
        EngineLoop.RunFrame();
        Assert.Equal(SolrelixTypes.CharacterNurse, CharacterEditorController.Instance.m_characterType);
        SandboxTests.ExitToMenu();
    }

    // J41: the hard-core mode panel, opened from the doctor mode panel, switches on its three options for
    // all patients: the waiting patient's panel no longer counts his hidden symptom, the critical filter
    // (its hidden symptoms no longer pulse) can no longer be switched on, the mode reads its hardest level
    // and unlocks the specialist achievement. An option's variant for the controlled patients only clears
    // its variant for all.
    [Fact]
    public void HardCoreModeHidesWhatThePlayerKnowsOfHisPatients()
    {
        DatabaseTests.Isolated(() =>
        {
            HelicopterTests.BootWithAddon(sm_addon);
            SandboxTests.RunLogged(HardCore);
        });
    }

    static void HardCore()
    {
        Entity doctor;
        StartInDoctorMode(out doctor);
        Text hidden = CharacterPanelController.Instance.m_patientPanel.GetComponent<CharacterPanelPatientPanelController>().m_symptomsPanel.GetComponent<SegmentController>().GetItemComponent<Text>(0);
        Assert.StartsWith("1 ", hidden.text);
        GameDBAchievement specialist = Database.Instance.GetEntry<GameDBAchievement>("DLC_ACHIEVEMENT_SPECIALIST_MODE");
        Assert.False(AchievementManager.Instance.IsAchievementUnlocked(specialist));

        DoctorModePanelController doctorMode = GameModePanelController.Instance.m_panelDoctorMode.GetComponent<DoctorModePanelController>();
        Click(doctorMode.m_hardCoreModeButton);
        EngineLoop.RunFrame();
        HardCoreModePanelController hardCore = doctorMode.m_hardCoreModePanel.GetComponent<HardCoreModePanelController>();
        Assert.True(hardCore.gameObject.activeSelf);
        Click(hardCore.m_diagnosePercentageButtonAll);
        Click(hardCore.m_hiddenSymptomNumberButtonAll);
        Click(hardCore.m_pulsingHiddenSymptomButtonAll);
        EngineLoop.RunFrames(2);
        Assert.Equal(3, HardCoreModePanelController.GetHardCoreModeLevel());
        Assert.EndsWith("HARDCORE_MODE", doctorMode.m_textHardCoreModeName.GetComponent<Text>().text);
        Assert.True(AchievementManager.Instance.IsAchievementUnlocked(specialist));
        Assert.StartsWith("? ", hidden.text);
        GameDBCharacterFilter critical = Database.Instance.GetEntry<GameDBCharacterFilter>("CHAR_FILTER_CRITICAL");
        Click(FilterPanel().GetComponentsInChildren<Button>()[0].gameObject);
        Assert.False(CharacterFilterManager.sm_instance.m_filterStates[critical]);

        Click(hardCore.m_hiddenSymptomNumberButtonControlled);
        Assert.False(Hospital.Instance.m_state.m_hiddenSymptomNumberAll);
        Assert.True(Hospital.Instance.m_state.m_hiddenSymptomNumberControlled);
        // The waiting patient is the doctors', not the player's: his count shows again.
        EngineLoop.RunFrames(2);
        Assert.StartsWith("1 ", hidden.text);
        Assert.Equal(3, HardCoreModePanelController.GetHardCoreModeLevel());
        Click(hardCore.m_closeButton);
        Assert.False(hardCore.gameObject.activeSelf);
        SandboxTests.ExitToMenu();
    }
}
