/*
 * Draws the per-room overlays for one floor on each call. Each room gets a tinted tile mesh, a
 * room-type icon, two status icon objects and a validation label, and one shared mesh covers the
 * roomless tiles. RenderRooms is the entry point: it builds a RoomData bundle per room on first
 * sight through CreateRoomData and rebuilds a room's tile mesh and label only when the room is
 * dirty. It places the icon on every call and destroys bundles for rooms that left the floor. Tile
 * colours come from GetRoomColor and GetColorForAccessRights, and ShowRoomAsBroken overrides them.
 */
using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;

public class RoomRenderer
{
    /// <summary>
    /// Depth for validation labels, passed as the z of the label's world position before the
    /// isometric conversion.
    /// </summary>
    private static readonly int LABELS_ZOFFSET = 10;
    /// <summary>
    /// Base depth for room icons; each icon adds a hundredth of its isometric depth, so icons still
    /// keep their order among themselves.
    /// </summary>
    private static readonly int ICON_ZOFFSET = 105;
    /// <summary>
    /// Depth for tile meshes: the roomless mesh feeds it into WorldToIsometric, while room meshes
    /// add a hundredth of the tile's isometric depth to it.
    /// </summary>
    private static readonly int ROOM_MARKERS_ZOFFSET = 110;
    /// <summary>
    /// Parent of markers and icons; RenderRooms hides it as a whole when the overlay is off.
    /// </summary>
    private readonly GameObject m_roomFolderSceneObject;
    /// <summary>
    /// Validation text objects live here, so hiding the marker folder does not hide them;
    /// RenderRooms toggles each label by itself.
    /// </summary>
    private readonly GameObject m_roomNameFolderSceneObject;
    /// <summary>
    /// One bundle of scene objects per room seen on this floor, added on first sight and removed
    /// once the room is no longer in the floor's list.
    /// </summary>
    private readonly Dictionary<Room, RoomData> m_roomData;
    /// <summary>
    /// Single mesh for every roomless tile that is indoors or locked; it is active only in the
    /// logistics view.
    /// </summary>
    private RendererObject m_noRoomMarker;
    private double m_pulseTime;
    private Material m_skewedFontMaterial;
    private Material m_floorMaterial;
    /// <summary>
    /// Tile atlas path read in Init; every RendererObject and the mesh texture lookup use it, so it
    /// must be set before any room is created.
    /// </summary>
    private string m_tileTexturePath;

    public RoomRenderer(GameObject roomFolderSceneObject, GameObject roomNameFolderSceneObject)
    {
        m_roomFolderSceneObject = roomFolderSceneObject;
        m_roomNameFolderSceneObject = roomNameFolderSceneObject;

        m_roomData = new Dictionary<Room, RoomData>();
    }

    /// <summary>
    /// Must run before RenderRooms, because the roomless marker and every later room object are
    /// created with m_tileTexturePath.
    /// </summary>
    public void Init()
    {
        m_tileTexturePath = Database.Instance.GetEntry<GameDBTweakableString>("TEXTURE_ASSET_FLOOR").Value;
        m_noRoomMarker = new RendererObject("RoomMarker", "Materials/floor_rooms", m_tileTexturePath, 1, false, true,
                                          m_roomFolderSceneObject);
        m_skewedFontMaterial = Resources.Load("Materials/skewed_font", typeof(Material)) as Material;
        m_floorMaterial = Resources.Load("Materials/floor", typeof(Material)) as Material;
    }

    /// <summary>
    /// Destroys every room bundle and empties the map; the roomless marker and the folders are left
    /// as they are.
    /// </summary>
    public void Destroy()
    {
        foreach(RoomData item in m_roomData.Values)
            item.Destroy();
        m_roomData.Clear();
    }

