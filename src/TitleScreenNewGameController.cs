/*
 * Drives the new-game panel of the title screen. The category buttons fill the child MapList with
 * campaign, sandbox, scenario or DLC entries and highlight one tab. The MapList then calls back
 * through one of two delegates, one for a built-in level and one for a scenario folder. Each
 * callback fills the description text and preview image and records the choice in m_selectedLevel
 * or m_scenarioFolder, which the start button reads to set up PlayerProfile and load the main
 * scene. The sandbox checkboxes toggle flags on PlayerProfile's sandbox configuration, and Update
 * redraws their icons each frame from those flags. All listeners and delegates are attached in
 * Start, so the panel needs Start to have run before use.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using UnityEngine.SceneManagement;
using System.IO;
using Ionic.Zip;

public class TitleScreenNewGameController : MonoBehaviour
{
	public GameObject m_campaignButton;
	public GameObject m_sandboxButton;
	public GameObject m_scenariosButton;
    public GameObject m_dlcButton;
    public GameObject m_campaignButtonHighlight;
	public GameObject m_sandboxButtonHighlight;
	public GameObject m_scenariosButtonHighlight;
    public GameObject m_dlcButtonHighlight;
    public GameObject m_textLevelDescription;
	public GameObject m_rawImageLevelPreview;
	public GameObject m_sandboxOptionsPanel;
	public GameObject m_configurationDeathButton;
	public GameObject m_configurationAllUnlockedButton;
	public GameObject m_configurationFreeBuildingButton;
	public GameObject m_sandboxOptionsCover;
	public GameObject m_textFinished;
	public GameObject m_closeButton;
	public GameObject m_startButton;
	
	/// <summary>
	/// Texture currently shown in the preview; it is released before each replacement, by
	/// Resources.UnloadAsset or DestroyImmediate depending on m_isTexturePreviewAsset.
	/// </summary>
	Texture2D m_texturePreview;
	/// <summary>
	/// True when m_texturePreview came from Resources.Load, false when it was built here from a
	/// preview.png file; it picks the release call, since a loaded asset and a texture created at
	/// runtime are freed differently.
	/// </summary>
	bool m_isTexturePreviewAsset;
	/// <summary>
	/// Set when a built-in level is chosen and set to null when a scenario folder is chosen, so the
	/// start button takes the level path only when a level was the latest choice.
	/// </summary>
	GameDBPointer<GameDBCampaignLevel>  m_selectedLevel;
	/// <summary>
	/// Folder of the picked scenario; for SCENARIO entries it is rebased under
	/// persistentDataPath/Scenarios. It is not cleared when a level is picked, but the start button
	/// checks m_selectedLevel first.
	/// </summary>
	string m_scenarioFolder;
	LevelCategory m_scenarioCategory;

	public void Start()
	{
		m_campaignButton.GetComponent<Button>().onClick.AddListener(OnButtonCampaignClicked);
		// The sandbox tab turns the options cover off so the checkboxes can be used, and it
		// selects entry 0 without checking the count, unlike the scenario and DLC tabs.
		m_sandboxButton.GetComponent<Button>().onClick.AddListener(() => 
		{
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
			GetComponentInChildren<MapList>().FillList(LevelCategory.SANDBOX);
			GetComponentInChildren<MapList>().OnButtonAction(0);
			m_sandboxOptionsCover.SetActive(false);
			m_campaignButtonHighlight.SetActive(false);
			m_sandboxButtonHighlight.SetActive(true);
			m_scenariosButtonHighlight.SetActive(false);
			m_dlcButtonHighlight.SetActive(false);
		});
		m_scenariosButton.GetComponent<Button>().onClick.AddListener(() => 
		{
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
			GetComponentInChildren<MapList>().FillList(LevelCategory.SCENARIO);
			m_sandboxOptionsCover.SetActive(false);
			m_campaignButtonHighlight.SetActive(false);
			m_sandboxButtonHighlight.SetActive(false);
			m_scenariosButtonHighlight.SetActive(true);
			m_dlcButtonHighlight.SetActive(false);
			// The user scenario list can be empty; then the info elements are hidden instead of
			// selecting entry 0.
			if (GetComponentInChildren<MapList>().GetButtonCount() > 0)
			{
				GetComponentInChildren<MapList>().OnButtonAction(0);
			}
			else
			{
				EnableInfoElements(false);
			}
		});
        m_dlcButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            // The DLC tab opens only if at least one of four DLC tweakable entries exists in the
            // database; Update runs the same test to grey the button text otherwise.
            bool dlcAvailable = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null
                || Database.Instance.GetEntry<GameDBTweakableInt>("DLC_INFECTIOUS_DISEASES_ENABLED") != null
                || Database.Instance.GetEntry<GameDBTweakableInt>("DLC_TRAUMATOLOGY_ENABLED") != null
                || Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
            if (dlcAvailable)
            {
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
                GetComponentInChildren<MapList>().FillList(LevelCategory.DLC_CAMPAIGN);
                // Like the campaign tab, DLC covers the sandbox options and resets them to no
                // unlocks, no free building and deaths on.
                m_sandboxOptionsCover.SetActive(true);
                PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_unlockAll = false;
                PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_freeBuilding = false;
                PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_deathEnabled = true;
                m_campaignButtonHighlight.SetActive(false);
                m_sandboxButtonHighlight.SetActive(false);
                m_scenariosButtonHighlight.SetActive(false);
                m_dlcButtonHighlight.SetActive(true);
                if (GetComponentInChildren<MapList>().GetButtonCount() > 0)
                {
                    GetComponentInChildren<MapList>().OnButtonAction(0);
                }
                else
                {
                    EnableInfoElements(false);
                }
            }
            else
            {
                // With no DLC entry present the click only plays a refusal sound and leaves the
                // current tab and selection as they were.
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
            }
        });

		m_closeButton.GetComponent<Button>().onClick.AddListener(() => 
		{
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
			gameObject.SetActive(false);
		});
        
		
		UIManager.UpdateFont(m_campaignButton);
		UIManager.UpdateFont(m_sandboxButton);
		UIManager.UpdateFont(m_scenariosButton);
		UIManager.UpdateFont(m_dlcButton);
		
		// Called by MapList when a built-in level is picked: shows its localized description,
		// swaps in its preview from Resources under UI/, and shows the finished marker from the
		// player profile.
		GetComponentInChildren<MapList>().SetLevelSelectedtDelegate((GameDBCampaignLevel level) => {
			EnableInfoElements(true);
			m_selectedLevel = level;
			m_textLevelDescription.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(level.DescriptionLocID);
			
			// The old preview is detached from the RawImage before it is released, so the image
			// never refers to a freed texture.
			if(m_texturePreview != null)
			{
				m_rawImageLevelPreview.GetComponent<RawImage>().texture = null;
				if(m_isTexturePreviewAsset)
				{
					Resources.UnloadAsset(m_texturePreview);
				}
				else
				{
					DestroyImmediate(m_texturePreview);
				}
			}
			// Resources.Load gives null when no texture exists at that path; the preview object is
			// then hidden, and the null texture skips the release step on the next swap.
			m_texturePreview = Resources.Load("UI/" + level.PreviewTexture, typeof(Texture2D)) as Texture2D;
			m_isTexturePreviewAsset = true;
			if(m_texturePreview != null) 
			{
				// Height is kept and width follows the texture's aspect: with a rect 300 high and
				// a 640 by 480 texture, the width becomes 300*640/480 = 400.
				m_rawImageLevelPreview.GetComponent<RawImage>().texture = m_texturePreview;
				
				// We need to do this since level previews are not the same size
				m_rawImageLevelPreview.GetComponent<RectTransform>().sizeDelta = new Vector2(m_rawImageLevelPreview.GetComponent<RectTransform>().sizeDelta.y * m_texturePreview.width / m_texturePreview.height, m_rawImageLevelPreview.GetComponent<RectTransform>().sizeDelta.y);
				
				m_rawImageLevelPreview.SetActive(true);
			} 
			else 
			{
				m_rawImageLevelPreview.SetActive(false);
			}
			m_textFinished.SetActive(PlayerProfile.Instance.IsCampaignLevelFinished(level));
		});
		// Called by MapList when a scenario folder is picked; nulling m_selectedLevel sends the
		// start button down the scenario path.
		GetComponentInChildren<MapList>().SetFolderSelectedDelegate((string scenarioFolder, LevelCategory scenarioCategory) => {
			EnableInfoElements(true);
			m_selectedLevel = null;
			m_scenarioFolder = scenarioFolder;
			m_scenarioCategory = scenarioCategory;
			
			// Other categories pass a folder path that is used as given; only user scenarios
			// arrive as names that are resolved under persistentDataPath/Scenarios.
			if(m_scenarioCategory == LevelCategory.SCENARIO)
			{
				m_scenarioFolder = Path.Combine(Application.persistentDataPath, Path.Combine("Scenarios", m_scenarioFolder));
			}
			
			string metadataFile = Path.Combine(m_scenarioFolder, "ScenarioInfo.xml");
			// Without ScenarioInfo.xml the description text keeps its previous contents and only
			// the preview is refreshed.
			if(File.Exists(metadataFile))
			{
				UserCreatedScenario metadata = MapList.LoadScenarioMetadata(metadataFile);
				string zipFile = Path.Combine(m_scenarioFolder, "Scenario.zip");
				if(File.Exists(zipFile))
				{
					// SaveInfo.xml is extracted from Scenario.zip into the folder, overwriting any
					// earlier copy, so the addon check below reads the archive's version; entries
					// whose path would resolve outside the folder are skipped.
					using (ZipFile zip = ZipFile.Read(zipFile)) 
					{
						foreach (ZipEntry e in zip) 
						{
							if(e.FileName.Contains("SaveInfo.xml") && IsEntryInsideFolder(e, m_scenarioFolder))
							{
								e.Extract(m_scenarioFolder, ExtractExistingFileAction.OverwriteSilently);
							}
						}
					}
				}
				// Check if scenario has addons installed
				GameSaveMetadata saveMetadata = null;
				string saveMetadataFile = Path.Combine(m_scenarioFolder, "SaveInfo.xml");
				if (File.Exists(saveMetadataFile))
				{
					saveMetadata = SaveLoadPanelController.LoadMetadata(saveMetadataFile);
				}
				// When the save lists addons, the description gets a localized header and then
				// each addon: installed ones by their localized name, missing ones by raw name
				// inside a color tag with a not-installed note.
				if(saveMetadata != null && saveMetadata.InstalledAddons != null && saveMetadata.InstalledAddons.Count > 0)
				{
					StringBuilder sb = new StringBuilder();
					sb.Append(metadata.Name);
					sb.Append("\n\n");
					sb.Append(metadata.Description);
					sb.Append("\n\n");
					sb.Append(StringTable.GetInstance().GetLocalizedText("SAVED_WITH_ADDONS"));
					sb.Append(" ");
					int j = 0;
					foreach(string addonName in saveMetadata.InstalledAddons)
					{
						if (Database.Instance.GetEntry<GameDBAddon>(addonName) == null)
						{
							sb.Append("<color=#ffaa99>");
							sb.Append(addonName);
							sb.Append(" ");
							sb.Append(StringTable.GetInstance().GetLocalizedText("ADDON_NOT_INSTALLED"));
							sb.Append("</color>");
						}
						else
						{
							sb.Append(StringTable.GetInstance().GetLocalizedText(addonName));
						}
						
						// DLC entries go on their own line
						if(addonName.ToLower().Contains("dlc"))
						{
							sb.Append("\n");
						}
						else if(j != saveMetadata.InstalledAddons.Count - 1)
						{
							sb.Append(", ");
						}
						j++;
					}
					m_textLevelDescription.GetComponentInChildren<Text>().text = sb.ToString();
				}
				else
				{
					m_textLevelDescription.GetComponentInChildren<Text>().text = metadata.Name + "\n\n" + metadata.Description;
				}
			}
			
			string imageFile = Path.Combine(m_scenarioFolder, "preview.png");
			// The previous preview is released before a new one is sought, whether or not a new
			// image is found.
			if(m_texturePreview != null)
			{
				m_rawImageLevelPreview.GetComponent<RawImage>().texture = null;
				if(m_isTexturePreviewAsset)
				{
					Resources.UnloadAsset(m_texturePreview);
				}
				else
				{
					DestroyImmediate(m_texturePreview);
				}
			}
			// If preview.png is not on disk, every zip entry whose name contains png and stays
			// inside the folder is extracted, and the file is then checked again.
			if(!File.Exists(imageFile))
			{
				string zipFile = Path.Combine(m_scenarioFolder, "Scenario.zip");
				if(File.Exists(zipFile))
				{
					using (ZipFile zip = ZipFile.Read(zipFile)) 
					{
						foreach (ZipEntry e in zip) 
						{
							if(e.FileName.Contains("png") && IsEntryInsideFolder(e, m_scenarioFolder))
							{
								e.Extract(m_scenarioFolder, ExtractExistingFileAction.OverwriteSilently);
							}
						}
					}
				}
			}
			if(File.Exists(imageFile))
			{
				WWW imageWWW = new WWW("file://" + imageFile);
				while( !imageWWW.isDone){;}
				Texture2D texture = new Texture2D(16, 16, TextureFormat.ARGB32, true);
				imageWWW.LoadImageIntoTexture(texture);
				texture.filterMode = FilterMode.Trilinear;
				texture.wrapMode = TextureWrapMode.Clamp;
				
				m_texturePreview = texture;
				// Marked as a runtime texture so the next swap frees it with DestroyImmediate
				// instead of UnloadAsset.
				m_isTexturePreviewAsset = false;
				m_rawImageLevelPreview.GetComponent<RawImage>().texture = m_texturePreview;
				UpdatePreviewSize(m_texturePreview);
				m_rawImageLevelPreview.SetActive(true);
			}
			else
			{
				m_rawImageLevelPreview.SetActive(false);
			}
			// The finished marker is always hidden for scenarios.
			m_textFinished.SetActive(false);
		});
		
		// These toggles flip PlayerProfile flags directly; the checkbox icons follow in
		// UpdateButtons on the next frame.
		m_configurationDeathButton.GetComponentInChildren< Button >().onClick.AddListener(() => 
		{
			PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_deathEnabled = ! PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_deathEnabled;
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
		});
		m_configurationAllUnlockedButton.GetComponentInChildren< Button >().onClick.AddListener(() => 
		{
			PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_unlockAll = ! PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_unlockAll;
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
		});
		m_configurationFreeBuildingButton.GetComponentInChildren< Button >().onClick.AddListener(() => 
		{
			PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_freeBuilding = ! PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_freeBuilding;
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
		});
		// Start prefers a chosen built-in level and otherwise uses the scenario folder; if neither
		// is set, the click does nothing.
		m_startButton.GetComponentInChildren< Button >().onClick.AddListener(() =>
		{
			if (m_selectedLevel != null)
			{
				// The level is looked up again in the database by its ID, not taken from the
				// stored pointer.
				PlayerProfile.Instance.m_currentLevel = Database.Instance.GetEntry < GameDBCampaignLevel > (m_selectedLevel.Entry.DatabaseID);

				// Levels that do not use a scenario configuration get the profile's scenario
				// configuration reset before the scene loads.
				if(!PlayerProfile.Instance.m_currentLevel.UseScenarioConfiguration)
				{
					PlayerProfile.Instance.ResetScenarioConfiguration();
				}

				StreamingAssetManager.GetInstance().m_loadRequested = true;
				UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP");
				SceneManager.LoadScene("main_scene_default");
			}
			else if(!string.IsNullOrEmpty(m_scenarioFolder))
			{
				// The scenario is passed as the path to its Scenario.zip, and the current level
				// and save are set to null.
				PlayerProfile.Instance.m_currentScenario = Path.Combine(m_scenarioFolder, "Scenario.zip");
				PlayerProfile.Instance.m_currentLevel = null;
				PlayerProfile.Instance.m_currentSave = null;
				StreamingAssetManager.GetInstance().m_loadRequested = true;
				SceneManager.LoadScene("main_scene_default");
			}
		});
		
		// The panel opens on the campaign tab with its first entry selected; unlike
		// OnButtonCampaignClicked, this plays no sound and leaves the sandbox flags and cover as
		// they are.
		m_campaignButtonHighlight.SetActive(true);
		m_sandboxButtonHighlight.SetActive(false);
		m_scenariosButtonHighlight.SetActive(false);
		m_dlcButtonHighlight.SetActive(false);
		GetComponentInChildren<MapList>().FillList(LevelCategory.CAMPAIGN);
		GetComponentInChildren<MapList>().OnButtonAction(0);
	}
	
	/// <summary>
	/// Fits the preview into a 578 by 346 frame while keeping its aspect: a 1000 by 500 image
	/// (ratio 2.0, above 578/346 ≈ 1.67) becomes 578 by 289, and a 500 by 500 image becomes 346 by
	/// 346.
	/// </summary>
	void UpdatePreviewSize(Texture2D texture)
	{
		if((float)texture.width/(float)texture.height > (578/346f))
		{
			m_rawImageLevelPreview.GetComponent<RectTransform>().sizeDelta = new Vector2(578, 578f * texture.height / texture.width);
		}
		else
		{
			m_rawImageLevelPreview.GetComponent<RectTransform>().sizeDelta = new Vector2(346f * texture.width / texture.height, 346);
		}
	}	
	
	/// <summary>
	/// Resolves the entry name against the folder. A trailing separator is added so a sibling
	/// folder such as Scen2 does not count as inside Scen. The method returns true only if the full
	/// path still starts with that folder, so a name such as ../x.png returns false.
	/// </summary>
	private static bool IsEntryInsideFolder(ZipEntry entry, string folder)
	{
		string baseDir = Path.GetFullPath(folder);
		if(!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
		{
			baseDir += Path.DirectorySeparatorChar;
		}
		string target = Path.GetFullPath(Path.Combine(baseDir, entry.FileName));
		return target.StartsWith(baseDir, System.StringComparison.Ordinal);
	}
	
	/// <summary>
	/// Resets the sandbox configuration to deaths on, no unlocks and no free building, and covers
	/// the options panel so the checkboxes cannot be clicked.
	/// </summary>
	public void OnButtonCampaignClicked()
	{	
		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
		GetComponentInChildren<MapList>().FillList(LevelCategory.CAMPAIGN);
		GetComponentInChildren<MapList>().OnButtonAction(0);
		m_sandboxOptionsCover.SetActive(true);
		PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_unlockAll = false;
		PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_freeBuilding = false;
		PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_deathEnabled = true;
		m_campaignButtonHighlight.SetActive(true);
		m_sandboxButtonHighlight.SetActive(false);
		m_scenariosButtonHighlight.SetActive(false);
		m_dlcButtonHighlight.SetActive(false);
	}

	/// <summary>
	/// Shows or hides the description, preview, sandbox options and start button together; they are
	/// hidden when a tab has no entries and shown again by either selection delegate.
	/// </summary>
	void EnableInfoElements(bool enabled)
	{
		m_textLevelDescription.SetActive(enabled);
		m_rawImageLevelPreview.SetActive(enabled);
		m_sandboxOptionsPanel.SetActive(enabled);
		m_startButton.SetActive(enabled);
	}
    /// <summary>
    /// Runs each frame: syncs the checkbox icons, and greys the DLC button text when none of the
    /// four DLC entries exist, using the same test as the DLC click handler.
    /// </summary>
    public void Update()
    {
        UpdateButtons();

        // Update localized text colors of DLC Campaign
        bool dlcAvailable = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null
            || Database.Instance.GetEntry<GameDBTweakableInt>("DLC_INFECTIOUS_DISEASES_ENABLED") != null
            || Database.Instance.GetEntry<GameDBTweakableInt>("DLC_TRAUMATOLOGY_ENABLED") != null
            || Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
        if (dlcAvailable)
        {
            m_dlcButton.GetComponentInChildren<Text>().color = Color.white;
        }
        else
        {
            m_dlcButton.GetComponentInChildren<Text>().color = Color.gray;
        }
    }
    /// <summary>
    /// Each checkbox shows exactly one of its checked and unchecked icons, following the matching
    /// PlayerProfile flag.
    /// </summary>
    private void UpdateButtons()
    {
        m_configurationDeathButton.GetComponentInChildren<TitleScreenCheckbox>().m_iconChecked.SetActive(PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_deathEnabled);
        m_configurationDeathButton.GetComponentInChildren<TitleScreenCheckbox>().m_iconUnchecked.SetActive(!PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_deathEnabled);

        m_configurationAllUnlockedButton.GetComponentInChildren<TitleScreenCheckbox>().m_iconChecked.SetActive(PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_unlockAll);
        m_configurationAllUnlockedButton.GetComponentInChildren<TitleScreenCheckbox>().m_iconUnchecked.SetActive(!PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_unlockAll);

        m_configurationFreeBuildingButton.GetComponentInChildren<TitleScreenCheckbox>().m_iconChecked.SetActive(PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_freeBuilding);
        m_configurationFreeBuildingButton.GetComponentInChildren<TitleScreenCheckbox>().m_iconUnchecked.SetActive(!PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_freeBuilding);
    }
}
