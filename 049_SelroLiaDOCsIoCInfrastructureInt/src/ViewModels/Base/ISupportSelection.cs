using System.Collections.Generic;
using System.Collections.Specialized;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Задает выделение объекта
    /// </summary>
    public interface ISupportSelection : IDialogOwnerWindowSource
    {
        /// <summary>
        /// Столбец, на котором  выделен объект
        ///  <para>Тип данных в столбце - <c><see cref="IColumnViewModel"/></c></para>
        /// </summary>
        IColumnViewModel CurrentColumn { get; set; }

        /// <summary>
        /// Выделенный объект для работы с его свойствами
        ///  <para>Тип данных в столбце - <c><see cref="IDataObjectViewModel"/></c></para>
        /// </summary>
        IDataObjectViewModel FocusedObject { get; set; }

        /// <summary>
        /// Выделенные объекты для работы с ними
        ///  <para>Тип данных в столбце - <c><see cref="IDataObjectViewModel"/></c></para>
        /// </summary>
        IReadOnlyList<IDataObjectViewModel> SelectedObjects { get; }

        /// <summary>
        /// Raised when SelectedObjects changes; handlers receive the collection change arguments.
        /// </summary>
        event NotifyCollectionChangedEventHandler SelectedObjectsChanged;

        #region Methods to override

        /// <summary>
        /// Makes a single object the selection; intended to be overridden.
        /// </summary>
        void SetSelectedObject(IDataObjectViewModel dataObjectViewModel);

        #endregion Methods to override
    }
}
