/*
 * Reads the column as a short through GetInt16, with no NULL check.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ValueReadActionShort : ValueReadAction<short>
    {
        public override short Read(DbDataReader reader, int index)
        {
            return reader.GetInt16(index);
        }
    }
}
