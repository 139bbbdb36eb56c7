/*
 * Backs the results window shown after a cover search. It sorts the cached cover thumbnails from
 * the cover storage into album, artist and title groups, each exposed as a ListCollectionView, and
 * keeps the songs that got no cover in a fourth view. Three "all selected" flags tick or untick
 * every thumbnail in their group, and picking a thumbnail loads its image from the application's
 * image cache into CurrentCover. Apply first removes every unticked cover from the storage, then
 * asks AppModel to apply the found covers to the songs and closes the window.
 */
using System.IO;
using System;
using Shoozla.DataModel;
using System.Collections.Generic;
using Shoozla.DataModel.Helper;
using System.Windows.Documents;
using System.Windows.Data;
using System.Windows;
using System.Diagnostics;
using System.Net.Cache;
using System.Windows.Media;

namespace Shoozla.ViewModel
{
    class ResultViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared cover storage; its CoverThumbnails feed the three groups, and RemoveCover is how
        /// unticked covers are dropped before applying.
        /// </summary>
        private ICoverStorage Covers { get; set; }

        private bool _showCharts;
        private ImageSource _currentCover;
        public ListCollectionView ThumbsAlbum { get; set; }
        public ListCollectionView ThumbsSong { get; set; }
        public ListCollectionView ThumbsArtist { get; set; }
        public ListCollectionView NotFoundMp3 { get; set; }
        /// <summary>
        /// Switches between the charts and the cover preview; ShowCover is always the opposite
        /// value, so the setter raises change notices for both properties.
        /// </summary>
        public bool ShowCharts
        {
            get
            {
                return this._showCharts;
            }
            set
            {
                this._showCharts = value;
                OnPropertyChanged("ShowCharts");
                OnPropertyChanged("ShowCover");
            }
        }

        public bool ShowCover
        {
            get
            {
                return !this._showCharts;
            }
        }

        public ResultViewModel(ICoverStorage covers, List<Mp3File> notFoundMp3, Window view, Window owner) : base(view, owner)
        {
            this.Covers = covers;
            // Starts with the cover preview visible rather than the charts.
            this.ShowCharts = false;
            this.NotFoundMp3 = new ListCollectionView(notFoundMp3);

            var thumbs = this.Covers.CoverThumbnails;
            var albumThumbs = new List<CoverThumb>();
            var songThumbs = new List<CoverThumb>();
            var artistThumbs = new List<CoverThumb>();
            // A thumbnail whose Method is not Album, Artist or Song goes into the album group.
            foreach (var thumb in thumbs)
            {
                switch (thumb.Method)
                {
                    case SearchMethod.Album:
                        albumThumbs.Add(thumb);
                        break;
                    case SearchMethod.Artist:
                        artistThumbs.Add(thumb);
                        break;
                    case SearchMethod.Song:
                        songThumbs.Add(thumb);
                        break;
                    default:
                        albumThumbs.Add(thumb);
                        break;
                }
            }
            // The three views are still null here, so DoCmdSelectAll skips them and these setters
            // only record the flag; it is true just for groups that have thumbnails. Setting false
            // changes nothing, because the field already starts false and the setters act only on
            // a change.
            if (artistThumbs.Count > 0)
            {
                AllArtistSelected = true;
            }
            else
            {
                AllArtistSelected = false;
            }
            if (songThumbs.Count > 0)
            {
                AllSongSelected = true;
            }
            else
            {
                AllSongSelected = false;
            }
            if (albumThumbs.Count > 0)
            {
                AllAlbumSelected = true;
            }
            else
            {
                AllAlbumSelected = false;
            }
            // Each view wraps the list built above, so a group's contents are fixed once the
            // window opens.
            this.ThumbsAlbum = new ListCollectionView(albumThumbs);
            this.ThumbsSong = new ListCollectionView(songThumbs);
            this.ThumbsArtist = new ListCollectionView(artistThumbs);
        }

        private bool _allAlbumdSelected;
        public ImageSource CurrentCover
        {
            get
            {
                return this._currentCover;
            }
            set
            {
                this._currentCover = value;
                OnPropertyChanged("CurrentCover");
            }
        }
        /// <summary>
        /// Acts only when the value changes: true ticks every thumbnail in ThumbsAlbum, false
        /// unticks them all, then it notifies the binding. Setting the same value again does
        /// nothing, so thumbnails unticked one by one stay unticked.
        /// </summary>
        public bool AllAlbumSelected
        {
            get
            {
                return this._allAlbumdSelected;
            }
            set
            {
                if (value != this._allAlbumdSelected)
                {
                    this._allAlbumdSelected = value;
                    if (this._allAlbumdSelected)
                    {
                        this.DoCmdSelectAll(ThumbsAlbum);
                    }
                    else
                    {
                        this.DoCmdSelectNone(ThumbsAlbum);
                    }
                    OnPropertyChanged("AllAlbumSelected");
                }
            }
        }

        private bool _allArtistSelected;

