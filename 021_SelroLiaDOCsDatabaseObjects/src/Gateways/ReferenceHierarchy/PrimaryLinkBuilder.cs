/*
 * Maintains which hierarchy link of a reference object is its primary one, stored as FirstUse 1 on
 * a row of the gateway's hierarchy table. The public change paths open a DatabaseSession and check
 * edit rights. They then clear FirstUse on the object's other links and set it on the chosen link.
 * When the master group has access enabled, they make the object's AccessId follow the new parent
 * through an access update batch. The single-object path uses plain UPDATE statements, while the
 * multi-object path joins the table to constant (ObjectID, Guid) rows, split by MaxRowsPerInsert.
 * The SetDefaultPrimaryLink overloads first read each object's default link, feed it through the
 * same change path and mark it main in the caller's link lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

using JetBrains.Annotations;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using AccessesLog = SelroLia.DOCs.Data.Logging.AccessesLog;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.Linq;
	using JetBrains.Annotations;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Data.Logging;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.ChangingData;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.Database.Select.Fields;
	using SelroLia.DOCs.Database.Terms;
	using SelroLia.DOCs.DatabaseObjects.Cache;
	using SelroLia.DOCs.DatabaseObjects.Logging;
	using SelroLia.DOCs.ServerResources;

	internal static class PrimaryLinkBuilder {

		#region Loaders

		/// <summary>
		/// Table aliases shared by both BuildSelectAccessQuery overloads: the link row, and the
		/// master-group rows joined as its parent and as its child.
		/// </summary>
		private const string _linkAlias = "link";
		private const string _parentAlias = "parent";
		private const string _childAlias = "child";
		/// <summary>
		/// Session name passed to DatabaseSession by ChangePrimaryLink and ChangePrimaryLinks; it
		/// holds the same string as the child alias.
		/// </summary>
		private const string _firstUseTransaction = _childAlias;

		/// <summary>
		/// Makes the link with mainLinkGuid the object's primary link inside one session and
		/// returns true only when that link's row was set and, with access enabled, the access
		/// check passed; only then is Commit called. When checkAccess is on and the user may not
		/// edit the object, the denial is logged and an AccessDenied fault is thrown.
		/// </summary>
		public static bool ChangePrimaryLink(ComplexHierarchyReferenceGateway gateway, int objectId, Guid mainLinkGuid, bool checkAccess = true) {
			using (var session = new DatabaseSession(gateway.Database, _firstUseTransaction)) {
				if (checkAccess && !gateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectEdit, gateway.MasterGroup.Key.Id, objectId, out var _)) {
					LogChangeReferenceObjectDenied(gateway.Session.UserId, gateway.Session.HostId, gateway.MasterGroup.Key.Guid, objectId);
					string exceptionMessage = string.Format(Strings.Texts.NoRightsToEditObject, objectId, gateway.MasterGroup.Caption);
					throw Fault.Build(FaultType.AccessDenied, exceptionMessage, exceptionMessage);
				}

				// Clearing runs before setting, so that after both steps the chosen link is the
				// object's flagged one; if no row has mainLinkGuid, the other links are still
				// cleared in the open session but no commit follows.
				UnsetFirstUseOnOtherLinks(gateway, objectId, mainLinkGuid);
				bool firstUseChanged = SetFirstUseOnCurrentLink(gateway, objectId, mainLinkGuid);
				// Cleared whether or not a row changed, and before the access check runs.
				AccessCache.Instance.ClearAccessRights();

				if (firstUseChanged) {
					// When access is disabled on the master group, the flag change alone is
					// committed.
					if (gateway.MasterGroup.IsAccessEnabled() && !CheckAccess(gateway, objectId, mainLinkGuid)) {
						// Requested link access denied. We must roll back the transaction.
						return false;
					}
					session.Commit();
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Multi-object form of ChangePrimaryLink: the returned map holds the objects whose new
		/// primary link was applied, and the session is committed only when that map is not empty.
		/// </summary>
		[CanBeNull]
		public static Dictionary<int, HierarchyLinkData> ChangePrimaryLinks(
			ComplexHierarchyReferenceGateway gateway,
			[NotNull] Dictionary<int, HierarchyLinkData> defaultPrimaryLinks,
			bool checkAccess = true) {

			using (var session = new DatabaseSession(gateway.Database, _firstUseTransaction)) {
				var result = ChangePrimaryLinksCore(gateway: gateway,
					defaultPrimaryLinks: defaultPrimaryLinks,
					checkAccess: checkAccess);

				AccessCache.Instance.ClearAccessRights();

				if (result.Count > 0) {
					session.Commit();
				}

				return result;
			}
		}

		/// <summary>
		/// Shared by ChangePrimaryLinks and by two overloads of SetDefaultPrimaryLink; it opens no
		/// session of its own and never calls Commit, so committing is left to the caller.
		/// </summary>
		private static Dictionary<int, HierarchyLinkData> ChangePrimaryLinksCore(
			ComplexHierarchyReferenceGateway gateway,
			[NotNull] Dictionary<int, HierarchyLinkData> defaultPrimaryLinks,
			bool checkAccess = true) {
			// Objects mapped to null, such as those for which the collection overload of
			// SetDefaultPrimaryLink found no link, are dropped into a new dictionary; the caller's
			// dictionary is not modified.
			if (defaultPrimaryLinks.Values.Any(v => v is null)) {
				defaultPrimaryLinks = defaultPrimaryLinks
					.Where(p => p.Value != null)
					.ToDictionary(p => p.Key, p => p.Value);
			}

			if (defaultPrimaryLinks.Count == 0) {
				return new Dictionary<int, HierarchyLinkData>();
			}

			Dictionary<int, HierarchyLinkData> changedLinks = null;
			if (checkAccess) {
				// Every object is checked before any write, so a single denied object throws and
				// nothing is updated.
				foreach (int objectId in defaultPrimaryLinks.Keys) {
					if (!gateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectEdit, gateway.MasterGroup.Key.Id, objectId, out _)) {
						LogChangeReferenceObjectDenied(gateway.Session.UserId, gateway.Session.HostId, gateway.MasterGroup.Key.Guid, objectId);
						string exceptionMessage = string.Format(Strings.Texts.NoRightsToEditObject, objectId, gateway.MasterGroup.Caption);
						throw Fault.Build(FaultType.AccessDenied, exceptionMessage, exceptionMessage);
					}
				}
			}

			// Clear pass: FirstUse 0 on each listed object's links whose Guid differs from the
			// chosen one.
			UnsetFirstUseOnOtherLinks(gateway, defaultPrimaryLinks);
			var firstUseChanged = SetFirstUseOnCurrentLink(gateway, defaultPrimaryLinks);
			// Only the summed row count of the set pass is tested. For example, with links for
			// objects 5 and 6 where only 5's row matches, the count is 1, and with access disabled
			// both objects are reported. With a count of 0 the result is empty even if the clear
			// pass changed rows.
			if (firstUseChanged) {
				if (gateway.MasterGroup.IsAccessEnabled()) {
					changedLinks = CheckAccess(gateway, defaultPrimaryLinks);
				} else {
					changedLinks = defaultPrimaryLinks;
				}
			}

			return changedLinks ?? new Dictionary<int, HierarchyLinkData>();
		}

		/// <summary>
		/// Single-object clear: sets FirstUse 0 on every row of the object whose Guid is not
		/// mainLinkGuid, with no design-context filter, so rows in any design context are cleared.
		/// </summary>
		private static void UnsetFirstUseOnOtherLinks(ComplexHierarchyReferenceGateway gateway, int objectId, Guid mainLinkGuid) {
			var updateQuery = UpdateQueryBuilder.Create(table: gateway.HierarchyGroup, database: gateway.Database);
			updateQuery
				.SetQueryName("42724113-9560-4034-AE03-0DDAB9A14FA7")
				.SetFieldValue(SystemFields.FirstUse, 0)
				.WithTerm(SystemFields.ObjectID, OperationType.Equal, objectId)
				.WithTerm(SystemFields.Guid, OperationType.NotEqual, updateQuery.Escape(mainLinkGuid))
				.ExecuteNonQuery();
		}

		/// <summary>
		/// Returns the total rows updated. The whole map goes into one statement when its count is
		/// within Database.Features.MaxRowsPerInsert. Otherwise SplitBySegments cuts it by that
		/// limit and each segment runs as its own batch; for example, 2500 links with a limit of
		/// 1000 fail the first test and their segment counts are added.
		/// </summary>
		[MustUseReturnValue]
		private static int WriteFirstUseOnCurrentLink(ComplexHierarchyReferenceGateway gateway, Dictionary<int, HierarchyLinkData> defaultPrimaryLinks, int firstUseValue) {

			var database = gateway.Database;
			var hierarchyGroup = gateway.HierarchyGroup;
			if (gateway.Database.Features.MaxRowsPerInsert >= defaultPrimaryLinks.Count) {
				return WriteFirstUseOnCurrentLinkCore(database, hierarchyGroup, defaultPrimaryLinks, firstUseValue);
			}

			int rowsUpdated = 0;
			foreach (var linkSegment in defaultPrimaryLinks.SplitBySegments(gateway.Database.Features.MaxRowsPerInsert)) {
				rowsUpdated += WriteFirstUseOnCurrentLinkCore(database, hierarchyGroup, linkSegment, firstUseValue);
			}

			return rowsUpdated;
		}

		/// <summary>
		/// Builds one batch: a lock-timeout statement with the value 2000, then an UPDATE of the
		/// hierarchy table inner-joined to a constant row set holding one (ObjectID, Guid) pair per
		/// link. With firstUseValue 1 the join matches the row whose Guid equals the pair's Guid,
		/// so the chosen link is set. With 0 it matches the rows whose Guid differs, clearing the
		/// object's other links. The batch runs through ServerRequest.Execute with the database's
		/// retry handler, and its result is returned as the row count.
		/// </summary>
		[MustUseReturnValue]
		private static int WriteFirstUseOnCurrentLinkCore(
			[NotNull] DatabaseGateway database,
			[NotNull] ParameterGroup hierarchyGroup,
			[NotNull] IReadOnlyCollection<KeyValuePair<int, HierarchyLinkData>> defaultPrimaryLinks,
			int firstUseValue) {

			var updateBatch = new Batch(database);
			updateBatch.TryAddQuery(ServerRequestHelper.CreateSetLockTimeoutQuery(database, 2000));

			// Design contexts narrow only the set pass: each constant row carries DesignContextId
			// 0 and the join requires equality, so only rows in context 0 receive FirstUse 1. The
			// clear pass ignores contexts.
			bool updateSearchStructure = hierarchyGroup.SupportsDesignContexts && firstUseValue != 0;

			var updateQuery =
				UpdateQueryBuilder.Create(table: hierarchyGroup, database: database)
				.SetQueryName("8B910077-90D0-42E0-8EF3-C698727E575C")
				.WithContext();
			string tableAlias = updateQuery.Alias(hierarchyGroup);
			// The constant set is addressed as a joined table under this name; for example, an
			// alias t gives u_t.
			string valuesName = "u_" + tableAlias;
			string escapedValuesName = updateQuery.Field(valuesName);

			updateQuery.TableAlias = updateQuery.Field(tableAlias);
			updateQuery.FromTable = updateQuery.Table(hierarchyGroup, tableAlias);
			updateQuery.SetFieldValue(SystemFields.FirstUse, firstUseValue);

			// The same operator is used for the Guid and DesignContextId terms, while ObjectID is
			// compared for equality in both passes.
			var firstUseOperation = firstUseValue == 0 ? OperationType.NotEqual : OperationType.Equal;
			// Prepare a pretty tricky 'FROM' part on the query
			var firstUseJoin = updateQuery.AddJoin(escapedValuesName, JoinType.Inner);
			firstUseJoin.On.AddTermEquals(tableAlias, SystemFields.ObjectID, valuesName, SystemFields.ObjectID);
			firstUseJoin.On.AddTerm(tableAlias, SystemFields.Guid, firstUseOperation, valuesName, SystemFields.Guid);
			if (updateSearchStructure) {
				firstUseJoin.On.AddTerm(tableAlias, SystemFields.DesignContextId, firstUseOperation, valuesName, SystemFields.DesignContextId);
			}

			var constantSelectQuery = firstUseJoin.SelectValues =
				ConstantSelectQueryBuilder.Create(escapedValuesName, database, valuesCapacity: defaultPrimaryLinks.Count);
			constantSelectQuery.All = true;

			// Both columns are projected from the same collection, so the ObjectID and Guid values
			// pair up row by row.
			var idArray = defaultPrimaryLinks.Select(p => p.Key);
			constantSelectQuery.SetFieldValues(SystemFields.ObjectID, idArray);

			var guidArray = defaultPrimaryLinks.Select(p => database.Escape(p.Value.Guid));
			constantSelectQuery.SetFieldValues(SystemFields.Guid, guidArray);

			if (updateSearchStructure) {
				// Fills DesignContextId with 0 for all Count rows.
				constantSelectQuery.SetFieldOneValues(SystemFields.DesignContextId, 0, defaultPrimaryLinks.Count);
			}

			updateBatch.AddQuery(updateQuery);

			return ServerRequest.Execute(() => updateBatch.Execute(), RequestHandler.Retry(database));
		}

		/// <summary>
		/// Multi-object clear pass: runs the shared join update with FirstUse 0 and discards the
		/// row count.
		/// </summary>
		private static void UnsetFirstUseOnOtherLinks(ComplexHierarchyReferenceGateway gateway, Dictionary<int, HierarchyLinkData> defaultPrimaryLinks) {
			WriteFirstUseOnCurrentLink(gateway, defaultPrimaryLinks, firstUseValue: 0);
		}

		/// <summary>
		/// Single-object set pass: sets FirstUse 1 on the row with the object's id and
		/// mainLinkGuid, restricted to DesignContextId 0 when the hierarchy group supports design
		/// contexts. Returns true when at least one row changed.
		/// </summary>
		[MustUseReturnValue]
		private static bool SetFirstUseOnCurrentLink(ComplexHierarchyReferenceGateway gateway, int objectId, Guid mainLinkGuid) {
			var updateQuery = UpdateQueryBuilder.Create(table: gateway.HierarchyGroup, database: gateway.Database);
			return updateQuery
				.SetFieldValue(SystemFields.FirstUse, 1)
				.WithTerm(SystemFields.ObjectID, OperationType.Equal, objectId)
				.WithTermIf(gateway.HierarchyGroup.SupportsDesignContexts, SystemFields.DesignContextId, OperationType.Equal, 0)
				.WithTerm(SystemFields.Guid, OperationType.Equal, updateQuery.Escape(mainLinkGuid))
				.ExecuteNonQuery() > 0;
		}

		/// <summary>
		/// Multi-object set pass; returns true when the row count summed over all segments is
		/// positive.
		/// </summary>
		[MustUseReturnValue]
		private static bool SetFirstUseOnCurrentLink(ComplexHierarchyReferenceGateway gateway, Dictionary<int, HierarchyLinkData> defaultPrimaryLinks) {
			return WriteFirstUseOnCurrentLink(gateway, defaultPrimaryLinks, firstUseValue: 1) > 0;
		}

		/// <summary>
		/// Reads at most one row: the AccessId of the link's parent object (column 0) and of the
		/// child object (column 1). It joins the link row to the master group twice, the parent on
		/// the link's ParentId and the child on the link's ObjectID. Only the link with
		/// mainLinkGuid belonging to objectId matches.
		/// </summary>
		[NotNull, MustUseReturnValue]
		private static SelectQueryBuilder BuildSelectAccessQuery(ComplexHierarchyReferenceGateway gateway, int objectId, Guid mainLinkGuid) {
			var selectQuery = SelectQueryBuilder.Create(gateway.HierarchyGroup, _linkAlias, gateway.Database);
			selectQuery
				.SetQueryName("11132DCB-BAE4-45E6-A5FE-06CBA174F73B")
				.SetTop(1)
				.AddField(_parentAlias, SystemFields.AccessId)
				.AddField(_childAlias, SystemFields.AccessId)
				.WithTerm(_linkAlias, SystemFields.Guid, OperationType.Equal, selectQuery.Escape(mainLinkGuid))
				.WithTerm(_childAlias, SystemFields.ObjectID, OperationType.Equal, objectId);

			selectQuery.EncryptionSupported = gateway.EncryptionSupported;
			selectQuery.AddJoin(gateway.MasterGroup, _parentAlias, JoinType.Inner)
				.On.AddTermEquals(_parentAlias, SystemFields.ObjectID, _linkAlias, SystemFields.ParentId);
			selectQuery.AddJoin(gateway.MasterGroup, _childAlias, JoinType.Inner)
				.On.AddTermEquals(_childAlias, SystemFields.ObjectID, _linkAlias, SystemFields.ObjectID);

			return selectQuery;
		}

		/// <summary>
		/// Multi-object form: distinct rows of parent AccessId (0), child AccessId (1) and child
		/// ObjectID (2), limited by an inner join to constant rows d holding each requested
		/// (ObjectID, Guid) pair, so only the chosen link of each object is read.
		/// </summary>
		[NotNull, MustUseReturnValue]
		private static SelectQueryBuilder BuildSelectAccessQuery(
			[NotNull] ComplexHierarchyReferenceGateway gateway,
			[NotNull] Dictionary<int, HierarchyLinkData> defaultPrimaryLinks) {

			var database = gateway.Database;
			SelectQueryBuilder query = SelectQueryBuilder.Create(table: gateway.HierarchyGroup, _linkAlias, database)
				.SetQueryName("3E3C5B95-8BD9-4980-99C9-BA9518C2648B")
				.Distinct()
				.AddField(_parentAlias, SystemFields.AccessId)
				.AddField(_childAlias, SystemFields.AccessId)
				.AddField(_childAlias, SystemFields.ObjectID);

			query.EncryptionSupported = gateway.EncryptionSupported;

			query.AddJoin(gateway.MasterGroup, _parentAlias, JoinType.Inner)
				.On.AddTermEquals(_parentAlias, SystemFields.ObjectID, _linkAlias, SystemFields.ParentId);
			query.AddJoin(gateway.MasterGroup, _childAlias, JoinType.Inner)
				.On.AddTermEquals(_childAlias, SystemFields.ObjectID, _linkAlias, SystemFields.ObjectID);

			var constSelect = ConstantSelectQueryBuilder.Create("d", database, defaultPrimaryLinks.Count);
			// Each pair adds one constant row; Value.Guid is read here, so the map must hold no
			// null values, as ChangePrimaryLinksCore ensures.
			foreach (var pair in defaultPrimaryLinks) {
				int objectId = pair.Key;
				Guid linkGuid = pair.Value.Guid;
				constSelect.SetFieldValue(SystemFields.ObjectID, objectId);
				constSelect.SetFieldValue(SystemFields.Guid, database.Escape(linkGuid));
			}

			var constSelectJoin = query.AddJoinQuery(constSelect, "d", JoinType.Inner);
			constSelectJoin.On.AddTerm(_childAlias, SystemFields.ObjectID, OperationType.Equal, "d", SystemFields.ObjectID);
			constSelectJoin.On.AddTerm(_linkAlias, SystemFields.Guid, OperationType.Equal, "d", SystemFields.Guid);

			return query;
		}

		/// <summary>
		/// Make sure requested primary link is accessible from the object by access rights
		/// </summary>
		[MustUseReturnValue]
		private static bool CheckAccess(ComplexHierarchyReferenceGateway gateway, int objectId, Guid mainLinkGuid) {
			SelectQueryBuilder selectQuery = BuildSelectAccessQuery(gateway, objectId, mainLinkGuid);

			(int parentId, int childId) = selectQuery
				.ExecuteTuple<int, int>(false, 0, 1, -1, -1);
			// -1 is passed as the default for both columns, and a parentId of -1 is taken as no
			// matching link row, which refuses the change.
			if (parentId == -1) {
				return false;
			}

			// No access rewrite is needed when the child's AccessId is its own object id or
			// already equals the parent's. Otherwise the object's access is rebuilt from the
			// parent's, and zero updated rows refuse the change. Example: object 7 with child
			// AccessId 7 passes at once; with child AccessId 4 and parent AccessId 3, the batch
			// for 7, 4, 3 must update a row.
			if (childId != objectId && childId != parentId &&
				AccessGatewayQueries.BuildAccessObjectUpdateBatch(gateway.AccessGateway, gateway.MasterGroup, gateway.HierarchyGroup, objectId, childId, parentId).Execute() < 1) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Make sure requested primary links are accessible from the object by access rights
		/// </summary>
		[NotNull, MustUseReturnValue]
		private static Dictionary<int, HierarchyLinkData> CheckAccess(ComplexHierarchyReferenceGateway complexHierarchyGateway, [NotNull] Dictionary<int, HierarchyLinkData> defaultPrimaryLinks) {
			var result = new Dictionary<int, HierarchyLinkData>(defaultPrimaryLinks.Count);
			SelectQueryBuilder selectQuery = BuildSelectAccessQuery(complexHierarchyGateway, defaultPrimaryLinks);

			// Update batches are collected while reading and run only after the reader and its
			// session are disposed.
			var updateBatches = new List<(Batch batch, int objectId, HierarchyLinkData link)>(defaultPrimaryLinks.Count);

			using (new DatabaseSession(complexHierarchyGateway.Database)) { // Postgre needs a transaction for reading BLOBs.
				using (var reader = selectQuery.ExecuteReader())  {
					while (reader.Read()) {
						// Columns follow BuildSelectAccessQuery: 2 is the child ObjectID, 1 the
						// child AccessId and 0 the parent AccessId, so here parentId holds the
						// child's AccessId and objectId the parent's.
						int childId = reader.GetInt32(2);
						// Rows for objects not in the map are ignored, and objects with no row
						// never enter the result.
						if (defaultPrimaryLinks.TryGetValue(childId, out var link)) {
							int parentId = reader.GetInt32(1);
							int objectId = reader.GetInt32(0);

							// Same test as the single-object CheckAccess. For example, row (3, 7,
							// 7) reports object 7 directly, while row (3, 5, 7) queues a batch for
							// 7, 5, 3.
							if (parentId == childId || parentId == objectId) {
								result[childId] = link;
								continue;
							}

							var updateBatch = AccessGatewayQueries.BuildAccessObjectUpdateBatch(complexHierarchyGateway.AccessGateway, complexHierarchyGateway.MasterGroup, complexHierarchyGateway.HierarchyGroup, childId, parentId, objectId);
							// Database is set on each batch here, because the batch is executed
							// later, outside the reading session.
							updateBatch.Database = complexHierarchyGateway.Database;

							updateBatches.Add((updateBatch, childId, link));
						}
					}
				}
			}

			// Objects needing no access rewrite, and those whose access update touched at least
			// one row, are reported as changed.
			// The caller commits only if this map is not empty.
			foreach (var (batch, childId, link) in updateBatches) {
				if (batch.Execute() > 0) {
					result[childId] = link;
				}
			}

			return result;
		}

		[MustUseReturnValue]
		public static bool SetDefaultPrimaryLink(ComplexHierarchyReferenceGateway gateway, int objectId, List<HierarchyLinkData> links, bool checkAccess = true) {
			using (gateway.Database.CreateSession()) {
				SelectQueryBuilder query = BuildSelectDefaultPrimaryLinkQuery(gateway)
					.WithTerm(SystemFields.ObjectID, OperationType.Equal, objectId)
					.First();

				HierarchyLinkData defaultPrimaryLink = null;

				using (DbDataReader reader = query.ExecuteReader()) {
					if (reader.Read()) {
						defaultPrimaryLink = LinksReader.CreateLink(gateway, reader);
					}
				}

				if (defaultPrimaryLink != null && ChangePrimaryLink(gateway, objectId, defaultPrimaryLink.Guid, checkAccess)) {
					UpdateLinksOnChangePrimaryLink(defaultPrimaryLink, links);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Calls ChangePrimaryLinksCore directly rather than ChangePrimaryLinks, so no session is
		/// opened and nothing is committed here. It updates each changed object's list in
		/// objectIdMap and clears cached access rights at the end.
		/// </summary>
		public static void SetDefaultPrimaryLink(ComplexHierarchyReferenceGateway gateway, Dictionary<int, List<HierarchyLinkData>> objectIdMap, bool checkAccess = true) {
			if (objectIdMap.Count == 0) {
				return;
			}

			var defaultPrimaryLinks = ReadDefaultPrimaryLinks(gateway, objectIdMap);

			foreach (var pair in ChangePrimaryLinksCore(gateway, defaultPrimaryLinks, checkAccess)) {
				int objectId = pair.Key;
				HierarchyLinkData newLink = pair.Value;
				var links = objectIdMap[objectId];
				UpdateLinksOnChangePrimaryLink(newLink, links);
			}

			AccessCache.Instance.ClearAccessRights();
		}

		/// <summary>
		/// Reads all links of the given objects in Id order and keeps the first one seen for each
		/// object, then runs the core change inside a plain session. Changed objects get the link
		/// marked main in ComplexHierarchyLinks, which is created when null.
		/// </summary>
		public static void SetDefaultPrimaryLink(ComplexHierarchyReferenceGateway gateway, ICollection<ReferenceDataObject> dataObjects, bool checkAccess = true) {
			if (dataObjects.Count == 0) {
				return;
			}

			// Every object starts mapped to null, and ToDictionary throws on two objects with the
			// same Id. Objects still null after reading are dropped by ChangePrimaryLinksCore.
			var defaultPrimaryLinks = dataObjects.ToDictionary(
				obj => obj.Key.Id,
				_ => (HierarchyLinkData)null);

			using (gateway.Database.CreateSession()) {
				SelectQueryBuilder query = BuildSelectDefaultPrimaryLinkQuery(gateway)
					.WithOneOfTerm(SystemFields.ObjectID, defaultPrimaryLinks.Keys);

				using (DbDataReader reader = query.ExecuteReader())  {
					while (reader.Read()) {
						// A row that yields no link aborts the whole call with
						// InvalidOperationException.
						var link = LinksReader.CreateLink(gateway, reader)
						           ?? throw new InvalidOperationException(nameof(LinksReader.CreateLink));

						// Only the first row for an object fills its slot; later rows for it, and
						// rows for ids not in the map, are skipped.
						if (defaultPrimaryLinks.TryGetValue(link.ObjectId, out var defaultPrimaryLink) && defaultPrimaryLink == null) {
							defaultPrimaryLinks[link.ObjectId] = link;
						}
					}
				}

				var changedLinks = ChangePrimaryLinksCore(gateway, defaultPrimaryLinks, checkAccess);
				foreach (ReferenceDataObject obj in dataObjects) {
					if (changedLinks.TryGetValue(obj.Key.Id, out var newLink)) {
						var links = obj.ComplexHierarchyLinks ??= new List<HierarchyLinkData>();
						UpdateLinksOnChangePrimaryLink(newLink, links);
					}
				}
			}
		}

		/// <summary>
		/// Marks link as main and merges it into links by Guid: it is appended when absent,
		/// otherwise the existing entry is flagged instead of being replaced. Other entries' IsMain
		/// values are left as they are.
		/// </summary>
		private static void UpdateLinksOnChangePrimaryLink(HierarchyLinkData link, List<HierarchyLinkData> links) {
			link.IsMain = true;

			if (links == null) {
				return;
			}

			int index = links.FindIndex(l => l.Guid == link.Guid);
			if (index < 0) {
				links.Add(link);
			} else {
				links[index].IsMain = true;
			}
		}

		/// <returns> Read links from the database is hierarchy references is exist. </returns>
		[NotNull, MustUseReturnValue]
		private static Dictionary<int, HierarchyLinkData> ReadDefaultPrimaryLinks(ComplexHierarchyReferenceGateway gateway, [NotNull] Dictionary<int, List<HierarchyLinkData>> objectIdMap) {
			// Ordered by ObjectID, then FirstUse descending, so an object's currently primary link
			// is read before its other links.
			SelectQueryBuilder query =
				BuildSelectDefaultPrimaryLinkQuery(gateway)
					.WithOneOfTerm(SystemFields.ObjectID, objectIdMap.Keys)
					.WithFirstUseDescOrder();

			var defaultPrimaryLinks = new Dictionary<int, HierarchyLinkData>(objectIdMap.Count);
			using (new DatabaseSession(gateway.Database)) { // Postgre needs a transaction for reading BLOBs.
				using (var reader = query.ExecuteReader()) {
					// The code treats a negative index as a column the query lacks; EndDate and
					// DesignContextId are then read as no end date and context 0.
					int parentIndex = reader.GetFieldIndex(SystemFields.ObjectID);
					int endDateIndex = reader.GetFieldIndex(SystemFields.EndDate);
					int designContextIdIndex = reader.GetFieldIndex(SystemFields.DesignContextId);

					bool endDateExist = endDateIndex >= 0;
					bool designContextIdExist = designContextIdIndex >= 0;

					HierarchyLinkData nonMainLink = null;

					while (reader.Read()) {
						int childId = reader.GetInt32(parentIndex);
						DateTime endDate = endDateExist && !reader.IsDBNull(endDateIndex) ? reader.GetDateTime(endDateIndex) : DateTime.MinValue;
						int designContextId = designContextIdExist && !reader.IsDBNull(designContextIdIndex) ? reader.GetInt32(designContextIdIndex) : 0;

						// An object keeps the first qualifying row: one with no end date (null or
						// MinValue) or an end date not before now. Rows in context 0 become the
						// object's link, while the first row seen in another context is only held
						// as a fallback.
						if (!defaultPrimaryLinks.ContainsKey(childId) && (endDate <= DateTime.MinValue || endDate >= DateTime.Now)) {
							var link = LinksReader.CreateLink(gateway, reader);
							if (designContextId == 0) {
								defaultPrimaryLinks.Add(childId, link);
							} else if (nonMainLink == null) {
								nonMainLink = link;
							}
						}
					}

					// The fallback applies only when no object got a context-0 link, and then for
					// that one link alone. Example: object 5 with rows (FirstUse 1, context 3)
					// then (FirstUse 0, context 0) yields the second row; the first is held only
					// as the fallback.
					if (defaultPrimaryLinks.Count == 0 && nonMainLink != null) {
						defaultPrimaryLinks.Add(nonMainLink.ObjectId, nonMainLink);
					}
				}
			}

			return defaultPrimaryLinks;
		}

		/// <summary>
		/// Replaces the Id ordering set by BuildSelectDefaultPrimaryLinkQuery with ObjectID, then
		/// FirstUse descending, matching fields by bare column name. If either field is not among
		/// the selected fields, the query keeps its previous order.
		/// </summary>
		private static SelectQueryBuilder WithFirstUseDescOrder(this SelectQueryBuilder query) {
			string objectIdFieldName = query.Field(SystemFieldNames.GetName(SystemFields.ObjectID)).ExtractFieldNameOnly();
			QueryField objectIdField = query.Fields.FirstOrDefault(field => field.NameOnly == objectIdFieldName);
			string firstUseFieldName = query.Field(SystemFieldNames.GetName(SystemFields.FirstUse)).ExtractFieldNameOnly();
			QueryField firstUseField = query.Fields.FirstOrDefault(field => field.NameOnly == firstUseFieldName);

			if (objectIdField != null && firstUseField != null) {
				query.ClearOrders().AddOrder(objectIdField.Name)
					.AddOrder(firstUseField.Name, SortOrder.Descending);
			}

			return query;
		}

		/// <summary>
		/// Base query for reading links. Each default system field is selected directly when the
		/// master table has it and substituted otherwise. Nomenclature, link, revision,
		/// activity-date and design-context fields are then added, the gateway's extra filter terms
		/// appended, and rows ordered by Id.
		/// </summary>
		private static SelectQueryBuilder BuildSelectDefaultPrimaryLinkQuery(ComplexHierarchyReferenceGateway gateway) {
			SelectQueryBuilder query = SelectQueryBuilder.Create(gateway.HierarchyGroup, gateway.Database)
				.SetQueryName("1A940A11-9F40-43B8-9D82-17558E9EB938");

			query.EncryptionSupported = gateway.EncryptionSupported;

			DatabaseGateway database = gateway.Database;
			ParameterGroup masterGroup = gateway.MasterGroup;

			string tableName = masterGroup.TableName;

			foreach (SystemFields field in ComplexHierarchyReferenceGateway.DefaultSystemFields) {
				if (ParametersBuilder.SystemFieldExists(database, tableName, field)) {
					query.AddField(field);
				} else {
					ParametersBuilder.AddSystemFieldSubstitute(masterGroup, query, field, false);
				}
			}

			ParametersBuilder.AddNomenclatureSystemFields(gateway, query, false);
			ParametersBuilder.AddComplexHierarchyLinkSystemFields(gateway, query, false);
			ParametersBuilder.AddRevisionsSystemFields(gateway, query, false);
			ParametersBuilder.AddActivityDatesSystemFields(gateway, query, false);
			ParametersBuilder.AddDesignContextSystemFields(gateway, query, false);
			gateway.AddAdditionalTerms(query.Where, string.Empty);
			query.AddOrder(SystemFields.Id);
			return query;
		}

		/// <summary>Проверяет, существует ли первичная связь.</summary>
		public static bool PrimaryLinkExists(ComplexHierarchyReferenceGateway gateway, int objectId) {
			// The set holds at most the requested id, and an empty set yields 0, so the result is
			// true only when that id is positive and has a row with FirstUse 1.
			return PrimaryLinkExists(gateway, new[] { objectId }).FirstOrDefault() > 0;
		}

		/// <returns>Returns set of object Ids with primary link from the collection.</returns>
		[NotNull]
		[MustUseReturnValue]
		public static HashSet<int> PrimaryLinkExists([NotNull]ComplexHierarchyReferenceGateway gateway, [NotNull, ItemNotNull]ICollection<int> objectIds) {
			// Selects the ObjectID of rows with FirstUse 1 among objectIds, with the gateway's
			// extra terms; an id with several such rows appears once in the set.
			SelectQueryBuilder query = SelectQueryBuilder.Create(gateway.HierarchyGroup, gateway.Database)
				.SetQueryName("6BEA8D89-940E-4FFD-A084-C3BDD60C77D9")
				.AddField(SystemFields.ObjectID)
				.WithOneOfTerm(SystemFields.ObjectID, objectIds)
				.WithTerm(SystemFields.FirstUse, OperationType.Equal, 1);
			query.EncryptionSupported = gateway.EncryptionSupported;
			gateway.AddAdditionalTerms(query.Where, string.Empty);

			return query.ExecuteHashSet<int>();
		}

		/// <summary>
		/// Records a ChangeReferenceObjectDenied access-log event for the user, host, master group
		/// Guid and object; it is called just before the AccessDenied fault is thrown.
		/// </summary>
		private static void LogChangeReferenceObjectDenied(int userId, int hostId, Guid groupId, int objectId) {
			WriteToLog(new AccessesLogRecord(AccessesLog.AccessesLogEventType.ChangeReferenceObjectDenied, userId, hostId, groupId, objectId));
		}

		/// <summary>Записать в лог указанное событие.</summary>
		private static void WriteToLog(AccessesLogRecord logRecord) {
			// A new writer is created for each record.
			WriterAccessesLogRecord writer = new();
			writer.WriteLogRecord(logRecord);
		}
		#endregion
	}
}
