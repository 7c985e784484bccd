/*
 * Runs a resuscitation by one doctor and one nurse at the bed in equipment slot 0. Activate takes
 * both over, sends them running to opposite access sides of the bed (doctor side 1, nurse side 0)
 * and reserves those tiles. The waiting state turns each arrival toward the bed once, using two
 * params as flags. After both arrive, three pass-through states follow, and the finished state
 * releases both, detaches them from the scene, frees the two tiles and returns to IDLE.
 */
using GLib;

namespace Solrelix
{
	public class ProcedureScriptTreatmentResuscitation : ProcedureScript
	{
		public new const string STATE_IDLE = "IDLE";
		public const string STATE_WAIT_FOR_CHARACTERS = "WAIT_FOR_CHARACTERS";
		public const string STATE_PROCEDURE_PREPARE = "PROCEDURE_PREPARE";
		public const string STATE_START_PROCEDURE = "START_PROCEDURE";
		public const string STATE_PROCEDURE_FINISHING = "PROCEDURE_FINISHING";
		public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";
		/// <summary>
		/// Param slots: the procedure time, and per-character flags that stop the arrival facing
		/// and idle animation from replaying on every update.
		/// </summary>
		private const int PARAM_PROCEDURE_TIME = 0;
		private const int PARAM_DOCTOR_CHECK = 1;
		private const int PARAM_NURSE_CHECK = 2;
		private const int INDEX_HEAD_NURSE = 0;
		private const int INDEX_HEAD_DOCTOR = 1;

		public ProcedureScriptTreatmentResuscitation()
		{
		}

		public override void ScriptUpdate(float deltaTime)
		{
			m_stateData.m_timeInState += deltaTime;
			
			if (m_stateData.m_state == STATE_WAIT_FOR_CHARACTERS)
			{
				UpdateStateWaitForCharacters();
			}			
			else if (m_stateData.m_state == STATE_PROCEDURE_PREPARE)
			{
				UpdateStateProcedurePrepare();
			}			
			else if (m_stateData.m_state == STATE_START_PROCEDURE)
			{
				UpdateStateStartProcedure();
			}			
			else if (m_stateData.m_state == STATE_PROCEDURE_FINISHING)
			{
				UpdateStateProcedureFinishing();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED)
			{
				UpdateStateProcedureFinished();				
			}
		}

		public override void Activate()
		{
			GLib.Entity doctor = GetDoctor(0);
			GLib.Entity nurse = m_stateData.m_procedureScene.Nurse.GetEntity();
			
			SendMessage(doctor, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			SendMessage(nurse, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			
			TileObject bed = GetEquipment(0);
			
			SetParam(PARAM_DOCTOR_CHECK, 0);
			SetParam(PARAM_NURSE_CHECK, 0);
			
			// Example: an applicable skill level of 0.5 and an efficiency multiplier of 1.2 store
			// 0.6. The skill is read from the scene's employee character, the multiplier from
			// doctor 0.
			float doctorSkillLevel = m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().GetAnyApplicableSkillLevel(
				m_stateData.GetProcedure().RequiredDoctorQualifications);
			
			SetParam(PARAM_PROCEDURE_TIME, doctorSkillLevel * doctor.GetComponent<EmployeeComponent>().GetEfficiencyTimeMultiplier() );
						
			doctor.GetComponent<WalkComponent>().SetDestination(bed.GetAccessPosition(1, STABILIZATION_DISTANCE), bed.GetFloorIndex(), MovementType.RUNNING);
			// Each reserved access tile is freed again in UpdateStateProcedureFinished.
			MapScriptInterface.Instance.ReserveTile(bed.GetAccessTile(1), this, bed.GetFloorIndex());

			nurse.GetComponent<WalkComponent>().SetDestination(bed.GetAccessPosition(0, STABILIZATION_DISTANCE), bed.GetFloorIndex(), MovementType.RUNNING);
			MapScriptInterface.Instance.ReserveTile(bed.GetAccessTile(0), this, bed.GetFloorIndex());
			
			SwitchState(STATE_WAIT_FOR_CHARACTERS);
		}
				
		private void UpdateStateWaitForCharacters()
		{
			GLib.Entity doctor = GetDoctor(0);
			WalkComponent doctorWalkComponent = doctor.GetComponent<WalkComponent>();

			GLib.Entity nurse = m_stateData.m_procedureScene.Nurse.GetEntity();
			WalkComponent nurseWalkComponent = nurse.GetComponent<WalkComponent>();

			TileObject targetBed = GetEquipment(0);

			
			// Each character faces its own access side of the bed once on arrival, as its flag
			// moves from 0 to 1.
			if (!nurseWalkComponent.IsBusy() && GetParam(PARAM_NURSE_CHECK) < 1)
			{
				SetParam(PARAM_NURSE_CHECK, 1);
				AnimModelComponent nurseModel = nurse.GetComponent<AnimModelComponent>();
				nurse.GetComponent<AnimModelComponent>().SetDirection(targetBed.GetAccessOrientation(targetBed.GetAccessTile(0)));
				nurseModel.PlayAnimation("stand_idle", true);
			}
			
			if (!doctorWalkComponent.IsBusy() && GetParam(PARAM_DOCTOR_CHECK) < 1)
			{
				SetParam(PARAM_DOCTOR_CHECK, 1);
				AnimModelComponent doctorModel = doctor.GetComponent<AnimModelComponent>();
				doctor.GetComponent<AnimModelComponent>().SetDirection(targetBed.GetAccessOrientation(targetBed.GetAccessTile(1)));
				doctorModel.PlayAnimation("stand_idle", true);
			}
							
			// The procedure moves on only when neither character is still walking.
			if (!doctorWalkComponent.IsBusy() && !nurseWalkComponent.IsBusy())
			{
				SwitchState(STATE_PROCEDURE_PREPARE);
			}
		}

		/// <summary>
		/// With one handler per update, PREPARE, START and FINISHING take one update each, so
		/// FINISHED runs on the fourth update after both arrive.
		/// </summary>
		private void UpdateStateProcedurePrepare()
		{
			SwitchState(STATE_START_PROCEDURE);
		}
		
		private void UpdateStateStartProcedure()
		{
			SwitchState(STATE_PROCEDURE_FINISHING);
		}
		
		private void UpdateStateProcedureFinishing()
		{
			SwitchState(STATE_PROCEDURE_FINISHED);
		}
		

		
		private void UpdateStateProcedureFinished()
		{
			GLib.Entity doctor = GetDoctor(0);
			GLib.Entity nurse = m_stateData.m_procedureScene.Nurse.GetEntity();
			
			SendMessage(doctor, new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
			SendMessage(nurse, new Message(Messages.NURSE_FINISHED_PROCEDURE));
			
			// Both characters are detached from the scene only after their finish messages are
			// sent.
			m_stateData.m_procedureScene.Nurse = null;
			m_stateData.m_procedureScene.Doctor = null;

			TileObject targetBed = GetEquipment(0);
			MapScriptInterface.Instance.FreeTile(targetBed.GetAccessTile(0), targetBed.GetFloorIndex());
			MapScriptInterface.Instance.FreeTile(targetBed.GetAccessTile(1), targetBed.GetFloorIndex());
			
			SwitchState(STATE_IDLE);
		}	
				
		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
