/*
 * Holds a character's list of perks and answers lookups, removals and reveals on it by database ID
 * string. Three static builders fill a new set. One draws three visible perks from a fixed pool of
 * six. The two DEMO builders walk a fixed list of percent rolls and add a perk on each passing
 * roll until a randomly chosen cap is reached. CreateAllowedEmployeePerkSet instead fills two
 * caller-owned dictionaries with the perks an employee may hold, using the same role checks as the
 * employee builder.
 */
using Solrelix;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Solrelix
{
    public class PerkSet
    {
        /// <summary>
        /// Each percent is compared with an integer roll of 0 to 99, so 30 passes on 30 of 100
        /// outcomes. A perk gated by role, level or age can still be skipped after its roll passes.
        /// </summary>
        private const int UBIQUITOUS_PERK_PERCENT = 30;
        private const int COMMON_PERK_PERCENT = 18;
        private const int UNCOMMON_PERK_PERCENT = 12;

        /// <summary>
        /// The constructor starts the list empty. List order decides which perk
        /// RevealFirstHiddenPerk reveals.
        /// </summary>
        public List<Perk> m_perks;
        /// <summary>
        /// Set only by CreateGreatDoctorPerkSet; the other builders leave it false.
        /// </summary>
        public bool m_great;

        public PerkSet()
        {
            m_perks = new List<Perk>();
        }

        /// <summary>
        /// Compares each entry's DatabaseID in its string form, so the argument must match that
        /// ToString output exactly. An empty list returns false.
        /// </summary>
        public bool HasPerk( string perkDatabaseID )
        {
            foreach ( var perk in m_perks )
            {
                if ( perk.m_perk.Entry.DatabaseID.ToString() == perkDatabaseID )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The loop does not stop at a match, so if a perk appears twice only the last copy is
        /// removed.
        /// </summary>
        public void RemovePerk( string perkDatabaseID )
        {
            Perk perkToRemove = null;
            foreach ( var perk in m_perks )
            {
                if ( perk.m_perk.Entry.DatabaseID.ToString() == perkDatabaseID )
                {
                    perkToRemove = perk;
                }
            }
            // With no match this passes null, which removes nothing unless the list holds a null
            // entry.
            m_perks.Remove( perkToRemove );
        }

        /// <summary>
        /// A visible perk with the same ID does not count; only a match that is also hidden returns
        /// true.
        /// </summary>
        public bool HasHiddenPerk( string perkDatabaseID )
        {
            foreach ( var perk in m_perks )
            {
                if ( perk.m_perk.Entry.DatabaseID.ToString() == perkDatabaseID && perk.m_hidden )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts hidden flags over the whole list, so duplicate entries each count.
        /// </summary>
        public int GetHiddenPerkCount()
        {
            int hiddenPerkCount = 0;
            foreach ( var perk in m_perks )
            {
                if ( perk.m_hidden )
                {
                    ++hiddenPerkCount;
                }
            }

            return hiddenPerkCount;
        }

        /// <summary>
        /// Clears the flag on the first match and returns true even when that perk was already
        /// visible. False means the ID is not in the list.
        /// </summary>
        public bool RevealPerk( string perkDatabaseID )
        {
            foreach ( var perk in m_perks )
            {
                if ( perk.m_perk.Entry.DatabaseID.ToString() == perkDatabaseID )
                {
                    perk.m_hidden = false;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks in list order, so perks added earlier are revealed first. Returns null once no
        /// perk is hidden.
        /// </summary>
        public Perk RevealFirstHiddenPerk()
        {
            foreach ( var perk in m_perks )
            {
                if ( perk.m_hidden )
                {
                    perk.m_hidden = false;
                    return perk;
                }
            }

            return null;
        }

        /// <summary>
        /// Draws without replacement: each pass picks an index in the remaining list and removes
        /// that entry, so the three perks always differ. For example, a first roll of 2 out of 0 to
        /// 5 takes PERK_GOOD_BOSS and leaves five candidates for a roll of 0 to 4.
        /// </summary>
        public static PerkSet CreateGreatDoctorPerkSet()
        {
            var newPerkSet = new PerkSet();
            var availablePerks = new List<GameDBPerk>();
            availablePerks.Add( Database.Instance.GetEntry<GameDBPerk>( "PERK_COMFORTING" ) );
            availablePerks.Add( Database.Instance.GetEntry<GameDBPerk>( "PERK_DIAGNOSTIC_GENIUS" ) );
            availablePerks.Add( Database.Instance.GetEntry<GameDBPerk>( "PERK_GOOD_BOSS" ) );
            availablePerks.Add( Database.Instance.GetEntry<GameDBPerk>( "PERK_FAST" ) );
            availablePerks.Add( Database.Instance.GetEntry<GameDBPerk>( "PERK_SPARTAN" ) );
            availablePerks.Add( Database.Instance.GetEntry<GameDBPerk>( "PERK_FAST_LEARNER" ) );

            for ( int i = 0; i < 3; ++i )
            {
                int index = UnityEngine.Random.Range( 0, availablePerks.Count );
                var perk = new Perk( availablePerks[index] );
                // Overrides HiddenByDefault so that all three perks are visible.
                perk.m_hidden = false;
                newPerkSet.m_perks.Add( perk );
                availablePerks.RemoveAt( index );
            }

            newPerkSet.m_great = true;
            return newPerkSet;
        }

        /// <summary>
        /// Runs the checks below in a fixed order and stops adding once the count reaches the cap,
        /// so earlier checks get first claim on the slots. Each check draws its roll before testing
        /// the cap, so rolls are still drawn after the cap is hit. Every perk name appears in only
        /// one check, so no perk is added twice.
        /// </summary>
        public static PerkSet DEMO_CreateEmployeePerkSet( GLib.Entity character )
        {
            PerkSet newPerkSet = new PerkSet();

            // Counts every perk added, of any kind, and each check compares it with the cap.
            int numberOfPositivePerks = 0;
            // Integer Range excludes 5, so the cap is 2, 3 or 4.
            int allowedPositivePerks = UnityEngine.Random.Range( 2, 5 );
            bool hasHardWorkerPerk = false;

            // Paramedics get an empty set back before any roll is drawn.
            if ( character.GetComponent<BehaviorParamedic>() != null )
            {
                return newPerkSet;
            }

            // Example: with a cap of 2, a doctor whose roll here is 7 gets PERK_COMFORTING. If the
            // PERK_HARD_WORKER roll is then 10, the count reaches 2 and every later check fails on
            // the cap.
            if ( UnityEngine.Random.Range( 0, 100 ) < UNCOMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                // A passing roll adds nothing unless the character is a doctor or lab specialist;
                // otherwise the count stays unchanged.
                if ( character.GetComponent<BehaviorDoctor>() != null || character.GetComponent<BehaviorLabSpecialist>() != null )
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_COMFORTING" ) ) );
                    ++numberOfPositivePerks;
                }
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < UNCOMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                if ( character.GetComponent<BehaviorDoctor>() != null )
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_DIAGNOSTIC_GENIUS" ) ) );
                    ++numberOfPositivePerks;
                }
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < UNCOMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                // Dereferences the EmployeeComponent result without a null check; only levels
                // below 5 qualify.
                if ( character.GetComponent<EmployeeComponent>().m_state.m_level < 5 )
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_LOYAL" ) ) );
                    ++numberOfPositivePerks;
                }
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < UNCOMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                if ( character.GetComponent<BehaviorJanitor>() != null )
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_CHEMIST" ) ) );
                    ++numberOfPositivePerks;
                }
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < UNCOMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                // No role condition, so any non-paramedic employee can receive this perk.
                newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_GERMAPHOBE" ) ) );
                ++numberOfPositivePerks;
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < COMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_HARD_WORKER" ) ) );
                // Recorded so that the scholar-or-gamer check further down is skipped for this
                // character.
                hasHardWorkerPerk = true;
                ++numberOfPositivePerks;
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < UNCOMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_DEPRESSED" ) ) );
                ++numberOfPositivePerks;
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < COMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_HEDONIST" ) ) );
                ++numberOfPositivePerks;
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < COMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_RESTZISTANCE" ) ) );
                ++numberOfPositivePerks;
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < UNCOMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                // Only characters under 40 qualify, read from the personal info component.
                if ( character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age < 40 )
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_FRESH_PARENT" ) ) );
                    ++numberOfPositivePerks;
                }
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < COMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                if ( character.GetComponent<BehaviorDoctor>() != null )
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_PRACTICAL_DIAGNOSES" ) ) );
                    ++numberOfPositivePerks;
                }
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < COMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                // This check and the next two paired checks exclude janitors.
                if ( character.GetComponent<BehaviorJanitor>() == null )
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_PEOPLE_PERSON" ) ) );
                    ++numberOfPositivePerks;
                }
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < UNCOMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_ALCOHOLISM" ) ) );
                ++numberOfPositivePerks;
            }

            // A 30 percent roll, but only doctors receive the perk.
            if ( UnityEngine.Random.Range( 0, 100 ) < UBIQUITOUS_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                if ( character.GetComponent<BehaviorDoctor>() != null )
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_GOOD_BOSS" ) ) );
                    ++numberOfPositivePerks;
                }
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < UBIQUITOUS_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_LONG_COMMUTE" ) ) );
                ++numberOfPositivePerks;
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < COMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                if ( character.GetComponent<BehaviorJanitor>() == null )
                {
                    // A second 0 to 99 roll splits one slot evenly between a pair. This check
                    // never adds both PERK_PLEASANT and PERK_UNPLEASANT, and the slot counts once
                    // whichever one wins.
                    if ( UnityEngine.Random.Range( 0, 100 ) < 50 )
                    {
                        newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_PLEASANT" ) ) );
                    }
                    else
                    {
                        newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_UNPLEASANT" ) ) );
                    }
                    ++numberOfPositivePerks;
                }
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < COMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                if ( character.GetComponent<BehaviorJanitor>() == null )
                {
                    if ( UnityEngine.Random.Range( 0, 100 ) < 50 )
                    {
                        newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_CLEAN_FEET" ) ) );
                    }
                    else
                    {
                        newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_DIRTY_FEET" ) ) );
                    }
                    ++numberOfPositivePerks;
                }
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < UNCOMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                if ( UnityEngine.Random.Range( 0, 100 ) < 50 )
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_SLOW" ) ) );
                }
                else
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_FAST" ) ) );
                }
                ++numberOfPositivePerks;
            }

            // The flag is tested first and short-circuits the condition, so a hard worker skips
            // this roll entirely.
            if ( !hasHardWorkerPerk && UnityEngine.Random.Range( 0, 100 ) < COMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                if ( UnityEngine.Random.Range( 0, 100 ) < 50 )
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_SCHOLAR" ) ) );
                }
                else
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_GAMER" ) ) );
                }
                ++numberOfPositivePerks;
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < COMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                if ( UnityEngine.Random.Range( 0, 100 ) < 50 )
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_FAST_METABOLISM" ) ) );
                }
                else
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_SPARTAN" ) ) );
                }
                ++numberOfPositivePerks;
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < COMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                if ( UnityEngine.Random.Range( 0, 100 ) < 50 )
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_FAST_LEARNER" ) ) );
                }
                else
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_SLOW_LEARNER" ) ) );
                }
                ++numberOfPositivePerks;
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < UBIQUITOUS_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                if ( UnityEngine.Random.Range( 0, 100 ) < 50 )
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_EARLY_BIRD" ) ) );
                }
                else
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_NIGHT_OWL" ) ) );
                }
                ++numberOfPositivePerks;
            }

            // The set can be empty when every roll fails.
            return newPerkSet;
        }

        /// <summary>
        /// Clears both caller-supplied dictionaries and refills them with the perks this employee
        /// may hold, split into two groups. Every value is written as false.
        /// </summary>
        public static void CreateAllowedEmployeePerkSet( GLib.Entity character, Dictionary<GameDBPerk, bool> allowedPositivePerkSet, Dictionary<GameDBPerk, bool> allowedNegativePerkSet )
        {
            // Clearing first means nothing from an earlier call survives, including for a
            // paramedic, whose dictionaries are left empty by the return below.
            allowedPositivePerkSet.Clear();
            allowedNegativePerkSet.Clear();

            if ( character.GetComponent<BehaviorParamedic>() != null )
            {
                return;
            }

            // These role checks match those in DEMO_CreateEmployeePerkSet. Doctors and lab
            // specialists may hold PERK_COMFORTING, doctors also get three doctor-only perks, and
            // janitors get PERK_CHEMIST.
            if ( character.GetComponent<BehaviorDoctor>() != null || character.GetComponent<BehaviorLabSpecialist>() != null )
            {
                // Indexer assignment overwrites an existing key instead of throwing as Add would,
                // so a repeated perk just rewrites its entry.
                allowedPositivePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_COMFORTING" )] = false;
            }

            if ( character.GetComponent<BehaviorDoctor>() != null )
            {
                allowedPositivePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_DIAGNOSTIC_GENIUS" )] = false;
                allowedPositivePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_PRACTICAL_DIAGNOSES" )] = false;
                allowedPositivePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_GOOD_BOSS" )] = false;
            }

            if ( character.GetComponent<BehaviorJanitor>() != null )
            {
                allowedPositivePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_CHEMIST" )] = false;
            }

            // Non-janitors get the paired perks that the employee builder withholds from janitors.
            // One half of each pair goes into each dictionary.
            if ( character.GetComponent<BehaviorJanitor>() == null )
            {
                allowedPositivePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_PEOPLE_PERSON" )] = false;
                allowedPositivePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_PLEASANT" )] = false;
                allowedPositivePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_CLEAN_FEET" )] = false;

                allowedNegativePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_UNPLEASANT" )] = false;
                allowedNegativePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_DIRTY_FEET" )] = false;
            }

            // The perks from here on are listed for every non-paramedic employee. The level and
            // age conditions used by the employee builder are not applied.
            allowedPositivePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_LOYAL" )] = false;
            allowedPositivePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_RESTZISTANCE" )] = false;
            allowedPositivePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_FAST" )] = false;
            allowedPositivePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_SCHOLAR" )] = false;
            allowedPositivePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_GAMER" )] = false;
            allowedPositivePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_SPARTAN" )] = false;
            allowedPositivePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_FAST_LEARNER" )] = false;
            allowedPositivePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_EARLY_BIRD" )] = false;
            allowedPositivePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_NIGHT_OWL" )] = false;

            // PERK_HARD_WORKER and the other unpaired perks without a role condition go into the
            // second dictionary.
            allowedNegativePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_HARD_WORKER" )] = false;
            allowedNegativePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_GERMAPHOBE" )] = false;
            allowedNegativePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_DEPRESSED" )] = false;
            allowedNegativePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_HEDONIST" )] = false;
            allowedNegativePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_FRESH_PARENT" )] = false;
            allowedNegativePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_ALCOHOLISM" )] = false;
            allowedNegativePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_LONG_COMMUTE" )] = false;
            allowedNegativePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_SLOW" )] = false;
            allowedNegativePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_FAST_METABOLISM" )] = false;
            allowedNegativePerkSet[Database.Instance.GetEntry<GameDBPerk>( "PERK_SLOW_LEARNER" )] = false;
        }

        /// <summary>
        /// Uses the same cap-and-roll pattern as the employee builder but with no role or age
        /// conditions and no early return. Example: with a cap of 1, a PERK_GERMAPHOBE roll of 3
        /// fills the only slot, and every later check fails on the cap.
        /// </summary>
        public static PerkSet DEMO_CreatePatientPerkSet()
        {
            PerkSet newPerkSet = new PerkSet();

            int numberOfPositivePerks = 0;
            // Integer Range excludes 3, so the cap is 1 or 2.
            int allowedPositivePerks = UnityEngine.Random.Range( 1, 3 );

            // Uses a 0 to 999 roll, so 5 gives a 0.5 percent chance, rarer than any of the percent
            // constants.
            if ( UnityEngine.Random.Range( 0, 1000 ) < 5 && numberOfPositivePerks < allowedPositivePerks )
            {
                newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_PIRATE" ) ) );
                ++numberOfPositivePerks;
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < UNCOMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_GERMAPHOBE" ) ) );
                ++numberOfPositivePerks;
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < UNCOMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_MEDICAL_EDUCATION" ) ) );
                ++numberOfPositivePerks;
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < COMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_FOREIGNER" ) ) );
                ++numberOfPositivePerks;
            }

            // Each 30 percent check from here on can add a perk only if the earlier checks left a
            // slot free.
            if ( UnityEngine.Random.Range( 0, 100 ) < UBIQUITOUS_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_FAST_METABOLISM" ) ) );
                ++numberOfPositivePerks;
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < UBIQUITOUS_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_GAMER" ) ) );
                ++numberOfPositivePerks;
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < UBIQUITOUS_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                // Each paired check splits its slot evenly between two perks, and the slot counts
                // once either way.
                if ( UnityEngine.Random.Range( 0, 100 ) < 50 )
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_CLEAN_FEET" ) ) );
                }
                else
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_DIRTY_FEET" ) ) );
                }
                ++numberOfPositivePerks;
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < COMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                if ( UnityEngine.Random.Range( 0, 100 ) < 50 )
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_COOPERATIVE" ) ) );
                }
                else
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_AGGRESSIVE" ) ) );
                }
                ++numberOfPositivePerks;
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < COMMON_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                if ( UnityEngine.Random.Range( 0, 100 ) < 50 )
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_INSPIRATOR" ) ) );
                }
                else
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_DEMOTIVATOR" ) ) );
                }
                ++numberOfPositivePerks;
            }

            if ( UnityEngine.Random.Range( 0, 100 ) < UBIQUITOUS_PERK_PERCENT && numberOfPositivePerks < allowedPositivePerks )
            {
                if ( UnityEngine.Random.Range( 0, 100 ) < 50 )
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_SHAMELESS" ) ) );
                }
                else
                {
                    newPerkSet.m_perks.Add( new Perk( Database.Instance.GetEntry<GameDBPerk>( "PERK_SHY" ) ) );
                }
                ++numberOfPositivePerks;
            }

            // The set can be empty when every roll fails.
            return newPerkSet;
        }
    }
}
