/*
 * Handles other collection types T by letting ListDataReader.Create<T> build the whole result from
 * the reader.
 */
namespace SelroLia.DOCs.SqlMapper.Internal;

using System.Data.Common;
using SqlMapper.ORM;
using Databases;

sealed class ICollectionResultAction<T> : CollectionResultAction<T>
{
    public sealed override T Fill(DbDataReader reader, SqlContext context)
    {
        return ListDataReader.Create<T>(reader, context);
    }
}
