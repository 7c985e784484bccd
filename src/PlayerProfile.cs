/*
 * Keeps the player's campaign progress, notification preferences, language and sandbox settings in
 * memory and persists them through PlayerPrefs. Load fills the campaign maps from the database
 * entries and stored ints, seeds notification defaults and then overlays stored values, and picks
 * a language. Save writes one key per database entry back, so Load must run first to give every
 * entry a map value. Methods that change progress or bulk-reset notifications save at once; the
 * single-notification setters only change memory until some later Save, and SetCurrentLanguage
 * saves its own key.
 */
using System;
using UnityEngine;
using Solrelix;

public class PlayerProfile
{
    public static PlayerProfile Instance {
        get {
            return sm_instance;
        }
    }

    /// <summary>
    /// Called by the constructor; death is on, and free building and unlock-all are off.
    /// </summary>
    public void ResetScenarioConfiguration() {
        m_sandboxHospitalConfiguration = new HospitalConfiguration {
            m_deathEnabled = true,
            m_freeBuilding = false,
            m_unlockAll = false,
        };
    }

    /// <summary>
    /// Only categories without a key get the default, so values already loaded or set by the player
    /// are kept; a colour is stored as the database ID string of its colour entry.
    /// </summary>
    public void FillNotificationLevels() {
        foreach (GameDBNotification gameDBNotification in Database.Instance.GetEntries<GameDBNotification>()) {
            if (!m_notificationLevels.ContainsKey(gameDBNotification.DatabaseID.ToString())) {
                m_notificationLevels.Put(gameDBNotification.DatabaseID.ToString(), gameDBNotification.DefaultMessageLevel);
            }
            if (!m_notificationColors.ContainsKey(gameDBNotification.DatabaseID.ToString())) {
                m_notificationColors.Put(gameDBNotification.DatabaseID.ToString(), gameDBNotification.DefaultColorRef.Entry.DatabaseID.ToString());
            }
        }
    }

    /// <summary>
    /// Levels unlocked by default are forced true whatever is stored; for others a missing
    /// "&lt;ID&gt;_Unlocked" key reads as 0, so the level stays locked.
    /// </summary>
    public void Load() {
        foreach (GameDBCampaignLevel gameDBCampaignLevel in Database.Instance.GetEntries<GameDBCampaignLevel>()) {
            if (gameDBCampaignLevel.UnlockedByDefault) {
                m_campaignLevelsUnlocked.Put(gameDBCampaignLevel.DatabaseID.ToString(), true);
            } else {
                m_campaignLevelsUnlocked.Put(gameDBCampaignLevel.DatabaseID.ToString(), PlayerPrefs.GetInt(gameDBCampaignLevel.DatabaseID + "_Unlocked") > 0);
            }
            m_campaignLevelsFinished.Put(gameDBCampaignLevel.DatabaseID.ToString(), PlayerPrefs.GetInt(gameDBCampaignLevel.DatabaseID + "_Finished") > 0);
        }
        // Defaults go in before the stored overrides, so a notification with no saved preference
        // still gets a level and colour.
        FillNotificationLevels();
        foreach (GameDBNotification gameDBNotification in Database.Instance.GetEntries<GameDBNotification>()) {
            if (PlayerPrefs.HasKey(gameDBNotification.DatabaseID.ToString())) {
                // Save writes the enum name, which is parsed back here; Enum.Parse throws on a
                // string that is not a NotificationLevel name.
                m_notificationLevels.Put(gameDBNotification.DatabaseID.ToString(), (NotificationLevel)Enum.Parse(typeof(NotificationLevel), PlayerPrefs.GetString(gameDBNotification.DatabaseID.ToString())));
            }
            if (PlayerPrefs.HasKey(gameDBNotification.DatabaseID + "Color")) {
                m_notificationColors.Put(gameDBNotification.DatabaseID.ToString(), PlayerPrefs.GetString(gameDBNotification.DatabaseID + "Color"));
            }
        }
        // A stored language wins; otherwise the tweakable default, then "en". Both fallbacks go
        // through SetCurrentLanguage, which stores the value, so the next Load takes the first
        // branch.
        if (PlayerPrefs.HasKey("Language")) {
            m_currentLanguage = PlayerPrefs.GetString("Language");
        } else if (Database.Instance.GetEntry<GameDBTweakableString>("TWEAKABLE_DEFAULT_LANGUAGE_CODE") != null) {
            SetCurrentLanguage(Database.Instance.GetEntry<GameDBTweakableString>("TWEAKABLE_DEFAULT_LANGUAGE_CODE").Value);
        } else {
            SetCurrentLanguage("en");
        }
    }

    public bool IsCampaignLevelUnlocked(GameDBCampaignLevel gameDBCampaignLevel) {
        return m_campaignLevelsUnlocked[gameDBCampaignLevel.DatabaseID.ToString()];
    }

    /// <summary>
    /// Save rewrites every campaign and notification key, not only this level's.
    /// </summary>
    public void UnlockCampaignLevel(GameDBCampaignLevel gameDBCampaignLevel) {
        m_campaignLevelsUnlocked.Put(gameDBCampaignLevel.DatabaseID.ToString(), true);
        Save();
    }

    public bool IsCampaignLevelFinished(GameDBCampaignLevel gameDBCampaignLevel) {
        return m_campaignLevelsFinished[gameDBCampaignLevel.DatabaseID.ToString()];
    }

    public void FinishCampaignLevel(GameDBCampaignLevel gameDBCampaignLevel) {
        m_campaignLevelsFinished.Put(gameDBCampaignLevel.DatabaseID.ToString(), true);
        Save();
    }

