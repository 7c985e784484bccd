/*
 * Keeps one integer counter per database statistic, keyed by its ID and mirrored in PlayerPrefs
 * under the same key. Load rebuilds the counters from the database, using 0 when no key is stored.
 * IncrementStatistic updates a counter, sends analytics events, pushes the value to the platform
 * stat, re-checks achievements and saves all counters.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class PlayerStatistics {

    // Data
    private Dictionary<string, int> m_statistics;

    // Singleton instance
    private static PlayerStatistics sm_instance = new PlayerStatistics();

    public static PlayerStatistics Instance {
        get {
            return sm_instance;
        }
    }

    // Constructor
    private PlayerStatistics() {
        m_statistics = new Dictionary<string, int>();
    }

    /// <summary>
    /// Writes every counter, not only the changed one.
    /// </summary>
    public void Save() {
        foreach (KeyValuePair<string, int> kvp in m_statistics) {
            PlayerPrefs.SetInt(kvp.Key, kvp.Value);
        }
        PlayerPrefs.Save();
    }

    public void Load() {
        // Clearing first drops counters for statistics that are no longer in the database.
        m_statistics.Clear();
        foreach (GameDBStatistic statistic in Database.Instance.GetEntries<GameDBStatistic>()) {
            string statisticID = statistic.DatabaseID.ToString();
            if (PlayerPrefs.HasKey(statisticID)) {
                m_statistics[statisticID] = PlayerPrefs.GetInt(statisticID);
            } else {
                m_statistics[statisticID] = 0;
            }
        }
    }

    public void DEBUG_Reset() {
        m_statistics.Clear();
        foreach (GameDBStatistic statistic in Database.Instance.GetEntries<GameDBStatistic>()) {
            string statisticID = statistic.DatabaseID.ToString();
            PlayerPrefs.SetInt(statisticID, 0);
            m_statistics[statisticID] = 0;
        }
    }

    /// <summary>
    /// IDs without a database entry are ignored. With ReportStep 5 and steps of 1 from 0, a 0 event
    /// is sent first and then events at 5, 10 and so on. With steps of 3, the values run 3, 6, 9,
    /// 12, 15, so only 15 is reported.
    /// </summary>
    public void IncrementStatistic(string statisticID, int value = 1) {
        GameDBStatistic gameDBStatistic = Database.Instance.GetEntry<GameDBStatistic>(statisticID);
        if (gameDBStatistic != null) {
            if (!m_statistics.ContainsKey(statisticID)) {
                m_statistics[statisticID] = value;
                if (gameDBStatistic.ReportStep > 0) {
                    AnalyticsManager.Instance.CreateEvent("game.Statistic", statisticID, 0);    //as it didn't exist before, report it reset to 0
                }
            } else {
                // A counter at zero gets a 0 event before the add, the same as a counter created
                // fresh.
                if (gameDBStatistic.ReportStep > 0 && m_statistics[statisticID] == 0) {
                    AnalyticsManager.Instance.CreateEvent("game.Statistic", statisticID, 0);
                }
                m_statistics[statisticID] = m_statistics[statisticID] + value;
            }
            if (gameDBStatistic.ReportStep > 0 && m_statistics[statisticID] % gameDBStatistic.ReportStep == 0) {
                AnalyticsManager.Instance.CreateEvent("game.Statistic", statisticID, m_statistics[statisticID]);
            }
            if (!String.IsNullOrEmpty(gameDBStatistic.PlatformValue)) {
                PlatformManager.Instance.SetStat(gameDBStatistic, m_statistics[statisticID]);
            }
            // Runs after the counter is updated, so the achievement checks see the new value; Save
            // then persists every counter on each increment.
            AchievementManager.Instance.CheckStatBasedAchievements();
            Save();
        }
    }

    public void LogStatistics() {
        foreach (GameDBStatistic statistic in Database.Instance.GetEntries<GameDBStatistic>()) {
            Debug.Log(statistic.DatabaseID + ": " + m_statistics[statistic.DatabaseID.ToString()]);
        }
    }

    public int GetStatisticValue(GameDBStatistic statistic) {
        // The Dictionary indexer throws KeyNotFoundException when Load never added this ID.
        return m_statistics[statistic.DatabaseID.ToString()];
    }
}
