/*
 * Fills a new List<T> from the reader through ListDataReader.AppendList; ResultAction<T>.Create
 * picks this when T is exactly a List<>.
 */
namespace SelroLia.DOCs.SqlMapper.Internal;

using System.Collections.Generic;
using System.Data.Common;
using Databases;
using SqlMapper.ORM;

sealed class ListResultAction<T> : CollectionResultAction<List<T>>
{
    public sealed override List<T> Fill(DbDataReader reader, SqlContext context)
    {
        var result = new List<T>();
        ListDataReader.AppendList(result, reader, context);
        return result;
    }
}
