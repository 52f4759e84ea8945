/*
 * Returns null for a database NULL; otherwise returns the column read through GetFloat.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ValueReadActionNullableFloat : ValueReadAction<float?>
    {
        public override float? Read(DbDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : new float?(reader.GetFloat(index));
        }
    }
}
