/*
 * Fills a new HashSet<T> from the reader by passing it to ListDataReader.AppendHashSet;
 * ResultAction<T>.Create picks this when T is a HashSet<>.
 */
namespace SelroLia.DOCs.SqlMapper.Internal;

using System.Collections.Generic;
using System.Data.Common;
using SqlMapper.ORM;
using Databases;

sealed class HashSetResultAction<T> : CollectionResultAction<HashSet<T>>
{
    public sealed override HashSet<T> Fill(DbDataReader reader, SqlContext context)
    {
        var result = new HashSet<T>();
        ListDataReader.AppendHashSet(result, reader, context);
        return result;
    }
}
