/*
 * Tracks a staff character's skill levels and builds randomized starting skill sets. Skill pairs a
 * game-database skill entry with a float level, which AddPoints raises by an amount that shrinks
 * as the level grows, capped at 5. SkillSet holds a list of qualifications plus two optional
 * specialization slots. Every lookup searches the qualifications first, then slot 1, then slot 2,
 * and the "any applicable" helpers act on the first required skill the set holds. Static factories
 * build role-specific sets from database ids using Unity's random ranges, and TrainingData holds a
 * character's pending training state.
 */
using GLib;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace Solrelix
{
    [XmlRoot]
    public class Skill
    {
        /// <summary>
        /// Lookups match this skill by comparing its Entry by reference against GameDBSkill
        /// objects.
        /// </summary>
        public GameDBPointer<GameDBSkill> m_gameDBSkill;
        /// <summary>
        /// Fractional level; AddPoints never leaves it above 5, and the factories seed it from
        /// random ranges.
        /// </summary>
        public float m_level;

        /// <summary>
        /// Parameterless constructor that XmlSerializer needs to rebuild instances when loading.
        /// </summary>
        public Skill() { }

        public Skill(GameDBSkill gameDBSkill, float level)
        {
            // The plain entry is assigned straight to the pointer-typed field.
            m_gameDBSkill = gameDBSkill;
            m_level = level;
        }

        /// <summary>
        /// Converts raw points into a fractional level gain. The perk checks need the character to
        /// have a PerkComponent.
        /// </summary>
        public AddExperienceResult AddPoints(int points, GLib.Entity character)
        {
            // The gain rate is the tweakable percent divided by the current level, so each point
            // is worth less at higher levels. Example: rate 100 and level 2 give 1 / 2 = 0.5.
            float divider = (Database.Instance.GetEntry<GameDBTweakableFloat>("SKILL_IMPROVEMENT_RATE_PERCENT").Value / 100f) * 1f / m_level;
            // Only a positive extra percent scales the rate. Example: 50 turns 0.5 into 0.5 * 1.5
            // = 0.75.
            if (m_gameDBSkill.Entry.ExtraLevelingPercent > 0)
            {
                divider *= (0.01f * (100f + m_gameDBSkill.Entry.ExtraLevelingPercent));
            }

            // Fast learner is checked first, so a character with both perks gets the 1.3
            // multiplier. Example: 0.75 * (10 * 1.3) / 100 = 0.0975 added, against 0.075 without a
            // perk.
            if (character.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_FAST_LEARNER"))
            {
                m_level += (divider * (points * 1.3f)) / 100f;
            }
            else if (character.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_SLOW_LEARNER"))
            {
                m_level += (divider * (points * 0.7f)) / 100f;
            }
            else
            {
                m_level += (divider * points) / 100f;
            }

            // The popup is cosmetic and depends on the user setting. Zero or negative points reach
            // the warning branch after they have already been applied to the level.
            if (SettingsManager.Instance.m_gameSettings.m_showXPInGame.m_value)
            {
                if (points > 0)
                {
                    NotificationManager.GetInstance().AddFloatingIngameNotification(
                        character, "XP +" + points, new Color(1f, 1f, 0.25f));
                }
                else
                {
                    character.LogWarning("Zero added skill xp");
                }
            }
            // The cap is applied after the increase, so a level of 4.99 plus any gain ends at
            // exactly 5.
            m_level = Mathf.Min(5f, m_level);

            // The result is NONE on every path, so callers get no level-up signal from here.
            return AddExperienceResult.NONE;
        }

        public int GetPointsNeededForNextLevel()
        {
            // The same constant is returned for every level.
            return 100;
        }



        /// <summary>
        /// Collects every database skill whose parent entry is the general medicine skill, compared
        /// by reference, in database enumeration order.
        /// </summary>
        public static List<GameDBSkill> DEPRECATEDGetFirstSpecializations()
        {
            List<GameDBSkill> firstSpecializations = new List<GameDBSkill>();
            GameDBSkill generalMedicinDBSkill = Database.Instance.GetEntry<GameDBSkill>("SKILL_DOC_QUALIF_GENERAL_MEDICINE");
            foreach (GameDBSkill gameDBSkill in Database.Instance.GetEntries<GameDBSkill>())
            {
                if (gameDBSkill.ParentSkill != null && gameDBSkill.ParentSkill.Entry == generalMedicinDBSkill)
                {
                    firstSpecializations.Add(gameDBSkill);
                }
            }
            return firstSpecializations;
        }

        /// <summary>
        /// Same scan as above, but keeps the children of the given skill. A null argument matches
        /// no skill that has a parent.
        /// </summary>
        public static List<GameDBSkill> DEPRECATEDGetSecondSpecializations(GameDBSkill firstSpecialization)
        {
            List<GameDBSkill> secondSpecializations = new List<GameDBSkill>();
            foreach (GameDBSkill gameDBSkill in Database.Instance.GetEntries<GameDBSkill>())
            {
                if (gameDBSkill.ParentSkill != null && gameDBSkill.ParentSkill.Entry == firstSpecialization)
                {
                    secondSpecializations.Add(gameDBSkill);
                }
            }
            return secondSpecializations;
        }
    }

    [XmlRoot]
    public class SkillSet
    {
        /// <summary>
        /// Main skill list. GetSkill searches it before the specialization slots, and
        /// GetFirstQualificationLevel reads its first element.
        /// </summary>
        public List<Skill> m_qualifications;
        /// <summary>
        /// Remembered levels keyed by skill. GetUnusedSkillLevel falls back to 1 for skills without
        /// an entry.
        /// </summary>
        public FakeMap<GameDBPointer<GameDBSkill>, float> m_unusedSkillLevels;
        /// <summary>
        /// Optional specialization slots. Either may be null, and GetSkill checks slot 1 before
        /// slot 2.
        /// </summary>
        public Skill m_specialization1;
        public Skill m_specialization2;

        public SkillSet()
        {
            m_qualifications = new List<Skill>();
            m_unusedSkillLevels = new FakeMap<GameDBPointer<GameDBSkill>, float>();
        }

        /// <summary>
        /// Drops qualifications whose database entry has been deleted. Null entries are only logged
        /// and stay in the list.
        /// </summary>
        public void FixCompatibility(GLib.Entity entity)
        {
            List<Skill> skillsToRemove = new List<Skill>();
            foreach (Skill sk in m_qualifications)
            {
                if (sk == null)
                {
                    entity.LogError("Character has null qualification!");
                }

                if (sk != null && sk.m_gameDBSkill.IsDeleted)
                {
                    skillsToRemove.Add(sk);
                }
            }
            // Removal happens in a second pass because removing from m_qualifications inside the
            // first foreach would make the enumerator throw.
            foreach (Skill sk in skillsToRemove)
            {
                this.m_qualifications.Remove(sk);
            }
        }

        /// <summary>
        /// An id missing from the database only logs a warning, and the lookup still runs with the
        /// null entry.
        /// </summary>
        public bool HasSkill(string skillDatabaseID)
        {
            GameDBSkill gameDBSkill = Database.Instance.GetEntry<GameDBSkill>(skillDatabaseID);
            if (gameDBSkill == null)
            {
                Debug.LogWarning("Looking for value of a skill missing in game DB");
            }
            return GetSkill(gameDBSkill) != null;
        }

        public bool HasSkill(GameDBSkill gameDBSkill)
        {
            if (gameDBSkill == null)
            {
                Debug.LogWarning("Looking for value of a null skill");
            }
            return GetSkill(gameDBSkill) != null;
        }

        /// <summary>
        /// Returns 0 when the set does not hold the skill, so callers can't tell "not held" apart
        /// from a zero level.
        /// </summary>
        public float GetSkillLevel(string skillDatabaseID)
        {
            GameDBSkill gameDBSkill = Database.Instance.GetEntry<GameDBSkill>(skillDatabaseID);
            if (gameDBSkill == null)
            {
                Debug.LogWarning("Looking for value of a skill missing in game DB");
            }
            Skill skill = GetSkill(gameDBSkill);
            return skill == null ? 0 : skill.m_level;
        }

        public float GetSkillLevel(GameDBSkill gameDBSkill)
        {
            if (gameDBSkill == null)
            {
                Debug.LogWarning("Looking for value of a null skill");
            }
            Skill skill = GetSkill(gameDBSkill);
            return skill == null ? 0 : skill.m_level;
        }

        /// <summary>
        /// Only qualifications are summed; both specialization slots are ignored.
        /// </summary>
        public float GetSummedQualificationLevel()
        {
            float sum = 0f;
            foreach (Skill s in m_qualifications)
            {
                sum += s.m_level;
            }
            return sum;
        }

        /// <summary>
        /// Search order is qualifications, then slot 1, then slot 2. If the same entry appears in
        /// more than one place, the qualification wins.
        /// </summary>
        public Skill GetSkill(GameDBSkill gameDBSkill)
        {
            Skill skill = GetSkill(m_qualifications, gameDBSkill);
            if (skill != null)
            {
                return skill;
            }
            if (m_specialization1 != null && m_specialization1.m_gameDBSkill.Entry == gameDBSkill)
            {
                return m_specialization1;
            }
            else if (m_specialization2 != null && m_specialization2.m_gameDBSkill.Entry == gameDBSkill)
            {
                return m_specialization2;
            }
            return null;
        }

        /// <summary>
        /// Returns the first skill whose entry matches by reference, or null if none matches.
        /// </summary>
        public static Skill GetSkill(List<Skill> skills, GameDBSkill gameDBSkill)
        {
            foreach (Skill skill in skills)
            {
                if (skill.m_gameDBSkill.Entry == gameDBSkill)
                {
                    return skill;
                }
            }
            return null;
        }

        public float GetFirstQualificationLevel()
        {
            // The qualification list must not be empty, or indexing 0 throws.
            return m_qualifications[0].m_level;
        }

        public void AddFirstSpecialization()
        {
            // Takes the first child of general medicine in enumeration order at level 1, so at
            // least one such child must exist.
            List<GameDBSkill> firstSpecializations = Skill.DEPRECATEDGetFirstSpecializations();
            m_specialization1 = new Skill(firstSpecializations[0], 1f);
        }

        public void AddSecondSpecialization(GameDBDepartment department, float maxLevel)
        {
            DatabaseEntryRef<GameDBSkill>[] doctorSpecializations = department.SecondDoctorSpecializations;
            // Unity's int Random.Range excludes its maximum, so every department entry can be
            // chosen. The float range runs from 1 to maxLevel inclusive.
            m_specialization2 = new Skill(doctorSpecializations[UnityEngine.Random.Range(
                0, doctorSpecializations.Length)].Entry, UnityEngine.Random.Range(1f, maxLevel));
        }

        /// <summary>
        /// Example with level 3: both qualifications fall in [max(1, 2), 3] = [2, 3],
        /// specialization 1 falls in [2.25, 2.75], and there is no specialization 2. With level 1
        /// the qualification range collapses to [1, 1].
        /// </summary>
        public static SkillSet CreateDoctorSkillSet(GameDBDepartment department, int level = 3,
            GameDBSkill requiredSkill = null)
        {
            SkillSet sks = new SkillSet();
            sks.m_qualifications.Add(new Skill(Database.Instance.GetEntry<GameDBSkill>(
                "SKILL_DOC_QUALIF_GENERAL_MEDICINE"),
                    UnityEngine.Random.Range(Math.Max(1f, level - 1f), level)));
            sks.m_qualifications.Add(new Skill(Database.Instance.GetEntry<GameDBSkill>(
                "SKILL_DOC_QUALIF_DIAGNOSIS"),
                    UnityEngine.Random.Range(Math.Max(1f, level - 1f), level)));
            // From level 2 up, the department's first doctor specialization fills slot 1 at about
            // level minus a half.
            if (level >= 2)
            {
                sks.m_specialization1 = new Skill(department.FirstDoctorSpecialization.Entry,
                    UnityEngine.Random.Range(level - 0.75f, level - 0.25f));
            }
            // From level 4 up, slot 2 gets the required skill at a level in [1, 3], or otherwise a
            // random department specialization capped at 3.
            if (level >= 4)
            {
                if (requiredSkill != null)
                {
                    sks.m_specialization2 = new Skill(requiredSkill, UnityEngine.Random.Range(1f, 3f));
                }
                else
                {
                    sks.AddSecondSpecialization(department, 3f);
                }
            }

            return sks;
        }

        public static SkillSet DEBUG_CreateNurseSkillSet(int level = 3, GameDBSkill requiredSkill = null)
        {
            SkillSet skills = new SkillSet();
            // The upper bound here is level + 1, unlike the doctor range. Example: level 3 gives
            // [2, 4].
            skills.m_qualifications.Add(new Skill(Database.Instance.GetEntry<GameDBSkill>(
                "SKILL_NURSE_QUALIF_PATIENT_CARE"),
                    UnityEngine.Random.Range(Math.Max(1f, level - 1f), level + 1f)));

            if (level >= 2)
            {
                GameDBSkill[] nurseSpecializations = new GameDBSkill[] {
                    Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_RECEPTIONIST"),
                    Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_MEDICAL_SURGERY"),
                    Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_CLINICAL_SPECIALIST")
                };
                // A required skill overrides the random pick but keeps the same level window.
                if (requiredSkill != null)
                {
                    skills.m_specialization1 = new Skill(requiredSkill,
                        UnityEngine.Random.Range(level - 0.75f, level - 0.25f));
                }
                else
                {
                    skills.m_specialization1 = new Skill(nurseSpecializations[
                        UnityEngine.Random.Range(0, nurseSpecializations.Length)],
                            UnityEngine.Random.Range(level - 0.75f, level - 0.25f));
                }
            }

            return skills;
        }

        public static SkillSet DEBUG_CreateJanitorSkillSet(int level = 1, GameDBSkill requiredSkill = null)
        {
            SkillSet skills = new SkillSet();
            // Both janitor qualifications start at or above level. Example: level 1 gives [1, 2].
            skills.m_qualifications.Add(new Skill(Database.Instance.GetEntry<GameDBSkill>(
                "SKILL_JANITOR_QUALIF_EFFICIENCY"),
                    UnityEngine.Random.Range(Math.Max(1f, level), level + 1f)));
            skills.m_qualifications.Add(new Skill(Database.Instance.GetEntry<GameDBSkill>(
                "SKILL_JANITOR_QUALIF_DEXTERITY"),
                    UnityEngine.Random.Range(Math.Max(1f, level), level + 1f)));

            // Only the presence of this tweakable entry is checked; its value is never read.
            bool pathology = Database.Instance.GetEntry<GameDBTweakableInt>(
                "DLC_ADMIN_PATHOLOGY_ENABLED") != null;
            if (pathology && level >= 2)
            {
                GameDBSkill[] janitorSpecializations = new GameDBSkill[] {
                    Database.Instance.GetEntry<GameDBSkill>("DLC_SKILL_JANITOR_SPEC_VENDOR"),
                    Database.Instance.GetEntry<GameDBSkill>("DLC_SKILL_JANITOR_SPEC_MANAGER")
                };
                if (requiredSkill != null)
                {
                    skills.m_specialization1 = new Skill(requiredSkill,
                        UnityEngine.Random.Range(level - 0.75f, level - 0.25f));
                }
                else
                {
                    // The random janitor pick gets exactly level - 1, with no random spread.
                    skills.m_specialization1 = new Skill(janitorSpecializations[
                        UnityEngine.Random.Range(0, janitorSpecializations.Length)], level - 1f);
                }
            }

            return skills;
        }

        public static SkillSet DEBUG_CreateLabSpecialistSkillSet(GameDBDepartment department,
            int level = 2, GameDBSkill requiredSkill = null)
        {
            SkillSet skills = new SkillSet();
            // The qualification range [2, 5] does not depend on level.
            skills.m_qualifications.Add(new Skill(Database.Instance.GetEntry<GameDBSkill>(
                "SKILL_LAB_SPECIALIST_QUALIF_SCIENCE_EDUCATION"),
                    UnityEngine.Random.Range(2f, 5f)));

            if (level >= 2)
            {
                // A radiology department gives its own lab qualification as the specialization.
                // Any other department draws from the fixed list below.
                if (department.LabQualification != null
                    && department.LabQualification.Entry ==
                        Database.Instance.GetEntry<GameDBSkill>(
                            "SKILL_LAB_SPECIALIST_SPEC_RADIOLOGY"))
                {
                    if (requiredSkill != null)
                    {
                        skills.m_specialization1 = new Skill(requiredSkill,
                            UnityEngine.Random.Range(level - 0.75f, level - 0.25f));
                    }
                    else
                    {
                        // The radiology level is drawn from [1, level + 1]. Example: level 2 gives
                        // [1, 3].
                        skills.m_specialization1 = new Skill(department.LabQualification.Entry,
                            UnityEngine.Random.Range(1f, level + 1f));
                    }
                }
                else
                {
                    GameDBSkill[] labSpecializations = new GameDBSkill[] {
                        Database.Instance.GetEntry<GameDBSkill>(
                            "SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY"),
                        Database.Instance.GetEntry<GameDBSkill>(
                            "SKILL_LAB_SPECIALIST_SPEC_USG"),
                        Database.Instance.GetEntry<GameDBSkill>(
                            "SKILL_LAB_SPECIALIST_SPEC_CARDIOLOGY"),
                        Database.Instance.GetEntry<GameDBSkill>(
                            "SKILL_LAB_SPECIALIST_SPEC_NEUROLOGY")
                    };
                    if (requiredSkill != null)
                    {
                        skills.m_specialization1 = new Skill(requiredSkill,
                            UnityEngine.Random.Range(level - 0.75f, level - 0.25f));
                    }
                    else
                    {
                        // As with janitors, the random lab pick gets exactly level - 1.
                        skills.m_specialization1 = new Skill(labSpecializations[
                            UnityEngine.Random.Range(0, labSpecializations.Length)], level - 1f);
                    }
                }
            }

            return skills;
        }

        /// <summary>
        /// The array order acts as a priority: the first held skill gives the level, and 0 is
        /// returned when none is held.
        /// </summary>
        public float GetAnyApplicableSkillLevel(DatabaseEntryRef<GameDBSkill>[] requiredSkills)
        {
            foreach (var gameDBSkill in requiredSkills)
            {
                if (HasSkill(gameDBSkill.Entry))
                {
                    return GetSkillLevel(gameDBSkill.Entry);
                }
            }

            return 0f;
        }

        public void AddPointsToAnyApplicableSkillLevel(DatabaseEntryRef<GameDBSkill>[] requiredSkills,
            int value, GLib.Entity character)
        {
            // Points go only to the first held skill in array order, and the loop stops there. If
            // none is held, nothing changes.
            foreach (var gameDBSkill in requiredSkills)
            {
                Skill skill = GetSkill(gameDBSkill.Entry);
                if (skill != null)
                {
                    skill.AddPoints(value, character);
                    break;
                }
            }
        }

        public float GetUnusedSkillLevel(GameDBSkill skill)
        {
            // Falls back to 1 when no level has been stored for the skill.
            if (m_unusedSkillLevels.ContainsKey(skill))
            {
                return m_unusedSkillLevels[skill];
            }
            return 1f;
        }

        public void UpdateUnusedSkillLevel(Skill skill)
        {
            // Keyed by the skill's entry, so a later call for the same skill replaces the
            // remembered level.
            m_unusedSkillLevels.Put(skill.m_gameDBSkill.Entry, skill.m_level);
        }
    }

    public class TrainingData
    {
        /// <summary>
        /// Skill levels recorded when training starts, keyed by skill.
        /// </summary>
        public FakeMap<GameDBPointer<GameDBSkill>, float> m_trainingInitialSkillLevels;
        /// <summary>
        /// Skills still to be trained. ShouldGoToTraining depends only on this list.
        /// </summary>
        public List<GameDBPointer<GameDBSkill>> m_trainingSkillsToTrain;
        public int m_trainingRemainingHours;
        public int previousActivity;

        public TrainingData()
        {
            m_trainingInitialSkillLevels = new FakeMap<GameDBPointer<GameDBSkill>, float>();
            m_trainingSkillsToTrain = new List<GameDBPointer<GameDBSkill>>();
        }

        public bool ShouldGoToTraining()
        {
            // A null list is treated the same as an empty one.
            return m_trainingSkillsToTrain != null && m_trainingSkillsToTrain.Count > 0;
        }
    }
}
