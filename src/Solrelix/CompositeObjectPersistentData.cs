/*
 * Saved state of a composite object: its part pointers, database entry, placement, color,
 * visibility and vertical offset, stored as XML elements. Clone sets every field except m_parts,
 * which is null in the copy.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using GLib;
using UnityEngine;

namespace Solrelix
{
	[XmlRoot()]
	public class CompositeObjectPersistentData : System.ICloneable
	{
		[XmlArray]
		public List<EntityIDPointer<TileObject>> m_parts;
		
		[XmlElement]
		public GameDBPointer<GameDBCompositeObject> m_compositeObject;
		
		[XmlElement]
		public Vector2i m_position;
		
		[XmlElement]
		public Direction m_orientation;
		
		[XmlElement]
		public Color m_materialColor;
		
		[XmlElement]
		public bool m_hidden;

        [XmlElement]
        public float m_verticalOffset;
		
		/// <summary>
		/// The empty constructor lets the XML serializer create instances.
		/// </summary>
		public CompositeObjectPersistentData()
		{
		}

        public object Clone()
        {
            return new CompositeObjectPersistentData{ 
                m_compositeObject = m_compositeObject, 
                m_position = m_position, 
                m_orientation = m_orientation, 
                m_materialColor = m_materialColor,
                m_hidden = m_hidden,
                m_verticalOffset = m_verticalOffset};
        }
    }
}
