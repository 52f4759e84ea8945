/*
 * Reads, for a set of master objects at requested versions, the objects linked to them through
 * link tables between two references, and returns them grouped by master object id. One select
 * over slave, link and master tables is built per link group. Selects whose default-parameter
 * column has the same type key are chained into one UNION, so each type group runs as a single
 * query. Each union is wrapped in a filter that keeps only the requested id and version pairs; its
 * rows are then grouped by link group and master id. The link-group map filled while building the
 * queries is read afterwards to label the results.
 */
using JetBrains.Annotations;

using NLog;

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources.Strings;

using SEx = SelroLia.DOCs.Database.Select.SelectQueryBuilderAddFieldExtension;
using SystemFunctions = SelroLia.DOCs.Database.SystemFunctions;
using TermBlockAddTermExtensions = SelroLia.DOCs.Database.TermBlockAddTermExtensions;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	internal static class StandardLinkedObjectsReader
	{
		/// <summary>
		/// Alias of the master reference table inside each link select, and also of the derived
		/// table that wraps the union, so the outer filter can reach the union's Id, Version and
		/// NotExists columns.
		/// </summary>
		private const string _masterAlias = "masterTable";
		private const string _none = "-none-";
		/// <summary>
		/// Doubles as the column length used to group link selects that have no default parameter,
		/// since they select the literal instead of a column.
		/// </summary>
		private const int _noneLength = 6; // Length of _none

		/// <exception cref="System.InvalidOperationException"></exception>
		public static Dictionary<int, List<LogLinkXML>> GetAllLinkedObjects(DatabaseGateway databaseGateway, ParameterGroupsGateway groupsGateway,
			int referenceId, ICollection<ParameterGroup> linkGroups, ICollection<LinkedObjectsReadParameters> objectsLoadSettings)
		{
			// Keys are master object ids. A link group id belongs to exactly one query, so each
			// master object gets at most one LogLinkXML per link group.
			var result = new Dictionary<int, List<LogLinkXML>>(objectsLoadSettings.Count);

			// The out dictionary is already complete when the loop starts, because
			// BuildLinkedObjectsQueries fills it eagerly and only defers wrapping each union.
			foreach (SelectQueryBuilder linkedObjectsQuery in BuildLinkedObjectsQueries(databaseGateway, groupsGateway,
				referenceId, linkGroups, objectsLoadSettings, out Dictionary<int, (ParameterGroup LinkReference, ParameterGroup SlaveReference)> slaveReferenceInfo))
			{
				foreach (var linkedObjectsData in GetLinkedObjectsData(linkedObjectsQuery, slaveReferenceInfo))
				{
					int slaveReferenceId = linkedObjectsData.Key;
					foreach (var linkedObjectData in linkedObjectsData.Value)
					{
						int objectId = linkedObjectData.Key;
						// Here the key is the link group id, so the tuple's LinkReference is the
						// link group itself; its table name, caption and guid label the entry.
						ParameterGroup linkReference = slaveReferenceInfo[slaveReferenceId].LinkReference;

						if (!result.TryGetValue(objectId, out List<LogLinkXML> logLinks))
						{
							logLinks = new List<LogLinkXML>();
							result.Add(objectId, logLinks);
						}

						logLinks.Add(new LogLinkXML(linkReference.TableName, linkReference.Caption,
							slaveReferenceId, linkReference.Key.Guid, linkedObjectData.Value));
					}
				}
			}

			return result;
		}

		/// <exception cref="System.InvalidOperationException"></exception>
		[NotNull, ItemNotNull]
		private static IEnumerable<SelectQueryBuilder> BuildLinkedObjectsQueries(DatabaseGateway databaseGateway, ParameterGroupsGateway groupsGateway,
			int referenceId, IEnumerable<ParameterGroup> linkGroups, ICollection<LinkedObjectsReadParameters> objectsLoadSettings,
			out Dictionary<int, (ParameterGroup LinkReference, ParameterGroup SlaveReference)> slaveReferenceInfo)
		{
			// Keyed by link group id; it holds the link group and the reference whose objects the
			// select returns once master and slave may have been swapped.
			slaveReferenceInfo = new Dictionary<int, (ParameterGroup LinkReference, ParameterGroup SlaveReference)>();

			var queriesByDefaultParameterType = new Dictionary<int,
				List<(int SlaveReferenceId, SelectQueryBuilder LinkedObjectsQuery)>>();

			// For each type key, the position of the select with the longest default-parameter
			// column and that length.
			var longerQueries = new Dictionary<int, (int Index, int Length)>(); // By default parameter type id

			foreach (ParameterGroup linkGroup in linkGroups)
			{
				SelectQueryBuilder linkedObjectsQuery = BuildLinkedObjectsQueryCore(databaseGateway, groupsGateway,
					referenceId, linkGroup, objectsLoadSettings, out ParameterGroup slaveReference, out ParameterInfo slaveReferenceDefaultParameter);
				if (linkedObjectsQuery == null)
					continue;

				int slaveReferenceId = linkGroup.Key.Id;
				// Tags every row with its link group id; after the five fields added by
				// BuildLinkedObjectsQueryCore it lands at column 5, where GetLinkedObjectsData
				// reads it back.
				linkedObjectsQuery.AddValueField(slaveReferenceId, "i", true);

				ParameterTypeId defaultParameterType;
				int defaultParameterLength;
				if (slaveReferenceDefaultParameter != null)
				{
					defaultParameterType = slaveReferenceDefaultParameter.ParameterType;
					defaultParameterLength = slaveReferenceDefaultParameter.Length;
				}
				else
				{
					// Selects without a default parameter emit the literal '-none-', so they are
					// grouped with NVarChar columns of length 6.
					defaultParameterType = ParameterTypeId.NVarChar;
					defaultParameterLength = _noneLength;
				}

				int defaultParameterTypeKey = (int) defaultParameterType;
				// Unbounded string columns (length -1) get a negated key, which keeps them in a
				// separate union from sized columns of the same type.
				if (defaultParameterLength == -1 && defaultParameterType.IsString())
					defaultParameterTypeKey = -defaultParameterTypeKey;

				if (!queriesByDefaultParameterType.TryGetValue(defaultParameterTypeKey, out var queriesByDefaultParameterTypeGroup))
				{
					queriesByDefaultParameterTypeGroup = new List<(int SlaveReferenceId, SelectQueryBuilder LinkedObjectsQuery)>();
					queriesByDefaultParameterType.Add(defaultParameterTypeKey, queriesByDefaultParameterTypeGroup);
					longerQueries.Add(defaultParameterTypeKey, (0, defaultParameterLength));
				}

				// Example: lengths 50, 200, 100 in one group store (0,50), then (1,200), and 100
				// changes nothing; Count is the index the current select is about to take.
				if (longerQueries[defaultParameterTypeKey].Item2 < defaultParameterLength)
				{
					// Choose type with max length in the group.
					longerQueries[defaultParameterTypeKey] = (queriesByDefaultParameterTypeGroup.Count, defaultParameterLength);
				}

				// A link group listed twice would write two entries under one id and mix their
				// rows, so it is rejected.
				if (slaveReferenceInfo.ContainsKey(slaveReferenceId))
					throw new InvalidOperationException();

				slaveReferenceInfo[slaveReferenceId] = (linkGroup, slaveReference);
				queriesByDefaultParameterTypeGroup.Add((slaveReferenceId, linkedObjectsQuery));
			}

			foreach (var pair in queriesByDefaultParameterType)
			{
				int typeNumber = pair.Key;
				List<(int SlaveReferenceId, SelectQueryBuilder LinkedObjectsQuery)> queryGroup = pair.Value;

				int longerQueryIndex = longerQueries[typeNumber].Index;
				(int SlaveReferenceId, SelectQueryBuilder LinkedObjectsQuery) longerQuery = queryGroup[longerQueryIndex];
				// Swaps the longest select into position 0 so it heads the union chain; for
				// lengths 50, 200, 100 the order becomes 200, 50, 100.
				queryGroup[longerQueryIndex] = queryGroup[0];
				queryGroup[0] = longerQuery;

				SelectQueryBuilder firstQuery = longerQuery.LinkedObjectsQuery;
				firstQuery.All = true;
				foreach (var tuple in queryGroup.Skip(1))
				{
					// The remaining selects of the group are appended to the head select, so the
					// group runs as one statement.
					firstQuery.AddUnion(true).AddSelectQuery(tuple.LinkedObjectsQuery, true);
				}
			}

			// Only the head of each group carries the whole union, so only x.Value[0] is wrapped.
			return queriesByDefaultParameterType.Select(x => AddObjectIdsExistQuery(x.Value[0].LinkedObjectsQuery, objectsLoadSettings));
		}

		/// <exception cref="System.ArgumentNullException"><paramref name="linkGroup"/> is null.</exception>
		/// <exception cref="System.InvalidOperationException"></exception>
		[CanBeNull]
		private static SelectQueryBuilder BuildLinkedObjectsQueryCore(DatabaseGateway databaseGateway, ParameterGroupsGateway groupsGateway,
			int referenceId, ParameterGroup linkGroup, ICollection<LinkedObjectsReadParameters> objectsLoadSettings,
			out ParameterGroup slaveReference, out ParameterInfo slaveReferenceDefaultParameter)
		{
			slaveReference = null;
			slaveReferenceDefaultParameter = null;

			if (linkGroup == null)
				throw new ArgumentNullException(nameof(linkGroup));

			string linkTableName = linkGroup.TableName;
			// Returns null for a missing link table, a deleted side (group id 0), a non-Reference
			// side or a missing reference table, and the caller skips that link group.
			int masterReferenceId = linkGroup.GetMasterGroupId();
			int slaveReferenceId = linkGroup.GetSlaveGroupId();

			if (!TableExistCache.Instance.CheckTableExists(databaseGateway, linkTableName))
			{
				NLogHelper.Log.Warn(string.Format(CultureInfo.CurrentCulture,
					Texts.TryToReadFromLinkTableNotExistInDb,
					linkGroup.Key, linkGroup.Caption, linkTableName, masterReferenceId, slaveReferenceId));
				return null;
			}

			if (linkGroup.MasterGroupId == 0 || linkGroup.SlaveGroupId == 0)
			{
				NLogHelper.Log.Warn(string.Format(CultureInfo.CurrentCulture,
					Texts.TryToReadFromDeletedLinkedReference,
					linkGroup.Key.Id, linkGroup.Caption, linkTableName, masterReferenceId, slaveReferenceId));
				return null;
			}

			DatabaseNaming Naming = databaseGateway.Naming;
			var functions = databaseGateway.SystemFunctions;

			// When the exported reference is the slave side, master and slave swap, so the master
			// side is always the exported reference; the link columns swap with them.
			LinkSystemFields masterLinkField = LinkSystemFields.MasterID, slaveLinkField = LinkSystemFields.SlaveID;
			// A self-link, where both ids are equal, keeps its original column orientation.
			if (referenceId == slaveReferenceId && masterReferenceId != slaveReferenceId)
			{
				// Поменять местами, так как нужны данные только для выгружаемой ссылки.
				int tempReferenceId = masterReferenceId;
				masterReferenceId = slaveReferenceId;
				slaveReferenceId = tempReferenceId;
				masterLinkField = LinkSystemFields.SlaveID;
				slaveLinkField = LinkSystemFields.MasterID;
			}

			ParameterGroup masterReference = groupsGateway.GetParameterGroup(masterReferenceId, true, false, true);
			if (masterReference == null)
				throw new InvalidOperationException("masterReference is null");

			slaveReference = groupsGateway.GetParameterGroup(slaveReferenceId, true, false, true);
			if (slaveReference == null)
				throw new InvalidOperationException("slaveReference is null");

			switch (masterReference.GroupType)
			{
				case ParameterGroupType.Reference:
					switch (slaveReference.GroupType)
					{
						case ParameterGroupType.Reference:
							break;
						default: return null;
					}
					break;

				default: return null;
			}

			string masterReferenceTableName = masterReference.TableName;
			if (!TableExistCache.Instance.CheckTableExists(databaseGateway, masterReferenceTableName))
			{
				NLogHelper.Log.Warn(string.Format(CultureInfo.CurrentCulture,
					Texts.TryToReadFromLinkedReferenceTableNotExistInDb,
					masterReference.Key, masterReference.Caption, masterReferenceTableName, masterReferenceId, slaveReferenceId));
				return null;
			}

			string slaveReferenceTableName = slaveReference.TableName;
			if (!TableExistCache.Instance.CheckTableExists(databaseGateway, slaveReferenceTableName))
			{
				NLogHelper.Log.Warn(string.Format(CultureInfo.CurrentCulture,
					Texts.TryToReadFromLinkedReferenceTableNotExistInDb,
					slaveReference.Key, slaveReference.Caption, slaveReferenceTableName, masterReferenceId, slaveReferenceId));
				return null;
			}

			const string slaveTableAlias = "slaveTable";
			SelectQueryBuilder linkedObjectsDataQuery = null;
			// Only the first load setting's SupportDesktop decides the deleted-link filter below;
			// First throws InvalidOperationException when the collection is empty.
			var firstObjectLoadSettings = objectsLoadSettings.First();

			if (slaveReference.SupportsDesktop)
			{
				// To select only last version from sequence

				linkedObjectsDataQuery = SelectQueryBuilder.Create(SelectQueryBuilder.Create(slaveReference, databaseGateway)
					.AddField(SystemFields.Id)
					.AddValueField(functions.Max(Naming.GetFieldName(SystemFields.Version)), "MaxVersion")
					.AddGroup(SystemFields.Id),
					"MaxVersions", databaseGateway, false);

				TermBlock on = linkedObjectsDataQuery.AddJoin(slaveReference, slaveTableAlias, JoinType.Inner).JoinWithNoLock().On;
				on.AddTermEquals(slaveTableAlias, SystemFields.Id, "MaxVersions", SystemFields.Id);
				on.AddTermEquals(slaveTableAlias, SystemFields.Version, "MaxVersions", "MaxVersion");
			}
			else
			{
				linkedObjectsDataQuery = SelectQueryBuilder.Create(slaveReference, slaveTableAlias, databaseGateway);
			}

			int defaultParameterId = slaveReference.DefaultParameterId;
			// SingleOrDefault throws if two parameters share the default id; none found means the
			// literal is selected instead.
			slaveReferenceDefaultParameter = slaveReference.Parameters.SingleOrDefault(x => x.Key.Id == defaultParameterId);

			object slaveReferenceDefaultParameterFieldName = slaveReferenceDefaultParameter != null
				? linkedObjectsDataQuery.Field(slaveTableAlias, slaveReferenceDefaultParameter.FieldName)
				: (string) linkedObjectsDataQuery.Escape(_none); 

			// Field order fixes the column indexes the reader uses: 0 master Id, 1 slave Guid, 2
			// DefaultParameter, 3 master Version, 4 master NotExists.
			linkedObjectsDataQuery.SetQueryName("E8B8F3EC-8D36-41B4-941A-8D14F280A4BF")
				.AddField(_masterAlias, SystemFields.Id)
				.AddField(slaveTableAlias, SystemFields.Guid)
				.AddValueField(slaveReferenceDefaultParameterFieldName, "DefaultParameter")
				.AddField(_masterAlias, SystemFields.Version)
				.AddField(_masterAlias, SystemFields.NotExists);

			// The link row's slave column is matched to the slave Id and its master column to the
			// master Id; after a swap these are the link table's MasterID and SlaveID columns
			// respectively.
			linkedObjectsDataQuery.AddJoin(linkTableName, "linkTable", JoinType.Inner, false).JoinWithNoLock()
				.On.AddTermEquals("linkTable", slaveLinkField, slaveTableAlias, SystemFields.Id);

			linkedObjectsDataQuery.AddJoin(masterReference, _masterAlias, JoinType.Inner).JoinWithNoLock()
				.On.AddTermEquals(_masterAlias, SystemFields.Id, "linkTable", masterLinkField);

			// With SupportDesktop set, link rows with a non-zero DeletedChangelistID are excluded.
			linkedObjectsDataQuery.WithTermIf(firstObjectLoadSettings.SupportDesktop, "linkTable", LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0);

			return linkedObjectsDataQuery;
		}

		[NotNull]
		private static SelectQueryBuilder AddObjectIdsExistQuery(SelectQueryBuilder linkDataQuery, ICollection<LinkedObjectsReadParameters> objectsLoadSettings)
		{
			var naming = linkDataQuery.Database.Naming;

			// Wraps the union as a derived table aliased masterTable so the EXISTS condition can
			// refer to its columns.
			SelectQueryBuilder result = SelectQueryBuilder.Create(linkDataQuery, _masterAlias, linkDataQuery.Database, false);

			// Builds a constant table with one (Id, Version) row per load setting.
			var objectIds = ConstantSelectQueryBuilder.Create(naming.GetTableName("ObjectVersions", true),
				linkDataQuery.Database, objectsLoadSettings.Count, true);
			foreach (LinkedObjectsReadParameters objectLoadSettings in objectsLoadSettings)
			{
			   objectIds.SetFieldValue(SystemFields.Id, objectLoadSettings.ObjectId)
			      .SetFieldValue(SystemFields.Version, objectLoadSettings.LoadVersion);
			}
			result.Where.AddOneOfExistsTerm(objectIds);

			objectIds.WithTerm("ObjectVersions", SystemFields.Id, OperationType.Equal, _masterAlias, SystemFields.Id);

			// A row passes when its master Id is requested and either its Version equals the
			// requested LoadVersion, or LoadVersion is 0 and NotExists is 1. Example: (7, 3) keeps
			// master row 7 at version 3; (8, 0) keeps row 8 only when NotExists is 1.
			TermBlock objectExistsBlock = objectIds.Where.AddBlock(LogicalOperatorType.Or);

			TermBlock newLastVersionBlock = objectExistsBlock.AddBlock(LogicalOperatorType.And);
			newLastVersionBlock.AddTermEquals("ObjectVersions", SystemFields.Version, 0);
			newLastVersionBlock.AddTermEquals(_masterAlias, SystemFields.NotExists, 1);

			objectExistsBlock.AddTermEquals("ObjectVersions", SystemFields.Version, _masterAlias, SystemFields.Version);

			return result;
		}

		[NotNull]
		private static Dictionary<int, Dictionary<int, List<LogLinkedObjectXML>>> GetLinkedObjectsData(SelectQueryBuilder query,
			Dictionary<int, (ParameterGroup LinkReference, ParameterGroup SlaveReference)> slaveReferenceInfo)
		{
			var result = new Dictionary<int, Dictionary<int, List<LogLinkedObjectXML>>>(slaveReferenceInfo.Count);

			// The session stays open until the reader is disposed.
			using (new DatabaseSession(query.Database))
			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					// Column 0 is the master object's Id, which becomes the inner key.
					int linkedObjectId = reader.GetInt32(0);
					Guid linkedObjectGuid = reader.GetGuid(1);
					// A NULL value becomes an empty string through DBNull's ToString.
					string objectName = reader.GetValue(2).ToString();
					int slaveReferenceId = reader.GetInt32(5);

					if (!result.TryGetValue(slaveReferenceId, out Dictionary<int, List<LogLinkedObjectXML>> links))
					{
						links = new Dictionary<int, List<LogLinkedObjectXML>>();
						result.Add(slaveReferenceId, links);
					}

					if (!links.TryGetValue(linkedObjectId, out List<LogLinkedObjectXML> linkedObjects))
					{
						linkedObjects = new List<LogLinkedObjectXML>();
						links.Add(linkedObjectId, linkedObjects);
					}
					// Each row becomes a CREATE_LINK entry labelled with the reference whose
					// objects were selected, holding the linked object's name and Guid.
					ParameterGroup linkReference = slaveReferenceInfo[slaveReferenceId].SlaveReference;
					linkedObjects.Add(new LogLinkedObjectXML("CREATE_LINK",
						linkReference.Caption, linkReference.Key.Guid, objectName, linkedObjectGuid));
				}
			}

			return result;
		}
	}
}
