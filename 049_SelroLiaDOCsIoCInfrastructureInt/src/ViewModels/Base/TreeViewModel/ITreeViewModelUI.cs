/*
 * Tree UI layer bound to a base ITreeViewModel through Initialize. It raises events when a data
 * object's check state changes, and when it expands or collapses. It also exposes commands for
 * node check state, expand state and expanding.
 */
using System;
using System.Windows.Input;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.TreeViewModel
{
    public interface ITreeViewModelUI
    {
#region  Events
        event EventHandler<IDataObjectViewModel> ObjectCheckStateChanged;

        event EventHandler<IDataObjectViewModel> ObjectExpanded;
        event EventHandler<IDataObjectViewModel> ObjectCollapsed;
#endregion
        ICommand NodeCheckStateChangedCommand { get; }
        ICommand NodeExpandStateChangedCommand { get; }

        ICommand NodeExpandingCommand { get; }     

        void Initialize(ITreeViewModel baseTreeViewModel);
    }
}
