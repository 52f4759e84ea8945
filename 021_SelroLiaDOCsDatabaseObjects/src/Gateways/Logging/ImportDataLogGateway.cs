namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;

    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Logging;
    using SelroLia.DOCs.Data.Logging.Import;
    using SelroLia.DOCs.Data.Search;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.ChangingData;
    using SelroLia.DOCs.Database.Select;
    using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
    using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging;
    using SelroLia.DOCs.DatabaseObjects.Import;
    using SelroLia.DOCs.DatabaseObjects.Logging;

    /// <summary> Шлюз для доступа к таблице, содержащей журнал загрузки объектов из файлов данных в базу данных. </summary>
    public sealed class ImportDataLogGateway : DynamicDataTableReader
    {
        /// <summary> Псевдоним таблицы с журналом загрузки объектов из файлов данных в базу данных для запроса на выборку в базу данных. </summary>
        private const string _importDataLogAlias = "ilog";

        /// <summary> Псевдоним таблицы с пользователями для запроса на выборку в базу данных. </summary>
        private const string _upAlias = "up";

        /// <summary> Псевдоним таблицы с рабочими станциями для запроса на выборку в базу данных. </summary>
        private const string _hostAlias = "ha";

        /// <summary> Псевдоним таблицы с группами параметров для запроса на выборку в базу данных. </summary>
        private const string _parameterGroupAlias = "pg";

        /// <summary> Значение, которое будет записано в случае, если у пользователя выполнившего загрузку объектов
        /// из файла данных в базу данных список рабочих станций отсутствует. </summary>
        private const string _unknownHostId = "-1";

        /// <summary> Псевдонимы реализаций интерфейса <see cref="IReaderFieldFilter" />,
        /// фильтрующих поля таблицы с журналом загрузки объектов из файлов данных в базу данных. </summary>
        private static readonly List<IReaderFieldFilter> _filters = new List<IReaderFieldFilter>(2)
        {
            CommonDataLogFilter.Instance,
            ImportDataLogFilter.Instance,
        };

        /// <summary> Настройки загрузки журнала загрузки объектов из файлов данных в базу данных. </summary>
        private readonly LogLoadSettings _settings;

        /// <summary> Колонка, содержащая информацию об идентификаторах записей в журнале событий загрузки объектов из файлов данных в базу данных. </summary>
        private readonly Int64DynamicDataColumn _eventIdColumn;

        /// <summary> Колонка, содержащая информацию об идентификаторах типов событий, зарегистрированных журналом. </summary>
        private readonly Int32DynamicDataColumn _eventTypeColumn;

        /// <summary> Колонка, содержащая информацию о времени регистрации событий в журнале загрузки объектов из файлов данных в базу данных. </summary>
        private readonly DateTimeDynamicDataColumn _eventTimeColumn;

        /// <summary> Колонка, содержащая сведения о логинах пользователей, выполнивших загрузку объектов из файлов данных в базу данных. </summary>
        private readonly StringDynamicDataColumn _userColumn;

        /// <summary> Колонка, содержащая информацию об идентификаторах пользователей, выполнивших загрузку объектов из файлов данных в базу данных. </summary>
        private readonly Int32DynamicDataColumn _userIdColumn;

        /// <summary> Колонка, содержащая информацию о рабочих станциях пользователей, выполнивших загрузку объектов из файлов данных в базу данных. </summary>
        private readonly StringDynamicDataColumn _hostColumn;

        /// <summary> Колонка, содержащая информацию об идентификаторах групп параметров, связанных с записью в журнале загрузки объектов из файлов данных в базу данных. </summary>
        private readonly Int32DynamicDataColumn _groupIdColumn;

        /// <summary> Колонка, содержащая информацию о названии файлов данных из которых выполнялась загрузка объектов в базу данных. </summary>
        private readonly StringDynamicDataColumn _fileNameColumn;

        /// <summary> Колонка, содержащая информацию о загруженных из файлов данных в базу данных объектов. </summary>
        private readonly StringDynamicDataColumn _importedObjectsColumn;

        /// <summary> Колонка, содержащая информацию об ошибках возникших во время загрузки объектов из файлов данных в базу данных. </summary>
        private readonly StringDynamicDataColumn _errorTextColumn;

        /// <summary> Колонка, содержащая информацию о стеках ошибок возникших во время загрузки объектов из файлов данных в базу данных. </summary>
        private readonly StringDynamicDataColumn _errorStackColumn;

        /// <summary> Колонка, содержащая информацию о названиях групп параметров, связанных с записью в журнале загрузки объектов из файлов данных в базу данных. </summary>
        private readonly StringDynamicDataColumn _groupNameColumn;

        /// <summary> Инициализирует новый экземпляр класса <see cref="ImportDataLogGateway" /> с заданными
        /// настройками загрузки журнала регистрации событий загрузки объектов из файлов данных в базу данных,
        /// информацией о базе данных и о сессии текущего клиента. </summary>
        /// <param name="settings"> Настройки загрузки журнала регистрации событий загрузки объектов из файлов данных в базу данных. </param>
        /// <param name="database"> Объект, предоставляющий расширенный программный интерфейс для работы с базой данных. </param>
        /// <param name="session"> Информация о сессии клиента. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="settings"/> равен <see langword="null" />. </exception>
        public ImportDataLogGateway(LogLoadSettings settings, DatabaseGateway database, ClientSessionData session)
            : this(database, session)
        {
            // The second constructor creates the table with capacity 13 but no columns; this one
            // adds the twelve columns in a fixed order, and ReadRow fills them by reference rather
            // than by position.
            this._settings = settings ?? throw new ArgumentNullException(nameof(settings));
            this._eventIdColumn = this.DataTable.AddInt64Column("PK");
            this._eventTypeColumn = this.DataTable.AddInt32Column("EventType");
            this._eventTimeColumn = this.DataTable.AddDateTimeColumn("EventTime");
            this._userColumn = this.DataTable.AddStringColumn("User");
            this._userIdColumn = this.DataTable.AddInt32Column("UserId");
            this._hostColumn = this.DataTable.AddStringColumn("Host");
            this._groupIdColumn = this.DataTable.AddInt32Column("GroupId");
            this._groupNameColumn = this.DataTable.AddStringColumn("Caption");
            this._fileNameColumn = this.DataTable.AddStringColumn("FileName");
            this._importedObjectsColumn = this.DataTable.AddStringColumn("ImportedObjects");
            this._errorTextColumn = this.DataTable.AddStringColumn("ErrorText");
            this._errorStackColumn = this.DataTable.AddStringColumn("ErrorStack");
        }

        /// <summary> Инициализирует новый экземпляр класса <see cref="ImportDataLogGateway" /> с заданными
        /// информацией о базе данных и о сессии текущего клиента. </summary>
        /// <param name="database"> Объект, предоставляющий расширенный программный интерфейс для работы с базой данных. </param>
        /// <param name="session"> Информация о сессии клиента. </param>
        public ImportDataLogGateway(DatabaseGateway database, ClientSessionData session)
            : base(new DynamicDataTable("Logs", 13), database, session)
        {
        }

        /// <summary> Выполняет чтение строки <paramref name="reader" />, полученной в результате выполнения запроса
        /// к базе данных на выборку объектов, содержащихся в журнале событий загрузки объектов из файлов данных в базу данных. </summary>
        /// <param name="reader"> Подключение и намерение курсора только для чтения вперед. </param>
        /// <param name="objects"> Объекты, содержащиеся в журнале событий загрузки объектов из файлов данных в базу данных. </param>
        /// <returns> <see langword="true" />, если строка прочитана успешно; в противном случае <see langword="false" />. </returns>
        protected override bool ReadRow(DbDataReader reader, DynamicDataTable objects)
        {
            // Reader ordinals 0 to 11 follow the AddField order in BuildSelectQuery, not the
            // column order here: ordinal 3 is the user's full name, 4 the host name, 5 the user
            // object id. Reordering either side breaks the mapping.
            var index = this.DataTable.AddRow();
            this._eventIdColumn.SetValue(ref index, reader.GetInt64(0));
            this._eventTypeColumn.SetValue(ref index, reader.GetInt32(1));
            // The event time is written as DateTime.UtcNow, and it is read back through the
            // server-aware helper so the stored value is interpreted consistently for the current
            // database server.
            this._eventTimeColumn.SetValue(ref index, reader.GetDateTimeWithTz(2, this.DatabaseServer));
            this._userColumn.SetValue(ref index, reader.GetNullableStringAsEmpty(3));
            this._hostColumn.SetValue(ref index, reader.GetNullableStringAsEmpty(4));
            // Because the users join is a left join, a row whose user no longer exists gives null
            // here, and it is stored as 0.
            this._userIdColumn.SetValue(ref index, reader.GetInt32NullableAsZero(5));
            // File name is empty for success rows when the context has none; null becomes an empty
            // string so the column never holds a missing value.
            if (!reader.IsDBNull(6))
            {
                this._fileNameColumn.SetValue(ref index, reader.GetNullableStringAsEmpty(6));
            }
            else
            {
                this._fileNameColumn.SetValue(ref index, string.Empty);
            }

            // Group id is null for error rows, because LogError never sets it. The cell is then
            // left unset instead of being given a substitute value.
            if (!reader.IsDBNull(7))
            {
                this._groupIdColumn.SetValue(ref index, reader.GetInt32(7));
            }

            // Error text and stack are only written by LogError, so success rows read null here
            // and get empty strings.
            if (!reader.IsDBNull(8))
            {
                this._errorTextColumn.SetValue(ref index, reader.GetString(8));
            }
            else
            {
                this._errorTextColumn.SetValue(ref index, string.Empty);
            }

            if (!reader.IsDBNull(9))
            {
                this._errorStackColumn.SetValue(ref index, reader.GetString(9));
            }
            else
            {
                this._errorStackColumn.SetValue(ref index, string.Empty);
            }

            // Imported objects are only written by LogSuccess, so error rows read null here.
            if (!reader.IsDBNull(10))
            {
                this._importedObjectsColumn.SetValue(ref index, reader.GetString(10));
            }
            else
            {
                this._importedObjectsColumn.SetValue(ref index, string.Empty);
            }

            // Caption comes from the left-joined parameter group table and is empty when the row
            // has no group id or the group no longer exists.
            this._groupNameColumn.SetValue(ref index, reader.GetNullableStringAsEmpty(11));

            // Every row is accepted; no read is rejected.
            return true;
        }

        /// <summary> Выполняет логирование информации о добавленных при загрузке объектов из файлов данных в базу данных объектов. </summary>
        /// <param name="context"> Контекст загрузки объектов из файлов данных в базу данных. </param>
        public void LogSuccess(ImportContext context)
        {
            // The result is keyed by source, which is written as GroupID. Passing true selects the
            // objects that were updated rather than added.
            var addedObjects = context.GetNewObjectsOrderedBySource(false);
            var updatedObjects = context.GetNewObjectsOrderedBySource(true);
            var eventTime = DateTime.UtcNow;
            const int eventType = (int)ImportDataLogEventType.Import;

            // A source can appear in both dictionaries; the union produces one log row per source
            // with both lists combined. For example, added {5, 7} and updated {7, 9} give three
            // rows, for 5, 7 and 9.
            var distinctSources = addedObjects.Keys.ToList().Union(updatedObjects.Keys).ToList();

            // An import that added and updated nothing writes no journal rows; the multi-row
            // insert is never built with zero rows.
            if (distinctSources.Count == 0)
            {
                return;
            }

            // Seven fields are added below; the values in each AddRow must follow the same field
            // order.
            var insertImportLogRowsQuery = new InsertMultipleRowsQueryBuilder(SystemTables.ImportLog, this.Database, 9, 4)
            {
                QueryName = "Insert ImportLog records",
            };

            insertImportLogRowsQuery.AddField(Fields.ImportLog.EventTime);
            insertImportLogRowsQuery.AddField(Fields.ImportLog.EventType);
            insertImportLogRowsQuery.AddField(Fields.ImportLog.HostId);
            insertImportLogRowsQuery.AddField(Fields.ImportLog.UserId);
            insertImportLogRowsQuery.AddField(Fields.ImportLog.FileName);
            insertImportLogRowsQuery.AddField(Fields.ImportLog.GroupID);
            insertImportLogRowsQuery.AddField(Fields.ImportLog.ImportedObjects);

            foreach (var source in distinctSources)
            {
                // When the source is absent from one of the dictionaries, TryGetValue leaves that
                // list null, so the description builder receives null for it.
                addedObjects.TryGetValue(source, out var processedObjects);
                updatedObjects.TryGetValue(source, out var refreshedObjects);

                var loger = new DataExchangeDescriptionFieldLog(processedObjects, refreshedObjects);
                var description = loger.GetDescription();

                // Date and string values are escaped by hand because this builder inlines the
                // values; the numeric ids are passed as they are. All rows share one event time so
                // a single import appears as one moment.
                insertImportLogRowsQuery.AddRow(new object[]
                {
                    ValuesToEscapedConverter.EscapeDateTime(insertImportLogRowsQuery, eventTime),
                    eventType,
                    this.Session.HostId,
                    this.Session.UserId,
                    ValuesToEscapedConverter.EscapeString(insertImportLogRowsQuery, context.FileName),
                    source,
                    ValuesToEscapedConverter.EscapeString(insertImportLogRowsQuery, description),
                });
            }

            // All sources are written with a single statement, so they are inserted together or
            // not at all as far as this call goes.
            insertImportLogRowsQuery.ExecuteNonQuery();
        }

        /// <summary> Выполняет логирование информации об ошибке, возникшей при загрузке объектов из файла данных в базу данных. </summary>
        /// <param name="exception"> Исключение, содержащее сведения об ошибке. </param>
        /// <param name="context"> Контекст загрузки объектов из файлов данных в базу данных. </param>
        public void LogError(Exception exception, ImportContext context)
        {
            // The error row has no GroupID or ImportedObjects, so they stay null; ReadRow relies
            // on this.
            var query = InsertQueryBuilder.Create(SystemTables.ImportLog, this.Database);
            query.QueryName = "Insert ImportLog error record";

            query.SetFieldValue(Fields.ImportLog.EventTime, DateTime.UtcNow);
            query.SetFieldValue(Fields.ImportLog.EventType, ImportDataLogEventType.ImportError);
            query.SetFieldValue(Fields.ImportLog.HostId, this.Session.HostId);
            query.SetFieldValue(Fields.ImportLog.UserId, this.Session.UserId);
            query.SetFieldValue(Fields.ImportLog.FileName, context.FileName);
            query.SetFieldValue(Fields.ImportLog.ErrorText, exception.Message);
            // StackTrace is null for an exception that was never thrown, and a null value is then
            // written here.
            query.SetFieldValue(Fields.ImportLog.ErrorStack, exception.StackTrace);

            query.ExecuteNonQuery();
        }

        /// <summary> Возвращает фильтр параметров логирования записей журнала. </summary>
        /// <returns> Фильтр параметров логирования записей журнала. </returns>
        public ImportDataLogFilterParameters GetLoggedEventFilterParameters()
        {
            // Fills the distinct file names and group captions that the client offers as filter
            // choices.
            var filterParameters = new ImportDataLogFilterParameters();
            this.GetFilterParams(filterParameters);
            return filterParameters;
        }

        /// <summary> Создает и возвращает построитель запроса, содержащего информацию о запросе на выборку
        /// объектов, содержащихся в журнале событий загрузки объектов из файлов данных в базу данных. </summary>
        /// <returns> Построитель запроса, содержащего информацию о запросе на выборку объектов,
        /// содержащихся в журнале событий загрузки объектов из файлов данных в базу данных. </returns>
        protected override SelectQueryBuilder BuildSelectQuery()
        {
            // Таблица с логином пользователя.
            var userName = new ParameterGroupsGateway(this.Database, this.Session)
                .GetParameterGroup(SystemParameterGroups.Users).TableName;

            // Every join is a left join, so log rows survive when the user, host or group they
            // point to has been deleted.
            var query = SelectQueryBuilder.Create(SystemTables.ImportLog, _importDataLogAlias, this.Database);

            // The users table name is resolved at run time from the Users parameter group rather
            // than being fixed.
            _ = query.AddJoin(userName, _upAlias, JoinType.LeftOuter)
                .JoinWithNoLock()
                .On
                .AddTerm(_upAlias, SystemFields.PK, OperationType.Equal, _importDataLogAlias, Fields.ImportLog.UserId);

            _ = query.AddJoin(SystemTables.Hosts, _hostAlias, JoinType.LeftOuter)
                .On
                .AddTerm(_hostAlias, Fields.Hosts.HostID, OperationType.Equal, _importDataLogAlias, Fields.ImportLog.HostId);

            _ = query.AddJoin(SystemTables.ParameterGroups, _parameterGroupAlias, JoinType.LeftOuter)
                .On
                .AddTerm(_parameterGroupAlias, Fields.ParameterGroups.PK, OperationType.Equal, _importDataLogAlias, Fields.ImportLog.GroupID);

            query.AddField(_importDataLogAlias, Fields.ImportLog.PK)
                .AddField(_importDataLogAlias, Fields.ImportLog.EventType)
                .AddField(_importDataLogAlias, Fields.ImportLog.EventTime)
                .AddField(_upAlias, Fields.Users.FullName)
                .AddField(_hostAlias, Fields.Hosts.HostName)
                .AddField(_upAlias, Fields.Users.s_ObjectID)
                .AddField(_importDataLogAlias, Fields.ImportLog.FileName)
                .AddField(_importDataLogAlias, Fields.ImportLog.GroupID)
                .AddField(_importDataLogAlias, Fields.ImportLog.ErrorText)
                .AddField(_importDataLogAlias, Fields.ImportLog.ErrorStack)
                .AddField(_importDataLogAlias, Fields.ImportLog.ImportedObjects)
                .AddField(_parameterGroupAlias, Fields.ParameterGroups.Caption);

            // Добавление фильтра.
            if (this._settings.Filter != null)
            {
                // Filter terms name their fields by the keys of FillFilterOperandFields, not by
                // the column names.
                var filterCriterion = new CommonFilterQuery(_filters, this.FillFilterOperandFields());
                filterCriterion.AddFilterQuery(query, this._settings.Filter.Terms, query.Where);
            }

            // Rows are ordered by event time only, so rows written by one LogSuccess call have no
            // guaranteed order among themselves.
            query.AddOrder(_importDataLogAlias, Fields.ImportLog.EventTime);

            return query;
        }

        /// <summary> Выполняет запрос на доступ к таблице с фильтрами журнала. </summary>
        /// <param name="filterParameters"> Фильтр параметров логирования записей журнала. </param>
        private void GetFilterParams(ImportDataLogFilterParameters filterParameters)
        {
            var queryBuilder = SelectQueryBuilder.Create(SystemTables.ImportLog, _importDataLogAlias, this.Database)
                .AddField(_importDataLogAlias, Fields.ImportLog.FileName)
                .AddField(_parameterGroupAlias, Fields.ParameterGroups.Caption);

            _ = queryBuilder.AddJoin(SystemTables.ParameterGroups, _parameterGroupAlias, JoinType.LeftOuter)
                .On
                .AddTerm(_parameterGroupAlias, Fields.ParameterGroups.PK, OperationType.Equal, _importDataLogAlias, Fields.ImportLog.GroupID);

            // DISTINCT applies to the pair of values, so one file name can come back with several
            // captions; the Contains checks below remove those repeats. Contains makes this
            // quadratic in the number of distinct values.
            queryBuilder.Distinct = true;

            var fileNames = new List<string>();
            var groupsNames = new List<string>();
            using (var reader = queryBuilder.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Nulls are skipped: error rows have no caption, and rows may have no file
                    // name.
                    if (!reader.IsDBNull(0) && !fileNames.Contains(reader.GetString(0)))
                    {
                        fileNames.Add(reader.GetString(0));
                    }

                    if (!reader.IsDBNull(1) && !groupsNames.Contains(reader.GetString(1)))
                    {
                        groupsNames.Add(reader.GetString(1));
                    }
                }
            }

            filterParameters.FileNames = fileNames.ToArray();
            filterParameters.GroupNames = groupsNames.ToArray();
        }

        /// <summary> Возвращает словарь <see cref="Dictionary" />, ключами которого являются псевдонимы таблиц с логирванием загрузки файлов в
        /// базу данных, а значениями - объекты типа <see cref="OperandField"/>, инкапсулирующие информацию об операнде, представленном полем таблицы. </summary>
        /// <returns> Словарь <see cref="Dictionary" />, ключами которого являются псевдонимы таблиц с логированием загрузки файлов в
        /// базу данных, а значениями - объекты типа <see cref="OperandField"/>, инкапсулирующие информацию об операнде, представленном полем таблицы. </returns>
        private Dictionary<string, OperandField> FillFilterOperandFields()
        {
            return new Dictionary<string, OperandField>
            {
                { "PK", new OperandField(this.Field(_importDataLogAlias, Fields.ImportLog.PK), _importDataLogAlias, ParameterTypeId.BigInt) },
                { "EventType", new OperandField(this.Field(_importDataLogAlias, Fields.ImportLog.EventType), _importDataLogAlias, ParameterTypeId.Int) },
                { "EventTime", new OperandField(this.Field(_importDataLogAlias, Fields.ImportLog.EventTime), _importDataLogAlias, ParameterTypeId.DateTime) },
                { "UserId", new OperandField(this.Field(_importDataLogAlias, Fields.ImportLog.UserId), _importDataLogAlias, ParameterTypeId.Int) },
                { "HostId", new OperandField(this.Database.SystemFunctions.IsNull(this.Field(_hostAlias, Fields.Hosts.HostID), _unknownHostId), string.Empty, ParameterTypeId.Int) },
                { "FileName", new OperandField(this.Field(_importDataLogAlias, Fields.ImportLog.FileName), _importDataLogAlias, ParameterTypeId.NVarChar) },
                { "Caption", new OperandField(this.Field(_parameterGroupAlias, ImportDataLogNames.Fields.Caption), _parameterGroupAlias, ParameterTypeId.NVarChar) },
            };
        }
    }
}
