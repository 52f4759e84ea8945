/*
 * Reads the column as a decimal through GetDecimal, with no NULL check.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ValueReadActionDecimal : ValueReadAction<decimal>
    {
        public override decimal Read(DbDataReader reader, int index)
        {
            return reader.GetDecimal(index);
        }
    }
}
