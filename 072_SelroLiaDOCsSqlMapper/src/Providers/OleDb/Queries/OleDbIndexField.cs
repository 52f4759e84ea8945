/*
 * Declares the OleDb index field, which adds nothing to the shared index field beyond its name,
 * sort order and nulls-last setting.
 */
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Models;
using SelroLia.DOCs.SqlMapper.Parameters;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries
{
    internal sealed class OleDbIndexField : IndexField
    {
        public OleDbIndexField(string name, SortOrder sortOrder, bool nullsLast) : base(name, sortOrder, nullsLast)
        {
        }
    }
}
