/*
 * Loads lightweight reference, object and link records by building SelectQueryBuilder queries and
 * reading each row by column position into SimpleReference, SimpleObject or SimpleLink instances.
 * Each loader opens a DatabaseSession around its work, and most name it after the method, the UTC
 * time and the managed thread id. The two object loaders first fetch the parameter group and then
 * share CreateQueryForSimpleObjects. The link loaders either take a caller-built query that has no
 * fields yet, or build their own over a link group or the cross-links table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public static class ReferenceSimpleObjectsLoader
	{
		/// <summary>
		/// Callers pass queries that already hold only terms. The link loaders append their own
		/// fields and read rows by ordinal, so any field added beforehand would shift those
		/// ordinals.
		/// </summary>
		private const string _shouldNoFieldsError = "Database query should not contain data fields";
		/// <summary>
		/// Operator strings are computed once and reused in every term below.
		/// </summary>
		private static readonly string _equal = OperationType.Equal.GetOperation();
		private static readonly string _notEqual = OperationType.NotEqual.GetOperation();

		/// <summary>
		/// Returns reference-type parameter groups keyed by PK. With no IDs, every reference group
		/// is loaded; with a null database, the dictionary is empty.
		/// </summary>
		public static Dictionary<int, SimpleReference> LoadSimpleReferences(DatabaseGateway database,
			params int[] referenceIDs)
		{
			var result = new Dictionary<int, SimpleReference>();

			if (database == null)
				return result;

			var commandName = $"{nameof(LoadSimpleReferences)} ( {DateTime.UtcNow}, {Environment.CurrentManagedThreadId} )";

			using (new DatabaseSession(database, commandName))
			{
				var select = SelectQueryBuilder.Create(SystemTables.ParameterGroups, database)
					.AddField(Fields.ParameterGroups.PK)
					.AddField(Fields.ParameterGroups.TableName)
					.AddField(Fields.ParameterGroups.Caption)
					.WithTerm(Fields.ParameterGroups.Type, _equal, (int)ParameterGroupType.Reference);

				// Если выборка заполнена то выбираем только по ID
				if (referenceIDs.Length > 0)
				{
					// Duplicates are dropped before building the term, so IDs [5, 5, 9] filter on
					// [5, 9].
					var distinct = referenceIDs.Distinct().ToList();
					
					select.Where.AddOneOfTerm(Fields.ParameterGroups.PK, distinct);
				}

				using (var reader = select.ExecuteReader())
				{
					while (reader.Read())
					{
						// Ordinals 0 to 2 follow the AddField order above: PK, TableName, Caption.
						var reference = new SimpleReference
						{
							PK = reader.GetInt32(0),
							TableName = reader.GetString(1),
							Caption = reader.GetString(2),
						};

						// Indexer assignment, not Add, so a repeated PK overwrites instead of
						// throwing.
						result[reference.PK] = reference;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns objects of one reference keyed by object id. The result is empty for a null
		/// database, a referenceID of 0 or an unknown group. objectIDs must not be null because its
		/// Count is read, and an empty collection loads every object.
		/// </summary>
		public static Dictionary<int, SimpleObject> LoadSimpleObjects(DatabaseGateway database, int clientViewID, int referenceID, IReadOnlyCollection<int> objectIDs)
		{
			var result = new Dictionary<int, SimpleObject>();

			if (database == null || referenceID == 0)
				return result;

			var commandName = $"{nameof(LoadSimpleObjects)} ( {DateTime.UtcNow}, {Environment.CurrentManagedThreadId} )";
			using (new DatabaseSession(database, commandName))
			{
				var gateway = new ParameterGroupsGateway(database, null);
				var group = gateway.GetParameterGroup(referenceID, true, true, true);
				// Returning inside the using block still disposes the session.
				if (group == null)
					return result;

				var select = CreateQueryForSimpleObjects(database, group, objectIDs);

				// Only this loader adds the desktop terms, built from the group's desktop and
				// recycle-bin flags and clientViewID. The logging variant reads the same query
				// without them.
				ReferenceTermsBuilder.AddDesktopTerms(string.Empty, select.Where,
					group.SupportsDesktop, group.SupportsRecycleBin, clientViewID, null, false);

				using (var reader = select.ExecuteReader())
				{
					while (reader.Read())
					{
						var obj = new SimpleObject
						{
							ReferenceID = referenceID,
							s_ObjectID = reader.GetInt32(0),
							s_Guid = reader.GetGuid(1),
							Name = ValuesHelper.GetStringValue(reader.GetValue(2)),
						};

						result[obj.s_ObjectID] = obj;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Runs the same query as LoadSimpleObjects without desktop terms. Rows are kept in reader
		/// order in a list, so nothing is merged by id.
		/// </summary>
		public static List<SimpleObject> LoadSimpleObjectsForLogging(DatabaseGateway database, int referenceID, HashSet<int> objectIDs)
		{
			var result = new List<SimpleObject>(1);

			if (database == null || referenceID == 0)
				return result;

			var commandName = $"{nameof(LoadSimpleObjectsForLogging)} ( {DateTime.UtcNow}, {Environment.CurrentManagedThreadId} )";
			using (new DatabaseSession(database, commandName))
			{
				var gateway = new ParameterGroupsGateway(database, null);
				var group = gateway.GetParameterGroup(referenceID, true, true, true);
				if (group == null)
					return result;

				var select = CreateQueryForSimpleObjects(database, group, objectIDs);

				using (var reader = select.ExecuteReader())
				{
					while (reader.Read())
					{
						var obj = new SimpleObject
						{
							ReferenceID = referenceID,
							s_ObjectID = reader.GetInt32(0),
							s_Guid = reader.GetGuid(1),
							Name = ValuesHelper.GetStringValue(reader.GetValue(2)),
						};

						result.Add(obj);
					}
				}
			}

			return result;
		}

		private static SelectQueryBuilder CreateQueryForSimpleObjects(DatabaseGateway database, ParameterGroup group, IReadOnlyCollection<int> objectIDs)
		{
			// The group's default parameter supplies the display name column.
			var nameParameter = group.Parameters.Find(group.DefaultParameterId);
			var select = SelectQueryBuilder.Create(group, database)
				.AddField(SystemFields.Id)
				.AddField(SystemFields.Guid);

			if (nameParameter != null)
				select.AddField(nameParameter);
			else
				select.AddField(SystemFields.Id);

			// An empty collection adds no filter, so the whole table is read.
			if (objectIDs.Count > 0)
				select.Where.AddOneOfTerm(SystemFields.Id, objectIDs);

			return select;
		}

		/// <summary>
		/// Adds master and slave id columns to the caller's query for one link group. It returns an
		/// empty list when the group is a table or a search-query link.
		/// </summary>
		public static IList<SimpleLink> LoadSimpleLinks(DatabaseGateway database, int linkId, SelectQueryBuilder select)
		{
			if (select.FieldCount > 0)
				throw new ArgumentException(_shouldNoFieldsError);

			var result = new List<SimpleLink>();
			var groupsGateway = new ParameterGroupsGateway(database, null);
			var group = groupsGateway.GetParameterGroup(linkId);
			if (group.IsTable || group.LinkType == LinkType.SearchQuery)
				return result;

			select.AddField(LinkSystemFields.MasterID)
				.AddField(LinkSystemFields.SlaveID);

			using (new DatabaseSession(database))
			using (var reader = select.ExecuteReader())
			{
				while (reader.Read())
				{
					// The link and both group ids come from the group's metadata, and only the two
					// object ids come from the row.
					var link = new SimpleLink(group.Key.Id, group.MasterGroupId, reader.GetInt32(0),
						group.SlaveGroupId, reader.GetInt32(1));
					result.Add(link);
				}
			}

			return result;
		}

		/// <summary>
		/// Reads five cross-links columns through the caller's query and opens the session on that
		/// query's own database.
		/// </summary>
		public static IList<SimpleLink> LoadSimpleAnyLinks(SelectQueryBuilder select)
		{
			if (select.FieldCount > 0)
				throw new ArgumentException(_shouldNoFieldsError);

			var result = new List<SimpleLink>();

			select
				.AddField(Fields.CrossLinks.LinkID)
				.AddField(Fields.CrossLinks.MasterGroupID)
				.AddField(Fields.CrossLinks.MasterID)
				.AddField(Fields.CrossLinks.SlaveGroupID)
				.AddField(Fields.CrossLinks.SlaveID);

			using (new DatabaseSession(select.Database))
			using (var reader = select.ExecuteReader())
			{
				while (reader.Read())
				{
					var link = new SimpleLink(reader.GetInt32(0), reader.GetInt32(1), reader.GetInt32(2),
						reader.GetInt32(3), reader.GetInt32(4));
					result.Add(link);
				}
			}

			return result;
		}

		/// <summary>
		/// Loads master/slave pairs of a link group whose DeletedClientViewID is set. When userID
		/// is not 0, only pairs set to one of that user's client views are returned.
		/// </summary>
		public static IList<SimpleLink> LoadLinksToUndo(DatabaseGateway database, int linkID,
			IList<int> objectIDs, bool isMaster, int userID)
		{
			var result = new List<SimpleLink>();
			var commandName = $"{nameof(LoadLinksToUndo)} ( {DateTime.UtcNow}, {Environment.CurrentManagedThreadId} )";
			using (new DatabaseSession(database, commandName))
			{
				var groupsGateway = new ParameterGroupsGateway(database, null);
				var group = groupsGateway.GetParameterGroup(linkID);
				if (group.IsTable || group.LinkType == LinkType.SearchQuery)
					return result;

				SelectQueryBuilder views = null;
				// With userID 0 no subquery is built, and any non-zero DeletedClientViewID
				// matches.
				if (userID != 0)
				{
					views = SelectQueryBuilder.Create(SystemTables.ClientViews, database)
						.AddField(Fields.ClientViews.s_ClientViewID)
						.WithTerm(Fields.ClientViews.UserID, _equal, userID);
				}

				var select = SelectQueryBuilder.Create(group, database)
					.AddField(LinkSystemFields.MasterID)
					.AddField(LinkSystemFields.SlaveID)
					.WithTermIf(views == null, LinkSystemFields.DeletedClientViewID, _notEqual, 0)
					.WithOneOfTermIf(views != null, LinkSystemFields.DeletedClientViewID, views);

				// isMaster chooses which side the ids filter on. A null or empty list leaves the
				// query unfiltered by object.
				if (objectIDs != null && objectIDs.Count > 0)
				{
					select.WithOneOfTerm(isMaster
						? LinkSystemFields.MasterID
						: LinkSystemFields.SlaveID, objectIDs);
				}

				using (var reader = select.ExecuteReader())
				{
					while (reader.Read())
					{
						var link = new SimpleLink(group.Key.Id, group.MasterGroupId, reader.GetInt32(0),
							group.SlaveGroupId, reader.GetInt32(1));
						result.Add(link);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Cross-links variant: it matches rows whose master or slave group equals groupID, with
		/// the same deleted-view rule as LoadLinksToUndo, across every link or one linkID.
		/// </summary>
		public static IList<SimpleLink> LoadAnyReferenceLinksToUndo(DatabaseGateway database, int groupID,
			IList<int> objectIDs, bool isMaster, int userID, int? linkID)
		{
			var result = new List<SimpleLink>();
			var commandName = $"{nameof(LoadAnyReferenceLinksToUndo)} ( {DateTime.UtcNow}, {Environment.CurrentManagedThreadId} )";
			using (new DatabaseSession(database, commandName))
			{
				SelectQueryBuilder select = SelectQueryBuilder.Create(SystemTables.CrossLinks, database)
					.AddField(Fields.CrossLinks.LinkID)
					.AddField(Fields.CrossLinks.MasterGroupID)
					.AddField(Fields.CrossLinks.MasterID)
					.AddField(Fields.CrossLinks.SlaveGroupID)
					.AddField(Fields.CrossLinks.SlaveID);

				SelectQueryBuilder views = null;
				if (userID != 0)
				{
					views = SelectQueryBuilder.Create(SystemTables.ClientViews, database)
						.AddField(Fields.ClientViews.s_ClientViewID)
						.WithTerm(Fields.ClientViews.UserID, _equal, userID);
				}

				// A null or 0 linkID leaves the query open to all links.
				if (linkID != null && linkID.Value != 0)
					select = select.WithTerm(Fields.CrossLinks.LinkID, _equal, linkID.Value);

				// Rows are also required to have a DeleteChangeListID of 0. Unlike
				// LoadLinksToUndo, the objectIDs term is added without a count check.
				select = select
					.WithTerm(isMaster ? Fields.CrossLinks.MasterGroupID : Fields.CrossLinks.SlaveGroupID,
						_equal, groupID)
					.WithOneOfTerm(isMaster ? Fields.CrossLinks.MasterID : Fields.CrossLinks.SlaveID, objectIDs)
					.WithTerm(Fields.CrossLinks.DeleteChangeListID, _equal, 0);

				if (views != null)
					select = select.WithOneOfTerm(Fields.CrossLinks.DeletedClientViewID, views);
				else
					select = select.WithTerm(Fields.CrossLinks.DeletedClientViewID, _notEqual, 0);

				using (var reader = select.ExecuteReader())
				{
					while (reader.Read())
					{
						var link = new SimpleLink(reader.GetInt32(0), reader.GetInt32(1), reader.GetInt32(2),
							reader.GetInt32(3), reader.GetInt32(4));
						result.Add(link);
					}
				}
			}

			return result;
		}
	}
}
