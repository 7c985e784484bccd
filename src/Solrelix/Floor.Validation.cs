/*
 * Checks and repairs a floor's loaded state and computes the per-tile reachability grids that room
 * validation reads. ValidateAccessibility and ValidateAccessibilityPatients seed their grids with
 * 1 at start tiles and 2 elsewhere, then spread the seeds with a flood fill. IsAccessible later
 * treats a tile still at 2 as unreachable, so the grids should be rebuilt before ValidateRooms for
 * its flags to be current. Validate walks every tile object, room, moving object, wall slot and
 * composite object. It repairs dangling references, moves orphans to the default department,
 * queues broken composites for removal, and then calls ValidateRooms.
 */
using UnityEngine;
using GLib;
using System.Collections.Generic;
using System;

namespace Solrelix
{
    public partial class Floor : GLib.NavigationInfoProvider
    {
        /// <summary>
        /// Runs two passes of post-load fixups. The first prunes composite parts whose pointer no
        /// longer resolves to an entity. The second finishes loading each character's walk state
        /// and repairs desks where the employee is recorded as the desk's User but not its Owner.
        /// </summary>
        public void ValidateLoad()
        {
            foreach (CompositeObject compositeObject in m_compositeObjects)
            {
                // The index only advances when a part is kept, because RemoveAt shifts the next
                // part into slot i. For parts [a, bad, c], bad is removed at i = 1, c moves into
                // slot 1, and c is checked next; incrementing after the removal would skip c.
                for (int i = 0; i < compositeObject.m_compositeObjectPersistentData.m_parts.Count;)
                {
                    if (!compositeObject.m_compositeObjectPersistentData.m_parts[i].CheckEntity()
                        ||compositeObject.m_compositeObjectPersistentData.m_parts[i] == null
                        || compositeObject.m_compositeObjectPersistentData.m_parts[i].GetEntity() == null)
                    {
                        compositeObject.m_compositeObjectPersistentData.m_parts.RemoveAt(i);
                        // The warning names the composite's database entry, not the part that was
                        // dropped.
                        Debug.LogWarning("Deleted missing part of composite object " + compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.DatabaseID);
                    }
                    else
                    {
                        ++i;
                    }
                }
            }

            foreach (Entity entity in GetCharacters())
            {
                if (entity.GetComponent<WalkComponent>() != null)
                {
                    // PostLoad runs for every character that has a walk component, independently
                    // of the desk repair below.
                    entity.GetComponent<WalkComponent>().PostLoad();
                }

                EmployeeComponent employeeComponent = entity.GetComponent<EmployeeComponent>();

                // Try to fix data compatibility problems caused by previous failed updates.
                if (employeeComponent != null && employeeComponent.m_state.m_workDesk.GetEntity() != null && employeeComponent.m_state.m_workDesk.GetEntity().User == entity && employeeComponent.m_state.m_workDesk.GetEntity().Owner != entity)
                {
                    // The employee is moved from user to owner of its own desk. The desk ends with
                    // no user and this employee as owner.
                    employeeComponent.m_state.m_workDesk.GetEntity().User = null;
                    employeeComponent.m_state.m_workDesk.GetEntity().Owner = entity;
                }
            }
        }

        /// <summary>
        /// Rebuilds the staff accessibility grid and the outdoor-exposure grid. Both start at 2
        /// (unreached). On upper floors, a tile whose center object is tagged "elevator" becomes a
        /// staff seed (1). On the ground floor, four fixed tiles near the corners seed both grids.
        /// The staff grid then spreads through FloodFillAllowDoors with STAFF rights, and the
        /// exposure grid through the wall-only FloodFill.
        /// </summary>
        public void ValidateAccessibility()
        {
            for (int x = 0; x < m_size.m_x; x++)
            {
                for (int y = 0; y < m_size.m_y; y++)
                {
                    // On floor 0, elevator tiles are not treated as seeds; every tile starts
                    // unreached until the corner seeds are set below.
                    if (m_floorIndex == 0)
                    {
                        m_accessibility[x, y] = 2;
                    }
                    else if (m_tileObjects[x, y].m_centerObject != null && m_tileObjects[x, y].m_centerObject.HasTag("elevator"))
                    {
                        m_accessibility[x, y] = 1;
                    }
                    else
                    {
                        m_accessibility[x, y] = 2;
                    }

                    // The exposure grid gets no elevator seeds on any floor. On upper floors it
                    // has no tile at 1, so FloodFill leaves every tile at 2.
                    m_exposedToOutdoors[x, y] = 2;
                }
            }
            if (m_floorIndex == 0)
            {
                // The corner seeds for a 40 by 30 floor are (1,1), (38,0), (38,28) and (1,28).
                // Indexing with m_size - 2 needs each dimension to be at least 2.
                m_accessibility[1, 1] = 1;
                m_accessibility[m_size.m_x - 2, 0] = 1;
                m_accessibility[m_size.m_x - 2, m_size.m_y - 2] = 1;
                m_accessibility[1, m_size.m_y - 2] = 1;
                m_exposedToOutdoors[1, 1] = 1;
                m_exposedToOutdoors[m_size.m_x - 2, 0] = 1;
                m_exposedToOutdoors[m_size.m_x - 2, m_size.m_y - 2] = 1;
                m_exposedToOutdoors[1, m_size.m_y - 2] = 1;
            }
            // Staff reachability is filled with door-aware rules, while exposure to outdoors only
            // crosses tiles where the shared wall slot is empty.
            FloodFillAllowDoors(m_accessibility, AccessRights.STAFF);
            FloodFill(m_exposedToOutdoors);
        }

