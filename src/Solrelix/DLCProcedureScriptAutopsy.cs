/*
 * Runs an autopsy as a per-frame state machine for the procedure's first doctor, who is taken over
 * by the script in Activate and released at the end. The doctor washes at the sink, changes at the
 * scrubs shelf, walks to the main surgeon position and works for a time computed from skill. After
 * the first pass the doctor goes to the viewer, and a flag kept in the procedure parameters makes
 * the second pass finish the autopsy instead. Finishing uncovers symptoms, diagnoses the patient
 * and may charge insurance. The doctor then undresses, washes again, gains skill points and leaves
 * the scene. Every use of the sink, shelf and viewer is preceded by reserving that object.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class DLCProcedureScriptAutopsy : ProcedureScript
    {
		public const string STATE_IDLE                      = "IDLE";
		public const string STATE_DOCTOR_GOING_TO_WASH_HANDS = "DOCTOR_GOING_TO_WASH_HANDS";
		public const string STATE_DOCTOR_WASHING_HANDS = "DOCTOR_WASHING_HANDS";
		public const string STATE_DOCTOR_GOING_TO_DRESS = "DOCTOR_GOING_TO_DRESS";
		public const string STATE_DOCTOR_DRESSING_UP = "DOCTOR_DRESSING_UP";
		public const string STATE_DOCTOR_GOING_TO_POSITION  = "DOCTOR_GOING_TO_POSITION";
		public const string STATE_DOCTOR_PREPARING_FOR_AUTOPSY = "DOCTOR_PREPARING_FOR_AUTOPSY";
		public const string STATE_DOING_AUTOPSY             = "DOING_AUTOPSY";
		public const string STATE_DOCTOR_RESERVE_VIEWER     = "DOCTOR_RESERVE_VIEWER";
		public const string STATE_DOCTOR_GOING_TO_VIEWER    = "DOCTOR_GOING_TO_VIEWER";
		public const string STATE_USING_VIEWER              = "USING_VIEWER";
		public const string STATE_FINISHING_AUTOPSY         = "FINISHING_AUTOPSY";
		public const string STATE_DOCTOR_GOING_TO_UNDRESS = "DOCTOR_GOING_TO_UNDRESS";
		public const string STATE_DOCTOR_UNDRESSING = "DOCTOR_UNDRESSING";
		public const string STATE_DOCTOR_GOING_TO_REWASH_HANDS = "DOCTOR_GOING_TO_REWASH_HANDS";
		public const string STATE_DOCTOR_REWASHING_HANDS = "DOCTOR_REWASHING_HANDS";

		/// <summary>
		/// Indices passed to GetEquipment for the procedure's sink, scrubs shelf and viewer; index
		/// 0 is used only for its floor index when the doctor walks to the surgeon position.
		/// </summary>
		private const int SINK = 2;
		private const int SCRUBS_SHELF = 3;
		private const int VIEWER = 4;

		/// <summary>
		/// Parameter slots: the viewer flag (set to 1 once the viewer has been used), the doctor's
		/// skill in the first required qualification, and the computed duration of each autopsy
		/// pass.
		/// </summary>
		private const int PARAM_VIEWER_FINISHED = 0;
		private const int PARAM_PROCEDURE_DOCTOR_SKILL = 1;
		private const int PARAM_AUTOPSY_DOCTOR_TIME = 2;	

		public DLCProcedureScriptAutopsy() { }

		public override void ScriptUpdate(float deltaTime)
		{
			// Several states compare this accumulated time with fixed or computed durations, so it
			// must be updated before the dispatch. IDLE falls through and does nothing.
			m_stateData.m_timeInState += deltaTime;

			if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_WASH_HANDS)
			{
				UpdateStateDoctorGoingToWashHands();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_WASHING_HANDS)
			{
				UpdateStateDoctorWashingHands();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_DRESS)
			{
				UpdateStateDoctorGoingToDress();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_DRESSING_UP)
			{
				UpdateStateDoctorDressingUp();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_POSITION)
			{
				UpdateStateDoctorGoingToPosition();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_PREPARING_FOR_AUTOPSY)
			{
				UpdateStateDoctorPreparingForAutopsy();
			}
			else if (m_stateData.m_state == STATE_DOING_AUTOPSY)
			{
				UpdateStateDoingAutopsy();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_RESERVE_VIEWER)
			{
				UpdateStateDoctorReserveViewer();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_VIEWER)
			{
				UpdateStateDoctorGoingToViewer();
			}
			else if (m_stateData.m_state == STATE_USING_VIEWER)
			{
				UpdateStateDoctorUsingViewer();
			}
			else if (m_stateData.m_state == STATE_FINISHING_AUTOPSY)
			{
				UpdateStateFinishingAutopsy();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_UNDRESS)
			{
				UpdateStateDoctorGoingToUnDress();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_UNDRESSING)
			{
				UpdateStateDoctorUnDressing();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_REWASH_HANDS)
			{
				UpdateStateDoctorGoingToReWashHands();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_REWASHING_HANDS)
			{
				UpdateStateDoctorReWashingHands();
			}
		}

		public override void Activate()
		{
			Entity doctor = GetDoctor(0);

			// Puts the doctor under script control; UpdateStateDoctorReWashingHands sends the
			// matching cancel message when the doctor is released.
			SendMessage(doctor, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			float doctorSkill = doctor.GetComponent<EmployeeComponent>().GetSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications[0].Entry.DatabaseID.ToString());
			SetParam(PARAM_PROCEDURE_DOCTOR_SKILL, doctorSkill);

			// Both autopsy passes in UpdateStateDoingAutopsy wait this same duration, which is
			// derived from the tweakable constant and the skill stored above.
			SetParam(PARAM_AUTOPSY_DOCTOR_TIME, GetActionTime(doctor, Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_AUTOSPY_TIME_CONSTANT").Value, doctorSkill));
			TileObject sink = GetEquipment(SINK);
			doctor.GetComponent<WalkComponent>().SetDestination(sink.GetDefaultUsePosition(), 
                                                                sink.GetFloorIndex(), 
                                                                MovementType.WALKING);
			doctor.GetComponent<UseComponent>().ReserveObject(sink);
			SwitchState(STATE_DOCTOR_GOING_TO_WASH_HANDS);
		}

		private void UpdateStateDoctorGoingToWashHands()
		{
			Entity doctor = GetDoctor(0);
			UseComponent useComponent = doctor.GetComponent<UseComponent>();
			WalkComponent walkComponent = doctor.GetComponent<WalkComponent>();
			// Starts a continuous sink use once the doctor has arrived; the IsUsing check stops it
			// from being re-activated on every frame while the script waits for the patient.
			if (!walkComponent.IsBusy() && !useComponent.IsUsing())
			{
				useComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			HospitalizationComponent hospitalizationComponent = patient.GetComponent<HospitalizationComponent>();
			// Hand washing only counts as started once the doctor has arrived and the patient is
			// in the HavingAutopsy state. Until then the doctor keeps washing, and this state
			// repeats each frame.
			if (!walkComponent.IsBusy() && hospitalizationComponent.m_state.m_hospitalizationState == HospitalizationState.HavingAutopsy)
			{
				m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().SetClothingLevel(DressLevel.UNDERWEAR_CLOSED_EYES);
				SwitchState(STATE_DOCTOR_WASHING_HANDS);
			}
		}

		private void UpdateStateDoctorWashingHands()
		{
			// Three seconds after that transition, the UNTIL_INTERRUPTED use begun in the previous
			// state is stopped explicitly. The doctor is then sent to the shelf and the shelf is
			// reserved.
			if (m_stateData.m_timeInState > 3)
			{
				Entity doctor = GetDoctor(0);
				UseComponent useComponent = doctor.GetComponent<UseComponent>();
				useComponent.Interrupt();
				
				TileObject scrubsShelf = GetEquipment(SCRUBS_SHELF);
				doctor.GetComponent<WalkComponent>().SetDestination(scrubsShelf.GetDefaultUsePosition(), 
                                                                     scrubsShelf.GetFloorIndex(), 
                                                                     MovementType.WALKING);
				doctor.GetComponent<UseComponent>().ReserveObject(scrubsShelf);
				SwitchState(STATE_DOCTOR_GOING_TO_DRESS);
			}
		}

		private void UpdateStateDoctorGoingToDress()
		{
			Entity doctor = GetDoctor(0);
			WalkComponent walkComponent = doctor.GetComponent<WalkComponent>();
			if (!walkComponent.IsBusy())
			{
				UseComponent useComponent = doctor.GetComponent<UseComponent>();
				useComponent.Activate(UseComponentMode.SINGLE_USE);
				SwitchState(STATE_DOCTOR_DRESSING_UP);
			}
		}

		private void UpdateStateDoctorDressingUp()
		{
			Entity doctor = GetDoctor(0);
			UseComponent useComponent = doctor.GetComponent<UseComponent>();
			// When the single shelf use finishes, the pathologist outfit is applied in the
			// department's clinic doctor dress-code color before the doctor moves to the table.
			if (!useComponent.IsBusy())
			{
				GameDBColor dressColor = doctor.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_DOCTORS_CLINIC];
				doctor.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[]
                {
                        "CLTHSTL_MALE_PATHOLOGIST",
                        "CLTHSTL_FEMALE_PATHOLOGIST"
                }, dressColor, DressLevel.FULL);
				SendDoctorToAutopsy();
			}
		}

		/// <summary>
		/// Called from two places: after dressing up (first pass) and after using the viewer
		/// (second pass). Both routes lead to the same positioning and preparation states.
		/// </summary>
		private void SendDoctorToAutopsy()
		{
			Entity doctor = GetDoctor(0);
			WalkComponent walkComponent = doctor.GetComponent<WalkComponent>();
			Vector2f destination = AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition);
			walkComponent.SetDestination(destination,
									  GetEquipment(0).GetFloorIndex(),
									  MovementType.WALKING);
			SwitchState(STATE_DOCTOR_GOING_TO_POSITION);
		}

		private void UpdateStateDoctorGoingToPosition()
		{
			Entity doctor = GetDoctor(0);
			WalkComponent walkComponent = doctor.GetComponent<WalkComponent>();
			if (!walkComponent.IsBusy())
			{
				// On arrival the doctor plays a looping idle and faces the main surgeon
				// orientation. The 2-second wait in the next state follows the spoken line.
				doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery", true);
				doctor.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
				SpeakCharacter(doctor, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_SCALPEL_USE", 2);
				
				SwitchState(STATE_DOCTOR_PREPARING_FOR_AUTOPSY);
			}
		}

		private void UpdateStateDoctorPreparingForAutopsy()
		{
			if (m_stateData.m_timeInState > 2f)
			{
				Entity doctor = GetDoctor(0);
				AnimModelComponent animModelComponent = doctor.GetComponent<AnimModelComponent>();
				animModelComponent.QueueAnimation("surgery_chest_in", false, true);
				animModelComponent.QueueAnimation("surgery_chest_idle", true, false);
				doctor.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_SURGERY_FOLEY", SoundEventCategory.SFX, 1f, 0f, true, false);
				// The patient's autopsy lying animation starts only on the first pass; on the
				// second pass the patient stays in the animation set earlier.
				if (GetParam(PARAM_VIEWER_FINISHED) < 1)
				{
					m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_autopsy_table_autopsy", true);
				}

				SwitchState(STATE_DOING_AUTOPSY);
			}
		}

		private void UpdateStateDoingAutopsy()
		{
			// The pass ends once the time in this state exceeds the duration computed in Activate.
			// The queued exit animation is what the next two states wait on through IsIdle.
			if (m_stateData.m_timeInState > GetParam(PARAM_AUTOPSY_DOCTOR_TIME))
			{
				Entity doctor = GetDoctor(0);
				AnimModelComponent animModelComponent = doctor.GetComponent<AnimModelComponent>();
				animModelComponent.QueueAnimation("surgery_chest_out", false, true);
				// With the flag below 1 this is the first pass, which adds blood and goes to the
				// viewer. Otherwise it is the second pass, which adds blood at a different bed
				// position and closes up.
				if (GetParam(PARAM_VIEWER_FINISHED) < 1)
				{
					MakeRandomMess(2);
					SwitchState(STATE_DOCTOR_RESERVE_VIEWER);
				}
				else
				{
					MakeRandomMess(6);
					SpeakCharacter(doctor, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_CLOSING_UP", 2);
					SwitchState(STATE_FINISHING_AUTOPSY);
				}
			}
		}

		private void UpdateStateDoctorReserveViewer()
		{
			Entity doctor = GetDoctor(0);
			AnimModelComponent animModelComponent = doctor.GetComponent<AnimModelComponent>();
			// Waits for the surgery exit animation to end before the doctor walks to the viewer
			// and reserves it.
			if (animModelComponent.IsIdle())
			{
				WalkComponent walkComponent = doctor.GetComponent<WalkComponent>();
				walkComponent.SetDestination(GetEquipment(VIEWER).GetDefaultUsePosition(),
										  GetEquipment(VIEWER).GetFloorIndex(),
										  MovementType.WALKING);
				doctor.GetComponent<UseComponent>().ReserveObject(GetEquipment(VIEWER));
				SwitchState(STATE_DOCTOR_GOING_TO_VIEWER);
			}
		}

		private void UpdateStateDoctorGoingToViewer()
		{
			Entity doctor = GetDoctor(0);
			WalkComponent walkComponent = doctor.GetComponent<WalkComponent>();
			if (!walkComponent.IsBusy())
			{
				// Frame 1 is forced on the viewer while the doctor uses it;
				// UpdateStateDoctorUsingViewer forces it back to frame 0 afterwards.
				GetEquipment(VIEWER).GetComponent<AnimatedObjectComponent>().ForceFrame(1);
				UseComponent useComponent = doctor.GetComponent<UseComponent>();
				useComponent.Activate(UseComponentMode.SINGLE_USE);
				SwitchState(STATE_USING_VIEWER);
			}
		}

		private void UpdateStateDoctorUsingViewer()
		{
			Entity doctor = GetDoctor(0);
			UseComponent useComponent = doctor.GetComponent<UseComponent>();
			if (!useComponent.IsBusy())
			{
				GetEquipment(VIEWER).GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				// Setting the flag before returning to the table makes the next
				// UpdateStateDoingAutopsy take the finishing branch, so the viewer is visited only
				// once.
				SetParam(PARAM_VIEWER_FINISHED, 1);
				SendDoctorToAutopsy();
			}
		}

		private void UpdateStateFinishingAutopsy()
		{
			Entity doctor = GetDoctor(0);
			AnimModelComponent animModelComponent = doctor.GetComponent<AnimModelComponent>();
			if (animModelComponent.IsIdle())
			{
				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();
				behaviorPatient.m_state.m_medicalCondition.UncoverHiddenSymptoms();
				// The patient's doctor is assigned only when none is set, so an existing
				// assignment is kept, and then the diagnosis is run with 100.
				if (behaviorPatient.m_state.m_doctor.GetEntity() == null)
				{
					behaviorPatient.m_state.m_doctor = doctor;
				}
				behaviorPatient.Diagnose(100, false);
				
				m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_autopsy_table_idle", true);

				if (behaviorPatient.ShouldPatientPay() == true)
				{
					// The charge is the insurance payment times the tweakable percentage, divided
					// by 100 after the multiplication. For example, a payment of 500 at 40 percent
					// gives 500 * 40 / 100 = 200.
					behaviorPatient.GetDepartment().Pay(behaviorPatient.GetInsurancePayment(true) * Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_AUTOPSY_DIAGNOSIS_PAY_PERCENTAGE").Value/100,
                                                   PaymentCategory.INSURANCE_HOSPITALIZED, patient);

					patient.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_PATIENT_PAYS", SoundEventCategory.SFX, 1f, 0f, true, false);
					if (SettingsManager.Instance.m_gameSettings.m_showPaymentsInGame.m_value == true)
					{
						// The floating amount is computed the same way, but from
						// GetInsurancePayment(false) rather than the true form used for the charge
						// itself.
						NotificationManager.GetInstance().AddFloatingIngameNotification(patient, "$" + behaviorPatient.GetInsurancePayment(false) * Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_AUTOPSY_DIAGNOSIS_PAY_PERCENTAGE").Value/100, new Color(0.5f, 1f, 0.5f));
					}
                }
				SpeakCharacter(doctor, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_THUMB_UP", 2);

				// After the line is spoken, the doctor is sent back to the scrubs shelf, which is
				// reserved again for undressing.
				TileObject scrubsShelf = GetEquipment(SCRUBS_SHELF);
				doctor.GetComponent<WalkComponent>().SetDestination(scrubsShelf.GetDefaultUsePosition(), 
                                                                     scrubsShelf.GetFloorIndex(), 
                                                                     MovementType.WALKING);
				doctor.GetComponent<UseComponent>().ReserveObject(scrubsShelf);
				SwitchState(STATE_DOCTOR_GOING_TO_UNDRESS);
			}
		}

		private void UpdateStateDoctorGoingToUnDress()
		{
			Entity doctor = GetDoctor(0);
			WalkComponent walkComponent = doctor.GetComponent<WalkComponent>();
			if (!walkComponent.IsBusy())
			{
				UseComponent useComponent = doctor.GetComponent<UseComponent>();
				useComponent.Activate(UseComponentMode.SINGLE_USE);
				SwitchState(STATE_DOCTOR_UNDRESSING);
			}
		}

		private void UpdateStateDoctorUnDressing()
		{
			Entity doctor = GetDoctor(0);
			UseComponent useComponent = doctor.GetComponent<UseComponent>();
			if (!useComponent.IsBusy())
			{
				// When the single shelf use ends, the forced outfit is removed and the doctor goes
				// back to the sink, which is reserved a second time.
				doctor.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);
				TileObject sink = GetEquipment(SINK);
				doctor.GetComponent<WalkComponent>().SetDestination(sink.GetDefaultUsePosition(), 
                                                                     sink.GetFloorIndex(), 
                                                                     MovementType.WALKING);
				doctor.GetComponent<UseComponent>().ReserveObject(sink);
				SwitchState(STATE_DOCTOR_GOING_TO_REWASH_HANDS);
			}
		}

		private void UpdateStateDoctorGoingToReWashHands()
		{
			Entity doctor = GetDoctor(0);
			WalkComponent walkComponent = doctor.GetComponent<WalkComponent>();
			if (!walkComponent.IsBusy())
			{
				UseComponent useComponent = doctor.GetComponent<UseComponent>();
				useComponent.Activate(UseComponentMode.SINGLE_USE);
				SwitchState(STATE_DOCTOR_REWASHING_HANDS);
			}
		}

		private void UpdateStateDoctorReWashingHands()
		{
			Entity doctor = GetDoctor(0);
			UseComponent useComponent = doctor.GetComponent<UseComponent>();
			if (!useComponent.IsBusy())
			{
				// Skill points go to the same qualification that set the doctor's skill in
				// Activate, using a tweakable amount.
				doctor.GetComponent<EmployeeComponent>().AddSkillPoints(m_stateData.GetProcedure().RequiredDoctorQualifications[0].Entry.DatabaseID.ToString(),
                                                                         Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_AUTOPSY_SKILL_POINTS").Value,
                                                                         true);

				Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				HospitalizationComponent hospitalizationComponent = patient.GetComponent<HospitalizationComponent>();
				// The patient's autopsy flag is set before the doctor is released. The override is
				// cancelled and the scene's doctor slot is cleared, and only then does the script
				// report idle.
				hospitalizationComponent.m_state.m_hadAutopsy = true;
				SendMessage(doctor, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
				m_stateData.m_procedureScene.Doctor = (Entity)null;
				SwitchState(STATE_IDLE);
			}
		}		

		private void MakeRandomMess(int position)
		{
			// The int is cast straight to BedPositions, resolved through AsssignPosition and
			// converted to tile coordinates, and blood is added there on the patient's walk
			// component.
			BedPositions bedPosition = (BedPositions)position;

			m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().AddBlood(AsssignPosition(bedPosition).ToVector2i(false), true);
		}

		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
