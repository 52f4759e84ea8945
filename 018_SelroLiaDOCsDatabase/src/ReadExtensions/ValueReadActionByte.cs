/*
 * Reads the column as a byte through GetByte, with no NULL check.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ValueReadActionByte : ValueReadAction<byte>
    {
        public override byte Read(DbDataReader reader, int index)
        {
            return reader.GetByte(index);
        }
    }
}
