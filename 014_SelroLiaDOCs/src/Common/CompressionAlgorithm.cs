namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// None is zero, so default(CompressionAlgorithm) means no compression.
    /// </summary>
    public enum CompressionAlgorithm
    {
        None = 0,
        GZip = 1,
        LZMA = 2,

        /// <summary>
        /// https://github.com/lz4/lz4
        /// </summary>
        LZ4 = 3,
        LZ4High = 4,
        ZSTD = 5,

        /// <summary>
        /// Deflate (RFC 1951), as in zip entries.
        /// </summary>
        Deflate = 6,
        Brotli = 7,

        Uncompressed = None,

        /// <summary>
        /// Stored without compression, as a zip entry names it.
        /// </summary>
        Store = None
    }
}
