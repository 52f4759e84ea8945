using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.DataRead;
using SelroLia.DOCs.Database.Interfaces;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources;

namespace SelroLia.DOCs.Database
{
	public abstract partial class Query : ParameterManager, IInitializedQueryItem, IQueryText, IQueryItemWithParent
    {
        #region / / /  Options  / / /

        private const int _defaultMaxRecursionLevel = 1000;

        public int MaxRecursionLevel { get; set; } = _defaultMaxRecursionLevel;

        public virtual int CommandTimeout { get; set; } = Timeouts.DefaultTimeout;

        public Guid QueryGuid { get; } = Guid.NewGuid();

        #endregion

        // Имена запросов не должны содержать эти строки. Иначе -
        // последует оборачивание имени одним из метод Escape со всеми вытекающими последствиями 
        // трудноотлавливаемых проблем
        private static readonly List<string> _forbiddenStrings = new List<string> { "/*", "*/", "--" };

        protected Query(DatabaseGateway database) : base(database)
        {
        }

        public abstract void GetSqlText(StringBuilder builder);

        public abstract void GetOracleText(StringBuilder builder);

        public abstract void GetPostgreSqlText(StringBuilder builder);

        /// <summary>
        /// При формировании текста запроса требуется больйшой контекст выполнения
        /// для извлечения которого требуется обращение к 
        /// запросу-владельцу <see cref="SelroLia.DOCs.Database.Query.ParentQuery"/>.<br/>
        /// В flow выполнения могауть следующие действия(не отображены UI запросы):
        /// [ConsoleDispPage/TreeDispPage/...] > [TreeQuery]* > [TreeQueryBuilder] > [TreeObjectsQueryBuilder]*
        ///  > [TreeObjectsHierarchicalQuery/TreeObjectsQuery] > ...
        /// Объекст <see cref="M:SelroLia.DOCs.Database.Query.CreateContext"/> исполняет роль
        /// хранилища данных контекста и методов работы с ним.
        /// </summary>
        public virtual QueryContext Context { get; set; }


        /// <summary>
        /// Параметры запроса
        /// </summary>
        /// <remarks>
        /// <see cref="HashSet{T}"/> нагляднее <see cref="List{T}"/> и <br/>
        /// исключает логическую дублировку опций при множественном исполнении 
        /// одного выражения добавления опций
        /// </remarks>
        public virtual HashSet<string> Options { get; protected set; }

        private Query _parentQuery;

        /// <summary>
        /// Запрос являющийся владельцем текущего запроса (Super Quety[Owner] own [Original]) 
        /// </summary>
        /// <remarks>IMPORTANT! Все запросы полученые из запроса владельца это Copies</remarks> 
        public Query ParentQuery
        {
            get => _parentQuery;
            set
            {
                if (_parentQuery == value) return;
                _parentQuery = value;
                NamingOwner = value;
                CreateContext();
            }
        }

        /// <summary>
        /// Родительский запрос с верхнего уровня
        /// </summary>
        public Query TopParent
        {
            get
            {
                var c = ParentQuery;
                for (;;)
                {
                    if (c?.ParentQuery == null) return c;
                    if (c == c.ParentQuery) return c; 
                    c = c.ParentQuery;
                }
            }
        }

        /// <summary>
        /// Игнорирование необходимости формировать <see cref="QueryContext.InitializeText"/>
        /// </summary>
        public bool SuppressInitializeTextBuilding { get; set; }


        /// <summary>
        /// Текст запроса без перехвата <see cref="DatabaseSession"/>
        /// </summary>
        public string DebugText
        {
            get
            {
                bool? existsAssertSave = null;
                bool? skipExistsIndexFoundSave = null;
                var indexBuilder = this as CreateIndexQueryBuilder;
                if (indexBuilder != null)
                {
                    existsAssertSave = indexBuilder.ShowIndexExistsAssert;
                    skipExistsIndexFoundSave = indexBuilder.SkipCreateIfIndexExists;
                    indexBuilder.ShowIndexExistsAssert = false;
                    indexBuilder.SkipCreateIfIndexExists = false;
                }

                var result = ToString();
                
                if (indexBuilder != null)
                {
                    indexBuilder.ShowIndexExistsAssert = existsAssertSave.Value;
                    indexBuilder.SkipCreateIfIndexExists = skipExistsIndexFoundSave.Value;       
                }

                return result;

            }
        }

