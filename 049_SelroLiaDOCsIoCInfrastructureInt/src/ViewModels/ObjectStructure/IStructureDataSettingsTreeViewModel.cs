using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.GridViewModel;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.TreeViewModel;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectStructure
{
    /// <summary>
    /// Интерфейс, описывающий модель представления дерева настроек структуры.
    /// </summary>
    public interface IStructureDataSettingsTreeViewModel :
        ITreeViewModel,
        IGridViewModel,
        IDataSourceViewModel,
        ISupportViewServices,
        ILayoutViewModel,
        IViewModelWithInitialization,
        IViewModel,
        IDialogOwnerWindowSource,
        ISupportDefaultCommand,
        ISupportReadOnly,
        ISupportDataSourceReload,
        ISupportSelection,
        INotifyPropertyChanged,
        ISupportClipboard,
        ISupportSelectionLock,
        ISupportResetAndReload,
        ISupportResetUIObject,
        ISupportPanels,
        IPanelsAction,
        ISupportCustomization,
        IInitializableGridViewModel,
        ISupportCheckboxes
    {
        /// <summary>
        /// Получает модель представления структуры объектов.
        /// </summary>
        IObjectStructureViewModel ObjectStructure { get; }

        /// <summary>
        /// Создаёт пользовательскую папку.
        /// </summary>
        Task CreateUserFolder(CancellationToken token);

        /// <summary>
        /// Изменяет доступные расширения для вариантов компоновки.
        /// </summary>
        /// <param name="token"> Токен для отмены операции </param>
        Task<bool> EditUniversalPathExtensions(CancellationToken token);

        /// <summary>
        /// Удаляет иерархию папок, созданных для текущего пользователя.
        /// </summary>
        void DeleteUserFolder();

        /// <summary>
        /// Проверяет, возможен ли сброс порядка групп.
        /// </summary>
        bool CanResetGroupOrder();

        /// <summary>
        /// Выполняет сброс порядка групп.
        /// </summary>
        Task ResetGroupOrder(CancellationToken token);

        /// <summary>
        /// Вычисляет переменные, используемые в текущем дереве настроек.
        /// </summary>
        /// <returns> Переменные, используемые в текущем дереве настроек. </returns>
        IEnumerable<string> GetUsedUniversalVariables();

        /// <summary>
        /// Возвращает переменные, использующеся для создания выходного пути.
        /// </summary>
        /// <returns> Переменные, использующиеся для создания выходного пути. </returns>
        IEnumerable<string> GetOutputVariables();
    }
}
