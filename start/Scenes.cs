// The scenes the game loads by name, standing in for the engine's scene files: each builder creates
// the scene's objects with the game's own components, the field values and the child names that the
// code looks up. Nothing here plays the game; the engine stand-in sends the messages.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using InControl;
using static Build;

static partial class Scenes {
    public const string FirstScene = "Boot";
    public static readonly Vector2 ReferenceResolution = new Vector2(1920, 1080);
    /// <summary>The controller's debug field that opens every level in the list.</summary>
    public static bool LevelsUnlocked;

    /// <summary>Registers every scene, in build order, and the prefabs that the data names.</summary>
    public static void Register() {
        Prefabs.Register();
        Engine.AddScene("Boot", Boot);
        Engine.AddScene("SplashScreen", Splash);
        Engine.AddScene("MainMenu", Menu);
        var levels = ((LevelData)Resources.Load("LevelData")).levels;
        for (int i = 1; i < levels.Count; i++) {
            int index = i;
            string name = levels[i].sceneName;
            Engine.AddScene(name, name == "LevelBoss" ? Boss : name == "Tutorial" ? Tutorial : (System.Action)(() => Level(index)));
        }
        Engine.AddScene("CreditsLevel", Credits);
    }

    static void Boot() {
        Obj("OBBDownloader").AddComponent<OBBDownloader>();
    }

    // ------------------------------------------------------------ in every scene

    static AudioMixer mixer;

    /// <summary>The objects every scene holds: the controller with its loading screen, the event
    /// bus, the sound pool, the input reader and the Facebook manager. A controller from an earlier
    /// scene survives, and the new one removes itself.</summary>
    public static void Persistent() {
        if (mixer == null) mixer = new AudioMixer();
        var gc = Obj("GameController");
        gc.AddComponent<Canvas>();
        gc.AddComponent<Image>();
        Label("LoadingText", gc.transform, "Loading...");
        Ui("Needle", Ui("LoadingGauge", gc.transform));
        Label("LoadingHint", gc.transform);
        Add<LoadingScreenHints>(gc, h => h.hintKeys = new[] { "Hint.1", "Hint.2", "Hint.3", "Hint.4", "Hint.5" });
        Add<GameController>(gc, c => {
            c.gameOverScreen = GameOverScreen();
            c.inGameMusic = Sound("InGameMusic", 120);
            c.deathMusic = Sound("DeathMusic", 20);
            c.levelsUnlockedDebug = LevelsUnlocked;
        });
        Add<Events>(Obj("Events"));
        Add<AudioController>(Obj("AudioController"), a => {
            a.effectsGroup = new AudioMixerGroup(mixer) { name = "Effects" };
            a.dialogueGroup = new AudioMixerGroup(mixer) { name = "Dialogue" };
            a.musicGroup = new AudioMixerGroup(mixer) { name = "Music" };
            a.uiGroup = new AudioMixerGroup(mixer) { name = "UI" };
            a.inGameMusic = new[] { Sound("InGameMusic1", 120), Sound("InGameMusic2", 120) };
        });
        Add<InputController>(Obj("InputController"));
        Add<FacebookManager>(Obj("FacebookManager"), f => f.shareUrl = "https://example.com/game");
        Obj("EventSystem").AddComponent<EventSystem>();
        Add<AudioSource>(Obj("ButtonSound"), s => s.clip = Sound("Button", 0.2f));
        Add<AudioSource>(Obj("BackButtonSound"), s => s.clip = Sound("Back", 0.2f));
    }

    static GameObject GameOverScreen() {
        return Engine.Prefab("GameOverScreen", g => { g.AddComponent<RectTransform>(); Label("Text", g.transform, "Game over"); });
    }

    /// <summary>The main camera, tagged MainCamera, with the background camera as a child.</summary>
    public static Camera MainCamera(bool follow) {
        var go = Obj("Main Camera");
        go.tag = "MainCamera";
        go.transform.position = new Vector3(0, 5, -10);
        var cam = Add<Camera>(go, c => c.orthographicSize = 12);
        Add<Camera>(Obj("BackgroundCamera", go.transform), c => c.orthographicSize = 12);
        if (follow) go.AddComponent<MainCamera>();
        return cam;
    }

    /// <summary>A screen-space canvas at the reference resolution.</summary>
    public static RectTransform Canvas(string name) {
        var rt = Ui(name, null, ReferenceResolution.x, ReferenceResolution.y);
        rt.gameObject.AddComponent<Canvas>();
        rt.gameObject.AddComponent<CanvasScaler>().referenceResolution = ReferenceResolution;
        return rt;
    }

    // ------------------------------------------------------------ boot and splash

    static void Splash() {
        Persistent();
        RectTransform canvas = Canvas("SplashCanvas");
        var analytics = Obj("GameAnalytics");
        analytics.AddComponent<GameAnalyticsSDK.GameAnalytics>();
        analytics.AddComponent<GameAnalyticsSDK.Events.GA_SpecialEvents>();
        analytics.SetActive(false);
        Add<UniRate>(Obj("UniRate"), u => u.enabled = false);
        var splash = Add<SplashScreen>(Obj("SplashScreen"), s => {
            s.fadeTime = 0.5f;
            s.logoShowDuration = 1.5f;
            s.background = Picture("Background", canvas);
            s.firstLogo = Picture("FirstLogo", canvas, "Logo1");
            s.secondLogo = Picture("SecondLogo", canvas, "Logo2");
            s.background.color = Color.black;
            s.firstLogo.color = Color.black;
            s.secondLogo.color = new Color(1, 1, 1, 0);
            s.analytics = analytics;
        });
        ButtonNamed("SkipButton", canvas, splash.OnButton).GetComponent<RectTransform>().sizeDelta = ReferenceResolution;   // a tap anywhere skips the logos
    }

    static void Credits() {
        Persistent();
        MainCamera(false);
        Label("Credits", Canvas("CreditsCanvas"), "Thanks for playing!");
    }
}
