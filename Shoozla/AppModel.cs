/*
 * Keeps the application's shared state in static fields: the song collection, the selected
 * folders, the tag processor, the cover cache, the searchers and a queue of running progress
 * operations. Loading and saving hand work to FolderScanner or FileSaver objects. Small jobs start
 * at once. Larger ones are queued and shown in a modal progress window. Each operation's Completed
 * handler removes it from the queue, and IsAppWorking and SelectedSongs depend on that queue being
 * empty. StopAllWork cancels the shared token and hands a fresh one to every searcher and the
 * cache, so it must run before new work is started.
 */
namespace Shoozla {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.IO;
  using System.Collections.Concurrent;
  using System.Collections.ObjectModel;
  using System.Windows;
  using System.Windows.Threading;
  using System.Diagnostics;
  using System.Threading;
  using Shoozla.DataModel;
  using Shoozla.ViewModel;
  using Shoozla.View;
  using MahApps.Metro.Controls;

  public class AppModel {
    /// <summary>
    /// Lock taken while songs are appended in AddSongsToCollection, so the additions and the
    /// TotalFiles count happen as one step.
    /// </summary>
    public static Object Mp3ListSyncObj = new Object();
    public static List<DirectoryInfo> FoldersSelected;
    public static DirectoryInfo ParentFolder = null;
    public static ICoverStorage CoverImageCache = null;
    public static CoverSearcher CoverSearcher = null;
    public static TagsSearcher TagsSearcher = null;
    public static List<CoverSearcher> AvailableCoverSearchers;
    public static IMP3Processor Mp3Processor = null;
    public static Mp3File CurrentEditingSong = null;

    private static ObservableCollection<Mp3File> _totalSongs = null;

    public static ObservableCollection<IProgressOperation> ProgressOperationQueue { get; set; }

    public static CancellationTokenSource MainCancellationTokenSource;

    public static DataModel.Helper.ThreadingFactorEnum ThreadingFactor = DataModel.Helper.ThreadingFactorEnum.Medium;

    /// <summary>
    /// A null assignment is ignored, so once a collection is set, code that clears or appends to
    /// Songs keeps a collection to work on.
    /// </summary>
    public static ObservableCollection<Mp3File> Songs {
      get { return _totalSongs; }
      set {
        if (value != null) {
          _totalSongs = value;
        }
      }
    }

    /// <summary>
    /// True when any song has unsaved changes; false when there is no collection yet.
    /// </summary>
    public static Boolean IsCollectionDirty() {
      if (Songs != null) {
        return Songs.Any(m => m.Dirty);
      }
      return false;
    }

    /// <summary>
    /// Invoke runs on the folder view's dispatcher and blocks the calling thread until the songs
    /// are added. Null entries are skipped. The displayed view is then rebuilt over the whole
    /// collection.
    /// </summary>
    public static void AddSongsToCollection(List<Mp3File> newSongs) {
      App.FolderView.Dispatcher.Invoke(
          (Action)
          (() =>
           {
             lock (Mp3ListSyncObj) {
               for (int i = 0; i < newSongs.Count; i++) {
                 if (newSongs[i] != null) {
                   Songs.Add(newSongs[i]);
                 }
               }
               App.StatisticLogger.TotalFiles = Songs.Count;
             }
             ((FolderListViewModel)App.FolderView.DataContext).DisplayedSongs = new System.Windows.Data.ListCollectionView(Songs);
           }));
    }

    /// <summary>
    /// ResetApplication runs first, so earlier work is cancelled and the old songs are cleared
    /// before any folder is scanned. The wait cursor is restored in finally, even when a folder
    /// can't be read.
    /// </summary>
    public static void LoadMp3FromFolders() {
      UIHelper.SetWaitCursor();
      ResetApplication();

      try {
        foreach (var dir in AppModel.FoldersSelected) {
          OpenFolderInternal(dir);
        }
        if (ProgressOperationQueue.Count > 0) {
          // ShowDialog blocks here until the progress window closes, so every queued scanner is
          // shown in one window.
          StartProgressBarInternal(ProgressOperationQueue.ToList());
        }
      } catch (UnauthorizedAccessException uex) {
        LogEntry("[ERROR] AddFolderToView: " + uex.Message);
        MetroMessageBox.MetroShow(String.Empty, "You don't have the permission to open the selected folder or one of its subfolders!", true, App.MainView, MessageIcon.Error);
      } finally {
        UIHelper.SetNormalCursor();
      }
    }

