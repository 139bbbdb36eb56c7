using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Documents;
using System.Diagnostics;
using System.Reflection;


using Application = System.Windows.Application;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Threading;
using MahApps.Metro.Controls;
using Shoozla.Helpers;
using Shoozla.DataModel;
using Shoozla.DataModel.Helper;
using Shoozla.StatisticsService;



namespace Shoozla
{
	public partial class App : Application
	{		
		/// <summary>Indicates whether shoozla was started by windows or by the user.</summary>
		public enum StartingMode { Visual, Background };
		
		/// <summary>Holds information about usage statistics (add-ins and functions uses)</summary>
		public static StatisticsLogger StatisticLogger;

		public static string LogFileName = System.IO.Path.GetTempPath() + "shoozla-log.txt";
		public static string EventSourceName = "Shoozla";
		public static bool EventSourceCreated = false;

		// listener that receive debug output ( AppModel.LogEntry )
		public static Shoozla.DataModel.Helper.TxtTraceListener Tracer;

		public static FolderListView FolderView = null;
		public static MainView MainView = null;

		protected override void OnExit(ExitEventArgs e)
		{
			base.OnExit(e);
		}
		
		protected override void OnStartup(StartupEventArgs e)
		{
            // check for updates
            Task.Factory.StartNew(() => {
                try
                {
                    App.StartingMode mode = CheckStartingMode();
                    // shoozla webservice call service method
                    UsageStatisticsClient statClient = new UsageStatisticsClient();
                    statClient.SoftwareStarted((mode == App.StartingMode.Visual ? "Visual" : "Background"));

                    Version appVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                    //compare the version based on the information returned by the service
                    Version onlineVer = new Version(statClient.GetLastVersion());

                    AppModel.LogEntry("Current version: " + appVer + " - Online version: " + onlineVer);
                    //compare the versions
                    if (onlineVer > appVer)
                    {
                        AppModel.LogEntry("Update required!");
                        //ask user to update
                        App.Current.Dispatcher.BeginInvoke((System.Action)delegate
                        {
                            MessageBoxResult result = MetroMessageBox.MetroShow(
                                                                                String.Empty,
                                                                                "Good news! A new version of Shoozla is available, do you want to install it?",
                                                                                true,
                                                                                App.MainView,
                                                                                MessageIcon.Question,
                                                                                true);
                            if (result == MessageBoxResult.OK)
                            {
                                AppModel.UpdateApplication(statClient.GetLastVersionURI());
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    AppModel.LogEntry("Web service error: " + ex.Message);
                }
            });
                      
            base.OnStartup(e);
                        
			AppModel.Songs = new ObservableCollection<Mp3File>();

            // init the cancellation token source
            AppModel.MainCancellationTokenSource = new CancellationTokenSource();

            // init the queue used for all the operation that does do asynchronously
            AppModel.ProgressOperationQueue = new ObservableCollection<IProgressOperation>();
            AppModel.ProgressOperationQueue.CollectionChanged += AppModel.ProgressOperationQueue_CollectionChanged;

            // init the list of folder currently selected by the user
            AppModel.FoldersSelected = new List<DirectoryInfo>();

            // listener that receive debug output ( AppModel.LogEntry )
            Tracer = new TxtTraceListener(LogFileName);
            
            StatisticLogger = new StatisticsLogger();

			// init the mp3 processor
			AppModel.Mp3Processor = new IDSharpProcessor();

			// create cover storage - all search engines access it
			AppModel.CoverImageCache = new InternetCoverStorage(AppModel.MainCancellationTokenSource);

			// search engine for the tags - every search use the same engine
			AppModel.TagsSearcher = new EchonestTagsSearcher(AppModel.MainCancellationTokenSource, StatisticLogger);
                        
            // listen to the search event
            AppModel.TagsSearcher.Completed += AppModel.IProgressOperation_SearchCompleted;
            AppModel.TagsSearcher.Started += AppModel.IProgressOperation_SearchStarted;
            
			FindCoverSearchersAddIn();

			AppModel.LogEntry(DateTime.Now.ToLocalTime() + " | Shoozla started");
			try
			{
				// with no add-in, FindCoverSearchersAddIn has told the user and shut down: neither mode starts
				switch (CheckStartingMode())
				{
					case StartingMode.Visual when AppModel.CoverSearcher != null:
						StartUI();
						break;

					case StartingMode.Background when AppModel.CoverSearcher != null:
						StartBackground();
						break;
						
				}
			}
			catch (Exception ex)
			{
				AppModel.LogEntry("[EX] Unhandled Exception: " + ex.Message);
				AppModel.LogEntry(ex.StackTrace);
				if (ex.InnerException != null)
				{
					AppModel.LogEntry("[EX] Unhandled Inner Exception: " + ex.InnerException.Message);
					AppModel.LogEntry(ex.InnerException.StackTrace);
				}
			}

            // flush the log file
            Tracer.Flush();
            Tracer.Close();

            this.Shutdown();
		}

		
		
		private void FindCoverSearchersAddIn()
		{
			AppModel.AvailableCoverSearchers = new List<CoverSearcher>();
			try
			{
				string execPath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);				
				string[] assemblyList = Directory.GetFiles(execPath, "*.dll");                                         
				
				List<Type> coverSearcherClasses = new List<Type>();              
				foreach (var filePath in assemblyList)
				{
                    // a dll that does not load (a native one, say) is passed over
                    try
                    {
                        Assembly devAssembly = Assembly.LoadFrom(filePath);
                        foreach (Type t in devAssembly.GetExportedTypes())
                        {
                            if (t.IsClass &&
                                typeof(Shoozla.DataModel.CoverSearcher).IsAssignableFrom(t) && !t.IsAbstract)
                            {                            
                                coverSearcherClasses.Add(t);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        AppModel.LogEntry("[EX] Not an add-in: " + filePath + " - " + ex.Message);
                    }
				}
                foreach (var c in coverSearcherClasses)
				{
					CoverSearcher searcher = (CoverSearcher)Activator.CreateInstance(c,AppModel.CoverImageCache, AppModel.MainCancellationTokenSource, StatisticLogger);
					AppModel.AvailableCoverSearchers.Add(searcher);
					
                    searcher.Completed += AppModel.IProgressOperation_SearchCompleted;
                    searcher.Started += AppModel.IProgressOperation_SearchStarted;
                                       
                    searcher.NotifyUser += new CoverSearcher.UserInteraction(AppModel.CoverSearcher_NotifyUser);
					                                        
                    AppModel.LogEntry("Search add-in found: " + searcher.AddInName);                    
				}

				if (AppModel.AvailableCoverSearchers.Count > 0)
				{
					AppModel.CoverSearcher = AppModel.AvailableCoverSearchers[0];
				}
				else
				{
					throw new Exception("[ERROR] No search add-ins");					
				}
			}
			catch (Exception ex)
			{
				AppModel.LogEntry("[EX] No search add-in, closing the application");
				AppModel.LogEntry("[EX] " + ex.Message);
				MetroMessageBox.MetroShow(
                                          String.Empty, 
                                          "Shoozla cannot start because it didn't find any available add-in, please reinstall the application", 
                                          true, 										   
                                          App.MainView,
                                          MessageIcon.Error,
									      false);
				this.Shutdown();
			}			
		}

		/*
		 *  <summary>
		 *	Determines the application's startup mode
		 *	<para>If the command line contains no parameters, Standard Mode is returned.
		 *	If the command line is not empty, it's assumned to contain commands for do a search on all the mp3 files 
		 *  in a specified folder and all its subfolder. Background Mode is returned in this case</para>
		 *	</summary>
		*/
		public static StartingMode CheckStartingMode()
		{
			string[] args = System.Environment.GetCommandLineArgs();
			if (args.Length <= 1)
			{
				return StartingMode.Visual;
			}
			else
			{
				return StartingMode.Background;
			}
		}
		/*
		 *   <summary>
		 *   Prepares and starts the User Interface
		 *   </summary>
		 *     
		*/
		public static void StartUI()
		{	
			// build the treeview 
			FolderView = new FolderListView();
            // create main application window
	        MainView = new MainView();
			AppModel.Songs = new ObservableCollection<Mp3File>();            
			
			try
			{
                AppModel.LogEntry("MAIN UI thread:" + System.Threading.Thread.CurrentThread.ManagedThreadId);
                App.MainView.ShowDialog();
			}
			catch (Exception ex)
			{
				AppModel.LogEntry("[ERROR]: App: Generic Error: " + ex.Message);
                MetroMessageBox.MetroShow(
                                          String.Empty,                                           
                                          "An exception occured, chek the log file for more info",
                                          true,
                                          App.MainView,
                                          MessageIcon.Error,
									      false);
				throw;
			}
		}
		/*
		 *   <summary>
		 *   Retrieve the mp3files contained in folderPath. Starts a search for each file retrieved.
		 *   cmdLine contains all the command-line parameters specified
		 *   </summary>
		 *     
		*/
		public static void StartBackground()
		{			
			// verify command line

            string[] cmdLine = System.Environment.GetCommandLineArgs();

            bool showUsage = false;
            if (!System.IO.Directory.Exists(cmdLine[1]))
			{
                AppModel.LogEntry(string.Format("Command-line arg, Folder: \"{0}\" not found.",cmdLine[1]));
                showUsage = true;
            }

            if (cmdLine.Length > 2)
            {
                // accetto un solo argomento
                if (!cmdLine[2].Equals("-force", StringComparison.InvariantCultureIgnoreCase))
                {
                    showUsage = true;
                }
                else
                {
                    // if the -force switch is specified, search for cover even if the file has already one cover embebbed
                    BatchSearch.Force = true;
                }
            }

            if (showUsage)
            {
                ShowUsage();
                return;
            }
			
			DirectoryInfo folderPath = new DirectoryInfo(cmdLine[1]);

			if (folderPath == null)
				return;

            try
            {
                // log the event
                // Create the source, if it does not already exist.
                if (!EventLog.SourceExists(EventSourceName))
                {                    
                    EventLog.CreateEventSource(EventSourceName, "Application");
                    EventSourceCreated = true;
                }
                AppModel.LogEvent("Shoozla started on " + folderPath.FullName, false, 1);
            }
            catch (InvalidOperationException sourceEx)
            {
                AppModel.LogEntry("[ERROR] StartBackground: Cannot create event source: " + sourceEx.Message);
            }
            catch (Exception ex)
            {
                AppModel.LogEntry("[ERROR] StartBackground: " + ex.Message);                
            }
            finally
            {
                BatchSearch.StartBatchSearch(folderPath);
            }
		}

		private static void ShowUsage()
		{
			AppModel.LogEntry("usage: shoozla Folder_path [-force]");

			AppModel.LogEntry("Options");
			AppModel.LogEntry("\tforce\t\tsearch for cover even if the file has already one");
		}
	}
}
