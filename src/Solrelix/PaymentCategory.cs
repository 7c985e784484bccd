namespace Solrelix
{
    /// <summary>
    /// Categories under which payments are grouped; INSURANCE_CLINIC is 0 and the default.
    /// </summary>
    public enum PaymentCategory
    {
        INSURANCE_CLINIC,
        INSURANCE_HOSPITALIZED,
        FOOD,
        INSURANCE_OBJECTIVES,
        EVENTS,
        BUILDING_REFUNDS,
    }
}
