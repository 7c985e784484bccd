namespace Solrelix
{
    /// <summary>
    /// Hospitalization levels with NONE at 0 as the default, rising in listed order to ICU at 5.
    /// </summary>
    public enum HospitalizationLevel
    {
        NONE,
        TRAUMA,
        OBSERVATION,
        NORMAL,
        HIGH_PRIORITY,
        ICU,
    }

}
