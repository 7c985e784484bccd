/*
 * Fills a scrolling list with one prefab button per level for the category passed to FillList.
 * Campaign, sandbox and DLC campaign entries come from the database. Scenario entries come from
 * subfolders of the local Scenarios folder and from Steam Workshop paths, each labelled from its
 * ScenarioInfo.xml. Every FillList first destroys the previous buttons. Each button's click
 * handler calls OnButtonAction with its index into m_buttons, which marks the selection and passes
 * a level or a folder to whichever delegate was set beforehand. Update keeps the scroll position
 * within range.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

public class MapList : MonoBehaviour
{
    /// <summary>
    /// Receives the folder stored on the button: a folder name for local scenarios, a full path for
    /// workshop ones.
    /// </summary>
    public delegate void FolderSelectedDelegate(string filename, LevelCategory scenarioCategory);
    public delegate void LevelSelectedDelegate(GameDBCampaignLevel level);

    public GameObject m_levelButtonPrefab;
    /// <summary>
    /// Created by ClearFileList. Its order matches the index each button was built with.
    /// </summary>
    private List<GameObject> m_buttons;
    private FolderSelectedDelegate m_folderSelectedDelegate = null;
    private LevelSelectedDelegate m_levelSelectedDelegate = null;

    /// <summary>
    /// Vertical pixel step between buttons, also used for the content height.
    /// </summary>
    private const int SPACING = 48;

	public void SetLevelSelectedtDelegate(LevelSelectedDelegate levelSelectedDelegate)
    {
        m_levelSelectedDelegate = levelSelectedDelegate;
    }

    public void SetFolderSelectedDelegate(FolderSelectedDelegate folderSelectedDelegate)
    {
        m_folderSelectedDelegate = folderSelectedDelegate;
    }

    public void ClearFileList()
    {
        if (m_buttons != null)
        {
            for (int i = 0; i < m_buttons.Count; i++)
            {
                // DestroyImmediate removes the old buttons at once, before FillList adds new
                // children in the same frame.
                DestroyImmediate(m_buttons[i]);
            }
        }

        m_buttons = new List<GameObject>();
	}
	
	public void FillList(LevelCategory levelCategory)
    {
        ClearFileList();

        int buttonCount = 0;
        try
        {
            // Only levels whose category equals the requested one are listed, in database order.
            if (levelCategory == LevelCategory.CAMPAIGN || levelCategory == LevelCategory.SANDBOX)
            {
                foreach (GameDBCampaignLevel campaignLevel in Database.Instance.GetEntries<GameDBCampaignLevel>())
                {
                    if (campaignLevel.LevelCategory == levelCategory)
                    {
                        CreateLevelButton(buttonCount, campaignLevel);
                        buttonCount++;
                    }
                }
            }
            else if (levelCategory == LevelCategory.DLC_CAMPAIGN)
            {
                foreach (GameDBCampaignLevel campaignLevel in Database.Instance.GetEntries<GameDBCampaignLevel>())
                {
                    if (campaignLevel.LevelCategory == levelCategory)
                    {
                        CreateLevelButton(buttonCount, campaignLevel);
                        buttonCount++;
                    }
                }
            }
            else if (levelCategory == LevelCategory.SCENARIO)
            {
                // Local scenarios are the direct subfolders of persistentDataPath/Scenarios; a
                // missing folder just yields none.
                DirectoryInfo directory = new DirectoryInfo(Path.Combine(Application.persistentDataPath, "Scenarios"));

                if (directory.Exists)
                {
                    DirectoryInfo[] dirs = directory.GetDirectories();

                    for (int i = 0; i < dirs.Length; i++)
                    {
                        CreateLevelButton(buttonCount, dirs[i].Name, LevelCategory.SCENARIO);
                        buttonCount += 1;
                    }
                }

                // Workshop paths are listed after the local ones and keep their full path.
                foreach (string dirStr in SteamWorkshopManager.Instance.m_scenarioPaths)
                {
                    DirectoryInfo dir = new DirectoryInfo(dirStr);
                    CreateLevelButton(buttonCount, dir.FullName, LevelCategory.SCENARIO_WORKSHOP);
                    buttonCount += 1;
                }
            }
        }
        catch (System.Exception)
        {
            // An exception ends the listing early, but the buttons made so far stay and are sized
            // below.
            Debug.LogError("Failed to create list of levels... ");
        }

        // Content height is 10 pixels plus 48 per button, so five buttons give 250. The width is
        // fixed at 340.
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(340, 10 + buttonCount * SPACING);
        // A normalized y of 1 scrolls the list to its top.
        gameObject.GetComponentInParent<ScrollRect>().normalizedPosition = new Vector2(0, 1);
    }

    private void CreateLevelButton(int index, GameDBCampaignLevel campaignLevel)
    {
        GameObject buttonObj = Instantiate(m_levelButtonPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        buttonObj.transform.SetParent(gameObject.transform, false);
        buttonObj.GetComponent<RectTransform>().pivot = new Vector2(0, 0);
        buttonObj.GetComponent<RectTransform>().position = new Vector3(0, 0, 0);
        // Buttons stack downward from the top with a 10-pixel left inset: index 0 sits at y -48,
        // index 2 at -144.
        buttonObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(10, -48 - SPACING * index);

        MapPanelController controller = buttonObj.GetComponent<MapPanelController>();
        controller.m_textName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(campaignLevel.DatabaseID.ToString());
        // Locked levels are greyed out but still listed; OnButtonAction ignores clicks on them.
        controller.m_textName.GetComponent<Text>().color = (PlayerProfile.Instance.IsCampaignLevelUnlocked(campaignLevel) ? Color.white : Color.gray);
        
        if(campaignLevel.LevelCategory == LevelCategory.CAMPAIGN)
        {
            // Campaign levels read Completed, Locked or nothing, with finished taking priority.
            // Other categories show the level's displayed size.
            controller.m_textInfo.GetComponent<Text>().text = (PlayerProfile.Instance.IsCampaignLevelFinished(campaignLevel) ? StringTable.GetInstance().GetLocalizedText("COMPLETED") : (!PlayerProfile.Instance.IsCampaignLevelUnlocked(campaignLevel) ? StringTable.GetInstance().GetLocalizedText("LOCKED") : string.Empty));
        }
        else
        {
            controller.m_textInfo.GetComponent<Text>().text = campaignLevel.DisplayedSize;
        }
        
        controller.m_selectionMarker.SetActive(false);
        controller.m_iconState.SetActive(PlayerProfile.Instance.IsCampaignLevelFinished(campaignLevel));
        controller.m_iconSaved.SetActive(false);
        controller.m_iconWorkshop.SetActive(false);


        controller.m_level = campaignLevel;
        // A null folder marks this button as a database level.
        controller.m_scenarioFolder = null;

        // index is a parameter, so each lambda keeps its own value.
        buttonObj.GetComponent<Button>().onClick.AddListener(() => { OnButtonAction(index); });
        m_buttons.Add(buttonObj);
    }

    private void CreateLevelButton(int index, string scenarioPath, LevelCategory scenarioCategory)
    {
        GameObject buttonObj = Instantiate(m_levelButtonPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        buttonObj.transform.SetParent(gameObject.transform, false);
        buttonObj.GetComponent<RectTransform>().pivot = new Vector2(0, 0);
        buttonObj.GetComponent<RectTransform>().position = new Vector3(0, 0, 0);
        buttonObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(10, -48 - SPACING * index);

        MapPanelController controller = buttonObj.GetComponent<MapPanelController>();

        string completeFolderPath = scenarioPath;
        if (scenarioCategory == LevelCategory.SCENARIO)
        {
            // Local scenarios carry only a folder name, which is resolved under
            // persistentDataPath/Scenarios. Workshop entries already carry the full path.
            completeFolderPath = Path.Combine(Application.persistentDataPath, Path.Combine("Scenarios", scenarioPath));
            controller.m_iconState.SetActive(false);
            controller.m_iconSaved.SetActive(true);
            controller.m_iconWorkshop.SetActive(false);
        }
        else
        {
            controller.m_iconState.SetActive(false);
            controller.m_iconSaved.SetActive(false);
            controller.m_iconWorkshop.SetActive(true);
        }

        string metaDataPath = Path.Combine(completeFolderPath, "ScenarioInfo.xml");

        // When the metadata file is missing or fails to load, the info text is cleared.
        if(File.Exists(metaDataPath))
        {
            try
            {
                UserCreatedScenario scenarioMetadata = LoadScenarioMetadata(metaDataPath);

                controller.m_textName.GetComponent<Text>().text = scenarioMetadata.Name;
                // Example: a Width of 64 and a Height of 48 display as 64 x 48.
                controller.m_textInfo.GetComponent<Text>().text = scenarioMetadata.Width + " x " + scenarioMetadata.Height;
            }
            catch (System.Exception)
            {
                Debug.LogError("Failed to read scenario metadata: " + metaDataPath);
                controller.m_textInfo.GetComponent<Text>().text = string.Empty;
            }
        }
        else
        {
            controller.m_textInfo.GetComponent<Text>().text = string.Empty;
        }

        controller.m_textName.GetComponent<Text>().color = Color.white;
        controller.m_selectionMarker.SetActive(false);
        // A null level sends clicks on this button to the folder delegate in OnButtonAction.
        controller.m_level = null;
        controller.m_scenarioFolder = scenarioPath;
        controller.m_scenarioCategory = scenarioCategory;

        buttonObj.GetComponent<Button>().onClick.AddListener(() => { OnButtonAction(index); });
        m_buttons.Add(buttonObj);
    }

    private void Update()
    {
        // Clamps the parent ScrollRect's normalized y to the range 0 to 1 each frame and keeps x
        // at 0.
        gameObject.GetComponentInParent<ScrollRect>().normalizedPosition = new Vector2(0, Mathf.Max(Mathf.Min(gameObject.GetComponentInParent<ScrollRect>().normalizedPosition.y, 1), 0));
    }

    public static UserCreatedScenario LoadScenarioMetadata(string filepath)
    {
        using (FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read))
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are ignored and no resolver is set, so external references in the file are not
            // fetched.
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;

            using (XmlReader reader = XmlReader.Create(fs, settings))
            {
                XmlSerializer xml = new XmlSerializer(typeof(UserCreatedScenario));
                // Malformed XML makes Deserialize throw; the caller catches it.
                UserCreatedScenario metadata = xml.Deserialize(reader) as UserCreatedScenario;
                return metadata;
            }
        }
    }

    public void OnButtonAction(int buttonIndex)
    {
        // Clicks before the first FillList, or on an empty list, do nothing.
        if (m_buttons == null || m_buttons.Count == 0)
        {
            return;
        }

        // Clicks on locked campaign levels return before the selection changes.
        if (m_buttons[buttonIndex].GetComponent<MapPanelController>().m_level != null && !PlayerProfile.Instance.IsCampaignLevelUnlocked(m_buttons[buttonIndex].GetComponent<MapPanelController>().m_level.Entry))
        {
            return;
        }

        foreach (GameObject btn in m_buttons)
        {
            btn.GetComponent<MapPanelController>().m_selectionMarker.SetActive(false);
        }

        MapPanelController btnController = m_buttons[buttonIndex].GetComponent<MapPanelController>();
        btnController.m_selectionMarker.SetActive(true);

        // A button with a level goes to the level delegate. A button without one goes to the
        // folder delegate only if its folder is non-empty. The beep plays in both cases.
        if (m_levelSelectedDelegate != null && btnController.m_level != null)
        {
            m_levelSelectedDelegate.Invoke(btnController.m_level.Entry);
        }
        else if (m_folderSelectedDelegate != null && !string.IsNullOrEmpty(btnController.m_scenarioFolder))
        {
            m_folderSelectedDelegate.Invoke(btnController.m_scenarioFolder, btnController.m_scenarioCategory);
        }

        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
    }

    public int GetButtonCount()
    {
        if (m_buttons == null)
        {
            return 0;
        }

        return m_buttons.Count;
    }
}
