/*
 * Checks that the file server's checksum cache matches an entry only when file id, version and
 * storage name are all the same, so a lookup that differs in any one of them misses.
 */
using SelroLia.DOCs.FileServer.Contract;
using Xunit;

namespace SelroLia.DOCs.Tests.Part041
{
    public class ChecksumCacheTests
    {
        // The file server reuses a cached checksum only for the same file, version and storage.
        [Fact]
        public void ChecksumIsFoundOnlyForTheSameVersionAndStorage()
        {
            using (var cache = new ChecksumCache())
            {
                cache.AddChecksum(7, 1, "main", 111u);
                // A second add for the same key replaces the first, so the lookup below gets 222
                // rather than 111.
                cache.AddChecksum(7, 1, "main", 222u);

                Assert.True(cache.TryGetChecksum(7, 1, "main", out uint checksum));
                Assert.Equal(222u, checksum);
                Assert.False(cache.TryGetChecksum(7, 2, "main", out _));
                Assert.False(cache.TryGetChecksum(7, 1, "archive", out _));
                Assert.False(cache.TryGetChecksum("7", "main", out _));
            }
        }
    }
}
