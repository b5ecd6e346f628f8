/*
 * Loops the zeppelin through a series of level segments. While a segment is active, passing its
 * end marker warps the zeppelin, camera, clouds, speed lines, visible pooled objects, parallax and
 * boss back by the start-to-end distance, so the stretch repeats. A segment stays active until a
 * LevelObjectiveEvent with its objectiveId arrives, and then the next segment takes over; after
 * the last one, no more warping happens. For segments with respawnTargets, inactive templates of
 * the targets are made when the segment starts, and each killed target is copied from its template
 * and reactivated once it is off screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelLooper : MonoBehaviour {

	[System.Serializable]
	public class LevelSegment {
		public Transform loopStartObject;
		public Transform loopEndObject;
		public int objectiveId;
		public bool respawnTargets;
	}

	public LevelSegment[] levelSegments;
	/// <summary>
	/// Once every segment is done, this equals levelSegments.Length; Update checks for that before
	/// indexing.
	/// </summary>
	internal int activeSegmentIndex;

	private Transform zeppelin;
	private Transform boss;
	private Camera mainCamera;
	private ParallaxLayer parallax;
	private CloudController cloudController;
	private SpeedLineController streakController;

	/// <summary>
	/// Maps each targetId to one inactive template for the active segment. GatherSpawns rebuilds
	/// it.
	/// </summary>
	private Dictionary<int, GameObject> targetClones;
	/// <summary>
	/// Holds inactive copies that are waiting for the camera to look away before they are
	/// reactivated.
	/// </summary>
	private List<GameObject> objectsToRespawn;

	public void Start() {
		zeppelin = GameController.instance.zeppelin.transform;

		var bossObject = GameObject.Find("Boss");
		if (bossObject != null) {
			boss = bossObject.transform;
		}

		mainCamera = Camera.main;
		parallax = GameObject.Find("ParallaxLayerController").GetComponent<ParallaxLayer>();
		cloudController = GameObject.Find("Cloud Controller").GetComponent<CloudController>();
		streakController = cloudController.GetComponent<SpeedLineController>();

		activeSegmentIndex = 0;

		// With no segments, no listeners or coroutine are started and targetClones stays null.
		if (levelSegments.Length > 0) {
			Events.instance.AddListener<LevelObjectiveEvent>(OnLevelObjective);
			Events.instance.AddListener<TargetDeadEvent>(OnTargetDead);
			StartCoroutine(RespawnOffscreen());
			GatherSpawns(0);
		}
	}

	public void Update() {
		if (activeSegmentIndex < levelSegments.Length) {
			var loopEnd = levelSegments[activeSegmentIndex].loopEndObject;
			if (zeppelin.position.x > loopEnd.position.x) {
				WarpStuff();
			}
		}

	}

	public void OnLevelObjective(LevelObjectiveEvent e) {
		// Only the active segment's objective advances the loop; objectives for other segments are
		// ignored.
		if (e.objective.id == levelSegments[activeSegmentIndex].objectiveId) {
			++activeSegmentIndex;
			if (activeSegmentIndex >= levelSegments.Length) {
				Events.instance.RemoveListener<LevelObjectiveEvent>(OnLevelObjective);
			} else {
				GatherSpawns(activeSegmentIndex);
			}
		}
	}

	public void OnTargetDead(TargetDeadEvent e) {
		// A fresh copy is made from the template on each kill, so the template stays available for
		// later kills. The copy starts inactive because the template is inactive.
		if (targetClones.ContainsKey(e.target.targetId)) {
			var targetorigin = targetClones[e.target.targetId];
			var clone = Instantiate(targetorigin, targetorigin.transform.position, targetorigin.transform.rotation) as GameObject;
			clone.transform.SetParent(targetorigin.transform.parent);
			clone.GetComponent<Target>().targetId = e.target.targetId;
			objectsToRespawn.Add(clone);
		}
	}

	private void GatherSpawns(int segmentIndex) {
		targetClones = new Dictionary<int, GameObject>();
		objectsToRespawn = new List<GameObject>();

		var segment = levelSegments[segmentIndex];
		if (!segment.respawnTargets) {
			return;
		}

		// The scan reaches half a screen width past the end marker. With orthographic size 5 and a
		// 16:9 aspect, the screen is 10 units tall and about 17.8 wide, so it adds about 8.9
		// units.
		var screenHeight = 2f * Camera.main.orthographicSize;
		var screenWidth = screenHeight * Camera.main.aspect;
		var extra = screenWidth * 0.5f;
		var rightEdge = segment.loopEndObject.transform.position.x + extra;
		var hits = Physics2D.OverlapAreaAll(new Vector2(segment.loopStartObject.transform.position.x, -50f), new Vector2(rightEdge, 50f), LayerMask.GetMask("Target"));
		foreach(var hit in hits) {
			var targetComponent = hit.GetComponent<Target>();
			// Each targetId gets only one template, even if the scan finds it more than once.
			if (targetClones.ContainsKey(targetComponent.targetId)) {
				continue;
			}
			var clone = Instantiate(hit.gameObject, hit.transform.position, hit.transform.rotation) as GameObject;
			clone.transform.SetParent(targetComponent.transform.parent);
			clone.GetComponent<Target>().targetId = targetComponent.targetId;
			clone.SetActive(false);
			targetClones.Add(targetComponent.targetId, clone);
		}
	}

	private IEnumerator RespawnOffscreen() {
		float screenHeight = 2f * mainCamera.orthographicSize;
		float screenWidth = screenHeight * mainCamera.aspect;
		while (true) {
			// The coroutine's first step runs inside StartCoroutine, before GatherSpawns has
			// created the list, so the list can still be null here.
			if (objectsToRespawn != null) {
				Vector3 cameraMin = mainCamera.ViewportToWorldPoint(Vector3.zero);
				Vector3 cameraMax = mainCamera.ViewportToWorldPoint(new Vector3(1, 1, 0));
				// The loop runs backwards so that RemoveAt does not skip the next entry.
				for (int i = objectsToRespawn.Count - 1; i >= 0; i--) {
					GameObject obj = objectsToRespawn[i];
					// A copy reappears only when it is more than 10% of a screen width outside the
					// view. The check runs every 0.25 s.
					if (obj.transform.position.x < cameraMin.x - screenWidth * 0.1f ||
						obj.transform.position.x > cameraMax.x + screenWidth * 0.1f) {

						obj.SetActive(true);
						objectsToRespawn.RemoveAt(i);
					}
				}
			}
			yield return new WaitForSeconds(0.25f);
		}
	}

	private void WarpStuff() {

		if (GameController.instance.gameState == GameState.Ended) {
			return;
		}

		var segment = levelSegments[activeSegmentIndex];

		Vector2 camMin = mainCamera.ViewportToWorldPoint(Vector3.zero);
		Vector2 camMax = mainCamera.ViewportToWorldPoint(new Vector3(1, 1, 0));

		// The overshoot is kept: with the end marker at x 100, the zeppelin at 102 and the start
		// marker at 0, the zeppelin lands at x 2.
		Vector3 distanceLeftOfEndMarker = zeppelin.position - segment.loopEndObject.position;
		zeppelin.position = segment.loopStartObject.position + distanceLeftOfEndMarker;

		// The zeppelin's own shift: with start at x 0, end at x 100 and the zeppelin at 102, x -100.
		var distance = segment.loopStartObject.position - segment.loopEndObject.position;

		var clouds = cloudController.GetClouds();
		for (int i = 0; i < clouds.Count; ++i) {
			clouds[i].transform.position += distance;
		}
		streakController.WarpLines(distance);
		// camMin and camMax were read before the camera moves, so the pooled objects shifted are
		// the ones that were in view before the warp.
		ObjectPool.WarpVisible(camMin, camMax, distance);

		// The camera moves by the same distance, so the warp cannot be seen on screen.
		mainCamera.transform.position += distance;
		parallax.WarpCamera(distance);

		if (boss != null) {
			boss.position += distance;
		}
	}
}
