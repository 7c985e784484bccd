/*
 * Drives one insurance-company row of the hospital management screen. Init stores the database
 * entry and wires the add/remove button. That button's click looks up the runtime company from
 * InsuranceManager and toggles its contract. Update runs from Unity and from the owning list
 * controller. It rereads the runtime company and redraws the patient counts, icon, payment
 * percentage, button state, tooltip, colours and the objective or unlock text. Besides the
 * database entry the row keeps no state, so every call recomputes what it shows.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class HospitalManagementInsuranceCompanyController : MonoBehaviour
{
	public GameObject m_icon;
	public GameObject m_textName;
	public GameObject[] m_requirementIcons;
	public GameObject m_textTrauma;
	public GameObject m_textDiseases;
	public GameObject m_iconTrauma;
	public GameObject m_iconDiseases;
	public GameObject m_textIncoming;
	public GameObject m_textIncomingLabel;
	public GameObject m_textObjectiveLabel;
	public GameObject m_textUnlockObjectiveLabel;
	public GameObject m_textRewardLabel;
	public GameObject m_textUnlockObjective;
	public GameObject m_textObjective;
	public GameObject m_textReward;
	public GameObject m_textCoverCostPercent;
	public GameObject m_buttonAddRemove;
	
	/// <summary>
	/// Null until Init runs, which makes Update leave only the placeholder counts.
	/// </summary>
	GameDBInsuranceCompany m_gameDBInsuranceCompany;
	
	public void Init(GameDBInsuranceCompany gameDBInsuranceCompany)
	{
		m_gameDBInsuranceCompany = gameDBInsuranceCompany;
		// The company is fetched inside the delegate, so each click acts on the manager's current
		// object. A contracted company is dropped. An uncontracted one is signed only when
		// IsAvailable is true; otherwise the click does nothing.
		m_buttonAddRemove.GetComponent<IconButtonController>().SetOnClickedDelegate (() => {
			InsuranceCompany company = Solrelix.InsuranceManager.Instance.GetInsuranceCompany(m_gameDBInsuranceCompany);

			if(company.IsContracted())
				company.SetContracted(false);
			else if(company.IsAvailable())
			{
				company.SetContracted(true);
				// Counts are recalculated before RespawnPatients is called. The achievement unlock
				// is requested on every signing, not only the first.
				company.CalculatePatientCounts(true);
				company.RespawnPatients();

				AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_SIGN_INSURANCE"));
			}
		});
	}

	// Update is called once per frame
	public void Update ()
	{
		// Both counts start as the placeholder "0, 0" on each call, so a null entry or a missing
		// runtime company leaves that text showing.
		m_textDiseases.GetComponent<Text>().text = "0, 0";
		m_textTrauma.GetComponent<Text>().text = "0, 0";
		if(m_gameDBInsuranceCompany == null)
			return;
		
		InsuranceCompany company = InsuranceManager.Instance.GetInsuranceCompany(m_gameDBInsuranceCompany);
		if(company != null)
		{
			// Shows the number spawned today once it is above zero, and the configured per-day
			// figure until then. For example, 0 spawned with PatientsPerDay 4 shows "4", while 3
			// spawned shows "3". Trauma uses the immobile counts the same way.
			if(company.m_patientsSpawnedToday > 0)
				m_textDiseases.GetComponent<Text>().text = "" + company.m_patientsSpawnedToday;
			else
				m_textDiseases.GetComponent<Text>().text = "" + company.m_gameDBInsuranceCompany.Entry.PatientsPerDay;

			if(company.m_immobileSpawnedToday > 0)
				m_textTrauma.GetComponent<Text>().text = "" + company.m_immobileSpawnedToday;
			else
				m_textTrauma.GetComponent<Text>().text = "" + company.m_gameDBInsuranceCompany.Entry.ImmobilePerDay;
		}

		// Contracted companies use IconIndex and others the next icon, e.g. IconIndex 12 gives 12
		// when contracted and 13 when not.
		m_icon.GetComponent<IconButtonController>().SetIcon(m_gameDBInsuranceCompany.IconIndex + (company.IsContracted() ? 0 : 1));
		m_textName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_gameDBInsuranceCompany.NameLocID);
		UIManager.UpdateFont(m_textName);
		// The numbers are summed before "%" is appended, because the string operand comes last. A
		// prestige modifier of 5, a world-event modifier of -10 and CoverCostPercent 20 show
		// "115%". The colour below depends only on the company's own CoverCostPercent, not on the
		// modifiers.
		m_textCoverCostPercent.GetComponent<Text>().text = 100 + Hospital.Instance.GetPrestigeInsurancePaymentModifierLastDay() + WorldEventManager.Instance.GetInsurancePaymentModifier() + m_gameDBInsuranceCompany.CoverCostPercent + "%";
		m_textCoverCostPercent.GetComponent<Text>().color = m_gameDBInsuranceCompany.CoverCostPercent >= 0 ? UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL : UISettings.Instance.SYMPTOM_COLOR_HAZARD_MEDIUM;
		int i = 0;
		bool unlocked = true;
		// Requirements and m_requirementsPassed are read in parallel by position. Any failed
		// requirement locks the company, and having no requirements leaves it unlocked.
		if(m_gameDBInsuranceCompany.Requirements != null)
		{
			foreach(GameDBInsuranceCompanyRequirement requirement in m_gameDBInsuranceCompany.Requirements)
			{
				if(!company.m_requirementsPassed[i])
					unlocked = false;
				++i;
			}
		}

		// True once the contracted count reaches the tweakable limit, e.g. 3 contracted with a
		// limit of 3.
		bool max = InsuranceManager.Instance.GetContractedInsuranceCompanyCount() >= Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_INSURANCE_COMPANIES").Value;
		
		m_buttonAddRemove.GetComponent<IconButtonController>().SetIcon(company.IsContracted() ? 79 : 316);
		m_buttonAddRemove.GetComponent<IconButtonController>().SetInactiveIcon(!max && (company.IsAvailable() || company.IsContracted()) ? 79 : 317);
		// A contracted company is never made inactive, so it can always be dropped. An
		// uncontracted one is inactive when it is locked or the limit is reached.
		m_buttonAddRemove.GetComponent<IconButtonController>().SetInactive(!company.IsContracted() && (!unlocked || max));
		if(m_buttonAddRemove != null && m_buttonAddRemove.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
		{
			// && binds tighter than ||, so this reads (unlocked && !max) || contracted, which
			// matches the inactive rule above.
			if(unlocked && !max || company.IsContracted())
				TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_HOSPITAL_INSURANCE_REMOVE_ADD");
			else
				TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_HOSPITAL_INSURANCE_LOCKED");
		}

		m_textRewardLabel.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("INSURANCE_REWARD");
		m_textIncomingLabel.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("INSURANCE_NUMBER_OF_PATIENTS");
		Color buttonColor = new Color(1, 1, 1);
		if(!company.IsContracted())
			buttonColor = new Color(0.5f, 0.5f, 0.5f);

		m_iconDiseases.GetComponent<IconButtonController>().SetInactive(!company.IsContracted());
		m_iconTrauma.GetComponent<IconButtonController>().SetInactive(!company.IsContracted());
		m_textObjectiveLabel.GetComponent<Text>().color = buttonColor;
		m_textRewardLabel.GetComponent<Text>().color = buttonColor;
		m_textObjective.GetComponent<Text>().color = buttonColor;
		m_textReward.GetComponent<Text>().color = buttonColor;
		m_textIncoming.GetComponent<Text>().color = buttonColor;
		if(company.IsContracted())
		{
			// The threshold is 50 times the sum of the two prestige tweakables. With 0.4 and -0.2
			// it is 20 + (-10) = 10, so a last-day modifier of 5 turns the counts yellow and 12
			// leaves them white.
			if(Hospital.Instance.GetPrestigePatientsModifierLastDay() < Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_GOOD_PRESTIGE").Value * 50 + Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_BAD_PRESTIGE").Value * 50)
			{
				m_textDiseases.GetComponent<Text>().color = Color.yellow;
				m_textTrauma.GetComponent<Text>().color = Color.yellow;
			}
			else
			{
				m_textDiseases.GetComponent<Text>().color = Color.white;
				m_textTrauma.GetComponent<Text>().color = Color.white;
			}
		}
		else
		{
			m_textDiseases.GetComponent<Text>().color = Color.gray;
			m_textTrauma.GetComponent<Text>().color = Color.gray;
		}

		if(company.IsAvailable() || m_gameDBInsuranceCompany.AlwaysAvailable)
		{
			m_textUnlockObjectiveLabel.SetActive(false);
			m_textUnlockObjective.SetActive(false);
			// When m_activeObjective is at or past the objective count, e.g. 3 of 3, the completed
			// branch is taken.
			if(m_gameDBInsuranceCompany.Objectives != null && m_gameDBInsuranceCompany.Objectives.Length > 0 && company.m_activeObjective < m_gameDBInsuranceCompany.Objectives.Length)
			{
				m_textObjectiveLabel.SetActive(true);
				m_textRewardLabel.SetActive(true);
				m_textObjective.SetActive(true);
				m_textReward.SetActive(true);
				// The counter is one-based: m_activeObjective 1 with 3 objectives shows "2/3".
				m_textObjectiveLabel.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("INSURANCE_OBJECTIVE") + (1 + company.m_activeObjective) + "/" + m_gameDBInsuranceCompany.Objectives.Length;

				GameDBInsuranceCompanyObjective gameDBInsuranceCompanyObjective = m_gameDBInsuranceCompany.Objectives[company.m_activeObjective];
				m_textObjective.GetComponent<Text>().text = InsuranceCompany.GetRequirementLocalizedText(gameDBInsuranceCompanyObjective.Requirement);
				m_textReward.GetComponent<Text>().text = company.GetRewardLocalizedText(gameDBInsuranceCompanyObjective.Reward);
			}
			else 
			{
				m_textObjectiveLabel.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("INSURANCE_OBJECTIVES_COMPLETE");
				m_textUnlockObjectiveLabel.SetActive(false);
				m_textRewardLabel.SetActive(false);
				m_textObjective.SetActive(false);
				m_textReward.SetActive(false);
			}
		}
		else
		{
			m_textObjectiveLabel.SetActive(false);
			m_textObjective.SetActive(false);
			m_textReward.SetActive(false);
			m_textUnlockObjectiveLabel.SetActive(true);
			m_textUnlockObjectiveLabel.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("INSURANCE_UNLOCK_OBJECTIVE");
			m_textUnlockObjectiveLabel.SetActive(true);
			m_textUnlockObjective.SetActive(true);
			// Only the first requirement is shown, even when there are several.
			if(m_gameDBInsuranceCompany.Requirements != null)
			{
				GameDBInsuranceCompanyRequirement gameDBInsuranceCompanyRequirement = m_gameDBInsuranceCompany.Requirements[0];
				m_textUnlockObjective.GetComponent<Text>().text = InsuranceCompany.GetRequirementLocalizedText(gameDBInsuranceCompanyRequirement);
			}
		}
	}
}
