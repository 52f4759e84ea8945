/*
 * Fills a new HashSet from the first column of each row through the shared ValueReadAction for T.
 * Duplicate values collapse into one entry.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Collections.Generic;
    using System.Data.Common;

    internal sealed class HashSetQueryReadAction<T> : CollectionQueryReadAction<HashSet<T>>
    {
        public sealed override HashSet<T> Fill(DbDataReader reader)
        {
            HashSet<T> rows = new HashSet<T>();
            ValueReadAction<T>.Instance.Read(rows, reader);
            return rows;
        }
    }
}
