using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AnimTestSceneTests
{
    // J14: the title's anim test button leads, behind the launch check, to the animation test scene,
    // which builds its grid of animated characters from the shipped models and plays them.
    [Fact]
    public void AnimTestSceneBuildsAndAnimatesItsCharacters()
    {
        EngineLoop.Reset();
        Player.SetFolders(new[] { "--persistent-data", Path.Combine(Path.GetTempPath(), "anim-test-" + Path.GetRandomFileName()) });
        Player.RegisterScenes();

        // The title boots (on the process's first visit the launch check asks to quit: the test drives
        // frames on behind it, as BootTests checks).
        EngineLoop.LoadScene("title_screen");
        EngineLoop.RunFrame();

        TitleScreenController title = (TitleScreenController)Object.FindObjectsOfType(typeof(TitleScreenController)).Single();
        int exceptions = EngineLoop.ExceptionCount;
        title.m_animTestButton.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame();
        Assert.Equal("anim_test_scene", EngineLoop.CurrentScene);

        AnimTestSceneController scene = (AnimTestSceneController)Object.FindObjectsOfType(typeof(AnimTestSceneController)).Single();
        FieldInfo initialized = typeof(AnimTestSceneController).GetField("m_initialized", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.True(EngineLoop.RunUntil(() => (bool)initialized.GetValue(scene), 300));

        // Eight walk samples, then an NE and an SW model for each set of the two default controllers.
        IList tests = (IList)typeof(AnimTestSceneController).GetField("m_animModelTests", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scene);
        int sets = Database.Instance.GetEntry<GameDBAnimatedModel8DirController>("FEMALE_DEFAULT").AnimationSets.Length
            + Database.Instance.GetEntry<GameDBAnimatedModel8DirController>("MALE_DEFAULT").AnimationSets.Length;
        Assert.Equal(8 + 2 * sets, tests.Count);

        object first = tests[0];
        Solrelix.AnimModelInstanceData walker = (Solrelix.AnimModelInstanceData)first.GetType().GetField("m_animModelInstanceData").GetValue(first);
        Assert.Equal("AnimatedModels/AnimModels/male_sw_model.xml", walker.m_animModelInstance.m_animModel.m_filename);
        Assert.NotEmpty(walker.m_animModelInstance.m_sortedSliceGeometries);

        float time = walker.m_animationController.getCurrentAnimationTime();
        GLib.Vector2f corner = walker.m_animModelInstance.m_sortedSliceGeometries[0].m_bottomLeft;
        EngineLoop.RunFrames(3);
        Assert.NotEqual(time, walker.m_animationController.getCurrentAnimationTime());
        GLib.Vector2f moved = walker.m_animModelInstance.m_sortedSliceGeometries[0].m_bottomLeft;
        Assert.True(corner.m_x != moved.m_x || corner.m_y != moved.m_y);
        Assert.Equal(exceptions, EngineLoop.ExceptionCount);
    }
}
