/*
 * Defines the payload passed with global events: a type plus optional database ID, entity, integer
 * value and department fields, filled as each event type needs. The GlobalEventManager singleton
 * logs each event except PATIENT_DIAGNOSES_DISCOVERED and then hands it to GlobalScriptManager.
 */
using System;
using GLib;
using UnityEngine;
namespace Solrelix
{
    public class GlobalEvent
    {
        public GlobalEventType m_eventType;

        public string m_databaseID;
        public EntityIDPointer<Entity> m_entity;
        public int m_value;
        public GameDBPointer<GameDBDepartment> m_department;
    }

    public class GlobalEventManager
    {
        private static readonly GlobalEventManager sm_instance = new GlobalEventManager();
        public static GlobalEventManager Instance { get { return sm_instance; } }

        public void OnGlobalEvent(GlobalEvent globalEvent)
        {
            if (globalEvent.m_eventType != GlobalEventType.PATIENT_DIAGNOSES_DISCOVERED)
                Debug.Log("Global event " + globalEvent.m_eventType + " " + (String.IsNullOrEmpty(globalEvent.m_databaseID) ? "" : globalEvent.m_databaseID));
            GlobalScriptManager.GetInstance().OnGlobalEvent(globalEvent);
        }
    }
}
