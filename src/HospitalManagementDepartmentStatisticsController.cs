/*
 * Builds the statistics panel for the hospital's active department and refreshes it every frame.
 * Start wires the previous/next day buttons to move m_day. Update clamps m_day to the range 1 to
 * the current day, picks that day's DailyStatistics for the gauges and profit, and writes the day
 * label. It then calls the Update* helpers, and each one fetches the active department again and
 * rebuilds one text block from localized labels with a StringBuilder. Clinic, hospitalization and
 * procedure figures follow the selected m_day, while workloads, patient gauges, staff load and
 * satisfaction modifiers always show live current values.
 */
using System.Collections.Generic;
using System.Text;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public class HospitalManagementDepartmentStatisticsController : MonoBehaviour {
	/// <summary>
	/// Scene references set in the inspector. Each one must carry the component the helpers fetch
	/// from it: Text, GaugeController, GaugeIconsController, IconButtonController or
	/// HoverTooltipDelay.
	/// </summary>
	public GameObject m_textWorkloadsDay;
	public GameObject m_textWorkloadsNight;
	public GameObject m_textWorkloadsStaff;
	public GameObject m_textClinic;
	public GameObject m_textHospitalization;
	public GameObject m_textProcedures;
	public GameObject m_textSatisfactionStaff;
	public GameObject m_textSatisfactionPatients;
    public GameObject m_patientsGaugeWaiting;
	public GameObject m_patientsGaugeNormal;
	public GameObject m_patientsGaugeHigh;
	public GameObject m_patientsGaugeDead;
	public GameObject m_patientsIconNormal;
	public GameObject m_patientsIconHigh;
    public GameObject m_buttonPreviousDay;
    public GameObject m_buttonNextDay;
    public GameObject m_todayYesterdayText;
	public GameObject m_gaugePrestige;
	public GameObject m_gaugeEmployeeSatifaction;
	public GameObject m_gaugePatientSatisfacion;
	public GameObject m_coverPatientSatisfacion;
	public GameObject m_departmentTooltip;
	public GameObject m_textProfit;

    /// <summary>
    /// Selected day, counted from 1. When it equals DayTime's current day, the panel shows the live
    /// m_todaysStatistics; a lower value reads the archived entry m_statistics[m_day - 1]. An unset
    /// 0 is raised by Update to today when nothing is archived, and to 1 otherwise.
    /// </summary>
    public int m_day;
	/// <summary>
	/// Rich-text opening tag that marks critical workload entries in red. Every append of it is
	/// paired with a "&lt;/color&gt;" under the same condition, so the markup stays balanced.
	/// </summary>
	private static string RED_COLOR_TAG = "<color=#e0706e>";

	// Use this for initialization
	public void Start () {
        // Steps one day back and never goes below day 1. The upper bound is enforced by the other
        // button and again by Update.
        m_buttonPreviousDay.GetComponent<Button>().onClick.AddListener(() => {
            m_day--;
            if(m_day < 1) { m_day = 1; }
        });

        // Steps one day forward, capped at today. For example, on day 5 with m_day at 5, a press
        // yields 6, which is reset to 5.
        m_buttonNextDay.GetComponent<Button>().onClick.AddListener(() => {
            m_day++;
            if (m_day > DayTime.Instance.GetDay()) { m_day = DayTime.Instance.GetDay(); }
        });
    }
	
	// Update is called once per frame
	public void Update () {
	    Department department = Hospital.Instance.GetActiveDepartment();

        // Runs before the clamping below, so on a frame where m_day is out of range the gauges
        // still use the old value. The m_day > 0 guard avoids index -1. When the archive is too
        // short, an empty DailyStatistics is used. For example, on day 4 with m_day 2, this reads
        // m_statistics[1].
        DailyStatistics stats = (m_day == DayTime.Instance.GetDay()) ? department.m_departmentPersistentData.m_todaysStatistics : ((m_day > 0 && department.m_departmentPersistentData.m_statistics.Count > m_day - 1) ? department.m_departmentPersistentData.m_statistics[m_day - 1] : new DailyStatistics());

        // reset to today if there are no statistics available
        if(Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_statistics.Count == 0) {
            // With no archived days, only today can be shown, so the selection snaps back to it.
            m_day = DayTime.Instance.GetDay();
        }

        // check day bounds
        if (m_day >= DayTime.Instance.GetDay()) { m_day = DayTime.Instance.GetDay(); }
        // These bounds run after stats was read, but before the helpers below, which compute their
        // own stats from the clamped m_day.
        if(m_day < 1) { m_day = 1; }

        // Write what day is selected
        m_todayYesterdayText.GetComponentInChildren<Text>().text = (m_day == DayTime.Instance.GetDay()) ? StringTable.GetInstance().GetLocalizedText("TODAY") : StringTable.GetInstance().GetLocalizedText("STATISTICS_PERIOD_DAY") + " " + m_day + StringTable.GetInstance().GetLocalizedText("DAY_SUFFIX");

        // The order only matters for layout. Each helper reads m_day or live department state on
        // its own and shares nothing with the others.
        UpdateClinicStatistics();

        UpdateHospitalizationStatistics();

        UpdateWorkloads();

        UpdateWorkloadsStaff();

        UpdatePatients();

        UpdateProcedureStatistics();

        UpdateSatisfactionStatistics();

        // Each value is scaled by 100 against a maximum of 100. The int cast truncates, so 0.756
        // shows as 75.
        m_gaugePrestige.GetComponentInChildren<GaugeIconsController>().SetValues((int)(100 * stats.m_reputation), 100);
        m_gaugeEmployeeSatifaction.GetComponentInChildren<GaugeIconsController>().SetValues((int)(100 * stats.m_averageSatisfactionStaff), 100);
        m_gaugePatientSatisfacion.GetComponentInChildren<GaugeIconsController>().SetValues((int)(100 * stats.m_averageSatisfactionPatients), 100);
        
        // True only when the pathology tweakable entry exists and the active department is the
        // pathology department found on the map.
        bool pathologyAllowed = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null && department == MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY"));
        // The patient-satisfaction cover is shown for departments without diagnoses, or for
        // pathology when that entry is enabled.
        m_coverPatientSatisfacion.SetActive(department.m_departmentPersistentData.m_departmentType.Entry.NoDiagnoses || pathologyAllowed);

        // Running profit of the selected day, printed as-is after a dollar sign, with no number
        // formatting.
        m_textProfit.GetComponent<Text>().text = "$" + stats.m_runningProfit;

        // The tooltip is refreshed only after the hover delay reports it should show. The null
        // check lets the panel work without a tooltip object.
        if (m_departmentTooltip != null && m_departmentTooltip.GetComponent<HoverTooltipDelay>().ShouldShowToolTip()) {
			GameObject tooltip = TooltipManager.Instance.GetTooltip<TooltipPrestigeDepartment>();
			TooltipPrestigeDepartment tooltipScript = tooltip.GetComponent<TooltipPrestigeDepartment>();

			tooltipScript.UpdateData(StringTable.GetInstance().GetLocalizedText("TOOLTIP_HOSPITAL_PRESTIGE"), 14, StringTable.GetInstance().GetLocalizedText("TOOLTIP_HOSPITAL_PRESTIGE_DEPARTMENT_DESCRIPTION"), TextAnchor.UpperCenter, department);
		}
	}

	/// <summary>
	/// Fills the four patient gauges from live department data, not from m_day, and relabels the
	/// two priority icons by department type.
	/// </summary>
	private void UpdatePatients() {
		Department department = Hospital.Instance.GetActiveDepartment();

		int waitingPatients = 0;
		// Counts patients currently waiting. Each pointer must resolve to an entity with a
		// BehaviorPatient component.
		foreach(EntityIDPointer<Entity> patient in department.m_departmentPersistentData.m_patients) {
            if(patient.GetEntity().GetComponent<BehaviorPatient>().IsWaiting()) {
                waitingPatients++;
            }
		}
		// Waiting capacity is the number of sitting objects in waiting-room rooms. Bed capacity
		// below is counted the same way, per hospitalization room tag.
		int waitingRooms = department.GetObjectCountByRoomTag("sitting", "waiting_room");
		 
		int beds = department.GetObjectCountByRoomTag("hospitalization", "hospitalization_normal");
		int beds2 = department.GetObjectCountByRoomTag("hospitalization", "hospitalization_high");

        int patients = department.CountHospitalizedPatientsByRoomType("hospitalization_normal");
        int patients2 = department.CountHospitalizedPatientsByRoomType("hospitalization_high");

        m_patientsGaugeWaiting.GetComponentInChildren<GaugeController>().SetValues(waitingPatients, waitingRooms);
		m_patientsGaugeNormal.GetComponentInChildren<GaugeController>().SetValues(patients, beds);
		m_patientsGaugeHigh.GetComponentInChildren<GaugeController>().SetValues(patients2, beds2);
		// Current and maximum are both set to today's death count, whichever day is selected.
		m_patientsGaugeDead.GetComponentInChildren<GaugeController>().SetValues(department.m_departmentPersistentData.m_todaysStatistics.m_deadPatients, department.m_departmentPersistentData.m_todaysStatistics.m_deadPatients);

        // ER and ICU swap the icons and label keys of both priority rows. In the ternaries the ICU
        // check is tested first.
        bool ER = department.GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
        bool ICU = department.GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");

		// Normal row: ICU, then ER, then the default low-priority icon and label. For ICU the
		// label key is "NONE".
		m_patientsIconNormal.GetComponent<IconButtonController>().SetIcon(ICU ? 213 : (ER ? 2511 : 218));
		m_patientsIconNormal.GetComponent<IconButtonController>().SetTextLocID(ICU ? "NONE" : (ER ? "ROOM_TYPE_ER_OBSERVATION_ROOM" : "TOOLTIP_DEPARTMENT_PATIENTS_LOW_PRIORITY"), false);

		m_patientsIconHigh.GetComponent<IconButtonController>().SetIcon(ICU ? 2513 : (ER ? 2512 : 219));
		m_patientsIconHigh.GetComponent<IconButtonController>().SetTextLocID(ICU ? "ROOM_TYPE_INTENSIVE_CARE_UNIT" : (ER ? "ROOM_TYPE_TRAUMA_CENTER" : "TOOLTIP_DEPARTMENT_PATIENTS_HIGH_PRIORITY"), false);
	}

	/// <summary>
	/// Maps a busy percentage to a localized level by testing the tweakable thresholds in ascending
	/// order and returning the first one it falls below. If they were 10, 40, 70 and 90, usage 55
	/// would give medium and 90 would give critical.
	/// </summary>
	private string GetWorkloadDescription(float usage) {
		if(usage < Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_WORKLOAD_NONE").Value) {
			return StringTable.GetInstance().GetLocalizedText("WORKLOAD_NONE");
		}
		if(usage < Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_WORKLOAD_LOW").Value) {
			return StringTable.GetInstance().GetLocalizedText("WORKLOAD_LOW");
		}
		if(usage < Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_WORKLOAD_MEDIUM").Value) {
			return StringTable.GetInstance().GetLocalizedText("WORKLOAD_MEDIUM");
		}
		if(usage < Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_WORKLOAD_HIGH").Value) {
			return StringTable.GetInstance().GetLocalizedText("WORKLOAD_HIGH");
		}
		return StringTable.GetInstance().GetLocalizedText("WORKLOAD_CRITICAL");
	}

	/// <summary>
	/// Computes what share of on-shift doctors and nurses are busy and writes one workload line for
	/// each.
	/// </summary>
	private void UpdateWorkloadsStaff() {
        Department department = Hospital.Instance.GetActiveDepartment();

        int doctors = 0;
		int doctorPatients = 0;
		foreach(EntityIDPointer<Entity> entity in department.m_departmentPersistentData.m_doctors) {
			EmployeeComponent employee = entity.GetEntity().GetComponent<EmployeeComponent>();
			// Only staff on the current shift whose home room is the on-call room are counted. The
			// nurse loop below does the same with the nurses' station.
			if(employee.m_state.m_shift != DayTime.Instance.GetShift() || employee.GetHomeRoomType() != Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM")) {
				continue;
			}

			doctors++;

			BehaviorDoctor behaviorDoctor = entity.GetEntity().GetComponent<BehaviorDoctor>();
			// These doctor states count as busy with a patient.
			if(behaviorDoctor.m_state.m_doctorState == DoctorState.OverridenByProcedureScript ||
				behaviorDoctor.m_state.m_doctorState == DoctorState.OverridenReservedForProcedure ||
				behaviorDoctor.m_state.m_doctorState == DoctorState.DoctorsRounds) {
				doctorPatients++;
			}
		}

		int nurses = 0;
		int nursePatients = 0;
		foreach(EntityIDPointer<Entity> entity in department.m_departmentPersistentData.m_nurses) {
			EmployeeComponent employee = entity.GetEntity().GetComponent<EmployeeComponent>();
			if(employee.m_state.m_shift != DayTime.Instance.GetShift() || employee.GetHomeRoomType() != Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION")) {
				continue;
			}

			nurses++;

			BehaviorNurse behaviorNurse = entity.GetEntity().GetComponent<BehaviorNurse>();
			// These nurse states count as busy: procedures, stretcher moves, food and medicine
			// rounds, check-ups and waiting with a patient after a procedure.
			if(behaviorNurse.m_state.m_nurseState == NurseState.OverridenByProcedureScript ||
				behaviorNurse.m_state.m_nurseState == NurseState.OverridenReservedForProcedure ||
				behaviorNurse.m_state.m_nurseState == NurseState.OverridenGoingToStretcher ||
				behaviorNurse.m_state.m_nurseState == NurseState.OverridenMovingStretcher ||
				behaviorNurse.m_state.m_nurseState == NurseState.OverridenReturningStretcher ||
				behaviorNurse.m_state.m_nurseState == NurseState.DeliveringFood ||
				behaviorNurse.m_state.m_nurseState == NurseState.DeliveringMedicine ||
				behaviorNurse.m_state.m_nurseState == NurseState.PatientCheckUp ||
				behaviorNurse.m_state.m_nurseState == NurseState.FinishedProcedureWaitWithPatient) {
				nursePatients++;
			}
		}

		// Busy percentage, with zero staff giving 0 instead of dividing by zero. For example, 3
		// busy out of 4 doctors gives 75.
		float doctorsWorkDone = (doctors == 0) ? 0 : 100f * doctorPatients / doctors;
		float nursesWorkDone = (nurses == 0) ? 0 : 100f * nursePatients / nurses;

		StringBuilder stringBuilder = new StringBuilder();

		stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("WORKLOAD_ON_CALL_ROOM"));
		stringBuilder.Append(": ");
		// At or above the HIGH threshold, GetWorkloadDescription returns the critical text, so red
		// marks exactly the critical case.
		if(doctorsWorkDone >= Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_WORKLOAD_HIGH").Value) {
			stringBuilder.Append(RED_COLOR_TAG);
		}
		stringBuilder.Append(GetWorkloadDescription(doctorsWorkDone));
		// Closes the tag under the same condition that opened it.
		if(doctorsWorkDone >= Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_WORKLOAD_HIGH").Value) {
			stringBuilder.Append("</color>");
		}
		stringBuilder.Append("\n");

		stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("WORKLOAD_NURSES_STATION"));
		stringBuilder.Append(": ");
		if(nursesWorkDone >= Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_WORKLOAD_HIGH").Value) {
			stringBuilder.Append(RED_COLOR_TAG);
		}
		stringBuilder.Append(GetWorkloadDescription(nursesWorkDone));
		if(nursesWorkDone >= Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_WORKLOAD_HIGH").Value) {
			stringBuilder.Append("</color>");
		}
		stringBuilder.Append("\n");

		m_textWorkloadsStaff.GetComponent<Text>().text = stringBuilder.ToString();
	}

	/// <summary>
	/// Writes the clinic counts and average waits for the selected day.
	/// </summary>
	private void UpdateClinicStatistics() {
		Department department = Hospital.Instance.GetActiveDepartment();

		StringBuilder stringBuilder = new StringBuilder();

        // Unlike Update, this has no m_day > 0 guard. It relies on Update having clamped m_day to
        // at least 1 before calling it.
        DailyStatistics stats = (m_day == DayTime.Instance.GetDay()) ? department.m_departmentPersistentData.m_todaysStatistics : ((department.m_departmentPersistentData.m_statistics.Count > m_day - 1) ? department.m_departmentPersistentData.m_statistics[m_day - 1] : new DailyStatistics());

        stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("CLINIC_STATISTICS_TREATED"));
		stringBuilder.Append(": ");
		stringBuilder.Append(stats.m_clinicTreated);
		stringBuilder.Append("\n");

		stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("CLINIC_STATISTICS_HOSPITALIZED"));
		stringBuilder.Append(": ");
		stringBuilder.Append(stats.m_clinicHospitalized);
		stringBuilder.Append("\n");

		stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("CLINIC_STATISTICS_COLLAPSED"));
		stringBuilder.Append(": ");
		stringBuilder.Append(stats.m_clinicCollapsed);
		stringBuilder.Append("\n");

		stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("CLINIC_STATISTICS_UNTREATED"));
		stringBuilder.Append(": ");
		stringBuilder.Append(stats.m_clinicUntreated);
		stringBuilder.Append("\n");

		// The time to see a doctor is listed only for departments that make diagnoses.
		if(!department.GetDepartmentType().NoDiagnoses) {
			stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("CLINIC_STATISTICS_TIME_TO_SEE_DOCTOR"));
			stringBuilder.Append(": ");
			// Average times are converted with DayTime and printed as hours and minutes.
			stringBuilder.Append(DayTime.GetDayTimeHMS(stats.m_averageTimeToSeeDoctor).ToStringHHMM());
			stringBuilder.Append("\n");
		}

		stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("CLINIC_STATISTICS_TIME_TO_SEE_SPECIALIST"));
		stringBuilder.Append(": ");
		stringBuilder.Append(DayTime.GetDayTimeHMS(stats.m_averageTimeToSeeSpecialist).ToStringHHMM());
		stringBuilder.Append("\n");

		//	Build the final string-------------
		m_textClinic.GetComponentInChildren<Text>().text = stringBuilder.ToString();
	}

	/// <summary>
	/// Shows the selected day's hospitalization outcomes, or hides the block for departments
	/// without diagnoses.
	/// </summary>
	private void UpdateHospitalizationStatistics() {
		Department department = Hospital.Instance.GetActiveDepartment();

		// The early return leaves the old text in place, but the object is hidden.
		if(department.GetDepartmentType().NoDiagnoses) {
            // hide the hospitalization text
            m_textHospitalization.SetActive(false);
            return;
        } else {
			// make sure its enabled
			m_textHospitalization.SetActive(true);

            // Same day selection as the clinic block, also relying on m_day being at least 1.
            DailyStatistics stats = (m_day == DayTime.Instance.GetDay()) ? department.m_departmentPersistentData.m_todaysStatistics : ((department.m_departmentPersistentData.m_statistics.Count > m_day - 1) ? department.m_departmentPersistentData.m_statistics[m_day - 1] : new DailyStatistics());

            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("HOSPITALIZATION_STATISTICS_RELEASED"));
            stringBuilder.Append(": ");
            stringBuilder.Append(stats.m_hospitalizationReleased);
            stringBuilder.Append("\n");

            stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("HOSPITALIZATION_STATISTICS_DEAD"));
            stringBuilder.Append(": ");
            stringBuilder.Append(stats.m_deadPatients);
            stringBuilder.Append("\n");

            stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("HOSPITALIZATION_STATISTICS_COLLAPSED"));
            stringBuilder.Append(": ");
            stringBuilder.Append(stats.m_hospitalizationCollapsed);
            stringBuilder.Append("\n");

            stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("HOSPITALIZATION_STATISTICS_UNTREATED"));
            stringBuilder.Append(": ");
            stringBuilder.Append(stats.m_hospitalizationUntreated);
            stringBuilder.Append("\n");

            stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("CLINIC_STATISTICS_SENT_TO_OTHER_DPT"));
            stringBuilder.Append(": ");
            stringBuilder.Append(stats.m_sentToOtherDepartment);
            stringBuilder.Append("\n");
            // The blank line separates the per-day counts from the live hungry count below.
            stringBuilder.Append("\n");

            stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("HOSPITALIZATION_STATISTICS_HUNGRY"));
            stringBuilder.Append(": ");
            // A live count of currently hungry hospitalized patients, not taken from the selected
            // day.
            stringBuilder.Append(department.GetNumberOfHungryHospitalizedPatients());
            stringBuilder.Append("\n");

            m_textHospitalization.GetComponentInChildren<Text>().text = stringBuilder.ToString();
		}
	}

	/// <summary>
	/// Lists the current top satisfaction modifiers, first for employees and then for patients.
	/// Index 0 is shown with "+" and index 1 with "-".
	/// </summary>
	private void UpdateSatisfactionStatistics() {
		Department department = Hospital.Instance.GetActiveDepartment();

		// employees
		{
			List<KeyValuePair<string, int>>[] modifiers = department.GetModifiers(true);

			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("MOST_FREQUENT_MODIFIERS"));
			stringBuilder.Append("\n");
			AppendModifiers(stringBuilder, modifiers[0], true);
			AppendModifiers(stringBuilder, modifiers[1], false);
			m_textSatisfactionStaff.GetComponentInChildren<Text>().text = stringBuilder.ToString();
		}

		// patients
		{
			List<KeyValuePair<string, int>>[] modifiers = department.GetModifiers(false);

			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("MOST_FREQUENT_MODIFIERS"));
			stringBuilder.Append("\n");
			AppendModifiers(stringBuilder, modifiers[0], true);
			AppendModifiers(stringBuilder, modifiers[1], false);
			m_textSatisfactionPatients.GetComponentInChildren<Text>().text = stringBuilder.ToString();
		}
	}

	/// <summary>
	/// Appends at most the first three entries of the list in its given order. Each key is
	/// localized and followed by its count. An empty list appends nothing.
	/// </summary>
	private void AppendModifiers(StringBuilder stringBuilder, List<KeyValuePair<string, int>> modifiers, bool positive) {
		for(int i = 0; i < modifiers.Count && i < 3; ++i) {
			stringBuilder.Append(positive ? " + " : " - ");
			stringBuilder.Append(StringTable.GetInstance().GetLocalizedText(modifiers[i].Key));
			stringBuilder.Append(": ");
			stringBuilder.Append(modifiers[i].Value);
			stringBuilder.Append("\n");
		}
	}

	/// <summary>
	/// Examinations are always listed. Treatments and stabilizations appear only for departments
	/// with diagnoses, and surgeries additionally need a surgery specialization.
	/// </summary>
	private void UpdateProcedureStatistics() {
		Department department = Hospital.Instance.GetActiveDepartment();

        DailyStatistics stats = (m_day == DayTime.Instance.GetDay()) ? department.m_departmentPersistentData.m_todaysStatistics : ((department.m_departmentPersistentData.m_statistics.Count > m_day - 1) ? department.m_departmentPersistentData.m_statistics[m_day - 1] : new DailyStatistics());

        StringBuilder stringBuilder = new StringBuilder();

        stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("PROCEDURE_STATISTICS_EXAMINATIONS"));
        stringBuilder.Append(": ");
        stringBuilder.Append(stats.m_examinations);
        stringBuilder.Append("\n");

        if (!department.GetDepartmentType().NoDiagnoses) {
			stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("PROCEDURE_STATISTICS_TREATMENTS"));
			stringBuilder.Append(": ");
			stringBuilder.Append(stats.m_treatments);
			stringBuilder.Append("\n");		

			stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("PROCEDURE_STATISTICS_STABILIZATIONS"));
			stringBuilder.Append(": ");
			stringBuilder.Append(stats.m_stabilizations);
			stringBuilder.Append("\n");

			if (department.GetDepartmentType().SurgerySpecialization != null) {
				stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("PROCEDURE_STATISTICS_SURGERIES"));
				stringBuilder.Append(": ");
				stringBuilder.Append(stats.m_surgeries);
				stringBuilder.Append("\n");
			}
        }

        m_textProcedures.GetComponentInChildren<Text>().text = stringBuilder.ToString();
	}

	/// <summary>
	/// Writes how many staff fall into each workload level, first for the day shift and then for
	/// the night shift. Every level is read with the dictionary indexer, so GetWorkloadLevels must
	/// return all five keys.
	/// </summary>
	private void UpdateWorkloads() {
        Department department = Hospital.Instance.GetActiveDepartment();

        // day
        Dictionary<WorkloadLevel, int> workloadsDay = department.GetWorkloadLevels(Shift.DAY);
		StringBuilder stringBuilder = new StringBuilder();

		stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("WORKLOAD_NONE"));
		stringBuilder.Append(": ");
		stringBuilder.Append(workloadsDay[WorkloadLevel.NONE]);
		stringBuilder.Append("\n");

		stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("WORKLOAD_LOW"));
		stringBuilder.Append(": ");
		stringBuilder.Append(workloadsDay[WorkloadLevel.LOW]);
		stringBuilder.Append("\n");

		stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("WORKLOAD_MEDIUM"));
		stringBuilder.Append(": ");
		stringBuilder.Append(workloadsDay[WorkloadLevel.MEDIUM]);
		stringBuilder.Append("\n");

		stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("WORKLOAD_HIGH"));
		stringBuilder.Append(": ");
		stringBuilder.Append(workloadsDay[WorkloadLevel.HIGH]);
		stringBuilder.Append("\n");

		// The critical line turns red whenever any staff member is at critical load. The closing
		// tag below uses the same test.
		if(workloadsDay[WorkloadLevel.CRITICAL] > 0) {
			stringBuilder.Append(RED_COLOR_TAG);
		}
		stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("WORKLOAD_CRITICAL"));
		stringBuilder.Append(": ");
		stringBuilder.Append(workloadsDay[WorkloadLevel.CRITICAL]);
		if(workloadsDay[WorkloadLevel.CRITICAL] > 0) {
			stringBuilder.Append("</color>");
		}
		stringBuilder.Append("\n");

		m_textWorkloadsDay.GetComponentInChildren<Text>().text = stringBuilder.ToString();

		// night
		Dictionary<WorkloadLevel, int> workloadsNight = department.GetWorkloadLevels(Shift.NIGHT);
		// A fresh builder so the night text does not include the day lines.
		stringBuilder = new StringBuilder();

		stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("WORKLOAD_NONE"));
		stringBuilder.Append(": ");
		stringBuilder.Append(workloadsNight[WorkloadLevel.NONE]);
		stringBuilder.Append("\n");

		stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("WORKLOAD_LOW"));
		stringBuilder.Append(": ");
		stringBuilder.Append(workloadsNight[WorkloadLevel.LOW]);
		stringBuilder.Append("\n");

		stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("WORKLOAD_MEDIUM"));
		stringBuilder.Append(": ");
		stringBuilder.Append(workloadsNight[WorkloadLevel.MEDIUM]);
		stringBuilder.Append("\n");

		stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("WORKLOAD_HIGH"));
		stringBuilder.Append(": ");
		stringBuilder.Append(workloadsNight[WorkloadLevel.HIGH]);
		stringBuilder.Append("\n");

		if(workloadsNight[WorkloadLevel.CRITICAL] > 0) {
			stringBuilder.Append(RED_COLOR_TAG);
		}
		stringBuilder.Append(StringTable.GetInstance().GetLocalizedText("WORKLOAD_CRITICAL"));
		stringBuilder.Append(": ");
		stringBuilder.Append(workloadsNight[WorkloadLevel.CRITICAL]);
		if(workloadsNight[WorkloadLevel.CRITICAL] > 0) {
			stringBuilder.Append("</color>");
		}
		stringBuilder.Append("\n");

		m_textWorkloadsNight.GetComponentInChildren<Text>().text = stringBuilder.ToString();
	}

}
