/*
 * Grid contract built on IInitializableGridViewModel that exposes view selection, a command for
 * showing editors, awaitable customization, editing of selected rows for a given column, clipboard
 * operations and saving settings over a server connection. Copy and cut each come in two forms:
 * one takes no arguments and one takes explicit objects. Paste accepts an untyped data object and
 * can optionally take a focused target object.
 */
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.GridViewModel
{
    public interface IGridViewModelWpf : IInitializableGridViewModel
    {
        IViewSelectionProvider ViewSelectionProvider { get; }

        System.Windows.Input.ICommand ShowingEditorCommand { get; }

        Task CreateCustomizationAsync(CancellationToken token);

        /// <summary>
        /// Выполняет редактирование столбца в выделенных строках.
        /// </summary>
        void EditSelectedRows(IColumnViewModel currentColumnVm);

        IViewSelectionProvider CreateViewSelectionProvider();

        bool CopyToClipboard();
        bool CutToClipboard();

        bool CopyToClipboard(IDataObjectViewModel[] selectedObjects);
        bool CutToClipboard(IDataObjectViewModel[] selectedObjects);

        /// <summary>
        /// The result is typed as object, so it can be passed to FillDataObject or PasteAsync
        /// without a compile-time type check.
        /// </summary>
        object CreateIDataObject(IDataObjectViewModel[] selectedObjects, bool move);
        void FillDataObject(object dataObject);

        Task<bool> PasteAsync(object dataObject, CancellationToken cancellationToken);
        Task<bool> PasteAsync(object dataObject, IDataObjectViewModel focusedObject, CancellationToken cancellationToken);

        void SaveSettings(Model.ServerConnection connection, CancellationToken token);
    }
}