    /// <summary>
    /// Called once per frame for one floor; zoomScale sizes the tile quads built in
    /// CreateRoomHighlightGeometry.
    /// </summary>
    public void RenderRooms(Floor floor, FloorRenderData floorRenderData, LightMap2DUnity lightMap, float zoomScale)
    {
        m_pulseTime += Time.deltaTime;

        // Rooms are registered with the light map before the view-mode check, so lighting gets
        // them even while the overlay is hidden.
        foreach(Room room in floor.m_rooms)
            lightMap.AddRoom(room);

        // In non-normal floor render modes and in the game and doctor views the folder is hidden
        // and nothing below runs, so rooms that left the floor are not removed on those calls
        // either.
        if(floorRenderData.m_floorRenderMode != FloorRenderMode.NORMAL ||
            ViewModeController.Instance.m_currentMode == ViewModes.GAME_NO_WALLS ||
            ViewModeController.Instance.m_currentMode == ViewModes.GAME_WALLS ||
            ViewModeController.Instance.m_currentMode == ViewModes.DOCTOR_MODE)
        {
            m_roomFolderSceneObject.SetActive(false);
            return;
        }

        m_roomFolderSceneObject.SetActive(true);

        // Moves the folder by the floor's offset, so all its children sit on the right floor
        // level.
        m_roomFolderSceneObject.transform.localPosition = IsometricUtils.GetFloorOffset(floorRenderData.m_floorIndex);

        foreach(Room room in floor.m_rooms)
        {
            // The first sight of a room builds its scene objects; later calls reuse them.
            if(!m_roomData.ContainsKey(room))
                CreateRoomData(room);

            RoomData currentRoomData = m_roomData[room];

            // With the hide-rooms setting on, only highlighted rooms stay visible.
            bool hideRooms = SettingsManager.Instance.m_viewSettings.m_hideRooms.m_value && !MapEditorUIController.Instance.IsRoomHighlighted(room);

            // False only when this room is hovered while hide-rooms is on.
            bool showStatusIcons = room != MapEditorUIController.Instance.m_hoverOverObject ||
                                   !SettingsManager.Instance.m_viewSettings.m_hideRooms.m_value;

            if(currentRoomData.m_roomMarker != null)
                currentRoomData.m_roomMarker.m_gameObject.SetActive(!hideRooms);
            if(currentRoomData.m_validationText != null)
                currentRoomData.m_validationText.SetActive(!hideRooms);
            currentRoomData.m_roomIcon.m_gameObject.SetActive(!hideRooms);
            currentRoomData.m_roomIconEmployees.m_gameObject.SetActive(!hideRooms && showStatusIcons);
            currentRoomData.m_roomIconEquipment.m_gameObject.SetActive(!hideRooms && showStatusIcons);

            // Hidden rooms skip the rebuild and icon placement and keep their dirty flag for a
            // later call.
            if(hideRooms)
                continue;

            // Hovering a room, or the editor's department-rooms dirty flag, forces a rebuild on
            // this call.
            if(room == MapEditorUIController.Instance.m_hoverOverObject ||
                MapEditorUIController.Instance.m_departmentRoomsDirty)
                room.SetDirty(true);

            // The tile mesh and label are rebuilt only for dirty rooms; the reserved-tiles debug
            // setting forces a rebuild on every call.
            if(room.IsDirty() || SettingsManager.Instance.m_debugSettings.m_debugHighlightReservedTiles.m_value)
            {
                bool highlightColors = room.m_roomPersistentData.m_department == Hospital.Instance.m_activeDepartment &&
                                       (!SettingsManager.Instance.m_viewSettings.m_hideRooms.m_value ||
                                        room != MapEditorUIController.Instance.m_hoverOverObject);

                CreateRoomHighlightGeometry(room, highlightColors, floor, currentRoomData.m_roomMarker, zoomScale);
                CreateRoomValidationText(room, currentRoomData);
            }

            RendererObject roomIcon = m_roomData[room].m_roomIcon;

            // Icon size follows the smaller side of the room's largest area segment, capped at 5.
            // For example, an 8x3 segment gives 3, and when hovered the 1.1 factor makes the scale
            // 3*1.1/2 = 1.65, so the quad is 3.3 wide and 1.65 tall.
            int minAreaSegmentSize = Math.Min(5,
                                              Math.Min(room.GetBiggestAreaSegment().GetSize().m_x,
                                                       room.GetBiggestAreaSegment().GetSize().m_y));
            float iconScale = 1f;

            if(MapEditorUIController.Instance.m_hoverOverObject == room)
                iconScale *= 1.1f;

            // A rectangleCompensation of 1 makes the icon quad twice as wide as tall, the same 2:1
            // ratio as the tile quads.
            UpdateIconObject(room, roomIcon, room.m_roomPersistentData.m_roomType.Entry.TextureID, minAreaSegmentSize * iconScale / 2f, 1f);

            Vector2f position = room.GetCenter();
            // The room centre goes through the inverse camera rotation before the isometric
            // conversion, as the tile quads do, so the icon follows the view rotation.
            position = IsometricCameraUtils.GetRotatedPositionInverse(position.m_x, position.m_y);
            Vector3 isometricPosition = IsometricUtils.WorldToIsometric(new Vector3(position.m_x, position.m_y, 0));

            // The depth is ICON_ZOFFSET plus a hundredth of the isometric depth, which keeps icons
            // in a narrow band while preserving their relative order.
            roomIcon.m_gameObject.transform.localPosition = new Vector3(isometricPosition.x, isometricPosition.y,
                                                                        ICON_ZOFFSET + isometricPosition.z * 0.01f);

            m_roomData[room] = currentRoomData;

            // Clearing the flag here means later calls skip the rebuild until something marks the
            // room dirty again.
            room.SetDirty(false);
        }

        m_noRoomMarker.m_gameObject.SetActive(ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS);
        // The roomless mesh is rebuilt on every call, whether or not it is visible.
        CreateRoomHighlightGeometry(null, false, floor, m_noRoomMarker, zoomScale);

        // Rooms to drop are collected first, because removing keys while enumerating
        // m_roomData.Keys would throw.
        List<Room> deletionList = new List<Room>();

        foreach(Room roomData in m_roomData.Keys)
        {
            if(!floor.m_rooms.Contains(roomData))
            {
                m_roomData[roomData].Destroy();
                deletionList.Add(roomData);
            }
        }

        foreach(Room item in deletionList)
            m_roomData.Remove(item);
    }

