/*
 * Turns a Hints flag value into a SQL Server table hint clause such as " WITH(NOLOCK)". Only
 * NoLock and HoldLock are recognised. Results, including null for combinations that give no
 * clause, are cached per numeric flag value in a thread-safe dictionary. Hints.None is pre-seeded
 * as null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.SqlMapper.Internal;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer
{
    internal static class SqlServerHints
    {
        private static readonly ConcurrentDictionary<Int32, String> _cache;
        private static readonly HashSet<Hints> _availableValues = new HashSet<Hints>
        {
            Hints.NoLock,
            Hints.HoldLock,
        };

        static SqlServerHints()
        {
            _cache = new ConcurrentDictionary<Int32, String>();
            _cache.TryAdd((Int32)Hints.None, null);
        }

        public static String Get(Hints hints)
        {
            if (_cache.TryGetValue((Int32)hints, out var value))
                return value;

            // Only the supported flags present in hints are kept. NoLock|HoldLock produces both
            // upper-cased names joined by ", " inside WITH(...), and a value holding no supported
            // flag gives null.
            var items = CommonHelper.GetEnumItems(hints, _availableValues);
            value = items.Count > 0 ? $" WITH({String.Join(", ", items.Select(i => i.EnumToString().ToUpper()))})" : null;
            // When two threads race on the same value, both compute the same string and the first
            // TryAdd wins, so the result does not depend on which thread wins.
            _cache.TryAdd((Int32)hints, value);
            return value;
        }
    }
}
