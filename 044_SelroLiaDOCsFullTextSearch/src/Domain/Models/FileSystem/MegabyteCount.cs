/*
 * Wraps a megabyte count and converts it to a ByteCount, using 1024 × 1024 bytes per megabyte.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Models.FileSystem
{
    public class MegabyteCount
    {
        public MegabyteCount(long value)
        {
            Value = value;
        }

        public long Value { get; }

        /// <summary>
        /// Example: 5 gives 5,242,880 bytes. In an unchecked context, the long product wraps
        /// silently past about 8.8 trillion megabytes.
        /// </summary>
        public ByteCount ToBytes() => new ByteCount (Value * 1024 * 1024);
    }
}
