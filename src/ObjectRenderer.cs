/*
 * Builds and updates the Unity meshes that draw one floor's placed, moving, ghost and preview
 * objects in the isometric view, together with their highlight markers and lens flares. Init sizes
 * the per-tile storage from the floor and creates the batched diagonal chunk meshes and the
 * per-texture materials, so it must run before any render or Destroy call.
 * RenderCenterObjectChunks and RenderObjects rebuild only dirty tiles unless forced, and
 * RenderSingleObject sends each object to an animated, layered, character-attached or simple quad
 * path. Those paths end in CreateSingleObject, which makes a standalone quad, or
 * AppendSingleObject, which writes a quad into a chunk. Moving objects, ghosts and flares live in
 * dictionaries keyed by TileObject and are pruned by the ClearAbandoned methods, while
 * SetObjectToHighlight feeds the two highlight renderers through shared dirty flags.
 */
using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// The constructor only creates the parent folder. Every collection is allocated in Init, so
/// calling Destroy, Render*, or the highlight methods before Init dereferences null fields.
/// </summary>
public class ObjectRenderer
{
    #region Private variables

    /// <summary>
    /// Keyed by the asset DatabaseID string. CreateSingleObject looks up the material by the
    /// object's TextureRef ID, so an object whose texture is neither a TEXTURE_OBJECTS asset nor
    /// the animated sheet has no entry here.
    /// </summary>
    private Dictionary<string, Material> m_objectMaterials;
    /// <summary>
    /// These depth offsets are passed as the third coordinate to IsometricUtils.WorldToIsometric,
    /// so they only order sprites against each other. RenderObjects picks NORTH or SOUTH per wall
    /// side from the camera rotation, and CEILING for objects flagged AttachedToCeiling.
    /// </summary>
    private const float NORTH_OBJECT_OFFSET = -0.015f;
    private const float CENTER_OBJECT_OFFSET = -0.25f;
    private const float SOUTH_OBJECT_OFFSET = -0.49f;
    private const float CEILING_OBJECT_OFFSET = -0.26f;
    /// <summary>
    /// Added for objects attached to other objects and for composite edge previews, so they sit
    /// slightly nearer than their parent.
    /// </summary>
    private const float FRONT_OFFSET = -0.1f;
    /// <summary>
    /// Depths for the two halves of character-attached sprites built in
    /// RenderObjectAttachedToCharacter.
    /// </summary>
    private const float ATTACHED_BACK_OBJECT_OFFSET = -0.09f;
    private const float ATTACHED_FRONT_OBJECT_OFFSET = -0.49f;
    /// <summary>
    /// Written into each material's "_Opacity" float whenever the transparent-objects view setting
    /// is on; 1.0 is used otherwise.
    /// </summary>
    private const float LOGISTICS_OBJECTS_OPACITY = 0.15f;
    /// <summary>
    /// Lens flare IDs at or above this value use the speech-bubble 16x16 atlas and blink. IDs below
    /// it use the rotor 2x4 atlas and follow the lightmap.
    /// </summary>
    private const int AMBULANCE_FLARE = 240;
    /// <summary>
    /// Base depth for preview quads. CreateSingleObject compresses their isometric z to a
    /// thousandth around this value, so previews stay in a thin depth band.
    /// </summary>
    public static float PREVIEW_FIXED_Z = -0.5f;

    /// <summary>
    /// Indexed [x, y, side], where side is a TileObject.ObjectSide cast to int. The third dimension
    /// is fixed at 11, and each slot holds at most one standalone GameObject, which is destroyed
    /// before it is replaced.
    /// </summary>
    private GameObject[,,] m_objectObjects;
    /// <summary>
    /// Keyed by (x, y, side). For animated models the z component is the orientation when the
    /// object is placed to an edge, 0 when it is centered, and ATTACHMENT for attached objects.
    /// </summary>
    private Dictionary<Vector3i, RendererObject> m_animatedRendererObjects;
    /// <summary>
    /// Scratch list reused by ClearAbandonedAnimatedObjects so keys can be removed after iterating,
    /// not during iteration.
    /// </summary>
    private List<Vector3i> m_animatedObjectPositionsToDelete;

    /// <summary>
    /// One batched mesh per screen diagonal i + j. Index 0 is never created, and every loop over
    /// the chunks starts at 1.
    /// </summary>
    private RendererObject[] m_centerObjectChunks;
    /// <summary>
    /// Recomputed on each UpdateObjectChunks call. Only chunks flagged here are rebuilt by
    /// RenderCenterObjectChunks.
    /// </summary>
    private bool[] m_centerObjectChunksDirty;

    /// <summary>
    /// Per-side counters. They are reset at the start of RenderObjects and logged only on forced
    /// renders when the debug setting is on.
    /// </summary>
    private int[] m_debugObjectCount;
    private List<GameObject> m_previewObjects;

    private readonly GameObject m_sceneObjectsFolder;

    /// <summary>
    /// One highlight quad per center object that could accept the object being highlighted.
    /// </summary>
    private Dictionary<TileObject, RendererObject> m_attachmentHighlights;
    /// <summary>
    /// One bobbing marker per tile whose access-connection value is 3. Entries are null until they
    /// are first needed.
    /// </summary>
    private RendererObject[,] m_connectedHighlights;

    /// <summary>
    /// Drives the sine bob of connected highlights and the rotor frame index. Nothing in this class
    /// advances it, so the caller sets it.
    /// </summary>
    public double m_time;
    /// <summary>
    /// The front and back halves of character-attached objects that are moving. Both halves are
    /// stored together, so a key present in one dictionary is present in the other.
    /// </summary>
    private Dictionary<TileObject, GameObject> m_movingObjectsFront;
    private Dictionary<TileObject, GameObject> m_movingObjectsBack;
    /// <summary>
    /// Ghost copies of wheelchairs and stretchers from other floors. Each ghost replaces any
    /// earlier ghost for the same TileObject.
    /// </summary>
    private Dictionary<TileObject, GameObject> m_ghostMovingObjects;
    private Dictionary<TileObject, RendererObject> m_lensFlares;

    /// <summary>
    /// The object type the player is about to place. Attachment and connection highlights are
    /// computed against it.
    /// </summary>
    private GameDBObject m_objectToHighlight;
    private bool m_objectToHighlightDirty;
    private bool m_objectToHighlightConnectionsDirty;

    /// <summary>
    /// Phase for the blinking of flares at or above AMBULANCE_FLARE. It is read here but not
    /// advanced by this class.
    /// </summary>
    public float m_flareTime;
    /// <summary>
    /// Static and wrapped to the range 0–2 by UpdateColorCycler. GetColorForObject shows the plain
    /// user color while it is below 1, so building-view colors alternate about once a second.
    /// </summary>
    private static float m_colorCycler;

    #endregion Private variables

    #region DEBUG stuff

    /// <summary>
    /// Debug line renderers that link an object to its user or owner. They are created on demand,
    /// hidden rather than removed, and cleared only in Destroy.
    /// </summary>
    public readonly Dictionary<TileObject, GameObject> m_DEBUG_connectionHighlights = new Dictionary<TileObject, GameObject>();

    #endregion

    #region Public functions

    /// <summary>
    /// Every GameObject created later is parented under this "Objects" folder, so Hide and the
    /// SetActive call in RenderObjects toggle all of them at once.
    /// </summary>
    public ObjectRenderer(GameObject sceneObject)
    {
        m_sceneObjectsFolder = new GameObject("Objects");
        m_sceneObjectsFolder.transform.SetParent(sceneObject.transform);
    }

    /// <summary>
    /// Must be called once per floor before rendering. The array sizes come from floor.Size, and
    /// later loops assume the floor size has not changed since then.
    /// </summary>
    public void Init(Floor floor, LightMap2DUnity lightMap)
    {
        m_previewObjects = new List<GameObject>();
        m_objectMaterials = new Dictionary<string, Material>();
        SetupMaterials(lightMap);

        m_objectObjects = new GameObject[floor.Size.m_x, floor.Size.m_y, 11];
        // Diagonals i + j run from 0 to x + y − 2, so x + y entries are enough. For a 4×3 floor
        // the arrays hold 7 entries, and chunks 1 through 6 get meshes.
        m_centerObjectChunks = new RendererObject[floor.Size.m_x + floor.Size.m_y];
        m_centerObjectChunksDirty = new bool[floor.Size.m_x + floor.Size.m_y];

        m_animatedRendererObjects = new Dictionary<Vector3i, RendererObject>();
        m_animatedObjectPositionsToDelete = new List<Vector3i>();
        m_attachmentHighlights = new Dictionary<TileObject, RendererObject>();
        m_connectedHighlights = new RendererObject[floor.m_size.m_x, floor.m_size.m_y];

        // Starts at 1 to match Destroy and RenderCenterObjectChunks, which also skip chunk 0.
        for (int i = 1; i < floor.Size.m_x + floor.Size.m_y; ++i)
        {
            m_centerObjectChunks[i] = new RendererObject("CenterObjectChunk" + i, "Materials/objects", "ASSET_TEX_OBJECTS_SMALL", 8, false, true, m_sceneObjectsFolder);
            // Replaces the RendererObject's default material with the shared small-objects
            // material, so the chunks use the same lightmap texture as standalone objects.
            m_centerObjectChunks[i].m_gameObject.GetComponent<Renderer>().material = m_objectMaterials["ASSET_TEX_OBJECTS_SMALL"];
        }

        m_debugObjectCount = new int[11];

        m_movingObjectsFront = new Dictionary<TileObject, GameObject>();
        m_movingObjectsBack = new Dictionary<TileObject, GameObject>();
        m_ghostMovingObjects = new Dictionary<TileObject, GameObject>();
        m_lensFlares = new Dictionary<TileObject, RendererObject>();
    }

    /// <summary>
    /// Creates one material per TEXTURE_OBJECTS asset and one for the animated sheet. Each gets the
    /// current lightmap texture, and a repeated call overwrites entries with fresh instances.
    /// </summary>
    public void SetupMaterials(LightMap2DUnity lightMap)
    {
        foreach (GameDBAsset asset in Database.Instance.GetEntries<GameDBAsset>())
        {
            if (asset.Type == AssetType.TEXTURE_OBJECTS)
            {
                // Copies the loaded material so that setting a per-asset main texture does not
                // change the shared resource.
                Material mat = new Material(Resources.Load("Materials/objects", typeof(Material)) as Material);
                mat.SetTexture("_LightMapTex", lightMap.m_texture);
                mat.mainTexture = StreamingAssetManager.GetInstance().GetTextureAsset(asset.DatabaseID.ToString());
                m_objectMaterials[asset.DatabaseID.ToString()] = mat;
            }
        }

        Material objectsAnimatedMat = new Material(Resources.Load("Materials/objects", typeof(Material)) as Material);
        objectsAnimatedMat.SetTexture("_LightMapTex", lightMap.m_texture);
        objectsAnimatedMat.mainTexture = StreamingAssetManager.GetInstance().GetTextureAsset("ASSET_TEX_OBJECTS_ANIMATED");
        m_objectMaterials["ASSET_TEX_OBJECTS_ANIMATED"] = objectsAnimatedMat;
    }

    /// <summary>
    /// Releases every GameObject, renderer object and highlight this instance created for the
    /// floor. It uses the same 11-side and x + y chunk bounds as Init.
    /// </summary>
    public void Destroy(Floor floor)
    {
        for (int j = 0; j < floor.Size.m_x; j++)
        {
            for (int i = 0; i < floor.Size.m_y; i++)
            {
                for (int k = 0; k < 11; k++)
                {
                    if (m_objectObjects[j, i, k] != null)
                    {
                        GameObjectManager.DestroyGameObject(m_objectObjects[j, i, k]);
                    }
                }
            }
        }

        foreach (var obj in m_movingObjectsFront.Values)
        {
            UnityEngine.Object.DestroyImmediate(obj);
        }

        foreach (var obj in m_movingObjectsBack.Values)
        {
            UnityEngine.Object.DestroyImmediate(obj);
        }

        foreach (var obj in m_ghostMovingObjects.Values)
        {
            UnityEngine.Object.DestroyImmediate(obj);
        }

        foreach (var flare in m_lensFlares.Values)
        {
            flare.Destroy();
        }
        // Flare entries are cleared here so a later Init starts without stale keys.
        m_lensFlares.Clear();

        foreach (GameObject obj in m_previewObjects)
        {
            GameObjectManager.DestroyGameObject(obj);
        }

        // Chunk 0 is skipped because Init never created it.
        for (int i = 1; i < floor.Size.m_x + floor.Size.m_y; ++i)
        {
            m_centerObjectChunks[i].Destroy();
        }

        m_previewObjects.Clear();

        foreach (var connection in m_DEBUG_connectionHighlights.Values)
        {
            UnityEngine.Object.DestroyImmediate(connection);
        }
        m_DEBUG_connectionHighlights.Clear();

        // Highlights are torn down last. DestroyConnectedHighlights also nulls its grid entries so
        // they can be recreated.
        DestroyAttachmentHighlights();
        DestroyConnectedHighlights(floor);
    }

    /// <summary>
    /// Can also be called from outside to drop every attachment highlight, for example when the
    /// highlighted type changes.
    /// </summary>
    public void DestroyAttachmentHighlights()
    {
        foreach (RendererObject highlight in m_attachmentHighlights.Values)
        {
            highlight.Destroy();
        }

        m_attachmentHighlights.Clear();
    }

    /// <summary>
    /// Destroys each connected marker and sets its slot to null, so RenderConnectedHighlights
    /// rebuilds it from scratch.
    /// </summary>
    private void DestroyConnectedHighlights(Floor floor)
    {
        for (int i = 0; i < floor.Size.m_x; i++)
        {
            for (int j = 0; j < floor.Size.m_y; j++)
            {
                if (m_connectedHighlights[i, j] != null)
                {
                    GameObjectManager.DestroyGameObject(m_connectedHighlights[i, j].m_gameObject);
                    m_connectedHighlights[i, j] = null;
                }
            }
        }
    }

    /// <summary>
    /// Called with the frame's deltaTime. When the sum exceeds 2 it resets to 0 instead of
    /// subtracting, so for example 1.99 + 0.02 becomes 0, not 0.01.
    /// </summary>
    public static void UpdateColorCycler()
    {
        m_colorCycler += Time.deltaTime;
        if (m_colorCycler > 2.0f)
        {
            m_colorCycler = 0.0f;
        }
    }

    /// <summary>
    /// Both flags are set only when the object actually changes. The |= keeps a pending flag that
    /// has not been consumed yet.
    /// </summary>
    public void SetObjectToHighlight(GameDBObject gameDBObject)
    {
        m_objectToHighlightDirty |= m_objectToHighlight != gameDBObject;
        m_objectToHighlightConnectionsDirty |= m_objectToHighlight != gameDBObject;
        m_objectToHighlight = gameDBObject;
    }

    /// <summary>
    /// Forces both highlight renderers to recompute on their next call, even if the highlighted
    /// type is unchanged.
    /// </summary>
    public void DirtyObjectToHighlight()
    {
        m_objectToHighlightDirty = true;
        m_objectToHighlightConnectionsDirty = true;
    }

    public void Hide()
    {
        m_sceneObjectsFolder.SetActive(false);
    }

