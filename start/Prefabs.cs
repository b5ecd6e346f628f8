// The prefabs the scenes, the code and the data files name, standing in for the engine's asset files:
// each is made once, outside the scene (Engine.Prefab), and handed to Resources under its name where
// the data or the code loads it by name.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Build;

/// <summary>
/// Every public prefab getter goes through Once, so reading one twice returns the same object after
/// the first build, and one builder reading another (a zeppelin reading NormalBomb, which reads
/// Explosion and ScoreText) builds the whole chain it names on first use.
/// </summary>
static class Prefabs {
    /// <summary>
    /// The cache keyed by prefab name; names must stay unique across all builders, since a second
    /// builder under a taken name would never run and would get the first one's object.
    /// </summary>
    static readonly Dictionary<string, GameObject> made = new Dictionary<string, GameObject>();

    static GameObject Once(string name, System.Action<GameObject> build) {
        GameObject p;
        // The build runs at most once per name: on a miss Engine.Prefab makes the object and the
        // result is stored, on a hit the stored object comes back and the build action passed in
        // is ignored.
        if (!made.TryGetValue(name, out p)) made[name] = p = Engine.Prefab(name, build);
        return p;
    }

    /// <summary>Hands the prefabs that the data files and the code name to Resources.</summary>
    public static void Register() {
        // The resource names match Zeppelin's own Once keys, so Resources and
        // Prefabs.Zeppelin("classic") in Scenes.Stage hand out the same object.
        foreach (string skin in new[] { "classic", "obj", "blimp", "bruiser", "red", "night" }) Engine.AddResource("Zeppelin." + skin, Zeppelin(skin));
        // A kinematic body with an empty mesh filter and renderer; no collider and no art are
        // added here.
        Engine.AddResource("BuildingPiece", Once("BuildingPiece", g => {
            g.AddComponent<MeshFilter>();
            g.AddComponent<MeshRenderer>();
            Body(g, true);
        }));
        Engine.AddResource("BuildingExplosionDebris", Particles("BuildingExplosionDebris"));
        Engine.AddResource("RubbleEffect", Particles("RubbleEffect"));
        // Powerup<T> both builds and registers; the mega power-up reuses the shared Explosion
        // flipbook as its explosion animation.
        Powerup<MegaBombPowerup>("Mega", "mega", p => p.explosionAnim = Explosion);
        Powerup<ShrapnelBombPowerup>("Shrapnel", "shrapnel");
        Powerup<LightningShieldPowerup>("Shield", "shield", p => {
            // The chained assignment sets both baseChargeSpeed and shotTimeDecrease to 1.
            p.baseChargeSpeed = p.shotTimeDecrease = 1f;
            p.shotChargeBonus = 0.5f;
            p.maxLightningRange = 20f;
            p.lightningPrefab = Lightning;
            // A 4 by 2 unit shield, which Art turns into a 400 by 200 pixel texture at 100 pixels
            // a unit.
            p.lightningShieldPrefab = Once("LightningShield", g => Looks(g, "LightningShield", 4, 2));
        });
        Powerup<RamHeadPowerup>("RamHead", "ramhead", p => p.ramHeadAttachment = Once("RamHeadAttachment", g => Looks(g, "RamHead")));
        Powerup<ShrinkerPowerup>("Shrinker", "shrinker");
        Powerup<GuidedMissilePowerup>("Missile", "missile", p => {
            // This runs inside Powerup's setter after the defaults, so this 5 seconds replaces the
            // 10 set there.
            p.duration = 5f;
            p.pathRendererPrefab = Once("MissilePath", g => g.AddComponent<LineRenderer>());
            // Solid with trigger true and the default kinematic true: the missile overlaps what it
            // meets instead of being pushed by physics.
            p.missilePrefab = Once("GuidedMissile", g => Add<GuidedMissile>(Solid(g, "Default", null, 1, 0.4f, true), m => m.explosion = Explosion));
        });
        Powerup<MojoShroomPowerup>("Mojo", "mojo", p => {
            p.duration = 5f;
            p.maxTargets = 5;
            p.targetIndicatorPrefab = Once("TargetIndicator", g => Looks(g, "TargetIndicator"));
        });
    }

