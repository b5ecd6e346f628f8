/*
 * Tests for level 1's enemies and hazards. Each test builds its enemies inside Level, which loads
 * scene "L1" and plays it. The test then drives game time with Engine.Step, Engine.Run or Until
 * and checks positions, states, score, heard events and popups. Game and Zep read the
 * GameController singleton on every access, so they only mean something once Level has loaded a
 * scene. Heard must be called before the action whose event it should catch. Enemy, Vehicle and
 * Block are internal, so other tests can lay out the same enemies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Build;
using Object = UnityEngine.Object;

/// <summary>Enemies and hazards built into level 1 as its scene would hold them.</summary>
public class EnemyTests : GameTest {
    /// <summary>
    /// Reads GameController.instance on every access instead of caching it, so it always follows
    /// the scene most recently loaded.
    /// </summary>
    internal static GameController Game { get { return GameController.instance; } }
    /// <summary>
    /// Goes through the same singleton on every access, so it stays current when a scene reloads.
    /// </summary>
    internal static Zeppelin Zep { get { return GameController.instance.zeppelin; } }

    /// <summary>Level 1 holding only what every level holds, with other scene objects; runs until the game is Playing.</summary>
    internal static void Level(Action build = null, bool play = true) {
        // The lambda given to AddScene is what fills L1, using Scenes.Stage(300), so the shared
        // scene pieces are registered before L1 is added and loaded.
        Scenes.Register();
        Engine.AddScene("L1", () => Scenes.Stage(300));
        Engine.LoadScene("L1");
        // Build runs after the load, so the test's objects sit beside what Stage put in the scene.
        if (build != null) Engine.Build(build);
        // With play true, the test fails unless the game reaches Playing within 3 seconds. Tests
        // that time events from the very start pass false and get one step, so Time.time is still
        // near zero when they begin to measure.
        if (play) Until(() => Game.gameState == GameState.Playing, 3);
        else Engine.Step();
    }

    /// <summary>
    /// Turns a RunUntil that gives up into a failed assertion. The default dt of 1/60 s is one
    /// frame; tests that do velocity arithmetic pass 0.02.
    /// </summary>
    internal static void Until(Func<bool> condition, float seconds, float dt = 1 / 60f) {
        Assert.True(Engine.RunUntil(condition, seconds, dt));
    }

    /// <summary>
    /// The list collects only events of type T raised after this call, so each test calls Heard
    /// before the action it watches. The listener stays registered for the rest of the test.
    /// </summary>
    internal static List<T> Heard<T>() where T : GameEvent {
        var list = new List<T>();
        Events.instance.AddListener<T>(list.Add);
        return list;
    }

    /// <summary>
    /// Returns the text of every ScorePopup that currently exists, so a test can look for a string
    /// such as "+200".
    /// </summary>
    internal static string[] Popups() {
        return Object.FindObjectsOfType<ScorePopup>().Select(p => p.GetComponent<Text>().text).ToArray();
    }

    /// <summary>The zeppelin drops a bomb straight down onto a point just below its launch.</summary>
    internal static void Bomb(float x, float y) {
        // Puts the zeppelin 1.4 above the target point and requires LaunchBomb to return a bomb.
        // The tests rely on 0.32 s being enough for that bomb to reach y. For example, Bomb(10,
        // 3.5f) drops from (10, 4.9).
        Zep.transform.position = new Vector3(x, y + 1.4f, 0);
        Assert.NotNull(Zep.LaunchBomb(0, Vector2.zero));
        Engine.Run(0.32f);
    }

    // ------------------------------------------------------------ J55 Thing states

    class Probe : Thing {
        /// <summary>
        /// Counters that record which state got each message.
        /// </summary>
        public int StateBusy, updates, hits;
        public override void Awake() {
            base.Awake();
            // AddState returns the new state's index. That index is what SetState takes and what
            // currentState reports, so Busy's delegates only count while Busy is current.
            StateBusy = AddState(new State { update = () => updates++, applyDamage = d => hits++ });
        }
    }

    [Fact] // J55
    public void ThingForwardsMessagesToItsCurrentState() {
        Probe p = null;
        Engine.Build(() => p = Make<Probe>());
        Engine.Step();
        Assert.Equal(p.StateDefault, p.currentState);
        // This damage arrives while the default state is current, so Busy's hit counter must not
        // see it. The final {1, 1} proves that.
        p.ApplyDamage(new Damage());
        p.SetState(p.StateBusy);
        Assert.Equal(p.StateDefault, p.previousState);
        Engine.Step();
        p.ApplyDamage(new Damage());
        Assert.Equal(new[] { 1, 1 }, new[] { p.updates, p.hits });
        p.SetState(p.StateDead);
        Engine.Step();
        Assert.True(p.IsDead);
        // After one step in StateDead, updates is still 1, so Busy's update no longer runs once
        // the state has changed.
        Assert.Equal(1, p.updates);
    }

    // ------------------------------------------------------------ birds

    const int Hovering = 3, Flying = 4, Plummeting = 5;   // AerialHazard's states, in the order it adds them

    /// <summary>An enemy's parts: the Enemy layer and tag, art, a kinematic body and a box.</summary>
    internal static GameObject Enemy(GameObject g, float w, float h, bool trigger = false) {
        // Returns g so callers can chain further components on it, as BirdPrefab does with the
        // Animator.
        Layer(g, "Enemy", "enemy");
        Looks(g, g.name, w, h);
        Body(g, true);
        Box(g, w, h, trigger);
        return g;
    }

    /// <summary>
    /// set runs after the defaults, so a test's overrides win. The splat and death sounds share one
    /// clip, so a test can check either.
    /// </summary>
    static GameObject BirdPrefab(Action<Bird> set = null) {
        return Engine.Prefab("Bird", g => {
            Enemy(g, 1, 1, true).AddComponent<Animator>();
            Add<Bird>(g, b => {
                b.splatSound = b.deathSound = Sound("Splat", 0.5f);
                b.scoreTextPrefab = Prefabs.ScoreText;
                b.flyVector = new Vector2(-4, 0);
                if (set != null) set(b);
            });
        });
    }

    /// <summary>
    /// Places a copy of the bird prefab at (x, y) and hands back its Bird component.
    /// </summary>
    static Bird Bird(float x, float y, Action<Bird> set = null) {
        return ((GameObject)Object.Instantiate(BirdPrefab(set), new Vector3(x, y, 0), Quaternion.identity)).GetComponent<Bird>();
    }

    [Fact] // J56
    public void FlockSpawnsBirdsInWedgeFormation() {
        // play is false, so the flock is checked after one step, before the birds have moved.
        Level(() => Add<FlockController>(Obj("Flock", null, 50, 5), f => {
            f.birdPrefab = BirdPrefab();
            f.numOfBirds = 4;
            f.distanceBetweenBirds = 2;
            f.formation = FlockFormation.Wedge;
            f.flyAltitude = 10;
            f.hoverTimer = 3;
            f.flyVector = new Vector2(-4, 0);
        }), false);
        // Sorting by x keeps the assertions independent of the order FindObjectsOfType returns.
        Bird[] birds = Object.FindObjectsOfType<Bird>().OrderBy(b => b.transform.position.x).ToArray();
        Assert.Equal(new float[] { 50, 52, 54, 56 }, birds.Select(b => b.transform.position.x));
        // The expected altitudes, taken in x order from a flyAltitude of 10, are offsets 0, −1, +2
        // and −3. Spacing in x equals distanceBetweenBirds: 50, 52, 54, 56.
        Assert.Equal(new float[] { 10, 9, 12, 7 }, birds.Select(b => b.flyAltitude));
        Assert.All(birds, b => Assert.Equal(-4, b.flyVector.x));
    }

    [Fact] // J57
    public void BirdHoversThenFliesAlongItsVector() {
        Bird bird = null;
        // flyAltitude equals the spawn height of 20, so hovering at fly altitude causes no climb
        // or dive to blur the x measurement.
        Level(() => bird = Bird(30, 20, b => { b.hoverTimer = 1; b.hoverAtFlyAltitude = true; b.flyAltitude = 20; }));
        Engine.Step(0.02f);
        // h is the hover time left before the measured step. While hovering, the expected drift is
        // the fly vector scaled by 1/(h + 1). With h near 0.98 that is −0.08/1.98, about −0.04 per
        // 0.02 s step.
        float x = bird.transform.position.x, h = bird.hoverTimer;
        Engine.Step(0.02f);
        Assert.Equal(-4 * 0.02f / (h + 1), bird.transform.position.x - x, 4);
        // The hover timer is 1 s, so Flying must arrive within 1.1 s.
        Until(() => bird.currentState == Flying, 1.1f, 0.02f);
        Engine.Step(0.02f);
        x = bird.transform.position.x;
        Engine.Step(0.02f);
        // Once flying, the bird gets the full vector: −4 × 0.02 = −0.08 per step.
        Assert.Equal(-4 * 0.02f, bird.transform.position.x - x, 4);
    }

    [Fact] // J57
    public void RightFlyingBirdWaitsForTheZeppelinAtItsTriggerX() {
        Bird bird = null;
        Level(() => bird = Bird(100, 20, b => { b.waitsForZeppelin = true; b.zeppelinTriggerX = 80; b.flyVector = new Vector2(4, 0); }));
        // A positive flyVector.x flips the bird, so it faces right.
        Assert.Equal(-1, bird.transform.localScale.x);
        // The StartTrigger child is expected at the world x given by zeppelinTriggerX, not
        // relative to the bird.
        Assert.Equal(80, bird.transform.Find("StartTrigger").position.x, 3);
        // The zeppelin starts 10 units short of the trigger. It must still be short after 1.5 s,
        // and the bird may leave its default state only when the zeppelin is between 78 and 80.
        Zep.transform.position = new Vector3(70, 8, 0);
        Engine.Run(1.5f);
        Assert.Equal(bird.StateDefault, bird.currentState);
        Until(() => bird.currentState != bird.StateDefault, 1.2f);
        Assert.InRange(Zep.transform.position.x, 78, 80);
    }
    [Fact] // J58
    public void ZeppelinKnocksABirdDownForPointsAtTheCurrentMultiplier() {
        Bird bird = null;
        Level(() => bird = Bird(12, 8, b => b.hoverTimer = 100));
        var dead = Heard<ThingDeadEvent>();
        // The multiplier is raised before contact, so the 200 points mean 100 × 2. The multiplier
        // itself is expected to stay at 2.
        Game.multiplier = 2;
        Until(() => dead.Count > 0, 3);
        Assert.Same(bird, dead[0].thing);
        Assert.True(bird.IsDead);
        Assert.Equal(new[] { 200, 2 }, new[] { Game.score, Game.multiplier });
        Assert.Contains("+200", Popups());
        Assert.Contains(bird.splatSound, AudioSource.Played);
        // A hit on a bird that is already dead must not add score again.
        bird.ApplyDamage(Hit(1));
        Assert.Equal(200, Game.score);
        // bird == null uses Unity's overloaded equality, which becomes true once the object is
        // destroyed. The bird must be gone within 5.1 s.
        Until(() => bird == null, 5.1f);
    }

    // ------------------------------------------------------------ storm clouds

    static StormCloud Cloud(float x, float y, Action<StormCloud> set = null) {
        // discharges 0 and a fixed interval are the defaults; tests that want a strike set
        // discharges to 1. randomizeInterval false makes lightningInterval an exact time the tests
        // can assert.
        return Add<StormCloud>(Enemy(Obj("StormCloud", null, x, y), 6, 3, true), c => {
            c.warningIcon = Art("Warning");
            c.discharges = 0;
            c.randomizeInterval = false;
            c.scoreTextPrefab = Prefabs.ScoreText;
            if (set != null) set(c);
        });
    }

    [Fact] // J59
    public void HazardsFarOffScreenAreHiddenOrKilled() {
        Bird[] birds = null;
        StormCloud[] clouds = null;
        // Each kind is placed once far left and once far right of the fixed camera, so both
        // culling outcomes are checked.
        Level(() => {
            birds = new[] { Bird(-30, 10), Bird(80, 10) };
            clouds = new[] { Cloud(80, 15), Cloud(-30, 15) };
            foreach (Bird b in birds) b.hoverTimer = 100;
        });
        // Disabling MainCamera keeps the camera at x 21.3 instead of following the zeppelin.
        Camera.main.GetComponent<MainCamera>().enabled = false;
        Camera.main.transform.position = new Vector3(21.3f, 5, -10);
        Engine.Run(5.1f);
        Assert.True(birds[0].IsDead);
        // The hazard to the right must be hidden but alive: not dead, renderer off and animator
        // off. The left bird must be killed.
        Assert.False(birds[1].IsDead || birds[1].GetComponent<Renderer>().enabled || birds[1].animator.enabled);
        Assert.False(clouds[0].gameObject.activeSelf);
        Assert.True(clouds[1].IsDead);
    }

    [Fact] // J59
    public void CullingGoesOnWhenEveryCloudIsDestroyedElsewhere() {
        StormCloud cloud = null;
        Level(() => cloud = Cloud(10, 15));
        Engine.Run(0.1f);
        Object.Destroy(cloud.gameObject);
        // Runs frames on a background thread and allows 5000 ms of wall time. The test fails if
        // Engine.Run does not return after the cloud has been destroyed outside the game's own
        // death path. IsBackground keeps a thread that never returns from holding the process
        // open.
        var frames = new System.Threading.Thread(() => Engine.Run(0.1f)) { IsBackground = true };
        frames.Start();
        Assert.True(frames.Join(5000));
    }

    static Light DirectionalLight() {
        // The scene's directional light is set to 0.5, so a flash above 1 and the return to
        // exactly 0.5 can both be told apart.
        Light light = GameObject.Find("Directional light").GetComponent<Light>();
        light.intensity = 0.5f;
        return light;
    }

    static void Bolt(StormCloud cloud) {
        // Puts a Lightning child at the cloud's centre. The strike test reads its Collider2D to
        // see when the bolt is live.
        GameObject bolt = Obj("Lightning", cloud.transform);
        bolt.transform.localPosition = Vector3.zero;
        Add<MeshRenderer>(bolt, r => r.sharedMaterial = new Material(Shader.Find("Sprites/Default")));
        bolt.AddComponent<Lightning>();
    }

    [Fact] // J60
    public void StormCloudWarnsThenStrikesTheZeppelinBelow() {
        StormCloud cloud = null;
        Light light = null;
        Level(() => {
            light = DirectionalLight();
            cloud = Cloud(0, 15, c => {
                c.discharges = 1;
                c.lightningInterval = 2;
                c.flyVector = new Vector2(5, 0);
                c.lightningSounds = new[] { Sound("Thunder") };
            });
            Bolt(cloud);
        }, false);
        Collider2D bolt = cloud.transform.Find("Lightning").GetComponent<Collider2D>();
        Until(() => cloud.GetComponent<SpriteRenderer>().color == cloud.blinkColour1, 2.1f);
        Assert.InRange(Time.time, 1.95f, 2.1f);
        Until(() => light.intensity > 1, 1.3f);
        Assert.InRange(Time.time, 3f, 3.3f);
        Assert.Equal(1.5f, light.intensity, 3);
        Assert.True(bolt.enabled);
        Until(() => Zeppelin.isDead, 0.1f);
        Assert.Equal(GameState.Ended, Game.gameState);
        Until(() => light.intensity == 0.5f && !bolt.enabled, 0.3f);
        Assert.Contains(cloud.lightningSounds[0], AudioSource.Played);
    }

    [Fact] // J60
    public void StormCloudWithoutAWarningIconStillStrikes() {
        Light light = null;
        Level(() => {
            light = DirectionalLight();
            Bolt(Cloud(0, 15, c => {
                c.warningIcon = null;
                c.discharges = 1;
                c.lightningInterval = 2;
                c.lightningSounds = new AudioClip[0];
            }));
        }, false);
        Until(() => light.intensity > 1, 3.3f);
    }

    [Fact] // J61
    public void TouchedCloudShovesTheZeppelinDownForItsPlummetTime() {
        Level(() => Cloud(20, 14, c => c.zeppelinSpeedChange = 0.5f));
        Zep.transform.position = new Vector3(8, 14, 0);
        var touched = Heard<CloudCollisionEvent>();
        Until(() => touched.Count > 0, 4);
        float y = Zep.transform.position.y;
        // Within 0.5 s of the touch the zeppelin must have dropped more than 1 unit and be moving
        // right faster than 5.5.
        Engine.Run(0.5f);
        Assert.True(Zep.transform.position.y < y - 1);
        Assert.True(Zep.GetComponent<Rigidbody2D>().velocity.x > 5.5f);
        Engine.Run(1f);
        // Only one CloudCollisionEvent may come in the 1.5 s after the touch.
        Assert.Single(touched);
    }

    [Fact] // J61
    public void BombFallingThroughACloudShovesNothing() {
        Level(() => Cloud(10, 3));
        var touched = Heard<CloudCollisionEvent>();
        Bomb(10, 4.5f);
        Engine.Run(0.5f);
        Assert.Empty(touched);
    }
    // ------------------------------------------------------------ mines and shots

    static GameObject MineExplosion { get { return Engine.Prefab("MineExplosion", g => Looks(g, "MineExplosion")); } }

    static Mine Mine(float x, float y, GameObject explosion) {
        // An empty FloatingMine root holds a Balloon child 3 units up and the Mine itself. One
        // mine test checks that the balloon outlives the mine.
        Transform root = Obj("FloatingMine", null, x, y).transform;
        GameObject b = Enemy(Obj("Balloon", root, x, y + 3), 1, 1.5f, true);
        Add<Balloon>(b, l => { l.scoreTextPrefab = Prefabs.ScoreText; l.balloonExplosion = Prefabs.SmallExplosion; });
        GameObject m = Enemy(Obj("Mine", root, x, y), 1, 1, true);
        // The mine keeps the Enemy layer that Enemy gave it but drops the enemy tag.
        m.tag = "Untagged";
        return Add<Mine>(m, n => {
            n.mineExplosion = explosion;
            n.scoreTextPrefab = Prefabs.ScoreText;
            n.basePointValue = 20;
            n.explosionSound = Sound("MineBoom");
        });
    }

    /// <summary>
    /// Counts objects whose name matches exactly, so copies named with the "(Clone)" suffix are
    /// counted only under that full name. FindObjectsOfType only returns active objects.
    /// </summary>
    internal static int Active(string name) {
        return Object.FindObjectsOfType<GameObject>().Count(g => g.name == name);
    }

    [Fact] // J62
    public void MineTouchedByTheZeppelinExplodesAndKillsIt() {
        Mine mine = null;
        Level(() => mine = Mine(12, 8, MineExplosion));
        Until(() => mine == null, 3);
        Assert.True(Zeppelin.isDead);
        Assert.Equal(GameState.Ended, Game.gameState);
        Assert.Equal(1, Active("MineExplosion"));
        // The balloon must still be under the root after the mine is gone.
        Assert.NotNull(GameObject.Find("FloatingMine/Balloon"));
    }

    [Fact] // J62
    public void BombedMineExplodesOnceAndScores() {
        Mine mine = null;
        Level(() => mine = Mine(10, 3, MineExplosion));
        Bomb(10, 3.5f);
        // The mine must already be destroyed when Bomb's 0.32 s is over.
        Assert.True(mine == null);
        Assert.Equal(1, Active("MineExplosion"));
        Assert.Equal(200, Game.score);
        // mine is a destroyed Unity object, but its C# fields can still be read, so the clip to
        // look for comes from it.
        Assert.Contains(mine.explosionSound, AudioSource.Played);
    }

    [Fact] // J62
    public void LevelMinesHangOnTheLinesOnlyTheZeppelinMeets() {
        // PlayLevel loads level 2 as shipped rather than a built set piece.
        PlayLevel("L2");
        Engine.Run(0.5f);
        Assert.Equal(2, Object.FindObjectsOfType<Mine>().Length);
    }

    static GameObject ShotPrefab {
        get {
            return Engine.Prefab("Shot", g => {
                Layer(g, "Default", "shot");
                Looks(g, "Shot", 0.3f, 0.3f);
                Body(g, false, 0);
                Box(g, 0.3f, 0.3f);
                // Circle becomes the shot's first child. The off-screen test reaches it with
                // GetChild(0).
                Looks(Obj("Circle", g.transform), "Circle");
                Add<ShotBehaviour>(g, b => b.smallExplosion = Prefabs.SmallExplosion);
            });
        }
    }

    [Fact] // J63
    public void ShotOffScreenShowsAMarkerAndExplodesOnTheZeppelin() {
        Level();
        Camera cam = Camera.main;
        // Viewport x 1.2 is beyond the right edge. The z of 10 is how far in front of the camera
        // the point is placed.
        GameObject shot = ObjectPool.GetObject(ShotPrefab, cam.ViewportToWorldPoint(new Vector3(1.2f, 0.5f, 10)));
        shot.GetComponent<Rigidbody2D>().velocity = new Vector2(-1, 0);
        Engine.Step();
        Transform circle = shot.transform.GetChild(0);
        Assert.True(circle.GetComponent<SpriteRenderer>().enabled);
        // The marker is expected at viewport x 0.98, at the shot's height, turned 90 degrees.
        Assert.Equal(cam.ViewportToWorldPoint(new Vector3(0.98f, 0.5f, 0)).x, circle.position.x, 2);
        Assert.Equal(shot.transform.position.y, circle.position.y, 3);
        Assert.Equal(90, circle.eulerAngles.z, 1);
        // The shot is moved 2 units from the zeppelin and sent at it at 20 units per second. It
        // must turn inactive and kill the zeppelin within 0.3 s.
        shot.transform.position = Zep.transform.position + new Vector3(2, 0, 0);
        shot.GetComponent<Rigidbody2D>().velocity = new Vector2(-20, 0);
        Until(() => !shot.activeSelf, 0.3f);
        Assert.True(Zeppelin.isDead);
    }

    // ------------------------------------------------------------ ground vehicles

    const int Active_ = 3, Stopping = 4, Stopped = 5;   // GroundCrawler's states, in the order it adds them

    /// <summary>A vehicle on the ground of level 1, its parts laid out left to right under it.</summary>
    internal static T Vehicle<T>(float x, Action<T> set = null, params string[] parts) where T : GroundCrawler {
        // The vehicle's box is 4 × 2 and centred at y 1.
        GameObject g = Enemy(Obj(typeof(T).Name, null, x, 1), 4, 2);
        for (int i = 0; i < parts.Length; i++) {
            GameObject p = Obj(parts[i], g.transform);
            // Parts go at local x of i − 1.5: −1.5, −0.5, 0.5, 1.5, 2.5, and so on. A part named
            // Cannon sits at y 1.5; every other part sits at −0.5.
            p.transform.localPosition = new Vector3(i - 1.5f, parts[i] == "Cannon" ? 1.5f : -0.5f, 0);
            Looks(p, parts[i], 0.5f, 0.5f);
        }
        return Add<T>(g, v => {
            v.frontWheelOffset = new Vector2(1.5f, -1);
            v.backWheelOffset = new Vector2(-1.5f, -1);
            // stopAtX of 1000 is beyond every vehicle position these tests reach, so vehicles keep
            // driving unless a test sets a nearer stop.
            v.stopAtX = 1000;
            v.hitPoints = 3;
            v.scoreTextPrefab = Prefabs.ScoreText;
            if (set != null) set(v);
        });
    }

    /// <summary>
    /// The three wheel parts land at local x −1.5, −0.5 and 0.5.
    /// </summary>
    static readonly string[] Wheels = { "BackWheel1", "BackWheel2", "FrontWheel" };

    [Fact] // J64
    public void CrawlerDrivesOnTheGroundAndBrakesPastItsStop() {
        GroundCrawler car = null;
        // play is false, so the speed is measured from the first frames.
        Level(() => car = Vehicle<GroundCrawler>(10, c => { c.speed = 4; c.stopAtX = 20; c.brakeDuration = 2; }), false);
        Engine.Step(0.02f);
        float x = car.transform.position.x;
        Engine.Step(0.02f);
        // Speed 4 at a step of 0.02 gives 0.08 per step, with y held at 1.
        Assert.Equal(4 * 0.02f, car.transform.position.x - x, 3);
        Assert.Equal(1, car.transform.position.y, 3);
        Until(() => car.currentState == Stopping, 3, 0.02f);
        Assert.InRange(car.transform.position.x, 20, 20.2f);
        Until(() => car.currentState == Stopped, 2.1f, 0.02f);
        // Braking from speed 4 to zero over 2 s covers 4 × 2 / 2 = 4 units, so a stop begun at 20
        // ends near 24.
        Assert.InRange(car.transform.position.x, 23.8f, 24.2f);
        Engine.Run(1, 0.02f);
        Assert.InRange(car.transform.position.x, 23.8f, 24.2f);
    }

    [Fact] // J65
    public void ManagedVehicleWakesWhenTheZeppelinPassesEvenAfterAPause() {
        GroundCrawler car = null;
        Level(() => {
            // The trigger x of 6 is where the zeppelin must be when the parked car wakes.
            car = Vehicle<GroundCrawler>(60, c => { c.isManaged = true; c.zeppelinTriggerX = 6; c.speed = 2; });
            Add<VehicleManager>(Obj("VehicleManager"), m => m.managedVehicles = new[] { car });
        });
        // Once managed, the car is inactive as soon as the game is Playing.
        Assert.False(car.gameObject.activeSelf);
        Game.TogglePause();
        Engine.Run(0.6f);
        Game.TogglePause();
        // Unpausing may take frames, so the test waits for Playing and a timeScale of 1 before it
        // checks the car again.
        Until(() => Game.gameState == GameState.Playing && Time.timeScale == 1, 2);
        Assert.False(car.gameObject.activeSelf);
        Until(() => car.gameObject.activeSelf, 2);
        // The car must wake only once the zeppelin has passed x 6, and it wakes straight into the
        // driving state.
        Assert.InRange(Zep.transform.position.x, 6, 6.2f);
        Assert.Equal(Active_, car.currentState);
    }

    [Fact] // J66
    public void ThirdBombDestroysATruckAndItsWheelsFlyOffFor4Seconds() {
        Truck truck = null;
        Level(() => truck = Vehicle<Truck>(20, null, Wheels));
        Transform wheel = truck.transform.Find("FrontWheel");
        var dead = Heard<ThingDeadEvent>();
        Bomb(20, 2);
        Bomb(20, 2);
        Assert.Empty(dead);
        // Two bombs take the truck from 3 to 1 hit point, so each bomb does 1 damage here and no
        // death event comes yet.
        Assert.Equal(1, truck.hitPoints);
        Bomb(20, 2);
        Assert.Same(truck, dead.Single().thing);
        Assert.Equal(new[] { 2000, 2 }, new[] { Game.score, Game.multiplier });
        Assert.True(truck == null);
        // On death each wheel must be unparented and given a body of its own, then be gone 3.7 to
        // 4.1 s later.
        Assert.Null(wheel.parent);
        Assert.NotNull(wheel.GetComponent<Rigidbody2D>());
        float t = Time.time;
        Until(() => wheel == null, 4.2f);
        Assert.InRange(Time.time - t, 3.7f, 4.1f);
    }

    /// <summary>
    /// Same layout as Wheels, plus a Cannon fourth at local (1.5, 1.5).
    /// </summary>
    static ArmedTruck Gunner(float x, Action<ArmedTruck> set = null) {
        return Vehicle<ArmedTruck>(x, t => {
            t.shotPrefab = ShotPrefab;
            t.smokePrefab = Prefabs.Smoke;
            t.shotSound = Sound("Shot", 0.2f);
            if (set != null) set(t);
        }, "BackWheel1", "BackWheel2", "FrontWheel", "Cannon");
    }

    [Fact] // J67
    public void ArmedTruckFiresAlongItsCannonUntilTheZeppelinIsFarAhead() {
        ArmedTruck truck = null;
        Level(() => truck = Gunner(40));
        var times = new List<float>();
        int shots = Active("Shot");
        // Over 150 steps, or 3 s, a frame where the count of active Shot objects rises is recorded
        // as a firing time.
        for (int i = 0; i < 150; i++) {
            Engine.Step(0.02f);
            if (Active("Shot") > shots) times.Add(Time.time);
            shots = Active("Shot");
        }
        Assert.InRange(times.Count, 5, 10);
        // Gaps between shots must lie between 0.28 and 0.52 s.
        for (int i = 1; i < times.Count; i++) Assert.InRange(times[i] - times[i - 1], 0.28f, 0.52f);
        Vector2 v = Object.FindObjectsOfType<ShotBehaviour>().OrderBy(b => b.transform.position.x).First().GetComponent<Rigidbody2D>().velocity;
        // The leftmost shot must move left at 400 × 0.02 = 8 units per second, with y within 20%
        // of that, ±1.6.
        Assert.Equal(-400 * 0.02f, v.x, 2);
        Assert.InRange(v.y, -0.2f * 400 * 0.02f, 0.2f * 400 * 0.02f);
        // x 81.5 puts the zeppelin far ahead of the truck. Within one step the truck must go back
        // to its default state and fire nothing more.
        Zep.transform.position = new Vector3(81.5f, 8, 0);
        Engine.Step(0.02f);
        Assert.Equal(truck.StateDefault, truck.currentState);
        Engine.Run(1, 0.02f);
        Assert.Equal(shots, Active("Shot"));
    }

    [Fact] // J67
    public void ThreeWayTruckSweepsBelowAStartAngleOfZeroAndBackUp() {
        ArmedTruck truck = null;
        Level(() => truck = Gunner(40, t => {
            t.shootingMode = ShootingMode.ThreeWayIsTheBestWay;
            t.shotCountBetweenPositions = 1;
            t.angleDifference = 20;
            t.upFirst = true;
        }));
        Transform cannon = truck.transform.Find("Cannon");
        var angles = new List<int>();
        for (int i = 0; i < 150; i++) {
            Engine.Step(0.02f);
            // eulerAngles.z is in the range 0 to 360, so a cannon aimed 20 degrees below level
            // reads 340.
            angles.Add(Mathf.RoundToInt(cannon.eulerAngles.z));
        }
        Assert.Contains(340, angles);
        Assert.Contains(20, angles);
    }

    [Fact] // J66
    public void DestroyedArmedTruckShedsItsCannonFor4Seconds() {
        ArmedTruck truck = null;
        // One hit point lets a single bomb destroy the truck.
        Level(() => truck = Gunner(30, t => t.hitPoints = 1));
        Transform cannon = truck.transform.Find("Cannon");
        Bomb(30, 2);
        Assert.True(truck == null);
        Assert.Null(cannon.parent);
        float t = Time.time;
        Until(() => cannon == null, 4.2f);
        Assert.InRange(Time.time - t, 3.7f, 4.1f);
    }

    [Fact] // J67
    public void KillGunsSilencesArmedTrucks() {
        Level(() => {
            // The only change from a normal armed truck is an object named KillGuns in the scene.
            // No shot may appear in 2 s.
            Obj("KillGuns");
            Gunner(40);
        });
        Engine.Run(2);
        Assert.Equal(0, Active("Shot"));
    }

    /// <summary>
    /// set is called without a null check, so every caller must pass one.
    /// </summary>
    static LandShark Shark(Action<LandShark> set) {
        return Vehicle<LandShark>(30, s => {
            s.shotPrefab = ShotPrefab;
            s.smokePrefab = Prefabs.Smoke;
            set(s);
        }, "BackWheel1", "BackWheel2", "FrontWheel", "Cannon", "MiddleWheel1", "MiddleWheel2");
    }

    [Fact] // J68
    public void LandSharkTurnsAllItsWheelsTakesLessPowerupDamageAndShowsItsHealth() {
        LandShark shark = null;
        Image bar = null;
        Level(() => {
            bar = Picture("HealthBar", Scenes.Canvas("BossCanvas"));
            shark = Shark(s => { s.hitPoints = 100; s.healthBar = bar; s.speed = 2; s.crazyThrottle = true; });
        });
        // Both middle wheels must already be turned once the level is Playing.
        Assert.NotEqual(0, shark.transform.Find("MiddleWheel1").localEulerAngles.z);
        Assert.NotEqual(0, shark.transform.Find("MiddleWheel2").localEulerAngles.z);
        Until(() => shark.speed != 2, 3);
        // With crazyThrottle on, the speed must move from 2 to a value between 6 and 12.
        Assert.InRange(shark.speed, 6, 12);
        shark.ApplyDamage(new Damage { type = DamageType.Explosion, strength = 20, isPowerup = true, owner = Zep.gameObject });
        // The land shark takes 15 of the 20 powerup explosion damage, so hit points drop from 100
        // to 85 and the bar reads 85/100.
        Assert.Equal(85, shark.hitPoints);
        Assert.Equal(0.85f, bar.fillAmount, 3);
        shark.ApplyDamage(Hit(100));
        Assert.Equal(0, bar.fillAmount);
        Assert.True(shark.IsDead);
    }

    // ------------------------------------------------------------ tree cutters

    /// <summary>A target standing on the ground at x.</summary>
    internal static T Block<T>(string name, string tag, float x, float w, float h, int hp = 1, int value = 10) where T : Target {
        // Centring at h/2 puts the block's bottom edge at y 0.
        GameObject g = Enemy(Obj(name, null, x, h / 2), w, h);
        // Replaces the Enemy layer and tag that Enemy set with Target and the given tag.
        Layer(g, "Target", tag);
        return Add<T>(g, t => {
            t.hitPoints = hp;
            t.basePointValue = value;
            t.scoreTextPrefab = Prefabs.ScoreText;
            t.smallExplosion = Prefabs.SmallExplosion;
            t.collapseTimerMax = 1;
        });
    }

    /// <summary>
    /// A negative value makes felling a tree cost points. The woodcutter test expects −30 for one
    /// tree at multiplier 1.
    /// </summary>
    internal static Target Tree(float x, int hp, float w = 1, float h = 4) { return Block<Target>("Tree", "tree", x, w, h, hp, -3); }

    const int Cutting = 6;   // the cutters' own state, added after GroundCrawler's

    [Fact] // J69
    public void WoodcutterCutsATreeEachFrameAndLosesPoints() {
        Woodcutter cutter = null;
        Target tree = null, oak = null;
        Level(() => {
            cutter = Vehicle<Woodcutter>(8, w => {
                w.speed = 3;
                // The cutting effect prefab gets a ParticleSystem, and its clones are found by the
                // name "CuttingEffect(Clone)".
                w.cuttingEffectPrefab = Engine.Prefab("CuttingEffect", g => Looks(g, "Sparks")).AddComponent<ParticleSystem>();
            });
            // A trigger collider lets the cutter reach the trees instead of being blocked by them.
            cutter.GetComponent<Collider2D>().isTrigger = true;
            tree = Tree(12, 3);
            // The oak has 1000 hit points and must not die in this test, so the test can see the
            // cutter start cutting again on a second tree.
            oak = Tree(20, 1000);
        });
        var dead = Heard<TargetDeadEvent>();
        Until(() => cutter.currentState == Cutting, 2);
        GameObject effect = GameObject.Find("CuttingEffect(Clone)");
        // Three frames of 1/60 s are enough to fell a tree with 3 hit points, one per frame, and
        // only that tree may die.
        Engine.Run(3 / 60f);
        Assert.Same(tree, dead.Single().target);
        Assert.Equal(DamageType.Woodcutter, dead[0].damage.type);
        Assert.Equal(new[] { -30, 1 }, new[] { Game.score, Game.multiplier });
        Engine.Run(0.8f);
        // The effect must be destroyed within 0.8 s of the tree falling.
        Assert.True(effect == null);
        Until(() => cutter.currentState == Cutting, 3);
        effect = GameObject.Find("CuttingEffect(Clone)");
        // Damage of 3 equals the cutter's hit points. The test expects its effect clone to be
        // destroyed within 0.8 s.
        cutter.ApplyDamage(new Damage { strength = 3, position = cutter.transform.position });
        Engine.Run(0.8f);
        Assert.True(effect == null);
    }

    static SpiderCutter Spider(float x) {
        return Vehicle<SpiderCutter>(x, c => {
            c.speed = 2;
            c.hitPoints = 1;
            c.basePointValue = 150;
            c.cutterOffset = new Vector2(2, 0.5f);
            c.cuttingSound = Sound("Laser");
            GameObject g = c.gameObject;
            g.AddComponent<Animator>();
            // The rig parts are found by name. Lasers start inactive, and the particle system does
            // not play on awake.
            Obj("FrickinLasers", g.transform).SetActive(false);
            GameObject fx = Obj("CuttingEffect", g.transform);
            Looks(fx, "Sparks").gameObject.AddComponent<ParticleSystem>().playOnAwake = false;
            Looks(Obj("Spark", fx.transform), "Spark");
            Transform spine = Obj("Spine", g.transform, x, 1.5f).transform;
            // UpperArm hangs under Spine and LowerArm under UpperArm. The bomb test expects
            // UpperArm to gain a body when the spider dies.
            Obj("LowerArm", Obj("UpperArm", spine, x + 1, 2).transform, x + 2, 2);
            foreach (string leg in new[] { "RR_UpperLeg", "RL_UpperLeg", "FR_UpperLeg", "FL_UpperLeg" }) Obj(leg, g.transform, x, 0.5f);
        });
    }

    [Fact] // J70
    public void SpiderCutterLasersATreeAheadThenExplodesWhenBombed() {
        SpiderCutter spider = null;
        Target tree = null;
        Level(() => {
            spider = Spider(6);
            // The tree is 1 wide, so its left edge is at x 10.
            tree = Tree(10.5f, 5);
        });
        Until(() => spider.currentState == Cutting, 2);
        // The spider must stop with the gap from its centre to the tree's edge close to
        // cutterOffset.x, which is 2.
        Assert.InRange(tree.transform.position.x - 0.5f - spider.transform.position.x, 1.9f, 2);
        GameObject lasers = spider.transform.Find("FrickinLasers").gameObject;
        Until(() => lasers.activeSelf, 0.52f);
        Assert.True(spider.transform.Find("CuttingEffect").GetComponent<ParticleSystem>().isPlaying);
        // A tree with 5 hit points must survive 3 frames of lasers and fall on the next step.
        Engine.Run(3 / 60f);
        Assert.False(tree.IsDead);
        Engine.Step();
        Assert.True(tree.IsDead);
        Engine.Step();
        Assert.Equal(Active_, spider.currentState);
        Assert.False(lasers.activeSelf);
        var dead = Heard<ThingDeadEvent>();
        Bomb(spider.transform.position.x + 0.2f, 2);
        Assert.Same(spider, dead.Single().thing);
        Assert.NotNull(spider.transform.Find("Spine/UpperArm").GetComponent<Rigidbody2D>());
        // One hit point dies to one bomb. The −30 from the tree plus 1500 for the spider, whose
        // basePointValue is 150, is the expected score.
        Assert.Equal(-30 + 1500, Game.score);
        Until(() => spider == null, 3.1f);
        // The spider must not be destroyed before Time.time passes 3.
        Assert.True(Time.time > 3);
    }

    [Fact] // J70
    public void SpiderCutterWithoutALaserSoundStillCutsAndWalksOn() {
        SpiderCutter spider = null;
        Target tree = null;
        Level(() => {
            spider = Spider(6);
            // cuttingSound is cleared after Vehicle's set, which replaces the clip Spider gave it.
            spider.cuttingSound = null;
            tree = Tree(10.5f, 5);
        });
        Until(() => tree.IsDead, 2);
        Until(() => spider.currentState == Active_, 0.1f);
    }

    // ------------------------------------------------------------ rubber band

    [Fact] // J71
    public void RubberBandSpeedFollowsTheGapToTheZeppelin() {
        Level();
        Transform self = Obj("Chaser", null, 100, 0).transform;
        // RubberBand is built on a plain transform at x 100, so only its distance to the zeppelin
        // matters.
        var band = new RubberBand(self) { rubberBand = RubberBandType.Type1 };
        Zep.transform.position = new Vector3(75, 8, 0);
        // Under Type1, a gap of 25, with the zeppelin at 75, gives speed 6.5 and animator speed 1.
        // A gap of 15 gives 12 and 2.
        Assert.Equal(6.5f, band.CalcSpeed(), 3);
        Assert.Equal(1, band.animatorSpeed, 3);
        Zep.transform.position = new Vector3(85, 8, 0);
        Assert.Equal(12, band.CalcSpeed());
        Assert.Equal(2, band.animatorSpeed);
        band.rubberBand = RubberBandType.Type2;
        self.position = Zep.transform.position;
        // Under Type2, the speed is 12 when level with the zeppelin and 1 when 40 units ahead,
        // with animator speed 0.65.
        Assert.Equal(12, band.CalcSpeed());
        self.position += new Vector3(40, 0, 0);
        Assert.Equal(1, band.CalcSpeed());
        Assert.Equal(0.65f, band.animatorSpeed);
        band.rubberBand = RubberBandType.None;
        // With no band the speed is 6.5 and the animator speed 1, whatever the gap.
        Assert.Equal(6.5f, band.CalcSpeed());
        Assert.Equal(1, band.animatorSpeed);
    }

    [Fact] // J71
    public void RubberBandSpeedKeepsToTheRangeItIsGiven() {
        Level();
        var band = new RubberBand(Obj("Chaser").transform) { minimumSpeed = 2, maximumSpeed = 4 };
        // Given a range of 2 to 4, the test expects 3, the middle of that range.
        Assert.Equal(3, band.CalcSpeed());
    }

    // ------------------------------------------------------------ the boss

    const int TripleBullets = 4, Laser = 5, Falling = 6;   // BossZeppelin's states, in the order it adds them

    static BossZeppelin Boss(float x, float y) {
        GameObject panel = Picture("BossHealthPanel", Scenes.Canvas("BossCanvas")).gameObject;
        GameObject g = Enemy(Obj("BossZeppelin", null, x, y), 6, 2);
        // The boss gets a dynamic body with no gravity instead of Enemy's kinematic one.
        g.GetComponent<Rigidbody2D>().isKinematic = false;
        g.GetComponent<Rigidbody2D>().gravityScale = 0;
        Add<ParticleSystem>(Obj("DamageSmoke1", g.transform));
        Add<ParticleSystem>(Obj("DamageSmoke2", g.transform));
        Obj("ZeppelinWheel", g.transform);
        Looks(Obj("AimingBeam", g.transform), "Beam");
        Obj("FrickinLasers", g.transform);
        Add<SoundSource>(g, s => s.audioClip = Sound("BossEngine", 2));
        return Add<BossZeppelin>(g, b => {
            b.hitPoints = 100;
            b.healthBar = panel.GetComponent<Image>();
            b.groundMin = b.maxHorizontalAcceleration = b.maxVerticalAcceleration = 5;
            b.groundMax = 9;
            b.maxHorizontalSpeed = 8;
            b.maxVerticalSpeed = 2;
            b.playerDistanceTarget = 20;
            // The tests pick attack states themselves with SetState.
            b.stateCheckInterval = 100;
            b.shotPrefab = ShotPrefab;
            b.fallingExplosionsPrefab = b.hugeExplosionPrefab = b.hugeExplosion2Prefab = Prefabs.SmallExplosion;
            b.smallDebrisPrefab = b.smokeCloudPrefab = Prefabs.Smoke;
            b.firePrefab = Engine.Prefab("BossFire", f => Looks(f, "Fire"));
            b.shotSound = b.laserSound = b.hugeExplosionSound = b.hugeExplosion2Sound = Sound("BossSound");
        });
    }

    static Damage Hit(int strength) {
        // Every hit is a bomb owned by the zeppelin and placed at the zeppelin.
        return new Damage { type = DamageType.Bomb, owner = Zep.gameObject, strength = strength, position = Zep.transform.position };
    }

    [Fact] // J72
    public void BossSmokesWithDamageThenFallsAndExplodesOnTheGround() {
        BossZeppelin boss = null;
        Level(() => boss = Boss(20, 7));
        int exploded = 0;
        boss.bossExploded.AddListener(() => exploded++);
        var dead = Heard<ThingDeadEvent>();
        ParticleSystem smoke1 = boss.transform.Find("DamageSmoke1").GetComponent<ParticleSystem>(), smoke2 = boss.transform.Find("DamageSmoke2").GetComponent<ParticleSystem>();
        // 30 of 100 leaves the bar at 0.7 with the first smoke on. A second 30 brings it to 0.4
        // and starts the second.
        boss.ApplyDamage(Hit(30));
        Assert.Equal(0.7f, boss.healthBar.fillAmount, 3);
        Assert.True(smoke1.isPlaying && !smoke2.isPlaying);
        boss.ApplyDamage(Hit(30));
        Assert.Equal(0.4f, boss.healthBar.fillAmount, 3);
        Assert.True(smoke2.isPlaying);
        GameObject panel = GameObject.Find("BossHealthPanel");
        // Another 50 passes 100 in all. The panel must hide, the boss must enter Falling, and
        // exactly one death event must come.
        boss.ApplyDamage(Hit(50));
        Assert.False(panel.activeSelf);
        Assert.Equal(Falling, boss.currentState);
        Assert.Same(boss, dead.Single().thing);
        Until(() => boss.IsDead, 5);
        float t = Time.time;
        Until(() => exploded > 0, 5);
        // bossExploded must fire 4.3 to 4.7 s after IsDead turns true.
        Assert.InRange(Time.time - t, 4.3f, 4.7f);
    }

    [Fact] // J72
    public void BossKilledDuringAnAttackStaysDown() {
        BossZeppelin[] bosses = null;
        Level(() => bosses = new[] { Boss(20, 7), Boss(40, 7) });
        // One boss is killed mid-bullets and the other once its lasers are on. Neither may be
        // pulled back into an attack afterwards.
        bosses[0].SetState(TripleBullets);
        bosses[1].SetState(Laser);
        Engine.Run(0.9f);
        bosses[0].ApplyDamage(Hit(100));
        Until(() => bosses[1].transform.Find("FrickinLasers").gameObject.activeSelf, 1.6f);
        bosses[1].ApplyDamage(Hit(100));
        Engine.Run(2);
        Assert.All(bosses, b => Assert.True(b.currentState == Falling || b.IsDead));
    }

    // ------------------------------------------------------------ J82 objective set pieces

    // Level 1's score objective, id 4, done once the score reaches 3000.
    static void ScoreObjective() {
        // The id must match the objectiveId or labObjective that the set pieces below wait for.
        Add<ScoreObjective>(Obj("Score"), o => {
            o.id = 4;
            o.awardsBanana = true;
            o.targetScore = 3000;
            o.description = "Level.ScoreObjective";
        });
    }

    [Fact] // J82
    public void BossRevealFliesOffWhenItsObjectiveIsDone() {
        Rigidbody2D boss = null;
        Level(() => {
            GameObject g = Obj("BossReveal", null, 60, 10);
            boss = Body(g, true);
            Obj("ZeppelinWheel", g.transform);
            Add<BossReveal>(g, r => r.objectiveId = 4);
            ScoreObjective();
        });
        // 5000 passes the target of 3000. The reveal must stay still for 2.9 s and then start
        // moving right at about 2.
        Game.score = 5000;
        Engine.Run(2.9f);
        Assert.Equal(Vector2.zero, boss.velocity);
        Until(() => boss.velocity.x > 0, 0.2f);
        Assert.Equal(2, boss.velocity.x, 1);
        Engine.Run(1);
        // One second later it must be at 3.5 in x and climbing.
        Assert.Equal(3.5f, boss.velocity.x, 1);
        Assert.True(boss.velocity.y > 0);
    }

    [Fact] // J82
    public void LabExplodesWhenItsObjectiveIsDone() {
        Level(() => {
            Add<LabDestroyer>(Obj("LabDestroyer"), l => {
                // A hardy 8 × 6 target at x 40 stands in as the lab base. The explosion must
                // appear at its x.
                l.labBase = Tree(40, 100, 8, 6);
                l.labObjective = 4;
                l.explosion = Engine.Prefab("LabExplosion", g => Looks(g, "LabExplosion"));
                l.explosionSound = Sound("LabBoom");
            });
            ScoreObjective();
        });
        Transform cam = Camera.main.transform;
        Engine.Run(1);
        Game.score = 5000;
        // No frame runs between setting the score and this check, so the explosion must already
        // exist at this point.
        Assert.Equal(1, Active("LabExplosion(Clone)"));
        Assert.Equal(40, GameObject.Find("LabExplosion(Clone)").transform.position.x);
        float jump = 0, y = cam.position.y;
        for (int i = 0; i < 30; i++) {
            Engine.Step();
            // Records the largest change in the camera's y between two frames over 30 frames. The
            // shake must exceed 0.3 at some point.
            jump = Mathf.Max(jump, Mathf.Abs(cam.position.y - y));
            y = cam.position.y;
        }
        Assert.True(jump > 0.3f);
        Engine.Run(2.6f);
        // The explosion clone must be gone 2.6 s later.
        Assert.Equal(0, Active("LabExplosion(Clone)"));
    }
}
