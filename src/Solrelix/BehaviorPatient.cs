/*
 * Drives a hospital patient through a per-frame state machine, with all persistent data held in
 * one BehaviorPatientStateData object. A patient is either built fresh from a start position or
 * rebuilt from saved state, and the second path repairs a missing or deleted condition and the
 * past-doctor list. The patient receives a medical condition either from a random department's
 * diagnosis randomizer or from an explicit database entry. Update advances the condition and the
 * visit timers every frame, then dispatches to one handler per PatientState. Handlers move the
 * patient on only through SwitchState, which restarts the per-state timers they read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GLib;
namespace Solrelix
{
	public partial class BehaviorPatient : Behavior
	{
		/// <summary>
		/// Everything that must survive saving lives here: GetPersistentData hands this object out,
		/// and the loading constructor takes it back.
		/// </summary>
		public BehaviorPatientStateData m_state;
		/// <summary>
		/// Flipped on every Update. With scattered updates enabled, the state handlers run only on
		/// frames where it ends up true, which is every second frame. It starts at random so that
		/// patients do not all run on the same frames.
		/// </summary>
		private bool m_oddFrame = false;
		/// <summary>
		/// When set, the next update that is not skipped rebuilds the examination list for the
		/// current condition and then clears the flag.
		/// </summary>
		public bool m_examinationsDirty;
		public bool DEBUG_diagnosisErrorReported;

		public const float LONG_WAIT_TIME_HOURS = 2.0f;
		public const float LONG_WAIT_TIME_HOURS_COLLAPSE = 0.25f;
		/// <summary>
		/// In-game hours a patient may wait for a free hospitalization bed in one state before the
		/// long-wait notification is sent. It is converted to real seconds before it is compared
		/// with m_timeInState.
		/// </summary>
		public const float BLOCKED_TIME_HOURS = 0.5f;

		public int[] COLLAPSE_SURVIVAL = new int[10] {100, 50, 20, 10, 5, 2, 1, 0, 0, 0 };

		public BehaviorPatient(Entity character, Vector2i startPosition) :
			base(character)
		{
			Init(startPosition);
		}

		/// <summary>
		/// Rebuilds a patient from saved state and patches that state so that Update can rely on a
		/// condition and a past-doctor list always being present.
		/// </summary>
		public BehaviorPatient(Entity character, BehaviorPatientStateData state) :
			base(character)
		{
			m_state = state;

			// Scatters loaded patients across odd and even frames in the same way Init does for
			// new patients.
			m_oddFrame = UnityEngine.Random.Range(0, 100) > 50;

			// if the loaded condition was deleted
			if (m_state.m_medicalCondition != null && m_state.m_medicalCondition.m_gameDBMedicalCondition.IsDeleted)
			{
				// The condition is dropped here so that the null check below replaces it with the
				// fallback entry.
				m_state.m_medicalCondition = null;
				m_entity.LogError("Patient had a deleted medical condition.");
			}

			if (m_state.m_medicalCondition == null)
			{
				m_entity.LogError("Patient had no diagnosis, to fix load let's give them influenza :/");
				m_state.m_medicalCondition = MedicalCondition.CreateMedicalCondition(Database.Instance.GetEntry<GameDBMedicalCondition>("DIA_INF"), this, PatientMobility.MOBILE);
			}

			// A fallback condition can itself be null if creation fails, so both calls stay
			// guarded.
			if (m_state.m_medicalCondition != null)
			{
				m_state.m_medicalCondition.UpdatePossibleDiagnoses(m_entity, true);
				m_state.m_medicalCondition.Update(10.0f, m_entity);
			}

			if (m_state.m_pastDoctors == null)
			{
				m_state.m_pastDoctors = new List<EntityIDPointer<Entity>>();
			}

			// Keeps the current doctor in the history without adding a second copy when the saved
			// list already holds it.
			if (m_state.m_doctor != null && !m_state.m_pastDoctors.Contains( m_state.m_doctor ))
			{
				m_state.m_pastDoctors.Add( m_state.m_doctor );
			}

            m_entity.Name = "Patient " + m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
		}

		/// <summary>
		/// Builds fresh state for a new patient. The patient starts hidden in the Spawned state,
		/// with the default department, and is registered in that department's patient list.
		/// </summary>
		private void Init(Vector2i startPosition)
		{
            m_state = new BehaviorPatientStateData();
			m_state.m_pastDoctors = new List<EntityIDPointer<Entity>>();

			m_state.m_patientState = PatientState.Spawned;
			m_state.m_department = MapScriptInterface.Instance.GetDefaultDepartment();
			MapScriptInterface.Instance.GetDefaultDepartment().AddPatient(m_entity);
			m_state.m_priority = SymptomHazard.Unknown;

			// UpdateStateSpawned compares the clock against this value and reveals the patient
			// only during the 0.1-hour window that follows it.
			m_state.m_fVisitTime = DayTime.Instance.GetDayTimeHours();
            m_state.m_hidden = true;

            m_state.m_willSurviveCollapse = true;

            m_oddFrame = UnityEngine.Random.Range(0, 100) > 50;
        }

        public override void AddToHospital()
        {
            GetComponent<MoodComponent>().UpdateSymptomDiscomfortModifiers();
        }
        /// <summary>
        /// Replaces any existing condition with a randomly generated one. Only conditions that are
        /// not disabled can be chosen.
        /// </summary>
        public void RandomizeMedicalCondition(PatientMobility allowedMobility)
		{ 
			// TryToCreateMedicalCondition loops only while the condition is null, so it must be
			// cleared first or no attempt would run.
			m_state.m_medicalCondition = null;

			List<GameDBMedicalCondition> availableMedicalConditions = new List<GameDBMedicalCondition>();
            foreach (GameDBMedicalCondition condition in Database.Instance.GetEntries<GameDBMedicalCondition>())
			{
				if (!condition.Disabled)
				{
					availableMedicalConditions.Add(condition);
				}
			}

            // Each call picks its own random department and adds one to that department's
            // generated-case count. When the 50-attempt pass fails, the second call therefore
            // picks again and counts again.
            TryToCreateMedicalCondition(availableMedicalConditions, 50, allowedMobility);

            if (m_state.m_medicalCondition == null)
            {
                m_entity.LogError("Failed to create medical condition in 50 attempts! Mobility: " + allowedMobility + " available diagnoses " + availableMedicalConditions.Count);
                TryToCreateMedicalCondition(availableMedicalConditions, 1000, allowedMobility);

                if (m_state.m_medicalCondition == null)
                {
                    m_entity.LogError("Failed to create medical condition in 1000 attempts! Mobility: " + allowedMobility + " available diagnoses " + availableMedicalConditions.Count);
                }
            }
		}

        /// <summary>
        /// Picks a department, then draws up to attemptCount conditions from that department's
        /// randomizer until it gets one that is in the allowed list and that CreateMedicalCondition
        /// accepts. The method returns without doing anything if no department can be found.
        /// </summary>
        private void TryToCreateMedicalCondition(List<GameDBMedicalCondition> availableMedicalConditions, int attemptCount, PatientMobility allowedMobility)
        {
			GameDBTweakableInt inapplicableDiagnosesChance = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_INAPPLICABLE_DIAGNOSES_PERCENT");
			// Example: with the tweakable set to 20, Range(0, 100) returns an integer from 0 to
			// 99, so 20 of the 100 values pass and there is a 20% chance of drawing from a closed
			// department. When the entry is missing the chance is 0.
			bool useInapplicableDiagnosesChance = UnityEngine.Random.Range(0, 100) < (inapplicableDiagnosesChance != null ? inapplicableDiagnosesChance.Value : 0);

            // Helicopter patients never take the closed-department branch.
            Department randomDepartment = (useInapplicableDiagnosesChance && allowedMobility != PatientMobility.HELICOPTER)
                    ? Hospital.Instance.GetRandomClosedDepartmentWithDiagnoses(allowedMobility) 
                    : Hospital.Instance.GetRandomDepartmentWithDiagnoses(allowedMobility);

            bool reportedError = false;

            // When no department has helicopter diagnoses, the patient is downgraded to immobile,
            // and that mobility is used for the rest of the method, including the randomizer
            // choice and the mobility passed to CreateMedicalCondition.
            if (randomDepartment == null && allowedMobility == PatientMobility.HELICOPTER)
            {
                Debug.LogWarning("Had to switch a patient intended for helicopter to IMOBILE");
                randomDepartment = Hospital.Instance.GetRandomDepartmentWithDiagnoses(PatientMobility.IMOBILE);
                allowedMobility = PatientMobility.IMOBILE;
            }

            if (randomDepartment == null)
            {
                // Only mobile patients get the emergency department as a fallback. Any other
                // mobility with no department ends here with an error.
                if (allowedMobility == PatientMobility.MOBILE) // try to fill emergency as a fallback
                {
                    randomDepartment = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));

                    if (randomDepartment == null)
                    {
                        reportedError = true;
                    }
                }
                else
                {
                    reportedError = true;
                }
            }

            if (reportedError)
            {
                m_entity.LogError("No department with diagnoses for " + allowedMobility);
                return;
            }
            
            GameDBDepartment department = randomDepartment.GetDepartmentType();
            // Counts generated cases per department database ID as a string key. The first case
            // for an ID stores 1.
            if (sm_generatedCasesForDepartments.ContainsKey(department.DatabaseID.ToString()))
            {
                sm_generatedCasesForDepartments[department.DatabaseID.ToString()]++;
            }
            else
            {
                sm_generatedCasesForDepartments[department.DatabaseID.ToString()] = 1;
            }

            // A department that does not accept inpatients counts as a clinic, and mobile patients
            // there draw from the clinic randomizer.
            bool isClinicDepartment = !randomDepartment.AcceptsInpatients();

            int counter = 0;
			while (m_state.m_medicalCondition == null && counter < attemptCount)
			{
				GameDBMedicalCondition condition;
				if (allowedMobility == PatientMobility.MOBILE)
                {
                    if (isClinicDepartment)
                    {
                        condition = department.DiagnosisRandomizerClinic.GetRandomValue();
                    }
                    else
                    {
                        condition = department.DiagnosisRandomizerMobile.GetRandomValue();
                    }
                    
                } 
                else if (allowedMobility == PatientMobility.HELICOPTER)
                {
                    condition = department.DiagnosisRandomizerHelicopter.GetRandomValue();
                }
                else
                {
                    condition = department.DiagnosisRandomizerImmobile.GetRandomValue();
                }

                // A drawn condition that is disabled, or that is not in the list, uses up one
                // attempt without creating anything.
                if (availableMedicalConditions.Contains(condition))
                {
                    m_state.m_medicalCondition = MedicalCondition.CreateMedicalCondition(condition, this, allowedMobility);

					// CreateMedicalCondition may return null. In that case the loop carries on and
					// tries again until attemptCount is used up.
					if (m_state.m_medicalCondition != null)
					{
                        // if for whatever reason the medical condition overrides the gender, let's make sure the correct model is shown
                        if (m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.MatchingGenderRef != null)
                        {
                            // Regenerates the personal info with the condition's required gender
                            // while keeping the same occupation, then resets the model so that the
                            // new look is loaded.
                            GetComponent<CharacterPersonalInfoComponent>().m_personalInfo =
                                CharacterPersonalInfo.CreateRandomPersonalInfo(GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_occupation.Entry.DatabaseID.ToString(), 
                                                                                m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.MatchingGenderRef.XmlID);
                            GetComponent<AnimModelComponent>().Reset();
                        }
                        // Leaves the loop at once. The while condition would end it anyway now
                        // that a condition is set, so the counter is left unchanged.
                        break;
                    }
                }
                counter++;
			}
		}

        /// <summary>
        /// Creates a specific condition with mobility ANY. If the first attempt fails, the
        /// patient's perks are cleared and creation is retried up to 50 more times with the same
        /// arguments.
        /// </summary>
        public void SetMedicalCondition(GameDBMedicalCondition medicalCondition, bool DEBUG_forceSymptomsDayZero = false, int randomSeed = -1)
        {
            m_state.m_medicalCondition = MedicalCondition.CreateMedicalCondition(medicalCondition, this, PatientMobility.ANY, DEBUG_forceSymptomsDayZero, randomSeed);

            if (m_state.m_medicalCondition == null)
            {
                // probably because of missing research -> clear patient perks in case they were preventing us from starting the patient at day 0
                GetComponent<PerkComponent>().m_perkSet.m_perks.Clear();
            }

            // if we were not able to set up the condition last time
            for (int i = 0; m_state.m_medicalCondition == null && i < 50 /* safeguard against potential endless loops */; i++)
            {
                m_entity.LogWarning("Had to clear perks to create medical condition " + medicalCondition.DatabaseID);
                m_state.m_medicalCondition = MedicalCondition.CreateMedicalCondition(medicalCondition, this, PatientMobility.ANY, DEBUG_forceSymptomsDayZero, randomSeed);
            }
        }

		/// <summary>
		/// Enters a new state and zeroes both the time spent in the state and the player-control
		/// waiting time. Any timeout measured with m_timeInState therefore restarts from zero, even
		/// when the state is switched to the one already active.
		/// </summary>
		public void SwitchState(PatientState state)
		{
			m_state.m_patientState = state;
			m_state.m_timeInState = 0;
			m_state.m_playerControlwaitingTime = 0;

			if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
			{
				m_entity.Log("Character " + m_entity.Name + " switched to " + m_state.m_patientState);
			}
		}

		public PatientState GetState()
		{
			return m_state.m_patientState;
		}

		public override object GetPersistentData()
		{
			return m_state;
		}
		
		/// <summary>
		/// Per-frame entry point. The condition, the state timer, the visit timer and the pharmacy
		/// count are advanced on every frame. The state handlers may be skipped on alternate
		/// frames.
		/// </summary>
		public override void Update(float deltaTime)
		{
			// A zero or negative step does nothing at all, so no timer moves and no state runs.
			if (deltaTime <= 0.0f)
			{
				return;
			}

            // Patients flagged this way have their collapse timers reset and any pending collapse
            // cleared on every frame, so they never reach a collapse.
            if (m_state.m_fromLevelNoCollapse)
            {
                m_state.m_medicalCondition.ResetCollapseTimes(this);
                m_state.m_collapseProcedure = null;
                m_state.m_collapseSymptom = null;
            }

            // A pending collapse is dropped when the condition no longer has an active hazard
            // symptom that could justify it.
            if (m_state.m_collapseSymptom != null || m_state.m_collapseProcedure != null)
            {
                if (!m_state.m_medicalCondition.HasActiveHazardSymptom())
                {
                    m_state.m_collapseProcedure = null;
                    m_state.m_collapseSymptom = null;
                    m_entity.LogError("Reset a collapse still triggered with no critical symptoms left");
                }
            }

            // The condition does not progress while the patient is still hidden in Spawned or is
            // waiting to book an ambulance.
            if (!(m_state.m_patientState == PatientState.Spawned || m_state.m_patientState == PatientState.ReservingAmbulance))
            {
                    MedicalConditionChange symptomsARevealed = m_state.m_medicalCondition.Update(deltaTime, m_entity);

                    // A newly activated symptom is passed on to the hospitalization component only
                    // when the patient is in a hospital bed.
                    if (symptomsARevealed == MedicalConditionChange.SymptomActivated && GetComponent<HospitalizationComponent>().IsHospitalized())
                    {
                        GetComponent<HospitalizationComponent>().ActivatedSymptomCheck(deltaTime);
                    }
            }

			m_state.m_timeInState += deltaTime;



			// The visit clock stops while the patient is hospitalized, not yet in the hospital,
			// waiting at or in the pharmacy, or waiting for an ambulance.
			if (m_state.m_patientState != PatientState.OverriddenByHospitalization &&
				m_state.m_patientState != PatientState.Spawned &&
				m_state.m_patientState != PatientState.SpawnedFromDisabledInsurance &&
				m_state.m_patientState != PatientState.GoingToPharmacy &&
				m_state.m_patientState != PatientState.GoingToPharmacyChair &&
				m_state.m_patientState != PatientState.WaitingSittingInPharmacy &&
				m_state.m_patientState != PatientState.WaitingStandingInPharmacy &&
				m_state.m_patientState != PatientState.BuyingMedicine &&
                m_state.m_patientState != PatientState.WaitingForAmbulance)
			{
                // The threshold is the leave time minus the warning lead, converted to real
                // seconds. Example: a leave time of 4 and a warning of 1 give the real-time length
                // of 3 in-game hours.
                float leaveWarningThreshold = DayTime.Instance.IngameTimeHoursToRealTimeSeconds(Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_PATIENT_LEAVE_TIME_HOURS").Value -
                                                                                                Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_PATIENT_LEAVE_WARNING_HOURS").Value);
				// if we just crossed threshold and the patient is not in a state where they are actually waiting
				if (m_state.m_fVisitDuration < leaveWarningThreshold && m_state.m_fVisitDuration + deltaTime >= leaveWarningThreshold &&
                    m_state.m_patientState != PatientState.Leaving &&
                    m_state.m_patientState != PatientState.Left)
				{
					NotificationManager.GetInstance().AddMessage(
						m_entity,
						"NOTIF_PATIENT_LONG_VISIT",
						string.Empty,
						string.Empty,
						string.Empty);
				}

				m_state.m_fVisitDuration += deltaTime;
			}

			m_oddFrame = !m_oddFrame;

			if (m_state.m_patientState == PatientState.WaitingSittingInPharmacy ||
				m_state.m_patientState == PatientState.WaitingStandingInPharmacy ||
				m_state.m_patientState == PatientState.BuyingMedicine)
			{
				// This count runs before the frame-skip check, so a waiting pharmacy patient adds
				// to it on every frame.
				Hospital.Instance.m_currentHospitalStatus.m_patientsWaitingForPharmacy++;
			}

			// Scattered update: on even frames the state handlers and the dirty-examination
			// refresh are skipped. The timers above have already advanced for this frame.
			if (!m_oddFrame && SettingsManager.Instance.m_gameSettings.m_scatteredUpdate)
			{
				return;
			}

            if (m_examinationsDirty)
			{
				GetComponent<ProcedureComponent>().UpdateAllExaminationsForMedicalCondition(m_state.m_medicalCondition, -1, false);
				m_examinationsDirty = false;
			}
			
			// States in which the patient is not actually present (Spawned, Left, disabled
			// insurance, Dead) clear this flag, so they do not mark the hospital as having had an
			// active character this frame.
			bool hadActiveCharacter = true;
			switch (m_state.m_patientState)
			{
			case PatientState.Spawned:
				UpdateStateSpawned();
				hadActiveCharacter = false;
				break;
			case PatientState.Idle:
				UpdateStateIdle();
				break;
            // Handled before Spawned finishes revealing the patient, so the patient is kept hidden
            // while an ambulance is being booked and while one is awaited.
            case PatientState.ReservingAmbulance:
                UpdateStateReservingAmbulance();
                m_state.m_hidden = true;
                break;
            case PatientState.DeliveredByAmbulance:
                break;
            case PatientState.WaitingForAmbulance:
                m_state.m_hidden = true;
                break;
			case PatientState.GoingToReception:
				UpdateStateGoingToReception();
				break;
			case PatientState.GoingToReceptionist:
				UpdateStateGoingToReceptionist();
				break;
			case PatientState.ExaminedAtReception:
				UpdateStateExaminedAtReception();
				break;
			case PatientState.Wandering:
				UpdateStateWandering();
				break;
			case PatientState.FindQueueMachine:
				UpdateStateFindQueueMachine();
				break;
			case PatientState.GoToQueueMachine:
				UpdateStateGoingToQueueMachine();
				break;
			case PatientState.UseQueueMachine:
				UpdateStateUsingQueueMachine();
				break;
			case PatientState.GoingToWaitingRoom:
				UpdateStateGoingToWaitingRoom();
				break;
			case PatientState.WaitingGoingToChair:
				UpdateStateGoingToChair();
				break;
			case PatientState.WaitingSitting:
				UpdateStateWaitingSitting(deltaTime);
				break;
			case PatientState.WaitingStandingIdle:
				UpdateStateWaitingStandingIdle(deltaTime);
				break;
			case PatientState.WaitingBeingCalled:
				UpdateStateBeingCalled();
				break;
			case PatientState.FulfillingNeeds:
				UpdateStateFulfillingNeeds();
				break;
			case PatientState.GoingToDoctor:
				UpdateStateGoingToDoctor(deltaTime);
				break;
			case PatientState.BeingExamined:
				UpdateStateBeingExamined();
				break;
			case PatientState.GoingToTreatment:
				UpdateStateGoingToTreatment();
				break;
			case PatientState.BeingTreated:
				UpdateStateBeingTreated();
				break;
			case PatientState.GoingToPharmacy:
				UpdateStateGoingToPharmacy();
				break;
			case PatientState.GoingToPharmacyChair:
				UpdateStateGoingToPharmacyChair();
				break;
			case PatientState.WaitingSittingInPharmacy:
				UpdateStateWaitingInPharmacy(false);
				break;
			case PatientState.WaitingStandingInPharmacy:
				UpdateStateWaitingInPharmacy(true);
				break;
			case PatientState.BuyingMedicine:
				UpdateStateBuyingMedicine();
				break;
			case PatientState.Leaving:
				UpdateStateLeaving();
				break;
			case PatientState.Left:
				UpdateStateLeft();
				hadActiveCharacter = false;
				break;
			case PatientState.BlockedByAmbiguousResults:
				UpdateStateBlockedByAmbiguousResults();
				break;
			case PatientState.BlockedByComplicatedDiagnosis:
				UpdateStateBlockedByComplicatedDiagnosis();
				break;
			case PatientState.BlockedByNoTreatment:
				UpdateStateBlockedByNoTreatment();
				break;
			case PatientState.OverriddenByHospitalization:
				break;

            case PatientState.GoingToStatLab:
                UpdateStateGoingToStatLab();
                break;
            case PatientState.GoingToCollapse:
                UpdateStateGoingToCollapse();
                break;
            case PatientState.Collapsing:
                UpdateStateCollapsing();
                break;
            case PatientState.SpawnedFromDisabledInsurance:
                hadActiveCharacter = false;
                m_state.m_hidden = true;
                break;

            case PatientState.Dead:
                hadActiveCharacter = false;
                break;
            }

			if (hadActiveCharacter)
			{
				Hospital.Instance.m_currentHospitalStatus.m_hadAnyActiveCharactersThisFrame = true;
			}


        }
        #region Update States
        /// <summary>
        /// Books a free ambulance for an immobile patient. When none is free, the state stays as it
        /// is and the booking is tried again on the next handler run.
        /// </summary>
        private void UpdateStateReservingAmbulance()
        {
            // if the player put patient in editor, we need to double check the insurance
            InsuranceCompany insuranceCompany = InsuranceManager.Instance.GetInsuranceCompany(GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry);
            // A patient that is not from the level must belong to a contracted insurer that has
            // spawned at least one immobile patient today. Otherwise it is moved to the
            // disabled-insurance state.
            if (!m_state.m_fromLevel)
            {
                if (!insuranceCompany.m_isContracted || insuranceCompany.m_immobileSpawnedToday == 0)
                {
                    m_entity.LogWarning("Map contains a patient already waiting for ambulance, doesnt match insurance!");
                    SwitchState(PatientState.SpawnedFromDisabledInsurance);
                    return;
                }
            }


            // A helicopter is requested only when the worst hazard is High and the condition entry
            // carries the "helicopter" tag.
            bool isHelicopter = (m_state.m_medicalCondition.GetWorstHazard() == SymptomHazard.High && m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.HasTag("helicopter"));
            Ambulance ambulance = AmbulanceManager.Instance.GetFreeAmbulance(m_state.m_eventState != 0 || m_state.m_fromLevel, isHelicopter);
            if (ambulance != null)
            {
                m_state.m_fromAmbulance = true;
                // The link is written on both sides: the ambulance records this patient and its
                // call count goes up before the patient starts waiting.
                ambulance.m_state.m_patient = m_entity;
                ambulance.m_state.m_callCount++;
                SwitchState(PatientState.WaitingForAmbulance);
            }
        }

        /// <summary>
        /// Keeps the patient hidden until the clock lies strictly after the visit time and less
        /// than 0.1 in-game hours beyond it. Inside that window the patient is placed at a spawn
        /// point with fresh needs and then sent either to ambulance booking or to Idle.
        /// </summary>
        private void UpdateStateSpawned()
		{
            m_state.m_hidden = true;
			if (DayTime.Instance.GetDayTimeHours() > m_state.m_fVisitTime &&
				DayTime.Instance.GetDayTimeHours() < m_state.m_fVisitTime + 0.1f)
            {
                InsuranceCompany insuranceCompany = InsuranceManager.Instance.GetInsuranceCompany(GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry);
                // Patients placed by the level skip the contract check. All others need a
                // contracted insurer or they go straight to the disabled-insurance state.
                if (!m_state.m_fromLevel && !insuranceCompany.m_isContracted)
                {
                    SwitchState(PatientState.SpawnedFromDisabledInsurance);
                    return;
                }

                if (m_state.m_deathTriggered)
				{
					m_entity.LogWarning("The dead return!");
				}

				m_state.m_hidden = false;

				m_state.m_sentHome = false;
				m_state.m_fVisitDuration = 0.0f;
				GetComponent<WalkComponent>().Floor = Hospital.Instance.GetGroundFloor();
				Vector2i spawnPosition = MapScriptInterface.Instance.GetRandomSpawnPosition();
				GetComponent<WalkComponent>().ForceWorldPosition(spawnPosition.m_x, spawnPosition.m_y);
				// Needs are replaced and satisfaction is reset before the discomfort modifiers and
				// the total are recomputed, so the total is built from the fresh values.
				GetComponent<MoodComponent>().m_state.m_needs = NeedsFactory.CreatePatientNeeds();
				GetComponent<MoodComponent>().ResetSatisfaction();

				GetComponent<MoodComponent>().UpdateSymptomDiscomfortModifiers();

				GetComponent<MoodComponent>().UpdateTotalSatisfaction();

                // A department that no longer exists is dropped, and EnsureDepartment is asked for
                // a new one. When it fails, the patient is told to leave.
                if (!m_state.m_department.CheckEntity())
                {
                    m_entity.LogWarning("Patient is assigned to a deleted department");
                    m_state.m_department = null;

                    if (!EnsureDepartment())
                    {
                        m_entity.LogWarning("No working emergency...");
                        Leave(false, false, false);
                    }
                }

                // The placeholder department that Init assigns is never kept. The patient is taken
                // off its list and EnsureDepartment picks a real one.
                if (m_state.m_department != null && m_state.m_department.GetEntity().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_DEFAULT"))
				{
                    if (Application.isEditor)
                    {
                        m_entity.Log("Patient is assigned to DEFAULT department");
                    }
                    m_state.m_department.GetEntity().RemovePatient(m_entity);
					m_state.m_department = null;

                    if (!EnsureDepartment())
                    {
                        m_entity.LogWarning("No working emergency...");
                        Leave(false, false, false);
                    }
                }

				if (m_state.m_medicalCondition.m_wrongDiagnoses != null && m_state.m_medicalCondition.m_wrongDiagnoses.Count > 0)
				{
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_WRONG_DIAGNOSIS_RETURNS");
				}

				if (m_state.m_department != null && m_state.m_department.GetEntity().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"))
				{
					if (!EnsureDepartment())
					{
						m_entity.LogWarning("No working emergency...");
						Leave(false, false, false);
					}
				}

				// Clears any waiting-room tile reserved on an earlier visit.
				m_state.m_reservedWaitingRoomTile = Vector2i.ZERO_VECTOR;

                m_state.m_medicalCondition.ResetCollapseTimes(this);

                // first check if the patient has immobile symptom -> who should be already on ambulance!!
                if (m_state.m_medicalCondition.HasImmobileSymptom())
                {
                    // For a patient not from the level, an immobile arrival is valid only with a
                    // contracted insurer that has spawned at least one immobile patient today.
                    // Otherwise the patient is marked as sent away, faded out at once and moved to
                    // the disabled-insurance state.
                    if (!m_state.m_fromLevel)
                    {
                        if (!insuranceCompany.m_isContracted || insuranceCompany.m_immobileSpawnedToday == 0)
                        {
                            m_state.m_sentAway = true;
                            m_entity.LogError("Map contains an immobile patient that doesn't match insurance!");
                            SwitchState(PatientState.SpawnedFromDisabledInsurance);
                            GetComponent<AnimModelComponent>().FadeOut(0.0f);
                            return;
                        }
                    }

                    m_state.m_sentAway = false;
                    GetComponent<AnimModelComponent>().FadeIn(1.0f);
                    insuranceCompany.OnPatientSpawned(m_entity);
                    // Immobile patients never walk in. They fade in and go to ambulance booking
                    // instead of Idle.
                    SwitchState(PatientState.ReservingAmbulance);
                }
                else // normal way
                {
                    m_state.m_sentAway = false;
                    m_state.m_waitingRoom = null;
                    GetComponent<AnimModelComponent>().FadeIn(1.0f);
                    insuranceCompany.OnPatientSpawned(m_entity);

                    GetComponent<ProcedureComponent>().CheckLabProcedures();
                    SwitchState(PatientState.Idle);
                }
            }
		}

		/// <summary>
		/// Tries to put a patient with a requested hospitalization into a free bed. Returns true
		/// only when the patient was admitted and its state was handed over to the hospitalization
		/// component.
		/// </summary>
		private bool CheckHospitalization()
		{
			if (m_state.m_requestedHospitalizationTreatment != null)
			{
				// The request is valid only while it matches the first planned treatment in the
				// queue. An empty queue or a mismatch cancels the request.
				if (GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatmentStates.Count == 0 ||
					GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry != m_state.m_requestedHospitalizationTreatment)
				{
					m_entity.LogWarning("Reset requested hospitalization treatment " + m_state.m_requestedHospitalizationTreatment.Entry.DatabaseID + " as it is not matching treatments in patients card.");
					m_state.m_requestedHospitalizationTreatment = null;
					return false;
				}

				WalkComponent walkComponent = GetComponent<WalkComponent>();

                // An ICU hospitalization looks for a bed in the ICU department, and any other
                // hospitalization looks in the patient's own department.
                Department department = m_state.m_requestedHospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU")
                                        ? MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
                                        : GetDepartment();

                // When no such department exists the player is notified, but the bed search below
                // still runs.
                if (department == null)
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_TREATMENT",
                        StringTable.GetInstance().GetLocalizedText(m_state.m_requestedHospitalizationTreatment.Entry.DatabaseID.ToString()));
                }

                TileObject freeObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(
					walkComponent.GetCurrentTile(),
					walkComponent.GetFloorIndex(),
					department,
					new String[] { "hospitalization" }, AccessRights.STAFF, m_state.m_hopspitalizationRoomType.Entry);

                if (freeObject != null)
                {
					// The doctor is detached on both sides, but the doctor's current-patient field
					// is cleared only when it still points at this patient.
					if (m_state.m_doctor != null && m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient == m_entity)
					{
						m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
					}
					SetDoctor(null);
					m_state.m_doctorAssignedByPlayer = false;

					if (GetDepartment() != department)
					{
						ChangeDepartment(department);
						m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_clinicHospitalized++;
					}

					// Symptoms are suppressed from the first planned treatment before that
					// treatment is removed from the queue. Swapping the two lines would read the
					// next treatment, or go out of range on an empty queue.
					GetComponent<ProcedureComponent>().SuppressSymptoms(GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry);
	
					GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatmentStates.RemoveAt(0);

					GetComponent<MoodComponent>().UpdateSymptomDiscomfortModifiers();

					GetComponent<HospitalizationComponent>().SwitchState(HospitalizationState.Idle);
					
					GetComponent<HospitalizationComponent>().SetHospitalized(m_state.m_requestedHospitalizationTreatment.Entry, freeObject);
					HospitalizationComponent hospitalizationComponent = m_entity.GetComponent<HospitalizationComponent>();
					hospitalizationComponent.m_state.m_elapsedHospitalizationTime = 0;
					// Starts the hospital stay at zero elapsed time, with the length taken from
					// the treatment's DurationHours.
					hospitalizationComponent.m_state.m_prescribedHospitalizationTime = m_state.m_requestedHospitalizationTreatment.Entry.DurationHours;

					hospitalizationComponent.ReserveDoctor(m_state.m_requestedHospitalizationTreatment.Entry);

					GetComponent<ProcedureComponent>().CancelImpossibleProcedures(m_state.m_requestedHospitalizationTreatment.Entry.Procedure.HospitalizationLevel);

					m_state.m_requestedHospitalizationTreatment = null;
                    // The bed is marked as owned by this patient, so later searches for a free
                    // object no longer return it.
                    freeObject.Owner = m_entity;
                    m_state.m_waitingForBedReported = false;
					SwitchState(PatientState.OverriddenByHospitalization);
					return true;
				}
                else if (!m_state.m_waitingForBedReported && m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(BLOCKED_TIME_HOURS))
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_LONG_WAIT_FOR_BED",
                        StringTable.GetInstance().GetLocalizedText(m_state.m_requestedHospitalizationTreatment.Entry.DatabaseID.ToString()));
                    m_state.m_waitingForBedReported = true;
                }
			}
			else
			{
				// With no pending request, any leftover room type is cleared.
				m_state.m_hopspitalizationRoomType = null;
			}
			return false;
		}

		/// <summary>
		/// Decides the next step by fixed priority: death, being sent home, hospitalization, the
		/// reception desk, the waiting room, and finally the queue machine for patients who have
		/// finished at reception but have not used one yet.
		/// </summary>
		private void UpdateStateIdle()
		{
			if (m_state.m_deathTriggered)
			{
				Die();
				return;
			}

			if (m_state.m_sentHome)
			{
				Leave(HasBeenTreated(), false, false);
				return;
			}

			if (CheckHospitalization())
			{
				return;
			}

			if (!m_state.m_finishedAtReception)
			{
				CheckReception();
			}
			else if (m_state.m_usedQueueMachine)
			{
				GoToWaitingRoom();
			}
			else
			{
				SwitchState(PatientState.FindQueueMachine);
			}
		}

		/// <summary>
		/// When the walk to reception ends, the patient plays the standing idle animation if not
		/// seated and returns to Idle, which runs the reception check again.
		/// </summary>
		private void UpdateStateGoingToReception()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				if (!GetComponent<WalkComponent>().IsSitting())
				{
					GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				}
				SwitchState(PatientState.Idle);
			}
		}

		/// <summary>
		/// When the walk to the receptionist ends, the nurse is checked. A nurse who is gone,
		/// fired, going home, at home or training is released and the patient returns to Idle. An
		/// idle nurse starts the reception examination. A busy nurse is simply waited for.
		/// </summary>
		private void UpdateStateGoingToReceptionist()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				if (m_state.m_nurse.GetEntity() == null ||
                    m_state.m_nurse.GetEntity().GetComponent<EmployeeComponent>().IsFired() ||
					m_state.m_nurse.GetEntity().GetComponent<BehaviorNurse>().m_state.m_nurseState == NurseState.GoingHome ||
					m_state.m_nurse.GetEntity().GetComponent<BehaviorNurse>().m_state.m_nurseState == NurseState.AtHome ||
					m_state.m_nurse.GetEntity().GetComponent<BehaviorNurse>().m_state.m_nurseState == NurseState.Training)
				{
					// The nurse's current patient is cleared only when it still points at this
					// patient.
					if (m_state.m_nurse.GetEntity() != null && m_state.m_nurse.GetEntity().GetComponent<BehaviorNurse>().CurrentPatient == m_entity)
					{
						m_state.m_nurse.GetEntity().GetComponent<BehaviorNurse>().CurrentPatient = null;
					}

					// Leaves the waiting-room queue so that the return to Idle begins from a clean
					// state.
					if (m_state.m_waitingRoom != null && m_state.m_waitingRoom.GetEntity() != null)
					{
						m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
						m_state.m_waitingRoom = null;
					}
					
					m_state.m_nurse = null;
					SwitchState(PatientState.Idle);
				}
				else if (m_state.m_nurse.GetEntity().GetComponent<BehaviorNurse>().m_state.m_nurseState == NurseState.Idle)
				{
					GameDBExamination receptionExamination = Database.Instance.GetEntry<GameDBExamination>("EXM_RECEPTION_FAST");

					GetComponent<ProcedureComponent>().StartExamination(receptionExamination, m_entity, null, m_state.m_nurse.GetEntity(), null, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ONLY_FREE);

                    // Reserves the nurse for the reception examination with this patient.
                    m_state.m_nurse.GetEntity().GetComponent<EmployeeComponent>().SetReserved("EXM_RECEPTION_FAST", m_entity);

                    SwitchState(PatientState.ExaminedAtReception);
				}
			}
		}

		/// <summary>
		/// Waits until the reception examination has finished, then releases the nurse and the
		/// waiting room and checks that the assigned department can take outpatients.
		/// </summary>
		private void UpdateStateExaminedAtReception()
		{
			if (!GetComponent<ProcedureComponent>().IsBusy())
			{
				EnsureDepartment();
                if (m_state.m_nurse.GetEntity() != null)
                    m_state.m_nurse.GetEntity().GetComponent<BehaviorNurse>().CurrentPatient = null;
                else
                    Debug.LogError("Patient on reception with null nurse!");
				m_state.m_nurse = null;
				m_state.m_waitingRoom = null;

				// A missing department, or one that does not accept outpatients, makes the patient
				// leave after a notification.
				if (m_state.m_department == null || !m_state.m_department.GetEntity().AcceptsOutpatients())
				{
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_DEPARTMENT_NOT_WORKING");
					Leave(true, false, false);
					return;
				}

				// Departments that have every patient under control put this patient under player
				// control too, before the return to Idle.
				if (m_state.m_department.GetEntity().m_departmentPersistentData.m_allPatientsControlled)
				{
					SetPlayerControl();
				}

				SwitchState(PatientState.Idle);
			}
		}

		/// <summary>
		/// When the wander walk ends, the patient stands idle and moves to the standing-wait state,
		/// which has its own waiting logic.
		/// </summary>
		private void UpdateStateWandering()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				SwitchState(PatientState.WaitingStandingIdle);
			}
		}
        #endregion

    }
}
