/*
 * Turns the death of the Target on the same object into an area explosion. Start subscribes only
 * when a Target exists, and the handler builds an AreaEffect carrying this component's damage
 * strength.
 */
using UnityEngine;

public class AreaExplosion : MonoBehaviour
{

	public float explosionRadius;
	public int damage;
	public float propagationSpeed;

	Target target;
	MainCamera mainCamera;

	public void Start()
	{
		target = GetComponent<Target>();

		if (target == null)
			return;

		mainCamera = FindObjectOfType(typeof(MainCamera)) as MainCamera;
		Events.instance.AddListener<TargetDeadEvent>(OnTargetDead);
	}

	public void OnDestroy()
	{
		if (Events.instance != null)
			Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
	}

	public void OnTargetDead(TargetDeadEvent e)
	{
		// Deaths of other targets are ignored; unsubscribing first lets the explosion fire only
		// once.
		if (e.target != target)
			return;

		Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);

		// The effect gets its own object so it can outlast this one; AreaEffect destroys that
		// object when it is done.
		GameObject areaEffect = new GameObject("AreaExplosion");
		areaEffect.transform.position = this.transform.position;
		AreaEffect effect = areaEffect.AddComponent<AreaEffect>();

		Damage damage = e.damage.Clone();
		damage.strength = this.damage;

		effect.Explode(explosionRadius, damage, propagationSpeed, e.target.ExplosionSound);

		mainCamera.Shake(0.4f, 0.75f);
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, explosionRadius);
	}
}
