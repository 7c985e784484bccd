/*
 * Drives an icon button that waits, by polling in Update, until the asset streamer and IconManager
 * are ready, then sets its sprite, hooks the Button click to OnClick and stores its tooltip text.
 * The setter methods only record icons, inactive state or tooltip text and raise m_dirty, and the
 * next Update applies the sprite, so they may be called before setup has run. Hover flags set by
 * the pointer handlers drive a scale-up and, after the configured delay, the shared text tooltip.
 * OnClick runs the delegate passed to SetOnClickedDelegate, or plays a refusal sound when none is
 * set or the button is inactive.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A system to create buttons with actions based on custom sprites and the IconManager
/// </summary>
public class IconButtonController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Callback with no arguments, run by OnClick; only one is held at a time.
    /// </summary>
    public delegate void IconButtonOnClickDelegate();

    /// <summary>
    /// -1 means no sheet index. The initial sprite is taken from the sheet only when both this and
    /// the inactive index are set.
    /// </summary>
    public int m_iconIndex = -1;
    public int m_iconIndexInactive = -1;
    public bool m_disabledTooltips = false;    

    /// <summary>
    /// Set through SetInactive. While true, clicks are refused and the hover scale is not applied.
    /// </summary>
    private bool m_inactive = false;

    public string m_soundEventDatabaseID = string.Empty;

    public GameObject m_toolTipObject;
    public string m_toolTipTextLocalizationID = string.Empty;
    public string[] m_toolTipTextParameters;
    public GameObject[] m_hoverScalableObjects;

    /// <summary>
    /// Set after the one-time setup in Update, so the click listener is added only once.
    /// </summary>
    private bool m_initialized = false;

    private bool m_pointerOver = false;
    /// <summary>
    /// Seconds of hover while active, compared against the tooltip delay setting. It is reset on
    /// pointer enter, pointer exit and disable.
    /// </summary>
    private float m_pointerOverTime = 0f;
    private GameObject m_toolTipInstance = null;
    /// <summary>
    /// Raised by the setters so that the next Update reassigns the child Image sprite.
    /// </summary>
    private bool m_dirty = false;
    /// <summary>
    /// When true, the tooltip key goes to SetTextDirect instead of being localized with parameters.
    /// </summary>
    private bool m_directText = false;

    private IconButtonOnClickDelegate m_iconButtonOnClickDelegate = null;
    private Sprite m_icon;
    private Sprite m_iconInactive;

    public void Start()
    {
        // Runs the same polling pass right away; Update still runs on its own each frame.
        Update();        
    }

    public void Update()
    {
        // Setup waits until StreamingAssetManager exists and is ready and IconManager has built
        // its sprites. Until then, every frame retries.
        if (!m_initialized && StreamingAssetManager.GetInstance() != null && StreamingAssetManager.GetInstance().IsReady() && IconManager.Instance.m_initialized)
        {
			if (m_iconIndex != -1 && m_iconIndexInactive != -1) {
				GetComponentInChildren<Image> ().sprite = IconManager.Instance.GetIcon (m_iconIndex);
			}
            if (GetComponent<Button>() != null)
            {
                GetComponent<Button>().onClick.AddListener(OnClick);
            }
            
            // Storing the current ID again through SetTextLocID also resets m_directText to false.
            SetTextLocID(m_toolTipTextLocalizationID);
            m_initialized = true;
        }

        if(m_dirty && IconManager.Instance.m_initialized)
        {
			// Sheet indices win when both are set. Otherwise the Sprite overloads apply, which set
			// the matching index to -1. If neither case applies, the Image keeps its sprite but
			// m_dirty is still cleared.
			if (m_iconIndex != -1 && m_iconIndexInactive != -1) {
				GetComponentInChildren<Image> ().sprite = IconManager.Instance.GetIcon (m_inactive ? m_iconIndexInactive : m_iconIndex);
			} else if (!m_inactive && m_icon != null) {
				GetComponentInChildren<Image> ().sprite = m_icon;
			} else if(m_inactive && m_iconInactive != null) {
				GetComponentInChildren<Image> ().sprite = m_iconInactive;
			}
            m_dirty = false;
        }

        // Do simple hover animation
        if(m_pointerOver && !m_inactive)
        {
            m_pointerOverTime += Time.deltaTime;
            // Only buttons with a delegate grow to 110% on hover, so a button without an action
            // stays at normal size.
            if (m_iconButtonOnClickDelegate != null)
            {
                SetScale(new Vector3(1.1f, 1.1f, 1f));
            }
            else
            {
                SetScale(Vector3.one);
            }
        }
        else
        {
            SetScale(Vector3.one);
        }

        if (!m_disabledTooltips)
        {
            // The tooltip instance is fetched lazily and retried each frame until TooltipManager
            // exists.
            if (m_toolTipInstance == null)
            {
                if (TooltipManager.Instance != null)
                {
                    m_toolTipInstance = TooltipManager.Instance.GetTooltip<TooltipText>();
                }
            }

            // Example: with a delay setting of 0.5, the text is pushed every frame once the hover
            // has lasted more than 0.5 seconds. The timer does not grow while the button is
            // inactive.
            if (m_toolTipInstance != null && m_pointerOverTime > SettingsManager.Instance.m_viewSettings.m_tooltipDelay.m_value)
            {
                if (!string.IsNullOrEmpty(m_toolTipTextLocalizationID))
                {
                    if (m_directText)
                    {
                        m_toolTipInstance.GetComponent<TooltipText>().SetTextDirect(m_toolTipTextLocalizationID, true);
                    }
                    else
                    {
                        m_toolTipInstance.GetComponent<TooltipText>().SetText(m_toolTipTextLocalizationID, m_toolTipTextParameters);
                    }
                }
                else if (m_toolTipObject == null)
                {
                    // The placeholder key is used only when there is no localization ID and
                    // m_toolTipObject is also null.
                    m_toolTipInstance.GetComponent<TooltipText>().SetText("NO_LOC_SET_FOR_BUTTON");
                }
            }
        }
    }

    private void SetScale(Vector3 scale)
    {
        // The listed objects are scaled instead of the button itself. An empty or missing list
        // falls back to this GameObject.
        if (m_hoverScalableObjects != null && m_hoverScalableObjects.Length > 0)
        {
            foreach (GameObject obj in m_hoverScalableObjects)
            {
                obj.transform.localScale = scale;
            }
        }
        else
        {
            gameObject.transform.localScale = scale;
        }
    }

    public void SetOnClickedDelegate(IconButtonOnClickDelegate iconButtonOnClickDelegate)
    {
        // Replacing an existing delegate is allowed, but it is logged.
        if (m_iconButtonOnClickDelegate != null)
        {
            Debug.LogWarning("Overwriting delegate on button " + gameObject.name);
        }

        m_iconButtonOnClickDelegate = iconButtonOnClickDelegate;
    }

    public void RemoveOnClickDelegate()
    {
        m_iconButtonOnClickDelegate = null;
    }

    private void OnDisable()
    {
        // Hover state is reset only when a tooltip instance was obtained; otherwise it stays as it
        // was.
        if (m_toolTipInstance != null)
        {
            m_toolTipInstance.SetActive(false);
            m_pointerOver = false;
            m_pointerOverTime = 0;
        }
    }

    private void OnEnable()
    {
        // Runs the polling pass again each time the object is enabled.
        Update();
    }

    /// <summary>
    /// directText defaults to false, so a caller passing only an ID gets localized text.
    /// </summary>
    public void SetTextLocID(string text, bool directText = false)
    {
        m_toolTipTextLocalizationID = text;
        m_directText = directText;
    }

    public void SetToolTipTextParameters(params string[] list)
    {
        m_toolTipTextParameters = list;
    }

    public void SetIcon(int iconIndex)
    {
        m_iconIndex = iconIndex;
        m_dirty = true;
    }

    public void SetIcon(Sprite icon)
    {
        m_icon = icon;
        // Clearing the index makes the dirty branch in Update use this Sprite instead of the
        // sheet.
        m_iconIndex = -1;
        m_dirty = true;
    }

    public void SetInactiveIcon(int iconIndex)
    {
        m_iconIndexInactive = iconIndex;
        m_dirty = true;
    }

    public void SetInactiveIcon(Sprite icon)
    {
        m_iconInactive = icon;
        m_iconIndexInactive = -1;
        m_dirty = true;
    }

    public void SetInactive(bool inactive, bool force=false)
    {
        // force applies the sprite again even when the state is unchanged.
        if(m_inactive != inactive || force)
        {            
            m_dirty = true;
        }

        m_inactive = inactive;
    }

    public void OnClick()
    {
        // The delegate runs before the configured sound, and that sound plays only if an ID is
        // set. Inactive buttons and buttons with no delegate play the refusal sound instead.
        if(m_iconButtonOnClickDelegate != null)
        {
            if(!m_inactive)
            {
                m_iconButtonOnClickDelegate();

                if (!string.IsNullOrEmpty(m_soundEventDatabaseID))
                {
                    UISoundManager.sm_instance.PlaySoundEvent(m_soundEventDatabaseID, 1f);
                }
            }
            else
            {
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
            }

        }
        else
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
            Debug.LogWarning("Icon button has no delegate! " + gameObject.name);
        }   
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        m_pointerOver = true;
        // Restarting the timer makes each new hover wait the full tooltip delay.
        m_pointerOverTime = 0;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        m_pointerOver = false;
        m_pointerOverTime = 0;
    }
}
