/*
 * Game object that owns an ordered list of components and registers itself with the EntityManager
 * singleton under a numeric ID. The name-and-type constructor and Init draw a fresh ID from the
 * manager, while Register adopts a given ID instead. Either way the entity can be found through
 * EntityManager.GetEntity until Destroy tears down its components and removes it. Update passes
 * each tick to the components in list order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace GLib
{
    public class Entity
    {
        // The name is for mostly for debugging, since the ID is the lookup
        // key in the entity manager
        private string m_name; 
        private uint m_entityID;

        protected List<Component> m_components;

        public bool m_dirty = true;

        /// <summary>
        /// Leaves the ID at 0 and unregistered; Init or Register must follow before the manager can
        /// find it.
        /// </summary>
        public Entity()
        {
            m_name = null;
            m_components = new List<Component>();
        }

        public Entity(string name, uint entityType)
        {
            m_name = name;
            m_components = new List<Component>();
            Init(entityType);
        }

        public void Init(uint entityType)
        {
            // The ID must be assigned before AddEntity, since the manager keys its table by
            // GetEntityID.
            m_entityID = EntityManager.GetInstance().CreateEntityID(entityType);
            EntityManager.GetInstance().AddEntity(this);
        }

        public virtual void Destroy()
        {
            foreach(var comp in m_components)
            {
                comp.Destroy();
            }

            m_components.Clear();

            EntityManager.GetInstance().RemoveEntity(this);

            DEBUG_destroyed = true;
        }

        public void Register(string name, uint entityID)
        {
            m_name = name;
            m_entityID = entityID;
            EntityManager.GetInstance().AddEntity(this);
        }

        public void AddComponent(Component component)
        {
            m_components.Add(component);
        }

        /// <summary>
        /// Unlike AddComponent, this also repoints the component's entity field at this entity; the
        /// component is not removed from any previous entity's list.
        /// </summary>
        public void TransferComponent(Component component)
        {
            m_components.Add(component);
            component.m_entity = this;
        }

        /// <summary>
        /// Returns the first component, in insertion order, that is T or derives from it, or null
        /// if there is none.
        /// </summary>
        public T GetComponent<T>() where T : Component
        {
            foreach(var comp in m_components)
            {
                if(comp is T)
                {
                    return (T) comp;
                }
            }
            return null;
        }

        public ReadOnlyCollection<Component> GetComponents()
        {
            return m_components.AsReadOnly();
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public uint GetEntityID()
        {
            return m_entityID;
        }
        
        public bool DEBUG_destroyed;

        public bool IsDirty()
        {
            return m_dirty;
        }

        public void SetDirty(bool dirty = true)
        {
            m_dirty = dirty;
        }

        public virtual void Update(int updateCount, float deltaTime)
        {
            // Count is re-read on each pass, so components added during the loop are also updated
            // in this call.
            for(int i = 0; i < m_components.Count; ++i)
            {
                m_components[i].MultiUpdate(updateCount, deltaTime);
            }
        }

        public virtual object GetPersistentData()
        {
            return null;
        }

        public void Log(string text)
        {
            // The prefix combines name and ID, e.g. "[Crate, 1002000001]: text".
            Debug.Log("[" + m_name + ", " + m_entityID + "]: " + text);
        }

        public void LogWarning(string text)
        {
            Debug.LogWarning("[" + m_name + ", " + m_entityID + "]: " + text);
        }

        public void LogError(string text)
        {
            Debug.LogError("[" + m_name + ", " + m_entityID + "]: " + text);
        }

        public Component[] DEBUG_Components { get { return m_components.ToArray(); } }

    }
}