    /// <summary>
    /// Removes renderers for moving objects that left the floor, or that stand indoors while the
    /// floor is drawn in a non-NORMAL mode. Their front, back, ghost and flare objects are all
    /// destroyed.
    /// </summary>
    public void ClearAbandonedMovingObjectsAndLensflares(Floor floor, FloorRenderMode renderMode)
    {
        var abandonedObjects = new List<TileObject>();
        foreach (var movingObject in m_movingObjectsBack.Keys)
        {
            // A moving object's tile is its move position rounded by adding 0.5 and truncating.
            // For example, (3.6, 2.4) gives tile (4, 2).
            var position = movingObject.m_state.m_moving
                ? new Vector2i((int)(movingObject.m_state.m_movePosition.m_x + 0.5f),
                    (int)(movingObject.m_state.m_movePosition.m_y + 0.5f))
                : movingObject.m_state.m_position;

            if (renderMode != FloorRenderMode.NORMAL && !floor.IsOutdoors(position))
            {
                abandonedObjects.Add(movingObject);
            }
            else if (!floor.m_movingObjects.Contains(movingObject))
            {
                abandonedObjects.Add(movingObject);
            }
        }

        // Removal happens in a second pass because changing the dictionaries while enumerating
        // their keys would throw.
        foreach (var abandonedObject in abandonedObjects)
        {
            // Indexing the front dictionary directly relies on RenderObjectAttachedToCharacter
            // adding front and back halves together.
            GameObjectManager.DestroyGameObject(m_movingObjectsFront[abandonedObject]);
            GameObjectManager.DestroyGameObject(m_movingObjectsBack[abandonedObject]);
            if (m_ghostMovingObjects.ContainsKey(abandonedObject))
            {
                GameObjectManager.DestroyGameObject(m_ghostMovingObjects[abandonedObject]);
            }
            m_movingObjectsFront.Remove(abandonedObject);
            m_movingObjectsBack.Remove(abandonedObject);
            m_ghostMovingObjects.Remove(abandonedObject);

            if (m_lensFlares.ContainsKey(abandonedObject))
            {
                GameObjectManager.DestroyGameObject(m_lensFlares[abandonedObject].m_gameObject);
                m_lensFlares.Remove(abandonedObject);
            }
        }
    }

    /// <summary>
    /// Updates which chunks of objects need to be rerendered.
    /// This is done by checking if a chunk has dirty objects.
    /// </summary>
    public void UpdateObjectChunks(Floor floor, bool forced)
    {
        if (forced)
        {
            for (int i = 0; i < floor.Size.m_x + floor.Size.m_y; ++i)
            {
                m_centerObjectChunksDirty[i] = true;
            }
        }
        else
        {
            for (int i = 0; i < floor.Size.m_x + floor.Size.m_y; ++i)
            {
                m_centerObjectChunksDirty[i] = false;
            }

            // Row and column 0 are not scanned, so a dirty tile there marks nothing unless the
            // call is forced.
            for (int i = 1; i < floor.Size.m_x; ++i)
            {
                for (int j = 1; j < floor.Size.m_y; ++j)
                {
                    // (i, j) are screen-space coordinates. GetRotatedPosition maps them to floor
                    // coordinates, so diagonals follow the current camera rotation.
                    Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(i, j);
                    if (floor.m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].IsDirty() && CanBeChunked(i, j, floor))
                    {
                        m_centerObjectChunksDirty[i + j] = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Renders all objects that can be broken into chunks.
    /// </summary>
    public void RenderCenterObjectChunks(bool forced, float zoomScale, Floor floor, LightMap2DUnity lightMap, FloorRenderData floorRenderData)
    {
        UpdateObjectChunks(floor, forced);

        for (int chunkId = 1; chunkId < floor.Size.m_x + floor.Size.m_y; ++chunkId)
        {
            if (m_centerObjectChunksDirty[chunkId])
            {
                // The capacity is grown before the old indices are zeroed. Quads past quadCounter
                // then stay degenerate, with all indices 0, instead of showing leftovers from the
                // previous build.
                ReserveChunk(chunkId, floor);
                ClearChunk(chunkId);
                int quadCounter = 0;
                // On every step i + j = chunkCount − 1. If GetChunkCount returned 4 for chunkId 3,
                // the tiles visited would be (3,0), (2,1), (1,2) and (0,3).
                for (int chunk = 0, chunkCount = IsometricChunkHelper.GetChunkCount(chunkId, floor); chunk < chunkCount; ++chunk)
                {
                    int i = chunkId - chunk;
                    int j = (chunkCount - i) - 1;

                    // Only upper bounds are checked. Tiles beyond the floor on this diagonal are
                    // skipped.
                    if (i < floor.Size.m_x && j < floor.Size.m_y && CanBeChunked(i, j, floor))
                    {
                        Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(i, j);
                        TileObjects tileObject = floor.m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y];

                        TileObject centerObject = tileObject.m_centerObject;
                        if (centerObject != null && CanBeChunked(centerObject))
                        {
                            // Objects flagged hidden in build are drawn only in developer builds,
                            // the same rule RenderObjects applies to standalone center objects.
                            if (!centerObject.m_hiddenInBuild || DebugControllerEngine.DEVELOPER_BUILD)
                            {
                                quadCounter += AppendSingleObject(m_centerObjectChunks[chunkId], quadCounter, centerObject, zoomScale, floor, lightMap, floorRenderData.m_floorRenderMode);
                            }
                        }

                        TileObject attachmentObject = tileObject.m_attachmentObject;
                        // Only 16x64-layout attachments are batched. RenderObjects sends the other
                        // layouts through the standalone path.
                        if (attachmentObject != null && attachmentObject.m_state.m_gameDBObject.Entry.TextureAtlasLayout == TextureAtlasLayout.LAYOUT_16_X_64 && CanBeChunked(attachmentObject))
                        {
                            quadCounter += AppendSingleObject(m_centerObjectChunks[chunkId], quadCounter, attachmentObject, zoomScale, floor,
                                lightMap, floorRenderData.m_floorRenderMode);
                        }
                    }
                }

                // With the debug setting off, the chunk is hidden even though its mesh data was
                // rebuilt.
                if (!SettingsManager.Instance.m_debugSettings.m_renderWallsAsChunks.m_value)
                {
                    m_centerObjectChunks[chunkId].m_gameObject.SetActive(false);
                }
                else
                {
                    m_centerObjectChunks[chunkId].m_gameObject.SetActive(quadCounter > 0);
                    m_centerObjectChunks[chunkId].UpdateMesh();
                    // The vertices are written with z = 0, so the whole chunk's depth comes from
                    // this transform. That depth is half the isometric z of (chunkId, chunkId),
                    // minus 0.5, plus 0.25 to undo CENTER_OBJECT_OFFSET, minus 0.001.
                    Vector3 chunkWorldPosition = IsometricUtils.WorldToIsometric(new Vector3(chunkId, chunkId, 0.0f));
                    m_centerObjectChunks[chunkId].m_gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, (chunkWorldPosition.z * 0.5f) - 0.5f - CENTER_OBJECT_OFFSET - 0.001f);
                    m_centerObjectChunks[chunkId].m_gameObject.GetComponent<Renderer>().material.SetTexture("_MainTex", StreamingAssetManager.GetInstance().GetTextureAsset("ASSET_TEX_OBJECTS_SMALL"));
                    m_centerObjectChunks[chunkId].m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity",
                        SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value ? LOGISTICS_OBJECTS_OPACITY : 1.0f);
                }
            }
        }
    }

    /// <summary>
    /// Counts at most two objects per tile on the diagonal, a center and an attachment, without
    /// checking whether each can be chunked, so the estimate is an upper bound. Seven objects
    /// require 28 vertices. Capacity only ever grows.
    /// </summary>
    private void ReserveChunk(int row, Floor floor)
    {
        int chunkCount = IsometricChunkHelper.GetChunkCount(row, floor);
        int objectCount = 0;
        for (int chunk = 0; chunk < chunkCount; ++chunk)
        {
            int i = row - chunk;
            int j = (chunkCount - i) - 1;

            if (i < floor.Size.m_x && j < floor.Size.m_y && CanBeChunked(i, j, floor))
            {
                Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(i, j);
                if (floor.m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_centerObject != null)
                {
                    ++objectCount;
                }

                if (floor.m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_attachmentObject != null)
                {
                    ++objectCount;
                }
            }
        }

        int capacity = m_centerObjectChunks[row].m_meshData.m_capacity;
        int requiredCapacity = objectCount * 4;
        if (capacity < requiredCapacity)
        {
            m_centerObjectChunks[row].Reserve(requiredCapacity);
        }
    }

    /// <summary>
    /// Sets six indices per reserved quad to 0, which collapses every triangle until
    /// AppendSingleObject writes real indices.
    /// </summary>
    private void ClearChunk(int row)
    {
        for (int quad = 0; quad < m_centerObjectChunks[row].m_meshData.m_capacity; ++quad)
        {
            for (int k = 0; k < 6; ++k)
            {
                m_centerObjectChunks[row].m_meshData.m_indices[quad * 6 + k] = 0;
            }
        }
    }

    /// <summary>
    /// For each dirty tile (or every tile when forced), destroys and recreates the standalone
    /// sprites per side. It then refreshes lights, moving objects, ghosts from other floors and
    /// material opacity.
    /// </summary>
    public void RenderObjects(bool force, float zoomScale, Floor floor, LightMap2DUnity lightMap, FloorRenderData floorRenderData)
    {
        // Moves the whole folder to this floor's vertical offset, so the per-object positions can
        // stay floor-relative.
        m_sceneObjectsFolder.transform.localPosition = IsometricUtils.GetFloorOffset(floorRenderData.m_floorIndex);

        // The folder is hidden when objects are hidden, or when transparent objects are both
        // enabled and set to be hidden.
        m_sceneObjectsFolder.SetActive(!SettingsManager.Instance.m_viewSettings.m_hideObjects.m_value
            && (!SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value
                || !SettingsManager.Instance.m_viewSettings.m_transparentObjectsHidden.m_value));

        // Runs first so animated renderers whose object has gone are destroyed before this frame
        // reuses any keys.
        ClearAbandonedAnimatedObjects(floor);
        // In BELOW mode RenderSingleObject skips indoor tiles. Animated models there are only
        // repositioned.
        bool renderOnlyOutdoors = floorRenderData.m_floorRenderMode == FloorRenderMode.BELOW;

        for (int debugCounter = 0; debugCounter < 11; ++debugCounter)
        {
            m_debugObjectCount[debugCounter] = 0;
        }

        for (int j = 0; j < floor.Size.m_x; j++)
        {
            for (int i = 0; i < floor.Size.m_y; i++)
            {
                // Slot rebuilding uses the unrotated [j, i] tile, while the lighting block below
                // reads the camera-rotated tile.
                Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(j, i);

                if (floor.m_tileObjects[j, i].IsDirty() || force)
                {
                    // Destroy center object if it exists
                    if (m_objectObjects[j, i, (int) TileObject.ObjectSide.CENTER] != null)
                    {
                        GameObjectManager.DestroyGameObject(m_objectObjects[j, i, (int) TileObject.ObjectSide.CENTER]);
                        m_objectObjects[j, i, (int) TileObject.ObjectSide.CENTER] = null;
                    }

                    // Destroy back object if it exists
                    if (m_objectObjects[j, i, (int)TileObject.ObjectSide.BACK_OBJECT_SIDE] != null)
                    {
                        GameObjectManager.DestroyGameObject(m_objectObjects[j, i, (int)TileObject.ObjectSide.BACK_OBJECT_SIDE]);
                        m_objectObjects[j, i, (int)TileObject.ObjectSide.BACK_OBJECT_SIDE] = null;
                    }

                    // Create object tied to center if it exists
                    if (floor.m_tileObjects[j, i].m_centerObject != null)
                    {
                        if (!floor.m_tileObjects[j, i].m_centerObject.m_hiddenInBuild || DebugControllerEngine.DEVELOPER_BUILD)
                        {
                            RenderSingleObject(floor.m_tileObjects[j, i].m_centerObject, CENTER_OBJECT_OFFSET, zoomScale, floor, lightMap,
                                renderOnlyOutdoors);
                            ++m_debugObjectCount[(int) TileObject.ObjectSide.CENTER];
                        }
                    }

                    // Destroy object attached to another if it exists
                    if (m_objectObjects[j, i, (int) TileObject.ObjectSide.ATTACHMENT] != null)
                    {
                        GameObjectManager.DestroyGameObject(m_objectObjects[j, i, (int) TileObject.ObjectSide.ATTACHMENT]);
                        m_objectObjects[j, i, (int) TileObject.ObjectSide.ATTACHMENT] = null;
                    }

                    // Create object attached to another if it exists
                    if (floor.m_tileObjects[j, i].m_attachmentObject != null && floor.m_tileObjects[j, i].m_attachmentObject.m_state.m_gameDBObject.Entry.TextureAtlasLayout != TextureAtlasLayout.LAYOUT_16_X_64)
                    {
                        // Attachments facing NW or SW are pushed 0.002 back and the others 0.002
                        // forward, so an attachment sorts just off its parent's CENTER depth.
                        float zoffset = floor.m_tileObjects[j, i].m_attachmentObject.Orientation == Direction.NW || floor.m_tileObjects[j, i].m_attachmentObject.Orientation == Direction.SW ? -0.002f : 0.002f;
                        RenderSingleObject(floor.m_tileObjects[j, i].m_attachmentObject, CENTER_OBJECT_OFFSET + zoffset,
                            zoomScale, floor, lightMap, renderOnlyOutdoors);
                        ++m_debugObjectCount[(int) TileObject.ObjectSide.ATTACHMENT];
                    }
                    else if (floor.m_tileObjects[j, i].m_attachmentObject != null)
                    {
                        // −0.25 − 0.002 equals CENTER_OBJECT_OFFSET minus 0.002 for every
                        // orientation. If the attachment can be chunked, RenderSimpleObject
                        // creates nothing and the chunk mesh draws it.
                        RenderSingleObject(floor.m_tileObjects[j, i].m_attachmentObject, -0.25f - 0.002f,
                            zoomScale, floor, lightMap, renderOnlyOutdoors);
                        ++m_debugObjectCount[(int)TileObject.ObjectSide.ATTACHMENT];
                    }

                    // Destroy object tied to north wall if it exists
                    if (m_objectObjects[j, i, (int) TileObject.ObjectSide.NORTH] != null)
                    {
                        GameObjectManager.DestroyGameObject(m_objectObjects[j, i, (int) TileObject.ObjectSide.NORTH]);
                        m_objectObjects[j, i, (int) TileObject.ObjectSide.NORTH] = null;
                    }

                    // Create object tied to north wall if it exists
                    if (floor.m_tileObjects[j, i].m_ObjectNW != null)
                    {
                        TileObject tileObject = floor.m_tileObjects[j, i].m_ObjectNW;
                        float zOffset;
                        if (floor.m_tileObjects[j, i].m_ObjectNW.m_state.m_gameDBObject.Entry.AttachedToCeiling)
                        {
                            zOffset = CEILING_OBJECT_OFFSET;
                        }
                        else
                        {
                            // A wall object on the NW side uses the near-back NORTH offset when
                            // the camera faces NW or NE, unless it is flagged AlwaysFront.
                            // Otherwise it uses SOUTH. The other sides pair with NW/SW (NE side),
                            // SW/SE (SE side) and NE/SE (SW side).
                            zOffset = (Hospital.Instance.m_state.m_rotation == Direction.NW || Hospital.Instance.m_state.m_rotation == Direction.NE)
                                && !floor.m_tileObjects[j, i].m_ObjectNW.m_state.m_gameDBObject.Entry.AlwaysFront ? NORTH_OBJECT_OFFSET : SOUTH_OBJECT_OFFSET;
                        }

                        RenderSingleObject(tileObject, zOffset, zoomScale, floor, lightMap, renderOnlyOutdoors);
                        ++m_debugObjectCount[(int) TileObject.ObjectSide.NORTH];
                    }

                    // Destroy object tied to north east wall if it exists
                    if (m_objectObjects[j, i, (int) TileObject.ObjectSide.NORTH_EAST] != null)
                    {
                        GameObjectManager.DestroyGameObject(m_objectObjects[j, i, (int) TileObject.ObjectSide.NORTH_EAST]);
                        m_objectObjects[j, i, (int) TileObject.ObjectSide.NORTH_EAST] = null;
                    }

                    // Create object tied to north east wall if it exists
                    if (floor.m_tileObjects[j, i].m_ObjectNE != null)
                    {
                        TileObject tileObject = floor.m_tileObjects[j, i].m_ObjectNE;
                        float zOffset;
                        if (floor.m_tileObjects[j, i].m_ObjectNE.m_state.m_gameDBObject.Entry.AttachedToCeiling)
                        {
                            zOffset = CEILING_OBJECT_OFFSET;
                        }
                        else
                        {
                            zOffset = (Hospital.Instance.m_state.m_rotation == Direction.NW || Hospital.Instance.m_state.m_rotation == Direction.SW)
                                && !floor.m_tileObjects[j, i].m_ObjectNE.m_state.m_gameDBObject.Entry.AlwaysFront ? NORTH_OBJECT_OFFSET : SOUTH_OBJECT_OFFSET;
                        }

                        RenderSingleObject(tileObject, zOffset, zoomScale, floor, lightMap, renderOnlyOutdoors);
                        ++m_debugObjectCount[(int) TileObject.ObjectSide.NORTH_EAST];
                    }

                    // Destroy object tied to south east wall if it exists
                    if (m_objectObjects[j, i, (int) TileObject.ObjectSide.EAST] != null)
                    {
                        GameObjectManager.DestroyGameObject(m_objectObjects[j, i, (int) TileObject.ObjectSide.EAST]);
                        m_objectObjects[j, i, (int) TileObject.ObjectSide.EAST] = null;
                    }

                    // Create object tied to south east wall if it exists
                    if (floor.m_tileObjects[j, i].m_ObjectSE != null)
                    {
                        TileObject tileObject = floor.m_tileObjects[j, i].m_ObjectSE;
                        float zOffset;
                        if (floor.m_tileObjects[j, i].m_ObjectSE.m_state.m_gameDBObject.Entry.AttachedToCeiling)
                        {
                            zOffset = CEILING_OBJECT_OFFSET;
                        }
                        else
                        {
                            zOffset = (Hospital.Instance.m_state.m_rotation == Direction.SW || Hospital.Instance.m_state.m_rotation == Direction.SE)
                                && !floor.m_tileObjects[j, i].m_ObjectSE.m_state.m_gameDBObject.Entry.AlwaysFront ? NORTH_OBJECT_OFFSET : SOUTH_OBJECT_OFFSET;
                        }

                        RenderSingleObject(tileObject, zOffset, zoomScale, floor, lightMap, renderOnlyOutdoors);
                        ++m_debugObjectCount[(int) TileObject.ObjectSide.EAST];
                    }

                    // Destroy object tied to south wall if it exists
                    if (m_objectObjects[j, i, (int) TileObject.ObjectSide.SOUTH] != null)
                    {
                        GameObjectManager.DestroyGameObject(m_objectObjects[j, i, (int) TileObject.ObjectSide.SOUTH]);
                        m_objectObjects[j, i, (int) TileObject.ObjectSide.SOUTH] = null;
                    }

                    // Create object tied to south wall if it exists
                    if (floor.m_tileObjects[j, i].m_ObjectSW != null)
                    {
                        TileObject tileObject = floor.m_tileObjects[j, i].m_ObjectSW;
                        float zOffset;
                        if (floor.m_tileObjects[j, i].m_ObjectSW.m_state.m_gameDBObject.Entry.AttachedToCeiling)
                        {
                            zOffset = CEILING_OBJECT_OFFSET;
                        }
                        else
                        {
                            zOffset = (Hospital.Instance.m_state.m_rotation == Direction.NE || Hospital.Instance.m_state.m_rotation == Direction.SE)
                                && !floor.m_tileObjects[j, i].m_ObjectSW.m_state.m_gameDBObject.Entry.AlwaysFront ? NORTH_OBJECT_OFFSET : SOUTH_OBJECT_OFFSET;
                        }

                        RenderSingleObject(tileObject, zOffset, zoomScale, floor, lightMap, renderOnlyOutdoors);
                        ++m_debugObjectCount[(int) TileObject.ObjectSide.SOUTH];
                    }

                    // Clearing the flag here is what stops the next non-forced call from
                    // rebuilding this tile again.
                    floor.m_tileObjects[j, i].SetDirty(false);
                }

                // If tile has light, update lighting
                if (floor.m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_hasLight)
                {
                    foreach (TileObject tileObject in floor.m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].GetAllObjects())
                    {
                        if (tileObject.HasLight())
                        {
                            GameDBObject go = tileObject.m_state.m_gameDBObject.Entry;
                            tileObject.UpdateLight(rotatedPosition, tileObject.Orientation, new int[]{go.LightLevelRed, go.LightLevelGreen, go.LightLevelBlue }, go.LightRange, go.LightIsDirectional);
                            lightMap.AddLight(tileObject.m_light);
                        }
                    }
                }
            }
        }

        foreach (TileObject movingObject in floor.m_movingObjects)
        {
            // An object with a flare for the current camera direction is re-rendered every call so
            // the flare position and animation stay current.
            bool shouldRelRenderTheObject = GetLensflareIDForCurrentCameraDirection(movingObject) > 0;
            if (movingObject.IsDirty() || shouldRelRenderTheObject)
            {
                RenderSingleObject(movingObject, CENTER_OBJECT_OFFSET, zoomScale, floor, lightMap, renderOnlyOutdoors);
                movingObject.SetDirty(false);
            }
        }

        // Render objects and ghost of items below
        if (ViewModeController.Instance.m_currentMode == ViewModes.BUILDING
            || ViewModeController.Instance.m_currentMode == ViewModes.BUILDING_FLOORS)
        {
            foreach (var anotherFloor in Hospital.Instance.m_floors)
            {
                foreach (TileObject movingObject in anotherFloor.m_movingObjects)
                {
                    // Ghosts are drawn for objects from any floor that started on this floor,
                    // limited to the three tags checked below.
                    if (movingObject.m_state.m_originalFloorIndex == floor.m_floorIndex)
                    {
                        // Always render wheelchair and stretcher because they are the only objects falling down through floors
                        if (movingObject.HasTag("wheelchair_patient") || movingObject.HasTag("stretcher") || movingObject.HasTag("stretcher_patient"))
                        {
                            RenderSingleObject(movingObject, CENTER_OBJECT_OFFSET, zoomScale, floor, lightMap, onlyOutdoors: false, ghost: true);
                        }
                    }
                }
            }
        }

        // Opacity is written to every shared material on each call, so changing the
        // transparent-objects setting takes effect without a forced rebuild.
        foreach (Material m in m_objectMaterials.Values)
        {
            m.SetFloat("_Opacity", SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value ? LOGISTICS_OBJECTS_OPACITY : 1.0f);
        }

        if (force && SettingsManager.Instance.m_debugSettings.m_printObjectCounts.m_value)
        {
            string dd = "Object counts: ";
            // The sides below ATTACHMENT are labelled by casting their index to Direction, so the
            // log shows direction names for those counts.
            for (int i = 0; i < (int)TileObject.ObjectSide.ATTACHMENT; ++i)
            {
                if (m_debugObjectCount[i] > 0)
                {
                    dd += (Direction) i + ":" + m_debugObjectCount[i] + ",  ";
                }
            }

            dd += "Attached:" + m_debugObjectCount[(int)TileObject.ObjectSide.ATTACHMENT] + ",  ";
            dd += "Back:" + m_debugObjectCount[(int)TileObject.ObjectSide.BACK_OBJECT_SIDE];
            Debug.LogWarning(dd);
        }
    }

