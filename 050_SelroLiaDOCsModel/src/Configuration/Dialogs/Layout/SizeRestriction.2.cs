namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Default is 0; FixHeight is 4. Order fixes each number.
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
