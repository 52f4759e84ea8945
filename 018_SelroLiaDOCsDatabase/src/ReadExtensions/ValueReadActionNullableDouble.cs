/*
 * Returns null for a database NULL; otherwise returns the column read through GetDouble.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ValueReadActionNullableDouble : ValueReadAction<double?>
    {
        public override double? Read(DbDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : new double?(reader.GetDouble(index));
        }
    }
}
