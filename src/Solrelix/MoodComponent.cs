/*
 * Tracks a character's needs and satisfaction. Each game update raises every need by its
 * per-second rate, scaled by perks and by hospital or work state. Crossing 50 or 80 adds or
 * removes satisfaction modifiers, and the cached total is rebuilt from those modifiers. Separate
 * lists of symptom, examination and treatment discomfort feed a comfort score, which adds or
 * removes the comfortable or discomfortable modifier. All persistent state lives in m_state, which
 * GetPersistentData hands out for saving.
 */
using System;
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class MoodComponent : GLib.Component
	{
		/// <summary>
		/// Holds the needs, the satisfaction modifiers and the three discomfort collections. This
		/// is the only object returned for persistence.
		/// </summary>
		public Mood m_state;
		/// <summary>
		/// Cached sum of 50 plus the modifier values. It is only valid after
		/// UpdateTotalSatisfaction, which every modifier change calls.
		/// </summary>
		public int m_totalSatisfaction;
		/// <summary>
		/// Frame parity. It starts random, so with scattered update on, entities split between even
		/// and odd frames.
		/// </summary>
		public bool m_oddFrame;

		public MoodComponent(Entity parent) : base(parent)
		{
			// Patient entities get the patient needs set; every other entity type gets the
			// employee set.
			m_state = new Mood
			{
				m_needs = (EntityIDHumanReadable.GetType(parent.GetEntityID()) == (uint)SolrelixTypes.CharacterPatient)
					? NeedsFactory.CreatePatientNeeds()
					: NeedsFactory.CreateEmployeeNeeds(),
			};

			m_oddFrame = UnityEngine.Random.Range(0, 100) > 50;
			UpdateTotalSatisfaction();
		}

		public MoodComponent(Entity parent, Mood state) : base(parent)
		{
			m_state = state;
			m_oddFrame = UnityEngine.Random.Range(0, 100) > 50;
			// The total is not part of m_state, so it is rebuilt from the loaded modifiers.
			UpdateTotalSatisfaction();
		}

		public override object GetPersistentData()
		{
			return m_state;
		}

		public override void Update(float deltaTimeGame)
		{
			m_oddFrame = !m_oddFrame;
			// With scattered update on, the body runs on every second call only; otherwise it runs
			// on every call.
			if (!m_oddFrame && SettingsManager.Instance.m_gameSettings.m_scatteredUpdate)
			{
				return;
			}
			
			// Because half the calls are skipped, the elapsed time is doubled so that needs grow
			// at the same overall rate.
			var deltaTime = SettingsManager.Instance.m_gameSettings.m_scatteredUpdate ? deltaTimeGame * 2f : deltaTimeGame;
			var changeMultiplier = 1f;

			var restNeed = Database.Instance.GetEntry<GameDBNeed>("NEED_REST");
			var hungerPatientNeed = Database.Instance.GetEntry<GameDBNeed>("NEED_HUNGER_PATIENT");
			var hungerStaffNeed = Database.Instance.GetEntry<GameDBNeed>("NEED_HUNGER_STAFF");
			var boredomNeed = Database.Instance.GetEntry<GameDBNeed>("NEED_BOREDOM");

			// These lookups assume the entity has a PerkComponent.
			bool perkRestzistance = m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_RESTZISTANCE");
			bool perkFresh = m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_FRESH_PARENT");
			bool perkFast = m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_FAST_METABOLISM");

			if (m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_SPARTAN"))
			{
				changeMultiplier = 0.5f;
			}

			// Assumes that an entity with BehaviorPatient also has a HospitalizationComponent. The
			// 0.1 replaces the spartan 0.5 rather than stacking with it.
			if (m_entity.GetComponent<BehaviorPatient>() != null && m_entity.GetComponent<HospitalizationComponent>().IsHospitalizedSleeping())
			{
				changeMultiplier = 0.1f;
			}

			var baseMultiplier = changeMultiplier;
			// changeMultiplier is reset to the base value per need, so a value set for one need
			// (rest or hunger) does not carry into the needs that follow in the list.
			foreach (var need in m_state.m_needs)
			{
				float originalvalue = need.m_currentValue;
				changeMultiplier = baseMultiplier;
				// Rest rules apply in order and later ones override earlier ones. Restzistance
				// alone gives 0.5. Fresh gives 1.5. A free employee halves the current value, so
				// fresh and free give 0.75. Both perks together force 1.
				if (perkRestzistance && need.m_gameDBNeed.Entry == restNeed)
				{
					changeMultiplier = 0.5f;
				}

				if (need.m_gameDBNeed.Entry == restNeed)
				{
					if (perkFresh)
					{
						changeMultiplier = 1.5f;
					}
					if (m_entity.GetComponent<EmployeeComponent>() != null && m_entity.GetComponent<Behavior>().IsFree())
					{
						changeMultiplier *= 0.5f;
					}
				}
			
				if (perkRestzistance && perkFresh && need.m_gameDBNeed.Entry == restNeed)
				{
					changeMultiplier = 1f;
				}
				
				// Fast metabolism replaces whatever multiplier hunger had, so a spartan patient's
				// hunger runs at 1.2, not 0.6.
				if (perkFast)
				{
					if (need.m_gameDBNeed.Entry == hungerPatientNeed || need.m_gameDBNeed.Entry == hungerStaffNeed)
					{
						changeMultiplier = 1.2f;
					}
				}

				if (m_entity.GetComponent<HospitalizationComponent>() != null && m_entity.GetComponent<HospitalizationComponent>().IsHospitalized() &&
				    need.m_gameDBNeed.Entry == boredomNeed)
				{
					// While hospitalized, boredom is pinned at 0 instead of growing.
					need.m_currentValue = 0f;
				}
				else
				{
					need.m_currentValue += need.m_gameDBNeed.Entry.ChangePerSecondPercent * deltaTime * changeMultiplier;
				}

				// Only the top is clamped; a negative rate could take the value below 0.
				if (need.m_currentValue > 100f)
				{
					need.m_currentValue = 100f;
				}

				// Modifiers react only to upward crossings within this update. For example, 48 to
				// 52 drops the satisfied modifier, and 79 to 81 adds the critical one.
				if (originalvalue < 50f && need.m_currentValue >= 50f && need.m_gameDBNeed.Entry.SatisfactionModifierSatisfied != null)
				{
					RemoveSatisfactionModifier(need.m_gameDBNeed.Entry.SatisfactionModifierSatisfied.Entry.DatabaseID.ToString());
				}

				if (originalvalue < 80f && need.m_currentValue >= 80f && need.m_gameDBNeed.Entry.SatisfactionModifierCritical != null)
				{
					AddSatisfactionModifier(need.m_gameDBNeed.Entry.SatisfactionModifierCritical.Entry.DatabaseID.ToString());
				}
			}
		}

		/// <summary>
		/// A negative forcedValue picks a random start from 0 to 25 for each need. The modifiers
		/// are then set to match the under-50 and under-80 state that Update expects.
		/// </summary>
		public void Reset(float forcedValue = -1f)
		{
			foreach (var need in m_state.m_needs)
			{
				need.m_currentValue = forcedValue >= 0f ? forcedValue : UnityEngine.Random.Range(0f, 25f);

				if (need.m_currentValue < 50f && need.m_gameDBNeed.Entry.SatisfactionModifierSatisfied != null)
				{
					AddSatisfactionModifier(need.m_gameDBNeed.Entry.SatisfactionModifierSatisfied.Entry.DatabaseID.ToString());
				}

				if (need.m_currentValue < 80f && need.m_gameDBNeed.Entry.SatisfactionModifierCritical != null)
				{
					RemoveSatisfactionModifier(need.m_gameDBNeed.Entry.SatisfactionModifierCritical.Entry.DatabaseID.ToString());
				}
			}

			UpdateTotalSatisfaction();
		}

		/// <summary>
		/// It goes through the entity's MoodComponent, which is this instance, and refreshes the
		/// total afterwards.
		/// </summary>
		public void KeepReset()
		{
			// reset only the following needs because other are (de)satisfied by actions mainly:
			// NEED_BLADDER
			// NEED_HUNGER_PATIENT
			m_entity.GetComponent<MoodComponent>().GetNeed("NEED_BLADDER").Reset();
			m_entity.GetComponent<MoodComponent>().GetNeed("NEED_HUNGER_PATIENT").Reset();
			UpdateTotalSatisfaction();
		}

		/// <summary>
		/// Matches on the string form of the need's database ID and returns null when no need
		/// matches.
		/// </summary>
		public Need GetNeed(string databaseID)
		{
			foreach (var need in m_state.m_needs)
			{
				if (need.m_gameDBNeed.Entry.DatabaseID.ToString() == databaseID)
				{
					return need;
				}
			}

			return null;
		}

		public Need GetMostCriticalNeed()
		{
			float highestValue = -1f;
			Need highestNeed = null;
			foreach (var need in m_state.m_needs)
			{
				// Only needs above 5 that have a procedure qualify. The strict comparison keeps
				// the earlier need on ties.
				if (need.m_currentValue > highestValue && need.m_currentValue > 5 && need.m_gameDBNeed.Entry.Procedure != null)
				{
					highestValue = need.m_currentValue;
					highestNeed = need;
				}
			}

			if (highestNeed != null)
			{
				Debug.Log( "Need " + highestNeed.m_gameDBNeed.Entry.DatabaseID + ": " + highestNeed.m_currentValue );
			}

			return highestNeed;
		}

		public List<Need> GetNeedsSortedFromMostCritical()
		{
			List<Need> sortedNeeds = new List<Need>();
			foreach (var need in m_state.m_needs)
			{
				if (need.m_currentValue > 5 && need.m_gameDBNeed.Entry.Procedure != null)
				{
					sortedNeeds.Add( need );
				}
			}
			// Sorted in descending order using the same filter as GetMostCriticalNeed. The order
			// of equal values is not guaranteed.
			sortedNeeds.Sort( (need1, need2) => need1.m_currentValue > need2.m_currentValue ? -1 : need1.m_currentValue == need2.m_currentValue ? 0 : 1 );

			return sortedNeeds;
		}

		public void AddSatisfactionModifier(string satisfactionModifierDatabaseID)
		{
			// Integer division buckets the total in steps of 20. For example, 50 gives 2; adding a
			// -15 modifier gives 35, bucket 1, which triggers a bubble with 19.
			var oldValue = GetTotalSatisfaction() / 20;

			var satisfactionModifier = Database.Instance.GetEntry<GameDBSatisfactionModifier>(satisfactionModifierDatabaseID);
			// An unknown ID only logs. The total is still recomputed.
			if (satisfactionModifier == null)
			{
				m_entity.LogWarning("Modifier doesn't exist: " + satisfactionModifierDatabaseID);
			}
			else
			{
				m_state.m_satisfactionModifiers.Add(satisfactionModifier);
			}

			UpdateTotalSatisfaction();
			var newValue = GetTotalSatisfaction() / 20;
			// A bubble is shown only when the bucket changes, no speech is already active and the
			// new bucket is below 5.
			if (oldValue != newValue && !m_entity.GetComponent<SpeechComponent>().IsActive() && newValue < 5)
			{
				m_entity.GetComponent<SpeechComponent>().SetBubble(20 - newValue, 5f);
			}

			UpdateTotalSatisfaction();
		}

		public void RemoveSatisfactionModifier(string satisfactionModifierDatabaseID)
		{
			var satisfactionModifier = Database.Instance.GetEntry<GameDBSatisfactionModifier>(satisfactionModifierDatabaseID);
			if (satisfactionModifier == null)
			{
				m_entity.LogWarning("Modifier doesn't exist: " + satisfactionModifierDatabaseID);
			}
			else
			{
				m_state.m_satisfactionModifiers.Remove(satisfactionModifier);
			}

			UpdateTotalSatisfaction();
		}

		public bool HasSatisfactionModifier(string satisfactionModifierDatabaseID)
		{
			var satisfactionModifier = Database.Instance.GetEntry<GameDBSatisfactionModifier>(satisfactionModifierDatabaseID);
			// Looks up the same database entry that AddSatisfactionModifier stores and checks
			// whether it is in the list.
			return m_state.m_satisfactionModifiers.Contains(satisfactionModifier);
		}

		public int GetTotalSatisfaction()
		{
			return m_totalSatisfaction;
		}

		public void UpdateTotalSatisfaction()
		{
			m_totalSatisfaction = 50; // default value - neutral

			foreach (var satisfactionModifier in m_state.m_satisfactionModifiers)
			{
				m_totalSatisfaction += satisfactionModifier.Entry.Value;
			}
		}

		/// <summary>
		/// Maps a modifier value to a marker: 1 to 10 gives " +", above 10 gives " + +", -1 to -10
		/// gives " -", below -10 gives " - -", and 0 gives the empty string.
		/// </summary>
		public string GetSingleModifierSatisfaction(GameDBPointer<GameDBSatisfactionModifier> satisfactionModifier)
		{
			if (satisfactionModifier.Entry.Value > 0 && satisfactionModifier.Entry.Value <= 10)
			{
				return " +";
			}

			if (satisfactionModifier.Entry.Value > 10)
			{
				return " + +";
			}

			if (satisfactionModifier.Entry.Value < 0 && satisfactionModifier.Entry.Value >= -10)
			{
				return " -";
			}

			if (satisfactionModifier.Entry.Value < -10)
			{
				return " - -";
			}

			return string.Empty;
		}

		public void ResetSatisfaction()
		{
			// The infection modifier survives the clear and is added again, which also refreshes
			// the total; the else branch refreshes the total directly.
			if (HasSatisfactionModifier("DLC_INFECTED"))
			{
				m_state.m_satisfactionModifiers.Clear();
				AddSatisfactionModifier("DLC_INFECTED");
			}
			else
			{
				m_state.m_satisfactionModifiers.Clear();
				UpdateTotalSatisfaction();
			}
		}

		public void UpdateSymptomDiscomfortModifiers()
		{
			// Rebuilt from scratch on each call. It keeps active symptoms at Medium or above in
			// enum order, storing each one's hidden flag.
			m_state.m_discomfortModifiersSymptoms.Clear();
			// Requires a BehaviorPatient on the entity.
			var medicalCondition = m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition;
			foreach (var symptom in medicalCondition.m_symptoms)
			{
				if (symptom.m_active)
				{
					if (symptom.m_symptom.Entry.DiscomfortLevel >= SymptomHazard.Medium)
					{
						m_state.m_discomfortModifiersSymptoms.Put(symptom.m_symptom, symptom.m_hidden);
					}
				}
			}
			
			CheckDiscomfortSatisfactionModifiers();
		}

		public void AddDiscomfortModifier(GameDBExamination examination)
		{
			// A null argument returns early, so the comfort modifiers are not rechecked.
			if (examination == null)
			{
				m_entity.LogWarning("AddDiscomfortModifier - examination/treatment mismatch!");
				return;
			}
			
			if (examination.DiscomfortLevel >= SymptomHazard.Medium)
			{
				m_state.m_discomfortModifiersExaminations.Add(examination);
			}
			
			CheckDiscomfortSatisfactionModifiers();
		}

		public void AddDiscomfortModifier(GameDBTreatment treatment)
		{
			if (treatment == null)
			{
				m_entity.LogWarning("AddDiscomfortModifier - treatment/examination mismatch!");
				return;
			}
			
			if (treatment.DiscomfortLevel >= SymptomHazard.Medium)
			{
				m_state.m_discomfortModifiersTreatments.Add(treatment);
			}
			
			CheckDiscomfortSatisfactionModifiers();
		}

		public void RemoveDiscomfortModifier(GameDBExamination examination)
		{
			// The entry is removed for any level at or above None in enum order, and then the
			// thresholds are rechecked.
			if (examination.DiscomfortLevel >= SymptomHazard.None)
			{
				m_state.m_discomfortModifiersExaminations.Remove(examination);
			}
			
			CheckDiscomfortSatisfactionModifiers();
		}

		public void CheckDiscomfortSatisfactionModifiers()
		{
			var totalDiscomfort = GetTotalDiscomfort();
			
			// Higher means more comfortable. Above 80 ensures the comfortable modifier is present,
			// below 40 ensures the discomfortable one, and 40 to 80 removes both.
			if (totalDiscomfort > 80) // COMFORTABLE
			{
				if (!m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_COMFORTABLE"))
				{
					m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_COMFORTABLE");
				}
			}
			else if (totalDiscomfort < 40) // DISCOMFORTABLE
			{
				if (!m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_DISCOMFORTABLE"))
				{
					m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_DISCOMFORTABLE");
				}
			}
			else // NEUTRAL
			{
				if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_COMFORTABLE"))
				{
					m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_COMFORTABLE");
				}
				
				if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_DISCOMFORTABLE"))
				{
					m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_DISCOMFORTABLE");
				}
			}
		}

		/// <summary>
		/// Starts at 100 and subtracts 5, 10 or 20 for each Low, Medium or High entry. For example,
		/// one High symptom and one Medium examination give 70, which is neutral.
		/// </summary>
		public int GetTotalDiscomfort()
		{
			var totalDiscomfort = 100;

			foreach (var symptom in m_state.m_discomfortModifiersSymptoms.m_keys)
			{
				switch (symptom.Entry.DiscomfortLevel)
				{
					case SymptomHazard.Unknown:
						break;
					case SymptomHazard.None:
						break;
					case SymptomHazard.Low:
						totalDiscomfort -= 5;
						break;
					case SymptomHazard.Medium:
						totalDiscomfort -= 10;
						break;
					case SymptomHazard.High:
						totalDiscomfort -= 20;
						break;
					default:
						// Positive is accepted only for treatments; in the symptom and examination
						// lists it throws.
						throw new ArgumentOutOfRangeException();
				}
			}
			
			foreach (var examination in m_state.m_discomfortModifiersExaminations)
			{
				switch (examination.Entry.DiscomfortLevel)
				{
					case SymptomHazard.Unknown:
						break;
					case SymptomHazard.None:
						break;
					case SymptomHazard.Low:
						totalDiscomfort -= 5;
						break;
					case SymptomHazard.Medium:
						totalDiscomfort -= 10;
						break;
					case SymptomHazard.High:
						totalDiscomfort -= 20;
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			
			foreach (var treatment in m_state.m_discomfortModifiersTreatments)
			{
				switch (treatment.Entry.DiscomfortLevel)
				{
					case SymptomHazard.Unknown:
						break;
					case SymptomHazard.None:
						break;
					case SymptomHazard.Low:
						totalDiscomfort -= 5;
						break;
					case SymptomHazard.Medium:
						totalDiscomfort -= 10;
						break;
					case SymptomHazard.High:
						totalDiscomfort -= 20;
						break;
					case SymptomHazard.Positive:
						// This is the only increase. There is no upper cap, so two Positive
						// treatments and nothing else give 140.
						totalDiscomfort += 20;
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			// The result is floored at 0.
			return totalDiscomfort < 0 ? 0 : totalDiscomfort;
		}

		public string GetDiscomfortLevelSymptom(GameDBPointer<GameDBSymptom> symptom)
		{
			switch (symptom.Entry.DiscomfortLevel)
			{
				case SymptomHazard.Unknown:
					return "FIXME";
				case SymptomHazard.None:
					return string.Empty;
				// Low and Medium share the same marker; only High gets the double mark.
				case SymptomHazard.Low:
					return " -";
				case SymptomHazard.Medium:
					return " -";
				case SymptomHazard.High:
					return " - -";
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
		
		public string GetDiscomfortLevelExamination(GameDBPointer<GameDBExamination> examination)
		{
			switch (examination.Entry.DiscomfortLevel)
			{
				case SymptomHazard.Unknown:
					return string.Empty;
				case SymptomHazard.None:
					return string.Empty;
				case SymptomHazard.Low:
					return " -";
				case SymptomHazard.Medium:
					return " -";
				case SymptomHazard.High:
					return " - -";
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
		
		public string GetDiscomfortLevelTreatment(GameDBPointer<GameDBTreatment> treatment)
		{
			switch (treatment.Entry.DiscomfortLevel)
			{
				case SymptomHazard.Unknown:
					return string.Empty;
				case SymptomHazard.None:
					return string.Empty;
				case SymptomHazard.Low:
					return " -";
				case SymptomHazard.Medium:
					return " -";
				case SymptomHazard.High:
					return " - -";
				case SymptomHazard.Positive:
					return " + +";
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Only clears the collections. Any comfort modifier already added stays until
		/// CheckDiscomfortSatisfactionModifiers runs again.
		/// </summary>
		public void ResetDiscomfort()
		{
			m_state.m_discomfortModifiersSymptoms.Clear();
			m_state.m_discomfortModifiersExaminations.Clear();
			m_state.m_discomfortModifiersTreatments.Clear();
		}
	}
}
