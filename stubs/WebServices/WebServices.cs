/*
 * Stand-in for the gone web services the program reaches: the PLAY.ME API (api.playme.com), the
 * Last.fm 2.0 API (ws.audioscrobbler.com), the Echonest track API (developer.echonest.com), the
 * usage-statistics service (tempuri.org, SOAP 1.1) and the hosts of the cover pictures. It is a
 * small HTTP server that listens on 127.0.0.1 only; a test starts it in its own process and sets
 * it as WebRequest.DefaultWebProxy, so the code keeps the host names it names, and requests are
 * routed by their Host header. It answers from a catalogue its caller fills (artists with a code,
 * their albums and tracks, each with a cover picture address) by searching it for the query it
 * receives. Echonest identifies an uploaded sample as the track whose audio file begins with its
 * bytes, and gives that track's album and the album's picture. The usage-statistics service
 * writes each start it records as a line on standard output, and answers the catalogue's version
 * and the address of its setup file. Cover pictures, audio and setup files are the files beside
 * the catalogue file: any other host gets the file stored under the address's path, matched with
 * regard to case as web servers do, or 404.
 *
 * Usage: WebServices.exe catalogue.xml. It prints "listening on 127.0.0.1:PORT" and serves until
 * its standard input is closed.
 *
 * <catalogue version="2.7.1.0" setup="http://.../ShoozlaSetup.exe">
 *   <artist name="..." code="..." picture="http://...">
 *     <album name="..." picture="http://..."/>
 *     <track name="..." picture="http://..." album="..." audio="folder/file.mp3"/>
 *   </artist>
 * </catalogue>
 */
