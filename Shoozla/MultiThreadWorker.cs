namespace Shoozla
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Base class for multithreaded workers
    /// </summary>
    public abstract class MultiThreadWorker
    {
        /// <summary>
        /// Gets the threads num.
        /// </summary>
        /// <value>
        /// The threads num.
        /// </value>
        public int ThreadsNum
        {
            get;
            protected set;
        }

        /// <summary>
        /// a cancellation token source to handle aborts
        /// </summary>
        protected CancellationTokenSource _stopToken;

        /// <summary>
        /// task factory
        /// </summary>
        protected TaskFactory _factory;

        /// <summary>
        /// create list to store the datastructure
        /// </summary>
        protected List<Task> _tasks = new List<Task>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiThreadWorker"/> class.
        /// </summary>
        public MultiThreadWorker()
        {
            this._stopToken = new CancellationTokenSource();
            this._factory = Task.Factory;
        }

        /// <summary>
        /// Stops the threads.
        /// </summary>
        public void StopThreads()
        {
            this._stopToken.Cancel();
        }

        /// <summary>
        /// main funktion for multithreading
        /// must be overriden
        /// </summary>
        /// <param name="func">The func.</param>
        public abstract void SplitAndRun(ParameterizedThreadStart func);
            
        
    }
}
