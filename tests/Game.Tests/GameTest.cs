using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts a fresh engine with a data folder of its own, and fails if a message threw.
/// The helpers below are the setups that tests of several files share.</summary>
public abstract class GameTest : IDisposable {
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
    /// <summary>The objectives done since the level began to play (PlayLevel).</summary>
    protected readonly List<LevelObjective> done = new List<LevelObjective>();

    protected GameTest() {
        Application.persistentDataPath = dataPath;
        Engine.Reset();
        PausePanel.optionsTabActive = false;   // the game's statics start as a fresh launch has them
        GameController.sceneEnding = false;
    }

    public virtual void Dispose() {
        var errors = Engine.Exceptions.ToArray();
        Engine.Reset();
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        if (errors.Length > 0) throw new AggregateException("messages threw", errors);
    }

    protected static T Make<T>(string name = null, GameObject parent = null) where T : Component {
        var go = new GameObject(name ?? typeof(T).Name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    /// <summary>An object with T built as a scene builds it, then one frame.</summary>
    protected static T Built<T>(Action<T> set = null) where T : Component {
        T c = null;
        Engine.Build(() => {
            c = Make<T>();
            if (set != null) set(c);
        });
        Engine.Step();
        return c;
    }

    protected static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }
    protected static GameController Gc { get { return GameController.instance; } }
    protected static Zeppelin Zeppelin { get { return GameController.instance.zeppelin; } }

    // ------------------------------------------------------------ scenes

    /// <summary>Opens a scene of the game as the player's first scene.</summary>
    protected static void Open(string scene) {
        Scenes.Register();
        Engine.LoadScene(scene);
    }

    /// <summary>A level opened directly, as the game starts one, run until it plays with the loading
    /// screen gone; beforeStart adds what must be in the scene before its first frame.</summary>
    protected Zeppelin PlayLevel(string scene = "L1", Action beforeStart = null) {
        Open(scene);
        if (beforeStart != null) beforeStart();
        Assert.True(Engine.RunUntil(() => Gc.gameState == GameState.Playing && !Gc.loadingScreen.enabled, 5));
        Events.instance.AddListener<LevelObjectiveEvent>(e => done.Add(e.objective));
        return Zeppelin;
    }

    /// <summary>A scene with only the objects every scene holds, run for a tenth of a second.</summary>
    protected static void Quiet(string name = "Quiet") {
        Engine.AddScene(name, Scenes.Persistent);
        Engine.LoadScene(name);
        Engine.Run(0.1f);
    }

    // ------------------------------------------------------------ save files

    protected string SaveFile { get { return Path.Combine(dataPath, "savegame.dat"); } }
    protected string CloudFile { get { return Path.Combine(dataPath, "GooglePlayGames", "SavedGames", "local-player", "savegame"); } }

    protected static void WriteFile(string file, string text) {
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
    }

    protected static string SaveText(EncryptedSaveData save, DateTime time) {
        save.timestamp = time;
        return SettingsHandler.SerializeSaveGame(new SaveGameContainerV2 { version = 2, save = save });
    }

    protected static EncryptedSaveData ReadSave(string text) {
        bool imported = false;
        return SettingsHandler.DeserializeSaveGame(text, ref imported).save;
    }

    protected EncryptedSaveData SavedFile() { return ReadSave(File.ReadAllText(SaveFile)); }

    /// <summary>Banana flags written as "TTFFF".</summary>
    protected static bool[] Flags(string s) { return s.Select(c => c == 'T').ToArray(); }

    /// <summary>A save file of now: L1, L2, ... scored 100 with the bananas given ("TTFFF"), then edited.</summary>
    protected void WriteSave(Action<EncryptedSaveData> edit, params string[] bananas) {
        var save = new EncryptedSaveData();
        for (int i = 0; i < bananas.Length; i++) save.levels.Add(new SavedLevelData { sceneName = "L" + (i + 1), score = 100, bananas = Flags(bananas[i]) });
        if (edit != null) edit(save);
        WriteFile(SaveFile, SaveText(save, DateTime.Now));
    }

    // ------------------------------------------------------------ UI

    /// <summary>Clicks a button by path: a showing object's name, then the path below it.</summary>
    protected static void Click(string path) {
        int slash = path.IndexOf('/');
        Click(GameObject.Find(path.Substring(0, slash)).transform, path.Substring(slash + 1));
    }

    protected static void Click(Component root, string path) { root.transform.Find(path).GetComponent<Button>().onClick.Invoke(); }

    protected static string TextAt(Component root, string path) { return root.transform.Find(path).GetComponent<Text>().text; }

    protected static int HudBananas() { return UICanvas.Instance.bananaPanel.transform.Cast<Transform>().Count(t => t.name == "Banana"); }

    // ------------------------------------------------------------ in a level

    /// <summary>The zeppelin drops a bomb from 6 units above the target, straight down on it.</summary>
    protected static void DropOn(GameObject target) {
        Zeppelin.transform.position = target.transform.position + new Vector3(0, 6, 0);
        Zeppelin.LaunchBomb(0, new Vector2(0, -10));
        Engine.Run(0.5f);
    }

    /// <summary>A bomb of a type launched without force once the zeppelin may bomb again.</summary>
    protected static GameObject Drop(BombType type = BombType.Normal, float charge = 0) {
        Engine.Run(0.35f);
        Zeppelin.SelectBomb(type);
        return Zeppelin.LaunchBomb(charge, Vector2.zero);
    }

    /// <summary>Puts a bomb at a point; the next physics step meets what is there.</summary>
    protected static void LandBomb(GameObject bomb, Vector3 at) {
        bomb.transform.position = at;
        bomb.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        Engine.Step(0.02f);
    }

    protected static Target House(Vector3 at, int hp = 1, int points = 10, float scale = 1) {
        var g = (GameObject)UnityEngine.Object.Instantiate(Prefabs.House, at, Quaternion.identity);
        g.transform.localScale = Vector3.one * scale;
        var t = g.GetComponent<Target>();
        t.hitPoints = hp;
        t.basePointValue = points;
        return t;
    }

    /// <summary>A balloon worth 25 on the Target layer, hanging from a cargo object.</summary>
    protected static Balloon LooseBalloon(Vector3 at) {
        var g = new GameObject("Balloon");
        g.transform.SetParent(new GameObject("Cargo").transform, false);
        g.transform.position = at;
        Build.Layer(g, "Target", "target");
        Build.Looks(g, "Balloon");
        Build.Body(g, true);
        Build.Box(g, 1, 1, true);
        return Build.Add<Balloon>(g, b => {
            b.basePointValue = 25;
            b.scoreTextPrefab = Prefabs.ScoreText;
            b.balloonExplosion = Prefabs.Smoke;
            b.explosionSound = Build.Sound("Pop");
        });
    }

    /// <summary>The zeppelin just before the level's end line, run until the level has ended.</summary>
    protected static void CrossTheLine() {
        Zeppelin.transform.position = new Vector3(Find<LevelEnd>().transform.position.x - 1, 8, 0);
        Assert.True(Engine.RunUntil(() => Gc.gameState == GameState.Ended, 2));
    }

    /// <summary>The level end's debriefing screen, hidden at first, once it shows.</summary>
    protected static Transform Debrief() {
        Transform screen = UICanvas.Instance.transform.Find("LevelEndCanvas(Clone)");
        Assert.False(screen.gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => screen.gameObject.activeSelf, 3));
        return screen;
    }
}
