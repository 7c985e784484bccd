/*
 * Process-wide registry that hands out entity IDs and maps each ID to its live Entity. GetInstance
 * creates the single instance on first use. CreateEntityID bumps a per-type counter and encodes
 * type and count with EntityIDHumanReadable. AddEntity, RemoveEntity and GetEntity maintain the
 * lookup that EntityIDPointer resolves through, and CheckAllPointers scans each entity's
 * persistent data for broken pointers.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using System.Xml.Schema;
using System;
using System.Reflection;

namespace GLib
{
    public class EntityManager
    {
        public static readonly uint MAX_TYPES = 256;

        private static EntityManager sm_instance;

        Dictionary<uint, Entity> m_entities;

        public Dictionary<uint, uint> m_createdEntityCounts; // Entity Type -> Entity instances created

        public EntityManager()
        {
            m_entities = new Dictionary<uint, Entity>();

            m_createdEntityCounts = new Dictionary<uint, uint>();
            // Every type from 0 to 255 gets a counter up front; CreateEntityID with a type outside
            // that range finds no key, and the increment throws KeyNotFoundException.
            for(uint i = 0; i < MAX_TYPES; i++)
            {
                m_createdEntityCounts[i] = 0;
            }
        }

        public static EntityManager GetInstance()
        {
            if(sm_instance == null)
            {
                sm_instance = new EntityManager();
            }

            return sm_instance;
        }

        /// <summary>
        /// Clears both the registry and the counters, so IDs handed out afterwards start again from
        /// instance 1 for each type.
        /// </summary>
        public void Reset()
        {
            m_entities.Clear();
            for(uint i = 0; i < MAX_TYPES; i++)
            {
                m_createdEntityCounts[i] = 0;
            }
        }

        public uint CreateEntityID(uint entityType)
        {
            // Counters start at 0, so the first ID of a type uses instance 1: type 2 gives
            // 1002000001. ID 0, which EntityIDPointer treats as null, is never produced.
            m_createdEntityCounts[entityType]++;

            return EntityIDHumanReadable.CreateEntityID(entityType, m_createdEntityCounts[entityType]);
        }

        public void AddEntity(Entity entity)
        {
            if(m_entities.ContainsKey(entity.GetEntityID()))
            {
                Debug.LogError("Duplicate entity for id " + entity.GetEntityID());
            }

            // A duplicate ID is logged but still overwrites the earlier entity.
            m_entities[entity.GetEntityID()] = entity;
        }

        public void RemoveEntity(Entity entity)
        {
            m_entities.Remove(entity.GetEntityID());
        }

        // Returns null if entity was not found
        public Entity GetEntity(uint entityID)
        {
            if(m_entities.ContainsKey(entityID))
            {
                return m_entities[entityID];
            }
            return null;
        }

        override public string ToString()
        {
            return "EntityManager Entities: " + m_entities.Count;
        }
        
        public void CheckAllPointers()
        {
            foreach(var entity in m_entities.Values)
            {
                var obj = entity.GetPersistentData();
                if(obj != null)
                {
                    // Only public fields of the persistent data object are checked, so pointers in
                    // properties or in nested objects are not visited. CheckEntity runs on a boxed
                    // copy of each pointer.
                    foreach(var fieldInfo in obj.GetType().GetFields())
                    {
                        var fieldType = fieldInfo.FieldType;
                        if(fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(EntityIDPointer<>))
                        {
                            var ptr = fieldInfo.GetValue(obj);
                            if(ptr != null)
                            {
                                var checkMethod = fieldType.GetMethod("CheckEntity");
                                var validPtr = (bool) checkMethod.Invoke(ptr, null);
                                if(!validPtr)
                                {
                                    entity.LogWarning("POINTER CHECK: Broken pointer " + fieldInfo.Name);
                                }
                            }
                        }
                    }
                }
            }
        }

    }
}
