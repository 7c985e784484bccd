/*
 * Keeps an entity's grid position in a GridComponentPersistentData object that the component owns
 * or is handed at construction. GetPersistentData returns that same object, so later calls to
 * SetGridPosition show up in it. Update does nothing.
 */
using System;
using UnityEngine;

namespace Solrelix
{
    [System.Xml.Serialization.XmlRootAttribute]
    public class GridComponentPersistentData
    {
        [System.Xml.Serialization.XmlElementAttribute]
        public GLib.Vector2i m_gridPosition;
    }

    public class GridComponent : GLib.Component, GridObject
    {
        private GridComponentPersistentData m_state;

        public GridComponent(GLib.Entity parent) : base(parent)
        {
            m_state = new GridComponentPersistentData();
        }
        /// <summary>
        /// Keeps the passed state by reference, so the caller and this component share it. A null
        /// state makes both position accessors throw.
        /// </summary>
        public GridComponent(GLib.Entity parent, GridComponentPersistentData state) : base(parent)
        {
            m_state = state;
        }

        /// <summary>
        /// Returns the live state object, not a copy.
        /// </summary>
        public override System.Object GetPersistentData()
        {
            return m_state;
        }

        public override void Update(float deltaTime)
        {

        }

        public GLib.Vector2i    GetGridPosition()
        {
            return m_state.m_gridPosition;
        }
        public void             SetGridPosition(GLib.Vector2i position)
        {
            m_state.m_gridPosition = position;
        }
    };
}
