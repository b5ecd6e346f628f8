/*
 * Spawns numOfBirds Bird prefabs at Start, spacing them along x by distanceBetweenBirds plus
 * random jitter scaled by randomVarianceFactor. Each bird gets the zeppelin trigger and fly
 * vector, then altitude and hover settings chosen by the formation. The gizmo shows the trigger
 * line and an arrow for the flight direction.
 */
using UnityEngine;

public class FlockController : MonoBehaviour
{
	public bool waitForZeppelin;
	public float zeppelinTriggerX;
	public FlockFormation formation;
	public float hoverTimer;
	/// <summary>
	/// Scales every random offset; at 0, all jitter disappears and the formation values are used
	/// exactly.
	/// </summary>
	[Range(0,10)] public float randomVarianceFactor;
	
	public float flyAltitude;
	public Vector2 flyVector;
	
	[Range (1 , 64)] public int numOfBirds;
	[Range (0 , 5)] public float distanceBetweenBirds;

	public GameObject birdPrefab;
	
	Bird[] mBirdFlockAH;
	GameObject[] mBirdFlockGO;
	
	// Use this for initialization
	void Start ()
	{
		int i;
		var position = transform.position;

		mBirdFlockGO = new GameObject[numOfBirds];
		mBirdFlockAH = new Bird[numOfBirds];
		float distanceOfBirds = 0.0f;

		int nextNegative = 1;
		
		for (i = 0; i < numOfBirds; i++)
		{
			// x restarts from the controller's position for each bird, but y is never reset, so
			// each bird's vertical jitter adds to the previous bird's.
			position.x = transform.position.x + randomVarianceFactor * Random.Range(-3.0f, 3.0f) + distanceOfBirds;
			position.y += randomVarianceFactor * Random.Range(-3.0f, 3.0f);
			
			mBirdFlockGO[i] = (GameObject)Instantiate(birdPrefab, position, Quaternion.identity);
			mBirdFlockAH[i] = mBirdFlockGO[i].GetComponent<Bird>();
			
			/* set the first of the flock to wait for burst before firing up, if that is what we need */
			mBirdFlockAH[i].waitsForZeppelin = waitForZeppelin;
			mBirdFlockAH[i].zeppelinTriggerX = zeppelinTriggerX;
			mBirdFlockAH[i].flyVector = flyVector;
            mBirdFlockAH[i].flyVector.y += randomVarianceFactor * Random.Range(-1.0f, 1.0f);

			/* set the others */
			switch (this.formation)
			{
				case FlockFormation.None:
				default:
				mBirdFlockAH[i].flyVector.x += randomVarianceFactor * Random.Range(-1.0f, 1.0f);
				mBirdFlockAH[i].flyAltitude = flyAltitude + randomVarianceFactor * Random.Range(-2.0f, 2.0f);
				mBirdFlockAH[i].hoverTimer = randomVarianceFactor * Random.Range(0.0f, 3.0f);
				mBirdFlockAH[i].hoverAtFlyAltitude = true;
				break;
				
				case FlockFormation.SingleLine:
				{
					mBirdFlockAH[i].flyAltitude = flyAltitude;
					mBirdFlockAH[i].hoverTimer = hoverTimer;
					mBirdFlockAH[i].hoverAtFlyAltitude = true;
				}
				break;
					
				case FlockFormation.Wedge:
				{
					// With distanceBetweenBirds 2, birds 0 to 3 get altitude offsets 0, -1, +2,
					// -3, alternating below and above with a growing spread.
					mBirdFlockAH[i].flyAltitude = flyAltitude + nextNegative * (distanceOfBirds / 2);
					mBirdFlockAH[i].hoverTimer = hoverTimer;
					mBirdFlockAH[i].hoverAtFlyAltitude = true;
					
					nextNegative *= -1;
				}
				break;
			}
			
			distanceOfBirds += distanceBetweenBirds;
		}

		// NOTE: If you inherit from AerialHazard when you have a AerialHazardController in the scene this null check should really not be necessary.
		if (AerialHazardController.Instance == null)
		{
			// This check runs after every bird has been instantiated, so the birds exist even when
			// it throws.
			throw new UnityException("AerialHazardController.Instance is null.");
		}
	}

	public void OnDrawGizmosSelected()
	{
		if (waitForZeppelin)
		{
			float arrowLength = 0.75f;
			
			Gizmos.color = Color.green;
			Gizmos.DrawLine(new Vector2(zeppelinTriggerX, flyAltitude - 5.0f), new Vector2(zeppelinTriggerX, flyAltitude + 5.0f));
			
			Gizmos.DrawLine(new Vector2(transform.position.x, flyAltitude), new Vector2(transform.position.x + flyVector.x, flyAltitude));
			
			// The arrowhead strokes point back against the flight direction, so the tip sits at
			// the end of flyVector.
			if (flyVector.x > 0) arrowLength = -arrowLength;
			
			Gizmos.DrawLine(new Vector2(transform.position.x + flyVector.x, flyAltitude), new Vector2(transform.position.x + flyVector.x + arrowLength, flyAltitude + 0.5f));
			Gizmos.DrawLine(new Vector2(transform.position.x + flyVector.x, flyAltitude), new Vector2(transform.position.x + flyVector.x + arrowLength, flyAltitude - 0.5f));
		}
	}
}
