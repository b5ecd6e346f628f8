// The boss level and the tutorial: the stage of every level with their own set pieces and HUD parts.
using InControl;
using UnityEngine;
using UnityEngine.UI;
using static Build;

static partial class Scenes {
    /// <summary>"LevelBoss": the boss zeppelin with its guns, laser and health bar, a loop that lasts
    /// until it is down, an armed truck, and BossLevelEnd for the ending.</summary>
    static void Boss() {
        UICanvas hud = Stage(1000, true);
        GameObject boss = Solid(Obj("Boss", null, 25, 12), "Enemy", "enemy", 8, 3, false, false, 0);
        Add<ParticleSystem>(Obj("DamageSmoke1", boss.transform, 24, 13));
        Add<ParticleSystem>(Obj("DamageSmoke2", boss.transform, 26, 13));
        Looks(Obj("ZeppelinWheel", boss.transform, 25, 10.2f), "Wheel", 0.5f, 0.5f);
        Looks(Obj("AimingBeam", boss.transform, 15, 12), "AimingBeam", 20, 0.1f);
        // The same 1 by 0.6 size goes to both Looks and Box, so the laser's art and its box match.
        GameObject laser = Box(Looks(Obj("FrickinLasers", boss.transform, 15, 12), "Laser", 1, 0.6f).gameObject, 1, 0.6f, true).gameObject;
        Add<LaserBeam>(laser, l => { l.pulseSpeed = 10; l.pulseIntensity = 0.1f; });
        // The engine sound loops for as long as the boss object exists.
        Add<SoundSource>(boss, s => { s.audioClip = Sound("BossEngine", 2); s.loop = true; });
        // The health panel is 800 by 60 on the HUD. Its Bar picture becomes the boss's healthBar
        // below.
        RectTransform health = Ui("BossHealthPanel", hud.transform, 800, 60);
        BossZeppelin bz = Clips(Add<BossZeppelin>(boss, b => {
            b.hitPoints = 30;
            // groundMin and groundMax keep the boss between 8 and 16. The two ground check offsets
            // sit symmetrically at ±3 across and 2 below.
            b.groundMin = 8; b.groundMax = 16;
            b.groundCheckOffset = new Vector2(-3, -2); b.groundCheckOffset2 = new Vector2(3, -2);
            b.maxHorizontalAcceleration = 4; b.maxVerticalAcceleration = 3;
            b.maxHorizontalSpeed = 12; b.maxVerticalSpeed = 3; b.maxVerticalTime = 2;
            b.playerDistanceTarget = 20; b.bombProbability = 0.01f;
            b.stateCheckInterval = 5; b.stateCheckRange = 1;
            b.shotPrefab = Prefabs.Shot;
            // These chained assignments give both fields the same prefab. The smoke line below
            // works the same way.
            b.fallingExplosionsPrefab = b.hugeExplosion2Prefab = Prefabs.SmallExplosion;
            b.smallDebrisPrefab = b.smokeCloudPrefab = Prefabs.Smoke;
            b.laserExplosionPrefabs = new[] { Prefabs.Explosion };
            b.firePrefab = Engine.Prefab("BossFire", f => Looks(f, "Fire", 2, 1));
            b.hugeExplosionPrefab = Engine.Prefab("HugeExplosion", e => Add<HugeExplosion>(e, h => {
                h.particleEffectPrefab = Prefabs.Smoke;
                h.shockwaveMaterial = new Material(Shader.Find("Shockwave"));
            }));
            b.healthBar = Picture("Bar", health);
        }));
        // made before the truck, so it starts first and finds the truck before it hides itself
        var end = Add<BossLevelEnd>(Obj("BossLevelEnd"), e => {
            e.boss = bz;
            // GameObject.Find returns null when no active "Zeppelin" exists, and GetComponent
            // would then throw. This line therefore relies on Stage having created it first.
            e.zeppelin = GameObject.Find("Zeppelin").GetComponent<Zeppelin>();
            e.fallingSound = Sound("Falling", 8);
        });
        // The boss's bossExploded event calls BossLevelEnd.BossExploded.
        bz.bossExploded.AddListener(end.BossExploded);
        // The truck starts at x 60 and is given zeppelinTriggerX 30 and stopAtX 120.
        var truck = Put(Prefabs.ArmedTruck, 60, 1).GetComponent<GroundCrawler>();
        truck.zeppelinTriggerX = 30;
        truck.stopAtX = 120;
        // The VehicleManager goes on the existing "Controllers" object and manages only this
        // truck.
        Add<VehicleManager>(GameObject.Find("Controllers"), m => m.managedVehicles = new[] { truck });
        // The objective needs 100 percent of its targets destroyed, and the boss is the only
        // target.
        Objective<DestroyObjective>("DefeatBoss", 0, "Objective.DefeatBoss", o => { o.requiredPercentage = 100; o.targets = new[] { boss }; });
        // The level has one segment, running from LoopStart to LoopEnd at x 200.
        Add<LevelLooper>(Obj("LevelLooper"), l => l.levelSegments = new[] { new LevelLooper.LevelSegment { loopStartObject = Obj("LoopStart").transform, loopEndObject = Obj("LoopEnd", null, 200).transform } });
    }

