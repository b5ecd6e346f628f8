// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms (ILocalUser, IUserProfile, IScore,
// ISocialPlatform). Social passes each call to Social.Active, the platform the game activated
// (GooglePlayGames.PlayGamesPlatform.Activate). Before that there is no platform on this machine:
// nobody signs in, scores aren't taken and no user is found.
using System;

namespace UnityEngine.SocialPlatforms {
    public interface IUserProfile {
        string id { get; }
        string userName { get; }
    }

    public interface ILocalUser : IUserProfile {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IScore {
        string userID { get; }
        int rank { get; }
        string formattedValue { get; }
    }

    public interface ISocialPlatform {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback);
    }
}

// Imported by SocialManager; nothing of it is used.
namespace UnityEngine.SocialPlatforms.GameCenter { }

namespace UnityEngine {
    using UnityEngine.SocialPlatforms;

    public static class Social {
        static ISocialPlatform active;

        static Social() { Engine.Resetting += () => active = null; }

        public static ISocialPlatform Active {
            get { return active ?? NoPlatform.Instance; }
            set { active = value; }
        }

        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
        public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) { Active.LoadUsers(userIDs, callback); }

        class NoPlatform : ISocialPlatform, ILocalUser {
            public static readonly NoPlatform Instance = new NoPlatform();
            public ILocalUser localUser { get { return this; } }
            public string id { get { return ""; } }
            public string userName { get { return ""; } }
            public bool authenticated { get { return false; } }
            public void Authenticate(Action<bool> callback) { callback(false); }
            public void ReportScore(long score, string board, Action<bool> callback) { callback(false); }
            public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) { callback(new IUserProfile[0]); }
        }
    }
}
