using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.References.Catalogs;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Интерфейс, описывающий модель представления папки классификатора.
    /// </summary>
    public interface ICatalogFolderViewModel :
        IHierarchicalDataObjectViewModel,
        IDialogOwnerWindowSource,
        IProvideGuid
    {
        /// <summary>
        /// Получает папку классификатора, отображаемую текущей моделью представления.
        /// </summary>
        CatalogFolder CatalogFolder { get; }
    }
}
