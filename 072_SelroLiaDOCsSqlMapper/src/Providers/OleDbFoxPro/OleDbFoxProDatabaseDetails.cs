/*
 * Describes FoxPro capabilities on top of the OleDb details and reports both offset and row-number
 * support as available.
 */
using System;
using System.Data.OleDb;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;
using SelroLia.DOCs.SqlMapper.ObjectMapping;
using SelroLia.DOCs.SqlMapper.Parameters;
using SelroLia.DOCs.SqlMapper.Providers.OleDb;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDbFoxPro
{
    internal sealed class OleDbFoxProDatabaseDetails : OleDbDatabaseDetails
    {
        public OleDbFoxProDatabaseDetails(Version version) : base(version, false, true)
        {
        }

        public override bool SupportOffset => true;

        public override bool SupportRowNumber => true;
    }
}
