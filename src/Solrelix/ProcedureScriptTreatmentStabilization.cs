/*
 * Runs a per-frame state machine in which one doctor stabilizes a hospitalized patient at the
 * patient's bed, with a nurse helping when one is free. Activate takes the bed from the patient's
 * hospitalization state and looks for an anesthetic machine in the room. It sends the doctor to
 * the machine, or to the bed if there is none, tries to reserve a nurse, and enters
 * WAIT_FOR_CHARACTERS. ScriptUpdate then moves through the going-to-table, timed stabilization and
 * end states, and PROCEDURE_FINISHED releases staff and tiles before going IDLE. The param slots
 * are state shared across frames: PARAM_FIND_NURSE_CHECK above zero means a nurse takes part.
 */
namespace Solrelix
{
	public class ProcedureScriptTreatmentStabilization : ProcedureScript
	{
		/// <summary>
		/// IsIdle is true only in this state, and ScriptUpdate has no branch for it, so once here
		/// the script does nothing further each frame.
		/// </summary>
		public const string STATE_IDLE = "IDLE";
		public const string STATE_WAIT_FOR_CHARACTERS = "WAIT_FOR_CHARACTERS";
		public const string STATE_GOING_TO_TABLE = "GOING_TO_TABLE";
		public const string STATE_START_STABILIZATION = "START_STABILIZATION";
		public const string STATE_STABILIZATION_END = "INTUBATION_END";
		public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";
		
		/// <summary>
		/// Param slots read and written through GetParam/SetParam. The check slots are compared
		/// with 1 and set to 1 once their step has run, so each one-shot step fires a single time
		/// per procedure.
		/// </summary>
		private const int PARAM_DOCTOR_CHECK = 1;
		private const int PARAM_FIND_NURSE_CHECK = 2;
		private const int PARAM_NURSE_CHECK = 3;
		private const int PARAM_EMPLOYEE_SKILL = 4;
		private const int PARAM_PROCEDURE_TIME = 5;

		/// <summary>
		/// Indexes into m_procedureScene.m_equipment. The MACHINE slot can hold null when no
		/// anesthetic machine is found, and every later use tests for that.
		/// </summary>
		private const int MACHINE = 0;
		private const int BED = 1;

		public ProcedureScriptTreatmentStabilization()
		{

		}

		public override void ScriptUpdate(float deltaTime)
		{
			// Time is added before dispatch, so the timed check in UpdateStateStartStabilization
			// already counts this frame's delta.
			m_stateData.m_timeInState += deltaTime;

			if (m_stateData.m_state == STATE_WAIT_FOR_CHARACTERS)
			{
				UpdateStateWaitForCharacters();
			}
			else if (m_stateData.m_state == STATE_GOING_TO_TABLE)
			{
				UpdateStateGoingToTable();
			}
			else if (m_stateData.m_state == STATE_START_STABILIZATION)
			{
				UpdateStateStartStabilization();
			}
			else if (m_stateData.m_state == STATE_STABILIZATION_END)
			{
				UpdateStateStabilizationEnd();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED)
			{
				UpdateStateProcedureFinished();
			}

			// A null state matches none of the branches above, so without this the script would
			// never advance. The finishing step is run directly so that skill points, messages and
			// tile releases still happen.
			if (m_stateData.m_state == null)
			{
				LogError("Script saved with null state, after an error in Activate?");
				UpdateStateProcedureFinished();
			}
		}

