/*
 * Lists the save or map files, or the mod-like subfolders, of a directory as clickable rows in a
 * scroll view. FillFileList rebuilds the rows in the current sort order and sizes the content to
 * fit them. For zip saves, when the platform handles cloud saves in-game, each row opens the
 * archive, extracts SaveInfo.xml next to it, and reads the metadata. It uses that to show a cloud
 * icon and to tint rows that need addons missing from the database. Clicking a row marks it,
 * copies its name into the file-name field and notifies the registered delegates. A second click
 * on a row whose name is already in the field also calls the list delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using UnityEngine;
using UnityEngine.UI;

public class FileList : MonoBehaviour
{
	public delegate void FileListDelegate(bool allowLoad);

	public delegate void FileSelectedDelegate(string filename, bool allowLoad);

	public enum Sorting
	{
		NAME_ASCENDING,
		TIME_DESCENDING
	}

	public GameObject m_fileLabelPrefab;

	public GameObject m_inputFileName;

	public List<GameObject> m_buttons;

	private FileSelectedDelegate m_fileSelectedDelegate;

	private FileListDelegate m_fileListDelegate;

	/// <summary>
	/// The default order is newest first; FillFileList switches it to name order for prefabs, and
	/// that setting persists.
	/// </summary>
	private Sorting m_sorting = Sorting.TIME_DESCENDING;

	/// <summary>
	/// The row pitch in pixels. The layout code below uses the literal 48 in this role.
	/// </summary>
	private const int SPACING = 48;

	public void SetFileListDelegate(FileListDelegate fileListDelegate)
	{
		m_fileListDelegate = fileListDelegate;
	}

	public void SetFileSelectedDelegate(FileSelectedDelegate fileSelectedDelegate)
	{
		m_fileSelectedDelegate = fileSelectedDelegate;
	}

	public Sorting GetSorting()
	{
		return m_sorting;
	}

	public void SetSorting(Sorting sorting)
	{
		m_sorting = sorting;
	}

	public void ClearFileList()
	{
		if (m_buttons != null)
		{
			for (int i = 0; i < m_buttons.Count; i++)
			{
				// DestroyImmediate removes the old rows at once, and the new list keeps button
				// indices aligned with the rows built next.
				UnityEngine.Object.DestroyImmediate(m_buttons[i]);
			}
		}
		m_buttons = new List<GameObject>();
	}

	private void ClearTempFiles(DirectoryInfo directoryInfo)
	{
		FileInfo[] files = directoryInfo.GetFiles("*.tmp");
		foreach (FileInfo fileInfo in files)
		{
			Debug.LogError("Deleted tmp file, did the zip/unzip process break? " + fileInfo.Name);
			fileInfo.Delete();
		}
	}

	public void FillFileList(string mapPath, bool folders = false, bool prefabs = false)
	{
		if (prefabs)
		{
			m_sorting = Sorting.NAME_ASCENDING;
		}
		ClearFileList();
		int buttonCount = 0;
		try
		{
			// CreateDirectory leaves an existing directory alone. A failure here is only logged,
			// and listing is still attempted.
			if (!File.Exists(mapPath))
			{
				Directory.CreateDirectory(mapPath);
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("Failed to create map directory " + mapPath + ", " + ex.Message);
		}
		try
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(mapPath);
			if (!folders)
			{
				// Leftover .tmp files from an earlier zip or unzip are deleted before listing.
				ClearTempFiles(directoryInfo);
				FileInfo[] files = directoryInfo.GetFiles("*.*");
				// NAME_ASCENDING applies no sort here, leaving the order that GetFiles returns.
				if (m_sorting == Sorting.TIME_DESCENDING)
				{
					// This sorts newest first; equal times compare as 0.
					Array.Sort(files, (FileInfo info1, FileInfo info2) => (info1.LastWriteTimeUtc > info2.LastWriteTimeUtc) ? (-1) : ((info1.LastWriteTimeUtc < info2.LastWriteTimeUtc) ? 1 : 0));
				}
				foreach (FileInfo fileInfo in files)
				{
					// This is a plain suffix test with no dot, so any name ending in xml or zip is
					// listed.
					if (!fileInfo.Name.EndsWith("xml") && !fileInfo.Name.EndsWith("zip"))
					{
						continue;
					}
					// SaveInfo.xml is the metadata file extracted from zips, so it is never shown
					// as a save.
					if (fileInfo.Name != "SaveInfo.xml")
					{
						CreateFileButton(buttonCount, mapPath, fileInfo.Name, fileInfo.LastWriteTime.ToShortDateString() + " " + fileInfo.LastWriteTime.ToShortTimeString());
						buttonCount++;
					}
				}
			}
			else
			{
				DirectoryInfo[] directories = directoryInfo.GetDirectories();
				foreach (DirectoryInfo subdirectory in directories)
				{
					// Matching is case-insensitive. Folders with "language" in the name are
					// skipped. Otherwise, a folder is listed when its name contains "mod" or
					// "test", or when mapPath contains "Scenarios", which is case-sensitive.
					if (subdirectory.Name.ToLower().Contains("language"))
					{
						continue;
					}
					if (subdirectory.Name.ToLower().Contains("mod") || subdirectory.Name.ToLower().Contains("test") || mapPath.Contains("Scenarios"))
					{
						CreateFileButton(buttonCount, mapPath, subdirectory.Name, subdirectory.LastWriteTime.ToShortDateString() + " " + subdirectory.LastWriteTime.ToShortTimeString());
						buttonCount++;
					}
				}
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("Failed to load files, " + ex.Message);
		}
		// The content height is 10 plus 48 per row, so 3 rows give 154; the view then scrolls to
		// the top.
		base.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(400f, 10 + buttonCount * 48);
		if (base.gameObject.GetComponentInParent<ScrollRect>() != null)
		{
			base.gameObject.GetComponentInParent<ScrollRect>().normalizedPosition = new Vector2(0f, 1f);
		}
	}

	private void CreateFileButton(int index, string mapPath, string filename, string date)
	{
		GameObject button = UnityEngine.Object.Instantiate(m_fileLabelPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		button.transform.SetParent(base.gameObject.transform, false);
		button.GetComponent<RectTransform>().pivot = new Vector2(0f, 0f);
		button.GetComponent<RectTransform>().position = new Vector3(0f, 0f, 0f);
		// With a bottom-left pivot, row 0 sits at y -48 and row 2 at -144.
		button.GetComponent<RectTransform>().anchoredPosition = new Vector2(10f, -48 - 48 * index);
		FilePanelController filePanel = button.GetComponent<FilePanelController>();
		filePanel.m_textName.GetComponent<Text>().text = filename;
		filePanel.m_textDate.GetComponent<Text>().text = date;
		filePanel.m_textName.GetComponent<Text>().color = Color.white;
		filePanel.m_textDate.GetComponent<Text>().color = Color.white;
		filePanel.m_selectionMarker.SetActive(false);
		bool saveInfoExtracted = false;
		bool cloudSaveEnabled = false;
		// Metadata is read only for zip files, and only when the platform handles cloud saves
		// in-game; other rows keep white text and no cloud-icon change.
		if (PlatformManager.Instance.CloudSavesHandledInGame() && filename.EndsWith(".zip"))
		{
			string zipPath = Path.Combine(mapPath, filename);
			try
			{
				using (ZipFile zipFile = ZipFile.Read(zipPath))
				{
					foreach (ZipEntry entry in zipFile)
					{
						// Only entries named like SaveInfo.xml whose resolved path stays inside
						// mapPath are extracted.
						if (entry.FileName.Contains("SaveInfo.xml") && IsEntryInsideFolder(mapPath, entry.FileName))
						{
							entry.Extract(mapPath, ExtractExistingFileAction.OverwriteSilently);
							saveInfoExtracted = true;
						}
					}
					string path = Path.Combine(mapPath, "SaveInfo.xml");
					if (saveInfoExtracted && File.Exists(path))
					{
						GameSaveMetadata gameSaveMetadata = SaveLoadPanelController.LoadMetadata(path);
						cloudSaveEnabled = gameSaveMetadata.CloudSaveEnabled;
						// The extracted file is deleted right after it is read, so it never
						// lingers in the listed folder.
						File.Delete(path);
						bool hasMissingAddon = false;
						foreach (string installedAddon in gameSaveMetadata.InstalledAddons)
						{
							// Any installed addon ID not found in the database tints both texts of
							// the row.
							if (Database.Instance.GetEntry<GameDBAddon>(installedAddon) == null)
							{
								hasMissingAddon = true;
							}
						}
						if (hasMissingAddon)
						{
							filePanel.m_textName.GetComponent<Text>().color = new Color(1f, 0.6640625f, 0.59765625f);
							filePanel.m_textDate.GetComponent<Text>().color = new Color(1f, 0.6640625f, 0.59765625f);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Failed to load save info from " + zipPath + " " + ex.Message);
				// An unreadable archive or metadata file turns the row's text red and leaves the
				// cloud icon off.
				filePanel.m_textName.GetComponent<Text>().color = Color.red;
				filePanel.m_textDate.GetComponent<Text>().color = Color.red;
			}
			// The row prefab needs a direct child named CloudIcon.
			GameObject cloudIcon = button.transform.Find("CloudIcon").gameObject;
			cloudIcon.SetActive(cloudSaveEnabled);
		}
		button.GetComponent<Button>().onClick.AddListener(delegate
		{
			// index is a parameter, so each listener keeps its own row's value.
			OnButtonAction(index, true);
		});
		m_buttons.Add(button);
	}

	private static bool IsEntryInsideFolder(string folder, string entryName)
	{
		// Example: folder "saves" resolves to a full path ending "saves/", and an entry
		// "../x/SaveInfo.xml" resolves outside it, so the result is false. The appended separator
		// stops a sibling such as "saves2" from matching.
		string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
		if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
		{
			basePath += Path.DirectorySeparatorChar;
		}
		string fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
		return fullPath.StartsWith(basePath, StringComparison.Ordinal);
	}

	private void Update()
	{
		// This clamps the vertical scroll position to [0, 1] every frame.
		base.gameObject.GetComponentInParent<ScrollRect>().normalizedPosition = new Vector2(0f, Math.Max(Math.Min(base.gameObject.GetComponentInParent<ScrollRect>().normalizedPosition.y, 1f), 0f));
	}

	public void OnButtonAction(int buttonIndex, bool allowLoad)
	{
		foreach (GameObject button in m_buttons)
		{
			button.GetComponent<FilePanelController>().m_selectionMarker.SetActive(false);
		}
		FilePanelController filePanel = m_buttons[buttonIndex].GetComponent<FilePanelController>();
		filePanel.m_selectionMarker.SetActive(true);
		// This check runs before the field is overwritten below, so the first click on a row only
		// fills in its name, and a second click on the same row calls the list delegate. The name
		// is read from the first Text under the row.
		if (m_fileListDelegate != null && m_inputFileName.GetComponent<InputField>().text == m_buttons[buttonIndex].GetComponentInChildren<Text>().text)
		{
			m_fileListDelegate(allowLoad);
		}
		if (m_fileSelectedDelegate != null)
		{
			// The selection callback always receives false for allowLoad.
			m_fileSelectedDelegate(m_buttons[buttonIndex].GetComponentInChildren<Text>().text, false);
		}
		if (m_inputFileName != null)
		{
			m_inputFileName.GetComponent<InputField>().text = m_buttons[buttonIndex].GetComponentInChildren<Text>().text;
		}
		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
	}
}
