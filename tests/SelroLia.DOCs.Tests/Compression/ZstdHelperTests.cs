using System;
using System.Linq;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.DataFormatters.Compression;
using Xunit;

namespace SelroLia.DOCs.Tests.Compression
{
    public class ZstdHelperTests
    {
        // The WCF message encoder compresses a pooled buffer behind a header and later restores it.
        [Fact]
        public void PooledBufferRoundTripsBehindHeader()
        {
            var manager = BufferManager.CreateBufferManager(1 << 20, 1 << 16);
            byte[] data = Enumerable.Range(0, 5000).Select(i => (byte)(i % 7)).ToArray();
            byte[] pooled = manager.TakeBuffer(data.Length);
            Array.Copy(data, pooled, data.Length);

            var compressed = ZSTDHelper.CompressBuffer(new ArraySegment<byte>(pooled, 0, data.Length), manager, 4);
            Assert.Equal(4, compressed.Offset);
            Assert.True(compressed.Count < data.Length);

            var restored = ZSTDHelper.DecompressBuffer(compressed, manager);
            Assert.Equal(data, restored.Skip(restored.Offset).Take(restored.Count).ToArray());
        }

        [Fact]
        public void ArraysRoundTrip()
        {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(new string('a', 1000) + "end");
            Assert.Equal(data, ZSTDHelper.Decompress(ZSTDHelper.Compress(data)));
        }

        // Several channels encode and decode their messages at the same time.
        [Fact]
        public void PooledBuffersRoundTripFromSeveralThreads()
        {
            int failures = 0;
            Parallel.For(0, 8, new ParallelOptions { MaxDegreeOfParallelism = 8 }, t =>
            {
                var manager = BufferManager.CreateBufferManager(1 << 22, 1 << 20);
                var random = new Random(t);
                for (int n = 0; n < 200; n++)
                {
                    byte[] data = new byte[20000 + random.Next(20000)];
                    for (int i = 0; i < data.Length; i++)
                        data[i] = (byte)(random.Next(16) + t * 16);
                    byte[] pooled = manager.TakeBuffer(data.Length);
                    Array.Copy(data, pooled, data.Length);
                    try
                    {
                        var compressed = ZSTDHelper.CompressBuffer(new ArraySegment<byte>(pooled, 0, data.Length), manager, 4);
                        var restored = ZSTDHelper.DecompressBuffer(compressed, manager);
                        if (!data.SequenceEqual(restored.Array.Skip(restored.Offset).Take(restored.Count)))
                            Interlocked.Increment(ref failures);
                    }
                    catch (Exception)
                    {
                        Interlocked.Increment(ref failures);
                    }
                }
            });
            Assert.Equal(0, failures);
        }
    }
}
