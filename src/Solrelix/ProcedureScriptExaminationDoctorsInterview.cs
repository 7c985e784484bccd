/*
 * Runs a doctor's interview of a patient as a string-keyed state machine, advanced once per tick
 * by ScriptUpdate. Activate takes control of the doctor and either starts the interview on the
 * spot or, for a hospitalized patient, walks the doctor to the room and patient first. The
 * interview then alternates between the doctor-talking and patient-talking states. Each patient
 * turn reveals at most one hidden symptom and refreshes the possible diagnoses. When no
 * complained-about symptom is unknown, the doctor is released and the state returns to IDLE. The
 * timers compare m_timeInState with parameter 0, and parameter 1 counts the patient's answers.
 */
using GLib;

namespace Solrelix
{
    public class ProcedureScriptExaminationDoctorsInterview : ProcedureScript
    {
        /// <summary>
        /// State names are compared with ==, which for C# strings compares values, so any string
        /// equal to one of these selects that state's handler.
        /// </summary>
        public const string STATE_IDLE = "IDLE";
        public const string STATE_DOCTOR_GOING_TO_ROOM = "DOCTOR_GOING_TO_ROOM";
        public const string STATE_DOCTOR_WAITING_FOR_PATIENT = "DOCTOR_WAITING_FOR_PATIENT";
        public const string STATE_DOCTOR_STOPPED_WAITING_FOR_PATIENT = "DOCTOR_STOPPED_WAITING_FOR_PATIENT";
        public const string STATE_DOCTOR_GOING_TO_PATIENT = "DOCTOR_GOING_TO_PATIENT";
        public const string STATE_DOCTOR_TALKING = "DOCTOR_TALKING";
        public const string STATE_PATIENT_TALKING = "PATIENT_TALKING";

        /// <summary>
        /// Parameter slots read and written through GetParam and SetParam. The code uses the
        /// literal indices 0 and 1 rather than these names.
        /// </summary>
        private const int PARAM_QUESTION_TIME = 0;
        public const int PARAM_SYMPTOMS_UNCOVERED = 1;

        private const int MOBILE_WORKSTATION = 0;

        public ProcedureScriptExaminationDoctorsInterview()
        {
        }