    public NotificationLevel GetNotificationLevel(string category) {
        return m_notificationLevels[category];
    }
    /// <summary>
    /// Does not call Save; the change is lost unless another method saves.
    /// </summary>
    public void SetNotificationLevel(string category, NotificationLevel level) {
        m_notificationLevels.Put(category, level);
    }
    /// <summary>
    /// The map holds a database ID string, which is looked up again on each call.
    /// </summary>
    public GameDBNotificationColor GetNotificationColorLevel(string category) {
        return Database.Instance.GetEntry<GameDBNotificationColor>(m_notificationColors[category]);
    }
    public void SetNotificationColorLevel(string category, GameDBNotificationColor level) {
        m_notificationColors.Put(category, level.DatabaseID.ToString());
    }

    /// <summary>
    /// Walks the keys already in the map, so only categories added by FillNotificationLevels or a
    /// setter are changed.
    /// </summary>
    public void SetAllNotificationsToLog() {
        foreach (string cat in m_notificationLevels.m_keys) {
            m_notificationLevels.Put(cat, NotificationLevel.LOG);
        }
        Save();
    }

    /// <summary>
    /// Walks the database entries rather than the map keys, so it also adds categories the map
    /// lacks.
    /// </summary>
    public void RestoreAllNotificationsToDefaults() {
        foreach (GameDBNotification n in Database.Instance.GetEntries<GameDBNotification>()) {
            m_notificationLevels.Put(n.DatabaseID.ToString(), n.DefaultMessageLevel);
        }
        Save();
    }
    public void SetAllNotificationsToDefaultColor() {
        // Keys come from m_notificationLevels, not m_notificationColors, so colours are reset for
        // every category that has a level.
        foreach (string cat in m_notificationLevels.m_keys) {
            m_notificationColors.Put(cat, "NOTIF_COLOR_DEFAULT");
        }
        Save();
    }
    public void RestoreAllNotificationColorsToDefaults() {
        foreach (GameDBNotification n in Database.Instance.GetEntries<GameDBNotification>()) {
            m_notificationColors.Put(n.DatabaseID.ToString(), n.DefaultColorRef.Entry.DatabaseID.ToString());
        }
        Save();
    }

    /// <summary>
    /// The maps start empty; Load has to fill them before the getters or Save read them.
    /// </summary>
    public PlayerProfile() {
        m_campaignLevelsUnlocked = new FakeMap<string, bool>();
        m_campaignLevelsFinished = new FakeMap<string, bool>();
        m_notificationLevels = new FakeMap<string, NotificationLevel>();
        m_notificationColors = new FakeMap<string, string>();
        ResetScenarioConfiguration();
    }

    /// <summary>
    /// Booleans are stored as 1/0 ints, the level as its enum name under the bare ID, and the
    /// colour under ID plus "Color"; PlayerPrefs.Save then flushes everything.
    /// </summary>
    public void Save() {
        foreach (GameDBCampaignLevel gameDBCampaignLevel in Database.Instance.GetEntries<GameDBCampaignLevel>()) {
            SetBool(gameDBCampaignLevel.DatabaseID + "_Unlocked", m_campaignLevelsUnlocked[gameDBCampaignLevel.DatabaseID.ToString()]);
            SetBool(gameDBCampaignLevel.DatabaseID + "_Finished", m_campaignLevelsFinished[gameDBCampaignLevel.DatabaseID.ToString()]);
        }
        foreach (GameDBNotification gameDBNotification in Database.Instance.GetEntries<GameDBNotification>()) {
            PlayerPrefs.SetString(gameDBNotification.DatabaseID.ToString(), m_notificationLevels[gameDBNotification.DatabaseID.ToString()].ToString());
            PlayerPrefs.SetString(gameDBNotification.DatabaseID + "Color", m_notificationColors[gameDBNotification.DatabaseID.ToString()].ToString());
        }
        PlayerPrefs.Save();
    }

    public string GetCurrentLanguage() {
        return m_currentLanguage;
    }

    /// <summary>
    /// Stored and flushed at once, independent of Save.
    /// </summary>
    public void SetCurrentLanguage(string language) {
        m_currentLanguage = language;
        Debug.Log("SetCurrentLanguage " + language);
        PlayerPrefs.SetString("Language", language);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Any positive stored int counts as true; a missing key reads as 0, so false.
    /// </summary>
    public bool GetBool(string ID) {
        return PlayerPrefs.GetInt(ID) > 0;
    }

    public void SetBool(string ID, bool value) {
        PlayerPrefs.SetInt(ID, value ? 1 : 0);
    }

    /// <summary>
    /// Built at type initialisation; nothing is loaded until Load is called.
    /// </summary>
    private static PlayerProfile sm_instance = new PlayerProfile();    

    public FakeMap<string, bool> m_campaignLevelsUnlocked;

    public FakeMap<string, bool> m_campaignLevelsFinished;

    public FakeMap<string, NotificationLevel> m_notificationLevels;

    public FakeMap<string, string> m_notificationColors;

    public GameDBCampaignLevel m_currentLevel;

    public string m_currentSave;

    public string m_currentScenario;

    public bool m_campaingPanel;

    public bool m_sandboxPanel;

    public HospitalConfiguration m_sandboxHospitalConfiguration;

    /// <summary>
    /// Stays "en" until Load or SetCurrentLanguage replaces it.
    /// </summary>
    public string m_currentLanguage = "en";
}
