// The level scenes: the HUD canvas, the camera, the zeppelin, the ground, the targets, the objectives
// and the level end.
using System.Collections.Generic;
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
        // The HUD keeps direct references to the score and multiplier labels; both start with the
        // text "0" and "X 1".
        hud.scoreDisplay = Label("Score", canvas, "0");
        hud.multiplierDisplay = Label("Multiplier", canvas, "X 1");

        RectTransform bananas = Ui("BananaPanel", canvas, 600, 100);
        RectTransform popup = Ui("BananaPopup", canvas, 800, 100);
        popup.gameObject.AddComponent<CanvasGroup>();
        Label("Text", popup);
        // The banana panel is given the popup beside it, not a child of itself.
        hud.bananaPanel = Add<BananaPanel>(bananas.gameObject, b => {
            b.bananaSprite = Art("Banana");
            b.descriptionPopup = popup.gameObject;
            b.rewardSound = Sound("Reward", 0.5f);
        });

        ButtonNamed("PauseButton", canvas);
        RectTransform dialogue = Ui("DialoguePanel", canvas, 1400, 250, 0, -ReferenceResolution.y);   // out, below the screen
        var dialoguePanel = Panel<DialoguePanel>(dialogue, MoveDirection.Up);
        dialoguePanel.dialogueText = Label("DialogueText", dialogue);
        dialoguePanel.mugImage = Picture("Mug", dialogue);
        // The fade image starts inactive.
        Picture("FadeImage", canvas).gameObject.SetActive(false);

        RectTransform powerup = Ui("PowerupPanel", canvas, 150, 150);
        hud.powerupIcon = Picture("Icon", powerup);
        hud.powerupDurationGauge = Picture("Gauge", powerup);
        hud.powerupPanel = powerup.gameObject;
        // The power-up panel starts hidden.
        powerup.gameObject.SetActive(false);
        // Made with Engine.Prefab rather than through Prefabs.Once, so each call to Hud builds a
        // fresh dialog prefab.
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
        // The inner button also gets an EventTrigger.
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
        // A full 1920 by 1080 panel.
        RectTransform root = Ui("PausePanel", canvas, 1920, 1080);
        ObjectiveLayout objectives = ObjectiveList("ObjectiveLayout", Ui("ObjectiveTab", root));
        // A row instance renamed "BossObjectiveRow" and parented under the objective list without
        // keeping its world position.
        var bossRow = (GameObject)Object.Instantiate(ObjectiveRowPrefab);
        bossRow.name = "BossObjectiveRow";
        bossRow.transform.SetParent(objectives.transform, false);
        // Built with no extra target, then its moveDirection is forced to None.
        OptionsPanel options = Options("OptionsTab", root, null);
        options.moveDirection = MoveDirection.None;
        Ui("Scrollbar", root).gameObject.AddComponent<Scrollbar>();
        // The panel exists before the tab buttons so its methods can be their listeners; since the
        // target is a MonoBehaviour, ButtonNamed wires them as persistent listeners, which
        // Instantiate keeps.
        var panel = Panel<PausePanel>(root, MoveDirection.Down);
        RectTransform tabs = Ui("TabButtons", root);
        ButtonNamed("ObjectivesTabButton", tabs, panel.OnObjectiveTab);
        ButtonNamed("OptionsTabButton", tabs, panel.OnOptionsTab);
        // The menu and reset buttons get no listener here.
        ButtonNamed("MenuButton", root);
        ButtonNamed("ResetButton", root);
        return panel;
    }

    /// <summary>The touch controls: InControl's manager, its camera and its stick.</summary>
    static TouchStickControl TouchControls() {
        var inControl = Obj("InControl");
        // A child camera with orthographic size 5, handed to the touch manager.
        Camera cam = Add<Camera>(Obj("TouchCamera", inControl.transform), c => c.orthographicSize = 5);
        Add<TouchManager>(inControl, t => t.touchCamera = cam);
        return Obj("TouchStickControl", inControl.transform).AddComponent<TouchStickControl>();
    }

    /// <summary>Flat ground from x -50 to the level's end, its top at y 0, on the Terrain layer, in
    /// pieces 20 wide with their origin at their middle: a scorch decal moves to its piece's origin
    /// and goes once that is a quarter screen (about 10.7) past the left edge, by then off screen.</summary>
    static void Ground(float length) {
        // Pieces are centred every 20 from x -40 while below length - 50: for level 0 Stage gets
        // 270, so centres run -40, -20, …, 200, the last piece reaching x 210, past the level end
        // at 160.
        for (float x = -40; x < length - 50; x += 20) {
            var ground = Obj("Terrain", null, x);
            Layer(ground, "Terrain", "terrain");
            Looks(ground, "Terrain", 20, 10);
            // The collider's top edge is at local y 0 from -10 to 10, its bottom at -10.
            Add<PolygonCollider2D>(ground, c => c.points = new[] { new Vector2(-10, -10), new Vector2(-10, 0), new Vector2(10, 0), new Vector2(10, -10) });
        }
        // The sensor is told the span from -50 to length - 50.
        Add<GroundSensor>(Obj("GroundSensor"), s => { s.fromX = -50; s.toX = length - 50; });
    }

    static ParallaxLayer Background() {
        var sprites = Obj("SpritePool").AddComponent<SpritePool>();
        sprites.spriteLists = new[] { new SpritePool.SpriteList() };
        // Four 2 by 2 frames in list 0, the list AnimatedExplosion's spritePoolIndices point at.
        for (int i = 0; i < 4; i++) sprites.spriteLists[0].list.Add(Art("Explosion" + i, 2, 2));

        var parallax = Obj("ParallaxLayerController");
        Transform far = Obj("FarLayer", parallax.transform).transform;
        Transform near = Obj("NearLayer", parallax.transform).transform;
        Looks(far.gameObject, "Mountains", 80, 20);
        Looks(near.gameObject, "Hills", 80, 10);
        // Factors pair with layers by index: far 0.9, near 0.6.
        var layer = Add<ParallaxLayer>(parallax, p => { p.layers = new[] { far, near }; p.followFactors = new[] { 0.9f, 0.6f }; });

        var clouds = Obj("Cloud Controller");
        Add<CloudController>(clouds, c => c.cloudPrefabs = new[] { Engine.Prefab("Cloud", g => Looks(g, "Cloud", 6, 3)) });
        Add<SpeedLineController>(clouds, s => s.linePrefab = Engine.Prefab("SpeedLine", g => Looks(g, "SpeedLine", 3, 0.05f)));
        return layer;
    }

    /// <summary>What every level scene holds besides the persistent objects: the camera, the HUD, the
    /// touch controls, the background, the light the lightning flashes, the ground, and the zeppelin
    /// placeholder (at x 0, y 8) that the controller swaps for the chosen skin. The level builders
    /// make the persistent objects last, so that the scene's event bus goes after its listeners
    /// when the scene is unloaded.</summary>
    internal static UICanvas Stage(float length, bool bossFight = false) {
        Persistent();
        MainCamera(true);
        UICanvas hud = Hud();
        TouchControls();
        Background();
        Ground(length);
        Obj("Directional light").AddComponent<Light>();
        Obj("Controllers");
        // A clone of the cached "Zeppelin.classic" prefab; boss mode is set on the clone's
        // component only.
        var zeppelin = (GameObject)Object.Instantiate(Prefabs.Zeppelin("classic"), new Vector3(0, 8, 0), Quaternion.identity);
        zeppelin.name = "Zeppelin";
        zeppelin.GetComponent<Zeppelin>().bossFightMode = bossFight;
        return hud;
    }

    static GameObject Put(GameObject prefab, float x, float y, string name = null) {
        // Each Put makes a new instance at z 0 with no rotation; the name is changed only when one
        // is given.
        var g = (GameObject)Object.Instantiate(prefab, new Vector3(x, y, 0), Quaternion.identity);
        if (name != null) g.name = name;
        return g;
    }

    static T Objective<T>(string name, int id, string description, System.Action<T> set) where T : LevelObjective {
        // Finds "Controllers" by name, so it works only after Stage has created it; every
        // objective awards a banana, and the setter runs after id, description and that flag.
        return Add<T>(Obj(name, GameObject.Find("Controllers").transform), o => { o.id = id; o.description = description; o.awardsBanana = true; set(o); });
    }

    /// <summary>A level of LevelData: buildings, trees, vehicles, balloons with power-ups, caged animals
    /// and the five objectives its entry describes; by level index, a woodcutter, birds, mines, storm
    /// clouds, a loop and the lab with the boss's departure. The level end is at x 160 + 20 x index.</summary>
    static void Level(int index) {
        // The level's entry comes from the LevelData resource by index.
        LevelDescription description = ((LevelData)Resources.Load("LevelData")).levels[index];
        // For index 3 the end is 220, and Stage gets 330 so the ground runs past it.
        float end = 160 + 20 * index;
        Stage(end + 110);
        GameObject controllers = GameObject.Find("Controllers");
        var buildings = new GameObject[6];
        var vehicles = new GroundCrawler[2];
        var animals = new GameObject[2];
        // Buildings at x 25, 49, 73, 97, 121 and 145, at y 3.
        for (int i = 0; i < 6; i++) buildings[i] = Put(Prefabs.Building, 25 + 24 * i, 3);
        // Trees at x 37, 85 and 133.
        for (int i = 0; i < 3; i++) Put(Prefabs.Tree, 37 + 48 * i, 2);
        // Balloons at x 45, 80 and 115, at heights 12, 13 and 12.
        for (int i = 0; i < 3; i++) Put(Prefabs.Balloon, 45 + 35 * i, 12 + i % 2);
        for (int i = 0; i < 2; i++) {
            // From level 3 on, the second vehicle is an armed truck.
            vehicles[i] = Put(i == 1 && index >= 3 ? Prefabs.ArmedTruck : Prefabs.Truck, 50 + 40 * i, 1).GetComponent<GroundCrawler>();
            // The first vehicle waits for the zeppelin at x 20, starts at 50 and stops at 90; the
            // second uses 60, 90 and 130.
            vehicles[i].zeppelinTriggerX = 20 + 40 * i;
            vehicles[i].stopAtX = 90 + 40 * i;
            // The "Cage/Animal" path matches the hierarchy CageSet builds; cages stand at x 75
            // (cow) and 120 (monkey).
            animals[i] = Put(Prefabs.CageSet(i == 1, index % 4 == 0), 75 + 45 * i, 0).transform.Find("Cage/Animal").gameObject;
            // Even levels get two mines, at x 70 and 120.
            if (index % 2 == 0) Put(Prefabs.MineBalloon, 70 + 50 * i, 12.5f);
            // From level 7, two clouds at x 110 and 160, y 17.
            if (index >= 7) Put(Prefabs.StormCloud, 110 + 50 * i, 17, "StormCloud");
        }
        // The manager gets the same two vehicles that objective 1 counts.
        Add<VehicleManager>(controllers, m => m.managedVehicles = vehicles);
        Add<PowerupGenerator>(controllers, g => g.areas = new List<PowerupArea> {
            new PowerupArea { rect = new Rect(60, 13, 20, 1), chanceOfPowerup = 1 },
            new PowerupArea { rect = new Rect(130, 13, 20, 1), chanceOfPowerup = 0.5f }
        });
        // Levels 0, 3, 6, 9 and 12 get a woodcutter at x 20 that waits for the zeppelin at x 10.
        if (index % 3 == 0) Put(Prefabs.Woodcutter, 20, 1).GetComponent<Woodcutter>().zeppelinTriggerX = 10;
        // From level 2, a wedge of four birds at x 100 that flies left once the zeppelin reaches x
        // 70.
        if (index >= 2) Add<FlockController>(Obj("Flock", null, 100, 10), f => {
            f.birdPrefab = Prefabs.Bird;
            f.numOfBirds = 4;
            f.distanceBetweenBirds = 2;
            f.formation = FlockFormation.Wedge;
            f.flyAltitude = 10;
            f.flyVector = new Vector2(-4, 0);
            f.hoverTimer = 1;
            f.waitForZeppelin = true;
            f.zeppelinTriggerX = 70;
        });
        // Only level 10 loops, from x 10 to x 160, respawning targets.
        if (index == 10) Add<LevelLooper>(Obj("LevelLooper"), l => l.levelSegments = new[] {
            new LevelLooper.LevelSegment { loopStartObject = Obj("LoopStart", null, 10).transform, loopEndObject = Obj("LoopEnd", null, 160).transform, respawnTargets = true }
        });
        if (index == 12) {
            Add<LabDestroyer>(Obj("LabDestroyer"), l => {
                // Level 12's end is 400, so the lab stands at x 380 and the boss at 370.
                l.labBase = Put(Prefabs.Building, end - 20, 3, "Lab").GetComponent<Target>();
                l.explosion = Prefabs.Explosion;
                l.explosionSound = Sound("LabExplosion", 3);
            });
            GameObject boss = Looks(Obj("BossReveal", null, end - 30, 14), "Boss", 8, 3).gameObject;
            Body(boss, true);
            // Obj sets world positions, so the wheel is 1.8 below the boss at the same x.
            Looks(Obj("ZeppelinWheel", boss.transform, end - 30, 12.2f), "Wheel", 0.5f, 0.5f);
            boss.AddComponent<BossReveal>();
        }

        Sprite mug = Art("Mug.Pilot");
        GameObject dialogue = Obj("Dialogue", null, 8);
        Layer(dialogue, "Level");   // a line only the zeppelin meets
        // A trigger 1 wide and 100 tall at x 8 spans the whole height the zeppelin can fly.
        Add<RandomDialogueTrigger>(Box(dialogue, 1, 100, true).gameObject, d => {
            d.dialogueTexts = new[] { "Bombs away!<br>Mind the trees.", "Level " + index + ": show them!" };
            d.dialogueMugSprites = new[] { mug, mug };
            d.useAudioClipLength = false;
        });
        Add<TargetDialogueTrigger>(Obj("WinDialogue"), d => {
            // Reports on objective 0, the buildings.
            d.objectiveId = 0;
            d.triggerImmediately = d.randomizeDialogue = true;
            d.onWinTexts = new[] { "That's the buildings done!" };
            d.onFailTexts = new[] { "Oh no!" };
            d.onWinMugSprites = d.onFailMugSprites = new[] { mug };
            d.onFailVoices = new[] { Sound("Fail") };
            d.useAudioClipLength = false;
        });

        // Entries 0 to 3 give the first four objectives' text; the score objective uses a fixed
        // key.
        string[] texts = description.objectiveDescriptions;
        // Half of the six buildings, so 3 must be destroyed.
        Objective<DestroyObjective>("DestroyBuildings", 0, texts[0], o => { o.requiredPercentage = 50; o.targets = buildings; });
        // Both vehicles are required, passed as their GameObjects.
        Objective<DestroyObjective>("DestroyVehicles", 1, texts[1], o => { o.requiredPercentage = 100; o.targets = System.Array.ConvertAll(vehicles, v => v.gameObject); });
        Objective<PopBalloonsObjective>("PopBalloons", 2, texts[2], o => o.numberOfBalloons = 2);
        Objective<FreeAnimalsObjective>("FreeAnimals", 3, texts[3], o => { o.requiredPercentage = 50; o.animals = animals; });
        Objective<ScoreObjective>("Score", 4, "Level.ScoreObjective", o => o.targetScore = description.scoreObjectiveValue);
        GameObject levelEnd = Obj("LevelEnd", null, end, 0);
        Layer(levelEnd, "Level");   // the line only the zeppelin meets
        Add<LevelEnd>(levelEnd, e => {
            e.waitBeforeDebriefing = 2f;
            e.successSound = Sound("Success", 2f);
            e.bananaSplatSound = Sound("BananaSplat", 0.3f);
            // LevelEndScreen and Leaderboard build new prefabs with each level.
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
            // These five buttons get no listener here.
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
            // The tab and close methods belong to the board, a MonoBehaviour, so ButtonNamed wires
            // them persistently and they survive Instantiate.
            ButtonNamed("AllTab", g.transform, board.OnAllTab);
            ButtonNamed("FriendsTab", g.transform, board.OnFriendsTab);
            ButtonNamed("TopTab", g.transform, board.OnTopTab);
            ButtonNamed("CloseButton", g.transform, board.OnClose);
        });
    }
}