    /// <summary>
    /// Restyles the label and sets its text and colour. It records the label's rendered size in
    /// m_textSize, then places the label near the room corner picked for the current rotation.
    /// </summary>
    private void CreateRoomValidationText(Room room, RoomData roomData)
    {
        roomData.m_validationText.GetComponent<TextMesh>().alignment = TextAlignment.Left;
        roomData.m_validationText.GetComponent<TextMesh>().characterSize = 0.175f;
        roomData.m_validationText.GetComponent<TextMesh>().fontStyle = FontStyle.Bold;
        UIManager.UpdateMeshFont(roomData.m_validationText);
        roomData.m_validationText.GetComponent<TextMesh>().text = room.GetValidationText();


        // Broken rooms get a muted red label; all others stay white.
        roomData.m_validationText.GetComponent<TextMesh>().color = ShowRoomAsBroken(room)
                                                                       ? new Color(0.8f, 0.4f, 0.4f)
                                                                       : Color.white;

        // The bounds are read after the text is set, so the size matches the new string.
        roomData.m_textSize = roomData.m_validationText.GetComponent<Renderer>().bounds.size;

        Vector2f top = room.GetTop();
        Vector2f bottom = room.GetBottom();
        Vector2f topmostPosition = Vector2f.ZERO_VECTOR;

        // Each rotation picks a different pair of the room's top and bottom coordinates as the
        // corner; any other direction leaves the position at the zero vector.
        switch (Hospital.Instance.m_state.m_rotation) {
            case Direction.NE:
                topmostPosition = IsometricCameraUtils.GetRotatedPositionInverse(top.m_x, bottom.m_y);
                break;

            case Direction.SW:
                topmostPosition = IsometricCameraUtils.GetRotatedPositionInverse(bottom.m_x, top.m_y);
                break;

            case Direction.SE:
                topmostPosition = IsometricCameraUtils.GetRotatedPositionInverse(bottom.m_x, bottom.m_y);
                break;

            case Direction.NW:
                topmostPosition = IsometricCameraUtils.GetRotatedPositionInverse(top.m_x, top.m_y);
                break;
        }

        // The label sits a quarter unit off that corner on both axes, at LABELS_ZOFFSET depth.
        roomData.m_textPosition = new Vector3(topmostPosition.m_x + 0.25f, topmostPosition.m_y + 0.25f,
                                              LABELS_ZOFFSET);
        roomData.m_validationText.transform.localPosition = IsometricUtils.WorldToIsometric(roomData.m_textPosition);
    }

