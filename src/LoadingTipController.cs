/*
 * Drives a loading-screen overlay. ChooseLoadingTip shows a random tip picture with localized text
 * once the database is loaded, and otherwise shows only the escape background. DirectLoadingScreen
 * and BackToMenu show a background and the loading label without a tip. Update accumulates time,
 * and UpdateLoadingText spends it to step the trailing dots about once per second, so that method
 * must be called every frame to animate. LoadingFinished hides every element and unloads the tip
 * texture that ChooseLoadingTip loaded. The static Instance, set in Awake, holds the most recently
 * awakened controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadingTipController : MonoBehaviour
{
    /// <summary>
    /// Replaced by each newly awakened controller, so Instance always points at the latest one.
    /// </summary>
    static LoadingTipController sm_instance;

    public GameObject m_loadingTipEscBackGround;
    public GameObject m_loadingTipBackGround;
    public GameObject m_loadingTipLogo;
    public GameObject m_loadingTip;
    public GameObject m_loadingTipText;
    public GameObject m_loadingText;

    public static LoadingTipController Instance
    {
        get { return sm_instance; }
    }

    GameDBLoadingTip m_randomLoadingTip;
    /// <summary>
    /// Kept so LoadingFinished can unload the texture that Resources.Load brought in.
    /// </summary>
    Texture m_randomLoadingTipTexture;
    /// <summary>
    /// Seconds since the last dot step; Update adds frame time and UpdateLoadingText resets it to 0
    /// once it passes 1.
    /// </summary>
    float m_elapsedTime = 0;
    /// <summary>
    /// Cycles 0 to 3 and picks the next dot pattern; the four patterns are all six characters long,
    /// with either all three dots or one of them blanked.
    /// </summary>
    int dotNumber = 0;
    string allDots = " . . .";
    string firstDot = "   . .";
    string secondDot = " .   .";
    string thirdDot = " . .  ";

    void Awake()
    {
        if (sm_instance != null)
        {
            // Any earlier instance's component is destroyed immediately before this one takes over
            // the static slot.
            DestroyImmediate(sm_instance);
        }
        sm_instance = this;
    }

    public void Update()
    {
        m_elapsedTime = m_elapsedTime + Time.deltaTime;
    }

    public void ChooseLoadingTip()
    {
        if(Database.Instance.Loaded)
        {
            m_loadingTipLogo.SetActive(true);
            m_loadingTipBackGround.SetActive(true);
            m_loadingTip.SetActive(true);
            m_loadingTipText.SetActive(true);
            m_loadingText.SetActive(true);
            // Full dots for now; the animation begins with the next UpdateLoadingText call.
            m_loadingText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("LOADING_V2") + " . . .";

            UpdateBackgroundSize();


            // Determine all allowed tips (some are hidden when blood is hidden)

            List<GameDBLoadingTip> possibleDialogues = new List<GameDBLoadingTip>();
            foreach(GameDBLoadingTip loadingTip in Database.Instance.GetEntries<GameDBLoadingTip>())
            {
                // A tip flagged HideWithHiddenBlood is kept only while the show-blood view setting
                // is on.
                if (!loadingTip.HideWithHiddenBlood || SettingsManager.Instance.m_viewSettings.m_showBlood.m_value) possibleDialogues.Add(loadingTip);
            }

            // Choose one randomly
            m_randomLoadingTip = possibleDialogues[UnityEngine.Random.Range(0, possibleDialogues.Count)];

            // Get the text from localized strings
            if (string.IsNullOrEmpty(m_randomLoadingTip.DLCName))
            {
                // The tip's DatabaseID, as a string, is its localization key.
                m_loadingTipText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_randomLoadingTip.DatabaseID.ToString());
            }

            else
            {
                // Tips with a DLC name get that localized name and ": " in front of the tip text.
                m_loadingTipText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_randomLoadingTip.DLCName) + ": " + StringTable.GetInstance().GetLocalizedText(m_randomLoadingTip.DatabaseID.ToString());
            }

            // Get the tip picture
            m_randomLoadingTipTexture = Resources.Load(m_randomLoadingTip.TexturePath, typeof(Texture)) as Texture;
            // If the resource is missing or is not a Texture, the `as` cast yields null and the
            // RawImage gets no texture.
            m_loadingTip.GetComponent<RawImage>().texture = m_randomLoadingTipTexture;
        }

        else
        {
            // Without a loaded database, no tips can be read, so only the escape background is
            // shown.
            m_loadingTipEscBackGround.SetActive(true);
        }       
    }

    public void DirectLoadingScreen()
    {
        if(!m_loadingTipEscBackGround.activeSelf)
        {
            m_loadingTipEscBackGround.SetActive(true);
        }

        UpdateBackgroundSize();

        m_loadingText.SetActive(true);

        if (Database.Instance.Loaded)
        {
            m_loadingText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("LOADING_V2") + " . . .";
        }

        else
        {
            // The localized label is only looked up when the database is loaded; until then the
            // label stays blank.
            m_loadingText.GetComponent<Text>().text = string.Empty;
        }
    }

    public void UpdateLoadingText()
    {
        m_loadingText.SetActive(true);
        // Trace: dotNumber 0 becomes 1 with "   . .", then 2 with " .   .", then 3 with " . .  ",
        // then back to 0 with " . . .". Resetting to 0 drops any overshoot, so each step lasts
        // slightly more than one second.
        if (m_elapsedTime > 1)
        {
            m_elapsedTime = 0;

            if (dotNumber == 0)
            {
                dotNumber ++;
                allDots = firstDot;
            }

            else if (dotNumber == 1)
            {
                dotNumber++;
                allDots = secondDot;
            }

            else if (dotNumber == 2)
            {
                dotNumber++;
                allDots = thirdDot;
            }

            else if (dotNumber == 3)
            {
                dotNumber = 0;
                allDots = " . . .";
            }
        }

        if(Database.Instance.Loaded)
        {
            m_loadingText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("LOADING_V2") + allDots;
        }

        else
        {
            m_loadingText.GetComponent<Text>().text = string.Empty;
        }
    }

    public void LoadingFinished()
    {

        m_loadingTipLogo.SetActive(false);
        m_loadingTipEscBackGround.SetActive(false);
        m_loadingTipBackGround.SetActive(false);
        m_loadingTip.SetActive(false);
        m_loadingTipText.SetActive(false);
        m_loadingText.SetActive(false);

        if (m_randomLoadingTipTexture != null)
        {
            // Only the tip texture is released here; the hidden objects themselves stay alive for
            // reuse.
            Resources.UnloadAsset(m_randomLoadingTipTexture);
        }
    }

    public void BackToMenu()
    {
        m_loadingTipEscBackGround.SetActive(true);
        m_loadingText.SetActive(true);
        m_loadingText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("LOADING_V2") + " . . .";

        UpdateBackgroundSize();
    }

    void UpdateBackgroundSize()
    {
        float screenHeight = Screen.height;
        float screenWidth = Screen.width;
        // localScale is the inverse of the UI scale factor, which offsets that factor in the sizes
        // set below.
        m_loadingTipBackGround.GetComponent<RectTransform>().localScale = Vector3.one / UIManager.GetUIScale();
        m_loadingTipEscBackGround.GetComponent<RectTransform>().localScale = Vector3.one / UIManager.GetUIScale();

        // Both backgrounds keep 16:9 and cover the screen. For 1024x768 the ratio is 1.33, below
        // 1.78, giving about 1365x768, which overflows sideways. For 2560x1080 the result is
        // 2560x1440, which overflows vertically.
        if (screenWidth / screenHeight < 16.0f / 9.0f)
        {
            m_loadingTipBackGround.GetComponent<RectTransform>().sizeDelta = new Vector2(screenHeight * 16.0f / 9.0f, screenHeight);
            m_loadingTipEscBackGround.GetComponent<RectTransform>().sizeDelta = new Vector2(screenHeight * 16.0f / 9.0f, screenHeight);
        }

        else
        {
            m_loadingTipBackGround.GetComponent<RectTransform>().sizeDelta = new Vector2(screenWidth, screenWidth * 9.0f / 16.0f);
            m_loadingTipEscBackGround.GetComponent<RectTransform>().sizeDelta = new Vector2(screenWidth, screenWidth * 9.0f / 16.0f);
        }
    }
}
