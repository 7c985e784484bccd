/*
 * Saved state for a test behavior: its state, time in state, and two tile objects referenced by
 * ID.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class BehaviorTestPersistentData
	{
		public BehaviorTestState m_state;
		public float m_timeInState = 0.0f;
		public EntityIDPointer<TileObject> m_object001;
		public EntityIDPointer<TileObject> m_object002;
	}
}
