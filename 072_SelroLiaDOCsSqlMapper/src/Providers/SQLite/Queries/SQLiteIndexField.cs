/*
 * Writes one column of a SQLite index definition: the column name, followed by the sort order text
 * when one was given.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
    internal sealed class SQLiteIndexField : IndexField
    {
        #region Конструкторы

        public SQLiteIndexField(string name, SortOrder sortOrder, bool nullsLast) : base(name, sortOrder, nullsLast) { }

        #endregion

        #region Методы

        internal override void BuildSql(StringBuilder builder)
        {
            builder.Append(Name);

            // With Unspecified nothing follows the name, so SQLite applies its default order.
            if (SortOrder != SortOrder.Unspecified)
            {
                builder.Append(' ').Append(SortOrder.GetText());
            }
        }
        #endregion
    }
}