    /// <summary>
    /// The RectTransform goes on first so the object is a UI element before Text and ScorePopup are
    /// added.
    /// </summary>
    public static GameObject ScoreText => Once("ScoreText", g => { g.AddComponent<RectTransform>(); g.AddComponent<Text>(); g.AddComponent<ScorePopup>(); });

    /// <summary>
    /// Keyed only by name, so the rubble argument matters only on the first call for that name;
    /// later calls return the cached flipbook whatever is passed.
    /// </summary>
    static GameObject Flipbook(string name, GameObject rubble) {
        return Once(name, g => {
            Looks(g, name);
            Add<SpriteAnimator>(g, a => a.startImmediately = false);
            // Index 0 is the single list in the SpritePool that Scenes.Background fills with four
            // 2 by 2 explosion frames.
            Add<AnimatedExplosion>(g, e => { e.particleEffectPrefab = rubble; e.spritePoolIndices = new[] { 0 }; });
        });
    }

    /// <summary>
    /// The ParticleSystem sits on the same object as the blank sprite renderer.
    /// </summary>
    static GameObject Particles(string name) { return Once(name, g => Looks(g, name).gameObject.AddComponent<ParticleSystem>()); }

    /// <summary>
    /// Each read first looks up or builds "Rubble", then returns the cached flipbook, so the rubble
    /// prefab is made before the explosion that names it.
    /// </summary>
    public static GameObject Explosion => Flipbook("Explosion", Particles("Rubble"));
    public static GameObject SmallExplosion => Flipbook("SmallExplosion", null);
    public static GameObject Smoke => Particles("Smoke");

    public static GameObject Trail => Once("BombTrail", g => {
        g.AddComponent<LineRenderer>();
        Add<BombTrail>(g, t => { t.fadeTime = 1f; t.minVertexDistance = 0.5f; });
    });

    /// <summary>
    /// A 128 by 64 texture and a material with the default sprite shader are what TerrainDecal is
    /// given to draw with.
    /// </summary>
    public static GameObject Decal => Once("TerrainDecal", g => {
        Add<TerrainDecal>(g, d => {   // it adds its own mesh filter and renderer
            d.decalTexture = new Texture2D(128, 64);
            d.decalMaterial = new Material(Shader.Find("Sprites/Default"));
        });
    });

    /// <summary>
    /// Every bomb is a non-kinematic trigger box of 0.5 by 0.5 with gravity scale 1.5, so it falls
    /// faster than a default body and reports hits without bouncing off.
    /// </summary>
    static void BombParts(GameObject g, Bomb b, int damage) {
        Solid(g, "Bomb", "bomb", 0.5f, 0.5f, true, false, 1.5f);
        Physics2D.IgnoreLayerCollision(g.layer, g.layer);   // bombs and their shrapnel pass through each other
        Physics2D.IgnoreLayerCollision(g.layer, LayerMask.NameToLayer("Level"));   // and the lines only the zeppelin meets
        // The damage is the only thing that differs between bomb types here: 1 for normal, bouncy
        // and shrapnel, 3 for mega.
        b.bombDamage = damage;
        b.Trail = Trail;
        b.explosion = Explosion;
        b.terrainDecal = Decal;
        b.scoreTextPrefab = ScoreText;
        // Each Sound is a silent mono clip at 44100 Hz; with the default 1 second it holds 44100
        // samples.
        b.launchSound = Sound("BombLaunch");
        b.defaultTargetHitSound = Sound("TargetHit");
        b.terrainHitSound = Sound("TerrainHit");
    }

    /// <summary>
    /// The Bomb component is added before BombParts because BombParts fills that component's
    /// fields.
    /// </summary>
    public static GameObject NormalBomb => Once("Bomb", g => BombParts(g, g.AddComponent<Bomb>(), 1));

    public static GameObject BouncyBomb => Once("BouncyBomb", g => { var b = g.AddComponent<BouncyBomb>(); BombParts(g, b, 1); b.bounceEffect = SmallExplosion; });

    public static GameObject MegaBomb => Once("MegaBomb", g => {
        var b = g.AddComponent<MegaBomb>();
        BombParts(g, b, 3);
        b.explosionRadius = 5f;
        b.propagationSpeed = 10f;
    });

