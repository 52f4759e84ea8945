/*
 * Declares the navigation bar view model, which tracks a root object, a focused object and a data
 * source. It offers a list of representations with one current choice and a selected navigation
 * item, and raises plain Action events when the selection or the current representation changes.
 * It joins property change notification with the IStepOutManager contract and with IDisposable.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface INavigationBarViewModel : INotifyPropertyChanged, IStepOutManager, IDisposable
  {
    IReferenceRepresentationViewModel CurrentRepresentation { get; set; }
    Task OnRootObjectChangedAsync(IReferenceEntryViewModel rootViewModel);
    Task SetRootObject(IHierarchicalDataObjectViewModel rootObject, CancellationToken cancellationToken);
    Task OnFocusedObjectChangedAsync(IHierarchicalDataObjectViewModel focusedViewModel);
    void OnDataSourceChanged(IReferenceObjectUICollection dataSource);
    Task Close();

    bool CanShowNewCatalogCommand { get; }

    bool IsPrototypeMode { get; }

    bool IsVisible { get; set; }
    Task<IReferenceEntryViewModel> GetGridRootObjectBySettings(IReferenceGridViewModel referenceGrid, CancellationToken cancellationToken);
    bool ShowCatalogRepresentations { get; }

    /// <summary>
    /// GetSettings returns at once, while SetSettings is asynchronous and can be cancelled with the
    /// token.
    /// </summary>
    INavigationBarSettings GetSettings();

    Task SetSettings(INavigationBarSettings settings, CancellationToken token);

    bool AllowChangeRepresentation { get; set; }

    Collection<IReferenceRepresentationViewModel> Representations { get; }
    INavigationItemViewModel SelectedItem { get; set; }

    /// <summary>
    /// ShowAllItems and UseHasChildren are delegates rather than flags, so the caller supplies a
    /// function returning bool instead of a fixed value.
    /// </summary>
    Func<bool> ShowAllItems { get; set; }
    Func<bool> UseHasChildren { get; set; }

    event Action SelectedItemChanged;
    void OnFilterChanged();

    event Action CurrentRepresentationChanged;

    void ResetRepresentations();

    /// <summary>
    /// The shorter overload has no applySettings argument. Both overloads take a token that cancels
    /// the asynchronous work.
    /// </summary>
    Task InitRepresentations(bool changeCatalog, CancellationToken cancellationToken);
    Task InitRepresentations(bool changeCatalog, bool applySettings, CancellationToken cancellationToken);

    void ClearState();
    Task TryInitState(CancellationToken cancellationToken);
  }
}
