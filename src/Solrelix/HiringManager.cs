/*
 * Keeps a pool of generated job candidates for every hospital department and staff type, tops each
 * pool up to a configured size, places a chosen candidate into the hospital, and saves and
 * restores the pools. One shared instance owns the map from department to AvailableCharacters.
 * Reset builds that map with one empty pool for each department in the database, and
 * GenerateAvailableCharacters fills the lists. Hire takes the entity stored in HiredCharacter,
 * puts it on a floor, removes it from its pool and refills that list. CreateEntityListSave tags
 * and serializes every pooled entity, and Load rebuilds the pools from such a list after calling
 * Reset.
 */
using GLib;
using System;
using UnityEngine;

namespace Solrelix
{

/// <summary>
/// Holds the candidate entities while they sit in a pool. DestroyAvailableCharacters releases their
/// portraits and destroys the entities. Hire instead hands one entity over to a floor and takes it
/// out of its pool.
/// </summary>
public class HiringManager
{
	// the character that is going to hired upon double click

	private Entity m_hiredCharacter = null;

	// characters that can be hired

	public FakeMap<GameDBPointer<GameDBDepartment>, AvailableCharacters> m_availableCharacters = null; // starter value created in constructor

	public EntityIDPointer<TileObject /* workspace (desk) */> m_workspace = null;

	// shift for which we hire the selected character

	public Shift m_shift = Shift.DAY;

	/// <summary>
	/// Built by the static initializer, so the constructor's Reset reads Database.Instance at that
	/// moment. The map gets keys only for the departments returned then.
	/// </summary>
	private static readonly HiringManager sm_instance = new HiringManager();

	/// <summary>
	/// Private, so sm_instance is the only instance.
	/// </summary>
	private HiringManager()
	{
		// m_availableCharacters is still null here, so Reset skips its destroy step and only
		// builds the empty per-department pools.
		Reset();
	}

	public static HiringManager Instance
	{
		// Returns the same object on every call.
		get { return sm_instance; }
	}

	/// <summary>
	/// Destroys every pooled candidate of each database department, with its portrait, and replaces
	/// the map with fresh empty pools. The pools stay empty until GenerateAllAvailableCharacters,
	/// OnDayStart or Load fills them.
	/// </summary>
	public void Reset() {

		// destroy characters for available hiring

		foreach (GameDBDepartment gameDBDepartment in Database.Instance.GetEntries<GameDBDepartment>()) {

			// The null test covers the first call from the constructor. ContainsKey covers a
			// department that is in the database but has no pool in the current map.
			if (m_availableCharacters != null && m_availableCharacters.ContainsKey(gameDBDepartment)) {
				// CharacterLast is passed only because a type is required. With forceAllcharacters
				// true the type is ignored and every list of the pool is emptied.
				DestroyAvailableCharacters(m_availableCharacters[gameDBDepartment], SolrelixTypes.CharacterLast, true);
			}

		}

		// create characters for available hiring

		m_availableCharacters = new FakeMap<GameDBPointer<GameDBDepartment>, AvailableCharacters>();

		// A new map is built rather than the old one cleared, so the key set always matches the
		// departments the database returns at this moment.
		foreach (GameDBDepartment gameDBDepartment in Database.Instance.GetEntries<GameDBDepartment>()) {
			// Each department starts with a pool whose lists are all empty.
			m_availableCharacters.Put(gameDBDepartment, new AvailableCharacters());
		}

	}

	/// <summary>
	/// Fills every department's pool, for every staff type, up to the configured size. It uses the
	/// indexer without a ContainsKey test, so it expects Reset to have made a pool for each
	/// department first.
	/// </summary>
	public void GenerateAllAvailableCharacters() {
		
		// create characters for available hiring

		foreach (GameDBDepartment gameDBDepartment in Database.Instance.GetEntries<GameDBDepartment>()) {
			// forceAllcharacters is true, so the CharacterLast argument has no effect and all type
			// blocks run, subject to the department flags.
			GenerateAvailableCharacters(m_availableCharacters[gameDBDepartment], gameDBDepartment, SolrelixTypes.CharacterLast, true);
		}

	}

