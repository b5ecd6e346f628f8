// The start program: it does the engine's part. It registers the scenes, loads the first one and runs
// frames, feeding the input a player's device would give, and prints what the game does.
//
//   dotnet run --project start -- [--data DIR] [--seconds N] [--play [SCENE]] [--unlocked] [input...]
//
// input: "bomb@T" presses the bomb button at T seconds (released a frame later), "stick@T=X,Y" holds
// the stick at (X, Y) from T seconds, "press@T=NAME" clicks the button NAME (a name or path) as soon
// as it shows from T seconds on, "escape@T" presses Escape, "pause@T" and "resume@T" suspend and
// resume the application. --play starts a level (L1 by default) from the level list once the menu is
// up, or the tutorial with Play's first press; --unlocked opens every level and power-up (the game's
// debug switches).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using InControl;
using UnityEngine;
using UnityEngine.UI;

static class Program {
    static string playScene;

    internal static int Main(string[] args) {
        float seconds = 60;
        playScene = null;
        waiting.Clear();
        Scenes.LevelsUnlocked = SettingsHandler.powerupsUnlockedDebug = false;
        var input = new List<KeyValuePair<float, Action>>();
        for (int i = 0; i < args.Length; i++) {
            string a = args[i];
            if (a == "--data") Application.persistentDataPath = Path.GetFullPath(args[++i]);
            else if (a == "--seconds") seconds = float.Parse(args[++i], CultureInfo.InvariantCulture);
            else if (a == "--play") playScene = i + 1 < args.Length && !args[i + 1].Contains("@") && !args[i + 1].StartsWith("--") ? args[++i] : "L1";
            else if (a == "--unlocked") Scenes.LevelsUnlocked = SettingsHandler.powerupsUnlockedDebug = true;
            else input.Add(ParseInput(a));
        }
        input.Sort((x, y) => x.Key.CompareTo(y.Key));

        Console.WriteLine("data folder: " + Application.persistentDataPath);
        Scenes.Register();
        Report.Attach();
        Engine.LoadScene(Scenes.FirstScene);

        const float dt = 1f / 60f;
        int next = 0, playStep = playScene != null ? 0 : -1;
        for (float t = 0; t < seconds && !Engine.QuitRequested; t += dt) {
            while (next < input.Count && input[next].Key <= t) input[next++].Value();
            waiting.RemoveAll(Press);
            if (playStep >= 0 && Application.loadedLevelName == "MainMenu") playStep = Play(playStep);
            Engine.Step(dt);
            Report.Frame();
            InputManager.ActiveDevice.Action1.SetPressed(false);
            Input.SetKey(KeyCode.Escape, false);
        }
        if (!Engine.QuitRequested) Application.Quit();
        Report.End();
        return Engine.Exceptions.Count == 0 ? 0 : 1;
    }

    static KeyValuePair<float, Action> ParseInput(string a) {
        string[] p = a.Split('@');
        string[] when = p[1].Split('=');
        float t = float.Parse(when[0], CultureInfo.InvariantCulture);
        Action act;
        switch (p[0]) {
            case "bomb": act = () => InputManager.ActiveDevice.Action1.SetPressed(true); break;
            case "escape": act = () => Input.SetKey(KeyCode.Escape, true); break;
            case "pause": act = () => Engine.Pause(true); break;
            case "press": act = () => waiting.Add(when[1]); break;
            case "resume": act = () => Engine.Pause(false); break;
            case "stick":
                string[] xy = when[1].Split(',');
                var v = new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
                act = () => InputManager.ActiveDevice.LeftStick.SetValue(v);
                break;
            default: throw new ArgumentException("unknown input: " + a);
        }
        return new KeyValuePair<float, Action>(t, act);
    }

    static readonly List<string> waiting = new List<string>();

    /// <summary>Clicks the button NAME if it is showing; whether it was.</summary>
    static bool Press(string name) {
        GameObject button = GameObject.Find(name);
        if (button == null || button.GetComponent<Button>() == null) return false;
        button.GetComponent<Button>().onClick.Invoke();
        return true;
    }

    // Once the menu is up, a player presses Play: the tutorial comes on the first press, else the
    // level list, where a second later the player picks the level and presses Play in its briefing.
    static float pressedAt;
    static int Play(int step) {
        GameController gc = GameController.instance;
        if (gc == null || gc.loadingScreen.enabled) return step;
        if (step == 0) {
            gc.settings.IntroMoviePlayed = true;
            gc.settings.TutorialPlayed = playScene != "Tutorial";
            Press("MainMenu/PlayButton");
            pressedAt = Time.unscaledTime;
            return playScene == "Tutorial" ? -1 : 1;
        }
        if (Time.unscaledTime < pressedAt + 1f) return step;
        int index = gc.LevelData.FindIndex(l => l.sceneName == playScene);
        Button level = index > 0 && index < gc.LevelData.Count - 1 ? GameObject.Find("LevelsPanel/LevelButtons").transform.GetChild(index - 1).GetComponent<Button>() : null;
        if (level == null || !level.interactable) Console.WriteLine(playScene + (level == null ? " is not in the level list" : " is locked (--unlocked opens it)"));
        else {
            level.onClick.Invoke();
            Press("LevelsPanel/Briefing/PlayButton");
        }
        return -1;
    }
}
