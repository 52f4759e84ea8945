/*
 * Builds a TimeSpan by treating the column's 64-bit integer value as a count of ticks.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System;
    using System.Data.Common;

    internal sealed class ValueReadActionTimeSpan : ValueReadAction<TimeSpan>
    {
        public override TimeSpan Read(DbDataReader reader, int index)
        {
            return new TimeSpan(reader.GetInt64(index));
        }
    }
}
