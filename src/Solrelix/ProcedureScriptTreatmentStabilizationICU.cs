//This script is used, when stabilizing a patient in the icu.


namespace Solrelix
{
	/// <summary>
	/// Single-employee variant used in the ICU. The scene's EmployeeCharacter works alone at bed
	/// access tile 0, with no nurse and no machine. It moves from WAIT_FOR_CHARACTERS through
	/// START_STABILIZATION and PROCEDURE_FINISHED to IDLE.
	/// </summary>
	public class ProcedureScriptTreatmentStabilizationICU : ProcedureScript
	{
		public const string STATE_IDLE = "IDLE";
		public const string STATE_START_STABILIZATION = "START_STABILIZATION";
		public const string STATE_WAIT_FOR_CHARACTERS = "WAIT_FOR_CHARACTERS";
		public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";

		/// <summary>
		/// These slot numbers belong to this script only. The same names have different indexes in
		/// the ward stabilization script.
		/// </summary>
		private const int PARAM_DOCTOR_CHECK = 1;
		private const int PARAM_EMPLOYEE_SKILL = 2;
		private const int PARAM_PROCEDURE_TIME = 3;

		/// <summary>
		/// The bed is equipment slot 0 here, while the other stabilization script keeps it in slot
		/// 1.
		/// </summary>
		private const int BED = 0;
		private const int VENTILATOR = 1;

		//custom update for this script

		public override void ScriptUpdate(float deltaTime)
		{
			// Only START_STABILIZATION reads the accumulated time, to compare it with
			// PARAM_PROCEDURE_TIME.
			m_stateData.m_timeInState += deltaTime;

			if (m_stateData.m_state == STATE_WAIT_FOR_CHARACTERS)
			{
				UpdateStateWaitForCharacters();
			}

			else if (m_stateData.m_state == STATE_START_STABILIZATION)
			{
				UpdateStateStartStabilization();
			}

			else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED)
			{
				UpdateStateProcedureFinished();
			}
		}

		//procedure start

