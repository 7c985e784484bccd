/*
 * Renders one character's portrait off-screen. The constructor builds a portrait camera, a render
 * texture and animated-model geometry dressed with that character's face features and colours,
 * placing each slot at its own x position. Update moves from INITIALIZED to RENDERING on its first
 * call. On the second call it copies the render texture into a Texture2D and destroys the camera,
 * render texture and geometry. GetTexture returns the render texture until that copy exists and
 * the copy afterwards, and Destroy releases whatever is left.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class PortraitSlot
{
    enum PortraitSlotState
    {
        INITIALIZED = 0,
        RENDERING,
        RENDERED
    }

    /// <summary>
    /// Slots are laid out along x at -200 minus 2 for each slot created before, so the third slot
    /// (counter 2) sits at -204.
    /// </summary>
    public static readonly float PORTRAIT_POSITON = -200;
    public static readonly float PORTRAIT_SPACING = 2;

    public GLib.EntityIDPointer<GLib.Entity> m_character;

    public GLib.AnimModelInstance m_animModelInstance;

    /// <summary>
    /// Counts the slots constructed. It is incremented at the end of each constructor and read for
    /// the next slot's position.
    /// </summary>
    public static int sm_portraitCounter;
    RenderTexture m_portraitRenderTexture;

    public Texture2D m_portraitTexture;

    public Vector3 m_position;

    RendererObject m_rendererObject;

    public GameObject m_portraitCamera;
    public GLib.Vector2i m_size;
    public bool m_hidden;
    PortraitSlotState m_state;

    public PortraitSlot(GameObject cameraPrefab, GameObject parent, GLib.Vector2i size, GLib.Entity character)
    {
        

        m_size = size;

        m_state = PortraitSlotState.INITIALIZED;

        m_character = character;

       
        m_position = new Vector3(PORTRAIT_POSITON - PortraitSlot.sm_portraitCounter * PORTRAIT_SPACING, 0.0f);
        m_portraitRenderTexture = new RenderTexture(m_size.m_x, m_size.m_y, 16, RenderTextureFormat.ARGB32);
        m_portraitRenderTexture.name = "PortraitRenderTexture" + character.Name;
        m_portraitCamera = GameObject.Instantiate(cameraPrefab);
        m_portraitCamera.transform.SetParent(parent.transform);
        m_portraitCamera.transform.position = new Vector3(PORTRAIT_POSITON - PORTRAIT_SPACING * PortraitSlot.sm_portraitCounter, 0, -20);
        Camera cameraComponent = m_portraitCamera.GetComponent<Camera>();
        cameraComponent.transparencySortMode = TransparencySortMode.Orthographic;
        cameraComponent.targetTexture = m_portraitRenderTexture;
        m_portraitCamera.name = "PortraitCamera" + character.Name;

        // The male model is used when the gender's database ID is GENDER_MALE, and the female
        // model for any other gender.
        m_animModelInstance = new GLib.AnimModelInstance(StreamingAssetManager.GetInstance().GetAnimModel(character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_gender.Entry.DatabaseID.ToString()=="GENDER_MALE" ? "male_portrait_model.xml" : "female_portrait_model.xml"), null);

        Texture texture = StreamingAssetManager.GetInstance().GetAnimatedModelTexture("AnimatedModels/Textures/" + m_animModelInstance.m_animModel.m_textureFilename);
        AnimModelComponent animModel = character.GetComponent<AnimModelComponent>();
        m_rendererObject = AnimatedModelRenderer.CreateRendererObject(AnimatedModelType.PORTRAIT, "PortraitGeometry" + character.Name, texture, parent);

        m_rendererObject.m_gameObject.transform.position = m_position;
        m_rendererObject.m_gameObject.transform.SetParent(parent.transform);

        // Slice offsets are reset before the face features are applied, so nothing carries over
        // from earlier values.
        m_animModelInstance.resetSliceOffsets();
        SetOffsets(animModel.m_state.m_face.m_hair.Entry,m_animModelInstance);
        SetOffsets(animModel.m_state.m_face.m_beard.Entry, m_animModelInstance);
        SetOffsets(animModel.m_state.m_face.m_wrinkles.Entry, m_animModelInstance);
        if(animModel.m_state.m_face.m_nose != null)
        {
            SetOffsets(animModel.m_state.m_face.m_nose.Entry, m_animModelInstance);
        }
        if (animModel.m_state.m_face.m_mouth != null)
        {
            SetOffsets(animModel.m_state.m_face.m_mouth.Entry, m_animModelInstance);
        }
        // Characters with PERK_PIRATE get an eyes slice offset of 5 and no offsets from their eyes
        // or glasses features.
        if (character.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PIRATE") == true)
        {
            m_animModelInstance.setSliceOffset("eyes", new GLib.Vector2f(5, 0));
        }
        else
        {
            SetOffsets(animModel.m_state.m_face.m_eyes.Entry, m_animModelInstance);
            SetOffsets(animModel.m_state.m_face.m_glasses.Entry, m_animModelInstance);
        }
        // Employees get a neck offset of 2 if female and 4 otherwise; all other characters get 0.
        if (character.GetComponent<EmployeeComponent>() != null)
        {
            m_animModelInstance.setSliceOffset("neck", new GLib.Vector2f(character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_gender.Entry == Database.Instance.GetEntry<GameDBGender>("GENDER_FEMALE") ? 2 : 4, 0));
        }
        else
        {
            m_animModelInstance.setSliceOffset("neck", new GLib.Vector2f(0,0));
        }
        // The instance is updated once, after all offsets are set and before CreateGeometry reads
        // it.
        m_animModelInstance.update(null);

        // Employees pass their coat colour for all three clothing colour arguments. Other
        // characters pass their top, coat and pants colours.
        if (character.GetComponent<EmployeeComponent>() != null)
        {
            AnimatedModelRenderer.Instance.CreateGeometry(
                true,
                m_animModelInstance,
                m_rendererObject,
                1,
                30,
                character.GetComponent<AnimModelComponent>().m_state.m_colorHair,
                character.GetComponent<AnimModelComponent>().m_state.m_colorSkin,
                character.GetComponent<AnimModelComponent>().m_state.m_clothes.m_colorClothesCoat,
                character.GetComponent<AnimModelComponent>().m_state.m_clothes.m_colorClothesCoat,
                character.GetComponent<AnimModelComponent>().m_state.m_clothes.m_colorClothesCoat,
                Vector3.one,
                1,
                false,
                null,
                Vector2.zero,
                AnimatedModelRendererFilter.ALL,
                true
                );
        }
        else
        {
            AnimatedModelRenderer.Instance.CreateGeometry(
                true,
                m_animModelInstance,
                m_rendererObject,
                1,
                30,
                character.GetComponent<AnimModelComponent>().m_state.m_colorHair,
                character.GetComponent<AnimModelComponent>().m_state.m_colorSkin,
                character.GetComponent<AnimModelComponent>().m_state.m_clothes.m_colorClothesTop,
                character.GetComponent<AnimModelComponent>().m_state.m_clothes.m_colorClothesCoat,
                character.GetComponent<AnimModelComponent>().m_state.m_clothes.m_colorClothesPants,
                Vector3.one,
                1,
                false,
                null,
                Vector2.zero,
                AnimatedModelRendererFilter.ALL,
                true
                );
        }

        PortraitSlot.sm_portraitCounter++;
    }

    /// <summary>
    /// Sets each listed slice's x offset to the feature's texture ID. A null feature sets nothing.
    /// </summary>
    static void SetOffsets(GameDBFacialFeature feature, GLib.AnimModelInstance animModelInstance)
    {
        if (feature != null)
        {
            foreach (var textureOffset in feature.TextureOffsets)
            {
                animModelInstance.setSliceOffset(textureOffset.SliceID, new GLib.Vector2f(textureOffset.TextureID, 0));
            }
        }
    }

    /// <summary>
    /// Callers get the live render texture before the copy is made and the Texture2D after it.
    /// </summary>
    public Texture GetTexture()
    {
        if (m_portraitRenderTexture != null)
        {
            return m_portraitRenderTexture;
        }
        else
        {
            return m_portraitTexture;
        }
    }

    /// <summary>
    /// Each resource is checked for null, so this works both before and after Update has freed the
    /// camera, render texture and geometry.
    /// </summary>
    public void Destroy()
    {
        if (m_portraitCamera != null)
        {
            GameObject.DestroyImmediate(m_portraitCamera);
        }

        if (m_portraitTexture != null)
        {
            GameObject.DestroyImmediate(m_portraitTexture);
        }

        if (m_portraitRenderTexture != null)
        {
            GameObject.DestroyImmediate(m_portraitRenderTexture);
        }

        if (m_rendererObject != null)
        {
            m_rendererObject.Destroy();
            m_rendererObject = null;
        }
    }

    public void Update()
    {
        // The first update only advances the state, so at least one frame passes with the camera
        // rendering into the texture before its pixels are read.
        if (m_state == PortraitSlotState.INITIALIZED)
        {
            m_state = PortraitSlotState.RENDERING;
        }
        else if (m_state == PortraitSlotState.RENDERING)
        {
            m_portraitTexture = new Texture2D(m_size.m_x, m_size.m_y, TextureFormat.ARGB32, true);
            // ReadPixels copies from the active render texture, so the portrait texture is bound
            // for the read. Apply uploads the copy, and active is reset afterwards.
            RenderTexture.active = m_portraitRenderTexture;
            m_portraitTexture.ReadPixels(new Rect(0, 0, m_size.m_x, m_size.m_y), 0, 0);
            m_portraitTexture.Apply();

            RenderTexture.active = null;

            // Once the pixels are copied, these objects are no longer needed. Nulling them makes
            // GetTexture switch to the copy and lets later Destroy calls skip them; in the
            // RENDERED state further updates do nothing.
            GameObject.DestroyImmediate(m_portraitCamera);
            m_portraitCamera = null;
            GameObject.DestroyImmediate(m_portraitRenderTexture);
            m_portraitRenderTexture = null;
            m_rendererObject.Destroy();
            m_rendererObject = null;

            m_state = PortraitSlotState.RENDERED;
        }
    }
}
