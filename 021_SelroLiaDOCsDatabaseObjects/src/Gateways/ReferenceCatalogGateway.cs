using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// The catalog of references: its folders (ReferenceCatalog table) and the references filed
	/// in them (ReferenceCatalogItems table).
	/// </summary>
	public class ReferenceCatalogGateway : Gateway
	{
		public ReferenceCatalogGateway(DatabaseGateway database, ClientSessionData session) : base(database, session)
		{
		}

		public ReferenceCatalogGateway(Gateway gateway) : base(gateway)
		{
		}

		/// <summary>
		/// The folder with the given id, or with root set the root folder (the first folder without
		/// a parent); null when there is none.
		/// </summary>
		public ReferenceCatalogFolder GetReferenceCatalog(int folderId, bool root)
		{
			SelectQueryBuilder select = BuildFoldersQuery();
			select.Top = 1;

			if (root)
			{
				select.WithTerm(Fields.ReferenceCatalog.ParentID, OperationType.Equal, 0);
				select.AddOrder(Fields.ReferenceCatalog.PK);
			}
			else
			{
				select.WithTerm(Fields.ReferenceCatalog.PK, OperationType.Equal, folderId);
			}

			using (new DatabaseSession(Database))
			using (DbDataReader reader = select.ExecuteReader())
			{
				if (!reader.Read())
					return null;

				return ReadFolder(reader);
			}
		}

		/// <summary>
		/// The whole catalog: every folder (ordered by id) with the references filed in it as Items.
		/// With loadItemsInfo each item also gets its reference's Guid, caption and flags, and items
		/// whose reference no longer exists are dropped. With includeUnfiled the references filed
		/// in no folder are returned in an extra folder with id 0 (clients attach them to the root).
		/// </summary>
		public List<ReferenceCatalogFolder> GetReferenceCatalog(bool loadItemsInfo, bool includeUnfiled)
		{
			var folders = new List<ReferenceCatalogFolder>();
			var foldersById = new Dictionary<int, ReferenceCatalogFolder>();
			var items = new List<ReferenceCatalogItem>();

			SelectQueryBuilder foldersQuery = BuildFoldersQuery();
			foldersQuery.AddOrder(Fields.ReferenceCatalog.PK);

			SelectQueryBuilder itemsQuery = SelectQueryBuilder.Create(SystemTables.ReferenceCatalogItems, Database)
				.AddField(Fields.ReferenceCatalogItems.ReferenceCatalogID)
				.AddField(Fields.ReferenceCatalogItems.GroupID);

			using (new DatabaseSession(Database))
			{
				using (DbDataReader reader = foldersQuery.ExecuteReader())
				{
					while (reader.Read())
					{
						var folder = ReadFolder(reader);
						folder.Items = new List<ReferenceCatalogItem>();
						folders.Add(folder);
						foldersById[folder.Key.Id] = folder;
					}
				}

				using (DbDataReader reader = itemsQuery.ExecuteReader())
				{
					while (reader.Read())
						items.Add(new ReferenceCatalogItem { ReferenceCatalogId = reader.GetInt32(0), GroupId = reader.GetInt32(1) });
				}
			}

			Dictionary<int, ParameterGroup> references = null;
			if (loadItemsInfo || includeUnfiled)
			{
				references = new ParameterGroupsGateway(this).GetParameterGroups(ParameterGroupType.Reference)
					.GroupBy(group => group.Key.Id).ToDictionary(g => g.Key, g => g.First());
			}

			var filed = new HashSet<int>();
			foreach (ReferenceCatalogItem item in items)
			{
				// Rows of a folder that no longer exists file the reference nowhere.
				if (!foldersById.TryGetValue(item.ReferenceCatalogId, out ReferenceCatalogFolder folder))
					continue;

				if (loadItemsInfo && !FillItem(item, references))
					continue;

				folder.Items.Add(item);
				filed.Add(item.GroupId);
			}

			if (includeUnfiled)
			{
				var unfiled = new ReferenceCatalogFolder { Name = string.Empty, Items = new List<ReferenceCatalogItem>() };
				foreach (ParameterGroup reference in references.Values.Where(group => !filed.Contains(group.Key.Id)))
				{
					var item = new ReferenceCatalogItem { GroupId = reference.Key.Id };
					if (!loadItemsInfo || FillItem(item, references))
						unfiled.Items.Add(item);
				}

				folders.Add(unfiled);
			}

			return folders;
		}

		/// <summary>
		/// The folders' id, Guid, name and parent, in the order ReadFolder reads them.
		/// </summary>
		private SelectQueryBuilder BuildFoldersQuery() => SelectQueryBuilder.Create(SystemTables.ReferenceCatalog, Database)
			.AddField(Fields.ReferenceCatalog.PK)
			.AddField(Fields.ReferenceCatalog.Guid)
			.AddField(Fields.ReferenceCatalog.Name)
			.AddField(Fields.ReferenceCatalog.ParentID);

		private static ReferenceCatalogFolder ReadFolder(DbDataReader reader) => new ReferenceCatalogFolder
		{
			Key = new GuidKey(reader.GetInt32(0), reader.IsDBNull(1) ? Guid.Empty : reader.GetGuid(1)),
			Name = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
			ParentId = reader.IsDBNull(3) ? 0 : reader.GetInt32(3),
		};

		private static bool FillItem(ReferenceCatalogItem item, Dictionary<int, ParameterGroup> references)
		{
			if (!references.TryGetValue(item.GroupId, out ParameterGroup group))
				return false;

			item.GroupGuid = group.Key.Guid;
			item.Caption = group.GetCaption();
			item.Visibility = group.Visibility;
			item.ActivityStatus = group.ActivityStatus;
			item.HierarchyType = group.HierarchyType;
			item.SupportsDesktop = group.SupportsDesktop;
			item.SupportsRecycleBin = group.SupportsRecycleBin;
			item.SupportsObjectsInstances = group.SupportsObjectsInstances;
			item.IsObjectsInstancesImpl = group.IsObjectsInstancesImpl;
			return true;
		}

		/// <summary>
		/// The insert that files the reference groupId in the folder folderId.
		/// </summary>
		public InsertQueryBuilder CreateReferenceCatalogItemQuery(DatabaseGateway database, int groupId, int folderId)
		{
			InsertQueryBuilder insert = InsertQueryBuilder.Create(SystemTables.ReferenceCatalogItems, database);
			insert.SetFieldValue(Fields.ReferenceCatalogItems.ReferenceCatalogID, folderId);
			insert.SetFieldValue(Fields.ReferenceCatalogItems.GroupID, groupId);
			return insert;
		}

		/// <summary>
		/// Stores the folder: a folder without an id is added (with a new Guid when it has none),
		/// an existing one gets its name and parent updated. Returns the folder's key.
		/// </summary>
		public GuidKey SaveFolder(ReferenceCatalogFolder folder)
		{
			if (folder == null)
				throw new ArgumentNullException(nameof(folder));

			if (folder.Key == null)
				folder.Key = new GuidKey(0, Guid.Empty);

			bool isInsert = folder.Key.Id <= 0;
			FieldValuesQueryBuilder query;
			if (isInsert)
			{
				query = InsertQueryBuilder.Create(SystemTables.ReferenceCatalog, Database);
				((InsertQueryBuilder)query).ReturnIdentity = true;

				if (folder.Key.Guid == Guid.Empty)
					folder.Key.Guid = Guid.NewGuid();

				query.SetFieldValue(Fields.ReferenceCatalog.Guid, query.Escape(folder.Key.Guid));
			}
			else
			{
				query = UpdateQueryBuilder.Create(SystemTables.ReferenceCatalog, Database);
				query.Where.AddTerm(Fields.ReferenceCatalog.PK, "=", folder.Key.Id);
			}

			query.SetFieldValue(Fields.ReferenceCatalog.Name, query.Escape(folder.Name ?? string.Empty, 255));
			query.SetFieldValue(Fields.ReferenceCatalog.ParentID, folder.ParentId);

			using (var session = new DatabaseSession(Database, "SaveReferenceCatalogFolder", true))
			{
				if (isInsert)
					folder.Key.Id = query.ExecuteInt();
				else
					query.ExecuteNonQuery();
				session.Commit();
			}

			return folder.Key;
		}

		/// <summary>
		/// Deletes the folder (found by id, or by Guid when the key has no id). The references filed
		/// in it become unfiled and its subfolders move up to its parent. False when there is no
		/// such folder.
		/// </summary>
		public bool DeleteFolder(GuidKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			using (var session = new DatabaseSession(Database, "DeleteReferenceCatalogFolder", true))
			{
				SelectQueryBuilder select = SelectQueryBuilder.Create(SystemTables.ReferenceCatalog, Database)
					.AddField(Fields.ReferenceCatalog.PK)
					.AddField(Fields.ReferenceCatalog.ParentID);
				if (key.Id > 0)
					select.WithTerm(Fields.ReferenceCatalog.PK, OperationType.Equal, key.Id);
				else
					select.WithTerm(Fields.ReferenceCatalog.Guid, OperationType.Equal, select.Escape(key.Guid));

				int folderId, parentId;
				using (DbDataReader reader = select.ExecuteReader())
				{
					if (!reader.Read())
						return false;
					folderId = reader.GetInt32(0);
					parentId = reader.IsDBNull(1) ? 0 : reader.GetInt32(1);
				}

				UpdateQueryBuilder children = UpdateQueryBuilder.Create(SystemTables.ReferenceCatalog, Database);
				children.SetFieldValue(Fields.ReferenceCatalog.ParentID, parentId);
				children.Where.AddTerm(Fields.ReferenceCatalog.ParentID, "=", folderId);
				children.ExecuteNonQuery();

				DeleteQueryBuilder items = DeleteQueryBuilder.Create(SystemTables.ReferenceCatalogItems, Database);
				items.Where.AddTerm(Fields.ReferenceCatalogItems.ReferenceCatalogID, "=", folderId);
				items.ExecuteNonQuery();

				DeleteQueryBuilder folder = DeleteQueryBuilder.Create(SystemTables.ReferenceCatalog, Database);
				folder.Where.AddTerm(Fields.ReferenceCatalog.PK, "=", folderId);
				bool deleted = folder.ExecuteNonQuery() > 0;
				session.Commit();
				return deleted;
			}
		}

		/// <summary>
		/// Puts the folder under newParentFolderId (0: the top level). A folder can't be moved
		/// into itself or into one of its own subfolders.
		/// </summary>
		public void MoveFolder(int folderId, int newParentFolderId)
		{
			var visited = new HashSet<int>();
			for (int id = newParentFolderId; id > 0 && visited.Add(id);)
			{
				if (id == folderId)
					throw Fault.Build(SelroLia.DOCs.Common.FaultType.MovingCatalogFolderInItselfError);
				id = GetReferenceCatalog(id, false)?.ParentId ?? 0;
			}

			UpdateQueryBuilder query = UpdateQueryBuilder.Create(SystemTables.ReferenceCatalog, Database);
			query.SetFieldValue(Fields.ReferenceCatalog.ParentID, newParentFolderId);
			query.Where.AddTerm(Fields.ReferenceCatalog.PK, "=", folderId);

			using (var session = new DatabaseSession(Database, "MoveReferenceCatalogFolder", true))
			{
				query.ExecuteNonQuery();
				session.Commit();
			}
		}

		/// <summary>
		/// Files the reference groupId in the folder folderId only (folderId 0: in no folder).
		/// </summary>
		public void MoveReferenceCatalogItem(int groupId, int folderId)
		{
			using (var session = new DatabaseSession(Database, "MoveReferenceCatalogItem", true))
			{
				DeleteQueryBuilder delete = DeleteQueryBuilder.Create(SystemTables.ReferenceCatalogItems, Database);
				delete.Where.AddTerm(Fields.ReferenceCatalogItems.GroupID, "=", groupId);
				delete.ExecuteNonQuery();

				if (folderId > 0)
					CreateReferenceCatalogItemQuery(Database, groupId, folderId).ExecuteNonQuery();
				session.Commit();
			}
		}

		/// <summary>
		/// The id of the folder at path (names split by '\\' or '/') below the root folder; the
		/// folders missing on the way are created. An empty path gives the root folder (0 when the
		/// catalog has none).
		/// </summary>
		public int CreateFolderPath(string path)
		{
			ReferenceCatalogFolder root = GetReferenceCatalog(0, true);
			int parentId = root?.Key.Id ?? 0;
			if (string.IsNullOrEmpty(path))
				return parentId;

			foreach (string name in path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				SelectQueryBuilder select = SelectQueryBuilder.Create(SystemTables.ReferenceCatalog, Database)
					.AddField(Fields.ReferenceCatalog.PK);
				select.Top = 1;
				select.WithTerm(Fields.ReferenceCatalog.ParentID, OperationType.Equal, parentId);
				DbParameter nameParameter = Database.CreateParameter(ParameterTypeId.NVarChar, 255, name, false, ParameterTypeId.NVarChar, false);
				select.Parameters.Add(nameParameter);
				select.WithTerm(Fields.ReferenceCatalog.Name, OperationType.Equal, nameParameter.ParameterName);
				select.AddOrder(Fields.ReferenceCatalog.PK);

				int folderId;
				using (new DatabaseSession(Database))
					folderId = select.ExecuteInt();

				if (folderId <= 0)
					folderId = SaveFolder(new ReferenceCatalogFolder { Name = name, ParentId = parentId }).Id;

				parentId = folderId;
			}

			return parentId;
		}
	}
}