        /// <summary>
        /// Same pattern as AllAlbumSelected, applied to ThumbsArtist.
        /// </summary>
        public bool AllArtistSelected
        {
            get
            {
                return this._allArtistSelected;
            }
            set
            {
                if (value != this._allArtistSelected)
                {
                    this._allArtistSelected = value;
                    if (this._allArtistSelected)
                    {
                        this.DoCmdSelectAll(ThumbsArtist);
                    }
                    else
                    {
                        this.DoCmdSelectNone(ThumbsArtist);
                    }
                    OnPropertyChanged("AllArtistSelected");
                }
            }
        }

        private bool _allSongSelected;

        /// <summary>
        /// Same pattern as AllAlbumSelected, applied to the title thumbnails in ThumbsSong.
        /// </summary>
        public bool AllSongSelected
        {
            get
            {
                return this._allSongSelected;
            }
            set
            {
                if (value != this._allSongSelected)
                {
                    this._allSongSelected = value;
                    if (this._allSongSelected)
                    {
                        this.DoCmdSelectAll(ThumbsSong);
                    }
                    else
                    {
                        this.DoCmdSelectNone(ThumbsSong);
                    }
                    OnPropertyChanged("AllSongSelected");
                }
            }
        }

        private RelayCommand _saveListCmd;
        /// <summary>
        /// Enabled only while at least one song has no cover.
        /// </summary>
        public RelayCommand SaveListCmd
        {
            get
            {
                return _saveListCmd ?? (_saveListCmd = new RelayCommand(param => DoCmdSaveList(), param =>
                {
                    if (this.NotFoundMp3.Count > 0)
                    {
                        return true;
                    }
                    return false;
                }));
            }
        }

        private RelayCommand _CmdClose;
        /// <summary>
        /// Closing and applying are both disabled while AppModel.IsAppWorking is true.
        /// </summary>
        public RelayCommand CmdClose
        {
            get
            {
                return _CmdClose ?? (_CmdClose = new RelayCommand(param => this.DoCmdClose(), param =>
                {
                    if (!AppModel.IsAppWorking)
                    {
                        return true;
                    }
                    return false;
                }));
            }
        }

        private RelayCommand _CmdApply;
        public RelayCommand CmdApply
        {
            get
            {
                return _CmdApply ?? (_CmdApply = new RelayCommand(param => this.DoCmdApply(), param =>
                {
                    if (!AppModel.IsAppWorking)
                    {
                        return true;
                    }
                    return false;
                }));
            }
        }

        /// <summary>
        /// Writes one line per song without a cover to a new temporary file and opens it in
        /// Notepad. For artist "A", title "B", album "C" and file "x.mp3" the line reads "A - B (C)
        /// file: x.mp3".
        /// </summary>
        private void DoCmdSaveList()
        {
            var fileName = Path.GetTempFileName();
            FileInfo f = new FileInfo(fileName);
            using (StreamWriter sw = f.CreateText())
            {
                foreach (Mp3File song in NotFoundMp3)
                {
                    sw.WriteLine("{0} - {1} ({2}) file: {3}", song.Artist, song.Title, song.AlbumName, song.FileName);
                }
                sw.Flush();
                sw.Close();
            }

            Process.Start("notepad.exe", f.FullName);
        }

        /// <summary>
        /// Unticked covers are removed from the storage in all three groups before AppModel applies
        /// the found covers; the window then closes.
        /// </summary>
        private void DoCmdApply()
        {
            this.RemoveNotSelectedCovers(ThumbsAlbum);
            this.RemoveNotSelectedCovers(ThumbsArtist);
            this.RemoveNotSelectedCovers(ThumbsSong);
            AppModel.ApplyFoundCoversToSongs();
            this.DoCmdClose();
        }

        /// <summary>
        /// Only covers whose IsSelected is false are removed. The storage key is the CachedUrl in
        /// lower case, the same form DisplayCover uses for the image cache.
        /// </summary>
        private void RemoveNotSelectedCovers(ListCollectionView list)
        {
            var removeItems = new List<CoverThumb>();
            foreach (CoverThumb thumb in list)
            {
                if (!thumb.IsSelected)
                {
                    removeItems.Add(thumb);
                }
            }
            foreach (var thumb in removeItems)
            {
                Covers.RemoveCover(thumb.CachedUrl.AbsoluteUri.ToLowerInvariant());
            }
        }

        private void DoCmdClose()
        {
            this.OnRequestClose();
        }

        /// <summary>
        /// A null list is ignored, which is what happens when the flags are set in the constructor.
        /// </summary>
        private void DoCmdSelectAll(ListCollectionView list)
        {
            if (list != null)
            {
                foreach (CoverThumb thumb in list)
                {
                    thumb.IsSelected = true;
                }
            }
        }

        private void DoCmdSelectNone(ListCollectionView list)
        {
            if (list != null)
            {
                foreach (CoverThumb thumb in list)
                {
                    thumb.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Looks up the image cache by the lower-cased CachedUrl and converts the stored cover into
        /// a bindable image. A null selection leaves the current cover unchanged.
        /// </summary>
        public void DisplayCover(CoverThumb selectedCover)
        {
            if (selectedCover != null)
            {
                var thumbObject = AppModel.CoverImageCache[selectedCover.CachedUrl.AbsoluteUri.ToLowerInvariant()];
                this.CurrentCover = ImageHelper.ImageToBitmapImage(thumbObject.Cover);
            }
        }

    }

}
