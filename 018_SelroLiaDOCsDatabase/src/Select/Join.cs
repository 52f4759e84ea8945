/*
 * Represents one JOIN clause: a join keyword chosen per database server, a target, and an ON
 * condition block. The target is a table name, the rendered text of JoinByQuery, a CrossQuery for
 * APPLY joins, or constant values. The join keeps no parent query of its own; IQueryItemWithParent
 * reads and writes it through the On TermBlock, which also supplies the database server used when
 * rendering. Table is recomputed on every read when JoinByQuery is set, and Clone rebuilds through
 * the internal constructor, then relinks a cloned On.
 */
using System;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Interfaces;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Select
{
    /// <summary>
    /// Соединение запроса
    /// </summary>
    public class Join : ICloneable, IQueryItemWithParent, IFixedForClone, IInitializedQueryItem
    {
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
                if (_isFixed == value)
                {
                    return;
                }

                _isFixed = value;

                // The cloning flag is passed down to the ON block so it is cloned the same way as
                // the join.
                var iFix = On as IFixedForClone;
                if (iFix != null)
                {
                    iFix.FixedForCloning = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Создание соединения
        /// </summary>
        /// <param name="tableName">Имя таблицы для подключения</param>
        /// <param name="builder">Построитель запроса</param>
        /// <param name="joinType">Тип подключения таблицы</param>
        /// <param name="alias">Псевдоним подключаемой таблицы</param>
        internal Join(string tableName, QueryBuilder builder, JoinType joinType, string alias = "", Query joinByQuery = null, string hints = null)
        {
            Table = tableName;
            Alias = alias;
            // The ON block gets the query builder and a back-reference to this join.
            On = new TermBlock(builder, LogicalOperatorType.And, string.Empty, string.Empty, this);
            

            JoinByQuery = joinByQuery;

            Type = joinType;
            Hints = hints;
        }
        /// <summary>
        /// Raw table text; the Table getter returns it only when no JoinByQuery is set.
        /// </summary>
        protected internal string _table;

        /// <summary>
        /// Псевдоним подключаемой таблицы
        /// </summary>
        public string Alias
        {
            get;
            internal set;
        }

        /// <summary>
        /// Имя таблицы для подключения
        /// </summary>
        public string Table
        {
            // When JoinByQuery is set, each read renders that query again, so repeated reads can
            // be costly.
            get
            {
                return BuildTableName();
            }
            set
            {
                _table = value;
            }
        }

        /// <summary>
        /// Запрос перекрёстного соединения
        /// </summary>
        public Query CrossQuery { get; set; }
        /// <summary>
        /// Выполнить таблицу для присоединения.
        /// </summary>

        public Query JoinByQuery { get; set; }

        /// <summary>
        /// Условия подключения таблицы
        /// </summary>
        public TermBlock On { get; set; }

        /// <summary>
        /// Тип подключения таблицы
        /// </summary>
        public JoinType Type { get; set; }

        /// <summary>
        /// Подказки запроса к таблице
        /// </summary>
        public string Hints { get; set; }

        /// <summary>
        /// Включена ли секция
        /// </summary>
        public bool Enabled { get; set; } = true;


        /// <summary>
        /// Построитель запроса соединения
        /// </summary>
        public ConstantSelectQueryBuilder SelectValues { get; set; }

        /// <summary>
        /// Шлюз к базе данных
        /// </summary>
        public DatabaseGateway CrossQueryDatabase
        {
            // Reads and writes go to CrossQuery's Database; a write is dropped while CrossQuery is
            // null.
            get { return CrossQuery?.Database; }
            set
            {
                if (CrossQuery != null)
                {
                    CrossQuery.Database = value;
                }
            }
        }

        private string TypeString
        {
            get
            {
                // The server is read through On, so rendering needs an ON block tied to a query.
                var databaseServer = On.Query.DatabaseServer;
                switch (Type)
                {
                    case JoinType.Simple:
                        return " JOIN ";
                    case JoinType.LeftOuter:
                        return " LEFT OUTER JOIN ";
                    case JoinType.RightOuter:
                        return " RIGHT OUTER JOIN ";
                    // PostgreSQL has no APPLY, so both APPLY types become LEFT JOIN LATERAL;
                    // GetText then adds " ON true " after a plain table. Servers other than the
                    // three listed throw ArgumentException.
                    case JoinType.CrossApply:
                        switch (databaseServer)
                        {
                            case DatabaseServerType.SqlServer: return " CROSS APPLY ";
                            case DatabaseServerType.Oracle: return " CROSS APPLY ";
                            case DatabaseServerType.PostgreSql: return " LEFT JOIN LATERAL ";
                            default:
                                throw new ArgumentException($"{nameof(databaseServer)} = {databaseServer}");
                        }
                    case JoinType.OuterApply:
                        switch (databaseServer)
                        {
                            case DatabaseServerType.SqlServer: return " OUTER APPLY ";
                            case DatabaseServerType.Oracle: return " OUTER APPLY ";
                            case DatabaseServerType.PostgreSql: return " LEFT JOIN LATERAL ";
                            default:
                                throw new ArgumentException($"{nameof(databaseServer)} = {databaseServer}");
                        }
                    case JoinType.CrossJoin:
                        return " CROSS JOIN ";
                    case JoinType.FullOuter:
                        return " FULL OUTER JOIN ";
                    // Join types not listed above fall back to INNER JOIN.
                    default:
                        return " INNER JOIN ";
                }
            }
        }

        public void GetText(StringBuilder builder, string additionalTermsInOnBlock = null)
        {
            if (!Enabled)
            {
                return;
            }

            builder.Append(TypeString);
            // For APPLY joins, Hints are refused and the ON block is not written. A non-blank
            // Table takes precedence over CrossQuery; if both are missing, ArgumentNullException
            // is thrown.
            if (Type == JoinType.CrossApply || Type == JoinType.OuterApply)
            {
                if (!string.IsNullOrEmpty(Hints))
                {
                    throw new NotImplementedException($"Использование Hints не реализовано для соединения типа {Type}");
                }

                if (!string.IsNullOrWhiteSpace(Table))
                {
                    builder.Append(Table);
                    if (On.Query.DatabaseServer == DatabaseServerType.PostgreSql)
                    {
                        builder.Append(" ON true ");
                    }
                }
                else if (CrossQuery != null)
                {
                    // The cross query's full text is inlined, followed by " AS alias " when an
                    // alias is given.
                    builder.Append(CrossQuery.ToString());
                    if (!string.IsNullOrWhiteSpace(Alias))
                    {
                        builder.AppendFormat(" AS {0} ", Alias);
                    }
                }
                else throw new ArgumentNullException(nameof(CrossQuery));
            }
            else
            {
                // Constant values are wrapped in parentheses and written before the Table text, so
                // the result reads "( values ) Table".
                if (SelectValues != null)
                {
                    builder.AppendLine("(");
                    builder.AppendLine(SelectValues.ToString());
                    builder.Append(") ");
                }
                builder.Append(Table);

                // Table hints are written only on SQL Server, and only for a plain table without
                // SelectValues.
                if (On.Query.DatabaseServer == DatabaseServerType.SqlServer && SelectValues == null && !string.IsNullOrEmpty(Hints))
                {
                    builder.AppendFormat(" {0} ", Hints);
                }

                builder.AppendLine();

                // The extra terms from the caller are passed to the ON block together with its own
                // conditions.
                On.AppendText(builder, "ON", additionalTermsInOnBlock);
            }
        }

        /// <summary>
        /// Renders without extra ON terms; a disabled join gives an empty string.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            GetText(builder, null);
            return builder.ToString();
        }

        public object Clone()
        {
            // The parent is taken from the ON block and must be a QueryBuilder, otherwise the cast
            // throws InvalidCastException.
            var queryBuilder = (QueryBuilder)((IQueryItemWithParent)this).ParentQuery;
            // Passes the Table getter's value, so with JoinByQuery set the clone's raw table field
            // receives the rendered subquery text.
            Join join = new Join(Table, queryBuilder,Type, Alias, JoinByQuery, Hints)
            {
                _isFixed = FixedForCloning
            };

            // The cloned ON block is pointed back at the new join, and its parent is then set
            // explicitly to the builder.
            var on = CloneHelper.Clone(On, FixedForCloning) as TermBlock;
            if (on != null)
            {
                on.Join = join;
                join.On = on;
            }
            ((IQueryItemWithParent)join.On).ParentQuery = queryBuilder;
            // The same CrossQuery instance is assigned, so the original and the clone share it.
            join.CrossQuery = CrossQuery;

            return join;
        }

        /// <summary>
        /// The parent query is stored only in On; with no ON block, reads return null and writes
        /// are ignored.
        /// </summary>
        Query IQueryItemWithParent.ParentQuery
        {
            get { return On?.ParentQuery; }
            set
            {
                if (On != null)
                {
                    On.ParentQuery = value;
                }
            }
        }

        Query IQueryItemWithParent.TopParent
        {
            get { return On?.TopParent; }
        }

        bool IQueryItemWithParent.ContainsParentQuery(Query query)
        {
            return On != null && On.ContainsParentQuery(query);
        }


        public void BuildInitializeText(DatabaseGateway database, QueryContext context)
        {
            // The subquery's initialization text is built before that of the ON conditions.
            JoinByQuery?.BuildInitializeText(database, context);
            On?.BuildInitializeText(database, context);
        }

        protected internal string BuildTableName()
        {
            if (JoinByQuery == null)
            {
                return _table;
            }

            // Rendering happens inside a FixValue scope on JoinByQuery's
            // SuppressInitializeTextBuilding, set to true while the subquery text is built.
            using (var t = new FixValue<bool>(JoinByQuery, nameof(JoinByQuery.SuppressInitializeTextBuilding), true, true))
            {
                // The subquery's context is saved, a new one is created for rendering, and the
                // saved context is put back afterwards.
                var q = JoinByQuery.Context;
                JoinByQuery.CreateContext();
                var qText = JoinByQuery.GetQueryText();
                JoinByQuery.Context = q;

                // The subquery text is wrapped in parentheses and handed with the alias to
                // JoinByQuery.Table, which formats the final table reference.
                return JoinByQuery.Table($"({qText})", Alias, true);
            }
        }
    }
}
