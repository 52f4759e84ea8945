/*
 * Moves access-right rows that belong to one reference from old access groups to new ones,
 * following a GUID-to-GUID map. It resolves every GUID in the map to its integer key with one
 * query. It then loads the matching access-right rows of the reference with a second query.
 * Finally it queues one update per affected row and runs them all in a single batch. Both reads
 * happen before any update, so every decision is made from the data as it was at the start.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Меняет в объектах ссылок группы доступа на новые
	/// </summary>
	public class ReplaceReferenceAccessGroupsAction : SetupAction
	{
		private readonly Guid _referenceGUID;
		/// <summary>
		/// Keys are old group GUIDs and values are the new group GUIDs that replace them.
		/// </summary>
		private readonly Dictionary<Guid, Guid> _mapAccessGroups;

		/// <summary>
		/// Создает класс для изменения групп доступа
		/// </summary>
		/// <param name="referenceGUID">GUID ссылки объектов для которых нужно заменить группы доступа</param>
		/// <param name="mapAccessGroups">GUID старых/новых групп доступа</param>
		public ReplaceReferenceAccessGroupsAction(Guid referenceGUID, Dictionary<Guid, Guid> mapAccessGroups)
		{
			_referenceGUID = referenceGUID;
			_mapAccessGroups = mapAccessGroups;
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.CopySettingsAction;

		protected override void Run(DatabaseSession session)
		{
			// Old and new GUIDs are merged into one set, so a GUID that appears on both sides is
			// looked up only once.
			var hashSet = _mapAccessGroups.Keys.ToHashSet();
			hashSet.AddRange(_mapAccessGroups.Values.ToHashSet());

			var accessGroupsMap = GetAccessGroupsMap(session.Database, hashSet);
			var existsAccessGroupsForReferenceTuples = GetExistsAccessGroupsForReference(session.Database);

			var batch = new Batch(session.Database);
			foreach (var item in _mapAccessGroups)
			{
				// A map entry is skipped when either GUID has no access group in the database.
				if (accessGroupsMap.TryGetValue(item.Key, out var groupFromId) &&
					accessGroupsMap.TryGetValue(item.Value, out var groupToId))
				{
					// Rows come from the snapshot read before the loop. With a map A→B and B→C, a
					// row in A ends in B, not C, because the updates are not visible to this
					// lookup. Example: A has key 5 and B has key 9, and the rows are (101,5) and
					// (102,7). Then only row 101 is updated, to group 9.
					var accessRightIds = existsAccessGroupsForReferenceTuples
						.Where(x => x.AccessGroupId == groupFromId)
						.Select(x => x.Id);

					foreach (var accessRightId in accessRightIds)
					{
						batch.AddQuery(BuildChangeAccessGroupQuery(session.Database, accessRightId, groupToId));
					}
				}
			}

			batch.Execute();
		}

		/// <summary>
		/// Returns a dictionary from access group GUID to its primary key, limited to the given
		/// GUIDs. The key comes from field index 0 (Guid) and the value from field index 1 (PK).
		/// </summary>
		private Dictionary<Guid, int> GetAccessGroupsMap(DatabaseGateway database, HashSet<Guid> accessGroups)
		{
			var tableAlias = AliasBuilder.BuildForEnumTable(SystemTables.AccessGroups);
			var naming = database.Naming;
			const int keyFieldIndex = 0;
			const int valueFieldIndex = 1;

			return SelectQueryBuilder.Create(SystemTables.AccessGroups, tableAlias, database)
				.AddField(tableAlias, AccessGroups.Guid)
				.AddField(tableAlias, AccessGroups.PK)
				.WithOneOfTerm(naming.GetFieldName(tableAlias, AccessGroups.Guid), accessGroups)
				.ExecuteDictionary<Guid, int>(keyFieldIndex, valueFieldIndex, true);
		}

		/// <summary>
		/// Returns (row key, access group key) pairs for access rights with AccessTypeID 1 or 2 and
		/// UserID 0. The rows are restricted by an inner join to the ParameterGroups row whose Guid
		/// equals the reference GUID.
		/// </summary>
		private List<(int Id, int AccessGroupId)> GetExistsAccessGroupsForReference(DatabaseGateway database)
		{
			var tableAlias = AliasBuilder.BuildForEnumTable(SystemTables.xAccessRights);
			var secondTableAlias = AliasBuilder.BuildForEnumTable(SystemTables.ParameterGroups);
			var naming = database.Naming;

			var query = SelectQueryBuilder.Create(SystemTables.xAccessRights, tableAlias, database)
				.AddField(tableAlias, xAccessRights.PrimaryKey)
				.AddField(tableAlias, xAccessRights.AccessGroupID)
				.WithOneOfTerm(xAccessRights.AccessTypeID, new[] { 1, 2 })
				.WithTerm(xAccessRights.UserID, OperationType.Equal, 0);

			var joinTerms = query.AddJoin(SystemTables.ParameterGroups, secondTableAlias, JoinType.Inner).On;
			// The join links the right's ObjectID to the parameter group key, so only rights on
			// this reference's object are returned.
			joinTerms.AddTerm(naming.GetFieldName(tableAlias, xAccessRights.ObjectID), OperationType.Equal, naming.GetFieldName(secondTableAlias, ParameterGroups.PK));
			joinTerms.AddTerm(naming.GetFieldName(secondTableAlias, ParameterGroups.Guid), OperationType.Equal, database.Escape(_referenceGUID));

			return query.ExecuteListTuple<int, int>();
		}

		/// <summary>
		/// Builds an update that sets AccessGroupID to newGroupId on the single access-right row
		/// whose primary key is given. Despite its name, the first key parameter is the
		/// access-right row key.
		/// </summary>
		private static UpdateQueryBuilder BuildChangeAccessGroupQuery(DatabaseGateway database, int accessGroupPrimaryKey, int newGroupId)
		{
			var query = UpdateQueryBuilder.Create(SystemTables.xAccessRights, database)
				.WithTerm(xAccessRights.PrimaryKey, OperationType.Equal, accessGroupPrimaryKey);

			query.SetFieldValue(xAccessRights.AccessGroupID, newGroupId);

			return query;
		}
	}
}
