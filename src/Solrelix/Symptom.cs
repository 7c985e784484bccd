using System;
using GLib;
using UnityEngine;

namespace Solrelix
{
	/// <summary>
	/// Contains the information about a symptom experienced by the patient.
	/// </summary>
	[System.Xml.Serialization.XmlRoot]
	public class Symptom
	{
		/// <summary>
		/// Ordered to match the hazard levels from unknown to high; keep the order in step with any
		/// index lookup.
		/// </summary>
		public static string[] sm_hazardLocalizationIDs = 
		{
			"HAZARD_UNKNOWN",
			"HAZARD_NONE",
			"HAZARD_LOW",
			"HAZARD_MEDIUM",
			"HAZARD_HIGH",
		};

		public GameDBPointer<GameDBSymptom> m_symptom;
		public bool m_active;
		public bool m_hidden;
		public bool m_spawned;
		public float m_spawnTimeDays;
		public bool m_patientKnowsAndComplains;
		public float m_deathTriggerTimeHours;
		public float m_collapseTriggerTimeHours;
		public bool m_checkup;
		public bool m_fromCollapse;
		public bool m_fromSurgery;
		public bool m_killedPatient;
		public float m_displayedTime;
		public float m_suppressedTime;

		/// <summary>
		/// Initializes a new instance of the <see cref="Symptom"/> class (for serialization only).
		/// </summary>
		public Symptom()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Symptom"/> class.
		/// </summary>
		/// <param name="symptom">Symptom.</param>
		/// <param name="patientKnowsAndComplains">If set to <c>true</c> patient knows and complains.</param>
		/// <param name="spawnTimeDays">Spawn time in days.</param>
		public Symptom(GameDBSymptom symptom, bool patientKnowsAndComplains, float spawnTimeDays)
		{
			m_symptom = symptom;
			m_active = true;
			// Symptoms whose database entry is not visible start hidden.
			m_hidden = !symptom.Visible;
			m_spawned = false;
			m_checkup = false;
			m_spawnTimeDays = spawnTimeDays;
			m_patientKnowsAndComplains = patientKnowsAndComplains;

			// compute the time at which the patient will collapse because of the symptom
			if (symptom.RiskOfCollapseEndHours > 0.0f) 
			{
				// The tweakable is a whole-number percent, so 150 gives a multiplier of 1.5.
				float multiplier =
				
				  Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_COLLAPSE_TIME_PERCENT").Value
				/ 100.0f;
				// For example a range of 4 to 8 hours with a multiplier of 1.5 gives a trigger
				// time between 6 and 12 hours.
				m_collapseTriggerTimeHours =
					UnityEngine.Random.Range(
						symptom.RiskOfCollapseStartHours,
						symptom.RiskOfCollapseEndHours) * multiplier;
			}
			else
			{
				// A value of -1 marks a symptom that never triggers a collapse.
				m_collapseTriggerTimeHours = -1;
			}
		} // constructor

		/// <summary>
		/// Gets the color in which the symptom name is to be displayed.
		/// </summary>
		public Color GetColor()
		{
			Color color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;

			// A symptom that killed the patient keeps its colour even once inactive.
			if (m_active || m_killedPatient)
			{
				if (m_fromCollapse || m_fromSurgery || m_killedPatient)
				{
					color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_COLLAPSE;
				}
				else
				{
					color = GetSymptomColor(m_symptom.Entry);
				}
			}
			// if symptom was inactive for a while -> fade to dark gray
			else
			{
				// The fade lasts half an in-game hour, converted to real seconds so that it
				// follows the game speed.
				float step =
					DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f);

				// Progress starts at 1 and reaches 0 once suppressed time passes the step, and Max
				// keeps it from going below 0.
				float progress = (float)Math.Max(0, 1.0f - m_suppressedTime / step);
				Color c1 = GetSymptomColor(m_symptom.Entry);
				Color c2 = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
				// This is a linear blend; at progress 0.5 the colour sits halfway between the
				// hazard colour and dark gray.
				return progress * c1 + (1.0f - progress) * c2;
			}

			return color;
		} // GetColor()

		/// <summary>
		/// Gets the color of the symptom.
		/// </summary>
		/// <returns>The symptom color.</returns>
		/// <param name="symptom">Symptom.</param>
		public static Color GetSymptomColor(GameDBSymptom symptom)
		{
			Color color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;

			switch (symptom.Hazard)
			{
				case SymptomHazard.None:
				case SymptomHazard.Unknown:
					break;

				case SymptomHazard.Low:
					color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
					break;

				case SymptomHazard.Medium:
					color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_MEDIUM;
					break;

				case SymptomHazard.High:
					color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_HIGH;
					break;

				default:
					// Throws if a hazard value is added without giving it a colour here.
					throw new ArgumentOutOfRangeException();
			} // switch

			return color;
		} // GetSymptomColor()

		/// <summary>
		/// Gets the icon to the representative hazard of the symptom.
		/// Returns an asset ID.
		/// </summary>
		public int GetHazardIcon()
		{
			// These are asset IDs; a killed patient gets the same icon as the high hazard.
			int res = 165;

			if (m_killedPatient)
			{
				res = 170;
			}
			else if (m_active)
			{
				switch (m_symptom.Entry.Hazard)
				{
					case SymptomHazard.None:
					case SymptomHazard.Unknown:
						break;

					case SymptomHazard.Low:
						res = 167;
						break;

					case SymptomHazard.Medium:
						res = 169;
						break;

					case SymptomHazard.High:
						res = 170;
						break;

					default:
						throw new ArgumentOutOfRangeException();
				} // switch
			}

			return res;
		} // GetHazardIcon()

		/// <summary>
		/// Gets the localization id for displaying the symptom's hazard.
		/// </summary>
		public string GetHazardLocalizationID()
		{
			// Inactive symptoms always report the unknown hazard, whatever their real hazard is.
			string result = "HAZARD_UNKNOWN";
			if (m_active)
			{
				switch (m_symptom.Entry.Hazard)
				{
					case SymptomHazard.None:
					case SymptomHazard.Unknown:
						break;

					case SymptomHazard.Low:
						result = "HAZARD_LOW";
						break;

					case SymptomHazard.Medium:
						result = "HAZARD_MEDIUM";
						break;

					case SymptomHazard.High:
						result = "HAZARD_HIGH";
						break;

					default:
						throw new ArgumentOutOfRangeException();
				} // switch
			}

			return result;
		} // GetHazardLocalizationID()

		/// <summary>
		/// Gets the localization id for displaying the symptom's mobility.
		/// </summary>
		public string GetMobilityLocalizationID()
		{
			// ANY keeps the mobile text, so it reads the same as MOBILE.
			string result = "SYMPTOM_MOBILE";

			switch (m_symptom.Entry.PatientMobility)
			{
				case PatientMobility.ANY:
					break;
				case PatientMobility.IMOBILE:
					result = "SYMPTOM_IMOBILE";
					break;
				case PatientMobility.MOBILE:
					result = "SYMPTOM_MOBILE";
					break;
				case PatientMobility.INTUBATED:
					result = "SYMPTOM_INTUBATED";
					break;

				default:
					throw new ArgumentOutOfRangeException(); 
			} // switch

			return result;
		} // GetMobilityLocalizationID()

	} // class Symptom
} // namespace Solrelix
