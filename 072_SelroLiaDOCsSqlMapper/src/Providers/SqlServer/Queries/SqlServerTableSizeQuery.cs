/*
 * Builds a SQL Server query that reports the space one table uses, in bytes, by summing used pages
 * over its indexes, partitions and allocation units.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerTableSizeQuery : TableSizeQuery
    {
        public SqlServerTableSizeQuery(Database database, string tableName)
            : base(database, tableName)
        {
        }
        
        internal override void BuildSql(
            StringBuilder builder,
            SqlContext context)
        {
            // The table is matched by resolving its name with object_id. Each used page is 8 KB,
            // so the sum is multiplied by 8 and then 1024; for example, 10 pages gives 81920
            // bytes.
            builder.Append(@"SELECT SUM(a.used_pages) * 8 * 1024 AS UsedSpaceBytes
FROM sys.tables t
INNER JOIN sys.indexes i
  ON t.object_id = i.object_id
INNER JOIN sys.partitions p
  ON i.object_id = p.object_id AND i.index_id = p.index_id
INNER JOIN sys.allocation_units a
  ON p.partition_id = a.container_id
LEFT OUTER JOIN sys.schemas s
  ON t.schema_id = s.schema_id
WHERE i.object_id = object_id('")
                .Append(TableName)
                .Append(@"') 
GROUP BY t.name, s.name");
        }
    }
}
