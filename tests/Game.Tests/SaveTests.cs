/*
 * Checks SettingsHandler's preferences and its save file. Preferences go through PlayerPrefs with
 * a SaveVersion of 2. Progress is written to a file that does not show level names in plain text
 * and is read back with ReadSave. The tests also cover a version-1 XML save being imported, a
 * reset and its cloud copy, and the choice between a local and a cloud save by timestamp. Each
 * test seeds files with WriteFile or SaveText, starts the game with Quiet, Open or a scene load,
 * then inspects Gc.settings and the files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;
using Xunit;

public class SaveTests : GameTest {
    /// <summary>
    /// Builds a save with one L1 record holding the given score and five uncollected bananas, plus
    /// the given unlocked power-ups.
    /// </summary>
    static EncryptedSaveData Progress(int score, params string[] powerups) {
        var save = new EncryptedSaveData();
        save.levels.Add(new SavedLevelData { sceneName = "L1", score = score, bananas = new bool[5] });
        save.unlockedPowerups.AddRange(powerups);
        return save;
    }

    [Fact] // J8
    public void PreferencesStartAtTheirDefaultsAndKeepWhatIsSaved() {
        Quiet();
        SettingsHandler s = Gc.settings;
        Assert.Equal(new[] { 0.75f, 1f, 1f, 0.5f }, new[] { s.Volume, s.MusicVolume, s.DialogueVolume, s.ControlOpacity });
        Assert.All(new[] { s.PlaySounds, s.PlayMusic, s.ShowDialogueText, s.PlayDialogueVoice, s.FloatingStick, s.FloatingBombButton }, Assert.True);
        Assert.False(s.SkipSignIn);

        s.Volume = 0.3f;
        s.PlayMusic = false;
        s.FloatingBombButton = false;
        s.ControlOpacity = 0.7f;
        s.SaveGameName = "slot2";
        s.SavePreferences();
        // Reloading PlayerPrefs and loading into a new handler shows what was actually stored, not
        // what is held in memory.
        PlayerPrefs.Reload();
        var again = new SettingsHandler();
        again.Load();
        Assert.Equal(2, PlayerPrefs.GetInt("SaveVersion"));
        Assert.Equal(new[] { 0.3f, 0.7f }, new[] { again.Volume, again.ControlOpacity });
        Assert.False(again.PlayMusic || again.FloatingBombButton);
        // FloatingStick was never changed, so it keeps its default of true.
        Assert.True(again.FloatingStick);
        Assert.Equal("slot2", again.SaveGameName);
    }

    [Fact] // J10
    public void ScoresAreKeptOnlyWhenBetterUnlessForced() {
        Quiet();
        SettingsHandler s = Gc.settings;
        Assert.Equal(2, s.SavedGame.version);
        Assert.Empty(s.SavedGame.save.levels);
        Assert.True(s.SetLevelScore("L1", 1200));
        // SetLevelScore returns true only when it stores the score: an equal or lower score is
        // refused. The last call passes two extra true flags and stores the lower 900.
        Assert.False(s.SetLevelScore("L1", 1200));
        Assert.False(s.SetLevelScore("L1", 900));
        Assert.True(s.SetLevelScore("L1", 900, true, true));
        string text = File.ReadAllText(SaveFile);
        Assert.Contains("<data>", text);
        // The file holds a data element but not the level name in plain text; ReadSave is needed
        // to see the score.
        Assert.DoesNotContain("L1", text);
        Assert.Equal(900, ReadSave(text).levels.Single().score);
    }

    [Fact] // J10
    public void ProgressRulesOfTheSaveFile() {
        WriteFile(SaveFile, "not a save");
        // A file that cannot be read leaves an empty version-2 save in memory.
        Quiet();
        SettingsHandler s = Gc.settings;
        Assert.Equal(2, s.SavedGame.version);
        Assert.Empty(s.SavedGame.save.levels);
        Assert.True(s.SetLevelScore("L2", 50, false));
        // Passing false as the third argument keeps the score out of the file, which still has its
        // old text.
        Assert.Equal("not a save", File.ReadAllText(SaveFile));
        Assert.Equal(new bool[5], s.GetLevelBananas("L9"));
        Assert.False(s.CheckBanana("L9", 2));
        // L9 has no level record, and its five bananas do not count: the total is 2, both from L2.
        s.SetLevelBananas("L9", new[] { true, true, true, true, true });
        s.SetLevelBananas("L2", new[] { true, false, true, false, false });
        Assert.Equal(2, s.GetTotalBananas());
        Assert.True(s.CheckBanana("L2", 2));
        Assert.Equal(2, SavedFile().levels.Single().bananas.Count(b => b));

        // Two bananas unlock mega, and asking again with 2 gives nothing. Five unlock shrapnel.
        Assert.Equal("mega", s.UnlockPowerup(2).id);
        Assert.Null(s.UnlockPowerup(2));
        Assert.Equal(5, s.BananasToNextPowerup());
        Assert.Equal("shrapnel", s.UnlockPowerup(5).id);
        Assert.Equal(new[] { "mega", "shrapnel" }, s.UnlockedPowerups.Select(p => p.id));
        Assert.False(s.PowerupUsed("mega"));
        Assert.True(s.PowerupUsed("mega"));
        EncryptedSaveData saved = SavedFile();
        Assert.Equal(new[] { "mega", "shrapnel" }, saved.unlockedPowerups);
        // The used list holds mega once, although PowerupUsed was called twice.
        Assert.Equal(new[] { "mega" }, saved.usedPowerups);
    }

    [Fact] // J11
    public void AVersionOneSaveIsImportedAndRewritten() {
        // A version-1 container written with XmlSerializer stands for the old plain-XML save
        // format.
        var v1 = new SaveGameContainer { version = 1, timestamp = DateTime.Now, tutorialPlayed = true, lastPlayedLevelIndex = 3 };
        v1.levels.Add(new SavedLevelData { sceneName = "L1", score = 50, bananas = new[] { true, false, false, false, false } });
        var xml = new StringBuilder();
        using (var w = new StringWriter(xml)) new XmlSerializer(typeof(SaveGameContainer)).Serialize(w, v1);
        WriteFile(SaveFile, xml.ToString());
        Quiet();
        EncryptedSaveData save = Gc.settings.SavedGame.save;
        Assert.Equal(2, Gc.settings.SavedGame.version);
        // analyticsEnabled was never set in the old save, yet it is true after the import.
        Assert.True(save.tutorialPlayed && save.analyticsEnabled);
        Assert.Equal(3, save.lastPlayedLevelIndex);
        Assert.Equal(50, Gc.settings.GetLevelScore("L1"));
        string text = File.ReadAllText(SaveFile);
        Assert.Contains("<data>", text);
        Assert.Equal(50, ReadSave(text).levels.Single().score);
    }

    static void Answer(string button) {
        // Opens the reset dialog from the options menu, waits 0.4 seconds for it to appear, then
        // presses the named button.
        Click("OptionsPanel/OptionsBgPanel/ScrollView/OptionsContent/ResetSaveButton");
        Engine.Run(0.4f);
        Click("ResetConfirmDialog(Clone)/ResetDialog/" + button);
    }

    [Fact] // J12
    public void ResetEmptiesTheSaveAndTheCloudCopyCancelKeepsIt() {
        Open("MainMenu");
        Engine.Run(1);
        Gc.settings.SetLevelScore("L1", 500);
        Gc.settings.TutorialPlayed = true;
        Engine.Run(0.1f);

        Answer("CancelButton");
        Engine.Run(0.3f);
        Assert.Null(GameObject.Find("ResetConfirmDialog(Clone)"));
        Assert.Equal(500, Gc.settings.GetLevelScore("L1"));

        Answer("ResetButton");
        Engine.Run(0.2f);
        // 0.2 seconds after confirming, the score is still there. By 0.3 the dialog is closed and
        // the progress, the tutorial flag, the local file and the cloud file are all emptied.
        Assert.Equal(500, Gc.settings.GetLevelScore("L1"));
        Engine.Run(0.1f);
        Assert.Null(GameObject.Find("ResetConfirmDialog(Clone)"));
        Assert.Equal(0, Gc.settings.GetLevelScore("L1"));
        Assert.False(Gc.settings.TutorialPlayed);
        Assert.Empty(SavedFile().levels);
        Assert.Empty(ReadSave(File.ReadAllText(CloudFile)).levels);
    }

    [Fact] // J106
    public void ANewerCloudSaveIsAdopted() {
        var cloud = Progress(700, "shrapnel");
        cloud.analyticsEnabled = false;
        // The cloud copy is stamped one hour later than the local one, so it is the one adopted.
        WriteFile(CloudFile, SaveText(cloud, DateTime.Now.AddHours(1)));
        WriteFile(SaveFile, SaveText(Progress(100), DateTime.Now));
        Open("SplashScreen");
        int changes = 0;
        Gc.settings.onSaveGameChanged += () => changes++;
        GameObject analytics = Find<SplashScreen>().analytics;
        Engine.Run(0.3f);
        Assert.Equal(700, Gc.settings.GetLevelScore("L1"));
        Assert.Equal(new[] { "shrapnel" }, Gc.settings.UnlockedPowerups.Select(p => p.id));
        // Adopting the cloud save raises onSaveGameChanged exactly once. Its analytics setting of
        // false also switches off the splash screen's analytics object.
        Assert.Equal(1, changes);
        Assert.False(Gc.settings.AnalyticsEnabled);
        Assert.False(analytics.activeSelf);
    }

    [Fact] // J106
    public void AnOlderOrEmptyCloudSaveGetsTheLocalOne() {
        WriteFile(SaveFile, SaveText(Progress(100), DateTime.Now));
        Engine.AddScene("Quiet", Scenes.Persistent);
        Engine.LoadScene("Quiet");
        int changes = 0;
        Gc.settings.onSaveGameChanged += () => changes++;
        Engine.Run(0.1f);
        Assert.Equal(0, changes);
        Assert.Equal(100, Gc.settings.GetLevelScore("L1"));
        // With no cloud file, the local save is copied up and no change event is raised.
        Assert.Equal(100, ReadSave(File.ReadAllText(CloudFile)).levels.Single().score);

        Gc.settings.SetLevelScore("L1", 200);
        Engine.Run(0.1f);
        // The cloud copy is an hour older than the local one. ChooseGPSave keeps the local 200 and
        // overwrites the cloud with it.
        WriteFile(CloudFile, SaveText(Progress(700), DateTime.Now.AddHours(-1)));
        CloudSaveManager.Instance.ChooseGPSave();
        Engine.Run(0.1f);
        Assert.Equal(200, Gc.settings.GetLevelScore("L1"));
        Assert.Equal(200, ReadSave(File.ReadAllText(CloudFile)).levels.Single().score);
        Assert.Equal(0, changes);
    }

    [Fact] // J106
    public void NoSaveAnywhereStartsAnEmptyOne() {
        Quiet();
        // With neither file present, there is no cloud save and a fresh version-2 save starts
        // empty.
        Assert.Null(CloudSaveManager.Instance.GetCloudSave());
        Assert.Equal(2, Gc.settings.SavedGame.version);
        Assert.Empty(Gc.settings.SavedGame.save.levels);
    }
}
