/*
 * Syncs zip save files between Steam Remote Storage and the maps folder under
 * Application.persistentDataPath. DownloadCloudSaves walks every cloud file and skips names that
 * do not end in "zip" or that contain "/". It overwrites the local copy when that copy is missing,
 * differs in size, or has an older write time than the cloud timestamp. It never deletes local
 * files. UpdateCloudSave uploads one local zip under its bare name, and DeleteCloudSave removes a
 * cloud file. Local paths come from SettingsManager's maps path, and errors are logged, not
 * thrown.
 */
using System;
using System.IO;
using Steamworks;
using UnityEngine;

public class SteamCloudSaveManager : MonoBehaviour {
    public static void DownloadCloudSaves() {
        int fileCount = SteamRemoteStorage.GetFileCount();
        int count = 0;
        // Creates the folder so that a later File.WriteAllBytes does not fail on a missing
        // directory.
        if (!Directory.Exists(GetSaveFolder())) {
            Debug.Log("Save folder didn't exist when loading cloud saves, creating!");
            Directory.CreateDirectory(GetSaveFolder());
        }
        for (int i = 0; i < fileCount; ++i) {
            int fileSize;
            string fileName = SteamRemoteStorage.GetFileNameAndSize(i, out fileSize);
            long timestamp = SteamRemoteStorage.GetFileTimestamp(fileName);
            bool needsDownloading = false;

            string savePath = GetSavePath(fileName);
            // The suffix test ignores case, so "Save.ZIP" passes, while "sub/a.zip" is skipped
            // because it contains a slash.
            if (!fileName.ToLower().EndsWith("zip") || fileName.Contains("/")) {
                continue;
            }
            if (!File.Exists(savePath)) {   // save file doesn't exist locally
                Debug.Log("Local save doesn't exist! " + fileName);
                needsDownloading = true;
            } else {
                FileInfo fileInfo = new FileInfo(savePath);
                long size = fileInfo.Length;
                // A size mismatch forces a download whichever side is newer.
                if (size != fileSize) {
                    Debug.Log("Local save has different size! " + fileName);
                    needsDownloading = true;
                } else {
                    // Converts local write time to Unix seconds for comparison with the cloud
                    // timestamp; both sides are taken in UTC.
                    long timestampLocal = (long)((TimeSpan)(fileInfo.LastWriteTimeUtc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))).TotalSeconds;
                    // Only a strictly older local file is replaced; equal timestamps keep it.
                    if (timestampLocal < timestamp) {
                        Debug.Log("Local save has same size but older timestamp! " + fileName + " " + timestamp + " local " + timestampLocal);
                        needsDownloading = true;
                    }
                }
            }

            if (needsDownloading) {
                try {
                    byte[] fileBytes = new byte[fileSize];
                    int readCount = SteamRemoteStorage.FileRead(fileName, fileBytes, fileSize);
                    // Only a complete read is written to the local save.
                    if (readCount > 0 && readCount == fileSize) {
                        File.WriteAllBytes(savePath, fileBytes);
                        Debug.Log("Downloaded save from Steam Cloud: " + fileName);
                    } else {
                        Debug.LogError("Failed to read save from Steam Cloud: " + fileName);
                    }
                } catch (Exception e) {
                    Debug.LogError(e.Message);
                }
            }
            // Counts each file that passed the name filter, whether or not it was downloaded.
            ++count;
        }
        Debug.Log("Steam Cloud processed files as saved games " + count + "/" + fileCount);
    }

    public static void UpdateCloudSave(string filename) {
        // Non-zip names are refused, matching the download filter.
        if (!filename.ToLower().EndsWith("zip")) {
            Debug.LogError("Skipped steam cloud upload for a non zip file " + filename);
            return;
        }
        try {
            string savePath = GetSavePath(filename);
            byte[] fileBytes = File.ReadAllBytes(savePath);
            bool result = SteamRemoteStorage.FileWrite(filename, fileBytes, fileBytes.Length);
            if (result) {
                Debug.Log("Uploaded save to Steam Cloud: " + filename);
            } else {
                Debug.LogError("Failed to upload save to Steam Cloud: " + filename);
            }
        } catch (Exception e) {
            Debug.LogError(e.Message);
        }
    }

    /// <summary>
    /// Unlike upload, no zip check is made; any name given is deleted.
    /// </summary>
    public static void DeleteCloudSave(string filename) {
        try {
            bool result = SteamRemoteStorage.FileDelete(filename);
            if (result) {
                Debug.Log("Deleted save in Steam Cloud: " + filename);
            } else {
                Debug.LogError("Failed to delete save in Steam Cloud: " + filename);
            }
        } catch (Exception e) {
            Debug.LogError(e.Message);
        }
    }

    private static string GetSaveFolder() {
        return Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_mapsPath);
    }

    private static string GetSavePath(string filename) {
        return Path.Combine(Application.persistentDataPath, Path.Combine(SettingsManager.Instance.m_gameSettings.m_mapsPath, filename));
    }
}
