/*
 * Runs a tag search over a list of songs in parallel on a background task and reports it through
 * progress events. Start checks the list and the token. FindMultipleTags then sets how many songs
 * run at once, raises Started, feeds each song to FindTags and raises Completed. Derived searchers
 * supply the lookup itself by overriding FindTagsInternal. The counters Current, Maximum and
 * Description are shared by all worker threads and events, and Songs is cleared when a run ends,
 * so it must be assigned again before each Start.
 */
namespace Shoozla.DataModel
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;
    using Shoozla.DataModel.Helper;
    using System.Linq;

    public abstract class TagsSearcher : IProgressOperation
    {
        #region Delegates

        /// <summary>
        /// Signature for TagFound; it carries no arguments, so a subscriber cannot tell from the
        /// call which song matched.
        /// </summary>
        public delegate void TagsFoundHandler();

        #endregion Delegates

        private event EventHandler<ProgressOperationEventArgs> _progressMade;

        private event EventHandler<ProgressOperationEventArgs> _progressCompleted;

        private event EventHandler<ProgressOperationEventArgs> _searchStarted;

        /// <summary>
        /// Holds the list being searched so FindMultipleTags can hand its size to
        /// FinalizeSearchOnCompleted.
        /// </summary>
        private List<Mp3File> _externalMp3List;
        /// <summary>
        /// 0 from Start until Completed is raised for that run, 1 otherwise; Completed is raised once a run.
        /// </summary>
        private int _completedRaised = 1;
        /// <summary>
        /// Shared by every Parallel.ForEach run; holds both the cancellation token and the degree
        /// of parallelism set for each run.
        /// </summary>
        private ParallelOptions _parallelSettings;
        private CancellationTokenSource _cancelTokenSource;

        private event TagsFoundHandler _tagFound;

        private StatisticsLogger _stats;

        #region Event Handlers

        public event EventHandler<ProgressOperationEventArgs> ProgressChanged
        {
            add { _progressMade += value; }
            remove { _progressMade -= value; }
        }

        public event EventHandler<ProgressOperationEventArgs> Completed
        {
            add { _progressCompleted += value; }
            remove { _progressCompleted -= value; }
        }

        public event EventHandler<ProgressOperationEventArgs> Started
        {
            add { _searchStarted += value; }
            remove { _searchStarted -= value; }
        }

        #endregion Event Handlers

        #region IProgressOperation - Public Properties

        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public int Current { get; set; }
        public string Description { get; set; }
        public string AddInName { get; protected set; }
        public string AddInDescription { get; protected set; }
        /// <summary>
        /// Setting cancel token source. This will terminate the song importer
        /// if the cancel token is signaled
        /// </summary>
        public CancellationTokenSource CancelTokenSource
        {
            get { return _cancelTokenSource; }
            // Null and the source already held are ignored, and a source that is already cancelled
            // is refused with an exception. The token is also copied into _parallelSettings, so
            // this setter relies on this() having created those settings first.
            set
            {
                if ((value != _cancelTokenSource) && (value != null))
                {
                    if (value.Token.IsCancellationRequested)
                        throw new Exception("Cannot set CancelToken");
                    _cancelTokenSource = value;
                    _parallelSettings.CancellationToken = value.Token;
                }
            }
        }

        #endregion IProgressOperation - Public Properties

        public event TagsFoundHandler TagFound
        {
            add { _tagFound += value; }
            remove { _tagFound -= value; }
        }

        public ThreadingFactorEnum ThreadingFactor { get; set; }
        public List<Mp3File> Songs { get; set; }

        #region Constructors and Destructors

        /// <summary>
        /// Constructs the TagsSearcher
        /// </summary>
        public TagsSearcher()
        {
            // SetAddInInformation is virtual and runs here, before any derived constructor body,
            // so an override must not rely on fields the derived constructor sets.
            SetAddInInformation();
            // Subscribing here makes the statistics step the first Completed handler, ahead of any
            // handler a caller adds later.
            this.Completed += FinalizeSearchOnCompleted;
            this._parallelSettings = new ParallelOptions();
            ThreadingFactor = ThreadingFactorEnum.Maximum;
        }

        /// <summary>
        /// Constructs the TagsSearcher
        /// </summary>
        /// <param name="cancelTokenSource"></param>
        /// <param name="stats"></param>
        public TagsSearcher(CancellationTokenSource cancelTokenSource, StatisticsLogger stats) :
            this()
        {
            _stats = stats;
            // Goes through the property setter so the token also reaches the parallel settings
            // created by this().
            CancelTokenSource = cancelTokenSource;
        }

        #endregion Constructors and Destructors

        public override string ToString()
        {
            return AddInName;
        }

        protected virtual void SetAddInInformation()
        {
            AddInName = "Generic Cover Searcher";
            AddInDescription = "Add-in Description";
        }
        public System.Windows.Media.Imaging.BitmapImage Icon
        {
            get
            {
                // Converts whatever GetIcon returns; derived searchers override GetIcon to supply
                // their own image.
                return Shoozla.DataModel.Helper.ImageHelper.ImageToBitmapImage(this.GetIcon());
            }
        }
        public virtual Image GetIcon()
        {
            return null;
        }

        public virtual bool Initialize()
        {
            return true;
        }

        /// <summary>
        /// Signals the token, which stops Parallel.ForEach from starting further songs, then raises
        /// Completed at once on the calling thread with the count reached so far.
        /// </summary>
        public void CancelAsync()
        {
            CancelTokenSource.Cancel();
            StopSearch(); // anticipate cancelToken
        }

        /// <summary>
        /// Raises Completed with Current as the count; used after cancellation, after a failure and
        /// when the task cannot be started, as well as by CancelAsync.
        /// </summary>
        public void StopSearch()
        {
            Trace.WriteLine("Search stopped");
            RaiseSearchCompleted(Current);
        }

        /// <summary>
        /// Completed handler that copies counts into the shared StatisticsLogger. Both counts come
        /// from _externalMp3List, the list of the run, which stays set after the finally block in
        /// FindMultipleTags clears Songs.
        /// </summary>
        private void FinalizeSearchOnCompleted(object sender, ProgressOperationEventArgs e)
        {
            int allFiles = this._externalMp3List.Count;
            int withCover = this._externalMp3List.Count(c => c.ImageUrl != null);
            _stats.TotalSearchedFiles = allFiles;
            _stats.SongFound = withCover;

            Trace.WriteLine(string.Format("[INFO] Tag Search Terminated"));
        }

        #region Made Progresses

        /// <summary>
        /// Called once per song by FindTags on worker threads. Current is increased before the
        /// event, so with Maximum 40 the first call reports 1 of 40 and the last 40 of 40. Handlers
        /// run one by one through DynamicInvoke on the worker thread, so UI subscribers must
        /// marshal to their own thread, and a handler's exception arrives wrapped in a
        /// TargetInvocationException.
        /// </summary>
        protected void RaiseProgressMade()
        {
            lock (this)
            {
                Current = Current + 1;
            }

            if (_progressMade != null)
            {
                foreach (Delegate handler in _progressMade.GetInvocationList())
                {
                    handler.DynamicInvoke(
                        new object[] { this, new ProgressOperationEventArgs(Current, Maximum, this.Description) });
                }
            }
        }

        /// <summary>
        /// Logs the tags already held by mp3, then calls each TagFound handler on the worker thread
        /// that matched the song.
        /// </summary>
        protected void RaiseTagsFound(Mp3File mp3)
        {
            #region mp3File Description
            Trace.WriteLine(string.Format("[TAGS] Found {0} - {1} ({2}) ", mp3.Artist, mp3.Title, mp3.AlbumName));
            #endregion

            if (_tagFound != null)
            {
                foreach (Delegate handler in _tagFound.GetInvocationList())
                {
                    handler.DynamicInvoke(new object[] { });
                }
            }
        }

        #endregion Made Progresses

        #region Started and Complete Progresses

        /// <summary>
        /// Resets the counters for a new run: Maximum becomes the song count and Current goes back
        /// to 0, which is what Started reports.
        /// </summary>
        private void RaiseSearchStarted(int count)
        {
            this.Description = "Searching tags for " + count + " tracks";

            Maximum = count;
            Current = 0;

            if (_searchStarted != null)
            {
                foreach (Delegate handler in _searchStarted.GetInvocationList())
                {
                    handler.DynamicInvoke(
                        new object[] { this, new ProgressOperationEventArgs(0, Maximum, Description) });
                }
            }
        }

        /// <summary>
        /// found is reported against Maximum; every caller passes Current, which counts all
        /// processed songs, not only the matched ones. Only the first call after Start raises
        /// Completed: after CancelAsync the cancelled run comes here again.
        /// </summary>
        private void RaiseSearchCompleted(int found)
        {
            if (Interlocked.Exchange(ref _completedRaised, 1) == 1)
                return;

            this.Description = "Search for tags completed";

            if (_progressCompleted != null)
            {
                foreach (Delegate handler in _progressCompleted.GetInvocationList())
                {
                    handler.DynamicInvoke(
                        new object[] { this, new ProgressOperationEventArgs(found, Maximum, Description) });
                }
            }
        }

        #endregion Started and Complete Progresses

        #region Parallel Start/Execution

        /// <summary>
        /// Returns as soon as the task is queued; the search and all its events run on another
        /// thread. A null or empty list is rejected with ArgumentNullException, and a token
        /// cancelled beforehand with a plain Exception.
        /// </summary>
        public void Start()
        {
            if (Songs == null || Songs.Count <= 0)
                throw new ArgumentNullException("Song list is empty");

            if (_parallelSettings.CancellationToken.IsCancellationRequested)
                throw new Exception("Cancel Token already signaled");

            this._externalMp3List = this.Songs;
            _completedRaised = 0;
            try
            {
                // LongRunning asks for a dedicated thread, because this task blocks for the whole
                // Parallel.ForEach. An exception thrown later inside FindMultipleTags ends the
                // task, and the continuation logs it and stops the search.
                Task.Factory.StartNew(() =>
                {
                    this.FindMultipleTags();
                }, TaskCreationOptions.LongRunning).ContinueWith(t =>
                {
                    Trace.WriteLine("[ERROR] TagsSearcher: " + t.Exception.GetBaseException().Message);
                    this.StopSearch();
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch
            {
                // Only a failure to start the task lands here.
                this.StopSearch();
            }
        }

        private void FindMultipleTags()
        {
            this._externalMp3List = this.Songs;
            // The degree of parallelism is worked out on every run from the song count and
            // ThreadingFactor, so a changed ThreadingFactor takes effect at the next Start.
            this._parallelSettings.MaxDegreeOfParallelism = ThreadHelper.CalculateTreads(
                                                                this.Songs.Count, this.ThreadingFactor);

            RaiseSearchStarted(Songs.Count);

            try
            {
                // Once the token is cancelled, ForEach stops starting songs and throws
                // OperationCanceledException. Other exceptions from FindTags come out as an
                // AggregateException, which this method leaves to the continuation set in Start.
                Parallel.ForEach(this.Songs, _parallelSettings, (m) => this.FindTags(m));
                RaiseSearchCompleted(Current);
            }
            catch (OperationCanceledException)
            {
                StopSearch();
            }
            finally
            {
                // With Songs cleared, Start throws until a new list is assigned.
                this.Songs = null;
            }
        }

        /// <summary>
        /// Main Fingerprint Algorithm
        /// </summary>
        /// <param name="song"></param>
        /// <returns></returns>
        public virtual bool FindTagsInternal(Mp3File song)
        {
            // The base version does no lookup and reports every song as found.
            return true;
        }

        /// <summary>
        /// The per-song step run in parallel. TagFound fires only when the lookup succeeds, but
        /// progress advances for every song, so Current reaches Maximum even when nothing matches.
        /// </summary>
        public bool FindTags(Mp3File song)
        {
            bool result = this.FindTagsInternal(song);
            if (result)
                this.RaiseTagsFound(song);

            RaiseProgressMade();
            return result;
        }

        #endregion Parallel Start/Execution
    }
}
