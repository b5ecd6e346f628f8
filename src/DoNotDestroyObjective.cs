/*
 * Completes when the player enters the goal trigger. If a protected object dies first, meaning
 * anything tagged targetTag or listed in targets, Fail runs instead: it destroys the goal trigger
 * and unsubscribes both death handlers. The death checks and Fail are the same for target and
 * thing deaths.
 */
using UnityEngine;
using System.Collections.Generic;

public class DoNotDestroyObjective : LevelObjective {
	public string targetTag;
	public GameObject[] targets;
	private List<GameObject> targetList;

	public void Start() {
		SetupGoalTrigger();

		targetList = new List<GameObject>(targets);

		Events.instance.AddListener<TargetDeadEvent>(OnTargetDead);
		Events.instance.AddListener<ThingDeadEvent>(OnThingDead);
	}

	public void OnDestroy() {
		if (Events.instance != null) {
			Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
			Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
		}
	}

	public void OnTriggerEnter2D(Collider2D other) {
		if (other.gameObject.CompareTag("Player")) {
			ObjectiveComplete();
			Destroy(goalTrigger);
			Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
			Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
		}
	}

	public void OnTargetDead(TargetDeadEvent e) {
		// When targetTag is empty, only the list check below applies.
		if (targetTag != string.Empty && e.target.CompareTag(targetTag)) {
			Fail ();
		}

		if (targetList.Contains(e.target.gameObject)) {
			Fail ();
		}
	}

	public void OnThingDead(ThingDeadEvent e) {
		if (targetTag != string.Empty && e.thing.CompareTag(targetTag)) {
			Fail ();
		}

		if (targetList.Contains(e.thing.gameObject)) {
			Fail ();
		}
	}

	/// <summary>
	/// Fail calls no completion or failure method itself; it only removes the trigger and stops
	/// listening.
	/// </summary>
	private void Fail() {
		Destroy (goalTrigger);
		Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
		Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
	}
}
