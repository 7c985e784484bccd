using System;
using System.Collections.Generic;
using UnityEngine;

public class PlatformManager {
    public static PlatformManager Instance {
        get {
            return sm_instance;
        }
    }

    // Statistics
    public void SetStat(GameDBStatistic statistic, int value) {
        if (Application.isEditor) {
            return;
        }

#if !UNITY_EDITOR
        if (SteamManager.Initialized) {
            if (!Steamworks.SteamUserStats.SetStat(statistic.PlatformValue, value)) {
                if (!m_errorsReportedForStatistics.Contains(statistic.DatabaseID.ToString())) {
                    int currentValue;
                    Steamworks.SteamUserStats.GetStat(statistic.PlatformValue, out currentValue);
                    Debug.LogWarning("Steamworks: Failed to set stat " + statistic.DatabaseID + ", " + Steamworks.SteamUtils.GetAppID() + " " + currentValue + " -> " + value);
                    m_errorsReportedForStatistics.Add(statistic.DatabaseID.ToString());
                }
            }

            if (!Steamworks.SteamUserStats.StoreStats()) {
                Debug.LogWarning("Steamworks: Failed to store stats");
            }
        }
#endif
    }

    // Achievements
    public bool SetAchievement(GameDBAchievement achievement) {
        if (Application.isEditor) {
            return false;
        }

#if !UNITY_EDITOR
        if (SteamManager.Initialized) {
            if (!Steamworks.SteamUserStats.SetAchievement(achievement.PlatformValue)) {
                Debug.LogWarning("Steamworks: Failed to set achievement " + achievement.DatabaseID + ", " + Steamworks.SteamUtils.GetAppID());
            }

            if (!Steamworks.SteamUserStats.StoreStats()) {
                Debug.LogWarning("Steamworks: Failed to store stats");
                return false;
            }

            return true;
        }
#endif
        return false;
    }

    //Workshop
    public void OpenWorkshopOverlay() {
        SteamWorkshopManager.Instance.OpenWorkshopWebpage();
    }

    public void LoadWorkshopItems() {
        if (SteamManager.Initialized) {
            Debug.Log("Steam manager initialized");
            SteamWorkshopManager.Instance.GetSubscribedItems();
        }
    }

    public void UploadToWorkshop(SteamWorkshopUploadController callbackController, WorkshopCategory workshopCategory, string folderName, string title, string description) {
        SteamWorkshopManager.Instance.CreateWorkshopItem(callbackController, workshopCategory, folderName, title, description);
    }

    //General
    public static bool ReportsAchivements() {
        return true;
    }

    public bool CloudSavesHandledInGame() {
        return true;
    }

    public void SynchronizeSaves() {
#if !UNITY_EDITOR
        if (SteamManager.Initialized) {
            SteamCloudSaveManager.DownloadCloudSaves();
        }
#endif
    }

    public void UpdateCloudSave(string filename) {
#if !UNITY_EDITOR
        SteamCloudSaveManager.UpdateCloudSave(filename);
#endif
    }

    public void AbandonCloudSave(string filename) {
#if !UNITY_EDITOR
        SteamCloudSaveManager.DeleteCloudSave(filename);
#endif
    }

    // Private
    private static readonly PlatformManager sm_instance = new PlatformManager();

    private SteamWorkshopUploadController m_callbackController;

    private List<string> m_errorsReportedForStatistics = new List<string>();
}
