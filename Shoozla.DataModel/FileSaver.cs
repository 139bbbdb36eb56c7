/*
 * Writes the ID3 tags of a list of songs back to their files on a background task, using a
 * parallel loop over the songs. SaveCollection takes the list and sets Maximum, Description and
 * Current; Start then saves each song through the processor, and CancelAsync stops the loop
 * through the token source supplied at construction. Started is raised before the loop,
 * ProgressChanged after each successful save, and Completed at the end, after which the song list
 * is released.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Threading.Tasks;
using Shoozla.DataModel.Helper;
using System.Threading;
using System.Linq;
using System.Diagnostics;

namespace Shoozla.DataModel
{
    public class FileSaver : IProgressOperation
    {
        #region Events
        /// <summary>
        /// The empty initial delegates let GetInvocationList run without a null check.
        /// </summary>
        public event EventHandler<ProgressOperationEventArgs> ProgressChanged = delegate { };
        public event EventHandler<ProgressOperationEventArgs> Completed = delegate { };
        public event EventHandler<ProgressOperationEventArgs> Started = delegate { };
        #endregion

        #region Public Properties
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        /// <summary>
        /// Current counts only songs whose save reported success, so it can end below Maximum.
        /// </summary>
        public int Current { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Gets the songs.
        /// </summary>
        /// <value>The songs.</value>
        public List<Mp3File> Songs { get; private set; }
        #endregion

        #region Private Properties

        /// <summary>
        /// Cancels the background operation.
        /// </summary>
        private CancellationTokenSource _cancelToken;
        /// <summary>
        /// Writes one song's tag and reports success as a bool; it comes from the caller together
        /// with the token source.
        /// </summary>
        private IMP3Processor _mp3Processor;
        #endregion

        #region Constructor
        public FileSaver(CancellationTokenSource cancelToken, IMP3Processor mp3Processor)
        {
            _cancelToken = cancelToken;
            _mp3Processor = mp3Processor;
            Current = 0;
            Maximum = 0;
            Minimum = 0;

        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Cancels the background operation.
        /// </summary>
        public void CancelAsync()
        {           
            _cancelToken.Cancel();
        }
        /// <summary>
        /// Save id3 tag for the collection
        /// </summary>
        /// <param name="songs">The songs.</param>
        /// <returns></returns>
        public int SaveCollection(List<Mp3File> songs)
        {
            // For example, a list of 10 songs gives Maximum 10 and Description "Saving 10 files".
            this.Maximum = songs.Count;
            Songs = songs;
            this.Description = "Saving " + this.Maximum + " files";
            this.Current = 0;
            return this.Maximum;
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            // Start returns at once; the saves and all event handlers run on a separate task.
            Task.Factory.StartNew(() =>
            {                

                // Songs is null both before any SaveCollection and after a completed run, so every
                // Start needs a fresh SaveCollection first.
                if (Songs !=null)
                {
                    // Fire Start event.
                    foreach (var invoker in this.Started.GetInvocationList())
                    {
                        invoker.DynamicInvoke(null, new ProgressOperationEventArgs(0, this.Maximum, this.Description));
                    }

                    try
                    {                        
                        var options = new ParallelOptions();
                        // Cancelling this token stops the loop from starting further songs; saves
                        // already running still complete.
                        options.CancellationToken = _cancelToken.Token;                       
                        // The degree of parallelism comes from ThreadHelper, based on the number
                        // of songs and the Maximum factor.
                        options.MaxDegreeOfParallelism = Shoozla.DataModel.Helper.ThreadHelper.CalculateTreads(Songs.Count(), ThreadingFactorEnum.Maximum);
                        
                        Parallel.ForEach<Mp3File>(Songs, options, song =>
                        {    
                            try
                            {                                
                                // When SaveID3Tag returns false, the song keeps its cover and
                                // Dirty flag, is not counted, and raises no progress event.
                                bool songSaveSuccess=_mp3Processor.SaveID3Tag(song);
                                if (songSaveSuccess)
                                {                                    
                                    ///save success--> free some resources
                                    song.Cover = null;
                                    // Clearing Dirty marks the song as matching its file, and
                                    // dropping the cover above frees its memory once the tag has
                                    // been written.
                                    song.Dirty = false;
                                    // Increment our counter...
                                    lock (this)
                                    {
                                        // The counter is shared by all loop bodies, so each
                                        // increment is locked.
                                        this.Current += 1;
                                    }
                                    // Fire progress event.
                                    foreach (var invoker in this.ProgressChanged.GetInvocationList())
                                    {
                                        // Handlers run on worker threads, possibly several at the
                                        // same time, and the Current they receive may already
                                        // include other songs.
                                        invoker.DynamicInvoke(this, new ProgressOperationEventArgs(this.Current, this.Maximum, this.Description));
                                    }
                                }                                
                            }
                            catch (OperationCanceledException)
                            {
                                Trace.WriteLine("[INFO] FileSaver: Operation stopped");
                            }
                            catch (Exception e)
                            {
                                // A song whose save throws is only traced; the other songs are
                                // still saved.
                                Trace.WriteLine("[ERROR] FileSaver: Song not saved: " + e.Message);
                            }
                        });
                    }
                    catch (AggregateException)
                    {
                    }
                    finally
                    {
                        // Fire Complete event.
                        foreach (var invoker in this.Completed.GetInvocationList())
                        {
                            // Completed is raised in finally whatever way the loop ended; for
                            // example, 10 songs with 2 failed saves end with Current 8 and Maximum
                            // 10, after which Songs is set to null.
                            invoker.DynamicInvoke(this, new ProgressOperationEventArgs(this.Current, this.Maximum, this.Description));
                        }
                        ///clear the list of songs in order to free up resources
                        Songs = null;

                    }
                }
            });

        }

        #endregion
    }
}
