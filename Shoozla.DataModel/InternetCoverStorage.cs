/*
 * Keeps cover images in a concurrent dictionary keyed by the lower-cased URI, downloads each one
 * over the web, and raises ImageDownloaded with the decoded image. AddCoverToStorage runs one
 * long-running task per call. If the address is already cached, the stored cover is sent to
 * listeners again; otherwise a placeholder entry is inserted and then replaced by the download
 * result. DownloadImages downloads every stored entry again, in parallel, under the shared
 * cancellation token. CoverThumbnails builds a new collection of selected thumbs from the entries
 * that are not null.
 */
namespace Shoozla.DataModel
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    using IdSharp.Tagging.ID3v2;
    using Shoozla.DataModel.Helper;

    public class InternetCoverStorage : ICoverStorage
    {
        /// <summary>
        /// Listeners are invoked one by one on the thread that did the download or the cache
        /// lookup, not on a UI thread.
        /// </summary>
        public delegate void ImageDownloadedDelegate(Image image);

        private CancellationTokenSource _cancelTokenSource;

        /// <summary>
        /// A null value marks a failed download, because DownloadImage returns null on error.
        /// CoverThumbnails skips these entries and AddCoverToStorage downloads them again.
        /// </summary>
        private ConcurrentDictionary<string, InternalThumbObject> _covers;

        private ParallelOptions _parallelSettings;

        public CancellationTokenSource CancelTokenSource
        {
            get
            {
                return _cancelTokenSource;
            }

            set
            {
                this._cancelTokenSource = value;
                // The value must not be null, since its Token is read here; this keeps the
                // parallel options using the current token.
                this._parallelSettings.CancellationToken = value.Token;
            }
        }

        /// <summary>
        /// Gets the cover thumbnails.
        /// </summary>
        /// <value>
        /// The cover thumbnails.
        /// </value>
        public ObservableCollection<CoverThumb> CoverThumbnails
        {
            get
            {
                var objCol = new ObservableCollection<CoverThumb>();
                CoverThumb thumb;
                // Enumerating a ConcurrentDictionary does not throw if downloads add or replace
                // entries at the same time.
                foreach (KeyValuePair<string, InternalThumbObject> pair in _covers)
                {
                    if (pair.Value != null)
                    {
                        // The Uri is built from the lower-cased key, so the thumb holds the
                        // lower-case form of the address rather than the address as it was given.
                        thumb = new CoverThumb(pair.Value.DisplayName, new Uri(pair.Key), pair.Value.Method);
                        thumb.IsSelected = true;
                        objCol.Add(thumb);
                    }
                }

                return objCol;
            }
        }
        
        public event ImageDownloadedDelegate ImageDownloaded;

        public bool RemoveCover(string uri)
        {
            InternalThumbObject thumb;
            // The argument is lower-cased to match the stored keys; the method returns false if
            // the key is absent.
            return _covers.TryRemove(uri.ToLowerInvariant(), out thumb);
        }

        public InternetCoverStorage(CancellationTokenSource token)
        {
            this._covers = new ConcurrentDictionary<string, InternalThumbObject>();
            _parallelSettings = new ParallelOptions();

            // _parallelSettings must already exist before this assignment, because the setter
            // writes the token into it.
            this.CancelTokenSource = token;
        }

        private void DownloadImageFromInternet(KeyValuePair<string, InternalThumbObject> item)
        {
                    // Either factory starts a download, using the lower-cased key as the address.
                    // ConcurrentDictionary may run a factory more than once when there is
                    // contention, so a download can repeat.
                    this._covers.AddOrUpdate(item.Key,
                    (k) =>
                    {
                        return DownloadImage(k, item.Value.DisplayName, item.Value.Method);
                    },
                    (key, oldValue) =>
                    {
                        return DownloadImage(key, item.Value.DisplayName, item.Value.Method);
                    }); 
        }

        private InternalThumbObject DownloadImage(string uri, string displayName, SearchMethod method)
        {
            try
            {
                WebRequest request = WebRequest.Create(uri);
                Image image;
                // The response is closed once read, or it keeps its connection and a third
                // download from the same host waits for one; the image keeps its own copy.
                using (WebResponse response = request.GetResponse())
                {
                    var imageData = new MemoryStream();
                    response.GetResponseStream().CopyTo(imageData);
                    // CopyTo leaves the position at the end of the stream, so it is reset to zero
                    // before Image.FromStream reads the data.
                    imageData.Position = 0;
                    image = System.Drawing.Image.FromStream(imageData);
                }
                Trace.WriteLine("[IMAGE] Download Image: " + uri);

                // Listeners receive the image before the thumb is stored in the dictionary.
                if (ImageDownloaded != null)
                {
                    foreach (var item in ImageDownloaded.GetInvocationList())
                    {
                        item.DynamicInvoke(image);
                    }
                }

                return new InternalThumbObject(displayName, image, method);
            }
            catch (Exception exc)
            {
                Trace.WriteLine("[ERROR] InternetCoverStorage: DownloadImage: " + exc.Message);

                // Any network or decoding failure ends here, and AddOrUpdate stores the null
                // result as the entry value.
                return null;
            }
        }

        public bool ContainsCover(string uri)
        {
            return this._covers.ContainsKey(uri.ToLowerInvariant());
        }

        public InternalThumbObject this[string uri]
        {
            // The indexer throws KeyNotFoundException for an unknown URI and returns null for a
            // failed download.
            get { return this._covers[uri.ToLowerInvariant()]; }
        }

        /// <summary>
        /// Downloads the images.
        /// </summary>
        public void DownloadImages()
        {
            try
            {
               // With ThreadingFactorEnum.Maximum, CalculateTreads returns -1, which
               // ParallelOptions treats as no limit on parallelism.
               _parallelSettings.MaxDegreeOfParallelism = ThreadHelper.CalculateTreads(this._covers.Count, ThreadingFactorEnum.Maximum);
               // On cancellation, the loop throws OperationCanceledException; it is swallowed, so
               // the method simply returns with only part of the work done.
               Parallel.ForEach(this._covers, _parallelSettings, (item) => this.DownloadImageFromInternet(item));
            }
            catch (OperationCanceledException)
            {
            }
        }

        public void AddCoverToStorage(string coverUri, string displayName, SearchMethod method)
        {
            Task.Factory.StartNew(
                () =>
                {                    
                    // Every task locks the same instance, so the check and download steps run one
                    // at a time even though each call has its own task.
                    lock (this)
                    { 
                        try
                        {
                            // the key is lower case, the download takes the address as it is given
                            string address = coverUri;
                            coverUri = coverUri.ToLowerInvariant();
                            if (!this._covers.ContainsKey(coverUri) || this._covers[coverUri] == null)
                            {
                                // The placeholder has a null cover, so InternalThumbObject shows
                                // the Downloading resource. The key now exists, which makes
                                // AddOrUpdate take the update path and replace the placeholder
                                // with the download result.
                                this._covers.GetOrAdd(coverUri, new InternalThumbObject(displayName, null, method));

                                this._covers.AddOrUpdate(
                                    coverUri,
                                    (key) =>
                                    {
                                        return this.DownloadImage(address, displayName, method);
                                    },
                                    (key, oldValue) =>
                                    {
                                        return this.DownloadImage(address, displayName, method);
                                    });
                            }
                            else
                            {
                                if (ImageDownloaded != null)
                                {
                                    foreach (var d in ImageDownloaded.GetInvocationList())
                                    {
                                        // On a cache hit, listeners still receive an image, namely
                                        // the stored cover.
                                        d.DynamicInvoke(this._covers[coverUri].Cover);
                                    }
                                }

                                Trace.WriteLine("[IMAGE] Cache: " + coverUri);
                            }
                        }
                        catch (AggregateException)
                        {
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("[ERROR] InternetCoverStorage: AddCoverToStorage: " + e.Message);
                        }
                    }
                },
                TaskCreationOptions.LongRunning);
        }
        
        public void LoadFromStorage(string filename)
        {
        }
        
        public void SaveToStorage(string filename)
        {
        }
        
        public ObservableCollection<Mp3File> GetAllCovers()
        {
            return null;
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // Clears every cached entry, so the next AddCoverToStorage for any address downloads
            // it again.
            _covers.Clear();
        }
    }
}
