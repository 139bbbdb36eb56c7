/*
 * Drives a cover storage against the picture server of the shared web services fixture. Covers are
 * added by address and downloaded in the background. The test then looks them up again and lists
 * them as thumbnails. Finally it removes one and resets the storage. Picture widths 11 to 15 are
 * set by the catalogue, so a width of 12 or 13 proves the real file arrived.
 */
namespace Shoozla.Tests
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using Shoozla.DataModel;
    using Xunit;

    /// <summary>
    /// Joining this collection makes the fixture start the stub server and set it as the web proxy
    /// before the test runs.
    /// </summary>
    [Collection("web services")]
    public class InternetCoverStorageTests
    {
        [Fact]
        public void DownloadsCoversInTheBackgroundThenRemovesAndResets()
        {
            var storage = new InternetCoverStorage(new CancellationTokenSource());
            // The picture server, as web servers do, tells covers/Abbey.png from covers/abbey.png.
            string abbey = WebServicesFixture.Picture("covers/Abbey.png").AbsoluteUri;
            string help = WebServicesFixture.Picture("covers/help.png").AbsoluteUri;
            string missing = WebServicesFixture.Picture("covers/missing.png").AbsoluteUri;

            storage.AddCoverToStorage(abbey, "Abbey Road (The Beatles)", SearchMethod.Album);
            storage.AddCoverToStorage(help, "The Beatles - Help!", SearchMethod.Song);
            storage.AddCoverToStorage(missing, "Nobody", SearchMethod.Artist);

            // The placeholder shown while downloading is wider than every catalogue picture.
            var watch = Stopwatch.StartNew();
            // Polls until both covers have their catalogue widths and the missing address is
            // stored with a null entry, so a failed download still leaves its address in the
            // storage.
            while (!(Width(storage, abbey) == 12 && Width(storage, help) == 13
                     && storage.ContainsCover(missing) && storage[missing] == null))
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "covers not downloaded in time");
                Thread.Sleep(50);
            }

            // An address already stored is not downloaded again: its picture is handed on at once.
            var handedOn = new System.Collections.Concurrent.BlockingCollection<System.Drawing.Image>();
            storage.ImageDownloaded += handedOn.Add;
            // The upper-cased address counts as already stored, so lookups ignore the case of the
            // address.
            storage.AddCoverToStorage(abbey.ToUpperInvariant(), "again", SearchMethod.Artist);
            System.Drawing.Image cached;
            Assert.True(handedOn.TryTake(out cached, TimeSpan.FromSeconds(10)));
            Assert.Same(storage[abbey].Cover, cached);

            var thumbs = storage.CoverThumbnails.OrderBy(t => t.Method).ToList();
            // Only two thumbnails: the failed address gives none, and the repeated add under
            // "again" adds no new one.
            Assert.Equal(2, thumbs.Count);
            Assert.Equal("Abbey Road (The Beatles)", thumbs[0].DisplayString);
            Assert.Equal(SearchMethod.Album, thumbs[0].Method);
            // The thumbnail keeps the address lower-cased, e.g. ".../covers/abbey.png" for
            // Abbey.png.
            Assert.Equal(new Uri(abbey.ToLowerInvariant()), thumbs[0].CachedUrl);
            Assert.Equal(SearchMethod.Song, thumbs[1].Method);

            // RemoveCover answers true when the address was stored; the other cover stays.
            Assert.True(storage.RemoveCover(abbey));
            Assert.False(storage.ContainsCover(abbey));
            Assert.True(storage.ContainsCover(help));

            storage.Reset();
            Assert.False(storage.ContainsCover(help));
            Assert.Empty(storage.CoverThumbnails);
        }

        /// <summary>
        /// Returns -1 while the address is absent or its entry is still null, so the polling loop
        /// keeps waiting.
        /// </summary>
        private static int Width(ICoverStorage storage, string address)
        {
            return storage.ContainsCover(address) && storage[address] != null ? storage[address].Cover.Width : -1;
        }
    }
}
