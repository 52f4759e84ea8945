/*
 * Reads the raw column value as a byte array. A database NULL or any non-array value becomes null
 * through the as cast.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ValueReadActionByteArray : ValueReadAction<byte[]>
    {
        public override byte[] Read(DbDataReader reader, int index)
        {
            return reader.GetValue(index) as byte[];
        }
    }
}
