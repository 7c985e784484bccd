namespace Solrelix
{
    /// <summary>
    /// States of a hospitalized patient with implicit values from 0, so Idle is the default.
    /// Numbering follows listed order, so inserting a member shifts every later value wherever
    /// these are kept as integers.
    /// </summary>
    public enum HospitalizationState
    {
        Idle,
        GoingToBed,
        InBed,
        FulfillingNeeds,
        FillingFreeTime,
        FillingFreeTimeLying,
        Eating,
        Sleeping,
        BlockedByAmbiguousResults,
        BlockedByNoTreatment,
        OverridenByNurseCheckUp,
        OverridenByDoctorsRounds,
        OverridenByVisit,
        OverridenByMedicine,
        Interrupted,
        BeingExamined,
        AfterExaminationCheck,
        BeingTreated,
        AfterTreatmentCheck,
        DeliveredByAmbulance,
        BeingTransportedFromAmbulance,
        BeingTransportedToTreatment,
        BeingTransportedFromTreatment,
        BeingTransportedToExamination,
        BeingTransportedFromExamination,
        BeingTransportedBackToRoom,
        Collapsing,
        CollapsingInBed,
        FindNewBed,
        WaitingForBed,
        WaitingForStabilization,
        BeingStabilized,
        WaitingForTransport,
        WaitingToBeReleased,
        WaitingForBedFix,
        WaitingForRoomFix,
        NoHospitalization,
        TransportedAway,
        Leaving,

        /// <summary>
        /// Death and near-death states follow Leaving (38), starting with Dead at 39, then the
        /// post-mortem states up to WaitingToBeDisposed at the end.
        /// </summary>
        Dead,
        AlmostDeadWaitingForTransport,
        AlmostDeadTransportedAway,
        AlmostDeadIdle,

        UnclearDiagnose,

        WaitingForMorgueBed,
        BeingTransportedToMorgue,
        WaitingForAutopsy,
        BeingTransportedToAutopsy,
        HavingAutopsy,
        WaitingToBeDisposed
    }

}
