/*
 * Tests the tutorial systems inside level 1: dialogue zones and triggers that drive the shared
 * dialogue panel, timed hint graphics, the tutorial end, and the flying and bombing lessons. Each
 * test first calls Level to load a stripped level and cache the HUD and the panel. Ahead then
 * places the test's own objects relative to the zeppelin. Timing is measured with Until, which
 * returns the game seconds that passed before a condition held, so many asserts check durations
 * rather than single states.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TutorialTests : GameTest {
    /// <summary>
    /// Set by Level. A test that skips Level must assign panel itself before reading Shown.
    /// </summary>
    Transform hud;
    DialoguePanel panel;

    /// <summary>Level 1 without its own dialogue and targets, the panel hidden.</summary>
    void Level() {
        // The callback runs during level setup. It removes the level's own dialogue zones and
        // targets, so only objects the test builds can speak or be bombed.
        PlayLevel("L1", () => {
            foreach (SimpleDialogueTrigger d in Object.FindObjectsOfType<SimpleDialogueTrigger>()) Object.Destroy(d.gameObject);
            foreach (Target t in Object.FindObjectsOfType<Target>()) Object.Destroy(t.gameObject);
        });
        hud = UICanvas.Instance.transform;
        panel = hud.GetComponentInChildren<DialoguePanel>();
        // A known mug sprite lets tests compare, by reference, which sprite a trigger installs.
        panel.DialogueMug = Build.Art("Mug");
    }

    /// <summary>An object ahead of the zeppelin, built as a scene would be.</summary>
    static T Ahead<T>(float dx, System.Action<T> set = null) where T : Component {
        // The x offset is taken from the zeppelin at build time. Tests use 3 or 0 for objects the
        // zeppelin should fly into, and 500 for objects that are only fired by direct calls.
        return Built<T>(c => {
            c.transform.position = new Vector3(Zeppelin.transform.position.x + dx, 0, 0);
            if (set != null) set(c);
        });
    }

    /// <summary>
    /// Only the exact zero position counts, so a panel that is still sliding in or out reads as
    /// hidden.
    /// </summary>
    bool Shown { get { return ((RectTransform)panel.transform).anchoredPosition == Vector2.zero; } }

    /// <summary>
    /// Fails the test if the condition is not met within max seconds; otherwise returns the elapsed
    /// game time.
    /// </summary>
    static float Until(System.Func<bool> condition, float max) {
        float start = Time.time;
        Assert.True(Engine.RunUntil(condition, max));
        return Time.time - start;
    }

    Image Pic(string name, bool active = true) {
        // Pictures are parented to the HUD so that lessons and tests can find them by name through
        // hud.Find.
        Image i = Build.Picture(name, hud);
        i.gameObject.SetActive(active);
        return i;
    }

    // ------------------------------------------------------------ dialogue

    SimpleDialogueTrigger Zone(float dx, float duration, System.Action<SimpleDialogueTrigger> set = null) {
        // A zone has a box collider for the zeppelin to enter, a display duration, and optional
        // extra settings such as a follow-up zone.
        return Ahead<SimpleDialogueTrigger>(dx, d => {
            Build.Box(d.gameObject, 1, 100, true);
            d.dialogueDuration = duration;
            if (set != null) set(d);
        });
    }

    [Fact] // J100
    public void DialogueZoneShowsItsLineAndStartsTheNext() {
        Level();
        SimpleDialogueTrigger b = Zone(500, 5);
        // Timeline: zone a is entered within a second and shows for its 1 second. Zone b then
        // appears about 2 seconds after a appeared, which matches a's 2-second next timer. Zone b
        // stays for its own 5 seconds, and its collider is disabled even though the zeppelin never
        // reached it.
        SimpleDialogueTrigger a = Zone(3, 1, d => { d.nextDialogue = b.gameObject; d.nextDialogueTimer = 2; });
        Until(() => Shown, 1);
        // The zone turns its collider off on entry, so passing through it again cannot replay the
        // line.
        Assert.False(a.GetComponent<Collider2D>().enabled);
        Assert.True(Until(() => !Shown, 1.1f) > 0.9f);
        Assert.InRange(Until(() => Shown, 1.2f), 0.9f, 1.1f);
        Assert.False(b.GetComponent<Collider2D>().enabled);
        Assert.InRange(Until(() => !Shown, 5.2f), 4.9f, 5.1f);
    }

    [Fact] // J100
    public void DeadZeppelinEntersWithoutDialogue() {
        Level();
        // The zone at offset 0 is entered only after the zeppelin has died. Its collider still
        // switches off, but no line appears.
        Zeppelin.Die();
        SimpleDialogueTrigger a = Zone(0, 5);
        Engine.Run(0.5f);
        Assert.False(a.GetComponent<Collider2D>().enabled);
        Assert.False(Shown);
    }

    RandomDialogueTrigger Lines(string[] texts, System.Action<RandomDialogueTrigger> set = null) {
        return Ahead<RandomDialogueTrigger>(500, r => {
            r.dialogueTexts = texts;
            // Each line gets a mug and a voice named after its text, so an assert can tell by
            // asset which line was chosen.
            r.dialogueMugSprites = texts.Select(t => Build.Art("Mug." + t)).ToArray();
            r.dialogueVoices = texts.Select(t => Build.Sound("Voice." + t, 2)).ToArray();
            if (set != null) set(r);
        });
    }

    [Fact] // J101
    public void ChosenLineShowsWithItsMugAndVoice() {
        Level();
        RandomDialogueTrigger r = Lines(new[] { "a<br>b", "c" });
        r.SetSelectedDialogue(0);
        r.TriggerDialogue();
        // The "<br>" marker in the source text shows as a newline on the panel.
        Assert.Equal("a\nb", panel.dialogueText.text);
        Assert.Same(r.dialogueMugSprites[0], panel.DialogueMug);
        Assert.Contains(r.dialogueVoices[0], AudioSource.Played);
        Engine.Run(0.6f);
        Assert.True(Shown);
        // The panel hides 1.3 to 1.5 seconds after the 0.6 seconds already run, so the line stays
        // up for roughly 2 seconds in total.
        Assert.InRange(Until(() => !Shown, 2), 1.3f, 1.5f);
    }

    [Fact] // J101
    public void LineIndexIsClampedAndHandedToTheNext() {
        Level();
        RandomDialogueTrigger next = Lines(new[] { "x", "y", "z" }, r => r.dialogueVoices = new AudioClip[0]);
        RandomDialogueTrigger r1 = Lines(new[] { "a", "c" }, r => r.nextDialogue = next.gameObject);
        r1.SetSelectedDialogue(7);
        r1.TriggerDialogue();
        // The second call must not play the voice again; Assert.Single requires exactly one play
        // of that clip.
        r1.TriggerDialogue();
        Assert.Equal("c", panel.dialogueText.text);
        Assert.Single(AudioSource.Played, r1.dialogueVoices[1]);
        Engine.Run(2.1f);
        Assert.Equal("y", panel.dialogueText.text);
    }

    [Fact] // J101, J102
    public void DeadZeppelinGetsNoNewLine() {
        Level();
        RandomDialogueTrigger r = Lines(new[] { "a" });
        TargetDialogueTrigger t = Outcome();
        // A marker text proves that neither trigger below touches the panel.
        panel.DialogueText = "before";
        Zeppelin.Die();
        // One step lets the death take effect before either trigger is called.
        Engine.Step();
        r.TriggerDialogue();
        t.PlayDialogue(true);
        Engine.Run(0.6f);
        Assert.Equal("before", panel.dialogueText.text);
        Assert.False(Shown);
        Assert.DoesNotContain(AudioSource.Played, c => c.name.StartsWith("Voice"));
    }

    TargetDialogueTrigger Outcome(System.Action<TargetDialogueTrigger> set = null) {
        // The win side has a mug but no voice, and the fail side has a voice but no mug, so each
        // assert can tell which side ran.
        return Ahead<TargetDialogueTrigger>(500, t => {
            t.randomizeDialogue = true;
            t.onWinTexts = new[] { "win" };
            t.onWinMugSprites = new[] { Build.Art("Happy") };
            t.onFailTexts = new[] { "fail" };
            t.onFailVoices = new[] { Build.Sound("Voice", 2) };
            if (set != null) set(t);
        });
    }

    [Fact] // J102
    public void ObjectiveOrVerdictPicksTheMatchingLine() {
        Level();
        // The trigger waits for objective 3 and plays as soon as that objective's event arrives.
        Outcome(t => { t.objectiveId = 3; t.triggerImmediately = true; });
        var other = new GameObject("Other").AddComponent<PopBalloonsObjective>();
        other.id = 2;
        // An event for objective 2 must be ignored. After the id is changed to 3, the same event
        // plays the win line at once.
        Events.instance.Raise(new LevelObjectiveEvent { objective = other });
        Assert.NotEqual("win", panel.dialogueText.text);
        other.id = 3;
        Events.instance.Raise(new LevelObjectiveEvent { objective = other });
        Assert.Equal("win", panel.dialogueText.text);
        Engine.Run(0.6f);
        Assert.True(Shown);

        // A second trigger with no objective plays its fail line only when called directly, along
        // with its voice.
        TargetDialogueTrigger fail = Outcome();
        fail.PlayDialogue(false);
        Assert.Equal("fail", panel.dialogueText.text);
        Assert.Contains(fail.onFailVoices[0], AudioSource.Played);
    }

    [Fact] // J102
    public void FailLineWithoutVoiceStillShows() {
        Level();
        // An empty voice array must still let the fail text show.
        Outcome(t => t.onFailVoices = new AudioClip[0]).PlayDialogue(false);
        Assert.Equal("fail", panel.dialogueText.text);
    }

    [Fact] // J102
    public void FailLineIndexIsClampedToTheFailTexts() {
        Level();
        TargetDialogueTrigger t = Outcome(o => o.onWinTexts = new[] { "win", "won" });
        // Index 1 is valid for the two win texts, but the fail side has a single text, so the
        // index is clamped to 0.
        t.SetSelectedDialogue(1);
        t.PlayDialogue(false);
        Assert.Equal("fail", panel.dialogueText.text);
    }

    [Fact] // J102
    public void LevelsPanelStartsHiddenAndItsOutcomeLineCanFail() {
        PlayLevel();
        panel = UICanvas.Instance.GetComponentInChildren<DialoguePanel>();
        // The real level's panel starts parked at (0, -1080), not at the zero position that Shown
        // checks for.
        Assert.Equal(new Vector2(0, -1080), ((RectTransform)panel.transform).anchoredPosition);
        GameObject.Find("WinDialogue").GetComponent<TargetDialogueTrigger>().PlayDialogue(false);
        // Uses the level's own WinDialogue object; its fail line is "Oh no!".
        Assert.Equal("Oh no!", panel.dialogueText.text);
    }

    [Fact] // J102
    public void WinLineStartsTheWinFollowUp() {
        Level();
        RandomDialogueTrigger onWin = Lines(new[] { "well done" }, r => r.dialogueVoices = new AudioClip[0]);
        RandomDialogueTrigger onFail = Lines(new[] { "too bad" }, r => r.dialogueVoices = new AudioClip[0]);
        TargetDialogueTrigger t = Outcome(o => { o.nextDialogueOnWin = onWin.gameObject; o.nextDialogueOnFail = onFail.gameObject; o.nextDialogueTimer = 1; });
        // With follow-ups set for both outcomes, a win plays only the win follow-up, once the
        // 1-second next timer has passed.
        t.PlayDialogue(true);
        Engine.Run(1.1f);
        Assert.Equal("well done", panel.dialogueText.text);
    }

    // ------------------------------------------------------------ hints and the end

    [Fact] // J98
    public void HintGraphicsShowOnceEachAfterTheirDelays() {
        Level();
        // Hint graphics start out active; the assert below shows the trigger hides them until the
        // zeppelin crosses it.
        Image g0 = Pic("Hint0"), g1 = Pic("Hint1");
        Ahead<TutorialTrigger>(3, t => t.graphics = new[] {
            new TutorialTrigger.TutorialGraphic { graphic = g0, delay = 0 },
            new TutorialTrigger.TutorialGraphic { graphic = g1, delay = 10 },
        });
        Assert.False(g0.gameObject.activeSelf);
        // The first graphic has no delay, so it appears as the zeppelin crosses the trigger 3
        // units ahead.
        Until(() => g0.gameObject.activeSelf, 1);
        float crossed = Time.time;
        Engine.Run(0.15f);
        // 0.15 seconds after appearing, the graphic is midway through its fade, with alpha near
        // 0.5.
        Assert.InRange(g0.color.a, 0.4f, 0.6f);
        // The graphic is gone about 3.25 to 3.45 seconds after it appeared. It stays gone a second
        // later, which shows each graphic is displayed only once.
        Assert.InRange(Until(() => !g0.gameObject.activeSelf, 4), 3.1f, 3.3f);
        Engine.Run(1f);
        Assert.False(g0.gameObject.activeSelf);
        Until(() => g1.gameObject.activeSelf, 7);
        // The second graphic appears 10 seconds after the crossing, matching its delay.
        Assert.InRange(Time.time - crossed, 9.9f, 10.1f);
    }

    [Fact] // J97
    public void TutorialEndHidesTheHudThenLeavesForTheMenu() {
        Level();
        Ahead<TutorialEnd>(3);
        // Frames of 5 milliseconds catch the moment the state becomes Ended, while the score
        // display is still visible.
        Assert.True(Engine.RunUntil(() => Gc.gameState == GameState.Ended, 1, 0.005f));   // frames shorter than the HUD's delay
        Assert.True(UICanvas.Instance.scoreDisplay.gameObject.activeSelf);
        Engine.Run(0.05f);
        Assert.False(UICanvas.Instance.scoreDisplay.gameObject.activeSelf);
        // About 3 seconds after hiding the HUD, the selected level returns to 0, which is how the
        // test sees the return to the menu.
        Assert.InRange(Until(() => Gc.selectedLevel == 0, 4), 2.9f, 3.05f);
    }

    // ------------------------------------------------------------ flying and bombing lessons

    BombingTutorial Bombing(GameObject on, GameObject teleport) {
        // The lesson needs three kills. Its arrow picture starts hidden, and its panel has a
        // Number label that shows the count as "kills/needed".
        BombingTutorial b = on.AddComponent<BombingTutorial>();
        b.targetsToDestroy = 3;
        b.bombButtonArrow = Pic("BombButtonArrow", false).gameObject;
        b.teleportOnComplete = teleport;
        b.parallaxLayer = Find<ParallaxLayer>();
        b.aimAssistPrefab = Engine.Prefab("TrajectoryAssist", g => {
            g.AddComponent<LineRenderer>();
            // The trajectory assist prefab samples its line every 0.1 seconds.
            g.AddComponent<BombTrajectoryAssist>().timeStep = 0.1f;
        });
        RectTransform p = Build.Ui("BombTutorialPanel", hud, 600, 100, 1000, 0);
        Build.Label("Text", p);
        Build.Label("Number", p);
        return b;
    }

    /// <summary>
    /// An empty marker, used as the lesson start point and the teleport destination.
    /// </summary>
    static GameObject Spot(float x, float y) {
        var g = new GameObject("Spot");
        g.transform.position = new Vector3(x, y, 0);
        return g;
    }

    FlyingTutorial Flying() {
        // Each lesson has a panel with a banana picture and a text; the lesson later restyles both
        // when it is completed.
        foreach (string n in new[] { "HighAltitude", "LowAltitude", "Faster", "Slower" }) {
            RectTransform p = Build.Ui(n + "TutorialPanel", hud, 600, 100, -1000, 0);
            Build.Picture("Banana", p);
            Build.Label("Text", p);
        }
        // Arrows and altitude lines start hidden; the lessons turn them on one at a time.
        foreach (string n in new[] { "HighAltitudeLine", "LowAltitudeLine", "HighArrow", "LowArrow", "FasterArrow", "SlowerArrow" }) Pic(n, false);
        RectTransform hint = Build.Ui("ControlHintPanel", hud);
        Build.Picture("Arrow", hint);
        Build.ButtonNamed("OkButton", hint);
        Build.ButtonNamed("PauseButtonProxy", hint);
        RandomDialogueTrigger speech = Lines(new[] { "Now speed!" }, r => r.dialogueVoices = new AudioClip[0]);
        FlyingTutorial f = null;
        Engine.Build(() => {
            var go = new GameObject("Tutorial");
            f = go.AddComponent<FlyingTutorial>();
            f.id = 0;
            f.tutorialStartObject = Spot(Zeppelin.transform.position.x + 3, 0);
            // The climb lesson completes above 13 and the descent lesson below 10. The tests fly
            // to these values.
            f.highAltitude = 13;
            f.lowAltitude = 10;
            f.speedDialogue = speech;
            f.goldBanana = Build.Art("GoldBanana");
            f.teleportOnComplete = Spot(200, 8);
            f.parallaxLayer = Find<ParallaxLayer>();
            f.leftStick = Find<InControl.TouchStickControl>();
            f.touchCamera = Camera.main;
            f.whooshSound = Build.Add<AudioSource>(go, a => a.clip = Build.Sound("Whoosh"));
            // The bombing lesson sits on the same object and teleports to the same spot, (200, 8).
            Bombing(go, f.teleportOnComplete);
        });
        return f;
    }

    /// <summary>
    /// Holds an axis until the condition holds, within 8 seconds, then releases it so the next
    /// lesson starts from neutral input.
    /// </summary>
    static void Fly(string axis, float value, System.Func<bool> until) {
        Input.SetAxis(axis, value);
        Until(until, 8);
        Input.SetAxis(axis, 0);
    }

    static float Y { get { return Zeppelin.transform.position.y; } }
    static float Vx { get { return Zeppelin.GetComponent<Rigidbody2D>().velocity.x; } }
    GameObject Hud(string name) { return hud.Find(name).gameObject; }

    [Fact] // J95
    public void FlyingLessonsRunInTurnThenTeleport() {
        Level();
        FlyingTutorial f = Flying();
        // Order traced below: climb, descend, the speed dialogue, speed up, slow down, the lesson
        // completing, a paused control hint, then the teleport.
        Until(() => Hud("HighArrow").activeSelf, 1);
        Fly("Vertical", 1, () => Y > 13);
        // Once the climb is done, the descent arrow follows after about 1.5 seconds.
        Assert.InRange(Until(() => Hud("LowArrow").activeSelf, 2), 1.45f, 1.6f);
        Fly("Vertical", -1, () => Y < 10);
        Assert.InRange(Until(() => panel.dialogueText.text == "Now speed!", 3), 1.95f, 2.1f);
        Fly("Horizontal", 1, () => Vx > 9.5f);
        Fly("Horizontal", -1, () => Vx < 2.1f);
        // After speeding past 9.5 and dropping below 2.1, the lesson counts as complete about 2.5
        // seconds later.
        Assert.InRange(Until(() => done.Contains(f), 3), 2.45f, 2.6f);
        // About 1.5 seconds after completion, the control hint appears with time scale 0. Its OK
        // button restores time scale 1, and then the zeppelin is moved to x 200.
        Assert.InRange(Until(() => Time.timeScale == 0, 2), 1.45f, 1.6f);
        Assert.True(Hud("ControlHintPanel").activeSelf);
        Click(hud, "ControlHintPanel/OkButton");
        Engine.Step();
        Assert.Equal(1f, Time.timeScale);
        Until(() => Zeppelin.transform.position.x >= 200, 3);
        // After the teleport, the horizontal speed must be back near 7.
        Assert.InRange(Vx, 6.5f, 7.5f);
    }

    [Fact] // J95
    public void DoneLessonTurnsGoldAndThePauseProxyPauses() {
        Level();
        Flying();
        Until(() => Hud("HighArrow").activeSelf, 1);
        Fly("Vertical", 1, () => Y > 13);
        Engine.Run(1.8f);
        Transform high = hud.Find("HighAltitudeTutorialPanel");
        // A finished lesson swaps its banana for the gold sprite, turns its text green, hides its
        // arrow, and slides its panel from x -1000 to 1000.
        Assert.Equal("GoldBanana", high.Find("Banana").GetComponent<Image>().sprite.name);
        Assert.Equal(Color.green, high.Find("Text").GetComponent<Text>().color);
        Assert.False(Hud("HighArrow").activeSelf);
        Assert.Equal(1000f, ((RectTransform)high).anchoredPosition.x, 1);
        Fly("Vertical", -1, () => Y < 10);
        Until(() => Hud("FasterArrow").activeSelf, 3);
        Fly("Horizontal", 1, () => Vx > 9.5f);
        Fly("Horizontal", -1, () => Vx < 2.1f);
        Until(() => Time.timeScale == 0, 5);
        Scrollbar scroll = hud.Find("PausePanel/Scrollbar").GetComponent<Scrollbar>();
        // The scrollbar is set to 1 beforehand so the test can see the pause proxy reset it to 0.
        scroll.value = 1;
        // The proxy button pauses the game and closes the control hint in one press.
        Click(hud, "ControlHintPanel/PauseButtonProxy");
        Engine.Step();
        Assert.Equal(GameState.Paused, Gc.gameState);
        Assert.False(Hud("ControlHintPanel").activeSelf);
        Assert.Equal(0f, scroll.value);
    }

    /// <summary>
    /// Houses are placed 25 units apart, starting 20 units ahead of the zeppelin at height 2.
    /// </summary>
    static GameObject[] Houses(int n) { return Enumerable.Range(0, n).Select(i => House(new Vector3(Zeppelin.transform.position.x + 20 + 25 * i, 2)).gameObject).ToArray(); }

    BombingTutorial BombingLesson() {
        BombingTutorial b = null;
        Engine.Build(() => b = Bombing(new GameObject("Tutorial"), Spot(200, 8)));
        // One step lets the lesson start up before it is triggered directly, without the flying
        // lesson.
        Engine.Step();
        b.TriggerTutorial();
        return b;
    }

    string Count { get { return TextAt(hud, "BombTutorialPanel/Number"); } }

    [Fact] // J96
    public void BombingLessonCountsKillsThenTeleports() {
        Level();
        BombingTutorial b = BombingLesson();
        Engine.Step();
        Assert.True(b.bombButtonArrow.activeSelf);
        // Triggering the lesson shows the bomb arrow and enables a trajectory assist on the
        // zeppelin.
        Assert.True(Zeppelin.GetComponentInChildren<BombTrajectoryAssist>().enabled);
        // The kills come only after 4.1 seconds, because drops made too early are not counted.
        Engine.Run(4.1f);
        foreach (GameObject h in Houses(3)) DropOn(h);
        Assert.Equal("3/3", Count);
        // After the third kill, the lesson completes 1.1 to 1.4 seconds later, and the teleport to
        // x 200 follows 1.4 to 1.6 seconds after that.
        Assert.InRange(Until(() => done.Contains(b), 2), 1.1f, 1.4f);
        Assert.InRange(Until(() => Zeppelin.transform.position.x >= 200, 3), 1.4f, 1.6f);
    }

    [Fact] // J96
    public void EarlyKillsAndTreesDontCount() {
        Level();
        BombingLesson();
        GameObject[] houses = Houses(3);
        // This drop lands right after the trigger, before counting starts, so it must not count.
        DropOn(houses[0]);
        Engine.Run(3.6f);
        houses[1].tag = "tree";
        DropOn(houses[1]);
        // A target tagged "tree" is ignored, so the label stays empty until the first counted
        // kill.
        Assert.Equal("", Count);
        DropOn(houses[2]);
        Assert.Equal("1/3", Count);
    }
}
