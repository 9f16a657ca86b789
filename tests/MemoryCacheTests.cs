/*
 * Tests of MemoryCacheService, each made with CreateAsync(1) and shut down in a finally block.
 * They cover lookups with typed metadata, eviction order, immediate and deferred release, and
 * Clear. The sizes used fit a capacity of 1024 KB: two 400 KB items (800 KB) fit, a third (1200
 * KB) does not, and 2048 KB exceeds it outright.
 */
using System.Threading;
using System.Threading.Tasks;
using evrorio.servicelib.caching;
using Xunit;

namespace evrorio.tests
{
    public sealed class MemoryCacheTests
    {
        private const int Kb = 1024;

        [Fact]
        public async Task FoundDataComesWithItsMetadata()
        {
            var cache = await MemoryCacheService.CreateAsync(1);
            try
            {
                cache.AddOrUpdate("a", new byte[10], "meta");
                // An existing key keeps its first data.
                cache.AddOrUpdate("a", new byte[20], "other");

                Assert.Equal(10, cache.Find("a", out string metadata).Length);
                Assert.Equal("meta", metadata);
                Assert.Null(cache.Find("missing"));
                // Metadata of another type is not handed out.
                Assert.NotNull(cache.Find("a", out int number));
                Assert.Equal(0, number);
                // Size counts data bytes: 10, not 30, because the second AddOrUpdate on "a" kept
                // the first array.
                Assert.Equal(10, cache.Size);
                Assert.Equal(1, cache.Count);
            }
            finally
            {
                cache.Shutdown(0);
            }
        }

        [Fact]
        public async Task EvictionTakesReleasedThenLeastRecentlyUsed()
        {
            var cache = await MemoryCacheService.CreateAsync(1);
            try
            {
                cache.AddOrUpdate("a", new byte[400 * Kb]);
                // The pauses keep the use times of "a", "b" and the later lookup of "a" apart, so
                // the least-recently-used order has no ties.
                Thread.Sleep(20);
                cache.AddOrUpdate("b", new byte[400 * Kb]);
                Thread.Sleep(20);
                // This lookup refreshes "a", leaving "b" as the oldest entry when "c" needs room.
                cache.Find("a");
                Thread.Sleep(20);

                // No room for c: b is the least recently used.
                cache.AddOrUpdate("c", new byte[400 * Kb]);
                Assert.Null(cache.Find("b"));
                Assert.NotNull(cache.Find("a"));
                // The pause makes the lookup of "c" the most recent use, so only its released
                // state can explain why it goes first below.
                Thread.Sleep(20);
                Assert.NotNull(cache.Find("c"));

                // c is the most recently used, but released entries go first.
                cache.Release("c");
                cache.AddOrUpdate("d", new byte[400 * Kb]);
                Assert.Null(cache.Find("c"));
                Assert.NotNull(cache.Find("a"));
                Assert.NotNull(cache.Find("d"));
                // Only "a" and "d" remain, 2 × 400 KB.
                Assert.Equal(800 * Kb, cache.Size);

                // An item larger than the capacity empties the cache and is not kept.
                cache.AddOrUpdate("huge", new byte[2048 * Kb]);
                // Count 0 means "a" and "d" were evicted as well, even though "huge" could never
                // fit.
                Assert.Equal(0, cache.Count);
                Assert.Null(cache.Find("huge"));
            }
            finally
            {
                cache.Shutdown(0);
            }
        }

        [Fact]
        public async Task ReleaseNowRemovesAndClearEmpties()
        {
            var cache = await MemoryCacheService.CreateAsync(1);
            try
            {
                cache.AddOrUpdate("a", new byte[100]);
                cache.AddOrUpdate("b", new byte[200]);
                cache.AddOrUpdate("c", new byte[300]);

                cache.Release("a", immediate: true);
                Assert.Null(cache.Find("a"));
                // The size drops from 600 to 500, the 100 bytes of "a".
                Assert.Equal(500, cache.Size);

                // A deferred release keeps the data until room is needed.
                cache.Release(new[] { "b" });
                Assert.NotNull(cache.Find("b"));

                cache.Clear();
                Assert.Equal(0, cache.Count);
                Assert.Equal(0, cache.Size);
            }
            finally
            {
                cache.Shutdown(0);
            }
        }
    }
}
