/*
 * Holds a nurse behavior's saved state in public fields, which XmlSerializer can write and read
 * through the XmlRoot attribute and the implicit parameterless constructor.
 */
using System.Xml.Serialization;
using GLib;
using UnityEngine;

namespace Solrelix
{
    [XmlRoot]
    public class BehaviorNursePrototypeData
    {
        public NurseState m_nurseState;
        public float m_timeInState;
        public EntityIDPointer<Entity> m_currentPatient;
        /// <summary>
        /// Each stretcher side is stored as its own pointer.
        /// </summary>
        public EntityIDPointer<TileObject> m_stretcherPatientSide;
        public EntityIDPointer<TileObject> m_stretcherNurseSide;
        public Direction m_stretcherOrientation;
        public bool m_wheelchair;
        public bool m_bookmarked;
        public bool m_isBrowsing;
        public bool m_hadLunch;
    }
}
