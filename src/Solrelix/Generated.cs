/*
 * Holds the saved state of one running hospital procedure and the base class that procedure
 * scripts derive from. ProcedureScriptPersistentData keeps the script's class name, a state string
 * with its elapsed time, the database link to an examination, treatment or procedure, and twenty
 * float parameters. ProcedureScript creates that object in its constructor, hands it out through
 * GetPersistentData, and reaches the room, patient, staff and equipment through the ProcedureScene
 * stored in it. Derived scripts run a string-keyed state machine through SwitchState and the
 * virtual ScriptUpdate, Activate and ReceiveMessage hooks. Scene claiming is paired:
 * SetOwnerOfEquipment and SetPatientToStaff take the room, equipment and staff, and
 * ResetOwnerOfEquipment and ResetPatientReservationInfo give them back.
 */
using System;
using System.Text;
using UnityEngine;
using GLib;

namespace Solrelix
{
    /// <summary>
    /// Public-field state of one procedure script, returned by ProcedureScript.GetPersistentData as
    /// the entity's persistent data.
    /// </summary>
    public class ProcedureScriptPersistentData
    {
        /// <summary>
        /// Filled by the ProcedureScript constructor with the runtime class name of the concrete
        /// script, so a subclass named X stores "X".
        /// </summary>
        public string m_scriptName;
        /// <summary>
        /// Not created here; it must be assigned before any ProcedureScript helper that reads it
        /// runs, because those helpers dereference it without a null check.
        /// </summary>
        public ProcedureScene m_procedureScene;

        /// <summary>
        /// Written only by SwitchState; it stays null until the first switch.
        /// </summary>
        public string m_state;
        /// <summary>
        /// SwitchState resets this to 0; nothing in ProcedureScript advances it.
        /// </summary>
        public float m_timeInState;

        /// <summary>
        /// GetProcedure and GetProcedureLocID check these three pointers in the order procedure,
        /// examination, treatment, and the first non-null one decides the result.
        /// </summary>
        public GameDBPointer<GameDBExamination> m_examination;
        public GameDBPointer<GameDBTreatment> m_treatment;
        public GameDBPointer<GameDBProcedure> m_procedure;

        /// <summary>
        /// Twenty slots addressed directly by GetParam and SetParam; an index outside 0..19 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public float[] m_params = new float[20];
        /// <summary>
        /// Starts at -1; ProcedureScript neither reads nor writes it.
        /// </summary>
        public float m_employeeLevel = -1.0f;

        /// <summary>
        /// A direct procedure pointer wins; otherwise the procedure attached to the examination is
        /// used, then the one attached to the treatment. Returns null when none of the three is
        /// set.
        /// </summary>
        public GameDBProcedure GetProcedure()
        {
            if(m_procedure != null)
            {
                return m_procedure.Entry;
            }

            if(m_examination != null)
            {
                return m_examination.Entry.Procedure;
            }

            if(m_treatment != null)
            {
                return m_treatment.Entry.Procedure;
            }

            return null;
        }

        /// <summary>
        /// Uses the same priority as GetProcedure, but returns the DatabaseID of the set entry
        /// itself: for an examination this is the examination's ID, not its procedure's.
        /// SetPatientToStaff writes this string into employee reservations, and
        /// ResetPatientReservationInfo compares against it. Returns null when no pointer is set.
        /// </summary>
        public string GetProcedureLocID()
        {
            if (m_procedure != null)
            {
                return m_procedure.Entry.DatabaseID.ToString();
            }

            if (m_examination != null)
            {
                return m_examination.Entry.DatabaseID.ToString();
            }

            if (m_treatment != null)
            {
                return m_treatment.Entry.DatabaseID.ToString();
            }

            return null;
        }
    }

    /// <summary>
    /// Base class for procedure scripts. It gives derived scripts access to the scene, manages
    /// staff reservations and equipment ownership, and places, moves, voices and animates the
    /// characters taking part.
    /// </summary>
    public abstract class ProcedureScript : Entity
    {
        /// <summary>
        /// Distance from the table that AsssignPosition passes for every bed position.
        /// </summary>
        public const float DEFAULT_DISTANCE = 0.51f;
        /// <summary>
        /// AsssignPosition uses the chest offset for the plain positions and the head offset for
        /// the HEAD_* and *_UP positions.
        /// </summary>
        public const float SURGERY_OFFSET_CHEST = -0.25f;
        public const float SURGERY_OFFSET_HEAD = 0.25f;

