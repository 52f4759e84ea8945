using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.GridViewModel;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.TreeViewModel
{
    /// <summary>
    /// Tree form of the grid, with checkboxes, expanding and search.
    /// </summary>
    public interface ITreeViewModel : IGridViewModel, ISupportCheckboxes
    {
        #region Properties

        /// <summary>
        /// UI layer that raises the check and expand events.
        /// </summary>
        ITreeViewModelUI ViewModelUI { get; }
        bool ShowStandardTreeCommands { get; }
        /// <summary>
        /// These two flags decide whether changes to IsChecked refresh the commands.
        /// </summary>
        bool UpdateCommandsOnIsCheckedChange { get; }
        bool BlockUpdateCommandsOnIsCheckedChange { get; }

        /// <summary>
        /// Определяет видимость корневого узла. <br/>
        /// <para><c>true</c> - видимым является только корневой узел (работа с моделью документооборота)</para>
        /// <para><c>false</c> - видимыми являются корневой узел и его дочерние элементы (работа со структурой документа).</para>
        /// </summary>
        bool ShowRootNode { get; set; }

        #endregion Properties

        #region Events
        /// <summary>
        /// Raised when the children of a node have finished loading.
        /// </summary>
        event EventHandler<IDataObjectViewModel> ObjectChildrenCollectionLoaded;
        #endregion

        #region Serching methods

        /// <summary>
        /// Находит первый или последний объект по содержимому
        /// </summary>
        /// <param name="filterText">Строка поиска</param>
        /// <param name="isNext">Ищет следующий вхождение или предыдущее</param>
        Task<bool> FindAndSelectObjectByFilterAsync(string filterText, bool isNext = true);

        #endregion Serching methods

        #region ExpandNode

        /// <summary>
        /// Выполняет рекурсивное изменение состояния узлов.
        /// </summary>
        /// <param name="dataObject">Объект с которого нужно начать рекурсивное изменение состояния узлов.</param>
        /// <param name="expand">Направление. Раскрывать или сворачивать узлы.</param>
        /// <param name="cancellationToken">Токен <see cref="CancellationToken"/> прерывания выполнения операции.</param>
        /// <param name="predicate">Дополнительные условия раскрытия</param>
        Task ExpandCollapseNodesRecursiveAsync(IHierarchicalDataObjectViewModel dataObject, bool expand, CancellationToken cancellationToken, Func<IHierarchicalDataObjectViewModel, bool> predicate = null, object context = null);
        #endregion

    }
}
