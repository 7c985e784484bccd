/*
 * Serializable weak reference to an Entity. It is stored as the entity's numeric ID and resolved
 * through the EntityManager singleton each time it is read, so it can point at an entity that is
 * no longer registered. ID 0 means null. GetEntity and CheckEntity report each broken ID with a
 * warning only once, and the XML form writes the ID inside a nested element that ReadXml reads
 * back.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System;
using UnityEngine;

namespace GLib
{
    public struct EntityIDPointer<T> : IXmlSerializable where T : Entity
    {
        public uint m_entityID;
        public static readonly EntityIDPointer<T> Null = default(EntityIDPointer<T>);

        /// <summary>
        /// Because this is a static field of a generic struct, each closed type T has its own set,
        /// so the same broken ID can be reported once per T.
        /// </summary>
        static HashSet<uint> DEBUG_BROKEN_POINTERS_REPORTED = new HashSet<uint>();

        public EntityIDPointer(Entity entity)
        {
            m_entityID = (entity == null) ? 0 : entity.GetEntityID();
        }

        /// <summary>
        /// Uses as, so a missing entity or one of another type yields null, whereas GetEntity's
        /// direct cast throws InvalidCastException on a type mismatch.
        /// </summary>
        public T DEBUG_Entity { get { return EntityManager.GetInstance().GetEntity(m_entityID) as T; } }

        public T GetEntity()
        {
            if(m_entityID == 0)
            {
                return null;
            }

            var ret = (T)EntityManager.GetInstance().GetEntity(m_entityID);
            if(ret == null && !DEBUG_BROKEN_POINTERS_REPORTED.Contains(m_entityID))
            {
                Debug.LogWarning("Broken pointer to entity ID " + m_entityID);
                DEBUG_BROKEN_POINTERS_REPORTED.Add(m_entityID);
            }
            return ret;
        }

        // Returns if the pointer is valid
        public bool CheckEntity()
        {
            // A null pointer counts as valid; only a non-zero ID with no registered entity fails.
            if(m_entityID == 0)
            {
                return true;
            }

            var ret = (T)EntityManager.GetInstance().GetEntity(m_entityID);
            if(ret == null)
            {
                if(!DEBUG_BROKEN_POINTERS_REPORTED.Contains(m_entityID))
                {
                    Debug.LogWarning("Broken pointer to entity ID " + m_entityID);
                    DEBUG_BROKEN_POINTERS_REPORTED.Add(m_entityID);
                }
                return false;
            }

            return true;
        }

        public static implicit operator EntityIDPointer<T>(T entity)
        {
            return new EntityIDPointer<T>(entity);
        }

        public static bool operator==(EntityIDPointer<T> v1, EntityIDPointer<T> v2)
        {
            return v1.m_entityID == v2.m_entityID;
        }

        public static bool operator!=(EntityIDPointer<T> v1, EntityIDPointer<T> v2)
        {
            return v1.m_entityID != v2.m_entityID;
        }

        /// <summary>
        /// This also equals an Entity whose ID matches, while entity.Equals(pointer) stays false,
        /// since Entity does not override Equals.
        /// </summary>
        public override bool Equals(object o)
        {
            if(o == null)
            {
                return false;
            }

            if(o is EntityIDPointer<T>)
            {
                return ((EntityIDPointer<T>)o) == this;
            }
            else if(o is Entity)
            {
                return m_entityID == ((Entity)o).GetEntityID();
            }

            return false;
        }

        public override int GetHashCode()
        {
            return (int)m_entityID;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("EntityIDPointer");
            // A null pointer writes an empty element with no attributes, which ReadXml reads back
            // as 0; the Type attribute is written but never read.
            if(m_entityID > 0)
            {
                writer.WriteAttributeString("Type", typeof(T).ToString());
                writer.WriteAttributeString("ID", m_entityID + "");
            }
            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader)
        {
            int depth = reader.Depth;
            // ReadToDescendant moves from the wrapper element to the inner EntityIDPointer
            // element. A missing ID attribute leaves the field unchanged, and a non-numeric one
            // makes uint.Parse throw.
            if(reader.ReadToDescendant("EntityIDPointer"))
            {
                string idVal = reader.GetAttribute("ID");
                if(idVal != null)
                {
                    m_entityID = uint.Parse(idVal);
                }
            }
            // XmlSerializer reads on after the wrapper element: leave the reader past its end tag.
            while (reader.Depth > depth) reader.Read();
            reader.Read();
        }

        public override string ToString()
        {
            if(m_entityID == 0)
            {
                return "NULL";
            }

            var ret = (T)EntityManager.GetInstance().GetEntity(m_entityID);
            if(ret == null)
            {
                return "Broken pointer to entity ID " + m_entityID;
            }
            return ret.GetType().Name + " " + m_entityID + " " + ret.Name;
        }


    }
}
