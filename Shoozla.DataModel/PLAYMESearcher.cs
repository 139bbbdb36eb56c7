/*
 * Looks up cover image addresses for albums, songs and artists by building query URLs for the
 * catalogue service, loading each XML reply into an XPath document and scanning its nodes for a
 * name match. An album or song search first turns the artist name into a numeric code through an
 * artist search, and then lists that artist's albums or searches that artist's tracks. Each lookup
 * returns the first matching entry's image address as an absolute Uri. It returns null when nothing
 * matches or when any step throws, after writing the error to Trace.
 */
using Shoozla.DataModel.Helper;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace Shoozla.DataModel
{
	/// <summary>
	/// Cover Searcher that uses PLAY.ME 
	/// http://www.playme.com/dev/api/public
	/// http://api.playme.com/track.getTopByPeriod?periodId=0&country=us&uname=myuser&start=0&step=30&apikey=YOUR_PLAYME_API_KEY
	/// </summary>
	public class PLAYMESearcher : CoverSearcher
	{
		/// <summary>
		/// Appended as the apikey parameter to every request URL; settable after construction.
		/// </summary>
		public string APPKEY { get; set; }

		public PLAYMESearcher(ICoverStorage cache, System.Threading.CancellationTokenSource token, StatisticsLogger stats)
            : base(cache, token, stats)
        {
			APPKEY = "YOUR_PLAYME_API_KEY";
        }

        public PLAYMESearcher()
        {
			APPKEY = "YOUR_PLAYME_API_KEY";
        }

		public override bool Initialize()
		{
			return true;
		}

		protected override void SetAddInInformation()
		{
			AddInName = "PLAY.ME";
			AddInDescription = "It uses the playme.com websiste, no account needed";
		}

		public override System.Drawing.Image GetIcon()
		{
			return global::Shoozla.DataModel.Properties.Resources.logo;
		}

		private static XPathDocument LoadDocument(string url)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			// Without this, the default setting, Prohibit, makes the reader throw on a reply that
			// carries a DOCTYPE declaration.
			settings.DtdProcessing = DtdProcessing.Ignore;
			// XPathDocument reads the whole stream while it is built, so the returned document
			// stays usable after the reader is disposed.
			using (XmlReader reader = XmlReader.Create(url, settings))
			{
				return new XPathDocument(reader);
			}
		}

		public override Uri FindByAlbumNameInternal(string artist, string albumName)
		{
			if (string.IsNullOrEmpty(artist) || string.IsNullOrEmpty(albumName))
				return null;

			try 
			{
				// A result of -1 does not stop the search; the album request is still sent with
				// that code.
				int artistCode = FindArtistCode(artist);

				string url = "http://api.playme.com/artist.getAlbums?artistCode=" + artistCode + 
					"&" + StringHelper.PrepareStringForWeb(albumName) + "&step=50&country=us&apikey=" + APPKEY;

				XPathDocument doc = LoadDocument(url);
				XPathNavigator nav = doc.CreateNavigator();
				XPathNodeIterator iter = nav.Select("//album");

				while(iter.MoveNext()) 
				{
					string res = iter.Current.SelectSingleNode("name").Value;
					// Case-insensitive substring match: "Abbey Road" matches a reply name "Abbey
					// Road (Remastered)". Albums are checked in reply order; the first match with
					// a non-empty img_256 wins, and a match with no images/img_256 node is passed over.
					if (res.ToLowerInvariant().Contains(albumName.ToLowerInvariant()))
					{
						XPathNavigator nav2 = iter.Current.SelectSingleNode("images/img_256");
						string uri = nav2 == null ? null : nav2.Value;
						if (!string.IsNullOrEmpty(uri))
						{
							return new Uri(uri, UriKind.Absolute);
						}
					}
				}

				return null;
			}
			catch(Exception e)
			{
				Trace.WriteLine(string.Format("[ERROR] PlayMeSearcher: FindByAlbumName: {0} - {1} ", albumName, e.Message));
				return null;
			}
		}

		public override Uri FindBySongTitleInternal(string artist, string title)
		{
			try 
			{
				string url = "http://api.playme.com/track.searchByName?artistcode=" + FindArtistCode(artist) +
					"&query=" + StringHelper.PrepareStringForWeb(title) + "&country=us&step=50&apikey=" + APPKEY;

				XPathDocument doc = LoadDocument(url);
				XPathNavigator nav = doc.CreateNavigator();
				XPathNodeIterator iter = nav.Select("//track");

				while (iter.MoveNext())
				{
					string res = iter.Current.SelectSingleNode("name").Value;
					// Prefix match, also case-insensitive: title "Help" accepts both "Help!" and
					// "Helpless", so reply order decides which one is returned.
					if (res.ToLowerInvariant().StartsWith(title.ToLowerInvariant()))
					{
						XPathNavigator nav2 = iter.Current.SelectSingleNode("images/img_256");
						string uri = nav2 == null ? null : nav2.Value;
						if (!string.IsNullOrEmpty(uri))
						{
							return new Uri(uri, UriKind.Absolute);
						}
					}
				}

				return null;
			}
			catch (Exception e)
			{
				Trace.WriteLine(string.Format("[ERROR] PlayMeSearcher: FindBySongTitle: {0} - {1}", title, e.Message));
				return null;
			}
		}

        public override Uri FindArtistInternal(string artist)
        {
			try
			{
				string url = "http://api.playme.com/artist.searchByName?query=" +
					StringHelper.PrepareStringForWeb(artist) + "&country=us&apikey=" + APPKEY;

				XPathDocument doc = LoadDocument(url);
				XPathNavigator nav = doc.CreateNavigator();
				XPathNodeIterator iter = nav.Select("//artist");

				while (iter.MoveNext())
				{
					string res = iter.Current.SelectSingleNode("name").Value;
					// Artists need an exact case-insensitive name match, and the image comes from
					// images/big rather than img_256.
					if (res.ToLowerInvariant() == artist.ToLowerInvariant())
					{
						XPathNavigator nav2 = iter.Current.SelectSingleNode("images/big");
						string uri = nav2 == null ? null : nav2.Value;
						if (!string.IsNullOrEmpty(uri))
						{
							return new Uri(uri, UriKind.Absolute);
						}
					}
				}

				return null;
			}
			catch (Exception e)
			{
				Trace.WriteLine(string.Format("[ERROR] PlayMeSearcher: FindArtist: {0} - {1}", artist, e.Message));
				return null;
			}
        }

		private int FindArtistCode(string artist)
		{
			try
			{
				string url = "http://api.playme.com/artist.searchByName?query=" +
					StringHelper.PrepareStringForWeb(artist) + "&country=us&apikey=" + APPKEY;

				XPathDocument doc = LoadDocument(url);
				XPathNavigator nav = doc.CreateNavigator();
				XPathNodeIterator iter = nav.Select("//artist");

				while (iter.MoveNext())
				{
					string res = iter.Current.SelectSingleNode("name").Value;
					if (res.ToLowerInvariant() == artist.ToLowerInvariant())
					{
						XPathNavigator nav2 = iter.Current.SelectSingleNode("artistCode");
						string code = nav2.Value;
						// A non-numeric code makes int.Parse throw, which the catch turns into -1.
						return int.Parse(code);
					}
				}

				return -1;
			}
			catch (Exception e)
			{
				Trace.WriteLine(string.Format("[ERROR] PlayMeSearcher: FindArtistCode: {0} - {1}", artist, e.Message));
				return -1;
			}
		}
	}
}
