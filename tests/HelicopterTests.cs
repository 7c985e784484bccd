using System;
using System.Collections.Generic;
using System.IO;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J38 with the traumatology DLC's data: the helicopter (a composite tagged "helicopter", its calls
// chosen only while DLC_TRAUMATOLOGY_ENABLED is in the database) flies out for the day's immobile
// patient whose condition is tagged "helicopter" with a high hazard, comes back with him, and its
// paramedic pushes him on a stretcher to the ward. No such data ships: an addon written into the
// test's own temp copy of StreamingAssets, in its own AppDomain (the database is read once per process).
public class HelicopterTests
{
    const string Silence = "<AudioClips><AudioClip>Audio/silence.wav</AudioClip></AudioClips><SoundBusRef>SOUND_BUS_DEFAULT</SoundBusRef>";

    static readonly string[] sm_addon =
    {
        "Addons/Trauma/Database/Trauma.xml",
        "<GameDBTweakableInt ID=\"DLC_TRAUMATOLOGY_ENABLED\"><Value>1</Value></GameDBTweakableInt><GameDBDepartment ID=\"DPT_TRAUMATOLOGY_DEPARTMENT\"/>"
        + "<GameDBTweakableFloat ID=\"HELICOPTER_MISSION_TIME_HOURS\"><Value>1</Value></GameDBTweakableFloat>"
        + "<GameDBTweakableFloat ID=\"HELICOPTER_EVENT_MISSION_TIME_HOURS\"><Value>1</Value></GameDBTweakableFloat>"
        + "<GameDBSoundEvent ID=\"SFX_HELICOPTER_TAKEOFF_UI\">" + Silence + "</GameDBSoundEvent>"
        + "<GameDBSoundEvent ID=\"SFX_HELICOPTER_DISTANT\">" + Silence + "</GameDBSoundEvent>"
        // Part 0 plays the take-off and landing, part 1 the rotors' loop.
        + "<GameDBObject ID=\"OBJECT_DLC_HELICOPTER_01\"><TextureRef>ASSET_TEX_OBJECTS_SMALL</TextureRef><Placement>OUTDOORS</Placement>"
        + "<SoundEventUseStartRef>SFX_HELICOPTER_DISTANT</SoundEventUseStartRef><SoundEventUseLoopRef>SFX_HELICOPTER_DISTANT</SoundEventUseLoopRef><SoundEventUseEndRef>SFX_HELICOPTER_DISTANT</SoundEventUseEndRef>"
        + "<Tags><Tag>helicopter</Tag></Tags></GameDBObject>"
        + "<GameDBCompositeObject ID=\"COMPOSITE_OBJECT_DLC_HELICOPTER_01\"><Parts>"
        + "<GameDBCompositeObjectPart><TileOffset><m_x>0</m_x><m_y>0</m_y></TileOffset><ObjectRef>OBJECT_DLC_HELICOPTER_01</ObjectRef></GameDBCompositeObjectPart>"
        + "<GameDBCompositeObjectPart><TileOffset><m_x>1</m_x><m_y>0</m_y></TileOffset><ObjectRef>OBJECT_DLC_HELICOPTER_01</ObjectRef></GameDBCompositeObjectPart>"
        + "</Parts><Cost>50000</Cost><Tags><Tag>helicopter</Tag><Tag>ui_ambulances</Tag></Tags></GameDBCompositeObject>"
        // The condition a helicopter brings: high hazard, immobile, internal medicine's ward takes it.
        + "<GameDBSymptom ID=\"SYM_DLC_POLYTRAUMA\"><DepartmentRef>DPT_INTERNAL_MEDICINE_DEPARTMENT</DepartmentRef><Hazard>High</Hazard><Visible>true</Visible><PatientComplains>true</PatientComplains><IsMainSymptom>true</IsMainSymptom><PatientMobility>IMOBILE</PatientMobility>"
        + "<Examinations><ExaminationRef>EXM_INTERVIEW</ExaminationRef></Examinations><Treatments><TreatmentRef>TRT_WARD_PILLS</TreatmentRef></Treatments></GameDBSymptom>"
        + "<GameDBMedicalCondition ID=\"DIA_DLC_POLYTRAUMA\"><Duration>3</Duration><Symptoms><GameDBSymptomRules><ProbabilityPercent>100</ProbabilityPercent><GameDBSymptomRef>SYM_DLC_POLYTRAUMA</GameDBSymptomRef></GameDBSymptomRules></Symptoms>"
        + "<Examinations><ExaminationRef>EXM_INTERVIEW</ExaminationRef></Examinations><Treatments><TreatmentRef>TRT_HOSPITALIZATION_NORMAL</TreatmentRef><TreatmentRef>TRT_WARD_PILLS</TreatmentRef></Treatments>"
        + "<OccurrenceRef>OCCURRENCE_COMMON</OccurrenceRef><DepartmentRef>DPT_INTERNAL_MEDICINE_DEPARTMENT</DepartmentRef><InsurancePayment>2000</InsurancePayment><DontSendToHDU>true</DontSendToHDU><Tags><Tag>helicopter</Tag></Tags></GameDBMedicalCondition>"
    };

