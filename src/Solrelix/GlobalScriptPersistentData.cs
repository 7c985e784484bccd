/*
 * Holds what a global script keeps across updates and saves: its name, tracked patients and
 * objectives, ten float parameters, its current state and time in that state, its event and level
 * pointers, the variation index and the campaign and tutorial flags.
 */
namespace Solrelix
{
    using System.Collections.Generic;
    using GLib;

    public class GlobalScriptPersistentData
    {
        public string m_scriptName;
        public List<EntityIDPointer<Entity>> m_characters;
        public List<GlobalScriptObjective> m_objectives;

        /// <summary>
        /// Fixed at ten slots, read and written by GlobalScript.GetParam and SetParam.
        /// </summary>
        public float[] m_params = new float[10];

        public float m_timeInState = 0f;
        /// <summary>
        /// Null until the first SwitchState, so the event scripts' IsIdle is false before
        /// activation.
        /// </summary>
        public string m_state;

        public GameDBPointer<GameDBEvent> m_event;

        public GameDBPointer<GameDBCampaignLevel> m_currentLevel;

        public int m_variationIndex;

        public bool m_campaingLevel;
        public bool m_tutorialLevel;

        public GlobalScriptPersistentData()
        {
            m_characters = new List<EntityIDPointer<Entity>>();
            m_objectives = new List<GlobalScriptObjective>();
        }
    }
}
