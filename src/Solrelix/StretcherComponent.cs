/*
 * Moves one patient between places on a stretcher or wheelchair carried by a staff member, as a
 * state machine advanced once per Update. SetDestination stores the target, finds a carrier and a
 * free vehicle, claims both halves for the patient and sends the carrier walking. Update then runs
 * one handler per state, usually in this order: walking to the stretcher, bringing it, patient
 * getting on, covering, setting off, walking with the patient, uncovering. After that the patient
 * is either put into the destination bed (optionally covered) and the carrier released, or the
 * stretcher is left or destroyed and the component goes idle. Steps that follow a walk poll the
 * carrier's WalkComponent.IsBusy; the others wait for more than 1.0 of accumulated time in the
 * state. All progress lives in m_state, the object GetPersistentData hands out, so a component
 * rebuilt from that data resumes the same step.
 */
using System;
using System.Collections.Generic;
using GLib;

namespace Solrelix
{
	/// <summary>
	/// Attached to the patient entity, so m_entity is always the patient being carried and
	/// m_state.m_movingCharacter is the staff member doing the carrying.
	/// </summary>
	public class StretcherComponent : Component
	{
		/// <summary>
		/// Holds every field the state machine reads or writes, including the state, the time in
		/// it, both stretcher halves, the carrier and where the stretcher was picked up, so the
		/// machine can be saved and restored.
		/// </summary>
		public StretcherComponentPersistentData m_state;

		/// <summary>
		/// Pitch range handed to PlayLoopingSound each time the stretcher starts rolling, whether
		/// out, to the destination or on the way back.
		/// </summary>
		public const float MIN_SOUND_PITCH = 0.75f;
		public const float MAX_SOUND_PITCH = 1.25f;

		public const int WHEELCHAIR_STATIC = 0;
		public const int WHEELCHAIR_MOVING_EMPTY = 1;
		public const int WHEELCHAIR_MOVING_PATIENT = 2;

		/// <summary>
		/// These values line up with the frames forced on stretcher halves: 0 when uncovered, 1
		/// covered, 2 covered and dead, 3 covered with biohazard marking.
		/// </summary>
		public const int STRETCHER_EMPTY = 0;
		public const int STRETCHER_COVERED = 1;
		public const int STRETCHER_COVERED_DEAD = 2;
		public const int STRETCHER_COVERED_BIOHAZARD = 3;
		
		/// <summary>
		/// A new component starts idle through SwitchState, so the time counter is also zeroed and
		/// the switch is logged when debug printing is on.
		/// </summary>
		public StretcherComponent(Entity parent)
			: base(parent)
		{
			m_state = new StretcherComponentPersistentData();

			SwitchState(StretcherComponentState.Idle);
		}

		/// <summary>
		/// Used when restoring saved data: SwitchState is not called, so the stored state and its
		/// elapsed time are kept as they were.
		/// </summary>
		public StretcherComponent(Entity parent, StretcherComponentPersistentData state)
			: base(parent)
		{				
			m_state = state;
		}

		/// <summary>
		/// Every transition goes through here. Zeroing m_timeInState is what lets the timed states
		/// wait for more than 1.0 after entering before acting.
		/// </summary>
		public void SwitchState(StretcherComponentState state)
		{
			if (SettingsManager.Instance.m_debugSettings.m_printComponentMessages.m_value)
				m_entity.Log("StretcherComponent switched to " + state);

			m_state.m_stretcherState = state;
			m_state.m_timeInState = 0.0f;
		}

		/// <summary>
		/// Returns the live state object itself, so whatever saves it sees the current progress.
		/// </summary>
		public override object GetPersistentData()
		{
			return m_state;
		}

		/// <summary>
		/// Time accumulates even while idle, but it only matters after SwitchState resets it.
		/// </summary>
		public override void Update(float deltaTime)
		{
			m_state.m_timeInState += deltaTime;

			if (m_state.m_stretcherState != StretcherComponentState.Idle)
			{
				switch (m_state.m_stretcherState)
				{
					case StretcherComponentState.MovingCharacterWalkingWithPatient:
						UpdateStateMovingCharacterWalkingWithPatient();
						break;
					case StretcherComponentState.MovingCharacterWalkingToStretcher:
						UpdateStateMovingCharacterWalkingToStretcher();
						break;
					case StretcherComponentState.MovingCharacterBringingStretcher:
						UpdateStateMovingCharacterBringingStretcher();
						break;
					case StretcherComponentState.MovingToStretcher:
						UpdateStateMovingToStretcher();
						break;
					case StretcherComponentState.WaitingOnStretcherToBeCovered:
						UpdateStateWaitingOnStretcherToBeCovered();
						break;
					case StretcherComponentState.WaitingOnStretcher:
						UpdateStateWaitingOnStretcher();
						break;
					case StretcherComponentState.WaitingOnStretcherToBeUncovered:
						UpdateStateWaitingOnStretcherToBeUncovered();
						break;
					case StretcherComponentState.MovingToBed:
						UpdateStateMovingToBed();
						break;
					case StretcherComponentState.CoveringPatient:
						UpdateStateCoveringPatient();
						break;
					case StretcherComponentState.ReleasingMovingCharacter:
						UpdateStateReleasingMovingCharacter();
						break;
					// Idle is filtered out above, so any value reaching here is one with no
					// handler, and Update throws rather than silently stalling.
					default:
						throw new ArgumentOutOfRangeException();
				}
			}	
		}

		/// <summary>
		/// True both before any transport and after the component has returned to Idle at the end
		/// of a trip or on failure.
		/// </summary>
		public bool IsIdle()
		{
			return m_state.m_stretcherState == StretcherComponentState.Idle;
		}

		/// <summary>
		/// First step after SetDestination when the carrier is not already holding the stretcher.
		/// Nothing happens until the carrier's walk to the stretcher finishes; then the stretcher
		/// is picked up and the carrier is sent on to the patient.
		/// </summary>
		public void UpdateStateMovingCharacterWalkingToStretcher()
		{
			var movingCharacter = m_state.m_movingCharacter.GetEntity();
			
			if (!movingCharacter.GetComponent<WalkComponent>().IsBusy())
			{
				// Non-paramedic carriers were only told they were going to the stretcher; now that
				// they have reached it they get the same override message paramedics got up front.
				movingCharacter.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.OVERRIDE_BY_MOVING_STRETCHER));
				movingCharacter.GetComponent<AnimModelComponent>().SetDirection(m_state.m_stretcherMovingCharacterSide.GetEntity().GetDefaultStretcherOrientation());
			