        /// <summary>
        /// Not read anywhere in ProcedureScript.
        /// </summary>
        public const float STABILIZATION_DISTANCE = 0.6f;
        public const float STABILIZATION_OFFSET_CHEST = -0.35f;

        public const int PARAM_PROCEDURE_CONSTANT = 20;
        public const int PARAM_SURGERY_MAIN_SURGEON_CONSTANT = 10;
        public const int PARAM_SURGERY_ASSISTANT_DOCTOR_CONSTANT = 8;
        public const int PARAM_SURGERY_SURGERY_NURSE_CONSTANT = 8;

        /// <summary>
        /// Slot indices into the scene's m_equipment array for the two operating-table parts used
        /// by AsssignPosition and AsssignOrientation.
        /// </summary>
        public const int BED_HEAD = 0;
        public const int BED_LEGS = 1;

        /// <summary>
        /// Doctor slot read by both anesthesiologist helpers, meaning the second entry of
        /// m_doctors.
        /// </summary>
        private const int ANESTHESIOLOGIST = 1;
        public ProcedureScriptPersistentData m_stateData;

        public abstract bool IsIdle();

        /// <summary>
        /// Every script starts with fresh persistent data carrying its concrete class name. The
        /// scene and the database pointers stay null until something assigns them.
        /// </summary>
        public ProcedureScript()
            : base("ProcedureScript", 96u)
        {
            m_stateData = new ProcedureScriptPersistentData();
            m_stateData.m_scriptName = GetType().Name;
        }

        public override object GetPersistentData()
        {
            return m_stateData;
        }

        /// <summary>
        /// Empty hook for derived scripts; the base class does nothing per update.
        /// </summary>
        public virtual void ScriptUpdate(float deltaTime)
        {

        }

        public virtual void Activate()
        {

        }

        /// <summary>
        /// An infinite stored value is logged and replaced by 10 only in the returned value; the
        /// slot itself keeps the infinity, so the error repeats on every read. NaN and finite
        /// values pass through unchanged. Example: a slot holding 3.5 returns 3.5, and a slot
        /// holding +∞ logs and returns 10.
        /// </summary>
        public float GetParam(int index)
        {
            float param = m_stateData.m_params[index];

            if(float.IsInfinity(param))
            {
                Debug.LogError("Detected infinity parameter at index " + index + "!");
                return 10f;
            }

            return m_stateData.m_params[index];
        }
        /// <summary>
        /// Result is constant × efficiency multiplier ÷ skill; for example, constant 8, multiplier
        /// 1.5 and skill 2 give 6. The character must have an EmployeeComponent. In float division,
        /// a skill of 0 with a positive numerator gives positive infinity.
        /// </summary>
        public float GetActionTime(Entity character, int characterTimeConstant, float characterSkill)
        {
            return (((float)characterTimeConstant * character.GetComponent<EmployeeComponent>().GetEfficiencyTimeMultiplier()) / characterSkill);
        }

        /// <summary>
        /// No range or value check; GetParam is where infinities are noticed.
        /// </summary>
        public void SetParam(int index, float value)
        {
            m_stateData.m_params[index] = value;
        }

        /// <summary>
        /// Only the upper bound is checked: an index at or past the array length logs and returns
        /// null, and a negative index throws. A valid slot can still resolve to null, which is why
        /// callers such as SetOwnerOfEquipment skip null entries.
        /// </summary>
        public TileObject GetEquipment(int index)
        {
            EntityIDPointer<TileObject>[] equipment = m_stateData.m_procedureScene.m_equipment;

            if (equipment.Length <= index)
            {
                LogError("Equipment out of range: " + index);
                return null;
            }

            return equipment[index].GetEntity();
        }

