/*
 * Reads a byte column and returns 0 for DBNull, so a null and a stored zero read the same.
 */
using System.Data.Common;

namespace SelroLia.DOCs.Database.ReadExtensions
{
	/// <summary>
	/// Чтение значений типа Byte.
	/// </summary>
	internal sealed class ValueReadActionByte : ValueReadAction<byte>
	{
        public override byte Read(DbDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? (byte)0 : reader.GetByte(index);
        }
    }
}
