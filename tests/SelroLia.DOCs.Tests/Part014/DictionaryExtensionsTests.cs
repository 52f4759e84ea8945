using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;
using Xunit;

namespace SelroLia.DOCs.Tests.Part014
{
    public class DictionaryExtensionsTests
    {
        [Fact]
        public void GetOrAddWithWriteLock_TwoThreadsOnOneMissingKey_AddItOnce()
        {
            // The first caller's factory waits for a second caller to reach the factory too, for
            // at most half a second; the second caller asks for the same key meanwhile.
            var dictionary = new Dictionary<int, string>();
            using var firstInFactory = new ManualResetEventSlim();
            using var secondInFactory = new ManualResetEventSlim();
            int calls = 0;
            Func<string> factory = () =>
            {
                if (Interlocked.Increment(ref calls) == 1)
                {
                    firstInFactory.Set();
                    secondInFactory.Wait(500);
                }
                else
                    secondInFactory.Set();
                return "value";
            };

            Task<string> first = Task.Run(() => dictionary.GetOrAddWithWriteLock(1, factory));
            firstInFactory.Wait();
            Task<string> second = Task.Run(() => dictionary.GetOrAddWithWriteLock(1, factory));

            Assert.Equal(new[] { "value", "value" }, Task.WhenAll(first, second).GetAwaiter().GetResult());
            Assert.Equal(1, calls);
            Assert.Single(dictionary);
        }
    }
}
