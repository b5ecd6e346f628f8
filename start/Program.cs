// The start program: it does the engine's part. It registers the scenes, loads the first one and runs
// frames, feeding the input a player's device would give, and prints what the game does.
//
//   dotnet run --project start -- [--data DIR] [--seconds N] [--play] [input...]
//
// input: "bomb@T" presses the bomb button at T seconds (released a frame later), "stick@T=X,Y" holds
// the stick at (X, Y) from T seconds, "escape@T" presses Escape, "pause@T" and "resume@T" suspend
// and resume the application. --play starts level 1 from the level list once the menu is up.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using InControl;
using UnityEngine;
using UnityEngine.UI;

static class Program {
    static int Main(string[] args) {
        float seconds = 60;
        bool play = false;
        var input = new List<KeyValuePair<float, Action>>();
        for (int i = 0; i < args.Length; i++) {
            string a = args[i];
            if (a == "--data") Application.persistentDataPath = Path.GetFullPath(args[++i]);
            else if (a == "--seconds") seconds = float.Parse(args[++i], CultureInfo.InvariantCulture);
            else if (a == "--play") play = true;
            else input.Add(ParseInput(a));
        }
        input.Sort((x, y) => x.Key.CompareTo(y.Key));

        Console.WriteLine("data folder: " + Application.persistentDataPath);
        Scenes.Register();
        Report.Attach();
        Engine.LoadScene(Scenes.FirstScene);

        const float dt = 1f / 60f;
        int next = 0, playStep = play ? 0 : -1;
        for (float t = 0; t < seconds && !Engine.QuitRequested; t += dt) {
            while (next < input.Count && input[next].Key <= t) input[next++].Value();
            if (playStep >= 0 && Application.loadedLevelName == "MainMenu") playStep = StartFirstLevel(playStep);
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

    // Once the menu is up, a player presses Play, then level 1 in the list a second later, then Play in
    // its briefing; -1 once done.
    static float pressedAt;
    static int StartFirstLevel(int step) {
        if (GameController.instance == null || GameController.instance.loadingScreen.enabled) return step;
        if (step == 0) {
            GameController.instance.settings.TutorialPlayed = true;
            GameController.instance.settings.IntroMoviePlayed = true;
            GameObject.Find("MainMenu/PlayButton").GetComponent<Button>().onClick.Invoke();
            pressedAt = Time.unscaledTime;
            return 1;
        }
        if (Time.unscaledTime < pressedAt + 1f) return step;
        GameObject.Find("LevelsPanel/LevelButtons").transform.GetChild(0).GetComponent<Button>().onClick.Invoke();
        GameObject.Find("LevelsPanel/Briefing/PlayButton").GetComponent<Button>().onClick.Invoke();
        return -1;
    }
}
