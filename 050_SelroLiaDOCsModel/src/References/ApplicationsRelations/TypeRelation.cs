namespace SelroLia.DOCs.Model.References.ApplicationsRelations
{
    /// <summary>
    /// Kind of an integration rule element (the stored TypeRelation value of an application
    /// relation): a DOCs parameter or parameter path (0), the DOCs type (1) or the amount
    /// parameter (2); the type and the amount may each appear once in a profile.
    /// </summary>
    public enum TypeRelation
    {
        DpWithDpParameterPath = 0,
        DpType = 1,
        DpAmountParameter = 2
    }
}
