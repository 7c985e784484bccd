/*
 * Patient-side rules for picking a department, for deciding whether that pick is still unclear,
 * for insurance payment, hazard and payment checks, for death, treatment and doctor statistics,
 * for doctor assignment, and for routing patients to a pharmacy. Department selection falls back
 * to emergency whenever the possible diagnoses do not point at one department. The pharmacy path
 * starts in CheckPharmacy, which gates on a tweakable entry and an open administrative department.
 * It then calls CheckPharmacist, which finds a pharmacist through FindAnyPharmacist, moves the
 * patient into that pharmacist's home-room queue, and seats or stands them there. Later,
 * CheckPharmacistProcedure takes the patient out of the queue on their turn and starts the
 * pharmacy procedure. Almost all state lives in m_state, which the other parts of this partial
 * class share.
 */
using GLib;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Solrelix
{
	public partial class BehaviorPatient : Behavior
	{
		public static readonly SymptomHazard HAZARD_LEVEL_FOR_RECEPTION = SymptomHazard.Medium;

		static readonly string[] overridenAnimations = { "walk", "sit_in", "sit_idle" };

		/// <summary>
		/// Static, so one dictionary is shared by every patient; PrintGeneratedCases logs each key
		/// with its count.
		/// </summary>
		private static Dictionary<string, int> sm_generatedCasesForDepartments = new Dictionary<string, int>();

		/// <summary>
		/// Only a patient sitting in the waiting room reacts: they get a satisfaction penalty and
		/// go back to the waiting room to look for another spot.
		/// </summary>
		public override void OnChairDeleted()
		{
			if (m_state.m_patientState == PatientState.WaitingSitting)
			{
				GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_COULDNT_SIT");
				GoToWaitingRoom();
			}
		}

		public override Department GetDepartment()
		{
			return m_state.m_department.GetEntity();
		}

		/// <summary>
		/// Adds an already active, spawned and visible collapse symptom, aged 0.005 days less than
		/// the condition, then updates the condition with zero elapsed time so the symptom takes
		/// effect right away.
		/// </summary>
		public void DEBUG_Collapse(GameDBSymptom symptom, GameDBProcedure collapseType)
		{
			Symptom s = new Symptom(symptom, true, m_state.m_medicalCondition.m_ageDays - 0.005f);
			s.m_active = true;
			s.m_spawned = true;
			s.m_hidden = false;
			s.m_fromCollapse = true;
			m_state.m_medicalCondition.m_symptoms.Add(s);
			m_state.m_medicalCondition.Update(0f, m_entity);

			// Survival defaults to 100 and drops only for the medium and high collapse procedures.
			int survivePercent = 100;

			if (collapseType == Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_COLLAPSE_MEDIUM") ||
				collapseType == Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_COLLAPSE_HIGH"))
			{
				// Immortal patients keep 100. Otherwise the chance comes from COLLAPSE_SURVIVAL at
				// the current critical-collapse count, or 0 once the count runs past the table.
				// For example, count 0 reads entry 0 and the count then becomes 1.
				if (m_state.m_fromLevelImmortal == true)
					survivePercent = 100;
				else
					survivePercent = m_state.m_criticalCollapseCount < COLLAPSE_SURVIVAL.Length ? COLLAPSE_SURVIVAL[m_state.m_criticalCollapseCount] : 0;
				// The count rises even for immortal patients, so a later non-immortal collapse
				// would read a further entry.
				m_state.m_criticalCollapseCount += 1;
			}

			WillSuriveCollapse(survivePercent);
			// The collapse procedure is recorded only when the symptom defines one; otherwise the
			// earlier value stays.
			if (symptom.CollapseProcedureRef != null)
			{
				m_state.m_collapseProcedure = symptom.CollapseProcedureRef.Entry;
			}

			// Possible diagnoses are recomputed last so that they include the injected symptom.
			m_state.m_medicalCondition.UpdatePossibleDiagnoses(m_entity, true);
		}

		/// <summary>
		/// Determines the department the patient belongs to based on its
		/// diagnoses
		/// </summary>
		public GameDBDepartment BelongsToDepartment()
		{
			// The checks run in a fixed order, and the first one that matches decides the result.
			GameDBDepartment emergency = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
			// With no possible diagnoses there is nothing to route on, so the patient goes to
			// emergency.
			if (m_state.m_medicalCondition.m_possibleDiagnoses.Count == 0)
			{
				return emergency;
			}
			//Not visited Emergency - classify as check-in
			if (!GetComponent<HospitalizationComponent>().m_state.m_visitedEmergency && GetComponent<HospitalizationComponent>().m_state.m_deliveredByAmbulance)
			{
				return emergency;
			}
			// A confirmed diagnosis beats both the collapse check and the possible-diagnosis
			// checks, but not the ambulance check above.
			if (m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
			{
				return m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DepartmentRef.Entry;
			}
			// A collapse counts whether it shows in the patient state or in the hospitalization
			// state.
			if (m_state.m_patientState == PatientState.Collapsing || GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Collapsing)
			{
				return emergency;
			}

			if (m_state.m_medicalCondition.m_possibleDiagnoses.Count == 1)
			{
				return m_state.m_medicalCondition.m_possibleDiagnoses[0].m_diagnosis.Entry.DepartmentRef.Entry;
			}

			// By this point the count is above one, because zero and one have already returned, so
			// the loop below always runs.
			bool departmentIsCommon = true;
			if (m_state.m_medicalCondition.m_possibleDiagnoses.Count > 1)
			{
				// firstDepartment only counts iterations; it is zero solely on the first pass,
				// which records the department to compare against.
				int firstDepartment = 0;
				GameDBDepartment commonDepartment = null; //Will be set in first iteration 
				foreach (PossibleDiagnosis possibleDiagnosis in m_state.m_medicalCondition.m_possibleDiagnoses)
				{
					if (firstDepartment == 0)
					{
						commonDepartment = possibleDiagnosis.m_diagnosis.Entry.DepartmentRef.Entry;
					}
					else if (possibleDiagnosis.m_diagnosis.Entry.DepartmentRef.Entry != commonDepartment)
					{
						departmentIsCommon = false;
						break;
					}
					firstDepartment++;
				}
			}
			// For example, diagnoses in departments A, A, B stop at the third entry and return
			// emergency, while A, A, A return A.
			if (departmentIsCommon)
			{
				//All diagnoses belong to the same department
				return m_state.m_medicalCondition.m_possibleDiagnoses[0].m_diagnosis.Entry.DepartmentRef.Entry;
			}
			else
			{
				return emergency; //No department determined yet
			}
		}

		/// <summary>
		/// Uses the same early exits as BelongsToDepartment but answers a different question: it
		/// returns true only when several possible diagnoses span more than one department and no
		/// lab procedure is still queued. An empty list returns false here, even though
		/// BelongsToDepartment sends that patient to emergency.
		/// </summary>
		public bool DepartmentIsUnclear()
		{
			if (m_state.m_medicalCondition.m_possibleDiagnoses.Count == 0)
			{
				return false;
			}
			//Not visited Emergency - we know for sure he's going to Emergency
			if (!GetComponent<HospitalizationComponent>().m_state.m_visitedEmergency && GetComponent<HospitalizationComponent>().m_state.m_deliveredByAmbulance)
			{
				return false;
			}
			//Definitive diagnosis - we know where is the patient going
			if (m_state.m_medicalCondition.m_diagnosedMedicalCondition != null ||
				(m_state.m_medicalCondition.m_possibleDiagnoses.Count == 1))
			{
				return false;
			}
			//Pending lab examinations - we will have a differential diagnosis after lab exam
			if (GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_labProcedures.Count > 0)
			{
				return false;
			}

			// Returns true at the first diagnosis whose department differs from the first one's;
			// A, B, A returns true on the second entry.
			if (m_state.m_medicalCondition.m_possibleDiagnoses.Count > 1)
			{
				int firstDepartment = 0;
				GameDBDepartment departmentToCompare = null; //Will be set in first iteration 
				foreach (PossibleDiagnosis possibleDiagnosis in m_state.m_medicalCondition.m_possibleDiagnoses)
				{
					if (firstDepartment == 0)
					{
						//First iteration we save the department in departmentToCompare
						departmentToCompare = possibleDiagnosis.m_diagnosis.Entry.DepartmentRef.Entry;
					}
					else if (possibleDiagnosis.m_diagnosis.Entry.DepartmentRef.Entry != departmentToCompare)
					{
						//One diagnosis belongs to another department. We know the department is unclear
						return true;
					}
					firstDepartment++;
				}

			}

			//Otherwise, department is clear
			return false;
		}

		/// <summary>
		/// Without a confirmed diagnosis the payment is 0; the warning is logged only when the
		/// caller asks for the check.
		/// </summary>
		public int GetInsurancePayment(bool checkDiagnosis = false)
		{
			//We can pay for a patient without diagnosis?
			if (m_state.m_medicalCondition.m_diagnosedMedicalCondition == null)
			{
				if (checkDiagnosis == true)
				{
					m_entity.LogWarning("Paying for a patient without diagnosis?");
				}
				return 0;
			}
			int insurancePayment = m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.InsurancePayment;
			int prestigePayment = Hospital.Instance.GetPrestigeInsurancePaymentModifierLastDay();
			// Coverage is a percentage built from base 100 plus the prestige, insurer and
			// world-event modifiers, each added as percentage points.
			float insurancePaymentCoverage = 100 + prestigePayment + GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry.CoverCostPercent + WorldEventManager.Instance.GetInsurancePaymentModifier(); //%
			float insurancePaymentPercent = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_PATIENT_PAYMENTS_PERCENT").Value / 100.0f;
			// For example, a payment of 1000 with prestige 10, insurer 20 and event −5 gives
			// coverage 125, and a tweakable of 80 gives 0.8, so 1000 × 0.8 × 125 / 100 = 1000. The
			// cast to int truncates any fraction.
			return (int)(insurancePayment * insurancePaymentPercent * insurancePaymentCoverage / 100);
		}

		/// <summary>
		/// Code blue forces High whatever the symptoms say; use the IgnoreCodeBlue variant to get
		/// the condition's own answer.
		/// </summary>
		public SymptomHazard GetWorstKnownHazard()
		{
			if (m_state.m_codeBlue)
			{
				return SymptomHazard.High;
			}
			return m_state.m_medicalCondition.GetWorstKnownHazard(GetComponent<ProcedureComponent>().m_state.m_procedureQueue);
		}

		public SymptomHazard GetWorstKnownHazardIgnoreCodeBlue()
		{
			return m_state.m_medicalCondition.GetWorstKnownHazard(GetComponent<ProcedureComponent>().m_state.m_procedureQueue);
		}

		/// <summary>
		/// Patients with this perk never pay. The first time the perk is met while still hidden, it
		/// is revealed, through the component for bookmarked patients and directly on the perk set
		/// for all others.
		/// </summary>
		public bool ShouldPatientPay()
		{
			if (GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PIRATE"))
			{
				if (GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PIRATE"))
				{
					if (m_state.m_bookmarked)
						GetComponent<PerkComponent>().RevealPerk("PERK_PIRATE", true);
					else
						GetComponent<PerkComponent>().m_perkSet.RevealPerk("PERK_PIRATE");
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Looks only at the first planned treatment, which must be a surgery.
		/// </summary>
		public bool HasCriticalSurgeryPlanned()
		{
			//If no surgery planned, return false
			ProcedureComponent procedureComponent = GetComponent<ProcedureComponent>();
			if (procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count <= 0 ||
				procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry.TreatmentType != TreatmentType.SURGERY)
			{
				return false;
			}

			//Evaluate symptoms. We only want to call the doc back if there's one threatnening symptom where the planned surger is the treatment
			foreach (Symptom symptom in m_state.m_medicalCondition.m_symptoms)
			{
				if (symptom.m_active && symptom.m_spawned)
				{
					GameDBSymptom currentSymptomDB = symptom.m_symptom.Entry;
					// A symptom counts as threatening if its hazard is above Low or if it links to
					// a collapse symptom or collapse procedure.
					if (currentSymptomDB.Hazard > SymptomHazard.Low || currentSymptomDB.CollapseSymptomRef != null || currentSymptomDB.CollapseProcedureRef != null)//Need to stay until the collapse is dealt with
					{
						// Only each symptom's first listed treatment is compared, so such symptoms
						// are expected to list at least one treatment.
						if (currentSymptomDB.Treatments[0].Entry == procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// The department credited with the death is chosen in order: the confirmed diagnosis's
		/// department first, then emergency for an undiagnosed death in the ICU, and otherwise the
		/// patient's current department.
		/// </summary>
		public void CountDeadPatient()
		{
			Department department = m_state.m_department.GetEntity();
			if (m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
			{
				department = MapScriptInterface.Instance.GetDepartmentOfType(m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DepartmentRef.Entry);
			}
			else if (department.GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
			{
				//Die without diagnosis in ICU - probably a collapse that never got diagnosed.
				department = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
			}

			// GetDepartmentOfType can return null, and in that case no statistics are recorded at
			// all.
			if (department != null)
			{
				//Set the stats.
				department.m_departmentPersistentData.m_todaysStatistics.m_deadPatients++;

				//Increase dead patients stats for the department, and dead patients stats for the doctor
				if (m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() != null)
				{
					if (m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_controlled)
					{
						// −1 marks an unset counter, so the first death sets it to 1 instead of
						// adding to −1, which would give 0.
						if (department.m_departmentPersistentData.m_todaysStatistics.m_deadControlledPatients == -1)
						{
							department.m_departmentPersistentData.m_todaysStatistics.m_deadControlledPatients = 1;
						}
						else
						{
							department.m_departmentPersistentData.m_todaysStatistics.m_deadControlledPatients += 1;
						}
					}

					//Stats
					BehaviorDoctor doctorBehavior = m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>();

					// The doctor's daily and all-time death counts are both raised, whether or not
					// the doctor is controlled.
					doctorBehavior.m_state.m_todaysStatistics.m_dead += 1;
					doctorBehavior.m_state.m_allTimeStatisics.m_dead += 1;
				}
			}
		}

		/// <summary>
		/// Runs only when the tweakable entry exists and the patient's doctor is player-controlled.
		/// </summary>
		public void CheckDocModePatients()
		{
			if (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_DOC_MODE_MODE_ENABLED") != null)
			{
				if (GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() != null &&
				GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_controlled)
				{
					// Levels 3, 2 and 1 each have their own daily counter, and only level 3 also
					// raises a player statistic.
					if (HardCoreModePanelController.GetHardCoreModeLevel() == 3)
					{
						PlayerStatistics.Instance.IncrementStatistic("STAT_SPEC_MODE_TREATED", 1);
						m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_treatedHardCoreModePatients += 1;
					}
					else if (HardCoreModePanelController.GetHardCoreModeLevel() == 2)
					{
						m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_treatedResidentModePatients += 1;
					}
					else if (HardCoreModePanelController.GetHardCoreModeLevel() == 1)
					{
						m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_treatedInternModePatients += 1;
					}
					// Raised for any level, including values outside 1–3.
					m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_controlledDoctorPatients += 1;
				}
			}
		}

		/// <summary>
		/// Covers every state from queue-machine use and wandering up to being called from the
		/// waiting room, including fulfilling needs while waiting.
		/// </summary>
		public bool IsWaiting()
		{
			PatientState state = m_state.m_patientState;
			switch (state)
			{
				case PatientState.FindQueueMachine:
				case PatientState.GoToQueueMachine:
				case PatientState.UseQueueMachine:
				case PatientState.Wandering:
				case PatientState.GoingToWaitingRoom:
				case PatientState.WaitingGoingToChair:
				case PatientState.WaitingSitting:
				case PatientState.WaitingStandingIdle:
				case PatientState.WaitingBeingCalled:
				case PatientState.FulfillingNeeds: //In waiting room and fullfulling needs
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Returns current control mode, includes player taking over doctor.
		/// </summary>
		public PatientControlMode GetControlMode()
		{
			// A controlled doctor overrides the stored mode; otherwise the stored mode is returned
			// as it is.
			if (this.m_state.m_doctor != null && this.m_state.m_doctor.GetEntity() != null && this.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_controlled)
			{
				return PatientControlMode.PlayerControl;
			}
			return m_state.m_controlMode;
		}

		/// <summary>
		/// Overriding a player-assigned doctor only logs a warning and leaves
		/// m_doctorAssignedByPlayer unchanged.
		/// </summary>
		public void SetDoctor(Entity doctor)
		{
			if (m_state.m_doctorAssignedByPlayer)
			{
				m_entity.LogWarning("Overriding player-assigned doctor to " + ((doctor != null) ? doctor.Name : "null"));
			}
			//Check if the doctor is a player-controlled doctor
			//Only clear the procedures if we haven't already been assigned to the doctor.
			if (doctor != null && doctor != m_state.m_doctor && doctor.GetComponent<BehaviorDoctor>().m_state.m_controlled && m_state.m_controlMode == PatientControlMode.PlayerControl)
			{
				// Plans are cleared only on a switch to a different, controlled doctor while the
				// patient is in PlayerControl, so assigning the same doctor again keeps them.
				ClearPlannedProcedures();
			}
			m_state.m_doctor = doctor;
			// m_pastDoctors holds each doctor at most once.
			if (doctor != null && !m_state.m_pastDoctors.Contains(doctor))
			{
				m_state.m_pastDoctors.Add(doctor);
			}
		}

		/// <summary>
		/// Both loops advance the index only past kept entries, so each cancel call is expected to
		/// remove the entry at index i.
		/// </summary>
		public void ClearPlannedProcedures()
		{
			//Clear pending procedures
			for (int i = 0; i < m_entity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminationStates.Count;)
			{
				// Interviews are kept; every other planned examination is cancelled.
				if (m_entity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminationStates[i].m_examination.Entry.ExaminationType == ExaminationType.INTERVIEW)
				{
					++i;
				}
				else
				{
					CancelPlannedExamination(i);
				}
			}

			//Clear planned treatments, keeping defibrillation
			GameDBTreatment defibrillation = Database.Instance.GetEntry<GameDBTreatment>("TRT_DEFIBRILLATION");
			for (int i = 0; i < m_entity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatmentStates.Count;)
			{
				// Defibrillation is the only treatment that survives.
				if (m_entity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatmentStates[i].m_treatment.Entry == defibrillation)
				{
					++i;
				}
				else
				{
					CancelPlannedTreatment(i);
				}
			}

			// After cancelling, reservations are checked again so that they match the trimmed
			// queues.
			GetComponent<HospitalizationComponent>().CheckReservedTreatment();
			GetComponent<HospitalizationComponent>().CheckReservedExamination();
		}

		/// <summary>
		/// Requires the tweakable entry, a pending pharmacy pickup, and an existing, open
		/// administrative department; the result is then whatever CheckPharmacist returns.
		/// </summary>
		public bool CheckPharmacy()
		{
			bool pirateDLCAvailable = (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null);
			if (pirateDLCAvailable && this.GetComponent<ProcedureComponent>().CheckPharmacyPickUp())
			{
				Department department = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));
				if (department != null && department.IsClosed() == false)
				{
					if (CheckPharmacist())
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			return false;
		}

		public bool CheckPharmacist()
		{
			// Returns false when no pharmacist is found, or when the patient already has a chair
			// or a reserved tile.
			Entity pharmacist = FindAnyPharmacist();
			if (pharmacist != null)
			{
				// The patient leaves any other waiting-room queue before joining the queue in the
				// pharmacist's home room.
				if (m_state.m_waitingRoom != pharmacist.GetComponent<EmployeeComponent>().m_state.m_homeRoom)
				{
					if (m_state.m_waitingRoom.GetEntity() != null)
					{
						m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
					}
					m_state.m_waitingRoom = pharmacist.GetComponent<EmployeeComponent>().m_state.m_homeRoom;
					m_state.m_waitingRoom.GetEntity().EnqueueCharacter(m_entity, true);
				}
				//If we didn't get anything sit, else reserve waiting room space and sit
				if (m_state.m_chair == null && m_state.m_reservedWaitingRoomTile == Vector2i.ZERO_VECTOR)
				{
					Room room = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>());
					// In rooms whose access rights are above STAFF, chairs are searched with
					// STAFF_ONLY access.
					AccessRights access = (room != null && room.m_roomPersistentData.m_roomType.Entry.AccessRights > AccessRights.STAFF) ? AccessRights.STAFF_ONLY : AccessRights.STAFF;//if it is a staff only room, don't use chairs north of the door (it looks ugly)
					TileObject closestChairTag = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null, GetComponent<GridComponent>().GetGridPosition(), m_state.m_waitingRoom.GetEntity(), "sitting", access);
					if (TryToSit(closestChairTag, true))
					{
						return true;
					}
					else if (TryToStand(false, true))//Check patient limit
					{
						SwitchState(PatientState.GoingToPharmacy);
						return true;
					}
					else
					{
						//He going to buy the drugs, but there's no place to stand in the waiting room. Make him leave
						FreeWaitingRoom();
						Department admin = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));
						// The full-pharmacy notification is sent once, while the department's flag
						// stays set.
						if (admin.m_departmentPersistentData.m_fullPharmacyReported == false)
						{
							admin.m_departmentPersistentData.m_fullPharmacyReported = true;
							NotificationManager.GetInstance().AddMessage(null, "NOTIF_NOT_PHARMACY_FULL", StringTable.GetInstance().GetLocalizedText(admin.m_departmentPersistentData.m_departmentType.Entry), string.Empty, string.Empty, 2437);
						}
						return false;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Looks for the lowest-workload pharmacist first with the boolean flag true, then again
		/// with it false; the result is null if both searches fail.
		/// </summary>
		public Entity FindAnyPharmacist()
		{
			Department departmentAdmin = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));
			Entity pharmacist = MapScriptInterface.Instance.FindLabSpecialistAssingedToARoomTagLowestWorkload(m_entity, departmentAdmin, "pharmacy", Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE").LabQualification.Entry,
				Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_PHARMACIST"), true, DayTime.Instance.GetShift());
			if (pharmacist == null)
			{
				//Check all shifts in this meantime
				pharmacist = MapScriptInterface.Instance.FindLabSpecialistAssingedToARoomTagLowestWorkload(m_entity, departmentAdmin, "pharmacy", Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE").LabQualification.Entry,
				Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_PHARMACIST"), false, DayTime.Instance.GetShift());
			}
			return pharmacist;
		}

		/// <summary>
		/// Searches the room the patient is standing in, first with the flag true and then false;
		/// the result may be null.
		/// </summary>
		public Entity FindPharmacistInRoom()
		{
			Department departmentAdmin = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));
			Room room = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>());
			Entity pharmacist = MapScriptInterface.Instance.FindLabSpecialistAssingedToRoom(departmentAdmin, room, true);
			if (pharmacist == null)
			{
				pharmacist = MapScriptInterface.Instance.FindLabSpecialistAssingedToRoom(departmentAdmin, room, false);
			}
			return pharmacist;
		}


		public void FreeWaitingRoom()
		{
			// Leaves the queue and clears the pointer so that a second call does nothing here.
			if (m_state.m_waitingRoom != null)
			{
				m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
				m_state.m_waitingRoom = null;
			}
			if (m_state.m_reservedWaitingRoomTile != Vector2i.ZERO_VECTOR)
			{
				// The tile is freed on the patient's current floor.
				MapScriptInterface.Instance.FreeTile(m_state.m_reservedWaitingRoomTile, GetComponent<WalkComponent>().GetFloorIndex());
				m_state.m_reservedWaitingRoomTile = Vector2i.ZERO_VECTOR;
			}
		}

		public void CountTreatedPatient()
		{
			// The counted flag is set first, before any statistics change.
			m_state.m_treatedCounted = true;

			//Set stats
			m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_treatedPatients++;
			// Each call adds one to both the treated and the clinic-treated counters.
			m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_clinicTreated++;

			CheckDocModePatients();

			GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_PATIENT_CURED");

			if (m_state.m_doctor.GetEntity() != null)
			{
				BehaviorDoctor behaviorDoctor = m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>();

				behaviorDoctor.m_state.m_todaysStatistics.m_treated += 1;
				behaviorDoctor.m_state.m_allTimeStatisics.m_treated += 1;

				// The doctor is told the patient has been released only after their counters are
				// updated.
				behaviorDoctor.ReceiveMessage(new Message(Messages.PATIENT_RELEASED));
			}
			else
			{
				m_entity.LogError("Treated patient with no doctor!");
			}
		}

		/// <summary>
		/// If the patient has no waiting room, they are first put in the pharmacist's home-room
		/// queue, so the turn check below always has a queue to look at.
		/// </summary>
		public bool CheckPharmacistProcedure(Entity pharmacist)
		{
			//If he doesn't have waiting room (for example, went there directly from waiting room)
			if (m_state.m_waitingRoom == null || m_state.m_waitingRoom.GetEntity() == null)
			{
				m_state.m_waitingRoom = pharmacist.GetComponent<EmployeeComponent>().m_state.m_homeRoom;
				m_state.m_waitingRoom.GetEntity().EnqueueCharacter(m_entity, true);
			}
			GameDBProcedure procedurePharmacy = Database.Instance.GetEntry<GameDBProcedure>("DLC_ADMIN_CONTROL_PROCEDURE_PHARMACY");
			// Calls the patient only if the pharmacist is free, holds the role the pharmacy
			// procedure needs, and this is the patient's turn.
			if (pharmacist.GetComponent<BehaviorLabSpecialist>().IsFree() &&
				pharmacist.GetComponent<EmployeeComponent>().HasRole(procedurePharmacy.EmployeeRoleRef) &&
			   m_state.m_waitingRoom.GetEntity().IsCharactersTurn(m_entity))
			{
				//Call patient
				m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
				// Links the pharmacist and the patient both ways before the procedure starts.
				pharmacist.GetComponent<BehaviorLabSpecialist>().CurrentPatient = m_entity;
				m_state.m_labSpecialist = pharmacist;
				// Clearing the waiting room and the chair stops the patient from being queued
				// again or staying bound to a waiting-room chair.
				m_state.m_waitingRoom = null; //We don't want to enqueue him again in the waiting room
				m_state.m_chair = null; //We may be using a waiting room chair.
				GetComponent<ProcedureComponent>().StartProcedure(procedurePharmacy, m_entity, null, null, pharmacist, AccessRights.STAFF);

				//Also: Free reserved tile near tube in case patient stood up there.
				if (m_state.m_reservedWaitingRoomTile != Vector2i.ZERO_VECTOR)
				{
					// The reserved tile is freed on the pharmacist's floor.
					MapScriptInterface.Instance.FreeTile(m_state.m_reservedWaitingRoomTile, pharmacist.GetComponent<WalkComponent>().GetFloorIndex());
					m_state.m_reservedWaitingRoomTile = Vector2i.ZERO_VECTOR;
				}
				SwitchState(PatientState.BuyingMedicine);
				return true;
			}
			else
			{
				return false;
			}
		}

		public bool IsOnWayToPharmacy()
		{
			// These are the five pharmacy states, from walking to the pharmacy through to buying.
			return m_state.m_patientState == PatientState.GoingToPharmacy ||
				   m_state.m_patientState == PatientState.GoingToPharmacyChair ||
				   m_state.m_patientState == PatientState.WaitingSittingInPharmacy ||
				   m_state.m_patientState == PatientState.WaitingStandingInPharmacy ||
				   m_state.m_patientState == PatientState.BuyingMedicine;
		}

		//Override the dress level with higher dress levels for different symptoms how have been treated
		//For example, bandages
		public DressLevel GetTreatedSymptomDressLevel(DressLevel defaultDressLevel = DressLevel.FULL, bool leaving = false)
		{
			// Starts at FULL so that only treated levels above FULL can win.
			DressLevel newDressLevel = DressLevel.FULL;
			bool traumatologyDLCAvailable = (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_TRAUMATOLOGY_ENABLED") != null); //No traumatology for patient without this DLC
			if (traumatologyDLCAvailable == false)
			{
				// Without the traumatology tweakable entry, the default dress level is returned
				// unchanged.
				return defaultDressLevel;
			}
			foreach (Symptom symptom in m_state.m_medicalCondition.m_symptoms)
			{
				if (symptom.m_active == false) //Inactive: treated symptom
				{
					// Only treated (inactive) symptoms count, and they must be visible or be the
					// main symptom.
					if (symptom.m_hidden == false || symptom.m_symptom.Entry.IsMainSymptom)
					{
						if (symptom.m_symptom.Entry.DressLevelWhenTreated != DressLevel.FULL)
						{
							//Check half bandages 
							//Leg (higher dress level "cast")
							if (defaultDressLevel == DressLevel.HALF && symptom.m_symptom.Entry.DressLevelWhenTreated == DressLevel.LEG_BANDAGE)
							{
								continue;
							}
							//Head (higher dress level "cast")
							if (defaultDressLevel == DressLevel.HALF && symptom.m_symptom.Entry.DressLevelWhenTreated == DressLevel.HEAD_BANDAGE)
							{
								continue;
							}

							//forearm (higher dress level "cast")
							if (defaultDressLevel == DressLevel.HALF && symptom.m_symptom.Entry.DressLevelWhenTreated == DressLevel.FOREARM_BANDAGE)
							{
								continue;
							}

							// A leaving patient ignores chest and abdomen bandages.
							if (leaving)
							{
								if (symptom.m_symptom.Entry.DressLevelWhenTreated == DressLevel.CHEST_BANDAGE ||
									symptom.m_symptom.Entry.DressLevelWhenTreated == DressLevel.ABDOMEN_BANDAGE)
								{
									continue;
								}
							}
							// The highest enum value wins. For example, with a FULL default and a
							// treated chest symptom, a patient who is not leaving gets
							// CHEST_BANDAGE.
							if (symptom.m_symptom.Entry.DressLevelWhenTreated > newDressLevel)
							{
								newDressLevel = symptom.m_symptom.Entry.DressLevelWhenTreated;
							}

						}
					}
				}
			}
			if (newDressLevel > DressLevel.FULL)
			{
				return newDressLevel;
			}

			return defaultDressLevel;
		}

		//Patient sprites are animated and they can be modified in BC and depending on the symptoms the patients can have
		//we use the "part_suffix" to insert a new string in the sprite's name when searching for the animation file, changing where we know it has to search
		public String GetLyingAnimationSuffix()
		{
			// Returns the suffix of the first active symptom that has one, in symptom-list order,
			// or null if none does.
			foreach (Symptom symptom in m_state.m_medicalCondition.m_symptoms)
			{
				if (symptom.m_active && !string.IsNullOrEmpty(symptom.m_symptom.Entry.LyingAnimationSuffix))
				{
					return symptom.m_symptom.Entry.LyingAnimationSuffix;
				}
			}
			return null;
		}

		/// <summary>
		/// Collapses are blocked during the morning and evening shift-change times.
		/// </summary>
		public bool CanCollapse()
		{
			if (DayTime.Instance.IsScheduledActionTime("SCHEDULE_SHIFT_CHANGE_MORNING"))
			{
				return false;
			}
			if (DayTime.Instance.IsScheduledActionTime("SCHEDULE_SHIFT_CHANGE_EVENING"))
			{
				return false;
			}
			return true;
		}

		public override string GetProfilerName()
		{
			return "Hospital::UpdateCharacterPatient";
		}

		public static void PrintGeneratedCases()
		{
			System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
			strBuilder.Append("Cases for DPTs: ");
			foreach (KeyValuePair<string, int> entry in sm_generatedCasesForDepartments)
			{
				// Every entry is followed by ", ", so the line ends with a trailing separator.
				strBuilder.Append(entry.Key + ": " + entry.Value + ", ");
			}
			UnityEngine.Debug.LogWarning(strBuilder.ToString());
		}
	}
}
