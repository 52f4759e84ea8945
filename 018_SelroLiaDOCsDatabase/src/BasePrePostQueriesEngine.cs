using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Interfaces;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.Database
{
    /// <summary>
    /// Provides methods for creating queries before and after basic queries.
    /// </summary>
    public abstract class BasePrePostQueriesEngine
    {
        /// <summary>
        /// Key under which a query's context holds its engine; readers look it up by the name of
        /// QueryContextKeys.BasePrePostQueriesEngine.
        /// </summary>
        public const string ContextKey = "BasePrePostQueriesEngine";

        /// <summary>
        /// Unique identifier for use as the database table name key.
        /// </summary>
        public long EngineUniqueKey { get; } = UniqueNaming.GenerateGlobalUniqueValue();
        /// <summary>
        /// Tracks table names already scheduled so the same temp table is never created twice by
        /// one engine.
        /// </summary>
        private readonly HashSet<string> _createdTempTables  = new HashSet<string>(10);

        /// <summary>
        /// Initializes a new instance of the <see cref="BasePrePostQueriesEngine"/> class.
        /// </summary>
        /// <param name="database">Database.</param>
        public BasePrePostQueriesEngine(DatabaseGateway database)
        {
            Database = database;
        }

        /// <summary>
        /// Database.
        /// </summary>
        protected DatabaseGateway Database { get; }

        /// <summary>
        /// Добавить запрос, создающий временную таблицу.
        /// </summary>
        /// <param name="selectQuery">Запрос, данные из которого будут записаны во временную таблицу.</param>
        /// <param name="tableName">Имя создаваемой таблицы.</param>
        /// <param name="addPreDropQuery">True, если в PreQueries потребуется добавить DROP TABLE перед созданием таблицы.</param>
        /// <param name="addPostDropQuery">True, если в PostQueries потребуется удалить временную таблицу.</param>
        /// <param name="createEmpty">True, если в таблицу не требуется записывать данных из <paramref name="selectQuery"/>.</param>
        /// <param name="isPreQuery">True, если запрос требуется добавить в PreQueries, иначе False.</param>
        /// <param name="needPrepareName">If true, checks whether there is a need for preparation <paramref name="tableName"/> (extract for example, prefix-schema) for the oracle engine; otherwise do not prepare the table name.</param>
        public bool AddCreateTempTableQuery(SelectQueryBuilder selectQuery, string tableName, bool addPreDropQuery = true, bool addPostDropQuery = true,
            bool createEmpty = false, bool isPreQuery = true, bool needPrepareName = false)
        {
            // The deduplication key is the prepared name when preparation is requested.
            var tmpTableName = needPrepareName ? Database.GetTempTableName(tableName, true, false) : tableName;
            // Returns false without adding any query when the name was already used.
            if(!_createdTempTables.Add(tmpTableName))
                return false;

            // One drop query object is shared by the pre and post lists.
            var dropTempTable = new DropTableQueryBuilder(tmpTableName, Database, true, true);
            if (addPreDropQuery)
                AddPreQuery(dropTempTable);

            // The unique alias keeps the copied select's first column from clashing with existing
            // names.
            string firstColAlias = selectQuery.Field(UniqueNaming.GenerateGlobalUniqueAlias(""));
            var selectQueryCopy = SelectQueryBuilder.Create(selectQuery, firstColAlias, Database, false).
                IntoTable(tmpTableName, true, true, false).WithTermIf(createEmpty, 1, OperationType.Equal, 0);

            if (isPreQuery)
                AddPreQuery(selectQueryCopy);
            else
                AddPostQuery(selectQueryCopy);

            // The post drop is added after the create, so a post-list create runs before its drop.
            if (addPostDropQuery)
                AddPostQuery(dropTempTable);

            return true;
        }

        /// <summary>
        /// Добавить Query до выполнения базового запроса.
        /// </summary>
        /// <param name="query">Query добавляемый к PreQueries.</param>
        public abstract void AddPreQuery(Query query);

        /// <summary>
        /// Добавить Query после выполнения базового запроса.
        /// </summary>
        /// <param name="query">Query добавляемый к PostQueries.</param>
        public abstract void AddPostQuery(Query query);

    }
}
