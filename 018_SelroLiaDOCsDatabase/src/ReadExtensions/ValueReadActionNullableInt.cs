/*
 * Returns null for a database NULL; otherwise returns the column through GetInt32.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ValueReadActionNullableInt : ValueReadAction<int?>
    {
        public override int? Read(DbDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : new int?(reader.GetInt32(index));
        }
    }
}