    /// <summary>
    /// A shrapnel piece gets the same bomb parts, so it shares the Bomb layer and passes through
    /// other bombs and their shrapnel.
    /// </summary>
    public static GameObject ShrapnelPiece => Once("Shrapnel", g => BombParts(g, g.AddComponent<Shrapnel>(), 1));

    public static GameObject ShrapnelBomb => Once("ShrapnelBomb", g => {
        var b = g.AddComponent<ShrapnelBomb>();
        BombParts(g, b, 1);
        // Set before the sprite array, whose length is taken from it: 5 pieces get sprites
        // "ShrapnelPiece0" to "ShrapnelPiece4".
        b.maxShrapnels = 5;
        b.shrapnelType = ShrapnelPiece;
        b.shrapnelSprites = new Sprite[b.maxShrapnels];
        for (int i = 0; i < b.maxShrapnels; i++) b.shrapnelSprites[i] = Art("ShrapnelPiece" + i);
        // Chained assignments: minr and minu are both 2, maxr and maxu both 6.
        b.minr = b.minu = 2f;
        b.maxr = b.maxu = 6f;
    });

    /// <summary>A zeppelin of a skin: the player's ship, tagged Player.</summary>
    public static GameObject Zeppelin(string skin) {
        return Once("Zeppelin." + skin, g => {
            // A 3 by 1.5 solid box, not a trigger, on a dynamic body with gravity scale 0, so it
            // collides but does not fall on its own.
            Solid(g, "Default", "Player", 3, 1.5f, false, false, 0);
            // Replaces the sprite Solid made (named after the object) with the skin's art at the
            // same 3 by 1.5 size.
            g.GetComponent<SpriteRenderer>().sprite = Art("Skin." + skin, 3, 1.5f);   // the skin's art, as the skin list names it
            Add<SoundSource>(g, s => { s.audioClip = Sound("Propeller", 2f); s.loop = true; });
            // Obj sets world positions after parenting, so these offsets equal positions relative
            // to the zeppelin only while it sits at the origin as it is built.
            Add<ParticleSystem>(Obj("SmokeTrail", g.transform, -1.5f, 0f));
            Looks(Obj("ZeppelinWheel", g.transform, -1f, -0.9f), "Wheel", 0.3f, 0.3f);
            Looks(Obj("ZeppelinWheel", g.transform, 1f, -0.9f), "Wheel", 0.3f, 0.3f);
            Add<Zeppelin>(g, z => {
                z.minSpeed = 2f;
                z.maxSpeed = 10f;
                z.initialSpeed = 5f;
                z.minTimeBetweenBombs = 0.3f;
                z.maxYPos = 14f;
                // The box is 1.5 tall, so its bottom is 0.75 below centre; a 0.5 bomb launched 1.6
                // below centre has its top at 1.35 below, clear of the hull.
                z.bombLaunchOffset = new Vector2(0f, -1.6f);
                z.bombType1Prefab = NormalBomb;
                z.bombType2Prefab = BouncyBomb;
                z.bombType3Prefab = MegaBomb;
                z.bombType4Prefab = ShrapnelBomb;
                z.terrainHitEffect = SmallExplosion;
                // A separate prefab with an Animator; the zeppelin only holds a reference to it.
                z.fireAnimation = Once("Fire", f => Looks(f, "Fire").gameObject.AddComponent<Animator>());
                z.explosionSound = Sound("ZeppelinExplosion", 2f);
                z.collisionSounds = new[] { Sound("Crash") };
                z.greyscaleMaterial = new Material(Shader.Find("Sprites/Greyscale"));
                // Two 1 by 1 blank sprites for the pieces of the wreck.
                z.partsForExplosion = new[] { Art("ZeppelinPart1"), Art("ZeppelinPart2") };
            });
        });
    }

    // ------------------------------------------------------------ targets

    /// <summary>A target on the Target layer, scored and blown up as it is hit.</summary>
    static T TargetParts<T>(GameObject g, string tag, float w, float h, int points, int hitPoints) where T : Target {
        // Solid's defaults make every target a kinematic, non-trigger box on the Target layer;
        // Clips runs after the setter, so it fills only the AudioClip fields still empty, each
        // with a silent clip named after the field.
        return Clips(Add<T>(Solid(g, "Target", tag, w, h), t => {
            t.basePointValue = points;
            t.hitPoints = hitPoints;
            t.scoreTextPrefab = ScoreText;
            t.smallExplosion = SmallExplosion;
            t.smokeEffectPrefab = Smoke;
        }));
    }

