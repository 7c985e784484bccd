/*
 * Draws one Solrelix.Floor in Unity by owning a scene root with folders for floor, rooms,
 * characters and notifications, and by filling quad meshes on RendererObjects. Floor tiles are
 * grouped into 16x16 chunks, each with a back mesh, a front mesh for high-priority floor types and
 * a dirt mesh; extra single-object layers hold rain, reserved-tile markers, access arrows and a
 * cover over lower floors. The constructor calls UpdateMap to build the light map and chunk
 * objects, Init must follow, and RenderMap then runs once per frame to rebuild what is dirty and
 * drive the wall, object, room and character renderers. Every quad builder uses the same layout of
 * four vertices and six indices per tile, and zeroes unused index slots so leftover triangles
 * collapse to nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GLib;
using Solrelix;

/// <summary>
/// Per-floor rendering state; m_zoomChanged and m_floorChanged are public flags that outside code
/// raises and RenderMap consumes and clears.
/// </summary>
public class MapRenderer
{
    /// <summary>
    /// Multiplies the half-width and half-height offsets of every chunk and dirt quad, so a tile
    /// quad spans 0.975 of its unit size; chunk quads are additionally multiplied by the wall zoom
    /// scale.
    /// </summary>
    public const float FLOOR_SCALE = 0.975f;
    public const float SELECTION_FIXED_Z = 0f;
    /// <summary>
    /// Serves twice in CreateDirtChunkGeometry: non-blood dirt is drawn only above this level, and
    /// it is the width of each visual step, so a dirt level of 80 gives (80 - 25) / 25 = 2.
    /// </summary>
    public const int DIRT_VISIBILITY_LIMIT = 25;
    
    private readonly Solrelix.Floor m_floor;
    /// <summary>
    /// Floor size divided by CHUNK_SIZE with integer division, so a floor 100 tiles wide gets 6
    /// chunks covering columns 0 to 95 and the remaining columns belong to no chunk.
    /// </summary>
    private Vector2i m_chunkCount;
    
    private readonly GameObject m_sceneGameObject;
    private readonly GameObject m_sceneCharactersFolder;
    private readonly GameObject m_sceneFloorFolder;
    private readonly GameObject m_sceneRoomsFolder;
    private readonly GameObject m_sceneNotificationsFolder;
    /// <summary>
    /// Chunk arrays are indexed [chunkX, chunkY] in rotated view coordinates; the plain array holds
    /// low-priority floor types, the front array high-priority ones, and the dirt array the dirt
    /// decals.
    /// </summary>
    private RendererObject[,] m_floorChunkObjects;
    private RendererObject[,] m_floorChunkObjectsFront;
    private RendererObject[,] m_floorDirtChunkObjects;
    /// <summary>
    /// Marks chunks whose dirt mesh must be rebuilt; RenderFloor sets entries from dirty tiles or a
    /// forced update and clears each one once its dirt geometry is rebuilt.
    /// </summary>
    private bool[,] m_floorChunksDirty;
    
    /// <summary>
    /// Overlay layers built once in the constructor and then only refilled; each mesh is rewritten
    /// whenever its matching Update or Create method runs.
    /// </summary>
    private readonly RendererObject m_tilesReservedLayerObject;
    private readonly RendererObject m_rainLayerObject;
    private readonly RendererObject m_floorCoverRendererObject;
    private readonly RendererObject m_objectAccessDirectionsObject;
    private readonly RendererObject m_objectAccessDirectionsObjectFront;
    
    /// <summary>
    /// Both objects are destroyed and recreated on every RenderMap call, so they never carry state
    /// between frames.
    /// </summary>
    private GameObject m_doorPreviewObject;
    private GameObject m_wallOverlayObject;
    
    /// <summary>
    /// Pool of 50 text objects; slot i mirrors entry i of the notification manager's array, so that
    /// array must not be longer than 50.
    /// </summary>
    private readonly GameObject[] m_notificationGameObjects;
    
    private PrefabRenderer m_prefabRenderer;
    /// <summary>
    /// When set and this floor is the current one, RenderMap draws the prefab's walls at
    /// m_prefabPosition through the prefab renderer.
    /// </summary>
    public Prefab m_prefab;
    public Vector2i m_prefabPosition;
    
    public WallRenderer m_wallRenderer;
    private readonly RoomRenderer m_roomRenderer;
    public readonly ObjectRenderer m_objectRenderer;
    public CharacterRenderer m_characterRenderer;
    
    /// <summary>
    /// Set by outside code; RenderMap then forces a full chunk rebuild, dirties every wall and
    /// room, and passes it to object chunk rendering, clearing it only on a frame when the floor is
    /// not ABOVE_HIDDEN.
    /// </summary>
    public bool m_zoomChanged;
    public bool m_floorChanged;
    
    /// <summary>
    /// Recreated by UpdateMap; RenderMap clears it at the start of each frame, the renderers feed
    /// it, and UpdateLights applies it near the end; its texture is bound to every floor chunk.
    /// </summary>
    public LightMap2DUnity m_lightMap;
    public GameObject m_textureDebug;
    /// <summary>
    /// Makes the first RenderFloor call rebuild every chunk even when no zoom or floor change is
    /// pending, so chunk meshes get geometry on the first visible frame.
    /// </summary>
    private bool m_firstForcedUpdate = true;

    /// <summary>
    /// m_floorIndex, set through SetHeight, offsets the scene folders and gates notifications;
    /// m_floorRenderMode decides whether floor and objects are drawn or hidden.
    /// </summary>
    public FloorRenderData m_floorRenderData;

    private static readonly int CHUNK_SIZE = 16;
    /// <summary>
    /// Sets chunk depth in CreateChunkGeometry: a front chunk sits at z = 16 + 100 = 116 and a back
    /// chunk at 216.
    /// </summary>
    private static readonly int CHUNK_ZOFFSET = 100;
    /// <summary>
    /// Rain phase kept in the range 0 to 1 and published as _RainCycle.
    /// </summary>
    private float m_rainLooper = 0;
    /// <summary>
    /// Counts RenderFloor calls; its value modulo SCATTERED_FLOOR_UPDATE_FRAMES picks which dirty
    /// dirt chunks rebuild this frame.
    /// </summary>
    private int m_frame;

    public static readonly int PREFAB_FLOOR_ZOFFSET = 50;
    /// <summary>
    /// Spreads dirt rebuilds over four frames: a dirty chunk at (x, y) rebuilds only when m_frame %
    /// 4 equals (x + y) % 4, unless the update is forced.
    /// </summary>
    private const int SCATTERED_FLOOR_UPDATE_FRAMES = 4;

    /// <summary>
    /// Values stored in m_floor.m_accessConnections; the access-direction builders write the raw
    /// numbers 0 to 3 that match these constants, and the arrow renderer colours by them.
    /// </summary>
    public const int ACCESS_NONE = 0;
    public const int ACCESS_CONNECTED = 1;
    public const int ACCESS_STRETCHER = 2;
    public const int ACCESS_CONNECTED_ANIMATED = 3;
    
    /// <summary>
    /// Order matters: the wall and object renderers and the rain, cover and access layers must
    /// exist before UpdateMap runs, because UpdateMap fills and initialises them. m_floorRenderData
    /// is created last, so SetHeight and RenderMap can only be used after construction finishes,
    /// and Init must still be called for the room renderer.
    /// </summary>
    public MapRenderer(Solrelix.Floor floor, GameObject textureDebug)
    {
        this.m_floor = floor;
        
        this.m_sceneGameObject = new GameObject("GeneratedScene");
        this.m_textureDebug = textureDebug;

        this.m_wallRenderer = new WallRenderer(this.m_sceneGameObject);
        this.m_objectRenderer = new ObjectRenderer(this.m_sceneGameObject);
        
        this.m_sceneCharactersFolder = new GameObject("Characters");
        this.m_sceneCharactersFolder.transform.SetParent(this.m_sceneGameObject.transform);
        
        this.m_sceneRoomsFolder = new GameObject("Rooms");
        this.m_sceneRoomsFolder.transform.SetParent(this.m_sceneGameObject.transform);
        
        this.m_sceneFloorFolder = new GameObject("Floor");
        this.m_sceneFloorFolder.transform.SetParent(this.m_sceneGameObject.transform);

        this.m_sceneNotificationsFolder = new GameObject("Notifications");
        this.m_sceneNotificationsFolder.transform.SetParent(this.m_sceneGameObject.transform);

        this.m_DEBUG_roomGraphObjectsParent = new GameObject("PathfindingGrid");
        this.m_DEBUG_roomGraphObjectsParent.transform.SetParent(this.m_sceneGameObject.transform);
        // The debug parent sits at this floor's fixed-Z offset; elevator labels and path lines
        // also add that offset to their own positions.
        this.m_DEBUG_roomGraphObjectsParent.transform.position = GLib.IsometricUtils.GetFloorOffsetFixedZ(this.m_floor.m_floorIndex);
        
        // The reserved-tile, rain and access layers share the tile atlas; the two access layers
        // get the same name and differ only in the z offset and opacity applied when drawn. The
        // cover uses a colour-only material with room for a single quad.
        this.m_tilesReservedLayerObject = new RendererObject("AccessRightsLayer", "Materials/floor", "ASSET_TEX_TILES", 9216, m_sceneGameObject);
        this.m_rainLayerObject = new RendererObject("Rain", "Materials/rain", "ASSET_TEX_TILES", 9216, false, true, m_sceneGameObject, null);
        this.m_objectAccessDirectionsObject = new RendererObject("ObjectAccessDirections", "Materials/floor_selection", "ASSET_TEX_TILES", 9216, false, true, m_sceneFloorFolder, null);
        this.m_objectAccessDirectionsObjectFront = new RendererObject("ObjectAccessDirections", "Materials/floor_selection", "ASSET_TEX_TILES", 9216, false, true, m_sceneFloorFolder, null);
        this.m_floorCoverRendererObject = new RendererObject("LowerFloorsCover", "Materials/color_only", null, 4, false, true, m_sceneGameObject, null);

        // Needs the rain, cover, wall and object renderers created above; the notification pool
        // and the room and character renderers are built after it because UpdateMap does not use
        // them.
        this.UpdateMap();
        this.m_notificationGameObjects = new GameObject[50];
        
        // The rooms folder is passed for both parameters of the room renderer.
        this.m_roomRenderer = new RoomRenderer(this.m_sceneRoomsFolder, this.m_sceneRoomsFolder);
        this.m_characterRenderer = new CharacterRenderer(this.m_sceneCharactersFolder);

        this.m_floorRenderData = new FloorRenderData();
    }

    /// <summary>
    /// Forwards to the room renderer; call once after construction and before the first RenderMap.
    /// </summary>
    public void Init()
    {
        m_roomRenderer.Init();
    }

    /// <summary>
    /// Rebuilds everything sized by the floor: the light map comes first because CreateFloor binds
    /// its texture to each chunk, and the wall and object renderers are then re-initialised with
    /// the new light map. Rain geometry is built only for floor index 0, while the cover is rebuilt
    /// for every floor.
    /// </summary>
    public void UpdateMap()
    {
        this.m_lightMap = new LightMap2DUnity(this.m_floor.Size, m_textureDebug, 80);
        
        // Example: a 64 by 48 floor gives 4 by 3 chunks.
        this.m_chunkCount = new Vector2i(this.m_floor.Size.m_x / CHUNK_SIZE, this.m_floor.Size.m_y / CHUNK_SIZE);

        this.m_floorChunkObjects = new RendererObject[this.m_chunkCount.m_x, this.m_chunkCount.m_y];
        this.m_floorChunkObjectsFront = new RendererObject[this.m_chunkCount.m_x, this.m_chunkCount.m_y];
        this.m_floorDirtChunkObjects = new RendererObject[this.m_chunkCount.m_x, this.m_chunkCount.m_y];
        // Dirty flags start false; the first RenderFloor forces every chunk anyway through
        // m_firstForcedUpdate.
        this.m_floorChunksDirty = new bool[this.m_chunkCount.m_x, this.m_chunkCount.m_y];
        CreateFloor();
        
        if (m_floor.m_floorIndex == 0)
        {
            CreateRain();
        }
        CreateCover(this.m_floor.m_floorIndex);

        this.m_wallRenderer.Init(m_floor, m_lightMap);
        this.m_objectRenderer.Init(m_floor, m_lightMap);
        
        this.m_prefabRenderer = new PrefabRenderer();
        this.m_prefabRenderer.SetMap(m_floor);
    }

    /// <summary>
    /// Creates back, front and dirt RendererObjects for every chunk, all using the floor atlas key
    /// from the database and the light map texture, each sized for one quad per tile of a chunk.
    /// Geometry is filled later by RenderFloor.
    /// </summary>
    public void CreateFloor()
    {
        string atlasKey = Database.Instance.GetEntry<GameDBTweakableString>("TEXTURE_ASSET_FLOOR").Value;

        for (int _x = 0; _x < this.m_chunkCount.m_x; _x++)
        {
            for (int _y = 0; _y < this.m_chunkCount.m_y; _y++)
            {
                this.m_floorChunkObjects[_x, _y] = new RendererObject(string.Format("Chunk{0}_{1}", _x, _y), "Materials/floor", atlasKey, CHUNK_SIZE * CHUNK_SIZE, false, true, this.m_sceneFloorFolder, this.m_lightMap.m_texture);
                this.m_floorChunkObjectsFront[_x, _y] = new RendererObject(string.Format("ChunkFront{0}_{1}", _x, _y), "Materials/floor", atlasKey, CHUNK_SIZE * CHUNK_SIZE, false, true, this.m_sceneFloorFolder, this.m_lightMap.m_texture);
                this.m_floorDirtChunkObjects[_x, _y] = new RendererObject(string.Format("ChunkDirt{0}_{1}", _x, _y), "Materials/floor", atlasKey, CHUNK_SIZE * CHUNK_SIZE, false, true, this.m_sceneFloorFolder, this.m_lightMap.m_texture);
            }
        }
    }
    
    /// <summary>
    /// Only the index is stored; RenderMap uses it to offset the floor and character folders, and
    /// RenderNotifications shows text only when it equals the current floor index.
    /// </summary>
    public void SetHeight(float height, int index)
    {
        m_floorRenderData.m_floorIndex = index;
    }
    
    /// <summary>
    /// Assigning null also tells the prefab renderer to clear its preview; a non-null value is
    /// drawn on the next RenderMap if this floor is current.
    /// </summary>
    public Prefab Prefab
    {
        get
        {
            return m_prefab;
        }
        set
        {
            this.m_prefab = value;
            if (this.m_prefab == null)
                this.m_prefabRenderer.ClearAll(this);
        }
    }

    /// <summary>
    /// Computes a daylight factor, power, between 0 and 1 from the game hour and rain, and
    /// publishes colour and light values as global shader properties. Passing forceDaylight sets
    /// power to 1 only in the two building view modes. Also advances the rain phase and shows or
    /// hides the rain layer.
    /// </summary>
    void SetDayTimeParameters(bool forceDaylight = false)
    {
        // day light
        Color dayColor = new Color(1,1,1);
        Color nightColor = new Color(0.5f,0.5f,0.75f);
        float power = 1;
        // Dawn ramp: an hour of 6 or earlier gives power 0, and power rises toward 1 as the hour
        // approaches 7; the dusk branch mirrors this between 19 and 20.
        if (DayTime.Instance.GetDayTimeHours() < 7)
        {
            power = Math.Max(0, DayTime.Instance.GetDayTimeHours()-6);
        }
        else if (DayTime.Instance.GetDayTimeHours()>19)
        {
            power = Math.Max(0, 20 - DayTime.Instance.GetDayTimeHours());
        } else if (DayTime.Instance.IsRaining()) {
            // Rain dims only between the dawn and dusk ranges because of the else-if chain; full
            // rain opacity 1 gives power 0.65.
            power = 1 - DayTime.Instance.GetRainOpacity() * 0.35f;
        }

        if (forceDaylight && (ViewModeController.Instance.m_currentMode == ViewModes.BUILDING || ViewModeController.Instance.m_currentMode == ViewModes.BUILDING_FLOORS))
        {
            power = 1;
        }
        
        // Linear blend of day and night colours: power 0.5 gives 0.5 * (1,1,1) + 0.5 *
        // (0.5,0.5,0.75) = (0.75, 0.75, 0.875).
        Shader.SetGlobalColor("_DayLight", (dayColor * power) + (nightColor * (1-power)));
        Shader.SetGlobalFloat("_Saturation", 1);
        // Inverse of power: full day gives 0.1, full night 1.0, and rain at opacity 1 gives 1 -
        // 0.65 * 0.9 = 0.415.
        Shader.SetGlobalFloat("_LightPower", 1-power*0.9f);

        // rain
        // advance rain always (do not stop with paused game)
        m_rainLooper += Time.deltaTime * Math.Min(10, GameTimeController.Instance.TimeMultiplier * GameTimeController.Instance.TimeMultiplierUI);
        // The speed factor is capped at 10; with a frame time of 0.02 and a combined multiplier of
        // 3 the phase grows by 0.06 per frame, and one subtraction wraps it past 1.
        if (m_rainLooper > 1)
        {
            m_rainLooper -= 1;
        }
        Shader.SetGlobalFloat("_RainCycle", m_rainLooper);
        m_rainLayerObject.m_gameObject.SetActive(DayTime.Instance.IsRaining());
        m_rainLayerObject.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", DayTime.Instance.GetRainOpacity());
    }

    /// <summary>
    /// Per-frame pass. The light map is cleared first, every renderer then adds to it, and
    /// UpdateLights near the end applies the result, so new drawing steps must sit between those
    /// two calls. The order is global state, floor, walls, debug grid, objects, previews, rooms,
    /// characters, notifications, prefab, lights, overlays, then border cleanup and flag reset.
    /// </summary>
    public void RenderMap()
    {
        // Folders follow the render index from m_floorRenderData, which may differ from
        // m_floor.m_floorIndex used for the cover below.
        this.m_sceneFloorFolder.transform.localPosition = IsometricUtils.GetFloorOffset(m_floorRenderData.m_floorIndex);
        this.m_sceneCharactersFolder.transform.localPosition = IsometricUtils.GetFloorOffset(m_floorRenderData.m_floorIndex);

        if (DayTime.Instance != null)
        {
            // The stored daylight setting becomes forceDaylight, which only matters in the two
            // building modes.
            SetDayTimeParameters(SettingsManager.Instance.m_viewSettings.m_enableDaylightBuilding.m_value);
        }

        // The cover of lower floors shows only on the floor the player is on and only in the two
        // building modes.
        this.m_floorCoverRendererObject.m_gameObject.SetActive(m_floor.m_floorIndex == Hospital.Instance.m_currentFloorIndex && (ViewModeController.Instance.m_currentMode == ViewModes.BUILDING || ViewModeController.Instance.m_currentMode == ViewModes.BUILDING_FLOORS));

        if (ViewModeController.Instance.m_currentMode == ViewModes.BUILDING || ViewModeController.Instance.m_currentMode == ViewModes.BUILDING_FLOORS || ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS)
        {
            // Specular highlights are switched off in building, floor-building and logistics modes
            // and on in every other mode.
            Shader.SetGlobalFloat("_Specular", 0.0f);
        }
        else
        {
            Shader.SetGlobalFloat("_Specular", 1.0f);
        }

        // The cover is placed at the offset of the floor below this one, so it sits between this
        // floor and the lower ones.
        Vector3 floorOffset = IsometricUtils.GetFloorOffset(m_floor.m_floorIndex - 1);
        this.m_floorCoverRendererObject.m_gameObject.transform.localPosition = floorOffset;
        
        // Calculate view level
        float zoomLevel = CameraController.sm_instance.GetZoomLevel();
        // Both scales clamp at 1: zoom 0.25 gives walls (9.75 + 0.25) / 10 = 1.0, zoom 2.25 gives
        // 1.2, and objects need zoom 3.25 to reach 1.2.
        float wallZoomScale = Math.Max(1, (9.75f + zoomLevel) / 10f);
        float objectZoomScale = Math.Max(1, (14.75f + zoomLevel) / 15f);

        this.m_lightMap.ClearGameData();
        
        // ABOVE_HIDDEN hides the floor folder; otherwise the floor renders, with a zoom or floor
        // change forcing a full chunk rebuild.
        if (this.m_floorRenderData.m_floorRenderMode != FloorRenderMode.ABOVE_HIDDEN)
        {
            if (m_zoomChanged)
            {
                // A zoom change dirties every wall and room so they are rebuilt at the new scale.
                this.m_floor.DirtyAllWalls();
                this.m_floor.DirtyAllRooms();
            }
            this.RenderFloor(m_zoomChanged || m_floorChanged, wallZoomScale);
        }
        else
        {
            this.HideFloor();
        }
        
        // Walls are rendered in every floor render mode; the mode is handed to the wall renderer
        // inside m_floorRenderData.
        m_wallRenderer.RenderWallChunks(wallZoomScale, m_floor, m_lightMap, m_floorRenderData);
        m_wallRenderer.RenderWalls(wallZoomScale, m_floor, m_lightMap, m_floorRenderData);
        
        if (this.m_floorRenderData.m_floorRenderMode != FloorRenderMode.NORMAL)
        {
            // Outside NORMAL mode the object renderer's connection highlights are destroyed and
            // the dictionary cleared, and the pathfinding debug view is hidden.
            foreach(GameObject connectionHighlight in m_objectRenderer.m_DEBUG_connectionHighlights.Values)
            {
                GameObject.DestroyImmediate(connectionHighlight);
            }
            m_objectRenderer.m_DEBUG_connectionHighlights.Clear();
            this.m_DEBUG_roomGraphObjectsParent.SetActive(false);
                
        }
        else if (SettingsManager.Instance.m_debugSettings.m_debugShowPathfindingGrid.m_value)
        {
            this.m_DEBUG_roomGraphObjectsParent.SetActive(true);
            
            RenderPathfindingGrid();
        }
        else
        {
            this.m_DEBUG_roomGraphObjectsParent.SetActive(false);
        }
        
        // Render objects
        if (this.m_floorRenderData.m_floorRenderMode != FloorRenderMode.ABOVE_HIDDEN)
        {
            if (MapEditorUIController.Instance != null)
            {
                // While a wall or wall rectangle is being dragged in the editor, objects are drawn
                // at 25% opacity so the wall stays visible.
                Shader.SetGlobalFloat("_GlobalOpacity", MapEditorUIController.Instance.m_dragging && (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWallRectangle || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWall) ? 0.25f : 1.0f);
            }
            
            this.m_objectRenderer.m_time += Time.deltaTime;
            // m_time advances with real frame time, while m_flareTime also scales with the game
            // time multiplier and a factor of 8.
            this.m_objectRenderer.m_flareTime += Time.deltaTime * GameTimeController.Instance.TimeMultiplier * 8;
            
            //Logic Cleanup
            this.m_objectRenderer.ClearAbandonedMovingObjectsAndLensflares(m_floor, m_floorRenderData.m_floorRenderMode);
            
            //Sprites and Meshes
            this.m_objectRenderer.RenderCenterObjectChunks(m_zoomChanged | m_floor.m_objectsDirty, objectZoomScale, m_floor, m_lightMap, m_floorRenderData);
            // Both object passes read m_objectsDirty, which is reset only after both have run.
            this.m_objectRenderer.RenderObjects(m_zoomChanged | m_floor.m_objectsDirty, objectZoomScale, m_floor, m_lightMap, m_floorRenderData);
            
            //meshes
            if (m_floor.Size.m_y <= 96)
            {
                // Attachment and connection highlights are rendered only for floors at most 96
                // tiles deep.
                this.m_objectRenderer.RenderAttachmentHighlights(m_floor);
                this.m_objectRenderer.RenderConnectedHighlights(m_floor);
            }
            
            this.m_floor.m_objectsDirty = false;
        }
        else
        {
            this.m_objectRenderer.Hide();
        }

        // Preview objects are rendered in every floor mode, even when the floor's objects are
        // hidden.
        this.m_objectRenderer.RenderPreviewObjects(m_floor);

        //Render Special Objects
        RenderDoorPreview();
        RenderWallOverlay();

        //Render room graphics
        m_roomRenderer.RenderRooms(m_floor, m_floorRenderData, m_lightMap, wallZoomScale);
        
        //Render character graphics
        m_characterRenderer.RenderCharacters(m_floorRenderData, m_floor, m_lightMap);

        //RenderNotifications
        if (NotificationManager.GetInstance() != null)
        {
            RenderNotifications();
        }
        
        // Render prefab preview
        if (this.m_floor != Hospital.Instance.GetCurrentFloor())
        {
            // Prefab preview only shows on the current floor; any other floor clears its preview
            // every frame.
            this.m_prefabRenderer.ClearAll(this);
        }
        else if (this.m_prefab != null)
        {
            this.m_prefabRenderer.RenderPrefabWalls(this.m_prefab, this.m_prefabPosition, this);
        }
        
        // Apply light on object renderers
        this.m_lightMap.UpdateLights();
        
        // The characters folder is hidden outright by the view setting, independent of what the
        // character renderer drew.
        this.m_sceneCharactersFolder.SetActive(!SettingsManager.Instance.m_viewSettings.m_hideCharacters.m_value);
        
        //Various Overlays
        this.m_tilesReservedLayerObject.m_gameObject.SetActive(false);
        // The layer is switched off just before this call; the call turns it back on only when the
        // reserved-tile debug setting is enabled.
        UpdateReservedTileHighlighting();
        
        // In NORMAL mode, during object placement or moving, arrows are built only around preview
        // objects and the placed objects they can connect to.
        if (m_floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL && MapEditorController.sm_instance != null && (
            MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObjectToWall || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject
            || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject
            || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject))
        {
            this.m_objectAccessDirectionsObject.m_gameObject.SetActive(true);
            this.m_objectAccessDirectionsObjectFront.m_gameObject.SetActive(true);
            
            this.UpdateObjectAccessDirectionGeometry();
            this.RenderObjectAccessDirectionGeometry();
        }
        else
        {
            if (m_floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL && SettingsManager.Instance.m_debugSettings.m_debugObjectAccess.m_value)
            {
                this.m_objectAccessDirectionsObject.m_gameObject.SetActive(true);
                this.m_objectAccessDirectionsObjectFront.m_gameObject.SetActive(true);

                // With the object-access debug setting on, arrows are built for every accessible
                // object on the floor instead.
                this.UpdateObjectAccessDirectionGeometryAll(0);
                this.RenderObjectAccessDirectionGeometry();
            }
            else
            {
                this.m_objectAccessDirectionsObject.m_gameObject.SetActive(false);
                this.m_objectAccessDirectionsObjectFront.m_gameObject.SetActive(false);
            }
            
        }
        
        //clear borders at higher rotations
        if (Hospital.Instance.m_state.m_rotation != Direction.NW)
        {
            // At any camera rotation other than NW, the dirty flag on every tile wall along the
            // four map borders is cleared, so those walls are not rebuilt.
            for(int i=0;i<m_floor.Size.m_x;i++)
            {
                m_floor.m_mapPersistentData.m_tileWalls[i, 0].SetDirty(false);
                m_floor.m_mapPersistentData.m_tileWalls[i, m_floor.Size.m_y-1].SetDirty(false);
            }
            for(int i=0;i<m_floor.Size.m_y;i++)
            {
                m_floor.m_mapPersistentData.m_tileWalls[0, i].SetDirty(false);
                m_floor.m_mapPersistentData.m_tileWalls[m_floor.Size.m_x-1, i].SetDirty(false);
            }
        }
        
        //End of final rendering pass
        if (this.m_floorRenderData.m_floorRenderMode != FloorRenderMode.ABOVE_HIDDEN)
        {
            // Flags are cleared only when the floor was drawn, so a hidden floor keeps a pending
            // zoom or floor change until it is shown.
            this.m_zoomChanged = false;
            this.m_floorChanged = false;
        }
    }

    /// <summary>
    /// Recreates the door preview each frame from m_floor.m_previewDoor. The door's orientation is
    /// mapped through the camera rotation to decide which wall axis it sits on; SW and NE use the
    /// SW wall variant and SE and NW the SE variant, each with its own position transform.
    /// </summary>
    private void RenderDoorPreview()
    {
        GameObject.DestroyImmediate(m_doorPreviewObject);
        if (m_floor.m_previewDoor != null && m_floor.m_previewDoor.m_doorType != null)
        {
            Direction rotationDirection = IsometricCameraUtils.GetRotatedDirection(m_floor.m_previewDoor.m_orientation);
            Direction finalWallDirection = IsometricCameraUtils.GetRotatedDirectionInverse(m_floor.m_previewDoor.m_orientation);

            if (finalWallDirection == Direction.SW || finalWallDirection == Direction.NE)
            {
                Vector2i finalPosition = IsometricCameraUtils.GetRotatedPositionInverseDoorSW(m_floor.m_previewDoor.m_position.m_x , m_floor.m_previewDoor.m_position.m_y);

                // The back texture is used when the rotated direction equals the variant's own
                // side, otherwise the front texture.
                Vector2i textureCoords = TileTextureHelper.GetDoorTextureOffsets(rotationDirection == Direction.SW ? m_floor.m_previewDoor.m_doorType.TextureIDBackSW : m_floor.m_previewDoor.m_doorType.TextureIDSW);
                GameDBColorSet colorSet = MapEditorUIController.GetColorSet(m_floor.m_previewDoor.m_doorType);
                
                // Colour comes from the door's colour set at the index the editor UI chose,
                // converted to HSV; the delete flag is passed when the current tool is the delete
                // keyword or the editor is cloning a door.
                m_doorPreviewObject = m_wallRenderer.CreateDoorObject(finalPosition.m_x, finalPosition.m_y, textureCoords.m_x, textureCoords.m_y, -WallRenderer.DOOR_Z_OFFSET, 1.0f, m_floor, m_lightMap, GLib.MathUtils.ConvertRGBToHSV(MapEditorController.GetUnityColor(colorSet.Colors[MapEditorUIController.Instance.m_materialColorDoors[colorSet]])), 0.0f, 0.0f, MapEditorController.sm_instance.m_currentObjectDatabaseID == MapEditorUIController.KEYWORD_DELETE || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CloningDoor, m_floor.m_previewDoor.m_canBePlaced);
            }
            else if (finalWallDirection == Direction.SE || finalWallDirection == Direction.NW)
            {
                Vector2i finalPosition = IsometricCameraUtils.GetRotatedPositionInverseDoorSE(m_floor.m_previewDoor.m_position.m_x, m_floor.m_previewDoor.m_position.m_y);

                Vector2i textureCoords = TileTextureHelper.GetDoorTextureOffsets(rotationDirection == Direction.SE ? m_floor.m_previewDoor.m_doorType.TextureIDBackSE : m_floor.m_previewDoor.m_doorType.TextureIDSE);
                GameDBColorSet colorSet = MapEditorUIController.GetColorSet(m_floor.m_previewDoor.m_doorType);

                m_doorPreviewObject = m_wallRenderer.CreateDoorObject(finalPosition.m_x, finalPosition.m_y, textureCoords.m_x, textureCoords.m_y, -WallRenderer.DOOR_Z_OFFSET, 1.0f, m_floor, m_lightMap, GLib.MathUtils.ConvertRGBToHSV(MapEditorController.GetUnityColor(colorSet.Colors[MapEditorUIController.Instance.m_materialColorDoors[colorSet]])), 0.0f, 0.0f, MapEditorController.sm_instance.m_currentObjectDatabaseID == MapEditorUIController.KEYWORD_DELETE || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CloningDoor, m_floor.m_previewDoor.m_canBePlaced);
            }
        }
    }
    
    /// <summary>
    /// Redraws the wall overlay each frame as one wall object tinted with WallOverlay.overlayColor,
    /// only while m_wallOverlay is set and its display flag is on.
    /// </summary>
    private void RenderWallOverlay()
    {
        GameObject.DestroyImmediate(m_wallOverlayObject);
        if (m_floor.m_wallOverlay != null && m_floor.m_wallOverlay.display)
        {
            Vector2i specialPosition = m_floor.m_wallOverlay.m_position;
            // Under NE or SW camera rotation the position shifts one tile: up for an SW
            // orientation, right for an SE one.
            if (Hospital.Instance.m_state.m_rotation == Direction.NE || Hospital.Instance.m_state.m_rotation == Direction.SW)
            {
                if (m_floor.m_wallOverlay.m_orientation == Direction.SW)
                {
                    specialPosition = specialPosition + Vector2i.UP;
                }
                else if (m_floor.m_wallOverlay.m_orientation == Direction.SE)
                {
                    specialPosition = specialPosition + Vector2i.RIGHT;
                }
            }

            // NE and SW orientations use the SW wall builder, NW and SE the SE builder; any other
            // orientation leaves no overlay object.
            if (m_floor.m_wallOverlay.m_orientation == Direction.NE || m_floor.m_wallOverlay.m_orientation == Direction.SW)
            {
                m_wallOverlayObject = m_wallRenderer.CreateWallObjectSWWhole(specialPosition.m_x, specialPosition.m_y, 2, 1, 0, 38, WallOverlay.overlayColor, false, 1f, -0.02f, m_floor);
            }
            else if (m_floor.m_wallOverlay.m_orientation == Direction.NW || m_floor.m_wallOverlay.m_orientation == Direction.SE)
            {
                m_wallOverlayObject = m_wallRenderer.CreateWallObjectSEWhole(specialPosition.m_x, specialPosition.m_y, 5, 6, 0, 38, WallOverlay.overlayColor, false, 1f, -0.02f, m_floor);
            }
        }
    }

    /// <summary>
    /// Tears down the floor chunks, the four sub-renderers, the reserved, rain and access layers,
    /// the scene folders and root, and finally the light map, leaving m_lightMap null.
    /// </summary>
    public void Destroy()
    {
        // Chunks are skipped when the chunk arrays were never created.
        if (m_floorChunkObjects != null)
        {
            this.DestroyFloor();
        }

        //Destroy objects and folders
        this.m_roomRenderer.Destroy();
        this.m_wallRenderer.Destroy(m_floor);
        this.m_objectRenderer.Destroy(m_floor);
        this.m_characterRenderer.Destroy();

        this.m_tilesReservedLayerObject.Destroy();
        this.m_rainLayerObject.Destroy();
        this.m_objectAccessDirectionsObject.Destroy();
        this.m_objectAccessDirectionsObjectFront.Destroy();
        
        GameObjectManager.DestroyGameObject(this.m_sceneCharactersFolder);
        GameObjectManager.DestroyGameObject(this.m_sceneFloorFolder);
        GameObjectManager.DestroyGameObject(this.m_sceneRoomsFolder);
        GameObjectManager.DestroyGameObject(this.m_sceneNotificationsFolder);
        GameObjectManager.DestroyGameObject(this.m_sceneGameObject);
        
        this.m_lightMap.Destroy();
        this.m_lightMap = null;
    }

    /// <summary>
    /// Destroys the GameObjects of every chunk slot that was filled; the arrays themselves keep
    /// their references.
    /// </summary>
    public void DestroyFloor()
    {
        for (int _x = 0; _x < this.m_chunkCount.m_x; _x++)
        {
            for (int _y = 0; _y < this.m_chunkCount.m_y; _y++)
            {
                if (this.m_floorChunkObjects[_x, _y] != null)
                {
                    GameObjectManager.DestroyGameObject(this.m_floorChunkObjects[_x, _y].m_gameObject);
                }
                if (this.m_floorChunkObjectsFront[_x, _y] != null)
                {
                    GameObjectManager.DestroyGameObject(this.m_floorChunkObjectsFront[_x, _y].m_gameObject);
                }
                if (this.m_floorDirtChunkObjects[_x, _y] != null)
                {
                    GameObjectManager.DestroyGameObject(this.m_floorDirtChunkObjects[_x, _y].m_gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Only deactivates the folder; chunk meshes are kept and reused when the floor shows again.
    /// </summary>
    private void HideFloor()
    {
        this.m_sceneFloorFolder.SetActive(false);
    }

    /// <summary>
    /// Marks dirty chunks and rebuilds geometry. When forced, every chunk gets new floor geometry
    /// and its dirt mesh immediately; otherwise every tile is scanned in view order, and a dirty
    /// tile only flags its chunk for a dirt rebuild and has its own flag cleared. Floor quads
    /// themselves are rebuilt in this method only when forced.
    /// </summary>
    private void RenderFloor(bool force, float zoomScale)
    {
        m_frame++;

        this.m_sceneFloorFolder.SetActive(true);

        // The first call is forced so every chunk gets geometry even without a zoom or floor
        // change.
        if (m_firstForcedUpdate)
        {
            force = true;
            m_firstForcedUpdate = false;
        }

        for (int _x = 0; _x < this.m_chunkCount.m_x; _x++)
        {
            for (int _y = 0; _y < this.m_chunkCount.m_y; _y++)
            {
                if (force)
                {
                    m_floorChunksDirty[_x,_y] = true;
                }   
            }
        }
        
        if (!force)
        {
            for (int _x = 0; _x < this.m_floor.Size.m_x; _x++)
            {
                for (int _y = 0; _y < this.m_floor.Size.m_y; _y++)
                {
                    // The loop runs in view coordinates; the rotated position picks the map tile
                    // shown there, and chunks are keyed by view position.
                    Vector2i rotatedPos = IsometricCameraUtils.GetRotatedPosition(_x, _y);
                    Tile tile = this.m_floor.GetTile(new Vector2i(rotatedPos.m_x, rotatedPos.m_y));
                    if (tile.IsDirty())
                    {
                        // Guards tiles past the last whole chunk, for example column 99 on a floor
                        // 100 wide, where 99 / 16 = 6 equals the chunk count.
                        if (_x / CHUNK_SIZE < this.m_chunkCount.m_x && _y / CHUNK_SIZE < this.m_chunkCount.m_y)
                        {
                            this.m_floorChunksDirty[_x / CHUNK_SIZE, _y / CHUNK_SIZE] = true;
                        }
                        tile.SetDirty(false);
                    }
                }
            }   
        }

        for (int _x = 0; _x < this.m_chunkCount.m_x; _x++)
        {
            for (int _y = 0; _y < this.m_chunkCount.m_y; _y++)
            {
                if (force)
                {
                    //LANDSCAPE MAP
                    Vector2i start = new Vector2i(_x * CHUNK_SIZE, _y * CHUNK_SIZE);
                    Vector2i end = new Vector2i((_x + 1) * CHUNK_SIZE, (_y + 1) * CHUNK_SIZE);
                    // Both the front and back meshes of the chunk are rebuilt over the chunk's
                    // tile range, end exclusive.
                    this.CreateChunkGeometry(_x, _y, start, end, true, zoomScale);
                    this.CreateChunkGeometry(_x, _y, start, end, false, zoomScale);
                }

                if (m_floorChunksDirty [_x, _y])
                {
                    // Example: on frame 9, 9 % 4 = 1, so dirty chunks such as (0,1), (1,0) and
                    // (2,3) rebuild, and other dirty chunks wait for their frame.
                    if (m_frame % SCATTERED_FLOOR_UPDATE_FRAMES == (_x+_y)% SCATTERED_FLOOR_UPDATE_FRAMES || force)
                    {
                        //DIRT MAP
                        Vector2i start = new Vector2i(_x * CHUNK_SIZE, _y * CHUNK_SIZE);
                        Vector2i end = new Vector2i((_x + 1) * CHUNK_SIZE, (_y + 1) * CHUNK_SIZE);
                        this.CreateDirtChunkGeometry(_x, _y, start, end);
                        m_floorChunksDirty [_x, _y] = false;
                    }
                }
                
                // Dirt is hidden in LOGISTICS mode whether or not its mesh was rebuilt.
                m_floorDirtChunkObjects[_x,_y].m_gameObject.SetActive(!(ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS));
            }
        }
    }

    /// <summary>
    /// Fills one chunk mesh with a quad per opaque tile whose floor type priority matches front, so
    /// the two meshes together hold every opaque tile once. Tiles are visited from the far corner
    /// back toward start, and the quad count grows only for written tiles, so the mesh is packed
    /// without gaps.
    /// </summary>
    public void CreateChunkGeometry(int x, int y, Vector2i start, Vector2i end, bool front, float zoomScale)
    {
        RendererObject rendererObject = front ? m_floorChunkObjectsFront[x, y] : m_floorChunkObjects[x, y];
        int numberOfFloorTile = 0;
        float zOffset = -0.01f;
        for (int _x = end.m_x-1; _x >= start.m_x; --_x)
        {
            for (int _y = end.m_y-1; _y >= start.m_y; --_y)
            {
                Vector2i rotatedPos = IsometricCameraUtils.GetRotatedPosition(_x, _y);
                Tile tile = this.m_floor.m_mapPersistentData.m_tiles[rotatedPos.m_x, rotatedPos.m_y];
                // High-priority floor types go to the front mesh and the rest to the back mesh;
                // transparent floor types produce no quad at all.
                if (tile.FloorType.HighPriority == front) {
                    if (!tile.FloorType.IsTransparent()) {
                        int textureIndex = m_floor.GetTileTextureIndex(new Vector2i(rotatedPos.m_x, rotatedPos.m_y));
                        Vector2[] textureCoords = TileTextureHelper.GetTileTextureCooridnates(textureIndex);
                        Vector3 isometricPosition = IsometricUtils.WorldToIsometric(new Vector3(_x, _y, zOffset));

                        // Each quad is a rectangle two units wide and one tall around the tile's
                        // isometric centre, scaled by FLOOR_SCALE and the zoom scale.
                        rendererObject.m_meshData.m_vertices[numberOfFloorTile * 4] = (-Vector3.right + Vector3.up * 0.5f) * FLOOR_SCALE * zoomScale + isometricPosition;
                        rendererObject.m_meshData.m_vertices[numberOfFloorTile * 4 + 1] = (Vector3.right + Vector3.up * 0.5f) * FLOOR_SCALE * zoomScale + isometricPosition;
                        rendererObject.m_meshData.m_vertices[numberOfFloorTile * 4 + 2] = (-Vector3.right - Vector3.up * 0.5f) * FLOOR_SCALE * zoomScale + isometricPosition;
                        rendererObject.m_meshData.m_vertices[numberOfFloorTile * 4 + 3] = (Vector3.right - Vector3.up * 0.5f) * FLOOR_SCALE * zoomScale + isometricPosition;
                        // z is reset to 0 after the isometric conversion, so draw depth comes from
                        // the chunk object's local position set at the end.
                        rendererObject.m_meshData.m_vertices[numberOfFloorTile * 4].z = 0;
                        rendererObject.m_meshData.m_vertices[numberOfFloorTile * 4 + 1].z = 0;
                        rendererObject.m_meshData.m_vertices[numberOfFloorTile * 4 + 2].z = 0;
                        rendererObject.m_meshData.m_vertices[numberOfFloorTile * 4 + 3].z = 0;

                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4] = textureCoords[0];
                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4 + 1] = textureCoords[1];
                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4 + 2] = textureCoords[2];
                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4 + 3] = textureCoords[3];

                        // Four light-map samples half a tile out on each side of the tile centre,
                        // after rotation, are divided by floor size to give 0 to 1 UVs.
                        Vector2f isometricCoordinatesOnMap = IsometricCameraUtils.GetRotatedPositionLightMap(_x + 1.5f, _y + 0.5f);
                        Vector2f isometricCoordinatesOnMap2 = IsometricCameraUtils.GetRotatedPositionLightMap(_x + 0.5f, _y + 1.5f);
                        Vector2f isometricCoordinatesOnMap3 = IsometricCameraUtils.GetRotatedPositionLightMap(_x + 0.5f, _y - 0.5f);
                        Vector2f isometricCoordinatesOnMap4 = IsometricCameraUtils.GetRotatedPositionLightMap(_x - 0.5f, _y + 0.5f);
                    
                        rendererObject.m_meshData.m_texCoordsLightmap[numberOfFloorTile * 4] = new Vector2(isometricCoordinatesOnMap.m_x / m_floor.Size.m_x, isometricCoordinatesOnMap.m_y / m_floor.Size.m_y);
                        rendererObject.m_meshData.m_texCoordsLightmap[numberOfFloorTile * 4 + 1] = new Vector2(isometricCoordinatesOnMap2.m_x / m_floor.Size.m_x, isometricCoordinatesOnMap2.m_y / m_floor.Size.m_y);
                        rendererObject.m_meshData.m_texCoordsLightmap[numberOfFloorTile * 4 + 2] = new Vector2(isometricCoordinatesOnMap3.m_x / m_floor.Size.m_x, isometricCoordinatesOnMap3.m_y / m_floor.Size.m_y);
                        rendererObject.m_meshData.m_texCoordsLightmap[numberOfFloorTile * 4 + 3] = new Vector2(isometricCoordinatesOnMap4.m_x / m_floor.Size.m_x, isometricCoordinatesOnMap4.m_y / m_floor.Size.m_y);

                        // Vertices 0,1,2 and 2,1,3 form the two triangles of the quad.
                        rendererObject.m_meshData.m_indices[numberOfFloorTile * 6] = numberOfFloorTile * 4;
                        rendererObject.m_meshData.m_indices[numberOfFloorTile * 6 + 1] = numberOfFloorTile * 4 + 1;
                        rendererObject.m_meshData.m_indices[numberOfFloorTile * 6 + 2] = numberOfFloorTile * 4 + 2;
                        rendererObject.m_meshData.m_indices[numberOfFloorTile * 6 + 3] = numberOfFloorTile * 4 + 2;
                        rendererObject.m_meshData.m_indices[numberOfFloorTile * 6 + 4] = numberOfFloorTile * 4 + 1;
                        rendererObject.m_meshData.m_indices[numberOfFloorTile * 6 + 5] = numberOfFloorTile * 4 + 3;

                        for (int i = 0; i < 4; i++)
                        {
                            rendererObject.m_meshData.m_vertexColors[numberOfFloorTile * 4 + i] = tile.m_colorHSV;
                            // Vertex colour carries the tile's HSV colour in RGB and the floor
                            // type's specular value in alpha.
                            rendererObject.m_meshData.m_vertexColors[numberOfFloorTile * 4 + i].a = tile.FloorType.Specular;
                        }

                        numberOfFloorTile++;
                    }
                }
            }
        }

        // set the rest of the geometry
        for (int i = numberOfFloorTile; i < CHUNK_SIZE * CHUNK_SIZE; i++)
        {
            // Slots past the last written tile get all-zero indices, collapsing them to degenerate
            // triangles on vertex 0.
            for (int index = 0; index < 6; index++)
            {
                rendererObject.m_meshData.m_indices[i * 6 + index] = 0;
            }
        }

        //Move to right rendering priority
        rendererObject.UpdateMesh();
        // Front chunks sit at z 116 and back chunks at z 216 in the floor folder.
        rendererObject.m_gameObject.transform.localPosition = new Vector3(0, 0, CHUNK_SIZE + CHUNK_ZOFFSET + (front ? 0 : CHUNK_ZOFFSET));
    }

    /// <summary>
    /// Rebuilds one chunk's dirt mesh, writing a quad for every tile in order, so quad n always
    /// belongs to the same tile; tiles with no visible dirt keep their quad but get zero indices.
    /// </summary>
    public void CreateDirtChunkGeometry(int x, int y, Vector2i start, Vector2i end)
    {
        RendererObject rendererObject = m_floorDirtChunkObjects[x, y];
        int numberOfFloorTile = 0;

        for (int _x = start.m_x; _x < end.m_x; _x++)
        {
            for (int _y = start.m_y; _y < end.m_y; _y++)
            {
                Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(_x, _y);

                int textureIndex = 0;
                int m_visualLevel = (int) this.m_floor.m_mapPersistentData.m_tiles[rotatedPosition.m_x, rotatedPosition.m_y].m_dirtLevel - DIRT_VISIBILITY_LIMIT;
                // Visual level in steps of 25 above the limit, capped at 3: level 60 gives 35 / 25
                // = 1, level 200 gives 7 and is capped to 3.
                m_visualLevel = Math.Min(3 , m_visualLevel / DIRT_VISIBILITY_LIMIT);
                
                // Blood shows at any level above 0; with blood disabled in settings one fixed
                // texture is used instead of the random blood variant.
                if (this.m_floor.m_mapPersistentData.m_tiles[rotatedPosition.m_x, rotatedPosition.m_y].m_dirtType == DirtType.BLOOD && this.m_floor.m_mapPersistentData.m_tiles[rotatedPosition.m_x, rotatedPosition.m_y].m_dirtLevel > 0)
                {
                    if (SettingsManager.Instance.m_viewSettings.m_showBlood.m_value)
                    {
                        textureIndex = 33 + this.m_floor.m_mapPersistentData.m_tiles[rotatedPosition.m_x, rotatedPosition.m_y].m_randomDirtType;
                    }
                    else
                    {
                        textureIndex = 20;
                    }
                }
                else if (this.m_floor.m_mapPersistentData.m_tiles[rotatedPosition.m_x, rotatedPosition.m_y].m_dirtLevel > DIRT_VISIBILITY_LIMIT)
                {
                    // Dirt above the game's max dirt level jumps to visual level 4, and every
                    // level is then capped by the floor type's MaxDirtLevel.
                    if (this.m_floor.m_mapPersistentData.m_tiles[rotatedPosition.m_x, rotatedPosition.m_y].m_dirtLevel > SettingsManager.Instance.m_gameSettings.m_maxDirtLevel)
                    {
                        m_visualLevel = 4;
                    }

                    m_visualLevel = Math.Min(m_visualLevel, this.m_floor.m_mapPersistentData.m_tiles[rotatedPosition.m_x, rotatedPosition.m_y].FloorType.MaxDirtLevel);
                    // Each random dirt type owns a run of five textures: level 2 with random type
                    // 1 gives 16 + 2 + 5 = 23.
                    textureIndex = 16 + m_visualLevel + this.m_floor.m_mapPersistentData.m_tiles[rotatedPosition.m_x, rotatedPosition.m_y].m_randomDirtType * 5;
                }
                Vector2[] textureCoords = TileTextureHelper.GetTileTextureCooridnates(textureIndex);

                float zOffset = -0.01f;
                Vector3 isometricPositionFloor = IsometricUtils.WorldToIsometric(new Vector3(_x, _y, zOffset));
                isometricPositionFloor.z = 100f; //always draw dirt above floor

                rendererObject.m_meshData.m_vertices[numberOfFloorTile * 4] = (-Vector3.right + Vector3.up * 0.5f) * FLOOR_SCALE + isometricPositionFloor;
                rendererObject.m_meshData.m_vertices[numberOfFloorTile * 4 + 1] = (Vector3.right + Vector3.up * 0.5f) * FLOOR_SCALE + isometricPositionFloor;
                rendererObject.m_meshData.m_vertices[numberOfFloorTile * 4 + 2] = (-Vector3.right - Vector3.up * 0.5f) * FLOOR_SCALE + isometricPositionFloor;
                rendererObject.m_meshData.m_vertices[numberOfFloorTile * 4 + 3] = (Vector3.right - Vector3.up * 0.5f) * FLOOR_SCALE + isometricPositionFloor;

                // The random rotation permutes the four texture corners: case 1 swaps left and
                // right, case 2 reverses all four, and any other value swaps top and bottom.
                switch (this.m_floor.m_mapPersistentData.m_tiles[_x, _y].m_randomRotation)
                {
                    case 0:
                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4] = textureCoords[0];
                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4 + 1] = textureCoords[1];
                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4 + 2] = textureCoords[2];
                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4 + 3] = textureCoords[3];
                        break;
                    case 1:
                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4] = textureCoords[1];
                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4 + 1] = textureCoords[0];
                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4 + 2] = textureCoords[3];
                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4 + 3] = textureCoords[2];
                        break;
                    case 2:
                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4] = textureCoords[3];
                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4 + 1] = textureCoords[2];
                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4 + 2] = textureCoords[1];
                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4 + 3] = textureCoords[0];
                        break;
                    default:
                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4] = textureCoords[2];
                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4 + 1] = textureCoords[3];
                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4 + 2] = textureCoords[0];
                        rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4 + 3] = textureCoords[1];
                        break;
                }

                // Texture index 0 means no dirt; the quad stays in place but with zero indices, so
                // nothing is drawn.
                if (textureIndex == 0)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        rendererObject.m_meshData.m_indices[numberOfFloorTile * 6 + i] = 0;
                    }
                }
                else
                {
                    rendererObject.m_meshData.m_indices[numberOfFloorTile * 6] = numberOfFloorTile * 4;
                    rendererObject.m_meshData.m_indices[numberOfFloorTile * 6 + 1] = numberOfFloorTile * 4 + 1;
                    rendererObject.m_meshData.m_indices[numberOfFloorTile * 6 + 2] = numberOfFloorTile * 4 + 2;
                    rendererObject.m_meshData.m_indices[numberOfFloorTile * 6 + 3] = numberOfFloorTile * 4 + 2;
                    rendererObject.m_meshData.m_indices[numberOfFloorTile * 6 + 4] = numberOfFloorTile * 4 + 1;
                    rendererObject.m_meshData.m_indices[numberOfFloorTile * 6 + 5] = numberOfFloorTile * 4 + 3;
                }

                
                Vector2f isometricCoordinatesOnMap = IsometricCameraUtils.GetRotatedPositionLightMap(_x + 1.5f, _y + 0.5f);
                Vector2f isometricCoordinatesOnMap2 = IsometricCameraUtils.GetRotatedPositionLightMap(_x + 0.5f, _y + 1.5f);
                Vector2f isometricCoordinatesOnMap3 = IsometricCameraUtils.GetRotatedPositionLightMap(_x + 0.5f, _y - 0.5f);
                Vector2f isometricCoordinatesOnMap4 = IsometricCameraUtils.GetRotatedPositionLightMap(_x - 0.5f, _y + 0.5f);
                    
                rendererObject.m_meshData.m_texCoordsLightmap[numberOfFloorTile * 4] = new Vector2(isometricCoordinatesOnMap.m_x / m_floor.Size.m_x, isometricCoordinatesOnMap.m_y / m_floor.Size.m_y);
                rendererObject.m_meshData.m_texCoordsLightmap[numberOfFloorTile * 4 + 1] = new Vector2(isometricCoordinatesOnMap2.m_x / m_floor.Size.m_x, isometricCoordinatesOnMap2.m_y / m_floor.Size.m_y);
                rendererObject.m_meshData.m_texCoordsLightmap[numberOfFloorTile * 4 + 2] = new Vector2(isometricCoordinatesOnMap3.m_x / m_floor.Size.m_x, isometricCoordinatesOnMap3.m_y / m_floor.Size.m_y);
                rendererObject.m_meshData.m_texCoordsLightmap[numberOfFloorTile * 4 + 3] = new Vector2(isometricCoordinatesOnMap4.m_x / m_floor.Size.m_x, isometricCoordinatesOnMap4.m_y / m_floor.Size.m_y);

                for (int i = 0; i < 4; i++)
                {
                    // Only alpha is written, set to 0 for every dirt vertex; the colour channels
                    // are left as they were.
                    rendererObject.m_meshData.m_vertexColors[numberOfFloorTile * 4 + i].a = 0f;
                }
                    
                numberOfFloorTile++;
            }
        }

        rendererObject.UpdateMesh();
    }

    /// <summary>
    /// Fills rendererObject with one quad per tile of the inclusive rectangle from start to end,
    /// plus a one-tile ring when addEdge is set, and tints each quad by the highlighting mode.
    /// Example: start (2,3) and end (4,4) give 3 by 2 = 6 quads, and 5 by 4 = 20 with the edge; the
    /// object's buffers must hold that many quads.
    /// </summary>
    public void UpdateSelectionGeometry(Vector2i start, Vector2i end, RendererObject rendererObject, int textureIndex, SelectionValidationHighlighting highlighting, bool belowObjects, bool addEdge = false, Color? customColor = null, bool allowedOnPArking = false)
    {
        Vector3[] vertices = rendererObject.m_meshData.m_vertices;
        Vector2[] texCoords = rendererObject.m_meshData.m_texCoords;
        Color[] vertexColors = rendererObject.m_meshData.m_vertexColors;
        int[] indices = rendererObject.m_meshData.m_indices;
        
        float scale = 0.93f;
        
        Color warningColor = new Color(1, 0.5f, 0.5f, 1);
        Color invalidWarningColor = new Color(1, 0.8f, 0.7f, 1);

        int numberOfFloorTile = 0;

        Vector2i startWithEdge = addEdge ? start - new Vector2i(1, 1) : start;
        Vector2i endWithEdge = addEdge ? end + new Vector2i(1, 1) : end;

        Floor floor = Hospital.Instance.GetCurrentFloor();
        if (belowObjects)
        {
            // Below objects, the layer is pushed back by floor: with 5 as the larger of floor
            // count and max floors and floor index 2, z = 150 + 200 * (5 - 2) = 750; otherwise z
            // is 0.
            rendererObject.m_gameObject.transform.localPosition = new Vector3(rendererObject.m_gameObject.transform.localPosition.x, rendererObject.m_gameObject.transform.localPosition.y, 150 + 200 * (Math.Max(Hospital.Instance.m_floors.Count, Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_FLOORS").Value) - floor.m_floorIndex));
        }
        else
        {
            rendererObject.m_gameObject.transform.localPosition = new Vector3(rendererObject.m_gameObject.transform.localPosition.x, rendererObject.m_gameObject.transform.localPosition.y, 0);
        }
        
        for (int _x = startWithEdge.m_x; _x <= endWithEdge.m_x; _x++)
        {
            for (int _y = startWithEdge.m_y; _y <= endWithEdge.m_y; _y++)
            {
                float zOffset = -0.5f;

                bool selectionArea = _x >= start.m_x && _x <= end.m_x && _y >= start.m_y && _y <= end.m_y;
                // Inside the selection a textureIndex of -1 asks TileTextureHelper for a per-tile
                // selection texture, otherwise the given index is used; edge-ring tiles use
                // texture 511.
                int tileTextureIndex = selectionArea ? textureIndex == -1 ? TileTextureHelper.GetSelectionTextureID(_x, _y, start, end) : textureIndex : 511;
                Vector2[] textureCoords = TileTextureHelper.GetTileTextureCooridnates(tileTextureIndex);
                Vector3 isometricPosition = IsometricUtils.WorldToIsometric(new Vector3(_x, _y, zOffset));
                // The z from the isometric conversion is dropped, so depth comes only from the
                // object position set above.
                isometricPosition.z = 0;
                
                vertices[numberOfFloorTile * 4] = (-Vector3.right + Vector3.up * 0.5f) * scale + isometricPosition;
                vertices[numberOfFloorTile * 4 + 1] = (Vector3.right + Vector3.up * 0.5f) * scale + isometricPosition;
                vertices[numberOfFloorTile * 4 + 2] = (-Vector3.right - Vector3.up * 0.5f) * scale + isometricPosition;
                vertices[numberOfFloorTile * 4 + 3] = (Vector3.right - Vector3.up * 0.5f) * scale + isometricPosition;

                texCoords[numberOfFloorTile * 4] = textureCoords[0];
                texCoords[numberOfFloorTile * 4 + 1] = textureCoords[1];
                texCoords[numberOfFloorTile * 4 + 2] = textureCoords[2];
                texCoords[numberOfFloorTile * 4 + 3] = textureCoords[3];

                indices[numberOfFloorTile * 6] = numberOfFloorTile * 4;
                indices[numberOfFloorTile * 6 + 1] = numberOfFloorTile * 4 + 1;
                indices[numberOfFloorTile * 6 + 2] = numberOfFloorTile * 4 + 2;
                indices[numberOfFloorTile * 6 + 3] = numberOfFloorTile * 4 + 2;
                indices[numberOfFloorTile * 6 + 4] = numberOfFloorTile * 4 + 1;
                indices[numberOfFloorTile * 6 + 5] = numberOfFloorTile * 4 + 3;

                // Warning red is the default, so any tile failing its mode's test, and
                // CUSTOM_COLOR without a colour, stays red.
                Color c = warningColor;
                if (highlighting == SelectionValidationHighlighting.VALID)
                {
                    c = Color.white;
                } else if (highlighting == SelectionValidationHighlighting.WARNING)
                {
                    c = invalidWarningColor;
                }else if (highlighting == SelectionValidationHighlighting.ONLY_INDOORS_VALID)
                {
                    Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(_x, _y);
                    // Indoors-valid means not locked and either roof or not outdoors, checked on
                    // the map tile behind the view position.
                    if (!floor.IsLocked(new Vector2i(rotatedPosition.m_x, rotatedPosition.m_y)) && (floor.IsRoof(new Vector2i(rotatedPosition.m_x, rotatedPosition.m_y)) || !floor.IsOutdoors(new Vector2i(rotatedPosition.m_x, rotatedPosition.m_y))))
                    {
                        c = Color.white;
                    }
                } else if (highlighting == SelectionValidationHighlighting.ONLY_OUTDOORS_VALID)
                {
                    Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(_x, _y);
                    if (!floor.IsLocked(new Vector2i(rotatedPosition.m_x, rotatedPosition.m_y)))
                    {
                        // Outdoors-valid needs an unlocked tile that is not an ambulance parking
                        // spot unless allowedOnPArking; on the top floor it must also be roof,
                        // while lower floors accept any such tile.
                        if (floor.m_floorIndex == Hospital.Instance.m_floors.Count - 1 && floor.IsRoof(new Vector2i(rotatedPosition.m_x, rotatedPosition.m_y)) || floor.m_floorIndex < Hospital.Instance.m_floors.Count - 1)
                        {
                            if (!AmbulanceManager.Instance.IsParkingAt(new Vector2i(rotatedPosition.m_x, rotatedPosition.m_y), floor) || allowedOnPArking)
                            {
                                c = Color.white;
                            }
                        }
                    }
                } 
                else if (highlighting == SelectionValidationHighlighting.NOT_LOCKED) 
                {
                    Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(_x, _y);
                    if (!floor.IsLocked(new Vector2i(rotatedPosition.m_x, rotatedPosition.m_y)) && !AmbulanceManager.Instance.IsParkingAt(new Vector2i(rotatedPosition.m_x, rotatedPosition.m_y), floor))
                    {
                        c = Color.white;
                    }
                }
                else if (highlighting == SelectionValidationHighlighting.CUSTOM_COLOR && customColor.HasValue) 
                {
                    // Custom colours are forced to 35% alpha.
                    c = customColor.Value;
                    c.a = 0.35f;
                }

                for (int i = 0; i < 4; i++)
                {
                    vertexColors[numberOfFloorTile * 4 + i] = c;
                }

                numberOfFloorTile++;
            }
        }
        // Clears every index after the last quad up to the object's capacity, so a smaller
        // selection hides quads left from a larger one.
        for (int i = numberOfFloorTile*6; i < rendererObject.m_meshData.m_capacity * 6; i++)
        {
            indices[i] = 0;
        }
        
        rendererObject.UpdateMesh();
    }

    /// <summary>
    /// Debug pools for the pathfinding view; they only grow, and surplus entries are deactivated
    /// instead of destroyed.
    /// </summary>
    private List<RendererObject> m_DEBUG_roomGraphObjects = new List<RendererObject>();
    private List<GameObject> m_DEBUG_elevatorCosts = new List<GameObject>();
    private List<List<GameObject>> m_DEBUG_pathHighlights = new List<List<GameObject>>();
    private GameObject m_DEBUG_roomGraphObjectsParent;
    private bool m_DEBUG_renderedStaffGraph = false;

    /// <summary>
    /// Debug view of one floor's room graph: elevator path costs from the cursor tile are refreshed
    /// every frame, while rectangles and exit lines are rebuilt only when the graph is dirty or the
    /// staff and patient view was switched.
    /// </summary>
    public void RenderPathfindingGrid()
    {
        if (GridMap.GetInstance() == null || GridMap.GetInstance().m_floorGraphs[this.m_floor.m_floorIndex] == null) return;

        bool renderGraphStaff = SettingsManager.Instance.m_debugSettings.m_debugShowPathfindingGridStaff.m_value;

        // Staff mode shows the staff graph; otherwise the patients graph.
        AccessRights mainCharacterFakeAccessRight = renderGraphStaff ? AccessRights.STAFF_ONLY : AccessRights.PATIENT;
        // The staff setting selects the STAFF_ONLY graph, otherwise the PATIENT graph; a null
        // graph skips the frame.
        RoomGraph graph = GridMap.GetInstance().m_floorGraphs[m_floor.m_floorIndex][mainCharacterFakeAccessRight];
        if (graph == null) return;
        
        //Elevator Costs
        if (m_DEBUG_elevatorCosts.Count < graph.m_elevators.Count)
        {
            // Label objects are added until there is one per elevator; the placeholder text is
            // overwritten in the loop below.
            for (int i = m_DEBUG_elevatorCosts.Count; i < graph.m_elevators.Count; i++)
            {
                GameObject gObj = new GameObject("Elevator " + i);
                gObj.transform.SetParent(m_DEBUG_roomGraphObjectsParent.transform);
                gObj.AddComponent<TextMesh>().text = "SND";
                gObj.GetComponent<TextMesh>().fontSize = 20;
                gObj.GetComponent<TextMesh>().characterSize = 0.5f;
                gObj.GetComponent<TextMesh>().color = Color.white;
                m_DEBUG_elevatorCosts.Add(gObj);
            }
        }

        for (int i = 0; i < graph.m_elevators.Count; i++)
        {
            // Path cost from the editor cursor tile to each elevator centre on the same floor,
            // using the chosen access right.
            float cost = GridMap.GetInstance().GetDistance(m_floor.m_floorIndex,
                               MapEditorUIController.Instance.GetTilePosition(),
                               m_floor.m_floorIndex, 
                               graph.m_elevators[i].m_center.ToVector2i(), mainCharacterFakeAccessRight);

            m_DEBUG_elevatorCosts[i].transform.position = IsometricUtils.GetFloorOffsetFixedZ(m_floor.m_floorIndex) + IsometricUtils.WorldToIsometric(graph.m_elevators[i].m_center);
            // Shows at most two decimals: 3.14159 becomes 3.14 and 2 becomes 2.
            m_DEBUG_elevatorCosts[i].GetComponent<TextMesh>().text = string.Format("{0:0.##}", cost);
            m_DEBUG_elevatorCosts[i].SetActive(true);
        }
        
        // Labels beyond the current elevator count are hidden rather than destroyed.
        for (int i = graph.m_elevators.Count; i < m_DEBUG_elevatorCosts.Count; i++)
        {
            m_DEBUG_elevatorCosts[i].SetActive(false);
        }
        

        // Remembers which graph was drawn so switching between staff and patient views forces a
        // redraw.
        if (graph.m_dirty || renderGraphStaff != m_DEBUG_renderedStaffGraph)
        {
            m_DEBUG_renderedStaffGraph = renderGraphStaff;

            // Size of the square tile area each rectangle object is allocated for.
            int debugGridRectangleSize = 96;
        
            if (graph.m_allRectangles.Count> m_DEBUG_roomGraphObjects.Count)
            {
                for (int i = m_DEBUG_roomGraphObjects.Count; i < graph.m_allRectangles.Count; i++)
                {
                    RendererObject obj = new RendererObject("RectangleGrid", "Materials/floor_selection", "ASSET_TEX_TILES", debugGridRectangleSize * debugGridRectangleSize, false, true, m_DEBUG_roomGraphObjectsParent, null);
                    obj.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", 0.2f);
                    m_DEBUG_roomGraphObjects.Add(obj);
                }
            }
            
            //1. getridrectangle objects active / set up
            for (int i = 0; i < m_DEBUG_roomGraphObjects.Count; i++)
            {
                if (i < graph.m_allRectangles.Count)
                {
                    GridRectangle graphRect = graph.m_allRectangles[i];
                    
                    m_DEBUG_roomGraphObjects[i].m_gameObject.SetActive(true);
                    // Rectangle geometry reuses UpdateSelectionGeometry with a custom colour
                    // cycling through 20 graph colours by index.
                    this.UpdateSelectionGeometry(graphRect.m_bottom, graphRect.m_top, m_DEBUG_roomGraphObjects[i], 0, SelectionValidationHighlighting.CUSTOM_COLOR, true, false, RoomGraph.sm_colors[i % 20]);
                    // Resets the position right after UpdateSelectionGeometry set a below-objects
                    // z.
                    m_DEBUG_roomGraphObjects[i].m_gameObject.transform.localPosition = Vector3.zero;
                    
                    //2. set up path nodes for each connected node in the rectangle's path graph
                    if (m_DEBUG_pathHighlights.Count < i+1)
                    {
                        m_DEBUG_pathHighlights.Add(new List<GameObject>());
                    }
                    // Line objects are pooled per rectangle and indexed by exit order; missing
                    // ones are created with a thin line renderer.
                    int exitIndex = 0;
                    foreach (Exit exit in graphRect.m_exits.Values)
                    {
                        GameObject gridConnectionLine = null;
                        if (m_DEBUG_pathHighlights[i].Count < exitIndex+1)
                        {
                            gridConnectionLine = new GameObject("DEBUG_gridPathSegment");
                            gridConnectionLine.AddComponent<LineRenderer>();
                            gridConnectionLine.transform.SetParent(m_DEBUG_roomGraphObjects[i].m_gameObject.transform);
                            LineRenderer lr = gridConnectionLine.GetComponent<LineRenderer>();
                            lr.material = new Material(Shader.Find("Particles/Alpha Blended Premultiply"));
                            lr.startWidth = 0.1f;
                            lr.endWidth = 0.1f;
                            m_DEBUG_pathHighlights[i].Add(gridConnectionLine);
                        }
                        else
                        {
                            gridConnectionLine = m_DEBUG_pathHighlights[i][exitIndex];
                        }
                        
                        gridConnectionLine.SetActive(true);
                        gridConnectionLine.transform.position = IsometricUtils.WorldToIsometric(graphRect.m_center);
                        LineRenderer gridLine = gridConnectionLine.GetComponent<LineRenderer>();
                        // Each line runs from the rectangle centre to the exit's transition point,
                        // both shifted by the floor's fixed-Z offset.
                        gridLine.SetPosition(0,  IsometricUtils.GetFloorOffsetFixedZ(m_floor.m_floorIndex) + IsometricUtils.WorldToIsometric(graphRect.m_center));
                        gridLine.SetPosition(1,  IsometricUtils.GetFloorOffsetFixedZ(m_floor.m_floorIndex) + IsometricUtils.WorldToIsometric(exit.m_transitionPosition));

                        gridLine.startColor = Color.white; 
                        gridLine.endColor = Color.white;
                        
                        exitIndex++;
                    }
                    // Pooled lines beyond this rectangle's exit count are hidden.
                    for (int j = graphRect.m_exits.Count; j < m_DEBUG_pathHighlights[i].Count; j++)
                    {
                        m_DEBUG_pathHighlights[i][j].SetActive(false);
                    }
                }
                else
                {
                    m_DEBUG_roomGraphObjects[i].m_gameObject.SetActive(false);
                }
            }

            // Clears the graph's dirty flag, so later frames skip this rebuild until the graph is
            // marked dirty again.
            graph.m_dirty = false;
        }
    }

    /// <summary>
    /// Draws only the outline of the selection: quads centred on the grid corners around the
    /// rectangle, half a tile offset from tile centres, with the inside skipped. Corner cells get
    /// one texture and edge cells another, and each cell is tinted by the highlighting mode.
    /// </summary>
    public void UpdateSelectionGeometrySkipMiddle(Vector2i start, Vector2i end, RendererObject rendererObject, SelectionValidationHighlighting highlighting, bool belowObjects)
    {
        Vector3[] vertices = rendererObject.m_meshData.m_vertices;
        Vector2[] texCoords = rendererObject.m_meshData.m_texCoords;
        Color[] vertexColors = rendererObject.m_meshData.m_vertexColors;
        int[] indices = rendererObject.m_meshData.m_indices;
        
        float scale = 0.93f;
        Color warningColor = new Color(1, 0.5f, 0.5f, 1);
        Color invalidWarningColor = new Color(1, 0.8f, 0.7f, 1);

        int numberOfFloorTile = 0;

        Vector2i startWithEdge = start;
        Vector2i endWithEdge = end;
        
        // A start on row or column 0 has no room for the outer ring, so nothing is written and the
        // clearing loop below empties the mesh.
        if (startWithEdge.m_x > 0 && startWithEdge.m_y > 0)
        {
            Floor floor = Hospital.Instance.GetCurrentFloor();
            if (belowObjects)
            {
                // Same depth rule as UpdateSelectionGeometry: 150 + 200 * (larger of floor count
                // and max floors - floor index).
                rendererObject.m_gameObject.transform.localPosition = new Vector3(rendererObject.m_gameObject.transform.localPosition.x, rendererObject.m_gameObject.transform.localPosition.y, 150 + 200 * (Math.Max(Hospital.Instance.m_floors.Count, Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_FLOORS").Value) - floor.m_floorIndex));
            }
            else
            {
                rendererObject.m_gameObject.transform.localPosition = new Vector3(rendererObject.m_gameObject.transform.localPosition.x, rendererObject.m_gameObject.transform.localPosition.y, 0);
            }
            
            for (int _x = startWithEdge.m_x-1; _x <= endWithEdge.m_x; _x++)
            {
                for (int _y = startWithEdge.m_y-1; _y <= endWithEdge.m_y; _y++)
                {
                    // Skips the interior cells, from start to end - 1 in both axes; for start
                    // (3,3) and end (5,5) that leaves 16 - 4 = 12 ring cells.
                    if (_x > startWithEdge.m_x-1 && _y > startWithEdge.m_y-1 && _x < endWithEdge.m_x && _y < endWithEdge.m_y)
                    {
                        continue;
                    }
                    float zOffset = -0.5f;
                    // Counts how many ring sides the cell lies on; a value above 1, as at (2,2) in
                    // the example, marks a corner.
                    int amountOfIndividualCorners = (_x == startWithEdge.m_x - 1 ? 1:0) + (_y == startWithEdge.m_y - 1 ? 1 : 0)+ (_x == endWithEdge.m_x ? 1:0) + (_y == endWithEdge.m_y ? 1 : 0);
                    int tileTextureIndex = amountOfIndividualCorners > 1 ? 464 : 465;
                    
                    Vector2[] textureCoords = TileTextureHelper.GetTileTextureCooridnates(tileTextureIndex);

                    // The +0.5 moves each quad onto the corner shared by four tiles instead of a
                    // tile centre.
                    Vector3 isometricPosition = IsometricUtils.WorldToIsometric(new Vector3(_x + 0.5f, _y + 0.5f,zOffset));
                    isometricPosition.z = 0;
                    
                    vertices[numberOfFloorTile * 4] = (-Vector3.right + Vector3.up * 0.5f) * scale + isometricPosition;
                    vertices[numberOfFloorTile * 4 + 1] = (Vector3.right + Vector3.up * 0.5f) * scale + isometricPosition;
                    vertices[numberOfFloorTile * 4 + 2] = (-Vector3.right - Vector3.up * 0.5f) * scale + isometricPosition;
                    vertices[numberOfFloorTile * 4 + 3] = (Vector3.right - Vector3.up * 0.5f) * scale + isometricPosition;

                    texCoords[numberOfFloorTile * 4] = textureCoords[0];
                    texCoords[numberOfFloorTile * 4 + 1] = textureCoords[1];
                    texCoords[numberOfFloorTile * 4 + 2] = textureCoords[2];
                    texCoords[numberOfFloorTile * 4 + 3] = textureCoords[3];

                    indices[numberOfFloorTile * 6] = numberOfFloorTile * 4;
                    indices[numberOfFloorTile * 6 + 1] = numberOfFloorTile * 4 + 1;
                    indices[numberOfFloorTile * 6 + 2] = numberOfFloorTile * 4 + 2;
                    indices[numberOfFloorTile * 6 + 3] = numberOfFloorTile * 4 + 2;
                    indices[numberOfFloorTile * 6 + 4] = numberOfFloorTile * 4 + 1;
                    indices[numberOfFloorTile * 6 + 5] = numberOfFloorTile * 4 + 3;

                    Color c = warningColor;
                    Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(_x, _y);

                    if (highlighting == SelectionValidationHighlighting.VALID)
                    {
                        c = Color.white;
                    } else if (highlighting == SelectionValidationHighlighting.WARNING)
                    {
                        c = invalidWarningColor;
                    }else if (highlighting == SelectionValidationHighlighting.ONLY_INDOORS_VALID)
                    {
                        // A ring cell is valid when one of the tiles around its corner is indoors,
                        // as decided by PartOfValidWall.
                        if (PartOfValidWall(floor, start, end, new Vector2i(_x, _y)))
                        {
                            c = Color.white;
                        }
                    } else if (highlighting == SelectionValidationHighlighting.ONLY_OUTDOORS_VALID)
                    {
                        // The outdoors rule here ignores locks and parking: the top floor needs
                        // roof, lower floors accept any cell.
                        if (floor.m_floorIndex == Hospital.Instance.m_floors.Count - 1 && floor.IsRoof(new Vector2i(rotatedPosition.m_x, rotatedPosition.m_y)) || floor.m_floorIndex < Hospital.Instance.m_floors.Count - 1)
                        {
                            c = Color.white;
                        }
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        vertexColors[numberOfFloorTile * 4 + i] = c;
                    }

                    numberOfFloorTile++;
                }
            }
        }
        for (int i = numberOfFloorTile*6; i < rendererObject.m_meshData.m_capacity * 6; i++)
        {
            indices[i] = 0;
        }
        
        rendererObject.UpdateMesh();
    }

    /// <summary>
    /// Decides whether a ring cell from UpdateSelectionGeometrySkipMiddle touches indoors. The side
    /// flags compare the cell with the selection bounds; each branch tests tiles among the 2 by 2
    /// block x..x+1, y..y+1 around the cell's corner and returns true if any of them is indoors.
    /// </summary>
    private bool PartOfValidWall(Floor floor, Vector2i start, Vector2i end, Vector2i upperCornerRotation)
    {
        bool westCorner = upperCornerRotation.m_x + 1 == start.m_x;
        bool northCorner = upperCornerRotation.m_y + 1 == start.m_y;
        bool southCorner = upperCornerRotation.m_y == end.m_y;
        bool eastCorner = upperCornerRotation.m_x == end.m_x;

        // West and east are checked against the x bounds and north and south against y; ring cells
        // always match at least one side, so the final false is reached only for other cells.
        if (westCorner)
        {
            if (northCorner) 
            {
                return IsTileIndoors(floor, upperCornerRotation.m_x, upperCornerRotation.m_y + 1) || IsTileIndoors(floor, upperCornerRotation.m_x + 1, upperCornerRotation.m_y + 1) || IsTileIndoors(floor, upperCornerRotation.m_x + 1, upperCornerRotation.m_y) || IsTileIndoors(floor, upperCornerRotation.m_x + 1, upperCornerRotation.m_y + 1);
            } else if (southCorner)
            {
                return IsTileIndoors(floor, upperCornerRotation.m_x, upperCornerRotation.m_y)|| IsTileIndoors(floor, upperCornerRotation.m_x + 1, upperCornerRotation.m_y) || IsTileIndoors(floor, upperCornerRotation.m_x + 1, upperCornerRotation.m_y) || IsTileIndoors(floor, upperCornerRotation.m_x + 1, upperCornerRotation.m_y + 1);
            }
            
            return IsTileIndoors(floor, upperCornerRotation.m_x, upperCornerRotation.m_y) || IsTileIndoors(floor, upperCornerRotation.m_x + 1, upperCornerRotation.m_y) || IsTileIndoors(floor, upperCornerRotation.m_x, upperCornerRotation.m_y + 1) || IsTileIndoors(floor, upperCornerRotation.m_x + 1, upperCornerRotation.m_y + 1);
        } else if (southCorner)
        {
            if (eastCorner)
            {
                return IsTileIndoors(floor, upperCornerRotation.m_x, upperCornerRotation.m_y) || IsTileIndoors(floor, upperCornerRotation.m_x, upperCornerRotation.m_y + 1) || IsTileIndoors(floor, upperCornerRotation.m_x, upperCornerRotation.m_y) || IsTileIndoors(floor, upperCornerRotation.m_x + 1, upperCornerRotation.m_y);
            }

            return IsTileIndoors(floor, upperCornerRotation.m_x, upperCornerRotation.m_y) || IsTileIndoors(floor, upperCornerRotation.m_x, upperCornerRotation.m_y + 1)|| IsTileIndoors(floor, upperCornerRotation.m_x + 1, upperCornerRotation.m_y) || IsTileIndoors(floor, upperCornerRotation.m_x + 1, upperCornerRotation.m_y + 1);
        } else if (northCorner){
            if (eastCorner)
            {
                return IsTileIndoors(floor, upperCornerRotation.m_x, upperCornerRotation.m_y) || IsTileIndoors(floor, upperCornerRotation.m_x, upperCornerRotation.m_y + 1) || IsTileIndoors(floor, upperCornerRotation.m_x, upperCornerRotation.m_y + 1) || IsTileIndoors(floor, upperCornerRotation.m_x + 1, upperCornerRotation.m_y + 1);
            }

            return IsTileIndoors(floor, upperCornerRotation.m_x, upperCornerRotation.m_y) || IsTileIndoors(floor, upperCornerRotation.m_x, upperCornerRotation.m_y + 1) || IsTileIndoors(floor, upperCornerRotation.m_x + 1, upperCornerRotation.m_y) || IsTileIndoors(floor, upperCornerRotation.m_x + 1, upperCornerRotation.m_y + 1);
        } else if (eastCorner)
        {
            return IsTileIndoors(floor, upperCornerRotation.m_x, upperCornerRotation.m_y) || IsTileIndoors(floor, upperCornerRotation.m_x + 1, upperCornerRotation.m_y) || IsTileIndoors(floor, upperCornerRotation.m_x, upperCornerRotation.m_y + 1) || IsTileIndoors(floor, upperCornerRotation.m_x + 1, upperCornerRotation.m_y + 1);
        }

        return false;
    }

    /// <summary>
    /// Takes view coordinates and rotates them to map coordinates before the indoor test.
    /// </summary>
    private bool IsTileIndoors(Floor floor, int x, int y)
    {
        Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(x, y);
        return IsRotatedTileIndoors(floor, rotatedPosition.m_x, rotatedPosition.m_y);
    }

    /// <summary>
    /// Takes map coordinates that are already rotated; roof tiles count as indoors.
    /// </summary>
    private bool IsRotatedTileIndoors(Floor floor, Vector2i rotatedPosition)
    {
        return floor.IsRoof(rotatedPosition.m_x, rotatedPosition.m_y) || !floor.IsOutdoors(rotatedPosition.m_x, rotatedPosition.m_y);
    }

    private bool IsRotatedTileIndoors(Floor floor, int x, int y)
    {
        return floor.IsRoof(x, y) || !floor.IsOutdoors(x, y);
    }

    /// <summary>
    /// Debug layer marking every tile that has a user with a small quad at 0.4 of the tile size, at
    /// depth z. Tiles are read and placed in map coordinates with no camera rotation.
    /// </summary>
    public void UpdateReservedTileHighlighting(float z = 0)
    {
        if (SettingsManager.Instance.m_debugSettings.m_debugHighlightReservedTiles.m_value)
        {
            Vector3[] vertices = this.m_tilesReservedLayerObject.m_meshData.m_vertices;
            Vector2[] texCoords = this.m_tilesReservedLayerObject.m_meshData.m_texCoords;
            int[] indices = this.m_tilesReservedLayerObject.m_meshData.m_indices;
            
            int numberOfFloorTile = 0;

            for (int _x = 0; _x < this.m_floor.Size.m_x; _x++)
            {
                for (int _y = 0; _y < this.m_floor.Size.m_y; _y++)
                {
                    if (this.m_floor.m_mapPersistentData.m_tiles[_x, _y].m_user != null)
                    {
                        float zOffset = -0.5f;
                        int textureIndex = 484;
                        Vector2[] textureCoords = TileTextureHelper.GetTileTextureCooridnates(textureIndex);
                        Vector3 isometricPosition = IsometricUtils.WorldToIsometric(new Vector3(_x, _y, zOffset));
                        isometricPosition.z = z;

                        // Quads are written packed, so quad n is the n-th reserved tile found and
                        // not a fixed tile slot.
                        vertices[numberOfFloorTile * 4] = (-Vector3.right + Vector3.up * 0.5f) * 0.4f + isometricPosition;
                        vertices[numberOfFloorTile * 4 + 1] = (Vector3.right + Vector3.up * 0.5f) * 0.4f + isometricPosition;
                        vertices[numberOfFloorTile * 4 + 2] = (-Vector3.right - Vector3.up * 0.5f) * 0.4f + isometricPosition;
                        vertices[numberOfFloorTile * 4 + 3] = (Vector3.right - Vector3.up * 0.5f) * 0.4f + isometricPosition;

                        texCoords[numberOfFloorTile * 4] = textureCoords[0];
                        texCoords[numberOfFloorTile * 4 + 1] = textureCoords[1];
                        texCoords[numberOfFloorTile * 4 + 2] = textureCoords[2];
                        texCoords[numberOfFloorTile * 4 + 3] = textureCoords[3];

                        indices[numberOfFloorTile * 6] = numberOfFloorTile * 4;
                        indices[numberOfFloorTile * 6 + 1] = numberOfFloorTile * 4 + 1;
                        indices[numberOfFloorTile * 6 + 2] = numberOfFloorTile * 4 + 2;
                        indices[numberOfFloorTile * 6 + 3] = numberOfFloorTile * 4 + 2;
                        indices[numberOfFloorTile * 6 + 4] = numberOfFloorTile * 4 + 1;
                        indices[numberOfFloorTile * 6 + 5] = numberOfFloorTile * 4 + 3;
                        
                        numberOfFloorTile++;
                    }
                }
            }
            for (int i = numberOfFloorTile*6; i < this.m_tilesReservedLayerObject.m_meshData.m_capacity * 6; i++)
            {
                indices[i] = 0;
            }
            
            this.m_tilesReservedLayerObject.UpdateMesh();
            // 33% opacity applies each time the layer is rebuilt.
            this.m_tilesReservedLayerObject.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", 0.33f);
            this.m_tilesReservedLayerObject.m_gameObject.SetActive(true);
        }
        else
        {
            this.m_tilesReservedLayerObject.m_gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Builds the rain mesh once: a tall thin streak per outdoor tile, jittered sideways at random,
    /// so calling it again reshuffles the streaks. The layer starts inactive and
    /// SetDayTimeParameters shows it while raining.
    /// </summary>
    public void CreateRain(float z = 0)
    {
        Vector3[] vertices = this.m_rainLayerObject.m_meshData.m_vertices;
        Vector2[] texCoords = this.m_rainLayerObject.m_meshData.m_texCoords;
        Vector2[] texCoordsLightmap = this.m_rainLayerObject.m_meshData.m_texCoordsLightmap;
        int[] indices = this.m_rainLayerObject.m_meshData.m_indices;
        
        int numberOfFloorTile = 0;

        for (int _x = 0; _x < this.m_floor.Size.m_x; _x++)
        {
            for (int _y = 0; _y < this.m_floor.Size.m_y; _y++)
            {
                if (this.m_floor.IsOutdoors(new Vector2i(_x, _y)))
                {
                    float zOffset = -0.5f;
                    int textureIndex = 484;
                    Vector2[] textureCoords = TileTextureHelper.GetTileTextureCooridnates(textureIndex);
                    Vector3 isometricPosition = IsometricUtils.WorldToIsometric(new Vector3(_x, _y, zOffset));
                    // Random horizontal offset of up to half a unit either way breaks up the tile
                    // grid.
                    float randomOffset = UnityEngine.Random.Range(-0.5f, 0.5f);
                    isometricPosition.x = isometricPosition.x + randomOffset;
                    isometricPosition.z = z;

                    // Each streak is 0.4 units wide and 4 units tall, centred on the tile.
                    vertices[numberOfFloorTile * 4] = (-Vector3.right * 0.2f + Vector3.up * 2f) + isometricPosition;
                    vertices[numberOfFloorTile * 4 + 1] = (Vector3.right * 0.2f + Vector3.up * 2f) + isometricPosition;
                    vertices[numberOfFloorTile * 4 + 2] = (-Vector3.right * 0.2f - Vector3.up * 2f) + isometricPosition;
                    vertices[numberOfFloorTile * 4 + 3] = (Vector3.right * 0.2f - Vector3.up * 2f) + isometricPosition;
                    // A random phase from 0 to 1 is stored in the light-map UV channel's x for all
                    // four vertices of the streak.
                    float randomCycleOffset = UnityEngine.Random.Range(0f, 1f);

                    for (int i = 0; i < 4; i++)
                    {
                        texCoords[numberOfFloorTile * 4 + i] = textureCoords[i];
                        texCoordsLightmap[numberOfFloorTile * 4 + i] = new Vector2(randomCycleOffset, 0);
                    }

                    indices[numberOfFloorTile * 6] = numberOfFloorTile * 4;
                    indices[numberOfFloorTile * 6 + 1] = numberOfFloorTile * 4 + 1;
                    indices[numberOfFloorTile * 6 + 2] = numberOfFloorTile * 4 + 2;
                    indices[numberOfFloorTile * 6 + 3] = numberOfFloorTile * 4 + 2;
                    indices[numberOfFloorTile * 6 + 4] = numberOfFloorTile * 4 + 1;
                    indices[numberOfFloorTile * 6 + 5] = numberOfFloorTile * 4 + 3;
                        
                    numberOfFloorTile++;
                }
            }
        }
        //unused entires are shut off
        for (int i = numberOfFloorTile*6; i < this.m_rainLayerObject.m_meshData.m_capacity * 6; i++)
        {
            indices[i] = 0;
        }
            
        this.m_rainLayerObject.UpdateMesh();
        this.m_rainLayerObject.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", 0.33f);
        this.m_rainLayerObject.m_gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds the cover as one quad 800 units wide and 400 tall, centred on its object, and leaves
    /// it inactive; RenderMap positions and shows it.
    /// </summary>
    public void CreateCover(int index)
    {
        Vector3[] vertices = this.m_floorCoverRendererObject.m_meshData.m_vertices;
        int[] indices = this.m_floorCoverRendererObject.m_meshData.m_indices;

        // create mesh
        vertices[0] = (-Vector3.right * (400) + Vector3.up * (200));
        vertices[1] = (Vector3.right * (400) + Vector3.up * (200));
        vertices[2] = (-Vector3.right * (400) - Vector3.up * (200));
        vertices[3] = (Vector3.right * (400) - Vector3.up * (200));
        indices[0] = 0;
        indices[1] = 1;
        indices[2] = 2;
        indices[3] = 2;
        indices[4] = 1;
        indices[5] = 3;

        this.m_floorCoverRendererObject.UpdateMesh();
        this.m_floorCoverRendererObject.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", 0.33f);
        this.m_floorCoverRendererObject.m_gameObject.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the access arrays on the shared Floor for object placement. Both arrays are
    /// cleared, then each preview object marks its access tiles, connected slots and stretcher
    /// tile; then placed objects whose connected slots accept one of the first preview object's
    /// tags are marked too. Direction values are ORed together unless a slot forces an exact
    /// direction.
    /// </summary>
    public void UpdateObjectAccessDirectionGeometry()
    {
        //clear
        for (int w = 0; w < m_floor.Size.m_x; w++)
        {
            for (int h = 0; h < m_floor.Size.m_y; h++)
            {
                this.m_floor.m_accessDirections[w,h] = 0;
                this.m_floor.m_accessConnections[w, h] = 0;
            }
        }
        foreach (TileObjectPreview previewObject in m_floor.m_previewObjects)
        {
            // Objects without access positions that are interactable get a single access tile one
            // step in front, the offset (-1,0) turned to the object's orientation; tiles off the
            // map are skipped.
            if (previewObject.m_object.Entry.AccessPositions == null && previewObject.m_object.Entry.NotInteractable == false)
            {
                Vector2i accessPosition = previewObject.m_position + TileObject.TransformUsePositionForDirection(new Vector2i(-1,0), previewObject.m_orientation);
                if (accessPosition.m_x < 0 || accessPosition.m_y < 0 || accessPosition.m_x >= m_floor.Size.m_x || accessPosition.m_y >= m_floor.Size.m_y)
                {
                    continue;
                }

                // ORing lets one tile hold arrows toward several objects.
                m_floor.m_accessDirections[accessPosition.m_x, accessPosition.m_y] |= (int)TileObject.GetAccessOrientation(accessPosition, previewObject.m_position);
            }
            else if (previewObject.m_object.Entry.AccessPositions != null)
            {
                foreach (Vector2i accessPositionOffSet in previewObject.m_object.Entry.AccessPositions)
                {
                    Vector2i accessPosition = previewObject.m_position + TileObject.TransformUsePositionForDirection(accessPositionOffSet, previewObject.m_orientation);
                    if (accessPosition.m_x >= 0 && accessPosition.m_y >= 0 && accessPosition.m_x < m_floor.Size.m_x && accessPosition.m_y < m_floor.Size.m_y)
                    {
                        m_floor.m_accessDirections[accessPosition.m_x, accessPosition.m_y] |= (int)TileObject.GetAccessOrientation(accessPosition, previewObject.m_position);
                    }
                }
            }

            // The room under the preview decides which room-tagged slots apply; a slot without a
            // room tag applies anywhere.
            Room room = MapScriptInterface.Instance.GetRoomAtSafe(IsometricCameraUtils.GetRotatedPosition(previewObject.m_position), m_floor.m_floorIndex);

            if (previewObject.m_object.Entry.ConnectedSlots != null)
            {
                foreach (GameDBConnectedSlot connectedSlot in previewObject.m_object.Entry.ConnectedSlots)
                {
                    if (connectedSlot.RoomTag == null || (room != null && room.m_roomPersistentData.m_roomType.Entry.HasTag(connectedSlot.RoomTag)))
                    {
                        Vector2i connectedPosition = previewObject.m_position + TileObject.TransformUsePositionForDirection(new Vector2i(connectedSlot.PositionX, connectedSlot.PositionY), previewObject.m_orientation);
                    
                        if (connectedPosition.m_x >= 0 && connectedPosition.m_y >= 0 && connectedPosition.m_x < m_floor.Size.m_x && connectedPosition.m_y < m_floor.Size.m_y)
                        {
                            Direction forcedDirection = (Direction) Enum.Parse(typeof(Direction), connectedSlot.ForcedDirection);
                            // A connected slot overwrites the direction with its forced direction
                            // turned by the object's orientation and marks the tile with code 1.
                            m_floor.m_accessDirections[connectedPosition.m_x, connectedPosition.m_y] = (int) TileObject.TransformOrientation(previewObject.m_orientation, forcedDirection);
                            m_floor.m_accessConnections[connectedPosition.m_x, connectedPosition.m_y] = 1;
                        }
                    }
                }
            }
            
            // Transport points add an arrow on the stretcher tile, turned 90 degrees clockwise
            // from the preview orientation, and mark it with code 2.
            if (previewObject.m_object.Entry.HasTag("transport_point"))
            {
                Vector2i stretcherPosition = TileObject.GetDefaultStretcherTile(previewObject.m_position, previewObject.m_orientation);
                if (stretcherPosition.m_x >= 0 && stretcherPosition.m_y >= 0 && stretcherPosition.m_x < m_floor.Size.m_x && stretcherPosition.m_y < m_floor.Size.m_y)
                {
                    m_floor.m_accessDirections[stretcherPosition.m_x, stretcherPosition.m_y] |= (int) MapEditorController.RotateDirection90CW(previewObject.m_orientation);
                    m_floor.m_accessConnections[stretcherPosition.m_x, stretcherPosition.m_y] = 2;
                }
            }
        }
        
        //Connected Tiles
        if (m_floor.m_previewObjects.Count > 0)
        {
            // Only the first preview object's tags are matched against the slots of placed
            // objects.
            string[] tags = m_floor.m_previewObjects[0].m_object.Entry.Tags;
            for (int _x = 0; _x < m_floor.Size.m_x; _x++)
            {
                for (int _y = 0; _y < m_floor.Size.m_y; _y++)
                {
                    Room room = MapScriptInterface.Instance.GetRoomAt(new Vector2i(_x, _y), m_floor.m_floorIndex);
                    
                    foreach (TileObject accessedObject in m_floor.m_tileObjects[_x, _y].GetAllObjects())
                    {
                          if (accessedObject.m_state.m_gameDBObject.Entry.ConnectedSlots != null)
                          {
                              foreach (GameDBConnectedSlot connectedSlot in accessedObject.m_state.m_gameDBObject.Entry.ConnectedSlots)
                              {
                                  if (connectedSlot.RoomTag == null || (room != null && room.m_roomPersistentData.m_roomType.Entry.HasTag(connectedSlot.RoomTag)))
                                  {
                                      bool containsPreviewTag = false;
                                      if (tags != null)
                                      {
                                          foreach (string tag in tags)
                                          {
                                              // One shared tag is enough; the search stops at the
                                              // first match.
                                              if (Array.IndexOf(connectedSlot.AllowedTags, tag) > -1)
                                              {
                                                  containsPreviewTag = true;
                                                  break;
                                              }
                                          }
                                      }

                                      if (containsPreviewTag)
                                      {
                                          Vector2i connectedPosition = accessedObject.m_state.m_position + TileObject.TransformUsePositionForDirection(new Vector2i(connectedSlot.PositionX, connectedSlot.PositionY), accessedObject.Orientation);

                                          if (connectedPosition.m_x >= 0 && connectedPosition.m_y >= 0 && connectedPosition.m_x < m_floor.Size.m_x && connectedPosition.m_y < m_floor.Size.m_y)
                                          {
                                              Direction forcedDirection = (Direction)Enum.Parse(typeof(Direction), connectedSlot.ForcedDirection);
                                              m_floor.m_accessDirections[connectedPosition.m_x, connectedPosition.m_y] = (int)TileObject.TransformOrientation(accessedObject.Orientation, forcedDirection);
                                              // Code 3 marks slots of placed objects that accept
                                              // the preview; RenderObjectAccessDirectionGeometry
                                              // leaves these cells out.
                                              m_floor.m_accessConnections[connectedPosition.m_x, connectedPosition.m_y] = 3; 
                                          }
                                      }
                                  }
                              }
                          }

                          if (accessedObject.HasTag("transport_point"))
                          {
                              // The placed object's stretcher tile is mapped through the inverse
                              // rotation before the bounds check and written with a rotated
                              // direction and code 2.
                              Vector2i stretcherPosition = accessedObject.GetDefaultStretcherTile();
                              Vector2i rotatedStretcherPosition = IsometricCameraUtils.GetRotatedPositionInverse(stretcherPosition.m_x, stretcherPosition.m_y);
                              if (rotatedStretcherPosition.m_x >= 0 && rotatedStretcherPosition.m_y >= 0 && rotatedStretcherPosition.m_x < m_floor.Size.m_x && rotatedStretcherPosition.m_y < m_floor.Size.m_y)
                              {
                                  m_floor.m_accessDirections[rotatedStretcherPosition.m_x, rotatedStretcherPosition.m_y] = (int) IsometricCameraUtils.GetRotatedDirection(accessedObject.GetDefaultStretcherOrientation());
                                  m_floor.m_accessConnections[rotatedStretcherPosition.m_x, rotatedStretcherPosition.m_y] = 2;
                              }
                          }
                    }
                  }
            }
        }
    }
    
    /// <summary>
    /// Debug rebuild of the access arrays for every accessible object on the floor. Access and
    /// connected-slot tiles are marked only when the floor reports them accessible, and access
    /// tiles also need no centre object; a second pass then writes every transport point's
    /// stretcher tile.
    /// </summary>
    public void UpdateObjectAccessDirectionGeometryAll(float z = 0)
    {
        //clear
        for (int w = 0; w < m_floor.Size.m_x; w++)
        {
            for (int h = 0; h < m_floor.Size.m_y; h++)
            {
                this.m_floor.m_accessDirections[w,h] = 0;
                this.m_floor.m_accessConnections[w, h] = 0;
            }
        }
        
        for (int _x = 0; _x < m_floor.Size.m_x; _x++)
        {
            for (int _y = 0; _y < m_floor.Size.m_y; _y++)
            {
                foreach (TileObject accessedObject in m_floor.m_tileObjects[_x, _y].GetAllAccessibleObjects())
                {
                    if (accessedObject.m_state.m_gameDBObject.Entry.AccessPositions == null)
                    {
                        Vector2i accessTile = accessedObject.GetDefaultUseTile();
                        // Objects without access positions use their default use tile, ORing in
                        // the object's orientation.
                        if (m_floor.IsAccessible(accessTile,accessedObject.m_state.m_position, accessedObject.m_state.m_position, accessedObject.m_state.m_position, 30, false, false) && m_floor.m_tileObjects[accessTile.m_x, accessTile.m_y].m_centerObject == null)
                        {
                            m_floor.m_accessDirections[accessTile.m_x, accessTile.m_y] |= (int) accessedObject.Orientation;
                        }
                    }
                    else
                    {
                        foreach (Vector2i accessTileOffset in accessedObject.m_state.m_gameDBObject.Entry.AccessPositions)
                        {
                            Vector2i accessTile = accessedObject.m_state.m_position + TileObject.TransformUsePositionForDirection(accessTileOffset, accessedObject.Orientation);
                            if (m_floor.IsAccessible(accessTile, accessedObject.m_state.m_position, accessedObject.m_state.m_position, accessedObject.m_state.m_position, 30, false, false) && m_floor.m_tileObjects[accessTile.m_x, accessTile.m_y].m_centerObject == null)
                            {
                                // Each listed access position is transformed by orientation and
                                // ORs in the direction from that tile toward the object.
                                m_floor.m_accessDirections[accessTile.m_x, accessTile.m_y] |= (int) accessedObject.GetAccessOrientation(accessTile);
                            }
                        }
                    }

                    Room room = MapScriptInterface.Instance.GetRoomAt(accessedObject.m_state.m_position, accessedObject.GetFloorIndex());

                    if (accessedObject.m_state.m_gameDBObject.Entry.ConnectedSlots != null)
                    {
                        foreach (GameDBConnectedSlot connectedSlot in accessedObject.m_state.m_gameDBObject.Entry.ConnectedSlots)
                        {
                            if (connectedSlot.RoomTag == null || (room != null && room.m_roomPersistentData.m_roomType.Entry.HasTag(connectedSlot.RoomTag)))
                            {
                                Vector2i connectedPosition = accessedObject.m_state.m_position + TileObject.TransformUsePositionForDirection(new Vector2i(connectedSlot.PositionX, connectedSlot.PositionY), accessedObject.Orientation);
                            
                                if (m_floor.IsAccessible(connectedPosition, accessedObject.m_state.m_position, accessedObject.m_state.m_position, accessedObject.m_state.m_position, 30, false, false))
                                {
                                    Direction forcedDirection = (Direction) Enum.Parse(typeof(Direction), connectedSlot.ForcedDirection);
                                    // Connected slots overwrite the cell with the forced direction
                                    // and code 1, even if an access arrow was ORed there earlier.
                                    m_floor.m_accessDirections[connectedPosition.m_x, connectedPosition.m_y] = (int) TileObject.TransformOrientation(accessedObject.Orientation, forcedDirection);
                                    m_floor.m_accessConnections[connectedPosition.m_x, connectedPosition.m_y] = 1;
                                }
                            }
                        }
                    }
                }
            }
        }
        //Second Step is needed for connectedpoints as highlightning is already done in previous loop in previous step, min 2 steps needed
        for (int _x = 0; _x < m_floor.Size.m_x; _x++)
        {
            for (int _y = 0; _y < m_floor.Size.m_y; _y++)
            {
                foreach (TileObject accessedObject in m_floor.m_tileObjects[_x, _y].GetAllObjects())
                {
                    if (accessedObject.HasTag("transport_point"))
                    {
                        Vector2i stretcherPosition = accessedObject.GetDefaultStretcherTile();
                        // Stretcher tiles are written after all access and slot tiles, so they
                        // replace whatever was there with the stretcher orientation and code 2.
                        m_floor.m_accessDirections[stretcherPosition.m_x, stretcherPosition.m_y] = (int) accessedObject.GetDefaultStretcherOrientation();
                        m_floor.m_accessConnections[stretcherPosition.m_x, stretcherPosition.m_y] = 2;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws the same arrow data twice: the back layer at z 90 with 33% opacity and the front layer
    /// at z -90 with 10%, then uploads both meshes.
    /// </summary>
    public void RenderObjectAccessDirectionGeometry()
    {
        RenderObjectAccessDirectionGeometry(m_objectAccessDirectionsObject, 90);
        RenderObjectAccessDirectionGeometry(m_objectAccessDirectionsObjectFront, -90);
        
        this.m_objectAccessDirectionsObject.UpdateMesh();
        this.m_objectAccessDirectionsObjectFront.UpdateMesh();
        
        this.m_objectAccessDirectionsObject.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", 0.33f);
        this.m_objectAccessDirectionsObjectFront.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", 0.1f);
    }

    /// <summary>
    /// Writes one arrow quad per view cell whose map tile has a non-zero direction and a connection
    /// code other than 3, packed in view order, and zeroes the rest of the index buffer. The caller
    /// uploads the mesh.
    /// </summary>
    private void RenderObjectAccessDirectionGeometry(RendererObject rendererObject, float zOffset)
    {
        Vector3[] vertices = rendererObject.m_meshData.m_vertices;
        Vector2[] texCoords = rendererObject.m_meshData.m_texCoords;
        int[] indices = rendererObject.m_meshData.m_indices;
        Color[] vertexColors = rendererObject.m_meshData.m_vertexColors;

        int numberOfFloorTile = 0;

        for (int _x = 0; _x < m_floor.Size.m_x; _x++)
        {
            for (int _y = 0; _y < m_floor.Size.m_y; _y++)
            {
                Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(_x, _y);
                if (m_floor.m_accessDirections[rotatedPosition.m_x, rotatedPosition.m_y] > 0 && m_floor.m_accessConnections[rotatedPosition.m_x, rotatedPosition.m_y] != 3)
                {
                    // Connected and stretcher cells draw at full size, plain access arrows at
                    // 0.75.
                    float textureScale = m_floor.m_accessConnections[rotatedPosition.m_x, rotatedPosition.m_y] != 0 ? 1f : 0.75f;
                    float tileOffset = -0.5f;
                    // The direction bits pick the arrow texture: a value of 5 gives texture 416 +
                    // 5 = 421.
                    int textureIndex = 416 + m_floor.m_accessDirections[rotatedPosition.m_x, rotatedPosition.m_y];
                    Vector2[] textureCoords = TileTextureHelper.GetTileTextureCooridnates(textureIndex);
                    // The quad is placed from the rotated map position, and the view cell only
                    // decides visit order.
                    Vector3 isometricFloorPosition = IsometricUtils.WorldToIsometric(new Vector3(rotatedPosition.m_x, rotatedPosition.m_y, tileOffset));
                    isometricFloorPosition.z = zOffset;
                    
                    vertices[numberOfFloorTile * 4] = (-Vector3.right + Vector3.up * 0.5f) * textureScale + isometricFloorPosition;
                    vertices[numberOfFloorTile * 4 + 1] = (Vector3.right + Vector3.up * 0.5f) * textureScale + isometricFloorPosition;
                    vertices[numberOfFloorTile * 4 + 2] = (-Vector3.right - Vector3.up * 0.5f) * textureScale + isometricFloorPosition;
                    vertices[numberOfFloorTile * 4 + 3] = (Vector3.right - Vector3.up * 0.5f) * textureScale + isometricFloorPosition;
                    
                    texCoords[numberOfFloorTile * 4] = textureCoords[0];
                    texCoords[numberOfFloorTile * 4 + 1] = textureCoords[1];
                    texCoords[numberOfFloorTile * 4 + 2] = textureCoords[2];
                    texCoords[numberOfFloorTile * 4 + 3] = textureCoords[3];

                    indices[numberOfFloorTile * 6] = numberOfFloorTile * 4;
                    indices[numberOfFloorTile * 6 + 1] = numberOfFloorTile * 4 + 1;
                    indices[numberOfFloorTile * 6 + 2] = numberOfFloorTile * 4 + 2;
                    indices[numberOfFloorTile * 6 + 3] = numberOfFloorTile * 4 + 2;
                    indices[numberOfFloorTile * 6 + 4] = numberOfFloorTile * 4 + 1;
                    indices[numberOfFloorTile * 6 + 5] = numberOfFloorTile * 4 + 3;
                        
                    // Codes 1 and 3 use the UI's connected-arrow colour, code 2 blue, and plain
                    // access arrows black.
                    Color c = m_floor.m_accessConnections[rotatedPosition.m_x, rotatedPosition.m_y] == 1 || m_floor.m_accessConnections[rotatedPosition.m_x, rotatedPosition.m_y] == 3 ? UISettings.Instance.COLOR_CONNECTED_ARROWS : m_floor.m_accessConnections[rotatedPosition.m_x, rotatedPosition.m_y] == 2 ? Color.blue : Color.black;
                    for (int i = 0; i < 4; i++)
                    {
                        vertexColors[numberOfFloorTile * 4 + i] = c;
                    }

                    numberOfFloorTile++;
                }
            }
        } 
        for (int i = numberOfFloorTile*6; i < rendererObject.m_meshData.m_capacity * 6; i++)
        {
            indices[i] = 0;
        }
    }

    /// <summary>
    /// Writes one quad at 0.93 of tile size into slot 0 of the object and uploads it; indices past
    /// the first six are not touched, so anything already written beyond them stays in the mesh.
    /// </summary>
    public void UpdateSingleTile(Vector2i worldPosition, int textureID, float zOffset, RendererObject rendererObject)
    {
        Vector2[] textureCoords = TileTextureHelper.GetTileTextureCooridnates(textureID);

        Vector3 isometricPosition = IsometricUtils.WorldToIsometric(new Vector3(worldPosition.m_x, worldPosition.m_y, zOffset));
        rendererObject.m_meshData.m_vertices[0] = (-Vector3.right + Vector3.up * 0.5f) * 0.93f + isometricPosition;
        rendererObject.m_meshData.m_vertices[1] = (Vector3.right + Vector3.up * 0.5f) * 0.93f + isometricPosition;
        rendererObject.m_meshData.m_vertices[2] = (-Vector3.right - Vector3.up * 0.5f) * 0.93f + isometricPosition;
        rendererObject.m_meshData.m_vertices[3] = (Vector3.right - Vector3.up * 0.5f) * 0.93f + isometricPosition;

        rendererObject.m_meshData.m_texCoords[0] = textureCoords[0];
        rendererObject.m_meshData.m_texCoords[1] = textureCoords[1];
        rendererObject.m_meshData.m_texCoords[2] = textureCoords[2];
        rendererObject.m_meshData.m_texCoords[3] = textureCoords[3];

        rendererObject.m_meshData.m_indices[0] = 0;
        rendererObject.m_meshData.m_indices[1] = 1;
        rendererObject.m_meshData.m_indices[2] = 2;
        rendererObject.m_meshData.m_indices[3] = 2;
        rendererObject.m_meshData.m_indices[4] = 1;
        rendererObject.m_meshData.m_indices[5] = 3;
        
        rendererObject.UpdateMesh();
    }

    /// <summary>
    /// Builds a straight line of quads between two tiles on one axis, corner textures at both ends
    /// and edge textures between, and for the object named LineSelection tints each quad white when
    /// the wall line touches indoors. Example: start (3,5) and end (3,9) give 5 quads at y 5.5 to
    /// 9.5.
    /// </summary>
    public void CreateLineSelectionGeometry(Vector2i start, Vector2i end, RendererObject rendererObject)
    {
        // Diagonal input draws nothing and leaves the mesh as it was.
        if (start.m_x != end.m_x && start.m_y != end.m_y)
        {
            return;
        }
        
        float scale = 0.93f;
        int numberOfFloorTile = 0;
        
        Floor floor = Hospital.Instance.GetCurrentFloor();
        Vector2i rotatedStart = IsometricCameraUtils.GetRotatedPosition(start);
        Vector2i rotatedEnd = IsometricCameraUtils.GetRotatedPosition(end);

        // Swaps the rotated ends so rotatedStart has the smaller coordinate; since the line is on
        // one axis only one coordinate differs.
        if (rotatedStart.m_x > rotatedEnd.m_x || rotatedStart.m_y > rotatedEnd.m_y)
        {
            Vector2i temp = rotatedEnd;
            rotatedEnd = rotatedStart;
            rotatedStart = temp;
        }
        // A change in rotated x marks an NW-running line, otherwise an NE-running one; together
        // with the camera rotation this selects a walking direction, a second direction across the
        // line and a starting end.
        Direction northWestLine = rotatedEnd.m_x > rotatedStart.m_x ? Direction.NW : Direction.NE;
        
        Vector2i offSetDiff = end - start;
        // Length counts both ends, so equal start and end give a single quad that gets the end
        // texture.
        int numberOfTiles = Math.Max(Math.Abs(offSetDiff.m_x), Math.Abs(offSetDiff.m_y)) + 1;
        
        Vector2i globalPosition = new Vector2i(Math.Min(start.m_x, end.m_x), Math.Min(start.m_y, end.m_y));
        
        int changingX = start.m_x == end.m_x ? 0 : 1;
        int changingY = start.m_y == end.m_y ? 0 : 1;
        
        Vector2i moveTileDirection = Vector2i.INVALID_VECTOR;
        Vector2i basePosition = Vector2i.INVALID_VECTOR;
        Vector2i moveTileDirection2 = Vector2i.INVALID_VECTOR;

        // Maps the view-space line back to map space for the indoor tests: the tile at step i is
        // basePosition + moveTileDirection * i, and moveTileDirection2 steps to the tile on the
        // other side of the line.
        switch (Hospital.Instance.m_state.m_rotation)
        {
            case Direction.NW:
                if (northWestLine == Direction.NW)
                {
                    moveTileDirection = Vector2i.NW;
                    basePosition = rotatedStart;
                    moveTileDirection2 = Vector2i.NE;
                }
                else
                {
                    moveTileDirection = Vector2i.NE;
                    basePosition = rotatedStart;
                    moveTileDirection2 = Vector2i.NW;
                }
                break;
            case Direction.NE:
                if (northWestLine == Direction.NW)
                {
                    moveTileDirection = Vector2i.NW;
                    basePosition = rotatedStart;
                    moveTileDirection2 = Vector2i.SW;
                }
                else
                {
                    moveTileDirection = Vector2i.SW;
                    basePosition = rotatedEnd;
                    moveTileDirection2 = Vector2i.NW;
                }
                break;
            case Direction.SE:
                if (northWestLine == Direction.NW)
                {
                    moveTileDirection = Vector2i.SE;
                    basePosition = rotatedEnd;
                    moveTileDirection2 = Vector2i.SW;
                }
                else
                {
                    moveTileDirection = Vector2i.SW;
                    basePosition = rotatedEnd;
                    moveTileDirection2 = Vector2i.SE;
                }
                break;
            case Direction.SW:
                if (northWestLine == Direction.NW)
                {
                    moveTileDirection = Vector2i.SE;
                    basePosition = rotatedEnd;
                    moveTileDirection2 = Vector2i.NE;
                }
                else
                {
                    moveTileDirection = Vector2i.NE;
                    basePosition = rotatedStart;
                    moveTileDirection2 = Vector2i.SE;
                }
                break;
        }

        Color notFadedColor = Color.white;
        Color warningColor = new Color(1, 0.5f, 0.5f, 1);

        for (int i = 0; i < numberOfTiles; i++)
        {
            // First and last quads use one texture and the middle quads another.
            int tileTextureIndex = i == 0 || i == numberOfTiles -1 ? 464 : 465;
            Vector2[] textureCoords = TileTextureHelper.GetTileTextureCooridnates(tileTextureIndex);

            float zOffset = -10f;
            // z stays at -10 from the conversion; the +0.5 places quads on grid corners as in the
            // outline builder.
            Vector3 isometricPosition = IsometricUtils.WorldToIsometric(new Vector3(globalPosition.m_x + i * changingX + 0.5f, globalPosition.m_y + i * changingY + 0.5f, zOffset));
            
            rendererObject.m_meshData.m_vertices[numberOfFloorTile * 4] = (-Vector3.right + Vector3.up * 0.5f) * scale + isometricPosition;
            rendererObject.m_meshData.m_vertices[numberOfFloorTile * 4 + 1] = (Vector3.right + Vector3.up * 0.5f) * scale + isometricPosition;
            rendererObject.m_meshData.m_vertices[numberOfFloorTile * 4 + 2] = (-Vector3.right - Vector3.up * 0.5f) * scale + isometricPosition;
            rendererObject.m_meshData.m_vertices[numberOfFloorTile * 4 + 3] = (Vector3.right - Vector3.up * 0.5f) * scale + isometricPosition;

            rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4] = textureCoords[0];
            rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4 + 1] = textureCoords[1];
            rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4 + 2] = textureCoords[2];
            rendererObject.m_meshData.m_texCoords[numberOfFloorTile * 4 + 3] = textureCoords[3];

            rendererObject.m_meshData.m_indices[numberOfFloorTile * 6] = numberOfFloorTile * 4;
            rendererObject.m_meshData.m_indices[numberOfFloorTile * 6 + 1] = numberOfFloorTile * 4 + 1;
            rendererObject.m_meshData.m_indices[numberOfFloorTile * 6 + 2] = numberOfFloorTile * 4 + 2;
            rendererObject.m_meshData.m_indices[numberOfFloorTile * 6 + 3] = numberOfFloorTile * 4 + 2;
            rendererObject.m_meshData.m_indices[numberOfFloorTile * 6 + 4] = numberOfFloorTile * 4 + 1;
            rendererObject.m_meshData.m_indices[numberOfFloorTile * 6 + 5] = numberOfFloorTile * 4 + 3;

            Color[] vertexColors = rendererObject.m_meshData.m_vertexColors;
            Color c = warningColor;
            Vector2i tilePosition = basePosition + moveTileDirection * i;

            // Only the object named LineSelection gets new colours; other objects keep their
            // earlier vertex colours.
            if (rendererObject.m_gameObject.name == "LineSelection")
            {
                if (!floor.IsRoof())
                {
                    // A single-tile line is valid when any tile of the 2 by 2 block around it is
                    // indoors; longer lines test the tiles on both sides of each step.
                    if (rotatedStart == rotatedEnd)
                    {
                        if (IsRotatedTileIndoors(floor, tilePosition) || IsRotatedTileIndoors(floor, tilePosition + moveTileDirection2) || IsRotatedTileIndoors(floor, tilePosition + moveTileDirection) || IsRotatedTileIndoors(floor, tilePosition + moveTileDirection2 + moveTileDirection))
                        {
                            c = notFadedColor;
                        }
                    } else if (i > 0 && (IsRotatedTileIndoors(floor, tilePosition) || IsRotatedTileIndoors(floor, tilePosition + moveTileDirection2)) || i < numberOfTiles && (IsRotatedTileIndoors(floor, tilePosition + moveTileDirection) || IsRotatedTileIndoors(floor, tilePosition + moveTileDirection + moveTileDirection2)))
                    {
                        c = notFadedColor;
                    }
                }
              
                vertexColors[numberOfFloorTile * 4] = c;
                vertexColors[numberOfFloorTile * 4 + 1] = c;
                vertexColors[numberOfFloorTile * 4 + 2] = c;
                vertexColors[numberOfFloorTile * 4 + 3] = c;
            }
            
            numberOfFloorTile++;
        }
        
        // set the rest of the geometry
        for (int i = numberOfFloorTile; i < rendererObject.m_meshData.m_capacity; i++)
        {
            // Zeroes indices for every slot after the line, up to the object's capacity.
            for (int index = 0; index < 6; index++)
            {
                rendererObject.m_meshData.m_indices[i * 6 + index] = 0;
            }
        }
        
        rendererObject.UpdateMesh();
    }

    /// <summary>
    /// Mirrors the notification manager's array into pooled text objects in the notifications
    /// folder, positioned at each notification's world position relative to the folder's floor
    /// offset.
    /// </summary>
    private void RenderNotifications()
    {
        this.m_sceneNotificationsFolder.transform.localPosition = IsometricUtils.GetFloorOffset(m_floorRenderData.m_floorIndex);
        
        for (int i = 0; i < NotificationManager.GetInstance().m_ingameNotifications.Length; i++)
        {
            IngameNotification notification = NotificationManager.GetInstance().m_ingameNotifications[i];
            
            // A slot is hidden when its notification is idle, belongs to another floor, or this
            // renderer is not drawing the current floor.
            if (notification.m_idle || notification.m_floorIndex != Hospital.Instance.m_currentFloorIndex || m_floorRenderData.m_floorIndex!= Hospital.Instance.m_currentFloorIndex)
            {
                if (m_notificationGameObjects[i] != null)
                {
                    m_notificationGameObjects[i].SetActive(false);
                }

                // continue to next loop
                continue;
            }
            
            // Text objects are created on first use with centred bold text and parented to the
            // scene root.
            if (this.m_notificationGameObjects[i] == null)
            {
                this.m_notificationGameObjects[i] = new GameObject("Notification" + i);
                this.m_notificationGameObjects[i].transform.SetParent(this.m_sceneGameObject.transform);
                this.m_notificationGameObjects[i].AddComponent<TextMesh>().anchor = TextAnchor.MiddleCenter;
                this.m_notificationGameObjects[i].GetComponent<TextMesh>().alignment = TextAlignment.Center;
                this.m_notificationGameObjects[i].GetComponent<TextMesh>().characterSize = 0.2f;
                this.m_notificationGameObjects[i].GetComponent<TextMesh>().fontSize = 20;
                this.m_notificationGameObjects[i].GetComponent<TextMesh>().fontStyle = FontStyle.Bold;
            }

            this.m_notificationGameObjects[i].SetActive(true);
            this.m_notificationGameObjects[i].GetComponent<TextMesh>().color = notification.m_color;
            this.m_notificationGameObjects[i].GetComponent<TextMesh>().text = notification.m_text;
            // The parent is set on every frame so the object ends up under the notifications
            // folder before its local position is applied.
            this.m_notificationGameObjects[i].transform.SetParent(this.m_sceneNotificationsFolder.transform);
            this.m_notificationGameObjects[i].transform.localPosition = notification.m_worldPosition;
        }
    }
}
