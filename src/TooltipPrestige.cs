/*
 * Builds the hospital prestige tooltip. It shows today's and yesterday's reputation as
 * percentages, one name-and-gauge row per department, an overall star gauge, and the event, money,
 * patient-intake and insurance-payment modifiers. The rows are instantiated from a prefab into the
 * departments panel and cached in a private array. The panel's height grows by ROWS per row when
 * the rows are built and shrinks by the same amount before a rebuild. The tooltip's final height
 * adds the heading, main text and panel heights to a fixed 240.
 */
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public class TooltipPrestige : TooltipBase
{		
	public GameObject m_textHeading;

	public GameObject m_pretigeTodayText;
	public GameObject m_pretigeTodayPercentText;
	
	public GameObject m_pretigeYesterdayText;
	public GameObject m_pretigeYesterdayPercentText;
	
	public GameObject m_textMain;
	
	public GameObject m_eventBonusText;
	public GameObject m_eventBonusSignsText;
	public GameObject m_moneyBonusText;
	public GameObject m_moneyBonusSignsText;
	public GameObject m_patientsIntakeText;
	public GameObject m_patientsIntakePercentText;
	public GameObject m_insurancePaymentText;
	public GameObject m_insurancePaymentPercentText;
		
	public GameObject m_icon;
	public GameObject m_overallGaugeStars;
	public GameObject m_departmentsPanel;

	public GameObject m_departmentPrestigeNameGaugePrefab;
	
	/// <summary>
	/// Holds one row object per department, matched by position to Hospital.Instance.m_departments;
	/// it is null until the first UpdateData.
	/// </summary>
	private GameObject[] m_departmentPrestigeNameGaugeList;
	/// <summary>
	/// Sets the vertical spacing between rows in UI units, used both to place each row and to
	/// resize the panel.
	/// </summary>
	private const int ROWS = 30;
		
	public void UpdateData(string headingText, int iconIndex, string textID, TextAnchor textAlignment)
	{
		m_textHeading.GetComponent<Text>().text = headingText;
		UIManager.UpdateFont(m_textHeading);
		    
		m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(iconIndex);

		m_pretigeTodayText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TODAY");
		// Reputation is a fraction here. Adding 0.005 before scaling by 100 and truncating rounds
		// to the nearest percent, so 0.456 shows 46% and 0.454 shows 45%.
		m_pretigeTodayPercentText.GetComponent<Text>().text = ((int) ((Hospital.Instance.m_state.m_dailyStatistics.m_reputation + 0.005f) * 100)) + "%";
		
		DailyStatistics yesterday = Hospital.Instance.GetPreviousStatistics();
		m_pretigeYesterdayText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("YESTERDAY");
		// With no previous statistics, yesterday shows 0%.
		m_pretigeYesterdayPercentText.GetComponent<Text>().text = ((yesterday == null ? 0 : (int)((yesterday.m_reputation + 0.005f) * 100))) + "%";
		
		m_textMain.GetComponent<Text>().text = textID;
		
		int i = 0;
		int departmentCount = Hospital.Instance.m_departments.Count;
		
		// The rows are built at first use and rebuilt whenever the department count no longer
		// matches the number of rows.
		if (m_departmentPrestigeNameGaugeList == null || m_departmentPrestigeNameGaugeList.Length != departmentCount)
		{
			if (m_departmentPrestigeNameGaugeList != null)
			{
				foreach (GameObject row in m_departmentPrestigeNameGaugeList)
				{
					Destroy(row);
				}
				RectTransform panelRect = m_departmentsPanel.GetComponent<RectTransform>();
				// The old rows' height is taken off the panel before CreateDepartmentList adds the
				// new rows' height, so the panel size tracks only the current rows. Going from 4
				// rows to 5, it shrinks by 120 and then grows by 150.
				panelRect.sizeDelta = new Vector2(panelRect.sizeDelta.x, panelRect.sizeDelta.y - m_departmentPrestigeNameGaugeList.Length * ROWS);
			}
			CreateDepartmentList(departmentCount);
		}
		
		// Rows are paired with departments by position, which relies on the array length equaling
		// the department count ensured just above.
		foreach(Department department in Hospital.Instance.m_departments)
		{
			// Configure name and gauge
			DailyStatistics currentStats = department.m_departmentPersistentData.m_todaysStatistics;

			GameObject item = m_departmentPrestigeNameGaugeList[i];			
			// The second argument is true when the department has a working clinic or a working
			// hospitalization. The gauge value is today's reputation times 100, truncated without
			// the 0.005 rounding used for the headline percentages.
			item.GetComponent<PrestigeNameGaugeController>().UpdateData(StringTable.GetInstance().GetLocalizedText(department.m_departmentPersistentData.m_departmentType.Entry),
					department.HasWorkingClinic() || department.HasWorkingHospitalization(), (int)(currentStats.m_reputation * 100));

			if(departmentCount != i)
			{
				i++;
			}
		}
		
		// The star gauge uses the truncated percentage on a 0 to 100 scale, so it can read one
		// lower than the rounded Today text; for example, 0.456 gives 45 here but 46% above.
		m_overallGaugeStars.GetComponentInChildren<GaugeIconsController>().SetValues((int)(Hospital.Instance.m_state.m_dailyStatistics.m_reputation * 100), 100);

		int eventModifier = Hospital.Instance.GetEventReputationModifier();
		m_eventBonusText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("EVENT_BONUS");
		// Each modifier step is shown as 10 percent, so a modifier of 2 reads 20% and -1 reads
		// -10%; the money bonus below uses the same scale.
		m_eventBonusSignsText.GetComponent<Text>().text = (10 * eventModifier) + "%";
		
		float insuranceModifier = Hospital.Instance.GetInsuranceReputationModifier();
		int moneyModifier = Hospital.Instance.GetBudgetReputationModifier();	
		m_moneyBonusText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("MONEY_BONUS");
		m_moneyBonusSignsText.GetComponent<Text>().text = (10 * moneyModifier) + "%";
		
		int patientsModifier = Hospital.Instance.GetPrestigePatientsModifierLastDay();

		// On day 1 or earlier, the intake modifier is forced to 100, so it shows in the success
		// colour rather than yellow.
		if (DayTime.Instance.GetDay() <= 1)
		{
			patientsModifier = 100;
		}
		// Below 100, the intake percentage turns yellow; at 100 or more, it uses the success
		// colour.
		if (patientsModifier < 100)
		{
			m_patientsIntakePercentText.GetComponent<Text>().color = Color.yellow;
		}
		else
		{
			m_patientsIntakePercentText.GetComponent<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
		}
		m_patientsIntakeText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TOOLTIP_PRESTIGE_INTAKE");
		m_patientsIntakePercentText.GetComponent<Text>().text = patientsModifier + "%";

		int paymentModifier = Hospital.Instance.GetPrestigeInsurancePaymentModifierLastDay();
		// The payment modifier is shown as an offset from 100. A value of 15 reads 115% in the
		// success colour, while 0 or below reads 100% or less in white.
		if (paymentModifier > 0)
		{
			m_insurancePaymentPercentText.GetComponent<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
		}
		else
		{
			m_insurancePaymentPercentText.GetComponent<Text>().color = Color.white;
		}
		
		m_insurancePaymentText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TOOLTIP_PRESTIGE_PAYMENT");
		m_insurancePaymentPercentText.GetComponent<Text>().text = (100 + paymentModifier) + "%";
		
	    RectTransform ttRect = gameObject.GetComponent<RectTransform>();
	    
	    RectTransform mainTextRect = m_textMain.GetComponent<RectTransform>();
	    // The main text's rect is set to its preferred height so the rect matches its content; its
	    // height then feeds the tooltip total with the heading, the departments panel and 240.
	    mainTextRect.sizeDelta = new Vector2(mainTextRect.sizeDelta.x, mainTextRect.GetComponent<Text>().preferredHeight);
	   
	    ttRect.sizeDelta = new Vector2(ttRect.sizeDelta.x, 
		    m_textHeading.GetComponent<Text>().preferredHeight +
		    m_textMain.GetComponent<Text>().preferredHeight + 
	        m_departmentsPanel.GetComponent<RectTransform>().sizeDelta.y +
		    240);
	    
		SetPositionToMouse();	
		KeepActive();
		GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
	}
	
	/// <summary>
	/// Instantiates departmentCount rows under the departments panel at x = 57, stacked downward
	/// from y = -20 in ROWS steps, and grows the panel by departmentCount * ROWS. With 3
	/// departments, the rows sit at -20, -50 and -80, and the panel grows by 90.
	/// </summary>
	private void CreateDepartmentList(int departmentCount)
	{
		m_departmentPrestigeNameGaugeList = new GameObject[departmentCount];
		
		for (int i = 0; i < departmentCount; i++)
		{
			// Instantiate a new row from the prefab and put it in the panel
			GameObject instance = Instantiate(m_departmentPrestigeNameGaugePrefab, m_departmentsPanel.transform) as GameObject;
			instance.GetComponent<RectTransform>().localScale = Vector3.one;
			instance.GetComponent<RectTransform>().anchoredPosition = new Vector2(57, -20 - ROWS * i);
			instance.SetActive(true);
			m_departmentPrestigeNameGaugeList[i] = instance;
		}
		
		RectTransform rectDepartmentsPanel = m_departmentsPanel.GetComponent<RectTransform>();
		rectDepartmentsPanel.sizeDelta = new Vector2(rectDepartmentsPanel.sizeDelta.x, rectDepartmentsPanel.sizeDelta.y + departmentCount * ROWS);
	}
}
