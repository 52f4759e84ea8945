/*
 * Loads reference objects and hierarchy links through loaders built from a filter, and applies a
 * design context's changes on the server. Each load helper creates a loader, awaits its LoadAsync,
 * and then reads either the loaded objects or the loaded hierarchy links. The recursive loaders
 * differ in relation direction (NotLoad or ParentsOneLevel) and in a boolean flag. Both
 * ApplyChangesAsync overloads run their validations in a fixed order before sending the change ids
 * with a date. The ReferenceObject overload also checks applicability changes and forwards the
 * returned events to the reference when it can dispatch them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Nomenclature.DesignContexts.Events;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.StructureTypes;
using SelroLia.DOCs.RPC.Client;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	public partial class DesignContextObject : SpecialReferenceObject<DesignContextsReference>
	{
		/// <summary>
		/// Declared with new, so it hides the base class's FieldKeys; the Guids identify this
		/// type's Name and IsDefaultForUser fields.
		/// </summary>
		public new class FieldKeys
		{
			public static readonly Guid Name = new Guid("90222921-7b48-4324-8b23-9f8febf3b356");
			public static readonly Guid IsDefaultForUser = new Guid("d2a34637-13d3-4b59-84ea-bd67aec0e231");
		}

		/// <summary>
		/// Uses a recursive loader with no parent object, no macro context and direction NotLoad,
		/// so relations are not pulled in by the loader itself.
		/// </summary>
		internal static async Task<ReadOnlyCollection<ReferenceObject>> LoadObjectsAsync(Reference reference, Filter filter, bool loadChildren, CancellationToken token)
		{
			var loader = await reference.CreateRecursiveLoaderAsync(filter, (ReferenceObject)null, (MacroContext)null, RelationLoadSettings.RecursiveLoadDirection.NotLoad, false, token)
				.ConfigureAwait(false);
			await loader.LoadAsync(token)
				.ConfigureAwait(false);
			var objects = await loader.GetObjectsAsync(token)
				.ConfigureAwait(false);
			if (loadChildren)
			{
				// Children are loaded one object after another, so the total time grows with the
				// number of loaded objects.
				foreach (var obj in objects)
				{
					await obj.Children.RecursiveLoadAsync(token)
						.ConfigureAwait(false);
				}
			}
			return objects;
		}

		/// <summary>
		/// Same filter-based load as LoadObjectsAsync, but through a plain loader with no recursion
		/// settings and no child loading.
		/// </summary>
		internal static async Task<ReadOnlyCollection<ReferenceObject>> LoadFilteredObjectsAsync(Reference reference, Filter filter, CancellationToken token)
		{
			var loader = await reference.CreateLoaderAsync(filter, (ReferenceObject)null, (MacroContext)null, token)
				.ConfigureAwait(false);
			await loader.LoadAsync(token)
				.ConfigureAwait(false);
			return await loader.GetObjectsAsync(token)
				.ConfigureAwait(false);
		}

		internal static async Task<List<ComplexHierarchyLink>> LoadHierarchyLinksWithParentsAsync(Reference reference, Filter filter, CancellationToken token)
		{
			// ParentsOneLevel makes the loader also bring in the parent level of each match; the
			// result is the loader's hierarchy links, not its objects.
			var loader = await reference.CreateRecursiveLoaderAsync(filter, (ReferenceObject)null, (MacroContext)null, RelationLoadSettings.RecursiveLoadDirection.ParentsOneLevel, false, token)
				.ConfigureAwait(false);
			await loader.LoadAsync(token)
				.ConfigureAwait(false);
			return loader.GetLoadedHierarchyLinks();
		}

		/// <summary>
		/// An unknown Guid throws InvalidOperationException with a formatted message instead of
		/// returning null; the method is not async and hands back the catalog entry's ValueTask
		/// directly.
		/// </summary>
		internal static ValueTask<Reference> CreateReferenceAsync(Guid referenceGuid, ServerConnection connection, CancellationToken cancellationToken)
		{
			var referenceInfo = connection.ReferenceCatalog.Find(referenceGuid);
			if (referenceInfo == null)
				throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotFoundFormat, referenceGuid));
			return referenceInfo.CreateReferenceAsync(cancellationToken);
		}

		internal static async Task<List<ComplexHierarchyLink>> LoadHierarchyLinksAsync(Reference reference, Guid[] links, CancellationToken cancellationToken)
		{
			// The filter is built from link Guids within the reference's parameter group and is
			// disposed in the finally block, even when loader creation or loading throws or is
			// cancelled.
			var filter = CreateHierarchyLinkFilter((IEnumerable<Guid>)links, reference.ParameterGroup);
			try
			{
				var loader = await reference.CreateRecursiveLoaderAsync(filter, (ReferenceObject)null, (MacroContext)null, RelationLoadSettings.RecursiveLoadDirection.NotLoad, true, cancellationToken)
					.ConfigureAwait(false);
				await loader.LoadAsync(cancellationToken)
					.ConfigureAwait(false);
				return loader.GetLoadedHierarchyLinks();
			}
			finally
			{
				filter?.Dispose();
			}
		}

		internal static async Task<List<ComplexHierarchyLink>> LoadHierarchyLinksAsync(Reference reference, IEnumerable<int> ids, CancellationToken cancellationToken)
		{
			// Same as the Guid overload, except that the filter is built from integer ids.
			var filter = CreateHierarchyLinkFilter(ids, reference.ParameterGroup);
			try
			{
				var loader = await reference.CreateRecursiveLoaderAsync(filter, (ReferenceObject)null, (MacroContext)null, RelationLoadSettings.RecursiveLoadDirection.NotLoad, true, cancellationToken)
					.ConfigureAwait(false);
				await loader.LoadAsync(cancellationToken)
					.ConfigureAwait(false);
				return loader.GetLoadedHierarchyLinks();
			}
			finally
			{
				filter?.Dispose();
			}
		}

		public async ValueTask ApplyChangesAsync(IReadOnlyCollection<ComplexHierarchyLink> changes, CancellationToken token)
		{
			// A null or empty collection returns before any validation or server call.
			if (changes.IsNullOrEmpty())
				return;

			// Validation runs before anything is sent, so any check that throws stops the apply
			// with nothing sent to the server.
			ValidateHierarchyLinksForMoveChanges(changes, true);
			ValidateChangesBelongToCurrentContext((IEnumerable<ComplexHierarchyLink>)changes);
			ValidateChangesHaveNoConflictWithOriginal((IEnumerable<ComplexHierarchyLink>)changes);
			ValidateCanEditInStructureType(this, (IEnumerable<ComplexHierarchyLink>)changes);
			var reference = GetReference((IEnumerable<ComplexHierarchyLink>)changes);
			// The date comes from the reference's configured filter date with its time dropped; if
			// the settings or the date are null, it falls back to today's local date.
			var granularUpdateDate = reference.ConfigurationSettings?.FilterDate?.Date ?? DateTime.Today;
			// Only the link ids are sent, and the server's result is not used by this overload.
			await reference.Connection.Server.ApplyDesignContextChangesAsync(reference.Id, changes.Select(c => c.Id)
				.ToList(), granularUpdateDate, (ClientCallContext)token)
				.ConfigureAwait(false);
		}

		public async ValueTask ApplyChangesAsync(IReadOnlyCollection<ReferenceObject> changes, CancellationToken token)
		{
			if (changes.IsNullOrEmpty())
				return;

			ValidateReferenceObjectsForMoveChanges(changes, true);
			ValidateChangesBelongToCurrentContext((IEnumerable<ReferenceObject>)changes);
			ValidateChangesHaveNoConflictWithOriginal((IEnumerable<ReferenceObject>)changes);
			// Beyond the link overload's checks, this overload also rejects locked changes and
			// children that are applied without their parents.
			ValidateApplyingChangesAreNotLocked(changes);
			ValidateApplyingChildrenWithParents(changes);
			ValidateCanEditInStructureType(this, (IEnumerable<ReferenceObject>)changes);
			var parent = (DesignContextObject)(object)Parent;
			// Uniqueness is checked against the parent design context, which is cast from Parent.
			CheckApplyingChangesUniqueness(changes, parent);
			var reference = GetReference((IEnumerable<ReferenceObject>)changes, false, true);
			var connection = reference.Connection;
			// Applicability-specific validation runs only when the changes belong to this
			// connection's ProductsApplicability reference.
			if (reference.Id == connection.References.ProductsApplicability.Id)
			{
				await ValidateApplyingApplicabilityChangesAsync(changes, parent, connection, token)
					.ConfigureAwait(false);
			}

			var granularUpdateDate = reference.ConfigurationSettings?.FilterDate?.Date ?? DateTime.Today;
			var result = await connection.Server.ApplyDesignContextChangesAsync(reference.Id, changes.Select(c => c.Id)
				.ToList(), granularUpdateDate, (ClientCallContext)token)
				.ConfigureAwait(false);

			// Server events are converted and dispatched only when the reference implements
			// IDesignContextEventDispatcher and the result is not empty.
			var dispatcher = (object)reference as IDesignContextEventDispatcher;
			if (dispatcher != null && result.Any())
			{
				await dispatcher.DispatchAsync(result.Select(e => ConvertDesignContextEvent(e))
					.ToArray(), token)
					.ConfigureAwait(false);
			}
		}
	}
}
