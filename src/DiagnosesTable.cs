/*
 * Shows a patient's possible diagnoses in a six-column, sortable UI table. Start sets the heading,
 * adds and configures a TableController, fills the table once and registers this object as its
 * selection listener. Each Update resizes the rows to the smaller of the diagnosis count and
 * MaxRowCount, then calls FillData. FillData copies the patient's diagnoses into
 * m_diagnosesToSort, sorts them by the controller's current column and order, and writes every
 * cell of each row that is on screen. Nothing is shown until m_patient is set; the sort column and
 * order are read from the TableController.
 */
using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public class DiagnosesTable : MonoBehaviour, TableSelectionListener
{
	/// <summary>
	/// Entity whose BehaviorPatient state supplies the diagnoses; while it is null, Update does
	/// nothing after setup.
	/// </summary>
	public Entity m_patient;
	/// <summary>
	/// Guards Start so setup runs once, because Update calls Start whenever this flag is false.
	/// </summary>
	private bool m_initialized;
	/// <summary>
	/// Working copy that is cleared and refilled on every FillData, so sorting never reorders the
	/// patient's own list.
	/// </summary>
	public List<PossibleDiagnosis> m_diagnosesToSort;

	public void Start()
	{
		if (this.m_initialized)
		{
			return;
		}
		// Writes the heading into the first Text component found under this object.
		base.gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_DIAGNOSES_HEADING", new string[0]);
		base.gameObject.AddComponent<TableController>();
		// The five arrays describe the columns in parallel, one entry per column and in the same
		// order. FillData addresses the cells by column index 0 to 5, so all arrays must keep that
		// length and order.
		base.gameObject.GetComponent<TableController>().Init(0, new string[]
		{
			"TABLE_DIAGNOSES_DIAGNOSIS",
			"TABLE_DIAGNOSES_PROBABILITY",
			"TABLE_DIAGNOSES_DEPARTMENT",
			"TABLE_DIAGNOSES_INSURANCE",
			"TABLE_DIAGNOSES_TREATMENT",
			"TABLE_DIAGNOSES_SYMPTOMS"
		}, new int[]
		{
			120,
			70,
			120,
			80,
			100,
			510
		}, new TableItemType[]
		{
			TableItemType.ICON_TEXT_MEDIUM,
			TableItemType.TEXT,
			TableItemType.ICON_TEXT_SMALL,
			TableItemType.ICON_TEXT_SMALL,
			TableItemType.ICON_TEXT_SMALL,
			TableItemType.ICON_LIST
		}, new TableController.SortingType[]
		{
			TableController.SortingType.NAME,
			TableController.SortingType.PROBABILITY,
			TableController.SortingType.DEPARTMENT,
			TableController.SortingType.INSURANCE,
			TableController.SortingType.TREATMENT,
			TableController.SortingType.SYMPTOMS
		}, 15);
		// Set before calling Update; otherwise Update would call Start again, which would add a
		// second TableController and recurse.
		this.m_initialized = true;
		// Fills the table at once, so it is populated before the first regular frame.
		this.Update();
		base.gameObject.GetComponent<TableController>().SetTableSelectionListener(this);
	}

	public void Update()
	{
		// Covers Update running before Start. Start itself calls Update, so this returns to avoid
		// a second fill in the same call.
		if (!this.m_initialized)
		{
			this.Start();
			return;
		}
		if (this.m_patient != null)
		{
			TableController tableController = base.gameObject.GetComponent<TableController>();
			int count = this.m_patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_possibleDiagnoses.Count;
			// For example, with 20 diagnoses and MaxRowCount 15, 15 rows are built and DataCount
			// is set to 20. GetRowIndexForDataRow then returns -1 for the diagnoses that have no
			// row.
			int visibleRowCount = global::System.Math.Min(count, base.gameObject.GetComponent<TableController>().MaxRowCount);
			// Rows are destroyed and rebuilt only when the visible count changes, not on every
			// frame.
			if (visibleRowCount != tableController.RowCount)
			{
				tableController.Destroy();
				tableController.RowCount = visibleRowCount;
				tableController.CreateRows();
			}
			tableController.DataCount = count;
			this.FillData();
		}
	}

	private void FillData()
	{
		TableController tableController = base.GetComponent<TableController>();
		MedicalCondition medicalCondition = this.m_patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition;
		List<PossibleDiagnosis> possibleDiagnoses = medicalCondition.m_possibleDiagnoses;
		// Reuses the existing list instead of allocating a new one on every refill.
		if (this.m_diagnosesToSort != null)
		{
			this.m_diagnosesToSort.Clear();
		}
		else
		{
			this.m_diagnosesToSort = new List<PossibleDiagnosis>();
		}
		this.m_diagnosesToSort.AddRange(possibleDiagnoses);
		// Sorts before any rows are mapped, so the data index below follows the sorted order.
		this.SortTableRows();
		int dataIndex = 0;
		foreach (PossibleDiagnosis diagnose in this.m_diagnosesToSort)
		{
			int rowIndexForDataRow = tableController.GetRowIndexForDataRow(dataIndex);
			// -1 means this sorted position has no row on screen; only the index advances.
			if (rowIndexForDataRow == -1)
			{
				dataIndex++;
			}
			else
			{
				GameDBMedicalCondition entry = diagnose.m_diagnosis.Entry;
				tableController.GetItem(rowIndexForDataRow, 0).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(diagnose.m_diagnosis.Entry);
				// A custom asset icon takes priority over the built-in icon index. The department,
				// treatment and symptom icons below follow the same rule.
				if (entry.CustomIconBigAssetRef != null)
				{
					tableController.GetItem(rowIndexForDataRow, 0).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(entry.CustomIconBigAssetRef.XmlID);
				}
				else
				{
					tableController.GetItem(rowIndexForDataRow, 0).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(entry.IconIndex);
				}
				// Tints the diagnosis icon with the color of its main symptom through GetColor.
				tableController.GetItem(rowIndexForDataRow, 0).m_gameObject.GetComponentInChildren<Image>().color = this.GetColor(entry);
				// When the check passes, any diagnosis below 100 percent shows "?" instead of a
				// number. The check uses m_probability, but the number that is shown comes from
				// m_probabilityWeighted.
				if (SymptomsPanelController.DLCHardCoreModeCheck(Hospital.Instance.m_state.m_diagnosePercentageAll, Hospital.Instance.m_state.m_diagnosePercentageControlled, this.m_patient.GetComponent<BehaviorPatient>().GetControlMode() == PatientControlMode.PlayerControl, this.m_patient.GetComponent<BehaviorPatient>().m_state.m_doctor) && diagnose.m_probability < 100f)
				{
					tableController.GetItem(rowIndexForDataRow, 1).m_gameObject.GetComponentInChildren<Text>().text = "?";
				}
				else
				{
					// Adding 0.5 and then casting to int rounds to the nearest whole number, and
					// the cap keeps the result at or below 100. For example, 72.6 becomes 73.1 and
					// shows "73%"; 99.7 becomes 100.2, is capped to 100 and shows "100%".
					float shownProbability = diagnose.m_probabilityWeighted + 0.5f;
					if (shownProbability > 100f)
					{
						shownProbability = 100f;
					}
					tableController.GetItem(rowIndexForDataRow, 1).m_gameObject.GetComponentInChildren<Text>().text = (int)shownProbability + "%";
				}
				tableController.GetItem(rowIndexForDataRow, 2).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(entry.DepartmentRef.Entry);
				if (entry.DepartmentRef.Entry.CustomIcon_2_LightBackgroundAssetRef != null)
				{
					tableController.GetItem(rowIndexForDataRow, 2).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(entry.DepartmentRef.Entry.CustomIcon_2_LightBackgroundAssetRef.XmlID);
				}
				else
				{
					tableController.GetItem(rowIndexForDataRow, 2).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(entry.DepartmentRef.Entry.IconID + 2);
				}
				tableController.GetItem(rowIndexForDataRow, 3).m_gameObject.GetComponentInChildren<Text>().text = "$" + entry.InsurancePayment;
				tableController.GetItem(rowIndexForDataRow, 3).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(207);
				// Shows the first treatment of the main symptom; an empty Treatments array would
				// make this index throw.
				tableController.GetItem(rowIndexForDataRow, 4).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(entry.GetMainSymptom().Treatments[0].Entry);
				if (entry.GetMainSymptom().Treatments[0].Entry.CustomIconBigAssetRef != null)
				{
					tableController.GetItem(rowIndexForDataRow, 4).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(entry.GetMainSymptom().Treatments[0].Entry.CustomIconBigAssetRef.XmlID);
				}
				else
				{
					tableController.GetItem(rowIndexForDataRow, 4).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(entry.GetMainSymptom().Treatments[0].Entry.IconIndex);
				}
				tableController.GetItem(rowIndexForDataRow, 4).m_gameObject.GetComponentInChildren<Image>().color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
				// The cast relies on column 5 having been created as ICON_LIST in Start.
				TableItemIconList tableItemIconList = (TableItemIconList)tableController.GetItem(rowIndexForDataRow, 5);
				// Shared slot counter for both loops. Visible symptoms go first in their own
				// colors, then hidden ones in dark gray. For example, [A hidden, B visible, C
				// hidden] puts B colored in slot 0, then A and C in gray in slots 1 and 2.
				int iconSlot = 0;
				for (int i = 0; i < entry.Symptoms.Length; i++)
				{
					if (medicalCondition.HasVisibleSymptom(entry.Symptoms[i].GameDBSymptomRef.Entry))
					{
						Color symptomColor = Symptom.GetSymptomColor(entry.Symptoms[i].GameDBSymptomRef.Entry);
						if (entry.Symptoms[i].GameDBSymptomRef.Entry.CustomIconSmallAssetRef != null)
						{
							tableItemIconList.SetIcon(iconSlot, entry.Symptoms[i].GameDBSymptomRef.Entry.CustomIconSmallAssetRef.XmlID, symptomColor);
						}
						else
						{
							tableItemIconList.SetIcon(iconSlot, entry.Symptoms[i].GameDBSymptomRef.Entry.IconIndex, symptomColor);
						}
						tableItemIconList.m_icons[iconSlot].GetComponent<IconController>().Update();
						tableItemIconList.SetHoverTooltip(iconSlot);
						// When the hover delay on this icon says its tooltip should show, the
						// shared symptom tooltip is refreshed with this symptom's hazard icon,
						// hazard text and mobility text.
						if (tableItemIconList.m_icons[iconSlot].GetComponent<HoverTooltipDelay>() != null)
						{
							if (tableItemIconList.m_icons[iconSlot].GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
							{
								TooltipManager.Instance.GetTooltipComponent<TooltipSymptom>().UpdateData(entry.Symptoms[i].GameDBSymptomRef.Entry, this.GetHazardIcon(entry.Symptoms[i].GameDBSymptomRef.Entry), this.GetHazardLocalizationID(entry.Symptoms[i].GameDBSymptomRef.Entry), this.GetMobilityLocalizationID(entry.Symptoms[i].GameDBSymptomRef.Entry), false, false, Color.white);
							}
						}
						iconSlot++;
					}
				}
				for (int j = 0; j < entry.Symptoms.Length; j++)
				{
					if (!medicalCondition.HasVisibleSymptom(entry.Symptoms[j].GameDBSymptomRef.Entry))
					{
						Color hiddenSymptomColor = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
						if (entry.Symptoms[j].GameDBSymptomRef.Entry.CustomIconSmallAssetRef != null)
						{
							tableItemIconList.SetIcon(iconSlot, entry.Symptoms[j].GameDBSymptomRef.Entry.CustomIconSmallAssetRef.XmlID, hiddenSymptomColor);
						}
						else
						{
							tableItemIconList.SetIcon(iconSlot, entry.Symptoms[j].GameDBSymptomRef.Entry.IconIndex, hiddenSymptomColor);
						}
						// In this loop, a slot past the end of the icon array logs an error and
						// skips that icon's refresh and tooltip.
						if (iconSlot >= tableItemIconList.m_icons.Length)
						{
							Debug.LogError("Diagnosis has more symptoms than what can fit to diagnosis table!");
						}
						else
						{
							tableItemIconList.m_icons[iconSlot].GetComponent<IconController>().Update();
							tableItemIconList.SetHoverTooltip(iconSlot);
							if (tableItemIconList.m_icons[iconSlot].GetComponent<HoverTooltipDelay>() != null)
							{
								if (tableItemIconList.m_icons[iconSlot].GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
								{
									TooltipManager.Instance.GetTooltipComponent<TooltipSymptom>().UpdateData(entry.Symptoms[j].GameDBSymptomRef.Entry, this.GetHazardIcon(entry.Symptoms[j].GameDBSymptomRef.Entry), this.GetHazardLocalizationID(entry.Symptoms[j].GameDBSymptomRef.Entry), this.GetMobilityLocalizationID(entry.Symptoms[j].GameDBSymptomRef.Entry), false, false, Color.white);
								}
							}
						}
						iconSlot++;
					}
				}
				// Clears and hides slots from the symptom count up to 22. Because this indexes
				// m_icons up to 21, the icon list needs at least 22 entries.
				for (int k = entry.Symptoms.Length; k < 22; k++)
				{
					tableItemIconList.SetIcon(k, -1, Color.black);
					tableItemIconList.m_icons[k].SetActive(false);
				}
				// The index advances for every diagnosis in both branches, so it always matches
				// the position in the sorted list.
				dataIndex++;
			}
		}
	}

	private void SortTableRows()
	{
		// DEFAULT, and any unlisted value, leaves the list in the patient's original order.
		switch (base.GetComponent<TableController>().m_sortingType)
		{
		case TableController.SortingType.DEFAULT:
			break;
		case TableController.SortingType.NAME:
			this.SortNames();
			break;
		case TableController.SortingType.PROBABILITY:
			// While the probability column can show "?", sorting by probability is skipped and the
			// order stays unsorted.
			if (!SymptomsPanelController.DLCHardCoreModeCheck(Hospital.Instance.m_state.m_diagnosePercentageAll, Hospital.Instance.m_state.m_diagnosePercentageControlled, this.m_patient.GetComponent<BehaviorPatient>().GetControlMode() == PatientControlMode.PlayerControl, this.m_patient.GetComponent<BehaviorPatient>().m_state.m_doctor))
			{
				this.SortProbability();
			}
			break;
		case TableController.SortingType.DEPARTMENT:
			this.SortDepartment();
			break;
		case TableController.SortingType.INSURANCE:
			this.SortInsurance();
			break;
		case TableController.SortingType.TREATMENT:
			this.SortTreatment();
			break;
		case TableController.SortingType.SYMPTOMS:
			this.SortSymptoms();
			break;
		}
	}

	/// <summary>
	/// Descending order comes from swapping the comparer's arguments. Any order other than
	/// ascending or descending leaves the list as it is.
	/// </summary>
	private void SortNames()
	{
		TableController.SortingOrder sortingOrder = base.GetComponent<TableController>().m_sortingOrder;
		if (sortingOrder != TableController.SortingOrder.ASCENDING)
		{
			if (sortingOrder == TableController.SortingOrder.DESCENDING)
			{
				// string.Compare uses the current culture, so the order of localized names can
				// differ between languages.
				this.m_diagnosesToSort.Sort((PossibleDiagnosis diagnose1, PossibleDiagnosis diagnose2) => string.Compare(StringTable.GetInstance().GetLocalizedText(diagnose2.m_diagnosis.Entry), StringTable.GetInstance().GetLocalizedText(diagnose1.m_diagnosis.Entry)));
			}
		}
		else
		{
			this.m_diagnosesToSort.Sort((PossibleDiagnosis diagnose1, PossibleDiagnosis diagnose2) => string.Compare(StringTable.GetInstance().GetLocalizedText(diagnose1.m_diagnosis.Entry), StringTable.GetInstance().GetLocalizedText(diagnose2.m_diagnosis.Entry)));
		}
	}

	/// <summary>
	/// Sorts by the raw m_probability, not the rounded weighted value shown in the cell. Ties
	/// compare as 0, and List.Sort is not stable, so tied rows may swap between refreshes.
	/// </summary>
	private void SortProbability()
	{
		TableController.SortingOrder sortingOrder = base.GetComponent<TableController>().m_sortingOrder;
		if (sortingOrder != TableController.SortingOrder.ASCENDING)
		{
			if (sortingOrder == TableController.SortingOrder.DESCENDING)
			{
				this.m_diagnosesToSort.Sort((PossibleDiagnosis diagnose1, PossibleDiagnosis diagnose2) => (diagnose2.m_probability > diagnose1.m_probability) ? 1 : ((diagnose1.m_probability > diagnose2.m_probability) ? -1 : 0));
			}
		}
		else
		{
			this.m_diagnosesToSort.Sort((PossibleDiagnosis diagnose1, PossibleDiagnosis diagnose2) => (diagnose1.m_probability > diagnose2.m_probability) ? 1 : ((diagnose2.m_probability > diagnose1.m_probability) ? -1 : 0));
		}
	}

	private void SortDepartment()
	{
		TableController.SortingOrder sortingOrder = base.GetComponent<TableController>().m_sortingOrder;
		if (sortingOrder != TableController.SortingOrder.ASCENDING)
		{
			if (sortingOrder == TableController.SortingOrder.DESCENDING)
			{
				this.m_diagnosesToSort.Sort((PossibleDiagnosis diagnose1, PossibleDiagnosis diagnose2) => string.Compare(StringTable.GetInstance().GetLocalizedText(diagnose2.m_diagnosis.Entry.DepartmentRef.Entry), StringTable.GetInstance().GetLocalizedText(diagnose1.m_diagnosis.Entry.DepartmentRef.Entry)));
			}
		}
		else
		{
			this.m_diagnosesToSort.Sort((PossibleDiagnosis diagnose1, PossibleDiagnosis diagnose2) => string.Compare(StringTable.GetInstance().GetLocalizedText(diagnose1.m_diagnosis.Entry.DepartmentRef.Entry), StringTable.GetInstance().GetLocalizedText(diagnose2.m_diagnosis.Entry.DepartmentRef.Entry)));
		}
	}

	/// <summary>
	/// Numeric sort on the InsurancePayment value shown in column 3.
	/// </summary>
	private void SortInsurance()
	{
		TableController.SortingOrder sortingOrder = base.GetComponent<TableController>().m_sortingOrder;
		if (sortingOrder != TableController.SortingOrder.ASCENDING)
		{
			if (sortingOrder == TableController.SortingOrder.DESCENDING)
			{
				this.m_diagnosesToSort.Sort((PossibleDiagnosis diagnose1, PossibleDiagnosis diagnose2) => (diagnose2.m_diagnosis.Entry.InsurancePayment > diagnose1.m_diagnosis.Entry.InsurancePayment) ? 1 : ((diagnose1.m_diagnosis.Entry.InsurancePayment > diagnose2.m_diagnosis.Entry.InsurancePayment) ? -1 : 0));
			}
		}
		else
		{
			this.m_diagnosesToSort.Sort((PossibleDiagnosis diagnose1, PossibleDiagnosis diagnose2) => (diagnose1.m_diagnosis.Entry.InsurancePayment > diagnose2.m_diagnosis.Entry.InsurancePayment) ? 1 : ((diagnose2.m_diagnosis.Entry.InsurancePayment > diagnose1.m_diagnosis.Entry.InsurancePayment) ? -1 : 0));
		}
	}

	/// <summary>
	/// Compares the same first treatment of the main symptom that column 4 shows, so a diagnosis
	/// with no treatments throws here too.
	/// </summary>
	private void SortTreatment()
	{
		TableController.SortingOrder sortingOrder = base.GetComponent<TableController>().m_sortingOrder;
		if (sortingOrder != TableController.SortingOrder.ASCENDING)
		{
			if (sortingOrder == TableController.SortingOrder.DESCENDING)
			{
				this.m_diagnosesToSort.Sort((PossibleDiagnosis diagnose1, PossibleDiagnosis diagnose2) => string.Compare(StringTable.GetInstance().GetLocalizedText(diagnose2.m_diagnosis.Entry.GetMainSymptom().Treatments[0].Entry), StringTable.GetInstance().GetLocalizedText(diagnose1.m_diagnosis.Entry.GetMainSymptom().Treatments[0].Entry)));
			}
		}
		else
		{
			this.m_diagnosesToSort.Sort((PossibleDiagnosis diagnose1, PossibleDiagnosis diagnose2) => string.Compare(StringTable.GetInstance().GetLocalizedText(diagnose1.m_diagnosis.Entry.GetMainSymptom().Treatments[0].Entry), StringTable.GetInstance().GetLocalizedText(diagnose2.m_diagnosis.Entry.GetMainSymptom().Treatments[0].Entry)));
		}
	}

	/// <summary>
	/// Sorts by how many symptoms each diagnosis has, not by which symptoms they are.
	/// </summary>
	private void SortSymptoms()
	{
		TableController.SortingOrder sortingOrder = base.GetComponent<TableController>().m_sortingOrder;
		if (sortingOrder != TableController.SortingOrder.ASCENDING)
		{
			if (sortingOrder == TableController.SortingOrder.DESCENDING)
			{
				this.m_diagnosesToSort.Sort((PossibleDiagnosis diagnose1, PossibleDiagnosis diagnose2) => (diagnose2.m_diagnosis.Entry.Symptoms.Length > diagnose1.m_diagnosis.Entry.Symptoms.Length) ? 1 : ((diagnose1.m_diagnosis.Entry.Symptoms.Length > diagnose2.m_diagnosis.Entry.Symptoms.Length) ? -1 : 0));
			}
		}
		else
		{
			this.m_diagnosesToSort.Sort((PossibleDiagnosis diagnose1, PossibleDiagnosis diagnose2) => (diagnose1.m_diagnosis.Entry.Symptoms.Length > diagnose2.m_diagnosis.Entry.Symptoms.Length) ? 1 : ((diagnose2.m_diagnosis.Entry.Symptoms.Length > diagnose1.m_diagnosis.Entry.Symptoms.Length) ? -1 : 0));
		}
	}

	/// <summary>
	/// Required by TableSelectionListener; selecting a row has no effect.
	/// </summary>
	public void OnRowSelected(int index)
	{
	}

	/// <summary>
	/// A diagnosis takes the color of its main symptom.
	/// </summary>
	public Color GetColor(GameDBMedicalCondition possibleDiagnosis)
	{
		return Symptom.GetSymptomColor(possibleDiagnosis.GetMainSymptom());
	}

	/// <summary>
	/// Unknown and None both map to HAZARD_UNKNOWN, and any other unlisted hazard throws. The cases
	/// match GetHazardIcon one for one.
	/// </summary>
	private string GetHazardLocalizationID(GameDBSymptom symptom)
	{
		SymptomHazard hazard = symptom.Hazard;
		string result;
		if (hazard != SymptomHazard.Unknown && hazard != SymptomHazard.None)
		{
			switch (hazard)
			{
			case SymptomHazard.Low:
				result = "HAZARD_LOW";
				return result;
			case SymptomHazard.Medium:
				result = "HAZARD_MEDIUM";
				return result;
			case SymptomHazard.High:
				result = "HAZARD_HIGH";
				return result;
			default:
				throw new ArgumentOutOfRangeException();
			}
		}
		result = "HAZARD_UNKNOWN";
		return result;
	}

	/// <summary>
	/// Icon index for the tooltip, chosen by the same hazard cases as GetHazardLocalizationID;
	/// Unknown and None share one fallback.
	/// </summary>
	private int GetHazardIcon(GameDBSymptom symptom)
	{
		SymptomHazard hazard = symptom.Hazard;
		int result;
		if (hazard != SymptomHazard.Unknown && hazard != SymptomHazard.None)
		{
			switch (hazard)
			{
			case SymptomHazard.Low:
				result = 167;
				return result;
			case SymptomHazard.Medium:
				result = 169;
				return result;
			case SymptomHazard.High:
				result = 170;
				return result;
			default:
				throw new ArgumentOutOfRangeException();
			}
		}
		result = 165;
		return result;
	}

	/// <summary>
	/// ANY and MOBILE both give SYMPTOM_MOBILE, and any other unlisted mobility throws.
	/// </summary>
	public string GetMobilityLocalizationID(GameDBSymptom symptom)
	{
		PatientMobility patientMobility = symptom.PatientMobility;
		string result;
		if (patientMobility == PatientMobility.ANY)
		{
			result = "SYMPTOM_MOBILE";
		}
		else
		{
			switch (patientMobility)
			{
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
			}
		}
		return result;
	}
}
