/*
 * A pooled UI text that shows a score or a multiplier loss where something happened in the world.
 * Recycle moves it under the UI canvas at its current world point. ShowPopup then stores the
 * values and starts the coroutine, which colours the text, drifts it upward, fades it and returns
 * it to the pool after 2.5 seconds. Each frame the world point is mapped through the viewport into
 * canvas units.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class ScorePopup : MonoBehaviour, IPoolable
{
	private Transform popupCanvas;
	private int score;
	private ScorePopupType type;
	private Damage damage;

	private Text text;
	private Vector3 worldPos;
	private RectTransform rectTransform;
	
	private Camera mainCamera;
	private Vector2 screenScale;
	
	private Color penaltyColor = new Color(1f, 0.2f, 0.2f, 1f);

    public void Awake()
	{
		popupCanvas = UICanvas.Instance.transform;
		rectTransform = GetComponent<RectTransform>();
		text = GetComponent<Text>();
		
		mainCamera = Camera.main;
		// These are the canvas reference width and the height that width implies at the camera's
		// aspect, e.g. 1920 at 16:9 gives 1080.
		screenScale = new Vector2(UICanvas.Instance.referenceResolution.x, UICanvas.Instance.referenceResolution.x/ mainCamera.aspect);
	}

	public void Recycle()
	{
		// Read before the reparent below, which keeps local values and so moves the world
		// position.
		worldPos = transform.position;
		// The last use's fade left the canvas renderer transparent; a reused popup starts visible.
		text.canvasRenderer.SetColor(Color.white);
		
		transform.SetParent(popupCanvas, false);
		transform.SetAsFirstSibling();
		
		Vector3 viewportPos = mainCamera.WorldToViewportPoint(worldPos);
		// Shifting the viewport coordinates by 0.5 maps the screen centre to anchored position
		// zero.
		rectTransform.anchoredPosition = new Vector3((viewportPos.x-0.5f) * screenScale.x, (viewportPos.y-0.5f) * screenScale.y, 0);
    }
	
	private IEnumerator animateScoreText()
	{
		bool ownerIsPlayer = damage !=null && damage.owner != null && damage.owner.CompareTag("Player");
		
		if (type == ScorePopupType.Score)
		{
			if(score < 0) //penalty
			{
				text.text = score.ToString();
				text.color = penaltyColor;
			}
			else
			{
				text.text = "+" + score;

				if(ownerIsPlayer) //von Player selbst erzeugt
				{
                    text.color = Color.green;
				}
				else
				{
                    text.color = Color.yellow;
				}
			}
		}
		else if (type == ScorePopupType.Multiplier)
		{
			text.text = "- 1X";
			text.color = penaltyColor;
		}
		else
		{
			// Any other type ends the coroutine without showing or moving the text.
			yield break;
		}

		float scoreTimer = 0;
		float riseVelocity = 2.75f;
		float riseDeceleration = 2.5f;
		
		Color targetColor = text.color;
		targetColor.a=0;
		bool fadeStarted = false;
		while (scoreTimer < 2.5f)
		{
			worldPos.y += riseVelocity * Time.deltaTime;

			Vector3 viewportPos = mainCamera.WorldToViewportPoint(worldPos);
			rectTransform.anchoredPosition = new Vector3((viewportPos.x-0.5f) * screenScale.x, (viewportPos.y-0.5f) * screenScale.y, 2);
	
			// The text rises steadily for 0.4 s and then slows by 2.5 per second, stopping about
			// 1.1 s later. Only then does a one-second fade start, finishing near the 2.5 s end.
			if (scoreTimer > 0.4f)
			{
				riseVelocity -= riseDeceleration * Time.deltaTime; //faster at top
			}

			if (riseVelocity < 0)
			{
				riseVelocity = 0f;
				if (!fadeStarted)
				{
					text.CrossFadeColor(targetColor, 1, false, true);
					fadeStarted = true;
				}
			}
			
			scoreTimer += Time.deltaTime;
			yield return null;
		}
		
		ObjectPool.FreeObject(gameObject);
	}

	public void ShowPopup(int score, ScorePopupType type, Damage damage=null)
	{
		//recycle if inactive
		if (!gameObject.activeSelf || Zeppelin.isDead || GameController.instance.gameState == GameState.Ended)
		{
			ObjectPool.FreeObject(gameObject);
			return;
		}

		this.score = score;
		this.damage = damage;
		this.type = type;

		StartCoroutine(animateScoreText());
	}
}
