/*
 * Completes a level objective when enough targets die, listening for both target and thing death
 * events through the shared Events hub. With numberOfTargets above zero it counts qualifying
 * deaths, either of listed targets or of anything when the targets array is empty. Otherwise it
 * removes each dying listed target and completes once the removed share reaches
 * requiredPercentage. An optional damage type limits which deaths count.
 */
using UnityEngine;
using System.Collections.Generic;

public class DestroyObjective : LevelObjective {
	public float requiredPercentage;
	public int numberOfTargets;
	public DamageType requiredDamageType = DamageType.None;
	public GameObject[] targets;
	private List<GameObject> targetList;
	int numberDestroyed;


	// Use this for initialization
	public void Start () {
		Events.instance.AddListener<TargetDeadEvent>(OnTargetDead);
		Events.instance.AddListener<ThingDeadEvent>(OnThingDead);
		// The list is a copy, so removing entries leaves targets.Length as the fixed denominator
		// for the percentage.
		targetList = new List<GameObject>(targets);
		numberDestroyed = 0;
	}

	public void OnDestroy() {
		if (Events.instance != null) {
			Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
			Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
		}
	}

	private void CheckTargetCount() {
		// Share destroyed, as a percentage. With 4 targets and 3 still listed, (4 - 3) * 100 / 4 =
		// 25, which meets a requiredPercentage of 25 or less.
		if ((targets.Length - targetList.Count) * 100f / targets.Length >= requiredPercentage) {
			ObjectiveComplete();
			Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
			Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
		}
	}

	public void OnTargetDead(TargetDeadEvent e) {

		// Ignore trees
		if (e.target.gameObject.CompareTag("tree")) {
			return;
		}

		if (numberOfTargets > 0) {

			// An empty list means no specific targets, so any death with the right damage type
			// counts toward numberOfTargets.
			if (targetList.Count > 0 && !targetList.Contains(e.target.gameObject)) {
				return;
			}

			// Check damage type
			if (requiredDamageType == DamageType.None || e.damage.type == requiredDamageType) {
				numberDestroyed++;

				if (numberDestroyed >= numberOfTargets) {
					ObjectiveComplete();
					Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
					Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
				}
			}
		}
		else {
			if (!targetList.Contains(e.target.gameObject)) {
				return;
			}

			// Check damage type
			if (requiredDamageType == DamageType.None || e.damage.type == requiredDamageType) {
				targetList.Remove (e.target.gameObject);
				CheckTargetCount();
			}
		}
	}

	/// <summary>
	/// Uses the same two modes as OnTargetDead, but for thing deaths, and no tag is skipped here.
	/// </summary>
	public void OnThingDead(ThingDeadEvent e) {

		if (numberOfTargets > 0) {

			if (targetList.Count > 0 && !targetList.Contains(e.thing.gameObject)) {
				return;
			}

			// Check damage type
			if (requiredDamageType == DamageType.None || e.damage.type == requiredDamageType) {
				numberDestroyed++;

				if (numberDestroyed >= numberOfTargets) {
					ObjectiveComplete();
					Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
					Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
				}
			}
		}
		else {
			if (!targetList.Contains(e.thing.gameObject)) {
				return;
			}

			// Check damage type
			if (requiredDamageType == DamageType.None || e.damage.type == requiredDamageType) {
				targetList.Remove (e.thing.gameObject);
				CheckTargetCount();
			}
		}
	}
}
