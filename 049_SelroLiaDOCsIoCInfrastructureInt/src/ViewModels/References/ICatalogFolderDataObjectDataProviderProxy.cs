/*
 * Common data provider proxy for catalog folder data objects, initialized with a catalog.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Utils.DataObjects;
using SelroLia.DOCs.Model.References.Catalogs;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    public interface ICatalogFolderDataObjectDataProviderProxy : ICommonDataProviderProxy
    {
        void Initialize(Catalog catalog);
    }
}
