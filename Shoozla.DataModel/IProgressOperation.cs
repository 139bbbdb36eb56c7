/*
 * Contract shared by long operations such as the tag search. It has Start and CancelAsync,
 * counters for a progress range, and Started, ProgressChanged and Completed events that carry
 * those counters.
 */
namespace Shoozla.DataModel
{
    using System;

    public interface IProgressOperation
    {
        #region Public Properties

        /// <summary>
        /// current minimum range (allways zero)
        /// </summary>
        int Minimum { get; set; }

        /// <summary>
        /// current maximum value (in this case is the song number)
        /// </summary>
        int Maximum { get; set; }

        /// <summary>
        /// current searching mp3 file
        /// </summary>
        int Current { get; set; }

        /// <summary>
        /// descripcion of the current working set
        /// </summary>
        String Description { get; set; }

        #endregion

        #region Public Functions

        /// <summary>
        /// In TagsSearcher, Start returns once the work is queued, and the events arrive later from
        /// worker threads.
        /// </summary>
        void Start();

        /// <summary>
        /// Cancels the operation cleaning all the temporal info
        /// and making it Start() again without
        /// the need of any syncronization in a dummy situation 
        /// ( Typical CancelAsync() of BackgroundWorker)
        /// </summary>
        void CancelAsync();

        #endregion

        #region Public Events

        /// <summary>
        /// In TagsSearcher, raised once per processed item with the new Current and Maximum.
        /// </summary>
        event EventHandler<ProgressOperationEventArgs> ProgressChanged;

        /// <summary>
        /// when the song import has finished
        /// </summary>
        event EventHandler<ProgressOperationEventArgs> Completed;

        /// <summary>
        /// In TagsSearcher, raised with 0 as the current value after Maximum is set to the item
        /// count.
        /// </summary>
        event EventHandler<ProgressOperationEventArgs> Started;

        #endregion
    }
}
