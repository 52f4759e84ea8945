using System.Collections;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common.DataStructures
{
    /// <summary>
    /// A run of Count items starting at StartIndex in an indexed store. Default (-1, -1) marks no
    /// range. Enumerated, it gives the indexes of its items.
    /// </summary>
    public readonly struct IndexRange : IEnumerable<int>
    {
        public static readonly IndexRange Default = new IndexRange(-1, -1);

        public readonly int StartIndex;
        public readonly int Count;

        public IndexRange(int startIndex, int count)
        {
            StartIndex = startIndex;
            Count = count;
        }

        public IEnumerator<int> GetEnumerator()
        {
            for (var i = 0; i < Count; i++)
                yield return StartIndex + i;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
