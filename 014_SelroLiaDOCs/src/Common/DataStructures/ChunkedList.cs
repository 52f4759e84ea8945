/*
 * Stores items in a growing list of fixed-size arrays whose length is a power of two, so an index
 * splits into a chunk number and an offset by shift and mask, and growth never copies existing
 * items. Count tracks the used slots, and Add and the setter refuse to write beyond it. Chunks
 * stay allocated until TrimExcess drops the unused tail. Enumeration walks the chunks through
 * GetByChunks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Common.DataStructures
{
    public class ChunkedList<T> : IEnumerable<T>
    {
        private readonly List<Array> _chunks = new List<Array>();
        readonly int _chunkSizePower;
        readonly int _chunkSize;
        private int _count;

        public ChunkedList(int chunkSizePower = 10)
        {
            if (chunkSizePower < 0 || chunkSizePower > 31)
            {
                throw new ArgumentOutOfRangeException(nameof(chunkSizePower));
            }

            _chunkSizePower = chunkSizePower;
            // For example, chunkSizePower 10 gives chunks of 1024 items, and index 2500 maps to
            // chunk 2 (2500 >> 10) at offset 452 (2500 & 1023).
            _chunkSize = 1 << chunkSizePower;
        }

        public int Count => _count;

        /// <summary>
        /// Returns the index of the first added item and how many were added. An empty range gives
        /// index -1 and count 0.
        /// </summary>
        public IndexRange AddRange(IEnumerable<T> range)
        {
            var index = -1;
            var count = 0;
            foreach (var item in range)
            {
                count++;
                var currentIndex = Add(item);
                if (index < 0)
                    index = currentIndex;
            }

            return new IndexRange(index, count);
        }

        public int Add(T item)
        {
            int result = _count;
            // A new chunk is allocated only when every allocated slot is in use, so chunks left
            // over after Clear or removals are reused.
            if (result >= _chunks.Count * _chunkSize)
                _chunks.Add(new T[_chunkSize]);
            // Count is raised before the write because Set rejects any index at or past Count.
            _count++;
            this[result] = item;
            return result;
        }

        public T this[int index]
        {
            // The getter checks no bound against Count, so reading past Count inside an allocated
            // chunk returns whatever the slot still holds.
            get => ((T[])_chunks[index >> _chunkSizePower])[index & (_chunkSize - 1)];
            set => this.Set(index, value);
        }

        void Set(int index, T value)
        {
            if (index < 0 || index >= _count)
            {
                throw new InvalidOperationException();
            }

            ((T[])_chunks[index >> _chunkSizePower])[index & (_chunkSize - 1)] = value;
        }

        public IEnumerable<T> this[IEnumerable<int> indexes] => indexes.Select(x => this[x]);

        /// <summary>
        /// Only resets Count; the chunk arrays and the references in them stay until they are
        /// overwritten or trimmed.
        /// </summary>
        public void Clear()
        {
            _count = 0;
        }

        public T Pop()
        {
            var index = _count - 1;
            if (index < 0)
                throw new InvalidOperationException();
            return RemoveAt(index);
        }

        public T RemoveAt(int index)
        {
            var result = this[index];
            // Shifts every later item one place left, so the cost grows with the number of items
            // after index.
            for (int i = index; i < _count - 1; i++)
            {
                this[i] = this[i + 1];
            }

            this[_count - 1] = default;
            _count--;

            return result;
        }

        public void TrimExcess()
        {
            // Removes trailing chunks while the remaining ones can still hold Count. For example,
            // with 1024-item chunks, Count 1500 and 4 chunks, two chunks go and two remain. Each
            // chunk is cleared first so it drops its references.
            while (Count <= (_chunks.Count - 1) * _chunkSize)
            {
                var itemsToRemove = _chunks[_chunks.Count - 1];
                Array.Clear(itemsToRemove, 0, itemsToRemove.Length);
                _chunks.RemoveAt(_chunks.Count - 1);
            }

            _chunks.TrimExcess();
        }

        public IEnumerable<T[]> GetByChunks()
        {
            // Full chunks are yielded as the internal arrays themselves, so writes into them
            // change the list. Only the partly filled last chunk is copied, trimmed to its used
            // length. Count is read when enumeration begins.
            var itemsToReturnCount = Count;
            var chunkIndex = 0;
            while (itemsToReturnCount >= _chunkSize)
            {
                yield return (T[])_chunks[chunkIndex++];
                itemsToReturnCount -= _chunkSize;
            }

            if (itemsToReturnCount > 0)
            {
                var tempArray = new T[itemsToReturnCount];
                Array.Copy((T[])_chunks[chunkIndex], tempArray, tempArray.Length);
                yield return tempArray;
            }
        }

        public IEnumerator<T> GetEnumerator() => GetByChunks().SelectMany(x => x).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
