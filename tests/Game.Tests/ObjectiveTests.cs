/*
 * Plays level 1 through the GameTest harness and checks each kind of LevelObjective: when it
 * counts as done, how often, and what it does to the HUD bananas, captions and the run. Level
 * starts the level and keeps the targets of its objective with id 0 in houses; Add builds a
 * further objective with its own new "Goal" object. The test then drives it by bombing targets
 * (DropOn), damaging them directly (Hit), raising events, or bringing the zeppelin to the goal
 * (Cross). Completions are read from the done list, and Done counts one objective's entries there,
 * so 1 after repeated triggers means it completes only once.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ObjectiveTests : GameTest {
    GameObject[] houses;

    /// <summary>Level 1; its buildings, the targets of its first objective, serve the objectives a test adds.</summary>
    DestroyObjective Level() {
        PlayLevel();
        // Single throws unless exactly one DestroyObjective in the level has id 0, so the level's
        // setup is checked on every use.
        DestroyObjective buildings = Object.FindObjectsOfType<DestroyObjective>().Single(o => o.id == 0);
        houses = buildings.targets;
        return buildings;
    }

    static void Hit(GameObject target, DamageType type, int strength = 1) {
        // The damage is dealt at the target's own position and owned by the zeppelin; the Step
        // afterwards lets the hit take effect before the caller asserts.
        target.GetComponent<Target>().ApplyDamage(new Damage { type = type, strength = strength, owner = Zeppelin.gameObject, position = target.transform.position, startPosition = target.transform.position });
        Engine.Step();
    }

    static T Add<T>(System.Action<T> set) where T : LevelObjective {
        return Built<T>(o => {
            // The goal object is created before the caller's setter runs so the setter can place
            // it; objectives that never use a goal still get one.
            o.goalObject = new GameObject("Goal");
            set(o);
        });
    }

    /// <summary>Flies the zeppelin across the objective's goal line.</summary>
    static void Cross(LevelObjective o) {
        // Puts the zeppelin 2 units short of the goal's x at height 8 and runs one second, which
        // the tests expect to reach the goal.
        Zeppelin.transform.position = new Vector3(o.goalObject.transform.position.x - 2, 8, 0);
        Engine.Run(1f);
    }

    static string Caption() {
        return UICanvas.Instance.bananaPanel.descriptionPopup.GetComponentInChildren<Text>().text;
    }

    /// <summary>
    /// Counts entries, so a duplicate completion would show as 2.
    /// </summary>
    int Done(LevelObjective o) { return done.Count(d => d == o); }

    [Fact] // J83
    public void ObjectiveBananaShowsWithItsCaption() {
        DestroyObjective buildings = Level();
        // The number of houses the level's own objective needs: the required share of the houses,
        // rounded up, e.g. 8 houses at 50 percent need 4.
        int needed = (int)System.Math.Ceiling(houses.Length * buildings.requiredPercentage / 100);
        // Every house but the last needed one must leave the HUD empty; the last one earns the
        // banana.
        foreach (GameObject b in houses.Take(needed - 1)) DropOn(b);
        Assert.Equal(0, HudBananas());
        DropOn(houses[needed - 1]);
        // Gc.Bananas has one flag per objective id; objective 0 here sets Bananas[0].
        Assert.True(Gc.Bananas[0]);
        Assert.Equal(1, HudBananas());
        Assert.Equal("Destroy half of the buildings", Caption());
    }

    [Fact] // J83
    public void SavedBananaAndPausedGameGiveNoBanana() {
        // The saved "TFFFF" already holds the first banana, so the HUD shows one from the start.
        WriteSave(null, "TFFFF");
        Level();
        Assert.Equal(1, HudBananas());
        // Completing objective 0 again in this run is recorded in done but adds no second banana,
        // either on the HUD or in the count.
        for (int i = 0; i < 4; i++) DropOn(houses[i]);
        Assert.Single(done);
        Assert.Equal(1, HudBananas());
        Assert.Equal(1, Gc.NumberOfBananas());

        // Even while paused, the raised pop event completes this objective, but its banana
        // (awardsBanana set, id 2) is withheld.
        var pop = Add<PopBalloonsObjective>(p => { p.id = 2; p.awardsBanana = true; });
        Gc.TogglePause();
        Events.instance.Raise(new BalloonPoppedEvent { poppedByZeppelin = true });
        Assert.Equal(1, Done(pop));
        Assert.False(Gc.Bananas[2]);
    }

    [Fact] // J83
    public void HudHoldsFiveBananasAtMostAndClears() {
        PlayLevel();
        BananaPanel p = UICanvas.Instance.bananaPanel;
        // Six bananas are added, but after 3 s the HUD holds five, and ClearBananas empties it
        // after one frame.
        for (int i = 0; i < 6; i++) p.AddBananaWithText("Banana " + i);
        Engine.Run(3f);
        Assert.Equal(5, HudBananas());
        p.ClearBananas();
        Engine.Step();
        Assert.Equal(0, HudBananas());
    }

    [Fact] // J84
    public void ScoreObjectiveDoneOnceAtItsTarget() {
        Level();
        var objective = Find<ScoreObjective>();
        DropOn(houses[0]);
        // One house scores something but stays below the target.
        Assert.InRange(Gc.score, 1, objective.targetScore - 1);
        Assert.Equal(0, Done(objective));
        // Setting the score one short and destroying another house pushes it over the target;
        // adding 500 more afterwards must not complete it a second time.
        Gc.score = objective.targetScore - 1;
        DropOn(houses[1]);
        Gc.score += 500;
        Assert.Equal(1, Done(objective));
        Assert.True(Gc.Bananas[4]);
        Assert.Equal("Score 3000!", Caption());
    }

    [Fact] // J85
    public void CrossingTheGoalUntouchedAvoidsTheStorm() {
        Level();
        var o = Add<AvoidStormCloudsObjective>(a => a.goalObject.transform.position = new Vector3(20, 0, 0));
        Cross(o);
        Assert.Equal(1, Done(o));
    }

    [Fact] // J85
    public void AStormHitOrTheGoalRemovesOnlyTheTrigger() {
        Level();
        var hit = Add<AvoidStormCloudsObjective>(a => a.goalObject.transform.position = new Vector3(20, 0, 0));
        // A storm hit removes the objective's EdgeCollider2D but keeps the objective itself;
        // without that trigger, crossing the goal no longer completes it.
        Events.instance.Raise(new CloudCollisionEvent());
        Engine.Step();
        Assert.True(hit != null);
        Assert.Null(hit.GetComponent<EdgeCollider2D>());
        Cross(hit);
        Assert.Empty(done);

        // A second objective with its goal further on, at x 40, completes when crossed and then
        // loses its collider too.
        var reached = Add<AvoidStormCloudsObjective>(a => a.goalObject.transform.position = new Vector3(40, 0, 0));
        Cross(reached);
        Assert.Equal(1, Done(reached));
        Assert.True(reached != null);
        Assert.Null(reached.GetComponent<EdgeCollider2D>());
    }

    [Fact] // J86
    public void DamageObjectiveDoneBelowItsShare() {
        Level();
        // The target gets 200 hit points; two 100-strength bomb hits are used so that the first
        // alone must not reach the 25 percent objective and the second must.
        houses[0].GetComponent<Target>().hitPoints = 200;
        var o = Add<DamageReceivedObjective>(d => { d.target = houses[0]; d.hitpointPercentage = 25; });
        Hit(houses[0], DamageType.Bomb, 100);
        Assert.Empty(done);
        Hit(houses[0], DamageType.Bomb, 100);
        Assert.Equal(1, Done(o));
    }

    [Fact] // J86
    public void DamageObjectiveCountsOnlyItsTypeAndOnce() {
        Level();
        houses[0].GetComponent<Target>().hitPoints = 200;
        var o = Add<DamageReceivedObjective>(d => { d.target = houses[0]; d.hitpointPercentage = 25; d.requiredDamageType = DamageType.Explosion; });
        // The 160-strength hit is a bomb, not the required explosion, so it must not count; of the
        // two small explosion hits after it, completion is recorded only once.
        Hit(houses[0], DamageType.Bomb, 160);
        Assert.Empty(done);
        Hit(houses[0], DamageType.Explosion, 10);
        Hit(houses[0], DamageType.Explosion, 10);
        Assert.Equal(1, Done(o));
    }

    [Fact] // J87
    public void DestroyObjectiveDoneAtItsShareOfTargets() {
        Level();
        // Four targets at 50 percent: the first house leaves it undone and the second completes
        // it.
        var o = Add<DestroyObjective>(d => { d.targets = houses.Take(4).ToArray(); d.requiredPercentage = 50; });
        DropOn(houses[0]);
        Assert.Equal(0, Done(o));
        DropOn(houses[1]);
        Assert.Equal(1, Done(o));
    }

    [Fact] // J87
    public void CountedKillsSkipTreesAndOtherDamage() {
        Level();
        // Counts two bomb kills rather than listed targets; the tree, the explosion hit and the
        // bomb-killed balloon are all left out here, and only the next two houses complete it.
        var o = Add<DestroyObjective>(d => { d.numberOfTargets = 2; d.requiredDamageType = DamageType.Bomb; });
        houses[0].tag = "tree";
        DropOn(houses[0]);
        Hit(houses[1], DamageType.Explosion);
        Events.instance.Raise(new ThingDeadEvent { thing = Make<Balloon>(), damage = new Damage { type = DamageType.Bomb } });
        Assert.Equal(0, Done(o));
        DropOn(houses[2]);
        DropOn(houses[3]);
        Assert.Equal(1, Done(o));
    }

    static GameObject Animal(float x) {
        GameObject a = null;
        Engine.Build(() => { a = new GameObject("Animal"); a.transform.position = new Vector3(x, 1, 0); a.AddComponent<CagedAnimal>(); });
        return a;
    }

    [Fact] // J88
    public void AnimalsObjectiveDoneAtItsShareFreed() {
        Level();
        // Five animals at 60 percent need three freed, so two opened cages are not enough.
        GameObject[] animals = Enumerable.Range(0, 5).Select(i => Animal(20 + i)).ToArray();
        var o = Add<FreeAnimalsObjective>(f => { f.animals = animals; f.requiredPercentage = 60; });
        animals[0].GetComponent<CagedAnimal>().CageFullyOpened();
        animals[1].GetComponent<CagedAnimal>().CageFullyOpened();
        Assert.Empty(done);
        animals[2].GetComponent<CagedAnimal>().CageFullyOpened();
        Assert.Equal(1, Done(o));
    }

    [Fact] // J88
    public void AnimalsFreedAgainOrUnlistedDontCount() {
        Level();
        GameObject[] animals = Enumerable.Range(0, 5).Select(i => Animal(20 + i)).ToArray();
        var o = Add<FreeAnimalsObjective>(f => { f.animals = animals; f.requiredPercentage = 60; });
        // Freeing animals[0] and animals[1] twice each and an unlisted animal once leaves two
        // distinct listed animals; the fifth listed one makes three of five, the 60 percent.
        foreach (GameObject a in new[] { animals[0], animals[0], Animal(30), animals[1], animals[1] })
            Events.instance.Raise(new AnimalFreeEvent { animal = a });
        Assert.Empty(done);
        Events.instance.Raise(new AnimalFreeEvent { animal = animals[4] });
        Assert.Equal(1, Done(o));
    }

    KillCountRaceObjective Race() {
        return Add<KillCountRaceObjective>(k => {
            // The race writes its tally into this GUIText, and its goal at x 20 is where the
            // verdict is given.
            k.scoreText = new GameObject("RaceText").AddComponent<GUIText>();
            k.goalObject.transform.position = new Vector3(20, 0, 0);
        });
    }

    [Fact] // J89
    public void KillRaceTalliesAndDeclaresAWin() {
        Level();
        var o = Race();
        DropOn(houses[0]);
        DropOn(houses[1]);
        Hit(houses[2], DamageType.Animal);
        // The two bomb kills go to the player and the animal-damage hit to the apes.
        Assert.Equal("You: 2\nApes: 1", o.scoreText.text);
        Cross(o);
        Assert.Equal("You win!", o.scoreText.text);
        Assert.Equal(1, Done(o));
    }

    [Fact] // J89
    public void KillRaceIgnoresTreesAndLosesOnATie() {
        Level();
        var o = Race();
        houses[0].tag = "tree";
        DropOn(houses[0]);
        DropOn(houses[1]);
        Events.instance.Raise(new ThingDeadEvent { thing = Make<Balloon>(), damage = new Damage { type = DamageType.Animal } });
        Hit(houses[2], DamageType.Explosion);
        // The tree, the balloon dying of animal damage and the explosion hit count for nobody,
        // leaving a 1 to 1 tie, which the goal declares a loss while still marking the objective
        // done.
        Assert.Equal("You: 1\nApes: 1", o.scoreText.text);
        Cross(o);
        Assert.Equal("You failed.", o.scoreText.text);
        Assert.Equal(1, Done(o));
    }

    [Fact] // J89
    public void KillRaceVerdictStaysAfterLaterKills() {
        Level();
        var o = Race();
        DropOn(houses[0]);
        Cross(o);
        Hit(houses[1], DamageType.Animal);
        // A later ape kill does not change the verdict given at the goal.
        Assert.Equal("You win!", o.scoreText.text);
    }

    LandsharkWithoutTreesObjective Landshark(System.Action<LandsharkWithoutTreesObjective> set) {
        return Add<LandsharkWithoutTreesObjective>(l => {
            // Defaults shared by the landshark tests: goal at x 20, objects tagged "tree" as the
            // forbidden ones, and two targets; the caller sets which targets.
            l.goalObject.transform.position = new Vector3(20, 0, 0);
            l.nontargetTag = "tree";
            l.numberOfTargets = 2;
            set(l);
        });
    }

    [Fact] // J90
    public void LandsharkGoalCountsOnlyAfterAllTargets() {
        Level();
        var o = Landshark(l => l.targets = new[] { houses[0], houses[1] });
        DropOn(houses[0]);
        // Crossing with one target left does nothing, and a later crossing after the second is
        // destroyed counts.
        Cross(o);
        Assert.Empty(done);
        DropOn(houses[1]);
        Cross(o);
        Assert.Equal(1, Done(o));
    }

    [Fact] // J90
    public void LandsharkFailsForGoodOnATree() {
        Level();
        var o = Landshark(l => l.targets = new[] { houses[1], houses[2] });
        houses[0].tag = "tree";
        // Destroying a tree first fails the objective, so destroying both targets and crossing
        // afterwards still does not complete it.
        DropOn(houses[0]);
        DropOn(houses[1]);
        DropOn(houses[2]);
        Cross(o);
        Assert.Empty(done);
    }

    [Fact] // J90
    public void OneCountedThingDeathIsNotEnough() {
        Level();
        Balloon a = Make<Balloon>(), b = Make<Balloon>();
        var o = Landshark(l => l.targets = new[] { a.gameObject, b.gameObject });
        // Raising ThingDeadEvent for a listed balloon counts as a target death, the same as a
        // destroyed building.
        Events.instance.Raise(new ThingDeadEvent { thing = a, damage = new Damage { type = DamageType.Bomb } });
        Cross(o);
        Assert.Empty(done);
        Events.instance.Raise(new ThingDeadEvent { thing = b, damage = new Damage { type = DamageType.Bomb } });
        Cross(o);
        Assert.Equal(1, Done(o));
    }

    [Fact] // J91
    public void BalloonsPoppedByTheZeppelinCount() {
        Level();
        var o = Add<PopBalloonsObjective>(p => p.numberOfBalloons = 3);
        // One balloon is shot at (10, 20), above the zeppelin's position; three more float at
        // height 8 at x 16, 18 and 24. The objective needing three is still undone 1.6 s after the
        // shot and done by 2.8 s.
        Balloon shot = LooseBalloon(new Vector3(10, 20));
        foreach (float x in new[] { 16f, 18f, 24f }) LooseBalloon(new Vector3(x, 8));
        Zeppelin.transform.position = new Vector3(10, 8, 0);
        shot.ApplyDamage(new Damage { type = DamageType.Bomb, strength = 1, owner = Zeppelin.gameObject });
        Engine.Run(1.6f);
        Assert.Equal(0, Done(o));
        Engine.Run(1.2f);
        Assert.Equal(1, Done(o));
    }

    [Fact] // J92
    public void CheckpointObjectiveDoneOnItsMatch() {
        Level();
        var spot = new GameObject("Truck");
        // o needs an Enter at spot; any has no checkpointObject and needs only the Exit type. The
        // Exit at spot completes only any, the Enter at the van completes nothing, and the Enter
        // at spot completes o.
        var o = Add<RatcherCheckpointObjective>(r => { r.type = RatcherCheckpointType.Enter; r.checkpointObject = spot; });
        var any = Add<RatcherCheckpointObjective>(r => r.type = RatcherCheckpointType.Exit);
        Events.instance.Raise(new RatcherCheckpointEvent { type = RatcherCheckpointType.Exit, checkpointObject = spot });
        Events.instance.Raise(new RatcherCheckpointEvent { type = RatcherCheckpointType.Enter, checkpointObject = new GameObject("Van") });
        Assert.Equal(new LevelObjective[] { any }, done);
        Events.instance.Raise(new RatcherCheckpointEvent { type = RatcherCheckpointType.Enter, checkpointObject = spot });
        Assert.Equal(1, Done(o));
    }

    [Fact] // J94
    public void ProtectedTargetsSurvivingReachTheGoal() {
        Level();
        // The destroyed house is not tagged "civilian", so it does not fail the objective.
        var o = Add<DoNotDestroyObjective>(d => { d.goalObject.transform.position = new Vector3(20, 0, 0); d.targetTag = "civilian"; });
        DropOn(houses[0]);
        Cross(o);
        Assert.Equal(1, Done(o));
    }

    [Fact] // J94
    public void ATaggedOrListedDeathFailsTheGoal() {
        Level();
        // One objective fails by tag through the house, the other by its list through the balloon;
        // both goals are at x 20, so the single crossing reaches both and neither is recorded.
        houses[0].tag = "civilian";
        var tagged = Add<DoNotDestroyObjective>(d => { d.goalObject.transform.position = new Vector3(20, 0, 0); d.targetTag = "civilian"; });
        Balloon listed = Make<Balloon>();
        var byList = Add<DoNotDestroyObjective>(d => { d.goalObject.transform.position = new Vector3(20, 0, 0); d.targets = new[] { listed.gameObject }; });
        Hit(houses[0], DamageType.Explosion);
        Events.instance.Raise(new ThingDeadEvent { thing = listed, damage = new Damage { type = DamageType.Bomb } });
        Cross(tagged);
        Assert.Empty(done);
    }

    RatcherCatcherObjective Chase(Transform ratcher) {
        // The fail dialogue has one text and one voice, so the shown text is predictable even with
        // randomizeDialogue on.
        TargetDialogueTrigger fail = null;
        Engine.Build(() => {
            fail = new GameObject("FailLine").AddComponent<TargetDialogueTrigger>();
            fail.randomizeDialogue = true;
            fail.onWinTexts = new[] { "win" };
            fail.onFailTexts = new[] { "caught you not" };
            fail.onFailVoices = new[] { Build.Sound("Fail", 1) };
        });
        return Add<RatcherCatcherObjective>(r => {
            r.goalObject.transform.position = new Vector3(20, 0, 0);
            r.ratcher = ratcher;
            r.chaseText = Build.Ui("ChaseText", UICanvas.Instance.transform);
            r.chaseArrow = Build.Picture("ChaseArrow", UICanvas.Instance.transform).rectTransform;
            r.dialogueOnFail = fail;
            // failTime 1: the ratcher may stay off screen for one second before the run ends.
            r.failTime = 1;
        });
    }

    static string DialogueText() {
        return UICanvas.Instance.GetComponentInChildren<DialoguePanel>().dialogueText.text;
    }

    [Fact] // J93
    public void RatcherLostOffScreenEndsTheRun() {
        Level();
        var ratcher = new GameObject("Ratcher").transform;
        // x 500 keeps the ratcher off screen from the start, so the game is expected to end about
        // one second later, within 0.9 to 1.2 s.
        ratcher.position = new Vector3(500, 0, 0);
        float start = Time.time;
        Chase(ratcher);
        Assert.True(Engine.RunUntil(() => Gc.gameState == GameState.Ended, 2));
        Assert.InRange(Time.time - start, 0.9f, 1.2f);
        Assert.NotNull(GameObject.Find("GameOverScreen(Clone)"));
        Assert.Equal("caught you not", DialogueText());
    }

    [Fact] // J93
    public void RatcherSeenAgainRefillsTheTimerAndTheGoalWins() {
        Level();
        var ratcher = new GameObject("Ratcher").transform;
        var o = Chase(ratcher);
        for (int i = 0; i < 3; i++) {
            // Alternates 0.7 s off screen (x + 500) and on screen (the camera's position, 10 units
            // along z): 2.1 s pass in all, more than failTime, but no single absence reaches one
            // second.
            ratcher.position = Camera.main.transform.position + new Vector3(i % 2 == 0 ? 500 : 0, 0, 10);
            Engine.Run(0.7f);
        }
        Assert.Equal(GameState.Playing, Gc.gameState);
        // Reaching the goal ends the chase, so losing sight of the ratcher for 1.5 s afterwards no
        // longer ends the run.
        Cross(o);
        Assert.Equal(1, Done(o));
        ratcher.position = new Vector3(500, 0, 0);
        Engine.Run(1.5f);
        Assert.Equal(GameState.Playing, Gc.gameState);
    }
}
