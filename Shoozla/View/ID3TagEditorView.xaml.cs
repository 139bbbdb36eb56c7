/*
 * Hosts the tag editor window: it creates the view model, closes the window when the view model
 * asks, and hands it the window's audio element.
 */
using MahApps.Metro.Controls;
using Shoozla.DataModel;
using Shoozla.ViewModel;
using System.Windows;
using System.Windows.Controls;


namespace Shoozla.View
{
	/// <summary>
	/// Interaktionslogik für ID3TagEditorView.xaml
	/// </summary>
    public partial class ID3TagEditorView : MetroWindow
	{
		public ID3TagEditorView()
		{
			this.InitializeComponent();
			
            var vm = new ID3TagEditorViewModel(this,App.MainView);
			this.DataContext = vm;
            vm.RequestClose += delegate
            {
                this.Close();
            };
            vm.Media = audio;
		}

        /// <summary>
        /// A null song is ignored; otherwise the view model and AppModel.CurrentEditingSong both
        /// point to it. The song can only be set after construction, once DataContext exists.
        /// </summary>
        public void SelectedSongChanged(Mp3File song)
        {
            if (song != null)
            {
                (this.DataContext as ID3TagEditorViewModel).Song = song;
                AppModel.CurrentEditingSong = song;
            }
        }


    }
}
