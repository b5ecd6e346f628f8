/*
 * Each frame, simulates a bomb's path from the zeppelin's launch point and draws it. The starting
 * velocity comes from SetTarget when locked on, or else is estimated from the zeppelin's rotation
 * and horizontal velocity. Stepping stops below destinationY or at 100 points, and only the first
 * range fraction is drawn.
 */
using UnityEngine;

public class BombTrajectoryAssist : MonoBehaviour {
	
	private const int maxVertices = 100;
	
	public Zeppelin zeppelin;
	
	public float timeStep;
	
	[Range(0f, 1f)]
	public float range;
	
	private Color _color;
	public Color LineColor {
		get { return _color; }
		set { 
			_color = value;
			line.SetColors(_color, _color);			
		}
	}
	
	private LineRenderer line;
	private Rigidbody2D _rigidbody2D;
	private Vector3[] vertices;
	
	private Vector2 lockOnLaunchSpeed;
	private Vector2 lockOnTargetPosition;

	public void Start ()
	{
		if (zeppelin == null) {
			zeppelin = transform.parent.GetComponent<Zeppelin>();
		}
		line = GetComponent<LineRenderer>();
		_rigidbody2D = zeppelin.GetComponent<Rigidbody2D>();
		vertices = new Vector3[maxVertices];
		line.sortingLayerName = "Foreground";
	}
	
	public void OnEnable() {
		if (line != null) {
			line.enabled = true;
		}
	}
	
	public void OnDisable() {
		if (line != null) {
			line.enabled = false;
		}
	}
	
	/// <summary>
	/// Passing a zero launchSpeed clears the lock, because Update treats Vector2.zero as "no
	/// target".
	/// </summary>
	public void SetTarget(Vector2 launchSpeed, Vector2 targetPosition) {
		lockOnLaunchSpeed = launchSpeed;
		lockOnTargetPosition = targetPosition;
	}
	
	public void Update() 
	{
		Vector3 currentPosition = zeppelin.transform.position + (Vector3)zeppelin.bombLaunchOffset;
		Vector3 launchSpeed;
		float destinationY;
		 
		if (lockOnLaunchSpeed != Vector2.zero) {
			launchSpeed = lockOnLaunchSpeed;
			destinationY = lockOnTargetPosition.y;
		} else {
			// Estimated launch velocity: with fixedDeltaTime 0.02, multiplier 1 and x velocity 5,
			// xs = 105 × 0.02 = 2.1; a rotation of 10 gives ya = 4.
			float ya = _rigidbody2D.rotation * 20f * Time.fixedDeltaTime;
			float xs = (zeppelin.bombLaunchSpeedMultiplier * _rigidbody2D.velocity.x + 100f) * Time.fixedDeltaTime;
			launchSpeed = new Vector3(xs, ya);
			// Without a target, the path runs to 10 units below the bottom edge of the screen.
			destinationY = Camera.main.ScreenToWorldPoint(new Vector3(0,0,0)).y - 10f;	
		}
		
		int n = 0;
		
		float startingY = currentPosition.y;
		while (currentPosition.y > destinationY && n < maxVertices) {
			vertices[n++] = currentPosition;
			float d = (startingY - currentPosition.y) / (startingY - destinationY);
			// Steps shrink from 2 × timeStep at the start to timeStep at the destination; halfway
			// down they are 1.5 × timeStep.
			float dt= Mathf.Lerp(timeStep * 2f, timeStep, d);
			currentPosition += launchSpeed * dt;
			launchSpeed += (Vector3)Physics2D.gravity * 1.5f * dt;
		}
		// For example, range 0.5 with 60 simulated points draws 30.
		int trimmedVertices = (int)(n * range);
		line.SetVertexCount(trimmedVertices);
		for (int i = 0; i < trimmedVertices; i++) {
			line.SetPosition(i, vertices[i]);
		}
	}
}
