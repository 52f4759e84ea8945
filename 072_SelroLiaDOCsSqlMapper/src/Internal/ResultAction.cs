/*
 * Defines how one result of type T is fetched from a Database: whole, by offset and count, or
 * streamed in parts. It also picks one implementation for each T. The static constructor calls
 * Create once for each closed T and keeps that choice in Instance, so the type checks run only
 * once for each result type.
 */
namespace SelroLia.DOCs.SqlMapper.Internal;

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Collections.Generic;
using Common.Extensions;
using Common.Helpers;
using Data;
using Databases;
using SqlMapper.ORM;
using Resources;

abstract class ResultAction<T>
{
    public abstract T Get(Database database, string sql, SqlContext context, int timeout, string? description, int pageSize);
    public abstract Task<T> GetAsync(Database database, string sql, SqlContext context, int timeout, string? description, int pageSize, CancellationToken token);

    public abstract T Get(Database database, string sql, int readOffset, int readCount, SqlContext context, int timeout, string? description);
    public abstract Task<T> GetAsync(Database database, string sql, int readOffset, int readCount, SqlContext context, int timeout, string? description, CancellationToken token);

    public abstract void Read(Database database, Action<T> onPartLoaded, int packetSize, string sql, SqlContext context, int timeout, string? description, int pageSize);
    public abstract Task ReadAsync(Database database, Func<T, ValueTask> onPartLoaded, int packetSize, string sql, SqlContext context, int timeout, string? description, int pageSize, CancellationToken token);

    static ResultAction()
    {
        Instance = Create();
    }

    public static ResultAction<T> Instance { get; }

    /// <summary>
    /// Checks run in this order: collections first, then the two dynamic table types, then
    /// non-system types get the throwing action, and anything left is treated as a scalar.
    /// </summary>
    private static ResultAction<T> Create()
    {
        var type = typeof(T);
        if (type.TryGetCollectionItemType(out var itemType))
        {
            var genericType = type.IsGenericType ? type.GetGenericTypeDefinition() : null;
            if (genericType == typeof(List<>))
            {
                // The item type is only known at run time, so the generic action is built by
                // reflection; for T = List<int>, itemType is int and this yields a
                // ListResultAction<int>.
                return (ResultAction<T>)Activator.CreateInstance(typeof(ListResultAction<>).MakeGenericType(itemType));
            }

            if (genericType == typeof(HashSet<>))
            {
                return (ResultAction<T>)Activator.CreateInstance(typeof(HashSetResultAction<>).MakeGenericType(itemType));
            }

            // Any other collection with a found item type is built whole by ListDataReader.Create.
            return (ResultAction<T>)(object)new ICollectionResultAction<T>();
        }

        if (type == typeof(DynamicDataSet))
        {
            return new DynamicDataSetResultAction<T>();
        }

        if (type == typeof(DynamicDataTable))
        {
            return new DynamicDataTableResultAction<T>();
        }

        if (!type.IsSystemType())
        {
            return new ErrorResultAction<T>();
        }

        return new ScalarResultAction<T>();
    }
}
