// Stand-in for the saved games of the Google Play Games plug-in (GooglePlayGames.BasicApi.SavedGame),
// reached through PlayGamesPlatform.Instance.SavedGame: named byte arrays of the signed-in player, kept
// on this machine in <persistentDataPath>/GooglePlayGames/SavedGames/<player id>/<filename>. It needs a
// signed-in player and EnableSavedGames in the configuration. Each answer comes through the callback in
// the next frame, after Update.
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

namespace GooglePlayGames.BasicApi.SavedGame {
    /// <summary>
    /// The statuses here lack the plug-in's TimeoutError, so callers never see a timeout from this
    /// stub.
    /// </summary>
    public enum SavedGameRequestStatus { Success, InternalError, AuthenticationError, BadInputError }

    /// <summary>An opened saved game.</summary>
    public interface ISavedGameMetadata {
        /// <summary>
        /// The stub's metadata has only Filename and LastModifiedTimestamp; the plug-in's also has
        /// IsOpen, Description, CoverImageURL and TotalTimePlayed.
        /// </summary>
        string Filename { get; }
        /// <summary>When its data was last committed; DateTime.MinValue if never.</summary>
        DateTime LastModifiedTimestamp { get; }
    }

    public class SavedGameClient {
        readonly PlayGamesPlatform platform;

        internal SavedGameClient(PlayGamesPlatform platform) { this.platform = platform; }

        /// <summary>Opens the saved game of that name (1 to 100 of a-z A-Z 0-9 - . _ ~), new or not.</summary>
        public void Open(string filename, Action<SavedGameRequestStatus, ISavedGameMetadata> callback) {
            PlayGamesPlatform.Later(() => {
                SavedGameRequestStatus status = Check(filename);
                Metadata game = null;
                if (status == SavedGameRequestStatus.Success) {
                    game = new Metadata { Filename = filename, player = platform.SignedInPlayer };
                    string file = PathOf(game);
                    game.LastModifiedTimestamp = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
                }
                callback(status, game);
            });
        }

        /// <summary>The game's data; empty if nothing was committed yet.</summary>
        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> callback) {
            PlayGamesPlatform.Later(() => {
                SavedGameRequestStatus status = Check(metadata);
                byte[] data = null;
                if (status == SavedGameRequestStatus.Success) {
                    string file = PathOf((Metadata)metadata);
                    try { data = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0]; }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { status = SavedGameRequestStatus.InternalError; }
                }
                callback(status, data);
            });
        }

        /// <summary>Replaces the game's data; answers with its new metadata.</summary>
        public void CommitUpdate(ISavedGameMetadata metadata, byte[] data, Action<SavedGameRequestStatus, ISavedGameMetadata> callback) {
            PlayGamesPlatform.Later(() => {
                SavedGameRequestStatus status = data == null ? SavedGameRequestStatus.BadInputError : Check(metadata);
                Metadata game = null;
                if (status == SavedGameRequestStatus.Success) {
                    var old = (Metadata)metadata;
                    game = new Metadata { Filename = old.Filename, player = old.player };
                    string file = PathOf(game);
                    try {
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        File.WriteAllBytes(file, data);
                        game.LastModifiedTimestamp = File.GetLastWriteTimeUtc(file);
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) {
                        status = SavedGameRequestStatus.InternalError;
                        game = null;
                    }
                }
                callback(status, game);
            });
        }

        SavedGameRequestStatus Check(string filename) {
            if (!platform.Configuration.SavedGamesEnabled) {
                Debug.LogError("Saved games are not enabled in the PlayGamesClientConfiguration.");
                return SavedGameRequestStatus.InternalError;
            }
            if (platform.SignedInPlayer == null) return SavedGameRequestStatus.AuthenticationError;
            if (filename == null || !Regex.IsMatch(filename, @"^[a-zA-Z0-9\-._~]{1,100}$") || filename.Trim('.') == "") return SavedGameRequestStatus.BadInputError;
            return SavedGameRequestStatus.Success;
        }

        SavedGameRequestStatus Check(ISavedGameMetadata metadata) {
            var game = metadata as Metadata;
            if (game == null) return SavedGameRequestStatus.BadInputError;
            SavedGameRequestStatus status = Check(game.Filename);
            if (status == SavedGameRequestStatus.Success && game.player != platform.SignedInPlayer) return SavedGameRequestStatus.AuthenticationError;
            return status;
        }

        static string PathOf(Metadata game) {
            return Path.Combine(PlayGamesPlatform.DataFolder, "SavedGames", Uri.EscapeDataString(game.player), game.Filename);
        }

        class Metadata : ISavedGameMetadata {
            internal string player;
            public string Filename { get; set; }
            public DateTime LastModifiedTimestamp { get; set; }
        }
    }
}
