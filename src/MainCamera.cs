using System.Collections;
using UnityEngine;

/// <summary>
/// Moves the camera so the target sits at a fixed viewport point, zooms out as the target rises
/// above the terrain and keeps the lower edge of the view above the ground.
/// </summary>
public class MainCamera : MonoBehaviour
{
    //------------------------------------------------------------------------
    // Constants
    //------------------------------------------------------------------------

    private const int numRayHits = 10;

    //--------------------------------------------
    // Public member variables
    //--------------------------------------------

    /// The player controller to pursue
    public Transform target;

    /// Will get set by the Title Screen scene to true, so the camera will not transition to the gameplay view 
    internal bool overrideState;

    /// Estimated time to reach the target
    internal float dampTime = 0.3f;

    /// normalized horizontal position target should appear
    internal float xScreenPos = 0.1f; // hero locking to left side

    /// normalized vertical position target should appear (try to get above the zep)
    internal float yScreenPos = 0.85f; // higher but not too close

    /// The smallest size to zoom our rendering
    internal float minimumOrthographicSize = 12f;

    //--------------------------------------------
    // Variables
    //--------------------------------------------

    private Vector3 velocity = Vector3.zero;

    private float helperVelocity = 0f;

    private float zoomVelocity = 0f;

    private float zoomHelperY = 0f;

    private LayerMask rayMask;

    private RaycastHit2D[] rayHits;

	/// <summary>
	/// World Y the lower edge of the view is pushed back up to during the first three seconds after
	/// Start.
	/// </summary>
	public float minimumY = -8f;

    //--------------------------------------------
    // Unity functions
    //--------------------------------------------
    public void Awake()
    {
        // Allocated once so the per-frame terrain raycasts use RaycastNonAlloc without garbage;
        // more than ten hits per ray are dropped.
        rayHits = new RaycastHit2D[numRayHits];
    }
    /// Use for initialization
    public void Start()
    {
        rayMask = LayerMask.GetMask("Terrain");
        // Recorded so Update can use a slower, floor-limited follow for the first three seconds.
        startTime = Time.time;
        _transform = transform;
        // Replaces any target set in the Inspector, so GameController.instance and its zeppelin
        // must exist before this Start runs.
        target = GameController.instance.zeppelin.transform;
    }

	private float shakeStartRange;
	private float shakeStartTime;
	private float shakeDuration;
	/// <summary>
	/// Starts a vertical shake whose range falls linearly from intensity to zero over duration
	/// seconds; a new call restarts it.
	/// </summary>
	public void Shake(float intensity, float duration)
	{
		shakeStartTime = Time.time;
		shakeStartRange = intensity;
		shakeDuration = duration;
	}

    /// <summary>
    /// Sweeps the camera across GroundSensor's X range one screen width per frame, then puts it
    /// back where it started.
    /// </summary>
    public IEnumerator RunWarmup()
    {
        var x = GroundSensor.Instance.fromX;
        var oldPosition = transform.position;

        transform.position = new Vector3(x, transform.position.y, transform.position.z);

        var height = GetComponent<Camera>().orthographicSize * 2;
        // Visible world width from the aspect ratio, e.g. size 12 gives height 24, and on
        // 1920x1080 a width of about 42.7.
        var width = height * Screen.width / Screen.height;

        while (x < GroundSensor.Instance.toX)
        {
            // Waits a frame before each step so every screen-wide slice is rendered at least once.
            yield return null;
            x += width;
            transform.Translate(width, 0, 0);
        }

        transform.position = oldPosition;
    }

    //------------------------------------------------------------------------
    // Utility Functions
    //------------------------------------------------------------------------
    /// Zoom to fit all objects.
    private void SetZoom()
    {
        // Set the zoom for the view so both target and hero are always in view.
        float newZoom = 8f;
        float slope = .6f;
        if (target.position.y > zoomHelperY)
        {
            // Zoom grows by 0.6 per unit the target is above the helper line, e.g. 10 units above
            // gives 8 + 6 = 14.
            newZoom -= (zoomHelperY - target.position.y) * slope;
        }
        // The base of 8 is below the default minimum of 12, so the zoom only follows height once
        // the target is far enough above the line.
        if (newZoom < minimumOrthographicSize)
        {
            newZoom = minimumOrthographicSize;
        }
        if (GetComponent<Camera>().orthographicSize != newZoom)
        {
            // Smoothed rather than set, so zoom changes take about 0.15 seconds.
            GetComponent<Camera>().orthographicSize = Mathf.SmoothDamp(GetComponent<Camera>().orthographicSize, newZoom, ref zoomVelocity, .15f);
        }
    }

