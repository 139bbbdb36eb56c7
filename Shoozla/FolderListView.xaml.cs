/*
 * User control that lists songs through FolderListViewModel. Typing in the filter box narrows
 * DisplayedSongs to songs whose artist, title or album contains the text, ignoring case. Clicking
 * a column header sorts by that column and switches direction on repeated clicks. Double-clicking
 * a song opens the tag editor as a modal window for it.
 */
using Shoozla.DataModel;
using Shoozla.DataModel.Helper;
using Shoozla.View;
using Shoozla.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Linq;
using System.ComponentModel;

namespace Shoozla
{
    /// <summary>
    /// Interaktionslogik für FolderListView.xaml
    /// </summary>
    public partial class FolderListView : UserControl
    {
        public FolderListView()
        {
            this.InitializeComponent();

            this.DataContext = new FolderListViewModel(App.MainView);
        }

        private void folderLV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        private void filterTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Filtering waits until songs are loaded and the view model exists.
            if (AppModel.Songs == null)
            {
                return;
            }
            if (this.DataContext == null)
            {
                return;
            }

            if (!String.IsNullOrEmpty(filterTB.Text))
            {
                // Both sides are lower-cased, so the typed text "beat" matches an artist "The
                // Beatles".
                String searchpattern = filterTB.Text.ToLower();
                (this.DataContext as FolderListViewModel).DisplayedSongs.Filter = (object item) =>
                {
                    Mp3File song = item as Mp3File;
                    if (song.Artist.ToLower().Contains(searchpattern) ||
                        song.Title.ToLower().Contains(searchpattern) ||
                        song.AlbumName.ToLower().Contains(searchpattern))
                    {
                        return true;
                    }
                    return false;
                };
            }
            else
            {
                (this.DataContext as FolderListViewModel).DisplayedSongs.Filter = (object item) =>
                {
                    return true;
                };
            }
        }

        private void filterTB_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the box clears it, and the resulting TextChanged resets the filter to show
            // every song.
            filterTB.Text = String.Empty;
        }

        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;

            // The padding header is the empty area to the right of the last column and is ignored.
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;
                // A new header, or a click after a descending sort, sorts ascending; a second
                // click on the same header sorts descending. Clicking Title three times gives
                // ascending, descending, ascending.
                if (headerClicked != _lastHeaderClicked || _lastDirection == ListSortDirection.Descending)
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    direction = ListSortDirection.Descending;
                }

                // The header text is used as the property name to sort by, so column headers must
                // match the item's property names.
                string header = headerClicked.Column.Header as string;
                this.Sort(header, direction);

                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;
            }
        }
        private void Sort(string sortBy, ListSortDirection direction)
        {
            try
            {
                // The Cover column is never sorted.
                if (sortBy == "Cover")
                {
                    return;
                }
                ICollectionView dataView = CollectionViewSource.GetDefaultView(folderLV.ItemsSource);
                // Earlier sort keys are cleared, so only the last clicked column sorts the list.
                dataView.SortDescriptions.Clear();
                SortDescription sd = new SortDescription(sortBy, direction);
                dataView.SortDescriptions.Add(sd);
                dataView.Refresh();
            }
            catch (Exception ex)
            {
                // Sort errors are only logged, not shown to the user.
                AppModel.LogEntry(ex.Message);
            }
        }

        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marks the click handled and opens the editor modally, so this handler waits until it
            // closes; with no song selected the editor opens without a song.
            e.Handled = true;
            var editor = new ID3TagEditorView();
            editor.SelectedSongChanged(this.folderLV.SelectedItem as Mp3File);
            
            editor.ShowDialog();
        }

        private void HeaderChkBox_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

    }
}
