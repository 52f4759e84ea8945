/*
 * Turns rows of a DbDataReader into ReferenceDataObject instances, then loads the data that hangs
 * off them. Fill and FillAsync run a paged query and hand each row to ReadCore. ReadCore fills
 * system columns through a delegate table indexed by SystemFields, then fills parameter columns
 * through loadInfo.ReferenceFields. Each step advances one shared ref column index, so the select
 * list must match that order. Filled objects can be handed to a callback in packets, and child
 * flags can be computed for them. GetLinkedData then runs follow-up queries, one portion of ids at
 * a time, for one-to-many tables, to-many links and any-reference links, and attaches the results
 * to objects already in the collection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Common.Extensions;
using Fields = SelroLia.DOCs.DatabaseObjects.Fields;
using System.Data.Common;
using System.Threading.Tasks;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	internal static class DataObjectReader
	{
		/// <summary>
		/// One setter per SystemFields value, indexed by the enum's integer value; a slot left null
		/// means the column is selected but ignored.
		/// </summary>
		private static readonly Action<ReferenceDataObject, DbDataReader, Int32>[] _readActions;
		static DataObjectReader()
		{
			// Sized by the number of SystemFields members, so every cast index below must be
			// smaller than that count or the static constructor throws and the type cannot be used
			// at all.
			_readActions = new Action<ReferenceDataObject, DbDataReader, Int32>[AdvancedEnumsExtensions.EnumHelper<SystemFields>.Count];

			// Id and Guid are written into the object's key rather than into separate properties;
			// the key is assumed to be a PrimaryKey.
			_readActions[(Int32)SystemFields.Id] = (data, reader, ordinal) => ((PrimaryKey)data.Key).Id = reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.Version] = (data, reader, ordinal) => data.Version = reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.SourceVersion] = (data, reader, ordinal) => data.SourceVersion = reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.ClientViewId] = (data, reader, ordinal) => data.ClientViewId = reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.UniqueId] = (data, reader, ordinal) => data.Key.Guid = reader.GetGuid(ordinal);
			// The record writer stores the object's Guid under ObjectGuid.
			_readActions[(Int32)SystemFields.ObjectGuid] = _readActions[(Int32)SystemFields.UniqueId];
			_readActions[(Int32)SystemFields.AuthorId] = (data, reader, ordinal) => data.AuthorId = reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.CreationDate] = (data, reader, ordinal) => data.CreationDate = reader.GetDateTime(ordinal);
			_readActions[(Int32)SystemFields.EditorId] = (data, reader, ordinal) => data.EditorId = reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.EditDate] = (data, reader, ordinal) => data.EditDate = reader.GetDateTime(ordinal);
			// Deleted is also set by the IsDeleted setter, so when both columns are selected,
			// whichever comes later in SystemParameters decides the final value.
			_readActions[(Int32)SystemFields.DeleteChangeListID] = (data, reader, ordinal) => data.Deleted = reader.GetInt32(ordinal) > 0;
			_readActions[(Int32)SystemFields.ClassId] = (data, reader, ordinal) => data.ClassId = reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.Link_ID] = (data, reader, ordinal) => data.MasterId = reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.ParentId] = (data, reader, ordinal) => data.ParentId = reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.State] = (data, reader, ordinal) => data.State = (ReferenceDataObject.States)reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.SystemObject] = (data, reader, ordinal) => data.SystemType = (SystemObjectType)reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.Order] = (data, reader, ordinal) => data.Order = reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.PrivateFolderOwnerID] = (data, reader, ordinal) => data.PrivateFolderOwnerId = reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.StageID] = (data, reader, ordinal) => data.StageId = reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.StageEditDate] = (data, reader, ordinal) => data.StageEditDate = reader.GetDateTime(ordinal);


			_readActions[(Int32)SystemFields.IsActualVersion] = (data, reader, ordinal) => data.IsActualVersion = reader.GetInt32(ordinal) > 0;
			// A desktop's row marked deleted (a check-out for deletion's copy).
			_readActions[(Int32)SystemFields.IsDeleted] = (data, reader, ordinal) => data.Deleted = reader.GetInt32(ordinal) > 0;


			_readActions[(Int32)SystemFields.LogicalObjectGuid] = (data, reader, ordinal) => data.LogicalObjectGuid = reader.GetGuid(ordinal);
			_readActions[(Int32)SystemFields.VersionName] = (data, reader, ordinal) => data.RevisionName = reader.GetString(ordinal);
			// Only these two strings and the two credential dates check for DB NULL; every other
			// setter calls the typed getter directly.
			_readActions[(Int32)SystemFields.LastVersionName] = (data, reader, ordinal) => data.LastRevisionName = reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
			_readActions[(Int32)SystemFields.SourceVersionName] = (data, reader, ordinal) => data.SourceRevisionName = reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
			_readActions[(Int32)SystemFields.IsActualVersionsVersion] = (data, reader, ordinal) => data.IsActualRevision = reader.GetInt32(ordinal) > 0;

			_readActions[(Int32)SystemFields.AccessLevel] = (data, reader, ordinal) => data.AccessLevel = reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.AccessOwnerID] = (data, reader, ordinal) => data.OwnerId = reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.OnBehalfOf] = (data, reader, ordinal) => data.OnBehalfOf = reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.CredentialCardID] = (data, reader, ordinal) => data.CredentialId = reader.GetInt32(ordinal);

			// A NULL credential start or end date becomes a null DateTime? rather than a default
			// date.
			_readActions[(Int32)SystemFields.CredentialCardBegin] = (data, reader, ordinal) => data.StartDate = reader.IsDBNull(ordinal) ? null : new DateTime?(reader.GetDateTime(ordinal));
			_readActions[(Int32)SystemFields.CredentialCardEnd] = (data, reader, ordinal) => data.EndDate = reader.IsDBNull(ordinal) ? null : new DateTime?(reader.GetDateTime(ordinal));

			_readActions[(Int32)SystemFields.DesignContextId] = (data, reader, ordinal) => data.DesignContextId = reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.OriginalId] = (data, reader, ordinal) => data.OriginalId = reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.DeletedInDesignContext] = (data, reader, ordinal) => data.DeletedInDesignContext = reader.GetInt32(ordinal) > 0;
			_readActions[(Int32)SystemFields.ConflictWithOriginal] = (data, reader, ordinal) => data.ConflictWithOriginal = reader.GetInt32(ordinal);

			_readActions[(Int32)SystemFields.Server_ID] = (data, reader, ordinal) => data.MasterServerId = reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.IsVersionsContainer] = (data, reader, ordinal) => data.IsRevisionsContainer = reader.GetInt32(ordinal) > 0;
			_readActions[(Int32)SystemFields.StructureTypeID] = (data, reader, ordinal) => data.StructureTypeId = reader.GetInt32(ordinal);
			_readActions[(Int32)SystemFields.InstanceGroupGUID] = (data, reader, ordinal) => data.InstanceGroupGuid = reader.GetGuid(ordinal);
			_readActions[(Int32)SystemFields.InstanceSequenceNumbers] = (data, reader, ordinal) => data.InstanceSequenceNumbers = reader.GetString(ordinal);
			_readActions[(Int32)SystemFields.IsStandaloneProduct] = (data, reader, ordinal) => data.IsStandaloneProduct = reader.GetInt32(ordinal) > 0;
			_readActions[(Int32)SystemFields.InstanceMappingType] = (data, reader, ordinal) => data.InstanceMappingType = reader.GetInt32(ordinal);
		}

		/// <summary>
		/// Passing Int32.MinValue as packetSize means no packets: the row counter starts at 1 and
		/// can never equal it, so every row lands in result and the final block runs with a null
		/// callback.
		/// </summary>
		public static void Fill(ReferenceGateway gateway, SelectQueryBuilder query, ParameterGroup mainGroup, ReferenceLoadInfo loadInfo, ReferenceObjectsCollection result, DataLoadSettings loadSettings, Boolean linkObjects = false)
		{
			Fill(gateway, query, mainGroup, loadInfo, result, loadSettings, linkObjects, Int32.MinValue, null);
		}

		/// <summary>
		/// packetSize must be either at least 1 or exactly Int32.MinValue; zero or any other
		/// negative value throws ArgumentException before the query runs.
		/// </summary>
		public static void Fill(ReferenceGateway gateway, SelectQueryBuilder query, ParameterGroup mainGroup, ReferenceLoadInfo loadInfo, ReferenceObjectsCollection result, DataLoadSettings loadSettings, Boolean linkObjects, Int32 packetSize, Action<ReferenceObjectsCollection> onPartLoaded)
		{
			if (packetSize < 1 && packetSize != Int32.MinValue)
				throw new ArgumentException(nameof(packetSize));

			Int32 parametersCountHint = -1;

			// When ExecuteAfterReadObjectData is false, rows only accumulate in result; no packet
			// is delivered, no child counts are loaded and the callback never runs.
			var skipExecuteAfterReadObjectData = !loadInfo.ExecuteAfterReadObjectData;
			Int32 i = 0;
			// Paging comes from loadSettings and is applied to the query before it executes.
			query.Top = loadSettings.PageSize;
			query.Offset = loadSettings.Offset;
			using (var reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					ReadCore(reader, mainGroup, loadInfo, result, linkObjects, ref parametersCountHint);

					i++;

					// The counter counts rows, not new objects, so skipped duplicate rows count
					// too. With packetSize 100 and 250 rows, row 100 delivers the first
					// collection; rows 101 to 250 then go into the fresh collection, which the
					// block after the loop delivers.
					if (!skipExecuteAfterReadObjectData && i == packetSize)
					{
						if (loadSettings.LoadChildrenCount)
							LoadChildren(query.Database, gateway, mainGroup, loadInfo, result, loadSettings);

						onPartLoaded(result);

						// After a delivery the caller's original collection holds only that first
						// packet; later rows go into a new collection created with capacity 4.
						result = new ReferenceObjectsCollection(4);
					}
				}
			}

			// The trailing part is processed only if it holds objects, so an empty last portion
			// produces no callback.
			if (!skipExecuteAfterReadObjectData && result.Count > 0)
			{
				if (loadSettings.LoadChildrenCount)
					LoadChildren(query.Database, gateway, mainGroup, loadInfo, result, loadSettings);

				// Если передан делегат и в нем итерация не принесла объектов, то делегат не вызывается
				onPartLoaded?.Invoke(result);
			}
		}

		/// <summary>
		/// Same flow as the synchronous Fill; only the callback is awaited, while the reader is
		/// still opened and read synchronously.
		/// </summary>
		public static async Task FillAsync(
			ReferenceGateway gateway,
			SelectQueryBuilder query,
			ParameterGroup mainGroup,
			ReferenceLoadInfo loadInfo,
			ReferenceObjectsCollection result,
			DataLoadSettings loadSettings,
			Boolean linkObjects,
			Int32 packetSize,
			Func<ReferenceObjectsCollection, Task> onPartLoaded)
		{
			if (packetSize < 1 && packetSize != Int32.MinValue)
				throw new ArgumentException(nameof(packetSize));

			Int32 parametersCountHint = -1;

			var skipExecuteAfterReadObjectData = !loadInfo.ExecuteAfterReadObjectData;
			Int32 i = 0;
			query.Top = loadSettings.PageSize;
			query.Offset = loadSettings.Offset;
			using (var reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					ReadCore(reader, mainGroup, loadInfo, result, linkObjects, ref parametersCountHint);

					i++;

					if (!skipExecuteAfterReadObjectData && i == packetSize)
					{
						if (loadSettings.LoadChildrenCount)
							LoadChildren(query.Database, gateway, mainGroup, loadInfo, result, loadSettings);

						await onPartLoaded(result);

						result = new ReferenceObjectsCollection(4);
					}
				}
			}

			if (!skipExecuteAfterReadObjectData && result.Count > 0)
			{
				if (loadSettings.LoadChildrenCount)
					LoadChildren(query.Database, gateway, mainGroup, loadInfo, result, loadSettings);

				// Если передан делегат и в нем итерация не принесла объектов, то делегат не вызывается
				await (onPartLoaded?.Invoke(result) ?? Task.CompletedTask);
			}
		}

		/// <summary>
		/// Reuses the paged main query but keeps only its first selected field, the id column, and
		/// reads the results straight into a set of ids.
		/// </summary>
		public static HashSet<Int32> ReadIds(ReferenceGateway gateway, SelectQueryBuilder query, ParameterGroup mainGroup, ReferenceLoadInfo loadInfo, DataLoadSettings loadSettings, Boolean linkObjects)
		{
			query.Top = loadSettings.PageSize;
			query.Offset = loadSettings.Offset;

			// Removes fields from the end backwards so that each removal leaves the positions
			// still to be removed unchanged.
			for (var i = query.FieldCount - 1; i >= 1; i--)
				query.RemoveFieldAt(i);

			return query.Get<HashSet<Int32>>(false);
		}

		/// <summary>
		/// Reads one row in one of two modes. In the first, the row adds parameters to an object
		/// already in result. In the second, it creates a new object unless its Guid is already
		/// present; parametersCountHint carries the largest parameter count seen so far across
		/// rows.
		/// </summary>
		private static void ReadCore(DbDataReader reader, ParameterGroup mainGroup, ReferenceLoadInfo loadInfo, ReferenceObjectsCollection result, Boolean linkObjects, ref Int32 parametersCountHint)
		{
			var i = 0;

			if (loadInfo.ExtendedParametersOnly == true)
			{
				// In parameters-only mode the first column is the id of an object loaded earlier;
				// a missing id throws InvalidOperationException instead of creating an object.
				var masterId = reader.GetInt32(i++);
				if (!result.TryGet(masterId, out var data))
					throw new InvalidOperationException(nameof(result.TryGet));

				loadInfo.CommitFieldsList();
				FillDataObjectParameters(loadInfo, reader, data, linked: false, ref i);
			}
			else
			{
				HierarchyLinkData link = null;
				if (loadInfo.ComplexHierarchyGateway != null)
					link = LinksReader.CreateLink(loadInfo.ComplexHierarchyGateway, reader, ref i);

				// Id and Guid are read without advancing i, so FillDataObjectSystemFields reads
				// the same columns again; this relies on the system columns starting with the id
				// followed by a Guid column.
				var masterId = reader.GetInt32(i);
				var guid = reader.GetGuid(i + 1);

				// The link is recorded before the duplicate check, so an object reached through
				// several hierarchy links gets one link entry per row but is added only once.
				result.Links?.Add(new ComplexHierarchyLinkData.HierarchyLink
				{
					ObjectId = masterId,
					Link = link,
				});

				if (result.Contains(guid))
					return;

				// Link objects carry three extra columns after the parameters, which
				// ReadLinkObject reads.
				var data = linkObjects ? new LinkObject() : new ReferenceDataObject();
				// Preallocates parameter storage from earlier rows; for example, after one object
				// with 12 parameters, later objects start with capacity 12. The initial value of
				// -1 means no hint yet.
				if (parametersCountHint != -1)
					data.Parameters.Capacity = parametersCountHint;
				loadInfo.CommitFieldsList();
				FillDataObject(mainGroup, loadInfo, reader, data, linked: false, ref i);
				if (linkObjects)
					ReadLinkObject(reader, ref i, data);

				result.Add(data);
				parametersCountHint = Math.Max(parametersCountHint, data.Parameters.Count);
			}
		}

		/// <summary>
		/// Reads the added and deleted client view ids, then an optional binary context. The third
		/// i++ moves past the context column whether or not it is NULL, which is why the value is
		/// read at i - 1.
		/// </summary>
		private static void ReadLinkObject(DbDataReader reader, ref Int32 i, ReferenceDataObject data)
		{
			var linkData = (LinkObject)data;

			linkData.AddedClientViewId = reader.GetInt32(i++);
			linkData.DeletedClientViewId = reader.GetInt32(i++);
			if (!reader.IsDBNull(i++))
				linkData.Context = (byte[])reader.GetValue(i - 1);
		}

		/// <summary>
		/// Sets HasChildren, and HasSubfolders where classes apply, on the loaded objects. Simple
		/// hierarchies use grouped count queries built here, Complex ones hand the work to a
		/// hierarchy gateway, and any other hierarchy type is left untouched.
		/// </summary>
		private static void LoadChildren(
			DatabaseGateway database,
			ReferenceGateway gateway,
			ParameterGroup mainGroup,
			ReferenceLoadInfo loadInfo,
			ReferenceObjectsCollection result,
			DataLoadSettings loadSettings)
		{
			if (mainGroup.HierarchyType == ParameterGroupHierarchyType.Simple)
			{
				IReadOnlyCollection<Int32> ids = null;
				List<Int32> folderClasses = null;
				// With classes, only objects whose class is a folder class are checked. If the
				// group has no folder classes, ids stays null and no flags are set.
				if (mainGroup.SupportsClasses)
				{
					folderClasses = new ClassesGateway(gateway).GetFolderClasses(mainGroup.Key.Id);
					if (folderClasses.Count > 0)
						ids = result.GetDataDictionary().Where(data => folderClasses.Contains(data.Value.ClassId)).Select(data => data.Key).ToList();
				}
				else
					ids = result.GetIds();

				if (!ids.IsNullOrEmptyReadOnlyCollection())
				{
					// Ids are split into portions of MaxRowsPerInsert to limit the size of each IN
					// list.
					foreach (var portion in ids.SplitBySegments(database.Features.MaxRowsPerInsert))
					{
						var query = SelectQueryBuilder.Create(mainGroup, "children", database);
						query.EncryptionSupported = gateway.EncryptionSupported;

						// Result columns: 0 is the parent id, 1 is the child count, and 2 is the
						// subfolder count when the join below is added.
						query.AddField("children", SystemFields.ParentId);
						query.AddField(gateway.SysFunc.Count(gateway.Field("children", SystemFields.Id)));

						query.Where.AddOneOfTerm("children", SystemFields.ParentId, portion);

						if (folderClasses != null)
						{
							// The inner join keeps only child rows whose ObjectId matches a row of
							// a folder class in the same group.
							var join = query.AddJoin(mainGroup, "subfolders", JoinType.Inner);
							join.On.AddTerm("subfolders", SystemFields.ObjectId, "=", "children", SystemFields.ObjectId);
							join.On.AddOneOfTerm("subfolders", SystemFields.ClassId, folderClasses);
							query.AddField(gateway.SysFunc.Count(gateway.Field("subfolders", SystemFields.Id)));
						}

						// The same desktop, access, deleted and state filters as the main load are
						// applied, so the counts reflect only the children that load would return.
						QueryTermsManager.AddAdditionalTerms(
							gateway,
							mainGroup,
							"children",
							query,
							query.Where,
							supportsDesktop: gateway.SupportsDesktop,
							checkAccess: AccessRightsMode.Enabled,
							deleted: loadSettings.Deleted,
							states: loadSettings.States);

						query.AddGroup("children", SystemFields.ParentId);

						using (var reader = query.ExecuteReader())
						{
							while (reader.Read())
							{
								var id = reader.GetInt32(0);

								// Every grouped parent id comes from the portion, so the indexer
								// finds it in result. Column 2 exists only when the join was
								// added, which the SupportsClasses check below matches.
								var data = result[id];
								data.HasChildren = reader.GetInt32(1) > 0;
								if (mainGroup.SupportsClasses)
									data.HasSubfolders = reader.GetInt32(2) > 0;
							}
						}
					}
				}
			}
			else if (mainGroup.HierarchyType == ParameterGroupHierarchyType.Complex)
			{
				// Reuses the hierarchy gateway from the load when there is one; otherwise creates
				// one that takes the gateway's encryption setting.
				var hierarchyGateway = loadInfo.ComplexHierarchyGateway;
				if (hierarchyGateway == null)
				{
					hierarchyGateway = new ComplexHierarchyReferenceGateway(gateway, mainGroup);
					hierarchyGateway.EncryptionSupported = gateway.EncryptionSupported;
				}

				hierarchyGateway.SetChildrenCount(result.GetDataDictionary());
			}
		}

		/// <summary>
		/// System columns are read before parameter columns; both advance the same columnIndex.
		/// </summary>
		public static void FillDataObject(ParameterGroup mainGroup, ReferenceLoadInfo loadInfo, DbDataReader reader, ReferenceDataObject data, Boolean linked, ref Int32 columnIndex)
		{
			FillDataObjectSystemFields(mainGroup, reader, data, ref columnIndex);
			FillDataObjectParameters(loadInfo, reader, data, linked, ref columnIndex);
		}

		/// <summary>
		/// Resumes at the field after LoadedFieldIndex because of the pre-increment. When a field's
		/// Process returns true, the index stays on that field and the next call starts after it.
		/// For example, with fields A, B and C, if B returns true, the next call begins at C.
		/// valueIsNull is shared by every field within a single call.
		/// </summary>
		public static void FillDataObjectParameters(ReferenceLoadInfo loadInfo, DbDataReader dbReader, ReferenceDataObject dataObject, Boolean linked, ref Int32 columnIndex)
		{
			bool valueIsNull = true;
			int referenceFieldsLength = loadInfo.ReferenceFields.Length;
			while (++loadInfo.LoadedFieldIndex < referenceFieldsLength)
			{
				if (loadInfo.ReferenceFields[loadInfo.LoadedFieldIndex].Process(loadInfo, dbReader, dataObject, linked, ref columnIndex, ref valueIsNull))
					return;
			}
		}

		/// <summary>
		/// Each system parameter takes exactly one column in SystemParameters order, and a
		/// parameter without a setter still advances the index.
		/// </summary>
		private static void FillDataObjectSystemFields(ParameterGroup mainGroup, DbDataReader reader, ReferenceDataObject data, ref Int32 columnIndex)
		{
			data.GroupId = mainGroup.Key.Id;

			foreach (var systemParameter in mainGroup.SystemParameters)
			{
				_readActions[(Int32)systemParameter]?.Invoke(data, reader, columnIndex);

				columnIndex++;
			}
		}

		/// <summary>
		/// Fills each loaded object's linked data: rows of one-to-many tables, including their own
		/// linked data, to-many link ids and any-reference links. Ids are processed in portions of
		/// MaxRowsPerInsert.
		/// </summary>
		public static void GetLinkedData(ReferenceGateway gateway, DataLoadSettings loadSettings, ParameterGroup mainGroup, ParameterGroupCollection groups, ReferenceObjectsCollection result)
		{
			if (result.Count == 0)
				return;

			var searchTerms = loadSettings.SearchTerms;
			var clientViewId = gateway.ClientViewId;
			try
			{
				// Search terms are cleared so the main query's search filter does not apply to the
				// linked-table queries. The finally block restores them even if a query throws.
				loadSettings.SearchTerms = null;

				var tables = groups.GetOneToManyTables(mainGroup.Key.Id);
				var links = groups.GetToManyLinks(mainGroup.Key.Id);
				var extendedLinks = groups.GetAnyReferenceLinks(mainGroup.Key.Id);

				if (tables.Count > 0 || links.Count > 0 || extendedLinks.Count > 0)
				{
					// The linked queries run on a cloned database inside its own DatabaseSession,
					// and both are disposed after every portion has been processed.
					using (var database = gateway.Database.Clone())
					using (_ = new DatabaseSession(database))
					{
						foreach (var portion in result.GetIds().SplitBySegments(gateway.Database.Features.MaxRowsPerInsert))
						{
							foreach (var table in tables)
							{
								var loadInfo = new ReferenceLoadInfo();

								var query = ReferenceDataQueryBuilder.Build(database, gateway, table, loadSettings, loadInfo, groups);
								query.Where.AddOneOfTerm(table, SystemFields.Link_ID, portion);
								query.AddOrder(table, SystemFields.Link_ID);

								var currentResult = new ReferenceObjectsCollection(4);
								// Uses the non-packet Fill, so each table's rows for a portion end
								// up in one collection. The recursive call then loads links for
								// those rows as well.
								Fill(gateway, query, table, loadInfo, currentResult, loadSettings, false);
								GetLinkedData(gateway, loadSettings, table, groups, currentResult);
								foreach (var data in currentResult.GetObjects())
									result[data.MasterId].AddLinkedObject(table.Key.Id, data);
							}

							foreach (var link in links)
							{
								var query = CreateLinkToManyQuery(database, gateway.EncryptionSupported, clientViewId, mainGroup, link, groups, portion);
								if (query != null)
								{
									// byMaster is true for self-links, where the master and slave
									// groups are the same.
									var byMaster = link.MasterGroupId == link.SlaveGroupId;

									using (var reader = query.ExecuteReader())
									{
										while (reader.Read())
										{
											var masterId = reader.GetInt32(0);
											var slaveId = reader.GetInt32(1);
											// A non-positive slave id in a row adds no link.
											if (slaveId > 0)
												result[masterId].AddLink(link.Key.Id, slaveId, byMaster);
										}
									}
								}
							}

							foreach (var link in extendedLinks)
							{
								var query = SelectQueryBuilder.Create<SystemTables>(SystemTables.CrossLinks, database);
								query.EncryptionSupported = gateway.EncryptionSupported;
								query.AddField(Fields.CrossLinks.MasterID);
								query.AddField(Fields.CrossLinks.SlaveGroupID);
								query.AddField(Fields.CrossLinks.SlaveID);

								query.Where.AddTerm(Fields.CrossLinks.LinkID, "=", link.Key.Id);
								query.Where.AddOneOfTerm(Fields.CrossLinks.MasterID, portion);
								query.Where.AddTerm(Fields.CrossLinks.DeleteChangeListID, "=", 0);

								// For a positive client view, a link counts if it was added
								// globally (view 0) or in this view and was not deleted in this
								// view. Otherwise only globally added links count.
								if (clientViewId > 0)
								{
									query.Where.AddOneOfTerm(
										Fields.CrossLinks.AddedClientViewID,
										new Int32[]
										{
											0,
											clientViewId,
										});
									query.Where.AddTerm(Fields.CrossLinks.DeletedClientViewID, "<>", clientViewId);
								}
								else
									query.Where.AddTerm(Fields.CrossLinks.AddedClientViewID, "=", 0);

								using (var reader = query.ExecuteReader())
								{
									while (reader.Read())
									{
										var masterId = reader.GetInt32(0);
										var slaveGroupId = reader.GetInt32(1);
										var slaveId = reader.GetInt32(2);
										if (slaveId > 0)
											result[masterId].AddAnyReferenceLink(link.Key.Id, slaveGroupId, slaveId);
									}
								}
							}
						}
					}
				}
			}
			finally
			{
				loadSettings.SearchTerms = searchTerms;
			}
		}

		/// <summary>
		/// Shortcut that takes the database, encryption flag and client view id from the gateway.
		/// </summary>
		internal static SelectQueryBuilder CreateLinkQuery(ReferenceGateway gateway, ParameterGroup mainGroup, ParameterGroup link, ParameterGroupCollection groups, IReadOnlyList<Int32> ids)
		{
			return CreateLinkToManyQuery(gateway.Database, gateway.EncryptionSupported, gateway.ClientViewId, mainGroup, link, groups, ids);
		}

		/// <summary>
		/// Chooses the column order so that column 0 always holds the main group's side of the
		/// link. If the main group is the slave side and the master group is not in groups, it
		/// returns null, and GetLinkedData skips that link.
		/// </summary>
		internal static SelectQueryBuilder CreateLinkToManyQuery(DatabaseGateway database, Boolean encryptionSupported, Int32 clientViewId, ParameterGroup mainGroup, ParameterGroup link, ParameterGroupCollection groups, IReadOnlyList<Int32> ids, String mainQueryAlias = "LinkToManyQuery", Boolean ignoreDeleted = true)
		{
			LinkSystemFields masterField = LinkSystemFields.MasterID;
			LinkSystemFields slaveField = LinkSystemFields.SlaveID;
			var mainGroupIsMaster = link.MasterGroupId == mainGroup.Key.Id;
			if (!mainGroupIsMaster)
			{
				var masterGroup = groups.Find(link.MasterGroupId);
				if (masterGroup == null)
					return null;

				masterField = LinkSystemFields.SlaveID;
				slaveField = LinkSystemFields.MasterID;
			}

			var query = SelectQueryBuilder.Create(link, mainQueryAlias, database);
			query.EncryptionSupported = encryptionSupported;
			query.AddField(mainQueryAlias, masterField);
			query.AddField(mainQueryAlias, slaveField);

			AddLinkToManyConditionsTerms(link, mainQueryAlias, mainGroupIsMaster, query.Where, masterField, ids, clientViewId, ignoreDeleted);

			return query;
		}

		/// <summary>
		/// Null or empty ids add no id filter, and a null clientViewId adds no view filter.
		/// ignoreDeleted limits rows to a DeletedChangelistID of 0.
		/// </summary>
		internal static void AddLinkToManyConditionsTerms(ParameterGroup link, String mainQueryAlias, Boolean mainGroupIsMaster, TermBlock termBlock, LinkSystemFields masterField = LinkSystemFields.MasterID, IReadOnlyList<Int32> ids = null, Int32? clientViewId = null, Boolean ignoreDeleted = true)
		{
			if (!ids.IsNullOrEmpty())
				termBlock.AddOneOfTerm(mainQueryAlias, masterField, ids);
			if (ignoreDeleted)
				termBlock.AddTerm(mainQueryAlias, LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0);
			if (clientViewId.HasValue)
			{
				var value = clientViewId.Value;
				if (clientViewId > 0)
				{
					termBlock.AddOneOfTerm(termBlock.Query.Field(mainQueryAlias, LinkSystemFields.AddedClientViewID),
						new[]
						{
							0,
							value,
						},
						not: false);
					termBlock.AddTerm(mainQueryAlias, LinkSystemFields.DeletedClientViewID, OperationType.NotEqual, value);
				}
				else
					termBlock.AddTerm(mainQueryAlias, LinkSystemFields.AddedClientViewID, OperationType.Equal, 0);
			}
			// For asymmetric links, rows with Direction 2 are excluded when the main group is the
			// master, and rows with Direction 1 are excluded otherwise.
			if (link.IsAsymmetricLink)
				termBlock.AddTerm(mainQueryAlias, LinkSystemFields.Direction, OperationType.NotEqual, mainGroupIsMaster ? 2 : 1);
		}
	}
}