        /// <summary>
        /// Same bounds pattern as GetEquipment, applied to the doctors list. GetNurse and
        /// GetIndistinctEmployee repeat it for their own lists.
        /// </summary>
        public Entity GetDoctor(int index)
        {
            var doctors = m_stateData.m_procedureScene.m_doctors;

            if (doctors.Count <= index)
            {
                LogError("Doctor out of range: " + index);
                return null;
            }

            return doctors[index].GetEntity();
        }

        public Entity GetNurse(int index)
        {
            var nurses = m_stateData.m_procedureScene.m_nurses;

            if (nurses.Count <= index)
            {
                LogError("Nurse out of range: " + index);
                return null;
            }

            return nurses[index].GetEntity();
        }

        public Entity GetIndistinctEmployee(int index)
        {
            var employees = m_stateData.m_procedureScene.m_indistinctEmployees;

            if (employees.Count <= index)
            {
                LogError("Indistinct employee out of range: " + index);
                return null;
            }

            return employees[index].GetEntity();
        }

        /// <summary>
        /// Unlike SetPatientToStaff, this does not null-check the patient pointer before resolving
        /// it.
        /// </summary>
        public Entity GetPatient()
        {
            return m_stateData.m_procedureScene.m_patient.GetEntity();
        }

        /// <summary>
        /// Marks this script as the room's current procedure owner and claims each equipment piece
        /// that has no owner yet. Pieces already owned by anything else are left alone, and entries
        /// that do not resolve are skipped. ResetOwnerOfEquipment reverses this.
        /// </summary>
        public void SetOwnerOfEquipment()
        {
            if (m_stateData.m_procedureScene.m_room != null)
            {
                m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_currentProcedureOwner = this;
            }

            foreach (EntityIDPointer<TileObject> item in m_stateData.m_procedureScene.m_equipment)
            {
                TileObject equipment = item.GetEntity();

                if (equipment == null)
                {
                    continue;
                }

                if (equipment.Owner == null)
                {
                    equipment.Owner = this;
                }
            }
        }

