/*
 * Access levels with explicit values that rise in listed order (1, 2, 10, 20, 30, 40), so levels
 * compare numerically.
 */
namespace Solrelix
{
    public enum AccessRights
    {
        PEDESTRIAN              = 1,
        PATIENT                 = 2,

        PATIENT_PROCEDURE       = 10,
        BIOHAZARD               = 20,
        STAFF                   = 30,
        STAFF_ONLY              = 40,
    }
}
