/*
 * Ends the tutorial when something enters a vertical trigger line, 100 units tall, built in Awake.
 * Unless the zeppelin is dead or the game has already Ended, it sets Ended, hides the UI, and 3
 * seconds later loads the main menu's level list.
 */
using UnityEngine;

public class TutorialEnd : MonoBehaviour {
	private const float minColliderY = -50f;
	private const float maxColliderY = 50f;
	public float fGizmoLineLength = 20.0f;

	public void OnDrawGizmos() {
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(transform.position, 0.5f);
	}

	public void OnDrawGizmosSelected() {
		Vector3 start = transform.position;
		Vector3 end = start;
		start.y -= fGizmoLineLength;
		end.y += fGizmoLineLength;
		Gizmos.color = Color.green;
		Gizmos.DrawLine(start, end);
	}

	private void LevelComplete() {
		UICanvas.Instance.HideUI();
		Invoke("ShowLevelSelect", 3f);
	}

	private void ShowLevelSelect () {
		GameController.instance.LoadMainMenu(MainMenuLoadState.ShowLevels, 1);
	}

	// Use this for initialization
	public void Awake () {
		// A two-point edge from y = -50 to 50 relative to this object.
		EdgeCollider2D edgeCollider = gameObject.AddComponent<EdgeCollider2D>();
		Vector2[] vPos = new Vector2[]
		{
			new Vector2(0f, minColliderY),
			new Vector2(0f, maxColliderY)
		};
		edgeCollider.points = vPos;
		edgeCollider.isTrigger = true;
	}
	
	public void OnTriggerEnter2D (Collider2D collider) {
		if (Zeppelin.isDead) {
			return;
		}
		// The Ended check makes repeated trigger entries run the completion only once.
		if (GameController.instance.gameState != GameState.Ended) {
			GameController.instance.SetGameState(GameState.Ended);
			Invoke("LevelComplete", 0.01f);
		}
	}
}
