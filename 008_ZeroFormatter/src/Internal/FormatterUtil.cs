/*
 * Caches FormatterData in two levels, resolver type then element type, so each pair is normally
 * built once. It also indexes each entry by its closed formatter type. The one-argument GetData
 * finds only entries already created through the two-argument overload and returns null otherwise.
 */
using System;
using System.Collections.Concurrent;

namespace ZeroFormatter.Internal
{
    internal static class FormatterUtil
    {
        static readonly ConcurrentDictionary<Type, ConcurrentDictionary<Type, FormatterData>> _cache = new ConcurrentDictionary<Type, ConcurrentDictionary<Type, FormatterData>>();
        static readonly ConcurrentDictionary<Type, FormatterData> _formatters = new ConcurrentDictionary<Type, FormatterData>();

        public static FormatterData GetData(Type formatterType)
        {
            return !_formatters.TryGetValue(formatterType, out FormatterData data) ? null : data;
        }

        public static FormatterData GetData(Type resolverType, Type elementType)
        {
            // formatter cache by resolverType and elementType.
            var inner = _cache.GetOrAdd(resolverType, _ => new ConcurrentDictionary<Type, FormatterData>());
            
            // Under contention GetOrAdd may run this factory more than once. TryAdd keeps the
            // first instance, which need not be the one stored here.
            return inner.GetOrAdd(elementType,
                _ =>
                    {
                        var formatterType = new FormatterData(resolverType, _);
                        _formatters.TryAdd(formatterType.Type, formatterType);
                        return formatterType;
                    }
            );
        }

        public static ZeroFormatter.Formatters.IFormatter Get(Type resolverType, Type elementType)
        {
            var data = GetData(resolverType, elementType);
            // The first call for a pair invokes its static Default getter, and later calls reuse
            // the cached result.
            return data.Formatter;
        }

        public static Type GetType(Type resolverType, Type elementType)
        {
            var data = GetData(resolverType, elementType);
            return data.Type;
        }
    }
}
