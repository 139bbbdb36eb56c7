namespace Shoozla.DataModel
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Object to handle Covers returned by Cover sources
    /// </summary>
    public class CoverThumb : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the method.
        /// </summary>
        /// <value>
        /// The method.
        /// </value>
        public SearchMethod Method { get; set; }

        /// <summary>
        /// Gets or sets the display string.
        /// </summary>
        /// <value>
        /// The display string.
        /// </value>
        public string DisplayString { get; set; }

        /// <summary>
        /// Gets or sets the cached URL.
        /// </summary>
        /// <value>
        /// The cached URL.
        /// </value>
        public Uri CachedUrl { get; set; }

        private bool _isSelected;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected. Base for PropertyChanged Event.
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
                this._isSelected = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="CoverThumb"/> class.
        /// </summary>
        /// <param name="display">The display.</param>
        /// <param name="cachedUrl">The cached URL.</param>
        /// <param name="method">The method.</param>
        public CoverThumb(string display, Uri cachedUrl, SearchMethod method)
        {
            this.Method = method;
            this.DisplayString = display;
            this.CachedUrl = cachedUrl;
            this.IsSelected = false;
        }        
    }
}
