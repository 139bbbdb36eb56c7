/*
 * Tests the PLAY.ME and Last.fm cover searchers against the local web services shared by the "web
 * services" collection. Create builds each searcher and hooks CoverFound so that the method of
 * every cover found is recorded in order. The tests then check the returned addresses and that
 * recorded sequence, through Found, after each kind of search. A search that finds nothing raises
 * no event, so the sequence only grows on hits.
 */
namespace Shoozla.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Shoozla.DataModel;
    using Xunit;

    /// <summary>The cover search add-ins, made as App.FindCoverSearchersAddIn makes them.</summary>
    [Collection("web services")]
    public class CoverSearcherTests
    {
        private static readonly Uri Beatles = WebServicesFixture.Picture("covers/beatles.png");

        private static readonly Uri AbbeyRoad = WebServicesFixture.Picture("covers/Abbey.png");

        private static readonly Uri Help = WebServicesFixture.Picture("covers/help.png");

        /// <summary>
        /// Filled by the CoverFound handler in Create. The two failed album searches add nothing,
        /// so the count stays at 3.
        /// </summary>
        private readonly List<SearchMethod> found = new List<SearchMethod>();

        [Fact]
        public void PlayMeFindsAlbumThenSongOfThatArtistThenArtist()
        {
            CoverSearcher searcher = this.Create(typeof(PLAYMESearcher));

            Assert.Equal(AbbeyRoad, searcher.FindByAlbumName("The Beatles", "abbey ROAD"));
            Assert.Equal("Album", this.Found);
            // Current is expected to be 1 after one hit, and 3 after three hits and two misses.
            Assert.Equal(1, searcher.Current);

            Assert.Equal(Help, searcher.FindBySongTitle("The Beatles", "hel"));
            // A partial artist name is expected to find nothing, although the partial song title
            // "hel" found Help.
            Assert.Null(searcher.FindArtist("beatles"));
            Assert.Equal(Beatles, searcher.FindArtist("the beatles"));
            Assert.Equal("Album Song Artist", this.Found);

            Assert.Null(searcher.FindByAlbumName("The Beatles", "Let It Be"));
            Assert.Null(searcher.FindByAlbumName("The Beatles", string.Empty));
            Assert.Equal(3, this.found.Count);
            Assert.Equal(3, searcher.Current);

            // A song is searched among its own artist's tracks, whatever artist the last album search named.
            Assert.Equal(WebServicesFixture.Picture("covers/live.png"), searcher.FindByAlbumName("Beatles Revival", "abbey road"));
            Assert.Equal(Help, searcher.FindBySongTitle("The Beatles", "help"));
        }

        [Fact]
        public void LastFmSignsInOnlyWhenTheUserAgreesThenFindsCovers()
        {
            CoverSearcher searcher = this.Create(typeof(LASTFMSearcher));
            bool answer = false;
            int asked = 0;
            searcher.NotifyUser += (message, canCancel) => { asked++; return answer; };

            // The user refuses the first question, so sign-in fails.
            Assert.False(searcher.Initialize());
            Assert.Equal(1, asked);

            answer = true;
            Assert.True(searcher.Initialize());
            // Once signed in, a second Initialize does not ask again, so asked stays at 2.
            Assert.True(searcher.Initialize());
            Assert.Equal(2, asked);

            Assert.Equal(AbbeyRoad, searcher.FindByAlbumName("The Beatles", "Abbey Road (Remastered)"));
            Assert.Equal(Help, searcher.FindBySongTitle("The Beatles", "help"));
            Assert.Equal(Beatles, searcher.FindArtist("The Beatles"));
            Assert.Null(searcher.FindByAlbumName("The Beatles", "Let It Be"));
            Assert.Equal("Album Song Artist", this.Found);
        }

        [Fact]
        public void SearchRefusesACancelledTokenAndAnEmptySongList()
        {
            CoverSearcher searcher = this.Create(typeof(PLAYMESearcher));
            var cancelled = new CancellationTokenSource();
            cancelled.Cancel();

            // A source that is already cancelled is refused, and the searcher keeps the
            // uncancelled one it got from Create.
            Assert.Throws<Exception>(() => searcher.CancelTokenSource = cancelled);
            Assert.False(searcher.CancelTokenSource.IsCancellationRequested);
            // Start with no song list given throws.
            Assert.Throws<ArgumentNullException>(() => searcher.Start());
        }

        /// <summary>The methods of the covers found so far, in order.</summary>
        private string Found
        {
            get { return string.Join(" ", this.found); }
        }

        private CoverSearcher Create(Type addIn)
        {
            var token = new CancellationTokenSource();
            // The same token source is passed both to the storage and to the searcher.
            var searcher = (CoverSearcher)Activator.CreateInstance(
                addIn, new InternetCoverStorage(token), token, new StatisticsLogger());
            searcher.CoverFound += (name, method, address) => this.found.Add(method);
            return searcher;
        }
    }
}
