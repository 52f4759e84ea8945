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

        // The client's kinds (050 nomenclature applicability): a changing record, the default
        // records of base and changed objects, and the object-level actions shown when an
        // applicability object has no records.
        Change = 5,
        IncludeBase = 6,
        ChangeBase = 7,
        ObjectApplicability = 8,
        ObjectRemoval = 9
    }
}