        /// <summary>
        /// Uses the same seeding as the staff grid but writes only the patient grid, and fills it
        /// with PATIENT rights. The outdoor-exposure grid is left as it was.
        /// </summary>
        public void ValidateAccessibilityPatients()
        {
            for (int x = 0; x < m_size.m_x; x++)
            {
                for (int y = 0; y < m_size.m_y; y++)
                {
                    if (m_floorIndex == 0)
                    {
                        m_accessibilityPatients[x, y] = 2;
                    }
                    else if (m_tileObjects[x, y].m_centerObject != null && m_tileObjects[x, y].m_centerObject.HasTag("elevator"))
                    {
                        m_accessibilityPatients[x, y] = 1;
                    }
                    else
                    {
                        m_accessibilityPatients[x, y] = 2;
                    }
                }
            }
            if (m_floorIndex == 0)
            {
                m_accessibilityPatients[1, 1] = 1;
                m_accessibilityPatients[m_size.m_x - 2, 0] = 1;
                m_accessibilityPatients[m_size.m_x - 2, m_size.m_y - 2] = 1;
                m_accessibilityPatients[1, m_size.m_y - 2] = 1;
            }
            FloodFillAllowDoors(m_accessibilityPatients, AccessRights.PATIENT);
        }

        /// <summary>
        /// Resets all preview state together: it empties the preview list, clears the preview
        /// door's type and hides the wall overlay.
        /// </summary>
        public void ClearPreviewObjects()
        {
            m_previewObjects.Clear();
            m_previewDoor.m_doorType = null;
            m_wallOverlay.display = false;
        }

        public void AddPreviewObject(TileObjectPreview previewObject)
        {
            m_previewObjects.Add(previewObject);
        }

