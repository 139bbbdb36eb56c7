/*
 * Scans a folder tree for mp3 files and, for each, reads its ID3 tag, asks AppModel.CoverSearcher
 * for a cover URL, downloads the image and saves it back into the tag. Each file gets a
 * thread-pool work item and its own ManualResetEvent at a fixed index in _events. StartBatchSearch
 * blocks until every event is set, then logs a summary. The statistic counters are shared across
 * threads and changed only under syncRoot. Nothing runs unless CoverSearcher.Initialize returns
 * true.
 */
namespace Shoozla {
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.IO;
  using System.Net;
  using System.Threading;
  using Shoozla.DataModel;

  class BatchSearch {
    private static Object syncRoot = new Object();

    /// <summary>
    /// When false, files whose tag already has a cover are skipped.
    /// </summary>
    public static Boolean Force = false;

    private static List<ManualResetEvent> _events;

    private static int EventIndex {
      get {
        return _eventIndex;
      }
      set {
        lock (syncRoot) {
          _eventIndex = value;
        }
      }
    }

    private static int _eventIndex = 0;

    public static void StartBatchSearch(DirectoryInfo folder) {
      if (AppModel.CoverSearcher.Initialize()) {
        AppModel.LogEntry("Connecting to the WEB....");
        _events = new List<ManualResetEvent>();
        EventIndex = 0;

        foreach (FileInfo fi in folder.GetFiles("*.mp3", SearchOption.AllDirectories)) {
          AppModel.LogEntry("Read file: " + fi.Name);
          _events.Add(new ManualResetEvent(false));

          // The index is taken as Count - 1 right after Add, so work item n signals _events[n].
          ThreadPool.QueueUserWorkItem(SearchCoverThread, new object[] { fi, _events.Count - 1 });
        }

        AppModel.LogEntry("Wait...");
        WaitForAll(_events.ToArray());

        WorkDone();
      }
    }

    private static void WorkDone() {
      var message = String.Format("Shoozla has finished!\nSummary:\n\tfiles: {0}\n\tcover found: {1} \n\t", App.StatisticLogger.TotalFiles, App.StatisticLogger.FoundCovers);
      AppModel.LogEntry("Done.");
      AppModel.LogEntry(message);
      AppModel.LogEvent(message, false, 2);
    }

    /// <summary>
    /// Waits on the events in list order; WaitOne on an event already set returns at once, so
    /// finishing order does not matter. Returns false for a null array or any exception.
    /// </summary>
    private static Boolean WaitForAll(ManualResetEvent[] events) {
      bool result = false;
      try {
        if (events != null) {
          while (EventIndex < events.Length) {
            events[EventIndex].WaitOne();
            EventIndex++;
          }
          result = true;
        }
      } catch {
        result = false;
      }

      return result;
    }

    private static void SearchCoverThread(object o) {
      object[] param = o as object[];
      var index = (int)param[1];

      // SearchCover catches every exception, so the event below is set even when a file fails.
      SearchCover(param[0] as FileInfo);

      lock (syncRoot) {
        _events[index].Set();
      }
    }

    private static void SearchCover(FileInfo f) {
      try {
        IMP3Processor processor = new IDSharpProcessor();
        var song = processor.ReadID3Tag(f, false);

        // Returns before TotalFiles is counted, so skipped files do not appear in the summary.
        if (song.HasCover && Force == false) {
          return;
        }

        lock (syncRoot) {
          App.StatisticLogger.TotalFiles++;
        }

        var coverThumbURL = AppModel.CoverSearcher.FindSingleCover(song);
        if (coverThumbURL != null) {
          WebRequest req = WebRequest.Create(coverThumbURL);
          using (WebResponse resp = req.GetResponse()) {
            Stream stream = resp.GetResponseStream();

            song.Cover = Image.FromStream(stream);
            Boolean saved = processor.SaveID3Tag(song);
            if (saved) {
              AppModel.LogEntry("[SUCCESS] " + song + "  - Cover Saved");
              lock (syncRoot) {
                App.StatisticLogger.AlbumFound++;
              }
            }
          }
        }
      } catch (System.Exception e) {
        AppModel.LogEntry("[ERROR] ignoring: " + e.Message);
      }
    }
  }
}
