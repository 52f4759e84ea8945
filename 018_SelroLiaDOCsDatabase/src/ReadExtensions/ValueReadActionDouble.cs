/*
 * Reads the column as a double through GetDouble, with no NULL check.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ValueReadActionDouble : ValueReadAction<double>
    {
        public override double Read(DbDataReader reader, int index)
        {
            return reader.GetDouble(index);
        }
    }
}