    /// <summary>
    /// Drops each animated renderer whose (x, y) tile no longer has an object on side z. Keys are
    /// collected first and then removed.
    /// </summary>
    private void ClearAbandonedAnimatedObjects(Floor floor)
    {
        m_animatedObjectPositionsToDelete.Clear();
        foreach (var position in m_animatedRendererObjects.Keys)
        {
            if (floor.m_tileObjects[position.m_x, position.m_y]
                    .GetObjectForSide(position.m_z) == null)
            {
                m_animatedObjectPositionsToDelete.Add(position);
            }
        }
        foreach (var position in m_animatedObjectPositionsToDelete)
        {
            m_animatedRendererObjects[position].Destroy();
            m_animatedRendererObjects.Remove(position);
        }
    }

    /// <summary>
    /// Destroys every preview quad and rebuilds all of them on each call, so previews do not track
    /// their own state between calls.
    /// </summary>
    public void RenderPreviewObjects(Floor floor)
    {
        foreach (GameObject obj in m_previewObjects)
        {
            GameObjectManager.DestroyGameObject(obj);
        }

        m_previewObjects.Clear();

        // preview objects
        foreach (TileObjectPreview preview in floor.m_previewObjects)
        {
            int textureID = 0;
            int backTextureID = 0;
            float zOffset = 0.0f;
            // Edge objects on walls are pulled 0.05 back. Composite edge parts sit 0.1 forward
            // when facing NW or NE and use FRONT_OFFSET otherwise.
            if (preview.m_object.Entry.AttachedToWall && preview.m_object.Entry.PlacedToEdge)
            {
                zOffset -= 0.05f;
            }
            else if (preview.m_object.Entry.PartOfCompositeObject && preview.m_object.Entry.PlacedToEdge)
            {
                zOffset = preview.m_orientation == Direction.NW || preview.m_orientation == Direction.NE ? 0.1f : FRONT_OFFSET;
            }

            switch (preview.m_orientation)
            {
                case Direction.NW:
                    textureID = preview.m_object.Entry.TextureIDNW;
                    backTextureID =  preview.m_object.Entry.TextureIDBackNW;
                    break;
                case Direction.NE:
                    textureID = preview.m_object.Entry.TextureIDNE;
                    backTextureID = preview.m_object.Entry.TextureIDBackNE;
                    break;
                case Direction.SE:
                    textureID = preview.m_object.Entry.TextureIDSE;
                    backTextureID = preview.m_object.Entry.TextureIDBackSE;
                    break;
                case Direction.SW:
                    textureID = preview.m_object.Entry.TextureIDSW;
                    backTextureID = preview.m_object.Entry.TextureIDBackSW;
                    break;
            }

            // Only non-composite attachments with a non-positive offsetY are lifted. The lift is a
            // full tile in the editor's moving and prefab-placing states and half a tile
            // otherwise. For example, placing a plain attachment adds 0.5.
            float halfTileOffset = preview.m_offsetY <= 0.0f && !preview.m_fromCompositeObject && preview.m_object.Entry.AttachedToObject
                ? (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject
                    || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject
                    || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingPrefab
                    || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefab ? 1.0f : 0.5f)
                : 0.0f;

            float newZOffset = zOffset + (preview.m_object.Entry.AttachedToObject ? FRONT_OFFSET : 0.0f);
            // A texture ID of −1 means this orientation has no sprite on that layer, so no quad is
            // created for it.
            if (textureID != -1)
            {
                m_previewObjects.Add(CreateSingleObject(null, preview.m_object.Entry,
                    new Vector2f(preview.m_position.m_x, preview.m_position.m_y),
                    textureID, preview.m_object.Entry.HeightOffset + preview.m_offsetY + halfTileOffset,
                    CENTER_OBJECT_OFFSET + newZOffset, preview.m_parentOffset, 1.0f, false,
                    floor, null, preview.m_materialColor, ObjectCut.Full, preview.m_valid, !preview.m_fromPrefab));
            }
            if (backTextureID != -1)
            {
                m_previewObjects.Add(CreateSingleObject(null, preview.m_object.Entry,
                    new Vector2f(preview.m_position.m_x, preview.m_position.m_y),
                    backTextureID, preview.m_object.Entry.HeightOffset + preview.m_offsetY + halfTileOffset,
                    CENTER_OBJECT_OFFSET + newZOffset + LOGISTICS_OBJECTS_OPACITY, preview.m_parentOffset, 1.0f, false,
                    floor, null, preview.m_materialColor, ObjectCut.Full, preview.m_valid, !preview.m_fromPrefab));
            }
        }
       }

    #endregion Public functions

    #region Private functions

    /// <summary>
    /// Chooses the object's tile, orientation, side slot, texture IDs and offsets, then hands off
    /// to exactly one of the animated, character-attached, layered or simple render paths.
    /// </summary>
    private void RenderSingleObject(TileObject tileObject, float zOffset, float zoomScale, Floor floor, LightMap2DUnity lightMap, bool onlyOutdoors = false, bool ghost = false)
    {
        // Ghosts keep their stored tile position. Other moving objects use the rounded move
        // position, for example (5.5, 1.2) gives (6, 1).
        var tileObjectPosition = (tileObject.m_state.m_moving && !ghost) ? new Vector2i((int)(tileObject.m_state.m_movePosition.m_x + 0.5f), (int)(tileObject.m_state.m_movePosition.m_y + 0.5f)) : tileObject.m_state.m_position;
        // Indoor objects are skipped when only outdoor tiles are drawn. An existing animated
        // renderer is still moved, so it does not stay at an old position.
        if (onlyOutdoors && !floor.IsOutdoors(tileObjectPosition) && !ghost)
        {
            if (tileObject.m_state.m_gameDBObject.Entry.GameDBAnimatedModel8DirControllerRef != null)
            {
                var position = IsometricCameraUtils.GetRotatedPositionInverse(
                    tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y);
                Vector3 worldPosition =
                    IsometricUtils.WorldToIsometric(new Vector3(position.m_x, position.m_y, zOffset));
                Vector3i vector = new Vector3i(tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y, (int) tileObject.Orientation);

                RendererObject rendereredObject = null;
                if (tileObject.m_state.m_gameDBObject.Entry.GameDBAnimatedModel8DirControllerRef != null)
                {
                    if (m_animatedRendererObjects.ContainsKey(vector))
                    {
                        rendereredObject = m_animatedRendererObjects[vector];
                    }
                }
                else
                {
                    vector = new Vector3i(tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y, 0);
                    if (m_animatedRendererObjects.ContainsKey(vector))
                    {
                        rendereredObject = m_animatedRendererObjects[vector];
                    }
                }

                if (rendereredObject != null)
                {
                    rendereredObject.m_gameObject.transform.localPosition = worldPosition;
                }
            }
            return;
        }

        // The orientation is flipped when the texture set is authored backwards. An object counts
        // as highlighted when the hovered editor object is the object itself or its composite or
        // prefab parent.
        ObjectData objectData = new ObjectData
        {
            m_tileObject = tileObject,
            m_zOffset = zOffset,
            m_zoomScale = zoomScale,
            m_attachedOffset = Vector2f.ZERO_VECTOR,
            m_orientation = tileObject.m_state.m_gameDBObject.Entry.TexturesBackwards ? tileObject.Orientation.GetOppositeDirection() : tileObject.Orientation,
            m_highlighted = tileObject == MapEditorUIController.Instance.m_hoverOverObject
                                              || (tileObject.m_state.m_compositeParent != null && tileObject.m_state.m_compositeParent.GetEntity() == MapEditorUIController.Instance.m_hoverOverObject)
                                              || (tileObject.m_state.m_prefabParent != null && tileObject.m_state.m_prefabParent.GetEntity() == MapEditorUIController.Instance.m_hoverOverObject)
        };

        // 8-direction animated models use their own renderer and skip the quad paths, including
        // the moving-position logic below.
        if (tileObject.m_state.m_gameDBObject.Entry.GameDBAnimatedModel8DirControllerRef != null)
        {
            RenderAnimatedObject(tileObject, zOffset + tileObject.GetDirectionalZOffset(), objectData.m_zoomScale * objectData.GetScale(), floor, lightMap);
            return;
        }

        // Objects placed in the tile's middle use the CENTER slot. Edge objects use their
        // orientation value as the slot index.
        if (!tileObject.m_state.m_gameDBObject.Entry.PlacedToEdge)
        {
            objectData.m_tileSide = (int) TileObject.ObjectSide.CENTER;
        }
        else
        {
            objectData.m_tileSide = (int) tileObject.Orientation;
        }

        // Free objects take their move position while moving and a fractional position when
        // sliding, and otherwise their tile. Objects carried by a user follow the carrier's move
        // position and orientation.
        if (!tileObject.IsAttachedToCharacter() || tileObject.m_state.m_user == null)
        {
            if (tileObject.m_state.m_moving)
            {
                objectData.m_worldPosition = objectData.m_tileObject.m_state.m_movePosition;
                objectData.m_orientation = IsometricCameraUtils.GetRotatedDirection(objectData.m_tileObject.m_state.m_moveOrientation);
            }
            else if (tileObject.m_state.m_gameDBObject.Entry.Sliding)
            {
                objectData.m_worldPosition = new Vector2f(tileObject.m_state.m_movePosition.m_x, tileObject.m_state.m_movePosition.m_y);
            }
            else
            {
                objectData.m_worldPosition = (Vector2f)tileObject.m_state.m_position;
            }
        }
        else if (tileObject.IsAttachedToCharacter() || tileObject.m_state.m_moving)
        {
            objectData.m_worldPosition = objectData.m_tileObject.m_state.m_movePosition;
            objectData.m_orientation = IsometricCameraUtils.GetRotatedDirection(objectData.m_tileObject.m_state.m_moveOrientation);
        }

        // Attached objects go into the ATTACHMENT slot. The parent's slot height raises them, and
        // its depth offset is rotated into the parent's on-screen direction.
        if (tileObject.m_state.m_gameDBObject.Entry.AttachedToObject)
        {
            objectData.m_tileSide = (int) TileObject.ObjectSide.ATTACHMENT;
            if (tileObject.m_state.m_attachmentParent.GetEntity() != null)
            {
                objectData.m_attachmentOffsetY +=
                    tileObject.m_state.m_attachmentParent.GetEntity().m_state.m_gameDBObject.Entry.AttachmentSlot
                        .HeightOffset;
                objectData.m_attachedOffset = TileObject.TransformOffsetForDirection(
                    new Vector2f(
                        tileObject.m_state.m_attachmentParent.GetEntity().m_state.m_gameDBObject.Entry.AttachmentSlot
                            .DepthOffset, 0.0f),
                    IsometricCameraUtils.GetRotatedDirection(tileObject.m_state.m_attachmentParent.GetEntity().Orientation));
            }
            else
            {
                tileObject.LogError("Attachment on a deleted object");
            }
        }

        switch (objectData.m_orientation)
        {
            case Direction.NW:
                objectData.m_textureID = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDNW;
                objectData.m_textureIDBack = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDBackNW;
                break;
            case Direction.NE:
                objectData.m_textureID = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDNE;
                objectData.m_textureIDBack = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDBackNE;
                break;
            case Direction.SE:
                objectData.m_textureID = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDSE;
                objectData.m_textureIDBack = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDBackSE;
                break;
            case Direction.SW:
                objectData.m_textureID = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDSW;
                objectData.m_textureIDBack = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDBackSW;
                break;
        }

        // Non-idle animations replace the back texture with the current frame. They replace the
        // front texture only when OffsetZFront is non-negative or a frame is being forced.
        if (objectData.m_tileObject.m_state.m_gameDBObject.Entry.m_animated
            && !objectData.m_tileObject.GetComponent<AnimatedObjectComponent>().IsIdle())
        {
            if (tileObject.m_state.m_moving && !ghost)
            {
                objectData.m_tileObject.GetComponent<AnimatedObjectComponent>().CacheAnimationProperties(
                    IsometricCameraUtils.GetRotatedDirection(objectData.m_tileObject.m_state.m_moveOrientation));
            }
            else
            {
                objectData.m_tileObject.GetComponent<AnimatedObjectComponent>().CacheAnimationProperties(
                    IsometricCameraUtils.GetRotatedDirection(objectData.m_tileObject.Orientation));
            }

            if (objectData.m_tileObject.m_state.m_gameDBObject.Entry.OffsetZFront >= 0.0f ||
                objectData.m_tileObject.GetComponent<AnimatedObjectComponent>().m_state.m_forcedFrame > 0)
            {
                objectData.m_textureID = objectData.m_tileObject.GetComponent<AnimatedObjectComponent>().GetCurrentFrame();
            }
            objectData.m_textureIDBack = objectData.m_tileObject.GetComponent<AnimatedObjectComponent>().GetCurrentFrame();
        }

        // Carried, sliding or moving objects that are not ghosts are split into halves.
        // Free-standing objects with a back texture get two depth layers, and everything else,
        // including ghosts, is a single quad.
        if ((tileObject.IsAttachedToCharacter() || tileObject.m_state.m_gameDBObject.Entry.Sliding || tileObject.m_state.m_moving) &&
            !ghost)
        {
            RenderObjectAttachedToCharacter(objectData, floor, lightMap);
        }
        else if (objectData.m_textureIDBack != -1 && !objectData.m_tileObject.m_state.m_gameDBObject.Entry.AttachedToObject && !objectData.m_tileObject.m_state.m_gameDBObject.Entry.PlacedToEdge
            && !ghost)
        {
            RenderLayeredObject(objectData, floor, lightMap);
        }
        else
        {
            RenderSimpleObject(objectData, floor, lightMap, ghost);
        }
    }

