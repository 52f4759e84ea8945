namespace SelroLia.DOCs.Common.DataStructures
{
    /// <summary>
    /// A run of Count items starting at StartIndex in an indexed store. Default (-1, -1) marks no
    /// range.
    /// </summary>
    public readonly struct IndexRange
    {
        public static readonly IndexRange Default = new IndexRange(-1, -1);

        public readonly int StartIndex;
        public readonly int Count;

        public IndexRange(int startIndex, int count)
        {
            StartIndex = startIndex;
            Count = count;
        }
    }
}
