namespace Solrelix
{
    /// <summary>
    /// Backed by a byte, so each value takes one byte in fields and arrays; DIRT is 0, the default.
    /// </summary>
    public enum DirtType : byte
    {
        DIRT = 0,
        BLOOD = 1,
    }
}
