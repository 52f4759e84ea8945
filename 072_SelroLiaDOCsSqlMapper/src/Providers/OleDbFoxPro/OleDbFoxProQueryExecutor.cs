/*
 * Runs queries through the OleDb executor but reports FoxPro details, which are built without
 * using the connection and carry a null version.
 */
using System.Data.OleDb;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;
using SelroLia.DOCs.SqlMapper.Providers.OleDb;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDbFoxPro
{
    internal sealed class OleDbFoxProQueryExecutor : OleDbQueryExecutor
    {
        public OleDbFoxProQueryExecutor(ConnectionParameters parameters) : base(parameters)
        {
        }

        public override DatabaseDetails GetDetails()
        {
            return OleDbFoxProDatabaseDetailsBuilder.Create(Parameters, this);
        }
    }
}