        /// <summary>
        /// Текст запроса без перехвата <see cref="SafeDatabaseSession" /> c подавлением эксепшена
        /// </summary>
        /// <value>
        /// Возвращается текст запроса
        /// либо описание эксепшена, возникшего при его попытке создать
        /// </value>
        public string DebugTextSafe
        {
            get
            {
                try
                {
                    return DebugText;
                }
                catch (Exception ex)
                {
                    return ExceptionHelper.ExceptionToString(ex);
                }
            }
        }

        public virtual string ShortDescription => GetType().Name;

        /// <summary>
        /// Выполнять данный запрос
        /// </summary>
        public virtual bool Enabled => true;

        string _queryName = string.Empty;

        /// <summary>
        /// Имя запроса
        /// Добавляется в текст запроса
        /// </summary>
        public string QueryName
        {
            get => _queryName;
            set
            {
                // защита от sql injection
                if (_forbiddenStrings.Any(value.Contains))
                {
                    _queryName = $"Query name contain forbidden string";
                }
                else
                {
                    _queryName = value;
                }
            }
        }

        /// <summary>
        /// Заметки запроса
        /// Добавляются в текст запроса
        /// </summary>
        public virtual string QueryRemarks { get; set; }

        /// <summary>
        /// Использовать CustomAppendQueryName при генерации SQL текста для добавления имени в SQL текст
        /// </summary>
        public virtual bool CustomAppendQueryName => false;

        /// <summary>
        /// Выборка данных при исполнении
        /// </summary>
        public virtual bool ReturnRecordset => false;

        // ReSharper disable once SuggestBaseTypeForParameter - см. AttachChildQuery()
        /// <summary>
        /// Метод указывает, является ли запрос родительским по отношению к данному
        /// </summary>
        /// <param name="query">Родительский запрос</param>
        /// <returns><see langword="true"/> - если запрос является родительским; <see langword="false"/> - в противном случае</returns>
        public bool ContainsParentQuery(Query query)
        {
            if (this == query) return true; // обнаружен круг
            for (var currentQuery = ParentQuery; currentQuery != null; currentQuery = currentQuery.ParentQuery)
            {
                if (currentQuery == query) return true;
                if (currentQuery.ParentQuery == null) break;
            }
            return false;
        }

        public virtual QueryContext CreateContext()
        {
            return Context ?? (Context = new QueryContext(this));
        }


        public void AttachChildQuery(Query query)
        {
            if (ContainsParentQuery(query))
                throw new InvalidOperationException("Query parent: circular reference detected");

            CreateContext();
            query.ParentQuery = this;
        }

        public virtual int ExecuteNonQuery(bool inSeparateSession = false,
            IsolationLevel isolationLevel = IsolationLevel.Unspecified)
        {
            bool isOk = false;
            DatabaseSession session = null;
            
            try
            {
                if (inSeparateSession)
                {
                    session = new DatabaseSession(Database, GenerateTransactionName(),
                        true, isolationLevel);
                }

                FireChecksBeforeExecution();
                object result = Database.Execute(ExecuteType.NonQuery, this);
                FireAfterExecution(executeResult: result);
                
                isOk = true;
                return (int)result;
            }
            finally
            {
                if (session != null)
                {
                    if (isOk) session.Commit();
                    session.Dispose();
                }
            }
        }

        public virtual int ExecuteNonQuery(int timeoutSec, bool inSeparateSession = false,
            IsolationLevel isolationLevel = IsolationLevel.Unspecified)
        {
            timeoutSec = Math.Max(Timeouts.MinimalTimeout, timeoutSec);
            using (new FixValue<int>(Database, "CommandTimeout", timeoutSec))
                return ExecuteNonQuery(inSeparateSession, isolationLevel);
        }

        public virtual int TryExecuteNonQuery(bool inSeparateSession = false, bool logError = true,
            IsolationLevel isolationLevel = IsolationLevel.Unspecified)
        {
            bool isOk = false;
            DatabaseSession session = null;
            
            try
            {
                if (inSeparateSession)
                {
                    session = new DatabaseSession(Database, GenerateTransactionName(),
                        true, isolationLevel);
                }

                FireChecksBeforeExecution();
                object result = Database.Execute(ExecuteType.NonQuery, this);
                FireAfterExecution(executeResult: result);
                isOk = true;
                
                return (int)result;
            }
            catch (Exception ex)
            {
                if (logError)
                {
                    NLogHelper.Log.Warn("TryExecuteNonQuery");
                    NLogHelper.Log.Warn(ExceptionHelper.ExceptionToString(ex));
                }
                return -1;
            }
            finally
            {
                if (session != null)
                {
                    if (isOk) session.Commit();
                    session.Dispose();
                }
            }
        }

