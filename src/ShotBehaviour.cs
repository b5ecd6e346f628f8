/*
 * A projectile that shows its first child, a circle, pinned just inside the right or top edge of
 * the main camera view while it is beyond that edge, pointed along its velocity. When it hits a
 * Player-tagged object, it spawns a pooled explosion and returns itself to the pool.
 */
using UnityEngine;

public class ShotBehaviour : MonoBehaviour
{
	public GameObject smallExplosion;

	private Camera mainCamera;
	private Transform _transform;
	private Transform circle;
	private SpriteRenderer circleRenderer;
	private Rigidbody2D _rigidbody;

	public void Start()
	{
		mainCamera = Camera.main;
		_transform = transform;
		_rigidbody = GetComponent<Rigidbody2D>();
		circle = _transform.GetChild(0);
		circleRenderer = circle.GetComponent<SpriteRenderer>();
	}

	public void Update()
	{
		Vector3 viewportPos = mainCamera.WorldToViewportPoint(_transform.position);

		bool offScreen = false;
		
		// The right edge wins, so a shot past both edges has its marker on the right.
		if (viewportPos.x > 1) // only watch right border
		{
			// A viewport value of 0.98 keeps the marker just inside the edge.
			float x = mainCamera.ViewportToWorldPoint(new Vector3(0.98f,0.5f,0)).x;
			circle.position = new Vector2(x,_transform.position.y);
			offScreen=true;
		}
		else if (viewportPos.y > 1) // only watch top border
		{
			float y = mainCamera.ViewportToWorldPoint(new Vector3(0.5f,0.98f,0)).y;
			circle.position = new Vector2(_transform.position.x ,y);
			offScreen = true;
		}

		if (offScreen)
		{
			circleRenderer.enabled = true;
			// Turns the circle's up axis toward the direction of travel.
			circle.rotation =  Quaternion.FromToRotation(Vector3.up, _rigidbody.velocity);
		}
		else
		{
			circleRenderer.enabled = false;
		}					
	}

	public void OnDisable()
	{
		// circleRenderer is only set once Start has run.
		if (circleRenderer != null)
		{
			circleRenderer.enabled = false;
		}
		
	}
    

	public void OnCollisionEnter2D (Collision2D collision)
	{
		if (collision.gameObject.tag == "Player") 
		{
			GameObject spawnedExplosion = ObjectPool.GetObject(smallExplosion, _transform.position, _transform.rotation);
			// The explosion goes back to the pool after a two-second delay.
			ObjectPool.FreeObject(spawnedExplosion, 2.0f);
			ObjectPool.FreeObject(gameObject);
		}
	}
}
