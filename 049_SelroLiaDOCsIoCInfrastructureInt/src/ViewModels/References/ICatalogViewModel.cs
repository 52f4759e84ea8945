using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.References.Catalogs;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Интерфейс, описывающий модель представления классификатора.
    /// </summary>
    public interface ICatalogViewModel :
        IDataObjectViewModel,
        IDialogOwnerWindowSource,
        IProvideGuid
    {
        /// <summary>
        /// Получает классификатор, отображаемый текущей моделью представления.
        /// </summary>
        Catalog Catalog { get; }
    }
}