        public DbDataReader ExecuteReader()
        {
            if (!ReturnRecordset)
                throw new NotSupportedException(message: GetType().Name + " must return data to execute reader. Set the ReturnRecordset flag");
            FireChecksBeforeExecution();
            var reader = (DbDataReader)Database.Execute(ExecuteType.Reader, this);
            FireAfterExecution(executeResult: reader);
            var result = DocsDbDataReader.Build(nativeReader: reader, guid: QueryGuid, database: Database);
            result.SourceQuery = this;
            return result;
        }

        public object ExecuteScalar(bool inSeparateSession = false)
        {
            if (!ReturnRecordset)
                throw new NotSupportedException(message: GetType().Name + " must return data to get the scalar value. Set the ReturnRecordset flag");
            DatabaseSession session = null;

            try
            {
                if (inSeparateSession) session = new DatabaseSession(Database);
                FireChecksBeforeExecution();
                object result = Database.Execute(ExecuteType.Scalar, this);
                FireAfterExecution(executeResult: result);
                return result;
            }
            finally
            {
                session?.Dispose();
            }
        }

        public T ExecuteScalar<T>(bool inSeparateSession = false)
        {
            return ValuesHelper.Convert(ExecuteScalar(inSeparateSession), default(T));
        }

        public int ExecuteInt(bool inSeparateSession = false)
        {
            var result = ExecuteScalar(inSeparateSession);
            return result != null ? result is int ? (int)result : Convert.ToInt32(result) : -1;
        }


        public void AppendQueryName(StringBuilder stringBuilder)
        {
            if (string.IsNullOrEmpty(QueryName)) return;
            stringBuilder.AppendLine(value: $"{_forbiddenStrings[0]} {QueryName} {_forbiddenStrings[1]}");
        }

        protected internal void AppendQueryRemarks(StringBuilder stringBuilder)
        {
            if (string.IsNullOrEmpty(QueryRemarks)) return;
            stringBuilder.AppendLine()
                .AppendLine(value: _forbiddenStrings[0])
                .AppendLine(QueryRemarks)
                .AppendLine(value: _forbiddenStrings[1])
                .AppendLine();
        }

        public string GetQueryText()
        {
            return this.GetQueryText(DatabaseServer);
        }


        public override string ToString()
        {
            var tmpContext = Context;
            try
            {
                CreateContext();
                return this.GetUnparameterizedQueryText(GetQueryText());
            }
            finally
            {
                Context = tmpContext;
            }
        }

        internal void FireChecksBeforeExecution()
        {
            if (_checkBeforeExecution)
            {
                ChecksBeforeExecution();
            }

            _checkBeforeExecution = false;
        }

        internal void FireAfterExecution(object executeResult = null)
        {
            if (_checkAfterExecution)
            {
                AfterExecution(executeResult);
            }

            _checkAfterExecution = false;
        }

        internal virtual void ChecksBeforeExecution()
        {
        }

        internal virtual void AfterExecution(object executeResult)
        {
        }

        static string GenerateTransactionName()
        {
            return $"AUTOCOMMIT_{Guid.NewGuid()}";
        }



        private bool _checkBeforeExecution = true;
        private bool _checkAfterExecution = true;

        protected virtual  bool CanApplyRecursion => DatabaseServer == DatabaseServerType.SqlServer;

        #region MsSql
        public virtual object ExecuteSql(ExecuteType type, bool inSeparateSession = false)
        {
            if (!Enabled) return 0;

            DatabaseSession session = null;

            try
            {
                if (inSeparateSession) session = new DatabaseSession(Database);

                string query = GetSqlText();
                var parameters = GetParametersSnapshot();

                return Database.Execute(executeType: type, query: query,
                    parameters: parameters, commandType: CommandType.Text,
                    timeout: CommandTimeout, shortDescription: ShortDescription);
            }
            finally
            {
                session?.Dispose();
            }
        }

        public virtual void BuildInitializeText(DatabaseGateway database, QueryContext context)
        {
            
        }

        bool AddInitializeText(StringBuilder queryTextBuilder)
        {
            var init = Context?.InitializeText;
            if (init?.Length > 0)
            {
                queryTextBuilder.Insert(index: 0, value: init.ToString());
                return true;
            }

            return false;
        }


        /// <summary>
        /// Получение текста SQL запроса
        /// </summary>
        /// <remarks><see cref="AddInitializeText"/> должен вызываться после <see cref="GetSqlText(StringBuilder)"/></remarks>
        public string GetSqlText()
        {
            var query = new StringBuilder();
            if (!CustomAppendQueryName)
            {
                AppendQueryName(query);
                AppendQueryRemarks(query);
            }
            this.GetSqlText(query);
            AddInitializeText(query);
            return query.ToString();
        }