    /// <summary>"Tutorial": the flying lessons from x 10, a teleport to the bombing lesson at x 200 with
    /// five houses, a teleport to x 400 and the tutorial's end at x 440; hints on the way.</summary>
    static void Tutorial() {
        Transform hud = Stage(600).transform;
        // FindObjectOfType returns null if there is none. The stick and parallax found here are
        // handed to both tutorials.
        TouchStickControl stick = Object.FindObjectOfType<TouchStickControl>();
        ParallaxLayer parallax = Object.FindObjectOfType<ParallaxLayer>();
        RectTransform hint = Ui("ControlHintPanel", hud, 1000, 600);
        Picture("Arrow", hint, "Arrow");
        ButtonNamed("OkButton", hint);
        ButtonNamed("PauseButtonProxy", hint);
        foreach (string n in new[] { "HighAltitudeLine", "LowAltitudeLine", "HighArrow", "LowArrow", "FasterArrow", "SlowerArrow", "BombButtonArrow" }) {
            // Names ending in "Line" use the Line art; the others use Arrow art and get an
            // animated TutorialArrow. For example, "HighAltitudeLine" gets a plain line and
            // "FasterArrow" gets an arrow. All seven start hidden.
            Image i = Picture(n, hud, n.EndsWith("Line") ? "Line" : "Arrow");
            if (!n.EndsWith("Line")) Add<TutorialArrow>(i.gameObject, a => { a.animated = true; a.animationTime = 0.5f; });
            i.gameObject.SetActive(false);
        }
        string[] lessons = { "High", "Fly up!", "Low", "Fly down!", "Faster", "Push right to speed up!", "Slower", "Pull left to slow down!", "Bomb", "Bomb the houses!" };
        // The array holds name and text pairs, so i steps by 2 and lessons[i + 1] is the text.
        for (int i = 0; i < lessons.Length; i += 2) {
            // When i < 4 (High, Low), the name ends in "AltitudeTutorialPanel"; otherwise it ends
            // in "TutorialPanel", as in "BombTutorialPanel". The last argument steps 300, 200,
            // 100, 0, -100.
            RectTransform panel = Ui(lessons[i] + (i < 4 ? "AltitudeTutorialPanel" : "TutorialPanel"), hud, 600, 100, 1000, 300 - 50 * i);
            Picture("Banana", panel, "BananaUnset");
            Label("Text", panel, lessons[i + 1]);
        }
        // This finds the panel made when i = 8. The "0/3" counter matches targetsToDestroy 3
        // below.
        Label("Number", hud.Find("BombTutorialPanel"), "0/3");
        Text steer = Label("SteerHint", hud, "Hold the stick to steer.");
        Text bomb = Label("BombHint", hud, "Tap the bomb button to drop a bomb.");
        // The steer hint shows with no delay; the bomb hint has a delay of 5.
        Add<TutorialTrigger>(Obj("TutorialTrigger", null, 5), t => t.graphics = new[] { new TutorialTrigger.TutorialGraphic { graphic = steer }, new TutorialTrigger.TutorialGraphic { graphic = bomb, delay = 5 } });

        var speedDialogue = Add<RandomDialogueTrigger>(Obj("SpeedDialogue"), d => {
            d.dialogueTexts = new[] { "Now let's try the throttle." };
            d.dialogueMugSprites = new[] { Art("Mug.Instructor") };
            d.useAudioClipLength = false;
        });
        // This places five houses at x 260, 285, 310, 335 and 360, between the bombing start at
        // 200 and its end at 400.
        for (int i = 0; i < 5; i++) Put(Prefabs.House, 260 + 25 * i, 2);
        var lessonObject = Obj("Tutorial");
        Add<FlyingTutorial>(lessonObject, f => {
            f.id = 0;
            f.description = "Objective.Fly";
            f.awardsBanana = true;
            f.tutorialStartObject = Obj("FlyingStart", null, 10);
            // The chained assignment sets both start delays to 1.
            f.altitudeTutorialStartDelay = f.speedTutorialStartDelay = 1;
            f.highAltitude = 12;
            f.lowAltitude = 4;
            f.speedDialogue = speedDialogue;
            f.goldBanana = Art("GoldBanana");
            f.teleportOnComplete = Obj("BombingStart", null, 200, 8);
            f.parallaxLayer = parallax;
            f.leftStick = stick;
            // GameObject.Find takes a hierarchy path here, so "TouchCamera" must be a child of
            // "InControl".
            f.touchCamera = GameObject.Find("InControl/TouchCamera").GetComponent<Camera>();
            f.whooshSound = Add<AudioSource>(lessonObject, a => a.clip = Sound("Whoosh", 0.5f));
        });
        Add<BombingTutorial>(lessonObject, b => {
            b.id = 1;
            b.description = "Objective.Bomb";
            b.awardsBanana = true;
            b.tutorialStartDelay = 1;
            b.targetsToDestroy = 3;
            // Transform.Find also finds inactive children, so it still reaches the arrow that the
            // loop above hid.
            b.bombButtonArrow = hud.Find("BombButtonArrow").gameObject;
            b.teleportOnComplete = Obj("BombingEnd", null, 400, 8);
            b.parallaxLayer = parallax;
            b.aimAssistPrefab = Engine.Prefab("BombTrajectoryAssist", a => {
                a.AddComponent<LineRenderer>();
                Add<BombTrajectoryAssist>(a, t => t.timeStep = 0.1f);
            });
        });
        GameObject tutorialEnd = Obj("TutorialEnd", null, 440);
        // TutorialEnd sits at x 440 on the "Level" layer.
        Layer(tutorialEnd, "Level");
        tutorialEnd.AddComponent<TutorialEnd>();
    }
}
