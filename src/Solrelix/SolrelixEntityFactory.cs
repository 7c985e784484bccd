/*
 * Builds game entities by attaching components: staff of each role, patients, visitors,
 * pedestrians and test characters. It also creates procedure and global scripts by reflection, and
 * rebuilds entities from save data. A staff creator first adds personal info and employee state,
 * then draws a level, age and age category. It then calls the shared default-component helper,
 * adds a role behavior and a PerkComponent, chooses a voice and builds the name from the full
 * name. LoadEntity picks an entity class, or a singleton manager to receive the data, from the
 * runtime type of the saved data. It then rebuilds each saved component by its type and passes the
 * result through MakeCompatible, which adds parts and needs that older saves lack. The only
 * mutable state held here is the static test-name counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GLib;

namespace Solrelix
{
public class SolrelixEntityFactory
{
    /// <summary>
    /// Numbers test characters. It starts at 1 and CreateCharacterTest post-increments it, so the
    /// first test is named "Test 1" and the next "Test 2". It is static, so the count runs on
    /// across every call for as long as the process lives.
    /// </summary>
    static private int sm_patientCount = 1;

    /// <summary>
    /// Gives a freshly built walking character its common set: grid placement, walking from the
    /// given floor and tile, use, animated model, procedures, speech, mood, props and isometric
    /// sound. Callers add the role behavior and a PerkComponent afterwards.
    /// </summary>
    static void AddDefaultCharacterComponents(Entity entity, Floor floor, Vector2i position) {
        entity.AddComponent(new GridComponent(entity));
        entity.AddComponent(new WalkComponent(entity, floor, position));
        entity.AddComponent(new UseComponent(entity));
        entity.AddComponent(new AnimModelComponent(entity));
        entity.AddComponent(new ProcedureComponent(entity));
        entity.AddComponent(new SpeechComponent(entity));
        entity.AddComponent(new MoodComponent(entity));
        entity.AddComponent(new PropComponent(entity));
        entity.AddComponent(new SoundSourceComponent(entity, SoundPositioning.Isometric));
    }

	/// <summary>
	/// The default set without AnimModelComponent. CreateReturningPatient transfers the archived
	/// entity's model component instead of building a new one.
	/// </summary>
	static void AddRespawnedCharacterComponents(Entity entity, Floor floor, Vector2i position) {
		entity.AddComponent(new GridComponent(entity));
		entity.AddComponent(new WalkComponent(entity, floor, position));
		entity.AddComponent(new UseComponent(entity));
		entity.AddComponent(new ProcedureComponent(entity));
		entity.AddComponent(new SpeechComponent(entity));
		entity.AddComponent(new MoodComponent(entity));
		entity.AddComponent(new PropComponent(entity));
		entity.AddComponent(new SoundSourceComponent(entity, SoundPositioning.Isometric));
	}

    /// <summary>
    /// UnityEngine.Random.Range(int, int) excludes its upper bound, so the default 1 and 4 give a
    /// level of 1 to 3. The age is 15 + level*5 + 0..4. For example, level 3 with a draw of 2 gives
    /// 15 + 15 + 2 = 32. The age category comes from the level: levels up to 2 are young and all
    /// higher levels are mid.
    /// </summary>
    public static Entity CreateCharacterNurse(Floor floor, Vector2i position, int minLevel = 1, int maxLevel = 4, GameDBSkill requiredSkill = null, string gender = null)
    {
        Entity entity = new Entity(string.Empty, (uint)SolrelixTypes.CharacterNurse);
        entity.AddComponent(new EmployeeComponent(entity));
        entity.AddComponent(new CharacterPersonalInfoComponent(entity, "OCCUPATION_NURSE", gender));
        EmployeeComponent employeeComponent = entity.GetComponent<EmployeeComponent>();
        employeeComponent.m_state.m_level = UnityEngine.Random.Range(minLevel, maxLevel);
        // The skill set is built from the level just drawn, so the level must be assigned before
        // this call.
        employeeComponent.m_state.m_skillSet = SkillSet.DEBUG_CreateNurseSkillSet(employeeComponent.m_state.m_level, requiredSkill);

        if (employeeComponent.m_state.m_level <= 2) {
            entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_ageCategory = Database.Instance.GetEntry<GameDBAgeCategory>("AGE_YOUNG");
        } else {
            entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_ageCategory = Database.Instance.GetEntry<GameDBAgeCategory>("AGE_MID");
        }

        // Reads the level back through the component, which is the same object as
        // employeeComponent. Level 1 gives an age of 20 to 24.
        entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age = 15 +
            (entity.GetComponent<EmployeeComponent>().m_state.m_level * 5) + UnityEngine.Random.Range(0,5);

        AddDefaultCharacterComponents(entity, floor, position);
        entity.AddComponent(new BehaviorNurse(entity));
        entity.AddComponent(new PerkComponent(entity));
        // Runs once the skill set and default components are in place.
        employeeComponent.CacheRoleCount();
        entity.GetComponent<CharacterPersonalInfoComponent>().ChooseVoice(false);
        // Named last because the full name only becomes final after the personal info has been
        // set.
        entity.Name = "Nurse " + entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
        return entity;
    }

    /// <summary>
    /// Draws the age before the level: 30 + 0..4. The level, 1 to 3 by default because the upper
    /// bound is exclusive, then adds five years per level. For example, a draw of 3 and level 2
    /// gives 33 + 10 = 43. The age category is always mid, whatever the level.
    /// </summary>
    public static Entity CreateCharacterLabSpecialist(GameDBDepartment department, Floor floor, Vector2i position, int minLevel = 1, int maxLevel = 4, GameDBSkill requiredSkill = null, string gender = null)
    {
        Entity entity = new Entity(string.Empty, (uint)SolrelixTypes.CharacterNurse);
        entity.AddComponent(new EmployeeComponent(entity));
        entity.AddComponent(new CharacterPersonalInfoComponent(entity, "OCCUPATION_LAB_SPECIALIST", gender));
        entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_ageCategory = Database.Instance.GetEntry<GameDBAgeCategory>("AGE_MID");

        entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age = 30 + UnityEngine.Random.Range(0,5);

        AddDefaultCharacterComponents(entity, floor, position);
        EmployeeComponent employeeComponent = entity.GetComponent<EmployeeComponent>();
        employeeComponent.m_state.m_level = UnityEngine.Random.Range(minLevel, maxLevel);
        // Five years a level, added once the level is drawn; the age's own draw stays first.
        entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age += employeeComponent.m_state.m_level * 5;
        // The department and the drawn level together shape the skill set, so both must be known
        // by this point.
        employeeComponent.m_state.m_skillSet = SkillSet.DEBUG_CreateLabSpecialistSkillSet(department, employeeComponent.m_state.m_level, requiredSkill);
        entity.AddComponent(new BehaviorLabSpecialist(entity));
        entity.AddComponent(new PerkComponent(entity));
        employeeComponent.CacheRoleCount();
        entity.GetComponent<CharacterPersonalInfoComponent>().ChooseVoice(false);
        entity.Name = "Technologist " + entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
        return entity;
    }


    /// <summary>
    /// The default maxLevel of 6 gives doctors a level of 1 to 5. The spread of the age draw grows
    /// with the level, because the exclusive upper bound is level*2.
    /// </summary>
    public static Entity CreateCharacterDoctor(GameDBDepartment department, Floor floor, Vector2i position, int minLevel = 1, int maxLevel = 6, GameDBSkill requiredSkill = null, string gender = null)
    {
        Entity entity = new Entity(string.Empty, (uint)SolrelixTypes.CharacterDoctor);
        entity.AddComponent(new EmployeeComponent(entity));
        entity.AddComponent(new CharacterPersonalInfoComponent(entity, "OCCUPATION_DOCTOR", gender));

        EmployeeComponent employeeComponent = entity.GetComponent<EmployeeComponent>();
        employeeComponent.m_state.m_level = UnityEngine.Random.Range(minLevel, maxLevel);
        // Needs the department and the level, so it runs right after the level draw.
        employeeComponent.m_state.m_skillSet = SkillSet.CreateDoctorSkillSet(department, employeeComponent.m_state.m_level, requiredSkill);
         
        // Junior doctors get a young category and an age of 18 + level*5 + 0..(level*2 - 1). Level
        // 1 gives 23 to 24 and level 2 gives 28 to 31.
        if (employeeComponent.m_state.m_level <= 2)
        {
            entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_ageCategory = Database.Instance.GetEntry<GameDBAgeCategory>("AGE_YOUNG");
        
            entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age = 18 + 
                (employeeComponent.m_state.m_level * 5) + UnityEngine.Random.Range(0,
                employeeComponent.m_state.m_level*2);
        }
        else
        {
            // Senior doctors age ten years per level: 15 + level*10 + 0..(level*2 - 1). Level 3
            // gives 45 to 50, level 4 gives 55 to 62 and level 5 gives 65 to 74.
            entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age = 15 + 
                (employeeComponent.m_state.m_level * 10) + UnityEngine.Random.Range(0,
                employeeComponent.m_state.m_level*2);


            // The category follows the computed age: above 67 is senior, 57 to 67 is older and the
            // rest is mid. Level 4 at 55 or 56 stays mid, while 57 to 62 becomes older. Level 5 at
            // 65 to 67 is older, and 68 to 74 is senior.
            entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_ageCategory =
                entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age > 56 ?
                    entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age > 67 ?
                        Database.Instance.GetEntry<GameDBAgeCategory>("AGE_SENIOR") :
                        Database.Instance.GetEntry<GameDBAgeCategory>("AGE_OLDER") :
                    Database.Instance.GetEntry<GameDBAgeCategory>("AGE_MID");
        }

        AddDefaultCharacterComponents(entity, floor, position);

        entity.AddComponent(new BehaviorDoctor(entity));
        entity.AddComponent(new PerkComponent(entity));
        employeeComponent.CacheRoleCount();
        entity.GetComponent<CharacterPersonalInfoComponent>().ChooseVoice(false);
        entity.Name = "Doctor " + entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
        return entity;
    }

    /// <summary>
    /// Janitors take a level of 1 to 3 by default and an age of level*18 + 0..9. Only level 1 is
    /// counted as young. Here CacheRoleCount is called right after the two components are added,
    /// before the level and skill set are assigned.
    /// </summary>
    public static Entity CreateCharacterJanitor(Floor floor, Vector2i position, int minLevel = 1, int maxLevel = 4, GameDBSkill requiredSkill = null, string gender = null)
    {
        Entity entity = new Entity(string.Empty, (uint)SolrelixTypes.CharacterDoctor);
        entity.AddComponent(new EmployeeComponent(entity));
        entity.AddComponent(new CharacterPersonalInfoComponent(entity, "OCCUPATION_JANITOR", gender));
        entity.GetComponent<EmployeeComponent>().CacheRoleCount();

        EmployeeComponent employeeComponent = entity.GetComponent<EmployeeComponent>();
        employeeComponent.m_state.m_level = UnityEngine.Random.Range(minLevel, maxLevel);
      
        employeeComponent.m_state.m_skillSet =SkillSet.DEBUG_CreateJanitorSkillSet (employeeComponent.m_state.m_level, requiredSkill) ;

        // Level 1 gives an age of 18 to 27, level 2 gives 36 to 45 and level 3 gives 54 to 63.
        // Level 3 still gets the mid category below.
        entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age = 
            entity.GetComponent<EmployeeComponent>().m_state.m_level * 18 + UnityEngine.Random.Range(0,10);

        if (employeeComponent.m_state.m_level == 1)
        {
            entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_ageCategory =
                Database.Instance.GetEntry<GameDBAgeCategory>("AGE_YOUNG");
        }
        else
        {
            entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_ageCategory =
                Database.Instance.GetEntry<GameDBAgeCategory>("AGE_MID");
        }

        AddDefaultCharacterComponents(entity, floor, position);
        entity.AddComponent(new BehaviorJanitor(entity));
        entity.AddComponent(new PerkComponent(entity));

        entity.GetComponent<CharacterPersonalInfoComponent>().ChooseVoice(false);
        entity.Name = "Janitor " + entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
        return entity;
    }

    //create paramedic
    public static Entity CreateCharacterParamedic(Floor floor, Vector2i position)
    {
        // Paramedics have a fixed level of 1, an empty skill set and no gender preference. No age
        // is set here.
        Entity entity = new Entity(string.Empty, 24u);
        entity.AddComponent(new EmployeeComponent(entity));
        entity.AddComponent(new CharacterPersonalInfoComponent(entity, "OCCUPATION_PARAMEDIC", null));
        EmployeeComponent employeeComponent = entity.GetComponent<EmployeeComponent>();
        employeeComponent.m_state.m_level = 1;
        employeeComponent.m_state.m_skillSet = new SkillSet();
        // Of the creators in this class, only the paramedic sets m_employeeType explicitly.
        employeeComponent.m_state.m_employeeType = SolrelixTypes.CharacterParamedic;

        AddDefaultCharacterComponents(entity, floor, position);
        entity.AddComponent(new BehaviorParamedic(entity));
        entity.AddComponent(new PerkComponent(entity));
        entity.GetComponent<CharacterPersonalInfoComponent>().ChooseVoice(false);
        entity.Name = "Paramedic " + entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
        return entity;
    }

    /// <summary>
    /// Creates a patient with a random condition. This overload does not register the patient with
    /// an insurance company. DebugAddPatients does that itself after calling it.
    /// </summary>
    public static Entity CreateCharacterPatient(Floor floor, Vector2i position, PatientMobility allowedMobility) {
        Entity entity = new Entity(string.Empty, (uint)SolrelixTypes.CharacterPatient);
        entity.AddComponent(new CharacterPersonalInfoComponent(entity));
        AddDefaultCharacterComponents(entity, floor, position);
        entity.AddComponent(new BehaviorPatient(entity, position));
        entity.AddComponent(new HospitalizationComponent(entity));
        entity.AddComponent(new StretcherComponent(entity));
        entity.AddComponent(new SlideComponent(entity));
        entity.AddComponent(new PerkComponent(entity));

        // BehaviorPatient must already be on the entity, because the condition is randomized
        // through it within the allowed mobility.
        entity.GetComponent<BehaviorPatient>().RandomizeMedicalCondition(allowedMobility);

        // Immobile patients start by reserving an ambulance instead of walking in.
        if (allowedMobility == PatientMobility.IMOBILE)
        {
            entity.GetComponent<BehaviorPatient>().SwitchState(PatientState.ReservingAmbulance);
        }

        // The argument is true for patients and visitors, and false for staff.
        entity.GetComponent<CharacterPersonalInfoComponent>().ChooseVoice(true);
        entity.Name = "Patient " + entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
        return entity;
    }

    /// <summary>
    /// Creates a patient with a chosen condition and registers it with its insurance company. A
    /// non-null company always wins. An immobile patient without one gets a random company that
    /// takes immobile patients. A mobile patient without one keeps whatever company its personal
    /// info already holds.
    /// </summary>
    public static Entity CreateCharacterPatient(Floor floor, Vector2i position, GameDBMedicalCondition medicalCondition, PatientMobility allowedMobility, GameDBInsuranceCompany gameDBInsuranceCompany, int randomSeed = -1, string occupation = null, string gender = null)
    {
        Entity entity = new Entity(string.Empty, (uint)SolrelixTypes.CharacterPatient);
        entity.AddComponent(new CharacterPersonalInfoComponent(entity, occupation, gender));
        AddDefaultCharacterComponents(entity, floor, position);
        entity.AddComponent(new BehaviorPatient(entity, position));
        entity.AddComponent(new HospitalizationComponent(entity));
        entity.AddComponent(new StretcherComponent(entity));
        entity.AddComponent(new SlideComponent(entity));
        entity.AddComponent(new PerkComponent(entity));

        if (gameDBInsuranceCompany != null) {
            entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany = gameDBInsuranceCompany;
        }

        // The state switch comes before the condition is applied below.
        if (allowedMobility == PatientMobility.IMOBILE)
        {
            entity.GetComponent<BehaviorPatient>().SwitchState(PatientState.ReservingAmbulance);
            if (gameDBInsuranceCompany == null)
                entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany = InsuranceManager.Instance.GetRandomImmobileCompany().m_gameDBInsuranceCompany.Entry;
        }

        // Looks up the runtime company from the database entry the patient ended up with, and
        // records the patient as spawned under it.
        InsuranceCompany comp = InsuranceManager.Instance.GetInsuranceCompany(entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry);
        comp.AddSpawnedPatient(entity);

        entity.GetComponent<CharacterPersonalInfoComponent>().ChooseVoice(true);

        // The condition is applied after voice and insurance. The seed defaults to -1 and is
        // passed through unchanged.
        entity.GetComponent<BehaviorPatient>().SetMedicalCondition(medicalCondition, false, randomSeed);

        entity.Name = "Patient " + entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
        return entity;
    }

    /// <summary>
    /// Turns a patient into a record-only entity. It takes over the personal info, perks and
    /// animated model by transfer, and stores the condition entry and the current day. It gets no
    /// walking or behavior components.
    /// </summary>
    public static Entity CreateArchivedPatient(Entity patient) {
        Entity entity = new Entity(string.Empty, (uint)SolrelixTypes.CharacterPatient);
        entity.TransferComponent(patient.GetComponent<CharacterPersonalInfoComponent>());
        entity.TransferComponent(patient.GetComponent<PerkComponent>());
        entity.TransferComponent(patient.GetComponent<AnimModelComponent>());
        entity.AddComponent(new ArchivedPatientComponent(patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry, DayTime.Instance.GetDay()));
        entity.Name = "Patient " + entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
        return entity;
    }

    /// <summary>
    /// Brings an archived patient back as a walking patient. The personal info, perks and model are
    /// transferred from the archive, so the respawn set leaves out its own model component. The new
    /// visit always gets a fresh random condition limited to mobile patients, and the patient is
    /// not registered with an insurance company here.
    /// </summary>
    public static Entity CreateReturningPatient(Entity archivedPatient, Floor floor, Vector2i position) {
        Entity entity = new Entity(string.Empty, (uint)SolrelixTypes.CharacterPatient);
        entity.TransferComponent(archivedPatient.GetComponent<CharacterPersonalInfoComponent>());
        AddRespawnedCharacterComponents(entity, floor, position);
        entity.TransferComponent(archivedPatient.GetComponent<PerkComponent>());
        entity.TransferComponent(archivedPatient.GetComponent<AnimModelComponent>());
        entity.AddComponent(new BehaviorPatient(entity, position));
        entity.AddComponent(new HospitalizationComponent(entity));
        entity.AddComponent(new StretcherComponent(entity));
        entity.AddComponent(new SlideComponent(entity));

        entity.GetComponent<BehaviorPatient>().RandomizeMedicalCondition(PatientMobility.MOBILE);

        entity.Name = "Patient " + entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
        return entity;
    }

    /// <summary>
    /// Range(0, 100) &gt; 33 holds for 34..99, so about two thirds of visitors are related. Related
    /// visitors may copy race, age, surname and occupation from the patient, and then get a first
    /// name and clothing that match the result. Unrelated visitors keep their random identity and
    /// may only copy the patient's occupation.
    /// </summary>
    public static Entity CreateVisitorForPatient(Entity patient, Floor floor, Vector2i position)
    {
        Entity entity = new Entity(string.Empty, 25u);
        bool related = UnityEngine.Random.Range(0, 100) > 33;
		entity.AddComponent(new CharacterPersonalInfoComponent(entity));
		CharacterPersonalInfo patientInfo = patient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo;
		CharacterPersonalInfo visitorInfo = entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo;

		if (related)
		{
            // The surname is copied only when the genders already match. The partner branch below
            // replaces both gender and surname.
            if(visitorInfo.m_gender == patientInfo.m_gender)
			    visitorInfo.m_lastName = patientInfo.m_lastName;

            // A value of 67..99 gives a sibling, which is about a third of the cases. A value of
            // 34..66 gives a parent for young patients or a child for older and senior patients.
            // Everything else, including 34..66 with a mid-aged patient, falls through to a
            // partner.
            int scenario = UnityEngine.Random.Range(0, 100);
			
			if (scenario > 66)
			{
				//visitor is sibling
				visitorInfo.m_race = patientInfo.m_race;

				visitorInfo.m_ageCategory = patientInfo.m_ageCategory;
				// The upper bound is exclusive, so a sibling is 5 years younger to 4 years older.
				// The sibling shares the patient's age category rather than having it recomputed.
				entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age = patientInfo.m_age + UnityEngine.Random.Range(-5,5);
			}
            else if (scenario > 33 &&
                patientInfo.m_ageCategory == Database.Instance.GetEntry<GameDBAgeCategory>("AGE_YOUNG"))
			{
				//visitor is parent
				visitorInfo.m_race = patientInfo.m_race;

				// A parent is 25 to 34 years older. For example, a patient aged 20 gives a parent
				// aged 45 to 54. The category is then recomputed from that age.
				entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age =
                    patientInfo.m_age + UnityEngine.Random.Range(25, 35);
				visitorInfo.m_ageCategory =
                    CharacterPersonalInfo.GetAgeCategoryForAge(
                        entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age);
			}
            else if(scenario > 33 &&
                (patientInfo.m_ageCategory == Database.Instance.GetEntry<GameDBAgeCategory>("AGE_OLDER") ||
                    patientInfo.m_ageCategory == Database.Instance.GetEntry<GameDBAgeCategory>("AGE_SENIOR")))
			{
				//visitor is child
				visitorInfo.m_race = patientInfo.m_race;

				// A child is 25 to 34 years younger. For example, a patient aged 70 gives a child
				// aged 36 to 45, with the category recomputed.
				entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age =
                    patientInfo.m_age - UnityEngine.Random.Range(25, 35);
				visitorInfo.m_ageCategory =
                    CharacterPersonalInfo.GetAgeCategoryForAge(
                        entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age);
			}
			else
			{
                //visitor is partner
                bool isMale = patientInfo.m_gender == Database.Instance.GetEntry<GameDBGender>("GENDER_MALE");
				// A value of 21..99 shares the race, which is 79 in 100 partners.
				if (UnityEngine.Random.Range(0, 100) > 20)
					visitorInfo.m_race = patientInfo.m_race;

				// Any gender other than male counts as not male here. A male patient's partner is
				// 7 years younger to 1 year older, and any other patient's partner is 2 years
				// younger to 6 years older. Both are floored at 18. For example, a male patient
				// aged 20 gives 13..21, which is clamped to 18..21.
				if (isMale)
                    entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age =
				                    Math.Max(18, patientInfo.m_age + UnityEngine.Random.Range(-7, 2));
				else
                    entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age = 
                        Math.Max(18, patientInfo.m_age + UnityEngine.Random.Range(-2, 7));

                visitorInfo.m_ageCategory =
				                CharacterPersonalInfo.GetAgeCategoryForAge(entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age);

				// Partners always take the opposite of the two genders, and their surname is
				// derived from the patient's surname and gender.
				visitorInfo.m_gender = (isMale) ?
                    Database.Instance.GetEntry<GameDBGender>("GENDER_FEMALE") : Database.Instance.GetEntry<GameDBGender>("GENDER_MALE");

				visitorInfo.m_lastName = (CharacterPersonalInfo.GetOppositeSurname(patientInfo.m_lastName, patientInfo.m_gender.Entry));
			}

			// The first name is redrawn because the gender may have changed. The draw is
			// 1..FIRST_NAME_COUNT, and "D2" pads it to two digits, so a draw of 7 builds
			// "NAME_FIRST_" + gender id + "_07".
			int randomVal = UnityEngine.Random.Range(0, Database.Instance.GetEntry<GameDBTweakableInt>("FIRST_NAME_COUNT").Value) + 1;
            string randomFirstNameKey = "NAME_FIRST_" + visitorInfo.m_gender.Entry.NameLocID + "_" + randomVal.ToString("D2");
			visitorInfo.m_firstName = StringTable.GetInstance().GetLocalizedText(randomFirstNameKey);

            // A retired visitor below 60 takes the first generated occupation instead. This can
            // happen when the age has just been lowered.
            if(visitorInfo.m_occupation.Entry == Database.Instance.GetEntry<GameDBOccupation>("OCCUPATION_RETIRED") &&
               visitorInfo.m_age < 60)
			{
				visitorInfo.m_occupation = CharacterPersonalInfo.GetGeneratedOccupations()[0];
			}

			// Clothing is rechosen last so that it matches the final occupation and gender.
			visitorInfo.m_clothingStyle = CharacterPersonalInfo.RandomizeClothingStyle(visitorInfo.m_occupation.Entry, visitorInfo.m_gender.Entry);
		}
		else
		{
            // Two thirds of unrelated visitors take the patient's occupation, unless the patient
            // is retired.
            bool occupationMatches = UnityEngine.Random.Range(0, 100) > 33;
            if (occupationMatches &&
                patientInfo.m_occupation.Entry != Database.Instance.GetEntry<GameDBOccupation>("OCCUPATION_RETIRED"))
			{
				visitorInfo.m_occupation = patientInfo.m_occupation;
            }
            
        }

        // Components are added only after the personal info is final. BehaviorVisitor receives the
        // patient it is visiting.
        AddDefaultCharacterComponents(entity, floor, position);
        entity.AddComponent(new BehaviorVisitor(entity, patient));
        entity.AddComponent(new PerkComponent(entity));
        entity.GetComponent<CharacterPersonalInfoComponent>().ChooseVoice(true);
        entity.Name = "Visitior " + entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
        return entity;
    }

    /// <summary>
    /// Pedestrians get their label through the Entity constructor. No name is built from personal
    /// info and no voice is chosen here.
    /// </summary>
    public static Entity CreateCharacterPedestrian(Floor floor, Vector2i position)
    {
        Entity entity = new Entity("Pedestrian ", 14u);
        entity.AddComponent(new CharacterPersonalInfoComponent(entity));
        AddDefaultCharacterComponents(entity, floor, position);
        entity.AddComponent(new BehaviorPedestrian(entity));
        entity.AddComponent(new PerkComponent(entity));
        return entity;
    }

    public static Entity CreateCharacterTest(Floor floor, Vector2i position)
    {
        // Each test character gets a name with a unique number, taken from the shared counter.
        Entity entity = new Entity("Test "+sm_patientCount++, (uint)SolrelixTypes.CharacterPatient);
        entity.AddComponent(new CharacterPersonalInfoComponent(entity));
        AddDefaultCharacterComponents(entity, floor, position);
        entity.AddComponent(new StretcherComponent(entity));
        entity.AddComponent(new SlideComponent(entity));
        entity.AddComponent(new BehaviorTest(entity));
        entity.AddComponent(new PerkComponent(entity));
        return entity;
    }

    /// <summary>
    /// Builds only what animation testing needs: the model, grid and walking. It skips the default
    /// set, so there is no speech, mood, sound or procedures.
    /// </summary>
    public static Entity CreateCharacterAnimTest(Floor floor, Vector2i position, string gender)
    {
        Entity entity = new Entity("Anim Test", (uint)SolrelixTypes.CharacterPatient);
        entity.AddComponent(new CharacterPersonalInfoComponent(entity, null, gender));
        entity.AddComponent(new AnimModelComponent(entity));
        entity.AddComponent(new GridComponent(entity));
        entity.AddComponent(new WalkComponent(entity, floor, position));
        entity.AddComponent(new BehaviorAnimTest(entity, position));
        entity.AddComponent(new PerkComponent(entity));
        return entity;
    }

    /// <summary>
    /// Maps a stored type id to a creator that uses its default levels. The department is used only
    /// for doctors and databaseID only for patients. Any type not listed gives null.
    /// </summary>
    public static Entity CreateCharacterByEntityType(GameDBDepartment department, Floor floor, Vector2i position, uint entityType, string databaseID)
    {
        switch ((SolrelixTypes)entityType)
        {
            case SolrelixTypes.CharacterDoctor:
                return CreateCharacterDoctor(department, floor, position);
            case SolrelixTypes.CharacterPatient:
                // A non-empty id names a medical condition. The patient is then mobile and keeps
                // its own insurance company.
                if (!string.IsNullOrEmpty(databaseID))
                {
                    GameDBMedicalCondition medicalCondition = Database.Instance.GetEntry<GameDBMedicalCondition>(databaseID);
                    return CreateCharacterPatient(floor, position, medicalCondition, PatientMobility.MOBILE, null);
                }
                else
                {
                    return CreateCharacterPatient(floor, position, PatientMobility.MOBILE);
                }
            case SolrelixTypes.CharacterNurse:
                return CreateCharacterNurse(floor, position);
            case SolrelixTypes.CharacterJanitor:
                return CreateCharacterJanitor(floor, position);
            case SolrelixTypes.CharacterTestScript:
                return CreateCharacterTest(floor, position);
            default:
                return null;
        }
    }

    /// <summary>
    /// A debug helper that spawns count patients on the ground floor at random spawn points.
    /// Immobile patients need an inpatient department and at least one ambulance, otherwise a
    /// warning is logged and none are spawned.
    /// </summary>
    public static void DebugAddPatients(int count, PatientMobility mobility)
    {
        if (mobility == PatientMobility.IMOBILE)
        {
            if (!Hospital.Instance.HasAnyInpatientDepartment() || AmbulanceManager.Instance.GetAmbulanceCount() == 0)
            {
                Debug.LogWarning("Hospital can't accept immobile patients!");
                return;
            }
        }
        
        for (int i = 0; i < count; ++i)
        {
            Vector2i randomSpawnPosition = MapScriptInterface.Instance.GetRandomSpawnPosition();
            Entity patient = SolrelixEntityFactory.CreateCharacterPatient(Hospital.Instance.GetGroundFloor(), randomSpawnPosition, mobility);
            // Staggers the visit times. For example, i = 3 with a draw of 1 gives the current hour
            // + 4*0.016 = +0.064 hours.
            patient.GetComponent<BehaviorPatient>().m_state.m_fVisitTime = DayTime.Instance.GetDayTimeHours() + (i + UnityEngine.Random.Range(0, 3)) * 0.016f;
            Hospital.Instance.GetGroundFloor().AddCharacter(patient);
            // The floor is set again after the character is added to the floor.
            patient.GetComponent<WalkComponent>().Floor = Hospital.Instance.GetGroundFloor();
            // Registration is done here because the random-condition overload does not register
            // the patient with its insurance company.
            InsuranceCompany comp = InsuranceManager.Instance.GetInsuranceCompany(patient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry);
            comp.AddSpawnedPatient(patient);
        }
    }

    /// <summary>
    /// Resolves the procedure's script class. A built-in type in the Solrelix namespace takes
    /// priority over a mod type with the same name.
    /// </summary>
    public static ProcedureScript InstantiateProcedureScript(GameDBProcedure procedure)
    {
        // A namespace-qualified name without an assembly is searched only in the calling assembly
        // and the core library. If that fails, the mod type table is tried. If neither knows the
        // name, st stays null and Activator.CreateInstance throws ArgumentNullException. The as
        // cast gives null for a type that is not a ProcedureScript.
        Type st = Type.GetType("Solrelix." + procedure.ProcedureScript);


        if (st == null && HospitalMod.sm_modTypes.ContainsKey(procedure.ProcedureScript))
        {
            st = HospitalMod.sm_modTypes[procedure.ProcedureScript];
        }

        ProcedureScript script = Activator.CreateInstance(st) as ProcedureScript;

        ProcedureManager.GetInstance().AddScript(script);
        return script;
    }

    public static ProcedureScript InstantiateProcedureScript(string scriptName, ProcedureScriptPersistentData persistentData = null)
    {
        // Unlike the overload above, this one has no mod-type fallback.
        ProcedureScript script = Activator.CreateInstance(Type.GetType("Solrelix." + scriptName)) as ProcedureScript;

        // A restored script joins the manager only if its saved state has a procedure scene, and
        // the scene is validated first. Without a scene, an error is logged and the script is
        // returned unregistered.
        if (persistentData != null)
        {
            script.m_stateData = persistentData as ProcedureScriptPersistentData;
            if (script.m_stateData.m_procedureScene == null)
            {
                Debug.LogError("No procedure scene for " + scriptName + ", not loaded");
            }
            else
            {
                script.m_stateData.m_procedureScene.Validate();
                ProcedureManager.GetInstance().AddScript(script);
            }
        }
        else
        {
            ProcedureManager.GetInstance().AddScript(script);
        }

        return script;
    }

    public static GlobalScript InstantiateGlobalScript(string scriptName, GlobalScriptPersistentData persistentData = null)
    {
        // A restored script is registered only when it is not idle, while a new one is always
        // registered. The script is returned in both cases.
        GlobalScript script = Activator.CreateInstance(Type.GetType("Solrelix." + scriptName)) as GlobalScript;

        if (persistentData != null)
        {
            script.m_stateData = persistentData;
            if (!script.IsIdle())
            {
                GlobalScriptManager.GetInstance().AddScript(script);
            }
        }
        else
        {
            GlobalScriptManager.GetInstance().AddScript(script);
        }

        return script;
    }

    /// <summary>
    /// Like the name overload, but the script class comes from the event entry. The event and a
    /// variation index are stored on the script's state after registration.
    /// </summary>
    public static GlobalScript InstantiateGlobalScript(GameDBEvent gameDBEvent, bool randomEvent = false,
        GlobalScriptPersistentData persistentData = null)
    {
        GlobalScript script = Activator.CreateInstance(Type.GetType("Solrelix." + gameDBEvent.EventScriptName)) as GlobalScript;

        if (persistentData != null)
        {
            script.m_stateData = persistentData;
            if (!script.IsIdle())
            {
                GlobalScriptManager.GetInstance().AddScript(script);
            }
        }
        else
        {
            GlobalScriptManager.GetInstance().AddScript(script);
        }

        script.m_stateData.m_event = gameDBEvent;

        if (!randomEvent)
        {
            // Picks uniformly among the allowed variants. An empty list would make Range(0, 0)
            // return 0, and the indexer would then throw ArgumentOutOfRangeException.
            List<int> validVariants = TutorialController.Instance.ChooseEventVariants(gameDBEvent);
            script.m_stateData.m_variationIndex = validVariants[UnityEngine.Random.Range(0, validVariants.Count)];
        }
        else
        {
            // Random events reuse the variant that the tutorial controller has already stored.
            script.m_stateData.m_variationIndex = TutorialController.Instance.m_state.m_randomEventVariant;
        }

        return script;
    }

    /// <summary>
    /// With no saved data, a plain Entity is built. Data for a scene object or script gives a new
    /// entity. Data for a singleton manager is handed to that manager, loadedEntity stays null, and
    /// null is returned without registering the entity or restoring components. Data of any
    /// unlisted type also returns null. For tile objects, walking components and floor-index
    /// fix-ups, the floor is passed through.
    /// </summary>
    public static Entity LoadEntity(EntitySave entitySave, Floor floor = null)
    {
        Entity loadedEntity = null;

        if (entitySave.m_persistentData != null)
        {
            if (entitySave.m_persistentData is TileObjectPersistentData)
            {
                loadedEntity = new TileObject(entitySave.m_persistentData as TileObjectPersistentData, floor);
            }
            else if (entitySave.m_persistentData is CompositeObjectPersistentData)
            {
                loadedEntity = new CompositeObject(entitySave.m_persistentData as CompositeObjectPersistentData);
            }
            else if (entitySave.m_persistentData is PrefabInstancePersistentData)
            {
				loadedEntity = new PrefabInstance(entitySave.m_persistentData as PrefabInstancePersistentData);
            }
            else if (entitySave.m_persistentData is RoomPersistentData)
            {
                loadedEntity = new Room(entitySave.m_persistentData as RoomPersistentData);
            }
            else if (entitySave.m_persistentData is DepartmentPersistentData)
            {
                loadedEntity = new Department(entitySave.m_persistentData as DepartmentPersistentData);
            }
            else if (entitySave.m_persistentData is ProcedureScriptPersistentData)
            {
                ProcedureScriptPersistentData persistentData = entitySave.m_persistentData as ProcedureScriptPersistentData;
                // A negative saved employee level is replaced with 5 before the script is rebuilt.
                if (persistentData.m_employeeLevel < 0) persistentData.m_employeeLevel = 5;
                loadedEntity = InstantiateProcedureScript(persistentData.m_scriptName, persistentData);
            }
            else if (entitySave.m_persistentData is LabProcedurePersistentData)
            {
                LabProcedurePersistentData persistentData = entitySave.m_persistentData as LabProcedurePersistentData;
                loadedEntity = new LabProcedure(persistentData);
                // A restored lab procedure is also added to the lab procedure manager, so it is
                // tracked again.
                LabProcedureManager.Instance.AddLabProcedure((LabProcedure)loadedEntity);
            }
            else if (entitySave.m_persistentData is GlobalScriptPersistentData)
            {
                GlobalScriptPersistentData persistentData = entitySave.m_persistentData as GlobalScriptPersistentData;
                loadedEntity = InstantiateGlobalScript(persistentData.m_scriptName, persistentData);
            }
			else if (entitySave.m_persistentData is AmbulancePersistentData)
			{
				loadedEntity = new Ambulance(entitySave.m_persistentData as AmbulancePersistentData);
			}
			else if (entitySave.m_persistentData is DayTimePersistentData)
			{
				DayTime.Instance.SetPersistentData(entitySave.m_persistentData as DayTimePersistentData);
                // The autosave is reset right after the restored clock state is applied.
                DayTime.Instance.ResetAutosave();
			}
			else if (entitySave.m_persistentData is HospitalPersistentData)
			{
				Hospital.Instance.SetPersistentData(entitySave.m_persistentData as HospitalPersistentData);
			}
			else if (entitySave.m_persistentData is InsuranceManagerPersistentData)
			{
				InsuranceManager.Instance.SetPersistentData(entitySave.m_persistentData as InsuranceManagerPersistentData);
			}
			else if (entitySave.m_persistentData is NotificationManagerPersistentData)
			{
				NotificationManager.GetInstance().SetPersistentData(entitySave.m_persistentData as NotificationManagerPersistentData);
			}
			else if (entitySave.m_persistentData is BookmarkedCharacterManagerPersistentData)
			{
				BookmarkedCharacterManager.Instance.SetPersistentData(entitySave.m_persistentData as BookmarkedCharacterManagerPersistentData);
			}
			else if (entitySave.m_persistentData is PrefabInstancePersistentData)
			{
				loadedEntity = new PrefabInstance(entitySave.m_persistentData as PrefabInstancePersistentData);
			}
			else if (entitySave.m_persistentData is DoorPersistentData)
			{
				loadedEntity = new Door(entitySave.m_persistentData as DoorPersistentData);
			}
            else if (entitySave.m_persistentData is TutorialControllerPersistentData)
            {
                TutorialController.Instance.SetPersistentData(entitySave.m_persistentData as TutorialControllerPersistentData);
            }
            else if (entitySave.m_persistentData is WorldEventManagerPersistentData)
            {
                WorldEventManager.Instance.SetPersistentData(entitySave.m_persistentData as WorldEventManagerPersistentData);
            }
            else if (entitySave.m_persistentData is AmbulanceManagerPersistentData)
            {
                AmbulanceManager.Instance.SetPersistentData(entitySave.m_persistentData as AmbulanceManagerPersistentData);
            }

        }
        else
        {
            loadedEntity = new Entity();
        }

        if (loadedEntity != null)
        {
			// Restores the saved name and id before any component is attached.
			loadedEntity.Register(entitySave.m_name, entitySave.m_entityID);

            // Rebuilds components in their saved order, matching each one by its runtime type.
            // Entries of any other type are skipped without a message.
            foreach (object component in entitySave.m_entityComponentData)
            {
                if (component is GridComponentPersistentData)
                {
                    loadedEntity.AddComponent(new GridComponent(loadedEntity, component as GridComponentPersistentData));
                }
                else if (component is WalkComponentPersistentData)
                {
                    // The walking component gets the floor passed to LoadEntity, which may be
                    // null.
                    loadedEntity.AddComponent(new WalkComponent(loadedEntity, floor, component as WalkComponentPersistentData));
                }
                else if (component is AnimModelComponentPersistentData)
                {
                    loadedEntity.AddComponent(new AnimModelComponent(loadedEntity, component as AnimModelComponentPersistentData));
                }
                else if (component is UseComponentPersistentData)
                {
                    loadedEntity.AddComponent(new UseComponent(loadedEntity, component as UseComponentPersistentData));
                }
                else if (component is BehaviorPatientStateData)
                {
                    loadedEntity.AddComponent(new BehaviorPatient(loadedEntity, component as BehaviorPatientStateData));
                }
                else if (component is BehaviorDoctorPrototypeData)
                {
                    loadedEntity.AddComponent(new BehaviorDoctor(loadedEntity, component as BehaviorDoctorPrototypeData));
                }
                else if (component is BehaviorNursePrototypeData)
                {
                    loadedEntity.AddComponent(new BehaviorNurse(loadedEntity, component as BehaviorNursePrototypeData));
                }
                else if (component is BehaviorJanitorStateData)
                {
                    loadedEntity.AddComponent(new BehaviorJanitor(loadedEntity, component as BehaviorJanitorStateData));
                }
                else if (component is BehaviorPedestrianPersistentData)
                {
                    loadedEntity.AddComponent(new BehaviorPedestrian(loadedEntity, component as BehaviorPedestrianPersistentData));
                }
                else if (component is BehaviorLabSpecialistData)
                {
                    loadedEntity.AddComponent(new BehaviorLabSpecialist(loadedEntity, component as BehaviorLabSpecialistData));
                }
                else if (component is BehaviorParamedicPersistentData)
                {
                    loadedEntity.AddComponent(new BehaviorParamedic(loadedEntity, component as BehaviorParamedicPersistentData));
                }
                else if (component is BehaviorTestPersistentData)
                {
                    loadedEntity.AddComponent(new BehaviorTest(loadedEntity, component as BehaviorTestPersistentData));
                }
                else if (component is BehaviorVisitorPersistentData)
                {
                    loadedEntity.AddComponent(new BehaviorVisitor(loadedEntity, component as BehaviorVisitorPersistentData));
                }
                else if (component is CharacterPersonalInfo)
                {
                    loadedEntity.AddComponent(new CharacterPersonalInfoComponent(loadedEntity, component as CharacterPersonalInfo));
                }
                else if (component is ProcedureComponentPersistentData)
                {
                    loadedEntity.AddComponent(new ProcedureComponent(loadedEntity, component as ProcedureComponentPersistentData));
                }
                else if (component is SpeechComponentPersistentData)
                {
                    loadedEntity.AddComponent(new SpeechComponent(loadedEntity, component as SpeechComponentPersistentData));
                }
                else if (component is Mood)
                {
                    loadedEntity.AddComponent(new MoodComponent(loadedEntity, component as Mood));
                }
                else if (component is EmployeeComponentPersistentData)
                {
                    loadedEntity.AddComponent(new EmployeeComponent(loadedEntity, component as EmployeeComponentPersistentData));
                }
                else if (component is AnimatedObjectComponentPersistentData)
                {
                    loadedEntity.AddComponent(new AnimatedObjectComponent(loadedEntity, component as AnimatedObjectComponentPersistentData));
                }
                else if (component is PerkSet)
                {
                    loadedEntity.AddComponent(new PerkComponent(loadedEntity, component as PerkSet));
                }
                else if (component is PropComponentPersistentData)
                {
                    loadedEntity.AddComponent(new PropComponent(loadedEntity, component as PropComponentPersistentData));
                }
                else if (component is ArchivedPatientComponentPersistentData)
                {
                    loadedEntity.AddComponent(new ArchivedPatientComponent(loadedEntity, component as ArchivedPatientComponentPersistentData));
                }
				else if (component is HospitalizationComponentPersistentData)
				{
					loadedEntity.AddComponent(new HospitalizationComponent(loadedEntity, component as HospitalizationComponentPersistentData));
				}
				else if (component is StretcherComponentPersistentData)
				{
					loadedEntity.AddComponent(new StretcherComponent(loadedEntity, component as StretcherComponentPersistentData));
				}
                else if (component is SlideComponentPersistentData) {
                    loadedEntity.AddComponent(new SlideComponent(loadedEntity, component as SlideComponentPersistentData));
                }
            }

            // Runs after every saved component is attached, so that it can tell which ones are
            // still missing.
            MakeCompatible(loadedEntity, floor);
        }

        return loadedEntity;
    }

    /// <summary>
    /// Brings loaded entities up to the current shape. Rooms, tile objects and doors take their
    /// floor index from floor, so loading these types needs a non-null floor. Tile objects gain any
    /// missing animated-object or grid component. Entities with a Behavior gain perks, props and
    /// sound. Patients and employees get needs, perks, hospitalization, stretcher, slide and skill
    /// sets repaired as needed.
    /// </summary>
    private static void MakeCompatible(Entity loadedEntity, Floor floor)
    {
		//Fix up any changes we've made
		if (loadedEntity is Room)
        {
			((Room)loadedEntity).m_roomPersistentData.m_floorIndex = floor.m_floorIndex;
        }

		if (loadedEntity is TileObject)
		{
			var to = (TileObject)loadedEntity;
			to.m_state.m_floorIndex = floor.m_floorIndex;

			// version 15-11 does not have anim comp!
			if (loadedEntity.GetComponent<AnimatedObjectComponent>() == null)
			{
				loadedEntity.AddComponent(new AnimatedObjectComponent(loadedEntity));
			}

			var grid = loadedEntity.GetComponent<GridComponent>();
			if (grid == null)
			{


				loadedEntity.LogWarning("Loading object with missing grid component at " + to.m_state.m_position +
										" floor " + to.GetFloorIndex());

				loadedEntity.AddComponent(new GridComponent(loadedEntity));
			}
		}

		if (loadedEntity is Door)
		{
			((Door)loadedEntity).m_state.m_floorIndex = floor.m_floorIndex;
		}

        // These three steps give every entity with a Behavior a PerkComponent, a PropComponent and
        // a SoundSourceComponent. The later perk steps rely on this.
        if (loadedEntity.GetComponent<Behavior>() != null && loadedEntity.GetComponent<PerkComponent>() == null)
        {
            loadedEntity.AddComponent(new PerkComponent(loadedEntity));
        }

        if (loadedEntity.GetComponent<Behavior>() != null && loadedEntity.GetComponent<PropComponent>() == null)
		{
            loadedEntity.AddComponent(new PropComponent(loadedEntity));
        }

		if (loadedEntity.GetComponent<Behavior>() != null && loadedEntity.GetComponent<SoundSourceComponent>() == null)
		{
			loadedEntity.AddComponent(new SoundSourceComponent(loadedEntity, SoundPositioning.Isometric));
		}

        if (loadedEntity.GetComponent<EmployeeComponent>() != null)
        {
            loadedEntity.GetComponent<EmployeeComponent>().FixCompatibility();
        }

        // A patient with fewer than 5 needs gets the full patient set rebuilt. This step expects a
        // MoodComponent to be present.
        if (loadedEntity.GetComponent<BehaviorPatient>() != null && loadedEntity.GetComponent<MoodComponent>().m_state.m_needs.Count < 5)
        {
            loadedEntity.GetComponent<MoodComponent>().m_state.m_needs = NeedsFactory.CreatePatientNeeds();
        }

        // An empty perk list is replaced with a freshly created patient perk set. Every patient's
        // perks are then revealed by the next step.
        if (loadedEntity.GetComponent<BehaviorPatient>() != null && loadedEntity.GetComponent<PerkComponent>().m_perkSet.m_perks.Count == 0)
        {
            loadedEntity.GetComponent<PerkComponent>().m_perkSet = PerkSet.DEMO_CreatePatientPerkSet();
        }

        if (loadedEntity.GetComponent<BehaviorPatient>() != null)
        {
            loadedEntity.GetComponent<PerkComponent>().RevealAllPerks(false);
        }

		if (loadedEntity.GetComponent<BehaviorPatient>() != null && loadedEntity.GetComponent<HospitalizationComponent>() == null)
		{
			loadedEntity.AddComponent(new HospitalizationComponent(loadedEntity));
		}

		// A missing patient hunger need or staff hunger need rebuilds the whole need list for that
		// kind of character.
		if (loadedEntity.GetComponent<BehaviorPatient>() != null && loadedEntity.GetComponent<MoodComponent>().GetNeed("NEED_HUNGER_PATIENT") == null)
		{
			loadedEntity.GetComponent<MoodComponent>().m_state.m_needs = NeedsFactory.CreatePatientNeeds();
		}

		if (loadedEntity.GetComponent<EmployeeComponent>() != null && loadedEntity.GetComponent<MoodComponent>().GetNeed("NEED_HUNGER_STAFF") == null)
		{
			loadedEntity.GetComponent<MoodComponent>().m_state.m_needs = NeedsFactory.CreateEmployeeNeeds();
		}

		if (loadedEntity.GetComponent<BehaviorPatient>() != null && loadedEntity.GetComponent<StretcherComponent>() == null)
		{
			loadedEntity.AddComponent(new StretcherComponent(loadedEntity));
		}

		if (loadedEntity.GetComponent<BehaviorPatient>() != null && loadedEntity.GetComponent<SlideComponent>() == null) {
			loadedEntity.AddComponent(new SlideComponent(loadedEntity));
		}

        // The voice is chosen again on every load, with true for patients and false for other
        // characters. This expects personal info to be present.
        if (loadedEntity.GetComponent<Behavior>() != null) {
            loadedEntity.GetComponent<CharacterPersonalInfoComponent>().ChooseVoice(loadedEntity.GetComponent<BehaviorPatient>() != null);
        }

        // A janitor whose first qualification is null gets a new janitor skill set built from its
        // saved level, and the event is logged as an error.
        if (loadedEntity.GetComponent<BehaviorJanitor>() != null && loadedEntity.GetComponent<EmployeeComponent>().m_state.m_skillSet.m_qualifications[0] == null) {
            loadedEntity.GetComponent<EmployeeComponent>().m_state.m_skillSet = SkillSet.DEBUG_CreateJanitorSkillSet(
                loadedEntity.GetComponent<EmployeeComponent>().m_state.m_level, null);

            loadedEntity.LogError("Character had a null qualification, regenerated skill set!");
        }
	}
}
}
