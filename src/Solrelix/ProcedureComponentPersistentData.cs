/*
 * Save record for procedure state: current and reserved scripts, the queue, the last procedure ID
 * and a surgery flag.
 */
using UnityEngine;
using GLib;
using System.Xml.Serialization;

namespace Solrelix
{
	[XmlRoot]
	public class ProcedureComponentPersistentData
	{
		public EntityIDPointer<ProcedureScript> m_currentProcedureScript;
		
		public EntityIDPointer<ProcedureScript> m_reservedProcedureScript;

		public ProcedureQueue m_procedureQueue;

		public string m_lastProcedureID;

		public bool m_lastSurgeryUnnecessary;
	}
}
