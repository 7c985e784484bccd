/*
 * Abstract behaviour attached to an Entity, which drives it through MultiUpdate; Destroy clears
 * its entity back-reference.
 */
using UnityEngine;

namespace GLib
{
    public abstract class Component
    {
        public Entity m_entity;
        public abstract void Update(float deltaTime);
        public abstract object GetPersistentData();

        public Component(Entity entity)
        {
            m_entity = entity;
        }

        public Component() {}

        public virtual void Destroy()
        {
            m_entity = null;
        }

        /// <summary>
        /// Collapses the steps into one call: 3 steps at 0.02 give Update(0.06).
        /// </summary>
        public virtual void MultiUpdate(int updateCount, float deltaTime)
        {
            Update(updateCount * deltaTime);
        }
    }
}