		public override void Activate()
		{
			// Only doctor index 0 takes part. The override message goes out before any walk order,
			// so the doctor's own behavior does not compete with this script's destination.
			GLib.Entity doctor = GetDoctor(0);
			SendMessage(doctor, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			float skillLvl = doctor.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_DOC_QUALIF_GENERAL_MEDICINE");
			SetParam(PARAM_EMPLOYEE_SKILL, skillLvl);
			SetParam(PARAM_PROCEDURE_TIME, GetActionTime(doctor, 20, skillLvl));

			// The bed comes from the patient's hospitalization state rather than from a search, so
			// the patient must already have a bed entity assigned when the script activates.
			m_stateData.m_procedureScene.m_equipment[BED] = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();

			TileObject bed = GetEquipment(BED);
			// The machine search runs only when the scene has a room entity. It starts from the
			// bed's default use tile, so it picks the anesthetic machine closest to the bed.
			TileObject machine = (m_stateData.m_procedureScene.m_room.GetEntity() != null)
				? MapScriptInterface.Instance.FindClosestObjectWithTags(bed.GetDefaultUseTile(), m_stateData.m_procedureScene.m_room.GetEntity(), new string[] { "anesthetic_machine" })
				: null;
			m_stateData.m_procedureScene.m_equipment[MACHINE] = machine;

			if (machine != null)
			{
				m_stateData.m_procedureScene.m_equipment[MACHINE] = machine;
				// With a machine, the doctor first waits at its access tile 1. Without one, the
				// doctor goes straight to the bed's chest position, which is the spot
				// SendDoctorToPatient uses later.
				doctor.GetComponent<WalkComponent>().SetDestination(machine.GetAccessTile(1), machine.GetFloorIndex(), MovementType.RUNNING);
			}
			else
			{
				doctor.GetComponent<WalkComponent>().SetDestination(GetEquipment(BED).GetAccessPosition(1, STABILIZATION_DISTANCE, STABILIZATION_OFFSET_CHEST), GetEquipment(BED).GetFloorIndex(), MovementType.RUNNING);
			}

			// A nurse is optional. If none is free now, CheckNurseStatus repeats the search on
			// every frame spent in WAIT_FOR_CHARACTERS.
			GetNurse();
			if (m_stateData.m_procedureScene.Nurse.GetEntity() != null)
				SendNurseToStabilization();

			SwitchState(STATE_WAIT_FOR_CHARACTERS);
		}
		private void UpdateStateWaitForCharacters()
		{
			GLib.Entity doctor = GetDoctor(0);
			WalkComponent doctorWalkComponent = doctor.GetComponent<WalkComponent>();
			
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			HospitalizationComponent patientHospitalizationComponent = patient.GetComponent<HospitalizationComponent>();

			// One-shot arrival pose. The doctor faces the machine and idles, or looks at the bed
			// when there is no machine. PARAM_DOCTOR_CHECK stops the animation from restarting
			// every frame while the script waits.
			if (!doctorWalkComponent.IsBusy() && GetParam(PARAM_DOCTOR_CHECK) < 1f)
			{
				SetParam(PARAM_DOCTOR_CHECK, 1f);

				AnimModelComponent anim = doctor.GetComponent<AnimModelComponent>();
				if (GetEquipment(MACHINE) != null) {
					doctor.GetComponent<AnimModelComponent>().SetDirection(GetEquipment(MACHINE).GetAccessOrientation(GetEquipment(MACHINE).GetAccessTile(1)));
					anim.PlayAnimation("stand_type_idle", true);
				} else {
					doctor.GetComponent<AnimModelComponent>().SetDirection(GetEquipment(BED).GetAccessOrientation(GetEquipment(BED).GetAccessTile(1)));
					anim.PlayAnimation("stand_look_idle", true);
				}
			}

			// This can assign and dispatch a nurse late, which sets PARAM_FIND_NURSE_CHECK before
			// the checks below read it.
			CheckNurseStatus();

			// One-shot pose for the nurse once she stops walking. She faces the bed from access
			// tile 0, while the doctor uses tile 1.
			if (GetParam(PARAM_FIND_NURSE_CHECK) > 0.0f)
			{
				GLib.Entity nurse = m_stateData.m_procedureScene.Nurse.GetEntity();
				WalkComponent nurseWalkCmp = nurse.GetComponent<WalkComponent>();
				if (!nurseWalkCmp.IsBusy() && GetParam(PARAM_NURSE_CHECK) < 1f)
				{
					SetParam(PARAM_NURSE_CHECK, 1f);

					AnimModelComponent anim = nurse.GetComponent<AnimModelComponent>();
					TileObject equipment = GetEquipment(BED);
					nurse.GetComponent<AnimModelComponent>().SetDirection(equipment.GetAccessOrientation(equipment.GetAccessTile(0)));
					anim.PlayAnimation("stand_look_idle", true);
				}
			}

			// The treatment starts only when the doctor is standing still and the patient's
			// hospitalization state is BeingStabilized, which this script never sets itself. With
			// a nurse assigned, it also waits for her to stop walking. Without one, the doctor
			// goes at once.
			if (!doctorWalkComponent.IsBusy() && patientHospitalizationComponent.m_state.m_hospitalizationState == HospitalizationState.BeingStabilized)
			{
				if (GetParam(PARAM_FIND_NURSE_CHECK) > 0)
				{
					GLib.Entity nurse = m_stateData.m_procedureScene.Nurse.GetEntity();
					WalkComponent nurseWalkComponent = nurse.GetComponent<WalkComponent>();
					if (!nurseWalkComponent.IsBusy())
					{
						//if the nurse is still busy moving, waits until she is in a good position to start the procedure (456)
						SendDoctorToPatient();

						AnimModelComponent nurseAnimModelComponent = nurse.GetComponent<AnimModelComponent>();
						// The nurse takes her treatment pose now, because she is already at the
						// bed. The doctor's matching pose is queued in UpdateStateGoingToTable
						// after the doctor has walked over.
						nurseAnimModelComponent.QueueAnimation("stand_treatment_in", false, true);
						nurseAnimModelComponent.QueueAnimation("stand_treatment_idle", true, false);
					}
				}
				else
				{
					SendDoctorToPatient();
				}
			}
		}

		private void SendDoctorToPatient()
		{
			TileObject bed = GetEquipment(BED);
			GLib.Entity doctor = GetDoctor(0);
			//am Kopfende anstellen
			doctor.GetComponent<WalkComponent>().SetDestination(bed.GetAccessPosition(1, STABILIZATION_DISTANCE, STABILIZATION_OFFSET_CHEST), bed.GetFloorIndex(), MovementType.RUNNING);
			// The doctor's access tile 1 stays reserved until UpdateStateProcedureFinished frees
			// it.
			MapScriptInterface.Instance.ReserveTile(bed.GetAccessTile(1), this, bed.GetFloorIndex());
			SwitchState(STATE_GOING_TO_TABLE);
		}

		private void UpdateStateGoingToTable()
		{
			GLib.Entity doctor = GetDoctor(0);
			WalkComponent doctorWalkComponent = doctor.GetComponent<WalkComponent>();
			if(!doctorWalkComponent.IsBusy())
			{
				// Frame 1 of the machine's animation is forced when the doctor reaches the bed,
				// and only if a machine was found.
				if (GetEquipment(MACHINE) != null)
					GetEquipment(MACHINE).GetComponent<AnimatedObjectComponent>().ForceFrame(1);

				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				patient.GetComponent<HospitalizationComponent>().GetMonitored();

				AnimModelComponent anim = doctor.GetComponent<AnimModelComponent>();
				TileObject bed = GetEquipment(BED);
				doctor.GetComponent<AnimModelComponent>().SetDirection(bed.GetAccessOrientation(bed.GetAccessTile(1)));

				anim.QueueAnimation("stand_treatment_in", false, true);
				anim.QueueAnimation("stand_treatment_idle", true, false);

				// The procedure time is fixed here. For example, a time of 12 from GetActionTime
				// becomes 24 without a nurse. A nurse cannot be picked up after this point,
				// because CheckNurseStatus runs only while waiting for characters.
				if (GetParam(PARAM_FIND_NURSE_CHECK) < 1.0f)
				{
					//no nurse found, treatment takes longer
					SetParam(PARAM_PROCEDURE_TIME, GetParam(PARAM_PROCEDURE_TIME) * 2);
				}

				SwitchState(STATE_START_STABILIZATION);
			}
		}

		private void UpdateStateStartStabilization()
		{
			// The comparison is strict, so the state ends on the first frame where the accumulated
			// time exceeds the procedure time.
			if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME))
			{
				GLib.Entity doctor = GetDoctor(0);
				AnimModelComponent doctorAnim = doctor.GetComponent<AnimModelComponent>();
				// The out animations are only queued here. UpdateStateStabilizationEnd waits until
				// they have been played.
				doctorAnim.QueueAnimation("stand_treatment_out", false, true);

				if (GetParam(PARAM_FIND_NURSE_CHECK) > 0.0f) 
				{
					GLib.Entity nurse = m_stateData.m_procedureScene.Nurse.GetEntity();
					AnimModelComponent nurseAnim = nurse.GetComponent<AnimModelComponent>();
					nurseAnim.QueueAnimation("stand_treatment_out", false, true);
				}

				SwitchState(STATE_STABILIZATION_END);
			}
		}

