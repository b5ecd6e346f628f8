// The level scenes: the HUD canvas, the camera, the zeppelin, the ground, the targets, the objectives
// and the level end.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using InControl;
using static Build;

static partial class Scenes {
    /// <summary>The in-game HUD with everything the game's code finds under it by name.</summary>
    public static UICanvas Hud() {
        RectTransform canvas = Canvas("UICanvas");
        var hud = canvas.gameObject.AddComponent<UICanvas>();
        hud.scoreDisplay = Label("Score", canvas, "0");
        hud.multiplierDisplay = Label("Multiplier", canvas, "X 1");

        RectTransform bananas = Ui("BananaPanel", canvas, 600, 100);
        RectTransform popup = Ui("BananaPopup", canvas, 800, 100);
        popup.gameObject.AddComponent<CanvasGroup>();
        Label("Text", popup);
        hud.bananaPanel = Add<BananaPanel>(bananas.gameObject, b => {
            b.bananaSprite = Art("Banana");
            b.descriptionPopup = popup.gameObject;
            b.rewardSound = Sound("Reward", 0.5f);
        });

        ButtonNamed("PauseButton", canvas);
        RectTransform dialogue = Ui("DialoguePanel", canvas, 1400, 250);
        Add<DialoguePanel>(dialogue.gameObject, d => {
            d.moveDirection = MoveDirection.Up;
            d.slideSound = SlideSound(dialogue);
            d.dialogueText = Label("DialogueText", dialogue);
            d.mugImage = Picture("Mug", dialogue);
        });
        Picture("FadeImage", canvas).gameObject.SetActive(false);

        RectTransform powerup = Ui("PowerupPanel", canvas, 150, 150);
        hud.powerupIcon = Picture("Icon", powerup);
        hud.powerupDurationGauge = Picture("Gauge", powerup);
        hud.powerupPanel = powerup.gameObject;
        powerup.gameObject.SetActive(false);
        hud.powerupHelpDialogPrefab = Engine.Prefab("PowerupHelpDialog", d => {
            d.AddComponent<RectTransform>();
            RectTransform panel = Ui("Panel", d.transform, 1200, 700);
            Label("PickupText", panel);
            Label("HelpText", panel);
            Picture("Icon", Ui("IconBg", panel));
            ButtonNamed("OkButton", panel);
            d.AddComponent<PowerupHelpDialog>();
        });

        RectTransform aim = Ui("AimAssistIcon", canvas, 60, 60);
        aim.gameObject.AddComponent<AimAssist>();
        hud.aimAssistIcon = aim;

        RectTransform bomb = Ui("BombButton", canvas, 250, 250);
        ButtonNamed("Button", bomb).gameObject.AddComponent<EventTrigger>();
        RectTransform gauge = Ui("BouncingBombGauge", bomb);
        gauge.gameObject.AddComponent<CanvasGroup>();
        Ui("Needle", gauge);
        Add<BombButton>(bomb.gameObject, b => {
            b.defaultPosition = new Vector2(10, 15);
            b.floatingButtonArea = new Vector2(30, 50);
            b.standardBombButtonImage = Art("BombButton");
            b.bouncyBombButtonImage = Art("BouncyBombButton");
        });
        hud.bombButton = bomb.gameObject;

        hud.pausePanel = PausePanel(canvas);
        return hud;
    }

    static PausePanel PausePanel(Transform canvas) {
        RectTransform root = Ui("PausePanel", canvas, 1920, 1080);
        ObjectiveList("ObjectiveLayout", Ui("ObjectiveTab", root));
        OptionsPanel options = Options("OptionsTab", root, null);
        options.moveDirection = MoveDirection.None;
        Ui("Scrollbar", root).gameObject.AddComponent<Scrollbar>();
        var panel = root.gameObject.AddComponent<PausePanel>();
        panel.moveDirection = MoveDirection.Down;
        panel.slideSound = SlideSound(root);
        RectTransform tabs = Ui("TabButtons", root);
        ButtonNamed("ObjectivesTabButton", tabs, panel.OnObjectiveTab);
        ButtonNamed("OptionsTabButton", tabs, panel.OnOptionsTab);
        ButtonNamed("MenuButton", root);
        ButtonNamed("ResetButton", root);
        return panel;
    }

    /// <summary>The touch controls: InControl's manager and its stick.</summary>
    static void TouchControls() {
        var inControl = Obj("InControl");
        inControl.AddComponent<TouchManager>();
        Obj("TouchStickControl", inControl.transform).AddComponent<TouchStickControl>();
    }

    /// <summary>Flat ground from x -50 to the level's end, its top at y 0, on the Terrain layer.</summary>
    static void Ground(float length) {
        var ground = Obj("Terrain");
        Layer(ground, "Terrain", "terrain");
        Looks(ground, "Terrain", length, 10).transform.position = Vector3.zero;
        Add<PolygonCollider2D>(ground, c => c.points = new[] {
            new Vector2(-50, -10), new Vector2(-50, 0), new Vector2(length - 50, 0), new Vector2(length - 50, -10)
        });
        Add<GroundSensor>(Obj("GroundSensor"), s => {
            s.fromX = -50;
            s.toX = length - 50;
        });
    }