    /// <summary>
    /// Creates the marker, icon and both status icon objects under the room folder and the label
    /// under the name folder, then stores the bundle under the room key.
    /// </summary>
    private void CreateRoomData(Room room)
    {
        RoomData currentRoomData = new RoomData();

        RendererObject roomObject = new RendererObject("RoomMarker", "Materials/floor_rooms", m_tileTexturePath, 1,
                                                       false, true, m_roomFolderSceneObject);
        currentRoomData.m_roomMarker = roomObject;

        RendererObject roomIcon = new RendererObject("FloorSelectionMarkerIcon", "Materials/floor_room_icons",
                                                     m_tileTexturePath, 1, false, true, m_roomFolderSceneObject);
        currentRoomData.m_roomIcon = roomIcon;

        RendererObject employeeIcon = new RendererObject("EmployeeStatuesIcon", "Materials/skewed_font", m_tileTexturePath, 1, m_roomFolderSceneObject);
        currentRoomData.m_roomIconEmployees = employeeIcon;
        RendererObject equipmentIcon = new RendererObject("EquipmentStatusIcon", "Materials/skewed_font", m_tileTexturePath, 1, m_roomFolderSceneObject);
        currentRoomData.m_roomIconEquipment = equipmentIcon;

        currentRoomData.m_validationText =
            GameObjectManager.CreateGameObject("FloorSelectionMarkerText", m_roomNameFolderSceneObject);
        currentRoomData.m_validationText.AddComponent<TextMesh>();


        // Because this is the only special material, we need to do this hack here.
        Texture texture = currentRoomData.m_validationText.GetComponent<Renderer>().material.mainTexture;
        // The texture read before the swap is put back afterwards, so the label keeps the
        // TextMesh's texture and not the one on the skewed font material.
        currentRoomData.m_validationText.GetComponent<Renderer>().material = m_skewedFontMaterial;
        currentRoomData.m_validationText.GetComponent<Renderer>().material.mainTexture = texture;

        currentRoomData.m_validationText.GetComponent<Renderer>().material.SetFloat("_Value", 2f);

        m_roomData[room] = currentRoomData;
    }

    /// <summary>
    /// Fills a single quad 1.25 units wide and 1 unit tall, times scale, maps the whole texture
    /// onto it, and uses the same two-triangle order as the icons.
    /// </summary>
    private static void UpdatePortraitMesh(RendererObject iconRendererObject, float scale = 1f)
    {
        iconRendererObject.m_meshData.m_vertices[0] =
            ((-Vector3.right * 1.25f * 0.5f) + (Vector3.up * 0.5f)) * scale;
        iconRendererObject.m_meshData.m_vertices[1] =
            ((Vector3.right * 1.25f * 0.5f) + (Vector3.up * 0.5f)) * scale;
        iconRendererObject.m_meshData.m_vertices[2] =
            ((-Vector3.right * 1.25f * 0.5f) - (Vector3.up * 0.5f)) * scale;
        iconRendererObject.m_meshData.m_vertices[3] =
            ((Vector3.right * 1.25f * 0.5f) - (Vector3.up * 0.5f)) * scale;

        iconRendererObject.m_meshData.m_texCoords[0] = Vector2.up;
        iconRendererObject.m_meshData.m_texCoords[1] = Vector2.one;
        iconRendererObject.m_meshData.m_texCoords[2] = Vector2.zero;
        iconRendererObject.m_meshData.m_texCoords[3] = Vector2.right;

        iconRendererObject.m_meshData.m_indices[0] = 0;
        iconRendererObject.m_meshData.m_indices[1] = 1;
        iconRendererObject.m_meshData.m_indices[2] = 2;
        iconRendererObject.m_meshData.m_indices[3] = 2;
        iconRendererObject.m_meshData.m_indices[4] = 1;
        iconRendererObject.m_meshData.m_indices[5] = 3;

        iconRendererObject.UpdateMesh();
    }

