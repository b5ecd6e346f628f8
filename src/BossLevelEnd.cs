/*
 * Runs the boss level's ending. When the boss dies and the player's zeppelin is still alive, it
 * records a full score, points the camera at the boss and plays a falling sound. Once BossExploded
 * is called, it fades the screen to black, plays the ending movie and loads the credits.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BossLevelEnd : MonoBehaviour {
	public Zeppelin zeppelin;
	public BossZeppelin boss;
	public AudioClip fallingSound;
	MainCamera mainCamera;
	ArmedTruck[] trucks;

	public void Start() {
		mainCamera = Camera.main.GetComponent<MainCamera>();
		Events.instance.AddListener<ThingDeadEvent>(OnThingDead);
		// The truck list is taken once at start, and FocusOnBoss stops only these trucks.
		trucks = FindObjectsOfType<ArmedTruck>();
	}

	public void OnThingDead(ThingDeadEvent e) {
		if(e.thing.gameObject == boss.gameObject) {
			// Unsubscribing on the first boss death makes the ending run only once.
			Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);

			if(!Zeppelin.isDead) {
				FocusOnBoss();
			}
		}
	}

	void FocusOnBoss() {
		UICanvas.Instance.HideUI();

		GameController gameController = GameController.instance;
		gameController.SetGameState(GameState.Ended);
		// Five true flags mark every banana as collected, stored alongside a fixed score of
		// 100000.
		bool[] bananas = {true, true, true, true, true};
		string sceneName = gameController.LevelData[gameController.selectedLevel].sceneName;
		gameController.settings.SetLevelScore(sceneName, 100000, false, false);
		gameController.settings.SetLevelBananas(sceneName, bananas);

		mainCamera.target = boss.transform;
		mainCamera.overrideState = true;
		mainCamera.xScreenPos = 0.5f;
		mainCamera.yScreenPos = 0.5f;
		mainCamera.dampTime = 0.75f;
		AudioSource falling = AudioController.instance.Play(fallingSound, boss.transform, true, 1f);

		if(falling) {
			falling.minDistance = 15f;
			falling.spatialBlend = 0f;
			falling.volume = 1f;
			falling.pitch = 1.4f;

			// Pitch falls from 1.4 to 0.8 over six seconds while the volume fades over eight; the
			// looping clip is stopped when the fade completes.
			falling.DOPitch(0.8f, 6f);
			falling.DOFade(0f, 8f).OnComplete(() => AudioController.instance.StopLoop(falling));
		}

		foreach(ArmedTruck truck in trucks) {
			truck.StopShooting();
		}
	}

	public void BossExploded() {
		if(!Zeppelin.isDead) {
			StartCoroutine(EndLevel());
		}
	}

	IEnumerator EndLevel() {
		// A four-second wait plus a five-second fade puts the movie about nine seconds after
		// BossExploded.
		yield return new WaitForSeconds(4f);

		GameController.instance.loadingCanvas.enabled = true;

		Image loadingScreen = GameController.instance.loadingScreen;
		loadingScreen.enabled = true;
		loadingScreen.color = Color.clear;
		loadingScreen.DOColor(Color.black, 5f);
		yield return new WaitForSeconds(5f);

		Handheld.PlayFullScreenMovie("EndingMovie.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		GameController.instance.LoadCredits();
	}
}
