/*
 * Holds the state that one diagnostic session shares with each diagnostic procedure it runs, and
 * loads database metadata into that state on demand. The session creates the context, fills it
 * through InitContext, runs the procedures against it and calls CleanUpContext after each one.
 * CleanUpContext resets only the error flags, so every table list, group document and table
 * description that one procedure loads stays cached for the next. The Load methods are lazy: each
 * returns at once when its property or dictionary entry is already set, and otherwise queries the
 * database and stores the result as XML documents or table descriptions. Disposing the context
 * disposes the session and the database info it was given.
 */
namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core
{
    // Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
    using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Threading;
    using System.Xml.Linq;
    using Microsoft.Extensions.Logging;
    using Data;
    using DatabaseDiagnosticsCommon.Data;
    using Database.Structure.TableModel;
    using DatabaseDiagnosticsCommon.Helpers;
    using Other;
    using DatabaseDiagnosticsCommon.Properties;
    using static DatabaseObjects.Fields;
    using DatabaseToolkit;
    using Common;
    using Common.Extensions;
    using Database;
    using Database.Select;
    using ParameterGroupsFields = DatabaseObjects.Fields.ParameterGroups;

    /// <summary>
    /// Предоставляет контекст для текущей диагностической сессии
    /// </summary>
    public class DatabaseDiagnosticsContext : IDisposable
    {
        /// <summary>
        /// Set by the first Dispose(true), so later calls do nothing.
        /// </summary>
        private bool _disposed;



        /// <summary>
        /// CleanUpContext resets this to true after every procedure, and no method of this class
        /// sets it to false.
        /// </summary>
        internal bool NoErrors { get; set; } = true;



        /// <summary>
        /// Protected so that instances come from Create. InitContext must run before any Load
        /// method, because the Load methods read DatabaseInfo or pass this context to the helper.
        /// </summary>
        protected DatabaseDiagnosticsContext()
        {
        }



        internal DatabaseDiagnosticsSession DatabaseDiagnostics { get; set; }
        internal XDocument InitialParameterGroupsStructure { get; set; }
        internal XDocument UnboundInitialParameterGroups { get; set; }
        internal XDocument UnboundInitialParameters { get; set; }
        internal IEnumerable<string> ExistentTables { get; set; }
        /// <summary>
        /// Keyed by parameter-group id. Each document has a Root carrying the group's table name,
        /// PK, guid and caption attributes, with one Item per matching row of the group's table.
        /// </summary>
        internal Dictionary<int, XDocument> ParameterGroupsObjectsKeys { get; set; }
        /// <summary>
        /// Keyed by parameter-group id. LoadParameterGroups does nothing once this dictionary
        /// exists. LoadClasses adds entries with Add, which throws ArgumentException for an id
        /// already present, so only one of the two fills it.
        /// </summary>
        internal Dictionary<int, XDocument> ParameterGroups { get; set; }
        internal Dictionary<string, TableInfo> TablesInfo { get; set; }
        internal XDocument CrossLinks { get; set; }
        internal DatabaseInfo DatabaseInfo { get; set; }
        internal DatabaseDiagnosticsSessionSettings Settings { get; set; }
        internal ILogger Logger { get; set; }
        internal IInformer Informer { get; set; }
        internal CancellationToken CancellationToken { get; set; }
        /// <summary>
        /// Set together with DiagnosticsFailMessage when the initial parameter structure cannot be
        /// read. CleanUpContext resets both.
        /// </summary>
        internal bool DiagnosticsFailed { get; set; }
        internal string DiagnosticsFailMessage { get; set; }



        internal static DatabaseDiagnosticsContext Create() => new DatabaseDiagnosticsContext();



        /// <summary>
        /// Инициализирует контекст
        /// </summary>
        /// <param name="databaseDiagnostics">Сессия выполнения процедур диагностики БД</param>
        /// <param name="databaseInfo">Предоставляет доступ к объекту базы данных</param>
        /// <param name="settings">Настройки диагностики</param>
        /// <param name="logger">Предоставляет доступ к экземпляру <see cref="ILogger"/></param>
        /// <param name="informer">Предоставляет доступ к экземпляру <see cref="IInformer"/></param>
        /// <param name="cancellationToken">Токен для отмены диагностики</param>
        /// <exception cref="ArgumentNullException">
        /// Выбрасывается при значении <paramref name="databaseDiagnostics"/>, равном <see langword="null"/>
        /// или
        /// Выбрасывается при значении <paramref name="databaseInfo"/>, равном <see langword="null"/>
        /// или
        /// Выбрасывается при значении <paramref name="settings"/>, равном <see langword="null"/>
        /// или
        /// Выбрасывается при значении <paramref name="logger"/>, равном <see langword="null"/>
        /// или
        /// Выбрасывается при значении <paramref name="informer"/>, равном <see langword="null"/>
        /// </exception>
        internal void InitContext(DatabaseDiagnosticsSession databaseDiagnostics, DatabaseInfo databaseInfo, DatabaseDiagnosticsSessionSettings settings, ILogger logger, IInformer informer, CancellationToken cancellationToken)
        {
            // The session passes itself here, so disposing this context later disposes the session
            // too.
            DatabaseDiagnostics = databaseDiagnostics ?? throw new ArgumentNullException(nameof(databaseDiagnostics));
            DatabaseInfo = databaseInfo ?? throw new ArgumentNullException(nameof(databaseInfo));
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
            Informer = informer ?? throw new ArgumentNullException(nameof(informer));
            CancellationToken = cancellationToken;
        }



        /// <summary>
        /// Очищает контекст
        /// </summary>
        internal void CleanUpContext()
        {
            // Only the per-procedure flags are reset. Cached tables, groups and documents stay
            // loaded for the next procedure.
            NoErrors = true;
            DiagnosticsFailed = false;
            DiagnosticsFailMessage = string.Empty;
        }



        /// <summary>
        /// Загружает сведения о таблице из базы данных
        /// </summary>
        /// <param name="tableName">Имя таблицы</param>
        /// <exception cref="DatabaseDiagnosticsException">Выбрасывается при отсутствии таблицы с именем <paramref name="tableName"/> в базе данных</exception>
        internal void LoadTableInfo(string tableName)
        {
            // The dictionary is created on first use and keeps one description per table name
            // under the default case-sensitive comparer, so each name is read from the database at
            // most once per context.
            TablesInfo = TablesInfo ?? new Dictionary<string, TableInfo>();

            if (!TablesInfo.ContainsKey(tableName))
            {
                // Checking existence first turns a missing table into a
                // DatabaseDiagnosticsException, which the session's loop reports as a failed
                // procedure before moving on to the next.
                if (!DatabaseDiagnosticsContextHelper.IsTableExist(this, tableName))
                {
                    throw new DatabaseDiagnosticsException(string.Format(Resources.NoTableOrReference, tableName));
                }

                Database.DatabaseSession session = null;

                // For Sqlite a session is opened around the read and disposed after it. Other
                // servers read the table info without one here.
                if (DatabaseInfo.DatabaseServer == Common.DatabaseServerType.Sqlite)
                {
                    session = DatabaseInfo.Database.CreateSession();
                }

                TablesInfo[tableName] = DatabaseTablesToolkit.ReadTableInfo(DatabaseInfo.Database, tableName);

                session?.Dispose();
            }
        }



        /// <summary>
        /// Loads the parameter groups (references, tables, links) once: for each group, by its id, a
        /// document Root/Info holding the group's row of the parameter-groups table, one attribute
        /// per column.
        /// </summary>
        internal void LoadParameterGroups()
        {
            // Once the dictionary exists, whether created here or by LoadClasses, nothing is
            // reloaded.
            if (ParameterGroups != null)
            {
                return;
            }

            var parameterGroups = new Dictionary<int, XDocument>();
            var query = SelectQueryBuilder.Create(DatabaseObjects.SystemTables.ParameterGroups, DatabaseInfo.Database);
            foreach (XElement info in ReadItems(query, "Info"))
            {
                // The key is the PK column's text parsed as int, so a row with PK 12 is stored
                // under 12 as a Root holding its Info element. A NULL PK reads as an empty string,
                // which int.Parse rejects with a FormatException, and a repeated id overwrites the
                // earlier entry.
                parameterGroups[int.Parse(info.Attribute(ParameterGroupsFields.PK.EnumToString()).Value)] = new XDocument(new XElement("Root", info));
            }

            // The dictionary is assigned only after every row has been read, so a failed read
            // leaves ParameterGroups null and a later call tries again.
            ParameterGroups = parameterGroups;
        }

        /// <summary>
        /// Loads the rows of the cross-links table (links of any-reference link groups) once, as
        /// Root/Item elements, one attribute per column.
        /// </summary>
        internal void LoadCrossLinks()
        {
            if (CrossLinks == null)
            {
                var query = SelectQueryBuilder.Create(DatabaseObjects.SystemTables.CrossLinks, DatabaseInfo.Database);
                // Every row becomes an Item child of one Root, and the document is kept for the
                // life of the context.
                CrossLinks = new XDocument(new XElement("Root", ReadItems(query, "Item")));
            }
        }

        /// <summary>
        /// The query's rows as elements named elementName, one attribute per column (a column
        /// without a value gives an empty text).
        /// </summary>
        private List<XElement> ReadItems(SelectQueryBuilder query, string elementName)
        {
            // Rows are read while a database session is open. Both the reader and the session are
            // disposed before the list is returned, so callers work only with detached XML.
            var items = new List<XElement>();
            using (DatabaseInfo.Database.CreateSession())
            using (var reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item = new XElement(elementName);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // A NULL column becomes an empty attribute value rather than DBNull, so
                        // every row carries an attribute for every column.
                        item.Add(new XAttribute(reader.GetName(i), reader.IsDBNull(i) ? string.Empty : reader.GetValue(i)));
                    }

                    items.Add(item);
                }
            }

            return items;
        }

        /// <summary>
        /// Загружает список существующих в БД таблиц
        /// </summary>
        internal void LoadExistentTables()
        {
            if (ExistentTables == null)
            {
                // The flags are combined: the tables the database holds (system and user tables) plus
                // the references' tables.
                ExistentTables = DatabaseTablesToolkit.ReadTablesList(DatabaseInfo.Database, global::SelroLia.DOCs.DatabaseToolkit.Enums.ReadTablesOptions.UserTables | global::SelroLia.DOCs.DatabaseToolkit.Enums.ReadTablesOptions.DocsTables);
            }
        }



        /// <summary>
        /// Загружает структуру инициирующих параметров БД
        /// </summary>
        internal void LoadInitialParameterGroupsStructure()
        {
            try
            {
                if (InitialParameterGroupsStructure == null)
                {
                    // The structure is read once. When the read throws a DdxException the property
                    // stays null, so the next call tries again.
                    InitialParameterGroupsStructure = Ddx.GetInitialParameterGroupsStructure(DatabaseInfo);
                }
            }
            catch (DdxException e)
            {
                // The failure and its message are recorded before rethrowing so callers can
                // inspect them. Wrapping the error in DatabaseDiagnosticsException makes the
                // session loop treat it as one failed procedure instead of ending the run.
                DiagnosticsFailed = true;
                DiagnosticsFailMessage = e.Message;
                throw new DatabaseDiagnosticsException(DiagnosticsFailMessage, e);
            }
        }



        /// <summary>
        /// Загружает несвязанные группы инициирующих параметров
        /// </summary>
        internal void LoadUnboundInitialParameterGroups()
        {
            if (InitialParameterGroupsStructure == null)
            {
                // Both unbound documents are derived from the structure, so the structure is
                // loaded first. If that load throws, nothing below is set.
                LoadInitialParameterGroupsStructure();
            }

            if (UnboundInitialParameterGroups == null)
            {
                UnboundInitialParameterGroups = Ddx.GetUnboundInitialParameterGroups(InitialParameterGroupsStructure);
            }
        }



        /// <summary>
        /// Загружает несвязанные инициирующие параметры
        /// </summary>
        internal void LoadUnboundInitialParameters()
        {
            if (InitialParameterGroupsStructure == null)
            {
                LoadInitialParameterGroupsStructure();
            }

            if (UnboundInitialParameters == null)
            {
                // This is derived from the same cached structure as the unbound groups, but is
                // loaded independently of them.
                UnboundInitialParameters = Ddx.GetUnboundInitialParameters(InitialParameterGroupsStructure);
            }
        }



        /// <summary>
        /// Загружает ключи объектов группы инициирующих параметров из базы данных
        /// </summary>
        /// <param name="parameterGroupId">Идентификатор группы инициирующих параметров</param>
        /// <exception cref="DatabaseDiagnosticsException">Выбрасывается при отсутствии таблицы группы <paramref name="parameterGroupId"/> в базе данных</exception>
        internal void LoadParameterGroupObjectsKeys(int parameterGroupId)
        {
            ParameterGroupsObjectsKeys = ParameterGroupsObjectsKeys ?? new Dictionary<int, XDocument>();

            // Entries are cached per group id, so a second call for the same id returns without
            // querying.
            if (ParameterGroupsObjectsKeys.ContainsKey(parameterGroupId))
            {
                return;
            }

            if (!DatabaseDiagnosticsContextHelper.IsTableExist(this, parameterGroupId))
            {
                throw new DatabaseDiagnosticsException(string.Format(Resources.NoTableOrReferenceByParameterGroupId, parameterGroupId));
            }

            XDocument xDocument = new XDocument();

            var parameterGroup = DatabaseDiagnosticsHelper.GetParameterGroup(DatabaseInfo.Database, parameterGroupId);

            // When no group row is found, the document gets a NoData_NoTable root but is not
            // stored. A later call for that id therefore repeats both checks.
            if (parameterGroup != null)
            {
                xDocument.Add(
                    new XElement(
                        "Root",
                        new XAttribute(ParameterGroupsFields.TableName.EnumToString(), parameterGroup.TableName),
                        new XAttribute(ParameterGroupsFields.PK.EnumToString(), parameterGroup.Key.Id),
                        new XAttribute(ParameterGroupsFields.Guid.EnumToString(), parameterGroup.Key.Guid),
                        new XAttribute(ParameterGroupsFields.Caption.EnumToString(), parameterGroup.Caption)));

                var query = SelectQueryBuilder.Create(parameterGroup.TableName, DatabaseInfo.Database);
                query.AddFields(SystemFields.Id, SystemFields.Caption);
                // Only rows with Disabled = 0 and System = 1 are listed, each as an Item carrying
                // its Id and Caption.
                query.Where.AddTerm(parameterGroup.TableName, SystemFields.Disabled.EnumToString(), "=", 0);
                query.Where.AddTerm(parameterGroup.TableName, SystemFields.System.EnumToString(), "=", 1);

                FillXDocument(xDocument, query);

                // Add cannot meet an existing id here, because the ContainsKey check above returns
                // early for any cached id.
                ParameterGroupsObjectsKeys.Add(parameterGroupId, xDocument);
            }
            else
            {
                xDocument.Add(new XElement("NoData_NoTable"));
            }
        }



        /// <summary>
        /// Appends one Item per query row under the document's Root, creating the Root when it is
        /// missing. Each column becomes an attribute with the value GetValue returns, and a
        /// database session stays open for the whole read.
        /// </summary>
        private void FillXDocument(XDocument xDocument, SelectQueryBuilder query)
        {
            if (xDocument == null)
            {
                xDocument = new XDocument();
            }

            if (xDocument.Root == null)
            {
                xDocument.Add(new XElement("Root"));
            }

            using (DatabaseInfo.Database.CreateSession())
            {
                using (var dataReader = query.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        XElement item = new XElement("Item");

                        for (int i = 0; i < dataReader.FieldCount; i++)
                        {
                            item.Add(new XAttribute(dataReader.GetName(i), dataReader.GetValue(i)));
                        }

                        xDocument.Root.Add(item);
                    }
                }
            }
        }



        /// <summary>
        /// Загружает статьи из БД
        /// </summary>
        internal void LoadReferencesClasses()
        {
            {
                var query =
                    SelectQueryBuilder.Create(DatabaseObjects.SystemTables.Classes, DatabaseInfo.Database);
                XDocument referencesClasses = new XDocument();
                referencesClasses.Add(new XElement("Root"));

                //ExecuteReader
                if (DatabaseInfo.DatabaseServer != Common.DatabaseServerType.Sqlite)
                    DatabaseInfo.Database.CreateSession();
                var dataReader = query.ExecuteReader();

                using (var reader = dataReader)
                {
                    while (reader.Read())
                    {
                        XElement element = new XElement("Item");

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Each row of the classes table becomes an Item with one attribute per
                            // column.
                            element.Add(new XAttribute(reader.GetName(i), reader.GetValue(i)));
                        }

                        referencesClasses.Root.Add(element);
                    }
                }
            }
        }



        /// <summary>
        /// Загружает информацию об объектах классификатора базы данных
        /// </summary>
        internal void LoadClasses()
        {
            // The dictionary is created if missing. Entries below are added with Add, so an id
            // already placed there makes this method throw.
            ParameterGroups = ParameterGroups ?? new Dictionary<int, XDocument>();

            XDocument referencesClasses;

            // One session covers both queries: first all classes, then the parameter groups the
            // classes are matched against.
            using (var session = DatabaseInfo.Database.CreateSession())
            {
                {
                    var query =
                        SelectQueryBuilder.Create(DatabaseObjects.SystemTables.Classes, session.Database);
                    // All class rows are buffered in memory first, because each group below
                    // filters this list by its own id.
                    referencesClasses = new XDocument();
                    referencesClasses.Add(new XElement("Root"));

                    //ExecuteReader
                    using (var reader = query.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            XElement element = new XElement("Item");

                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                element.Add(new XAttribute(reader.GetName(i), reader.GetValue(i)));
                            }

                            referencesClasses.Root.Add(element);
                        }
                    }
                }

                {
                    var query = SelectQueryBuilder.Create(DatabaseObjects.SystemTables.ParameterGroups, session.Database);
                    // Only parameter groups without classes (SupportsClasses = 0) are taken.
                    query.AddFields(ParameterGroupsFields.TableName, ParameterGroupsFields.PK, ParameterGroupsFields.Caption, ParameterGroupsFields.Guid)
                        .Where.AddTerm(DatabaseObjects.SystemTables.ParameterGroups.EnumToString(), ParameterGroupsFields.SupportsClasses.EnumToString(), "=", 0);

                    using (var reader = query.ExecuteReader())
                    {
                        reader.Cast<IDataRecord>().ForEach(x =>
                        {
                            // The group's PK becomes the dictionary key. It is read as Int32, so
                            // it must not be NULL.
                            var key = x.GetInt32(x.GetOrdinal(ParameterGroupsFields.PK.EnumToString()));

                            var xDoc = new XDocument();

                            xDoc.Add(new XElement("Root"));

                            var xElemInfo = new XElement("Info");

                            for (int i = 0; i < x.FieldCount; i++)
                            {
                                xElemInfo.Add(new XAttribute(x.GetName(i), x.GetValue(i)));
                            }

                            var xElemClasses = new XElement("Classes");

                            // Only classes whose base_id parses to this PK are listed. For a group
                            // with PK 7, each class row with base_id 7 adds one Item that carries
                            // only its Root and BaseClassID values.
                            referencesClasses.Root.Elements("Item")
                                .Where(y => int.Parse(y.Attribute("base_id", true).Value) == key)
                                .ForEach(y =>
                                {
                                    // ReSharper disable PossibleNullReferenceException
                                    xElemClasses.Add(
                                        new XElement(
                                            "Item",
                                            new XAttribute(Classes.Root.EnumToString(), y.Attribute(Classes.Root).Value),
                                            new XAttribute(Classes.BaseClassID.EnumToString(), y.Attribute(Classes.BaseClassID).Value)));
                                    // ReSharper restore PossibleNullReferenceException
                                });

                            // The result is Root/Info followed by Root/Classes. Here Info holds
                            // only the four selected columns of the group row.
                            xDoc.Root.Add(xElemInfo);
                            xDoc.Root.Add(xElemClasses);

                            ParameterGroups.Add(key, xDoc);
                        });
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }



        protected void Dispose(Boolean disposing)
        {
            // A repeat call, or a call with disposing false, does nothing.
            if (_disposed || !disposing)
            {
                return;
            }

            // The session is disposed before DatabaseInfo. The session's own Dispose also disposes
            // this same DatabaseInfo object, so DatabaseInfo receives two Dispose calls.
            DatabaseDiagnostics?.Dispose();
            DatabaseInfo?.Dispose();

            _disposed = true;
        }
    }
}