    static void Background(Camera camera) {
        var sprites = Obj("SpritePool").AddComponent<SpritePool>();
        sprites.spriteLists = new[] { new SpritePool.SpriteList() };
        for (int i = 0; i < 4; i++) sprites.spriteLists[0].list.Add(Art("Explosion" + i, 2, 2));

        var parallax = Obj("ParallaxLayerController");
        Transform far = Obj("FarLayer", parallax.transform).transform;
        Transform near = Obj("NearLayer", parallax.transform).transform;
        Looks(far.gameObject, "Mountains", 80, 20);
        Looks(near.gameObject, "Hills", 80, 10);
        Add<ParallaxLayer>(parallax, p => {
            p.layers = new[] { far, near };
            p.followFactors = new[] { 0.9f, 0.6f };
        });

        var clouds = Obj("Cloud Controller");
        Add<CloudController>(clouds, c => c.cloudPrefabs = new[] { Engine.Prefab("Cloud", g => Looks(g, "Cloud", 6, 3)) });
        Add<SpeedLineController>(clouds, s => s.linePrefab = Engine.Prefab("SpeedLine", g => Looks(g, "SpeedLine", 3, 0.05f)));
    }

    /// <summary>A level: built from its entry in LevelData, 300 units long with a row of houses.</summary>
    static void Level(int index) {
        LevelDescription description = ((LevelData)Resources.Load("LevelData")).levels[index];
        const float length = 300;
        Persistent();
        Camera camera = MainCamera(true);
        Hud();
        TouchControls();
        Background(camera);
        Ground(length);

        var zeppelin = (GameObject)Object.Instantiate(Prefabs.Zeppelin("classic"), new Vector3(0, 8, 0), Quaternion.identity);
        zeppelin.name = "Zeppelin";

        var houses = new GameObject[8];
        for (int i = 0; i < houses.Length; i++) {
            houses[i] = (GameObject)Object.Instantiate(Prefabs.House, new Vector3(30 + 25 * i, 2, 0), Quaternion.identity);
        }

        var objectives = Obj("Objectives").transform;
        Add<DestroyObjective>(Obj("DestroyBuildings", objectives), o => {
            o.id = 0;
            o.description = description.objectiveDescriptions[0];
            o.awardsBanana = true;
            o.requiredPercentage = 50;
            o.targets = houses;
        });
        Add<ScoreObjective>(Obj("Score", objectives), o => {
            o.id = 4;
            o.description = "Level.ScoreObjective";
            o.awardsBanana = true;
            o.targetScore = description.scoreObjectiveValue;
        });

        Add<LevelEnd>(Obj("LevelEnd", null, length - 60, 0), e => {
            e.waitBeforeDebriefing = 2f;
            e.successSound = Sound("Success", 2f);
            e.bananaSplatSound = Sound("BananaSplat", 0.3f);
            e.levelEndScreen = LevelEndScreen();
            e.leaderboardPrefab = Leaderboard();
        });
    }

    static GameObject LevelEndScreen() {
        return Engine.Prefab("LevelEndCanvas", g => {
            g.AddComponent<RectTransform>();
            Label("Score", g.transform);
            Label("BestScore", g.transform);
            ObjectiveList("ObjectiveLayout", g.transform);
            RectTransform dialog = Ui("PowerupUnlockDialog", g.transform);
            RectTransform unlock = Ui("UnlockPanel", dialog, 1200, 600);
            Label("Description", unlock);
            Label("NextUnlockText", unlock);
            Picture("PowerupImage", unlock);
            ButtonNamed("OkButton", unlock);
            dialog.gameObject.AddComponent<PowerupUnlockDialog>();
            foreach (string b in new[] { "QuitButton", "RestartButton", "ContinueButton", "ShareButton", "LeaderboardButton" }) ButtonNamed(b, g.transform);
        });
    }

    static GameObject Leaderboard() {
        return Engine.Prefab("Leaderboard", g => {
            g.AddComponent<RectTransform>();
            var board = g.AddComponent<LeaderboardPanel>();
            board.content = Ui("Content", g.transform, 1000, 800);
            board.emptyText = Label("Empty", g.transform, "No scores yet");
            board.rowPrefab = Engine.Prefab("LeaderboardRow", r => {
                r.AddComponent<RectTransform>();
                Label("Rank", r.transform);
                Label("Name", r.transform);
                Label("Score", r.transform);
            });
            ButtonNamed("AllTab", g.transform, board.OnAllTab);
            ButtonNamed("FriendsTab", g.transform, board.OnFriendsTab);
            ButtonNamed("TopTab", g.transform, board.OnTopTab);
            ButtonNamed("CloseButton", g.transform, board.OnClose);
        });
    }
}
