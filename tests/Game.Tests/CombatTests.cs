/*
 * Checks the zeppelin's flight and the combat it starts: steering limits, launch velocity and
 * cooldown, bomb kinds, scoring with the combo multiplier, score popups, trails, aim assist, death
 * and balloons. Each test begins with PlayLevel, which returns the zeppelin. It then places
 * houses, bombs and balloons with inherited helpers such as Drop, House, LandBomb and
 * LooseBalloon, and advances the engine mostly in 0.02 s steps. Kill and pop records come from
 * Events.instance listeners registered before the action, and scores are read from Gc.score and
 * Gc.multiplier.
 */
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CombatTests : GameTest {
    /// <summary>
    /// Returns the Text of every ScorePopup found at the time of the call, for matching popup text
    /// and colour.
    /// </summary>
    static List<Text> Popups() {
        return Object.FindObjectsOfType<ScorePopup>().Select(p => p.GetComponent<Text>()).ToList();
    }

    /// <summary>
    /// Records the Damage of each TargetDeadEvent from this call on. The list keeps filling after
    /// it is returned, so call this before the action and read it afterwards. The listener is never
    /// removed here.
    /// </summary>
    static List<Damage> Kills() {
        var kills = new List<Damage>();
        Events.instance.AddListener<TargetDeadEvent>(e => kills.Add(e.damage));
        return kills;
    }

    [Fact] // J25
    public void StickSteersTheZeppelinWithinItsLimits() {
        var z = PlayLevel();
        InputManager.ActiveDevice.LeftStick.SetValue(new Vector2(0.3f, -1f));
        Engine.Step();
        // The stick value must reach touchInput unchanged after one step.
        Assert.Equal(new Vector2(0.3f, -1f), Find<InputController>().touchInput);
        InputManager.ActiveDevice.LeftStick.SetValue(Vector2.zero);
        Engine.Step();
        z.minSpeed = 0.8f;
        z.Velocity = new Vector2(20, 8);
        Engine.Step(0.02f);
        // With minSpeed 0.8, an assigned velocity of (20, 8) must come out of one 0.02 s step as
        // (10, 4.85), with propeller pitch 1.15.
        Assert.Equal(10f, z.Velocity.x, 3);
        Assert.Equal(4.85f, z.Velocity.y, 3);
        Assert.Equal(1.15f, z.propellerPitch, 3);

        // Once the game has Ended the ceiling no longer holds. Starting one unit above maxYPos,
        // the zeppelin must pass maxYPos + 2 within 3 s and gain x speed.
        Gc.SetGameState(GameState.Ended);
        z.transform.position = new Vector3(z.transform.position.x, z.maxYPos + 1, 0);
        z.Velocity = new Vector2(5, 0);
        Engine.Run(3);
        Assert.True(z.transform.position.y > z.maxYPos + 2);
        Assert.True(z.Velocity.x > 5);
    }

    [Fact] // J25
    public void ClimbStopsAtTheCeilingWhilePlaying() {
        var z = PlayLevel();
        z.transform.position = new Vector3(z.transform.position.x, z.maxYPos + 0.5f, 0);
        z.Velocity = new Vector2(5, 0);
        InputManager.ActiveDevice.LeftStick.SetValue(new Vector2(0, 1));
        Engine.Run(1);
        // While Playing, holding the stick up from half a unit above maxYPos must never carry it
        // higher, and its rotation must round to 0.
        Assert.True(z.transform.position.y <= z.maxYPos + 0.5f);
        Assert.Equal(0f, z.GetComponent<Rigidbody2D>().rotation, 0);
    }

    [Fact] // J26
    public void LaunchedBombTakesTheZeppelinsSpeedAndCoolsDown() {
        var z = PlayLevel();
        var body = z.GetComponent<Rigidbody2D>();
        Engine.Step(0.02f);
        z.Velocity = new Vector2(2, 0);
        body.rotation = 15;
        // At velocity (2, 0) and rotation 15 the launch vector is (1100, 300).
        Assert.Equal(new Vector2(1100, 300), z.BombLaunchVelocity());
        GameObject bomb = z.LaunchBomb();
        // A second launch right away returns null because the launcher is cooling down.
        Assert.Null(z.LaunchBomb());
        Engine.Step(0.02f);
        Vector2 v = bomb.GetComponent<Rigidbody2D>().velocity;
        // After one 0.02 s step the bomb moves at 1100 × 0.02 = 22 and 300 × 0.02 = 6. One step of
        // gravity at scale 1.5, 9.81 × 1.5 × 0.02 ≈ 0.29, comes off y.
        Assert.Equal(22f, v.x, 2);
        Assert.Equal(6f - 9.81f * 1.5f * 0.02f, v.y, 2);
        Assert.Same(z.gameObject, bomb.GetComponent<Bomb>().Owner);

        z.bossFightMode = true;
        body.rotation = 15;
        // Boss-fight mode alone turns the same rotation into a launch vector of (1500, 800).
        Assert.Equal(new Vector2(1500, 800), z.BombLaunchVelocity());
        Engine.Run(0.35f);
        // After 0.35 s the cooldown is over, yet choosing None, or Normal once the game has Ended,
        // still gives null.
        z.SelectBomb(BombType.None);
        Assert.Null(z.LaunchBomb());
        z.SelectBomb(BombType.Normal);
        Gc.SetGameState(GameState.Ended);
        Assert.Null(z.LaunchBomb());
    }

    [Fact] // J26
    public void LaunchHandlerPicksTheBombAndItsSpeed() {
        var z = PlayLevel();
        Engine.Run(0.35f);
        // The handler receives the type and the velocity by ref and may rewrite either one before
        // the bomb is made.
        z.onBombLaunch = (ref BombType t, ref Vector2 v) => t = BombType.Mega;
        Assert.NotNull(z.LaunchBomb().GetComponent<MegaBomb>());

        Engine.Run(0.35f);
        z.onBombLaunch = (ref BombType t, ref Vector2 v) => t = BombType.None;
        Assert.Null(z.LaunchBomb());
        z.onBombLaunch = (ref BombType t, ref Vector2 v) => v = new Vector2(3, 4);
        // No time passes after the None launch, so a launch cancelled to None must not start the
        // cooldown.
        GameObject bomb = z.LaunchBomb();
        // The body's velocity, read with no step in between, equals the handler's (3, 4) exactly.
        Assert.Equal(new Vector2(3, 4), bomb.GetComponent<Rigidbody2D>().velocity);
        Assert.NotNull(bomb.GetComponent<Bomb>());
    }

    [Fact] // J28
    public void BombHitScoresByDistanceAndAGroundHitCostsACombo() {
        PlayLevel();
        GameObject bomb = Drop();
        Vector3 from = bomb.transform.position;
        House(from + new Vector3(13, -2));
        LandBomb(bomb, from + new Vector3(13, 0));
        // A house 13 ahead and 2 below, hit 13 ahead, scores 150, raises the multiplier to 2 and
        // shows a green +150. The bomb goes inactive and an Explosion appears.
        Assert.Equal(150, Gc.score);
        Assert.Equal(2, Gc.multiplier);
        Text popup = Popups().Single();
        Assert.Equal("+150", popup.text);
        Assert.Equal(Color.green, popup.color);
        Assert.False(bomb.activeSelf);
        Assert.Contains(Object.FindObjectsOfType<AnimatedExplosion>(), e => e.name == "Explosion");

        Gc.multiplier = 3;
        bomb = Drop();
        // A ground hit at y 0.2 with multiplier 3 costs one combo step, down to 2. It shows a
        // reddish - 1X, leaves a terrain decal and adds no score.
        LandBomb(bomb, new Vector3(bomb.transform.position.x, 0.2f, 0));
        Assert.Equal(2, Gc.multiplier);
        Assert.Contains(Popups(), t => t.text == "- 1X" && t.color.g < 0.5f);
        Assert.NotNull(Find<TerrainDecal>());
        Assert.Equal(150, Gc.score);
    }

    [Fact] // J29
    public void BouncyBombBouncesAtAFixedSpeedAndDoublesLaterHits() {
        PlayLevel();
        GameObject bomb = Drop(BombType.Bouncy, 0.5f);
        var body = bomb.GetComponent<Rigidbody2D>();
        Vector3 from = bomb.transform.position;
        bomb.transform.position = new Vector3(from.x, 0.35f, 0);
        body.velocity = new Vector2(5, -20);
        Engine.Step(0.02f);
        Assert.Equal(5f, body.velocity.x, 3);
        // In one 0.02 s step, gravity at scale 1.5 first makes the fall 20.29, then the bounce
        // sends the bomb up at 0.9 × 20.29 ≈ 18.26. x stays 5, and the gravity scale then reads 6.
        Assert.Equal(0.9f * (20f + 9.81f * 1.5f * 0.02f), body.velocity.y, 2);
        Assert.Equal(6f, body.gravityScale);

        var kills = Kills();
        House(from + new Vector3(0, -2.2f));
        LandBomb(bomb, from);
        House(from + new Vector3(0, -2.2f));
        LandBomb(bomb, from);
        // The same bomb bounces through two houses, and both kills are BombBounce. The second
        // carries scoreMultiplier 2, so 100 + 100 × 2 × 2 = 500 makes it worth four times the
        // first.
        Assert.Equal(new[] { DamageType.BombBounce, DamageType.BombBounce }, kills.Select(k => k.type));
        Assert.Equal(2f, kills[1].scoreMultiplier);
        Assert.Equal(100 + 100 * 2 * 2, Gc.score);
        Assert.False(bomb.activeSelf);
    }

    [Fact] // J30
    public void MegaBombRingReachesEachTargetOnce() {
        PlayLevel();
        GameObject bomb = Drop(BombType.Mega);
        var at = new Vector3(bomb.transform.position.x, 0.2f, 0);
        var kills = Kills();
        // The near house has 5 hit points and sits 2 right and 0.5 up from the blast.
        Target near = House(at + new Vector3(2, 0.5f), 5, 10, 0.25f);
        DamageType got = DamageType.None;
        near.OnDamageReceived = d => got = d.type;
        LandBomb(bomb, at);
        Engine.Step(0.1f);
        Engine.Step(0.1f);
        // The ring leaves the house untouched for two 0.1 s steps and takes 3 hit points on the
        // third as Explosion damage. It never strikes the house again in the following second. The
        // house survives, so no kill is recorded.
        Assert.Equal(5, near.hitPoints);
        Engine.Step(0.1f);
        Assert.Equal(2, near.hitPoints);
        Assert.Equal(DamageType.Explosion, got);
        Engine.Run(1);
        Assert.Equal(2, near.hitPoints);
        Assert.Empty(kills);
    }

    [Fact] // J30
    public void AreaExplosionLeavesTheKillingBombDamageAlone() {
        PlayLevel();
        GameObject bomb = Drop();
        Vector3 from = bomb.transform.position;
        Target t = House(from + new Vector3(13, -2));
        var blast = t.gameObject.AddComponent<AreaExplosion>();
        blast.explosionRadius = 5;
        blast.damage = 7;
        blast.propagationSpeed = 10;
        // The first house carries its own AreaExplosion of radius 5 and damage 7, and the second
        // house, with one hit point, sits 4 units below it inside that radius.
        Target other = House(from + new Vector3(13, -6), 1, 10, 0.25f);
        Engine.Step(0.02f);
        var kills = Kills();
        LandBomb(bomb, from + new Vector3(13, 0));
        // The bomb's kill must still read Bomb with strength 1, while the blast's kill reports its
        // own Explosion of strength 7.
        Assert.Equal(DamageType.Bomb, kills[0].type);
        Assert.Equal(1, kills[0].strength);
        Engine.Run(0.5f);
        Assert.True(other.isDead);
        Assert.Equal(DamageType.Explosion, kills[1].type);
        Assert.Equal(7, kills[1].strength);
    }

    [Fact] // J31
    public void ShrapnelBombBurstsIntoFragmentsThatSpareTheCombo() {
        var z = PlayLevel();
        GameObject bomb = Drop(BombType.Shrapnel);
        Gc.multiplier = 3;
        LandBomb(bomb, new Vector3(bomb.transform.position.x, 0.2f, 0));
        Shrapnel[] fragments = Object.FindObjectsOfType<Shrapnel>();
        // The shrapnel bomb's ground hit at multiplier 3 must spawn five fragments of 50 damage,
        // each owned by the zeppelin.
        Assert.Equal(5, fragments.Length);
        Assert.All(fragments, f => {
            Assert.Equal(50, f.bombDamage);
            Assert.Same(z.gameObject, f.Owner);
        });
        Engine.Step(0.02f);
        Assert.Equal(5, Object.FindObjectsOfType<Shrapnel>().Length);
        Engine.Run(5.1f);
        Assert.Empty(Object.FindObjectsOfType<Shrapnel>());
        // The fragments outlive a step and are all gone within 5.1 s. The multiplier ends at 2, so
        // only the bomb's own ground hit cost combo.
        Assert.Equal(2, Gc.multiplier);
    }

    [Fact] // J32
    public void TrailFollowsItsBombFadesAndWarps() {
        var z = PlayLevel();
        GameObject bomb = z.LaunchBomb(0, new Vector2(50, 0));
        LineRenderer line = bomb.GetComponentInChildren<LineRenderer>();
        for (int i = 0; i < 5; i++) Engine.Step(0.02f);
        // Five steps give six points, with the oldest at the highest index.
        Assert.Equal(6, line.positionCount);
        Vector3 oldest = line.GetPosition(5);
        Camera cam = Camera.main;
        ObjectPool.WarpVisible(cam.ViewportToWorldPoint(Vector3.zero), cam.ViewportToWorldPoint(Vector3.one), new Vector3(10, 0, 0));
        Engine.Step(0.02f);
        // WarpVisible moves everything in view 10 units along x. After the next step, the formerly
        // oldest point sits one index further on, shifted by the same 10.
        Assert.Equal(oldest.x + 10, line.GetPosition(6).x, 3);
        bomb.transform.DetachChildren();
        Engine.Run(1.05f);
        // Once detached from its bomb, the trail empties within 1.05 s.
        Assert.Equal(0, line.positionCount);
    }

    [Fact] // J33
    public void AimIconAndTrajectoryShowWhereTheBombFalls() {
        var z = PlayLevel();
        Gc.SetGameState(GameState.Paused);
        Camera cam = Camera.main;
        cam.orthographicSize = 12;
        // The view is 24 units tall, so a camera y of 12 − 60/1080 × 24 ≈ 10.67 puts its bottom
        // edge at −1.33. World y 0 then sits 60/1080 of the view height above the bottom.
        cam.transform.position = new Vector3(0, 12 - 60 / 1080f * 24, -10);
        // Places the zeppelin so that its launch offset lands exactly at y 10.
        z.transform.position = new Vector3(0, 10 - z.bombLaunchOffset.y, 0);
        z.GetComponent<Rigidbody2D>().rotation = 0;
        z.Velocity = new Vector2(2, 0);
        var go = new GameObject("Trajectory");
        go.transform.SetParent(z.transform, false);
        LineRenderer line = go.AddComponent<LineRenderer>();
        var path = go.AddComponent<BombTrajectoryAssist>();
        path.timeStep = 0.1f;
        path.range = 1;
        Engine.Step(0.02f);
        float x = z.transform.position.x;
        RectTransform icon = UICanvas.Instance.aimAssistIcon;
        // The aim icon must be within a pixel of the screen x of the ground point 25.65 ahead.
        Assert.InRange(icon.anchoredPosition.x - cam.WorldToScreenPoint(new Vector3(x + 25.65f, 0, 0)).x, -1f, 1f);
        Assert.Equal(new Vector3(x, 10, 0), line.GetPosition(0));
        // The trajectory advances 4.4 in x per 0.1 s step, which is 44 units per second, and the
        // second point is at y 9.41.
        Assert.Equal(x + 4.4f, line.GetPosition(1).x, 3);
        Assert.Equal(x + 8.8f, line.GetPosition(2).x, 3);
        Assert.Equal(9.41f, line.GetPosition(2).y, 2);
    }

    [Fact] // J34
    public void CrashEndsTheLevelOnceUnlessVetoed() {
        var z = PlayLevel();
        var reasons = new List<DeathReason>();
        // Returning false from onDeath vetoes the death: the crash is reported once, but the
        // zeppelin lives and play goes on.
        z.onDeath = r => { reasons.Add(r); return false; };
        Vector3 p = z.transform.position;
        z.transform.position = new Vector3(p.x, 0.5f, 0);
        Engine.Step(0.02f);
        Assert.Equal(new[] { DeathReason.Crash }, reasons);
        Assert.False(Zeppelin.isDead);
        Assert.Equal(GameState.Playing, Gc.gameState);

        z.onDeath = null;
        z.transform.position = new Vector3(p.x, 8, 0);
        var kills = Kills();
        House(z.transform.position + new Vector3(4, 0));
        Engine.Run(1);
        // With no handler, a house placed 4 ahead at the zeppelin's height must be killed once for
        // 100 within 1 s. The zeppelin also dies and the game ends, leaving gravity scale 0.2.
        Assert.Single(kills);
        Assert.Equal(100, Gc.score);
        Assert.True(Zeppelin.isDead);
        Assert.Equal(GameState.Ended, Gc.gameState);
        Assert.Equal(0.2f, z.GetComponent<Rigidbody2D>().gravityScale);
        z.Die(DeathReason.Shot);
        Engine.Run(4);
        // Dying again as Shot must not add a second game-over screen. After 4 s exactly one exists
        // and the zeppelin is inactive.
        Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "GameOverScreen(Clone)");
        Assert.False(z.gameObject.activeSelf);
    }

    [Fact] // J35
    public void TargetFlashesThenDiesScoresAndTakesItsLinksAlong() {
        PlayLevel();
        var kills = Kills();
        GameObject bomb = Drop();
        Vector3 from = bomb.transform.position;
        Target a = House(from + new Vector3(13, -2), 2);
        Target b = House(from + new Vector3(40, -2), 5);
        a.linkedTargets.Add(b);
        LandBomb(bomb, from + new Vector3(13, 0));
        var look = a.GetComponent<SpriteRenderer>();
        // a has 2 hit points, so the first bomb only flashes it red, for less than 0.15 s, and
        // kills nothing.
        Assert.Equal(Color.red, look.material.color);
        Engine.Run(0.15f);
        Assert.Equal(Color.white, look.material.color);
        Assert.Empty(kills);

        bomb = Drop();
        // The zeppelin has moved on, so the second drop is measured from the bomb's
        // launchPosition.
        from = bomb.GetComponent<Bomb>().launchPosition;
        a.transform.position = from + new Vector3(13, -2);
        LandBomb(bomb, from + new Vector3(13, 0));
        // Two kills follow, Explosion then Bomb, because the link takes b down along with a.
        Assert.Equal(new[] { DamageType.Explosion, DamageType.Bomb }, kills.Select(k => k.type));
        Assert.Equal(150 + 300, Gc.score);
        Assert.Equal(3, Gc.multiplier);
        Engine.Run(2.8f);
        Assert.True(a != null && b != null);
        Engine.Run(0.3f);
        // Both objects still exist at 2.8 s and are gone by 3.1 s.
        Assert.True(a == null && b == null);
    }

    [Fact] // J38
    public void ScorePopupShowsRisesAndGoesBackToThePool() {
        var z = PlayLevel();
        ScorePopup Popup() { return ObjectPool.GetObject(Prefabs.ScoreText, z.transform.position).GetComponent<ScorePopup>(); }
        ScorePopup p = Popup();
        var text = p.GetComponent<Text>();
        var rt = p.GetComponent<RectTransform>();
        float y = rt.anchoredPosition.y;
        p.ShowPopup(150, ScorePopupType.Score, new Damage { owner = z.gameObject });
        // A positive score owned by the zeppelin shows +150 in green.
        Assert.Equal("+150", text.text);
        Assert.Equal(Color.green, text.color);
        Engine.Run(0.5f);
        Assert.True(rt.anchoredPosition.y > y);
        Engine.Run(2.05f);
        // After 2.55 s in all, the popup is back in the pool and inactive.
        Assert.False(p.gameObject.activeSelf);

        Popup().ShowPopup(0, ScorePopupType.Multiplier);
        Assert.Contains(Popups(), t => t.text == "- 1X" && t.color.g < 0.5f);
        Popup().ShowPopup(40, ScorePopupType.Score, new Damage());
        Popup().ShowPopup(-30, ScorePopupType.Score, new Damage { owner = z.gameObject });
        // A popup with no owner is yellow, and a negative amount shows a red minus.
        Assert.Contains(Popups(), t => t.text == "+40" && t.color == Color.yellow);
        Assert.Contains(Popups(), t => t.text == "-30" && t.color.r == 1f && t.color.g < 0.5f);
        Zeppelin.isDead = true;
        ScorePopup late = Popup();
        late.ShowPopup(10, ScorePopupType.Score);
        // With the zeppelin dead, a new popup hides at once. Zeppelin.isDead is static, so setting
        // it here reaches every zeppelin.
        Assert.False(late.gameObject.activeSelf);
    }

    [Fact] // J38
    public void ReusedPopupIsVisibleAgain() {
        var z = PlayLevel();
        var p = ObjectPool.GetObject(Prefabs.ScoreText, z.transform.position).GetComponent<ScorePopup>();
        p.ShowPopup(150, ScorePopupType.Score);
        Engine.Run(2.6f);
        Assert.Same(p, ObjectPool.GetObject(Prefabs.ScoreText, z.transform.position).GetComponent<ScorePopup>());
        p.ShowPopup(150, ScorePopupType.Score);
        // After 2.6 s the pool hands back the same popup, and showing it again must restore full
        // alpha after the earlier fade.
        Assert.Equal(1f, p.GetComponent<Text>().canvasRenderer.GetColor().a);
    }

    [Fact] // J41
    public void BalloonsPopForTheZeppelinAndForBombs() {
        var z = PlayLevel();
        var pops = new List<BalloonPoppedEvent>();
        Events.instance.AddListener<BalloonPoppedEvent>(e => pops.Add(e));
        Balloon touched = LooseBalloon(z.transform.position + new Vector3(2.6f, 0));
        Engine.Run(0.5f);
        Assert.True(pops.Single().poppedByZeppelin);
        // A balloon 2.6 ahead is reached within 0.5 s and popped by the zeppelin. It scores 1000
        // and raises the multiplier to 2 without killing the zeppelin.
        Assert.Equal(1000, Gc.score);
        Assert.Equal(2, Gc.multiplier);
        Assert.False(Zeppelin.isDead);

        GameObject bomb = Drop();
        Balloon bombed = LooseBalloon(bomb.transform.position);
        Engine.Step(0.02f);
        Assert.False(pops[1].poppedByZeppelin);
        // A bomb-popped balloon scores 250 times the current multiplier of 2, and both balloons
        // end up destroyed.
        Assert.Equal(1000 + 250 * 2, Gc.score);
        Assert.True(touched == null && bombed == null);
    }
}
