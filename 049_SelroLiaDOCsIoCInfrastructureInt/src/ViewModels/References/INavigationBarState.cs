using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Состояние навигационного бара
    /// </summary>
    public interface INavigationBarState : IDisposable
    {
        /// <summary>
        /// Корневые элементы навигационного бара, их может быть больше одного --
        /// эквивалентно наличию нескольких представлений структуры объектов в одном окне
        /// </summary>
        List<INavigationItemViewModel> RootItems { get; }
        
        /// <summary>
        /// Выбранный корневой объект в дереве навигационного бара
        /// </summary>
        INavigationItemViewModel SelectedItem { get; }

        /// <summary>
        /// Выбранный навигационный элемент первого уровня
        /// </summary>
        INavigationItemViewModel SelectedRootItem { get; }

        /// <summary>
        /// Выбирает элемент
        /// </summary>
        void SelectItem(INavigationItemViewModel item);

        /// <summary>
        /// Создает корневой элемент навигационного бара для заданных представлений
        /// </summary>
        void CreateRootItems(IEnumerable<IReferenceRepresentationViewModel> representations);

        /// <summary>
        /// Выбирает корневой элемент, соответствующий данному представлению
        /// </summary>
        void SelectRootItem(IReferenceRepresentationViewModel representation);

        /// <summary>
        /// Добавляет представление
        /// </summary>
        void AddRepresentation(IReferenceRepresentationViewModel representation);

        /// <summary>
        /// Вставляет представление
        /// </summary>
        void InsertRepresentation(int index, IReferenceRepresentationViewModel representation);

        /// <summary>
        /// Удаляет представление
        /// </summary>
        void RemoveRepresentation(IReferenceRepresentationViewModel representation);

        /// <summary>
        /// Обработчик смены корневого объекта для представления
        /// </summary>
        Task OnRootObjectChangedAsync(IReferenceEntryViewModel rootEntry, CancellationToken cancellationToken);

        /// <summary>
        /// Обработчик выбора объекта
        /// </summary>
        Task OnFocusedObjectChangedAsync(IHierarchicalDataObjectViewModel viewModel, CancellationToken cancellationToken);

        /// <summary>
        /// Обработчик обновления представления
        /// </summary>
        void OnDataSourceChanged(IReferenceObjectUICollection dataSource);

        /// <summary>
        /// Обработчик применения или сброса параметрического фильтра
        /// </summary>
        void OnFilterChanged();

        /// <summary>
        /// Начинает редактирование адреса
        /// </summary>
        void BeginEditPath();

        /// <summary>
        /// Выдает полный путь выбранного элемента навигационного бара
        /// </summary>
        string GetSelectedItemKeyPath(string keySeparator);

        /// <summary>
        /// Выдает представление выбранного элемента навигационного бара
        /// </summary>
        IReferenceRepresentationViewModel GetSelectedRepresentation();
    }
}
