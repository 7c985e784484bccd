using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
using Xunit;

// J36 surgery: a hospitalized patient whose treatment asks for surgery is taken to the operating
// theatre, operated on by the surgical team and returned to the ward, on the shipped data.
public class SurgeryTests
{
    // CareTests' ward of the department (its clinic in an office of the type given) plus an operating theatre with its table and equipment, a
    // stretcher, and the surgical team: a surgeon and an anesthesiologist in the on-call room (its
    // advanced-diagnosis doctor assists), two surgery nurses at the nurses' station.
    internal static Department StartWithTheatre(string department, string office, int seed)
    {
        Entity nurse;
        Department medicine = CareTests.StartWithWard(out nurse, department, office, seed: seed);
        Floor floor = Hospital.Instance.GetGroundFloor();
        // A second ward bed, so another patient of the ward does not keep the surgical patient out.
        PatientVisitTests.Object("COMPOSITE_OBJECT_HOSPITAL_BED", 16, 14, Direction.SW);
        // Grass over the lot's corner and the building's surroundings: the staff distance graph grows from the corner over floored tiles.
        MapEditorController.sm_instance.FillFloor(new Vector2i(0, 0), new Vector2i(40, 30), Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_GRASS"), true);
        MapEditorController.sm_instance.FillFoundations(floor, new Vector2i(10, 17), new Vector2i(23, 26), true);
        PatientVisitTests.Room("ROOM_TYPE_OPERATING_THEATRE", 12, 18, 21, 25);
        string[] equipment = { "OBJECT_SURGERY_SINK", "OBJECT_SURGERY_SINK", "OBJECT_SURGERY_SINK", "OBJECT_SCRUBS_SHELF", "OBJECT_SCRUBS_SHELF",
            "OBJECT_SCRUBS_SHELF", "OBJECT_WARMING_CABINET", "OBJECT_SURGERY_CABINET", "OBJECT_SURGERY_INSTRUMENTS", "OBJECT_ELECTROSURGICAL_UNIT",
            "OBJECT_SURGERY_STOOL", "OBJECT_ANESTHETIC_MACHINE", "OBJECT_DEFIBRILLATOR", "OBJECT_SUCTION_MACHINE" };
        for (int i = 0; i < equipment.Length; i++)
            PatientVisitTests.Object(equipment[i], 13 + i % 7, i < 7 ? 19 : 25, i < 7 ? Direction.SW : Direction.NE);
        // The ligation's monitor (SurgeryVariants.xml), which the other surgeries leave alone.
        PatientVisitTests.Object("OBJECT_ANGIO_VIEWER", 20, 19, Direction.SW);
        // The table, turned to SW as the player's R key turns it (the composite's check reads the turned orientation).
        MapEditorController.sm_instance.SetState(MapEditorState.PlacingObject, "COMPOSITE_OBJECT_OPERATING_TABLE");
        for (int i = 0; i < 3; i++)
            MapEditorController.sm_instance.Rotate90ClockWise();
        MapEditorUIController.Instance.m_objectPlacementPosition = new Vector2i(17, 21);
        MapEditorController.sm_instance.UpdateObject(Direction.SW);
        PatientVisitTests.Object("COMPOSITE_OBJECT_STRETCHER", 20, 21, Direction.SW);
        // The team's own desks: two in the on-call room, two at the nurses' station.
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 23, 13, Direction.SW);
        PatientVisitTests.Object("OBJECT_DOCTORS_DESK", 26, 13, Direction.SW);
        PatientVisitTests.Object("OBJECT_NURSES_DESK", 19, 13, Direction.SW);
        PatientVisitTests.Object("OBJECT_NURSES_DESK", 21, 13, Direction.SW);
        AvailableCharacters candidates = HiringManager.Instance.m_availableCharacters[medicine.GetDepartmentType()];
        PatientVisitTests.Hire(medicine, candidates.m_availableSurgeons, 23, 14);
        PatientVisitTests.Hire(medicine, candidates.m_availableAnesteziologists, 26, 14);
        PatientVisitTests.Hire(medicine, candidates.m_availableSurgeryNurses, 19, 14);
        PatientVisitTests.Hire(medicine, candidates.m_availableSurgeryNurses, 21, 14);
        return medicine;
    }

    [Fact]
    public void AnAdmittedPatientIsOperatedOnInTheTheatreAndReleased()
    {
        DatabaseTests.Isolated(() => SandboxTests.RunLogged(OperateAndRelease));
    }

    static void OperateAndRelease()
    {
        // The department's patients have appendicitis or hemorrhoids (SurgeryVariants.xml): a seed under which an appendicitis patient comes early.
        Department surgical = StartWithTheatre("DPT_GENERAL_SURGERY_DEPARTMENT", "ROOM_TYPE_GENERAL_SURGERY_OFFICE", 1);
        // The surgical team counts: a surgeon, an assistant, an anesthesiologist and surgery nurses.
        Assert.True(surgical.m_departmentPersistentData.m_departmentValidity.m_surgeryStaff);

        // An appendicitis patient is diagnosed in the office and admitted to the ward; the surgery
        // is reserved in the theatre, a transfer nurse wheels him there on the stretcher, the team
        // operates on the table (the department counts the surgery), he is wheeled back to a ward
        // bed and released.
        GameDBTreatment surgery = Database.Instance.GetEntry<GameDBTreatment>("TRT_APPENDECTOMY");
        var seen = new Dictionary<Entity, HashSet<HospitalizationState>>();
        Entity operated = null;
        EngineLoop.FrameStep = 0.1f;
        GameTimeController.Instance.OnGameSpeedFastest();
        Assert.True(SandboxTests.RunUntil(() =>
        {
            foreach (Entity c in Hospital.Instance.m_characters)
            {
                HospitalizationComponent h = c.GetComponent<HospitalizationComponent>();
                if (h == null)
                    continue;
                if (!seen.ContainsKey(c))
                    seen[c] = new HashSet<HospitalizationState>();
                seen[c].Add(h.m_state.m_hospitalizationState);
                if (c.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.HasFinishedTreatment(surgery) && h.m_state.m_hospitalizationState == HospitalizationState.Leaving)
                    operated = c;
            }
            return operated != null || EngineLoop.ExceptionCount > 0;
        }, 3000));
        Assert.Equal(0, EngineLoop.ExceptionCount);
        Assert.Superset(new HashSet<HospitalizationState> { HospitalizationState.InBed, HospitalizationState.BeingTransportedToTreatment,
            HospitalizationState.BeingTreated, HospitalizationState.BeingTransportedBackToRoom, HospitalizationState.Leaving }, seen[operated]);
        Assert.Equal("DIA_APPENDICITIS", operated.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString());
        Assert.NotEqual(0, surgical.m_departmentPersistentData.m_surgeries);
        // The theatre is no longer held for him (another patient's surgery may hold it).
        foreach (EntityIDPointer<Room> room in surgical.m_departmentPersistentData.m_rooms)
        {
            ProcedureScript holder = room.GetEntity().m_roomPersistentData.m_reservedByCharacter.GetEntity() as ProcedureScript;
            Assert.True(holder == null || holder.m_stateData.m_procedureScene.m_patient.GetEntity() != operated);
        }
        SandboxTests.ExitToMenu();
    }
}
