using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Flies the path the player drew at a steady speed, turned along its way, then keeps its last
/// heading. It blows up on the first target, enemy, tree or ground it meets, damaging what it hit
/// on behalf of its owner, and is gone once it leaves the view after its path.
/// </summary>
public class GuidedMissile : MonoBehaviour
{
	public float speed = 20f;
	public int strength = 100;
	public GameObject explosion;

	private GameObject owner;
	private List<Vector2> path;
	private int nextWaypoint;
	private Vector2 heading = Vector2.right;

	public void Launch(GameObject owner, List<Vector2> waypoints)
	{
		this.owner = owner;
		path = new List<Vector2>(waypoints);
		nextWaypoint = 1;
		transform.position = path[0];
	}

	public void Update()
	{
		if (path == null)
		{
			return;
		}
		Vector2 pos = transform.position;
		float step = speed * Time.deltaTime;
		while (step > 0 && nextWaypoint < path.Count)
		{
			Vector2 toNext = path[nextWaypoint] - pos;
			if (toNext.magnitude > step)
			{
				heading = toNext.normalized;
				pos += heading * step;
				step = 0;
			}
			else
			{
				if (toNext.magnitude > 0)
				{
					heading = toNext.normalized;
				}
				pos = path[nextWaypoint++];
				step -= toNext.magnitude;
			}
		}
		pos += heading * step;
		transform.position = pos;
		transform.rotation = Quaternion.FromToRotation(Vector3.right, heading);

		Vector3 viewport = Camera.main.WorldToViewportPoint(pos);
		if (nextWaypoint >= path.Count && (viewport.x < -0.5f || viewport.x > 1.5f || viewport.y < -0.5f || viewport.y > 1.5f))
		{
			Destroy(gameObject);
		}
	}

	public void OnTriggerEnter2D(Collider2D other)
	{
		GameObject hit = other.gameObject;
		if (path == null || !(hit.CompareTag("target") || hit.CompareTag("enemy") || hit.CompareTag("tree") || hit.CompareTag("terrain") || hit.CompareTag("platform")))
		{
			return;
		}
		IDamageable damageable = (IDamageable)hit.GetComponent(typeof(IDamageable));
		if (damageable != null)
		{
			damageable.ApplyDamage(new Damage {
				type = DamageType.Explosion,
				owner = owner,
				position = transform.position,
				startPosition = path[0],
				strength = strength,
				isPowerup = true
			});
		}
		if (explosion != null)
		{
			ObjectPool.GetObject(explosion, transform.position, Quaternion.identity);
		}
		path = null;
		Destroy(gameObject);
	}
}
