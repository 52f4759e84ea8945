using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Поставщик данных для навигационного бара представлений структур объекта
    /// </summary>
    public interface INavigationBarDataProvider
    {
        /// <summary>
        /// Загружает дочерние элементы для заданного объекта
        /// </summary>
        /// <remarks>
        /// Если для объекта дочерние элементы еще не загружены, то
        /// загрузка приведет к замене дочерних объектов на загруженные (при условии, что LoadChildrenForEveryLoad == true)
        /// </remarks>
        Task<IBaseUICollection> LoadChildren(IHierarchicalDataObjectViewModel viewModel,
            CancellationToken token);

        /// <summary>
        /// Провайдер определяет ключ элемента навигационной панели для заданного объекта
        /// </summary>
        string GetObjectKey(IHierarchicalDataObjectViewModel dataObjectViewModel);
    }
}
