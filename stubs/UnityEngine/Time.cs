// Stand-in for the engine's Time: the frame loop advances it by a fixed step.
namespace UnityEngine
{
    public static class Time
    {
        internal static float s_deltaTime = EngineLoop.DefaultFrameStep;
        internal static float s_time;

        public static float deltaTime
        {
            get { return s_deltaTime; }
        }
    }
}
