/*
 * A component that holds one persisted string and does no work per frame. Its state object is
 * either created empty or adopted from saved data, and GetPersistentData hands that same object
 * back for saving.
 */
using System;
using GLib;

namespace Solrelix
{
	public class PropComponentPersistentData
	{
		public String m_prop;
	}

	public class PropComponent : Component
	{
		public PropComponentPersistentData m_state;

		public PropComponent(Entity parent) : base(parent)
		{
			m_state = new PropComponentPersistentData();
		}

		// This constructor sets a PropComponent from a persisted entity representation.
		public PropComponent(Entity parent, PropComponentPersistentData propComponentPersistentData) : base(parent)
		{
			m_state = propComponentPersistentData;
		}

		public override System.Object GetPersistentData()
		{
			return m_state;
		}

		public override void Update(float deltaTime)
		{
		}
	}
}
