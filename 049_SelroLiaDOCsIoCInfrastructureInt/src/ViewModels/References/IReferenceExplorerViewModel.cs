/*
 * Contract for an explorer that shows one reference through tree, grid and object structure view
 * models, chosen by view type. It holds the selection options (checkboxes, multiple selection,
 * auto selection), the configurator and the configuration settings. It raises events when the
 * configuration settings or the selected objects change. The root, focused and selected objects
 * are set through asynchronous calls that can be cancelled, and the data provider comes from
 * ISupportReferenceDataProvider.
 */
using System;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Enums.References;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.GridViewModel;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.TreeViewModel;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectStructure;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.Configurators;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceExplorerViewModel : ILayoutViewModel, ISupportReferenceDataProvider
  {
    event EventHandler<IConfigurationSettingsChangedEventArgs> ConfigurationSettingsChanged;

    /// <summary>
    /// This uses the standard collection-changed delegate, so handlers receive the usual collection
    /// change arguments and not a custom type.
    /// </summary>
    event NotifyCollectionChangedEventHandler SelectedObjectsChanged;

    /// <summary>
    /// Nullable bool, so a third state can be reported besides true and false.
    /// </summary>
    bool? SearchProviderIsActive { get; }

    ITreeViewModel TreeViewModel { get; }

    IGridViewModel GridViewModel { get; }
    IObjectStructureViewModel StructureViewModel { get; }

    IReferenceGridViewModel ReferenceGridViewModel { get; }
    IReferenceTreeViewModel ReferenceTreeViewModel { get; }

    bool AllowChangeRootObject { get; set; }
    bool ShowCheckboxes { get; set; }
    bool MultipleSelection { get; set; }
    bool AllowCheckBoxSelection { get; set; }
    bool CheckboxesAutoSelection { get; set; }

    ReferenceViewType ViewType { get; }

    bool AllowSelectConfigurator { get; set; }

    Configurator Configurator { get; set; }

    ConfigurationSettings SpecialConfigurationSettings { get; set; }

    /// <summary>
    /// The token is optional. Its default value is a token that never cancels.
    /// </summary>
    Task UpdateConfigurationSettings(CancellationToken cancellationToken = default);

    ILayoutViewModel FocusedViewModel { get; }

    IPanelsController PanelController { get; }

    Guid GetRootObjectIdForMdiDescription();
    (bool isCurrency, Guid guid) GetRootObjectInstanceForMdiDescription();

    Task SetRootObject(IHasHierarchyLinksReferenceObjectViewModel rootObject, CancellationToken cancellationToken);

    Task SetFocusedObject(ReferenceObject referenceObject, CancellationToken cancellationToken);

    Task SetSelectedObjects(System.Collections.Generic.ICollection<ReferenceObject> referenceObjects, CancellationToken cancellationToken);

    bool IsViewTypeHasTree();

    /// <summary>
    /// Asynchronous and cancellable, with updateCommands passed in alongside the token.
    /// </summary>
    Task CancelObjectEditingInPanels(bool updateCommands, CancellationToken cancellationToken);

    Task SetViewType(ReferenceViewType viewType, CancellationToken cancellationToken);

    /// <summary>
    /// Switches the selection type with a synchronous call, unlike the asynchronous setters above.
    /// </summary>
    void ChangeSelectionType(bool useCheckSelection);
  }
}
