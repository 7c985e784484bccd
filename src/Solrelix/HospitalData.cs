/*
 * Holds the hospital's saved money, settings and statistics, and the counters that are reset each
 * frame. Budget changes the loan and the balance in fixed steps. HospitalPersistentData creates
 * its own budget, statistics and lists so a new save starts complete. CurrentHospitalStatus keeps
 * one frame's counters plus the previous frame's pharmacy count.
 */
using GLib;
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix
{
	public class Budget
	{
		public int m_currentBalance = 100000;

		public int m_loan;

		public int m_totalMoneySpend;

		public const int LOAN_STEP = 20000;

		public const int MAX_LOAN = 500000;

		public Budget()
		{
		}

		/// <summary>
		/// Adds one 20000 step to both loan and balance while the loan is below 500000.
		/// </summary>
		public bool IncreaseLoan()
		{
			if (m_loan < 500000)
			{
				m_loan += 20000;
				m_currentBalance += 20000;
				if (m_currentBalance >= 700000)
				{
					AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_BANKER"));
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Repays one full 20000 step when the balance is above 20000. Otherwise it repays a
		/// remaining loan of 20000 or less when the balance covers it. Either way, insurance
		/// requirements are rechecked at once.
		/// </summary>
		public bool DecreaseLoan()
		{
			if (m_loan > 0 && m_currentBalance > 20000)
			{
				m_loan -= 20000;
				m_currentBalance -= 20000;
				InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);
				return true;
			}
			if (m_loan > 0 && m_loan <= 20000 && m_currentBalance >= m_loan)
			{
				m_currentBalance -= m_loan;
				m_loan = 0;
				InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);
				return true;
			}
			return false;
		}

		/// <summary>
		/// A balance of exactly 0 blocks building unless free building is on.
		/// </summary>
		public bool AllowsBuilding()
		{
			return m_currentBalance > 0 || Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding;
		}
	}

	public class HospitalConfiguration
	{
		public bool m_freeBuilding;

		public bool m_deathEnabled;

		public bool m_unlockAll;

		public HospitalConfiguration()
		{
		}
	}

	public class HospitalPersistentData
	{
		public Budget m_budget;

		public DailyStatistics m_allTimeStatistics;

		public DailyStatistics m_dailyStatistics;

		public List<DailyStatistics> m_statisticsHistory;

		public Direction m_rotation = Direction.NW;

		public List<EntityIDPointer<Entity>> m_controlledDoctors;

		public EntityIDPointer<Entity> m_selectedControlledDoctor;

		public string m_hospitalName;

		public bool m_openForPatients;

		public bool m_openForPatientsNight;

		public int m_successfulEventsInARow;

		public float m_noPathPopupTimeCounter;

		public bool m_noPathPopupReported;

		public bool m_nurseWarningPopUpShowed;

		public bool m_internalMedicinePopUpShowed;

		public HospitalConfiguration m_hospitalConfiguration;

		public bool m_diagnosePercentageAll;

		public bool m_hiddenSymptomNumberAll;

		public bool m_pulsingHiddenSymptomAll;

		public bool m_diagnosePercentageControlled;

		public bool m_hiddenSymptomNumberControlled;

		public bool m_pulsingHiddenSymptomControlled;

		public int m_hardCoreModelevel;

		public HospitalPersistentData()
		{
			m_budget = new Budget();
			m_dailyStatistics = new DailyStatistics();
			m_allTimeStatistics = new DailyStatistics();
			m_statisticsHistory = new List<DailyStatistics>();
			m_hospitalConfiguration = new HospitalConfiguration();
			m_controlledDoctors = new List<EntityIDPointer<Entity>>();
		}
	}

	public class CurrentHospitalStatus
	{
		public bool m_hadAnyActiveCharactersThisFrame;

		public int m_patientsWaitingForPharmacyLastFrame;

		public int m_patientsWaitingForPharmacy;

		public int m_visitorsWaitingForGiftShop;

		public CurrentHospitalStatus()
		{
		}

		/// <summary>
		/// Saves this frame's pharmacy count as last frame's before zeroing it.
		/// </summary>
		public void Reset()
		{
			m_hadAnyActiveCharactersThisFrame = false;
			m_patientsWaitingForPharmacyLastFrame = m_patientsWaitingForPharmacy;
			m_patientsWaitingForPharmacy = 0;
			m_visitorsWaitingForGiftShop = 0;
		}
	}

}
