using SelroLia.DOCs.Common;


namespace SelroLia.DOCs.Database.SqlServer
{
    /// <summary>
    /// Класс, обеспечивающий поиск имен таблиц, полей, и представлений в системных таблицах БД.
    /// </summary>
    internal sealed class SqlServerNamePickup : DatabaseNamePickup
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="databaseGateway"></param>
        public SqlServerNamePickup(DatabaseGateway databaseGateway)
            :base(databaseGateway)
        {
        }

        /// <summary>
        /// Проверяет наличие таблицы с указанным именем в базе данных
        /// </summary>
        /// <param name="tableName"></param>
        public override bool IsTableNameUsedForSystemTable(string tableName)
        {
            string query = "SELECT count(*) " +
                            " FROM INFORMATION_SCHEMA.TABLES " +
                            " WHERE TABLE_CATALOG = '" + DatabaseGateway.DatabaseName?.Replace("'", "''") +
                                  "' AND UPPER(TABLE_NAME) = UPPER('" + tableName?.Replace("'", "''") + "')";
            // A null scalar is read as -1 and raises an error that carries the query text. A count
            // of zero returns false.
            int resultCount = DatabaseGateway.ExecuteScalar(query).GetInt32Value(-1);
            if (resultCount == -1)
                throw new System.InvalidOperationException(query);

            return resultCount > 0;
        }
    }
}
