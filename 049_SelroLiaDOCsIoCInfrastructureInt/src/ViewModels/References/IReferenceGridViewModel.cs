/*
 * Grid view model for reference objects. It adds checkbox, card and folder display options,
 * allowed operations and allowed classes, a context filter and a filter, and calls to reset,
 * focus, select and insert objects. Insertion comes in two forms: placing objects with their links
 * at an index, or pasting string values under a target object. Both forms are asynchronous and can
 * be cancelled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Enums.References;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.GridViewModel;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.DragDrop;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration.Dialogs.Layout;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceGridViewModel : IGridViewModel
  {
    /// <summary>
    /// Handlers receive a sequence of object view models, so a single raise can cover several
    /// objects.
    /// </summary>
    event Action<IEnumerable<IReferenceObjectViewModel>> ObjectCheckedStateChanged;
    IEnumerable<ICatalogFolderViewModel> CatalogFolders { get; set; }
    bool ShowCheckboxes { get; set; }
    bool ShowAllChildren { get; set; }
    GridOperations AllowedOperations { get; set; }
    bool IsCardViewMode { get; set; }
    bool ShowCreateReferenceObjectCommand { get; set; }
    AllowedClassesSettings AllowedClasses { get; set; }
    bool ShowAllEntrances { get; set; }
    bool ShowFolders { get; set; }
    bool CheckboxesAutoSelection { get; set; }
    Filter ContextFilter { get; set; }
    Filter Filter { get; set; }

    /// <summary>
    /// Takes a navigation bar view model supplied by the caller.
    /// </summary>
    void UseExternalNavigationBar(INavigationBarViewModel navigationBar);

    void Reset(ReferenceObject referenceObject);
    void SetInitialSettings(IInitialSettings initialSettings);

    Task SetFocusedObject(ReferenceObject referenceObject, CancellationToken cancellationToken);

    Task SetSelectedObjects(ICollection<ReferenceObject> referenceObjects, CancellationToken cancellationToken);
    /// <summary>
    /// Returns the object view models as a read-only list. selectInsertedObjects asks for the
    /// inserted objects to be selected as well.
    /// </summary>
    Task<IReadOnlyList<IReferenceObjectViewModel>> InsertAsync(ReferenceObjectWithLink[] insertObjects, int index, bool selectInsertedObjects, CancellationToken cancellationToken);
    bool IsValidNewObjectClass(ClassObject classObject);
    /// <summary>
    /// valuesCollection holds string arrays of values to paste. data carries the paste options,
    /// such as PasteAsValues and ChangeExistingObjects, and the bool result reports the outcome.
    /// </summary>
    Task<bool> InsertAsValues(IReferencePasteData data, IReferenceObjectViewModel targetObjectViewModel, List<string[]> valuesCollection, CancellationToken cancellationToken);
    void InitializeFolderInNewWindow();
  }
}
