/*
 * A target that, when a hit would be lethal, removes its cable anchor and raises a CageOpenEvent
 * before the normal damage handling runs.
 */
using UnityEngine;

public class CageTriggerTarget : Target, IDamageable
{

    override public void ApplyDamage(Damage damage)
    {
        if (isDead == false)
        {
            if (hitPoints <= damage.strength)
            {
                Transform triggerAnchor = transform.Find("CableAnchor");
                if (triggerAnchor != null)
                {
                    Destroy(triggerAnchor.gameObject);
                }

                Events.instance.Raise(new CageOpenEvent() { cageController = gameObject });
            }
        }
        base.ApplyDamage(damage);
    }
}