    /// <summary>
    /// Rewrites the first quad of the icon mesh. The half-width is rectangleCompensation times
    /// scale, the half-height is 0.5 times scale, and the texture coordinates come from atlas cell
    /// textureIndex.
    /// </summary>
    private static void UpdateIconObject(Room room, RendererObject iconRendererObject, int textureIndex,
                                         float scale = 1f, float rectangleCompensation = 1.25f)
    {
        Vector2[] texCoords = TileTextureHelper.GetTileTextureCooridnates(textureIndex);

        iconRendererObject.m_meshData.m_vertices[0] =
            ((-Vector3.right * rectangleCompensation) + (Vector3.up * 0.5f)) * scale;
        iconRendererObject.m_meshData.m_vertices[1] =
            ((Vector3.right * rectangleCompensation) + (Vector3.up * 0.5f)) * scale;
        iconRendererObject.m_meshData.m_vertices[2] =
            ((-Vector3.right * rectangleCompensation) - (Vector3.up * 0.5f)) * scale;
        iconRendererObject.m_meshData.m_vertices[3] =
            ((Vector3.right * rectangleCompensation) - (Vector3.up * 0.5f)) * scale;

        iconRendererObject.m_meshData.m_texCoords[0] = texCoords[0];
        iconRendererObject.m_meshData.m_texCoords[1] = texCoords[1];
        iconRendererObject.m_meshData.m_texCoords[2] = texCoords[2];
        iconRendererObject.m_meshData.m_texCoords[3] = texCoords[3];

        // Two triangles, 0-1-2 and 2-1-3, cover the quad; CreateRoomHighlightGeometry uses the
        // same order for each tile.
        iconRendererObject.m_meshData.m_indices[0] = 0;
        iconRendererObject.m_meshData.m_indices[1] = 1;
        iconRendererObject.m_meshData.m_indices[2] = 2;
        iconRendererObject.m_meshData.m_indices[3] = 2;
        iconRendererObject.m_meshData.m_indices[4] = 1;
        iconRendererObject.m_meshData.m_indices[5] = 3;

        Color vertexColorTint = Color.white;

        // ShowRoomAsBroken is true only while transparent rooms are off, so GetRoomColor returns
        // an access-rights or other-department colour here; multiplying by 0.8 scales its alpha as
        // well.
        if(ShowRoomAsBroken(room))
            vertexColorTint = GetRoomColor(room) * 0.8f;

        for(int i = 0; i < 4; i++)
            iconRendererObject.m_meshData.m_vertexColors[i] = vertexColorTint;

        iconRendererObject.UpdateMesh();
    }

