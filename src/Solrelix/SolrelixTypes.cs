/*
 * Type codes for game entities as 32-bit values, together with the state enums of several staff
 * and visitor behaviours, doors and lab procedures. Character codes are all below 64, while every
 * other code has bit 6 set, with bits 3 and 5 marking sub-groups. Each state enum here uses
 * implicit values from 0, so its first member is its default.
 */
namespace Solrelix
{
    using System;
    
    /// <summary>
    /// Explicit UInt32 underlying type; the character codes run 1 to 25 in listed order.
    /// </summary>
    public enum SolrelixTypes : UInt32
    {
        CharacterPatient                = 1,
        CharacterDoctor                 = 2,
        CharacterDoctorWithInterns      = 3,
        CharacterSurgeon                = 4,
        CharacterAnesteziologist        = 5,
        CharacterAdvancedDiagnoses      = 6,
        CharacterNurse                  = 7,
        CharacterReceptionist           = 8,
        CharacterSurgeryNurse           = 9,
        CharacterSpecialistNurse        = 10,
        CharacterJanitor                = 11,
        CharacterVendorJanitor          = 12,
        CharacterManagerJanitor         = 13,
        CharacterPedestrian             = 14,
        CharacterTestScript             = 15,
        CharacterLabSpecialist          = 16,
        CharacterTechnologist           = 17,
        CharacterUSGTechnologist        = 18,
        CharacterAdvancedBiochemist     = 19,
        CharacterNeurolog               = 20,
        CharacterCardiolog              = 21,
        CharacterRadiolog               = 22,
        CharacterPharmacologist         = 23,
        CharacterParamedic              = 24,
        CharacterVisitor                = 25,
        /// <summary>
        /// Implicit value 26, one past the last character code, usable as an exclusive upper bound
        /// for character codes.
        /// </summary>
        CharacterLast,

        /// <summary>
        /// Only bit 6 set: Door is 64, Room 65 and Department 66, leaving a gap after
        /// CharacterLast.
        /// </summary>
        Door                            = 1 << 6,      // 64
        Room                            = 1 << 6 | 1,
        Department                      = 1 << 6 | 2,

        /// <summary>
        /// Bits 6 and 3: TileObject 72, CompositeObject 73, and PrefabInstance 74, which is 72 | 2.
        /// </summary>
        TileObject                      = 1 << 6 | 1 << 3,     // 72
        CompositeObject                 = 1 << 6 | 1 << 3 | 1,
        PrefabInstance                  = 1 << 6 | 1 << 3 | 1 << 1,

        /// <summary>
        /// Bits 6 and 5: ProcedureScript 96, EventScript 97, Ambulance 98 and LabProcedure 99.
        /// </summary>
        ProcedureScript                 = 1 << 6 | 1 << 5,      // 96
        EventScript                     = 1 << 6 | 1 << 5 | 1,
        Ambulance                       = 1 << 6 | 1 << 5 | 1 << 1,
        LabProcedure                    = 1 << 6 | 1 << 5 | 1 << 1 | 1,
    };


    /// <summary>
    /// Doctor behaviour states; Idle is 0 and the default.
    /// </summary>
    public enum DoctorState
    {
        Idle,
        FinishedProcedure,
        GoingToWorkPlace,
        FulfilingNeeds,
        FilingReports,
        FillingFreeTime,
        OverridenByProcedureScript,
        OverridenReservedForProcedure,
        DoctorsRounds,
        GoingHome,
        AtHome,
        Commuting,
        FiredAtHome,
        Training,
    }


    /// <summary>
    /// Stages of a lab procedure from SamplingFinished (0, the default) to Finished (8); values
    /// rise in listed order, so a later stage compares greater.
    /// </summary>
    public enum LabProcedureState
    {
        SamplingFinished,
        SampleBeingDelivered,
        DeliveredToStatLab,
        ReadyForTesting,
        ReservedForTesting,
        BeingTested,
        ResultsReady,
        ProcessingResults,
        Finished,
    }


