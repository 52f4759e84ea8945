/*
 * Keeps a set of distinct items split across several HashSets. Each set is filled up to the chunk
 * size before a new one is started. TryAdd checks every chunk through Contains first, so an item
 * is stored in only one chunk, and lookups get slower as chunks are added.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common.DataStructures
{
    public class ChunkedHashSet<T>
    {
        private readonly List<HashSet<T>> _sets = new List<HashSet<T>>();
        private readonly int _chunkSize;

        public ChunkedHashSet(int chunkSize = 1000)
        {
            _chunkSize = chunkSize;
        }

        public bool TryAdd(T item)
        {
            if (Contains(item))
                return false;

            if (_sets.Count == 0)
                _sets.Add(new HashSet<T>());

            HashSet<T> set = _sets[_sets.Count - 1];

            // With chunk size 1000, the 1001st distinct item opens a second set. A chunk size of
            // zero or less makes every add start a new set.
            if (set.Count >= _chunkSize)
            {
                set = new HashSet<T>();
                _sets.Add(set);
            }

            return set.Add(item);
        }

        public bool Contains(T item)
        {
            for (int i = 0; i < _sets.Count; i++)
            {
                if (_sets[i].Contains(item))
                    return true;
            }

            return false;
        }
    }
}
