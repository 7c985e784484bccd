/*
 * Creates and holds an entity's perk set, choosing it by entity kind when it is first built, or
 * taking a loaded set. It reveals hidden perks one at a time, optionally posting a localized
 * notification for each. The perk set is what gets persisted.
 */
using GLib;

namespace Solrelix
{
	public class PerkComponent : Component
	{
		public PerkSet m_perkSet;



		public PerkComponent(Entity parent) : base(parent)
		{
			if (parent.GetComponent<EmployeeComponent>() != null)
			{
				if (parent.GetComponent<BehaviorDoctor>() != null)
				{
					// Doctors below level 2 use up one great-intern reward from the insurance
					// state while any remain. Each one consumed lowers the shared counter by one.
					if (InsuranceManager.Instance.m_state.m_rewardedGreatInterns > 0 && parent.GetComponent<EmployeeComponent>().m_state.m_level < 2)
					{
						m_perkSet = PerkSet.CreateGreatDoctorPerkSet();
						InsuranceManager.Instance.m_state.m_rewardedGreatInterns--;
					} 
					else
					{						
						m_perkSet = PerkSet.DEMO_CreateEmployeePerkSet(parent);
					}
				}
				else
				{					
					m_perkSet = PerkSet.DEMO_CreateEmployeePerkSet(parent);
				}
			}
			else if (parent.GetComponent<BehaviorPatient>() != null)
			{
				m_perkSet = PerkSet.DEMO_CreatePatientPerkSet();
				// Patients have every perk revealed at creation, without notifications.
				RevealAllPerks(false);
			}
			else
			{
				m_perkSet = new PerkSet();
			}
		}

		public PerkComponent(Entity parent, PerkSet perkSet) : base(parent)
		{
			m_perkSet = perkSet;
		}

		public override object GetPersistentData()
		{
			return m_perkSet;
		}

		public void RevealPerk(string perkDatabaseID, bool showNotifications)
		{
			bool success = m_perkSet.RevealPerk(perkDatabaseID);
			if (success && showNotifications)
			{
				var text = StringTable.GetInstance().GetLocalizedText(perkDatabaseID);
				NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_PERK_REVEALED", text);
			}
		}

		public void RevealAllPerks(bool showNotifications)
		{
			Perk perk = m_perkSet.RevealFirstHiddenPerk();
			// The loop ends when RevealFirstHiddenPerk finds no hidden perk left.
			while (perk != null)
			{
				if (showNotifications)
				{
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_PERK_REVEALED", StringTable.GetInstance().GetLocalizedText(perk.m_perk.Entry));
				}
				perk = m_perkSet.RevealFirstHiddenPerk();
			}
		}

		public override void Update(float deltaTime)
		{
			// Do nothing.
		}
	}
}
