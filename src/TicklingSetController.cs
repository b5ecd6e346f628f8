/*
 * Manages a bear chained to a pole, with a tickler. When play starts, a polling coroutine hides
 * the bear and tickler, then activates them and spawns a rope between the two anchors once the
 * bear's starting X is within 20 units of the right edge of the view. The same loop ends when the
 * view passes 20 units beyond the bear on the left. It also ends if the pole is missing or dead;
 * in that case the bear is flagged loose, an AnimalFreeEvent is raised and the pole anchor is
 * released to physics. After the loop the rope and anchor are destroyed after delays. The bear's
 * death stops all coroutines, which skips that cleanup.
 */
using UnityEngine;
using System.Collections;

public class TicklingSetController : MonoBehaviour {
	public GameObject chainPrefab;
	public Rigidbody2D chainAnchorBear;
	public Rigidbody2D chainAnchorPole;
	[HideInInspector] public Tickler tickler;
	[HideInInspector] public Bear bear;
	[HideInInspector] public Target chainPole;
	private Rope rope;
	/// <summary>
	/// Guards ActivateAll so the rope is spawned at most once.
	/// </summary>
	bool mActivated;

	public void Awake () {
		GameObject ticklerChild = transform.Find("Tickler").gameObject;
		tickler = ticklerChild.GetComponent<Tickler>();
		GameObject bearChild = transform.Find("BrownBear").gameObject;
		bear = bearChild.GetComponent<Bear>();

		// The tickler targets this set's bear only when no target has been assigned.
		if (tickler.targetBear == null) {
			tickler.targetBear = bear;
		}

		GameObject bPole = transform.Find("BearPole").gameObject;
		chainPole = bPole.GetComponent<Target>();
	}

	public void Start () {
		Events.instance.AddListener<GameStateChangedEvent>(OnStateChanged);
		Events.instance.AddListener<ThingDeadEvent>(OnThingDead);
	}

	private void OnStateChanged(GameStateChangedEvent e) {
		if (e.state == GameState.Playing) {
			StartCoroutine(DoOnscreenCheck());
			Events.instance.RemoveListener<GameStateChangedEvent>(OnStateChanged);
		}
	}

	private void ActivateAll() {
		if (mActivated) {
			return;
		}
		GameObject chain = Instantiate(chainPrefab);
		chain.transform.parent = transform;
		rope = chain.GetComponent<Rope>();


		rope.startAnchor = chainAnchorPole;
		rope.endAnchor = chainAnchorBear;
		rope.slack = 0.225f;

		this.bear.gameObject.SetActive(true);
		this.tickler.gameObject.SetActive(true);
		tickler.StartWorking();
		mActivated = true;
		StartCoroutine(SetRopeSegment());
	}

	private IEnumerator SetRopeSegment()
	{
		Transform cable = transform.Find("CageCable(Clone)");
		yield return null;
		
		// Moves the cable to this set's X at y = -20.
		cable.position = new Vector3(transform.position.x, -20.0f, 0.0f);
		
		int linkCount = cable.childCount;
		for (int i= 0; i < linkCount; i++)
		{
			GameObject link = cable.GetChild(i).gameObject;
			link.GetComponent<Renderer>().sortingLayerName = "Foreground";
			// Sets one link per frame.
			yield return null;
		}
	}

	private void OnThingDead(ThingDeadEvent e) {
		if (e.thing == bear) {
			this.bear = null;
			// Stops DoOnscreenCheck and SetRopeSegment, so the delayed destroys at the end of
			// DoOnscreenCheck do not run.
			StopAllCoroutines();
		}
	}

	private void OnDestroy() {
		if (Events.instance != null) {
			Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
			Events.instance.RemoveListener<GameStateChangedEvent>(OnStateChanged);
		}
	}

	IEnumerator DoOnscreenCheck() {
		bool onscreen = false;
		bool active = false;
		bool doloop = true;

		float outsideX;
		// Captured once, so the bear's later movement is not tracked.
		float bearX = bear.transform.position.x;
	
		this.bear.gameObject.SetActive(false);	
		this.tickler.gameObject.SetActive(false);


		while (doloop) {
			onscreen = true;
			// The right-edge test runs only while inactive. Once active, the set stays active
			// until the left-edge exit or the pole check ends the loop.
			if (!active) {
				Vector3 rightOutsideScreenCoordinate = Camera.main.ScreenToWorldPoint(new Vector3(Camera.main.pixelWidth, 0f, 0f));
				outsideX = rightOutsideScreenCoordinate.x + 20f;
				if (bearX > outsideX) {
					onscreen = false;
				}
			}
			
			Vector3 leftOutsideScreenCoordinate = Camera.main.ScreenToWorldPoint(Vector3.zero);
			outsideX = leftOutsideScreenCoordinate.x - 20f;
			// Once the view has moved 20 units past the bear, the loop ends and the set is hidden
			// on this pass.
			if (bearX < outsideX) {
				doloop = false;
				onscreen = false;
			}
			
			if (bear != null) {
				if (chainPole == null || chainPole.IsDead) {
					this.bear.BearGotLoose = true;
					Events.instance.Raise(new AnimalFreeEvent() { animal = bear.gameObject });
					if (chainAnchorPole != null) {
						// The anchor is detached, given a unit-size collider and made dynamic so
						// it can fall.
						chainAnchorPole.transform.parent = null;
						BoxCollider2D box = chainAnchorPole.gameObject.AddComponent<BoxCollider2D>();
					box.size = Vector2.one;
						chainAnchorPole.isKinematic = false;
					} else if (rope != null) {
						// With no anchor left, the rope's start is freed instead.
						rope.startAnchor = null;
					}
					doloop = false;
				}
			}
			
			if (onscreen) {
				if (!active) {
					ActivateAll();
					active = true;
				}
			} else {
				if (active) {
					if (bear != null) {
						this.bear.gameObject.SetActive(false);
					}
					
					if (tickler != null) {
						this.tickler.gameObject.SetActive(false);
					}					
					
					active = false;
				}
			}
			// About six checks per second.
			yield return new WaitForSeconds(0.1675f);
		}

		// No rope when the pole died before the set was ever shown.
		if (rope != null) {
			Destroy(rope.gameObject, 2.0f);
		}
		// The anchor outlives the rope by 2.1 seconds.
		if (chainAnchorPole != null) {
			Destroy(chainAnchorPole.gameObject, 4.1f);
		}
	}
}
