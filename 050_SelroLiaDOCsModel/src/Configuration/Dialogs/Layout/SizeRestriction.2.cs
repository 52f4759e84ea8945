namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Default is 0; FixHeight is 4. Order fixes each number. Default resolves to an element's
    /// DefaultSizeRestriction rather than to a size rule of its own.
    /// </summary>
    public enum SizeRestriction
    {
        Default,
        FreeSize,
        FixSize,
        FixWidth,
        FixHeight
    }
}
