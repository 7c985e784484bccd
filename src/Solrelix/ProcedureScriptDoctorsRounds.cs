using GLib;

namespace Solrelix
{
    /// <summary>
    /// The doctor's rounds (CONTROL_PROCEDURE_DOCTORS_ROUNDS), started by BehaviorDoctor from his home
    /// room in a patient room of his department: the doctor walks to the bed's access tile of each of
    /// his hospitalized patients there, holds the patient in OverridenByDoctorsRounds while he looks,
    /// plans the department's rounds examinations and marks the patient's rounds finished. The doctor
    /// stays in DoctorsRounds until this script is idle, then goes back to his workplace.
    /// </summary>
    public class ProcedureScriptDoctorsRounds : ProcedureScript
    {
        public const string STATE_IDLE = "IDLE";
        public const string STATE_GOING_TO_PATIENT = "GOING_TO_PATIENT";
        public const string STATE_CHECKING = "CHECKING";

        private const int BED = 0;

        private const float CHECK_TIME = 5f;

        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;

            if (m_stateData.m_state == STATE_GOING_TO_PATIENT)
            {
                UpdateStateGoingToPatient();
            }
            else if (m_stateData.m_state == STATE_CHECKING && m_stateData.m_timeInState > CHECK_TIME)
            {
                FinishPatient();
                FindPatient();
            }
        }

        public override void Activate()
        {
            FindPatient();
        }

        private void FindPatient()
        {
            Entity doctor = m_stateData.m_procedureScene.MainCharacter;
            Room room = m_stateData.m_procedureScene.m_room.GetEntity();
            m_stateData.m_procedureScene.m_equipment[BED] = room == null ? null : MapScriptInterface.Instance.GetFirstHospitalizedPatientForDoctorsRounds(room, doctor);
            if (m_stateData.m_procedureScene.m_equipment[BED] == null)
            {
                SwitchState(STATE_IDLE);
                return;
            }

            GetEquipment(BED).Owner.GetComponent<HospitalizationComponent>().SwitchState(HospitalizationState.OverridenByDoctorsRounds);
            MoveCharacter(doctor, GetEquipment(BED).GetAccessTile(0), GetEquipment(BED).GetFloorIndex());
            SwitchState(STATE_GOING_TO_PATIENT);
        }

        private void UpdateStateGoingToPatient()
        {
            Entity doctor = m_stateData.m_procedureScene.MainCharacter;
            if (!doctor.GetComponent<WalkComponent>().IsBusy())
            {
                SpeakCharacter(doctor, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_QUESTION", -1f);
                doctor.GetComponent<AnimModelComponent>().SetDirection(GetEquipment(BED).GetOppositeUseOrientation());
                doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                SwitchState(STATE_CHECKING);
            }
        }

        /// <summary>
        /// Plans the department's rounds examinations for the patient, marks the rounds done and lets
        /// the patient back to bed.
        /// </summary>
        private void FinishPatient()
        {
            SilenceCharacter(m_stateData.m_procedureScene.MainCharacter);
            Entity patient = GetEquipment(BED).Owner;
            if (patient == null || patient.GetComponent<HospitalizationComponent>() == null)
            {
                return;
            }

            GameDBDepartment departmentType = patient.GetComponent<BehaviorPatient>().GetDepartment().GetDepartmentType();
            if (departmentType.PatientRoundsExaminations != null)
            {
                foreach (DatabaseEntryRef<GameDBExamination> examinationRef in departmentType.PatientRoundsExaminations)
                {
                    if (examinationRef != null)
                    {
                        patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.AddPlannedExamination(examinationRef.Entry);
                    }
                }
            }

            HospitalizationComponent hospitalization = patient.GetComponent<HospitalizationComponent>();
            hospitalization.m_state.m_finishedDoctorsRounds = true;
            if (hospitalization.m_state.m_hospitalizationState == HospitalizationState.OverridenByDoctorsRounds)
            {
                hospitalization.SwitchState(HospitalizationState.InBed);
            }
        }

        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }
    }
}
