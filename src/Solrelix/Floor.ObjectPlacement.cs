/*
 * Decides whether an object type may be placed on a tile of this floor, and adds single objects
 * and composite objects to the per-tile slots of m_tileObjects. CanPlaceObject converts the
 * incoming position and orientation to map space through IsometricCameraUtils, then runs an
 * ordered chain of checks where the first failure decides the PlacementValidationResult. The chain
 * covers bounds, locked area, mid-air, indoor/outdoor, tile occupancy, walls, room limits, access
 * tiles, connected slots of nearby objects and the access of neighbouring objects. AddObject
 * applies the same rotation unless noRotation is set. It stores a new TileObject in the center,
 * attachment or one of four edge slots and registers it with a department. AddCompositeObject
 * places each part through AddObject and then links the parts under one CompositeObject.
 */
using GLib;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Solrelix
{
  public partial class Floor : NavigationInfoProvider
  {
    /// <summary>
    /// True when any of the tile's six slots (center, attachment and the four edges) holds an
    /// object whose User is set. There is no bounds check, so the position must index inside
    /// m_tileObjects.
    /// </summary>
    public bool IsAnyReservedObjectAt(Vector2i position)
    {
      // && binds tighter than ||, so each pair reads "slot filled and has a user"; the inner
      // parentheses do not change the result.
      return m_tileObjects[position.m_x, position.m_y].m_centerObject != null && m_tileObjects[position.m_x, position.m_y].m_centerObject.User != null || m_tileObjects[position.m_x, position.m_y].m_attachmentObject != null && m_tileObjects[position.m_x, position.m_y].m_attachmentObject.User != null || (m_tileObjects[position.m_x, position.m_y].m_ObjectNW != null && m_tileObjects[position.m_x, position.m_y].m_ObjectNW.User != null || m_tileObjects[position.m_x, position.m_y].m_ObjectNE != null && m_tileObjects[position.m_x, position.m_y].m_ObjectNE.User != null || m_tileObjects[position.m_x, position.m_y].m_ObjectSE != null && m_tileObjects[position.m_x, position.m_y].m_ObjectSE.User != null) || m_tileObjects[position.m_x, position.m_y].m_ObjectSW != null && m_tileObjects[position.m_x, position.m_y].m_ObjectSW.User != null;
    }

    /// <summary>
    /// True when a center object exists and all four edge slots are empty. The attachment slot is
    /// not examined, so a center object carrying an attachment still counts.
    /// </summary>
    public bool IsOnlyCenterObjectAt(Vector2i position)
    {
      return m_tileObjects[position.m_x, position.m_y].m_centerObject != null && m_tileObjects[position.m_x, position.m_y].m_ObjectNW == null && (m_tileObjects[position.m_x, position.m_y].m_ObjectNE == null && m_tileObjects[position.m_x, position.m_y].m_ObjectSE == null) && m_tileObjects[position.m_x, position.m_y].m_ObjectSW == null;
    }

    /// <summary>
    /// Takes position and orientation before rotation; every grid lookup uses the rotated values.
    /// The checks return early, so their order decides which code the caller sees. ignoreWalls,
    /// ignoreAttachmentParent and ignoreLockedArea each skip only their own checks.
    /// </summary>
    public PlacementValidationResult CanPlaceObject(
      GameDBObject objectType,
      Vector2i position,
      Direction orientation,
      bool ignoreWalls = false,
      bool ignoreAttachmentParent = false,
      bool ignoreLockedArea = false)
    {
      Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(position.m_x, position.m_y);
      Direction rotatedDirectionInverse = IsometricCameraUtils.GetRotatedDirectionInverse(orientation);
      // Excludes a one-tile border: with m_size.m_x = 10, only x from 1 to 8 passes. That keeps
      // the x±1 and y±1 lookups in the wall and neighbour checks below inside the arrays.
      if (rotatedPosition.m_x < 1 || rotatedPosition.m_x >= m_size.m_x - 1 || (rotatedPosition.m_y < 1 || rotatedPosition.m_y >= m_size.m_y - 1))
        return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
      // Only floor 0 has this check; a foundation value of 3 at the tile rejects the placement
      // unless ignoreLockedArea is set.
      if ((m_floorIndex == 0 && !ignoreLockedArea) && m_mapPersistentData.m_foundationsLayer.m_foundations[rotatedPosition.m_x, rotatedPosition.m_y] == 3)
        return PlacementValidationResult.NOT_ALLOWED_LOCKED_AREA;
      // Types tagged ui_decals skip the mid-air check.
      if (IsInMidair(rotatedPosition) && !objectType.HasTag("ui_decals"))
        return PlacementValidationResult.NOT_ALLOWED_IN_MIDAIR;
      if (objectType.Placement == ObjectPlacement.OUTDOORS && !IsOutdoors(rotatedPosition))
        return PlacementValidationResult.NOT_ALLOWED_ONLY_OUTDOORS;
      // IsRoof takes no position, so this test is made for the floor as a whole.
      if ((objectType.Placement == ObjectPlacement.INDOORS || objectType.HasTag("ui_equipment")) && IsRoof())
        return PlacementValidationResult.NOT_ALLOWED_ROOF;
      if ((objectType.Placement == ObjectPlacement.INDOORS || objectType.AttachedToCeiling) && IsOutdoors(rotatedPosition))
        return PlacementValidationResult.NOT_ALLOWED_ONLY_INDOORS;
      // Only runs when MinWallDistance is positive, passing this floor and that distance to
      // IsAnythingBehind.
      if (objectType.MinWallDistance > 0 && IsAnythingBehind(new Vector2f(rotatedPosition.m_x, rotatedPosition.m_y), this, objectType.MinWallDistance, false))
        return PlacementValidationResult.NOT_ALLOWED_TOO_CLOSE;
      // An existing attachment blocks the tile unless the new type is the door preview blocker. It
      // also passes when the attachment's entry allows objects on walls above, the new type is
      // wall- or ceiling-attached, and ignoreWalls is false.
      if (m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_attachmentObject != null && objectType != DoorPreview.sm_doorPreviewBlockingObject && (!m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_attachmentObject.m_state.m_gameDBObject.Entry.AllowsObjectsOnWallsAbove || (!objectType.AttachedToWall && !objectType.AttachedToCeiling || ignoreWalls)))
        return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
      // Same rule as for an attachment, applied to a lone center object. Types attached to an
      // object skip this and the next branch and are judged by the attachment checks further down.
      if (IsOnlyCenterObjectAt(rotatedPosition) && !objectType.AttachedToObject)
      {
        if (objectType != DoorPreview.sm_doorPreviewBlockingObject && (!m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_centerObject.m_state.m_gameDBObject.Entry.AllowsObjectsOnWallsAbove || (!objectType.AttachedToWall && !objectType.AttachedToCeiling || ignoreWalls)))
          return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
      }
      else if (IsAnyObjectAt(rotatedPosition) && !objectType.AttachedToObject)
      {
        // Reached when edge slots are filled. Every path in this branch returns, so later checks
        // only run for an empty tile, a passing lone center object, or an attachment type. Prefab
        // objects block outright.
        if (IsAnyPrefabObjectAt(rotatedPosition))
          return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
        // An edge-placed type is blocked only by an object already on the same edge.
        if (objectType.PlacedToEdge)
        {
          switch (rotatedDirectionInverse)
          {
            case Direction.NW:
              if (m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_ObjectNW != null)
                return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
              break;
            case Direction.NE:
              if (m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_ObjectNE != null)
                return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
              break;
            case Direction.SW:
              if (m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_ObjectSW != null)
                return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
              break;
            case Direction.SE:
              if (m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_ObjectSE != null)
                return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
              break;
          }
        }
        // Returns ALLOWED at once, skipping the wall, access, slot and neighbour checks below.
        if (objectType.AllowsObjectsOnWallsAbove && m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_attachmentObject == null && m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_centerObject == null)
          return PlacementValidationResult.ALLOWED;
        // Wall-attached corner types may share the tile only with edge objects that are themselves
        // wall-attached and allowed in corners.
        if (objectType.AttachedToWall && objectType.AllowedInCorners)
        {
          if (m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_ObjectNW != null && (!m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_ObjectNW.m_state.m_gameDBObject.Entry.AttachedToWall || !m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_ObjectNW.m_state.m_gameDBObject.Entry.AllowedInCorners))
            return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
          if (m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_ObjectNE != null && (!m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_ObjectNE.m_state.m_gameDBObject.Entry.AttachedToWall || !m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_ObjectNE.m_state.m_gameDBObject.Entry.AllowedInCorners))
            return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
          if (m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_ObjectSE != null && (!m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_ObjectSE.m_state.m_gameDBObject.Entry.AttachedToWall || !m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_ObjectSE.m_state.m_gameDBObject.Entry.AllowedInCorners))
            return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
          if (m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_ObjectSW != null && (!m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_ObjectSW.m_state.m_gameDBObject.Entry.AttachedToWall || !m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_ObjectSW.m_state.m_gameDBObject.Entry.AllowedInCorners))
            return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
          return PlacementValidationResult.ALLOWED;
        }
        return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
      }
      // GetForcedOrientation gets the unrotated position, as in AddObject. A non-default result
      // replaces the direction used by every later access, wall and slot check.
      Direction buildingObjectOrientation = GetForcedOrientation(position, objectType);
      if (buildingObjectOrientation != default(Direction))
        rotatedDirectionInverse = buildingObjectOrientation;
      // The stretcher tile derived from the tile and direction must be free, and must lie in the
      // same room as the object; two null rooms count as the same.
      if (objectType.HasTag("transport_point"))
      {
        Vector2i stretcherTile = TileObject.GetDefaultStretcherTile(rotatedPosition, rotatedDirectionInverse);
        if (IsAnyBlockingObjectAt(stretcherTile, null))
          return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
        if (MapScriptInterface.Instance.GetRoomAt(rotatedPosition, m_floorIndex) != MapScriptInterface.Instance.GetRoomAt(stretcherTile, m_floorIndex))
          return PlacementValidationResult.NOT_ALLOWED_NO_ACCESS;
      }
      if (objectType.AttachedToObject)
      {
        if (!ignoreAttachmentParent)
        {
          // A parent whose slot forces attachment orientation overrides the direction used below.
          if (m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_centerObject != null && m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_centerObject.m_state.m_gameDBObject.Entry.AttachmentSlot != null && m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_centerObject.m_state.m_gameDBObject.Entry.AttachmentSlot.ForcesAttachmentOrientation)
            rotatedDirectionInverse = m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_centerObject.Orientation;
          if (m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_centerObject == null)
            return PlacementValidationResult.NOT_ALLOWED_ATTACHMENT_NO_PARENT;
          // A parent can hold only one attachment.
          if (m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_centerObject != null && m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_attachmentObject != null)
            return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
        }
        // Not gated by ignoreAttachmentParent.
        if (IsAnyWallObjectAt(rotatedPosition) && !objectType.AllowsObjectsOnWallsAbove)
          return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
        if (!ignoreAttachmentParent)
        {
          // The parent must have an AttachmentSlot and must accept this type; otherwise the result
          // is WRONG_PARENT.
          if (m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_centerObject != null && m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_centerObject.m_state.m_gameDBObject.Entry.AttachmentSlot == null)
            return PlacementValidationResult.NOT_ALLOWED_ATTACHMENT_WRONG_PARENT;
          if (m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_centerObject != null && !m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_centerObject.m_state.m_gameDBObject.Entry.AcceptsAttachment(objectType))
            return PlacementValidationResult.NOT_ALLOWED_ATTACHMENT_WRONG_PARENT;
        }
      }
      // Each facing looks for a wall on one side of the tile. Facing NW at (5,7), the check reads
      // the SE wall record of (6,7). It fails if a door is there, or if that record has no SE wall
      // and (6,7) is not itself a wall tile.
      if (objectType.AttachedToWall && !ignoreWalls)
      {
        switch (rotatedDirectionInverse)
        {
          case Direction.NW:
            if (m_mapPersistentData.m_tileWalls[rotatedPosition.m_x + 1, rotatedPosition.m_y].m_doorSE != null || m_mapPersistentData.m_tileWalls[rotatedPosition.m_x + 1, rotatedPosition.m_y].m_wallSE == null && !m_tileObjects[rotatedPosition.m_x + 1, rotatedPosition.m_y].IsWall())
              return PlacementValidationResult.NOT_ALLOWED_NO_WALL;
            break;
          case Direction.NE:
            if (m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y + 1].m_doorSW != null || m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y + 1].m_wallSW == null && !m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y + 1].IsWall())
              return PlacementValidationResult.NOT_ALLOWED_NO_WALL;
            break;
          case Direction.SE:
            if (m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_doorSE != null || m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_wallSE == null && !m_tileObjects[rotatedPosition.m_x - 1, rotatedPosition.m_y].IsWall())
              return PlacementValidationResult.NOT_ALLOWED_NO_WALL;
            break;
          case Direction.SW:
            if (m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_doorSW != null || m_mapPersistentData.m_tileWalls[rotatedPosition.m_x, rotatedPosition.m_y].m_wallSW == null && !m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y - 1].IsWall())
              return PlacementValidationResult.NOT_ALLOWED_NO_WALL;
            break;
        }
      }
      // roomAt is reused by the single-object, access and connected-slot checks below.
      Room roomAt = MapScriptInterface.Instance.GetRoomAt(rotatedPosition, m_floorIndex);
      // A room type naming TagOnlySingleObject holds one object with that tag; if any is already
      // counted, a second carrying the tag is rejected.
      if (roomAt != null && roomAt.m_roomPersistentData.m_roomType.Entry.TagOnlySingleObject != null && (roomAt.GetObjectCountWithTag(roomAt.m_roomPersistentData.m_roomType.Entry.TagOnlySingleObject, this, false) > 0 && objectType.HasTag(roomAt.m_roomPersistentData.m_roomType.Entry.TagOnlySingleObject)))
        return PlacementValidationResult.NOT_ALLOWED_BLOCKED_ALREADY_PLACED;
      // A non-null but empty AccessPositions array matches neither this branch nor the next, so no
      // access check runs. NotInteractable types also skip both.
      if (objectType.AccessPositions != null && objectType.AccessPositions.Length > 0 && !objectType.NotInteractable)
      {
        if (objectType.AccessPositionsHaveToBeFree)
        {
          // Tags of the room at the tile; the list is empty when there is no room, room type or
          // tag array.
          List<string> roomTags = roomAt == null || !(roomAt.m_roomPersistentData.m_roomType != (GameDBRoomType) null) || roomAt.m_roomPersistentData.m_roomType.Entry.Tags == null ? new List<string>() : roomAt.m_roomPersistentData.m_roomType.Entry.Tags.ToList<string>();
          foreach (Vector2i usePosition in objectType.AccessPositions)
          {
            // Each access offset is turned by the direction and added to the tile, so the same
            // offset lands on different tiles for each facing.
            Vector2i useTile = rotatedPosition + TileObject.TransformUsePositionForDirection(usePosition, rotatedDirectionInverse);
            // Collects the allowed tags of connected slots at this same offset, keeping only slots
            // with no room tag or one the room has. That list is passed to IsAnyBlockingObjectAt
            // for this access tile.
            List<string> slotAllowedTags = objectType.ConnectedSlots == null ? new List<string>() : objectType.ConnectedSlots.Where<GameDBConnectedSlot>(slot => slot.PositionX == usePosition.m_x && slot.PositionY == usePosition.m_y).Where<GameDBConnectedSlot>(slot => string.IsNullOrEmpty(slot.RoomTag) || roomTags.Contains(slot.RoomTag)).SelectMany<GameDBConnectedSlot, string>(slot => slot.AllowedTags).ToList<string>();
            // In this mode every access tile must pass; the first failure rejects.
            if (IsAnyBlockingObjectAt(useTile, slotAllowedTags) || !IsAccessibleIgnoreDoors(useTile, rotatedPosition))
              return PlacementValidationResult.NOT_ALLOWED_NO_ACCESS;
          }
        }
        else
        {
          // Otherwise one free, reachable access tile is enough.
          bool hasFreeAccess = false;
          foreach (Vector2i accessPosition in objectType.AccessPositions)
          {
            Vector2i accessTile = rotatedPosition + TileObject.TransformUsePositionForDirection(accessPosition, rotatedDirectionInverse);
            if (!IsAnyBlockingObjectAt(accessTile, null) && IsAccessibleIgnoreDoors(accessTile, rotatedPosition))
            {
              hasFreeAccess = true;
              break;
            }
          }
          if (!hasFreeAccess)
            return PlacementValidationResult.NOT_ALLOWED_NO_ACCESS;
        }
      }
      else if (objectType.AccessPositions == null && !objectType.NotInteractable)
      {
        // Types without access positions use one default use tile in front. Edge-placed types need
        // not have it free but still need it reachable.
        Vector2i underUsePositionForDirection = TileObject.GetDefaultUsePositionForDirection(rotatedPosition, rotatedDirectionInverse);
        if (!objectType.PlacedToEdge && IsAnyBlockingObjectAt(underUsePositionForDirection, null))
          return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
        if (!IsAccessibleIgnoreDoors(underUsePositionForDirection, rotatedPosition))
          return PlacementValidationResult.NOT_ALLOWED_NO_ACCESS;
      }
      // A wall object that is not edge-placed cannot share the tile with a center object.
      if (!objectType.PlacedToEdge && objectType.AttachedToWall && m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_centerObject != null)
        return PlacementValidationResult.NOT_ALLOWED_BLOCKED;
      // Only slots whose RoomTag the current room has are checked. With no room, none are.
      if (objectType.ConnectedSlots != null && objectType.ConnectedSlots.Length > 0 && !objectType.NotInteractable)
      {
        foreach (GameDBConnectedSlot connectedSlot in objectType.ConnectedSlots)
        {
          if (roomAt != null && roomAt.m_roomPersistentData.m_roomType != (GameDBRoomType) null && roomAt.m_roomPersistentData.m_roomType.Entry.HasTag(connectedSlot.RoomTag))
          {
            Vector2i slotTile = rotatedPosition + TileObject.TransformUsePositionForDirection(new Vector2i(connectedSlot.PositionX, connectedSlot.PositionY), rotatedDirectionInverse);
            // The slot tile must be in the same room as the object.
            if (roomAt != MapScriptInterface.Instance.GetRoomAt(slotTile, m_floorIndex))
              return PlacementValidationResult.NOT_ALLOWED_NO_ACCESS;
            TileObject centerTileObjectSafe = GetCenterTileObjectSafe(slotTile.m_x, slotTile.m_y);
            // With CheckFreeCenterObject, a center object on the slot tile must carry one of the
            // slot's allowed tags. GetCenterTileObjectSafe returns null outside the grid, which
            // passes.
            if (connectedSlot.CheckFreeCenterObject && centerTileObjectSafe != null && !centerTileObjectSafe.HasAnyTag(connectedSlot.AllowedTags))
              return PlacementValidationResult.NOT_ALLOWED_NO_ACCESS;
          }
        }
      }
      // Returns ALLOWED_NOT_ACCESSIBLE without running the connected-slot and neighbour checks
      // below.
      if (objectType.BlockedAboveOtherObjects && m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_centerObject != null)
        return PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE;
      // onConnectedSlot becomes true once the object lands on any nearby connected slot whose allowed tags
      // it carries; that approval also skips the neighbour-access checks further down and changes
      // the final result.
      bool onConnectedSlot = false;
      // Scans a window reaching 3 tiles each way from the placement, as returned by GetSafeRange.
      // At (5,5) it requests (2,2) to (8,8).
      Range2i safeRange = MapEditorController.sm_instance.GetSafeRange(rotatedPosition + new Vector2i(-3, -3), rotatedPosition + new Vector2i(3, 3));
      for (int x = safeRange.m_start.m_x; x <= safeRange.m_end.m_x; ++x)
      {
        for (int y = safeRange.m_start.m_y; y <= safeRange.m_end.m_y; ++y)
        {
          // The neighbour's own room decides which of its slots apply.
          Room neighbourRoom = m_roomTiles[x, y];
          TileObject tileObject = (TileObject) null;
          // If both are present, the attachment wins when it has connected slots, so only one
          // object per tile is examined.
          if (m_tileObjects[x, y].m_attachmentObject != null && m_tileObjects[x, y].m_attachmentObject.m_state.m_gameDBObject.Entry.ConnectedSlots != null)
            tileObject = m_tileObjects[x, y].m_attachmentObject;
          else if (m_tileObjects[x, y].m_centerObject != null && m_tileObjects[x, y].m_centerObject.m_state.m_gameDBObject.Entry.ConnectedSlots != null)
            tileObject = m_tileObjects[x, y].m_centerObject;
          if (tileObject != null)
          {
            // Nothing may be placed on a transport point's stretcher tile.
            if (tileObject.HasTag("transport_point"))
            {
              Vector2i defaultStretcherTile = TileObject.GetDefaultStretcherTile(tileObject.m_state.m_position, tileObject.Orientation);
              if (rotatedPosition == defaultStretcherTile)
                return PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS;
            }
            bool blocksReservedSlot = false;
            foreach (GameDBConnectedSlot connectedSlot in tileObject.m_state.m_gameDBObject.Entry.ConnectedSlots)
            {
              // A null RoomTag applies in any room.
              if (connectedSlot.RoomTag == null || neighbourRoom != null && neighbourRoom.m_roomPersistentData.m_roomType.Entry.HasTag(connectedSlot.RoomTag))
              {
                // The slot offset is turned by the neighbour's orientation. A neighbour at (4,6)
                // whose offset turns into (1,0) has its slot at (5,6).
                Vector2i slotPosition = TileObject.TransformUsePositionForDirection(new Vector2i(connectedSlot.PositionX, connectedSlot.PositionY), tileObject.Orientation);
                if (tileObject.m_state.m_position + slotPosition == rotatedPosition)
                {
                  foreach (string allowedTag in connectedSlot.AllowedTags)
                  {
                    if (objectType.HasTag(allowedTag))
                    {
                      onConnectedSlot = true;
                      break;
                    }
                  }
                  // Types attached to an object never count as blocking a slot.
                  if (!onConnectedSlot && !objectType.AttachedToObject)
                    blocksReservedSlot = true;
                }
              }
            }
            // A later matching slot can still set onConnectedSlot, so the rejection waits until every slot
            // of this neighbour has been checked.
            if (blocksReservedSlot && !onConnectedSlot)
              return PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS;
          }
        }
      }
      // onConnectedSlot is not reset between neighbours, so one match anywhere in the window also
      // lets later non-matching slots pass and skips this block. Non-blocking types skip it too.
      // The four lookups stay in bounds because of the border check.
      if (!onConnectedSlot && !objectType.NonBlocking)
      {
        if (AreObjectsOnlyAccessibleFrom(new Vector2i(rotatedPosition.m_x - 1, rotatedPosition.m_y), rotatedPosition))
          return PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS;
        if (AreObjectsOnlyAccessibleFrom(new Vector2i(rotatedPosition.m_x + 1, rotatedPosition.m_y), rotatedPosition))
          return PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS;
        if (AreObjectsOnlyAccessibleFrom(new Vector2i(rotatedPosition.m_x, rotatedPosition.m_y + 1), rotatedPosition))
          return PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS;
        if (AreObjectsOnlyAccessibleFrom(new Vector2i(rotatedPosition.m_x, rotatedPosition.m_y - 1), rotatedPosition))
          return PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS;
      }
      // CONNECTED tells the caller the object sits on an approved connected slot.
      return onConnectedSlot ? PlacementValidationResult.CONNECTED : PlacementValidationResult.ALLOWED;
    }

    /// <summary>
    /// Returns true when an object on testedPosition would lose its needed access if something were
    /// placed on placementPosition. Any object giving true is enough.
    /// </summary>
    private bool AreObjectsOnlyAccessibleFrom(Vector2i testedPosition, Vector2i placementPosition)
    {
      // The slot order matters: center, attachment, NE, NW, SE, SW, and the early returns stop at
      // the first object that decides.
      foreach (TileObject tileObject in new TileObject[6]{ m_tileObjects[testedPosition.m_x, testedPosition.m_y].m_centerObject, m_tileObjects[testedPosition.m_x, testedPosition.m_y].m_attachmentObject, m_tileObjects[testedPosition.m_x, testedPosition.m_y].m_ObjectNE, m_tileObjects[testedPosition.m_x, testedPosition.m_y].m_ObjectNW, m_tileObjects[testedPosition.m_x, testedPosition.m_y].m_ObjectSE, m_tileObjects[testedPosition.m_x, testedPosition.m_y].m_ObjectSW })
      {
        if (tileObject != null)
        {
          GameDBObject entry = tileObject.m_state.m_gameDBObject.Entry;
          if (entry.AccessPositions != null && entry.AccessPositions.Length > 0)
          {
            if (!entry.AccessPositionsHaveToBeFree)
            {
              bool hasOtherAccess = false;
              foreach (Vector2i accessPosition in entry.AccessPositions)
              {
                Vector2i accessTile = testedPosition + TileObject.TransformUsePositionForDirection(accessPosition, tileObject.Orientation);
                // For objects needing only one access tile, the placement tile is not counted.
                // With access tiles (3,4) and (5,4), placing at (3,4) while (5,4) is blocked gives
                // true.
                if (accessTile != placementPosition && !IsAnyBlockingObjectAt(accessTile, null))
                {
                  hasOtherAccess = true;
                  break;
                }
              }
              if (!hasOtherAccess)
                return true;
            }
            else
            {
              // For objects needing all access tiles, any one landing on the placement gives true.
              // Otherwise the method returns false here, so this object alone decides the tile.
              foreach (Vector2i accessPosition in entry.AccessPositions)
              {
                Vector2i accessTile = testedPosition + TileObject.TransformUsePositionForDirection(accessPosition, tileObject.Orientation);
                if (accessTile == placementPosition)
                  return true;
              }
              return false;
            }
          }
          else if (entry.AccessPositions == null && !entry.PlacedToEdge)
          {
            // Objects without access positions and not edge-placed use their default use tile.
            if (TileObject.GetDefaultUsePositionForDirection(testedPosition, tileObject.Orientation) == placementPosition)
              return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Each part offset is turned by orientation and placed through AddObject in the same unrotated
    /// space. AddObject rotates it unless noRotation is set.
    /// </summary>
    public CompositeObject AddCompositeObject(
      GameDBCompositeObject compositeObjectType,
      Vector2i position,
      Direction orientation,
      Color materialColor,
      PrefabInstance prefabParent = null,
      bool silent = false,
      bool noRotation = false)
    {
      List<TileObject> parts = new List<TileObject>();
      foreach (GameDBCompositeObjectPart compositeObjectPart in compositeObjectType.CompositeObjectParts)
      {
        Vector2i partPosition = position + TileObject.TransformUsePositionForDirection(compositeObjectPart.TileOffset, orientation);
        // A part with the default orientation takes the composite's orientation; any other is
        // transformed by it.
        Direction partOrientation = compositeObjectPart.Orientation == default(Direction) ? orientation : TileObject.TransformOrientation(compositeObjectPart.Orientation, orientation);
        // Passing a null department lets AddObject pick the room's department or the active one.
        TileObject tileObject = AddObject(compositeObjectPart.ObjectRef.Entry, partPosition, partOrientation, materialColor, null, noRotation);
        // On a failed part the method returns null; parts added earlier are not removed here.
        if (tileObject == null)
        {
          Debug.LogError("Failed to add a composite object at " + position);
          return null;
        }
        parts.Add(tileObject);
        m_mapPersistentData.m_tiles[partPosition.m_x, partPosition.m_y].m_dirtLevel = 0.0f;
        if (prefabParent != null)
          tileObject.m_state.m_prefabParent = prefabParent;
      }
      // The composite keeps the map-space position and orientation, matching what AddObject stored
      // for the parts.
      CompositeObject compositeObject = new CompositeObject(compositeObjectType, noRotation ? position : IsometricCameraUtils.GetRotatedPosition(position.m_x, position.m_y), noRotation ? orientation : IsometricCameraUtils.GetRotatedDirectionInverse(orientation), materialColor);
      compositeObject.Init(73u);
      // Each part links back to the composite, and the composite lists each part.
      foreach (TileObject tileObject in parts)
      {
        tileObject.m_state.m_compositeParent = compositeObject;
        compositeObject.AddPart(tileObject);
      }
      // Registered on the floor and, if given, in the prefab parent's persistent data.
      m_compositeObjects.Add(compositeObject);
      if (prefabParent != null)
        prefabParent.m_persistentData.m_compositeObjects.Add(compositeObject);
      // silent skips the ambulance registration; the second argument is true only for the
      // helicopter tag.
      if (compositeObjectType.HasTag("ambulance") && !silent)
      {
        AmbulanceManager.Instance.AddAmbulance(compositeObject, false);
        InsuranceManager.Instance.RespawnImmobilePatients();
      }
      if (compositeObjectType.HasTag("helicopter") && !silent)
      {
        AmbulanceManager.Instance.AddAmbulance(compositeObject, true);
        InsuranceManager.Instance.RespawnImmobilePatients();
      }
      return compositeObject;
    }

    public void AddPrefabInstance(PrefabInstance prefabInstance)
    {
      m_prefabInstances.Add(prefabInstance);
    }

    /// <summary>
    /// Rejects index 0 in both axes as well as anything at or beyond m_size, returning null there.
    /// </summary>
    public TileObject GetCenterTileObjectSafe(int x, int y)
    {
      if (x > 0 && y > 0 && (x < m_size.m_x && y < m_size.m_y))
        return m_tileObjects[x, y].m_centerObject;
      return null;
    }

    public TileObject AddObject(
      GameDBObject objectType,
      Vector2i position,
      Direction orientation,
      Color materialColor,
      Department department = null,
      bool noRotation = false)
    {
      Vector2i mapPosition = noRotation ? position : IsometricCameraUtils.GetRotatedPosition(position.m_x, position.m_y);
      Direction mapOrientation = noRotation ? orientation : IsometricCameraUtils.GetRotatedDirectionInverse(orientation);
      // With no department given, the one owning the room at the map tile is used, or the
      // hospital's active department when the tile has no room.
      if (department == null)
      {
        if (m_roomTiles[mapPosition.m_x, mapPosition.m_y] == null)
          department = Hospital.Instance.m_activeDepartment.GetEntity();
        else
          department = m_roomTiles[mapPosition.m_x, mapPosition.m_y].m_roomPersistentData.m_department.GetEntity();
      }
      // The tile is marked dirty before any slot changes, even on paths that end up returning
      // null.
      m_tileObjects[mapPosition.m_x, mapPosition.m_y].SetDirty(true);
      if (!objectType.PlacedToEdge)
      {
        // With no center object on the tile, nothing is added and the method ends with null.
        if (objectType.AttachedToObject)
        {
          if (m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_centerObject != null)
          {
            // The parent's entry must have an AttachmentSlot here, as it is read without a null
            // check.
            if (m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_centerObject.m_state.m_gameDBObject.Entry.AttachmentSlot.ForcesAttachmentOrientation)
              mapOrientation = m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_centerObject.Orientation;
            // Any existing attachment is replaced without a check at this point.
            m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_attachmentObject = new TileObject(mapPosition, department, objectType, mapOrientation, materialColor, this);
            // The attachment and its parent reference each other.
            m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_attachmentObject.m_state.m_attachmentParent = m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_centerObject;
            m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_centerObject.m_state.m_attachment = m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_attachmentObject;
            department.AddObject(m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_attachmentObject);
            ValidateObjectsInARoom(mapPosition);
            if (objectType.LightAutomatic)
              m_tileObjects[mapPosition.m_x, mapPosition.m_y].UpdateAllObjects(0, 0.0f);
            return m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_attachmentObject;
          }
        }
        else
        {
          // If a center object already exists it is kept. It still has its orientation forced, is
          // added to the department again and is returned.
          if (m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_centerObject == null)
          {
            m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_centerObject = new TileObject(mapPosition, department, objectType, mapOrientation, materialColor, this);
            // Clears the tile's recorded user when a new center object is created.
            m_mapPersistentData.m_tiles[mapPosition.m_x, mapPosition.m_y].m_user = (Entity) null;
          }
          Direction buildingObjectOrientation = GetForcedOrientation(position, objectType);
          if (buildingObjectOrientation != default(Direction))
            m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_centerObject.Orientation = buildingObjectOrientation;
          department.AddObject(m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_centerObject);
          ValidateObjectsInARoom(mapPosition);
          if (objectType.LightAutomatic)
            m_tileObjects[mapPosition.m_x, mapPosition.m_y].UpdateAllObjects(0, 0.0f);
          return m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_centerObject;
        }
      }
      else
      {
        Direction buildingObjectOrientation = GetForcedOrientation(position, objectType);
        if (buildingObjectOrientation != default(Direction))
          mapOrientation = buildingObjectOrientation;
        // Edge objects go to the slot matching the final orientation, and an existing one is
        // reused. An orientation outside these four reaches the final return null.
        switch (mapOrientation)
        {
          case Direction.NW:
            if (m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_ObjectNW == null)
              m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_ObjectNW = new TileObject(mapPosition, department, objectType, mapOrientation, materialColor, this);
            department.AddObject(m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_ObjectNW);
            ValidateObjectsInARoom(mapPosition);
            return m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_ObjectNW;
          case Direction.NE:
            if (m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_ObjectNE == null)
              m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_ObjectNE = new TileObject(mapPosition, department, objectType, mapOrientation, materialColor, this);
            department.AddObject(m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_ObjectNE);
            ValidateObjectsInARoom(mapPosition);
            return m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_ObjectNE;
          case Direction.SE:
            if (m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_ObjectSE == null)
              m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_ObjectSE = new TileObject(mapPosition, department, objectType, mapOrientation, materialColor, this);
            department.AddObject(m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_ObjectSE);
            ValidateObjectsInARoom(mapPosition);
            return m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_ObjectSE;
          case Direction.SW:
            if (m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_ObjectSW == null)
              m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_ObjectSW = new TileObject(mapPosition, department, objectType, mapOrientation, materialColor, this);
            department.AddObject(m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_ObjectSW);
            ValidateObjectsInARoom(mapPosition);
            return m_tileObjects[mapPosition.m_x, mapPosition.m_y].m_ObjectSW;
        }
      }
      return null;
    }
  }
}
