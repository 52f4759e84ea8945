using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Interfaces;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.SqlServer;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.Database.Select
{
	public class SelectQueryBuilder : QueryBuilder, ICryptoReadQuery, IEncryption, IEnumerable<Query>, ICloneable, IQueryItemWithParent, IFixedForClone
	{
	    private const char _selectAll = '*';
        public static readonly string SelectAll = string.Format("{0}", _selectAll);

        private readonly string _rowNumberField;

        private TermBlock _having;

        private SelectQueryBuilder _subQuery;

        /// <summary>
        /// Создаёт построитель SQL-запроса SELECT для указанного соединения с базой данных.
        /// </summary>
        /// <param name="database">Указатель на соединение с базой данных.</param>
        protected SelectQueryBuilder(DatabaseGateway database)
            : base(database)
        {
            // Until the query is fixed, the "fixed" lists are the live lists.
            _fixedOrders = _orders;
            _fixedGroups = _groups;
            // The row-number column name is formatted once for this server and used by both paging
            // wrappers.
            _rowNumberField = Field("s_RowNumber");
        }

	    #region Общие команды для любой СУБД

        /// <summary>
        /// Вставляет запрос как вложенный.
        /// </summary>
        /// <param name="database">Указатель на соединение с базой данных.</param>
        /// <returns>Возвращает объект типа <see cref="SelectQueryBuilder"/>, добавленный в коллекцию.</returns>
        public static SelectQueryBuilder Create(DatabaseGateway database)
        {
            return new SelectQueryBuilder(database);
        }

        /// <summary>
        /// Создает SQL-запрос как вложенный.
        /// </summary>
        /// <param name="tableName">Имя таблицы.</param>
        /// <param name="database">Указатель на соединение с базой данных.</param>
        /// <returns>Возвращает объект типа <see cref="SelectQueryBuilder"/>, добавленный в коллекцию.</returns>
        public static SelectQueryBuilder Create(string tableName, DatabaseGateway database)
        {
            SelectQueryBuilder query = new SelectQueryBuilder(database);
            // The "%%AutoAlias%%" marker is replaced by a globally unique alias, so repeated
            // builds of the same template do not clash.
            if (tableName.Contains("%%AutoAlias%%"))
            {
                tableName = tableName.Replace("%%AutoAlias%%", UniqueNaming.GenerateGlobalUniqueAlias(""));
            }
            query.TableName = tableName;

            return query;
        }

        /// <summary>
        /// Создает SQL-запрос как вложенный.
        /// </summary>
        /// <param name="tableName">Перечислитель доступных физических таблиц.</param>
        /// <param name="database">Указатель на соединение с базой данных.</param>
        /// <returns>Возвращает объект типа <see cref="SelectQueryBuilder"/>, добавленный в коллекцию.</returns>
        public static SelectQueryBuilder Create<TEnum>(TEnum tableName, DatabaseGateway database) where TEnum : Enum
        {
            // Enum and ParameterGroup tables are physical tables and are read with NOLOCK by
            // default.
            SelectQueryBuilder query = new SelectQueryBuilder(database).WithNoLock() as SelectQueryBuilder;
            query.TableName = query.Table(tableName);

            return query;
        }

        /// <summary>
        /// Создает SQL-запрос как вложенный.
        /// </summary>
        /// <param name="table">Объект, содержащий информацию о таблице.</param>
        /// <param name="database">Указатель на соединение с базой данных.</param>
        /// <returns>Возвращает объект типа <see cref="SelectQueryBuilder"/>, добавленный в коллекцию.</returns>
        public static SelectQueryBuilder Create(ParameterGroup table, DatabaseGateway database)
        {
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }
            
            SelectQueryBuilder query = new SelectQueryBuilder(database).WithNoLock() as SelectQueryBuilder;
            query.TableName = query.Table(table);

            return query;
        }

        /// <summary>
        /// Создает SQL-запрос как вложенный.
        /// </summary>
        /// <param name="tableName">Имя таблицы.</param>
        /// <param name="alias">Псевдоним таблицы.</param>
        /// <param name="database">Указатель на соединение с базой данных.</param>
        /// <param name="keepAliasAsIs">Если <see langword="true"/>, то псевдоним сохраняется как есть и не проходит предварительную обработку.</param>
        /// <param name="isTemporaryTable">Если <see langword="true"/>, то создаётся временная таблица.</param>
        /// <returns>Возвращает объект типа <see cref="SelectQueryBuilder"/>, добавленный в коллекцию.</returns>
        public static SelectQueryBuilder Create(string tableName, string alias, DatabaseGateway database, bool keepAliasAsIs = false, bool isTemporaryTable = false)
        {
            SelectQueryBuilder query = new SelectQueryBuilder(database);
            if (tableName.Contains("%%AutoAlias%%"))
            {
                tableName = tableName.Replace("%%AutoAlias%%", UniqueNaming.GenerateGlobalUniqueAlias("")); 
            }
            string localAlias = alias;
            // Without keepAliasAsIs, the alias goes through the template and the platform naming
            // rules.
            if (!keepAliasAsIs)
            {
                string aliasByTemplate = query.GetAliasByTemplate(alias);
                localAlias = database.GetPlatformAlias(aliasByTemplate);
            }
            query.SelectAlias = localAlias;
            query.TableName = query.Table(tableName, localAlias, isTemporaryTable);

            return query;
        }

        /// <summary>
        /// Создает SQL-запрос как вложенный.
        /// </summary>
        /// <param name="subQuery">Объект типа <see cref="SelectQueryBuilder"/>, определяющего вложенный запрос.</param>
        /// <param name="alias">Псевдоним таблицы.</param>
        /// <param name="database">Указатель на соединение с базой данных.</param>
        /// <param name="keepAliasAsIs">Если <see langword="true"/>, то псевдоним сохраняется как есть и не проходит предварительную обработку.</param>
        /// <returns>Возвращает объект типа <see cref="SelectQueryBuilder"/>, добавленный в коллекцию.</returns>
        public static SelectQueryBuilder Create(SelectQueryBuilder subQuery, string alias, DatabaseGateway database, bool keepAliasAsIs = false)
        {
            string localAlias = alias;
            if (!keepAliasAsIs)
            {
                string aliasByTemplate = subQuery.GetAliasByTemplate(alias);
                localAlias = database.GetPlatformAlias(aliasByTemplate);
            }

            return new SelectQueryBuilder(database)
            {
                SelectAlias = localAlias,
                SubQuery = subQuery
            };
        }

        /// <summary>
        /// Создает SQL-запрос как вложенный.
        /// </summary>
        /// <param name="tableName">Перечислитель доступных физических таблиц.</param>
        /// <param name="alias">Псевдоним таблицы.</param>
        /// <param name="database">Указатель на соединение с базой данных.</param>
        /// <returns>Возвращает объект типа <see cref="SelectQueryBuilder"/>, добавленный в коллекцию.</returns>
        public static SelectQueryBuilder Create<TEnum>(TEnum tableName, string alias, DatabaseGateway database) where TEnum : Enum
        {
            SelectQueryBuilder result = SelectQueryBuilder.Create(tableName.EnumToString(), alias, database);
            if (result != null)
            {
                result.WithNoLock();
            }

            return result;
        }

        /// <summary>
        /// Создает SQL-запрос как вложенный.
        /// </summary>
        /// <param name="table">Объект, содержащий информацию о таблице.</param>
        /// <param name="alias">Псевдоним таблицы.</param>
        /// <param name="database">Указатель на соединение с базой данных.</param>
        /// <returns>Возвращает объект типа <see cref="SelectQueryBuilder"/>, добавленный в коллекцию.</returns>
        public static SelectQueryBuilder Create(ParameterGroup table, string alias, DatabaseGateway database)
        {
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            SelectQueryBuilder query = Create(database).WithNoLock() as SelectQueryBuilder;

            string aliasByTemplate = query.GetAliasByTemplate(alias);
            string platformAlias = database.GetPlatformAlias(aliasByTemplate);

            query.SelectAlias = platformAlias;
            // Joins mapping is enabled with the group as the main table under the same alias.
            query.TableName = query.Table(table, platformAlias);
            query.EnableJoinsMapping(table, platformAlias);
            return query;
        }

        #endregion

        /// <summary>
        /// Псевдоним, который будет добавлен к запросу SELECT.
        /// </summary>
        public virtual string SelectAlias { get; set; }

        /// <summary>
        /// Признак того, что у данного запроса есть псевдоним.
        /// </summary>
        public virtual bool HasAlias => !string.IsNullOrEmpty(SelectAlias);

        /// <summary>
        /// Имя таблицы, из которой будет выполняться данный запрос.
        /// </summary>
        public string TableName
        {
            // Null when no table was set, for example for a subquery source.
            get => TableNames.Count > 0 ? TableNames[0] : null;
            set
            {
                // Guarded for the same reason as SubQuery: a table and a subquery source are
                // mutually exclusive. Only the first of TableNames is replaced; extra tables added
                // by AddTable stay.
                if (SubQuery != null)
                {
                    throw new InvalidOperationException("SubQuery is not null");
                }

                if (TableNames.Count == 0)
                {
                    TableNames.Add(value);
                }
                else
                {
                    TableNames[0] = value;
                }
            }
        }

        /// <summary>
        /// Псевдоним (если он задан) или имя таблицы. Круглые и квадратные скобки, а также кавычки будут удалены.
        /// </summary>
        public virtual string TableAlias
        {
            get
            {
                string ret = SelectAlias;

                if (!string.IsNullOrWhiteSpace(ret))
                {
                    // Brackets and quotes are removed, so the alias can be used in generated names
                    // and comparisons.
                    return ret.Replace("[", "").Replace("]", "").Replace("\"", "");
                }
                if (!TableName.IsNullOrEmpty())
                {
                    // Without an alias, the part after a space in the table text is taken, i.e.
                    // its alias.
                    ret = StringsHelper.ExtractFrom(TableName.Replace("[", "").Replace("]", "").Replace("\"", ""), " ", string.Empty);
                    return ret;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Значение, определяющее количество первых записей, которые будут возвращены данным запросом.
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// Значение, определяющее смещение для первых записей, которые будут возвращены данным запросом.
        /// </summary>
        public long Offset { get; set; }

	    /// <summary>
	    /// Возвращает или задает значение, определяющее, будет ли строка SQL-команды
        /// содержать ключевое слово DISTINCT.
	    /// </summary>
	    public bool Distinct { get; set; }

        /// <summary>
        /// Возвращает признак того, поддерживает ли <see cref="SelectQueryBuilder"/> использование <see cref="Where"/> и условий WHERE.
        /// </summary>
        protected override bool SupportsWhereBlock => true;

        /// <summary>
        /// Возвращает количество полей, присутствующих в запросе.
        /// </summary>
        /// <returns>Возвращает значение типа <see cref="int"/>, определяющее количество полей.</returns>
        public int FieldCount => _fields.Count;

        /// <summary>
        /// Возвращает количество атрибутов для сортировки.
        /// </summary>
        /// <returns>Количество атрибутов для сортировки.</returns>
        public int OrderCount => _orders.Count;

        /// <summary>
        /// Возвращает признак окончательного формирования запроса, после которого можно кэшироват компиляцию запроса
        /// и ее использовать при многократном выполнении без ее компиляции.
        /// </summary>
        /// <returns>True - для одноразового запроса. False - для многократного запроса.</returns>
        public bool FixedForCloning
        {
            get { return _isFixed; }
            set
            {
                // Setting the same value again does nothing, which also stops repeated walks
                // through the nested parts.
                if (_isFixed == value) return;
                _isFixed = value;
                if (value)
                {
                    _fixedOrders = _orders;
                    _fixedGroups = CloneHelper.Clone(_groups, false) as HashSet<string>;
                }
                else
                {
                    _fixedOrders = _orders;
                    _fixedGroups = _groups;
                }
                _fields?.ForEach(item => item.FixedForCloning = value);
                _selects?.ForEach(item =>
                {
                    if (item is IFixedForClone fixItem)
                        fixItem.FixedForCloning = value;
                });
                _exceptQueries.ForEach(item => item.FixedForCloning = value);
                _intersectQueries.ForEach(item => item.FixedForCloning = value);
                if (_subQuery != null)
                {
                    _subQuery.FixedForCloning = value;
                }

                if (_having != null)
                {
                    _having.FixedForCloning = value;
                }

                if (Where != null)
                {
                    Where.FixedForCloning = value;
                }
            }
        }

        /// <summary>
        /// Возвращает список полей, присутствующих в запросе.
        /// </summary>
        /// <returns>Возвращает значение типа <see cref="IEnumerable{T}"/> параметризованный типом <see cref="QueryField"/>, определяющее наименовани задействованных полей.</returns>
        public IReadOnlyList<QueryField> Fields => _fields;

        /// <summary>
        /// Возвращает атрибуты для сортировки.
        /// </summary>
        /// <returns>Атрибуты для сортировки.</returns>
        public IReadOnlyList<OrderByField> OrderFields => _orders;

        /// <summary>
        /// Вложенный запрос, из которого выполняется данный запрос.
        /// </summary>
        public SelectQueryBuilder SubQuery
        {
            get => _subQuery;
            // Adopting a subquery merges its parameters into this query's list and makes it share
            // that list, so later parameters added on either side are visible to both. This query
            // takes over the subquery's former parent and becomes the parent of the subquery.
            // Query options and CTEs also move up, because only the outer statement can carry
            // them.
            private set
            {
                if (_subQuery == value)
                {
                    return;
                }

                // A query reads from either a table or a subquery, never both. Clear TableName
                // first, as ReplaceTable does.
                if (!string.IsNullOrEmpty(TableName))
                {
                    throw new InvalidOperationException("TableName is not null");
                }

                _subQuery = value;
                Parameters.AddRange(_subQuery.Parameters);
                _subQuery.Parameters = Parameters;
                ParentQuery = _subQuery.ParentQuery;
                _subQuery.ParentQuery = this;

                HashSet<string> subQueryOptions = _subQuery.Options;
                if (!subQueryOptions.IsNullOrEmpty())
                {
                    subQueryOptions.ForEach(option => AddQueryOption(option));
                    subQueryOptions.Clear();
                }

                AttachRecursiveSubQuery(_subQuery);
            }
        }

        public override string ShortDescription => "SELECT FROM " + TableName;

        public override bool ReturnRecordset => true;

        public override bool CustomAppendQueryName => true;

        #region Только для MS SQL Server и для MS SQL Azure SQL Database

        /// <summary>
        /// Создает данный запрос "вложенным" в определенный псевдоним.
        /// </summary>
        /// <param name="tableName">Перечислитель доступных физических таблиц.</param>
        /// <param name="tableAlias">Псевдоним таблицы.</param>
        /// <param name="isTemporary">Если <see langword="true"/>, то создаётся временная таблица.</param>
        /// <returns>Возвращает ссылку на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder AddTable(string tableName, string tableAlias, bool isTemporary)
        {
            TableNames.Add(Table(tableName, tableAlias, isTemporary));
            return this;
        }

        /// <summary>
        /// Вставляет таблицу в первый порядок следования табличных объединений, сразу после таблицы, в которую мы вставляем новую таблицу.
        /// </summary>
        /// <param name="newTableName">Имя вставляемой таблицы.</param>
        /// <param name="newTableAlias">Новый алиас вставляемой таблицы.</param>
        /// <param name="joinWithReplacedTableTerms">Терм объединения с заменяемой таблицей.</param>
        /// <param name="isTemporary"><see langword="true"/> - вставка временной таблицы.</param>
        /// <returns>Ссылку на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder ReplaceTable(string newTableName,
            string newTableAlias, TermBlock joinWithReplacedTableTerms,
            bool isTemporary = false, JoinType joinType = JoinType.Inner)
        {
            // Keeps the parent, because the property setters used below change ParentQuery.
            Query oldParent = ParentQuery;
            PrepareReplaceTable(newTableAlias, joinWithReplacedTableTerms, joinType);
            SubQuery = null;
            // Order matters: SubQuery is cleared before TableName is set, because the TableName
            // setter throws while a subquery is present.
            TableName = Table(newTableName, newTableAlias, isTemporary);
            ParentQuery = oldParent;
            return this;
        }

        /// <summary>
        /// Вставляет подзапрос в первый порядок следования табличных объединений, сразу после таблицы, в которую мы вставляем новую таблицу.
        /// </summary>
        /// <param name="newSubQuery">Подзапрос, которым мы заменяем текущую таблицу из общего запроса.</param>
        /// <param name="newTableAlias">Новый алиас вставляемой таблицы.</param>
        /// <param name="joinWithReplacedTableTerms">Терм объединения с заменяемой таблицей.</param>
        /// <returns>Ссылку на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder ReplaceTable(SelectQueryBuilder newSubQuery,
            string newTableAlias, TermBlock joinWithReplacedTableTerms, JoinType joinType = JoinType.Inner)
        {
            Query oldParent = ParentQuery;
            PrepareReplaceTable(newTableAlias, joinWithReplacedTableTerms, joinType);
            // The table name is cleared first, because the SubQuery setter throws while a table
            // name is present. Setting the subquery also merges its parameters and CTEs.
            TableName = null;
            SubQuery = newSubQuery;
            // Hint'ы смысла указывать отдельно для новой таблицы нет, поэтому удаляем. Область их применения для вставленного подзапроса
            // как правило это лишь доступ к таблице из предыдущего общего с подзапросом алиаса. В общем запросе, в котором заменяем
            // таблицу на подзапрос, в месте ее замены указывают уровень изоляции, по умолчанию это WITH (NOLOCK) .
            Hints = string.Empty;
            ParentQuery = oldParent;
            return this;
        }

        /// <summary>
        /// Подготовка для вставки таблицы вместо уже имеющейся в общем запросе.
        /// </summary>
        private void PrepareReplaceTable(string newTableAlias, TermBlock joinWithReplacedTableTerms, JoinType joinType = JoinType.Inner)
        {
            if (joinWithReplacedTableTerms.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(joinWithReplacedTableTerms));
            }
            if (SubQuery != null)
            {
                throw new InvalidOperationException("SubQuery");
            }

            Join initialTableJoin = new Join(TableName, this, joinType, TableAlias).JoinWithNoLock();
            initialTableJoin.On.Add(joinWithReplacedTableTerms);
            _joins.Insert(0, initialTableJoin);

            // The new source's alias replaces the old one. The old alias now belongs to the
            // inserted join.
            SelectAlias = string.IsNullOrEmpty(newTableAlias) ? string.Empty : Field(newTableAlias);
        }

        /// <summary>
        /// Добавляет <see cref="ValueField"/> в текущий запрос.
        /// </summary>
        /// <param name="value"><see cref="ValueField"/> для добавления в запрос.</param>
        /// <returns>Ссылку на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder AddValueField(ValueField value)
        {
            if (value == null) throw new ArgumentNullException("value");
            _fields.Add(value);
            return this;
        }

        /// <summary>
        /// Добавляет <see cref="CaseFieldBase"/> к общему запросу.
        /// </summary>
        /// <param name="caseField">Объект типа <see cref="CaseFieldBase"/>, который будет добавлен у запросу.</param>
        /// <returns>Ссылку на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder AddCaseField(CaseFieldBase caseField)
        {
            if (caseField == null)
            {
                throw new ArgumentNullException(nameof(caseField));
            }
            if (caseField.IsEmpty)
            {
                throw new InvalidOperationException("Empty caseField");
            }

            _fields.Add(caseField);

            return this;
        }

        /// <summary>
        /// Добавляет поле в общий запрос по имени.
        /// </summary>
        /// <param name="fullFieldName">Имя поля для добавления в общий запрос. Обязательно требуется задавать полное имя поля или полное имя поля вместе с именем таблицы и псевдонимом таблицы через точку.</param>
        /// <returns>Ссылку на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder AddFullFieldName(string fullFieldName)
        {
            _fields.Add(new StringField(this, fullFieldName));

            return this;
        }

        /// <summary>
        /// Добавляет поле определенной таблицы в общий запрос.
        /// </summary>
        /// <param name="fullFieldName">Имя поля для добавления в общий запрос. Как правило задается в виде "tableAlias.fieldName",
        /// но также может быть задано как выражение, в том числе и выражение CASE.</param>
        /// <param name="fieldInfo">Информация о поле.</param>
        /// <returns>Ссылку на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder AddFieldFullInfo(string fullFieldName, ParameterInfo fieldInfo = null, bool chechAuth = true)
        {
            // The decryption expression takes the place of the raw field. Its alias is taken from
            // the field name, so the result column keeps the same name.
            if (EncryptionSupported && fieldInfo?.Encrypted == true)
            {
                var fieldAlias = fullFieldName.ExtractFieldAlias();
                fullFieldName = Database.GetDecryptionSelectFieldName(fullFieldName, fieldAlias, fieldInfo, Authenticator, chechAuth);
            }

            _fields.Add(new StringField(this, fullFieldName));

            AddFieldParameterInfo(fieldInfo);

            return this;
        }

        /// <summary>
        /// Encrypted columns, and types that the server cannot compare for DISTINCT at their
        /// length, permanently switch DISTINCT off for this query. Nothing here ever switches it
        /// back on.
        /// </summary>
        private void AddFieldParameterInfo(ParameterInfo info)
        {
            if (info == null)
                return;
            if (info.Encrypted || !info.ParameterType.SupportsDistinct(Database.DatabaseServer, info.Length))
            {
                SupportsDistinct = false;
            }

            if (Distinct && !SupportsDistinct)
            {
                NLogHelper.Log.Trace($"if (Distinct && !SupportsDistinct) Logger.Trace(....);");
            }
        }

        /// <summary>
        /// Добавляет поле - вложенный запрос.
        /// </summary>
        /// <param name="subQuery">Запрос, что добавляется как поле в основной запрос.</param>
        /// <param name="alias">Псевдоним для поля в основном запросе. Это псевдоним, который задается после запроса SELECT, перед запросом FROM.</param>
        /// <returns>Ссылка на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder AddFieldQuery(SelectQueryBuilder subQuery, string alias = null)
        {
            _fields.Add(new SelectField(this, alias, subQuery));

            return this;
        }
        #endregion

        #region Для MS SQL Server, MS SQL Azure SQL Database и PostgreSQL

        /// <summary>
        /// Находит запрос по псевдониму.
        /// </summary>
        /// <param name="alias">Псевдоним запроса.</param>
        /// <returns>Ссылку на объект типа <see cref="Query"/>.</returns>
        public Query GetQueryByAlias(string alias)
        {
            // When a union matches only through a nested query, the union item itself is returned,
            // not the nested query with that alias.
            return this.SelectAlias == alias ? this : _selects.Find(j => j is SelectQueryBuilder && ((SelectQueryBuilder)j).GetQueryByAlias(alias) != null);
        }

        /// <summary>
        /// Находит запрос, который соотвествует определенному условию.
        /// </summary>
        /// <param name="fn">Условие для нахождения подходящего запроса.</param>
        /// <returns>Ссылку на объект типа <see cref="Query"/>.</returns>
        public Query FindQuery(Func<Query, bool> fn)
        {
            if (IsEmptyUnions)
            {
                return null;
            }
            foreach (var query in _selects)
            {
                if (fn(query))
                {
                    return query;
                }
                if (query is Union)
                {
                    var union = query as Union;
                    var ret = union.FindQuery(fn);
                    if (ret != null)
                    {
                        return ret;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Находит запрос типа <see cref="SelectQueryBuilder"/>, который соотвествует определенному условию.
        /// </summary>
        /// <param name="fn">Условие для нахождения подходящего запроса.</param>
        /// <returns>Ссылку на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder FindSelect(Func<Query, bool> fn = null)
        {
            if (IsEmptyUnions)
            {
                return null;
            }
            foreach (var query in _selects)
            {
                var select = query as SelectQueryBuilder;
                if (select != null)
                {
                    if (fn == null || fn(select))
                    {
                        return select;
                    }
                }
                if (query is Union)
                {
                    var union = query as Union;
                    select = union.FindSelect(fn);
                    if (select != null)
                    {
                        return select;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Находит поле запроса по выбранному условию.
        /// </summary>
        /// <param name="fieldFindFunc">Условие для нахождения поля. Содержит параметр типа <see cref="QueryField"/>, который проверяется на соответствие условию.</param>
        /// <returns>Ссылка на объект типа <see cref="QueryField"/>.</returns>
        public QueryField FindField(Predicate<QueryField> fieldFindFunc)
        {
            if (fieldFindFunc is null)
            {
                throw new ArgumentNullException(nameof(fieldFindFunc));
            }

            if (_fields is null || _fields.Count == 0)
            {
                return null;
            }

            return _fields.Find(fieldFindFunc);
        }

        /// <summary>
        /// Находит поле запроса по псевдониму
        /// </summary>
        /// <param name="fieldAlias">Псевдоним поля запроса.</param>
        /// <returns>Ссылка на объект типа <see cref="QueryField"/>.</returns>
        public QueryField FindField(string fieldAlias)
        {
            if (string.IsNullOrEmpty(fieldAlias))
            {
                throw new ArgumentNullException(nameof(fieldAlias));
            }

            // The alias is normalised by the naming rules before a case-insensitive comparison, so
            // "t.Name" and "NAME" can match the same field.
            string aliasToFind = Database.Naming
                .GetAlias(fieldAlias.ExtractFieldAlias());

            if (_fields is null || _fields.Count == 0)
            {
                return null;
            }
            return _fields
                .Find(field => string.Compare(
                                   field.Alias, aliasToFind, StringComparison.CurrentCultureIgnoreCase) == 0);
        }

        #endregion

        #region Только для MS SQL Server и Azure SQL Database

        /// <summary>
        /// Создаёт новое объединение <see cref="Union"/> и добавляет его к данному запросу.
        /// </summary>
        /// <param name="all">Признак объединения UNION ALL.</param>
        /// <returns>Ссылку на объект типа <see cref="Union"/>.</returns>
        public Union AddUnion(bool all = true)
        {
            Union union = new Union(Database);
            AddSelect(union, false);
            union.All = all;
            return union;
        }

        /// <summary>
        /// Добавляет <see cref="Union"/> к запросу <see cref="SelectQueryBuilder"/>.
        /// </summary>
        /// <param name="queryItem">Объект типа <see cref="Query"/> для добовления в данный запрос.</param>
        /// <param name="checkExists">Признак того, что нужно провряеть существует ли вложенный запрос в запросе.</param>
        public void AddSelect(Query queryItem, bool checkExists = true)
        {
            // A query cannot be its own union item. Items get this query's parameter list and All
            // flag, so all branches share parameters.
            if (this == queryItem)
            {
                throw new ArgumentException("'select' equals to 'this'");
            }

            // With checkExists, an item already present anywhere in the union tree is silently
            // ignored.
            bool exists = checkExists &&
                          FindQuery(q => q == queryItem) != null;
            if (exists) return;

            queryItem.Parameters = this.Parameters;

            _selects.Add(queryItem);

            AttachChildQuery(queryItem);

            if (queryItem is Union union)
            {
                union.All = this.All;
            }

        }

        /// <summary>
        /// Добавляет запрос к <see cref="SelectQueryBuilder"/> для команды EXCEPT.
        /// </summary>
        /// <param name="exceptQuery">Запрос, что будет добавлен к команде <see cref="SelectQueryBuilder"/> для команды EXCEPT.</param>
        /// <returns>Ссылку на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder AddExceptQuery(SelectQueryBuilder exceptQuery)
        {
            if (exceptQuery == null)
            {
                return this;
            }
            _exceptQueries.Add(exceptQuery);
            exceptQuery.InExceptSection = true;
            Parameters.AddRange(exceptQuery.Parameters);
            exceptQuery.Parameters = Parameters;
            return this;
        }

        /// <summary>
        /// Добавляет запрос к <see cref="SelectQueryBuilder"/> для команды INTERSECT.
        /// </summary>
        /// <param name="intersectQuery">Запрос, что будет добавлен к команде <see cref="SelectQueryBuilder"/> для команды INTERSECT.</param>
        /// <returns>Ссылку на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder AddIntersectQuery(SelectQueryBuilder intersectQuery)
        {
            if (intersectQuery == null)
            {
                return this;
            }
            _intersectQueries.Add(intersectQuery);
            intersectQuery.InIntersectSection = true;
            Parameters.AddRange(intersectQuery.Parameters);
            intersectQuery.Parameters = Parameters;
            return this;
        }

        /// <summary>
        /// Заменяет поле по определенному индексу.
        /// </summary>
        /// <param name="index">Индекс поля, которое надо заменить.</param>
        /// <param name="fieldName">Новое поле.</param>
        public void ResetField(int index, string fieldName)
        {
            _fields[index] = new StringField(this, fieldName);
        }
        #endregion

        #region Команды соединения для MS SQL Server, MS SQL Azure SQL Database, Oracle, PostgreSQL
        /// <summary>
        /// Находит соединение таблиц данного запроса по псевдониму <see cref="Join"/>.
        /// </summary>
        /// <param name="tableName">Имя таблицы.</param>
        public Join GetJoin(string tableName)
        {
            return _joins.FirstOrDefault(j => string.Equals(j.Alias, tableName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Добавляет соединение к данному запросу и возвращает ссылку на него <see cref="Join"/>.
        /// </summary>
        /// <param name="tableName">Имя таблицы для соединения по умолчанию будет использоваться <see cref="JoinType.Inner"/>.</param>
        /// <returns>Ссылку на объект типа <see cref="Join"/>.</returns>
        public Join AddJoin(string tableName)
        {
            return AddJoin(tableName, JoinType.Inner);
        }

        /// <summary>
        /// Добавляет соединение к данному запросу с указанием типа и возвращает ссылку на него <see cref="Join"/>.
        /// </summary>
        /// <param name="tableName">Имя таблицы.</param>
        /// <param name="type">Тип присоединения.</param>
        /// <returns>Ссылку на объект типа <see cref="Join"/>.</returns>
        public Join AddJoin(string tableName, JoinType type)
        {
            string alias = tableName.ExtractAlias();
            if (string.IsNullOrEmpty(alias))
            {
                alias = tableName;
            }
            string aliasByTemplate = GetAliasByTemplate(alias);
            string platformAlias = Database.GetPlatformAlias(aliasByTemplate);

            var join = new Join(tableName, this, type, platformAlias);
            _joins.Add(join);
            return join;
        }

        /// <summary>
        /// Добавляет условие для объединения таблиц (классы наследуемые от <see cref="ParameterGroup"/>)
        /// и возвращает ссылку на объект типа <see cref="Join"/>.
        /// </summary>
        /// <param name="table">Объект, содержащий информацию о таблице.</param>
        /// <param name="alias">Псевдоним.</param>
        public Join AddJoin(ParameterGroup table, string alias)
        {
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            string aliasByTemplate = GetAliasByTemplate(alias);
            string platformAlias = Database.GetPlatformAlias(aliasByTemplate);

            Join join = AddJoin(Table(table, platformAlias)).JoinWithNoLock() as Join;
            join.Alias = platformAlias;

            return join;
        }

        /// <summary>
        /// Добавляет условие для объединения таблиц с определенным типом.
        /// </summary>
        /// <param name="tableName">Имя таблицы.</param>
        /// <param name="alias">Псевдоним.</param>
        /// <param name="type">Тип объединения.</param>
        /// <param name="isTemporary">Является ли временной таблицей.</param>
        /// <returns>Ссылку на объект типа <see cref="Join"/>.</returns>
        public Join AddJoin(string tableName, string alias, JoinType type = JoinType.Inner, bool isTemporary = false)
        {
            string aliasByTemplate = GetAliasByTemplate(alias);
            string platformAlias = Database.GetPlatformAlias(aliasByTemplate);

            Join join = AddJoin(Table(tableName, platformAlias, isTemporary), type);
            join.Alias = platformAlias;
            return join;
        }

        /// <summary>
        /// Добавляет условие для объединения таблиц с определенным типом.
        /// </summary>
        /// <param name="tableName">Имя таблицы через перечислитель.</param>
        /// <param name="alias">Псевдоним.</param>
        /// <param name="type">Тип объединения.</param>
        /// <param name="isTemporary">Является ли временной таблицей.</param>
        /// <returns>Ссылку на объект типа <see cref="Join"/>.</returns>
        public Join AddJoin<TEnum>(TEnum tableName, string alias, JoinType type = JoinType.Inner, bool isTemporary = false) where TEnum : Enum
        {
            string aliasByTemplate = GetAliasByTemplate(alias);
            string platformAlias = Database.GetPlatformAlias(aliasByTemplate);

            Join join = AddJoin(Table(tableName, platformAlias, isTemporary), type);
            join.Alias = platformAlias;
            // Temporary tables are joined without the NOLOCK hint; physical tables always get it.
            if (!isTemporary)
            {
                join.JoinWithNoLock();
            }

            return join;
        }

        /// <summary>
        /// Добавляет соединение к запросу с определенным типом.
        /// </summary>
        /// <param name="table">Объект, содержащий информацию о таблице.</param>
        /// <param name="type">Тип объединения.</param>
        /// <returns>Ссылку на объект типа <see cref="Join"/>.</returns>
        public Join AddJoin(ParameterGroup table, JoinType type)
        {
            return AddJoin(table, this.Alias(table), type);
        }

        /// <summary>
        /// Добавляет соединение к запросу с определенным типом.
        /// </summary>
        /// <param name="table">Объект, содержащий информацию о таблице.</param>
        /// <param name="alias">Псевдоним.</param>
        /// <param name="type">Тип объединения.</param>
        /// <returns>Ссылка на объект типа <see cref="Join"/>.</returns>
        public Join AddJoin(ParameterGroup table, string alias, JoinType type)
        {
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            string aliasByTemplate = GetAliasByTemplate(alias);
            string platformAlias = Database.GetPlatformAlias(aliasByTemplate);

            Join join = AddJoin(Table(table, platformAlias), type).JoinWithNoLock() as Join;
            join.Alias = platformAlias;

            return join;
        }

        /// <summary>
        /// Добавляет соединение <see cref="Join"/> после выполняемого запроса с определенным типом.
        /// </summary>
        /// <param name="link">Объект, содержащий информацию о таблице, через которую происходит связь.</param>
        /// <param name="table">Объект, содержащий информацию о таблице.</param>
        /// <param name="type">Тип объединения.</param>
        /// <returns>Ссылку на объект типа <see cref="Join"/>.</returns>
        public Join AddJoin(ParameterGroup link, ParameterGroup table, JoinType type)
        {
            return AddJoin(Table(link, table), type).JoinWithNoLock() as Join;
        }

        /// <summary>
        /// Добавляет соединение с определенным запросом <see cref="Query"/> по псевдониму с определенным типом.
        /// </summary>
        /// <param name="subQuery">Вложенный запрос для соединения.</param>
        /// <param name="type">Тип объединения.</param>
        /// <returns>Ссылку на объект типа <see cref="Join"/>.</returns>
        public Join AddJoinQuery(Query subQuery, string alias, JoinType type = JoinType.Inner)
        {
            if (subQuery == this)
            {
                throw new InvalidOperationException("subQuery == this");
            }
            if (subQuery == null)
            {
                throw new ArgumentNullException("subQuery");
            }
            string aliasByTemplate = GetAliasByTemplate(alias);
            string platformAlias = Database.GetPlatformAlias(aliasByTemplate);

            CopyJoinedQueryParameters(subQuery);

            AttachChildQuery(subQuery);
            if (subQuery is SelectQueryBuilder subSelectQuery)
            {
                AttachRecursiveSubQuery(subSelectQuery);
            }

            Join join = new Join(string.Empty, this, type, platformAlias, subQuery);
            _joins.Add(join);
            return join;
        }

        private Join InternalAddApply(string sql, string alias, JoinType type)
        {
            string aliasByTemplate = GetAliasByTemplate(alias);
            string platformAlias = Database.GetPlatformAlias(aliasByTemplate);

            // Oracle does not accept AS before a table alias, so the alias follows the SQL
            // directly.
            string sqlFormat = DatabaseServer == DatabaseServerType.Oracle
                ? "{0} {1}"
                : "{0} AS {1}";
            string applySql = string.Format(sqlFormat, sql, platformAlias);
            // The SQL text is passed as a temporary table, so Table() does not treat it as a
            // physical table name.
            string applyTableName = Table(applySql, String.Empty, true);
            Join applyJoin = AddJoin(applyTableName, type);
            applyJoin.Alias = platformAlias;

            return applyJoin;
        }

        /// <summary>
        /// Добавляет вложенное соединение кросс-табличного типа. В скобки пармаетрами передается команда SQL.
        /// </summary>
        /// <param name="sql">Команда SQL.</param>
        /// <param name="alias">Псевдоним.</param>
        /// <returns>Ссылку на объект типа <see cref="Join"/>.</returns>
        public Join AddCrossApply(string sql, string alias)
        {
            return InternalAddApply(sql, alias, JoinType.CrossApply);
        }

        /// <summary>
        /// Добавляет вложенное соединение табличного типа. В скобки параметрами передается команда SQL.
        /// </summary>
        /// <param name="sql">Команда SQL.</param>
        /// <param name="alias">Псевдоним.</param>
        /// <returns>Ссылку на объект типа <see cref="Join"/>.</returns>
        public Join AddCrossJoin(string sql, string alias)
        {
            return InternalAddApply(sql, alias, JoinType.CrossJoin);
        }

        /// <summary>
        /// Добавляет вложенное соединение <see cref="Join"/> кросс-табличного типа. В скобки - вложенный <see cref="Query"/> запрос.
        /// </summary>
        /// <param name="query">Вложенный запрос <see cref="Query"/>.</param>
        /// <param name="alias">Псевдоним.</param>
        /// <returns>Ссылку на объект типа <see cref="Join"/>.</returns>
        public Join AddCrossApply(Query query, string alias)
        {
            return AddJoinQuery(query, alias, JoinType.CrossApply);
        }

        /// <summary>
        /// Добавляет табличное вложенное соединение <see cref="Join"/>. В скобки параметрами передается вложенный запрос <see cref="Query"/>.
        /// </summary>
        /// <param name="query">Вложенный запрос <see cref="Query"/>.</param>
        /// <param name="alias">Псевдоним.</param>
        /// <returns>Ссылку на объект типа <see cref="Join"/>.</returns>
        public Join AddCrossJoin(Query query, string alias)
        {
            return AddJoinQuery(query, alias, JoinType.CrossJoin);
        }

        /// <summary>
        /// Добавляет вложенное соединение <see cref="Join"/> табличного типа. В скобки получает SQL-команду как параметр команды SQL.
        /// </summary>
        /// <param name="sql">SQL-команда.</param>
        /// <param name="alias">Псевдоним.</param>
        /// <returns>Ссылку на объект типа <see cref="Join"/>.</returns>
        public Join AddOuterApply(string sql, string alias)
        {
            return InternalAddApply(sql, alias, JoinType.OuterApply);
        }

        /// <summary>
        /// Добавляет вложенное соединение <see cref="Join"/> табличного типа. В скобки параметрами передается <see cref="Query"/> запрос.
        /// </summary>
        /// <param name="query">Вложенный <see cref="Query"/> запрос.</param>
        /// <param name="alias">Псевдоним.</param>
        /// <returns>Ссылку на объект типа <see cref="Join"/>.</returns>
        public Join AddOuterApply(Query query, string alias)
        {
            return AddJoinQuery(query, alias, JoinType.OuterApply);
        }

        /// <summary>
        /// Находит связь по псевдониму.
        /// </summary>
        /// <param name="joinAlias">Псевдоним связи.</param>
        /// <returns>Объект типа <see cref="Join"/>.</returns>
        public Join GetJoinByAlias(string joinAlias)
        {
            // The alias is matched case-insensitively after stripping table qualifiers.
            joinAlias = joinAlias.ExtractAlias().ToUpperInvariant();
            return _joins
                .Find(j => string.Compare(j.Alias, joinAlias, StringComparison.CurrentCultureIgnoreCase) == 0);
        }

        /// <summary>
        /// Находит список подходящих связей.
        /// </summary>
        /// <param name="condition">Условия для нахождения.</param>
        /// <returns>Список подходящих связей.</returns>
        public List<Join> FindJoins(Predicate<Join> condition)
        {
            return _joins.FindAll(condition);
        }

        /// <summary>
        /// Добавляет соединение <see cref="Join"/> с временной таблицей к данному запросу с указанием псевдонима объединения и типа соединения.
        /// </summary>
        /// <param name="tableName">Имя таблицы.</param>
        /// <param name="alias">Псевдоним, определяющий табличное объединение.</param>
        /// <param name="type">Тип объединения.</param>
        /// <returns>Ссылку на объект типа <see cref="Join"/>.</returns>
        public Join AddTemporaryTableJoin(string tableName, string alias, JoinType type = JoinType.Inner)
        {
            string aliasByTemplate = GetAliasByTemplate(alias);
            string platformAlias = Database.GetPlatformAlias(aliasByTemplate);

            Join withTableJoin = AddJoin(Table(tableName, platformAlias, true), type);
            withTableJoin.Alias = platformAlias;
            return withTableJoin;
        }

        /// <summary>
        /// Присоединяет к данному запросу вложенный запрос.
        /// </summary>
        /// <param name="subQuery">Вложенный запрос для присоединения.</param>
        public void AttachRecursiveSubQuery(SelectQueryBuilder subQuery)
        {
            if (subQuery._recursiveQueries == null)
            {
                return;
            }

            // Reading RecursiveQueriesList creates this query's CTE collection if it is missing,
            // so this query always ends up with a collection, possibly empty.
            var mainTableNames = RecursiveQueriesList.Select(x => x.Table);
            subQuery.RecursiveQueriesList.Where(st => !mainTableNames.Contains(st.Table)).ForEach(x =>
            {
                if (!RecursiveQueriesList.Any(rt => rt.Table == x.Table))
                {
                    RecursiveQueries.AddCteQuery(x);
                }
            });
            // Always true at this point, since the line above created the collection if needed.
            if (_recursiveQueries != null)
            {
                _recursiveQueries.ParentQuery = this;
                subQuery._recursiveQueries = null;
            }
        }

        /// <summary>
        /// Удаляет соединение из коллекции соединений.
        /// </summary>
        /// <param name="join">Соединение для удаления.</param>
        /// <returns>Ссылку на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder RemoveJoin(Join join)
        {
            _joins.Remove(join);
            return this;
        }

        #endregion

        #region Команды сортировки для MS SQL Server, MS SQL Azure SQL Database, Oracle, PostgreSQL

        /// <summary>
        /// Вставляет атрибут для сортировки в первый порядок следования полей сортировки.
        /// </summary>
        /// <param name="fieldName">Имя атрибута атрибута для сортировки.</param>
        /// <returns>Ссылка на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder InsertOrderFirst(string fieldName)
        {
            // Sort order -1 is passed as the order value.
            InsertOrderFirst(fieldName, (SortOrder)(-1), null);
            return this;
        }

        private string PrepareOrderFieldName(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
            {
                throw new ArgumentNullException(nameof(fieldName));
            }

            // Explicit values such as literals stay as written. Other names are reduced to the
            // bare field name and then formatted, so "t.Name" and "Name" count as the same order
            // column.
            if (CommonSqlExtensions.IsExplicitFieldValue(Database.DatabaseServer, fieldName))
            {
                return fieldName;
            }

            return Field(fieldName.ExtractFieldName());
        }

        internal void CheckOrderByField(string fieldNameOnly)
        {
            if (ContainsOrderByField(fieldNameOnly))
            {
                throw new InvalidOperationException($"The order list already contains the '{fieldNameOnly}' column");
            }
        }

        /// <summary>
        /// Определяет, содержит ли поле для сортировки данных поле с определенным именем.
        /// </summary>
        /// <param name="fieldName">Имя атрибута</param>
        /// <param name="isFieldNameOnly">Наименование поля. True - без обработки, False - для обработки.</param>
        /// <returns>True - содержит поле, False - не содержит поле с определенным именем атрибута.</returns>
        public bool ContainsOrderByField(string fieldName, bool isFieldNameOnly = true)
        {
            string fieldNameOnly = isFieldNameOnly ?
                   fieldName : PrepareOrderFieldName(fieldName);
            return _orders.Exists(
                orderField => orderField.Name.Equals(fieldNameOnly, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Links the order entry to the matching select field by bare name, if one exists. Without
        /// a match, the query field is null.
        /// </summary>
        internal OrderByField BuildOrderByField(string fieldName, string preparedFieldName, SortOrder sort, ParameterInfo parameterInfo = null)
        {
            QueryField queryField = Fields.FirstOrDefault(
                field => string.Compare(field.Name.ExtractFieldName(), fieldName, StringComparison.OrdinalIgnoreCase) == 0);

            return new OrderByField(this, preparedFieldName, sort, queryField, parameterInfo);
        }

        /// <summary>
        /// Вставляет атрибут для сортировки в определенный порядок сортировки с определенным порядком следования сортировки.
        /// </summary>
        /// <param name="fieldName">Имя атрибута для сортировки.</param>
        /// <param name="sort">Значение определенного сортировки. <see cref="SortOrder"/>.</param>
        /// <param name="parameterInfo">Информация о поле сортировки.</param>
        /// <returns>Ссылку на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder InsertOrderFirst(string fieldName, SortOrder sort, ParameterInfo parameterInfo = null)
        {
            return AddOrder(fieldName, sort, 0, parameterInfo);
        }

        /// <summary>
        /// Добавляет для сортировки определенный атрибут <see cref="OrderByField"/>.
        /// </summary>
        /// <param name="fieldName">Имя поля для добовления для атрибута сортировки.</param>
        /// <param name="sort">Значения определенного распределения порядка сортировки. <see cref="SortOrder"/>.</param>
        /// <param name="index">Индекс для вставки</param>
        /// <param name="parameterInfo">Информация о поле сортировки.</param>
        /// <returns>Ссылку на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder AddOrder(string fieldName, SortOrder sort, int index = -1, ParameterInfo parameterInfo = null)
        {
            // A column can be ordered only once; a second AddOrder for the same column throws.
            // Index -1 appends, any other index inserts at that position.
            string preparedFieldName = PrepareOrderFieldName(fieldName);
            CheckOrderByField(preparedFieldName);
            var orderByField = BuildOrderByField(fieldName, preparedFieldName, sort, parameterInfo);
            if (index != -1)
            {
                _orders.Insert(index, orderByField);
            }
            else
            {
                _orders.Add(orderByField);
            }
            return this;
        }

        public void BuildOrders(StringBuilder builder)
        {
            builder.Append(" ORDER BY ");
            builder.Append(_orders.JoinCollection());
        }

        /// <summary>
        /// Очищает все данные в общей коллекции.
        /// </summary>
        /// <returns>Ссылку на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder ClearOrders()
        {
            _orders.Clear();
            return this;
        }
        #endregion

        #region Команды группировки для MS SQL Server, MS SQL Azure SQL Database, Oracle, PostgreSQL

        /// <summary>
        /// Добавляет поле в данный запрос для группировки выполняемых запрошенных операций, такие как сумма
        /// или максимальное значение. Наименование задается через перечислитель.
        /// </summary>
        /// <param name="fieldNameItem">Перечислитель с наименованием поля, которое требуется добавить в данный запрос для группировки.</param>
        /// <returns>Ссылку на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder AddGroup<TEnum>(TEnum fieldNameItem) where TEnum : Enum
        {
            return this.AddGroup(string.Empty, fieldNameItem);
        }

        /// <summary>
        /// Добавляет имя поля для группировки в общий запрос. Имя задается в строковой переменной.
        /// </summary>
        /// <param name="fieldName">Имя поля.</param>
        /// <returns>Ссылку на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder AddGroup(string fieldName) 
        {
            return AddGroup(string.Empty, fieldName);
        }

        /// <summary>
        /// Добавляет определенное поле для группировки в общий запрос. Физическая таблица и наименование поля задаются через перечислителя.
        /// </summary>
        /// <param name="tableName">Имя общей таблицы.</param>
        /// <param name="fieldName">Перечислитель с наименованием поля.</param>
        /// <returns>Ссылку на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder AddGroup<TEnum>(string tableName, TEnum fieldName) where TEnum : Enum
        {
            return AddGroup(tableName, fieldName.EnumToString());
        }

        /// <summary>
        /// Добавляет поле и таблицу для группировки операций в общей запрос.
        /// </summary>
        /// <param name="tableName">Имя общей таблицы.</param>
        /// <param name="fieldName">Имя поля.</param>
        /// <returns>Ссылку на объект типа <see cref="SelectQueryBuilder"/>.</returns>
        public SelectQueryBuilder AddGroup(string tableName, string fieldName)
        {
            // Groups form a set, so a duplicate is only logged and the order of GROUP BY columns
            // is not guaranteed.
            if (!_groups.Add(Field(tableName, fieldName)))
            {
                NLogHelper.Log.Trace(Texts.WarningGroupByAddDuplicate);
            }

            return this;
        }
        #endregion

        #region Команды для конструкции запроса SQL
        /// <summary>
        /// Oracle spells EXCEPT as MINUS. The ALL suffix follows this query's All flag for every
        /// item. Each item is rendered with its own server's text builder.
        /// </summary>
        private void BuildSqlSubQueriesText(StringBuilder builder, IEnumerable<Query> queries,
            UnionExceptIntersect unionType, bool translateCommandAllToUnions = false)
        {
            string unionCondition = this.Database.DatabaseServer == DatabaseServerType.Oracle && unionType == UnionExceptIntersect.Except
                ? "MINUS"
                : unionType.EnumToString();
            if (this.All)
            {
                unionCondition += " ALL";
            }
            foreach (var queryItem in queries)
            {
                builder.AppendLine().AppendLine(unionCondition).AppendLine();
                // Union items inherit this query's All flag before rendering, so every branch uses
                // the same UNION or UNION ALL form.
                if (translateCommandAllToUnions)
                {
                    if (queryItem is Union item)
                    {
                        item.All = this.All;
                    }
                }
                BuildQueryText(queryItem, builder);
            }
        }

        /// <summary>
        /// Each item is rendered for its own server type. An unknown server throws.
        /// </summary>
        private static void BuildQueryText(Query query, StringBuilder queryTextBuilder)
        {
            var databaseType = query.DatabaseServer;
            switch (databaseType)
            {
                case DatabaseServerType.SqlServer:
                    query.GetSqlText(queryTextBuilder);
                    break;
                case DatabaseServerType.Oracle:
                    query.GetOracleText(queryTextBuilder);
                    break;
                case DatabaseServerType.PostgreSql:
                    query.GetPostgreSqlText(queryTextBuilder);
                    break;
                default:
                    throw new PlatformNotSupportedException(databaseType.EnumToString());
            }
        }

        /// <summary>
        /// Recursion options apply only to a top-level query that has a recursive union SELECT
        /// without a local recursive temporary table.
        /// </summary>
        protected sealed override bool CanApplyRecursion => base.CanApplyRecursion && ExistsSelectRecursiveQuery && !ExistsRecursiveQueryLocalTable && ParentQuery == null;

        /// <summary>
        /// OPTION hints go after the last SELECT of the statement, so they are added here only once
        /// the union parts have been written.
        /// </summary>
        public override void GetSqlText(StringBuilder builder)
        {
            if (DatabaseServer != DatabaseServerType.SqlServer)
            {
                throw new NotSupportedException(DatabaseServer.ToString());
            }

            Context = Context ?? new QueryContext(this);

            // Initialization text from nested parts is collected into the context and pushed to
            // the top context, where the outermost query emits it.
            BuildInitializeText(this.Database, this.Context);
            Context.PushInitTextToTopContext();

            AppendQueryName(builder);
            AppendQueryRemarks(builder);

            GetSqlTextCore(builder, true, out bool needStopBuildText);

            if (needStopBuildText)
            {
                return;
            }

            // MSSQL HINTs added to last SELECT in common/union recursive query
            if (ExistsSelectRecursiveQuery && !ExistsRecursiveQueryLocalTable)
            {
                AppendOptions(builder);
            }
        }

        public void GetSqlText(StringBuilder builder, bool addRecursiveQuery)
        {
            GetSqlTextCore(builder, addRecursiveQuery, out _);
        }

        /// <summary>
        /// Core SQL Server text builder. needStopBuildText is set when there is no union SELECT to
        /// append, so GetSqlText can skip the OPTION block that belongs after the last SELECT of a
        /// recursive or union query.
        /// </summary>
        private void GetSqlTextCore(StringBuilder builder, bool addRecursiveQuery, out bool needStopBuildText)
        {
            needStopBuildText = false;

            if (DatabaseServer != DatabaseServerType.SqlServer)
            {
                throw new NotSupportedException(DatabaseServer.ToString());
            }

            if (addRecursiveQuery && _recursiveQueries != null)
            {
                _recursiveQueries.GetSqlText(builder);
            }

            bool countExistsQuery = SelectMode == SelectMode.CheckExistence;
            // When any CTE uses a local temporary table, the whole leading SELECT/FROM part is
            // skipped. Only joins, WHERE, grouping, ordering and set operators are appended after
            // the CTE text, so the CTE text must supply the SELECT itself.
            bool platformMSSql2005 = _recursiveQueries?.RecursiveQueries?.Exists(query => !string.IsNullOrEmpty(query.LocalTemporaryTableName)) == true;
            long subSelect = 0;

            // The cast assumes the gateway's features object is SqlServerFeatures. This method
            // already rejects any other server type.
            int compatibilityLevel = ((SqlServerFeatures)Database.Features).DatabaseCompatibilityLevel;
            if (!platformMSSql2005)
            {
                if (Offset > 0)
                {
                    // Paging with an offset needs a defined order on SQL Server; both the
                    // ROW_NUMBER() form and OFFSET/FETCH require ORDER BY.
                    if (_orders.Count == 0)
                    {
                        throw new InvalidOperationException("Need at least one order field for using offset in select query");
                    }

                    // Below the compatibility level in DbLevelsFor[1], OFFSET/FETCH is not used.
                    // The query is wrapped in "SELECT [selectN].* FROM (...)" and filtered on a
                    // ROW_NUMBER() column. N is a fresh id so that nested wrappers do not clash.
                    if (compatibilityLevel < SqlServerFeatures.DbLevelsFor[1])
                    {
                        subSelect = CommonSqlExtensions.GetNextUniqueId();

                        builder.Append("SELECT ")
                            .Append(string.Format(" [select{0}].{1} FROM ", subSelect, _selectAll))
                            .AppendLine().AppendLine("(");

                    }
                }

                // With an existing target table, rows are inserted with INSERT INTO before the
                // SELECT. Otherwise the target is created by SELECT ... INTO, after the field
                // list.
                if (!string.IsNullOrEmpty(_intoTableName))
                {
                    if (_isIntoTableExist)
                    {
                        builder.AppendLine().AppendLine("INSERT INTO " + _intoTableName);
                    }
                }

                // An existence check becomes "SELECT CASE WHEN EXISTS (SELECT TOP(1) ...) THEN 1
                // ELSE 0 END". The closing part is appended after HAVING.
                if (countExistsQuery)
                {
                    builder.Append("SELECT CASE WHEN EXISTS (");
                }

                builder.Append("SELECT ");
                if (SupportsDistinct && Distinct)
                {
                    builder.Append("DISTINCT ");
                }

                // NoRequestRequired yields TOP(0): a statement with the right column shape that
                // returns no rows.
                if (NoRequestRequired)
                {
                    builder.Append("TOP(0) ");
                }
                else
                {
                    // TOP is used only without an offset, so Top + Offset here always equals Top.
                    // Offset paging is handled by OFFSET/FETCH or by the row-number wrapper.
                    if ((Top > 0) && (Offset <= 0) && (SelectMode != SelectMode.CountOnly) && !countExistsQuery)
                    {
                        builder.Append($"TOP({Top + Offset}) ");
                    }
                    if (countExistsQuery)
                    {
                        builder.Append("TOP(1) ");
                    }
                }

                // The field-list branches differ only in the default case: with no fields it is
                // "*", otherwise the field expressions. Count and existence modes emit
                // SelectAllField in both cases.
                if (_fields == null || _fields.Count == 0)
                {
                    if (this.SelectMode == SelectMode.CountOnly)
                    {
                        builder.Append("Count(" + SelectAllField + ") [Count]");
                    }
                    else if (countExistsQuery)
                    {
                        builder.Append(SelectAllField ?? "");
                    }
                    else
                    {
                        builder.Append(_selectAll);
                    }
                }
                else
                {
                    if (this.SelectMode == SelectMode.CountOnly)
                    {
                        builder.Append("Count(" + SelectAllField + ") [Count]");
                    }
                    else if (countExistsQuery)
                    {
                        builder.Append(SelectAllField ?? "");
                    }
                    else
                    {
                        for (int i = 0; i < _fields.Count; i++)
                        {
                            if (i > 0)
                            {
                                builder.Append(", ");
                            }
                            _fields[i].GetSqlText(builder);
                        }
                    }
                }

                // Adds the row-number column used by the old-level wrapper. It is omitted for
                // count and existence queries, whose wrapper filter still refers to it.
                if ((Offset > 0) && (compatibilityLevel < SqlServerFeatures.DbLevelsFor[1]) &&
                SelectMode != SelectMode.CountOnly && !countExistsQuery)
                {
                    string orderByPart = _orders.JoinCollection();
                    builder.AppendFormat(", " + SysFunc.RowNumber(orderByPart) + " AS " + _rowNumberField);
                }

                if (SubQuery != null)
                {
                    // Long field lists are broken onto a new line before INTO/FROM for readability
                    // only.
                    if(_fields?.Count > 10)
                    {
                        builder.AppendLine();
                    }

                    // For a subquery source, INTO is written whenever a target is set, with no
                    // check on _isIntoTableExist. The table-source branch below writes INTO only
                    // when the table does not exist yet.
                    if (!string.IsNullOrEmpty(_intoTableName))
                    {
                        builder.AppendLine().Append(" INTO " + _intoTableName);
                    }

                    // The subquery source is aliased by Field(SelectAlias), so a subquery source
                    // needs a SelectAlias.
                    builder.AppendLine()
                        .Append(" FROM (" + SubQuery.GetSqlText() + ") " + Field(SelectAlias));

                    if (!string.IsNullOrEmpty(Hints))
                    {
                        builder.Append(" " + Hints + " ");
                    }
                }
                else if (!string.IsNullOrEmpty(TableName))
                {
                    if (_fields?.Count > 10)
                    {
                        builder.AppendLine();
                    }

                    if (!string.IsNullOrEmpty(_intoTableName))
                    {
                        if (!_isIntoTableExist)
                        {
                            builder.AppendLine().Append(" INTO " + _intoTableName);
                        }
                    }

                    builder.AppendLine()
                        .Append(" FROM " + TableNames.Join(", "));

                    if (!string.IsNullOrEmpty(Hints))
                    {
                        builder.Append(" " + Hints + " ");
                    }
                }
            }

            foreach (Join join in _joins)
            {
                builder.AppendLine();
                join.GetText(builder);
            }

            if (Where.Count > 0)
            {
                builder.AppendLine();
                Where.AppendText(builder, "WHERE");
            }

            if (SelectMode != SelectMode.CountOnly)
            {
                if (_groups.Count > 0)
                    builder
                        .AppendLine()
                        .Append(" GROUP BY ")
                        .Append(_groups.Join(", "));
            }
            
            if (SelectMode != SelectMode.CountOnly)
            {
                if (!_having.IsNullOrEmpty())
                {
                    builder.AppendLine();
                    _having.AppendText(builder, "HAVING");
                }
            }

            // Closes the EXISTS wrapper before paging and ORDER BY. An existence query gets no
            // ORDER BY, because the branch below excludes it.
            if (countExistsQuery)
            {
                builder.Append(") THEN 1 ELSE 0 END");
            }

            // Old-level wrapper filter: for example Offset 20 and Top 10 give "BETWEEN 21 AND 30".
            // Offset 20 alone gives "> 20", because ROW_NUMBER() starts at 1.
            if ((Offset > 0) && (compatibilityLevel < SqlServerFeatures.DbLevelsFor[1]))
            {
                builder
                    .AppendLine()
                    .Append(string.Format(") AS [select{0}] WHERE [select{1}].{2} ",
                                          subSelect, subSelect, _rowNumberField));

                if (Top > 0)
                {
                    builder.AppendFormat("BETWEEN {0} AND {1}", Offset + 1, Offset + Top);
                }
                else
                {
                    builder.AppendFormat("> " + Offset);
                }
            }
            else if ((_orders.Count > 0) && (SelectMode != SelectMode.CountOnly) && !countExistsQuery)
            {
                builder
                   .AppendLine()
                   .Append(" ORDER BY ")
                   .Append(_orders.JoinCollection());

                // At or above the compatibility level, paging is appended directly to ORDER BY.
                // FETCH NEXT is only valid after OFFSET, so Top with Offset 0 is handled by TOP
                // instead.
                if ((Offset > 0) && (compatibilityLevel >= SqlServerFeatures.DbLevelsFor[1]))
                {
                    builder.AppendFormat(" OFFSET {0} ROWS ", Offset);
                    if (Top > 0)
                    {
                        builder.AppendFormat(" FETCH NEXT {0} ROWS ONLY ", Top);
                    }
                }
            }

            if (_exceptQueries.Count > 0)
            {
                BuildSqlSubQueriesText(builder, _exceptQueries, UnionExceptIntersect.Except,
                    translateCommandAllToUnions: true);
            }

            if (_intersectQueries.Count > 0)
            {
                BuildSqlSubQueriesText(builder, _intersectQueries, UnionExceptIntersect.Intersect,
                    translateCommandAllToUnions: true);
            }

            // Returning here with the stop flag tells GetSqlText not to append OPTION hints, since
            // there is no union SELECT for them to follow.
            if (IsEmptyUnions || !ExistsSelectQuery)
            {
                needStopBuildText = true;
                return;
            }

            // MSSQL HINTs added to last SELECT in common/union/recursive except or intersect query too
            // but aren't finishing here
            if (ExistsSelectQuery)
            {
                BuildSqlSubQueriesText(builder, _selects, UnionExceptIntersect.Union,
                    translateCommandAllToUnions: true);
            }
        }
        #endregion

        #region Команды для конструкции запроса PostgreSQL

        /// <summary>
        /// PostgreSQL builder. The text is assembled in a separate builder, then appended to the
        /// caller's builder. CREATE/INSERT prefixes and the EXISTS wrapper are inserted at position
        /// 0 of that combined builder, so any text already in the caller's builder ends up after
        /// them.
        /// </summary>
        public override void GetPostgreSqlText(StringBuilder builder)
        {
            Context = Context ?? new QueryContext(this);
            BuildInitializeText(this.Database, this.Context);
            Context.PushInitTextToTopContext();

            StringBuilder selectQueryBuilder = new StringBuilder();
            StringBuilder fieldsQueryBuilder = new StringBuilder();
            AppendQueryName(selectQueryBuilder);
            AppendQueryRemarks(selectQueryBuilder);

            var parentAnonymousBlockQuery = ParentQuery as AnonymousBlockQueryBuilder;
            // A query that takes part in UNION/EXCEPT/INTERSECT, or that is nested under a parent
            // other than an anonymous block, must not put LIMIT/OFFSET at its own top level,
            // because they would apply to the combined result. It is wrapped as "SELECT aliases
            // FROM (...) AS "x"" instead. A query that is its parent's FROM subquery is already
            // wrapped by the parent.
            bool isNotEmptyQuery = !IsEmptyUnions || !IsEmptyExcepts || !IsEmptyIntersects || InExceptSection || InIntersectSection;
            bool isParentSubQuery = (ParentQuery as SelectQueryBuilder)?.SubQuery == this;
            var needInternalQuery = ((ParentQuery != null && parentAnonymousBlockQuery == null) || isNotEmptyQuery) &&
                                    (Top > 0 || Offset > 0) && !isParentSubQuery;

            // The WITH block goes in the temporary builder before the INTO prefix is inserted, so
            // the prefix ends up before WITH.
            _recursiveQueries?.GetPostgreSqlText(selectQueryBuilder);

            if ((Offset > 0) && (_orders.Count == 0))
            {
                throw new InvalidOperationException("Need at least one order field for using offset in select query");
            }

            if (!string.IsNullOrEmpty(_intoTableName))
            {
                if (_isIntoTableExist)
                {
                    selectQueryBuilder.Insert(0, "INSERT INTO " + _intoTableName + " ");
                }
                else if (_intoTemporaryTable)
                {
                    // PostgreSQL temporary tables either keep their rows or are dropped at commit.
                    // Oracle's equivalent choice is DELETE ROWS.
                    string preserveRows = _onCommitPreserveRows ? "PRESERVE ROWS" : "DROP";
                    selectQueryBuilder.Insert(0, "CREATE TEMPORARY TABLE " + _intoTableName + " ON COMMIT " + preserveRows + " AS ");
                }
                else
                {
                    selectQueryBuilder.Insert(0, "CREATE TABLE " + _intoTableName + " AS ");
                }
                selectQueryBuilder.AppendLine();
            }

            selectQueryBuilder.Append("SELECT ");


            // On PostgreSQL the hint text is placed directly after SELECT, not after the table
            // name.
            if (!string.IsNullOrEmpty(Hints))
            {
                selectQueryBuilder.Append(" " + Hints + " ");
            }
            if (Distinct && SupportsDistinct)
            {
                selectQueryBuilder.Append("DISTINCT ");
            }

            if ((_fields == null || _fields.Count == 0))
            {
                if (this.SelectMode == SelectMode.CountOnly)
                {
                    fieldsQueryBuilder.Append("Count(" + SelectAllField + ") \"Count\"");
                }
                else if (this.SelectMode == SelectMode.CheckExistence)
                {
                    fieldsQueryBuilder.Append(SelectAllField ?? "");
                }
                else
                {
                    fieldsQueryBuilder.Append(_selectAll);
                }
            }
            else
            {
                if (this.SelectMode == SelectMode.CountOnly)
                {
                    fieldsQueryBuilder.Append("Count(" + SelectAllField + ") \"Count\"");
                }
                else if (this.SelectMode == SelectMode.CheckExistence)
                {
                    fieldsQueryBuilder.Append(SelectAllField ?? "");
                }
                else
                {
                    fieldsQueryBuilder.Append(BuildFieldsText(true));
                }
            }

            // The wrapper's field list uses aliases, falling back to bare names, because the inner
            // query exposes only those.
            if (needInternalQuery)
            {
                builder
                    .Append(selectQueryBuilder)
                    .Append(BuildFieldsText(false))
                    .AppendLine()
                    .Append(" FROM (");
            }
            builder
                .Append(selectQueryBuilder)
                .Append(fieldsQueryBuilder);
            // From here on, the rest of the text goes straight into the caller's builder.
            selectQueryBuilder = builder;
            if (SubQuery != null)
            {
                if(_fields?.Count > 10)
                {
                    selectQueryBuilder.AppendLine();
                }

                selectQueryBuilder.AppendLine()
                    .Append(" FROM (" + SubQuery.GetPostgreSqlText() + ") " + Field(SelectAlias));
            }
            else if (!string.IsNullOrEmpty(TableName))
            {
                if (_fields?.Count > 10)
                {
                    selectQueryBuilder.AppendLine();
                }

                selectQueryBuilder.AppendLine()
                    .Append(" FROM " + TableNames.Join(", "));
            }

            foreach (Join join in _joins)
            {
                selectQueryBuilder.AppendLine();
                join.GetText(selectQueryBuilder);
            }

            if (Where.Count > 0)
            {
                selectQueryBuilder.AppendLine();
                Where.AppendText(selectQueryBuilder, "WHERE");
            }

            if (SelectMode != SelectMode.CountOnly)
            {
                if (_groups.Count > 0)
                    selectQueryBuilder
                        .AppendLine()
                        .Append(" GROUP BY ")
                        .Append(_groups.Join(", "));
            }
            if (SelectMode != SelectMode.CountOnly)
            {
                if (!_having.IsNullOrEmpty())
                {
                    selectQueryBuilder.AppendLine();
                    _having.AppendText(selectQueryBuilder, "HAVING");
                }
            }

            if ((_orders.Count > 0 && SelectMode != SelectMode.CountOnly && SelectMode != SelectMode.CheckExistence))
            {
                selectQueryBuilder
                    .AppendLine()
                    .Append(" ORDER BY ")
                    .Append(_orders.JoinCollection());
            }

            // LIMIT is added after ORDER BY and before OFFSET, which is the order PostgreSQL
            // requires.
            if (NoRequestRequired && DatabaseServer == DatabaseServerType.PostgreSql)
            {
                selectQueryBuilder.Append(" LIMIT 0 ");
            }
            else
            {
                if ((Top > 0) && (SelectMode != SelectMode.CountOnly && SelectMode != SelectMode.CheckExistence))
                {
                    selectQueryBuilder.AppendFormat(" LIMIT {0} ", Top);
                }

                if (SelectMode == SelectMode.CheckExistence)
                {
                    selectQueryBuilder.Append(" LIMIT 1 ");
                }
            }


            if ((Offset > 0) && (SelectMode != SelectMode.CountOnly))
            {
                selectQueryBuilder.AppendFormat(" OFFSET {0} ", Offset);
            }

            if (needInternalQuery)
            {
                // Inside an anonymous block, the wrapper takes the main query's alias or bare
                // table name, so outer references keep working. Otherwise a unique generated name
                // is used.
                if (parentAnonymousBlockQuery?.MainQuery != null)
                {
                    string alias = parentAnonymousBlockQuery.MainQuery.TableAlias;
                    if (string.IsNullOrEmpty(alias))
                    {
                        alias = CommonSqlExtensions.GetTableNameOnly(
                            Database.Schema, Database.DatabaseServer, parentAnonymousBlockQuery.MainQuery.TableName);
                    }
                    selectQueryBuilder.AppendFormat(") AS \"{0}\"", alias);
                }
                else
                {
                    selectQueryBuilder.AppendFormat(") AS \"{0}\"",
                        UniqueNaming.GenerateTempTableName());
                }
            }

            if (_exceptQueries.Count > 0)
            {
                BuildSqlSubQueriesText(selectQueryBuilder, _exceptQueries, UnionExceptIntersect.Except);
            }

            if (_intersectQueries.Count > 0)
            {
                BuildSqlSubQueriesText(selectQueryBuilder, _intersectQueries, UnionExceptIntersect.Intersect);
            }

            // The EXISTS wrapper covers everything built so far, including EXCEPT/INTERSECT.
            // Unions are appended after it, outside the wrapper.
            if (SelectMode == SelectMode.CheckExistence)
            {

                GetCheckExistencePostgreSqlText(selectQueryBuilder);
            }

            BuildSqlSubQueriesText(selectQueryBuilder, _selects, UnionExceptIntersect.Union,
                                   translateCommandAllToUnions: true);

            // Initialization text is put at the very front and the context is then soft-cleared,
            // so it is emitted once and not again by an enclosing query.
            if (Context.InitializeText.Length > 0)
            {
                selectQueryBuilder.Insert(0, Context.InitializeText);
                Context.SoftClear();
            }
        }

        #endregion

        #region Команды для конструкции запроса Oracle

        public override void GetOracleText(StringBuilder builder)
        {
            AppendQueryName(builder);
            AppendQueryRemarks(builder);

            // Unions are appended after the full SELECT, including any EXCEPT/INTERSECT that the
            // core builder already wrote.
            GetOracleText(builder, out _, true, false);
            if (IsEmptyUnions || !ExistsSelectQuery)
            {
                return;
            }

            BuildSqlSubQueriesText(builder, _selects, UnionExceptIntersect.Union, translateCommandAllToUnions: true);
        }

        /// <summary>
        /// Core Oracle text builder. excludedField is always created, empty when
        /// excludeSequenceFields is false. addRecursiveQuery controls whether the CTE block is
        /// written here.
        /// </summary>
        internal void GetOracleText(StringBuilder builder,
            out HashSet<int> excludedField, bool addRecursiveQuery = true, bool excludeSequenceFields = false)
        {
            excludedField = new HashSet<int>();

            // The INTO target is written first. Outside the InsertRows step the result creates a
            // table from the query. During InsertRows it inserts into the table created by the
            // previous step.
            if (!string.IsNullOrEmpty(_intoTableName))
            {
                if (_executingStep != IntoTemporaryTableExecutingSteps.InsertRows)
                {
                    if (_intoTemporaryTable)
                    {
                        var preserveRows = _onCommitPreserveRows ? "PRESERVE ROWS" : "DELETE ROWS";
                        builder.AppendLine("CREATE GLOBAL TEMPORARY TABLE " + _intoTableName + " ON COMMIT " + preserveRows + " AS");
                    }
                    else
                    {
                        builder.AppendLine("CREATE TABLE " + _intoTableName + " AS");
                    }
                }
                else
                {
                    builder.AppendLine("INSERT INTO " + _intoTableName);
                }
            }

            string hint = !string.IsNullOrEmpty(Hints) ? " " + Hints + " " : string.Empty;

            // Oracle pages an ordered query, or any query with an offset, by wrapping it in an
            // outer SELECT that filters on a ROW_NUMBER() column. An unordered query with only a
            // Top instead gets a plain ROWNUM condition in its own WHERE block, further down.
            bool needLimitWrapper = (Top > 0 && _orders.Count > 0) || Offset > 0;

            // The outer SELECT lists field aliases and not field expressions, because the inner
            // query has already computed the expressions under those aliases. Every field must
            // therefore carry an alias that is valid from outside.
            if (needLimitWrapper)
            {
                if (_fields == null || _fields.Count == 0)
                {
                    if (SelectMode == SelectMode.CountOnly)
                    {
                        builder.AppendLine("SELECT " + hint + "COUNT(" + SelectAllField + ") AS \"COUNT\" FROM (");
                    }
                    else if (SelectMode == SelectMode.CheckExistence)
                    {
                        builder.AppendLine("SELECT " + hint + SelectAllField + " FROM (");
                    }
                    else
                    {
                        builder.AppendLine("SELECT " + SelectAll + " FROM (");
                    }
                }
                else
                {
                    builder.Append("SELECT " + hint);

                    string qFields = _fields.Select(field => field.Alias).Join(", ");
                    builder
                        .Append(qFields)
                        .Append(" FROM (");
                }
            }

            // The WITH block is written after the outer wrapper opens, so it sits inside the
            // parentheses, directly before the SELECT that uses it.
            if (addRecursiveQuery && _recursiveQueries != null)
            {
                _recursiveQueries.GetOracleText(builder);
            }

            builder.Append("SELECT " + hint);

            if (Distinct && SupportsDistinct)
            {
                builder.Append("DISTINCT ");
            }

            if ((_fields == null || _fields.Count == 0))
            {
                if (this.SelectMode == SelectMode.CountOnly)
                {
                    builder.Append("COUNT(" + SelectAllField + ") AS \"COUNT\"");
                }
                else if (this.SelectMode == SelectMode.CheckExistence)
                {
                    builder.Append(SelectAllField ?? "");
                }
                else
                {
                    builder.Append(_selectAll);
                }
            }
            else
            {
                if (this.SelectMode == SelectMode.CountOnly)
                {
                    builder.Append("COUNT(" + SelectAllField + ") AS \"COUNT\"");
                }
                else if (this.SelectMode == SelectMode.CheckExistence)
                {
                    builder.Append(SelectAllField ?? "");
                }
                else
                {
                    for (int i = 0; i < _fields.Count; i++)
                    {
                        if (i > 0)
                        {
                            builder.Append(", ");
                        }

                        var fieldBuilder = new StringBuilder();
                        _fields[i].GetOracleText(fieldBuilder);
                        var fieldValue = fieldBuilder.ToString();
                        // Used when the field list is reused for an insert. A field ending in
                        // ".NEXTVAL" is replaced by the literal 0, and its index is reported in
                        // excludedField so the caller can deal with that column.
                        if (excludeSequenceFields && fieldValue.EndsWith(".NEXTVAL"))
                        {
                            builder.Append(0);
                            excludedField.Add(i);
                        }
                        else
                        {
                            builder.Append(fieldValue);
                        }
                    }
                }
            }

            // The row-number column is added only when the inner query returns rows. Count and
            // existence queries get no ordering column, so the outer filter still refers to it and
            // relies on the inner query returning it.
            if (needLimitWrapper)
            {
                if (this.SelectMode != SelectMode.CountOnly && SelectMode != SelectMode.CheckExistence)
                {
                    string orderByPart = _orders.JoinCollection();
                    string rowNumber = _orders.Count > 0 ? SysFunc.RowNumber(orderByPart) : "ROW_NUMBER() OVER (ORDER BY NULL)";
                    builder.AppendFormat(", " + rowNumber + " AS " + _rowNumberField);
                }
            }

            if (SubQuery != null)
            {
                if (_fields?.Count > 10)
                {
                    builder.AppendLine();
                }

                builder.AppendLine()
                    .Append(" FROM (" + SubQuery.GetOracleText() + ") " + Field(SelectAlias));
            }
            else if (string.IsNullOrEmpty(TableName))
            {
                builder.Append(" FROM DUAL");
            }
            else
            {
                if (_fields?.Count > 10)
                {
                    builder.AppendLine();
                }

                builder.AppendLine()
                    .Append(" FROM " + TableNames.Join(", "));
            }

            foreach (Join join in _joins)
            {
                builder.AppendLine();
                join.GetText(builder);
            }

            // The create-empty-table step adds an always-false filter, so CREATE TABLE ... AS
            // copies only the column layout. Any other WHERE terms are dropped for that statement.
            // The rows are filled in the following InsertRows step.
            if (_executingStep == IntoTemporaryTableExecutingSteps.CreateEmptyTable)
            {
                builder.AppendLine().AppendLine("WHERE 1 = 0");
            }
            else if (Where.Count > 0 || ((Top > 0 || Offset > 0) && !needLimitWrapper))
            {
                StringBuilder rownumTerms = null;
                // An existence check needs only one row, so Top is forced to 1 while the ROWNUM
                // terms are built. FixValue restores the original Top when the using block ends,
                // so the builder's own state is unchanged afterwards.
                int fixTop = SelectMode == SelectMode.CheckExistence ? 1 : Top;
                using (new FixValue<int>(this, nameof(Top), fixTop))
                {
                    if (Top > 0 || Offset > 0)
                    {
                        if (!needLimitWrapper)
                        {
                            rownumTerms = new StringBuilder();
                            GetOracleRownumTerms(rownumTerms, rownum: "ROWNUM");
                        }
                    }
                }

                builder.AppendLine();
                Where.AppendText(builder, "WHERE", rownumTerms?.ToString());
            }

            if (SelectMode != SelectMode.CountOnly)
            {
                if (_groups.Count > 0)
                    builder
                        .AppendLine()
                        .Append(" GROUP BY ")
                        .Append(_groups.Join(", "));
            }
            if (SelectMode != SelectMode.CountOnly)
            {
                if (!_having.IsNullOrEmpty())
                {
                    builder.AppendLine();
                    _having.AppendText(builder, "HAVING");
                }
            }

            // ORDER BY is written here only when there is no paging. With paging, the order lives
            // inside ROW_NUMBER() in the wrapper, and repeating it would have no effect on the
            // filtered result.
            if ((_orders.Count > 0) && (Top <= 0) && (Offset <= 0))
            {
                if (this.SelectMode != SelectMode.CountOnly && this.SelectMode != SelectMode.CheckExistence)
                    builder
                        .AppendLine()
                        .Append(" ORDER BY ")
                        .Append(_orders.JoinCollection());
            }

            if (_exceptQueries.Count > 0)
            {
                BuildSqlSubQueriesText(builder, _exceptQueries, UnionExceptIntersect.Except,
                    translateCommandAllToUnions: true);
            }

            if (_intersectQueries.Count > 0)
            {
                BuildSqlSubQueriesText(builder, _intersectQueries, UnionExceptIntersect.Intersect,
                    translateCommandAllToUnions: true);
            }

            // Closes the wrapper opened at the start and filters on the row-number column. EXCEPT
            // and INTERSECT blocks are emitted before this, so they end up inside the wrapper.
            if (needLimitWrapper)
            {
                builder.AppendLine().Append(") WHERE ");
                GetOracleRownumTerms(builder, _rowNumberField);
            }

            // Wraps the whole text built so far, including any CREATE/INSERT prefix, in "SELECT 1
            // AS "EXISTS" FROM DUAL WHERE EXISTS (...)".
            if (SelectMode == SelectMode.CheckExistence)
            {
                GetCheckExistenceOracleText(builder);
            }
        }

        /// <summary>
        /// Writes the paging bounds against the given row-number column, for example Top 10 and
        /// Offset 20 give "ROWNUM &lt;= 30 AND ROWNUM &gt; 20". The upper bound adds Offset because
        /// the numbering starts from the first row and not from the first returned row. With Top 0
        /// only the lower bound is written, and with Offset 0 only the upper bound.
        /// </summary>
        private void GetOracleRownumTerms(StringBuilder builder, string rownum)
        {
            if(Top > 0)
            {
                builder.Append(rownum)
                       .Append(" <= ")
                       .Append(Top + (Offset > 0 ? Offset : 0));
            }

            if(Offset > 0)
            {
                if(Top > 0)
                {
                    builder.Append(" AND ");
                }

                builder.Append(rownum)
                    .Append(" > ")
                    .Append(Offset);
            }
        }

        /// <summary>
        /// With addFullFieldNames, fields are rendered as full expressions for the current server.
        /// Otherwise the alias is used, then the bare name, which is what an outer wrapper query
        /// can refer to. An unknown server type renders nothing for each field.
        /// </summary>
        private StringBuilder BuildFieldsText(bool addFullFieldNames)
        {
            var sb = new StringBuilder();
            if(_fields.IsNullOrEmpty())
            {
                return sb;
            }

            DatabaseServerType serverType = Database.DatabaseServer;
            for(int i = 0; i < _fields.Count; i++)
            {
                if(i > 0)
                {
                    sb.Append(", ");
                }

                if (addFullFieldNames)
                {
                    GetFieldText(sb, _fields[i], serverType);
                }
                else
                {
                    string fieldName = _fields[i].Alias;
                    if (string.IsNullOrEmpty(fieldName))
                    {
                        fieldName = _fields[i].NameOnly;
                    }
                    // A value field with neither alias nor name is written as its value
                    // expression, so the column count still matches.
                    if (string.IsNullOrEmpty(fieldName) && _fields[i] is ValueField valueField)
                    {
                        // такого справедливо не может произойти, но если вдруг, присваиваем значение из константы
                        GetFieldText(sb, valueField, serverType);
                    }
                    else
                    {
                        sb.Append(fieldName);
                    }
                }
            }
            return sb;
        }

        private static void GetFieldText(StringBuilder builder, QueryField field, DatabaseServerType platform)
        {
            switch (platform)
            {
                case DatabaseServerType.SqlServer:
                    field.GetSqlText(builder);
                    break;
                case DatabaseServerType.Oracle:
                    field.GetOracleText(builder);
                    break;
                case DatabaseServerType.PostgreSql:
                    field.GetPostgreSqlText(builder);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Wraps the whole built text in "SELECT EXISTS (...)". It must run after every other part,
        /// including any CREATE/INSERT prefix, has been written.
        /// </summary>
        protected static void GetCheckExistencePostgreSqlText(StringBuilder builder)
        {
            builder
                .Insert(0, "SELECT EXISTS (")
                .Append(')');
        }

        protected static void GetCheckExistenceOracleText(StringBuilder builder)
        {
            builder
                .Insert(0, "SELECT 1 AS \"EXISTS\" FROM DUAL WHERE EXISTS (")
                .Append(')');
        }
        #endregion

        /// <summary>
        /// On Oracle, an INTO-table query with parameters runs in two statements. The first creates
        /// the empty table; during it, NullifyParameters is true. The second inserts the rows. The
        /// finally block always resets the step to Normal, so a failed run never leaves the builder
        /// producing step-specific text.
        /// </summary>
        public override int ExecuteNonQuery(bool inSeparateSession = false, IsolationLevel isolationLevel = IsolationLevel.Unspecified)
        {
            try
            {
                if (Database.DatabaseServer == DatabaseServerType.Oracle)
                {
                    if (!string.IsNullOrEmpty(_intoTableName))
                    {
                        if (Parameters.Count > 0)
                        {
                            _executingStep = IntoTemporaryTableExecutingSteps.CreateEmptyTable;

                            // ToString() is read while the step is CreateEmptyTable, so this text
                            // contains CREATE TABLE ... WHERE 1 = 0.
                            Database.Execute(ExecuteType.NonQuery, ToString(), null, System.Data.CommandType.Text, -1, string.Empty, 1);

                            _executingStep = IntoTemporaryTableExecutingSteps.InsertRows;
                        }
                    }
                }

                return base.ExecuteNonQuery(inSeparateSession, isolationLevel);
            }
            finally
            {
                _executingStep = IntoTemporaryTableExecutingSteps.Normal;
            }
        }

        /// <summary>
        /// Возвращает данные, определяющие результат выполнения SQL-запроса.
        /// </summary>
        /// <param name="startRecord">Индекс начальной строки запроса. Данное значение является обязательным для запросов SQL,
        /// в которых использовался параметр 'ORDER BY'.</param>
        /// <param name="maxRecords">Предельное количество записей. Данное значение является обязательным для запросов SQL,
        /// в которых использовался параметр 'ORDER BY'.</param>
        /// <returns>Возвращает значение типа <see cref="DataTable"/>, содержащее данные, определяющие результат выполнения SQL-запроса.</returns>
        public DataTable ReadDataTable(int startRecord, int maxRecords)
        {
            // The text is built for the current server. startRecord and maxRecords are passed to
            // the gateway with the query parameters.
            string queryText = Database.DatabaseServer switch
            {
                DatabaseServerType.SqlServer => GetSqlText(),
                DatabaseServerType.PostgreSql => GetPostgreSqlText(),
                DatabaseServerType.Oracle => GetOracleText(),
                _ => throw new PlatformNotSupportedException($"{nameof(Database)}.{nameof(DatabaseGateway.DatabaseServer)} = {Database.DatabaseServer}"),
            };

            return Database.ReadDataTable(queryText,
                GetParametersSnapshot(), startRecord, maxRecords);
        }

        /// <summary>
        /// Возвращает данные, определяющие результат выполнения SQL-запроса.
        /// </summary>
        public IEnumerable<T> ReadAll<T>(Func<DbDataReader, T> resultSelector)
        {
            using (DbDataReader reader = ExecuteReader())
            {
                while (reader.Read())
                {
                    yield return resultSelector(reader);
                }
            }
        }

        /// <summary>
        /// See base class summary.
        /// </summary>
        public override void OnDatabaseChanging(DatabaseGateway database, DatabaseGateway prevDatabase)
        {
            const string queryError = "{0} >>> '{1}'";
            // Parameters already created are server-specific objects, so moving a query with
            // parameters to a server whose parameter type differs is refused. Only the first
            // parameter is checked.
            if (HasParameters && database != null &&
                !database.DatabaseServer.IsPlatformParameter(Parameters[0]))
            {
                throw new PlatformNotSupportedException(
                    string.Format(queryError, Parameters[0].GetType(), database.DatabaseServer));
            }

            // Nested parts move to the new database together with this query.
            _exceptQueries.ForEach(x => x.Database = database);
            _intersectQueries.ForEach(x => x.Database = database);

            if (_subQuery != null)
            {
                _subQuery.Database = database;
            }

            _selects?.ForEach(select => select.Database = database);
            _recursiveQueries?.RecursiveQueries.ForEach(cteQuery => cteQuery.Database = database);

            _joins?.ForEach(join => join.CrossQueryDatabase = database);
        }

        /// <summary>
        /// Префикс к строке соединения
        /// - используется в запросах для доступа к полям дешифруемых таблиц.
        /// </summary>
        public virtual string Authenticator
        {
            // From a table text such as "[dbo].[Docs] [d]", the alias after the last "] [" or ")
            // [" is taken, giving "[d]", followed by "." and the naming's form of the
            // authenticator field. Repeated spaces are collapsed first, so the search finds the
            // separator. If nothing is found, the whole table text is used as the prefix; it only
            // falls back to the bare field name when the table text is empty.
            get
            {
                string tableName = (TableName ?? string.Empty).Replace("  ", " ");
                while (tableName.Contains("  "))
                {
                    tableName = tableName.Replace("  ", " ");
                }

                var lastIndex = tableName.LastIndexOf("] [", StringComparison.Ordinal);
                if (lastIndex < 0)
                    lastIndex = tableName.LastIndexOf(") [", StringComparison.Ordinal);
                if (lastIndex > 0)
                {
                    tableName = tableName.Substring(lastIndex + 2).Trim();
                }

                return string.IsNullOrEmpty(tableName)
                    ? _authenticator
                    : string.Format(tableName + "." + Database.Naming.GetFieldName(_authenticator));
            }
            set
            {
                _authenticator = value;
            }
        }

        private bool _isFixed;
        private List<OrderByField> _fixedOrders;
        private HashSet<string> _fixedGroups;
        private List<QueryField> _fields = new List<QueryField>(30);
        private List<Join> _joins = new List<Join>(5);
        private List<OrderByField> _orders = new List<OrderByField>(3);
        private HashSet<string> _groups = new HashSet<string>(3);
        /// <summary>
        /// The union items, EXCEPT queries and INTERSECT queries are rendered after the main SELECT
        /// in that order on SQL Server.
        /// </summary>
        private readonly List<Query> _selects = new List<Query>(3);
        private readonly List<SelectQueryBuilder> _exceptQueries = new List<SelectQueryBuilder>(3);
        private readonly List<SelectQueryBuilder> _intersectQueries = new List<SelectQueryBuilder>(3);

        #region ICloneable & IFixedForClone Members
        public List<string> TableNames { get; set; } = new List<string>(1);
        public bool SupportsDistinct { get; set; } = true;
        public string Hints { get; set; } = string.Empty;
        /// <summary>
        /// create table on hard disk in tempdb database.
        /// </summary>
        private bool _intoTemporaryTable = true;
        public string SelectAllField { get; set; } = SelectAll;

        // Для SQL-запросов, требующих инициализации.
        public List<IInitializedQueryItem> InitializationQueries { get; } = new List<IInitializedQueryItem>(4);

        public string TemporaryTableName => _intoTableName;

        /// <summary>
        /// On SQL Server a name starting with '#' is already a session temporary table and is kept
        /// as given. Any other name goes through the temporary-name or table-name conversion. An
        /// empty name clears the target and its flags.
        /// </summary>
        public SelectQueryBuilder IntoTable(string tableName, bool intoTemporaryTable = true, bool onCommitPreserveRows = true, bool isTableExist = false)
        {
            _intoTemporaryTable = intoTemporaryTable;

            if (!string.IsNullOrEmpty(tableName))
            {
                string tableOnly = Database.Naming.GetTableNameOnly(tableName);
                tableOnly = CommonSqlExtensions.RemoveParentheses(tableOnly);
                if ((DatabaseServer == DatabaseServerType.SqlServer) && (tableOnly[0] == '#'))
                {
                    _intoTableName = tableName;
                }
                else
                {
                    _intoTableName = _intoTemporaryTable ? CommonSqlExtensions.GetTempTableName(Database, tableName) : Table(tableName);
                }

                _onCommitPreserveRows = onCommitPreserveRows;
                _isIntoTableExist = isTableExist;
            }
            else
            {
                _intoTableName = null;
                _onCommitPreserveRows = false;
                this._isIntoTableExist = false;
            }

            return this;
        }

        public virtual bool EncryptionSupported { get; set; } = true;

        /// <summary>
        /// Устанавливает значение, определяющее количество записей, которые будут возвращены выбранным запросом.
        /// </summary>
        /// <param name="topValue">Количество возвращаемых записей.</param>
        public SelectQueryBuilder SetTop(int topValue)
        {
            this.Top = topValue;
            return this;
        }

        /// <summary>
        /// Очищает значение, определяющее количество записей, которые будут возвращены выбранным запросом.
        /// </summary>
        public SelectQueryBuilder ClearTop()
        {
            this.Top = 0;
            return this;
        }

        public void RemoveFieldAt(int index)
        {
            _fields.RemoveAt(index);
        }

        public SelectQueryBuilder ClearFields()
        {
            _fields.Clear();
            return this;
        }

        public SelectQueryBuilder ClearGroups()
        {
            _groups.Clear();
            return this;
        }

        private string _authenticator = "s_Guid";
        private string _intoTableName;
        private bool _isIntoTableExist;
        /// <summary>
        /// Reading Having creates an empty block if needed, so reading the property is never null.
        /// The setter replaces null with an empty block and makes this query its parent.
        /// </summary>
        public TermBlock Having
        {
            get
            {
                if (_having == null)
                {
                    _having = new TermBlock(this);
                }
                return _having;
            }
            internal set
            {
                _having = value ?? new TermBlock(this);
                if (_having is IQueryItemWithParent part)
                {
                    part.ParentQuery = this;
                }
            }
        }
        public bool HasSorting => _orders.Count > 0;

        /// <summary>
        /// Setting null drops every CTE, not only the first. A non-null value is put first in the
        /// list.
        /// </summary>
        public CTEQueryBuilder RecursiveQuery
        {
            get => _recursiveQueries?.RecursiveQueries?.FirstOrDefault();
            set
            {
                if (value == null)
                {
                    _recursiveQueries = null;
                    return;
                }

                if (RecursiveQueries.IsEmpty)
                {
                    RecursiveQueries.AddCteQuery(value);
                    return;
                }

                RecursiveQueries.InsertCteQuery(0, value);
            }
        }

        private CteMultiQueriesBuilder _recursiveQueries;

        /// <summary>
        /// Используется как коллекция рекурсивных запросов (WITH)
        /// для корректировки поддержки кросс-платформности.
        /// </summary>
        public CteMultiQueriesBuilder RecursiveQueries
        {
            get {
                if (_recursiveQueries == null)
                {
                    _recursiveQueries = new CteMultiQueriesBuilder(this)
                    {
                        Context = Context
                    };
                }
                return _recursiveQueries;
            }
        }
        public List<CTEQueryBuilder> RecursiveQueriesList => RecursiveQueries.RecursiveQueries;

        private bool _onCommitPreserveRows;
        /// <summary>
        /// True only during the create-empty-table step, while the parameterless create statement
        /// runs.
        /// </summary>
        protected override bool NullifyParameters => (_executingStep == IntoTemporaryTableExecutingSteps.CreateEmptyTable);

        public void AddRecursiveQuery(CTEQueryBuilder query)
        {
            RecursiveQueries.AddCteQuery(query);
        }

        /// <summary>
        /// Создаёт запрос для рекурсивного SELECT. Перед оператором SELECT будет поставлено
        /// ключевое слово WITH с указанным именем.
        /// </summary>
        /// <param name="tableName">Имя таблицы в операторе WITH.</param>
        /// <returns>Возвращает объект типа <see cref="CTEQueryBuilder"/>, добавленный в коллекцию.</returns>
        public CTEQueryBuilder CreateRecursiveQuery(string tableName)
        {
            return RecursiveQueries.CreateCteQuery(tableName);
        }

        /// <summary>
        /// Создаёт запрос для рекурсивного SELECT. Перед оператором SELECT будет поставлено
        /// ключевое слово WITH с указанным именем.
        /// </summary>
        /// <param name="tableName">Имя таблицы в операторе WITH.</param>
        /// <returns>Возвращает объект типа <see cref="CTEQueryBuilder"/>, добавленный в начало
        /// коллекции.</returns>
        public CTEQueryBuilder PrependRecursiveQuery(string tableName)
        {
            return RecursiveQueries.CreateCteQuery(tableName, 0);
        }

        /// <summary>
        /// Создаёт запрос для рекурсивного SELECT. Перед оператором SELECT будет поставлено
        /// ключевое слово WITH с указанным именем и указанием временной
        /// таблицы - для ручного указания имени временной рекурсивной таблицы.
        /// </summary>
        /// <param name="tableName">Имя таблицы в операторе WITH.</param>
        /// <param name="localTempTableName">Для установки вручную имени локальной таблицы рекурсии.</param>
        /// <returns>Возвращает объект типа <see cref="CTEQueryBuilder"/>, добавленный в коллекцию.</returns>
        public CTEQueryBuilder CreateRecursiveQuery(string tableName, string localTempTableName)
        {
            CTEQueryBuilder recursiveQuery = CreateRecursiveQuery(tableName);
            if (!string.IsNullOrEmpty(localTempTableName))
            {
                recursiveQuery.LocalTemporaryTableName = localTempTableName;
            }
            return recursiveQuery;
        }

        /// <summary>
        /// The subquery becomes the body of a new CTE. Its field aliases become the CTE columns
        /// only when the CTE has no columns yet.
        /// </summary>
        public CTEQueryBuilder AddRecursiveQuery(SelectQueryBuilder subQuery, string tableName,
            bool addFieldsFromSubQuery, ParameterTypeId subQueryFieldsType = CTEQueryBuilder.Field.DefaultType)
        {
            CTEQueryBuilder recursiveQuery = RecursiveQueries.CreateCteQuery(tableName);
            recursiveQuery.RecursiveUnion.AddSelectQuery(subQuery, true);

            if (addFieldsFromSubQuery && recursiveQuery.FieldCount == 0 && subQuery.FieldCount > 0)
            {
                foreach (QueryField field in subQuery.Fields)
                {
                    recursiveQuery.AddField(field.Alias, subQueryFieldsType, false);
                }
            }

            return recursiveQuery;
        }

        /// <summary>
        /// Выполняет поиск юнитов запроса по наименованию таблицы.
        /// </summary>
        /// <param name="tableName">Наименование таблицы</param>
        /// <returns>Найденный в коллекции RecursiveQueries юнит запроса</returns>
        public CTEQueryBuilder FindRecursiveQuery(string tableName)
        {
            if (string.IsNullOrEmpty(tableName) || (_recursiveQueries == null) || _recursiveQueries.IsEmpty)
            {
                return null;
            }

            string tableNameToFind = CommonSqlExtensions.GetTableNameOnly(Database.Schema, Database.DatabaseServer, tableName);
            return _recursiveQueries.RecursiveQueries
                .Find(cte => string.Compare(CommonSqlExtensions.GetTableNameOnly(Database.Schema, Database.DatabaseServer, cte.Table), tableNameToFind, StringComparison.CurrentCultureIgnoreCase) == 0);
        }

        #region Unions
        public bool All { get; set; }
        public bool IsEmptyUnions => _selects.Count == 0;

        internal bool IsEmptyExcepts => _exceptQueries.Count == 0;

        internal bool IsEmptyIntersects => _intersectQueries.Count == 0;

        internal bool InExceptSection { get; set; }

        internal bool InIntersectSection { get; set; }

        public bool ExistsSelectQuery
        {
            get
            {
                if (IsEmptyUnions)
                {
                    return false;
                }

                // The condition passes any SELECT, so this is true once a SELECT appears anywhere
                // in the union tree.
                return FindSelect(q => q is SelectQueryBuilder) != null;
            }
        }

        public bool ExistsSelectRecursiveQuery
        {
            get
            {
                if (IsEmptyUnions)
                {
                    return false;
                }

                return FindSelect(q => q is SelectQueryBuilder cQuery && cQuery.RecursiveQuery != null) != null;
            }
        }

        public bool ExistsRecursiveQueryLocalTable
        {
            get
            {
                if (IsEmptyUnions)
                {
                    return false;
                }

                return FindSelect(q => q is SelectQueryBuilder cQuery && cQuery.RecursiveQuery != null && !string.IsNullOrEmpty(cQuery.RecursiveQuery.LocalTemporaryTableName)) != null;
            }
        }

        #endregion

        public SelectMode SelectMode { get; set; }

        public SelectQueryBuilder SetSelectMode(SelectMode mode)
        {
            this.SelectMode = mode;
            return this;
        }

        public bool NoRequestRequired { get; set; }

        public IEnumerator<Query> GetEnumerator()
        {
            return _selects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _selects.GetEnumerator();
        }

        /// <summary>
        /// Создаёт копию данного запроса.
        /// </summary>
        /// <returns>Копия запроса типа <see cref="SelectQueryBuilder"/>.</returns>
        public virtual object Clone()
        {
            SelectQueryBuilder copy = SubQuery == null
                ? Create(TableName, Database)
                : new SelectQueryBuilder(Database) { SelectAlias = SelectAlias };

            copy.All = All;
            copy._authenticator = _authenticator;
            copy.EncryptionSupported = EncryptionSupported;
            copy._exceptQueries.AddRange(_exceptQueries
                .Select(query => CloneHelper.Clone(query, FixedForCloning) as SelectQueryBuilder));
            copy._intersectQueries.AddRange(_intersectQueries
                .Select(query => CloneHelper.Clone(query, FixedForCloning) as SelectQueryBuilder));
            copy._subQuery = CloneHelper.Clone(_subQuery, FixedForCloning) as SelectQueryBuilder;
            copy._fields = CloneHelper.Clone(_fields, FixedForCloning) as List<QueryField>;
            // Groups are always copied as strings. A fixed query copies its snapshot taken when it
            // was fixed.
            copy._groups = CloneHelper.Clone(FixedForCloning ? _fixedGroups : _groups, false) as HashSet<string>;
            copy._fixedGroups = FixedForCloning ? CloneHelper.Clone(copy._groups, false) as HashSet<string> : copy._groups;
            copy._joins = CloneHelper.Clone(_joins, FixedForCloning) as List<Join>;
            // The order list is copied, so adding or clearing orders on one query does not change
            // the other. Context is shared.
            copy._orders = new List<OrderByField>(_orders);
            copy._fixedOrders = copy._orders;
            copy.Context = Context;
            copy.CommandTimeout = CommandTimeout;
            copy.Distinct = Distinct;
            copy.SupportsDistinct = SupportsDistinct;
            copy.Offset = Offset;
            // The parameter list is cloned without the fixed flag. Nested clones keep whatever
            // parameter lists they were cloned with.
            copy.Parameters = CloneHelper.Clone(Parameters, false) as List<DbParameter>;
            copy.Top = Top;
            copy.MaxRecursionLevel = MaxRecursionLevel;
            copy.Where = CloneHelper.Clone(Where, FixedForCloning) as TermBlock;
            copy.Having = CloneHelper.Clone(_having, FixedForCloning) as TermBlock;
            copy.QueryName = QueryName;
            copy.Hints = Hints;
            copy.SelectMode = SelectMode;

            if (Options != null)
            {
                copy.Options = new HashSet<string>(Options);
            }

            // Set directly, bypassing the property, so the copy's parts are not walked again.
            copy._isFixed = FixedForCloning;

            // Cloned fields and joins still point to the original query as parent until they are
            // re-pointed here.
            copy._fields?.ForEach(field =>
            {
                if (field is IQueryItemWithParent fieldWithParent)
                {
                    fieldWithParent.ParentQuery = copy;
                }
            });
            copy._joins?.ForEach(join =>
            {
                if (join is IQueryItemWithParent joinWithParent)
                {
                    joinWithParent.ParentQuery = copy;
                }
            });

            // The copy only gets CTEs when the original has its own collection.
            if (_recursiveQueries != null)
            {
                copy._recursiveQueries = CloneHelper.Clone(_recursiveQueries, false) as CteMultiQueriesBuilder;
            }

            return copy;
        }

        /// <summary>
        /// Changing the parent recreates the context, so initialization text collects at the new
        /// top.
        /// </summary>
        Query IQueryItemWithParent.ParentQuery
        {
            get => ParentQuery;
            set
            {
                ParentQuery = value as QueryBuilder;
                CreateContext();
            }
        }
        #endregion

        /// <summary>
        /// Этапы для исполнения рассматриваемого запроса в условиях   использования
        /// временной таблицы как результата запроса. Для Oracle необходимо заточить исключительно
        /// под него запрос.
        /// </summary>
	    private IntoTemporaryTableExecutingSteps _executingStep;

	    private enum IntoTemporaryTableExecutingSteps
	    {
            Normal,
            CreateEmptyTable,
            InsertRows
	    }

        /// <summary>
        /// Collects initialization text from every nested part into one context. When suppression
        /// is on, only the base part is added.
        /// </summary>
        public override void BuildInitializeText(DatabaseGateway database, QueryContext context)
        {
            base.BuildInitializeText(database, context);

            if(SuppressInitializeTextBuilding)
            {
                return;
            }

            InitializationQueries?.ForEach(query => context.AddInitializeText(query.ToString()));

            _selects?.ForEach(select => select.BuildInitializeText(database, context));
            _recursiveQueries?.RecursiveQueries?.ForEach(cte => cte.BuildInitializeText(database, context));
            _joins?.ForEach(join => join.BuildInitializeText(database, context));
            _having?.BuildInitializeText(database, context);

           _exceptQueries.ForEach(x => x.BuildInitializeText(database, context));
           _intersectQueries.ForEach(x => x.BuildInitializeText(database, context));

            _subQuery?.BuildInitializeText(database, context);
        }

        #region Jobs with Joins Mapping

        public SelectQueryBuilderJoinsMap JoinsMapping { get; set; }

        public SelectQueryBuilder EnableJoinsMapping(string mainGroupAlias)
        {
            if (JoinsMapping == null)
            {
                JoinsMapping = new SelectQueryBuilderJoinsMap(this, mainGroupAlias);
            }

            return this;
        }
        public SelectQueryBuilder EnableJoinsMapping(ParameterGroup mainGroup, string mainGroupAlias)
        {
            if (JoinsMapping == null)
            {
                JoinsMapping = new SelectQueryBuilderJoinsMap(this, mainGroup, mainGroupAlias);
            }

            return this;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public MappingBaseJoin TryAddJoinMapping(MappingBaseJoin joinMapping)
        {
            return JoinsMapping?.AddJoin(joinMapping);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public MappingBaseJoin TryAddJoinMapping(Join joinMapping,
            SelectQueryBuilder innerSelect, string previousGroupAlias, bool isTemporaryJoin)
        {
            return JoinsMapping?.AddJoin(joinMapping, innerSelect, previousGroupAlias, isTemporaryJoin);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public MappingBaseJoin TryAddJoinMapping(Join joinMapping,
            string joinedTableName, string previousGroupAlias = "", bool isTemporaryJoin = false)
        {
            return JoinsMapping?.AddJoin(joinMapping, joinedTableName, previousGroupAlias, isTemporaryJoin);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public MappingBaseJoin TryAddJoinMapping(Join joinMapping,
            ParameterGroup joinedGroup, string previousGroupAlias = "")
        {
            return JoinsMapping?.AddJoin(joinMapping, joinedGroup, previousGroupAlias);
        }
        #endregion
    }
}
