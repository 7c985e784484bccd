using GLib;
using System;
using UnityEngine;

namespace Solrelix
{
	/// <summary>
	/// Handle snapshots of Floor and PersistentData
	/// DiscardSnapshot can be used to clean old snapshots
	/// </summary>
	public class UndoManager
	{
		// Used for GC, destroy dangling rooms and such

		private int m_snapshotFloor;
		/// <summary>
		/// Cleared on every new capture and on discard, and set only by SetSnapshot, so a snapshot
		/// that was captured but never committed cannot be recalled.
		/// </summary>
		private bool m_undoable;

		/// <summary>
		/// Capture taken at the start of the current action; it becomes m_snapshot only once
		/// SetSnapshot commits it.
		/// </summary>
		private FloorClone m_tempSnapshot;
		private FloorClone m_snapshot;

		private DateTime? m_snapshotTime;

		private int m_snapshotMoney;

		// Just to ensure that snapshot setting has been done only once per frame
		private int m_snapshotFrame;
		// Snapshot can be blocked if something has been savely created before snapshot was set e.g. in case of double room.
		private bool m_frameSnapshotBlocked;

		private UndoManager() { }

		public static UndoManager sm_Instance = new UndoManager();

		public void BlockFrame()
		{
			m_frameSnapshotBlocked = true;
		}

		private bool IsFrameSnapshotBlocked()
		{
			// The block only counts in the frame that captured the snapshot, so a stale block from
			// an earlier frame never stops a later commit.
			return m_frameSnapshotBlocked && MapEditorUIController.Instance.m_frameCounter == m_snapshotFrame;
		}

		/// <summary>
		/// Captures the current floor and balance into the pending snapshot. A second call in the
		/// same frame is ignored, so the first capture of a multi-step action is the one kept.
		/// </summary>
		public void CreateSnapshot()
		{
			// Can be set only once per frame.
			if (MapEditorUIController.Instance.m_frameCounter == m_snapshotFrame)
			{
				return;
			}

			// The previous committed snapshot stays in place but cannot be recalled until this
			// capture is committed.
			m_undoable = false;

			Floor currentFloor = Hospital.Instance.GetCurrentFloor();
			m_snapshotFloor = currentFloor.m_floorIndex;
			m_tempSnapshot = new FloorClone(currentFloor);
			m_snapshotTime = new DateTime();
			m_snapshotFrame = MapEditorUIController.Instance.m_frameCounter;
			m_snapshotMoney = Hospital.Instance.m_state.m_budget.m_currentBalance;
			m_frameSnapshotBlocked = false;
		}

		public void SetSnapshot()
		{
			// Useful for complex actions which should create a snapshot only if total action works.
			// E.g. double room now creates walls and door in block save change actions before snapshot should be set.
			if (IsFrameSnapshotBlocked())
			{
				return;
			}

			Floor currentFloor = Hospital.Instance.GetCurrentFloor();
			if (currentFloor.m_floorIndex != m_snapshotFloor)
			{
				Debug.LogError("Snapshot was discarded or Floor changed between creating and setting snapshot");
				DiscardSnapshot();
				return;
			}
			if (!m_snapshotTime.HasValue)
			{
				Debug.LogError("Snapshot time is null???");
				return;
			}
			// Both values are built from the parameterless DateTime constructor, so the difference
			// is always zero and this warning never fires.
			if ((new DateTime() - m_snapshotTime).Value.TotalMilliseconds > 500f)
			{
				Debug.LogWarning("It took more than 500 ms between creating and setting snapshot");
			}
			// Before the old snapshot is replaced, rooms it knew that are neither on the floor nor
			// in the new capture are destroyed, and their staff leave their workspaces.
			m_undoable = true;
			// Destroy dangling rooms.
			if (m_snapshot != null && m_snapshot != m_tempSnapshot)
			{
				m_snapshot.DestroyDanglingRooms(currentFloor, m_tempSnapshot);
				m_snapshot.ResetWorkspacesInDeletedRooms(m_tempSnapshot);
			}
			// From here m_snapshot and m_tempSnapshot refer to the same object until the next
			// CreateSnapshot.
			m_snapshot = m_tempSnapshot;
		}

