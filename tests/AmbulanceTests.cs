using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J38: an immobile patient is brought by the hospital's ambulance and its paramedic, on a
// stretcher, to the ward of the department that takes immobile patients (internal medicine).
public class AmbulanceTests
{
    // The clinic and internal medicine's ward (CareTests.StartWithWard) with a bed a stretcher
    // reaches; the lot laid with grass up to the ambulance's unloading row (the staff's room graph
    // grows over floored tiles only), the parking spot paved; an ambulance bought on it.
    static Ambulance StartWithAmbulance(out Department medicine)
    {
        Entity nurse;
        medicine = CareTests.StartWithWard(out nurse, seed: 6);
        GameDBFloorType grass = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS");
        MapEditorController.sm_instance.FillFloor(new Vector2i(0, 1), new Vector2i(95, 50), grass);
        MapEditorController.sm_instance.FillFloor(new Vector2i(4, 4), new Vector2i(5, 5), grass, true);
        // Ambulance patients come in through the emergency department: its ward with a bed.
        Hospital.Instance.SelectDepartment(MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY")));
        MapEditorController.sm_instance.FillFoundations(Hospital.Instance.GetGroundFloor(), new Vector2i(32, 4), new Vector2i(40, 12), true);
        PatientVisitTests.Room("ROOM_TYPE_INPATIENT_WARD", 33, 6, 38, 10);
        PatientVisitTests.Object("COMPOSITE_OBJECT_HOSPITAL_BED_TRANSPORT", 35, 8, Direction.NW);
        Assert.NotNull(Hospital.Instance.GetGroundFloor().m_tileObjects[35, 8].m_centerObject);
        ManagementTests.UnlockAmbulances();
        PatientVisitTests.Object("COMPOSITE_OBJECT_AMBULANCE_01", 4, 4, Direction.NE);
        Assert.Equal(1, AmbulanceManager.Instance.GetAmbulanceCount());
        return AmbulanceManager.Instance.m_ambulances[0];
    }

    [Fact]
    public void AnAmbulanceBringsAnImmobilePatientToTheWard()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(BringAPatient));
    }

    static void BringAPatient()
    {
        Department medicine;
        Ambulance ambulance = StartWithAmbulance(out medicine);
        Assert.True(medicine.AcceptsInpatients());

        // The day's immobile patient reserves the ambulance (a call); it drives out on its
        // mission, comes back to the unloading row, and its paramedic pushes the patient on a
        // stretcher to the emergency ward's bed.
        var seen = new HashSet<AmbulanceState>();
        Entity brought = null;
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(SandboxTests.RunUntil(() =>
        {
            seen.Add(ambulance.m_state.m_state);
            foreach (Entity c in Hospital.Instance.m_characters)
            {
                BehaviorPatient p = c.GetComponent<BehaviorPatient>();
                // On the emergency ward an immobile patient is a trauma patient: in bed he waits for an on-call surgeon's stabilization (TraumaTests).
                if (p != null && p.m_state.m_fromAmbulance && c.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.WaitingForStabilization)
                    brought = c;
            }
            return brought != null;
        }, 3000));
        Assert.Subset(seen, new HashSet<AmbulanceState> { AmbulanceState.OUT_ON_A_MISSION, AmbulanceState.COMING_BACK_WITH_PATIENT, AmbulanceState.COMING_BACK_WAITING_FOR_PARAMEDIC });
        BehaviorPatient patient = brought.GetComponent<BehaviorPatient>();
        Assert.Equal("DIA_HIP_FRACTURE", patient.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.DatabaseID.ToString());
        Assert.Equal("DPT_EMERGENCY", patient.GetDepartment().GetDepartmentType().DatabaseID.ToString());
        Assert.True(brought.GetComponent<WalkComponent>().IsSittingOn(Hospital.Instance.GetGroundFloor().m_tileObjects[35, 8].m_centerObject));
        Assert.Equal(1, ambulance.m_state.m_callCount);

        // The paramedic takes the stretcher back and the ambulance parks on its spot again.
        Entity paramedic = ambulance.m_state.m_paramedic.GetEntity();
        Assert.True(SandboxTests.RunUntil(() => ambulance.m_state.m_state == AmbulanceState.PARKED, 500));
        Assert.True(paramedic.GetComponent<BehaviorParamedic>().IsFree());
        Assert.DoesNotContain(Hospital.Instance.GetGroundFloor().m_compositeObjects, o => o.m_compositeObjectPersistentData.m_compositeObject.Entry.DatabaseID.ToString() == "COMPOSITE_OBJECT_STRETCHER");
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    // An all-unlocked sandbox game; the management panel's ambulances tab: its purchase button
    // opens the building tools' ambulance category, which places the ambulance on the lot.
    internal static void StartAndBuyAmbulance()
    {
        TitleScreenNewGameController chooser = SandboxTests.OpenSandboxChooser();
        chooser.m_configurationAllUnlockedButton.GetComponentInChildren<Button>().onClick.Invoke();
        SandboxTests.StartAndLoad(chooser);
        EngineLoop.RunFrames(2);
        HospitalManagementPanelController panel = HospitalManagementPanelController.Instance;
        panel.gameObject.SetActive(true);
        EngineLoop.RunFrames(2);
        panel.m_tabButtonAmbulances.GetComponent<Button>().onClick.Invoke();
        panel.m_buttonPurchaseAmbulances.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);
        Assert.Equal(BuildingModeCategories.AMBULANCES, BuildingPanelController.Instance.m_mainCategory);
        PatientVisitTests.Object("COMPOSITE_OBJECT_AMBULANCE_01", 4, 4, Direction.NE);
    }

    [Fact]
    public void TheDailyCallCapHoldsTheAmbulanceUntilTheNextDay()
    {
        SandboxTests.RunLogged(CallCap);
    }

    // An ambulance that has answered the day's AMBULANCE_MAX_CALLS_PER_DAY calls is not sent for
    // another patient, but an event's patients still get it; the next day's start resets the count.
    static void CallCap()
    {
        StartAndBuyAmbulance();
        MapEditorUIController.Instance.m_gameModePanel.GetComponent<GameModePanelController>().m_buttonGame.GetComponent<Button>().onClick.Invoke();
        Ambulance ambulance = AmbulanceManager.Instance.m_ambulances[0];
        int cap = Database.Instance.GetEntry<GameDBTweakableInt>("AMBULANCE_MAX_CALLS_PER_DAY").Value;
        ambulance.m_state.m_callCount = cap - 1;
        Assert.Same(ambulance, AmbulanceManager.Instance.GetFreeAmbulance(false, false));
        ambulance.m_state.m_callCount = cap;
        Assert.Null(AmbulanceManager.Instance.GetFreeAmbulance(false, false));
        Assert.Same(ambulance, AmbulanceManager.Instance.GetFreeAmbulance(true, false));

        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(EngineLoop.RunUntil(() => DayTime.Instance.GetDay() == 2, 3000));
        Assert.Equal(0, ambulance.m_state.m_callCount);
        Assert.Same(ambulance, AmbulanceManager.Instance.GetFreeAmbulance(false, false));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }
}
