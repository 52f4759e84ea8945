using System;
using System.Threading;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Columns;
using SelroLia.DOCs.Model.Configuration.Dialogs.Layout;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Common;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Controls.RepositoryManager;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.GridViewModel;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
    /// <summary>
    /// Базовый интерфейс для взаимодействия с колонками <see cref="IGridViewModel"/> и <see cref="SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.TreeViewModel.ITreeViewModel"/>
    /// </summary>
    public interface IColumnViewModel
    {
        #region Properties

        /// <summary>
        /// Column identifier, kept apart from its caption.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// <para>
        /// <c>true</c> - колонка только для чтения,<br/>
        /// <c>false</c> - колонка для чтения и записи<br/>
        /// </para>
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// <para>
        /// <c>true</c> - отображение колонки,<br/>
        /// <c>false</c> - колонка не отображается<br/>
        /// </para>
        /// </summary>
        bool Visible { get; set; }

        /// <summary>
        /// Индекс колонки в структуре
        /// </summary>
        int VisibleIndex { get; set; }

        /// <summary>
        /// Тип данных колонки
        /// </summary>
        Type PropertyType { get; }

        /// <summary>
        /// Отображение колонки в списке выбора столбцов
        /// </summary>
        bool ShowInColumnChooser { get; set; }

        /// <summary>
        /// Заголовок колонки
        /// </summary>
        string Caption { get; set; }

        /// <summary>
        /// Индекс сортировки
        /// </summary>
        int SortIndex { get; set; }

        /// <summary>
        /// Порядок сортировки
        /// </summary>
        SortOrder SortOrder { get; set; }

        /// <summary>
        /// Индекс группировки
        /// </summary>
        int GroupIndex { get; set; }

        /// <summary>
        /// Value of the column auto filter; its type depends on the column.
        /// </summary>
        object AutoFilterValue { get; set; }

        double Width { get; set; }

        double MinWidth { get; set; }

        DefaultBoolean AllowGrouping { get; set; }

        DefaultBoolean AllowSorting { get; set; }

        BooleanFlag AllowTextWrapping { get; set; }

        /// <summary>
        /// Whether this column is written into saved settings.
        /// </summary>
        bool CanSaveToSettings { get; }

        /// <summary>
        /// Фиксированная ширина колонки
        /// </summary>
        bool FixedWidth { get; set; }

        /// <summary>
        /// Строка форматирования
        /// </summary>
        string FormatString { get; set; }

        /// <summary>
        /// Whether an edited value is posted at once, without waiting for the editor to close.
        /// </summary>
        bool ImmediatePosting { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Lifecycle of a column: Initialize, Refresh and Close.
        /// </summary>
        void Initialize(CancellationToken cancellationToken);
        void Refresh(CancellationToken cancellationToken);
        void Close();

        /// <summary>
        /// Display value through an async editor; sync forces a synchronous result.
        /// </summary>
        IDisplayValue GetVisibleValue(IDataObjectViewModel uiObject, IAsyncEditor editor, bool sync = false);

        /// <summary>
        ///  Получает визуальное представление значения колонки в формате необходимом для отображения на UI.<br/>
        ///  В зависимости от реализации и используемого репозитория данных, поведения предпросмотра и т.д. реализации выбора формата отображения могут очевидно отличаться.
        /// </summary>
        /// <param name="editValue">Значение не обработанное колонкой</param>
        /// <param name="uiObject">Объект для которого отображается значение</param>
        IDisplayValue GetVisibleValue(object editValue, IDataObjectViewModel uiObject);

        /// <summary>
        /// Возвращает коллекцию колонок в которой находится колонка
        /// </summary>
        IColumnsCollection GetColumnsCollection();

        /// <summary>
        /// Устанавливает коллекцию таблиц в которой находится колонка
        /// </summary>
        /// <param name="ownerCollection">Таблица</param>
        void SetColumnsCollection(IColumnsCollection ownerCollection);

        /// <summary>
        /// Applies stored settings; GetSettings is the reverse operation.
        /// </summary>
        void ApplySettings(IBaseColumnSettingsData settingsData);

        /// <summary>
        /// Writes a value to the object.
        /// </summary>
        void SetValue(object component, object value, CancellationToken cancellationToken);

        /// <summary>
        /// Получает данные колонки
        /// </summary>
        IBaseColumnSettingsData GetSettings();

        /// <summary>
        /// Builds the display template of the column.
        /// </summary>
        void CreateTemplate();

        #nullable enable
        /// <summary>
        /// The object may be null; check before calling the reset.
        /// </summary>
        bool CanResetColumnValue(object? component);
        void ResetColumnValue(object? component);
        #nullable disable

        /// <summary>
        /// Получает значение свойства объекта
        /// </summary>
        object GetValue(object component);

        /// <summary>
        /// Clears the sort order of the column.
        /// </summary>
        void ResetSortOrder();

        /// <summary>
        /// Возвращает признак, отображать ли текстовый редактор (при вызове через дабл-клик) для колонки
        /// </summary>
        bool CanShowEditor(IDataObjectViewModel uiObject);
        #endregion
    }
}
