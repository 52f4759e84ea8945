/*
 * Writes changed hierarchy links of a complex hierarchy reference to the database, then brings
 * dependent state up to date. Execute gathers all statements in one batch, using either per-link
 * updates or bulk multi-row updates, and adds a reset of access object ids. It runs the batch as a
 * named transaction with retries. Only after that does it mark conflicts with originals, drop
 * cached child objects and access rights, log the change when the master group logs data, and send
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Cache.References;


namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
	static internal class UpdateLinksWriter
	{
		public static void Execute(
			ComplexHierarchyReferenceGateway gateway,
			List<HierarchyLinkData> links,
			HashSet<Guid> addedLinksList,
			ReferenceDataObjectCollection linkedObjectsData,
			ImportContext importContext,
			ReferenceDataCache dataCache,
			ParameterGroupCollection treeGroups,
			ParameterGroupsGateway groupsGateway,
			DataLogWriteLinksGateway dataLogLinksWriteGateway,
			Dictionary<Guid, HierarchyLinkData> prevLinks)
		{
			// An empty list writes, invalidates and notifies nothing.
			if (links.Count == 0)
				return;

			var databaseGateway = gateway.Database;

			var batch = new Batch(databaseGateway);
			batch.TryAddQuery(ServerRequestHelper.CreateSetLockTimeoutQuery(databaseGateway, 2000));

			// Для случay обновления одной связи, или когда хотя бы одна связь зашифрована
			// осуществляем попарное обновление связей (для зашифрованных связей Аутентификаторы не могут иметь одинаковые значения)
			// если нет - осуществляем пакетное обновление
			if (links.Count == 1 || links.Any(obj => dataCache.ParameterGroups.GetOrAddData(groupsGateway, obj).Encrypted))
			{
				// Three links where one is in an encrypted group all take this path, and each gets
				// its own statement with its own authenticator.
				foreach (HierarchyLinkData link in links)
				{
					UpdateLink(batch, gateway, link, addedLinksList, importContext, groupsGateway);
				}
			}
			else
			{
				// On the bulk path the hierarchy rows are updated in grouped statements, and the
				// link-group queries are built for all links at once.
				UpdateInHierarchyGroup(batch, gateway, links, addedLinksList, importContext);
				HierarchyLinkQueriesBuilder.Build(batch, gateway, groupsGateway, false, links, gateway.HierarchyGroup, dataCache);
			}

			// Built from the distinct object ids of the links, so several links of one object give
			// one id.
			var accessObjectIdQuery = AccessGatewayQueries.BuildResetAccessObjectIdQuery(gateway.Database, gateway.MasterGroup, gateway.HierarchyGroup, links.Select(x => x.ObjectId).ToHashSet(), false);
			batch.TryAddQuery(accessObjectIdQuery);

			// A hierarchy group id of 42 gives the name "UpdateLinksWriter_42". A failed attempt
			// is retried up to 50 times, with a wait of 2000 between attempts.
			var transactionName = $"{nameof(UpdateLinksWriter)}_{gateway.HierarchyGroup.Key.Id}";
			ServerRequest.Execute(
				request: () => batch.Execute(transactionName),
				handler: RequestHandler.Retry(databaseGateway, maxAttemps: 50, waitTime: 2000));

			// после изменения состояния иерархическая связь, не появившиеся в выборке с учетом фильтра по состоянию (хоть и существует),
			// лишаем метки конфликта с оригиналом. Не появившаяся по причине фильтра по состоянию иерархическая связь может быть
			// эквивалентна другой.
			UpdateConflictsForSubstitutes(gateway, links.Where(l => l.EndDate.HasValue || l.DeletedInDesignContext).Select(l => l.Id), ConflictWithOriginal.Deleted);

			// установка актуального состояния для иерархических связей, появившихся в выборке
			if (!(importContext?.UpdateNomenclatureHierarchyLinksOperation ?? false))
				UpdateConflictsForSubstitutes(gateway, links.Where(l => !l.EndDate.HasValue && !l.DeletedInDesignContext).Select(l => l.Id), ConflictWithOriginal.Changed);

			// Both ends of every link are collected once each: links 1→2 and 1→3 give ids 1, 2 and
			// 3. Their cached children are removed and they are reported as updated.
			var linkedObjectIds = links.Select(l => l.ParentId)
									   .Union(links.Select(l => l.ObjectId)).Distinct().ToArray();
			ChildObjectsCache.RemoveObjectsFromCache(gateway.HierarchyGroup.MasterGroupId, linkedObjectIds);
			CachedObjectActionsManager.Instance.ReferenceObjectsAddedOrUpdated(gateway.Database, gateway.HierarchyGroup.MasterGroupId, linkedObjectIds);
			AccessCache.Instance.ClearAccessRights();

			if (gateway.MasterGroup.LogData)
				dataLogLinksWriteGateway.LogUpdateLinks(prevLinks, links, linkedObjectsData, treeGroups);

			ReferenceHierarchyNotifier.NotifyChangeRecords(gateway, links);
		}

		private static void UpdateInHierarchyGroup(
			Batch batch,
			ComplexHierarchyReferenceGateway gateway,
			List<HierarchyLinkData> links,
			HashSet<Guid> addedLinksList,
			ImportContext importContext)
		{
			var hierarchyAlias = gateway.Alias(gateway.HierarchyGroup);
			var tableAlias = "u_" + hierarchyAlias;

			// Links are split into segments no larger than the database's maximum rows per insert,
			// and each segment is split again by parameter batches. Each resulting batch becomes
			// one multi-row update keyed on the Id field.
			foreach (var segmentsLinks in links.SplitBySegments(gateway.Database.Features.MaxRowsPerInsert))
			{
				foreach (var batchedLinks in ParametersBatchBuilder.BatchByParameters(gateway.HierarchyGroup, segmentsLinks))
				{
					var query = UpdateQueryBuilder.Create(gateway.HierarchyGroup, gateway.Database);
					query.TableAlias = gateway.Field(hierarchyAlias);
					query.UseMultipleOptions(batchedLinks.Count);
					query.MultipleOptions.DataTableAlias = tableAlias;
					query.MultipleOptions.AddUpdateOnField(SystemFields.Id);

					// One Id value per link, in the order of batchedLinks, gives the keys that the
					// multi-row update matches rows on.
					foreach (var link in batchedLinks)
						query.SetFieldValue(SystemFields.Id, link.PK);

					ParametersBuilder.SetQueryParameters(gateway, query, batchedLinks, addedLinksList, importContext);

					batch.AddQuery(query);
				}
			}
		}

		private static void UpdateLink(
			Batch batch,
			ComplexHierarchyReferenceGateway gateway,
			HierarchyLinkData link,
			HashSet<Guid> addedLinksList,
			ImportContext importContext,
			ParameterGroupsGateway groupsGateway)
		{
			var query = ObjectsUpdateQueryBuilder.Create(gateway.HierarchyGroup, gateway.Database);
			query.EncryptionSupported = gateway.EncryptionSupported;
			// The authenticator is the link Guid as lowercase text inside single quotes, so it
			// differs from link to link as encrypted rows require.
			query.Authenticator = '\'' + link.Guid.ToString().ToLowerInvariant() + '\'';
			query.Where.AddTerm(SystemFields.Id, "=", link.PK);
			ParametersBuilder.SetQueryParameters(gateway, query, link, addedLinksList, importContext);
			batch.AddQuery(query);

			// After the hierarchy row, the link's own parameter groups get their update queries in
			// the same batch.
			var groups = groupsGateway.GetParameterGroups(link.GetGroups(), parameters: true);

			HierarchyLinkQueriesBuilder.Build(batch, gateway, false, link, groups, gateway.HierarchyGroup.Key.Id);
		}

		public static void UpdateConflictsForSubstitutes(ComplexHierarchyReferenceGateway gateway, IEnumerable<int> linkIds, ConflictWithOriginal conflictType)
		{
			// A new design-contexts gateway for the master group is created on each call.
			var designContextsGateway = new DesignContextsGateway(gateway, gateway.MasterGroup.Key.Id);
			designContextsGateway.UpdateConflictsForSubstitutedLinks(linkIds, conflictType);
		}
	}
}
