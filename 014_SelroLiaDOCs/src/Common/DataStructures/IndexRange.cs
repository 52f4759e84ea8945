namespace SelroLia.DOCs.Common.DataStructures
{
    /// <summary>
    /// Count consecutive indexes starting at StartIndex, as handed out by AddRange of the
    /// chunked storages. Default is the empty range at index 0.
    /// </summary>
    public readonly struct IndexRange
    {
        public static readonly IndexRange Default = new IndexRange(0, 0);

        public IndexRange( int startIndex, int count )
        {
            StartIndex = startIndex;
            Count = count;
        }

        public int StartIndex { get; }

        public int Count { get; }
    }
}
