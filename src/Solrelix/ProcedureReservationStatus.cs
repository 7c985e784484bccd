namespace Solrelix
{
    /// <summary>
    /// What a procedure reservation waits for: a room, staff or transport, each in examination,
    /// treatment and surgery forms, or critical patients; NONE is 0 and the default.
    /// </summary>
    public enum ProcedureReservationStatus
    {
        NONE,
        WAITING_FOR_ROOM_EXM,
        WAITING_FOR_ROOM_TRT,
        WAITING_FOR_ROOM_SURG,
        WAITING_FOR_STAFF_EXM,
        WAITING_FOR_STAFF_TRT,
        WAITING_FOR_STAFF_SURG,
        WAITING_FOR_TRANSPORT_EXM,
        WAITING_FOR_TRANSPORT_TRT,
        WAITING_FOR_TRANSPORT_SURG,
        WAITING_FOR_CRITICAL_PATIENTS,
    }
}
