/*
 * Runs a nurse through repeated check-ups of hospitalized patients in a room, as a state machine
 * that ScriptUpdate advances. Activate picks the first patient due for check-up and walks the
 * nurse to the cabinet connected to that bed. After standing and observing, NurseCheck does one of
 * two things: if the patient has check-up symptoms, it sends the nurse to a desk to write a
 * report, and if not, it moves straight on. FindPatient claims the next patient by setting the
 * patient's nurse and overriding its hospitalization state. FreeNurseAndPatient undoes that claim
 * and cancels the procedure override sent in Activate. Equipment slot BED holds the patient's bed
 * and CABINET holds the object in the bed's first connected slot.
 */
using GLib;

namespace Solrelix
{
    public class ProcedureScriptControlNursePatientCare : ProcedureScript
    {
        /// <summary>
        /// ScriptUpdate matches these state names by string. IDLE has no branch there, so an idle
        /// script does nothing each frame and IsIdle reports it.
        /// </summary>
        public const string STATE_IDLE = "IDLE";
        public const string STATE_GOING_TO_PATIENT = "GOING_TO_PATIENT";
        public const string STATE_NURSE_CHECKING = "NURSE_CHECKING";
        public const string STATE_NURSE_GOING_TO_DESK = "NURSE_GOING_TO_DESK";
        public const string STATE_NURSE_WRITING_REPORT = "NURSE_WRITING_REPORT";
        public const string STATE_NURSE_FINISHING_REPORT = "NURSE_FINISHING_REPORT";
        
        /// <summary>
        /// Indexes into the script's parameter slots. The first holds the nurse's patient-care
        /// skill, read once in Activate. The second holds a float count of patients whose report
        /// was finished.
        /// </summary>
        private const int PARAM_EMPLOYEE_SKILL = 0;
        private const int PARAM_CHECK_UP_PATIENT = 1;
        
        /// <summary>
        /// Indexes into m_procedureScene.m_equipment, which Activate and FindPatient refill for
        /// each patient they pick.
        /// </summary>
        private const int BED = 0;
        private const int CABINET = 1;

        /// <summary>
        /// Adds the frame time to the time in the current state before dispatching, so the timed
        /// states compare against an accumulated value. At most one handler runs per call.
        /// </summary>
        public override void ScriptUpdate(float deltaTime)
        {
            m_stateData.m_timeInState += deltaTime;
            
            if (m_stateData.m_state == STATE_GOING_TO_PATIENT)
            {
                UpdateStateGoingToPatient();
            }
            else if (m_stateData.m_state == STATE_NURSE_CHECKING)
            {
                UpdateStateNurseChecking();
            }
            else if (m_stateData.m_state == STATE_NURSE_GOING_TO_DESK)
            {
                UpdateStateNurseGoingToDesk();
            }
            else if (m_stateData.m_state == STATE_NURSE_WRITING_REPORT)
            {
                UpdateStateNurseWritingReport();
            }
            else if (m_stateData.m_state == STATE_NURSE_FINISHING_REPORT)
            {
                UpdateStateNurseFinishingReport();
            }
        }

