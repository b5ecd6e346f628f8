/*
 * Runs a hazard cloud that clears its damage handlers in its default, hovering and flying states.
 * It hovers until hoverTimer runs out, then flies at flyVector and counts mDischargeTimer down
 * toward lightning strikes. When the countdown passes zero and no strike is running, two
 * coroutines start together. ShootLightning blinks the cloud, fires the child Lightning, plays a
 * random sound and resets the timer. ShowWarningIcon keeps an animated icon below the cloud for as
 * long as mStriking stays set. Touching the Player-tagged object raises a CloudCollisionEvent and
 * drives the zeppelin down and then back up for zeppelinPlummetTime.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Raised on contact with the Player-tagged collider and carries the cloud involved.
/// </summary>
public class CloudCollisionEvent : GameEvent {
    public StormCloud cloud;
}

public class StormCloud : AerialHazard
{
    /// <summary>
    /// Horizontal argument passed to Zeppelin.Move on every frame of the plummet.
    /// </summary>
    public float zeppelinSpeedChange;
    public float zeppelinPlummetTime = 1;
    public float zeppelinPlummetForce = 12;
    public float lightningInterval = 5;
    public bool randomizeInterval = true;
    /// <summary>
    /// Strikes left: each ShootLightning subtracts one, and at zero FlyingUpdate does nothing.
    /// </summary>
    public int discharges = 1;
    public Color blinkColour1 = Color.yellow;
    public Color blinkColour2 = Color.black;
    public float warningTime = 1;
    [Range(0.1F, 1f)]
    public float strikingDuration = 0.25f;
    public LightningDischargeStyle style;
    public Sprite warningIcon;
    public int spritePoolIndex;
    public float lightningVolume = 0.8f;
    public AudioClip[] lightningSounds;

    /// <summary>
    /// Seconds until the next discharge; it counts down only in FlyingUpdate.
    /// </summary>
    private float mDischargeTimer;
    private Vector3 mTempV;
    private GameObject mZGO;
    private Zeppelin mZeppy;
    private Transform mZT;
    /// <summary>
    /// Set for the whole of ShootLightning; it blocks new strikes and keeps the warning icon loop
    /// alive.
    /// </summary>
    private bool mStriking;
    private Lightning mThunder;
    private GameObject mWIcon;
    private SpriteAnimator mIconAnimator;
    public override void Start()
    {
        base.Start();
        states[StateDefault].applyDamage = null;
        states[StateHovering].applyDamage = null;
        states[StateFlying].applyDamage = null;

        mZGO = GameController.instance.zeppelin.gameObject;

        if (mZGO == null)
        {
            throw new UnityException("Player Zeppelin not found.");
        }

        mZeppy = GameController.instance.zeppelin;
        mZT = mZGO.transform;
        if (randomizeInterval)
        {
            // The first discharge comes after a random 0.5–10 seconds, or after the full interval.
            mDischargeTimer = Random.Range(.5f, 10f);
        }
        else
        {
            mDischargeTimer = lightningInterval;
        }

        // Get a reference to the lightning bolt object
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);

            // Only the first child named "Lightning" is used; without one, mThunder stays null and
            // strikes only blink the cloud.
            if (child.name == "Lightning")
            {
                mThunder = child.GetComponent<Lightning>();
                mThunder.Initialize(true);
                break;
            }
        }

        if (warningIcon != null)
        {
            // The icon is a hidden child sorted high in Foreground, with a looping one-second
            // animation whose frames come from SpritePool.
            mWIcon = new GameObject("WarningIcon");
            mWIcon.transform.parent = this.transform;
            SpriteRenderer r = mWIcon.AddComponent<SpriteRenderer>();
            r.sprite = warningIcon;
            r.sortingLayerName = "Foreground";
            r.sortingOrder = 100;
            mIconAnimator = mWIcon.AddComponent<SpriteAnimator>();
            mIconAnimator.animationLength = 1;
            mIconAnimator.loop = true;
            SpritePool.SetAnimatorSprites(ref mIconAnimator, spritePoolIndex);
            mWIcon.transform.localPosition = Vector3.zero;
            mWIcon.SetActive(false);
        }
        if (AerialHazardController.Instance == null)
        {
            throw new UnityException("AerialHazardController.Instance is null.");
        }
    }

    public override void HoveringUpdate()
    {
        hoverTimer -= Time.deltaTime;

        if (hoverTimer < 0)
        {
            GetComponent<Rigidbody2D>().velocity = flyVector;
            SetState(StateFlying);
        }
    }

    public void OnEnable()
    {
        // When the object is enabled mid-flight, the flying velocity is applied again.
        if (currentState == StateFlying)
        {
            GetComponent<Rigidbody2D>().velocity = flyVector;
        }
    }

    public void OnDisable()
    {
        if (mWIcon != null)
        {
            mWIcon.SetActive(false);
        }
    }

    public override void FlyingUpdate()
    {
        if (discharges > 0)
        {
            // Once the zeppelin is dead, the bolt's collisions are disabled on every flying update
            // while discharges remain.
            if (Zeppelin.isDead && mThunder != null)
            {
                mThunder.DisableCollisions();
            }
            // do the lightning
            mDischargeTimer -= Time.deltaTime;
            if (mDischargeTimer < 0)
            {
                switch (style)
                {
                    case LightningDischargeStyle.Randomly:
                    default:
                        // If a strike is still running when the timer expires, the timer is
                        // re-armed instead. For example, lightningInterval 5 minus warningTime 1
                        // gives 4 seconds.
                        if (!mStriking)
                        {
                            StartCoroutine(ShootLightning());
                            StartCoroutine(ShowWarningIcon());
                        }
                        else if (randomizeInterval)
                        {
                            mDischargeTimer = Random.Range(1f, 10f);
                        }
                        else
                        {
                            mDischargeTimer = lightningInterval - warningTime;
                        }
                        break;
                    case LightningDischargeStyle.InFrontOfPlayer:
                        // A strike fires only while the cloud is more than 12 units right of the
                        // zeppelin; otherwise the timer stays below zero and fires as soon as that
                        // holds.
                        if (mZT.position.x + 12f < myTransform.position.x)
                        {
                            if (!mStriking)
                            {
                                StartCoroutine(ShootLightning());
                                StartCoroutine(ShowWarningIcon());
                            }
                            else if (randomizeInterval)
                            {
                                mDischargeTimer = Random.Range(1f, 3f);
                            }
                            else
                            {
                                mDischargeTimer = lightningInterval - warningTime;
                            }
                        }
                        break;
                    case LightningDischargeStyle.Predictable:
                        if (!mStriking)
                        {
                            StartCoroutine(ShootLightning());
                            StartCoroutine(ShowWarningIcon());
                            // When the strike ends, ShootLightning replaces this value with its
                            // own reset.
                            mDischargeTimer = lightningInterval - warningTime;
                        }
                        break;
                }
            }
        }
    }

    public override void FallingUpdate()
    {
        if (currentState != StateDead)
        {
            // Calls Die with 2 on every falling update while the state is anything but dead.
            Die(2f);
        }
    }

    IEnumerator ShowWarningIcon()
    {
        // A cloud without a warning sprite has no icon to show.
        if (mWIcon == null)
        {
            yield break;
        }
        Camera cam = Camera.main;

        // The top-left screen pixel converts to a world point on the camera's top edge.
        Vector3 topleft = new Vector3(0, cam.pixelHeight, 0);
        Vector3 outside = cam.ScreenToWorldPoint(topleft);

        mWIcon.SetActive(true);
        mIconAnimator.StartAnimation();
        while (mStriking)
        {
            outside = cam.ScreenToWorldPoint(topleft);

            // Places the icon 4 below the lower of the top edge and the cloud. With the cloud at y
            // 10 and the top edge at 8, the icon sits at 4; with the cloud at 3, it sits at -1.
            if (outside.y - 4 < myTransform.position.y - 4)
            {
                mWIcon.transform.position = new Vector3(myTransform.position.x, outside.y - 4, 0);
            }
            else
            {
                mWIcon.transform.position = new Vector3(myTransform.position.x, (myTransform.position.y - 4), 0);
            }

            yield return null;
        }
        // Reached once ShootLightning clears mStriking.
        mIconAnimator.StopAnimation();
        mWIcon.SetActive(false);
        yield break;
    }

    IEnumerator ShootLightning()
    {
        mStriking = true;
        discharges--;
        SpriteRenderer rendy = (SpriteRenderer)GetComponent<Renderer>();
        Color c = rendy.color;

        // Each pass waits a fifth of the remaining time, then one frame, so the blinks speed up.
        // With warningTime 1, the first wait is 0.2, leaving 0.8 minus one frame, and the next
        // wait is about 0.157.
        float t = warningTime;

        while (t > 0f)
        {
            rendy.color = blinkColour1;
            if (mWIcon != null)
            {
                // The icon is shown and hidden in step with the cloud's two blink colours.
                mWIcon.GetComponent<Renderer>().enabled = true;
            }
            yield return new WaitForSeconds(t / 5);
            t -= t / 5;
            
            rendy.color = blinkColour2;
            if (mWIcon != null)
            {
                mWIcon.GetComponent<Renderer>().enabled = false;
            }
            yield return null;
            t -= Time.deltaTime;

        }
        rendy.color = blinkColour1;

        // Holds blinkColour1 for one frame before the strike.
        yield return null;

        if (mThunder != null)
        {
            mThunder.Strike(strikingDuration);

            if (lightningSounds.Length > 0)
            {
                AudioSource s = AudioController.instance.Play(lightningSounds[Random.Range(0, lightningSounds.Length)], mThunder.transform.position, false, 1f);
                s.minDistance = 10;
                s.volume = lightningVolume;
            }
        }
        // The cloud keeps the blink colour 0.05 seconds after the strike, then returns to its
        // original colour.
        yield return new WaitForSeconds(0.05f);
        rendy.color = c;
        if (randomizeInterval)
        {
            // The next discharge comes after a random 1–3 seconds, or after lightningInterval.
            mDischargeTimer = Random.Range(1f, 3f);
        }
        else
        {
            mDischargeTimer = lightningInterval;
        }
        // Clearing the flag ends the ShowWarningIcon loop and allows the next strike.
        mStriking = false;
        yield break;
    }

    public override void OnCollision(Collider2D other)
    {
        // Only the airship counts; bombs, shots and birds pass through.
        if (!other.gameObject.CompareTag("Player"))
        {
            return;
        }
        Events.instance.Raise(new CloudCollisionEvent { cloud = this });
        // Each contact starts its own coroutine.
        StartCoroutine(MessUpZeppy());
    }

    IEnumerator MessUpZeppy()
    {
        float plummet = 0f;
        float elapsed = 0f;
        while (elapsed < zeppelinPlummetTime)
        {
            elapsed += Time.deltaTime;
            // In the first half, plummet drops by 0.11·force/time per frame; in the second half,
            // it rises by 0.1·force/time. With force 12 and time 1, that is -1.32 per frame, then
            // +1.2, so the result depends on the frame rate.
            if (elapsed < 0.5f * zeppelinPlummetTime)
            {
                plummet -= 0.11f * zeppelinPlummetForce / zeppelinPlummetTime;
            }
            else
            {
                plummet += 0.1f * zeppelinPlummetForce / zeppelinPlummetTime;
            }
            mZeppy.Move(zeppelinSpeedChange, plummet);
            yield return null;
        }
        yield break;
    }
}
