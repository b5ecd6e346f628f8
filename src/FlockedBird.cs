/*
 * Drifts a bird around its parent: each frame it may pick a new random target within range and
 * eases toward it with SmoothDamp.
 */
using UnityEngine;

public class FlockedBird :  MonoBehaviour
{
	public float range;
	public float newOffsetProbability;
	public float smoothTime;

	private Vector2 offset;
	private Vector2 velocity;

	public void Start()
	{
		// The sphere sample is converted to Vector2, dropping z.
		offset = Random.insideUnitSphere*range;
		transform.localPosition = offset;
	}

	public void Update()
	{
		if (Random.Range(0.0f, 1.0f) < newOffsetProbability)
		{
			offset = Random.insideUnitSphere*range;
		}
		Vector2 newPos = Vector2.SmoothDamp(transform.localPosition, offset, ref velocity, smoothTime);
		transform.localPosition = newPos;
	}


}
