/*
 * Keeps one process-wide map from a type and context pair to an AssemblyLoader, so a loader found
 * once can be reused. Lookups return null on a miss, additions keep the first loader stored for a
 * key, and Reset empties the map.
 */
using System;
using System.Collections.Concurrent;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Common.Plugins;

namespace SelroLia.DOCs.Model.Internal.Plugins
{
    internal class InterfaceCreatorCache
    {
        public static InterfaceCreatorCache Instance { get; } = new InterfaceCreatorCache();

        private readonly ConcurrentDictionary<TypeAndContext, AssemblyLoader> _cache = new ConcurrentDictionary<TypeAndContext, AssemblyLoader>();

        private InterfaceCreatorCache()
        {
        }
        
        public AssemblyLoader GetFromCache(Type type, Context context)
        {
            if (_cache.TryGetValue(new TypeAndContext(type, context), out var result))
            {
                return result;
            }

            return null;
        }

        public void AddToCache(Type type, Context context, AssemblyLoader loader)
        {
            // TryAdd leaves an existing entry in place, so a second loader for the same pair is
            // silently dropped.
            _cache.TryAdd(new TypeAndContext(type, context), loader);
        }

        public void Reset()
        {
            _cache.Clear();
        }

        /// <summary>
        /// Dictionary key: two instances match when both the type and the context are equal under
        /// object.Equals, which also counts two null contexts as equal.
        /// </summary>
        private class TypeAndContext
        {
            private readonly Type _type;
            private readonly Context _context;

            public TypeAndContext(Type type, Context context)
            {
                _type = type;
                _context = context;
            }

            public override bool Equals(object obj)
            {
                if (obj is TypeAndContext typeAndContext && Equals(_type, typeAndContext._type) && Equals(_context, typeAndContext._context))
                {
                    return true;
                }

                // When the parts differ, this falls back to reference equality.
                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                // A null context hashes as the type alone, consistent with Equals matching two
                // null contexts.
                return _context != null ? _type.GetHashCode() ^ _context.GetHashCode() : _type.GetHashCode();
            }
        }
    }
}
