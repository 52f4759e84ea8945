/*
 * Reads the column as a long through GetInt64, with no NULL check.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ValueReadActionLong : ValueReadAction<long>
    {
        public override long Read(DbDataReader reader, int index)
        {
            return reader.GetInt64(index);
        }
    }
}
