using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

#region Info on script
//LevelScriptBenchmark asks people to try and run the benchmark. It waits for two seconds to ensure
//that we get stable FPS and after that adds up each frame it displays, to average FPS over it.
//FPS count is given as an average from all frames by finally dividing the amount of frames ticked,
//by the sum of frames times to get the FPS average
//Parameter 0 is the summed time of the frames rendered since the benchmark started
//Parameter 1 is for the frames we have rendered this launch.
#endregion

namespace Solrelix
{
    /// <summary>
    /// Benchmark level. It waits two seconds for the frame rate to settle, sums the frame times of
    /// the next 60 frames, then shows the average frame rate together with hardware details.
    /// </summary>
    public class LevelScriptBenchmark : GlobalScript
    {
        //A few constants, for how things should work
        private const string STATE_BENCHMARK_WAITING = "STATE_BENCHMARK_WAITING";
        private const string STATE_BENCHMARK_RUNNING = "STATE_BENCHMARK_RUNNING";
        private const string STATE_BENCHMARK_DONE = "STATE_BENCHMARK_DONE";
        /// <summary>
        /// Indexes of the script parameters: summed frame time and counted frames.
        /// </summary>
        private const int PARAM_TIME = 0;
        private const int PARAM_FRAMES = 1;

        public LevelScriptBenchmark()
        {
        }

        public override void Activate()
        {
            //Set the text box
            TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_BENCHMARK", TutorialTextBoxPosition.Default, false);
            //Set the state name so we know the script has been activated
            SwitchState(STATE_BENCHMARK_WAITING);
        }

        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;

            // The first two seconds are excluded from the measurement.
            if (m_stateData.m_state == STATE_BENCHMARK_WAITING && m_stateData.m_timeInState > 2.0f)
            {
                SwitchState(STATE_BENCHMARK_RUNNING);
            }
            else if (m_stateData.m_state == STATE_BENCHMARK_RUNNING)
            {
                // Once 60 frames have been counted, the state switches to done, so the results
                // panel is built only once.
                if(GetParam(PARAM_FRAMES) >= 60)
                {
                    SwitchState(STATE_BENCHMARK_DONE);
                    TutorialController.Instance.ShowTextBox("TUTORIAL_TEXT_BENCHMARK_DONE");
                    TutorialController.Instance.ShowUIElement(TutorialUIElements.BenchmarkPanel);
                    var benchmark_panel = TutorialController.Instance.GetUIElement(TutorialUIElements.BenchmarkPanel);
                    // Average frame rate is 60 frames divided by their summed time. For example,
                    // 60 frames over 1.5 s gives 40 FPS. The 60 must match the frame limit above.
                    float averageFPS = 60 / GetParam(PARAM_TIME);

                    var processor = SystemInfo.processorType;
                    var processor_threads = SystemInfo.processorCount;
                    var system_memory = SystemInfo.systemMemorySize;
                    var gpu_memory = SystemInfo.graphicsMemorySize;

                    benchmark_panel.GetComponentInChildren<Text>().text = "Average FPS: " + averageFPS + 
                        "\n\nHardware - CPU: " + processor + "("+ processor_threads +"threads)" + 
                        "\nRAM " + system_memory + " MB" + "\nGPU " + SystemInfo.graphicsDeviceName + " (memory "+ gpu_memory +"MB)"+ 
                        "\n\nOS: " + SystemInfo.operatingSystem + "\n\nDisplay size: " + Screen.width + " x " + Screen.height + 
                        "\n\nLow res textures: " + SettingsManager.Instance.m_viewSettings.m_lowresTextures.m_value;
                }
                else
                {
                    //Increment times when the level has rendered
                    SetParam(PARAM_FRAMES, GetParam(PARAM_FRAMES) + 1);
                    //Add up the time passed since the last frame
                    SetParam(PARAM_TIME, GetParam(PARAM_TIME) + Time.deltaTime);
                    
                }
            }
        }

        /// <summary>
        /// Never idle, so the benchmark script stays active for the whole level.
        /// </summary>
        public override bool IsIdle()
        {
            return false;
        }

        public override void OnGlobalEvent(GlobalEvent globalEvent)
        {
            switch (globalEvent.m_eventType)
            {
                //When next text is clicked, switch back to main menu
                case GlobalEventType.TUTORIAL_CLICKED_NEXT:
                    //Close in game UI, because we are heading to main menu
                    InGameMenuController.Instance.Destroy();
                    // Clicking next in any state, including while the benchmark is still running,
                    // leaves the benchmark and returns to the title screen.
                    SceneManager.LoadScene("title_screen");
                    break;
            }
        }
    }
}
