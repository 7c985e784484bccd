/*
 * Builds and describes a character's identity: occupation, gender, race, insurance company, name,
 * age category, body type, clothing style and age. CreateRandomPersonalInfo is the entry point; it
 * picks occupation and gender first, because the name keys, clothing choice and age filters all
 * depend on them. The insurance pick reads contract state from the InsuranceManager singleton, so
 * that manager's state must be loaded before characters are generated. The remaining static
 * helpers map an age back to its category and convert a surname between the male and female name
 * tables by matching index.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using GLib;

namespace Solrelix
{
    /// <summary>
    /// Serialized with XmlSerializer, which only writes public fields and needs the public
    /// parameterless constructor below; that is why all state is held in public fields.
    /// </summary>
    [XmlRootAttribute]
    public class CharacterPersonalInfo
    {
        /// <summary>
        /// Pointers to database entries; read the actual entry through .Entry, as the methods below
        /// do.
        /// </summary>
        public GameDBPointer<GameDBOccupation> m_occupation;
        public GameDBPointer<GameDBGender> m_gender;
        public GameDBPointer<GameDBRace> m_race;
        public GameDBPointer<GameDBInsuranceCompany> m_insuranceCompany;
        public GameDBPointer<GameDBAgeCategory> m_ageCategory;
        public GameDBPointer<GameDBBodyType> m_bodyType;
        public GameDBPointer<GameDBClothingStyle> m_clothingStyle;
        public GameDBPointer<GameDBVoice> m_voice;

        /// <summary>
        /// These hold already-localized text, not string table keys, so they keep the language that
        /// was active when the character was created.
        /// </summary>
        public string m_firstName;
        public string m_lastName;
        public int m_age;
        /// <summary>
        /// CreateRandomPersonalInfo never sets this, so generated characters start with false.
        /// </summary>
        public bool m_namedByPlayer;

        public CharacterPersonalInfo()
        {
        }

        /// <summary>
        /// Builds a fresh list on each call from the occupations whose CanBeGenerated is true; the
        /// list is empty if none qualify.
        /// </summary>
        public static List<GameDBOccupation> GetGeneratedOccupations()
        {
            List<GameDBOccupation> all = new List<GameDBOccupation>();
            foreach (GameDBOccupation gameDBOccupation in Database.Instance.GetEntries<GameDBOccupation>())
            {
                if (gameDBOccupation.CanBeGenerated)
                    all.Add(gameDBOccupation);
            }
            return all;
        }

        /// <summary>
        /// A null occupation or gender means "pick at random"; a non-null value is looked up as a
        /// database ID. A random occupation indexes the generated list directly, so at least one
        /// generatable occupation must exist. UnityEngine.Random.Range with int bounds excludes the
        /// upper bound, so every index drawn below stays in range.
        /// </summary>
        public static CharacterPersonalInfo CreateRandomPersonalInfo(string occupation, string gender)
        {
            CharacterPersonalInfo info = new CharacterPersonalInfo();

            if (occupation == null)
            {
                List<GameDBOccupation> possibleOccupations = GetGeneratedOccupations();
                info.m_occupation = possibleOccupations[UnityEngine.Random.Range(0, possibleOccupations.Count)];
            }
            else
                info.m_occupation = Database.Instance.GetEntry<GameDBOccupation>(occupation);
            if (gender == null)
            {
                GameDBGender[] allGenders = Database.Instance.GetEntries<GameDBGender>();
                // Weighted pick: the preferred gender gets weight P = PreferredGenderProbability
                // and every other gender gets 100 - P. With two genders and P = 70, the preferred
                // one wins about 70% of draws.
                if (info.m_occupation.Entry.PreferredGender != null)
                {
                    GLib.WeightedRandomizer<GameDBGender> wr = new WeightedRandomizer<GameDBGender>();
                    foreach (GameDBGender gender2 in allGenders)
                    {
                        wr.AddObject(gender2, gender2 == info.m_occupation.Entry.PreferredGender.Entry ? info.m_occupation.Entry.PreferredGenderProbability : 100 - info.m_occupation.Entry.PreferredGenderProbability);
                    }
                    info.m_gender = wr.GetRandomValue();
                }
                else
                    info.m_gender = allGenders[UnityEngine.Random.Range(0, allGenders.Length)];
            }
            else
                info.m_gender = Database.Instance.GetEntry<GameDBGender>(gender);

            GameDBRace[] races = Database.Instance.GetEntries<GameDBRace>();
            info.m_race = races[UnityEngine.Random.Range(0, races.Length)];

            // Only companies the player has contracted are candidates. If none are contracted, the
            // first database entry is used regardless of contract state.
            GameDBInsuranceCompany[] insuranceCompanies = Database.Instance.GetEntries<GameDBInsuranceCompany>();
            List<GameDBInsuranceCompany> contractedIcs = new List<GameDBInsuranceCompany>();
            foreach (GameDBInsuranceCompany gameDBIC in insuranceCompanies)
            {
                InsuranceCompany comp = InsuranceManager.Instance.GetInsuranceCompany(gameDBIC);
                if (comp.m_isContracted)
                {
                    contractedIcs.Add(gameDBIC);
                }
            }

            if (contractedIcs.Count > 1)
            {
                // Range(0, 100) yields 0..99, so only 91..99 pass: about a 9% chance of the first
                // contracted company. Otherwise one of the others is chosen uniformly; with three
                // contracted, each of the last two gets about 45.5%.
                if (UnityEngine.Random.Range(0, 100) > 90)
                    info.m_insuranceCompany = contractedIcs[0];
                else
                    info.m_insuranceCompany = contractedIcs[UnityEngine.Random.Range(1, contractedIcs.Count)];
            }
            else if (contractedIcs.Count == 1)
            {
                info.m_insuranceCompany = contractedIcs[0];
            }
            else
            {
                info.m_insuranceCompany = insuranceCompanies[0];
            }

            // Range(0, N) + 1 yields 1..N, matching the 1-based, two-digit suffix of the name keys
            // (D2 formats 7 as "07").
            int firstNameCount = UnityEngine.Random.Range(0, Database.Instance.GetEntry<GameDBTweakableInt>("FIRST_NAME_COUNT").Value) + 1;
            int surnameCount = UnityEngine.Random.Range(0, Database.Instance.GetEntry<GameDBTweakableInt>("SURNAME_COUNT").Value) + 1;
            // LOC: NAME_FIRST_MALE_01, NAME_SURNAME_MALE_01
            string firstNameStr = "NAME_FIRST_" + info.m_gender.Entry.NameLocID + "_" + firstNameCount.ToString("D2");
            string surnameStr = "NAME_SURNAME_" + info.m_gender.Entry.NameLocID + "_" + surnameCount.ToString("D2");
            info.m_firstName = StringTable.GetInstance().GetLocalizedText(firstNameStr);
            info.m_lastName = StringTable.GetInstance().GetLocalizedText(surnameStr);

            // Age category and body type depend only on occupation; clothing also needs gender, so
            // these run after gender is fixed.
            info.m_ageCategory = RandomizeAgeCategory(info.m_occupation.Entry);
            info.m_bodyType = RandomizeBodyType(info.m_occupation.Entry);
            info.m_clothingStyle = RandomizeClothingStyle(info.m_occupation.Entry, info.m_gender.Entry);

            // The int overload of Range excludes MaxAge, so the drawn age lies in
            // MinAge..MaxAge-1.
            info.m_age = UnityEngine.Random.Range(info.m_ageCategory.Entry.MinAge, info.m_ageCategory.Entry.MaxAge);

            return info;
        }

        /// <summary>
        /// Starts from every age category and removes those the occupation marks incompatible. If
        /// that removes all of them, the list is empty and indexing it throws.
        /// </summary>
        static GameDBAgeCategory RandomizeAgeCategory(GameDBOccupation occupation)
        {
            List<GameDBAgeCategory> allTypes = new List<GameDBAgeCategory>();
            allTypes.AddRange(Database.Instance.GetEntries<GameDBAgeCategory>());
            if (occupation.IncompatibleAgeCategories != null)
            {
                foreach (GameDBAgeCategory incompType in occupation.IncompatibleAgeCategories)
                {
                    allTypes.Remove(incompType);
                }
            }
            return allTypes[UnityEngine.Random.Range(0, allTypes.Count)];
        }

        static GameDBBodyType RandomizeBodyType(GameDBOccupation occupation)
        {
            // Values 0..49 pass, so half the time the first body type is returned outright,
            // skipping the occupation's incompatibility list.
            if (UnityEngine.Random.Range(0, 100) < 50)
                return Database.Instance.GetEntries<GameDBBodyType>()[0];
            List<GameDBBodyType> allTypes = new List<GameDBBodyType>();
            allTypes.AddRange(Database.Instance.GetEntries<GameDBBodyType>());
            if (occupation.IncompatibleBodyTypes != null)
            {
                foreach (GameDBBodyType incompType in occupation.IncompatibleBodyTypes)
                {
                    allTypes.Remove(incompType);
                }
            }
            return allTypes[UnityEngine.Random.Range(0, allTypes.Count)];
        }

        /// <summary>
        /// If the occupation lists compatible styles, the pick is limited to those that also allow
        /// the gender. Otherwise all gender-compatible styles are used, minus the occupation's
        /// incompatible ones. Either list must end up non-empty, or the final indexing throws.
        /// </summary>
        public static GameDBClothingStyle RandomizeClothingStyle(GameDBOccupation occupation, GameDBGender gender)
        {
            if (occupation.CompatibleClothingStyles != null && occupation.CompatibleClothingStyles.Length > 0)
            {
                List<GameDBClothingStyle> possibles = new List<GameDBClothingStyle>();
                foreach (GameDBClothingStyle gameDBClothingStyle in occupation.CompatibleClothingStyles)
                {
                    // The break stops at the first matching gender, so a style that lists the
                    // gender twice is still added only once.
                    foreach (GameDBGender gameDBGender in gameDBClothingStyle.CompatibleGenders)
                    {
                        if (gameDBGender == gender)
                        {
                            possibles.Add(gameDBClothingStyle);
                            break;
                        }
                    }
                }
                return possibles[UnityEngine.Random.Range(0, possibles.Count)];
            }
            else
            {
                List<GameDBClothingStyle> allTypes = new List<GameDBClothingStyle>();
                foreach (GameDBClothingStyle gameDBClothingStyle in Database.Instance.GetEntries<GameDBClothingStyle>())
                {
                    foreach (GameDBGender gameDBGender in gameDBClothingStyle.CompatibleGenders)
                    {
                        if (gameDBGender == gender)
                        {
                            allTypes.Add(gameDBClothingStyle);
                            break;
                        }
                    }
                }

                if (occupation.IncompatibleClothingStyles != null)
                {
                    foreach (GameDBClothingStyle incompType in occupation.IncompatibleClothingStyles)
                    {
                        allTypes.Remove(incompType);
                    }
                }
                return allTypes[UnityEngine.Random.Range(0, allTypes.Count)];
            }
        }

        public string GetFullName()
        {
            return m_firstName + " " + m_lastName + " ";
        }

        /// <summary>
        /// Returns the localized gender followed by the age, for example "&lt;gender&gt;, 34".
        /// </summary>
        public string GetGendrage()
        {
            return StringTable.GetInstance().GetLocalizedText(m_gender.Entry) + ", " + m_age;
        }

        /// <summary>
        /// Compares the age against the MaxAge of each category in ascending order and returns the
        /// first that fits. Any age above AGE_OLDER's maximum, however large, falls through to
        /// AGE_SENIOR.
        /// </summary>
        public static GameDBAgeCategory GetAgeCategoryForAge(int age)
        {
            if (age <= Database.Instance.GetEntry<GameDBAgeCategory>("AGE_YOUNG").MaxAge)
                return Database.Instance.GetEntry<GameDBAgeCategory>("AGE_YOUNG");
            if (age <= Database.Instance.GetEntry<GameDBAgeCategory>("AGE_MID").MaxAge)
                return Database.Instance.GetEntry<GameDBAgeCategory>("AGE_MID");
            if (age <= Database.Instance.GetEntry<GameDBAgeCategory>("AGE_OLDER").MaxAge)
                return Database.Instance.GetEntry<GameDBAgeCategory>("AGE_OLDER");
            return Database.Instance.GetEntry<GameDBAgeCategory>("AGE_SENIOR");
        }

        /// <summary>
        /// Finds the index i whose localized surname for the given gender equals the input, then
        /// returns the surname at the same index for the other gender. Any gender other than
        /// GENDER_MALE maps to GENDER_MALE.
        /// </summary>
        public static string GetOppositeSurname(string surname, GameDBGender gender)
        {
            GameDBGender opposite = (gender == Database.Instance.GetEntry<GameDBGender>("GENDER_MALE")) ? Database.Instance.GetEntry<GameDBGender>("GENDER_FEMALE") : Database.Instance.GetEntry<GameDBGender>("GENDER_MALE");
            int surnameCount = Database.Instance.GetEntry<GameDBTweakableInt>("SURNAME_COUNT").Value;
            // Checks indices 1..SURNAME_COUNT, the same range CreateRandomPersonalInfo draws from.
            for (int i = 1; i <= surnameCount; i++)
            {
                string id = "NAME_SURNAME_" + gender.NameLocID + "_" + i.ToString("D2");
                if (StringTable.GetInstance().GetLocalizedText(id) == surname)
                {
                    string oppositeId = "NAME_SURNAME_" + opposite.NameLocID + "_" + i.ToString("D2");
                    return StringTable.GetInstance().GetLocalizedText(oppositeId);
                }
            }
            // If no index matches, for example a surname typed by the player, the input comes back
            // unchanged after a warning.
            UnityEngine.Debug.LogWarning("Couldn't find matching surname for " + surname + " " + opposite);
            return surname;
        }

        /// <summary>
        /// Formats as first name, last name, age and localized occupation, separated by commas, for
        /// logs and debugging.
        /// </summary>
        public override string ToString()
        {
            return m_firstName + " " + m_lastName + ", " + m_age + ", " + StringTable.GetInstance().GetLocalizedText(m_occupation.Entry);
        }
    }
}
