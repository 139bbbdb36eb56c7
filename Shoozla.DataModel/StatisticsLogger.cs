/*
 * Holds counters for a cover search run and raises PropertyChanged for a settable counter only
 * when its value actually changes. FoundCovers, SuccessPercentuage and ErrorPercentuage are
 * computed from the stored counters on each read and raise no notification of their own. Reset
 * zeroes TotalFiles, the three found counters and TotalSearchedFiles through their setters, so
 * listeners hear about each of these that was non-zero.
 */
using System.ComponentModel;

namespace Shoozla.DataModel
{
    public class StatisticsLogger : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private int _artistFound;
        private int _songFound;
        private int _albumFound;

        private int _totalFiles;
        private int _totalSearchedFiles;

        private int _fileMatched;



        public StatisticsLogger()
        {
            this.Reset();
        }

        public int ArtistFound
        {
            get { return _artistFound; }
            // Assigning the current value is silent, and only a real change raises the event. The
            // other counters follow the same pattern.
            set
            {
                if (_artistFound != value)
                {
                    _artistFound = value;
                    this.OnPropertyChanged("ArtistFound");
                }
            }
        }
        public int SongFound
        {
            get { return _songFound; }
            set
            {
                if (_songFound != value)
                {
                    _songFound = value;
                    this.OnPropertyChanged("SongFound");
                }
            }
        }
        
        public int AlbumFound
        {
            get { return _albumFound; }
            set
            {
                if (_albumFound != value)
                {
                    _albumFound = value;
                    this.OnPropertyChanged("AlbumFound");
                }
            }
        }
        public int TotalFiles
        {
            get { return _totalFiles; }
            set
            {
                if (_totalFiles != value)
                {
                    _totalFiles = value;
                    this.OnPropertyChanged("TotalFiles");
                }
            }
        }
        public int TotalSearchedFiles
        {
            get { return _totalSearchedFiles; }
            set
            {
                if (_totalSearchedFiles != value)
                {
                    _totalSearchedFiles = value;
                    this.OnPropertyChanged("TotalSearchedFiles");
                }
            }
        }
        /// <summary>
        /// Sum of the three found counters: for example, 2 album, 1 artist and 3 song covers give
        /// 6.
        /// </summary>
        public int FoundCovers
        {
            get { return this.AlbumFound + this.ArtistFound + this.SongFound; }
        }
        public int FileMatched
        {
            get { return _fileMatched; }
            set
            {
                if (_fileMatched != value)
                {
                    _fileMatched = value;
                    this.OnPropertyChanged("FileMatched");
                }
            }
        }
        /// <summary>
        /// The integer division happens before the value becomes a double, so the result is
        /// truncated: 2 matched out of 3 searched gives 200 / 3 = 66. When no files have been
        /// searched it returns 0 instead of dividing by zero.
        /// </summary>
        public double SuccessPercentuage
        {
            get
            {
                if (TotalSearchedFiles == 0)
                    return 0;
                return (FileMatched * 100) / TotalSearchedFiles;
            }
        }
        /// <summary>
        /// The complement of the success rate, so a success rate of 66 gives 34. With nothing
        /// searched it reports 100.
        /// </summary>
        public double ErrorPercentuage
        {
            get { return 100 - SuccessPercentuage; }
        }

        /// <summary>
        /// When no handler is attached, nothing is raised.
        /// </summary>
        private void OnPropertyChanged(string propname)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propname));
        }
        public void Reset()
        {
            this.TotalFiles = 0;
            this.ArtistFound = 0;
            this.AlbumFound = 0;
            this.SongFound = 0;
            this.TotalSearchedFiles = 0;
        }
    }
}
