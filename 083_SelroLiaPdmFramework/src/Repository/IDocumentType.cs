/*
 * Declares an interface that exposes a single read-only document type.
 */
namespace SelroLia.PdmFramework.Repository
{
    public interface IDocumentType
    {
        /// <summary>Тип документа.</summary>
        RepositoryDocumentType DocumentType { get; }
    }
}
