/*
 * Hides this object's renderer once its Target's hit points reach zero or below after a hit, then
 * unsubscribes so this happens only once.
 */
using UnityEngine;

public class MagicMovingOuthouseHack : MonoBehaviour {

	Target target;

	// Use this for initialization
	void Start () 
	{
		target = GetComponent<Target>();
		target.OnDamageReceived += OnDamage;
	}
	
	void OnDestroy()
	{
		if (target != null)
			target.OnDamageReceived -= OnDamage;
	}

	private void OnDamage(Damage damage)
	{
		if (target.HitPoints <= 0)
		{
			GetComponent<Renderer>().enabled = false;
			target.OnDamageReceived -= OnDamage;
		}
	}
}
