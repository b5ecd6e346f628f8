/*
 * Runs the game end to end. One test boots the program from its command line with a scripted input
 * list and checks the finished level and its saved results. The other opens the main menu and uses
 * the game controller to load the tutorial and boss scenes in turn.
 */
using UnityEngine;
using Xunit;

public class StartTests : GameTest {
    [Fact] // J1 J3 J16 J19 J10
    public void PlayedRunGoesFromBootThroughTheMenuToTheLevelEndAndSavesScoreAndBananas() {
        // The scripted play list gives one stick input and five bomb presses, and caps the run at
        // 27 seconds; by then the level must have ended with a zero exit code.
        int code = Program.Main(new[] { "--data", dataPath, "--play", "stick@8=1,0", "bomb@10", "bomb@12", "bomb@14", "bomb@16", "bomb@18", "--seconds", "27" });
        Assert.Equal(0, code);
        Assert.Equal("L1", Application.loadedLevelName);
        Assert.Equal(GameState.Ended, GameController.instance.gameState);
        // A fresh handler that reloads the settings checks what was persisted, not what is still
        // held in memory.
        var saved = new SettingsHandler();
        saved.Load();
        Assert.Equal(GameController.instance.score, saved.GetLevelScore("L1"));
        Assert.True(saved.GetLevelScore("L1") >= 3000);
        Assert.Equal(2, saved.GetNumberOfBananas("L1"));
    }

    [Fact] // J95 J72
    public void TutorialAndBossLevelStartAndRun() {
        Open("MainMenu");
        Engine.Run(1);
        GameController gc = Gc;
        foreach (string scene in new[] { "Tutorial", "LevelBoss" }) {
            // Each level is found by its scene name in the level data and loaded by index, as the
            // menu would do.
            gc.LoadLevel(gc.LevelData.FindIndex(l => l.sceneName == scene));
            Assert.True(Engine.RunUntil(() => Application.loadedLevelName == scene && gc.gameState == GameState.Playing, 5));
            Engine.Run(5);
            if (scene == "Tutorial") Assert.NotNull(GameObject.Find("UICanvas/HighArrow"));
            if (scene == "Tutorial") Assert.Equal("0/3", TextAt(UICanvas.Instance, "BombTutorialPanel/Number"));
        }
        Assert.True(GameObject.Find("Boss").transform.position.x > 40);
        Assert.NotNull(GameObject.Find("UICanvas/BossHealthPanel"));
    }
}
