/*
 * Result of a bed check; NO_BED is 0, so an unset result reads as no bed.
 */
namespace Solrelix
{
    public enum CheckForBedResult
    {
        NO_BED,
        NO_TRANSPORT,
        TRANSPORTED_TO_BED,
        ALREADY_IN_BED,
    }
}
