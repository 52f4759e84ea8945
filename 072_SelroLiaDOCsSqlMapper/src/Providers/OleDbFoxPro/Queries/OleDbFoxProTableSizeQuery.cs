/*
 * Reports a FoxPro table's size from the file system rather than through SQL, as the byte length
 * of the file whose path is the database's ServerName parameter.
 */
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDbFoxPro.Queries
{
    internal sealed class OleDbFoxProTableSizeQuery : OleDbTableSizeQuery
    {
        public OleDbFoxProTableSizeQuery(Database database, string tableName)
            : base(database, tableName)
        {
        }

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            // Ничего не делаем
        }

        public override long? Run(int timeout = 0)
        {
            // TableName and timeout are unused, and FileInfo.Length throws if that file does not
            // exist.
            return new FileInfo(Database.Parameters.ServerName).Length;
        }

        public override Task<long?> RunAsync(int timeout = 0, CancellationToken token = default(CancellationToken))
        {
            // Runs synchronously and returns an already completed task, and the token is never
            // checked.
            return Task.FromResult(Run(timeout));
        }
    }
}