		private void UpdateStateStabilizationEnd()
		{
			AnimModelComponent doctorAnim = GetDoctor(0).GetComponent<AnimModelComponent>();
			// The script finishes only when the doctor's animation component reports idle, and the
			// nurse's too when she took part. Until then it polls every frame.
			if (doctorAnim.IsIdle())
			{
				if (GetParam(PARAM_FIND_NURSE_CHECK) > 0) 
				{
					GLib.Entity nurse = m_stateData.m_procedureScene.Nurse.GetEntity();
					AnimModelComponent nurseAnim = nurse.GetComponent<AnimModelComponent>();
					if (nurseAnim.IsIdle())
					{
						SwitchState(STATE_PROCEDURE_FINISHED);
					}
				} 
				else
				{
					SwitchState(STATE_PROCEDURE_FINISHED);
				}
			}
		}

		private void UpdateStateProcedureFinished()
		{
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			patient.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_oxygen", patient.GetComponent<BehaviorPatient>().GetLyingAnimationSuffix(), true);

			GLib.Entity doctor = GetDoctor(0);
			EmployeeComponent employeeComponent = doctor.GetComponent<EmployeeComponent>();
			// Doctors with the acute medicine specialty get the tweakable points on that skill.
			// All others get them on their main qualification.
			if (employeeComponent.HasSkill("SKILL_DOC_SPEC_ACUTE_MEDICINE"))
			{
				employeeComponent.AddSkillPoints("SKILL_DOC_SPEC_ACUTE_MEDICINE", Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_STABILIZATION_SKILL_POINTS").Value, true);
			}
			else
			{
				employeeComponent.AddSkillPointsToMainQualification(Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_STABILIZATION_SKILL_POINTS").Value);
			}

			SendMessage(doctor, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));

			// The doctor slot is cleared after the finish message, so the scene no longer refers
			// to this doctor.
			m_stateData.m_procedureScene.m_doctors[0] = (GLib.Entity)null;
			patient.GetComponent<BehaviorPatient>().m_state.m_waitingForPlayer = false;
			patient.GetComponent<HospitalizationComponent>().m_state.m_traumaStabilization = false;

			TileObject bed = GetEquipment(BED);
			// Tile 0 was reserved only in SendNurseToStabilization, so it is freed only when a
			// nurse took part.
			MapScriptInterface.Instance.FreeTile(bed.GetAccessTile(1), bed.GetFloorIndex());

			if (GetParam(PARAM_FIND_NURSE_CHECK) > 0) 
			{
				MapScriptInterface.Instance.FreeTile(bed.GetAccessTile(0), bed.GetFloorIndex());

				GLib.Entity nurse = m_stateData.m_procedureScene.Nurse.GetEntity();
				nurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				nurse.GetComponent<EmployeeComponent>().AddSkillPointsToMainQualification(Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_STABILIZATION_SKILL_POINTS").Value);
				SendMessage(nurse, new Message(Messages.NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT));
				// Unlike the doctor, the nurse is not released from the scene. She stays with the
				// patient as the watching nurse.
				patient.GetComponent<BehaviorPatient>().m_state.m_watchingNurse = nurse;
			}

			SwitchState(STATE_IDLE);
		}

		private void GetNurse()
		{
			// The search runs only when no nurse is set yet. It looks for a surgery nurse assigned
			// to a nurses station in the patient's department, and a found nurse is marked
			// reserved for this procedure location and patient. If a nurse is already set, it only
			// logs on her.
			if (m_stateData.m_procedureScene.Nurse.GetEntity() == null)
			{
				GameDBEmployeeRole gameDBEmployeeRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_NURSE");
				GLib.Entity freeNurse = MapScriptInterface.Instance.FindNurseAssignedToARoomType(
					Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION"), true, m_stateData.m_procedureScene.MainCharacter.GetComponent<BehaviorPatient>().GetDepartment(), gameDBEmployeeRole, null);
				if (freeNurse != null)
				{
					m_stateData.m_procedureScene.Nurse = freeNurse;
					freeNurse.GetComponent<Behavior>().SetReserved(true, m_stateData.GetProcedureLocID(), m_stateData.m_procedureScene.m_patient.GetEntity());
				}
			}
			else
			{
				m_stateData.m_procedureScene.Nurse.GetEntity().LogError("There is already nurse reserved in Stabilization script");
			}
		}

		/// <summary>
		/// Called on every frame in WAIT_FOR_CHARACTERS. A set but not yet dispatched nurse is sent
		/// to the bed, and a missing nurse triggers a new search.
		/// </summary>
		private void CheckNurseStatus()
		{
			GLib.Entity nurse = m_stateData.m_procedureScene.Nurse.GetEntity();

			if (nurse != null)
			{
				if (GetParam(PARAM_FIND_NURSE_CHECK) < 1f)
				{
					SendNurseToStabilization();
				}
			}
			else
			{
				GetNurse();
				if (m_stateData.m_procedureScene.Nurse.GetEntity() != null)
					SendNurseToStabilization();
			}
		}

		private void SendNurseToStabilization()
		{
			// The flag is set first because every later state reads it to decide whether a nurse
			// takes part.
			SetParam(PARAM_FIND_NURSE_CHECK, 1f);

			GLib.Entity nurse = m_stateData.m_procedureScene.Nurse.GetEntity();
			TileObject bed = GetEquipment(BED);
			MapScriptInterface.Instance.ReserveTile(bed.GetAccessTile(0), this, bed.GetFloorIndex());
			SendMessage(nurse, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			nurse.GetComponent<WalkComponent>().SetDestination(bed.GetAccessPosition(0, STABILIZATION_DISTANCE, STABILIZATION_OFFSET_CHEST), bed.GetFloorIndex(), MovementType.RUNNING);
		}

		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
