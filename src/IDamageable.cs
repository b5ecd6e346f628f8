/*
 * Contract for objects that take Damage: hit points, a death flag, a sound and a damage callback.
 */
using UnityEngine;

public interface IDamageable
{
	int HitPoints { get; }

	bool IsDead { get; }
	
	void ApplyDamage(Damage damage);
	
	AudioClip ExplosionSound { get; }

	DamageReceivedDelegate OnDamageReceived { get; set; }
}
