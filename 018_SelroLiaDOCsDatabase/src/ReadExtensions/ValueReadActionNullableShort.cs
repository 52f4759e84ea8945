/*
 * Returns null for a database NULL; otherwise returns the column read through GetInt16.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ValueReadActionNullableShort : ValueReadAction<short?>
    {
        public override short? Read(DbDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : new short?(reader.GetInt16(index));
        }
    }
}
