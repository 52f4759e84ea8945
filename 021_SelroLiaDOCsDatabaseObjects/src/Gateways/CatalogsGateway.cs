/*
 * Reads and writes catalogs, their folders, folder items and catalog user links through the query
 * builders. GetReferenceCatalogs loads catalogs by reference, then their user GUIDs, and for
 * export also folders and folder objects via FillCatalogFolders. SaveCatalog finds an existing row
 * by key, inserts or updates it, then saves each folder through SaveFolder, remapping parent ids,
 * and finally links users. SaveFolder stores simple-folder objects through ChangeFolderObjects.
 * The column positions read by CreateCatalogFolder must match the field order produced by
 * BuildSelectFoldersQuery.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Exceptions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Catalogs;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup.Configuration;
using AppendModeOverride = SelroLia.DOCs.DatabaseObjects.Import.AppendModeOverride;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Builds on the Database connection and the current session's UserId inherited from Gateway;
	/// each public method opens its own DatabaseSession around its queries.
	/// </summary>
	public class CatalogsGateway : Gateway
	{
		public CatalogsGateway(DatabaseGateway database, ClientSessionData session) :
			base(database, session)
		{
		}

		public CatalogsGateway(Gateway gateway) :
			base(gateway)
		{
		}

		/// <summary>
		/// Returns catalogs keyed by database id and ordered by name. Users is always filled;
		/// Folders is filled only when forExport is true.
		/// </summary>
		public Dictionary<int, Catalog> GetReferenceCatalogs(int referenceId, bool forExport)
		{
			Dictionary<int, Catalog> catalogs = new Dictionary<int, Catalog>();

			// All Catalogs columns are added in enum order, so the reader indexes below follow
			// Fields.Catalogs order; index 2 is selected but not read.
			SelectQueryBuilder catalogsQuery = SelectQueryBuilder.Create<SystemTables>(SystemTables.Catalogs, Database);

			for (int i = 0; i < (int)Fields.Catalogs.Count; ++i)
			{
				catalogsQuery.AddField((Fields.Catalogs)i);
			}

			catalogsQuery.Where.AddTerm(Fields.Catalogs.ReferenceID, "=", referenceId);

			// Export keeps only rows whose UserID is 0; otherwise rows with UserID 0 or the
			// current session's UserId are returned.
			if (forExport)
			{
				catalogsQuery.Where.AddTerm(Fields.Catalogs.UserID, "=", 0);
			}
			else
			{
				catalogsQuery.Where.AddOneOfTerm(Fields.Catalogs.UserID, new int[] { 0, UserId });
			}

			catalogsQuery.AddOrder(Fields.Catalogs.Name);

			using (new DatabaseSession(Database))
			{
				using (DbDataReader reader = catalogsQuery.ExecuteReader())
				{
					while (reader.Read())
					{
						Catalog catalog = new Catalog
						{
							Key = new GuidKey(reader.GetInt32(0), reader.GetGuid(1)),
							UserId = reader.GetInt32(3),
							Name = reader.GetString(4),
							UsersUseType = (ItemListUseType)reader.GetInt32(5)
						};

						// FillCatalogFolders adds into this list, so it must exist before that
						// call.
						if (forExport)
						{
							catalog.Folders = new List<CatalogFolder>();
						}

						catalog.Users = new List<Guid>();
						catalogs.Add(catalog.Key.Id, catalog);
					}
				}

				// The second query runs only when at least one catalog was found, because the id
				// filter needs a non-empty key set.
				if (catalogs.Count > 0)
				{
					ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(this);
					ParameterGroup usersGroup = groupsGateway.GetParameterGroup(SystemParameterGroups.Users);

					catalogsQuery = SelectQueryBuilder.Create<SystemTables>(SystemTables.CatalogUsers, "cu", Database);
					catalogsQuery.AddField("cu", Fields.CatalogUsers.CatalogID);
					catalogsQuery.AddField("u", SystemFields.Guid);

					// Catalog user rows are joined to the users parameter group to turn stored
					// numeric user ids into GUIDs; rows whose IsUser is not 1 are dropped.
					catalogsQuery.AddJoin(usersGroup, "u", JoinType.Inner).On.
						AddTerm("u", SystemFields.ID, "=", "cu", Fields.CatalogUsers.UserID);

					catalogsQuery.Where.AddOneOfTerm("cu", Fields.CatalogUsers.CatalogID, catalogs.Keys);
					catalogsQuery.Where.AddTerm("u", SystemFields.IsUser, "=", 1);

					using (DbDataReader reader = catalogsQuery.ExecuteReader())
					{
						while (reader.Read())
						{
							// The indexer cannot miss, because the query is limited to catalog ids
							// already in the dictionary.
							catalogs[reader.GetInt32(0)].Users.Add(reader.GetGuid(1));
						}
					}
				}

				// Runs inside the same DatabaseSession as the two queries above.
				if (forExport && catalogs.Count > 0)
				{
					FillCatalogFolders(catalogs);
				}
			}

			return catalogs;
		}

		/// <summary>
		/// When readIcons is false the Icon column comes back as NULL, so Icon stays null in each
		/// folder.
		/// </summary>
		public List<CatalogFolder> GetCatalogFolders(int catalogId, bool readIcons)
		{
			List<CatalogFolder> folders = new List<CatalogFolder>();

			SelectQueryBuilder folderQuery = BuildSelectFoldersQuery(new int[] { catalogId }, readIcons);

			using (new DatabaseSession(Database))
			{
				using (DbDataReader reader = folderQuery.ExecuteReader())
				{
					while (reader.Read())
					{
						folders.Add(CreateCatalogFolder(reader));
					}
				}
			}

			return folders;
		}

		/// <summary>
		/// Returns the saved key with its database id. Existing rows are matched by the key's id or
		/// Guid; a key that matches nothing is inserted, and its Guid is kept if it has one.
		/// </summary>
		public GuidKey SaveCatalog(int referenceId, Catalog catalog, ImportContext importContext)
		{
			bool isInsert = catalog.Key.IsEmpty;

			if (!isInsert)
			{
				SelectQueryBuilder checkExisting = SelectQueryBuilder.Create<SystemTables>(SystemTables.Catalogs, Database);
				checkExisting.Top = 1;
				checkExisting.AddField(Fields.Catalogs.PK);
				checkExisting.AddKeyTerm(catalog.Key, Fields.Catalogs.PK, Fields.Catalogs.Guid);

				using (new DatabaseSession(Database))
				{
					catalog.Key.Id = checkExisting.ExecuteInt();
				}

				// ExecuteInt yields 0 or less when no row matched, so a non-empty key from another
				// database turns into an insert.
				isInsert = catalog.Key.Id <= 0;
			}

			FieldValuesQueryBuilder query;

			if (isInsert)
			{
				query = InsertQueryBuilder.Create<SystemTables>(SystemTables.Catalogs, Database);
				((InsertQueryBuilder)query).ReturnIdentity = true;

				// A new Guid is made only when none was supplied, so imported catalogs keep their
				// source Guid.
				if (catalog.Key.Guid == Guid.Empty)
				{
					catalog.Key.Guid = Guid.NewGuid();
				}

				query.SetFieldValue(Fields.Catalogs.Guid, query.Escape(catalog.Key.Guid));
				query.SetFieldValue(Fields.Catalogs.ReferenceID, referenceId);
			}
			else
			{
				query = UpdateQueryBuilder.Create<SystemTables>(SystemTables.Catalogs, Database);
				query.Where.AddTerm(Fields.Catalogs.PK, "=", catalog.Key.Id);
			}

			query.SetFieldValue(Fields.Catalogs.UserID, catalog.UserId);
			// The name is escaped with 255 passed as the length; a null name is stored as an empty
			// string.
			query.SetFieldValue(Fields.Catalogs.Name, query.Escape(catalog.Name ?? String.Empty, 255));
			query.SetFieldValue(Fields.Catalogs.UsersUseType, (int)catalog.UsersUseType);

			// Everything below runs in one named session that is committed only at the end; an
			// exception before Commit skips the commit.
			using (DatabaseSession session = new DatabaseSession(Database, "SaveCatalog", true))
			{
				// In Catalogs append mode an existing catalog is neither updated nor
				// stripped of its users. Users and new folders are still added below.
				bool writeObject = isInsert || (importContext == null) || !importContext.IsAppendMode(AppendModeOverride.Catalogs);

				if (isInsert)
				{
					catalog.Key.Id = query.ExecuteInt();
				}
				else
				if (writeObject)
				{
					// Existing user links are deleted after the update, so the insert below
					// rebuilds them exactly from catalog.Users.
					query.ExecuteNonQuery();
					DeleteQueryBuilder deleteUsers = DeleteQueryBuilder.Create<SystemTables>(SystemTables.CatalogUsers, Database);
					deleteUsers.Where.AddTerm(Fields.CatalogUsers.CatalogID, "=", catalog.Key.Id);
					deleteUsers.ExecuteNonQuery();
				}

				// An insert that returned no positive id skips folders and users.
				if (catalog.Key.Id > 0)
				{
					if (importContext != null)
					{
						importContext.RegisterImportedObject(catalog.Key, 0, ImportedObjectType.Catalog, writeObject);
					}

					if (catalog.Folders != null)
					{
						// Maps each folder's source id to the id SaveFolder returned. A parent
						// must appear before its children: with source folders 10 and 11 (parent
						// 10), 10 saved as 57 gives map {10→57}, and 11 is stored with ParentId
						// 57.
						Dictionary<int, int> folderMap =
							new Dictionary<int, int>(catalog.Folders.Count);
						foreach (CatalogFolder folder in catalog.Folders)
						{
							int sourceFolderId = folder.Key.Id;

							if (importContext != null)
							{
								// During import the source id is dropped, so SaveFolder matches
								// the folder by its Guid or inserts it.
								folder.Key.Id = 0;

								if (folder.ParentId != 0)
								{
									int targetFolderId;

									// A parent not yet in the map, or saved with id 0, stops the
									// whole import with InvalidStructureException before Commit.
									if (!folderMap.TryGetValue(folder.ParentId, out targetFolderId) || (targetFolderId == 0))
									{
										throw new InvalidStructureException(
											String.Format(Texts.ImportedParentCatalogFolderNotFound, folder.ParentId));
									}

									folder.ParentId = targetFolderId;
								}
							}

							GuidKey folderKey = SaveFolder(catalog.Key.Id, folder, importContext);

							// Folders without a source id cannot be parents of later folders, so
							// they are not mapped.
							if (sourceFolderId != 0)
							{
								folderMap.Add(sourceFolderId, folderKey.Id);
							}
						}
					}

					if ((catalog.Users != null) && (catalog.Users.Count > 0))
					{
						ParameterGroupsGateway gateway = new ParameterGroupsGateway(this);
						ParameterGroup catalogUsersGroup = gateway.GetParameterGroup(SystemParameterGroups.Users);

						// Builds an INSERT ... SELECT from the users group: one CatalogUsers row
						// per user whose Guid is in catalog.Users and whose IsUser is 1. GUIDs
						// that match no user add nothing.
						InsertSelectQueryBuilder query2 = InsertSelectQueryBuilder.Create(Table(SystemTables.CatalogUsers), Table(catalogUsersGroup, true), Database);
						query2.SetFieldValue(Fields.CatalogUsers.CatalogID, catalog.Key.Id.ToString());
						query2.SetFieldValue(Fields.CatalogUsers.UserID, Field(catalogUsersGroup, SystemFields.ID));
						query2.Where.AddOneOfTerm(Field(catalogUsersGroup, SystemFields.Guid), catalog.Users);
						query2.Where.AddTerm(catalogUsersGroup, SystemFields.IsUser, "=", 1);

						SelectQueryBuilder select = SelectQueryBuilder.Create<SystemTables>(SystemTables.CatalogUsers, Database);
						select.AddField(Fields.CatalogUsers.UserID);
						select.Where.AddTerm(Fields.CatalogUsers.CatalogID, "=", catalog.Key.Id);

						// Negated subquery skips users already linked to this catalog, which
						// matters in append mode, where existing links were not deleted.
						query2.Where.AddOneOfTerm(Field(catalogUsersGroup, SystemFields.ID), select).Not = true;
						query2.ExecuteNonQuery();
					}
				}

				session.Commit();
			}

			return catalog.Key;
		}

		/// <summary>
		/// True when at least one row was deleted.
		/// </summary>
		public bool DeleteCatalog(int catalogId)
		{
			DeleteQueryBuilder delete = DeleteQueryBuilder.Create<SystemTables>(SystemTables.Catalogs, Database);
			delete.Where.AddTerm(Fields.Catalogs.PK, "=", catalogId);

			using (new DatabaseSession(Database))
			{
				return delete.ExecuteNonQuery() > 0;
			}
		}

		public bool DeleteCatalog(Guid catalogGuid)
		{
			DeleteQueryBuilder delete = DeleteQueryBuilder.Create<SystemTables>(SystemTables.Catalogs, Database);
			delete.Where.AddTerm(Fields.Catalogs.Guid, "=", delete.Escape(catalogGuid));

			using (new DatabaseSession(Database))
			{
				return delete.ExecuteNonQuery() > 0;
			}
		}

		/// <summary>
		/// Returns the folder key with its database id. In Catalogs append mode an existing folder
		/// is returned unchanged, with its objects untouched.
		/// </summary>
		public GuidKey SaveFolder(int catalogId, CatalogFolder folder, ImportContext importContext)
		{
			bool isInsert = folder.Key.IsEmpty;

			if (!isInsert)
			{
				SelectQueryBuilder checkExisting = SelectQueryBuilder.Create<SystemTables>(SystemTables.CatalogFolders, Database);
				checkExisting.Top = 1;
				checkExisting.AddField(Fields.CatalogFolders.PK);
				checkExisting.AddKeyTerm(folder.Key, Fields.CatalogFolders.PK, Fields.CatalogFolders.Guid);

				using (new DatabaseSession(Database))
				{
					folder.Key.Id = checkExisting.ExecuteInt();
				}

				isInsert = folder.Key.Id <= 0;
			}

			if (!isInsert && (importContext != null) && importContext.IsAppendMode(
				AppendModeOverride.Catalogs))
			{
				return folder.Key;
			}

			FieldValuesQueryBuilder query;

			if (isInsert)
			{
				query = InsertQueryBuilder.Create<SystemTables>(SystemTables.CatalogFolders, Database);
				((InsertQueryBuilder)query).ReturnIdentity = true;

				if (folder.Key.Guid == Guid.Empty)
				{
					folder.Key.Guid = Guid.NewGuid();
				}

				query.SetFieldValue(Fields.CatalogFolders.Guid, query.Escape(folder.Key.Guid));
				query.SetFieldValue(Fields.CatalogFolders.CatalogID, catalogId);
			}
			else
			{
				query = UpdateQueryBuilder.Create<SystemTables>(SystemTables.CatalogFolders, Database);
				query.Where.AddTerm(Fields.CatalogFolders.PK, "=", folder.Key.Id);
			}

			query.SetFieldValue(Fields.CatalogFolders.ParentID, folder.ParentId);
			query.SetFieldValue(Fields.CatalogFolders.Type, (int)folder.Type);
			query.SetFieldValue(Fields.CatalogFolders.Name, query.Escape(folder.Name ?? String.Empty, 255));
			query.SetFieldValue(Fields.CatalogFolders.Properties, (int)folder.Properties);

			// Filter is written only for search folders and only when present;
			// ParameterSearchFolder is stored as an empty string when null.
			if (folder.Type == CatalogFolderType.Search)
			{
				if (folder.Filter != null)
				{
					query.SetFieldValue(Fields.CatalogFolders.Filter, query.Escape(folder.Filter));
				}

				query.SetFieldValue(Fields.CatalogFolders.ParameterSearchFolder, query.Escape(folder.ParameterSearchFolder ?? String.Empty));
			}

			// A null or empty icon is stored as NULL with CustomIcon 0; any other icon sets
			// CustomIcon 1.
			if (folder.Icon.IsNullOrEmpty())
			{
				query.SetFieldValue(Fields.CatalogFolders.Icon, Database.ValuesManager.NullValueString);
				query.SetFieldValue(Fields.CatalogFolders.CustomIcon, 0);
			}
			else
			{
				query.SetFieldValue(Fields.CatalogFolders.Icon, query.Escape(folder.Icon));

				if (folder.Icon != null)
				{
					query.SetFieldValue(Fields.CatalogFolders.CustomIcon, 1);
				}
			}

			// Called from SaveCatalog, this session opens while the catalog's session is still
			// active.
			using (DatabaseSession session = new DatabaseSession(Database, "SaveCatalogFolder", true))
			{
				if (isInsert)
				{
					folder.Key.Id = query.ExecuteInt();
				}
				else
				{
					query.ExecuteNonQuery();
				}

				// Objects are linked only for simple folders that got a positive id; nothing is
				// removed from the folder.
				if ((folder.Objects != null) && (folder.Key.Id > 0) && (folder.Type == CatalogFolderType.Simple))
				{
					ChangeFolderObjects(folder.Key.Id, folder.Objects, null);
				}

				session.Commit();
			}

			return folder.Key;
		}

		public bool DeleteFolder(int folderId)
		{
			DeleteQueryBuilder delete = DeleteQueryBuilder.Create<SystemTables>(SystemTables.CatalogFolders, Database);
			delete.Where.AddTerm(Fields.CatalogFolders.PK, "=", folderId);

			using (new DatabaseSession(Database))
			{
				return delete.ExecuteNonQuery() > 0;
			}
		}

		public bool DeleteFolder(Guid folderGuid)
		{
			DeleteQueryBuilder delete = DeleteQueryBuilder.Create<SystemTables>(SystemTables.CatalogFolders, Database);
			delete.WithTerm(Fields.CatalogFolders.Guid, OperationType.Equal, delete.Escape(folderGuid));
			// Runs without a DatabaseSession wrapper and passes true to ExecuteNonQuery.
			return delete.ExecuteNonQuery(true) > 0;
		}

		/// <summary>
		/// Deletes the folder with this Guid and all its descendants in one statement. For folder 5
		/// with children 7 and 8, and 9 under 7, the recursive expression collects {5, 7, 8, 9},
		/// and all four rows are deleted.
		/// </summary>
		public bool DeleteFolderRecursive(Guid folderGuid)
		{
			// Выбираем id удаляемой папки и id родительской папки.
			SelectQueryBuilder initialQuery = SelectQueryBuilder.Create<SystemTables>(SystemTables.CatalogFolders, Database);
			initialQuery.Where.AddTerm(Fields.CatalogFolders.Guid, OperationType.Equal, initialQuery.Escape(folderGuid));
			initialQuery.AddField(Fields.CatalogFolders.PK);
			initialQuery.AddField(Fields.CatalogFolders.ParentID);

			// Глобальная временная таблица.
			string tableName = Field(UniqueNaming.GenerateGlobalTempTableName());

			// Для получения глобальной временной таблицы (СТЕ выражения будут работать с этой таблицей).
			SelectQueryBuilder selectGetTempTableQuery = SelectQueryBuilder.Create(Database);
			selectGetTempTableQuery.TableName = tableName;

			// The recursive step joins CatalogFolders to the rows already collected under the
			// generated name, taking folders whose ParentID equals a collected PK.
			selectGetTempTableQuery.AddJoin(selectGetTempTableQuery.Table(SystemTables.CatalogFolders), JoinType.Inner).On.
				AddTermEquals(SystemTables.CatalogFolders, Fields.CatalogFolders.ParentID, tableName, Fields.CatalogFolders.PK);

			selectGetTempTableQuery.AddField(SystemTables.CatalogFolders, Fields.CatalogFolders.PK);
			selectGetTempTableQuery.AddField(SystemTables.CatalogFolders, Fields.CatalogFolders.ParentID);

			// Выбираем id удаляемой папки из глобальной временной таблицы.
			SelectQueryBuilder finalQuery = SelectQueryBuilder.Create(tableName, Database);
			finalQuery.AddField(Fields.CatalogFolders.PK);

			// Выполняем рекурсивное удаление.
			DeleteQueryBuilder delete = DeleteQueryBuilder.Create<SystemTables>(SystemTables.CatalogFolders, Database);

			delete.RecursiveQuery = new CTEQueryBuilder(selectGetTempTableQuery.TableName, delete).
				AddField(Fields.CatalogFolders.PK).
				AddField(Fields.CatalogFolders.ParentID);
			// The anchor select comes first and the recursive select second, as the recursive
			// expression needs.
			delete.RecursiveQuery.RecursiveUnion.AddSelectQuery(initialQuery);
			delete.RecursiveQuery.RecursiveUnion.AddSelectQuery(selectGetTempTableQuery);

			delete.Where.AddOneOfTerm(Fields.CatalogFolders.PK, finalQuery);

			// Returns false when the Guid matched no folder.
			return delete.ExecuteNonQuery() > 0;
		}

		/// <summary>
		/// Deletes run before adds, so an id in both lists ends up linked. Returns the ids whose
		/// insert affected no row, including ones already present, or null when there are none or
		/// addObjects is null.
		/// </summary>
		public List<int> ChangeFolderObjects(int folderId, List<int> addObjects, List<int> deleteObjects)
		{
			List<int> failedObjects = null;

			using (DatabaseSession session = new DatabaseSession(Database, "ChangeFolderObjects", true))
			{
				if (deleteObjects != null)
				{
					DeleteQueryBuilder delete = DeleteQueryBuilder.Create<SystemTables>(SystemTables.CatalogFolderItems, Database);
					delete.Where.AddTerm(Fields.CatalogFolderItems.CatalogFolderID, "=", folderId);
					delete.Where.AddOneOfTerm(Fields.CatalogFolderItems.ObjectID, deleteObjects);
					delete.ExecuteNonQuery();
				}

				if (addObjects != null)
				{
					failedObjects = new List<int>(addObjects.Count);

					// Добавление невыполняется, если уже имеется запись с таким folderId и objectId.
					foreach (int addObject in addObjects)
					{
						InsertQueryBuilder insert = InsertQueryBuilder.Create<SystemTables>(SystemTables.CatalogFolderItems, Database);
						// The not-exists check makes each insert affect zero rows when the pair
						// already exists, which is how duplicates reach failedObjects.
						insert.CheckNotExistsSelect = SelectQueryBuilder.Create<SystemTables>(SystemTables.CatalogFolderItems, Database);
						insert.CheckNotExistsSelect.AddField(Fields.CatalogFolderItems.ObjectID);
						insert.CheckNotExistsSelect.Where.AddTerm(Fields.CatalogFolderItems.CatalogFolderID, "=", folderId);
						insert.CheckNotExistsSelect.Where.AddTerm(Fields.CatalogFolderItems.ObjectID, "=", addObject);
						insert.SetFieldValue(Fields.CatalogFolderItems.CatalogFolderID, folderId);
						insert.SetFieldValue(Fields.CatalogFolderItems.ObjectID, addObject);

						if (insert.ExecuteNonQuery() <= 0)
						{
							failedObjects.Add(addObject);
						}
					}
				}

				session.Commit();
			}

			if (!failedObjects.IsNullOrEmpty())
			{
				return failedObjects;
			}

			return null;
		}

		/// <summary>
		/// Runs inside the caller's DatabaseSession and needs every catalog's Folders list already
		/// created.
		/// </summary>
		void FillCatalogFolders(Dictionary<int, Catalog> catalogs)
		{
			SelectQueryBuilder foldersQuery = BuildSelectFoldersQuery(catalogs.Keys, true);
			Dictionary<int, CatalogFolder> foldersWithObjects = new Dictionary<int, CatalogFolder>();

			using (DbDataReader reader = foldersQuery.ExecuteReader())
			{
				while (reader.Read())
				{
					CatalogFolder folder = CreateCatalogFolder(reader);
					// Column 3 is CatalogID, used to put each folder in its catalog; rows arrive
					// ordered by catalog id and then name.
					catalogs[reader.GetInt32(3)].Folders.Add(folder);
					if (folder.Type == CatalogFolderType.Simple)
					{
						folder.Objects = new List<int>();
						foldersWithObjects.Add(folder.Key.Id, folder);
					}
				}
			}

			// Only simple folders collect object ids; the items query is skipped when there are
			// none.
			if (foldersWithObjects.Count > 0)
			{
				SelectQueryBuilder selectItemsQuery = SelectQueryBuilder.Create<SystemTables>(SystemTables.CatalogFolderItems, Database);
				selectItemsQuery.AddField(Fields.CatalogFolderItems.CatalogFolderID);
				selectItemsQuery.AddField(Fields.CatalogFolderItems.ObjectID);
				selectItemsQuery.Where.AddOneOfTerm(Fields.CatalogFolderItems.CatalogFolderID, foldersWithObjects.Keys);

				using (DbDataReader reader = selectItemsQuery.ExecuteReader())
				{
					while (reader.Read())
					{
						foldersWithObjects[reader.GetInt32(0)].Objects.Add(reader.GetInt32(1));
					}
				}
			}
		}

		/// <summary>
		/// Reads by column position, so it depends on the full Fields.CatalogFolders order from
		/// BuildSelectFoldersQuery: 0 PK, 1 Guid, 2 ParentID, 4 Type, 5 Name, 6 Icon, 7 Properties,
		/// 8 Filter, 9 ParameterSearchFolder, 10 CustomIcon.
		/// </summary>
		static CatalogFolder CreateCatalogFolder(DbDataReader reader)
		{
			CatalogFolder folder = new CatalogFolder();
			folder.Key.Id = reader.GetInt32(0);
			folder.Key.Guid = reader.GetGuid(1);
			folder.ParentId = reader.GetInt32(2);
			folder.Type = (CatalogFolderType)reader.GetInt32(4);
			folder.Name = reader.GetString(5);

			if (!reader.IsDBNull(6))
			{
				folder.Icon = (byte[])reader.GetValue(6);
			}

			folder.Properties = (CatalogFolderProperties)reader.GetInt32(7);

			// Filter and ParameterSearchFolder are read only for search folders and stay unset for
			// others.
			if (folder.Type == CatalogFolderType.Search)
			{
				folder.Filter = reader.GetString(8);
				folder.ParameterSearchFolder = reader.GetString(9);
			}

			folder.CustomIcon = (reader.GetInt32(10) > 0);

			return folder;
		}

		SelectQueryBuilder BuildSelectFoldersQuery(IEnumerable<int> catalogIds, bool readIcons)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create<SystemTables>(SystemTables.CatalogFolders, Database);

			for (int i = 0; i < (int)Fields.CatalogFolders.Count; ++i)
			{
				// Putting a NULL literal in place of the Icon column keeps every later column at
				// the same index when icons are not read.
				if (!readIcons && (i == (int)Fields.CatalogFolders.Icon))
				{
					query.AddField(Database.ValuesManager.NullValueString);
				}
				else
				{
					query.AddField((Fields.CatalogFolders)i);
				}
			}

			query.Where.AddOneOfTerm(Fields.CatalogFolders.CatalogID, catalogIds);
			query.AddOrder(Fields.CatalogFolders.CatalogID);
			query.AddOrder(Fields.CatalogFolders.Name);

			return query;
		}
	}
}
