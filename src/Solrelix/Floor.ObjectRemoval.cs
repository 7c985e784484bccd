/*
 * Removes placed objects from a floor's tile grid and keeps what remains consistent. Removal
 * enters through RemoveObjectsGradually or RemoveObject for one object per call, through
 * RemoveAllObjects for a whole tile, or through the composite and prefab helpers, which first
 * gather part positions and then clear each tile with RemoveAllObjectsInternal. RemoveObject's
 * single-object branch, the composite and prefab-object helpers and DeletePillar then call
 * ValidateObjectsInARoom on the affected positions. That method recomputes each object's placement
 * validity, accessibility and missing requirements from the layout left behind. Removal also
 * detaches characters from deleted desks and chairs and pays building refunds through the
 * hospital, while GetForcedOrientation reports which direction nearby connected slots impose on a
 * new object.
 */
using System;
using System.Collections.Generic;
using GLib;
using UnityEngine;


namespace Solrelix
{
    public partial class Floor : NavigationInfoProvider {
        /// <summary>
        /// Returns the direction that a connected slot of a nearby object forces on an object of
        /// type objectType placed at position, or Direction.None when no slot applies or more than
        /// one does. The position is first converted with GetRotatedPosition, and the bounds check,
        /// room lookup and slot comparison all use the converted value.
        /// </summary>
        public Direction GetForcedOrientation(Vector2i position, GameDBObject objectType)
        {
            Direction result = Direction.None;

            Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(position.m_x, position.m_y);

            // Out-of-bounds positions return None before any grid access.
            if (!this.IsInBounds(rotatedPosition))
            {
                return result;
            }

            // Counts every slot that targets the position; only a single match yields a direction,
            // so two slots claiming the same tile cancel out to None.
            int matchingSlotCount = 0;

            // The window spans offsets -3..+3 on both axes and is passed through GetSafeRange
            // before indexing, so an object stored on a tile outside that window is never
            // considered.
            Range2i safeRange = MapEditorController.sm_instance.GetSafeRange(rotatedPosition + new Vector2i(-3, -3), rotatedPosition + new Vector2i(3, 3));

            for (int k = safeRange.m_start.m_x; k <= safeRange.m_end.m_x; k++)
            {
                for (int l = safeRange.m_start.m_y; l <= safeRange.m_end.m_y; l++)
                {
                    TileObject tileObject = null;

                    // The attachment object is preferred when it defines ConnectedSlots, and the
                    // center object is used only otherwise, so at most one object per tile
                    // contributes slots.
                    if (this.m_tileObjects[k, l].m_attachmentObject != null && this.m_tileObjects[k, l].m_attachmentObject.m_state.m_gameDBObject.Entry.ConnectedSlots != null)
                    {
                        tileObject = this.m_tileObjects[k, l].m_attachmentObject;
                    }
                    else if (this.m_tileObjects[k, l].m_centerObject != null && this.m_tileObjects[k, l].m_centerObject.m_state.m_gameDBObject.Entry.ConnectedSlots != null)
                    {
                        tileObject = this.m_tileObjects[k, l].m_centerObject;
                    }

                    if (tileObject != null)
                    {
                        // Each slot's RoomTag is tested against the room at the queried position,
                        // not at the slot owner's position; a slot with a RoomTag never matches
                        // outside a room.
                        Room room = this.m_roomTiles[rotatedPosition.m_x, rotatedPosition.m_y];

                        foreach (GameDBConnectedSlot connectedSlot in tileObject.m_state.m_gameDBObject.Entry.ConnectedSlots)
                        {
                            if (connectedSlot.RoomTag == null || (room != null && room.m_roomPersistentData.m_roomType.Entry.HasTag(connectedSlot.RoomTag)))
                            {
                                // Slot offsets are stored for the unrotated layout and are turned
                                // by the owning object's orientation before being added to its
                                // position.
                                Vector2i positionOffset = TileObject.TransformUsePositionForDirection(new Vector2i(connectedSlot.PositionX, connectedSlot.PositionY), tileObject.Orientation);
                                
                                // A slot counts only if it lands exactly on the queried tile, has
                                // a ForcedDirection, and the new object carries one of its
                                // AllowedTags.
                                if (tileObject.m_state.m_position + positionOffset == rotatedPosition && connectedSlot.ForcedDirection != null && objectType.HasAnyTag(connectedSlot.AllowedTags))
                                {
                                    matchingSlotCount++;
                                    
                                    if (matchingSlotCount == 1)
                                    {
                                        // The stored name is parsed into Direction (Enum.Parse
                                        // throws for a name it doesn't recognise) and then rotated
                                        // by the owning object's orientation. The first match sets
                                        // the result, a second resets it to None, and any later
                                        // match keeps None.
                                        result = tileObject.TransformOrientation((Direction)Enum.Parse(typeof(Direction), connectedSlot.ForcedDirection));
                                    }
                                    else if (matchingSlotCount > 1)
                                    {
                                        result = Direction.None;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Revalidates around one tile. If the tile belongs to a room, every object of that room is
        /// checked; otherwise only the objects on that tile are. The room found, possibly null, is
        /// passed on so that room-tagged rules can tell whether a room exists.
        /// </summary>
        public void ValidateObjectsInARoom(Vector2i roomPosition)
        {
            Room roomAt = this.m_roomTiles[roomPosition.m_x, roomPosition.m_y];
            List<TileObject> allObjects;
            if (roomAt != null)
            {
                allObjects = roomAt.GetAllObjects(this);
            }
            else
            {
                allObjects = this.m_tileObjects[roomPosition.m_x, roomPosition.m_y].GetAllObjects();
            }
            this.ValidateObjectsInARoom(roomAt, allObjects);
        }

        /// <summary>
        /// Revalidates every object of the given room; room must not be null, since its object list
        /// is read directly.
        /// </summary>
        public void ValidateObjectsInARoom(Room room)
        {
            this.ValidateObjectsInARoom(room, room.GetAllObjects(this));
        }

        /// <summary>
        /// Recomputes placement validity for each object in allObjects. Each object starts as
        /// ALLOWED, and the checks then run in a fixed order: accessibility, required connected
        /// slots, required objects in the room, the blocked-above check and the transport point
        /// checks. A later result replaces an earlier one; for example, a MISSING_REQUIREMENT from
        /// slots becomes ALLOWED_NOT_ACCESSIBLE if the stretcher tile is occupied. Composite
        /// parents of failing parts are collected and notified after the loop.
        /// </summary>
        private void ValidateObjectsInARoom(Room room, List<TileObject> allObjects)
        {
            // A parent is added once per failure, so it can appear several times and is then
            // notified once per entry.
            List<CompositeObject> compositeParents = new List<CompositeObject>();
            
            foreach (TileObject tileObject in allObjects)
            {
                // Reset first, so that a result from an earlier validation pass never survives.
                tileObject.m_state.m_placementValidity = PlacementValidationResult.ALLOWED;
                
                GameDBObject entry = tileObject.m_state.m_gameDBObject.Entry;
                
                Vector2i position = tileObject.m_state.m_position;
                
                Direction orientation = tileObject.Orientation;
                
                bool isAccessible = false;
                
                bool missingRequirement = false;
                
                // Reachability: isAccessible is set when the object can be used from a free, reachable
                // tile. With AccessPositionsHaveToBeFree, every access tile must pass; otherwise
                // one tile is enough.
                if (entry.AccessPositions != null && entry.AccessPositions.Length > 0 && !entry.NotInteractable)
                {
                    // Every access tile must be free of blocking objects and reachable from the
                    // object's position with doors ignored; the first failure ends the scan.
                    if (entry.AccessPositionsHaveToBeFree)
                    {
                        bool allAccessFree = true;
                        
                        foreach (Vector2i accessPosition in entry.AccessPositions)
                        {
                            Vector2i accessTile = position + TileObject.TransformUsePositionForDirection(accessPosition, orientation);
                            
                            if (this.IsAnyBlockingObjectAt(accessTile, null) || !this.IsAccessibleIgnoreDoors(accessTile, position))
                            {
                                allAccessFree = false;
                                
                                break;
                            }
                        }
                        
                        isAccessible = allAccessFree;
                    }
                    else
                    {
                        // Here a single free, reachable access tile is enough.
                        foreach (Vector2i accessPosition in entry.AccessPositions)
                        {
                            Vector2i accessTile = position + TileObject.TransformUsePositionForDirection(accessPosition, orientation);
                            
                            if (!this.IsAnyBlockingObjectAt(accessTile, null) && this.IsAccessibleIgnoreDoors(accessTile, position))
                            {
                                isAccessible = true;
                                
                                break;
                            }
                        }
                    }
                }
                else if (entry.AccessPositions == null && !entry.NotInteractable)
                {
                    // With no AccessPositions list, the object is used from its default use tile
                    // for its orientation. PlacedToEdge skips the blocking-object test on that
                    // tile, but reachability is still required.
                    Vector2i defaultUsePositionForDirection = TileObject.GetDefaultUsePositionForDirection(position, orientation);
                    
                    if (entry.PlacedToEdge || !this.IsAnyBlockingObjectAt(defaultUsePositionForDirection, null))
                    {
                        if (this.IsAccessibleIgnoreDoors(defaultUsePositionForDirection, position))
                        {
                            isAccessible = true;
                        }
                    }
                }
                else if ((entry.AccessPositions != null && entry.AccessPositions.Length == 0) || entry.NotInteractable)
                {
                    // An empty access list or a non-interactable object needs no free tile and
                    // counts as accessible.
                    isAccessible = true;
                }
                
                // Missing requirements are rebuilt from scratch below, matching the validity reset
                // above.
                tileObject.ClearMissingRequirements();
                
                if (entry.ConnectedSlots != null)
                {
                    foreach (GameDBConnectedSlot slot in entry.ConnectedSlots)
                    {
                        // A slot with a RoomTag applies only inside a room of a matching type;
                        // outside any room, only untagged slots apply.
                        if (slot.RoomTag == null || (room != null && room.m_roomPersistentData.m_roomType.Entry.HasTag(slot.RoomTag)))
                        {
                            Vector2i slotPositionOffset = TileObject.TransformUsePositionForDirection(new Vector2i(slot.PositionX, slot.PositionY), orientation);
                            
                            // Only Required slots are checked for presence here; the other slots
                            // matter only in the accessibility pass below.
                            if (slot.Required)
                            {
                                Vector2i checkPosition = position + slotPositionOffset;
                                
                                TileObject centerObjectSafe = this.GetCenterTileObjectSafe(checkPosition.m_x, checkPosition.m_y);
                                
                                // With CheckFreeCenterObject set, a center object on the slot tile
                                // that lacks every allowed tag blocks the slot and gives
                                // ALLOWED_NOT_ACCESSIBLE rather than a missing requirement.
                                if (slot.CheckFreeCenterObject && centerObjectSafe != null && !centerObjectSafe.HasAnyTag(slot.AllowedTags))
                                {
                                    tileObject.m_state.m_placementValidity = PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE;
                                }
                                else if (!this.IsAnyObjectAt(checkPosition, slot.AllowedTags) && tileObject.m_state.m_placementValidity != PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE)
                                {
                                    tileObject.m_state.m_placementValidity = PlacementValidationResult.MISSING_REQUIREMENT;
                                    
                                    missingRequirement = true;
                                    
                                    tileObject.GetMissingRequirements().AddRange(slot.AllowedTags);
                                    
                                    if (tileObject.m_state.m_compositeParent != null)
                                    {
                                        // The composite parent entity is queued for
                                        // SetMissingRequirementToAllParts after the loop.
                                        compositeParents.Add(tileObject.m_state.m_compositeParent.GetEntity());
                                    }
                                }
                            }
                        }
                    }
                    
                    // When no required slot is missing, an object on any applicable slot tile
                    // makes this object accessible, even if its access tiles failed above.
                    if (!missingRequirement)
                    {
                        foreach (GameDBConnectedSlot slot in entry.ConnectedSlots)
                        {
                            if (slot.RoomTag == null || (room != null && room.m_roomPersistentData.m_roomType.Entry.HasTag(slot.RoomTag)))
                            {
                                Vector2i slotUsePosition = TileObject.TransformUsePositionForDirection(new Vector2i(slot.PositionX, slot.PositionY), orientation);
                                
                                if (this.IsAnyObjectAt(position + slotUsePosition))
                                {
                                    isAccessible = true;
                                    
                                    break;
                                }
                            }
                        }
                    }
                }
                
                // Blocked status is set only when no slot requirement is missing, so a missing
                // slot wins over inaccessibility here; the room-requirement checks below can still
                // overwrite it.
                if (!isAccessible && !missingRequirement)
                {
                    tileObject.m_state.m_placementValidity = PlacementValidationResult.NOT_ALLOWED_BLOCKED_ALREADY_PLACED;
                }
                
                // Each RequiredObjectsInRoom entry needs an object with its Tag in the same room,
                // within MaxDistance tiles.
                if (entry.RequiredObjectsInRoom != null && entry.RequiredObjectsInRoom.Length > 0)
                {
                    foreach (GameDBRequiredObject requirement in entry.RequiredObjectsInRoom)
                    {
                        // Outside a room, only requirements without a RoomTag fail, and they add
                        // no tag to the missing list; requirements that carry a RoomTag do not
                        // apply there.
                        if (room == null)
                        {
                            if (string.IsNullOrEmpty(requirement.RoomTag))
                            {
                                tileObject.m_state.m_placementValidity = PlacementValidationResult.MISSING_REQUIREMENT;
                                
                                if (tileObject.m_state.m_compositeParent != null)
                                {
                                    compositeParents.Add(tileObject.m_state.m_compositeParent.GetEntity());
                                }
                            }
                        }
                        else if (!string.IsNullOrEmpty(requirement.RoomTag) && !room.m_roomPersistentData.m_roomType.Entry.HasTag(requirement.RoomTag))
                        {
                        }
                        else
                        {
                            // Requirements whose RoomTag doesn't match the room's type fall into
                            // the empty branch above and are skipped; the rest search the room for
                            // the closest object with the required tag.
                            TileObject closestObject = MapScriptInterface.Instance.FindClosestObjectWithTags(tileObject.m_state.m_position, room, new string[] { requirement.Tag });
                            
                            if (closestObject == null)
                            {
                                tileObject.m_state.m_placementValidity = PlacementValidationResult.MISSING_REQUIREMENT;
                                
                                if (tileObject.m_state.m_compositeParent != null)
                                {
                                    compositeParents.Add(tileObject.m_state.m_compositeParent.GetEntity());
                                }
                                
                                tileObject.GetMissingRequirements().Add(requirement.Tag);
                            }
                            else
                            {
                                // Distances are compared squared. Example: MaxDistance 3 allows a
                                // squared length of 9, so an offset (2,2) with 8 passes and (3,1)
                                // with 10 fails.
                                int distanceSquared = (closestObject.m_state.m_position - tileObject.m_state.m_position).LengthSquared();
                                
                                if (distanceSquared > requirement.MaxDistance * requirement.MaxDistance)
                                {
                                    tileObject.m_state.m_placementValidity = PlacementValidationResult.MISSING_REQUIREMENT;
                                    
                                    if (tileObject.m_state.m_compositeParent != null)
                                    {
                                        compositeParents.Add(tileObject.m_state.m_compositeParent.GetEntity());
                                    }
                                    
                                    tileObject.GetMissingRequirements().Add(requirement.Tag);
                                }
                            }
                        }
                    }
                }

                // An object flagged BlockedAboveOtherObjects becomes ALLOWED_NOT_ACCESSIBLE
                // whenever the tile at its own position holds a center object.
                if (tileObject.m_state.m_gameDBObject.Entry.BlockedAboveOtherObjects && m_tileObjects[position.m_x, position.m_y].m_centerObject != null)
                {
                    tileObject.m_state.m_placementValidity = PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE;
                }

                // A transport point needs its default stretcher tile free of center objects and in
                // the same room as the point itself.
                if (entry.HasTag("transport_point"))
                {
                    if (MapScriptInterface.Instance.GetCenterObjectAt(tileObject.GetDefaultStretcherTile(), tileObject.GetFloorIndex()) != null)
                    {
                        tileObject.m_state.m_placementValidity = PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE;
                    }
                    
                    // The casts to object force a reference comparison of the two rooms, so two
                    // nulls (both tiles outside any room) count as the same room.
                    if ((object)MapScriptInterface.Instance.GetRoomAt(position, this.m_floorIndex) != (object)MapScriptInterface.Instance.GetRoomAt(tileObject.GetDefaultStretcherTile(), this.m_floorIndex))
                    {
                        tileObject.m_state.m_placementValidity = PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE;
                    }
                }

                // Both the object and its tile are flagged dirty for every validated object,
                // whether or not its validity changed.
                tileObject.SetDirty(true);
                
                this.m_tileObjects[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].SetDirty(true);
            }
            
            // Parents are notified only after every object in the list has been reset and
            // recomputed.
            foreach (CompositeObject compositeObject in compositeParents)
            {
                compositeObject.SetMissingRequirementToAllParts();
            }
        }

        /// <summary>
        /// Returns false when any of the four wall objects on neighboring tiles that face this wall
        /// object vetoes its removal; objects that aren't walls are always deletable here.
        /// Neighbors outside the map are skipped by the bounds checks.
        /// </summary>
        private bool CanDeletePillar(TileObject tileObject)
        {
            if (tileObject.m_state.m_gameDBObject.Entry.IsWall)
            {
                Vector2i position = tileObject.m_state.m_position;
                
                // Each neighbor is checked on the side facing this tile: the NW object of the x-1
                // tile, the SE object of the x+1 tile, the NE object of the y-1 tile and the SW
                // object of the y+1 tile.
                if (position.m_x > 0 && !this.CanDeleteWallObject(this.m_tileObjects[position.m_x - 1, position.m_y].m_ObjectNW))
                {
                    return false;
                }
                
                if (position.m_x < this.m_size.m_x - 1 && !this.CanDeleteWallObject(this.m_tileObjects[position.m_x + 1, position.m_y].m_ObjectSE))
                {
                    return false;
                }
                
                if (position.m_y > 0 && !this.CanDeleteWallObject(this.m_tileObjects[position.m_x, position.m_y - 1].m_ObjectNE))
                {
                    return false;
                }
                
                if (position.m_y < this.m_size.m_y - 1 && !this.CanDeleteWallObject(this.m_tileObjects[position.m_x, position.m_y + 1].m_ObjectSW))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Removes wall-mounted objects from the same four neighboring wall slots that
        /// CanDeletePillar inspects, clearing each slot and revalidating around each removed
        /// object. Objects in those slots that aren't AttachedToWall stay in place.
        /// </summary>
        private void DeletePillar(Vector2i position)
        {
            if (position.m_x > 0)
            {
                TileObject objectNW = this.m_tileObjects[position.m_x - 1, position.m_y].m_ObjectNW;
                
                if (objectNW != null && objectNW.m_state.m_gameDBObject.Entry.AttachedToWall)
                {
                    // The object leaves its department before the slot is cleared; its own
                    // position is still read afterwards to choose where to revalidate.
                    objectNW.m_state.m_department.GetEntity().RemoveObject(objectNW);
                    
                    this.m_tileObjects[position.m_x - 1, position.m_y].m_ObjectNW = null;

                    ValidateObjectsInARoom(objectNW.m_state.m_position);
                }
            }
            if (position.m_x < this.m_size.m_x - 1)
            {
                TileObject objectSE = this.m_tileObjects[position.m_x + 1, position.m_y].m_ObjectSE;
                
                if (objectSE != null && objectSE.m_state.m_gameDBObject.Entry.AttachedToWall)
                {
                    objectSE.m_state.m_department.GetEntity().RemoveObject(objectSE);
                    
                    this.m_tileObjects[position.m_x + 1, position.m_y].m_ObjectSE = null;

                    ValidateObjectsInARoom(objectSE.m_state.m_position);
                }
            }
            if (position.m_y > 0)
            {
                TileObject objectNE = this.m_tileObjects[position.m_x, position.m_y - 1].m_ObjectNE;
                
                if (objectNE != null && objectNE.m_state.m_gameDBObject.Entry.AttachedToWall)
                {
                    objectNE.m_state.m_department.GetEntity().RemoveObject(objectNE);
                    
                    this.m_tileObjects[position.m_x, position.m_y - 1].m_ObjectNE = null;

                    ValidateObjectsInARoom(objectNE.m_state.m_position);
                }
            }
            if (position.m_y < this.m_size.m_y - 1)
            {
                TileObject objectSW = this.m_tileObjects[position.m_x, position.m_y + 1].m_ObjectSW;
                
                if (objectSW != null && objectSW.m_state.m_gameDBObject.Entry.AttachedToWall)
                {
                    objectSW.m_state.m_department.GetEntity().RemoveObject(objectSW);
                    
                    this.m_tileObjects[position.m_x, position.m_y + 1].m_ObjectSW = null;

                    ValidateObjectsInARoom(objectSW.m_state.m_position);
                }
            }
        }

        /// <summary>
        /// Removes at most one object per call. On floor 0, tiles whose foundation value is 3 are
        /// left untouched.
        /// </summary>
        public void RemoveObjectsGradually(Vector2i position, bool deleteElevatorsOnOtherFloors, bool doRefund)
        {
            if (this.m_floorIndex == 0 && this.m_mapPersistentData.m_foundationsLayer.m_foundations[position.m_x, position.m_y] == 3)
            {
                return;
            }
            // The top object comes from GetTopObject using the picker modifier currently set in
            // the map editor UI, so the same tile can yield different objects depending on that
            // setting.
            TileObject topObject = this.m_tileObjects[position.m_x, position.m_y].GetTopObject(MapEditorUIController.Instance.m_objectPickerModifier, true, false);
            this.RemoveObject(position, deleteElevatorsOnOtherFloors, doRefund, topObject);
        }

        /// <summary>
        /// Tries three cases in order. First, a standalone topObject (no composite or prefab
        /// parent) that passes CanDeletePillar is removed. Otherwise, a center object inside a
        /// prefab instance leads to deleting the whole instance. Otherwise, a center object inside
        /// a composite with no user and no owner leads to removing the whole composite. A null
        /// topObject, or one that fails the first test, falls through to the later cases.
        /// </summary>
        public void RemoveObject(Vector2i position, bool deleteElevatorsOnOtherFloors, bool doRefund, TileObject topObject)
        {
            if (topObject != null && topObject.m_state.m_compositeParent == null && topObject.m_state.m_prefabParent == null && this.CanDeletePillar(topObject))
            {
                if (topObject.m_state.m_department != null)
                {
                    topObject.m_state.m_department.GetEntity().RemoveObject(topObject);
                }
                else
                {
                    topObject.LogWarning("Object with no department!");
                }
                
                // Employees using the object as work desk or chair, and characters sitting on it
                // or walking to it, are detached before it leaves the grid.
                this.ClearWorkspace(topObject);
                
                this.ResetSitting(topObject);
                
                if (doRefund)
                {
                    // The refund is the tweakable percent of the object's cost, using integer
                    // division. Example: 75 percent of cost 150 gives 11250 / 100 = 112. Pay is
                    // called whether or not free building is on; only the floating notification
                    // depends on it.
                    int refundAmount = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_BUILDING_REFUND_PERCENT").Value * topObject.m_state.m_gameDBObject.Entry.Cost / 100;
                    Hospital.Instance.Pay(refundAmount, PaymentCategory.BUILDING_REFUNDS);
                    if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
                    {
                        NotificationManager.GetInstance().AddFloatingIngameNotification(IsometricCameraUtils.GetRotatedPositionInverse(position.m_x, position.m_y), "$" + refundAmount, UISettings.Instance.COLOR_BUDGET_GREEN);
                    }
                }
                // Wall objects first take down the wall-mounted objects on neighboring tiles,
                // before the wall itself leaves the tile.
                if (topObject.m_state.m_gameDBObject.Entry.IsWall)
                {
                    this.DeletePillar(topObject.m_state.m_position);
                }
                // The object leaves the tile only after the refund and pillar steps, which still
                // read its state.
                this.m_tileObjects[position.m_x, position.m_y].RemoveObject(topObject);
                // Clears the back reference held by the object this one was attached to, so the
                // parent no longer points at a removed attachment.
                if (topObject.m_state.m_attachmentParent != null)
                {
                    topObject.m_state.m_attachmentParent.GetEntity().m_state.m_attachment = null;
                }
                // Revalidates the room, or just the tile, at the removed position against the new
                // layout.
                this.ValidateObjectsInARoom(position);
            }
            else if (this.m_tileObjects[position.m_x, position.m_y].m_centerObject != null && this.m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_prefabParent != null)
            {
                if (this.m_tileObjects[position.m_x, position.m_y].m_centerObject != null && this.m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_prefabParent != null)
                {
                    // The prefab instance is reached through the tile's center object, not through
                    // topObject.
                    PrefabInstance prefabInstance = this.m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_prefabParent.GetEntity();
                    if (prefabInstance.CanBeDeleted())
                    {
                        // Delete runs only when CanBeDeleted allows it, and the instance is then
                        // dropped from this floor's list. This path gives no refund and does no
                        // revalidation.
                        prefabInstance.Delete();
                        this.m_prefabInstances.Remove(prefabInstance);
                        // For elevator prefabs, the same tile is cleared on every other floor.
                        // Those calls pass false for deleteElevatorsOnOtherFloors, so they don't
                        // fan out again, and false for the refund.
                        if (prefabInstance.m_persistentData.m_prefabObject != null && prefabInstance.m_persistentData.m_prefabObject.Entry.HasTag("ui_elevators") && deleteElevatorsOnOtherFloors)
                        {
                            foreach (Floor floor in Hospital.Instance.m_floors)
                            {
                                if (floor != this)
                                {
                                    floor.RemoveObjectsGradually(position, false, false);
                                }
                            }
                        }
                    }
                }
            }
            else if (this.m_tileObjects[position.m_x, position.m_y].m_centerObject != null)
            {
                // The composite path runs only when the tile has no attachment or its attachment
                // belongs to a composite, and only when the center object's composite has no user
                // and no owner.
                if (this.m_tileObjects[position.m_x, position.m_y].m_attachmentObject == null || this.m_tileObjects[position.m_x, position.m_y].m_attachmentObject.m_state.m_compositeParent != null)
                {
                    if (this.m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_compositeParent != null && this.m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_compositeParent.GetEntity().GetFirstUser() == null && this.m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_compositeParent.GetEntity().GetFirstOwner() == null)
                    {
                        // A refund is requested here regardless of the doRefund argument, and
                        // force is false, so the foundation guard still applies to each part.
                        this.RemoveCompositeObjects(position, false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Scans every character; employees whose work desk is this object have their workspace
        /// reset.
        /// </summary>
        public void ClearWorkspace(TileObject tileObject)
        {
            foreach (Entity character in Hospital.Instance.m_characters)
            {
                EmployeeComponent employeeComponent = character.GetComponent<EmployeeComponent>();
                if (employeeComponent != null && employeeComponent.m_state.m_workDesk == tileObject)
                {
                    employeeComponent.ResetWorkspace(false);
                }
            }
        }

        /// <summary>
        /// Detaches an attachment object: it leaves its department, both ends of the parent link
        /// are cleared, and its tile's attachment slot is emptied. The object must have a
        /// department and an attachment parent.
        /// </summary>
        public void RemoveAttachment(TileObject tileObject)
        {
            tileObject.m_state.m_department.GetEntity().RemoveObject(tileObject);
            
            // The parent's back reference is cleared before this object's own link, which is still
            // needed to reach the parent.
            tileObject.m_state.m_attachmentParent.GetEntity().m_state.m_attachment = null;
            
            tileObject.m_state.m_attachmentParent = null;
            
            this.m_tileObjects[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].m_attachmentObject = null;
        }

        /// <summary>
        /// Removes the whole composite that owns the tile's center object, if CanBeDeleted allows
        /// it. The composite leaves the floor's composite list, pays a refund when doRefund is set
        /// and drops its ambulance or helicopter registration; then every part's tile is cleared
        /// and revalidated. Nothing happens when the center object has no composite or deletion is
        /// refused, since the part list stays empty.
        /// </summary>
        public void RemoveCompositeObjects(Vector2i position, bool force, bool doRefund)
        {
            List<Vector2i> partPositions = new List<Vector2i>();
            if (this.m_tileObjects[position.m_x, position.m_y].m_centerObject != null && this.m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_compositeParent != null)
            {
                CompositeObject compositeObject = this.m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_compositeParent.GetEntity();
                
                if (compositeObject.CanBeDeleted())
                {
                    this.m_compositeObjects.Remove(compositeObject);
                    
                    if (doRefund)
                    {
                        // A ForceRefundPercent above zero replaces the tweakable percent. Example:
                        // cost 2000 with a tweakable 50 gives 1000, while ForceRefundPercent 100
                        // gives 2000.
                        int refundAmount = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_BUILDING_REFUND_PERCENT").Value * compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.Cost / 100;
                        
                        if (compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.ForceRefundPercent > 0)
                        {
                            refundAmount = compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.ForceRefundPercent * compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.Cost / 100;
                        }
                        
                        Hospital.Instance.Pay(refundAmount, PaymentCategory.BUILDING_REFUNDS);
                        
                        if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
                        {
                            NotificationManager.GetInstance().AddFloatingIngameNotification(IsometricCameraUtils.GetRotatedPositionInverse(position.m_x, position.m_y), "$" + refundAmount, UISettings.Instance.COLOR_BUDGET_GREEN);
                        }
                    }
                    
                    if (compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.HasTag("ambulance") || compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.HasTag("helicopter"))
                    {
                        AmbulanceManager.Instance.RemoveAmbulance(compositeObject);
                    }
                    
                    if (compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.HasTag("helicopter"))
                    {
                        // Helicopters also have their lens flare hidden on this floor.
                        MapEditorController.sm_instance.HideLensFlare(compositeObject, this.m_floorIndex);
                    }
                    
                    // Part positions are collected first and removal happens in a second loop, so
                    // the part list is fully read before any part is cleared.
                    foreach (EntityIDPointer<TileObject> entityIDPointer in compositeObject.m_compositeObjectPersistentData.m_parts)
                    {
                        partPositions.Add(entityIDPointer.GetEntity().m_state.m_position);
                    }
                }
            }
            
            foreach (Vector2i partPosition in partPositions)
            {
                // Parts are cleared while keeping wall, ceiling-attached and fence objects.
                // Per-part refunds apply only to objects not flagged PartOfCompositeObject.
                this.RemoveAllObjectsInternal(partPosition, force, false, doRefund);
                
                this.ValidateObjectsInARoom(partPosition);
            }
        }

        /// <summary>
        /// Removes the given composite the same way as RemoveCompositeObjects, but pays no refund.
        /// Force is set, so parts on floor 0 tiles with foundation value 3 are cleared too.
        /// </summary>
        public void RemoveCompositeObject(CompositeObject compositeObject)
        {
            List<Vector2i> partPositions = new List<Vector2i>();
            
            if (compositeObject.CanBeDeleted())
            {
                this.m_compositeObjects.Remove(compositeObject);
                
                if (compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.HasTag("ambulance") || compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.HasTag("helicopter"))
                {
                    AmbulanceManager.Instance.RemoveAmbulance(compositeObject);
                }
                
                if (compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.HasTag("helicopter"))
                {
                    MapEditorController.sm_instance.HideLensFlare(compositeObject, this.m_floorIndex);
                }
                
                foreach (EntityIDPointer<TileObject> entityIDPointer in compositeObject.m_compositeObjectPersistentData.m_parts)
                {
                    partPositions.Add(entityIDPointer.GetEntity().m_state.m_position);
                }
            }
            
            foreach (Vector2i position in partPositions)
            {
                this.RemoveAllObjectsInternal(position, true, false, false);
                
                this.ValidateObjectsInARoom(position);
            }
        }

        /// <summary>
        /// Clears the tiles of every object recorded in a prefab instance, including wall,
        /// ceiling-attached and fence objects, without force or refund, and then revalidates each
        /// tile. Pointers whose entity no longer exists are logged and skipped.
        /// </summary>
        public void RemovePrefabInstanceObjects(PrefabInstance prefabInstance)
        {
            List<Vector2i> objectPositions = new List<Vector2i>();
            
            foreach (EntityIDPointer<TileObject> entityIDPointer in prefabInstance.m_persistentData.m_tileObjects)
            {
                if (!entityIDPointer.CheckEntity())
                {
                    UnityEngine.Debug.LogWarning("Object in prefab isntance is missing, probably moved?");
                }
                else
                {
                    objectPositions.Add(entityIDPointer.GetEntity().m_state.m_position);
                }
            }
            
            foreach (Vector2i position in objectPositions)
            {
                this.RemoveAllObjectsInternal(position, false, true, false);
                
                this.ValidateObjectsInARoom(position);
            }
        }

        /// <summary>
        /// Destroys each door recorded in the prefab instance by matching it against its parent
        /// walls' SE or SW door slot and clearing that slot; a door found in neither slot is left
        /// alone. Walls are marked dirty once, after all doors are processed.
        /// </summary>
        public void RemovePrefabInstanceDoors(PrefabInstance prefabInstance)
        {
            foreach (EntityIDPointer<Door> entityIDPointer in prefabInstance.m_persistentData.m_doors)
            {
                Door door = entityIDPointer.GetEntity();
                
                if (door != null)
                {
                    TileWalls parentWalls = door.m_parent;
                    
                    if (parentWalls.m_doorSE == entityIDPointer)
                    {
                        parentWalls.m_doorSE.Destroy();
                        
                        parentWalls.m_doorSE = null;
                    }
                    else if (parentWalls.m_doorSW == entityIDPointer)
                    {
                        parentWalls.m_doorSW.Destroy();
                        
                        parentWalls.m_doorSW = null;
                    }
                }
                else
                {
                    UnityEngine.Debug.LogWarning("Missing door in prefab!");
                }
            }
            
            this.DirtyAllWalls();
        }

        /// <summary>
        /// Empties a tile. Standalone objects are removed one at a time from the top, and then a
        /// composite owning the center object is removed as a whole. noRefund is inverted into the
        /// refund flag for every step.
        /// </summary>
        public void RemoveAllObjects(Vector2i position, bool noRefund)
        {
            int passCount = 0;
            
            // Loops while the top object, picked with modifier None, exists and isn't part of a
            // composite. Each pass removes through RemoveObjectsGradually, which also deletes
            // elevators on other floors.
            while (this.m_tileObjects[position.m_x, position.m_y].GetTopObject(MapEditorUIController.ObjectPickerModifier.None, true, false) != null && this.m_tileObjects[position.m_x, position.m_y].GetTopObject(MapEditorUIController.ObjectPickerModifier.None, true, false).m_state.m_compositeParent == null)
            {
                this.RemoveObjectsGradually(position, true, !noRefund);
                
                passCount++;
                
                // Stops after 101 passes if the top object keeps surviving, for example when
                // RemoveObject refuses it, and logs a warning on that object.
                if (passCount > 100)
                {
                    this.m_tileObjects[position.m_x, position.m_y].GetTopObject(MapEditorUIController.ObjectPickerModifier.None, true, false).LogWarning("Failed to delete top object");
                    
                    break;
                }
            }
            
            // Composite handling follows RemoveCompositeObjects, except that Pay is skipped when
            // the refund comes out as zero.
            List<Vector2i> partPositions = new List<Vector2i>();
            
            if (this.m_tileObjects[position.m_x, position.m_y].m_centerObject != null && this.m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_compositeParent != null)
            {
                CompositeObject compositeObject = this.m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_compositeParent.GetEntity();
                
                if (compositeObject.CanBeDeleted())
                {
                    this.m_compositeObjects.Remove(compositeObject);
                    
                    if (compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.HasTag("ambulance") || compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.HasTag("helicopter"))
                    {
                        AmbulanceManager.Instance.RemoveAmbulance(compositeObject);
                    }
                    
                    if (compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.HasTag("helicopter"))
                    {
                        MapEditorController.sm_instance.HideLensFlare(compositeObject, this.m_floorIndex);
                    }
                    
                    foreach (EntityIDPointer<TileObject> entityIDPointer in compositeObject.m_compositeObjectPersistentData.m_parts)
                    {
                        partPositions.Add(entityIDPointer.GetEntity().m_state.m_position);
                    }
                    
                    if (!noRefund)
                    {
                        int refundAmount = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_BUILDING_REFUND_PERCENT").Value * compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.Cost / 100;
                        
                        if (compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.ForceRefundPercent > 0)
                        {
                            refundAmount = compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.ForceRefundPercent * compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.Cost / 100;
                        }
                        
                        if (refundAmount > 0)
                        {
                            Hospital.Instance.Pay(refundAmount, PaymentCategory.BUILDING_REFUNDS);
                            
                            if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
                            {
                                NotificationManager.GetInstance().AddFloatingIngameNotification(IsometricCameraUtils.GetRotatedPositionInverse(position.m_x, position.m_y), "$" + refundAmount, UISettings.Instance.COLOR_BUDGET_GREEN);
                            }
                        }
                    }
                }
            }
            
            foreach (Vector2i partPosition in partPositions)
            {
                // Parts are cleared with force false, so on floor 0 any part standing on a tile
                // with foundation value 3 stays.
                this.RemoveAllObjectsInternal(partPosition, false, false, !noRefund);
                
                this.ValidateObjectsInARoom(partPosition);
            }
        }

        /// <summary>
        /// Detaches every character from tileObject. Employees lose it as their work chair, anyone
        /// sitting on it stands up and their Behavior is told the chair is gone, and anyone walking
        /// over to sit on it has that cancelled. Every character must carry a WalkComponent, and
        /// sitters a Behavior.
        /// </summary>
        private void ResetSitting(TileObject tileObject)
        {
            foreach (Entity character in Hospital.Instance.m_characters)
            {
                EmployeeComponent employeeComponent = character.GetComponent<EmployeeComponent>();
                
                if (employeeComponent != null && employeeComponent.GetWorkChair() == tileObject)
                {
                    employeeComponent.ResetWorkChair();
                }
                
                if (character.GetComponent<WalkComponent>().IsSittingOn(tileObject))
                {
                    character.GetComponent<WalkComponent>().StandUp();
                    
                    character.GetComponent<WalkComponent>().m_state.m_objectSittingOn = null;
                    
                    character.GetComponent<Behavior>().OnChairDeleted();
                }
                
                if (character.GetComponent<WalkComponent>().IsWalkingTo(tileObject))
                {
                    character.GetComponent<WalkComponent>().ResetGoSit();
                }
            }
        }

        /// <summary>
        /// Clears one tile without regard to stacking order. The center object goes only if it and
        /// any attachment have no user and no owner. Other objects go one by one under the same
        /// rule, and when clearObjectsOnWalls is false, wall-attached, ceiling-attached and fence
        /// objects are kept. With refund set, each object not flagged PartOfCompositeObject is
        /// refunded.
        /// </summary>
        public void RemoveAllObjectsInternal(Vector2i position, bool force, bool clearObjectsOnWalls = true, bool refund = false)
        {
            // Without force, floor 0 tiles with foundation value 3 are left untouched.
            if (!force && this.m_floorIndex == 0 && this.m_mapPersistentData.m_foundationsLayer.m_foundations[position.m_x, position.m_y] == 3)
            {
                return;
            }
            
            // A missing attachment counts as free, but a missing center object does not, so an
            // empty center slot skips the center block.
            bool isAttachmentFree = this.m_tileObjects[position.m_x, position.m_y].m_attachmentObject == null || (this.m_tileObjects[position.m_x, position.m_y].m_attachmentObject.User == null && this.m_tileObjects[position.m_x, position.m_y].m_attachmentObject.Owner == null);
            
            bool isCenterObjectFree = this.m_tileObjects[position.m_x, position.m_y].m_centerObject != null && this.m_tileObjects[position.m_x, position.m_y].m_centerObject.User == null && this.m_tileObjects[position.m_x, position.m_y].m_centerObject.Owner == null;
            
            if (isAttachmentFree && isCenterObjectFree)
            {
                // Characters are detached from the center object before it is removed.
                this.ResetSitting(this.m_tileObjects[position.m_x, position.m_y].m_centerObject);

                if (this.m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_department != null && this.m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_department.GetEntity() != null)
                {
                    this.m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_department.GetEntity().RemoveObject(this.m_tileObjects[position.m_x, position.m_y].m_centerObject);
                    
                    if (!this.m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_gameDBObject.Entry.PartOfCompositeObject && refund)
                    {
                        int refundAmount = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_BUILDING_REFUND_PERCENT").Value * this.m_tileObjects[position.m_x, position.m_y].m_centerObject.m_state.m_gameDBObject.Entry.Cost / 100;
                        
                        // Amounts that truncate to zero are not paid and show no notification.
                        if (refundAmount > 0)
                        {
                            Hospital.Instance.Pay(refundAmount, PaymentCategory.BUILDING_REFUNDS);
                            
                            if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
                            {
                                NotificationManager.GetInstance().AddFloatingIngameNotification(IsometricCameraUtils.GetRotatedPositionInverse(position.m_x, position.m_y), "$" + refundAmount, UISettings.Instance.COLOR_BUDGET_GREEN);
                            }
                        }
                    }
                }
                else
                {
                    // An object without a department is only logged; its slot is still cleared
                    // below.
                    this.m_tileObjects[position.m_x, position.m_y].m_centerObject.LogWarning("Object with no department!");
                }
                
                // The center slot is cleared directly here, not through the tile's RemoveObject.
                this.m_tileObjects[position.m_x, position.m_y].m_centerObject = null;
            }
            foreach (TileObject tileObject in this.m_tileObjects[position.m_x, position.m_y].GetAllNonCenterObjects())
            {
                // Objects on walls or ceilings, and fences, survive when clearObjectsOnWalls is
                // false, which is what composite removal requests.
                if (clearObjectsOnWalls || (!tileObject.m_state.m_gameDBObject.Entry.AttachedToWall && !tileObject.m_state.m_gameDBObject.Entry.AttachedToCeiling && !tileObject.m_state.m_gameDBObject.Entry.HasTag("fence")))
                {
                    // Objects with no department, or with a user or an owner, stay on the tile.
                    if (tileObject != null && tileObject.m_state.m_department != null && tileObject.User == null && tileObject.Owner == null)
                    {
                        tileObject.m_state.m_department.GetEntity().RemoveObject(tileObject);
                        
                        this.m_tileObjects[position.m_x, position.m_y].RemoveObject(tileObject);
                        
                        if (!tileObject.m_state.m_gameDBObject.Entry.PartOfCompositeObject && refund)
                        {
                            int refundAmount = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_BUILDING_REFUND_PERCENT").Value * tileObject.m_state.m_gameDBObject.Entry.Cost / 100;
                            
                            if (refundAmount > 0)
                            {
                                Hospital.Instance.Pay(refundAmount, PaymentCategory.BUILDING_REFUNDS);
                                
                                if (!Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding)
                                {
                                    NotificationManager.GetInstance().AddFloatingIngameNotification(IsometricCameraUtils.GetRotatedPositionInverse(position.m_x, position.m_y), "$" + refundAmount, UISettings.Instance.COLOR_BUDGET_GREEN);
                                }
                            }
                        }
                    }
                }
            }
            // The tile is marked dirty even when nothing was removed.
            this.m_tileObjects[position.m_x, position.m_y].SetDirty(true);
        }
    }
}