    // Boots the title on a temp copy of the shipped data with the addon, in the test's own domain.
    internal static void BootWithAddon(string[] addon)
    {
        string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets");
        for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); !Directory.Exists(shipped); dir = dir.Parent)
        {
            shipped = Path.Combine(dir.Parent.FullName, "StreamingAssets");
        }
        foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
        {
            string copy = DatabaseTests.sm_root + file.Substring(shipped.Length);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        DatabaseTests.Boot(addon);
    }

    // The ward of the ambulance's test (its setup is private there): the clinic and internal
    // medicine's ward, the lot laid with grass, an emergency ward with a bed a stretcher reaches,
    // an ambulance (immobile patients come only to a hospital that has one), stopped so that its
    // patients do not take that bed first, and the helicopter.
    static Ambulance StartWithHelicopter()
    {
        Entity nurse;
        CareTests.StartWithWard(out nurse, seed: 4);
        GameDBFloorType grass = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS");
        MapEditorController.sm_instance.FillFloor(new Vector2i(0, 1), new Vector2i(95, 50), grass);
        MapEditorController.sm_instance.FillFloor(new Vector2i(4, 4), new Vector2i(5, 5), grass, true);
        Hospital.Instance.SelectDepartment(MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY")));
        MapEditorController.sm_instance.FillFoundations(Hospital.Instance.GetGroundFloor(), new Vector2i(32, 4), new Vector2i(40, 12), true);
        PatientVisitTests.Room("ROOM_TYPE_INPATIENT_WARD", 33, 6, 38, 10);
        PatientVisitTests.Object("COMPOSITE_OBJECT_HOSPITAL_BED_TRANSPORT", 35, 8, Direction.NW);
        ManagementTests.UnlockAmbulances();
        PatientVisitTests.Object("COMPOSITE_OBJECT_AMBULANCE_01", 4, 4, Direction.NE);
        AmbulanceManager.Instance.m_ambulances[0].SetStop(true);
        PatientVisitTests.Object("COMPOSITE_OBJECT_DLC_HELICOPTER_01", 45, 20, Direction.NE);
        Assert.Equal(1, AmbulanceManager.Instance.GetHelicopterCount());
        return AmbulanceManager.Instance.m_ambulances.Find(a => a.m_state.m_isHelicopter);
    }

    [Fact]
    public void AHelicopterBringsAHighHazardPatientToTheWard()
    {
        DatabaseTests.Isolated(() =>
        {
            BootWithAddon(sm_addon);
            SandboxTests.RunLogged(BringAPatient);
        });
    }

    static void BringAPatient()
    {
        Ambulance helicopter = StartWithHelicopter();
        var seen = new HashSet<AmbulanceState>();
        Entity brought = null;
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(SandboxTests.RunUntil(() =>
        {
            seen.Add(helicopter.m_state.m_state);
            if (helicopter.m_state.m_patient != null && helicopter.m_state.m_patient.GetEntity() != null)
                brought = helicopter.m_state.m_patient.GetEntity();
            // On the emergency ward an immobile patient is a trauma patient: in bed he waits for an on-call surgeon's stabilization (TraumaTests).
            return brought != null && brought.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.WaitingForStabilization;
        }, 4000), "helicopter states: " + string.Join(",", seen));
        Assert.Subset(seen, new HashSet<AmbulanceState> { AmbulanceState.PARKED, AmbulanceState.MOVING_OUT_FROM_MAP, AmbulanceState.OUT_ON_A_MISSION, AmbulanceState.COMING_BACK_WITH_PATIENT, AmbulanceState.COMING_BACK_WAITING_FOR_PARAMEDIC });
        BehaviorPatient patient = brought.GetComponent<BehaviorPatient>();
        Assert.Equal("DIA_DLC_POLYTRAUMA", patient.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.DatabaseID.ToString());
        Assert.Equal("DPT_EMERGENCY", patient.GetDepartment().GetDepartmentType().DatabaseID.ToString());
        Assert.True(brought.GetComponent<WalkComponent>().IsSittingOn(Hospital.Instance.GetGroundFloor().m_tileObjects[35, 8].m_centerObject));
        Assert.Equal(1, helicopter.m_state.m_callCount);
        Assert.True(SandboxTests.RunUntil(() => helicopter.m_state.m_state == AmbulanceState.PARKED, 500));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }

    [Fact]
    public void TheHelicoptersOwnDailyCapSendsItsPatientByAmbulance()
    {
        DatabaseTests.Isolated(() =>
        {
            BootWithAddon(sm_addon);
            SandboxTests.RunLogged(CallCap);
        });
    }

    // The ambulances' building category (the management panel's purchase button) places one
    // helicopter, a second is refused. A helicopter that has answered HELICOPTER_MAX_CALLS_PER_DAY
    // calls is passed over for a ground ambulance (whose own cap is not reached), but an event's
    // patient still gets it.
    static void CallCap()
    {
        AmbulanceTests.StartAndBuyAmbulance();
        PatientVisitTests.Object("COMPOSITE_OBJECT_DLC_HELICOPTER_01", 45, 20, Direction.NE);
        PatientVisitTests.Object("COMPOSITE_OBJECT_DLC_HELICOPTER_01", 50, 30, Direction.NE);
        Assert.Equal(1, AmbulanceManager.Instance.GetHelicopterCount());
        Ambulance ambulance = AmbulanceManager.Instance.m_ambulances.Find(a => !a.m_state.m_isHelicopter);
        Ambulance helicopter = AmbulanceManager.Instance.m_ambulances.Find(a => a.m_state.m_isHelicopter);

        int cap = Database.Instance.GetEntry<GameDBTweakableInt>("HELICOPTER_MAX_CALLS_PER_DAY").Value;
        helicopter.m_state.m_callCount = cap - 1;
        Assert.Same(helicopter, AmbulanceManager.Instance.GetFreeAmbulance(false, true));
        helicopter.m_state.m_callCount = cap;
        Assert.Same(ambulance, AmbulanceManager.Instance.GetFreeAmbulance(false, true));
        Assert.Same(helicopter, AmbulanceManager.Instance.GetFreeAmbulance(true, true));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        SandboxTests.ExitToMenu();
    }
}
