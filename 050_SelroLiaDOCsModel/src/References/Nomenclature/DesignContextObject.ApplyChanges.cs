/*
 * Applies a design context's changed hierarchy links or reference objects to its parent context
 * through the server, after a chain of client-side checks, and holds helpers that load originals
 * with design context application turned off. Each public apply method returns at once on empty
 * input, runs its validators in a fixed order, resolves the reference the changes belong to, and
 * sends the change ids with a filter date to the server. For reference-object changes it also
 * converts the returned data-layer events and dispatches them when the reference can receive them.
 * Sync and async variants mirror each other step for step, and the filter builders produce IsOneOf
 * filters over object ids, link ids or link guids that the loaders share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.Nomenclature.DesignContexts.Events;
using SelroLia.DOCs.Resources.Strings;
using DataEvents = SelroLia.DOCs.Data.DesignContexts.Events;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
	public partial class DesignContextObject : SpecialReferenceObject<DesignContextsReference>
	{
		#region Текущий конфигуратор
		/// <summary>
		/// Получение оригинальных объектов без применения контекста.
		/// </summary>
		private static async Task<List<ReferenceObject>> GetReferenceObjectOriginalsAsync(ReferenceObject[] substitutes, Reference reference, bool loadChildren, CancellationToken cancellationToken)
		{
			// Copies the reference's settings but disables design context application, so the
			// query returns the stored originals rather than the substitutes seen in the current
			// context.
			var configurationSettings = new ConfigurationSettings(reference.ConfigurationSettings) { ApplyDesignContext = false };
			// The changed settings are held only for this using block, so the await and the ToList
			// both run inside it, while the originals are still being loaded without the context.
			using (reference.ChangeAndHoldConfigurationSettings(configurationSettings))
			{
				var mainGroup = reference.ParameterGroup;
				// Substitutes whose OriginalId equals _emptyOriginalId are dropped, as they have
				// no original to fetch.
				var objects = substitutes.Where(o => o.SystemFields.OriginalId != _emptyOriginalId).Select(o => o.SystemFields.OriginalId);
				using (var filter = CreateReferenceObjectFilter(objects, mainGroup))
				{
					// Simple hierarchies go through LoadObjectsAsync, which takes loadChildren;
					// every other hierarchy type uses LoadFilteredObjectsAsync, so loadChildren
					// has no effect for them.
					var search = await (mainGroup.HierarchyType == ReferenceHierarchyType.Simple
						? LoadObjectsAsync(reference, filter, loadChildren, cancellationToken)
						: LoadFilteredObjectsAsync(reference, filter, cancellationToken)).ConfigureAwait(false);

					return search.ToList();
				}
			}
		}

		/// <summary>
		/// Builds a filter on the main group's ObjectId system parameter with IsOneOf, matching any
		/// object whose id appears in the given sequence.
		/// </summary>
		private static Filter CreateReferenceObjectFilter(IEnumerable<int> objects, ParameterGroup mainGroup)
		{
			var objectIdPath = new ReferencePath(mainGroup);
			objectIdPath.AddParameter(mainGroup.SystemParameters.Find(SystemParameterType.ObjectId));

			var filter = new Filter(mainGroup);
			filter.Terms.AddTerm(objectIdPath, ComparisonOperator.IsOneOf, objects);

			return filter;
		}

		/// <summary>
		/// Получение оригинальных иерархических связей без применения контекста.
		/// </summary>
		private static List<ComplexHierarchyLink> GetHierarchyLinkOriginals(IEnumerable<ComplexHierarchyLink> substitutes, Reference reference)
		{
			var configurationSettings = new ConfigurationSettings(reference.ConfigurationSettings) { ApplyDesignContext = false };
			// The settings hold and the filter are both disposed when the block exits, after the
			// links have been loaded.
			using (reference.ChangeAndHoldConfigurationSettings(configurationSettings))
			using (var filter = CreateHierarchyLinkFilter(substitutes.Where(l => l.OriginalId != _emptyOriginalId).Select(l => l.OriginalId), reference.ParameterGroup))
			{
				return LoadHierarchyLinks(reference, filter);
			}

			List<ComplexHierarchyLink> LoadHierarchyLinks(Reference @ref, Filter filter)
			{
				// Loads the filtered objects together with one level of parents, so the hierarchy
				// link from each object to its parent is what comes back.
				var loader = @ref.CreateRecursiveLoader(filter, null, loadDirection: RelationLoadSettings.RecursiveLoadDirection.ParentsOneLevel);
				loader.Load();

				return loader.GetLoadedHierarchyLinks();
			}
		}

		private static async Task<List<ComplexHierarchyLink>> GetHierarchyLinkOriginalsAsync(IEnumerable<ComplexHierarchyLink> substitutes, Reference reference, CancellationToken cancellationToken)
		{
			var configurationSettings = new ConfigurationSettings(reference.ConfigurationSettings) { ApplyDesignContext = false };
			using (reference.ChangeAndHoldConfigurationSettings(configurationSettings))
			{
				// Uses the same filter as the sync variant, and the links with their parents are
				// loaded while the changed settings are still held.
				var filter = CreateHierarchyLinkFilter(substitutes.Where(l => l.OriginalId != _emptyOriginalId).Select(l => l.OriginalId), reference.ParameterGroup);
				return await LoadHierarchyLinksWithParentsAsync(reference, filter, cancellationToken).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Filters on the hierarchy group's HierarchyLinkId parameter, reached by a path from the
		/// main group, so matching is by link id rather than by object id.
		/// </summary>
		private static Filter CreateHierarchyLinkFilter(IEnumerable<int> links, ParameterGroup mainGroup)
		{
			var linkIdPath = new ReferencePath(mainGroup);
			linkIdPath.AddGroup(mainGroup.HierarchyGroup);
			linkIdPath.AddParameter(mainGroup.HierarchyGroup.SystemParameters.Find(SystemParameterType.HierarchyLinkId));

			var filter = new Filter(mainGroup);
			filter.Terms.AddTerm(linkIdPath, ComparisonOperator.IsOneOf, links);

			return filter;
		}

		/// <summary>
		/// Overload matching links by the Guid system parameter of the hierarchy group, for callers
		/// that know only link guids, such as the applicability checks.
		/// </summary>
		private static Filter CreateHierarchyLinkFilter(IEnumerable<Guid> links, ParameterGroup mainGroup)
		{
			var linkGuidPath = new ReferencePath(mainGroup);
			linkGuidPath.AddGroup(mainGroup.HierarchyGroup);
			linkGuidPath.AddParameter(mainGroup.HierarchyGroup.SystemParameters.Find(SystemParameterType.Guid));

			var filter = new Filter(mainGroup);
			filter.Terms.AddTerm(linkGuidPath, ComparisonOperator.IsOneOf, links);

			return filter;
		}

		/// <summary>
		/// Applies hierarchy-link changes; any validator that fails throws before anything reaches
		/// the server.
		/// </summary>
		public void ApplyDesignContextChanges(IReadOnlyCollection<ComplexHierarchyLink> changes)
		{
			if (changes.IsNullOrEmpty())
				return;

			// Order of checks: move rules first, then membership in this context, conflicts with
			// originals, then edit rights for the structure type.
			ValidateHierarchyLinksForMoveChanges(changes, true);
			ValidateChangesBelongToCurrentContext(changes);
			ValidateChangesHaveNoConflictWithOriginal(changes);
			ValidateCanEditInStructureType(this, changes);

			var applyingReference = GetReference(changes);
			var serverConnection = applyingReference.Connection;
			// The date part of the filter date is sent when one is set; with no settings or no
			// filter date, today's local date is used. Unlike the reference-object overload, no
			// returned events are dispatched.
			var connectionServerDateTime = applyingReference.ConfigurationSettings?.FilterDate?.Date ?? DateTime.Today;
			serverConnection.Server.ApplyDesignContextChanges(applyingReference.Id, changes.Select(c => c.Id).ToList(), connectionServerDateTime);
		}

		public async ValueTask ApplyDesignContextChangesAsync(IReadOnlyCollection<ComplexHierarchyLink> changes, CancellationToken token = default)
		{
			if (changes.IsNullOrEmpty())
				return;

			ValidateHierarchyLinksForMoveChanges(changes, true);
			ValidateChangesBelongToCurrentContext(changes);
			ValidateChangesHaveNoConflictWithOriginal(changes);
			ValidateCanEditInStructureType(this, changes);

			var applyingReference = GetReference(changes);
			var serverConnection = applyingReference.Connection;
			var connectionServerDateTime = applyingReference.ConfigurationSettings?.FilterDate?.Date ?? DateTime.Today;
			// The server call is awaited here without ConfigureAwait, unlike the loaders in this
			// file.
			await serverConnection.Server.ApplyDesignContextChangesAsync(applyingReference.Id, changes.Select(c => c.Id).ToList(), connectionServerDateTime, token);
		}

		/// <summary>
		/// Применение изменений контекста в родительский контекст.
		/// </summary>
		/// <param name="changes">Объекты на применение.</param>
		public void ApplyDesignContextChanges(IReadOnlyCollection<ReferenceObject> changes)
		{
			if (changes.IsNullOrEmpty())
				return;

			ValidateReferenceObjectsForMoveChanges(changes, true);
			ValidateChangesBelongToCurrentContext(changes);
			ValidateChangesHaveNoConflictWithOriginal(changes);
			// Reference objects must also be unlocked and must not be children applied without
			// their parents; hierarchy-link changes skip these two checks.
			ValidateApplyingChangesAreNotLocked(changes);
			ValidateApplyingChildrenWithParents(changes);
			ValidateCanEditInStructureType(this, changes);

			// The parent context receives the changes; a Parent of another type makes this cast
			// throw.
			var targetDesignContext = (DesignContextObject)Parent;
			CheckApplyingChangesUniqueness(changes, targetDesignContext);

			// GetReference is called with false and true here, while the link overload uses its
			// defaults.
			var applyingReference = GetReference(changes, false, true);
			var serverConnection = applyingReference.Connection;
			// Associated objects are checked against the target context only when the changes
			// belong to the products applicability reference.
			if (applyingReference.Id == serverConnection.References.ProductsApplicability.Id)
				ValidateApplyingApplicabilityChanges(changes, targetDesignContext, serverConnection);

			var connectionServerDateTime = applyingReference.ConfigurationSettings?.FilterDate?.Date ?? DateTime.Today;
			var events = serverConnection.Server.ApplyDesignContextChanges(applyingReference.Id, changes.Select(c => c.Id).ToList(), connectionServerDateTime);
			// Events are converted to model events and dispatched only when the reference
			// implements IDesignContextEventDispatcher and the server returned at least one.
			if (applyingReference is IDesignContextEventDispatcher designContextEventDispatcher && events.Any())
				designContextEventDispatcher.Dispatch(events.Select(ConvertDesignContextEvent).ToArray());
		}

		public async ValueTask ApplyDesignContextChangesAsync(IReadOnlyCollection<ReferenceObject> changes, CancellationToken token = default)
		{
			if (changes.IsNullOrEmpty())
				return;

			ValidateReferenceObjectsForMoveChanges(changes, true);
			ValidateChangesBelongToCurrentContext(changes);
			ValidateChangesHaveNoConflictWithOriginal(changes);
			ValidateApplyingChangesAreNotLocked(changes);
			ValidateApplyingChildrenWithParents(changes);
			ValidateCanEditInStructureType(this, changes);

			var targetDesignContext = (DesignContextObject)Parent;
			CheckApplyingChangesUniqueness(changes, targetDesignContext);

			var applyingReference = GetReference(changes, false, true);
			var serverConnection = applyingReference.Connection;
			if (applyingReference.Id == serverConnection.References.ProductsApplicability.Id)
				await ValidateApplyingApplicabilityChangesAsync(changes, targetDesignContext, serverConnection, token);

			var connectionServerDateTime = applyingReference.ConfigurationSettings?.FilterDate?.Date ?? DateTime.Today;
			var events = await serverConnection.Server.ApplyDesignContextChangesAsync(applyingReference.Id, changes.Select(c => c.Id).ToList(), connectionServerDateTime, token);
			if (applyingReference is IDesignContextEventDispatcher designContextEventDispatcher && events.Any())
				designContextEventDispatcher.Dispatch(events.Select(ConvertDesignContextEvent).ToArray());
		}

		/// <summary>
		/// The main context maps to _emptyDesignContextId, so it compares with object context ids
		/// by that value rather than by its own Id.
		/// </summary>
		private static int GetObjectDesignContextId(DesignContextObject designContext)
		{
			return designContext.IsMain ? _emptyDesignContextId : designContext.Id;
		}

		private static void CheckApplyingChangesUniqueness(IEnumerable<ReferenceObject> changes, DesignContextObject targetContext)
		{
			// Uniqueness is checked only when the target is the main context; for any other target
			// the loop does nothing. Each change's _baseObject is checked against uniqueValues,
			// where key -41 holds the target id, with true as the second argument.
			var designContextId = GetObjectDesignContextId(targetContext);

			var uniqueValues = new Dictionary<int, object>
			{
				[-41] = designContextId
			};

			foreach (var change in changes)
			{
				if (designContextId == _emptyDesignContextId)
				{
					change._baseObject.CheckUnique(uniqueValues, true);
				}
			}
		}

		private static void ValidateApplyingChangesAreNotLocked(IEnumerable<ReferenceObject> changes)
		{
			// A single object with any lock state other than None rejects the whole batch before
			// the server is called.
			if (changes.Any(o => o.LockState != ReferenceObjectLockState.None))
				throw new InvalidOperationException(Messages.CanNotApplyLockedDesignContextChange);
		}

		private static void ValidateApplyingChildrenWithParents(IEnumerable<ReferenceObject> changes)
		{
			// Each object returned by FindChildrenWithoutParentsInContext is quoted and joined
			// with commas into the message, for example 'A', 'B'.
			var invalidParents = FindChildrenWithoutParentsInContext(changes);
			if (invalidParents.IsNullOrEmpty())
				return;

			throw new InvalidOperationException(string.Format(
				Messages.ForbiddenApplyChangesOfChildObjectsWithoutChangesOfParents, string.Join(", ", invalidParents.Select(o => $"'{o}'"))));
		}

		private static async ValueTask ValidateApplyingApplicabilityChangesAsync(IReadOnlyCollection<ReferenceObject> changes, DesignContextObject targetDesignContext, ServerConnection connection, CancellationToken token)
		{
			// Only IntervalReferenceObject changes are checked, and other objects pass through.
			// Grouping by ReferenceGuid creates each associated reference once; the null-forgiving
			// Value throws if a guid is missing.
			var applicabilityObjectChanges = changes.OfType<IntervalReferenceObject>();
			foreach (var referenceGroup in applicabilityObjectChanges.GroupBy(c => c.ReferenceGuid!.Value))
			{
				var reference = await CreateReferenceAsync(referenceGroup.Key, connection, token).ConfigureAwait(false);
				// Configuration settings are switched off so the associated objects are found as
				// stored, without the reference's current context.
				reference.LoadSettings.UseConfigurationSettings = false;
				var objectGuids = referenceGroup.Select(c => c.ObjectGuid!.Value).ToArray();
				// In complex hierarchies the association sits on hierarchy links, so links are
				// loaded by guid; otherwise the objects themselves are found by guid.
				if (reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
				{
					var associatedLinks = await LoadHierarchyLinksAsync(reference, objectGuids, token).ConfigureAwait(false);
					ValidateApplicabilityTargetContextIsSameOrDescendantOfAssociatedObjectContext(targetDesignContext, associatedLinks);
					ValidateCanEditInStructureType(targetDesignContext, associatedLinks);

					// Skips the object lookup below, which applies only to references without a
					// complex hierarchy.
					continue;
				}

				var associatedObjects = await reference.FindAsync(objectGuids, token: token).ConfigureAwait(false);
				ValidateApplicabilityTargetContextIsSameOrDescendantOfAssociatedObjectContext(targetDesignContext, associatedObjects);
				ValidateCanEditInStructureType(targetDesignContext, associatedObjects);
			}
		}

		/// <summary>
		/// Проверяет, что для всех изменений с классом "Связь объекта с изделиями (Применяемость)"
		/// контекст, в котором применяются сами изменения, является тем же самым контекстом, что и контекст
		/// ассоциированного с этой применяемостью объекта, или дочерним к нему. 
		/// </summary>
		private static void ValidateApplyingApplicabilityChanges(IEnumerable<ReferenceObject> changes, DesignContextObject targetDesignContext, ServerConnection connection)
		{
			var applicabilityObjectChanges = changes.OfType<IntervalReferenceObject>();
			foreach (var referenceGroup in applicabilityObjectChanges.GroupBy(c => c.ReferenceGuid!.Value))
			{
				// Throws with the guid in the message when the reference catalog has no such
				// reference.
				var reference = GetAssociatedReference(referenceGroup.Key, connection);
				reference.LoadSettings.UseConfigurationSettings = false;
				var objectGuids = referenceGroup.Select(c => c.ObjectGuid!.Value).ToArray();
				if (reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
				{
					var associatedLinks = FindHierarchyLinks(reference, objectGuids);
					ValidateApplicabilityTargetContextIsSameOrDescendantOfAssociatedObjectContext(targetDesignContext, associatedLinks);
					ValidateCanEditInStructureType(targetDesignContext, associatedLinks);

					continue;
				}

				var associatedObjects = reference.Find(objectGuids);
				ValidateApplicabilityTargetContextIsSameOrDescendantOfAssociatedObjectContext(targetDesignContext, associatedObjects);
				ValidateCanEditInStructureType(targetDesignContext, associatedObjects);
			}

			static Reference GetAssociatedReference(Guid referenceGuid, ServerConnection connection)
			{
				var referenceInfo = connection.ReferenceCatalog.Find(referenceGuid) ?? throw new InvalidOperationException(string.Format(Messages.ReferenceNotFoundFormat, referenceGuid));
				return referenceInfo.CreateReference();
			}

			static List<ComplexHierarchyLink> FindHierarchyLinks(Reference reference, ICollection<Guid> links)
			{
				using (var filter = CreateHierarchyLinkFilter(links, reference.ParameterGroup))
				{
					// The NotLoad direction keeps the loader from walking further relations, so
					// only the links matching the guid filter are returned.
					var loader = reference.CreateRecursiveLoader(filter, null, null, RelationLoadSettings.RecursiveLoadDirection.NotLoad, true);
					loader.Load();

					return loader.GetLoadedHierarchyLinks();
				}
			}
		}

		/// <summary>
		/// Проверяет, что контекст, в котором выполняется применение конфигуратора, является тем же самым контекстом, что и контекст
		/// ассоциированного с применяемостью объекта, или дочерним к нему. 
		/// </summary>
		private static void ValidateApplicabilityTargetContextIsSameOrDescendantOfAssociatedObjectContext(DesignContextObject targetDesignContext, List<ReferenceObject> objects)
		{
			// Each associated context id must equal the target's id, with the main context counted
			// as _emptyDesignContextId, or pass targetDesignContext.IsDescendant; one failing id
			// throws, and an empty list passes.
			var interconnectedDesignContexts = objects.Select(o => o.SystemFields.DesignContextId).ToArray();
			var targetDesignContextId = GetObjectDesignContextId(targetDesignContext);
			if (interconnectedDesignContexts.Any(c => c != targetDesignContextId && !targetDesignContext.IsDescendant(c)))
				throw new InvalidOperationException(Messages.ForbiddenApplyAplicabilityChangesWithoutConnectedHierarchyLinkOrObject);
		}

		/// <summary>
		/// Проверяет, что контекст, в котором выполняется применение конфигуратора, является тем же самым контекстом, что и контекст
		/// ассоциированного с применяемостью объекта, или дочерним к нему. 
		/// </summary>
		private static void ValidateApplicabilityTargetContextIsSameOrDescendantOfAssociatedObjectContext(DesignContextObject targetDesignContext, List<ComplexHierarchyLink> links)
		{
			// Same rule as the object overload, applied to the context ids stored on the hierarchy
			// links.
			var interconnectedDesignContexts = links.Select(o => o.SystemFields.DesignContextId).ToArray();
			var targetDesignContextId = GetObjectDesignContextId(targetDesignContext);
			if (interconnectedDesignContexts.Any(c => c != targetDesignContextId && !targetDesignContext.IsDescendant(c)))
				throw new InvalidOperationException(Messages.ForbiddenApplyAplicabilityChangesWithoutConnectedHierarchyLinkOrObject);
		}

		/// <summary>
		/// Запрещает изменение родителя контекста.
		/// </summary>
		public override bool ValidateParentObject(ReferenceObject parent, ClassObject classObject = null, bool throwOnError = true)
		{
			// Any parent other than the current Parent is rejected, so a context cannot be moved;
			// the static Equals also handles null on either side. Returns false instead of
			// throwing when throwOnError is false.
			if (!Equals(parent, Parent))
			{
				if (throwOnError)
					throw new InvalidOperationException(Messages.ForbiddenToChangeParentOfDesignContextObject);

				return false;
			}

			// An unchanged parent still goes through the base class checks.
			return base.ValidateParentObject(parent, classObject, throwOnError);
		}

		private static void ValidateOriginalsExist(IEnumerable<ComplexHierarchyLink> originals)
		{
			if (originals.IsNullOrEmpty())
				return;

			// The reference is created from the first link's reference info and used for every
			// link in the batch.
			var mainReference = originals.First().Reference.ParameterGroup.ReferenceInfo.CreateReference();
			mainReference.LoadSettings.UseConfigurationSettings = false;
			// Ids of the links found form a set; each original whose id is absent throws, so only
			// the first missing link is reported.
			var loadedOriginalIds = FindHierarchyLinks(mainReference, originals.Select(o => o.Id)).Select(l => l.Id).ToHashSet();
			foreach (var original in originals.Where(o => !loadedOriginalIds.Contains(o.Id)))
			{
				throw new ObjectNotFoundException($"{original.Reference.Name}:{original.Id}");
			}

			static List<ComplexHierarchyLink> FindHierarchyLinks(Reference reference, IEnumerable<int> ids)
			{
				using (var filter = CreateHierarchyLinkFilter(ids, reference.ParameterGroup))
				{
					var objects = reference.Find(filter);

					var loadedLinks = new List<ComplexHierarchyLink>();
					foreach (var obj in objects)
					{
						// The filter matches objects through their link ids, so each found
						// object's parent links are gathered as the loaded links.
						loadedLinks.AddRange(obj.Parents.GetHierarchyLinks());
					}

					return loadedLinks;
				}
			}
		}

		private static async Task ValidateOriginalsExistAsync(IEnumerable<ComplexHierarchyLink> originals, CancellationToken cancellationToken)
		{
			if (originals.IsNullOrEmpty())
				return;

			var mainRef = await originals.First().Reference.ParameterGroup.ReferenceInfo.CreateReferenceAsync(cancellationToken).ConfigureAwait(false);
			mainRef.LoadSettings.UseConfigurationSettings = false;
			// Here the set holds the loaded links themselves, and membership is tested on the link
			// objects rather than on their ids.
			var loadedOriginalIds = (await LoadHierarchyLinksAsync(mainRef, originals.Select(o => o.Id), cancellationToken).ConfigureAwait(false)).ToHashSet();
			foreach (var original in originals.Where(o => !loadedOriginalIds.Contains(o)))
			{
				throw new ObjectNotFoundException($"{original.Reference.Name}:{original.Id}");
			}
		}

		private static void ValidateOriginalsExist(IEnumerable<ReferenceObject> originals)
		{
			foreach (var original in originals)
			{
				// Originals are checked one at a time; the first unavailable one throws, naming
				// its reference and id.
				if (!original.IsAvailable())
					throw new ObjectNotFoundException($"{original.Reference.Name}:{original.Id}");
			}
		}

		private static async Task ValidateOriginalsExistAsync(IEnumerable<ReferenceObject> originals, CancellationToken cancellationToken)
		{
			foreach (var original in originals)
			{
				if (!await original.IsAvaliableAsync(cancellationToken).ConfigureAwait(false))
					throw new ObjectNotFoundException($"{original.Reference.Name}:{original.Id}");
			}
		}

		private static DesignContextEvent ConvertDesignContextEvent(DataEvents.DesignContextEvent e)
		{
			// Maps each of the three data-layer event types to its model counterpart field by
			// field; any other type throws ArgumentOutOfRangeException, which stops dispatch of
			// the whole batch.
			return e switch
			{
				DataEvents.SubstituteAppliedDesignContextEvent x    => new SubstituteAppliedDesignContextEvent(x.SubstituteId, x.DesignContextId),
				DataEvents.SubstituteCopiedDesignContextEvent x     => new SubstituteCopiedDesignContextEvent(x.SubstituteId, x.DesignContextId, x.SourceSubstituteId, x.SourceDesignContextId),
				DataEvents.SubstituteMovedDesignContextEvent x      => new SubstituteMovedDesignContextEvent(x.SubstituteId, x.DesignContextId, x.SourceSubstituteId, x.SourceDesignContextId),

				_ => throw new ArgumentOutOfRangeException(nameof(e)),
			};
		}

		#endregion

		internal DesignContextObject(DesignContextsReference reference) : base(reference)
		{
		}

		/// <summary>
		/// The base class object is cast to DesignContextsType, so a class of another type makes
		/// this getter throw.
		/// </summary>
		public DesignContextsType Class => (DesignContextsType)base.Class;

		/// <summary>
		/// Field accessors look up the value by its FieldKeys key and cast it to the expected
		/// parameter type, a GuidParameter in the case of IsDefaultForUser.
		/// </summary>
		public StringParameter Name => (StringParameter)this[FieldKeys.Name];
		public GuidParameter IsDefaultForUser => (GuidParameter)this[FieldKeys.IsDefaultForUser];
	}
}
