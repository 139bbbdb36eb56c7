/*
 * Identifies a song by uploading the opening part of its file to an online recognition service and
 * reading back artist, title, album and a cover address. FindTagsInternal, which the base class
 * runs for each song in parallel, cuts the sample and calls AnalyzeSample. AnalyzeSample posts the
 * sample and parses the first returned track, and RetrieveAlbumUri fetches that track's profile
 * for its release image. A failure in the lookup yields null, so the song counts as not found and
 * the run goes on.
 */
namespace Shoozla.DataModel
{
    using System;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Net;
    using System.IO;
    using System.Xml.XPath;
    using System.Threading;
    using System.Diagnostics;

    /// <summary>
    /// http://developer.echonest.com/docs/v4/track.html#upload
    /// </summary>
    public class EchonestTagsSearcher : TagsSearcher
    {
        private const string APIKEY = "YOUR_ECHONEST_API_KEY";

        /// <summary>
        /// Amount of Segments to ignore between two producing two following fingerprints.
        /// </summary>
        public int XFactor { get; set; }

        public EchonestTagsSearcher(CancellationTokenSource cancelTokenSource, StatisticsLogger stats) :
            base(cancelTokenSource, stats)
        {
            // With 15, a 4,500,000-byte file sends its first 300,000 bytes; with 0,
            // FindTagsInternal throws DivideByZeroException.
            this.XFactor = 15;
        }

        #region Overrides

        protected override void SetAddInInformation()
        {
            this.AddInName = "Echonest Tags Searcher";
            this.AddInDescription = "Uses Echonest servers to guess the song";
        }

        /// <summary>
        /// Main Search Record Algorithm
        /// </summary>
        /// <param name="unknownSong"></param>
        /// <returns></returns>
        public override bool FindTagsInternal(Mp3File unknownSong)
        {
            bool found = false;
            // The whole file is read into memory, and then only the first Length / XFactor bytes,
            // from the start of the file, are kept.
            byte[] readSample = File.ReadAllBytes(unknownSong.FileName.FullName);

            byte[] mp3Sample = new byte[readSample.Length / this.XFactor];

            for (int i = 0; i < readSample.Length / this.XFactor; i++)
                mp3Sample[i] = readSample[i];

            // Drops the full-file buffer before the network call, so it is not held during the
            // upload wait.
            readSample = null;

            // A non-null result means the service recognised the track; only then is it passed to
            // Mp3File.CloneMp3 with the song by reference and the song counted as found.
            Mp3File info = this.AnalyzeSample(mp3Sample);
            if (info != null)
            {
                Mp3File.CloneMp3(info, ref unknownSong);
                found = true;
            }

            // Clear memory
            mp3Sample = null;

            return found;
        }

        #endregion Overrides
        
        #region Private Routines

        /// <summary>
        /// Posts the raw bytes with wait=true, so the reply already holds the analysis. It loads
        /// the XML with DTDs ignored and no resolver and reads only the first track. A missing
        /// artist, title, release or id child throws on .Value. Any exception, including those
        /// RetrieveAlbumUri lets through, is logged and turns the result into null.
        /// </summary>
        private Mp3File AnalyzeSample(byte[] mp3sample)
        {
            Mp3File info = null;
            try
            {
                // Plain web client download process code.
                WebClient wc = new WebClient();
                string URI = "http://developer.echonest.com/api/v4/track/upload" +
                                "?api_key=" + EchonestTagsSearcher.APIKEY + "&wait=true" +
                                "&bucket=audio_summary&filetype=mp3&format=xml";

                wc.BaseAddress = URI;
                wc.Headers.Add("Content-Type", "application/octet-stream");

                byte[] blob = wc.UploadData(URI, "POST", mp3sample);
                using (MemoryStream memStream = new MemoryStream(blob, false))
                {
                    XDocument xmldoc = XDocument.Load(XmlReader.Create(memStream,
                        new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
                    XPathNavigator navigator = xmldoc.CreateNavigator();
                    XPathNodeIterator nodeIterator = navigator.Select("//track");

                    while (nodeIterator.MoveNext())
                    {
                        info = new Mp3File();
                        info.Artist = nodeIterator.Current.SelectSingleNode("artist").Value;
                        info.Title = nodeIterator.Current.SelectSingleNode("title").Value;
                        info.AlbumName = nodeIterator.Current.SelectSingleNode("release").Value;
                        Uri imageUrl = this.RetrieveAlbumUri(nodeIterator.Current.SelectSingleNode("id").Value);
                        // Without a cover address the tags read so far are still returned with
                        // ImageUrl unset, so the song still counts as found.
                        if (imageUrl == null)
                            break;
                        info.ImageUrl = imageUrl;
                        break; // only one song/track
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("[ERROR] EchoNestClient: AnalyzeSample: {0}", ex.Message));
                info = null;
            }
            return info;
        }

        /// <summary>
        /// Requests the profile for trackID and returns the release_image of the first track. Only
        /// WebException is caught here; a malformed reply or an invalid address throws on to
        /// AnalyzeSample, which catches it.
        /// </summary>
        private Uri RetrieveAlbumUri(string trackID)
        {
            try
            {
                // Plain web client download process code.
                WebClient wc = new WebClient();
                string URI = "http://developer.echonest.com/api/v4/track/profile" +
                                "?api_key=" + EchonestTagsSearcher.APIKEY + "&id=" + trackID +
                                "&bucket=audio_summary&format=xml";

                wc.Headers.Add("Content-Type", "multipart/form-data");
                byte[] blob = wc.DownloadData(URI);
                using (MemoryStream memStream = new MemoryStream(blob, false))
                {
                    XDocument xmldoc = XDocument.Load(XmlReader.Create(memStream,
                        new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
                    XPathNavigator navigator = xmldoc.CreateNavigator();
                    XPathNodeIterator nodeIterator = navigator.Select("//track");

                    while (nodeIterator.MoveNext())
                    {
                        XPathNavigator node = nodeIterator.Current.SelectSingleNode("release_image");
                        // A first track without release_image ends the loop, and the method
                        // returns null.
                        if (node == null)
                            break;
                        string albumURI = node.Value;
                        if (albumURI != null)
                            return new Uri(albumURI);
                    }
                }
            }
            catch (WebException ex)
            {
                Trace.WriteLine(string.Format("[ERROR] EchoNestClient: RetrieveAlbumUri: {0}", ex.Message));
            }

            return null;
        }

        #endregion Private Routines
    }
}