        public bool AddQueryOption(string option)
        {
            if (string.IsNullOrEmpty(option))
                throw new ArgumentNullException(nameof(option));

            return (Options ?? (Options =new HashSet<string>(2))).Add(option);
        }

        /// <summary>
        /// Добавление OPTION (...) в текст запроса
        /// </summary>
        public void AppendOptions(StringBuilder builder)
        {
            if (DatabaseServer != DatabaseServerType.SqlServer) return;

            var experValue = Options ?? new HashSet<string>();
            if (CanApplyRecursion)
            {
                var maxRecursion = Database.Features.MaxRecursion;
                if (MaxRecursionLevel < 1 || MaxRecursionLevel > maxRecursion)
                    throw new ArgumentOutOfRangeException($"{nameof(MaxRecursionLevel)} is out of range (1 .. {maxRecursion})");
                experValue.Add($"MAXRECURSION {MaxRecursionLevel}");
            }

            if (experValue.IsNullOrEmpty()) return;
            builder.AppendLine().Append(value: $" OPTION ({string.Join(separator: ",", experValue)})");
        }
        #endregion

        #region Oracle
        public virtual object ExecuteOracle(ExecuteType type)
        {
            if (!Enabled)
            {
                return 0;
            }
            
            string query = GetOracleText();
            var parameters = GetParametersSnapshot();

            return Database.Execute(type, query, parameters, CommandType.Text, CommandTimeout, ShortDescription);
        }

        public string GetOracleText()
        {
            var stringBuilder = new StringBuilder();

            if (!CustomAppendQueryName)
            {
                AppendQueryName(stringBuilder);
                AppendQueryRemarks(stringBuilder);
            }

            GetOracleText(stringBuilder);

            return stringBuilder.ToString();
        }

        public virtual object ExecutePostgreSql(ExecuteType type)
        {
            if (!Enabled) return 0;
            
            var query = GetPostgreSqlText();
            var parameters = GetParametersSnapshot();

            return Database.Execute(type, query, parameters, CommandType.Text, CommandTimeout, ShortDescription);
        }

        public string GetPostgreSqlText()
        {
            var stringBuilder = new StringBuilder();
            
            if (!CustomAppendQueryName)
            {
                AppendQueryName(stringBuilder);
                AppendQueryRemarks(stringBuilder);
            }

            GetPostgreSqlText(stringBuilder);
            // Изменили способ составления блока InitializationText, так что теперь клиент (вызывающий), должен очищать контекст при выполнении этого метода, иначе InitializationText дублируется в запросах
            if (AddInitializeText(stringBuilder)) Context.SoftClear();
            return stringBuilder.ToString();
        }
        #endregion

        #region Context

        public virtual object GetContextItem(QueryContextKeys keyItem)
        {
            return GetContextItem(keyItem.EnumToString());
        }

        public virtual object GetContextItem(string key)
        {
            return Context?.ContainsKey(key) == true ? Context[key] : null;
        }

        public virtual Query SetContextItem(QueryContextKeys keyItem, object value)
        {
            return SetContextItem(keyItem.EnumToString(), value);
        }

        public virtual Query SetContextItem(string key, object value)
        {
            if (value != null)
            {
                Context = Context ?? new QueryContext(this);
                Context[key] = value;
            }
            else
            {
                if (Context == null) return this;               
                Context.Remove(key);
            }

            return this;
        }

        public virtual Query SetContextItemIf(bool condition, string name, object value)
        {
            if (condition)
            {
                SetContextItem(name, value);
            }

            return this;
        }

        #endregion
    }

    public abstract class QueryBuilder : Query
    {
        private TermBlock _where;

        public bool EnableOptimizationOneOfTermWithTempTable { get; set; } = true;
        protected abstract bool SupportsWhereBlock { get; }

        protected QueryBuilder(DatabaseGateway database) : base(database)
        {
        }

        public virtual TermBlock Where
        {
            get
            {
                if (!SupportsWhereBlock) throw new NotSupportedException();
                return _where ?? (_where = new TermBlock(query: this, parent: string.Empty,
                    leftComparedField: string.Empty, linkedJoin: null));
            }
            internal set
            {
                _where = value ?? new TermBlock(query: this, parent: string.Empty,
                    leftComparedField: string.Empty, linkedJoin: null);
                if (_where != null) ((IQueryItemWithParent)_where).ParentQuery = this;
            }
        }

        protected bool ExistTermsInWhereBlock => _where?.Count > 0;
        public override void BuildInitializeText(DatabaseGateway database, QueryContext context)
        {
            base.BuildInitializeText(database, context);
            if (!SuppressInitializeTextBuilding && SupportsWhereBlock) Where.BuildInitializeText(Database, context);
        }


