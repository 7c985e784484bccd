/*
 * Singleton that owns the running global scripts, drives their updates and answers queries about
 * them. Update advances each script by deltaTime * updateCount and then removes any script that
 * reports idle. OnGlobalEvent and OnShiftStart forward to every script. The objectives of all
 * scripts are addressed as one flat sequence in list order, shared by GetTotalObjectiveCount,
 * GetScriptForObjective and GetObjective. CreateEntityListSave and Load move the scripts through
 * an EntityListSave.
 */
namespace Solrelix
{
    using System.Collections.Generic;

    public class GlobalScriptManager
    {
        public List<GlobalScript> m_scriptEntities;

        public List<GlobalScript> m_scriptEntitiesToDelete;

        /// <summary>
        /// Created once with the class; GetInstance always returns this object.
        /// </summary>
        private static readonly GlobalScriptManager sm_instance = new GlobalScriptManager();

        /**
         * Constructor.
         */
        private GlobalScriptManager()
        {
            m_scriptEntities = new List<GlobalScript>();
            m_scriptEntitiesToDelete = new List<GlobalScript>();
        }
  
        /**
         * Returns a singleton instance.
         */
        public static GlobalScriptManager GetInstance()
        {
            return sm_instance;
        }

        // Add/remove entities

        public void AddScript(GlobalScript script)
        {
            // Duplicates are not checked, so a script added twice is updated twice per Update.
            m_scriptEntities.Add(script);
        }

        public void RemoveScript(GlobalScript script)
        {
            // List.Remove drops only the first occurrence.
            m_scriptEntities.Remove(script);
        }

        public void Update(int updateCount, float deltaTime)
        {
            foreach (GlobalScript script in m_scriptEntities)
            {
                // One call covers all batched updates: 3 updates with a deltaTime of 0.02 arrive
                // as a single 0.06.
                script.ScriptUpdate(deltaTime * updateCount);
                if (script.IsIdle())
                {
                    // Idle scripts are queued and removed after the loop, since removing inside
                    // the foreach would break the enumerator. The delete list is cleared once
                    // the removals are done.
                    m_scriptEntitiesToDelete.Add(script);
                }
            }

            // Delete scripts in idle
            foreach (GlobalScript script in m_scriptEntitiesToDelete)
            {
                m_scriptEntities.Remove(script);
            }
            m_scriptEntitiesToDelete.Clear();
        }

        public void Reset()
        {
            // Only the active list is cleared; m_scriptEntitiesToDelete is already empty between
            // updates because Update clears it.
            m_scriptEntities.Clear();
        }

        public void OnGlobalEvent(GlobalEvent globalEvent)
        {
            // A copy: a script's handler may end the level, which resets the list.
            foreach (GlobalScript script in m_scriptEntities.ToArray())
            {
                script.OnGlobalEvent(globalEvent);
            }
        }

        public EntityListSave CreateEntityListSave()
        {
            EntityListSave el = new EntityListSave();
            foreach (GlobalScript script in m_scriptEntities)
            {
                // Adds one EntitySave per script, in list order.
                el.m_entities.Add(new EntitySave(script));
            }

            return el;
        }

        public void Load(EntityListSave entityListSave)
        {
            // A null save or a null entity list is ignored, and scripts already running are not
            // cleared here.
            if(entityListSave != null && entityListSave.m_entities != null)
            {
                foreach (EntitySave e in entityListSave.m_entities)
                {
                    // Scripts are not added here; this relies on SolrelixEntityFactory.LoadEntity
                    // to register them.
                    SolrelixEntityFactory.LoadEntity(e);
                }
            }
        }

        public int GetTotalObjectiveCount()
        {
            int total = 0;
            foreach (GlobalScript script in m_scriptEntities)
            {
                total += script.m_stateData.m_objectives.Count;
            }
            return total;
        }

        /// <summary>
        /// Walks running totals of objective counts. With scripts holding 2, 0 and 3 objectives,
        /// index 3 passes totals 2 and 2 and stops at 5, returning the third script; an index at or
        /// past the grand total returns null.
        /// </summary>
        public GlobalScript GetScriptForObjective(int index)
        {
            int lastCount = 0;
            foreach (GlobalScript script in m_scriptEntities)
            {
                lastCount += script.m_stateData.m_objectives.Count;
                if (index < lastCount)
                {
                    return script;
                }
            }

            return null;
        }

        public GlobalScript GetScriptForEvent(GameDBEvent gameDbEvent)
        {
            foreach (GlobalScript script in m_scriptEntities)
            {
                // Compares event entries by reference and returns the first script running that
                // event.
                if (script.m_stateData.m_event.Entry == gameDbEvent)
                {
                    return script;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same flat indexing as GetScriptForObjective: with counts 2, 0 and 3, index 3 is
        /// the second objective of the third script. Out-of-range indices, negative ones included,
        /// return null.
        /// </summary>
        public GlobalScriptObjective GetObjective(int index)
        {
            int cur = 0;
            foreach (GlobalScript script in m_scriptEntities)
            {
                foreach (GlobalScriptObjective objective in script.m_stateData.m_objectives)
                {
                    if (cur == index)
                    {
                        return objective;
                    }
                    cur++;
                }
            }

            return null;
        }

        public int GetEventCount()
        {
            int count = 0;
            foreach (GlobalScript script in m_scriptEntities)
            {
                // Scripts with no event entry are not counted; HasLevelScript looks for exactly
                // those scripts.
                if (script.m_stateData.m_event.Entry != null)
                {
                    count++;
                }
            }

            return count;
        }

        public bool HasLevelScript()
        {
            foreach (GlobalScript script in m_scriptEntities)
            {
                if (script.m_stateData.m_event.Entry == null)
                {
                    return true;
                }
            }

            return false;
        }

        public void OnShiftStart(Shift shift)
        {
            foreach(GlobalScript script in m_scriptEntities)
            {
                script.OnShiftStart(shift);
            }
        }

        public bool HasCampaignScript()
        {
            foreach (GlobalScript script in m_scriptEntities)
            {
                if (script.m_stateData.m_campaingLevel)
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasTutorialScript()
        {
            foreach (GlobalScript script in m_scriptEntities)
            {
                if (script.m_stateData.m_tutorialLevel)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