		public bool UndoAvailable()
		{
			// Undo is offered only while the player is on the floor that was captured.
			return m_snapshot != null && m_undoable && Hospital.Instance.GetCurrentFloor().m_floorIndex == m_snapshotFloor;
		}

		public void RecallSnapshot()
		{
			if (m_snapshot == null)
			{
				Debug.LogWarning("No snapshot");
			}
			else if (!m_undoable)
			{
				Debug.LogError("Not undoable");
			}
			else if (m_snapshotFloor != Hospital.Instance.GetCurrentFloor().m_floorIndex)
			{
				Debug.LogError("Floor changed between creating and recalling snapshot");
				DiscardSnapshot();
			}
			else
			{
				Floor currentFloor = Hospital.Instance.GetCurrentFloor();

				// Apply the snapshot
				m_snapshot.ApplyTo(currentFloor);

				// Reverify
				currentFloor.ComputeTileTextures();
				currentFloor.DirtyAllWalls();
				MapEditorController.sm_instance.CurrentFloorRenderer.m_floorChanged = true;
				currentFloor.DirtyAllObjects();
				currentFloor.UpdateStaticNavigationData();
				currentFloor.ComputeRoomTextures();
				currentFloor.ValidateAccessibility();
				currentFloor.ValidateAccessibilityPatients();
				foreach (Room room in currentFloor.m_rooms)
				{
					currentFloor.ValidateObjectsInARoom(room);
				}
				currentFloor.ValidateRooms();
				Hospital.Instance.ValidateDepartments();

				// This is just a hack to keep universal $ number due to any unwanted action.
				int moneyNumberDifference = Hospital.Instance.m_state.m_budget.m_currentBalance - m_snapshotMoney;
				// Any balance change made while undoing is dropped, so the budget ends exactly at
				// the captured value.
				if (moneyNumberDifference != 0)
				{
					Hospital.Instance.m_state.m_budget.m_currentBalance = m_snapshotMoney;
				}
				// Since we know that all actions should be in scope of 1 snapshot, we can destroy it after use		
				DiscardSnapshot(false);
			}
		}

		/// <summary>
		/// Reads from the pending capture, not the committed one, so it reflects the state before
		/// the current action.
		/// </summary>
		public RoomUndoObject GetRoomUndoObject(Room room)
		{
			// Find a snapshot of a room.
			// This can be used in the final stage of action, after snapshot is undone, since this fixes
			// persistant state of a room.
			if (m_tempSnapshot != null)
			{
				// Temp snapshot should be a current state and this function is called in final stages of actions.
				return m_tempSnapshot.GetRoomUndoObject(room);
			}
			else
			{
				Debug.LogWarning("No snapshot for RoomUndoObject");
				// With no capture, an empty placeholder is returned, marked fake, whose lists are
				// empty so Revert relinks nothing.
				return new RoomUndoObject(room, true);
			}
		}

		/// <summary>
		/// Drops the committed snapshot. With deleteDanglingRooms set, every room it recorded that
		/// is no longer on the current floor is destroyed.
		/// </summary>
		public void DiscardSnapshot(bool deleteDanglingRooms = true)
		{
			m_undoable = false;

			// Destroy dangling rooms.
			if (m_snapshot != null && deleteDanglingRooms)
			{
				m_snapshot.DestroyDanglingRooms(Hospital.Instance.GetCurrentFloor(), null);
				m_snapshot.ResetWorkspacesInDeletedRooms(null);
			}
			m_snapshot = null;

			// -1 matches no floor and no frame, so availability checks fail and the next
			// CreateSnapshot always runs.
			m_snapshotFloor = -1;
			m_snapshotFrame = -1;
			m_snapshotTime = new DateTime?();
			m_frameSnapshotBlocked = false;
		}

	}
}
