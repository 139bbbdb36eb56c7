/*
 * Stand-in for the Last.fm client library, which no package registry serves. It holds only what
 * LASTFMService and LASTFMSearcher call. Each request makes a real HTTP GET to the Last.fm 2.0 web
 * service with its method name, its parameters and the api key (signed with the secret where the
 * service asks for it) and parses the XML reply. The sign-in step, where the user grants access in
 * a browser, is a plain stand-in: it only writes the grant address to Trace and opens nothing.
 */
namespace LastFmLib
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>A 32 digit hexadecimal MD5 value: a key, a secret, a token or a session key.</summary>
    public class MD5Hash
    {
        /// <param name="value">the hash itself, or the text to hash</param>
        /// <param name="isHash">true when value is already the hash, false to compute it</param>
        public MD5Hash(string value, bool isHash)
        {
            this.Value = isHash ? value : Compute(value);
        }

        public string Value { get; private set; }

        /// <summary>Lower-case hexadecimal MD5 of the UTF-8 bytes of text.</summary>
        public static string Compute(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    sb.Append(b.ToString("x2"));
                }

                return sb.ToString();
            }
        }

        public override string ToString()
        {
            return this.Value;
        }
    }
}

namespace LastFmLib.API20.Types
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>The api key and secret of the program, and the token and session of the user.</summary>
    public class AuthData
    {
        public AuthData(MD5Hash apiKey, MD5Hash secret, MD5Hash session)
        {
            this.ApiKey = apiKey;
            this.Secret = secret;
            this.Session = session;
        }

        public MD5Hash ApiKey { get; private set; }

        public MD5Hash Secret { get; private set; }

        public MD5Hash Token { get; set; }

        public MD5Hash Session { get; set; }

        public bool HasApiKey
        {
            get { return this.ApiKey != null && !string.IsNullOrEmpty(this.ApiKey.Value); }
        }

        public bool HasSecret
        {
            get { return this.Secret != null && !string.IsNullOrEmpty(this.Secret.Value); }
        }

        public bool HasToken
        {
            get { return this.Token != null && !string.IsNullOrEmpty(this.Token.Value); }
        }

        public bool HasSession
        {
            get { return this.Session != null && !string.IsNullOrEmpty(this.Session.Value); }
        }

        /// <summary>
        /// Stand-in for the browser step: the user grants the token at this address. It is only
        /// written to Trace.
        /// </summary>
        public void AskUserToGrantPermissions()
        {
            Trace.WriteLine(string.Format(
                "LastFmLib: grant access at http://www.last.fm/api/auth/?api_key={0}&token={1}",
                Uri.EscapeDataString(this.ApiKey.Value),
                this.Token));
        }
    }

    /// <summary>An album, artist or track picture set, read from the reply's image elements.</summary>
    public class ImageSet
    {
        public Uri ImageSmall { get; set; }

        public Uri ImageMedium { get; set; }

        public Uri ImageLarge { get; set; }

        /// <summary>Reads the image elements of element by their size attribute.</summary>
        public static T Read<T>(XElement element) where T : ImageSet, new()
        {
            var set = new T();
            foreach (XElement image in element.Elements("image"))
            {
                Uri address;
                if (!Uri.TryCreate(image.Value.Trim(), UriKind.Absolute, out address))
                {
                    continue;
                }

                switch ((string)image.Attribute("size"))
                {
                    case "small":
                        set.ImageSmall = address;
                        break;
                    case "medium":
                        set.ImageMedium = address;
                        break;
                    case "large":
                        set.ImageLarge = address;
                        break;
                }
            }

            return set;
        }
    }

    /// <summary>A track of a search result.</summary>
    public class Track : ImageSet
    {
        public string Title { get; set; }
    }

    /// <summary>The tracks a track search found.</summary>
    public class TrackList
    {
        public TrackList()
        {
            this.Tracks = new System.Collections.Generic.List<Track>();
        }

        public System.Collections.Generic.List<Track> Tracks { get; private set; }
    }
}

