/*
 * Returns the single value from ExecuteScalar, converted to T. It builds a log from the
 * description, runs the SQL through the database executor with the prepared context and resolved
 * timeout, then passes the raw value to TypesHelper.Convert. Only the two whole-result overloads
 * work; the paged and streamed ones throw NotSupportedException. ResultAction<T>.Create picks this
 * for system types that are not collections.
 */
namespace SelroLia.DOCs.SqlMapper.Internal;

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics.Contracts;
using Common.Extensions;
using Common.Helpers;
using Resources;
using Databases;

sealed class ScalarResultAction<T> : ResultAction<T>
{
    public sealed override T Get(Database database, string sql, SqlContext context, int timeout, string? description, int pageSize)
    {
        var log = database.Options.CreateLog(description);
        // The timeout and context are not used as given but are first passed through the database
        // options; pageSize is ignored because only one value is read.
        var value = database.Executor.ExecuteScalar(sql, database.Options.PrepareContext(context), database.Options.GetQueryTimeout(timeout), log);
        return TypesHelper.Convert<T>(value, false);
    }

    public sealed override async Task<T> GetAsync(Database database, string sql, SqlContext context, int timeout, string? description, int pageSize, CancellationToken token)
    {
        var log = database.Options.CreateLog(description);
        // ConfigureAwait(false) lets the conversion continue on any thread rather than on the
        // caller's captured context.
        var value = await database.Executor.ExecuteScalarAsync(sql, database.Options.PrepareContext(context), database.Options.GetQueryTimeout(timeout), log, token).ConfigureAwait(false);
        return TypesHelper.Convert<T>(value, false);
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
