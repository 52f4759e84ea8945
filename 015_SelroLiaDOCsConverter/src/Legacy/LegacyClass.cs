/*
 * Keeps links from a source class in a source group to a destination class in a destination group,
 * holding them in an in-memory list and storing them in the LegacyClasses table through the
 * database gateway. Load fills the list from the table, and reading Created first creates or
 * rebuilds that table if needed. Insert and InsertOrUpdate write one link to the table and then
 * put it in the list. The FindClass, FindClassGuid and GetAllClasses lookups only search the list,
 * so they see only links that were loaded, inserted or added since the last Clear.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.Converter.Legacy
{
    public class LegacyClasses
    {
        #region Внутренний класс LegacyClasses.LegacyClass

        /// <summary>
        /// One link record; the triple of source group, source class and destination group
        /// identifies it in both the table and the list, while the destination class, import mode
        /// and old class ID are its payload.
        /// </summary>
        public class LegacyClass
        {

            public Guid sourceGroupGUID;
            public Guid sourceClassGUID;
            public Guid destinationClassGUID;

            public Guid destinaitionGroupGUID;
            public SourceImportRec import {
                get { return _import; }
                set{ _import = value; }
            }

            /// <summary>
            /// The constructor always assigns import, so this default only matters for code that
            /// sets fields without the constructor.
            /// </summary>
            SourceImportRec _import = SourceImport.intoExisting;
            public int oldClassID;

            public LegacyClass(Guid SourceGroupGUID, Guid SourceClassGUID, Guid DestinationClassGUID,
                Guid DestinaitionGroupGUID, SourceImportRec Import, int OldClassID)
            {
                sourceGroupGUID = SourceGroupGUID;
                sourceClassGUID = SourceClassGUID;
                destinationClassGUID = DestinationClassGUID;
                destinaitionGroupGUID = DestinaitionGroupGUID;
                import = Import;
                oldClassID = OldClassID;
            }
        }

        #endregion

        /// <summary>
        /// Holds at most one entry per source group, source class and destination group triple,
        /// because Add replaces a match instead of appending.
        /// </summary>
        List<LegacyClass> _classList;

        DatabaseGateway _database;

        /// <summary>
        /// Stays false until CreateTable returns, so a creation attempt that throws is retried on
        /// the next read of Created.
        /// </summary>
        bool _created = false;

        /// <summary>
        /// Both constructors set this to the same table name.
        /// </summary>
        string _tableName;

        /// <summary>
        /// Очищает память от информации о связях классов
        /// </summary>
        public void Clear() {
            _classList.Clear();
        }

       
       /// <summary>
       /// Takes only the gateway from the session, so the link table is reached through that
       /// database in later sessions, not through this session object.
       /// </summary>
       public LegacyClasses(DatabaseSession DestinationDatabaseSession)
       {
           _database = DestinationDatabaseSession.Database;
           _tableName = "LegacyClasses";
           _classList = new List<LegacyClass>();
       }

       public LegacyClasses(DatabaseGateway database)
       {
           _database = database;
           _tableName = "LegacyClasses";
           _classList = new List<LegacyClass>();
       }

       /// <summary>
       /// Свойство указывает создана ли таблица с именем заданным в переменной 
       /// _tableName 
       /// </summary>
       public bool Created
       {
           get
           {
               // The table check runs on the first read only; after it succeeds the cached true is
               // returned with no further database access.
               if (!_created)
               {
                   _created = CreateTable();
               }
               return _created;
           }
       }

        #region Создание таблиц

       /// <summary>
       /// Создает таблицы для хранения данных о связках классов 
       /// </summary>
       /// <returns></returns>
       private bool CreateTable()
       {
           using (new DatabaseSession(_database))
           {
               // A table that already exists is kept unless it lacks the oldClassID column.
               if (!TableExistCache.Instance.CheckTableExists(_database, _tableName))
               {
                   return CreateTableStructure();
               }
               else
               {
                   if (!TableColumnsExistCache.Instance.CheckColumnExists(_database, _tableName, "oldClassID", true))
                   {
                       // A table without oldClassID is dropped together with its rows and
                       // recreated with the full column set, so links stored in the older layout
                       // are lost.
                       new DropTableQueryBuilder(_tableName, _database, false, true).ExecuteNonQuery(false, IsolationLevel.Unspecified);
                       CreateTableStructure();
                   }
               }
           }

           return true;
       }

       private bool CreateTableStructure()
       {
           using (new DatabaseSession(_database))
           {
               // Checks again inside its own session, so calling this when the table already
               // exists does nothing and still returns true.
               if (!TableExistCache.Instance.CheckTableExists(_database, _tableName))
               {
                   var queryBuild = new CreateTableQueryBuilder(_tableName, _database, false);

                   // The four GUID columns are non-nullable and take a database-generated GUID as
                   // their default; Insert always supplies all four explicitly.
                   queryBuild.AddField("SourceGroupGUID", ParameterTypeId.UniqueIdentifier, -1, false, _database.SystemFunctions.NewGuid());
                   queryBuild.AddField("SourceClassGUID", ParameterTypeId.UniqueIdentifier, -1, false, _database.SystemFunctions.NewGuid());
                   queryBuild.AddField("DestinationClassGUID", ParameterTypeId.UniqueIdentifier, -1, false, _database.SystemFunctions.NewGuid());
                   queryBuild.AddField("DestinaitionGroupGUID", ParameterTypeId.UniqueIdentifier, -1, false, _database.SystemFunctions.NewGuid());
                   // import and oldClassID are nullable with a default of 0; Load maps null to
                   // intoExisting and 0 respectively.
                   queryBuild.AddField("import", ParameterTypeId.Int, -1,true,"0");
                   queryBuild.AddField("oldClassID", ParameterTypeId.Int, -1,true,"0");
                   queryBuild.ExecuteNonQuery(false, IsolationLevel.Unspecified);
               }
           }

           return true;
       }
       #endregion

       #region Поиск

       /// <summary>
       /// Returns the first list entry in list order; Add moves a replaced entry to the end, so an
       /// older entry wins when several share this pair.
       /// </summary>
       public LegacyClass FindClass(Guid destinaitionGroupGUID, int oldClassID) {
           return _classList.Find(le => le.destinaitionGroupGUID == destinaitionGroupGUID && le.oldClassID == oldClassID);
       }

       public LegacyClass FindClass(Guid destinaitionGroupGUID, int oldClassID, Guid sourceGroupGUID) {
           return _classList.Where(
               le =>
                   le.sourceGroupGUID == sourceGroupGUID && le.oldClassID == oldClassID && le.destinaitionGroupGUID == destinaitionGroupGUID).FirstOrDefault();
       }
       /// <summary>
       /// Finds a link for the same source class and group that points to a different destination
       /// group than the one given.
       /// </summary>
       public LegacyClass FindClassExcludeGroup(Guid sourceClassGUID, Guid sourceGroupGUID, Guid destinaitionGroupGUID)
       {
           return _classList.Where(le => le.sourceGroupGUID == sourceGroupGUID && le.sourceClassGUID == sourceClassGUID && le.destinaitionGroupGUID != destinaitionGroupGUID).FirstOrDefault();
       }
       /// <summary>
       /// Uses First, so it throws InvalidOperationException when no entry in the list has this
       /// destination group.
       /// </summary>
       public LegacyClass GetAnyClass(Guid destinaitionGroupGUID) {
           return
               _classList.Where(
                   le =>
                       le.destinaitionGroupGUID == destinaitionGroupGUID).First();
       }

       /// <summary>
       /// Returns a new list, so changing the result does not change the cache; it is empty when
       /// nothing matches.
       /// </summary>
       public List<LegacyClass> GetAllClasses(Guid destinaitionGroupGUID)
       {
            return _classList.FindAll(le => le.destinaitionGroupGUID == destinaitionGroupGUID);
       }

       /// <summary>
       /// Ищет группу класса назначения для выбранного исходной группы
       /// и исходного класса
       /// </summary>
       /// <param name="sourceGroupGUID">GUID исходной группы классов</param>
       /// <param name="sourceClassGUID">GUID исходного класса</param>
       /// <param name="destinaitionGroupGUID">GUID группы класса назначения</param>
       /// <returns></returns>
       public LegacyClass FindClass(Guid sourceGroupGUID, Guid sourceClassGUID, Guid destinaitionGroupGUID)
       {
           // Builds a probe record whose destination class, import mode and old ID are ignored,
           // since the overload it calls compares only the three key fields.
           return FindClass(new LegacyClass(sourceGroupGUID, sourceClassGUID, Guid.Empty, destinaitionGroupGUID, SourceImport.intoExisting, 0));
       }

       /// <summary>
       /// Ищет в записях _classList связь с той же исходной группой, исходным классом
       /// и группой класса назначения
       /// </summary>
       /// <param name="legacyClass">Образец связи классов</param>
       /// <returns></returns>
       public LegacyClass FindClass(LegacyClass legacyClass)
       {
           return _classList.Find(le => le.sourceGroupGUID == legacyClass.sourceGroupGUID &&
                                        le.sourceClassGUID == legacyClass.sourceClassGUID &&
                                        le.destinaitionGroupGUID == legacyClass.destinaitionGroupGUID);
       }

       /// <summary>
       /// Returns Guid.Empty when no link matches, so callers cannot tell a missing link from one
       /// stored with an empty destination class.
       /// </summary>
       public Guid FindClassGuid(LegacyClass legacyClass)
       {
           LegacyClass legacy = FindClass(legacyClass);

           if (legacy != null)
               return legacy.destinationClassGUID;
           else
               return Guid.Empty;
       }

       /// <summary>
       /// Because the destination class is part of the match, the result is either the passed
       /// destination class GUID or Guid.Empty, which makes this an existence check for the full
       /// four-field link.
       /// </summary>
       public Guid FindClassGuid(Guid sourceGroupGUID, Guid sourceClassGUID, Guid destinaitionGroupGUID, Guid destinaitionClassGUID)
       {
           var legacy = _classList.Find(le => le.sourceGroupGUID == sourceGroupGUID &&
                                        le.sourceClassGUID == sourceClassGUID &&
                                        le.destinaitionGroupGUID == destinaitionGroupGUID &&
                                        le.destinationClassGUID == destinaitionClassGUID);

           if (legacy != null)
               return legacy.destinationClassGUID;
           else
               return Guid.Empty;
       }

       public Guid FindClassGuid(Guid sourceGroupGUID, Guid sourceClassGUID, Guid destinaitionGroupGUID)
       {
           var legacy = _classList.Find(le => le.sourceGroupGUID == sourceGroupGUID &&
                                        le.sourceClassGUID == sourceClassGUID &&
                                        le.destinaitionGroupGUID == destinaitionGroupGUID);

           if (legacy != null)
               return legacy.destinationClassGUID;
           else
               return Guid.Empty;
       }
        #endregion

       #region Insert relation class
       
       /// <summary>
       /// Вставляет переданный в параметрах класс в БД, при наличии изменяет его в БД,
       /// и одновременно добавляет его в _classList
       /// </summary>
       /// <param name="legacyclass"></param>
       /// <returns></returns>
       public bool InsertOrUpdate(LegacyClasses.LegacyClass legacyclass) {
           // With changeOnExists set to true, an existing row is overwritten with the values of
           // the passed record.
           return Insert(legacyclass, true);
       }

       /// <summary>
       /// Does not read Created, so the table must already exist. The row for the three key fields
       /// is looked up first; if it is missing, a row is inserted. If it exists, it is either
       /// updated from legacyclass or, when changeOnExists is false, its stored values are copied
       /// into legacyclass. The method always returns true.
       /// </summary>
       public bool Insert(LegacyClasses.LegacyClass legacyclass,bool changeOnExists)
       {
           var query = SelectQueryBuilder.Create(_tableName, _database);

           query = SelectQueryBuilder.Create(_tableName, _database);
           query.AddField("DestinationClassGUID");
           query.AddField("import");
           query.AddField("oldClassID");

           // The lookup uses only the three key fields, the same key that Add and
           // FindClass(LegacyClass) use.
           query.Where.AddTerm("SourceGroupGUID", "=", query.Escape(legacyclass.sourceGroupGUID));
           query.Where.AddTerm("SourceClassGUID", "=", query.Escape(legacyclass.sourceClassGUID));
           query.Where.AddTerm("DestinaitionGroupGUID", "=", query.Escape(legacyclass.destinaitionGroupGUID));

           using (new DatabaseSession(_database))
           {
               // The reader must be closed before any insert or update runs in the same session,
               // which is why each branch closes it first.
               DbDataReader reader = query.ExecuteReader();

               if (!reader.HasRows)
               {
                   reader.Close();

                   var insertQuery = InsertQueryBuilder.Create(_tableName, _database);

                   insertQuery.SetFieldValue("SourceGroupGUID", insertQuery.Escape(legacyclass.sourceGroupGUID));
                   insertQuery.SetFieldValue("SourceClassGUID", insertQuery.Escape(legacyclass.sourceClassGUID));
                   insertQuery.SetFieldValue("DestinationClassGUID", insertQuery.Escape(legacyclass.destinationClassGUID));
                   insertQuery.SetFieldValue("DestinaitionGroupGUID", insertQuery.Escape(legacyclass.destinaitionGroupGUID));
                   // Stores the numeric Value of the import record; Load and the else branch turn
                   // it back into a record with SourceImport.GetByID.
                   insertQuery.SetFieldValue("import", legacyclass.import.Value);
                   insertQuery.SetFieldValue("oldClassID", legacyclass.oldClassID);

                   insertQuery.ExecuteNonQuery(false, IsolationLevel.Unspecified);
               }
               else
               {
                   // Only the first matching row is read; any other rows with the same key are
                   // ignored.
                   reader.Read();
                   Guid destinationClassGUID = reader.GetGuid(reader.GetOrdinal("DestinationClassGUID"));
                   int import = reader.GetInt32(reader.GetOrdinal("import"));
                   int oldClassID = reader.GetInt32(reader.GetOrdinal("oldClassID"));
                   reader.Close();

                   // When changeOnExists is true, the database row takes the caller's values. When
                   // it is false, the stored row wins and the passed object is changed in place.
                   if (changeOnExists)
                   {
                       var updateQuery = UpdateQueryBuilder.Create(_tableName, _database);
                       updateQuery.Where.AddTerm("SourceGroupGUID", "=", updateQuery.Escape(legacyclass.sourceGroupGUID));
                       updateQuery.Where.AddTerm("SourceClassGUID", "=", updateQuery.Escape(legacyclass.sourceClassGUID));
                       updateQuery.Where.AddTerm("DestinaitionGroupGUID", "=", updateQuery.Escape(legacyclass.destinaitionGroupGUID));

                       updateQuery.SetFieldValue("SourceGroupGUID", updateQuery.Escape(legacyclass.sourceGroupGUID));
                       updateQuery.SetFieldValue("SourceClassGUID", updateQuery.Escape(legacyclass.sourceClassGUID));
                       updateQuery.SetFieldValue("DestinationClassGUID", updateQuery.Escape(legacyclass.destinationClassGUID));
                       updateQuery.SetFieldValue("DestinaitionGroupGUID", updateQuery.Escape(legacyclass.destinaitionGroupGUID));
                       updateQuery.SetFieldValue("import", legacyclass.import.Value);
                       updateQuery.SetFieldValue("oldClassID", legacyclass.oldClassID);

                       updateQuery.ExecuteNonQuery(false, IsolationLevel.Unspecified);
                   }
                   else
                   {
                       // The caller's object is changed in place here, so the stored destination
                       // class, import mode and old ID replace what the caller passed.
                       legacyclass.destinationClassGUID = destinationClassGUID;
                       legacyclass.import = SourceImport.GetByID(import);
                       legacyclass.oldClassID = oldClassID;
                   }
               }
           }

           // Adds the record to the list in every branch, so after the call the list agrees with
           // the table for this key.
           Add(legacyclass);

           return true;
       }

       /// <summary>
       /// A null import becomes SourceImport.auto and oldClassID becomes 0; existing rows are kept
       /// and their values copied into the new record.
       /// </summary>
       public bool Insert(Guid sourceGroupGUID, Guid sourceClassGUID, Guid destinationClassGUID, Guid destinaitionGroupGUID, SourceImportRec import = null)
       {
           return Insert(sourceGroupGUID, sourceClassGUID, destinationClassGUID, destinaitionGroupGUID, import ?? SourceImport.auto, 0);
       }

       /// <summary>
       /// Passes false for changeOnExists, so an existing row is not overwritten.
       /// </summary>
       public bool Insert(Guid sourceGroupGUID, Guid sourceClassGUID, Guid destinationClassGUID, Guid destinaitionGroupGUID, 
           SourceImportRec import, int oldClassID)
       {
           return Insert(new LegacyClass(sourceGroupGUID, sourceClassGUID, destinationClassGUID, destinaitionGroupGUID, import, oldClassID),false);
       }
       #endregion

       /// <summary>
       /// Загружает до памяти информацию о связях классов сначала выбирая записи по SGuid если указан
       /// а затем по DGuid если они указан.
       /// 
       /// Если указанны оба параметра то возвращаются записи удовлетворяющие только обеим параметрам в совокупности
       /// </summary>
       /// <param name="sourceGroup"></param>
       /// <param name="destinationGroup"></param>
       public void Load(Guid sourceGroup, Guid destinationGroup)
       {
           // Reading Created may create or rebuild the table; if it returns false, nothing is
           // loaded.
           if (!Created)
               return;

           var query = SelectQueryBuilder.Create(_tableName, _database);

           query.AddField("SourceGroupGUID");
           query.AddField("SourceClassGUID");
           query.AddField("DestinationClassGUID");
           query.AddField("DestinaitionGroupGUID");
           query.AddField("import");
           query.AddField("oldClassID");

           // An empty GUID leaves that filter out, so Load(Guid.Empty, Guid.Empty) reads every row
           // of the table.
           if (sourceGroup != Guid.Empty)
               query.Where.AddTerm("SourceGroupGUID", "=", query.Escape(sourceGroup));

           if (destinationGroup != Guid.Empty)
               query.Where.AddTerm("DestinaitionGroupGUID", "=", query.Escape(destinationGroup));

           using (new DatabaseSession(_database))
           {
               DbDataReader reader = null;
               try
               {
                   reader = query.ExecuteReader();

                   while (reader.Read())
                   {
                       // Ordinals 0 to 5 follow the AddField order above; a row with a null source
                       // group, source class or destination class is skipped.
                       if (!reader.IsDBNull(0) && !reader.IsDBNull(1) && !reader.IsDBNull(2))
                       {
                           // A null destination group becomes Guid.Empty, a null import becomes
                           // intoExisting and a null oldClassID becomes 0, so these rows still
                           // load.
                           var DestinaitionGroupGUID = reader.IsDBNull(3) ? Guid.Empty : reader.GetGuid(3);
                           var import = reader.IsDBNull(4) ? SourceImport.intoExisting : SourceImport.GetByID(reader.GetInt32(4));
                           int oldClassID = reader.IsDBNull(5) ? 0 : reader.GetInt32(5);
                           Add(reader.GetGuid(0), reader.GetGuid(1), reader.GetGuid(2),
                               DestinaitionGroupGUID, import
                               , oldClassID);

                       }
                   }
               }
               finally
               {
                   // The finally block closes the reader even when reading or Add throws, before
                   // the session is disposed.
                   if (reader != null)
                       reader.Close();
               }
           }
       }

       /// <summary>
       /// Matches on the three key fields only. An existing entry is removed and the new object
       /// appended, so the newest record for a key is always last in the list.
       /// </summary>
       public void Add(LegacyClass legacyClass)
       {
           var exists = FindClass(legacyClass);

           if (exists == null)
           {
               _classList.Add(legacyClass);
           }
           else
           {
               // Remove finds the entry by the object reference returned by FindClass, so it
               // removes exactly that entry and no other with equal values.
               _classList.Remove(exists);
               _classList.Add(legacyClass);
           }
       }

       public void Add(Guid sourceGroupGUID, Guid sourceClassGUID, Guid destinationClassGUID, Guid destinaitionGroupGUID,
           SourceImportRec import, int oldClassID)
       {
           Add(new LegacyClass(sourceGroupGUID, sourceClassGUID, destinationClassGUID, destinaitionGroupGUID, import, oldClassID));
       }
    }
}
