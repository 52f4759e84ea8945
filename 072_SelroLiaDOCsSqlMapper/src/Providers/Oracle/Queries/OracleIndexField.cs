/*
 * Oracle index column that passes its name, sort order and nulls-last flag to IndexField and adds
 * no SQL of its own.
 */
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
    internal sealed class OracleIndexField : IndexField
    {
        public OracleIndexField(string name, SortOrder sortOrder, bool nullsLast)
            : base(name, sortOrder, nullsLast)
        {
        }
    }
}
