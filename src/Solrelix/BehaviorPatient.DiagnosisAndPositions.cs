/*
 * Runs a patient's diagnosis step and answers questions about the patient's treatment, animation,
 * speed, visibility, access rights and where others should stand to interact with them. Diagnose
 * is the central path: it reads the assigned doctor's diagnostic approach and skill and the
 * patient's ProcedureQueue, then either blocks the patient as a complicated case or lets the
 * medical condition diagnose itself. After a diagnosis it updates the doctor's daily statistics
 * and skill points and can plan treatments and preemptive examinations. DiagnoseNow and
 * ForceDiagnosis re-enter Diagnose with a threshold of 0 for a patient blocked by ambiguous
 * results. The position and orientation helpers all start from the AnimModelComponent direction
 * and the WalkComponent tile, treat each Lying direction like its standing one, and throw
 * ArgumentOutOfRangeException for any other direction.
 */
namespace Solrelix
{
    using GLib;
    using System;

    public partial class BehaviorPatient : Behavior
    {
        /// <summary>
        /// Returns COMPLICATED, DIAGNOSED or NONE. The complicated check runs first, so a patient
        /// meeting every one of its conditions never reaches the diagnosis attempt. Otherwise a
        /// diagnosis is tried only when the doctor's next approach is not AMBIGUOUS or the
        /// condition reports itself clear. Every path that fails to diagnose ends in NONE,
        /// including a patient who already has a diagnosed condition. When
        /// planCriticalTreatmentsAndPreemptiveExaminations is false, the diagnosis is still
        /// recorded and rewarded, but nothing is planned.
        /// </summary>
        public DiagnosisResult Diagnose(int thresholdOfCertainty, bool planCriticalTreatmentsAndPreemptiveExaminations)
        {
            // The doctor handle is dereferenced without a null check. DiagnoseNow and
            // ForceDiagnosis only call this method after checking that m_doctor is set.
            GLib.Entity doctor = m_state.m_doctor.GetEntity();
            BehaviorDoctor doctorBehavior = doctor.GetComponent<BehaviorDoctor>();

            ProcedureQueue procedureQueue = GetComponent<ProcedureComponent>().m_state.m_procedureQueue;

            // Number of finished examinations after which an unresolved case counts as
            // complicated. Example: a diagnosis skill level of 2 gives 3 + 2 = 5, so the fifth
            // finished examination can trigger the complicated branch. The float skill level is
            // truncated by the int cast.
            int diagnosisSkillLevel = 3 + (int)doctor.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_DOC_QUALIF_DIAGNOSIS");

            // a condition with hidden symptoms that is still ambiguous after as many examinations
            // as the doctor's diagnostic skill allows makes the doctor think the diagnosis is complicated
            if (m_state.m_medicalCondition.GetNumberOfHiddenSymptoms() > 0 &&
                procedureQueue.m_finishedExaminations.Count >= diagnosisSkillLevel &&
                m_state.m_medicalCondition.m_possibleDiagnoses.Count > 1 &&
                doctorBehavior.m_state.m_nextDiagnosticApproach == DiagnosticApproach.AMBIGUOUS &&
                m_state.m_medicalCondition.m_diagnosedMedicalCondition == null  &&
                procedureQueue.m_labProcedures.Count == 0 &&
                GetComponent<ProcedureComponent>().GetAvailableExaminationCount() > 1 &&
                !GetComponent<HospitalizationComponent>().IsHospitalized() &&
                procedureQueue.m_plannedExaminationStates.Count == 0)
            {
                // All nine conditions above must hold together. Lab procedures still pending,
                // planned examinations, hospitalization, or fewer than two available examinations
                // each keep the patient out of this branch.
                NotificationManager.GetInstance().AddMessage(
                    m_entity,
                    "NOTIF_COMPLICATED_DIAGNOSIS");

                // The patient leaves normal flow here. Only the state switch marks the block, and
                // DiagnoseNow and ForceDiagnosis check for BlockedByAmbiguousResults, not for this
                // state.
                SwitchState(PatientState.BlockedByComplicatedDiagnosis);
                // The next diagnostic approach is chosen before returning, which is the same call
                // made after a successful diagnosis below.
                doctor.GetComponent<BehaviorDoctor>().SelectNextDiagnosticApproach(thresholdOfCertainty);
                return DiagnosisResult.COMPLICATED;
            }

            ProcedureComponent procedureComponent = this.GetComponent<ProcedureComponent>();

            // diagnose in a verdict way
            if (doctorBehavior.m_state.m_nextDiagnosticApproach != DiagnosticApproach.AMBIGUOUS  ||
                m_state.m_medicalCondition.IsClear())
            {
                // The condition's own Diagnose is called only when nothing has been diagnosed yet.
                // The && short-circuits, so an already diagnosed patient never runs it again and
                // falls through to NONE.
                if (m_state.m_medicalCondition.m_diagnosedMedicalCondition == null &&
                    m_state.m_medicalCondition.Diagnose(doctorBehavior.m_state.m_nextDiagnosticApproach, thresholdOfCertainty, this.m_entity, false) == DiagnosisResult.DIAGNOSED)
                {
                    // update statistics
                    if (!HasBeenIncorrectlyDiagnosed())
                    {
                        doctorBehavior.m_state.m_todaysStatistics.m_correctlyDiagnosed++;
                    }
                    else
                    {
                        doctorBehavior.m_state.m_todaysStatistics.m_misdiagnosed++;
                    }

                    // reset the diagnosis approach
                    doctor.GetComponent<BehaviorDoctor>().SelectNextDiagnosticApproach(thresholdOfCertainty);

                    // update skills
                    int skillPointsAdded;
                    // With the practical diagnoses perk the skill points come from the PERK
                    // tweakables instead of the plain ones. In both branches the correct and
                    // incorrect amounts come from separate database entries.
                    if (doctor.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PRACTICAL_DIAGNOSES"))
                    {
                        // A hidden perk is revealed the first time it pays out. A bookmarked
                        // doctor goes through PerkComponent.RevealPerk with true as the second
                        // argument, and any other doctor goes directly through the perk set.
                        if (doctor.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PRACTICAL_DIAGNOSES"))
                        {
                            if (doctor.GetComponent<BehaviorDoctor>().m_state.m_bookmarked)
                            {
                                doctor.GetComponent<PerkComponent>().RevealPerk("PERK_PRACTICAL_DIAGNOSES", true);
                            }
                            else
                            {
                                doctor.GetComponent<PerkComponent>().m_perkSet.RevealPerk("PERK_PRACTICAL_DIAGNOSES");
                            }
                        }

                        // Example: for a correctly diagnosed condition this reads
                        // TWEAKABLE_CORRECT_DIAGNOSE_PERK_SKILL_POINTS. The value is looked up on
                        // every diagnosis rather than cached.
                        skillPointsAdded = m_state.m_medicalCondition.m_correctlyDiagnosed ?
                            Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_CORRECT_DIAGNOSE_PERK_SKILL_POINTS").Value :
                            Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_INCORRECT_DIAGNOSE_PERK_SKILL_POINTS").Value;
                    }
                    else
                    {
                        skillPointsAdded = m_state.m_medicalCondition.m_correctlyDiagnosed ?
                            Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_CORRECT_DIAGNOSE_SKILL_POINTS").Value :
                            Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_INCORRECT_DIAGNOSE_SKILL_POINTS").Value;
                    }

                    // Skill points are added whether or not the diagnosis was correct. The amount
                    // may differ, and it is whatever the chosen tweakable holds.
                    doctor.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_QUALIF_DIAGNOSIS", skillPointsAdded);

                    // Only bookmarked patients produce this message. The localized text key is the
                    // DatabaseID of the diagnosed condition, which is non-null at this point
                    // because the diagnosis succeeded.
                    if (m_state.m_bookmarked)
                    {
                        NotificationManager.GetInstance().AddMessage(
                                m_entity,
                                "NOTIF_FAVORITE_PATIENT_DIAGNOSED",
                                StringTable.GetInstance().GetLocalizedText(m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString()));
                    }

                    // The room is looked up before the planning check, although only the
                    // preemptive examination planning uses it.
                    Room room = MapScriptInterface.Instance.GetRoomAt(this.GetComponent<WalkComponent>());
                    if (planCriticalTreatmentsAndPreemptiveExaminations)
                    {
                        GameDBDepartment emergencyRef = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
                        // For an emergency department patient this reads the first treatment of
                        // the diagnosed condition's main symptom. If that treatment has a
                        // hospitalization treatment reference, ObservationCheck(true) runs before
                        // any treatment is planned.
                        if (this.m_state.m_department.GetEntity().GetDepartmentType() == emergencyRef &&
                            this.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.GetMainSymptom().Treatments[0].Entry.HospitalizationTreatmentRef != null)
                        {
                            ObservationCheck(true);
                        }
                        // Treatments are planned before preemptive examinations. Both calls use
                        // the same ProcedureComponent that procedureComponent holds.
                        this.GetComponent<ProcedureComponent>().PlanAllTreatments(m_state.m_medicalCondition, true, true);
                        procedureComponent.PlanPreemptiveExaminationsForMedicalCondition(m_state.m_medicalCondition, m_state.m_department.GetEntity(), room);
                    }

                    return DiagnosisResult.DIAGNOSED;
                }
            }

            // Reached when the approach is AMBIGUOUS and the condition is not clear, when a
            // diagnosis already exists, or when the condition's Diagnose returns anything other
            // than DIAGNOSED.
            return DiagnosisResult.NONE;  // not enough information to diagnose at all
        }

        /// <summary>
        /// Resolves a patient blocked by ambiguous results immediately. It uses a certainty
        /// threshold of 0 and lets the diagnosis plan treatments and preemptive examinations.
        /// </summary>
        public void DiagnoseNow()
        {
            // Both guards are needed, because Diagnose dereferences the doctor without checking
            // it. Patients in any other state are left untouched.
            if (this.m_state.m_doctor != null && this.m_state.m_patientState == PatientState.BlockedByAmbiguousResults)
            {
                this.Diagnose(0, true);
            }
        }

        /// <summary>
        /// True only while a medical condition exists and no diagnosis has been recorded for it.
        /// ForceDiagnosis uses this as its guard.
        /// </summary>
        public bool CanBeDiagnosedByPlayer()
        {
            return this.m_state.m_medicalCondition != null && this.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null;
        }

        /// <summary>
        /// Applies a player-chosen diagnosis by index to the condition, then hides the speech
        /// bubble. If a doctor is assigned and the patient is blocked on ambiguous results, it
        /// re-runs Diagnose with the same arguments as DiagnoseNow. Does nothing when
        /// CanBeDiagnosedByPlayer is false.
        /// </summary>
        public void ForceDiagnosis(int index)
        {
            if (this.CanBeDiagnosedByPlayer())
            {
                this.m_state.m_medicalCondition.ForceDiagnosis(index, this.m_entity);

                // hide the speech bubble
                m_entity.GetComponent<SpeechComponent>().HideBubble();

                if (this.m_state.m_doctor != null && this.m_state.m_patientState == PatientState.BlockedByAmbiguousResults)
                {
                    this.Diagnose(0, true);
                }
            }
        }

        public bool HasBeenCorrectlyTreated()
        {
            // Three outcomes in order: false with no finished or active treatment, false while a
            // known hazard (code blue ignored) is High or worse, otherwise the condition's own
            // correctness check.
            ProcedureQueue procedureQueue = GetComponent<ProcedureComponent>().m_state.m_procedureQueue;

            // if no treatment has been applied
            if (procedureQueue.m_finishedTreatmentStates.Count == 0 && procedureQueue.m_activeTreatmentStates.Count == 0)
            {
                return false;
            }

            // if the patient has any critical complication
            if (this.GetWorstKnownHazardIgnoreCodeBlue() >= SymptomHazard.High)
            {
                return false;
            }
            
            // else if it matches the diagnosed condition
            return this.m_state.m_medicalCondition.HasBeenCorrectlyTreated();
        }

        /// <summary>
        /// Uses the same two guards as HasBeenCorrectlyTreated, but delegates to the condition's
        /// HasBeenTreated with the procedure queue. It therefore asks whether treatment happened,
        /// not whether it matched.
        /// </summary>
        public bool HasBeenTreated()
        {
            var procedureQueue = GetComponent<ProcedureComponent>().m_state.m_procedureQueue;

            // if no treatment has been applied
            if (procedureQueue.m_finishedTreatmentStates.Count == 0 && procedureQueue.m_activeTreatmentStates.Count == 0 ||
                this.GetWorstKnownHazardIgnoreCodeBlue() >= SymptomHazard.High)
            {
                // With && binding tighter than ||, this is reached either when no treatment exists
                // at all or when the worst known hazard is at least High.
                return false;
            }
            
            //else if it matches the diagnosed condition
            return this.m_state.m_medicalCondition.HasBeenTreated(this.GetComponent<ProcedureComponent>().m_state.m_procedureQueue);
        }
        /// <summary>
        /// Unlike HasBeenTreated, this has no guard on treatment count or hazard. It returns the
        /// condition's answer directly.
        /// </summary>
        public bool MainSymptomTreated()
        {
            var procedureQueue = GetComponent<ProcedureComponent>().m_state.m_procedureQueue;
            return this.m_state.m_medicalCondition.HasBeenTreated(procedureQueue);
        }

        /// <summary>
        /// An undiagnosed patient counts as not incorrectly diagnosed, so false here does not imply
        /// a correct diagnosis.
        /// </summary>
        public bool HasBeenIncorrectlyDiagnosed()
        {
            // the doctor didn't even diagnose a condition
            if (this.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null)
            {
                return false;
            }

            // correct or incorrect
            return !this.m_state.m_medicalCondition.m_correctlyDiagnosed;
        }

        /// <summary>
        /// A patient always reports itself as free.
        /// </summary>
        public override bool IsFree()
        {
            return true;
        }

        /// <summary>
        /// Returns the animation ID with at most one suffix, checked in priority order: dead
        /// patients get _braindead, treated and untreated walk suffixes come from the condition's
        /// data, severe hazard gives _sick, and some acrobats get a random _ac. Because the checks
        /// return early, a dead patient never limps, and a walk with a data suffix is never _sick.
        /// An ID matching nothing is returned unchanged.
        /// </summary>
        public override string GetSpecificAnimation(string animationID)
        {
            // check for exhausted
            if (this.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Dead)
            {
                // Only IDs listed in overridenAnimations get the suffix. Other animations of a
                // dead patient continue to the later checks.
                if (Array.IndexOf(overridenAnimations, animationID) > -1)
                {
                    return animationID + "_braindead";
                }
            }

            // The DLC counts as enabled when the database entry exists; its value is not read.
            bool isTraumaDLC = Database.Instance.GetEntry<GameDBTweakableInt>("DLC_TRAUMATOLOGY_ENABLED") != null;

            // if the DLC is enabled and the patient has been treated, show the treated walking animation
            if (isTraumaDLC &&
                !string.IsNullOrEmpty(this.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.WalkAnimSuffixTreated) &&
                animationID == "walk" &&
                this.HasBeenTreated())
            {
                // Example: animation walk with WalkAnimSuffixTreated set returns walk plus that
                // suffix, but only after HasBeenTreated passes its treatment and hazard guards.
                return animationID + this.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.WalkAnimSuffixTreated;
            }

            // check for limp or arm with cast animations
            if (!string.IsNullOrEmpty(this.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.WalkAnimSuffix) &&
                animationID == "walk")
            {
                // Untreated or non-DLC walking falls back to WalkAnimSuffix, which is
                // empty-checked the same way.
                return animationID + this.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.WalkAnimSuffix;
            }

            // check for sick
            if (this.m_state.m_medicalCondition.GetWorstHazard() > SymptomHazard.High)
            {
                // Uses GetWorstHazard rather than the known-hazard variant, and strictly greater
                // than High, so a High hazard alone does not trigger _sick.
                if (Array.IndexOf(overridenAnimations, animationID) > -1)
                {
                    return animationID + "_sick";
                }
            }

            // special animations for patient from acrobat
            CharacterPersonalInfoComponent personalInfo = this.GetComponent<CharacterPersonalInfoComponent>();
            GameDBOccupation acrobatOccupation = Database.Instance.GetEntry<GameDBOccupation>("OCCUPATION_ACROBAT");
            // Applies only to an acrobat patient sitting onto an exam bed with a worst hazard of
            // exactly Low.
            if (personalInfo.m_personalInfo.m_occupation == acrobatOccupation &&
                animationID == "sit_exam_bed_in" &&
                this.m_state.m_medicalCondition.GetWorstHazard() == SymptomHazard.Low)
            {
                // Range(0, 100) with integers yields 0 to 99, so values 0 to 24 give a 25% chance.
                // The roll happens on every call, so repeated requests can return different
                // animations.
                if (UnityEngine.Random.Range(0, 100) < 25)
                {
                    return animationID + "_ac";
                }
            }
            return animationID;
        }

        /// <summary>
        /// Picks the first matching multiplier: 0.5 for a dead hospitalization state, then a
        /// positive WalkSpeedModifier from the condition's data, then 0.7 for a hazard worse than
        /// High, otherwise 1.
        /// </summary>
        public override float GetSpeedModifier()
        {
            // exhausted people cannot move too fast
            if (this.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Dead)
            {
                return 0.5f;
            }
            // A data modifier of 0 or below counts as unset and falls through to the hazard check.
            // A positive data value wins even over a severe hazard.
            if (this.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.WalkSpeedModifier > 0)
            {
                return this.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.WalkSpeedModifier;
            }
            else if (this.m_state.m_medicalCondition.GetWorstHazard() > SymptomHazard.High)
            {
                return 0.7f;
            }

            return 1f;
        }

        /// <summary>
        /// Returns the first neighbouring tile, diagonals included, in Vector2i.ALL_DIRECTIONS
        /// order that passes the sitting or standing test. If none passes, it returns the patient's
        /// own tile.
        /// </summary>
        public override Vector2i GetInteractionPosition()
        {
            WalkComponent walkComponent = this.GetComponent<WalkComponent>();

            // find an empty tile next to the patient (even diagonally)
            Vector2i ourTile = walkComponent.GetCurrentTile();
            // A sitting patient needs a tile from which the patient's tile can be accessed as an
            // object, as well as a passage free of walls.
            if (walkComponent.IsSitting())
            {
                foreach (Vector2i offset in Vector2i.ALL_DIRECTIONS)
                {
                    Vector2i currentPosition = ourTile + offset;
                    if (MapScriptInterface.Instance.CanAccessObject(ourTile, currentPosition, walkComponent.GetFloorIndex()) &&
                        MapScriptInterface.Instance.IsAccessibleNoWalls(ourTile, currentPosition, walkComponent.GetFloorIndex()) )
                    {
                        return currentPosition;
                    }
                }
            }
            else
            {
                // A standing patient only needs a neighbour with no center object and a passage
                // free of walls between the two tiles.
                foreach (Vector2i offset in Vector2i.ALL_DIRECTIONS)
                {
                    Vector2i currentPosition = ourTile + offset;
                    if (MapScriptInterface.Instance.GetCenterObjectAt(currentPosition, walkComponent.GetFloorIndex()) == null &&
                        MapScriptInterface.Instance.IsAccessibleNoWalls(ourTile, currentPosition, walkComponent.GetFloorIndex()) )
                    {
                        return currentPosition;
                    }
                }
            }

            // The missing-position log is written in the editor only, so builds fall back to the
            // own tile silently.
            if (UnityEngine.Application.isEditor)
            {
                m_entity.Log("No accessible interaction position");
            }

            // if not found return actual tile
            return this.m_entity.GetComponent<WalkComponent>().GetCurrentTile();
        }

        /// <summary>
        /// Maps a named slot around a lying patient to a fractional floor position. The offsets are
        /// relative to the patient's tile and rotated by the facing direction, and each Lying
        /// direction shares its standing case. Slots with no branch below return the tile itself as
        /// a Vector2f.
        /// </summary>
        public Vector2f GetLyingInteractionPosition(LyingInteractionPositions interactionPosition)
        {
            Direction direction = this.GetComponent<AnimModelComponent>().m_state.m_direction;
            Vector2i tilePosition = this.GetComponent<WalkComponent>().GetCurrentTile();

            // Within each facing, LEFT and RIGHT differ only in the sign of the
            // EXHAUSTED_WALK_SPEED offset, while the other axis stays the same. Example: facing
            // NE, LEFT gives x minus and RIGHT gives x plus, with y minus 0.35 in both.
            if (interactionPosition == LyingInteractionPositions.LEFT)
            {
                switch (direction)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        return new Vector2f(tilePosition.m_x - EXHAUSTED_WALK_SPEED, tilePosition.m_y - 0.35f);
                    case Direction.SW:
                    case Direction.LyingSW:
                        return new Vector2f(tilePosition.m_x + EXHAUSTED_WALK_SPEED, tilePosition.m_y - 0.65f);
                    case Direction.SE:
                    case Direction.LyingSE:
                        return new Vector2f(tilePosition.m_x - 0.65f, tilePosition.m_y - EXHAUSTED_WALK_SPEED);
                    case Direction.NW:
                    case Direction.LyingNW:
                        return new Vector2f(tilePosition.m_x - 0.35f, tilePosition.m_y + EXHAUSTED_WALK_SPEED);
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (interactionPosition == LyingInteractionPositions.RIGHT)
            {
                switch (direction)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        return new Vector2f(tilePosition.m_x + EXHAUSTED_WALK_SPEED, tilePosition.m_y - 0.35f);
                    case Direction.SW:
                    case Direction.LyingSW:
                        return new Vector2f(tilePosition.m_x - EXHAUSTED_WALK_SPEED, tilePosition.m_y - 0.65f);
                    case Direction.SE:
                    case Direction.LyingSE:
                        return new Vector2f(tilePosition.m_x - 0.65f, tilePosition.m_y + EXHAUSTED_WALK_SPEED);
                    case Direction.NW:
                    case Direction.LyingNW:
                        return new Vector2f(tilePosition.m_x - 0.35f, tilePosition.m_y - EXHAUSTED_WALK_SPEED);
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (interactionPosition == LyingInteractionPositions.LEFT_BOTTOM)
            {
                switch (direction)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        // The BOTTOM and TOP variants shift the along-body offset instead.
                        // Example: facing NE on tile (10,4), LEFT_BOTTOM puts y at 4 - 0.95 = 3.05
                        // and LEFT_TOP puts y at 4 + 0.05 = 4.05.
                        return new Vector2f(tilePosition.m_x - EXHAUSTED_WALK_SPEED, tilePosition.m_y - 0.95f);
                    case Direction.SW:
                    case Direction.LyingSW:
                        return new Vector2f(tilePosition.m_x + EXHAUSTED_WALK_SPEED, tilePosition.m_y - 0.05f);
                    case Direction.SE:
                    case Direction.LyingSE:
                        return new Vector2f(tilePosition.m_x - 0.05f, tilePosition.m_y - EXHAUSTED_WALK_SPEED);
                    case Direction.NW:
                    case Direction.LyingNW:
                        return new Vector2f(tilePosition.m_x - 0.95f, tilePosition.m_y + EXHAUSTED_WALK_SPEED);
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (interactionPosition == LyingInteractionPositions.RIGHT_BOTTOM)
            {
                switch (direction)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        return new Vector2f(tilePosition.m_x + EXHAUSTED_WALK_SPEED, tilePosition.m_y - 0.95f);
                    case Direction.SW:
                    case Direction.LyingSW:
                        return new Vector2f(tilePosition.m_x - EXHAUSTED_WALK_SPEED, tilePosition.m_y - 0.05f);
                    case Direction.SE:
                    case Direction.LyingSE:
                        return new Vector2f(tilePosition.m_x - 0.05f, tilePosition.m_y + EXHAUSTED_WALK_SPEED);
                    case Direction.NW:
                    case Direction.LyingNW:
                        return new Vector2f(tilePosition.m_x - 0.95f, tilePosition.m_y - EXHAUSTED_WALK_SPEED);
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (interactionPosition == LyingInteractionPositions.LEFT_TOP)
            {
                switch (direction)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        return new Vector2f(tilePosition.m_x - EXHAUSTED_WALK_SPEED, tilePosition.m_y + 0.05f);
                    case Direction.SW:
                    case Direction.LyingSW:
                        return new Vector2f(tilePosition.m_x + EXHAUSTED_WALK_SPEED, tilePosition.m_y - 1.05f);
                    case Direction.SE:
                    case Direction.LyingSE:
                        return new Vector2f(tilePosition.m_x - 1.05f, tilePosition.m_y - EXHAUSTED_WALK_SPEED);
                    case Direction.NW:
                    case Direction.LyingNW:
                        return new Vector2f(tilePosition.m_x + 0.05f, tilePosition.m_y + EXHAUSTED_WALK_SPEED);
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (interactionPosition == LyingInteractionPositions.RIGHT_TOP)
            {
                switch (direction)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        return new Vector2f(tilePosition.m_x + EXHAUSTED_WALK_SPEED, tilePosition.m_y + 0.05f);
                    case Direction.SW:
                    case Direction.LyingSW:
                        return new Vector2f(tilePosition.m_x - EXHAUSTED_WALK_SPEED, tilePosition.m_y - 1.05f);
                    case Direction.SE:
                    case Direction.LyingSE:
                        return new Vector2f(tilePosition.m_x - 1.05f, tilePosition.m_y + EXHAUSTED_WALK_SPEED);
                    case Direction.NW:
                    case Direction.LyingNW:
                        return new Vector2f(tilePosition.m_x + 0.05f, tilePosition.m_y - EXHAUSTED_WALK_SPEED);
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (interactionPosition == LyingInteractionPositions.COLLAPSED_LEFT)
            {
                switch (direction)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        // COLLAPSED_LEFT offsets one axis by LONG_WAIT_TIME_HOURS_COLLAPSE and the
                        // other by EXHAUSTED_WALK_SPEED, with signs rotated per facing in the same
                        // pattern as the slots above.
                        return new Vector2f(tilePosition.m_x - EXHAUSTED_WALK_SPEED, tilePosition.m_y + LONG_WAIT_TIME_HOURS_COLLAPSE);
                    case Direction.SW:
                    case Direction.LyingSW:
                        return new Vector2f(tilePosition.m_x + EXHAUSTED_WALK_SPEED, tilePosition.m_y - LONG_WAIT_TIME_HOURS_COLLAPSE);
                    case Direction.SE:
                    case Direction.LyingSE:
                        return new Vector2f(tilePosition.m_x - LONG_WAIT_TIME_HOURS_COLLAPSE, tilePosition.m_y - EXHAUSTED_WALK_SPEED);
                    case Direction.NW:
                    case Direction.LyingNW:
                        return new Vector2f(tilePosition.m_x + LONG_WAIT_TIME_HOURS_COLLAPSE, tilePosition.m_y + EXHAUSTED_WALK_SPEED);
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (interactionPosition == LyingInteractionPositions.COLLAPSE_RIGHT)
            {
                // COLLAPSE_RIGHT uses whole-tile steps. Example: facing NE on tile (10,4) gives
                // (11,4).
                switch (direction)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        return new Vector2f(tilePosition.m_x + 1, tilePosition.m_y);
                    case Direction.SW:
                    case Direction.LyingSW:
                        return new Vector2f(tilePosition.m_x - 1, tilePosition.m_y);
                    case Direction.SE:
                    case Direction.LyingSE:
                        return new Vector2f(tilePosition.m_x, tilePosition.m_y + 1);
                    case Direction.NW:
                    case Direction.LyingNW:
                        return new Vector2f(tilePosition.m_x, tilePosition.m_y - 1);
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (interactionPosition == LyingInteractionPositions.HEAD)
            {
                // HEAD is one whole tile along the other axis. Example: facing NE on tile (10,4)
                // gives (10,5), which is the same tile GetFacingLyingInteractionOrientation calls
                // bottomPosition and maps back to HEAD.
                switch (direction)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        return new Vector2f(tilePosition.m_x, tilePosition.m_y + 1);
                    case Direction.SW:
                    case Direction.LyingSW:
                        return new Vector2f(tilePosition.m_x, tilePosition.m_y - 1);
                    case Direction.SE:
                    case Direction.LyingSE:
                        return new Vector2f(tilePosition.m_x - 1, tilePosition.m_y);
                    case Direction.NW:
                    case Direction.LyingNW:
                        return new Vector2f(tilePosition.m_x + 1, tilePosition.m_y);
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return new Vector2f(tilePosition);
        }

        /// <summary>
        /// Direction someone at the given slot should face. Left slots, including COLLAPSED_LEFT,
        /// and right slots, including COLLAPSE_RIGHT, each rotate the patient's facing. Every other
        /// slot, HEAD among them, gets the opposite of the facing. Example: a patient facing NE
        /// gives NW for the left slots, SE for the right slots and SW otherwise. Only standing
        /// directions are returned.
        /// </summary>
        public Direction GetLyingInteractionOrientation(LyingInteractionPositions interactionPosition)
        {
            Direction direction = this.GetComponent<AnimModelComponent>().m_state.m_direction;

            if (interactionPosition == LyingInteractionPositions.LEFT ||
                interactionPosition == LyingInteractionPositions.LEFT_BOTTOM ||
                interactionPosition == LyingInteractionPositions.LEFT_TOP ||
                interactionPosition == LyingInteractionPositions.COLLAPSED_LEFT
            )
            {
                switch (direction)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        return Direction.NW;
                    case Direction.SW:
                    case Direction.LyingSW:
                        return Direction.SE;
                    case Direction.SE:
                    case Direction.LyingSE:
                        return Direction.NE;
                    case Direction.NW:
                    case Direction.LyingNW:
                        return Direction.SW;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (interactionPosition == LyingInteractionPositions.RIGHT ||
                interactionPosition == LyingInteractionPositions.RIGHT_BOTTOM ||
                interactionPosition == LyingInteractionPositions.RIGHT_TOP ||
                interactionPosition == LyingInteractionPositions.COLLAPSE_RIGHT
            )
            {
                switch (direction)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        return Direction.SE;
                    case Direction.SW:
                    case Direction.LyingSW:
                        return Direction.NW;
                    case Direction.SE:
                    case Direction.LyingSE:
                        return Direction.SW;
                    case Direction.NW:
                    case Direction.LyingNW:
                        return Direction.NE;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Fallback for HEAD and any slot not in the two groups above.
            switch (direction)
            {
                case Direction.NE:
                case Direction.LyingNE:
                    return Direction.SW;
                case Direction.SW:
                case Direction.LyingSW:
                    return Direction.NE;
                case Direction.SE:
                case Direction.LyingSE:
                    return Direction.NW;
                case Direction.NW:
                case Direction.LyingNW:
                    return Direction.SE;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Whole neighbouring tile in the direction named by the Vector2i constant chosen for the
        /// facing, such as UP for NE. Lying directions share their standing case.
        /// </summary>
        public Vector2i GetFacingInteractionPosition()
        {
            Direction direction = this.GetComponent<AnimModelComponent>().m_state.m_direction;

            Vector2i tilePosition = this.GetComponent<WalkComponent>().GetCurrentTile();
            switch (direction)
            {
                case Direction.NE:
                case Direction.LyingNE:
                    return tilePosition + Vector2i.UP;
                case Direction.SW:
                case Direction.LyingSW:
                    return tilePosition + Vector2i.DOWN;
                case Direction.SE:
                case Direction.LyingSE:
                    return tilePosition + Vector2i.LEFT;
                case Direction.NW:
                case Direction.LyingNW:
                    return tilePosition + Vector2i.RIGHT;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Same idea as GetFacingInteractionPosition, but at 0.75 of a tile along one axis.
        /// Example: facing NE on tile (10,4) gives (10, 4.75).
        /// </summary>
        public Vector2f GetCloseFacingInteractionPosition()
        {
            Direction direction = this.GetComponent<AnimModelComponent>().m_state.m_direction;

            Vector2i tilePosition = this.GetComponent<WalkComponent>().GetCurrentTile();
            switch (direction)
            {
                case Direction.NE:
                case Direction.LyingNE:
                    return new Vector2f(tilePosition).add(new Vector2f(0f, 0.75f));
                case Direction.SW:
                case Direction.LyingSW:
                    return new Vector2f(tilePosition).add(new Vector2f(0f, -0.75f));
                case Direction.SE:
                case Direction.LyingSE:
                    return new Vector2f(tilePosition).add(new Vector2f(-0.75f, 0f));
                case Direction.NW:
                case Direction.LyingNW:
                    return new Vector2f(tilePosition).add(new Vector2f(0.75f, 0f));
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Diagonal neighbour tile chosen by facing. Example: facing NE on tile (10,4) gives
        /// (11,3), and facing SW gives (9,5).
        /// </summary>
        public Vector2i GetStretcherPosition()
        {
            Direction direction = this.GetComponent<AnimModelComponent>().m_state.m_direction;

            Vector2i tilePosition = this.GetComponent<WalkComponent>().GetCurrentTile();
            switch (direction)
            {
                case Direction.NE:
                case Direction.LyingNE:
                    return tilePosition + new Vector2i(1, -1);
                case Direction.SW:
                case Direction.LyingSW:
                    return tilePosition + new Vector2i(-1, 1);
                case Direction.SE:
                case Direction.LyingSE:
                    return tilePosition + new Vector2i(1, 1);
                case Direction.NW:
                case Direction.LyingNW:
                    return tilePosition + new Vector2i(-1, -1);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Converts a Lying direction to its standing counterpart and passes standing directions
        /// through unchanged. Any other value throws.
        /// </summary>
        public Direction GetStretcherOrientation()
        {
            Direction direction = this.GetComponent<AnimModelComponent>().m_state.m_direction;

            switch (direction)
            {
                case Direction.NE:
                case Direction.LyingNE:
                    return Direction.NE;
                case Direction.SW:
                case Direction.LyingSW:
                    return Direction.SW;
                case Direction.SE:
                case Direction.LyingSE:
                    return Direction.SE;
                case Direction.NW:
                case Direction.LyingNW:
                    return Direction.NW;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Unlike the other helpers, this one has no switch, so it does not throw for unlisted
        /// directions itself. The result is whatever GetOppositeDirection returns.
        /// </summary>
        public Direction GetFacingInteractionOrientation()
        {
            Direction direction = this.GetComponent<AnimModelComponent>().m_state.m_direction;
            return direction.GetOppositeDirection();
        }

        /// <summary>
        /// Reverse lookup from a tile next to a lying patient to the orientation for that slot.
        /// Left and top tiles map to LEFT, the right tile to RIGHT and the bottom tile to HEAD. Any
        /// other tile logs a warning and gets the opposite of the facing.
        /// </summary>
        public Direction GetFacingLyingInteractionOrientation(Vector2i position)
        {
            Direction direction = this.GetComponent<AnimModelComponent>().m_state.m_direction;
            Vector2i tilePosition = this.GetComponent<WalkComponent>().GetCurrentTile();

            Vector2i leftPosition, topPosition, rightPosition, bottomPosition;

            // Example: facing NE on tile (10,4) builds left (9,4), top (9,5), right (11,4) and
            // bottom (10,5). Passing (10,5) matches bottom, and HEAD then yields SW.
            switch (direction)
            {
                case Direction.NE:
                case Direction.LyingNE:
                    leftPosition = new Vector2i(tilePosition.m_x - 1, tilePosition.m_y);
                    topPosition = new Vector2i(tilePosition.m_x - 1, tilePosition.m_y + 1);
                    rightPosition = new Vector2i(tilePosition.m_x + 1, tilePosition.m_y);
                    bottomPosition = new Vector2i(tilePosition.m_x, tilePosition.m_y + 1);
                    break;
                case Direction.SW:
                case Direction.LyingSW:
                    leftPosition = new Vector2i(tilePosition.m_x + 1, tilePosition.m_y);
                    topPosition = new Vector2i(tilePosition.m_x + 1, tilePosition.m_y - 1);
                    rightPosition = new Vector2i(tilePosition.m_x - 1, tilePosition.m_y);
                    bottomPosition = new Vector2i(tilePosition.m_x, tilePosition.m_y - 1);
                    break;
                case Direction.SE:
                case Direction.LyingSE:
                    leftPosition = new Vector2i(tilePosition.m_x, tilePosition.m_y - 1);
                    topPosition = new Vector2i(tilePosition.m_x - 1, tilePosition.m_y - 1);
                    rightPosition = new Vector2i(tilePosition.m_x, tilePosition.m_y + 1);
                    bottomPosition = new Vector2i(tilePosition.m_x - 1, tilePosition.m_y);
                    break;
                case Direction.NW:
                case Direction.LyingNW:
                    leftPosition = new Vector2i(tilePosition.m_x, tilePosition.m_y + 1);
                    topPosition = new Vector2i(tilePosition.m_x + 1, tilePosition.m_y + 1);
                    rightPosition = new Vector2i(tilePosition.m_x, tilePosition.m_y - 1);
                    bottomPosition = new Vector2i(tilePosition.m_x + 1, tilePosition.m_y);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Left is compared first, so if two of the candidate tiles coincide the earlier branch
            // wins.
            if (position == leftPosition || position == topPosition)
            {
                return this.GetLyingInteractionOrientation(LyingInteractionPositions.LEFT);
            }
            else if (position == rightPosition)
            {
                return this.GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT);
            }
            else if (position == bottomPosition)
            {
                return this.GetLyingInteractionOrientation(LyingInteractionPositions.HEAD);
            }
            this.m_entity.LogWarning("Wrong position for GetFacingLyingInteractionOrientation!");
            return this.GetComponent<AnimModelComponent>().m_state.m_direction.GetOppositeDirection();
        }

        /// <summary>
        /// With &amp;&amp; binding tighter than ||, the patient is hidden when the hidden flag is
        /// set, or when the hospitalization state is Dead, m_timeInState exceeds 20 and the walk
        /// component is not busy.
        /// </summary>
        public override bool IsHidden()
        {
            return this.m_state.m_hidden || 
                   this.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Dead &&
                   this.GetComponent<HospitalizationComponent>().m_state.m_timeInState > 20f &&
                   this.GetComponent<WalkComponent>().IsBusy() == false;
        }

        
        public override AccessRights GetAccessRights()
        {
            Room room = MapScriptInterface.Instance.GetRoomAt(this.GetComponent<WalkComponent>());
            // The ternary applies to the whole || chain. PATIENT_PROCEDURE is granted in any of
            // the five listed states, inside a room whose type requires more than
            // PATIENT_PROCEDURE, or while hospitalized; otherwise the patient gets PATIENT. A null
            // room, meaning not in a room, only drops the room test.
            return this.m_state.m_patientState == PatientState.BeingExamined ||
                this.m_state.m_patientState == PatientState.BeingTreated ||
                this.m_state.m_patientState == PatientState.WaitingBeingCalled ||
                this.m_state.m_patientState == PatientState.GoingToDoctor ||
                this.m_state.m_patientState == PatientState.GoingToTreatment ||
                (room != null && room.m_roomPersistentData.m_roomType.Entry.AccessRights > AccessRights.PATIENT_PROCEDURE ||
                this.GetComponent<HospitalizationComponent>().IsHospitalized()) ?
                AccessRights.PATIENT_PROCEDURE :
                AccessRights.PATIENT;
        }

        
        /// <summary>
        /// Baseline rights, matching the fallback branch of GetAccessRights.
        /// </summary>
        public override AccessRights GetDefaultAccessRights()
        {
            return AccessRights.PATIENT;
        }

        /// <summary>
        /// Handles only the boredom, hunger and bladder reduction messages. Each one lowers the
        /// matching need by m_mainParameter through ReduceRandomized, and any other message ID is
        /// ignored apart from the optional debug log.
        /// </summary>
        public override void ReceiveMessage(Message message)
        {
            // Logging is controlled by the debug setting and happens before any message is
            // handled, including messages that are ignored.
            if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
            {
                m_entity.Log("Patient " + m_entity.Name + " received message " + message.m_messageID);
            }

            if (message.m_messageID == Messages.BOREDOM_REDUCED)
            {
                this.GetComponent<MoodComponent>().GetNeed("NEED_BOREDOM").ReduceRandomized(message.m_mainParameter, this.GetComponent<MoodComponent>());
            }
            else if (message.m_messageID == Messages.HUNGER_REDUCED)
            {
                // Hunger maps to the NEED_HUNGER_PATIENT need ID rather than a plain hunger ID.
                this.GetComponent<MoodComponent>().GetNeed("NEED_HUNGER_PATIENT").ReduceRandomized(message.m_mainParameter, this.GetComponent<MoodComponent>());
            }
            else if (message.m_messageID == Messages.BLADDER_REDUCED)
            {
                this.GetComponent<MoodComponent>().GetNeed("NEED_BLADDER").ReduceRandomized(message.m_mainParameter, this.GetComponent<MoodComponent>());
            }
        }
    }
}