    /// <summary>A building: a target that collapses when its hit points are gone.</summary>
    public static GameObject House => Once("House", g => TargetParts<Target>(g, "target", 4, 4, 10, 1));

    /// <summary>A building that shatters into pieces (BuildingDestroyer and the BuildingPiece prefab).</summary>
    public static GameObject Building => Once("Building", g => Add<BuildingDestroyer>(TargetParts<Target>(g, "target", 4, 6, 15, 1).gameObject, d => {
        // The same shared Explosion flipbook the bombs use.
        d.explosionPrefab = Explosion;
        d.numberOfPieces = 8;
    }));

    /// <summary>A tree: bombing it costs points and combo.</summary>
    public static GameObject Tree => Once("Tree", g => TargetParts<Target>(g, "tree", 1.5f, 4, -3, 3));

    /// <summary>A cage with an animal (CagedAnimal, or HappyBounce if bouncy) and, 6 units right, the
    /// lever (CageTriggerTarget) that opens it when destroyed, with a cable between them if asked.</summary>
    public static GameObject CageSet(bool bouncy, bool cable) {
        // The key carries both flags, so up to four variants exist: "CageSet", "CageSet.Bouncy",
        // "CageSet.Cable" and "CageSet.Bouncy.Cable"; Level picks bouncy for its second cage and a
        // cable when the level index is a multiple of 4.
        return Once("CageSet" + (bouncy ? ".Bouncy" : "") + (cable ? ".Cable" : ""), g => {
            var lever = Obj("Lever", g.transform, 6, 1);
            // Destroying the lever scores 50 points.
            TargetParts<CageTriggerTarget>(lever, "target", 1, 2, 50, 1);
            // A kinematic body with no art or collider under the lever, at world x 6, y 2.
            Body(Obj("CableAnchor", lever.transform, 6, 2), true);
            var cage = Obj("Cage", g.transform, 0, 1.5f);
            // The cage costs 5 points when destroyed and takes 2 hits.
            TargetParts<Target>(cage, "target", 3, 3, -5, 2);
            Looks(Obj("DoorL", cage.transform, -0.75f, 1.5f), "Door", 1.5f, 3);
            Looks(Obj("DoorR", cage.transform, 0.75f, 1.5f), "Door", 1.5f, 3);
            var animal = Obj("Animal", cage.transform, 0, 0.5f);
            Looks(animal, bouncy ? "Monkey" : "Cow", 1.5f, 1);
            // The animal's Animator starts disabled.
            Add<Animator>(animal, a => a.enabled = false);
            if (bouncy) {
                GameObject hearts = Looks(Obj("Hearts", animal.transform, 0, 1.5f), "Heart", 0.5f, 0.5f).gameObject;
                hearts.AddComponent<ParticleSystem>();
                // The hearts start inactive.
                hearts.SetActive(false);
                Add<HappyBounce>(animal, h => h.speed = 3);
            }
            else Add<CagedAnimal>(animal, a => a.terrainOffset = 0.5f);
            Add<CageDoorOpener>(cage, c => {
                // The opener is told which object opens the cage: the lever built above.
                c.triggeringObject = lever;
                // All cable variants share one "Cable" prefab, a Rope whose segment art is 1 by
                // 0.1 units.
                if (cable) c.cablePrefab = Once("Cable", r => Add<Rope>(r, x => x.ropeSegment = Art("RopeSegment", 1, 0.1f)));
            });
        });
    }

    // ------------------------------------------------------------ balloons, mines and power-ups

