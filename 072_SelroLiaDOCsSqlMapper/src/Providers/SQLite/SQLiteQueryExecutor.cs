/*
 * Runs queries over SQLite connections. The connection string comes from
 * SQLiteConnectionString.Build, and each library parameter becomes a SQLiteParameter whose type
 * and default size come from SQLiteDataTypesConverter.
 */
using System.Data.Common;
using System.Data.SQLite;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite
{
    internal sealed class SQLiteQueryExecutor : QueryExecutor
    {
        public SQLiteQueryExecutor(ConnectionParameters parameters) : base(parameters)
        {
        }

        protected override string BuildConnectionString()
        {
            return SQLiteConnectionString.Build(Parameters);
        }

        protected override DbConnection CreateConnection()
        {
            return new SQLiteConnection(ConnectionString);
        }

        protected override DbParameter CreateParameter(SqlParameter parameter)
        {
            var paramType = SQLiteDataTypesConverter.Instance.GetDbType(parameter.Type);
            // A positive MaxSize wins, so 50 stays 50. With MaxSize 0 and an Int64 parameter, the
            // size comes from the converter table, which gives 8.
            var paramSize = parameter.MaxSize > 0 ? parameter.MaxSize : SQLiteDataTypesConverter.Instance.GetMaxSize(paramType);
            
            // A null value is sent as DBNull.Value, because ADO.NET represents SQL NULL with
            // DBNull rather than null.
            var param = new SQLiteParameter(parameter.Name, paramType, paramSize)
            {
                Value = parameter.Value ?? System.DBNull.Value,
                IsNullable = parameter.Nullable
            };

            return param;
        }

        public override DatabaseDetails GetDetails()
        {
            return SQLiteDatabaseDetailsBuilder.Create(Parameters, this);
        }
    }
}
