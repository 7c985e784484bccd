/*
 * Displays one notification message as a popup with a portrait or icon, a title, body text and up
 * to three action buttons, and lets the player change how messages with that title are notified
 * and coloured. Start wires every button once, and the handlers read m_message and the stored
 * delegates at click time, so Set can later swap in a new message without rewiring anything. Set
 * stores the message and delegates, and SetParams fills in the visuals. Update then polls the
 * Enter keys, shows tooltips, toggles the close button and reapplies the colour every frame.
 * OnButton maps each PopupButtonAction to its effect, which usually pops the top popup from
 * NotificationManager, hides this panel and sometimes unpauses the game and sound.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class PopupPanelController : MonoBehaviour
{
    public GameObject m_buttonMessageLevel;
    public GameObject m_textMessageLevel;
    public GameObject m_messageLevelTooltipArea;
    public GameObject m_buttonMessageColor;
    public GameObject m_textMessageColor;
    public GameObject m_messageColorTooltipArea;

    /// <summary>
    /// Callback type for buttons whose action is POPUP_CUSTOM_DELEGATE.
    /// </summary>
    public delegate void PopupButtonDelegate();

    /// <summary>
    /// Per-button callbacks passed to Set. OnButton calls one only for POPUP_CUSTOM_DELEGATE, and a
    /// null callback makes that action do nothing.
    /// </summary>
    private PopupButtonDelegate m_delegateButtonA;
    private PopupButtonDelegate m_delegateButtonB;
    private PopupButtonDelegate m_delegateButtonC;

    /// <summary>
    /// The message currently shown, assigned in SetParams. It is read by the click handlers, Update
    /// and UpdateColors, and UpdateColors and the portrait handler skip their work while it is
    /// null.
    /// </summary>
    private Solrelix.NotificationMessage m_message;

    public GameObject m_portraitBackground;
    public GameObject m_portrait;
    public GameObject m_icon;
    public GameObject m_iconDepartment;
    public GameObject m_buttonA;
    public GameObject m_buttonB;
    public GameObject m_buttonC;
    public GameObject m_textCharacterName;
    public GameObject m_textMessageTitle;
    public GameObject m_textMessage;
    public GameObject m_characterPanelController;
    public GameObject m_bottomPanel;
    public GameObject m_buttonClose;

    // Use this for initialization
    public void Start()
    {
        // The icon button and the tooltip area around it trigger the same cycle, so a click on
        // either one advances the level a single step.
        m_buttonMessageLevel.GetComponent<IconButtonController>().SetOnClickedDelegate(SwitchMessageLevel);
        m_messageLevelTooltipArea.GetComponent<Button>().onClick.AddListener(SwitchMessageLevel);

        m_buttonMessageColor.GetComponent<IconButtonController>().SetOnClickedDelegate(SwitchMessageColor);
        m_messageColorTooltipArea.GetComponent<Button>().onClick.AddListener(SwitchMessageColor);
        // The lambdas capture the fields rather than their current values, so each click uses
        // whatever message and delegate the most recent Set stored.
        m_buttonA.GetComponent<Button>().onClick.AddListener(() => OnButton(m_message.m_actionButtonA, m_delegateButtonA));
        m_buttonB.GetComponent<Button>().onClick.AddListener(() => OnButton(m_message.m_actionButtonB, m_delegateButtonB));
        m_buttonC.GetComponent<Button>().onClick.AddListener(() => OnButton(m_message.m_actionButtonC, m_delegateButtonC));

        // Closing pops the top popup and hides the panel, without the unpause or ClearMessage
        // steps that some actions in OnButton add.
        m_buttonClose.GetComponent<Button>().onClick.AddListener(delegate
        {
            Solrelix.NotificationManager.GetInstance().RemoveTopPopup();
            gameObject.SetActive(false);
        });
        // Clicking the portrait opens the character panel for the message's character. Nothing
        // happens for a message that has no character.
        m_portrait.GetComponent<Button>().onClick.AddListener(delegate
        {
            if (m_message != null )
            {
                if( m_message.m_character != null)
                {
                    m_characterPanelController.GetComponent<CharacterPanelController>().Character = m_message.m_character.GetEntity();
                    m_characterPanelController.SetActive(true);
                }
            }
        });       
    }

    /// <summary>
    /// Cycles the notification level stored in the player profile under this message's title loc
    /// ID: LOG goes to POPUP, POPUP goes to NONE, and NONE or any other level goes to LOG. Because
    /// the title ID is the key, the change applies to every message that shares that title.
    /// </summary>
    void SwitchMessageLevel()
    {
        Solrelix.NotificationLevel level = PlayerProfile.Instance.GetNotificationLevel(m_message.m_textTitleLocID);

        if (level == Solrelix.NotificationLevel.LOG)
        {
            PlayerProfile.Instance.SetNotificationLevel(m_message.m_textTitleLocID, Solrelix.NotificationLevel.POPUP);
        }
        else if (level == Solrelix.NotificationLevel.POPUP)
        {
            PlayerProfile.Instance.SetNotificationLevel(m_message.m_textTitleLocID, Solrelix.NotificationLevel.NONE);
        }
        else
        {
            PlayerProfile.Instance.SetNotificationLevel(m_message.m_textTitleLocID, Solrelix.NotificationLevel.LOG);
        }
        // The profile is saved right away, then the level is read back so the label shows what the
        // profile now holds, localized from the enum name.
        PlayerProfile.Instance.Save();
        m_textMessageLevel.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(PlayerProfile.Instance.GetNotificationLevel(m_message.m_textTitleLocID).ToString());
    }

    /// <summary>
    /// Neither the colour label nor the panel tint is refreshed here. UpdateColors picks up the new
    /// colour on the next Update.
    /// </summary>
    void SwitchMessageColor()
    {
        Solrelix.NotificationManager.CycleNotificationColor( m_message.m_textTitleLocID);
    }

    // Update is called once per frame
    private void Update()
    {
        // Either Enter key acts as a click on button C, but only while C is visible for this
        // message.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            if (m_message.m_actionButtonC != PopupButtonAction.POPUP_HIDDEN_BUTTON)
            {
                OnButton(m_message.m_actionButtonC, m_delegateButtonC);
            }
        }

        // HoverTooltipDelay decides when a hover has lasted long enough. The tooltip text is then
        // set to a loc ID string, and the null checks skip this step when there is no tooltip
        // manager or no text tooltip.
        if (m_messageLevelTooltipArea.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            if (TooltipManager.Instance)
            {
                if (TooltipManager.Instance.GetTooltipComponent<TooltipText>() != null)
                {
                    TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("BUTTON_SWITCH_MESSAGE_LEVEL");
                }
            }
        }
        if (m_messageColorTooltipArea.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            if (TooltipManager.Instance)
            {
                if (TooltipManager.Instance.GetTooltipComponent<TooltipText>() != null)
                {
                    TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("BUTTON_SWITCH_MESSAGE_COLOR");
                }
            }
        }

        // The close button is hidden only for a message flagged m_unClosable. When no message is
        // set, it stays visible.
        m_buttonClose.SetActive(m_message == null || !m_message.m_unClosable);
        // Colours are reapplied every frame, so a colour changed through SwitchMessageColor shows
        // without calling Set again.
        UpdateColors();
    }

    /// <summary>
    /// Tints the bottom panel with the dark colour stored for this title loc ID and labels it with
    /// the colour entry's localized database ID. Each channel is divided by 256, so a stored 128
    /// becomes 0.5 and 255 becomes about 0.996. Nothing happens until a message is set, or when no
    /// bottom panel is assigned.
    /// </summary>
    void UpdateColors()
    {
        if (m_message != null && m_bottomPanel != null)
        {
            GameDBNotificationColor color = PlayerProfile.Instance.GetNotificationColorLevel(m_message.m_textTitleLocID);
            m_bottomPanel.GetComponent<Image>().color = new Color(color.ColorDark.R/256f, color.ColorDark.G / 256f, color.ColorDark.B / 256f);
            m_textMessageColor.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(color.DatabaseID.ToString());
        }
    }

    /// <summary>
    /// Carries out one button action; every button and the Enter key go through here.
    /// POPUP_HIDDEN_BUTTON and POPUP_SEND_HOME do nothing, and any action not listed throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private void OnButton(PopupButtonAction action, PopupButtonDelegate popupButtonDelegate)
    {
        switch (action)
        {
            case PopupButtonAction.POPUP_HIDDEN_BUTTON:
                break;
            case PopupButtonAction.POPUP_CUSTOM_DELEGATE:
                if (popupButtonDelegate != null)
                {
                    popupButtonDelegate();
                }
                break;
            // Accepting starts the pending random event. The game and sound are unpaused, then the
            // script named by the tutorial state's m_randomEvent is instantiated and activated,
            // and finally the message is cleared from NotificationManager.
            case PopupButtonAction.POPUP_ACCEPT_EVENT:
                {
                    Solrelix.NotificationManager.GetInstance().RemoveTopPopup();
                    gameObject.SetActive(false);
                    GameTimeController.Instance.Unpause();
                    GLib.SoundEngine.Instance.SetPaused(false);
                    Solrelix.GlobalScript obj = Solrelix.SolrelixEntityFactory.InstantiateGlobalScript(TutorialController.Instance.m_state.m_randomEvent, true);
                    obj.Activate();
                    Solrelix.NotificationManager.GetInstance().ClearMessage(m_message);
                }
                break;
            // Declining resets every random-event field of the tutorial state, so nothing from
            // this offer stays pending, and then clears the message.
            case PopupButtonAction.POPUP_DECLINE_EVENT:
                {
                    Solrelix.NotificationManager.GetInstance().RemoveTopPopup();
                    gameObject.SetActive(false);
                    GameTimeController.Instance.Unpause();
                    GLib.SoundEngine.Instance.SetPaused(false);
                    TutorialController.Instance.m_state.m_randomEvent = null;
                    TutorialController.Instance.m_state.m_randomEventVariant = 0;
                    TutorialController.Instance.m_state.m_randomEventTrigger = false;
                    TutorialController.Instance.m_state.m_randomEventTriggered = false;
                    TutorialController.Instance.m_state.m_randomEventNotification = false;
                    Solrelix.NotificationManager.GetInstance().ClearMessage(m_message);
                }
                break;
            // OK and TRY unpause only when no popups remain and the pause state is
            // GAME_PAUSED_BY_POPUP. With two popups open, dismissing the first keeps the game
            // paused until the second is dismissed. RemoveTopPopup runs first so that the Count
            // check sees the list without this popup.
            case PopupButtonAction.POPUP_OK:
            case PopupButtonAction.POPUP_TRY:
                Solrelix.NotificationManager.GetInstance().RemoveTopPopup();
                gameObject.SetActive(false);
                if (Solrelix.NotificationManager.GetInstance().m_popups.Count == 0
                    &&
                    Solrelix.NotificationManager.GetInstance().m_pauseState
                    == Solrelix.NotificationPauseState.GAME_PAUSED_BY_POPUP)
                {
                    Solrelix.NotificationManager.GetInstance().m_pauseState = Solrelix.NotificationPauseState.GAME_RUNNING;
                    GameTimeController.Instance.Unpause();
                    GLib.SoundEngine.Instance.SetPaused(false);
                }
                break;
            // Continue dismisses the popup without touching the pause state.
            case PopupButtonAction.POPUP_CONTINUE:
                Solrelix.NotificationManager.GetInstance().RemoveTopPopup();
                gameObject.SetActive(false);
                break;
            // Goto keeps the popup open and moves the view. If the message has a live character,
            // the view goes to that character's floor and tile and the character panel opens.
            // Otherwise it goes to m_position on m_floorIndex. A position equal to ZERO_VECTOR
            // counts as no position, so such a message moves nothing.
            case PopupButtonAction.POPUP_GOTO:

                if (m_message.m_character != null && m_message.m_character.GetEntity() != null)
                {
                    m_characterPanelController.GetComponent<CharacterPanelController>().Character = m_message.m_character.GetEntity();
                    Solrelix.Hospital.Instance.m_currentFloorIndex = m_message.m_character.GetEntity().GetComponent<Solrelix.WalkComponent>().GetFloorIndex();
                    // The floor index is set before OnFloorChanged is called, and the tile is
                    // converted with GetRotatedPositionInverse before the camera is forced there.
                    MapEditorController.sm_instance.OnFloorChanged();
                    CameraController.sm_instance.ForceTo(IsometricCameraUtils.GetRotatedPositionInverse(
                        m_message.m_character.GetEntity().GetComponent<Solrelix.WalkComponent>().GetCurrentTile()),
                        m_message.m_character.GetEntity().GetComponent<Solrelix.WalkComponent>().GetFloorIndex());
                    m_characterPanelController.SetActive(true);
                }
                else if (m_message.m_position != GLib.Vector2i.ZERO_VECTOR)
                {
                    Solrelix.Hospital.Instance.m_currentFloorIndex = m_message.m_floorIndex;
                    MapEditorController.sm_instance.OnFloorChanged();
                    CameraController.sm_instance.ForceTo(IsometricCameraUtils.GetRotatedPositionInverse(m_message.m_position), m_message.m_floorIndex);
                }
                break;
            case PopupButtonAction.POPUP_SEND_HOME:
                break;
            // Opens the hospital management panel on the insurance tab and then dismisses this
            // popup. The pause state is left as it was.
            case PopupButtonAction.POPUP_OPEN_INSURANCE:
                {
                    HospitalManagementPanelController.Instance.gameObject.SetActive(true);

                    HospitalManagementPanelController.Instance.SetTab(HospitalManagementPanelController.HospitalManagementTabs.INSURANCE);
                    Solrelix.NotificationManager.GetInstance().RemoveTopPopup();
                    gameObject.SetActive(false);
                }
                break;
            case PopupButtonAction.POPUP_OPEN_DEPARTMENT_STATISTIC:
                {
                    HospitalManagementPanelController.Instance.gameObject.SetActive(true);

                    HospitalManagementPanelController.Instance.SetTab(HospitalManagementPanelController.HospitalManagementTabs.DEPARTMENT_STATISTICS);
                    Solrelix.NotificationManager.GetInstance().RemoveTopPopup();
                    gameObject.SetActive(false);
                }
                break;
            // Hands every character of the last entry in GlobalScriptManager's m_scriptEntities to
            // player control. If there are no script entities, it only logs an error. The popup is
            // dismissed in either case.
            case PopupButtonAction.POPUP_TAKE_OVER_EVENT_PATIENTS:
                {
                    if (Solrelix.GlobalScriptManager.GetInstance().m_scriptEntities.Count > 0)
                    {
                        foreach (GLib.EntityIDPointer<GLib.Entity> entity in Solrelix.GlobalScriptManager.GetInstance().m_scriptEntities[Solrelix.GlobalScriptManager.GetInstance().m_scriptEntities.Count - 1].m_stateData.m_characters)
                        {
                            entity.GetEntity().GetComponent<Solrelix.BehaviorPatient>().SetPlayerControl();
                        }
                    }
                    else
                    {
                        Debug.LogError("No event active to take over patients");
                    }
                    Solrelix.NotificationManager.GetInstance().RemoveTopPopup();
                    gameObject.SetActive(false);
                }
                break;
            // Combines POPUP_ACCEPT_EVENT and POPUP_TAKE_OVER_EVENT_PATIENTS. The event script is
            // activated first, and only after that is the last entry of m_scriptEntities read for
            // its characters.
            case PopupButtonAction.POPUP_ACCEPT_EVENT_TAKE_OVER_EVENT_PATIENTS:
                {
                    Solrelix.NotificationManager.GetInstance().RemoveTopPopup();
                    gameObject.SetActive(false);
                    GameTimeController.Instance.Unpause();
                    GLib.SoundEngine.Instance.SetPaused(false);
                    Solrelix.GlobalScript obj = Solrelix.SolrelixEntityFactory.InstantiateGlobalScript(TutorialController.Instance.m_state.m_randomEvent, true);
                    obj.Activate();
                    if (Solrelix.GlobalScriptManager.GetInstance().m_scriptEntities.Count > 0)
                    {
                        foreach (GLib.EntityIDPointer<GLib.Entity> entity in Solrelix.GlobalScriptManager.GetInstance().m_scriptEntities[Solrelix.GlobalScriptManager.GetInstance().m_scriptEntities.Count - 1].m_stateData.m_characters)
                        {
                            entity.GetEntity().GetComponent<Solrelix.BehaviorPatient>().SetPlayerControl();
                        }
                    }
                    else
                    {
                        Debug.LogError("No event active to take over patients");
                    }
                    Solrelix.NotificationManager.GetInstance().ClearMessage(m_message);
                }
                break;
            default:
                throw new ArgumentOutOfRangeException("action", action, null);
        }
    }

    /// <summary>
    /// Shows a message. Call it before the panel becomes active, since Update and the button
    /// handlers read m_message. The delegates default to null for buttons that don't use
    /// POPUP_CUSTOM_DELEGATE. The level label is read from the message parameter because m_message
    /// is not assigned yet at this point.
    /// </summary>
    public void Set(Solrelix.NotificationMessage message, PopupButtonDelegate delegateA = null, PopupButtonDelegate delegateB = null, PopupButtonDelegate delegateC = null)
    {
        m_textMessageLevel.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(PlayerProfile.Instance.GetNotificationLevel(message.m_textTitleLocID).ToString());
        // Hidden first; SetParams shows it again only for a character in a non-default department.
        m_iconDepartment.SetActive(false);
        // A button is shown exactly when its action is not POPUP_HIDDEN_BUTTON.
        m_buttonA.SetActive(message.m_actionButtonA != PopupButtonAction.POPUP_HIDDEN_BUTTON);
        m_buttonB.SetActive(message.m_actionButtonB != PopupButtonAction.POPUP_HIDDEN_BUTTON);
        m_buttonC.SetActive(message.m_actionButtonC != PopupButtonAction.POPUP_HIDDEN_BUTTON);
        m_delegateButtonA = delegateA;
        m_delegateButtonB = delegateB;
        m_delegateButtonC = delegateC;

        SetParams(message);
        // SetParams has to run first, because UpdateColors reads m_message.
        UpdateColors();
    }

    private void SetParams(Solrelix.NotificationMessage message)
    {
        m_message = message;
        // If the message has a character whose entity still resolves, that character's full name
        // and the portrait texture from PortraitManager are shown. Otherwise the portrait is
        // hidden, an icon is shown and the name is cleared.
        if (m_message.m_character != null && m_message.m_character.GetEntity() != null)
        {
            m_textCharacterName.GetComponentInChildren<Text>().text = m_message.m_character.GetEntity().GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
            m_portraitBackground.SetActive(true);
            m_portrait.SetActive(true);
            m_icon.SetActive(false);
            m_portrait.GetComponent<RawImage>().texture = PortraitManager.Instance.GetSlot(m_message.m_character.GetEntity()).GetTexture();
        }
        else
        {
            m_portraitBackground.SetActive(false);
            m_portrait.SetActive(false);
            m_icon.SetActive(true);
            // The icon is chosen in this order: a positive numeric m_iconOverride, then a
            // non-empty m_iconOverrideAssetID, and otherwise the fixed icon 228. An override of 0
            // or less counts as unset.
            if (message.m_iconOverride > 0)
            {
                m_icon.GetComponent<IconController>().SetIcon(message.m_iconOverride);
            }
            else if (!String.IsNullOrEmpty(message.m_iconOverrideAssetID))
            {
                m_icon.GetComponent<IconController>().SetIcon(message.m_iconOverrideAssetID);
            } 
            else 
            { 
                m_icon.GetComponent<IconController>().SetIcon(228); 
            }
            m_textCharacterName.GetComponentInChildren<Text>().text = String.Empty;
        }
        UIManager.UpdateFont(m_textMessageTitle);
        UIManager.UpdateFont(m_textCharacterName);
        // If the title or text loc ID is empty, that text keeps whatever the previous message set.
        if (!String.IsNullOrEmpty(m_message.m_textTitleLocID))
        {
            m_textMessageTitle.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_message.m_textTitleLocID);
        }
        if (!String.IsNullOrEmpty(m_message.m_textLocID))
        {
            m_textMessage.GetComponentInChildren<Text>().text =  m_message.GetLocalizedMessage();
            // The body is placed below the title. At a UI scale above 1 with a title longer than
            // 33 characters, the title height is fixed at 45; otherwise the title's preferred
            // height is used. For example, a preferred height of 30 puts the body at y = -30 - 24
            // = -54.
            int textSize = m_textMessageTitle.GetComponentInChildren<Text>().text.Length;
            float titleHeight = UIManager.GetUIScale() > 1f && textSize > 33 ? 45 : m_textMessageTitle.GetComponent<Text>().preferredHeight;
            m_textMessage.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_textMessage.GetComponent<RectTransform>().anchoredPosition.x, -titleHeight-24);
        }
        if (m_message.m_character != null && m_message.m_character.GetEntity() != null)
        {
            Solrelix.Department dep = m_message.m_character.GetEntity().GetComponent<Solrelix.Behavior>().GetDepartment();
            if (dep != null)
            {
                // Characters in DPT_DEFAULT show no department icon. Any other department shows
                // the icon numbered one above its type's IconID, and Update is called on it right
                // away.
                if(dep.GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_DEFAULT"))
                {
                    m_iconDepartment.SetActive(false);
                }
                else
                {
                    m_iconDepartment.SetActive(true);
                    m_iconDepartment.GetComponent<IconController>().SetIcon(dep.GetDepartmentType().IconID + 1);
                    m_iconDepartment.GetComponent<IconController>().Update();
                }
            }
            else
            {
                m_iconDepartment.SetActive(false);
            }
        }
        else
        {
            m_iconDepartment.SetActive(false);
        }
        // Button labels are looked up by the action enum's name, so hidden buttons get a label as
        // well.
        m_buttonA.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_message.m_actionButtonA.ToString());
        m_buttonB.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_message.m_actionButtonB.ToString());
        m_buttonC.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_message.m_actionButtonC.ToString());
    }
}
