namespace SelroLia.PdmFramework.Document
{
    /// <summary>
    /// Provider API PDMDocumentsReferences (IServiceSet.DocumentsReferense).
    /// </summary>
    public interface IDocumentsReferense
    {
    }
}
