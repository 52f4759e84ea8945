/*
 * Checks, before saving, that new substitute objects or hierarchy links can be created in a design
 * context: every referenced context must exist, the caller needs read access across the target
 * context's hierarchy, and no live record there may already substitute the same original. Both
 * CheckCreatingSubstitutes overloads collect candidates, group them by design context and pass
 * them to CheckExistingSubstitutesForOriginal, which runs one existence query and throws a fault
 * on a hit. For applicability records, a gateway for the referenced parameter group is built so
 * the check runs against that group's objects. Small helpers copy any-reference links and set
 * parameter values on reference data objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Update;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Database.Caches;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public partial class DesignContextsGateway : Gateway
	{
		private void CopyLinksToAnyReference(ReferenceDataObject originalObjectData, ReferenceDataObject objectData)
		{
			// Returns without action when either object or the source's link list is null.
			if (originalObjectData == null || originalObjectData.AnyReferenceLinks == null || objectData == null)
				return;

			// Only groups of type AnyReference are copied; links whose GroupId matches no such
			// group are skipped.
			foreach (var linkGroup in ReferenceLinkGroups.Where(l => l.LinkType == LinkType.AnyReference))
			{
				foreach (var link in originalObjectData.AnyReferenceLinks.Where(l => l.GroupId == linkGroup.Key.Id))
				{
					// Each target is re-added under the same group id through AddAnyReferenceLink
					// rather than by sharing the link instance; a null Objects list adds nothing.
					link.Objects?.ForEach(o => objectData.AddAnyReferenceLink(linkGroup.Key.Id, o.GroupId, o.ObjectId));
				}
			}
		}

		private static void SetParameterValue(ReferenceDataObject objectData, int parameterId, object value)
		{
			// Acts as an upsert: the first parameter with this id is updated, otherwise a new one
			// is appended, so this method never adds a second entry for an id.
			var parameter = objectData.Parameters.Find(p => p.ParameterId == parameterId);

			if (parameter != null)
			{
				parameter.Value = value;
			}
			else
			{
				parameter = new Parameter(parameterId, value);

				objectData.Parameters.Add(parameter);
			}
		}

		private bool CheckSystemFieldsAreExists(ParameterGroup parameterGroup, params SystemFields[] systemFields)
		{
			// Every listed column must exist in the group's table; with no fields passed,
			// TrueForAll returns true.
			return systemFields.TrueForAll(systemField => TableColumnsExistCache.Instance.CheckColumnExists(Database, parameterGroup.TableName, systemField));
		}

		internal void CheckCreatingSubstitutes(List<HierarchyLinkData> hierarchyLinks, ImportContext importContext)
		{
			// Context id 0 is skipped by CheckDesignContextsExists, and during import contexts
			// created by the same import also pass.
			CheckDesignContextsExists(hierarchyLinks.Select(l => l.DesignContextId).Distinct(), importContext);

			HierarchyLinkData[] linksForCreating;

			// During import a link with Id 0 may already be stored under its Guid; such links are
			// excluded so they are not checked as new.
			if (importContext != null)
			{
				var existingLinks = ComplexHierarchyReferenceGateway.GetLinks(hierarchyLinks, false);

				linksForCreating = hierarchyLinks.Where(
										l => l.Id == 0 && existingLinks.All(
												e => e.Guid != l.Guid)).ToArray();
			}
			else
			{
				linksForCreating = hierarchyLinks.Where(l => l.Id == 0).ToArray();
			}

			// With nothing to create, no access or substitution checks run.
			if (linksForCreating.IsNullOrEmpty())
				return;

			// The main context's object id is resolved once and reused for every per-context
			// lookup.
			var mainContext = GetDesignContextObjectId(ObjectDesignContextId.Empty);

			foreach (var linksForCheck in linksForCreating.GroupBy(l => l.DesignContextId))
			{
				var targetContext = GetDesignContextObjectId(new ObjectDesignContextId(linksForCheck.Key), mainContext);
				var contextHierarchy = GetDesignContextHierarchy(targetContext);

				// Read access is required in every context of the target's hierarchy.
				ValidateReadAccessInDesignContexts(contextHierarchy);

				// Only links with a non-zero SubstitutedLinkId replace another link and need the
				// duplicate-substitution query.
				var forCheckAccessLinks = linksForCreating.Where(s => s.SubstitutedLinkId != 0).ToArray();

				if (!forCheckAccessLinks.IsEmpty())
				{
					var substitutedLinksId = forCheckAccessLinks.Select(s => s.SubstitutedLinkId);

					// Passing null for substitutes excludes no record from the query, since these
					// links have no ids yet.
					CheckExistingSubstitutesForOriginal(contextHierarchy.Select(c => GetObjectDesignContextId(c, mainContext)), substitutedLinksId, null);
				}
			}
		}

		internal void CheckCreatingSubstitutes(List<ReferenceDataObject> objects)
		{
			CheckDesignContextsExists(objects.Select(l => l.DesignContextId).Distinct());

			// Applicability records refer by Guid to objects of another parameter group, so
			// substitution is checked in that referenced group for each non-main context.
			if (ReferenceGroup.Key.Guid == SystemParameterGroups.ApplicabilityInProducts)
			{
				foreach (var contextInfo in objects.GroupBy(o => o.DesignContextId))
				{
					var substitutingContextId = contextInfo.Key;

					// Context 0 is the main context, where nothing is substituted.
					if (substitutingContextId == 0)
						continue;

					foreach (var applicabilityInfo in contextInfo.GroupBy(GetApplicabilityReferenceGuid))
					{
						var applicabilityReferenceGuid = applicabilityInfo.Key;

						// Records without a referenced group Guid are skipped.
						if (applicabilityReferenceGuid == null)
							continue;

						var parameterGroupsGateway = new ParameterGroupsGateway(Database, Session);
						var substitutedReferenceGroup = parameterGroupsGateway.GetParameterGroup(applicabilityReferenceGuid.Value, true);

						// A referenced group that cannot be loaded is skipped rather than treated
						// as an error.
						if (substitutedReferenceGroup == null)
							continue;

						// A gateway bound to the referenced group runs the check against that
						// group's own tables and hierarchy gateway.
						var substitutedReferenceGateway = new DesignContextsGateway(Database, substitutedReferenceGroup.Key.Id, Session);
						// Records lacking an object Guid are dropped before the lookup.
						var originalObjectGuids = applicabilityInfo.Select(GetApplicabilityObjectGuid).Where(g => g != null).Select(g => g.Value);

						substitutedReferenceGateway.CheckExistingSubstitutes(substitutingContextId, originalObjectGuids.ToList());
					}
				}
			}

			// Only objects in the New state are checked here.
			ReferenceDataObject[] forCheckObjects = objects.Where(o => o.State == ReferenceDataObject.States.New).ToArray();

			if (forCheckObjects.IsNullOrEmpty())
				return;

			var mainContext = GetDesignContextObjectId(ObjectDesignContextId.Empty);

			foreach (var objectInfo in forCheckObjects.GroupBy(o => o.DesignContextId))
			{
				var targetContext = GetDesignContextObjectId(new ObjectDesignContextId(objectInfo.Key), mainContext);
				List<int> contextHierarchy = GetDesignContextHierarchy(targetContext);

				ValidateReadAccessInDesignContexts(contextHierarchy);

				// Objects with OriginalId 0 substitute nothing; if none remain, this context stops
				// after access validation.
				var forCheckAccessObjects = forCheckObjects.Where(s => s.OriginalId != 0).ToArray();

				if (forCheckAccessObjects.IsEmpty())
					continue;

				var originals = forCheckAccessObjects.Select(s => s.OriginalId);
				// The substitutes' own ids are excluded in the query so a record does not conflict
				// with itself.
				var substitutes = forCheckAccessObjects.Select(s => s.Key.Id);

				CheckExistingSubstitutesForOriginal(contextHierarchy.Select(c => GetObjectDesignContextId(c, mainContext)), originals, substitutes);
			}
		}

		private Guid? GetApplicabilityReferenceGuid(ReferenceDataObject applicabilityDataObject)
		{
			// Yields null when the parameter is absent or its value is not a Guid.
			return applicabilityDataObject.Parameters.Find(p => p.ParameterId == ApplicabilityGateway.ApplicabilityObjectReferenceGuidParameter.Key.Id)?.Value as Guid?;
		}

		private Guid? GetApplicabilityObjectGuid(ReferenceDataObject applicabilityDataObject)
		{
			return applicabilityDataObject.Parameters.Find(p => p.ParameterId == ApplicabilityGateway.ApplicabilityObjectGuidParameter.Key.Id)?.Value as Guid?;
		}

		private void CheckExistingSubstitutes(int designContextId, ICollection<Guid> objectGuids)
		{
			// Hierarchical groups find stored links by Guid; other groups load records by Guid
			// with access rights mode None; both then check by database ids.
			if (ComplexHierarchyReferenceGateway != null)
			{
				var hierarchyLinks = objectGuids.Select(x => new HierarchyLinkData { Guid = x }).ToList();
				var links = ComplexHierarchyReferenceGateway.GetLinks(hierarchyLinks, false);

				// An empty lookup means there is no stored original to have been substituted.
				if (links.Count != 0)
				{
					CheckExistingSubstitutesForOriginalIds(designContextId, links.Select(l => l.Id));
				}
			}
			else
			{
				var objects = ReferenceGateway.GetRecords(objectGuids, new DataLoadSettings(), false, SelroLia.DOCs.DatabaseObjects.AccessRightsMode.None).GetObjects();

				if (objects.Any())
				{
					CheckExistingSubstitutesForOriginalIds(designContextId, objects.Select(o => o.Key.Id));
				}
			}
		}

		// Проверка, не подменяет ли кто-нибудь вложенный контекст
		private void CheckExistingSubstitutesForOriginalIds(int targetContext, IEnumerable<int> originals, IEnumerable<int> substitutes = null)
		{
			// The target context is expanded to its hierarchy relative to the main context; no
			// substitutes are excluded because the default is null.
			var mainContext = GetDesignContextObjectId(ObjectDesignContextId.Empty);
			var designContextHierarchy = GetContextHierarchy(new ObjectDesignContextId(targetContext), mainContext);

			CheckExistingSubstitutesForOriginal(designContextHierarchy, originals, substitutes);
		}

		private void CheckExistingSubstitutesForOriginal(IEnumerable<ObjectDesignContextId> designContextHierarchy, IEnumerable<int> originals, IEnumerable<int> substitutes)
		{
			// The hierarchy group is queried when present, otherwise the reference group itself.
			var group = HierarchyGroup ?? ReferenceGroup;

			string alias = ReferenceGateway.Alias(group);

			// Matches rows whose OriginalId is among the originals and whose ContextId is in the
			// hierarchy; for originals {5} and hierarchy {3, 7}, a qualifying row with OriginalId
			// 5 in context 3 or 7 is a conflict.
			var query = SelectQueryBuilder.Create(group, alias, Database)
				.SetQueryName("7DECACB5-73CE-4ADC-AD27-B8B3D19E83A2")
				.WithOneOfTerm(Field(SystemFields.OriginalId), originals)
				.WithOneOfTerm(alias, SystemFields.ContextId, designContextHierarchy.Select(c => c.Value));
			
			// Only existence is asked for, so the query returns a bool instead of rows.
			query.SetSelectMode(SelectMode.CheckExistence);

			if (substitutes != null)
			{
				query.WithNotOneOfTerm(Field(SystemFields.Id), substitutes);
			}

			// Only records whose InternalStop lies after today count.
			query.WithTerm(alias, SystemFields.InternalStop, OperationType.GreaterThan, query.Escape(DateTime.Today));

			// Desktop-enabled groups without complex hierarchy also restrict to actual versions
			// for the client view.
			if (ReferenceGroup.SupportsDesktop && ReferenceGroup.HierarchyType != ParameterGroupHierarchyType.Complex)
			{
				ReferenceTermsBuilder.AddActualVersionTerms(alias, query.Where, ClientViewId);
			}

			// Restricts matches to records with State 0.
			query.WithTerm(alias, SystemFields.State, OperationType.Equal, 0);

			if (query.ExecuteScalar<bool>(true))
			{
				// Applicability records get a dedicated fault about binding to objects from
				// another context.
				throw ReferenceGroup.Key.Guid == SystemParameterGroups.ApplicabilityInProducts
					? Fault.Build(FaultType.CanNotCreateOrModifyInAnotherDesignContextObjectsWithSubstitutionInFirstContextBecauseTheyAreBoundWithObjectsFromAnotherContext)
					: Fault.Build(FaultType.CanNotCreateOrModifyInAnotherDesignContextObjectsWithSubstitution);
			}
		}

		private void CheckDesignContextsExists(IEnumerable<int> designContextIds, ImportContext importContext = null)
		{
			foreach (var designContextId in designContextIds)
			{
				if (designContextId == 0)
					continue;

				// A context created within the current import is not yet in the database, so it is
				// accepted when the import context maps its id to a new object.
				if (importContext != null && importContext.FindNewObject(designContextId, DesignContextsGroup.Key.Id, ImportedObjectType.Object) > 0)
					continue;

				var query = SelectQueryBuilder
							.Create(DesignContextsGroup, Database)
							.SetQueryName("CheckDesignContextsExists")
							.WithTerm(SystemFields.Id, _equal, designContextId)
							.SetSelectMode(SelectMode.CheckExistence);

				// The first missing context throws ObjectNotFound with the group caption and id;
				// later ids are not checked.
				if (!query.ExecuteScalar<bool>(true))
					throw Fault.Build(FaultType.ObjectNotFound, $"'{DesignContextsGroup.Caption}':'{designContextId}'", new[] { DesignContextsGroup.Caption, designContextId.ToString() });
			}
		}

		private void CheckAccessesForMainContextObjects(IReadOnlyCollection<ReferenceDataObject> objects, IReadOnlyCollection<ReferenceDataObject> conflictObjects)
		{
			// Administrators skip all three access checks.
			if (Session.Access.IsAdministrator)
				return;

			if (ReferenceGroup.CanChangeClass)
			{
				// A conflict object needs a class-change check when some incoming object
				// substitutes it, with OriginalId equal to its id, under a different class.
				var classObjects = conflictObjects.Where(o => objects.Any(so => so.OriginalId == o.Key.Id && so.ClassId != o.ClassId));
				CheckAccesForChangeObjectsClass(classObjects);
			}

			if (ReferenceGroup.CheckAccess != 0)
			{
				// IsAccessChanged decides per conflict object; the check runs only when the
				// group's CheckAccess is non-zero.
				var accessObjects = conflictObjects.Where(o => IsAccessChanged(o, objects)).ToArray();
				CheckAccessForChangeObjectsAccess(accessObjects);
			}

			if (ReferenceGroup.SupportsOwner)
			{
				// A conflict object needs an owner-change check when a substituting incoming
				// object carries a different OwnerId.
				var ownerObjects = conflictObjects.Where(o => objects.Any(so => so.OriginalId == o.Key.Id && so.OwnerId != o.OwnerId));
				CheckAccessForChangeObjectsOwner(ownerObjects);
			}
		}
	}
}
