namespace SelroLia.DOCs.References.ApplicationsRelationsProfile
{
    /// <summary>
    /// Kind of the DOCs side of an integration rule element (the stored DOCsParameterType value of
    /// an application relation): a parameter of the exchanged object (DOCsParameter) or a parameter
    /// of a linked reference object, reached through a path (DOCsParameterPath). The numbers are
    /// this build's own: no stored data or other code stores or names them.
    /// </summary>
    public enum ParameterType
    {
        Parameter = 0,
        ReferenceObject = 1
    }
}
