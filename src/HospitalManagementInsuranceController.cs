/*
 * Shows a scrollable list of insurance-company rows, at most ROWS at a time. The window starts at
 * m_position, which the mouse wheel moves only while the pointer is over this object. Each move
 * rebuilds the rows through UpdateInsurancePanels. Every frame the scrollbar is sized and placed
 * from the visible-company count, and the rows and contract counter are refreshed.
 * CountInsuranceCompanies and UpdateInsurancePanels apply the same hidden/deprecated filter, which
 * keeps the scroll range matched to the rows.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class HospitalManagementInsuranceController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	private const int ROWS = 6;
	public GameObject m_prefabInsuranceCompanyPanel;
	public List<GameObject> m_panels;
	public GameObject m_textInsuranceCount;
	public GameObject m_tutorialCoverForInsurance;
	public GameObject m_tutorialCoverForSecondInsurance;
	public GameObject m_tutorialCoverForThirdInsurance;

	GameObject m_scrollbar;
	GameObject m_scrollbarHandle;
	
	bool m_pointerOver = false;
	int m_position = 0;
	
	public void Start()
	{
		// Set up the scrollbar
		m_scrollbar = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_tableScrollbar, gameObject.transform);
		// The scrollbar is instantiated under this object and stays hidden until there are more
		// companies than ROWS.
		m_scrollbarHandle = m_scrollbar.transform.Find("Handle").gameObject;
		m_scrollbar.SetActive(false);

		// Rows are built before the first refresh so UpdateIncuranceCompanies has panels to
		// update.
		UpdateInsurancePanels();
		UpdateIncuranceCompanies();
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		m_pointerOver = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		m_pointerOver = false;
	}

	// Update is called once per frame
	public void Update () 
	{
		if(m_pointerOver)
		{
			float scroll = MapEditorUIController.Instance.m_scroll;
			// A positive wheel value scrolls toward the top. At position 0 it is clamped back, and
			// no sound plays and no rebuild happens.
			if(scroll > 0)
			{
				m_position--;
				if(m_position < 0)
					m_position = 0;
				else
				{
					UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_DOWN");
					UpdateInsurancePanels();
				}
			}
			else if(scroll < 0)
			{
				m_position++;
				int insuranceCount = CountInsuranceCompanies();
				// The last start position is count - ROWS, so 9 companies allow positions 0 to 3.
				// Scrolling past it clamps without a rebuild.
				if(m_position > insuranceCount - ROWS)
					m_position = insuranceCount - ROWS;
				else
				{
					UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_UP");
					UpdateInsurancePanels();
				}
			}
		}

		UpdateScrollingIndicator();
		UpdateIncuranceCompanies();
	}
	
	private void UpdateScrollingIndicator()
	{
		int insuranceCount = CountInsuranceCompanies();
		m_scrollbar.SetActive(insuranceCount > ROWS);
		if(insuranceCount > ROWS)
		{
			m_scrollbar.GetComponent<RectTransform>().pivot = new Vector2(1.0f, 1.0f);
			m_scrollbar.GetComponent<RectTransform>().anchoredPosition = new Vector2(17, -15);
			
			float height = 590;
			m_scrollbar.GetComponent<RectTransform>().sizeDelta = new Vector2(5, height);
			// Handle length is the visible share of the track, and its offset is the share of the
			// scroll range. With 10 companies the handle is 590 * 6/10 = 354, and position 2 of
			// range 4 places it at -2/4 * (590 - 354) = -118. The count is above ROWS here, so the
			// divisor is never zero.
			float sliderHeight = height * ((float)ROWS / insuranceCount);
			m_scrollbarHandle.GetComponent<RectTransform>().sizeDelta = new Vector2(5, sliderHeight);
			m_scrollbarHandle.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -(float)m_position / (insuranceCount - ROWS) * (height - sliderHeight));
		}
	}
	
	private int CountInsuranceCompanies()
	{
		int insurancesCount = 0;
		foreach(GameDBInsuranceCompany gameDBInsuranceCompany in Database.Instance.GetEntries<GameDBInsuranceCompany>())
		{
			Solrelix.InsuranceCompany company = Solrelix.InsuranceManager.Instance.GetInsuranceCompany(gameDBInsuranceCompany);
			if(!company.m_hidden && !gameDBInsuranceCompany.Deprecated)
				insurancesCount++;
		}
		return insurancesCount;
	}
	
	public void UpdateInsurancePanels()
	{
		// Old rows are destroyed immediately, so the child count used for the tutorial covers
		// below already excludes them.
		foreach(GameObject panel in m_panels)
			DestroyImmediate(panel);
		
		m_panels.Clear();
		
		int itemNo = 0;
		int skipped = 0;
		foreach(GameDBInsuranceCompany gameDBInsuranceCompany in Database.Instance.GetEntries<GameDBInsuranceCompany>())
		{
			Solrelix.InsuranceCompany company = Solrelix.InsuranceManager.Instance.GetInsuranceCompany(gameDBInsuranceCompany);
			if(!company.m_hidden && !gameDBInsuranceCompany.Deprecated)
			{
				// itemNo counts visible companies and skipped counts the rows placed. Rows start
				// where itemNo equals m_position and stop after ROWS. skipped also picks each
				// row's vertical slot.
				if(itemNo >= m_position && skipped < ROWS)
				{
					GameObject insuranceCompanyPanel = Instantiate(m_prefabInsuranceCompanyPanel);
					insuranceCompanyPanel.transform.SetParent(transform);
					insuranceCompanyPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(-4, - UISettings.Instance.HOSPITAL_MANAGEMENT_INSURANCE_BORDER - UISettings.Instance.HOSPITAL_MANAGEMENT_INSURANCE_SPACING * skipped);
					insuranceCompanyPanel.GetComponent<HospitalManagementInsuranceCompanyController>().Init(gameDBInsuranceCompany);
					// The explicit Update fills the new row at once instead of waiting for its
					// first frame. The scale is reset after reparenting.
					insuranceCompanyPanel.GetComponent<HospitalManagementInsuranceCompanyController>().Update();
					insuranceCompanyPanel.GetComponent<RectTransform>().localScale = Vector3.one;
					m_panels.Add(insuranceCompanyPanel);
					skipped++;
				}

				itemNo++;
			}
		}
		// The container height fits only the rows placed, e.g. the border plus three spacings for
		// three rows.
		GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, UISettings.Instance.HOSPITAL_MANAGEMENT_INSURANCE_BORDER + UISettings.Instance.HOSPITAL_MANAGEMENT_INSURANCE_SPACING * skipped);

		// Each cover is moved to the last sibling in turn, so all three follow the rows and the
		// third ends last.
		m_tutorialCoverForInsurance.GetComponent<RectTransform>().SetSiblingIndex(transform.childCount-1);
		m_tutorialCoverForSecondInsurance.GetComponent<RectTransform>().SetSiblingIndex(transform.childCount-1);
		m_tutorialCoverForThirdInsurance.GetComponent<RectTransform>().SetSiblingIndex(transform.childCount-1);
	}
	
	public void UpdateIncuranceCompanies ()
	{
		foreach(GameObject panel in m_panels) 
		{
			panel.GetComponent<HospitalManagementInsuranceCompanyController>().Update();
		}
		
		// Shows contracted companies over the tweakable limit, e.g. "2/3".
		m_textInsuranceCount.GetComponent<Text>().text = Solrelix.InsuranceManager.Instance.GetContractedInsuranceCompanyCount() + "/" + Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_INSURANCE_COMPANIES").Value;
		if(m_textInsuranceCount.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
		{
			TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_NUMBER_OF_INSURANCE_COMPANIES");
		}
	}
}
