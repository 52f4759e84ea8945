/*
 * Decides whether a table exists in an OLE DB source by reading schema metadata rather than
 * running SQL, so BuildSql writes nothing. Run first checks that ServerName names an existing
 * file. It then searches the Tables schema for a TABLE_NAME equal to the Naming.GetClearName form
 * of the table name, ignoring case.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries
{
    internal class OleDbExistsTableQuery : ExistsTableQuery
    {
        public OleDbExistsTableQuery(Database database, string tableName)
            : base(database, tableName)
        {
        }

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
        }

        public override bool Run(int timeout = 0)
        {
            string mdbFile = Database.Parameters.ServerName;

            // A missing file returns false before the executor is used.
            if (!File.Exists(mdbFile))
            {
                return false;
            }

            var schemas = Database.Executor.GetSchema("Tables");
            var tableNameColumn = schemas.Columns["TABLE_NAME"];
            var tableName = Database.Naming.GetClearName(TableName);

            return schemas.Rows
                .OfType<System.Data.DataRow>()
                .Any(r => string.Equals((string)r[tableNameColumn], tableName, System.StringComparison.OrdinalIgnoreCase));
        }
        
        public override Task<bool> RunAsync(int timeout = 0, CancellationToken token = default(CancellationToken))
        {
            // Runs synchronously with timeout 0 and wraps the result in a completed task; the
            // token is not consulted.
            return Task.FromResult(Run(0));
        }
    }
}
