/*
 * Loads and caches the game's runtime assets (textures, animated models, animations, audio clips,
 * UI prefabs and sprites) from the streaming assets folder and Resources, and returns them by key.
 * Outside code sets a request flag, and Update then starts LoadAsync. LoadAsync reads the
 * database, fills the to-load sets from its entries, and loads animations, models, prefabs,
 * textures and audio in that order before marking itself ready. Each to-load set pairs with a
 * dictionary of loaded results, and loaders skip keys already present, so a repeat run only
 * fetches new items. The getters return null for unknown keys, and IsReady and GetLoadingProgress
 * let callers wait for and track the load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class StreamingAssetManager : MonoBehaviour
{
    /// <summary>
    /// Shared instance registered by Start; GetInstance returns null until some instance's Start
    /// has run.
    /// </summary>
    private static StreamingAssetManager sm_instance;

    /// <summary>
    /// Keyed by the path relative to the streaming assets folder that FillAnimModelTexturesToLoad
    /// picked, for example AnimatedModels/Textures/ plus the model's texture filename.
    /// </summary>
    public Dictionary<string, Texture> m_animatedModelTextures;
    /// <summary>
    /// Keyed by the asset's database ID as a string, not by its file path.
    /// </summary>
    public Dictionary<string, Texture> m_textureAssets;
    /// <summary>
    /// Filled by CreatePrefabSprites, keyed by the same database ID string as m_textureAssets.
    /// </summary>
    public Dictionary<string, Sprite> m_sprites;
    /// <summary>
    /// Keyed by the model file name relative to AnimatedModels/AnimModels/.
    /// </summary>
    public Dictionary<string, GLib.AnimModel> m_animModelsIngame;
    /// <summary>
    /// Keyed by the animation name relative to AnimatedModels/Animations/.
    /// </summary>
    public Dictionary<string, GLib.Animation> m_animations;
    /// <summary>
    /// Keyed by the clip path relative to the streaming assets folder.
    /// </summary>
    public Dictionary<string, AudioClip> m_audioClips;
    /// <summary>
    /// Maps a texture file name to the texture asset entry that overrides it, rebuilt at the end of
    /// LoadAsync. This is the only dictionary created at construction; the others stay null until
    /// Start.
    /// </summary>
    public Dictionary<string, GameDBAsset> m_animModelTextureOverrides = new Dictionary<string, GameDBAsset>();

    /// <summary>
    /// Holds the most recent loader coroutine started by Update or ReloadTextures.
    /// </summary>
    public Coroutine loaderCouroutine;
    /// <summary>
    /// Each set holds keys still to fetch, and its loader skips a key once the matching dictionary
    /// has it. The texture and audio sets are kept after loading, so GetLoadingProgress can use
    /// them as totals. The model and animation sets are emptied once their loaders run.
    /// </summary>
    public HashSet<string> m_animModelTexturesToLoad;
    public HashSet<string> m_textureAssetsToLoad;
    public HashSet<string> m_audioClipsToLoad;
    public HashSet<string> m_animatedModelsToLoad;
    public HashSet<string> m_animationsToLoad;

    // prefabs for UI
    public Object m_tooltipDefaultPrefab;
    public Object m_tooltipHeadingIconTextPrefab;
    public Object m_segmentItemSmallPrefab;
    public Object m_segmentItemMediumPrefab;
    public Object m_segmentItemMediumPercentagePrefab;
    public Object m_segmentItemLargePrefab;
    public Object m_segmentItemLargePercentagePrefab;
    public Object m_segmentItemSkillPrefab;
    public Object m_segmentItemPortraitDoctorPrefab;
    public Object m_segmentItemPortraitNursePrefab;
    public Object m_segmentItemObjectButtonNoText;
    public Object m_segmentItemSmallIconTextTextPrefab;
    public Object m_segmentItemPortraitStarsLargePrefab;
    public Object m_segmentItemPortraitStarsMediumPrefab;
    public Object m_segmentItemControlledPatientPortraitPrefab;
    public Object m_segmentPanelHeadingPrefab;
    public Object m_segmentPanelWithSeparatorPrefab;
    public Object m_segmentPanelNoSeparatorPrefab;
    public Object m_prefabCharacterLevelPanelDoctor;
    public Object m_prefabCharacterLevelPanelNurse;
    public Object m_prefabCharacterLevelPanelLabSpecialist;
    public Object m_prefabCharacterLevelPanelJanitor;
    public Object m_tableRowSeparator;
    public Object m_tableItemText;
    public Object m_tableItemIcon;
    public Object m_tableItemIconText;
    public Object m_tableItemIconTextMedium;
    public Object m_tableItemButtonText;
    public Object m_tableItemButtonPortrait;
    public Object m_tableItemStars;
    public Object m_tableItemLevelDoctor;
    public Object m_tableItemEmpty;
    public Object m_tableItemIconButton;
    public Object m_tableScrollbar;
    public Object m_iconSimpleSmall;
    public Object m_textSmallWhite;

    /// <summary>
    /// Morph poses read from fixed XML paths in LoadCoreData and replaced on each LoadAsync run.
    /// </summary>
    public GLib.AnimModelPose m_morphBig;
    public GLib.AnimModelPose m_morphSkinny;



    /// <summary>
    /// Each time outside code sets this, Update starts one LoadAsync run and clears it again.
    /// </summary>
    public bool m_loadRequested;
    /// <summary>
    /// When true, each loaded texture and audio clip is logged.
    /// </summary>
    public bool m_verbose;

    /// <summary>
    /// False until LoadAsync finishes, and false again while a ReloadTextures run is in progress.
    /// </summary>
    private bool m_ready;
    /// <summary>
    /// True only after LoadAudio has gone through every queued clip; each LoadAudio run resets it
    /// first.
    /// </summary>
    public bool m_audioReady;

    //----------------------------------------------------------
    public static StreamingAssetManager GetInstance()
    {
        return sm_instance;
    }

    //----------------------------------------------------------
    public void Start()
    {
        //initialize single instance
        if (sm_instance == null)
        {
            sm_instance = this;
        }
        else if (sm_instance != this)
        {
            // A later duplicate destroys its game object, but Destroy only takes effect at the end
            // of the frame, so the rest of Start still runs on it.
            Destroy(gameObject);
        }

        // Keeps the manager and its caches alive across scene loads.
        DontDestroyOnLoad(gameObject);

        // The caches are created here and not at declaration, so no loader or getter works before
        // Start has run.
        m_animatedModelTextures = new Dictionary<string, Texture>();
        m_textureAssets = new Dictionary<string, Texture>();
        m_sprites = new Dictionary<string, Sprite>();
        m_animModelsIngame = new Dictionary<string, GLib.AnimModel>();
        m_animations = new Dictionary<string, GLib.Animation>();
        m_audioClips = new Dictionary<string, AudioClip>();
        m_animModelTexturesToLoad = new HashSet<string>();
        m_textureAssetsToLoad = new HashSet<string>();
        m_audioClipsToLoad = new HashSet<string>();
        m_animatedModelsToLoad = new HashSet<string>();
        m_animationsToLoad = new HashSet<string>();
    }

    public void Update()
    {
        if (m_loadRequested)
        {
            // The flag is cleared right after starting, so the next frame does not start another
            // run.
            loaderCouroutine = StartCoroutine(LoadAsync());
            m_loadRequested = false;
        }
    }

    /// <summary>
    /// Used by the map editor. m_ready is false until the textures are loaded again.
    /// </summary>
    public void ReloadTextures()
    {
        // Cleared first so callers polling IsReady wait while the old textures are destroyed and
        // rebuilt.
        m_ready = false;
        loaderCouroutine = StartCoroutine(ReloadTexturesCoroutine());
    }

    private IEnumerator ReloadTexturesCoroutine()
    {
        // FIRST CLEAN EVERYTHING UP
        FillAnimModelTexturesToLoad();
        // The model texture list is rebuilt from the cached models first, so it matches the files
        // now on disk. Every cached texture is then destroyed to free its memory and the caches
        // are emptied, which makes LoadTextures reload every key instead of skipping it.
        foreach (var texture in m_animatedModelTextures.Values)
        {
            Destroy(texture);
        }

        m_animatedModelTextures.Clear();

        foreach (var texture in m_textureAssets.Values)
        {
            Destroy(texture);
        }

        m_textureAssets.Clear();

        // Reloads with the current settings, so a changed low-res option takes effect.
        yield return LoadTextures();

        // The editor and UI are refreshed only after all textures exist again, since they look
        // them up through the getters.
        MapEditorController.sm_instance.UpdateAfterTextureReload();
        MapEditorUIController.Instance.Reload();
        IconManager.Instance.LateInit();
        SelectDepartmentIconPanelController.Instance.CreateButtons();
        m_ready = true;
    }

    //----------------------------------------------------------
    public IEnumerator LoadAsync()
    {
        yield return WaitOneFrame();

        // Order matters. LoadCoreData fills the to-load sets. LoadAnimatedModels must come before
        // LoadTextures because it adds the model textures to load. CreatePrefabSprites needs the
        // loaded texture assets.
        yield return LoadCoreData();

        yield return LoadAnimations();
        yield return LoadAnimatedModels();
        yield return LoadPrefabs();
        yield return LoadTextures();
        yield return LoadAudio();

        CreatePrefabSprites();

        SetupAnimatedModelTextureOverrides();

        // Set only after every step has finished; audio readiness is tracked separately in
        // m_audioReady.
        m_ready = true;
    }

    private IEnumerator WaitOneFrame()
    {
        yield return null;
    }

    private IEnumerator LoadCoreData()
    {
        // Database, statistics and achievements are read once. Later runs reuse them but still
        // refresh localisation and rebuild the to-load sets.
        if (!Database.Instance.Loaded)
        {
            Database.Instance.ReadFiles(Application.streamingAssetsPath, false);
            Database.Instance.PostLoad();
            PlayerStatistics.Instance.Load();
            AchievementManager.Instance.Load();
        }

        // A language is taken from the profile only when none is active yet.
        if (StringTable.GetInstance().GetCurrentLanguage() == null)
        {
            StringTable.GetInstance().SwitchLanguage(PlayerProfile.Instance.GetCurrentLanguage());
        }

        Database.Instance.UpdateLocalizedData();

        PlayerProfile.Instance.FillNotificationLevels();

        // Texture kinds are queued by database ID and animated models by file name, while prefab
        // entries are skipped. Any other type throws, which ends the coroutine chain, so m_ready
        // is not set.
        foreach (var asset in Database.Instance.GetEntries<GameDBAsset>())
        {
            switch (asset.Type)
            {
                case AssetType.TEXTURE:
                case AssetType.TEXTURE_OBJECTS:
                case AssetType.TEXTURE_CUSTOM_SPRITE:
                case AssetType.TEXTURE_CUSTOM_PREFAB_SPRITE:
                    m_textureAssetsToLoad.Add(asset.DatabaseID.ToString());
                    break;
                case AssetType.ANIM_MODEL:
                    m_animatedModelsToLoad.Add(asset.File);
                    break;
                case AssetType.PREFAB:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        // Every clip path of every sound event is queued; the set drops paths shared between
        // events.
        foreach (var soundEvent in Database.Instance.GetEntries<GameDBSoundEvent>())
        {
            foreach (var clip in soundEvent.AudioClips)
            {
                m_audioClipsToLoad.Add(clip);
            }
        }

        // Queues the directional models and animations referenced by the 8-direction controllers.
        FillAnimModelsToLoad();

        m_morphBig = new GLib.AnimModelPose("AnimatedModels/AnimModels/Morphs/morph_big.xml");
        m_morphSkinny = new GLib.AnimModelPose("AnimatedModels/AnimModels/Morphs/morph_skinny.xml");

        yield return null;
    }


    /// <summary>
    /// Loads two groups in turn: model textures keyed by relative path, then texture assets keyed
    /// by database ID, skipping keys already cached. Each file becomes a mipmapped ARGB32 texture
    /// with trilinear filtering and clamped wrapping. The coroutine hands control back only after
    /// more than one second of work since the last yield, so loading runs in chunks of about a
    /// second.
    /// </summary>
    public IEnumerator LoadTextures()
    {
        DateTime lastYield = DateTime.Now;
        foreach (var texturePath in m_animModelTexturesToLoad)
        {
            if (!m_animatedModelTextures.ContainsKey(texturePath))
            {
                string finalPath = Path.Combine(Application.streamingAssetsPath, texturePath);

                WWW localFile = null;
                try
                {
                    localFile = new WWW("file:///" + finalPath);
                    // 16x16 is only the initial size; LoadImageIntoTexture resizes the texture to
                    // the image.
                    Texture2D loadedTexture = new Texture2D(16, 16, TextureFormat.ARGB32, true);
                    localFile.LoadImageIntoTexture(loadedTexture);
                    loadedTexture.filterMode = FilterMode.Trilinear;
                    loadedTexture.wrapMode = TextureWrapMode.Clamp;
                    // With low-res textures on, atlas files are halved in both dimensions, so a
                    // 2048x1024 atlas becomes 1024x512. Paths that also contain tiles keep full
                    // size.
                    if (texturePath.Contains("atlas") && !texturePath.Contains("tiles") && SettingsManager.Instance.m_viewSettings.m_lowresTextures.m_value)
                    {
                        TextureScale.Bilinear(loadedTexture, loadedTexture.width / 2, loadedTexture.height / 2);
                    }
                    // With makeNoLongerReadable set to true, Apply uploads the texture and drops
                    // the CPU copy, so its pixels can no longer be read or rescaled afterwards.
                    loadedTexture.Apply(false, true);
                    m_animatedModelTextures[texturePath] = loadedTexture;
                    if (m_verbose)
                    {
                        Debug.Log("LoadTexture DONE " + texturePath);
                    }
                }
                catch (Exception e)
                {
                    // A failed file is logged and left out of the cache, so it does not count
                    // toward progress and is tried again on the next load.
                    Debug.LogError("LoadTexture error " + finalPath + " " + e.Message);
                }

                // Yielding the request waits for it to finish before the loop resumes. If its
                // constructor threw, localFile is null and the wait is a single frame.
                if ((DateTime.Now - lastYield).TotalMilliseconds > 1000)
                {
                    lastYield = DateTime.Now;
                    yield return localFile;
                }
            }
        }

        foreach (var assetID in m_textureAssetsToLoad)
        {
            if (!m_textureAssets.ContainsKey(assetID))
            {
                // Every queued ID comes from this same database, so its entry is looked up
                // directly.
                GameDBAsset textureAsset = Database.Instance.GetEntry<GameDBAsset>(assetID);
                // A file starting with MOD_ROOT resolves against the asset's own RootPath, with
                // the MOD_ROOT/ segment then removed from the combined path. So MOD_ROOT/tex/a.png
                // with root R points at tex/a.png inside R. Any other file resolves under the
                // streaming assets folder.
                string finalPath = textureAsset.File.StartsWith("MOD_ROOT")
                    ? Path.Combine(textureAsset.RootPath, textureAsset.File).Replace("MOD_ROOT/", string.Empty)
                    : Path.Combine(Application.streamingAssetsPath, textureAsset.File);

                // A missing file is only logged; the load is still attempted, and its failure is
                // caught below.
                if (!File.Exists(finalPath))
                {
                    Debug.LogError("Texture doesn't exist: " + finalPath);
                }

                WWW localFile = null;
                try
                {
                    localFile = new WWW("file:///" + finalPath);
                    Texture2D loadedTexture = new Texture2D(16, 16, TextureFormat.ARGB32, true);
                    localFile.LoadImageIntoTexture(loadedTexture);
                    loadedTexture.filterMode = FilterMode.Trilinear;
                    loadedTexture.wrapMode = TextureWrapMode.Clamp;
                    // Here the low-res test checks the full path including its folders, while the
                    // model texture loop checks only the relative key.
                    if (finalPath.Contains("atlas") && !finalPath.Contains("tiles") && SettingsManager.Instance.m_viewSettings.m_lowresTextures.m_value)
                    {
                        TextureScale.Bilinear(loadedTexture, loadedTexture.width / 2, loadedTexture.height / 2);
                    }

                    // When low-res is on, door and helicopter textures are also compressed. This
                    // has to happen before Apply, which makes the texture unreadable.
                    if (textureAsset.File.Contains("doors") || textureAsset.File.Contains("helicopter"))
                    {
                        if (SettingsManager.Instance.m_viewSettings.m_lowresTextures.m_value)
                        {
                            Debug.LogWarning("Compressed texture " + textureAsset.File);
                            loadedTexture.Compress(false);
                        }
                    }

                    loadedTexture.Apply(false, true);
                    m_textureAssets[assetID] = loadedTexture;
                    if (m_verbose)
                    {
                        Debug.Log("LoadTexture DONE " + assetID + " from " + finalPath + " root " + textureAsset.RootPath);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("LoadTexture error " + finalPath + " " + e.Message);
                }

                if ((DateTime.Now - lastYield).TotalMilliseconds > 1000)
                {
                    lastYield = DateTime.Now;
                    yield return localFile;
                }
            }
        }
    }

    /// <summary>
    /// Loads every queued clip not yet cached. Each request spins until isDone, so the frame is
    /// held for every clip. The one-second check only decides when control goes back to Unity.
    /// </summary>
    public IEnumerator LoadAudio()
    {
        m_audioReady = false;
        DateTime lastYield = DateTime.Now;
        foreach (var audioClipPath in m_audioClipsToLoad)
        {

            if (!m_audioClips.ContainsKey(audioClipPath))
            {
                string finalPath = "file://" + Path.Combine(Application.streamingAssetsPath, audioClipPath);

                WWW localFile = new WWW(finalPath);
                do
                {
                } while (!localFile.isDone);

                // Asks for a 2D clip that is fully loaded, not streamed.
                AudioClip clip = localFile.GetAudioClip(false, false);
                m_audioClips[audioClipPath] = clip;
                if (m_verbose)
                {
                    Debug.Log("LoadAudio DONE " + audioClipPath);
                }

                if ((DateTime.Now - lastYield).TotalMilliseconds > 1000)
                {
                    lastYield = DateTime.Now;
                    yield return localFile;
                }
            }
        }

        m_audioReady = true;
    }

    /// <summary>
    /// Builds a 104x104 sprite from the bottom-left corner of each custom prefab sprite texture. If
    /// the texture did not load, the entry still exists, holding a null sprite.
    /// </summary>
    public void CreatePrefabSprites()
    {
        foreach (GameDBAsset asset in Database.Instance.GetEntries<GameDBAsset>())
        {
            if (asset.Type == AssetType.TEXTURE_CUSTOM_PREFAB_SPRITE)
            {
                m_sprites[asset.DatabaseID.ToString()] = CreateSprite(asset.DatabaseID.ToString(), new Rect(0, 0, 104, 104));
            }
        }
    }

    public IEnumerator LoadAnimatedModels()
    {
        // Builds a model from AnimatedModels/AnimModels/ for each queued name not yet cached.
        foreach (var animatedModel in m_animatedModelsToLoad)
        {
            if (!m_animModelsIngame.ContainsKey(animatedModel))
            {
                m_animModelsIngame[animatedModel] = new GLib.AnimModel("AnimatedModels/AnimModels/" + animatedModel, null);
            }
        }
        // Once the queue is emptied, a later run only builds models added after this one. The
        // texture list below is derived from every cached model, so it must come after the models
        // are created.
        m_animatedModelsToLoad.Clear();

        // Also fill the list of textures we need to load
        FillAnimModelTexturesToLoad();

        yield return null;
    }

    public IEnumerator LoadAnimations()
    {
        // Builds each queued animation from AnimatedModels/Animations/ that is not yet cached,
        // then empties the queue.
        foreach (var animation in m_animationsToLoad)
        {
            if (!m_animations.ContainsKey(animation))
            {
                m_animations[animation] = new GLib.Animation("AnimatedModels/Animations/" + animation);
            }
        }
        m_animationsToLoad.Clear();
        yield return null;
    }

    /// <summary>
    /// Loads UI prefabs from Resources by fixed path. A prefab that is not found leaves its field
    /// null, because Resources.Load returns null instead of throwing.
    /// </summary>
    private IEnumerator LoadPrefabs()
    {
        m_segmentItemSmallPrefab = Resources.Load("Prefabs/UI/SegmentItemSmall");
        m_segmentItemMediumPrefab = Resources.Load("Prefabs/UI/SegmentItemMedium");
        m_segmentItemMediumPercentagePrefab = Resources.Load("Prefabs/UI/SegmentItemPercentMedium");
        m_segmentItemLargePrefab = Resources.Load("Prefabs/UI/SegmentItemLarge");
        m_segmentItemLargePercentagePrefab = Resources.Load("Prefabs/UI/SegmentItemPercentLarge");
        m_segmentItemSkillPrefab = Resources.Load("Prefabs/UI/CharacterSkillSegmentPanel");
        m_segmentItemPortraitDoctorPrefab = Resources.Load("Prefabs/UI/CharacterPortraitSegment");
        m_segmentItemPortraitNursePrefab = Resources.Load("Prefabs/UI/CharacterPortraitSegmentNurse");
        m_segmentItemPortraitStarsLargePrefab = Resources.Load("Prefabs/UI/CharacterPortraitSegmentStarsLarge");
        m_segmentItemPortraitStarsMediumPrefab = Resources.Load("Prefabs/UI/CharacterPortraitSegmentStarsMedium");
        m_segmentItemObjectButtonNoText = Resources.Load("Prefabs/UI/ObjectButtonNoText");
        m_segmentItemSmallIconTextTextPrefab = Resources.Load("Prefabs/UI/SegmentItemIconTextText");
        m_segmentItemControlledPatientPortraitPrefab = Resources.Load("Prefabs/UI/ControlledPatientPortraitSegment");
        m_segmentPanelHeadingPrefab = Resources.Load("Prefabs/UI/SegmentPanelHeading");
        m_segmentPanelWithSeparatorPrefab = Resources.Load("Prefabs/UI/SegmentPanelWithSeparator");
        m_segmentPanelNoSeparatorPrefab = Resources.Load("Prefabs/UI/SegmentPanelNoSeparator");
        m_prefabCharacterLevelPanelDoctor = Resources.Load("Prefabs/UI/CharacterLevelSegmentPanelDoctor");
        m_prefabCharacterLevelPanelNurse = Resources.Load("Prefabs/UI/CharacterLevelSegmentPanelNurse");
        m_prefabCharacterLevelPanelLabSpecialist = Resources.Load("Prefabs/UI/CharacterLevelSegmentPanelLabSpecialist");
        m_prefabCharacterLevelPanelJanitor = Resources.Load("Prefabs/UI/CharacterLevelSegmentPanelJanitor");
        m_tableRowSeparator = Resources.Load("Prefabs/UI/TableRowSeparator");
        m_tableItemText = Resources.Load("Prefabs/UI/TableItemText");
        m_tableItemIcon = Resources.Load("Prefabs/UI/TableItemIcon");
        m_tableItemIconText = Resources.Load("Prefabs/UI/TableItemIconText");
        m_tableItemIconTextMedium = Resources.Load("Prefabs/UI/TableItemIconTextMedium");
        m_tableItemButtonText = Resources.Load("Prefabs/UI/TableItemButtonText");
        m_tableItemButtonPortrait = Resources.Load("Prefabs/UI/TableItemButtonPortrait");
        m_tableItemStars = Resources.Load("Prefabs/UI/TableItemStars");
        m_tableItemLevelDoctor = Resources.Load("Prefabs/UI/TableItemLevelDoctor");
        m_tableItemEmpty = Resources.Load("Prefabs/UI/TableItemEmpty");
        m_tableItemIconButton = Resources.Load("Prefabs/UI/TableItemIconButton");
        m_iconSimpleSmall = Resources.Load("Prefabs/UI/IconSimpleSmall");
        m_textSmallWhite = Resources.Load("Prefabs/UI/TextSmallWhite");

        m_tableScrollbar = Resources.Load("Prefabs/UI/TableScrollbarIndicator");
        yield return null;
    }

    /// <summary>
    /// Queues the model files and animation names referenced by every 8-direction controller. The
    /// cardinal and lying models and each animation slot are added only when not null, and the sets
    /// merge names shared across controllers.
    /// </summary>
    private void FillAnimModelsToLoad()
    {
        foreach (var animModelController in Database.Instance.GetEntries<GameDBAnimatedModel8DirController>())
        {
            if (animModelController.ModelS != null)
            {
                m_animatedModelsToLoad.Add(animModelController.ModelS);
            }
            if (animModelController.ModelW != null)
            {
                m_animatedModelsToLoad.Add(animModelController.ModelW);
            }
            if (animModelController.ModelN != null)
            {
                m_animatedModelsToLoad.Add(animModelController.ModelN);
            }
            if (animModelController.ModelE != null)
            {
                m_animatedModelsToLoad.Add(animModelController.ModelE);
            }
            m_animatedModelsToLoad.Add(animModelController.ModelSW);
            m_animatedModelsToLoad.Add(animModelController.ModelNW);
            m_animatedModelsToLoad.Add(animModelController.ModelNE);
            m_animatedModelsToLoad.Add(animModelController.ModelSE);
            if (animModelController.ModelLyingSW != null)
            {
                m_animatedModelsToLoad.Add(animModelController.ModelLyingSW);
            }
            if (animModelController.ModelLyingNW != null)
            {
                m_animatedModelsToLoad.Add(animModelController.ModelLyingNW);
            }
            if (animModelController.ModelLyingNE != null)
            {
                m_animatedModelsToLoad.Add(animModelController.ModelLyingNE);
            }
            if (animModelController.ModelLyingSE != null)
            {
                m_animatedModelsToLoad.Add(animModelController.ModelLyingSE);
            }

            foreach (var animSet in animModelController.AnimationSets)
            {
                if (animSet.AnimS != null)
                {
                    m_animationsToLoad.Add(animSet.AnimS);
                }
                if (animSet.AnimW != null)
                {
                    m_animationsToLoad.Add(animSet.AnimW);
                }
                if (animSet.AnimN != null)
                {
                    m_animationsToLoad.Add(animSet.AnimN);
                }
                if (animSet.AnimE != null)
                {
                    m_animationsToLoad.Add(animSet.AnimE);
                }
                if (animSet.AnimSW != null)
                {
                    m_animationsToLoad.Add(animSet.AnimSW);
                }
                if (animSet.AnimNW != null)
                {
                    m_animationsToLoad.Add(animSet.AnimNW);
                }
                if (animSet.AnimNE != null)
                {
                    m_animationsToLoad.Add(animSet.AnimNE);
                }
                if (animSet.AnimSE != null)
                {
                    m_animationsToLoad.Add(animSet.AnimSE);
                }
                if (animSet.AnimLyingSW != null)
                {
                    m_animationsToLoad.Add(animSet.AnimLyingSW);
                }
                if (animSet.AnimLyingNW != null)
                {
                    m_animationsToLoad.Add(animSet.AnimLyingNW);
                }
                if (animSet.AnimLyingNE != null)
                {
                    m_animationsToLoad.Add(animSet.AnimLyingNE);
                }
                if (animSet.AnimLyingSE != null)
                {
                    m_animationsToLoad.Add(animSet.AnimLyingSE);
                }
            }
        }
    }

    /// <summary>
    /// For each cached model, the texture under AnimatedModels/Textures/ is preferred, with the
    /// Textures/ folder as fallback. The relative path found becomes the key in
    /// m_animatedModelTextures. A texture found in neither folder is logged and not queued, so it
    /// is never loaded.
    /// </summary>
    private void FillAnimModelTexturesToLoad()
    {
        foreach (var animModel in m_animModelsIngame.Values)
        {
            string animModelTexturePath = "AnimatedModels/Textures/" + animModel.m_textureFilename;
            string textureOldPath = "Textures/" + animModel.m_textureFilename;

            var animModelTexturePathFull = Path.Combine(Application.streamingAssetsPath, animModelTexturePath);
            var textureOldPathFull = Path.Combine(Application.streamingAssetsPath, textureOldPath);

            if (File.Exists(animModelTexturePathFull))
            {
                m_animModelTexturesToLoad.Add(animModelTexturePath);
            }
            else if (File.Exists(textureOldPathFull))
            {
                m_animModelTexturesToLoad.Add(textureOldPath);
            }
            else
            {
                Debug.LogError("Texture " + animModel.m_textureFilename + " doesn't exist in either texture location!");
            }
        }
    }

    public bool IsReady()
    {
        return m_ready;
    }

    /// <summary>
    /// Each getter returns null for a key not yet loaded instead of throwing, so callers must check
    /// the result.
    /// </summary>
    public Texture GetAnimatedModelTexture(string texturePath)
    {
        if (!m_animatedModelTextures.ContainsKey(texturePath))
        {
            return null;
        }
        return m_animatedModelTextures[texturePath];
    }

    public Texture GetTextureAsset(string textureID)
    {
        if (!m_textureAssets.ContainsKey(textureID))
        {
            return null;
        }
        return m_textureAssets[textureID];
    }

    public GLib.AnimModel GetAnimModel(string animModelPath)
    {
        if (!m_animModelsIngame.ContainsKey(animModelPath))
        {
            return null;
        }
        return m_animModelsIngame[animModelPath];
    }

    public GLib.Animation GetAnimation(string animationPath)
    {
        if (!m_animations.ContainsKey(animationPath))
        {
            return null;
        }
        return m_animations[animationPath];
    }

    public AudioClip GetAudioClip(string audioClipPath)
    {
        if (!m_audioClips.ContainsKey(audioClipPath))
        {
            return null;
        }
        return m_audioClips[audioClipPath];
    }

    /// <summary>
    /// Makes a sprite covering rect from a loaded texture asset, with its pivot at the bottom-left
    /// and 32 pixels per unit. It returns null and logs an error if the ID is not cached or if
    /// Sprite.Create throws.
    /// </summary>
    public Sprite CreateSprite(string textureAssetID, Rect rect)
    {
        if (m_textureAssets.ContainsKey(textureAssetID))
        {
            Texture2D tex = m_textureAssets[textureAssetID] as Texture2D;
            try
            {
                Sprite returnable = Sprite.Create(tex, rect, new Vector2(0f, 0f), 32);
                return returnable;
            }
            catch
            {
                Debug.LogError("Creating sprite from a texure which is not loaded: " + textureAssetID);
                return null;
            }
        }
        else
        {
            Debug.LogError("Creating sprite from a texure which is not loaded: " + textureAssetID);
            return null;
        }
    }

    /// <summary>
    /// Returns Vector2i with x: loaded, y: total
    /// </summary>
    /// <returns></returns>
    public GLib.Vector2i GetLoadingProgress()
    {
        // Counts loaded textures and clips against queued ones; models and animations are not
        // counted. Failed loads never enter the caches, so loaded can stay below total: 98 of 100
        // if two files fail.
        int loaded = m_animatedModelTextures.Count
                     + m_textureAssets.Count
                     + m_audioClips.Count;
        int total = m_animModelTexturesToLoad.Count
                    + m_textureAssetsToLoad.Count
                    + m_audioClipsToLoad.Count;
        return new GLib.Vector2i(loaded, total);
    }
    /// <summary>
    /// Rebuilt from scratch on each load, so removed overrides disappear. A later entry with the
    /// same texture file replaces an earlier one.
    /// </summary>
    private void SetupAnimatedModelTextureOverrides()
    {
        m_animModelTextureOverrides.Clear();
        if (Database.Instance.GetEntries<GameDBAnimatedModelTextureOverride>() != null)
        {
            foreach (var animatedModelTextureOverrider in
                Database.Instance.GetEntries<GameDBAnimatedModelTextureOverride>())
            {
                m_animModelTextureOverrides[animatedModelTextureOverrider.TextureFile] =
                    animatedModelTextureOverrider.TextureAssetRef.Entry;
            }
        }
    }
}
