/*
 * Divides a list into contiguous ranges, one per task, and runs the given callback on each range
 * through the inherited task factory. MultiThreadWorkerDone is raised on the caller's
 * synchronization context after every task has completed. The thread count comes from
 * ThreadHelper.CalculateTreads and is cut to the item count when the list is shorter.
 */
using Shoozla.DataModel.Helper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Shoozla
{
    public class ListWorker<T> : MultiThreadWorker
    {
        public delegate void ListWorkerDelegate(List<T> list);

        public event EventHandler MultiThreadWorkerDone;
        
        private List<T> _allItems;

        #region Constructor
        public ListWorker(List<T> items, ThreadingFactorEnum threadingFactor)
        {
            _allItems = items;
            ThreadsNum = Shoozla.DataModel.Helper.ThreadHelper.CalculateTreads(_allItems.Count, threadingFactor);
        }
        #endregion

        public override void SplitAndRun(ParameterizedThreadStart func)
        {
            // With nothing to process, the done event is raised synchronously with null arguments
            // and no task is started.
            if (_allItems.Count == 0 || ThreadsNum == 0)
            {
                Trace.WriteLine("[INFO] ListWorker: SplitAndRun: no work to do");
                if (MultiThreadWorkerDone != null)
                    MultiThreadWorkerDone(null, null);
                return;
            }

             // For example, 7 items over 2 threads gives 3 per block, and 3 items over 5 threads
             // gives 0. That case becomes 3 threads of 1 item each.
             int elementsPerBlock = _allItems.Count / ThreadsNum;
             if (elementsPerBlock <= 0) // some thread would have 0 en
             {
               elementsPerBlock = 1;
               ThreadsNum = _allItems.Count;
             }

             Stopwatch watch = Stopwatch.StartNew();
             Trace.WriteLine("[INFO] ListWorker: SplitAndRun: Threads count: " + ThreadsNum + " blocksize: " + elementsPerBlock);
            for (int index = 0; index < ThreadsNum; index++)
            {
                int workingBlocksize = 0;
                if (index == 0) workingBlocksize = elementsPerBlock;
                else if (index == ThreadsNum - 1)
                {
                    // The last range absorbs the remainder: 7 items over 2 threads gives index 1
                    // the range 7 - 3 = 4 items.
                    workingBlocksize = _allItems.Count - index * elementsPerBlock;
                }
                else
                {
                    workingBlocksize = elementsPerBlock;
                }
                // GetRange returns a new shallow-copied list, so each task works on its own list
                // holding the same elements.
                List<T> workingBlock = _allItems.GetRange(index * elementsPerBlock,
                                                                workingBlocksize);

                
                // A task whose token source was cancelled before it starts skips the callback.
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
            // Runs after all tasks, including cancelled ones, on the synchronization context
            // captured here, which must exist on the calling thread.
            _factory.ContinueWhenAll(_tasks.ToArray(), result =>
            {
                if (MultiThreadWorkerDone != null)
                    MultiThreadWorkerDone(null, null);
                Trace.WriteLine("Tasks ended:" + watch.Elapsed);
            }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
