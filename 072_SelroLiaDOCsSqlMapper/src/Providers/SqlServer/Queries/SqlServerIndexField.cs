/*
 * Writes one SQL Server index column: its name, followed by the sort order text only when the
 * order is not ascending, since ascending is the SQL default.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerIndexField : IndexField
    {
        public SqlServerIndexField(string name, SortOrder sortOrder, bool nullsLast)
            : base(name, sortOrder, nullsLast)
        {
        }

        internal override void BuildSql(StringBuilder builder)
        {
            builder.Append(Name);
            
            if (SortOrder != SortOrder.Ascending)
                builder.Append(' ').Append(SortOrder.GetText());
        }
    }
}
