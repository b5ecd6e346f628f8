/*
 * Drives one moshpit animal through four states added in Awake: running along the ground, banging
 * on a target, head-butting a falling bomb and climbing a target. Movement is kinematic and done
 * by hand with MovePosition and a velocity field, with gravity applied at twice the physics value.
 * Running picks up a target from a short forward ray and switches to climbing or banging, and
 * banging lasts until a death event for that target arrives. TargetBomb, HitBomb and Punch are
 * public entry points that start the bomb strike, finish it and damage the current target.
 */
using UnityEngine;

public class MoshpitAnimal : Thing
{
    private Vector3 velocity;
    private Rigidbody2D body;
    private Animator animator;
    private Transform trans;
    private bool isJumping;
    private LayerMask terrainMask, targetMask;

    internal int StateRunning;
    internal int StateBanging;
    internal int StateHeadBombing;
    internal int StateClimbing;

    /// <summary>
    /// Shared by every animal, so each one's sprites get a larger sorting offset than the previous
    /// animal's: the first gets +5, the next +10, and so on.
    /// </summary>
    public static int nextOrder = 5;
    private void SetSorting(string layer)
    {
        SpriteRenderer[] renderers = gameObject.GetComponentsInChildren<SpriteRenderer>();
        foreach (Renderer r in renderers)
        {
            r.sortingLayerName = layer;
            r.sortingOrder += nextOrder;
        }
        nextOrder += 5;
    }

    public override void Awake()
    {
        base.Awake();

        StateRunning = AddState(new State { onStateChange = StartRunning, update = RunningUpdate });
        StateBanging = AddState(new State { onStateChange = StartBanging });
        StateHeadBombing = AddState(new State { update = BombingUpdate });
        StateClimbing = AddState(new State { onStateChange = StartClimbing, update = ClimbingUpdate });

        trans = transform;
        animator = GetComponent<Animator>();
        SetSorting("Foreground");
        // terrainMask includes the Target layer, but FindTerrain only treats targets tagged
        // climbabletarget as ground.
        terrainMask = LayerMask.GetMask("Terrain", "Target", "Platform");
        targetMask = LayerMask.GetMask("Target", "Enemy");

        gameObject.layer = LayerMask.NameToLayer("Moshpit");

        // A kinematic body gets no gravity or forces from physics, so the update methods move it
        // themselves with MovePosition.
        body = gameObject.AddComponent<Rigidbody2D>();
        body.isKinematic = true;

        BoxCollider2D collider = gameObject.AddComponent<BoxCollider2D>();
        collider.offset = new Vector2(1.2f, 6.0f);
        collider.size = new Vector2(2.0f, 7.0f);
    }

    private static int[] runningAnimations = new int[] { Animator.StringToHash("GH_Running"), Animator.StringToHash("GH_Gallop") };
    private static int[] bangingAnimations = new int[]
    {
        Animator.StringToHash("GH_Punching4_baked"),
        Animator.StringToHash("GH_Punching5_baked"),
        Animator.StringToHash("GH_Punching6_baked"),
        Animator.StringToHash("GH_Punching7_baked"),
        Animator.StringToHash("GH_HeadOn_baked")
    };

    internal MonkeyMoshpit controller;
    private ParticleSystem dustCloud;

    public override void Start()
    {
        dustCloud = Instantiate(controller.dustCloudPrefab).GetComponent<ParticleSystem>();
        dustCloud.GetComponent<Renderer>().sortingLayerName = "Foreground";
        dustCloud.GetComponent<Renderer>().sortingOrder = Random.Range(2, 6);
        // Treats the prefab's own position as an offset from the animal, then parents the cloud so
        // it follows the animal.
        dustCloud.transform.position = transform.TransformPoint(dustCloud.transform.position);
        dustCloud.transform.parent = transform;

        animator.speed = Random.Range(0.8f, 1.2f);

        SetState(StateRunning);
    }
    internal IDamageable target;
    internal Vector3 targetPosition;

    public RubberBand RB;

    private void StartRunning()
    {
        target = null;
        animator.speed = Random.Range(0.8f, 1.2f);
        dustCloud.Play();
        animator.CrossFade(runningAnimations[Random.Range(0, runningAnimations.Length)], 0.2f, -1, Random.value);
        // speed depends of rubberband
        velocity.x = Random.Range(-controller.speedRange, controller.speedRange) + RB.CalcSpeed();
    }

