/*
 * Holds the hospital as one shared instance: its floors, departments, live characters and the
 * persistent state that gets saved (budget, statistics, configuration). Money moves only through
 * Pay and Spend, which change the balance and record the amount in today's statistics. Update runs
 * once per frame in a fixed order: departments, then opening checks, characters, floors, and
 * character post-updates. Day, shift and opening events fan out to every floor, department and
 * character. Removing a character goes through DismissCharacter, which cleans up each list that
 * holds it before destroying it.
 */
using GLib;
using UnityEngine;
using System.Collections.Generic;

namespace Solrelix
{
    public class Hospital : Entity
    {
        public CurrentHospitalStatus m_currentHospitalStatus = new CurrentHospitalStatus();
        public HospitalPersistentData m_state;
        public List<Floor> m_floors;
        public Department m_defaultDepartment;
        public List<Department> m_departments;
        public EntityIDPointer<Department> m_activeDepartment;
        public List<Entity> m_characters;
        public int m_currentFloorIndex;

        /// <summary>
        /// Created when the class is first used; the private constructor means this is the only
        /// instance.
        /// </summary>
        private static readonly Hospital sm_instance = new Hospital();

        private Hospital()
        {
            Reset();
        }

        public static Hospital Instance
        {
            get { return sm_instance; }
        }

        /// <summary>
        /// Returns null when no floors are loaded. Otherwise it does not check that
        /// m_currentFloorIndex is inside the list.
        /// </summary>
        public Floor GetCurrentFloor()
        {
            if(m_floors.Count == 0)
            {
                return null;
            }

            return m_floors[m_currentFloorIndex];
        }

        /// <summary>
        /// The last floor in the list is treated as the roof.
        /// </summary>
        public Floor GetRoof()
        {
            if(m_floors.Count == 0)
            {
                return null;
            }

            return m_floors[m_floors.Count - 1];
        }

        /// <summary>
        /// Returns the floor below the roof, so it needs at least two floors; with zero or one it
        /// returns null.
        /// </summary>
        public Floor GetTopFloor()
        {
            if(m_floors.Count == 0 || m_floors.Count == 1)
            {
                return null;
            }

            return m_floors[m_floors.Count - 2];
        }

        public Floor GetGroundFloor()
        {
            if(m_floors.Count == 0)
            {
                return null;
            }

            return m_floors[0];
        }

        /// <summary>
        /// Destroys each character entity but leaves them in m_characters.
        /// </summary>
        public void Destroy()
        {
            foreach(var it in m_characters)
            {
                it.Destroy();
            }
        }

        /// <summary>
        /// Replaces the persistent state and empties the floor, department and character lists.
        /// m_defaultDepartment and m_activeDepartment are not touched here.
        /// </summary>
        public void Reset()
        {
            m_state = new HospitalPersistentData();
            m_floors = new List<Floor>();
            m_departments = new List<Department>();
            m_characters = new List<Entity>();
            m_currentFloorIndex = 0;
        }

        public void AddFloor(Floor floor)
        {
            m_floors.Add(floor);
        }

        public override object GetPersistentData()
        {
            return m_state;
        }

        /// <summary>
        /// Loaded data can lack the configuration or the controlled-doctor list. Both are filled in
        /// here, so later code can use them without null checks.
        /// </summary>
        public void SetPersistentData(HospitalPersistentData persistentData)
        {
            m_state = persistentData;

            if(persistentData.m_hospitalConfiguration == null)
            {
                m_state.m_hospitalConfiguration = new HospitalConfiguration();
            }

            if(m_state.m_controlledDoctors == null)
            {
                m_state.m_controlledDoctors = new List<EntityIDPointer<Entity>>();
            }
        }

        /// <summary>
        /// Builds one Department per database entry. DPT_DEFAULT is kept in m_defaultDepartment and
        /// is not put in m_departments. The first remaining department becomes active, so the
        /// database must hold at least one department other than the default.
        /// </summary>
        public void CreateNew()
        {
            foreach(GameDBDepartment gameDBDepartment in Database.Instance.GetEntries<GameDBDepartment>())
            {
                if(gameDBDepartment == Database.Instance.GetEntry<GameDBDepartment>("DPT_DEFAULT"))
                {
                    m_defaultDepartment = new Department(gameDBDepartment);
                }
                else
                {
                    Department department = new Department(gameDBDepartment);
                    m_departments.Add(department);
                }
            }

            m_activeDepartment = m_departments[0];
        }

        /// <summary>
        /// The first department created while none is active becomes the active one.
        /// </summary>
        public void CreateDepartment(GameDBDepartment departmentType)
        {
            m_departments.Add(new Department(departmentType));
            if(m_activeDepartment == null)
            {
                m_activeDepartment = m_departments[m_departments.Count - 1];
            }
        }

        public bool IsDepartmentSelected(int index)
        {
            return m_activeDepartment == m_departments[index];
        }

        /// <summary>
        /// When a room is being placed, that action is cancelled before the room visuals are marked
        /// dirty. Only the rooms of m_floors[0] are marked.
        /// </summary>
        public void SelectDepartment(Department department)
        {
            m_activeDepartment = department;

            if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingRoom)
            {
                MapEditorUIController.Instance.CancelWhateverAction();
            }

            // Update room visual informations.
            foreach(var it in m_floors[0].m_rooms)
            {
                it.SetDirty(true);
            }
        }

        public void SelectDepartment(int index)
        {
            SelectDepartment(m_departments[index]);
        }

        /// <summary>
        /// Does nothing for the default department or when it is the only entry. Otherwise its
        /// contents move to the default department before it is removed, and the last department in
        /// the list becomes active.
        /// </summary>
        public void DeleteActiveDepartment()
        {
            if(m_activeDepartment != m_defaultDepartment && m_departments.Count > 1)
            {
                m_activeDepartment.GetEntity().MoveTo(m_defaultDepartment);
                m_departments.Remove(m_activeDepartment.GetEntity());
                m_activeDepartment = m_departments[m_departments.Count - 1];
            }
        }

        /// <summary>
        /// Unlike DeleteActiveDepartment, this refuses the first department in the list rather than
        /// the default one, and it always resets the active selection to the last entry.
        /// </summary>
        public void DeleteDepartment(Department department)
        {
            if(m_departments.Count > 1 && department != m_departments[0])
            {
                department.MoveTo(m_defaultDepartment);
                m_departments.Remove(department);
                m_activeDepartment = m_departments[m_departments.Count - 1];
            }
        }

