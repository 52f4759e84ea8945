using System.Diagnostics.CodeAnalysis;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Фабрика для создания состояния навигационного бара структур объекта
    /// </summary>
    public interface INavigationBarStateFactory
    {
        /// <summary>
        /// Создает состояние
        /// </summary>
        INavigationBarState CreateState();

        /// <summary>
        /// Создает навигационный элемент для справочника
        /// </summary>
        INavigationItemViewModel CreateReferenceItem();

        /// <summary>
        /// Создает навигационный элемент для заданного представления
        /// </summary>
        INavigationItemViewModel CreateItem(IHierarchicalDataObjectViewModel viewModel);
    }

    /// <summary>
    /// Аргументы создания фабрики для создания состояния навигационного бара структур объекта
    /// </summary>
    public interface INavigationBarStateFactoryCreationArguments
    {
        /// <summary>
        /// Поставщик навигационного бара
        /// </summary>
        INavigationBarDataProvider DataProvider { get; }

        /// <summary>
        /// Признак того, что мы в режиме сетки
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMemberInSuper.Global")]
        bool IsGridMode { get; }

        /// <summary>
        /// Справочник структуры объекта
        /// </summary>
        Reference Reference { get; }
    }
}
