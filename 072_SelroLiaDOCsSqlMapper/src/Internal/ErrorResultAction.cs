/*
 * Stands in for result types the mapper cannot handle: every Get, GetAsync, Read and ReadAsync
 * overload throws NotSupportedException with the full name of T as its message.
 * ResultAction<T>.Create returns it for a T that is not a collection, DynamicDataSet or
 * DynamicDataTable and for which IsSystemType is false, so the failure appears on first use rather
 * than during selection.
 */
namespace SelroLia.DOCs.SqlMapper.Internal;

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Data.Common;
using Common;
using Common.Extensions;
using Data;
using Databases;
using SqlMapper.ORM;

sealed class ErrorResultAction<T> : ResultAction<T>
{
    public sealed override T Get(Database database, string sql, SqlContext context, int timeout, string? description, int pageSize)
    {
        throw new NotSupportedException(typeof(T).FullName);
    }

    /// <summary>
    /// Not async, so the exception is thrown straight to the caller instead of being returned in a
    /// faulted Task.
    /// </summary>
    public sealed override Task<T> GetAsync(Database database, string sql, SqlContext context, int timeout, string? description, int pageSize, CancellationToken token)
    {
        throw new NotSupportedException(typeof(T).FullName);
    }

    public sealed override T Get(Database database, string sql, int readOffset, int readCount, SqlContext context, int timeout, string? description)
    {
        throw new NotSupportedException(typeof(T).FullName);
    }

    public sealed override Task<T> GetAsync(Database database, string sql, int readOffset, int readCount, SqlContext context, int timeout, string? description, CancellationToken token)
    {
        throw new NotSupportedException(typeof(T).FullName);
    }

    public sealed override void Read(Database database, Action<T> onPartLoaded, int packetSize, string sql, SqlContext context, int timeout, string? description, int pageSize)
    {
        throw new NotSupportedException(typeof(T).FullName);
    }

    public sealed override Task ReadAsync(Database database, Func<T, ValueTask> onPartLoaded, int packetSize, string sql, SqlContext context, int timeout, string? description, int pageSize, CancellationToken token)
    {
        throw new NotSupportedException(typeof(T).FullName);
    }
}
