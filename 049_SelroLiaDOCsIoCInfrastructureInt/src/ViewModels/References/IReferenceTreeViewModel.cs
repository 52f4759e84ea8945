/*
 * Tree view model for references that is also a grid view model. It holds an initial root object,
 * the selected catalogs, an external navigation bar that can be set, and allowed classes. It
 * offers reset, initial settings, insertion into user folders and insertion of pasted values.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Enums.References;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.GridViewModel;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.TreeViewModel;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings;
using SelroLia.DOCs.Model.Configuration.Dialogs.Layout;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceTreeViewModel : ITreeViewModel, IGridViewModel
  {
    IDataObjectViewModel InitialRootObject { get; set; }

    IEnumerable<ICatalogFolderViewModel> SelectedCatalogs { get; }
    INavigationBarViewModel ExternalNavigationBar { get; set; }
    AllowedClassesSettings AllowedClasses { get; set; }
    void Reset(ReferenceObject referenceObject);

    void SetInitialSettings(IInitialSettings initialSettings);

    /// <summary>
    /// Inserts a list of reference objects into the given user folders and returns the object view
    /// models as an array.
    /// </summary>
    Task<IReferenceObjectViewModel[]> InsertIntoUserFoldersAsync(IReadOnlyCollection<ICatalogFolderViewModel> userFolders, List<ReferenceObject> insertObjects, CancellationToken cancellationToken);
    /// <summary>
    /// Unlike the grid's version, this checks whether a class is valid against a focused object as
    /// well.
    /// </summary>
    bool IsValidNewObjectClass(Model.Classes.ClassObject classObject, IReferenceObjectViewModel focusedObject);
    Task<bool> InsertAsValues(IReferencePasteData data, IReferenceObjectViewModel parentUIObject, List<string[]> valuesCollection, CancellationToken cancellationToken);
  }
}