    /// <summary>
    /// A tile can be chunked if either its center or its attachment object can be. The tile is read
    /// through the camera rotation, like the chunk loops.
    /// </summary>
    private bool CanBeChunked(int x, int y, Floor floor)
    {
        Vector2i rotatedPosition = IsometricCameraUtils.GetRotatedPosition(x, y);
        return
            CanBeChunked(floor.m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_centerObject) ||
            CanBeChunked(floor.m_tileObjects[rotatedPosition.m_x, rotatedPosition.m_y].m_attachmentObject);
    }

    /// <summary>
    /// An object can be batched into a chunk only if it is static, centered, uses the small-objects
    /// texture, has no NE animation frames, has no back textures and is not flagged NeverChunked.
    /// </summary>
    private bool CanBeChunked(TileObject tileObject)
    {
        if (tileObject == null)
        {
            return false;
        }

        GameDBObject gameDBObject = tileObject.m_state.m_gameDBObject.Entry;

        if (gameDBObject.GameDBAnimatedModel8DirControllerRef != null)
        {
            return false;
        }

        if (tileObject.IsAttachedToCharacter())
        {
            return false;
        }

        if (gameDBObject.PlacedToEdge)
        {
            return false;
        }

        if (gameDBObject.AttachedToCharacterDirection != Direction.None)
        {
            return false;
        }

        if (gameDBObject.TextureRef.Entry == null || gameDBObject.TextureRef.Entry.DatabaseID.ToString() != "ASSET_TEX_OBJECTS_SMALL")
        {
            return false;
        }

        if (gameDBObject.AnimationFramesNE > 0)
        {
            return false;
        }

        if (gameDBObject.NeverChunked)
        {
            return false;
        }

        if (gameDBObject.TextureIDBackNE != -1 ||
            gameDBObject.TextureIDBackNW != -1 ||
            gameDBObject.TextureIDBackSW != -1 ||
            gameDBObject.TextureIDBackSE != -1)
        {
            return false;
        }

        if (tileObject.m_state.m_gameDBObject.Entry.Sliding)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Draws the front sprite at CENTER + OffsetZFront into the object's side slot and the back
    /// sprite at a fixed −0.23 into BACK_OBJECT_SIDE. The zOffset in objectData is not used here.
    /// </summary>
    private void RenderLayeredObject(ObjectData objectData, Floor floor, LightMap2DUnity lightMap)
    {
        Vector2i position =
            IsometricCameraUtils.GetRotatedPositionInverse(objectData.m_tileObject.m_state.m_position.m_x, objectData.m_tileObject.m_state.m_position.m_y);

        if (objectData.m_textureID != -1 && !CanBeChunked(objectData.m_tileObject))
        {
            if (m_objectObjects[objectData.m_tileObject.m_state.m_position.m_x, objectData.m_tileObject.m_state.m_position.m_y, objectData.m_tileSide] != null)
            {
                // A non-null slot here means the earlier sprite was not destroyed, and the new one
                // replaces it in the array.
                Debug.LogWarning("Overwriting object!");
            }

            m_objectObjects[objectData.m_tileObject.m_state.m_position.m_x, objectData.m_tileObject.m_state.m_position.m_y, objectData.m_tileSide] = CreateSingleObject(
                objectData.m_tileObject,
                objectData.m_tileObject.m_state.m_gameDBObject.Entry,
                new Vector2f(position),
                objectData.m_textureID,
                objectData.m_tileObject.m_state.m_gameDBObject.Entry.HeightOffset + objectData.m_attachmentOffsetY,
                CENTER_OBJECT_OFFSET + objectData.m_tileObject.m_state.m_gameDBObject.Entry.OffsetZFront, objectData.m_attachedOffset,
                objectData.m_zoomScale * objectData.GetScale(),
                objectData.m_highlighted,
                floor, lightMap, objectData.m_tileObject.m_state.m_materialColor, valid: objectData.m_tileObject.IsBroken() ? PlacementValidationResult.NOT_ALLOWED_BLOCKED : PlacementValidationResult.ALLOWED);
        }

        if (m_objectObjects[objectData.m_tileObject.m_state.m_position.m_x, objectData.m_tileObject.m_state.m_position.m_y, (int)TileObject.ObjectSide.BACK_OBJECT_SIDE] != null)
        {
            Debug.LogWarning("Overwriting BACK_OBJECT_SIDE object!");
        }

        m_objectObjects[objectData.m_tileObject.m_state.m_position.m_x, objectData.m_tileObject.m_state.m_position.m_y, (int)TileObject.ObjectSide.BACK_OBJECT_SIDE] = CreateSingleObject(
            objectData.m_tileObject,
            objectData.m_tileObject.m_state.m_gameDBObject.Entry,
            new Vector2f(position),
            objectData.m_textureIDBack,
            objectData.m_tileObject.m_state.m_gameDBObject.Entry.HeightOffset + objectData.m_attachmentOffsetY,
            -0.23f,
            objectData.m_attachedOffset, 
            objectData.m_zoomScale * objectData.GetScale(),
            objectData.m_highlighted,
            floor, lightMap, objectData.m_tileObject.m_state.m_materialColor, valid: objectData.m_tileObject.IsBroken() ? PlacementValidationResult.NOT_ALLOWED_BLOCKED : PlacementValidationResult.ALLOWED);
        ++m_debugObjectCount[(int)TileObject.ObjectSide.BACK_OBJECT_SIDE];
    }

    /// <summary>
    /// Splits the sprite at its vertical centre into left and right halves with separate depths, so
    /// each half can sort differently against the object carrying it.
    /// </summary>
    private void RenderObjectAttachedToCharacter(ObjectData objectData, Floor floor, LightMap2DUnity lightMap)
    {
        bool horizontalFlip = (objectData.m_orientation == Direction.NE || objectData.m_orientation == Direction.SW);
        bool isObjectTextureFlipped = (objectData.m_tileObject.m_state.m_gameDBObject.Entry.AttachedToCharacterDirection == Direction.NE ||
                                       objectData.m_tileObject.m_state.m_gameDBObject.Entry.AttachedToCharacterDirection == Direction.SW);

        // True when the view flip and the authored flip agree. For example, an orientation of NE
        // and an authored direction of SW are both flipped, so the result is true.
        bool useTextureFlipAsIs = horizontalFlip == isObjectTextureFlipped;
        // Falls back to the back texture when there is no front texture for this orientation.
        int textureId = objectData.m_textureID != -1 ? objectData.m_textureID : objectData.m_textureIDBack;
        Vector2f position = IsometricCameraUtils.GetRotatedPositionInverse(objectData.m_worldPosition.m_x, objectData.m_worldPosition.m_y);

        float zoffset;
        float zoffset2;
        float verticalOffset = 0.0f;
        if (!objectData.m_tileObject.m_state.m_gameDBObject.Entry.PartOfCompositeObject)
        {
            // Non-composite objects use the same depth for both halves: the attached-back offset
            // when facing NW or NE, and −0.3 otherwise.
            zoffset = objectData.m_orientation == Direction.NW || objectData.m_orientation == Direction.NE ? ATTACHED_BACK_OBJECT_OFFSET : -0.3f;
            zoffset2 = objectData.m_orientation == Direction.NW || objectData.m_orientation == Direction.NE ? ATTACHED_BACK_OBJECT_OFFSET : -0.3f;
        }
        else
        {
            // Composite parts are raised by the composite's vertical offset, and the two halves
            // are given different depths depending on the flip agreement.
            verticalOffset = objectData.m_tileObject.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_verticalOffset;
            zoffset = useTextureFlipAsIs ? ATTACHED_BACK_OBJECT_OFFSET : ATTACHED_FRONT_OBJECT_OFFSET;
            zoffset2 = useTextureFlipAsIs ? ATTACHED_FRONT_OBJECT_OFFSET : FRONT_OFFSET;
        }

        GameObject objectLeftHalf = CreateSingleObject(
            objectData.m_tileObject,
            objectData.m_tileObject.m_state.m_gameDBObject.Entry,
            position,
            textureId,
            objectData.m_tileObject.m_state.m_gameDBObject.Entry.HeightOffset + objectData.m_attachmentOffsetY + verticalOffset,
            zoffset,
            objectData.m_attachedOffset,
            objectData.m_zoomScale * objectData.GetScale(),
            objectData.m_highlighted,
            floor,
            lightMap,
            objectData.m_tileObject.m_state.m_materialColor,
            objectCut: ObjectCut.LeftHalf,
            valid: objectData.m_tileObject.IsBroken() ? PlacementValidationResult.NOT_ALLOWED_BLOCKED : PlacementValidationResult.ALLOWED);

        GameObject objectRightHalf = CreateSingleObject(
            objectData.m_tileObject,
            objectData.m_tileObject.m_state.m_gameDBObject.Entry,
            position,
            textureId,
            objectData.m_tileObject.m_state.m_gameDBObject.Entry.HeightOffset + objectData.m_attachmentOffsetY + verticalOffset,
            zoffset2,
            objectData.m_attachedOffset,
            objectData.m_zoomScale * objectData.GetScale(),
            objectData.m_highlighted,
            floor,
            lightMap,
            objectData.m_tileObject.m_state.m_materialColor,
            objectCut: ObjectCut.RightHalf,
            valid: objectData.m_tileObject.IsBroken() ? PlacementValidationResult.NOT_ALLOWED_BLOCKED : PlacementValidationResult.ALLOWED);

        // Moving halves replace any halves already stored for the object in the dictionaries.
        // Static halves go into the side slot and the BACK_OBJECT_SIDE slot.
        if (objectData.m_tileObject.m_state.m_moving)
        {
            if (m_movingObjectsFront.ContainsKey(objectData.m_tileObject))
            {
                GameObjectManager.DestroyGameObject(m_movingObjectsFront[objectData.m_tileObject]);
                m_movingObjectsFront.Remove(objectData.m_tileObject);
            }
            m_movingObjectsFront[objectData.m_tileObject] = objectLeftHalf;

            if (m_movingObjectsBack.ContainsKey(objectData.m_tileObject))
            {
                GameObjectManager.DestroyGameObject(m_movingObjectsBack[objectData.m_tileObject]);
                m_movingObjectsBack.Remove(objectData.m_tileObject);
            }
            m_movingObjectsBack[objectData.m_tileObject] = objectRightHalf;

            if (objectData.m_tileObject.m_state.m_compositeParent != null)
            {
                // Halves of a hidden composite are still created, only deactivated, so later
                // updates can find them.
                if (objectData.m_tileObject.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_hidden)
                {
                    objectRightHalf.SetActive(false);
                    objectLeftHalf.SetActive(false);
                }
            }
        }
        else
        {
            m_objectObjects[objectData.m_tileObject.m_state.m_position.m_x, objectData.m_tileObject.m_state.m_position.m_y, objectData.m_tileSide] = objectLeftHalf;
            m_objectObjects[objectData.m_tileObject.m_state.m_position.m_x, objectData.m_tileObject.m_state.m_position.m_y, (int)TileObject.ObjectSide.BACK_OBJECT_SIDE] = objectRightHalf;
        }
    }

    /// <summary>
    /// Creates a standalone quad only for objects that cannot be chunked. Chunkable objects are
    /// left to the chunk meshes built by RenderCenterObjectChunks.
    /// </summary>
    private void RenderSimpleObject(ObjectData objectData, Floor floor, LightMap2DUnity lightMap, bool ghost)
    {
        if (m_objectObjects[objectData.m_tileObject.m_state.m_position.m_x, objectData.m_tileObject.m_state.m_position.m_y, objectData.m_tileSide] != null)
        {
            Debug.LogWarning("Overwriting object!");
        }

        if (!CanBeChunked(objectData.m_tileObject))
        {
            Vector2i position =
                IsometricCameraUtils.GetRotatedPositionInverse(objectData.m_tileObject.m_state.m_position.m_x, objectData.m_tileObject.m_state.m_position.m_y);

            // Color.black is only a fallback. CreateSingleObject uses the object's own material
            // color whenever tileObject is not null.
            GameObject obj = CreateSingleObject(objectData.m_tileObject,
                objectData.m_tileObject.m_state.m_gameDBObject.Entry, new Vector2f(position),
                objectData.m_textureID,
                objectData.m_tileObject.m_state.m_gameDBObject.Entry.HeightOffset + objectData.m_attachmentOffsetY,
                objectData.m_zOffset, objectData.m_attachedOffset, objectData.m_zoomScale * objectData.GetScale(),
                objectData.m_highlighted,
                floor, lightMap, Color.black, valid: objectData.m_tileObject.IsBroken() ? PlacementValidationResult.NOT_ALLOWED_BLOCKED : PlacementValidationResult.ALLOWED, ghost: ghost);

            // A ghost replaces any earlier ghost of the same object and never takes a tile slot.
            if (ghost)
            {
                if (m_ghostMovingObjects.ContainsKey(objectData.m_tileObject))
                {
                    GameObjectManager.DestroyGameObject(m_ghostMovingObjects[objectData.m_tileObject]);
                }
                m_ghostMovingObjects[objectData.m_tileObject] = obj;
            }
            else
            {
                m_objectObjects[objectData.m_tileObject.m_state.m_position.m_x, objectData.m_tileObject.m_state.m_position.m_y, objectData.m_tileSide] = obj;
            }
        }
    }

    /// <summary>
    /// Packs a tile and side into one integer. For example, (3, 7, 2) gives 3007002, and the code
    /// stays unique while y and tileSide are below 1000.
    /// </summary>
    private int GetTileObjectLocationCode(int x, int y, int tileSide)
    {
        return (x * 1000000) + (y * 1000) + tileSide;
    }

    /// <summary>
    /// Keeps one renderer per (x, y, side) key, moves it to the tile and rebuilds its geometry each
    /// call. The animation advances only while the model is near the viewport.
    /// </summary>
    private void RenderAnimatedObject(TileObject tileObject, float zOffset, float zoomScale, Floor floor, LightMap2DUnity lightMap)
    {
        // The key side is the orientation for edge objects, 0 for centered ones, and ATTACHMENT
        // for attached ones. This mirrors the keys that ClearAbandonedAnimatedObjects checks.
        int tileSide = (int)tileObject.Orientation;
        if (!tileObject.m_state.m_gameDBObject.Entry.PlacedToEdge)
        {
            tileSide = 0;
        }

        if (tileObject.m_state.m_gameDBObject.Entry.AttachedToObject)
        {
            tileSide = (int)TileObject.ObjectSide.ATTACHMENT;
        }

        var vector = new Vector3i(tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y,
                tileSide);

        if (!m_animatedRendererObjects.ContainsKey(vector))
        {
            RendererObject rendererObject = AnimatedModelRenderer.CreateRendererObject(
                AnimatedModelType.OBJECT,
                string.Empty,
                null,
                m_sceneObjectsFolder, lightMap.m_texture);
            m_animatedRendererObjects[vector] = rendererObject;
        }

        RendererObject rendereredObject = m_animatedRendererObjects[vector];

        var position = IsometricCameraUtils.GetRotatedPositionInverse(
            tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y);
        Vector3 worldPosition =
            IsometricUtils.WorldToIsometric(new Vector3(position.m_x, position.m_y, zOffset));

        rendereredObject.m_gameObject.transform.localPosition = worldPosition;

        // Builds a screen-space box from 2 units left and 3 up to 2 right and 1 down. The
        // animation is advanced only if the box overlaps the 0–1 viewport, but geometry is rebuilt
        // either way.
        Vector2 corner1 = Camera.main.WorldToViewportPoint(
                  rendereredObject.m_gameObject.transform.position + 2.0f * Vector3.left + 3.0f * Vector3.up);
        Vector2 corner2 = Camera.main.WorldToViewportPoint(
            rendereredObject.m_gameObject.transform.position + 2.0f * Vector3.right + 1.0f * Vector3.down);

        if (corner2.x > 0 && corner1.y > 0 &&
            corner1.x < 1 && corner2.y < 1)
        {
            tileObject.GetComponent<AnimModelComponent>().UpdateAnim();
        }

        Color modelColor = MathUtils.ConvertRGBToHSV(tileObject.m_state.m_materialColor);
        Vector3 tintColor = new Vector3(modelColor.r, modelColor.g, modelColor.b);
        // Samples the lightmap at the tile's centre. For example, x = 10 on a 40-wide floor gives
        // (0.5 + 10) / 40 = 0.2625.
        Vector2 lightPosition = new Vector2((0.5f + tileObject.m_state.m_position.m_x) / floor.Size.m_x, (0.5f + tileObject.m_state.m_position.m_y) / floor.Size.m_y);

        AnimatedModelRenderer.Instance.CreateGeometry(
            false, 
            tileObject.GetComponent<AnimModelComponent>(),
            rendereredObject,
            zoomScale,
            tintColor,
            tintColor,
            1.0f,
            tileObject.GetComponent<AnimModelComponent>().IsMirrored(),
            lightMap.m_texture,
            lightPosition,
            AnimatedModelRendererFilter.ALL);

        rendereredObject.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity",
            SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value ? LOGISTICS_OBJECTS_OPACITY : 1.0f);
    }