    /// <summary>
    /// Builds one quad per tile. With a room, it covers each tile in the room's bounds that
    /// IsPositionInRoom accepts; with null, it covers each roomless tile that is indoors or locked.
    /// Capacity counts tiles, with four vertices and six indices each.
    /// </summary>
    public void CreateRoomHighlightGeometry(Room room, bool highlightColors, Floor floor, RendererObject rendererObject, float zoomScale)
    {
        // For a room the count comes from GetTileCount; for null it is counted below with the same
        // test that the drawing loop uses.
        int tiles = room != null ? room.GetTileCount() : 0;

        if (room == null) 
        {
            for(int xx = 0; xx < floor.m_size.m_x; xx++)
            {
                for(int yy = 0; yy < floor.m_size.m_y; yy++)
                {
                    if(floor.m_roomTiles[xx, yy] == null)
                    {
                        if(!floor.IsOutdoors(new Vector2i(xx, yy)) || floor.IsLocked(new Vector2i(xx, yy)))
                            tiles += 1;
                    }
                }
            }
        }

        // Buffers only grow here, so slots left over from an earlier, larger build are cleared
        // after drawing.
        if(rendererObject.m_meshData.m_capacity < tiles)
            rendererObject.Reserve(tiles);

        Vector3[] vertices = rendererObject.m_meshData.m_vertices;
        Vector2[] texCoords = rendererObject.m_meshData.m_texCoords;
        int[] indices = rendererObject.m_meshData.m_indices;
        Color[] colors = rendererObject.m_meshData.m_vertexColors;

        int tile = 0;
        // Ends up as the depth of the last tile written, and stays 0 when no tile is drawn.
        float zOffset = 0;

        if(room == null)
        {
            for(int xx = 0; xx < floor.m_size.m_x; xx++)
            {
                for(int yy = 0; yy < floor.m_size.m_y; yy++)
                {
                    if(floor.m_roomTiles[xx, yy] == null)
                    {
                        if(!floor.IsOutdoors(new Vector2i(xx, yy)) || floor.IsLocked(new Vector2i(xx, yy)))
                        {
                            Vector2[] texS = TileTextureHelper.GetTileTextureCooridnates(floor.m_tileRoomTextures[xx, yy]);
                            Vector2i pos = IsometricCameraUtils.GetRotatedPositionInverse(xx, yy);
                            // Here ROOM_MARKERS_ZOFFSET goes into the isometric conversion itself,
                            // unlike in the room branch.
                            Vector3 isoCoords = IsometricUtils.WorldToIsometric(new Vector3(pos.m_x, pos.m_y, ROOM_MARKERS_ZOFFSET));
                            zOffset = isoCoords.z;
                            // Vertices are flattened; the depth is applied once to the whole
                            // object at the end.
                            isoCoords.z = 0;

                            // Full-size quad, 2 units wide and 1 tall, times zoomScale, centred on
                            // the tile.
                            vertices[tile * 4] = ((-Vector3.right + Vector3.up * 0.5f) * zoomScale) + isoCoords;
                            vertices[tile * 4 + 1] = ((Vector3.right + Vector3.up * 0.5f) * zoomScale) + isoCoords;
                            vertices[tile * 4 + 2] = ((-Vector3.right - Vector3.up * 0.5f) * zoomScale) + isoCoords;
                            vertices[tile * 4 + 3] = ((Vector3.right - Vector3.up * 0.5f) * zoomScale) + isoCoords;

                            texCoords[tile * 4] = texS[0];
                            texCoords[tile * 4 + 1] = texS[1];
                            texCoords[tile * 4 + 2] = texS[2];
                            texCoords[tile * 4 + 3] = texS[3];

                            // Locked tiles take the other-department colour; the rest use their
                            // logistics access rights with forRoom false.
                            Color tint = floor.IsLocked(new Vector2i(xx, yy))
                                             ? UISettings.Instance.LOGISTICS_COLOR_OTHER_DEPARTMENT
                                             : GetColorForAccessRights(floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[xx, yy], false);

                            colors[tile * 4] = tint;
                            colors[tile * 4 + 1] = tint;
                            colors[tile * 4 + 2] = tint;
                            colors[tile * 4 + 3] = tint;

                            indices[tile * 6] = tile * 4;
                            indices[tile * 6 + 1] = tile * 4 + 1;
                            indices[tile * 6 + 2] = tile * 4 + 2;
                            indices[tile * 6 + 3] = tile * 4 + 2;
                            indices[tile * 6 + 4] = tile * 4 + 1;
                            indices[tile * 6 + 5] = tile * 4 + 3;

                            ++tile;
                        }
                    }
                }
            }

            // Index slots past the last drawn tile are set to zero, so leftover quads become
            // zero-area triangles and draw nothing.
            for(int i = tile; i < rendererObject.m_meshData.m_capacity; i++)
            {
                for(int j = 0; j < 6; j++)
                    indices[i * 6 + j] = 0;
            }
        }
        else
        {
            for(int xx = room.m_roomPersistentData.m_positionBottom.m_x; xx <= room.m_roomPersistentData.m_positionTop.m_x; xx++)
            {
                for(int yy = room.m_roomPersistentData.m_positionBottom.m_y;
                    yy <= room.m_roomPersistentData.m_positionTop.m_y;
                    yy++)
                {
                    if(room.IsPositionInRoom(new Vector2i(xx, yy)))
                    {
                        // Outdoor tiles inside a room use an atlas index 32 past the stored room
                        // texture index.
                        Vector2[] texS =
                            TileTextureHelper.GetTileTextureCooridnates(floor.
                                m_tileRoomTextures[xx, yy] + (floor.IsOutdoors(new Vector2i(xx, yy)) ? 32 : 0));

                        Vector2i pos = IsometricCameraUtils.GetRotatedPositionInverse(xx, yy);
                        Vector3 isoCoords = IsometricUtils.WorldToIsometric(new Vector3(pos.m_x, pos.m_y, 0));
                        // Room meshes sit at ROOM_MARKERS_ZOFFSET plus a hundredth of the
                        // isometric depth.
                        zOffset = ROOM_MARKERS_ZOFFSET + isoCoords.z * 0.01f;
                        isoCoords.z = 0;

                        // Quads are scaled to 97.5%, so neighbouring room tiles leave a thin gap
                        // between them.
                        vertices[tile * 4] = ((-Vector3.right + Vector3.up * 0.5f) * 0.975f * zoomScale) + isoCoords;
                        vertices[tile * 4 + 1] = ((Vector3.right + Vector3.up * 0.5f) * 0.975f * zoomScale) + isoCoords;
                        vertices[tile * 4 + 2] = ((-Vector3.right - Vector3.up * 0.5f) * 0.975f * zoomScale) + isoCoords;
                        vertices[tile * 4 + 3] = ((Vector3.right - Vector3.up * 0.5f) * 0.975f * zoomScale) + isoCoords;

                        texCoords[tile * 4] = texS[0];
                        texCoords[tile * 4 + 1] = texS[1];
                        texCoords[tile * 4 + 2] = texS[2];
                        texCoords[tile * 4 + 3] = texS[3];

                        // Rooms of the active, open department use the per-tile access colour. All
                        // others use the other-department colour, in its transparent form when
                        // transparent rooms are on.
                        Color tint = room.m_roomPersistentData.m_department == Hospital.Instance.m_activeDepartment &&
                                     !room.m_roomPersistentData.m_department.GetEntity().
                                            m_departmentPersistentData.m_closed
                                         ? GetRoomColor(room, floor, new Vector2i(xx, yy))
                                         : (SettingsManager.Instance.m_viewSettings.m_transparentRooms.m_value
                                                ? UISettings.Instance.LOGISTICS_COLOR_OTHER_DEPARTMENT_TRANSPARENT
                                                : UISettings.Instance.LOGISTICS_COLOR_OTHER_DEPARTMENT);

                        // When IsClosed reports the active department closed, the tint becomes one
                        // third room colour plus two thirds other-department colour.
                        if(room.m_roomPersistentData.m_department == Hospital.Instance.m_activeDepartment &&
                            room.m_roomPersistentData.m_department.GetEntity().IsClosed())
                        {
                            tint = GetRoomColor(room, floor, new Vector2i(xx, yy)) * 0.3333f +
                                   (SettingsManager.Instance.m_viewSettings.m_transparentRooms.m_value
                                        ? UISettings.Instance.LOGISTICS_COLOR_OTHER_DEPARTMENT_TRANSPARENT
                                        : UISettings.Instance.LOGISTICS_COLOR_OTHER_DEPARTMENT)
                                * 0.6667f;
                        }

                        // Broken rooms are drawn untinted, which overrides every colour chosen
                        // above.
                        if(ShowRoomAsBroken(room))
                            tint = new Color(1f, 1f, 1f, 1f);

                        colors[tile * 4] = tint;
                        colors[tile * 4 + 1] = tint;
                        colors[tile * 4 + 2] = tint;
                        colors[tile * 4 + 3] = tint;

                        indices[tile * 6] = tile * 4;
                        indices[tile * 6 + 1] = tile * 4 + 1;
                        indices[tile * 6 + 2] = tile * 4 + 2;
                        indices[tile * 6 + 3] = tile * 4 + 2;
                        indices[tile * 6 + 4] = tile * 4 + 1;
                        indices[tile * 6 + 5] = tile * 4 + 3;

                        ++tile;
                    }
                }
            }

            for(int i = tile; i < rendererObject.m_meshData.m_capacity; i++)
            {
                for(int j = 0; j < 6; j++)
                    indices[i * 6 + j] = 0;
            }
        }

        // Pushes the buffers to the mesh, reapplies the atlas texture and moves the object to the
        // last computed depth.
        rendererObject.UpdateMesh();
        rendererObject.m_gameObject.GetComponent<Renderer>().material.mainTexture =
            StreamingAssetManager.GetInstance().GetTextureAsset(m_tileTexturePath);

        rendererObject.m_gameObject.transform.localPosition = new Vector3(0, 0, zOffset);
    }

