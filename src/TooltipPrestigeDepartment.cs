/*
 * Fills the prestige tooltip for one department with a heading, icon, main text, a star gauge of
 * today's reputation and a list of the reputation modifiers that apply. The department is the one
 * passed in, or the hospital's active department when none is given. The height is the sum of the
 * three texts' preferred heights plus 56.
 */
using System.Text;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public class TooltipPrestigeDepartment : TooltipBase
{	
	public GameObject m_textHeading;
	public GameObject m_textMain;
	public GameObject m_icon;
	public GameObject m_textTemp;
	public GameObject m_overallGaugeStars;

	/// <summary>
	/// When forceDepartment is null, the hospital's active department is shown instead.
	/// </summary>
	public void UpdateData(string headingText, int iconIndex, string textID, TextAnchor textAlignment, Department forceDepartment = null)
	{
		m_textHeading.GetComponent<Text>().text = headingText;
		UIManager.UpdateFont(m_textHeading);
		    
		m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(iconIndex);

		m_textMain.GetComponent<Text>().text = textID;
		
		// Stars
		Department activeDepartment = forceDepartment != null
		    ? forceDepartment
		    : Hospital.Instance.GetActiveDepartment();
		
		GameDBDepartment activeDepartmentType = activeDepartment.GetDepartmentType();
		
		// The gauge gets today's reputation scaled to 0 to 100 and truncated, so 0.25 gives 25 out
		// of 100.
		m_overallGaugeStars.GetComponentInChildren<GaugeIconsController>().SetValues((int) (activeDepartment.m_departmentPersistentData.m_todaysStatistics.m_reputation * 100), 100);
	
		// Stat updates
		StringBuilder sb = new StringBuilder();
		// A modifier line is added only when today's value is non-zero and the department type
		// gives that modifier a positive weight. Each line is the label, a space, the value as
		// pluses from DailyStatistics.ValueToPluses, and a newline. The same test and format
		// repeat for the staff, treated and dead modifiers below.
		if (activeDepartment.m_departmentPersistentData.m_todaysStatistics.m_reputationModifierPatients != 0
		    && activeDepartmentType.PrestigeModifierPatients > 0)
		{
			sb.Append(StringTable.GetInstance().GetLocalizedText("PRESTIGE_PATIENTS"));
			sb.Append(" ");
			sb.Append(DailyStatistics.ValueToPluses(activeDepartment.m_departmentPersistentData.m_todaysStatistics.m_reputationModifierPatients));
		    sb.Append("\n");
		}
		
		if (activeDepartment.m_departmentPersistentData.m_todaysStatistics.m_reputationModifierStaff != 0
		    && activeDepartmentType.PrestigeModifierStaff > 0)
		{
			sb.Append(StringTable.GetInstance().GetLocalizedText("PRESTIGE_STAFF"));
			sb.Append(" ");
			sb.Append(DailyStatistics.ValueToPluses(activeDepartment.m_departmentPersistentData.m_todaysStatistics.m_reputationModifierStaff));
		    sb.Append("\n");		    
		}
		
		if (activeDepartment.m_departmentPersistentData.m_todaysStatistics.m_reputationModifierTreatedRate != 0
		    && activeDepartmentType.PrestigeModifierTreated > 0)
		{
			sb.Append(StringTable.GetInstance().GetLocalizedText("PRESTIGE_TREATED"));
			sb.Append(" ");
			sb.Append(DailyStatistics.ValueToPluses(activeDepartment.m_departmentPersistentData.m_todaysStatistics.m_reputationModifierTreatedRate));
		    sb.Append("\n");		    
		}
		
		if (activeDepartment.m_departmentPersistentData.m_todaysStatistics.m_reputationModifierDead != 0
		    && activeDepartmentType.PrestigeModifierDead > 0)
		{
			sb.Append(StringTable.GetInstance().GetLocalizedText("PRESTIGE_DEAD"));
			sb.Append(" ");
			sb.Append(DailyStatistics.ValueToPluses(activeDepartment.m_departmentPersistentData.m_todaysStatistics.m_reputationModifierDead));
		    sb.Append("\n");		    
		}
		
		// If no modifier qualifies, this text is empty. Each added line raises its preferred
		// height and so makes the tooltip taller.
		m_textTemp.GetComponent<Text>().text = sb.ToString();
		
		
	    RectTransform ttRect = gameObject.GetComponent<RectTransform>();
	    
	    RectTransform mainTextRect = m_textMain.GetComponent<RectTransform>();
	    // The main text's rect is set to its preferred height before the total is summed, so the
	    // rect matches its content.
	    mainTextRect.sizeDelta = new Vector2(mainTextRect.sizeDelta.x, mainTextRect.GetComponent<Text>().preferredHeight);
	   
	    ttRect.sizeDelta = new Vector2(ttRect.sizeDelta.x, 
		    m_textHeading.GetComponent<Text>().preferredHeight +
		    m_textMain.GetComponent<Text>().preferredHeight + 
		    m_textTemp.GetComponent<Text>().preferredHeight +
		    56);
	    
		SetPositionToMouse();	
		KeepActive();
		GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
	}
}