        public QueryBuilder AddKeyTerm(GuidKey key, string idFieldName, string guidFieldName)
        {
            if (key.Id < 1) Where.AddTerm(Field(guidFieldName), "=", Database.Escape(key.Guid));
            else Where.AddTerm(Field(idFieldName), "=", Database.Escape(key.Id));
            return this;
        }
        public QueryBuilder AddKeyTerm<TIntFieldEnum, TGuidFieldEnum>(GuidKey key, TIntFieldEnum idFieldName, TGuidFieldEnum guidFieldName) where TIntFieldEnum : Enum where TGuidFieldEnum : Enum
            => AddKeyTerm(key, Field(idFieldName), Field(guidFieldName));

        protected virtual void CopyJoinedQueryParameters(Query subQuery)
        {
            if (subQuery.Parameters.Count == 0) return;
            int newParameterNameIndex = 100;
            for (int i = subQuery.Parameters.Count - 1; i >= 0; i--)
            {
                var param = subQuery.Parameters[i];
                var newParameterName = param.ParameterName;
                bool nameChanged = false;
                while (Parameters.Exists(p => p.ParameterName == newParameterName))
                {
                    nameChanged = true;
                    newParameterName = $"@p{newParameterNameIndex}";
                    newParameterNameIndex++;
                }

                if (nameChanged) param.ParameterName = newParameterName;
                Parameters.Add(param);
            }
        }
    }

    #region DTO

    public sealed class QueryExecuteEventArgs : EventArgs
    {
        /// <summary>
        /// Количество запросов, для которых используется данный запрос в качестве сабзапроса
        /// </summary>
        /// <value>
        /// По умолчанию равно <see langword="1"/> - т.е. только сам запрос.
        /// </value>
        public int SubQueriesCount { get; set; } = 1;

        public QueryExecuteEventArgs()
        {
            Id = Guid.NewGuid();
        }

        public QueryExecuteEventArgs(string query, DbParameter[] parameters,
            bool procedure, DateTime startTime, DateTime endTime, int commandTimeout, int subQueriesCount = 1,
            string shortDescription = "", ExecuteType executeType = ExecuteType.NonQuery) : this()
        {
            Query = query;
            Parameters = parameters;
            SubQueriesCount = subQueriesCount;
            Procedure = procedure;
            StartTime = startTime;
            EndTime = endTime;
            CommandTimeout = commandTimeout;
            ShortDescription = shortDescription;
            ExecuteType = executeType;
        }

        public QueryExecuteEventArgs(string query, DbParameter[] parameters, bool procedure, DateTime startTime,
            DateTime endTime, TimeSpan? readTimeSpan, TimeSpan? lifeTimeSpan) :
            this(query, parameters, procedure, startTime, endTime, int.MinValue, 1)
        {
            ReadTimeSpan = readTimeSpan;
            LifeTimeSpan = lifeTimeSpan;
        }

        public QueryExecuteEventArgs(Exception exception, string query, DbParameter[] parameters, bool procedure,
            DateTime startTime, DateTime endTime, int commandTimeout, int subQueriesCount = 1, long lifeTime = 0) :
            this(query, parameters, procedure, startTime, endTime, commandTimeout, subQueriesCount)
        {
            Exception = exception;
        }


        public string Query { get; set; }

        public DbParameter[] Parameters { get; set; }

        public bool Procedure { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public TimeSpan? ReadTimeSpan { get; set; }

        public TimeSpan? LifeTimeSpan { get; }

        public int CommandTimeout { get; set; }

        public Exception Exception { get; set; }

        public Guid Id { get; set; }

        /// <summary>
        /// Имя запроса
        /// </summary>
        public string Name { get; set; }

        public string ShortDescription { get; set; }

        public ExecuteType ExecuteType { get; set; }

        /// <summary>
        /// Создать копию этого объекта
        /// </summary>
        /// <param name="maskSql"><see langword="false"/> - копирует <see cref="QueryExecuteEventArgs.Query"/>.
        /// <see langword="true"/> - копирует <see cref="QueryExecuteEventArgs.Query"/>, замаскировав в нём пароли</param>
        /// <returns></returns>
        public QueryExecuteEventArgs Clone(bool maskSql)
        {
            var query = maskSql ? Encryptor.MaskSQL(Query) : Query;
            return new QueryExecuteEventArgs(Exception, query, Parameters, Procedure, StartTime, EndTime, CommandTimeout, SubQueriesCount)
            {
                Id = Id
            };
        }
    }

    #endregion
}
