/*
 * Tests the world systems during play: camera warm-up, following, zoom and shake; level looping
 * and the shift it applies to the view; ground height queries; building shatter and collapse with
 * Voronoi pieces; scorch decals; explosion effects; decorations on targets; speed lines; root
 * motion; and the laser beam. Helpers build shatterable houses, read the destroyer's private
 * manager, and create two-segment loopers. The Near comparer lets sequences of floats and vectors
 * be compared within a tolerance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class WorldTests : GameTest {
    static Target Shatterable(Vector3 at) {
        // Registers the piece prefab as a resource before the house is built, since the destroyer
        // needs it when it creates its pieces.
        Engine.AddResource("BuildingPiece", Engine.Prefab("BuildingPiece", g => {
            g.AddComponent<MeshFilter>();
            g.AddComponent<MeshRenderer>();
            g.AddComponent<Rigidbody2D>();
        }));
        Target t = House(at);
        Build.Add<BuildingDestroyer>(t.gameObject, d => {
            d.numberOfPieces = 4;
            d.debrisParticleEffect = Prefabs.Smoke;
        });
        return t;
    }

    static BuildingPieceManager Manager(Target t) {
        // Reads the destroyer's private "manager" field by reflection. If that field is renamed,
        // GetField returns null and GetValue throws.
        return (BuildingPieceManager)typeof(BuildingDestroyer).GetField("manager", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(t.GetComponent<BuildingDestroyer>());
    }

    /// <summary>
    /// A piece still in the building has a kinematic body; releasing it makes the body dynamic.
    /// </summary>
    static bool Standing(BuildingPiece p) { return p.rubble.GetComponent<Rigidbody2D>().isKinematic; }

    static void PauseAndResume() {
        Gc.TogglePause();
        // Waiting for each pause transition to finish keeps the second toggle from being issued
        // mid-animation.
        Assert.True(Engine.RunUntil(() => !UICanvas.Instance.pausePanel.InTransition, 3));
        Gc.TogglePause();
        Assert.True(Engine.RunUntil(() => !UICanvas.Instance.pausePanel.InTransition, 3));
    }

    static LevelLooper Looper(float end, int objective) {
        Transform from = Build.Obj("LoopStart").transform, to = Build.Obj("LoopEnd", null, end).transform;
        // Both segments share the same start marker and an end marker at x = end. Only the first
        // is tied to an objective and respawns targets.
        return Build.Add<LevelLooper>(Build.Obj("Looper"), l => l.levelSegments = new[] {
            new LevelLooper.LevelSegment { loopStartObject = from, loopEndObject = to, objectiveId = objective, respawnTargets = true },
            new LevelLooper.LevelSegment { loopStartObject = from, loopEndObject = to, objectiveId = 0 }
        });
    }

    [Fact] // J22
    public void CameraWarmsUpThenFollowsAndZooms() {
        Open("L1");
        Transform cam = Camera.main.transform;
        GroundSensor ground = Find<GroundSensor>();
        // A view 24 units tall at 1920×1080 is 24 × 1920 / 1080 ≈ 42.67 units wide.
        float start = cam.position.x, width = 24f * 1920 / 1080;
        var xs = new List<float>();
        Assert.True(Engine.RunUntil(() => {
            // Only changes in camera x are recorded, so the list holds the distinct positions of
            // the warm-up.
            if (xs.Count == 0 || xs[xs.Count - 1] != cam.position.x) xs.Add(cam.position.x);
            return Gc.gameState == GameState.Playing;
        }, 5));
        int steps = (int)System.Math.Ceiling((ground.toX - ground.fromX) / width);
        // Expected warm-up: the start x, then one position per screen width from fromX, then the
        // start again. For example, ground 100 units long gives ceil(100 / 42.67) = 3 steps, at
        // fromX, fromX + 42.67 and fromX + 85.33.
        Assert.Equal(Enumerable.Range(0, steps).Select(k => ground.fromX + k * width).Prepend(start).Append(start), xs, new Near(0.01f));

        Zeppelin z = Gc.zeppelin;
        Engine.Run(3);
        // Lifting the zeppelin to 18 must make the camera zoom out to a size near 14 and keep the
        // zeppelin at viewport (0.1, 0.85).
        z.transform.position = new Vector3(z.transform.position.x, 18, 0);
        Engine.Run(2);
        Assert.Equal(14f, Camera.main.orthographicSize, 1);
        Vector3 target = Camera.main.WorldToViewportPoint(z.transform.position);
        Assert.Equal(0.1f, target.x, 1);
        Assert.Equal(0.85f, target.y, 1);
    }

    [Fact] // J22
    public void CameraShakesWithinAFallingRangeAndStaysAboveTheFloor() {
        Zeppelin z = PlayLevel();
        Transform cam = Camera.main.transform;
        z.minSpeed = 0;
        z.Velocity = Vector2.zero;
        z.transform.position = new Vector3(z.transform.position.x, 1, 0);
        Engine.Run(4);
        // With the zeppelin stopped at height 1, the camera settles at y 4 (written as -10 + 12 +
        // 2).
        Assert.Equal(-10 + 12 + 2, cam.position.y, 2);
        var shakes = new List<float>();
        for (int i = 0; i < 8; i++) {
            float y = cam.position.y;
            cam.GetComponent<MainCamera>().Shake(1, 0.5f);
            // Each shake is sampled 0.25 seconds in, then left 1.8 seconds to settle before the
            // next, so the samples do not overlap.
            Engine.Step(0.25f);
            shakes.Add(cam.position.y - y);
            Engine.Step(0.3f);
            Engine.Run(1.5f);
        }
        // Offsets stay within the 0.5 shake amplitude, with a small margin, and at least one must
        // be clearly non-zero so that a missing shake fails.
        Assert.All(shakes, d => Assert.InRange(d, -0.51f, 0.51f));
        Assert.Contains(shakes, d => Mathf.Abs(d) > 0.1f);
    }

    [Fact] // J23
    public void LevelLoopsUntilItsObjectiveAndRespawnsKillsOffScreen() {
        Zeppelin z = PlayLevel();
        // Pausing keeps the zeppelin from moving on its own, so the test controls every position.
        Gc.SetGameState(GameState.Paused);
        Camera.main.transform.position = new Vector3(20, 5, -10);
        Target first = House(new Vector3(20, 2, 0));
        ScoreObjective objective = Find<ScoreObjective>();
        LevelLooper looper = Looper(100, objective.id);
        Engine.Step();
        int id = first.targetId;
        first.ApplyDamage(new Damage { type = DamageType.Bomb, strength = 1, owner = z.gameObject });
        Engine.Run(0.5f);
        // Matches on the target id, because a respawn brings back the target with the same id.
        System.Func<bool> respawned = () => Object.FindObjectsOfType<Target>().Any(t => t.targetId == id && !t.isDead);
        Assert.False(respawned());

        Vector3 cam = Camera.main.transform.position;
        // Passing the loop end at 100 moves the zeppelin back by 100, from 102 to 2. The camera
        // moves by the same amount.
        z.transform.position = new Vector3(102, z.transform.position.y, 0);
        z.Velocity = Vector2.zero;
        Engine.Step();
        Assert.Equal(2f, z.transform.position.x, 3);
        Assert.Equal(cam.x - 100, Camera.main.transform.position.x, 3);
        Engine.Run(0.3f);
        // Once the loop has moved the view, the killed house is off screen and respawns within 0.3
        // seconds.
        Assert.True(respawned());

        Assert.Equal(0, looper.activeSegmentIndex);
        Gc.score = objective.targetScore;
        // The score assignment alone, with no engine step, advances the looper to the next
        // segment.
        Assert.Equal(1, looper.activeSegmentIndex);
    }

    [Fact] // J23
    public void LoopMovesTheViewByTheZeppelinsOwnShift() {
        Zeppelin z = PlayLevel();
        Gc.SetGameState(GameState.Paused);
        Transform boss = Build.Obj("Boss", null, 60, 10).transform;
        Looper(100, 4);
        Engine.Run(1);
        Camera cam = Camera.main;
        // A pooled smoke placed at the centre of the view checks that pooled effects are moved
        // too.
        Transform smoke = ObjectPool.GetObject(Prefabs.Smoke, cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 10))).transform;
        var moved = new List<Transform> { cam.transform, boss, smoke };
        moved.AddRange(Find<CloudController>().GetClouds().Select(c => c.transform));
        moved.AddRange(Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.name.StartsWith("SpeedLine")).Select(r => r.transform));
        moved.AddRange(Find<ParallaxLayer>().layers);
        // More than 12 objects ensure the clouds, speed lines and parallax layers actually took
        // part.
        Assert.True(moved.Count > 12);
        float[] before = moved.Select(t => t.position.x).ToArray();
        z.transform.position = new Vector3(102, z.transform.position.y, 0);
        z.Velocity = Vector2.zero;
        Engine.Step();
        // Every object shifts by the zeppelin's own jump of -100 (from 102 to 2).
        Assert.Equal(before.Select(x => x - 100), moved.Select(t => t.position.x), new Near(0.05f));
    }

    [Fact] // J24
    public void GroundSensorGivesTheGroundHeightAtAnyX() {
        GroundSensor over = null, beyond = null;
        Engine.Build(() => {
            var ground = Build.Obj("Terrain");
            Build.Layer(ground, "Terrain", "terrain");
            // Ground profile: flat at y 2 up to x 20, a slope up to y 7 at x 30, then flat to x
            // 900, with the bottom at y -10.
            Build.Add<PolygonCollider2D>(ground, c => c.points = new[] {
                new Vector2(-60, -10), new Vector2(-60, 2), new Vector2(20, 2), new Vector2(30, 7), new Vector2(900, 7), new Vector2(900, -10)
            });
            over = Build.Add<GroundSensor>(Build.Obj("Sensor"), s => { s.fromX = -50; s.toX = 800; });
            beyond = Build.Add<GroundSensor>(Build.Obj("Sensor2"), s => { s.fromX = 1000; s.toX = 1100; });
        });
        Assert.Equal(2f, over.GetY(10.5f), 3);
        // On the slope: 2 + (25.5 - 20) / 10 × 5 = 4.75.
        Assert.Equal(4.75f, over.GetY(25.5f), 3);
        // Well past the sensor range, the height stays at 7.
        Assert.Equal(7f, over.GetY(5000), 3);
        Assert.Equal(-10f, over.GetMinY(25.5f), 3);
        // A sensor over a range with no ground returns -10.
        Assert.Equal(-10f, beyond.GetY(1050), 3);
    }

    [Fact] // J36
    public void BuildingShattersNearTheHitAndCollapsesFromTheTop() {
        Target house = null;
        PlayLevel("L1", () => house = Shatterable(new Vector3(20, 2, 0)));
        BuildingPieceManager manager = Manager(house);
        Assert.False(manager.gameObject.activeSelf);
        List<BuildingPiece> pieces = manager.pieces;
        Assert.Equal(4, pieces.Count);

        GameObject bomb = Drop();
        LandBomb(bomb, new Vector3(22, 4, 0));
        Assert.True(manager.gameObject.activeSelf);
        // The force centre is the midpoint of the hit (22, 4) and the house origin (20, 2), which
        // is (21, 3).
        Vector2 hit = new Vector2(22, 4), force = (hit + new Vector2(20, 2)) / 2;
        // A piece is released when its squared distance to the force centre is under 1.5 × 2 = 3,
        // meaning within about 1.73 units.
        bool Near(BuildingPiece p) { return (p.center - force).sqrMagnitude < (force - hit).sqrMagnitude * 1.5f; }
        // Exactly the pieces near the hit are released, and all others are still standing.
        Assert.All(pieces, p => Assert.Equal(Near(p), !Standing(p)));
        Engine.Step(0.02f);
        foreach (BuildingPiece p in pieces.Where(Near)) {
            Vector2 dir = (p.center - new Vector2(20, 2)).normalized + new Vector2(0, 0.25f);
            // Released pieces fly outward from the house origin, tilted 0.25 upward, at a speed of
            // about 7.5.
            Assert.True((p.rubble.GetComponent<Rigidbody2D>().velocity - dir * 7.5f).magnitude < 0.5f);
        }
        Engine.Run(0.8f);
        // Within 0.8 seconds the collapse frees every piece whose centre is above 0.4.
        Assert.All(pieces.Where(p => p.center.y > 0.4f), p => Assert.False(Standing(p)));
        Engine.Run(2.8f);
        Assert.All(pieces, p => Assert.False(p.rubble.activeSelf));
        // Unity's == reports a destroyed object as null, so this checks that the manager was
        // destroyed once all pieces were deactivated.
        Assert.True(manager == null);
    }

    [Fact] // J36
    public void BuildingMadeDuringPlayHidesItsRubbleOnlyUntilItBreaks() {
        PlayLevel();
        Target house = Shatterable(new Vector3(20, 2, 0));
        Engine.Step();
        BuildingPieceManager manager = Manager(house);
        Assert.False(manager.gameObject.activeSelf);
        GameObject bomb = Drop();
        LandBomb(bomb, new Vector3(22, 4, 0));
        // The pause and resume check that the shattered building survives a pause round trip; the
        // second round trip checks the same after the manager is gone.
        PauseAndResume();
        Assert.True(manager.gameObject.activeSelf);
        Engine.Run(4);
        Assert.True(manager == null);
        PauseAndResume();
    }

    [Fact] // J36
    public void CollapseReleasesEveryPieceAboveItsEndHighestFirst() {
        var manager = new GameObject("Manager").AddComponent<BuildingPieceManager>();
        manager.rubbleMaterial = new Material(Shader.Find("Sprites/Default"));
        manager.collapseEndY = 0.4f;
        // Piece heights are deliberately unsorted, so release order cannot simply follow list
        // order.
        manager.pieces = new[] { 0.3f, 0.9f, 3.5f, 2.5f }.Select(y => {
            var g = new GameObject("Piece");
            g.AddComponent<Rigidbody2D>().isKinematic = true;
            return new BuildingPiece { center = new Vector2(0, y), rubble = g };
        }).ToList();
        manager.StartCollapse();
        var order = new List<float>();
        // Returning false runs the full 0.8 seconds, recording each release the first time it is
        // seen.
        Engine.RunUntil(() => {
            order.AddRange(manager.pieces.Where(p => !Standing(p) && !order.Contains(p.center.y)).Select(p => p.center.y));
            return false;
        }, 0.8f);
        // Pieces are released from the top down, and the 0.3 piece, below the 0.4 end, is never
        // released.
        Assert.Equal(new[] { 3.5f, 2.5f, 0.9f }, order);
    }

    [Fact] // J36
    public void VoronoiCellsTileTheBuilding() {
        // A fixed seed makes the random sites, and so the cells, repeatable.
        Random.InitState(7);
        var bounds = new Bounds(new Vector3(10, 2, 0), new Vector3(4, 3, 0));
        List<VoronoiRegion> regions = VoronoiGenerator.GetRegions(12, bounds);
        float area = 0;
        foreach (VoronoiRegion r in regions) {
            for (int i = 0; i < r.points.Count; i++) {
                Vector2 a = r.points[i], b = r.points[(i + 1) % r.points.Count];
                // Shoelace term. Its sum over each polygon is the polygon's signed area, and it is
                // unaffected by the points being relative to the cell centre.
                area += (a.x * b.y - b.x * a.y) / 2;
            }
            // centre + point lies in [0, 4] × [0, 3], so region coordinates are measured from the
            // lower-left corner of the bounds, not in world space.
            Assert.All(r.points, p => Assert.True(r.center.x + p.x >= -1e-4f && r.center.x + p.x <= 4.0001f && r.center.y + p.y >= -1e-4f && r.center.y + p.y <= 3.0001f));
        }
        Assert.Equal(12, regions.Count);
        // Twelve cells whose areas add up to 4 × 3 = 12 cover the box; with consistent winding
        // this also means they do not overlap.
        Assert.Equal(12f, area, 3);
    }

    [Fact] // J37
    public void ScorchDecalStaysWhileItsGroundIsOnScreen() {
        PlayLevel();
        Zeppelin.transform.position = new Vector3(60, 8, 0);
        Engine.Run(1);
        // The bomb lands on the ground below the zeppelin while that ground is on screen, so the
        // decal must still exist after 0.5 seconds.
        LandBomb(Drop(), new Vector3(Zeppelin.transform.position.x, 0.2f, 0));
        Engine.Run(0.5f);
        Assert.NotNull(Find<TerrainDecal>());
    }

    [Fact] // J37
    public void ScorchDecalIsClippedToTheGround() {
        Mesh Decal(params Vector2[] top) {
            var ground = new GameObject("Ground");
            // The ground polygon closes the given top line down to y -10 at both ends.
            ground.AddComponent<PolygonCollider2D>().points = new[] { new Vector2(-10, -10) }.Concat(top).Append(new Vector2(10, -10)).ToArray();
            var decal = ObjectPool.GetObject(Prefabs.Decal, new Vector3(0, 0.2f, 0)).GetComponent<TerrainDecal>();
            decal.CreateDecal(ground);
            return decal.GetComponent<MeshFilter>().mesh;
        }
        Mesh flat = Decal(new Vector2(-10, 0), new Vector2(10, 0));
        // On flat ground, the decal spans x -1 to 1 and goes from the surface down to -0.3.
        Assert.Equal(new[] { new Vector2(-1, -0.3f), new Vector2(-1, 0), new Vector2(1, 0), new Vector2(1, -0.3f) }, flat.vertices.Select(v => (Vector2)v), new Near(1e-4f));
        Assert.Equal(2, flat.triangles.Length / 3);
        Assert.Equal(new Vector2(1, 0.3f), flat.uv[2], new Near(1e-4f));

        Mesh bump = Decal(new Vector2(-10, 0), new Vector2(0, 0.5f), new Vector2(10, 0));
        // On the bump, the ground at x = ±1 is 0.5 × 9 / 10 = 0.45, and the peak at x 0 becomes an
        // extra top vertex.
        Assert.Equal(new[] { new Vector2(-1, -0.3f), new Vector2(-1, 0.45f), new Vector2(0, 0.5f), new Vector2(1, 0.45f), new Vector2(1, -0.3f) },
            bump.vertices.Select(v => (Vector2)v), new Near(1e-4f));
        // Four vertices give 2 triangles and five give 3, which is n - 2 for a fan over the
        // outline.
        Assert.Equal(3, bump.triangles.Length / 3);
    }

    [Fact] // J37
    public void ScorchDecalOverALedgeKeepsToItsOwnBounds() {
        var ground = new GameObject("Ground");
        ground.AddComponent<PolygonCollider2D>().points = new[] { new Vector2(0, -10), new Vector2(0, 0), new Vector2(49.5f, 0), new Vector2(49.5f, -2), new Vector2(60, -2), new Vector2(60, -10) };
        var decal = ObjectPool.GetObject(Prefabs.Decal, new Vector3(50, 0.2f, 0)).GetComponent<TerrainDecal>();
        decal.CreateDecal(ground);
        // Near a drop at x 49.5, the vertices must stay within the decal's own one-unit span on
        // each side of x 50.
        Assert.All(decal.GetComponent<MeshFilter>().mesh.vertices, v => Assert.InRange(v.x, 49, 51));
    }

    [Fact] // J39
    public void ExplosionsPlayTheirFlipBookFlashAndShockwaveThenGo() {
        PlayLevel();
        GameObject boom = ObjectPool.GetObject(Prefabs.Explosion, new Vector3(10, 3, 0));
        var look = boom.GetComponent<SpriteRenderer>();
        List<Sprite> frames = boom.GetComponent<SpriteAnimator>().sprites;
        Assert.True(look.enabled);
        Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "Rubble");
        // After 16 frames the flip book is on frame index 2.
        for (int i = 0; i < 16; i++) Engine.Step();
        Assert.Same(frames[2], look.sprite);
        Engine.Run(0.8f);
        Assert.False(look.enabled);
        // After 0.8 seconds the explosion hides its sprite, deactivates itself for reuse, and its
        // Rubble particles are gone.
        Assert.False(boom.activeSelf);
        Assert.DoesNotContain(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "Rubble");

        var storm = new Material(Shader.Find("Sprites/Default"));
        GameObject flashPrefab = Engine.Prefab("Flash", g => {
            Build.Looks(g, "Flash");
            Build.Add<SpriteAnimator>(g, a => a.startImmediately = false);
            Build.Add<AnimatedExplosionLight>(g, e => {
                e.particleEffectPrefab = Prefabs.Smoke;
                e.stormyMaterial = storm;
                e.spritePoolIndices = new[] { 0 };
            });
        });
        GameObject flash = ObjectPool.GetObject(flashPrefab, new Vector3(12, 3, 0));
        Engine.Run(0.5f);
        // The flash raises the storm material's intensity to around 20 at 0.5 seconds, then resets
        // it to 0 and deactivates.
        Assert.InRange(storm.GetFloat("_Intensity"), 18.5f, 21.5f);
        Engine.Run(0.6f);
        Assert.Equal(0f, storm.GetFloat("_Intensity"));
        Assert.False(flash.activeSelf);

        var wave = new Material(Shader.Find("Sprites/Default"));
        var huge = Build.Add<HugeExplosion>(Build.Obj("Huge", null, 10, 3), h => {
            h.particleEffectPrefab = Prefabs.Smoke;
            h.shockwaveMaterial = wave;
        });
        Transform[] layers = Find<ParallaxLayer>().layers;
        Engine.Run(0.6f);
        // While the huge explosion runs, every parallax layer uses the shockwave material, whose
        // distance is near 5 at 0.6 seconds.
        Assert.All(layers, l => Assert.Same(wave, l.GetComponent<Renderer>().sharedMaterial));
        Assert.Equal(5f, wave.GetFloat("_Distance"), 0);
        Engine.Run(0.7f);
        Assert.True(huge == null);
        // After the explosion destroys itself, the layers no longer use the shockwave material.
        Assert.All(layers, l => Assert.NotSame(wave, l.GetComponent<Renderer>().sharedMaterial));
    }

    [Fact] // J39
    public void FlipBookFrameSetBeforeItPlaysShowsThatSprite() {
        var flip = Build.Add<SpriteAnimator>(Build.Looks(Build.Obj("Flip"), "A").gameObject, a => a.startImmediately = false);
        flip.sprites = new List<Sprite> { Build.Art("A"), Build.Art("B") };
        // Setting the frame before playback starts must update the renderer at once.
        flip.CurrentFrame = 1;
        Assert.Same(flip.sprites[1], flip.Renderer.sprite);
    }

    [Fact] // J40
    public void DecorationsStopWhenTheirTargetDies() {
        Zeppelin z = PlayLevel();
        Target t = House(new Vector3(20, 2, 0));
        var animator = t.gameObject.AddComponent<Animator>();
        GameObject flag = Build.Obj("Flag", t.transform);
        Build.Add<StopAnimator>(t.gameObject, s => s.animatedObjects = new[] { flag });
        GameObject chimney = Build.Obj("Chimney", t.transform);
        chimney.AddComponent<ParticleSystemRenderer>();
        var smoke = chimney.AddComponent<ParticleSystem>();
        t.gameObject.AddComponent<SmokeStackManager>();
        t.gameObject.AddComponent<MagicMovingOuthouseHack>();
        Engine.Step();
        Assert.True(smoke.isPlaying);
        // One lethal bomb hit must hide the house sprite, stop its animator, hide its decorations,
        // and stop its chimney smoke.
        t.ApplyDamage(new Damage { type = DamageType.Bomb, strength = 1, owner = z.gameObject, position = t.transform.position });
        Assert.False(t.GetComponent<SpriteRenderer>().enabled);
        Assert.False(animator.enabled);
        Assert.False(flag.activeSelf);
        Assert.False(smoke.isPlaying);
    }

    [Fact] // J40
    public void RemovedDecorationLeavesLaterDeathsAlone() {
        PlayLevel();
        Target t = House(new Vector3(20, 2, 0));
        t.gameObject.AddComponent<Animator>();
        Build.Add<StopAnimator>(t.gameObject, s => s.animatedObjects = new GameObject[0]);
        Engine.Step();
        Object.Destroy(t.gameObject);
        Engine.Step();
        // This test has no asserts: it passes as long as killing a second house does not throw
        // after the first, decorated house was destroyed.
        House(new Vector3(30, 2, 0)).ApplyDamage(new Damage { type = DamageType.Bomb, strength = 1, position = new Vector3(30, 2, 0) });
    }

    [Fact] // J42
    public void SpeedLinesComeFasterWithSpeedAndWarpAlong() {
        Zeppelin z = PlayLevel();
        List<GameObject> Active() {
            return Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.name.StartsWith("SpeedLine")).Select(r => r.gameObject).ToList();
        }
        // Records the time between appearances of new speed lines. An interval during which all 15
        // lines were on screen is skipped, because the line limit, not the speed, set its length.
        List<float> Gaps(float speed, float seconds, ref int most) {
            var gaps = new List<float>();
            var was = Active();
            float last = -1;
            bool full = false;
            for (float t = 0; t < seconds; t += 1 / 60f) {
                z.Velocity = new Vector2(speed, 0);
                Engine.Step();
                var now = Active();
                if (now.Except(was).Any()) {
                    if (last >= 0 && !full) gaps.Add(Time.time - last);
                    last = Time.time;
                    full = false;
                }
                full |= now.Count == 15;
                most = Mathf.Max(most, now.Count);
                was = now;
            }
            return gaps;
        }
        int most = 0;
        // At minimum speed, lines come every 0.3 to 0.8 seconds, with one frame of slack.
        Assert.All(Gaps(z.minSpeed, 6, ref most), g => Assert.InRange(g, 0.3f, 0.8f + 1 / 60f));
        most = 0;
        Assert.All(Gaps(z.maxSpeed, 4, ref most), g => Assert.InRange(g, 0f, 0.1f + 1 / 60f));
        // At maximum speed, lines come within 0.1 seconds of each other, and 8 to 15 lines are on
        // screen at once.
        Assert.InRange(most, 8, 15);

        List<GameObject> lines = Active();
        float[] xs = lines.Select(l => l.transform.position.x).ToArray();
        // Warping moves every active line by the given offset, so they follow a loop shift.
        Find<SpeedLineController>().WarpLines(new Vector2(-100, 0));
        Assert.Equal(xs.Select(x => x - 100), lines.Select(l => l.transform.position.x), new Near(1e-3f));
    }

    [Fact] // J43
    public void RootMotionMovesByTheCurveStepWithoutSteppingBackOnALoop() {
        Transform Walker(bool flip) {
            var go = new GameObject("Walker");
            var a = go.AddComponent<Animator>();
            // Root motion follows the curve x = 2t, so each 0.25-second step moves the walker 0.5.
            a.SetCurve("Walk", "rootMotionX", t => 2 * t);
            a.Play("Walk");
            go.AddComponent<ApplyRootMotion>().flipX = flip;
            return go.transform;
        }
        Transform walker = Walker(false), back = Walker(true);
        var steps = new List<float>();
        for (int i = 0; i < 8; i++) {
            float x = walker.position.x;
            Engine.Step(0.25f);
            steps.Add(walker.position.x - x);
        }
        Assert.Equal(new[] { 0.5f, 0.5f, 0.5f }, steps.Take(3), new Near(1e-4f));
        // No step is negative, so when the clip loops the walker does not jump back to the curve's
        // start.
        Assert.All(steps, s => Assert.True(s >= 0));
        // The flipped walker mirrors the same motion, ending at the negated x.
        Assert.Equal(-walker.position.x, back.position.x, 4);
    }

    [Fact] // J44
    public void LaserPointsAtItsEndAndPulses() {
        var go = new GameObject("Laser");
        Build.Looks(go, "Laser");
        var laser = go.AddComponent<LaserBeam>();
        laser.pulseSpeed = 1;
        laser.pulseIntensity = 0.1f;
        // Aiming at (-3, -4) gives a length of 5 and an angle of atan2(-4, -3) ≈ 233.13 degrees.
        laser.PointAt(new Vector3(-3, -4, 0));
        Assert.Equal(5f, go.transform.localScale.x, 4);
        Assert.Equal(233.13f, go.transform.eulerAngles.z, 2);
        Engine.Step();
        float noise = Mathf.PerlinNoise(0, Time.time);
        // The alpha is 0.4 plus 0.6 times the Perlin noise at (0, time), which is 0.4 to 1 for
        // noise in 0 to 1.
        Assert.Equal(1 - 0.6f + noise * 0.6f, go.GetComponent<SpriteRenderer>().color.a, 4);
    }

    /// <summary>
    /// Lets xUnit compare sequences of floats or vectors within a tolerance.
    /// </summary>
    class Near : IEqualityComparer<float>, IEqualityComparer<Vector2> {
        readonly float tolerance;
        public Near(float tolerance) { this.tolerance = tolerance; }
        public bool Equals(float a, float b) { return Mathf.Abs(a - b) <= tolerance; }
        public bool Equals(Vector2 a, Vector2 b) { return (a - b).magnitude <= tolerance; }
        /// <summary>
        /// The hash is constant because values that count as equal within the tolerance can hash
        /// differently. With one bucket, Equals alone decides.
        /// </summary>
        public int GetHashCode(float f) { return 0; }
        public int GetHashCode(Vector2 v) { return 0; }
    }
}
