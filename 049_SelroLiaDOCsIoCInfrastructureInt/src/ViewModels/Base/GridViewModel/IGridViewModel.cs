using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Delegates;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.DragDrop;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectProperties;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.SettingData;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ViewSelections;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Refs;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.GridViewModel
{
    /// <summary>
    /// Grid contract: data source, selection and columns, settings, panels and insertion, extended
    /// by WPF and Avalonia parts.
    /// </summary>
    public interface IGridViewModel : IDataSourceViewModel, IInitializableGridViewModel
    {
        #region Properties

        /// <summary>
        /// Whether the focus follows the object when the data changes.
        /// </summary>
        bool IsFocusChanginWithObject { get; set; }

        /// <summary>
        /// Определяет видимость нижней панели итогов колонок. <br/>
        /// </summary>
        bool ShowTotalSummary { get; set; }

        /// <summary>
        /// Определяет возможность прокручивания вида при сортировке по нескольким колонкам.<br/>
        /// </summary>
        bool AutoScrollOnSorting { get; set; }

        /// <summary>
        /// Определяет возможность обновить комманды.<br/>
        /// </summary>
        bool LockInnerCommandsUpdate { get; set; }

        /// <summary>
        /// Содержит в себе отображаемый объект (модель), к которому привязан данный интерфейс
        ///  <para>Модель, привязанная к интерфейсу (ViewModel)</para>
        /// </summary>
        IDataObjectViewModel RootObject { get; set; }

        /// <summary>
        /// Определяет наличия редактируемых строк и наличие прав у текущего пользователя.<br/>
        /// Возвращает <c>true</c>, в случаи если среди выбранных строк есть строка,
        /// значение колонки <see cref="IStructure.ExpectedColumnGuid"/> в которой совпадает с уникальным идентификатором<br/>
        /// текущего пользователя, полученного с сервера и выбранные строки не находятся в состоянии <see cref="ReferenceChangeState.ChangesLockedBy"/>.
        /// </summary>
        bool CanEditSelectedRows { get; }

        /// <summary>
        /// Whether the view selection column is supported.
        /// </summary>
        bool SupportViewSelectionColumn { get; }

        /// <summary>
        /// Внешний вид таблицы
        /// </summary>
        ITableAppearance Appearance { get; }

        /// <summary>
        /// Данные, используемые для работы с настройками
        /// </summary>
        IGridSettingsData SettingsData { get; }

        /// <summary>
        /// Определяет метод, использующийся в создании новых колонок
        ///  <para>Тип данных в столбце - <c><see cref="IColumnsSettingsProvider"/></c></para>
        /// </summary>
        IColumnsSettingsProvider ColumnsSettingsProvider { get; }

        /// <summary>
        /// Представления таблицы.
        /// </summary>
        IViewSelectionCollection ViewSelections { get; }

        /// <summary>
        /// Задаёт или получает значение, определяет возможность множественного выделения выбранных объектов
        /// </summary>
        bool MultipleSelection { get; set; }

        /// <summary>
        /// Возвращает или устанавливает значение, которое определяет отображение панелей
        /// </summary>
        IPanelsController PanelController { get; }

        #endregion Properties

        #region Methods to override

        /// <summary>
        /// Key that identifies a row object, for example for keeping the selection across reloads.
        /// </summary>
        string GetObjectKey(IDataObjectViewModel uiObject);

        /// <summary>
        /// Shows the property dialog of an object and returns its result.
        /// </summary>
        Task<IObjectPropertyDialogResult> ShowObjectPropertyDialog(IDataObjectViewModel dataObject, CancellationToken cancellationToken);

        /// <summary>
        /// Выполняет редактирование столбца в выделенных строках.
        /// </summary>
        void EditSelectedRows();        

        /// <summary>
        /// Creates the factory for calculated custom columns from the settings provider.
        /// </summary>
        IValueCalculatorFactory CreateCustomColumnFactory(IColumnsSettingsProvider settingsProvider);

        /// <summary>
        /// Called once the view selections have loaded.
        /// </summary>
        void ViewSelectionsLoaded(CancellationToken cancellationToken);

        /// <summary>
        /// Builds the provider that supplies the view selections.
        /// </summary>
        IViewSelectionProvider CreateViewSelectionProvider();
        /// <summary>
        /// Inserts dropped or pasted data using the given insert action; returns false when nothing
        /// was inserted.
        /// </summary>
        Task<bool> InsertDataObjects(IInsertData insertData, Enums.DragDrop.InsertAction insertAction, CancellationToken cancellationToken);

        /// <summary>
        /// Возвращает признак, отображать ли текстовый редактор (при вызове через дабл-клик) для колонки
        /// </summary>
        /// <param name="column">Колонка.</param>
        bool CanShowEditor(IDataObjectViewModel uiObject, IColumnViewModel column);

        /// <summary>
        /// Called after objects have been inserted.
        /// </summary>
        void OnObjectInserted();

        #endregion

        /// <summary>
        /// Регистрация Frm для работы с настройками
        /// </summary>
        void RegisterColumnsCustomization();
        /// <summary>
        /// Регистрация панелей для работы с настройками
        /// </summary>
        void RegisterPanelsCustomization();
        /// <summary>
        /// Сохранить настройки столбцов
        /// </summary>
        void SaveColumnsSettings();
    }
}
