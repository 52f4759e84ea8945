/*
 * Reads the column as a float through GetFloat, with no NULL check.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ValueReadActionFloat : ValueReadAction<float>
    {
        public override float Read(DbDataReader reader, int index)
        {
            return reader.GetFloat(index);
        }
    }
}
