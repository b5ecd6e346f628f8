/*
 * Marks the end of a level. Awake adds a tall trigger line at this object, and the first crossing
 * while the zeppelin is alive switches the game to Ended and starts LevelComplete. Start
 * instantiates the end-of-level screen under the UI canvas and hides it at the first Playing
 * state. The other handlers act after the level: quit, restart, continue to the next enabled
 * level, show the leaderboard after sign-in, share the score, or prompt for a rating.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using SmartLocalization;

public partial class LevelEnd : MonoBehaviour {

	public GameObject levelEndScreen;
	public GameObject leaderboardPrefab;
	public float waitBeforeDebriefing;
	public AudioClip successSound;
	public AudioClip bananaSplatSound;

	private GameObject levelEndStatScreen;
	private LeaderboardPanel leaderboardPanel;
	private Button leaderboardButton;

	private const string facebookShareFormat = "I just got {0} points on level {1}!";

	/// <summary>
	/// These are local to this object, so the trigger spans 100 units vertically through it.
	/// </summary>
	private const float minColliderY = -50f;
	private const float maxColliderY = 50f;

	public float fGizmoLineLength = 20f;
	
	public void OnDrawGizmos() {
		Gizmos.color  = Color.green;
		Gizmos.DrawWireSphere (this.transform.position, 0.5f);
	}
	
	/// <summary>
	/// This line uses fGizmoLineLength and is drawn for the editor only; it does not show the
	/// collider's real extent.
	/// </summary>
	public void OnDrawGizmosSelected() {
		Vector3 minExtent = this.transform.position;
		Vector3 maxExtent = minExtent;
		minExtent.y -= fGizmoLineLength;
		maxExtent.y += fGizmoLineLength;

		Gizmos.color = Color.green;
		Gizmos.DrawLine( minExtent, maxExtent );
	}
	
	public void Start () {
		levelEndStatScreen = Instantiate(levelEndScreen);
		if (levelEndStatScreen == null) {
			throw new UnityException("LevelEndCanvas not found!");
		}
		
		levelEndStatScreen.transform.SetParent(UICanvas.Instance.transform, false);

		Events.instance.AddListener<GameStateChangedEvent>(OnStateChanged);
    }

	public void OnStateChanged(GameStateChangedEvent e) {
		if (e.state == GameState.Playing) {
			levelEndStatScreen.SetActive(false);
			// The listener is removed after the first Playing state, so later state changes leave
			// the screen alone.
			Events.instance.RemoveListener<GameStateChangedEvent>(OnStateChanged);
		}
	}

	void CheckUnirate() {
		// The rating prompt appears only from level 12 on, only when a UniRate exists in the
		// scene, and only if the player has not rated, declined, or chosen to be reminded later.
		if (GameController.instance.selectedLevel >= 12 && FindObjectOfType<UniRate>() != null && !UniRate.Instance.ratedAnyVersion && !UniRate.Instance.declinedAnyVersion && !UniRate.Instance.waitingByRemindLater) {
			UniRate.Instance.PromptIfNetworkAvailable();
		}
	}

	void HidePowerupPanel() {
		var panel = levelEndStatScreen.transform.Find("PowerupUnlockDialog");
		panel.gameObject.SetActive(false);
	}

	void ShowPowerupPanel(PowerupDescription powerup) {
		var dialog = levelEndStatScreen.transform.Find("PowerupUnlockDialog").GetComponent<PowerupUnlockDialog>();
		dialog.Description = powerup.displayName;
		dialog.PowerupIcon = powerup.unlockImage;
		dialog.NextUnlock = GameController.instance.settings.BananasToNextPowerup();
		dialog.Show();
	}
	
	void OnQuit() {
		GameController.instance.LoadMainMenu(MainMenuLoadState.ShowLevels, GameController.instance.selectedLevel);
	}

	void OnLeaderboard() {
		var social = GameController.instance.Social;
		if (!social.IsAuthenticated()) {
			// Authentication is asynchronous; if it fails, no leaderboard is shown.
			social.Authenticate(success => {
				if (success) {
					ShowLeaderboard();
				}
			});
		} else {
			ShowLeaderboard();
		}
	}

	void ShowLeaderboard() {
		// The panel is created on first use and reused after that.
		if (leaderboardPanel == null) {
			var leaderboard = Instantiate(leaderboardPrefab);
			leaderboard.transform.SetParent(UICanvas.Instance.transform, false);
			leaderboardPanel = leaderboard.GetComponent<LeaderboardPanel>();
		}
		leaderboardPanel.gameObject.SetActive(true);
		leaderboardPanel.Show(GameController.instance.selectedLevel);
	}
	
	void OnRestart() {
		GameController.instance.RestartLevel();
	}

	void OnContinue() {
		var levels = GameController.instance.LevelData;
		var currentLevel = GameController.instance.selectedLevel;
		
		bool found = false;
		// This steps to the next enabled level and wraps past index Count - 2 back to 1. With 10
		// entries and level 8 selected, the next level tried is 1, so index 0 and the last index
		// are never chosen.
		while(!found) {
			currentLevel++;
			if (currentLevel > levels.Count - 2) {
				currentLevel = 1;
			}
			if (levels[currentLevel].isEnabled) {
				found = true;
			}
		}
		
		GameController.instance.LoadMainMenu(MainMenuLoadState.ShowBriefing, currentLevel);
	}

	void OnFacebookShare() {
		var manager = FindObjectOfType<FacebookManager>();
		if (manager != null) {
			var message = string.Format(facebookShareFormat, GameController.instance.score, GameController.instance.selectedLevel);
			manager.Share("Apestorm - Full Bananas", message);
		}
	}

	public void Awake() {
		// The trigger is built in code, so it needs no collider set up in the scene.
		var collider = gameObject.AddComponent<EdgeCollider2D>();
		collider.points = new Vector2[] { 
			new Vector2(0f, minColliderY),
			new Vector2(0f, maxColliderY)
		};
		collider.isTrigger = true;
    }

	public void OnTriggerEnter2D(Collider2D collider) {
		// Crossing the line after the zeppelin has died does not end the level.
		if (Zeppelin.isDead) {
			return;
		}
		
		// The state check ensures LevelComplete starts only once, even if several colliders cross
		// the line.
		if (GameController.instance.gameState != GameState.Ended) {
			GameController.instance.SetGameState(GameState.Ended);
			StartCoroutine(LevelComplete());
		}
    }
}
