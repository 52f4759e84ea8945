using System.Data.Common;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.SqlServer
{
    /// <summary>
    /// Класс, реализующий механизм выполнения запросов к базе данных
    /// </summary>
    internal sealed class SqlServerQueryExecutor : DatabaseQueryExecutor
    {
        /// <summary>
        /// All behaviour comes from DatabaseQueryExecutor.
        /// </summary>
        public SqlServerQueryExecutor(DatabaseGateway databaseGateway)
            :base(databaseGateway)
        {
        }
    }
}
