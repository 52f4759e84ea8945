/*
 * Returns null for a database NULL; otherwise returns the column read through GetInt64.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ValueReadActionNullableLong : ValueReadAction<long?>
    {
        public override long? Read(DbDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : new long?(reader.GetInt64(index));
        }
    }
}
