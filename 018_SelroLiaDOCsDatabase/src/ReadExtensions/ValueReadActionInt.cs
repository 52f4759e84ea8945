/*
 * Reads the column as an int through GetInt32, with no NULL check.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ValueReadActionInt : ValueReadAction<int>
    {
        public override int Read(DbDataReader reader, int index)
        {
            return reader.GetInt32(index);
        }
    }
}
