/*
 * Reads ID3 tags for a prepared list of files on a background task, spreading the files over a
 * parallel loop and collecting each parsed song into Songs. Callers first pass the files to
 * ReadCollection, which sets Maximum and Description and resets Current, and then call Start.
 * CancelAsync stops the loop through the token source supplied at construction. Progress is
 * reported through three events: Started once before the loop, ProgressChanged after each file
 * that was read without an exception, and Completed once at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using System.Threading.Tasks;
using Shoozla.DataModel.Helper;
using System.Threading;
using System.Linq;
using System.Diagnostics;

namespace Shoozla.DataModel
{
    public class FileReader : IProgressOperation
    {
         #region Events
        /// <summary>
        /// Each event starts with an empty delegate, so GetInvocationList always has at least one
        /// entry and raising an event needs no null check.
        /// </summary>
        public event EventHandler<ProgressOperationEventArgs> ProgressChanged = delegate { };
        public event EventHandler<ProgressOperationEventArgs> Completed = delegate { };
        public event EventHandler<ProgressOperationEventArgs> Started = delegate { };
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the songs.
        /// </summary>
        /// <value>The songs.</value>
        public List<Mp3File> Songs { get; private set; }
        public int Minimum { get; set; }
        /// <summary>
        /// Maximum holds the number of files given to ReadCollection, and Current counts the files
        /// handled so far; Minimum stays 0.
        /// </summary>
        public int Maximum { get; set; }
        public int Current { get; set; }
        public string Description { get; set; }
        #endregion

        #region Private Properties
        /// <summary>
        /// Set by ReadCollection; while it is still null, Start's task ends without raising any
        /// event.
        /// </summary>
        private List<FileInfo> _files;
        /// <summary>
        /// Cancels the background operation.
        /// </summary>
        private CancellationTokenSource _cancelToken;
        /// <summary>
        /// Parses one file into a song; it comes from the caller, as does the token source, so
        /// cancelling that source from outside also stops this reader.
        /// </summary>
        private IMP3Processor _mp3Processor;
        #endregion

        #region Constructor
        public FileReader(CancellationTokenSource cancelToken, IMP3Processor mp3Processor)
        {
            _cancelToken = cancelToken;
            _mp3Processor = mp3Processor;
            Songs = new List<Mp3File>();
            Current = 0;
            Maximum = 0;
            Minimum = 0;
           
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Cancels the async operation
        /// </summary>
        public void CancelAsync()
        {
            _cancelToken.Cancel();
        }

        /// <summary>
        /// Prepares the given list of files for reading.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <returns></returns>
        public int ReadCollection(List<FileInfo> files)
        {
            // Returns the count so the caller can size its progress display; for example, 120
            // files give Maximum 120 and Description "Reading 120 files".
            this.Maximum = files.Count;
            _files = files;
            this.Description = "Reading " + this.Maximum + " files";
            this.Current = 0;
            return this.Maximum;
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            // The whole run happens on a separate task, so Start returns at once and every event
            // handler runs off the caller's thread.
            Task.Factory.StartNew(() =>
            {               
                if (_files != null)
                {
                    // Fire started event.
                    foreach (var invoker in Started.GetInvocationList())
                    {
                        invoker.DynamicInvoke(null, new ProgressOperationEventArgs(0, Maximum, Description));
                    }

                    try
                    {

                        var options = new ParallelOptions();
                        // Once the token is cancelled, Parallel.ForEach starts no new files, but
                        // files already in progress still finish.
                        options.CancellationToken = _cancelToken.Token;
                        // The degree of parallelism comes from ThreadHelper, based on the length
                        // of Songs at this moment and the Maximum factor.
                        options.MaxDegreeOfParallelism = Shoozla.DataModel.Helper.ThreadHelper.CalculateTreads(Songs.Count(), ThreadingFactorEnum.Maximum);
                        Parallel.ForEach<FileInfo>(_files, options, f =>
                        {
                            try
                            {
                                ///read id3 tag
                                var song = _mp3Processor.ReadID3Tag(f, false);
                                // A null result means the file gave no song; it is skipped but
                                // still counts toward progress.
                                if (song != null)
                                {
                                    // List<T> is not thread-safe, so adds from concurrent loop
                                    // bodies are serialized on the list itself.
                                    lock (Songs)
                                    {
                                        Songs.Add(song);
                                    }
                                }
                                // Increment our counter...
                                lock (this)
                                {
                                    // The increment is locked because several loop bodies can
                                    // finish at once; the Current value that is passed to the
                                    // event is read after the lock and may already include other
                                    // files.
                                    this.Current += 1;
                                }
                                // Fire progress event.
                                foreach (var invoker in this.ProgressChanged.GetInvocationList())
                                {
                                    // Handlers are invoked on the loop's worker threads, possibly
                                    // several at the same time.
                                    invoker.DynamicInvoke(this, new ProgressOperationEventArgs(this.Current, this.Maximum, this.Description));
                                }
                            }
                            catch (OperationCanceledException)
                            {
                                Trace.WriteLine("[INFO] FileReader: Operation stopped");
                            }
                            catch (Exception e)
                            {
                                // A per-file error is only traced; that file is not counted in
                                // Current, raises no progress event, and the loop goes on with the
                                // remaining files.
                                Trace.WriteLine("[ERROR] FileReader: Song not read: " + e.Message);
                            }

                        });
                    }
                    catch (AggregateException)
                    {
                    }
                    finally
                    {
                        // Fire completed event.
                        foreach (var invoker in this.Completed.GetInvocationList())
                        {
                            // Completed is raised from finally so that listeners hear of the end
                            // whether the loop finished normally or left through an exception;
                            // Current then tells how many files were handled.
                            invoker.DynamicInvoke(this, new ProgressOperationEventArgs(this.Current, this.Maximum, this.Description));
                        }
                    }
                }
            }
            );
        }
        #endregion
    }
}
