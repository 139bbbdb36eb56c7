/*
 * Stand-in for the gone web services the cover searchers and the cover cache reach: the PLAY.ME
 * API (api.playme.com), the Last.fm 2.0 API (ws.audioscrobbler.com) and the hosts of the cover
 * pictures. It is a small HTTP server that listens on 127.0.0.1 only; a test starts it in its own
 * process and sets it as WebRequest.DefaultWebProxy, so the code keeps the host names it names,
 * and requests are routed by their Host header. It answers from a catalogue its caller fills
 * (artists with a code, their albums and tracks, each with a cover picture address) by searching
 * it for the query it receives. Cover pictures are the files beside the catalogue file: any other
 * host gets the file stored under the address's path, matched without regard to case, or 404.
 *
 * Usage: WebServices.exe catalogue.xml. It prints "listening on 127.0.0.1:PORT" and serves until
 * its standard input is closed.
 *
 * <catalogue>
 *   <artist name="..." code="..." picture="http://...">
 *     <album name="..." picture="http://..."/>
 *     <track name="..." picture="http://..."/>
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
                    string host = head.Skip(1)
                        .Where(h => h.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                        .Select(h => h.Substring(5).Trim().Split(':')[0])
                        .FirstOrDefault();
                    Uri target = new Uri(requestLine[1], UriKind.RelativeOrAbsolute);
                    if (!target.IsAbsoluteUri)
                    {
                        target = new Uri("http://" + host + requestLine[1]);
                    }

                    Route(host ?? target.Host, target).Send(stream);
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

        private static Reply Route(string host, Uri target)
        {
            NameValueCollection query = HttpUtility.ParseQueryString(target.Query);
            switch (host.ToLowerInvariant())
            {
                case "api.playme.com":
                    return PlayMe(target.AbsolutePath.Trim('/').ToLowerInvariant(), query);
                case "ws.audioscrobbler.com":
                    return LastFm((query["method"] ?? string.Empty).ToLowerInvariant(), query);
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

        #region Pictures

        private static Reply Picture(string path)
        {
            string relative = path.TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
            string file = Directory.EnumerateFiles(pictureFolder, "*", SearchOption.AllDirectories)
                .FirstOrDefault(f => string.Equals(
                    f.Substring(pictureFolder.Length).TrimStart(Path.DirectorySeparatorChar),
                    relative,
                    StringComparison.OrdinalIgnoreCase));
            if (file == null || relative.Length == 0)
            {
                return Reply.Text(404, "text/plain", "no picture at " + path);
            }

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
                string reason = this.status == 200 ? "OK" : this.status == 404 ? "Not Found" : "Error";
                byte[] head = Encoding.ASCII.GetBytes(string.Format(
                    "HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: close\r\n\r\n",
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