        /// <summary>
        /// Adds the elapsed time before dispatching, so a handler that compares m_timeInState sees
        /// the time including this tick. IDLE, or any other unlisted state, does nothing.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;
            if (m_stateData.m_state == STATE_DOCTOR_TALKING)
            {
                UpdateStateDoctorTalking();
                return;
            }
            if (m_stateData.m_state == STATE_PATIENT_TALKING)
            {
                UpdateStatePatientTalking();
                return;
            }
            if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_ROOM)
            {
                UpdateStateDoctorGoingToRoom();
                return;
            }
            if (m_stateData.m_state == STATE_DOCTOR_WAITING_FOR_PATIENT)
            {
                UpdateStateDoctorWaitingForPatient();
                return;
            }
            if (m_stateData.m_state == STATE_DOCTOR_STOPPED_WAITING_FOR_PATIENT)
            {
                UpdateStateDoctorStoppedWaitingForPatient();
                return;
            }
            if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_PATIENT)
            {
                UpdateStateDoctorGoingToPatient();
            }
        }

        /// <summary>
        /// Tells the doctor it is driven by this script before issuing any movement or speech. A
        /// patient who is not hospitalized is interviewed wherever the doctor stands, with no
        /// walking phase.
        /// </summary>
        public override void Activate()
        {
            SendMessage(m_stateData.m_procedureScene.Doctor.GetEntity(), new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            if (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                SendDoctorToPatient();
                return;
            }
            StartInterview();
        }

        /// <summary>
        /// When the doctor is outside the scene's room, picks a destination in a fixed order: a
        /// free mobile workstation, then the bedside of a patient in their own bed, then a random
        /// free staff position. Otherwise it walks straight to the patient.
        /// </summary>
        public void SendDoctorToPatient()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            Room roomAt = MapScriptInterface.Instance.GetRoomAt(doctor.GetComponent<WalkComponent>().GetCurrentTile(), doctor.GetComponent<WalkComponent>().GetFloorIndex());
            Room room = m_stateData.m_procedureScene.m_room.GetEntity();
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            WalkComponent patientWalk = patient.GetComponent<WalkComponent>();
            if (roomAt != room)
            {
                // The search starts from the patient's tile and is limited to the scene room with
                // staff access, so the chosen workstation is the one nearest the patient.
                TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patient, null, patientWalk.GetCurrentTile(), room, "mobile_workstation", AccessRights.STAFF, false, null, false);
                if (tileObject != null)
                {
                    // Equipment slot 0 is what the later waiting states inspect to decide between
                    // using the workstation and just standing.
                    m_stateData.m_procedureScene.m_equipment[0] = tileObject;
                    doctor.GetComponent<WalkComponent>().SetDestination(tileObject.GetDefaultUsePosition(), tileObject.GetFloorIndex(), MovementType.WALKING);
                    // Reserving the object keeps it from being taken while the doctor is still
                    // walking to it.
                    doctor.GetComponent<UseComponent>().ReserveObject(tileObject);
                }
                else if (patient.GetComponent<HospitalizationComponent>().IsHospitalized() && patient.GetComponent<HospitalizationComponent>().IsInOwnBed())
                {
                    // Uses the right-hand lying position, the same spot GotoPatient targets, on
                    // the patient's own floor.
                    doctor.GetComponent<WalkComponent>().SetDestination(patient.GetComponent<BehaviorPatient>().GetLyingInteractionPosition(LyingInteractionPositions.RIGHT), patientWalk.GetFloorIndex(), MovementType.WALKING);
                }
                else
                {
                    doctor.GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomFreePosition(room, AccessRights.STAFF), room.GetFloorIndex(), MovementType.WALKING);
                }
                SwitchState(STATE_DOCTOR_GOING_TO_ROOM);
                return;
            }
            GotoPatient();
        }

        /// <summary>
        /// Waits until the doctor's walk finishes. At a mobile workstation it keeps using it until
        /// interrupted; otherwise it plays stand_wait. This is done on EmployeeCharacter, not on
        /// Doctor's entity.
        /// </summary>
        private void UpdateStateDoctorGoingToRoom()
        {
            if (!m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<WalkComponent>().IsBusy())
            {
                Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
                TileObject equipment = GetEquipment(0);
                if (equipment == null || !equipment.HasTag("mobile_workstation"))
                {
                    employeeCharacter.GetComponent<AnimModelComponent>().PlayAnimation("stand_wait", true);
                }
                else
                {
                    employeeCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
                }
                SwitchState(STATE_DOCTOR_WAITING_FOR_PATIENT);
            }
        }

        /// <summary>
        /// Leaves the wait once the patient's StretcherComponent reports idle. Workstation use is
        /// interrupted here, because it was started with UNTIL_INTERRUPTED and does not end by
        /// itself.
        /// </summary>
        private void UpdateStateDoctorWaitingForPatient()
        {
            if (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<StretcherComponent>().IsIdle())
            {
                Entity employeeCharacter = m_stateData.m_procedureScene.EmployeeCharacter;
                TileObject equipment = GetEquipment(0);
                if (equipment != null && equipment.HasTag("mobile_workstation"))
                {
                    employeeCharacter.GetComponent<UseComponent>().Interrupt();
                }
                SwitchState(STATE_DOCTOR_STOPPED_WAITING_FOR_PATIENT);
            }
        }

        /// <summary>
        /// Holds the doctor until the wind-down from the wait is over. With a workstation it waits
        /// for the animation to become idle; without one it waits for the UseComponent to stop
        /// being busy. Only then does it send the doctor to the patient.
        /// </summary>
        private void UpdateStateDoctorStoppedWaitingForPatient()
        {
            TileObject equipment = GetEquipment(0);
            if (equipment != null && equipment.HasTag("mobile_workstation"))
            {
                if (m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<AnimModelComponent>().IsIdle())
                {
                    GotoPatient();
                    return;
                }
            }
            else if (!m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<UseComponent>().IsBusy())
            {
                GotoPatient();
            }
        }

        /// <summary>
        /// Targets the patient's right lying-interaction position. UpdateStateDoctorGoingToPatient
        /// later reads the orientation for the same position.
        /// </summary>
        public void GotoPatient()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            WalkComponent walkComponent = doctor.GetComponent<WalkComponent>();
            BehaviorPatient behaviorPatient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
            walkComponent.SetDestination(behaviorPatient.GetLyingInteractionPosition(LyingInteractionPositions.RIGHT), patient.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
            SwitchState(STATE_DOCTOR_GOING_TO_PATIENT);
        }

        /// <summary>
        /// On arrival, turns the doctor to face the patient before starting the interview, so the
        /// talk animations play facing the bed.
        /// </summary>
        public void UpdateStateDoctorGoingToPatient()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            if (!doctor.GetComponent<WalkComponent>().IsBusy())
            {
                BehaviorPatient behaviorPatient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
                AnimModelComponent animModel = doctor.GetComponent<AnimModelComponent>();
                animModel.SetDirection(behaviorPatient.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT));
                animModel.PlayAnimation("stand_idle", false);
                StartInterview();
            }
        }

        /// <summary>
        /// If the patient stands in a room, that room becomes the scene room and records this
        /// script as its current procedure owner. If no room is found, the earlier scene room is
        /// kept and no owner is set.
        /// </summary>
        public void StartInterview()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            Room roomAt = MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>());
            if (roomAt != null)
            {
                m_stateData.m_procedureScene.m_room = roomAt;
                roomAt.m_roomPersistentData.m_currentProcedureOwner = this;
            }
            m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_QUESTION", -1.0f);
            m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_QUESTION");
            patient.GetComponent<SpeechComponent>().HideBubble();
            patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.UpdatePossibleDiagnoses(patient, true);
            // Sets the base question time to 3.0. Both talking states measure against parameter 0,
            // and UpdateStatePatientTalking may later double or halve it.
            SetParam(0, 3.0f);
            SwitchState(STATE_DOCTOR_TALKING);
        }

        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }

        /// <summary>
        /// The doctor's turn ends once m_timeInState exceeds parameter 0 minus SURGERY_OFFSET_HEAD
        /// times the general-medicine skill. For example, with parameter 0 at 3.0 and that product
        /// at 1.0, the turn ends after 2.0 time units, and a higher skill shortens it.
        /// </summary>
        private void UpdateStateDoctorTalking()
        {
            Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            float skillLevel = doctor.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_DOC_QUALIF_GENERAL_MEDICINE");
            if (m_stateData.m_timeInState > GetParam(0) - SURGERY_OFFSET_HEAD * skillLevel)
            {
                Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
                BehaviorPatient behaviorPatient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
                // No complained-about symptom is left unknown, so the interview ends here rather
                // than handing over to the patient.
                if (behaviorPatient.m_state.m_medicalCondition.GetNumberOfUnknownComplainedAboutSymptoms() == 0)
                {
                    m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<SpeechComponent>().HideBubble();
                    if (patient.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_SHY"))
                    {
                        // A shy patient's perk is revealed only when the interview completes.
                        patient.GetComponent<PerkComponent>().RevealPerk("PERK_SHY", behaviorPatient.IsBookmarked());
                    }
                    behaviorPatient.m_state.m_medicalCondition.UpdatePossibleDiagnoses(patient, true);
                    // The complicated-diagnosis block applies only with the debug setting on,
                    // three or more possible diagnoses remaining, and a player-controlled patient.
                    if (SettingsManager.Instance.m_debugSettings.m_enableComplicatedDiagnosisPopup.m_value && behaviorPatient.m_state.m_medicalCondition.m_possibleDiagnoses.Count >= 3 && behaviorPatient.GetControlMode() == PatientControlMode.PlayerControl)
                    {
                        NotificationManager.GetInstance().AddMessage(m_stateData.m_procedureScene.m_patient.GetEntity(), "NOTIF_COMPLICATED_DIAGNOSIS", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
                        behaviorPatient.SwitchState(PatientState.BlockedByComplicatedDiagnosis);
                    }
                    // The finished message is sent before Doctor is cleared, because it needs the
                    // doctor's entity as its target.
                    SendMessage(m_stateData.m_procedureScene.Doctor.GetEntity(), new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
                    m_stateData.m_procedureScene.Doctor = (Entity)null;
                    SwitchState(STATE_IDLE);
                    return;
                }
                // The patient's bubble is shown even if ShowSpeechBubble finds no symptom to show;
                // its result is not checked.
                ShowSpeechBubble();
                m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<SpeechComponent>().HideBubble();
                // The answer counter in parameter 1 rises on every patient turn, whether or not a
                // symptom is later resolved.
                SetParam(1, GetParam(1) + 1.0f);
                SwitchState(STATE_PATIENT_TALKING);
            }
        }

        /// <summary>
        /// Applies perk timing before checking the timer on each tick. A hidden foreigner perk
        /// doubles parameter 0, for example 3.0 to 6.0, and reveals the perk; the doubling repeats
        /// on any tick where the perk still reports as hidden. A cooperative patient halves the
        /// time only while it is exactly 3.0, giving 1.5. So once a foreigner doubles it to 6.0 on
        /// the same tick, no halving follows. Either change persists into later doctor turns, since
        /// parameter 0 is only reset in StartInterview.
        /// </summary>
        private void UpdateStatePatientTalking()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            if (patient.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_FOREIGNER"))
            {
                SetParam(0, GetParam(0) * 2.0f);
                patient.GetComponent<PerkComponent>().m_perkSet.RevealPerk("PERK_FOREIGNER");
            }
            if (patient.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_COOPERATIVE") && GetParam(0) == 3f)
            {
                SetParam(0, GetParam(0) / 2.0f);
            }
            if (m_stateData.m_timeInState > GetParam(0))
            {
                Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
                CheckPerkModifiers(patient, doctor);
                // Resolves at most one symptom per patient turn. The diagnoses are recomputed only
                // after that, so the certainty check below sees the newly revealed symptom.
                TryToResolveASymptom();
                SwitchState(STATE_DOCTOR_TALKING);
                BehaviorPatient behaviorPatient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
                behaviorPatient.m_state.m_medicalCondition.UpdatePossibleDiagnoses(patient, true);
                float skillLevel = doctor.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_DOC_QUALIF_DIAGNOSIS");
                if (behaviorPatient.m_state.m_medicalCondition.GetNumberOfUnknownComplainedAboutSymptoms() == 0)
                {
                    // Certainty is judged with the doctor's diagnosis skill against the threshold
                    // of the doctor's department.
                    int thresholdOfCertainty = doctor.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity().m_departmentPersistentData.m_thresholdOfCertainty;
                    if (behaviorPatient.m_state.m_medicalCondition.IsClear(skillLevel, thresholdOfCertainty))
                    {
                        // Skill points are awarded only when the condition counts as clear. In the
                        // unclear case the doctor keeps questioning, but the state is
                        // DOCTOR_TALKING either way.
                        doctor.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_QUALIF_DIAGNOSIS", Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EXAMINATION_SKILL_POINTS").Value, true);
                        doctor.GetComponent<SpeechComponent>().SetBubble("BUBBLE_EXCLAMATION", -1.0f);
                        doctor.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_STATEMENT");
                    }
                    else
                    {
                        m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_QUESTION", -1.0f);
                        doctor.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_QUESTION");
                    }
                }
                else
                {
                    doctor.GetComponent<SpeechComponent>().SetBubble("BUBBLE_QUESTION", -1.0f);
                    doctor.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_QUESTION");
                }
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SpeechComponent>().HideBubble();
            }
        }

        /// <summary>
        /// Picks the first spawned symptom to voice and returns true once a bubble is set. A
        /// hidden, complained-about symptom shows its custom big icon if it has one, otherwise its
        /// icon index. Failing that, a patient with the hidden medical-education perk voices a
        /// non-main symptom they do not complain about. Returns false when no symptom fits.
        /// </summary>
        public bool ShowSpeechBubble()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            BehaviorPatient behaviorPatient = patient.GetComponent<BehaviorPatient>();
            for (int i = 0; i < behaviorPatient.m_state.m_medicalCondition.GetSpawnedSymptomCount(); i++)
            {
                Symptom symptom = behaviorPatient.m_state.m_medicalCondition.m_symptoms[i];
                if (symptom.m_hidden && symptom.m_patientKnowsAndComplains)
                {
                    patient.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_STATEMENT");
                    if (symptom.m_symptom.Entry.CustomIconBigAssetRef != null)
                    {
                        patient.GetComponent<SpeechComponent>().SetBubble("BUBBLE_EMPTY", symptom.m_symptom.Entry.CustomIconBigAssetRef.XmlID, -1f);
                    }
                    else
                    {
                        patient.GetComponent<SpeechComponent>().SetBubble("BUBBLE_EMPTY", symptom.m_symptom.Entry.IconIndex, -1f);
                    }
                    return true;
                }
                // This case does not test m_hidden, so it can voice a symptom that is already
                // revealed.
                if (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_MEDICAL_EDUCATION") && !symptom.m_patientKnowsAndComplains && !symptom.m_symptom.Entry.IsMainSymptom)
                {
                    patient.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_STATEMENT");
                    patient.GetComponent<SpeechComponent>().SetBubble("BUBBLE_EMPTY", behaviorPatient.m_state.m_medicalCondition.m_symptoms[i].m_symptom.Entry.IconIndex, -1f);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the same two cases in the same order as ShowSpeechBubble, but loops over
        /// GetSymptomCount and tests m_spawned on each symptom. It unhides the first match,
        /// refreshes the patient's discomfort modifiers, and returns true. Returns false when
        /// nothing matched.
        /// </summary>
        public bool TryToResolveASymptom()
        {
            BehaviorPatient behaviorPatient = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>();
            for (int i = 0; i < behaviorPatient.m_state.m_medicalCondition.GetSymptomCount(); i++)
            {
                Symptom symptom = behaviorPatient.m_state.m_medicalCondition.m_symptoms[i];
                if (symptom.m_hidden && symptom.m_patientKnowsAndComplains && symptom.m_spawned)
                {
                    behaviorPatient.m_state.m_medicalCondition.m_symptoms[i].m_hidden = false;
                    m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<MoodComponent>().UpdateSymptomDiscomfortModifiers();
                    return true;
                }
                // Reveals the medical-education perk at the same moment it unhides the symptom the
                // perk exposed.
                if (m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_MEDICAL_EDUCATION") && !symptom.m_patientKnowsAndComplains && !symptom.m_symptom.Entry.IsMainSymptom && symptom.m_spawned)
                {
                    m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<PerkComponent>().RevealPerk("PERK_MEDICAL_EDUCATION", behaviorPatient.IsBookmarked());
                    behaviorPatient.m_state.m_medicalCondition.m_symptoms[i].m_hidden = false;
                    m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<MoodComponent>().UpdateSymptomDiscomfortModifiers();
                    return true;
                }
            }
            return false;
        }
    }
}