        public override void Activate() 
        {
            // The skill divides the 10 second waits in the checking and writing states: skill 2
            // gives 5 seconds and skill 0.5 gives 20. A skill of 0 makes the float division
            // positive infinity, so those waits never end.
            float skill = m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_NURSE_QUALIF_PATIENT_CARE");
            SetParam(PARAM_EMPLOYEE_SKILL, skill);
            // Starts the finished-report counter at zero; FindPatient stops looking once the
            // counter reaches 4.
            SetParam(PARAM_CHECK_UP_PATIENT, 0);

            bool success = false;

            Entity character = m_stateData.m_procedureScene.MainCharacter;
            
            // Puts the nurse under script control. Exits through FreeNurseAndPatient send the
            // matching cancel message.
            SendMessage(character, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
            
            // Find a patient to observe
            Room currentRoom = m_stateData.m_procedureScene.m_room.GetEntity();
            if (currentRoom != null)
            {
                m_stateData.m_procedureScene.m_equipment[BED] = MapScriptInterface.Instance.GetFirstHospitalizedPatientForCheckUp(currentRoom);
                if (m_stateData.m_procedureScene.m_equipment[BED] != null)
                {
                    // Connected slot 0 of the bed is taken as the cabinet. Without one, the nurse
                    // has no place to stand and the procedure ends.
                    m_stateData.m_procedureScene.m_equipment[CABINET] = GetEquipment(BED).GetConnectedSlotObject(0);
                    
                    if (m_stateData.m_procedureScene.m_equipment[CABINET] != null)
                    {
                        success = true;
                        // The nurse walks to the cabinet's use position on its floor, and
                        // UpdateStateGoingToPatient waits for that walk to end.
                        MoveCharacter(character, GetEquipment(CABINET).GetDefaultUsePosition(), GetEquipment(CABINET).GetFloorIndex());
                        SwitchState(ProcedureScriptControlNursePatientCare.STATE_GOING_TO_PATIENT);
                    }
                }
            }

            // This first pick does not set the patient's m_nurse. A failure here therefore
            // releases only the nurse, because FreeNurseAndPatient touches a patient only when its
            // m_nurse is this character.
            if (!success)
            {
                FreeNurseAndPatient();
            }
        }

        /// <summary>
        /// Picks and claims the next patient, or releases the nurse. It runs after each check-up,
        /// so the rounds go on until no patient is found, four reports are done, or surgery needs
        /// the nurse.
        /// </summary>
        private void FindPatient()
        {
            Entity character = m_stateData.m_procedureScene.MainCharacter;
            
            bool success = false;

            // Before checking for any patients, check if nurse is staying for overtime / night shift to attend surgery
            // Checks both if it's a surgical nurse, and if the boundaries of normal working hours still apply
            GameDBEmployeeRole surgeryRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY_NURSE");
            Department nurseDepartment = character.GetComponent<BehaviorNurse>().GetDepartment();
            // && binds tighter than ||, so the test reads as the day flag with the DAY shift, or
            // the night flag with the NIGHT shift. Either pairing passes when the nurse also has
            // the surgery role.
            if (character.GetComponent<EmployeeComponent>().HasRole(surgeryRole) && 
                (nurseDepartment.m_departmentPersistentData.m_departmentValidity.m_surgeryStaff && character.GetComponent<EmployeeComponent>().m_state.m_shift == Shift.DAY ||
                nurseDepartment.m_departmentPersistentData.m_departmentValidity.m_surgeryStaffNight && character.GetComponent<EmployeeComponent>().m_state.m_shift == Shift.NIGHT))
            {
                // A waiting surgery, or any critical surgery scheduled, ends the rounds before a
                // new patient is claimed.
                if (character.GetComponent<Behavior>().GetDepartment().HasWaitingSurgery() || character.GetComponent<Behavior>().GetDepartment().HasAnyCriticalSurgeryScheduled())
                {
                    FreeNurseAndPatient();
                    return;
                }
            }
            
            // Find a patient to observe
            if ( GetParam(PARAM_CHECK_UP_PATIENT) < 4)
            {
                Room currentRoom = m_stateData.m_procedureScene.m_room.GetEntity();
                if (currentRoom != null)
                {
                    m_stateData.m_procedureScene.m_equipment[BED] = MapScriptInterface.Instance.GetFirstHospitalizedPatientForCheckUp(currentRoom);
                    if (m_stateData.m_procedureScene.m_equipment[BED] != null)
                    {
                        Entity patient = GetEquipment(BED).Owner;
                        // A patient is skipped if its hospitalization is not free or another nurse
                        // holds it. In that case success stays false, and FreeNurseAndPatient
                        // leaves the patient alone because its m_nurse is not this character.
                        if (patient != null && patient.GetComponent<HospitalizationComponent>().IsFree() && patient.GetComponent<BehaviorPatient>().m_state.m_nurse == null)
                        {
                            // Claims the patient before looking up the cabinet. If the cabinet is
                            // missing, the failure path finds m_nurse equal to this character and
                            // undoes the claim.
                            patient.GetComponent<BehaviorPatient>().m_state.m_nurse = character;
                            patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState = HospitalizationState.OverridenByNurseCheckUp;

                            m_stateData.m_procedureScene.m_equipment[CABINET] = GetEquipment(BED).GetConnectedSlotObject(0);
                    
                            if (m_stateData.m_procedureScene.m_equipment[CABINET] != null)
                            {
                                success = true;
                                MoveCharacter(character, GetEquipment(CABINET).GetDefaultUsePosition(), GetEquipment(CABINET).GetFloorIndex());
                                SwitchState(ProcedureScriptControlNursePatientCare.STATE_GOING_TO_PATIENT);
                            }
                        }
                    }
                    else
                    {
                        // Try to look for a room with the tag that rounds can consider as "well equipped" for checkup
                        Room wellEquippedRoom = MapScriptInterface.Instance.FindRoomWithTagInDepartmentForPatientCheckUp(character.GetComponent<BehaviorNurse>().GetDepartment(), "patient_medicine");
                        // The tagged room is searched in the nurse's own department. The return
                        // skips this call's failure path, since the recursive call ends in either
                        // a claim or a release.
                        if (wellEquippedRoom != null)
                        {
                            m_stateData.m_procedureScene.m_room = wellEquippedRoom;
                           
                            // Continue as normal, will find a patient in the newly set well equipped room
                            FindPatient();
                            return;
                        }
                    }
                }
            }
            
            // Reached when there is no room, no suitable patient, no cabinet, or the four-report
            // limit applies.
            if (!success)
            {
                FreeNurseAndPatient();
            }
        }

        /// <summary>
        /// Waits for the walk to the cabinet to end. Then it shows the staff statement bubble,
        /// which NurseCheck silences, and starts the observation.
        /// </summary>
        private void UpdateStateGoingToPatient()
        {
            Entity character = m_stateData.m_procedureScene.MainCharacter;
            WalkComponent walk = character.GetComponent<WalkComponent>();
            if (!walk.IsBusy())
            {
                // Turn around and observe patient
                SpeakCharacter(character, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_QUESTION", -1f);

                // Holds the BED equipment. The nurse is turned to the opposite of the bed's use
                // orientation, and is not turned at all when the bed is missing.
                TileObject cabinetSlot = GetEquipment(BED);
                if (cabinetSlot != null)
                {
                    character.GetComponent<AnimModelComponent>().SetDirection(cabinetSlot.GetOppositeUseOrientation()); 
                }
                // The looping idle animation keeps the nurse standing through the whole check.
                character.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                SwitchState(ProcedureScriptControlNursePatientCare.STATE_NURSE_CHECKING);
            }
        }
        
        private void UpdateStateNurseChecking()
        {
            // Uses the same wait as report writing: 10 divided by the skill level, compared with
            // the time accumulated in this state.
            if (m_stateData.m_timeInState > 10f / GetParam(PARAM_EMPLOYEE_SKILL))
            {
                NurseCheck();
            }
        }

        /// <summary>
        /// Resolves one check-up. If the check-up finds symptoms, the patient stays claimed while
        /// the nurse writes a report, unless the patient is waiting for the player, in which case
        /// both are released. If it finds none, the patient is released and the next one is sought
        /// at once.
        /// </summary>
        private void NurseCheck()
        {
            Entity character = m_stateData.m_procedureScene.MainCharacter;
            TileObject equipment = GetEquipment(BED);
            
            // The bed's owner must still exist and have a HospitalizationComponent; otherwise the
            // rounds end.
            if (equipment != null && equipment.Owner != null && equipment.Owner.GetComponent<HospitalizationComponent>() != null)
            {
                SilenceCharacter(character);
            
                Entity patient = equipment.Owner;
            
                // Perk effects and specialist-skill effects apply at every completed check,
                // whether or not symptoms are found.
                CheckPerkModifiers(patient, character);
            
                CheckNurseSpecialistSkill();
                
                // A positive count of symptoms flagged for check-up selects the report branch, and
                // the flags are reset right after they are read.
                int newSymptomCount = patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.GetCheckupSymptomCount();
                if (newSymptomCount > 0)
                {
                    patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.ResetCheckupOnSymptoms();
                    if (patient.GetComponent<BehaviorPatient>().m_state.m_waitingForPlayer)
                    {
                        patient.GetComponent<HospitalizationComponent>().m_state.m_checkUpTime = 0f;         // Reset any inspection duration on patient immediately
                        // The rounds stop here. The patient's claim is removed because its m_nurse
                        // is this nurse.
                        FreeNurseAndPatient();
                    }
                    else
                    {
                        // Return to work tasks
                        TileObject workChair = character.GetComponent<EmployeeComponent>().GetWorkChair();
                        // The nurse sits at the work chair if one exists, or otherwise walks to
                        // the work desk's use position. The patient stays claimed until
                        // UpdateStateNurseFinishingReport releases it.
                        if (workChair != null)
                        {
                            character.GetComponent<WalkComponent>().GoSit(workChair, MovementType.WALKING);
                        }
                        else
                        {
                            TileObject workDesk = character.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
                            character.GetComponent<WalkComponent>().SetDestination(workDesk.GetDefaultUsePosition(), workDesk.GetFloorIndex(), MovementType.WALKING);
                        }
                    
                        SwitchState(ProcedureScriptControlNursePatientCare.STATE_NURSE_GOING_TO_DESK);                           
                    }
                }
                else
                {
                    // If nothing to report, there's nothing to fill, so go check the next patient immediately instead of going over a desk
                    patient.GetComponent<HospitalizationComponent>().m_state.m_checkUpTime = 0f;
                    
                    // Releases the claim before FindPatient runs, because FindPatient refuses any
                    // patient whose m_nurse is already set.
                    equipment.Owner.GetComponent<BehaviorPatient>().m_state.m_nurse = null;

                    if (equipment.Owner.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState ==
                        HospitalizationState.OverridenByNurseCheckUp)
                    {
                        // Only an overridden patient is returned to InBed; any other state is left
                        // as it is and logged.
                        equipment.Owner.GetComponent<HospitalizationComponent>().SwitchState(
                            HospitalizationState.InBed);
                    }
                    else
                    {
                        equipment.Owner.LogError("Patient is not overridden during nurse checkup");
                    }

                    // Check-ups without symptoms do not raise the report counter.
                    FindPatient();
                }
            }
            else
            {
                FreeNurseAndPatient();
            }
        }
        
        /// <summary>
        /// Waits until the nurse reaches the chair or desk. Then it queues the sit-down animation
        /// and the looping typing animation, and plays the typing sound.
        /// </summary>
        private void UpdateStateNurseGoingToDesk()
        {
            Entity character = m_stateData.m_procedureScene.EmployeeCharacter;
            WalkComponent walk = character.GetComponent<WalkComponent>();
            if (!character.GetComponent<WalkComponent>().IsBusy())
            {
                character.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_in", false, true);
                character.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_idle", true, false);
                character.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_COMPUTER_TYPE", SoundEventCategory.SFX, 1, 0);
                SwitchState(ProcedureScriptControlNursePatientCare.STATE_NURSE_WRITING_REPORT);
            }
        }
        
        /// <summary>
        /// After 10 divided by the skill level, queues the stand-up animation. The finishing state
        /// then waits for the model to go idle.
        /// </summary>
        public void UpdateStateNurseWritingReport()
        {
            if (m_stateData.m_timeInState > 10f / GetParam(PARAM_EMPLOYEE_SKILL))
            {
                Entity character = m_stateData.m_procedureScene.EmployeeCharacter;
                character.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_out", false, true);
                SwitchState(ProcedureScriptControlNursePatientCare.STATE_NURSE_FINISHING_REPORT);
            }
        }

        /// <summary>
        /// Completes a report in order: it plans examinations, counts the report, awards skill
        /// points, releases the patient, and looks for the next one. A missing bed or owner ends
        /// the rounds instead.
        /// </summary>
        private void UpdateStateNurseFinishingReport()
        {
            Entity character = m_stateData.m_procedureScene.EmployeeCharacter;
            if (character.GetComponent<AnimModelComponent>().IsIdle())
            {
                TileObject equipment = GetEquipment(BED);

                if (equipment != null && equipment.Owner != null)
                {
                    Entity patient = equipment.Owner;
                    
                    patient.GetComponent<HospitalizationComponent>().m_state.m_checkUpTime = 0f;         // Reset any inspection duration on patient immediately

                    // Plan the department's rounds examinations for the patient
                    ProcedureComponent procedureComponent = patient.GetComponent<ProcedureComponent>();
                    Room patientRoom =  MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>());
                    Department department = patient.GetComponent<BehaviorPatient>().GetDepartment();
                    GameDBDepartment departmentType = department.GetDepartmentType();
                    // Adds each rounds examination of the patient's department type to the planned
                    // queue, skipping null references.
                    foreach (DatabaseEntryRef<GameDBExamination> examinationRef in departmentType.PatientRoundsExaminations)
                    {
                        if (examinationRef != null)
                        {
                            procedureComponent.m_state.m_procedureQueue.AddPlannedExamination(examinationRef.Entry);
                        }
                    }
                    // Plans preemptive examinations for the patient's condition, using the
                    // patient's department reference and the room at the patient's current walk
                    // position.
                    procedureComponent.PlanPreemptiveExaminationsForMedicalCondition(
                        patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition,
                        patient.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), patientRoom, true);

                    // Parameters are floats, so the count goes 0, 1, 2, 3, 4. After the fourth
                    // report, FindPatient's check of less than 4 fails and the rounds end.
                    float patientsChecked = GetParam(PARAM_CHECK_UP_PATIENT);
                    SetParam(PARAM_CHECK_UP_PATIENT, patientsChecked + 1);
                    
                    // Account for performance
                    character.GetComponent<EmployeeComponent>().AddSkillPointsToMainQualification(
                        Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAIN_SKILL_POINTS").Value);

                    // Free up the patient so they're not stuck forever in [Beeing Checked] mode
                    equipment.Owner.GetComponent<BehaviorPatient>().m_state.m_nurse = null;
                    
                    if (equipment.Owner.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState ==
                        HospitalizationState.OverridenByNurseCheckUp)
                    {
                        equipment.Owner.GetComponent<HospitalizationComponent>().SwitchState(
                            HospitalizationState.InBed);
                    }
                    else
                    {
                        equipment.Owner.LogError("Patient is not overridden during nurse checkup");
                    }

                    // Continue finding other patients that may need relief
                    FindPatient();
                }
                else
                {
                    // The bed or its owner disappeared during the report, so the rounds end.
                    FreeNurseAndPatient();
                }
            }
        }

        /// <summary>
        /// Ends the procedure, and every failure or exit path arrives here. It clears the patient's
        /// claim only when this nurse holds it, restores an overridden patient to InBed, cancels
        /// the override sent in Activate, and switches to IDLE.
        /// </summary>
        private void FreeNurseAndPatient()
        {
            Entity character = m_stateData.m_procedureScene.EmployeeCharacter;
            
            TileObject equipment = GetEquipment(BED);
            
            // Comparing m_nurse with this character leaves a patient claimed by another nurse
            // untouched.
            if (equipment != null && equipment.Owner != null && equipment.Owner.GetComponent<BehaviorPatient>().m_state.m_nurse == character)
            {
                equipment.Owner.GetComponent<BehaviorPatient>().m_state.m_nurse = null;			
            
                if (equipment.Owner.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState ==
                    HospitalizationState.OverridenByNurseCheckUp)
                {
                    equipment.Owner.GetComponent<HospitalizationComponent>().SwitchState(
                        HospitalizationState.InBed);
                }
                else
                {
                    equipment.Owner.LogError("Patient is not overridden during nurse checkup");
                }
            }
            
            SendMessage(character, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
            SwitchState(ProcedureScriptControlNursePatientCare.STATE_IDLE);
        }
        
        /// <summary>
        /// For nurses with the clinical specialist skill, sets a care satisfaction modifier on the
        /// patient according to skill level, and adds points to that skill.
        /// </summary>
        private void CheckNurseSpecialistSkill()
        {
            GameDBSkill skill = Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_CLINICAL_SPECIALIST");
            
            TileObject equipment = GetEquipment(BED);
            
            if (m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().HasSkill(skill) && equipment != null && equipment.Owner != null)
            {
                float nurseskill = m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().GetSkillLevel(skill);
                // Both care modifiers are removed first, so the patient ends with at most one of
                // them from this check.
                if (equipment.Owner.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_PROFESSIONAL_CARE_LEVEL_1"))
                {
                    equipment.Owner.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_PROFESSIONAL_CARE_LEVEL_1");
                }
                if (equipment.Owner.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_PROFESSIONAL_CARE_LEVEL_2"))
                {
                    equipment.Owner.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_PROFESSIONAL_CARE_LEVEL_2");
                }

                // A level below 3 adds LEVEL_1 and a level above 3 adds LEVEL_2, while exactly 3
                // adds neither. For example, 2.5 gives LEVEL_1, 3 gives nothing, and 4 gives
                // LEVEL_2.
                if (nurseskill < 3)
                {
                    equipment.Owner.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_PROFESSIONAL_CARE_LEVEL_1"); 
                }
                else if (nurseskill > 3)
                {
                    equipment.Owner.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_PROFESSIONAL_CARE_LEVEL_2");
                }
                
                // Have to use a hack here to add a nonstandard bonus
                m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().AddSkillPoints(skill.DatabaseID.ToString(), 
                    Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_NURSE_CLINICAL_SPECIALIST_SKILL_POINTS").Value, true);
            }
        }

        public override bool IsIdle()
        {
            return m_stateData.m_state == STATE_IDLE;
        }
    }
}