    /// <summary>
    /// Maps access rights to a logistics colour; with transparent rooms on, every value gives fully
    /// transparent white. forRoom matters only for PEDESTRIAN and PATIENT, which give the
    /// all-access colour for rooms and the other-department colour for bare tiles. Values without a
    /// case throw.
    /// </summary>
    private static Color GetColorForAccessRights(AccessRights accessRights, bool forRoom)
    {
        if(SettingsManager.Instance.m_viewSettings.m_transparentRooms.m_value)
            return new Color(1f, 1f, 1f, 0f);

        switch(accessRights)
        {
            case AccessRights.PEDESTRIAN:
                return forRoom
                           ? UISettings.Instance.LOGISTICS_COLOR_ALL
                           : UISettings.Instance.LOGISTICS_COLOR_OTHER_DEPARTMENT;

            case AccessRights.PATIENT:
                return forRoom
                           ? UISettings.Instance.LOGISTICS_COLOR_ALL
                           : UISettings.Instance.LOGISTICS_COLOR_OTHER_DEPARTMENT;

            case AccessRights.PATIENT_PROCEDURE:
                return UISettings.Instance.LOGISTICS_COLOR_STAFF;
            case AccessRights.BIOHAZARD:
                return UISettings.Instance.LOGISTICS_COLOR_QUARANTINE;
            case AccessRights.STAFF:
                return UISettings.Instance.LOGISTICS_COLOR_CLOSED;

            default:
                throw new ArgumentOutOfRangeException("accessRights", accessRights, null);
        }
    }

