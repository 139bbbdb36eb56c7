/*
 * Holds the single process-wide Last.fm authentication state that all searchers share. It is
 * created lazily with double-checked locking. InitAuth builds the key and secret, fetches a token
 * and asks the user to grant permissions. InitSession then trades that token for a session. Every
 * access to Auth through these members is serialized on one lock, and any failure resets Auth to
 * null so that the object reports itself as not initialized.
 */
using System;
using LastFmLib;
using LastFmLib.API20.Types;
using LastFmLib.API20.Auth;
using LastFmLib.API20.Base;
using System.Diagnostics;

namespace Shoozla.DataModel
{
    public sealed class LASTFMService
    {
        private const string AppKey = "<your app key here>";
        private const string Secret = "<your secret here>";

        /// <summary>
        /// Guards both instance creation and every read or write of Auth.
        /// </summary>
        private static object _syncRoot = new Object();
        /// <summary>
        /// Volatile so the unlocked first null check in GetInstance sees a fully published
        /// instance.
        /// </summary>
        private static volatile LASTFMService _instance;

        public AuthData Auth
        {
            get;
            private set;
        }

        /// <summary>
        /// True only when Auth exists and carries session, token, API key and secret. After
        /// InitAuth alone it stays false until InitSession succeeds.
        /// </summary>
        public bool LastFMInitializated
        {
            get
            {
                lock (_syncRoot)
                {
                    if (Auth == null)
                        return false;

                    if (Auth.HasSession && Auth.HasToken && Auth.HasApiKey && Auth.HasSecret)
                        return true;
                    else
                        return false;
                }
            }
        }



        private LASTFMService()
        {
        }

        public static LASTFMService GetInstance()
        {
            if (_instance == null)
            {
                lock (_syncRoot)
                {
                    if (_instance == null)
                        _instance = new LASTFMService();
                }
            }

            return _instance;
        }

        /// <summary>
        /// Replaces any previous Auth with a fresh one. On a failed token request or an exception,
        /// Auth becomes null, which makes InitSession return false.
        /// </summary>
        public void InitAuth()
        {
            lock (_syncRoot)
            {
                try
                {
                    MD5Hash key = new MD5Hash(AppKey, true);
                    MD5Hash secret = new MD5Hash(Secret, true);
                    Auth = new AuthData(key, secret, null);
                    AuthGetToken request = new AuthGetToken();
                    request.AuthData = Auth;

                    request.Start();

                    if (request.succeeded)
                    {
                        Auth.Token = request.Result;

                        Trace.WriteLine(string.Format("LASTFM: http://www.last.fm/api/auth/?api_key={0}&token={1}", AppKey, Auth.Token));
                        // The token is only usable for a session after the user approves it, hence
                        // the separate InitSession call later.
                        Auth.AskUserToGrantPermissions();

                    }
                    else
                    {
                        Trace.WriteLine("[ERROR] InitLastFM: AuthGetToken: " + request.errorMessage);
                        Auth = null;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("[ERROR] InitLastFM: Exception: " + ex.Message);
                    Auth = null;
                }
            }
        }

        /// <summary>
        /// Needs a prior successful InitAuth and the user's approval. Without the approval the
        /// session request fails and Auth is cleared, forcing the flow to restart.
        /// </summary>
        public bool InitSession()
        {
            lock (_syncRoot)
            {
                if (Auth == null)
                    return false;

                AuthGetSession request = new AuthGetSession(Auth.Token);
                request.AuthData = Auth;
                request.Start();

                if (request.succeeded)
                {
                    Auth.Session = request.Result;
                    return true;
                }
                else
                {
                    Trace.WriteLine("[ERROR] InitSession: AuthGetSession:" + request.errorMessage);
                    Auth = null;
                    return false;
                }
            }
        }
    }
}
