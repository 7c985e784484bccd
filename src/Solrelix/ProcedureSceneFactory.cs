/*
 * Builds a ProcedureScene that says whether a procedure can run for a patient now, and which
 * staff, room and equipment it would use. CreateProcedureScene first searches for doctors, nurses,
 * a lab specialist, generic medical staff and a janitor. It then looks for equipment using the
 * chosen EquipmentListRules. Each failed requirement ORs a reason flag into m_availability, and
 * the scene becomes AVAILABLE only if no flag was set. QUERY requests reuse one static scene, so
 * each QUERY call overwrites the scene that the previous one returned. The second
 * CreateProcedureScene overload takes explicitly chosen staff and only checks them, without
 * searching.
 */
using GLib;
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix
{
    /// <summary>
    /// Stateless apart from the shared query scene; every member is static.
    /// </summary>
    public class ProcedureSceneFactory
    {
        /// <summary>
        /// Shared by every QUERY call, so no caller may keep the returned scene across another
        /// QUERY call, and no two QUERY evaluations may be live at once.
        /// </summary>
        private static ProcedureScene m_queryScene = new ProcedureScene();

        /// <summary>
        /// Resets the shared scene's staff, room, availability and equipment slots before reuse, so
        /// a new query never sees picks left over from the previous one.
        /// </summary>
        private static ProcedureScene GetQueryScene()
        {
            m_queryScene.m_availability = ProcedureSceneAvailability.UNKNOWN;

            m_queryScene.m_doctor = null;
            m_queryScene.m_patient = null;
            m_queryScene.m_labSpecialist = null;
            m_queryScene.m_janitor = null;
            m_queryScene.m_nurse = null;
            m_queryScene.m_room = null;

            m_queryScene.m_doctors.Clear();
            m_queryScene.m_nurses.Clear();
            m_queryScene.m_indistinctEmployees.Clear();

            // Clears the first 20 equipment slots, the same count of items a query can fill
            // through AddObjectToScene before its bound check rejects more.
            for (int i = 0; i < 20; ++i)
                m_queryScene.m_equipment[i] = null;

            return m_queryScene;
        }

        /// <summary>
        /// Runs the checks in a fixed order: doctors, nurses, lab specialist, indistinct employees,
        /// janitor, the clinic-only tag, equipment, then the release of equipment marks and the
        /// final availability. Later steps read earlier results: equipment room selection uses
        /// validRoom from the doctor step and m_labSpecialist from the lab step. Failures do not
        /// stop the method; they accumulate as OR'd flags, so one scene can report, for example,
        /// both STAFF_BUSY and EQUIPMENT_UNAVAILABLE. staffSelectionRulesOverride replaces the
        /// procedure's own rule unless it is IGNORE.
        /// </summary>
        public static ProcedureScene CreateProcedureScene(GameDBProcedure procedure, Entity patient, Department department, Room patientRoom, AccessRights accessRights, ProcedureSceneType procedureSceneType, EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE, StaffSelectionRules staffSelectionRulesOverride = StaffSelectionRules.IGNORE)
        {
            // A QUERY only inspects availability, so it borrows the shared scene; any other type
            // gets a fresh scene it can keep.
            ProcedureScene procedureScene = procedureSceneType == ProcedureSceneType.QUERY ? GetQueryScene() : new ProcedureScene();

            procedureScene.m_availability = ProcedureSceneAvailability.UNKNOWN;

            Room validRoom = null;

            procedureScene.m_room = patientRoom;
            // An invalid patient room adds NO_ROOM, but the equipment room search further down
            // removes this flag if it finds another room that has all items.
            if (patientRoom != null && patientRoom.m_roomPersistentData.m_valid != RoomValidity.OK)
            {
                procedureScene.m_availability |= ProcedureSceneAvailability.NO_ROOM;
            }

            procedureScene.m_patient = patient;

            // Computed once here and reused for role choice, room tags and the lab role; the later
            // equipment step checks hospitalization again on its own.
            bool hospitalized =
                patient.GetComponent<HospitalizationComponent>() != null &&
                patient.GetComponent<HospitalizationComponent>().IsHospitalized();

            StaffSelectionRules staffSelectionRules = staffSelectionRulesOverride == StaffSelectionRules.IGNORE ? procedure.StaffSelectionRules : staffSelectionRulesOverride;

            // A null qualification list means no doctor is needed, so both doctor strategies are
            // skipped and the scene's doctor stays null.
            if (procedure.RequiredDoctorQualifications != null)
            {
                if (staffSelectionRules == StaffSelectionRules.REQUIRED_ROOM || staffSelectionRules == StaffSelectionRules.REQUIRED_ROOM_RANDOM)
                {
                    // A hospitalized patient is always matched against the hospitalization
                    // workspace tag, whatever tags the procedure asks for.
                    string[] roomTags = hospitalized ? new string[] { "hospitalization_workspace" } : procedure.RequiredRoomTags;

                    // True only when the patient is currently in a room whose type is the waiting
                    // room entry; a null patientRoom counts as not waiting.
                    bool waitingRoom =
                        patientRoom != null &&
                        patientRoom.m_roomPersistentData.m_roomType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_WAITING");

                    Entity nonWaitingDoctor = null;
                    Entity waitingDoctor = null;

                    GameDBEmployeeRole requiredRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_EXM_TRT");

                    // Trauma hospitalizations need a surgery-role doctor, but only while the
                    // patient is alive; a dead trauma patient keeps the examination/treatment
                    // role.
                    if (hospitalized && !patient.GetComponent<HospitalizationComponent>().m_state.m_dead && patient.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment() == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
                    {
                        requiredRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY");
                    }

                    // IgnoreRoles wins over both role choices above, so the searches accept any
                    // role.
                    if (procedure.IgnoreRoles)
                    {
                        requiredRole = null;
                    }

                    // In a waiting room the search is tied to that room rather than to room tags.
                    if (waitingRoom)
                    {
                        // Two searches run: one that accepts busy doctors (the false and null
                        // arguments) and one limited to free doctors who can take this patient.
                        // Both results are compared below to tell "busy" from "nobody qualified".
                        if (staffSelectionRules == StaffSelectionRules.REQUIRED_ROOM)
                        {
                            nonWaitingDoctor = MapScriptInterface.Instance.FindClosestDoctorWithQualification(
                                procedure.RequiredDoctorQualifications,
                                department,
                                patientRoom,
                                patient.GetComponent<WalkComponent>().GetCurrentTile(),
                                patient.GetComponent<WalkComponent>().Floor.m_floorIndex,
                                procedureScene,
                                false,
                                null,
                                requiredRole);

                            waitingDoctor = MapScriptInterface.Instance.FindClosestFreeDoctorWithQualification(
                                procedure.RequiredDoctorQualifications,
                                department,
                                patientRoom,
                                patient.GetComponent<WalkComponent>().GetCurrentTile(),
                                patient.GetComponent<WalkComponent>().Floor.m_floorIndex,
                                procedureScene,
                                patient,
                                requiredRole);
                        }
                        else if (staffSelectionRules == StaffSelectionRules.REQUIRED_ROOM_RANDOM)
                        {
                            // The random variant uses the same pair of flags: false for any
                            // doctor, true with the patient for one that is free.
                            nonWaitingDoctor = MapScriptInterface.Instance.FindRandomClinicDoctorWithQualification(
                              procedure.RequiredDoctorQualifications,
                              department,
                              patientRoom,
                              procedureScene,
                              false,
                              null,
                              requiredRole);

                            waitingDoctor = MapScriptInterface.Instance.FindRandomClinicDoctorWithQualification(
                              procedure.RequiredDoctorQualifications,
                              department,
                              patientRoom,
                              procedureScene,
                              true,
                              patient,
                              requiredRole);
                        }
                    }
                    else
                    {
                        // Outside a waiting room, the search is by room tags rather than by the
                        // patient's room. The tags are either the workspace tag or the procedure's
                        // RequiredRoomTags.
                        nonWaitingDoctor = MapScriptInterface.Instance.FindClosestDoctorWithQualification(
                                procedure.RequiredDoctorQualifications,
                                department,
                                roomTags,
                                patient.GetComponent<WalkComponent>().GetCurrentTile(),
                                patient.GetComponent<WalkComponent>().Floor.m_floorIndex,
                                procedureScene,
                                false,
                                null,
                                requiredRole);

                        waitingDoctor = MapScriptInterface.Instance.FindClosestFreeDoctorWithQualification(
                            procedure.RequiredDoctorQualifications,
                            department,
                            roomTags,
                            patient.GetComponent<WalkComponent>().GetCurrentTile(),
                            patient.GetComponent<WalkComponent>().Floor.m_floorIndex,
                            procedureScene,
                            patient,
                            requiredRole);
                    }

                    // A free doctor is taken. If only a busy one exists the scene is STAFF_BUSY
                    // with no doctor. If there is neither, it is STAFF_UNAVAILABLE.
                    if (waitingDoctor != null)
                    {
                        procedureScene.Doctor = waitingDoctor;
                    }
                    else if (nonWaitingDoctor != null)
                    {
                        procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_BUSY;
                    }
                    else
                    {
                        // The editor-only debug list records just the first required
                        // qualification, even when several are listed.
                        if (Application.isEditor)
                            procedureScene.m_DEBUGmissingSkills.Add(procedure.RequiredDoctorQualifications[0].Entry);
                        procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_UNAVAILABLE;
                    }
                }
                else if (staffSelectionRules == StaffSelectionRules.DEFAULT_ROOMS || staffSelectionRules == StaffSelectionRules.REQUIRED_ROOM_OR_DEFAULT_ROOM)
                {
                    // Falls back to the workspace tag in four cases: under DEFAULT_ROOMS, when the
                    // procedure has no room tags, when its tag list is empty, or when the patient
                    // is hospitalized. Only REQUIRED_ROOM_OR_DEFAULT_ROOM with a non-empty tag
                    // list and a non-hospitalized patient uses the procedure's tags.
                    string[] roomTags = staffSelectionRules == StaffSelectionRules.DEFAULT_ROOMS || procedure.RequiredRoomTags == null || procedure.RequiredRoomTags.Length == 0 || hospitalized ? new string[] { "hospitalization_workspace" } : procedure.RequiredRoomTags;
                    GameDBDepartment defaultDepartment = (GameDBDepartment)Database.Instance.GetEntry<GameDBDepartment>("DPT_DEFAULT");

                    // A room is looked up only for procedures with more than one doctor
                    // qualification; the equipment step later uses it as a fallback room.
                    validRoom = procedure.RequiredDoctorQualifications.Length > 1 ? MapScriptInterface.Instance.FindValidRoomWithTags(roomTags, department) : null;

                    int index = 0;
                    // Every qualification needs its own doctor, and index selects the matching
                    // entry in RequiredDoctorRoles and FallbackDoctorDepartments. Both arrays,
                    // when present, must be at least as long as the qualification list.
                    foreach (DatabaseEntryRef<GameDBSkill> qualification in procedure.RequiredDoctorQualifications)
                    {
                        // Each individual doctor (this assumes that there is only one doctor)
                        GameDBEmployeeRole requiredRole = procedure.RequiredDoctorRoles == null ? Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_EXM_TRT") : procedure.RequiredDoctorRoles[index].Entry;

                        // The surgery override applies only when the procedure gives no explicit
                        // roles, and here it does not check whether the patient is dead.
                        if (hospitalized && procedure.RequiredDoctorRoles == null && patient.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment() == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
                        {
                            requiredRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY");
                        }

                        if (procedure.IgnoreRoles)
                        {
                            requiredRole = null;
                        }

                        Entity doctor = MapScriptInterface.Instance.FindClosestFreeDoctorWithQualification(
                            new DatabaseEntryRef<GameDBSkill>[] { qualification },
                            department,
                            roomTags,
                            patient.GetComponent<WalkComponent>().GetCurrentTile(),
                            patient.GetComponent<WalkComponent>().Floor.m_floorIndex,
                            procedureScene,
                            patient,
                            requiredRole);

                        // A fallback department is tried only when the procedure lists one and it
                        // is not the default department. GetDepartmentOfType may return null, in
                        // which case the fallback is skipped.
                        if (doctor == null && procedure.FallbackDoctorDepartments != null && procedure.FallbackDoctorDepartments[index].Entry != defaultDepartment)
                        {
                            Department fallbackDoctorDepartment = MapScriptInterface.Instance.GetDepartmentOfType(procedure.FallbackDoctorDepartments[index]);
                            if (fallbackDoctorDepartment != null)
                            {
                                doctor = MapScriptInterface.Instance.FindClosestFreeDoctorWithQualification(
                                    new DatabaseEntryRef<GameDBSkill>[] { qualification },
                                    fallbackDoctorDepartment,
                                    roomTags,
                                    patient.GetComponent<WalkComponent>().GetCurrentTile(),
                                    patient.GetComponent<WalkComponent>().Floor.m_floorIndex,
                                    procedureScene,
                                    patient,
                                    requiredRole);
                            }
                        }

                        // Example with qualifications [A, B]: a free doctor for A is added and
                        // index becomes 1. If B has no free doctor but a busy one exists,
                        // STAFF_BUSY is set, the loop breaks, and m_doctors holds only A's doctor.
                        if (doctor != null)
                        {
                            procedureScene.m_doctors.Add(doctor);
                        }
                        else
                        {
                            // No free doctor anywhere, so this checks whether a qualified doctor
                            // exists at all, busy or not, first in the patient's department.
                            Entity busyDoctor = MapScriptInterface.Instance.FindClosestDoctorWithQualification(
                                new DatabaseEntryRef<GameDBSkill>[] { qualification },
                                department,
                                roomTags,
                                patient.GetComponent<WalkComponent>().GetCurrentTile(),
                                patient.GetComponent<WalkComponent>().Floor.m_floorIndex,
                                procedureScene,
                                false,
                                null,
                                requiredRole);

                            if (busyDoctor != null)
                            {
                                procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_BUSY;
                            }
                            else
                            {
                                // The busy search repeats in the fallback department under the
                                // same conditions as the free fallback above.
                                if (procedure.FallbackDoctorDepartments != null && procedure.FallbackDoctorDepartments[index].Entry != defaultDepartment)
                                {
                                    Department fallbackDoctorDepartment = MapScriptInterface.Instance.GetDepartmentOfType(procedure.FallbackDoctorDepartments[index]);
                                    if (fallbackDoctorDepartment != null)
                                    {
                                        busyDoctor = MapScriptInterface.Instance.FindClosestDoctorWithQualification(
                                            new DatabaseEntryRef<GameDBSkill>[] { qualification },
                                            fallbackDoctorDepartment,
                                            roomTags,
                                            patient.GetComponent<WalkComponent>().GetCurrentTile(),
                                            patient.GetComponent<WalkComponent>().Floor.m_floorIndex,
                                            procedureScene,
                                            false,
                                            null,
                                            requiredRole);
                                    }
                                }
                                if (busyDoctor != null)
                                {
                                    procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_BUSY;
                                }
                                else
                                {
                                    if (Application.isEditor)
                                        procedureScene.m_DEBUGmissingSkills.Add(qualification.Entry);
                                    procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_UNAVAILABLE;
                                }
                            }
                            // Stops at the first qualification without a free doctor, so later
                            // qualifications are never searched and their flags never set.
                            break;
                        }
                        ++index;
                    }
                }
            }

            // Nurses are needed only for a non-empty qualification list; null and empty lists both
            // skip this block.
            if (procedure.RequiredNurseQualifications != null && procedure.RequiredNurseQualifications.Length > 0)
            {
                // The search room type is the nurses' station unless the rule is not DEFAULT_ROOMS
                // and the procedure names room types. In that case only the first required room
                // type is used.
                GameDBRoomType roomType = staffSelectionRules == StaffSelectionRules.DEFAULT_ROOMS || procedure.RequiredRoomTypes == null || procedure.RequiredRoomTypes.Length == 0 ? Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION") : procedure.RequiredRoomTypes[0].Entry;

                int index = 0;
                foreach (DatabaseEntryRef<GameDBSkill> qualification in procedure.RequiredNurseQualifications)
                {
                    // index pairs each qualification with RequiredNurseRoles, so that array must
                    // be at least as long when present; the default role is patient care.
                    GameDBEmployeeRole requiredRole = procedure.RequiredNurseRoles == null ? Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_PATIENT_CARE") : procedure.RequiredNurseRoles[index].Entry;

                    if (procedure.IgnoreRoles)
                    {
                        requiredRole = null;
                    }

                    // Each individual nurse
                    Entity busyNurse = MapScriptInterface.Instance.FindClosestNurseWithQualification(qualification.Entry, department, roomType, patient.GetComponent<WalkComponent>().GetCurrentTile(), patient.GetComponent<WalkComponent>().GetFloorIndex(), procedureScene, false, requiredRole);
                    // Both searches run for every qualification, even when a free nurse is found;
                    // the busy result is read only when no free nurse exists.
                    Entity nurse = MapScriptInterface.Instance.FindClosestFreeNurseWithQualification(qualification.Entry, department, roomType, patient.GetComponent<WalkComponent>().GetCurrentTile(), patient.GetComponent<WalkComponent>().GetFloorIndex(), procedureScene, requiredRole);

                    // A missing free nurse ends the loop, flagged STAFF_BUSY if a busy nurse
                    // exists and STAFF_UNAVAILABLE otherwise. Nurses already added stay in
                    // m_nurses.
                    if (nurse != null)
                    {
                        procedureScene.m_nurses.Add(nurse);
                    }
                    else
                    {
                        if (busyNurse != null)
                        {
                            procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_BUSY;
                            break;
                        }
                        else
                        {
                            if (Application.isEditor)
                                procedureScene.m_DEBUGmissingSkills.Add(qualification.Entry);
                            procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_UNAVAILABLE;
                        }

                        break;
                    }

                    ++index;
                }
            }

            // A lab specialist is sought only when the procedure needs a lab qualification and has
            // at least one room tag, because every search below iterates RequiredRoomTags.
            if (procedure.RequiredStatLabQualificationRef != null && procedure.RequiredRoomTags != null && procedure.RequiredRoomTags.Length > 0)
            {
                Entity labSpecialist = null;
                Entity busyLabSpecialist = null;
                GameDBEmployeeRole requiredRole;

                // An explicit role on the procedure wins; otherwise hospitalized patients need the
                // lab-for-hospitalized role.
                if (procedure.EmployeeRoleRef != null)
                {
                    requiredRole = procedure.EmployeeRoleRef.Entry;
                }
                else
                {
                    requiredRole = hospitalized ? Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_LAB_FOR_HOSPITALIZED") : Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_LAB");
                }

                // A closed home department skips both of its searches. The fallback department can
                // still supply a specialist.
                if (!department.IsClosed())
                {
                    // Special case: a hospitalized patient standing in the scene's room of a
                    // radiology department takes the specialist assigned to that room instead of a
                    // tag search.
                    if (procedureScene.m_room != null && MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>()) == procedureScene.m_room.GetEntity() && hospitalized && department.GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"))
                    {
                        labSpecialist = MapScriptInterface.Instance.FindLabSpecialistAssingedToRoom(department, procedureScene.m_room.GetEntity(), true);
                    }
                    else
                    {
                        // Find someone in this department who has the right competence level and a home room of the right type.
                        // Search for the type with the lowest workload.
                        foreach (string roomTag in procedure.RequiredRoomTags)
                        {
                            // Tags are tried in order and the first tag with a match wins; the
                            // call with true and the current shift is the one whose result the
                            // code treats as available.
                            labSpecialist = MapScriptInterface.Instance.FindLabSpecialistAssingedToARoomTagLowestWorkload(
                                                    patient,
                                                    department,
                                                    roomTag,
                                                    procedure.RequiredStatLabQualificationRef.Entry,
                                                    requiredRole,
                                                    true,
                                                    DayTime.Instance.GetShift());
                            if (labSpecialist != null)
                                break;
                        }
                    }
                }

                // Stage two of four: the fallback lab department is tried for an available
                // specialist before any busy one is accepted.
                if (labSpecialist == null && procedure.FallbackLabDepartmentRef != null)
                {
                    Department departmentFallbackLab = MapScriptInterface.Instance.GetDepartmentOfType(procedure.FallbackLabDepartmentRef.Entry);

                    if (!departmentFallbackLab.IsClosed())
                    {
                        foreach (string roomTag in procedure.RequiredRoomTags)
                        {
                            // Search for the type with the lowest workload.
                            labSpecialist = MapScriptInterface.Instance.FindLabSpecialistAssingedToARoomTagLowestWorkload(
                                                        patient,
                                                        departmentFallbackLab,
                                                        roomTag,
                                                        procedure.RequiredStatLabQualificationRef.Entry,
                                                        requiredRole,
                                                        true,
                                                        DayTime.Instance.GetShift());
                            if (labSpecialist != null)
                                break;
                        }
                    }
                }

                // Stage three: with false and Shift.ANY the search also returns specialists the
                // code treats as busy, first in the home department.
                if (labSpecialist == null && !department.IsClosed())
                {
                    // Find someone in this department who has the right competence level and a home room of the right type.
                    // Search for the type with the lowest workload.
                    foreach (string roomTag in procedure.RequiredRoomTags)
                    {
                        busyLabSpecialist = MapScriptInterface.Instance.FindLabSpecialistAssingedToARoomTagLowestWorkload(
                                                    patient,
                                                    department,
                                                    roomTag,
                                                    procedure.RequiredStatLabQualificationRef.Entry,
                                                    requiredRole,
                                                    false,
                                                    Shift.ANY);
                        if (busyLabSpecialist != null)
                            break;
                    }
                }

                // Stage four: the busy search repeats in the fallback department, but only if
                // nothing at all was found so far.
                if (labSpecialist == null && busyLabSpecialist == null && procedure.FallbackLabDepartmentRef != null)
                {
                    Department departmentFallbackLab = MapScriptInterface.Instance.GetDepartmentOfType(procedure.FallbackLabDepartmentRef.Entry);
                    if (!departmentFallbackLab.IsClosed())
                    {
                        foreach (string roomTag in procedure.RequiredRoomTags)
                        {
                            // Search for the type with the lowest workload.
                            busyLabSpecialist = MapScriptInterface.Instance.FindLabSpecialistAssingedToARoomTagLowestWorkload(
                                                        patient,
                                                        departmentFallbackLab,
                                                        roomTag,
                                                        procedure.RequiredStatLabQualificationRef.Entry,
                                                        requiredRole,
                                                        false,
                                                        Shift.ANY);
                            if (busyLabSpecialist != null)
                                break;
                        }
                    }
                }

                // A busy specialist is still stored on the scene together with STAFF_BUSY, unlike
                // busy doctors and nurses, which are only flagged.
                if (labSpecialist != null)
                {
                    procedureScene.m_labSpecialist = labSpecialist;
                }
                else if (busyLabSpecialist != null)
                {
                    procedureScene.m_labSpecialist = busyLabSpecialist;
                    procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_BUSY;
                }
                else
                {
                    // No fallback department means the only possible reason reported is
                    // STAFF_UNAVAILABLE_LAB.
                    if (procedure.FallbackLabDepartmentRef == null)
                    {
                        if (Application.isEditor)
                            procedureScene.m_DEBUGmissingSkills.Add(procedure.RequiredStatLabQualificationRef.Entry);
                        procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_UNAVAILABLE_LAB;
                    }
                    else
                    {
                        // With an open fallback department, one more search tells a role mismatch
                        // apart from a true lack of qualified staff.
                        Department departmentFallbackLab = MapScriptInterface.Instance.GetDepartmentOfType(procedure.FallbackLabDepartmentRef.Entry);
                        if (!departmentFallbackLab.IsClosed())
                        {
                            bool found = false;
                            foreach (string roomTag in procedure.RequiredRoomTags)
                            {
                                // Passing null for the role accepts any role. A hit means
                                // qualified specialists exist but lack the required role, which is
                                // reported as STAFF_UNAVAILABLE_LAB_ROLES.
                                Entity employee = MapScriptInterface.Instance.FindLabSpecialistAssingedToARoomTagLowestWorkload(
                                                            patient,
                                                            departmentFallbackLab,
                                                            roomTag,
                                                            procedure.RequiredStatLabQualificationRef.Entry,
                                                            null,
                                                            false,
                                                            Shift.ANY);
                                if (employee != null)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (Application.isEditor)
                                procedureScene.m_DEBUGmissingSkills.Add(procedure.RequiredStatLabQualificationRef.Entry);
                            if (found)
                            {
                                procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_UNAVAILABLE_LAB_ROLES;
                            }
                            else
                            {
                                procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_UNAVAILABLE_LAB;
                            }
                        }
                        else
                        {
                            procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_UNAVAILABLE_LAB;
                        }
                    }
                }
            }

            // Fills up to RequiredIndistinctEmployeeCount slots with the closest free medical
            // employees. Example: a count of 3 where only two are found adds two, then sets
            // STAFF_UNAVAILABLE and stops.
            if (procedure.RequiredIndistinctEmployeeCount > 0)
            {
                for (int i = 0; i < procedure.RequiredIndistinctEmployeeCount; ++i)
                {
                    Entity employee = MapScriptInterface.Instance.FindClosestFreeMedicalEmployee(patient.GetComponent<WalkComponent>().GetCurrentTile(), patient.GetComponent<WalkComponent>().Floor.m_floorIndex, procedureScene, patient);
                    if (employee == null)
                    {
                        procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_UNAVAILABLE;
                        break;
                    }
                    else
                    {
                        procedureScene.m_indistinctEmployees.Add(employee);
                    }
                }
            }

            // A janitor requirement is met only by the vendor recorded in the patient's visitor
            // behavior state; without one the scene is STAFF_UNAVAILABLE.
            if (procedure.RequiredJanitorQualificationRef != null)
            {
                if (procedureScene.m_patient.GetEntity().GetComponent<BehaviorVisitor>().m_state.m_vendor == null)
                {
                    procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_UNAVAILABLE;
                }
                else
                {
                    procedureScene.m_janitor = procedureScene.m_patient.GetEntity().GetComponent<BehaviorVisitor>().m_state.m_vendor;
                }
            }

            // Any "only_clinic" room tag rules the procedure out for hospitalized patients, and
            // ONLY_CLINIC is set once per matching tag.
            if (patient != null && patient.GetComponent<HospitalizationComponent>() != null && patient.GetComponent<HospitalizationComponent>().IsHospitalized() && procedure.RequiredRoomTags != null)
            {
                foreach (string roomTag in procedure.RequiredRoomTags)
                {
                    if (roomTag == "only_clinic")
                    {
                        procedureScene.m_availability |= ProcedureSceneAvailability.ONLY_CLINIC;
                    }
                }
            }

            // General equipment branch: it runs for every rule except IGNORE and the two
            // same-floor rules, which have their own branches below. Within it there are three
            // paths: a fixed room, a department-wide search, or a walk over candidate rooms.
            if (procedure.RequiredEquipment != null && equipmentListRules != EquipmentListRules.IGNORE && equipmentListRules != EquipmentListRules.ONLY_FREE_SAME_FLOOR && equipmentListRules != EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT)
            {
                int index = 0;
                Room room = null;
                // The patient's room is preferred when it allows the procedure; validRoom exists
                // only if the doctor step ran for a multi-qualification procedure.
                if (patientRoom != null && patientRoom.AllowsProcedure(procedure))
                {
                    room = patientRoom;
                }
                else if (validRoom != null && validRoom.AllowsProcedure(procedure))
                {
                    room = validRoom;
                }

                // A lab specialist's home room overrides either choice, because the lab work
                // happens there. It becomes the scene room only if none was set.
                if (procedureScene.m_labSpecialist != null)
                {
                    room = procedureScene.m_labSpecialist.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
                    if (procedureScene.m_room == null)
                        procedureScene.m_room = room;
                }

                if (room != null)
                {
                    // Missing items do not stop this loop, and index moves on for each item. Item
                    // i therefore always lands in slot i, and a missing one leaves its slot empty.
                    foreach (RequiredEquipment equipment in procedure.RequiredEquipment)
                    {
                        TileObject tileObject = null;
                        tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, patient, patient.GetComponent<WalkComponent>().GetCurrentTile(), room, equipment.Tag, accessRights, true, null, procedure.AllowedOutsideOfRoom);
                        // Under ANY, an occupied object is acceptable when no free one exists in
                        // the room.
                        if (tileObject == null && equipmentListRules == EquipmentListRules.ANY)
                        {
                            tileObject = MapScriptInterface.Instance.FindClosestObjectWithTags(patient.GetComponent<WalkComponent>().GetCurrentTile(), room, new string[] { equipment.Tag });
                        }
                        if (tileObject != null)
                        {
                            AddObjectToScene(equipmentListRules, department, tileObject, patient, procedureScene, index);
                        }
                        else
                        {
                            procedureScene.m_availability |= ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
                            if (Application.isEditor)
                                procedureScene.m_DEBUGmissingObjectTags.Add(equipment.Tag);
                        }
                        ++index;
                    }
                }
                else if (procedure.RequiredRoomTags == null)
                {
                    // With no fixed room and no room tags, equipment is searched across the
                    // department on the patient's floor rather than inside one room.
                    foreach (RequiredEquipment equipment in procedure.RequiredEquipment)
                    {
                        TileObject tileObject = null;

                        // The hospitalization flag is recomputed here with its own null check on
                        // the component.
                        tileObject = MapScriptInterface.Instance.FindClosestObjectWithTag(
                            patient.GetComponent<WalkComponent>().GetCurrentTile(),
                            patient.GetComponent<WalkComponent>().GetFloorIndex(),
                            department, equipment.Tag, accessRights,
                            null,
                            procedure.AllowedOutsideOfRoom,
                            true,
                            patient.GetComponent<HospitalizationComponent>() != null && patient.GetComponent<HospitalizationComponent>().IsHospitalized(), false);

                        // Under ANY a second search runs with the free flag cleared, so an
                        // occupied object can satisfy the item.
                        if (tileObject == null && equipmentListRules == EquipmentListRules.ANY)
                        {
                            tileObject = MapScriptInterface.Instance.FindClosestObjectWithTag(
                                patient.GetComponent<WalkComponent>().GetCurrentTile(),
                                patient.GetComponent<WalkComponent>().GetFloorIndex(),
                                department, equipment.Tag, accessRights,
                                null,
                                procedure.AllowedOutsideOfRoom,
                                false,
                                patient.GetComponent<HospitalizationComponent>() != null && patient.GetComponent<HospitalizationComponent>().IsHospitalized(), false);
                        }
                        if (tileObject != null)
                        {
                            AddObjectToScene(equipmentListRules, department, tileObject, patient, procedureScene, index);
                        }
                        else
                        {
                            procedureScene.m_availability |= ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
                            if (Application.isEditor)
                                procedureScene.m_DEBUGmissingObjectTags.Add(equipment.Tag);
                        }
                        ++index;
                    }
                }
                else
                {
                    // Candidate rooms come from the department, and also from all other
                    // departments if the procedure allows equipment from any department.
                    List<Room> availableRooms = GetAllRoomsForProcedure(department, procedure, equipmentListRules, procedure.EquipmentFromAnyDepartment);

                    // An empty candidate list sets EQUIPMENT_UNAVAILABLE; in the editor the
                    // placeholder "No room" is recorded as the missing tag.
                    if (availableRooms.Count == 0)
                    {
                        procedureScene.m_availability |= ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
                        if (Application.isEditor)
                            procedureScene.m_DEBUGmissingObjectTags.Add("No room");
                    }
                    else
                    {
                        // Checks whether every candidate room is tagged any_inpatient_office; a
                        // single room without the tag selects the other sort.
                        bool allGeneralAreas = true;
                        foreach (Room room1 in availableRooms)
                        {
                            if (!room1.m_roomPersistentData.m_roomType.Entry.HasTag("any_inpatient_office"))
                            {
                                allGeneralAreas = false;
                                break;
                            }
                        }

                        if (allGeneralAreas)
                        {
                            // SortRoomsByWorkload keeps department rooms first and, among the
                            // rest, puts the room with the larger squared distance before the
                            // smaller.
                            SortRoomsByWorkload(availableRooms, patient, department);
                        }
                        else
                        {
                            // SortRoomsByDistance keeps department rooms first and orders the rest
                            // by current-shift workload, lowest first.
                            SortRoomsByDistance(availableRooms, patient, department);

                            // A hospitalized patient with a bed tries the bed's room before all
                            // sorted rooms, as long as that room's type has one of the required
                            // tags.
                            if (patient.GetComponent<HospitalizationComponent>() != null && patient.GetComponent<HospitalizationComponent>().IsHospitalized() && patient.GetComponent<HospitalizationComponent>().m_state.m_bed != null)
                            {
                                Room room2 = MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity().m_state.m_position, patient.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity().GetFloorIndex());
                                if (room2 != null && room2.m_roomPersistentData.m_roomType.Entry.HasAnyTag(procedure.RequiredRoomTags))
                                    availableRooms.Insert(0, room2);
                            }
                        }

                        // Example with rooms [R1, R2]: if R1 lacks item 2, the flag is set and the
                        // next room starts again from slot 0. If R2 has every item, the flag is
                        // cleared and m_room becomes R2.
                        foreach (Room availableRoom in availableRooms)
                        {
                            index = 0;
                            // Each room starts from empty slots, so a partial set from a failed
                            // room never mixes with the next room's picks.
                            procedureScene.ClearEquipment();

                            if (Application.isEditor)
                                procedureScene.m_DEBUGmissingObjectTags.Clear();
                            bool gotAllObjects = true;

                            foreach (RequiredEquipment equipment in procedure.RequiredEquipment)
                            {
                                TileObject tileObject = null;
                                // ONLY_FREE takes only free objects, with patient-procedure access
                                // rather than the caller's accessRights. Every other rule accepts
                                // any object with the tag.
                                if (equipmentListRules == EquipmentListRules.ONLY_FREE)
                                    tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(patient, patient, patient.GetComponent<WalkComponent>().GetCurrentTile(), availableRoom, new string[] { equipment.Tag }, AccessRights.PATIENT_PROCEDURE, true);
                                else
                                    tileObject = MapScriptInterface.Instance.FindClosestObjectWithTags(patient.GetComponent<WalkComponent>().GetCurrentTile(), availableRoom, new string[] { equipment.Tag });
                                if (tileObject != null)
                                {
                                    AddObjectToScene(equipmentListRules, department, tileObject, patient, procedureScene, index);
                                }
                                else
                                {
                                    gotAllObjects = false;
                                    if (Application.isEditor)
                                        procedureScene.m_DEBUGmissingObjectTags.Add(equipment.Tag);
                                    // One missing item disqualifies this room, so its other items
                                    // are not searched.
                                    break;
                                }
                                ++index;
                            }

                            // The first room that supplies every item wins and clears any NO_ROOM
                            // flag from an invalid patient room and any EQUIPMENT_UNAVAILABLE flag
                            // set by an earlier room that failed.
                            if (gotAllObjects)
                            {
                                procedureScene.m_room = availableRoom;
                                procedureScene.m_availability &= ~ProcedureSceneAvailability.NO_ROOM;
                                procedureScene.m_availability &= ~ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
                                break;
                            }
                            else
                                procedureScene.m_availability |= ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
                        }
                    }
                }
            }
            else if (procedure.RequiredEquipment != null && equipmentListRules == EquipmentListRules.ONLY_FREE_SAME_FLOOR)
            {
                // Same-floor branch: each item is searched by shortest path from the patient,
                // limited to the procedure's room tags. The first missing item stops the search
                // and sets EQUIPMENT_UNAVAILABLE.
                int index = 0;
                foreach (RequiredEquipment equipment in procedure.RequiredEquipment)
                {
                    TileObject tileObject = MapScriptInterface.Instance.FindClosestCenterObjectWithTagShortestPath(patient.GetComponent<WalkComponent>().GetCurrentTile(), patient.GetComponent<WalkComponent>().GetFloorIndex(), equipment.Tag, accessRights, procedure.RequiredRoomTags, false, true);
                    // STAFF_ONLY access gets a second try with plain STAFF access when nothing is
                    // found.
                    if (tileObject == null && accessRights == AccessRights.STAFF_ONLY)
                    {
                        tileObject = MapScriptInterface.Instance.FindClosestCenterObjectWithTagShortestPath(patient.GetComponent<WalkComponent>().GetCurrentTile(), patient.GetComponent<WalkComponent>().GetFloorIndex(), equipment.Tag, AccessRights.STAFF, procedure.RequiredRoomTags, false, true);
                    }
                    if (tileObject != null)
                    {
                        AddObjectToScene(equipmentListRules, department, tileObject, patient, procedureScene, index);
                    }
                    else
                    {
                        procedureScene.m_availability |= ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
                        if (Application.isEditor)
                            procedureScene.m_DEBUGmissingObjectTags.Add(equipment.Tag);
                        break;
                    }
                    ++index;
                }
            }
            else if (procedure.RequiredEquipment != null && equipmentListRules == EquipmentListRules.ONLY_FREE_SAME_FLOOR_PREFER_DPT)
            {
                // Department-preferring branch: three searches per item in order (administrative
                // department, own department by path, own department by area). A complete failure
                // reruns the plain same-floor search.
                int index = 0;
                bool gotAllObjects = true;
                foreach (RequiredEquipment equipment in procedure.RequiredEquipment)
                {
                    TileObject tileObject = null;

                    // Check 'global equipment' department before anything else.
                    bool dlcAdministrativeIsConnected = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
                    // The administrative search runs only when the tweakable entry exists and the
                    // procedure names a room to search in that department.
                    if (dlcAdministrativeIsConnected && !string.IsNullOrEmpty(procedure.IgnoreDepratmentForRoom))
                    {
                        tileObject = MapScriptInterface.Instance.FindClosestObjectWithTag(
                            patient.GetComponent<WalkComponent>().GetCurrentTile(),
                            patient.GetComponent<WalkComponent>().GetFloorIndex(),
                            MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE")), equipment.Tag, accessRights,
                            new string[] { procedure.IgnoreDepratmentForRoom },
                            false,
                            true,
                            false, false);
                    }

                    if (tileObject == null)
                    {
                        // The second search is the shortest-path lookup limited to the patient's
                        // department; IgnoreDepratmentForRoom is passed through to it.
                        tileObject = MapScriptInterface.Instance.FindClosestCenterObjectWithTagShortestPath(patient.GetComponent<WalkComponent>().GetCurrentTile(), patient.GetComponent<WalkComponent>().GetFloorIndex(), equipment.Tag, accessRights, procedure.RequiredRoomTags, false, true, department, procedure.IgnoreDepratmentForRoom);
                    }

                    if (tileObject == null)
                    {
                        // The last attempt is a department-wide lookup filtered by the procedure's
                        // room tags.
                        tileObject = MapScriptInterface.Instance.FindClosestObjectWithTag(patient.GetComponent<WalkComponent>().GetCurrentTile(), patient.GetComponent<WalkComponent>().GetFloorIndex(), department, equipment.Tag, accessRights, procedure.RequiredRoomTags, false, true, false, false);
                    }

                    if (tileObject != null)
                    {
                        AddObjectToScene(equipmentListRules, department, tileObject, patient, procedureScene, index);
                    }
                    else
                    {
                        gotAllObjects = false;
                        if (Application.isEditor)
                            procedureScene.m_DEBUGmissingObjectTags.Add(equipment.Tag);
                        break;
                    }
                    ++index;
                }

                // If any item failed, every slot is refilled from index 0 with the search that
                // ignores departments. Only this second pass can set EQUIPMENT_UNAVAILABLE; the
                // first pass only records missing tags.
                if (!gotAllObjects)
                {
                    index = 0;
                    foreach (RequiredEquipment equipment in procedure.RequiredEquipment)
                    {
                        TileObject tileObject = MapScriptInterface.Instance.FindClosestCenterObjectWithTagShortestPath(patient.GetComponent<WalkComponent>().GetCurrentTile(), patient.GetComponent<WalkComponent>().GetFloorIndex(), equipment.Tag, accessRights, procedure.RequiredRoomTags, false, true);
                        if (tileObject == null && accessRights == AccessRights.STAFF_ONLY)
                        {
                            tileObject = MapScriptInterface.Instance.FindClosestCenterObjectWithTagShortestPath(patient.GetComponent<WalkComponent>().GetCurrentTile(), patient.GetComponent<WalkComponent>().GetFloorIndex(), equipment.Tag, AccessRights.STAFF, procedure.RequiredRoomTags, false, true);
                        }
                        if (tileObject != null)
                        {
                            AddObjectToScene(equipmentListRules, department, tileObject, patient, procedureScene, index);
                        }
                        else
                        {
                            procedureScene.m_availability |= ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
                            if (Application.isEditor)
                                procedureScene.m_DEBUGmissingObjectTags.Add(equipment.Tag);
                            break;
                        }
                        ++index;
                    }
                }
            }

            // AddObjectToScene set User to the department on each ONLY_FREE pick not already used
            // by the patient. This loop removes those marks from the objects in the final slots,
            // so the scene names objects but does not hold them.
            if (equipmentListRules == EquipmentListRules.ONLY_FREE)
            {
                foreach (EntityIDPointer<TileObject> tileObject in procedureScene.m_equipment)
                {
                    if (tileObject != null && tileObject.GetEntity().User != patient)
                        tileObject.GetEntity().User = null;
                }
            }

            // If no step added a reason, the value is still UNKNOWN and becomes AVAILABLE.
            // Otherwise the AVAILABLE bit is cleared so the result carries only reasons.
            if (procedureScene.m_availability == ProcedureSceneAvailability.UNKNOWN)
            {
                procedureScene.m_availability = ProcedureSceneAvailability.AVAILABLE;
            }
            else
            {
                procedureScene.m_availability &= ~ProcedureSceneAvailability.AVAILABLE;
            }

            return procedureScene;
        }

        /// <summary>
        /// Despite the name, the comparator ranks by department first, then by workload. Rooms of
        /// the given department come before others, and ties are broken by the workload of the
        /// current shift, lower first.
        /// </summary>
        private static void SortRoomsByDistance(List<Room> availableRooms, Entity patient, Department department)
        {
            Vector2i patientPosition = patient.GetComponent<WalkComponent>().GetCurrentTile();
            Vector3 patientPosition3D = new Vector3(patientPosition.m_x, patientPosition.m_y, patient.GetComponent<WalkComponent>().GetFloorIndex());

            availableRooms.Sort(delegate (Room room1, Room room2)
           {
               if (room1.m_roomPersistentData.m_department.GetEntity() == department && room2.m_roomPersistentData.m_department.GetEntity() != department)
               {
                   return -1;
               }

               if (room1.m_roomPersistentData.m_department.GetEntity() != department && room2.m_roomPersistentData.m_department.GetEntity() == department)
               {
                   return 1;
               }

               // Day shift compares day workload; any other shift compares night workload.
               float rating1 = DayTime.Instance.GetShift() == Shift.DAY ? room1.GetWorkloadDayPercent() : room1.GetWorkloadNightPercent();
               float rating2 = DayTime.Instance.GetShift() == Shift.DAY ? room2.GetWorkloadDayPercent() : room2.GetWorkloadNightPercent();

               // Equal ratings return 1, so the comparator never reports two rooms as equal.
               return rating1 < rating2 ? -1 : 1;
           });
        }

        /// <summary>
        /// Department rooms come first, then the rest by a squared distance from the patient. The
        /// floor difference is scaled by 100, so a room one floor away rates 10,000 more than the
        /// same spot on the patient's floor.
        /// </summary>
        private static void SortRoomsByWorkload(List<Room> availableRooms, Entity patient, Department department)
        {
            Vector2i patientPosition = patient.GetComponent<WalkComponent>().GetCurrentTile();
            Vector3 patientPosition3D = new Vector3(patientPosition.m_x, patientPosition.m_y, patient.GetComponent<WalkComponent>().GetFloorIndex());

            availableRooms.Sort(delegate (Room room1, Room room2)
            {
                if (room1.m_roomPersistentData.m_department.GetEntity() == department && room2.m_roomPersistentData.m_department.GetEntity() != department)
                {
                    return -1;
                }

                if (room1.m_roomPersistentData.m_department.GetEntity() != department && room2.m_roomPersistentData.m_department.GetEntity() == department)
                {
                    return 1;
                }

                // Example: patient at (10, 5) on floor 0 and a room whose bottom position is (13,
                // 9) on floor 1. The rating is 3² + 4² + 100² = 10,025.
                Vector3 room13dPosition = new Vector3(room1.m_roomPersistentData.m_positionBottom.m_x, room1.m_roomPersistentData.m_positionBottom.m_y, room1.GetFloorIndex());
                float rating1 = (room13dPosition.x - patientPosition3D.x) * (room13dPosition.x - patientPosition3D.x) + (room13dPosition.y - patientPosition3D.y) * (room13dPosition.y - patientPosition3D.y) +
                    (100 * room13dPosition.z - 100 * patientPosition3D.z) * (100 * room13dPosition.z - 100 * patientPosition3D.z);

                Vector3 room23dPosition = new Vector3(room2.m_roomPersistentData.m_positionBottom.m_x, room2.m_roomPersistentData.m_positionBottom.m_y, room2.GetFloorIndex());
                float rating2 = (room23dPosition.x - patientPosition3D.x) * (room23dPosition.x - patientPosition3D.x) + (room23dPosition.y - patientPosition3D.y) * (room23dPosition.y - patientPosition3D.y) +
                    (100 * room23dPosition.z - 100 * patientPosition3D.z) * (100 * room23dPosition.z - 100 * patientPosition3D.z);

                // The larger rating sorts first, so among rooms of the same department group the
                // one with the greater rating comes earlier.
                return rating1 > rating2 ? -1 : 1;
            });
        }

        /// <summary>
        /// Stores an object in slot index of the scene, and under ONLY_FREE marks it as used by the
        /// department unless the patient already uses it.
        /// </summary>
        public static void AddObjectToScene(EquipmentListRules equipmentListRules, Department department, TileObject tileObject, Entity patient, ProcedureScene scene, int index)
        {
            // An index past the slot array is logged and dropped, so a procedure with more items
            // than slots loses the extra ones.
            if (index >= scene.m_equipment.Length)
            {
                Debug.LogError("Equipment index out of range!");
                return;
            }

            // The mark is temporary during a search; CreateProcedureScene clears it again at its
            // end for objects left in the scene.
            if (equipmentListRules == EquipmentListRules.ONLY_FREE && tileObject.User != patient)
                tileObject.User = department;

            scene.m_equipment[index] = tileObject;
        }


        /// <summary>
        /// Collects rooms matching the procedure's tags, the given department first, then every
        /// other department in Hospital order when allDepartments is set.
        /// </summary>
        private static List<Room> GetAllRoomsForProcedure(Department department, GameDBProcedure procedure, EquipmentListRules equipmentListRules, bool allDepartments = false)
        {
            List<Room> rooms = new List<Room>();
            GetDepartmentRooms(rooms, department, procedure, equipmentListRules);
            if (allDepartments)
            {
                // The given department was already added above, so it is skipped here to avoid
                // listing its rooms twice.
                foreach (Department otherDepartment in Hospital.Instance.m_departments)
                {
                    if (otherDepartment != department)
                    {
                        GetDepartmentRooms(rooms, otherDepartment, procedure, equipmentListRules);
                    }
                }
            }
            return rooms;
        }

        /// <summary>
        /// Appends valid rooms whose type carries any of the procedure's room tags; nothing is
        /// added when RequiredRoomTags is null.
        /// </summary>
        private static void GetDepartmentRooms(List<Room> rooms, Department department, GameDBProcedure procedure, EquipmentListRules equipmentListRules)
        {
            foreach (EntityIDPointer<Room> roomID in department.m_departmentPersistentData.m_rooms)
            {
                Room room = roomID.GetEntity();
                // Under ONLY_FREE, operating rooms that a character has reserved are left out.
                if (equipmentListRules == EquipmentListRules.ONLY_FREE && room.m_roomPersistentData.m_roomType.Entry.HasTag("operating_room") && room.m_roomPersistentData.m_reservedByCharacter != null)
                    continue;
                if (room.m_roomPersistentData.m_valid == RoomValidity.OK && procedure.RequiredRoomTags != null)
                {
                    // A room is added once per matching tag, so a room whose type matches two tags
                    // appears twice in the list.
                    foreach (string tag in procedure.RequiredRoomTags) // Any only
                    {
                        if (room.m_roomPersistentData.m_roomType.Entry.HasTag(tag))
                            rooms.Add(room);
                    }
                }
            }
        }

        /// <summary>
        /// Validates staff that the caller has already chosen instead of searching for them, and
        /// always returns a new scene. Each failure assigns m_availability outright rather than
        /// ORing, so only the last failed check is reported.
        /// </summary>
        public static ProcedureScene CreateProcedureScene(GameDBProcedure procedure, Entity patient, Entity doctor, Entity nurse, Entity labSpecialist, AccessRights accessRights, Room room, ProcedureSceneType procedureSceneType, EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE) // Used to manually override doctor and with easier control of all the objects/rooms to use.
        {
            ProcedureScene procedureScene = new ProcedureScene();

            // Starts from AVAILABLE. Example: with a null doctor, a missing nurse and a missing
            // lab specialist, the value ends as STAFF_UNAVAILABLE_LAB, the last check to fail.
            procedureScene.m_availability = ProcedureSceneAvailability.AVAILABLE;
            procedureScene.m_patient = patient;
            procedureScene.Doctor = doctor;
            procedureScene.Nurse = nurse;
            procedureScene.m_labSpecialist = labSpecialist;

            if (procedure.RequiredDoctorQualifications != null)
            {
                bool hasRequired = false;

                // A procedure that needs a doctor but is given none is STAFF_UNAVAILABLE; the
                // prescription check is skipped.
                if (doctor == null)
                {
                    procedureScene.m_availability = ProcedureSceneAvailability.STAFF_UNAVAILABLE;
                }
                else
                {
                    // When instantiating, a doctor who is still reserved for another procedure is
                    // only logged as an error; the scene is not marked unavailable.
                    if (procedureSceneType == ProcedureSceneType.INSTANTIATION && !string.IsNullOrEmpty(doctor.GetComponent<EmployeeComponent>().m_state.m_reservedForProcedureLocID))
                    {
                        doctor.LogError("still reserved for " + doctor.GetComponent<EmployeeComponent>().m_state.m_reservedForProcedureLocID);
                    }

                    // The prescription skill list takes priority. Only if it is null are the
                    // doctor qualifications checked, and any one matching skill is enough.
                    if (procedure.RequiredSkillsToPrescribe != null)
                    {
                        if (doctor.GetComponent<EmployeeComponent>().HasAnySkill(procedure.RequiredSkillsToPrescribe))
                            hasRequired = true;
                    }
                    else if (procedure.RequiredDoctorQualifications != null && doctor.GetComponent<EmployeeComponent>().HasAnySkill(procedure.RequiredDoctorQualifications))
                    {
                        hasRequired = true;
                    }

                    if (!hasRequired)
                    {
                        procedureScene.m_availability = ProcedureSceneAvailability.DOCTOR_CAN_NOT_PRESCRIBE;
                    }

                    // Under REQUIRED_ROOM_IGNORE_DOCTOR the doctor is checked but left out of the
                    // scene. The doctor parameter is still used later for the equipment room.
                    if (procedure.StaffSelectionRules == StaffSelectionRules.REQUIRED_ROOM_IGNORE_DOCTOR)
                    {
                        procedureScene.Doctor = null;
                    }
                }
            }
            else
            {
                procedureScene.Doctor = null;
            }

            // A procedure without nurse qualifications drops any nurse the caller passed in.
            if (procedure.RequiredNurseQualifications != null && procedure.RequiredNurseQualifications.Length > 0)
            {
                // Only the first required nurse qualification is checked against the given nurse.
                if (nurse == null || !nurse.GetComponent<EmployeeComponent>().HasSkill(procedure.RequiredNurseQualifications[0].Entry))
                {
                    procedureScene.m_availability = ProcedureSceneAvailability.STAFF_UNAVAILABLE;
                }

                // A nurse already controlled by a procedure script is treated as busy and removed
                // from the scene, overriding the STAFF_UNAVAILABLE set just above.
                if (nurse != null && nurse.GetComponent<BehaviorNurse>().m_state.m_nurseState == NurseState.OverridenByProcedureScript)
                {
                    procedureScene.m_availability = ProcedureSceneAvailability.STAFF_BUSY;
                    procedureScene.Nurse = null;
                }
            }
            else
            {
                procedureScene.Nurse = null;
            }

            // A given lab specialist is kept only if the procedure needs a lab qualification, and
            // no qualification check is made on them.
            if (procedure.RequiredStatLabQualificationRef != null)
            {
                if (labSpecialist == null)
                {
                    procedureScene.m_availability = ProcedureSceneAvailability.STAFF_UNAVAILABLE_LAB;
                }
            }
            else
            {
                procedureScene.m_labSpecialist = null;
            }

            // Equipment is resolved in a single room; any rule other than IGNORE enters, but only
            // ONLY_FREE and ANY can find objects.
            if (procedure.RequiredEquipment != null && equipmentListRules != EquipmentListRules.IGNORE)
            {
                int index = 0;
                Room roomToUse = room;

                // Without an explicit room, the room comes from the first case that applies.
                // Observation-level hospitalization uses the patient's current room. Otherwise the
                // lab specialist's home room is used, then the doctor's home room, and last the
                // room at the patient's position.
                if (room == null)
                {
                    if (patient.GetComponent<HospitalizationComponent>().IsHospitalized() && patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment.Entry.Procedure.HospitalizationLevel == HospitalizationLevel.OBSERVATION)
                    {
                        roomToUse = MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>());
                    }
                    else if (labSpecialist != null)
                    {
                        roomToUse = labSpecialist.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
                    }
                    else if (doctor != null)
                    {
                        roomToUse = doctor.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
                    }
                    else
                    {
                        roomToUse = MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>());
                    }
                }

                // Items are written straight into slot index, without the bound check or the User
                // marking of AddObjectToScene.
                foreach (RequiredEquipment equipment in procedure.RequiredEquipment)
                {
                    // ONLY_FREE searches free objects in the room with the caller's accessRights.
                    // It passes RequiredRoomTypes on only when RequiredRoomTags is set.
                    if (roomToUse != null && equipmentListRules == EquipmentListRules.ONLY_FREE)
                    {
                        TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(patient, patient, patient.GetComponent<WalkComponent>().GetCurrentTile(), roomToUse, new string[] { equipment.Tag }, accessRights, true, procedure.RequiredRoomTags != null ? procedure.RequiredRoomTypes : null, procedure.AllowedOutsideOfRoom);
                        if (tileObject != null)
                        {
                            procedureScene.m_equipment[index] = tileObject;
                        }
                        else
                        {
                            procedureScene.m_availability = ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
                        }
                    }
                    else if (roomToUse != null && equipmentListRules == EquipmentListRules.ANY)
                    {
                        TileObject tileObject = MapScriptInterface.Instance.FindClosestObjectWithTags(patient.GetComponent<WalkComponent>().GetCurrentTile(), roomToUse, new string[] { equipment.Tag });
                        if (tileObject != null)
                        {
                            procedureScene.m_equipment[index] = tileObject;
                        }
                        else
                        {
                            procedureScene.m_availability = ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
                        }
                    }
                    else
                    {
                        // Reached when no room was found or the rule is neither ONLY_FREE nor ANY.
                        // The warning and NO_ROOM are repeated for each required item.
                        patient.LogWarning("Trying to start procedure outside of all rooms");
                        procedureScene.m_availability = ProcedureSceneAvailability.NO_ROOM;
                    }

                    ++index;
                }
            }

            return procedureScene;
        }
    }
}