    /// <summary>A balloon under a root object (Balloon.Pop looks for a "Mine" beside it); its body.</summary>
    static Rigidbody2D BalloonParts(GameObject root) {
        // The balloon is a kinematic trigger tagged "target", 1.5 wide and 2 tall, at the root's
        // origin.
        GameObject b = Solid(Obj("Balloon", root.transform), "Default", "target", 1.5f, 2, true);
        Clips(Add<Balloon>(b, x => {
            x.hitPoints = 1;
            x.basePointValue = 25;
            x.scoreTextPrefab = ScoreText;
            x.balloonExplosion = Particles("BalloonPop");
            // Chained: amplitude and frequency are both 1.
            x.bobAmplitude = x.bobFrequency = 1;
        }));
        // The body is returned so Cargo can hinge its load to it.
        return b.GetComponent<Rigidbody2D>();
    }

    /// <summary>Cargo hanging a little under the root's balloon on a hinge.</summary>
    static GameObject Cargo(GameObject root, string name, string layer, string tag, bool trigger) {
        Rigidbody2D balloon = BalloonParts(root);
        // The cargo's body is dynamic (kinematic false), so it hangs and swings under gravity
        // while the balloon stays kinematic.
        GameObject c = Solid(Obj(name, root.transform, 0, -2.6f), layer, tag, 1.2f, 1.2f, trigger, false);
        // The anchors meet: the cargo is 2.6 below the root and its anchor 1.6 above its centre
        // (1.0 below the root); the balloon sits at the root and its anchor is 1 below, also 1.0
        // below the root.
        Add<HingeJoint2D>(c, j => { j.connectedBody = balloon; j.anchor = new Vector2(0, 1.6f); j.connectedAnchor = new Vector2(0, -1); });
        return c;
    }

    /// <summary>
    /// The root "Balloons" holds just the child balloon; the returned body is not needed here.
    /// </summary>
    public static GameObject Balloon => Once("Balloons", g => BalloonParts(g));

    /// <summary>
    /// A mine hanging from a balloon on the Mine layer, as a trigger with no tag.
    /// </summary>
    public static GameObject MineBalloon => Once("MineBalloon", g => Clips(Add<Mine>(Cargo(g, "Mine", "Mine", null, true), m => {
        Physics2D.IgnoreLayerCollision(m.gameObject.layer, LayerMask.NameToLayer("Level"));   // mines pass the lines only the zeppelin meets
        m.hitPoints = 1;
        m.basePointValue = 20;
        m.strength = 3;
        m.mineExplosion = Explosion;
        m.terrainDecal = Decal;
        m.scoreTextPrefab = ScoreText;
    })));

    /// <summary>A power-up of PowerupData hanging from its balloon, handed to Resources as "Powerup.NAME".</summary>
    static void Powerup<T>(string name, string id, System.Action<T> set = null) where T : Powerup {
        // The resource name uses the capitalised name ("Powerup.Mega") while powerupId gets the
        // lower-case id ("mega").
        Engine.AddResource("Powerup." + name, Once("Powerup." + name, g => {
            // A power-up load is a solid, non-trigger box tagged "powerup".
            GameObject p = Cargo(g, "Powerup", "Default", "powerup", false);
            Looks(Obj("Glow", p.transform, 0, -2.6f), "Glow", 1.5f, 1.5f);
            // Defaults first, then the caller's setter, so a setter's duration replaces the 10
            // here; Clips runs last, after both.
            Clips(Add<T>(p, u => { u.powerupId = id; u.duration = 10f; u.explosion = SmallExplosion; if (set != null) set(u); }));
        }));
    }

    /// <summary>A lightning bolt: a mesh renderer that the Lightning script fills.</summary>
    static void LightningParts(GameObject g) {
        // Each call makes a new material with the default sprite shader.
        Add<MeshRenderer>(g, r => r.sharedMaterial = new Material(Shader.Find("Sprites/Default")));
        g.AddComponent<Lightning>();
    }

    /// <summary>
    /// One Lightning prefab, shared with the shield power-up's lightningPrefab.
    /// </summary>
    public static GameObject Lightning => Once("Lightning", LightningParts);

    // ------------------------------------------------------------ vehicles, birds and clouds

