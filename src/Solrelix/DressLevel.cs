namespace Solrelix
{
    /// <summary>
    /// Outfit variants from full dress through underwear and bandages to an oxygen mask; FULL is 0,
    /// so an unset value means full dress.
    /// </summary>
    public enum DressLevel
    {
        FULL,
        HALF,
        HALF_TOP,
        NONE,
        UNDERWEAR,
        UNDERWEAR_CLOSED_EYES,
        UNDERWEAR_CLOSED_EYES_AUTOPSY,
        FOREARM_BANDAGE,
        LEG_BANDAGE,
        HEAD_BANDAGE,
        CHEST_BANDAGE,
        ABDOMEN_BANDAGE,
        DOCTOR_NO_STETHOSCOPE,
        OXYGEN_MASK,
    }
}
