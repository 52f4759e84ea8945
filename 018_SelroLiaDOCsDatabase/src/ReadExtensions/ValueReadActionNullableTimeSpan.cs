/*
 * Reads an Int64 column as TimeSpan ticks, so 10000000 becomes one second; DBNull gives null.
 */
using System;
using System.Data.Common;

namespace SelroLia.DOCs.Database.ReadExtensions
{
    internal sealed class ValueReadActionNullableTimeSpan : ValueReadAction<TimeSpan?>
    {
        public override TimeSpan? Read(DbDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : (TimeSpan?) new TimeSpan(reader.GetInt64(index));
        }
    }
}
