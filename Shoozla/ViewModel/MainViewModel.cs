/*
 * Drives the main window, exposing commands for opening folders, searching covers and tags,
 * saving, options, about, the log and closing, mostly by delegating to the static AppModel.
 * Command enablement depends on AppModel.IsAppWorking, the selected songs or unsaved changes, so
 * search and save stay disabled while background work runs. Both search commands put a searcher
 * into AppModel.ProgressOperationQueue and hand a copy of that queue to
 * AppModel.StartProgressBarInternal; the cover search then gathers selected songs still without an
 * image URL and shows the preview window. Opening a folder chains a folder browser with the folder
 * explorer dialog, and reloads MP3 files only when the explorer returns true.
 */
using System.Windows;
using System.Windows.Threading;
using Shoozla.View;
using System.IO;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using Shoozla.DataModel;
using System.Diagnostics;


namespace Shoozla.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        #region Events Definition
        public delegate void FolderAddedDelegate(DirectoryInfo folderName);
        #endregion

        public MainViewModel(Window view, Window owner)
            : base(view, owner)
        {
            base.DisplayName = "Shoozla Main Window";
            // The window starts with App.FolderView as its current content.
            CurrentView = App.FolderView;
        }
        

        RelayCommand _CmdOptions;
        public RelayCommand CmdOptions
        {
            get
            {
                if (_CmdOptions == null)
                {
                    _CmdOptions = new RelayCommand(param => { DoCmdOptions(); }, param => true);
                }
                return _CmdOptions;
            }
        }

        RelayCommand _CmdClose;
        public RelayCommand CmdClose
        {
            get
            {
                if (_CmdClose == null)
                {
                    // Close shuts down the whole application, not only this window.
                    _CmdClose = new RelayCommand(param => { System.Windows.Application.Current.Shutdown(); }, param => true);
                }
                return _CmdClose;
            }
        }

        RelayCommand _CmdSave;
        public RelayCommand CmdSave
        {
            get
            {
                if (_CmdSave == null)
                {
                    _CmdSave = new RelayCommand(param => { DoCmdSave(); }, param =>
                        {
                            // Save is enabled only while no background work runs and the
                            // collection reports unsaved changes.
                            if (AppModel.IsAppWorking == false && AppModel.IsCollectionDirty() == true)
                            {
                                return true;
                            }
                            else
                                return false;
                        });
                }
                return _CmdSave;
            }
        }

        RelayCommand _CmdSearch;
        public RelayCommand CmdSearch
        {
            get
            {
                if (_CmdSearch == null)
                {
                    _CmdSearch = new RelayCommand(param => { DoCmdSearch(); }, param =>
                        {
                            return CanExecuteSearch();
                        });
                }
                return _CmdSearch;
            }
        }        

        RelayCommand _CmdSearchTags;
        public RelayCommand CmdSearchTags
        {
            get
            {
                if (_CmdSearchTags == null)
                {
                    _CmdSearchTags = new RelayCommand(param => { DoCmdSearchTags(); }, param =>
                        {
                            return CanExecuteSearch();
                        });
                }
                return _CmdSearchTags;
            }
        }

        RelayCommand _CmdOpenFolder;
        public RelayCommand CmdOpenFolder
        {
            get
            {
                if (_CmdOpenFolder == null)
                {
                    _CmdOpenFolder = new RelayCommand(param => { DoCmdOpenFolder(null); }, param =>
                    {
                        return CanExecuteUI();
                    });
                }
                return _CmdOpenFolder;
            }
        }

        RelayCommand _CmdAbout;
        public RelayCommand CmdAbout
        {
            get
            {
                if (_CmdAbout == null)
                {
                    _CmdAbout = new RelayCommand(param => { DoCmdAbout(); }, param => true);
                }
                return _CmdAbout;
            }
        }

        RelayCommand _CmdOpenLog;
        public RelayCommand CmdOpenFLog
        {
            get
            {
                if (_CmdOpenLog == null)
                {
                    _CmdOpenLog = new RelayCommand(param => { DoCmdOpenFLog(); }, param => true);
                }
                return _CmdOpenLog;
            }
        }

        /// <summary>
        /// Gets the current root folder (primary folder)
        /// </summary>
        public string CurrentFolder
        {
            get 
            {
                // An empty string is shown until a root folder has been chosen.
                if (AppModel.ParentFolder != null)
                {
                    return AppModel.ParentFolder.FullName;
                }

                return string.Empty;
            }
            // The assigned value is discarded; setting only raises PropertyChanged so bindings
            // re-read the path from AppModel.ParentFolder.
            set
            {
                OnPropertyChanged("CurrentFolder");
            }
        }



        #region "Commands"

        private void DoCmdOptions()
        {
            OptionsView optionsView = new OptionsView();
            optionsView.ShowDialog();
        }

        private void DoCmdStopThreads()
        {
            AppModel.StopAllWork();
        }

        private void DoCmdSave()
        {
            AppModel.SaveCollection(this.View);
        }

        private void DoCmdSearch()
        {                 
            // The add-in name is logged before connecting, so a failed connection can be traced to
            // the searcher in use.
            AppModel.LogEntry("Connecting to " + AppModel.CoverSearcher.AddInName);

            // If Initialize fails, nothing is queued and only the connection error is shown.
            if (AppModel.CoverSearcher.Initialize())
            {  
                // A new not-found list and cleared image and searcher caches keep results of an
                // earlier search out of this one.
                AppModel.NotFoundMp3 = new List<Mp3File>();

                AppModel.CoverImageCache.Reset();
                AppModel.CoverSearcher.ClearCache();


                // ToList takes a snapshot, so the searcher works on a fixed set of songs even if
                // the selection changes during the run.
                List<Mp3File> songsToSearch = AppModel.SelectedSongs.ToList();
               
                AppModel.CoverSearcher.Songs = songsToSearch;
                
                // The queue may already hold other operations; all of them are handed to the
                // progress bar together below.
                AppModel.ProgressOperationQueue.Add(AppModel.CoverSearcher);                

                // run the queued operations
                AppModel.StartProgressBarInternal(AppModel.ProgressOperationQueue.ToList());


                // collect the selected songs without a cover
                foreach (var song in (AppModel.SelectedSongs))
                {
                    // Checked right after StartProgressBarInternal returns: a selected song counts
                    // as not found when its ImageUrl is still null at that point.
                    if (song.ImageUrl == null)
                    {
                        AppModel.NotFoundMp3.Add(song);
                    }
                }


                AppModel.ShowCoverPreviewWindow();
            }
            else
            {
                MahApps.Metro.Controls.MetroMessageBox.MetroShow(string.Empty, "Could not connect to the online database", true, App.MainView, MahApps.Metro.Controls.MessageIcon.Error, false);
            }
        }

        private void DoCmdSearchTags()
        {
            AppModel.LogEntry("Identifying tags with " + AppModel.TagsSearcher.AddInName);

            // Unlike the cover search, no Initialize call or cache reset happens before the tag
            // searcher is queued.
            AppModel.TagsSearcher.Songs = AppModel.SelectedSongs.ToList();

            AppModel.ProgressOperationQueue.Add(AppModel.TagsSearcher);

            // run the queued operations
            AppModel.StartProgressBarInternal(AppModel.ProgressOperationQueue.ToList());
        }

        private void DoCmdOpenFLog()
        {
            // flush first, the opened program will load an empty file!!!
            App.Tracer.Flush();
            // Closing the tracer after flushing ends its use of the log before notepad is started
            // on App.LogFileName.
            App.Tracer.Close();
            Process.Start("notepad.exe", App.LogFileName);
        }

        private void DoCmdAbout()
        {
            AboutView av = new AboutView(App.MainView);
            av.ShowDialog();
        }

        public void DoCmdOpenFolder(DirectoryInfo dir)
        {          
            // A non-null folder becomes AppModel.ParentFolder at once, even if the dialogs below
            // are cancelled.
            if (dir != null)
            {
                AppModel.ParentFolder = dir;
            }

            System.Windows.Forms.FolderBrowserDialog fdb = new System.Windows.Forms.FolderBrowserDialog();
            fdb.Description = "Select a folder with Mp3 files";
            System.Windows.Forms.DialogResult result = fdb.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // The explorer starts at the path picked in the browser; on apply its view model
                // stores AppModel.ParentFolder and FoldersSelected.
                FolderExplorerView folderExplorerView = new FolderExplorerView(new DirectoryInfo(fdb.SelectedPath));               
                folderExplorerView.ShowDialog();

                // MP3 files are loaded from the chosen folders and the shown path refreshed only
                // when the explorer dialog returns true.
                if (folderExplorerView.DialogResult.Value == true)
                {
                    AppModel.LoadMp3FromFolders();
                    OnPropertyChanged("CurrentFolder");
                }
            }            
        }
        #endregion


        #region Predicates
        private bool CanExecuteSearch()
        {
            // Both search commands are enabled only while idle and with at least one song
            // selected.
            if (AppModel.IsAppWorking == false && AppModel.SelectedSongs.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