        /// <summary>
        /// Repairs the whole floor in a fixed order. It validates tile objects and collects rooms,
        /// re-links rooms to their departments, checks moving objects, fills missing opposite wall
        /// slots, then recomputes room validity. After that it fixes each character's department
        /// and desk, and finally removes inconsistent composite objects.
        /// </summary>
        public void Validate()
        {
            // A set is used so that a room covering many tiles is checked only once, however many
            // tiles point to it.
            HashSet<Room> roomSet = new HashSet<Room>();

            for (int i = 0; i < m_size.m_x; i++)
            {
                for (int j = 0; j < m_size.m_y; j++)
                {
                    // Every object on the tile is repaired in place; the coordinates are only used
                    // in log messages.
                    foreach (TileObject tileObject in m_tileObjects[i, j].GetAllObjects())
                    {
                        ValidateObject(tileObject, i, j);
                    }

                    if (m_roomTiles[i, j] != null)
                    {
                        roomSet.Add(m_roomTiles[i, j]);
                    }
                    else
                    {
                        // Objects on tiles outside any room go through the same room check with a
                        // null room.
                        ValidateObjectsInARoom(null, m_tileObjects[i,j].GetAllObjects());
                    }
                }
            }

            foreach (Room room in roomSet)
            {
                ValidateObjectsInARoom(room);

                // Each room must appear in its department's room list. If it is missing, it is
                // logged and appended so the department and room agree again.
                if (!room.m_roomPersistentData.m_department.GetEntity().m_departmentPersistentData.m_rooms.Contains(room))
                {
                    Debug.LogError(room.m_roomPersistentData.m_department.GetEntity().m_departmentPersistentData.m_departmentType.Entry.DatabaseID + " was missing room " + room.GetEntityID());
                    room.m_roomPersistentData.m_department.GetEntity().m_departmentPersistentData.m_rooms.Add(room);

                    // The flag limits the analytics event to the first detached room found while
                    // it stays set; later detached rooms are only logged and re-attached.
                    if (!sm_detachedRoomsReported)
                    {
                        AnalyticsManager.Instance.CreateEvent("game.DetachedRoomsDetected", "Version", DebugControllerEngine.VERSION_ID);
                        sm_detachedRoomsReported = true;
                    }
                }
            }

            // The index only advances when the object stays in the list, because RemoveAt shifts
            // the next object into slot i. Cleaning-tagged objects with neither user nor owner are
            // dropped from the moving list. Every other object is validated at its own stored
            // position.
            for (int i = 0; i < m_movingObjects.Count;)
            {
                TileObject tileObject = m_movingObjects[i];

                if (tileObject.HasTag("cleaning") && tileObject.User == null && tileObject.Owner == null)
                {
                    Debug.LogError("Bucket cart at [" + tileObject.m_state.m_position.m_x + ", " + tileObject.m_state.m_position.m_y + "] was left moving, cleared");
                    m_movingObjects.RemoveAt(i);
                    continue;
                }
                ValidateObject(tileObject, tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y);
                ++i;
            }

            // After this pass, any tile with a SW or SE wall also has the matching opposite slot
            // filled. An opposite slot that was empty ends up holding the same wall object as the
            // main slot.
            for (int i = 0; i < m_size.m_x; i++)
            {
                for (int j = 0; j < m_size.m_y; j++) 
                {
                    if (m_mapPersistentData.m_tileWalls[i, j].m_wallSW != null && m_mapPersistentData.m_tileWalls[i, j].m_wallSWOpposite == null)
                    {
                        m_mapPersistentData.m_tileWalls[i, j].m_wallSWOpposite = m_mapPersistentData.m_tileWalls[i, j].m_wallSW;
                    }

                    if (m_mapPersistentData.m_tileWalls[i, j].m_wallSE != null && m_mapPersistentData.m_tileWalls[i, j].m_wallSEOpposite == null)
                    {
                        m_mapPersistentData.m_tileWalls[i, j].m_wallSEOpposite = m_mapPersistentData.m_tileWalls[i, j].m_wallSE;
                    }
                }
            }

            // Room validity is recomputed only after objects and departments were repaired above,
            // so its checks see the repaired links.
            ValidateRooms();

            // This loops over every character in the hospital, not only those on this floor, so
            // each floor's Validate repeats these fixes for all characters.
            foreach (Entity character in Hospital.Instance.m_characters)
            {
                BehaviorPatient patientComponent = character.GetComponent<BehaviorPatient>();

                if (patientComponent != null && patientComponent.m_state.m_department == null)
                {
                    Debug.LogWarning("Patient " + character.GetEntityID() + " has been assigned to default department.");
                    patientComponent.m_state.m_department = Hospital.Instance.m_defaultDepartment;
                }

                EmployeeComponent employeeComponent = character.GetComponent<EmployeeComponent>();

                if (employeeComponent != null)
                {
                    if (employeeComponent.m_state.m_department == null)
                    {
                        Debug.LogWarning("Character " + character.GetEntityID() + " has been assigned to default department.");
                        employeeComponent.m_state.m_department = Hospital.Instance.m_defaultDepartment;
                    }

                    // A desk pointer whose target cannot be resolved is cleared, leaving the
                    // employee without a desk.
                    if (employeeComponent.m_state.m_workDesk.CheckEntity() == false)
                    {
                        Debug.LogWarning("Broken m_workDesk has been removed from " + character.GetEntityID());
                        employeeComponent.m_state.m_workDesk = null;
                    }
                }
            }

            // Removals are collected and applied only after both passes, because
            // m_compositeObjects is being iterated. A composite can be queued by several checks,
            // so it may appear in this list more than once.
            List<CompositeObject> toRemove = new List<CompositeObject>();

            foreach (CompositeObject compositeObject in m_compositeObjects)
            {
                try
                {
                    // The first part's moving flag becomes the reference. Any later part that
                    // differs sets fix and stops the scan, so parts [moving, moving, still] are
                    // caught at the third part.
                    int count = 0;
                    bool moveState = false;
                    bool fix = false;
                    foreach (EntityIDPointer<TileObject> part in compositeObject.m_compositeObjectPersistentData.m_parts)
                    {
                        // A missing part queues the composite and leaves only the part loop; the
                        // position and part-count checks below still run for it.
                        if (part == null || part.GetEntity() == null)
                        {
                            compositeObject.LogError("Removed composite object with a missing part: " + compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.DatabaseID + " part: " + part.m_entityID);
                            toRemove.Add(compositeObject);
                            break;
                        }

                        if (count == 0)
                        {
                            moveState = part.GetEntity().m_state.m_moving;
                        }
                        else
                        {
                            if (part.GetEntity().m_state.m_moving != moveState)
                            {
                                compositeObject.LogError("Removed composite object with only some parts moving" + compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.DatabaseID + " part: " + part.m_entityID);
                                fix = true;
                                break;
                            }
                        }

                        ++count;
                    }

                    // When parts disagree on moving state, every part that still resolves gets
                    // m_error = 2 before the composite is queued.
                    if (fix)
                    {
                        foreach (EntityIDPointer<TileObject> part in compositeObject.m_compositeObjectPersistentData.m_parts)
                        {
                            if (part.GetEntity() != null)
                            {
                                part.GetEntity().m_state.m_error = 2;
                            }
                        }
                        toRemove.Add(compositeObject);
                    }
                    
                    // A composite stored at ZERO_VECTOR takes part 0's position, but it is still
                    // queued for removal.
                    if (compositeObject.m_compositeObjectPersistentData.m_position == Vector2i.ZERO_VECTOR)
                    {
                        compositeObject.LogWarning("Removed deprecated composite object missing position");
                        compositeObject.m_compositeObjectPersistentData.m_position = compositeObject.m_compositeObjectPersistentData.m_parts[0].GetEntity().m_state.m_position;
                        toRemove.Add(compositeObject);
                    }

                    if (compositeObject.m_compositeObjectPersistentData.m_parts.Count == 0)
                    {
                        compositeObject.LogWarning("Removed composite object with no parts");
                        toRemove.Add(compositeObject);
                    }
                }
                catch
                {
                    // Any exception thrown by the checks above, such as from reading a part that
                    // does not resolve, ends up here and queues the composite.
                    Debug.LogWarning("Removed composite object of invalid type " + compositeObject.m_compositeObjectPersistentData.m_compositeObject);
                    toRemove.Add(compositeObject);
                }
            }

            // This second pass also covers composites already queued. Each part's composite-parent
            // pointer must resolve back to this same composite; a pointer that throws instead ends
            // up in the catch and also queues it.
            foreach (CompositeObject compositeObject in m_compositeObjects)
            {
                try
                {
                    foreach (EntityIDPointer<TileObject> part in compositeObject.m_compositeObjectPersistentData.m_parts)
                    {
                        if (part.GetEntity().m_state.m_compositeParent.GetEntity() != compositeObject)
                        {
                            compositeObject.LogError("Removed composite object with part belonging to a different one: " + compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.DatabaseID + " part: " + part.m_entityID);
                            toRemove.Add(compositeObject);
                            break;
                        }
                    }
                }
                catch
                {
                    Debug.LogWarning("Removed composite object of invalid type " + compositeObject.m_compositeObjectPersistentData.m_compositeObject);
                    toRemove.Add(compositeObject);
                }
            }

            foreach (CompositeObject compositeObject in toRemove)
            {
                m_compositeObjects.Remove(compositeObject);
            }
        }

