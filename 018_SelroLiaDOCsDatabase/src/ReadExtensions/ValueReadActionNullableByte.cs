/*
 * Returns null for a database NULL; otherwise returns the column read through GetByte.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ValueReadActionNullableByte : ValueReadAction<byte?>
    {
        public override byte? Read(DbDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : new byte?(reader.GetByte(index));
        }
    }
}
