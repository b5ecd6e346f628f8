/*
 * Drives a ground vehicle left or right along the terrain profile sampled by GroundSensor, through
 * three states added on top of those from Thing: active movement, braking and stopped. Each frame
 * in the active state advances a target position in x, then PlaceOnGround derives the height and
 * tilt from the ground under two wheel points. Crossing stopAtX switches to braking, whose
 * coroutine eases speed toward zero before entering the stopped state. Start picks the first
 * state: managed crawlers are deactivated until Activate is called, and the others either start at
 * once or wait for the player to cross a generated trigger line. Every state routes damage to
 * DoApplyDamage, which flashes the sprites or, at zero hit points, scores, shows a popup and
 * destroys the object.
 */
using UnityEngine;
using System.Collections;


public class GroundCrawler : Thing
{
    // Thing states
    protected int StateActive;          // Moving along the ground
    protected int StateStopping;        // Approaching the stopping point, playing the brake sound
    protected int StateStopped;         // Stopped & rotating... waiting for the player

    public float speed;                         // Speed in world-space
    public bool waitsForZeppelin = false;       // Wait for a trigger to start?
    public float zeppelinTriggerX = 0f;         // X position to trigger the start

    public bool isManaged = false;              // Is this enemy created and managed by EnemyManager?

    public float stopAtX = 0f;                  // X position to stop
    public float brakeDuration;                 // How long does the braking sound play

    public Vector2 frontWheelOffset;
    public Vector2 backWheelOffset;
    public bool moveTransform = false;          // if false, use the physics engine for movement

    public int basePointValue = 200;
    public GameObject scoreTextPrefab;

    public string[] groundLayers = { "Terrain", "Platform" };

    protected GameObject startTrigger;
    protected LayerMask terrainMask;
    protected Transform _transform;
    protected Rigidbody2D _rigidbody;
    /// <summary>
    /// Driving coordinate: the movement code advances x, and PlaceOnGround rewrites y each time it
    /// runs.
    /// </summary>
    protected Vector3 currentPosition;          // Position we are going to move to
    protected float currentRotation;
    /// <summary>
    /// Running flash coroutine, or null when there is none; FlashSprite uses it to ignore calls
    /// while a flash is in progress.
    /// </summary>
    private Coroutine flashing = null;


