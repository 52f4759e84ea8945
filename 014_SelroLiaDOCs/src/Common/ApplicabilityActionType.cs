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
        NotInAction = 4,

        // The client's own kinds (050 products applicability): an object's applicability when it
        // has no records, a change and the base records a change or an inclusion adds.
        ObjectApplicability = 5,
        Change = 6,
        ChangeBase = 7,
        IncludeBase = 8
    }
}
