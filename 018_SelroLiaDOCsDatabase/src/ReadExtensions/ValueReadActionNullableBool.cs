/*
 * Returns null for a database NULL; otherwise returns the column read through GetBoolean.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ValueReadActionNullableBool : ValueReadAction<bool?>
    {
        public override bool? Read(DbDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : new bool?(reader.GetBoolean(index));
        }
    }
}
