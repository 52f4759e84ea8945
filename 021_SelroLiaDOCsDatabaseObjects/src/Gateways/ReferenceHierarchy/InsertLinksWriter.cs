/*
 * Inserts a list of new hierarchy link records into the database and then runs the follow-up work.
 * All insert and link queries go into one `Batch`, which is executed with retries. After that come
 * instance creation, design-context substitution handling, cache invalidation, data logging,
 * notification, user bookkeeping and a cache-manager update. The follow-up steps come after the
 * batch runs, so they operate on records that are already written.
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
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
	internal static class InsertLinksWriter
	{
		public static void Execute(
			ComplexHierarchyReferenceGateway gateway,
			List<HierarchyLinkData> links,
			HashSet<Guid> addedLinks,
			bool isUsersReference,
			Dictionary<int, bool> objectsIsGroup,
			List<int> changedUserGroups,
			List<int> changedUsers,
			ReferenceDataObjectCollection linkedObjectsData,
			ImportContext importContext,
			ReferenceDataCache dataCache,
			ParameterGroupCollection treeGroups,
			ParameterGroupsGateway groupsGateway,
			DataLogWriteLinksGateway dataLogLinksWriteGateway
		)
		{
			// An empty list touches neither the database nor any cache.
			if( links.Count == 0 )
				return;

			var database = gateway.Database;
			var batch = new Batch( database );
			// A single record, or any record whose group data is encrypted, is inserted one row at
			// a time with encryption support and its link queries. Otherwise multi-row inserts and
			// grouped link queries are used.
			if( links.Count == 1 || links.Any( obj => dataCache.ParameterGroups.GetOrAddData( groupsGateway, obj ).Encrypted ) )
			{
				foreach( var link in links )
					InsertLink( batch, gateway, link, addedLinks, importContext, groupsGateway );
			}
			else
			{
				InsertInHierarchyGroup( batch, gateway, links, addedLinks, importContext );
				HierarchyLinkQueriesBuilder.Build( batch, gateway, groupsGateway, true, links, gateway.HierarchyGroup, dataCache );
			}

			// ReSharper disable once UnusedVariable
			int executeBatchResult = ServerRequest.Execute( () => batch.Execute(), RequestHandler.Retry( database, maxAttemps: 4, waitTime: 1000 * 4 ) );

		    // Instances are created only after the batch has run, so the link rows already exist.
		    if( gateway.MasterGroup.SupportsObjectsInstances )
			{
				InstancesGateway instancesGateway = new InstancesGateway( gateway.MasterGroup, database, gateway.Session );
				instancesGateway.CreateInstancesForHierarchyLinks( links, false, importContext );
			}

			if( gateway.HierarchyGroup.SupportsDesignContexts )
			{
				if( gateway.HierarchyGroup.SupportsApplicability )
				{
					// Only records that substitute another link can have earlier applicability
					// substitutes to remove.
					foreach( var link in links.Where( l => l.SubstitutedLinkId > 0 ) )
						RemoveExistingApplicabilitySubstitutes( gateway, dataCache, link );
				}

				// Runs whether or not applicability is supported; the method picks out substituted
				// links itself.
				ReplaceOriginalInSubstitutes( gateway, links );
			}

			// Both parent and child object ids are collected, without duplicates, for cache
			// invalidation and the final notification.
			var referenceObjectsIds = links
				.Select( l => l.ParentId )
				.Union( links.Select( l => l.ObjectId ) )
				.Distinct()
				.ToArray();

			// При добавлении любых объектов в группу гиперссылок родительский справочник дальше не передаётся.
			// Поэтому необходимо удалить список родительских справочников для объектов вручную.
			ChildObjectsCache.RemoveObjectsFromCache( gateway.HierarchyGroup.MasterGroupId, referenceObjectsIds );

			if( gateway.MasterGroup.LogData )
				dataLogLinksWriteGateway.LogCreateLinks( links, linkedObjectsData, treeGroups );

			ReferenceHierarchyNotifier.NotifyAddRecords( gateway, links );

			foreach( HierarchyLinkData link in links )
				LinksWriter.ActionAfterUsersProcessed( link, isUsersReference, objectsIsGroup, changedUserGroups, changedUsers );

			// The cache manager is told last, after logging, notification and user processing.
			CachedObjectActionsManager.Instance.ReferenceObjectsAddedOrUpdated( database, gateway.HierarchyGroup.MasterGroupId, referenceObjectsIds );
		}

		private static void InsertInHierarchyGroup( Batch batch, ComplexHierarchyReferenceGateway gateway, List<HierarchyLinkData> links, HashSet<Guid> addedLinksList, ImportContext importContext )
		{
			// Each segment holds at most `MaxRowsPerInsert` records and is further split by
			// `BatchByParameters`; each resulting sub-list becomes one multi-row insert.
			foreach( var linksSegment in links.SplitBySegments( gateway.Database.Features.MaxRowsPerInsert ) )
			foreach( var segmentedLinksList in ParametersBatchBuilder.BatchByParameters( gateway.HierarchyGroup, linksSegment ) )
			{
				var queryBuilder = InsertQueryBuilder.Create( gateway.HierarchyGroup, gateway.Database );
				queryBuilder.UseMultipleOptions( linksSegment.Count );

				ParametersBuilder.SetQueryParameters( gateway,
					queryBuilder,
					segmentedLinksList,
					addedLinksList,
					importContext );

				batch.AddQuery( queryBuilder );
			}
		}

		/// <summary>
		/// Writes one record through `ObjectsInsertQueryBuilder`, then adds its link queries to the
		/// same batch.
		/// </summary>
		private static void InsertLink( Batch batch, ComplexHierarchyReferenceGateway gateway, HierarchyLinkData link, HashSet<Guid> addedLinksList, ImportContext importContext, ParameterGroupsGateway groupsGateway )
		{
			var queryBuilder = ObjectsInsertQueryBuilder.Create( gateway.HierarchyGroup, gateway.Database );
			queryBuilder.SetQueryName( "FD64856D-3A14-4239-ABC9-784FD9CAB636" );
			queryBuilder.EncryptionSupported = gateway.EncryptionSupported;

			// The record's GUID in lower case, wrapped in single quotes as a literal, e.g.
			// '3f2a…'.
			queryBuilder.Authenticator = "'" + link.Guid.ToString().ToLowerInvariant() + "'";
			ParametersBuilder.SetQueryParameters( gateway, queryBuilder, link, addedLinksList, importContext );
			batch.AddQuery( queryBuilder );

			// Loads the groups the record belongs to; the link build runs with `adding` true, so
			// no deletions are queued.
			ParameterGroupCollection groups = groupsGateway.GetParameterGroups( link.GetGroups(), true, true, true );

			HierarchyLinkQueriesBuilder.Build( batch, gateway, true, link, groups, gateway.HierarchyGroup.Key.Id );
		}

		/// <summary>
		/// Обработка добавления объекта в иерархию, если сам объект был подстановлен исправлением на применимость,
		/// а оригинал исправления уже был добавлен в ссылку исправлением на применимость.
		/// </summary>
		private static void RemoveExistingApplicabilitySubstitutes(
			ComplexHierarchyReferenceGateway referenceGateway,
			ReferenceDataCache dataCache,
			HierarchyLinkData newLinkData )
		{
			// Zero means the record substitutes nothing.
			if( newLinkData.SubstitutedLinkId == 0 )
				return;

			var appGateway = dataCache.GetApplicabilityGateway( referenceGateway );

			// Loads the substituted link by id; if it is not found there is nothing to clean up.
			var appliedLinkData = referenceGateway.GetLinks( new List<HierarchyLinkData> { new HierarchyLinkData { Id = newLinkData.SubstitutedLinkId } }, true ).FirstOrDefault();
			if( appliedLinkData == null )
				return;

			// Keeps only applicability objects of the substituted link that lie in the new
			// record's design context. The query is deferred, so it is enumerated once by `Any`
			// and again by `Select`.
			var substitutesInDesignContext = appGateway.GetApplicabilityObjects( new List<Guid> { appliedLinkData.Guid } )
				.Where( dto => dto.DesignContextId == newLinkData.DesignContextId );
			if( !substitutesInDesignContext.Any() )
				return;

			// The matching design-context changes are deleted by their key ids.
			var designContextsGateway = dataCache.GetDesignContextsGateway( referenceGateway, appGateway.ApplicabilityGroup.Key.Id );
			designContextsGateway.DeleteDesignContextChanges(
				substitutesInDesignContext.Select( o => o.Key.Id ).ToList()
			);
		}

		private static void ReplaceOriginalInSubstitutes( ComplexHierarchyReferenceGateway gateway, IEnumerable<HierarchyLinkData> links )
		{
			var substitutedLinks = links.Where( l => l.SubstitutedLinkId > 0 ).ToArray();
			if( substitutedLinks.IsNullOrEmpty() )
				return;

			var designContextsGateway = new DesignContextsGateway( gateway, gateway.MasterGroup.Key.Id );
			foreach( var linkData in substitutedLinks )
			{
				// A link deleted in its design context narrows the original; any other link
				// extends it.
				var conflictWithOriginal = linkData.DeletedInDesignContext
					? ConflictWithOriginal.Narrowing
					: ConflictWithOriginal.Extending;
				designContextsGateway.ReplaceOriginal(
					linkData.SubstitutedLinkId,
					linkData.Id,
					linkData.DesignContextId,
					conflictWithOriginal
				);
			}
		}
	}
}
