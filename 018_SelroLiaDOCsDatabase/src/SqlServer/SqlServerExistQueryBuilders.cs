using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Database.SqlServer
{
    /// <summary>
    /// Конструкторы запросов проверок
    /// </summary>
    internal static class SqlServerExistQueryBuilders
    {
        /// <summary>
        /// Возвращает запрос для определения всех таблиц в БД
        /// </summary>
        /// <param name="database">Подключение</param>
        public static Query GetAllTablesQuery(DatabaseGateway database)
        {
            // Every builder here wraps the SQL text from SqlExistQueries in a RawQuery with the
            // same flag value true. Names are passed on without escaping at this level.
            string all = SqlExistQueries.GetAllTablesSql(database);
            return new RawQuery(database, all, true);
        }

        /// <summary>
        /// Возвращает запрос для проверки существования таблицы
        /// </summary>
        /// <param name="database">Подключение</param>
        /// <param name="tableName">Имя таблица</param>
        public static Query GetTableExistsQuery(DatabaseGateway database, string tableName)
        {
            string all = SqlExistQueries.GetTableExistsSql(database, tableName);
            return new RawQuery(database, all, true);
        }

        /// <summary>
        /// Возвращает запрос для проверки существования представления
        /// </summary>
        /// <param name="database">Подключение</param>
        /// <param name="viewName">Имя представления</param>
        public static Query GetViewExistsQuery(DatabaseGateway database, string viewName)
        {
            string all = SqlExistQueries.GetViewExistsSql(database, viewName);
            return new RawQuery(database, all, true);
        }

        /// <summary>
        /// Возвращает запрос для проверки существования поля в таблице
        /// </summary>
        /// <param name="database">Подключение</param>
        /// <param name="tableName">Имя таблицы</param>
        /// <param name="fieldName">Имя поля</param>
        public static Query GetFieldExistsQuery(DatabaseGateway database, string tableName, string fieldName)
        {
            string all = SqlExistQueries.GetFieldExistsSql(database, tableName, fieldName);
            return new RawQuery(database, all, true);
        }

        /// <summary>
        /// Возвращает запрос для проверки существования индекса в таблице
        /// </summary>
        /// <param name="database">Подключение</param>
        /// <param name="tableName">Имя таблицы</param>
        /// <param name="indexName">Имя индекса</param>
        public static Query GetIndexExistsQuery(DatabaseGateway database, string tableName, string indexName)
        {
            string all = SqlExistQueries.GetIndexExistsSql(database, tableName, indexName);
            return new RawQuery(database, all, true);
        }

        /// <summary>
        /// Возвращает запрос для проверки существования ограничения в таблице
        /// </summary>
        /// <param name="database">Подключение</param>
        /// <param name="tableName">Имя таблицы</param>
        /// <param name="constraintName">Имя ограничения (Constraint)</param>
        public static Query GetConstraintExistsQuery(DatabaseGateway database, string tableName, string constraintName)
        {
            string all = SqlExistQueries.GetConstraintExistsSql(database, tableName, constraintName);
            return new RawQuery(database, all, true);
        }

        /// <summary>
        /// Возвращает запрос для проверки существования объекта
        /// </summary>
        /// <param name="database">Подключение</param>
        /// <param name="objectName">Имя проверяемого объекта</param>
        /// <param name="objectType">Тип проверяемого объекта</param>
        /// <param name="checkExistence">Проверка существования (истина) или не существования (ложь) объекта</param>
        public static Query GetIfObjectExistsQuery(DatabaseGateway database, string objectName, string objectType, bool checkExistence = true)
        {
            // checkExistence set to false asks for a query that checks that the object does not
            // exist.
            string all = SqlExistQueries.GetIfObjectExistsSql(database, objectName, objectType, checkExistence);
            return new RawQuery(database, all, true);
        }

        /// <summary>
        /// Возвращает запрос для проверки существования представления
        /// </summary>
        /// <param name="database">Подключение</param>
        /// <param name="viewName">Имя проверяемого представления</param>
        /// <param name="checkExistence">Проверка существования (истина) или не существования (ложь) объекта</param>
        public static Query GetIfViewExistsQuery(DatabaseGateway database, string viewName, bool checkExistence = true)
        {
            string all = SqlExistQueries.GetIfViewExistsSql(database, viewName, checkExistence);
            return new RawQuery(database, all, true);
        }
    }
}
