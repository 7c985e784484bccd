/*
 * Drives one workspace card in the staff logistics UI with a day slot and a night slot, each
 * showing either an assigned employee's portrait with role icons or an empty-slot icon for the
 * card's staff type. Init stores the selection panel, staff type and workspace tile and wires the
 * two assign buttons. SetCharacter then fills both slots and rebuilds the slot button listeners,
 * so the two delegate setters must run before it for clicks to be wired. Assign clicks and clicks
 * on empty slots go through CheckWorkspaceRules, which posts a status-bar warning and a forbidden
 * sound when it refuses, before OpenHiringCard sets up the shared hiring panel for the shift and
 * staff type. Pointer enter and exit toggle the button panels, and Update feeds the staff tooltip
 * with a slot's employee when that slot's tooltip is due.
 */
using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Unity UI component placed on the card; the two pointer interfaces let the EventSystem call
/// OnPointerEnter and OnPointerExit when the cursor crosses the card's raycast area.
/// </summary>
public class LogisticsWorkspacePanelController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// The fields below come in day and night pairs; the day field serves the day slot path and its
    /// Night twin serves the night slot path, so a layout change to one slot usually needs the
    /// matching field changed too.
    /// </summary>
    public GameObject m_portrait;
    public GameObject m_portraitNight;
    public GameObject m_icon;
    public GameObject m_iconNight; 
    /// <summary>
    /// Backgrounds and shift icons are recoloured and given new icons in Init only when the
    /// workplace colour view setting is on; otherwise they keep their prefab look.
    /// </summary>
    public GameObject m_backgroundDay;
    public GameObject m_backgroundNight;
    public GameObject m_shifIconDay;
    public GameObject m_shoftIconNight;
    public GameObject m_emptyRolesDay;
    public GameObject m_emptyRolesNight;
    /// <summary>
    /// Slot buttons whose onClick listeners PrepareButtonSelection rebuilds on every SetCharacter
    /// call; Init also adds a HoverTooltipDelay to each, and Update polls it.
    /// </summary>
    public GameObject m_button;
    public GameObject m_buttonNight;
    /// <summary>
    /// Shown on pointer enter and hidden on exit; either one may be left unassigned, because both
    /// handlers null-check it.
    /// </summary>
    public GameObject m_panelButtons;
    public GameObject m_panelButtonsNight;
    /// <summary>
    /// Assign buttons, wired once in Init through SetButton; a click opens the character selection
    /// panel for that button's shift.
    /// </summary>
    public GameObject m_buttonAssign;
    public GameObject m_buttonAssignNight;
    public GameObject m_dayRolesParent;
    public GameObject m_nightRolesParent;

    /// <summary>
    /// Pools of role icon objects that FillCharacter fills from the front, hiding the entries after
    /// the last shown role. Each list must hold at least as many entries as the roles a character
    /// can show, because FillCharacter indexes it by the running count of shown roles.
    /// </summary>
    public List<GameObject> m_dayRoles;
        public List<GameObject> m_nightRoles;

        /// <summary>
        /// Selection panel handed in by Init; SetButton moves it under this card on each assign
        /// click, so whichever card was clicked last holds it.
        /// </summary>
        private GameObject m_selectCharactersPanel;
        /// <summary>
        /// Shift of the assign button clicked last; the hiring button inside the selection panel
        /// opens the hiring card for this value.
        /// </summary>
        private Shift m_shift;

        /// <summary>
        /// Employees last passed to SetCharacter for each slot, kept as ID pointers; Update
        /// resolves them every frame to feed the staff tooltip and skips a slot whose pointer
        /// resolves to null.
        /// </summary>
        private EntityIDPointer<Entity> m_selectedDayCharacter;
        private EntityIDPointer<Entity> m_selectedNightCharacter;
        
        /// <summary>
        /// Called with the slot's shift when a slot button is clicked on a filled slot, or on an
        /// empty slot while a character is already selecting a workspace.
        /// </summary>
        public delegate void WorkspaceButtonClickedDelegate ( Shift shift);
        /// <summary>
        /// PrepareButtonSelection attaches a click listener only when this is set, so
        /// SetWorkspaceButtonClickedDelegate has to run before SetCharacter.
        /// </summary>
        private WorkspaceButtonClickedDelegate m_delegateOnClicked;
        
        
        
        /// <summary>
        /// Receives the index picked in the selection panel along with this card's staff type and
        /// the assign button's shift; its bool result is returned to the panel.
        /// </summary>
        public delegate bool WorkspaceCharacterSelectedDelegate (int index, DisplayedCharacterType displayedCharacterType, Shift shift);
        /// <summary>
        /// Besides being invoked from the selection panel, its presence keeps empty slot buttons
        /// visible in PrepareButtonSelection.
        /// </summary>
        private WorkspaceCharacterSelectedDelegate m_delegateCharacterSelected;
        
        
        /// <summary>
        /// Staff type set by Init. It picks the empty-slot icon in FillWorkspace and the hiring
        /// setup in OpenHiringCard. FillWorkspace accepts five values and OpenHiringCard four (no
        /// PATIENT); any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public DisplayedCharacterType m_characterType;
        /// <summary>
        /// Results of FillCharacter or FillWorkspace for each slot. Both return true, so after
        /// SetCharacter these are true, and clicks are then refused only while HiringManager holds
        /// a hired character.
        /// </summary>
        private bool m_interactionsAllowedDay = false;
        private bool m_interactionsAllowedNight = false;
        
        /// <summary>
        /// Set true by OnPointerEnter and false by OnPointerExit.
        /// </summary>
        public bool m_underCursor;
        
        /// <summary>
        /// Tile object this card stands for. The click handlers resolve it again when they run, so
        /// it must still resolve to an entity at click time.
        /// </summary>
        private EntityIDPointer<TileObject> m_workspace;

        /// <summary>
        /// Must run before SetCharacter and before any click, because it sets the panel, staff type
        /// and workspace that the handlers read.
        /// </summary>
        public void Init(GameObject selectCharactersPanel, GameObject characterCard, DisplayedCharacterType characterType, TileObject tileObject)
        {
            m_selectCharactersPanel = selectCharactersPanel;
            m_characterType = characterType;
            m_workspace = tileObject;
            // The HoverTooltipDelay components added here are what Update polls to decide when to
            // refresh the staff tooltip data.
            m_button.AddComponent<HoverTooltipDelay>();
            m_buttonNight.AddComponent<HoverTooltipDelay>();
            
            // With the workplace colour view setting on, the day background gets the workspace day
            // colour, the night background gets the tutorial info colour, and both shift icons get
            // fixed icon IDs; with it off the prefab values stay.
            if (SettingsManager.Instance.m_viewSettings.m_showWorkplaceColor.m_value)
            {
                m_backgroundDay.GetComponent<Image>().color = UISettings.Instance.WORKSPACE_COLOR_DAY;
                m_backgroundNight.GetComponent<Image>().color = UISettings.Instance.TUTORIAL_COLOR_INFO;
                m_shifIconDay.GetComponent<IconController>().SetIcon(85);
                m_shoftIconNight.GetComponent<IconController>().SetIcon(87);
            }
            
            // Both assign buttons share the staff type and tile but each captures its own shift in
            // its click delegate.
            SetButton(m_buttonAssign, characterType, tileObject, Shift.DAY);
            SetButton(m_buttonAssignNight, characterType, tileObject, Shift.NIGHT);

        }
		
	/// <summary>
	/// Removes the button's onClick listeners and installs an IconButtonController click delegate;
	/// a null button is skipped. The room is looked up when the button is clicked, not when it is
	/// wired, so it follows the workspace's position at click time.
	/// </summary>
	public void SetButton ( GameObject button, DisplayedCharacterType characterType, TileObject tileObject, Shift shift)
	{
		
		if(  button != null )  {
			                   button.GetComponent<Button> ().onClick.RemoveAllListeners();


                button.GetComponent<IconButtonController>().SetOnClickedDelegate(
                    delegate
                    {
                        // Resolved from m_workspace on each click, so the checks below always see
                        // the room the workspace currently stands in.
                        Room room = MapScriptInterface.Instance.GetRoomAt (
                            m_workspace.GetEntity().m_state.m_position, m_workspace.GetEntity().GetFloorIndex());
                        
                        // While HiringManager holds a hired character, the panel does not open and
                        // only the forbidden sound plays.
                        if ( HiringManager.Instance.HiredCharacter == null )
                        {
                            // forHiring false lets the room hold one employee before it counts as
                            // full. With one employee in a janitor admin room, 1 > 1 is false, so
                            // the panel opens; the hiring button below passes true, so 1 > 0
                            // refuses there.
                            if (!CheckWorkspaceRules(room, shift, false))
                            {
                                return;
                            }
                            
                            // The panel's fields are set before it is activated, so it opens
                            // already set for this card's staff type with its hiring button
                            // enabled.
                            m_selectCharactersPanel.GetComponent<SelectCharacterFloatingController>().m_characterType = characterType;
                            
                            m_selectCharactersPanel.GetComponent<SelectCharacterFloatingController>().m_openHiringPanelButton = true;
                            // Stored in a field because the panel's hiring button opens the hiring
                            // card through it; a later assign click on either shift overwrites it.
                            m_shift = shift;   
                            // The inner hiring button checks the rules again with forHiring true
                            // and no other-shift character. On this path a night clinic room is
                            // therefore refused whenever its department does not accept
                            // outpatients.
                            m_selectCharactersPanel.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(delegate()
                            {
                                if (!CheckWorkspaceRules(room,shift, true, null))
                                {
                                    return;
                                }
                                OpenHiringCard(m_shift);
                            });


                            // This room comes from the tileObject passed to SetButton, while the
                            // click-time checks above use m_workspace; Init passes the same tile
                            // for both.
                            m_selectCharactersPanel.GetComponent<SelectCharacterFloatingController>().m_room = MapScriptInterface.Instance.GetRoomAt (tileObject.m_state.m_position, tileObject.GetFloorIndex ());
                            m_selectCharactersPanel.SetActive (true);
                            // Reparenting under this card, then zeroing the anchored position and
                            // forcing unit scale, centres the panel on the card and discards the
                            // local scale SetParent adjusted to keep its world size.
                            m_selectCharactersPanel.transform.SetParent (transform);
                            m_selectCharactersPanel.GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;
                            m_selectCharactersPanel.GetComponent<RectTransform> ().localScale = Vector3.one;

                            // Forwards the picked index with the captured staff type and shift;
                            // when no character-selected delegate is set, the panel gets false.
                            m_selectCharactersPanel.GetComponent<SelectCharacterFloatingController> ().SetOnClickedDelegate (
                                delegate ( int index )
                                {
                                    if (m_delegateCharacterSelected != null)
                                    {
                                        return m_delegateCharacterSelected.Invoke (index, characterType, shift);
                                    }
                                    return false;
                                });
                            // Confirms the panel opening; the refused branch below plays the
                            // forbidden sound instead.
                            UISoundManager.sm_instance.PlaySoundEvent ("SFX_UI_BEEP", 1.0f);
                        }
                        else
                        {
                            UISoundManager.sm_instance.PlaySoundEvent ("SFX_UI_FORBIDDEN", 1.0f);
                        }
                    });
		}
	}
	
	/// <summary>
	/// Moving the card to the last sibling index makes uGUI draw it after its siblings, so its
	/// button panels are not covered by neighbouring cards.
	/// </summary>
	public void OnPointerEnter(PointerEventData eventData)
	{
		GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
		if (m_panelButtons != null )
		{
			m_panelButtons.SetActive(true);
		}
		
		if ( m_panelButtonsNight != null )
		{
			m_panelButtonsNight.SetActive(true);
		}
		m_underCursor = true;
	}
	
	/// <summary>
	/// Hides both button panels and clears m_underCursor; the sibling order changed on enter is
	/// left as it is.
	/// </summary>
	public void OnPointerExit(PointerEventData eventData)
	{
		if (m_panelButtons != null)
		{
			m_panelButtons.SetActive(false);
		}
		
		if (m_panelButtonsNight != null)
		{
			m_panelButtonsNight.SetActive(false);
		}
		m_underCursor = false;
	}
    
    /// <summary>
    /// Fills the day slot from character and the night slot from characterNight, where null means
    /// an empty slot, then rewires both slot buttons. Each button receives the other shift's
    /// character, which CheckWorkspaceRules uses in its night clinic rule.
    /// </summary>
    public void SetCharacter(Entity character, Entity characterNight)
        {

            if (character != null)
            {
                m_interactionsAllowedDay = FillCharacter(character, m_portrait, m_emptyRolesDay, m_icon, m_dayRoles,
                    m_dayRolesParent);
            }
            else
            {
                m_interactionsAllowedDay = FillWorkspace(m_portrait, m_emptyRolesDay, m_icon, Shift.DAY, m_dayRolesParent);
            }
            // Stored after filling so Update can show this employee in the tooltip.
            m_selectedDayCharacter = character;
            
            // The day button is prepared before the night slot is filled. Its listener captures
            // the values passed now, so a later change takes effect only after another
            // SetCharacter call.
            PrepareButtonSelection(m_button, m_interactionsAllowedDay, character, Shift.DAY, characterNight);
            
            if (characterNight != null)
            {
                m_interactionsAllowedNight = FillCharacter(characterNight, m_portraitNight, m_emptyRolesNight, m_iconNight, m_nightRoles,
                    m_nightRolesParent);
            }
            else
            {
                m_interactionsAllowedNight = FillWorkspace(m_portraitNight, m_emptyRolesNight, m_iconNight, Shift.NIGHT, m_nightRolesParent);
            }
            m_selectedNightCharacter = characterNight;
            
            PrepareButtonSelection(m_buttonNight, m_interactionsAllowedNight, characterNight, Shift.NIGHT, character);
        }
        
        /// <summary>
        /// Shows the employee's portrait and a row of role icons, hides the empty-slot visuals, and
        /// centres the row by how many icons were shown. It returns true.
        /// </summary>
        private bool FillCharacter (Entity character, GameObject portrait, GameObject emptyRoles, GameObject icon,
            List<GameObject> roles, GameObject roleParent)
        {
            // The portrait texture comes from this character's PortraitManager slot.
            portrait.GetComponent<RawImage> ().texture = PortraitManager.Instance.GetSlot (character).GetTexture ();
            emptyRoles.SetActive (false);
            roleParent.SetActive(true);
            portrait.SetActive (true);
            icon.SetActive (false);

            // The character must carry an EmployeeComponent, since it is dereferenced for every
            // role below.
            var employeeComponent = character.GetComponent<EmployeeComponent>();
            int index = 0;
            // Roles are visited in the order the database returns them, so the icon row follows
            // that order; only roles the employee has an occupation for can take a slot.
            foreach ( var employeeRole in Database.Instance.GetEntries<GameDBEmployeeRole>() )
            {
                if ( employeeComponent.HasOccupationForRole(employeeRole))
                {
                    // A role that is always checked and forces a workspace gets the base+3 icon
                    // whenever the employee's home room resolves and its room type has the role's
                    // workspace tag; in that case the skill and workspace checks below are
                    // skipped.
                    if ( employeeRole.AlwaysChecked && employeeRole.ForceWorkSpace 
                        && employeeComponent.m_state.m_homeRoom != null 
                        &&  employeeComponent.m_state.m_homeRoom.GetEntity() != null
                        &&  employeeComponent.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag(employeeRole.ForceWorkSpaceTag))
                    {
                        roles[index].SetActive(true);
                        roles[index].GetComponent<IconController>().SetIcon(GetRoleIcon(employeeRole, employeeComponent)+3);
                        index++;
                    }
                    else
                    {    
                        // Without the skill or the workspace for the role, it still shows with
                        // base+3 if the employee holds it; otherwise it is left out and takes no
                        // slot.
                        if (!employeeComponent.HasSkillForRole(employeeRole) ||
                            !employeeComponent.HasWorkspaceForRole(employeeRole))
                        {
                            if (employeeComponent.HasRole(employeeRole))
                            {
                                roles[index].SetActive(true);
                                roles[index].GetComponent<IconController>().SetIcon(GetRoleIcon(employeeRole, employeeComponent)+3);
                                index++;
                            }
                        }
                        else
                        {
                            roles[index].SetActive(true);
                            // With both skill and workspace the role always takes a slot: base+3
                            // if held, base+4 if only possible. For example, a role whose
                            // GetRoleIcon result is 40 shows icon 43 when held and 44 when not.
                            roles[index].GetComponent<IconController>().SetIcon(employeeComponent.HasRole(employeeRole) ? GetRoleIcon(employeeRole, employeeComponent)+3 : GetRoleIcon(employeeRole, employeeComponent)+4);
                            index++;
                        }
                    }
                }
            }
            // Hides the remaining pool entries so icons from a previous character with more roles
            // do not stay visible.
            for (int i = index; i < roles.Count; i++)
            {
                roles[i].SetActive(false);
            }

            // Each shown icon moves the row 10 units left from 30: zero icons give 30, three give
            // 0 and five give -20.
            int pivot = 30 - 10 * index;
            
            // The Vector3 is converted to the Vector2 anchoredPosition, so z is dropped.
            roleParent.GetComponent<RectTransform>().anchoredPosition = new Vector3(pivot, 0, 0);
            
            return true;
        }

        /// <summary>
        /// Picks the base icon ID that FillCharacter offsets. An Icon of -1 takes the department
        /// type's DiagnosisRoleIcon, a DoubleRole in a DPT_EMERGENCY department takes
        /// EmergencyIcon, and any other role takes Icon. Both special cases need the employee's
        /// department pointer to resolve.
        /// </summary>
        private int GetRoleIcon(GameDBEmployeeRole employeeRole, EmployeeComponent employeeComponent)
        {
            if (employeeRole.Icon == -1)
            {
                return employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_departmentType.Entry.DiagnosisRoleIcon;
            }
            if (employeeRole.DoubleRole && employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"))
            {
                return employeeRole.EmergencyIcon;
            }
            return employeeRole.Icon;
        }

        /// <summary>
        /// Shows the empty-slot state: clears and hides the portrait, hides the role row, shows the
        /// staff-type icon and the empty-roles marker, and returns true for the staff types handled
        /// below.
        /// </summary>
        private bool FillWorkspace (GameObject portrait, GameObject emptyRoles, GameObject icon, Shift shift, GameObject roleParent)
        {
            portrait.GetComponent<RawImage> ().texture = null;
            
            roleParent.SetActive(false);
            portrait.SetActive (false);
            icon.SetActive (true);
            emptyRoles.SetActive (true);

            Room room = MapScriptInterface.Instance.GetRoomAt (m_workspace.GetEntity().m_state.m_position, m_workspace.GetEntity().GetFloorIndex ());

            // The icon follows the card's staff type; PATIENT uses a literal icon ID instead of an
            // IconManager constant.
            switch (m_characterType)
            {
                case DisplayedCharacterType.DOCTOR:
                    icon.GetComponent<IconController>().SetIcon(IconManager.ICON_DOCTOR);
                    break;
                case DisplayedCharacterType.NURSE:
                    icon.GetComponent<IconController>().SetIcon(IconManager.ICON_NURSE);
                    break;
                case DisplayedCharacterType.LAB_SPECIALIST:
                    icon.GetComponent<IconController>().SetIcon(IconManager.ICON_LAB);
                    break;
                case DisplayedCharacterType.JANITOR:
                    icon.GetComponent<IconController>().SetIcon(IconManager.ICON_JANITOR);
                    break;
                case DisplayedCharacterType.PATIENT:
                    icon.GetComponent<IconController>().SetIcon(150);
                    break;
                default:
                    throw new ArgumentOutOfRangeException ("characterType", m_characterType, null);
            }

            return true;
        }
        
        /// <summary>
        /// Rebuilds one slot button. When a click delegate is set, the old listeners are removed
        /// and a single listener is added that captures this call's arguments; otherwise the
        /// button's listeners stay as they were.
        /// </summary>
        private void PrepareButtonSelection(GameObject button, bool interactionsAllowed,  Entity character, Shift shift, Entity otherShiftCaracter )
        {
            if ( m_delegateOnClicked != null )
            {
                button.GetComponent<Button>().onClick.RemoveAllListeners();
                button.GetComponent<Button>().onClick.AddListener(delegate ()
                {
                    // A refused click, because interactions are off or a hired character is
                    // pending, only plays the forbidden sound.
                    if (interactionsAllowed && HiringManager.Instance.HiredCharacter == null)
                    {
                        // An empty slot opens the hiring card directly after the rules check with
                        // forHiring true, but only when no character is selecting a workspace. A
                        // filled slot, or an empty one during such a selection, goes to the click
                        // delegate instead.
                        if (character == null &&
                            LogisticsUIController.Instance.m_characterSelectingWorkspace == null)
                        {
                            Room room = MapScriptInterface.Instance.GetRoomAt (
                                m_workspace.GetEntity().m_state.m_position, m_workspace.GetEntity().GetFloorIndex());
                            if (!CheckWorkspaceRules(room, shift, true,otherShiftCaracter))
                            {
                                return;
                            }
                                
                            OpenHiringCard(shift);
                        } else{
                            m_delegateOnClicked(shift);
                        }
                    }
                    else
                    {
                        UISoundManager.sm_instance.PlaySoundEvent ("SFX_UI_FORBIDDEN", 1.0f);
                    }
                });
            }
            
            // The button stays visible for a filled slot, and for an empty slot only when a
            // character-selected delegate exists, so SetDelegateCharacterSelected must also run
            // before SetCharacter.
            button.SetActive( character != null || m_delegateCharacterSelected != null);
        }
        
        /// <summary>
        /// Decides whether a shift in room can be staffed. Each refusal posts a localized
        /// status-bar warning for the tweakable duration, plays the forbidden sound and returns
        /// false. The checks run in order and the first failure wins. forHiring lowers the
        /// full-room threshold, and otherShiftCharacter feeds the night clinic rule.
        /// </summary>
        public static bool CheckWorkspaceRules(Room room, Shift shift, bool forHiring, Entity otherShiftCharacter = null)
        {
            
            // A locked department refuses all of its rooms except hospitalization workspaces,
            // which the hospitalization lock below governs.
            if (room.m_roomPersistentData.m_department.GetEntity().m_departmentPersistentData.m_locked && !room.m_roomPersistentData.m_roomType.Entry.HasTag("hospitalization_workspace"))
            {
                MapEditorUIController.Instance.m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarTimedText(StringTable.GetInstance().GetLocalizedText("NO_SHIFT_LOCKED_CLINIC", new string[0]), Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_STATUS_BAR_MESSAGE_DURATION").Value, IconManager.ICON_WARNING_YELLOW);
                UISoundManager.sm_instance.PlaySoundEvent ("SFX_UI_FORBIDDEN", 1.0f);
                return false;
            }

            // A locked hospitalization refuses only hospitalization workspaces, the reverse of the
            // check above.
            if (room.m_roomPersistentData.m_department.GetEntity().m_departmentPersistentData.m_hospitalizationLocked &&  room.m_roomPersistentData.m_roomType.Entry.HasTag("hospitalization_workspace") )
            {
                MapEditorUIController.Instance.m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarTimedText(StringTable.GetInstance().GetLocalizedText("NO_SHIFT_LOCKED_HOSPITALIZATION", new string[0]), Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_STATUS_BAR_MESSAGE_DURATION").Value, IconManager.ICON_WARNING_YELLOW);
                UISoundManager.sm_instance.PlaySoundEvent ("SFX_UI_FORBIDDEN", 1.0f);
                return false;
            }

            // A room is full when this shift has more employees than countForFull. Hiring (0)
            // needs an empty shift, while the selection panel path (1) allows one employee; with
            // two employees both paths refuse.
            int countForFull = forHiring ? 0 : 1;
            
            // Janitor admin workplaces count as single-employee rooms, except gift shops, which
            // skip this check.
            if (room.m_roomPersistentData.m_roomType.Entry.HasTag("janitor_admin_workplace") && 
                !room.m_roomPersistentData.m_roomType.Entry.HasTag("gift_shop") &&
                room.GetEmployeeCount(shift) > countForFull)
            {
                MapEditorUIController.Instance.m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarTimedText(StringTable.GetInstance().GetLocalizedText("NOTIF_ROOM_FULL", new string[0]), Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_STATUS_BAR_MESSAGE_DURATION").Value, IconManager.ICON_WARNING_YELLOW);
                UISoundManager.sm_instance.PlaySoundEvent ("SFX_UI_FORBIDDEN", 1.0f);
                return false;
            }

            // Outpatient rooms, and lab specialist workspaces in the DPT_RADIOLOGY department,
            // follow the same capacity rule.
            if ((room.m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients
                 || (room.m_roomPersistentData.m_department.GetEntity().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY") 
                     && room.m_roomPersistentData.m_roomType.Entry.HasTag("lab_specialist_workspace") ) ) 
                && room.GetEmployeeCount(shift) > countForFull)
            {
                
                MapEditorUIController.Instance.m_buildingPanel.GetComponent<BuildingPanelController>().SetStatusBarTimedText(StringTable.GetInstance().GetLocalizedText("NOTIF_ROOM_FULL", new string[0]), Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_STATUS_BAR_MESSAGE_DURATION").Value, IconManager.ICON_WARNING_YELLOW);
                UISoundManager.sm_instance.PlaySoundEvent ("SFX_UI_FORBIDDEN", 1.0f);
                return false;
            }

            // Room types flagged NoNightShift refuse night staffing before any of the later checks
            // run.
            if (shift == Shift.NIGHT && room.m_roomPersistentData.m_roomType.Entry.NoNightShift)
            {
                 MapEditorUIController.Instance.m_buildingPanel.GetComponent<BuildingPanelController>()
                        .SetStatusBarTimedText(
                            StringTable.GetInstance().GetLocalizedText("NO_NIGHT_SHIFT_ALLOWED", new string[0]),
                            Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_STATUS_BAR_MESSAGE_DURATION")
                                .Value, IconManager.ICON_WARNING_YELLOW);
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1.0f);
                    return false;
            }

            // Rooms in a department whose type has NoDiagnoses, and janitor workspaces, are
            // accepted here, so they skip the night clinic rules that follow.
            if ((room.m_roomPersistentData.m_department.GetEntity().GetDepartmentType().NoDiagnoses
                 || room.m_roomPersistentData.m_roomType.Entry.HasTag("janitor_workspace")))
            {
                return true;
            }

            // At night a clinic room needs its department to accept outpatients, or a character on
            // the other shift. Outside DPT_EMERGENCY it also needs the emergency department to
            // accept outpatients and the hospital to have an emergency night clinic.
            if (shift == Shift.NIGHT && Department.IsRoomClinicRoom(room.m_roomPersistentData.m_department.GetEntity().GetDepartmentType(), room.m_roomPersistentData.m_roomType.Entry))
            {
                if (!room.m_roomPersistentData.m_department.GetEntity().AcceptsOutpatients() && otherShiftCharacter == null)
                {
                    MapEditorUIController.Instance.m_buildingPanel.GetComponent<BuildingPanelController>()
                        .SetStatusBarTimedText(
                            StringTable.GetInstance().GetLocalizedText("NO_NIGHT_SHIFT_WITHOUT_DAY_CLINIC", new string[0]),
                            Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_STATUS_BAR_MESSAGE_DURATION")
                                .Value, IconManager.ICON_WARNING_YELLOW);
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1.0f);
                    return false;
                }
                var depType = room.m_roomPersistentData.m_department.GetEntity().GetDepartmentType();
                // GetDepartmentOfType's result is dereferenced, so an emergency department must
                // exist when this branch runs.
                if ( depType != Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"))
                {
                    // Either missing condition posts the same NO_NIGHT_SHIFT_WITHOUT_EMERGENCY
                    // message.
                    if ( !MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY")).AcceptsOutpatients() || !Hospital.Instance.HasEmergencyNightClinic())
                    {
                        MapEditorUIController.Instance.m_buildingPanel.GetComponent<BuildingPanelController>()
                            .SetStatusBarTimedText(
                                StringTable.GetInstance().GetLocalizedText("NO_NIGHT_SHIFT_WITHOUT_EMERGENCY",
                                    new string[0]),
                                Database.Instance
                                    .GetEntry<GameDBTweakableFloat>("TWEAKABLE_STATUS_BAR_MESSAGE_DURATION").Value,
                                IconManager.ICON_WARNING_YELLOW);
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1.0f);
                        return false;
                    }
                    
                }
            }

            return true;
        }

        /// <summary>
        /// Points HiringManager at this workspace and sets up the shared hiring panel for the
        /// shift, room kind and staff type before showing it. After the switch it refreshes the
        /// required-staff numbers, forces one panel Update so the new setup shows at once, raises
        /// the hiring-card-opened global event and adjusts the texts.
        /// </summary>
        private void OpenHiringCard(Shift shift)
        {

            HiringManager.Instance.m_workspace = m_workspace;
            // This lookup uses the workspace's default use tile, while the click handlers use its
            // position; the tags below are read from this room.
            var workspaceRoom = MapScriptInterface.Instance.GetRoomAt(HiringManager.Instance.m_workspace.GetEntity().GetDefaultUseTile(), 
                HiringManager.Instance.m_workspace.GetEntity().GetFloorIndex());
            
            // Any room without the hospitalization_workspace tag is treated as a clinic room.
            var clinicRoom = !workspaceRoom.m_roomPersistentData.m_roomType.Entry.HasTag("hospitalization_workspace");
            var isSonography = workspaceRoom.m_roomPersistentData.m_roomType.Entry.HasTag("sonography_unit");
            var isCardio = workspaceRoom.m_roomPersistentData.m_roomType.Entry.HasTag("cardio_unit");
            var isNeuro = workspaceRoom.m_roomPersistentData.m_roomType.Entry.HasTag("neurology_unit");
            var isPharmacy = workspaceRoom.m_roomPersistentData.m_roomType.Entry.HasTag("pharmacy");
            var isGiftShop = workspaceRoom.m_roomPersistentData.m_roomType.Entry.HasTag("gift_shop");
            var isJanitorAdmin = workspaceRoom.m_roomPersistentData.m_roomType.Entry.HasTag("janitor_admin");    
            
            // The panel's parent is activated first, because the panel is visible only while its
            // parent is active.
            MapEditorUIController.Instance.m_hiringPanel.transform.parent.gameObject.SetActive(true);
            MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().UpdateShift(shift, clinicRoom);
            MapEditorUIController.Instance.m_hiringPanel.SetActive(true);
            
            MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SortHiringSpecializationsButtons(clinicRoom);

            
            // The staff type selects the character type, icon and localized title. Doctor choices
            // depend on the hospital's active department, not on the workspace room's department.
            switch (m_characterType)
            {
                case DisplayedCharacterType.DOCTOR:
                    // In a DPT_EMERGENCY clinic room the doctor icon is a fixed management icon.
                    // Other clinic rooms use the department's custom dark-background icon when one
                    // is set, otherwise its IconID plus 2. Clinic rooms hire doctors with interns;
                    // hospitalization rooms hire plain doctors.
                    if (Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY") && clinicRoom)
                    {
                        MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetCharacterType(SolrelixTypes.CharacterDoctorWithInterns, IconManager.ICON_DOCTOR_MANAGEMENT - 4, StringTable.GetInstance().GetLocalizedText("DOCTOR", new string[0]));
                    }
                    else if (clinicRoom)
                    {
                        if (Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().CustomIcon_1_DarkBackgroundAssetRef != null)
                        {
                            MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetCharacterType(SolrelixTypes.CharacterDoctorWithInterns, Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().CustomIcon_1_DarkBackgroundAssetRef.XmlID, StringTable.GetInstance().GetLocalizedText("DOCTOR", new string[0]));
                        }
                        else
                        {
                            MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetCharacterType(SolrelixTypes.CharacterDoctorWithInterns, Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().IconID +2, StringTable.GetInstance().GetLocalizedText("DOCTOR", new string[0]));
                        }
                    }
                    else
                    {
                        if (Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().CustomIcon_1_DarkBackgroundAssetRef != null)
                        {
                            MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetCharacterType(SolrelixTypes.CharacterDoctor, Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().CustomIcon_1_DarkBackgroundAssetRef.XmlID, StringTable.GetInstance().GetLocalizedText("DOCTOR", new string[0]));

                        }
                        else
                        {
                            MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetCharacterType(SolrelixTypes.CharacterDoctor, Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().IconID +2, StringTable.GetInstance().GetLocalizedText("DOCTOR", new string[0]));
                        }
                    }
                    MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetupDoctorFiltersDelegates(HiringManager.Instance.m_workspace);
                    break;
                    
                case DisplayedCharacterType.NURSE:
                    
                    // Reception rooms hire receptionists instead of nurses, and the filter setup
                    // is told which one it is.
                    bool isReception = workspaceRoom.m_roomPersistentData.m_roomType.Entry.HasTag("nurse_reception");
                    if (!isReception)
                    {
                        MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetCharacterType(SolrelixTypes.CharacterNurse, IconManager.ICON_NURSE_MANAGEMENT - 4, StringTable.GetInstance().GetLocalizedText("NURSE", new string[0]));
                    }
                    else
                    {
                        MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>()
                        .SetCharacterType(SolrelixTypes.CharacterReceptionist, IconManager.ICON_RECEPTIONOIST_MANAGEMENT - 4, StringTable.GetInstance().GetLocalizedText("RECEPTIONIST", new string[0]));
                    }
                    MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetupNursesFiltersDelegates(HiringManager.Instance.m_workspace, isReception);
                    break;

                case DisplayedCharacterType.LAB_SPECIALIST:
                    // Tags are checked in this order, so a room with several of them takes the
                    // first match. Only when none match does the active department choose between
                    // radiologist and technologist.
                    if (isNeuro)
                    {
                        MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetCharacterType(SolrelixTypes.CharacterNeurolog, IconManager.ICON_NEUROLOG_MANAGEMENT - 4, StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST_NEURO", new string[0]));
                    }
                    else if (isCardio)
                    {
                        MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetCharacterType(SolrelixTypes.CharacterCardiolog, IconManager.ICON_CARDIOLOGIST_MANAGEMENT - 4, StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST_CARDIO", new string[0]));
                    }
                    else if (isSonography)
                    {
                        MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetCharacterType(SolrelixTypes.CharacterUSGTechnologist, IconManager.ICON_USG_TECHNOLOGIST_MANAGEMENT - 4, StringTable.GetInstance().GetLocalizedText("LAB_TECH_USG", new string[0]));
                    }
                    else if (isPharmacy)
                    {
                        MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetCharacterType(SolrelixTypes.CharacterPharmacologist, IconManager.ICON_USG_PHARMACOLOGIST_MANAGEMENT - 4, StringTable.GetInstance().GetLocalizedText("DLC_PHARMACOLOGIST", new string[0]));
                    }
                    else if ( Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY") )
                    {
                        MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetCharacterType(SolrelixTypes.CharacterRadiolog, IconManager.ICON_RADIOLOGIST_MANAGEMENT - 4, StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST_RADIOLOGIST", new string[0]));
                    }
                    else
                    {
                        MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetCharacterType(SolrelixTypes.CharacterTechnologist, IconManager.ICON_TECHNOLOGIST_MANAGEMENT - 4, StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST", new string[0]));
                    }
                    MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetupTechnologistFiltersDelegates(HiringManager.Instance.m_workspace, isNeuro, isCardio, isSonography, isPharmacy);
                    break;
                    
                case DisplayedCharacterType.JANITOR:
                    
                    // When the active department's type has HospitalizationWithoutSurgeons,
                    // janitor hiring is forced to the non-clinic layout and the shift update and
                    // sorting run again. The changed clinicRoom also reaches SetEmployeeNumbers
                    // below.
                    if (Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().HospitalizationWithoutSurgeons)
                    {
                        clinicRoom = false;
                        MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().UpdateShift(shift, clinicRoom);
                        MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>()
                        .SortHiringSpecializationsButtons(clinicRoom);
                    }
                    
                    // The gift shop tag is checked before janitor admin, so a room with both tags
                    // hires a vendor.
                    if (isGiftShop)
                    {
                        MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetCharacterType(SolrelixTypes.CharacterVendorJanitor, IconManager.ICON_JANITOR_VENDOR_MANAGEMENT - 4, StringTable.GetInstance().GetLocalizedText("DLC_GIFT_SHOP_VENDOR", new string[0]));
                    }
                    else if (isJanitorAdmin)
                    {
                        MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetCharacterType(SolrelixTypes.CharacterManagerJanitor, IconManager.ICON_JANITOR_MANAGER_MANAGEMENT - 4, StringTable.GetInstance().GetLocalizedText("DLC_JANITOR_MANAGER", new string[0]));
                    }
                    else
                    {
                        MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetCharacterType(SolrelixTypes.CharacterJanitor, IconManager.ICON_JANITOR_MANAGEMENT - 4, StringTable.GetInstance().GetLocalizedText("JANITOR", new string[0]));
                    }
                    MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetupAdministrationFiltersDelegates(HiringManager.Instance.m_workspace, isGiftShop, isJanitorAdmin);
                    break;
                    
                default:
                    throw new ArgumentOutOfRangeException("characterType", m_characterType, null);
            }

            // Filled from the active department's validity data for this shift and the possibly
            // adjusted room kind.
            SetEmployeeNumbers(shift, clinicRoom);
            
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1.0f);
            
            // Calling Update directly refreshes the panel without waiting for the next frame.
            MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().Update();

            GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent {m_eventType = GlobalEventType.GAME_MODE_HIRING_CARD_OPENED});
            
            UIManager.FixMacTexts();
        }
        
        /// <summary>
        /// Must be set before SetCharacter, because PrepareButtonSelection reads it while building
        /// listeners.
        /// </summary>
        public void SetWorkspaceButtonClickedDelegate(WorkspaceButtonClickedDelegate delegateOnClicked)
        {
            m_delegateOnClicked = delegateOnClicked;
        }
        
        /// <summary>
        /// Read both when slot buttons are built and when a character is picked, so a later change
        /// takes effect at pick time, but button visibility updates only on the next SetCharacter.
        /// </summary>
        public void SetDelegateCharacterSelected(WorkspaceCharacterSelectedDelegate delegateCharacterSelected)
        {
            m_delegateCharacterSelected = delegateCharacterSelected;
        }

        
        /// <summary>
        /// Gathers the active department's required and minimum staff counts for the shift and
        /// passes them to the hiring panel in four groups: doctors, nurses, technologists and
        /// administration. clinic picks outpatient over inpatient counts only for doctors and
        /// advanced diagnoses. hospitalization ends up true for the day shift and false for night.
        /// </summary>
        public void SetEmployeeNumbers(Shift shift, bool clinic)
        { 
            bool hospitalization = false;
            int doctorDef = 0;
            int doctorHospitalizationDef = 0;
            int advDef = 0;
            // In clinic rooms doctorHospitalizationDef stays 0; only the inpatient branches read
            // the department type's minimum.
            if (shift == Shift.DAY)
            {
                if (clinic)
                {
                    doctorDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_outpatientDoctors;
                    advDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_advancedDiagnosesClinicDay;
                }
                else
                {
                    doctorDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsDay;
                    doctorHospitalizationDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationDoctorsDay;
                    advDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_advancedDiagnosesDay;

                }
                hospitalization = true;
            }
            else
            {
                if (clinic)
                {
                    doctorDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_outpatientDoctorsNight;
                    advDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_advancedDiagnosesClinicNight;
                }
                else
                {
                    doctorDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsNight;
                    doctorHospitalizationDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationDoctorNight;
                    advDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_advancedDiagnosesNight;
                }
            }
            
            int surgeonDef = 0;
            int surgeonHospitalizationDef = 0;
            int anestheziologistsDef = 0;
            int anestheziologistsHospitalizationDef = 0;
            
            // At night the surgeon and anesthesiologist minimums stay 0, because only the day
            // branch reads them from the department type.
            if (shift == Shift.DAY)
            {
                surgeonDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_surgeonsDay;
                surgeonHospitalizationDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentType.Entry.MinSurgeonsDay;
                anestheziologistsDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsDay;
                anestheziologistsHospitalizationDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentType.Entry.MinAnestezilogistDay;
                hospitalization = true;

            }
            else
            {
                surgeonDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_surgeonsNight;
                anestheziologistsDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsNight;
            }
            
            
            MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetupDoctorNumbers( clinic, hospitalization, doctorDef, doctorHospitalizationDef, surgeonDef, surgeonHospitalizationDef, anestheziologistsDef, anestheziologistsHospitalizationDef, advDef);
            
            
            int nurseDef = 0;
            int nurseHospitalizationDef = 0;
            int receptionistDef = 0;
            int nurseSurgeryDef = 0;
            int nurseSurgeryHospitalizationDef = 0;
            int nurseSpecDef = 0;
            // At night nurseSurgeryHospitalizationDef stays 0; the other nurse counts have night
            // versions.
            if (shift == Shift.DAY)
            {
                nurseDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay;
                nurseHospitalizationDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationNursesDay;
                nurseSurgeryDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_surgeryNursesDay;
                nurseSurgeryHospitalizationDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentType.Entry.MinSurgeryNurseDay;
                receptionistDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_receptionists;
                nurseSpecDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_specialistNursesDay;
                hospitalization = true;

            }
            else
            {
                nurseDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight;
                nurseHospitalizationDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationNursesNight;
                nurseSurgeryDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_surgeryNursesNight;
                receptionistDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_receptionistsNight;
                nurseSpecDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_specialistNursesNight;
            }
            
            
            MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetupNurseNumbers( clinic, hospitalization, nurseDef, nurseHospitalizationDef, receptionistDef, nurseSurgeryDef, nurseSurgeryHospitalizationDef, nurseSpecDef); 
            
            
            
            int defTech = 0;
            int defTechHospitalization = 0;
            int defOutpatientSpecialists = 0;
            int defUSGTech = 0;
            int defCardioTech = 0;
            int defNeuroTech = 0;
            
            // Technologist counts come only from validity data, split by shift; clinic is passed
            // on unchanged for the panel to use.
            if (shift == Shift.DAY)
            {
                defTech = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_technologistCountDay;
                defTechHospitalization = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_advancedBiochemistsCountDay;
                defOutpatientSpecialists = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_outpatientSpecialists;
                defUSGTech = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_usgTechnologistCountDay;
                defCardioTech = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_cardioTechnologistCountDay;
                defNeuroTech = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_neuroTechnologistCountDay;

            }
            else
            {
                defTech = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_technologistCountNight;
                defTechHospitalization = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_advancedBiochemistsCountNight;
                defOutpatientSpecialists = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_outpatientSpecialistsNight;
                defUSGTech = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_usgTechnologistCountNight;
                defCardioTech = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_cardioTechnologistCountNight;
                defNeuroTech = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_neuroTechnologistCountNight;
            }
            
            MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().SetupTechnologistNumbers( clinic, hospitalization, defTech, defUSGTech, defTechHospitalization, defNeuroTech, defCardioTech, defOutpatientSpecialists);
            
            int janitorDef = 0;
            int janitorVendorDef = 0;
            int janitorManagerDef = 0;
            // Administration counts are split only by shift, not by room kind.
            if (shift == Shift.DAY)
            {
                janitorDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_janitorDay;
                janitorVendorDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_janitorVendorDay;
                janitorManagerDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_janitorManagerDay;

            }
            else
            {
                janitorDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_janitorNight;
                janitorVendorDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_janitorVendorNight;
                janitorManagerDef = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentValidity.m_janitorManagerNight;
            }
            
            MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>()
                .SetupAdministrationNumbers(clinic, hospitalization, janitorDef, janitorVendorDef, janitorManagerDef);
        }
        
        /// <summary>
        /// Refreshes the staff tooltip data every frame for each slot whose button tooltip is due
        /// and whose pointer resolves to an employee. Because &amp;&amp; binds tighter than ||, a
        /// null selection panel refreshes both slots every frame without checking the tooltip
        /// delay, while an active selection panel stops the refresh.
        /// </summary>
        public void Update()
        { 
            if (m_selectCharactersPanel == null || 
                !m_selectCharactersPanel.activeSelf && m_button.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
            {
                if (m_selectedDayCharacter.GetEntity() != null &&
                    m_selectedDayCharacter.GetEntity().GetComponent<EmployeeComponent>() != null)
                {
                    TooltipManager.Instance.GetTooltipComponent<TooltipStaff>()
                        .UpdateData(m_selectedDayCharacter.GetEntity());
                }
            }

            if (m_selectCharactersPanel == null ||
                !m_selectCharactersPanel.activeSelf && m_buttonNight.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
            {
                // The night slot follows the same rule, using its own button's tooltip delay.
                if (m_selectedNightCharacter.GetEntity() != null &&
                    m_selectedNightCharacter.GetEntity().GetComponent<EmployeeComponent>() != null)
                {
                    TooltipManager.Instance.GetTooltipComponent<TooltipStaff>()
                        .UpdateData(m_selectedNightCharacter.GetEntity());
                }
            }
        }
    }
