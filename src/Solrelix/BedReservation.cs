/*
 * Whether a bed is freed or kept reserved; FREE_BED is 0 and so the default.
 */
namespace Solrelix
{
    public enum BedReservation
    {
        FREE_BED,
        KEEP_BED_RESERVED,
    }
}