    static GameObject Vehicle<T>(string name, bool trigger, System.Action<T> set) where T : GroundCrawler {
        // Vehicles are kinematic 4 by 2 boxes on the Enemy layer tagged "enemy"; the setter runs
        // after the defaults, so an ArmedTruck's 3 hit points replace the 2 here.
        return Once(name, g => Clips(Add<T>(Solid(g, "Enemy", "enemy", 4, 2, trigger), v => {
            v.speed = 3;
            v.hitPoints = 2;
            v.basePointValue = 200;
            v.scoreTextPrefab = ScoreText;
            v.brakeDuration = 1;
            v.frontWheelOffset = new Vector2(1.5f, -1);
            v.backWheelOffset = new Vector2(-1.5f, -1);
            set(v);
        })));
    }

    static void Wheels(GroundCrawler t) {
        // Set by Truck and ArmedTruck, which call this; Woodcutter does not call it and so leaves
        // isManaged at its default.
        t.isManaged = true;
        string[] wheels = { "BackWheel1", "BackWheel2", "FrontWheel" };
        // Three 0.8 wheels one unit down, at x offsets -1.4, -0.6 and 1.4.
        for (int i = 0; i < 3; i++) Looks(Obj(wheels[i], t.transform, new[] { -1.4f, -0.6f, 1.4f }[i], -1), "Wheel", 0.8f, 0.8f);
    }

    /// <summary>A truck that VehicleManager starts when the zeppelin passes its trigger.</summary>
    public static GameObject Truck => Vehicle<Truck>("Truck", false, Wheels);

    public static GameObject ArmedTruck => Vehicle<ArmedTruck>("ArmedTruck", false, t => {
        Wheels(t);
        Looks(Obj("Cannon", t.transform, 0.5f, 1.2f), "Cannon", 1.5f, 0.3f);
        t.hitPoints = 3;
        t.shotPrefab = Shot;
        // A separate "GunSmoke" particle prefab, made the first time an armed truck is built.
        t.smokePrefab = Particles("GunSmoke");
        t.shootingMode = ShootingMode.Aim;
        t.timeBetweenShots = 2f;
    });

    /// <summary>
    /// A dynamic, non-trigger 0.4 box with gravity scale 1, tagged "shot".
    /// </summary>
    public static GameObject Shot => Once("Shot", g => {
        Solid(g, "Default", "shot", 0.4f, 0.4f, false, false);
        // The marker renderer is created disabled.
        Looks(Obj("Marker", g.transform), "ShotMarker", 0.5f, 0.5f).enabled = false;
        Add<ShotBehaviour>(g, s => s.smallExplosion = SmallExplosion);
    });

    /// <summary>A woodcutter that drives off when the zeppelin passes its trigger and cuts the trees it meets.</summary>
    public static GameObject Woodcutter => Vehicle<Woodcutter>("Woodcutter", true, w => {
        w.waitsForZeppelin = true;
        w.speed = 2;
        // Stops at x 150, which the level builder leaves as it is.
        w.stopAtX = 150;
        w.cutterOffset = new Vector2(2, 0);
        // Particles returns the cached GameObject; the field takes its ParticleSystem component.
        w.cuttingEffectPrefab = Particles("Sawdust").GetComponent<ParticleSystem>();
    });

    public static GameObject Bird => Once("Bird", g => {
        // Solid returns the same object, so the Animator sits beside the bird's box and renderer.
        Solid(g, "Enemy", "enemy", 1, 0.6f, true).AddComponent<Animator>();
        Clips(Add<Bird>(g, b => { b.hitPoints = 1; b.basePointValue = 10; b.scoreTextPrefab = ScoreText; }));
    });

    /// <summary>A storm cloud with its bolt (a child named "Lightning").</summary>
    public static GameObject StormCloud => Once("StormCloud", g => {
        // The bolt is a child "Lightning" 8 units below the cloud, whose 6 by 3 trigger box is on
        // the Enemy layer with no tag.
        LightningParts(Obj("Lightning", Solid(g, "Enemy", null, 6, 3, true).transform, 0, -8));
        Clips(Add<StormCloud>(g, s => {
            s.hitPoints = 1;
            // Chained: the hover time and the interval between strikes are both 4.
            s.hoverTimer = s.lightningInterval = 4;
            s.flyVector = new Vector2(-1.5f, 0);
            s.randomizeInterval = false;
            s.discharges = 3;
            s.style = LightningDischargeStyle.Predictable;
            s.warningIcon = Art("Warning");
            s.scoreTextPrefab = ScoreText;
        }));
    });
}