        /// <summary>
        /// Reserves the scene's staff for the patient under GetProcedureLocID, and records the
        /// patient as the last procedure patient on each doctor. Nothing happens when the patient
        /// pointer is null. When the patient resolves to an entity with an EmployeeComponent, the
        /// method returns before reserving anyone.
        /// </summary>
        public void SetPatientToStaff()
        {
            if (m_stateData.m_procedureScene.m_patient != null)
            {
                Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
                if(patientEntity != null && patientEntity.GetComponent<EmployeeComponent>() != null)
                {
                    return;
                }

                foreach (EntityIDPointer<Entity> item in m_stateData.m_procedureScene.m_doctors)
                {
                    if (item != null)
                    {
                        item.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_lastProcedurePatient = patientEntity;
                        item.GetEntity().GetComponent<EmployeeComponent>().SetReserved(m_stateData.GetProcedureLocID(), patientEntity);
                    }
                }

                foreach (EntityIDPointer<Entity> item in m_stateData.m_procedureScene.m_nurses)
                {
                    if (item != null)
                    {
                        item.GetEntity().GetComponent<EmployeeComponent>().SetReserved(m_stateData.GetProcedureLocID(), patientEntity);
                    }
                }

                if(m_stateData.m_procedureScene.m_labSpecialist != null)
                {
                    EntityIDPointer<Entity> labspecialist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
                    if(labspecialist != null)
                    {
                        labspecialist.GetEntity().GetComponent<EmployeeComponent>().SetReserved(m_stateData.GetProcedureLocID(), patientEntity);
                    }
                }

                if (m_stateData.m_procedureScene.m_janitor != null)
                {
                    EntityIDPointer<Entity> janitor = m_stateData.m_procedureScene.m_janitor.GetEntity();
                    if (janitor != null)
                    {
                        janitor.GetEntity().GetComponent<EmployeeComponent>().SetReserved(m_stateData.GetProcedureLocID(), patientEntity);
                    }
                }

                // An indistinct employee is handled as a doctor if it has BehaviorDoctor and as a
                // nurse if it has BehaviorNurse. The two checks are independent, so an entity with
                // both components is reserved twice.
                foreach (EntityIDPointer<Entity> item in m_stateData.m_procedureScene.m_indistinctEmployees)
                {
                    if(item != null && item.GetEntity().GetComponent<BehaviorDoctor>() != null)
                    {
                        item.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_lastProcedurePatient = patientEntity;
                        item.GetEntity().GetComponent<EmployeeComponent>().SetReserved(m_stateData.GetProcedureLocID(), patientEntity);
                    }

                    if (item != null && item.GetEntity().GetComponent<BehaviorNurse>() != null)
                    {
                        item.GetEntity().GetComponent<EmployeeComponent>().SetReserved(m_stateData.GetProcedureLocID(), patientEntity);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the room's owner and releases only the equipment this script owns. The object
        /// casts force reference equality, so a piece owned by another script keeps its owner.
        /// </summary>
        public void ResetOwnerOfEquipment()
        {
            if(m_stateData.m_procedureScene.m_room != null)
            {
                m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_currentProcedureOwner = null;
            }

            foreach (EntityIDPointer<TileObject> item in m_stateData.m_procedureScene.m_equipment)
            {
                TileObject equipment = item.GetEntity();

                if (equipment == null)
                {
                    continue;
                }

                if ((object)equipment.Owner == (object)this)
                {
                    equipment.Owner = null;
                }
            }
        }

        /// <summary>
        /// Clears the reservation of every resolved staff member in the scene, regardless of the
        /// patient. For doctors, when either the stored reservation or this script's ID is
        /// non-empty and the two differ, it logs a mismatch and clears anyway. Example: a doctor
        /// reserved for "" while the script's ID is "12" logs a mismatch, and one reserved for "12"
        /// does not. Nurses, the lab specialist, the janitor and indistinct employees are cleared
        /// without this comparison.
        /// </summary>
        public void ResetPatientReservationInfo()
        {
            foreach (EntityIDPointer<Entity> item in m_stateData.m_procedureScene.m_doctors)
            {
                if (item.GetEntity() != null)
                {
                    if (!string.IsNullOrEmpty(item.GetEntity().GetComponent<EmployeeComponent>().m_state.m_reservedForProcedureLocID)
                        || !string.IsNullOrEmpty(m_stateData.GetProcedureLocID()))
                    {
                        if (item.GetEntity().GetComponent<EmployeeComponent>().m_state.m_reservedForProcedureLocID != m_stateData.GetProcedureLocID())
                        {
                            item.GetEntity().LogError("Mismatch in script reservation! (" + item.GetEntity().GetComponent<EmployeeComponent>().m_state.m_reservedForProcedureLocID + " <-- " + m_stateData.GetProcedureLocID());
                        }
                    }


                    item.GetEntity().GetComponent<EmployeeComponent>().SetReserved(string.Empty, null);
                }
            }

            foreach (EntityIDPointer<Entity> item in m_stateData.m_procedureScene.m_nurses)
            {
                if (item.GetEntity() != null)
                {
                    item.GetEntity().GetComponent<EmployeeComponent>().SetReserved(string.Empty, null);
                }
            }

            if (m_stateData.m_procedureScene.m_labSpecialist != null)
            {
                EntityIDPointer<Entity> labspecialist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
                if (labspecialist.GetEntity() != null)
                {
                    labspecialist.GetEntity().GetComponent<EmployeeComponent>().SetReserved(string.Empty, null);
                }
            }

            if (m_stateData.m_procedureScene.m_janitor != null)
            {
                EntityIDPointer<Entity> janitor = m_stateData.m_procedureScene.m_janitor.GetEntity();
                if (janitor.GetEntity() != null)
                {
                    janitor.GetEntity().GetComponent<EmployeeComponent>().SetReserved(string.Empty, null);
                }
            }

            foreach (EntityIDPointer<Entity> item in m_stateData.m_procedureScene.m_indistinctEmployees)
            {
                if (item.GetEntity() != null && item.GetEntity().GetComponent<BehaviorDoctor>() != null)
                {
                    item.GetEntity().GetComponent<EmployeeComponent>().SetReserved(string.Empty, null);
                }

                if (item.GetEntity() != null && item.GetEntity().GetComponent<BehaviorNurse>() != null)
                {
                    item.GetEntity().GetComponent<EmployeeComponent>().SetReserved(string.Empty, null);
                }
            }
        }

        /// <summary>
        /// Ready by default; derived scripts may override this to delay.
        /// </summary>
        public virtual bool IsReady()
        {
            return true;
        }

        /// <summary>
        /// The timer resets even when the new state equals the current one. The log line is written
        /// only when the procedure state-change debug setting is enabled.
        /// </summary>
        public void SwitchState(string state)
        {
            if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInProcedures.m_value)
            {
                Log("Procedure " + GetType() + ": new state " + state);
            }

            m_stateData.m_timeInState = 0.0f;
            m_stateData.m_state = state;
        }

        /// <summary>
        /// The four overloads differ only in how the target is given (pointer or entity, float or
        /// tile coordinates). Each one walks the character, and the entity must have a
        /// WalkComponent.
        /// </summary>
        public void MoveCharacter(EntityIDPointer<Entity> entityIDPointer, Vector2f destination, int floorIndex)
        {
            entityIDPointer.GetEntity().GetComponent<WalkComponent>().SetDestination(destination, floorIndex, MovementType.WALKING);
        }

        public void MoveCharacter(Entity entity, Vector2f destination, int floorIndex)
        {
            entity.GetComponent<WalkComponent>().SetDestination(destination, floorIndex, MovementType.WALKING);
        }

        public void MoveCharacter(EntityIDPointer<Entity> entityIDPointer, Vector2i destination, int floorIndex)
        {
            entityIDPointer.GetEntity().GetComponent<WalkComponent>().SetDestination(destination, floorIndex, MovementType.WALKING);
        }

        public void MoveCharacter(Entity entity, Vector2i destination, int floorIndex)
        {
            entity.GetComponent<WalkComponent>().SetDestination(destination, floorIndex, MovementType.WALKING);
        }

        /// <summary>
        /// Delivers the message to the target's Behavior component, not to this script's
        /// ReceiveMessage.
        /// </summary>
        public void SendMessage(EntityIDPointer<Entity> entityIDPointer, Message message)
        {
            entityIDPointer.GetEntity().GetComponent<Behavior>().ReceiveMessage(message);
        }

        public void SendMessage(Entity entity, Message message)
        {
            entity.GetComponent<Behavior>().ReceiveMessage(message);
        }

        /// <summary>
        /// Plays the voiced dialogue only when an ID is given, but sets the text bubble in either
        /// case. A bubbleTime of -1 is passed through unchanged.
        /// </summary>
        public void SpeakCharacter(Entity entity, string dialogueID, string message, float bubbleTime = -1.0f)
        {
            if (dialogueID != null)
            {
                entity.GetComponent<SpeechComponent>().PlayDialogue(dialogueID);
            }

            entity.GetComponent<SpeechComponent>().SetBubble(message, bubbleTime);
        }

        /// <summary>
        /// Icon variant: shows the icon with the fixed "BUBBLE_EMPTY" text key instead of a
        /// message.
        /// </summary>
        public void SpeakCharacter(Entity entity, string dialogueID, int bubbleIcon, float bubbleTime = -1.0f)
        {
            if (dialogueID != null)
            {
                entity.GetComponent<SpeechComponent>().PlayDialogue(dialogueID);
            }

            entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_EMPTY", bubbleIcon, bubbleTime);
        }

        public void SilenceCharacter(Entity entity)
        {
            entity.GetComponent<SpeechComponent>().HideBubble();
        }

        /// <summary>
        /// Maps a bed position to a table part, an access index and an offset along the table, then
        /// asks that part for the standing spot at DEFAULT_DISTANCE. Example: HEAD_RIGHT uses the
        /// BED_HEAD part, index 1 and offset +0.25, while FEET_LEFT uses BED_LEGS, index 0 and the
        /// chest offset -0.25. NONE logs an error and falls back to BED_LEGS index 1. If
        /// GetEquipment returns null, the final call throws NullReferenceException.
        /// </summary>
        public Vector2f AsssignPosition(BedPositions bedPosition)
        {
            int accessIndex;
            float surgeryOffset = SURGERY_OFFSET_CHEST;
            TileObject operatingTable = null;

            switch (bedPosition)
            {
                //default to legs
                case BedPositions.NONE:
                    LogError("Operation position is set to none, sendind employee to legs - fix in xml!");
                    operatingTable = GetEquipment(ProcedureScript.BED_LEGS);
                    accessIndex = 1;
                    break;
                case BedPositions.FEET_LEFT:
                    operatingTable = GetEquipment(ProcedureScript.BED_LEGS);
                    accessIndex = 0;
                    break;
               case BedPositions.FEET_RIGHT:
                    operatingTable = GetEquipment(ProcedureScript.BED_LEGS);
                    accessIndex = 2;
                    break;
                case BedPositions.FEET_LEFT_UP:
                    operatingTable = GetEquipment(ProcedureScript.BED_LEGS);
                    surgeryOffset = SURGERY_OFFSET_HEAD;
                    accessIndex = 0;
                    break;
                case BedPositions.FEET_RIGHT_UP:
                    operatingTable = GetEquipment(ProcedureScript.BED_LEGS);
                    surgeryOffset = SURGERY_OFFSET_HEAD;
                    accessIndex = 2;
                    break;
                case BedPositions.BODY_LEFT:
                    operatingTable = GetEquipment(ProcedureScript.BED_HEAD);
                    accessIndex = 0;
                    break;
                case BedPositions.BODY_RIGHT:
                    operatingTable = GetEquipment(ProcedureScript.BED_HEAD);
                    accessIndex = 1;
                    break;
                case BedPositions.HEAD_LEFT:
                    operatingTable = GetEquipment(ProcedureScript.BED_HEAD);
                    accessIndex = 0;
                    surgeryOffset = SURGERY_OFFSET_HEAD;
                    break;
                case BedPositions.HEAD_RIGHT:
                    operatingTable = GetEquipment(ProcedureScript.BED_HEAD);
                    accessIndex = 1;
                    surgeryOffset = SURGERY_OFFSET_HEAD;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return operatingTable.GetAccessPosition(accessIndex, DEFAULT_DISTANCE, surgeryOffset);
        }

        /// <summary>
        /// Uses the same part and index mapping as AsssignPosition, without the offset, and derives
        /// the facing from the access tile. Changing one mapping without the other would leave
        /// staff standing in one place while facing from another.
        /// </summary>
        public Direction AsssignOrientation(BedPositions bedPosition)
        {
            int accessIndex;
            TileObject operatingTable = null;
            switch (bedPosition)
            {
                //default to legs
                case BedPositions.NONE:
                    LogError("Operation position is set to none, setting default orentation - fix in xml!");
                    operatingTable = GetEquipment(ProcedureScript.BED_LEGS);
                    accessIndex = 1;
                    break;
                case BedPositions.FEET_LEFT:
                    operatingTable = GetEquipment(ProcedureScript.BED_LEGS);
                    accessIndex = 0;
                    break;
                case BedPositions.FEET_RIGHT:
                    operatingTable = GetEquipment(ProcedureScript.BED_LEGS);
                    accessIndex = 2;
                    break;
                case BedPositions.FEET_LEFT_UP:
                    operatingTable = GetEquipment(ProcedureScript.BED_LEGS);
                    accessIndex = 0;
                    break;
                case BedPositions.FEET_RIGHT_UP:
                    operatingTable = GetEquipment(ProcedureScript.BED_LEGS);
                    accessIndex = 2;
                    break;
                case BedPositions.BODY_LEFT:
                    operatingTable = GetEquipment(ProcedureScript.BED_HEAD);
                    accessIndex = 0;
                    break;
                case BedPositions.BODY_RIGHT:
                    operatingTable = GetEquipment(ProcedureScript.BED_HEAD);
                    accessIndex = 1;
                    break;
                case BedPositions.HEAD_LEFT:
                    operatingTable = GetEquipment(ProcedureScript.BED_HEAD);
                    accessIndex = 0;
                    break;
                case BedPositions.HEAD_RIGHT:
                    operatingTable = GetEquipment(ProcedureScript.BED_HEAD);
                    accessIndex = 1;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return operatingTable.GetAccessOrientation(operatingTable.GetAccessTile(accessIndex));
        }

        /// <summary>
        /// The patient's inspirator or demotivator perks change the employee's mood, and the
        /// employee's pleasant or unpleasant perks change the patient's mood. Each matching perk is
        /// revealed if hidden, the opposite modifier is removed, and the perk's own modifier is
        /// added. Because the checks run in order, the later one wins: a patient with both patient
        /// perks leaves the employee with the demotivator modifier, and an employee with both
        /// employee perks leaves the patient with mean-staff.
        /// </summary>
        public void CheckPerkModifiers(Entity patient, Entity employee)
        {
            if(patient.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_INSPIRATOR"))
            {
                if (patient.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_INSPIRATOR"))
                {
                    patient.GetComponent<PerkComponent>().RevealPerk("PERK_INSPIRATOR", patient.GetComponent<BehaviorPatient>().IsBookmarked());
                }

                if (employee.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_DEMOTIVATOR"))
                {
                    employee.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_DEMOTIVATOR");
                }

                // This key must match the one the demotivator branch removes, or the two modifiers
                // can stack.
                employee.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_INSTIPRATOR");
            }

            if (patient.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_DEMOTIVATOR"))
            {
                if (patient.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_DEMOTIVATOR"))
                {
                    patient.GetComponent<PerkComponent>().RevealPerk("PERK_DEMOTIVATOR", patient.GetComponent<BehaviorPatient>().IsBookmarked());
                }

                if (employee.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_INSTIPRATOR"))
                {
                    employee.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_INSTIPRATOR");
                }

                employee.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_DEMOTIVATOR");
            }

            if (employee.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PLEASANT"))
            {
                if (employee.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PLEASANT"))
                {
                    employee.GetComponent<PerkComponent>().RevealPerk("PERK_PLEASANT", employee.GetComponent<Behavior>().IsBookmarked());
                }

                if (patient.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_MEAN_STAFF"))
                {
                    patient.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_MEAN_STAFF");
                }

                patient.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_NICE_STAFF");
            }

            if (employee.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_UNPLEASANT"))
            {
                if (employee.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_UNPLEASANT"))
                {
                    employee.GetComponent<PerkComponent>().RevealPerk("PERK_UNPLEASANT", employee.GetComponent<Behavior>().IsBookmarked());
                }

                if (patient.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_NICE_STAFF"))
                {
                    patient.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_NICE_STAFF");
                }

                patient.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_MEAN_STAFF");
            }
        }

        public virtual void ReceiveMessage(Message message)
        {
            
        }
        
        /// <summary>
        /// Stops at the first fired employee among doctors, nurses and the lab specialist. The
        /// janitor and indistinct employees are not checked.
        /// </summary>
        public bool HasAnyFiredEmployees()
        {
            foreach (EntityIDPointer<Entity> item in m_stateData.m_procedureScene.m_doctors)
            {
                if (item != null && item.GetEntity().GetComponent<EmployeeComponent>().IsFired())
                {
                    return true;
                }
            }

            foreach (EntityIDPointer<Entity> item in m_stateData.m_procedureScene.m_nurses)
            {
                if (item != null && item.GetEntity().GetComponent<EmployeeComponent>().IsFired())
                {
                    return true;
                }
            }

            if (m_stateData.m_procedureScene.m_labSpecialist != null)
            {
                EntityIDPointer<Entity> labspecialist = m_stateData.m_procedureScene.m_labSpecialist.GetEntity();
                if (labspecialist != null && labspecialist.GetEntity().GetComponent<EmployeeComponent>().IsFired())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each call adds one surgery to every resolved doctor's daily statistics, so calling it
        /// twice for one surgery counts it twice.
        /// </summary>
        public void AddSurgeryStatistics()
        {
            foreach (EntityIDPointer<Entity> item in m_stateData.m_procedureScene.m_doctors)
            {
                if (item.GetEntity() != null)
                {
                    item.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_todaysStatistics.m_surgeries += 1;
                }
            }
        }

        /// <summary>
        /// Seats the second doctor facing away from the machine's use direction, then queues the
        /// in, idle and out animations in that order.
        /// </summary>
        public void AnesteziologistMachineCheck(int anestheticMachineIndex)
        {
            Entity anesthesiologist = GetDoctor(ANESTHESIOLOGIST);
            AnimModelComponent anesthesiologistAnimModelComponent = anesthesiologist.GetComponent<AnimModelComponent>();
            TileObject anesteticMachine = GetEquipment(anestheticMachineIndex);

            anesthesiologist.GetComponent<WalkComponent>().ForceSittingDirection(anesteticMachine.GetUseOrientation().GetOppositeDirection());

            anesthesiologistAnimModelComponent.QueueAnimation("sit_anesthetic_machine_in", false, true);
            anesthesiologistAnimModelComponent.QueueAnimation("sit_anesthetic_machine_idle", false, false);
            anesthesiologistAnimModelComponent.QueueAnimation("sit_anesthetic_machine_out", false, false);
        }

        /// <summary>
        /// Unlike the machine check, this faces the anesthesiologist along the machine's use
        /// direction and queues only the idle and out animations.
        /// </summary>
        public void AnesteziologistPatientCheck(int anestheticMachineIndex)
        {
            Entity anesthesiologist = GetDoctor(ANESTHESIOLOGIST);
            AnimModelComponent anesthesiologistAnimModelComponent = anesthesiologist.GetComponent<AnimModelComponent>();
            TileObject anesteticMachine = GetEquipment(anestheticMachineIndex);

            anesthesiologist.GetComponent<WalkComponent>().ForceSittingDirection(anesteticMachine.GetUseOrientation());

            anesthesiologistAnimModelComponent.QueueAnimation("sit_relax_pc_idle", false, true);
            anesthesiologistAnimModelComponent.QueueAnimation("sit_relax_pc_out", false, false);
        }

        /// <summary>
        /// Sends the patient to the sit_exam part of equipment slot 0 and clears the lying flag. It
        /// then reads the object the walk state records as being sat on, so it relies on MoveTo
        /// having updated that state. Finally it turns the patient to that object's use direction,
        /// snaps them to its default use position and plays the sitting idle.
        /// </summary>
        public void MakePatientSitAgain()
        {
            Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            patient.GetComponent<WalkComponent>().MoveTo(GetEquipment(0).GetPartWithTag("sit_exam"), true);
            patient.GetComponent<WalkComponent>().m_state.m_lying = false;
            patient.GetComponent<AnimModelComponent>().SetDirection(patient.GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity().GetUseOrientation());
            Vector2f defaultUsePosition = patient.GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity().GetDefaultUsePosition();
            patient.GetComponent<WalkComponent>().ForceWorldPosition(defaultUsePosition.m_x, defaultUsePosition.m_y);
            patient.GetComponent<AnimModelComponent>().PlayAnimation("sit_exam_bed_idle", true);
        }

        /// <summary>
        /// Builds a warning with the script name, state and time in state. The patient's name is
        /// added when the pointer resolves, or "Broken patient" with the raw entity ID when it does
        /// not. The scene's employee name is added when one is set.
        /// </summary>
        public void DebugPrint()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Script ");
            builder.Append(m_stateData.m_scriptName);
            builder.Append("\n");
            builder.Append("State ");
            builder.Append(m_stateData.m_state);
            builder.Append(" time in state ");
            builder.Append(m_stateData.m_timeInState);
            builder.Append("\n");

            if (m_stateData.m_procedureScene.m_patient != null)
            {
                if (m_stateData.m_procedureScene.m_patient.GetEntity() != null)
                {
                    builder.Append("Patient ");
                    builder.Append(m_stateData.m_procedureScene.m_patient.GetEntity().Name);
                    builder.Append("\n");
                }
                else
                {
                    builder.Append("Broken patient ");
                    builder.Append(m_stateData.m_procedureScene.m_patient.m_entityID);
                    builder.Append("\n");
                }
            }

            if (m_stateData.m_procedureScene.EmployeeCharacter != null)
            {
                builder.Append("Employee ");
                builder.Append(m_stateData.m_procedureScene.EmployeeCharacter.Name);
                builder.Append("\n");
            }
            


            LogWarning(builder.ToString());
        }
    }
}
