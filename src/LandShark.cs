using UnityEngine;
using System;
using DG.Tweening;

/// <summary>
/// Boss truck with two extra middle wheels, an optional random throttle and a health bar that
/// tracks hit points.
/// </summary>
public class LandShark : ArmedTruck
{
    private Transform mMW1;
    private Transform mMW2;

    public bool crazyThrottle;
    private float maxHealth;
    public UnityEngine.UI.Image healthBar;
    private Color healthBarBaseColor;
    private Color healthBarFlash = new Color(1f, 0.5f, 0.5f);

    public float powerupDamageMultiplier = 0.75f; // how much less damage to take from powerups?

    public void Awake()
    {
        if (crazyThrottle)
        {
            InvokeRepeating("ChangeSpeed", 3, 3);
        }
        // Must be read before base.Awake so the full health from the prefab is the bar's maximum.
        maxHealth = hitPoints; // save the initial hit points that we have from the prefab
        if (healthBar != null)
        {
            healthBarBaseColor = healthBar.color; // save the original color of the health bar so that we can set it back
        }
        base.Awake();    // Assign most children
    }

    protected override void FindChildren()
    {
        base.FindChildren();

        for (int i = 0; i < _transform.childCount; i++)
        {
            var child = _transform.GetChild(i);

            mChildren[i] = child.gameObject;

            // The middle wheels are found by exact child name; if either is missing, MovingUpdate
            // throws.
            if (mChildren[i].name == "MiddleWheel1") mMW1 = child;
            if (mChildren[i].name == "MiddleWheel2") mMW2 = child;
        }
    }

    public override void MovingUpdate()
    {
        base.MovingUpdate();
        mMW1.Rotate(0f, 0f, -speed * 1.5f);
        mMW2.Rotate(0f, 0f, -speed * 1.5f);
    }

    void ChangeSpeed()
    {
        // The integer overload returns 6 to 12 inclusive.
        speed = UnityEngine.Random.Range(6, 13);
    }


    public override void DoApplyDamage(Damage damage)
    {
        if (damage.isPowerup)
            damage.strength = (int) (damage.strength * powerupDamageMultiplier);

        base.DoApplyDamage(damage);
        if (healthBar != null)
        {
            if (currentState != StateDead)
            {
                // maxHealth is a float, so this is a real fraction rather than integer division.
                healthBar.fillAmount = hitPoints / maxHealth; // set the health relative to the max HP value
                healthBar.color = healthBarBaseColor;
                // From() tweens from the flash colour back to the base colour.
                healthBar.DOColor(healthBarFlash, 0.3f).From();
            }
            else
            {
                healthBar.fillAmount = 0;
            }
        }
    }
}
