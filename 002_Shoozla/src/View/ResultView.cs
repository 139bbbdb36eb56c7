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
            CreateCharts();
        }

        private void album_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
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
