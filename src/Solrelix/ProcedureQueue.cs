using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{

	// Active treatment state
	public class TreatmentState
	{
		public GameDBPointer<GameDBTreatment> m_treatment;					// Treatment entry
		public float m_durationHours;							// Duration
	}

	// Planned treatment state
	public class PlannedTreatmentState
	{
		public GameDBPointer<GameDBTreatment> m_treatment;					// Treatments entry
		public float m_waitTime;								// Time this treatment has now waited
		public ProcedureReservationStatus m_reservationStatus;		// How succesfully has personnel been reserved so far?
		public bool m_skipped = false;							// Is this procedure being skipped because it is on cooldown?
	}

	// Active examination state
	public class ExaminationState
	{
		public GameDBPointer<GameDBExamination> m_examination;		// Examination entry
		public int m_discoveredSymptoms;						// Number of discovered symptoms
	}

	// Planned examination state
	public class PlannedExaminationState
	{
		public GameDBPointer<GameDBExamination> m_examination;		// Examination entry
		public float m_waitTime;								// Time this examination has now waited
		public ProcedureReservationStatus m_reservationStatus;		// How succesfully has personnel been reserved so far?
		public bool m_skipped = false;							// Is this procedure being skipped because it is on cooldown?
	}

	/// <summary>
	/// Per-patient record of planned, active and finished examinations and treatments. The planned
	/// lists hold at most one entry per database entry, because every add checks for duplicates
	/// first.
	/// </summary>
	public class ProcedureQueue
	{

		// Examinations
		public List<PlannedExaminationState> m_plannedExaminationStates;       // Examinations that are waiting to be performed
		public GameDBPointer<GameDBExamination> m_activeExamination;					// The active examination being performed
		public List<ExaminationState> m_finishedExaminations;       // History of previously performed examinations
		public List<EntityIDPointer<LabProcedure>> m_labProcedures;					// The lab procedures currently performed

		// Treatments
		public List<PlannedTreatmentState> m_plannedTreatmentStates;           // Treatments waiting to be performed - work with waitingTreatmentStates instead
		public List<TreatmentState> m_activeTreatmentStates;                // Treatments currently being performed
		public List<TreatmentState> m_finishedTreatmentStates;              // Treatments already performed

		// Additional convenience lists
		public List<GameDBPointer<GameDBExamination>> m_plannedExaminations;         // Examinations that are waiting to be performed
		public List<GameDBPointer<GameDBTreatment>> m_plannedTreatments;              // Treatments waiting to be performed - work with waitingTreatmentStates instead

		public ProcedureQueue()
		{
			this.m_plannedExaminationStates = new List<PlannedExaminationState>();
			this.m_activeExamination = default(GameDBPointer<GameDBExamination>);
			this.m_finishedExaminations = new List<ExaminationState>();
			this.m_labProcedures = new List<EntityIDPointer<LabProcedure>>();
			this.m_plannedTreatmentStates = new List<PlannedTreatmentState>();
			this.m_activeTreatmentStates = new List<TreatmentState>();
			this.m_finishedTreatmentStates = new List<TreatmentState>();
		}

		public bool HasActiveTreatment(GameDBTreatment treatment)
		{
			foreach (TreatmentState state in m_activeTreatmentStates)
			{
				if (state.m_treatment.Entry == treatment)
					return true;
			}
			return false;
		}

		public bool HasFinishedTreatment(GameDBTreatment treatment)
		{
			foreach (TreatmentState state in m_finishedTreatmentStates)
			{
				if (state.m_treatment.Entry == treatment)
					return true;
			}
			return false;
		}

		/// <summary>
		/// The active examination becomes null, and every list is emptied.
		/// </summary>
		public void Clear()
		{
			this.m_plannedExaminationStates.Clear();
			this.m_activeExamination = null;
			this.m_finishedExaminations.Clear();
			this.m_labProcedures.Clear();
			this.m_plannedTreatmentStates.Clear();
			this.m_activeTreatmentStates.Clear();
			this.m_finishedTreatmentStates.Clear();
		}


		/// <summary>
		/// Adding an examination that is already planned does nothing, so the existing entry keeps
		/// its wait time and reservation status.
		/// </summary>
		public void AddPlannedExamination( GameDBExamination examination )
		{
			// Check if it already exists
			foreach( PlannedExaminationState existingState in this.m_plannedExaminationStates )
				if( existingState.m_examination.Entry == examination )
					return;

			// Add as new examination state
			this.m_plannedExaminationStates.Add( new PlannedExaminationState() { m_examination = examination, m_reservationStatus = ProcedureReservationStatus.NONE } );
		}

		public bool HasPlannedExamination(GameDBExamination examination)
		{
			foreach (PlannedExaminationState existingState in this.m_plannedExaminationStates)
				if (existingState.m_examination.Entry == examination)
					return true;
			return false;
		}

		/// <summary>
		/// Same as the add, but puts the examination at the front. An examination that is already
		/// planned keeps its position.
		/// </summary>
		public void InsertPlannedExamination( GameDBExamination examination )
		{
			// Check if it already exists
			foreach( PlannedExaminationState existingState in this.m_plannedExaminationStates )
				if( existingState.m_examination.Entry == examination )
					return;

			// Insert as new examination state
			this.m_plannedExaminationStates.Insert( 0, new PlannedExaminationState() { m_examination = examination, m_reservationStatus = ProcedureReservationStatus.NONE } );
		}

		/// <summary>
		/// Removes every matching entry, not just the first. The index only advances when nothing
		/// was removed.
		/// </summary>
		public void RemovePlannedExamination( GameDBExamination examination )
		{

			// Find examination state that matches
			for ( int stateIndex = 0; stateIndex < this.m_plannedExaminationStates.Count; )
			{
				PlannedExaminationState state = this.m_plannedExaminationStates[stateIndex];
				if ( state.m_examination.Entry == examination  )
					this.m_plannedExaminationStates.RemoveAt( stateIndex );
				else
					stateIndex++;
			}

		}

		public void RemoveAllPlannedExaminations()
		{

			// Clear lists
			this.m_plannedExaminationStates.Clear();

		}

		public bool HasFinishedExamination(GameDBExamination examination)
		{
			foreach (ExaminationState existingState in this.m_finishedExaminations)
				if (existingState.m_examination.Entry == examination)
					return true;
			return false;
		}


		public void AddPlannedTreatment( GameDBTreatment treatment )
		{

			// Check if it already exists
			foreach( PlannedTreatmentState existingState in this.m_plannedTreatmentStates )
				if( existingState.m_treatment.Entry == treatment )
					return;

			// Add new treatment state to back
			this.m_plannedTreatmentStates.Add( new PlannedTreatmentState() { m_treatment = treatment, m_reservationStatus = ProcedureReservationStatus.NONE } );

		}

		/// <summary>
		/// A treatment that is already planned is moved to the front. It keeps its wait time,
		/// reservation status and skipped flag, and is not replaced by a fresh state.
		/// </summary>
		public void InsertPlannedTreatmentToFront( GameDBTreatment treatment )
		{

			// Check if it already exists
			int index = 0;
			foreach( PlannedTreatmentState existingState in this.m_plannedTreatmentStates )
			{
				if( existingState.m_treatment.Entry == treatment )
				{
					// Move to front
					PlannedTreatmentState movedState = this.m_plannedTreatmentStates[index];
					// The method returns straight after this change, so changing the list inside
					// the foreach never reaches the next enumeration step.
					this.m_plannedTreatmentStates.Remove( movedState );
					this.m_plannedTreatmentStates.Insert( 0, movedState );
					return;
				}
				index++;
			}

			// Insert new treatment state to front
			this.m_plannedTreatmentStates.Insert( 0, new PlannedTreatmentState() { m_treatment = treatment, m_reservationStatus = ProcedureReservationStatus.NONE } );

		}

		public void RemovePlannedTreatment ( GameDBTreatment treatment )
		{

			// Find treatment state that matches, remove all, there shoudn't be more that one
			for( int stateIndex = 0; stateIndex < this.m_plannedTreatmentStates.Count; )
			{
				PlannedTreatmentState state = this.m_plannedTreatmentStates[stateIndex];
				if (state.m_treatment.Entry == treatment)
					this.m_plannedTreatmentStates.RemoveAt( stateIndex );
				else
					stateIndex++;
			}

		}

		public bool HasPlannedTreatment ( GameDBTreatment treatment )
		{
			foreach (PlannedTreatmentState existingState in this.m_plannedTreatmentStates)
				if (existingState.m_treatment.Entry == treatment)
					return true;
			return false;
		}

		/// <summary>
		/// Pointers whose procedure no longer exists are pruned while scanning, so this lookup
		/// changes the list. The index is not advanced after a removal.
		/// </summary>
		public LabProcedure GetFirstLabSampleToDeliver()
		{
			for( int i = 0; i < m_labProcedures.Count; )
			{
				EntityIDPointer<LabProcedure> labProcedurePointer = m_labProcedures[i];
				var labProcedure = labProcedurePointer.GetEntity();
				if( labProcedure == null )
				{
					Debug.LogWarning("Removed a deleted lab procedure from procedure queue");
					m_labProcedures.RemoveAt(i);
					continue;
				}
				if( labProcedure.m_state.m_labProcedureState == LabProcedureState.SamplingFinished )
					return labProcedure;
				++i;
			}
			return null;
		}

		/// <summary>
		/// Unlike the sample lookup, this one skips dead pointers without removing them.
		/// </summary>
		public LabProcedure GetFirstLabProcedureWithResultReady()
		{
			foreach (EntityIDPointer<LabProcedure> labProcedurePointer in this.m_labProcedures)
			{
				var labProcedure = labProcedurePointer.GetEntity();
				if( labProcedure != null && labProcedure.m_state.m_labProcedureState == LabProcedureState.ResultsReady)
					return labProcedure;
			}
			return null;
		}

		/// <summary>
		/// Only finished treatments count. A surgery that is still active returns false.
		/// </summary>
		public bool HadSurgery()
		{
			foreach( TreatmentState treatment in m_finishedTreatmentStates )
			{
				if( treatment.m_treatment.Entry.TreatmentType == TreatmentType.SURGERY )
					return true;
			}
			return false;
		}

	}

}
