/*
 * Reports a table's size for csv or txt file sources as the byte length of the file named by the
 * server name parameter, and null for any other extension; the async method wraps the synchronous
 * result.
 */
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries
{
    internal class OleDbTableSizeQuery : TableSizeQuery
    {
        public OleDbTableSizeQuery(Database database, string tableName)
            : base(database, tableName)
        {
        }

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
        }

        public override long? Run(int timeout = 0)
        {
            switch (Database.Parameters.FileExtension)
            {
                // Matching is exact and case-sensitive, so an extension such as CSV falls through
                // to null.
                case "csv":
                case "txt":
                {
                    // FileInfo.Length throws if the file does not exist.
                    var fileInfo = new FileInfo(Database.Parameters.ServerName);
                    return fileInfo.Length;
                }
            }

            return null;
        }
        
        public override Task<long?> RunAsync(int timeout = 0, CancellationToken token = default(CancellationToken))
        {
            switch (Database.Parameters.FileExtension)
            {
                case "csv":
                case "txt":
                {
                    // The file is read on the calling thread before the already completed task is
                    // returned.
                    return Task.FromResult(Run(timeout));
                }
            }

            // Other file types get a completed task holding null, meaning no size is known.
            return Task.FromResult<long?>(null);
        }
    }
}
