/*
 * Keeps a table of mappings from source groups to destination groups in the destination database,
 * with an in-memory cache of those rows, for use while converting legacy data. Each mapping links
 * a source group Guid, a destination group Guid and a destination parent Guid, plus display,
 * import-mode and cached object-count values. Load creates the table when it is missing, fills
 * _groupList from it, and then loads the parameter and class mappings. The lookup methods read
 * only _groupList, though several of them write a new mapping through Insert when nothing matches.
 * Insert and Update write the row first and then put the object into the cache by PK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using System.Data.SqlClient;
using System.IO;
using System.Data.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.Converter.Legacy
{
    /// <summary>
    /// Owns the group mapping cache and the parameter and class mapping helpers, which share its
    /// destination database.
    /// </summary>
    public class LegacyGroups
    {
        /// <summary>
        /// The table name used by every query here; CreateTable passes the same name as a literal
        /// when it checks for the SourceObjectCount column.
        /// </summary>
        public static string _tableName = "LegacyGroups";
        protected DatabaseGateway _database;
        public DatabaseGateway Destinationdatabase { get { return _database; } }
        /// <summary>
        /// Becomes true only after CreateTable succeeds, so a failed attempt is tried again the
        /// next time Created is read.
        /// </summary>
        private bool _created = false;
        /// <summary>
        /// The cache that all Find methods search; it is filled by Load, Insert, Update and Add,
        /// and emptied by Clear.
        /// </summary>
        public List<LegacyGroup> _groupList = new List<LegacyGroup>();
        public LegacyParameters legacyParameters;
        public LegacyClasses legacyClasses;

        /// <summary>
        /// Takes the database from an open session and builds the parameter and class helpers from
        /// that same session.
        /// </summary>
        public LegacyGroups(DatabaseSession DestinationDatabaseSession)
        {
            _database = DestinationDatabaseSession.Database;
            this.legacyParameters = new LegacyParameters(DestinationDatabaseSession);
            this.legacyClasses = new LegacyClasses(DestinationDatabaseSession);
        }

        /// <summary>
        /// Builds the parameter and class helpers directly on the gateway when no session is
        /// supplied.
        /// </summary>
        public LegacyGroups(DatabaseGateway database)
        {
            _database = database;
            this.legacyParameters = new LegacyParameters(_database);
            this.legacyClasses = new LegacyClasses(_database);
        }

        /// <summary>
        /// Empties only the in-memory lists of groups, parameters and classes; no table rows are
        /// deleted.
        /// </summary>
        public void Clear()
        {
            _groupList.Clear();
            this.legacyParameters.Clear();
            this.legacyClasses.Clear();
        }

        /// <summary>
        /// Ensures the mapping table exists the first time it is read, which Load depends on before
        /// it runs its select.
        /// </summary>
        public bool Created
        {
            get
            {
                if (!_created)
                {
                    _created = CreateTable();
                }

                return _created;
            }
        }

        /// <summary>
        /// Создание служебной таблицы привязки групп
        /// </summary>
        /// <returns>true если    создана</returns>
        private bool CreateTable()
        {
            // If the table is missing it is created. If the table exists but has no
            // SourceObjectCount column, it is dropped and rebuilt, and every stored mapping is
            // lost. In that branch the method returns true whatever CreateTableStructure returns.
            using (new DatabaseSession(_database))
            {
                if (!TableExistCache.Instance.CheckTableExists(_database, _tableName))
                {
                    return CreateTableStructure();
                }

                if (!SelroLia.DOCs.Database.Caches.TableColumnsExistCache.Instance.CheckColumnExists(_database, "LegacyGroups", "SourceObjectCount", true))
                {
                    new SelroLia.DOCs.Database.Structure.DropTableQueryBuilder(_tableName, _database, false, true).ExecuteNonQuery();
                    CreateTableStructure();
                }
                return true;
            }
        }

        /// <summary>
        /// Создание таблицы привязки групп
        /// </summary>
        /// <returns></returns>
        private bool CreateTableStructure()
        {
            // Builds the full schema: an identity primary key, three Guid columns whose default is
            // a new GUID from the database, and integer id, show, import and count columns that
            // default to 0.
            using (new DatabaseSession(this._database))
            {
                CreateTableQueryBuilder createTable = new CreateTableQueryBuilder(_tableName, this._database, false);

                createTable.AddIndentityField(SystemFields.Id, ParameterTypeId.Int);
                createTable.SetPrimaryKey(null, SystemFields.Id.ToString());

                createTable.AddField("oldGuid", ParameterTypeId.UniqueIdentifier, -1, false, _database.SystemFunctions.NewGuid());
                createTable.AddField("newGuid", ParameterTypeId.UniqueIdentifier, -1, false, _database.SystemFunctions.NewGuid());

                createTable.AddField("oldID", ParameterTypeId.Int, -1, true, "0");
                createTable.AddField("newID", ParameterTypeId.Int, -1, true, "0");

                createTable.AddField("parentGuid", ParameterTypeId.UniqueIdentifier, -1, false, _database.SystemFunctions.NewGuid());
                createTable.AddField("parentID", ParameterTypeId.Int, -1, true, "0");

                createTable.AddField("show", ParameterTypeId.Int, -1, true, "0");
                createTable.AddField("import", ParameterTypeId.Int, -1, true, "0");
                createTable.AddField("SourceObjectCount", ParameterTypeId.Int, -1, true, "0");

                createTable.ExecuteNonQuery();

                return true;
            }
        }

        /// <summary>
        /// Returns a new list on each read, holding SourceImport.auto and
        /// SourceImport.intoExisting, so a caller may change it without affecting later calls.
        /// </summary>
        public static List<SourceImportRec> GetDefaultImportList
        {
            get
            {
                return new List<SourceImportRec>()
                {
                    SourceImport.auto,
                    SourceImport.intoExisting
                };
            }
        }

        /// <summary>
        /// Поиск всех групп источника для указанной группы назначения с учетом переноса в другую группу
        /// </summary>
        /// <param name="newGuid"></param>
        /// <param name="parentGuid"></param>
        /// <returns></returns>
        public List<LegacyGroup> FindOld(Guid newGuid, Guid parentGuid, List<SourceImportRec> import)
        {
            var rootNode = new List<LegacyGroup>();

            // A mapping is kept when its NewGuid equals newGuid, its ParentGuid equals parentGuid
            // or is Guid.Empty, and its Import is in the list. Import entries are compared by
            // reference through the object cast, so the list has to hold the same SourceImportRec
            // instances that the mappings carry.
            rootNode.AddRange(_groupList.Where(l =>
            {
                if ((l.NewGuid == newGuid))
                    if (l.ParentGuid == parentGuid || l.ParentGuid == Guid.Empty)
                        if (import.FindIndex(0, s => (object)s == l.Import) != -1)
                        {
                            return true;
                        }
                    else return false; 
                else return false;
                else return false;
            }));

            // перенесем в конец списка номенклатуру
            var group = rootNode.FirstOrDefault(lg => lg.NewGuid == SystemParameterGroups.Nomenclature);
            // Every kept mapping already has NewGuid equal to newGuid, so a Nomenclature entry
            // appears only when newGuid is Nomenclature. In that case the first match moves to the
            // end, e.g. [A, B, C] becomes [B, C, A].
            if (group != null)
            {
                rootNode.Remove(group);
                rootNode.Add(group);
            }

            return rootNode;
        }

        /// <summary>
        /// Поиск групп источника из номенклатуры
        /// </summary>
        /// <param name="sourceGuid"></param>
        /// <returns></returns>
        public List<LegacyGroup> FindNomenclatureCorrespondents(Guid sourceGuid)
        {
            var rootNode = new List<LegacyGroup>();

            // Starts from each mapping into Nomenclature whose import mode is not skipped by
            // SourceImport.Skip; a non-empty sourceGuid narrows this to that one source group.
            foreach (var lg_nomenclature in _groupList.Where(
                l => (l.NewGuid == SystemParameterGroups.Nomenclature &&
                 !SourceImport.Skip(l.Import) // не пропускать
                )))
            {
                if (sourceGuid != Guid.Empty)
                {
                    if (lg_nomenclature.OldGuid != sourceGuid)
                    {
                        continue;
                    }
                }

                // For each such source group, gathers its other mappings, leaving out those into
                // Nomenclature and OfficeDocuments. Duplicates are removed by PK, so only one
                // unsaved mapping with PK 0 can be returned.
                foreach (var lg_notNomenclature in FindNewList(lg_nomenclature.OldGuid).Where(l => l.NewGuid != SystemParameterGroups.Nomenclature))
                {
                    if (lg_notNomenclature.NewGuid != SystemParameterGroups.OfficeDocuments)
                        if (rootNode.Find(n => n.PK == lg_notNomenclature.PK) == null)
                        {
                            rootNode.Add(lg_notNomenclature);
                        }
                }
            }
            return rootNode;
        }

        /// <summary>
        /// Получает признак наличия связи нескольких групп источника с одной группой назначения
        /// </summary>
        /// <param name="newGuid">Группа назначения</param>
        /// <param name="parentGuid">Родитель в группе назначения</param>
        /// <returns></returns>
        public bool IsMultiSource(Guid newGuid, Guid parentGuid, List<SourceImportRec> import)
        {
            // Destinations under OfficeDocuments or Documents never count as multi-source.
            if (parentGuid == SystemParameterGroups.OfficeDocuments || parentGuid == SystemParameterGroups.Documents)
                return false;

            // Each source Guid is recorded with the parent of its first mapping. The method
            // returns true at once when a source Guid repeats and the stored parent differs from
            // parentGuid. Otherwise the result is true whenever the number of distinct source
            // Guids is not exactly one, and that includes zero matches.
            Dictionary<Guid, Guid> oldList = new Dictionary<Guid, Guid>();

            // если обнаружена более, чем одна пара oldguid parent то это мультисорс 

            foreach (var l in FindOld(newGuid, parentGuid, import))
            {
                if (!oldList.TryGetValue(l.OldGuid, out Guid existed))
                {
                    oldList.Add(l.OldGuid, l.ParentGuid);
                }
                else if (existed != parentGuid)
                    return true;
            }

            // и если пар > 1, то тоже мультисорс 
            return oldList.Count != 1;
        }

        /// <summary>
        /// Получает признак наличия связи нескольких групп источника с одной группой назначения (внешняя версия)
        /// </summary>
        /// <param name="newGuid"></param>
        /// <param name="parentGuid"></param>
        /// <returns></returns>
        public bool IsMultiSource(Guid newGuid, Guid parentGuid)
        {
            // Uses the default import list of auto and intoExisting.
            return IsMultiSource(newGuid, parentGuid, GetDefaultImportList);
        }

        /// <summary>
        /// Подсчитывает кол-во раз когда группа источника вливается в группу назначения
        /// </summary>
        /// <param name="oldGuid">Группа источника</param>
        /// <param name="ExcludeNomenclature">Не учитывать группу номенклатуры из группы источника</param>
        /// <returns></returns>
        public int MultiDestinationCount(Guid oldGuid, bool ExcludeNomenclature)
        {
            int _destinationcount = 0;
            // FindNewListAdd returns every stored mapping of oldGuid. When there is none, it
            // inserts a self mapping, so the count is at least 1 unless that mapping is excluded.
            // With ExcludeNomenclature set, mappings whose parent is Nomenclature are not counted.
            foreach (var l in FindNewListAdd(oldGuid))
            {
                if (ExcludeNomenclature)
                    if (l.ParentGuid == SystemParameterGroups.Nomenclature) continue;
                if (l.OldGuid == oldGuid) _destinationcount++;
            }

            return _destinationcount;
        }

        /// <summary>
        /// Поиск группы перемещения по идентификатору в источнике
        /// </summary>
        /// <param name="Oldid"></param>
        /// <returns></returns>
        public LegacyGroup Find(int Oldid)
        {
            // Returns the first cached mapping with this source id, or null; when several mappings
            // share it, the first in cache order is returned.
            return _groupList.FirstOrDefault(l => (l.OldId == Oldid));
        }

        /// <summary>
        /// Поиск единственной группы перемещения по идентификатору объекта в источнике
        /// </summary>
        /// <param name="pk">Идентификатор</param>
        /// <returns></returns>
        public LegacyGroup FindPk(int pk)
        {
            // Searches only the cache; PK is 0 for mappings that were never saved.
            return _groupList.FirstOrDefault(l => (l.PK == pk));
        }

        /// <summary>
        /// Поиск группы перемещения по Guidу в источнике и Guidу целевого родителя
        /// </summary>
        /// <param name="oldGuid"></param>
        /// <param name="parentGuid"></param>
        /// <returns></returns>
        public LegacyGroup Find(Guid oldGuid, Guid parentGuid)
        {
            // Looks for an exact parent match first. Otherwise it falls back to FindNew(oldGuid,
            // parentGuid), which also accepts a mapping with an empty parent and inserts a new row
            // when nothing fits, so this overload does not return null.
            LegacyGroup rootNode = _groupList.FirstOrDefault(l => (l.OldGuid == oldGuid) && (l.ParentGuid == parentGuid));

            if (rootNode != null)
                return rootNode;

            return FindNew(oldGuid, parentGuid);
        }

        /// <summary>
        /// Поиск списка групп перемещения по идентификатору в источнике
        /// </summary>
        /// <param name="Oldid"></param>
        /// <returns></returns>
        public List<LegacyGroup> FindList(int Oldid)
        {
            // Gives every cached mapping with this source id, or an empty list when there is none.
            List<LegacyGroup> rootNode = new List<LegacyGroup>();

            rootNode.AddRange(_groupList.Where(l => (l.OldId == Oldid)));

            return rootNode;
        }

        #region Find - исключение
        /// <summary>
        /// Поиск группы перемещения по идентификатору в источнике и идентификатору целевого родителя
        /// </summary>
        /// <param name="Oldid"></param>
        /// <param name="parentGuid"></param>
        /// <returns></returns>
        public LegacyGroup Find(int Oldid, Guid parentGuid)
        {
            // Only an exact parent match is accepted, mappings with an empty parent are not, and
            // the result is null when nothing matches.
            LegacyGroup rootNode = _groupList.FirstOrDefault(l => (l.OldId == Oldid) && (l.ParentGuid == parentGuid));

            return rootNode;
        }
        #endregion

        /// <summary>
        /// Поиск группы для нового guid по старому guid в источнике
        /// </summary>
        /// <param name="newGuid"></param>
        /// <param name="oldGuid"></param>
        /// <returns></returns>
        public Guid FindNewGuid(Guid oldGuid, Guid newGuid, Guid parentGuid)
        {
            // A match needs NewGuid equal to the requested Guid, and the fallback built by FindNew
            // carries that same Guid, so the result is newGuid, or oldGuid when newGuid is
            // Guid.Empty.
            var find = FindNew(oldGuid, newGuid, parentGuid);
            if (find == null)
                return oldGuid;

            return find.NewGuid;
        }

        /// <summary>
        /// Поиск группы в целевой базе данных по объекту из классификатора источника
        /// </summary>
        /// <param name="group">Группа источника</param>
        /// <returns></returns>
        public LegacyGroup FindNew(LegacyGroup group)
        {
            // Passes the group's three Guids to the main overload, so its PK and ids play no part
            // in the search.
            return FindNew(group.OldGuid, group.NewGuid, group.ParentGuid);
        }

        /// <summary>
        /// Поиск группы в целевой базе данных по guidу из классификатора источника
        /// </summary>
        /// <param name="oldGuid">Guid группы источника</param>
        /// <param name="newGuid">Guid искомой группы назначения</param>
        /// <param name="parentGuid">Guid родителя</param>
        /// <returns></returns>
        public LegacyGroup FindNew(Guid oldGuid, Guid newGuid, Guid parentGuid)
        {
            // An empty destination Guid means the source group maps onto itself.
            if (newGuid == Guid.Empty)
                newGuid = oldGuid;

            // искомая группа
            {
                // The first mapping of oldGuid with the wanted NewGuid wins when its parent equals
                // parentGuid or is Guid.Empty.
                foreach (var group in FindNewList(oldGuid))
                {
                    if (group.NewGuid == newGuid)
                    {
                        if (group.ParentGuid == parentGuid || group.ParentGuid == Guid.Empty)
                        {
                            return group;
                        }
                    }
                }
            }

            // When nothing matches, an object is built with show 1 and auto import but is neither
            // saved nor cached, so its PK stays 0; the create overload uses that PK to detect this
            // case.
            return new LegacyGroup(
                oldGuid: oldGuid,
                newGuid: newGuid,
                parent: parentGuid,
                showInterfaceImport: 1,
                import: SourceImport.auto
                );
        }

        /// <summary>
        /// Поиск группы в целевой базе данных по guidу из классификатора источника
        /// </summary>
        /// <param name="oldGuid">Guid группы источника</param>
        /// <param name="newGuid">Guid искомой группы назначения</param>
        /// <param name="parentGuid">Guid родителя</param>
        /// <param name="create">Флаг создания</param>
        /// <returns></returns>
        public LegacyGroup FindNew(Guid oldGuid, Guid newGuid, Guid parentGuid, bool create)
        {
            // For example, FindNew(a, b, p, true) with no stored a→b mapping under p or an empty
            // parent inserts one and returns it with its new PK, whereas create false returns the
            // unsaved object.
            LegacyGroup rootNode = FindNew(oldGuid, newGuid, parentGuid);

            // A PK of 0 means the group came from the unsaved fallback of FindNew, so it is
            // inserted now when create is set.
            if (rootNode.PK != 0 || !create)
            {
                return rootNode;
            }

            return Insert(rootNode);
        }

        /// <summary>
        /// Поиск группы по guidу в источнике и Guidу родителя найденой 
        /// </summary>
        /// <param name="oldGuid">Guid искомой группы в источнике</param>
        /// <param name="parentGuid">Guid родителя</param>
        /// <returns></returns>
        public LegacyGroup FindNew(Guid oldGuid, Guid parentGuid)
        {
            List<LegacyGroup> list;
            // Takes the first mapping of oldGuid whose parent is parentGuid or empty, whatever its
            // destination group.
            list = FindNewList(oldGuid);

            foreach (LegacyGroup group in list)
            {
                if (group.ParentGuid == parentGuid
                    || group.ParentGuid == Guid.Empty)
                {
                    return group;
                }
            }

            // The source group is already mapped elsewhere but not under this parent, so a mapping
            // to a newly generated destination Guid is inserted. For example, source G mapped only
            // under P1 and requested under P2 gets a fresh Guid under P2.
            if (list.Count > 0)
            {
                return Insert(new LegacyGroup(
                    oldGuid: oldGuid,
                    newGuid: Guid.NewGuid(),
                    parent: parentGuid,
                    showInterfaceImport: 1,
                    import: OldGroupsGuid.DefaultImportType(parentGuid)
                    ));
            }

            // The source group has no mapping yet, so it is inserted as mapping to itself under
            // parentGuid, with an import mode chosen from that parent.
            return Insert(new LegacyGroup(
                oldGuid: oldGuid,
                newGuid: oldGuid,
                parent: parentGuid,
                showInterfaceImport: 1,
                import: OldGroupsGuid.DefaultImportType(parentGuid)
                ));

        }

        /// <summary>
        /// Получает группы назначения. Если такой группы нет в сохраненном списке LegacyGroups, то он ее создает
        /// </summary>
        /// <param name="oldGuid"></param>
        /// <returns></returns>
        public List<LegacyGroup> FindNewListAdd(Guid oldGuid)
        {
            var rootNode = new List<LegacyGroup>();

            // Every stored mapping whose source is oldGuid, whatever its destination or parent.
            rootNode.AddRange(_groupList.Where(l => (l.OldGuid == oldGuid)));

            // With nothing stored, a self mapping is inserted in which source, destination and
            // parent are all oldGuid, and the import mode is chosen from oldGuid.
            if (rootNode.Count == 0)
            {
                rootNode.Add(Insert(new LegacyGroup(
                        oldGuid: oldGuid,
                        newGuid: oldGuid,
                        parent: oldGuid,
                        showInterfaceImport: 1,
                        import: OldGroupsGuid.DefaultImportType(oldGuid)
                        )));
            }
            return rootNode;
        }

        /// <summary>
        /// Получает сохраненные связи групп назначения
        /// </summary>
        /// <param name="oldGuid"></param>
        /// <returns></returns>
        public List<LegacyGroup> FindNewList(Guid oldGuid)
        {
            var rootNode = new List<LegacyGroup>();

            rootNode.AddRange(_groupList.Where(l => (l.OldGuid == oldGuid)));

            return rootNode;
        }

        /// <summary>
        /// Like the single-argument overload, but a mapping with an empty parent also matches any
        /// parentGuid.
        /// </summary>
        public List<LegacyGroup> FindNewList(Guid oldGuid, Guid parentGuid)
        {
            var rootNode = new List<LegacyGroup>();

            rootNode.AddRange(_groupList.Where(l => (l.OldGuid == oldGuid) && ((l.ParentGuid == parentGuid) || (l.ParentGuid == Guid.Empty))));

            return rootNode;
        }

        /// <summary>
        /// Проверяет создается ли папка objects для номенклатуры
        /// </summary>
        /// <param name="legacyGroup"></param>
        /// <returns></returns>
        public bool SupportNomenclature(LegacyGroup legacyGroup)
        {
            // True when any cached mapping of the same source group goes to Nomenclature; the
            // passed group's own destination is not checked.
            if (this.FindNewList(legacyGroup.OldGuid).FirstOrDefault(lg => lg.NewGuid == SystemParameterGroups.Nomenclature) != null)
                return true;

            return false;
        }

        /// <summary>
        /// Сымитировать объект в созданной базе данных
        /// </summary>
        /// <param name="oldkey">Ключ источника</param>
        /// <param name="newkey">Ключ целевой базы</param>
        /// <param name="parentkey">Родитель в источнике</param>
        /// <param name="show">Отобразить в интерфейсе</param>
        /// <returns></returns>
        public LegacyGroup Insert(GuidKey oldkey, GuidKey newkey, GuidKey parentkey, int show, SourceImportRec import)
        {
            // An empty parent key falls back to the destination key, e.g. (old X, new Y, parent
            // empty) is stored with parent Y.
            if (parentkey.IsEmpty)
            {
                parentkey = newkey;
            }

            // Only the Guids of the keys are used, so the new mapping starts with source,
            // destination and parent ids of 0.
            return Insert(new LegacyGroup(oldkey.Guid, newkey.Guid, parentkey.Guid, show, import));
        }

        /// <summary>
        /// Вставить или обновить связь групп переноса 
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public LegacyGroup Update(LegacyGroup group)
        {
            // A non-zero PK is confirmed against the table first; a PK of 0 or a row that no
            // longer exists goes to Insert, which matches rows by the three Guids.
            if (group.PK != 0)
            {
                SelectQueryBuilder qb = SelectQueryBuilder.Create(_tableName, this._database);
                qb.AddField(SystemFields.Id.ToString());
                qb.Where.AddTerm(SystemFields.Id.ToString(), "=", "'" + group.PK.ToString() + "'");

                using (new DatabaseSession(this._database))
                {
                    // ExecuteScalar gives the first column of the first row; any result that is
                    // not an int is treated as a missing row.
                    object o = qb.ExecuteScalar();
                    if (o != null && o is int)
                    {
                        group.PK = (int)o;

                        // Rewrites every stored column of the row with the object's current
                        // values, including the Guids, so a mapping can be moved to other groups
                        // through its PK.
                        UpdateQueryBuilder query = UpdateQueryBuilder.Create(_tableName, _database);
                        query.SetFieldValue("oldGuid", query.Escape(group.OldGuid));
                        query.SetFieldValue("newGuid", query.Escape(group.NewGuid));
                        query.SetFieldValue("oldID", query.Escape(group.OldId));
                        query.SetFieldValue("newID", query.Escape(group.NewId));
                        query.SetFieldValue("parentID", query.Escape(group.ParentId));
                        query.SetFieldValue("parentGuid", query.Escape(group.ParentGuid));

                        query.SetFieldValue("show", query.Escape(group.ShowInterfaceImport.Value));
                        query.SetFieldValue("import", query.Escape(group.Import.Value));
                        query.SetFieldValue("SourceObjectCount", query.Escape(group.SourceObjectCount));

                        query.Where.AddTerm(SystemFields.Id.ToString(), "=", "'" + group.PK.ToString() + "'");
                        query.ExecuteNonQuery();
                        // Refreshes the cached entry that has the same PK.
                        this.Add(group);
                        return group;
                    }
                    else
                        return this.Insert(group);
                }
            }
            else
                return this.Insert(group);
        }

        /// <summary>
        /// Вставка сведений о перемещении групп при импорте.
        /// </summary>
        /// <param name="group">Описатель группы</param>
        /// <returns></returns>
        public LegacyGroup Insert(LegacyGroup group)
        {
            // The row key is the combination of source, destination and parent Guids, so a second
            // Insert with the same three Guids updates the first row instead of adding another.
            var selectQuery = SelectQueryBuilder.Create(_tableName, this._database);
            selectQuery.AddField(SystemFields.Id.ToString());
            selectQuery.Where.AddTerm("oldGuid", "=", "'" + group.OldGuid.ToString() + "'");
            selectQuery.Where.AddTerm("newGuid", "=", "'" + group.NewGuid.ToString() + "'");
            selectQuery.Where.AddTerm("parentGuid", "=", "'" + group.ParentGuid.ToString() + "'");

            // The lookup, the write and the commit all run in one named session.
            using (DatabaseSession session = new DatabaseSession(this._database, "Insert"))
            {
                object exists = selectQuery.ExecuteScalar();

                // When the row exists, the object takes its PK and the stored row is refreshed
                // with the object's values.
                if (exists != null && exists is int)
                {
                    group.PK = (int)exists;

                    // Only the ids, show, import and count are written here; parentID and the Guid
                    // columns keep their stored values.
                    UpdateQueryBuilder reset = UpdateQueryBuilder.Create(_tableName, _database);
                    reset.SetFieldValue("oldID", reset.Escape(group.OldId));
                    reset.SetFieldValue("newID", reset.Escape(group.NewId));

                    reset.Where.AddTerm("oldGuid", "=", "'" + group.OldGuid.ToString() + "'");
                    reset.Where.AddTerm("newGuid", "=", "'" + group.NewGuid.ToString() + "'");
                    reset.Where.AddTerm("parentGuid", "=", "'" + group.ParentGuid.ToString() + "'");

                    reset.SetFieldValue("show", reset.Escape(group.ShowInterfaceImport.Value));
                    reset.SetFieldValue("import", reset.Escape(group.Import.Value));
                    reset.SetFieldValue("SourceObjectCount", reset.Escape(group.SourceObjectCount));

                    reset.ExecuteNonQuery();
                }
                else // вставляем объект
                {
                    InsertQueryBuilder insert = InsertQueryBuilder.Create(_tableName, _database);
                    // Makes ExecuteInt return the new identity value, which becomes the object's
                    // PK.
                    insert.ReturnIdentity = true;

                    insert.SetFieldValue("oldGuid", insert.Escape(group.OldGuid));
                    insert.SetFieldValue("newGuid", insert.Escape(group.NewGuid));
                    insert.SetFieldValue("oldID", insert.Escape(group.OldId));
                    insert.SetFieldValue("newID", insert.Escape(group.NewId));
                    insert.SetFieldValue("parentID", insert.Escape(group.ParentId));
                    insert.SetFieldValue("parentGuid", insert.Escape(group.ParentGuid));

                    insert.SetFieldValue("show", insert.Escape(group.ShowInterfaceImport.Value));
                    insert.SetFieldValue("import", insert.Escape(group.Import.Value));
                    insert.SetFieldValue("SourceObjectCount", insert.Escape(group.SourceObjectCount));

                    group.PK = insert.ExecuteInt();
                }

                // Without the commit the write would not be kept when the session ends.
                session.Commit();
            }

            // The cache is updated only after the commit, so an exception before it leaves
            // _groupList unchanged.
            this.Add(group);
            return group;
        }

        /// <summary>
        /// Вставка сведений о перемещении групп в список загружаемых
        /// </summary>
        /// <param name="group">Описатель группы</param>
        public void Add(LegacyGroup group)
        {
            // The cache holds at most one object per PK, and a new object replaces an older one
            // with the same PK, even a PK of 0. This keeps a repeated Load from adding duplicates.
            LegacyGroup legacyGroup = _groupList.FirstOrDefault(g => g.PK == group.PK);
            if (legacyGroup == null)
            {
                _groupList.Add(group);
            }
            else
            {
                _groupList.Remove(legacyGroup);
                _groupList.Add(group);
            }
        }

        /// <summary>
        /// Удаление сведений о перемещении групп при импорте.
        /// </summary>
        /// <param name="oldGuid">Глобальный идентификатор группы источника</param>
        /// <param name="newGuid">Глобальный идентификатор группы назначения</param>
        /// <param name="parentGuid">Глобальный идентификатор родителя</param>
        public void Delete(Guid oldGuid, Guid newGuid, Guid parentGuid)
        {
            // Deletes the table row that matches all three Guids; the cached entry in _groupList
            // is left as it is.
            DeleteQueryBuilder query = DeleteQueryBuilder.Create(_tableName, _database);
            query.Where.AddTerm("oldGuid", "=", query.Escape(oldGuid));
            query.Where.AddTerm("newGuid", "=", query.Escape(newGuid));
            query.Where.AddTerm("parentGuid", "=", query.Escape(parentGuid));
            query.ExecuteNonQuery();
        }

        /// <summary>
        /// Удаление сведений о перемещении групп при импорте.
        /// </summary>
        /// <param name="oldGuid">Глобальный идентификатор родительской группы</param>
        /// <param name="newGuid">Глобальный идентификатор группы</param>
        public void Delete(Guid oldGuid, Guid newGuid)
        {
            // Deletes every row for this source and destination pair under any parent; the cache
            // is not changed.
            DeleteQueryBuilder query = DeleteQueryBuilder.Create(_tableName, _database);
            query.Where.AddTerm("oldGuid", "=", "'" + oldGuid.ToString() + "'");
            query.Where.AddTerm("newGuid", "=", "'" + newGuid.ToString() + "'");
            query.ExecuteNonQuery();
        }

        /// <summary>
        /// Загрузка сведений о перемещении групп при импорте.
        /// </summary>
        public void Load()
        {
            // Reading Created first makes sure the table exists, and adds the missing column by
            // rebuilding the table, before the select runs.
            if (this.Created)
            {
                SelectQueryBuilder selectQuery = SelectQueryBuilder.Create(_tableName, this._database);
                selectQuery.AddField("oldGuid");
                selectQuery.AddField("newGuid");
                selectQuery.AddField("oldID");
                selectQuery.AddField("newID");
                selectQuery.AddField("parentGuid");
                selectQuery.AddField("parentID");
                selectQuery.AddField(SystemFields.Id.ToString());
                selectQuery.AddField("show");
                selectQuery.AddField("import");
                selectQuery.AddField("SourceObjectCount");

                // Existing cache entries are not cleared first; rows whose PK is already cached
                // replace the old object through Add.
                using (DatabaseSession session = new DatabaseSession(this._database))
                {
                    DbDataReader reader = null;
                    try
                    {
                        reader = selectQuery.ExecuteReader();
                        while (reader.Read())
                        {
                            // Rows with a null source or destination Guid, or a null source or
                            // destination id, are skipped. The reader columns follow the AddField
                            // order above: 0 oldGuid, 1 newGuid, 2 oldID, 3 newID, 4 parentGuid, 5
                            // parentID, 6 Id, 7 show, 8 import, 9 SourceObjectCount.
                            if (!reader.IsDBNull(0) &&
                                    !reader.IsDBNull(1) &&
                                    !reader.IsDBNull(2) &&
                                    !reader.IsDBNull(3)
                                )
                            {
                                // Nullable columns get defaults: Guid.Empty for the parent, 0 for
                                // the parent id, show and count, and auto for the import mode.
                                Guid parent = reader.IsDBNull(4) ? Guid.Empty : reader.GetGuid(4);
                                int parentID = reader.IsDBNull(5) ? 0 : reader.GetInt32(5);
                                int showpar = reader.IsDBNull(7) ? 0 : reader.GetInt32(7);
                                var import = reader.IsDBNull(8) ? SourceImport.auto : SourceImport.GetByID(reader.GetInt32(8));
                                int wt = reader.IsDBNull(9) ? 0 : reader.GetInt32(9);

                                LegacyGroup group = new LegacyGroup(
                                    new GuidKey(reader.GetInt32(2), reader.GetGuid(0)),
                                    new GuidKey(reader.GetInt32(3), reader.GetGuid(1)),
                                    new GuidKey(parentID, parent),
                                    showpar,
                                    import,
                                    wt
                                    );

                                // With a null Id the PK stays 0, so all such rows share one cache
                                // slot.
                                if (!reader.IsDBNull(6))
                                {
                                    group.PK = reader.GetInt32(6);
                                }

                                this.Add(group);
                            }
                        }
                    }
                    finally
                    {
                        // The reader is closed even when reading throws, before the session is
                        // disposed.
                        if (reader != null) reader.Close();
                    }
                }
                // Parameter and class mappings are loaded only after the groups, and only when the
                // table is available; the class load passes empty Guids to both of its parameters.
                legacyParameters.Load();
                legacyClasses.Load(Guid.Empty, Guid.Empty);
            }
        }

        /// <summary>
        /// Does nothing here; being virtual, a derived class can add default mappings.
        /// </summary>
        public virtual void CreateDefaults()
        {
        }

        /// <summary>
        /// A mapping with a display caption.
        /// </summary>
        public class LegacyGroupCaption : LegacyGroup
        {
            public string Caption { get; set; }

            /// <summary>
            /// Built through the LegacyGroup copy constructor, which copies keys, show and import
            /// but not PK or SourceObjectCount; those start at 0.
            /// </summary>
            public LegacyGroupCaption(LegacyGroup legacyGroup, string caption)
                : base(legacyGroup)
            {
                this.Caption = caption;
            }

            public LegacyGroupCaption(GuidKey oldkey, GuidKey newkey, GuidKey parentkey, int showInterfaceImport, SourceImportRec import, string caption)
                : base(oldkey.Guid, newkey.Guid, parentkey.Guid, showInterfaceImport, import)
            {
                this.Caption = caption;
            }

            public LegacyGroupCaption(Guid oldGuid, Guid newGuid, Guid parent, int showInterfaceImport, SourceImportRec import, string caption)
                : base(oldGuid, newGuid, parent, showInterfaceImport, import)
            {
                this.Caption = caption;
            }

            /// <summary>
            /// Overrides Import only to pass it through to the base value.
            /// </summary>
            public override SourceImportRec Import
            {
                get
                {
                    return base.Import;
                }
                set
                {
                    base.Import = value;
                }
            }
        }

        /// <summary>
        /// One mapping row in memory: three id and Guid keys, the row PK, display and import modes,
        /// a cached object count and a reference to imported objects.
        /// </summary>
        public class LegacyGroup
        {
            private GuidKey _oldkey;
            private GuidKey _parentkey;
            private GuidKey _newkey;
            private int _pk;
            /// <summary>
            /// This default holds only until a constructor runs, and every constructor shown
            /// replaces it.
            /// </summary>
            private SourceImportRec _show = ShowInterfaceType.OnlyClasses;
            private SourceImportRec _import = SourceImport.auto;
            /// <summary>
            /// Set only by the six-argument constructor that Load uses; it is written back by
            /// Insert and Update.
            /// </summary>
            private int _sourceObjectCount = default;

            /// <summary>
            /// Идентификатор источника
            /// </summary>
            public Guid OldGuid
            {
                get { return _oldkey.Guid; }
                set { _oldkey.Guid = value; }
            }

            /// <summary>
            /// Идентификатор приемника
            /// </summary>
            public Guid NewGuid
            {
                get { return _newkey.Guid; }
                set { _newkey.Guid = value; }
            }

            /// <summary>
            /// Guid типа нового родителя
            /// </summary>
            public Guid ParentGuid
            {
                get { return _parentkey.Guid; }
                set { _parentkey.Guid = value; }
            }

            /// <summary>
            /// Первичный ключ запии о выполнении перемещения
            /// </summary>
            public int PK
            {
                get { return _pk; }
                set { _pk = value; }
            }

            /// <summary>
            /// Отображение в интерфейсе
            /// </summary>
            public SourceImportRec ShowInterfaceImport
            {
                get { return _show; }
                set { _show = value; }
            }

            public int SourceObjectCount // кешировка кол-ва объектов
            {
                get { return _sourceObjectCount; }
                set { _sourceObjectCount = value; }
            }

            /// <summary>
            /// Вид импорта
            /// </summary>
            public virtual SourceImportRec Import
            {
                get { return _import; }
                set { _import = value; }
            }

            public int OldId
            {
                get { return _oldkey.Id; }
                set { _oldkey.Id = value; }
            }

            public int NewId
            {
                get { return _newkey.Id; }
                set { _newkey.Id = value; }
            }

            /// <summary>
            /// Read-only, so the parent id can be set only through the GuidKey constructor, which
            /// Load uses.
            /// </summary>
            public int ParentId
            {
                get { return _parentkey.Id; }
            }

            /// <summary>
            /// Not set by any constructor or by Load, so it stays null until it is assigned from
            /// outside.
            /// </summary>
            public LegacyObjects importedObjects;

            /// <summary>
            /// Used by Load to rebuild a row with its stored ids; the integer show code is turned
            /// into a record by ShowInterfaceType.GetByID.
            /// </summary>
            public LegacyGroup(GuidKey oldkey, GuidKey newkey, GuidKey parentkey, int showInterfaceImport, SourceImportRec import, int sourceObjectCount)
            {
                _oldkey = oldkey;
                _newkey = newkey;
                _parentkey = parentkey;
                _show = ShowInterfaceType.GetByID(showInterfaceImport);
                _import = import;
                _sourceObjectCount = sourceObjectCount;
            }

            /// <summary>
            /// All three ids start at 0 and SourceObjectCount at 0; the row PK is filled in by
            /// Insert or Load.
            /// </summary>
            public LegacyGroup(Guid oldGuid, Guid newGuid, Guid parent, int showInterfaceImport, SourceImportRec import)
            {
                _oldkey = new GuidKey(0, oldGuid);
                _newkey = new GuidKey(0, newGuid);
                _parentkey = new GuidKey(0, parent);
                _show = ShowInterfaceType.GetByID(showInterfaceImport);
                _import = import;
            }

            public LegacyGroup(Guid oldGuid, Guid newGuid, Guid parent, int showInterfaceImport = 1)
                : this(oldGuid, newGuid, parent, showInterfaceImport, SourceImport.auto)
            {
            }

            /// <summary>
            /// Takes the show mode as a record directly, with no conversion from an integer code.
            /// </summary>
            public LegacyGroup(Guid oldGuid, Guid newGuid, Guid parent, SourceImportRec showInterfaceImport, SourceImportRec import)
            {
                _oldkey = new GuidKey(0, oldGuid);
                _newkey = new GuidKey(0, newGuid);
                _parentkey = new GuidKey(0, parent);
                _show = showInterfaceImport;
                _import = import;
            }

            /// <summary>
            /// Copies the keys and modes, but not PK, SourceObjectCount or importedObjects, so the
            /// copy counts as unsaved.
            /// </summary>
            public LegacyGroup(LegacyGroup legacyGroup)
            {
                _oldkey = legacyGroup._oldkey;
                _newkey = legacyGroup._newkey;
                _parentkey = legacyGroup._parentkey;
                _show = legacyGroup._show;
                _import = legacyGroup._import;
            }

            /// <summary>
            /// Looks only at the source and destination keys; the parent key is ignored.
            /// </summary>
            public bool IsEmpty
            {
                get { return _oldkey.IsEmpty && _newkey.IsEmpty; }
            }
        }
    }
}
