/*
 * Completes the objective once the target's hit points fall below a percentage of the value they
 * had at Start, counting only hits of the required damage type. It subscribes to the target's
 * damage event and unsubscribes on completion or when destroyed.
 */
using UnityEngine;

public class DamageReceivedObjective : LevelObjective {

	[Tooltip("Target must have an IDamageable interface, i.e. it must be a Target, Thing, ChoppableTree or CageTriggerTarget.")]
	public GameObject target;
	public float hitpointPercentage;

	private IDamageable iDamageable;
	private int maxHitPoints;
	
	public DamageType requiredDamageType;

	public void Start() {
		iDamageable = (IDamageable)target.GetComponent(typeof(IDamageable));
		// If the target has no IDamageable, nothing is subscribed and the objective can never
		// complete.
		if (iDamageable == null) {
			return;
		}
		maxHitPoints = iDamageable.HitPoints;
		iDamageable.OnDamageReceived += DamageReceived;
	}

	public void DamageReceived(Damage damage) {
		// None accepts any damage type.
		if (requiredDamageType == DamageType.None || damage.type == requiredDamageType) {
			// With 200 hit points at Start and hitpointPercentage 25, the objective completes when
			// hit points drop below 50.
			if (iDamageable.HitPoints < maxHitPoints * (hitpointPercentage / 100)) {
				ObjectiveComplete();
				iDamageable.OnDamageReceived -= DamageReceived;
			}
		}
	}

	public void OnDestroy() {
		// Unsubscribes while the target still exists, active or not.
		if (iDamageable != null && target != null) {
			iDamageable.OnDamageReceived -= DamageReceived;
		}
	}
}
