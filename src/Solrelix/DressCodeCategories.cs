namespace Solrelix
{
    /// <summary>
    /// Staff groups a dress code applies to, numbered from 0 in listed order.
    /// </summary>
    public enum DressCodeCategories
    {
        DRESS_CODE_DOCTORS_CLINIC,
        DRESS_CODE_DOCTORS_ON_CALL,
        DRESS_CODE_SURGERY,
        DRESS_CODE_NURSES,
        DRESS_CODE_TECHNOLOGISTS,
        DRESS_CODE_JANITORS
    }
}
