/*
 * Checks that the pool runs every queued item on threads named after the pool, and that it rejects
 * a zero thread count, a null callback and queueing after Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace Ixledor.Library.Tests
{
    public class ThreadPoolTests
    {
        [Fact]
        public void QueuedItemsRunOnNamedThreads()
        {
            var seen = new SortedDictionary<int, string>();
            // The count of five matches the five queued items, and each item signals exactly once.
            using (var done = new CountdownEvent(5))
            using (var pool = new ThreadPool("pool", 2))
            {
                for (int i = 0; i < 5; i++)
                {
                    pool.QueueUserWorkItem(state =>
                    {
                        // Two worker threads may write at the same time, so access to the
                        // dictionary is locked.
                        lock (seen) seen[(int)state] = Thread.CurrentThread.Name;
                        done.Signal();
                    }, i);
                }

                // The five-second timeout makes Wait return false, so the test fails instead of
                // hanging if an item never runs.
                Assert.True(done.Wait(5000));
            }

            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, seen.Keys);
            // With two threads, names run from pool-0 to pool-1.
            foreach (string name in seen.Values)
                Assert.Contains(name, new[] { "pool-0", "pool-1" });
        }

        [Fact]
        public void BadArgumentsAndDisposedPoolThrow()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new ThreadPool("pool", 0));

            var pool = new ThreadPool("pool", 1);
            Assert.Throws<ArgumentNullException>(() => pool.QueueUserWorkItem(null, null));
            pool.Dispose();
            Assert.Throws<ObjectDisposedException>(() => pool.QueueUserWorkItem(state => { }, null));
        }
    }
}