    private bool FindTerrain(out float terrainY)
    {
        terrainY = -100;
        // Casts from 5 units above the animal down 20 units, which covers 5 above to 15 below, and
        // keeps the highest qualifying hit. -100 means no hit, so a false return leaves the animal
        // where it is for that frame.
        RaycastHit2D[] hits = Physics2D.RaycastAll(trans.position + Vector3.up * 5, -Vector2.up, 20, terrainMask);
        float hitY = -100;
        int terrainLayer = LayerMask.NameToLayer("Terrain");
        for (int i = 0; i < hits.Length; i++)
        {
            GameObject obj = hits[i].collider.gameObject;
            if (obj.layer == terrainLayer || obj.CompareTag("platform") || obj.CompareTag("climbabletarget"))
            {
                hitY = Mathf.Max(hitY, hits[i].point.y);
            }
        }
        if (hitY > -100)
        {
            terrainY = hitY + controller.terrainOffset;
            return true;
        }
        return false;
    }

    private Vector2 bombHeadOffset = new Vector2(0f, 3f);
    private float bombHeadTime = 0.35f;
    private int bombingStateHash = Animator.StringToHash("Base Layer.GH_HeadStrike");
    private int climbingStateHash = Animator.StringToHash("Base Layer.GH_Climb");
    private Vector2 climbHandOffset = new Vector2(1.2f, 2.5f);
    private float climbStartTime = 0.4f;

    private void RunningUpdate()
    {
        // find the terrain-top
        float terrainY;
        // When no ground is found the whole update is skipped, so the animal neither moves nor
        // falls.
        if (FindTerrain(out terrainY))
        {
            RaycastHit2D hit;
            Vector3 destination = trans.position;
            // Probes 1.2 units along a unit direction pointing right and down, starting one unit
            // above the feet, on the Target and Enemy layers; trees are ignored.
            hit = Physics2D.Raycast(
                trans.position + Vector3.up,
                new Vector2(0.81915f, -0.5736f),
                1.2f,
                targetMask);

            if (hit.collider != null && !hit.collider.CompareTag("tree"))
            {
                // A Target component is preferred; otherwise any Thing on the collider is used.
                target = hit.collider.GetComponent<Target>();
                if (target == null)
                {
                    target = hit.collider.GetComponent<Thing>();
                }
            }

            // Horizontal movement stops while a live target is in front, but the fall below still
            // runs.
            if (target == null || target.IsDead)
            {
                destination.x += velocity.x * Time.deltaTime;
            }

            // fall down
            velocity.y += Physics2D.gravity.y * 2f * Time.deltaTime;
            destination.y += velocity.y * Time.deltaTime;
            // Landing on the terrain height zeroes the vertical speed and ends a jump.
            if (destination.y < terrainY)
            {
                destination.y = terrainY;
                velocity.y = 0;
                isJumping = false;
            }
            body.MovePosition(destination);

            // While airborne, no target is engaged and no new jump or speed change is rolled.
            if (isJumping)
            {
                return;
            }
            if (target != null)
            {
                if (target is Target && ((Target)target).gameObject.CompareTag("climbabletarget"))
                {
                    climbTarget = hit.collider;
                    SetState(StateClimbing);
                    return;
                }
                if (target.IsDead == false)
                {
                    if (target is Target)
                    {
                        // Subscribes to the death event that matches the target's kind; the
                        // handler removes itself when that target dies and goes back to running.
                        Events.instance.AddListener<TargetDeadEvent>(OnTargetDead);
                    }
                    else
                    {
                        Events.instance.AddListener<ThingDeadEvent>(OnThingDead);
                    }
                    SetState(StateBanging);
                }
            }
            else if (Random.value < 0.002f)
            {
                // do a jump
                velocity.y = 8;
                isJumping = true;
            }
            else if (Random.value < controller.speedChangeFrequency)
            {
                // On each frame there is a speedChangeFrequency chance of a new speed: the
                // rubber-band speed plus a random spread of up to speedRange.
                velocity.x = Random.Range(-controller.speedRange, controller.speedRange) + RB.CalcSpeed();
            }
        }
    }

    void StartBanging()
    {
        dustCloud.Stop();
        animator.speed = 1;
        animator.CrossFade(bangingAnimations[Random.Range(0, bangingAnimations.Length)], 0.3f);
    }

    void OnTargetDead(TargetDeadEvent e)
    {
        // Compares plain object references, bypassing Unity's overloaded equality, so only this
        // exact target counts.
        if ((object)e.target == (object)target)
        {
            Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
            SetState(StateRunning);
        }
    }
    void OnThingDead(ThingDeadEvent e)
    {
        if ((object)e.thing == (object)target)
        {
            Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
            SetState(StateRunning);
        }
    }

    public void Punch()
    {
        if (target != null)
        {
            // targetPosition is in the animal's local space; TransformPoint turns it into the
            // world point used for the damage and the rubble effect.
            target.ApplyDamage(new Damage()
            {
                type = DamageType.Animal,
                position = trans.TransformPoint(targetPosition),
                strength = controller.damagePerHit
            });
            GameObject rubble = ObjectPool.GetObject("RubbleEffect", trans.TransformPoint(targetPosition), Quaternion.identity);
            ObjectPool.FreeObject(rubble, 1.5f);
        }
    }
    private Bomb targetBomb;
    private bool bombHit;

