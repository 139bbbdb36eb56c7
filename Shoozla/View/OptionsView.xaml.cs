/*
 * Binds the options window to an OptionsViewModel that also gets the main view, closes the window
 * when the model asks, and shows the description of the cover searcher picked in the add-in list.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Shoozla.DataModel;
using Shoozla.ViewModel;

namespace Shoozla.View
{
    /// <summary>
    /// OptionsView.xaml 的交互逻辑
    /// </summary>
    public partial class OptionsView : MetroWindow
    {
        public OptionsView()
        {
            InitializeComponent();

            var model = new OptionsViewModel(this, App.MainView);
            DataContext = model;
            model.RequestClose += (s, e) => { Close(); };
        }

        private void addInCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that only removes items has nothing added, so the label keeps its last
            // description.
            if (e.AddedItems.Count == 0)
                return;

            var searchOption = e.AddedItems[0] as CoverSearcher;
            if (searchOption != null)
            {
                addinDescLB.Content = searchOption.AddInDescription;
                addinDescLB.Visibility = Visibility.Visible;
            }
        }
    }
}
