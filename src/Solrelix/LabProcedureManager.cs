/*
 * Keeps one shared list of lab procedures, ticks them each update, and drops any that reach the
 * Finished state. It also searches that list for idle procedures by department or stat lab.
 * AddLabProcedure builds a procedure from patient, examination and storage, appends it, and asks
 * for a room straight away if the patient is already hospitalized; the other overload only appends
 * an already built procedure. Saving turns each listed procedure into an EntitySave, and loading
 * passes every saved entry to the entity factory with the given floor.
 */
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class LabProcedureManager : Entity
	{

		/// <summary>
		/// Created eagerly, and the constructor is private, so Instance is the only way to reach
		/// it.
		/// </summary>
		private static readonly LabProcedureManager sm_instance = new LabProcedureManager();

		public readonly List<LabProcedure> m_labProcedures;
		private readonly List<LabProcedure> m_finishedLabProcedures;

		private LabProcedureManager()
		{
			this.m_labProcedures = new List<LabProcedure>();
			this.m_finishedLabProcedures = new List<LabProcedure>();
        }

		public static LabProcedureManager Instance
		{
			get
			{
				return LabProcedureManager.sm_instance;
			}
		}

		/// <summary>
		/// Each procedure is destroyed before the list is emptied, so cleared procedures are not
		/// merely detached.
		/// </summary>
		public void Reset()
		{
			foreach(LabProcedure labProcedure in this.m_labProcedures)
				labProcedure.Destroy();
			this.m_labProcedures.Clear();
		}

		public void UpdateLabProcedures(int updateCount, float deltaTime)
		{

			// Update active lab procedures
			foreach( LabProcedure labProcedure in this.m_labProcedures )
				labProcedure.Update(updateCount, deltaTime);
			// The index advances only when nothing was removed, because RemoveAt shifts the next
			// item into the same slot. For example, if slots 0 and 1 are both Finished, both are
			// removed while the index stays at 0. The sweep runs after the update loop, so a
			// procedure that finishes during this update is removed in the same call, and its
			// state is flagged abandoned first.
			for ( int labProcedureIndex = 0; labProcedureIndex < this.m_labProcedures.Count; )
			{
				if ( this.m_labProcedures[labProcedureIndex].m_state.m_labProcedureState == LabProcedureState.Finished )
				{
					this.m_labProcedures[labProcedureIndex].m_state.m_abandoned = true;
					this.m_labProcedures.RemoveAt(labProcedureIndex);
				}
				else
					labProcedureIndex++;
			}
			this.m_finishedLabProcedures.Clear();

		}

		public LabProcedure AddLabProcedure(Entity patient, GameDBExamination examination, TileObject storage)
		{

			LabProcedure labProcedure = new LabProcedure(patient, examination, storage);
			this.m_labProcedures.Add(labProcedure);

			// Find room if patient is already hospitalized
			if( patient.GetComponent<HospitalizationComponent>().IsHospitalized() )
				labProcedure.FindRoom(true);

			return labProcedure;

		}

		public void AddLabProcedure(LabProcedure loadedLabProcedure)
		{
			this.m_labProcedures.Add(loadedLabProcedure);
		}

		/// <summary>
		/// Returns the first match in list order, or null when none is idle for that department.
		/// </summary>
		public LabProcedure GetFirstIdleLabProcedure ( Department department )
		{
			foreach( LabProcedure labProcedure in this.m_labProcedures )
				if ( labProcedure.IsIdle() && labProcedure.m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_department == department )
					return labProcedure;
			return null;
		}

		/// <summary>
		/// A procedure is skipped if its patient pointer or entity is missing. A hospitalized
		/// patient is skipped when hospitalized is false, unless its stat lab equals statLab. A
		/// non-hospitalized patient is skipped when clinic is false, with the same exception. The
		/// rest must be idle, and must match on department or stat lab. The last test means a
		/// non-hospitalized patient qualifies only through a stat lab match: a clinic patient in
		/// the right department with another stat lab is left out.
		/// </summary>
		public List<LabProcedure> GetIdleLabProcedures(Department department, Room statLab, bool clinic, bool hospitalized)
		{
			List<LabProcedure> foundList = new List<LabProcedure>();
			foreach ( LabProcedure labProcedure in this.m_labProcedures )
			{
				if ( labProcedure.m_state.m_patient == null || labProcedure.m_state.m_patient.GetEntity() == null )
					continue;
				if ( labProcedure.m_state.m_patient.GetEntity().GetComponent<HospitalizationComponent>().IsHospitalized() && !hospitalized && labProcedure.m_state.m_statLab != statLab )
					continue;
				if (!labProcedure.m_state.m_patient.GetEntity().GetComponent<HospitalizationComponent>().IsHospitalized() && !clinic && labProcedure.m_state.m_statLab != statLab)
					continue;
				Department patientDepartment = labProcedure.m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_department.GetEntity();
				if ( labProcedure.IsIdle() )
					if ( patientDepartment == department || labProcedure.m_state.m_statLab == statLab )
						if ( labProcedure.m_state.m_statLab == statLab || labProcedure.m_state.m_patient.GetEntity().GetComponent<HospitalizationComponent>().IsHospitalized() )
							foundList.Add(labProcedure);
			}
			return foundList;
		}

		public EntityListSave CreateEntityListSave()
		{

			EntityListSave entityListSave = new EntityListSave();

			foreach( LabProcedure labProcedure in this.m_labProcedures )
				entityListSave.m_entities.Add(new EntitySave(labProcedure));

			return entityListSave;
		}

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
