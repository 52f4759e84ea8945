namespace SelroLia.DOCs.RPC.ObjectSubstitute
{
    /// <summary>
    /// How a DateTime formatter treats a value: Convert returns a new value (value types), Modify
    /// changes the object in place (reference types).
    /// </summary>
    public enum FormatterMode
    {
        Convert,
        Modify,
    }
}
