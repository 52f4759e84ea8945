/*
 * Memoizes one value per resolver and element type pair in a two-level concurrent map. Create runs
 * on a miss and may run more than once under a race, but only one stored value is returned.
 */
using System;
using System.Collections.Concurrent;

namespace ZeroFormatter.Internal
{
    internal abstract class ResolverCache<T>
    {
        private readonly ConcurrentDictionary<Type, ConcurrentDictionary<Type, T>> _cache = new ConcurrentDictionary<Type, ConcurrentDictionary<Type, T>>();

        public T Get(Type resolverType, Type elementType)
        {
            return _cache.GetOrAdd(resolverType, t => new ConcurrentDictionary<Type, T>()).GetOrAdd(elementType, t => Create(resolverType, t));
        }

        protected abstract T Create(Type resolverType, Type elementType);
    }
}
