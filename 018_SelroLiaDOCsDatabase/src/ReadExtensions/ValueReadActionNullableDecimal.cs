/*
 * Returns null for a database NULL; otherwise returns the column read through GetDecimal.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ValueReadActionNullableDecimal : ValueReadAction<decimal?>
    {
        public override decimal? Read(DbDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : new decimal?(reader.GetDecimal(index));
        }
    }
}