				// The pick-up point is recorded here so ReleaseMovingCharacter can have the
				// stretcher returned to it later. A wheelchair stores its own position, a
				// stretcher the tile where a carrier stands to hold it.
				if (m_state.m_stretcherMovingCharacterSide.GetEntity().HasTag("wheelchair_patient"))
					m_state.m_originalStretcherPosition = new Vector2f(m_state.m_stretcherMovingCharacterSide.GetEntity().m_state.m_position);
				else
					m_state.m_originalStretcherPosition = m_state.m_stretcherMovingCharacterSide.GetEntity().GetDefaultAttachedCharacterPosition();	
				
				m_state.m_originalStretcherOrientation = m_state.m_stretcherMovingCharacterSide.GetEntity().Orientation;
				m_state.m_originalStretcherFloor = m_state.m_stretcherMovingCharacterSide.GetEntity().GetFloorIndex();
				
				// Both halves are attached and given the carrier as user only if the carrier is
				// not already their user, so repeated attachment is skipped.
				if (m_state.m_stretcherMovingCharacterSide.GetEntity().User != movingCharacter) 
				{
					m_state.m_stretcherMovingCharacterSide.GetEntity().User = movingCharacter;
					m_state.m_stretcherMovingCharacterSide.GetEntity().SetAttachedToCharacter(true);
					
					m_state.m_stretcherPatientSide.GetEntity().SetAttachedToCharacter(true);
					m_state.m_stretcherPatientSide.GetEntity().User = movingCharacter;
				}
				m_state.m_stretcherMovingCharacterSide.GetEntity().PlayLoopingSound(MIN_SOUND_PITCH, MAX_SOUND_PITCH);

				//	ugly hack to prevent scripts from trying to move the patient from behind the stretcher while he's being moved
				if (m_state.m_stretcherPatientSide.GetEntity().m_state.m_gameDBObject.Entry.HasTag("wheelchair_patient"))
					m_state.m_stretcherPatientSide.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
				
				// The patient-side half is always picked up; the carrier-side half is picked up
				// separately only when it is a different object, which is the stretcher case. A
				// wheelchair is one object used as both halves, so it is picked up once.
				MapScriptInterface.Instance.PickUpObject(m_state.m_stretcherPatientSide.GetEntity());
				
				if (m_state.m_stretcherMovingCharacterSide != m_state.m_stretcherPatientSide)
					MapScriptInterface.Instance.PickUpObject(m_state.m_stretcherMovingCharacterSide.GetEntity());

				// Only nurse carriers reserve the tiles under both halves here.
				if (movingCharacter.GetComponent<BehaviorNurse>() != null)
				{
					MapScriptInterface.Instance.ReserveTile(m_state.m_stretcherPatientSide.GetEntity().m_state.m_position,
						m_state.m_stretcherPatientSide.GetEntity(),
						m_state.m_stretcherPatientSide.GetEntity().GetFloorIndex());
					
					MapScriptInterface.Instance.ReserveTile(m_state.m_stretcherMovingCharacterSide.GetEntity().m_state.m_position,
						m_state.m_stretcherMovingCharacterSide.GetEntity(),
						m_state.m_stretcherMovingCharacterSide.GetEntity().GetFloorIndex());
				}			

				// Both halves get an immediate Update call right after their user and attachment
				// change, within the same step.
				m_state.m_stretcherMovingCharacterSide.GetEntity().Update(1, 0.0f);
				m_state.m_stretcherPatientSide.GetEntity().Update(1, 0.0f);
				
				if (m_state.m_movingCharacter.GetEntity() != null)
				{	
					// If the patient is sitting on an object such as a bed, the carrier heads for
					// that object's stretcher tile on the patient's floor; otherwise for the
					// position BehaviorPatient gives for a stretcher.
					if (m_entity.GetComponent<WalkComponent>().m_state.m_objectSittingOn != null)					
					{
						m_state.m_movingCharacter.GetEntity().GetComponent<WalkComponent>().SetDestination(m_entity.GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity().GetDefaultStretcherTile(),
							m_entity.GetComponent<WalkComponent>().GetFloorIndex(),							
							m_state.m_movementType);					
					}
					else
					{
						m_state.m_movingCharacter.GetEntity().GetComponent<WalkComponent>().SetDestination(m_entity.GetComponent<BehaviorPatient>().GetStretcherPosition(),
							m_entity.GetComponent<WalkComponent>().GetFloorIndex(),							
							m_state.m_movementType);					
					}
				}

