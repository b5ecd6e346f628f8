using UnityEngine;
using System.Collections;

/// <summary>
/// An animal kept in a cage: once the cage door is fully open it is free, raises AnimalFreeEvent
/// and runs left along the ground until it is a quarter of a screen past the left edge.
/// </summary>
public class CagedAnimal : MonoBehaviour
{
	public float speed = 4f;
	public float terrainOffset;

	private bool free;

	public void CageFullyOpened()
	{
		if (free)
		{
			return;
		}
		free = true;
		// Leaves the cage, so the cage's own destruction does not take it along.
		transform.parent = null;
		Events.instance.Raise(new AnimalFreeEvent { animal = gameObject });
		StartCoroutine(RunAway());
	}

	IEnumerator RunAway()
	{
		Animator animator = GetComponent<Animator>();
		if (animator != null)
		{
			animator.enabled = true;
		}
		while (Camera.main.WorldToScreenPoint(transform.position).x > -Screen.width / 4)
		{
			Vector3 pos = transform.position;
			pos.x -= speed * Time.deltaTime;
			pos.y = terrainOffset + GroundSensor.Instance.GetY(pos.x);
			transform.position = pos;
			yield return null;
		}
		Destroy(gameObject);
	}
}
