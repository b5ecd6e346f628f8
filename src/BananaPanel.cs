/*
 * Shows up to five banana icons in a layout row, either added at once or dropped in with a
 * shrinking fade-in, optionally with a description popup for each. numberOfBananas counts every
 * banana already committed, including ones still waiting in a coroutine, so the cap of five is
 * checked against it before any object exists. Spacer objects made in Awake are kept at the ends
 * of the row so the bananas sit left-aligned or centered. Descriptions go into a queue that one
 * coroutine at a time drains. The popup is hidden once the game first enters Playing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;

public class BananaPanel : MonoBehaviour {
	public enum BananaAlignmentType {
		Left,
		Centered
	}

	public BananaAlignmentType alignment;
	public Sprite bananaSprite;
	public GameObject descriptionPopup;
	public AudioClip rewardSound;

	/// <summary>
	/// leftFlex exists only in Centered alignment; rightFlex always exists.
	/// </summary>
	private GameObject leftFlex;
	private GameObject rightFlex;
	private int numberOfBananas;
	private List<string> queuedBananas;
	private bool isQueueRunning;
	private MainCamera mainCamera;

	private Text popupText;
	private RectTransform popupRect;

	/// <summary>
	/// Used both as the length of one drop animation and as the gap between queued bananas.
	/// </summary>
	private float animationDuration = 0.5f;
	private float waitBetweenBananas = 0.4f;

	public void Awake() {
		numberOfBananas = 0;
		queuedBananas = new List<string>();
		isQueueRunning = false;

		mainCamera = GameObject.Find("Main Camera").GetComponent<MainCamera>();

		GameObject flexibleWidth = new GameObject("FlexibleWidth");
		flexibleWidth.transform.SetParent(transform, false);
		LayoutElement layoutElement = flexibleWidth.AddComponent<LayoutElement>();
		// Bananas set only a preferred width, so this spacer takes all the spare width. With two
		// spacers the spare width splits evenly and the bananas end up centered.
		layoutElement.flexibleWidth = 1000;
		rightFlex = flexibleWidth;

		// Alignment is read only here, so changing it later does not add or remove spacers.
		if (alignment == BananaAlignmentType.Centered) {
			flexibleWidth = new GameObject("FlexibleWidth");
			flexibleWidth.transform.SetParent(transform, false);
			layoutElement = flexibleWidth.AddComponent<LayoutElement>();
			layoutElement.flexibleWidth = 1000;
			leftFlex = flexibleWidth;
		}

		if (descriptionPopup != null) {
			popupText = descriptionPopup.transform.GetChild(0).GetComponent<Text>();
			popupRect = descriptionPopup.transform as RectTransform;
		}
	}

	public void Start() {
		if (descriptionPopup != null) {
			// Registered only when a popup exists, because the handler hides it.
			Events.instance.AddListener<GameStateChangedEvent>(OnStateChanged);
		}
	}

	public void OnStateChanged(GameStateChangedEvent e) {
		if (e.state == GameState.Playing) {
			descriptionPopup.SetActive(false);
			// Removed after the first Playing state, so the popup is hidden only once.
			Events.instance.RemoveListener<GameStateChangedEvent>(OnStateChanged);
		}
	}

	public void ClearBananas() {
		if (numberOfBananas > 0) {
			// Destroy takes effect at the end of the frame, so child indices stay valid during
			// this loop.
			for (int i = 0; i < transform.childCount; i++) {
				if (transform.GetChild(i).name == "Banana") {
					Destroy(transform.GetChild(i).gameObject);
				}
			}
			
			numberOfBananas = 0;
		}
	}

	public void AddBananas(int num, bool animated = false, bool shake = false) {
		// Example: with 3 bananas shown and 4 requested, num becomes 2 and the count reaches 5.
		if (numberOfBananas + num > 5) 
			num = 5 - numberOfBananas;

		if (num <= 0)
			return;

		// The count grows now, before the coroutine creates objects, so later calls in the same
		// frame already see the cap.
		numberOfBananas += num;
		StartCoroutine(MakeBananas(num, animated, shake));
	}

	public void AddBananaWithText (string description) {
		if (numberOfBananas >= 5) return;

		numberOfBananas++;
		queuedBananas.Add(description);

		// Descriptions added while the drainer runs are picked up by its while loop, so only one
		// coroutine is ever started for them.
		if (!isQueueRunning) {
			isQueueRunning = true;
			StartCoroutine(DropQueuedBananas());
		}
	}

	#region Coroutines
	IEnumerator MakeBananas(int num, bool animated, bool shake) {
		for (int i = 0; i < num; i++) {
			GameObject banana = CreateBanana();

			// Without animation every banana is created in the same frame at full size.
			if (animated) {
				StartCoroutine(DropBanana(banana, shake));
				yield return new WaitForSeconds(waitBetweenBananas);
			}
		}

		yield return null;
	}

	IEnumerator DropQueuedBananas() {
		descriptionPopup.SetActive(true);
		while (queuedBananas.Count > 0) {
			GameObject banana = CreateBanana();
			StartCoroutine(DropBanana(banana, true));

			popupText.text = queuedBananas[0];
			// Descriptions are shown oldest first.
			queuedBananas.RemoveAt(0);
			popupRect.GetComponent<CanvasGroup>().alpha = 1;
			// From() makes the popup slide in from x = -500 to its current position.
			popupRect.DOAnchorPos(new Vector2(-500f, popupRect.anchoredPosition.y), 0.2f).From().SetEase(Ease.OutQuart);

			if (rewardSound != null) {
				AudioSource audio = AudioController.instance.Play(rewardSound);
				audio.volume = 0.25f;
			}

			yield return new WaitForSeconds(animationDuration);
		}

		// The flag is cleared before the two-second wait. A description that arrives during the
		// wait starts a new drainer, and the check below then skips the fade-out.
		isQueueRunning = false;
		yield return new WaitForSeconds(2);
		if (!isQueueRunning) {
			popupRect.GetComponent<CanvasGroup>().DOFade(0, 0.2f);
		}
	}
	#endregion

	private GameObject CreateBanana() {
		GameObject banana = new GameObject("Banana");
		banana.AddComponent<CanvasRenderer>();
		banana.transform.SetParent(transform, false);

		if (leftFlex != null) 
			leftFlex.transform.SetAsFirstSibling();
		if (rightFlex != null)
			rightFlex.transform.SetAsLastSibling();
		
		Image image = banana.AddComponent<Image>();
		image.sprite = bananaSprite;
		image.preserveAspect = true;
		
		LayoutElement layoutElement = banana.AddComponent<LayoutElement>();
		// The preferred width equals the panel height, which gives each banana a square slot.
		layoutElement.preferredWidth = (transform as RectTransform).rect.size.y;

		return banana;
	}

	IEnumerator DropBanana(GameObject banana, bool shake) {
		Image image = banana.GetComponent<Image>();
		float start = Time.time;
		// Example: at 0.25 s into the 0.5 s drop, alpha is 0.375 and scale is 4.5.
		while (Time.time < start + animationDuration) {
			float alpha = Mathf.Lerp(0f, 0.75f, (Time.time - start) / animationDuration);
			float scale = Mathf.Lerp(8f, 1f, (Time.time - start) / animationDuration);
			image.color = new Color(1f, 1f, 1f, alpha);
			banana.transform.localScale = new Vector3(scale, scale, 1f);
			yield return null;
		}
		// Set explicitly because the loop stops before t reaches 1. The final alpha is 1, not the
		// lerp's 0.75.
		image.color = Color.white;
		banana.transform.localScale = Vector3.one;

		if (shake) {
			mainCamera.Shake(0.5f, 0.2f);
		}
	}
}
