/*
 * Keeps a lab specialist's behavior state in public fields, which XmlSerializer can read and write
 * directly.
 */
using System.Xml.Serialization;

namespace Solrelix
{
	/// <summary>
	/// With no element name given, XmlRoot makes the class name the serialized root element's name.
	/// </summary>
	[XmlRoot]
	public class BehaviorLabSpecialistData
	{
		public LabSpecialistState       m_labSpecialistState;
		public float                    m_timeInState;
		public float                    m_idleTime;
		public GLib.EntityIDPointer<LabProcedure>   m_currentLabProcedure;
		public GLib.EntityIDPointer<GLib.Entity>        m_currentPatient;
		public float                    m_equipmentUseTime;
		public float                    m_processingResultsTime;
		public bool                     m_currentEquipmentBlocking;
		public bool                     m_bookmarked;
		public bool					    m_isBrowsing;
		public bool						m_hadLunch;
	}
}
