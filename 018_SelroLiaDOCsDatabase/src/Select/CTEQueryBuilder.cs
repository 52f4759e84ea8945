/*
 * Builds one common table expression, a named CTE with a column list whose body is a Union, and
 * renders it as SQL Server, Oracle or PostgreSQL text. The constructor binds it to an owning
 * QueryBuilder, shares that builder's gateway and parameters with a new union, and may turn an
 * auto-alias marker in the table name into a generated temporary table name registered with the
 * owner. Columns added through the AddField overloads give both the CTE column list and, for SQL
 * Server only, an optional table variable declaration with copy statements and a local temporary
 * table copy. Clone rebuilds the object through the constructor, copies fields, flags and names,
 * then attaches a cloned union. FixedForCloning is pushed down to every field.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Interfaces;

namespace SelroLia.DOCs.Database.Select
{
    /// <summary>
    /// Построитель ОТВ запроса
    /// </summary>
    public class CTEQueryBuilder : CteBaseQueryBuilder, IQueryItemWithParent, IFixedForClone
    {
        /// <summary>
        /// Поле запроса
        /// </summary>
        public class Field : IFixedForClone
        {
            /// <summary>
            /// Backing value for FixedForCloning; nothing else in the field reads it.
            /// </summary>
            private bool _isFixed;


            /// <summary>
            /// Тип поля по умолчанию
            /// </summary>
            public const ParameterTypeId DefaultType = ParameterTypeId.Text;

            /// <summary>
            /// Имя поля
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Тип поля
            /// </summary>
            public ParameterTypeId Type { get; set; }

            /// <summary>
            /// Является ключевым полем
            /// </summary>
            public bool IsPrimaryKey { get; set; }

            /// <summary>
            /// Writes one column declaration for DECLARE ... TABLE: the name, the lower-cased
            /// SqlDbType enum name mapped from Type, and " PRIMARY KEY" when flagged. For example,
            /// Name "Id", a type mapping to SqlDbType.Int and the key flag give "Id int PRIMARY
            /// KEY".
            /// </summary>
            public void GetDeclareNameSql(StringBuilder builder)
            {
                builder.Append(Name);
                builder.Append(' ');
                builder.Append(Type.GetSqlDbType().ToString().ToLower());
                if (IsPrimaryKey)
                {
                    builder.Append(" PRIMARY KEY");
                }
            }

            /// <summary>
            /// Имя поля
            /// </summary>
            /// <returns>Имя поля</returns>
            public override string ToString()
            {
                // Returning Name lets string.Join over the field list produce the column list used
                // in every dialect.
                return Name;
            }

            #region IFixedForClone Members

            public bool FixedForCloning
            {
                get { return _isFixed; }
                set { _isFixed = value; }
            }

            #endregion
        }

        /// <summary>
        /// List order is the column order in every emitted list and declaration; duplicates are not
        /// rejected.
        /// </summary>
        private List<Field> _fields = new List<Field>();

        /// <summary>
        /// Включена ли секция
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <inheritdoc />
        internal bool AddWithPreffix { get; set; } = true;

        /// <summary>
        /// Создание построителя ОТВ
        /// </summary>
        /// <param name="tableName">Имя таблицы</param>
        /// <param name="owner">Построитель запроса</param>
        public CTEQueryBuilder(string tableName, QueryBuilder owner)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException(nameof(tableName));
            }
            if (owner == null)
            {
                throw new ArgumentNullException(nameof(owner));
            }

            // The union is created against the owner's gateway, so a missing gateway is rejected
            // here.
            if (owner.Database == null)
            {
                throw new InvalidOperationException(nameof(Database));
            }

            // Must run before the name generation below: it also makes the owner the naming owner,
            // so generated ids come from the top of the owner's chain rather than this object's
            // own counter.
            ParentQuery = owner;

            // The union shares the owner's parameter collection, and aliases generated inside it
            // go through this builder up to the same top owner.
            RecursiveUnion = new Union(owner.Database)
            {
                Parameters = owner.Parameters,
                NamingOwner = this,
                ParentQuery = owner
            };

            // An exact marker becomes "recursive_" plus the next id, e.g. "recursive_3". A marker
            // inside a name is replaced by the bare id, e.g. "tree_%%AutoAlias%%" becomes
            // "tree_4". In both cases the name is registered with the owner as temporary.
            if (tableName == "%%AutoAlias%%")
            {
                tableName = owner.Table(GenerateUniqueAlias("recursive"), temporary: true);
            }
            else if (tableName.Contains("%%AutoAlias%%"))
            {
                tableName = owner.Table(tableName.Replace("%%AutoAlias%%", GenerateUniqueId().ToString()), temporary: true);
            }

            Table = tableName;
        }

        /// <summary>
        /// Шлюз к базе данных
        /// </summary>
        public DatabaseGateway Database
        {
            // The gateway lives on the union; setting it when there is no union has no effect.
            get { return RecursiveUnion?.Database; }
            set
            {
                if (RecursiveUnion != null)
                {
                    RecursiveUnion.Database = value;
                }
            }
        }

        /// <summary>
        /// Родительский запрос
        /// </summary>
        public Query ParentQuery
        {
            get
            {
                return _parentQuery;
            }
            set
            {
                _parentQuery = value;
                NamingOwner = _parentQuery;
            }
        }
        private Query _parentQuery;

        /// <summary>
        /// Самый верхний запрос
        /// </summary>
        public Query TopParent
        {
            // Yields the parent's own top parent, or the parent itself when it has none, or null
            // with no parent.
            get { return ParentQuery?.TopParent ?? ParentQuery; }
        }

        /// <summary>
        /// Содержит ли самый верхней запрос родительский запрос
        /// </summary>
        /// <param name="query">Запрос</param>
        /// <returns>Ответ на вопрос</returns>
        public bool ContainsParentQuery(Query query)
        {
            return ParentQuery?.ContainsParentQuery(query) ?? false;
        }

        /// <summary>
        /// Имя таблицы
        /// </summary>
        public string Table { get; set; }

        /// <summary>
        /// Имя таблицы переменной
        /// </summary>
        public bool CreateTableVariable
        {
            // The flag is derived from whether a variable name is stored, so there is no separate
            // boolean to keep in sync.
            get { return !string.IsNullOrEmpty(_tableVariableName); }
            set
            {
                // Ignored unless the parent's server is SQL Server, and it needs ParentQuery to be
                // set. The name is derived from Table at this moment, e.g. "[tree]" gives "@tree".
                // Changing Table afterwards does not update it.
                if (CreateTableVariable == value ||
                    ParentQuery.Database.DatabaseServer != DatabaseServerType.SqlServer)
                    return;

                if (value)
                {
                    _tableVariableName = $"@{Table.Trim('[', ']')}";
                }
                else
                {
                    _tableVariableName = null;
                }
            }
        }

        /// <summary>
        /// Имя временной таблицы
        /// </summary>
        public bool CreateLocalTemporaryTable
        {
            get { return !string.IsNullOrEmpty(_localTemporaryTableName); }
            set
            {
                if (CreateLocalTemporaryTable == value)
                    return;

                if (value)
                {
                    // Brackets, quotes and a leading '#' are trimmed before one '#' is added, so
                    // "[tree]", "\"tree\"" and "#tree" all give "#tree". Unlike the table
                    // variable, this has no server check.
                    _localTemporaryTableName = $"#{Table.Trim('[', ']', '"', '#')}";
                }
                else
                {
                    _localTemporaryTableName = null;
                }
            }
        }

        /// <summary>
        /// Поля запроса
        /// </summary>
        public IReadOnlyList<Field> Fields
        {
            get { return _fields; }
        }

        /// <summary>
        /// Количество полей в запросе
        /// </summary>
        public int FieldCount
        {
            get { return _fields.Count; }
        }
        private string _tableVariableName;

        /// <summary>
        /// Имя временной таблицы
        /// </summary>
        public string TableVariableName { get { return _tableVariableName; } }
        private string _localTemporaryTableName;

        /// <summary>
        /// Имя временной таблицы
        /// </summary>
        public string LocalTemporaryTableName
        {
            get { return _localTemporaryTableName; }
            set
            {
                // Null or empty clears the name, which also turns CreateLocalTemporaryTable off.
                // Any other value is normalized the same way as the flag setter does.
                _localTemporaryTableName = string.IsNullOrEmpty(value) ? null : $"#{value.Trim('[', ']', '"', '#')}";
            }
        }

        /// <summary>
        /// Объединение рекурсии
        /// </summary>
        public Union RecursiveUnion { get; private set; }

        /// <summary>
        /// Добавить поле-заголовок
        /// </summary>
        /// <param name="fieldName">Имя поля</param>
        /// <returns>Текущий обьект</returns>
        public CTEQueryBuilder AddField(string fieldName)
        {
            // Uses the default text type and no primary key.
            return AddField(ParentQuery.Field(fieldName), Field.DefaultType, false);
        }

        /// <summary>
        /// Добавить поле-заголовок
        /// </summary>
        /// <typeparam name="TEnum">Перечислимый тип заголовка</typeparam>
        /// <param name="fieldName">Имя поля</param>
        /// <returns>Текущий обьект</returns>
        public CTEQueryBuilder AddField<TEnum>(TEnum fieldName) where TEnum : Enum
        {
            return AddField(ParentQuery.Field(fieldName), Field.DefaultType, false);
        }

        /// <summary>
        /// Добавить поле-заголовок
        /// </summary>
        /// <param name="fieldName">Имя поля</param>
        /// <param name="type">Тип данных заголовка</param>
        /// <returns>Текущий обьект</returns>
        public CTEQueryBuilder AddField(string fieldName, ParameterTypeId type)
        {
            return AddField(ParentQuery.Field(fieldName), type, false);
        }

        /// <summary>
        /// Добавить поле-заголовок
        /// </summary>
        /// <param name="fieldName">Имя поля</param>
        /// <param name="type">Тип данных заголовка</param>
        /// <param name="isPrimaryKey">Является ключевым полем</param>
        /// <returns>Текущий обьект</returns>
        public CTEQueryBuilder AddField(string fieldName, ParameterTypeId type, bool isPrimaryKey)
        {
            // The name is resolved through the parent query, so ParentQuery must be set;
            // ContainsField can be used beforehand to avoid adding the same column twice.
            var field = new Field
            {
                Name = ParentQuery.Field(fieldName),
                Type = type,
                IsPrimaryKey = isPrimaryKey
            };

            _fields.Add(field);

            return this;
        }

        /// <summary>
        /// Содержится ли поле с определённым именем
        /// </summary>
        /// <param name="fieldName">Имя поля</param>
        /// <returns>Ответ на вопрос</returns>
        public bool ContainsField(string fieldName)
        {
            // Resolves the name the same way AddField does, then compares it ordinally and
            // case-sensitively with the stored names.
            string field = ParentQuery.Field(fieldName);
            return _fields.Any(x => string.Equals(x.Name, field));
        }

        /// <summary>
        /// Добавить поля-заголовки
        /// </summary>
        /// <param name="fieldNames">Имена полей</param>
        /// <returns>Текущий обьект</returns>
        public CTEQueryBuilder AddFields(params string[] fieldNames)
        {
            // A null array throws on enumeration; an empty one adds nothing.
            foreach (string field in fieldNames)
                AddField(field);

            return this;
        }

        /// <summary>
        /// Добавить поля-заголовок
        /// </summary>
        /// <typeparam name="TEnum">Перечислимый тип заголовка</typeparam>
        /// <param name="fieldNames">Имена полей</param>
        /// <returns>Текущий обьект</returns>
        public CTEQueryBuilder AddFields<TEnum>(params TEnum[] fieldNames) where TEnum : Enum
        {
            foreach (var field in fieldNames)
                AddField(field);

            return this;
        }

        /// <summary>
        /// Внутреннее получение текста запроса
        /// </summary>
        /// <returns>Текст запроса</returns>
        public override string GetQueryText()
        {
            // Chooses the dialect from the union's gateway, so Database must be non-null.
            return CommonSqlExtensions.GetQueryText(this, Database.DatabaseServer);
        }

        /// <summary>
        /// Disabled builders emit nothing. The order is: optional DECLARE, CTE header and
        /// parenthesised union body, then the optional copy into the variable and the SELECT INTO.
        /// The copy directly follows the CTE because only the next statement can read it.
        /// </summary>
        public override void GetSqlText(StringBuilder builder)
        {
            if (!Enabled)
            {
                return;
            }

            // возможно объявление переменной для оптимизации рекурсии
            if (CreateTableVariable)
            {
                builder.AppendFormat("DECLARE {0} TABLE (", _tableVariableName);
                for (int i = 0; i < _fields.Count; i++)
                {
                    if (i > 0)
                        builder.Append(", ");

                    _fields[i].GetDeclareNameSql(builder);
                }
                builder.AppendLine(");");
            }
            string fields = string.Join(", ", _fields);
            // For Table "tree" and fields Id, ParentId this writes "WITH tree (Id, ParentId) AS",
            // then "(", the union text and ")" on their own lines.
            builder.AppendFormat("{2}{0} ({1}) AS", Table, fields, AddWithPreffix ? "WITH " : ", ");
            builder.AppendLine();
            builder.AppendLine("(");
            RecursiveUnion.GetSqlText(builder);
            builder.AppendLine();
            builder.AppendLine(")");

            // возможно конвертация в переменную
            if (CreateTableVariable)
            {
                builder.AppendFormat("INSERT INTO {0} ({1})", _tableVariableName, fields);
                builder.AppendLine();
                builder.AppendFormat("SELECT {0} FROM {1};", fields, Table);
                builder.AppendLine();
            }
            if (CreateLocalTemporaryTable)
            {
                // When both flags are set, the temporary table is filled from the table variable;
                // otherwise it is filled from the CTE directly.
                builder.AppendFormat("SELECT {0} INTO {1} FROM {2};", fields, _localTemporaryTableName, CreateTableVariable ? _tableVariableName : Table);
                builder.AppendLine();
            }
        }

        /// <summary>
        /// The Oracle text has only the CTE itself; the table variable and temporary table flags
        /// are not used here.
        /// </summary>
        public override void GetOracleText(StringBuilder builder)
        {
            if (!Enabled)
            {
                return;
            }

            string fields = string.Join(", ", _fields);
            builder.AppendFormat("{2}{0} ({1}) AS", Table, fields, AddWithPreffix ? "WITH " : ", ");
            builder.AppendLine();
            builder.AppendLine("(");
            RecursiveUnion.GetOracleText(builder);
            builder.AppendLine();
            builder.AppendLine(")");
        }

        /// <summary>
        /// PostgreSQL needs the RECURSIVE keyword for a self-referencing CTE.
        /// </summary>
        public override void GetPostgreSqlText(StringBuilder builder)
        {
            if (!Enabled)
            {
                return;
            }

            string fields = string.Join(", ", _fields);
            // Only the leading CTE carries RECURSIVE; a follower written with ", " relies on the
            // keyword emitted by the first one.
            builder.AppendFormat("{2}{0} ({1}) AS", Table, fields, AddWithPreffix ? "WITH RECURSIVE " : ", ");
            builder.AppendLine();
            builder.AppendLine("(");
            RecursiveUnion.GetPostgreSqlText(builder);
            builder.AppendLine();
            builder.AppendLine(")");
        }

        /// <summary>
        /// ParentQuery must be a QueryBuilder, otherwise the cast gives null and the constructor
        /// throws. The object initializer runs after the constructor, so the copied values replace
        /// those the constructor set. If the cloned list is not a List&lt;Field&gt;, the clone gets
        /// an empty list instead.
        /// </summary>
        public override object Clone()
        {
            // The constructor builds a fresh union and may re-register an auto-named table;
            // fields, union, flags and the table variable and temporary table names are then copied over.
            var cteq = new CTEQueryBuilder(Table, ParentQuery as QueryBuilder)
            {
                _fields = CloneHelper.Clone(_fields, FixedForCloning) as List<Field> ?? new List<Field>(8),
                _tableVariableName = _tableVariableName,
                _localTemporaryTableName = _localTemporaryTableName,
                Enabled = Enabled,
                AddWithPreffix = AddWithPreffix,
                _isFixed = FixedForCloning
            };
            // If the cloned union is not a Union, the clone keeps the empty union its constructor
            // made. Re-pointing NamingOwner makes aliases in the copied union come from the
            // clone's naming chain.
            var recursiveUnion = CloneHelper.Clone(RecursiveUnion, FixedForCloning) as Union;
            if (recursiveUnion != null)
            {
                recursiveUnion.NamingOwner = cteq;
                cteq.RecursiveUnion = recursiveUnion; 
            }
            return cteq;
        }

        /// <summary>
        /// Goes through the public property, so setting the parent via the interface also updates
        /// NamingOwner.
        /// </summary>
        Query IQueryItemWithParent.ParentQuery
        {
            get { return ParentQuery; }
            set { ParentQuery = value; }
        }

        #region IFixedForClone Members

        private bool _isFixed;

        public bool FixedForCloning
        {
            get
            {
                return _isFixed;
            }
            set
            {
                // Setting the current value does nothing. Otherwise the value is copied to each
                // field; the union's own flag is not changed here.
                if (_isFixed == value)
                {
                    return;
                }

                _isFixed = value;

                _fields.ForEach(item =>
                {
                    var iFix = item as IFixedForClone;
                    if (iFix != null)
                    {
                        iFix.FixedForCloning = value;
                    }
                });
            }
        }

        #endregion
        /// <summary>
        /// Only the union contributes initialization text; the table variable DECLARE is written
        /// inline by GetSqlText instead.
        /// </summary>
        public override void BuildInitializeText(DatabaseGateway database, QueryContext context)
        {
            RecursiveUnion?.BuildInitializeText(database, context);
        }

    }
}
