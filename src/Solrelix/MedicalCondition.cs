/*
 * Models one patient's illness: the symptoms rolled for it from a database condition, how they
 * appear and trigger collapses as the illness ages, and the diagnosis state built from the
 * symptoms staff have uncovered. CreateMedicalCondition rolls the symptom list and runs Update so
 * that symptoms already due appear. It returns null for rolls that die, collapse, have nothing to
 * complain about or do not match the requested mobility. In play, Update adds elapsed seconds and,
 * once per UPDATE_TIME, UpdateSymptoms spawns due symptoms as hidden, fires collapse timers and
 * recomputes bleeding. UpdatePossibleDiagnoses ranks the enabled database conditions against the
 * visible symptoms through GetPossibleDiagnoses, and Diagnose picks from that ranked list; the
 * hazard, hospitalization and infection queries read the same symptom flags and candidate list.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;
using GLib;

namespace Solrelix
{
    /// <summary>
    /// Result of one symptom pass. UpdateSymptoms returns a single value, so a Collapse found on a
    /// later symptom overwrites an earlier SymptomActivated in the same pass.
    /// </summary>
    public enum MedicalConditionChange { None = 0, SymptomActivated = 1, DeathTriggered = 2, Collapse = 3 };

    /// <summary>
    /// XML root for saving. m_possibleDiagnoses and the DEBUG arrays are excluded from XML, so
    /// after loading the candidate list starts empty and has to be rebuilt through
    /// UpdatePossibleDiagnoses.
    /// </summary>
    [XmlRoot]
    public class MedicalCondition
    {
        /// <summary>
        /// Update adds real seconds to m_timeSinceUpdate until this threshold is reached.
        /// UpdateSymptoms also adds this fixed amount to the suppressed time of inactive symptoms
        /// on every pass. CreateMedicalCondition passes exactly this value so that its first Update
        /// runs a symptom pass at once.
        /// </summary>
        public const float UPDATE_TIME = 10.0f; // How often stuff updates on the ward in seconds

        /// <summary>
        /// The condition the patient really has. Diagnose and ForceDiagnosis compare the chosen
        /// diagnosis against it to set m_correctlyDiagnosed.
        /// </summary>
        public GameDBPointer<GameDBMedicalCondition> m_gameDBMedicalCondition;

        /// <summary>
        /// Age of the illness in in-game days. Each symptom spawns once this passes its
        /// m_spawnTimeDays. Creation starts it at a random value between 1 and half the condition's
        /// duration.
        /// </summary>
        public float m_ageDays;
        /// <summary>
        /// Real seconds gathered since the last symptom pass; set back to zero each time the pass
        /// runs.
        /// </summary>
        public float m_timeSinceUpdate;
        /// <summary>
        /// Symptoms rolled at creation, plus any surgery complications added later. The list
        /// reference never changes, but its entries are added and mutated in place.
        /// </summary>
        public readonly List<Symptom> m_symptoms;

        /// <summary>
        /// Current diagnosis; null means undiagnosed. Diagnose and ForceDiagnosis set it, and
        /// UpdateWrongDiagnosis moves it to m_wrongDiagnoses and clears it.
        /// </summary>
        public GameDBPointer<GameDBMedicalCondition> m_diagnosedMedicalCondition;
        public bool m_correctlyDiagnosed;
        /// <summary>
        /// Set once, the first time UpdatePossibleDiagnoses finds the current diagnosis missing
        /// from the candidates. It keeps the notification, mood penalty and statistic from
        /// repeating.
        /// </summary>
        public bool m_wrongDiagnosisDiscovered;
        /// <summary>
        /// Update clears this on ticks that do not run a symptom pass while a diagnosis is set.
        /// </summary>
        public bool m_ambiguous;

        /// <summary>
        /// Highest BleedingLevel among active symptoms. It is zeroed and rebuilt on every symptom
        /// pass, so it reads 0 before the first pass.
        /// </summary>
        public int m_bleedingLevel;

        /// <summary>
        /// Candidate diagnoses. They are rebuilt from scratch on each UpdatePossibleDiagnoses and
        /// ordered by probability (highest first) or by localized name. Diagnose and IsClear read
        /// index 0 and 1 as the top two candidates.
        /// </summary>
        [XmlIgnore]
        public List<PossibleDiagnosis> m_possibleDiagnoses;
        /// <summary>
        /// Reused buffer that GetPossibleDiagnoses fills before the entries are copied into
        /// m_possibleDiagnoses, so no new list is allocated per call.
        /// </summary>
        readonly List<PossibleDiagnosis> m_possibleDiagnosesQuery = new List<PossibleDiagnosis>();
        /// <summary>
        /// Diagnoses already found wrong. GetPossibleDiagnoses skips them unless filtering is
        /// switched off. The list stays null until UpdateWrongDiagnosis first needs it.
        /// </summary>
        public List<GameDBPointer<GameDBMedicalCondition>> m_wrongDiagnoses;
        /// <summary>
        /// Diagnoses ruled out by EliminateDiagnoses. GetPossibleDiagnoses filters them the same
        /// way; the list stays null until first use.
        /// </summary>
        public List<GameDBPointer<GameDBMedicalCondition>> m_diagnosesEliminatedBySpecialExaminations;

        /// <summary>
        /// Only the two always-read lists are created here; the wrong and eliminated diagnosis
        /// lists stay null, and every reader checks them for null.
        /// </summary>
        public MedicalCondition()
        {
            m_symptoms = new List<Symptom>();
            m_possibleDiagnoses = new List<PossibleDiagnosis>();
        }

        /// <summary>
        /// Array copy of the symptoms, excluded from XML; later changes to the copy do not affect
        /// the list.
        /// </summary>
        [XmlIgnore]
        public Symptom[] DEBUG_Symptoms
        {
            get
            {
                return m_symptoms.ToArray();
            }
        }

        /// <summary>
        /// Array copy of the current candidates, excluded from XML.
        /// </summary>
        [XmlIgnore]
        public PossibleDiagnosis[] DEBUG_PossibleDiagnoses
        {
            get
            {
                return m_possibleDiagnoses.ToArray();
            }
        }

        /// <summary>
        /// Builds a condition for the given patient, or returns null if the roll is unusable, so
        /// callers must handle null. A seed of 0 or more reseeds Unity's global random generator,
        /// which makes the roll repeatable but also changes the random stream for any later caller.
        /// A negative seed keeps the current stream. The allowedMobility check treats only MOBILE
        /// and IMOBILE as filters; other values accept any roll.
        /// </summary>
        public static MedicalCondition CreateMedicalCondition(GameDBMedicalCondition gameDBMedicalCondition, BehaviorPatient patient, PatientMobility allowedMobility, bool DEBUG_forceSymptomsDayZero = false, int randomSeed = -1)
        {
            if (randomSeed >= 0)
            {
                UnityEngine.Random.InitState(randomSeed);
            }
            MedicalCondition medicalCondition = new MedicalCondition();
            medicalCondition.m_gameDBMedicalCondition = gameDBMedicalCondition;
            // Unity's float Range includes both ends. For example, a Duration of 20 gives a
            // starting age anywhere from 1 to 10 days.
            medicalCondition.m_ageDays = UnityEngine.Random.Range(1.0f, gameDBMedicalCondition.Duration/2.0f);
            // Records whether at least one rolled symptom will be complained about. If none is,
            // the repair pass below forces one.
            bool complainingSymptomAble = false;
            foreach (GameDBSymptomRules gameDBSymptomRule in gameDBMedicalCondition.Symptoms)
            {
                // Main symptoms are always included. Integer Range(0, 100) yields 0 to 99, so a
                // rule with ProbabilityPercent 100 always passes and one with 0 never does.
                if (gameDBSymptomRule.ProbabilityPercent > UnityEngine.Random.Range(0, 100) || gameDBSymptomRule.GameDBSymptomRef.Entry.IsMainSymptom)
                {
                    // Main symptoms and day-zero symptoms get a spawn time just below the current
                    // age, so the first Update spawns them. Other symptoms get a random time from
                    // their first day up to half the duration, which may be later than the age;
                    // these appear later in play. For example, age 6, first day 3 and Duration 20
                    // give a spawn time from 3 to 10.
                    float spawnTimeDays = ((gameDBSymptomRule.GameDBSymptomRef.Entry.IsMainSymptom || gameDBSymptomRule.DayOfFirstOccurence == 0) ? (medicalCondition.m_ageDays - 0.041666668f) : UnityEngine.Random.Range((float)gameDBSymptomRule.DayOfFirstOccurence, gameDBMedicalCondition.Duration/2.0f));

                    if (DEBUG_forceSymptomsDayZero)
                    {
                        spawnTimeDays = 0;
                    }

                    // The symptom's shame is scaled by the patient's multiplier and compared
                    // against a 0 to 100 roll. For example, shame 30 with a multiplier of 1.5
                    // gives 45, so the patient complains on roughly 55 percent of rolls.
                    float shameLevel = gameDBSymptomRule.GameDBSymptomRef.Entry.ShameLevel * patient.GetShameLevelMultiplier();

                    // A patient complains only if the symptom allows complaints, the shame roll
                    // passes, and the symptom is already present at the current age.
                    bool patientComplains = gameDBSymptomRule.GameDBSymptomRef.Entry.PatientComplains && (UnityEngine.Random.Range(0.0f, 100.0f) > shameLevel) && spawnTimeDays < medicalCondition.m_ageDays;
                    medicalCondition.m_symptoms.Add(new Symptom(gameDBSymptomRule.GameDBSymptomRef.Entry, patientComplains, spawnTimeDays));
                    if (patientComplains)
                    {
                        complainingSymptomAble = true;
                    }
                }
            }
            // Passing UPDATE_TIME crosses the threshold at once, so this runs one symptom pass. It
            // also advances the age by the in-game equivalent of those seconds. A null entity
            // skips logging and the collapse branch, which needs a patient.
            MedicalConditionChange change = medicalCondition.Update(UPDATE_TIME, null);
            if (change == MedicalConditionChange.DeathTriggered || change == MedicalConditionChange.Collapse)
            {
                return null;
            }
            // A MOBILE request rejects any roll holding an IMOBILE or INTUBATED symptom.
            // HasImmobileSymptom also counts symptoms that have not spawned yet.
            if (medicalCondition.HasImmobileSymptom() && allowedMobility == PatientMobility.MOBILE)
            {
                return null;
            }

            // An IMOBILE request needs at least one immobile or intubated symptom in the roll.
            if (!medicalCondition.HasImmobileSymptom() && allowedMobility == PatientMobility.IMOBILE)
            {
                return null;
            }

            // Repair pass for a roll with no spawned symptom or nothing the patient complains
            // about. It forces one complained-about symptom to be present.
            if (medicalCondition.GetSpawnedSymptomCount() == 0 || !complainingSymptomAble)//If the patient has no symptoms we fix it here.
            {
                // The shame roll is redone for every rule of the condition, including rules that
                // were not picked in the first loop.
                List<GameDBSymptomRules> possibleSymptoms = new List<GameDBSymptomRules>();
                foreach (GameDBSymptomRules g in gameDBMedicalCondition.Symptoms)
                {
                    float shameLevel = g.GameDBSymptomRef.Entry.ShameLevel * patient.GetShameLevelMultiplier();

                    bool patientComplains = g.GameDBSymptomRef.Entry.PatientComplains && UnityEngine.Random.Range(0.0f, 100.0f) > shameLevel;
                    if (patientComplains)
                    {
                        possibleSymptoms.Add(g);
                    }
                }

                // No rule can be complained about on this roll, so the whole condition is rejected
                // with a warning instead of producing a silent patient.
                if (possibleSymptoms.Count == 0)
                {
                    UnityEngine.Debug.LogWarning("GameDBMedicalCondition with no \'complained about\' symptoms: " + gameDBMedicalCondition.DatabaseID);
                    return null;
                }
                else
                {
                    // Integer Range excludes the upper bound, so the index is always within the
                    // list.
                    GameDBSymptomRules g = (GameDBSymptomRules)possibleSymptoms[UnityEngine.Random.Range(0, possibleSymptoms.Count)];
                    // If the chosen symptom is already in the list, it is reused and moved to just
                    // below the current age. Otherwise a new complaining symptom is added with
                    // spawn time 0, which is already below any age of at least 1.
                    Symptom symptom = medicalCondition.GetSymptom(g.GameDBSymptomRef.Entry);
                    if (symptom == null)
                    {
                        medicalCondition.m_symptoms.Add(new Symptom(g.GameDBSymptomRef.Entry, true, 0));
                    }
                    else
                    {
                        symptom.m_spawnTimeDays = medicalCondition.m_ageDays - 0.041666668f;
                        symptom.m_patientKnowsAndComplains = true;
                    }
                    // The age is raised to at least the chosen rule's first day, but kept just
                    // below the earliest death-risk start. For example, age 4, first day 7 and a
                    // death-risk start of 6 give an age just under 6.
                    medicalCondition.m_ageDays = Math.Min(medicalCondition.GetDeathRiskStart() - 0.041666668f, Math.Max(medicalCondition.m_ageDays, (float)g.DayOfFirstOccurence));
                }
            }
            // Applies the same death-risk cap on every path. When no symptom carries death risk,
            // GetDeathRiskStart returns float.MaxValue, so the age is unchanged.
            medicalCondition.m_ageDays = Math.Min(medicalCondition.GetDeathRiskStart() - 0.041666668f, medicalCondition.m_ageDays);

            //Reset times on main symptom to make it go off instantly
            foreach (Symptom symptom in medicalCondition.m_symptoms)
            {
                // Main symptoms are forced active and spawned just below the capped age. Their
                // hidden flag is left as it is, so they can still be uncovered later.
                if (symptom.m_symptom.Entry.IsMainSymptom)
                {
                    symptom.m_spawnTimeDays = medicalCondition.m_ageDays - 0.041666668f;
                    symptom.m_active = true;
                    symptom.m_spawned = true;
                }
            }
            // Thirty seconds again crosses UPDATE_TIME, so a second symptom pass runs at the
            // adjusted age before the condition is handed out.
            if (medicalCondition.Update(30.0f, null) == MedicalConditionChange.DeathTriggered)
            {
                return null;
            }

            return medicalCondition;
        }

        /// <summary>
        /// Earliest in-game day on which any symptom's death-risk window opens: spawn day plus
        /// start hours divided by 24, taking the smallest. For example, a spawn at day 3.0 with a
        /// 12 hour start gives 3.5. Symptoms that have not spawned also count. Symptoms with no
        /// positive RiskOfDeathEndHours are skipped, and an empty result is float.MaxValue.
        /// </summary>
        public float GetDeathRiskStart()
        {
            float deathRiskTime = float.MaxValue;
            foreach (Symptom symptom in m_symptoms)
            {
                if (symptom.m_symptom.Entry.RiskOfDeathEndHours > 0)
                {
                    float symptomDeathRiskStart = symptom.m_spawnTimeDays + symptom.m_symptom.Entry.RiskOfDeathStartHours / 24.0f;
                    if (symptomDeathRiskStart < deathRiskTime)
                    {
                        deathRiskTime = symptomDeathRiskStart;
                    }
                }
            }
            return deathRiskTime;
        }

        /// <summary>
        /// deltaTime is in real seconds and entity may be null. Small deltas add up until
        /// UPDATE_TIME is reached; then the whole total is converted to in-game days, so no time is
        /// lost between passes.
        /// </summary>
        public MedicalConditionChange Update(float deltaTime, Entity entity)
        {
            m_timeSinceUpdate += deltaTime;

            if (m_timeSinceUpdate >= UPDATE_TIME)
            {
                // Calculate age, then calculate symptoms with death risk or collapse risk

                m_ageDays += DayTime.Instance.RealTimeSecondsToIngameTimeHours(m_timeSinceUpdate) / 24.0f; // Mitigate clocks speed multiplier and convert to days

                m_timeSinceUpdate = 0.0f;

                return UpdateSymptoms(entity);
            }
            else
            {
                // Hack to take care of diagnosing on test results
                if (m_diagnosedMedicalCondition != null)
                {
                    m_ambiguous = false;
                }
            }

            return MedicalConditionChange.None;
        }

        /// <summary>
        /// One symptom pass over every symptom in list order. It spawns due symptoms, checks
        /// collapse timers, rebuilds the bleeding level and adds suppressed time. entity may be
        /// null, which skips everything that needs a patient.
        /// </summary>
        MedicalConditionChange UpdateSymptoms(Entity entity)
        {
            // Bleeding is rebuilt from scratch each pass, so it drops as soon as the bleeding
            // symptoms become inactive.
            m_bleedingLevel = 0;
            MedicalConditionChange change = MedicalConditionChange.None;
            // Monitoring counts only when the entity has a HospitalizationComponent that reports
            // it is monitored. Only then do DiscoveredByMonitoring symptoms appear already
            // visible.
            bool monitored = (entity != null && entity.GetComponent<HospitalizationComponent>() != null && entity.GetComponent<HospitalizationComponent>().IsMonitored());

            for (int i = 0; i < m_symptoms.Count; i++)
            {
                Symptom symptom = m_symptoms[i];
                // A symptom spawns once its spawn time is below the age and it has not spawned
                // yet. Once HasBeenCorrectlyTreated is true, symptoms still pending never spawn.
                if ((symptom.m_spawnTimeDays < m_ageDays) && !symptom.m_spawned && !HasBeenCorrectlyTreated())
                {
                    symptom.m_spawned = true;
                    // New symptoms start hidden and must be uncovered by monitoring below, by an
                    // examination or by UncoverHiddenSymptom(s).
                    symptom.m_hidden = true;
                    change = MedicalConditionChange.SymptomActivated;

                    if (entity != null && entity.GetComponent<BehaviorPatient>() != null)
                    {
                        entity.Log("Activated symptom " + symptom.m_symptom.Entry.DatabaseID);
                        if (symptom.m_symptom.Entry.CollapseProcedureRef != null)
                        {
                            // Setting the collapse procedure here also marks the patient as in
                            // collapse for the check below, which blocks further timer collapses
                            // until it is cleared.
                            entity.GetComponent<BehaviorPatient>().m_state.m_collapseProcedure = symptom.m_symptom.Entry.CollapseProcedureRef.Entry;
                        }
                    }

                    if (monitored && symptom.m_symptom.Entry.DiscoveredByMonitoring)
                    {
                        symptom.m_hidden = false;
                    }
                }

                // Only positive trigger times count. DisableCollapseTimers writes -1 to switch a
                // symptom's collapse off.
                if (symptom.m_collapseTriggerTimeHours > 0f && symptom.m_active && symptom.m_spawned)
                {
                    // Symptom age in hours, the same unit as m_collapseTriggerTimeHours.
                    float symptomAge = (m_ageDays - symptom.m_spawnTimeDays) * 24.0f;
                    // A collapse fires only for a patient entity whose symptom has outlived its
                    // trigger and who is not already in a collapse procedure.
                    if (entity != null && entity.GetComponent<BehaviorPatient>() != null && symptomAge > symptom.m_collapseTriggerTimeHours && entity.GetComponent<BehaviorPatient>().m_state.m_collapseProcedure == null) // If not in collapse
                    {
                        change = MedicalConditionChange.Collapse;
                        entity.Log("Collapse by " + symptom.m_symptom.Entry.DatabaseID);

                        if (symptom.m_symptom.Entry.CollapseSymptomRef == null)
                        {
                            entity.LogWarning("Symptom with collapse timer is missing collapse symptom! " + symptom.m_symptom.Entry.DatabaseID);
                        }
                        else
                        {
                            // Follows the symptom's collapse chain to the last link for the
                            // patient's collapse.
                            GameDBSymptom top = GetTopCollapseSymptom(symptom.m_symptom.Entry);
                            entity.GetComponent<BehaviorPatient>().SetCollapseOnSymptom(top);

                            // The next collapse is scheduled from the symptom's current age. It
                            // adds a random repeat time between the two tweakables, scaled by the
                            // percentage tweakable. For example, age 20 h, a repeat of 8 h and 50
                            // percent give a new trigger at 24 h. The log prints the unscaled
                            // repeat time.
                            float symptomRepeatTime = UnityEngine.Random.Range(Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_COLLAPSE_REPEAT_MIN_HOURS").Value, Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_COLLAPSE_REPEAT_MAX_HOURS").Value);
                            float collapseTimeMultiplier = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_COLLAPSE_TIME_PERCENT").Value / 100.0f;
                            symptom.m_collapseTriggerTimeHours = symptomAge + symptomRepeatTime * collapseTimeMultiplier;
                            entity.Log("Next collapse in " + symptomRepeatTime);
                        }
                    }
                }

                // Inactive symptoms do not count towards bleeding, even if they have spawned.
                if (symptom.m_active)
                {
                    m_bleedingLevel = Math.Max(m_bleedingLevel, symptom.m_symptom.Entry.BleedingLevel);
                }

                // Spawned but inactive symptoms build up suppressed time in fixed UPDATE_TIME
                // steps, one per pass, whatever the real elapsed time.
                if(!symptom.m_active && symptom.m_spawned)
                {
                    symptom.m_suppressedTime += UPDATE_TIME;
                }
            }

            return change;
        }

        /// <summary>
        /// Walks the CollapseSymptomRef chain while the current symptom is in this condition's
        /// list. It returns the first symptom that has no link or is not in the list. For example,
        /// with A linking to B and B to C, and a patient holding A and B, it returns C.
        /// </summary>
        public GameDBSymptom GetTopCollapseSymptom(GameDBSymptom symptom)
        {
            if (symptom.CollapseSymptomRef == null)
            {
                return symptom;
            }

            if (GetSymptom(symptom) == null)
            {
                return symptom;
            }
            return GetTopCollapseSymptom(symptom.CollapseSymptomRef.Entry);
        }

        /// <summary>
        /// True once any diagnosis is set and no main symptom is still active. It does not compare
        /// the diagnosis with the real condition. UpdateSymptoms uses it to stop new symptoms from
        /// spawning.
        /// </summary>
        public bool HasBeenCorrectlyTreated()
        {
            if (m_diagnosedMedicalCondition == null)
            {
                return false;
            }
            else
            {
                if (!IsMainSymptomActive())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// True when any active or finished treatment in the queue is one of the treatments listed
        /// for the diagnosed condition's main symptom. Entries are matched by reference. A
        /// diagnosis whose condition has no main symptom logs an error and counts as untreated.
        /// </summary>
        public bool HasBeenTreated(ProcedureQueue procedureQueue)
        {
            if (m_diagnosedMedicalCondition == null)
            {
                return false;
            }
            else
            {
                GameDBSymptom mainSymptom = m_diagnosedMedicalCondition.Entry.GetMainSymptom();
                if (mainSymptom == null)
                {
                    UnityEngine.Debug.LogError("Diagnosis without main symptom " + m_diagnosedMedicalCondition.m_id);
                    return false;
                }
                else
                {
                    foreach (TreatmentState treatmentState in procedureQueue.m_activeTreatmentStates)
                    {
                        foreach (DatabaseEntryRef<GameDBTreatment> treatment in mainSymptom.Treatments)
                        {
                            if (treatment.Entry == treatmentState.m_treatment.Entry)
                            {
                                return true;
                            }
                        }
                    }

                    foreach (TreatmentState treatmentState in procedureQueue.m_finishedTreatmentStates)
                    {
                        foreach (DatabaseEntryRef<GameDBTreatment> treatment in mainSymptom.Treatments)
                        {
                            if (treatment.Entry == treatmentState.m_treatment.Entry)
                            {
                                return true;
                            }
                        }
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Combines what staff can see: visible, active, spawned symptoms, plus the diagnosed main
        /// symptom's hazard while treatment has not started. Hazards are ranked by their integer
        /// values. The result becomes None instead of Unknown only when no spawned symptom is still
        /// hidden.
        /// </summary>
        public SymptomHazard GetWorstKnownHazard(ProcedureQueue procedureQueue)
        {
            // Check the diagnosis and the known symptoms

            SymptomHazard worstHazard = SymptomHazard.Unknown;

            // First check symptoms
            foreach (Symptom symptom in m_symptoms)
            {
                if (!symptom.m_hidden && symptom.m_active && symptom.m_spawned)
                {
                    worstHazard = (SymptomHazard)Math.Max((int)symptom.m_symptom.Entry.Hazard, (int)worstHazard);
                }
            }

            if (!HasBeenTreated(procedureQueue) && m_diagnosedMedicalCondition != null)
            {
                worstHazard = (SymptomHazard)Math.Max((int)m_diagnosedMedicalCondition.Entry.GetMainSymptom().Hazard, (int)worstHazard);
            }

            if ((worstHazard == SymptomHazard.None || worstHazard == SymptomHazard.Unknown) && GetNumberOfHiddenSymptoms() == 0)
            {
                worstHazard = SymptomHazard.None;
            }

            return worstHazard;
        }

        /// <summary>
        /// With a diagnosis, it uses the live active symptoms once none is hidden; otherwise it
        /// uses every symptom rule of the diagnosed condition. Without a diagnosis, it takes the
        /// worst rule hazard across all candidates. With no candidates it stays Unknown.
        /// </summary>
        public SymptomHazard GetWorstPossibleHazard()
        {
            // Check the diagnosis and the known symptoms

            SymptomHazard worstHazard = SymptomHazard.Unknown;
            if (m_diagnosedMedicalCondition != null)
            {
                if (GetNumberOfHiddenSymptoms() == 0)
                {
                    foreach (Symptom symptom in m_symptoms)
                    {
                        if (symptom.m_active && symptom.m_spawned)
                        {
                            worstHazard = (SymptomHazard)Math.Max((int)symptom.m_symptom.Entry.Hazard, (int)worstHazard);
                        }
                    }
                }
                else
                {
                    foreach (GameDBSymptomRules rule in m_diagnosedMedicalCondition.Entry.Symptoms)
                    {
                        worstHazard = (SymptomHazard)Math.Max((int)rule.GameDBSymptomRef.Entry.Hazard, (int)worstHazard);
                    }
                }
            }
            else
            {
                foreach (PossibleDiagnosis diagnosis in m_possibleDiagnoses)
                {
                    foreach (GameDBSymptomRules rule in diagnosis.m_diagnosis.Entry.Symptoms)
                    {
                        worstHazard = (SymptomHazard)Math.Max((int)rule.GameDBSymptomRef.Entry.Hazard, (int)worstHazard);
                    }
                }
            }

            return worstHazard;
        }

        /// <summary>
        /// A symptom needs hospitalization when the first treatment in its list has a
        /// hospitalization treatment. With a diagnosis and hidden symptoms left, the answer falls
        /// back to HasCriticalHiddenSymptom. Without a diagnosis, any rule of any candidate counts.
        /// </summary>
        public bool AnySymptomNeedsHospitalization()
        {
            if (m_diagnosedMedicalCondition != null)
            {
                if (GetNumberOfHiddenSymptoms() == 0)
                {
                    foreach (Symptom symptom in m_symptoms)
                    {
                        if (symptom.m_active && symptom.m_spawned && symptom.m_symptom.Entry.Treatments != null && symptom.m_symptom.Entry.Treatments[0].Entry.HospitalizationTreatmentRef != null)
                        {
                            return true; // First check symptoms
                        }
                    }
                }
                else
                {
                    return HasCriticalHiddenSymptom();
                }
            }
            else
            {
                foreach (PossibleDiagnosis diagnosis in m_possibleDiagnoses)
                {
                    foreach (GameDBSymptomRules rule in diagnosis.m_diagnosis.Entry.Symptoms)
                    {
                        if (rule.GameDBSymptomRef.Entry.Treatments != null && rule.GameDBSymptomRef.Entry.Treatments[0].Entry.HospitalizationTreatmentRef != null)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Looks only at symptoms the patient complains about, spawned or not. With none, it
        /// returns Unknown.
        /// </summary>
        public SymptomHazard GetWorstKnownComplainedAboutHazard()
        {
            SymptomHazard worstHazard = SymptomHazard.Unknown;

            foreach (Symptom symptom in m_symptoms)
            {
                if (symptom.m_patientKnowsAndComplains)
                {
                    worstHazard = (SymptomHazard)Math.Max((int)symptom.m_symptom.Entry.Hazard, (int)worstHazard);
                }
            }

            return worstHazard;
        }

        /// <summary>
        /// Worst hazard over every symptom in the list, including hidden and not yet spawned ones.
        /// Symptoms whose entry no longer resolves are skipped with a warning.
        /// </summary>
        public SymptomHazard GetWorstHazard()
        {
            SymptomHazard worstHazard = SymptomHazard.Unknown;

            foreach (Symptom symptom in m_symptoms)
            {
                if (symptom.m_symptom.Entry != null)
                {
                    worstHazard = (SymptomHazard)Math.Max((int)symptom.m_symptom.Entry.Hazard, (int)worstHazard);
                }
                else
                {
                    UnityEngine.Debug.LogWarning("Somebody has a deleted symptom " + symptom.m_symptom);
                }
            }

            return worstHazard;
        }

        /// <summary>
        /// Worst hazard over spawned, active symptoms. Every other symptom writes a warning line
        /// and adds nothing to the result.
        /// </summary>
        public SymptomHazard GetWorstCurrentHazard()
        {
            SymptomHazard worstHazard = SymptomHazard.Unknown;

            foreach (Symptom symptom in m_symptoms)
            {
                if (symptom.m_spawned && symptom.m_active)
                {
                    worstHazard = (SymptomHazard)Math.Max((int)symptom.m_symptom.Entry.Hazard, (int)worstHazard);
                }
                else
                {
                    UnityEngine.Debug.LogWarning("Somebody has a deleted symptom " + symptom.m_symptom);
                }
            }

            return worstHazard;
        }

        /// <summary>
        /// Rebuilds the candidate list for this patient, who must have a
        /// CharacterPersonalInfoComponent for the gender filter. A disabled real condition
        /// short-circuits to a single certain candidate. While every spawned symptom is still
        /// hidden, the list stays empty, and IsClear then reports false.
        /// </summary>
        public void UpdatePossibleDiagnoses(Entity patient, bool sortPossibleDiagnoses = true)
        {
            m_possibleDiagnoses.Clear();

            if(m_gameDBMedicalCondition.Entry.Disabled)
            {
                m_possibleDiagnoses.Add(new PossibleDiagnosis(m_gameDBMedicalCondition.Entry, 1.0f));
                return;
            }

            bool knewPreviousDiagnosis = false;
            if (GetNumberOfHiddenSymptoms() != GetSpawnedSymptomCount())
            {
                GetPossibleDiagnoses(m_possibleDiagnosesQuery, sortPossibleDiagnoses, patient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_gender.Entry);

                foreach (PossibleDiagnosis possibleDiagnosis in m_possibleDiagnosesQuery)
                {
                    m_possibleDiagnoses.Add(possibleDiagnosis);

                    if (m_diagnosedMedicalCondition != null && m_diagnosedMedicalCondition.Entry == possibleDiagnosis.m_diagnosis.Entry)
                    {
                        knewPreviousDiagnosis = true;
                    }
                }
            }

            // Raised on every call that ends with exactly one candidate, not only the first.
            if (m_possibleDiagnoses.Count == 1)
            {
                GlobalEvent e = new GlobalEvent { m_eventType = GlobalEventType.PATIENT_DIAGNOSES_DISCOVERED };
                GlobalEventManager.Instance.OnGlobalEvent(e);
            }

            // Checking if the diagnosed disease is still there or has disappeared
            if (m_diagnosedMedicalCondition != null && !knewPreviousDiagnosis && !m_wrongDiagnosisDiscovered && patient.GetComponent<BehaviorPatient>() != null)
            {
                m_wrongDiagnosisDiscovered = true;

                NotificationManager.GetInstance().AddMessage(patient, "NOTIF_WRONG_DIAGNOSIS", string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, null, null);
                patient.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_WRONG_DIAG_LAST_TIME");
                // Update the doctor skill modifier
                UpdateDiagnosesModifiers(patient, false); // The new diagnoses are wrong

                patient.GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData.m_todaysStatistics.m_incorrectlyDiagnosedPatients++;
            }
        }

        /// <summary>
        /// Refreshes the candidates first, then tries, in order: the forced correct answer, a clear
        /// result, a time-overrun pick under WAIT_TO_BE_CERTAIN, or a random pick under RANDOM. It
        /// returns NONE when no rule applies.
        /// </summary>
        public DiagnosisResult Diagnose(DiagnosticApproach diagnosticApproach, float thresholdOfCertainty, Entity patient, bool forceCorrect = false)
        {
            UpdatePossibleDiagnoses(patient);

            if (forceCorrect)
            {
                m_diagnosedMedicalCondition = m_gameDBMedicalCondition;
                return DiagnosisResult.DIAGNOSED;
            }
            // A clear result always diagnoses the real condition, so it is marked correct without
            // comparing.
            if (IsClear())
            {
                m_diagnosedMedicalCondition = m_gameDBMedicalCondition.Entry;
                m_correctlyDiagnosed = true;
                UpdateDiagnosesModifiers(patient, m_correctlyDiagnosed);

                return DiagnosisResult.DIAGNOSED;
            }
            else if (diagnosticApproach == DiagnosticApproach.WAIT_TO_BE_CERTAIN)
            {
                // Allow diagnosing due to time overrun
                if (thresholdOfCertainty < 66.7f && m_possibleDiagnoses.Count > 1 && (m_possibleDiagnoses[0].m_probability / m_possibleDiagnoses[1].m_probability) > 1.5f) // If the first diagnoses has a clear probability over the second
                {
                    m_diagnosedMedicalCondition = m_possibleDiagnoses[0].m_diagnosis.Entry;
                    m_correctlyDiagnosed = m_gameDBMedicalCondition == m_diagnosedMedicalCondition;
                    UpdateDiagnosesModifiers(patient, m_correctlyDiagnosed);

                    patient.LogWarning("First diagnosis selected! Correct? " + m_correctlyDiagnosed);

                    return DiagnosisResult.DIAGNOSED;
                }
            }
            else if (diagnosticApproach == DiagnosticApproach.RANDOM)
            {
                // Random picks are allowed only with two to six candidates. The pick is uniform,
                // so a wrong diagnosis has a chance of (count − 1) in count.
                if (m_possibleDiagnoses.Count > 1 && m_possibleDiagnoses.Count <= 6) // Only allow random diagnosing if the list is short
                {
                    m_diagnosedMedicalCondition = m_possibleDiagnoses[UnityEngine.Random.Range(0, m_possibleDiagnoses.Count)].m_diagnosis.Entry;
                    m_correctlyDiagnosed = m_gameDBMedicalCondition == m_diagnosedMedicalCondition;
                    UpdateDiagnosesModifiers(patient, m_correctlyDiagnosed);

                    if (!m_correctlyDiagnosed)
                    {
                        patient.LogWarning("WRONG DIAG!");
                    }

                    return DiagnosisResult.DIAGNOSED;
                }
            }

            return DiagnosisResult.NONE;
        }

        /// <summary>
        /// Sets the diagnosis to the candidate at the index without updating the doctor's modifier.
        /// An index past the end falls back to Diagnose with threshold 100, so only the
        /// clear-result path can then diagnose.
        /// </summary>
        public void ForceDiagnosis(int index, Entity patient)
        {
            if (index < m_possibleDiagnoses.Count)
            {
                m_diagnosedMedicalCondition = m_possibleDiagnoses[index].m_diagnosis.Entry;
                m_correctlyDiagnosed = m_gameDBMedicalCondition == m_diagnosedMedicalCondition;
            }
            else
            {
                Diagnose(DiagnosticApproach.WAIT_TO_BE_CERTAIN, 100.0f, patient);
            }
        }

        /// <summary>
        /// Passes the outcome to the patient's assigned doctor. It does nothing when the entity is
        /// not a patient or has no doctor.
        /// </summary>
        public void UpdateDiagnosesModifiers(Entity patient, bool correctDiagnose)
        {
            if (patient.GetComponent<BehaviorPatient>() != null && patient.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() != null)
            {
                patient.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().UpdatePatientsDoctorModifier(correctDiagnose);
            }
        }

        /// <summary>
        /// Clear means exactly one candidate, or more than one with the main symptom already
        /// visible. No candidates is never clear.
        /// </summary>
        public bool IsClear()
        {
            if (m_possibleDiagnoses.Count == 0)
            {
                return false;
            }
            else if (m_possibleDiagnoses.Count == 1)
            {
                return true;
            }

            if (IsMainSymptomUncovered())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Here a visible main symptom wins before the count check. Otherwise it is clear with a
        /// single candidate, or when the top candidate's raw probability is above the threshold.
        /// That test assumes the list is sorted by probability.
        /// </summary>
        public bool IsClear(float diagnosisSkillLevel, int thresholdOfCertainty)
        {
            if (m_possibleDiagnoses.Count == 0)
            {
                return false;
            }

            if (IsMainSymptomUncovered())
            {
                return true;
            }

            if (m_possibleDiagnoses.Count == 1 ||
                m_possibleDiagnoses[0].m_probability > thresholdOfCertainty)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Scores every enabled database condition against this illness and writes the results into
        /// the given list, which is cleared first. For each rule of a candidate, a visible symptom
        /// adds its ProbabilityPercent and a missing one adds 100 minus it; the sum is averaged
        /// over the rules. For example, a visible 80 percent rule and a missing 30 percent rule
        /// give (80 + 70) / 2 = 75.
        /// </summary>
        public void GetPossibleDiagnoses(List<PossibleDiagnosis> possibleDiagnoses, bool sortPossibleDiagnoses, GameDBGender gender)
        {
            possibleDiagnoses.Clear();

            float diagnosisChance = 0.0f;
            float diagnosesChancesTotal = 0.0f;
            int symptomNumber = 0;
            // A positive tweakable switches filtering off. It ignores wrong and eliminated lists,
            // symptom mismatches and the main-symptom shortcut, and it forces sorting by name.
            var noFiltration = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_NO_DIAGNOSIS_FILTERING").Value > 0;
            if (noFiltration)
            {
                sortPossibleDiagnoses = false;
            }

            var medicalConditions = Database.Instance.GetEntries<GameDBMedicalCondition>();
            foreach (GameDBMedicalCondition medicalCondition in medicalConditions)
            {
                if(medicalCondition.Disabled)
                {
                    continue;
                }
                if (m_wrongDiagnoses != null && m_wrongDiagnoses.Contains(medicalCondition) && !noFiltration)
                {
                    continue;
                }

                if (m_diagnosesEliminatedBySpecialExaminations != null && m_diagnosesEliminatedBySpecialExaminations.Contains(medicalCondition) && !noFiltration)
                {
                    continue;
                }

                // The gender filter applies even when filtering is switched off.
                if (medicalCondition.MatchingGenderRef != null && gender != medicalCondition.MatchingGenderRef.Entry)
                {
                    continue;
                }

                bool possibleMedicalCondition = true;
                bool containsMainSymptom = false;

                if (!noFiltration)
                {
                    foreach (Symptom symptom in m_symptoms)
                    {
                        // Symptoms from collapses or surgery never rule a candidate out, since
                        // they do not belong to any condition's own symptom list.
                        if (symptom.m_fromCollapse || symptom.m_fromSurgery)
                        {
                            continue;
                        }
                        // A candidate must list every visible spawned symptom; one missing symptom
                        // drops it.
                        if (!symptom.m_hidden && symptom.m_spawned && !medicalCondition.HasSymptom(symptom.m_symptom.Entry))
                        {
                            possibleMedicalCondition = false;
                            break;
                        }
                    }
                }

                if (possibleMedicalCondition || noFiltration)
                {
                    diagnosisChance = 0.0f;
                    symptomNumber = 0;

                    foreach (GameDBSymptomRules symptomRule in medicalCondition.Symptoms)
                    {
                        if (HasVisibleSymptom(symptomRule.GameDBSymptomRef.Entry))
                        {
                            if (symptomRule.GameDBSymptomRef.Entry.IsMainSymptom)
                            {
                                containsMainSymptom = true;
                                // A visible main symptom stops the summing. The shortcut below
                                // then gives the candidate a fixed 100 instead of the average.
                                break;
                            }

                            diagnosisChance += symptomRule.ProbabilityPercent;
                        }
                        else
                        {
                            diagnosisChance += (100 - symptomRule.ProbabilityPercent);
                        }

                        symptomNumber++;
                    }

                    // With filtering off, a main-symptom hit still ends in the average branch,
                    // computed from the partial sum and count reached before the break.
                    if (containsMainSymptom && !noFiltration)
                    {
                        possibleDiagnoses.Add(new PossibleDiagnosis(medicalCondition, 100.0f));
                        diagnosesChancesTotal += 100.0f;
                    }
                    else
                    {
                        possibleDiagnoses.Add(new PossibleDiagnosis(medicalCondition, diagnosisChance / symptomNumber));
                        diagnosesChancesTotal += (diagnosisChance / symptomNumber);
                    }
                }
            }

            foreach (PossibleDiagnosis possibleDiagnosis in possibleDiagnoses)
            {
                // Weighted probability is each candidate's share of the summed scores, in percent.
                // For example, scores 75 and 25 give 75 and 25; scores 100 and 100 give 50 each.
                possibleDiagnosis.m_probabilityWeighted = 100.0f * possibleDiagnosis.m_probability / diagnosesChancesTotal;
            }

            if (sortPossibleDiagnoses)
            {
                // Descending by raw probability. List.Sort is not stable, so ties can come out in
                // any order.
                possibleDiagnoses.Sort(delegate(PossibleDiagnosis diagnosis1, PossibleDiagnosis diagnosis2)
                {
                    return diagnosis1.m_probability > diagnosis2.m_probability ? -1 : diagnosis1.m_probability < diagnosis2.m_probability ? 1 : 0;
                });
            }
            else
            {
                // Alphabetical by localized condition name, used when sorting is off or filtering
                // is disabled.
                possibleDiagnoses.Sort(delegate(PossibleDiagnosis diagnosis1, PossibleDiagnosis diagnosis2)
                {
                    return StringTable.GetInstance().GetLocalizedText(diagnosis1.m_diagnosis.Entry).CompareTo(StringTable.GetInstance().GetLocalizedText(diagnosis2.m_diagnosis.Entry));
                });
            }
        }

        /// <summary>
        /// True only for a spawned symptom of this type that is still hidden.
        /// </summary>
        public bool HasHiddenSymptom(GameDBSymptom symptom)
        {
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                if (medicalSymptom.m_hidden && medicalSymptom.m_spawned && medicalSymptom.m_symptom.Entry == symptom)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when any spawned symptom is still hidden; symptoms not yet spawned do not count.
        /// </summary>
        public bool HasAnyHiddenSymptom()
        {
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                if (medicalSymptom.m_hidden && medicalSymptom.m_spawned)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks every symptom in the list, spawned or not, so creation can filter on mobility
        /// before symptoms appear.
        /// </summary>
        public bool HasImmobileSymptom()
        {
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                if (medicalSymptom.m_symptom.Entry.PatientMobility == PatientMobility.IMOBILE || medicalSymptom.m_symptom.Entry.PatientMobility == PatientMobility.INTUBATED)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Like the mobility check, this includes symptoms that have not spawned yet.
        /// </summary>
        public bool HasCanNotTalkSymptom()
        {
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                if (medicalSymptom.m_symptom.Entry.CanNotTalk)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first list entry for that database symptom, or null, whatever its state.
        /// </summary>
        public Symptom GetSymptom(GameDBSymptom symptom)
        {
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                if (medicalSymptom.m_symptom.Entry == symptom)
                {
                    return medicalSymptom;
                }
            }

            return null;
        }

        /// <summary>
        /// First hidden entry for that symptom, spawned or not, or null.
        /// </summary>
        public Symptom GetHiddenSymptom(GameDBSymptom symptom)
        {
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                if (medicalSymptom.m_symptom.Entry == symptom && medicalSymptom.m_hidden)
                {
                    return medicalSymptom;
                }
            }

            return null;
        }

        /// <summary>
        /// The check GetPossibleDiagnoses uses for scoring: spawned, not hidden and of that type.
        /// </summary>
        public bool HasVisibleSymptom(GameDBSymptom symptom)
        {
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                if (!medicalSymptom.m_hidden && medicalSymptom.m_spawned && medicalSymptom.m_symptom.Entry == symptom)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uncovers every entry of that type, including ones not yet spawned, which then appear
        /// already visible when they spawn.
        /// </summary>
        public void UncoverHiddenSymptom(GameDBSymptom symptom)
        {
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                if (medicalSymptom.m_symptom.Entry == symptom)
                {
                    medicalSymptom.m_hidden = false;
                }
            }
        }

        /// <summary>
        /// Uncovers every symptom, including ones not yet spawned.
        /// </summary>
        public void UncoverHiddenSymptoms()
        {
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                medicalSymptom.m_hidden = false;
            }
        }

        /// <summary>
        /// Counts spawned hidden symptoms only. Zero here is what lets several hazard and
        /// hospitalization queries trust the live symptoms.
        /// </summary>
        public int GetNumberOfHiddenSymptoms()
        {
            int numberOfHiddenSymptoms = 0;
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                if (medicalSymptom.m_hidden && medicalSymptom.m_spawned)
                {
                    ++numberOfHiddenSymptoms;
                }
            }

            return numberOfHiddenSymptoms;
        }

        /// <summary>
        /// Critical means a hidden symptom that has spawned, is active and still has a collapse
        /// timer set.
        /// </summary>
        public bool HasCriticalHiddenSymptom()
        {
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                if (medicalSymptom.m_hidden && medicalSymptom.m_spawned && medicalSymptom.m_active && medicalSymptom.m_collapseTriggerTimeHours > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when a symptom added by a collapse is spawned and active.
        /// </summary>
        public bool HasActiveCollapseSymptom()
        {
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                if (medicalSymptom.m_spawned && medicalSymptom.m_active && medicalSymptom.m_fromCollapse)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the High hazard level counts here, and only for spawned, active symptoms.
        /// </summary>
        public bool HasActiveHazardSymptom()
        {
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                if (medicalSymptom.m_spawned && medicalSymptom.m_active && medicalSymptom.m_symptom.Entry.Hazard == SymptomHazard.High)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Count of spawned symptoms that are visible, matching the entries GetNonHiddenSymptom can
        /// index.
        /// </summary>
        public int GetNumberOfUncoveredSymptoms()
        {
            int numberOfUncoveredSymptoms = 0;
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                if (!medicalSymptom.m_hidden && medicalSymptom.m_spawned)
                {
                    ++numberOfUncoveredSymptoms;
                }
            }

            return numberOfUncoveredSymptoms;
        }

        /// <summary>
        /// Indexes only visible spawned symptoms, in list order. For example, with visible symptoms
        /// at list positions 1 and 3, index 1 returns position 3. An index past them returns null.
        /// </summary>
        public Symptom GetNonHiddenSymptom(int index)
        {
            int i = 0;
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                if (!medicalSymptom.m_hidden && medicalSymptom.m_spawned)
                {
                    if (i == index)
                    {
                        return medicalSymptom;
                    }
                    ++i;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the last symptom in list order that either came from a collapse or has a
        /// positive death trigger time, or null.
        /// </summary>
        public Symptom GetLastCollapseSymptom()
        {
            Symptom lastCollapseSymptom = null;
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                if (medicalSymptom.m_fromCollapse)
                {
                    lastCollapseSymptom = medicalSymptom;
                }
                else if (medicalSymptom.m_deathTriggerTimeHours > 0)
                {
                    lastCollapseSymptom = medicalSymptom;
                }
            }

            return lastCollapseSymptom;
        }

        /// <summary>
        /// Counts spawned symptoms that the patient complains about but staff have not yet
        /// uncovered.
        /// </summary>
        public int GetNumberOfUnknownComplainedAboutSymptoms()
        {
            int numberOfUncoveredSymptoms = 0;
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                if (medicalSymptom.m_hidden && medicalSymptom.m_spawned && medicalSymptom.m_patientKnowsAndComplains)
                {
                    ++numberOfUncoveredSymptoms;
                }
            }

            return numberOfUncoveredSymptoms;
        }

        /// <summary>
        /// Main symptom spawned and visible; this makes both IsClear overloads succeed.
        /// </summary>
        public bool IsMainSymptomUncovered()
        {
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                if (!medicalSymptom.m_hidden && medicalSymptom.m_spawned && medicalSymptom.m_symptom.Entry.IsMainSymptom)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Moves the current diagnosis into the wrong list and clears it, so the next
        /// GetPossibleDiagnoses skips that condition. It adds without checking for duplicates.
        /// </summary>
        public void UpdateWrongDiagnosis()
        {
            if (m_wrongDiagnoses == null)
            {
                m_wrongDiagnoses = new List<GameDBPointer<GameDBMedicalCondition>>();
            }

            m_wrongDiagnoses.Add(m_diagnosedMedicalCondition);
            m_diagnosedMedicalCondition = null;
        }

        /// <summary>
        /// Checks only the active flag, not spawned or hidden.
        /// </summary>
        public bool IsMainSymptomActive()
        {
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                if (medicalSymptom.m_active && medicalSymptom.m_symptom.Entry.IsMainSymptom)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts symptoms that have appeared; those still waiting for their spawn time are
        /// excluded.
        /// </summary>
        public int GetSpawnedSymptomCount()
        {
            int symptomCount = 0;
            foreach (Symptom medicalSymptom in m_symptoms)
            {
                if (medicalSymptom.m_spawned)
                {
                    ++symptomCount;
                }
            }

            return symptomCount;
        }

        /// <summary>
        /// Total entries, including symptoms not yet spawned.
        /// </summary>
        public int GetSymptomCount()
        {
            return m_symptoms.Count;
        }

        /// <summary>
        /// True when any symptom in the list, hidden or visible, spawned or not, lists this
        /// examination.
        /// </summary>
        public bool HasAnySymptomUncoveredBy(GameDBExamination examination)
        {

            foreach (Symptom medicalSymptom in m_symptoms)
            {
                foreach (GameDBExamination symptomExamination in medicalSymptom.m_symptom.Entry.Examinations)
                {
                    if (symptomExamination == examination)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Counts hidden symptoms whose m_checkup flag is false, spawned or not. After
        /// ResetCheckupOnSymptoms sets every flag to true, it returns 0.
        /// </summary>
        public int GetCheckupSymptomCount()
        {
            int symptomCount = 0;
            foreach (Symptom symptom in m_symptoms)
            {
                if (!symptom.m_checkup && symptom.m_hidden)
                {
                    ++symptomCount;
                }
            }

            return symptomCount;
        }

        /// <summary>
        /// Sets the flag on every symptom; see GetCheckupSymptomCount for what this changes.
        /// </summary>
        public void ResetCheckupOnSymptoms()
        {
            foreach (Symptom symptom in m_symptoms)
            {
                symptom.m_checkup = true;
            }
        }

        /// <summary>
        /// Rolls each listed complication of the surgery. The chance moves linearly from
        /// ProbabilityPercent at skill 1 to ProbabilityPercentMaxSkillLevel at skill 5. For
        /// example, 20 and 4 at skill 3 give a multiplier of 0.5 and a chance of 12. The integer
        /// roll of 0 to 99 then succeeds on 12 of 100 values.
        /// </summary>
        public void AddSurgeryComplications(GameDBTreatment surgery, float skillLevel)
        {
            if (surgery.Procedure.Complications != null)
            {
                foreach (GameDBProcedureComplication complication in surgery.Procedure.Complications)
                {
                    float skillLevelComplicationMult = (skillLevel - 1.0f) / 4.0f; // Scale from 1-5 to 0-1

                    float probabilityToAdd = complication.ProbabilityPercent * (1.0f - skillLevelComplicationMult) + complication.ProbabilityPercentMaxSkillLevel * (skillLevelComplicationMult);
                    if (UnityEngine.Random.Range(0, 100) < probabilityToAdd)
                    {
                        // The complication is added already spawned and hidden, just below the
                        // current age. It is marked as from surgery so GetPossibleDiagnoses does
                        // not use it to rule candidates out.
                        Symptom symptom = new Symptom(complication.SymptomRef.Entry, true, 0);
                        symptom.m_spawnTimeDays = m_ageDays - 0.0020833334f; // Just spawn immediately (but not instantly)

                        symptom.m_hidden = true;
                        symptom.m_spawned = true;
                        symptom.m_fromSurgery = true;
                        m_symptoms.Add(symptom);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null while undiagnosed. Otherwise it returns the first treatment listed for the
        /// main symptom of the real condition, m_gameDBMedicalCondition, not the diagnosed one.
        /// </summary>
        public GameDBTreatment GetTreatment()
        {
            if (m_diagnosedMedicalCondition == null)
            {
                return null;
            }
            return (GameDBTreatment)(m_gameDBMedicalCondition.Entry.GetMainSymptom().Treatments[0]);
        }

        /// <summary>
        /// Reschedules the collapse timer of every symptom with a collapse window. It also writes
        /// the collapse symptom and procedure into the patient's state; when several symptoms have
        /// a collapse procedure, the last one in the list wins.
        /// </summary>
        public void ResetCollapseTimes(BehaviorPatient behaviorPatient)
        {
            foreach (Symptom symptom in m_symptoms)
            {
                float symptomAge = (m_ageDays - symptom.m_spawnTimeDays) * 24.0f;
                if (symptom.m_symptom.Entry.RiskOfCollapseEndHours > 0)
                {
                    float collapseTimeMultiplier = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_COLLAPSE_TIME_PERCENT").Value / 100.0f;
                    // Only the random offset within the window is scaled by the percentage
                    // multiplier, not the symptom's current age. Example: age 10 h, window 2 to
                    // 6 h and 50 % give a trigger between 11 and 13 h.
                    symptom.m_collapseTriggerTimeHours = symptomAge + UnityEngine.Random.Range(symptom.m_symptom.Entry.RiskOfCollapseStartHours, symptom.m_symptom.Entry.RiskOfCollapseEndHours) * collapseTimeMultiplier;
                }

                if (symptom.m_symptom.Entry.CollapseProcedureRef != null)
                {
                    behaviorPatient.m_state.m_collapseSymptom = symptom.m_symptom.Entry;
                    behaviorPatient.m_state.m_collapseProcedure = symptom.m_symptom.Entry.CollapseProcedureRef.Entry;
                }
            }
        }

        /// <summary>
        /// Writes -1 to every symptom that has a collapse window, which the positive-time check in
        /// UpdateSymptoms treats as switched off. ResetCollapseTimes turns them back on.
        /// </summary>
        public void DisableCollapseTimers()
        {
            foreach (Symptom symptom in m_symptoms)
            {
                if (symptom.m_symptom.Entry.RiskOfCollapseEndHours > 0)
                {
                    symptom.m_collapseTriggerTimeHours = -1.0f;//Disable collapses
                }
            }
        }

        /// <summary>
        /// With exactly two candidates, it rules out whichever is not the real condition. With any
        /// other count, each wrong candidate is ruled out when the integer roll of 0 to 99 exceeds
        /// 50, which is 49 chances in 100. The effect shows in the next GetPossibleDiagnoses.
        /// </summary>
        public void EliminateDiagnoses()
        {
            if (m_diagnosesEliminatedBySpecialExaminations == null)
            {
                m_diagnosesEliminatedBySpecialExaminations = new List<GameDBPointer<GameDBMedicalCondition>>();
            }

            if (m_possibleDiagnoses.Count == 2)
            {
                if (m_possibleDiagnoses[0].m_diagnosis.Entry == m_gameDBMedicalCondition.Entry)
                {
                    m_diagnosesEliminatedBySpecialExaminations.Add(m_possibleDiagnoses[1].m_diagnosis.Entry);
                }
                else
                {
                    m_diagnosesEliminatedBySpecialExaminations.Add(m_possibleDiagnoses[0].m_diagnosis.Entry);
                }
            }
            else
            {
                int eliminatedDiagnoses = 0;
                foreach (PossibleDiagnosis possibleDiagnosis in m_possibleDiagnoses)
                {
                    if (possibleDiagnosis.m_diagnosis.Entry != m_gameDBMedicalCondition.Entry && UnityEngine.Random.Range(0, 100) > 50)
                    {
                        m_diagnosesEliminatedBySpecialExaminations.Add(possibleDiagnosis.m_diagnosis);
                        ++eliminatedDiagnoses;
                    }
                }
            }
        }

        /// <summary>
        /// A set diagnosis with biohazard stretchers is infectious at once. Otherwise the patient
        /// counts as infectious only when every candidate needs biohazard stretchers; with no
        /// candidates, it returns false.
        /// </summary>
        public bool IsInfectious()
        {
            if (m_diagnosedMedicalCondition != null && m_diagnosedMedicalCondition.Entry.BiohazardStretchers)
            {
                return true;
            }

            if (m_possibleDiagnoses.Count == 0)
            {
                return false;
            }

            foreach (PossibleDiagnosis possibleDiagnosis in m_possibleDiagnoses)
            {
                if (!possibleDiagnosis.m_diagnosis.Entry.BiohazardStretchers)
                {
                    return false;
                }
            }

            return true;
        }
    } // End of class MedicalCondition
} // End of namespace Solrelix
