/*
 * Shows an employee's supervisor, with name, portrait, level gauge and hover tooltip, in one
 * static segment of the character panel's work section. UpdateWorkData is called repeatedly and
 * only switches the segment type and layout when the presence of a supervisor or the employee's
 * doctor or nurse type has changed since the previous call.
 */
using UnityEngine;
using UnityEngine.UI;
using GLib;
using Solrelix;

public class CharacterPanelWorkPanelController : MonoBehaviour
{
    public GameObject m_supervisorSegmentStatic;

    private bool m_hasSupervisor;
    /// <summary>
    /// The initial value is neither type UpdateWorkData computes, so its first call always switches
    /// the segment type and layout.
    /// </summary>
    private SegmentItemType m_supervisorSegmentItemType = SegmentItemType.PORTRAIT_DOCTOR;

    public void Init()
    {
        // Awake is called directly so the segment is set up before SetLayout puts it at layout 0,
        // the no-supervisor layout.
        m_supervisorSegmentStatic.GetComponent<SegmentController>().Awake();
        m_supervisorSegmentStatic.GetComponent<SegmentController>().SetLayout(0, 1);
    }

    public void UpdateWorkData(EmployeeComponent employeeComponent)
    {
        bool hasSupervisor = employeeComponent.m_state.m_supervisor.GetEntity() != null;
        // The type follows the employee, not the supervisor: an employee with doctor behaviour
        // gets the doctor level item, anyone else the nurse one.
        SegmentItemType segmentItemType = employeeComponent.m_entity.GetComponent<BehaviorDoctor>() != null ? SegmentItemType.CHARACTER_LEVEL_DOCTOR : SegmentItemType.CHARACTER_LEVEL_NURSE;

        if (hasSupervisor != m_hasSupervisor || segmentItemType != m_supervisorSegmentItemType)
        {
            m_supervisorSegmentStatic.GetComponent<SegmentController>().SwitchType(segmentItemType);
            m_supervisorSegmentStatic.GetComponent<SegmentController>().SetLayout(hasSupervisor ? 1 : 0, 1);
        }

        if (hasSupervisor)
        {
            Entity supervisor = employeeComponent.m_state.m_supervisor.GetEntity();
            // If the pointer no longer resolves, it is cleared and the method returns before the
            // cached values at the end are updated, so the next call compares against the older
            // values.
            if (supervisor == null)
            {
                Debug.LogWarning("Cleared broken supervisor pointer!");
                employeeComponent.m_state.m_supervisor = null;
                return;
            }
            m_supervisorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>(0).text = supervisor.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
            m_supervisorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(0).texture = PortraitManager.Instance.GetSlot(supervisor).GetTexture();
            if (m_supervisorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0).ShouldShowToolTip())
            {
                GameObject tooltip = TooltipManager.Instance.GetTooltip<TooltipStaff>();
                tooltip.GetComponent<TooltipStaff>().UpdateData(supervisor);
            }

            // Doctor levels are gauged out of 5 and nurse levels out of 3, with the supervisor's
            // level cast to int; for example, level 2 under a nurse fills 2 of 3.
            if (segmentItemType == SegmentItemType.CHARACTER_LEVEL_DOCTOR)
            {
                m_supervisorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(0).SetValues((int)supervisor.GetComponent<EmployeeComponent>().m_state.m_level, 5);
            }
            else
            {
                m_supervisorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(0).SetValues((int)supervisor.GetComponent<EmployeeComponent>().m_state.m_level, 3);
            }
        }

        m_hasSupervisor = hasSupervisor;
        m_supervisorSegmentItemType = segmentItemType;
    }
}