	/// <summary>
	/// Tops up one department's pool. For each type picked by characterType, or for every type when
	/// forceAllcharacters is true, it creates candidates until that list holds
	/// numberOfCharactersForHire entries. Existing candidates are kept, so a second call with
	/// nothing removed creates nothing. Which types a department gets depends on its flags: doctor
	/// types need SecondDoctorSpecializations, nurse types and neurologists need NoDiagnoses false,
	/// and pharmacologists and vendor and manager janitors need NoSpecificStaffRequired.
	/// </summary>
	public void GenerateAvailableCharacters(AvailableCharacters availableCharacters, GameDBDepartment gameDBDepartment, SolrelixTypes characterType, bool forceAllcharacters = false) {

		// Read on every call, so a changed setting applies at the next top-up. A lower value never
		// trims a list that is already longer.
		int numberOfCharactersForHire = SettingsManager.Instance.m_gameSettings.m_numberOfCharactersForHire;

		// Guards all five doctor types. The anesthesiologist and advanced-diagnosis branches index
		// into this array, so a null or empty array skips the whole block instead of reaching
		// them.
		if (gameDBDepartment.SecondDoctorSpecializations != null && gameDBDepartment.SecondDoctorSpecializations.Length > 0) {

			// Every type block follows the same order: create the entity, stamp the hire fields on
			// EmployeeComponent, add it to the list, create its portrait slot, then set
			// m_employeeType.
			if (forceAllcharacters || characterType == SolrelixTypes.CharacterDoctor) {
				// The loop starts at the current count, so it creates only the shortfall. With a
				// target of 5 and 3 doctors already listed, i runs 3 and 4 and two doctors are
				// made. A count at or above the target creates none.
				for (int i = availableCharacters.m_availableNormalDoctors.Count; i < numberOfCharactersForHire; i++) {
					// 4*3/2 is integer arithmetic and evaluates to 6. Every doctor type passes
					// this same expression.
					var doc = SolrelixEntityFactory.CreateCharacterDoctor(gameDBDepartment, null, Vector2i.ZERO_VECTOR, 2, 4*3/2, null, null);
					// Records the department this candidate was generated for. Hire uses it to
					// find the pool to remove from and refill, and Load uses it to put a saved
					// candidate back into the right pool.
					doc.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
					// Copies the level the factory produced into m_hiredLevel at generation time.
					doc.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = doc.GetComponent<EmployeeComponent>().m_state.m_level;
					// A fresh value is drawn for each candidate. UnityEngine.Random.Range with
					// float arguments can return both 0 and 1.
					doc.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
					availableCharacters.m_availableNormalDoctors.Add(doc);
					// Each candidate gets a portrait slot when it is created.
					// DestroyAvailableCharacters checks GetSlot before releasing it, and Load
					// creates the slot again for loaded candidates.
					PortraitManager.Instance.CreatePortraitSlot(doc);
					// The tag matches the list the entity was just added to. Hire refills by this
					// tag, and CreateEntityListSave and Load use it to route candidates.
					doc.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterDoctor;
				}
			}

			if (forceAllcharacters || characterType == SolrelixTypes.CharacterDoctorWithInterns) {
				for (int i = availableCharacters.m_availableDoctorsWithInterns.Count; i < numberOfCharactersForHire; i++) {
					// Math.Max keeps this argument at 1 or more: a MinDoctorLevel of 0 gives 1,
					// and one of 3 gives 3.
					var doc = SolrelixEntityFactory.CreateCharacterDoctor(gameDBDepartment, null, Vector2i.ZERO_VECTOR, Math.Max(1,gameDBDepartment.MinDoctorLevel), 4*3/2, null, null);
					doc.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
					doc.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = doc.GetComponent<EmployeeComponent>().m_state.m_level;
					doc.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
					availableCharacters.m_availableDoctorsWithInterns.Add(doc);
					PortraitManager.Instance.CreatePortraitSlot(doc);
					doc.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterDoctorWithInterns;
				}
			}

			if (forceAllcharacters || characterType == SolrelixTypes.CharacterSurgeon) {
				// No surgeons are generated for the emergency department or for departments
				// flagged HospitalizationWithoutSurgeons, so that list stays empty there.
				if (gameDBDepartment != Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY") &&
					!gameDBDepartment.HospitalizationWithoutSurgeons) {
					for (int i = availableCharacters.m_availableSurgeons.Count; i < numberOfCharactersForHire; i++) {
						// Surgeons take their specialization from SurgerySpecialization, not from
						// SecondDoctorSpecializations.
						var doc = SolrelixEntityFactory.CreateCharacterDoctor(gameDBDepartment, null, Vector2i.ZERO_VECTOR, 4, 4 * 3 / 2, gameDBDepartment.SurgerySpecialization, null);
						doc.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
						doc.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = doc.GetComponent<EmployeeComponent>().m_state.m_level;
						doc.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
						availableCharacters.m_availableSurgeons.Add(doc);
						PortraitManager.Instance.CreatePortraitSlot(doc);
						doc.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterSurgeon;
					}
				}
			}

			if (forceAllcharacters || characterType == SolrelixTypes.CharacterAnesteziologist) {

				// Picks the SecondDoctorSpecializations entry that anesthesiologists get. It is
				// index 1 by default and index 2 when the department also has surgeons, using the
				// same test as the surgeon block.
				int anestOrAdvDiagIdx = 1;
				if (gameDBDepartment != Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY") &&
					!gameDBDepartment.HospitalizationWithoutSurgeons) {
					// Reached for every department except emergency and those without surgeons.
					anestOrAdvDiagIdx = 2;
				}

				for (int i = availableCharacters.m_availableAnesteziologists.Count; i < numberOfCharactersForHire; i++) {
					// The array needs at least two entries, or three when anestOrAdvDiagIdx is 2.
					// A shorter array throws IndexOutOfRangeException here.
					var doc = SolrelixEntityFactory.CreateCharacterDoctor(gameDBDepartment, null, Vector2i.ZERO_VECTOR, 4, 4 * 3 / 2, gameDBDepartment.SecondDoctorSpecializations[anestOrAdvDiagIdx].Entry, null);
					doc.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
					doc.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = doc.GetComponent<EmployeeComponent>().m_state.m_level;
					doc.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
					availableCharacters.m_availableAnesteziologists.Add(doc);
					PortraitManager.Instance.CreatePortraitSlot(doc);
					doc.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterAnesteziologist;
				}
			}

			if (forceAllcharacters || characterType == SolrelixTypes.CharacterAdvancedDiagnoses) {
				for (int i = availableCharacters.m_availableAdvancedDiagnoses.Count; i < numberOfCharactersForHire; i++) {
					// Advanced-diagnosis doctors always take index 0 of
					// SecondDoctorSpecializations, whatever the department's surgeon flags.
					var doc = SolrelixEntityFactory.CreateCharacterDoctor(gameDBDepartment, null, Vector2i.ZERO_VECTOR, 4, 4 * 3 / 2, gameDBDepartment.SecondDoctorSpecializations[0].Entry, null);
					doc.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
					doc.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = doc.GetComponent<EmployeeComponent>().m_state.m_level;
					doc.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
					availableCharacters.m_availableAdvancedDiagnoses.Add(doc);
					PortraitManager.Instance.CreatePortraitSlot(doc);
					doc.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterAdvancedDiagnoses;
				}
			}
		}

		// Nurse types are generated only for departments whose NoDiagnoses flag is false.
		// Neurologists use the same test further down.
		if (!gameDBDepartment.NoDiagnoses) {

			if (forceAllcharacters || characterType == SolrelixTypes.CharacterNurse) {
				for (int i = availableCharacters.m_availableNormalNurses.Count; i < numberOfCharactersForHire; i++) {
					// Nurses are created without a department argument, unlike doctors and lab
					// specialists. Their only link to the department is the m_hiredForDepartment
					// value set next.
					var nurse = SolrelixEntityFactory.CreateCharacterNurse(null, Vector2i.ZERO_VECTOR, 1, 4, null, null);
					nurse.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
					nurse.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = nurse.GetComponent<EmployeeComponent>().m_state.m_level;
					nurse.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
					availableCharacters.m_availableNormalNurses.Add(nurse);
					PortraitManager.Instance.CreatePortraitSlot(nurse);
					nurse.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterNurse;
				}
			}

			// Receptionists differ from plain nurses only in the skill passed to the factory, the
			// list and the type tag.
			if (forceAllcharacters || characterType == SolrelixTypes.CharacterReceptionist) {
				for (int i = availableCharacters.m_availableReceptionists.Count; i < numberOfCharactersForHire; i++) {
					// The skill is looked up by key once for every candidate created.
					var nurse = SolrelixEntityFactory.CreateCharacterNurse(null, Vector2i.ZERO_VECTOR, 2, 4, Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_RECEPTIONIST"), null);
					nurse.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
					nurse.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = nurse.GetComponent<EmployeeComponent>().m_state.m_level;
					nurse.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
					availableCharacters.m_availableReceptionists.Add(nurse);
					PortraitManager.Instance.CreatePortraitSlot(nurse);
					nurse.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterReceptionist;
				}
			}

			// Surgery nurses are generated wherever NoDiagnoses is false. They do not depend on
			// the surgeon conditions used for doctors.
			if (forceAllcharacters || characterType == SolrelixTypes.CharacterSurgeryNurse) {
				for (int i = availableCharacters.m_availableSurgeryNurses.Count; i < numberOfCharactersForHire; i++) {
					var nurse = SolrelixEntityFactory.CreateCharacterNurse(null, Vector2i.ZERO_VECTOR, 2, 4, Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_MEDICAL_SURGERY"), null);
					nurse.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
					nurse.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = nurse.GetComponent<EmployeeComponent>().m_state.m_level;
					nurse.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
					availableCharacters.m_availableSurgeryNurses.Add(nurse);
					PortraitManager.Instance.CreatePortraitSlot(nurse);
					nurse.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterSurgeryNurse;
				}
			}

			if (forceAllcharacters || characterType == SolrelixTypes.CharacterSpecialistNurse) {
				for (int i = availableCharacters.m_availableSpecialistNurses.Count; i < numberOfCharactersForHire; i++) {
					var nurse = SolrelixEntityFactory.CreateCharacterNurse(null, Vector2i.ZERO_VECTOR, 2, 4, Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_CLINICAL_SPECIALIST"), null);
					nurse.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
					nurse.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = nurse.GetComponent<EmployeeComponent>().m_state.m_level;
					nurse.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
					availableCharacters.m_availableSpecialistNurses.Add(nurse);
					PortraitManager.Instance.CreatePortraitSlot(nurse);
					nurse.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterSpecialistNurse;
				}
			}

		}

		// Technologists, advanced biochemists, radiologists, USG technologists, cardiologists and
		// plain janitors have no department flag test, so every department gets them.
		if (forceAllcharacters || characterType == SolrelixTypes.CharacterTechnologist) {
			for (int i = availableCharacters.m_availableTechnologists.Count; i < numberOfCharactersForHire; i++) {
				// Lab specialists receive the department as an argument, as doctors do.
				var labEmployee = SolrelixEntityFactory.CreateCharacterLabSpecialist(gameDBDepartment, null, Vector2i.ZERO_VECTOR, 1, 4, null, null);
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = labEmployee.GetComponent<EmployeeComponent>().m_state.m_level;
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
				availableCharacters.m_availableTechnologists.Add(labEmployee);
				PortraitManager.Instance.CreatePortraitSlot(labEmployee);
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterTechnologist;
			}
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterAdvancedBiochemist) {
			for (int i = availableCharacters.m_availableAdvancedBiochemists.Count; i < numberOfCharactersForHire; i++) {
				var labEmployee = SolrelixEntityFactory.CreateCharacterLabSpecialist(gameDBDepartment, null, Vector2i.ZERO_VECTOR, 2, 4, Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY"), null);
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = labEmployee.GetComponent<EmployeeComponent>().m_state.m_level;
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
				availableCharacters.m_availableAdvancedBiochemists.Add(labEmployee);
				PortraitManager.Instance.CreatePortraitSlot(labEmployee);
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterAdvancedBiochemist;
			}
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterRadiolog) {
			for (int i = availableCharacters.m_availableRadiologists.Count; i < numberOfCharactersForHire; i++) {
				var labEmployee = SolrelixEntityFactory.CreateCharacterLabSpecialist(gameDBDepartment, null, Vector2i.ZERO_VECTOR, 2, 4, Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_RADIOLOGY"), null);
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = labEmployee.GetComponent<EmployeeComponent>().m_state.m_level;
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
				availableCharacters.m_availableRadiologists.Add(labEmployee);
				PortraitManager.Instance.CreatePortraitSlot(labEmployee);
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterRadiolog;
			}
		}

		// Pharmacologists and vendor and manager janitors exist only in departments with
		// NoSpecificStaffRequired set. Other departments keep these lists empty.
		if (gameDBDepartment.NoSpecificStaffRequired) {
			if (forceAllcharacters || characterType == SolrelixTypes.CharacterPharmacologist) {
				for (int i = availableCharacters.m_availablePharmacologists.Count; i < numberOfCharactersForHire; i++) {
					var labEmployee = SolrelixEntityFactory.CreateCharacterLabSpecialist(gameDBDepartment, null, Vector2i.ZERO_VECTOR, 2, 4, Database.Instance.GetEntry<GameDBSkill>("DLC_SKILL_LAB_SPECIALIST_SPEC_PHARMACOLOGY"), null);
					labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
					labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = labEmployee.GetComponent<EmployeeComponent>().m_state.m_level;
					labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
					availableCharacters.m_availablePharmacologists.Add(labEmployee);
					PortraitManager.Instance.CreatePortraitSlot(labEmployee);
					labEmployee.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterPharmacologist;
				}
			}

			if (forceAllcharacters || characterType == SolrelixTypes.CharacterVendorJanitor) {
				for (int i = availableCharacters.m_availableVendorJanitors.Count; i < numberOfCharactersForHire; i++) {
					// Janitors are created without a department argument, as nurses are. The
					// department link comes only from m_hiredForDepartment.
					var janitor = SolrelixEntityFactory.CreateCharacterJanitor(null, Vector2i.ZERO_VECTOR, 2, 4, Database.Instance.GetEntry<GameDBSkill>("DLC_SKILL_JANITOR_SPEC_VENDOR"), null);
					janitor.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
					janitor.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = janitor.GetComponent<EmployeeComponent>().m_state.m_level;
					janitor.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
					availableCharacters.m_availableVendorJanitors.Add(janitor);
					PortraitManager.Instance.CreatePortraitSlot(janitor);
					janitor.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterVendorJanitor;
				}
			}

			if (forceAllcharacters || characterType == SolrelixTypes.CharacterManagerJanitor) {
				for (int i = availableCharacters.m_availableManagerJanitors.Count; i < numberOfCharactersForHire; i++) {
					var janitor = SolrelixEntityFactory.CreateCharacterJanitor(null, Vector2i.ZERO_VECTOR, 2, 4, Database.Instance.GetEntry<GameDBSkill>("DLC_SKILL_JANITOR_SPEC_MANAGER"), null);
					janitor.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
					janitor.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = janitor.GetComponent<EmployeeComponent>().m_state.m_level;
					janitor.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
					availableCharacters.m_availableManagerJanitors.Add(janitor);
					PortraitManager.Instance.CreatePortraitSlot(janitor);
					janitor.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterManagerJanitor;
				}
			}
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterUSGTechnologist) {
			for (int i = availableCharacters.m_availableUSGTechnologists.Count; i < numberOfCharactersForHire; i++) {
				var labEmployee = SolrelixEntityFactory.CreateCharacterLabSpecialist(gameDBDepartment, null, Vector2i.ZERO_VECTOR, 2, 4, Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_USG"), null);
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = labEmployee.GetComponent<EmployeeComponent>().m_state.m_level;
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
				availableCharacters.m_availableUSGTechnologists.Add(labEmployee);
				PortraitManager.Instance.CreatePortraitSlot(labEmployee);
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterUSGTechnologist;
			}
		}

		// Here the type test sits outside the NoDiagnoses test, the reverse of the nurse block's
		// nesting. Which neurologists get created is the same either way.
		if (forceAllcharacters || characterType == SolrelixTypes.CharacterNeurolog) {
			if (!gameDBDepartment.NoDiagnoses) {
				for (int i = availableCharacters.m_availableNeurologists.Count; i < numberOfCharactersForHire; i++) {
					var labEmployee = SolrelixEntityFactory.CreateCharacterLabSpecialist(gameDBDepartment, null, Vector2i.ZERO_VECTOR, 2, 4, Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_NEUROLOGY"), null);
					labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
					labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = labEmployee.GetComponent<EmployeeComponent>().m_state.m_level;
					labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
					availableCharacters.m_availableNeurologists.Add(labEmployee);
					PortraitManager.Instance.CreatePortraitSlot(labEmployee);
					labEmployee.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterNeurolog;
				}
			}
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterCardiolog) {
			for (int i = availableCharacters.m_availableCardiologists.Count; i < numberOfCharactersForHire; i++) {
				var labEmployee = SolrelixEntityFactory.CreateCharacterLabSpecialist(gameDBDepartment, null, Vector2i.ZERO_VECTOR, 2, 4, Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_CARDIOLOGY"), null);
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = labEmployee.GetComponent<EmployeeComponent>().m_state.m_level;
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
				availableCharacters.m_availableCardiologists.Add(labEmployee);
				PortraitManager.Instance.CreatePortraitSlot(labEmployee);
				labEmployee.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterCardiolog;
			}
		}

		// Plain janitors come last and use no specialization skill.
		if (forceAllcharacters || characterType == SolrelixTypes.CharacterJanitor) {
			for (int i = availableCharacters.m_availableNormalJanitors.Count; i < numberOfCharactersForHire; i++) {
				var janitor = SolrelixEntityFactory.CreateCharacterJanitor(null, Vector2i.ZERO_VECTOR, 1, 4, null, null);
				janitor.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
				janitor.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = janitor.GetComponent<EmployeeComponent>().m_state.m_level;
				janitor.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
				availableCharacters.m_availableNormalJanitors.Add(janitor);
				PortraitManager.Instance.CreatePortraitSlot(janitor);
				janitor.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterJanitor;
			}
		}

	}

	/// <summary>
	/// Releases the candidates of the selected types from one pool. Each entity has its portrait
	/// geometry destroyed if it still has a slot, then the entity is destroyed, and the list is
	/// cleared afterwards. There are no department flag tests, so a type the department never
	/// generates just finds an empty list.
	/// </summary>
	public void DestroyAvailableCharacters(AvailableCharacters availableCharacters, SolrelixTypes characterType, bool forceAllcharacters = false) {

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterDoctor) {
			foreach (Entity entity in availableCharacters.m_availableNormalDoctors) {
				// Only candidates that still have a portrait slot have geometry to release.
				if (PortraitManager.Instance.GetSlot(entity) != null)
				{
					PortraitManager.Instance.DestroyPortraitGeometry(entity);
				}

				// The entity is destroyed whether or not it had a portrait.
				entity.Destroy();
			}

			// The list is cleared after the loop instead of removing items one by one, because
			// changing a List while a foreach runs over it throws.
			availableCharacters.m_availableNormalDoctors.Clear();
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterDoctorWithInterns) {
			foreach (Entity entity in availableCharacters.m_availableDoctorsWithInterns) {
				if (PortraitManager.Instance.GetSlot(entity) != null)
				{
					PortraitManager.Instance.DestroyPortraitGeometry(entity);
				}

				entity.Destroy();
			}

			availableCharacters.m_availableDoctorsWithInterns.Clear();
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterSurgeon) {
			foreach (Entity entity in availableCharacters.m_availableSurgeons) {
				if (PortraitManager.Instance.GetSlot(entity) != null)
				{
					PortraitManager.Instance.DestroyPortraitGeometry(entity);
				}

				entity.Destroy();
			}

			availableCharacters.m_availableSurgeons.Clear();
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterAnesteziologist) {
			foreach (Entity entity in availableCharacters.m_availableAnesteziologists) {
				if (PortraitManager.Instance.GetSlot(entity)!=null)
				{
					PortraitManager.Instance.DestroyPortraitGeometry(entity);
				}

				entity.Destroy();
			}

			availableCharacters.m_availableAnesteziologists.Clear();
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterAdvancedDiagnoses) {
			foreach (Entity entity in availableCharacters.m_availableAdvancedDiagnoses) {
				if (PortraitManager.Instance.GetSlot(entity)!=null)
				{
					PortraitManager.Instance.DestroyPortraitGeometry(entity);
				}

				entity.Destroy();
			}

			availableCharacters.m_availableAdvancedDiagnoses.Clear();
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterNurse) {
			foreach (Entity entity in availableCharacters.m_availableNormalNurses) {
				if (PortraitManager.Instance.GetSlot(entity) != null)
				{
					PortraitManager.Instance.DestroyPortraitGeometry(entity);
				}

				entity.Destroy();
			}

			availableCharacters.m_availableNormalNurses.Clear();
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterReceptionist) {
			foreach (Entity entity in availableCharacters.m_availableReceptionists) {
				if (PortraitManager.Instance.GetSlot(entity) != null)
				{
					PortraitManager.Instance.DestroyPortraitGeometry(entity);
				}

				entity.Destroy();
			}

			availableCharacters.m_availableReceptionists.Clear();
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterSurgeryNurse) {
			foreach (Entity entity in availableCharacters.m_availableSurgeryNurses) {
				if (PortraitManager.Instance.GetSlot(entity) != null)
				{
					PortraitManager.Instance.DestroyPortraitGeometry(entity);
				}

				entity.Destroy();
			}

			availableCharacters.m_availableSurgeryNurses.Clear();
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterSpecialistNurse) {
			foreach (Entity entity in availableCharacters.m_availableSpecialistNurses) {
				if (PortraitManager.Instance.GetSlot(entity) != null)
				{
					PortraitManager.Instance.DestroyPortraitGeometry(entity);
				}

				entity.Destroy();
			}

			availableCharacters.m_availableSpecialistNurses.Clear();
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterTechnologist) {
			foreach (Entity entity in availableCharacters.m_availableTechnologists) {
				if (PortraitManager.Instance.GetSlot(entity) != null)
				{
					PortraitManager.Instance.DestroyPortraitGeometry(entity);
				}

				entity.Destroy();
			}

			availableCharacters.m_availableTechnologists.Clear();
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterUSGTechnologist) {
			foreach (Entity entity in availableCharacters.m_availableUSGTechnologists) {
				if (PortraitManager.Instance.GetSlot(entity) != null)
				{
					PortraitManager.Instance.DestroyPortraitGeometry(entity);
				}

				entity.Destroy();
			}

			availableCharacters.m_availableUSGTechnologists.Clear();
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterAdvancedBiochemist) {
			foreach (Entity entity in availableCharacters.m_availableAdvancedBiochemists) {
				if (PortraitManager.Instance.GetSlot(entity) != null)
				{
					PortraitManager.Instance.DestroyPortraitGeometry(entity);
				}

				entity.Destroy();
			}

			availableCharacters.m_availableAdvancedBiochemists.Clear();
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterNeurolog) {
			foreach (Entity entity in availableCharacters.m_availableNeurologists) {
				if (PortraitManager.Instance.GetSlot(entity) != null)
				{
					PortraitManager.Instance.DestroyPortraitGeometry(entity);
				}

				entity.Destroy();
			}

			availableCharacters.m_availableNeurologists.Clear();
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterCardiolog) {
			foreach (Entity entity in availableCharacters.m_availableCardiologists) {
				if (PortraitManager.Instance.GetSlot(entity) != null)
				{
					PortraitManager.Instance.DestroyPortraitGeometry(entity);
				}

				entity.Destroy();
			}

			availableCharacters.m_availableCardiologists.Clear();
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterRadiolog) {
			foreach (Entity entity in availableCharacters.m_availableRadiologists) {
				if (PortraitManager.Instance.GetSlot(entity) != null)
				{
					PortraitManager.Instance.DestroyPortraitGeometry(entity);
				}

				entity.Destroy();
			}

			availableCharacters.m_availableRadiologists.Clear();
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterJanitor) {
			foreach (Entity entity in availableCharacters.m_availableNormalJanitors) {
				if (PortraitManager.Instance.GetSlot(entity) != null)
				{
					PortraitManager.Instance.DestroyPortraitGeometry(entity);
				}

				entity.Destroy();
			}

			availableCharacters.m_availableNormalJanitors.Clear();
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterPharmacologist) {
			foreach (Entity entity in availableCharacters.m_availablePharmacologists) {
				if (PortraitManager.Instance.GetSlot(entity) != null)
				{
					PortraitManager.Instance.DestroyPortraitGeometry(entity);
				}

				entity.Destroy();
			}

			availableCharacters.m_availablePharmacologists.Clear();
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterVendorJanitor) {
			foreach (Entity entity in availableCharacters.m_availableVendorJanitors) {
				if (PortraitManager.Instance.GetSlot(entity) != null)
				{
					PortraitManager.Instance.DestroyPortraitGeometry(entity);
				}

				entity.Destroy();
			}

			availableCharacters.m_availableVendorJanitors.Clear();
		}

		if (forceAllcharacters || characterType == SolrelixTypes.CharacterManagerJanitor) {
			foreach (Entity entity in availableCharacters.m_availableManagerJanitors) {
				if (PortraitManager.Instance.GetSlot(entity) != null)
				{
					PortraitManager.Instance.DestroyPortraitGeometry(entity);
				}

				entity.Destroy();
			}

			availableCharacters.m_availableManagerJanitors.Clear();
		}

	}

	/// <summary>
	/// Runs each department pool's own OnDayStart and then tops that pool up for every type.
	/// Generation only fills shortfalls, so candidates still in a list stay, and only the empty
	/// places get new ones.
	/// </summary>
	public void OnDayStart() { // called once upon a new day in hospital
		
		// always regenerate all characters available to hire

		foreach (GameDBDepartment gameDBDepartment in Database.Instance.GetEntries<GameDBDepartment>()) {
			// Runs before the top-up, so the generator's counts reflect whatever the pool's
			// OnDayStart did to its lists.
			m_availableCharacters[gameDBDepartment].OnDayStart();

			// forceAllcharacters is true, so all types the department's flags allow are refilled.
			GenerateAvailableCharacters(m_availableCharacters[gameDBDepartment], gameDBDepartment, SolrelixTypes.CharacterLast, true);
		}

	}

	/// <summary>
	/// The candidate that Hire will place. Hire reads it without a null check and sets it back to
	/// null when done, so it has to be set again before each Hire call.
	/// </summary>
	public Entity HiredCharacter 
	{
		get
		{
			return m_hiredCharacter;
		}
		set
		{
			m_hiredCharacter = value;
		}
	}

	/// <summary>
	/// Places the candidate from HiredCharacter at position on floor for department, then updates
	/// statistics, employee state, clothes, the candidate pool and department validation.
	/// department is where the employee will work. The pool that is removed from and refilled
	/// belongs to m_hiredForDepartment, which can be a different department.
	/// </summary>
	public void Hire(Department department, Floor floor, Vector2i position) {

		// hire the character to the hospital

		m_hiredCharacter.GetComponent<AnimModelComponent> ().PlayAnimation ("stand_idle", true);
		// The entity is placed and added to the floor before the workplace search and role steps
		// below, so those steps run on an employee already on the floor.
		m_hiredCharacter.GetComponent<WalkComponent>().AddToHospital(position, floor);
		floor.AddCharacter(m_hiredCharacter);

		// Incremented by one for every hire.
		PlayerStatistics.Instance.IncrementStatistic("STAT_HIRE", 1);

		// A doctor the character editor created counts once he is in the hospital, not while in hand.
		if (m_hiredCharacter.GetComponent<EmployeeComponent>().m_state.m_playerCreatedCharacter)
		{
			// Both the department's and the insurance manager's count of player-created doctors
			// rise by one for each such hire.
			department.m_departmentPersistentData.m_createdDepartmentDoctors++;
			InsuranceManager.Instance.m_state.m_createdDoctors++;
		}

		// An alcoholic hire is counted in a second statistic, in addition to STAT_HIRE.
		if (m_hiredCharacter.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_ALCOHOLISM"))
		{
			PlayerStatistics.Instance.IncrementStatistic("STAT_HIRE_ALCOHOLIC", 1);
		}

		// clean and revalidate stuff

		var department2 = m_hiredCharacter.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment.Entry;

		// Uses m_shift as it is at call time. Hire does not reset it, so the next hire gets the
		// same shift unless it is changed.
		m_hiredCharacter.GetComponent<EmployeeComponent>().m_state.m_shift = m_shift;
		// The floor index is stored before FindWorkplace runs. Roles are reset and recounted after
		// the workplace is found, in that order.
		m_hiredCharacter.GetComponent<EmployeeComponent>().m_state.m_workPlaceFloorIndex = floor.m_floorIndex;
		m_hiredCharacter.GetComponent<EmployeeComponent>().FindWorkplace();
		m_hiredCharacter.GetComponent<EmployeeComponent>().ResetRoles();
		m_hiredCharacter.GetComponent<EmployeeComponent>().CacheRoleCount();

		// A hire later than the staff lunch end plus half an hour is marked as having had lunch
		// that day. With a lunch EndTime of 13.0, any hire after 13.5 hours gets the flag. Earlier
		// hires leave m_hadLunch as it was.
		if (DayTime.Instance.GetDayTimeHours() > Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_STAFF_LUNCH").EndTime + 0.5f)
		{
			// The else-if chain stops at the first behaviour component it finds.
			if (m_hiredCharacter.GetComponent<BehaviorDoctor>() != null)
			{
				m_hiredCharacter.GetComponent<BehaviorDoctor>().m_state.m_hadLunch = true;
			}
			else if (m_hiredCharacter.GetComponent<BehaviorNurse>() != null)
			{
				m_hiredCharacter.GetComponent<BehaviorNurse>().m_state.m_hadLunch = true;
			}
			else if (m_hiredCharacter.GetComponent<BehaviorLabSpecialist>() != null)
			{
				m_hiredCharacter.GetComponent<BehaviorLabSpecialist>().m_state.m_hadLunch = true;
			}
			else if (m_hiredCharacter.GetComponent<BehaviorJanitor>() != null)
			{
				m_hiredCharacter.GetComponent<BehaviorJanitor>().m_state.m_hadLunch = true;
			}
		}

		// Starts from the clinic doctors' colour. It stays so only when none of the behaviour
		// tests below match.
		GameDBColor dressCode = department.m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_DOCTORS_CLINIC];

		if (m_hiredCharacter.GetComponent<BehaviorDoctor>() != null)
		{
			// Doctors whose home room type is the on-call room get the on-call dress code. All
			// other doctors get the clinic code.
			if (m_hiredCharacter.GetComponent<EmployeeComponent>().GetHomeRoomType() == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"))
			{
				dressCode = department.m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_DOCTORS_ON_CALL];
			}
			else
			{
				dressCode = department.m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_DOCTORS_CLINIC];
			}
		}
		else if (m_hiredCharacter.GetComponent<BehaviorNurse>() != null)
		{
			dressCode = department.m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_NURSES];
		}
		else if (m_hiredCharacter.GetComponent<BehaviorLabSpecialist>() != null)
		{
			dressCode = department.m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_TECHNOLOGISTS];
		}
		else if (m_hiredCharacter.GetComponent<BehaviorJanitor>() != null)
		{
			// Janitors use their own dress code, and the janitor bosses are recomputed as soon as
			// one joins.
			dressCode = department.m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_JANITORS];

			Hospital.Instance.UpdateJanitorBosses();
		}

		// Coat and pants both take the dress code's R, G and B as one Vector3.
		// RevertToDefaultClothes is called only after both defaults are written.
		m_hiredCharacter.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesCoat = new Vector3(dressCode.R, dressCode.G, dressCode.B);
		m_hiredCharacter.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesPants = new Vector3(dressCode.R, dressCode.G, dressCode.B);
		m_hiredCharacter.GetComponent<AnimModelComponent>().RevertToDefaultClothes(false);

		// The order matters. Removing the candidate first lowers that list's count, so the next
		// call refills it to the target, which is one new candidate if the list was full. Both
		// calls read m_hiredCharacter, which is why it is cleared only after them.
		m_availableCharacters[department2].RemoveCharacter(m_hiredCharacter);
		// forceAllcharacters is false, so only the list for the hired employee's type is topped
		// up, and only if the department's flags allow that type.
		GenerateAvailableCharacters(m_availableCharacters[department2], department2, m_hiredCharacter.GetComponent<EmployeeComponent>().m_state.m_employeeType, false);
		m_hiredCharacter = null;

		// Patient examination lists are marked for rebuilding after every hire.
		Hospital.Instance.DirtyAllPatientExamintionLists();

		// revalidate departments with the new hired character, unless its ICU then revalidate all departments

		if (department.GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
		{
			// An ICU hire revalidates every department in the hospital. Any other hire validates
			// only the department passed in, not department2.
			foreach (Department dept in Hospital.Instance.m_departments) {
				dept.Validate();
			}
		}
		else
		{
			department.Validate();
		}

		// update insurance requirements, since number of required employees has changed

		InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);

    }

	/// <summary>
	/// Serializes every pooled candidate of every department into one flat list. Before each entity
	/// is wrapped in an EntitySave, its m_employeeType is rewritten to match the list it sits in,
	/// so Load sends it back to the same list. Entries are grouped by department in the map's key
	/// order, and by type within each department. The pools themselves are not changed apart from
	/// that tag.
	/// </summary>
	public EntityListSave CreateEntityListSave() {
		
		EntityListSave entityListSave = new EntityListSave();

		// create persistent data for entities hired
	
		foreach (GameDBPointer<GameDBDepartment> gameDBDepartmentKey in m_availableCharacters.m_keys) {
			// Keys are pointers, and Entry gives the department used with the indexer.
			var gameDBDepartment = gameDBDepartmentKey.Entry;
			var availableCharacters = m_availableCharacters[gameDBDepartment];

			foreach (Entity entity in availableCharacters.m_availableNormalDoctors) {
				// Re-stamps the tag from the list, whatever value it held before.
				entity.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterDoctor;
				entityListSave.m_entities.Add(new EntitySave(entity));
			}

			foreach (Entity entity in availableCharacters.m_availableDoctorsWithInterns) {
				entity.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterDoctorWithInterns;
				entityListSave.m_entities.Add(new EntitySave(entity));
			}

			foreach (Entity entity in availableCharacters.m_availableSurgeons) {
				entity.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterSurgeon;
				entityListSave.m_entities.Add(new EntitySave(entity));
			}

			foreach (Entity entity in availableCharacters.m_availableAnesteziologists) {
				entity.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterAnesteziologist;
				entityListSave.m_entities.Add(new EntitySave(entity));
			}

			foreach (Entity entity in availableCharacters.m_availableAdvancedDiagnoses) {
				entity.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterAdvancedDiagnoses;
				entityListSave.m_entities.Add(new EntitySave(entity));
			}

			foreach (Entity entity in availableCharacters.m_availableNormalNurses) {
				entity.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterNurse;
				entityListSave.m_entities.Add(new EntitySave(entity));
			}

			foreach (Entity entity in availableCharacters.m_availableReceptionists) {
				entity.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterReceptionist;
				entityListSave.m_entities.Add(new EntitySave(entity));
			}

			foreach (Entity entity in availableCharacters.m_availableSurgeryNurses) {
				entity.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterSurgeryNurse;
				entityListSave.m_entities.Add(new EntitySave(entity));
			}

			foreach (Entity entity in availableCharacters.m_availableSpecialistNurses) {
				entity.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterSpecialistNurse;
				entityListSave.m_entities.Add(new EntitySave(entity));
			}

			foreach (Entity entity in availableCharacters.m_availableTechnologists) {
				entity.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterTechnologist;
				entityListSave.m_entities.Add(new EntitySave(entity));
			}

			foreach (Entity entity in availableCharacters.m_availableUSGTechnologists) {
				entity.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterUSGTechnologist;
				entityListSave.m_entities.Add(new EntitySave(entity));
			}

			foreach (Entity entity in availableCharacters.m_availableAdvancedBiochemists) {
				entity.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterAdvancedBiochemist;
				entityListSave.m_entities.Add(new EntitySave(entity));
			}

			foreach (Entity entity in availableCharacters.m_availableNeurologists) {
				entity.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterNeurolog;
				entityListSave.m_entities.Add(new EntitySave(entity));
			}

			foreach (Entity entity in availableCharacters.m_availableCardiologists) {
				entity.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterCardiolog;
				entityListSave.m_entities.Add(new EntitySave(entity));
			}

			foreach (Entity entity in availableCharacters.m_availableRadiologists) {
				entity.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterRadiolog;
				entityListSave.m_entities.Add(new EntitySave(entity));
			}

			foreach (Entity entity in availableCharacters.m_availableNormalJanitors) {
				entity.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterJanitor;
				entityListSave.m_entities.Add(new EntitySave(entity));
			}

			foreach (Entity entity in availableCharacters.m_availablePharmacologists) {
				entity.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterPharmacologist;
				entityListSave.m_entities.Add(new EntitySave(entity));
			}

			foreach (Entity entity in availableCharacters.m_availableVendorJanitors) {
				entity.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterVendorJanitor;
				entityListSave.m_entities.Add(new EntitySave(entity));
			}

			foreach (Entity entity in availableCharacters.m_availableManagerJanitors) {
				entity.GetComponent<EmployeeComponent>().m_state.m_employeeType = SolrelixTypes.CharacterManagerJanitor;
				entityListSave.m_entities.Add(new EntitySave(entity));
			}

		}

		return entityListSave;

    }

	public void Load(EntityListSave entityListSave, Floor floor) { // this will reset fields

		// Pools are not topped up here. A null save or null entity list leaves every pool empty.
		Reset();

		// load entities previously hired

		if (entityListSave != null && entityListSave.m_entities != null) {

			foreach (var entitySave in entityListSave.m_entities) {

				// Each saved entity is created on floor before its department is checked.
				var entity = SolrelixEntityFactory.LoadEntity(entitySave, floor);
				var employeeComponent = entity.GetComponent<EmployeeComponent>();

				// A candidate saved for a department that has been deleted from the database gets
				// a warning and is not added to any pool.
				if (employeeComponent.m_state.m_hiredForDepartment.IsDeleted) {
					Debug.LogWarning("Ignored characters for hire from a missing DPT");
					continue;
				}

				// Sets every bit of m_allowedRolesFlags. CacheRoleCount then counts from the new
				// flags, so these two lines must keep this order.
				employeeComponent.m_state.m_allowedRolesFlags = UInt32.MaxValue;
				employeeComponent.CacheRoleCount();

				// The department is still in the database at this point, so Reset has made a pool
				// for it.
				var availableCharacters = m_availableCharacters[employeeComponent.m_state.m_hiredForDepartment.Entry];

				// Routing has two levels. The behaviour component picks the staff group and
				// m_employeeType picks the list. A tag that matches no branch of its group leaves
				// the entity in no list, though it still gets a portrait slot below.
				if (entity.GetComponent<BehaviorDoctor>() != null) {

					if (entity.GetComponent<EmployeeComponent>().m_state.m_employeeType == SolrelixTypes.CharacterDoctor) {
						availableCharacters.m_availableNormalDoctors.Add(entity);
					} else if (entity.GetComponent<EmployeeComponent>().m_state.m_employeeType == SolrelixTypes.CharacterDoctorWithInterns) {
						availableCharacters.m_availableDoctorsWithInterns.Add(entity);
					} else if (entity.GetComponent<EmployeeComponent>().m_state.m_employeeType == SolrelixTypes.CharacterSurgeon) {
						availableCharacters.m_availableSurgeons.Add(entity);
					} else if (entity.GetComponent<EmployeeComponent>().m_state.m_employeeType == SolrelixTypes.CharacterAnesteziologist) {
						availableCharacters.m_availableAnesteziologists.Add(entity);
					} else if (entity.GetComponent<EmployeeComponent>().m_state.m_employeeType == SolrelixTypes.CharacterAdvancedDiagnoses) {
						availableCharacters.m_availableAdvancedDiagnoses.Add(entity);
					}
				}

				else if (entity.GetComponent<BehaviorNurse>() != null) {
					if (entity.GetComponent<EmployeeComponent>().m_state.m_employeeType == SolrelixTypes.CharacterNurse) {
						availableCharacters.m_availableNormalNurses.Add(entity);
					} else if (entity.GetComponent<EmployeeComponent>().m_state.m_employeeType == SolrelixTypes.CharacterSurgeryNurse) {
						availableCharacters.m_availableSurgeryNurses.Add(entity);
					} else if (entity.GetComponent<EmployeeComponent>().m_state.m_employeeType == SolrelixTypes.CharacterSpecialistNurse) {
						availableCharacters.m_availableSpecialistNurses.Add(entity);
					} else if (entity.GetComponent<EmployeeComponent>().m_state.m_employeeType == SolrelixTypes.CharacterReceptionist) {
						availableCharacters.m_availableReceptionists.Add(entity);
					}
				}

				else if (entity.GetComponent<BehaviorJanitor>() != null) {
					// Janitor entities go to one of the plain, vendor or manager lists according
					// to their tag.
					if (entity.GetComponent<EmployeeComponent>().m_state.m_employeeType == SolrelixTypes.CharacterJanitor) {
						availableCharacters.m_availableNormalJanitors.Add(entity);
					} else if (entity.GetComponent<EmployeeComponent>().m_state.m_employeeType == SolrelixTypes.CharacterVendorJanitor) {
						availableCharacters.m_availableVendorJanitors.Add(entity);
					} else if (entity.GetComponent<EmployeeComponent>().m_state.m_employeeType == SolrelixTypes.CharacterManagerJanitor) {
						availableCharacters.m_availableManagerJanitors.Add(entity);
					}
				}

				else if (entity.GetComponent<BehaviorLabSpecialist>() != null) {
					if (entity.GetComponent<EmployeeComponent>().m_state.m_employeeType == SolrelixTypes.CharacterTechnologist) {
						availableCharacters.m_availableTechnologists.Add(entity);
					} else if (entity.GetComponent<EmployeeComponent>().m_state.m_employeeType == SolrelixTypes.CharacterUSGTechnologist) {
						availableCharacters.m_availableUSGTechnologists.Add(entity);
					} else if (entity.GetComponent<EmployeeComponent>().m_state.m_employeeType == SolrelixTypes.CharacterAdvancedBiochemist) {
						availableCharacters.m_availableAdvancedBiochemists.Add(entity);
					} else if (entity.GetComponent<EmployeeComponent>().m_state.m_employeeType == SolrelixTypes.CharacterCardiolog) {
						availableCharacters.m_availableCardiologists.Add(entity);
					} else if (entity.GetComponent<EmployeeComponent>().m_state.m_employeeType == SolrelixTypes.CharacterNeurolog) {
						availableCharacters.m_availableNeurologists.Add(entity);
					} else if (entity.GetComponent<EmployeeComponent>().m_state.m_employeeType == SolrelixTypes.CharacterRadiolog) {
						availableCharacters.m_availableRadiologists.Add(entity);
					}
					else if (entity.GetComponent<EmployeeComponent>().m_state.m_employeeType == SolrelixTypes.CharacterPharmacologist) {
						// Pharmacologists are lab specialists, so they are matched in this branch.
						availableCharacters.m_availablePharmacologists.Add(entity);
					}
				}

				// Every loaded entity not skipped above gets a portrait slot, as generated
				// candidates do.
				PortraitManager.Instance.CreatePortraitSlot(entity);

				// remove broken specialization, fix data corruption

                if (entity.GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization1 != null &&
					entity.GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization1.m_gameDBSkill.IsDeleted) {
					// Reached only when the first specialization is set and its skill entry has
					// been deleted. The reference is set to null, so the entity keeps no first
					// specialization.
					Debug.LogWarning("Deleted broken specializaiton 1");
					entity.GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization1 = null;
				}

				// The second specialization is checked on its own, so either one, both or neither
				// may be cleared.
				if (entity.GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization2 != null &&
					entity.GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization2.m_gameDBSkill.IsDeleted) {
					Debug.LogWarning("Deleted broken specializaiton 2");
					entity.GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization2 = null;
				}
			}

		}

    }

}

}
