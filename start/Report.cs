// What the start program prints: scene loads, game state changes, bombs, kills, score, bananas,
// the level end and the save file, each with the game time.
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Polls the game once per frame and prints only what differs from what it saw last.
/// </summary>
static class Report {
    /// <summary>
    /// Starting at -1 makes the first frame differ from any real score, so the first score seen
    /// while Playing is printed.
    /// </summary>
    static int lastScore = -1, lastMultiplier = -1;
    static Zeppelin watched;
    static Events bus;
    /// <summary>
    /// Starts at DateTime's default, so a save file already present is reported on the first frame.
    /// </summary>
    static DateTime savedAt;
    static bool lost;
    static Powerup power;

    /// <summary>
    /// Time is right-aligned in seven characters with two decimals, e.g. 12.5 seconds prints as "[
    /// 12.50s]".
    /// </summary>
    static void Say(string what) { Console.WriteLine(string.Format("[{0,7:F2}s] {1}", Time.unscaledTime, what)); }

    public static void Attach() {
        Engine.SceneLoaded += name => Say("scene loaded: " + name);
    }

    /// <summary>Looks at the game after each frame and prints what changed.</summary>
    public static void Frame() {
        GameController gc = UnityEngine.Object.FindObjectOfType<GameController>();
        // A new bus means a new scene, so the listeners are added to it once; the objective
        // listener keeps the gc found in this frame.
        if (Events.instance != null && Events.instance != bus) {
            bus = Events.instance;
            bus.AddListener<GameStateChangedEvent>(e => Say("game state: " + e.state));
            bus.AddListener<TargetDeadEvent>(e => Say("target destroyed: " + e.target.gameObject.name));
            bus.AddListener<ThingDeadEvent>(e => Say("enemy destroyed: " + e.thing.gameObject.name));
            bus.AddListener<BalloonPoppedEvent>(e => Say("balloon popped" + (e.poppedByZeppelin ? " by the zeppelin" : "")));
            bus.AddListener<AnimalFreeEvent>(e => Say("animal freed: " + e.animal.name));
            bus.AddListener<LevelObjectiveEvent>(e => Say("objective done: " + e.objective.id + (gc != null && gc.Bananas != null ? ", bananas " + gc.NumberOfBananas() : "")));
        }
        if (gc == null) return;
        // Printed once per death: lost blocks repeats, and only a zeppelin already watched in an
        // earlier frame can be reported.
        if (gc.zeppelin != null && gc.zeppelin == watched && Zeppelin.isDead && !lost) Say("zeppelin lost");
        lost = Zeppelin.isDead;
        Powerup p = gc.zeppelin != null ? gc.zeppelin.activePowerup : null;
        // Only a change to a power-up is printed, not its end.
        if (p != power && p != null) Say("power-up: " + p.powerupId);
        power = p;
        if (gc.zeppelin != null && gc.zeppelin != watched) {
            watched = gc.zeppelin;
            // One subscription per zeppelin instance, added the first frame it appears.
            watched.onBombLaunch += (ref BombType type, ref Vector2 velocity) => Say("bomb launched: " + type);
        }
        // The baselines update in every state, so changes outside Playing are absorbed without
        // printing.
        if (gc.score != lastScore || gc.multiplier != lastMultiplier) {
            if (gc.gameState == GameState.Playing) Say("score " + gc.score + ", multiplier " + gc.multiplier);
            lastScore = gc.score;
            lastMultiplier = gc.multiplier;
        }
        string save = Path.Combine(Application.persistentDataPath, "savegame.dat");
        if (File.Exists(save) && File.GetLastWriteTimeUtc(save) != savedAt) {
            savedAt = File.GetLastWriteTimeUtc(save);
            Say("save file written: " + save);
        }
    }

    public static void End() {
        // Every recorded exception is listed before the final "end" line.
        foreach (Exception e in Engine.Exceptions) Console.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
        Say("end");
    }
}
