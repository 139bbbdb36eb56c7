/*
 * Contract for a cache of cover images keyed by a uri string. It can load from and save to a named
 * file, exposes thumbnails and Mp3File items for display, and takes a cancellation source for the
 * implementation's background work.
 */
namespace Shoozla.DataModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.Threading;

    public interface ICoverStorage
    {
        // User Interaction Properties and Methods
        void AddCoverToStorage(String uri, String displayName, SearchMethod method);

        void LoadFromStorage(string filename);

        void SaveToStorage(string filename);

        void Reset();

        /// <summary>
        /// Uses the same uri key as AddCoverToStorage, RemoveCover and the indexer.
        /// </summary>
        bool ContainsCover(string uri);

        /// <summary>
        /// Remove cover from cacheStorage
        /// If the collection is empty Application may enter into Panic Mode
        /// </summary>
        /// <param name="uri"></param>
        bool RemoveCover(string uri);

        // Indexer, please only use this to retrieve items
        InternalThumbObject this[string uri] { get; }

        /// <summary>
        /// Returns the stored covers as Mp3File items in an observable collection that views can
        /// bind to.
        /// </summary>
        ObservableCollection<Mp3File> GetAllCovers();

        /// <summary>
        /// The ThumbNail collection
        /// This collection doesn't Contain Image data
        /// It only contains Thumbnail Data
        /// Which is 10x smaller
        /// </summary>
        ObservableCollection<CoverThumb> CoverThumbnails { get; }

        // This routine control the internal threads and provide exceptions until it's completed
        CancellationTokenSource CancelTokenSource { get; set; }
    }
}
