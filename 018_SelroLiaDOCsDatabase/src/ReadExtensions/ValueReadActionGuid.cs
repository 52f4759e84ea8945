/*
 * Reads the column as a Guid through GetGuid, with no NULL check.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System;
    using System.Data.Common;

    internal sealed class ValueReadActionGuid : ValueReadAction<Guid>
    {
        public override Guid Read(DbDataReader reader, int index)
        {
            return reader.GetGuid(index);
        }
    }
}