namespace LastFmLib.API20.Base
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Xml.Linq;
    using LastFmLib.API20.Types;

    /// <summary>What every request shares: the GET to the web service and the reading of its reply.</summary>
    public abstract class Request<T>
    {
        /// <summary>Address of the Last.fm 2.0 web service.</summary>
        public const string ServiceAddress = "http://ws.audioscrobbler.com/2.0/";

        private readonly string method;

        private readonly bool signed;

        protected Request(string method, bool signed)
        {
            this.method = method;
            this.signed = signed;
            this.Parameters = new SortedDictionary<string, string>(StringComparer.Ordinal);
        }

        public AuthData AuthData { get; set; }

        public bool succeeded { get; private set; }

        public string errorMessage { get; private set; }

        public T Result { get; private set; }

        protected SortedDictionary<string, string> Parameters { get; private set; }

        /// <summary>Sends the request and waits for the reply.</summary>
        public void Start()
        {
            this.succeeded = false;
            this.Result = default(T);
            try
            {
                XElement reply = XDocument.Parse(this.Send()).Root;
                if ((string)reply.Attribute("status") != "ok")
                {
                    XElement error = reply.Element("error");
                    this.errorMessage = error == null ? "no reply status" : error.Value.Trim();
                    return;
                }

                this.Result = this.ReadResult(reply);
                this.succeeded = true;
            }
            catch (Exception e)
            {
                this.errorMessage = e.Message;
            }
        }

        /// <summary>Reads the result from the lfm element of a reply whose status is ok.</summary>
        protected abstract T ReadResult(XElement reply);

        private string Send()
        {
            var query = new SortedDictionary<string, string>(this.Parameters, StringComparer.Ordinal);
            query["method"] = this.method;
            query["api_key"] = this.AuthData.ApiKey.Value;
            if (this.signed)
            {
                var signature = new StringBuilder();
                foreach (var pair in query)
                {
                    signature.Append(pair.Key).Append(pair.Value);
                }

                query["api_sig"] = MD5Hash.Compute(signature.Append(this.AuthData.Secret.Value).ToString());
            }

            string address = ServiceAddress + "?" + string.Join(
                "&", query.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
            WebRequest request = WebRequest.Create(address);
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    return ReadBody(response);
                }
            }
            catch (WebException e)
            {
                // The service answers a failed call with an error status and an lfm error body.
                if (e.Response == null)
                {
                    throw;
                }

                using (WebResponse response = e.Response)
                {
                    return ReadBody(response);
                }
            }
        }

        private static string ReadBody(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }

    /// <summary>A getInfo request: its result is the pictures of the one item the reply holds.</summary>
    public abstract class InfoRequest : Request<ImageSet>
    {
        protected InfoRequest(string method)
            : base(method, false)
        {
        }

        protected override ImageSet ReadResult(XElement reply)
        {
            return ImageSet.Read<ImageSet>(reply.Elements().First());
        }
    }
}

namespace LastFmLib.API20.Auth
{
    using System.Xml.Linq;
    using LastFmLib.API20.Base;

    /// <summary>auth.getToken: a token for the user to grant.</summary>
    public class AuthGetToken : Request<MD5Hash>
    {
        public AuthGetToken()
            : base("auth.getToken", true)
        {
        }

        protected override MD5Hash ReadResult(XElement reply)
        {
            return new MD5Hash(reply.Element("token").Value.Trim(), true);
        }
    }

    /// <summary>auth.getSession: the session key for a granted token.</summary>
    public class AuthGetSession : Request<MD5Hash>
    {
        public AuthGetSession(MD5Hash token)
            : base("auth.getSession", true)
        {
            this.Parameters["token"] = token == null ? string.Empty : token.Value;
        }

        protected override MD5Hash ReadResult(XElement reply)
        {
            return new MD5Hash(reply.Element("session").Element("key").Value.Trim(), true);
        }
    }
}

namespace LastFmLib.API20.Album
{
    using LastFmLib.API20.Base;

    /// <summary>album.getInfo: the pictures of an artist's album.</summary>
    public class AlbumGetInfo : InfoRequest
    {
        public AlbumGetInfo(string artist, string album)
            : base("album.getInfo")
        {
            this.Parameters["artist"] = artist;
            this.Parameters["album"] = album;
        }
    }
}

namespace LastFmLib.API20.Artist
{
    using LastFmLib.API20.Base;

    /// <summary>artist.getInfo: the pictures of an artist.</summary>
    public class ArtistGetInfo : InfoRequest
    {
        public ArtistGetInfo(string artist)
            : base("artist.getInfo")
        {
            this.Parameters["artist"] = artist;
        }
    }
}

namespace LastFmLib.API20.Tracks
{
    using System.Xml.Linq;
    using LastFmLib.API20.Base;
    using LastFmLib.API20.Types;

    /// <summary>track.search: tracks whose title matches, by an artist, at most limit of them.</summary>
    public class TrackSearch : Request<TrackList>
    {
        public TrackSearch(string artist, string title, int limit)
            : base("track.search", false)
        {
            this.Parameters["artist"] = artist;
            this.Parameters["track"] = title;
            this.Parameters["limit"] = limit.ToString();
        }

        protected override TrackList ReadResult(XElement reply)
        {
            var list = new TrackList();
            XElement matches = reply.Element("results").Element("trackmatches");
            foreach (XElement element in matches.Elements("track"))
            {
                Track track = ImageSet.Read<Track>(element);
                track.Title = (string)element.Element("name");
                list.Tracks.Add(track);
            }

            return list;
        }
    }
}
