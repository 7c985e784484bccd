/*
 * Bed waiting status of a patient; NONE is 0 and the default.
 */
namespace Solrelix
{
    public enum BedWaitingStatus
    {
        NONE,
        WAITING_FOR_BED,
        WAITING_FOR_TRANSPORT_TO_BED,
    }
}