        /// <summary>
        /// Repairs one object's references in place, and i, j only feed the log text. A department
        /// that does not resolve is replaced by the default department, and the object is
        /// registered there. Dangling user, owner and prefab-parent pointers are cleared. Composite
        /// parts without a usable parent are marked with m_error = 1 and NOT_ALLOWED_BLOCKED, users
        /// who are at home are released, and dead patient owners are cleared and reported.
        /// </summary>
        private void ValidateObject(TileObject tileObject, int i, int j)
        {
            if (tileObject.m_state.m_department == null || tileObject.m_state.m_department.GetEntity() == null)
            {
                Debug.LogWarning("Object " + tileObject.m_state.m_gameDBObject.Entry.DatabaseID + " at [" + i + ", " + j + " has been assigned to default department.");
                tileObject.m_state.m_department = Hospital.Instance.m_defaultDepartment;
                Hospital.Instance.m_defaultDepartment.AddObject(tileObject);
            }
            if (tileObject.m_state.m_user != null && tileObject.m_state.m_user.GetEntity() == null)
            {
                Debug.LogWarning("Object " + tileObject.m_state.m_gameDBObject.Entry.DatabaseID + " at [" + i + ", " + j + " invalid user has been cleared");
                tileObject.m_state.m_user = null;
            }
            if (tileObject.m_state.m_owner != null && tileObject.m_state.m_owner.GetEntity() == null)
            {
                Debug.LogWarning("Object " + tileObject.m_state.m_gameDBObject.Entry.DatabaseID + " at [" + i + ", " + j + " invalid owner has been cleared");
                tileObject.m_state.m_owner = null;
            }
            if (tileObject.m_state.m_prefabParent != null && tileObject.m_state.m_prefabParent.GetEntity() == null)
            {
                Debug.LogWarning("Object " + tileObject.m_state.m_gameDBObject.Entry.DatabaseID + " at [" + i + ", " + j + " invalid prefab parent has been cleared");
                tileObject.m_state.m_prefabParent = null;
            }
            // Parts tagged ct_scan or mri_scan are exempt from the missing-parent check.
            if (tileObject.m_state.m_compositeParent == null && tileObject.m_state.m_gameDBObject.Entry.PartOfCompositeObject && !tileObject.m_state.m_gameDBObject.Entry.HasTag("ct_scan") &&
                !tileObject.m_state.m_gameDBObject.Entry.HasTag("mri_scan"))
            {
                Debug.LogWarning("Object " + tileObject.m_state.m_gameDBObject.Entry.DatabaseID + " at [" + i + ", " + j + " composite part doesn't have a parent");
                tileObject.m_state.m_error = 1;
                tileObject.m_state.m_placementValidity = PlacementValidationResult.NOT_ALLOWED_BLOCKED;
            }
            // A parent pointer that does not resolve is cleared and then marked the same way as a
            // part that never had a parent.
            if (tileObject.m_state.m_compositeParent != null && tileObject.m_state.m_compositeParent.GetEntity() == null)
            {
                Debug.LogWarning("Object " + tileObject.m_state.m_gameDBObject.Entry.DatabaseID + " at [" + i + ", " + j + " invalid composite parent has been cleared");
                tileObject.m_state.m_compositeParent = null;
                tileObject.m_state.m_error = 1;
                tileObject.m_state.m_placementValidity = PlacementValidationResult.NOT_ALLOWED_BLOCKED;
            }
            // The roles are tested in order with else-if, so only the first matching component is
            // checked. A user with none of the four behaviors is kept.
            if (tileObject.User != null)
            {
                if (tileObject.User.GetComponent<BehaviorDoctor>() != null && tileObject.User.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.AtHome)
                {
                    Debug.LogWarning("Object " + tileObject.m_state.m_gameDBObject.Entry.DatabaseID + " at [" + i + ", " + j + " user at home has been cleared");
                    tileObject.User = null;
                }
                else if (tileObject.User.GetComponent<BehaviorNurse>() != null && tileObject.User.GetComponent<BehaviorNurse>().m_state.m_nurseState == NurseState.AtHome)
                {
                    Debug.LogWarning("Object " + tileObject.m_state.m_gameDBObject.Entry.DatabaseID + " at [" + i + ", " + j + " user at home has been cleared");
                    tileObject.User = null;
                }
                else if (tileObject.User.GetComponent<BehaviorLabSpecialist>() != null && tileObject.User.GetComponent<BehaviorLabSpecialist>().m_state.m_labSpecialistState == LabSpecialistState.AtHome)
                {
                    Debug.LogWarning("Object " + tileObject.m_state.m_gameDBObject.Entry.DatabaseID + " at [" + i + ", " + j + " user at home has been cleared");
                    tileObject.User = null;
                }
                else if (tileObject.User.GetComponent<BehaviorJanitor>() != null && tileObject.User.GetComponent<BehaviorJanitor>().m_state.m_janitorState == BehaviorJanitorState.AtHome)
                {
                    Debug.LogWarning("Object " + tileObject.m_state.m_gameDBObject.Entry.DatabaseID + " at [" + i + ", " + j + " user at home has been cleared");
                    tileObject.User = null;
                }
            }
            // This check expects every patient owner to also carry a HospitalizationComponent.
            if (tileObject.Owner != null && tileObject.Owner.GetComponent<BehaviorPatient>() != null && tileObject.Owner.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Dead)
            {
                Debug.LogError("Object " + tileObject.m_state.m_gameDBObject.Entry.DatabaseID + " at [" + i + ", " + j + " dead owner has been cleared");
                tileObject.Owner = null;
                AnalyticsManager.Instance.CreateEvent("core.HandledError", "core.ErrorType", "Dead owner of " + tileObject.m_state.m_gameDBObject.Entry.DatabaseID + " has been cleared");
            }
        }

