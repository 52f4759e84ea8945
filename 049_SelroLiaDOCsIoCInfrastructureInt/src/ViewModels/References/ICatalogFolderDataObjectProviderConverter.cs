/*
 * Converts untyped data for catalog folder data object providers and returns the result as object.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Utils.DataObjects;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    public interface ICatalogFolderDataObjectProviderConverter
    {
        object ConvertData(object data);
    }
}
