/*
 * Builds the queries that add or remove hyperlink rows for hierarchy link records, across every
 * link group that `groups.GetLinks(mainGroupId)` returns. The single-record `Build` walks those
 * groups itself. Cross-reference groups are fed from `AnyReferenceLink` objects, and other
 * non-desktop groups from integer id lists whose sign marks a root link. The list `Build` first
 * sorts records by link group through `LinksBatchByGroup`. It then hands each group to
 * `MultipleLinkQueriesBuilder` with maps of additions and deletions. The delete overloads load the
 * hierarchy group's parameter tree and ask `LinkQueriesBuilder` to remove the links of whole
 * records. Queries are only appended to the caller's `Batch`; nothing here executes them.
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
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Model;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
	internal static class HierarchyLinkQueriesBuilder
	{
		/// <summary>
		/// When `adding` is true the record is new, so deleted entries are ignored and no access
		/// check is made.
		/// </summary>
		public static void Build( Batch batch, ComplexHierarchyReferenceGateway gateway, bool adding, HierarchyLinkData hierarchyLink, ParameterGroupCollection groups, int mainGroupId )
		{
			var builder = new LinkQueriesBuilder( gateway );

			// Created once per call and reused for the permission checks of every group in the
			// loop.
			var accessGateway = new AccessGateway( gateway.Database, gateway.Session );

			// Проходим по группам, в которые так или иначе входит данный объект
			foreach( ParameterGroup linkGroup in groups.GetLinks( mainGroupId ) )
			{
				// Every group returned as a link of the main group must be of link type; anything
				// else aborts the whole build with an exception.
				if( linkGroup.GroupType != ParameterGroupType.Link )
					throw new InvalidOperationException( "Save links queries build error" );

				// Не включать в сборку запросов те объекты, в которых гиперссылки создаваться не должны
				if( linkGroup.ActivityStatus != GroupActivityStatus.Normal )
					continue;

				// Если включены кросс-справочные ссылки
				if( linkGroup.LinkType == LinkType.AnyReference )
				{
					// A null or empty result for this group key skips the group.
					List<AnyReferenceLink> links = hierarchyLink.GetAnyReferenceLinks( linkGroup.Key.Id );
					if( links.IsNullOrEmpty() )
						continue;

					foreach( AnyReferenceLink link in links )
					{
						// Добавляем запросы для добавления ссылок
						if( link.GroupId == 0 || link.ObjectId == 0 )
							continue;

						// A deleted entry for a record that is still being added has no stored row
						// to remove, so it is dropped.
						if( link.Deleted )
						{
							if( !adding )
								builder.BuildDeleteCrossLinkQueries( batch, linkGroup, link, mainGroupId, hierarchyLink.Id );
						}
						else
						{
							builder.BuildAddCrossLinkQueries( batch, linkGroup, link, mainGroupId, hierarchyLink.Id, adding );
						}
					}

					// Keeps cross-reference groups out of the id-list branch below.
					continue;
				}

				// Добавляем запросы для добавления ссылок
				if( !linkGroup.SupportsDesktop )
				{
					// `Distinct` stops a repeated id from queueing the same insert twice; a null
					// list stays null through `?.` and counts as empty.
					List<int> addedLinks = hierarchyLink.GetLinks( linkGroup.Key.Id )
						?.Distinct()
						.ToList();

					if( !addedLinks.IsNullOrEmpty() )
					{
						// Checked only when editing, when this gateway's hierarchy group is the
						// main group, and when the link group has access enabled. A denial skips
						// the whole group, so its deletions below are not built either.
						if( !adding &&
							gateway.HierarchyGroup.Key.Id == mainGroupId &&
							linkGroup.IsAccessEnabled() &&
							!accessGateway.IsCommandAllowed( AccessCommandId.ObjectCreateHierarchyLink, gateway.HierarchyGroup, hierarchyLink.Id, linkGroup.Key.Id, out _ ) )
						{
							continue;
						}

						foreach( int id in addedLinks.Where( id => id != 0 ) )
						{
							// A negative id marks a root link, as does a group whose master is not
							// the main group; e.g. id -7 gives isRoot true and target 7.
							bool isRoot = linkGroup.MasterGroupId != mainGroupId || id < 0;
							builder.BuildAddLinkQueries( batch, adding, linkGroup, isRoot, hierarchyLink.Id, Math.Abs( id ) );
						}
					}

					// добавляем запросы для удаления ссылок
					if( !adding )
					{
						List<int> deletedLinks = hierarchyLink.GetDeletedLinks( linkGroup.Key.Id );
						if( !deletedLinks.IsNullOrEmpty() )
						{
							// Mirror of the create check, using the delete command; a denial here
							// only drops the deletions.
							if( gateway.HierarchyGroup.Key.Id != mainGroupId ||
								!linkGroup.IsAccessEnabled() ||
								accessGateway.IsCommandAllowed( AccessCommandId.ObjectDeleteHierarchyLink, gateway.HierarchyGroup, hierarchyLink.Id, linkGroup.Key.Id, out _ ) )
							{
								foreach( int id in deletedLinks.Where( id => id != 0 ) )
								{
									bool isRoot = linkGroup.MasterGroupId != mainGroupId || id < 0;
									builder.BuildDeleteLinkQueries( batch, linkGroup, isRoot, hierarchyLink.Id, Math.Abs( id ) );
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Handles many records at once, building link queries once per link group instead of once
		/// per record.
		/// </summary>
		public static void Build( Batch batch,
			ComplexHierarchyReferenceGateway gateway,
			ParameterGroupsGateway groupsGateway,
			bool adding,
			List<HierarchyLinkData> hierarchyLinks,
			ParameterGroup mainGroup,
			ReferenceDataCache dataCache )
		{
			var batchByGroup = LinksBatchByGroup.Create( groupsGateway, mainGroup, hierarchyLinks, dataCache );
			var mainGroupId = mainGroup.Key.Id;
			foreach( var map in batchByGroup.LinksDataMap )
				BuildCore( batch, gateway, adding, mainGroupId, map.Key, map.Value );
		}

		/// <summary>
		/// The map builders split the group's records into additions and deletions; `adding` is
		/// passed on so they can treat new records accordingly.
		/// </summary>
		private static void BuildCore( Batch batch, ComplexHierarchyReferenceGateway gateway, bool adding, int mainGroupId, ParameterGroup linkGroup, List<HierarchyLinkData> hierarchyLinks )
		{
			var builder = new MultipleLinkQueriesBuilder( gateway );
			// Если включены кросс-справочные ссылки
			if( linkGroup.LinkType == LinkType.AnyReference )
			{
				var (linksToAddMap, linksToDeleteMap) = AnyReferenceLinkActionMapBuilder.BuildLinkMaps( linkGroup, adding, hierarchyLinks );

				builder.BuildCrossLinkQueries( linkGroup, batch, adding, mainGroupId, linksToAddMap, linksToDeleteMap );
				return;
			}

			// Добавляем запросы для добавления ссылок
			if( !linkGroup.SupportsDesktop )
			{
				var (linksToAddMap, linksToDeleteMap) = LinkActionMapBuilder.BuildLinkMaps( gateway, mainGroupId, linkGroup, adding, hierarchyLinks );

				builder.BuildLinkQueries( linkGroup, batch, adding, linksToAddMap, linksToDeleteMap );
			}
		}

		/// <summary>
		/// `LinkQueriesBuilder` is given 0 as its fourth argument; the record id and the group tree
		/// decide which links are removed.
		/// </summary>
		public static void BuildDeleteLinksQueries( ComplexHierarchyReferenceGateway gateway, Batch batch, HierarchyLinkData hierarchyLink )
		{
			var groupsGateway = new ParameterGroupsGateway( gateway );
			var groups = groupsGateway
				.GetParameterGroupTree( gateway.HierarchyGroup.Key );
			var builder = new LinkQueriesBuilder( gateway.Database,
				gateway.Session,
				gateway.HierarchyGroup,
				0,
				gateway.EncryptionSupported );
			builder.BuildDeleteLinksQueries( batch, gateway.HierarchyGroup.Key.Id, hierarchyLink.Id, groups, false, true );
		}

		public static void BuildDeleteLinksQueries( ComplexHierarchyReferenceGateway gateway, Batch batch, List<HierarchyLinkData> hierarchyLinks )
		{
			var builder = new LinkQueriesBuilder( gateway, 0 );
			var groupsGateway = new ParameterGroupsGateway( gateway );
			var groups = groupsGateway
				.GetParameterGroupTree( gateway.HierarchyGroup.Key );
			// Only the ids are needed, so all records are removed through a single builder call.
			var hierarchyLinksIds = hierarchyLinks.Select( l => l.Id ).ToArray();
			builder.BuildDeleteLinksQueries( batch, gateway.HierarchyGroup.Key.Id, hierarchyLinksIds, groups, false, true );
		}
	}
}