namespace WebServices
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Web;
    using System.Xml.Linq;

    public static class Program
    {
        private static XElement catalogue;

        private static string pictureFolder;

        private static readonly HashSet<string> IssuedTokens = new HashSet<string>();

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: WebServices.exe catalogue.xml");
                return 2;
            }

            catalogue = XDocument.Load(args[0]).Root;
            pictureFolder = Path.GetDirectoryName(Path.GetFullPath(args[0]));

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            Console.Out.Flush();

            var accepting = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(o => Serve((TcpClient)o), client);
                }
            });
            accepting.IsBackground = true;
            accepting.Start();

            // Serves until the caller closes standard input or goes away.
            while (Console.In.ReadLine() != null)
            {
            }

            listener.Stop();
            return 0;
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    string[] head = ReadHead(stream);
                    string[] requestLine = head[0].Split(' ');
                    string host = Header(head, "Host");
                    host = host == null ? null : host.Split(':')[0];
                    Uri target = new Uri(requestLine[1], UriKind.RelativeOrAbsolute);
                    if (!target.IsAbsoluteUri)
                    {
                        target = new Uri("http://" + host + requestLine[1]);
                    }

                    byte[] body = ReadBody(stream, head);
                    Route(host ?? target.Host, target, body, Header(head, "SOAPAction")).Send(stream);
                }
                catch (Exception e)
                {
                    Reply.Text(500, "text/plain", e.Message).Send(stream);
                }
            }
        }

        private static string[] ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    break;
                }

                head.Append((char)b);
            }

            return head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string Header(string[] head, string name)
        {
            return head.Skip(1)
                .Where(h => h.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
                .Select(h => h.Substring(name.Length + 1).Trim())
                .FirstOrDefault();
        }

        /// <summary>
        /// Reads the Content-Length bytes of a request's body; a client that sent
        /// "Expect: 100-continue" is first told to go on.
        /// </summary>
        private static byte[] ReadBody(Stream stream, string[] head)
        {
            int length;
            if (!int.TryParse(Header(head, "Content-Length"), out length) || length <= 0)
            {
                return new byte[0];
            }

            if (string.Equals(Header(head, "Expect"), "100-continue", StringComparison.OrdinalIgnoreCase))
            {
                byte[] goOn = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(goOn, 0, goOn.Length);
                stream.Flush();
            }

            var body = new byte[length];
            // The body is read only by Content-Length. A chunked request body, which an HTTP/1.1
            // server must accept, is read here as empty.
            for (int read = 0, n; read < length; read += n)
            {
                n = stream.Read(body, read, length - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException("body ends after " + read + " of " + length + " bytes");
                }
            }

            return body;
        }

        private static Reply Route(string host, Uri target, byte[] body, string soapAction)
        {
            NameValueCollection query = HttpUtility.ParseQueryString(target.Query);
            switch (host.ToLowerInvariant())
            {
                case "api.playme.com":
                    return PlayMe(target.AbsolutePath.Trim('/').ToLowerInvariant(), query);
                case "ws.audioscrobbler.com":
                    return LastFm((query["method"] ?? string.Empty).ToLowerInvariant(), query);
                case "developer.echonest.com":
                    return Echonest(target.AbsolutePath.Trim('/').ToLowerInvariant(), query, body);
                case "tempuri.org":
                    return UsageStatistics((soapAction ?? string.Empty).Trim('"'), body);
                default:
                    return Picture(Uri.UnescapeDataString(target.AbsolutePath));
            }
        }

        #region PLAY.ME

        private static Reply PlayMe(string method, NameValueCollection query)
        {
            XElement list;
            switch (method)
            {
                case "artist.searchbyname":
                    list = new XElement(
                        "artists",
                        Artists().Where(a => Contains(a, query["query"])).Select(a => new XElement(
                            "artist",
                            new XElement("name", Name(a)),
                            new XElement("artistCode", (string)a.Attribute("code")),
                            new XElement("images", new XElement("big", Address(a))))));
                    break;
                case "artist.getalbums":
                    list = new XElement(
                        "albums",
                        ArtistByCode(query["artistCode"]).Elements("album").Select(PlayMeItem));
                    break;
                case "track.searchbyname":
                    list = new XElement(
                        "tracks",
                        ArtistByCode(query["artistcode"]).Elements("track")
                            .Where(t => Contains(t, query["query"])).Select(PlayMeItem));
                    break;
                default:
                    return Reply.Text(404, "text/plain", "unknown method " + method);
            }

            return Reply.Xml(200, new XElement("response", new XAttribute("status", "ok"), list));
        }

        private static XElement PlayMeItem(XElement item)
        {
            return new XElement(
                item.Name,
                new XElement("name", Name(item)),
                new XElement("images", new XElement("img_256", Address(item))));
        }

        private static IEnumerable<XElement> ArtistByCode(string code)
        {
            return Artists().Where(a => (string)a.Attribute("code") == code);
        }

        #endregion

        #region Last.fm

        private static Reply LastFm(string method, NameValueCollection query)
        {
            // Any non-empty api_key is accepted here and api_sig is never checked. Last.fm itself
            // rejects keys it has not issued and requires a signed api_sig on auth.getSession.
            if (string.IsNullOrEmpty(query["api_key"]))
            {
                return LastFmError(10, "Invalid API key - You must be granted a valid key by last.fm");
            }

            switch (method)
            {
                case "auth.gettoken":
                    string token = Guid.NewGuid().ToString("N");
                    lock (IssuedTokens)
                    {
                        IssuedTokens.Add(token);
                    }

                    return LastFmOk(new XElement("token", token));
                case "auth.getsession":
                    lock (IssuedTokens)
                    {
                        // The user's grant is not asked here: every token this server issued is
                        // granted, once.
                        if (!IssuedTokens.Remove(query["token"] ?? string.Empty))
                        {
                            return LastFmError(4, "Invalid authentication token supplied");
                        }
                    }

                    // The session's name is always "user" and subscriber is always 0. Last.fm
                    // returns the name of the account that granted the token.
                    return LastFmOk(new XElement(
                        "session",
                        new XElement("name", "user"),
                        new XElement("key", Guid.NewGuid().ToString("N")),
                        new XElement("subscriber", 0)));
                case "album.getinfo":
                    XElement album = Artists().Where(a => Same(a, query["artist"]))
                        .Elements("album").FirstOrDefault(a => Same(a, query["album"]));
                    return album == null
                        ? LastFmError(6, "Album not found")
                        : LastFmOk(LastFmItem("album", album, new XElement("artist", Name(album.Parent))));
                case "artist.getinfo":
                    XElement artist = Artists().FirstOrDefault(a => Same(a, query["artist"]));
                    return artist == null
                        ? LastFmError(6, "The artist you supplied could not be found")
                        : LastFmOk(LastFmItem("artist", artist));
                case "track.search":
                    int limit;
                    if (!int.TryParse(query["limit"], out limit))
                    {
                        limit = 30;
                    }

                    // Only limit is read. Last.fm's track.search also pages with page and reports
                    // opensearch totals, which this answer leaves out. A missing artist or track
                    // parameter matches every name, because Contains searches for an empty string.
                    var tracks = Artists().Where(a => Contains(a, query["artist"])).Elements("track")
                        .Where(t => Contains(t, query["track"])).Take(limit)
                        .Select(t => LastFmItem("track", t, new XElement("artist", Name(t.Parent))));
                    return LastFmOk(new XElement("results", new XElement("trackmatches", tracks)));
                default:
                    return LastFmError(3, "Invalid Method - No method with that name in this package");
            }
        }

        private static XElement LastFmItem(string name, XElement item, params object[] more)
        {
            return new XElement(
                name,
                new XElement("name", Name(item)),
                more,
                new[] { "small", "medium", "large" }.Select(
                    size => new XElement("image", new XAttribute("size", size), Address(item))));
        }

        private static Reply LastFmOk(XElement content)
        {
            return Reply.Xml(200, new XElement("lfm", new XAttribute("status", "ok"), content));
        }

        private static Reply LastFmError(int code, string message)
        {
            return Reply.Xml(400, new XElement(
                "lfm",
                new XAttribute("status", "failed"),
                new XElement("error", new XAttribute("code", code), message)));
        }

        #endregion

        #region Echonest

        private static Reply Echonest(string method, NameValueCollection query, byte[] sample)
        {
            XElement track;
            switch (method)
            {
                case "api/v4/track/upload":
                    track = Tracks().FirstOrDefault(t => BeginsWith(t, sample));
                    return EchonestReply(track == null ? null : new XElement(
                        "track",
                        new XElement("id", TrackId(track)),
                        new XElement("artist", Name(track.Parent)),
                        new XElement("title", Name(track)),
                        new XElement("release", (string)track.Attribute("album"))));
                case "api/v4/track/profile":
                    track = Tracks().FirstOrDefault(t => TrackId(t) == query["id"]);
                    if (track == null)
                    {
                        return EchonestReply(null);
                    }

                    string image = track.Parent.Elements("album")
                        .Where(a => Same(a, (string)track.Attribute("album")))
                        .Select(Address).FirstOrDefault();
                    return EchonestReply(new XElement(
                        "track",
                        new XElement("id", TrackId(track)),
                        image == null ? null : new XElement("release_image", image)));
                default:
                    return Reply.Text(404, "text/plain", "unknown method " + method);
            }
        }

        private static Reply EchonestReply(XElement track)
        {
            return Reply.Xml(200, new XElement(
                "response",
                new XElement("status", new XElement("code", 0), new XElement("message", "Success")),
                track));
        }

        private static IEnumerable<XElement> Tracks()
        {
            return Artists().Elements("track");
        }

        private static string TrackId(XElement track)
        {
            return "TR" + Tracks().TakeWhile(t => t != track).Count();
        }

        private static bool BeginsWith(XElement track, byte[] sample)
        {
            string audio = (string)track.Attribute("audio");
            if (audio == null || sample.Length == 0)
            {
                return false;
            }

            byte[] file = File.ReadAllBytes(Path.Combine(pictureFolder, audio.Replace('/', Path.DirectorySeparatorChar)));
            return file.Length >= sample.Length && file.Take(sample.Length).SequenceEqual(sample);
        }

        #endregion

        #region Usage statistics

        private const string Contract = "http://tempuri.org/IUsageStatistics/";

        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        private static readonly XNamespace Tempuri = "http://tempuri.org/";

        private static Reply UsageStatistics(string action, byte[] request)
        {
            string operation = action.StartsWith(Contract, StringComparison.Ordinal) ? action.Substring(Contract.Length) : action;
            string result;
            switch (operation)
            {
                case "SoftwareStarted":
                    string usageMethod = (string)XDocument.Parse(Encoding.UTF8.GetString(request))
                        .Descendants(Tempuri + "usageMethod").FirstOrDefault();
                    Console.WriteLine("software started: " + usageMethod);
                    result = null;
                    break;
                case "GetLastVersion":
                    result = (string)catalogue.Attribute("version");
                    break;
                case "GetLastVersionURI":
                    result = (string)catalogue.Attribute("setup");
                    break;
                default:
                    return Reply.Xml(500, SoapEnvelope(new XElement(
                        Soap + "Fault",
                        new XElement("faultcode", "s:Client"),
                        new XElement("faultstring", "unknown action " + action))));
            }

            return Reply.Xml(200, SoapEnvelope(new XElement(
                Tempuri + (operation + "Response"),
                result == null ? null : new XElement(Tempuri + (operation + "Result"), result))));
        }

        private static XElement SoapEnvelope(XElement content)
        {
            return new XElement(
                Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", Soap),
                new XElement(Soap + "Body", content));
        }

        #endregion

        #region Pictures

        private static Reply Picture(string path)
        {
            string relative = path.TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
            string file = Directory.EnumerateFiles(pictureFolder, "*", SearchOption.AllDirectories)
                .FirstOrDefault(f => string.Equals(
                    f.Substring(pictureFolder.Length).TrimStart(Path.DirectorySeparatorChar),
                    relative,
                    StringComparison.Ordinal));
            if (file == null || relative.Length == 0)
            {
                return Reply.Text(404, "text/plain", "no picture at " + path);
            }

            // The content type is always "image/" plus the extension. For example,
            // covers/beatles.png gives image/png, but a .jpg file gives image/jpg rather than the
            // registered image/jpeg, and audio and setup files are also labelled image/.
            return new Reply(200, "image/" + Path.GetExtension(file).TrimStart('.'), File.ReadAllBytes(file));
        }

        #endregion

        #region Catalogue

        private static IEnumerable<XElement> Artists()
        {
            return catalogue.Elements("artist");
        }

        private static string Name(XElement item)
        {
            return (string)item.Attribute("name");
        }

        private static string Address(XElement item)
        {
            return (string)item.Attribute("picture");
        }

        private static bool Same(XElement item, string name)
        {
            return string.Equals(Name(item), name, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Contains(XElement item, string text)
        {
            return Name(item).IndexOf(text ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        #endregion

        private class Reply
        {
            private readonly int status;

            private readonly string contentType;

            private readonly byte[] body;

            public Reply(int status, string contentType, byte[] body)
            {
                this.status = status;
                this.contentType = contentType;
                this.body = body;
            }

            public static Reply Text(int status, string contentType, string text)
            {
                return new Reply(status, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(text));
            }

            public static Reply Xml(int status, XElement root)
            {
                return Text(status, "text/xml", new XDocument(new XDeclaration("1.0", "utf-8", null), root).ToString());
            }

            public void Send(Stream stream)
            {
                // Every status other than 200 and 404 gets the reason "Error", unlike the standard
                // phrases such as "Bad Request" for 400 or "Internal Server Error" for 500.
                string reason = this.status == 200 ? "OK" : this.status == 404 ? "Not Found" : "Error";

                // Clients reach this server as their proxy, and some (Mono) read only
                // Proxy-Connection to know that the connection can't be used again.
                byte[] head = Encoding.ASCII.GetBytes(string.Format(
                    "HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n",
                    this.status,
                    reason,
                    this.contentType,
                    this.body.Length));
                stream.Write(head, 0, head.Length);
                stream.Write(this.body, 0, this.body.Length);
                stream.Flush();
            }
        }
    }
}
