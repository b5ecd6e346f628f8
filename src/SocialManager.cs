/*
 * Wraps Google Play Games sign-in and leaderboards for a Unity game in a lazily created singleton
 * that survives scene loads. Initialize configures and activates the platform, then tries a
 * sign-in unless settings say to skip it. Both sign-in paths report through CheckAuthentication,
 * which stops the loading indicator, saves the skip setting and notifies listeners. Scores are
 * loaded from each level's leaderboard id and matched with user profiles before being returned as
 * Score records.
 */
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class SocialManager : MonoBehaviour {
	public Action<bool> onAuthentication;

	private bool _isInitialized = false;

	public class Score {
		public int rank;
		public string name;
		public string score;
		public bool isPlayer;
	}

	public enum LeaderboardScope {
		All,
		Friends,
		Top
	}

	public static SocialManager _instance = null;

	/// <summary>
	/// Creates the GameObject and component on the first call; GetInstance instead returns null
	/// until this has run.
	/// </summary>
	public static SocialManager Instance() {
		if (SocialManager._instance == null) {
			GameObject go = new GameObject("SocialManager");

			SocialManager._instance = go.AddComponent<SocialManager>();

			DontDestroyOnLoad(go);
		}

		return SocialManager._instance;
	}

	public static SocialManager GetInstance() {
		return SocialManager._instance;
	}

		public void Initialize () {
			PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder ()
			.EnableSavedGames ()
			.Build ();

			PlayGamesPlatform.InitializeInstance (config);

			// Activate the Google Play Games platform
			PlayGamesPlatform.Activate ();

			if(!GameController.instance.settings.SkipSignIn) {
				Social.localUser.Authenticate ((bool success) => {
					CheckAuthentication(success);
				});
			}

			_isInitialized = true;
		}

		public bool IsInitialized() {
			return _isInitialized;
		}

		public void Authenticate(Action<bool> onComplete) {
			// show loading icon, before a sign-in that answers at once can stop it
			Handheld.SetActivityIndicatorStyle (AndroidActivityIndicatorStyle.Large);
			Handheld.StartActivityIndicator();

			Social.localUser.Authenticate((bool success) => {
				CheckAuthentication(success, onComplete);
			});
		}

		public void SignOut() {
			PlayGamesPlatform.Instance.SignOut();
		}

		public bool IsAuthenticated() {
			return Social.localUser.authenticated;
		}


		/// <summary>
		/// onComplete is null for the sign-in started by Initialize, so only onAuthentication hears
		/// that result.
		/// </summary>
		private void CheckAuthentication(bool success, Action<bool> onComplete = null) {
			Handheld.StopActivityIndicator();

			// A failed sign-in sets SkipSignIn so the next Initialize won't prompt; a later
			// success clears it.
			GameController.instance.settings.SkipSignIn = !success;
			GameController.instance.settings.SavePreferences();

			if(onComplete != null) {
				onComplete(success);
			}

			if(onAuthentication != null) {
				onAuthentication(success);
			}
		}


		private string GetLeaderboardId(int levelNumber) {
			return GameController.instance.LevelData[levelNumber].googlePlayLeaderboardId;
		}

		public void ReportScore(int levelNumber, int score) {
			string id = GetLeaderboardId (levelNumber);
			// Nothing is reported when the level's leaderboard id is empty or the player is not
			// signed in.
			if (id != string.Empty && Social.localUser.authenticated) {
				Social.ReportScore (score, id, success => {
					return;
				});
			}
		}

	public void ShowDefaultLeaderboardForLevel (int levelNumber) {
	}

		public void GetScores(int levelNumber, LeaderboardScope scope, Action<bool, Score[]> onComplete) {
			// A load that isn't valid is a failure, not an empty board.
			Action<LeaderboardScoreData> onScores = (LeaderboardScoreData data) => {
				if (!data.Valid) {
					onComplete(false, null);
					return;
				}
				ProcessScores(data.Scores, onComplete);
			};
			// The other two scopes center ten entries on the player, with All reading public
			// scores and Friends social ones.
			if (scope == LeaderboardScope.Top) {
				PlayGamesPlatform.Instance.LoadScores(GetLeaderboardId(levelNumber), LeaderboardStart.TopScores, 
					10, LeaderboardCollection.Public, LeaderboardTimeSpan.AllTime, 
					onScores);
			} else {
				PlayGamesPlatform.Instance.LoadScores (GetLeaderboardId(levelNumber), LeaderboardStart.PlayerCentered, 
					10, scope == LeaderboardScope.All ? LeaderboardCollection.Public : LeaderboardCollection.Social, 
					LeaderboardTimeSpan.AllTime, onScores);
			}
		}

		private void ProcessScores(IScore[] result, Action<bool, Score[]> onComplete) {
			if (result == null || result.Length == 0) {
				// A missing or empty list counts as success with null scores rather than an empty
				// array, so callers must handle null.
				onComplete(true, null);
				return;
			}

			string[] userIds = new string[result.Length];
			for (int i = 0; i < result.Length; i++) {
				userIds[i] = result[i].userID;
			}

			// Profiles load in one batch for all score owners; an entry with no matching profile
			// keeps a null name.
			Social.LoadUsers(userIds, profiles => {
				Score[] scores = new Score[result.Length];
				for(int i = 0; i < result.Length; i++) {
				scores[i] = new Score();

				scores[i].rank = result[i].rank;

				for (int k = 0; k < profiles.Length; k++) {
					if (profiles[k].id == result[i].userID) {
						scores[i].name = profiles[k].userName;
						break;
					}
				}

				scores[i].score = result[i].formattedValue;

				// Only the entry whose user id equals the signed-in user's id is flagged as the
				// player.
				if (result[i].userID == Social.localUser.id) {
					scores[i].isPlayer = true;
				}
			}
			onComplete(true, scores);
			});
		}
	}
