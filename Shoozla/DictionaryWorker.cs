/*
 * Splits a concurrent dictionary into contiguous blocks, one per task, and runs the given callback
 * on each block. The tasks are started with the task factory, stop token source and task list
 * inherited from MultiThreadWorker. MultiThreadWorkerDone is raised once all tasks finish. The
 * thread count comes from ThreadHelper.CalculateTreads and is lowered to the item count when there
 * are fewer items than threads. Each block is a new Dictionary, so the callback gets its own copy
 * of its share.
 */
using Shoozla.DataModel.Helper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Shoozla
{
    public class DictionaryWorker<K, V> : MultiThreadWorker
    {
        public delegate void ListWorkerDelegate(Dictionary<K, V> list);
        public event EventHandler MultiThreadWorkerDone;

        private ConcurrentDictionary<K, V> _allItems;

        

        #region Constructor
        public DictionaryWorker(ConcurrentDictionary<K, V> items, ThreadingFactorEnum threadingFactor)
        {
            _allItems = items;
            this.ThreadsNum = Shoozla.DataModel.Helper.ThreadHelper.CalculateTreads(_allItems.Values.Count, threadingFactor);
        }
        #endregion

        public override void SplitAndRun(ParameterizedThreadStart func)
        {
            // Empty input or zero threads raises the done event at once, on the caller's thread
            // with a null sender and null args, and starts no tasks.
            if (_allItems.Count == 0 || ThreadsNum == 0)
            {
                Trace.WriteLine("[INFO] DictionaryWorker: SplitAndRun: no work to do");
                if (MultiThreadWorkerDone != null)
                    MultiThreadWorkerDone(null, null);
                return;
            }

            // Integer division: 10 items over 3 threads gives blocks of 3. 2 items over 4 threads
            // gives 0, which becomes one item per thread across 2 threads.
            int elementsPerBlock = (_allItems.Count) / ThreadsNum;

            if (elementsPerBlock <= 0) // some thread would have 0 en
            {
                elementsPerBlock = 1;
                ThreadsNum = _allItems.Count;
            }

            Stopwatch watch = Stopwatch.StartNew();
            Trace.WriteLine("[INFO] DictionaryWorker: SplitAndRun: Threads count: " + ThreadsNum + " blocksize: " + elementsPerBlock);
            for (int index = 0; index < ThreadsNum; index++)
            {
                int workingBlocksize = 0;
                if (index == 0) workingBlocksize = elementsPerBlock;
                else if (index == ThreadsNum - 1)
                {
                    // The last block takes the remainder: with 10 items and 3 threads, index 2
                    // gets 10 - 2 * 3 = 4 items. With a single thread, index 0 already covers
                    // every item.
                    workingBlocksize = _allItems.Count - index * elementsPerBlock;
                }
                else
                {
                    workingBlocksize = elementsPerBlock;
                }
                //workingBlock is the dictionary assign to the thread.
                Dictionary<K, V> workingBlock = new Dictionary<K, V>(workingBlocksize);
                
                int blockStart = index * elementsPerBlock;
                for (int workingIndex = blockStart; workingIndex < blockStart + workingBlocksize; workingIndex++)
                {//cannot be greater than the source collection
                    // Pairs the key and the value found at the same position in Keys and Values.
                    // ElementAt walks each collection from its start.
                    workingBlock.Add(_allItems.Keys.ElementAt(workingIndex), _allItems.Values.ElementAt(workingIndex));
                }
                
                // The token source is passed both as state, checked when the task body starts, and
                // as the cancellation token. A cancel before the task starts therefore stops the
                // callback from running.
                var task = _factory.StartNew(o =>
                {
                    CancellationTokenSource source = o as CancellationTokenSource;
                    if (!source.IsCancellationRequested)
                    {
                        func.Invoke(workingBlock);
                    }

                }, _stopToken, _stopToken.Token);
                _tasks.Add(task);
            }
            // The continuation is scheduled on the calling thread's synchronization context, which
            // must exist when SplitAndRun is called. The done event is raised there.
            // CancellationToken.None keeps it running even when tasks were cancelled.
            _factory.ContinueWhenAll(_tasks.ToArray(), result =>
            {
                if (MultiThreadWorkerDone != null)
                    MultiThreadWorkerDone(null, null);
                Trace.WriteLine("Tasks ended:" + watch.Elapsed);
            },CancellationToken.None , TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
