namespace Shoozla.DataModel
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Media.Imaging;
    using Shoozla.DataModel.Helper;
    using System.Threading.Tasks;
    using System.Threading;

    /// <summary>
    /// Base class for Cover Downloaders
    /// </summary>
    public abstract class CoverSearcher : IProgressOperation
    {
        public delegate void CoverFoundHandler(string displayName, SearchMethod method, Uri urlFound);

        public delegate bool UserInteraction(string message, bool canCancel);

        public event EventHandler<ProgressOperationEventArgs> ProgressChanged;

        public event EventHandler<ProgressOperationEventArgs> Completed;

        public event EventHandler<ProgressOperationEventArgs> Started;

        /// <summary>
        /// Gets or sets the mimimun value of work to do.  If Indeterminate == true, 
        /// value is not used.
        /// </summary>
        public int Minimum { get; set; }

        /// <summary>
        /// Gets or sets the maximum value of work to do. If Indeterminate == true, 
        /// value is not used.
        /// </summary>
        public int Maximum { get; set; }

        /// <summary>
        /// Gets or sets the current progress made. If Indeterminate == true, 
        /// value is not used.
        /// </summary>
        public int Current { get; set; }

        /// <summary>
        /// Gets or sets the description of the operation being done.  This is used in the UI.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets the cache for album search
        /// </summary>
        public ConcurrentDictionary<string, Uri> AlbumUriCache { get; private set; }

        /// <summary>
        /// Gets the cache for artist search
        /// </summary>
        public ConcurrentDictionary<string, Uri> ArtistUriCache { get; private set; }

        /// <summary>
        /// Gets the cache for songs search
        /// </summary>
        public ConcurrentDictionary<string, Uri> SongUriCache { get; private set; }

        /// <summary>
        /// Gets or protected sets the display name of the addin
        /// </summary>
        public string AddInName { get; protected set; }

        /// <summary>
        /// Gets or protected set the description of the addin
        /// </summary>
        public string AddInDescription { get; protected set; }

        /// <summary>
        /// Gets all cover found
        /// </summary>
        public ICoverStorage CoverImageCache { get; private set; }

        /// <summary>
        /// Gets or sets cancel token for asynch operation
        /// </summary>
        public CancellationTokenSource CancelTokenSource
        {
            set
            {
                if (value != null && value != this._cancelTokenSource)
                {
                    if (value.Token.IsCancellationRequested)
                    {
                        throw new Exception("Cannot set CancelToken");
                    }

                    this._cancelTokenSource = value;
                    this._parallelSettings.CancellationToken = value.Token;
                }
            }

            get
            {
                return this._cancelTokenSource;
            }
        }

        /// <summary>
        /// Event raised everytime a cover is found during the search process
        /// </summary>
        public event CoverFoundHandler CoverFound;

        /// <summary>
        /// Event raised when interaction with the user is needed
        /// </summary>
        public event UserInteraction NotifyUser;

        /// <summary>
        /// Gets or sets the threading factor useful to change the ConcurrentCall 
        /// settings in the search operation
        /// </summary>
        public ThreadingFactorEnum ThreadingFactor { get; set; }

        /// <summary>
        /// Gets or sets list of songs to search
        /// </summary>
        public List<Mp3File> Songs { get; set; }

        private CancellationTokenSource _cancelTokenSource;

        private List<Mp3File> _externalMp3List;

        /// <summary>
        /// 0 from Start until Completed is raised for that run, 1 otherwise; Completed is raised once a run.
        /// </summary>
        private int _completedRaised = 1;

        private ParallelOptions _parallelSettings;

        private StatisticsLogger _stats;

        #region Creators

        /// <summary>
        /// Initializes a new instance of the CoverSearcher base class.
        /// </summary>
        public CoverSearcher()
        {
            this.SetAddInInformation();

            this.AlbumUriCache = new ConcurrentDictionary<string, Uri>();
            this.ArtistUriCache = new ConcurrentDictionary<string, Uri>();
            this.SongUriCache = new ConcurrentDictionary<string, Uri>();

            this.Completed += this.FinalizeSearchOnCompleted;
            this._parallelSettings = new ParallelOptions();
            this.ThreadingFactor = ThreadingFactorEnum.Maximum;
        }

        /// <summary>
        /// Initializes a new instance of the CoverSearcher base class.
        /// </summary>
        /// <param name="coverCache">Cover dictionary</param>
        /// <param name="cancelTokenSource">Cancelation token source</param>
        /// <param name="stats">Statistics of the search</param>
        public CoverSearcher(ICoverStorage coverCache, CancellationTokenSource cancelTokenSource, StatisticsLogger stats)
            : this()
        {
            this._stats = stats;
            this.CoverImageCache = coverCache;
            this.CancelTokenSource = cancelTokenSource;
        }

        #endregion /* Creators */

        #region Public Methods

        /// <summary>
        /// Gets the custom string representation of the object
        /// </summary>
        /// <returns>Name of the AddInName</returns>
        public override string ToString()
        {
            return this.AddInName;
        }

        /// <summary>
        /// Gets ICON of the add-in
        /// </summary>
        /// <returns>BitmapImage of the ICON</returns>
        public BitmapImage Icon
        {
            get
            {
                return ImageHelper.ImageToBitmapImage(this.GetIcon());
            }
        }

        /// <summary>
        /// Gets ICON of the add-in
        /// </summary>
        /// <returns>System.Drawing.Image of the ICON</returns>
        public virtual Image GetIcon()
        {
            return null;
        }

        /// <summary>
        /// Executes the initialization that need to be run once at the beginning
        /// </summary>
        /// <returns>Returns true if successful else false</returns>
        public virtual bool Initialize()
        {
            return true;
        }

        /// <summary>
        /// Method to cancel the Search Operation
        /// </summary>
        public void CancelAsync()
        {
            this.CancelTokenSource.Cancel();
            this.StopSearch();
        }

        /// <summary>
        /// Method to stop the Search Operation
        /// </summary>
        public void StopSearch()
        {
            Trace.WriteLine("Search stopped");
            //// try to get the cover image from background task
            foreach (Mp3File mp3 in this._externalMp3List.FindAll(m => !string.IsNullOrEmpty(m.AlbumName) && m.ImageUrl == null))
            {
                var s = StringHelper.ConcatenateNames(mp3.Artist, mp3.AlbumName);

                // If the album was searched, try to see if there is a match                 
                if (this.AlbumUriCache.ContainsKey(s))
                {
                    var item = this.AlbumUriCache[s];
                    if (item != null)
                    {
                        mp3.ImageUrl = item;
                    }
                }
            }

            foreach (Mp3File mp3 in this._externalMp3List.FindAll(m => m.ImageUrl == null))
            {
                var s = StringHelper.ConcatenateNames(mp3.Artist, mp3.Title);

                // If the song was searched, try to get the results
                if (this.SongUriCache.ContainsKey(s))
                {
                    var item = this.SongUriCache[s];
                    if (item != null)
                    {
                        mp3.ImageUrl = item;
                    }
                }
            }

            foreach (Mp3File mp3 in this._externalMp3List.FindAll(m => m.ImageUrl == null))
            {
                if (mp3.Artist != null)
                {
                    if (this.ArtistUriCache.ContainsKey(mp3.Artist))
                    {
                        var item = this.ArtistUriCache[mp3.Artist];
                        if (item != null)
                        {
                            mp3.ImageUrl = item;
                        }
                    }
                }
            }

            RaiseSearchCompleted(this.Current);
        }

        /// <summary>
        /// Method to clear the cache and all songs found
        /// </summary>
        public void ClearCache()
        {
            AlbumUriCache.Clear();
            SongUriCache.Clear();
            ArtistUriCache.Clear();
        }

        private void FinalizeSearchOnCompleted(object sender, ProgressOperationEventArgs e)
        {
            //// remove from the Dictionary the "Not found"

            //// cleaning album result
            Uri uriOutput;
            var itemToRemove = this.AlbumUriCache.Where(c => c.Value == null);

            foreach (var c in itemToRemove)
            {
                this.AlbumUriCache.TryRemove(c.Key, out uriOutput);
            }

            //// cleaning song result
            itemToRemove = this.SongUriCache.Where(c => c.Value == null);

            foreach (var c in itemToRemove)
            {
                this.SongUriCache.TryRemove(c.Key, out uriOutput);
            }

            //// cleaning artist result
            itemToRemove = this.ArtistUriCache.Where(c => c.Value == null);

            foreach (var c in itemToRemove)
            {
                this.ArtistUriCache.TryRemove(c.Key, out uriOutput);
            }

            int totalAlbumFound = this.AlbumUriCache.Count(v => v.Value != null);
            int totalArtistFound = this.ArtistUriCache.Count(v => v.Value != null);
            int totalSongFound = this.SongUriCache.Count(v => v.Value != null);
            int totalFiles = this.Songs.Count;
            int filesMatched = this.Songs.Count(c => c.ImageUrl != null);

            this._stats.TotalSearchedFiles = totalFiles;
            this._stats.AlbumFound = totalAlbumFound;
            this._stats.ArtistFound = totalArtistFound;
            this._stats.SongFound = totalSongFound;
            this._stats.FileMatched = filesMatched;

            Trace.WriteLine(string.Format("[INFO] Search Terminated"));
        }
        /// <summary>
        /// Method to find one coverart by artist name and song title
        /// </summary>
        /// <param name="song">song to search, it must include information about the artist and the title</param>
        /// <returns>Uri found as result</returns>
        public Uri FindSingleCover(Mp3File song)
        {
            if (song == null || song.Artist == null || song.Title == null)
            {
                return null;
            }

            // run initialization, abort if it fails
            if (this.Initialize() == false)
            {
                return null;
            }

            Uri found = null;
            if (string.IsNullOrEmpty(song.AlbumName) == false && string.IsNullOrEmpty(song.Artist) == false)
            {
                // if there is an album, try to search album
                found = this.FindByAlbumName(song);
            }

            if (found == null && string.IsNullOrEmpty(song.Title) == false)
            {
                found = this.FindBySongTitle(song);
            }

            if (found == null)
            {
                found = this.FindArtist(song);
            }

            if (found != null)
            {
                this.CoverImageCache.AddCoverToStorage(found.AbsoluteUri, song.Artist + " " + song.Title, SearchMethod.All);
            }

            return found;
        }

        #endregion /* Public Methods */

        /* Utilities method to rise Events */
        /// <summary>
        /// Notify the update of the progress made
        /// </summary>
        protected void RaiseProgressMade()
        {
            lock (this)
            {
                this.Current += 1;
            }

            if (this.ProgressChanged != null)
            {
                foreach (var subscriber in this.ProgressChanged.GetInvocationList())
                {
                    subscriber.DynamicInvoke(this, new ProgressOperationEventArgs(this.Current, this.Maximum, this.Description));
                }
            }
        }

        /// <summary>
        /// Notify that a cover has been found
        /// </summary>
        /// <param name="displayName">Display name of the coverart</param>
        /// <param name="method">method of the search</param>
        /// <param name="urlFound">url of the coverart found</param>
        protected void RaiseCoverFound(string displayName, SearchMethod method, Uri urlFound)
        {
            Trace.WriteLine(string.Format("[COVER] Found {0}: {1} ", method, displayName));
            if (this.CoverFound != null)
            {
                foreach (var subscriber in this.CoverFound.GetInvocationList())
                {
                    subscriber.DynamicInvoke(displayName, method, urlFound);
                }
            }
        }

        /* Utilities method to rise Events */
        private void RaiseSearchStarted(int count)
        {
            this.Description = "Searching " + count + " albums";
            this.Maximum = count;
            this.Current = 0;
            if (this.Started != null)
            {
                foreach (var subscriber in this.Started.GetInvocationList())
                {
                    subscriber.DynamicInvoke(null, new ProgressOperationEventArgs(0, this.Maximum, this.Description));
                }
            }
        }

        private void RaiseSearchCompleted(int found)
        {
            // only the first call after Start raises Completed: after CancelAsync the cancelled run comes here again
            if (Interlocked.Exchange(ref this._completedRaised, 1) == 1)
            {
                return;
            }

            this.Description = "Search for artwork completed";
            if (this.Completed != null)
            {
                foreach (var subscriber in this.Completed.GetInvocationList())
                {
                    subscriber.DynamicInvoke(this, new ProgressOperationEventArgs(found, this.Maximum, this.Description));
                }
            }
        }

        /// <summary>
        /// Method called by the Parallel choice to search the album images
        /// </summary>
        /// <param name="item">item in the list to work with</param>
        private void AlbumCoverSearcherWorker(KeyValuePair<string, Uri> item)
        {
            Uri coverUri = item.Value;
            var names = StringHelper.GetSeparatedNames(item.Key);
            string displayName = names[0] + " (" + names[1] + ")";
            if (coverUri == null)
            {
                coverUri = this.FindByAlbumName(names[0], names[1]);    // search
            }
            else
            {
                this.RaiseCoverFound(displayName, SearchMethod.Album, coverUri);
            }

            this.AlbumUriCache.AddOrUpdate(item.Key, coverUri, (k, t) => { return coverUri; });

            if (coverUri != null)
            {
                this.CoverImageCache.AddCoverToStorage(coverUri.AbsoluteUri, displayName, SearchMethod.Album);
            }
        }

        /// <summary>
        /// Method called by the Parallel choice to search the song images
        /// </summary>
        /// <param name="item">item in the list to work with</param>
        private void SongCoverSearcherWorker(KeyValuePair<string, Uri> item)
        {
            Uri coverUri = item.Value;
            var names = StringHelper.GetSeparatedNames(item.Key);
            string displayName = names[0] + " - " + names[1];
            if (coverUri == null)
            {
                coverUri = this.FindBySongTitle(names[0], names[1]);    // search
            }
            else
            {
                this.RaiseCoverFound(displayName, SearchMethod.Song, coverUri);
            }

            this.SongUriCache.AddOrUpdate(item.Key, coverUri, (k, t) => { return coverUri; });

            if (coverUri != null)
            {
                this.CoverImageCache.AddCoverToStorage(coverUri.AbsoluteUri, displayName, SearchMethod.Song);
            }
        }

        /// <summary>
        /// Method called by the Parallel choice to search the artist images
        /// </summary>
        /// <param name="item">item in the list to work with</param>
        private void ArtistCoverSearcherWorker(KeyValuePair<string, Uri> item)
        {
            Uri coverUri = item.Value;
            if (coverUri == null)
            {
                coverUri = this.FindArtist(item.Key);    // search
            }
            else
            {
                this.RaiseCoverFound(item.Key, SearchMethod.Artist, coverUri);
            }

            this.ArtistUriCache.AddOrUpdate(item.Key, coverUri, (k, t) => { return coverUri; });

            if (coverUri != null)
            {
                this.CoverImageCache.AddCoverToStorage(coverUri.AbsoluteUri, item.Key, SearchMethod.Artist);
            }
        }

        /// <summary>
        /// Method to find all the cover for the list of songs in Songs
        /// The song list has to inlcude at least the artist and the song title
        /// that will be used to search the album details
        /// </summary>
        public void Start()
        {
            if (this.Songs == null || this.Songs.Count <= 0)
            {
                throw new ArgumentNullException("Song list is empty");
            }

            if (this._parallelSettings.CancellationToken.IsCancellationRequested)
            {
                throw new Exception("Cancel Token already signaled");
            }

            this._externalMp3List = this.Songs;
            this._completedRaised = 0;
            try
            {
                // an exception in the background search is logged and stops the search
                Task.Factory.StartNew(() => this.FindMultipleCovers(), TaskCreationOptions.LongRunning).ContinueWith(
                    t =>
                    {
                        Trace.WriteLine("[ERROR] CoverSearcher: " + t.Exception.GetBaseException().Message);
                        this.StopSearch();
                    },
                    TaskContinuationOptions.OnlyOnFaulted);
            }
            catch
            {
                this.StopSearch();
            }
        }

        /// <summary>
        /// Method to find the multiple covers
        /// </summary>
        private void FindMultipleCovers()
        {
            this._externalMp3List = this.Songs;
            this._parallelSettings.MaxDegreeOfParallelism =
                    ThreadHelper.CalculateTreads(this.Songs.Count, this.ThreadingFactor);

            ////Special Case, clear any previous result
            foreach (var mp3 in this._externalMp3List)
            {
                mp3.ImageUrl = null;
            }

            ////Phase1, if there is an album do full search, otherwise search song, peusudo song
            foreach (Mp3File mp3 in this._externalMp3List.FindAll(m => !string.IsNullOrEmpty(m.AlbumName)))
            {
                var s = StringHelper.ConcatenateNames(mp3.Artist, mp3.AlbumName);
                if (!this.AlbumUriCache.ContainsKey(s))
                {
                    this.AlbumUriCache.AddOrUpdate(s, (Uri)null, (k, v) => { return null; });
                }
            }

            RaiseSearchStarted(this.AlbumUriCache.Count);

            try
            {
                Parallel.ForEach(this.AlbumUriCache, this._parallelSettings, list =>
                {
                    this.AlbumCoverSearcherWorker(list);
                });
            }
            catch (OperationCanceledException)
            {
                this.StopSearch();
                return;
            }

            ////Phase 1.5, get album results
            this.AlbumSearchCompleted();
        }

        private void AlbumSearchCompleted()
        {
            //// get the result
            foreach (Mp3File mp3 in this._externalMp3List.FindAll(m => !string.IsNullOrEmpty(m.AlbumName)))
            {
                var s = StringHelper.ConcatenateNames(mp3.Artist, mp3.AlbumName);

                // If the album was searched, try to see if there is a match                 
                if (this.AlbumUriCache.ContainsKey(s))
                {
                    var item = this.AlbumUriCache[s];
                    if (item != null)
                    {
                        mp3.ImageUrl = item;
                    }
                }
            }

            ////Phase2, search for a song cover (peusdo) 
            foreach (Mp3File mp3 in this._externalMp3List.FindAll(m => m.ImageUrl == null))
            {
                if (!string.IsNullOrEmpty(mp3.Artist) && !string.IsNullOrEmpty(mp3.Title))
                {
                    var s = StringHelper.ConcatenateNames(mp3.Artist, mp3.Title);
                    if (!this.SongUriCache.ContainsKey(s))
                    {
                        this.SongUriCache.AddOrUpdate(s, (Uri)null, (k, v) => { return null; });
                    }
                }
            }

            this.Maximum = this.SongUriCache.Count;
            this.Description = "Searching " + this.Maximum + " tracks";
            this.Current = 0;

            try
            {
                Parallel.ForEach(this.SongUriCache, this._parallelSettings, list =>
                {
                    this.SongCoverSearcherWorker(list);
                });
            }
            catch (OperationCanceledException)
            {
                this.StopSearch();
                return;
            }

            ////Phase2,5 get the result
            this.SongsSearchCompleted();
        }

        private void SongsSearchCompleted()
        {
            ////get the result
            foreach (Mp3File mp3 in this._externalMp3List.FindAll(m => m.ImageUrl == null))
            {
                var s = StringHelper.ConcatenateNames(mp3.Artist, mp3.Title);

                // If the song was searched, try to get the results
                if (this.SongUriCache.ContainsKey(s))
                {
                    var item = this.SongUriCache[s];
                    if (item != null)
                    {
                        mp3.ImageUrl = item;
                    }
                }
            }

            //// Phase3 search on artist name alone
            foreach (Mp3File mp3 in this._externalMp3List.FindAll(m => m.ImageUrl == null))
            {
                if (!string.IsNullOrEmpty(mp3.Artist) && !this.ArtistUriCache.ContainsKey(mp3.Artist))
                {
                    this.ArtistUriCache.AddOrUpdate(mp3.Artist, (Uri)null, (k, v) => { return null; });
                }
            }

            this.Maximum = this.ArtistUriCache.Count;
            this.Description = "Searching " + this.Maximum + " artists";
            this.Current = 0;

            try
            {
                Parallel.ForEach(this.ArtistUriCache, this._parallelSettings, list =>
                {
                    this.ArtistCoverSearcherWorker(list);
                });
            }
            catch (OperationCanceledException)
            {
                this.StopSearch();
                return;
            }

            //// Phase4 get the result
            this.ArtistSearchCompleted();
        }

        private void ArtistSearchCompleted()
        {
            //// get the result
            //// last part of search, try to get the results
            foreach (Mp3File mp3 in this._externalMp3List.FindAll(m => m.ImageUrl == null))
            {
                if (mp3.Artist != null)
                {
                    // If the Artist was searched, try to get the results
                    if (this.ArtistUriCache.ContainsKey(mp3.Artist))
                    {
                        var item = this.ArtistUriCache[mp3.Artist];
                        if (item != null)
                        {
                            mp3.ImageUrl = item;
                        }
                    }
                }
            }

            this.RaiseSearchCompleted(this.Current);
        }

        /// <summary>
        /// Method to find album cover art
        /// </summary>
        /// <param name="song">the song to use to find the artist and the album name</param>
        /// <returns>Uri of the image found</returns>
        public Uri FindByAlbumName(Mp3File song)
        {
            return this.FindByAlbumName(song.Artist, song.AlbumName);
        }

        /// <summary>
        /// Method to find album cover art
        /// </summary>
        /// <param name="artist">name of the artist</param>
        /// <param name="albumName">name of the album</param>
        /// <returns>Uri of the image found</returns>
        public Uri FindByAlbumName(string artist, string albumName)
        {
            Uri found = this.FindByAlbumNameInternal(artist.ToLowerInvariant(), albumName.ToLowerInvariant());

            if (found != null)
            {
                this.RaiseProgressMade();
                this.RaiseCoverFound(albumName + " (" + artist + ")", SearchMethod.Album, found);
            }

            return found;
        }

        /// <summary>
        /// Method to be overridden in the Add-in to search for an album
        /// </summary>
        /// <param name="artist">name of the artist</param>
        /// <param name="albumName">name of the album</param>
        /// <returns>Uri of the image found</returns>
        public virtual Uri FindByAlbumNameInternal(string artist, string albumName)
        {
            return null;
        }

        /// <summary>
        /// Method to find album cover art by song
        /// </summary>
        /// <param name="song">the song to use to find the artist and the song title</param>
        /// <returns>Uri of the image found</returns>
        public Uri FindBySongTitle(Mp3File song)
        {
            return this.FindBySongTitle(song.Artist, song.Title);
        }

        /// <summary>
        /// Method to find album cover art by song
        /// </summary>
        /// <param name="artist">name of the artist</param>
        /// <param name="title">name of the song</param>
        /// <returns>Uri of the image found</returns>
        public Uri FindBySongTitle(string artist, string title)
        {
            Uri found = this.FindBySongTitleInternal(artist.ToLowerInvariant(), title.ToLowerInvariant());
            if (found != null)
            {
                this.RaiseProgressMade();
                this.RaiseCoverFound(artist + " - " + title, SearchMethod.Song, found);
            }
            return found;
        }

        /// <summary>
        /// Method to be overridden in the Add-in to search for a song
        /// </summary>
        /// <param name="artist">name of the artist</param>
        /// <param name="title">name of the song</param>
        /// <returns>Uri of the image found</returns>
        public virtual Uri FindBySongTitleInternal(string artist, string title)
        {
            return null;
        }

        /// <summary>
        /// Method to find artist cover art
        /// </summary>
        /// <param name="song">the song to use to find the artist</param>
        /// <returns>Uri of the image found</returns>
        public Uri FindArtist(Mp3File song)
        {
            return this.FindArtist(song.Artist.ToLowerInvariant());
        }

        /// <summary>
        /// Method to find artist cover art
        /// </summary>
        /// <param name="artist">name of the artist</param>
        /// <returns>Uri of the image found</returns>
        public Uri FindArtist(string artist)
        {
            Uri found = this.FindArtistInternal(artist);
            if (found != null)
            {
                this.RaiseProgressMade();
                this.RaiseCoverFound(artist, SearchMethod.Artist, found);
            }
            return found;
        }

        /// <summary>
        ///  Method to be overriden in the Add-in to find a cover for an artist
        /// </summary>
        /// <param name="artist">name of the artist</param>
        /// <returns>Uri of the image found</returns>
        public virtual Uri FindArtistInternal(string artist)
        {
            return null;
        }

        /// <summary>
        /// Method to be overriden in the Add-in to set the custom Addin's name and description
        /// </summary>
        protected virtual void SetAddInInformation()
        {
            this.AddInName = "Generic Cover Searcher";
            this.AddInDescription = "Add-in Description";
        }

        /// <summary>
        /// Show a prompted window to the user by rising the corresponding Event if present
        /// </summary>
        /// <param name="message">Message to show to the user</param>
        /// <returns>Returns true if the event was present and true was returned otherwise false</returns>
        protected bool AskToUser(string message)
        {
            if (NotifyUser == null)
            {
                return false;
            }

            return NotifyUser(message, true);
        }

        /// <summary>
        /// Show a message window to the user by rising the corresponding Event if present
        /// </summary>
        /// <param name="message">Message to show the user</param>
        protected void NotifyToUser(string message)
        {
            if (NotifyUser != null)
            {
                NotifyUser(message, false);
            }
        }
    }
}