    /// <summary>
    /// Shares stretcher-override names with ParamedicState, but they are separate types with
    /// different numbers: OverridenGoingToStretcher is 10 here and 1 there, so converting between
    /// them by integer would mismatch.
    /// </summary>
    public enum NurseState
    {
        Idle,
        FinishedProcedure,
        FinishedProcedureWaitWithPatient,
        GoingToWorkplace,
        DeliveringFood,
        PatientCheckUp,
        DeliveringMedicine,
        FulfillingNeeds,
        FillingFreeTime,
        OverridenByProcedureScript,
        OverridenGoingToStretcher,
        OverridenMovingStretcher,
        OverridenReturningStretcher,
        OverridenReservedForProcedure,
        GoingHome,
        AtHome,
        Commuting,
        FiredAtHome,
        Training
    }


    /// <summary>
    /// Shared work states take 0 to 9, sample states 10 to 17 and equipment states 18 to 22, then
    /// FinishedProcedure is 23 and Training 24.
    /// </summary>
    public enum LabSpecialistState
    {
        Idle,
        GoingToWorkplace,
        FulfillingNeeds,
        FillingFreeTime,
        OverridenByProcedureScript,
        GoingHome,
        AtHome,
        Commuting,
        FiredAtHome,
        OverridenReservedForProcedure,

        //anyalysis
        GoingForSample,
        GoingForSampleFromHospitalizedPatient,
        TakingSample,
        ProcessingSampleFromPatient,
        GoingToStoreSampleFromPatient,
        StoringSampleFromPatient,
        SampleFromPatientStored,
        ReturningWithSample,

        //uses_equipment
        StartWritingNotes,
        StopWritingNotes,
        GoingToEquipment,
        UsingEquipment,
        StoppedUsingEquipment,

        FinishedProcedure,
        Training
    }


    /// <summary>
    /// Janitor states; unlike the doctor, nurse and lab specialist enums, AtHome rather than Idle
    /// is 0 and so the default.
    /// </summary>
    public enum BehaviorJanitorState
    {
        AtHome,
        FiredAtHome,
        GoingHome,
        GoingToWorkplace,
        Walking,
        WalkingToCart,
        WalkingToCartToNextRoom,
        WalkingToNextRoom,
        FulfillingNeeds,
        FillingFreeTime,
        Cleaning,
        GoingToReturnCart,
        ReturningCart,
        AdminIdle,
        OverridenByProcedureScript,
        Training
    }


    /// <summary>
    /// Door animation state; Idle is 0 and the default.
    /// </summary>
    public enum DoorState
    {
        Idle,
        Opening,
        Closing
    }


    /// <summary>
    /// Minimal behaviour states: Uninitialized, which is 0 and the default, and Idle.
    /// </summary>
    public enum BehaviorTemplateState
    {
        Uninitialized,
        Idle
    }


    /// <summary>
    /// Visitor behaviour states; Uninitialized is 0, so a fresh value starts uninitialised.
    /// </summary>
    public enum BehaviorVisitorState
    {
        Uninitialized,
        Idle,
        Spawned,
        GoingToGiftShop,
        WaitingInGiftShop,
        BuyingGift,
        GoingToLounge,
        WaitingInLounge,
        Visiting,
        Leaving,
        WalkingBack
    }


    /// <summary>
    /// Pedestrian behaviour states; Uninitialized is 0 and the default.
    /// </summary>
    public enum BehaviorPedestrianState
    {
        Uninitialized,
        Idle,
        Walking,
        IdleAtDestination,
        WalkingBack
    }


    /// <summary>
    /// Test-script behaviour states; Uninitialized is 0 and the default.
    /// </summary>
    public enum BehaviorTestState
    {
        Uninitialized,
        Walking,
        Using,
        Transported,
        TransportedBackToBed,
        Idle
    }
}
