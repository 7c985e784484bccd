/*
 * A Unity test scene that lays out a grid of animated characters, one per animation, so animations
 * can be inspected side by side. Start requests the streaming-asset load. Update polls until the
 * assets are ready and then runs LateInit once. LateInit builds a floor, a map renderer and the
 * model grid, passing in the names returned by AnimationUsageChecker.FindUnusedAnimations so those
 * models get red labels. After that, each frame updates the floor, renders the map, and advances
 * and draws every on-screen model. The mouse wheel zooms the camera, and Escape returns to the
 * title_screen scene.
 */
using GLib;
using Solrelix;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AnimTestSceneController : MonoBehaviour
{
    /// <summary>
    /// Both stay null until LateInit runs; Update reaches them only after m_initialized is set.
    /// </summary>
    Floor m_floor;
    MapRenderer m_mapRenderer;

    bool m_initialized = false;

    private List<AnimModelTest> m_animModelTests;

    void Start()
    {
        // The list is created here rather than in LateInit, so the per-frame model loop in Update
        // can run over an empty list while the assets are still loading.
        m_animModelTests = new List<AnimModelTest>();

        StreamingAssetManager.GetInstance().m_loadRequested = true;
    }

    void Update()
    {
        // Clear at the start of the frame and Print at the end bracket everything the frame does.
        AllocStats.GetInstance().Clear();

        if (!m_initialized)
        {
            if (StreamingAssetManager.GetInstance().IsReady())
            {
                LateInit();
                m_initialized = true;
            }
        }

        // Checked again rather than put in an else branch, so the frame that runs LateInit also
        // updates and renders the floor.
        if (m_initialized)
        {
            m_floor.Update(GameTimeController.Instance.TimeMultiplier, Time.deltaTime);

            m_mapRenderer.RenderMap();
        }

        float orthSizeDelta = Input.GetAxis("Mouse ScrollWheel");

        // Zooming in stops once orthographicSize is no longer above 3; zooming out has no limit
        // here.
        if (orthSizeDelta > 0.0f && Camera.main.orthographicSize > 3.0f)
        {
            CameraController.sm_instance.ZoomIn();
        }
        else if (orthSizeDelta < 0.0f)
        {
            CameraController.sm_instance.ZoomOut();
        }

        foreach (AnimModelTest animTest in m_animModelTests)
        {
            // Off-screen models skip both the animation update and geometry creation, so their
            // animations pause until they scroll back into view.
            if (!IsInView(animTest))
                continue;

            // The controller is advanced first so that the model instance takes the pose for this
            // frame before its geometry is built.
            animTest.m_animModelInstanceData.m_animationController.update(Time.deltaTime);

            animTest.m_animModelInstanceData.m_animModelInstance.update(animTest.m_animModelInstanceData.m_animationController.getCurrentPose());
 
            AnimatedModelRenderer.Instance.CreateGeometry(
                false,
                animTest.m_animModelInstanceData.m_animModelInstance,
                animTest.m_animModelRendererObject,
                1f,
                animTest.m_scale,
                animTest.m_colorHairHSV,
                animTest.m_colorSkinHSV,
                animTest.m_colorClothesCoat,
                animTest.m_colorClothesTop,
                animTest.m_colorClothesPants,
                Vector3.one,
                1f,
                animTest.m_mirrored,
                null,
                Vector2.zero,
                AnimatedModelRendererFilter.ALL,
                true);
        }
		
		AllocStats.GetInstance().Print();

        if (Input.GetKeyUp(KeyCode.Escape))
        {
            SceneManager.LoadScene("title_screen");
        }
    }

    /// <summary>
    /// Builds a box around the model's isometric position, one unit to each side, two units up and
    /// one unit down, and projects two corners to viewport space. The model counts as visible when
    /// this box overlaps the 0 to 1 viewport square. For example, a bottom-right corner at viewport
    /// x = -0.1 means the whole box lies left of the screen, so the method returns false.
    /// </summary>
    private static bool IsInView(AnimModelTest test)
    {
        Vector3 isoPosition = IsometricUtils.WorldToIsometric(new Vector2(test.m_position.m_x, test.m_position.m_y));

        Vector2 topLeftView = Camera.main.WorldToViewportPoint(isoPosition + Vector3.left + 2.0f * Vector3.up);
        Vector2 botRightView = Camera.main.WorldToViewportPoint(isoPosition + Vector3.right + 1.0f * Vector3.down);

        if (botRightView.x > 0.0f && topLeftView.y > 0.0f && topLeftView.x < 1.0f && botRightView.y < 1.0f)
            return true;

        return false;
    }

    /// <summary>
    /// Order matters: the floor is registered with Hospital before the map renderer is built on it,
    /// and the animated-model renderer is initialised before InitAnimTests creates renderer objects
    /// and before Update starts drawing through AnimatedModelRenderer.Instance.
    /// </summary>
    private void LateInit()
    {
        // The floor is 32 tiles wide; the grid in InitAnimTests wraps once x passes 32 so that it
        // stays within this width.
        m_floor = new Floor(new Vector2i(32, 160), 0);
        Hospital.Instance.AddFloor(m_floor);
        m_mapRenderer = new MapRenderer(m_floor, null);
        m_mapRenderer.Init();
		
		AnimatedModelRenderer.InitInstance();

        m_floor.ComputeTileTextures();

        List<string> unusedAnimations = AnimationUsageChecker.FindUnusedAnimations();
        InitAnimTests(unusedAnimations);
    }

    /// <summary>
    /// Each model gets its own controller with the animation registered under the key "test" plus
    /// the file path. That key is played at once, facing NW, placed at the isometric projection of
    /// the given tile, with a text label half a tile below it.
    /// </summary>
    private AnimModelTest CreateAnimModelTest(string animModelFilename, string animationFilename, Vector2i position, float scale, bool mirrored, bool outline, bool unused)
    {
        AnimModelTest animModelTest = new AnimModelTest();

        AnimModel animModel = new AnimModel(animModelFilename, null);
        GLib.Animation animation = new GLib.Animation(animationFilename);

        Solrelix.AnimModelInstanceData animModelInstanceData = new Solrelix.AnimModelInstanceData(animModel, null, false);

        animModelInstanceData.m_animationController.addAnimation("test" + animationFilename, animation, Direction.NW);
        animModelInstanceData.m_animationController.playAnimation("test" + animationFilename, true, Direction.NW);

        animModelTest.m_animModelInstanceData = animModelInstanceData;

        animModelTest.m_animModelRendererObject = AnimatedModelRenderer.CreateRendererObject(AnimatedModelType.CHARACTER, "AnimTest", null);
        animModelTest.m_animModelRendererObject.m_gameObject.transform.position = IsometricUtils.WorldToIsometric(new Vector3(position.m_x, position.m_y, 0));

        GameObject hairColorText = new GameObject("text" + animationFilename);
        hairColorText.AddComponent<MeshRenderer>();
        hairColorText.AddComponent<TextMesh>();
        hairColorText.GetComponent<TextMesh>().characterSize = 0.075f;
        // The label drops the "AnimatedModels/Animations/" prefix by its length, so every
        // animationFilename passed in must start with that prefix or the label text is cut
        // wrongly.
        hairColorText.GetComponent<TextMesh>().text = animationFilename.Substring("AnimatedModels/Animations/".Length);
        hairColorText.GetComponent<TextMesh>().alignment = TextAlignment.Center;
        // Red marks an animation set whose name FindUnusedAnimations reported.
        hairColorText.GetComponent<TextMesh>().color = unused ? Color.red : Color.black;
        hairColorText.transform.position = IsometricUtils.WorldToIsometric(new Vector3(position.m_x, position.m_y - 0.5f, 0));

        animModelTest.m_scale = scale;
        animModelTest.m_mirrored = mirrored;
        animModelTest.m_position = position;

        foreach (string partType in AnimContentController.ALL_PART_TYPES)
        {
            animModelTest.m_animModelInstanceData.m_animModelInstance.setSliceOffset(partType, new Vector2f(1.0f, 0.0f));
        }

        // Only the hues are random: skin hue is between 0 and 0.05 and hair hue between 0.05 and
        // 0.15. The three clothing colors have zero saturation and value 0.75, so all clothes
        // render the same grey.
        animModelTest.m_colorSkinHSV = new Vector3(Random.Range(0.0f, 0.05f), 0.25f, 0.7f);
        animModelTest.m_colorHairHSV = new Vector3(Random.Range(0.05f, 0.15f), 0.4f, 0.5f);
        animModelTest.m_colorClothesCoat = new Vector3(0.0f, 0.0f, 0.75f);
        animModelTest.m_colorClothesTop = new Vector3(0.0f, 0.0f, 0.75f);
        animModelTest.m_colorClothesPants = new Vector3(0.0f, 0.0f, 0.75f);

        return animModelTest;
    }

    /// <summary>
    /// Row y=0 holds eight fixed walk tests at x=2 to 16. Then each female and male animation set
    /// takes one two-tile column, with its NE animation at posY and its SW animation three tiles
    /// below. After the column at x=32, posX becomes 34, which is greater than 32, so posX resets
    /// to 2 and posY moves down by 6. That gives 16 columns per band.
    /// </summary>
    void InitAnimTests(List<string> unusedanimation)
    {
        m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_sw_model.xml", "AnimatedModels/Animations/anim_walk/m_sw_walk.xml", new Vector2i(2, 0), 7.0f, false, true, false));
        m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_sw_model.xml", "AnimatedModels/Animations/anim_walk/m_sw_walk.xml", new Vector2i(4, 0), 7.0f, true, false, false));
        m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_e_model.xml", "AnimatedModels/Animations/anim_walk/m_e_walk.xml", new Vector2i(6, 0), 7.0f, false, false, false));
        m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_e_model.xml", "AnimatedModels/Animations/anim_walk/m_e_walk.xml", new Vector2i(8, 0), 7.0f, true, false, false));
        m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_ne_model.xml", "AnimatedModels/Animations/anim_walk/m_ne_walk.xml", new Vector2i(10, 0), 7.0f, true, false, false));
        m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_ne_model.xml", "AnimatedModels/Animations/anim_walk/m_ne_walk.xml", new Vector2i(12, 0), 7.0f, false, false, false));
        m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/female_sw_model.xml", "AnimatedModels/Animations/anim_walk/f_sw_walk.xml", new Vector2i(14, 0), 7.0f, false, false, false));
        m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/female_ne_model.xml", "AnimatedModels/Animations/anim_walk/f_ne_walk.xml", new Vector2i(16, 0), 7.0f, true, false, false));

        int posX = 2;
        int posY = 3;

        foreach (GameDBAnimationSet animationSet in Database.Instance.GetEntry<GameDBAnimatedModel8DirController>("FEMALE_DEFAULT").AnimationSets)
        {
            // Matches the set's name against the names returned by FindUnusedAnimations.
            bool unused = unusedanimation.Contains(animationSet.Name);

            // A set with an NE animation uses it and its SW counterpart. Otherwise the lying NE
            // and SW pair is used. A set with neither adds no model but still advances posX,
            // leaving an empty column.
            if (!string.IsNullOrEmpty(animationSet.AnimNE))
            {
                m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/female_ne_model.xml", "AnimatedModels/Animations/" + animationSet.AnimNE, new Vector2i(posX, posY), 7.0f, false, false, unused));
                m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/female_sw_model.xml", "AnimatedModels/Animations/" + animationSet.AnimSW, new Vector2i(posX, posY+3), 7.0f, false, false, unused));
            }
            else if (!string.IsNullOrEmpty(animationSet.AnimLyingNE))
            {
                m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/female_bed_model.xml", "AnimatedModels/Animations/" + animationSet.AnimLyingNE, new Vector2i(posX, posY), 7.0f, false, false, unused));
                m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/female_sw_model.xml", "AnimatedModels/Animations/" + animationSet.AnimLyingSW, new Vector2i(posX, posY + 3), 7.0f, false, false, unused));
            }

            posX += 2;

            if (posX > 32)
            {
                posX = 2;
                posY += 6;
            }
        }

        // Male sets start a fresh band six tiles below the last female band. If the female loop
        // has just wrapped, the band it moved to stays empty.
        posX = 2;
        posY += 6;

        foreach (GameDBAnimationSet animationSet in Database.Instance.GetEntry<GameDBAnimatedModel8DirController>("MALE_DEFAULT").AnimationSets)
        {
            bool unused = unusedanimation.Contains(animationSet.Name);

            if (!string.IsNullOrEmpty(animationSet.AnimNE))
            {
                m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_ne_model.xml", "AnimatedModels/Animations/" + animationSet.AnimNE, new Vector2i(posX, posY), 7.0f, false, false, unused));
                m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_sw_model.xml", "AnimatedModels/Animations/" + animationSet.AnimSW, new Vector2i(posX, posY + 3), 7.0f, false, false, unused));
            }
            else if (!string.IsNullOrEmpty(animationSet.AnimLyingNE))
            {
                m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_bed_model.xml", "AnimatedModels/Animations/" + animationSet.AnimLyingNE, new Vector2i(posX, posY), 7.0f, false, false, unused));
                m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_sw_model.xml", "AnimatedModels/Animations/" + animationSet.AnimLyingSW, new Vector2i(posX, posY + 3), 7.0f, false, false, unused));
            }

            posX += 2;

            if (posX > 32)
            {
                posX = 2;
                posY += 6;
            }
        }
    }
}
