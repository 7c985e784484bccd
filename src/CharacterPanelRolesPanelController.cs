/*
 * Builds and refreshes the role checkboxes on an employee's character panel, with one segment item
 * for each database role that the employee's occupation allows. UpdateData first decides whether
 * to rebuild. A new role count, a different employee or the employee's m_rolesDirty flag resets
 * the layout and attaches toggle listeners. On every call it then repaints each item's icon,
 * checked state, scale and tooltip. Both passes walk the database roles in the same order and
 * count the same roles, so their indices match. GetRoleIcon and GetRoleDescription pick the
 * emergency or department variant of double roles, and click handlers revalidate departments after
 * toggling a role.
 */
using UnityEngine;
using UnityEngine.UI;


public class CharacterPanelRolesPanelController : MonoBehaviour 
{
    /// <summary>
    /// Holds the SegmentController for the role items.
    /// </summary>
    public GameObject m_rolesSegmentStatic;

    /// <summary>
    /// Role count seen last; starts at -1 so the first call always rebuilds.
    /// </summary>
    private int m_roleCount = -1;
    private GLib.EntityIDPointer<GLib.Entity> m_employee;

    /// <summary>
    /// Nothing to set up here; the layout is built inside UpdateData.
    /// </summary>
    public void Init()
    {
    }

