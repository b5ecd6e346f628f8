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
    internal static GameController Game { get { return GameController.instance; } }
    internal static Zeppelin Zep { get { return GameController.instance.zeppelin; } }

    /// <summary>Level 1 with extra scene objects; runs until the game is Playing.</summary>
    internal static void Level(Action build = null, bool play = true) {
        Scenes.Register();
        Engine.LoadScene("L1");
        Game.selectedLevel = 1;
        Engine.Build(() => {
            Obj("Controllers");
            if (build != null) build();
        });
        if (play) Assert.True(Engine.RunUntil(() => Game.gameState == GameState.Playing, 3));
        else Engine.Step();
    }

    internal static List<T> Heard<T>() where T : GameEvent {
        var list = new List<T>();
        Events.instance.AddListener<T>(list.Add);
        return list;
    }

    internal static string[] Popups() {
        return Object.FindObjectsOfType<ScorePopup>().Select(p => p.GetComponent<Text>().text).ToArray();
    }

    /// <summary>The zeppelin drops a bomb straight down onto a point just below its launch.</summary>
    internal static void Bomb(float x, float y) {
        Engine.Run(0.3f);
        Zep.transform.position = new Vector3(x, y + 1.4f, 0);
        Assert.NotNull(Zep.LaunchBomb(0, Vector2.zero));
        Engine.Run(0.2f);
    }

    // ------------------------------------------------------------ J55 Thing states

    class Probe : Thing {
        public int StateBusy, updates, hits;
        public override void Awake() {
            base.Awake();
            StateBusy = AddState(new State { update = () => updates++, applyDamage = d => hits++ });
        }
    }

    [Fact] // J55
    public void ThingForwardsMessagesToItsCurrentState() {
        Probe p = null;
        Engine.Build(() => p = Make<Probe>());
        Engine.Step();
        Assert.Equal(p.StateDefault, p.currentState);
        p.ApplyDamage(new Damage());
        p.SetState(p.StateBusy);
        Assert.Equal(p.StateDefault, p.previousState);
        Engine.Step();
        p.ApplyDamage(new Damage());
        Assert.Equal(new[] { 1, 1 }, new[] { p.updates, p.hits });
        p.SetState(p.StateDead);
        Engine.Step();
        Assert.True(p.IsDead);
        Assert.Equal(1, p.updates);
    }

    // ------------------------------------------------------------ birds

    const int Hovering = 3, Flying = 4, Plummeting = 5;   // AerialHazard's states, in the order it adds them

    static GameObject BirdPrefab(Action<Bird> set = null) {
        return Engine.Prefab("Bird", g => {
            Layer(g, "Enemy", "enemy");
            Looks(g, "Bird");
            Body(g, true);
            Box(g, 1, 1, true);
            g.AddComponent<Animator>();
            Add<Bird>(g, b => {
                b.splatSound = Sound("Splat", 0.5f);
                b.deathSound = Sound("Squeal", 0.5f);
                b.scoreTextPrefab = Prefabs.ScoreText;
                b.flyVector = new Vector2(-4, 0);
                if (set != null) set(b);
            });
        });
    }

    static Bird Bird(float x, float y, Action<Bird> set = null) {
        return ((GameObject)Object.Instantiate(BirdPrefab(set), new Vector3(x, y, 0), Quaternion.identity)).GetComponent<Bird>();
    }

    [Fact] // J56
    public void FlockSpawnsBirdsInWedgeFormation() {
        Level(() => Add<FlockController>(Obj("Flock", null, 50, 5), f => {
            f.birdPrefab = BirdPrefab();
            f.numOfBirds = 4;
            f.distanceBetweenBirds = 2;
            f.formation = FlockFormation.Wedge;
            f.flyAltitude = 10;
            f.hoverTimer = 3;
            f.flyVector = new Vector2(-4, 0);
        }), false);
        Bird[] birds = Object.FindObjectsOfType<Bird>().OrderBy(b => b.transform.position.x).ToArray();
        Assert.Equal(new float[] { 50, 52, 54, 56 }, birds.Select(b => b.transform.position.x));
        Assert.Equal(new float[] { 10, 9, 12, 7 }, birds.Select(b => b.flyAltitude));
        Assert.All(birds, b => Assert.Equal(-4, b.flyVector.x));
    }

    [Fact] // J57
    public void BirdHoversThenFliesAlongItsVector() {
        Bird bird = null;
        Level(() => bird = Bird(30, 20, b => { b.hoverTimer = 1; b.hoverAtFlyAltitude = true; b.flyAltitude = 20; }));
        Engine.Step(0.02f);
        float x = bird.transform.position.x, h = bird.hoverTimer;
        Engine.Step(0.02f);
        Assert.Equal(-4 * 0.02f / (h + 1), bird.transform.position.x - x, 4);
        Assert.True(Engine.RunUntil(() => bird.currentState == Flying, 1.1f, 0.02f));
        Engine.Step(0.02f);
        x = bird.transform.position.x;
        Engine.Step(0.02f);
        Assert.Equal(-4 * 0.02f, bird.transform.position.x - x, 4);
    }

    [Fact] // J57
    public void RightFlyingBirdWaitsForTheZeppelinAtItsTriggerX() {
        Bird bird = null;
        Level(() => bird = Bird(100, 20, b => { b.waitsForZeppelin = true; b.zeppelinTriggerX = 80; b.flyVector = new Vector2(4, 0); }));
        Assert.Equal(-1, bird.transform.localScale.x);
        Assert.Equal(80, bird.transform.Find("StartTrigger").position.x, 3);
        Zep.transform.position = new Vector3(70, 8, 0);
        Engine.Run(1.5f);
        Assert.Equal(bird.StateDefault, bird.currentState);
        Assert.True(Engine.RunUntil(() => bird.currentState != bird.StateDefault, 1.2f));
        Assert.InRange(Zep.transform.position.x, 78, 80);
    }
    [Fact] // J58
    public void ZeppelinKnocksABirdDownForPointsAtTheCurrentMultiplier() {
        Bird bird = null;
        Level(() => bird = Bird(12, 8, b => b.hoverTimer = 100));
        var dead = Heard<ThingDeadEvent>();
        Game.multiplier = 2;
        Assert.True(Engine.RunUntil(() => dead.Count > 0, 3));
        Assert.Same(bird, dead[0].thing);
        Assert.True(bird.IsDead);
        Assert.Equal(new[] { 200, 2 }, new[] { Game.score, Game.multiplier });
        Assert.Contains("+200", Popups());
        Assert.Contains(bird.splatSound, AudioSource.Played);
        Assert.True(Engine.RunUntil(() => bird == null, 5.1f));
    }

    [Fact] // J58
    public void ShotBirdScoresByBombDistanceWithoutRaisingTheMultiplierAndIgnoresLaterHits() {
        Bird bird = null;
        Level(() => bird = Bird(40, 3, b => b.hoverTimer = 100));
        bird.ApplyDamage(new Damage { type = DamageType.Bomb, owner = Zep.gameObject, position = new Vector3(40, 3), startPosition = new Vector3(40, 16), strength = 1 });
        Assert.Equal(new[] { 150, 1 }, new[] { Game.score, Game.multiplier });
        bird.ApplyDamage(new Damage { type = DamageType.Bomb, owner = Zep.gameObject, strength = 1 });
        Engine.Step();
        bird.ApplyDamage(new Damage { type = DamageType.Bomb, owner = Zep.gameObject, strength = 1 });
        Assert.Equal(150, Game.score);
    }

    // ------------------------------------------------------------ storm clouds

    static StormCloud Cloud(float x, float y, Action<StormCloud> set = null) {
        GameObject g = Obj("StormCloud", null, x, y);
        Looks(g, "StormCloud", 6, 3);
        Body(g, true);
        Box(g, 6, 3, true);
        return Add<StormCloud>(g, c => {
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
        Level(() => {
            birds = new[] { Bird(-30, 10), Bird(80, 10) };
            clouds = new[] { Cloud(80, 15), Cloud(-30, 15) };
            foreach (Bird b in birds) b.hoverTimer = 100;
        });
        Camera.main.GetComponent<MainCamera>().enabled = false;
        Camera.main.transform.position = new Vector3(21.3f, 5, -10);
        Engine.Run(5.1f);
        Assert.True(birds[0].IsDead);
        Assert.False(birds[1].IsDead || birds[1].GetComponent<Renderer>().enabled || birds[1].animator.enabled);
        Assert.False(clouds[0].gameObject.activeSelf);
        Assert.True(clouds[1].IsDead);
    }

    static Light DirectionalLight() {
        return Add<Light>(Obj("Directional light"), l => l.intensity = 0.5f);
    }

    static void Bolt(StormCloud cloud) {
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
        Assert.True(Engine.RunUntil(() => cloud.GetComponent<SpriteRenderer>().color == cloud.blinkColour1, 2.1f));
        Assert.InRange(Time.time, 1.95f, 2.1f);
        Assert.True(Engine.RunUntil(() => light.intensity > 1, 1.3f));
        Assert.InRange(Time.time, 3f, 3.3f);
        Assert.Equal(1.5f, light.intensity, 3);
        Assert.True(bolt.enabled);
        Assert.True(Engine.RunUntil(() => Zeppelin.isDead, 0.1f));
        Assert.Equal(GameState.Ended, Game.gameState);
        Assert.True(Engine.RunUntil(() => light.intensity == 0.5f && !bolt.enabled, 0.3f));
        Assert.Contains(cloud.lightningSounds[0], AudioSource.Played);
    }

    [Fact] // J61
    public void TouchedCloudShovesTheZeppelinDownForItsPlummetTime() {
        Level(() => Cloud(20, 14, c => c.zeppelinSpeedChange = 0.5f));
        Zep.transform.position = new Vector3(8, 14, 0);
        var touched = Heard<CloudCollisionEvent>();
        Assert.True(Engine.RunUntil(() => touched.Count > 0, 4));
        float y = Zep.transform.position.y;
        Engine.Run(0.5f);
        Assert.True(Zep.transform.position.y < y - 1);
        Assert.True(Zep.GetComponent<Rigidbody2D>().velocity.x > 5.5f);
        Engine.Run(1f);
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
}