        public bool HasDepartment(GameDBDepartment gameDBDepartment)
        {
            foreach(Department department in m_departments)
            {
                if(department.m_departmentPersistentData.m_departmentType == gameDBDepartment)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds amount to the balance and records it under its category. Building refunds are
        /// ignored entirely when building is free, and they reduce the day's building expenses
        /// rather than counting as income. Clinic, hospitalization and food payments change only
        /// the balance here. The balance is already updated when the default case throws for an
        /// unknown category.
        /// </summary>
        public void Pay(int amount, PaymentCategory category)
        {
            if(category == PaymentCategory.BUILDING_REFUNDS && m_state.m_hospitalConfiguration.m_freeBuilding)
            {
                return;
            }

            m_state.m_budget.m_currentBalance += amount;

            // Checked after every payment, so reaching 700000 by any kind of income unlocks the
            // achievement.
            if(m_state.m_budget.m_currentBalance >= 700000)
            {
                AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_BANKER"));
            }

            switch(category)
            {
                case PaymentCategory.INSURANCE_CLINIC:
                    break;
                case PaymentCategory.INSURANCE_HOSPITALIZED:
                    break;
                case PaymentCategory.FOOD:
                    break;
                case PaymentCategory.INSURANCE_OBJECTIVES:
                    m_state.m_dailyStatistics.m_incomeObjectives += amount;
                    break;
                case PaymentCategory.EVENTS:
                    m_state.m_dailyStatistics.m_incomeEvents += amount;
                    break;
                case PaymentCategory.BUILDING_REFUNDS:
                    m_state.m_dailyStatistics.m_expensesBuilding -= amount;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException("category", category, null);
            }
        }

        /// <summary>
        /// Takes amount from the balance, adds it to the running total spent and to the player
        /// statistic, then records it in today's statistics. Building costs are skipped entirely
        /// when building is free. Hiring-agency fees are recorded under penalties, and wages change
        /// only the balance and totals.
        /// </summary>
        public void Spend(int amount, ExpenseCategory category)
        {
            if(category == ExpenseCategory.BUILDING && m_state.m_hospitalConfiguration.m_freeBuilding)
            {
                return;
            }

            m_state.m_budget.m_currentBalance -= amount;
            m_state.m_budget.m_totalMoneySpend += amount;

            PlayerStatistics.Instance.IncrementStatistic("STAT_MONEY_SPENT", amount);

            switch(category)
            {
                case ExpenseCategory.BUILDING:
                    m_state.m_dailyStatistics.m_expensesBuilding +=amount;
                    break;
                case ExpenseCategory.HIRING_AGENCY:
                    m_state.m_dailyStatistics.m_expensesPenalties += amount;
                    break;
                case ExpenseCategory.AMBULANCES:
                    m_state.m_dailyStatistics.m_expensesAmbulance += amount;
                    break;
                case ExpenseCategory.LOAN_INTEREST:
                    m_state.m_dailyStatistics.m_expensesInterest += amount;
                    break;
                case ExpenseCategory.PENALTIES:
                    m_state.m_dailyStatistics.m_expensesPenalties += amount;
                    break;
                case ExpenseCategory.EVENTS:
                    m_state.m_dailyStatistics.m_expensesEvents += amount;
                    break;
                case ExpenseCategory.WAGES:
                    break;
                case ExpenseCategory.TRAINING:
                    m_state.m_dailyStatistics.m_expensesTraining += amount;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException("category", category, null);
            }
        }

        /// <summary>
        /// Called when new day has begun, update all entities with day information.
        /// </summary>
        public void OnDayStart()
        {
            // Runs the day-start steps in order: analytics, loan interest, departments,
            // characters, ambulances, tutorial events and the game-mode check, then removal of
            // hidden visitors that are done.
            AnalyticsManager.Instance.CreateEvent("game.NewDay", "game.DayNumber", DayTime.Instance.GetDay());

            // Deduct loan interest:
            if(m_state.m_budget.m_loan > 0)
            {
                // Interest is 1% of the loan using integer division. For example, a loan of 45000
                // costs 450 a day, and a loan under 100 costs nothing.
                Spend(m_state.m_budget.m_loan / 100, ExpenseCategory.LOAN_INTEREST);
            }

            foreach(Department department in m_departments)
            {
                department.OnDayStart();
            }

            // Every character must have a Behavior component, because OnDayStart is called on it
            // without a null check. Only visitors are counted.
            int characterCount = 0;
            foreach(Entity entity in m_characters)
            {
                entity.GetComponent<Behavior>().OnDayStart();
                if(entity.GetComponent<BehaviorVisitor>() != null)
                {
                    characterCount++;
                }
            }

            Debug.LogWarning("Visitor count in the hospital: " + characterCount);

            AmbulanceManager.Instance.OnDayStart();
            TutorialController.Instance.RandomEventCheck();

            Debug.LogWarning("Profit days " + GetProfitDaysInARow());
            GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent { m_eventType = GlobalEventType.GAME_MODE_ON_DAY_START_CHECK });

            // remove hidden visitors that are done
            for(int i = 0; i < m_characters.Count; i++)
            {
                if(m_characters[i].GetComponent<BehaviorVisitor>() != null &&
                    m_characters[i].GetComponent<BehaviorVisitor>().IsHidden() &&
                    m_characters[i].GetComponent<BehaviorVisitor>().m_state.m_done)
                {
                    // DismissCharacter removes the entry from m_characters, so i steps back to
                    // look at the character that moved into this slot. Because
                    // validateWholeHospital is true, the whole hospital is validated again after
                    // each removal.
                    DismissCharacter(m_characters[i], true);
                    --i;
                }
            }
        }

        /// <summary>
        /// The default department is written first, then the others in list order. Only departments
        /// are written here.
        /// </summary>
        public EntityListSave CreateEntityListSave()
        {
            EntityListSave save = new EntityListSave();

            save.m_entities.Add(new EntitySave(m_defaultDepartment));

            foreach(Department department in m_departments)
            {
                save.m_entities.Add(new EntitySave(department));
            }

            return save;
        }

        /// <summary>
        /// A saved department is recognised as the default by its type. The first other department
        /// loaded becomes active. Saves that are not departments are loaded for their side effects
        /// only, and their results are not kept here.
        /// </summary>
        public void LoadEntities(EntityListSave save)
        {
            m_activeDepartment = null;

            foreach(EntitySave entitySave in save.m_entities)
            {
                if(entitySave.m_persistentData is DepartmentPersistentData)
                {
                    Entity entity = SolrelixEntityFactory.LoadEntity(entitySave);
                    if(entity != null)
                    {
                        Department department = entity as Department;
                        if(department.GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_DEFAULT"))
                        {
                            m_defaultDepartment = department;
                        }
                        else
                        {
                            m_departments.Add(department);
                            if(m_activeDepartment == null)
                            {
                                m_activeDepartment = department;
                            }
                        }
                    }
                }
                else
                {
                    SolrelixEntityFactory.LoadEntity(entitySave);
                }
            }
        }

        /// <summary>
        /// Brings departments in line with the database in this order: create any missing
        /// non-default department, sort by DisplayIndex, assign shortcut indexes, validate each
        /// department and refresh its workspace statistics, update insurance requirements, then
        /// check characters. The shortcut indexes are assigned after creation and sorting so
        /// departments added late are included.
        /// </summary>
        public void ValidateDepartments()
        {
            //1, Create missing departments
            foreach (GameDBDepartment departmentToCheck in Database.Instance.GetEntries<GameDBDepartment>())
            {
                // The default department is never created here. It lives outside m_departments.
                if(departmentToCheck != Database.Instance.GetEntry<GameDBDepartment>("DPT_DEFAULT"))
                {
                    bool shouldCreateDepartment = true;
                    foreach (Department department in m_departments)
                    {
                        if (department.m_departmentPersistentData.m_departmentType.Entry == departmentToCheck)
                        {
                            shouldCreateDepartment = false;
                            break;
                        }
                    }

                    if (shouldCreateDepartment)
                    {
                        CreateDepartment(departmentToCheck);
                    }
                }
            }

            // The comparer returns -1 or 1, never 0.
            m_departments.Sort((department1, department2) => department1.GetDepartmentType().DisplayIndex < department2.GetDepartmentType().DisplayIndex ? -1 : 1);

            //This is done here to account for DLC departments - they were created after the default departments.
            UpdateDepartmentShortCutIndex();

            m_defaultDepartment.Validate();

            foreach(Department department in m_departments)
            {
                department.Validate();
                department.UpdateWorkspaceStatistics();
            }

            InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.DEPARTMENT_VALIDATION);

            ValidateCharacters();
        }

        /// <summary>
        /// First lets every patient check its staff. Then any doctor, nurse or lab specialist left
        /// in the procedure-override state is sent back to Idle when no running procedure script
        /// still lists them. This can happen after the script has been deleted.
        /// </summary>
        private void ValidateCharacters()
        {
            foreach (Entity character in m_characters)
            {
                if (character.GetComponent<BehaviorPatient>() != null)
                {
                    character.GetComponent<BehaviorPatient>().CheckStaff();
                }
            }

            foreach (Entity character in m_characters)
            {
                if (character.GetComponent<BehaviorDoctor>() != null && character.GetComponent<BehaviorDoctor>().m_state.m_doctorState == DoctorState.OverridenByProcedureScript && !CheckCharacterOverriddenByScript(character))
                {
                    character.LogError("Employee overridden by a deleted script for " + character.GetComponent<BehaviorDoctor>().m_state.m_timeInState);
                    character.GetComponent<BehaviorDoctor>().SwitchState(DoctorState.Idle);
                }
                if (character.GetComponent<BehaviorNurse>() != null && character.GetComponent<BehaviorNurse>().m_state.m_nurseState == NurseState.OverridenByProcedureScript && !CheckCharacterOverriddenByScript(character))
                {
                    character.LogError("Employee overridden by a deleted script for " + character.GetComponent<BehaviorNurse>().m_state.m_timeInState);
                    character.GetComponent<BehaviorNurse>().SwitchState(NurseState.Idle);
                }
                if (character.GetComponent<BehaviorLabSpecialist>() != null && character.GetComponent<BehaviorLabSpecialist>().m_state.m_labSpecialistState == LabSpecialistState.OverridenByProcedureScript && !CheckCharacterOverriddenByScript(character))
                {
                    character.LogError("Employee overridden by a deleted script for " + character.GetComponent<BehaviorLabSpecialist>().m_state.m_timeInState);
                    character.GetComponent<BehaviorLabSpecialist>().SwitchState(LabSpecialistState.Idle);
                }
            }
        }

        /// <summary>
        /// True when any running procedure scene has the character as a doctor, a nurse, an
        /// indistinct employee, the lab specialist or the main character.
        /// </summary>
        private bool CheckCharacterOverriddenByScript(Entity character)
        {
            foreach (ProcedureScript script in ProcedureManager.GetInstance().m_scriptEntities)
            {
                foreach (EntityIDPointer<Entity> doctor in script.m_stateData.m_procedureScene.m_doctors)
                {
                    if (doctor == character)
                    {
                        return true;
                    }
                }
                foreach (EntityIDPointer<Entity> nurse in script.m_stateData.m_procedureScene.m_nurses)
                {
                    if (nurse == character)
                    {
                        return true;
                    }
                }
                foreach (EntityIDPointer<Entity> helpChracter in script.m_stateData.m_procedureScene.m_indistinctEmployees)
                {
                    if (helpChracter == character)
                    {
                        return true;
                    }
                }
                if (script.m_stateData.m_procedureScene.m_labSpecialist == character)
                {
                    return true;
                }
                if (script.m_stateData.m_procedureScene.MainCharacter == character)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Collects the patients tied to an employee into current and released lists. A doctor's
        /// active patient and reserving patient go first unless dontPutCurrentAtTheTop is set. Each
        /// is added only if assigned to this doctor, unless includeCurrentUnassigned is set, and a
        /// dead reserving patient is skipped. Lab specialists add their current and reserving
        /// patients, and nurses add their reserving patient. Then every living patient whose doctor
        /// is this employee is sorted into one list or the other. With addPreviousShift, the
        /// employee must have a BehaviorDoctor, because that component is read without a null
        /// check.
        /// </summary>
        public PatientsOfADoctor GetPatientsOfADoctor(Entity employee, bool includeCurrentUnassigned = false, bool addPreviousShift = false, bool dontPutCurrentAtTheTop = false)
        {
            PatientsOfADoctor result = new PatientsOfADoctor();

            if(!dontPutCurrentAtTheTop && employee.GetComponent<BehaviorDoctor>() != null && employee.GetComponent<BehaviorDoctor>().m_state.m_currentPatient != null)
            {
                if(includeCurrentUnassigned || employee.GetComponent<BehaviorDoctor>().m_state.m_currentPatient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor == employee)
                {
                    result.m_currentPatients.Add(employee.GetComponent<BehaviorDoctor>().m_state.m_currentPatient.GetEntity());
                }
            }

            if(!dontPutCurrentAtTheTop && employee.GetComponent<BehaviorDoctor>() != null && employee.GetComponent<EmployeeComponent>().m_state.m_reservedByPatient != null &&
                employee.GetComponent<EmployeeComponent>().m_state.m_reservedByPatient.GetEntity() != null &&
                employee.GetComponent<EmployeeComponent>().m_state.m_reservedByPatient.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState != HospitalizationState.Dead)
            {
                if(includeCurrentUnassigned || employee.GetComponent<EmployeeComponent>().m_state.m_reservedByPatient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_doctor == employee)
                {
                    if(!result.m_currentPatients.Contains(employee.GetComponent<EmployeeComponent>().m_state.m_reservedByPatient.GetEntity()))
                    {
                        result.m_currentPatients.Add(employee.GetComponent<EmployeeComponent>().m_state.m_reservedByPatient.GetEntity());
                    }

                }
            }

            if(employee.GetComponent<BehaviorLabSpecialist>() != null && employee.GetComponent<BehaviorLabSpecialist>().m_state.m_currentPatient != null)
            {
                result.m_currentPatients.Add(employee.GetComponent<BehaviorLabSpecialist>().m_state.m_currentPatient.GetEntity());
            }

            if(employee.GetComponent<BehaviorLabSpecialist>() != null && employee.GetComponent<EmployeeComponent>().m_state.m_reservedByPatient != null
                && employee.GetComponent<EmployeeComponent>().m_state.m_reservedByPatient.GetEntity() != null)
            {
                if(!result.m_currentPatients.Contains(employee.GetComponent<EmployeeComponent>().m_state.m_reservedByPatient.GetEntity()))
                {
                    result.m_currentPatients.Add(employee.GetComponent<EmployeeComponent>().m_state.m_reservedByPatient.GetEntity());
                }
            }

            if(employee.GetComponent<BehaviorNurse>() != null && employee.GetComponent<EmployeeComponent>().m_state.m_reservedByPatient != null
               && employee.GetComponent<EmployeeComponent>().m_state.m_reservedByPatient.GetEntity() != null)
            {
                result.m_currentPatients.Add(employee.GetComponent<EmployeeComponent>().m_state.m_reservedByPatient.GetEntity());
            }

            // Patients already in the current list are skipped, so the early entries keep their
            // place at the top.
            foreach (EntityIDPointer<Entity> character in m_characters)
            {
                if (character.GetEntity() != null && character.GetEntity().GetComponent<BehaviorPatient>() != null && !result.m_currentPatients.Contains(character.GetEntity()))
                {
                    BehaviorPatient behaviorPatient = character.GetEntity().GetComponent<BehaviorPatient>();
                    if(behaviorPatient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Dead)
                    {
                        // Skip dead.
                        continue;
                    }

                    if(behaviorPatient.m_state.m_doctor == employee)
                    {
                        // && binds tighter than ||. A patient counts as released when treated
                        // correctly with no planned procedures, not hospitalized and not heading
                        // to a doctor, or else when leaving or already left.
                        if(behaviorPatient.HasBeenCorrectlyTreated() && 
                            !behaviorPatient.GetComponent<ProcedureComponent>().HasAnyPlannedProcedures() && 
                            !behaviorPatient.GetComponent<HospitalizationComponent>().IsHospitalized() && 
                            behaviorPatient.m_state.m_patientState != PatientState.GoingToDoctor ||
                            behaviorPatient.m_state.m_patientState == PatientState.Left ||
                            behaviorPatient.m_state.m_patientState == PatientState.Leaving)
                        {
                            result.m_releasedPatients.Add(behaviorPatient.m_entity);
                        }
                        else if(!result.m_currentPatients.Contains(behaviorPatient.m_entity))
                        {
                            result.m_currentPatients.Add(behaviorPatient.m_entity);
                        }
                    }
                }
            }

            // Previous-shift patients are added to the current list unless they were sent home or
            // sent away.
            if(addPreviousShift && employee.GetComponent<BehaviorDoctor>().m_state.m_previousShiftPatients != null)
            {
                foreach (EntityIDPointer<Entity> patient in employee.GetComponent<BehaviorDoctor>().m_state.m_previousShiftPatients)
                {
                    if (patient.GetEntity() != null && 
                        !result.m_currentPatients.Contains(patient.GetEntity()) &&
                        !patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_sentHome &&
                        !patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_sentAway)
                    {
                        result.m_currentPatients.Add(patient.GetEntity());
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Floors switch their queue objects off first. Then each character is told about the
        /// closing, and patients still in a waiting room are counted. The notification that
        /// includes the count is used only when the count is above zero.
        /// </summary>
        public void OnHospitalCloseForPatients()
        {
            foreach (Floor floor in m_floors)
            {
                floor.OnCloseForPatients();
            }

            int countInWaitingRoom = 0;
            foreach(Entity character in m_characters)
            {
                BehaviorPatient behaviorPatient = character.GetComponent<BehaviorPatient>();
                if(behaviorPatient != null && behaviorPatient.IsInWaitingRoom())
                {
                    countInWaitingRoom++;
                }

                character.GetComponent<Behavior>().OnHospitalCloseForPatients();
            }

            // Send nottification about closed for patient
            if(countInWaitingRoom > 0)
            {
                NotificationManager.GetInstance().AddMessage(null, "NOTIF_CLOSED_FOR_PATIENTS_STATISTICS", countInWaitingRoom.ToString(), string.Empty, string.Empty);
            }
            else
            {
                NotificationManager.GetInstance().AddMessage(null, "NOTIF_CLOSED_FOR_PATIENTS", string.Empty, string.Empty, string.Empty);
            }
        }

        public void OnHospitalCloseForDayShift()
        {
            foreach (Floor floor in m_floors)
            {
                floor.OnClosedForDayShift();
            }
        }

        public void OnHospitalOpenForPatients()
        {
            foreach(Floor floor in m_floors)
            {
                floor.OnOpenForPatients();
            }

            foreach(Entity character in m_characters)
            {
                character.GetComponent<Behavior>().OnHospitalOpenForPatients();
            }

            NotificationManager.GetInstance().AddMessage(null, "NOTIF_OPEN_FOR_PATIENTS", string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Per-frame update; the order of the steps matters. Characters update before floors, and
        /// their walk post-updates run after floors. Departments refresh their waiting counts and
        /// codes before anything else reads them.
        /// </summary>
        public override void Update(int updateCount, float deltaTime)
        {
            foreach(Department department in m_departments)
            {
                department.UpdateWaitingPatientsCount();
                department.UpdateCodes();
            }

            // Time is scaled by updateCount, so a frame that runs several updates adds the
            // matching amount.
            m_state.m_noPathPopupTimeCounter += deltaTime * updateCount;
            if(m_state.m_noPathPopupReported && DayTime.Instance.RealTimeSecondsToIngameTimeHours(m_state.m_noPathPopupTimeCounter) > 1.0f) // Allow popup to report at least once per one hour of game time
            {
                m_state.m_noPathPopupReported = false;
            }

            // First check if hospital is supposed to be closed for patients.
            bool departmentAcceptsPatientsMightHaveChanged = false;
            bool hasEmergencyNightClinicNow = HasEmergencyNightClinic();
            // The notification is sent only when the night-clinic state changes, not every frame.
            if(m_state.m_openForPatientsNight != hasEmergencyNightClinicNow)
            {
                if(hasEmergencyNightClinicNow)
                {
                    NotificationManager.GetInstance().AddMessage(null, "NOTIF_NIGHT_CLINIC_OPEN", string.Empty, string.Empty, string.Empty);
                }
                else
                {
                    NotificationManager.GetInstance().AddMessage(null, "NOTIF_NIGHT_CLINIC_CLOSED", string.Empty, string.Empty, string.Empty);
                }

                m_state.m_openForPatientsNight = hasEmergencyNightClinicNow;
            }

            // The hospital opens the first time m_departments[0] accepts outpatients. Opening
            // contracts insurance companies and forces a patient spawn at the end of this frame.
            if(!m_state.m_openForPatients && m_departments[0].AcceptsOutpatients())
            {
                m_state.m_openForPatients = true;
                NotificationManager.GetInstance().AddMessage(null, "NOTIF_HOSPITAL_OPEN", string.Empty, string.Empty, string.Empty);
                InsuranceManager.Instance.ContractInsuranceCompanies();
                departmentAcceptsPatientsMightHaveChanged = true;
            }

            // Resets the per-frame counters before characters update, so these counters hold only
            // this frame's activity.
            m_currentHospitalStatus.Reset();

            UpdateCharacters(updateCount, deltaTime);

            foreach (Floor floor in m_floors)
            {
                floor.Update(updateCount, deltaTime);
            }

            PostUpdateCharacters();

            foreach(Department department in m_departments)
            {
                // Compares the live acceptance flags with the stored ones, then stores the live
                // values. A change in either flag for any department triggers the patient spawn
                // below.
                if(department.AcceptsInpatients() != department.m_departmentPersistentData.m_acceptsInpatients ||
                    department.AcceptsOutpatients() != department.m_departmentPersistentData.m_acceptsOutpatients)
                {
                    departmentAcceptsPatientsMightHaveChanged = true;
                }

                department.m_departmentPersistentData.m_acceptsInpatients = department.AcceptsInpatients();
                department.m_departmentPersistentData.m_acceptsOutpatients = department.AcceptsOutpatients();
            }

            if(departmentAcceptsPatientsMightHaveChanged)
            {
                InsuranceManager.Instance.SpawnPatients(true);
            }
        }

        /// <summary>
        /// Closes the current day. First it pads the history with empty days until it holds
        /// GetDay() - 2 entries. Then it finalises today's statistics, appends them and merges them
        /// into the all-time totals. Unless the history was already longer, the new entry lands at
        /// index GetDay() - 2, the index GetPreviousStatistics reads. For example, on day 5 with
        /// one stored entry, two empty entries are added, and today's statistics go to index 3.
        /// </summary>
        public void SwitchToNewStatistics()
        {
            while (m_state.m_statisticsHistory.Count < DayTime.Instance.GetDay() - 2)
            {
                // Adding missing statistics - in case day was increased during over midnight code execution.
                m_state.m_statisticsHistory.Add(new DailyStatistics(m_state.m_statisticsHistory.Count));
                Debug.LogWarning("Added missing hospital statistics to history - was there an error over midnight?");
            }

            m_state.m_dailyStatistics.Calculate(null, null);
            m_state.m_statisticsHistory.Add(m_state.m_dailyStatistics);
            m_state.m_allTimeStatistics.MergeFrom(m_state.m_statisticsHistory[m_state.m_statisticsHistory.Count - 1]);
            m_state.m_dailyStatistics = new DailyStatistics();
        }

        /// <summary>
        /// Rebuilds today's hospital statistics from the departments. Income and wages are summed,
        /// with wages stored as negative numbers. Each department's own statistics are then
        /// recalculated against its previous day, and the patient counts are summed. Reputation is
        /// the average over departments with a working clinic or hospitalization, plus adjustments.
        /// For example, departments at 0.6 and 0.8 average 0.7. One failed event (-0.1), a balance
        /// of -6000 (-0.1) and 5% insurance bonus (+0.05) then give 0.55.
        /// </summary>
        public void UpdateCurrentStatistics()
        {
            int treatedPatients = 0;
            int untreatedPatients = 0;
            int deadPatients = 0;
            int wrongDiagnosis = 0;

            float reputation = 0.0f;
            int reputationDepartmentCount = 0;

            int incomeClinic = 0;
            int incomeHospitalization = 0;
            int incomeFood = 0;

            int wagesClinic = 0;
            int wagesHospitalization = 0;
            
            foreach(Department department in m_departments)
            {
                DailyStatistics dailyStatistics = department.GetComputedStatistics(DayTime.Instance.GetDay());
                incomeClinic += dailyStatistics.m_incomeClinic;
                incomeHospitalization += dailyStatistics.m_incomeHospitalization;
                incomeFood += dailyStatistics.m_incomeFood;
                wagesClinic -= dailyStatistics.m_wagesClinic;
                wagesHospitalization -= dailyStatistics.m_wagesHospitalization;
            }

            m_state.m_dailyStatistics.m_incomeClinic = incomeClinic;
            m_state.m_dailyStatistics.m_incomeHospitalization = incomeHospitalization;
            m_state.m_dailyStatistics.m_incomeFood = incomeFood;
            m_state.m_dailyStatistics.m_wagesClinic = wagesClinic;
            m_state.m_dailyStatistics.m_wagesHospitalization = wagesHospitalization;

            foreach (Department department in m_departments)
            {
                DailyStatistics todayStatistics = department.m_departmentPersistentData.m_todaysStatistics;
                // Yesterday's entry sits at index GetDay() - 2. On day 1, or when the list is too
                // short, there is none and null is passed on.
                DailyStatistics prevStatistics = (DayTime.Instance.GetDay() > 1 && department.m_departmentPersistentData.m_statistics.Count > 0 && department.m_departmentPersistentData.m_statistics.Count > DayTime.Instance.GetDay() - 2) ? (department.m_departmentPersistentData.m_statistics[DayTime.Instance.GetDay() - 2]) : null;
                todayStatistics.m_averageSatisfactionStaff = (float)department.GetAverageSatisfactionStaff();
                todayStatistics.m_averageSatisfactionPatients = (float)department.GetAverageSatisfactionPatients();
                department.UpdateAverageWaitingTimes(todayStatistics);
                todayStatistics.Calculate(department.m_departmentPersistentData.m_departmentType.Entry, prevStatistics);
                if(department.HasWorkingClinic() ||
                    department.HasWorkingHospitalization())
                {
                    reputation += todayStatistics.m_reputation;
                    reputationDepartmentCount++;
                }
                treatedPatients += todayStatistics.m_treatedPatients;
                untreatedPatients += todayStatistics.m_untreatedPatients;
                deadPatients += todayStatistics.m_deadPatients;
                wrongDiagnosis += todayStatistics.m_incorrectlyDiagnosedPatients;
            }

            // With no working department the reputation stays 0, which avoids dividing by zero.
            if(reputationDepartmentCount > 0)
            {
                reputation /= reputationDepartmentCount;
            }

            m_state.m_dailyStatistics.m_treatedPatients = treatedPatients;
            m_state.m_dailyStatistics.m_untreatedPatients = untreatedPatients;
            m_state.m_dailyStatistics.m_deadPatients = deadPatients;
            m_state.m_dailyStatistics.m_incorrectlyDiagnosedPatients = wrongDiagnosis;

            // Calculate runs before reputation is assigned, so the value set next is not
            // overwritten by it.
            m_state.m_dailyStatistics.Calculate(null, null);
            m_state.m_dailyStatistics.m_reputation = reputation + GetEventReputationModifier() * 0.1f + GetBudgetReputationModifier() * 0.1f + GetInsuranceReputationModifier();

            if(CheckCompleteHospitalization())
            {
                AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_COMPLETE_HOSPITAL"));
            }
        }

        /// <summary>
        /// Updates each character and then moves its grid entry on the floor it is walking on. An
        /// exception from one character is logged and reported, and the loop goes on to the next
        /// one. A second pass dismisses employees who are both fired and hidden. It steps i back
        /// because DismissCharacter removes the entry from the list.
        /// </summary>
        private void UpdateCharacters(int updateCount, float deltaTime)
        {
            for (int i = 0; i < m_characters.Count; i++)
            {
                try
                {
                    m_characters[i].Update(updateCount, deltaTime);
                    if (m_characters[i].GetComponent<GridComponent>() != null)
                    {
                        Floor floor = m_characters[i].GetComponent<WalkComponent>().Floor;

                        floor.m_grid.UpdateGridObject(m_characters[i].GetComponent<GridComponent>());
                    }
                }
                catch (System.Exception exception)
                {
                    Debug.LogError(exception.GetType() + exception.StackTrace);
                    AnalyticsManager.Instance.ReportException(exception);
                }
            }

            for (int i = 0; i < m_characters.Count; i++)
            {
                if (m_characters[i].GetComponent<EmployeeComponent>() != null && 
                    m_characters[i].GetComponent<EmployeeComponent>().IsFired() && 
                    m_characters[i].GetComponent<Behavior>().IsHidden())
                {
                    DismissCharacter(m_characters[i]);
                    --i;
                }
            }
        }

        /// <summary>
        /// Every character must have a WalkComponent. Post-updates run only after all floors have
        /// updated.
        /// </summary>
        private void PostUpdateCharacters()
        {
            for (int i = 0; i < m_characters.Count; i++)
            {
                m_characters[i].GetComponent<WalkComponent>().PostUpdate();
            }
        }

        /// <summary>
        /// Iterates over a copy because DismissCharacter removes from m_characters. The procedure,
        /// lab and notification managers are reset both before and after the removals, so nothing
        /// they hold points at a removed character.
        /// </summary>
        public void DebugDeleteCharacters()
        {
            List<Entity> characters = new List<Entity>();
            characters.AddRange(m_characters);
            ProcedureManager.GetInstance().Reset();
            LabProcedureManager.Instance.Reset();
            NotificationManager.GetInstance().Reset();
            foreach(Entity character in characters)
            {
                DismissCharacter(character);
            }

            ProcedureManager.GetInstance().Reset();
            LabProcedureManager.Instance.Reset();
            NotificationManager.GetInstance().Reset();
            Validate();
        }

        /// <summary>
        /// Removes only patients and skips the per-character full validation. The hospital is
        /// validated once at the end, after the insurance, procedure, lab and notification state
        /// has been reset.
        /// </summary>
        public void DebugDeletePatients()
        {
            List<Entity> characters = new List<Entity>();
            characters.AddRange(m_characters);
            foreach(Entity character in characters)
            {
                if(character.GetComponent<BehaviorPatient>() != null)
                {
                    DismissCharacter(character, false);
                }
            }

            InsuranceManager.Instance.Reset();
            ProcedureManager.GetInstance().DEBUG_ResetProcedures();
            LabProcedureManager.Instance.Reset();
            NotificationManager.GetInstance().Reset();
            Validate();
        }

        public void Validate()
        {
            foreach (Floor floor in m_floors)
            {
                floor.Validate();
            }

            ValidateDepartments();
        }

        /// <summary>
        /// Removes a character from every place that refers to it, in this order: its department as
        /// employee or patient, the controlled-doctor list and selection, m_characters, every room
        /// queue, and every floor's grid. Only then is it destroyed, and doctors and nurses
        /// treating it lose it as their current patient. Afterwards either the whole hospital is
        /// validated, or, for an employee, only the employee's department. Its portrait and
        /// bookmark are dropped last.
        /// </summary>
        public void DismissCharacter(Entity character, bool validateWholeHospital = true)
        {
            bool isEmployee = character.GetComponent<EmployeeComponent>() != null;
            if (isEmployee)
            {
                character.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity().RemoveCharacter(character);
                if(character.GetComponent<BehaviorDoctor>() != null)
                {
                    m_state.m_controlledDoctors.Remove(character);
                    if(m_state.m_selectedControlledDoctor == character)
                    {
                        m_state.m_selectedControlledDoctor = null;
                    }
                }
            }
            // A patient's department pointer is checked first, so a patient with no valid
            // department is skipped here.
            if (character.GetComponent<BehaviorPatient>() != null && character.GetComponent<BehaviorPatient>().m_state.m_department.CheckEntity())
            {
                character.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity().RemovePatient(character);
            }
            m_characters.Remove(character);

            // Remove from all rooms queues.
            foreach (Floor floor in m_floors)
            {
                foreach (Room room in floor.m_rooms)
                {
                    if (room.m_roomPersistentData.m_characterQueue.Contains(character))
                    {
                        room.m_roomPersistentData.m_characterQueue.Remove(character);
                    }

                    if(room.m_roomPersistentData.m_characterQueueLab.Contains(character))
                    {
                        room.m_roomPersistentData.m_characterQueueLab.Remove(character);
                    }
                }

                // Removal is tried on every floor, because the character may be stored in any
                // floor's grid.
                floor.m_grid.RemoveGridObject(character.GetComponent<GridComponent>());
            }
            character.Destroy();

            // Clear remaining references.
            foreach (Entity other in m_characters)
            {
                if (other.GetComponent<BehaviorDoctor>() != null && other.GetComponent<BehaviorDoctor>().CurrentPatient == character)
                {
                    other.GetComponent<BehaviorDoctor>().CurrentPatient = null;
                }
                if (other.GetComponent<BehaviorNurse>()  != null && other.GetComponent<BehaviorNurse>().CurrentPatient == character)
                {
                    other.GetComponent<BehaviorNurse>().CurrentPatient = null;
                }
            }

            if (validateWholeHospital)
            {
                Validate();
            }
            else if(isEmployee)
            {
                character.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity().Validate();
            }

            PortraitManager.Instance.DestroyPortraitGeometry(character);
            BookmarkedCharacterManager.Instance.RemoveCharacter(character);
        }

        /// <summary>
        /// Picks a weighted random open department that can take the given mobility. Mobile
        /// patients need outpatient acceptance and mobile diagnoses; immobile and helicopter
        /// patients need inpatient acceptance and their own diagnosis list. The weight is scaled by
        /// an active world-event modifier and truncated to an int; for example, 10 × 1.5 gives 15.
        /// Returns null when no department qualifies.
        /// </summary>
        public Department GetRandomDepartmentWithDiagnoses(PatientMobility patientMobility)
        {
            WeightedRandomizer<Department> randomizer = new WeightedRandomizer<Department>();

            foreach (Department department in m_departments)
            {
                if(department.IsClosed())
                {
                    continue;
                }

            
                if (patientMobility == PatientMobility.MOBILE && (!department.AcceptsOutpatients() || department.GetDepartmentType().DiagnosisRandomizerMobile.Count == 0))
                {
                    continue;
                }

                if (patientMobility == PatientMobility.IMOBILE && (!department.AcceptsInpatients() || department.GetDepartmentType().DiagnosisRandomizerImmobile.Count == 0))
                {
                    continue;
                }

                if (patientMobility == PatientMobility.HELICOPTER && (!department.AcceptsInpatients() || department.GetDepartmentType().DiagnosisRandomizerHelicopter.Count == 0))
                {
                    continue;
                }

                int weight = department.m_departmentPersistentData.m_departmentType.Entry.PatientGenerationWeight;
                if(WorldEventManager.Instance.IsDepartmentModifierActive(department.GetDepartmentType()))
                {
                    weight = (int)(weight * WorldEventManager.Instance.GetDepartmentModifier());
                }

                randomizer.AddObject(department, weight);
            }

            return randomizer.Count != 0 ? randomizer.GetRandomValue() : null;
        }

        /// <summary>
        /// If this produces no candidate, the choice falls back to
        /// GetRandomDepartmentWithDiagnoses, so the result can be an open department or null.
        /// </summary>
        public Department GetRandomClosedDepartmentWithDiagnoses(PatientMobility patientMobility)
        {
            WeightedRandomizer<Department> randomizer = new WeightedRandomizer<Department>();
            foreach(Department department in m_departments)
            {
                int weight = department.m_departmentPersistentData.m_departmentType.Entry.PatientGenerationWeight;
                if (department.IsClosed())
                {
                    randomizer.AddObject(department, weight);
                }

                if(patientMobility == PatientMobility.MOBILE && (department.AcceptsOutpatients() || department.GetDepartmentType().DiagnosisRandomizerMobile.Count == 0))
                {
                    continue;
                }
                if(patientMobility == PatientMobility.IMOBILE && (department.AcceptsInpatients() || department.GetDepartmentType().DiagnosisRandomizerImmobile.Count == 0))
                {
                    continue;
                }

                if(WorldEventManager.Instance.IsDepartmentModifierActive(department.GetDepartmentType()))
                {
                    weight = (int)(weight * WorldEventManager.Instance.GetDepartmentModifier());
                }

                randomizer.AddObject(department, weight);
            }

            return randomizer.Count != 0 ? randomizer.GetRandomValue() : GetRandomDepartmentWithDiagnoses(patientMobility);
        }

        /// <summary>
        /// Returns the number of departments with working hospitalization minus the count passed
        /// in. For example, 3 working and an argument of 2 give 1.
        /// </summary>
        public int CheckDepartmentHospitalization(int functionalHospitalization)
        {
            int hospitalizationDepartmentsCount = 0;
            foreach(Department department in m_departments)
            {
                if(department.HasWorkingHospitalization())
                {
                    ++hospitalizationDepartmentsCount;
                }
            }

            return hospitalizationDepartmentsCount - functionalHospitalization;
        }
        public Department GetActiveDepartment()
        {
            return m_activeDepartment.GetEntity();
        }

        public void DirtyAllPatientExamintionLists()
        {
            foreach(Entity entity in m_characters)
            {
                if(entity.GetComponent<BehaviorPatient>() != null)
                {
                    entity.GetComponent<BehaviorPatient>().m_examinationsDirty = true;
                }
            }
        }

        public int CountDoctors()
        {
            int doctorCount = 0;
            foreach (Department department in m_departments)
            {
                doctorCount += department.m_departmentPersistentData.m_doctors.Count;
            }
            return doctorCount;
        }

        /// <summary>
        /// Sums the ICU anesthesiologists for the shift across departments and divides by the
        /// number of department types with a day minimum above zero. This is integer division, so 5
        /// anesthesiologists over 2 departments gives 2.
        /// </summary>
        public int CountAnesteziologistICU(Shift shift)
        {
            int anesteziologistCount = 0;
            int departmentThatNeedAnesteziologists = 0;


            if(shift == Shift.DAY)
            {
                foreach(Department department in m_departments)
                {
                    anesteziologistCount += department.m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsDayICU;
                }
            }

            else
            {
                foreach (Department department in m_departments)
                {
                    anesteziologistCount += department.m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsNightICU;
                }
            }

            foreach(Department department in m_departments)
            {
                if(department.m_departmentPersistentData.m_departmentType.Entry.MinAnestezilogistDay > 0)
                    departmentThatNeedAnesteziologists++;
            }

            return anesteziologistCount / departmentThatNeedAnesteziologists;

        }

        public int CountNurses()
        {
            int nurseCount = 0;
            foreach (Department department in m_departments)
            {
                nurseCount += department.m_departmentPersistentData.m_nurses.Count;
            }
            return nurseCount;
        }

        public int CountLabSpecialists()
        {
            int labSpecialistCount = 0;
            foreach (Department department in m_departments)
            {
                labSpecialistCount += department.m_departmentPersistentData.m_labSpecialists.Count;
            }
            return labSpecialistCount;
        }

        public int CountJanitors()
        {
            int janitorsCount = 0;
            foreach (Department department in m_departments)
            {
                janitorsCount += department.m_departmentPersistentData.m_civilianEmployees.Count;
            }
            return janitorsCount;
        }

        /// <summary>
        /// Counts patients in any state except left, spawned, overridden by hospitalization or
        /// spawned from disabled insurance. Every pointer in the patient lists must resolve to an
        /// entity with a BehaviorPatient.
        /// </summary>
        public int CountWaitingPatients()
        {
            int waitingPatients = 0;
            foreach (Department department in m_departments)
            {
                foreach (EntityIDPointer<Entity> patient in department.m_departmentPersistentData.m_patients)
                {
                    if(patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState != PatientState.Left &&
                        patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState != PatientState.Spawned &&
                        patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState != PatientState.OverriddenByHospitalization &&
                        patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState != PatientState.SpawnedFromDisabledInsurance)
                    {
                        waitingPatients++;
                    }
                }
            }
            return waitingPatients;
        }

        /// <summary>
        /// Counts patients whose behaviour is overridden by hospitalization and who are not dead.
        /// </summary>
        public int CountHospitalizedPatients()
        {
            int hospitalizedPatients = 0;
            foreach (Department department in m_departments)
            {
                foreach (EntityIDPointer<Entity> patient in department.m_departmentPersistentData.m_patients)
                {
                    if (patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.OverriddenByHospitalization &&
                        patient.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState != HospitalizationState.Dead)
                    {
                        hospitalizedPatients++;
                    }
                }
            }
            return hospitalizedPatients;
        }

        public bool HasAnyInpatientDepartment()
        {
            foreach(Department department in m_departments)
            {
                // Requires immobile diagnoses and inpatient acceptance.
                if(department.GetDepartmentType().DiagnosisRandomizerImmobile.Count > 0 && department.AcceptsInpatients())
                {
                    return true;
                }
            }

            return false;
        }

        public void PayWages(Shift shift)
        {
            foreach(Department department in m_departments)
            {
                department.PayWages(shift);
            }
        }

        /// <summary>
        /// Counts rooms whose workload for the shift is NONE as underused and CRITICAL as overused.
        /// Rooms that show no workload statistics, or whose room pointer no longer resolves, are
        /// skipped.
        /// </summary>
        public void ReportRoomUsage(Shift shift)
        {
            int underusedRoomsCount = 0;
            int overusedRoomsCount = 0;

            foreach (Department department in m_departments)
            {
                foreach (EntityIDPointer<Room> roomPtr in department.m_departmentPersistentData.m_rooms)
                {
                    Room room = roomPtr.GetEntity();
                    if (room == null || !room.ShowsWorkloadStatistics())
                    {
                        continue;
                    }
                    // Rooms flagged MISSING_DLC are left out of usage counts.
                    if((room.m_roomPersistentData.m_valid & RoomValidity.MISSING_DLC) > 0)
                    {
                        continue;
                    }

                    if (shift == Shift.DAY)
                    {
                        if (room.GetWorkloadLevel(room.GetWorkloadDayPercent()) == WorkloadLevel.NONE)
                        {
                            ++underusedRoomsCount;
                        }
                        else if (room.GetWorkloadLevel(room.GetWorkloadDayPercent()) == WorkloadLevel.CRITICAL)
                        {
                            ++overusedRoomsCount;
                        }
                    }
                    else if (shift == Shift.NIGHT)
                    {
                        if (room.GetWorkloadLevel(room.GetWorkloadNightPercent()) == WorkloadLevel.NONE)
                        {
                            ++underusedRoomsCount;
                        }
                        else if (room.GetWorkloadLevel(room.GetWorkloadNightPercent()) == WorkloadLevel.CRITICAL)
                        {
                            ++overusedRoomsCount;
                        }
                    }
                }
            }

            if (shift == Shift.DAY)
            {
                NotificationManager.GetInstance().AddMessage(null, "NOTIF_ROOM_USAGE_STATS_DAY", underusedRoomsCount.ToString(), overusedRoomsCount.ToString(), string.Empty, 103);
            }
            else
            {
                NotificationManager.GetInstance().AddMessage(null, "NOTIF_ROOM_USAGE_STATS_NIGHT", underusedRoomsCount.ToString(), overusedRoomsCount.ToString(), string.Empty, 104);
            }
        }

        /// <summary>
        /// With the limit disabled this is never reached. Otherwise the extended or the normal
        /// tweakable limit applies. A count equal to the limit already counts as reached.
        /// </summary>
        public bool ReachedCharacterLimit()
        {
            if(SettingsManager.Instance.m_gameSettings.m_disabledEmployeeLimit.m_value)
            {
                return false;
            }
            else if(SettingsManager.Instance.m_gameSettings.m_extendedEmployeeLimit.m_value)
            {
                return CountEmployees() >= Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EMPLOYEE_LIMIT_EXTENDED").Value;
            }

            return CountEmployees() >= Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EMPLOYEE_LIMIT").Value;
        }

        public int CountEmployees()
        {
            int count = 0;
            foreach(var it in m_characters)
            {
                if(it.GetComponent<EmployeeComponent>() != null && it.GetComponent<BehaviorParamedic>() == null) // Paramedic is considered different character type
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Today counts as one profit day when profitable, then history is counted backwards until
        /// the first day without profit. The history streak is counted even when today is not
        /// profitable. For example, a loss today after three profitable days returns 3.
        /// </summary>
        public int GetProfitDaysInARow()
        {
            int days = 0;
            if (m_state.m_dailyStatistics.m_profit > 0)
            {
                days++;
            }

            for (int i = m_state.m_statisticsHistory.Count - 1; i >= 0; i--)
            {
                if (m_state.m_statisticsHistory[i].m_profit > 0)
                {
                    days++;
                }
                else
                {
                    break;
                }
            }
            return days;
        }

        /// <summary>
        /// A star rating is turned into a reputation threshold by dividing by 5; for example, 4
        /// stars needs a reputation of at least 0.8. Only finished days in the history are counted.
        /// </summary>
        public int GetPrestigeDaysInARow(float stars)
        {
            int days = 0;
            for (int i = m_state.m_statisticsHistory.Count - 1; i >= 0; i--)
            {
                if (m_state.m_statisticsHistory[i].m_reputation >= stars / 5.0f)
                {
                    days++;
                }
                else
                {
                    break;
                }
            }

            return days;
        }

        /// <summary>
        /// Counts finished days backwards while profit is at least money. Today is not included.
        /// </summary>
        public int GetIcomeDaysInARow(int money)
        {
            int days = 0;
            for (int i = m_state.m_statisticsHistory.Count - 1; i >= 0; i--)
            {
                if (m_state.m_statisticsHistory[i].m_profit >= money)
                {
                    days++;
                }
                else
                {
                    break;
                }
            }

            return days;
        }

        /// <summary>
        /// Grants the good-prestige payment percent only when yesterday's reputation was strictly
        /// above the good threshold. Without yesterday's data it returns 0.
        /// </summary>
        public int GetPrestigeInsurancePaymentModifierLastDay()
        {
            DailyStatistics dailyStatistics = GetPreviousStatistics();
            return dailyStatistics == null ? 0 : (dailyStatistics.m_reputation > Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_GOOD_PRESTIGE").Value ? Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_GOOD_PRESTIGE_PAYMENT_PERCENT").Value : 0);
        }

        /// <summary>
        /// Without yesterday's data the modifier is a neutral 100.
        /// </summary>
        public int GetPrestigePatientsModifierLastDay()
        {
            DailyStatistics dailyStatistics = GetPreviousStatistics();
            if(dailyStatistics == null)
            {
                return 100;
            }

            int modifier = GetPrestigePatientsModifier(dailyStatistics.m_reputation);
            return modifier;
        }

        public int GetPrestigePatientsModifier()
        {
            if(m_state.m_dailyStatistics == null)
            {
                return 100;
            }

            int modifier = GetPrestigePatientsModifier(m_state.m_dailyStatistics.m_reputation);
            return modifier;
        }

        /// <summary>
        /// Maps reputation to a patient-count percentage. Below the bad threshold it returns the
        /// minimum percent. At or above the good threshold it returns 100 plus the bonus. Between
        /// the two it rises linearly from the minimum to 100. For example, with bad 0.2, good 0.8
        /// and a minimum of 50, a reputation of 0.5 gives 50 + (0.3 / 0.6 × 50) = 75.
        /// </summary>
        public int GetPrestigePatientsModifier(float prestige)
        {
            float badPrestige = Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_BAD_PRESTIGE").Value;
            float goodPrestige = Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_GOOD_PRESTIGE").Value;
            float prestigeRange = goodPrestige - badPrestige;
            int prestigeMinPercent = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_BAD_PRESTIGE_PATIENT_COUNT_PERCENT").Value;

            if(prestige < badPrestige)
            {
                return prestigeMinPercent;
            }

            if(prestige >= goodPrestige)
            {
                return 100 + Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_GOOD_PRESTIGE_PATIENT_BONUS_PERCENT").Value;
            }

            return prestigeMinPercent + (int)((prestige - badPrestige) / prestigeRange * (100 - prestigeMinPercent));

        }

        /// <summary>
        /// Reads the entry at index GetDay() - 2, the slot SwitchToNewStatistics fills for the
        /// previous day. Returns null on day 1 or when the history is shorter than that.
        /// </summary>
        public DailyStatistics GetPreviousStatistics()
        {
            if (DayTime.Instance == null)
                return null;
            
            DailyStatistics dailyStatistics = (DayTime.Instance.GetDay() > 1 && m_state.m_statisticsHistory.Count > 0 && m_state.m_statisticsHistory.Count > DayTime.Instance.GetDay() - 2) ? (m_state.m_statisticsHistory[DayTime.Instance.GetDay() - 2]) : null;
            return dailyStatistics;
        }

        /// <summary>
        /// Failed events take precedence over successful ones: any failure gives -1 or -2, whatever
        /// the number of successes. The result is scaled by 0.1 in UpdateCurrentStatistics.
        /// </summary>
        public int GetEventReputationModifier()
        {
            int factor = 0;

            if(m_state.m_dailyStatistics.m_failedEvents > 1)
            {
                factor = -2;
            }
            else if(m_state.m_dailyStatistics.m_failedEvents == 1)
            {
                factor = -1;
            }
            else if(m_state.m_dailyStatistics.m_successfullEvents > 1)
            {
                factor = 2;
            }
            else if(m_state.m_dailyStatistics.m_successfullEvents == 1)
            {
                factor = 1;
            }

            return factor;
        }

        /// <summary>
        /// Only a negative balance lowers reputation: below -5000 gives -1, below -100000 gives -2.
        /// </summary>
        public int GetBudgetReputationModifier()
        {
            int factor = 0;

            if(m_state.m_budget.m_currentBalance < -100000)
            {
                factor = -2;
            }
            else if(m_state.m_budget.m_currentBalance < -5000)
            {
                factor = -1;
            }

            return factor;
        }

        /// <summary>
        /// Adds up the positive prestige bonus percents of all insurance companies and turns the
        /// sum into a fraction; for example, 5 and 10 give 0.15.
        /// </summary>
        public float GetInsuranceReputationModifier()
        {
            float modifier = 0.0f;
            foreach(InsuranceCompany insuranceCompany in InsuranceManager.Instance.m_state.m_insuranceCompanies)
            {
                if(insuranceCompany.m_prestigeBonusPercent > 0)
                {
                    modifier += insuranceCompany.m_prestigeBonusPercent;
                }
            }

            return modifier / 100.0f;
        }

        /// <summary>
        /// False as soon as a department type that lists required rooms, and needs specific staff,
        /// does not accept the matching kind of patient. Types whose room list is null are not
        /// checked for that kind.
        /// </summary>
        public bool CheckCompleteHospitalization()
        {
            foreach(Department department in m_departments)
            {
                if(department != null && department.m_departmentPersistentData.m_departmentType.Entry.RequiredRoomsHospitalization != null)
                {
                    if(!department.m_departmentPersistentData.m_departmentType.Entry.NoSpecificStaffRequired && !department.AcceptsInpatients())
                    {
                        return false;
                    }
                }

                if(department != null && department.m_departmentPersistentData.m_departmentType.Entry.RequiredRoomsClinic != null)
                {
                    if(!department.m_departmentPersistentData.m_departmentType.Entry.NoSpecificStaffRequired && !department.AcceptsOutpatients())
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public bool CheckFunctionalHospitalization()
        {
            foreach(Department department in m_departments)
            {
                if(department.HasWorkingHospitalization())
                {
                    return true;
                }
            }

            return false;
        }

        public void ResetStatistics()
        {
            foreach(Department department in m_departments)
            {
                if(department != null)
                {
                    department.m_departmentPersistentData.m_statistics.Clear();
                    department.m_departmentPersistentData.m_todaysStatistics = new DailyStatistics();
                }
            }

            m_state.m_statisticsHistory.Clear();
            m_state.m_allTimeStatistics = new DailyStatistics();
            m_state.m_dailyStatistics = new DailyStatistics();
        }

        public int GetCollapsedPatientCount()
        {
            int patientCount = 0;
            foreach(Department department in m_departments)
            {
                foreach(EntityIDPointer<Entity> patient in department.m_departmentPersistentData.m_patients)
                {
                    if(patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_medicalCondition.HasActiveCollapseSymptom())
                    {
                        patientCount++;
                    }
                }
            }

            return patientCount;
        }

        public void DEBUG_ValidateFloors()
        {
            foreach(Floor floor in m_floors)
            {
                floor.Validate();
            }
        }

        /// <summary>
        /// Runs every floor check in this order: floor validation, waiting-room data, door links,
        /// static navigation, accessibility for staff and for patients, and rooms. Departments are
        /// validated once afterwards.
        /// </summary>
        public void DEBUG_ValidateAll()
        {
            foreach(Floor floor in m_floors)
            {
                floor.Validate();
                floor.UpdateWaitingRoomData();
                floor.ConnectDoors();
                floor.UpdateStaticNavigationData();
                floor.ValidateAccessibility();
                floor.ValidateAccessibilityPatients();
                floor.ValidateRooms();
            }

            ValidateDepartments();
        }

        /// <summary>
        /// True only when the emergency department exists and runs a working night clinic.
        /// </summary>
        public bool HasEmergencyNightClinic()
        {
            Department emergencyDepartment = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
            if(emergencyDepartment != null && emergencyDepartment.HasWorkingNightClinic())
            {
                return true;
            }

            return false;
        }

        public void RotateCameraCW()
        {
            m_state.m_rotation = MapEditorController.RotateDirection90CW(m_state.m_rotation);
        }

        public void RotateCameraCCW()
        {
            m_state.m_rotation = MapEditorController.RotateDirection90CCW(m_state.m_rotation);
        }

        public bool IsZombieTime()
        {
            // The zombie-mode setting turns this on whatever the system date is.
            bool isZombieTime = System.DateTime.Now.Month == 10 && System.DateTime.Now.Day == 31; // Only on Halloween

            return isZombieTime || SettingsManager.Instance.m_gameSettings.m_zombieMode.m_value;
        }

        /// <summary>
        /// Returns the first civilian of the administrative department whose home room type is the
        /// janitor-admin room and who has not been fired. Returns null without that department or
        /// without such an employee.
        /// </summary>
        public Entity GetJanitorManager()
        {
            Department administration = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));
            GameDBRoomType homeRoomLegacy = Database.Instance.GetEntry<GameDBRoomType>("DLC_ROOM_TYPE_JANITOR_ADMIN");

            if(administration != null)
            {
                foreach(EntityIDPointer<Entity> civilian in administration.m_departmentPersistentData.m_civilianEmployees)
                {
                    EmployeeComponent employeeComponent = civilian.GetEntity().GetComponent<EmployeeComponent>();
                    GameDBRoomType homeRoom = employeeComponent.GetHomeRoomType();
                    if(homeRoom == homeRoomLegacy && !employeeComponent.m_state.m_fired)
                    {
                        return civilian.GetEntity();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Characters whose own home room is the janitor-admin room or the gift shop never report a
        /// manager, so a manager is never counted as its own manager.
        /// </summary>
        public bool HasJanitorManager(Entity character)
        {
            Department administration = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));
            GameDBRoomType homeRoomLegacy = Database.Instance.GetEntry<GameDBRoomType>("DLC_ROOM_TYPE_JANITOR_ADMIN");
            GameDBRoomType homeRoomGiftShop = Database.Instance.GetEntry<GameDBRoomType>("DLC_ROOM_TYPE_GIFT_SHOP");
            GameDBRoomType characterHomRoom = character.GetComponent<EmployeeComponent>().GetHomeRoomType();

            if(administration != null && characterHomRoom != homeRoomLegacy && characterHomRoom != homeRoomGiftShop)
            {
                foreach(EntityIDPointer<Entity> civilian in administration.m_departmentPersistentData.m_civilianEmployees)
                {
                    EmployeeComponent employeeComponent = civilian.GetEntity().GetComponent<EmployeeComponent>();
                    GameDBRoomType homeRoom = employeeComponent.GetHomeRoomType();
                    if(homeRoom == homeRoomLegacy && !employeeComponent.m_state.m_fired)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs only when the DLC tweakable entry exists. Every janitor gets the janitor manager as
        /// supervisor when there is one; otherwise the supervisor is chosen by department. Boss
        /// modifiers are recalculated either way.
        /// </summary>
        public void UpdateJanitorBosses()
        {
            bool hasDLC = (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null ? true : false);
            if(hasDLC)
            {
                Entity janitorManager = Instance.GetJanitorManager();

                foreach(Entity character in Instance.m_characters)
                {
                    if(character.GetComponent<BehaviorJanitor>() != null)
                    {
                        if(janitorManager != null)
                        {
                            character.GetComponent<EmployeeComponent>().m_state.m_supervisor = janitorManager;
                        }
                        else
                        {
                            CheckDepartmentJanitorBoss(character);
                        }
                        character.GetComponent<EmployeeComponent>().CheckBossModifiers();
                    }
                }
            }
        }

        // Checks who is the chief doctor of a department and assigns it to the janitors.
        public void CheckDepartmentJanitorBoss(Entity janitor)
        {
            // Supervisor is the emergency department's chief doctor for radiology, lab or
            // administrative janitors; otherwise it is the chief doctor of the janitor's own
            // department.
            Department department = janitor.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity();
            Department emergencyDepartment = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
            bool hasDLC = (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null ? true : false);

            if(emergencyDepartment.m_departmentPersistentData.m_chiefDoctor != null && (department.GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY")) ||
                (department.GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_LAB")) ||
                (hasDLC && department.GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE")))
            {
                janitor.GetComponent<EmployeeComponent>().m_state.m_supervisor = emergencyDepartment.m_departmentPersistentData.m_chiefDoctor;
            }
            else
            {
                janitor.GetComponent<EmployeeComponent>().m_state.m_supervisor = department.m_departmentPersistentData.m_chiefDoctor;
            }
        }

        // Chooses random staff members and gives them the infection modifier.
        public void InfectHospitalStaff()
        {
            // Employees are every character that is not a patient, paramedic, visitor or
            // pedestrian.
            List<Entity> employees = new List<Entity>();
            foreach(Entity entity in Instance.m_characters)
            {
                if(entity.GetComponent<BehaviorPatient>() == null && entity.GetComponent<BehaviorParamedic>() == null && entity.GetComponent<BehaviorVisitor>() == null && entity.GetComponent<BehaviorPedestrian>() == null)
                {
                    employees.Add(entity);
                }
            }
            // The share is applied as a whole-number divisor. For example, 40 employees at 20%
            // give 40 / (100 / 20) = 8 picks. Picks are random with replacement, so the same
            // employee can be chosen more than once.
            int charactersToInfect = employees.Count / (100 / WorldEventManager.Instance.GetInfectedStaffPercent());

            for(int i = 0; i < charactersToInfect; i++)
            {
                int index = UnityEngine.Random.Range(0, employees.Count);
                employees[index].GetComponent<MoodComponent>().AddSatisfactionModifier("DLC_INFECTED");
            }
        }

        // Removes the infection modifier from everyone.
        public void CureInfectedHospitalStaff()
        {
            List<Entity> employees = new List<Entity>();
            foreach(Entity entity in Instance.m_characters)
            {
                if(entity.GetComponent<BehaviorPatient>() == null && entity.GetComponent<BehaviorParamedic>() == null && entity.GetComponent<BehaviorVisitor>() == null && entity.GetComponent<BehaviorPedestrian>() == null)
                {
                    employees.Add(entity);
                }
            }
            foreach(Entity employee in employees)
            {
                if(employee.GetComponent<MoodComponent>().HasSatisfactionModifier("DLC_INFECTED"))
                {
                    employee.GetComponent<MoodComponent>().RemoveSatisfactionModifier("DLC_INFECTED");
                }
            }
        }

        // Updates the short cut index to take new departments into account
        public void UpdateDepartmentShortCutIndex()
        {
            // Gives DLC departments consecutive shortcut numbers from 1, in a fixed order:
            // infectious diseases, traumatology, then administrative and pathology, skipping any
            // DLC whose tweakable entry is missing.
            int shortCutIndex = 1;

            bool hasInfectiousDLC = (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_INFECTIOUS_DISEASES_ENABLED") != null ? true : false);
            bool hasAdminDLC = (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_ADMIN_PATHOLOGY_ENABLED") != null ? true : false);
            bool hasTraumatologyDLC = (Database.Instance.GetEntry<GameDBTweakableInt>("DLC_TRAUMATOLOGY_ENABLED") != null ? true : false);

            if(hasInfectiousDLC)
            {
                Department infectiousDepartment = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_INFECTIOUS_DISEASES_DEPARTMENT"));
                infectiousDepartment.m_DLCIndex = shortCutIndex;
                shortCutIndex++;
            }

            if(hasTraumatologyDLC)
            {
                Department traumatologyDepartment = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_TRAUMATOLOGY_DEPARTMENT"));
                traumatologyDepartment.m_DLCIndex = shortCutIndex;
                shortCutIndex++;
            }

            if(hasAdminDLC)
            {
                Department administrationDepartment = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_ADMINISTRATIVE"));
                administrationDepartment.m_DLCIndex = shortCutIndex;
                shortCutIndex++;

                Department pathoLaboratoryDepartment = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DLC_DPT_PATHOLOGY"));
                pathoLaboratoryDepartment.m_DLCIndex = shortCutIndex;
                shortCutIndex++;
            }
        }
    }
}
