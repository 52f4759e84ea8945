/*
 * Keeps a per-database register of legacy archives in the destination table LegacyArchives and
 * maps each archive to a legacy group and a destination reference group. Load reads the table's
 * rows into LegacyArchive objects and then adds every root archive from the source database that
 * is not yet listed. InsertOrUpdate writes one archive row, updates its legacy group and merges
 * the object into the in-memory list, and Save runs it for each changed archive. LegacyArchive
 * keeps its LegacyGroupId and DestinationGroup consistent through their setters. The static
 * classes turn stored integer codes into shared SourceImportRec instances, which callers compare
 * by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Converter.OldDatabaseMetods;

namespace SelroLia.DOCs.Converter.Legacy
{
    [Serializable]
    public class LegacySelectArchives
    {

        /// <summary>
        /// Pairs a display caption with the group key; ToString returns the caption so the object
        /// shows as its caption wherever it is turned into text.
        /// </summary>
        public class ParameterGroupCaption
        {
            public string Caption { get; set; }
            public GuidKey Key { get; set; }
            public override string ToString()
            {
                return this.Caption;
            }
        }

        protected DatabaseGateway _destinationDatabase;
        protected DatabaseGateway _sourceDatabase;
        private bool _created = false;
        List<LegacyArchive> _archives = new List<LegacyArchive>();
        private string _tableName = "LegacyArchives";
        private LegacyGroups _legacyGroups;
        /// <summary>
        /// Root archives of the source database keyed by archive Guid; null until ExistigArchives
        /// first loads it.
        /// </summary>
        private Dictionary<Guid, LegacyArchiveKey> existigArchives = null;
        /// <summary>
        /// Returns a new list on each call holding the Invisible and Visible display modes, the
        /// same two entries as ShowInterfaceType.GetDefaultList.
        /// </summary>
        public static List<SourceImportRec> GetDefaultImportList
        {
            get
            {
                return new List<SourceImportRec>() { ShowInterfaceType.Invisible, ShowInterfaceType.Visible };
            }
        }
        /// <summary>
        /// Builds its own LegacyGroups on the destination database and loads it at once, so groups
        /// can be looked up before Load runs.
        /// </summary>
        public LegacySelectArchives(DatabaseGateway destinationDatabase, DatabaseGateway sourceDatabase)
        {
            this._sourceDatabase = sourceDatabase;
            this._destinationDatabase = destinationDatabase;
            this._legacyGroups = new LegacyGroups(destinationDatabase);
            this._legacyGroups.Load();
        }

        /// <summary>
        /// Uses the caller's LegacyGroups as given and does not load it; the caller must have
        /// loaded it before Load or RegisterExistingArchives look up groups.
        /// </summary>
        public LegacySelectArchives(DatabaseGateway destinationDatabase, DatabaseGateway sourceDatabase, LegacyGroups legacyGroups)
        {
            this._sourceDatabase = sourceDatabase;
            this._destinationDatabase = destinationDatabase;
            this._legacyGroups = legacyGroups;
        }

        /// <summary>
        /// Топ-уровневые архивы
        /// </summary>
        public List<LegacyArchive> Archives
        {
            get
            {
                // FindAll returns a new list, so adding to or removing from the result leaves the
                // register unchanged; only archives with Import set to true are included.
                return this._archives.FindAll(la => la.Import == true);
            }
            set
            {
                // Replaces the whole backing list, which AllArchives, Save and Add then use.
                this._archives = value;
            }
        }
        /// <summary>
        /// Все архивы включая вторичные
        /// </summary>
        public List<LegacyArchive> AllArchives
        {
            get
            {
                return this._archives;
            }
        }
        public DatabaseGateway DestinationDatabase
        {
            get
            {
                return this._destinationDatabase;
            }
        }
        public DatabaseGateway SourceDatabase
        {
            get
            {
                return this._sourceDatabase;
            }
        }
        /// <summary>
        /// Checks or creates the table only on the first successful read; after that it returns the
        /// cached true without querying the database again.
        /// </summary>
        public bool Created
        {
            get
            {
                
                if (!this._created)
                {
                    this._created = this.CreateTable();
                }
                return this._created;
            }
        }
    
        /// <summary>
        /// Always returns true once the structure exists or has been built. A table that exists
        /// without the DocId column is dropped and rebuilt, which deletes every row it held.
        /// </summary>
        private bool CreateTable()
        {
            using (new DatabaseSession(this._destinationDatabase))
            {
                if (!TableExistCache.Instance.CheckTableExists(this._destinationDatabase, this._tableName))
                {
                    return this.CreateTableStructure();
                }
                if (!TableColumnsExistCache.Instance.CheckColumnExists(this._destinationDatabase, this._tableName, "DocId", true))
                {
                    new DropTableQueryBuilder(this._tableName, this._destinationDatabase, false, true).ExecuteNonQuery(false, System.Data.IsolationLevel.Unspecified);
                    this.CreateTableStructure();
                }                
                return true;
            }
        }
        private bool CreateTableStructure()
        {
            using (new DatabaseSession(this._destinationDatabase))
            {
                CreateTableQueryBuilder createTableQueryBuilder = new CreateTableQueryBuilder(this._tableName, this._destinationDatabase, false);
                // Id is an identity column seeded at 1 and is the primary key; FindExisting and
                // InsertOrUpdate use it as the archive's PK, and 0 therefore means "no row".
                createTableQueryBuilder.AddIndentityField(SystemFields.Id, ParameterTypeId.Int, 1L, 0L, 1L);
                createTableQueryBuilder.SetPrimaryKey(null, new string[]
                    {
                            SystemFields.Id.ToString()
                    });
                createTableQueryBuilder.AddField("LegacyGroupId", ParameterTypeId.Int, -1, true, "0", null, -1);
                // ArchiveGuid is the only column declared non-nullable and takes its default from
                // the database's own new-Guid function.
                createTableQueryBuilder.AddField("ArchiveGuid", ParameterTypeId.UniqueIdentifier, -1, false, _destinationDatabase.SystemFunctions.NewGuid(), null, -1);
                createTableQueryBuilder.AddField("Name", ParameterTypeId.NVarChar, (int)byte.MaxValue, true, "0", null, -1);
                createTableQueryBuilder.AddField("Show", ParameterTypeId.Int, -1, true, "0", null, -1);
                createTableQueryBuilder.AddField("Import", ParameterTypeId.Int, -1, true, "0", null, -1);
                createTableQueryBuilder.AddField("DocId", ParameterTypeId.Int, -1, true, "0", null, -1);
                createTableQueryBuilder.ExecuteNonQuery(false, System.Data.IsolationLevel.Unspecified);
                return true;
              }
        }

   
        public LegacyGroups listLegacyGroups
        {
            get 
            {
                return this._legacyGroups;
            }
        }

        private Dictionary<Guid, ParameterGroupCaption> _references;
        public List<ParameterGroupCaption> ReferencesList
        {
            get
            {
                // Reads through References, so the first call builds the reference dictionary; the
                // returned list is a fresh copy of the values.
                return References.Values.ToList();
            }
        }

        public Dictionary<Guid, ParameterGroupCaption> References
        {
            get
            {
                // Built once and cached; groups added to the catalog later are not picked up by
                // this instance.
                if (_references == null)
                {
                    this._references = GetReferences();   
                }
                return _references;
            }
            
        }
        
        /// <summary>
        /// Builds the destination-group choices keyed by reference group Guid. An entry under
        /// Guid.Empty, with key (0, Guid.Empty), stands for "new reference" and is the fallback
        /// LegacyArchive uses when a group Guid has no match.
        /// </summary>
        private Dictionary<Guid, ParameterGroupCaption> GetReferences()
        {
            Dictionary<Guid, ParameterGroupCaption> hash = new Dictionary<Guid, ParameterGroupCaption>();
            ReferenceCatalogGateway referencesGateway = new ReferenceCatalogGateway(this._destinationDatabase, ClientSessionData.CreateAdministratorSession(null));
            ParameterGroupsGateway myParameterGroups = new ParameterGroupsGateway(this._destinationDatabase, ClientSessionData.CreateAdministratorSession(null));

            hash.Add(Guid.Empty, new ParameterGroupCaption() { Key = new GuidKey(0, System.Guid.Empty), Caption = "<Новый справочник>" });

            foreach (ReferenceCatalogFolder folder in referencesGateway.GetReferenceCatalog(true, true))
            {
                foreach (ReferenceCatalogItem refr in folder.Items)
                {
                    // A group Guid that appears in several catalog folders is added only once,
                    // from its first occurrence.
                    if (!hash.ContainsKey(refr.GroupGuid))
                    {
                        ParameterGroup refGroup = myParameterGroups.GetParameterGroup(refr.GroupId, true);
                        // Items whose group cannot be loaded are left out of the dictionary.
                        if (refGroup != null)
                        {
                            hash.Add(refr.GroupGuid, new ParameterGroupCaption() { Key = refGroup.Key, Caption = refGroup.Caption });
                        }
                    }
                }
            }
            return hash;
        }

        /// <summary>
        /// Snapshot of the in-memory archives keyed by ArchiveGuid, with DocId as the key's Id; if
        /// two archives share a Guid, the first one in the list is kept.
        /// </summary>
        private Dictionary<Guid, LegacyArchiveKey> GetArchivesDictionary()
        {

            Dictionary<Guid, LegacyArchiveKey> hash = new Dictionary<Guid, LegacyArchiveKey>();

            foreach (LegacyArchive arch in _archives)
            {
                if (!hash.ContainsKey(arch.ArchiveGuid))
                {
                    hash.Add(arch.ArchiveGuid, new LegacyArchiveKey() { Key = new SelroLia.DOCs.Data.GuidKey(arch.DocId, arch.ArchiveGuid), Caption = arch.Name });
                }
            }

            return hash;
        }

        private Dictionary<Guid, LegacyArchiveKey> LoadArchiveDictionary()
        {
            OldDatabase oldDb = new OldDatabase(_sourceDatabase);
            return oldDb.GetRootArchives();
        }

        /// <summary>
        /// Reads the source database only on first access and caches the result for the life of
        /// this instance.
        /// </summary>
        protected Dictionary<Guid, LegacyArchiveKey> ExistigArchives
        {
            get
            {
                if (existigArchives == null)
                {
                    existigArchives = LoadArchiveDictionary();
                }
                return existigArchives;
            }
        }

        // Регистрируем то, что есть в базе. Как узнать, какие документы теперь встречаются автоматом, а какие должны быть отключёнными?
        // Здесь предлагаем работать через дублирование справочника устаревших групп: если в нём нет записи, то мы архив регистрируем, если есть - то игнорируем.
        private void RegisterExistingArchives()
        {
            // New archives are placed under the legacy group found for the Documents system group
            // as both parent and child.
            LegacyGroups.LegacyGroup legacyGroup = this._legacyGroups.Find(SystemParameterGroups.Documents, SystemParameterGroups.Documents);
            // Taken before the loop, so archives added by InsertOrUpdate during the loop are not
            // in it; the loop walks the source dictionary, not the list that InsertOrUpdate
            // changes.
            Dictionary<Guid, LegacyArchiveKey> archivesDictionary = GetArchivesDictionary();
            
            foreach(KeyValuePair<Guid, LegacyArchiveKey> val in ExistigArchives)
            {
                if (!archivesDictionary.ContainsKey(val.Key))
                {
               
                    // PK 0 makes Add treat the object as new until InsertOrUpdate assigns the PK
                    // it found or inserted; setting LegacyGroupId in the initializer also picks
                    // the destination group.
                    InsertOrUpdate(new LegacyArchive(this.References, this._legacyGroups, true) 
                        { ArchiveGuid = val.Key, LegacyGroupId=legacyGroup , Name = val.Value.Caption, DocId = val.Value.Key.Id , PK = 0} , true);
                }

            }

        }
        
        /// <summary>
        /// Reading the getter runs Load when nothing is loaded yet. The setter only changes the
        /// flag, so setting it to false makes the next Load or Loaded read the table again.
        /// </summary>
        public bool Loaded
        {
            get
            {
                if (!this._loaded)
                {
                    this.Load();
                }
                return this._loaded;
            }
            set
            {
                this._loaded = value;
            }
        }
        private bool _loaded = false;

        public void Load()
        {
            // References must be built before any LegacyArchive is created, because the
            // LegacyGroupId setter looks the group up in it.
            if (_references == null)
            {
                _references = GetReferences();
            }

            // Reading Created here may create the table; Load does nothing more when the archives
            // are already loaded.
            if (this.Created && !this._loaded) 
            {
                // The list is cleared first so a reload replaces entries instead of adding
                // duplicates.
                this._archives.Clear();
                SelectQueryBuilder selectQueryBuilder = SelectQueryBuilder.Create(this._tableName, this._destinationDatabase);
                selectQueryBuilder.AddField("LegacyGroupId");
                selectQueryBuilder.AddField("ArchiveGuid");
                selectQueryBuilder.AddField("Name");
                selectQueryBuilder.AddField("Show");
                selectQueryBuilder.AddField("Import");
                selectQueryBuilder.AddField(SystemFields.Id.ToString());
                selectQueryBuilder.AddField("DocId");

                using (new DatabaseSession(this._destinationDatabase))
                {
                    using (System.Data.Common.DbDataReader dbDataReader = selectQueryBuilder.ExecuteReader())
                    {
                        while (dbDataReader.Read())
                        {
                            // Reader ordinals follow the AddField order above: 0 LegacyGroupId, 1
                            // ArchiveGuid, 2 Name, 3 Show, 4 Import, 5 Id, 6 DocId.
                            int legacyGroupPk = dbDataReader.IsDBNull(0) ? 0 : (int)dbDataReader.GetInt32(0);
                            Guid archiveGuid = dbDataReader.IsDBNull(1) ? System.Guid.Empty : (Guid)dbDataReader.GetGuid(1);
                            string name = (dbDataReader.IsDBNull(2)) ? "Неустановлено" : (String)dbDataReader.GetString(2);
                            // A NULL Import is treated as enabled; any non-zero value, for example
                            // 2, also counts as true.
                            bool import = dbDataReader.IsDBNull(4) ? true : (int)dbDataReader.GetInt32(4) != 0;
                            int pk = !dbDataReader.IsDBNull(5) ? (int)dbDataReader.GetInt32(5) : 0;
                            int docId = !dbDataReader.IsDBNull(6) ? (int)dbDataReader.GetInt32(6) : 0;

                            LegacyGroups.LegacyGroup legacyGroup;
                            // Group PK 0, or a PK that LegacyGroups does not know, falls back to
                            // the Documents group, so every loaded archive gets a non-null
                            // LegacyGroupId.
                            if (legacyGroupPk == 0)
                            {
                                legacyGroup = null;
                            }
                            else
                            {
                                legacyGroup = this._legacyGroups.FindPk(legacyGroupPk);
                            }
                            if (legacyGroup == null)
                            {
                                legacyGroup = this._legacyGroups.Find(SystemParameterGroups.Documents, SystemParameterGroups.Documents);
                            }

                            // Setting LegacyGroupId in the initializer runs its setter, which
                            // marks the item changed and chooses its DestinationGroup from
                            // References.
                            LegacyArchive item = new LegacyArchive(this.References, this._legacyGroups, import) 
                                { ArchiveGuid = archiveGuid, LegacyGroupId = legacyGroup, Name = name , DocId = docId, PK = pk};

                            // withReload true lets a later row with the same PK replace an earlier
                            // one in the list.
                            Add(item, true);
                            
                        }
                    }
                }
                // Runs after the table rows are in the list, so only source archives whose Guid is
                // missing from the table are inserted.
                RegisterExistingArchives();
                this._loaded = true;
            }
        }

        /// <summary>
        /// Returns the Id of the first row whose ArchiveGuid matches, or 0 when there is none;
        /// InsertOrUpdate uses 0 to choose an insert.
        /// </summary>
        public int FindExisting(Guid ArchiveGuid)
        {
            SelectQueryBuilder selectQueryBuilder = SelectQueryBuilder.Create(this._tableName, this._destinationDatabase);
            selectQueryBuilder.AddField(SystemFields.Id.ToString());
            int pk = 0;
            selectQueryBuilder.Where.AddTerm("ArchiveGuid", "=", selectQueryBuilder.Escape(ArchiveGuid));
            using (new DatabaseSession(this._destinationDatabase))
            {
                using (System.Data.Common.DbDataReader dbDataReader = selectQueryBuilder.ExecuteReader())
                {
                    if (dbDataReader.Read())
                    {
                        pk = dbDataReader.GetInt32(0);
                    }
                }
            }
            return pk;
        }

        /// <summary>
        /// Writes the archive in its own committed session and then brings the legacy group and the
        /// in-memory list up to date. An update changes only Name, Import and LegacyGroupId; DocId
        /// and ArchiveGuid are written only when the row is inserted. LegacyGroupId must not be
        /// null here, because its PK is read for both the update and the insert.
        /// </summary>
        public LegacyArchive InsertOrUpdate(LegacyArchive legacyArchive, bool withReload)
        {
            int pk = FindExisting(legacyArchive.ArchiveGuid);
            using (DatabaseSession session = new DatabaseSession(this._destinationDatabase, "InsertOrUpdate", true, System.Data.IsolationLevel.Unspecified))
            {
                if (pk > 0)
                {
                    // UPDATE
                    legacyArchive.PK = pk;

                    UpdateQueryBuilder updateQueryBuilder = UpdateQueryBuilder.Create(this._tableName, this._destinationDatabase);

                    updateQueryBuilder.SetFieldValue("Name", updateQueryBuilder.Escape(legacyArchive.Name));
                    updateQueryBuilder.SetFieldValue("Import", legacyArchive.Import ? 1 : 0);
                    updateQueryBuilder.SetFieldValue("LegacyGroupId", legacyArchive.LegacyGroupId.PK);
                    updateQueryBuilder.Where.AddTerm(SystemFields.Id.ToString(), "=", "'" + legacyArchive.PK.ToString() + "'");
                 
                    updateQueryBuilder.ExecuteNonQuery(false, System.Data.IsolationLevel.Unspecified);
                }
                else
                {
                    InsertQueryBuilder insertQueryBuilder = InsertQueryBuilder.Create(this._tableName, this._destinationDatabase);
                    // ReturnIdentity makes ExecuteInt return the new Id, which becomes the
                    // archive's PK so later Add and FindExisting calls match it.
                    insertQueryBuilder.ReturnIdentity = true;
                    insertQueryBuilder.SetFieldValue("ArchiveGuid", insertQueryBuilder.Escape(legacyArchive.ArchiveGuid));
                    insertQueryBuilder.SetFieldValue("Name", insertQueryBuilder.Escape(legacyArchive.Name));
                    insertQueryBuilder.SetFieldValue("Import", legacyArchive.Import ? 1 : 0);
                    insertQueryBuilder.SetFieldValue("LegacyGroupId", legacyArchive.LegacyGroupId.PK);
                    insertQueryBuilder.SetFieldValue("DocId", legacyArchive.DocId);
                    legacyArchive.PK = (System.Int32)insertQueryBuilder.ExecuteInt(false);
                }
                session.Commit();
            }
            // SaveLegacyGroup runs after the commit and may replace LegacyGroupId, which sets
            // Changed; Changed is cleared only after that, so the archive is left unchanged.
            this.SaveLegacyGroup(legacyArchive);
            legacyArchive.Changed = false;
            Add(legacyArchive, withReload);
            return legacyArchive;
        }

        /// <summary>
        /// A missing group, or one whose NewGuid is empty, is replaced by one found or created
        /// under Documents with the archive Guid as both keys. The group's import mode then follows
        /// the archive: true maps to Auto, false to Skip, and its display mode is always set to
        /// Visible.
        /// </summary>
        private void SaveLegacyGroup(LegacyArchive legacyArchive)
        {
            
            if (legacyArchive.LegacyGroupId==null || legacyArchive.LegacyGroupId.NewGuid == Guid.Empty)
            {
                legacyArchive.LegacyGroupId = this._legacyGroups.FindNew(SelroLia.DOCs.Common.SystemParameterGroups.Documents, legacyArchive.ArchiveGuid , legacyArchive.ArchiveGuid, true);
            }

            legacyArchive.LegacyGroupId.Import = ArciveImportType.ToSourceImport(legacyArchive.Import);
            legacyArchive.LegacyGroupId.ShowInterfaceImport = ShowInterfaceType.Visible;
            this._legacyGroups.Update(legacyArchive.LegacyGroupId);

        }

        /// <summary>
        /// Matches on PK, not on ArchiveGuid. With no match the archive is appended; with a match
        /// it replaces the old entry, now at the end of the list, only when withReload is true, and
        /// otherwise the list is left as it was.
        /// </summary>
        public void Add(LegacyArchive legacyArchive, bool withReload)
        {
            LegacyArchive old = this._archives.FirstOrDefault(arch => arch.PK == legacyArchive.PK);
            if (old == null)
            {
                this._archives.Add(legacyArchive);
                return;
            }
            if (withReload)
            {
                this._archives.Remove(old);
                this._archives.Add(legacyArchive);
            }
        }
        public void Save()
        {
            // Passes withReload false because InsertOrUpdate ends in Add while this loop is still
            // iterating _archives; after an insert the archive finds itself by its new PK, so the
            // list is not modified and the enumeration stays valid.
            foreach (LegacyArchive legacyArchive in this._archives)
            {
                if (legacyArchive.Changed == true)
                {
                    this.InsertOrUpdate(legacyArchive, false);
                }
            }
        }

        /// <summary>
        /// Reading Loaded loads the register first if needed. Each Import assignment marks the
        /// archive changed, so Save afterwards writes every archive back.
        /// </summary>
        public void SetAllStatus(bool status)
        {
            if (this.Loaded)
            {
                foreach (LegacyArchive archive in this._archives)
                {
                    //LegacyGroupId == null - значит , что это архивы введённые вручную - по идее не должны тут встречаться ,но если встретились, то отключить их нельзя
                    if (archive.LegacyGroupId != null)
                    {                    
                        // Archives whose group hangs under the Documents, OfficeDocuments, Files
                        // or Nomenclature system groups are always forced to import, whatever
                        // status is passed.
                        if (archive.LegacyGroupId.ParentGuid == SystemParameterGroups.Documents ||
                            archive.LegacyGroupId.ParentGuid == SystemParameterGroups.OfficeDocuments ||
                            archive.LegacyGroupId.ParentGuid == SystemParameterGroups.Files ||
                            archive.LegacyGroupId.ParentGuid == SystemParameterGroups.Nomenclature )
                        {
                            archive.Import = true;
                            continue;
                        }
                    }
                    archive.Import = status;
                }
            }
        }

        public void DisableAll()
        {
            this.SetAllStatus(false);
        }

        public void EnableAll()
        {
            this.SetAllStatus(true);
        }

    }

    /// <summary>
    /// Key holds the document Id and the archive Guid; Caption holds the archive name.
    /// </summary>
    public class LegacyArchiveKey
    {
        public GuidKey Key;
        public string Caption;
    }


    /// <summary>
    /// One legacy archive entry. Changed is set by the Import, LegacyGroupId and DestinationGroup
    /// setters and is cleared only by InsertOrUpdate.
    /// </summary>
    public class LegacyArchive
    {

        /// <summary>
        /// Shared dictionary from the owning LegacySelectArchives, passed in by the constructor;
        /// lookups here see the same entries.
        /// </summary>
        private Dictionary<Guid, LegacySelectArchives.ParameterGroupCaption> _references;
        private LegacyGroups _legacyGroups;

        public Guid ArchiveGuid;
        

        public string Name { get; set; }

        public int DocId = 0;

        public int PK = 0;

        private bool _changed = false;

        public bool Changed
        {
            get
            {
                return this._changed;
            }
            set { this._changed = value; }
        }

        private bool _import = true;
        public bool Import
        {
            get
            {
                return this._import;
            }
            set
            {
                this._changed = true;
                this._import = value;
            }
        }

        /// <summary>
        /// Sets the import flag without marking the archive changed, unlike the Import setter.
        /// </summary>
        public LegacyArchive(Dictionary<Guid, LegacySelectArchives.ParameterGroupCaption> references, LegacyGroups legacyGroups, bool import)
        {
            this._references = references;
            this._legacyGroups = legacyGroups;
            this._import = import;
        }

        private LegacyGroups.LegacyGroup _legacyGroupId = null;

        public LegacyGroups.LegacyGroup LegacyGroupId
        {
            get { return _legacyGroupId; }
            // Setting the group also recalculates DestinationGroup, which is written through its
            // field so the DestinationGroup setter does not run and call back into this one.
            set
            {
                this._changed = true;
                this._legacyGroupId = value;
                //Выяснили в какую группу помещается определяем и
                this.SetDestinationGroupByLegacy();
            }
        }
        
        
        private LegacySelectArchives.ParameterGroupCaption _destinationGroup;
        public LegacySelectArchives.ParameterGroupCaption DestinationGroup
        {
            get
            {
                return this._destinationGroup;
            }
            // Setting the destination recalculates LegacyGroupId through its setter, which then
            // recalculates DestinationGroup from the new group's NewGuid; the value stored at the
            // end is the one that group maps to.
            set
            {
                this._changed = true;
                this._destinationGroup = value;
                //Выяснили в какую группу помещается определяем и
                this.SetLegacyGroupIdByDestinationGroup();
            }
        }
        //Из LegacyGroupId пытаемся определить Параметр ( в котором Guid назначения )
        public void SetDestinationGroupByLegacy()
        {
            
            LegacySelectArchives.ParameterGroupCaption pg;
            if (this.LegacyGroupId != null)
            {
                if (!this._references.TryGetValue(this.LegacyGroupId.NewGuid, out pg))
                {
                    this._references.TryGetValue(System.Guid.Empty, out pg);
                }
            }
            else
            {
                this._references.TryGetValue(System.Guid.Empty, out pg);
            }

            //Если DestinationGroup.Key.Id > 0  и DestinationGroup.Key.Guid = System.Guid.Empty его значение определилось алгоритмом не 
            //Если .Key.Guid = System.Guid.Empty и DestinationGroup.Key.Id = 0 -имеет место быть новый справочник, который нужно создать

            if (pg!=null && this.DestinationGroup != pg) 
            {
                this._destinationGroup = pg;
            }

        }

        /// <summary>
        /// A destination with a real Guid uses that Guid as both keys for FindNew; the "new
        /// reference" entry, whose Guid is empty, uses the archive's own Guid instead. A null
        /// destination leaves LegacyGroupId as it is.
        /// </summary>
        public void SetLegacyGroupIdByDestinationGroup()
        {
            if (this.DestinationGroup != null)
            {
                if (this.DestinationGroup.Key.Guid != System.Guid.Empty)
                {
                    this.LegacyGroupId = this._legacyGroups.FindNew(SelroLia.DOCs.Common.SystemParameterGroups.Documents, this.DestinationGroup.Key.Guid, this.DestinationGroup.Key.Guid, true);
                }
                else
                {
                    this.LegacyGroupId = this._legacyGroups.FindNew(SelroLia.DOCs.Common.SystemParameterGroups.Documents, this.ArchiveGuid, this.ArchiveGuid, true);
                }
            }
        }
    }


    /// <summary>
    /// Maps stored import codes to shared SourceImportRec instances: -1 temporarily disabled, 0
    /// auto, 1 skip, 2 into existing.
    /// </summary>
    public static class ArciveImportType
    {
        public static SourceImportRec TemporaryDisable = new SourceImportRec(-1, "Временно отключен");
        public static SourceImportRec Auto = new SourceImportRec(0, "Авто");
        public static SourceImportRec Skip = new SourceImportRec(1, "Пропустить");
        public static SourceImportRec IntoExisting = new SourceImportRec(2, "В существующий");
        public static List<SourceImportRec> GetDefaultList
        {
            get
            {
                return new List<SourceImportRec>() { Auto, Skip };
            }
        }

        /// <summary>
        /// Code 0 and any unknown code, for example 7, return Auto.
        /// </summary>
        public static SourceImportRec GetByID(int id)
        {
            switch (id)
            {
                
                case -1:
                    return ArciveImportType.TemporaryDisable;
                case 1:
                    return ArciveImportType.Skip;
                case 2:
                    return ArciveImportType.IntoExisting;
                default:
                    return ArciveImportType.Auto;
            }
        }

        public static SourceImportRec ToSourceImport(bool import)
        {
            if (!import)
            {
                return ArciveImportType.Skip;
            }
            return ArciveImportType.Auto;
        }
        /// <summary>
        /// True only for codes -1 and 1; an unknown code maps to Auto and returns false.
        /// </summary>
        public static bool skip(int id)
        {
            return skip(GetByID(id));
        }
        public static bool skip(SourceImportRec rec)
        {
            // Compares references, so only the static instances returned by GetByID match; a new
            // SourceImportRec with the same code is never equal to them.
            return rec == TemporaryDisable || rec == Skip;
        }
    }

    /// <summary>
    /// Display modes 0 to 3, returned as shared instances that callers compare by reference.
    /// </summary>
    static public class ShowInterfaceType
    {
        public static SourceImportRec Invisible = new SourceImportRec(0, "Не отображать");
        public static SourceImportRec Visible = new SourceImportRec(1, "Видимый");
        public static SourceImportRec OnlyParameters = new SourceImportRec(2, "Только параметры");
        public static SourceImportRec OnlyClasses  = new SourceImportRec(3, "Только типы");

        
        /// <summary>
        /// Any code other than 1, 2 or 3, including negative codes, returns Invisible.
        /// </summary>
        public static SourceImportRec GetByID(int id)
        {
            switch (id)
            {
                case 3:
                    return ShowInterfaceType.OnlyClasses;
                case 2:
                    return ShowInterfaceType.OnlyParameters;
                case 1:
                    return ShowInterfaceType.Visible;
                default:
                    return ShowInterfaceType.Invisible;
            }
        }

        public static bool isVisible(int id)
        {
            return isVisible(GetByID(id));
        }
        /// <summary>
        /// Every mode except Invisible counts as visible.
        /// </summary>
        public static bool isVisible(SourceImportRec rec)
        {
            return rec == Visible || rec == ShowInterfaceType.OnlyParameters || rec == ShowInterfaceType.OnlyClasses;
        }

        public static List<SourceImportRec> GetDefaultList
        {
            get
            {
                return new List<SourceImportRec>() { Invisible, Visible };
            }
        }


    }
    //Old
    static public class SourceImport
    {
        /// <summary>
        /// Older import codes 0 to 4; GetByID returns these instances and Skip compares against
        /// them by reference.
        /// </summary>
        public static SourceImportRec auto = new SourceImportRec(0, "Авто");
        public static SourceImportRec skip = new SourceImportRec(1, "Пропустить");
        public static SourceImportRec intoExisting = new SourceImportRec(2, "В существующий");
        public static SourceImportRec convertToList = new SourceImportRec(3, "Преобразовать в список");
        public static SourceImportRec skipAndHide = new SourceImportRec(4, "Пропустить и не показывать");

        public static SourceImportRec GetByID(int id)
        {
            switch (id)
            {
                case 4:
                    return skipAndHide;
                case 3:
                    return convertToList;
                case 2:
                    return intoExisting;
                case 1:
                    return skip;
                default:
                    return auto;
            }
        }

        public static bool Skip(int id)
        {
            return Skip(GetByID(id));
        }
        /// <summary>
        /// True for skip (1) and skipAndHide (4); codes that map to auto, such as 0 or 9, return
        /// false.
        /// </summary>
        public static bool Skip(SourceImportRec rec)
        {
            return rec == skip || rec == skipAndHide;
        }
    }


    /// <summary>
    /// Holds a code and a caption; ID and Name are private, so Value is the only way to read the
    /// code and ToString the only way to read the caption. The class does not override equality, so
    /// == compares instances.
    /// </summary>
    public class SourceImportRec
    {
        int ID { get; set; }
        string Name { get; set; }
        public SourceImportRec(int id, string name)
        {
            this.ID = id;
            this.Name = name;
        }

        public override string ToString()
        {
            return this.Name;
        }

        public int Value
        {
            get
            {
                return ID;
            }
        }
    }

}
