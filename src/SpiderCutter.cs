/*
 * Drives a ground enemy that walks right and casts a short ray ahead of it on the Target layer
 * each walking update. When the ray hits a live object tagged "tree", it stops and enters a
 * cutting state. That state's coroutine plays the cutting animation, turns on the lasers,
 * particles and a looping sound, and damages the tree once per frame until it dies, then resumes
 * walking. Damage lowers hit points, and at zero or below the enemy stops its effects, raises a
 * death event, shows a score popup and flings its limbs apart. The laser audio source is shared by
 * cutting, death and OnDestroy, and each path nulls it after stopping the loop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpiderCutter : GroundCrawler
{
    /// <summary>
    /// Local position of the cutting particles, and the fallback for treeCollisionOffset.
    /// </summary>
    public Vector2 cutterOffset;
    public AudioClip walkingSound;
    public AudioClip cuttingSound;
    public float walkingAnimationSpeed;
    /// <summary>
    /// The y value raises the ray's start above the pivot, and x is the ray length to the right; a
    /// zero vector means cutterOffset is used.
    /// </summary>
    public Vector2 treeCollisionOffset;

    private Animator _animator;
    private Collider2D _collider2D;
    private int walkAnimation;
    private int cutAnimation;
    private GameObject frickinLasers;
    private LayerMask targetMask;
    private ParticleSystem cuttingEffect;
    /// <summary>
    /// State index returned by AddState in Awake.
    /// </summary>
    private int StateCutting;
    /// <summary>
    /// Set by WalkingUpdate just before switching to cutting, and read by the StartCutting loop.
    /// </summary>
    private Target tree;
    private List<Transform> destroyableParts;
    /// <summary>
    /// Holds the looping cutting sound; it is non-null only between the start of a cut and its end
    /// or the enemy's death.
    /// </summary>
    private AudioSource audioSourceOfLaser;
    private void OnDestroy()
    {
        // Returns early while GameController reports the scene ending, or when no cutting loop is
        // playing.
        if (GameController.sceneEnding || audioSourceOfLaser == null) {
            return;
        }

        AudioController.instance.StopLoop (audioSourceOfLaser);
        audioSourceOfLaser = null;
    }

    public override void Awake () 
    {
        base.Awake();
        _transform = transform;
        _animator = GetComponent<Animator>();
        _collider2D = GetComponent<Collider2D>();
        walkAnimation = Animator.StringToHash("SC_Walking4_baked");
        cutAnimation = Animator.StringToHash("SC_Base_baked");
        states[StateActive].onStateChange = StartWalking;
        states[StateActive].update = WalkingUpdate;
        frickinLasers = _transform.FindChild("FrickinLasers").gameObject;
        cuttingEffect = _transform.FindChild("CuttingEffect").GetComponent<ParticleSystem>();
        cuttingEffect.GetComponent<Renderer>().sortingLayerName = "Foreground";
        cuttingEffect.transform.localPosition = cutterOffset;

        foreach (Transform part in cuttingEffect.transform)
        {
            part.GetComponent<Renderer>().sortingLayerName = "Foreground";
            part.GetComponent<Renderer>().sortingOrder = 1;
        }

        // A zero vector counts as unset: with cutterOffset (1.5, 0.8), the ray starts 0.8 above
        // the pivot and reaches 1.5 to the right.
        if (treeCollisionOffset == Vector2.zero) {
            treeCollisionOffset = cutterOffset;
        }

        targetMask = LayerMask.GetMask("Target");
        // The cutting state has a damage handler and an entry coroutine but no per-frame update,
        // so the enemy stands still while cutting.
        StateCutting = AddState(new State {
            applyDamage = DoApplyDamage,
            onStateChangeCoroutine = StartCutting
        });

        destroyableParts = new List<Transform>();
        string[] partNames = new string[] {
            "Spine",
            "Spine/UpperArm",
            "Spine/UpperArm/LowerArm",
            "RR_UpperLeg",
            "RL_UpperLeg",
            "FR_UpperLeg",
            "FL_UpperLeg",
        };

        foreach (string partName in partNames) {
            destroyableParts.Add(_transform.Find(partName));
        }
    }

    public override void DoApplyDamage (Damage damage) 
    {
        hitPoints -= damage.strength;
        if (OnDamageReceived != null) {
            OnDamageReceived(damage);
        }

        if (hitPoints > 0)
        {
            FlashSprite(Color.red);
        }
        else
        {
            // If the cut is running, stopping it first keeps it from damaging the tree further or
            // setting the walking state after death.
            if (currentStateCoroutine != null) {
                StopCoroutine(currentStateCoroutine);
            }

            SetState (StateDead);
            Events.instance.Raise(new ThingDeadEvent { thing = this, damage = damage });

            frickinLasers.SetActive(false);
            cuttingEffect.Stop ();
            if (audioSourceOfLaser != null) {
                AudioController.instance.StopLoop (audioSourceOfLaser);
                audioSourceOfLaser = null;
            }

            int pointsEarned = GameController.instance.CalculateScore (damage, basePointValue, 1);
            ScorePopup popup = ObjectPool.GetObject (scoreTextPrefab, _transform.position).GetComponent<ScorePopup> ();
            popup.ShowPopup (pointsEarned, ScorePopupType.Score, damage);
            Explode();
            // Destruction waits 3 seconds, so the pieces flung by Explode stay visible for that
            // long.
            Destroy(gameObject, 3f);
        }
    }

    public void StartWalking ()
    {
        _animator.CrossFade(walkAnimation, 0.3f);

        // Only a positive speed overrides; zero leaves the animator at the 1 that StartCutting may
        // have set.
        if (walkingAnimationSpeed > 0f) {
            _animator.speed = walkingAnimationSpeed;
        }
    }

    public void WalkingUpdate ()
    {
        RaycastHit2D treeHit = Physics2D.Raycast(_transform.position + Vector3.up
            * treeCollisionOffset.y, Vector2.right, treeCollisionOffset.x, targetMask);

        if (treeHit.collider != null && treeHit.collider.CompareTag("tree"))
        {
            tree = treeHit.collider.GetComponent<Target>();

            // A dead tree is ignored, so the code falls through to MovingUpdate and the enemy
            // walks past it.
            if (tree.IsDead == false)
            {
                SetState(StateCutting);
                // Velocity is cleared after the state change so the enemy halts at the tree.
                _rigidbody.velocity = Vector2.zero;
                return;
            }
        }

        MovingUpdate();
    }

    public void PlayWalkingSound ()
    {
        // The play call may return null, so volume and distance are applied only when a source
        // comes back.
        AudioSource soundOfWalking = AudioController.instance.Play (walkingSound, _transform.position, false, 1f);
        if (soundOfWalking != null) {
            soundOfWalking.volume = 0.3f;
            soundOfWalking.minDistance = 10f;
        }
    }

    public IEnumerator StartCutting ()
    {
        _animator.CrossFade(cutAnimation, 0.5f);
        _animator.speed = 1f;
        // The wait matches the 0.5 second crossfade before the lasers appear.
        yield return new WaitForSeconds(0.5f);        
        frickinLasers.SetActive(true);
        cuttingEffect.Play();

        // This guard prevents a second loop from starting if one is already held.
        if (audioSourceOfLaser == null) {
            audioSourceOfLaser = AudioController.instance.Play (cuttingSound, _transform.position, true, 1f);
            if (audioSourceOfLaser != null) {
                audioSourceOfLaser.volume = 0.3f;
                audioSourceOfLaser.minDistance = 10f;
            }
        }

        Damage cutterDamage = new Damage {
            type = DamageType.Woodcutter,
            owner = gameObject,
            position = _transform.position,
            strength = 1
        };

        // Applies strength 1 once per frame until the tree reports itself dead.
        while (tree.IsDead == false)
        {
            tree.ApplyDamage(cutterDamage);
            yield return null;
        }

        frickinLasers.SetActive(false);
        cuttingEffect.Stop();

        if (audioSourceOfLaser != null) {
            AudioController.instance.StopLoop (audioSourceOfLaser);
            audioSourceOfLaser = null;
        }

        // Returns to walking; the next ray still hits the dead tree, which is skipped, so the
        // enemy moves on.
        SetState(StateActive);
    }

    private void Explode ()
    {
        // With the animator and collider off, the bones are no longer posed and no further hits
        // register.
        _animator.enabled = false;
        _collider2D.enabled = false;

        SpriteRenderer[] renderers = gameObject.GetComponentsInChildren<SpriteRenderer>();

        for (int i = 0; i < renderers.Length; i++) {
            renderers [i].sortingLayerName = "BehindBuildings";
        }

        foreach (Transform part in destroyableParts)
        {
            Rigidbody2D rb2d = part.gameObject.AddComponent<Rigidbody2D>();

            if (part.gameObject.name == "Spine") {
                rb2d.mass = 2f;
            }

            // This is the unit direction from the body to the part, with x doubled, plus 2 up,
            // scaled by a random 0–175. For example, a part straight left gives (-2,0)+(0,2) =
            // (-2,2), which becomes (-175,175) at Random.value 0.5.
            Vector2 force = (part.position - _transform.position).normalized;
            force.x *= 2f;
            rb2d.AddForce((force + Vector2.up * 2f) * Random.value * 175f);
            // Adds a random spin of 0–720.
            rb2d.AddTorque(Random.value * 720f);
        }
    }
}
