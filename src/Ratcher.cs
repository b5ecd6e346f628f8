/*
 * Runs a ground villain through idle, running, stumbling and rolling states, each swapping the
 * animator clip and some starting a coroutine. While running it heads for the nearest vehicle
 * ahead. At a live vehicle it parents itself to it and raises an Enter checkpoint event. It leaves
 * through JumpOut, called by a spider vehicle or, for a building, when that building's
 * TargetDeadEvent arrives. Running speed comes from a rubber band polled by a coroutine, and
 * passing finalDestinationX deactivates the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Carries Enter when the villain boards a vehicle. It carries Exit when a reached vehicle is
/// already dead or a ridden building is destroyed. checkpointObject is that vehicle or building.
/// </summary>
public class RatcherCheckpointEvent : GameEvent
{
    public RatcherCheckpointType type;
    public GameObject checkpointObject;
}

[RequireComponent(typeof(Animator))]
public class Ratcher : GroundCrawler
{
    [Tooltip("Different vehicles for Mr. Ratcher to use along the way. NOTE: vehicle must inherit the RatcherVehicle interface.")]
    public GameObject[] vehicles;
    GameObject mNextVehicle;
    Transform mVT;

    [HideInInspector]
    public bool IsInVehicle = false;

    public float finalDestinationX;

    public bool stumble;
    /// <summary>
    /// Parallel to mRAX: stumbleAtX holds the trigger x positions and mRAX marks which have already
    /// fired; both have stumbleAtXSize entries.
    /// </summary>
    float[] stumbleAtX;
    int stumbleAtXSize;
    bool[] mRAX;
    bool mNoMoreStumbles = false;

    Target mBuilding;

    [Header("RubberBand settings:")]
    RubberBand mRB;
    public RubberBandType rubberBand;

    Animator mAnim;

    /// <summary>
    /// Keeps OnRunningStateChange from starting a second SpeedUpdater; clearing it also ends a
    /// running loop at its next tick.
    /// </summary>
    bool mSpeedUpdaterRunning = false;

    int StateIdle, StateStumbling, StateRunning, StateRolling;

    //hashed animation names:
    static string layerPrefix = "Base Layer.";
    static readonly int mRunningAnimation = Animator.StringToHash(layerPrefix + "Ratcher_Running2_baked");
    static readonly int mStumbleAnimation = Animator.StringToHash(layerPrefix + "Ratcher_Stumble3");
    static readonly int mIdleAnimation = Animator.StringToHash(layerPrefix + "Ratcher_Idle_baked");
    static readonly int mRollAnimation = Animator.StringToHash(layerPrefix + "Ratcher_ForwardRoll_baked");

    [Range(0.1f, 3.0f)]
    public float animationSpeedMultiplier = 1.0f;

    public float minimumSpeed = 1.0f;
    public float maximumSpeed = 12.0f;

    /// <summary>
    /// Builds its own state table instead of calling the base Awake. StateStopping and StateStopped
    /// both map to idle, so switching to either lands in the idle state.
    /// </summary>
    public override void Awake()
    {
        _rigidbody = GetComponent<Rigidbody2D>();
        states = new Dictionary<int, State>();

        StateDefault = AddState(new State());
        StateDead = AddState(new State());

        _transform = transform;

        StateIdle = AddState(new State
        {
            onStateChange = OnIdleStateChange,
            onTriggerEnter2D = ZeppelinTriggerEnter
        });

        StateStumbling = AddState(new State
        {
            onStateChange = OnStumblingStateChange
        });

        StateRunning = AddState(new State
        {
            onStateChange = OnRunningStateChange,
            update = MovingUpdate,
            onTriggerEnter2D = BombTriggerEnter
        });

        StateRolling = AddState(new State
        {
            onStateChange = OnRollingStateChange,
            update = MovingUpdate,
        });

        StateStopping = StateIdle;
        StateStopped = StateIdle;

        mAnim = GetComponent<Animator>();
    }

    public override void Start()
    {
        base.Start();

        mRB = new RubberBand(_transform);
        mRB.rubberBand = rubberBand;
        mRB.minimumSpeed = minimumSpeed;
        mRB.maximumSpeed = maximumSpeed;

        // Must run before the stumble positions are drawn, since that loop reads mVT to keep
        // stumbles away from the first vehicle.
        FindNextVehicle();

        mAnim.CrossFade(mIdleAnimation, 0.1f);

        SetState(StateIdle);

        if (stumble) {
            // The integer overload excludes the upper bound, giving 1 to 7 stumbles.
            stumbleAtXSize = UnityEngine.Random.Range(1, 8);
            stumbleAtX = new float[stumbleAtXSize];
            mRAX = new bool[stumbleAtXSize];
            mNoMoreStumbles = false;
            for (int i = 0; i < stumbleAtXSize; i++) {
                float newX = 0.0f;
                Vector3 vehiclePosition;
                do {
                    // From a start at x 100, each stumble lands between 110 and 600.
                    newX = _transform.position.x + UnityEngine.Random.Range(10.0f, 500.0f);
                    if (mVT == null) {
                        //if there is no vehicle to avoid we don't need to loop
                        break;
                    }
                    vehiclePosition = mVT.position;
                } while (Mathf.Abs(vehiclePosition.x - newX) < 20.0f);
                stumbleAtX[i] = newX;
            }
        } else {
            mNoMoreStumbles = true;
        }
    }

    void OnIdleStateChange()
    {
        mAnim.CrossFade(mIdleAnimation, 0.1f);
    }

    void OnStumblingStateChange()
    {
        mAnim.CrossFade(mStumbleAnimation, 0.1f);
        StartCoroutine(DoStumbling());
    }

    void OnRunningStateChange()
    {
        mAnim.CrossFade(mRunningAnimation, 0.1f);
        if (!mSpeedUpdaterRunning) {
            StartCoroutine(SpeedUpdater());
        }
    }

    void OnRollingStateChange()
    {
        mAnim.CrossFade(mRollAnimation, 0.1f);
        StartCoroutine(DoRatcherRoll());
    }

    IEnumerator DoStumbling()
    {
        // A stumble lasts 1.75 s, and the villain keeps moving along the ground at its current
        // speed before returning to running.
        float t = 1.75f;
        while (t > 0.0f)
        {
            t -= Time.deltaTime;
            yield return null;
            currentPosition = currentPosition + (Vector3.right * speed * Time.deltaTime);
            PlaceOnGround(true);
        }
        SetState(StateRunning);
    }

    IEnumerator DoRatcherRoll()
    {
        // Roll burst: speed 10 becomes 15, then is capped, e.g. to 12 with the default maximum.
        speed *= 1.5f;
        if (speed > maximumSpeed) {
            speed = maximumSpeed;
        }
        yield return new WaitForSeconds(0.6f);

        StartCoroutine(SpeedUpdater());
        SetState(StateRunning);
        // Re-enables the collider that BombTriggerEnter turned off, so bombs can trigger another
        // roll.
        GetComponent<Collider2D>().enabled = true;
    }

    public void ZeppelinTriggerEnter(Collider2D other)
    {
        if (other.gameObject.CompareTag("Player")) {
            SetState(StateRunning);
            // Destroying the trigger makes the player's arrival start the run only once.
            Destroy(startTrigger);
        }
    }

    public void BombTriggerEnter(Collider2D other)
    {
        if (other.gameObject.CompareTag("bomb")) {
            // Disabled so more bombs cannot restart the roll while it plays.
            GetComponent<Collider2D>().enabled = false;
            SetState(StateRolling);
        }
    }

    public void SetNextVehicle(GameObject vehicle)
    {
        // A null vehicle leaves mVT pointing at the old transform; MovingUpdate only reads mVT
        // while mNextVehicle is set.
        mNextVehicle = vehicle;
        if (vehicle != null) {
            mVT = vehicle.transform;
        }
    }

    public void JumpOut()
    {
        _transform.SetParent(null);
        // Resyncs currentPosition with the world position after unparenting, so ground movement
        // continues from where the vehicle left the villain.
        currentPosition = _transform.position;
        IsInVehicle = false;
        FindNextVehicle();
        SetState(StateRunning);
    }

    /// <summary>
    /// Chooses the closest vehicle at least 2 units ahead and less than 1000 units past that point.
    /// From x 50 with vehicles at 51, 60 and 80, the threshold is 52, so 60 is chosen. With none in
    /// range the target becomes null.
    /// </summary>
    void FindNextVehicle()
    {
        int vehicleCount = vehicles.Length;
        float newX = _transform.position.x + 2.0f;
        float bestX = newX + 1000.0f;
        int bestIndex = -1;
        for (int i = 0; i < vehicleCount; i++) {
            if (vehicles[i] != null) {
                float x = vehicles[i].transform.position.x;
                if (x < newX) {
                    continue;
                }
                if (x < bestX) {
                    bestX = x;
                    bestIndex = i;
                }
            }
        }
        if (bestIndex > -1 && bestIndex < vehicleCount) {
            SetNextVehicle(vehicles[bestIndex]);
        } else {
            SetNextVehicle(null);
        }
    }

    /// <summary>
    /// Polls the rubber band every 0.075 s for speed and animator speed; it ends when the state
    /// leaves running or the flag is cleared.
    /// </summary>
    IEnumerator SpeedUpdater()
    {
        mSpeedUpdaterRunning = true;
        while (currentState == StateRunning && mSpeedUpdaterRunning) {
            speed = mRB.CalcSpeed();
            mAnim.speed = animationSpeedMultiplier * mRB.animatorSpeed;
            yield return new WaitForSeconds(0.075f);
        }
        mSpeedUpdaterRunning = false;
    }

    /// <summary>
    /// Shared by running and rolling.
    /// </summary>
    public void MovingUpdate()
    {
        if (_transform.position.x > finalDestinationX) {
            // Inside a vehicle, only JumpOut is done here. Since x is still past the destination,
            // the next call takes the other branch and deactivates the villain.
            if (IsInVehicle) {
                JumpOut();
            } else {
                SetState(StateIdle);
                gameObject.SetActive(false);
            }
        } else {
            if (!IsInVehicle) {
                base.MovingUpdate();
                // Fires at most one stumble per frame, the first unused point already passed. The
                // used count only reaches stumbleAtXSize on a pass with no break, after which
                // checks stop.
                if ((stumble) && !mNoMoreStumbles) {
                    int usedStumbles = 0;
                    for (int i = 0; i < stumbleAtXSize; i++) {
                        if (mRAX[i]) {
                            usedStumbles++;
                        } else if (!mRAX[i]) {
                            if (_transform.position.x > stumbleAtX[i]) {
                                SetState(StateStumbling);
                                mRAX[i] = true;
                                break;
                            }
                        }
                    }
                    if (usedStumbles >= stumbleAtXSize) {
                        mNoMoreStumbles = true;
                    }
                }
                if (mNextVehicle != null) {
                    // Boarding happens within 1 unit either side of the vehicle's x.
                    if (_transform.position.x > mVT.position.x - 1.0f) {
                        if (_transform.position.x < mVT.position.x + 1.0f) {
                            IDamageable damageable = (IDamageable) mNextVehicle.GetComponent(typeof(IDamageable));
                            // A dead vehicle is skipped with an Exit event, and the search moves
                            // on to the next one ahead.
                            if (damageable.IsDead) {
                                Events.instance.Raise(new RatcherCheckpointEvent()
                                {
                                    type = RatcherCheckpointType.Exit,
                                    checkpointObject = mNextVehicle
                                });
                                mNextVehicle = null;
                                FindNextVehicle();
                            } else {
                                // Parenting lets the vehicle carry the villain. StopAllCoroutines
                                // ends speed polling, stumbling and rolling while aboard.
                                _transform.parent = mVT;
                                IsInVehicle = true;

                                mSpeedUpdaterRunning = false;
                                StopAllCoroutines();

                                Events.instance.Raise(new RatcherCheckpointEvent()
                                {
                                    type = RatcherCheckpointType.Enter,
                                    checkpointObject = mNextVehicle
                                });

                                // Anything without a RatcherSpider is treated as a building with a
                                // Target. The villain hides its renderers and freezes its
                                // animator, then waits for that target's death event.
                                RatcherVehicle vehicle = mNextVehicle.GetComponent<RatcherSpider>();
                                if (vehicle == null) {
                                    mBuilding = mNextVehicle.GetComponent<Target>();
                                    Events.instance.AddListener<TargetDeadEvent>(OnBuildingBlewUp);
                                    mNextVehicle = null;
                                    mAnim.enabled = false;
                                    EnableRenderers(false);
                                } else {
                                    // The spider locates this object among its children and
                                    // deactivates it, showing its own dummy until it calls
                                    // JumpOut.
                                    if (!vehicle.FindRatcher()) {
                                        Debug.LogError("Something went horribly wrong!", null);
                                    }
                                    mNextVehicle = null;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public void EnableRenderers(bool enable = true)
    {
        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer p in renderers) {
            p.enabled = enable;
        }
    }

    void OnBuildingBlewUp(TargetDeadEvent e)
    {
        // The reference check means only the ridden building releases the villain. The listener is
        // then removed so later deaths are ignored.
        if (object.ReferenceEquals(e.target, mBuilding)) {
            EnableRenderers();
            mAnim.enabled = true;
            JumpOut();
            Events.instance.Raise(new RatcherCheckpointEvent()
            {
                type = RatcherCheckpointType.Exit,
                checkpointObject = mBuilding.gameObject
            });
            Events.instance.RemoveListener<TargetDeadEvent>(OnBuildingBlewUp);
        }
    }
}