        /// <summary>
        /// Recomputes each room's validity flags from scratch and remembers the previous value to
        /// detect changes. Achievements and the dirty mark fire only when the result differs from
        /// what was stored, while ambience is checked for every room.
        /// </summary>
        public void ValidateRooms()
        {
            foreach (Room room in m_rooms)
            {
                room.ValidateExposedToOutdoors(this);

                RoomValidity validityState = room.m_roomPersistentData.m_valid;
                // The value is reset to default so the checks below can combine flags with |=.
                room.m_roomPersistentData.m_valid = default(RoomValidity);

                // DEPARTMENT_CLOSED is assigned rather than OR-ed, which is safe here because no
                // other flag has been set yet.
                if (room.m_roomPersistentData.m_department == null)
                {
                    Debug.LogWarning("Room " + room.m_roomPersistentData.m_roomType.Entry.DatabaseID + " has been assigned to default department.");
                    room.m_roomPersistentData.m_department = Hospital.Instance.m_defaultDepartment;
                    Hospital.Instance.m_defaultDepartment.AddRoom(room);
                }
                else if (room.m_roomPersistentData.m_department.GetEntity().IsClosed())
                {
                    room.m_roomPersistentData.m_valid = RoomValidity.DEPARTMENT_CLOSED;
                }

                if (room.m_roomPersistentData.m_roomType.Entry.RequiredEquipment != null)
                {
                    // The missing-tag maps are rebuilt only for room types with required
                    // equipment; other rooms keep whatever maps they already had.
                    room.m_roomPersistentData.m_missingTags = new FakeMap<string, int>();
                    room.m_roomPersistentData.m_missingOptionalTags = new FakeMap<string, int>();

                    foreach (GameDBRoomEquipmentRequirement requiredTag in room.m_roomPersistentData.m_roomType.Entry.RequiredEquipment)
                    {
                        // If a requirement has MinCount 2 and the room holds 1 matching object,
                        // MISSING_EQUIPMENT is set and the map stores 2, the required minimum, not
                        // the shortfall. A requirement with MinCount 0 and no matching object only
                        // adds the tag with 1 to the optional map.
                        if (room.GetObjectCountWithTag(requiredTag.Tag, this, true) < requiredTag.MinCount)
                        {
                            room.m_roomPersistentData.m_valid |= RoomValidity.MISSING_EQUIPMENT;
                            room.m_roomPersistentData.m_missingTags.Put(requiredTag.Tag, requiredTag.MinCount);
                        }

                        if (room.GetObjectCountWithTag(requiredTag.Tag, this, true) == 0 && requiredTag.MinCount == 0)
                        {
                            room.m_roomPersistentData.m_missingOptionalTags.Put(requiredTag.Tag, 1);
                        }
                    }
                }

                // IsAccessible reads the grids from the last ValidateAccessibility and
                // ValidateAccessibilityPatients calls, so the grids must be current for this flag
                // to be right.
                if (!IsAccessible(room, AccessRights.STAFF))
                {
                    room.m_roomPersistentData.m_valid |= RoomValidity.INACCESSIBLE;
                }

                if (IsOutdoors(room))
                {
                    room.m_roomPersistentData.m_valid |= RoomValidity.OUTDOORS;
                }

                // Procedure rooms use the procedure rules, and room types whose rights compare at
                // or below PATIENT use the patient grid. Both checks raise the same
                // INACCESSIBLE_PATIENTS flag.
                if (room.m_roomPersistentData.m_roomType.Entry.AccessRights == AccessRights.PATIENT_PROCEDURE && !IsAccessible(room, AccessRights.PATIENT_PROCEDURE))
                {
                    room.m_roomPersistentData.m_valid |= RoomValidity.INACCESSIBLE_PATIENTS;
                }
                if (room.m_roomPersistentData.m_roomType.Entry.AccessRights <= AccessRights.PATIENT && !IsAccessible(room, AccessRights.PATIENT))
                {
                    room.m_roomPersistentData.m_valid |= RoomValidity.INACCESSIBLE_PATIENTS;
                }

                if (room.m_roomPersistentData.m_reservedByCharacter != null && room.m_roomPersistentData.m_reservedByCharacter.GetEntity() == null)
                {
                    Debug.LogWarning("Room " + room.m_roomPersistentData.m_roomType.Entry.DatabaseID + " was reserved by a deleted character (janitor?)");
                    room.m_roomPersistentData.m_reservedByCharacter = null;
                }

                // Each branch needs at least one employee with the given behavior whose home room
                // is this room and who is not fired. Doctors are needed for the doctor's office,
                // general surgery office and on-call room. Nurses are needed for the nurses'
                // station and reception, and lab specialists for rooms tagged
                // lab_specialist_workspace.
                if (room.m_roomPersistentData.m_roomType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_DOCTORS_OFFICE"))
                {
                    if (!HasEmployee<BehaviorDoctor>(room))
                    {
                        room.m_roomPersistentData.m_valid |= RoomValidity.MISSING_STAFF;
                    }
                }
                else if (room.m_roomPersistentData.m_roomType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_GENERAL_SURGERY_OFFICE"))
                {
                    if (!HasEmployee<BehaviorDoctor>(room))
                    {
                        room.m_roomPersistentData.m_valid |= RoomValidity.MISSING_STAFF;
                    }
                }
                else if (room.m_roomPersistentData.m_roomType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"))
                {
                    if (!HasEmployee<BehaviorDoctor>(room))
                    {
                        room.m_roomPersistentData.m_valid |= RoomValidity.MISSING_STAFF;
                    }
                }
                else if (room.m_roomPersistentData.m_roomType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION"))
                {
                    if (!HasEmployee<BehaviorNurse>(room))
                    {
                        room.m_roomPersistentData.m_valid |= RoomValidity.MISSING_STAFF;
                    }
                }
                else if (room.m_roomPersistentData.m_roomType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_RECEPTION"))
                {
                    if (!HasEmployee<BehaviorNurse>(room))
                    {
                        room.m_roomPersistentData.m_valid |= RoomValidity.MISSING_STAFF;
                    }
                }
                else if (room.m_roomPersistentData.m_roomType.Entry.HasTag("lab_specialist_workspace"))
                {
                    if (!HasEmployee<BehaviorLabSpecialist>(room))
                    {
                        room.m_roomPersistentData.m_valid |= RoomValidity.MISSING_STAFF;
                    }
                }

                // A room that gained no flag is stored as OK.
                if (room.m_roomPersistentData.m_valid == default(RoomValidity))
                {
                    room.m_roomPersistentData.m_valid = RoomValidity.OK;
                }

                // A room going from MISSING_EQUIPMENT to OK unlocks the builder achievement and is
                // marked dirty. A room that stays OK triggers neither.
                if (validityState != room.m_roomPersistentData.m_valid)
                {
                    if (room.m_roomPersistentData.m_valid == RoomValidity.OK)
                    {
                        AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_BUILDER"));
                    }
                    // The flags are combined, so patient inaccessibility is tested with a bit mask
                    // rather than by equality.
                    if ((room.m_roomPersistentData.m_valid & RoomValidity.INACCESSIBLE_PATIENTS) > 0)
                    {
                        AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_SHALL_NOT_PASS"));
                    }

                    room.SetDirty(true);
                }

                room.CheckAmbience();
            }
        }

        /// <summary>
        /// Scans the room's bounding box and skips tiles that are not in the room. With STAFF, any
        /// in-room tile still at 2 in the staff grid makes the room inaccessible. PATIENT_PROCEDURE
        /// also rejects tiles whose logistics access value, cast to int, is 30 or more, when the
        /// room type is a procedure room. With PATIENT, a room needs at least one reachable tile
        /// and no unreachable tile holding a blocking object.
        /// </summary>
        private bool IsAccessible(Room room, AccessRights accessRights)
        {
            // Only PATIENT starts with patientOnly true. For other rights, the final return gives
            // true unless an early return fired, so an in-room-empty box is accessible to staff
            // but not to patients.
            bool patientOnly = accessRights == AccessRights.PATIENT;

            for (int i = room.m_roomPersistentData.m_positionBottom.m_x; i <= room.m_roomPersistentData.m_positionTop.m_x; ++i)
            {
                for (int j = room.m_roomPersistentData.m_positionBottom.m_y; j <= room.m_roomPersistentData.m_positionTop.m_y; ++j)
                {
                    Vector2i position = new Vector2i(i, j);
                    if (!room.IsPositionInRoom(position))
                    {
                        continue;
                    }

                    switch (accessRights)
                    {
                        case AccessRights.STAFF:
                            if (m_accessibility[i, j] == 2)
                            {
                                return false;
                            }
                            break;
                        case AccessRights.PATIENT_PROCEDURE:
                            if (m_accessibility[i, j] == 2)
                            {
                                return false;
                            }
                            if (room.m_roomPersistentData.m_roomType.Entry.AccessRights == AccessRights.PATIENT_PROCEDURE && (int)m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[i, j] >= 30)
                            {
                                return false;
                            }
                            break;
                        case AccessRights.PATIENT:
                            if (m_accessibilityPatients[i, j] == 2 && IsAnyBlockingObjectAt(position, null))
                            {
                                return false;
                            }

                            // Any in-room tile that patients can reach clears the flag. A room
                            // whose tiles are all at 2 therefore returns false even without
                            // blocking objects.
                            if (m_accessibilityPatients[i, j] != 2)
                            {
                                patientOnly = false;
                            }
                            break;
                    }
                }
            }

            return !patientOnly;
        }

        /// <summary>
        /// A room counts as outdoors as soon as any one of its tiles is outdoors.
        /// </summary>
        private bool IsOutdoors(Room room)
        {
            for (int i = room.m_roomPersistentData.m_positionBottom.m_x; i <= room.m_roomPersistentData.m_positionTop.m_x; ++i)
            {
                for (int j = room.m_roomPersistentData.m_positionBottom.m_y; j <= room.m_roomPersistentData.m_positionTop.m_y; ++j)
                {
                    Vector2i position = new Vector2i(i, j);
                    if (room.IsPositionInRoom(position) && IsOutdoors(position))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Scans every hospital character and stops at the first match. It expects any character
        /// with component T to also carry an EmployeeComponent.
        /// </summary>
        private bool HasEmployee<T>(Room room) where T : GLib.Component
        {
            bool hasEmployee = false;

            foreach (Entity character in Hospital.Instance.m_characters)
            {
                if (character.GetComponent<T>() != null && character.GetComponent<EmployeeComponent>().m_state.m_homeRoom == room && !character.GetComponent<EmployeeComponent>().IsFired())
                {
                    hasEmployee = true;
                    break;
                }
            }

            return hasEmployee;
        }

        public virtual bool IsOutdoors(Vector2i position)
        {
            return IsOutdoors(position.m_x, position.m_y);
        }

        /// <summary>
        /// Positions outside the map count as outdoors, so (-1, 5) returns true. Inside the map,
        /// foundation values 0, 1 and 3 count as outdoors.
        /// </summary>
        public bool IsOutdoors(int x, int y)
        {
            if (x < 0 || y < 0 || x >= m_mapPersistentData.m_size.m_x || y >= m_mapPersistentData.m_size.m_y)
            {
                return true;
            }

            return m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == 0 || m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == 1 || m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == 3;
        }

        /// <summary>
        /// Tiles on the ground floor are never in midair. On other floors, a tile is in midair when
        /// its floor type is the FLOOR_TYPE_NONE entry. The position must lie inside the map, since
        /// it is not bounds-checked.
        /// </summary>
        public bool IsInMidair(Vector2i position)
        {
            if (m_floorIndex == 0)
            {
                return false;
            }

            return m_mapPersistentData.m_tiles[position.m_x, position.m_y].FloorType == Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_NONE");
        }

        /// <summary>
        /// Only the ground floor can have locked tiles, and only where the foundation value is 3.
        /// The position must be inside the map.
        /// </summary>
        public bool IsLocked(Vector2i position)
        {
            return m_floorIndex == 0 && m_mapPersistentData.m_foundationsLayer.m_foundations[position.m_x, position.m_y] == 3;
        }

        /// <summary>
        /// The roof is the floor with the highest index in the hospital's floor list.
        /// </summary>
        public bool IsRoof()
        {
            return m_floorIndex == Hospital.Instance.m_floors.Count - 1;
        }

        public bool IsRoof(Vector2i position)
        {
            return IsRoof(position.m_x, position.m_y);
        }

        /// <summary>
        /// An in-bounds tile is roof in two cases: on a middle floor (index above 0, not the top)
        /// where the tile is outdoors, or on the top floor where the foundation value is 2. With 3
        /// floors, a floor-1 tile on foundation 0 is roof, while a floor-2 tile is roof only on
        /// foundation 2.
        /// </summary>
        public bool IsRoof(int x, int y)
        {
            return x >= 0 && y >= 0 && x < m_mapPersistentData.m_size.m_x && y < m_mapPersistentData.m_size.m_y && (m_floorIndex > 0 && !IsRoof() && IsOutdoors(x, y)
                || IsRoof() && m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == 2);
        }

        /// <summary>
        /// Allocates a fresh grid and fills it from the given start tile. In the result, 0 marks
        /// reached tiles and 2 marks unreached ones.
        /// </summary>
        public byte[,] FloodFill(Vector2i position)
        {
            byte[,] result = new byte[Size.m_x, Size.m_y];

            FloodFill(position, result);

            return result;
        }

        /// <summary>
        /// Resets the whole grid to 2, seeds the start tile, then repeats full sweeps until one
        /// sweep marks nothing new. Only tiles from 1 to Size - 2 are ever expanded, so a start
        /// tile on the map edge stays 1 and spreads nowhere.
        /// </summary>
        public void FloodFill(Vector2i position, byte[,] result)
        {
            for (int i = 0; i < Size.m_x; ++i)
            {
                for (int j = 0; j < Size.m_y; ++j)
                {
                    result[i, j] = 2;
                }
            }

            // The start position must lie inside the grid.
            result[position.m_x, position.m_y] = 1;
            bool stillFlooding = true;
            while (stillFlooding)
            {
                stillFlooding = false;
                for (int i = 1; i < Size.m_x - 1; i++)
                {
                    for (int j = 1; j < Size.m_y - 1; j++)
                    {
                        if (result[i, j] == 1)
                        {
                            // A tile's SE wall lies between it and i - 1, and its SW wall between
                            // it and j - 1. Moving to i + 1 therefore checks the neighbor's SE
                            // slot, while moving to i - 1 checks this tile's own slot.
                            if (m_mapPersistentData.m_tileWalls[i + 1, j].m_wallSE == null && result[i + 1, j] == 2)
                            {
                                result[i + 1, j] = 1;
                                stillFlooding = true;
                            }

                            if (m_mapPersistentData.m_tileWalls[i, j + 1].m_wallSW == null && result[i, j + 1] == 2)
                            {
                                result[i, j + 1] = 1;
                                stillFlooding = true;
                            }

                            if (m_mapPersistentData.m_tileWalls[i, j].m_wallSE == null && result[i - 1, j] == 2)
                            {
                                result[i - 1, j] = 1;
                                stillFlooding = true;
                            }

                            if (m_mapPersistentData.m_tileWalls[i, j].m_wallSW == null && result[i, j - 1] == 2)
                            {
                                result[i, j - 1] = 1;
                                stillFlooding = true;
                            }

                            // A processed tile drops from 1 to 0, so it is never expanded twice.
                            // Tiles marked ahead of the sweep are expanded in the same sweep,
                            // while tiles behind it wait for the next one.
                            result[i, j] = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs the same sweep as the position overload, but keeps the caller's seeds and
        /// existing values. Only tiles still at 2 can be claimed, and tiles already at 0 act as
        /// reached without spreading again.
        /// </summary>
        public void FloodFill(byte[,] result)
        {
            bool stillFlooding = true;
            while (stillFlooding)
            {
                stillFlooding = false;
                for (int i = 1; i < Size.m_x - 1; ++i)
                {
                    for (int j = 1; j < Size.m_y - 1; ++j)
                    {
                        if (result[i, j] == 1)
                        {
                            if (m_mapPersistentData.m_tileWalls[i + 1, j].m_wallSE == null && result[i + 1, j] == 2)
                            {
                                result[i + 1, j] = 1;
                                stillFlooding = true;
                            }

                            if (m_mapPersistentData.m_tileWalls[i, j + 1].m_wallSW == null && result[i, j + 1] == 2)
                            {
                                result[i, j + 1] = 1;
                                stillFlooding = true;
                            }

                            if (m_mapPersistentData.m_tileWalls[i, j].m_wallSE == null && result[i - 1, j] == 2)
                            {
                                result[i - 1, j] = 1;
                                stillFlooding = true;
                            }

                            if (m_mapPersistentData.m_tileWalls[i, j].m_wallSW == null && result[i, j - 1] == 2)
                            {
                                result[i, j - 1] = 1;
                                stillFlooding = true;
                            }

                            result[i, j] = 0;
                        }
                    }
                }
            }
        }
    }
}
