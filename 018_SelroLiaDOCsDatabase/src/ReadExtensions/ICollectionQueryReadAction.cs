/*
 * Delegates to ListQueryReader, which builds T by reflection and fills it from the first column.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal sealed class ICollectionQueryReadAction<T> : CollectionQueryReadAction<T>
    {
        public sealed override T Fill(DbDataReader reader)
        {
            return ListQueryReader.Create<T>(reader);
        }
    }
}
