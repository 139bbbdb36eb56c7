/*
 * Checks that ListWorker and DictionaryWorker pass every item of their collection, in blocks, to a
 * given function exactly once, then raise MultiThreadWorkerDone. It also checks that calling
 * StopThreads before SplitAndRun keeps every block from running while done is still raised. Every
 * test hands in Take, which counts blocks and gathers items in a thread-safe bag. The assertions
 * sort what was gathered, since blocks may finish in any order. The constructor and Dispose swap
 * the synchronization context around each test.
 */
namespace Shoozla.Tests
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Shoozla.DataModel.Helper;
    using Xunit;

    /// <summary>ListWorker and DictionaryWorker, the application's work splitting.</summary>
    public class WorkerTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the caller's
        /// context before it is replaced, and Dispose can restore it.
        /// </summary>
        private readonly SynchronizationContext previousContext = SynchronizationContext.Current;

        /// <summary>
        /// A concurrent bag, since blocks may run on several threads at once.
        /// </summary>
        private readonly ConcurrentBag<object> handed = new ConcurrentBag<object>();

        /// <summary>
        /// Counts calls of Take through Interlocked; it must stay 0 in the stopped test.
        /// </summary>
        private int blocks;

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh context, bag and
        /// count.
        /// </summary>
        public WorkerTests()
        {
            // The workers raise MultiThreadWorkerDone through the current context, as on the UI thread.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
        }

        public void Dispose()
        {
            SynchronizationContext.SetSynchronizationContext(this.previousContext);
        }

        [Fact]
        public void ListWorkerHandsEveryItemOnceThenIsDone()
        {
            var items = Enumerable.Range(0, 7).ToList();
            var worker = new ListWorker<int>(items, ThreadingFactorEnum.Maximum);
            var done = new ManualResetEventSlim();
            worker.MultiThreadWorkerDone += (s, e) => done.Set();

            worker.SplitAndRun(this.Take);

            Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            // The sorted items must equal 0 to 6 in order, so a missing or repeated item fails.
            Assert.Equal(items, this.handed.Cast<int>().OrderBy(i => i));
        }

        [Fact]
        public void DictionaryWorkerHandsEveryPairOnceThenIsDone()
        {
            var items = new ConcurrentDictionary<string, int>(
                Enumerable.Range(0, 7).ToDictionary(i => "key" + i, i => i));
            var worker = new DictionaryWorker<string, int>(items, ThreadingFactorEnum.Maximum);
            var done = new ManualResetEventSlim();
            worker.MultiThreadWorkerDone += (s, e) => done.Set();

            worker.SplitAndRun(this.Take);

            Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            // Pairs are compared as "key=value" strings sorted by value, e.g. "key3=3", since
            // pairs from the bag come back in any order.
            Assert.Equal(
                items.OrderBy(p => p.Value).Select(p => p.Key + "=" + p.Value),
                this.handed.Cast<KeyValuePair<string, int>>().OrderBy(p => p.Value).Select(p => p.Key + "=" + p.Value));
        }

        [Fact]
        public void NoBlockRunsAfterStopThreadsAndBothWorkersAreDone()
        {
            var list = new ListWorker<int>(new List<int> { 1, 2, 3 }, ThreadingFactorEnum.Maximum);
            var listDone = new ManualResetEventSlim();
            list.MultiThreadWorkerDone += (s, e) => listDone.Set();
            // StopThreads comes before SplitAndRun, so no block has started yet.
            list.StopThreads();
            list.SplitAndRun(this.Take);

            var dictionary = new DictionaryWorker<int, int>(
                new ConcurrentDictionary<int, int>(new Dictionary<int, int> { { 1, 1 }, { 2, 2 } }),
                ThreadingFactorEnum.Maximum);
            var done = new ManualResetEventSlim();
            dictionary.MultiThreadWorkerDone += (s, e) => done.Set();
            dictionary.StopThreads();
            dictionary.SplitAndRun(this.Take);

            // Both workers must still raise done even though nothing runs.
            Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            Assert.True(listDone.Wait(TimeSpan.FromSeconds(10)));
            // The pause gives a late block time to increment the count before it is checked.
            Thread.Sleep(100);
            Assert.Equal(0, this.blocks);
        }

        /// <summary>The function given to the workers: records each item of its block.</summary>
        private void Take(object block)
        {
            // Counts blocks, not items.
            Interlocked.Increment(ref this.blocks);
            // Each block is enumerated without knowing its type: ints from the list worker,
            // key-value pairs from the dictionary worker.
            foreach (object item in (IEnumerable)block)
            {
                this.handed.Add(item);
            }
        }
    }
}
