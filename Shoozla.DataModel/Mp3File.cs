namespace Shoozla.DataModel
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Security.Cryptography;
    using System.Windows.Media.Imaging;

    using IdSharp.Tagging.ID3v2;
    using Shoozla.DataModel.Helper;

    /// <summary>
    /// Class presenting an MP3 file logical in the application.
    /// </summary>
    public class Mp3File : INotifyPropertyChanged, System.IComparable
    {
        /// <summary>
        /// Compares the current instance with another object of the same type.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>
        /// A 32-bit signed integer that indicates the relative order of the objects beeing compared. The return value has these meanings: Value Meaning Less than zero This instance is less than <paramref name="obj"/>. Zero This instance is equal to <paramref name="obj"/>. Greater than zero This instance is greater than <paramref name="obj"/>.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">
        ///   <paramref name="obj"/> is not the same type as this instance.
        /// </exception>
        public int CompareTo(object obj)
        {
            if (obj is Mp3File)
            {
                var file = (Mp3File)obj;
                return string.Compare(this.FileName.FullName, file.FileName.FullName, StringComparison.Ordinal);
            }

            throw new ArgumentException("Not a Mp3File");
        }

        private BitmapSource _coverThumb = null;

        private string _artist = null;

        private string _albumName = null;

        private string _title = null;

        private string _genre = null;

        private string _year = null;

        private System.Drawing.Image _cover = null;

        private FileInfo _filename = null;

        private string _hash = null;

        private bool _dirty;

        private bool _isSelected;

        private Uri _uri = null;
        #region Properties

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="Mp3File"/> class.
        /// </summary>
        /// <param name="filename">The filename.</param>
        public Mp3File(FileInfo filename)
        {
            this.FileName = filename;
            this.Dirty = false;
            this.IsSelected = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Mp3File"/> class.
        /// </summary>
        public Mp3File()
        {
        }

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                    System.Globalization.CultureInfo.CurrentCulture,
                @"{0} - {1} ({2}) - Cover: {3}",
                this.Artist,
                this.Title,
                this.AlbumName,
                this.HasCover);

        }

        /// <summary>
        /// Sets the hash of the file to an empty string.
        /// </summary>
        private void ComputeHash()
        {
                this.Hash = string.Empty;
        }

        /// <summary>
        /// Gets the short name.
        /// </summary>
        /// <value>
        /// The short name.
        /// </value>
        public string ShortName
        {
            get { return this.Artist + " - " + this.Title; }
        }

        /// <summary>
        /// Gets or sets the hash.
        /// </summary>
        /// <value>The hash.</value>
        public string Hash
        {
            get { return this._hash; }
            private set { this._hash = value; }
        }

        /// <summary>
        /// Gets or sets the artist.
        /// </summary>
        /// <value>The artist.</value>
        public string Artist
        {
            get
            {
                if (this._artist == null)
                {
                    this._artist = string.Empty;
                }

                return this._artist;
            }

            set
            {
                if (string.IsNullOrEmpty(value) == false)
                {
                    this._artist = value;
                    this.OnPropertyChanged("Artist");
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the album.
        /// </summary>
        /// <value>The name of the album.</value>
        public string AlbumName
        {
            get
            {
                if (this._albumName == null)
                {
                    this._albumName = string.Empty;
                }

                return this._albumName;
            }

            set
            {
                this._albumName = value;
                this.OnPropertyChanged("AlbumName");
            }
        }

        /// <summary>
        /// Gets or sets the genre.
        /// </summary>
        /// <value>The genre.</value>
        public string Genre
        {
            get
            {
                if (this._genre == null)
                {
                    this._genre = string.Empty;
                }

                return this._genre;
            }

            set
            {
                this._genre = value;
                this.OnPropertyChanged("Genre");
            }
        }

        /// <summary>
        /// Gets or sets the year.
        /// </summary>
        /// <value>The year.</value>
        public string Year
        {
            get
            {
                if (this._year == null)
                {
                    this._year = string.Empty;
                }

                return this._year;
            }

            set
            {
                this._year = value;
                this.OnPropertyChanged("Year");
            }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get
            {
                if (this._title == null)
                {
                    this._title = string.Empty;
                }

                return this._title;
            }

            set
            {
                if (string.IsNullOrEmpty(value) == false)
                {
                    this._title = value;
                    this.OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Gets or sets the cover.
        /// </summary>
        /// <value>The cover.</value>
        public System.Drawing.Image Cover
        {
            get { return this._cover; }

            set
            {
                if (value != null)
                {
                    this._cover = value;
                    this._coverThumb = null;
                    this.Dirty = true;
                    this.HasCover = true;
                    this.OnPropertyChanged("Cover");
                    this.OnPropertyChanged("ImageBitmap");
                    this.OnPropertyChanged("HasCover");
                }
            }
        }

        /// <summary>
        /// Dummy Delegate for OnPropertyChanged Handler.
        /// </summary>
        /// <returns> Allways ture </returns>
        private bool DummyDelegate()
        {
            return true;
        }

        /// <summary>
        /// Gets the image bitmap, a BitmapSource Object of the main cover to be used with WPF controls.
        /// </summary>
        /// <value>The image bitmap.</value>
        public BitmapSource ImageBitmap
        {
            get {
                if (this._coverThumb == null && this._cover != null)
                {
                    this._coverThumb = ImageHelper.ImageToBitmapImage(this._cover);
                }

                return this._coverThumb;
            }
        }

        /// <summary>
        /// Gets or sets the image URL.
        /// </summary>
        /// <value>The image URL.</value>
        public Uri ImageUrl
        {
            get
            {
                return this._uri;
            }

            set
            {
                this._uri = value;
                this.OnPropertyChanged("ImageUrl");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }

            set
            {
                if (this._isSelected != value)
                {
                    this._isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Gets or sets the filename.
        /// </summary>
        /// <value>The filename.</value>
        public FileInfo FileName
        {
            get { return this._filename; }
            set
            {
                if (value != null)
                {
                    this._filename = value;
                    this.ComputeHash();
                    this.OnPropertyChanged("FileName");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has cover.
        /// </summary>
        /// <value><c>true</c> if this instance has cover; otherwise, <c>false</c>.</value>
        public bool HasCover { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Mp3File"/> is dirty (has modified data and needs a save operation).
        /// </summary>
        /// <value><c>true</c> if dirty; otherwise, <c>false</c>.</value>
        public bool Dirty
        {
            get { return this._dirty; }
            set
            {
                    if (this._dirty != value)
                    {
                        this._dirty = value;
                        this.OnPropertyChanged("Dirty");
                    }
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propname">The propname.</param>
        private void OnPropertyChanged(string propname)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propname));
                if ((propname != "Dirty") && (propname != "IsSelected") && (propname != "ImageUrl")
                    )
                {
                    this.Dirty = true;
                }
            }
        }
        #endregion
        /// <summary>
        /// Clones the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        public static void CloneMp3(Mp3File source, ref Mp3File target)
        {
            target.AlbumName = source.AlbumName;
            target.Cover = source.Cover;
            target.Dirty = source.Dirty;
            target.Artist = source.Artist;
            target.Title = source.Title;
            target.Year = source.Year;
            target.Genre = source.Genre;
            target.FileName = source.FileName;
            target.ImageUrl = source.ImageUrl;
            target.IsSelected = source.IsSelected;
        }
    }
}
