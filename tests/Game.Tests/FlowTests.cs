/*
 * Drives the game through the test engine to check the flow between scenes and the rules of play:
 * splash-to-menu timing, one persistent controller, escape handling, play-time counting, level
 * loading and the menu briefing, the zeppelin swap, scoring and combo, level end, boss ending,
 * death and audio pooling. Each test builds on GameTest's helpers and advances game time with
 * Engine.Run, Step or RunUntil. Results are read from the save file, analytics records and UI
 * objects.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FlowTests : GameTest {
    /// <summary>
    /// Counts the analytics progression events of one status recorded so far.
    /// </summary>
    static int Count(GAProgressionStatus status) { return GameAnalytics.RecordedEvents.Count(e => e.Status == status); }

    /// <summary>
    /// Opens the splash scene and shortens both its fade and logo times to 0.1 s; the time windows
    /// asserted below rest on these values.
    /// </summary>
    static SplashScreen Splash() {
        Open("SplashScreen");
        var s = Find<SplashScreen>();
        s.fadeTime = s.logoShowDuration = 0.1f;
        return s;
    }

    /// <summary>
    /// Runs the engine for up to 15 s until the main menu is loaded, failing otherwise, and returns
    /// the game time at that moment for the caller to bound.
    /// </summary>
    static float TimeToMenu() {
        Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MainMenu", 15));
        return Time.time;
    }

    [Fact] // J1
    public void SplashShowsTheLogosThenOpensTheMenu() {
        Splash();
        Assert.InRange(TimeToMenu(), 1.05f, 1.25f);
    }

    [Fact] // J1
    public void SplashWaitsTenSecondsForACloudSaveThatNeverComes() {
        // A save name that matches no cloud save. The indicator is still up at 5 s, and the menu
        // arrives about ten seconds later than in the plain case (11.05 to 11.25 s against 1.05 to
        // 1.25 s), with the indicator hidden by then.
        PlayerPrefs.SetString("SaveGameName", "not a saved game name");
        Splash();
        Engine.Run(5);
        Assert.True(Handheld.ActivityIndicatorShown);
        Assert.InRange(TimeToMenu(), 11.05f, 11.25f);
        Assert.False(Handheld.ActivityIndicatorShown);
    }

    [Fact] // J1
    public void SkippingTheLogosOrSigningOutLeavesAtOnce() {
        Splash();
        Engine.Run(0.2f);
        // Clicked at 0.2 s, the skip must reach the menu within 0.05 s, so it does not wait out
        // the logo time.
        Click("SplashCanvas/SkipButton");
        Assert.InRange(TimeToMenu(), 0.2f, 0.25f);

        // Checked here because Engine.Reset comes next, and Dispose only sees the exceptions
        // present when it runs.
        Assert.Empty(Engine.Exceptions);
        Engine.Reset();
        // With sign-in skipped, the unknown cloud save name causes no wait: the menu comes in the
        // plain 1.05 to 1.25 s window.
        PlayerPrefs.SetInt("SkipSignIn", 1);
        PlayerPrefs.SetString("SaveGameName", "not a saved game name");
        Splash();
        Assert.InRange(TimeToMenu(), 1.05f, 1.25f);
    }

    [Fact] // J2
    public void OneControllerStartsALevelOpenedDirectly() {
        // Set to -1 first, so the 60 read afterwards shows that opening the level set the frame
        // rate.
        Application.targetFrameRate = -1;
        PlayLevel();
        Assert.Equal(60, Application.targetFrameRate);
        Assert.Equal(0.75f, AudioListener.volume);
        Assert.Equal(2, Gc.settings.SavedGame.version);
        Assert.Equal(1, Gc.selectedLevel);
        GameController first = Gc;
        // Building the persistent objects again and stepping a frame must leave the first
        // controller as the only one, still playing.
        Engine.Build(Scenes.Persistent);
        Engine.Step();
        Assert.Same(first, Object.FindObjectsOfType<GameController>().Single());
        Assert.Equal(GameState.Playing, first.gameState);
    }

    [Fact] // J6
    public void EscapeQuitsInSceneZeroAndGoesBackToTheMenuOnceElsewhere() {
        // Escape in the scene named Zero requests quitting instead of loading the menu.
        Quiet("Zero");
        Input.SetKey(KeyCode.Escape, true);
        Engine.Step();
        Assert.True(Engine.QuitRequested);
        Assert.Empty(Engine.Exceptions);

        // A fresh engine with the game's scenes registered, so the menu can be loaded from Level3.
        Engine.Reset();
        Scenes.Register();
        Quiet("Level3");
        Gc.selectedLevel = 2;
        int menus = 0;
        // Although the key stays held for half a second, the menu loads once, selected level 2 is
        // saved as last played, and no quit is requested.
        Engine.SceneLoaded += n => { if (n == "MainMenu") menus++; };
        Input.SetKey(KeyCode.Escape, true);
        Engine.Run(0.5f);
        Assert.Equal(1, menus);
        Assert.Equal(2, SavedFile().lastPlayedLevelIndex);
        Assert.False(Engine.QuitRequested);
    }

    [Fact] // J13
    public void PlayTimeCountsOnlyWhileTheGameIsInFront() {
        Quiet();
        // This first call restarts the count, so the 0.1 s spent opening the scene is not included
        // in the total checked later.
        Gc.TimePlayedSinceLastCheck();
        string file = SaveFile;
        // 30 s in front. The first pause writes no save file, but the pause after a further 40 s
        // does.
        Engine.Run(30, 0.5f);
        Engine.Pause(true);
        Assert.False(File.Exists(file));
        Engine.Pause(false);
        Engine.Run(40, 0.5f);
        Engine.Pause(true);
        Assert.True(File.Exists(file));
        // The 130 s run while paused is not counted: 30 + 40 + 10 = 80 s is expected, and the next
        // call returns about 0 because each call restarts the count.
        Engine.Run(130, 0.5f);
        Engine.Pause(false);
        Engine.Run(10, 0.5f);
        Assert.InRange(Gc.TimePlayedSinceLastCheck(), 79.9f, 80.1f);
        Assert.InRange(Gc.TimePlayedSinceLastCheck(), 0f, 0.01f);

        // Quitting writes the save file again, even after it was deleted.
        File.Delete(file);
        Application.Quit();
        Assert.True(File.Exists(file));
    }

    [Fact] // J15
    public void LoadingALevelFadesToWhiteAndTurnsTheGauge() {
        PlayLevel();
        var needle = Gc.transform.Find("LoadingGauge/Needle");
        var hint = Gc.transform.Find("LoadingHint").GetComponent<Text>();
        // Level index 3 is saved as last played at once, before the scene changes.
        Gc.LoadLevel(3);
        Assert.Equal(3, SavedFile().lastPlayedLevelIndex);
        var angles = new List<float>();
        float clear = -1, white = -1;
        // Each frame, until L3 loads within 1 s, this notes when the loading screen first becomes
        // fully transparent, then when it first turns opaque white, and samples the needle's z
        // angle.
        Assert.True(Engine.RunUntil(() => {
            if (clear < 0 && Gc.loadingScreen.color.a == 0) clear = Time.unscaledTime;
            if (clear >= 0 && white < 0 && Gc.loadingScreen.color == Color.white) white = Time.unscaledTime;
            angles.Add(needle.rotation.eulerAngles.z);
            return Application.loadedLevelName == "L3";
        }, 1));
        // The fade from clear to white takes about 0.3 s of unscaled time. The needle must pass
        // 46.5 degrees, and the hint must be one of the localized texts Hint.1 to Hint.5.
        Assert.InRange(white - clear, 0.29f, 0.32f);
        Assert.Contains(angles, a => Mathf.Abs(a - 46.5f) < 0.01f);
        Assert.Contains(hint.text, Enumerable.Range(1, 5).Select(i => SmartLocalization.LanguageManager.Instance.GetTextValue("Hint." + i)));
        Assert.True(Engine.RunUntil(() => Gc.gameState == GameState.Playing && !Gc.loadingScreen.enabled, 3));
    }

    [Fact] // J15
    public void OnlyRegularLevelsAreRememberedAndTheMenuOpensWhereAsked() {
        Scenes.Register();
        Quiet();
        // The last level data entry opens the Tutorial scene, and loading it leaves
        // LastPlayedLevel at 0.
        Gc.LoadLevel(Gc.LevelData.Count - 1);
        Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Tutorial", 2));
        Assert.Equal(0, Gc.settings.LastPlayedLevel);

        Engine.Run(1);
        // Asking for the briefing at index 4 must open the menu on L4's briefing.
        Gc.LoadMainMenu(MainMenuLoadState.ShowBriefing, 4);
        MenuOpensOnTheBriefingOf("L4");
    }

    /// <summary>
    /// Waits for the main menu, then for the levels panel to show the briefing with the loading
    /// screen gone. It then compares the briefing title with the given level's localized title.
    /// </summary>
    static void MenuOpensOnTheBriefingOf(string level) {
        Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MainMenu", 2));
        var levels = Find<LevelsPanel>();
        Assert.True(Engine.RunUntil(() => levels.briefingPanel.activeSelf && !Gc.loadingScreen.enabled, 3));
        Assert.Equal(SmartLocalization.LanguageManager.Instance.GetTextValue("Level." + level + ".Title"), levels.briefingTitle.text);
    }

    [Fact] // J16
    public void StartingALevelSwapsInTheSkinAndShowsTheSavedBananas() {
        // One saved level, L1, with its first two bananas taken; the HUD must show exactly those
        // two.
        WriteSave(null, "TTFFF");
        Open("L1");
        // These edits go to the scene's zeppelin before the level starts. The asserts show it is
        // replaced by another object that keeps these values, and that the original is destroyed.
        var placeholder = GameObject.Find("Zeppelin").GetComponent<Zeppelin>();
        placeholder.maxYPos = 12;
        placeholder.bossFightMode = true;
        placeholder.bombType1Prefab = Prefabs.MegaBomb;
        placeholder.GetComponent<SpriteRenderer>().color = Color.red;
        var states = new List<GameState>();
        // While the level starts, only Prewarming and then Playing may be raised.
        global::Events.instance.AddListener<GameStateChangedEvent>(e => states.Add(e.state));
        Assert.True(Engine.RunUntil(() => Gc.gameState == GameState.Playing, 3));

        Zeppelin z = Gc.zeppelin;
        Assert.NotSame(placeholder, z);
        Assert.False(placeholder);
        Assert.Equal(12, z.maxYPos);
        Assert.True(z.bossFightMode);
        Assert.Same(Prefabs.MegaBomb, z.bombType1Prefab);
        Assert.Equal(Color.red, z.GetComponent<SpriteRenderer>().color);
        Assert.Equal(new[] { GameState.Prewarming, GameState.Playing }, states);
        Assert.Equal(2, HudBananas());
    }

    [Fact] // J17
    public void PlayerHitsScoreByDistanceAndCombo() {
        PlayLevel();
        // A player bomb that travelled 13 units. Base 10 scores 150 at combo 1, then 300 after the
        // combo shows X 2, so the score is 450. A base of -3 gives -30, leaving 420 with the
        // display at X 2.
        var hit = new Damage { type = DamageType.Bomb, owner = Gc.zeppelin.gameObject, startPosition = Vector3.zero, position = new Vector3(13, 0, 0) };
        Assert.Equal(150, Gc.CalculateScore(hit, 10));
        Assert.Equal("X 2", UICanvas.Instance.multiplierDisplay.text);
        Assert.Equal(300, Gc.CalculateScore(hit, 10));
        Assert.Equal(450, Gc.score);
        Assert.Equal("450", UICanvas.Instance.scoreDisplay.text);
        Assert.Equal(-30, Gc.CalculateScore(hit, -3));
        Assert.Equal("X 2", UICanvas.Instance.multiplierDisplay.text);
        Assert.Equal(420, Gc.score);
    }

    [Fact] // J17
    public void ComboStaysWithinOneToFiveAndOthersScoreOnlyForWoodcutters() {
        PlayLevel();
        // At 30 units, a base of 1 is worth 20 per combo step. Six hits add 20 × (1+2+3+4+5+5)
        // because the combo stops at 5.
        var hit = new Damage { type = DamageType.Bomb, owner = Gc.zeppelin.gameObject, startPosition = Vector3.zero, position = new Vector3(30, 0, 0) };
        for (int i = 0; i < 6; i++) Gc.CalculateScore(hit, 1);
        Assert.Equal(5, Gc.multiplier);
        Assert.Equal("X 5", UICanvas.Instance.multiplierDisplay.text);
        Assert.Equal(20 * (1 + 2 + 3 + 4 + 5 + 5), Gc.score);
        // A negative hit with a third argument of 9 drops the combo back to 1.
        Gc.CalculateScore(hit, -1, 9);
        Assert.Equal(1, Gc.multiplier);

        int before = Gc.score;
        // A hit owned by another object returns its 150 but adds to the score only once its type
        // is Woodcutter. A base of 0 scores 0, and the combo stays at 1.
        var other = new Damage { type = DamageType.Bomb, owner = new GameObject("Enemy"), position = new Vector3(13, 0, 0) };
        Assert.Equal(150, Gc.CalculateScore(other, 10));
        Assert.Equal(before, Gc.score);
        Assert.Equal(0, Gc.CalculateScore(hit, 0));
        other.type = DamageType.Woodcutter;
        Gc.CalculateScore(other, 10);
        Assert.Equal(before + 150, Gc.score);
        Assert.Equal(1, Gc.multiplier);

        // Once the game state is Ended, hits no longer change the score.
        Gc.SetGameState(GameState.Ended);
        Gc.CalculateScore(hit, 10);
        Assert.Equal(before + 150, Gc.score);
    }

    [Fact] // J19
    public void CrossingTheLineEndsTheLevelAndDebriefs() {
        // L1 is saved with a best score of 2000 and only its third banana. After scoring 1234, the
        // best stays 2000 and the flags are unchanged.
        WriteSave(s => s.levels[0].score = 2000, "FFTFF");
        PlayLevel();
        Gc.score = 1234;
        // A bomb landing on the end line must not end the level; only the zeppelin crossing it
        // does.
        LandBomb(Drop(), Find<LevelEnd>().transform.position + new Vector3(0, 8, 0));
        Assert.Equal(GameState.Playing, Gc.gameState);
        CrossTheLine();
        // The Complete analytics event names the level and carries the score as its value.
        var complete = GameAnalytics.RecordedEvents.Single(e => e.Status == GAProgressionStatus.Complete);
        Assert.Equal("L1", complete.EventId);
        Assert.Equal(1234f, complete.Value);

        Transform screen = Debrief();
        Assert.Equal("1234", TextAt(screen, "Score"));
        Assert.Equal("2000", TextAt(screen, "BestScore"));
        EncryptedSaveData saved = SavedFile();
        Assert.Equal(2000, saved.levels.Single().score);
        Assert.Equal(new[] { false, false, true, false, false }, saved.levels.Single().bananas);
        // The powerup unlock dialog shows within 2 s, and the save then lists mega.
        Assert.True(Engine.RunUntil(() => screen.Find("PowerupUnlockDialog").gameObject.activeSelf, 2));
        Assert.Equal(new[] { "mega" }, SavedFile().unlockedPowerups);

        // Continue from L1 must open the menu on L2's briefing.
        Click(screen, "ContinueButton");
        MenuOpensOnTheBriefingOf("L2");
    }

    [Fact] // J19
    public void ContinueSkipsDisabledLevelsAndWrapsBeforeTheTutorial() {
        PlayLevel("L12");
        // With the entry at index 1 and the one just before the tutorial disabled, continuing from
        // L12 must skip them and end on L2's briefing.
        Gc.LevelData[1].isEnabled = Gc.LevelData[Gc.LevelData.Count - 2].isEnabled = false;
        CrossTheLine();
        Click(Debrief(), "ContinueButton");
        Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MainMenu", 2));
        var levels = Find<LevelsPanel>();
        Assert.True(Engine.RunUntil(() => !Gc.loadingScreen.enabled, 3));
        Assert.Equal(SmartLocalization.LanguageManager.Instance.GetTextValue("Level.L2.Title"), levels.briefingTitle.text);
    }

    [Fact] // J19
    public void DebriefSharesReportsAndShowsTheLeaderboard() {
        PlayLevel();
        // The Facebook manager is built with a share link. The shared caption carries the score
        // and the level number.
        Built<FacebookManager>(f => f.shareUrl = "https://example.com/game");
        Gc.score = 1234;
        CrossTheLine();
        Transform screen = Debrief();
        Click(screen, "ShareButton");
        Engine.Run(0.1f);
        Assert.Equal("I just got 1234 points on level 1!", Facebook.Unity.FB.LastFeedShare.LinkCaption);

        // The leaderboard's first row shows this score, with the name in the player's colour.
        Click(screen, "LeaderboardButton");
        Engine.Run(0.1f);
        var board = Find<LeaderboardPanel>();
        Assert.Equal("1234", TextAt(board.content.GetChild(0), "Score"));
        Assert.Equal(board.playerColor, board.content.GetChild(0).Find("Name").GetComponent<Text>().color);
    }

    [Fact] // J20
    public void BeatingTheBossSavesFullMarksThenRollsTheEnding() {
        PlayLevel("LevelBoss");
        // The boss object is inactive when its component is added. It is then wired into a
        // BossLevelEnd built as a scene builds it, with the current zeppelin and a 3 s falling
        // sound.
        var bossObject = new GameObject("Boss");
        bossObject.SetActive(false);
        var boss = bossObject.AddComponent<BossZeppelin>();
        BossLevelEnd end = null;
        Engine.Build(() => {
            end = Make<BossLevelEnd>();
            end.boss = boss;
            end.zeppelin = Gc.zeppelin;
            end.fallingSound = Build.Sound("Falling", 3);
        });
        Engine.Step();
        // The boss's death event ends the level at once and saves 100000 with every banana for
        // LevelBoss. It also points the main camera at the boss.
        global::Events.instance.Raise(new ThingDeadEvent { thing = boss });
        Assert.Equal(GameState.Ended, Gc.gameState);
        SavedLevelData saved = SavedFile().levels.Single(l => l.sceneName == "LevelBoss");
        Assert.Equal(100000, saved.score);
        Assert.All(saved.bananas, Assert.True);
        Assert.Same(boss.transform, Camera.main.GetComponent<MainCamera>().target);

        // After the explosion, the ending movie starts between 8.9 and 9.1 s over a black loading
        // screen, and the credits scene follows within 1 s.
        end.BossExploded();
        Engine.Run(8.9f);
        Assert.Null(Handheld.LastMovie);
        Engine.Run(0.2f);
        Assert.Equal(Color.black, Gc.loadingScreen.color);
        Assert.Equal("EndingMovie.mp4", Handheld.LastMovie);
        Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "CreditsLevel", 1));
    }

    [Fact] // J20
    public void TheFallingBossSilencesTheArmedTruck() {
        PlayLevel("LevelBoss");
        Zeppelin.transform.position = new Vector3(35, 8, 0);
        Find<BossZeppelin>().transform.position = new Vector3(55, 12, 0);   // ahead, so it doesn't ram the zeppelin on its way
        // Waits until the armed truck has active shots, within 5 s.
        Assert.True(Engine.RunUntil(() => EnemyTests.Active("Shot") > 0, 5));
        // 100 bomb damage from the player kills the boss and ends the level. A second later, the
        // count of active shots may not grow over the next two seconds.
        Find<BossZeppelin>().ApplyDamage(new Damage { type = DamageType.Bomb, strength = 100, owner = Zeppelin.gameObject });
        Assert.Equal(GameState.Ended, Gc.gameState);
        Engine.Run(1);
        int shots = EnemyTests.Active("Shot");
        Engine.Run(2);
        Assert.True(EnemyTests.Active("Shot") <= shots);
    }

    [Fact] // J21
    public void DyingEndsTheLevelWithDeathMusicAndOneGameOverScreen() {
        PlayLevel("L2");
        // At x = 42, the crash records a Fail event for L2 and a Death:L2:Crash event valued 42,
        // with no Complete event.
        Gc.zeppelin.transform.position = new Vector3(42, 8, 0);
        Gc.zeppelin.Die(DeathReason.Crash);
        Assert.Equal(GameState.Ended, Gc.gameState);
        Assert.Equal("L2", GameAnalytics.RecordedEvents.Single(e => e.Status == GAProgressionStatus.Fail).EventId);
        Assert.Equal(42f, GameAnalytics.RecordedEvents.Single(e => e.EventId == "Death:L2:Crash").Value);
        Assert.Equal(0, Count(GAProgressionStatus.Complete));
        // The music object switches to the death clip, and after one second exactly one game-over
        // screen exists.
        Assert.Same(Gc.deathMusic, GameObject.Find("Music Object").GetComponent<AudioSource>().clip);
        Engine.Run(1);
        Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "GameOverScreen(Clone)");
    }

    /// <summary>
    /// Builds a scene holding only a camera, the event hub and an audio controller with the given
    /// pool size, then returns the controller's static instance.
    /// </summary>
    static AudioController Audio(int pool) {
        Engine.Build(() => {
            Scenes.MainCamera(false);
            Make<Events>();
            var a = Make<AudioController>();
            a.numOfPooledSources = pool;
            a.uiGroup = new UnityEngine.Audio.AudioMixerGroup();
        });
        return AudioController.instance;
    }

    [Fact] // J103
    public void PooledSoundsAreFreedWhenTheyEndAndLoopsWhenStopped() {
        AudioController a = Audio(2);
        AudioClip three = Build.Sound("Three", 3), five = Build.Sound("Five", 5);
        AudioSource first = a.Play(three);
        a.Play(three);
        // With both pooled sources busy on three-second sounds, a third sound plays on an object
        // named Audio Object 2.
        Assert.Equal("Audio Object 2", a.Play(Build.Sound("One", 1)).name);
        // The first sound stops between 2.9 and 3.1 s, its clip length.
        Engine.Run(2.9f);
        Assert.True(first.isPlaying);
        Engine.Run(0.2f);
        Assert.False(first.isPlaying);

        // A loop keeps playing past its clip length until StopLoop. Afterwards, three plays create
        // no Audio Object 3, so freed sources are reused.
        AudioSource loop = a.Play(three, null, true);
        Engine.Run(5);
        Assert.True(loop.isPlaying);
        a.StopLoop(loop);
        Assert.False(loop.isPlaying);
        for (int i = 0; i < 3; i++) a.Play(three);
        Assert.Null(GameObject.Find("Audio Object 3"));

        // A second dialogue line starts 0.1 s after the first; 0.55 s later the earlier one is at
        // volume 0 and the new one at 1.
        AudioSource said = a.PlayDialogue(five);
        Engine.Run(0.1f);
        AudioSource next = a.PlayDialogue(five);
        Engine.Run(0.55f);
        Assert.Equal(0f, said.volume);
        Assert.Equal(1f, next.volume);
    }

    [Fact] // J103
    public void MutingReachesPlayingAndLaterSoundsAndPitchSetsTheLength() {
        AudioController a = Audio(3);
        AudioClip three = Build.Sound("Three", 3);
        AudioSource playing = a.Play(three, null, true);
        // Muting reaches a loop already playing and sounds started while muted, and switches the
        // UI mixer to the Muted snapshot.
        a.MuteSounds();
        Assert.True(playing.mute);
        Assert.True(a.Play(three).mute);
        Assert.Equal("Muted", a.uiGroup.audioMixer.CurrentSnapshot.name);
        a.UnMuteSounds();
        Assert.False(playing.mute);

        // Pitch 1.5 on a three-second clip ends it near 3 / 1.5 = 2 s, and a sound placed at a
        // position has no parent. A pitch of -1 starts at 2.95 s, near the clip's end.
        AudioSource fast = a.Play(three, Vector3.zero, false, 1.5f);
        Assert.Null(fast.transform.parent);
        Engine.Run(1.9f);
        Assert.True(fast.isPlaying);
        Engine.Run(0.2f);
        Assert.False(fast.isPlaying);
        Assert.Equal(2.95f, a.Play(three, null, false, -1).time, 3);
    }

    [Fact] // J103
    public void ASoundWhoseParentIsDestroyedLeavesThePool() {
        AudioController a = Audio(1);
        AudioClip three = Build.Sound("Three", 3);
        var parent = new GameObject("Parent");
        // With a pool of 1, the sound's parent is destroyed while it plays. Once the clip has run
        // out, a new sound must still play.
        a.Play(three, parent.transform);
        Object.Destroy(parent);
        Engine.Step();
        a.MuteSounds();
        Engine.Run(3.1f);
        a.UnMuteSounds();
        Assert.True(a.Play(three).isPlaying);
    }

    [Fact] // J104
    public void AmbientSoundsStartOnceWhenTheLevelPlays() {
        Open("L1");
        AudioClip hum = Build.Sound("Hum", 2);
        FactorySound factory = null;
        Engine.Build(() => {
            // An ambient looping source and a factory elevator sound, both added before the level
            // plays.
            var ambient = Make<SoundSource>();
            ambient.audioClip = hum;
            ambient.ambientSound = ambient.loop = true;
            ambient.volume = 0.4f;
            ambient.pitch = 1.2f;
            factory = Make<FactorySound>();
            factory.elevatorSound = Build.Sound("Elevator", 1);
        });
        System.Func<AudioSource[]> humming = () => Object.FindObjectsOfType<AudioSource>().Where(s => s.clip == hum && s.isPlaying).ToArray();
        Engine.Step();
        // Before the game state is Playing, neither the hum nor the elevator sound plays.
        factory.PlayElevatorSound();
        Assert.Empty(humming());
        Assert.DoesNotContain(Object.FindObjectsOfType<AudioSource>(), s => s.clip == factory.elevatorSound);

        Assert.True(Engine.RunUntil(() => Gc.gameState == GameState.Playing, 3));
        // Once Playing, the hum runs as one loop with the set volume and pitch. Setting Playing
        // again starts no second loop, and the elevator then plays at volume 0.15.
        AudioSource loop = humming().Single();
        Assert.True(loop.loop);
        Assert.Equal(new[] { 0.4f, 1.2f }, new[] { loop.volume, loop.pitch });
        Gc.SetGameState(GameState.Playing);
        Assert.Single(humming());
        factory.PlayElevatorSound();
        Assert.Equal(0.15f, Object.FindObjectsOfType<AudioSource>().Single(s => s.clip == factory.elevatorSound).volume);
    }

    [Fact] // J104
    public void AnEngineSoundGoesBackToThePoolWhenItsOwnerDies() {
        PlayLevel();
        GroundCrawler truck = null;
        EngineSound engine = null;
        Engine.Build(() => {
            // A one-hit truck carrying a looping engine sound.
            truck = Make<GroundCrawler>();
            Build.Looks(truck.gameObject, "Truck", 2, 1);
            Build.Body(truck.gameObject, true);
            truck.hitPoints = 1;
            truck.scoreTextPrefab = Prefabs.ScoreText;
            engine = truck.gameObject.AddComponent<EngineSound>();
            engine.audioClip = Build.Sound("Engine", 2);
            engine.loop = true;
        });
        Engine.Run(3);
        AudioSource source = engine.source;
        Assert.True(source.isPlaying);
        // Killing the truck destroys it, while its audio source survives, stopped and unparented.
        truck.ApplyDamage(new Damage { type = DamageType.Bomb, strength = 1, owner = Gc.zeppelin.gameObject });
        Engine.Step();
        Assert.False(truck);
        Assert.True(source);
        Assert.False(source.isPlaying);
        Assert.Null(source.transform.parent);
    }
}
