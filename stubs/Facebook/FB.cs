// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB and AccessToken), with small result classes
// for the result interfaces in src/Facebook/Unity. There is no Facebook account here: a login is a local
// one that gives a local token (FB.Login.cs), and a feed share is recorded (FB.LastFeedShare) and
// answered as posted.
// As the SDK does, it answers in a later frame: every callback runs in the next frame, after Update.
// The login and share "dialogs" call the onHideUnity given to FB.Init with false as they open and with
// true as they close, before their answer.
// Nothing reaches a network.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity {
    public static partial class FB {
        /// <summary>Test hook: logins fail (answered with an error and no token).</summary>
        public static bool LoginFails;
        /// <summary>The arguments of the last FeedShare, or null.</summary>
        public static FeedShareArguments LastFeedShare { get; private set; }
        /// <summary>How many times the app's activation was logged.</summary>
        public static int ActivateAppCount { get; private set; }

        static int posts;
        static HideUnityDelegate onHide;

        static FB() {
            Engine.Resetting += () => {
                IsInitialized = LoginFails = false;
                AccessToken.CurrentAccessToken = null;
                LastFeedShare = null;
                ActivateAppCount = posts = 0;
                onHide = null;
            };
        }

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        /// <summary>Initializes the SDK; onHideUnity is told when a dialog hides the game and shows it again.</summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null) {
            onHide = onHideUnity;
            Engine.Later(() => {
                IsInitialized = true;
                if (onInitComplete != null) onInitComplete();
            });
        }

        public static void ActivateApp() { ActivateAppCount++; }

        // A dialog over the game: the game is hidden until the next frame, when the dialog closes and answers.
        static void Dialog(Action answer) {
            if (onHide != null) onHide(false);
            Engine.Later(() => {
                if (onHide != null) onHide(true);
                answer();
            });
        }

        public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture,
                string mediaSource, FacebookDelegate<IShareResult> callback = null) {
            LastFeedShare = new FeedShareArguments {
                ToId = toId, Link = link, LinkName = linkName, LinkCaption = linkCaption,
                LinkDescription = linkDescription, Picture = picture, MediaSource = mediaSource
            };
            Dialog(() => {
                string error = IsInitialized ? null : "FB.Init() has not been called.";
                var result = new ShareResult(error, error == null ? "local-post-" + (++posts) : null);
                if (error == null) result.ResultDictionary["id"] = result.PostId;
                if (callback != null) callback(result);
            });
        }

        public class FeedShareArguments {
            public string ToId { get; internal set; }
            public Uri Link { get; internal set; }
            public string LinkName { get; internal set; }
            public string LinkCaption { get; internal set; }
            public string LinkDescription { get; internal set; }
            public Uri Picture { get; internal set; }
            public string MediaSource { get; internal set; }
        }
    }

    public class AccessToken {
        internal AccessToken(string tokenString, string userId, IEnumerable<string> permissions) {
            TokenString = tokenString;
            UserId = userId;
            Permissions = permissions;
        }

        /// <summary>The token of the player logged in, or null.</summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    class Result : IResult {
        public Result(string error) {
            Error = error;
            ResultDictionary = new Dictionary<string, object>();
        }

        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string RawResult {
            get { return JsonSerializer.Serialize(Error != null ? new Dictionary<string, object> { { "error", Error } } : ResultDictionary); }
        }
        public bool Cancelled { get { return false; } }
    }

    class ShareResult : Result, IShareResult {
        public ShareResult(string error, string postId) : base(error) { PostId = postId; }

        public string PostId { get; private set; }
    }
}
