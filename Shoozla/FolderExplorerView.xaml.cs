/*
 * Window for picking folders. The view model builds the folder tree from a start directory, and
 * the tree's check and uncheck events are passed straight to it. Dragging one directory from the
 * shell onto the window adds it to the tree; anything else shows a warning. The view model's
 * RequestClose closes the window.
 */
using MahApps.Metro.Controls;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Shoozla
{
    /// <summary>
    /// Interaktionslogik für FolderExplorerView.xaml
    /// </summary>
    public partial class FolderExplorerView : MetroWindow
    {
        private ViewModel.FolderExplorerViewModel viewModel;

        public FolderExplorerView(DirectoryInfo path)
        {
            this.InitializeComponent();

            // The view model gets the tree control itself as well as the window, so it can fill
            // the tree directly.
            viewModel = new ViewModel.FolderExplorerViewModel(path, foldersTree, this);
            this.DataContext = viewModel;
            viewModel.RequestClose += delegate
            {
                this.Close();
            };
        }

        public FolderExplorerView()
        {
        }

        /// <summary>
        /// Check and uncheck events from the tree are handed to the view model unchanged.
        /// </summary>
        public void folder_Checked(object sender, RoutedEventArgs e)
        {
            viewModel.folder_Checked(sender, e);
        }

        public void folder_UnChecked(object sender, RoutedEventArgs e)
        {
            viewModel.folder_UnChecked(sender, e);

        }

        private void MetroWindow_DragEnter(object sender, DragEventArgs e)
        {

            // Shows the copy cursor only for dropped files or folders; any other data shows the
            // no-drop cursor.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void MetroWindow_DragLeave(object sender, DragEventArgs e)
        {

        }

        private void MetroWindow_DragOver(object sender, DragEventArgs e)
        {

        }

        /// <summary>
        /// for Drag and Drop funktioniality
        /// Only single directories are supported
        /// </summary>
        private void MetroWindow_Drop(object sender, DragEventArgs e)
        {
            // Only the first dropped entry is used; further entries are ignored. A file rather
            // than a directory, or any exception while reading the drop, sets showError.
            bool showError = false;
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    String[] files = (String[])e.Data.GetData(DataFormats.FileDrop);

                    if (Directory.Exists(files[0]))
                    {
                        //Add Directory
                        viewModel.AddFolderToView(new DirectoryInfo(files[0]));
                    }
                    else
                    {
                        showError = true;
                    }
                }
            }
            catch (Exception)
            {
                showError = true;
            }
            finally
            {
                // Checked in finally, so a non-directory drop and a failed drop both end in the
                // same warning.
                if (showError)
                {
                    MahApps.Metro.Controls.MetroMessageBox.MetroShow("", "You can drop only one Directory", true, this, MahApps.Metro.Controls.MessageIcon.Warning, false);

                }
            }
        }

    }
}
