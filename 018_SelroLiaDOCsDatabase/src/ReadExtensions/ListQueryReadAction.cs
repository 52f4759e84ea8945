/*
 * Fills a new List from the first column of each row, in reader order, through the shared
 * ValueReadAction for T.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Collections.Generic;
    using System.Data.Common;

    internal sealed class ListQueryReadAction<T> : CollectionQueryReadAction<List<T>>
    {
        public sealed override List<T> Fill(DbDataReader reader)
        {
            List<T> rows = new List<T>();
            ValueReadAction<T>.Instance.Read(rows, reader);
            return rows;
        }
    }
}
