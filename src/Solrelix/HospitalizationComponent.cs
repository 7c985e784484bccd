/*
 * Runs the once-per-frame state machine of one hospitalized patient entity. All progress lives in
 * m_state (HospitalizationComponentPersistentData), which GetPersistentData returns for saving.
 * Update first reconciles this component with BehaviorPatient, the bed and the department, adds up
 * time in hospital and may start an outbreak event, then dispatches on m_hospitalizationState to a
 * single UpdateState method. InBed is the hub: it calls SelectNextStep, which finds doctors,
 * schedules and starts examinations and treatments, arranges stretcher or wheelchair transport and
 * ends the stay. Bed ownership, monitor frames and cabinet frames set here are undone through
 * ClearBed, StopMonitoring and CheckBedCabinet(true) before the patient leaves the bed.
 */
using System;
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{
	/// <summary>
	/// Expects the owning entity to also carry BehaviorPatient, ProcedureComponent, WalkComponent,
	/// StretcherComponent, MoodComponent, SpeechComponent and AnimModelComponent. They are fetched
	/// with GetComponent at the point of use rather than cached, so their state is always read
	/// fresh within a frame.
	/// </summary>
	public class HospitalizationComponent : GLib.Component
	{
		/// <summary>
		/// Holds everything that must survive a save: the current state, treatment, bed, timers and
		/// one-shot flags. GetPersistentData hands out this same object, so any change made here is
		/// what gets written.
		/// </summary>
		public HospitalizationComponentPersistentData m_state;

		/// <summary>
		/// Randomized threshold for m_nextStepDelay in InBed and UnclearDiagnose. It is re-rolled
		/// to 0.5 to 0.9 s only when SelectNextStep returns false. It is not persisted, so after
		/// loading it starts at 0 and the first check happens as soon as any time has passed.
		/// </summary>
		public float m_updateDelay;

		/// <summary>
		/// Grows by deltaTime on each Update. InBed and UnclearDiagnose compare it with
		/// m_updateDelay, and Sleeping compares it with a fixed 2 s. It is reset only after a step
		/// is attempted (and, in InBed, only when that attempt fails), so it paces SelectNextStep
		/// calls.
		/// </summary>
		public float m_nextStepDelay;

		/// <summary>
		/// Constructor for a newly created patient. The monitoring list is created here because
		/// GetMonitored and StopMonitoring call Clear, Add and foreach on it without a null check.
		/// Every other field keeps the default from the persistent data type.
		/// </summary>
		public HospitalizationComponent(Entity entity) : base(entity)
		{
			this.m_state = new HospitalizationComponentPersistentData
			{
				m_monitoringObjects = new List<EntityIDPointer<TileObject>>()
			};
		}

		/// <summary>
		/// Constructor used when loading. It adopts the saved state object as is and only creates
		/// the monitoring list if the saved data lacks one, so older or partial saves still support
		/// the monitoring calls.
		/// </summary>
		public HospitalizationComponent(Entity entity, HospitalizationComponentPersistentData state) : base(entity)
		{
			this.m_state = state;
			if (this.m_state.m_monitoringObjects == null)
			{
				this.m_state.m_monitoringObjects = new List<EntityIDPointer<TileObject>>();
			}
		}

		/// <summary>
		/// The single entry point for state changes. Besides the new state, it zeroes m_timeInState
		/// and the player-control wait time, so each 0.5 h or 2 h timeout measured from
		/// m_timeInState restarts on every transition, including a switch to the state already
		/// held.
		/// </summary>
		public void SwitchState(HospitalizationState state)
		{
			// While a collapse is pending, the transition is logged whatever the debug setting.
			// The message is built before the assignment below, so it carries the state being
			// left.
			if (this.WillCollapse())
			{
				this.m_entity.Log("Hospitalized character " + this.m_entity.Name + " switched to " + this.m_state.m_hospitalizationState);
			}
			this.m_state.m_hospitalizationState = state;
			this.m_state.m_timeInState = 0f;
			this.m_state.m_playerControlwaitingTime = 0f;
			// The debug-setting log comes after the assignment and so reports the state being
			// entered.
			if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
			{
				this.m_entity.Log("Hospitalized character " + this.m_entity.Name + " switched to " + this.m_state.m_hospitalizationState);
			}
		}

		/// <summary>
		/// BehaviorPatient must be in OverriddenByHospitalization first. Otherwise the guard in
		/// Update that detects both behaviours running at once would log and possibly reset this
		/// hospitalization. Collapsing then waits for the procedure to finish and falls back to
		/// InBed.
		/// </summary>
		public void StartAsCollapsed()
		{
			this.m_entity.GetComponent<BehaviorPatient>().SwitchState(PatientState.OverriddenByHospitalization);
			this.SwitchState(HospitalizationState.Collapsing);
		}

		public override void Update(float deltaTime)
		{
			// Both timers count real seconds, not in-game hours. Thresholds elsewhere are
			// converted with DayTime.IngameTimeHoursToRealTimeSeconds before they are compared
			// with these values.
			this.m_state.m_timeInState += deltaTime;
			this.m_state.m_checkUpTime += deltaTime;
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			// Consistency pass. A collapse symptom or procedure left pending with no active hazard
			// symptom is dropped here, so the InBed and Sleeping handlers do not try to start a
			// collapse that has nothing behind it.
			if (behaviorPatient.m_state.m_collapseSymptom != null || behaviorPatient.m_state.m_collapseProcedure != null)
			{
				if (!behaviorPatient.m_state.m_medicalCondition.HasActiveHazardSymptom())
				{
					behaviorPatient.m_state.m_collapseProcedure = null;
					behaviorPatient.m_state.m_collapseSymptom = null;
					this.m_entity.LogError("Reset a collapse from hospitalization component (still triggered with no critical symptoms left)");
				}
			}
			// A bed reference while BehaviorPatient runs some other state means the patient is not
			// really hospitalized. Dropping the reference alone would leave the bed owned, so
			// TryToClearAbandonedBeds also searches all departments for beds still owned by this
			// entity.
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_patientState != PatientState.OverriddenByHospitalization && this.m_state.m_bed != null)
			{
				this.m_state.m_bed = null;
				this.m_entity.LogError("Cleared bed from a patient not currently hospitalized, patient state " + this.m_entity.GetComponent<BehaviorPatient>().m_state.m_patientState);
				this.TryToClearAbandonedBeds();
			}
			// The state is written directly rather than through SwitchState, so m_timeInState is
			// not reset and no transition is logged. Idle with a null bed does nothing in the
			// dispatch below.
			if (this.m_state.m_hospitalizationState == HospitalizationState.InBed && behaviorPatient.m_state.m_patientState == PatientState.Left)
			{
				this.m_entity.LogError("Patient that has left still has active hospitalization!");
				this.m_state.m_hospitalizationState = HospitalizationState.Idle;
				this.TryToClearAbandonedBeds();
			}
			// Time only accumulates in states where the patient is actually staying, as listed in
			// ShouldCountHospitalizationTime. Transport, stabilization waits, leaving and death
			// pause the clock without clearing it.
			if (this.ShouldCountHospitalizationTime())
			{
				this.m_state.m_elapsedHospitalizationTime += deltaTime;
				// The outbreak check runs only when the infectious-diseases tweakable entry exists
				// in the database, when this patient has not already triggered one, when the
				// condition requires biohazard stretchers and when IsAtNonInfectiousDepartment
				// holds. The flag set below makes it once per patient.
				if (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_INFECTIOUS_DISEASES_ENABLED") != null && !this.m_state.m_outbreakTriggeredByThisPatient && this.m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.BiohazardStretchers && this.IsAtNonInfectiousDepartment())
				{
					// The threshold is given in in-game hours. Observation and trauma stays may
					// use a separate tweakable, and they fall back to the general value when that
					// entry is missing from the database.
					float outbreakHours = Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_INFECTIOUS_PATIENT_OUTBREAK_HOURS").Value;
					if (this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION") || this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
					{
						GameDBTweakableFloat observationOutbreakHours = Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_INFECTIOUS_PATIENT_OUTBREAK_HOURS_TC_OBSERVATION");
						if (observationOutbreakHours != null)
						{
							outbreakHours = observationOutbreakHours.Value;
						}
					}
					// Example: with a threshold of H in-game hours, the event fires on the first
					// frame where accumulated real seconds exceed
					// IngameTimeHoursToRealTimeSeconds(H). Paused states do not advance this
					// comparison.
					if (this.m_state.m_elapsedHospitalizationTime > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(outbreakHours))
					{
						// If no running event already forces biohazard clothing, a new global
						// outbreak event is started with this patient as its source. Otherwise the
						// running event is only extended.
						if (!WorldEventManager.Instance.HasEventForcingBiohazardClothes())
						{
							WorldEventManager.Instance.StartGlobalEvent("DLC_WORLD_EVENT_DISEASE_OUTBREAK", false, this.m_entity, "DLC_WORLD_EVENT_DISEASE_OUTBREAK_TEXT_WARD");
						}
						else
						{
							// Extends the running event to at least the tweakable number of days
							// and never shortens it. For example, with 1 day left and a tweakable
							// of 3 it becomes 3, while 5 days left stays 5.
							WorldEventManager.Instance.m_state.m_daysLeft = Math.Max(Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EXTENDED_OUTBREAK_DAYS").Value, WorldEventManager.Instance.m_state.m_daysLeft);
						}
						this.m_state.m_outbreakTriggeredByThisPatient = true;
					}
				}
				// While the stay is counting, the bed's owner is forced back to this patient. Bed
				// searches that skip owned beds then cannot hand it to someone else.
				if (this.m_state.m_bed != null && this.m_state.m_bed.GetEntity() != null && this.m_state.m_bed.GetEntity().Owner != this.m_entity)
				{
					this.m_state.m_bed.GetEntity().Owner = this.m_entity;
					this.m_entity.LogError("Fixed patient not owning their bed! State: " + this.m_state.m_hospitalizationState);
				}
			}
			else if (this.m_state.m_hospitalizationTreatment == null)
			{
				this.m_state.m_elapsedHospitalizationTime = 0f;
			}
			// Feeds the pacing counter compared in InBed, Sleeping and UnclearDiagnose.
			this.m_nextStepDelay += deltaTime;
			// A bed entity deleted from the map leaves a dangling pointer. Clearing it before the
			// dispatch means the handlers below can treat a non-null m_bed as pointing at a live
			// object.
			if (this.m_state.m_bed != null && this.m_state.m_bed.GetEntity() == null)
			{
				this.m_state.m_bed = null;
				this.m_entity.LogError("Cleared deleted bed!");
			}
			// A closed department pushes the patient out on every frame while it stays closed.
			// Without a stay the patient is marked to go home, and with one the patient is marked
			// to be taken away, a flag the waiting and in-bed handlers turn into
			// WaitingForTransport.
			Department department = this.m_entity.GetComponent<BehaviorPatient>().GetDepartment();
			if (department != null && department.IsClosed())
			{
				if (this.m_state.m_hospitalizationTreatment == null)
				{
					this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentHome = true;
				}
				else
				{
					this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
				}
			}
			// Without a hospitalization treatment only three recovery cases are handled, and the
			// state switch below is skipped entirely. States that need a treatment are never
			// dispatched with it null.
			if (this.m_state.m_hospitalizationTreatment == null)
			{
				if (this.m_state.m_hospitalizationState == HospitalizationState.NoHospitalization && this.m_state.m_bed != null)
				{
					this.UpdateStateNoHospitalization();
				}
				else if (this.m_state.m_hospitalizationState == HospitalizationState.WaitingForTransport)
				{
					this.UpdateStateWaitingForTransport();
				}
				else if (this.m_state.m_hospitalizationState == HospitalizationState.InBed && this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentHome && this.m_entity.GetComponent<WalkComponent>().m_state.m_objectSittingOn != null)
				{
					this.m_entity.LogError("HospitalizationComponent patient in bed without hosp. treatment, released");
					this.m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
					this.ClearBed();
					this.m_entity.GetComponent<BehaviorPatient>().Leave(false, false, false);
					this.SwitchState(HospitalizationState.Idle);
				}
				return;
			}
			// BehaviorPatient should be parked in OverriddenByHospitalization while a treatment is
			// set. If it is not, the mismatch is logged and, in two recognizable cases, the
			// hospitalization is abandoned and control returns to BehaviorPatient.
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_patientState != PatientState.OverriddenByHospitalization)
			{
				this.m_entity.LogError(string.Concat(new object[]
				{
					"Both HospitalizationComponent (",
					this.m_state.m_hospitalizationState,
					") and BehaviorPatient (",
					this.m_entity.GetComponent<BehaviorPatient>().m_state.m_patientState,
					") active!"
				}));
				// Idle never started the stay properly, so the requested and current treatments
				// are both dropped and any bed is released.
				if (this.m_state.m_hospitalizationState == HospitalizationState.Idle)
				{
					this.m_entity.GetComponent<BehaviorPatient>().m_state.m_requestedHospitalizationTreatment = null;
					this.m_state.m_hospitalizationTreatment = null;
					this.ClearBed();
					this.m_entity.LogError("HospitalizationComponent reset");
					return;
				}
				// The patient has gone back to sitting and holds no bed. The treatment is dropped,
				// and any beds still owned by the patient are released across all departments.
				if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.WaitingSitting && this.m_state.m_bed == null)
				{
					this.m_entity.GetComponent<BehaviorPatient>().m_state.m_requestedHospitalizationTreatment = null;
					this.m_state.m_hospitalizationTreatment = null;
					this.TryToClearAbandonedBeds();
					this.m_entity.LogError("HospitalizationComponent reset, back to sitting");
					return;
				}
			}
			// For ICU and trauma stays, and for patients not allowed to walk, the mood component
			// is held at its reset values. It runs every frame before the dispatch.
			if (this.m_state.m_hospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU") || this.m_state.m_hospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA") || !this.IsAllowedToWalk())
			{
				this.m_entity.GetComponent<MoodComponent>().KeepReset();
			}
			// Every case returns. An enum value without a case here throws
			// ArgumentOutOfRangeException, so a new HospitalizationState member must be added to
			// this switch.
			switch (this.m_state.m_hospitalizationState)
			{
			case HospitalizationState.Idle:
				this.UpdateStateIdle();
				return;
			case HospitalizationState.GoingToBed:
				this.UpdateStateGoingToBed();
				return;
			case HospitalizationState.InBed:
				this.UpdateStateInBed(deltaTime);
				return;
			case HospitalizationState.FulfillingNeeds:
				this.UpdateStateFulfillingNeeds();
				return;
			case HospitalizationState.FillingFreeTime:
				this.UpdateStateFulfillingFreeTime();
				return;
			case HospitalizationState.FillingFreeTimeLying:
				this.UpdateStateFulfillingFreeTimeLying();
				return;
			case HospitalizationState.Sleeping:
				this.UpdateStateSleeping(deltaTime);
				return;
			case HospitalizationState.Eating:
				this.UpdateStateEating();
				return;
			case HospitalizationState.Interrupted:
				this.UpdateStateInterrupted();
				return;
			case HospitalizationState.BeingExamined:
				this.UpdateStateBeingExamined();
				return;
			case HospitalizationState.AfterExaminationCheck:
				this.UpdateStateAfterExaminationCheck(deltaTime);
				return;
			case HospitalizationState.BeingTransportedToExamination:
				this.UpdateStateBeingTransportedToExamination();
				return;
			case HospitalizationState.BeingTransportedFromExamination:
				this.UpdateStateBeingTransportedFromExamination();
				return;
			case HospitalizationState.BeingTreated:
				this.UpdateStateBeingTreated();
				return;
			case HospitalizationState.AfterTreatmentCheck:
				this.UpdateStateAfterTreatmentCheck(deltaTime);
				return;
			case HospitalizationState.DeliveredByAmbulance:
				this.UpdateStateDeliveredByAmbulance(deltaTime);
				return;
			case HospitalizationState.BeingTransportedFromAmbulance:
				this.UpdateStateBeingTransportedFromAmbulance();
				return;
			case HospitalizationState.BeingTransportedToTreatment:
				this.UpdateStateBeingTransportedToTreatment();
				return;
			case HospitalizationState.BeingTransportedFromTreatment:
				this.UpdateStateBeingTransportedFromTreatment();
				return;
			case HospitalizationState.BeingTransportedBackToRoom:
				this.UpdateStateBeingTransportedBackToRoom();
				return;
			case HospitalizationState.BlockedByAmbiguousResults:
				this.UpdateStateBlockedByAmbiguousResults();
				return;
			case HospitalizationState.BlockedByNoTreatment:
				this.UpdateStateBlockedByNoTreatment();
				return;
			case HospitalizationState.WaitingForBed:
				this.UpdateStateWaitingForBed();
				return;
			case HospitalizationState.FindNewBed:
				this.UpdateStateFindingNewBed();
				return;
			case HospitalizationState.Collapsing:
				this.UpdateStateCollapsing();
				return;
			case HospitalizationState.CollapsingInBed:
				this.UpdateStateCollapsingInBed();
				return;
			case HospitalizationState.WaitingForStabilization:
				this.UpdateStateWaitingForStabilization();
				return;
			case HospitalizationState.BeingStabilized:
				this.UpdateStateBeingStabilized();
				return;
			case HospitalizationState.WaitingForTransport:
				this.UpdateStateWaitingForTransport();
				return;
			case HospitalizationState.WaitingToBeReleased:
				this.UpdateStateWaitinToBeReleased();
				return;
			case HospitalizationState.WaitingForBedFix:
				this.UpdateStateWaitingForBedFix();
				return;
			case HospitalizationState.WaitingForRoomFix:
				this.UpdateStateWaitingForRoomFix();
				return;
			case HospitalizationState.NoHospitalization:
				this.UpdateStateNoHospitalization();
				return;
			case HospitalizationState.TransportedAway:
				// No per-frame work. The state is left only through calls made from outside
				// Update.
				return;
			case HospitalizationState.Leaving:
				// A patient still sitting after one in-game hour in Leaving is forced out: cabinet
				// frame cleared, bed released and BehaviorPatient.Leave called directly.
				if (this.m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(1f) && this.m_entity.GetComponent<WalkComponent>().m_state.m_objectSittingOn != null)
				{
					this.m_entity.LogError("Patient stuck leaving, possibly in a deleted room.");
					this.CheckBedCabinet(true);
					this.m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
					this.ClearBed();
					this.m_entity.GetComponent<BehaviorPatient>().Leave(false, false, false);
					return;
				}
				return;
			case HospitalizationState.OverridenByNurseCheckUp:
				// The nurse check-up ends when the nurse pointer resolves to nothing or the nurse
				// reports free. Until then, the reservation status is held at NONE so the UI shows
				// no pending procedure.
				if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_nurse.GetEntity() == null || (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_nurse.GetEntity() != null && this.m_entity.GetComponent<BehaviorPatient>().m_state.m_nurse.GetEntity().GetComponent<BehaviorNurse>().IsFree()))
				{
					this.m_entity.LogError("Patient stuck in nurse checkup for " + this.m_state.m_timeInState + " s, cleared.");
					this.m_entity.GetComponent<BehaviorPatient>().m_state.m_nurse = null;
					this.SwitchState(HospitalizationState.InBed);
					return;
				}
				this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
				return;
			case HospitalizationState.OverridenByDoctorsRounds:
				// Doctor's rounds also end when the doctor is hidden or heading home. In that case
				// the doctor stays assigned and only the hospitalization state returns to InBed.
				if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() == null || (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() != null && (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().IsFree() || this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().IsHidden() || this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.GoingHome)))
				{
					this.m_entity.LogError("Patient stuck in doctors rounds for " + this.m_state.m_timeInState + " s, cleared.");
					this.SwitchState(HospitalizationState.InBed);
					return;
				}
				this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
				return;
			case HospitalizationState.OverridenByMedicine:
				// A missing nurse is tolerated for two in-game hours before the medicine round is
				// abandoned. A nurse who is present but free ends it at once.
				if ((this.m_entity.GetComponent<BehaviorPatient>().m_state.m_nurse.GetEntity() == null && this.m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2f)) || (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_nurse.GetEntity() != null && this.m_entity.GetComponent<BehaviorPatient>().m_state.m_nurse.GetEntity().GetComponent<BehaviorNurse>().IsFree()))
				{
					this.m_entity.LogError("Patient stuck in medicine delivery for " + this.m_state.m_timeInState + " s, cleared.");
					this.m_entity.GetComponent<BehaviorPatient>().m_state.m_nurse = null;
					this.SwitchState(HospitalizationState.InBed);
					return;
				}
				this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
				return;
			case HospitalizationState.Dead:
				return;
			case HospitalizationState.AlmostDeadWaitingForTransport:
				this.UpdateStateDeadWaitingForTransport();
				return;
			case HospitalizationState.AlmostDeadTransportedAway:
				return;
			case HospitalizationState.AlmostDeadIdle:
				return;
			case HospitalizationState.OverridenByVisit:
				return;
			case HospitalizationState.UnclearDiagnose:
				this.UpdateStateUnclearDiagnose(deltaTime);
				return;
			case HospitalizationState.WaitingForMorgueBed:
				this.UpdateStateWaitingForMorgueBed();
				return;
			case HospitalizationState.BeingTransportedToMorgue:
				this.UpdateStateBeingTransportedToMorgue();
				return;
			case HospitalizationState.WaitingForAutopsy:
				this.UpdateStateWaitingForAutopsy(deltaTime);
				return;
			case HospitalizationState.BeingTransportedToAutopsy:
				this.UpdateStateBeingTransportedToAutopsy();
				return;
			case HospitalizationState.HavingAutopsy:
				this.UpdateStateHavingAutopsy();
				return;
			case HospitalizationState.WaitingToBeDisposed:
				this.UpdateStateWaitingTobeDisposed();
				return;
			default:
				throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Returns true for observation, trauma and normal stays, and for high-priority stays
		/// outside the infectious diseases department. Otherwise, which in practice means ICU stays
		/// or high priority inside that department, it is true only while the patient sits in their
		/// own bed in a trauma center or ER observation room.
		/// </summary>
		private bool IsAtNonInfectiousDepartment()
		{
			if (this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION") || this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA") || this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_NORMAL") || (this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY") && this.m_entity.GetComponent<BehaviorPatient>().GetDepartment().GetDepartmentType() != Database.Instance.GetEntry<GameDBDepartment>("DPT_INFECTIOUS_DISEASES_DEPARTMENT")))
			{
				return true;
			}
			if (this.IsInOwnBed())
			{
				Room roomAt = MapScriptInterface.Instance.GetRoomAt(this.m_entity.GetComponent<WalkComponent>());
				if (roomAt != null && (roomAt.m_roomPersistentData.m_roomType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_TRAUMA_CENTER") || roomAt.m_roomPersistentData.m_roomType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ER_OBSERVATION_ROOM")))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Idle with a bed means the patient should be heading to it. A patient who is collapsing
		/// stays put. One not yet sitting walks to the bed (GoingToBed), and one already sitting
		/// skips straight to InBed. Idle without a bed does nothing.
		/// </summary>
		private void UpdateStateIdle()
		{
			WalkComponent walkComponent = this.m_entity.GetComponent<WalkComponent>();
			if (this.m_state.m_bed != null)
			{
				if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Collapsing)
				{
					this.m_entity.LogWarning("Collapsed patient is trying to break hospitalization!");
					return;
				}
				if (!walkComponent.IsSittingOn(this.m_state.m_bed.GetEntity()))
				{
					walkComponent.GoSit(this.m_state.m_bed.GetEntity(), MovementType.WALKING);
					this.SwitchState(HospitalizationState.GoingToBed);
					return;
				}
				this.m_entity.LogWarning("Hospitalized patient is idle in bed!? Fixed.");
				this.SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Waits until the walk finishes. The bed is covered for every stay except trauma.
		/// </summary>
		private void UpdateStateGoingToBed()
		{
			if (this.m_entity.GetComponent<WalkComponent>().IsBusy())
			{
				return;
			}
			this.GetCovered((this.m_state.m_hospitalizationTreatment != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA")) ? LyingState.COVERED : LyingState.UNCOVERED);
			// The int overload of Random.Range excludes the upper bound, so the patient rests 25
			// to 44 seconds of InBed time before CheckNeeds looks at needs or free time.
			this.m_state.m_sleepTime = UnityEngine.Random.Range(25, 45);
			this.ChangeToPajamas();
			this.m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_SLEEP", 5f);
			this.SwitchState(HospitalizationState.InBed);
		}

		/// <summary>
		/// The order of checks sets the priority within one frame: room and bed problems,
		/// stabilization, unclear department, being sent away, observation release, ambiguous
		/// diagnosis, death and collapse all come before the night, meal and medicine bookkeeping
		/// and before SelectNextStep.
		/// </summary>
		private void UpdateStateInBed(float deltaTime)
		{
			this.CheckRoomSatisfactionBonuses();
			this.CheckBedCabinet(false);
			this.m_state.m_bedWaitingStatus = BedWaitingStatus.NONE;
			// Any bed other than a modern one removes the big-comfort satisfaction modifier, so
			// moving beds updates it on the next InBed frame.
			if (this.m_state.m_bed != null && this.m_state.m_bed.GetEntity().HasTag("modern_hospital_bed"))
			{
				this.m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_BIG_COMFORT");
			}
			else if (this.m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_BIG_COMFORT"))
			{
				this.m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_BIG_COMFORT");
			}
			// IsRoomOrBedBroken may itself switch to a waiting or transfer state. Returning here
			// stops the rest of the frame from overriding that switch.
			if (this.IsRoomOrBedBroken())
			{
				return;
			}
			if (this.SafetyStabilizationCheck())
			{
				this.SwitchState(HospitalizationState.WaitingForStabilization);
				return;
			}
			if (this.m_state.m_unclearDepartmentReported)
			{
				this.SwitchState(HospitalizationState.UnclearDiagnose);
				return;
			}
			// A patient marked to be taken away drops any paramedic still holding the stretcher
			// and cancels the reserved procedure, so nothing stays locked while the patient waits
			// for an ambulance.
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
			{
				if (this.m_entity.GetComponent<StretcherComponent>().m_state.m_movingCharacter != null && this.m_entity.GetComponent<StretcherComponent>().m_state.m_movingCharacter.GetEntity() != null && this.m_entity.GetComponent<StretcherComponent>().m_state.m_movingCharacter.GetEntity().GetComponent<BehaviorParamedic>() != null)
				{
					this.m_entity.GetComponent<StretcherComponent>().ReleaseMovingCharacter();
				}
				this.m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				this.SwitchState(HospitalizationState.WaitingForTransport);
				return;
			}
			// Runs each InBed frame and only acts when the procedure component reports no current
			// hospitalization level.
			this.DEBUG_HackfixInvalidHospitalization();
			// An observation that has ended but cannot be released, because no clinic is working,
			// is reported once. The m_cantReleaseFromObservationReported flag prevents a repeat,
			// and the rest of the InBed frame still runs.
			if (this.IsObservationOver())
			{
				if (this.ReleaseFromObservation())
				{
					return;
				}
				if (!this.m_state.m_cantReleaseFromObservationReported)
				{
					Department departmentOfType = MapScriptInterface.Instance.GetDepartmentOfType(this.m_entity.GetComponent<BehaviorPatient>().BelongsToDepartment());
					NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_RELEASE_NO_CLINIC_ON_DEPARTMENT", StringTable.GetInstance().GetLocalizedText(departmentOfType.GetDepartmentType()), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					this.m_state.m_cantReleaseFromObservationReported = true;
				}
			}
			// An ambiguous diagnosis frees the doctor from this patient and blocks further steps
			// until new examinations are planned, a diagnosis appears, or the 0.5 h timeout sends
			// the patient away.
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_ambiguous)
			{
				this.m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_UNHAPPY", 5f);
				NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_AMBIGUOUS_DIAGNOSIS", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
				if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor != null)
				{
					this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_currentPatient = null;
				}
				this.SwitchState(HospitalizationState.BlockedByAmbiguousResults);
				return;
			}
			// Death takes precedence over collapse and scheduling. The cabinet is cleared before
			// Die so the frame is reset while m_bed is still set.
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_deathTriggered)
			{
				this.CheckBedCabinet(true);
				this.m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
				this.Die();
				return;
			}
			// Collapses only start after 15 s in the state. Since SwitchState resets the timer,
			// each return to InBed gives this short grace period before TryToCollapseInBed can
			// run.
			if (this.m_state.m_timeInState > 15f)
			{
				if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseSymptom != null)
				{
					this.m_entity.GetComponent<BehaviorPatient>().SetupCollapseProcedure(false);
				}
				if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseProcedure != null && this.m_entity.GetComponent<BehaviorPatient>().CanCollapse() && this.TryToCollapseInBed())
				{
					return;
				}
			}
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
			{
				return;
			}
			// Outside staff hours the meal, medicine and rounds flags are cleared on every frame,
			// so the next day's schedule starts fresh.
			if (!DayTime.Instance.IsOpenForStaff())
			{
				this.ResetFlags();
			}
			// Trauma patients stay awake at night. Everyone else goes to Sleeping, which has its
			// own slower 2 s step cadence.
			if (!DayTime.Instance.IsOpenForStaff() && this.m_state.m_hospitalizationTreatment != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
			{
				this.m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_SLEEP", 5f);
				this.SwitchState(HospitalizationState.Sleeping);
				return;
			}
			// Between the end of the morning pill slot and the start of the evening slot, the
			// medicine flag is cleared so the evening round can give medicine again.
			if (DayTime.Instance.GetDayTimeHours() > Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_PATIENTS_PILLS_MORNING").EndTime && DayTime.Instance.GetDayTimeHours() < Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_PATIENTS_PILLS_EVENING").StartTime && this.m_state.m_medicineReceived)
			{
				this.m_state.m_medicineReceived = false;
			}
			// Meal flags are cleared in the gaps between breakfast and lunch and between lunch and
			// dinner, so each meal slot can again mark lunch ready.
			if (((DayTime.Instance.GetDayTimeHours() > Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_HOSPITALIZED_PATIENTS_BREAKFAST").EndTime && DayTime.Instance.GetDayTimeHours() < Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_HOSPITALIZED_PATIENTS_LUNCH").StartTime) || (DayTime.Instance.GetDayTimeHours() > Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_HOSPITALIZED_PATIENTS_LUNCH").EndTime && DayTime.Instance.GetDayTimeHours() < Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_HOSPITALIZED_PATIENTS_DINNER").StartTime)) && this.m_state.m_lunchEaten)
			{
				this.m_state.m_lunchEaten = false;
				this.m_state.m_lunchReady = false;
			}
			// SelectNextStep runs only after the randomized delay. When it takes no step, the
			// delay is re-rolled and needs are checked. When it does take a step, the counter is
			// not reset here.
			if (this.m_nextStepDelay > this.m_updateDelay && !this.SelectNextStep(deltaTime))
			{
				this.m_updateDelay = UnityEngine.Random.Range(0.5f, 0.9f);
				this.m_nextStepDelay = 0f;
				// ICU and trauma patients skip CheckNeeds, so they never eat, walk to needs or get
				// free time from this path.
				if (this.m_state.m_hospitalizationTreatment != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU") && this.m_state.m_hospitalizationTreatment != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
				{
					this.CheckNeeds();
				}
			}
		}

		/// <summary>
		/// Checks are in cost order, and any one of them fails the observation: minimum hours, not
		/// an observation stay, a reserved procedure, past surgery, or anything still planned. Then
		/// worst possible hazard Low passes, and Medium passes only if no symptom needs
		/// hospitalization.
		/// </summary>
		private bool IsObservationOver()
		{
			if (DayTime.Instance.RealTimeSecondsToIngameTimeHours(this.m_state.m_elapsedHospitalizationTime) < Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_MIMIMUM_OBSERVATION_TIME_HOURS").Value)
			{
				return false;
			}
			if (this.m_state.m_hospitalizationTreatment != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION"))
			{
				return false;
			}
			if (this.m_entity.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript != null)
			{
				return false;
			}
			if (this.m_entity.GetComponent<ProcedureComponent>().DidPatientHaveSurgery())
			{
				return false;
			}
			if (!this.IsNothingPlanned())
			{
				return false;
			}
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			return behaviorPatient.m_state.m_medicalCondition.GetWorstPossibleHazard() == SymptomHazard.Low || (behaviorPatient.m_state.m_medicalCondition.GetWorstPossibleHazard() == SymptomHazard.Medium && !behaviorPatient.m_state.m_medicalCondition.AnySymptomNeedsHospitalization());
		}

		/// <summary>
		/// Returns false only when the patient is untreated and the home department has no clinic
		/// working in the current shift. The caller then reports this once and keeps the patient in
		/// bed.
		/// </summary>
		private bool ReleaseFromObservation()
		{
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			if (behaviorPatient.m_state.m_medicalCondition.HasBeenTreated(this.m_entity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue))
			{
				// Player-controlled patients wait in WaitingToBeReleased for the player, and AI
				// patients are discharged at once.
				if (behaviorPatient.GetControlMode() == PatientControlMode.PlayerControl)
				{
					NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_CONTROLLED_HOSPITALIZATION_OVER", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					this.SwitchState(HospitalizationState.WaitingToBeReleased);
				}
				else
				{
					// SendHome also calls ResetHospitalization, but the treatment is already null
					// by then, so the finished stay is recorded only once.
					this.ResetHospitalization();
					this.CheckBedCabinet(true);
					this.m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
					this.m_entity.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);
					this.m_entity.GetComponent<AnimModelComponent>().SetClothingLevel(this.m_entity.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(DressLevel.FULL, true));
					this.SendHome();
					this.StopMonitoring();
					this.SwitchState(HospitalizationState.Leaving);
				}
			}
			else
			{
				// Untreated observation patients go back to a clinic of the department they belong
				// to. Day and night shifts each need their own working clinic.
				Department departmentOfType = MapScriptInterface.Instance.GetDepartmentOfType(this.m_entity.GetComponent<BehaviorPatient>().BelongsToDepartment());
				if (DayTime.Instance.GetShift() == Shift.DAY && !departmentOfType.HasWorkingClinic())
				{
					return false;
				}
				if (DayTime.Instance.GetShift() == Shift.NIGHT && !departmentOfType.HasWorkingNightClinic())
				{
					return false;
				}
				// The department change comes before the bed is released and the patient walks to
				// the waiting room, and the state drops to Idle so Update no longer dispatches
				// hospital logic.
				behaviorPatient.ChangeDepartment(departmentOfType, false, false, HospitalizationLevel.NONE);
				this.ResetHospitalization();
				this.CheckBedCabinet(true);
				this.ClearBed();
				this.m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
				this.m_entity.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);
				this.m_entity.GetComponent<AnimModelComponent>().SetClothingLevel(this.m_entity.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(DressLevel.FULL, true));
				this.SwitchState(HospitalizationState.Idle);
				this.m_entity.GetComponent<BehaviorPatient>().GoToWaitingRoom();
			}
			return true;
		}

		/// <summary>
		/// True while either a collapse symptom or a collapse procedure is pending on
		/// BehaviorPatient. SwitchState uses it to decide on the unconditional log.
		/// </summary>
		private bool WillCollapse()
		{
			return this.m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseSymptom != null || this.m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseProcedure != null;
		}

		/// <summary>
		/// Clears the daily meal, medicine and doctor's-rounds flags. InBed calls it on every frame
		/// outside staff hours.
		/// </summary>
		public void ResetFlags()
		{
			this.m_state.m_lunchReady = false;
			this.m_state.m_lunchEaten = false;
			this.m_state.m_medicineReceived = false;
			this.m_state.m_finishedDoctorsRounds = false;
		}

		/// <summary>
		/// When the procedure component reports no hospitalization level, a planned hospitalization
		/// at the head of the queue is promoted to an active treatment. Otherwise the stay is
		/// dismantled and BehaviorPatient is set back to Idle.
		/// </summary>
		private void DEBUG_HackfixInvalidHospitalization()
		{
			if (this.m_entity.GetComponent<ProcedureComponent>().GetCurrentospitalizationLevel() == HospitalizationLevel.NONE)
			{
				this.m_entity.LogError("Patient was hospitalized without any treatment in procedures! RESET!");
				ProcedureComponent procedureComponent = this.m_entity.GetComponent<ProcedureComponent>();
				if (procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count > 0 && procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry.TreatmentType == TreatmentType.HOSPITALIZATION)
				{
					// Only the first planned entry is promoted, and it is removed from the planned
					// list so it is not scheduled a second time.
					procedureComponent.m_state.m_procedureQueue.m_activeTreatmentStates.Add(new TreatmentState
					{
						m_treatment = procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry
					});
					procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.RemoveAt(0);
					return;
				}
				this.CheckBedCabinet(true);
				this.m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
				this.ResetHospitalization();
				// Written straight into BehaviorPatient's state, without its own switch method, so
				// the two components agree again on the next Update.
				this.m_entity.GetComponent<BehaviorPatient>().m_state.m_patientState = PatientState.Idle;
			}
		}

		/// <summary>
		/// Records the stay with the elapsed time converted to in-game hours, then clears the
		/// treatment. Elapsed time is not cleared here. Update clears it once the clock is paused
		/// and the treatment is null.
		/// </summary>
		private void ResetHospitalization()
		{
			if (this.m_state.m_hospitalizationTreatment != null)
			{
				this.m_entity.GetComponent<ProcedureComponent>().AddFinishedHospitalization(this.m_state.m_hospitalizationTreatment.Entry, DayTime.Instance.RealTimeSecondsToIngameTimeHours(this.m_state.m_elapsedHospitalizationTime));
			}
			this.m_state.m_hospitalizationTreatment = null;
			if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
			{
				this.m_entity.Log("Character " + this.m_entity.Name + " hospitalization treatment reset.");
			}
		}

		/// <summary>
		/// Returns true when it took a step or changed state, and false when nothing could start,
		/// which lets InBed fall back to CheckNeeds. The checks are strictly ordered: death, end of
		/// stay, doctor, diagnosis, treatments, diagnostics, placement, preemptive examinations,
		/// then AI or player-controlled follow-ups.
		/// </summary>
		private bool SelectNextStep(float deltaTime)
		{
			ProcedureComponent procedureComponent = this.m_entity.GetComponent<ProcedureComponent>();
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
			if (behaviorPatient.m_state.m_deathTriggered)
			{
				this.CheckBedCabinet(true);
				this.m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
				this.Die();
				return true;
			}
			if (this.IsHospitalizationOver())
			{
				return true;
			}
			// A doctor is replaced when none is set or when the assigned doctor works a different
			// shift from the current one. A doctor still pointing at this patient is unhooked
			// first.
			if (behaviorPatient.m_state.m_doctor == null || behaviorPatient.m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_shift != DayTime.Instance.GetShift())
			{
				if (behaviorPatient.m_state.m_doctor != null && behaviorPatient.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient == this.m_entity)
				{
					behaviorPatient.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
				}
				this.m_entity.GetComponent<BehaviorPatient>().SetDoctor(null);
				this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctorAssignedByPlayer = false;
				this.ReserveDoctor(this.GetHospitalizationTreatment());
				if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor == null)
				{
					return false;
				}
			}
			// A doctor without the role the stay needs (checked in CheckDoctorRole) is swapped. If
			// no replacement is found, the player is notified and the step fails.
			if (behaviorPatient.m_state.m_doctor != null && !this.CheckDoctorRole(this.GetHospitalizationTreatment()))
			{
				this.m_entity.GetComponent<BehaviorPatient>().SetDoctor(null);
				this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctorAssignedByPlayer = false;
				this.ReserveDoctor(this.GetHospitalizationTreatment());
				if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor == null)
				{
					NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_NO_AVAILABLE_DOCTOR", StringTable.GetInstance().GetLocalizedText(this.m_entity.GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData.m_departmentType.Entry), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					return false;
				}
			}
			if (behaviorPatient.GetControlMode() == PatientControlMode.AI)
			{
				this.TryToDiagnose();
			}
			// AI patients with a known high hazard get their treatments planned again on every
			// step, ahead of the queue checks below.
			if (behaviorPatient.GetWorstKnownHazard() == SymptomHazard.High && behaviorPatient.GetControlMode() == PatientControlMode.AI)
			{
				procedureComponent.PlanAllTreatments(behaviorPatient.m_state.m_medicalCondition, true, true);
			}
			// A non-hospitalization treatment at the head of the queue takes over the whole step.
			// Examinations are not considered until it is started or removed.
			if (procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count > 0 && procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry.TreatmentType != TreatmentType.HOSPITALIZATION)
			{
				return this.TryToStartScheduledTreatment(deltaTime);
			}
			// For undiagnosed AI patients with nothing planned, diagnostics are scheduled but may
			// yield to others. Example: a normal-ward patient with Medium hazard returns false
			// while the department has any critical patient. A trauma patient yields only to
			// critical trauma patients, and only when it has no critical hidden symptom.
			if (procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.Count == 0 && behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null && behaviorPatient.GetControlMode() == PatientControlMode.AI)
			{
				if (behaviorPatient.GetWorstKnownHazard() != SymptomHazard.High && this.m_state.m_hospitalizationTreatment.Entry != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA") && this.m_state.m_hospitalizationTreatment.Entry != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION") && behaviorPatient.GetDepartment().HasAnyCriticalPatients())
				{
					return false;
				}
				if (behaviorPatient.GetWorstKnownHazard() != SymptomHazard.High && this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA") && behaviorPatient.GetDepartment().HasAnyCriticalTraumaPatients() && !behaviorPatient.m_state.m_medicalCondition.HasCriticalHiddenSymptom())
				{
					return false;
				}
				if (behaviorPatient.GetWorstKnownHazard() != SymptomHazard.High && this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION") && behaviorPatient.GetDepartment().HasAnyCriticalObservationPatients() && !behaviorPatient.m_state.m_medicalCondition.HasCriticalHiddenSymptom())
				{
					return false;
				}
				if (behaviorPatient.TryToScheduleExamination(false))
				{
					return true;
				}
			}
			if (procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.Count > 0)
			{
				return this.TryToStartScheduledExamination(deltaTime);
			}
			// AI patients in their room, other than ICU, may be moved to another department or
			// stay level before anything else is planned.
			if (behaviorPatient.GetControlMode() == PatientControlMode.AI && !this.m_state.m_oustideRoom && this.m_state.m_hospitalizationTreatment.Entry != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU") && this.CheckPatientPlacement())
			{
				return true;
			}
			// The flag is set before planning, so preemptive examinations are planned at most once
			// while it stays set, even if planning adds nothing.
			if (!this.m_state.m_preemptiveExaminatioPlanned && behaviorPatient.GetControlMode() == PatientControlMode.AI)
			{
				if (behaviorPatient.GetWorstKnownHazard() != SymptomHazard.High && this.m_state.m_hospitalizationTreatment.Entry != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA") && behaviorPatient.GetDepartment().HasAnyCriticalPatients())
				{
					return false;
				}
				this.m_state.m_preemptiveExaminatioPlanned = true;
				Room roomAt = MapScriptInterface.Instance.GetRoomAt(this.m_entity.GetComponent<WalkComponent>());
				procedureComponent.PlanPreemptiveExaminationsForMedicalCondition(behaviorPatient.m_state.m_medicalCondition, behaviorPatient.m_state.m_department.GetEntity(), roomAt, false);
			}
			if (behaviorPatient.GetControlMode() == PatientControlMode.AI && !this.m_state.m_oustideRoom)
			{
				if (this.DoctorPlannedTreatment())
				{
					return true;
				}
				// The unclear-department notice waits half an in-game hour in the state and then
				// sets a flag that InBed turns into UnclearDiagnose on its next frame.
				if (!this.m_state.m_unclearDepartmentReported && behaviorPatient.DepartmentIsUnclear() && this.m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
				{
					NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_UNCLEAR_DEPARTMENT_PATCH_1_1", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					this.m_state.m_unclearDepartmentReported = true;
				}
				if (behaviorPatient.HasBeenTreated())
				{
					this.CheckVisitor();
				}
				return false;
			}
			else
			{
				// A patient who is outside the room with nothing left to start is carried back to
				// their bed.
				if (this.m_state.m_oustideRoom)
				{
					this.SendBackToRoom();
					return true;
				}
				// AI patients waiting on lab results release the doctor so the doctor can attend
				// to others meanwhile.
				if (procedureComponent.m_state.m_procedureQueue.m_labProcedures.Count > 0 && behaviorPatient.GetControlMode() == PatientControlMode.AI)
				{
					if (behaviorPatient.m_state.m_doctor != null)
					{
						behaviorPatient.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
					}
					return false;
				}
				// For player-controlled patients, a hospitalization at the head of the queue is
				// applied here. The ICU flag comes from the current treatment's level.
				if (behaviorPatient.GetControlMode() != PatientControlMode.AI && procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count > 0 && procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry.TreatmentType == TreatmentType.HOSPITALIZATION)
				{
					this.CheckHospitalizationPlace(this.m_state.m_hospitalizationTreatment.Entry.Procedure.HospitalizationLevel == HospitalizationLevel.ICU, false);
					return true;
				}
				if (behaviorPatient.HasBeenTreated())
				{
					this.CheckVisitor();
				}
				// The waiting-for-player notification is sent once per waiting period.
				// m_waitingForPlayer stays set until a treatment or examination actually starts
				// and clears it.
				if (behaviorPatient.GetControlMode() != PatientControlMode.AI && !behaviorPatient.m_state.m_waitingForPlayer)
				{
					if (!behaviorPatient.HasBeenTreated())
					{
						if (behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null)
						{
							if (procedureComponent.m_state.m_lastProcedureID != null)
							{
								NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_WAITING_FOR_PLAYER_DIAGNOSIS", StringTable.GetInstance().GetLocalizedText(procedureComponent.m_state.m_lastProcedureID, new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
							}
							else
							{
								NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_WAITING_FOR_PLAYER_DIAGNOSIS", StringTable.GetInstance().GetLocalizedText("STABILIZATION_TEXT", new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
							}
						}
						else if (procedureComponent.m_state.m_lastProcedureID != null)
						{
							NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_WAITING_FOR_PLAYER_TREATMENT", StringTable.GetInstance().GetLocalizedText(procedureComponent.m_state.m_lastProcedureID, new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
						}
						else
						{
							NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_WAITING_FOR_PLAYER_DIAGNOSIS", StringTable.GetInstance().GetLocalizedText("STABILIZATION_TEXT", new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
						}
						this.m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_WAITING", -1f);
					}
					else if (procedureComponent.m_state.m_lastProcedureID != null)
					{
						NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_WAITING_FOR_PLAYER", StringTable.GetInstance().GetLocalizedText(procedureComponent.m_state.m_lastProcedureID, new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					}
					behaviorPatient.m_state.m_waitingForPlayer = true;
				}
				else if (behaviorPatient.m_state.m_waitingForPlayer && behaviorPatient.m_state.m_sentHome)
				{
					this.CheckBedCabinet(true);
					this.m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
					this.m_entity.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);
					this.m_entity.GetComponent<AnimModelComponent>().SetClothingLevel(this.m_entity.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(DressLevel.FULL, true));
					behaviorPatient.Leave(false, false, false);
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Priorities: a ready meal goes first. Nothing else happens until the sleep time has
		/// passed. Mobile patients then try needs and then free time, while bedridden ones may
		/// relieve the bladder or take lying free time.
		/// </summary>
		private void CheckNeeds()
		{
			if (this.m_state.m_lunchReady && !this.m_state.m_lunchEaten)
			{
				this.m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_FOOD", -1f);
				this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
				this.SwitchState(HospitalizationState.Eating);
				return;
			}
			if (this.m_state.m_timeInState > this.m_state.m_sleepTime)
			{
				this.m_entity.GetComponent<SpeechComponent>().HideBubble();
				if (this.IsAllowedToWalk())
				{
					if (this.m_entity.GetComponent<BehaviorPatient>().CheckNeeds(AccessRights.PATIENT))
					{
						this.GetCovered(LyingState.UNCOVERED);
						this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
						this.SwitchState(HospitalizationState.FulfillingNeeds);
						return;
					}
					// Free time needs hazard below High and 15 s in the state. After waking from
					// Sleeping the sleep time is only 1 to 4 s, so this check is what holds free
					// time back.
					if (this.m_entity.GetComponent<BehaviorPatient>().GetWorstKnownHazard() < SymptomHazard.High && this.m_state.m_timeInState > 15f)
					{
						GameDBProcedure freeTimeProcedure = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_HOSPITALZED_FREE_TIME");
						if (this.m_entity.GetComponent<ProcedureComponent>().GetProcedureAvailabilty(freeTimeProcedure, this.m_entity, this.m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), AccessRights.PATIENT, EquipmentListRules.ONLY_FREE) == ProcedureSceneAvailability.AVAILABLE && !SettingsManager.Instance.m_debugSettings.m_disableFreeTime.m_value)
						{
							this.GetCovered(LyingState.UNCOVERED);
							this.m_entity.GetComponent<ProcedureComponent>().StartProcedure(freeTimeProcedure, this.m_entity, this.m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), AccessRights.PATIENT, EquipmentListRules.ONLY_FREE);
							this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
							this.SwitchState(HospitalizationState.FillingFreeTime);
							return;
						}
						// Without an available free-time procedure, a new sleep time is drawn and
						// InBed is re-entered. This resets m_timeInState, so the next attempt
						// comes 25 to 44 s later.
						this.m_state.m_sleepTime = UnityEngine.Random.Range(25, 45);
						this.m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_SLEEP", 5f);
						this.SwitchState(HospitalizationState.InBed);
						return;
					}
				}
				else if (this.m_entity.GetComponent<MoodComponent>().GetNeed("NEED_BLADDER").m_currentValue > 80f)
				{
					this.m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_WC", 5f);
					this.m_entity.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.BLADDER_REDUCED, 100f));
					this.m_state.m_sleepTime = UnityEngine.Random.Range(25, 45);
					this.SwitchState(HospitalizationState.InBed);
					return;
				}
				else if (this.m_entity.GetComponent<BehaviorPatient>().GetWorstKnownHazard() < SymptomHazard.High && this.m_state.m_timeInState > 15f)
				{
					GameDBProcedure lyingFreeTimeProcedure = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_HOSPITALZED_LYING_FREE_TIME");
					if (this.m_entity.GetComponent<ProcedureComponent>().GetProcedureAvailabilty(lyingFreeTimeProcedure, this.m_entity, this.m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), AccessRights.PATIENT, EquipmentListRules.ONLY_FREE) == ProcedureSceneAvailability.AVAILABLE && !SettingsManager.Instance.m_debugSettings.m_disableFreeTime.m_value)
					{
						this.m_entity.GetComponent<ProcedureComponent>().StartProcedure(lyingFreeTimeProcedure, this.m_entity, this.m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), AccessRights.PATIENT, EquipmentListRules.ONLY_FREE);
						this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
						this.SwitchState(HospitalizationState.FillingFreeTimeLying);
						return;
					}
					this.m_state.m_sleepTime = UnityEngine.Random.Range(25, 45);
					this.m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_SLEEP", 5f);
					this.SwitchState(HospitalizationState.InBed);
				}
			}
		}

		/// <summary>
		/// Waits for the examination procedure to end. A lab specialist still attached to the
		/// patient is released here so the specialist does not stay bound after the examination.
		/// </summary>
		public void UpdateStateBeingExamined()
		{
			this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
			if (!this.m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_labSpecialist != null)
				{
					this.m_entity.GetComponent<BehaviorPatient>().FreeLabSpecialist();
					this.m_entity.LogWarning("Hospitalized patient freed a lab specialist!");
				}
				this.SwitchState(HospitalizationState.AfterExaminationCheck);
			}
		}

		/// <summary>
		/// After an examination done outside the room, the next procedure is tried from where the
		/// patient is. The patient is carried back only if nothing starts. Inside the room the
		/// patient is re-covered unless lying on an operating table.
		/// </summary>
		private void UpdateStateAfterExaminationCheck(float deltaTime)
		{
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
			{
				this.m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				this.SwitchState(HospitalizationState.WaitingForTransport);
				return;
			}
			if (this.m_state.m_oustideRoom)
			{
				if (!this.SelectNextStep(deltaTime))
				{
					this.SendBackToRoom();
				}
			}
			else
			{
				if (this.m_state.m_bed.GetEntity() != null && !this.m_state.m_bed.GetEntity().HasTag("operating_table"))
				{
					this.GetCovered(LyingState.COVERED);
				}
				this.SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Applies the dress level of the treated symptoms. NONE leaves clothing as it is.
		/// </summary>
		private void UpdateStateBeingTreated()
		{
			this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
			if (!this.m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				DressLevel treatedSymptomDressLevel = this.m_entity.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(DressLevel.FULL, false);
				if (treatedSymptomDressLevel != DressLevel.NONE)
				{
					this.m_entity.GetComponent<AnimModelComponent>().SetClothingLevel(treatedSymptomDressLevel);
				}
				this.SwitchState(HospitalizationState.AfterTreatmentCheck);
			}
		}

		/// <summary>
		/// Mirrors the examination follow-up for treatments: a patient sent away waits for
		/// transport, one outside the room tries the next step or is carried back, and one inside
		/// the room is covered and returns to InBed.
		/// </summary>
		private void UpdateStateAfterTreatmentCheck(float deltaTime)
		{
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
			{
				this.m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				this.SwitchState(HospitalizationState.WaitingForTransport);
				return;
			}
			if (this.m_state.m_oustideRoom)
			{
				if (!this.SelectNextStep(deltaTime))
				{
					this.SendBackToRoom();
				}
			}
			else
			{
				if (this.m_state.m_bed.GetEntity() != null && !this.m_state.m_bed.GetEntity().HasTag("operating_table"))
				{
					this.GetCovered(LyingState.COVERED);
				}
				this.SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// While being carried, the patient is marked as the lying patient of the procedure's room.
		/// Once the stretcher is idle, monitoring restarts at the destination and the examination
		/// begins.
		/// </summary>
		public void UpdateStateBeingTransportedToExamination()
		{
			this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
			this.MarkLyingPatient();
			if (this.m_entity.GetComponent<StretcherComponent>().IsIdle())
			{
				this.m_state.m_waitingForBedReported = false;
				this.GetMonitored();
				this.SwitchState(HospitalizationState.BeingExamined);
			}
		}

		/// <summary>
		/// StabilizationCheck arms or runs ICU and trauma stabilization on every frame of the trip.
		/// On arrival the patient is back in the room, in pajamas and monitored, and goes to
		/// stabilization first if it is still armed.
		/// </summary>
		public void UpdateStateBeingTransportedFromExamination()
		{
			this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
			this.StabilizationCheck();
			if (this.m_entity.GetComponent<StretcherComponent>().IsIdle())
			{
				this.m_state.m_waitingForBedReported = false;
				this.GetMonitored();
				this.ChangeToPajamas();
				this.m_state.m_oustideRoom = false;
				if (this.SafetyStabilizationCheck())
				{
					this.SwitchState(HospitalizationState.WaitingForStabilization);
					return;
				}
				this.SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Ambulance arrivals with a planned procedure other than a prescription or receipt are
		/// carried to a transport point of a room fit for that treatment. Otherwise the normal step
		/// logic runs.
		/// </summary>
		private void UpdateStateDeliveredByAmbulance(float deltaTime)
		{
			ProcedureComponent procedureComponent = this.m_entity.GetComponent<ProcedureComponent>();
			if (procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count > 0 && procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry.TreatmentType != TreatmentType.PRESCRIPTION && procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry.TreatmentType != TreatmentType.RECEIPT)
			{
				Room room = MapScriptInterface.Instance.FindRoomForTreatment(procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry, this.m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), true);
				TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(this.m_entity, this.m_entity, this.m_entity.GetComponent<WalkComponent>().GetCurrentTile(), room, new string[]
				{
					"transport_point"
				}, AccessRights.STAFF, true, null, false);
				// A hospitalization sends the stretcher straight back. Any other treatment keeps
				// the paramedic waiting with the patient, which
				// UpdateStateBeingTransportedToTreatment later releases.
				StretcherUse stretcherUse = (procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry.TreatmentType == TreatmentType.HOSPITALIZATION) ? StretcherUse.RETURN_STRETCHER : StretcherUse.WAIT_WITH_PATIENT_RETURN_STRETCHER;
				if (tileObject != null && this.m_entity.GetComponent<StretcherComponent>().SetDestination(tileObject, LyingState.UNCOVERED, stretcherUse, BedReservation.FREE_BED, null, MovementType.RUNNING, Vehicle.STRETCHER))
				{
					// The transport point becomes m_bed, so arrival is detected by sitting on it.
					this.m_state.m_bed = tileObject;
					this.ReserveDoctor(this.GetHospitalizationTreatment());
					this.SwitchState(HospitalizationState.BeingTransportedFromAmbulance);
				}
				// Reported only once. The timer is reset so the check does not repeat each frame,
				// and the flag blocks further reports until a later transport clears it.
				if (this.m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2f) && !this.m_state.m_waitingForBedReported)
				{
					this.m_state.m_timeInState = 0f;
					NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_LONG_WAIT_FOR_BED", TreatmentPanelController.GetTreatmentName(this.m_state.m_hospitalizationTreatment.Entry, this.m_entity.GetComponent<BehaviorPatient>().GetDepartment()), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					this.m_state.m_waitingForBedReported = true;
					return;
				}
			}
			else
			{
				this.SelectNextStep(deltaTime);
			}
		}

		/// <summary>
		/// Arrival is detected by sitting on m_bed. Until then, if nothing is reserved yet, the
		/// first planned non-hospitalization treatment is reserved and started, and the patient
		/// goes on to the treatment.
		/// </summary>
		public void UpdateStateBeingTransportedFromAmbulance()
		{
			if (this.m_state.m_bed.GetEntity() != null && this.m_entity.GetComponent<WalkComponent>().IsSittingOn(this.m_state.m_bed.GetEntity()))
			{
				this.SwitchState(HospitalizationState.InBed);
				return;
			}
			if (this.m_entity.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript == null)
			{
				ProcedureComponent procedureComponent = this.m_entity.GetComponent<ProcedureComponent>();
				if (procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count == 0)
				{
					return;
				}
				if (procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry.TreatmentType == TreatmentType.HOSPITALIZATION)
				{
					return;
				}
				Room room = MapScriptInterface.Instance.FindRoomForTreatment(procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry, this.m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), true);
				if (this.ReserveSceneForTreatment(room, this.m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry, 0, true))
				{
					this.m_entity.GetComponent<ProcedureComponent>().StartReservedTreatment(this.m_entity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry);
					// Index 0 is passed because the treatment just started is the head of the
					// planned queue.
					this.m_entity.GetComponent<ProcedureComponent>().SwitchToNextTreatment(0);
					this.SwitchState(HospitalizationState.BeingTransportedToTreatment);
				}
			}
		}

		public void UpdateStateBeingTransportedToTreatment()
		{
			this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
			this.MarkLyingPatient();
			// With the paramedic waiting, the patient is handed over once the procedure script is
			// ready. A missing script is logged and the handover happens anyway, so the patient
			// does not stay on the stretcher.
			if (this.m_entity.GetComponent<StretcherComponent>().IsWaitingWithPatient())
			{
				ProcedureComponent procedureComponent = this.m_entity.GetComponent<ProcedureComponent>();
				if (procedureComponent.m_state.m_currentProcedureScript != null && procedureComponent.m_state.m_currentProcedureScript.GetEntity().IsReady())
				{
					this.m_entity.GetComponent<StretcherComponent>().ReleaseMovingCharacter();
					this.m_state.m_waitingForBedReported = false;
					this.GetMonitored();
					this.SwitchState(HospitalizationState.BeingTreated);
				}
				if (procedureComponent.m_state.m_currentProcedureScript == null)
				{
					this.m_entity.LogError("CurrentProcedureScript is null");
					this.m_entity.GetComponent<StretcherComponent>().ReleaseMovingCharacter();
					this.m_state.m_waitingForBedReported = false;
					this.GetMonitored();
					this.SwitchState(HospitalizationState.BeingTreated);
					return;
				}
			}
			else if (this.m_entity.GetComponent<StretcherComponent>().IsIdle())
			{
				// When the stretcher went idle without waiting, only a paramedic is released.
				// Other movers are left as they are.
				if (this.m_entity.GetComponent<StretcherComponent>().m_state.m_movingCharacter != null && this.m_entity.GetComponent<StretcherComponent>().m_state.m_movingCharacter.GetEntity() != null && this.m_entity.GetComponent<StretcherComponent>().m_state.m_movingCharacter.GetEntity().GetComponent<BehaviorParamedic>() != null)
				{
					this.m_entity.GetComponent<StretcherComponent>().ReleaseMovingCharacter();
				}
				this.m_state.m_waitingForBedReported = false;
				this.SwitchState(HospitalizationState.BeingTreated);
			}
		}

		/// <summary>
		/// Same return sequence as after an examination: pajamas, monitoring, back inside the room,
		/// then stabilization or InBed.
		/// </summary>
		public void UpdateStateBeingTransportedFromTreatment()
		{
			this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
			this.StabilizationCheck();
			if (this.m_entity.GetComponent<StretcherComponent>().IsIdle())
			{
				this.ChangeToPajamas();
				this.GetMonitored();
				this.m_state.m_oustideRoom = false;
				this.m_state.m_waitingForBedReported = false;
				if (this.SafetyStabilizationCheck())
				{
					this.SwitchState(HospitalizationState.WaitingForStabilization);
					return;
				}
				this.SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Marks whichever room the patient is in as holding this lying patient on every frame of
		/// the trip, then completes the return like the other back-to-bed states.
		/// </summary>
		public void UpdateStateBeingTransportedBackToRoom()
		{
			this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
			Room roomAt = MapScriptInterface.Instance.GetRoomAt(this.m_entity.GetComponent<WalkComponent>());
			if (roomAt != null)
			{
				roomAt.m_roomPersistentData.m_currentLyingPatient = this.m_entity;
			}
			this.StabilizationCheck();
			if (this.m_entity.GetComponent<StretcherComponent>().IsIdle())
			{
				this.ChangeToPajamas();
				this.GetMonitored();
				this.m_state.m_oustideRoom = false;
				this.m_state.m_waitingForBedReported = false;
				// Returning to a bed in the emergency department sets m_visitedEmergency, which
				// stays set on the persistent state.
				GameDBDepartment emergencyDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
				if (this.m_entity.GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData.m_departmentType.Entry == emergencyDepartment)
				{
					this.m_state.m_visitedEmergency = true;
				}
				if (this.SafetyStabilizationCheck())
				{
					this.SwitchState(HospitalizationState.WaitingForStabilization);
					return;
				}
				this.SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Once the needs procedure ends, the patient walks back to the bed if not already on it.
		/// GoingToBed then covers them and restarts the sleep timer.
		/// </summary>
		private void UpdateStateFulfillingNeeds()
		{
			if (!this.m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				if (!this.m_entity.GetComponent<WalkComponent>().IsSittingOn(this.m_state.m_bed.GetEntity()))
				{
					this.m_entity.GetComponent<WalkComponent>().GoSit(this.m_state.m_bed.GetEntity(), MovementType.WALKING);
					this.SwitchState(HospitalizationState.GoingToBed);
					return;
				}
				this.SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Same return path as FulfillingNeeds, for the walking free-time procedure.
		/// </summary>
		private void UpdateStateFulfillingFreeTime()
		{
			if (!this.m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				if (!this.m_entity.GetComponent<WalkComponent>().IsSittingOn(this.m_state.m_bed.GetEntity()))
				{
					this.m_entity.GetComponent<WalkComponent>().GoSit(this.m_state.m_bed.GetEntity(), MovementType.WALKING);
					this.SwitchState(HospitalizationState.GoingToBed);
					return;
				}
				this.SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// The lying free-time procedure never leaves the bed, so the patient goes straight back to
		/// InBed with a new rest time.
		/// </summary>
		private void UpdateStateFulfillingFreeTimeLying()
		{
			if (!this.m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				this.m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_SLEEP", 5f);
				this.m_state.m_sleepTime = UnityEngine.Random.Range(25, 45);
				this.SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// At night the checks run in this order: sent away, death, unclear department, collapse,
		/// broken room or bed, then a SelectNextStep every 2 s. Any step taken at night earns the
		/// rough-night modifier.
		/// </summary>
		private void UpdateStateSleeping(float deltaTime)
		{
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
			{
				this.m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				this.SwitchState(HospitalizationState.WaitingForTransport);
				return;
			}
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_deathTriggered)
			{
				this.CheckBedCabinet(true);
				this.m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
				this.Die();
				return;
			}
			if (this.m_state.m_unclearDepartmentReported)
			{
				this.SwitchState(HospitalizationState.UnclearDiagnose);
				return;
			}
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseSymptom != null)
			{
				this.m_entity.GetComponent<BehaviorPatient>().SetupCollapseProcedure(false);
			}
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseProcedure != null && this.m_entity.GetComponent<BehaviorPatient>().CanCollapse() && this.TryToCollapseInBed())
			{
				return;
			}
			if (this.IsRoomOrBedBroken())
			{
				return;
			}
			// The wake-up branch runs only on frames where the 2 s counter has not elapsed. A tick
			// that calls SelectNextStep unsuccessfully does not wake the patient; a later tick
			// does.
			if (this.m_nextStepDelay > 2f)
			{
				this.m_nextStepDelay = 0f;
				if (this.SelectNextStep(deltaTime))
				{
					this.m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_ROUGH_NIGHT");
					return;
				}
			}
			else if (DayTime.Instance.IsOpenForStaff())
			{
				// Waking draws a short rest of 1 to 4 s. CheckNeeds therefore runs soon after
				// morning starts, but its 15 s free-time gate still applies.
				this.m_state.m_sleepTime = UnityEngine.Random.Range(1, 5);
				this.SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Eating takes 5 real seconds. It marks lunch eaten, sends HUNGER_REDUCED with 100 and
		/// returns to InBed with a new rest time.
		/// </summary>
		private void UpdateStateEating()
		{
			if (this.m_state.m_timeInState > 5f)
			{
				this.m_state.m_lunchEaten = true;
				this.m_entity.GetComponent<SpeechComponent>().HideBubble();
				this.m_entity.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.HUNGER_REDUCED, 100f));
				this.m_state.m_sleepTime = UnityEngine.Random.Range(25, 45);
				this.SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Passes straight to BeingExamined, which waits on the procedure component.
		/// </summary>
		private void UpdateStateInterrupted()
		{
			this.SwitchState(HospitalizationState.BeingExamined);
		}

		/// <summary>
		/// Cleared by new examinations being planned or a diagnosis appearing. After half an
		/// in-game hour the patient is marked to be taken away, and the next frame takes the branch
		/// for patients being sent away.
		/// </summary>
		private void UpdateStateBlockedByAmbiguousResults()
		{
			if (this.m_entity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminationStates.Count > 0)
			{
				this.m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_ambiguous = false;
				this.SwitchState(HospitalizationState.InBed);
				return;
			}
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
			{
				this.m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				this.SwitchState(HospitalizationState.WaitingForTransport);
				return;
			}
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
			{
				this.m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_ambiguous = false;
				this.SwitchState(HospitalizationState.InBed);
				return;
			}
			if (this.m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
			{
				this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
				NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_NO_TREATMENT_TAKEN_AWAY", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
			}
		}

		/// <summary>
		/// Leaves the block as soon as the first listed treatment of the diagnosed main symptom
		/// becomes available. Otherwise the patient is sent away after half an in-game hour.
		/// </summary>
		private void UpdateStateBlockedByNoTreatment()
		{
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
			{
				this.m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				this.SwitchState(HospitalizationState.WaitingForTransport);
				return;
			}
			ProcedureComponent procedureComponent = this.m_entity.GetComponent<ProcedureComponent>();
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			if (behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
			{
				GameDBSymptom mainSymptom = behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.GetMainSymptom();
				GameDBTreatment treatment = mainSymptom.Treatments[0];
				if (ProcedureScene.IsProcedureAvailable(procedureComponent.m_treatmentAvailability[treatment]))
				{
					this.SwitchState(HospitalizationState.InBed);
					return;
				}
			}
			if (this.m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
			{
				this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
				NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_NO_TREATMENT_TAKEN_AWAY", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
			}
		}

		/// <summary>
		/// Used by StartAsCollapsed. It ends when the collapse procedure finishes.
		/// </summary>
		private void UpdateStateCollapsing()
		{
			if (!this.m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				this.SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Entered from TryToCollapseInBed and ended the same way.
		/// </summary>
		private void UpdateStateCollapsingInBed()
		{
			if (!this.m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				this.SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Once no collapse symptom is active, a higher collapse count raises the hospital-wide
		/// survived-collapses record, and statistics and insurance objectives are refreshed
		/// immediately.
		/// </summary>
		public void CheckSurvivedCollapseCount()
		{
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			if (!behaviorPatient.m_state.m_medicalCondition.HasActiveCollapseSymptom())
			{
				if (behaviorPatient.m_state.m_collapseCount > InsuranceManager.Instance.m_state.m_maxSurvivedCollapses)
				{
					InsuranceManager.Instance.m_state.m_maxSurvivedCollapses = behaviorPatient.m_state.m_collapseCount;
				}
				Hospital.Instance.UpdateCurrentStatistics();
				InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);
			}
		}

		private void UpdateStateWaitingForStabilization()
		{
			// A patient sent away is released only when no procedure is running, so a
			// stabilization in progress is not cut short.
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway && !this.m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				this.m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				this.SwitchState(HospitalizationState.WaitingForTransport);
				return;
			}
			// With no flag involved, this notice repeats every two in-game hours because the timer
			// is reset each time it fires.
			if (this.m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2f))
			{
				this.m_state.m_timeInState = 0f;
				NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_LONG_WAIT_FOR_TREATMENT", StringTable.GetInstance().GetLocalizedText("STABILIZATION_TEXT", new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
			}
			// Both checks run in the same frame. When both call SwitchState, the later call
			// decides the state.
			if (!this.SafetyStabilizationCheck())
			{
				this.SwitchState(HospitalizationState.InBed);
			}
			if (this.StabilizationProcedureCheck())
			{
				this.SwitchState(HospitalizationState.BeingStabilized);
			}
		}

		private void UpdateStateBeingStabilized()
		{
			if (!this.m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				this.SwitchState(HospitalizationState.InBed);
			}
		}

		/// <summary>
		/// Waits for any free external ambulance. The bed is released before the ambulance is told
		/// to collect the patient, which is why TranspotedAway does not release it.
		/// </summary>
		private void UpdateStateWaitingForTransport()
		{
			Ambulance freeExternalAmbulance = AmbulanceManager.Instance.GetFreeExternalAmbulance();
			if (freeExternalAmbulance != null)
			{
				this.ClearBed();
				this.m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle", this.m_entity.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(), true);
				this.m_entity.GetComponent<SpeechComponent>().HideBubble();
				freeExternalAmbulance.m_state.m_patient = this.m_entity;
				this.SwitchState(HospitalizationState.TransportedAway);
			}
		}

		/// <summary>
		/// Death and collapse are still handled while awaiting release. New plans return the
		/// patient to InBed with an unhappiness modifier, and an AI-controlled or sent-home patient
		/// is discharged. Both outcomes can occur in the same frame.
		/// </summary>
		private void UpdateStateWaitinToBeReleased()
		{
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_deathTriggered)
			{
				this.CheckBedCabinet(true);
				this.m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
				this.Die();
				return;
			}
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseSymptom != null)
			{
				this.m_entity.GetComponent<BehaviorPatient>().SetupCollapseProcedure(false);
			}
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseProcedure != null && this.m_entity.GetComponent<BehaviorPatient>().CanCollapse() && this.TryToCollapseInBed())
			{
				return;
			}
			if (!this.IsNothingPlanned())
			{
				this.m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_UNRELEASED");
				this.SwitchState(HospitalizationState.InBed);
			}
			if (this.m_entity.GetComponent<BehaviorPatient>().GetControlMode() == PatientControlMode.AI || this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentHome)
			{
				this.m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_GOING_HOME");
				this.SendHome();
				this.SwitchState(HospitalizationState.Leaving);
			}
		}

		/// <summary>
		/// After half an in-game hour with the bed still invalid, another bed is sought in the
		/// current room. If none is possible the patient is taken away.
		/// </summary>
		private void UpdateStateWaitingForBedFix()
		{
			if (!this.IsPatientBedBroken())
			{
				this.SwitchState(HospitalizationState.InBed);
				return;
			}
			if (this.m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
			{
				if (this.FreeDepartmentBedCheck(RoomBedCheck.CURRENT_ROOM))
				{
					return;
				}
				NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_HOSPITALIZED_PATIENT_BROKEN_BED_TAKEN_AWAY", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
				this.m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
				this.SwitchState(HospitalizationState.WaitingForTransport);
			}
		}

		/// <summary>
		/// Same as the bed wait, but the search covers any room of the department, because this
		/// room itself is unusable.
		/// </summary>
		private void UpdateStateWaitingForRoomFix()
		{
			if (!this.IsPatientRoomBroken())
			{
				this.SwitchState(HospitalizationState.InBed);
				return;
			}
			if (this.m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
			{
				if (this.FreeDepartmentBedCheck(RoomBedCheck.ANY_ROOM))
				{
					return;
				}
				NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_HOSPITALIZED_PATIENT_NO_ROOM_TAKEN_AWAY", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
				this.m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
				this.SwitchState(HospitalizationState.WaitingForTransport);
			}
		}

		/// <summary>
		/// Marks the patient dead before assigning the first free external ambulance.
		/// </summary>
		private void UpdateStateDeadWaitingForTransport()
		{
			this.DeadPatientCheck();
			Ambulance freeExternalAmbulance = AmbulanceManager.Instance.GetFreeExternalAmbulance();
			if (freeExternalAmbulance != null)
			{
				freeExternalAmbulance.m_state.m_patient = this.m_entity;
				this.SwitchState(HospitalizationState.AlmostDeadTransportedAway);
			}
		}

		private void UpdateStateDeadTransportedAway()
		{
		}

		/// <summary>
		/// A trauma stay accepts a doctor with the surgery role. Any stay accepts one with the
		/// examination-and-treatment role. A pointer that resolves to no entity fails the check.
		/// </summary>
		public bool CheckDoctorRole(GameDBTreatment hospitalizationTreatment)
		{
			Entity doctor = this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity();
			if (doctor != null)
			{
				GameDBEmployeeRole examTreatmentRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_EXM_TRT");
				if (hospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA") && doctor.GetComponent<EmployeeComponent>().HasRole(Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY")))
				{
					return true;
				}
				if (doctor.GetComponent<EmployeeComponent>().HasRole(Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_EXM_TRT")))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Searches only when no doctor entity is assigned. Trauma stays look for surgery-role
		/// doctors and all others for examination-and-treatment doctors. The search is first made
		/// with the boolean argument true and repeated with false if it finds nobody.
		/// </summary>
		public void ReserveDoctor(GameDBTreatment hospitalizationTreatment)
		{
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() == null)
			{
				GameDBEmployeeRole role = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_EXM_TRT");
				if (hospitalizationTreatment != null && hospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
				{
					role = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY");
				}
				List<EntityIDPointer<Entity>> onCallDoctors = MapScriptInterface.Instance.FindDoctorsAssignedToARoomType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"), this.m_entity, true, this.m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), role, 2);
				if (onCallDoctors.Count > 0)
				{
					// Picks uniformly among the doctors returned, since the int Random.Range
					// excludes Count.
					this.m_entity.GetComponent<BehaviorPatient>().SetDoctor(onCallDoctors[UnityEngine.Random.Range(0, onCallDoctors.Count)].GetEntity());
				}
				if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor == null)
				{
					onCallDoctors = MapScriptInterface.Instance.FindDoctorsAssignedToARoomType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"), this.m_entity, false, this.m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), role, 2);
					if (onCallDoctors.Count > 0)
					{
						this.m_entity.GetComponent<BehaviorPatient>().SetDoctor(onCallDoctors[UnityEngine.Random.Range(0, onCallDoctors.Count)].GetEntity());
					}
				}
				if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor == null)
				{
					this.m_entity.LogWarning("No doctor available for hospitalized patient at all!");
				}
			}
		}

		/// <summary>
		/// Diagnoses only undiagnosed patients not under player control who already have a doctor,
		/// using the department's certainty threshold.
		/// </summary>
		public void TryToDiagnose()
		{
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			if (behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null && behaviorPatient.GetControlMode() != PatientControlMode.PlayerControl && this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() != null)
			{
				behaviorPatient.Diagnose(behaviorPatient.GetDepartment().m_departmentPersistentData.m_thresholdOfCertainty, false);
			}
		}

		/// <summary>
		/// Returns true when a treatment started or transport to one began. Two passes run over the
		/// queue: the first only matches the treatment whose scene is already reserved, and the
		/// second tries to reserve a new one. The previous entry is marked skipped whenever a later
		/// one starts.
		/// </summary>
		public bool TryToStartScheduledTreatment(float deltaTime)
		{
			ProcedureComponent procedureComponent = this.m_entity.GetComponent<ProcedureComponent>();
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			this.CheckReservedTreatment();
			// Every planned treatment ages on each call, not only the one being tried. These wait
			// times drive the skip rule at the end of the loop.
			foreach (PlannedTreatmentState plannedTreatmentState in procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates)
			{
				plannedTreatmentState.m_waitTime += deltaTime;
			}
			foreach (ProcedureEvaluation procedureEvaluation in new ProcedureEvaluation[]
			{
				ProcedureEvaluation.Reserved,
				ProcedureEvaluation.Unreserved
			})
			{
				int treatmentIndex = -1;
				foreach (PlannedTreatmentState plannedTreatment in procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates)
				{
					GameDBTreatment gameDBTreatment = plannedTreatment.m_treatment.Entry;
					treatmentIndex++;
					// Prescriptions, receipts and hospitalizations need no scene reservation. They
					// take the doctor branch further down.
					if (gameDBTreatment.TreatmentType != TreatmentType.PRESCRIPTION && gameDBTreatment.TreatmentType != TreatmentType.RECEIPT && gameDBTreatment.TreatmentType != TreatmentType.HOSPITALIZATION)
					{
						// A procedure with a detached department is booked there, not in the
						// patient's own. Surgery for an ICU patient is booked in the department of
						// the diagnosed condition.
						Department department = (gameDBTreatment.Procedure.DetachedDepartmentRef == null) ? behaviorPatient.GetDepartment() : MapScriptInterface.Instance.GetDepartmentOfType(gameDBTreatment.Procedure.DetachedDepartmentRef.Entry);
						if (gameDBTreatment.TreatmentType == TreatmentType.SURGERY && behaviorPatient.GetDepartment().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
						{
							department = MapScriptInterface.Instance.GetDepartmentOfType(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DepartmentRef.Entry);
						}
						if (department != null)
						{
							// Surgery waits while a higher forced priority is waiting, or while
							// another patient has critical surgery and this one does not. The
							// continue skips the wait-time check, so the loop moves straight to
							// the next entry.
							if (gameDBTreatment.TreatmentType == TreatmentType.SURGERY && (department.GetHighestForcedSurgeryPriority() != this.m_state.m_forcedSurgeryPriority || this.m_state.m_forcedSurgeryPriority <= 0))
							{
								bool higherPriorityWaiting = department.GetHighestForcedSurgeryPriority() > this.m_state.m_forcedSurgeryPriority;
								bool criticalSurgeryWaiting = !behaviorPatient.HasCriticalSurgeryPlanned() && behaviorPatient.GetDepartment().HasAnyCriticalSurgeryScheduled();
								if (higherPriorityWaiting || criticalSurgeryWaiting)
								{
									this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.WAITING_FOR_CRITICAL_PATIENTS;
									procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[treatmentIndex].m_reservationStatus = this.m_state.m_procedureReservationStatus;
									continue;
								}
							}
							WalkComponent walkComponent = this.m_entity.GetComponent<WalkComponent>();
							Room roomAt = MapScriptInterface.Instance.GetRoomAt(walkComponent.GetCurrentTile(), walkComponent.GetFloorIndex());
							// The current room is offered only if it can host the treatment. Null
							// lets the reservation choose a room.
							Room room = MapScriptInterface.Instance.IsRoomValidForTreatment(roomAt, gameDBTreatment) ? roomAt : null;
							bool sceneReserved;
							// The reserved pass accepts only a reservation already held for this
							// exact treatment. The unreserved pass tries the department and then
							// the fallback lab department.
							if (procedureEvaluation == ProcedureEvaluation.Reserved)
							{
								sceneReserved = (procedureComponent.m_state.m_reservedProcedureScript.GetEntity() != null && procedureComponent.m_state.m_reservedProcedureScript.GetEntity().m_stateData.m_treatment.Entry == gameDBTreatment);
							}
							else
							{
								sceneReserved = (procedureComponent.m_state.m_reservedProcedureScript.GetEntity() == null && this.ReserveSceneForTreatment(room, department, gameDBTreatment, treatmentIndex, treatmentIndex == 0));
								if (!sceneReserved && gameDBTreatment.Procedure.FallbackLabDepartmentRef != null)
								{
									Department departmentOfType = MapScriptInterface.Instance.GetDepartmentOfType(gameDBTreatment.Procedure.FallbackLabDepartmentRef.Entry);
									sceneReserved = (procedureComponent.m_state.m_reservedProcedureScript.GetEntity() == null && this.ReserveSceneForTreatment(room, departmentOfType, gameDBTreatment, treatmentIndex, treatmentIndex == 0));
								}
							}
							if (sceneReserved)
							{
								// A scene in the room the patient is already in starts immediately
								// with no transport.
								if (room == MapScriptInterface.Instance.GetRoomAt(walkComponent))
								{
									procedureComponent.StartReservedTreatment(gameDBTreatment);
									this.m_entity.GetComponent<SpeechComponent>().HideBubble();
									behaviorPatient.m_state.m_waitingForPlayer = false;
									procedureComponent.SwitchToNextTreatment(treatmentIndex);
									if (treatmentIndex > 0)
									{
										procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[treatmentIndex - 1].m_skipped = true;
									}
									this.SwitchState(HospitalizationState.BeingTreated);
									return true;
								}
								// Otherwise the patient is carried to the scene's transport point
								// and marked outside the room so that the after-treatment check
								// brings them back.
								if (this.GetTransportedToProcedure())
								{
									procedureComponent.StartReservedTreatment(gameDBTreatment);
									this.m_entity.GetComponent<SpeechComponent>().HideBubble();
									behaviorPatient.m_state.m_waitingForPlayer = false;
									this.m_entity.GetComponent<ProcedureComponent>().SwitchToNextTreatment(treatmentIndex);
									if (treatmentIndex > 0)
									{
										procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[treatmentIndex - 1].m_skipped = true;
									}
									this.m_state.m_oustideRoom = true;
									this.SwitchState(HospitalizationState.BeingTransportedToTreatment);
									return true;
								}
								// A reserved scene that no transport can reach yet records a
								// transport wait, split between surgery and other treatments, with
								// a repeating 2 h notice.
								this.m_state.m_procedureReservationStatus = ((gameDBTreatment.TreatmentType == TreatmentType.SURGERY) ? ProcedureReservationStatus.WAITING_FOR_TRANSPORT_SURG : ProcedureReservationStatus.WAITING_FOR_TRANSPORT_TRT);
								procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[treatmentIndex].m_reservationStatus = this.m_state.m_procedureReservationStatus;
								if (this.m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2f))
								{
									this.m_state.m_timeInState = 0f;
									NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_LONG_WAIT_FOR_TRANSPORT", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
								}
							}
							else if (this.m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2f) && !this.m_state.m_waitingForBedReported)
							{
								this.m_state.m_timeInState = 0f;
								this.m_state.m_waitingForBedReported = true;
								NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_LONG_WAIT_FOR_TREATMENT", StringTable.GetInstance().GetLocalizedText(gameDBTreatment.DatabaseID.ToString(), new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
							}
						}
						else
						{
							NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_NO_TREATMENT", StringTable.GetInstance().GetLocalizedText(gameDBTreatment.DatabaseID.ToString(), new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
						}
					}
					else
					{
						// The doctor branch ends the whole method with false when no doctor can be
						// found.
						if (behaviorPatient.m_state.m_doctor == null)
						{
							this.ReserveDoctor(this.GetHospitalizationTreatment());
						}
						if (behaviorPatient.m_state.m_doctor == null)
						{
							return false;
						}
						if (!this.m_state.m_oustideRoom && behaviorPatient.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().IsFree())
						{
							// Observation stays only use equipment that is free. Other stays may
							// use any equipment.
							EquipmentListRules equipmentRules = (this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION")) ? EquipmentListRules.ONLY_FREE : EquipmentListRules.ANY;
							if (behaviorPatient.TryToStartScheduledTreatment(equipmentRules, treatmentIndex))
							{
								if (treatmentIndex > 0)
								{
									procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[treatmentIndex - 1].m_skipped = true;
								}
								behaviorPatient.m_state.m_waitingForPlayer = false;
								this.SwitchState(HospitalizationState.BeingTreated);
								return true;
							}
						}
						else
						{
							procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[treatmentIndex].m_reservationStatus = ProcedureReservationStatus.WAITING_FOR_STAFF_TRT;
						}
					}
					// The loop goes on to the next entry only when this one has waited at least
					// the skip time. Example: queue [A, B] with skip time 2 h; if A has waited 3 h
					// and cannot start, B is tried and, if it starts, A is marked skipped. If A
					// has waited 1 h, the pass stops at A.
					if (plannedTreatment.m_waitTime < DayTime.Instance.IngameTimeHoursToRealTimeSeconds(Database.Instance.GetEntry<GameDBTweakableFloat>("PROCEDURE_SKIP_TIME_HOURS").Value))
					{
						break;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Same two-pass structure as treatments, over planned examinations. Observation-type
		/// examinations are never started here and only take part in the skip check.
		/// </summary>
		public bool TryToStartScheduledExamination(float deltaTime)
		{
			ProcedureComponent procedureComponent = this.m_entity.GetComponent<ProcedureComponent>();
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			this.CheckReservedExamination();
			foreach (PlannedExaminationState plannedExaminationState in procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates)
			{
				plannedExaminationState.m_waitTime += deltaTime;
			}
			foreach (ProcedureEvaluation procedureEvaluation in new ProcedureEvaluation[]
			{
				ProcedureEvaluation.Reserved,
				ProcedureEvaluation.Unreserved
			})
			{
				int examinationIndex = -1;
				foreach (PlannedExaminationState plannedExamination in procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates)
				{
					examinationIndex++;
					GameDBExamination gameDBExamination = plannedExamination.m_examination.Entry;
					if (gameDBExamination.ExaminationType != ExaminationType.OBSERVATION)
					{
						WalkComponent walkComponent = this.m_entity.GetComponent<WalkComponent>();
						bool sceneReserved = procedureEvaluation == ProcedureEvaluation.Reserved && procedureComponent.m_state.m_reservedProcedureScript.GetEntity() != null && procedureComponent.m_state.m_reservedProcedureScript.GetEntity().m_stateData.m_examination.Entry == gameDBExamination;
						Room roomAt = MapScriptInterface.Instance.GetRoomAt(walkComponent.GetCurrentTile(), walkComponent.GetFloorIndex());
						Room room = MapScriptInterface.Instance.IsRoomValidForExamination(roomAt, gameDBExamination) ? roomAt : null;
						// Only the unreserved pass makes new reservations. The department choice
						// and the fallback lab follow the treatment logic.
						if (!sceneReserved && procedureEvaluation == ProcedureEvaluation.Unreserved)
						{
							Department department = (gameDBExamination.Procedure.DetachedDepartmentRef == null) ? behaviorPatient.m_state.m_department.GetEntity() : MapScriptInterface.Instance.GetDepartmentOfType(gameDBExamination.Procedure.DetachedDepartmentRef.Entry);
							sceneReserved = (procedureComponent.m_state.m_reservedProcedureScript.GetEntity() == null && this.ReserveSceneForExamination(room, department, gameDBExamination, examinationIndex == 0, examinationIndex));
							if (!sceneReserved && gameDBExamination.Procedure.FallbackLabDepartmentRef != null)
							{
								Department departmentOfType = MapScriptInterface.Instance.GetDepartmentOfType(gameDBExamination.Procedure.FallbackLabDepartmentRef.Entry);
								sceneReserved = (procedureComponent.m_state.m_reservedProcedureScript.GetEntity() == null && this.ReserveSceneForExamination(room, departmentOfType, gameDBExamination, examinationIndex == 0, examinationIndex));
							}
						}
						if (!sceneReserved)
						{
							if (this.m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2f) && !this.m_state.m_waitingForBedReported)
							{
								this.m_state.m_timeInState = 0f;
								this.m_state.m_waitingForBedReported = true;
								NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_LONG_WAIT_FOR_EXAMINATION", StringTable.GetInstance().GetLocalizedText(gameDBExamination.DatabaseID.ToString(), new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
							}
						}
						else
						{
							if (room == MapScriptInterface.Instance.GetRoomAt(walkComponent))
							{
								procedureComponent.StartReservedExamination(gameDBExamination, this.m_entity);
								this.m_entity.GetComponent<SpeechComponent>().HideBubble();
								behaviorPatient.m_state.m_waitingForPlayer = false;
								// The started exam is removed from the queue, and the entry that
								// was before it is now at examinationIndex - 1 and is marked as skipped.
								procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.RemoveAt(examinationIndex);
								// The index check refers to the list after RemoveAt, so
								// examinationIndex - 1 still points at the entry that came before
								// the started one.
								if (examinationIndex > 0)
								{
									procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates[examinationIndex - 1].m_skipped = true;
								}
								this.ReleaseWatchingNurse();
								this.SwitchState(HospitalizationState.BeingExamined);
								return true;
							}
							// Carried to the scene. A dead patient goes to autopsy transport, and
							// any other patient to examination transport.
							if (this.GetTransportedToProcedure())
							{
								TileObject tileObject = this.m_entity.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript.GetEntity() != null ? this.m_entity.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript.GetEntity().GetEquipment(0).GetPartWithTag("transport_point") : null;
								procedureComponent.StartReservedExamination(gameDBExamination, this.m_entity);
								// The patient counts as outside the room unless the scene's
								// transport point is the patient's own bed.
								this.m_state.m_oustideRoom = (EntityIDPointer<TileObject>)tileObject != this.m_state.m_bed;
								this.m_entity.GetComponent<SpeechComponent>().HideBubble();
								behaviorPatient.m_state.m_waitingForPlayer = false;
								procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.RemoveAt(examinationIndex);
								if (examinationIndex > 0)
								{
									procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates[examinationIndex - 1].m_skipped = true;
								}
								this.ReleaseWatchingNurse();
								this.StopMonitoring();
								if (this.m_state.m_dead)
								{
									this.SwitchState(HospitalizationState.BeingTransportedToAutopsy);
								}
								else
								{
									this.SwitchState(HospitalizationState.BeingTransportedToExamination);
								}
								return true;
							}
							// Unlike treatments, a reserved but unreachable examination ends the
							// method at once, so later entries are not tried this call.
							this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.WAITING_FOR_TRANSPORT_EXM;
							procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates[examinationIndex].m_reservationStatus = ProcedureReservationStatus.WAITING_FOR_TRANSPORT_EXM;
							if (this.m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2f) && !this.m_state.m_waitingForBedReported)
							{
								this.m_state.m_timeInState = 0f;
								NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_LONG_WAIT_FOR_EXAMINATION", StringTable.GetInstance().GetLocalizedText(gameDBExamination.DatabaseID.ToString(), new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
								this.m_state.m_waitingForBedReported = true;
							}
							return false;
						}
					}
					if (plannedExamination.m_waitTime < DayTime.Instance.IngameTimeHoursToRealTimeSeconds(Database.Instance.GetEntry<GameDBTweakableFloat>("PROCEDURE_SKIP_TIME_HOURS").Value))
					{
						break;
					}
				}
			}
			// Reached only when nothing started. It logs when the patient holds no hospitalization
			// treatment.
			if (!this.IsHospitalized())
			{
				this.m_entity.LogWarning("Patient is not hospitalized, but he should be - OBSERVATION");
			}
			return false;
		}

		/// <summary>
		/// Tells the watching nurse the procedure is finished and clears the link, so the nurse
		/// becomes free before the patient is examined elsewhere.
		/// </summary>
		private void ReleaseWatchingNurse()
		{
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			if (behaviorPatient.m_state.m_watchingNurse != null)
			{
				behaviorPatient.m_state.m_watchingNurse.GetEntity().GetComponent<BehaviorNurse>().ReceiveMessage(new Message(Messages.NURSE_FINISHED_PROCEDURE));
				behaviorPatient.m_state.m_watchingNurse = null;
			}
		}

		/// <summary>
		/// Runs only for diagnosed patients with no examinations pending. Returns true when the
		/// treatment queue is still empty after scheduling, telling SelectNextStep to stop for this
		/// frame. When no treatment exists for the main symptom at all, the patient is also
		/// blocked.
		/// </summary>
		public bool DoctorPlannedTreatment()
		{
			ProcedureComponent procedureComponent = this.m_entity.GetComponent<ProcedureComponent>();
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			if (behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition != null && procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.Count == 0)
			{
				behaviorPatient.TryToScheduleTreatments(false);
				if (behaviorPatient.m_state.m_medicalCondition.HasBeenTreated(procedureComponent.m_state.m_procedureQueue))
				{
					return false;
				}
				if (procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count == 0)
				{
					GameDBSymptom mainSymptom = behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.GetMainSymptom();
					if (!procedureComponent.HasTreatmentForSymptom(mainSymptom) && !procedureComponent.HasPlannedTreatmentForSymptom(mainSymptom))
					{
						NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_NO_TREATMENT", StringTable.GetInstance().GetLocalizedText(mainSymptom.Treatments[0].Entry.DatabaseID.ToString(), new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
						this.SwitchState(HospitalizationState.BlockedByNoTreatment);
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The stay ends only when all of these hold: treated, known hazard below High, prescribed
		/// hours served, in the room, nothing planned, and release hours open (trauma ignores the
		/// release hours).
		/// </summary>
		public bool IsHospitalizationOver()
		{
			ProcedureComponent procedureComponent = this.m_entity.GetComponent<ProcedureComponent>();
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			if (behaviorPatient.m_state.m_medicalCondition.HasBeenTreated(procedureComponent.m_state.m_procedureQueue) && behaviorPatient.m_state.m_medicalCondition.GetWorstKnownHazard(procedureComponent.m_state.m_procedureQueue) != SymptomHazard.High && this.IsHospitalizationTimeOver() && !this.m_state.m_oustideRoom && this.IsNothingPlanned() && (DayTime.Instance.IsOpenForReleasingPatients() || this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA")))
			{
				this.m_entity.GetComponent<SpeechComponent>().HideBubble();
				// An ICU stay that is over does not send the patient home. The ICU treatment is
				// closed and CheckPatientPlacement moves them to a department or ward level, and
				// its result is returned.
				if (this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
				{
					this.ResetHospitalization();
					if (this.m_entity.GetComponent<BehaviorPatient>().IsBookmarked() || this.m_entity.GetComponent<BehaviorPatient>().GetControlMode() == PatientControlMode.PlayerControl)
					{
						NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_ICU_HOSPITALIZATION_OVER", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					}
					return this.CheckPatientPlacement();
				}
				if (behaviorPatient.GetControlMode() == PatientControlMode.PlayerControl)
				{
					NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_CONTROLLED_HOSPITALIZATION_OVER", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					this.SwitchState(HospitalizationState.WaitingToBeReleased);
				}
				else
				{
					this.SendHome();
					this.StopMonitoring();
					this.SwitchState(HospitalizationState.Leaving);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Three outcomes: a missing bed forces a search for a new one, a patient already in bed is
		/// simply back, and otherwise a stretcher is booked. If the booking fails, nothing changes
		/// and the next call tries again.
		/// </summary>
		private void SendBackToRoom()
		{
			if (this.m_state.m_bed == null || this.m_state.m_bed.GetEntity() == null)
			{
				this.m_entity.LogError("Patient has a broken bed");
				this.m_state.m_bed = null;
				this.SwitchState(HospitalizationState.FindNewBed);
				return;
			}
			if (this.m_state.m_bed != null && this.m_entity.GetComponent<WalkComponent>().IsSittingOn(this.m_state.m_bed.GetEntity()))
			{
				this.m_state.m_oustideRoom = false;
				this.SwitchState(HospitalizationState.InBed);
				return;
			}
			if (this.m_state.m_bed != null && this.m_entity.GetComponent<StretcherComponent>().SetDestination(this.m_state.m_bed.GetEntity(), this.CheckLyingstate(), StretcherUse.RETURN_STRETCHER, BedReservation.FREE_BED, null, this.m_entity.GetComponent<BehaviorPatient>().m_state.m_codeBlue ? MovementType.RUNNING : MovementType.WALKING, this.GetTransportVehicle()))
			{
				this.StopMonitoring();
				this.SwitchState(HospitalizationState.BeingTransportedBackToRoom);
				return;
			}
			if (this.m_state.m_bed.GetEntity().Owner != this.m_entity)
			{
				this.m_entity.LogWarning("Who stole my bed");
			}
		}

		/// <summary>
		/// Closes the stay: payment, statistics, doctor credit, satisfaction and notifications,
		/// then physical release. The cabinet is cleared before ClearBed because it is found
		/// through m_bed.
		/// </summary>
		private void SendHome()
		{
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			this.ResetHospitalization();
			if (behaviorPatient.ShouldPatientPay())
			{
				behaviorPatient.GetDepartment().Pay(behaviorPatient.GetInsurancePayment(true), PaymentCategory.INSURANCE_HOSPITALIZED, this.m_entity);
				this.m_entity.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_PATIENT_PAYS", SoundEventCategory.SFX, 1f, 0f, true, false);
				if (SettingsManager.Instance.m_gameSettings.m_showPaymentsInGame.m_value)
				{
					NotificationManager.GetInstance().AddFloatingIngameNotification(this.m_entity, "$" + behaviorPatient.GetInsurancePayment(false), new Color(0.5f, 1f, 0.5f));
				}
			}
			// A patient already marked to go home is not counted as treated, but is still counted
			// as released from hospitalization.
			if (!this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentHome)
			{
				behaviorPatient.m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_treatedPatients++;
			}
			this.m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_hospitalizationReleased++;
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() != null)
			{
				BehaviorDoctor behaviorDoctor = this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>();
				behaviorDoctor.m_state.m_todaysStatistics.m_treated++;
				behaviorDoctor.m_state.m_allTimeStatisics.m_treated++;
			}
			PlayerStatistics.Instance.IncrementStatistic("STAT_TREATED", 1);
			if (behaviorPatient.m_state.m_fromAmbulance)
			{
				behaviorPatient.m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_treatedAmbulancePatients++;
			}
			Hospital.Instance.UpdateCurrentStatistics();
			InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);
			this.m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_PATIENT_CURED");
			if (behaviorPatient.m_state.m_doctor.GetEntity() != null)
			{
				behaviorPatient.m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().ReceiveMessage(new Message(Messages.PATIENT_RELEASED));
			}
			if (behaviorPatient.m_state.m_bookmarked)
			{
				NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_FAVORITE_PATIENT_TREATED", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
			}
			this.m_entity.GetComponent<ProcedureComponent>().FinishIntravenousTreatments();
			this.CheckBedCabinet(true);
			this.m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
			this.ClearBed();
			// The visitor pointer is dropped even if its entity is already gone, so a stale
			// visitor is not kept.
			if (behaviorPatient.m_state.m_visitor != null)
			{
				if (behaviorPatient.m_state.m_visitor.GetEntity() != null)
				{
					behaviorPatient.m_state.m_visitor.GetEntity().GetComponent<BehaviorVisitor>().Finish();
				}
				behaviorPatient.m_state.m_visitor = null;
			}
			behaviorPatient.m_state.m_requestedHospitalizationTreatment = null;
			this.m_entity.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);
			this.m_entity.GetComponent<AnimModelComponent>().SetClothingLevel(this.m_entity.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(DressLevel.FULL, true));
			this.StopMonitoring();
			behaviorPatient.Leave(false, false, true);
		}

		/// <summary>
		/// Resets the bed and the first part of its composite to frame 0 and clears the user.
		/// Ownership is cleared across all composite parts only when this patient owns the bed;
		/// otherwise it is logged and left unchanged.
		/// </summary>
		public void ClearBed()
		{
			if (this.m_state.m_bed != null)
			{
				this.m_state.m_bed.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				if (this.m_state.m_bed.GetEntity().m_state.m_compositeParent != null)
				{
					this.m_state.m_bed.GetEntity().m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts[0].GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				}
				this.m_state.m_bed.GetEntity().User = null;
				if (this.m_state.m_bed.GetEntity().Owner == this.m_entity)
				{
					this.m_state.m_bed.GetEntity().m_state.m_compositeParent.GetEntity().SetOwnerToAllParts(null);
				}
				else
				{
					this.m_entity.LogError("Bed not owned by this patient when leaving!");
				}
				this.m_state.m_bed = null;
			}
		}

		/// <summary>
		/// Counts the patient as untreated for the department and the doctor and finishes any
		/// visitor. Returns to Idle with no treatment, which Update then leaves alone.
		/// </summary>
		public void TranspotedAway()
		{
			this.ResetHospitalization();
			this.m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_untreatedPatients++;
			this.m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_hospitalizationUntreated++;
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() != null)
			{
				BehaviorDoctor behaviorDoctor = this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>();
				behaviorDoctor.m_state.m_todaysStatistics.m_untreated++;
				behaviorDoctor.m_state.m_allTimeStatisics.m_untreated++;
			}
			this.m_entity.GetComponent<BehaviorPatient>().m_state.m_untreated = true;
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_visitor != null && this.m_entity.GetComponent<BehaviorPatient>().m_state.m_visitor.GetEntity() != null)
			{
				this.m_entity.GetComponent<BehaviorPatient>().m_state.m_visitor.GetEntity().GetComponent<BehaviorVisitor>().Finish();
				this.m_entity.GetComponent<BehaviorPatient>().m_state.m_visitor = null;
			}
			this.m_entity.GetComponent<BehaviorPatient>().m_state.m_requestedHospitalizationTreatment = null;
			this.SwitchState(HospitalizationState.Idle);
		}

		/// <summary>
		/// Returns true when the stay was changed, and that change also leads to transport or a
		/// wait for a bed. Discharging a low-hazard observation patient returns true as well. The
		/// ICU request replaces the stay outright, and otherwise a stay level is chosen from
		/// department, hazard, mobility and infection.
		/// </summary>
		public bool CheckHospitalizationPlace(bool checkICUbed, bool playerControlledDepartmentChange = false)
		{
			ProcedureComponent procedureComponent = this.m_entity.GetComponent<ProcedureComponent>();
			WalkComponent walkComponent = this.m_entity.GetComponent<WalkComponent>();
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			bool hospitalizationChanged = false;
			GameDBTreatment chosenTreatment;
			if (checkICUbed)
			{
				chosenTreatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU");
				this.SetHospitalized(chosenTreatment, null);
				procedureComponent.PlanHospitalization(chosenTreatment, false, false);
				this.m_state.m_elapsedHospitalizationTime = 0f;
				this.m_state.m_prescribedHospitalizationTime = chosenTreatment.DurationHours;
				procedureComponent.ForcePlannedHospitalizationToFront();
				hospitalizationChanged = true;
			}
			else
			{
				GameDBTreatment observationTreatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION");
				// An observation patient whose worst possible hazard is Low leaves hospital care
				// entirely and goes back to BehaviorPatient as Idle.
				if (this.m_state.m_hospitalizationTreatment.Entry == observationTreatment && this.m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.GetWorstPossibleHazard() == SymptomHazard.Low)
				{
					this.ResetHospitalization();
					this.CheckBedCabinet(true);
					this.m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
					this.m_entity.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);
					this.m_entity.GetComponent<AnimModelComponent>().SetClothingLevel(this.m_entity.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(DressLevel.FULL, true));
					this.ClearBed();
					this.SwitchState(HospitalizationState.Idle);
					this.m_entity.GetComponent<BehaviorPatient>().m_state.m_patientState = PatientState.Idle;
					return true;
				}
				GameDBTreatment highPriorityTreatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY");
				GameDBTreatment normalTreatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_NORMAL");
				GameDBDepartment emergencyDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
				bool isOnEmergencyDepartment = this.m_entity.GetComponent<BehaviorPatient>().GetDepartment().GetDepartmentType() == emergencyDepartment;
				bool dontSendToHDU = this.m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.DontSendToHDU;
				// In emergency, an event-free, mobile patient with hazard below High goes to
				// observation, and everyone else to trauma. Elsewhere, high hazard or immobility
				// means high priority unless the condition forbids it.
				if (isOnEmergencyDepartment)
				{
					if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_eventState == PatientEventState.NONE && this.m_entity.GetComponent<BehaviorPatient>().GetWorstKnownHazard() < SymptomHazard.High && !this.m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.HasImmobileSymptom())
					{
						chosenTreatment = observationTreatment;
					}
					else
					{
						chosenTreatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA");
					}
				}
				else if ((this.m_entity.GetComponent<BehaviorPatient>().GetWorstKnownHazard() >= SymptomHazard.High || this.m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.HasImmobileSymptom()) && !dontSendToHDU)
				{
					chosenTreatment = highPriorityTreatment;
				}
				else
				{
					chosenTreatment = normalTreatment;
				}
				// Infectious patients are never put on a normal ward by this choice and are raised
				// to high priority.
				if (chosenTreatment == normalTreatment && behaviorPatient.m_state.m_medicalCondition.IsInfectious())
				{
					chosenTreatment = highPriorityTreatment;
					if (this.m_state.m_hospitalizationTreatment != highPriorityTreatment)
					{
						this.m_entity.LogWarning("Patient with " + behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.m_id + " forced to isolation");
					}
				}
				if (isOnEmergencyDepartment && this.IsPatientOnWrongDepartment())
				{
					this.SetHospitalized(observationTreatment, null);
					procedureComponent.PlanHospitalization(observationTreatment, false, false);
					this.m_state.m_elapsedHospitalizationTime = 0f;
					this.m_state.m_prescribedHospitalizationTime = observationTreatment.DurationHours;
					procedureComponent.ForcePlannedHospitalizationToFront();
					hospitalizationChanged = true;
				}
				GameDBTreatment surgeryHospitalizationTreatment = procedureComponent.GetSurgeryHospitalizationTreatment();
				// The stay is upgraded only to a strictly higher level than both the current one
				// and any surgery-required one. Example: current normal, chosen high priority and
				// no surgery requirement gives an upgrade. Current high priority with chosen
				// normal gives none, and only a higher surgery requirement can apply.
				if (this.m_state.m_hospitalizationTreatment == null || (chosenTreatment.Procedure.HospitalizationLevel > this.m_state.m_hospitalizationTreatment.Entry.Procedure.HospitalizationLevel && (surgeryHospitalizationTreatment == null || chosenTreatment.Procedure.HospitalizationLevel > surgeryHospitalizationTreatment.Procedure.HospitalizationLevel)))
				{
					this.SetHospitalized(chosenTreatment, null);
					procedureComponent.PlanHospitalization(chosenTreatment, false, false);
					this.m_state.m_elapsedHospitalizationTime = 0f;
					this.m_state.m_prescribedHospitalizationTime = chosenTreatment.DurationHours;
					procedureComponent.ForcePlannedHospitalizationToFront();
					hospitalizationChanged = true;
				}
				else if (this.m_state.m_hospitalizationTreatment == null || (surgeryHospitalizationTreatment != null && surgeryHospitalizationTreatment.Procedure.HospitalizationLevel > this.m_state.m_hospitalizationTreatment.Entry.Procedure.HospitalizationLevel))
				{
					this.SetHospitalized(surgeryHospitalizationTreatment, null);
					procedureComponent.PlanHospitalization(surgeryHospitalizationTreatment, false, false);
					this.m_state.m_elapsedHospitalizationTime = 0f;
					this.m_state.m_prescribedHospitalizationTime = chosenTreatment.DurationHours;
					procedureComponent.ForcePlannedHospitalizationToFront();
					hospitalizationChanged = true;
				}
			}
			// A hospitalization at the head of the planned queue overrides the choice above and
			// restarts the clock with that treatment's duration.
			if (procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count > 0 && procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry.TreatmentType == TreatmentType.HOSPITALIZATION)
			{
				GameDBTreatment gameDBTreatment = procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates[0].m_treatment.Entry;
				this.SetHospitalized(gameDBTreatment, null);
				this.m_state.m_elapsedHospitalizationTime = 0f;
				this.m_state.m_prescribedHospitalizationTime = gameDBTreatment.DurationHours;
				hospitalizationChanged = true;
			}
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor == null)
			{
				this.ReserveDoctor(this.GetHospitalizationTreatment());
			}
			// A department change made by the player under player control restarts the prescribed
			// time. The automatic path does the same when an AI patient lies on the wrong
			// department.
			if (playerControlledDepartmentChange && this.m_entity.GetComponent<BehaviorPatient>().GetControlMode() == PatientControlMode.PlayerControl)
			{
				this.m_state.m_elapsedHospitalizationTime = 0f;
				this.m_state.m_prescribedHospitalizationTime = chosenTreatment.DurationHours;
				hospitalizationChanged = true;
			}
			if (!playerControlledDepartmentChange && this.IsPatientOnWrongDepartment() && this.m_entity.GetComponent<BehaviorPatient>().GetControlMode() != PatientControlMode.PlayerControl)
			{
				this.m_state.m_elapsedHospitalizationTime = 0f;
				this.m_state.m_prescribedHospitalizationTime = chosenTreatment.DurationHours;
				hospitalizationChanged = true;
			}
			// Any change sends the patient toward a bed. Otherwise, including when already in the
			// right bed, the patient waits in WaitingForBed.
			if (hospitalizationChanged)
			{
				if (this.CheckForBed() == CheckForBedResult.TRANSPORTED_TO_BED)
				{
					this.SwitchState(HospitalizationState.BeingTransportedBackToRoom);
				}
				else
				{
					this.SwitchState(HospitalizationState.WaitingForBed);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Finds and books a bed for the current stay. On success the bed is switched and
		/// CURRENT_ROOM mode is reset to ANY_ROOM, so a current-room search happens once per
		/// request.
		/// </summary>
		private CheckForBedResult CheckForBed()
		{
			ProcedureComponent procedureComponent = this.m_entity.GetComponent<ProcedureComponent>();
			if (procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count == 0 && this.m_state.m_hospitalizationTreatment == null)
			{
				this.m_state.m_bedWaitingStatus = BedWaitingStatus.WAITING_FOR_BED;
				return CheckForBedResult.NO_BED;
			}
			WalkComponent walkComponent = this.m_entity.GetComponent<WalkComponent>();
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			TileObject tileObject = null;
			if (this.m_state.m_roomBedCheck == RoomBedCheck.CURRENT_ROOM)
			{
				tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(this.m_entity, this.m_entity, this.m_entity.GetComponent<WalkComponent>().GetCurrentTile(), MapScriptInterface.Instance.GetRoomAt(this.m_entity.GetComponent<WalkComponent>()), new string[]
				{
					"hospitalization"
				}, AccessRights.STAFF, true, null, false);
			}
			// The department-wide search requires the room tags of the current stay's procedure.
			if (tileObject == null)
			{
				tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTagsAndRoomTags(walkComponent.GetCurrentTile(), walkComponent.GetFloorIndex(), behaviorPatient.GetDepartment(), new string[]
				{
					"hospitalization"
				}, AccessRights.STAFF, this.m_state.m_hospitalizationTreatment.Entry.Procedure.RequiredRoomTags);
			}
			if (tileObject == null)
			{
				this.m_state.m_bedWaitingStatus = BedWaitingStatus.WAITING_FOR_BED;
				return CheckForBedResult.NO_BED;
			}
			// Already lying in the found bed means no transport and no bed switch.
			if (this.m_entity.GetComponent<WalkComponent>().IsSittingOn(tileObject))
			{
				return CheckForBedResult.ALREADY_IN_BED;
			}
			// Trauma patients are carried uncovered. Wheelchairs move at walking pace and
			// stretchers run.
			if (this.m_entity.GetComponent<StretcherComponent>().SetDestination(tileObject, (this.m_state.m_hospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA")) ? LyingState.UNCOVERED : LyingState.COVERED, StretcherUse.RETURN_STRETCHER, BedReservation.FREE_BED, null, (this.GetTransportVehicle() == Vehicle.WHEELCHAIR) ? MovementType.WALKING : MovementType.RUNNING, this.GetTransportVehicle()))
			{
				this.m_state.m_bedWaitingStatus = BedWaitingStatus.NONE;
				this.SwitchBed(tileObject);
				this.m_state.m_roomBedCheck = RoomBedCheck.ANY_ROOM;
				return CheckForBedResult.TRANSPORTED_TO_BED;
			}
			this.m_state.m_bedWaitingStatus = BedWaitingStatus.WAITING_FOR_TRANSPORT_TO_BED;
			return CheckForBedResult.NO_TRANSPORT;
		}

		/// <summary>
		/// Rules are checked in order and the first match wins. A stretcher is used for code blue,
		/// for high-priority stays in the infectious diseases department when that database entry
		/// exists, for infectious patients and after surgery. A wheelchair is used only for a
		/// mobile patient below High hazard outside the ICU department and not on a trauma stay.
		/// </summary>
		private Vehicle GetTransportVehicle()
		{
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			if (behaviorPatient.m_state.m_codeBlue)
			{
				return Vehicle.STRETCHER;
			}
			if (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_INFECTIOUS_DISEASES_ENABLED") != null && this.m_state.m_hospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY") && behaviorPatient.GetDepartment().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_INFECTIOUS_DISEASES_DEPARTMENT"))
			{
				return Vehicle.STRETCHER;
			}
			if (behaviorPatient.m_state.m_medicalCondition.IsInfectious())
			{
				return Vehicle.STRETCHER;
			}
			if (this.m_entity.GetComponent<ProcedureComponent>().DidPatientHaveSurgery())
			{
				return Vehicle.STRETCHER;
			}
			if (!behaviorPatient.m_state.m_medicalCondition.HasImmobileSymptom() && behaviorPatient.GetWorstKnownHazard() < SymptomHazard.High && behaviorPatient.GetDepartment().GetDepartmentType() != Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU") && this.GetHospitalizationTreatment() != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
			{
				return Vehicle.WHEELCHAIR;
			}
			return Vehicle.STRETCHER;
		}

		/// <summary>
		/// Keeps retrying CheckForBed on every frame. The single 2 h notice says whether no bed
		/// exists or no transport is free.
		/// </summary>
		private void UpdateStateWaitingForBed()
		{
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
			{
				this.m_state.m_bedWaitingStatus = BedWaitingStatus.NONE;
				this.m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				this.SwitchState(HospitalizationState.WaitingForTransport);
				return;
			}
			CheckForBedResult checkForBedResult = this.CheckForBed();
			if (checkForBedResult == CheckForBedResult.TRANSPORTED_TO_BED)
			{
				this.SwitchState(HospitalizationState.BeingTransportedBackToRoom);
				return;
			}
			if (checkForBedResult == CheckForBedResult.ALREADY_IN_BED)
			{
				this.SwitchState(HospitalizationState.InBed);
				return;
			}
			if (this.m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2f) && !this.m_state.m_waitingForBedReported)
			{
				this.m_state.m_timeInState = 0f;
				if (checkForBedResult == CheckForBedResult.NO_BED)
				{
					NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_LONG_WAIT_FOR_BED", TreatmentPanelController.GetTreatmentName(this.m_state.m_hospitalizationTreatment.Entry, this.m_entity.GetComponent<BehaviorPatient>().GetDepartment()), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
				}
				else
				{
					NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_LONG_WAIT_FOR_TRANSPORT", StringTable.GetInstance().GetLocalizedText(this.m_state.m_hospitalizationTreatment.Entry.DatabaseID.ToString(), new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
				}
				this.m_state.m_waitingForBedReported = true;
			}
		}

		/// <summary>
		/// Picks the ward from hazard and mobility, then books a stretcher to the nearest free bed
		/// there. The stay is reset to the matching ward treatment and bed in the same step.
		/// </summary>
		private void UpdateStateFindingNewBed()
		{
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
			{
				this.m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				this.SwitchState(HospitalizationState.WaitingForTransport);
				return;
			}
			WalkComponent walkComponent = this.m_entity.GetComponent<WalkComponent>();
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			GameDBRoomType roomType;
			GameDBTreatment wardTreatment;
			if (this.m_entity.GetComponent<BehaviorPatient>().GetWorstKnownHazard() < SymptomHazard.High && !this.m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.HasImmobileSymptom())
			{
				roomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_INPATIENT_WARD");
				wardTreatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_NORMAL");
			}
			else
			{
				roomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_HIGH_PRIORITY_INPATIENT_WARD");
				wardTreatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY");
			}
			TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(walkComponent.GetCurrentTile(), walkComponent.GetFloorIndex(), behaviorPatient.GetDepartment(), new string[]
			{
				"hospitalization"
			}, AccessRights.STAFF, roomType);
			if (tileObject != null && this.m_entity.GetComponent<StretcherComponent>().SetDestination(tileObject, LyingState.COVERED, StretcherUse.RETURN_STRETCHER, BedReservation.FREE_BED, null, this.m_entity.GetComponent<BehaviorPatient>().m_state.m_codeBlue ? MovementType.RUNNING : MovementType.WALKING, this.GetTransportVehicle()))
			{
				this.SwitchBed(tileObject);
				this.SetHospitalized(wardTreatment, tileObject);
				this.SwitchState(HospitalizationState.BeingTransportedBackToRoom);
			}
			if (this.m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2f) && !this.m_state.m_waitingForBedReported)
			{
				this.m_state.m_timeInState = 0f;
				NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_LONG_WAIT_FOR_BED", TreatmentPanelController.GetTreatmentName(this.m_state.m_hospitalizationTreatment.Entry, this.m_entity.GetComponent<BehaviorPatient>().GetDepartment()), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
				this.m_state.m_waitingForBedReported = true;
			}
		}

		/// <summary>
		/// The old bed is released only if it still exists and has an owner. The new bed is owned
		/// immediately, before the patient arrives, so no one else can claim it.
		/// </summary>
		public void SwitchBed(TileObject bed)
		{
			if (this.m_state.m_bed != null && !this.m_state.m_bed.CheckEntity())
			{
				UnityEngine.Debug.LogWarning("Current bed got deleted!");
			}
			else if (this.m_state.m_bed != null && this.m_state.m_bed.GetEntity().Owner != null)
			{
				this.m_state.m_bed.GetEntity().m_state.m_compositeParent.GetEntity().SetOwnerToAllParts(null);
			}
			this.m_entity.GetComponent<HospitalizationComponent>().m_state.m_bed = bed;
			bed.Owner = this.m_entity;
		}

		/// <summary>
		/// Goes to the transport point of the reserved scene's first equipment. If the patient is
		/// outside the room and that point is a different bed in the same room as their own, the
		/// point is released and the patient's own bed replaces it in the scene.
		/// </summary>
		private bool GetTransportedToProcedure()
		{
			TileObject tileObject = this.m_entity.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript.GetEntity().GetEquipment(0).GetPartWithTag("transport_point");
			if (tileObject != null)
			{
				Room bedRoom = MapScriptInterface.Instance.GetRoomAt(this.m_state.m_bed.GetEntity().m_state.m_position, this.m_state.m_bed.GetEntity().GetFloorIndex());
				Room transportPointRoom = MapScriptInterface.Instance.GetRoomAt(tileObject.m_state.m_position, tileObject.GetFloorIndex());
				if (this.m_state.m_oustideRoom && bedRoom == transportPointRoom && (EntityIDPointer<TileObject>)tileObject != this.m_state.m_bed)
				{
					tileObject.Owner = null;
					this.m_entity.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript.GetEntity().m_stateData.m_procedureScene.m_equipment[0] = this.m_state.m_bed;
					tileObject = this.m_state.m_bed.GetEntity();
				}
			}
			if (tileObject != null && this.m_entity.GetComponent<StretcherComponent>().SetDestination(tileObject, LyingState.UNCOVERED, StretcherUse.RETURN_STRETCHER, this.CheckBedReservation(), null, this.m_entity.GetComponent<BehaviorPatient>().m_state.m_codeBlue ? MovementType.RUNNING : MovementType.WALKING, this.GetTransportVehicle()))
			{
				this.MarkReservedRoomProcedureOwner();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Keeps the bed reserved only when the patient is in the same room as it, so beds in other
		/// rooms are freed for others during the trip. A deleted bed is always freed.
		/// </summary>
		private BedReservation CheckBedReservation()
		{
			BedReservation result = BedReservation.KEEP_BED_RESERVED;
			if (this.m_state.m_bed.GetEntity() != null)
			{
				Room patientRoom = MapScriptInterface.Instance.GetRoomAt(this.m_entity.GetComponent<WalkComponent>());
				Room bedRoom = MapScriptInterface.Instance.GetRoomAt(this.m_state.m_bed.GetEntity().m_state.m_position, this.m_state.m_bed.GetEntity().GetFloorIndex());
				if (patientRoom == bedRoom)
				{
					result = BedReservation.KEEP_BED_RESERVED;
				}
				else
				{
					result = BedReservation.FREE_BED;
				}
			}
			else
			{
				result = BedReservation.FREE_BED;
			}
			return result;
		}

		/// <summary>
		/// An existing reservation counts as success. On failure with the fill flag set, bit 64 or
		/// 128 of the availability is recorded as a wait for a room, and otherwise bit 4 as a wait
		/// for staff, on both the component and the queue entry.
		/// </summary>
		private bool ReserveSceneForExamination(Room room, Department department, GameDBExamination examination, bool fillReservationState, int examinationIndex)
		{
			if (this.m_entity.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript != null)
			{
				this.MarkReservedRoomProcedureOwner();
				return true;
			}
			ProcedureSceneAvailability procedureSceneAvailability = this.m_entity.GetComponent<ProcedureComponent>().ReserveExamination(examination, this.m_entity, department, room, AccessRights.PATIENT_PROCEDURE);
			if (procedureSceneAvailability == ProcedureSceneAvailability.AVAILABLE)
			{
				this.MarkReservedRoomProcedureOwner();
				return true;
			}
			if (fillReservationState)
			{
				if (((int)procedureSceneAvailability & 64) > 0 || ((int)procedureSceneAvailability & 128) > 0)
				{
					this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.WAITING_FOR_ROOM_EXM;
					this.m_entity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminationStates[examinationIndex].m_reservationStatus = ProcedureReservationStatus.WAITING_FOR_ROOM_EXM;
				}
				else if (((int)procedureSceneAvailability & 4) > 0)
				{
					this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.WAITING_FOR_STAFF_EXM;
					this.m_entity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminationStates[examinationIndex].m_reservationStatus = ProcedureReservationStatus.WAITING_FOR_STAFF_EXM;
				}
			}
			return false;
		}

		/// <summary>
		/// As for examinations, but the queue entry always gets its wait status and the component
		/// status only when the fill flag is set. Surgery gets its own room and staff wait values.
		/// </summary>
		private bool ReserveSceneForTreatment(Room room, Department department, GameDBTreatment treatment, int treatmentIndex, bool fillReservationState)
		{
			if (this.m_entity.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript.GetEntity() != null)
			{
				this.MarkReservedRoomProcedureOwner();
				return true;
			}
			ProcedureSceneAvailability procedureSceneAvailability = this.m_entity.GetComponent<ProcedureComponent>().ReserveTreatment(treatment, this.m_entity, department, room, AccessRights.PATIENT_PROCEDURE);
			if (procedureSceneAvailability == ProcedureSceneAvailability.AVAILABLE)
			{
				this.MarkReservedRoomProcedureOwner();
				return true;
			}
			if (((int)procedureSceneAvailability & 64) > 0 || ((int)procedureSceneAvailability & 128) > 0)
			{
				ProcedureReservationStatus roomWaitStatus = (treatment.TreatmentType == TreatmentType.SURGERY) ? ProcedureReservationStatus.WAITING_FOR_ROOM_SURG : ProcedureReservationStatus.WAITING_FOR_ROOM_TRT;
				if (fillReservationState)
				{
					this.m_state.m_procedureReservationStatus = roomWaitStatus;
				}
				this.m_entity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatmentStates[treatmentIndex].m_reservationStatus = roomWaitStatus;
			}
			else if (((int)procedureSceneAvailability & 4) > 0)
			{
				ProcedureReservationStatus staffWaitStatus = (treatment.TreatmentType == TreatmentType.SURGERY) ? ProcedureReservationStatus.WAITING_FOR_STAFF_SURG : ProcedureReservationStatus.WAITING_FOR_STAFF_TRT;
				if (fillReservationState)
				{
					this.m_state.m_procedureReservationStatus = staffWaitStatus;
				}
				this.m_entity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatmentStates[treatmentIndex].m_reservationStatus = staffWaitStatus;
			}
			return false;
		}

		/// <summary>
		/// Marks the reserved scene's room as owned by this patient's procedure while the
		/// reservation lasts.
		/// </summary>
		private void MarkReservedRoomProcedureOwner()
		{
			Room room = this.m_entity.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript.GetEntity().m_stateData.m_procedureScene.m_room.GetEntity();
			if (room != null)
			{
				room.m_roomPersistentData.m_currentProcedureOwner = this.m_entity;
			}
		}

		/// <summary>
		/// Marks the room of the current procedure as holding this lying patient. It does nothing
		/// when there is no current script or room.
		/// </summary>
		private void MarkLyingPatient()
		{
			ProcedureScript currentScript = this.m_entity.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity();
			if (currentScript != null)
			{
				Room room = currentScript.m_stateData.m_procedureScene.m_room.GetEntity();
				if (room != null)
				{
					room.m_roomPersistentData.m_currentLyingPatient = this.m_entity;
				}
			}
		}

		public override object GetPersistentData()
		{
			return this.m_state;
		}

		/// <summary>
		/// Returns true when the patient changed department or the stay changed. A running ICU stay
		/// keeps the patient until the prescribed hours pass. Example: 10 of 24 h served means no
		/// department change is considered.
		/// </summary>
		public bool CheckPatientPlacement()
		{
			GameDBDepartment gameDBDepartment = this.m_entity.GetComponent<BehaviorPatient>().BelongsToDepartment();
			ProcedureComponent procedureComponent = this.m_entity.GetComponent<ProcedureComponent>();
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			GameDBTreatment surgeryHospitalizationTreatment = procedureComponent.GetSurgeryHospitalizationTreatment();
			GameDBTreatment highPriorityTreatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY");
			GameDBTreatment normalTreatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_NORMAL");
			if (surgeryHospitalizationTreatment == normalTreatment && behaviorPatient.m_state.m_medicalCondition.IsInfectious())
			{
				surgeryHospitalizationTreatment = highPriorityTreatment;
				this.m_entity.LogWarning("Patient with " + behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.m_id + " doesn't have a treatment that forces high priority hospitalization (CheckPatientPlacement)");
			}
			bool needsICUBed = false;
			Department department = null;
			if (this.m_state.m_hospitalizationTreatment.Entry != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU") || DayTime.Instance.RealTimeSecondsToIngameTimeHours(this.m_state.m_elapsedHospitalizationTime) > this.m_state.m_prescribedHospitalizationTime)
			{
				GameDBDepartment departmentType = this.m_entity.GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData.m_departmentType.Entry;
				if (gameDBDepartment != departmentType)
				{
					department = MapScriptInterface.Instance.GetLeastBusyDepartmentOfType(gameDBDepartment);
				}
			}
			// A surgery that requires ICU care moves a non-ICU patient to the ICU department.
			if (surgeryHospitalizationTreatment != null && this.m_state.m_hospitalizationTreatment.Entry != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU") && surgeryHospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
			{
				department = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"));
				needsICUBed = true;
			}
			if (department != null)
			{
				// Moves only to a department that can hospitalize. Otherwise NoHospitalization is
				// entered once, and the state check keeps the notice from repeating.
				if (department.HasWorkingHospitalization())
				{
					this.m_entity.Log("Department changed to " + department.GetDepartmentType().DatabaseID);
					behaviorPatient.ChangeDepartment(department, true, false, HospitalizationLevel.NONE);
					return true;
				}
				if (this.m_state.m_hospitalizationState != HospitalizationState.NoHospitalization)
				{
					NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_NO_HOSPITALIZATION_ON_DEPARTMENT", StringTable.GetInstance().GetLocalizedText(department.GetDepartmentType()), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					this.SwitchState(HospitalizationState.NoHospitalization);
				}
				return false;
			}
			else
			{
				if (this.CheckHospitalizationPlace(needsICUBed, false))
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Retries placement on every frame. After half an in-game hour without success the patient
		/// is taken away.
		/// </summary>
		public void UpdateStateNoHospitalization()
		{
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway || this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentHome)
			{
				this.m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				this.SwitchState(HospitalizationState.WaitingForTransport);
				return;
			}
			if (!this.CheckPatientPlacement() && this.m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
			{
				NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_NO_TREATMENT_TAKEN_AWAY", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
				this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
				this.m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				this.SwitchState(HospitalizationState.WaitingForTransport);
			}
		}

		/// <summary>
		/// A trimmed InBed: diagnosis ends it, then sent-away, death, collapse and broken-room
		/// checks. After half an hour the patient is taken away, while SelectNextStep keeps pacing
		/// so a diagnosis can still arrive.
		/// </summary>
		public void UpdateStateUnclearDiagnose(float deltaTime)
		{
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
			{
				this.m_state.m_unclearDepartmentReported = false;
				this.SwitchState(HospitalizationState.InBed);
				return;
			}
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
			{
				this.m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				this.SwitchState(HospitalizationState.WaitingForTransport);
				return;
			}
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_deathTriggered)
			{
				this.CheckBedCabinet(true);
				this.m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
				this.Die();
				return;
			}
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseSymptom != null)
			{
				this.m_entity.GetComponent<BehaviorPatient>().SetupCollapseProcedure(false);
			}
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseProcedure != null && this.m_entity.GetComponent<BehaviorPatient>().CanCollapse() && this.TryToCollapseInBed())
			{
				return;
			}
			if (this.IsRoomOrBedBroken())
			{
				return;
			}
			if (this.m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f))
			{
				NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_UNCLEAR_DEPARTMENT_TAKEN_AWAY", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
				this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway = true;
				this.m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				this.SwitchState(HospitalizationState.WaitingForTransport);
			}
			if (this.m_nextStepDelay > this.m_updateDelay && !this.SelectNextStep(deltaTime))
			{
				this.m_updateDelay = UnityEngine.Random.Range(0.5f, 0.9f);
				this.m_nextStepDelay = 0f;
			}
		}

		/// <summary>
		/// Moves a dead patient to pathology only when that database entry exists and a pathology
		/// department is open with working hospitalization. Planned examinations are cleared and
		/// the day of death is stored.
		/// </summary>
		public bool CheckPathologyDepartment()
		{
			if (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null)
			{
				Department departmentOfType = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY"));
				if (departmentOfType != null && !departmentOfType.IsClosed() && departmentOfType.HasWorkingHospitalization())
				{
					this.m_entity.GetComponent<BehaviorPatient>().ChangeDepartment(departmentOfType, false, false, HospitalizationLevel.NONE);
					this.m_entity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.RemoveAllPlannedExaminations();
					this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
					this.m_state.m_dead = true;
					this.m_state.m_dayDead = DayTime.Instance.GetDay();
					this.m_state.m_waitingForBedReported = false;
					if (this.CheckForMorgueBed() == CheckForBedResult.TRANSPORTED_TO_BED)
					{
						this.SwitchState(HospitalizationState.BeingTransportedToMorgue);
					}
					else
					{
						this.SwitchState(HospitalizationState.WaitingForMorgueBed);
					}
					return true;
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// Looks for the nearest free morgue table in a pathology ward. On success the table
		/// becomes the patient's bed through SwitchBed.
		/// </summary>
		private CheckForBedResult CheckForMorgueBed()
		{
			GameDBRoomType pathologyWardType = Database.Instance.GetEntry<GameDBRoomType>("DLC_ROOM_TYPE_PATHOLOGY_WARD");
			TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(this.m_entity.GetComponent<WalkComponent>().GetCurrentTile(), this.m_entity.GetComponent<WalkComponent>().GetFloorIndex(), this.m_entity.GetComponent<BehaviorPatient>().GetDepartment(), new string[]
			{
				"morgue_table"
			}, AccessRights.STAFF, pathologyWardType);
			if (tileObject == null)
			{
				this.m_state.m_bedWaitingStatus = BedWaitingStatus.WAITING_FOR_BED;
				return CheckForBedResult.NO_BED;
			}
			if (this.m_entity.GetComponent<StretcherComponent>().SetDestination(tileObject, LyingState.UNCOVERED, StretcherUse.RETURN_STRETCHER, BedReservation.FREE_BED, null, MovementType.WALKING, Vehicle.STRETCHER))
			{
				this.m_state.m_bedWaitingStatus = BedWaitingStatus.NONE;
				this.SwitchBed(tileObject);
				return CheckForBedResult.TRANSPORTED_TO_BED;
			}
			this.m_state.m_bedWaitingStatus = BedWaitingStatus.WAITING_FOR_TRANSPORT_TO_BED;
			return CheckForBedResult.NO_TRANSPORT;
		}

		/// <summary>
		/// Taking the patient away from here means the body is removed without an autopsy.
		/// </summary>
		private void UpdateStateWaitingForMorgueBed()
		{
			this.DeadPatientCheck();
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
			{
				this.ActuallyDie();
				return;
			}
			CheckForBedResult checkForBedResult = this.CheckForMorgueBed();
			if (checkForBedResult == CheckForBedResult.TRANSPORTED_TO_BED)
			{
				this.SwitchState(HospitalizationState.BeingTransportedToMorgue);
				return;
			}
			if (this.m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(2f) && !this.m_state.m_waitingForBedReported)
			{
				this.m_state.m_timeInState = 0f;
				if (checkForBedResult == CheckForBedResult.NO_BED)
				{
					NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_LONG_WAIT_FOR_MORGUE_TABLE", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
				}
				else
				{
					NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_LONG_WAIT_FOR_TRANSPORT", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
				}
				this.m_state.m_waitingForBedReported = true;
			}
		}

		/// <summary>
		/// Arrival after an autopsy gives the tweakable experience to every past doctor still
		/// present and waits for disposal. A first arrival books a doctor with no treatment, so the
		/// examination-and-treatment role is used, and the patient waits for the autopsy.
		/// </summary>
		public void UpdateStateBeingTransportedToMorgue()
		{
			this.DeadPatientCheck();
			if (this.m_entity.GetComponent<StretcherComponent>().IsIdle())
			{
				if (this.m_state.m_hadAutopsy)
				{
					foreach (EntityIDPointer<Entity> entityIDPointer in this.m_entity.GetComponent<BehaviorPatient>().m_state.m_pastDoctors)
					{
						if (entityIDPointer.GetEntity() != null)
						{
							entityIDPointer.GetEntity().GetComponent<EmployeeComponent>().AddSkillPointsToMainQualification(Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_PAST_DOCTORS_XP").Value);
						}
					}
					if (!this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
					{
						NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_AUTOPSY_FINISHED", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					}
					this.SwitchState(HospitalizationState.WaitingToBeDisposed);
					return;
				}
				if (!this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway)
				{
					NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_PATIENT_ON_PATHOLOGY", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					this.ReserveDoctor(null);
				}
				this.SwitchState(HospitalizationState.WaitingForAutopsy);
			}
		}

		public void UpdateStateWaitingForAutopsy(float deltaTime)
		{
			this.DeadPatientCheck();
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway || this.IsDeadPatientRoomBroken())
			{
				this.ActuallyDie();
				return;
			}
			ProcedureComponent procedureComponent = this.m_entity.GetComponent<ProcedureComponent>();
			// The timer is held at 0 while nothing is planned, so the 2 h notice in the
			// examination path counts only from when an autopsy is planned.
			if (procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.Count == 0)
			{
				this.m_state.m_timeInState = 0f;
			}
			if (procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.Count > 0)
			{
				this.TryToStartScheduledExamination(deltaTime);
			}
		}

		public void UpdateStateBeingTransportedToAutopsy()
		{
			this.DeadPatientCheck();
			this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
			this.MarkLyingPatient();
			if (this.m_entity.GetComponent<StretcherComponent>().IsIdle())
			{
				this.m_state.m_waitingForBedReported = false;
				this.GetMonitored();
				this.SwitchState(HospitalizationState.HavingAutopsy);
			}
		}

		/// <summary>
		/// After the autopsy the body goes back to its table (m_bed). A missing table ends with
		/// ActuallyDie.
		/// </summary>
		public void UpdateStateHavingAutopsy()
		{
			this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
			this.DeadPatientCheck();
			if (!this.m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				if (this.m_state.m_bed == null || this.m_state.m_bed.GetEntity() == null)
				{
					this.m_entity.LogError("Patient has a broken bed");
					this.m_state.m_bed = null;
					this.ActuallyDie();
					return;
				}
				if (this.m_state.m_bed != null && this.m_entity.GetComponent<StretcherComponent>().SetDestination(this.m_state.m_bed.GetEntity(), LyingState.UNCOVERED, StretcherUse.RETURN_STRETCHER, BedReservation.FREE_BED, null, MovementType.WALKING, this.GetTransportVehicle()))
				{
					this.StopMonitoring();
					this.SwitchState(HospitalizationState.BeingTransportedToMorgue);
					return;
				}
				if (this.m_state.m_bed.GetEntity().Owner != this.m_entity)
				{
					this.m_entity.LogWarning("Who stole my bed");
				}
			}
		}

		/// <summary>
		/// Disposal waits for the stretcher to be idle and then for the patient to be sent away or
		/// for the room to fail.
		/// </summary>
		public void UpdateStateWaitingTobeDisposed()
		{
			this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
			this.DeadPatientCheck();
			if (this.m_entity.GetComponent<StretcherComponent>().IsIdle() && (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_sentAway || this.IsDeadPatientRoomBroken()))
			{
				this.ActuallyDie();
			}
		}

		private bool IsDeadPatientRoomBroken()
		{
			Room roomAt = MapScriptInterface.Instance.GetRoomAt(this.m_entity.GetComponent<WalkComponent>());
			return roomAt == null || !roomAt.GetEquipmentOk();
		}

		/// <summary>
		/// Cancels planned hospitalizations and records the previous stay if it differs. ICU stays
		/// move the patient to the ICU department, and observation or trauma stays to emergency.
		/// The bed is only replaced when one is given.
		/// </summary>
		public void SetHospitalized(GameDBTreatment treatment, TileObject bed)
		{
			this.m_entity.GetComponent<ProcedureComponent>().CancelPlannedHospitalizations();
			if (this.m_state.m_hospitalizationTreatment != null && this.m_state.m_hospitalizationTreatment != treatment)
			{
				this.m_entity.GetComponent<ProcedureComponent>().AddFinishedHospitalization(this.m_state.m_hospitalizationTreatment.Entry, DayTime.Instance.RealTimeSecondsToIngameTimeHours(this.m_state.m_elapsedHospitalizationTime));
			}
			if (treatment.Procedure.HospitalizationLevel == HospitalizationLevel.ICU)
			{
				this.m_entity.GetComponent<BehaviorPatient>().ChangeDepartment(MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU")), false, false, treatment.Procedure.HospitalizationLevel);
			}
			else if (treatment.Procedure.HospitalizationLevel == HospitalizationLevel.OBSERVATION || treatment.Procedure.HospitalizationLevel == HospitalizationLevel.TRAUMA)
			{
				this.m_entity.GetComponent<BehaviorPatient>().ChangeDepartment(MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY")), false, false, treatment.Procedure.HospitalizationLevel);
			}
			this.m_state.m_hospitalizationTreatment = treatment;
			if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
			{
				this.m_entity.Log("Character " + this.m_entity.Name + " hospitalization treatment set to " + treatment.DatabaseID);
			}
			this.m_entity.GetComponent<ProcedureComponent>().SuppressSymptoms(treatment);
			if (bed != null)
			{
				this.m_state.m_bed = bed;
			}
		}

		/// <summary>
		/// Compares the seat with the bed entity the pointer resolves to.
		/// </summary>
		public bool IsInOwnBed()
		{
			return this.m_entity.GetComponent<WalkComponent>().IsSittingOn(this.m_state.m_bed.GetEntity());
		}

		/// <summary>
		/// A visitor is spawned only when both database entries exist, the patient has had no
		/// visitor and has none now, the department allows visits and a valid lounge exists.
		/// </summary>
		private void CheckVisitor()
		{
			if (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null && Database.Instance.GetEntry<GameDBTweakableFloat>("DLC_VISITORS_ENABLED") != null && !this.m_entity.GetComponent<BehaviorPatient>().m_state.m_hadVisitor && this.m_entity.GetComponent<BehaviorPatient>().m_state.m_visitor == null && !this.m_entity.GetComponent<BehaviorPatient>().GetDepartment().GetDepartmentType().NoVisitors && this.CheckVisitorLounge())
			{
				Entity visitor = SolrelixEntityFactory.CreateVisitorForPatient(this.m_entity, Hospital.Instance.GetGroundFloor(), MapScriptInterface.Instance.GetRandomSpawnPosition());
				Hospital.Instance.GetGroundFloor().AddCharacter(visitor);
				this.m_entity.GetComponent<BehaviorPatient>().m_state.m_visitor = visitor;
				this.m_entity.LogWarning("Visitor spawned!");
			}
		}

		public bool CheckVisitorLounge()
		{
			GameDBRoomType loungeType = Database.Instance.GetEntry<GameDBRoomType>("DLC_ROOM_TYPE_LOUNGE");
			Room room = MapScriptInterface.Instance.FindValidRoomWithType(loungeType, this.m_entity.GetComponent<BehaviorPatient>().GetDepartment());
			return room != null;
		}

		public bool IsHospitalized()
		{
			return !(this.m_state.m_hospitalizationTreatment.Entry == null);
		}

		/// <summary>
		/// Once either stabilization flag is set, each call tries to start the procedure. Otherwise
		/// the flag matching an ICU or trauma stay is set for later.
		/// </summary>
		public void StabilizationCheck()
		{
			if (this.m_state.m_icuStabilization || this.m_state.m_traumaStabilization)
			{
				this.StabilizationProcedureCheck();
				return;
			}
			if (this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
			{
				this.m_state.m_icuStabilization = true;
				return;
			}
			if (this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
			{
				this.m_state.m_traumaStabilization = true;
			}
		}

		/// <summary>
		/// False only when a stabilization procedure applies but is unavailable. It returns true
		/// when a procedure is already running, when none applies, or when one starts. Example:
		/// trauma flag set, procedure component idle, scene available means it starts and true is
		/// returned.
		/// </summary>
		public bool StabilizationProcedureCheck()
		{
			if (!this.m_entity.GetComponent<ProcedureComponent>().IsBusy())
			{
				GameDBProcedure gameDBProcedure = null;
				if (this.m_state.m_icuStabilization)
				{
					gameDBProcedure = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_ICU_STABILIZATION");
				}
				if (this.m_state.m_traumaStabilization)
				{
					gameDBProcedure = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_TRAUMA_STABILIZATION");
				}
				if (gameDBProcedure != null)
				{
					if (this.m_entity.GetComponent<ProcedureComponent>().GetProcedureAvailabilty(gameDBProcedure, this.m_entity, this.m_entity.GetComponent<BehaviorPatient>().GetDepartment(), MapScriptInterface.Instance.GetRoomAt(this.m_state.m_bed.GetEntity().m_state.m_position, this.m_state.m_bed.GetEntity().GetFloorIndex()), AccessRights.STAFF, EquipmentListRules.ANY) == ProcedureSceneAvailability.AVAILABLE)
					{
						this.m_entity.GetComponent<ProcedureComponent>().StartProcedure(gameDBProcedure, this.m_entity, this.m_entity.GetComponent<BehaviorPatient>().GetDepartment(), MapScriptInterface.Instance.GetRoomAt(this.m_state.m_bed.GetEntity().m_state.m_position, this.m_state.m_bed.GetEntity().GetFloorIndex()), AccessRights.STAFF, EquipmentListRules.ANY);
						this.m_entity.GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData.m_todaysStatistics.m_stabilizations++;
						return true;
					}
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Keeps a flag only if it still matches the current stay and clears both otherwise, so a
		/// stay change ends pending stabilization.
		/// </summary>
		public bool SafetyStabilizationCheck()
		{
			if (this.m_state.m_icuStabilization && this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
			{
				return true;
			}
			if (this.m_state.m_traumaStabilization && this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
			{
				return true;
			}
			this.m_state.m_traumaStabilization = false;
			this.m_state.m_icuStabilization = false;
			return false;
		}

		/// <summary>
		/// Immobile symptoms always forbid walking. Otherwise the department can pin normal or
		/// high-priority wards as immobile, and no stay, ICU, trauma and observation stays still
		/// allow walking.
		/// </summary>
		public bool IsAllowedToWalk()
		{
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.HasImmobileSymptom())
			{
				return false;
			}
			GameDBTreatment hospitalizationTreatment = this.GetHospitalizationTreatment();
			return (hospitalizationTreatment == null || hospitalizationTreatment.Procedure.HospitalizationLevel != HospitalizationLevel.NORMAL || this.m_entity.GetComponent<BehaviorPatient>().GetDepartment().GetDepartmentType().ForcedMobilityNormal != PatientMobility.IMOBILE) && (hospitalizationTreatment == null || hospitalizationTreatment.Procedure.HospitalizationLevel != HospitalizationLevel.HIGH_PRIORITY || this.m_entity.GetComponent<BehaviorPatient>().GetDepartment().GetDepartmentType().ForcedMobilityHDU != PatientMobility.IMOBILE);
		}

		public bool IsHospitalizedSleeping()
		{
			return this.m_state.m_hospitalizationState == HospitalizationState.Sleeping;
		}

		/// <summary>
		/// First asks, as a query with staff ignored, whether the collapse can run on free
		/// equipment. If so, any existing reservation is cancelled so the collapse can be reserved
		/// and started at once.
		/// </summary>
		public bool TryToCollapseInBed()
		{
			ProcedureComponent procedureComponent = this.m_entity.GetComponent<ProcedureComponent>();
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			ProcedureScene procedureScene = ProcedureSceneFactory.CreateProcedureScene(behaviorPatient.m_state.m_collapseProcedure.Entry, this.m_entity, behaviorPatient.GetDepartment(), null, AccessRights.PATIENT_PROCEDURE, ProcedureSceneType.QUERY, EquipmentListRules.ONLY_FREE, StaffSelectionRules.IGNORE);
			if (procedureScene.m_availability == ProcedureSceneAvailability.AVAILABLE)
			{
				procedureComponent.CancelReservation();
			}
			if (procedureComponent.ReserveProcedure(behaviorPatient.m_state.m_collapseProcedure.Entry, this.m_entity, behaviorPatient.GetDepartment(), null, AccessRights.PATIENT_PROCEDURE, behaviorPatient.m_state.m_collapseProcedure.Entry.DatabaseID.ToString(), true) == ProcedureSceneAvailability.AVAILABLE)
			{
				this.m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_COLLAPSE", 5f);
				if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_bookmarked)
				{
					NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_FAVORITE_PATIENT_COLLAPSING", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
				}
				else if (this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY") || this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU") || this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
				{
					NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_MONITORED_PATIENT_COLLAPSING", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
				}
				else
				{
					NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_PATIENT_COLLAPSING", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
				}
				// The alarm sound plays for every stay except a normal ward.
				if (this.m_state.m_hospitalizationTreatment.Entry != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_NORMAL"))
				{
					this.m_entity.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_COLLAPSING_PATIENT", SoundEventCategory.SFX, 1f, 0f, true, false);
				}
				procedureComponent.StartReservedProcedure(this.m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseProcedure.Entry, this.m_entity);
				this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
				this.m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_hospitalizationCollapsed++;
				this.m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseCount++;
				this.SwitchState(HospitalizationState.CollapsingInBed);
				return true;
			}
			return false;
		}

		/// <summary>
		/// An observation patient below High worst possible hazard leaves hospitalization. Any
		/// other patient searches for a new bed suited to their current hazard.
		/// </summary>
		public void HospitalizationChange()
		{
			if (this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION") && this.m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.GetWorstPossibleHazard() < SymptomHazard.High)
			{
				this.CheckBedCabinet(true);
				this.m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
				this.m_entity.GetComponent<BehaviorPatient>().m_state.m_patientState = PatientState.Idle;
				this.ResetHospitalization();
				return;
			}
			this.SwitchState(HospitalizationState.FindNewBed);
		}

		/// <summary>
		/// Replans for bookmarked patients, and for high-priority and ICU stays.
		/// </summary>
		public void ActivatedSymptomCheck(float deltaTime)
		{
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_bookmarked)
			{
				this.PlanTheNextStep(deltaTime);
				return;
			}
			if (this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY") || this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
			{
				this.PlanTheNextStep(deltaTime);
			}
		}

		/// <summary>
		/// A free patient takes the next step now. A busy one only has examinations and treatments
		/// planned, to be started later.
		/// </summary>
		private void PlanTheNextStep(float deltaTime)
		{
			if (this.IsFree())
			{
				this.SelectNextStep(deltaTime);
				return;
			}
			ProcedureComponent procedureComponent = this.m_entity.GetComponent<ProcedureComponent>();
			Room roomAt = MapScriptInterface.Instance.GetRoomAt(this.m_entity.GetComponent<WalkComponent>());
			procedureComponent.PlanPreemptiveExaminationsForMedicalCondition(this.m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition, this.m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), roomAt, true);
			this.m_entity.GetComponent<ProcedureComponent>().PlanAllTreatments(this.m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition, true, false);
		}

		/// <summary>
		/// In bed, eating or sleeping counts as free. Visits further exclude sleeping and any
		/// planned procedure.
		/// </summary>
		public bool IsFree()
		{
			return this.m_state.m_hospitalizationState == HospitalizationState.InBed || this.m_state.m_hospitalizationState == HospitalizationState.Eating || this.m_state.m_hospitalizationState == HospitalizationState.Sleeping;
		}

		public bool IsFreeForVisit()
		{
			return (this.m_state.m_hospitalizationState == HospitalizationState.InBed || this.m_state.m_hospitalizationState == HospitalizationState.Eating) && !this.m_entity.GetComponent<ProcedureComponent>().HasAnyPlannedProcedures();
		}

		/// <summary>
		/// Returns 0.5 for ICU, 0.75 for high priority and 1 otherwise.
		/// </summary>
		public float CheckUpTime()
		{
			if (this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
			{
				return 0.5f;
			}
			if (this.m_state.m_hospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY"))
			{
				return 0.75f;
			}
			return 1f;
		}

		public bool IsMonitored()
		{
			return (this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU") || this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY")) && this.IsFree();
		}

		/// <summary>
		/// False once dead or dying and in the transport, waiting, leaving and Idle states listed,
		/// which pauses the stay clock in Update.
		/// </summary>
		public bool ShouldCountHospitalizationTime()
		{
			return !this.m_state.m_dead && !this.m_entity.GetComponent<BehaviorPatient>().m_state.m_deathTriggered && this.m_state.m_hospitalizationState != HospitalizationState.Idle && this.m_state.m_hospitalizationState != HospitalizationState.GoingToBed && this.m_state.m_hospitalizationState != HospitalizationState.WaitingForTransport && this.m_state.m_hospitalizationState != HospitalizationState.WaitingForStabilization && this.m_state.m_hospitalizationState != HospitalizationState.BeingTransportedFromAmbulance && this.m_state.m_hospitalizationState != HospitalizationState.BeingTransportedFromExamination && this.m_state.m_hospitalizationState != HospitalizationState.BeingTransportedFromTreatment && this.m_state.m_hospitalizationState != HospitalizationState.BeingTransportedToExamination && this.m_state.m_hospitalizationState != HospitalizationState.BeingTransportedToTreatment && this.m_state.m_hospitalizationState != HospitalizationState.BeingTransportedBackToRoom && this.m_state.m_hospitalizationState != HospitalizationState.NoHospitalization && this.m_state.m_hospitalizationState != HospitalizationState.Leaving && this.m_state.m_hospitalizationState != HospitalizationState.Dead;
		}

		/// <summary>
		/// Cancels the reservation, unhooks the doctor if still working on this patient, counts the
		/// patient as untreated and dead, and scores each past doctor with satisfaction and
		/// discomfort capped at 100.
		/// </summary>
		public void Die()
		{
			this.m_entity.GetComponent<ProcedureComponent>().CancelReservation();
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() != null)
			{
				BehaviorDoctor behaviorDoctor = this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>();
				if (behaviorDoctor != null && behaviorDoctor.CurrentPatient == this.m_entity)
				{
					behaviorDoctor.CurrentPatient = null;
					this.m_entity.GetComponent<BehaviorPatient>().SetDoctor(null);
					this.m_entity.GetComponent<BehaviorPatient>().m_state.m_doctorAssignedByPlayer = false;
				}
			}
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_department != null)
			{
				Department department = this.m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity();
				department.RemovePatient(this.m_entity);
				department.m_departmentPersistentData.m_todaysStatistics.m_untreatedPatients++;
				this.m_entity.GetComponent<BehaviorPatient>().CountDeadPatient();
				this.m_entity.GetComponent<BehaviorPatient>().m_state.m_untreated = true;
			}
			this.m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.GetLastCollapseSymptom().m_killedPatient = true;
			this.m_entity.GetComponent<SpeechComponent>().HideBubble();
			InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			foreach (EntityIDPointer<Entity> entityIDPointer in behaviorPatient.m_state.m_pastDoctors)
			{
				if (entityIDPointer.GetEntity() != null)
				{
					entityIDPointer.GetEntity().GetComponent<BehaviorDoctor>().AddPatientScore(Math.Min(100, this.m_entity.GetComponent<MoodComponent>().GetTotalSatisfaction()), Math.Min(100, this.m_entity.GetComponent<MoodComponent>().GetTotalDiscomfort()), behaviorPatient.m_state.m_collapseCount, (behaviorPatient.m_state.m_medicalCondition.m_wrongDiagnoses == null) ? 0 : behaviorPatient.m_state.m_medicalCondition.m_wrongDiagnoses.Count, true);
				}
			}
			// With death enabled the patient goes to pathology or disappears. Otherwise the case
			// is lost and the body waits for an ambulance.
			if (Hospital.Instance.m_state.m_hospitalConfiguration.m_deathEnabled)
			{
				NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_PATIENT_DIED", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
				if (this.CheckPathologyDepartment())
				{
					return;
				}
				this.ActuallyDie();
			}
			else
			{
				NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_LOST_CASE", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
				this.SwitchState(HospitalizationState.AlmostDeadWaitingForTransport);
			}
			// Releases the bed only if it is still set. ActuallyDie clears it first, and the
			// pathology return skips this step.
			if (this.m_state.m_bed != null)
			{
				this.m_state.m_bed.GetEntity().User = null;
				this.m_state.m_bed.GetEntity().m_state.m_compositeParent.GetEntity().SetOwnerToAllParts(null);
			}
			Room roomAt = MapScriptInterface.Instance.GetRoomAt(this.m_entity.GetComponent<WalkComponent>());
			if (roomAt != null)
			{
				roomAt.CheckAmbience();
			}
		}

		/// <summary>
		/// During zombie time the patient leaves the bed and walks to a spawn point with greenish
		/// skin, keeping the blue channel. Otherwise the bed is released and the model fades out
		/// with 20f.
		/// </summary>
		public void ActuallyDie()
		{
			this.DeadPatientCheck();
			if (Hospital.Instance.IsZombieTime())
			{
				this.CheckBedCabinet(true);
				this.ClearBed();
				this.m_entity.GetComponent<WalkComponent>().GetReadyToLeaveBed();
				this.m_entity.GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomSpawnPosition(), 0, MovementType.WALKING);
				this.m_entity.GetComponent<AnimModelComponent>().m_state.m_colorSkin = new Vector3(0.3f, 0.4f, this.m_entity.GetComponent<AnimModelComponent>().m_state.m_colorSkin.z);
			}
			else
			{
				this.ClearBed();
				this.m_entity.GetComponent<AnimModelComponent>().FadeOut(20f);
			}
			if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_eventState == PatientEventState.ACTIVE && this.m_state.m_deleteFromHistory)
			{
				this.m_entity.GetComponent<BehaviorPatient>().m_state.m_eventState = PatientEventState.HOSPITAL_FINISHED;
			}
			this.SwitchState(HospitalizationState.Dead);
		}

		/// <summary>
		/// The first two parts of the composite bed show frame 1 when covered, 2 when covered and
		/// fully bandaged, and 0 when uncovered. Each covered ICU patient gets a respirator
		/// animation, or a head bubble if infectious.
		/// </summary>
		public void GetCovered(LyingState lyingState)
		{
			bool isFullyBandaged = this.m_entity.GetComponent<BehaviorPatient>().MainSymptomTreated() && this.m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.FullyBandaged;
			int partIndex = 0;
			foreach (EntityIDPointer<TileObject> entityIDPointer in this.m_state.m_bed.GetEntity().m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts)
			{
				if (partIndex < 2)
				{
					entityIDPointer.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame((lyingState == LyingState.COVERED) ? (isFullyBandaged ? 2 : 1) : 0);
				}
				partIndex++;
			}
			if (isFullyBandaged)
			{
				this.m_entity.GetComponent<AnimModelComponent>().SetClothingLevel(DressLevel.HEAD_BANDAGE);
			}
			if (lyingState == LyingState.COVERED)
			{
				if (this.m_state.m_hospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
				{
					if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.IsInfectious())
					{
						this.m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle_head_bubble", true);
						return;
					}
					this.m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle_head_respirator", true);
					return;
				}
				else
				{
					if (this.m_state.m_oxygenMask)
					{
						this.m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle_head_oxygen", true);
						return;
					}
					this.m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle_head", this.m_entity.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(), true);
				}
			}
			else
			{
				this.m_entity.GetComponent<AnimModelComponent>().SetClothingLevel(this.m_entity.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(DressLevel.FULL, false));
				this.m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle", this.m_entity.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(), true);
			}
		}

		private LyingState CheckLyingstate()
		{
			return (this.m_state.m_hospitalizationTreatment.Entry != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA")) ? LyingState.COVERED : LyingState.UNCOVERED;
		}

		/// <summary>
		/// Example: 30 in-game hours served against 24 prescribed is over, and exactly 24 is not.
		/// </summary>
		private bool IsHospitalizationTimeOver()
		{
			return DayTime.Instance.RealTimeSecondsToIngameTimeHours(this.m_state.m_elapsedHospitalizationTime) > this.m_state.m_prescribedHospitalizationTime;
		}

		/// <summary>
		/// True only when no treatments and no examinations are planned.
		/// </summary>
		private bool IsNothingPlanned()
		{
			ProcedureComponent procedureComponent = this.m_entity.GetComponent<ProcedureComponent>();
			return procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates.Count == 0 && procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates.Count == 0;
		}

		private bool IsOnObservation()
		{
			return this.m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION");
		}

		/// <summary>
		/// Unwraps the stored pointer and returns null when no stay is set.
		/// </summary>
		public GameDBTreatment GetHospitalizationTreatment()
		{
			if (this.m_state.m_hospitalizationTreatment == null)
			{
				return null;
			}
			return this.m_state.m_hospitalizationTreatment.Entry;
		}

		/// <summary>
		/// Stores the search mode for CheckForBed. Returns true whenever the department has any
		/// valid room for the stay, whether or not a bed was reached. The notification depends on
		/// the result and the mode.
		/// </summary>
		private bool FreeDepartmentBedCheck(RoomBedCheck roomBedCheck)
		{
			this.m_state.m_roomBedCheck = roomBedCheck;
			Department department = this.m_entity.GetComponent<BehaviorPatient>().GetDepartment();
			Room room = MapScriptInterface.Instance.FindValidRoomWithTags(this.m_state.m_hospitalizationTreatment.Entry.Procedure.RequiredRoomTags, department);
			if (room != null)
			{
				CheckForBedResult checkForBedResult = this.CheckForBed();
				if (checkForBedResult == CheckForBedResult.TRANSPORTED_TO_BED)
				{
					if (this.m_state.m_roomBedCheck == RoomBedCheck.CURRENT_ROOM)
					{
						NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_HOSPITALIZED_PATIENT_BED_TRANSFER", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					}
					else if (this.m_state.m_roomBedCheck == RoomBedCheck.ANY_ROOM)
					{
						NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_HOSPITALIZED_PATIENT_ROOM_TRANSFER", StringTable.GetInstance().GetLocalizedText(room.m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString(), new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					}
					this.SwitchState(HospitalizationState.BeingTransportedBackToRoom);
				}
				else
				{
					if (checkForBedResult == CheckForBedResult.NO_TRANSPORT)
					{
						if (this.m_state.m_roomBedCheck == RoomBedCheck.CURRENT_ROOM)
						{
							NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_HOSPITALIZED_PATIENT_ROOM_NO_TRANSFER_NEW_BED_WAIT", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
						}
						else if (this.m_state.m_roomBedCheck == RoomBedCheck.ANY_ROOM)
						{
							NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_HOSPITALIZED_PATIENT_ROOM_NO_TRANSFER_BED_WAIT", StringTable.GetInstance().GetLocalizedText(room.m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString(), new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
						}
					}
					else if (this.m_state.m_roomBedCheck == RoomBedCheck.CURRENT_ROOM)
					{
						NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_HOSPITALIZED_PATIENT_ROOM_TRANSFER_NEW_BED_WAIT", StringTable.GetInstance().GetLocalizedText(room.m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString(), new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					}
					else if (this.m_state.m_roomBedCheck == RoomBedCheck.ANY_ROOM)
					{
						NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_HOSPITALIZED_PATIENT_ROOM_TRANSFER_BED_WAIT", StringTable.GetInstance().GetLocalizedText(room.m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString(), new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					}
					this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
					this.SwitchState(HospitalizationState.WaitingForBed);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Trauma patients keep their clothes. Fully bandaged patients in their own bed get the
		/// head-bandage level.
		/// </summary>
		public void ChangeToPajamas()
		{
			if (this.GetHospitalizationTreatment() != Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
			{
				DressLevel treatedSymptomDressLevel = this.m_entity.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(DressLevel.FULL, false);
				if (this.m_entity.GetComponent<BehaviorPatient>().MainSymptomTreated() && this.m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.FullyBandaged && this.m_entity.GetComponent<HospitalizationComponent>().IsInOwnBed())
				{
					treatedSymptomDressLevel = DressLevel.HEAD_BANDAGE;
				}
				this.m_entity.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[]
				{
					"CLTHSTL_MALE_PAJAMAS",
					"CLTHSTL_FEMALE_PAJAMAS"
				}, null, treatedSymptomDressLevel);
			}
		}

		/// <summary>
		/// Normal stays are not monitored. A heart monitor counts only within Manhattan distance 3
		/// of the patient. Example: patient at (10, 5) and monitor at (12, 6) is 3 and turns on,
		/// while (13, 6) is 4 and does not.
		/// </summary>
		public void GetMonitored()
		{
			if (this.m_state.m_hospitalizationTreatment == null)
			{
				return;
			}
			if (this.m_state.m_hospitalizationTreatment.Entry.Procedure.HospitalizationLevel != HospitalizationLevel.NORMAL)
			{
				Vector2i currentTile = this.m_entity.GetComponent<WalkComponent>().GetCurrentTile();
				Room roomAt = MapScriptInterface.Instance.GetRoomAt(this.m_entity.GetComponent<WalkComponent>());
				if (roomAt == null)
				{
					this.m_entity.LogWarning("Patient is not in a room when checking for heart monitors");
					return;
				}
				TileObject heartMonitor = MapScriptInterface.Instance.FindClosestObjectWithTags(currentTile, roomAt, new string[]
				{
					"heart_monitoring"
				});
				if (heartMonitor != null)
				{
					if (Math.Abs(currentTile.m_x - heartMonitor.m_state.m_position.m_x) + Math.Abs(currentTile.m_y - heartMonitor.m_state.m_position.m_y) <= 3)
					{
						heartMonitor.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
						// The list is replaced only when a nearby heart monitor is found. ICU life
						// support and ventilators are then added under the same distance rule.
						this.m_state.m_monitoringObjects.Clear();
						this.m_state.m_monitoringObjects.Add(heartMonitor);
					}
					if (roomAt.m_roomPersistentData.m_roomType.Entry == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_INTENSIVE_CARE_UNIT"))
					{
						TileObject lifeSupport = MapScriptInterface.Instance.FindClosestObjectWithTags(currentTile, roomAt, new string[]
						{
							"life_support"
						});
						if (lifeSupport != null)
						{
							if (Math.Abs(currentTile.m_x - lifeSupport.m_state.m_position.m_x) + Math.Abs(currentTile.m_y - lifeSupport.m_state.m_position.m_y) <= 3)
							{
								lifeSupport.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
								this.m_state.m_monitoringObjects.Add(lifeSupport);
							}
						}
						TileObject ventilator = MapScriptInterface.Instance.FindClosestObjectWithTags(currentTile, roomAt, new string[]
						{
							"mechanical_ventilator"
						});
						if (ventilator != null)
						{
							if (Math.Abs(currentTile.m_x - ventilator.m_state.m_position.m_x) + Math.Abs(currentTile.m_y - ventilator.m_state.m_position.m_y) <= 3)
							{
								ventilator.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
								this.m_state.m_monitoringObjects.Add(ventilator);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns each device still present to frame 0 and empties the list.
		/// </summary>
		public void StopMonitoring()
		{
			foreach (EntityIDPointer<TileObject> entityIDPointer in this.m_state.m_monitoringObjects)
			{
				if (entityIDPointer.GetEntity() != null)
				{
					entityIDPointer.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				}
			}
			this.m_state.m_monitoringObjects.Clear();
		}

		/// <summary>
		/// Any free decoration in the room gives the nice-environment modifier. Otherwise the
		/// patient gets the ugly one. Trauma centers are skipped.
		/// </summary>
		private void CheckRoomSatisfactionBonuses()
		{
			Room roomAt = MapScriptInterface.Instance.GetRoomAt(this.m_entity.GetComponent<WalkComponent>());
			if (roomAt != null && roomAt.m_roomPersistentData.m_roomType != Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_TRAUMA_CENTER"))
			{
				TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(this.m_entity, null, this.m_entity.GetComponent<GridComponent>().GetGridPosition(), roomAt, "decoration", AccessRights.PATIENT, false, null, false);
				if (tileObject != null)
				{
					if (this.m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_UGLY_ENVIRONMENT"))
					{
						this.m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_UGLY_ENVIRONMENT");
					}
					this.m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_NICE_ENVIRONMENT");
					return;
				}
				if (this.m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_NICE_ENVIRONMENT"))
				{
					this.m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_NICE_ENVIRONMENT");
				}
				this.m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_UGLY_ENVIRONMENT");
			}
		}

		/// <summary>
		/// Frames of the bedside cabinet: forced clean gives 0. A meal waiting gives 4 on a normal
		/// ward and 2 otherwise, one higher after a visitor. No meal gives 0, or 1 after a visitor.
		/// Trauma centers and ICU rooms have no cabinet logic.
		/// </summary>
		private void CheckBedCabinet(bool forceCleanCabinet = false)
		{
			Room roomAt = MapScriptInterface.Instance.GetRoomAt(this.m_entity.GetComponent<WalkComponent>());
			if (roomAt != null && roomAt.m_roomPersistentData.m_roomType != Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_TRAUMA_CENTER") && roomAt.m_roomPersistentData.m_roomType != Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_INTENSIVE_CARE_UNIT"))
			{
				TileObject connectedSlotObject = this.m_state.m_bed.GetEntity().GetConnectedSlotObject(0);
				if (connectedSlotObject != null)
				{
					if (forceCleanCabinet)
					{
						connectedSlotObject.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
						return;
					}
					if (this.m_state.m_lunchReady && !this.m_state.m_lunchEaten)
					{
						if (this.m_entity.GetComponent<ProcedureComponent>().GetCurrentospitalizationLevel() == HospitalizationLevel.NORMAL)
						{
							if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_hadVisitor)
							{
								connectedSlotObject.GetComponent<AnimatedObjectComponent>().ForceFrame(5);
								return;
							}
							connectedSlotObject.GetComponent<AnimatedObjectComponent>().ForceFrame(4);
							return;
						}
						else
						{
							if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_hadVisitor)
							{
								connectedSlotObject.GetComponent<AnimatedObjectComponent>().ForceFrame(3);
								return;
							}
							connectedSlotObject.GetComponent<AnimatedObjectComponent>().ForceFrame(2);
							return;
						}
					}
					else
					{
						if (this.m_entity.GetComponent<BehaviorPatient>().m_state.m_hadVisitor)
						{
							connectedSlotObject.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
							return;
						}
						connectedSlotObject.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
					}
				}
			}
		}

		public bool IsBeingTransported()
		{
			return this.m_state.m_hospitalizationState == HospitalizationState.BeingTransportedBackToRoom || this.m_state.m_hospitalizationState == HospitalizationState.BeingTransportedToExamination || this.m_state.m_hospitalizationState == HospitalizationState.BeingTransportedToTreatment || this.m_state.m_hospitalizationState == HospitalizationState.BeingTransportedFromAmbulance || this.m_state.m_hospitalizationState == HospitalizationState.BeingTransportedFromExamination || this.m_state.m_hospitalizationState == HospitalizationState.BeingTransportedFromTreatment || this.m_state.m_hospitalizationState == HospitalizationState.BeingTransportedToMorgue;
		}

		public bool IsBeingStabilized()
		{
			return this.m_state.m_hospitalizationState == HospitalizationState.WaitingForStabilization || this.m_state.m_hospitalizationState == HospitalizationState.BeingStabilized;
		}

		public bool IsDeadOnPathology()
		{
			return Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null && this.m_entity.GetComponent<BehaviorPatient>().GetDepartment().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY");
		}

		/// <summary>
		/// A reservation with fired staff is left untouched here. Any other reservation is
		/// cancelled when no planned examination matches it.
		/// </summary>
		public void CheckReservedExamination()
		{
			ProcedureComponent procedureComponent = this.m_entity.GetComponent<ProcedureComponent>();
			if (procedureComponent.m_state.m_reservedProcedureScript != null && !procedureComponent.m_state.m_reservedProcedureScript.GetEntity().HasAnyFiredEmployees())
			{
				bool reservationPlanned = false;
				foreach (PlannedExaminationState plannedExaminationState in procedureComponent.m_state.m_procedureQueue.m_plannedExaminationStates)
				{
					if (this.m_entity.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript != null && this.m_entity.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript.GetEntity().m_stateData.m_examination == plannedExaminationState.m_examination.Entry)
					{
						reservationPlanned = true;
					}
				}
				if (!reservationPlanned)
				{
					this.m_entity.LogWarning("Reserved script was invalid, releasing " + this.m_entity.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript);
					this.m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				}
			}
		}

		/// <summary>
		/// Unlike the examination check, fired staff invalidate the reservation. Surgery is also
		/// given up when other patients have critical surgery and this one does not.
		/// </summary>
		public void CheckReservedTreatment()
		{
			ProcedureComponent procedureComponent = this.m_entity.GetComponent<ProcedureComponent>();
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			if (procedureComponent.m_state.m_reservedProcedureScript != null)
			{
				bool reservationValid = false;
				if (!procedureComponent.m_state.m_reservedProcedureScript.GetEntity().HasAnyFiredEmployees())
				{
					foreach (PlannedTreatmentState plannedTreatmentState in procedureComponent.m_state.m_procedureQueue.m_plannedTreatmentStates)
					{
						if (this.m_entity.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript != null && this.m_entity.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript.GetEntity().m_stateData.m_treatment == plannedTreatmentState.m_treatment.Entry)
						{
							if (plannedTreatmentState.m_treatment.Entry.TreatmentType == TreatmentType.SURGERY && !behaviorPatient.HasCriticalSurgeryPlanned() && behaviorPatient.GetDepartment().HasAnyCriticalSurgeryScheduled())
							{
								this.m_entity.LogWarning("Reserved surgery will be cancelled because of more critical patients.");
							}
							else
							{
								reservationValid = true;
							}
						}
					}
				}
				if (!reservationValid)
				{
					this.m_entity.LogWarning("Reserved script was invalid, releasing " + this.m_entity.GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript);
					this.m_entity.GetComponent<ProcedureComponent>().CancelReservation();
				}
			}
		}

		/// <summary>
		/// Invalid but still existing. A deleted bed is handled in Update.
		/// </summary>
		private bool IsPatientBedBroken()
		{
			return this.m_state.m_bed != null && this.m_state.m_bed.GetEntity() != null && !this.m_state.m_bed.GetEntity().IsValid();
		}

		private bool IsPatientRoomBroken()
		{
			Room roomAt = MapScriptInterface.Instance.GetRoomAt(this.m_entity.GetComponent<WalkComponent>());
			return roomAt == null || !roomAt.GetEquipmentOk() || !roomAt.m_roomPersistentData.m_roomType.Entry.HasAnyTag(this.m_state.m_hospitalizationTreatment.Entry.Procedure.RequiredRoomTags);
		}

		/// <summary>
		/// Applies only inside the room. A missing room first tries transfer to another bed, a
		/// failing room waits for repair, and a failing bed waits for its repair.
		/// </summary>
		private bool IsRoomOrBedBroken()
		{
			if (!this.m_state.m_oustideRoom)
			{
				Room roomAt = MapScriptInterface.Instance.GetRoomAt(this.m_entity.GetComponent<WalkComponent>());
				if (roomAt == null)
				{
					if (this.FreeDepartmentBedCheck(RoomBedCheck.ANY_ROOM))
					{
						return true;
					}
					NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_HOSPITALIZED_PATIENT_NO_ROOM", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
					this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
					this.SwitchState(HospitalizationState.WaitingForRoomFix);
					return true;
				}
				else
				{
					if (!roomAt.GetEquipmentOk())
					{
						NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_HOSPITALIZED_PATIENT_BROKEN_ROOM", StringTable.GetInstance().GetLocalizedText(roomAt.m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString(), new string[0]), string.Empty, string.Empty, 0, 0, 0, 0, null, null);
						this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
						this.SwitchState(HospitalizationState.WaitingForRoomFix);
						return true;
					}
					if (this.IsPatientBedBroken())
					{
						NotificationManager.GetInstance().AddMessage(this.m_entity, "NOTIF_HOSPITALIZED_PATIENT_BROKEN_BED", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
						this.m_state.m_procedureReservationStatus = ProcedureReservationStatus.NONE;
						this.SwitchState(HospitalizationState.WaitingForBedFix);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Checked only in bed or asleep. True when the patient's department differs from the
		/// room's and the patient is undiagnosed or belongs to another department.
		/// </summary>
		private bool IsPatientOnWrongDepartment()
		{
			BehaviorPatient behaviorPatient = this.m_entity.GetComponent<BehaviorPatient>();
			Department department = behaviorPatient.GetDepartment();
			Room roomAt = MapScriptInterface.Instance.GetRoomAt(this.m_entity.GetComponent<WalkComponent>());
			if (roomAt != null)
			{
				EntityIDPointer<Department> roomDepartment = roomAt.m_roomPersistentData.m_department;
				GameDBPointer<GameDBMedicalCondition> diagnosedMedicalCondition = behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition;
				GameDBDepartment departmentType = this.m_entity.GetComponent<BehaviorPatient>().BelongsToDepartment();
				if (this.m_state.m_hospitalizationState == HospitalizationState.InBed || this.m_state.m_hospitalizationState == HospitalizationState.Sleeping)
				{
					if ((EntityIDPointer<Department>)department != roomDepartment && (diagnosedMedicalCondition == null || departmentType != department.GetDepartmentType() || departmentType != roomDepartment.GetEntity().GetDepartmentType()))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Marks death once and stores the day. A death recorded on day 0 is moved to the current
		/// day once days begin counting.
		/// </summary>
		private void DeadPatientCheck()
		{
			if (!this.m_state.m_dead)
			{
				this.m_state.m_dead = true;
				this.m_state.m_dayDead = DayTime.Instance.GetDay();
			}
			if (this.m_state.m_dayDead == 0 && DayTime.Instance.GetDay() > 0)
			{
				this.m_state.m_dayDead = DayTime.Instance.GetDay();
			}
		}

		/// <summary>
		/// Scans every department object owned by this patient with the hospitalization tag, clears
		/// ownership and resets all composite frames. Exceptions are logged and swallowed so Update
		/// continues.
		/// </summary>
		private void TryToClearAbandonedBeds()
		{
			try
			{
				foreach (Department department in Hospital.Instance.m_departments)
				{
					foreach (EntityIDPointer<TileObject> entityIDPointer in department.m_departmentPersistentData.m_objects)
					{
						if (entityIDPointer.GetEntity().Owner == this.m_entity && entityIDPointer.GetEntity().HasTag("hospitalization"))
						{
							entityIDPointer.GetEntity().Owner = null;
							foreach (EntityIDPointer<TileObject> partPointer in entityIDPointer.GetEntity().m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts)
							{
								if (partPointer.GetEntity() != null)
								{
									partPointer.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(0);
								}
							}
							this.m_entity.LogError("Fixed headless bed?");
						}
					}
				}
			}
			catch (Exception ex)
			{
				this.m_entity.LogError("Failed to fix headless bed " + ex.Message);
			}
		}
	}
}
