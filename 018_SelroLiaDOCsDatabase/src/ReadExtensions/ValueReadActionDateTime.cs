/*
 * Reads the column as a DateTime through GetDateTime, with no NULL check.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System;
    using System.Data.Common;

    internal sealed class ValueReadActionDateTime : ValueReadAction<DateTime>
    {
        public override DateTime Read(DbDataReader reader, int index)
        {
            return reader.GetDateTime(index);
        }
    }
}
