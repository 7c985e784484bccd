/*
 * Holds a patient's hospitalization data as public fields with no behaviour of its own. The fields
 * cover the current HospitalizationState and the time spent in it, the treatment, and pointers to
 * the bed and monitoring objects. They also cover several float time accumulators, boolean
 * progress and report flags, death data, and bed-check and waiting statuses. A new instance starts
 * with every float and int at zero, every bool false and every reference null, including the
 * monitoring list.
 */
using System.Collections.Generic;

namespace Solrelix
{

    public class HospitalizationComponentPersistentData
    {
        public HospitalizationState                     m_hospitalizationState;
        public float                                    m_timeInState;

        /// <summary>
        /// These pointer fields refer to a database entry and to tile objects rather than holding
        /// the objects directly.
        /// </summary>
        public GameDBPointer<GameDBTreatment>           m_hospitalizationTreatment;
        public GLib.EntityIDPointer<TileObject>         m_bed;
        /// <summary>
        /// No list is created here, so code that reads this field must first assign a list or check
        /// for null.
        /// </summary>
        public List<GLib.EntityIDPointer<TileObject>>   m_monitoringObjects;

        public float                                    m_elapsedHospitalizationTime;
        public float                                    m_prescribedHospitalizationTime;
        public float                                    m_playerControlwaitingTime;
        public float                                    m_sleepTime;
        public float                                    m_checkUpTime;

        public bool                                     m_lunchReady;
        public bool                                     m_lunchEaten;
        public bool                                     m_finishedDoctorsRounds;
        public bool                                     m_medicinePrescribed;
        public bool                                     m_fluidstandMedicine;
        public bool                                     m_bloodBag;
        public bool                                     m_oxygenMask;
        public bool                                     m_medicineReceived;
        public bool                                     m_oustideRoom;
        public bool                                     m_preemptiveExaminatioPlanned;
        public bool                                     m_icuStabilization;
        public bool                                     m_traumaStabilization;

        public bool                                     m_waitingForBedReported;
        public bool                                     m_unclearDepartmentReported;
        public bool                                     m_cantReleaseFromObservationReported;
        public bool                                     m_outbreakTriggeredByThisPatient;

        public bool                                     m_visitedEmergency;
        public bool                                     m_deliveredByAmbulance;
        public bool                                     m_hadAutopsy;
        public bool                                     m_deleteFromHistory;

        public bool                                     m_dead;
        /// <summary>
        /// This holds 0 until set, so it only means something when m_dead is true.
        /// </summary>
        public int                                      m_dayDead;

        public RoomBedCheck                             m_roomBedCheck;

        public ProcedureReservationStatus               m_procedureReservationStatus;
        public BedWaitingStatus                         m_bedWaitingStatus;

        /// <summary>
        /// An int that defaults to 0 when nothing assigns it.
        /// </summary>
        public int                                      m_forcedSurgeryPriority;
    }
}
