/*
 * Runs level-1 animal set pieces end to end. Each test builds its objects inside Level or
 * Engine.Build, drops bombs with Bomb and advances time with Engine.Run, Engine.Step or Until. It
 * then checks events, positions, states and score. Each of Cage, TicklingSet, Moshpit, Ratcher and
 * Spider assembles one set piece from Build's primitives. Cable supplies the rope prefab that the
 * cage and the tickling set share. Tests that watch events subscribe with Heard before the action,
 * because those lists only fill as events arrive.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Build;
using static EnemyTests;
using Object = UnityEngine.Object;

/// <summary>Animals and their set pieces, built into level 1 as its scene would hold them.</summary>
public class AnimalTests : GameTest {
    /// <summary>
    /// The Rope draws its links with the Chain art. The tests expect exactly one active
    /// CageCable(Clone) once a cage with a trigger, or a tickling set, has been built.
    /// </summary>
    static GameObject Cable {
        get {
            return Engine.Prefab("CageCable", g => Add<Rope>(g, r => r.ropeSegment = Art("Chain", 1, 0.2f)));
        }
    }

    /// <summary>
    /// Builds a target named Cage with Door children half a unit on either side of x and a Monkey
    /// child at speed 4. The names matter, because the tests look them up as Cage/DoorL, Cage/DoorR
    /// and Monkey. trigger and cable go straight to the opener and may be null.
    /// </summary>
    static CageDoorOpener Cage(float x, GameObject trigger, GameObject cable) {
        GameObject g = Block<Target>("Cage", "target", x, 3, 3).gameObject;
        Looks(Obj("DoorL", g.transform, x - 0.5f, 1.5f), "Door");
        Looks(Obj("DoorR", g.transform, x + 0.5f, 1.5f), "Door");
        Add<CagedAnimal>(Obj("Monkey", g.transform, x, 1), a => a.speed = 4);
        return Add<CageDoorOpener>(g, o => {
            o.triggeringObject = trigger;
            o.cablePrefab = cable;
        });
    }

    [Fact] // J73
    public void KillingTheCageTriggerOpensTheCageAndFreesTheAnimal() {
        CageDoorOpener cage = null;
        Level(() => {
            GameObject trigger = Block<CageTriggerTarget>("Trigger", "target", 20, 1, 2).gameObject;
            Obj("CableAnchor", trigger.transform, 20, 2);
            cage = Cage(30, trigger, Cable);
        });
        // The cable clone already exists when Level returns, before any bomb falls.
        Assert.Equal(1, Active("CageCable(Clone)"));
        var opened = Heard<CageOpenEvent>();
        var freed = Heard<AnimalFreeEvent>();
        Bomb(20, 2);
        Assert.Single(opened);
        Assert.True(cage.isOpen);
        Assert.Equal(100, cage.GetComponent<Target>().basePointValue);
        Assert.Equal(GameObject.Find("Monkey"), freed.Single().animal);
        // The doors start at 29.5 and 30.5, so these ranges require each to have moved about 0.26
        // outward by the time Bomb returns.
        Assert.InRange(GameObject.Find("Cage/DoorL").transform.position.x, 29.23f, 29.25f);
        Assert.InRange(GameObject.Find("Cage/DoorR").transform.position.x, 30.75f, 30.77f);
        float x = freed[0].animal.transform.position.x;
        Engine.Run(0.5f);
        // Speed 4 for 0.5 s is 2 units, and the subtraction requires the freed monkey to run
        // toward lower x.
        Assert.Equal(x - 2, freed[0].animal.transform.position.x, 1);
    }

    [Fact] // J73
    public void DestroyedCageWithoutARopeLeavesLaterKillsAlone() {
        // Here the cage has no trigger and no cable and is bombed directly. Once it is gone, an
        // unrelated house must still score and vanish within 1.2 s.
        Target house = null;
        Level(() => {
            Cage(20, null, null);
            house = Block<Target>("House", "target", 40, 2, 2);
        });
        Bomb(20, 3);
        Engine.Run(1.2f);
        Assert.Null(GameObject.Find("Cage"));
        int score = Game.score;
        Bomb(40, 2);
        Assert.True(Game.score > score);
        Until(() => house == null, 1.2f);
    }

    [Fact] // J74
    public void RopeHangsHingedSegmentsBetweenItsAnchors() {
        // Anchors 10 units apart must yield 12 child segments. The last segment hinges to the end
        // anchor, and the start anchor's own hinge takes the first segment. A rope with only a
        // start anchor gets a single child. The counts are read after one step.
        Rope rope = null, loose = null;
        Rigidbody2D end = null;
        Engine.Build(() => {
            Rigidbody2D start = Body(Obj("Start", null, 0, 10), true);
            end = Body(Obj("End", null, 10, 10), true);
            rope = Add<Rope>(Obj("Rope"), r => { r.ropeSegment = Art("Chain", 1, 0.2f); r.startAnchor = start; r.endAnchor = end; });
            loose = Add<Rope>(Obj("Loose"), r => { r.ropeSegment = Art("Chain", 1, 0.2f); r.startAnchor = Body(Obj("Hook", null, 20, 10), true); });
        });
        Engine.Step();
        Assert.Equal(12, rope.transform.childCount);
        Assert.Same(end, rope.transform.GetChild(11).GetComponent<HingeJoint2D>().connectedBody);
        Assert.Same(rope.transform.GetChild(0).GetComponent<Rigidbody2D>(), rope.startAnchor.GetComponent<HingeJoint2D>().connectedBody);
        Assert.Equal(1, loose.transform.childCount);
    }

    [Fact] // J75
    public void HerdAnimalRunsOffWhenItsEnclosureFallsAndCanBeShot() {
        // While its fence stands, the cow must stay exactly at x = 20. Once Bomb returns after the
        // fence falls, it must already be left of 20 and still at ground height 1.
        Bovine cow = null;
        Level(() => {
            Target fence = Block<Target>("Fence", "target", 40, 2, 2);
            GameObject g = Obj("Cow", null, 20, 1);
            Layer(g, "Enemy", "enemy");
            Looks(g, "Cow", 2, 2);
            Box(g, 2, 2, true);
            g.AddComponent<Animator>();
            cow = Add<Bovine>(g, b => { b.speed = 3; b.terrainOffset = 1; b.enclosure = new[] { fence }; b.scoreTextPrefab = Prefabs.ScoreText; });
        });
        var freed = Heard<AnimalFreeEvent>();
        Engine.Run(1);
        Assert.Equal(20, cow.transform.position.x);
        Bomb(40, 2);
        Assert.Same(cow.gameObject, freed.Single().animal);
        Assert.True(cow.transform.position.x < 20);
        Assert.Equal(1, cow.transform.position.y, 3);
        // This subscription comes after the fence has fallen, so Single sees only the cow's death.
        var dead = Heard<ThingDeadEvent>();
        // The bomb lands 0.2 to the left of the cow, the direction it runs.
        Bomb(cow.transform.position.x - 0.2f, 2);
        Assert.Same(cow, dead.Single().thing);
        Assert.Equal(100 + 200, Game.score);
        // The cow is destroyed here, and Unity's overloaded == reports a destroyed object as null.
        Assert.True(cow == null);
    }

    // ------------------------------------------------------------ the tickling set

    static TicklingSetController TicklingSet(float x) {
        // Pole, bear and tickler are reparented under the set object. The controller is given only
        // the chain prefab and the two anchor bodies, not the bear or tickler, and the tests read
        // those back through set.bear and set.tickler. The bear stands 4 units right of x and the
        // tickler 7, while PoleAnchor sits on the pole at height 4 as the chain's pole end.
        GameObject set = Obj("TicklingSet", null, x, 0);
        Target pole = Block<Target>("BearPole", "target", x, 0.5f, 5, 1, 10);
        pole.transform.SetParent(set.transform);
        Rigidbody2D poleAnchor = Body(Obj("PoleAnchor", pole.transform, x, 4), true);
        Bear bear = Vehicle<Bear>(x + 4, b => {
            b.name = "BrownBear";
            b.speed = 3;
            // One hit point lets a single bomb kill the bear in the scoring test.
            b.hitPoints = 1;
            b.basePointValue = 200;
            b.roarSound = new[] { Sound("Roar") };
            b.gameObject.AddComponent<Animator>();
        });
        bear.transform.SetParent(set.transform);
        Tickler tickler = Vehicle<Tickler>(x + 7, t => {
            t.name = "Tickler";
            t.speed = 2;
            Obj("Stickman", t.transform).AddComponent<Animator>();
        });
        tickler.transform.SetParent(set.transform);
        return Add<TicklingSetController>(set, c => {
            c.chainPrefab = Cable;
            c.chainAnchorPole = poleAnchor;
            c.chainAnchorBear = bear.GetComponent<Rigidbody2D>();
        });
    }

    [Fact] // J76
    public void BrokenPoleLetsTheTickledBearLooseToAttackAndRun() {
        TicklingSetController set = null;
        Level(() => set = TicklingSet(30));
        Bear bear = set.bear;
        Engine.Run(1);
        Assert.True(bear.gameObject.activeSelf && set.tickler.gameObject.activeSelf);
        Assert.Equal(1, Active("CageCable(Clone)"));
        var freed = Heard<AnimalFreeEvent>();
        // The bomb hits the pole near its top, and the bear must break loose within 0.17 s and be
        // reported freed.
        Bomb(30, 5);
        Until(() => bear.BearGotLoose, 0.17f);
        Assert.Same(bear.gameObject, freed.Single().animal);
        // The freed bear must attack within 5 s, roaring, then switch to running about 1.9 s
        // later. Precision 1 compares the elapsed time rounded to one decimal.
        Until(() => bear.currentState == bear.StateAttacking, 5);
        Assert.Contains(bear.roarSound[0], AudioSource.Played);
        float t = Time.time;
        Until(() => bear.currentState == bear.StateRunning, 2);
        Assert.Equal(1.91f, Time.time - t, 1);
        Until(() => bear.IsDead, 4.1f);
        // The final Single means no second free event may occur during the attack, the run or the
        // death.
        Assert.Single(freed);
    }

    [Fact] // J77
    public void BombedBearScoresAndStopsTheSet() {
        TicklingSetController set = null;
        Level(() => set = TicklingSet(30));
        Bear bear = set.bear;
        Tickler tickler = set.tickler;
        Engine.Run(1);
        var dead = Heard<ThingDeadEvent>();
        // The bear stands at 30 + 4 = 34, so this bomb lands on it. The set must then drop its
        // reference, and the tickler must clear its target.
        Bomb(34, 2);
        Assert.Same(bear, dead.Single().thing);
        Assert.Equal(2000, Game.score);
        Assert.Contains(bear.roarSound[0], AudioSource.Played);
        Assert.Null(tickler.targetBear);
        Assert.Null(set.bear);
        Assert.True(bear == null);
    }

    // ------------------------------------------------------------ the monkey moshpit

    static void Moshpit(int animals) {
        // Builds one moshpit at x 20 whose only animal prefab is a Gorilla. numberOfAnimals sets
        // how many the herd counts find.
        Add<MonkeyMoshpit>(Obj("Moshpit", null, 20, 0), m => {
            m.animalPrefabs = new[] { Engine.Prefab("Gorilla", g => {
                Looks(g, "Gorilla", 2, 4);
                var a = g.AddComponent<Animator>();
                // Adds a Punch animation event at 0.5 to each of the five GH_ clips.
                foreach (string s in new[] { "Punching4", "Punching5", "Punching6", "Punching7", "HeadOn" }) a.AddEvent("GH_" + s + "_baked", 0.5f, "Punch");
                g.AddComponent<MoshpitAnimal>();
            }) };
            m.numberOfAnimals = animals;
            m.damagePerHit = 5;
            m.dustCloudPrefab = Prefabs.Smoke;
        });
    }

    [Fact] // J78
    public void MoshpitHerdRunsAtBandSpeedAndPunchesATargetDown() {
        Target wall = null;
        Level(() => {
            wall = Block<Target>("Wall", "target", 40, 2, 2, 10);
            Moshpit(2);
        });
        MoshpitAnimal[] herd = Object.FindObjectsOfType<MoshpitAnimal>();
        Assert.Equal(2, herd.Length);
        // The first step lets the herd start moving, and the second measures one step of motion:
        // 6.5 × 0.02 = 0.13 units, the same 6.5 the Ratcher tests call band speed.
        Engine.Step(0.02f);
        float x = herd[0].transform.position.x;
        Engine.Step(0.02f);
        Assert.Equal(6.5f * 0.02f, herd[0].transform.position.x - x, 3);
        // The leading animal is the one with the largest x. It must start banging within 4 s, fell
        // the wall within 2 s more, and then be running again.
        MoshpitAnimal front = herd.OrderBy(a => a.transform.position.x).Last();
        Until(() => front.currentState == front.StateBanging, 4);
        var dead = Heard<TargetDeadEvent>();
        Until(() => dead.Count > 0, 2);
        Assert.Same(wall, dead.Single().target);
        Assert.Equal(front.StateRunning, front.currentState);
    }

    [Fact] // J78
    public void MoshpitAnimalLetsABombBelowItsHeadGo() {
        Level(() => Moshpit(1));
        MoshpitAnimal animal = Find<MoshpitAnimal>();
        GameObject bomb = Zep.LaunchBomb(0, Vector2.zero);
        // The bomb sits 2 units ahead of the animal and 1 unit up, and is handed to it directly.
        // The animal must keep running.
        bomb.transform.position = animal.transform.position + new Vector3(2, 1, 0);
        animal.TargetBomb(bomb.GetComponent<Bomb>(), Vector2.zero);
        Assert.Equal(animal.StateRunning, animal.currentState);
    }

    // ------------------------------------------------------------ Ratcher

    const int Running = 5, Rolling = 6;   // Ratcher's states, in the order it adds them

    /// <summary>
    /// The Ratcher has a trigger collider, waits for the zeppelin to pass x 10, and heads for x
    /// 500. vehicles lists the objects it hides in or rides, in the order the tests meet them.
    /// </summary>
    static Ratcher Ratcher(float x, params GameObject[] vehicles) {
        return Vehicle<Ratcher>(x, r => {
            r.name = "Ratcher";
            r.GetComponent<Collider2D>().isTrigger = true;
            r.waitsForZeppelin = true;
            r.zeppelinTriggerX = 10;
            r.finalDestinationX = 500;
            r.vehicles = vehicles;
        });
    }

    [Fact] // J80
    public void RatcherRunsHidesInABuildingAndRollsFromBombs() {
        Ratcher ratcher = null;
        Level(() => ratcher = Ratcher(20, Block<Target>("Hideout", "target", 40, 4, 3).gameObject));
        var checkpoints = Heard<RatcherCheckpointEvent>();
        // Running starts within 3 s, and within 0.075 s more the speed must equal 6.5 exactly.
        Until(() => ratcher.currentState == Running, 3);
        Until(() => ratcher.speed == 6.5f, 0.075f);
        Until(() => checkpoints.Count > 0, 4);
        Assert.Equal(RatcherCheckpointType.Enter, checkpoints[0].type);
        // The first checkpoint is entering the hideout, and the sprite stays off while the Ratcher
        // is inside.
        Assert.False(ratcher.GetComponent<SpriteRenderer>().enabled);
        Bomb(40, 3);
        // Bombing the hideout pushes an Exit checkpoint and shows the Ratcher again, still
        // running.
        Assert.Equal(RatcherCheckpointType.Exit, checkpoints[1].type);
        Assert.True(ratcher.GetComponent<SpriteRenderer>().enabled);
        Assert.Equal(Running, ratcher.currentState);
        Bomb(ratcher.transform.position.x + 0.5f, 2);
        Assert.Equal(Rolling, ratcher.currentState);
        // A bomb 0.5 ahead makes it roll at 9.75, which is 1.5 × 6.5, and it must be running again
        // within 0.6 s.
        Assert.Equal(9.75f, ratcher.speed, 3);
        Until(() => ratcher.currentState == Running, 0.6f);
    }

    static RatcherSpider Spider(float x, float stopAtX) {
        return Vehicle<RatcherSpider>(x, s => {
            s.stopAtX = stopAtX;
            s.hitPoints = 1;
            // The Spine/Ratcher child with Dummy art is the rider the tests expect to see while
            // the Ratcher is aboard. Spine is created before the loop, so transform.Find("Spine")
            // can parent Body.
            Looks(Obj("Ratcher", Obj("Spine", s.transform).transform), "Dummy");
            foreach (string part in new[] { "Spine/Body", "RR_UpperLeg", "RL_UpperLeg", "FR_UpperLeg", "FL_UpperLeg" }) {
                string[] path = part.Split('/');
                // For Spine/Body the text after the slash becomes the name and the text before it
                // is looked up as the parent. Plain leg names go straight under the spider.
                Obj(path.Last(), path.Length > 1 ? s.transform.Find(path[0]) : s.transform);
            }
        });
    }

    [Fact] // J81
    public void RatcherRidesSpidersAndGetsOffAtTheStopOrWhenOneIsBombed() {
        Ratcher ratcher = null;
        RatcherSpider first = null, second = null;
        Level(() => {
            first = Spider(30, 50);
            second = Spider(60, 200);
            ratcher = Ratcher(20, first.gameObject, second.gameObject);
        });
        SpriteRenderer dummy = first.transform.Find("Spine/Ratcher").GetComponent<SpriteRenderer>();
        // The dummy rider stays hidden until the Ratcher boards.
        Assert.False(dummy.enabled);
        Until(() => ratcher.transform.parent == first.transform, 6);
        Assert.True(dummy.enabled);
        // Boarding parents the Ratcher to the spider and deactivates it while the dummy shows.
        Assert.False(ratcher.gameObject.activeSelf);
        Until(() => ratcher.gameObject.activeSelf, 5);
        // It gets off before the spider reaches its stopAtX of 50, with the spider somewhere
        // between 47 and 47.5.
        Assert.InRange(first.transform.position.x, 47, 47.5f);
        Assert.Null(ratcher.transform.parent);
        Assert.Equal(Running, ratcher.currentState);
        Until(() => !ratcher.gameObject.activeSelf, 5);
        var dead = Heard<ThingDeadEvent>();
        // Only the second spider, whose stop is 200, is under the Ratcher now. Killing that spider
        // must put the Ratcher back down at once, running.
        Bomb(second.transform.position.x + 0.3f, 2);
        Assert.Same(second, dead.Single().thing);
        Assert.True(ratcher.gameObject.activeSelf);
        Assert.Equal(Running, ratcher.currentState);
    }

    [Fact] // J81
    public void SpiderBuiltWithTheRatcherAboardWalksAtBandSpeed() {
        RatcherSpider spider = null;
        // Adds a second object named Ratcher directly under the spider, beside the Spine/Ratcher
        // dummy. The spider's speed must be 6.5 once Level returns.
        Level(() => Obj("Ratcher", (spider = Spider(30, 500)).transform));
        Assert.Equal(6.5f, spider.speed);
    }
}
