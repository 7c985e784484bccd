/*
 * Keeps an unlocked flag and a reported flag for each achievement, keyed by the achievement's
 * database ID as a string, stores them in PlayerPrefs and sends unlocks to the platform. Load must
 * run before the other methods, because it creates an entry for every database achievement and the
 * rest read the dictionaries by index, which throws for a missing key. An unlock sets the unlocked
 * flag at once but sets the reported flag only when PlatformManager.SetAchievement returns true,
 * so ForceUnlockedToBeRepoted can retry pending reports later.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementManager
{
    /// <summary>
    /// One shared instance, built when the class is first used; the private constructor keeps
    /// others from being made.
    /// </summary>
    private static readonly AchievementManager sm_instance = new AchievementManager();
    private readonly Dictionary<string, bool> m_achievementsUnlocked;
    private readonly Dictionary<string, bool> m_achievementsReported;

    private AchievementManager()
    {
        m_achievementsUnlocked = new Dictionary<string, bool>();
        m_achievementsReported = new Dictionary<string, bool>();
    }

    public static AchievementManager Instance
    {
        get { return sm_instance; }
    }

    public void Save()
    {
        foreach (GameDBAchievement achievement in Database.Instance.GetEntries<GameDBAchievement>())
        {
            // Writes 1 or 0 under the keys "<id>_UNLOCKED" and "<id>_REPORTED" for every database
            // achievement; the PlayerPrefs.Save call after the loop writes them to storage.
            PlayerPrefs.SetInt(achievement.DatabaseID + "_UNLOCKED", m_achievementsUnlocked[achievement.DatabaseID.ToString()] ? 1 : 0);
            PlayerPrefs.SetInt(achievement.DatabaseID + "_REPORTED", m_achievementsReported[achievement.DatabaseID.ToString()] ? 1 : 0);
        }
        PlayerPrefs.Save();
    }

    public void Load()
    {
        m_achievementsUnlocked.Clear();
        m_achievementsReported.Clear();
        foreach (GameDBAchievement achievement in Database.Instance.GetEntries<GameDBAchievement>())
        {
            string databaseId = achievement.DatabaseID.ToString();
            // The reported key is read only when the unlocked key exists, so a fresh profile gets
            // both flags false.
            if (PlayerPrefs.HasKey(databaseId + "_UNLOCKED"))
            {
                m_achievementsUnlocked[databaseId] = PlayerPrefs.GetInt(databaseId + "_UNLOCKED") > 0;
                m_achievementsReported[databaseId] = PlayerPrefs.GetInt(databaseId + "_REPORTED") > 0;
            }
            else
            {
                m_achievementsUnlocked[databaseId] = false;
                m_achievementsReported[databaseId] = false;
            }
        }
    }

    /// <summary>
    /// Retries the platform report for every unlocked achievement, including ones already reported;
    /// a flag stays as it was when the platform call returns false, and nothing is saved here.
    /// </summary>
    public void ForceUnlockedToBeRepoted()
    {
        foreach (GameDBAchievement achievement in Database.Instance.GetEntries<GameDBAchievement>())
        {
            if (m_achievementsUnlocked[achievement.DatabaseID.ToString()] && PlatformManager.Instance.SetAchievement(achievement))
            {
                m_achievementsReported[achievement.DatabaseID.ToString()] = true;
            }
        }
    }

    public void DEBUG_Reset()
    {
        m_achievementsUnlocked.Clear();
        m_achievementsReported.Clear();
        foreach (GameDBAchievement achievement in Database.Instance.GetEntries<GameDBAchievement>())
        {
            PlayerPrefs.SetInt(achievement.DatabaseID + "_UNLOCKED", 0);
            PlayerPrefs.SetInt(achievement.DatabaseID + "_REPORTED", 0);
            PlayerPrefs.Save();

            m_achievementsUnlocked[achievement.DatabaseID.ToString()] = false;
            m_achievementsReported[achievement.DatabaseID.ToString()] = false;
        }
    }

    public void CheckStatBasedAchievements()
    {
        bool hasUnlockedSomething = false;
        foreach (GameDBAchievement achievement in Database.Instance.GetEntries<GameDBAchievement>())
        {
            if (achievement.StatisticRef != null)
            {
                int statisticValue = PlayerStatistics.Instance.GetStatisticValue((GameDBStatistic)achievement.StatisticRef);
                // Unlocks once the stored threshold is reached or passed, e.g. threshold 10 with
                // statistic 12; already unlocked entries are skipped so they are not reported
                // twice.
                if (achievement.StatisticValue <= statisticValue && !m_achievementsUnlocked[achievement.DatabaseID.ToString()])
                {
                    hasUnlockedSomething = true;
                    m_achievementsUnlocked[achievement.DatabaseID.ToString()] = true;
                    if (PlatformManager.Instance.SetAchievement(achievement))
                    {
                        m_achievementsReported[achievement.DatabaseID.ToString()] = true;
                    }
                }
            }
        }
        // Saves once after the loop, and only if something was unlocked.
        if (hasUnlockedSomething)
        {
            Save();
        }
    }

    public void UnlockCustomAchievement(GameDBAchievement achievement)
    {
        // Already unlocked achievements are ignored, so repeated calls neither report nor save
        // again.
        if (!m_achievementsUnlocked[achievement.DatabaseID.ToString()])
        {
            m_achievementsUnlocked[achievement.DatabaseID.ToString()] = true;
            if (PlatformManager.Instance.SetAchievement(achievement))
            {
                m_achievementsReported[achievement.DatabaseID.ToString()] = true;
            }
            Save();
        }
    }

    public bool IsAchievementUnlocked(GameDBAchievement achievement)
    {
        return m_achievementsUnlocked[achievement.DatabaseID.ToString()];
    }
}
