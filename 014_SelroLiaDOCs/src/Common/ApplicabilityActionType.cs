namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// Numbering starts at 1, so the default value zero is not a named action.
    /// </summary>
    public enum ApplicabilityActionType
    {
        Exclude = 1,
        Add = 2,
        InAction = 3,
        NotInAction = 4
    }
}
