/*
 * Backs a one-song tag editor dialog: assigning Song keeps the passed-in object as _originalSong
 * and makes all edits on a separate working copy in _song. A MediaElement built in the constructor
 * previews the file, and _isPlaying decides which of the play and stop commands is enabled. Saving
 * writes the working copy through AppModel.Mp3Processor and, on success, copies it back into the
 * original, marks that clean and closes the dialog. A cover comes either from a local image file
 * or from a URL returned by AppModel.CoverSearcher, downloaded on a task that the UI thread waits
 * for.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Shoozla.DataModel;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Net;

namespace Shoozla.ViewModel
{
    public class ID3TagEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Changed only by the play and stop commands; their can-execute checks read it so that at
        /// most one of the two is enabled at a time.
        /// </summary>
        private bool _isPlaying;
        public MediaElement Media { get; set; }

        /// <summary>
        /// The caller's object; it is left untouched until a successful save copies the working
        /// copy back into it.
        /// </summary>
        private Mp3File _originalSong;
        public Mp3File Song
        {
            get
            {
                return _song;
            }
            set
            {
                if (_song != value)
                {
                    // store the original song
                    _originalSong = value;

                    // When the file is flagged as having a cover that is not loaded in memory, the
                    // working copy is re-read from the file on disk (second argument true) instead
                    // of being cloned.
                    if (_originalSong.HasCover && _originalSong.Cover == null)
                    {
						_song = AppModel.Mp3Processor.ReadID3Tag(_originalSong.FileName, true);
                    }
                    else
                    {
                        // Otherwise the working copy is a fresh Mp3File filled by CloneMp3, so
                        // edits do not reach the original before saving.
                        _song = new Mp3File();
                        Mp3File.CloneMp3(_originalSong, ref _song);
                    }

                    // Manual behaviour means nothing plays until the play command calls Play; the
                    // position goes back to the start for each newly assigned song.
                    Media.LoadedBehavior = MediaState.Manual;
                    Media.Source = new Uri(_originalSong.FileName.FullName);
                    Media.Position = TimeSpan.Zero;
                    OnPropertyChanged("Song");
                }
            }
        }
        private Mp3File _song;


        public ID3TagEditorViewModel(Window view, Window owner)
            : base(view, owner)
        {
            // Created here because the Song setter sets its source, so it has to exist before any
            // song is assigned.
            Media = new MediaElement();
            Media.LoadedBehavior = MediaState.Manual;
            _isPlaying = false;
        }


        RelayCommand _CmdCancel;
        public RelayCommand CmdCancel
        {
            get
            {
                if (_CmdCancel == null)
                {
                    _CmdCancel = new RelayCommand(param => { OnRequestClose(); }, o => true);
                }
                return _CmdCancel;
            }
        }

        RelayCommand _CmdFileCover;
        public RelayCommand CmdFileCover
        {
            get
            {
                if (_CmdFileCover == null)
                {
                    _CmdFileCover = new RelayCommand(param => { DoCmdFileCover(); }, o => true);
                }
                return _CmdFileCover;
            }
        }

        RelayCommand _CmdPlaySong;
        public RelayCommand CmdPlaySong
        {
            get
            {
                if (_CmdPlaySong == null)
                {
                    // Play is enabled only when no background work is running, nothing is playing
                    // and a song is loaded; stop below needs the same except that something is
                    // playing.
                    _CmdPlaySong = new RelayCommand(param => { DoCmdPlaySong(); }, o => { if (!AppModel.IsAppWorking && _isPlaying == false && Song != null) return true; else return false; });
                }

                return _CmdPlaySong;
            }
        }

        RelayCommand _CmdStopSong;
        public RelayCommand CmdStopSong
        {
            get
            {
                if (_CmdStopSong == null)
                {
                    _CmdStopSong = new RelayCommand(param => { DoCmdStopSong(); }, o => { if (!AppModel.IsAppWorking && _isPlaying == true && Song != null) return true; else return false; });
                }
                return _CmdStopSong;
            }
        }

        RelayCommand _CmdSaveSong;
        public RelayCommand CmdSaveSong
        {
            get
            {
                if (_CmdSaveSong == null)
                {
                    _CmdSaveSong = new RelayCommand(param => { DoCmdSaveSong(); }, o => { if (!AppModel.IsAppWorking && Song != null) return true; else return false; });
                }
                return _CmdSaveSong;
            }
        }

        RelayCommand _CmdSearchSingleCover;
        public RelayCommand CmdSearchSingleCover
        {
            get
            {
                if (_CmdSearchSingleCover == null)
                {
                    _CmdSearchSingleCover = new RelayCommand(param => { DoCmdSearchSingleCover(); }, o => { if (!AppModel.IsAppWorking && Song != null) return true; else return false; });
                }
                return _CmdSearchSingleCover;
            }
        }


        public void DoCmdFileCover()
        {
            System.Windows.Forms.OpenFileDialog of = new System.Windows.Forms.OpenFileDialog();
            of.Filter = "Image Files|*.jpg;*.bmp;*.png;*.gif";

            if (of.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen image replaces the cover of the working copy only.
                Song.Cover = System.Drawing.Image.FromFile(of.FileName);
            }
        }


        public void DoCmdPlaySong()
        {
            Media.Play();
            _isPlaying = true;
        }

        public void DoCmdStopSong()
        {
            Media.Stop();
            _isPlaying = false;
        }

        public void DoCmdSaveSong()
        {
            try
            {
                // save the changes
                bool result = AppModel.Mp3Processor.SaveID3Tag(Song);

                // On success the saved working copy is copied into _originalSong, which is then
                // marked as matching the file before the dialog closes.
                if (result)
                {
                    // clone the Mp3
                    Mp3File.CloneMp3(Song, ref _originalSong);

                    // set the cloned song as clean
                    _originalSong.Dirty = false;

                    AppModel.LogEntry("[SUCCESS] " + Song.ToString());

                    OnRequestClose();
                }
                else
                {
                    // A false result without an exception keeps the dialog open so the edits are
                    // not lost.
                    MahApps.Metro.Controls.MetroMessageBox.MetroShow("", "File not saved", true, App.MainView, MahApps.Metro.Controls.MessageIcon.Error, false);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and shown, and the dialog also stays open.
                AppModel.LogEntry("[ERROR] ID3TagEditorViewModel: " + e.Message);
                MahApps.Metro.Controls.MetroMessageBox.MetroShow("", "File not saved: " + e.Message, true, App.MainView, MahApps.Metro.Controls.MessageIcon.Error, false);
            }
        }


        public void DoCmdSearchSingleCover()
        {
            // A null URL means the searcher found nothing, which leads to the warning in the else
            // branch.
            Uri imageUrl = AppModel.CoverSearcher.FindSingleCover(Song);
            
			if (imageUrl != null)
            {
                try
                {
                    // The download runs on a worker task while Wait blocks the UI thread until it
                    // ends; a failure inside the task surfaces wrapped, which is why the handler
                    // reports GetBaseException's message.
                    Task.Factory.StartNew(()=>
                    {
                        WebRequest request = WebRequest.Create(imageUrl);

                        System.Drawing.Image cover;
                        using (WebResponse response = request.GetResponse())
                        {
                            // the cover keeps reading its stream: a copy outlives the response
                            var responseStream = new MemoryStream();
                            response.GetResponseStream().CopyTo(responseStream);
                            responseStream.Position = 0;
                            cover = System.Drawing.Image.FromStream(responseStream);
                        }

                        // These are set only after the image decoded, so a failed download leaves
                        // the song's URL and cover unchanged.
                        Song.ImageUrl = imageUrl;
                        Song.Cover = cover;
                    }).Wait();

                    MahApps.Metro.Controls.MetroMessageBox.MetroShow("", "Artwork found", true, App.MainView, MahApps.Metro.Controls.MessageIcon.Information, false);
                }
                catch(Exception e)
                {
                    MessageBox.Show("Cover not found! cannot download the cover, error: " + e.GetBaseException().Message, "Shoozla", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
				MahApps.Metro.Controls.MetroMessageBox.MetroShow(string.Empty, "Cover not found! Clean the artist and check the album name", true, App.MainView, MahApps.Metro.Controls.MessageIcon.Warning, false);
            }
        }
    }
}
