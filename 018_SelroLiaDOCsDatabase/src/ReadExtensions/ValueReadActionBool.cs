/*
 * Reads the column as a bool through GetBoolean, with no NULL check.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ValueReadActionBool : ValueReadAction<bool>
    {
        public override bool Read(DbDataReader reader, int index)
        {
            return reader.GetBoolean(index);
        }
    }
}
