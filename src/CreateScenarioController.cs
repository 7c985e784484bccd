/*
 * Dialog that exports the current hospital as a user scenario into a named folder under the
 * Scenarios directory in the persistent data path. Create first checks that the folder and name
 * fields are filled. It then writes ScenarioInfo.xml with the name, description and ground-floor
 * size, saves the game as Scenario.zip and writes the preview texture as preview.png when one
 * exists. Finally it resets the UI state and destroys the dialog. Cancel and close both return to
 * the options menu, and Update keeps the full-path label and preview image current every frame.
 */
using System.Xml.Serialization;
using UnityEngine;
using System.IO;
using System;
using UnityEngine.UI;
using System.Xml;
using Solrelix;

public class CreateScenarioController : MonoBehaviour {
    public GameObject m_textFieldFolder;
    public GameObject m_textFolderFull;
    public GameObject m_textFieldName;
    public GameObject m_textFieldDescription;
    public GameObject m_imagePreview;
    public GameObject m_closeButton;
    public GameObject m_cancelButton;
    public GameObject m_createScenarioButton;

    public Texture m_texturePreview;

    /// <summary>
    /// Subfolder under Application.persistentDataPath that holds all scenario folders.
    /// </summary>
    private static string SCENARIOS_PATH = "Scenarios";

    public void Start () {
        m_createScenarioButton.GetComponent<Button>().onClick.AddListener(() => {
            // When validation fails nothing is written and the forbidden sound plays; Check has
            // already made the empty field blink.
            if (Check()) {
                SaveScenario();
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
            } else {
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
            }
        });
        m_cancelButton.GetComponent<Button>().onClick.AddListener(() => {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
            // The active dialog type is cleared before the options menu is reopened.
            InGameMenuController.Instance.m_activeDialogType = DialogType.None;
            InGameMenuController.Instance.OpenOptions();
            gameObject.SetActive(false);
        });
        m_closeButton.GetComponent<Button>().onClick.AddListener(() => {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
            InGameMenuController.Instance.m_activeDialogType = DialogType.None;
            InGameMenuController.Instance.OpenOptions();
            gameObject.SetActive(false);
        });
    }

    public void Update() {
        // Shows the resolved target folder live as the user types, e.g.
        // persistentDataPath/Scenarios/MyMap.
        m_textFolderFull.GetComponentInChildren<Text>().text = GetPath();
        m_imagePreview.GetComponentInChildren<RawImage>().texture = InGameMenuController.Instance.m_previewTexture;
    }

    private bool Check() {
        // The folder field is checked before the name field, so only the first empty field blinks
        // per click; the description may be left empty.
        if (string.IsNullOrEmpty(m_textFieldFolder.GetComponentInChildren<InputField>().text)) {
            m_textFieldFolder.GetComponentInChildren<Blinker>().Blink();
            return false;
        }
        if (string.IsNullOrEmpty(m_textFieldName.GetComponentInChildren<InputField>().text)) {
            m_textFieldName.GetComponentInChildren<Blinker>().Blink();
            return false;
        }
        return true;
    }

    private string GetScenariosFolder() {
        return Path.Combine(Application.persistentDataPath, SCENARIOS_PATH);
    }

    private string GetPath() {
        return Path.Combine(GetScenariosFolder(), m_textFieldFolder.GetComponentInChildren<InputField>().text);
    }

    public void SaveScenario() {
        // Creates the Scenarios root first and then the scenario folder; Directory.CreateDirectory
        // does nothing for a directory that already exists.
        string scenariosPath = GetScenariosFolder();
        if (!File.Exists(scenariosPath)) {
            Directory.CreateDirectory(scenariosPath);
        }

        string directoryName = GetPath();
        if (!File.Exists(directoryName)) {
            Directory.CreateDirectory(directoryName);
        }

        string pathXML = Path.Combine(directoryName, "ScenarioInfo.xml");
        // Width and height are taken from the size of floor 0.
        UserCreatedScenario userCreatedScenario = new UserCreatedScenario {
            Name = m_textFieldName.GetComponentInChildren<InputField>().text,
            Description = m_textFieldDescription.GetComponentInChildren<InputField>().text,
            Width = Hospital.Instance.m_floors[0].m_size.m_x,
            Height = Hospital.Instance.m_floors[0].m_size.m_y
        };
        SaveUserCreatedScenarioXML(userCreatedScenario, pathXML);

        //Save Game
        InGameMenuController.Instance.Save(directoryName, "Scenario.zip", false);

        //Save preview as PNG
        string previewPath = Path.Combine(directoryName, "preview.png");
        // The preview is optional, so without a texture no PNG is written.
        if (InGameMenuController.Instance.m_previewTexture != null) {
            byte[] previewPng = InGameMenuController.Instance.m_previewTexture.EncodeToPNG();
            File.WriteAllBytes(previewPath, previewPng);
        }

        UIStateManager.GetInstance().SetState(UIState.Normal);
        InGameMenuController.Instance.m_activeDialogType = DialogType.None;
        gameObject.SetActive(true);
        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED", 1f);
        // The dialog object is destroyed after saving, so it is not reused for a second export.
        Destroy(gameObject);
    }

    private bool SaveUserCreatedScenarioXML(UserCreatedScenario userCreatedScenario, string userCreatedScenarioXMLPath) {
        try {
            var encoding = System.Text.Encoding.GetEncoding("UTF-8");
            // Opens the file in UTF-8 with append set to false, so an existing ScenarioInfo.xml is
            // overwritten.
            using (var fileStream = new StreamWriter(userCreatedScenarioXMLPath, false, encoding))
            using (var writer = XmlWriter.Create(fileStream, new XmlWriterSettings{Indent = true, OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment})) {
                // An empty qualified name stops the serializer from adding the default xsi and xsd
                // namespace attributes to the root element.
                var namespaces = new XmlSerializerNamespaces (new [] {XmlQualifiedName.Empty}); //Disable namespace output
                var serializer = new XmlSerializer (typeof(UserCreatedScenario));
                serializer.Serialize (fileStream, userCreatedScenario, namespaces);
            }
            // Any IO or serialization exception is logged and turned into a false result instead
            // of propagating.
            return true;
        } catch (Exception e) {
            Debug.LogError(e);
            return false;
        }
    }

    public void OnDirectorySelected(string directoryName) {

    }
}
