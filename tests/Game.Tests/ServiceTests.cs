/*
 * Checks the game's use of outside services: the expansion-file fetch at boot, Google Play sign-in
 * and leaderboards, Facebook sharing, GameAnalytics events and rating prompts. Static fields on
 * the SDK types used here set up each case (SignInRefused, LoginFails, LocalPlayerName, Answers)
 * and record what happened (FetchCount, LastFeedShare, RecordedEvents, PromptCount). Leaderboards
 * are read from and written to a tab-separated text file under dataPath, which Board seeds.
 */
using System;
using System.IO;
using System.Linq;
using Facebook.Unity;
using GameAnalyticsSDK;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ServiceTests : GameTest {
    [Fact] // J105
    public void BootFetchesAMissingExpansionFileThenOpensTheSplash() {
        Scenes.Register();
        int splashes = 0;
        Engine.SceneLoaded += n => { if (n == "SplashScreen") splashes++; };
        Engine.LoadScene("Boot");
        Engine.Step();
        Assert.Equal(1, splashes);
        // With no expansion path set, Boot opens the splash screen within one step and fetches
        // nothing.
        Assert.Equal(0, GooglePlayDownloader.FetchCount);

        Engine.Reset();
        // The scenes and the scene-loaded handler are set up again after the reset.
        Scenes.Register();
        string obb = Path.Combine(dataPath, "obb");
        Directory.CreateDirectory(obb);
        GooglePlayDownloader.ExpansionFilePath = obb;
        splashes = 0;
        Engine.SceneLoaded += n => { if (n == "SplashScreen") splashes++; };
        Engine.LoadScene("Boot");
        Engine.Run(2);
        Assert.Equal(1, GooglePlayDownloader.FetchCount);
        // With the expansion folder empty, one fetch is started and the splash screen waits.
        Assert.Equal(0, splashes);
        File.WriteAllText(Path.Combine(obb, "main.1.example.obb"), "assets");
        Engine.Run(0.6f);
        // Once a file appears in the folder, the splash screen opens within 0.6 seconds and no
        // second fetch is made.
        Assert.Equal(1, splashes);
        Assert.Equal(1, GooglePlayDownloader.FetchCount);
    }

    [Fact] // J107
    public void ARefusedSignInIsNotAskedAgainUntilThePlayerSignsIn() {
        PlayGamesPlatform.SignInRefused = true;
        Quiet();
        Assert.True(Gc.settings.SkipSignIn);
        // A refused sign-in is stored as the SkipSignIn preference set to 1, and cloud saving
        // stays uninitialised.
        Assert.Equal(1, PlayerPrefs.GetInt("SkipSignIn"));
        Assert.False(CloudSaveManager.Instance.IsInitialized);
        Assert.Empty(Engine.Exceptions);

        Engine.Reset();
        Quiet();
        Assert.False(Gc.Social.IsAuthenticated());
        bool? signedIn = null;
        Gc.Social.Authenticate(ok => signedIn = ok);
        // An explicit Authenticate call shows the activity indicator until the answer comes back.
        // Success clears the skip preference and starts cloud saving.
        Assert.True(Handheld.ActivityIndicatorShown);
        Engine.Run(0.1f);
        Assert.True(signedIn);
        Assert.False(Handheld.ActivityIndicatorShown);
        Assert.False(Gc.settings.SkipSignIn);
        Assert.Equal(0, PlayerPrefs.GetInt("SkipSignIn"));
        Assert.True(CloudSaveManager.Instance.IsInitialized);
    }

    void Board(params string[] lines) {
        string folder = Path.Combine(dataPath, "GooglePlayGames");
        Directory.CreateDirectory(folder);
        // Each row is leaderboard id, player id, name and score, tab separated, with the current
        // UTC ticks appended as a last field.
        File.WriteAllLines(Path.Combine(folder, "Leaderboards.txt"), lines.Select(l => l + "\t" + DateTime.UtcNow.Ticks));
    }

    [Fact] // J108
    public void ScoresComeBackRankedWithNamesAndThePlayerMarked() {
        Board("LB1\tu1\tAnn\t900", "LB1\tlocal-player\tMe\t800");
        PlayGamesPlatform.LocalPlayerName = "Me";
        Quiet();
        SocialManager.Score[] top = null, friends = null, empty = new SocialManager.Score[0];
        // Level 1 reads board LB1. The top scope ranks 900 above 800, and the row whose id is
        // local-player is marked as the player.
        Gc.Social.GetScores(1, SocialManager.LeaderboardScope.Top, (ok, s) => top = s);
        Gc.Social.GetScores(1, SocialManager.LeaderboardScope.Friends, (ok, s) => friends = s);
        // Level 3 has no rows. The callback overwrites the empty array with null, which is what is
        // asserted.
        Gc.Social.GetScores(3, SocialManager.LeaderboardScope.All, (ok, s) => empty = s);
        Engine.Run(0.1f);
        Assert.Equal(new[] { "1 Ann 900 False", "2 Me 800 True" }, top.Select(s => s.rank + " " + s.name + " " + s.score + " " + s.isPlayer));
        Assert.Equal("Me", friends.Single().name);
        Assert.Null(empty);

        Gc.Social.ReportScore(2, 500);
        // The file ends with three lines: the two seeded rows plus one for LB2. The last level's
        // report adds no line.
        Gc.Social.ReportScore(Gc.LevelData.Count - 1, 700);
        Engine.Run(0.1f);
        string[] kept = File.ReadAllLines(Path.Combine(dataPath, "GooglePlayGames", "Leaderboards.txt"));
        Assert.Contains(kept, l => l.StartsWith("LB2\tlocal-player\tMe\t500\t"));
        Assert.Equal(3, kept.Length);
    }

    [Fact] // J108
    public void ScoresThatCannotLoadAreAFailure() {
        PlayGamesPlatform.SignInRefused = true;
        Quiet();
        bool? loaded = null;
        Gc.Social.GetScores(1, SocialManager.LeaderboardScope.Top, (ok, s) => loaded = ok);
        Engine.Run(0.1f);
        // When signed out, loading scores calls back with false.
        Assert.False(loaded);
    }

    [Fact] // J108
    public void TheLeaderboardPanelShowsTheLastTabAskedFor() {
        Board("LB1\tu1\tAnn\t900", "LB1\tlocal-player\tMe\t800");
        PlayLevel();
        var panel = ((GameObject)UnityEngine.Object.Instantiate(Find<LevelEnd>().leaderboardPrefab)).GetComponent<LeaderboardPanel>();
        panel.Show(1);
        Click(panel, "FriendsTab");
        Engine.Run(0.1f);
        Transform row = panel.content.Cast<Transform>().Single();
        // The friends tab for level 1 shows the single player row, score 800, with its rank drawn
        // in the panel's player colour.
        Assert.Equal("800", TextAt(row, "Score"));
        Assert.Equal(panel.playerColor, row.Find("Rank").GetComponent<Text>().color);
        Assert.False(panel.emptyText.gameObject.activeSelf);

        panel.Show(2);
        Engine.Run(0.1f);
        // Level 2 has no rows, so the list is empty and the empty text is shown.
        Assert.Empty(panel.content.Cast<Transform>());
        Assert.True(panel.emptyText.gameObject.activeSelf);
    }

    [Fact] // J109
    public void ShareLogsInFirstThenPostsTheFeed() {
        FacebookManager fb = Built<FacebookManager>(f => f.shareUrl = "https://example.com/game");
        Assert.True(FB.IsInitialized);
        FB.LoginFails = true;
        fb.Share("T", "D");
        Engine.Run(0.1f);
        // Share logs in first; when the login fails, no feed post is made.
        Assert.Null(FB.LastFeedShare);

        FB.LoginFails = false;
        fb.Share("T", "D");
        Engine.Run(0.1f);
        // After a successful login, the token carries these three permissions, and the feed post
        // uses the share URL and the two given texts.
        Assert.Equal(new[] { "public_profile", "email", "user_friends" }, AccessToken.CurrentAccessToken.Permissions);
        Assert.Equal("https://example.com/game", FB.LastFeedShare.Link.ToString());
        Assert.Equal(new[] { "T", "D" }, new[] { FB.LastFeedShare.LinkName, FB.LastFeedShare.LinkCaption });

        int activations = FB.ActivateAppCount;
        Engine.Build(() => Make<FacebookManager>());
        // Creating another manager calls ActivateApp once more.
        Assert.Equal(activations + 1, FB.ActivateAppCount);
        fb.Share("T", "D");
        // Share sets the time scale to 0, and one engine step later it is back to 1.
        Assert.Equal(0f, Time.timeScale);
        Engine.Step();
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact] // J110
    public void AnalyticsEventsAreSentOnlyWhileEnabled() {
        Open("SplashScreen");
        Engine.Step();
        GameObject ga = Find<SplashScreen>().analytics;
        Assert.True(ga.activeSelf);
        Analytics.LevelComplete("L1", 300);
        Analytics.IntroWatched(50);
        // IntroWatched has an empty status, hence the double space before its value.
        Assert.Equal(new[] { "L1 Complete 300", "IntroMovieWatched  50" }, GameAnalytics.RecordedEvents.Select(e => e.EventId + " " + e.Status + " " + e.Value));

        Gc.settings.AnalyticsEnabled = false;
        Assert.False(ga.activeSelf);
        Analytics.LevelFailed("L1", DeathReason.Crash, 3);
        Analytics.ObjectiveComplete("L1", 2);
        Analytics.IntroWatched(50);
        // While analytics are disabled, the three events above are dropped and the count stays at
        // 2.
        Assert.Equal(2, GameAnalytics.RecordedEvents.Count);

        Engine.Reset();
        Open("SplashScreen");
        Engine.Step();
        // After a restart the splash screen's analytics object starts off, so the disabled setting
        // was kept.
        Assert.False(Find<SplashScreen>().analytics.activeSelf);
    }

    [Fact] // J110
    public void AnalyticsAreSwitchedOffFromTheMenuOptions() {
        Open("SplashScreen");
        GameObject ga = Find<SplashScreen>().analytics;
        // The splash screen moves on to the main menu by itself within 15 seconds.
        Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MainMenu", 15));
        Find<MainMenu>().OnOptionsPressed();
        Engine.Run(0.6f);
        GameObject.Find("AnalyticsToggle").GetComponent<Toggle>().isOn = false;
        Assert.False(Gc.settings.AnalyticsEnabled);
        Assert.False(ga.activeSelf);
    }

    [Fact] // J111
    public void RatingUsesTheStoreThatInstalledTheGame() {
        // The installer package name returned for the Android call decides the store the rating
        // prompt opens.
        AndroidJavaObject.Answers["getInstallerPackageName"] = "com.amazon.venezia";
        Open("SplashScreen");
        var rate = Find<UniRate>();
        Find<SplashScreen>().OnButton();
        Engine.Step();
        Assert.True(rate.enabled);
        Assert.Equal(UniRateMarketType.AmazonAppstore, rate.marketType);
    }

    int PromptsAtTheEndOf(string level, bool rated = false) {
        // Each call first checks that the previous run raised no exception, then resets the
        // engine. It plays the level with a rate component whose ratedAnyVersion is given,
        // finishes and debriefs, and returns the prompt count.
        Assert.Empty(Engine.Exceptions);
        Engine.Reset();
        PlayLevel(level);
        Engine.Build(() => Make<UniRate>().ratedAnyVersion = rated);
        CrossTheLine();
        Debrief();
        Engine.Run(1);
        return UniRate.PromptCount;
    }

    [Fact] // J111
    public void TheDebriefAsksForARatingFromLevelTwelveUntilRated() {
        // Finishing L12 prompts once, L11 does not, and L12 does not once the game has been rated.
        Assert.Equal(1, PromptsAtTheEndOf("L12"));
        Assert.Equal(0, PromptsAtTheEndOf("L11"));
        Assert.Equal(0, PromptsAtTheEndOf("L12", true));
    }
}
