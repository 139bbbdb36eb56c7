/*
 * Hosts the main window: it sets a MainViewModel as its data context, offers to save a dirty
 * collection on close, and accepts dropped folders or files. A dropped folder goes to the view
 * model's DoCmdOpenFolder. Dropped files are read by a FileReader, whose Completed handler takes
 * it off the progress queue and adds its songs to the collection. Both the close and drop handlers
 * cast DataContext to MainViewModel, so the data context must stay that type.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MahApps.Metro.Controls;
using System.IO;
using Shoozla.ViewModel;
using Shoozla.Helpers;
using Shoozla.DataModel;
using System.Linq;

namespace Shoozla
{
	/// <summary>
	/// Interaction logic for MainView.xaml
	/// </summary>
	public partial class MainView : MetroWindow
	{		
		public MainView()
		{
			InitializeComponent();
			// The view model gets this window and null; the handlers below rely on this
			// DataContext being a MainViewModel.
			DataContext = new MainViewModel(this,null);
            this.Closing += MainView_Closing;
		}

        void MainView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The prompt appears only when the collection is dirty; otherwise the window closes
            // without asking.
            if (AppModel.IsCollectionDirty())
            {
                MessageBoxResult result = MetroMessageBox.MetroShow("", 
                                                                     "Do you want to save the collection?",
                                                                     true,
                                                                    this,
                                                                    MessageIcon.Question,
                                                                    true);
                if (result == MessageBoxResult.OK)
                {
                    // Answering OK cancels this close, so the window stays open while the save
                    // command runs. Any other answer lets it close without saving.
                    e.Cancel = true;
                    ((MainViewModel)App.MainView.DataContext).CmdSave.Execute(null);
                }
            }            
        }

		private void MetroWindow_DragEnter(object sender, System.Windows.DragEventArgs e)
		{
			// The Copy effect is offered only for file-system drops. Any other data shows None.
			if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
				e.Effects = System.Windows.DragDropEffects.Copy;
			else
				e.Effects = System.Windows.DragDropEffects.None;
		}

		private void MetroWindow_DragLeave(object sender, System.Windows.DragEventArgs e)
		{
		}

		private void MetroWindow_DragOver(object sender, System.Windows.DragEventArgs e)
		{            
		}
				        
        private void MetroWindow_Drop(object sender, System.Windows.DragEventArgs e)
		{            
            bool errorDropped = false;
            try
            {
                if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
                {
                    // Only the first entry decides the case. If it is a folder, any other dropped
                    // entries are ignored.
                    string[] fileSystemEntries = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
                    
                    
                    // user dropped a folder
                    if (Directory.Exists(fileSystemEntries[0]))
                    {
                        ((MainViewModel)this.DataContext).DoCmdOpenFolder(new DirectoryInfo(fileSystemEntries[0]));                         
                    }
                    else
                    {
                        // user dropped at least one mp3 file
                        if (File.Exists(fileSystemEntries[0]))
                        {
                            // The reset and the wait cursor happen only on the file branch. A
                            // folder drop goes straight to DoCmdOpenFolder.
                            AppModel.ResetApplication();
                            UIHelper.SetWaitCursor();

                            // convert the list of file path in list of file info objects
                            List<FileInfo> fileList = new List<FileInfo>(fileSystemEntries.Length);
                            foreach (string currentPath in fileSystemEntries)
                            {
                                // Paths that no longer exist are skipped. Only the first path was
                                // checked above, so the list can be shorter than the drop.
                                if (File.Exists(currentPath))
                                {
                                    fileList.Add(new FileInfo(currentPath));
                                }
                            }

                            FileReader mp3TagReader = new FileReader(AppModel.MainCancellationTokenSource,AppModel.Mp3Processor);
                            // il metodo viene chiamato solo quando il task e' stato completato normalmente
                            mp3TagReader.Completed += (object o, Shoozla.DataModel.ProgressOperationEventArgs ea) =>
                            {
                                // The reader is removed from the queue before its songs are added.
                                // If it was never queued, the Remove call finds nothing.
                                AppModel.ProgressOperationQueue.Remove(mp3TagReader);
                                AppModel.AddSongsToCollection(mp3TagReader.Songs);
                            };

                            // read the song collection - no UI thread
                            // count ho many files are inside the folder                            
                            int mp3FilesFoundCount = mp3TagReader.ReadCollection(fileList);                            
                            // start searching if and only if there is more that 30 song to analizy
                            // 30 arbitrario...                          
                            if (mp3FilesFoundCount > 30)
                            {                                
                                // With more than 30 files the reader is queued and the progress
                                // bar is driven from a snapshot of the queue. For example, 31
                                // files take this path, while 30 start directly below.
                                AppModel.ProgressOperationQueue.Add(mp3TagReader);                                                   
                                AppModel.StartProgressBarInternal(AppModel.ProgressOperationQueue.ToList());

                            }
                            else
                            {
                                // At 30 or fewer files the reader starts at once, without joining
                                // the progress queue.
                                mp3TagReader.Start();
                            }
                        
                            // Dropped files are not tied to one folder, so both the parent folder
                            // and the view model's current folder are cleared.
                            AppModel.ParentFolder = null;
                            ((MainViewModel)this.DataContext).CurrentFolder = null;
                        }
                        else 
                            errorDropped = true;

                    }
                }
            }
            catch (Exception)
            {                                
                // Any exception here, including a failed cast or read, ends in the same warning
                // shown in finally.
                errorDropped = true;                
            }
            finally
            {
                if (errorDropped)
                {                    
                    MetroMessageBox.MetroShow("", 
                                              "You can drag&drop only one Directory or Mp3 Files",
                                              true,                                              
                                              this,
                                              MessageIcon.Warning,
                                              false);
                }

                // The normal cursor is restored on every path, even when the wait cursor was never
                // set.
                UIHelper.SetNormalCursor();
            }            
        }        
	}
}
