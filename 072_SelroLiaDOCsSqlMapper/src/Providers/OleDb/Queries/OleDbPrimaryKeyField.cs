/*
 * Declares the OleDb primary key field, which adds nothing to the shared primary key beyond its
 * key name and field list.
 */
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Models;
using SelroLia.DOCs.SqlMapper.Parameters;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SqlMapper.Reading;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries
{
    internal sealed class OleDbPrimaryKeyField : PrimaryKeyField
    {
        public OleDbPrimaryKeyField(string keyName, string[] fields) : base(keyName, fields)
        {
        }
    }
}