    /// <summary>
    /// Casts three rays down, to the left of, at and to the right of the camera, and returns the
    /// ground-based camera floor and the zoom helper height.
    /// </summary>
    private void GetCameraValues(ref float cameraMinYPosition, ref float zoomHelperDestinationY)
    {
        float zoom = GetComponent<Camera>().orthographicSize;
        // Half the visible width; each ray is spaced that plus 10 units apart.
        float halfWidth = zoom * Screen.width / Screen.height;

        Vector2 cast = (Vector2)_transform.position;
        cast.x -= halfWidth + 10;
        float bestY, lowestTopY = float.PositiveInfinity, minY = float.PositiveInfinity;
        for (int i = 0; i < 3; ++i)
        {
            int hits = Physics2D.RaycastNonAlloc(cast, -Vector2.up, rayHits, float.PositiveInfinity, rayMask);
            bestY = float.PositiveInfinity;
            for (int j = 0; j < hits; ++j)
            {
                // Takes the lowest top edge among colliders under this ray; with no hit it stays
                // infinite.
                bestY = Mathf.Min(bestY, rayHits[j].collider.bounds.max.y);
                minY = Mathf.Min(minY, rayHits[j].collider.bounds.min.y);
            }
            lowestTopY = Mathf.Min(lowestTopY, bestY);
            cast.x += halfWidth + 10;
        }
        // With no terrain under any ray, lowestTopY is infinite, so the helper line and the floor
        // become infinite as well.
        zoomHelperDestinationY = lowestTopY + 8;
        // Puts the lower edge of the view two units above the lowest collider bottom found.
        cameraMinYPosition = minY + zoom + 2;
    }

    private float startTime;
    private Transform _transform;
    /// Update every frame
    public void Update()
    {
        // Check if no target to look at;
        if (!target)
        {
            return;
        }

        // Allow the Intro scene to override this state.
        if (GameController.instance.gameState != GameState.Playing && !overrideState)
        {
            return;
        }

        // The world position the player must appear.
        Vector3 heroPosition = GetComponent<Camera>().WorldToViewportPoint(target.position);
        // Offset between the target and the world point at its desired viewport position, taken at
        // the target's depth.
        Vector3 offset = target.position - GetComponent<Camera>().ViewportToWorldPoint(new Vector3(xScreenPos, yScreenPos, heroPosition.z));

        // The actual destination to move the camera
        Vector3 destination = _transform.position + offset;

        float cameraMinYPosition = 0;
        float zoomHelperDestinationY = 0;
        GetCameraValues(ref cameraMinYPosition, ref zoomHelperDestinationY);

        Debug.DrawLine(new Vector2(_transform.position.x - 2, zoomHelperDestinationY), new Vector2(_transform.position.x + 2, zoomHelperDestinationY), Color.green);
        Debug.DrawLine(new Vector2(_transform.position.x, zoomHelperDestinationY - 2), new Vector2(_transform.position.x, zoomHelperDestinationY + 2), Color.green);

        // The helper line lags the ground by about 0.4 seconds so the zoom does not jump over
        // bumps in the terrain.
        zoomHelperY = Mathf.SmoothDamp(zoomHelperY, zoomHelperDestinationY, ref helperVelocity, .4f);

        SetZoom();

        // Make sure we never go below the ground.
        destination.y = Mathf.Clamp(destination.y, cameraMinYPosition, float.PositiveInfinity);

        // For the first three seconds the camera follows more slowly, with a 0.9 second smoothing
        // time.
        if (Time.time > startTime + 3)
        {
            _transform.position = Vector3.SmoothDamp(_transform.position, destination, ref velocity, dampTime);
        }
        else
        {
            if (_transform.position.y - GetComponent<Camera>().orthographicSize < minimumY)
            {
                // Amount the lower edge of the view is below minimumY; both the camera and its
                // destination are lifted by it.
                var underShoot = minimumY - (_transform.position.y - GetComponent<Camera>().orthographicSize);
                destination.y += underShoot;
                _transform.position = new Vector3(_transform.position.x, _transform.position.y + underShoot, _transform.position.z);
            }
            _transform.position = Vector3.SmoothDamp(_transform.position, destination, ref velocity, 0.9f);
        }

        // A hard clamp after smoothing, since SmoothDamp can overshoot below the floor.
        if (_transform.position.y < cameraMinYPosition)
        {
            _transform.position = new Vector3(_transform.position.x, cameraMinYPosition, _transform.position.z);
        }


		// Applied after the ground clamp, so a shake can briefly move the view below the floor.
		if (Time.time - shakeStartTime < shakeDuration) {
			// The range falls linearly, e.g. intensity 1 and duration 0.5 gives 0.5 at 0.25
			// seconds.
			var r = Mathf.Lerp (shakeStartRange, 0, (Time.time - shakeStartTime) / shakeDuration);
			var delta = new Vector3 (0, Random.Range(-r, r), 0);

			_transform.position += delta;
		}
        
       
    }
}
