namespace Shoozla.DataModel
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    using Shoozla.DataModel.Helper;

    /// <summary>
    /// Class for scanning a folder for MP3 files. Does the searching, reading and processing for the user.
    /// </summary>
    public class FolderScanner : IProgressOperation
    {
        #region Progress Operation Implementation; Events
        /// <summary>
        /// Occurs when the progress has changed.
        /// </summary>
        public event EventHandler<ProgressOperationEventArgs> ProgressChanged;

        /// <summary>
        /// Occurs when the operation has completed.
        /// </summary>
        public event EventHandler<ProgressOperationEventArgs> Completed;

        /// <summary>
        /// Occurs when the progress has started and an operation method object has been created.
        /// </summary>
        public event EventHandler<ProgressOperationEventArgs> Started;
        #endregion

        #region Progress Operation Implementation; Properties

        /// <summary>
        /// Cancellation Token to cancel the operation asyncro.
        /// </summary>
        private CancellationTokenSource _cancelToken;

        /// <summary>
        /// Gets or sets the minimum of the progress indicator.
        /// </summary>
        /// <value>The minimum of the progress indicator.</value>
        public int Minimum
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the maximum of the progress indicator.
        /// </summary>
        /// <value>The maximum of the progress indicator.</value>
        public int Maximum
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the current.
        /// </summary>
        /// <value>The current.</value>
        public int Current
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Gets the folder which is scanned for MP3 files.
        /// </summary>
        public DirectoryInfo Folder
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the MP3 file list of all found files.
        /// </summary>
        public List<Mp3File> Mp3FileInFolder
        {
            get;
            private set;
        }

        /// <summary>
        /// The MP3 processor which is used for reading the ID3 tag headers.
        /// </summary>
        private IMP3Processor _mp3Processor;

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderScanner" /> class.
        /// </summary>
        /// <param name="cancelToken">The cancel token.</param>
        /// <param name="mp3Processor">The MP3 processor which is used for reading the ID3 tag headers.</param>
        public FolderScanner(CancellationTokenSource cancelToken, IMP3Processor mp3Processor)
        {
            this._cancelToken = cancelToken;
            this._mp3Processor = mp3Processor;
            this.Mp3FileInFolder = new List<Mp3File>();
        }

        /// <summary>
        /// Cancels the asynchronous operation.
        /// </summary>
        public void CancelAsync()
        {
            this._cancelToken.Cancel();
        }

        /// <summary>
        /// Adds the folder to scanner. Using this function the scanner is able to know which folder it should scan for MP3 files.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <returns>
        /// The number of Mp3 files in the folder.
        /// </returns>
        public int AddFolderToScanner(DirectoryInfo folder)
        {
            this.Folder = folder;
            this.Description = @"Searching Mp3 files in " + folder.Name;
            this.Mp3FileInFolder.Clear();
            this.Maximum = this.Folder.GetFiles("*.mp3",
                                                  SearchOption.TopDirectoryOnly).Count();
            return this.Maximum;
        }

        /// <summary>
        /// Starts this instance. Searches the configured folder for MP3 files and parses the MP3 headers. Using Event Handlers the progress of the opreation can be
        /// tracked and shown in the UI.
        /// </summary>
        public void Start()
        {
            Task.Factory.StartNew(
                () =>
                    {
                        try
                        {                            
                            if (this.Folder != null)
                            {
                                FileInfo[] infos = this.Folder.GetFiles("*.mp3",
                                                                     SearchOption.TopDirectoryOnly);

                                if (infos.Count() == 0)
                                {
                                    return;
                                }
                                
                                this.Maximum = infos.Count();
                                this.Minimum = 0;
                                this.Current = 0;

                                if (this.Started != null)
                                {
                                    foreach (var item in this.Started.GetInvocationList())
                                    {
                                        item.DynamicInvoke(null, new ProgressOperationEventArgs(0, this.Maximum, Description));
                                    }
                                }

                                ParallelOptions parallelOptions = new ParallelOptions();
                                parallelOptions.CancellationToken = this._cancelToken.Token;
                                parallelOptions.MaxDegreeOfParallelism = ThreadHelper.CalculateTreads(
                                    infos.Count(), ThreadingFactorEnum.Maximum);

                                Parallel.ForEach(infos, parallelOptions, (f) => this.ReadFile(f));                                    
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            Trace.WriteLine("[INFO] FolderScanner: Operation stopped");
                        }
                        catch (UnauthorizedAccessException exc)
                        {
                            Trace.WriteLine("[ERROR] OpenFolderInternal: " + exc.Message);
                            throw exc;
                        }
                        catch (Exception exc1)
                        {
                            Trace.WriteLine("[ERROR] OpenFolderInternal: " + exc1.Message);
                        }
                        finally
                        {
                            this.RaiseCompleted();
                        }
                    });
        }

        /// <summary>
        /// Raises the completed.
        /// </summary>
        private void RaiseCompleted()
        {
            if (this.Completed != null)
            {
                foreach (var item in this.Completed.GetInvocationList())
                {
                    item.DynamicInvoke(this, new ProgressOperationEventArgs(this.Mp3FileInFolder.Count, this.Maximum, this.Description));
                }
            }
        }

        /// <summary>
        /// Reads the file's tag and, when it has one, adds the song to the list.
        /// </summary>
        /// <param name="fi">The fi.</param>
        private void ReadFile(FileInfo fi)
        { 
            Mp3File mp3 = this._mp3Processor.ReadID3Tag(fi, false);
            if (mp3 != null)
            {
                lock (this.Mp3FileInFolder)
                {
                    this.Mp3FileInFolder.Add(mp3);
                    this.Current += 1;
                }

                if (this.ProgressChanged != null)
                {
                    foreach (var item in this.ProgressChanged.GetInvocationList())
                    {
                        item.DynamicInvoke(this, new ProgressOperationEventArgs(this.Mp3FileInFolder.Count, this.Maximum, this.Description));
                    }
                }
            }
        }
    }
}
