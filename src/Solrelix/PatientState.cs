namespace Solrelix
{
    /// <summary>
    /// States of a patient visit, from spawning through reception, queueing, waiting, examination,
    /// treatment and pharmacy to leaving, plus ambulance, collapse and death states. Values are
    /// implicit from 0, so Spawned is the default and inserting a member renumbers every later one.
    /// </summary>
    public enum PatientState
    {
        Spawned,
        SpawnedFromDisabledInsurance,
        Idle,
        GoingToReception,
        GoingToReceptionist,
        ExaminedAtReception,
        FindQueueMachine,
        GoToQueueMachine,
        UseQueueMachine,
        Wandering,
        GoingToWaitingRoom,
        WaitingGoingToChair,
        WaitingSitting,
        WaitingStandingIdle,
        WaitingBeingCalled,
        FulfillingNeeds,
        GoingToDoctor,
        BeingExamined,
        GoingToTreatment,
        BeingTreated,
        BlockedByAmbiguousResults,
        BlockedByComplicatedDiagnosis,
        BlockedByNoTreatment,
        GoingToPharmacy,
        GoingToPharmacyChair,
        WaitingSittingInPharmacy,
        WaitingStandingInPharmacy,
        BuyingMedicine,
        Leaving,
        Left,
        OverriddenByHospitalization,
        GoingToStatLab,
        ReservingAmbulance,
        WaitingForAmbulance,
        DeliveredByAmbulance,
        GoingToCollapse,
        Collapsing,
        Dead
    }
}
