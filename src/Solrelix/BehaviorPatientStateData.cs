using GLib;
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix {

// Data class to enable saving on Behavior.
[System.Xml.Serialization.XmlRoot]
public class BehaviorPatientStateData
{
    public EntityIDPointer<Department> m_department;
    // Employee that is handling this patient (going to the patient to diagnose or to his treatment room to cure him).
    public EntityIDPointer<Entity> m_doctor;
    public EntityIDPointer<Entity> m_nurse;
    public EntityIDPointer<Entity> m_labSpecialist;
    public EntityIDPointer<Entity> m_watchingNurse;
    public EntityIDPointer<TileObject> m_chair;     // Chair that is assigned to the patient in the waiting room.
    public EntityIDPointer<Room> m_waitingRoom;

    public PatientState m_patientState;
    public float m_timeInState;
    public float m_waitingTime;
    /// <summary>
    /// Stored separately from m_waitingTime so statistics can subtract it.
    /// </summary>
    public float m_playerControlwaitingTime; // Waiting time (seconds) while controled by player. For statistics, this time is discounted from the waiting time.
    public MedicalCondition m_medicalCondition;
    public Vector2i m_reservedWaitingRoomTile;
    public SymptomHazard m_priority;
    public GameDBPointer<GameDBRoomType> m_hopspitalizationRoomType;
    public bool m_finishedAtReception;
    public bool m_usedQueueMachine;
    /// <summary>
    /// Set when sitting failed. It lets the sit retry run after the patient leaves reception.
    /// </summary>
    public bool m_triedToSitAndFailed;  // A flag to know if we must! to call AttemptToSitIfWaitingTooLong when we are not at the reception.

    public bool m_sentHome;          // If true, the patient did not get treatment cause the hospital is full.
    public bool m_sentAway;          // Waiting for too long, kicked from waiting room.
    public bool m_deathTriggered;    // If true the patient was killed and will start a death animation from where he currently is.
    public GameDBPointer<GameDBTreatment> m_requestedHospitalizationTreatment;

    // end game states
    public bool m_hidden;
    public float m_fVisitTime;
    public float m_fVisitDuration;

    // Game balance state, used to calculate the "raw" waiting time, aka the time since the patient
    // entered the waiting room and didn't lose anyone's attention (reception doesn't count for this time).
    public float m_continuousWaitingTime;
    public int m_moneySpent;
    public int m_showBoredBubble;

    public PatientControlMode m_controlMode;

    public bool m_wasControled;
    public bool m_bookmarked;
    public bool m_waitingForPlayer;

    // Collapse logic
    public GameDBPointer<GameDBProcedure> m_collapseProcedure;
    public GameDBPointer<GameDBSymptom> m_collapseSymptom;
    public int m_collapseCount;
    public int m_criticalCollapseCount;
    public bool m_willSurviveCollapse;

    /// <summary>
    /// A non-null value means the patient is heading home but still produces feedback.
    /// </summary>
    public EntityIDPointer<Entity> m_archivedPatient; // If the archived is not null, it means this patient is going home but still gives feedback.
    /// <summary>
    /// Can refer either to this patient or to the archived patient.
    /// </summary>
    public EntityIDPointer<Entity> m_visitor; // This can point to the patient or to the archived patient.
    /// <summary>
    /// Set only when a visitor has left. It decides between the RecoveredAlone and FullRecovery
    /// outcomes.
    /// </summary>
    public bool m_hadVisitor; // If this patient had a visitor that left! Important to choose between RecoveredAlone and FullRecovery.

    public bool m_waitingForBedReported;
    public bool m_waitingPharmacyReported;

    public bool m_fromReferral;
    public bool m_fromAmbulance;
    /// <summary>
    /// Patients without this flag are the ones counted for level objective evaluation.
    /// </summary>
    public bool m_fromLevel; // used to count the number of patients that didn't come from levels (for level objective evaluation)
    public bool m_fromEvent;
    public bool m_fromLevelImmortal;
    public bool m_fromLevelNoCollapse;
    public bool m_treatedCounted;
    public bool m_untreated;
    public PatientEventState m_eventState;

    public float m_shownInControlledUITime;

    public bool m_codeBlue;
    public bool m_diagnosedByPlayer;
    public bool m_doctorAssignedByPlayer;
    
    /// <summary>
    /// Keeps every doctor who has handled the patient, since the same doctor may evaluate this
    /// patient more than once.
    /// </summary>
    public List<EntityIDPointer<Entity>> m_pastDoctors; // used so that the same doctor can evaluate the patient multiple times
}
}
