namespace Shoozla.DataModel
{
    using System;
    using System.Drawing;

    using Shoozla.DataModel.Properties;

    /// <summary>
    /// Object to handle Covers as thumbnails
    /// </summary>
    public class InternalThumbObject
    {
        /// <summary>
        /// Gets or sets the method.
        /// </summary>
        /// <value>
        /// The method.
        /// </value>
        public SearchMethod Method
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the cover.
        /// </summary>
        /// <value>
        /// The cover.
        /// </value>
        public Image Cover
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalThumbObject"/> class.
        /// </summary>
        /// <param name="displayName">Display Name.</param>
        /// <param name="cover">Cover Image.</param>
        /// <param name="method">Method which retrieved the image.</param>
        public InternalThumbObject(string displayName, Image cover, SearchMethod method)
        {
            this.Method = method;
            this.DisplayName = displayName;

           if (cover != null)
            {
                this.Cover = cover;
            }
            else
            { 
                this.Cover = Resources.Downloading;
            }
        }
    }
}