		public override void Activate()
		{
			// The worker is the scene's EmployeeCharacter, not an entry from a doctor list. The
			// duration is computed the same way as in the ward script, from base time 20 and the
			// general medicine skill level.
			GLib.Entity employee = m_stateData.m_procedureScene.EmployeeCharacter;
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

			SendMessage(employee, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			float skillLvl = employee.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_DOC_QUALIF_GENERAL_MEDICINE");
			SetParam(PARAM_EMPLOYEE_SKILL, skillLvl);
			SetParam(PARAM_PROCEDURE_TIME, GetActionTime(employee, 20, skillLvl));

			m_stateData.m_procedureScene.m_equipment[BED] = patient.GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();

			TileObject bed = GetEquipment(BED);
			employee.GetComponent<WalkComponent>().SetDestination(bed.GetAccessPosition(0, STABILIZATION_DISTANCE, STABILIZATION_OFFSET_CHEST), GetEquipment(BED).GetFloorIndex(), MovementType.RUNNING);
			// Tile 0 is reserved here and freed in UpdateStateProcedureFinished.
			MapScriptInterface.Instance.ReserveTile(bed.GetAccessTile(0), this, bed.GetFloorIndex());

			SwitchState(STATE_WAIT_FOR_CHARACTERS);
		}

		private void UpdateStateWaitForCharacters()
		{
			GLib.Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
			WalkComponent doctorWalkComponent = doctor.GetComponent<WalkComponent>();

			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			HospitalizationComponent patientHospitalizationComponent = patient.GetComponent<HospitalizationComponent>();

			// One-shot waiting pose. On arrival the employee faces the bed from access tile 0 and
			// plays the wait animation once.
			if (!doctorWalkComponent.IsBusy() && GetParam(PARAM_DOCTOR_CHECK) < 1f)
			{
				SetParam(PARAM_DOCTOR_CHECK, 1f);

				AnimModelComponent anim = doctor.GetComponent<AnimModelComponent>();
				TileObject bed = GetEquipment(BED);
				doctor.GetComponent<AnimModelComponent>().SetDirection(bed.GetAccessOrientation(bed.GetAccessTile(0)));
				anim.PlayAnimation("stand_wait", true);
			}

			// The treatment starts once the employee is standing still and the patient is
			// BeingStabilized. The employee then faces the patient's COLLAPSED_LEFT lying
			// orientation instead of the bed's access orientation.
			if (!doctorWalkComponent.IsBusy() && patientHospitalizationComponent.m_state.m_hospitalizationState == HospitalizationState.BeingStabilized)
			{
				AnimModelComponent docAnimModelComponent = doctor.GetComponent<AnimModelComponent>();
				GLib.Direction position = patient.GetComponent<BehaviorPatient>().GetLyingInteractionOrientation(LyingInteractionPositions.COLLAPSED_LEFT);
				docAnimModelComponent.SetDirection(position);
				docAnimModelComponent.QueueAnimation("stand_treatment_in", false, true);
				docAnimModelComponent.QueueAnimation("stand_treatment_idle", true, false);

				SwitchState(STATE_START_STABILIZATION);
			}
		}

		private void UpdateStateStartStabilization()
		{
			// After the procedure time, the patient's lying animation changes at once: a head
			// bubble for infectious conditions, a respirator otherwise. Monitoring then begins.
			if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME))
			{
				GLib.Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();

				AnimModelComponent doctorAnim = doctor.GetComponent<AnimModelComponent>();
				doctorAnim.QueueAnimation("stand_treatment_out", false, true);

				if (patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.IsInfectious())
					patient.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle_head_bubble", true);
				else
					patient.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle_head_respirator", true);

				patient.GetComponent<HospitalizationComponent>().GetMonitored();

				// The head bandage is shown only when the main symptom is treated and the
				// condition's database entry is marked FullyBandaged. Both must hold.
				bool symptomsTreated = patient.GetComponent<BehaviorPatient>().MainSymptomTreated() && patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.FullyBandaged;
				if (symptomsTreated)
				{
					patient.GetComponent<AnimModelComponent>().SetClothingLevel(DressLevel.HEAD_BANDAGE);
				}

				// The finishing state does not complete at once. It polls each frame until the
				// employee's animation component reports idle.
				SwitchState(STATE_PROCEDURE_FINISHED);
			}
		}

		private void UpdateStateProcedureFinished()
		{
			GLib.Entity doctor = m_stateData.m_procedureScene.EmployeeCharacter;

			AnimModelComponent docAnim = doctor.GetComponent<AnimModelComponent>();
			if (docAnim.IsIdle())
			{
				// Critical care specialists get the tweakable points on that skill, and everyone
				// else on their main qualification.
				if (doctor.GetComponent<EmployeeComponent>().HasSkill("SKILL_DOC_SPEC_CRITICAL_CARE"))
				{
					doctor.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_SPEC_CRITICAL_CARE", Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_STABILIZATION_SKILL_POINTS").Value, true);
				}
				else
				{
					doctor.GetComponent<EmployeeComponent>().AddSkillPointsToMainQualification(Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_STABILIZATION_SKILL_POINTS").Value);
				}

				SendMessage(doctor, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
				// EmployeeCharacter is cleared only after the finish message has been sent to it,
				// because the message needs the entity.
				m_stateData.m_procedureScene.EmployeeCharacter = null;

				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				patient.GetComponent<HospitalizationComponent>().m_state.m_icuStabilization = false;

				patient.GetComponent<BehaviorPatient>().m_state.m_waitingForPlayer = false;
				MapScriptInterface.Instance.FreeTile(GetEquipment(BED).GetAccessTile(0), GetEquipment(BED).GetFloorIndex());
				SwitchState(STATE_IDLE);
			}
		}

		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
