/*
 * Walks a spider vehicle that carries the villain. When a child named Ratcher is found, that child
 * is deactivated and a dummy copy inside the spider is shown instead. Walking then starts, with
 * speed polled from a rubber band. The spider moves only while a rider is aboard and drops it near
 * stopAtX. Zero hit points also drop it, then score, scatter the body and legs as physics pieces
 * and destroy the object after 3 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class RatcherSpider : GroundCrawler, RatcherVehicle
{
    /// <summary>
    /// Child index of the rider: -1 means none aboard, -2 means it was dropped at the end and the
    /// spider keeps walking.
    /// </summary>
    int ratcherIndex = -1;

    Animator mAnim;

    public AudioClip walkingSound;

    List<Transform> destroyableParts;

    [Header("RubberBand settings:")]
    RubberBand mRB;
    public RubberBandType rubberBand;

    List<SpriteRenderer> ratcherDummyParts;

    //hashed animation names:
    static readonly int mWalkingAnimation = Animator.StringToHash("Base Layer.SC_Walking4_baked");

    [Range(0.1f, 3.0f)]
    public float animationSpeedMultiplier = 1.5f;

    public float minimumSpeed = 1.0f;
    public float maximumSpeed = 12.0f;

    public override void Awake()
    {
        base.Awake();

        // Replaces the base active state's callbacks, so movement happens only through
        // WalkingUpdate.
        states[StateActive].onStateChange = null;
        states[StateActive].update = WalkingUpdate;

        mAnim = GetComponent<Animator>();

        //collect the destroyable parts:
        ratcherDummyParts = new List<SpriteRenderer>();
        destroyableParts = new List<Transform>();
        string[] names = new string[] { "Spine/Body", "RR_UpperLeg", "RL_UpperLeg", "FR_UpperLeg", "FL_UpperLeg" };
        foreach (string n in names) {
            destroyableParts.Add(_transform.Find(n));
        }

        //get the ratcher dummy:
        GameObject ratcherDummy = _transform.Find("Spine/Ratcher").gameObject;
        // All dummy renderers are collected once so HideRatcherDummy can toggle them together.
        SpriteRenderer[] all = ratcherDummy.GetComponentsInChildren<SpriteRenderer>();
        ratcherDummyParts.AddRange(all);
    }

    public override void Start()
    {
        base.Start();

        mRB = new RubberBand(_transform);
        mRB.rubberBand = rubberBand;
        mRB.minimumSpeed = minimumSpeed;
        mRB.maximumSpeed = maximumSpeed;

        // Runs after the base setup and the rubber band, so a villain aboard from the start walks
        // in the active state at the band's speed.
        FindRatcher();
    }

    public void StartWalking()
    {
        mAnim.CrossFade(mWalkingAnimation, 0.3f);
        StartCoroutine(SpeedUpdater());
    }

    public void HideRatcherDummy(bool hide = true)
    {
        foreach (SpriteRenderer p in ratcherDummyParts) {
            p.enabled = !hide;
        }
    }

    IEnumerator SpeedUpdater()
    {
        while (currentState == StateActive) {
            speed = mRB.CalcSpeed();
            mAnim.speed = animationSpeedMultiplier * mRB.animatorSpeed;
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void WalkingUpdate()
    {
        // With no rider the spider stands still.
        if (ratcherIndex == -1) {
            return;
        }
        MovingUpdate();
        if (ratcherIndex < 0) {
            return;
        }
        // With stopAtX 200 the rider is dropped once x passes 197. Setting -2 afterwards keeps
        // WalkingUpdate moving the spider but prevents a second drop.
        if (_transform.position.x > stopAtX - 3.0f) {
            MakeRatcherJumpOut();
            ratcherIndex = -2;
        }
    }

    public override void DoApplyDamage(Damage damage)
    {
        hitPoints -= damage.strength;

        if (OnDamageReceived != null) {
            OnDamageReceived(damage);
        }

        if (hitPoints <= 0) {
            // The rider is released before the state becomes dead, so it survives the spider.
            MakeRatcherJumpOut();

            if (currentStateCoroutine != null) {
                StopCoroutine(currentStateCoroutine);
            }

            SetState(StateDead);
            Events.instance.Raise(new ThingDeadEvent
            {
                thing = this,
                damage = damage
            });

            int score = GameController.instance.CalculateScore(damage, basePointValue, 1);
            ScorePopup popup = ObjectPool.GetObject(scoreTextPrefab, _transform.position).GetComponent<ScorePopup>();
            popup.ShowPopup(score, ScorePopupType.Score, damage);

            Explode();
            Destroy(gameObject, 3.0f);
        }
    }

    /// <summary>
    /// Finds the child named Ratcher, with the last match winning. Shows the dummy and starts
    /// walking if one is found, otherwise hides the dummy; returns whether a rider was found.
    /// </summary>
    public bool FindRatcher()
    {
        ratcherIndex = -1;

        for (int i = 0; i < _transform.childCount; i++) {
            Transform t = _transform.GetChild(i);
            GameObject go = t.gameObject;
            if (go.name == "Ratcher") {
                ratcherIndex = i;
            }
        }

        if (ratcherIndex != -1 && ratcherIndex < _transform.childCount) {
            HideRatcherDummy(false);
            StartWalking();
            // The real villain is hidden while the dummy rides; MakeRatcherJumpOut reactivates it.
            _transform.GetChild(ratcherIndex).gameObject.SetActive(false);
        } else {
            HideRatcherDummy();
        }

        return !(ratcherIndex == -1);
    }

    public void MakeRatcherJumpOut()
    {
        // Makes repeat calls harmless: after one drop the index is -1 or -2.
        if (ratcherIndex < 0) {
            return;
        }

        HideRatcherDummy();
        GameObject ratcher = _transform.GetChild(ratcherIndex).gameObject;
        ratcher.SetActive(true);
        ratcher.GetComponent<Ratcher>().JumpOut();

        ratcherIndex = -1;
    }

    public void PlayWalkingSound()
    {
        AudioSource source = AudioController.instance.Play(walkingSound, _transform.position, false, 1.0f);
        if (source != null) {
            source.volume = 0.3f;
            source.minDistance = 10.0f;
        }
    }

    void Explode()
    {
        mAnim.enabled = false;
        HideRatcherDummy();

        SpriteRenderer[] renderers = this.gameObject.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i < renderers.Length; i++) {
            // Moves every piece to the BehindBuildings sorting layer before the parts fly apart.
            renderers[i].sortingLayerName = "BehindBuildings";
        }

        foreach (Transform t in destroyableParts) {
            Rigidbody2D r = t.gameObject.AddComponent<Rigidbody2D>();

            // Matches the part found at Spine/Body, which is made heavier than the legs.
            if (t.gameObject.name == "Body") {
                r.mass = 2.0f;
            }

            // Pushes each part outward from the centre with the sideways part doubled, plus an
            // upward push. A part at offset (1, 0) gets (2, 0) + (0, 2) = (2, 2), scaled by a
            // random 0 to 175.
            Vector2 mo = (t.position - _transform.position).normalized;
            mo.x *= 2.0f;
            r.AddForce((mo + (Vector2.up * 2.0f)) * UnityEngine.Random.value * 175.0f);
            r.AddTorque(UnityEngine.Random.value * 720.0f);
        }
    }
}
