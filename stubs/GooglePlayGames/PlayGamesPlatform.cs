// Stand-in for the Google Play Games plug-in (GooglePlayGames, GooglePlayGames.BasicApi): a platform for
// UnityEngine.Social that signs in the local player of this machine (no real account), keeps the scores
// reported in a file, <persistentDataPath>/GooglePlayGames/Leaderboards.txt (one line per leaderboard
// and player: the player's best), and keeps saved games beside it (SavedGame.cs). As the plug-in does,
// it answers on the game's thread in a later frame: every callback runs in the next frame, after Update.
// Nothing reaches a network.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames {
    public class PlayGamesPlatform : ISocialPlatform {
        /// <summary>Test hook: sign-in is refused (the player cancels, say).</summary>
        public static bool SignInRefused;
        /// <summary>Test hook: the player who signs in; by default the user of this machine.</summary>
        public static string LocalPlayerId = DefaultPlayerId, LocalPlayerName = Environment.UserName;

        const string DefaultPlayerId = "local-player";
        static PlayGamesPlatform instance;
        readonly LocalUser user = new LocalUser();

        static PlayGamesPlatform() {
            Engine.Resetting += () => {
                instance = null;
                SignInRefused = false;
                LocalPlayerId = DefaultPlayerId;
                LocalPlayerName = Environment.UserName;
            };
        }

        PlayGamesPlatform(PlayGamesClientConfiguration configuration) {
            Configuration = configuration;
            SavedGame = new SavedGameClient(this);
        }

        internal PlayGamesClientConfiguration Configuration { get; private set; }

        public static PlayGamesPlatform Instance {
            get { return instance ?? (instance = new PlayGamesPlatform(new PlayGamesClientConfiguration.Builder().Build())); }
        }

        /// <summary>Makes the platform with this configuration; once made, it keeps its first one.</summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration) {
            if (instance != null) Debug.LogWarning("PlayGamesPlatform already initialized; the new configuration is ignored.");
            else instance = new PlayGamesPlatform(configuration);
        }

        /// <summary>Makes Social use this platform.</summary>
        public static PlayGamesPlatform Activate() {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser { get { return user; } }

        /// <summary>The player's saved games (needs EnableSavedGames in the configuration).</summary>
        public SavedGameClient SavedGame { get; private set; }

        /// <summary>The id of the player signed in, or null.</summary>
        internal string SignedInPlayer { get { return user.authenticated ? user.id : null; } }

        public void SignOut() { user.SignOut(); }

        public void ReportScore(long score, string board, Action<bool> callback) {
            Later(() => {
                bool ok = user.authenticated && !string.IsNullOrEmpty(board);
                if (ok) {
                    List<Score> all = ReadScores();
                    Score mine = all.Find(s => s.board == board && s.userID == user.id);
                    if (mine == null) all.Add(mine = new Score { board = board, userID = user.id, value = long.MinValue });
                    if (score > mine.value) {
                        mine.value = score;
                        mine.date = DateTime.UtcNow;
                    }
                    mine.userName = user.userName;
                    WriteScores(all);
                }
                if (callback != null) callback(ok);
            });
        }

        /// <summary>Scores of a board, best first (ties: earliest first). Public: every player of this
        /// machine; Social: the player's circles, where only the player is. PlayerCentered: rowCount rows
        /// around the player (from the top if the player has no score). Not valid, and empty, when not signed
        /// in (the plug-in answers NotAuthorized). The scores kept are all-time bests.</summary>
        public void LoadScores(string leaderboardId, LeaderboardStart start, int rowCount, LeaderboardCollection collection,
                LeaderboardTimeSpan timeSpan, Action<LeaderboardScoreData> callback) {
            Later(() => {
                List<Score> board = !user.authenticated ? new List<Score>() : ReadScores()
                    .Where(s => s.board == leaderboardId && (collection == LeaderboardCollection.Public || s.userID == user.id))
                    .OrderByDescending(s => s.value).ThenBy(s => s.date).ToList();
                for (int i = 0; i < board.Count; i++) board[i].rank = i + 1;
                int first = 0, me = board.FindIndex(s => s.userID == user.id);
                if (start == LeaderboardStart.PlayerCentered && me >= 0) first = Math.Max(0, Math.Min(me - rowCount / 2, board.Count - rowCount));
                callback(new LeaderboardScoreData(board.Skip(first).Take(rowCount).ToArray<IScore>(), user.authenticated));
            });
        }

        /// <summary>The profiles of the players asked for that this machine knows (signed in only).</summary>
        public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) {
            Later(() => {
                var names = new Dictionary<string, string>();
                if (user.authenticated) {
                    foreach (Score s in ReadScores()) names[s.userID] = s.userName;
                    names[user.id] = user.userName;
                }
                callback(userIDs.Distinct().Where(names.ContainsKey).Select(id => (IUserProfile)new Profile { id = id, userName = names[id] }).ToArray());
            });
        }

        // ---------------------------------------------------------------- answers in the next frame

        internal static void Later(Action answer) { Engine.Later(answer); }

        // ---------------------------------------------------------------- players and scores

        /// <summary>The plug-in's folder in Application.persistentDataPath.</summary>
        internal static string DataFolder {
            get {
                string folder = Path.Combine(Application.persistentDataPath, "GooglePlayGames");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        static string ScoresFile { get { return Path.Combine(DataFolder, "Leaderboards.txt"); } }

        // A line: board, player id, player name, value, time (UTC ticks), tab-separated and escaped.
        static List<Score> ReadScores() {
            var list = new List<Score>();
            if (!File.Exists(ScoresFile)) return list;
            foreach (string line in File.ReadAllLines(ScoresFile)) {
                string[] p = line.Split('\t');
                if (p.Length < 5) continue;
                list.Add(new Score {
                    board = Uri.UnescapeDataString(p[0]), userID = Uri.UnescapeDataString(p[1]), userName = Uri.UnescapeDataString(p[2]),
                    value = long.Parse(p[3], CultureInfo.InvariantCulture), date = new DateTime(long.Parse(p[4], CultureInfo.InvariantCulture), DateTimeKind.Utc)
                });
            }
            return list;
        }

        static void WriteScores(List<Score> scores) {
            File.WriteAllLines(ScoresFile, scores.Select(s => string.Join("\t", Uri.EscapeDataString(s.board), Uri.EscapeDataString(s.userID),
                Uri.EscapeDataString(s.userName ?? ""), s.value.ToString(CultureInfo.InvariantCulture), s.date.Ticks.ToString(CultureInfo.InvariantCulture))));
        }

        class Profile : IUserProfile {
            public string id { get; set; }
            public string userName { get; set; }
        }

        class LocalUser : Profile, ILocalUser {
            public LocalUser() { id = userName = ""; }

            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback) {
                Later(() => {
                    if (!authenticated && !SignInRefused) {
                        authenticated = true;
                        id = LocalPlayerId;
                        userName = LocalPlayerName;
                    }
                    callback(authenticated);
                });
            }

            public void SignOut() {
                authenticated = false;
                id = userName = "";
            }
        }

        class Score : IScore {
            public string board, userID, userName;
            public long value;
            public DateTime date;
            string IScore.userID { get { return userID; } }
            public int rank { get; set; }
            public string formattedValue { get { return value.ToString(CultureInfo.InvariantCulture); } }
        }
    }
}

namespace GooglePlayGames.BasicApi {
    public enum LeaderboardStart { TopScores, PlayerCentered }
    public enum LeaderboardCollection { Public, Social }
    public enum LeaderboardTimeSpan { AllTime }

    public class LeaderboardScoreData {
        internal LeaderboardScoreData(IScore[] scores, bool valid) {
            Scores = scores;
            Valid = valid;
        }

        public IScore[] Scores { get; private set; }
        /// <summary>False when the scores couldn't be loaded.</summary>
        public bool Valid { get; private set; }
    }

    public class PlayGamesClientConfiguration {
        internal bool SavedGamesEnabled { get; private set; }

        public class Builder {
            bool savedGames;

            public Builder EnableSavedGames() {
                savedGames = true;
                return this;
            }

            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration { SavedGamesEnabled = savedGames }; }
        }
    }
}