    /// <summary>
    /// Builds one textured quad as a new GameObject under the objects folder, with depth, tint,
    /// lightmap UV and optional half-cut. Ghost mode requires a non-null tileObject.
    /// </summary>
    public GameObject CreateSingleObject(TileObject tileObject, GameDBObject objectType, Vector2f worldPosition, int textureID, float yOffset, float zOffset, Vector2f parentOffset, float zoomScale, bool highlighted, Floor floor, LightMap2DUnity lightMap, Color materialColor, ObjectCut objectCut = ObjectCut.Full, PlacementValidationResult valid = PlacementValidationResult.ALLOWED, bool preview = false, bool ghost = false)
    {
        Vector3[] vertices = new Vector3[4];
        Vector2[] textureCoords = new Vector2[4];
        Vector2[] textureCoordsLightmap = new Vector2[4];
        int[] indices = new int[6];

        Color[] vertexColors = new Color[4];

        // A ghost uses the back texture for the camera-rotated orientation when one exists (ID >
        // 0), and the front texture otherwise.
        if (ghost)
        {
            switch (IsometricCameraUtils.GetRotatedDirection(tileObject.m_state.m_orientation))
            {
                case Direction.NW:
                    textureID = tileObject.m_state.m_gameDBObject.Entry.TextureIDBackNW > 0 ? tileObject.m_state.m_gameDBObject.Entry.TextureIDBackNW : tileObject.m_state.m_gameDBObject.Entry.TextureIDNW;
                    break;
                case Direction.NE:
                    textureID = tileObject.m_state.m_gameDBObject.Entry.TextureIDBackNE > 0 ? tileObject.m_state.m_gameDBObject.Entry.TextureIDBackNE : tileObject.m_state.m_gameDBObject.Entry.TextureIDNE;
                    break;
                case Direction.SE:
                    textureID = tileObject.m_state.m_gameDBObject.Entry.TextureIDBackSE > 0 ? tileObject.m_state.m_gameDBObject.Entry.TextureIDBackSE : tileObject.m_state.m_gameDBObject.Entry.TextureIDSE;
                    break;
                case Direction.SW:
                    textureID = tileObject.m_state.m_gameDBObject.Entry.TextureIDBackSW > 0 ? tileObject.m_state.m_gameDBObject.Entry.TextureIDBackSW : tileObject.m_state.m_gameDBObject.Entry.TextureIDSW;
                    break;
            }
        }

        // Quads are drawn at 94.5% of their nominal size, scaled by zoom.
        float sizeModifier = 0.945f * zoomScale;

        GameObject gameObject = GameObjectManager.CreateGameObject(
                "Single_" + objectType.DatabaseID +
                (objectCut != ObjectCut.Full ? objectCut.ToString() : string.Empty) + "_" +
                (tileObject != null ? tileObject.Orientation.ToString() : string.Empty)
                , m_sceneObjectsFolder);

        // In CROSS_SECTION_AUTO mode, only 2×4 sprites switch to cross-section art, and only when
        // something stands behind them. CROSS_SECTION_ALWAYS switches every sprite.
        bool crossSection =
            SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value == WallVisibility.CROSS_SECTION_ALWAYS;
        // In CROSS_SECTION_AUTO mode, a 2×4 sprite switches to its cross-section art when anything
        // stands behind it.
        if (objectType.SpriteShape == SpriteShape.SHAPE_2_X_4 && 
            SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value == WallVisibility.CROSS_SECTION_AUTO && 
            Floor.IsAnythingBehind(worldPosition, floor))
        {
            crossSection = true;
        }

        Vector2[] objectTextureCoords = GetTextureCoords(objectType, textureID, crossSection);

        Vector3 tempWorld = IsometricUtils.WorldToIsometric(new Vector3(worldPosition.m_x, worldPosition.m_y, zOffset));
        Vector3 tempWorldOffset = IsometricUtils.WorldToIsometric(new Vector3(parentOffset.m_x, parentOffset.m_y, 0.0f));

        // Compresses depth to a thousandth around PREVIEW_FIXED_Z. An isometric z of 10 becomes
        // −0.5 + 0.01 = −0.49.
        if (preview)
        {
            tempWorld.z = PREVIEW_FIXED_Z + (tempWorld.z * 0.001f);
        }

        tempWorld.x += tempWorldOffset.x;
        tempWorld.y += yOffset + tempWorldOffset.y;

        if (tileObject != null)
        {
            tempWorld.z += tileObject.GetDirectionalZOffset();
        }

        // x is the height above the anchor, y the depth below it, and z the horizontal half-width.
        Vector3 bounds = GetObjectBounds(objectType, crossSection);
        float vertTop = bounds.x;
        float vertBottom = bounds.y;
        float renderTop = bounds.z;

        // Vertex order is top-left, top-right, bottom-left, bottom-right. Half cuts split at local
        // x = 0 and take the midpoint of the texture's left and right UVs.
        if (objectCut == ObjectCut.Full)
        {
            vertices[0] = (-Vector3.right * renderTop + Vector3.up * vertTop) * sizeModifier;
            vertices[1] = (Vector3.right * renderTop + Vector3.up * vertTop) * sizeModifier;
            vertices[2] = (-Vector3.right * renderTop - Vector3.up * vertBottom) * sizeModifier;
            vertices[3] = (Vector3.right * renderTop - Vector3.up * vertBottom) * sizeModifier;
            textureCoords[0] = objectTextureCoords[0];
            textureCoords[1] = objectTextureCoords[1];
            textureCoords[2] = objectTextureCoords[2];
            textureCoords[3] = objectTextureCoords[3];
        }
        else if (objectCut == ObjectCut.LeftHalf)
        {
            vertices[0] = (-Vector3.right * renderTop + Vector3.up * vertTop) * sizeModifier;
            vertices[1] = Vector3.up * vertTop * sizeModifier;
            vertices[2] = (-Vector3.right * renderTop - Vector3.up * vertBottom) * sizeModifier;
            vertices[3] = -Vector3.up * vertBottom * sizeModifier;
            textureCoords[0] = objectTextureCoords[0];
            textureCoords[1] = new Vector2((objectTextureCoords[0].x + objectTextureCoords[1].x) * 0.5f, objectTextureCoords[1].y);
            textureCoords[2] = objectTextureCoords[2];
            textureCoords[3] = new Vector2((objectTextureCoords[2].x + objectTextureCoords[3].x) * 0.5f, objectTextureCoords[3].y);
        }

        if (objectCut == ObjectCut.RightHalf)
        {
            vertices[0] = Vector3.up * vertTop * sizeModifier;
            vertices[1] = (Vector3.right * renderTop + Vector3.up * vertTop) * sizeModifier;
            vertices[2] = -Vector3.up * vertBottom * sizeModifier;
            vertices[3] = (Vector3.right * renderTop - Vector3.up * vertBottom) * sizeModifier;
            textureCoords[0] = new Vector2((objectTextureCoords[0].x + objectTextureCoords[1].x) * 0.5f, objectTextureCoords[1].y);
            textureCoords[1] = objectTextureCoords[1];
            textureCoords[2] = new Vector2((objectTextureCoords[2].x + objectTextureCoords[3].x) * 0.5f, objectTextureCoords[2].y);
            textureCoords[3] = objectTextureCoords[3];
        }

        // A provisional color. Whenever tileObject is not null it is replaced below by a color
        // that also considers user, owner and composite validity.
        Color color = GetColorForObject(valid, highlighted, null, null, tileObject != null && (tileObject.m_state.m_error > 0), tileObject != null ? tileObject.m_state.m_materialColor : materialColor);
        if (tileObject != null)
        {
            Entity user = tileObject.User;
            Entity owner = tileObject.Owner;
            // An ownerless object takes the workspace owner of the current shift unless its
            // department is closed. The department entity must resolve for this check.
            if (owner == null && !tileObject.m_state.m_department.GetEntity().IsClosed())
            {
                owner = tileObject.GetWorkspaceOwner(DayTime.Instance.GetShift());
            }
            if (user == null && tileObject.m_state.m_compositeParent != null && tileObject.m_state.m_compositeParent.GetEntity() != null)
            {
                user = tileObject.m_state.m_compositeParent.GetEntity().GetFirstUser();
            }
            if (owner == null && tileObject.m_state.m_compositeParent != null && tileObject.m_state.m_compositeParent.GetEntity() != null)
            {
                owner = tileObject.m_state.m_compositeParent.GetEntity().GetFirstOwner();
            }

            // For composites, an unusable part overrides the stored validity with
            // ALLOWED_NOT_ACCESSIBLE. A missing requirement is only checked when no part is
            // unusable.
            PlacementValidationResult compositeValidationResult = tileObject.m_state.m_placementValidity;
            if (tileObject.m_state.m_compositeParent != null && tileObject.m_state.m_compositeParent.GetEntity() != null)
            {
                if (tileObject.m_state.m_compositeParent.GetEntity().HasUnusablePart())
                {
                    compositeValidationResult = PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE;
                }
                else if (tileObject.m_state.m_compositeParent.GetEntity().HasMissingRequirementPart())
                {
                    compositeValidationResult = PlacementValidationResult.MISSING_REQUIREMENT;
                }
                Vector2f compositePosition = new Vector2f(tileObject.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_position);

                // A moving composite samples light at its first part's move position, so all parts
                // stay lit the same while carried.
                if (tileObject.m_state.m_moving && tileObject.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts[0] != null)
                {
                    compositePosition = tileObject.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts[0].GetEntity().m_state.m_movePosition;
                }

                color = GetColorForObject(compositeValidationResult, highlighted, user, owner, tileObject.m_state.m_error > 0, tileObject.m_state.m_materialColor);
                // The later alpha rules override the earlier ones: transparent windows set 0.45,
                // then a fade sets half the fade value (0.6 gives 0.3), then a ghost forces 0.25.
                if (SettingsManager.Instance.m_viewSettings.m_transparentWindows.m_value && tileObject.HasTag("automatic_transparency"))
                {
                    color.a = 0.45f;
                }

                if (tileObject.m_state.m_fadeOpacity < 1.0f)
                {
                    color.a = 0.5f * tileObject.m_state.m_fadeOpacity;
                }

                if (ghost)
                {
                    color.a = 0.25f;
                }

                // Every part of a composite samples the lightmap at the composite's position, so a
                // multi-tile object is lit evenly.
                var lightPosition = new Vector2((0.5f + compositePosition.m_x) / floor.Size.m_x, (0.5f + compositePosition.m_y) / floor.Size.m_y);
                for (int i = 0; i < 4; ++i)
                {
                    textureCoordsLightmap[i] = lightPosition;
                    vertexColors[i] = color;
                }
            }
            else
            {
                color = GetColorForObject(compositeValidationResult, highlighted, user, owner, tileObject.m_state.m_error > 0, tileObject.m_state.m_materialColor);
                if (SettingsManager.Instance.m_viewSettings.m_transparentWindows.m_value && tileObject.HasTag("automatic_transparency"))
                {
                    color.a = 0.45f;
                }

                if (tileObject.m_state.m_fadeOpacity < 1.0f)
                {
                    color.a = 0.5f * tileObject.m_state.m_fadeOpacity;
                }

                if (ghost)
                {
                    color.a = 0.25f;
                }

                var lightPosition = new Vector2((0.5f + tileObject.m_state.m_position.m_x) / floor.Size.m_x, (0.5f + tileObject.m_state.m_position.m_y) / floor.Size.m_y);

                for (int i = 0; i < 4; ++i)
                {
                    textureCoordsLightmap[i] = lightPosition;
                    vertexColors[i] = color;
                }
            }
        }
        else
        {
            // Previews have no tile object and sample light at the given world position.
            var lightPosition = new Vector2((0.5f + worldPosition.m_x) / floor.Size.m_x, (0.5f + worldPosition.m_y) / floor.Size.m_y);
            for (int i = 0; i < 4; ++i)
            {
                textureCoordsLightmap[i] = lightPosition;
                vertexColors[i] = color;
            }
        }

        // With the debug setting on, the line follows the user first and then the owner. With it
        // off, any existing line is hidden. DEBUG_UnhighlightUser accepts null.
        if (SettingsManager.Instance.m_debugSettings.m_debugObjectUsers.m_value)
        {
            if (tileObject != null && tileObject.User != null)
            {
                DEBUG_HighlightUser(tileObject, tileObject.User, color);
            }
            else if (tileObject != null && tileObject.Owner != null)
            {
                DEBUG_HighlightUser(tileObject, tileObject.Owner, tileObject.Owner is ProcedureScript ? UISettings.Instance.COLOR_OBJECT_USER_PROCEDURE : UISettings.Instance.COLOR_OBJECT_OWNER_CHARACTER);
            }
            else if (tileObject != null)
            {
                DEBUG_UnhighlightUser(tileObject);
            }
        }
        else
        {
            DEBUG_UnhighlightUser(tileObject);
        }

        // Two triangles, (0,1,2) and (2,1,3), cover the quad in the vertex order set above.
        indices[0] = 0;
        indices[1] = 1;
        indices[2] = 2;

        indices[3] = 2;
        indices[4] = 1;
        indices[5] = 3;

        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.triangles = indices;
        mesh.uv = textureCoords;
        mesh.uv2 = textureCoordsLightmap;
        mesh.colors = vertexColors;

        MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
        meshFilter.mesh = mesh;
        gameObject.AddComponent<MeshRenderer>();
        // The material is shared across every quad with the same texture sheet, so the opacity
        // loop in RenderObjects changes all of them at once.
        gameObject.GetComponent<Renderer>().material = m_objectMaterials[objectType.TextureRef.Entry.DatabaseID.ToString()];
        gameObject.transform.localPosition = tempWorld;

        // Moving objects, and objects whose flare ID is below AMBULANCE_FLARE, refresh their flare
        // when one exists for this camera direction. An existing flare is hidden when there is
        // none. Static objects with high IDs are skipped.
        int lensflareId = tileObject == null ? 0 : GetLensflareIDForCurrentCameraDirection(tileObject);
        if (tileObject != null)
        {
            if (tileObject.m_state.m_moving || lensflareId < AMBULANCE_FLARE)
            {
                if (GetLensflareIDForCurrentCameraDirection(tileObject) > 0)
                {
                    UpdateLensflare(tileObject, lightMap, floor.Size.m_x);
                }
                else if (m_lensFlares.ContainsKey(tileObject))
                {
                    m_lensFlares[tileObject].m_gameObject.SetActive(false);
                }
            }
        }

        return gameObject;
    }

