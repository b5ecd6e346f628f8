/*
 * Drives one animal of a herd. When play first starts, it either runs off at once or, if it has
 * enclosure targets, waits until one of them dies. Running moves it left along the ground until it
 * is well off screen, then destroys it. A lethal hit in the default or running state removes it
 * with a moo, a ThingDeadEvent and a score popup. Each animal gets a random speed factor, and a
 * shared static counter staggers sorting orders across the herd.
 */
using System.Collections;
using UnityEngine;

public class Bovine : Thing
{
    public int basePointValue = 10;

    public GameObject scoreTextPrefab;
    public AudioClip[] mooSounds;

    public string runStateName;
    private int mRunningAnimation = 0;

    public float speed;
    public float terrainOffset = 0.0f;
    public Target[] enclosure;
    private int enclosureSize = 0;
    private float randomness;
    private Animator mAnim;
    private int StateRunning;
    private Transform myTransform;

    /// <summary>
    /// Sorting-order offset added by the next SetSorting call. Awake resets it to 10 and each
    /// SetSorting call adds 10, so animals set up in turn get +10, +20, +30 and so on.
    /// </summary>
    public static int nextOrder = 10;

    public override void Awake()
    {
        base.Awake();
        nextOrder = 10;
        StateRunning = AddState(new Thing.State
        {
            onStateChangeCoroutine = RunAway,
            applyDamage = DoApplyDamage
        });

        states[StateDefault].applyDamage = DoApplyDamage;
    }

    public override void Start()
    {
        base.Start();
        myTransform = transform;

        mRunningAnimation = Animator.StringToHash(runStateName);
        // Cached once; an empty enclosure makes the animal run as soon as play starts.
        enclosureSize = enclosure.Length;

        // Randomly sets speed and animation rate between +/- 30%
        randomness = Random.Range(0.7f, 1.3f);
        mAnim = GetComponent<Animator>();
        // Example: a speed of 5 with a factor of 1.2 gives 6 units per second, and the animation
        // plays 20% faster to match.
        speed *= randomness;
        mAnim.speed *= randomness;

        // Make sure the whole heard subscribes order
        // (Or it would itnerleave otherwise)
        SetSorting("Animals");

        Events.instance.AddListener<GameStateChangedEvent>(OnStateChanged);
    }

    public void OnStateChanged(GameStateChangedEvent e)
    {
        if (e.state == GameState.Playing)
        {
            if (enclosureSize == 0)
            {
                SetState(StateRunning);
            }
            else
            {
                Events.instance.AddListener<TargetDeadEvent>(OnTargetDead);
            }
            Events.instance.RemoveListener<GameStateChangedEvent>(OnStateChanged);
        }

    }

    void PlayMoo()
    {
        if (mooSounds.Length > 0)
        {
            var source = AudioController.instance.Play(mooSounds[Random.Range(0, mooSounds.Length)], transform.position, false, 1f);
            if (source != null)
            {
                source.minDistance = 10f;
                source.volume = 0.4f;
            }
        }
    }

    /// <summary>
    /// A non-lethal hit only lowers hitPoints and notifies OnDamageReceived. A lethal one tears
    /// down in order: stop listening, stop the running coroutine so it cannot move or destroy the
    /// object again, switch to the dead state, announce, score and show the popup.
    /// </summary>
    public void  DoApplyDamage(Damage damage)
    {
        hitPoints -= damage.strength;
        if (OnDamageReceived != null)
        {
            OnDamageReceived(damage);
        }
        if (hitPoints > 0)
        {
            return;
        }

        Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);


        if (currentStateCoroutine != null)
        {
            StopCoroutine(currentStateCoroutine);
        }
        
        // this changes events to not go any further
        SetState(StateDead);

        // these show points and send messages saying the animal is dead
        Events.instance.Raise(new ThingDeadEvent() { thing = this, damage = damage });

        PlayMoo();

        int score = GameController.instance.CalculateScore(damage, basePointValue, 1);

        // figure out end point
        BoxCollider2D bc = GetComponent<BoxCollider2D>();
        Vector3 pos = new Vector3(bc.bounds.center.x,  bc.bounds.center.y + bc.bounds.extents.y, 0.5f);
        ScorePopup popup = ObjectPool.GetObject(scoreTextPrefab, pos).GetComponent<ScorePopup>();
        popup.ShowPopup(score, ScorePopupType.Score, damage);
        Destroy(gameObject);
    }


    void OnTargetDead(TargetDeadEvent e)
    {

        for (int i = 0; i < enclosureSize; i++)
        {
            // Matched by reference, so only one of this animal's own enclosure targets frees it;
            // the listener is dropped on the first match.
            if (ReferenceEquals(e.target, enclosure[i]))
            {
                SetState(StateRunning);
                Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
                break;
            }
        }
    }

    // Herd movement

    void SetSorting(string layer)
    {
        var renderers = gameObject.GetComponentsInChildren<SpriteRenderer>();
        foreach (var r in renderers)
        {
            r.sortingLayerName = layer;
            r.sortingOrder += nextOrder;
        }
        nextOrder += 10;
    }

    IEnumerator RunAway()
    {
        PlayMoo();
        Events.instance.Raise(new AnimalFreeEvent { animal = gameObject });
        // A random normalized start time keeps the herd's running cycles out of step.
        mAnim.CrossFade(mRunningAnimation, 0.1f, -1, Random.value);
        Camera maincamera = Camera.main;

        // while on screen
        while (maincamera.WorldToScreenPoint(myTransform.position).x > -Screen.width / 4)
        {
            Vector3 pos = myTransform.position;
            pos.x -= speed * Time.deltaTime;
            pos.y = terrainOffset + GroundSensor.Instance.GetY(myTransform.position.x);
            myTransform.position = pos;

            yield return null;
        }
        Destroy(gameObject);
    }
}
