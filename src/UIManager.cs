/*
 * Keeps the listed canvases and the main panel canvas scaled to the UI scale settings. Each Update
 * computes the scales through GetUIScale and GetUIScalePanel and writes them to the canvases'
 * scaleFactor. A scale comes either from a table of screen resolutions or from a stored custom
 * value, and the slider methods turn a scale back into that custom value. Other static helpers
 * size building-mode pages from the scaled screen height, enlarge hovered segment icons and change
 * text styles for some languages or for the macOS player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the newest UIManager replaces any earlier one.
    /// </summary>
    public static UIManager Instance { get; private set; }
    
    public List<GameObject> m_canvases;
    public GameObject m_mainPanelCanvas;
		
    public float m_currentScale;
    public float m_currentScalePanel;

    public void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            // Destroy on the older component removes only that component, not its GameObject.
            Destroy(Instance);
            Instance = this;
        }
    }

    public void Update()
    {
        // Recomputed every frame, so changes to the settings or the screen size take effect while
        // running.
        m_currentScale = GetUIScale();
        m_currentScalePanel = GetUIScalePanel();
        foreach (var canvas in m_canvases)
        {
            canvas.GetComponent<Canvas>().scaleFactor = m_currentScale;
        }
        
        m_mainPanelCanvas.GetComponent<Canvas>().scaleFactor = m_currentScalePanel;
    }

    public static float GetUIScale()
    {
        return GetUIScale(SettingsManager.Instance.m_viewSettings.m_UIScaleAuto.m_value,
            SettingsManager.Instance.m_viewSettings.m_UIScale.m_value, false);
    }
    public static float GetUIScalePanel()
    {
        return GetUIScale(SettingsManager.Instance.m_viewSettings.m_UIScaleAutoPanel.m_value,
            SettingsManager.Instance.m_viewSettings.m_UIScalePanel.m_value, true);
    }

    /// <summary>
    /// Inverts the custom-scale formula: (scale - 0.4) / 1.6, or / 2 above 2000 pixels tall. At
    /// 1080 pixels a scale of 1.0 gives 0.375, and 0.4 + 0.375 * 1.6 gives 1.0 back. With automatic
    /// scaling on, it returns the slider value that matches the automatic scale.
    /// </summary>
    public static float GetUIScaleSlider()
    {
        var y = (int) Screen.height;
        if (y > 2000)
        {
            return (GetUIScale() - 0.4f) / 2f;
        }

        return (GetUIScale() - 0.4f) / 1.6f;
    }
    
    /// <summary>
    /// Same conversion, applied to the panel scale.
    /// </summary>
    public static float GetUIScalePanelSlider()
    {
        var y = (int) Screen.height;
        if (y > 2000)
        {
            return (GetUIScalePanel() - 0.4f) / 2f;
        }

        return (GetUIScalePanel() - 0.4f) / 1.6f;
    }

    /// <summary>
    /// Automatic branches are tried in order and the first match wins. Screens from 901 to 1399
    /// pixels tall and at least 1700 wide keep the default of 1. For example, 1920x1080 gives 1;
    /// 1600x1200 gives 0.91 for the panel and 1 otherwise; 2560x1440 gives 1.333.
    /// </summary>
    private static float GetUIScale(bool automatic, float customScale, bool panel)
    {
        var screenY = (int) Screen.height;
        var screenX = (int) Screen.width;
        
        // default
        float scale = 1;
        
        // automatic scale
        if (automatic)
        {
            // 1280 x 1024
            if (screenX == 1280 && screenY == 1024)
            {
                scale = 0.8f;
            }
            // screens below 800p
            else if (screenY <= 800)
            {
                // For example, 1366x768 gives 0.75 for the panel and 0.8 for other canvases, while
                // 1280x720 gives the panel 0.7.
                if (panel)
                {
                    scale = screenX < 1300 ? 0.7f : 0.75f;
                }
                else
                {
                    scale = 0.8f;
                }
            }
            //1440 x 900 
            else if (screenX == 1440 && screenY == 900)
            {
                // Only the panel differs from the general 900-pixel rule below; other canvases get
                // the same 0.875.
                if (panel)
                {
                    scale = 0.8f;
                }
                else
                {
                    scale = 0.875f;
                }
            }
            else if (screenY <= 900)
            {
                scale = 0.875f;
            }
            else if (screenY >= 1400)
            {
                scale = 1.333f;
            }
            else if (screenX < 1700)
            {
                if (panel)
                {
                    scale = 0.91f;
                }
                else
                {
                    scale = 1f;
                }
            }
        }
        // custom scale
        else
        {
            var y = (int) Screen.height;
            // Custom values map linearly upward from 0.4. At 1080 pixels a value of 0.5 gives 0.4
            // + 0.8 = 1.2; above 2000 pixels the same value gives 1.4.
            if (y > 2000)
            {
                scale = 0.4f + customScale * 2f;
            }
            else
            {
                scale = 0.4f + customScale * 1.6f;
            }
        }
        
        return scale;
    }

    public int GetObjectsPerPage()
    {
        // Screen height is turned into UI units by dividing by the canvas scale, not the panel
        // scale. For example, 1440 pixels at 1.333 is 1080 units, and (1080 - 1000) / 66 = 1 extra
        // row, giving 9 rows (at most 12) times the objects per row.
        float screenY = Screen.height / GetUIScale();
        if (screenY <= 850)
        {
            return 6 * UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
        }
        if (screenY <= 1000)
        {
            return 7 * UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
        }
        var extraRows = ((int)(screenY) - 1000) / 66;
        return Math.Min(12, 8 + extraRows) * UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
    }
    
    public int GetFloorsPerPage()
    {
        // Uses one row fewer than GetObjectsPerPage up to 1000 units and the same base of 8 rows
        // above that. Extra rows are measured in BUILDING_MODE_SPACING_Y_FLOORS steps, with a cap
        // of 10 rows.
        float screenY = Screen.height / GetUIScale();
        if (screenY <= 850)
        {
            return 5 * UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
        }
        if (screenY <= 1000)
        {
            return 6 * UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
        }
        var extraRows = ((int)(screenY) - 1000) / UISettings.Instance.BUILDING_MODE_SPACING_Y_FLOORS;
        return Math.Min(10, 8 + extraRows) * UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
    }
    
    private void OnDestroy()
    {
        m_canvases.Clear();
    }

    public static void CheckHover(GameObject segmentObject, int index, SegmentItemInteractivity interactive = SegmentItemInteractivity.INTERACTIVE)
    {
        // Image child 0 is used for non-interactive items and child 1 otherwise; nothing happens
        // when that Image is missing.
        var icon = segmentObject.GetComponent<SegmentController>()
            .GetItemComponent<Image>(index, interactive == SegmentItemInteractivity.NONE ? 0 : 1);
        
        var rawIcon = segmentObject.GetComponent<SegmentController>()
            .GetItemComponent<RawImage>(index);

        if (icon != null)
        {
            var hoverDelay = segmentObject.GetComponent<SegmentController>()
                .GetItemComponent<HoverTooltipDelay>(index);
            
            // A RawImage, when present, is scaled instead of the Image. Hovering scales to 1.1 and
            // leaving restores one, so the scale follows the mouse only as often as this method is
            // called.
            if (hoverDelay.IsMouseOver())
            {
                if (rawIcon != null)
                {
                    rawIcon.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
                }
                else
                {
                    icon.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
                }
            }
            else
            {
                if (rawIcon != null)
                {
                    rawIcon.gameObject.transform.localScale = Vector3.one;
                }
                else
                {
                    icon.gameObject.transform.localScale = Vector3.one;
                }
            }
        }
    }

    public static void UpdateFont(GameObject textObject)
    {
        // Forces a normal style for the listed language codes, and for Russian on the macOS
        // player; for every other case the text keeps its style.
        if (StringTable.GetInstance().GetCurrentLanguage() == "jp" ||
            StringTable.GetInstance().GetCurrentLanguage() == "kr" ||
            StringTable.GetInstance().GetCurrentLanguage() == "zhtw" ||
            StringTable.GetInstance().GetCurrentLanguage() == "zhcn" ||
            StringTable.GetInstance().GetCurrentLanguage() == "th" ||
            ( StringTable.GetInstance().GetCurrentLanguage() == "ru" && Application.platform == RuntimePlatform.OSXPlayer)) 
        {
            textObject.GetComponentInChildren<Text>().fontStyle = FontStyle.Normal;
        }
    }
    
    public static void UpdateMeshFont(GameObject textObject)
    {
        // Same rule as UpdateFont, applied to a TextMesh.
        if (StringTable.GetInstance().GetCurrentLanguage() == "jp" ||
            StringTable.GetInstance().GetCurrentLanguage() == "kr" ||
            StringTable.GetInstance().GetCurrentLanguage() == "zhtw" ||
            StringTable.GetInstance().GetCurrentLanguage() == "zhcn" ||
            StringTable.GetInstance().GetCurrentLanguage() == "th" || 
            ( StringTable.GetInstance().GetCurrentLanguage() == "ru" && Application.platform == RuntimePlatform.OSXPlayer)) 
        {
            textObject.GetComponentInChildren<TextMesh>().fontStyle = FontStyle.Normal;
        }
    }
    
    public void SetCanvasesHidden(bool hidden)
    {
        foreach (var canvas in m_canvases)
        {
            // Canvases whose name contains "Loading" keep their current active state.
            if (!canvas.name.Contains("Loading"))
            {
                canvas.SetActive(!hidden);
            }
        }
    }

    public static void FixMacTexts()
    {
        if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("Running on Mac, switching texts from bold to normal.");
            // FindObjectsOfType returns only active Canvas objects, while
            // GetComponentsInChildren(true) also reaches inactive texts under them. Only plain
            // Bold becomes Normal; BoldAndItalic is left unchanged.
            var canvases = FindObjectsOfType(typeof(Canvas));
            foreach(var eachCanvas in canvases)
            {
                var canvas = (Canvas)eachCanvas;
                var children = canvas.gameObject.GetComponentsInChildren<Text>(true);

                foreach (var eachChild in children)
                {
                    if (eachChild.fontStyle == FontStyle.Bold)
                    {
                        eachChild.fontStyle = FontStyle.Normal;
                    }
                }
            }
        }
    }
}
