/*
 * Shows the outcome of a cover search. A ResultViewModel is built from the cover cache and the
 * files with no cover found. Two charts are filled from the statistics logger: covers found by
 * kind, and matched against unmatched files. Selecting an item in the album, song or artist list
 * passes that thumbnail to the model's DisplayCover. Switching tabs either re-sends the current
 * selection of the tab's list or shows the charts.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using MahApps.Metro.Controls;
using Shoozla.DataModel;
using Shoozla.ViewModel;

namespace Shoozla.View
{
    /// <summary>
    /// ResultView.xaml 的交互逻辑
    /// </summary>
    public partial class ResultView : MetroWindow
    {
        public ResultView()
        {
            InitializeComponent();

            var model = new ResultViewModel(AppModel.CoverImageCache, AppModel.NotFoundMp3, this, App.MainView);

            DataContext = model;
            model.RequestClose += (s, e) => { Close(); };
            // Runs after DataContext is set, while the statistics still hold the figures of the
            // last search.
            CreateCharts();
        }

        /// <summary>
        /// Fills the charts from the statistics of the last search: splittedChart the covers found
        /// by album, song and artist, summaryChart the matched against the not matched files.
        /// </summary>
        private void CreateCharts()
        {
            StatisticsLogger stats = App.StatisticLogger;

            splittedChart.Title = "Covers found";
            splittedChart.Series.Add(Pie(
                new KeyValuePair<string, int>("Album", stats.AlbumFound),
                new KeyValuePair<string, int>("Song", stats.SongFound),
                new KeyValuePair<string, int>("Artist", stats.ArtistFound)));

            // For example, 84 with 50 total files reads "84% of 50 files matched".
            chartTitle.Text = stats.SuccessPercentuage + "% of " + stats.TotalSearchedFiles + " files matched";

            summaryChart.Title = "Files";
            // The unmatched slice is derived rather than counted: with 50 files searched and 42
            // matched, it is 8.
            summaryChart.Series.Add(Pie(
                new KeyValuePair<string, int>("Matched", stats.FileMatched),
                new KeyValuePair<string, int>("Not matched", stats.TotalSearchedFiles - stats.FileMatched)));
        }

        /// <summary>
        /// Each pair becomes one point, read through its Key and Value properties.
        /// </summary>
        private static PieSeries Pie(params KeyValuePair<string, int>[] points)
        {
            return new PieSeries { ItemsSource = points, IndependentValuePath = "Key", DependentValuePath = "Value" };
        }

        private void album_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when nothing is selected, so DisplayCover can receive null.
            CoverThumb album = (CoverThumb)albumLV.SelectedItem;
            ((ResultViewModel)DataContext).DisplayCover(album);
        }

        private void song_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CoverThumb song = (CoverThumb)songLV.SelectedItem;
            ((ResultViewModel)DataContext).DisplayCover(song);
        }

        private void artist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CoverThumb artist = (CoverThumb)artistLV.SelectedItem;
            ((ResultViewModel)DataContext).DisplayCover(artist);
        }

        /// <summary>
        /// Tabs 0 to 2 re-send their list's current selection and hide the charts; tab 3 shows the
        /// charts; any other index changes nothing. The handlers ignore their arguments, so passing
        /// null works.
        /// </summary>
        private void summaryTC_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (summaryTC.SelectedIndex)
            {
                case 0:
                    album_SelectionChanged(null, null);
                    ((ResultViewModel)DataContext).ShowCharts = false;
                    break;
                case 1:
                    song_SelectionChanged(null, null);
                    ((ResultViewModel)DataContext).ShowCharts = false;
                    break;
                case 2:
                    artist_SelectionChanged(null, null);
                    ((ResultViewModel)DataContext).ShowCharts = false;
                    break;
                case 3:
                    ((ResultViewModel)DataContext).ShowCharts = true;
                    break;
                default:
                    break;
            }

        }
    }
}
