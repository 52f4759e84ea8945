using System;
using System.Data.Common;

namespace SelroLia.DOCs.Database.ReadExtensions
{
    /// <summary>
    /// Чтение значения поля типа <see cref="Nullable{T}"/> (где T - <see cref="Guid"/>).
    /// </summary>
    internal sealed class ValueReadActionNullableGuid : ValueReadAction<Guid?>
    {
        /// <summary>
        /// Reads a uniqueidentifier column, returning null instead of throwing when the field is
        /// DBNull.
        /// </summary>
        public override Guid? Read(DbDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : (Guid?) reader.GetGuid(index);
        }
    }
}
