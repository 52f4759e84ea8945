/*
 * Tree contract bound to a base ITreeViewModel that exposes an untyped model object and loads
 * children with three caller-supplied callbacks.
 */
using System;
using SelroLia.DOCs.Model.ObjectModel;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.TreeViewModel;

public interface ITreeViewModelAvalonia
{
    void Initialize(ITreeViewModel baseTreeViewModel);
    object GetAvaloniaModel();
    void LoadingChildren(IHierarchicalDataObjectViewModel dataObjectViewModel, Action onStartAction, Action completeAction, Action onEndAction);
}
