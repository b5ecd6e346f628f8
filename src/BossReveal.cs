/*
 * Once the objective with the matching id is reported, the boss waits briefly and then flies off,
 * driven by its own Rigidbody2D every frame.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class BossReveal : MonoBehaviour {
	public int objectiveId;

	public void Start() {
		Events.instance.AddListener<LevelObjectiveEvent>(OnLevelObjective);
	}

	public void OnLevelObjective(LevelObjectiveEvent e) {
		if(e.objective.id == objectiveId) {
			Events.instance.RemoveListener<LevelObjectiveEvent>(OnLevelObjective);
			StartCoroutine(Fly());
		}
	}

	IEnumerator Fly() {
		Transform zeppelin = GameController.instance.zeppelin.transform;
		Transform wheelTransform = transform.Find("ZeppelinWheel");
		Rigidbody2D rb = GetComponent<Rigidbody2D>();
		Vector2 v = new Vector2(2f, 0f);
		float t = Time.time + 3f;

		// Waits at most three seconds, ending early once the player's zeppelin is no longer left
		// of the boss.
		while(Time.time < t && zeppelin.transform.position.x < transform.position.x) {
			yield return null;
		}

		// The two yoyo loops raise v.y to 7 and back over seven seconds in total.
		DOTween.To(() => v.y, y => { v.y = y; }, 7f, 3.5f).SetEase(Ease.InOutSine).SetLoops(2, LoopType.Yoyo);

		while(true) {
			if(v.x < 15f) {
				v.x += 1.5f * Time.deltaTime;
			}

			rb.velocity = v;
			wheelTransform.Rotate(-Vector3.forward * v.x);
			yield return null;
		}
	}
}