    /// <summary>
    /// Null folders are ignored. When the scan completes, its songs are added and it leaves the
    /// queue. The Contains check keeps a scanner that was never queued from being removed.
    /// </summary>
    private static void OpenFolderInternal(DirectoryInfo dir) {
      if (dir != null) {
        var scanner = new FolderScanner(AppModel.MainCancellationTokenSource, AppModel.Mp3Processor);
        scanner.Completed += (sender, e) =>
        {
          AppModel.AddSongsToCollection(scanner.Mp3FileInFolder);
          if (AppModel.ProgressOperationQueue.Contains(scanner)) {
            AppModel.ProgressOperationQueue.Remove(scanner);
          }
        };

        // With a returned value of 21 the scanner is queued for the progress window; with 20 or
        // less it starts here, without a window.
        if (scanner.AddFolderToScanner(dir) > 20) {
          AppModel.ProgressOperationQueue.Add(scanner);
        } else {
          scanner.Start();
        }
      }
    }

    /// <summary>
    /// An empty list is returned when there is no collection, or while any progress operation is
    /// queued, so no selection is acted on during background work.
    /// </summary>
    public static List<Mp3File> SelectedSongs {
      get {
        if (Songs == null) {
          return new List<Mp3File>();
        }
        if (AppModel.IsAppWorking == false) {
          return Songs.Where(m => m.IsSelected).ToList();
        } else {
          return new List<Mp3File>();
        }
      }
    }

    private static List<Mp3File> _notFoundMp3;

    /// <summary>
    /// While no list is set, each read returns a new empty list, so changes made through it are not
    /// kept.
    /// </summary>
    public static List<Mp3File> NotFoundMp3 {
      get {
        if (_notFoundMp3 == null) {
          return new List<Mp3File>();
        }
        return _notFoundMp3;
      }
      set { _notFoundMp3 = value; }
    }

    /// <summary>
    /// Only songs marked Dirty are saved. The completion handler runs through BeginInvoke on the
    /// main window's dispatcher. With Current 8 and Maximum 10, it shows "Saved 8 files" and then
    /// the warning; with Current 0 and Maximum 0, it shows nothing.
    /// </summary>
    public static void SaveCollection(Window caller) {
      var dirtyData = Songs.Where(m => m.Dirty);
      var fileSaver = new FileSaver(AppModel.MainCancellationTokenSource, AppModel.Mp3Processor);

      fileSaver.Completed += (sender, e) =>
      {
        App.MainView.Dispatcher.BeginInvoke((Action)(() =>
             {
               if (AppModel.ProgressOperationQueue.Contains(fileSaver)) {
                 AppModel.ProgressOperationQueue.Remove(fileSaver);
               }
               if (e.Current > 0) {
                 MetroMessageBox.MetroShow(String.Empty, String.Concat("Saved ", e.Current, " files"), true, caller, MessageIcon.OK);
               }
               if (e.Current < e.Maximum) {
                 MetroMessageBox.MetroShow(String.Empty, "Oops! Not all files have been saved, the files are now highlighted, try to save them again", true, caller, MessageIcon.Warning);
               }
             }));
      };

      var saveState = fileSaver.SaveCollection(dirtyData.ToList());
      // A value above 5 queues the saver and shows the progress window; 5 or less starts it
      // directly.
      if (saveState > 5) {
        AppModel.ProgressOperationQueue.Add(fileSaver);
        if (AppModel.ProgressOperationQueue.Count > 0) {
          StartProgressBarInternal(ProgressOperationQueue.ToList());
        }
      } else {
        fileSaver.Start();
      }
    }

    public static void ResetApplication() {
      StopAllWork();
      AppModel.Songs.Clear();
      AppModel.NotFoundMp3.Clear();
      App.StatisticLogger.Reset();
    }

    /// <summary>
    /// WaitOne returns once the token is cancelled, which Cancel has just done. The new source is
    /// given to each searcher, the tags searcher and the cache; any holder of the old token keeps
    /// seeing it cancelled. Clearing the queue makes IsAppWorking false.
    /// </summary>
    public static void StopAllWork() {
      AppModel.MainCancellationTokenSource.Cancel();
      AppModel.MainCancellationTokenSource.Token.WaitHandle.WaitOne();
      AppModel.MainCancellationTokenSource = new CancellationTokenSource();

      foreach (var searcher in AppModel.AvailableCoverSearchers) {
        searcher.CancelTokenSource = AppModel.MainCancellationTokenSource;
      }

      AppModel.TagsSearcher.CancelTokenSource = AppModel.MainCancellationTokenSource;
      AppModel.CoverImageCache.CancelTokenSource = AppModel.MainCancellationTokenSource;
      AppModel.ProgressOperationQueue.Clear();
    }

    public static void ProgressOperationQueue_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
    }

    /// <summary>
    /// The dialog's view model receives the operations, and ShowDialog blocks the caller until the
    /// window closes.
    /// </summary>
    public static void StartProgressBarInternal(List<IProgressOperation> op) {
      var pbar = new Shoozla.View.ProgressBarView();
      ((Shoozla.ViewModel.ProgressBarViewModel)pbar.DataContext).AddWork(op);
      pbar.ShowDialog();
    }

