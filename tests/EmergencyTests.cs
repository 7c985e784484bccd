using System;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J36's ICU and stabilization, on the shipped data, behind the launch check.
public class EmergencyTests
{
    // The ICU department beside the ward: an intensive care unit with the given bed and a
    // stretcher, a nurses' station and an on-call room, a nurse and a doctor on both shifts.
    internal static Department BuildIcu(string bed, Direction direction)
    {
        Department icu = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"));
        Hospital.Instance.SelectDepartment(icu);
        // Ground up to the building from the lot's corner (the parking spot included), the ICU's
        // ground and foundations beside it: the navigation grid the stretcher is searched on
        // grows from the corner over tiles with ground.
        MapEditorController.sm_instance.FillFloor(new Vector2i(0, 4), new Vector2i(7, 26), Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS"), true);
        MapEditorController.sm_instance.FillFloor(new Vector2i(8, 19), new Vector2i(32, 26), Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS"));
        MapEditorController.sm_instance.FillFoundations(Hospital.Instance.GetGroundFloor(), new Vector2i(10, 16), new Vector2i(30, 24), true);
        PatientVisitTests.Room("ROOM_TYPE_INTENSIVE_CARE_UNIT", 12, 18, 17, 22);
        PatientVisitTests.Room("ROOM_TYPE_NURSES_STATION", 19, 18, 21, 22);
        PatientVisitTests.Room("ROOM_TYPE_ON_CALL_ROOM", 23, 18, 26, 22);
        PatientVisitTests.Object(bed, 13, 20, direction);
        PatientVisitTests.Object("COMPOSITE_OBJECT_STRETCHER", 16, 19, Direction.SW);
        PatientVisitTests.Object("OBJECT_NURSES_DESK", 20, 19, Direction.SW);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 24, 20, Direction.SW);
        AvailableCharacters candidates = HiringManager.Instance.m_availableCharacters[icu.GetDepartmentType()];
        PatientVisitTests.Hire(icu, candidates.m_availableSpecialistNurses, 20, 20);
        PatientVisitTests.Hire(icu, candidates.m_availableNormalDoctors, 25, 20);
        HiringManager.Instance.m_shift = Shift.NIGHT;
        PatientVisitTests.Hire(icu, candidates.m_availableSpecialistNurses, 20, 20);
        PatientVisitTests.Hire(icu, candidates.m_availableNormalDoctors, 25, 20);
        HiringManager.Instance.m_shift = Shift.DAY;
        return icu;
    }

    // J36: beside the internal medicine ward (CareTests.StartWithWard), the ICU department: an
    // intensive care unit with a bed and a stretcher, a nurses' station and an on-call room, a nurse
    // and a doctor on both shifts. The player takes control of a patient in the ward's bed and sends
    // him to the ICU from his panel: a nurse carries him on the stretcher to the ICU's bed, where
    // the ICU's doctor stabilizes him.
    [Fact]
    public void AWardPatientSentToTheIcuIsStabilizedAtTheBed()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(() =>
        {
            Entity wardNurse;
            CareTests.StartWithWard(out wardNurse, seed: 1);
            Department icu = BuildIcu("COMPOSITE_OBJECT_HOSPITAL_BED", Direction.SW);
            Assert.True(icu.AcceptsInpatients());

            EngineLoop.FrameStep = 0.1f;
            GameTimeController.Instance.OnGameSpeedFastest();
            HospitalizationComponent stay = null;
            Assert.True(SandboxTests.RunUntil(() =>
            {
                stay = Hospital.Instance.m_characters.Select(c => c.GetComponent<HospitalizationComponent>())
                    .FirstOrDefault(h => h != null && h.m_state.m_hospitalizationState == HospitalizationState.InBed);
                return stay != null;
            }, 2000));
            BehaviorPatient patient = stay.m_entity.GetComponent<BehaviorPatient>();
            StaffingTests.Press(KeyCode.Escape);
            StaffingTests.ClickCharacter(patient.m_entity);
            CharacterPanelPatientPanelController panel = CharacterPanelController.Instance.m_patientPanel.GetComponent<CharacterPanelPatientPanelController>();
            panel.m_buttonPatientControlPlayer.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
            // A hospitalized patient's planner offers the ICU, available with the ICU's free bed and staff.
            FakeMap<GameDBTreatment, ProcedureSceneAvailability> treatments = patient.GetComponent<ProcedureComponent>().GetAllTreatmentsForMedicalCondition(patient.m_state.m_medicalCondition, TreatmentPlanningMode.ALL_SYMPTOMS);
            int icuIndex = treatments.m_keys.FindIndex(t => t.DatabaseID.ToString() == "TRT_HOSPITALIZATION_ICU");
            Assert.True(ProcedureScene.IsProcedureAvailable(treatments.m_values[icuIndex]));
            panel.m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Button>(icuIndex).onClick.Invoke();
            Assert.True(patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.HasPlannedTreatment(Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU")));

            var seen = new System.Collections.Generic.HashSet<HospitalizationState>();
            Assert.True(SandboxTests.RunUntil(() =>
            {
                seen.Add(stay.m_state.m_hospitalizationState);
                return seen.Contains(HospitalizationState.BeingStabilized) && stay.m_state.m_hospitalizationState == HospitalizationState.InBed;
            }, 1000));
            Assert.Subset(seen, new System.Collections.Generic.HashSet<HospitalizationState> { HospitalizationState.BeingTransportedBackToRoom, HospitalizationState.WaitingForStabilization });
            Assert.Equal("DPT_ICU", patient.GetDepartment().GetDepartmentType().DatabaseID.ToString());
            Assert.Equal("ROOM_TYPE_INTENSIVE_CARE_UNIT", MapScriptInterface.Instance.GetRoomAt(stay.m_state.m_bed.GetEntity().m_state.m_position, 0).m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString());
            Assert.False(stay.m_state.m_icuStabilization);
            Assert.Equal(1, icu.m_departmentPersistentData.m_todaysStatistics.m_stabilizations);
            Assert.True(stay.IsInOwnBed());
            // The doctor's access tile at the bed is free again once the stabilization is done.
            TileObject icuBed = stay.m_state.m_bed.GetEntity();
            Assert.True(Hospital.Instance.m_floors[icuBed.GetFloorIndex()].m_mapPersistentData.m_tiles[icuBed.GetAccessTile(0).m_x, icuBed.GetAccessTile(0).m_y].m_user == null);
            SandboxTests.ExitToMenu();
        }));
    }

    // The ICU's key pressed twice opens its department card, which shows the hospital's
    // ICU anesthesiologists (averaged over the departments that need them) frame after frame.
    [Fact]
    public void TheIcuCardOpensOnItsKeyPressedTwice()
    {
        SandboxTests.RunLogged(() =>
        {
            SandboxTests.StartAndLoad(SandboxTests.OpenSandboxChooser());
            Department icu = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"));
            StaffingTests.Press(KeyCode.Alpha1 + Hospital.Instance.m_departments.IndexOf(icu));
            StaffingTests.Press(KeyCode.Alpha1 + Hospital.Instance.m_departments.IndexOf(icu));
            EngineLoop.RunFrames(5);
            DepartmentManagementLogisticsHybridController card = MapEditorUIController.Instance.m_logisticsPanel.GetComponent<DepartmentManagementLogisticsHybridController>();
            Assert.True(card.gameObject.activeInHierarchy);
            Assert.Equal(icu, Hospital.Instance.GetActiveDepartment());
            Assert.Equal(0, EngineLoop.ExceptionCount);
            SandboxTests.ExitToMenu();
        });
    }
}