    /// <summary>
    /// Maps the atlas layout to the matching TileTextureHelper lookup. The 8x3 layout has a
    /// separate cross-section variant, and an unknown layout throws ArgumentOutOfRangeException.
    /// </summary>
    private Vector2[] GetTextureCoords(GameDBObject objectType, int textureID, bool crossSection)
    {
        Vector2[] objectTextureCoords;
        switch (objectType.TextureAtlasLayout)
        {
            case TextureAtlasLayout.LAYOUT_8_X_3_PLUS_CROSSECTION:
                if (crossSection)
                {
                    objectTextureCoords = TileTextureHelper.GetObjectTextureCooridnates8x3CrossSection(textureID);
                }
                else
                {
                    objectTextureCoords = TileTextureHelper.GetObjectTextureCooridnates8x3(textureID);
                }
                break;
            case TextureAtlasLayout.LAYOUT_8_X_8:
                objectTextureCoords = null;
                break;
            case TextureAtlasLayout.LAYOUT_16_X_8:
                objectTextureCoords = TileTextureHelper.GetObjectTextureCooridnates16x8(textureID);
                break;
            case TextureAtlasLayout.LAYOUT_16_X_9:
                objectTextureCoords = TileTextureHelper.GetObjectTextureCooridnates16x9(textureID);
                break;
            case TextureAtlasLayout.LAYOUT_16_X_16:
                objectTextureCoords = TileTextureHelper.GetObjectTextureCooridnates16x16(textureID);
                break;
            case TextureAtlasLayout.LAYOUT_16_X_32:
                objectTextureCoords = TileTextureHelper.GetObjectTextureCooridnates16x32(textureID);
                break;
            case TextureAtlasLayout.LAYOUT_16_X_64:
                objectTextureCoords = TileTextureHelper.GetObjectTextureCooridnates16x64(textureID);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return objectTextureCoords;
    }

    /// <summary>
    /// Returns the number of quads written, 0 for indoor tiles in BELOW mode and 1 otherwise.
    /// RenderCenterObjectChunks adds the result to its quad counter.
    /// </summary>
    private int AppendSingleObject(RendererObject rendererObject, int currentQuad, TileObject tileObject, float zoomScale, Floor floor, LightMap2DUnity lightMap, FloorRenderMode renderMode)
    {
        if (renderMode == FloorRenderMode.BELOW && !floor.IsOutdoors(tileObject.m_state.m_position))
        {
            return 0;
        }

        ObjectData objectData = new ObjectData
        {
            m_tileObject = tileObject,
            m_zOffset = CENTER_OBJECT_OFFSET,
            m_zoomScale = zoomScale,
            m_attachedOffset = Vector2f.ZERO_VECTOR,
            m_orientation = IsometricCameraUtils.GetRotatedDirection(tileObject.m_state.m_orientation),
            m_highlighted = tileObject == MapEditorUIController.Instance.m_hoverOverObject
                                              || (tileObject.m_state.m_compositeParent != null && tileObject.m_state.m_compositeParent.GetEntity() == MapEditorUIController.Instance.m_hoverOverObject)
                                              || (tileObject.m_state.m_prefabParent != null && tileObject.m_state.m_prefabParent.GetEntity() == MapEditorUIController.Instance.m_hoverOverObject)
        };

        if (tileObject.m_state.m_gameDBObject.Entry.AttachedToObject)
        {
            objectData.m_tileSide = (int)TileObject.ObjectSide.ATTACHMENT;
            if (tileObject.m_state.m_attachmentParent.GetEntity() != null)
            {
                objectData.m_attachmentOffsetY += tileObject.m_state.m_attachmentParent.GetEntity().m_state.m_gameDBObject.Entry.AttachmentSlot.HeightOffset;
                objectData.m_attachedOffset = TileObject.TransformOffsetForDirection(new Vector2f(tileObject.m_state.m_attachmentParent.GetEntity().m_state.m_gameDBObject.Entry.AttachmentSlot.DepthOffset, 0), IsometricCameraUtils.GetRotatedDirection(tileObject.m_state.m_attachmentParent.GetEntity().Orientation));
            }
            else
            {
                tileObject.LogError("Attachment on a deleted object");
            }
        }

        switch (objectData.m_orientation)
        {
            case Direction.NW:
                objectData.m_textureID = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDNW;
                objectData.m_textureIDBack = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDBackNW;
                break;
            case Direction.NE:
                objectData.m_textureID = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDNE;
                objectData.m_textureIDBack = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDBackNE;
                break;
            case Direction.SE:
                objectData.m_textureID = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDSE;
                objectData.m_textureIDBack = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDBackSE;
                break;
            case Direction.SW:
                objectData.m_textureID = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDSW;
                objectData.m_textureIDBack = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDBackSW;
                break;
        }

        Vector2i position =
            IsometricCameraUtils.GetRotatedPositionInverse(objectData.m_tileObject.m_state.m_position.m_x, objectData.m_tileObject.m_state.m_position.m_y);

        // The quad is placed at the screen-rotated tile, because chunk vertices carry their own
        // world position.
        objectData.m_worldPosition = new Vector2f(position.m_x, position.m_y);

        // Non-idle animations use their current frame as the front texture. Unlike the standalone
        // path, there is no OffsetZFront condition.
        if (objectData.m_tileObject.GetComponent<AnimatedObjectComponent>() != null && !objectData.m_tileObject.GetComponent<AnimatedObjectComponent>().IsIdle())
        {
            objectData.m_tileObject.GetComponent<AnimatedObjectComponent>().CacheAnimationProperties(IsometricCameraUtils.GetRotatedDirection(objectData.m_tileObject.Orientation));
            objectData.m_textureID = objectData.m_tileObject.GetComponent<AnimatedObjectComponent>().GetCurrentFrame();
        }

        AppendSingleObject(rendererObject, currentQuad,
            tileObject,
            tileObject.m_state.m_gameDBObject.Entry,
            objectData.m_worldPosition,
            objectData.m_textureID,
            tileObject.m_state.m_gameDBObject.Entry.HeightOffset + objectData.m_attachmentOffsetY,
            objectData.m_zOffset,
            objectData.m_attachedOffset,
            zoomScale,
            objectData.m_highlighted,
            floor,
            lightMap);

        if (SettingsManager.Instance.m_debugSettings.m_debugObjectUsers.m_value)
        {
            if (tileObject.User != null)
            {
                DEBUG_HighlightUser(tileObject, tileObject.User, tileObject.User is ProcedureScript ? UISettings.Instance.COLOR_OBJECT_USER_PROCEDURE : UISettings.Instance.COLOR_OBJECT_OWNER_CHARACTER);
            }

            if (tileObject.Owner != null)
            {
                DEBUG_HighlightUser(tileObject, tileObject.Owner, tileObject.Owner is ProcedureScript ? UISettings.Instance.COLOR_OBJECT_USER_PROCEDURE : UISettings.Instance.COLOR_OBJECT_USER_CHARACTER);
            }
            else
            {
                DEBUG_UnhighlightUser(tileObject);
            }
        }
        else
        {
            DEBUG_UnhighlightUser(tileObject);
        }

        return 1;
    }

    /// <summary>
    /// Writes one quad into the chunk's mesh arrays at slot currentQuad. For quad 2, vertices 8–11
    /// and indices 12–17 are set to 8, 9, 10, 10, 9, 11.
    /// </summary>
    public void AppendSingleObject(RendererObject rendererObject, int currentQuad, TileObject tileObject, GameDBObject objectType, Vector2f worldPosition, int textureID, float yOffset, float zOffset, Vector2f parentOffset, float zoomScale, bool highlighted, Floor floor, LightMap2DUnity lightMap)
    {
        int startVertex = currentQuad * 4;
        int startIndice = currentQuad * 6;
        float sizeModifier = 0.945f * zoomScale;

        bool crossSection = SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value == WallVisibility.CROSS_SECTION_ALWAYS;
        if (objectType.SpriteShape == SpriteShape.SHAPE_2_X_4 && 
            SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value == WallVisibility.CROSS_SECTION_AUTO && 
            Floor.IsAnythingBehind(worldPosition, floor))
        {
            crossSection = true;
        }

        Vector2[] objectTextureCoords = GetTextureCoords(objectType, textureID, crossSection);

        Vector3 tempWorld = IsometricUtils.WorldToIsometric(new Vector3(worldPosition.m_x, worldPosition.m_y, zOffset));
        Vector3 tempWorldOffset = IsometricUtils.WorldToIsometric(new Vector3(parentOffset.m_x, parentOffset.m_y, 0.0f));
        tempWorld.x += tempWorldOffset.x;
        tempWorld.y += yOffset + tempWorldOffset.y;
        // z is zeroed because the chunk's transform supplies the depth for the whole diagonal.
        tempWorld.z = 0.0f;

        Vector3 bounds = GetObjectBounds(objectType, crossSection);
        float vertTop = bounds.x;
        float vertBottom = bounds.y;
        float renderTop = bounds.z;

        // The world position is baked into the vertices here, whereas CreateSingleObject puts it
        // on the GameObject transform.
        rendererObject.m_meshData.m_vertices[startVertex] = tempWorld + (-Vector3.right * renderTop + Vector3.up * vertTop) * sizeModifier;
        rendererObject.m_meshData.m_vertices[startVertex + 1] = tempWorld + (Vector3.right * renderTop + Vector3.up * vertTop) * sizeModifier;
        rendererObject.m_meshData.m_vertices[startVertex + 2] = tempWorld + (-Vector3.right * renderTop - Vector3.up * vertBottom) * sizeModifier;
        rendererObject.m_meshData.m_vertices[startVertex + 3] = tempWorld + (Vector3.right * renderTop - Vector3.up * vertBottom) * sizeModifier;

        Entity user = tileObject.User;
        Entity owner = tileObject.Owner;
        // The owner comes from the composite first, and from the shift's workspace owner only when
        // there is no composite.
        if (user == null && tileObject.m_state.m_compositeParent != null)
        {
            user = tileObject.m_state.m_compositeParent.GetEntity().GetFirstUser();
        }
        if (owner == null && tileObject.m_state.m_compositeParent != null)
        {
            owner = tileObject.m_state.m_compositeParent.GetEntity().GetFirstOwner();
        }
        else if (owner == null && !tileObject.m_state.m_department.GetEntity().IsClosed())
        {
            owner = tileObject.GetWorkspaceOwner(DayTime.Instance.GetShift());
        }

        PlacementValidationResult compositeValidationResult = tileObject.m_state.m_placementValidity;

        // An unusable part downgrades validity to ALLOWED_NOT_ACCESSIBLE unless the object is
        // already MISSING_REQUIREMENT.
        if (tileObject.m_state.m_compositeParent != null)
        {
            if (compositeValidationResult != PlacementValidationResult.MISSING_REQUIREMENT &&
                tileObject.m_state.m_compositeParent.GetEntity().HasUnusablePart())
            {
                compositeValidationResult = PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE;
            }

            Vector2f compositePosition = new Vector2f(tileObject.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_position);
            for (int i = 0; i < 4; ++i)
            {
                // Chunk lightmap UVs use position / size without the +0.5 centre offset used for
                // standalone quads.
                rendererObject.m_meshData.m_texCoordsLightmap[startVertex + i] = new Vector2(compositePosition.m_x / floor.Size.m_x, compositePosition.m_y / floor.Size.m_y);
            }
        }
        else
        {
            for (int i = 0; i < 4; ++i)
            {
                rendererObject.m_meshData.m_texCoordsLightmap[startVertex + i] = new Vector2(
                    (float)tileObject.m_state.m_position.m_x / floor.Size.m_x,
                    (float)tileObject.m_state.m_position.m_y / floor.Size.m_y);
            }
        }

        // Chunked quads apply the transparent-window alpha but no fade or ghost alpha.
        Color color = GetColorForObject(compositeValidationResult, highlighted, user, owner, tileObject.m_state.m_error > 0, tileObject.m_state.m_materialColor);
        if (SettingsManager.Instance.m_viewSettings.m_transparentWindows.m_value && tileObject.HasTag("automatic_transparency"))
        {
            color.a = 0.45f;
        }
        for (int i = 0; i < 4; ++i)
        {
            rendererObject.m_meshData.m_texCoords[startVertex + i] = objectTextureCoords[i];
            rendererObject.m_meshData.m_vertexColors[startVertex + i] = color;
        }

        rendererObject.m_meshData.m_indices[startIndice] = startVertex;
        rendererObject.m_meshData.m_indices[startIndice + 1] = startVertex + 1;
        rendererObject.m_meshData.m_indices[startIndice + 2] = startVertex + 2;

        rendererObject.m_meshData.m_indices[startIndice + 3] = startVertex + 2;
        rendererObject.m_meshData.m_indices[startIndice + 4] = startVertex + 1;
        rendererObject.m_meshData.m_indices[startIndice + 5] = startVertex + 3;
    }


    /// <returns> Vector3(TOP, BOTTOM, HORIZONTAL) </returns>
    private Vector3 GetObjectBounds(GameDBObject objectType, bool crossSection)
    {
        float horizontal;
        float bottom = 0.5f;
        float renderTop = 1.0f;
        switch (objectType.SpriteShape)
        {
            case SpriteShape.SHAPE_1_X_1:
                horizontal = 1.5f;
                break;
            case SpriteShape.SHAPE_1_X_2:
                horizontal = 1.0f * 7.0f / 2.0f;
                break;
            case SpriteShape.SHAPE_1_X_4:
                // For 1×4 sprites every extent is scaled by 0.96875: top 6.458, bottom 0.431,
                // half-width 0.969.
                float slightModifier = 0.96875f;
                horizontal = 1.0f * 20.0f / 3.0f * slightModifier;
                bottom = 1.0f * 4.0f / 9.0f * slightModifier;
                renderTop = slightModifier;
                break;
            case SpriteShape.SHAPE_2_X_4:
                // 2×4 sprites reach 1.0 up in cross-section and 7.0 up otherwise, with a
                // half-width of 2.
                if (crossSection)
                {
                    horizontal = 1.0f;
                    bottom = 1.0f;
                }
                else
                {
                    horizontal = 7.0f;
                    bottom = 1.0f;
                }
                renderTop = 2.0f;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return new Vector3(horizontal, bottom, renderTop);
    }

    /// <summary>
    /// Sets the material's "_TintColor" from a placement result. Results without a case leave the
    /// tint unchanged.
    /// </summary>
    public static void SetColorForObject(GameObject gameObject, PlacementValidationResult validationResult)
    {
        switch (validationResult)
        {
            case PlacementValidationResult.ALLOWED:
                gameObject.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(1.0f, 1.0f, 1.0f, 1.0f));
                break;
            case PlacementValidationResult.NOT_ALLOWED_BLOCKED:
            case PlacementValidationResult.NOT_ALLOWED_ATTACHMENT_NO_PARENT:
            case PlacementValidationResult.NOT_ALLOWED_ATTACHMENT_WRONG_PARENT:
            case PlacementValidationResult.NOT_ALLOWED_NO_ACCESS:
            case PlacementValidationResult.NOT_ALLOWED_NO_WALL:
            case PlacementValidationResult.NOT_ALLOWED_ONLY_INDOORS:
            case PlacementValidationResult.NOT_ALLOWED_ONLY_OUTDOORS:
            case PlacementValidationResult.NOT_ALLOWED_LOCKED_AREA:
            case PlacementValidationResult.NOT_ALLOWED_TOO_CLOSE:
            case PlacementValidationResult.NOT_ALLOWED_AT_DEPARTMENT:
            case PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE:
            case PlacementValidationResult.NOT_ALLOWED_LIMIT_REACHED:
            case PlacementValidationResult.NOT_ALLOWED_IN_MIDAIR:
                gameObject.GetComponent<Renderer>().material.SetColor("_TintColor", UISettings.Instance.COLOR_OBJECT_BLOCKED_WHEN_PLACING);
                break;
            case PlacementValidationResult.NOT_ALLOWED_BLOCKED_ALREADY_PLACED:
                gameObject.GetComponent<Renderer>().material.SetColor("_TintColor", UISettings.Instance.COLOR_OBJECT_BLOCKED_PLACED);
                break;
            case PlacementValidationResult.MISSING_REQUIREMENT:
                gameObject.GetComponent<Renderer>().material.SetColor("_TintColor", UISettings.Instance.COLOR_OBJECT_NOT_ACCESSIBLE);
                break;
            case PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS:
                gameObject.GetComponent<Renderer>().material.SetColor("_TintColor", UISettings.Instance.COLOR_OBJECT_MISSING_REQUIREMENT);
                break;
            case PlacementValidationResult.CONNECTED:
                gameObject.GetComponent<Renderer>().material.SetColor("_TintColor", UISettings.Instance.COLOR_OBJECT_CONNECTED);
                break;
        }
    }

    /// <summary>
    /// A hover highlight takes priority and returns the converted material color at 0.75 alpha. In
    /// building view or debug mode, errors are red and users and owners are shown next. After that,
    /// validation decides the color.
    /// </summary>
    public static Color GetColorForObject(PlacementValidationResult validationResult, bool highlighted, Entity user, Entity owner, bool error, Color objectColor)
    {
        if (highlighted)
        {
            var baseColor = new Color(objectColor.r, objectColor.g, objectColor.b, 1.0f);
            var hsvColor = MathUtils.ConvertRGBToHSV(baseColor);
            return new Color(hsvColor.r, hsvColor.g, hsvColor.b, 0.75f);
        }

        // In building view or in debug mode show users of the objects
        if (ViewModeController.Instance.m_currentMode == ViewModes.BUILDING || 
            SettingsManager.Instance.m_debugSettings.m_debugObjectUsers.m_value)
        {
            if (error)
            {
                return new Color(1.0f, 0.0f, 0.0f, 1.0f);
            }

            if (user != null)
            {
                // During the first second of each two-second cycle, objects with a user show the
                // character-user color. After that, walking users reflect accessibility and other
                // users show the procedure color.
                if (m_colorCycler < 1.0f)
                {
                    return UISettings.Instance.COLOR_OBJECT_USER_CHARACTER;
                }

                if (user.GetComponent<WalkComponent>() != null)
                {
                    if (validationResult == PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE)
                    {
                        return UISettings.Instance.COLOR_OBJECT_NOT_ACCESSIBLE;
                    }

                    if (validationResult == PlacementValidationResult.MISSING_REQUIREMENT)
                    {
                        return UISettings.Instance.COLOR_OBJECT_MISSING_REQUIREMENT;
                    }
                    return UISettings.Instance.COLOR_OBJECT_USER_CHARACTER;
                }
                else
                {
                    return UISettings.Instance.COLOR_OBJECT_USER_PROCEDURE;
                }
            }

            // Owners follow the same cycle as users, except walking owners end on the owner color.
            if (owner != null)
            {
                if (m_colorCycler < 1.0f)
                {
                    return UISettings.Instance.COLOR_OBJECT_USER_CHARACTER;
                }

                if (owner.GetComponent<WalkComponent>() != null)
                {
                    if (validationResult == PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE)
                    {
                        return UISettings.Instance.COLOR_OBJECT_NOT_ACCESSIBLE;
                    }

                    if (validationResult == PlacementValidationResult.MISSING_REQUIREMENT)
                    {
                        return UISettings.Instance.COLOR_OBJECT_MISSING_REQUIREMENT;
                    }
                    return UISettings.Instance.COLOR_OBJECT_OWNER_CHARACTER;
                }
                else
                {
                    return UISettings.Instance.COLOR_OBJECT_USER_PROCEDURE;
                }
            }
        }


        // With validation display off, every remaining case uses the converted material color at
        // half alpha.
        if (!SettingsManager.Instance.m_viewSettings.m_validateObjects.m_value)
        {
            var hsvColor = MathUtils.ConvertRGBToHSV(objectColor);
            return new Color(hsvColor.r, hsvColor.g, hsvColor.b, 0.5f);
        }

        switch (validationResult)
        {
            case PlacementValidationResult.ALLOWED:
                var hsvColor = MathUtils.ConvertRGBToHSV(objectColor);
                return new Color(hsvColor.r, hsvColor.g, hsvColor.b, 0.5f);
            case PlacementValidationResult.NOT_ALLOWED_BLOCKED:
            case PlacementValidationResult.NOT_ALLOWED_ATTACHMENT_NO_PARENT:
            case PlacementValidationResult.NOT_ALLOWED_ATTACHMENT_WRONG_PARENT:
            case PlacementValidationResult.NOT_ALLOWED_NO_ACCESS:
            case PlacementValidationResult.NOT_ALLOWED_NO_WALL:
            case PlacementValidationResult.NOT_ALLOWED_ONLY_INDOORS:
            case PlacementValidationResult.NOT_ALLOWED_ONLY_OUTDOORS:
            case PlacementValidationResult.NOT_ALLOWED_LOCKED_AREA:
            case PlacementValidationResult.NOT_ALLOWED_TOO_CLOSE:
            case PlacementValidationResult.NOT_ALLOWED_AT_DEPARTMENT:
            case PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE:
            case PlacementValidationResult.NOT_ALLOWED_LIMIT_REACHED:
            case PlacementValidationResult.NOT_ALLOWED_IN_MIDAIR:
                return UISettings.Instance.COLOR_OBJECT_BLOCKED_WHEN_PLACING;
            case PlacementValidationResult.NOT_ALLOWED_BLOCKED_ALREADY_PLACED:
                return UISettings.Instance.COLOR_OBJECT_BLOCKED_PLACED;
            case PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS:
            case PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE:
                return UISettings.Instance.COLOR_OBJECT_NOT_ACCESSIBLE;
            case PlacementValidationResult.MISSING_REQUIREMENT:
                return UISettings.Instance.COLOR_OBJECT_MISSING_REQUIREMENT;
            case PlacementValidationResult.CONNECTED:
                return UISettings.Instance.COLOR_OBJECT_CONNECTED;
            default:
                var objectHsvColor = MathUtils.ConvertRGBToHSV(objectColor);
                return new Color(objectHsvColor.r, objectHsvColor.g, objectHsvColor.b, 0.5f);
        }
    }

    /// <summary>
    /// Creates the debug line for an object on first use. Its color and width are set only then.
    /// The line is shown only for walking users or procedure scripts, and both ends are raised by
    /// the floor index times FLOOR_HEIGHT.
    /// </summary>
    private void DEBUG_HighlightUser(TileObject tileObject, Entity user, Color color)
    {
        if (!m_DEBUG_connectionHighlights.ContainsKey(tileObject))
        {
            GameObject highlight = new GameObject("DEBUG_TileObjectUserHighlight");
            highlight.AddComponent<LineRenderer>();
            LineRenderer lineRenderer = highlight.GetComponent<LineRenderer>();
            lineRenderer.material = new Material(Shader.Find("Particles/Alpha Blended Premultiply"));
            lineRenderer.startColor = color;
            lineRenderer.endColor = color;
            lineRenderer.startWidth = 0.05f;
            lineRenderer.endWidth = 0.05f;
            m_DEBUG_connectionHighlights[tileObject] = highlight;
        }

        GameObject connectionHighlight = m_DEBUG_connectionHighlights[tileObject];
        connectionHighlight.SetActive(
                user.GetComponent<WalkComponent>() != null ||
                user is ProcedureScript);

        if (user.GetComponent<WalkComponent>() != null)
        {
            connectionHighlight.transform.position = IsometricUtils.WorldToIsometric(tileObject.GetDefaultUsePosition());
            LineRenderer lineRenderer = connectionHighlight.GetComponent<LineRenderer>();
            lineRenderer.SetPosition(0, IsometricUtils.WorldToIsometric(tileObject.GetDefaultUsePosition()) 
                + new Vector3(0.0f, tileObject.GetFloorIndex() * IsometricUtils.FLOOR_HEIGHT, 0.0f));
            lineRenderer.SetPosition(1,
                IsometricUtils.WorldToIsometric(user.GetComponent<WalkComponent>().m_state.m_worldPosition) +
                new Vector3(0.0f, tileObject.GetFloorIndex() * IsometricUtils.FLOOR_HEIGHT, 0.0f));
        }
        else if (user is ProcedureScript)
        {
            // A procedure script's line runs to its patient. The patient must carry a
            // WalkComponent.
            Entity patient = ((ProcedureScript)user).m_stateData.m_procedureScene.m_patient.GetEntity();
            if (patient != null)
            {
                connectionHighlight.transform.position = IsometricUtils.WorldToIsometric(tileObject.GetDefaultUsePosition())
                    + new Vector3(0.0f, tileObject.GetFloorIndex() * IsometricUtils.FLOOR_HEIGHT, 0.0f);
                LineRenderer lineRenderer = connectionHighlight.GetComponent<LineRenderer>();
                lineRenderer.SetPosition(0, IsometricUtils.WorldToIsometric(tileObject.GetDefaultUsePosition())
                    + new Vector3(0.0f, tileObject.GetFloorIndex() * IsometricUtils.FLOOR_HEIGHT, 0.0f));
                lineRenderer.SetPosition(1,
                    IsometricUtils.WorldToIsometric(patient.GetComponent<WalkComponent>().m_state.m_worldPosition) +
                    new Vector3(0.0f, tileObject.GetFloorIndex()*IsometricUtils.FLOOR_HEIGHT, 0.0f));
            }
        }
    }

    private void DEBUG_UnhighlightUser(TileObject tileObject)
    {
        if (tileObject != null && m_DEBUG_connectionHighlights.ContainsKey(tileObject))
        {
            m_DEBUG_connectionHighlights[tileObject].SetActive(false);
        }
    }

    /// <summary>
    /// Shows a marker on each center object that accepts the highlighted type and has no attachment
    /// yet, and hides it elsewhere. Work is done only while the dirty flag is set, which is cleared
    /// at the end.
    /// </summary>
    public void RenderAttachmentHighlights(Floor floor)
    {
        // If nothing is highlighted, or the highlighted type does not attach to objects, every
        // existing highlight is destroyed. No work happens unless the dirty flag is set.
        if (m_objectToHighlight == null || !m_objectToHighlight.AttachedToObject)
        {
            if (m_attachmentHighlights.Count > 0)
            {
                DestroyAttachmentHighlights();
            }
        }

        if (m_objectToHighlight == null || !m_objectToHighlightDirty)
        {
            return;
        }

        for (int i = 0; i < floor.Size.m_x; i++)
        {
            for (int j = 0; j < floor.Size.m_y; j++)
            {
                // If attachable point and nothing connected yet
                TileObject attachableTo = floor.m_tileObjects[i, j].m_centerObject;
                if (floor.m_tileObjects[i, j].m_attachmentObject == null && attachableTo != null &&
                    attachableTo.m_state.m_gameDBObject.Entry.AcceptsAttachment(m_objectToHighlight))
                {
                    RendererObject rendererObject = null;
                    if (!m_attachmentHighlights.ContainsKey(attachableTo))
                    {
                        m_attachmentHighlights[attachableTo] = new RendererObject("Attachment slot highlight", "Materials/floor_selection", 
                            "ASSET_TEX_TILES", 1, false, true, m_sceneObjectsFolder);
                        rendererObject = m_attachmentHighlights[attachableTo];

                        Vector2f delta = TileObject.TransformOffsetForDirection(
                            new Vector2f(attachableTo.m_state.m_gameDBObject.Entry.AttachmentSlot.DepthOffset, 0.0f),
                            attachableTo.Orientation);
                        // The marker sits at the parent's tile moved by the slot's depth offset in
                        // the parent's direction, then converted to screen coordinates. It is
                        // raised 0.1 above the slot height.
                        Vector2f offsetWorldPosition = new Vector2f(attachableTo.m_state.m_position).add(delta);
                        Vector2f rotatedPosition =
                            IsometricCameraUtils.GetRotatedPositionInverse(offsetWorldPosition.m_x, offsetWorldPosition.m_y);
                        Vector2f offset = new Vector2f(0.0f, attachableTo.m_state.m_gameDBObject.Entry.AttachmentSlot.HeightOffset + 0.1f);

                        Vector2[] textureCoords = TileTextureHelper.GetTileTextureCooridnates(484);

                        Vector3 tempWorld = IsometricUtils.WorldToIsometric(new Vector3(rotatedPosition.m_x, rotatedPosition.m_y, -0.5f));
                        tempWorld.x += offset.m_x * 1.0f;
                        tempWorld.y += offset.m_y * 1.0f;

                        // A fixed quad 1.6 wide and 0.8 tall. The position is computed only when
                        // the highlight is first created.
                        rendererObject.m_meshData.m_vertices[0] = (-2 * Vector3.right + Vector3.up) * 0.4f;
                        rendererObject.m_meshData.m_vertices[1] = (2 * Vector3.right + Vector3.up) * 0.4f;
                        rendererObject.m_meshData.m_vertices[2] = (-2 * Vector3.right - Vector3.up) * 0.4f;
                        rendererObject.m_meshData.m_vertices[3] = (2 * Vector3.right - Vector3.up) * 0.4f;

                        for (int k = 0; k < 4; k++)
                        {
                            rendererObject.m_meshData.m_texCoords[k] = textureCoords[k];
                            rendererObject.m_meshData.m_vertexColors[k] = UISettings.Instance.COLOR_CONNECTED_ARROWS;
                        }

                        rendererObject.m_meshData.m_indices[0] = 0;
                        rendererObject.m_meshData.m_indices[1] = 1;
                        rendererObject.m_meshData.m_indices[2] = 2;

                        rendererObject.m_meshData.m_indices[3] = 2;
                        rendererObject.m_meshData.m_indices[4] = 1;
                        rendererObject.m_meshData.m_indices[5] = 3;

                        rendererObject.m_gameObject.transform.localPosition = tempWorld;
                        rendererObject.UpdateMesh();

                        rendererObject.m_gameObject.SetActive(true);
                    }
                    else
                    {
                        rendererObject = m_attachmentHighlights[attachableTo];
                        rendererObject.m_gameObject.SetActive(true);
                    }
                }
                else
                {
                    // Remove highlight from non attachable TileObjects
                    if (attachableTo != null && m_attachmentHighlights.ContainsKey(attachableTo))
                    {
                        m_attachmentHighlights[attachableTo].m_gameObject.SetActive(false);
                    }
                }
            }
        }

        m_objectToHighlightDirty = false;
    }

    /// <summary>
    /// Shows a bobbing marker on every tile whose access-connection value is 3 while an object type
    /// is highlighted. Clearing the highlight destroys the markers once, when the dirty flag is
    /// set.
    /// </summary>
    public void RenderConnectedHighlights(Floor floor)
    {
        if (m_objectToHighlight == null)
        {
            if (m_objectToHighlightConnectionsDirty)
            {
                DestroyConnectedHighlights(floor);
                m_objectToHighlightConnectionsDirty = false;
                return;
            }
        }

        for (int i = 0; i < floor.Size.m_x; i++)
        {
            for (int j = 0; j < floor.Size.m_y; j++)
            {
                if (floor.m_accessConnections[i, j] == 3 && m_objectToHighlight != null)
                {
                    RendererObject rendererObject;
                    if (m_connectedHighlights[i, j] == null)
                    {
                        m_connectedHighlights[i, j] = new RendererObject("Connected slot highlight", "Materials/floor_selection",
                            "ASSET_TEX_TILES", 1, false, true, m_sceneObjectsFolder);
                        rendererObject = m_connectedHighlights[i, j];

                        Vector2[] textureCoords = TileTextureHelper.GetTileTextureCooridnates(484);

                        rendererObject.m_meshData.m_vertices[0] = (-2 * Vector3.right + Vector3.up) * 0.4f;
                        rendererObject.m_meshData.m_vertices[1] = (2 * Vector3.right + Vector3.up) * 0.4f;
                        rendererObject.m_meshData.m_vertices[2] = (-2 * Vector3.right - Vector3.up) * 0.4f;
                        rendererObject.m_meshData.m_vertices[3] = (2 * Vector3.right - Vector3.up) * 0.4f;

                        for (int k = 0; k < 4; k++)
                        {
                            rendererObject.m_meshData.m_texCoords[k] = textureCoords[k];
                            rendererObject.m_meshData.m_vertexColors[k] = UISettings.Instance.COLOR_CONNECTED_ARROWS;
                        }

                        rendererObject.m_meshData.m_indices[0] = 0;
                        rendererObject.m_meshData.m_indices[1] = 1;
                        rendererObject.m_meshData.m_indices[2] = 2;

                        rendererObject.m_meshData.m_indices[3] = 2;
                        rendererObject.m_meshData.m_indices[4] = 1;
                        rendererObject.m_meshData.m_indices[5] = 3;

                        rendererObject.UpdateMesh();

                        rendererObject.m_gameObject.SetActive(true);
                    }
                    else
                    {
                        rendererObject = m_connectedHighlights[i, j];
                        rendererObject.m_gameObject.SetActive(true);
                    }

                    Vector2f rotatedPosition = IsometricCameraUtils.GetRotatedPositionInverse(i, j);
                    Vector3 renderPosition = IsometricUtils.WorldToIsometric(new Vector3(rotatedPosition.m_x, rotatedPosition.m_y, -0.5f));
                    // The bob lifts the marker between 0 and 0.5 units. At m_time 0 the lift is (1
                    // + 0) × 0.25 = 0.25.
                    renderPosition.y += (1.0f + (float)Math.Sin(m_time * 5)) * 0.25f;
                    rendererObject.m_gameObject.transform.localPosition = renderPosition;
                }
                else if (m_connectedHighlights[i, j] != null)
                {
                        m_connectedHighlights[i, j].m_gameObject.SetActive(false);
                }
            }
        }

        m_objectToHighlightConnectionsDirty = false;
    }

    /// <summary>
    /// Creates or reuses the flare renderer for an object. It picks the frame and offsets, then
    /// sets visibility: blinking for IDs at or above AMBULANCE_FLARE, and opacity-scaled and shown
    /// for lower IDs.
    /// </summary>
    private void UpdateLensflare(TileObject tileObject, LightMap2DUnity lightMap, float floorSize)
    {
        RendererObject lensflare;
        var lensflareId = GetLensflareIDForCurrentCameraDirection(tileObject);
        var movePosition = tileObject.m_state.m_movePosition;
        var position = tileObject.m_state.m_moving ? IsometricCameraUtils.GetRotatedPositionInverse(tileObject.m_state.m_movePosition.m_x, tileObject.m_state.m_movePosition.m_y) :
            IsometricCameraUtils.GetRotatedPositionInverse(tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y);

        // High-ID flares are drawn only for objects that are in the moving dictionaries.
        if (!m_movingObjectsBack.ContainsKey(tileObject) && lensflareId >= AMBULANCE_FLARE)
        {
            return;
        }

        // High IDs use the speech-bubble sheet. Lower IDs use the rotor sheet with the lightmap
        // texture.
        if (!m_lensFlares.ContainsKey(tileObject))
        {
            if (lensflareId >= AMBULANCE_FLARE)
            {
                lensflare = new RendererObject(tileObject.Name + "flare", "Materials/walls", "ASSET_TEX_SPEECHBUBBLES", 1, m_sceneObjectsFolder);
            }
            else
            {
                lensflare = new RendererObject(tileObject.Name + "flare", "Materials/walls", "ASSET_TEX_DLC_HELICOPTER_ROTORS", 1, false, true, m_sceneObjectsFolder, lightMap.m_texture);
            }
            
            m_lensFlares[tileObject] = lensflare;
        }
        else
        {
            lensflare = m_lensFlares[tileObject];
        }

        // if not moving clean up the lensflare
        if (GameTimeController.Instance.TimeMultiplier == 0 ||
            GameTimeController.Instance.TimeMultiplierUI == 0 ||
            movePosition.m_x > 9.5f ||
            (tileObject.m_state.m_compositeParent != null && tileObject.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_hidden))
        {
            if (lensflareId >= AMBULANCE_FLARE)
            {
                lensflare.m_gameObject.SetActive(false);
                return;
            }
        }

        float heightOffset = 0.0f;
        float xoffset = 0.0f;

        // Flare 100 on a moving object cycles through frames 101–104. With mult 20 and m_time
        // 0.37, (int)7.4 % 4 = 3 gives 104. When paused, the frame is 101.
        if (lensflareId == 100 && tileObject.m_state.m_moving)
        {
            var mult = tileObject.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_verticalOffset < 0.01f ? 10 : 20;
            lensflareId = 101 + ((GameTimeController.Instance.TimeMultiplier == 0 ||
                                GameTimeController.Instance.TimeMultiplierUI == 0)
                ? 0
                : (int) (m_time*mult)%4);
        }

        // IDs 100–104 take their offsets from the object's camera-rotated orientation. Other IDs
        // take them from the camera rotation.
        if (lensflareId >= 100 && lensflareId <= 104)
        {
            heightOffset = GetRotorHeightOffsetForCurrentCameraDirection(tileObject);
            xoffset = GetRotorXOffsetForCurrentCameraDirection(tileObject);
        }
        else
        {
            heightOffset = GetLensflareHeightOffsetForCurrentCameraDirection(tileObject);
            xoffset = GetLensflareXOffsetForCurrentCameraDirection(tileObject);
        }
        
        // High-ID quads use a half-size of 1.5 × 1.5 and lower IDs 6.77 × 3.385. Only IDs 100–106
        // get lightmap coordinates. The composite's vertical offset is added to the height.
        UpdateLensflare(tileObject.m_state.m_position, position, lensflareId, new Vector2f(xoffset, heightOffset + tileObject.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_verticalOffset), -5.0f, lensflare, lensflareId >= AMBULANCE_FLARE ? new Vector2(1.5f, 1.5f) : new Vector2(6.77f, 3.385f), lensflareId >= 100 && lensflareId <= 106, floorSize);

        if (lensflareId >= AMBULANCE_FLARE)
        {
            // Visibility
            float argument = lensflareId * 3.1415f;
            float val = Mathf.Sin(m_flareTime + argument) * Mathf.Sin(2f * (m_flareTime + argument));
            lensflare.m_gameObject.SetActive(val > 0.5f);
        }
        else
        {
            // Opacity is the fade value times 0.15 for transparent objects, 0.3 for transparent
            // windows, or 1 otherwise, capped at 1.
            float objectTransparency = SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value ? LOGISTICS_OBJECTS_OPACITY : 
                SettingsManager.Instance.m_viewSettings.m_transparentWindows.m_value ? 0.3f : 1.0f;
            lensflare.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", Math.Min(1.0f, tileObject.m_state.m_fadeOpacity*objectTransparency));
            lensflare.m_gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Writes a single flare quad centred on its isometric position. The scale vector gives the
    /// half-size, so a 1.5 × 1.5 scale makes a 3 × 3 quad.
    /// </summary>
    private void UpdateLensflare(Vector2i objectPosition, Vector2f worldPosition, int textureID, Vector2f offset, float zOffset, RendererObject rendererObject, Vector2 scale, bool lightmap = false, float floorSize = 96.0f)
    {
        // High IDs index the 16x16 atlas directly. Lower IDs subtract 100 to index the 2x4 sheet,
        // so ID 103 uses cell 3.
        Vector2[] textureCoords = textureID >= AMBULANCE_FLARE ? TileTextureHelper.GetObjectTextureCooridnates16x16(textureID) : TileTextureHelper.GetObjectTextureCooridnates2x4(textureID - 100);
        Vector3 tempWorld = IsometricUtils.WorldToIsometric(new Vector3(worldPosition.m_x, worldPosition.m_y, zOffset));
        tempWorld.x += offset.m_x * 1.0f;
        tempWorld.y += offset.m_y * 1.0f;

        rendererObject.m_meshData.m_vertices[0] = (Vector3)(scale * (-Vector3.right + Vector3.up));
        rendererObject.m_meshData.m_vertices[1] = (Vector3)(scale * (Vector3.right + Vector3.up));
        rendererObject.m_meshData.m_vertices[2] = (Vector3)(scale * (-Vector3.right - Vector3.up));
        rendererObject.m_meshData.m_vertices[3] = (Vector3)(scale * (Vector3.right - Vector3.up));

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

        // Lightmap coordinates are written only for lit flares. They use the tile position divided
        // by floorSize, with no half-tile centring.
        if (lightmap)
        {
            Vector2 lightPosition = new Vector2(objectPosition.m_x / floorSize, objectPosition.m_y / floorSize);
            for (int i = 0; i < 4; ++i)
            {
                rendererObject.m_meshData.m_texCoordsLightmap[i] = lightPosition;
                rendererObject.m_meshData.m_vertexColors[i] = Color.white;
            }
        }

        rendererObject.m_gameObject.transform.localPosition = tempWorld;
        rendererObject.UpdateMesh();
    }

    /// <summary>
    /// Returns the flare ID configured for the current camera rotation, or 0 when that value is 0
    /// or less. 0 means there is no flare.
    /// </summary>
    private int GetLensflareIDForCurrentCameraDirection(TileObject tileObject)
    {
        switch (Hospital.Instance.m_state.m_rotation)
        {
            case Direction.NW:
                if (tileObject.m_state.m_gameDBObject.Entry.LensflareIDNW > 0)
                {
                    return tileObject.m_state.m_gameDBObject.Entry.LensflareIDNW;
                }
                break;
            case Direction.NE:
                if (tileObject.m_state.m_gameDBObject.Entry.LensflareIDNE > 0)
                {
                    return tileObject.m_state.m_gameDBObject.Entry.LensflareIDNE;
                }
                break;
            case Direction.SE:
                if (tileObject.m_state.m_gameDBObject.Entry.LensflareIDSE > 0)
                {
                    return tileObject.m_state.m_gameDBObject.Entry.LensflareIDSE;
                }
                break;
            case Direction.SW:
                if (tileObject.m_state.m_gameDBObject.Entry.LensflareIDSW > 0)
                {
                    return tileObject.m_state.m_gameDBObject.Entry.LensflareIDSW;
                }
                break;
        }
        return 0;
    }

    /// <summary>
    /// These offsets follow the camera rotation, whereas the rotor variants below follow the
    /// object's camera-rotated orientation.
    /// </summary>
    private float GetLensflareHeightOffsetForCurrentCameraDirection(TileObject tileObject)
    {
        switch (Hospital.Instance.m_state.m_rotation)
        {
            case Direction.NW:
                return tileObject.m_state.m_gameDBObject.Entry.LensflareHeightOffsetNW;
            case Direction.NE:
                return tileObject.m_state.m_gameDBObject.Entry.LensflareHeightOffsetNE;
            case Direction.SE:
                return tileObject.m_state.m_gameDBObject.Entry.LensflareHeightOffsetSE;
            case Direction.SW:
                return tileObject.m_state.m_gameDBObject.Entry.LensflareHeightOffsetSW;
        }

        return 0.0f;
    }

    private float GetLensflareXOffsetForCurrentCameraDirection(TileObject tileObject)
    {
        switch (Hospital.Instance.m_state.m_rotation)
        {
            case Direction.NW:
                return tileObject.m_state.m_gameDBObject.Entry.LensflareXOffsetNW;
            case Direction.NE:
                return tileObject.m_state.m_gameDBObject.Entry.LensflareXOffsetNE;
            case Direction.SE:
                return tileObject.m_state.m_gameDBObject.Entry.LensflareXOffsetSE;
            case Direction.SW:
                return tileObject.m_state.m_gameDBObject.Entry.LensflareXOffsetSW;
        }

        return 0.0f;
    }

    /// <summary>
    /// Uses the same per-direction fields as the lensflare getters but selects them by the object's
    /// rotated facing, so a rotor turns with its vehicle.
    /// </summary>
    private float GetRotorHeightOffsetForCurrentCameraDirection(TileObject tileObject)
    {
        switch (IsometricCameraUtils.GetRotatedDirection(tileObject.m_state.m_orientation))
        {
            case Direction.NW:
                return tileObject.m_state.m_gameDBObject.Entry.LensflareHeightOffsetNW;
            case Direction.NE:
                return tileObject.m_state.m_gameDBObject.Entry.LensflareHeightOffsetNE;
            case Direction.SE:
                return tileObject.m_state.m_gameDBObject.Entry.LensflareHeightOffsetSE;
            case Direction.SW:
                return tileObject.m_state.m_gameDBObject.Entry.LensflareHeightOffsetSW;
        }

        return 0.0f;
    }

    private float GetRotorXOffsetForCurrentCameraDirection(TileObject tileObject)
    {
        switch (IsometricCameraUtils.GetRotatedDirection(tileObject.m_state.m_orientation))
        {
            case Direction.NW:
                return tileObject.m_state.m_gameDBObject.Entry.LensflareXOffsetNW;
            case Direction.NE:
                return tileObject.m_state.m_gameDBObject.Entry.LensflareXOffsetNE;
            case Direction.SE:
                return tileObject.m_state.m_gameDBObject.Entry.LensflareXOffsetSE;
            case Direction.SW:
                return tileObject.m_state.m_gameDBObject.Entry.LensflareXOffsetSW;
        }

        return 0.0f;
    }

    /// <summary>
    /// Deactivates every flare whose object's composite parent compares equal to the given
    /// composite. The entries stay in the dictionary, so UpdateLensflare can show them again.
    /// </summary>
    public void HideLensFlare(CompositeObject compositeObject)
    {
        foreach (KeyValuePair<TileObject, RendererObject> lensFlare in m_lensFlares)
        {
            if (lensFlare.Key.m_state.m_compositeParent == compositeObject)
            {
                lensFlare.Value.m_gameObject.SetActive(false);
            }
        }
    }
    #endregion Private functions
}