				SwitchState(StretcherComponentState.MovingCharacterBringingStretcher);
			}
		}

		/// <summary>
		/// The carrier is now pushing the stretcher towards the patient. When the walk ends, the
		/// carrier is faced correctly, the rolling sound stops and the patient is prepared to get
		/// on.
		/// </summary>
		public void UpdateStateMovingCharacterBringingStretcher()
		{
			var movingCharacter = m_state.m_movingCharacter.GetEntity();
			
			// If the carrier-side half has been deleted meanwhile, the trip ends here: the error
			// is logged, a paramedic is put back on the ground floor and the component goes idle.
			if (m_state.m_stretcherMovingCharacterSide.GetEntity() == null)
			{
				m_entity.LogError("Somebody arrived for a patient with a deleted stretcher");

				if (movingCharacter.GetComponent<BehaviorParamedic>() != null)
					movingCharacter.GetComponent<WalkComponent>().Floor = Hospital.Instance.GetGroundFloor();

				SwitchState(StretcherComponentState.Idle);
				return;
			}

			if (!movingCharacter.GetComponent<WalkComponent>().IsBusy())
			{
				movingCharacter.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);

				// The carrier faces the same direction used when picking the destination: the
				// stretcher orientation of the object the patient sits on, or the patient's own
				// stretcher orientation.
				if (m_entity.GetComponent<WalkComponent>().m_state.m_objectSittingOn != null)
				{
					movingCharacter.GetComponent<AnimModelComponent>().SetDirection(m_entity.GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity().GetDefaultStretcherOrientation());
				}
				else
				{
					movingCharacter.GetComponent<AnimModelComponent>().SetDirection(m_entity.GetComponent<BehaviorPatient>().GetStretcherOrientation());
				}

				m_state.m_stretcherMovingCharacterSide.GetEntity().StopSounds();
				m_state.m_stretcherMovingCharacterSide.GetEntity().Update(1, 0.0f);
				m_state.m_stretcherPatientSide.GetEntity().Update(1, 0.0f);
											
				if (m_entity.GetComponent<WalkComponent>().m_state.m_objectSittingOn != null)
				{
					// When the patient leaves a bed that belongs to a composite object, the first
					// two parts are set to frame 0, the frame GetCoveredInBed replaces with 1 or 2
					// to show covers. Parts after the second are left alone.
					if ( m_entity.GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity().m_state.m_compositeParent != null)
					{
						int objectCount = 0;

						foreach (var part in m_entity.GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity().m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts)
						{
							if (objectCount < 2)
							{
								var tileObject = part.GetEntity();
								tileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
							}

							objectCount++;
						}
					}
				}

				// Monitoring stops before the patient leaves the bed; MovingToStretcher repeats
				// the call.
				m_entity.GetComponent<HospitalizationComponent>().StopMonitoring();
				
				// A patient sitting on an object is dressed for their treated symptoms and shown
				// lying in bed before the move onto the stretcher.
				if (m_entity.GetComponent<WalkComponent>().m_state.m_objectSittingOn != null)
				{
					m_entity.GetComponent<AnimModelComponent>().SetClothingLevel(m_entity.GetComponent<BehaviorPatient>().GetTreatedSymptomDressLevel(DressLevel.FULL, false));
					m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle",
						m_entity.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(),
						true);
				}
				
				SwitchState(StretcherComponentState.MovingToStretcher);
			}
		}

		/// <summary>
		/// After more than 1.0 in this state the patient is moved onto the patient-side half and
		/// shown in the pose that vehicle needs.
		/// </summary>
		public void UpdateStateMovingToStretcher()
		{			
			if (m_state.m_timeInState > 1.0f)
			{
				var patient = m_state.m_stretcherPatientSide.GetEntity();
				
				MoveToStretcher(patient);

				// A wheelchair patient sits rather than lies: the facing is converted back to a
				// standing direction, the lying flag cleared and the wheelchair forced to frame 2.
				if (patient.HasTag("wheelchair_patient"))
				{
					m_entity.GetComponent<AnimModelComponent>().SetDirection(Pathfinder.GetStandingDirection(m_entity.GetComponent<AnimModelComponent>().m_state.m_direction));
					m_entity.GetComponent<WalkComponent>().m_state.m_lying = false;

					m_entity.GetComponent<AnimModelComponent>().PlayAnimation("sit_wheelchair_idle", true);					
					patient.GetComponent<AnimatedObjectComponent>().ForceFrame(2);
				}
				else if (patient.HasTag("stretcher_patient_x"))
				{
					m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_stretcher_x_idle",
					m_entity.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(),
					true);
				}
				else
				{
					m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle",
					m_entity.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(),
					true);
				}
				
				m_entity.GetComponent<HospitalizationComponent>().StopMonitoring();

				// A nurse who was watching the patient is told the procedure is finished unless
				// that nurse is the carrier. The reference is cleared in both cases, so no message
				// is sent twice.
				if (m_entity.GetComponent<BehaviorPatient>().m_state.m_watchingNurse != null)
				{
					if (m_entity.GetComponent<BehaviorPatient>().m_state.m_watchingNurse != m_state.m_movingCharacter)
					{
						m_entity.GetComponent<BehaviorPatient>().m_state.m_watchingNurse.GetEntity().GetComponent<BehaviorNurse>().ReceiveMessage(new Message(Messages.NURSE_FINISHED_PROCEDURE));							
					}

					m_entity.GetComponent<BehaviorPatient>().m_state.m_watchingNurse = null;
				}
								
				SwitchState(StretcherComponentState.WaitingOnStretcherToBeCovered);
			}
		}

		/// <summary>
		/// After more than 1.0 the stretcher is shown covered. This only happens for the stretcher
		/// vehicle; a wheelchair skips straight to the sound and the next state.
		/// </summary>
		public void UpdateStateWaitingOnStretcherToBeCovered()
		{
			if (m_state.m_timeInState > 1.0f)
			{	
				bool dead = m_entity.GetComponent<HospitalizationComponent>().m_state.m_dead;

				if (m_state.m_vehicle == Vehicle.STRETCHER)
				{
					// Biohazard covering applies either when the department type asks for
					// biohazard stretchers and the patient has the high-priority hospitalization
					// treatment, or when the medical condition is infectious.
					bool biohazard = (m_entity.GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData.m_departmentType.Entry.BiohazardStretchersAtHDU
						&& m_entity.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY")) || m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.IsInfectious();

					// Death wins over biohazard: a dead infectious patient gets frame 2, a living
					// infectious one frame 3, anyone else frame 1.
					int stretcherFrame = dead ? 2 : biohazard ? 3 : 1;

					m_state.m_stretcherPatientSide.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(stretcherFrame);
					m_state.m_stretcherMovingCharacterSide.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(stretcherFrame);

					// Dead or biohazard patients are hidden entirely under the cover; others keep
					// their head visible in the pose that matches the stretcher type.
					if (dead || biohazard)
					{
						m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_hidden", true);
					}
					else if (m_state.m_stretcherPatientSide.GetEntity().HasTag("stretcher_patient_x"))
					{
						m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_stretcher_x_idle_head",
							m_entity.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(), 
							true);
					}
					else
					{
						m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_stretcher_idle_head",
							m_entity.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(), 
							true);
					}
				}
				
				m_entity.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_FOLEY_GETONBED", SoundEventCategory.SFX, 1.0f, 3.0f);
				
				SwitchState(StretcherComponentState.WaitingOnStretcher);
			}
		}

		/// <summary>
		/// After more than 1.0, the carrier sets off. A destination bed takes precedence over a
		/// plain point.
		/// </summary>
		public void UpdateStateWaitingOnStretcher()
		{
			if (m_state.m_timeInState > 1.0f)
			{
				var movingCharacter = m_state.m_movingCharacter.GetEntity();		
				
				if (m_state.m_destinationBed != null)
				{
					// The halves are attached again only if the carrier is not yet their user, for
					// example after a restore.
					if (m_state.m_stretcherMovingCharacterSide.GetEntity().User != movingCharacter)
					{
						m_state.m_stretcherMovingCharacterSide.GetEntity().SetAttachedToCharacter(true);
						m_state.m_stretcherMovingCharacterSide.GetEntity().User = movingCharacter;
					
						m_state.m_stretcherPatientSide.GetEntity().SetAttachedToCharacter(true);
					}
				
					m_state.m_stretcherMovingCharacterSide.GetEntity().PlayLoopingSound(MIN_SOUND_PITCH, MAX_SOUND_PITCH);
					
					m_state.m_stretcherPatientSide.GetEntity().User = null;
					m_state.m_stretcherPatientSide.GetEntity().User = movingCharacter;				
					// With a bed, the walk targets the bed's stretcher tile on the bed's floor.
					movingCharacter.GetComponent<WalkComponent>().SetDestination(m_state.m_destinationBed.GetEntity().GetDefaultStretcherTile(),
						m_state.m_destinationBed.GetEntity().GetFloorIndex(), 
						m_state.m_movementType);
					
					SwitchState(StretcherComponentState.MovingCharacterWalkingWithPatient);
				}
				else if (m_state.m_destination.lengthSquared() > 0.0f)
				{
					if (m_state.m_stretcherMovingCharacterSide.GetEntity().User != movingCharacter)
					{
						m_state.m_stretcherMovingCharacterSide.GetEntity().SetAttachedToCharacter(true);
						m_state.m_stretcherMovingCharacterSide.GetEntity().User = movingCharacter;
					
						m_state.m_stretcherPatientSide.GetEntity().SetAttachedToCharacter(true);
					}	
					
					m_state.m_stretcherMovingCharacterSide.GetEntity().PlayLoopingSound(MIN_SOUND_PITCH, MAX_SOUND_PITCH);
					
					m_state.m_stretcherPatientSide.GetEntity().User = null;
					m_state.m_stretcherPatientSide.GetEntity().User = movingCharacter;
					// A point destination is always walked to on floor 0.
					movingCharacter.GetComponent<WalkComponent>().SetDestination(m_state.m_destination,
						0, 
						m_state.m_movementType);
				
					SwitchState(StretcherComponentState.MovingCharacterWalkingWithPatient);
				}
			}
		}

		/// <summary>
		/// Runs every update while the carrier walks with the patient, leaving a blood trail under
		/// the patient-side half until the walk ends.
		/// </summary>
		public void UpdateStateMovingCharacterWalkingWithPatient()
		{
			var movingCharacter = m_state.m_movingCharacter.GetEntity();

			if (m_state.m_stretcherPatientSide.GetEntity() != null)
			{
				var patientPosition = m_state.m_stretcherPatientSide.GetEntity().m_state.m_movePosition.ToVector2i();						

				// The patient-side position is checked against the patient's floor size first. For
				// a 40 by 30 floor, x must be 0 to 39 and y 0 to 29; a position of (40, 5) only
				// logs a warning.
				if (patientPosition.m_x >= 0 && patientPosition.m_y >= 0 && patientPosition.m_x < m_entity.GetComponent<WalkComponent>().Floor.Size.m_x
					&& patientPosition.m_y < m_entity.GetComponent<WalkComponent>().Floor.Size.m_y)
				{	
					// Blood is added only on tiles with no object on them.
					if (!m_entity.GetComponent<WalkComponent>().Floor.m_tileObjects[patientPosition.m_x, patientPosition.m_y].HasAnyObject())
					{
						m_entity.GetComponent<WalkComponent>().AddBlood(patientPosition, false);			
					}
				}	
				else
				{
					m_entity.LogWarning("Stretcher outside of grid!");
				}
			}
				
			// When the carrier stops, it faces the destination bed if there is one and the
			// stretcher halves are updated once more.
			if (!movingCharacter.GetComponent<WalkComponent>().IsBusy())
			{
				movingCharacter.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);

				if (m_state.m_destinationBed != null)
					movingCharacter.GetComponent<AnimModelComponent>().SetDirection(m_state.m_destinationBed.GetEntity().GetDefaultStretcherOrientation());
				
				if (m_state.m_stretcherPatientSide.GetEntity() != null)
				{
					m_state.m_stretcherMovingCharacterSide.GetEntity().Update(1, 0.0f);
					m_state.m_stretcherPatientSide.GetEntity().Update(1, 0.0f);

					// For both the leave and destroy uses the stretcher is first put down on the
					// grid; destroying it happens later, when uncovering finishes without a bed.
					if (m_state.m_stretcherUse == StretcherUse.LEAVE_STRETCHER || m_state.m_stretcherUse == StretcherUse.DESTROY_STRETCHER)
					{
						PlaceStretcher();
					}
					
					m_state.m_stretcherMovingCharacterSide.GetEntity().StopSounds();
				}
				else
				{
					m_entity.LogError("Patient got transported on a deleted stretcher!??");
				}

				// The component moves on even when the patient-side half is gone, so the remaining
				// steps still run.
				SwitchState(StretcherComponentState.WaitingOnStretcherToBeUncovered);
			}
		}

		/// <summary>
		/// After more than 1.0 the patient is uncovered. Then the trip either continues into the
		/// bed or ends here when there is no destination bed.
		/// </summary>
		public void UpdateStateWaitingOnStretcherToBeUncovered()
		{
			if (m_state.m_timeInState > 1.0f)
			{
				// This flag is true only when the patient is dead, a destination bed exists and
				// that bed lacks the autopsy_table tag. Example: a dead patient brought to an
				// ordinary bed gives true, so the cover stays on and MovingToBed later covers them
				// in bed.
				bool autopsy = m_entity.GetComponent<HospitalizationComponent>().m_state.m_dead && (m_state.m_destinationBed != null) && (!m_state.m_destinationBed.GetEntity().HasTag("autopsy_table"));
				
				if (!autopsy || m_state.m_destinationBed == null) 
				{
					if (m_state.m_stretcherPatientSide.GetEntity() != null)
					{
						var patient = m_state.m_stretcherPatientSide.GetEntity();
						var patientCharacter = m_state.m_stretcherMovingCharacterSide.GetEntity();
					
						// A wheelchair keeps its frame here; only a stretcher's two halves are
						// reset to frame 0, the uncovered frame.
						if (!patient.HasTag("wheelchair_patient"))
						{
							patient.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
							patientCharacter.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
						} 
					}

					if (m_state.m_destinationBed != null && m_state.m_destinationBed.GetEntity() != null && m_state.m_destinationBed.GetEntity().HasTag("autopsy_table")) 
					{
						m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_autopsy_table_idle", 
							true);						
					}
					else
					{
						m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle", 
							m_entity.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(), 
							true);
					}
				}
				
				// Ending without a bed: ownership is dropped first, then the optional destroy, and
				// only after that are both half references cleared, because DestroyStretcher still
				// reads them.
				if (m_state.m_destinationBed != null)
				{	
					SwitchState(StretcherComponentState.MovingToBed);
				}
				else
				{	
					ResetStretcherOwner();

					//	destroying the stretcher's been delayed until all Entities no longer need its GLib.Entity internals during the update cycle
					if (m_state.m_stretcherUse == StretcherUse.DESTROY_STRETCHER)
						DestroyStretcher();
					
					m_state.m_stretcherMovingCharacterSide = null;
					m_state.m_stretcherPatientSide = null;

					SwitchState(StretcherComponentState.Idle);
				}
			}
		}

		/// <summary>
		/// Clears ownership on whichever halves still exist, skipping any that have been deleted.
		/// </summary>
		public void ResetStretcherOwner()
		{
			if (m_state.m_stretcherMovingCharacterSide.GetEntity() != null)
				m_state.m_stretcherMovingCharacterSide.GetEntity().Owner = null;

			if (m_state.m_stretcherPatientSide.GetEntity() != null)
				m_state.m_stretcherPatientSide.GetEntity().Owner = null;
		}

		/// <summary>
		/// Detaches both halves from the carrier and moves each onto the grid tile at its current
		/// move position, so the stretcher stays where the walk ended.
		/// </summary>
		public void PlaceStretcher()
		{
			if (m_state.m_stretcherMovingCharacterSide.GetEntity() != null)
			{
				m_state.m_stretcherMovingCharacterSide.GetEntity().SetAttachedToCharacter(false);
				m_state.m_stretcherMovingCharacterSide.GetEntity().User = null;

				m_state.m_stretcherPatientSide.GetEntity().SetAttachedToCharacter(false);
				m_state.m_stretcherPatientSide.GetEntity().User = null;

				MapScriptInterface.Instance.MoveObject(m_state.m_stretcherMovingCharacterSide.GetEntity(),
					m_state.m_stretcherMovingCharacterSide.GetEntity().m_state.m_movePosition.ToVector2i());
				
				MapScriptInterface.Instance.MoveObject(m_state.m_stretcherPatientSide.GetEntity(),
					m_state.m_stretcherPatientSide.GetEntity().m_state.m_movePosition.ToVector2i());
			}
			else
			{
				m_entity.LogError("Stretcher already gone!");
			}
		}

		/// <summary>
		/// Removes the stretcher's composite object from the floor the patient-side half is on and
		/// clears the patient's seat reference to it. It then removes ground-floor moving objects
		/// with no owner that still list the carrier as user.
		/// </summary>
		public void DestroyStretcher()
		{
			var stretcherParent = m_state.m_stretcherPatientSide.GetEntity();
			
			if (stretcherParent != null)
			{
				// The floor index is read before the composite object is removed, since it is
				// needed to look up the Floor.
				int floor = stretcherParent.GetFloorIndex();
				m_entity.GetComponent<WalkComponent>().m_state.m_objectSittingOn = null;
				
				m_state.m_stretcherMovingCharacterSide.GetEntity().User = null;
				m_state.m_stretcherPatientSide.GetEntity().User = null;

				Floor floorObject = Hospital.Instance.m_floors[floor];
				floorObject.RemoveCompositeObject(stretcherParent.m_state.m_compositeParent.GetEntity());
			}

			// Matching objects are collected first and removed in a second loop, so the collection
			// is not changed while it is being enumerated.
			List<TileObject> removeObjects = new List<TileObject>();
			foreach (var paramedicStretcherHalf in Hospital.Instance.GetGroundFloor().m_movingObjects)
			{
				if (paramedicStretcherHalf.m_state.m_owner == null && paramedicStretcherHalf.m_state.m_user == m_state.m_movingCharacter)
					removeObjects.Add(paramedicStretcherHalf);
			}
			foreach (var i in removeObjects)
			{	
				m_entity.LogWarning("Had to remove part of a moving stretcher that couldn't be placed.");
				Hospital.Instance.GetGroundFloor().m_movingObjects.Remove(i);
			}
		}

		/// <summary>
		/// Reached only from the uncovering step when a destination bed is set, so the bed
		/// reference is read without a null check.
		/// </summary>
		public void UpdateStateMovingToBed()
		{
			if (m_state.m_timeInState > 1.0f)
			{
				// Same test as in the uncovering step: dead and the bed is not an autopsy table.
				bool autopsy = m_entity.GetComponent<HospitalizationComponent>().m_state.m_dead && (!m_state.m_destinationBed.GetEntity().HasTag("autopsy_table"));
				var patient = m_state.m_stretcherPatientSide.GetEntity();
				var patientCharacter = m_state.m_stretcherMovingCharacterSide.GetEntity();
			
				// A missing patient-side half is logged, but the patient is still moved into the
				// bed.
				if (patient == null)
				{
					m_entity.LogError("Moving patient to bed from a broken stretcher!");
				} 
				else if(autopsy)
				{
					patient.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
					patientCharacter.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				}
				else if (patient.HasTag("wheelchair_patient"))
				{
					patient.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				}

				// The bed move happens before choosing the covering, since GetCoveredInBed and the
				// animations apply to the patient already lying in the bed.
				MoveToBed();

				// The dead case skips CoveringPatient: the bed is covered straight away and the
				// carrier is released.
				if (autopsy)
				{	
					GetCoveredInBed();					
					SwitchState(StretcherComponentState.ReleasingMovingCharacter);
				}
				else if (m_state.m_destinationlyingState == LyingState.UNCOVERED)
				{
					if (m_state.m_destinationBed.GetEntity().HasTag("autopsy_table"))
					{
						m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_autopsy_table_idle", 
							true);
					}
					else
					{
						m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle", 
							m_entity.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(), 
							true);
					}

					SwitchState(StretcherComponentState.ReleasingMovingCharacter);
				}
				else if (m_state.m_destinationlyingState == LyingState.COVERED)
				{
					SwitchState(StretcherComponentState.CoveringPatient);
				}			
			}
		}

		/// <summary>
		/// Sets the first two parts of the destination bed's composite object to frame 1, or to
		/// frame 2 when the main symptom is treated and the condition is marked fully bandaged; in
		/// that case the patient also gets a head bandage.
		/// </summary>
		private void GetCoveredInBed()
		{
			int objectCount = 0;
			
			var behavior = m_entity.GetComponent<BehaviorPatient>();
			bool bandaged = behavior.MainSymptomTreated() && behavior.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.FullyBandaged;

			foreach (var part in m_state.m_destinationBed.GetEntity().m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts)
			{
				if (objectCount < 2)
				{
					var tileObject = part.GetEntity();
					tileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(bandaged ? 2 : 1);
				}

				objectCount++;
			}

			if (bandaged)
			{	
				m_entity.GetComponent<AnimModelComponent>().SetClothingLevel(DressLevel.HEAD_BANDAGE);
			}
		}

		/// <summary>
		/// After more than 1.0 the bed is covered and a head pose is chosen: a bubble for
		/// infectious ICU patients, an oxygen mask when that flag is set, the plain head pose
		/// otherwise.
		/// </summary>
		public void UpdateStateCoveringPatient()
		{
			if (m_state.m_timeInState > 1.0f)
			{
				GetCoveredInBed();

				var treatment = m_entity.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment();

				if(treatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU") && m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.IsInfectious())
				{
					m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle_head_bubble", true);
				}
				else if (m_entity.GetComponent<HospitalizationComponent>() != null && m_entity.GetComponent<HospitalizationComponent>().m_state.m_oxygenMask == true)	
				{
					m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle_head_oxygen", true);
				}
				else
				{
					m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle_head", 
						m_entity.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(),
						true);
				}

				m_entity.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_FOLEY_GETONBED", SoundEventCategory.SFX, 1.0f, 3.0f);

				SwitchState(StretcherComponentState.ReleasingMovingCharacter);
			}
		}

		/// <summary>
		/// The carrier is released after more than 1.0, except for the wait-with-patient use, which
		/// stays in this state until ReleaseMovingCharacter is called directly.
		/// </summary>
		public void UpdateStateReleasingMovingCharacter()
		{
			if (m_state.m_timeInState > 1.0f && m_state.m_stretcherUse != StretcherUse.WAIT_WITH_PATIENT_RETURN_STRETCHER)
			{
				ReleaseMovingCharacter();
			}
		}

		/// <summary>
		/// True exactly while a wait-with-patient trip is holding the carrier at the bed.
		/// </summary>
		public bool IsWaitingWithPatient()
		{
			return m_state.m_stretcherState == StretcherComponentState.ReleasingMovingCharacter && m_state.m_stretcherUse ==StretcherUse.WAIT_WITH_PATIENT_RETURN_STRETCHER; 
		}

		/// <summary>
		/// Ends the trip for the carrier: cancels the override, frees the stretcher, optionally
		/// sends it back to where it was picked up, and returns to Idle.
		/// </summary>
		public void ReleaseMovingCharacter()
		{
			m_state.m_movingCharacter.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_MOVING_STRETCHER));

			// Both halves are captured before FreeStretcher clears the references, so they can
			// still be passed to the return call.
			var stretcherHalf = m_state.m_stretcherMovingCharacterSide.GetEntity();
			var patientSide = m_state.m_stretcherPatientSide.GetEntity();

			FreeStretcher();

			if (patientSide != null)
			{
				// A paramedic returns the stretcher when the use is RETURN_STRETCHER or wait-and-return; in
				// those cases a nurse returns it only if no paramedic was found. Any other use
				// leaves the stretcher where PlaceStretcher put it.
				if ((m_state.m_stretcherUse == StretcherUse.RETURN_STRETCHER || m_state.m_stretcherUse == StretcherUse.WAIT_WITH_PATIENT_RETURN_STRETCHER)
					&& m_state.m_movingCharacter.GetEntity().GetComponent<BehaviorParamedic>() != null)
				{
					var paramedic = m_state.m_movingCharacter.GetEntity();
					paramedic.GetComponent<BehaviorParamedic>().ReturnStretcher(
						m_state.m_originalStretcherPosition, 
						m_state.m_originalStretcherOrientation,
						m_state.m_originalStretcherFloor,
						patientSide,
						stretcherHalf);

					stretcherHalf.PlayLoopingSound(MIN_SOUND_PITCH, MAX_SOUND_PITCH);
				}
				else if (m_state.m_stretcherUse == StretcherUse.RETURN_STRETCHER || m_state.m_stretcherUse == StretcherUse.WAIT_WITH_PATIENT_RETURN_STRETCHER)
				{
					// When the carrier is a nurse, a wheelchair is put back to frame 1 before the
					// nurse takes it back, as it was when picked up.
					if (m_state.m_movingCharacter.GetEntity().GetComponent<BehaviorNurse>() != null)
					{
						if(patientSide.m_state.m_gameDBObject.Entry.HasTag("wheelchair_patient"))
						{
							patientSide.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
						}

						var nurse = m_state.m_movingCharacter.GetEntity();
						nurse.GetComponent<BehaviorNurse>().ReturnStretcher(
							m_state.m_originalStretcherPosition, 
							m_state.m_originalStretcherOrientation,
							m_state.m_originalStretcherFloor,
							patientSide,
							stretcherHalf);
						
						stretcherHalf.PlayLoopingSound(MIN_SOUND_PITCH, MAX_SOUND_PITCH);
					}
				}
			}

			// Clearing the carrier means the next SetDestination call searches for a new carrier
			// and stretcher.
			m_state.m_movingCharacter = null;
			SwitchState(StretcherComponentState.Idle);	
		}

		/// <summary>
		/// Puts the patient onto the given patient-side half and records it, shows them fully
		/// opaque and lying, and releases whatever they were sitting on. It then tells the running
		/// procedure script and lets the room re-evaluate its ambience.
		/// </summary>
		public void MoveToStretcher(TileObject stretcher)
		{
			m_state.m_stretcherPatientSide = stretcher;

			m_entity.GetComponent<AnimModelComponent>().m_state.m_fadeOpacity = 1.0f;
			m_entity.GetComponent<AnimModelComponent>().m_state.m_fadeState = FadeState.IDLE;

			m_entity.GetComponent<AnimModelComponent>().SetDirection(Pathfinder.GetLyingDirection(m_entity.GetComponent<AnimModelComponent>().m_state.m_direction));

			// The previous seat is released only when the bed reservation is FREE_BED. For the
			// patient's own hospitalization bed this goes through ClearBed; for other composite
			// objects all parts lose their owner; a plain object loses its owner.
			if (m_entity.GetComponent<WalkComponent>().m_state.m_objectSittingOn != null && m_entity.GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity() != null &&
			    m_state.m_bedReservation == BedReservation.FREE_BED)
			{
				if (m_entity.GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity().m_state.m_compositeParent != null)
				{
					if (m_entity.GetComponent<WalkComponent>().m_state.m_objectSittingOn == m_entity.GetComponent<HospitalizationComponent>().m_state.m_bed)
					{
						m_entity.GetComponent<HospitalizationComponent>().ClearBed();
					}
					else
					{
						m_entity.GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity().m_state.m_compositeParent.GetEntity().SetOwnerToAllParts(null);
					}
				}
				else
				{
					m_entity.GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity().Owner = null;
				}
			}

			m_entity.GetComponent<WalkComponent>().MoveTo(stretcher, false);
				
			m_entity.GetComponent<WalkComponent>().m_state.m_lying = true;

			if(m_entity.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript != null && m_entity.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity() != null)
			{
				m_entity.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity().ReceiveMessage(new Message(Messages.STRETCHER_MOVE_TO_STRETCHER));
			}

			Room curRoom = MapScriptInterface.Instance.GetRoomAt(m_entity.GetComponent<WalkComponent>());
			if (curRoom != null)
			{
				curRoom.CheckAmbience();
			}
		}

		/// <summary>
		/// Moves the patient from the stretcher into the destination bed, frees the stretcher tile
		/// reserved by SetDestination, notifies the procedure script and re-checks room ambience.
		/// Dead patients are shown in underwear with closed eyes.
		/// </summary>
		private void MoveToBed()
		{
			m_entity.GetComponent<AnimModelComponent>().SetDirection(Pathfinder.GetLyingDirection(m_entity.GetComponent<AnimModelComponent>().m_state.m_direction));
			m_entity.GetComponent<AnimModelComponent>().m_state.m_fadeOpacity = 1.0f;
			m_entity.GetComponent<AnimModelComponent>().m_state.m_fadeState = FadeState.IDLE;
			m_entity.GetComponent<WalkComponent>().MoveTo(m_state.m_destinationBed.GetEntity(), true);
			m_entity.GetComponent<WalkComponent>().m_state.m_lying = true;

			MapScriptInterface.Instance.FreeTile(m_state.m_destinationBed.GetEntity().GetDefaultStretcherTile(),
				m_state.m_destinationBed.GetEntity().GetFloorIndex());

			if(m_entity.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript != null)
			{
			    m_entity.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity().ReceiveMessage(new Message(Messages.STRETCHER_MOVE_TO_BED));
			}

			Room curRoom = MapScriptInterface.Instance.GetRoomAt(m_entity.GetComponent<WalkComponent>());
			if (curRoom != null)
			{
				curRoom.CheckAmbience();
			}

			bool dead = m_entity.GetComponent<HospitalizationComponent>().m_state.m_dead;

			if (dead)
			{	
				m_entity.GetComponent<AnimModelComponent>().SetClothingLevel(DressLevel.UNDERWEAR_CLOSED_EYES);
			}
		}

		/// <summary>
		/// Clears ownership of both halves when the carrier-side half still exists, then drops both
		/// references regardless.
		/// </summary>
		private void FreeStretcher()
		{
			if (m_state.m_stretcherMovingCharacterSide.GetEntity() != null)
			{
				m_state.m_stretcherMovingCharacterSide.GetEntity().Owner = null;
				m_state.m_stretcherPatientSide.GetEntity().Owner = null;
			}

			m_state.m_stretcherMovingCharacterSide = null;
			m_state.m_stretcherPatientSide = null;
		}

		public bool SetDestination(TileObject bed, Entity paramedic, Entity paramedicFollowing)
		{
			return false;
		}

		/// <summary>
		/// Point-only form: stores the point, then calls the main overload with no bed, so the
		/// point is not overwritten and the stretcher vehicle is always used.
		/// </summary>
		public bool SetDestination(Vector2f destination, LyingState lyingState = LyingState.COVERED, StretcherUse stretcherUse = StretcherUse.RETURN_STRETCHER, BedReservation freeBed = BedReservation.FREE_BED, Entity movingCharacter = null, MovementType movementType = MovementType.WALKING)
		{
			m_state.m_destination = destination;
			
			return SetDestination(null, lyingState, stretcherUse, freeBed, movingCharacter, movementType, Vehicle.STRETCHER);
		}

		/// <summary>
		/// Main entry point. Returns false when no carrier or vehicle can be found, when the bed's
		/// stretcher tile is taken or reserved, or when the stretcher is broken; returns true once
		/// the carrier has been sent and the state switched.
		/// </summary>
		public bool SetDestination(TileObject bed, LyingState lyingState = LyingState.COVERED, StretcherUse stretcherUse = StretcherUse.RETURN_STRETCHER, BedReservation freeBed = BedReservation.FREE_BED, Entity movingCharacter = null, MovementType movementType = MovementType.WALKING, Vehicle vehicle = Vehicle.STRETCHER)
		{
			// These warnings do not stop the call; an active trip has its destination fields
			// overwritten.
			if (m_state.m_stretcherState != StretcherComponentState.Idle)
				m_entity.LogWarning("Stretcher component is already moving patient!");

			if (bed != null && !bed.HasTag("transport_point"))
				m_entity.LogWarning("Stretcherin' a patient to a non transport point object " + bed.m_state.m_gameDBObject.Entry.DatabaseID);

			// The destination fields are stored before any check, so they stay set even when the
			// call returns false.
			m_state.m_destinationBed = bed;

			if (bed != null)
				m_state.m_destination = new Vector2f(bed.GetDefaultStretcherTile());

			m_state.m_destinationlyingState = lyingState;
			m_state.m_stretcherUse = stretcherUse;
			m_state.m_bedReservation = freeBed;
			m_state.m_movementType = movementType;
			m_state.m_vehicle = vehicle;
			
			// The carrier and stretcher search runs only when either is missing; a second call
			// during a trip reuses the ones already chosen and only changes the destination and
			// options.
			if (m_state.m_stretcherPatientSide == null || m_state.m_movingCharacter == null)
			{
				// Without a given carrier, a nurse assigned to a nurses' station of the patient's
				// department with the patient-transfer role is looked up. If none is found the
				// call returns false with nothing claimed.
				if (movingCharacter == null)
			    	movingCharacter = MapScriptInterface.Instance.FindNurseAssignedToARoomType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION"),
					true, m_entity.GetComponent<Behavior>().GetDepartment(),
					Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_PATIENT_TRANSFERS"));
				
				if (movingCharacter == null)
				{	
				
					return false;
				}

				Department patientDepartment = null;

				// A nurse carrier searches for stretchers in the nurse's own department, any other
				// carrier in the patient's department.
				if(movingCharacter.GetComponent<BehaviorNurse>() != null)
				{	
					patientDepartment = movingCharacter.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity();

				}
				else
				{
					patientDepartment = m_entity.GetComponent<Behavior>().GetDepartment();
				}

				var searchTag = m_state.m_vehicle == Vehicle.STRETCHER ? "stretcher_patient" : "wheelchair_patient";
				var allowEmpty = m_state.m_vehicle == Vehicle.STRETCHER;
				var patientBed = MapScriptInterface.Instance.FindClosestObjectWithTag(m_entity.GetComponent<WalkComponent>().GetCurrentTile(), 
															m_entity.GetComponent<WalkComponent>().GetFloorIndex(), 
															patientDepartment, 		
															searchTag,
															AccessRights.STAFF,
															null, false, true, false, allowEmpty);

				// If no wheelchair is found, a stretcher is tried instead, and finding one
				// switches the vehicle to stretcher for the rest of the trip.
				if (patientBed == null && m_state.m_vehicle == Vehicle.WHEELCHAIR)
				{
					//  fallback on a stretcher somewhere
					patientBed = MapScriptInterface.Instance.FindClosestObjectWithTag(m_entity.GetComponent<WalkComponent>().GetCurrentTile(), 
						m_entity.GetComponent<WalkComponent>().GetFloorIndex(), 
						patientDepartment, 		
						"stretcher_patient",
						AccessRights.STAFF,
						null, false, true, false, true);

					if (patientBed != null)
						m_state.m_vehicle = Vehicle.STRETCHER;
				}

				if (patientBed == null)
				{		
					// The shortage notification is raised only while the department flag is false;
					// the flag is set first, so later failures stay silent. A big custom icon is
					// used when the department type has one, otherwise its icon ID.
					if(!patientDepartment.m_departmentPersistentData.m_notEnoughStretchersReported)
					{	
						patientDepartment.m_departmentPersistentData.m_notEnoughStretchersReported = true;

						if(patientDepartment.m_departmentPersistentData.m_departmentType.Entry.CustomIcon_0_BigAssetRef != null)
						{
							NotificationManager.GetInstance().AddMessage(null, "NOTIF_NOT_ENOUGH_STRETCHERS", StringTable.GetInstance().GetLocalizedText((DatabaseEntry)patientDepartment.m_departmentPersistentData.m_departmentType.Entry), string.Empty, string.Empty, 0, 0, 0, 0, patientDepartment.m_departmentPersistentData.m_departmentType.Entry.CustomIcon_0_BigAssetRef.XmlID);
						}
						else
						{
							NotificationManager.GetInstance().AddMessage(null, "NOTIF_NOT_ENOUGH_STRETCHERS", StringTable.GetInstance().GetLocalizedText((DatabaseEntry)patientDepartment.m_departmentPersistentData.m_departmentType.Entry), string.Empty, string.Empty, patientDepartment.m_departmentPersistentData.m_departmentType.Entry.IconID, 0, 0, 0);
						}
					}
					
					return false;
				}

				if (bed != null)
				{
					// A bed whose stretcher tile holds a centre object or is already reserved
					// makes the call fail before a carrier or stretcher is stored.
					if (MapScriptInterface.Instance.GetCenterObjectAt(bed.GetDefaultStretcherTile(), bed.GetFloorIndex()) != null)
						return false;

					//  make sure this target bed doesn't have any other stretchers reserved for it
					if (MapScriptInterface.Instance.GetTileReservedBy(bed.GetDefaultStretcherTile(), bed.GetFloorIndex()) != null)
						return false;
				}
				
				m_state.m_movingCharacter = movingCharacter;
				m_state.m_stretcherPatientSide = patientBed;

				// The bed's stretcher tile is reserved for the patient; MoveToBed frees it once
				// the patient is in the bed.
				if (bed != null)
					MapScriptInterface.Instance.ReserveTile(bed.GetDefaultStretcherTile(), m_entity, bed.GetFloorIndex());
			}

			// The broken-stretcher check also covers a stretcher kept from an earlier call; the
			// stored patient-side half is cleared before returning false.
			if (m_state.m_stretcherPatientSide.GetEntity().m_state.m_error > 0)
			{
				m_entity.LogError("Trying to use a broken stretcher!");
				m_state.m_stretcherPatientSide = null;
				return false;
			}
			
			// A wheelchair is a single object, so it serves as both halves; a non-wheelchair
			// object found under this vehicle is logged and left without a carrier-side half.
			if (m_state.m_vehicle == Vehicle.WHEELCHAIR)
			{
				if (m_state.m_stretcherPatientSide.GetEntity().m_state.m_gameDBObject.Entry.HasTag("wheelchair_patient"))
				{
					m_state.m_stretcherMovingCharacterSide = m_state.m_stretcherPatientSide.GetEntity();
				}
				else
				{
					m_entity.LogError("Trying to use something (a stretcher?) as a wheelchair!");
				}
			}
			else
			{
				if (m_state.m_stretcherPatientSide.GetEntity().m_state.m_compositeParent.GetEntity() == null)
				{
					m_entity.LogError("Trying to use a stretcher with broken composite parent!");
					m_state.m_stretcherPatientSide = null;
					return false;
				}
				
				// For a stretcher, the carrier-side half is always the first part of the
				// patient-side half's composite object.
				m_state.m_stretcherMovingCharacterSide = m_state.m_stretcherPatientSide.GetEntity().m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts[0].GetEntity();
			}
			
			// Both halves are owned by the patient until ResetStretcherOwner or FreeStretcher
			// clears them.
			m_state.m_stretcherPatientSide.GetEntity().Owner = m_entity;
			m_state.m_stretcherMovingCharacterSide.GetEntity().Owner = m_entity;

			// A carrier not yet holding the stretcher walks to it: to the opposite use tile for a
			// wheelchair, to the carrying position otherwise.
			if (!m_state.m_stretcherMovingCharacterSide.GetEntity().IsAttachedToCharacter())
			{		
				if (m_state.m_stretcherMovingCharacterSide.GetEntity().HasTag("wheelchair_patient"))
				{
					m_state.m_movingCharacter.GetEntity().GetComponent<WalkComponent>().SetDestination(m_state.m_stretcherMovingCharacterSide.GetEntity().GetOppositeUseTile(),
						m_state.m_stretcherMovingCharacterSide.GetEntity().GetFloorIndex(),
						m_state.m_movementType);
				}
				else
				{			
					m_state.m_movingCharacter.GetEntity().GetComponent<WalkComponent>().SetDestination(m_state.m_stretcherMovingCharacterSide.GetEntity().GetDefaultAttachedCharacterPosition(), 
						m_state.m_stretcherMovingCharacterSide.GetEntity().GetFloorIndex(),
						m_state.m_movementType);
				}				
			}
			else
			{
				// When the carrier already holds the stretcher, the pick-up point is recorded now,
				// because the walking-to-stretcher step that normally records it is skipped.
				m_state.m_originalStretcherPosition = m_state.m_stretcherMovingCharacterSide.GetEntity().GetDefaultAttachedCharacterPosition();	
				m_state.m_originalStretcherOrientation = m_state.m_stretcherMovingCharacterSide.GetEntity().Orientation;
				m_state.m_originalStretcherFloor = m_state.m_stretcherMovingCharacterSide.GetEntity().GetFloorIndex();
			}
			
			// Paramedics get the moving override at once; other carriers first get the
			// going-to-stretcher override and receive the moving one on reaching the stretcher.
			if (m_state.m_movingCharacter.GetEntity().GetComponent<BehaviorParamedic>() != null)
			{
				m_state.m_movingCharacter.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.OVERRIDE_BY_MOVING_STRETCHER));
			}
			else
			{
				m_state.m_movingCharacter.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.OVERRIDE_BY_GOING_TO_STRETCHER));
			}
			
			// The destination bed is claimed for the patient, across all its parts when it belongs
			// to a composite object.
			if(bed != null && bed.Owner != m_entity)
			{
				if (bed.m_state.m_compositeParent != null)
				{
					bed.m_state.m_compositeParent.GetEntity().SetOwnerToAllParts(m_entity);
				}
				else
				{
					bed.Owner = m_entity;
				}
			}

			// The start state depends on whether the carrier already holds the stretcher; a nurse
			// is told first whether the vehicle is a wheelchair.
			if (!m_state.m_stretcherMovingCharacterSide.GetEntity().IsAttachedToCharacter())
			{
				if (m_state.m_movingCharacter.GetEntity().GetComponent<BehaviorNurse>() != null)
				{
					m_state.m_movingCharacter.GetEntity().GetComponent<BehaviorNurse>().m_state.m_wheelchair = m_state.m_stretcherMovingCharacterSide.GetEntity().HasTag("wheelchair_patient");
				}

				SwitchState(StretcherComponentState.MovingCharacterWalkingToStretcher);
			}
			else
			{
				SwitchState(StretcherComponentState.MovingCharacterBringingStretcher);
			}

			return true;
		}
	}
}
