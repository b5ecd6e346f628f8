/*
 * Drives the main menu scene through the GameTest harness, advancing simulated time with
 * Engine.Run or Step and then checking panel positions, button states, the save file, PlayerPrefs
 * and the loaded scene. Most tests start with OpenMenu, which opens the scene, caches its MainMenu
 * and LevelsPanel and waits out the slide-in; tests that need particular progress call WriteSave
 * first. A panel's state is read from its anchored position: Vector2.zero is on screen, while
 * (1920, 0), (0, 1080) and (0, -1080) are off to the right, above and below. AdoptCloudSave swaps
 * in cloud progress mid-test to show that UI already built follows it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest {
    MainMenu menu;
    LevelsPanel levels;

    /// <summary>
    /// The explicit cast throws InvalidCastException for a component whose transform is not a
    /// RectTransform, so Pos only suits UI objects.
    /// </summary>
    static Vector2 Pos(Component c) { return ((RectTransform)c.transform).anchoredPosition; }
    /// <summary>
    /// Builds one character per ObjectiveRow, in GetComponentsInChildren order: 'T' when the row's
    /// banana image shows the sprite named "BananaSet", otherwise 'F'. Five rows with the first two
    /// earned read "TTFFF", the same form the tests pass to WriteSave.
    /// </summary>
    static string Bananas(ObjectiveLayout l) { return string.Concat(l.GetComponentsInChildren<ObjectiveRow>().Select(r => r.transform.Find("BananaPanel/Banana").GetComponent<Image>().sprite.name == "BananaSet" ? 'T' : 'F')); }

    /// <summary>A newer saved game in the cloud, chosen as the player chooses it.</summary>
    void AdoptCloudSave(System.Action<EncryptedSaveData> edit) {
        var cloud = new EncryptedSaveData();
        edit(cloud);
        // The timestamp is set one day ahead so the cloud copy is the newer one when the choice is
        // made.
        WriteFile(CloudFile, SaveText(cloud, System.DateTime.Now.AddDays(1)));
        CloudSaveManager.Instance.ChooseGPSave();
        // Gives the adoption 0.2 seconds to reach the UI before the caller asserts on it.
        Engine.Run(0.2f);
    }

    void OpenMenu() {
        Open("MainMenu");
        menu = Find<MainMenu>();
        levels = Find<LevelsPanel>();
        // 1.3 seconds covers the whole opening: the slide-in test shows the loading screen still
        // up at 0.55 s, gone by 0.75 s, and the menu settled at zero by 1.25 s.
        Engine.Run(1.3f);
        Assert.False(Gc.loadingScreen.enabled);
    }

    [Fact] // J3
    public void MenuSlidesInOnceThePanelsHaveWarmedUp() {
        Open("MainMenu");
        menu = Find<MainMenu>();
        Engine.Run(0.55f);
        // At 0.55 s the level list still sits off to the right and the loading screen is still up.
        Assert.Equal(new Vector2(1920, 0), Pos(Find<LevelsPanel>()));
        Assert.True(Gc.loadingScreen.enabled);
        Engine.Run(0.2f);
        Assert.False(Gc.loadingScreen.enabled);
        // When the loading screen goes, the menu is still more than 100 units above its resting
        // place, so it finishes sliding down afterwards.
        Assert.True(Pos(menu).y > 100);
        Engine.Run(0.5f);
        Assert.Equal(Vector2.zero, Pos(menu));
        float ui;
        Assert.False(menu.audioMixer.GetFloat("uiVolume", out ui));
    }

    [Fact] // J3
    public void MenuReopensOnTheBriefingOfTheLevelAsked() {
        OpenMenu();
        // Asks for a reload straight onto level 4's briefing; the test waits up to 3 s for a
        // different MainMenu instance, which shows the scene was loaded again, then lets the new
        // one settle.
        Gc.LoadMainMenu(MainMenuLoadState.ShowBriefing, 4);
        Engine.RunUntil(() => Find<MainMenu>() != menu, 3);
        Engine.Run(1.3f);
        // The fields are refreshed because the objects found before the reload belong to the old
        // scene.
        menu = Find<MainMenu>();
        levels = Find<LevelsPanel>();
        Assert.Equal(Vector2.zero, Pos(levels));
        Assert.Equal(new Vector2(0, 1080), Pos(menu));
        Assert.True(levels.briefingPanel.activeSelf);
        Assert.Equal("River Town", levels.briefingTitle.text);
        // 0.25 is the scroll position expected for level 4; the pause-menu test expects the same
        // value after returning from L4.
        Assert.Equal(0.25f, levels.scrollbar.value, 3);
    }

    [Fact] // J4
    public void FirstPlayShowsTheIntroMovieThenStartsTheTutorial() {
        OpenMenu();
        menu.OnPlayPressed();
        // One long step to 57.5 s and a tiny one after it move time just past 57.5 s before the
        // movie and analytics are checked.
        Engine.Step(57.5f);
        Engine.Step(0.001f);
        Assert.Equal("IntroMovie.mp4", Handheld.LastMovie);
        Assert.Equal(50f, GameAnalyticsSDK.GameAnalytics.RecordedEvents.Single(e => e.EventId == "IntroMovieWatched").Value.Value, 0);
        // The tutorial is taken to be the last LevelData entry; the first play must select it and
        // mark both the intro and the tutorial as played.
        int tutorial = Gc.LevelData.Count - 1;
        Assert.Equal(tutorial, Gc.selectedLevel);
        Assert.True(SavedFile().tutorialPlayed && SavedFile().introPlayed);
        // lastPlayedLevelIndex is still expected to be 0 after the tutorial has been selected.
        Assert.Equal(0, SavedFile().lastPlayedLevelIndex);
        Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Tutorial", 3));
    }

    [Fact] // J4
    public void PlayOpensTheLevelListOnceTheTutorialIsDone() {
        WriteSave(s => s.introPlayed = s.tutorialPlayed = true);
        Open("MainMenu");
        menu = Find<MainMenu>();
        // Only one frame passes before the three presses, while the menu is still opening; after
        // the opening the menu is expected unmoved and the options panel still off-screen, so
        // presses this early do nothing.
        Engine.Step();
        menu.OnPlayPressed();
        menu.OnOptionsPressed();
        menu.OnExtrasPressed();
        Engine.Run(1.3f);
        Assert.Equal(Vector2.zero, Pos(menu));
        Assert.Equal(new Vector2(1920, 0), Pos(Find<OptionsPanel>()));
        // The same press after the opening brings in the level list; no movie plays and the scene
        // stays MainMenu because the intro and tutorial are already marked as played.
        menu.OnPlayPressed();
        Engine.Run(0.6f);
        Assert.Null(Handheld.LastMovie);
        Assert.Equal(new Vector2(0, 1080), Pos(menu));
        Assert.Equal(Vector2.zero, Pos(Find<LevelsPanel>()));
        Assert.Equal("MainMenu", Application.loadedLevelName);
    }

    [Fact] // J5
    public void ExtrasLiftTheMenuAndBackLowersIt() {
        OpenMenu();
        var extras = Find<ExtrasPanel>();
        Assert.Equal(new Vector2(0, -1080), Pos(extras));
        menu.OnExtrasPressed();
        Engine.Run(0.6f);
        // With extras open the menu rises to 64.6 percent of the 1080 height, about 697.7 units,
        // rather than all the way up.
        Assert.Equal(1080 * 0.646f, Pos(menu).y, 2);
        Assert.False(menu.playButton.gameObject.activeSelf || menu.optionsExtrasButton.gameObject.activeSelf);
        // The hidden buttons are also faded to alpha 0; Back must make them active and fully
        // opaque again.
        Assert.Equal(0f, menu.playButton.color.a);
        Assert.Equal(Vector2.zero, Pos(extras));
        Click("ExtrasPanel/BackButton");
        Engine.Run(0.6f);
        Assert.Equal(0f, Pos(menu).y, 2);
        Assert.True(menu.playButton.gameObject.activeSelf && menu.optionsExtrasButton.gameObject.activeSelf);
        Assert.Equal(1f, menu.optionsExtrasButton.color.a);
        Assert.Equal(new Vector2(0, -1080), Pos(extras));
    }

    [Fact] // J5
    public void ExtrasLeadToTheSkinsAndThePowerupList() {
        OpenMenu();
        var extras = Find<ExtrasPanel>();
        var skins = Find<ZeppelinPanel>();
        menu.OnExtrasPressed();
        Engine.Run(0.6f);
        Click("ExtrasPanel/ZeppelinsButton");
        Engine.Run(0.6f);
        // Opening the skins sends extras back below the screen and brings the ZeppelinPanel in
        // from the right, where Back returns it.
        Assert.Equal(new Vector2(0, -1080), Pos(extras));
        Assert.Equal(Vector2.zero, Pos(skins));
        Click("ZeppelinPanel/BackButton");
        Engine.Run(0.6f);
        Assert.Equal(new Vector2(1920, 0), Pos(skins));
        Assert.Equal(Vector2.zero, Pos(extras));
        Click("ExtrasPanel/PowerupsButton");
        // The powerup list fades in through its CanvasGroup, so 0.4 s is given before its alpha
        // must be 1.
        Engine.Run(0.4f);
        var info = extras.powerupInfoPanel;
        Assert.True(info.gameObject.activeSelf);
        Assert.Equal(1f, info.GetComponent<CanvasGroup>().alpha);
        Click(info, "BackButton");
        Engine.Run(0.4f);
        Assert.False(info.gameObject.activeSelf);
    }

    [Fact] // J5
    public void OptionsOpenAndCloseAndQuitQuits() {
        OpenMenu();
        var options = Find<OptionsPanel>();
        menu.OnOptionsPressed();
        Engine.Run(0.6f);
        Assert.Equal(Vector2.zero, Pos(options));
        Assert.Equal(new Vector2(0, 1080), Pos(menu));
        Click("OptionsPanel/BackButton");
        Engine.Run(0.6f);
        Assert.Equal(new Vector2(1920, 0), Pos(options));
        Assert.Equal(Vector2.zero, Pos(menu));
        Click("MainMenu/QuitButton");
        Assert.True(Engine.QuitRequested);
    }

    [Fact] // J5
    public void LevelListLocksLevelsShortOfBananasAndPlaysTheChosenOne() {
        // Two saved levels with two bananas each give four bananas in all, and this total decides
        // which level buttons unlock.
        WriteSave(null, "TTFFF", "TTFFF");
        OpenMenu();
        var buttons = levels.buttonContent.GetComponentsInChildren<Button>();
        // The list holds two fewer buttons than there are LevelData entries.
        Assert.Equal(Gc.LevelData.Count - 2, buttons.Length);
        // With four bananas the fourth button is open and the fifth is locked, which also shows
        // its Lock overlay.
        Assert.True(buttons[3].interactable);
        Assert.False(buttons[4].interactable);
        Assert.True(buttons[4].transform.Find("Lock").gameObject.activeSelf);
        Assert.False(buttons[3].transform.Find("Lock").gameObject.activeSelf);
        Assert.Equal("2/5", TextAt(buttons[1], "Bananas"));
        Assert.Equal("LevelButton.L2", buttons[1].GetComponent<Image>().sprite.name);
        Assert.Equal("100", TextAt(buttons[1], "Score"));
        // Invoking onClick directly opens the briefing without running time; its objective rows
        // are given a second before they must show the saved bananas.
        buttons[1].onClick.Invoke();
        Assert.Equal("Sunny Valley", levels.briefingTitle.text);
        Engine.Run(1f);
        Assert.Equal("TTFFF", Bananas(levels.objectiveLayout));
        Click("Briefing/PlayButton");
        Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "L2", 3));
        // Playing the second button loaded L2 and recorded index 2, so the saved index follows the
        // level's number rather than the button's position.
        Assert.Equal(2, SavedFile().lastPlayedLevelIndex);
    }

    [Fact] // J5
    public void LevelListFollowsASaveAdoptedFromTheCloud() {
        // With only two bananas the fourth button starts locked.
        WriteSave(null, "TTFFF");
        OpenMenu();
        var buttons = levels.buttonContent.GetComponentsInChildren<Button>();
        Assert.False(buttons[3].interactable);
        // The cloud copy holds only L1 with four bananas and a score of 700; the button objects
        // found before the adoption must update to unlock the fourth level and show L1's new score
        // and bananas.
        AdoptCloudSave(s => s.levels.Add(new SavedLevelData { sceneName = "L1", score = 700, bananas = Flags("TTTTF") }));
        Assert.True(buttons[3].interactable);
        Assert.Equal("700", TextAt(buttons[0], "Score"));
        Assert.Equal("4/5", TextAt(buttons[0], "Bananas"));
    }

    /// <summary>
    /// Encodes each skin element as one character: 'U' when its Use button can be pressed, else 'L'
    /// when its title's red channel is exactly 0.5, else 'A'. In the skins test "AULLLL" has the
    /// skin in use first, one more selectable and four locked; after choosing the second it reads
    /// "UALLLL".
    /// </summary>
    static string Skins() {
        return string.Concat(Find<ZeppelinPanel>().GetComponentsInChildren<ZeppelinSkinElement>().Select(e =>
            e.transform.Find("UseButton").GetComponent<Button>().interactable ? 'U' : e.transform.Find("Title").GetComponent<Text>().color.r == 0.5f ? 'L' : 'A'));
    }

    [Fact] // J7
    public void SkinsUnlockByObjectivesAndTheChosenOneFliesTheNextLevel() {
        // Starts with "bruiser" as the chosen skin and one level with two bananas, with which only
        // the first two skins are unlocked.
        WriteSave(s => s.zeppelinSkinId = "bruiser", "TTFFF");
        OpenMenu();
        var skins = Find<ZeppelinPanel>();
        skins.Show(false);
        Assert.Equal("AULLLL", Skins());
        skins.OnUseButton(1);
        Assert.Equal("UALLLL", Skins());
        Click("ZeppelinPanel/BackButton");
        // Choosing the second skin has saved its id "obj" by the time Back is clicked, and the
        // next level loaded flies the sprite "Skin.obj".
        Assert.Equal("obj", SavedFile().zeppelinSkinId);
        Gc.LoadLevel(1);
        // Waits up to 5 s for L1 to be loaded and in the Playing state.
        Assert.True(Engine.RunUntil(() => Gc.gameState == GameState.Playing && Application.loadedLevelName == "L1", 5));
        Assert.Equal("Skin.obj", Gc.zeppelin.GetComponent<SpriteRenderer>().sprite.name);
    }

    [Fact] // J9
    public void GooglePlayButtonsFollowTheSignInAndSignOutIsRemembered() {
        OpenMenu();
        menu.OnOptionsPressed();
        var gp = Find<GooglePlayOptionsPanel>();
        Assert.True(gp.signOutButton.activeSelf && gp.saveGameButton.activeSelf);
        Assert.False(gp.signInButton.activeSelf);
        Click("OptionsPanel/OptionsBgPanel/ScrollView/OptionsContent/GooglePlay/SignOutButton");
        Assert.True(gp.signInButton.activeSelf);
        Assert.False(gp.signOutButton.activeSelf || gp.saveGameButton.activeSelf);
        // Signing out sets the SkipSignIn preference to 1; signing in sets it back to 0 once one
        // frame has passed for the sign-in to complete.
        Assert.Equal(1, PlayerPrefs.GetInt("SkipSignIn"));
        Click("OptionsPanel/OptionsBgPanel/ScrollView/OptionsContent/GooglePlay/SignInButton");
        Engine.Step();
        Assert.True(gp.signOutButton.activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("SkipSignIn"));
    }

    [Fact] // J9
    public void OptionsApplyAtOnceAndAreSavedOnBack() {
        OpenMenu();
        menu.OnOptionsPressed();
        Engine.Run(0.6f);
        Transform content = GameObject.Find("OptionsContent").transform;
        // The slider sets the inverse of the stored opacity: a slider value of 0.3 yields
        // ControlOpacity 1 - 0.3 = 0.7, applied before Back is pressed.
        content.Find("ControlOpacity/Slider").GetComponent<Slider>().value = 0.3f;
        Assert.Equal(0.7f, Gc.settings.ControlOpacity, 3);
        // Counts the click sounds so far, to show that turning sounds off plays no click while
        // turning music off plays exactly one.
        int clicks = AudioSource.Played.Count(c => c.name == "Click");
        content.Find("PlaySoundsToggle").GetComponent<Toggle>().isOn = false;
        // Turning sounds off switches the UI mixer to the "Muted" snapshot at once.
        Assert.Equal("Muted", AudioController.instance.uiGroup.audioMixer.CurrentSnapshot.name);
        Assert.Equal(clicks, AudioSource.Played.Count(c => c.name == "Click"));
        content.Find("PlayMusicToggle").GetComponent<Toggle>().isOn = false;
        Assert.Equal(clicks + 1, AudioSource.Played.Count(c => c.name == "Click"));
        Click("OptionsPanel/BackButton");
        Engine.Run(0.6f);
        // Closing options leaves time at normal speed, and the choices are then found in
        // PlayerPrefs, sounds stored as 0 and opacity as 0.7.
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0, PlayerPrefs.GetInt("PlaySounds"));
        Assert.Equal(0.7f, PlayerPrefs.GetFloat("ControlOpacity"), 3);
    }

    [Fact] // J9
    public void PauseTabOpacityReachesTheBombButtonAndIsSavedOnResume() {
        PlayLevel();
        Click("UICanvas/PauseButton");
        Click("PausePanel/TabButtons/OptionsTabButton");
        Engine.Run(0.6f);
        // The pause menu uses the same options content; the slider's 0.3 reaches the bomb button
        // as an alpha of 0.7 while still paused, and resuming saves it.
        GameObject.Find("OptionsContent").transform.Find("ControlOpacity/Slider").GetComponent<Slider>().value = 0.3f;
        Assert.Equal(0.7f, UICanvas.Instance.bombButton.transform.Find("Button").GetComponent<Button>().colors.normalColor.a, 3);
        Click("UICanvas/PauseButton");
        Engine.Run(0.6f);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0.7f, PlayerPrefs.GetFloat("ControlOpacity"), 3);
    }

    [Fact] // J18
    public void PauseButtonStopsTimeShowsTheBananasAndResumes() {
        // Four saved levels, only the fourth with bananas, so the pause panel must show L4's own
        // "TFTFF" rather than any other level's.
        WriteSave(null, "FFFFF", "FFFFF", "FFFFF", "TFTFF");
        PlayLevel("L4");
        Click("UICanvas/PauseButton");
        // Pausing sets timeScale to 0 and the Paused state immediately, before any time runs.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(GameState.Paused, Gc.gameState);
        Engine.Run(0.6f);
        Assert.Equal("TFTFF", Bananas(GameObject.Find("ObjectiveLayout").GetComponent<ObjectiveLayout>()));
        Click("UICanvas/PauseButton");
        Engine.Run(0.6f);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(GameState.Playing, Gc.gameState);
        Assert.False(UICanvas.Instance.pausePanel.gameObject.activeSelf);
        Click("UICanvas/PauseButton");
        // Pausing again and choosing Menu loads MainMenu, which opens on the level list scrolled
        // to 0.25, the same as reopening on level 4's briefing.
        Click("PausePanel/MenuButton");
        Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MainMenu", 3));
        Engine.Run(1.3f);
        Assert.Equal(Vector2.zero, Pos(Find<LevelsPanel>()));
        Assert.Equal(0.25f, Find<LevelsPanel>().scrollbar.value, 3);
    }

    [Fact] // J47
    public void PowerupListShowsLockedOnesWithTheirPriceAndFollowsTheSave() {
        // The save unlocks only "mega", so later rows stay locked.
        WriteSave(s => s.unlockedPowerups.Add("mega"));
        OpenMenu();
        Find<ExtrasPanel>().OnPowerupsPressed();
        var rows = Find<PowerupInfoPanel>().GetComponentsInChildren<PowerupInfoRow>();
        Assert.Equal(7, rows.Length);
        Assert.Equal(780f, ((RectTransform)rows[0].transform.parent).sizeDelta.y);
        Assert.Equal("Mega Bomb", TextAt(rows[0], "Title"));
        // A locked row hides its name behind "???" and shows its unlock price inside an orange
        // colour tag.
        Assert.Equal("???", TextAt(rows[2], "Title"));
        Assert.Equal("<color=#e19c14>Unlocked at 10 bananas</color>", TextAt(rows[2], "Info/Description"));
        // After a cloud save that unlocks "shield", the same row object found earlier shows its
        // real name.
        AdoptCloudSave(s => s.unlockedPowerups.AddRange(new[] { "mega", "shrapnel", "shield" }));
        Assert.Equal("Lightning Shield", TextAt(rows[2], "Title"));
    }
}
