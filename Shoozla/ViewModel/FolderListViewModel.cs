/*
 * Presents the songs for the selected folders through a filtered ListCollectionView and keeps
 * ShowHint true whenever that filtered view is empty. Each show command sets DisplaySongFilter,
 * whose setter replaces the view's filter and recomputes ShowHint; a command is disabled while its
 * filter is active. Setting SelectedFolders or DisplayedSongs reapplies the current filter, and
 * AllChildSelected marks or clears every visible song. DisplayFolderContent posts a folder filter
 * to the UI thread without changing DisplaySongFilter.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Data;
using Shoozla.DataModel;

namespace Shoozla.ViewModel
{
	public class FolderListViewModel : ViewModelBase
	{

        #region private fields

        private SongFilter _displaySongFilter;
        private List<DirectoryInfo> _selectedFolders;
        private ListCollectionView _displayedSongs;
        private bool _showHint;

        private bool _allChildSelected;

        private RelayCommand _CmdShowAll;
        private RelayCommand _CmdShowCovered;
        private RelayCommand _CmdShowUnCovered;

        #endregion

        #region public properties

        private SongFilter DisplaySongFilter
        {
            get { return _displaySongFilter; }
            set
            {
                    _displaySongFilter = value;

                    // Each case replaces the whole predicate: with songs A (cover) and B (none),
                    // Artwork shows A, Empty shows B, and any other value shows both.
                    switch (_displaySongFilter)
                    {
                        case SongFilter.Artwork:
                            DisplayedSongs.Filter = item => (item as Mp3File).HasCover;
                            break;
                        case SongFilter.Empty:
                            DisplayedSongs.Filter = item => !(item as Mp3File).HasCover;
                            break;
                        default:
                            DisplayedSongs.Filter = item => true;
                            break;
                    }

                    // IsEmpty is read after the new filter is set, so it counts only songs that
                    // pass it.
                    if (DisplayedSongs.IsEmpty)
                    {
                        ShowHint = true;
                    }
                    else
                    {
                        ShowHint = false;
                    }
            }
        }

        public List<DirectoryInfo> SelectedFolders
        {
            get { return _selectedFolders; }
            set
            {
                _selectedFolders = value;

                // Self-assignment reruns the DisplaySongFilter setter, reapplying the filter and
                // refreshing ShowHint.
                DisplaySongFilter = DisplaySongFilter;
            }
        }

        public ListCollectionView DisplayedSongs
        {
            get { return _displayedSongs; }
            set
            {
                    // The field must be set first, since the DisplaySongFilter setter below
                    // filters and checks DisplayedSongs.
                    _displayedSongs = value;
                    DisplaySongFilter = SongFilter.All;
                    // Reruns the filter setter with All again, so a new view starts unfiltered.
                    SelectedFolders = SelectedFolders;

                    if (_displayedSongs.IsEmpty)
                    {
                        ShowHint = true;
                    }
                    else
                    {
                        ShowHint = false;
                    }

                    OnPropertyChanged("DisplayedSongs");
            }
        }

        public bool ShowHint
        {
            get { return _showHint; }
            set
            {
                // Notifies only on a real change, so repeated same-value assignments from the
                // setters stay silent.
                if (value != _showHint)
                {
                    _showHint = value;
                    OnPropertyChanged("ShowHint");
                }
            }
        }

        public bool AllChildSelected
        {
            get { return _allChildSelected; }
            set
            {
                if (value != _allChildSelected)
                {
                    _allChildSelected = value;

                    if (_allChildSelected)
                    {
                        // Both helpers enumerate the view, which yields only songs passing the
                        // current filter, so hidden songs keep their IsSelected value.
                        this.DoCmdSelectAll();
                    }
                    else
                    {
                        this.DoCmdSelectNone();
                    }

                    OnPropertyChanged("AllChildSelected");
                }
            }
        }

        #endregion

        public FolderListViewModel(Window owner) : base(null, owner)
        {
            DisplayedSongs = new ListCollectionView(new List<Mp3File>());
            DisplaySongFilter = SongFilter.All;

            ShowHint = true;

            // The field already defaults to false, so this selects or clears nothing.
            AllChildSelected = false;
        }

        public RelayCommand CmdShowAll
        {
            get
            {
                // Built once on first read; RelayCommand hooks CanExecuteChanged to
                // CommandManager.RequerySuggested, so this enablement is re-queried by WPF rather
                // than on each filter change.
                return _CmdShowAll ?? (_CmdShowAll = new RelayCommand(
                            param => this.DoCmdShowAll(),
                            param => DisplaySongFilter != SongFilter.All));
            }
        }
        public RelayCommand CmdShowCovered
        {
            get
            {
                return _CmdShowCovered ?? (_CmdShowCovered = new RelayCommand(
                            param => this.DoCmdShowCovered(),
                            param => DisplaySongFilter != SongFilter.Artwork));
            }
        }

        public RelayCommand CmdShowUnCovered
        {
            get
            {
                return _CmdShowUnCovered ?? (_CmdShowUnCovered = new RelayCommand(
                            param => DoCmdShowUnCovered(),
                            param => DisplaySongFilter != SongFilter.Empty));
            }
        }

        #region protected methods

        protected bool CanExecuteItemsOp()
        {
            return (AppModel.Songs.Count > 0);
        }

        protected bool CanExecuteCurrentItemsOp()
        {
            // Unlike CanExecuteItemsOp, this checks the filtered view, so it is false when songs
            // exist but none pass the filter.
            return (!DisplayedSongs.IsEmpty);
        }

        protected void DoCmdSelectAll()
        {
            foreach (Mp3File song in DisplayedSongs)
            {
                song.IsSelected = true;
            }
        }

        protected void DoCmdSelectNone()
        {
            foreach (Mp3File song in DisplayedSongs)
            {
                song.IsSelected = false;
            }
        }

        protected void DoCmdShowAll()
        {
            DisplaySongFilter = SongFilter.All;
        }

        #endregion

        #region private methods

        private void DoCmdShowCovered()
        {
            DisplaySongFilter = SongFilter.Artwork;
        }

        private void DoCmdShowUnCovered()
        {
            DisplaySongFilter = SongFilter.Empty;
        }

        private void DisplayFolderContent(DirectoryInfo dir)
        {
            // Leaves the view unchanged while the app model reports work in progress.
            if (AppModel.IsAppWorking)
                return;

            // Runs on the UI thread via the dispatcher; DisplaySongFilter and ShowHint are left as
            // they were, so the next filter change or SelectedFolders assignment replaces this
            // folder filter.
            DispatcherUIThread.BeginInvoke(
            (System.Action)(() =>
            {
                // DisplayedSongs is a ListCollectionView: setting its filter is enough, no copy is necessary
                DisplayedSongs.Filter = item => (item as Mp3File).FileName.DirectoryName.StartsWith(dir.FullName);
            }));
        }

        private void SearchSingleCover(Mp3File song)
        {
            var imageUrl = AppModel.CoverSearcher.FindSingleCover(song);
            // A null result keeps the song's existing ImageUrl.
            if (imageUrl != null)
            {
                song.ImageUrl = imageUrl;
            }
        }

        #endregion

    }
}
