/*
 * Holds one shared list of procedure scripts and ticks each of them on every update. Scripts are
 * pruned when their patient entity no longer exists, or when they are idle with more than 10.0 in
 * m_timeInState. Flagged scripts are collected in a separate list and removed only after the loop,
 * because removing from a list inside its own foreach would break the enumeration. On removal a
 * script releases equipment ownership and un-reserves its live doctors and nurses. Debug helpers
 * clear the scripts of one patient or cancel all scripts, and save and load go through
 * EntityListSave and the entity factory.
 */
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{

	public class ProcedureManager
	{

		public List<ProcedureScript> m_scriptEntities;

		/// <summary>
		/// Created eagerly, so GetInstance always returns this same object.
		/// </summary>
		private static ProcedureManager sm_instance = new ProcedureManager();

		// Private to avoid accidental creation of other instances
		private ProcedureManager()
		{
			this.m_scriptEntities = new List<ProcedureScript>();
		}

		public static ProcedureManager GetInstance()
		{
			return ProcedureManager.sm_instance;
		}

		/// <summary>
		/// There is no duplicate check, so a script added twice is ticked twice per Update.
		/// </summary>
		public void AddScript( ProcedureScript script )
		{
			// Add script
			this.m_scriptEntities.Add( script );
		}

		/// <summary>
		/// List.Remove drops only the first matching entry and does nothing if the script is
		/// absent.
		/// </summary>
		public void RemoveScript ( ProcedureScript script )
		{
			// Remove script
			this.m_scriptEntities.Remove( script );
		}

		/// <summary>
		/// Each script advances by Time.deltaTime multiplied by updateCount. For example, 0.02 with
		/// an updateCount of 3 gives 0.06.
		/// </summary>
		public void Update(int updateCount)
		{

			List<ProcedureScript> abandonedScripts = new List<ProcedureScript>();

			// Update scripts
			foreach( ProcedureScript script in this.m_scriptEntities )
			{
				// Each script has its own try, so an exception in one script does not stop the
				// others from updating.
				try
				{
					// We seem to have a problem with patients which cease to exist but still have an operation active, the reason could be that patients are decomissioned by removing the patient but not informing the procedure that takes places
					// So as a safeguard we have to check the patient existence each procedure frame
					if( script.m_stateData.m_procedureScene.m_patient != null && !script.m_stateData.m_procedureScene.m_patient.CheckEntity() )
					{
						// A missing patient is checked first, so such a script is flagged even if
						// it is also idle.
						script.LogError( script.GetType().Name + " - patient doesn't exist anymore!" );
						script.DebugPrint();                       
						abandonedScripts.Add( script );
					}  
					else if ( script.IsIdle () && script.m_stateData.m_timeInState > 10.0f )
					{
						// The warning names the patient when MainCharacter resolves, and falls
						// back to a plain message otherwise.
						if ( script.m_stateData.m_procedureScene.MainCharacter != null )
							script.LogWarning( script.GetType().Name + " - abandoned script, " + script.m_stateData.m_procedureScene.MainCharacter.Name );
						else
							script.LogWarning(script.GetType().Name + " - abandoned script!");
						script.DebugPrint();
						abandonedScripts.Add( script );
					}
					// This call runs even for scripts flagged above, so they get one final update
					// before removal.
					script.ScriptUpdate(Time.deltaTime * updateCount);
				}
				catch (System.Exception e)
				{
					// A script that throws is only logged and reported; it stays in the list and
					// is tried again on the next update.
					Debug.LogError( e.GetType().ToString() + e.StackTrace );
					AnalyticsManager.Instance.ReportException( e );
				}
			}

			// Remove abandoned scripts
			foreach( ProcedureScript abandonedScript in abandonedScripts )
			{

				// Make sure to reset owner
				abandonedScript.ResetOwnerOfEquipment();

				// Free employees
				foreach( EntityIDPointer<Entity> doctorPointer in abandonedScript.m_stateData.m_procedureScene.m_doctors )
				{
					// Each pointer is checked for null and for a live entity before the employee's
					// reservation is released.
					if(doctorPointer != null && doctorPointer.CheckEntity())
					{
						doctorPointer.GetEntity().GetComponent<Behavior>().SetReserved(false);
					}
				}

				foreach( EntityIDPointer<Entity> nursePointer in abandonedScript.m_stateData.m_procedureScene.m_nurses )
				{
					if(nursePointer != null && nursePointer.CheckEntity())
					{
						nursePointer.GetEntity().GetComponent<Behavior>().SetReserved(false);
					}
				}

				// Make sure to reset owner
				abandonedScript.ResetOwnerOfEquipment();

				// Remove
				this.m_scriptEntities.Remove( abandonedScript );

			}

		}

		/// <summary>
		/// Only scripts for this patient that carry an examination or a treatment are removed. The
		/// matches are collected first and removed afterwards, for the same enumeration reason as
		/// in Update.
		/// </summary>
		public void DEBUG_ClearScriptsForPatient(Entity patient)
		{

			List<ProcedureScript> scriptsToRemove = new List<ProcedureScript>();

			foreach (ProcedureScript script in m_scriptEntities)
			{
				if (script.m_stateData.m_procedureScene.m_patient == patient)
				{
					if (script.m_stateData.m_examination != null || script.m_stateData.m_treatment != null)
						scriptsToRemove.Add(script);
				}
			}

			foreach (ProcedureScript script in scriptsToRemove)
			{
				Debug.LogError("Removed abandoned script: " + script.GetType() + " for " + patient.Name);

				// Make sure to reset owner
				script.ResetOwnerOfEquipment();

				// Free employees
				foreach (EntityIDPointer<Entity> doctorPointer in script.m_stateData.m_procedureScene.m_doctors)
				{
					// Here only GetEntity is checked before un-reserving, not the pointer itself.
					if (doctorPointer.GetEntity() != null)
						doctorPointer.GetEntity().GetComponent<Behavior>().SetReserved(false);
				}

				foreach (EntityIDPointer<Entity> nursePointer in script.m_stateData.m_procedureScene.m_nurses)
				{
					if (nursePointer.GetEntity() != null)
						nursePointer.GetEntity().GetComponent<Behavior>().SetReserved(false);
				}

				// Remove
				this.m_scriptEntities.Remove(script);
			}
		}

		/// <summary>
		/// This clears the list without releasing equipment, staff or cancel messages, unlike
		/// DEBUG_ResetProcedures.
		/// </summary>
		public void Reset()
		{
			this.m_scriptEntities.Clear();
		}

		// DEBUG
		public void DEBUG_ResetProcedures()
		{

			// Each role that is present receives CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT: the patient,
			// the first doctor, the first nurse, the lab specialist and the janitor. Equipment
			// ownership is then reset before the whole list is cleared.
			foreach( ProcedureScript script in this.m_scriptEntities )
			{
				if( script.m_stateData.m_procedureScene.m_patient != null && script.m_stateData.m_procedureScene.m_patient.GetEntity() != null )
					script.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
				if ( script.m_stateData.m_procedureScene.Doctor != null )
					script.m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
				if( script.m_stateData.m_procedureScene.Nurse != null )
					script.m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
				if ( script.m_stateData.m_procedureScene.m_labSpecialist != null )
					script.m_stateData.m_procedureScene.m_labSpecialist.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
				if ( script.m_stateData.m_procedureScene.m_janitor != null )
					script.m_stateData.m_procedureScene.m_janitor.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
				script.ResetOwnerOfEquipment();

			}
			this.m_scriptEntities.Clear();

		}

		public EntityListSave CreateEntityListSave()
		{

			EntityListSave entityListSave = new EntityListSave();

			foreach( ProcedureScript script in this.m_scriptEntities )
				entityListSave.m_entities.Add( new EntitySave(script));

			return entityListSave;
		}

		/// <summary>
		/// A null save or a null entity list makes this a no-op.
		/// </summary>
		public void Load(EntityListSave entityListSave, Floor floor)
		{
			// Ensure we have something to load from
			if( entityListSave != null && entityListSave.m_entities != null )
			{
				// Create entities
				foreach( EntitySave entitySave in entityListSave.m_entities )
					SolrelixEntityFactory.LoadEntity(entitySave, floor);
			}
		}

	}

}