    public void TargetBomb(Bomb bomb, Vector2 bombVelocity)
    {
        // Only a running, grounded animal reacts to a bomb.
        if (currentState != StateRunning || isJumping)
        {
            return;
        }
        targetBomb = bomb;
        bombHit = false;

        Vector3 bombPosition = bomb.transform.position;

        // get the time to hit
        float discriminant = bombVelocity.y * bombVelocity.y -
            2 * Physics2D.gravity.y * (bombPosition.y - (trans.position.y + bombHeadOffset.y));
        // Solves bombY + vy·t + g·t²/2 = head height for t and takes the root that, with negative
        // gravity, is the later, descending crossing. Example: vy 0, bomb 4.905 above the head, g
        // -9.81: the discriminant is 96.24, its root 9.81, and hitTime 1.
        float hitTime =
            (-bombVelocity.y - Mathf.Sqrt(discriminant)) / Physics2D.gravity.y;
        // Less than 0.3 seconds is too soon to react; a bomb that never gets this low has a
        // negative discriminant and is let go too.
        if (discriminant < 0 || hitTime < 0.3f)
        {
            return;
        }

        Vector3 bombGrav = (Physics2D.gravity * hitTime * hitTime) / 2;
        Vector3 firstHit = bombPosition + (Vector3)bombVelocity * hitTime + bombGrav;
        // Works out to bombVelocity plus (bombPosition minus head position) divided by hitTime:
        // the straight-line speed that brings the head to where the bomb would be after hitTime
        // without gravity.
        Vector3 newVelocity = (firstHit - (trans.position + (Vector3)bombHeadOffset) - bombGrav) / hitTime;
        if (newVelocity.x > 12)
        {
            return;
        }
        velocity = newVelocity;
        // The strike clip is sped up when less than bombHeadTime + 0.2 seconds remain. With
        // hitTime 0.4 the speed is 0.35 / 0.2 = 1.75, and the 0.3 minimum caps it at 3.5.
        if (hitTime - 0.2f < bombHeadTime)
        {
            animator.speed = bombHeadTime / (hitTime - 0.2f);
        }
        else
        {
            animator.speed = 1;
        }
        animator.CrossFade(bombingStateHash, 0.2f);
        // sound for hitting the bomb with the head
        AudioController.instance.Play(controller.headButtSound, trans, false, 1);
        dustCloud.Stop();
        SetState(StateHeadBombing);
    }
    public void BombingUpdate()
    {
        // The animal moves in a straight line until HitBomb sets bombHit and falls from then on;
        // the state ends after 65 percent of the strike clip.
        if (bombHit)
        {
            // fall
            velocity.y += Physics2D.gravity.y * 2f * Time.deltaTime;
        }
        body.MovePosition(trans.position + velocity * Time.deltaTime);
        AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
        if (state.fullPathHash == bombingStateHash && state.normalizedTime > 0.65f)
        {
            SetState(StateRunning);
        }
    }

    public void HitBomb()
    {
        // Needs targetBomb from an earlier TargetBomb call; the bomb is knocked right and upward
        // at a random speed.
        var rigidBody = targetBomb.GetComponent<Rigidbody2D>();
        rigidBody.velocity = new Vector2(Random.Range(12f, 18f), Random.Range(2f, 10f));
        targetBomb.Owner = gameObject; // so can't injure animal
        bombHit = true;
        animator.speed = 1;
    }
    private UnityEngine.Collider2D climbTarget;

    public void StartClimbing()
    {
        animator.CrossFade(climbingStateHash, 0.1f);
        // Without a collider stored by RunningUpdate, the climb is dropped.
        if (climbTarget == null)
        {
            SetState(StateRunning);
            return;
        }
        // Aims the hand 2 units above the top of the target's renderer and sets the speed to get
        // there in climbStartTime + 0.1 seconds. Example: top 10, animal at 5 so the hand is at
        // 7.5; 4.5 units over 0.5 s gives 9 upward.
        float topY = climbTarget.GetComponent<Renderer>().bounds.max.y + 2;
        float distY = topY - (trans.position.y + climbHandOffset.y);
        velocity = new Vector2(0, distY / (climbStartTime + 0.1f));
    }

    public void ClimbingUpdate()
    {
        // just follow the animation
        body.MovePosition(trans.position + velocity * Time.deltaTime);
        // After climbStartTime + 0.1 seconds in this state, the upward move is swapped for the
        // sideways one below.
        AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
        // Ends after 75 percent of the climb clip, whether or not the top was reached; the clip
        // faded from is not counted.
        if (state.fullPathHash == climbingStateHash && state.normalizedTime > 0.75f)
        {
            SetState(StateRunning);
        }
        else if (Time.time > stateStartTime + climbStartTime + 0.1f)
        {
            // move right so land at a central position above the start one
            velocity = new Vector2(3f, 0);
        }
    }
}