    public void UpdateData(GLib.Entity employee)
    {
        Solrelix.EmployeeComponent employeeComponent = employee.GetComponent<Solrelix.EmployeeComponent>();
        
        // get role count
        int roleCount = employeeComponent.GetRoleCount();
        // Rebuild on a role count change, an employee switch, or when the stored employee's
        // m_rolesDirty flag is set; the flag is cleared at the end of this method, so one dirty
        // mark causes one rebuild.
        if (roleCount != m_roleCount || m_employee != employee || (m_employee != null && m_employee.GetEntity() != null && m_employee.GetEntity().GetComponent<Solrelix.EmployeeComponent>().m_rolesDirty)) 
        {
            // Items below are indexed by counting the roles the occupation allows, which relies on
            // that count matching roleCount.
            m_rolesSegmentStatic.GetComponent<SegmentController>().SetLayout(roleCount, 2);

            // add click events
            int segmentItemsCount = 0;
            foreach (GameDBEmployeeRole employeeRole in Database.Instance.GetEntries<GameDBEmployeeRole>())
            {
                if (employeeComponent.HasOccupationForRole(employeeRole))
                {
                    // Listeners go only on roles that are not AlwaysChecked and are either
                    // skill-free for an employee whose home room is a nurses' station or covered
                    // by the employee's skills; other allowed roles still take a slot.
                    if (!employeeRole.AlwaysChecked && 
                        ((employeeRole.NoSkillRequiredOnEmergency && employeeComponent.GetHomeRoomType() == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION")) 
                            || employeeComponent.HasSkillForRole(employeeRole)))
                    {
                        // Local copy gives each listener its own role reference.
                        GameDBEmployeeRole employeeRolePointerCopy = employeeRole;
                        Button button = m_rolesSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(segmentItemsCount);
                        button.onClick.AddListener(delegate{
                            // Conditions are checked again at click time and add a workspace
                            // requirement; a null RequiredSkills skips the skill test. Passing
                            // !HasRole to SetAllowedRole toggles the role, turning a held role off
                            // and a missing one on.
                            if (!employeeRolePointerCopy.AlwaysChecked && 
                                    ((employeeRolePointerCopy.NoSkillRequiredOnEmergency && employeeComponent.GetHomeRoomType() == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION")) 
                                        || ((employeeRolePointerCopy.RequiredSkills == null || employeeComponent.HasSkillForRole(employeeRolePointerCopy)) 
                                        && employeeComponent.HasWorkspaceForRole(employeeRolePointerCopy))))
                            {
                                // set as allowed role and validate the department jobs
                                m_employee.GetEntity().GetComponent<Solrelix.EmployeeComponent>().SetAllowedRole(employeeRolePointerCopy.FlagBit, !m_employee.GetEntity().GetComponent<Solrelix.EmployeeComponent>().HasRole(employeeRolePointerCopy));
                                // For an employee in the ICU every hospital department is
                                // revalidated; for any other department only the employee's own
                                // department is.
                                if (m_employee.GetEntity().GetComponent<Solrelix.Behavior>().GetDepartment().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
                                {
                                    foreach (Solrelix.Department department in Solrelix.Hospital.Instance.m_departments)
                                    {
                                        department.Validate();
                                    }
                                }
                                else
                                {
                                    m_employee.GetEntity().GetComponent<Solrelix.Behavior>().GetDepartment().Validate();
                                }
                                // After validation the department checks surgery-assist coverage
                                // for this role, and the hospital updates its janitor bosses.
                                m_employee.GetEntity().GetComponent<Solrelix.Behavior>().GetDepartment().MissingAssistSurgeryCheck(employeeRolePointerCopy);
                                Solrelix.Hospital.Instance.UpdateJanitorBosses();
                            }
						});
                    }
                    // Counts every allowed-occupation role, with or without a listener, so slot
                    // numbers match the display loop below.
                    ++segmentItemsCount;
                }
            }
        }

        // go trough all roles
        int segmentItemIdx = 0;
        // The display pass runs on every call and repaints the same slots in the same role order.
        foreach (GameDBEmployeeRole employeeRole in Database.Instance.GetEntries<GameDBEmployeeRole>())
        {
            if (employeeComponent.HasOccupationForRole(employeeRole))
            {
                // Roles that are AlwaysChecked and force a workspace whose tag the home room type
                // carries are shown as held with the +1 icon, and their tooltip says only this
                // specialization applies.
                if (employeeComponent.m_state.m_homeRoom != null && employeeRole.AlwaysChecked && employeeRole.ForceWorkSpace
                        && employeeComponent.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag(employeeRole.ForceWorkSpaceTag))
                {
                    // GetRoleIcon returns a base index; +1 selects the held variant and +2 the
                    // not-held one, e.g. base 40 gives 41 or 42.
                    m_rolesSegmentStatic.GetComponent<SegmentController>().SetItem(segmentItemIdx, GetRoleIcon(employeeRole, employeeComponent) + 1, SegmentItemInteractivity.CHECKBOX, GetRoleDescription(employeeRole, employeeComponent), true);
                    HoverTooltipDelay tooltip = m_rolesSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(segmentItemIdx);
                    if (tooltip.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
                    {
                        TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_ONLY_SPECIALIZATION");
                    }
                }
                else 
                {
                    // When skill or workspace is missing, the item still shows held or not held,
                    // and the tooltip explains why it cannot be toggled freely.
                    if (!employeeComponent.HasSkillForRole(employeeRole) || !employeeComponent.HasWorkspaceForRole(employeeRole))
                    {
                        m_rolesSegmentStatic.GetComponent<SegmentController>().SetItem(segmentItemIdx, employeeComponent.HasRole(employeeRole) ? GetRoleIcon(employeeRole, employeeComponent) + 1 : GetRoleIcon(employeeRole, employeeComponent) + 2, SegmentItemInteractivity.CHECKBOX, GetRoleDescription(employeeRole, employeeComponent), true);
                        HoverTooltipDelay tooltip = m_rolesSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(segmentItemIdx);
                        if (tooltip.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
                        {
                            // The role is reported as blocked when there is no workspace, or when
                            // a role that needs no skill in emergencies sits in the emergency
                            // department; otherwise the text depends on whether the role is held.
                            if (!employeeComponent.HasWorkspaceForRole(employeeRole) || (employeeRole.NoSkillRequiredOnEmergency
                                    && employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY")))
                            {
                            TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_BLOCKED_ROLE");
                        }
                            else if (employeeComponent.HasRole(employeeRole))
                            {
                                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_ONLY_SPECIALIZATION");
                            }
                            else 
                            {
                                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MISSING_SPECIALIZATION");
                            }
                        }
                    }
                    else
                    {
                        // With Icon -1 the picture comes from the employee's department. It uses
                        // the custom light and grayed sprites when both are set, and otherwise the
                        // department's DiagnosisRoleIcon with the same +1/+2 offsets.
                        if (employeeRole.Icon == -1)
                        {
                            GameDBDepartment department = employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_departmentType.Entry;
                            if (department.CustomIcon_2_LightBackgroundAssetRef != null && department.CustomIcon_3_GrayedOutAssetRef != null)
                            {
                                Sprite departmentIcon = employeeComponent.HasRole(employeeRole) ? IconManager.Instance.GetIcon(department.CustomIcon_2_LightBackgroundAssetRef.XmlID) : IconManager.Instance.GetIcon(department.CustomIcon_3_GrayedOutAssetRef.XmlID);
                                m_rolesSegmentStatic.GetComponent<SegmentController>().SetItem(segmentItemIdx, departmentIcon, departmentIcon, SegmentItemInteractivity.CHECKBOX, GetRoleDescription(employeeRole, employeeComponent), Color.white);
                            }
                            else
                            {
                                m_rolesSegmentStatic.GetComponent<SegmentController>().SetItem(segmentItemIdx, employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_departmentType.Entry.DiagnosisRoleIcon + (employeeComponent.HasRole(employeeRole) ? 1 : 2), SegmentItemInteractivity.CHECKBOX, GetRoleDescription(employeeRole, employeeComponent), Color.white);
                            }
                        }
                        else
                        {
                            m_rolesSegmentStatic.GetComponent<SegmentController>().SetItem(segmentItemIdx, employeeComponent.HasRole(employeeRole) ? GetRoleIcon(employeeRole, employeeComponent) + 1 : GetRoleIcon(employeeRole, employeeComponent) + 2, SegmentItemInteractivity.CHECKBOX, GetRoleDescription(employeeRole, employeeComponent), Color.white);
                        }
                        HoverTooltipDelay tooltip = m_rolesSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(segmentItemIdx);
                        // Hovered toggleable items grow to 110% and return to normal size
                        // otherwise.
                        if (tooltip.IsMouseOver())
                        {
                            tooltip.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
                        }
                        else
                        {
                            tooltip.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
                        }
                    }
                }
                ++segmentItemIdx;
            }
        }

        // Remember the employee and clear its dirty flag, so the next call rebuilds only on a
        // fresh change.
        m_employee = employee;
        if (m_employee.GetEntity() != null)
        {
            m_employee.GetEntity().GetComponent<Solrelix.EmployeeComponent>().m_rolesDirty = false;
        }
        m_roleCount = roleCount;
    }

    /// <summary>
    /// Double roles use EmergencyIcon when the employee's department is DPT_EMERGENCY; every other
    /// case uses Icon.
    /// </summary>
    private int GetRoleIcon(GameDBEmployeeRole employeeRole, Solrelix.EmployeeComponent employeeComponent)
    {
        return (employeeRole.DoubleRole && employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"))
               ? employeeRole.EmergencyIcon
               : employeeRole.Icon;
    }

    private string GetRoleDescription(GameDBEmployeeRole employeeRole, Solrelix.EmployeeComponent employeeComponent)
    {
        // The pathology text is used only when the DLC_ADMIN_PATHOLOGY_ENABLED tweakable exists in
        // the database, the department is DLC_DPT_PATHOLOGY and the role is EMPL_ROLE_EXM_TRT.
        bool isDLCRelatedContentEnabled = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null;
        if (isDLCRelatedContentEnabled && employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY")
               && employeeRole == Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_EXM_TRT"))
        {
            return StringTable.GetInstance().GetLocalizedText("EMPL_ROLE_EXM_TRT_PATHOLOGY");
        }

        // Double roles read EmergencyText in the emergency department and DepartmentText
        // elsewhere; single roles are localized from the role entry itself.
        return employeeRole.DoubleRole
               ? (employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY")
                  ? StringTable.GetInstance().GetLocalizedText(employeeRole.EmergencyText)
                  : StringTable.GetInstance().GetLocalizedText(employeeRole.DepartmentText))
               : StringTable.GetInstance().GetLocalizedText(employeeRole);
    }
}
