/*
 * Deletes a set of hierarchy links in a fixed order. Execute first marks substitute conflicts as
 * deleted, then the private method runs two retried batches: the first removes rows from the
 * hierarchy group table and updates access data, and the second clears design-context
 * substitutions and parameter overrides. After that, applicability intervals and nomenclature
 * structure types are removed and affected objects are evicted from the caches. Finally, the
 * caller's user and group change lists are updated, the deletion is logged and notifications are
 * sent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy;
#nullable enable

/// <summary>
/// Класс, реализующий запросы на удаление связей.
/// </summary>
internal static class DeleteLinksWriter
{
	public static void Execute(
		ComplexHierarchyReferenceGateway gateway,
		List<HierarchyLinkData> links,
		ParameterGroupCollection? treeGroups,
		bool isUsersReference,
		Dictionary<int, bool> objectsIsGroup,
		List<int> changedUserGroups,
		List<int> changedUsers,
		ReferenceDataObjectCollection? linkedObjectsData,
		DataLogWriteLinksGateway? dataLogLinksWriteGateway,
		Dictionary<Guid, HierarchyLinkData>? prevLinks,
		ReferenceDataCache dataCache)
	{
		// With an empty list, nothing is written, not even conflict updates.
		if (links.Count == 0)
		{
			return;
		}
		
		// Conflicts are marked by link Id before the link rows are deleted.
		UpdateLinksWriter.UpdateConflictsForSubstitutes(
			gateway,
			links.Select(l => l.Id),
			ConflictWithOriginal.Deleted);

		DeleteLinksFromHiearchyTable(
			gateway,
			links,
			treeGroups,
			isUsersReference,
			objectsIsGroup,
			changedUserGroups,
			changedUsers,
			linkedObjectsData,
			dataLogLinksWriteGateway,
			dataCache);
	}

	private static void DeleteLinksFromHiearchyTable(
		ComplexHierarchyReferenceGateway gateway,
		List<HierarchyLinkData> links,
		ParameterGroupCollection? treeGroups,
		bool isUsersReference,
		Dictionary<int, bool> objectsIsGroup,
		List<int> changedUserGroups,
		List<int> changedUsers,
		ReferenceDataObjectCollection? linkedObjectsData,
		DataLogWriteLinksGateway? dataLogLinksWriteGateway,
		ReferenceDataCache dataCache)
	{
		if (links.Count == 0)
		{
			return;
		}

		// Instance data is removed through InstancesGateway right after this batch is built, but
		// before the batch itself executes.
		var batch = new Batch(gateway.Database);
		
		//Удаляем связи из таблицы группы-иерархии
		BuildDeleteInHierarchyGroupQuery(batch, gateway, links);
		
		//Удаляем записи с экземплярами из таблицы экземпляров
		if (gateway.MasterGroup.SupportsObjectsInstances)
		{
			var instancesGateway = new InstancesGateway(gateway.MasterGroup, gateway);
			instancesGateway.RemoveInstanceData(links);
		}
		
		// This batch is executed as its own request before the second batch is built, so hierarchy
		// rows are gone before substitution and override cleanup runs.
		ServerRequest.Execute(
			() => batch.Execute(null, IsolationLevel.Unspecified),
			RequestHandler.Retry(gateway.Database, 4, 4000));

		// A fresh batch is needed because the previous one has already been executed.
		batch = new Batch(gateway.Database);
		
		// Substitution cleanup applies only when design contexts are supported and the hierarchy
		// is Complex.
		if (gateway.MasterGroup.SupportsDesignContexts && gateway.MasterGroup.HierarchyType == ParameterGroupHierarchyType.Complex)
		{
			//очищаем информацию о подменах связей
			var dcGateway = new DesignContextsGateway(gateway, gateway.MasterGroup.Key.Id);
			dcGateway.BuildClearSubstitutedLinkIdQuery(batch, links);
		}
		
		//удаляем переопределения значений параметров и подмены связей
		HierarchyLinkQueriesBuilder.BuildDeleteLinksQueries(gateway, batch, links);

		ServerRequest.Execute(
			() => batch.Execute(null, IsolationLevel.Unspecified),
			RequestHandler.Retry(gateway.Database, 4, 4000));

		if (gateway.MasterGroup.SupportsApplicability)
		{
			DeleteApplicabilityIntervalsWriter.Delete(
				gateway,
				links.Select(l => l.Guid));
		}
		
		if (gateway.HierarchyGroup.Key.Guid == SystemParameterGroups.NomenclatureHierarchy)
		{
			var structureTypesGateway = dataCache.GetStructureTypesGateway(gateway);
			structureTypesGateway.DeleteStructureTypes(links.Select(l => l.Id).ToList());
		}
		
		// Both ends of every link are collected, e.g. links (parent 1, object 5) and (1, 7) give
		// [1, 5, 7].
		int[] allObjectIdsArray = links.Select(l => l.ParentId).Union(links.Select(l => l.ObjectId)).Distinct().ToArray();

		ChildObjectsCache.RemoveObjectsFromCache(
			gateway.HierarchyGroup.MasterGroupId, allObjectIdsArray);

		CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(
			gateway.Database, gateway.HierarchyGroup.MasterGroupId, allObjectIdsArray);

		// Each link may append ids to the caller-owned changedUserGroups and changedUsers lists.
		foreach (var link in links)
		{
			LinksWriter.ActionAfterUsersProcessed(link, isUsersReference, objectsIsGroup,
				changedUserGroups, changedUsers);
		}

		if (gateway.MasterGroup.LogData)
		{
			// When LogData is set, the caller must supply a non-null log gateway; calling
			// LogDeleteLinks on null would throw.
			dataLogLinksWriteGateway!.LogDeleteLinks(
					links, linkedObjectsData!, treeGroups!);
		}

		// Notification runs last, after all database and cache changes.
		ReferenceHierarchyNotifier.NotifyDeleteRecords(gateway, links);
	}

	private static void BuildDeleteInHierarchyGroupQuery(
		Batch batch, ComplexHierarchyReferenceGateway gateway, List<HierarchyLinkData> links)
	{
		// The delete is row-locked and selects rows by link Id.
		var deleteQuery = DeleteQueryBuilder.Create(gateway.HierarchyGroup, gateway.Database)
			.DeleteWithRowLock()
			.SetQueryName("469AEAB8-31ED-401A-AEAF-119440C3EB6C")
			.WithOneOfTerm(SystemFields.Id, links.Select(l => l.Id));

		batch.AddQuery(deleteQuery);

		// Access updates go to the set of distinct object ids of the deleted links.
		if (gateway.MasterGroup.IsAccessEnabled())
		{
			//Обновление прав доступа к объекту НЕ в транзакции вполняется, т.к. используется кэш прав доступа, а если объект заблокирован - работать будет неправильно
			var objectIdAccessUpdateQueries = AccessGatewayQueries.BuildAccessObjectIdUpdateQueriesBatch(
				gateway.AccessGateway,
				gateway.MasterGroup,
				links.Select(l => l.ObjectId).ToHashSet());
			batch.AddBatch(objectIdAccessUpdateQueries);
		}
	}
}
