/*
 * Reads the column through GetString with no NULL check, unlike the nullable string reader.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ValueReadActionString : ValueReadAction<string>
    {
        public override string Read(DbDataReader reader, int index)
        {
            return reader.GetString(index);
        }
    }
}
