/*
 * Declares what a reference view relies on for commands, deletion, recycle-bin restore, object
 * creation, check-out and complex hierarchy links, mostly working on arrays of reference object
 * view models. Several operations come as a synchronous Can check next to an asynchronous action
 * that returns Task<bool>, such as CanDelete with DeleteAsync or CanRestoreFromRecycleBin with
 * RestoreObjectsFromRecycleBin. Two small companion interfaces expose only a data provider or a
 * page provider type.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Commands;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
	public interface IReferenceViewProvider
	{
		bool AlwaysReinitializeUserEventProvider { get; set; }
		IReferenceDataProvider DataProvider { get; }

		void OnColumnVisibilityChanged(IColumnChangedEventArgs args);
		void BeforeUpdateCommands();
		/// <summary>
		/// FillCommandCollection and the report, user-event and plugin variants below all take the
		/// same four arguments: the target command list, the parent command collection, the bar
		/// type and a cancellation token. FillCreateCommands takes only the list.
		/// </summary>
		void FillCommandCollection(ICommandsList commands, ICommandCollection parentCommand, BarType barType, CancellationToken cancellationToken);
		void FillReportCommands(ICommandsList commands, ICommandCollection parentCommand, BarType barType, CancellationToken cancellationToken);
		void FillUserEventCommands(ICommandsList commands, ICommandCollection parentCommand, BarType barType, CancellationToken cancellationToken);
		void FillPluginCommands(ICommandsList commands, ICommandCollection parentCommand, BarType barType, CancellationToken cancellationToken);
		void FillCreateCommands(ICommandsList commands);
		void OnReload();
		
		/// <summary>
		/// CanDelete takes an array, while DeleteSilentAsync takes any enumerable.
		/// ConfirmDeletingObjects accepts general data object view models, not only reference ones,
		/// and containsOpenedWindows is false unless passed.
		/// </summary>
		bool CanDelete(IReferenceObjectViewModel[] viewModels, CancellationToken cancellationToken);
		void NotifyObjectsCannotDeleteObjects();
		Task<bool> ConfirmDeletingObjects(IEnumerable<IDataObjectViewModel> viewModels, bool containsOpenedWindows = false);
		Task<bool> DeleteSilentAsync(IEnumerable<IReferenceObjectViewModel> viewModels, CancellationToken cancellationToken);

		bool CanRestoreFromRecycleBin(IReferenceObjectViewModel[] viewModels);
		Task<bool> RestoreObjectsFromRecycleBin(IReferenceObjectViewModel[] viewModels, CancellationToken cancellationToken);
		Task<IReferenceObjectViewModel> CreateReferenceObject(ICreatingReferenceObjectArgs creatingObjectArgs, bool showDialog, CancellationToken token);

		/// <summary>
		/// CheckOutObject works on the model ReferenceObject rather than on a view model.
		/// showCheckOutParentQuestion is false unless the caller passes true.
		/// </summary>
		Task<bool> CheckOutObject(ReferenceObject referenceObject, CancellationToken cancellationToken, bool showCheckOutParentQuestion = false);

		#region Work with hierarchy links

		bool CanRemoveComplexHierarchyLink(IReferenceObjectViewModel[] viewModels);
		/// <summary>
		/// showQuestion is true unless the caller passes false.
		/// </summary>
		Task<bool> RemoveComplexHierarchyLink(IReferenceObjectViewModel[] viewModels, CancellationToken cancellationToken, bool showQuestion = true);
		/// <summary>
		/// The closed links arrive as a List&lt;ComplexHierarchyLink&gt;, which is the same type
		/// that IRemoveComplexHierarchyLinksResult.ChangedLinks holds.
		/// </summary>
		Task UpdateViewForClosedHierarchyLinks(IHasHierarchyLinksReferenceObjectViewModel[] viewModels, List<ComplexHierarchyLink> closedLinks, CancellationToken cancellationToken);
		/// <summary>
		/// This overload starts from the selected objects and carries a supportMultiParent flag.
		/// The later overload instead takes explicit children and parents arrays.
		/// </summary>
		Task<bool> AddComplexHierarchyLinks(IReferenceObjectViewModel[] selectedObjectViewModels, bool supportMultiParent, bool linkFromParents, CancellationToken cancellationToken);
		bool CanAddComplexHierarchyLink(IReferenceObjectViewModel[] viewModels);
		
		bool CanImportFromParentStructure();
		
		Task<bool> ImportFromParentStructure(CancellationToken cancellationToken);
		
		bool CanShowComplexHierarchyLinkProperties(IReferenceObjectViewModel[] viewModels);

		/// <summary>
		/// RequestRemoveComplexHierarchyLink answers synchronously with a bool.
		/// RemoveComplexHierarchyLinks is asynchronous and reports the changed links together with
		/// their view models.
		/// </summary>
		bool RequestRemoveComplexHierarchyLink(IReferenceObjectViewModel[] viewModels);
		Task<IRemoveComplexHierarchyLinksResult> RemoveComplexHierarchyLinks(IReferenceObjectViewModel[] viewModels, CancellationToken token);

		/// <summary>
		/// multiSelect is false unless passed. Both selectors return view model arrays, the same
		/// type the explicit children-and-parents AddComplexHierarchyLinks overload takes.
		/// </summary>
		Task<IReferenceObjectViewModel[]> SelectParentObjects(IReferenceObjectViewModel[] childrenObjects, bool multiSelect = false);
		Task<IReferenceObjectViewModel[]> SelectChildObjects(IReferenceObjectViewModel[] parentObjects);
		Task<bool> AddComplexHierarchyLinks(IReferenceObjectViewModel[] children, IReferenceObjectViewModel[] parents, bool linkFromParents, CancellationToken cancellationToken);
		Task CloseHierarchyLinksEndDate(IHasHierarchyLinksReferenceObjectViewModel[] viewModels, CancellationToken cancellationToken);

		Task<bool> RecreateDeletedReferenceObjects(IReferenceObjectViewModel[] viewModels, CancellationToken cancellationToken);

		Task<bool> RecreateDeletedComplexHierarchyLinks(IReferenceObjectViewModel[] viewModels, CancellationToken cancellationToken);
		#endregion

		Task<bool> DeleteAsync(IReferenceObjectViewModel[] viewModels, CancellationToken cancellationToken);
		void OnClosing();
		bool CanEditSelectedObjects(IEnumerable<IReferenceEntryViewModel> selectedObjects);
	}

	/// <summary>
	/// Exposes only the DataProvider member, with the same type IReferenceViewProvider uses.
	/// </summary>
	public interface ISupportReferenceDataProvider
	{
		IReferenceDataProvider DataProvider { get; }
	}

	/// <summary>
	/// Returns a Type, not an instance of the provider.
	/// </summary>
	public interface ISupportPageProviderType
	{
		Type GetPageProviderType();
	}
}