    /// <summary>
    /// Editor markers 10 units tall around the crawler: green at the start trigger x when waiting
    /// is enabled, red at the stop x.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        if (waitsForZeppelin)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(new Vector2(zeppelinTriggerX, transform.position.y - 5), new Vector2(zeppelinTriggerX, transform.position.y + 5));
        }

        Gizmos.color = Color.red;
        Gizmos.DrawLine(new Vector2(stopAtX, transform.position.y - 5), new Vector2(stopAtX, transform.position.y + 5));
    }


    public override void Awake()
    {
        base.Awake();

        _transform = transform;
        _rigidbody = GetComponent<Rigidbody2D>();

        // The default state also takes damage, so a crawler waiting for its trigger or for
        // Activate can still be hurt.
        states[StateDefault].applyDamage = DoApplyDamage;

        // Only the active state has a per-frame update; the stopped state has none, so the crawler
        // stays where braking left it.
        StateActive = AddState(new State { 
            update = MovingUpdate,
            applyDamage = DoApplyDamage
        });
        // Entering this state runs Brake, which moves the crawler itself and then switches to
        // StateStopped.
        StateStopping = AddState(new State
        { 
            applyDamage = DoApplyDamage,
            onStateChangeCoroutine = Brake
        });
        StateStopped = AddState(new State
        { 
            applyDamage = DoApplyDamage
        });
    }

    public override void Start()
    {
        // Start from the placed position; PlaceOnGround keeps this x and replaces y.
        currentPosition = _transform.position;

        terrainMask = LayerMask.GetMask(groundLayers);

        // Snap with the transform here, before any physics step, so the crawler begins on the
        // ground and already tilted.
        PlaceOnGround(true);

        if (isManaged)
        {
            // Managed crawlers sit inactive in the default state until Activate puts them in
            // motion.
            SetState(StateDefault);
            gameObject.SetActive(false);
        }
        else if (waitsForZeppelin)
        {
            // Define the trigger
            startTrigger = new GameObject("EnemyStartTrigger");
            // The trigger is made a child of the crawler, so it is destroyed along with it.
            startTrigger.transform.parent = _transform;
            startTrigger.transform.position = new Vector3(zeppelinTriggerX, 0, 0);
            startTrigger.layer = LayerMask.NameToLayer("Level");

            EdgeCollider2D edge = startTrigger.AddComponent<EdgeCollider2D>();
            Vector2[] points = new Vector2[2];
            // EdgeCollider2D points are in the collider object's local space, so the world-space
            // ends of a vertical line from y -50 to 50 at zeppelinTriggerX are converted first.
            points[0] = startTrigger.transform.InverseTransformPoint(new Vector3(zeppelinTriggerX, -50f));
            points[1] = startTrigger.transform.InverseTransformPoint(new Vector3(zeppelinTriggerX, 50f));
            edge.points = points;
            edge.isTrigger = true;

            // Hooked on the default state only, so the trigger is handled only while the crawler
            // is waiting.
            states[StateDefault].onTriggerEnter2D = OnZeppelinTriggerEnter;
            SetState(StateDefault);
        }
        else
        {
            SetState(StateActive);
        }
    }

    /// <summary>
    /// Puts the crawler in motion and starts its ambient loop if a SoundSource with ambientSound is
    /// present.
    /// </summary>
    public virtual void Activate()
    {
        SetState(StateActive);

        SoundSource source = GetComponent<SoundSource>();

        if (source != null && source.ambientSound)
        {
            source.StartPlaying();  // start the sound playing
        }
    }

    /// <summary>
    /// Each wheel's y is the ground y at its x minus its offset's y; the body y is the mean of the
    /// two, and the tilt is the angle of the back-to-front wheel vector.
    /// </summary>
    protected void PlaceOnGround(bool useTransform = false)
    {
        Vector2 currentPositionV2 = currentPosition;
        Vector2 frontWheel = new Vector2(currentPositionV2.x,currentPositionV2.y);
        Vector2 backWheel = new Vector2(currentPositionV2.x, currentPositionV2.y);

        backWheel.x += backWheelOffset.x;
        backWheel.y = GroundSensor.Instance.GetY(backWheel.x) - backWheelOffset.y;

        frontWheel.x += frontWheelOffset.x;
        frontWheel.y = GroundSensor.Instance.GetY(frontWheel.x) - frontWheelOffset.y;

        // Example: front offset (1, -0.5) and back offset (-1, -0.5), with ground at 2 under the
        // front and 1 under the back, give wheels at 2.5 and 1.5, a body y of 2 and a tilt of
        // about 26.6 degrees.
        currentPositionV2.y = (frontWheel.y + backWheel.y) / 2;


        // Find the average wheel positions and point the vehicle in the right direction
        currentPosition = currentPositionV2;
        float angle;
        // Vector2.Angle is unsigned, so the sign comes from which wheel is higher: a higher front
        // wheel gives a positive, counter-clockwise tilt.
        if (backWheel.y < frontWheel.y)
        {
            angle = Vector2.Angle(frontWheel - backWheel, Vector2.right);
        }
        else
        {
            angle = -Vector2.Angle(frontWheel - backWheel, Vector2.right);
        }

        // The transform path moves at once; the rigidbody path applies the move on the next
        // physics step inside the simulation.
        if (useTransform)
        {
            _transform.position = currentPosition;
            _transform.rotation = Quaternion.Euler(0f, 0f, angle);
        }
        else
        {
            _rigidbody.MovePosition(currentPosition);
            _rigidbody.MoveRotation(angle);
        }
    }

    public void OnZeppelinTriggerEnter(Collider2D other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            SetState(StateActive);
            // Disabling the trigger stops further player entries from resetting the state once the
            // crawler is moving.
            startTrigger.SetActive(false);
        }
    }

    public void MovingUpdate()
    {
        // Each frame adds speed times frame time to x; a negative speed drives left.
        currentPosition += Vector3.right * speed * Time.deltaTime;  // using acceleration can make this frame-rate dependent

        PlaceOnGround(moveTransform);

        // The test reads the transform rather than currentPosition and depends on the sign of
        // speed: moving right stops past stopAtX, moving left stops once below it, and zero speed
        // never stops.
        if ((speed > 0f && _transform.position.x > stopAtX) || (speed < 0f && _transform.position.x < stopAtX))
        {
            SetState(StateStopping);
        }
    }

    /// <summary>
    /// Eases speed linearly from its value on entry to zero over brakeDuration, still moving and
    /// grounding the crawler each frame.
    /// </summary>
    IEnumerator Brake()
    {
        float stopTime = Time.time;
        float initialSpeed = speed;

        // With brakeDuration 0 the loop body never runs and the state switches at once.
        while (Time.time < stopTime + brakeDuration)
        {
            // Example: an initial speed of 6 and brakeDuration of 2 give a speed of 4.5 after 0.5
            // seconds; the speed field keeps the last eased value after the loop.
            speed = Mathf.Lerp(initialSpeed, 0f, (Time.time - stopTime) / brakeDuration);

            currentPosition += Vector3.right * speed * Time.deltaTime;  // using acceleration can make this frame-rate dependent
            PlaceOnGround(moveTransform);
            yield return null;
        }

        SetState(StateStopped);
    }

    /// <summary>
    /// hitPoints drops before OnDamageReceived listeners are told, so they see the new value even
    /// on a killing hit.
    /// </summary>
    public virtual void DoApplyDamage(Damage damage)
    {
        hitPoints -= damage.strength;

        if (OnDamageReceived != null)
        {
            OnDamageReceived(damage);
        }

        if (hitPoints <= 0)
        {
            // On death the state changes and ThingDeadEvent is raised before the score is worked
            // out and the object destroyed.
            SetState(StateDead);

            Events.instance.Raise(new ThingDeadEvent{ thing = this, damage = damage });

            // Calculate the score
            int scoreValue = GameController.instance.CalculateScore(damage, basePointValue);

            // Display the score
            Vector3 textStart = new Vector3(GetComponent<Renderer>().bounds.center.x, GetComponent<Renderer>().bounds.center.y + GetComponent<Renderer>().bounds.extents.y, 0.5f);
            // The popup is taken from the pool at the top centre of the renderer bounds, at z 0.5.
            GameObject text = ObjectPool.GetObject(scoreTextPrefab, textStart);
            ScorePopup popup = text.GetComponent<ScorePopup>();
            popup.ShowPopup(scoreValue, ScorePopupType.Score, damage);

            // Destroy the enemy
            Destroy(gameObject);
        }
        else
        {
            // A hit that doesn't kill tints the sprites red briefly.
            FlashSprite(Color.red);
        }
    }

    /// <summary>
    /// Starts a flash only when none is running; hits during the 0.1 second flash are not queued.
    /// </summary>
    public void FlashSprite(Color color)
    {
        if (flashing == null)
        {
            flashing = StartCoroutine(CoFlashSprite(color));
        }
    }

    IEnumerator CoFlashSprite(Color color)
    {
        SpriteRenderer[] renderers = _transform.GetComponentsInChildren<SpriteRenderer>();

        if (renderers.Length > 0)
        {
            // Reading material gives the first renderer its own material instance; the colour
            // saved here is restored after the wait.
            Color origColor = renderers[0].material.color;
            Material mat = renderers[0].material;

            mat.color = color;
            // The other child renderers are switched to that same material so the tint shows on
            // all of them, and they keep it after the flash.
            for (int i = 1; i < renderers.Length; i++)
            {
                renderers[i].sharedMaterial = mat;
            }
            yield return new WaitForSeconds(0.1f);
            mat.color = origColor;
        }

        // Cleared even when no SpriteRenderer exists, so later flashes can start.
        flashing = null;
    }
}
