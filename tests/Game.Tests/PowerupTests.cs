/*
 * Runs power-ups inside a live level and checks what they change: the zeppelin's bomb type,
 * accelerations, scale and death handling, the time scale, and the UI panels and gauges. Prefab
 * builds a holder with a balloon body and a power-up body joined by a hinge. Place instantiates it
 * and returns the power-up component. Activate also marks the id as used in settings first, then
 * places it above the zeppelin and starts it directly, skipping pickup. Each test then advances
 * the engine by fixed amounts and asserts on the shared static game state (Gc, Zeppelin,
 * UICanvas).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Build;

public class PowerupTests : GameTest {
    /// <summary>A power-up as a level holds it: under a holder, beside the balloon it hangs from.</summary>
    static GameObject Prefab<T>(string id, Action<T> set = null) where T : Powerup {
        return Engine.Prefab("Powerup." + id, g => {
            var balloon = Obj("Balloon", g.transform, 0, 3);
            Add<Balloon>(balloon, b => {
                b.basePointValue = 25;
                b.scoreTextPrefab = Prefabs.ScoreText;
                b.balloonExplosion = Prefabs.SmallExplosion;
            });
            Body(balloon, true);
            Box(balloon, 1, 1, true);
            var p = Obj("Powerup", g.transform);
            Layer(p, "Default", "powerup");
            Looks(p, "Powerup." + id);
            Obj("Rope", p.transform);
            Box(p, 1, 1);
            Body(p, true);
            // The hinge is what keeps the power-up hanging from the balloon; the second test
            // checks that a bomb blast removes this joint.
            p.AddComponent<HingeJoint2D>().connectedBody = balloon.GetComponent<Rigidbody2D>();
            // The caller's set callback runs last, so it can override the id, the 2-second
            // duration or the empty sound list given here.
            Add<T>(p, u => {
                u.powerupId = id;
                // Tests rely on this 2-second duration: their runs of 2.1 seconds are just long
                // enough for a power-up to have ended.
                u.duration = 2;
                u.pickupSounds = new AudioClip[0];
                if (set != null) set(u);
            });
        });
    }

    GameObject megaPrefab;
    /// <summary>
    /// Built once per test instance and cached, so the unlocked entry, the generator's exclude list
    /// and Place all refer to the very same prefab object.
    /// </summary>
    GameObject MegaPrefab { get { return megaPrefab ?? (megaPrefab = Prefab<MegaBombPowerup>("mega", m => m.explosionAnim = Prefabs.Explosion)); } }

    /// <summary>A power-up already used once, so it starts without its help dialog.</summary>
    static T Activate<T>(string id, Action<T> set = null) where T : Powerup {
        // PowerupUsed records the id; the banana test shows it returns false on the first call and
        // true afterwards.
        Gc.settings.PowerupUsed(id);
        // The power-up is placed 20 units above the zeppelin and then activated by a direct call
        // rather than by touching it.
        T p = Place<T>(Prefab(id, set), Zeppelin.transform.position + new Vector3(0, 20, 0));
        p.Activate();
        return p;
    }

    static T Place<T>(GameObject prefab, Vector2 at) where T : Powerup {
        GameObject holder = null;
        // Instantiation runs inside Engine.Build, and one Step follows so the new holder has run a
        // frame before it is searched.
        Engine.Build(() => holder = (GameObject)UnityEngine.Object.Instantiate(prefab, at, Quaternion.identity));
        Engine.Step();
        // The power-up sits on the "Powerup" child, not on the holder, hence the search in
        // children.
        return holder.GetComponentInChildren<T>();
    }

    [Fact] // J45
    public void PowerupSpawnsAndPickingItUpRunsItsTimer() {
        // Mega is unlocked in the save but never marked used, so this pickup is the one that shows
        // the help dialog.
        WriteSave(s => s.unlockedPowerups.Add("mega"));
        PlayLevel();
        Gc.settings.UnlockedPowerups.Single().prefab = MegaPrefab;
        // Instances that already exist are recorded so that Except below finds only the one the
        // generator spawns.
        MegaBombPowerup[] before = UnityEngine.Object.FindObjectsOfType<MegaBombPowerup>();
        float x = Zeppelin.transform.position.x + 8;
        // Both areas have chance 1, but mega is the only unlocked power-up and the second area
        // excludes it. So only one power-up can appear. Rect(x, 8, 10, 0) has width 10 and height
        // 0, so the spawn x lies in [x, x + 10], which is checked next.
        Built<PowerupGenerator>(g => g.areas = new List<PowerupArea> {
            new PowerupArea { rect = new Rect(x, 8, 10, 0), chanceOfPowerup = 1 },
            new PowerupArea { rect = new Rect(x, 8, 10, 0), chanceOfPowerup = 1, excludePowerups = new List<GameObject> { MegaPrefab } } });
        var p = UnityEngine.Object.FindObjectsOfType<MegaBombPowerup>().Except(before).Single();
        Assert.InRange(p.transform.position.x, x, x + 10);
        // The spawn is only 8 units ahead of the zeppelin, so the pickup is expected within 5
        // seconds.
        Assert.True(Engine.RunUntil(() => Zeppelin.activePowerup == p, 5));
        Engine.Run(0.3f);
        // The help dialog freezes time until OK is pressed.
        Assert.Equal(0f, Time.timeScale);
        var help = Find<PowerupHelpDialog>();
        Assert.Equal("You got <color=#e19c14>Mega Bomb</color>!", TextAt(help, "Panel/PickupText"));
        Click(help, "Panel/OkButton");
        // The runs after the OK click add up to 0.35 + 0.7 + 1.05 = 2.1 seconds. The gauge reads
        // about half partway through, and the power-up has ended by the last check.
        Engine.Run(0.35f);
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(Find<PowerupHelpDialog>());
        Assert.True(UICanvas.Instance.powerupPanel.activeSelf);
        Engine.Run(0.7f);
        Assert.Equal(0.5f, UICanvas.Instance.powerupDurationGauge.fillAmount, 1);
        Engine.Run(1.05f);
        Assert.Null(Zeppelin.activePowerup);
        Assert.False(UICanvas.Instance.powerupPanel.activeSelf);
    }

    [Fact] // J45
    public void BombKnocksThePowerupOffItsBalloonAndASecondPickupEndsTheFirst() {
        PlayLevel();
        // The power-up is placed 10 units right of and 10 units above the zeppelin, out of its
        // way, so only the bomb acts on it.
        var p = Place<MegaBombPowerup>(MegaPrefab, Zeppelin.transform.position + new Vector3(10, 10, 0));
        Engine.Build(() => ObjectPool.GetObject(Prefabs.NormalBomb, p.transform.position));
        Engine.Run(0.05f);
        // 0.05 seconds after a bomb appears at its position, the power-up's hinge is gone, so it
        // no longer hangs from the balloon.
        Assert.Null(p.GetComponent<HingeJoint2D>());
        Activate<MegaBombPowerup>("mega", m => m.explosionAnim = Prefabs.Explosion);
        Engine.Step();
        // A second pickup while mega is active replaces it; the active power-up and bomb type both
        // become shrapnel.
        var shrapnel = Activate<ShrapnelBombPowerup>("shrapnel");
        Engine.Step();
        Assert.Equal(shrapnel, Zeppelin.activePowerup);
        Assert.Equal(BombType.Shrapnel, Zeppelin.ActiveBombType);
        Assert.True(UICanvas.Instance.powerupPanel.activeSelf);
        Engine.Run(2.1f);
        // After the second power-up's 2 seconds the bomb is Normal again, not the first power-up's
        // Mega.
        Assert.Equal(BombType.Normal, Zeppelin.ActiveBombType);
    }

    [Fact] // J46
    public void BananasUnlockPowerupsOneAtATimeInDataOrder() {
        WriteSave(null, "TTTFF");
        var settings = new SettingsHandler();
        settings.Load();
        // The argument is a banana count. With 12, each call hands out the next power-up in data
        // order, and the fourth call returns null.
        Assert.Equal("mega", settings.UnlockPowerup(12).id);
        Assert.Equal("shrapnel", settings.UnlockPowerup(12).id);
        Assert.Equal("shield", settings.UnlockPowerup(12).id);
        Assert.Null(settings.UnlockPowerup(12));
        Assert.Equal(15, settings.BananasToNextPowerup());
        Assert.False(settings.PowerupUsed("mega"));
        Assert.True(settings.PowerupUsed("mega"));
        var reloaded = new SettingsHandler();
        reloaded.Load();
        // A fresh handler loading the same save sees the unlocked list and the used mark kept by
        // the calls above.
        Assert.Equal(new[] { "mega", "shrapnel", "shield" }, reloaded.UnlockedPowerups.Select(d => d.id));
        Assert.True(reloaded.PowerupUsed("mega"));
        // L1 gets all bananas, and L2 to L8 get a score and all bananas, so eight levels of five
        // give 40 bananas in all. At that point BananasToNextPowerup reports -1.
        reloaded.SetLevelBananas("L1", new[] { true, true, true, true, true });
        for (int i = 2; i <= 8; i++) {
            reloaded.SetLevelScore("L" + i, 1);
            reloaded.SetLevelBananas("L" + i, new[] { true, true, true, true, true });
        }
        Assert.Equal(-1, reloaded.BananasToNextPowerup());
    }

    [Fact] // J49
    public void MegaAndShrapnelSwapTheBombForTheirDuration() {
        PlayLevel();
        Activate<MegaBombPowerup>("mega", m => m.explosionAnim = Prefabs.Explosion);
        // Mega replaces the bomb as soon as it is activated and hands back Normal once its 2
        // seconds are up.
        Assert.Equal(BombType.Mega, Zeppelin.ActiveBombType);
        Engine.Run(2.1f);
        Assert.Equal(BombType.Normal, Zeppelin.ActiveBombType);
        // Bouncy is selected before shrapnel starts, and shrapnel's end restores Bouncy, not
        // Normal. This shows the bomb chosen before the power-up is what comes back.
        Zeppelin.SelectBomb(BombType.Bouncy);
        Activate<ShrapnelBombPowerup>("shrapnel");
        Assert.Equal(BombType.Shrapnel, Zeppelin.ActiveBombType);
        // Holding the fire button through the run makes the zeppelin drop bombs, so an active
        // shrapnel bomb is found afterwards.
        InControl.InputManager.ActiveDevice.Action1.SetPressed(true);
        Engine.Run(2.1f);
        Assert.Equal(BombType.Bouncy, Zeppelin.ActiveBombType);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<ShrapnelBomb>(), b => b.gameObject.activeSelf);
    }

    /// <summary>Level 1 with nothing on the layers the shield strikes near the zeppelin, as its range and a little more.</summary>
    void LevelClearedAround() {
        PlayLevel();
        // The 40-unit radius covers the shield's 30-unit maxLightningRange set in Shield. Destroy
        // only takes effect at the end of a frame, so a Step follows.
        foreach (Collider2D c in Physics2D.OverlapCircleAll(Zeppelin.transform.position, 40, LayerMask.GetMask("Target", "Enemy", "Mine"))) UnityEngine.Object.Destroy(c.gameObject);
        Engine.Step();
    }

    LightningShieldPowerup Shield(float chargeSpeed) {
        // A directional light and the bolt and glow prefabs are built here because the shield's
        // settings below refer to them.
        Engine.Build(() => Add<Light>(Obj("Directional light")));
        var bolt = Engine.Prefab("Lightning", g => {
            g.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            g.AddComponent<Lightning>();
        });
        var glow = Engine.Prefab("LightningShield", g => Looks(g, "Shield", 4, 3));
        return Activate<LightningShieldPowerup>("shield", l => {
            l.baseChargeSpeed = chargeSpeed;
            l.shotChargeBonus = 1;
            l.shotTimeDecrease = 2;
            l.maxLightningRange = 30;
            l.lightningPrefab = bolt;
            l.lightningShieldPrefab = glow;
            l.lightningSounds = new[] { Sound("Zap") };
            l.shieldSound = Sound("Hum", 2);
        });
    }

    [Fact] // J50
    public void LightningShieldStrikesATargetInViewAndShrugsOffLightningAndShots() {
        LevelClearedAround();
        Vector3 z = Zeppelin.transform.position;
        Target house = House(new Vector3(z.x + 6, 2));
        Shield(2);
        // At charge speed 2, four 0.1-second steps leave the house standing and the fifth strikes
        // it.
        for (int i = 0; i < 4; i++) Engine.Step(0.1f);
        Assert.False(house.IsDead);
        Engine.Step(0.1f);
        Assert.True(house.IsDead);
        Assert.True(Gc.score > 0);
        // While the shield is up, a lightning death and a shot both leave the zeppelin alive.
        Zeppelin.Die(DeathReason.Lightning);
        var shot = Obj("Shot");
        shot.tag = "shot";
        Zeppelin.OnShotCollision(shot);
        Assert.False(Zeppelin.isDead);
        // The shot has ended the shield within 0.1 seconds, and the next lightning death is no
        // longer blocked.
        Engine.Run(0.1f);
        Assert.Null(Zeppelin.activePowerup);
        Zeppelin.Die(DeathReason.Lightning);
        Assert.True(Zeppelin.isDead);
    }

    [Fact] // J50
    public void LightningBoltIsTurnedTowardATargetOnEitherSide() {
        LevelClearedAround();
        Vector3 z = Zeppelin.transform.position;
        Target left = House(new Vector3(z.x - 8, 2)), right = null;
        // Charge speed 20 lets a strike happen within a single 0.1-second step.
        var shield = Shield(20);
        Engine.Step(0.1f);
        Assert.True(left.IsDead);
        Transform bolt = Find<Lightning>().transform;
        // The bolt's local down axis must point at the house to within 1 degree.
        Assert.InRange(Vector3.Angle(bolt.rotation * Vector3.down, left.transform.position - Zeppelin.transform.position), 0, 1);
        // The bolt found after the first strike is kept, so the second check expects that same
        // object to be turned toward the new house on the right.
        right = House(new Vector3(Zeppelin.transform.position.x + 8, 2));
        Engine.Step(0.1f);
        Assert.True(right.IsDead);
        Assert.InRange(Vector3.Angle(bolt.rotation * Vector3.down, right.transform.position - Zeppelin.transform.position), 0, 1);
    }

    [Fact] // J51
    public void RamHeadKeepsTheZeppelinGoingThroughCrashesAndMines() {
        PlayLevel();
        Activate<RamHeadPowerup>("ramhead", r => {
            r.ramHeadAttachment = Engine.Prefab("RamHead", g => Looks(g, "RamHead"));
            r.pickupSound = Sound("Baa");
        });
        var look = Zeppelin.GetComponent<SpriteRenderer>();
        // The zeppelin is tinted red while the ram head is on and returns to white once it is
        // lost.
        Assert.Equal(Color.red, look.color);
        Zeppelin.Velocity = new Vector2(5, 0);
        Engine.Step();
        Vector2 before = Zeppelin.Velocity;
        // The velocity is changed just before the crash. After the terrain collision it is back to
        // the value it had after the last step, so the crash does not slow the zeppelin.
        Zeppelin.Velocity = new Vector2(-1, 3);
        Zeppelin.OnTerrainCollision(GameObject.Find("Terrain"));
        Assert.Equal(before, Zeppelin.Velocity);
        // Mines are ignored while the ram head is on, but a shot still kills.
        Zeppelin.Die(DeathReason.Mine);
        Assert.False(Zeppelin.isDead);
        Zeppelin.Die(DeathReason.Shot);
        Assert.True(Zeppelin.isDead);
        Assert.Equal(Color.white, look.color);
    }

    [Fact] // J52
    public void ShrinkerShrinksAndSpeedsUpTheZeppelinUntilItRunsOut() {
        PlayLevel();
        Activate<ShrinkerPowerup>("shrinker", p => p.pickupSound = Sound("Shrink"));
        // These are 1.5 times the base values 5, 8 and 5 asserted after the power-up ends.
        Assert.Equal(new[] { 7.5f, 12f, 7.5f }, new[] { Zeppelin.horizontalAcceleration, Zeppelin.upwardAcceleration, Zeppelin.downwardAcceleration });
        Engine.Run(1.1f);
        Assert.Equal(0.3f, Zeppelin.transform.localScale.x, 3);
        Engine.Run(1.1f);
        Assert.Null(Zeppelin.activePowerup);
        // Once the power-up has ended, a further 1.1 seconds is allowed before the base
        // accelerations and full scale are expected back.
        Engine.Run(1.1f);
        Assert.Equal(new[] { 5f, 8f, 5f }, new[] { Zeppelin.horizontalAcceleration, Zeppelin.upwardAcceleration, Zeppelin.downwardAcceleration });
        Assert.Equal(Vector3.one, Zeppelin.transform.localScale);
    }

    [Fact] // J52
    public void ASecondShrinkerEndsWithTheZeppelinsOwnAccelerations() {
        PlayLevel();
        Activate<ShrinkerPowerup>("shrinker", p => p.pickupSound = Sound("Shrink"));
        Engine.Run(0.5f);
        // The second shrinker starts 0.5 seconds in, while the first is still active and the
        // accelerations are already 7.5, 12 and 7.5.
        var second = Activate<ShrinkerPowerup>("shrinker", p => p.pickupSound = Sound("Shrink"));
        Engine.Run(1.1f);
        Assert.Equal(second, Zeppelin.activePowerup);
        Assert.Equal(new[] { 7.5f, 12f, 7.5f }, new[] { Zeppelin.horizontalAcceleration, Zeppelin.upwardAcceleration, Zeppelin.downwardAcceleration });
        Engine.Run(2.2f);
        Assert.Null(Zeppelin.activePowerup);
        // It ends at 5, 8 and 5. Had the second shrinker taken the boosted values as the
        // zeppelin's own, it would have ended at 7.5, 12 and 7.5.
        Assert.Equal(new[] { 5f, 8f, 5f }, new[] { Zeppelin.horizontalAcceleration, Zeppelin.upwardAcceleration, Zeppelin.downwardAcceleration });
    }

    /// <summary>
    /// Turns a world point into a screen point, so the touch calls below can tap world positions.
    /// </summary>
    static Vector2 Screen(float x, float y) { return Camera.main.WorldToScreenPoint(new Vector3(x, y, 0)); }

    [Fact] // J53
    public void GuidedMissileFliesTheDrawnPathIntoATarget() {
        PlayLevel();
        float x = Zeppelin.transform.position.x;
        Target house = House(new Vector3(x + 15, 2));
        var missile = Engine.Prefab("Missile", g => {
            Looks(g, "Missile");
            Body(g, true);
            Box(g, 1, 0.3f, true);
            Add<GuidedMissile>(g, m => m.explosion = Prefabs.Explosion);
        });
        Activate<GuidedMissilePowerup>("missile", p => {
            p.pathRendererPrefab = Engine.Prefab("Path", g => g.AddComponent<LineRenderer>());
            p.missilePrefab = missile;
            p.tickSound = Sound("Tick");
            p.whooshSound = Sound("Whoosh");
            p.activationSound = Sound("Croak");
        });
        // While a path is being drawn, both the bomb button and the touch controls are off.
        Assert.False(UICanvas.Instance.bombButton.activeSelf || InControl.TouchManager.ControlsEnabled);
        Engine.Run(1.05f);
        // After about a second the game runs at 0.05 speed for drawing.
        Assert.Equal(0.05f, Time.timeScale, 3);
        // The drag runs from (x + 5, 6) to the house at (x + 15, 2), giving a two-point path
        // ending at the house's x.
        InControl.TouchManager.BeginTouch(0, Screen(x + 5, 6));
        Engine.Step();
        InControl.TouchManager.MoveTouch(0, Screen(x + 15, 2));
        Engine.Step();
        var path = Find<LineRenderer>();
        Assert.Equal(2, path.positionCount);
        Assert.Equal(x + 15, path.GetPosition(1).x, 1);
        InControl.TouchManager.EndTouch(0);
        Engine.Run(0.05f);
        var flying = Find<GuidedMissile>();
        // On release the path is removed and the missile starts at the left edge of the camera
        // view, at height 11.
        Assert.Equal(Camera.main.ViewportToWorldPoint(Vector3.zero).x, flying.transform.position.x, 1);
        Assert.Equal(11f, flying.transform.position.y, 1);
        Assert.Null(Find<LineRenderer>());
        Assert.True(Engine.RunUntil(() => house.IsDead, 5));
        Assert.True(Gc.score > 0);
        Assert.Null(Find<GuidedMissile>());
        Engine.Run(1f);
        Assert.Equal(1f, Time.timeScale);
        // After the hit and one more second, normal speed, the bomb button, the touch controls and
        // the Normal bomb are all back.
        Assert.True(UICanvas.Instance.bombButton.activeSelf && InControl.TouchManager.ControlsEnabled);
        Assert.Equal(BombType.Normal, Zeppelin.ActiveBombType);
    }

    [Fact] // J54
    public void MojoShroomThrowsABombAtEachTappedSpot() {
        PlayLevel();
        Zeppelin.SelectBomb(BombType.Bouncy);
        Activate<MojoShroomPowerup>("mojo", p => {
            p.targetIndicatorPrefab = Engine.Prefab("Indicator", g => Looks(g, "Crosshair"));
            p.tickSound = Sound("Tick");
            p.whooshSound = Sound("Whoosh");
        });
        Engine.Run(1.05f);
        Vector2 spot = new Vector2(Zeppelin.transform.position.x + 5, 2);
        InControl.TouchManager.BeginTouch(0, Screen(spot.x, spot.y));
        Engine.Step();
        InControl.TouchManager.EndTouch(0);
        // The exact-type check keeps subclasses such as BouncyBomb out, so only a plain bomb
        // thrown by the power-up counts.
        Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<Bomb>().Any(b => b.GetType() == typeof(Bomb) && b.gameObject.activeSelf), 4));
        Bomb bomb = UnityEngine.Object.FindObjectsOfType<Bomb>().First(b => b.GetType() == typeof(Bomb) && b.gameObject.activeSelf);
        Engine.Run(1f);
        // One second after appearing, the bomb has landed within 0.5 units of the tapped spot.
        Assert.InRange(Vector2.Distance(bomb.transform.position, spot), 0, 0.5f);
        // Throwing at taps leaves the selected bomb and minTimeBetweenBombs as they were.
        Assert.Equal(BombType.Bouncy, Zeppelin.ActiveBombType);
        Assert.Equal(0.3f, Zeppelin.minTimeBetweenBombs);
    }

    [Fact] // J54
    public void MojoShroomTakesNoMoreTapsThanItsTargets() {
        PlayLevel();
        Activate<MojoShroomPowerup>("mojo", p => {
            p.maxTargets = 2;
            p.targetIndicatorPrefab = Engine.Prefab("Indicator", g => Looks(g, "Crosshair"));
            p.tickSound = Sound("Tick");
            p.whooshSound = Sound("Whoosh");
        });
        Engine.Run(1.05f);
        // Three touches arrive in the same frame while maxTargets is 2; the extra tap must raise
        // no exception.
        for (int i = 0; i < 3; i++) InControl.TouchManager.BeginTouch(i, Screen(Zeppelin.transform.position.x + 5 + i, 2));
        Engine.Step();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact] // J27
    public void BombButtonFiresOnPressOrChargesTheBouncyBomb() {
        PlayLevel();
        var button = UICanvas.Instance.bombButton;
        Assert.Equal(new Vector2(1728, 162), ((RectTransform)button.transform).anchoredPosition);
        var a = InControl.InputManager.ActiveDevice.Action1;
        Zeppelin.SelectBomb(BombType.Bouncy);
        a.SetPressed(true);
        Engine.Step();
        // The button is held for one plain step plus nine steps of 0.0625 seconds (0.5625 s). On
        // release this gives a bounceSpeed of 0.5, with the gauge needle at 37.5 degrees.
        for (int i = 0; i < 9; i++) Engine.Step(0.0625f);
        a.SetPressed(false);
        Engine.Step(0.0625f);
        BouncyBomb bouncy = UnityEngine.Object.FindObjectsOfType<BouncyBomb>().Single(b => b.gameObject.activeSelf);
        Assert.Equal(0.5f, bouncy.bounceSpeed, 3);
        Assert.Equal(37.5f, button.transform.Find("BouncingBombGauge/Needle").eulerAngles.z, 1);
        Engine.Run(0.5f);
        Zeppelin.SelectBomb(BombType.Mega);
        a.SetPressed(true);
        Engine.Step();
        // For a non-bouncy bomb, the press alone drops exactly one bomb within a step.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<MegaBomb>(), b => b.gameObject.activeSelf);
    }

    [Fact] // J27
    public void GaugeStaysOnAQuickSwitchBackToTheBouncyBomb() {
        PlayLevel();
        GameObject gauge = UICanvas.Instance.bombButton.transform.Find("BouncingBombGauge").gameObject;
        Zeppelin.SelectBomb(BombType.Bouncy);
        Engine.Run(0.5f);
        Zeppelin.SelectBomb(BombType.Normal);
        // Switching back to Bouncy after only 0.1 seconds on Normal must still leave the gauge
        // shown.
        Engine.Run(0.1f);
        Zeppelin.SelectBomb(BombType.Bouncy);
        Engine.Run(0.5f);
        Assert.True(gauge.activeSelf);
    }

    [Fact] // J48
    public void DebriefingAnnouncesTheUnlockedPowerupUntilOk() {
        PlayLevel();
        // The save is not prepared first, so finishing the level unlocks the first power-up, mega.
        CrossTheLine();
        Assert.True(Engine.RunUntil(() => GameObject.Find("PowerupUnlockDialog") != null, 5));
        Transform panel = GameObject.Find("UnlockPanel").transform;
        Assert.Equal("New power-up: <color=#e19c14>Mega Bomb</color>!", TextAt(panel, "Description"));
        Assert.Equal("Next power-up at 5 bananas", TextAt(panel, "NextUnlockText"));
        // The panel starts off screen at x 1920 and slides to 0 within 0.35 seconds.
        Assert.Equal(1920f, ((RectTransform)panel).anchoredPosition.x, 0);
        Engine.Run(0.35f);
        Assert.Equal(0f, ((RectTransform)panel).anchoredPosition.x, 0);
        // The unlock is already in the save before the player presses OK.
        Assert.Equal(new[] { "mega" }, Gc.settings.SavedGame.save.unlockedPowerups);
        Click(panel, "OkButton");
        Engine.Run(0.35f);
        Assert.Null(GameObject.Find("PowerupUnlockDialog"));
    }
}
