/*
 * Finds cover and artist image addresses on Last.fm for a cover-search add-in, relying on the
 * shared LASTFMService for credentials. Initialize must run first: it takes the shared service
 * and, when no full session exists yet, gets a token, waits for the user to confirm login and then
 * opens a session. The three lookups each build a library request, attach the service's AuthData,
 * run it and pick an image Uri from the result. Any lookup failure is traced and turned into a
 * null result rather than an exception.
 */
using System;
using LastFmLib.API20.Types;
using LastFmLib.API20.Artist;
using LastFmLib.API20.Album;
using System.Diagnostics;
using Shoozla.DataModel.Helper;
using LastFmLib.API20.Tracks;
using System.Drawing;
using Shoozla.DataModel.Properties;
using System.Threading;

namespace Shoozla.DataModel
{
    /// <summary>
    /// Last.fm-backed cover searcher; lookups use the shared service's credentials, not the public
    /// Auth field.
    /// </summary>
    public class LASTFMSearcher : CoverSearcher
    {
        public AuthData Auth;

        /// <summary>
        /// Set by Initialize; every Find method dereferences it, so Initialize has to be called
        /// before any lookup.
        /// </summary>
        private LASTFMService _lastFMsrv = null;

        public LASTFMSearcher(ICoverStorage cache, CancellationTokenSource token, StatisticsLogger stats)
            : base(cache, token, stats)
        {
        }

        /// <summary>
        /// Sets only Auth and relies on the base parameterless constructor for the rest.
        /// </summary>
        public LASTFMSearcher(AuthData auth)
        {
            Auth = auth;
        }

        public LASTFMSearcher(AuthData auth, ICoverStorage cache, CancellationTokenSource token, StatisticsLogger stats)
            : this(cache, token, stats)
        {
            Auth = auth;
        }

        protected override void SetAddInInformation()
        {
            AddInName = "Last.FM";
            AddInDescription = "You need an account in www.lastfm.com";
        }

        public override Image GetIcon()
        {
            return Resources.logo;
        }

        #region ICoverSearcher Members

        /// <summary>
        /// Returns true at once when the shared service already holds a session, token, key and
        /// secret. Otherwise it runs the token step, blocks on the user's answer and then asks for
        /// a session. Cancelling the prompt leaves the token step done but no session, so a later
        /// call repeats the whole flow.
        /// </summary>
        public override bool Initialize()
        {
            _lastFMsrv = LASTFMService.GetInstance();

            if (!_lastFMsrv.LastFMInitializated)
            {
                _lastFMsrv.InitAuth();

                bool isOk = AskToUser("You need to login to LASTFM website to proceed, click OK only after you logged on the website");

                if (!isOk)
                    return false;

                return _lastFMsrv.InitSession();
            }

            return true;
        }

        /// <summary>
        /// Empty or null artist or album short-circuits to null without any web call.
        /// </summary>
        public override Uri FindByAlbumNameInternal(string artist, string albumName)
        {
            if (string.IsNullOrEmpty(artist) || string.IsNullOrEmpty(albumName))
                return null;

            try
            {
                AlbumGetInfo request = new AlbumGetInfo(artist.PrepareStringForWeb(), albumName.PrepareStringForWeb());
                request.AuthData = _lastFMsrv.Auth;
                request.Start();
                if (request.succeeded && request.Result != null)
                {
                    Uri picture = null;
                    // Falls back from large to medium to small image. For example, a result with
                    // no large image but a medium one yields the medium Uri. When all three are
                    // null the result is null.
                    if (request.Result.ImageLarge != null)
                        picture = request.Result.ImageLarge;
                    else if (request.Result.ImageMedium != null)
                        picture = request.Result.ImageMedium;
                    else
                        picture = request.Result.ImageSmall;

                    return picture;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Errors are traced with the album name and reported to callers as "not found"
                // (null).
                Trace.WriteLine(string.Format("[ERROR] LASTFMSearcher: FindByAlbumName: {0} - {1} ", albumName, ex.Message));
                return null;
            }
        }

        /// <summary>
        /// Unlike the album lookup there is no empty-argument guard here, so bad input surfaces as
        /// an exception that the catch below turns into null.
        /// </summary>
        public override Uri FindBySongTitleInternal(string artist, string title)
        {
            try
            {
                TrackSearch request = new TrackSearch(artist.PrepareStringForWeb(), title.PrepareStringForWeb(), 20);
                request.AuthData = _lastFMsrv.Auth;
                request.Start();

                if (request.succeeded && request.Result != null)
                {
                    // An empty result list means no match, not an error.
                    if (request.Result.Tracks.Count <= 0)
                        return null;

                    Uri picture = null;
                    foreach (Track tr in request.Result.Tracks)
                    {
                        if (tr.Title != null)
                        {
                            // Case-insensitive substring match. For example, the title "yesterday"
                            // matches a track titled "Yesterday (Remastered)". The loop stops at
                            // the first match that has a large image, and a matching track without
                            // a large image is skipped. If none qualifies, null is returned.
                            if (tr.Title.ToLowerInvariant().Contains(title.ToLowerInvariant()))
                            {
                                if (tr.ImageLarge != null)
                                {
                                    picture = tr.ImageLarge;
                                    break;
                                }
                            }
                        }
                    }
                    return picture;
                }
                else
                {
                    // Thrown only so the catch below logs the failure in the same format as other
                    // errors and returns null.
                    throw new Exception("TrackSearch error");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("[ERROR] LASTFMSearcher: FindBySongTitle: {0} - {1}", title, ex.Message));
                return null;
            }
        }


        public override Uri FindArtistInternal(string artist)
        {
            try
            {
                ArtistGetInfo request = new ArtistGetInfo(artist.PrepareStringForWeb());
                request.AuthData = _lastFMsrv.Auth;
                request.Start();

                // Same large, then medium, then small fallback as the album lookup.
                if (request.succeeded && request.Result != null)
                {
                    Uri picture = null;
                    if (request.Result.ImageLarge != null)
                        picture = request.Result.ImageLarge;
                    else if (request.Result.ImageMedium != null)
                        picture = request.Result.ImageMedium;
                    else
                        picture = request.Result.ImageSmall;

                    return picture;
                }
                else
                {
                    // A failed or empty request is logged as informational, separately from
                    // exceptions.
                    Trace.WriteLine(string.Format("[INFO] FindArtist: {0} = not found!", artist));
                    return null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("[ERROR] LASTFMSearcher: FindArtist: {0} - {1}", artist, ex.Message));
                return null;
            }
        }

        #endregion
    }
}