    /// <summary>
    /// Returns true only when the user picks OK; any other result, including a cancel, gives false.
    /// </summary>
    public static Boolean CoverSearcher_NotifyUser(string message, Boolean canCancel) {
      var msgR = MetroMessageBox.MetroShow(String.Empty, message, true, App.MainView, MessageIcon.Question, canCancel);
      if (msgR == MessageBoxResult.OK) {
        return true;
      }
      return false;
    }

    public static void IProgressOperation_SearchStarted(object sender, ProgressOperationEventArgs e) {
    }

    /// <summary>
    /// A completed operation leaves the queue, which lets IsAppWorking turn false once the last one
    /// finishes.
    /// </summary>
    public static void IProgressOperation_SearchCompleted(object sender, ProgressOperationEventArgs e) {
      IProgressOperation op = sender as IProgressOperation;
      if (ProgressOperationQueue.Contains(op)) {
        ProgressOperationQueue.Remove(op);
      }
    }

    /// <summary>
    /// Only selected songs are updated, and only when the cache holds an entry under the absolute
    /// URI of the song's ImageUrl. A null entry leaves the song's cover unchanged.
    /// </summary>
    public static void ApplyFoundCoversToSongs() {
      foreach (var song in Songs.Where(m => m.IsSelected)) {
        if (song.ImageUrl != null && AppModel.CoverImageCache.ContainsCover(song.ImageUrl.AbsoluteUri)) {
          var o = AppModel.CoverImageCache[song.ImageUrl.AbsoluteUri];
          if (o != null) {
            song.Cover = o.Cover;
          }
        }
      }
    }

    public static void ShowCoverPreviewWindow() {
      ResultView w = new ResultView();
      w.ShowDialog();
    }

    public static Boolean IsAppWorking {
      get {
        if (AppModel.ProgressOperationQueue != null && AppModel.ProgressOperationQueue.Count > 0) {
          return true;
        }
        return false;
      }
    }

    public static void LogEntry(String message) {
      Trace.WriteLine(message);
    }

    /// <summary>
    /// Writes nothing unless the application's event source was created.
    /// </summary>
    public static void LogEvent(String message, Boolean isError, Int32 ID) {
      if (App.EventSourceCreated) {
        EventLog.WriteEntry(App.EventSourceName, message, isError ? EventLogEntryType.Error : EventLogEntryType.Information, ID);
      }
    }

    /// <summary>
    /// Downloads the setup in the background. On success the file is started and the application
    /// shuts down. On cancellation or error a warning is shown and logged. Exceptions thrown while
    /// starting the download are logged, and event ID 3 is recorded.
    /// </summary>
    public static void UpdateApplication(Uri setupUrl) {
      try {
        System.Net.WebClient myWebClient = new System.Net.WebClient();

        myWebClient.UseDefaultCredentials = true;
        AppModel.LogEntry("Downloading from: " + setupUrl.AbsoluteUri);
        // Only the name is changed: for example, "tmpA1.tmp" becomes "tmpA1.exe". The download
        // writes to that new path.
        string targetFilename = Path.GetTempFileName().Replace(".tmp", ".exe");

        myWebClient.DownloadFileCompleted +=
              (e, x) =>
              {
                if (!x.Cancelled && x.Error == null) {
                  Process.Start(targetFilename);
                  AppModel.LogEntry("Started: " + targetFilename);
                  Application.Current.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
                } else {
                  Application.Current.Dispatcher.BeginInvoke((Action)(() => { MahApps.Metro.Controls.MetroMessageBox.MetroShow(String.Empty, "Cannot download the file!", true, App.MainView, MessageIcon.Warning); }));
                  AppModel.LogEntry("[ERROR] File not downloaded: " + setupUrl.AbsoluteUri + " - " + x.Error);
                }
              };
        myWebClient.DownloadFileAsync(setupUrl, targetFilename);

        //enable cancel for software update
        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
        {
          MahApps.Metro.Controls.MetroMessageBox.MetroNagShow(
                                    String.Empty,
                                   "Download started! Please wait, Setup will start automatically! Click STOP to cancel the update", "STOP", App.MainView, MessageIcon.Error);

          // This runs after MetroNagShow returns. A download that is still running is cancelled,
          // and the completion handler then takes its Cancelled branch.
          myWebClient.CancelAsync();
        }));
      } catch (System.Exception e) {
        AppModel.LogEntry("[EX] UpdateApplication: " + e.Message);
        LogEvent("Unable to download the setup file: " + setupUrl.AbsoluteUri, true, 3);
      }
    }
  }
}
