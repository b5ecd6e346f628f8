/*
 * Culls and despawns birds and storm clouds as the camera moves. A lazily created singleton waits
 * for the Playing state, then collects the StormCloud and Bird objects in the scene, sorts them by
 * x from right to left and starts one coroutine for each kind. Each coroutine checks one hazard
 * per frame against the camera's horizontal edges plus a 25-unit margin. Birds past the edge they
 * fly toward and clouds past the left edge are killed and dropped from the list. Other off-screen
 * hazards are hidden and shown again once back in view.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class AerialHazardController : MonoBehaviour {
	private List<Bird> birds;
	private List<StormCloud> stormClouds;

	bool mBirdsCoroutineRunning = false;
	bool mStormCloudsCoroutineRunning = false;
	static Camera maincamera;

	static AerialHazardController instance = null;

	public static AerialHazardController Instance {
		get {
			if (instance == null) {
				GameObject o = new GameObject();
				instance = o.AddComponent<AerialHazardController>();
				o.name = "AerialHazardController";
				// A GameObject named "Controllers" must exist, otherwise Find returns null and
				// reading its transform throws.
				GameObject controller = GameObject.Find( "Controllers");
				o.transform.parent = controller.transform;
			}
			return instance;
		}
	}

	void Start() {
		Events.instance.AddListener<GameStateChangedEvent>(OnStateChanged);
	}

	public void OnStateChanged(GameStateChangedEvent e) {
		if( e.state == GameState.Playing ) {
			StartCoroutine(LateStart());
			// The listener is removed on the first Playing state so LateStart runs once.
			Events.instance.RemoveListener<GameStateChangedEvent>(OnStateChanged);
		}
	}
	/// <summary>
	/// Orders by x descending with nulls last: hazards at x 7 and x 3 sort as 7 then 3.
	/// </summary>
	static int CompareAHs(AerialHazard a, AerialHazard b ){
		if( a == null && b == null ) {
			return 0;
		}
		if( a == null ) {
			return 1;
		}
		if( b == null ){
			return -1;
		}
		if( a.myTransform.position.x < b.myTransform.position.x) {
			return 1;
		}
		return a.myTransform.position.x > b.myTransform.position.x ? -1 : 0;
	}

    IEnumerator LateStart() {
        maincamera = Camera.main;
        yield return new WaitForSeconds(0.02f);

		GameObject go = GameObject.Find("StormCloud");
		// The named-object lookup only decides whether to search; the list itself comes from
		// FindObjectsOfType.
		if( go != null ) {
			stormClouds = new List<StormCloud>(24);
			StormCloud[] clouds = GameObject.FindObjectsOfType<StormCloud>();
			stormClouds.AddRange(clouds);
			stormClouds.TrimExcess();
			stormClouds.Sort(CompareAHs);
			StartCoroutine(HandleStormClouds());
		}

        yield return new WaitForSeconds(0.02f);

		go = GameObject.Find("Bird(Clone)");
        if (go != null)
        {
			birds = new List<Bird>(96);
			Bird[] avians = GameObject.FindObjectsOfType<Bird>();
			birds.AddRange(avians);
			birds.TrimExcess();
			birds.Sort(CompareAHs);
			StartCoroutine(HandleBirds());

		}
		
	}	

	IEnumerator HandleBirds() {
		bool mBirdsCoroutineRunning = true;
		int i = 0;
		int size = birds.Count;

        // After a 5-second delay, one bird is examined per frame, cycling i through the list and
        // wrapping to 0 at the end.
        yield return new WaitForSeconds(5.0f);
		do {

			if (birds[i] != null) {
                OffScreen offs = IsOutsideScreen(birds[i], 25f);
				bool isgoingleft = birds[i].flyVector.x < 0.0f;
				switch( offs) {
				case OffScreen.Left:
					// A bird off the left edge while flying left is destroyed after 2 seconds;
					// flying right it is only hidden, with its animator paused, until it comes on
					// screen.
					if( isgoingleft) {
						birds[i].Die(2.0f);
						birds.RemoveAt(i);
						size = birds.Count;
						if( size < 1) {
							mBirdsCoroutineRunning = false;
						}
					}
					else if( birds[i].GetComponent<Renderer>().enabled) {
						birds[i].animator.enabled = false;
						birds[i].GetComponent<Renderer>().enabled = false;
					}
					break;
				case OffScreen.Right:
					if( !isgoingleft ) {
						birds[i].Die(2.0f);
						birds.RemoveAt(i);
						size = birds.Count;
						if( size < 1) {
							mBirdsCoroutineRunning = false;
						}
					}
					else if( birds[i].GetComponent<Renderer>().enabled) {
						birds[i].animator.enabled = false;
						birds[i].GetComponent<Renderer>().enabled = false;
					}
					break;
				case OffScreen.Onscreen:
					if( !birds[i].GetComponent<Renderer>().enabled) {
						birds[i].GetComponent<Renderer>().enabled = true;
						birds[i].animator.enabled = true;
					}
					break;
				}
			}
			++i;
			if( i >= size) {
				i = 0;
			}
			yield return null;
		} while (mBirdsCoroutineRunning);
	}
	
	IEnumerator HandleStormClouds() {
		bool mStormCloudsCoroutineRunning = true;
		int size = stormClouds.Count;
		while ( mStormCloudsCoroutineRunning) {

			// Each cloud takes one frame; null entries are skipped but still cost a frame and stay
			// in the list.
			for( int i = 0; i < size; ++i) {
				if( stormClouds[i] == null) {
					yield return null;
					continue;
				}
				OffScreen offs = IsOutsideScreen(stormClouds[i], 25f);
				switch( offs) {
				case OffScreen.Onscreen:
					if( !stormClouds[i].gameObject.activeInHierarchy) {
						stormClouds[i].gameObject.SetActive(true);
					}
					break;
				// Clouds beyond the right edge are deactivated, and the Onscreen case reactivates
				// them once in view; only the left edge removes them.
				case OffScreen.Right:
					if( stormClouds[i].gameObject.activeInHierarchy) {
						stormClouds[i].gameObject.SetActive(false);
					}
					break;
				case OffScreen.Left:
					stormClouds[i].Die(2.0f);
					stormClouds.RemoveAt(i);
					size = stormClouds.Count;
					if( size < 1) {
						mStormCloudsCoroutineRunning = false;
					}
					break;
				}
				yield return null;
			}
		}
	}

	public static OffScreen IsOutsideScreen(AerialHazard ah, float xSize) {

		// If the screen spans world x 0 to 20 and xSize is 25, positions above 45 are Right and
		// below -25 are Left; maincamera is set in LateStart.
		float edgeX = maincamera.ScreenToWorldPoint( new Vector3( maincamera.pixelWidth, 0f, 0f) ).x + xSize;

		if( ah.myTransform.position.x > edgeX ) {
			return OffScreen.Right;
		}
		else {
			edgeX = maincamera.ScreenToWorldPoint(Vector3.zero).x - xSize;

			if (ah.myTransform.position.x < edgeX) {
				return OffScreen.Left;
			}
		}
		return OffScreen.Onscreen;
	}

	void OnDestroy() {
		mBirdsCoroutineRunning = false;
		mStormCloudsCoroutineRunning = false;
		instance = null;
	}
}