    /// <summary>
    /// Per-tile room colour. It takes whichever of the room type's rights and the tile's logistics
    /// rights has the larger underlying integer, and colours by it only if the room belongs to the
    /// active department.
    /// </summary>
    private static Color GetRoomColor(Room room, Floor floor, Vector2i position)
    {
        if(SettingsManager.Instance.m_viewSettings.m_transparentRooms.m_value) {
          return new Color(1f, 1f, 1f, 0f);
        }

        AccessRights maxAccessRights =
            room.m_roomPersistentData.m_roomType.Entry.AccessRights;

        if((int)floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[position.m_x, position.m_y] > (int)maxAccessRights)
            maxAccessRights = floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[position.m_x, position.m_y];

        Color color = room.m_roomPersistentData.m_department == Hospital.Instance.m_activeDepartment
                          ? GetColorForAccessRights(maxAccessRights, true)
                          : UISettings.Instance.LOGISTICS_COLOR_OTHER_DEPARTMENT;

        return color;
    }

    /// <summary>
    /// Same as the per-tile overload, but uses the room type's rights alone; UpdateIconObject uses
    /// it to tint broken rooms.
    /// </summary>
    private static Color GetRoomColor(Room room)
    {
        if(SettingsManager.Instance.m_viewSettings.m_transparentRooms.m_value)
            return new Color(1f, 1f, 1f, 0f);

        AccessRights maxAccessRights = room.m_roomPersistentData.m_roomType.Entry.AccessRights;
        Color color = room.m_roomPersistentData.m_department == Hospital.Instance.m_activeDepartment
                          ? GetColorForAccessRights(maxAccessRights, true)
                          : UISettings.Instance.LOGISTICS_COLOR_OTHER_DEPARTMENT;

        return color;
    }

    /// <summary>
    /// Returns false whenever transparent rooms are on. Otherwise it is true when any of the
    /// INACCESSIBLE, MISSING_STAFF or MISSING_EQUIPMENT flags is set.
    /// </summary>
    public static bool ShowRoomAsBroken(Room room)
    {
        return !SettingsManager.Instance.m_viewSettings.m_transparentRooms.m_value &&
               (((room.m_roomPersistentData.m_valid & RoomValidity.INACCESSIBLE) > 0) ||
                ((room.m_roomPersistentData.m_valid & RoomValidity.MISSING_STAFF) > 0) ||
                ((room.m_roomPersistentData.m_valid & RoomValidity.MISSING_EQUIPMENT) > 0));
    }
}
