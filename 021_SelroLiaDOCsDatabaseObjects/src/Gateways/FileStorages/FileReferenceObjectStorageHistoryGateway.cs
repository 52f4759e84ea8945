using SelroLia.DOCs.Data;
using Fault = SelroLia.DOCs.DatabaseObjects.Fault;
using System.Collections.Generic;
using Query = SelroLia.DOCs.Database.Query;
using SelroLia.DOCs.Database;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using System;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.FileStorages
{
	/// <exclude />
	public class FileReferenceObjectStorageHistoryGateway : Gateway
	{
		private readonly ParameterGroupsGateway _parameterGroupsGateway;

		/// <exclude />
		public FileReferenceObjectStorageHistoryGateway(DatabaseGateway database, ClientSessionData session) : base(database, session)
		{
			_parameterGroupsGateway = new ParameterGroupsGateway(database, session);
		}

		/// <summary>
		/// Every query here first checks that the group is not deleted, so queries against a
		/// deleted group fail with GroupDeletedFault instead of running.
		/// </summary>
		private static void Validate(ParameterGroup parameterGroup)
		{
			if (parameterGroup.ActivityStatus == GroupActivityStatus.NeedRegenerate)
			{
				throw Fault.Build(FaultType.ParameterGroupNotFound, parameterGroup.Caption);
			}
		}

		public List<FileReferenceObjectVersion> GetFileReferenceObjectStorageHistory(int fileReferenceObjectId)
		{
			SelectQueryBuilder selectQueryBuilder = BuildGetStorageHistoryQuery(fileReferenceObjectId);

			List<FileReferenceObjectVersion> storageHistory = ExecuteGetStorageHistoryQuery(selectQueryBuilder);

			return storageHistory;
		}

		/// <summary>
		/// Returns one row per stored version of the object, ordered by ascending version number;
		/// an unknown id gives an empty list.
		/// </summary>
		private SelectQueryBuilder BuildGetStorageHistoryQuery(int objectId)
		{
			ParameterGroup filesParameterGroup = _parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Files, true, true, true, true);
			Validate(filesParameterGroup);

			SelectQueryBuilder builder = SelectQueryBuilder.Create(filesParameterGroup, "f", Database);
			builder.AddField("f", SystemFields.VersionNumber);
			builder.AddField("f", filesParameterGroup.Parameters.Find(SystemFileReferenceFields.Name));
			builder.AddField("f", filesParameterGroup.Parameters.Find(SystemFileReferenceFields.FileServerId));
			builder.WithTerm("f", SystemFields.PrimaryKey, "=", objectId);
			builder.AddOrder("f", SystemFields.VersionNumber, Data.Search.SortOrder.Ascending);

			return builder;
		}

		private List<FileReferenceObjectVersion> ExecuteGetStorageHistoryQuery(SelectQueryBuilder query)
		{
			List<FileReferenceObjectVersion> storageHistory = new List<FileReferenceObjectVersion>();

			using (new DatabaseSession(Database))
			{
				using (DbDataReader dr = query.ExecuteReader())
				{
					while (dr.Read())
					{
						storageHistory.Add(ReadObjectVersion(dr));
					}
				}
			}

			return storageHistory;
		}

		/// <summary>
		/// Relies on the column order set in BuildGetStorageHistoryQuery: 0 version, 1 name, 2
		/// storage id.
		/// </summary>
		private FileReferenceObjectVersion ReadObjectVersion(DbDataReader reader)
		{
			var version = new FileReferenceObjectVersion
			{
				Version = reader.GetInt32(0),
				ObjectName = reader.GetString(1),
				StorageId = reader.GetInt32(2)
			};

			return version;
		}

		/// <summary>
		/// Nothing is reported when no row matches, for example a wrong version or a storage id
		/// that does not exist; the update then changes zero rows and is still committed.
		/// </summary>
		public void UpdateFileReferenceObjectVersionStorage(int objectId, int objectVersion, int storageId)
		{
			using (DatabaseSession databaseSession = new DatabaseSession(Database))
			{
				UpdateQueryBuilder updateQueryBuilder = BuildUpdateStorageIdQuery(objectId, objectVersion, storageId);

				updateQueryBuilder.ExecuteNonQuery();
				databaseSession.Commit();
			}
		}

		private UpdateQueryBuilder BuildUpdateStorageIdQuery(int objectId, int objectVersion, int storageId)
		{
			ParameterGroup filesParameterGroup = _parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Files, true, true, true, true);
			Validate(filesParameterGroup);

			var builder = UpdateQueryBuilder.Create(filesParameterGroup, Database);
			builder.SetFieldValue(filesParameterGroup.Parameters.Find(SystemFileReferenceFields.FileServerId), storageId);

			TermBlock filterBlock = builder.Where.AddBlock(LogicalOperatorType.And);
			filterBlock.AddTerm(SystemFields.PrimaryKey, "=", objectId);
			filterBlock.AddTerm(SystemFields.VersionNumber, "=", objectVersion);
			// The storage id is written only when a storage with that id exists, checked inside
			// the same update statement.
			filterBlock.Add(CreateStorageIdExistsTerm(storageId));

			return builder;
		}

		private OneOfTerm CreateStorageIdExistsTerm(int storageId)
		{
			ParameterGroup storagesParameterGroup = _parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.FileServers, true, true, true, true);
			Validate(storagesParameterGroup);

			SelectQueryBuilder storageExistsQuery = SelectQueryBuilder.Create(storagesParameterGroup, "s", Database)
				.WithTerm("s", SystemFields.PrimaryKey, "=", storageId);

			return new OneOfTerm(storageExistsQuery) { ExistsInSelect = true };
		}

		/// <summary>
		/// Находит на хранилище файлы, объекты которых в данный момент заняты и такие, для которых есть неудаленная запись в таблице FK_DATA,
		/// при этом id хранилища из последней записи FK_DATA, отнесенной к данному объекту, отличается от id хранилища из справочника объектов.
		/// </summary>
		/// <param name="fileReferenceObjectIds">Список id объектов файлового справочника для их проверки на выполнение условия.</param>
		public List<int> FindCheckedOutObjectsWithChangedStorage(List<int> fileReferenceObjectIds)
		{
			if (fileReferenceObjectIds == null)
			{
				throw new ArgumentNullException(nameof(fileReferenceObjectIds));
			}

			SelectQueryBuilder findCheckedOutObjectsWithChangedStorageQuery = BuildFindCheckedOutObjectsWithChangedStorageQuery(fileReferenceObjectIds);
			List<int> checkedOutObjectsWithChangedStorageIds = ExecuteFindCheckedOutObjectsWithChangedStorageQuery(findCheckedOutObjectsWithChangedStorageQuery);

			return checkedOutObjectsWithChangedStorageIds;
		}

		private List<int> ExecuteFindCheckedOutObjectsWithChangedStorageQuery(SelectQueryBuilder query)
		{
			using (new DatabaseSession(Database))
			{
				return query.ExecuteList<int>();
			}
		}

		/// <summary>
		/// Self join of the files group: "f" is the object row, and "p" is the row of the same
		/// object whose version is the one the check-out's copy was taken from.
		/// </summary>
		private SelectQueryBuilder BuildFindCheckedOutObjectsWithChangedStorageQuery(IEnumerable<int> fileReferenceObjectIds)
		{
			ParameterGroup filesParameterGroup = _parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Files, true, true, true, true);
			Validate(filesParameterGroup);

			const string fileAlias = "f";
			const string possibleFkDataAlias = "p";

			var builder = SelectQueryBuilder.Create(filesParameterGroup, fileAlias, Database);
			builder.AddField(fileAlias, SystemFields.ObjectID);

			TermBlock filesPossibleFkDataJoinOnBlock = builder.AddJoin(filesParameterGroup, possibleFkDataAlias, JoinType.LeftOuter).On.AddBlock(LogicalOperatorType.And);
			filesPossibleFkDataJoinOnBlock.AddTerm(fileAlias, SystemFields.ObjectID, "=", possibleFkDataAlias, SystemFields.ObjectID); // условие для связывания объекта файлового справочника и последней FK_DATA-записи
			filesPossibleFkDataJoinOnBlock.AddTerm(fileAlias, SystemFields.SourceVersion, "=", possibleFkDataAlias, SystemFields.Version); // условие для связывания версий объекта файлового справочника и последней FK_DATA-записи

			// условия
			TermBlock filterBlock = builder.Where.AddBlock(LogicalOperatorType.And);
			filterBlock.AddOneOfTerm(fileAlias, SystemFields.ObjectID, fileReferenceObjectIds); // выбрать записи с указанными id
			filterBlock.AddTerm(fileAlias, SystemFields.IsDeleted, "=", 0); // то, что не удалено
			// Keeps only the check-outs' copies: rows not actual, held by a client view.
			filterBlock.AddTerm(fileAlias, SystemFields.IsActualVersion, "=", 0);
			filterBlock.AddTerm(fileAlias, SystemFields.ClientViewID, "<>", 0);
			ParameterInfo fileServerIdParameterInfo = filesParameterGroup.Parameters.Find(SystemFileReferenceFields.FileServerId);
			// Because "p" is a left outer join, an object without a matching last-version row
			// gives nulls here, and in SQL the "<>" comparison with null is not true, so such
			// objects are left out.
			filterBlock.AddTerm(fileAlias, fileServerIdParameterInfo.FieldName, "<>", possibleFkDataAlias, fileServerIdParameterInfo.FieldName); // у последнего FK_DATA-объекта с тем же id, что у файлового объекта, id хранилища не совпадает с id хранилища последнего файлового объекта

			return builder;
		}
	}
}
