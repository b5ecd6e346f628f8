// The prefabs the scenes and the data files name, standing in for the engine's asset files: each is
// made once, outside the scene (Engine.Prefab), and handed to Resources under its name where the data
// refers to it.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Build;

static class Prefabs {
    static readonly Dictionary<string, GameObject> made = new Dictionary<string, GameObject>();

    static GameObject Once(string name, System.Action<GameObject> build) {
        GameObject p;
        if (!made.TryGetValue(name, out p)) made[name] = p = Engine.Prefab(name, build);
        return p;
    }

    /// <summary>Hands the prefabs that the data files name to Resources.</summary>
    public static void Register() {
        foreach (string skin in new[] { "classic", "obj", "blimp", "bruiser", "red", "night" }) {
            Engine.AddResource("Zeppelin." + skin, Zeppelin(skin));
        }
    }

    public static GameObject ScoreText {
        get {
            return Once("ScoreText", g => {
                g.AddComponent<RectTransform>();
                g.AddComponent<Text>();
                g.AddComponent<ScorePopup>();
            });
        }
    }

    static GameObject Flipbook(string name, GameObject rubble) {
        return Once(name, g => {
            Looks(g, name);
            Add<SpriteAnimator>(g, a => a.startImmediately = false);
            Add<AnimatedExplosion>(g, e => {
                e.particleEffectPrefab = rubble;
                e.spritePoolIndices = new[] { 0 };
            });
        });
    }

    static GameObject Particles(string name) {
        return Once(name, g => {
            Looks(g, name);
            g.AddComponent<ParticleSystem>();
        });
    }

    public static GameObject Explosion { get { return Flipbook("Explosion", Particles("Rubble")); } }
    public static GameObject SmallExplosion { get { return Flipbook("SmallExplosion", null); } }
    public static GameObject Smoke { get { return Particles("Smoke"); } }

    public static GameObject Trail {
        get {
            return Once("BombTrail", g => {
                g.AddComponent<LineRenderer>();
                Add<BombTrail>(g, t => {
                    t.fadeTime = 1f;
                    t.minVertexDistance = 0.5f;
                });
            });
        }
    }

    public static GameObject Decal {
        get {
            return Once("TerrainDecal", g => {
                Add<TerrainDecal>(g, d => {   // it adds its own mesh filter and renderer
                    d.decalTexture = new Texture2D(128, 64);
                    d.decalMaterial = new Material(Shader.Find("Sprites/Default"));
                });
            });
        }
    }

    static void BombParts(GameObject g, Bomb b, int damage) {
        Layer(g, "Bomb", "bomb");
        Physics2D.IgnoreLayerCollision(g.layer, g.layer);   // bombs and their shrapnel pass through each other
        Looks(g, g.name, 0.5f, 0.5f);
        Body(g, false, 1.5f);
        Box(g, 0.5f, 0.5f, true);
        b.bombDamage = damage;
        b.Trail = Trail;
        b.explosion = Explosion;
        b.terrainDecal = Decal;
        b.scoreTextPrefab = ScoreText;
        b.launchSound = Sound("BombLaunch");
        b.defaultTargetHitSound = Sound("TargetHit");
        b.terrainHitSound = Sound("TerrainHit");
    }

    public static GameObject NormalBomb { get { return Once("Bomb", g => BombParts(g, g.AddComponent<Bomb>(), 1)); } }

    public static GameObject BouncyBomb {
        get {
            return Once("BouncyBomb", g => {
                var b = g.AddComponent<BouncyBomb>();
                BombParts(g, b, 1);
                b.bounceEffect = SmallExplosion;
            });
        }
    }

    public static GameObject MegaBomb {
        get {
            return Once("MegaBomb", g => {
                var b = g.AddComponent<MegaBomb>();
                BombParts(g, b, 3);
                b.explosionRadius = 5f;
                b.propagationSpeed = 10f;
            });
        }
    }

    public static GameObject ShrapnelPiece { get { return Once("Shrapnel", g => BombParts(g, g.AddComponent<Shrapnel>(), 1)); } }

    public static GameObject ShrapnelBomb {
        get {
            return Once("ShrapnelBomb", g => {
                var b = g.AddComponent<ShrapnelBomb>();
                BombParts(g, b, 1);
                b.maxShrapnels = 5;
                b.shrapnelType = ShrapnelPiece;
                b.shrapnelSprites = new Sprite[b.maxShrapnels];
                for (int i = 0; i < b.maxShrapnels; i++) b.shrapnelSprites[i] = Art("ShrapnelPiece" + i);
                b.minr = 2f;
                b.maxr = 6f;
                b.minu = 2f;
                b.maxu = 6f;
            });
        }
    }

    /// <summary>A zeppelin of a skin: the player's ship, tagged Player.</summary>
    public static GameObject Zeppelin(string skin) {
        return Once("Zeppelin." + skin, g => {
            Layer(g, "Default", "Player");
            Looks(g, "Skin." + skin, 3f, 1.5f);
            Body(g, false, 0f);
            Box(g, 3f, 1.5f);
            Add<SoundSource>(g, s => {
                s.audioClip = Sound("Propeller", 2f);
                s.loop = true;
            });
            Add<ParticleSystem>(Obj("SmokeTrail", g.transform, -1.5f, 0f));
            Looks(Obj("ZeppelinWheel", g.transform, -1f, -0.9f), "Wheel", 0.3f, 0.3f);
            Looks(Obj("ZeppelinWheel", g.transform, 1f, -0.9f), "Wheel", 0.3f, 0.3f);
            Add<Zeppelin>(g, z => {
                z.minSpeed = 2f;
                z.maxSpeed = 10f;
                z.initialSpeed = 5f;
                z.minTimeBetweenBombs = 0.3f;
                z.maxYPos = 14f;
                z.bombLaunchOffset = new Vector2(0f, -1.6f);
                z.bombType1Prefab = NormalBomb;
                z.bombType2Prefab = BouncyBomb;
                z.bombType3Prefab = MegaBomb;
                z.bombType4Prefab = ShrapnelBomb;
                z.terrainHitEffect = SmallExplosion;
                z.fireAnimation = Once("Fire", f => {
                    Looks(f, "Fire");
                    f.AddComponent<Animator>();
                });
                z.explosionSound = Sound("ZeppelinExplosion", 2f);
                z.collisionSounds = new[] { Sound("Crash") };
                z.greyscaleMaterial = new Material(Shader.Find("Sprites/Greyscale"));
                z.partsForExplosion = new[] { Art("ZeppelinPart1"), Art("ZeppelinPart2") };
            });
        });
    }

    /// <summary>A building: a target that collapses when its hit points are gone.</summary>
    public static GameObject House {
        get {
            return Once("House", g => {
                Layer(g, "Target", "target");
                Looks(g, "House", 4f, 4f);
                Body(g, true);
                Box(g, 4f, 4f);
                Add<Target>(g, t => {
                    t.basePointValue = 10;
                    t.hitPoints = 1;
                    t.scoreTextPrefab = ScoreText;
                    t.smallExplosion = SmallExplosion;
                    t.smokeEffectPrefab = Smoke;
                    t.explosionSound = Sound("HouseExplosion");
                    t.collapseTimerMax = 3f;
                });
            });
        }
    }
}
