// Stand-in for the engine's SceneManager: the named scene is built, by the code registered for it, at the end of the frame.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            EngineLoop.RequestScene(sceneName);
        }
    }
}
