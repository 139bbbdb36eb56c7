// Tests share process-wide state (the default web proxy, Trace, LASTFMService): run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Shoozla.Tests
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Net;
    using System.Xml.Linq;
    using Xunit;

    [CollectionDefinition("web services")]
    public class WebServicesCollection : ICollectionFixture<WebServicesFixture>
    {
    }

    /// <summary>
    /// Starts stubs/WebServices in its own process over a small catalogue and sets it as the
    /// default web proxy, so the code's own host names reach it.
    /// </summary>
    public class WebServicesFixture : IDisposable
    {
        public const string PictureHost = "http://img.example/";

        private readonly string folder;

        private readonly Process server;

        private readonly IWebProxy previousProxy;

        public WebServicesFixture()
        {
            this.folder = Path.Combine(Path.GetTempPath(), "shoozla-web-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(this.folder, "covers"));
            var catalogue = new XElement(
                "catalogue",
                new XElement(
                    "artist",
                    Item("The Beatles", "covers/beatles.png", 11),
                    new XAttribute("code", "17"),
                    new XElement("album", Item("Abbey Road (Remastered)", "covers/Abbey.png", 12)),
                    new XElement("track", Item("Help!", "covers/help.png", 13))),
                new XElement(
                    "artist",
                    Item("Beatles Revival", "covers/revival.png", 14),
                    new XAttribute("code", "18"),
                    new XElement("album", Item("Abbey Road Live", "covers/live.png", 15))));
            catalogue.Save(Path.Combine(this.folder, "catalogue.xml"));

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebServices.exe");
            string arguments = "\"" + Path.Combine(this.folder, "catalogue.xml") + "\"";
            bool mono = Type.GetType("Mono.Runtime") != null;
            var start = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments);
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            this.server = Process.Start(start);
            string line = this.server.StandardOutput.ReadLine();
            int port = int.Parse(line.Substring(line.LastIndexOf(':') + 1));

            this.previousProxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
        }

        /// <summary>Address of a picture in the catalogue, as the services answer it.</summary>
        public static Uri Picture(string path)
        {
            return new Uri(PictureHost + path);
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = this.previousProxy;
            this.server.StandardInput.Close();
            if (!this.server.WaitForExit(5000))
            {
                this.server.Kill();
            }

            Directory.Delete(this.folder, true);
        }

        /// <summary>The name and picture attributes of an item, and its picture file of that width.</summary>
        private object[] Item(string name, string picture, int width)
        {
            using (var bitmap = new Bitmap(width, 8))
            {
                bitmap.Save(Path.Combine(this.folder, picture), ImageFormat.Png);
            }

            return new object[] { new XAttribute("name", name), new XAttribute("picture", Picture(picture)) };
        }
    }
}
