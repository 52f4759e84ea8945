/*
 * Reads, saves and deletes filter folders and filters in two system tables, using query builders
 * and the Database and UserId members inherited from Gateway. Each database call runs inside a
 * DatabaseSession scope. GetFolders may create the current user's root folder by calling
 * SaveFolder. SaveFolder and SaveFilter first check whether the given key exists in the table,
 * then build an insert or an update. Both public GetFilters overloads go through one private
 * method that runs in group mode or folder mode and reads different columns in each.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Шлюз к фильтрам.
    /// </summary>
    public class FiltersGateway : Gateway
    {
        public FiltersGateway(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
        }

        public FiltersGateway(Gateway gateway)
            : base(gateway)
        {
        }

        /// <summary>
        /// Получает список общих папок фильтров.
        /// </summary>
        /// <returns>Список общих папок фильтров.</returns>
        public List<FilterFolder> GetCommonFolders()
        {
            // A null name limits the query to rows with UserID 0 and turns off creation of the
            // default folder.
            return GetFolders(null);
        }

        /// <summary>
        /// Получает список папок фильтров.
        /// </summary>
        /// <param name="defaultPrivateFolderName">
        /// Имя папки фильтров по умолчанию, которая будет создана, если отсутствует у пользователя, или null, если создание папки по умолчанию не требуется.
        /// </param>
        /// <returns>Список папок фильтров.</returns>
        public List<FilterFolder> GetFolders(string defaultPrivateFolderName)
        {
            List<FilterFolder> folders = new List<FilterFolder>();

            SelectQueryBuilder select = SelectQueryBuilder.Create(SystemTables.FilterFolders, Database);
            // The positional reads below take ordinals 0 to 4 as key id, guid, parent, user and
            // name, so the enum range PK..Name must keep that order.
            for (int i = (int)Fields.FilterFolders.PK; i <= (int)Fields.FilterFolders.Name; i++)
            {
                select.AddField((Fields.FilterFolders)i);
            }

            // UserID 0 marks common folders. With a name given and UserId 7, for example, the
            // condition becomes UserID in (0, 7).
            if (string.IsNullOrEmpty(defaultPrivateFolderName))
            {
                // Запрос только общих папок
                select.Where.AddTerm(Fields.FilterFolders.UserID, "=", 0);
            }
            else
            {
                // Запрос общих папок и папок пользователя
                select.Where.AddOneOfTerm(Fields.FilterFolders.UserID, new[] { 0, UserId });
            }

            // One session covers both the read and the possible insert of the default folder.
            using (new DatabaseSession(Database))
            {
                bool privateFolderFound = false;

                using (DbDataReader reader = select.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        FilterFolder folder = new FilterFolder();
                        folder.Key.Id = reader.GetInt32(0);
                        folder.Key.Guid = reader.GetGuid(1);
                        folder.ParentId = reader.GetInt32(2);
                        folder.UserId = reader.GetInt32(3);
                        folder.Name = reader.GetString(4);
                        folders.Add(folder);

                        // A private root is a folder with ParentId 0 that belongs to the current
                        // user. Finding one means no default folder is created.
                        if (folder.ParentId == 0 && folder.UserId == UserId)
                        {
                            privateFolderFound = true;
                        }
                    }
                }

                // A folder is created only when a name was given, no root was found and UserId is
                // positive, so user 0 never gets one.
                if (!string.IsNullOrEmpty(defaultPrivateFolderName) && !privateFolderFound && UserId > 0)
                {
                    // Создаем папку с именем по умолчанию для фильтров текущего пользователя
                    FilterFolder folder = new FilterFolder();
                    folder.Name = defaultPrivateFolderName;
                    folder.UserId = UserId;
                    // The new folder is added to the result only when SaveFolder returns a
                    // positive identity.
                    if (SaveFolder(folder).Id > 0)
                    {
                        folders.Add(folder);
                    }
                }
            }

            return folders;
        }

        /// <summary>
        /// Записывает в базу папку фильтров.
        /// </summary>
        /// <param name="folder">Папка фильтров.</param>
        /// <returns>Идентификатор папки фильтров.</returns>
        public GuidKey SaveFolder(FilterFolder folder)
        {
            // A key reported empty goes straight to insert. Otherwise the stored row is first
            // looked up through AddKeyTerm on the PK and Guid fields.
            bool isNew = folder.Key.IsEmpty;

            // Если ключ задан, но такой папки в базе нет, запись будет добавлена, как новая
            if (!isNew)
            {
                // Запросом проверяем, существует ли папка с таким ключом
                SelectQueryBuilder select = SelectQueryBuilder.Create(SystemTables.FilterFolders, Database);
                select.Top = 1;
                select.AddField(Fields.FilterFolders.PK);
                select.AddKeyTerm(folder.Key, Fields.FilterFolders.PK, Fields.FilterFolders.Guid);
                using (new DatabaseSession(Database))
                {
                    // Key.Id is overwritten with the PK that was found. A result of 0 or less
                    // turns the save into an insert that keeps the caller's non-empty Guid.
                    folder.Key.Id = select.ExecuteInt();
                }
                isNew = folder.Key.Id <= 0;
            }

            FieldValuesQueryBuilder builder;

            if (isNew)
            {
                // ReturnIdentity makes ExecuteInt below return the new row's PK.
                builder = InsertQueryBuilder.Create(SystemTables.FilterFolders, Database);
                ((InsertQueryBuilder)builder).ReturnIdentity = true;
                // An empty Guid is replaced before the insert, so an inserted folder always
                // carries a generated or given guid.
                if (folder.Key.Guid == Guid.Empty)
                {
                    folder.Key.Guid = Guid.NewGuid();
                }
                builder.SetFieldValue(Fields.FilterFolders.Guid, builder.Escape(folder.Key.Guid));
                // For the current user's root folder, the insert gets a not-exists select on
                // ParentID 0 and this UserID as its check.
                if (folder.ParentId == 0 && folder.UserId == UserId && UserId > 0)
                {
                    builder.CheckNotExistsSelect = SelectQueryBuilder.Create(SystemTables.FilterFolders, Database);
                    builder.CheckNotExistsSelect.AddField(Fields.FilterFolders.PK);
                    builder.CheckNotExistsSelect.Where.AddTerm(Fields.FilterFolders.ParentID, "=", 0);
                    builder.CheckNotExistsSelect.Where.AddTerm(Fields.FilterFolders.UserID, "=", UserId);
                }
            }
            else
            {
                builder = UpdateQueryBuilder.Create(SystemTables.FilterFolders, Database);
                // The update targets the PK resolved above, not the guid.
                builder.Where.AddTerm(Fields.FilterFolders.PK, "=", folder.Key.Id);
            }

            builder.SetFieldValue(Fields.FilterFolders.ParentID, folder.ParentId);
            builder.SetFieldValue(Fields.FilterFolders.UserID, folder.UserId);
            // A null name is stored as an empty string, escaped with a length of 255.
            builder.SetFieldValue(Fields.FilterFolders.Name, builder.Escape(folder.Name ?? string.Empty, 255));

            // An insert stores the returned identity in Key.Id. The row count of an update is not
            // used.
            using (new DatabaseSession(Database))
            {
                if (isNew)
                {
                    folder.Key.Id = builder.ExecuteInt();
                }
                else
                {
                    builder.ExecuteNonQuery();
                }
            }

            // The returned key carries the resolved Id and the Guid, including any generated one.
            return folder.Key;
        }

        /// <summary>
        /// Удаляет папку фильтров.
        /// </summary>
        /// <param name="folderId">Идентификатор папки фильтров.</param>
        /// <returns>Признак наличия измененных данных.</returns>
        public bool DeleteFolder(int folderId)
        {
            DeleteQueryBuilder builder = DeleteQueryBuilder.Create(SystemTables.FilterFolders, Database);
            builder.Where.AddTerm(Fields.FilterFolders.PK, "=", folderId);
            using (new DatabaseSession(Database))
            {
                // Returns true when at least one row was removed, and false for an unknown id.
                // Only the FilterFolders row with this PK is targeted.
                return builder.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Получает список фильтров.
        /// </summary>
        /// <param name="groupId">Идентификатор группы, в которой расположены фильтры.</param>
        /// <returns>Список фильтров.</returns>
        public List<Filter> GetFilters(int groupId)
        {
            // A positive group id selects group mode.
            return GetFilters(groupId, null);
        }

        /// <summary>
        /// Получает список фильтров.
        /// </summary>
        /// <param name="folderIds">Список идентификаторов папок, в которых расположены фильтры.</param>
        /// <returns>Список фильтров.</returns>
        public List<Filter> GetFilters(IEnumerable<int> folderIds)
        {
            // Group id 0 selects folder mode, where rows are matched against the listed folder
            // ids.
            return GetFilters(0, folderIds);
        }

        private List<Filter> GetFilters(int groupId, IEnumerable<int> folderIds)
        {
            List<Filter> filters = new List<Filter>();

            SelectQueryBuilder select = SelectQueryBuilder.Create(SystemTables.Filters, Database);
            // Adds every field from PK through Sorting. The reads below use ordinals 0 to 8 in
            // that order.
            for (int i = (int)Fields.Filters.PK; i <= (int)Fields.Filters.Sorting; i++)
            {
                select.AddField((Fields.Filters)i);
            }

            // Group mode fetches filters of the group, with WhenIsNull applied to FolderID, owned
            // by user 0 or the current user. When UserId is 0, only user-0 rows are fetched.
            if (groupId > 0)
            {
                select.Where.AddTerm(Fields.Filters.GroupID, "=", groupId);
                select.WhenIsNull(Fields.Filters.FolderID);
                if (UserId == 0)
                {
                    select.Where.AddTerm(Fields.Filters.UserID, "=", 0);
                }
                else
                {
                    select.Where.AddOneOfTerm(Fields.Filters.UserID, new[] { 0, UserId });
                }
            }
            else
            {
                // Folder mode applies WhenIsNull to GroupID and matches FolderID against any of
                // the given ids.
                select.WhenIsNull(Fields.Filters.GroupID);
                select.Where.AddOneOfTerm(Fields.Filters.FolderID, folderIds);
            }

            using (new DatabaseSession(Database))
            using (DbDataReader reader = select.ExecuteReader())
            {
                while (reader.Read())
                {
                    Filter filter = new Filter();
                    filter.Key.Id = reader.GetInt32(0);
                    filter.Key.Guid = reader.GetGuid(1);
                    filter.UserId = reader.GetInt32(2);
                    filter.Name = reader.GetString(5);
                    filter.FilterData = reader.GetString(6);

                    // Group mode fills only GroupId. Folder mode fills FolderId, Output and
                    // Sorting, so these stay unset on filters read by group.
                    if (groupId > 0)
                    {
                        filter.GroupId = reader.GetInt32(3);
                    }
                    else
                    {
                        filter.FolderId = reader.GetInt32(4);
                        filter.Output = reader.GetString(7);
                        filter.Sorting = reader.GetString(8);
                    }

                    filters.Add(filter);
                }
            }

            return filters;
        }

        /// <summary>
        /// Записывает в базу фильтр.
        /// </summary>
        /// <param name="filter">Фильтр.</param>
        /// <returns>Идентификатор фильтра.</returns>
        public GuidKey SaveFilter(Filter filter)
        {
            // Follows the same pattern as SaveFolder: if a non-empty key has no stored row, the
            // filter is inserted as new and keeps its Guid.
            bool isNew = filter.Key.IsEmpty;

            // Если ключ задан, но в БД нет фильтра с таков идентификатором, запись будет добавлена, как новый фильтр
            if (!isNew)
            {
                // Запросом проверяем, существует ли фильтр с таким ключом
                SelectQueryBuilder select = SelectQueryBuilder.Create(SystemTables.Filters, Database);
                select.Top = 1;
                select.AddField(Fields.Filters.PK);
                select.AddKeyTerm(filter.Key, Fields.Filters.PK, Fields.Filters.Guid);
                using (new DatabaseSession(Database))
                {
                    filter.Key.Id = select.ExecuteInt();
                }
                isNew = filter.Key.Id <= 0;
            }

            FieldValuesQueryBuilder builder;

            if (isNew)
            {
                builder = InsertQueryBuilder.Create(SystemTables.Filters, Database);
                ((InsertQueryBuilder)builder).ReturnIdentity = true;

                if (filter.Key.Guid == Guid.Empty)
                {
                    filter.Key.Guid = Guid.NewGuid();
                }
                builder.SetFieldValue(Fields.Filters.Guid, builder.Escape(filter.Key.Guid));

                // GroupID is written only on insert and only when positive, so an update never
                // changes a filter's group.
                if (filter.GroupId > 0)
                {
                    builder.SetFieldValue(Fields.Filters.GroupID, filter.GroupId);
                }
            }
            else
            {
                builder = UpdateQueryBuilder.Create(SystemTables.Filters, Database);
                builder.Where.AddTerm(Fields.Filters.PK, "=", filter.Key.Id);
            }

            builder.SetFieldValue(Fields.Filters.Name, builder.Escape(filter.Name ?? string.Empty, 255));
            builder.SetFieldValue(Fields.Filters.UserID, filter.UserId);

            // Folder, filter data, output and sorting are written only when set. A zero folder or
            // a null text leaves the stored value unchanged on update and unspecified on insert.
            if (filter.FolderId > 0)
            {
                builder.SetFieldValue(Fields.Filters.FolderID, filter.FolderId);
            }

            if (filter.FilterData != null)
            {
                builder.SetFieldValue(Fields.Filters.Filter, builder.Escape(filter.FilterData));
            }

            if (filter.Output != null)
            {
                builder.SetFieldValue(Fields.Filters.Output, builder.Escape(filter.Output));
            }

            if (filter.Sorting != null)
            {
                builder.SetFieldValue(Fields.Filters.Sorting, builder.Escape(filter.Sorting));
            }

            // An insert stores the new identity in Key.Id. An update only runs the statement.
            using (new DatabaseSession(Database))
            {
                if (isNew)
                {
                    filter.Key.Id = builder.ExecuteInt();
                }
                else
                {
                    builder.ExecuteNonQuery();
                }
            }

            return filter.Key;
        }

        /// <summary>
        /// Удаляет фильтр.
        /// </summary>
        /// <param name="filterId">Идентификатор фильтра.</param>
        /// <returns>Признак наличия измененных данных.</returns>
        public bool DeleteFilter(int filterId)
        {
            // Deletes the Filters row by PK. The result is true only when a row was actually
            // removed.
            DeleteQueryBuilder builder = DeleteQueryBuilder.Create(SystemTables.Filters, Database);
            builder.Where.AddTerm(Fields.Filters.PK, "=", filterId);
            using (new DatabaseSession(Database))
            {
                return builder.ExecuteNonQuery() > 0;
            }
        }
    }
}
