/*
 * Returns null for a database NULL, otherwise the column's string. This is the action registered
 * for string.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ValueReadActionNullableString : ValueReadAction<string>
    {
        public override string Read(DbDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : reader.GetString(index);
        }
    }
}
