/*
 * Wakes ground vehicles one at a time as the zeppelin passes each vehicle's trigger x. On the
 * first switch to Playing it builds a per-vehicle table and starts a coroutine that checks every
 * frame until the game ends.
 */
using UnityEngine;
using System.Collections;

public class VehicleManager : MonoBehaviour {

	private struct Vehicle {
		public SpriteRenderer[] renderers;
		public Transform transform;
		public bool isEnabled;
	}

	public GroundCrawler[] managedVehicles;
	private Vehicle[] vehicles;

	private Transform zeppelin;

	private void Start () {
		// With no vehicles it never subscribes, so no table is built and no coroutine runs.
		if (managedVehicles.Length == 0) {
			return;
		}

		Events.instance.AddListener<GameStateChangedEvent> (OnGameStateChanged);
	}

	private void OnDestroy () {
		if (Events.instance != null)
			Events.instance.RemoveListener<GameStateChangedEvent> (OnGameStateChanged);
	}

	public void OnGameStateChanged (GameStateChangedEvent e) {
		if (e.state == GameState.Playing) {
			zeppelin = GameController.instance.zeppelin.transform;
			vehicles = new Vehicle[managedVehicles.Length];
			for (int d = 0; d < vehicles.Length; d++) {
				vehicles [d] = new Vehicle ();
				vehicles [d].transform = managedVehicles [d].transform;
			}
			StartCoroutine (UpdateVehicles ());

			// Unsubscribing after the first Playing event stops a later Playing event from
			// rebuilding the table and starting a second polling coroutine.
			Events.instance.RemoveListener<GameStateChangedEvent> (OnGameStateChanged);
		}
	}

	private IEnumerator UpdateVehicles () {
		// The loop runs until the level ends, so vehicles still wake after a pause.
		while (GameController.instance.gameState != GameState.Ended) {
			for (int i = 0; i < vehicles.Length; i++) {
				// The isEnabled flag ensures each vehicle is activated only once, the first frame
				// the zeppelin's x passes its trigger.
				if (!vehicles [i].isEnabled) {
					if (managedVehicles[i].zeppelinTriggerX < zeppelin.transform.position.x) {
						managedVehicles[i].gameObject.SetActive(true);
						managedVehicles[i].Activate();
						vehicles [i].isEnabled = true;
					}
				}
			}
			yield return null;
		}
	}

	private void EnableRenderers (int index) {
		SpriteRenderer[] renderers = vehicles [index].renderers;
		for (int i = 0; i < renderers.Length; i++) {
			renderers [i].enabled = true;
		}
	}
		

}
