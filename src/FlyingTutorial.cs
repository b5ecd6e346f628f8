/*
 * Runs a staged flying tutorial as a chain of timed steps. Crossing a vertical trigger line built
 * from tutorialStartObject starts the climb lesson. Descent follows, then top and bottom speed,
 * then a control hint shown with the game paused, and finally a fade and teleport that hands over
 * to BombingTutorial on the same object. Each step starts the next through Invoke or a coroutine,
 * so the order is fixed and every lesson waits for the one before. UI elements are looked up by
 * name under the shared UICanvas, and one looping tween on arrowOffset animates the guide arrows
 * that UpdateArrowPositions pins to the left touch stick each frame.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using InControl;

public class FlyingTutorial : LevelObjective {
	public GameObject tutorialStartObject;
	public float altitudeTutorialStartDelay;
	public float speedTutorialStartDelay;

	public float highAltitude;
	public float lowAltitude;
	public RandomDialogueTrigger speedDialogue;

	public Sprite goldBanana;

	public GameObject teleportOnComplete;
	public ParallaxLayer parallaxLayer;
	public TouchStickControl leftStick;
	public Camera touchCamera;
	public AudioSource whooshSound;

	private UICanvas uiCanvas;
	private Transform zeppelin;
	private Vector2 referenceResolution;

	private EdgeCollider2D startTrigger;

	private RectTransform highLine;
	private RectTransform lowLine;
	private RectTransform highText;
	private RectTransform lowText;
	private Image highArrow;
	private Image lowArrow;
	private Image highImage;
	private Image lowImage;
	private Image fasterArrow;
	private Image slowerArrow;
	/// <summary>
	/// Animated distance, in canvas units, between the touch ring and its guide arrows. It is
	/// written by offsetTweener and read by UpdateArrowPositions.
	/// </summary>
	private float arrowOffset;
	/// <summary>
	/// Only one offset tween exists at a time; each lesson kills it before the next lesson creates
	/// a new one.
	/// </summary>
	private Tweener offsetTweener;

	private RectTransform controlHintPanel;

	private void SetupStartTrigger() {
		if (tutorialStartObject != null) {
			gameObject.layer = LayerMask.NameToLayer("Level");
			startTrigger = gameObject.AddComponent<EdgeCollider2D>();
			// A vertical segment from y -50 to 50, built from the start object's x position, so it
			// is crossed at any altitude within that span.
			startTrigger.points = new Vector2[2]
			{
				new Vector2(tutorialStartObject.transform.position.x, -50f),
				new Vector2(tutorialStartObject.transform.position.x, 50f)
			};
			startTrigger.isTrigger = true;
		}
	}

	public void Start() {

		uiCanvas = UICanvas.Instance;
		referenceResolution = uiCanvas.referenceResolution;
		zeppelin = GameController.instance.zeppelin.transform;

		SetupStartTrigger();

		// Control hints panel
		controlHintPanel = (RectTransform)uiCanvas.transform.Find("ControlHintPanel");
		// Stays hidden until ShowControlHint slides it in.
		controlHintPanel.gameObject.SetActive(false);
	}

	public void OnTriggerEnter2D(Collider2D other) {
		// The event fires for any collider. Disabling the trigger at once keeps the tutorial from
		// being scheduled twice.
		startTrigger.enabled = false;
		Invoke("StartFlyHigh", altitudeTutorialStartDelay);
	}

	/// <summary>
	/// Fly high objective
	/// </summary>
	private void StartFlyHigh() {
		highLine = (RectTransform)uiCanvas.transform.Find("HighAltitudeLine");
		highText = (RectTransform)uiCanvas.transform.Find("HighAltitudeTutorialPanel");
		highArrow = uiCanvas.transform.Find("HighArrow").GetComponent<Image>();

		highLine.gameObject.SetActive(true);
		highArrow.gameObject.SetActive(true);

		highImage = highLine.GetComponent<Image>();
		highImage.DOFade(0f, 1f).From();
		highArrow.DOFade(0f, 1f).From();
		highText.DOAnchorPos(new Vector2(0f, highText.anchoredPosition.y), 1.15f, false).SetEase(Ease.OutElastic, 1.01f, 0.4f);

		// Canvas height in reference units is width divided by aspect, and 10% of it is the arrow
		// travel. For example, 1920 / (16/9) = 1080 gives 108.
		float offset = referenceResolution.x / touchCamera.aspect * 0.1f;
		// Loops forever from the current arrowOffset to the target, restarting every 0.75 seconds
		// until killed.
		offsetTweener = DOTween.To(() => arrowOffset, x => arrowOffset = x, offset, 0.75f).SetLoops(-1);

		// The low-altitude and speed elements are fetched now because UpdateAltitudeLines, started
		// below, moves all four arrows every frame.
		lowLine = (RectTransform)uiCanvas.transform.Find("LowAltitudeLine");
		lowText = (RectTransform)uiCanvas.transform.Find("LowAltitudeTutorialPanel");
		lowArrow = uiCanvas.transform.Find("LowArrow").GetComponent<Image>();
		fasterArrow = uiCanvas.transform.Find("FasterArrow").GetComponent<Image>();
		slowerArrow = uiCanvas.transform.Find("SlowerArrow").GetComponent<Image>();

		StartCoroutine(UpdateAltitudeLines());
	}

	/// <summary>
	/// Fly low objective
	/// </summary>
	private void StartFlyLow() {
		// A negative offset moves the arrows below the ring instead of above it.
		float offset = -(referenceResolution.x / touchCamera.aspect) * 0.1f;
		offsetTweener = DOTween.To(() => arrowOffset, x => arrowOffset = x, offset, 0.75f).SetLoops(-1);

		lowLine.gameObject.SetActive(true);
		lowArrow.gameObject.SetActive(true);

		lowImage = lowLine.GetComponent<Image>();
		lowImage.DOFade(0f, 1f).From();
		lowArrow.DOFade(0f, 1f).From();
		lowText.DOAnchorPos(new Vector2(0f, lowText.anchoredPosition.y), 1.15f, false).SetEase(Ease.OutElastic, 1.01f, 0.4f);
	}

	/// <summary>
	/// Marks one lesson done: its banana turns gold and its text green, its line (if any) and
	/// arrow fade out, and its panel slides away.
	/// </summary>
	private void MiniObjectiveDone(RectTransform textPanel, Image image, Image arrow) {
		textPanel.Find("Banana").GetComponent<Image>().sprite = goldBanana;
		textPanel.Find("Text").GetComponent<Text>().DOColor(Color.green, 0.2f);
		if (image != null) {
			image.DOFade(0f, 1f);
		}
		arrow.DOFade(0f, 1f).OnComplete(() => arrow.gameObject.SetActive(false));
		textPanel.DOAnchorPos(new Vector2(1000f, textPanel.anchoredPosition.y), 0.25f).SetDelay(1.5f).SetEase(Ease.InBack);
	}

	/// <summary>
	/// Update the position of the high and low altitude arrows relative to the touch ring.
	/// </summary>
	private void UpdateArrowPositions() {
		Vector2 touchStickPos = leftStick.RingPosition;
		// The touch camera's visible size in world units. For example, orthographic size 5 at
		// aspect 16/9 gives about 17.8 by 10.
		Vector2 stickResolution = new Vector2(touchCamera.orthographicSize * 2 * touchCamera.aspect, touchCamera.orthographicSize * 2);

		// Convert stick position to world units
		touchStickPos.x = referenceResolution.x * (touchStickPos.x / stickResolution.x) + referenceResolution.x * 0.5f;
		// Height uses the same width-over-aspect canvas height as the altitude lines.
		float height = referenceResolution.x / touchCamera.aspect;
		touchStickPos.y = height * (touchStickPos.y / stickResolution.y) + height * 0.5f;
		
		Vector2 verticalArrowOffset = new Vector2(0f, arrowOffset);
		highArrow.rectTransform.anchoredPosition = touchStickPos + verticalArrowOffset;
		lowArrow.rectTransform.anchoredPosition = touchStickPos + verticalArrowOffset;
		
		Vector2 horizontalArrowOffset = new Vector2(arrowOffset, 0f);
		fasterArrow.rectTransform.anchoredPosition = touchStickPos + horizontalArrowOffset;
		// The slower arrow mirrors the faster arrow about the ring.
		slowerArrow.rectTransform.anchoredPosition = touchStickPos - horizontalArrowOffset;
	}

	/// <summary>
	/// Runs every frame until both altitudes are reached. The low check is tried only after the
	/// high one has passed, and afterwards the coroutine hands off to the speed lesson.
	/// </summary>
	private IEnumerator UpdateAltitudeLines() {

		bool highOk = false;
		bool lowOk = false;

		Camera mainCamera = Camera.main;
		float canvasHeight = referenceResolution.x / mainCamera.aspect;

		while (!highOk || !lowOk) {

			UpdateArrowPositions();

			if (!highOk) {
				if (zeppelin.position.y > highAltitude) {
					MiniObjectiveDone(highText, highImage, highArrow);
					offsetTweener.Kill(false);
					highOk = true;
					// Suspends the whole loop, lines and arrows included, for 1.5 seconds before
					// the low lesson appears.
					yield return new WaitForSeconds(1.5f);
					StartFlyLow();
				}
			}

			if (highOk && !lowOk) {
				if (zeppelin.position.y < lowAltitude) {
					MiniObjectiveDone(lowText, lowImage, lowArrow);
					offsetTweener.Kill(false);
					lowOk = true;
				}
			}

			// Viewport y (0 at the bottom, 1 at the top) times canvas height puts the line at that
			// altitude on screen. Viewport 0.75 on a 1080 canvas gives 810.
			float high = mainCamera.WorldToViewportPoint(new Vector3(0f, highAltitude, 0f)).y * canvasHeight;
			float low = mainCamera.WorldToViewportPoint(new Vector3(0f, lowAltitude, 0f)).y * canvasHeight;

			highLine.anchoredPosition = new Vector2(0f, high);
			lowLine.anchoredPosition = new Vector2(0f, low);

			yield return null;
		}

		// Speed
		yield return new WaitForSeconds(2f);
		speedDialogue.TriggerDialogue(true);
		StartCoroutine(SpeedObjective());
	}

	private IEnumerator SpeedObjective() {

		yield return new WaitForSeconds(speedTutorialStartDelay);

		RectTransform fasterText = (RectTransform)uiCanvas.transform.Find("FasterTutorialPanel");
		RectTransform slowerText = (RectTransform)uiCanvas.transform.Find("SlowerTutorialPanel");
		fasterArrow.gameObject.SetActive(true);
		slowerArrow.gameObject.SetActive(true);

		fasterArrow.DOFade(0f, 1f).From();
		slowerArrow.DOFade(0f, 1f).From();

		// Horizontal travel is 10% of the reference width, for example 192 for 1920.
		float offset = referenceResolution.x * 0.1f;
		offsetTweener = DOTween.To(() => arrowOffset, x => arrowOffset = x, offset, 0.75f).SetLoops(-1);

		fasterText.DOAnchorPos(new Vector2(0f, fasterText.anchoredPosition.y), 1f, false).SetEase(Ease.OutElastic, 1.01f, 0.4f);
		slowerText.DOAnchorPos(new Vector2(0f, slowerText.anchoredPosition.y), 1f, false).SetEase(Ease.OutElastic, 1.01f, 0.4f);

		bool fasterOk = false;
		bool slowerOk = false;

		// Speed limits
		Rigidbody2D zepRigidbody = zeppelin.GetComponent<Rigidbody2D>();
		Zeppelin zepScript = zeppelin.GetComponent<Zeppelin>();

		// Both speed checks run every frame, so the two lessons can finish in either order.
		while (!fasterOk || !slowerOk) {
			
			if (!fasterOk) {
				// Thresholds sit 5% inside the limits. For example, maxSpeed 10 needs more than
				// 9.5 and minSpeed 4 needs less than 4.2.
				if (zepRigidbody.velocity.x > zepScript.maxSpeed * 0.95f) {
					MiniObjectiveDone(fasterText, null, fasterArrow);
					fasterOk = true;
				}
			}
			
			if (!slowerOk) {
				if (zepRigidbody.velocity.x < zepScript.minSpeed * 1.05f) {
					MiniObjectiveDone(slowerText, null, slowerArrow);
					slowerOk = true;
				}
			}

			UpdateArrowPositions();
			yield return null;
		}
		offsetTweener.Kill(false);

		yield return new WaitForSeconds(2.5f);

		ObjectiveComplete();
		StartCoroutine(ShowControlHint());
	}

	private IEnumerator ShowControlHint() {

		yield return new WaitForSeconds(1.5f);

		TouchStickControl stick = GameObject.Find("InControl/TouchStickControl").GetComponent<TouchStickControl>();
		// The floating stick is off while the hint shows, and is restored from settings
		// afterwards.
		stick.snapToInitialTouch = false;

		// Slide in hints panel
		controlHintPanel.gameObject.SetActive(true);
		// Freezes scaled time. The tweens below use SetUpdate(true) so they still animate on
		// unscaled time, and yield return null still advances every frame.
		Time.timeScale = 0f;
		whooshSound.Play();
		// From() starts the panel 1000 units higher and slides it down into place.
		controlHintPanel.DOAnchorPos(new Vector2(controlHintPanel.anchoredPosition.x, controlHintPanel.anchoredPosition.y + 1000f), 0.3f, false).From().
			SetEase(Ease.OutQuad).SetUpdate(true);
		Image arrow = controlHintPanel.Find("Arrow").GetComponent<Image>();
		Tweener arrowBlink = arrow.DOFade(0f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);

		bool dialogOk = false;
		bool pauseOk = false;

		Button okButton = controlHintPanel.Find("OkButton").GetComponent<Button>();
		okButton.onClick.AddListener(() => dialogOk = true);

		Button pauseButtonProxy = controlHintPanel.Find("PauseButtonProxy").GetComponent<Button>();
		pauseButtonProxy.onClick.AddListener(() => pauseOk = true);

		// Whichever button is pressed first ends the wait.
		while (!dialogOk && !pauseOk) {
			yield return null;
		}

		Time.timeScale = 1f;

		// Anim out
		if (!pauseOk) {
			whooshSound.Play();
			controlHintPanel.DOAnchorPos(new Vector2(controlHintPanel.anchoredPosition.x, controlHintPanel.anchoredPosition.y + 1000f), 0.3f, false).SetEase(Ease.InQuad).OnComplete(() => controlHintPanel.gameObject.SetActive(false));
		}
		else {
			// On the pause-button path the panel hides at once, pause is toggled, and the pause
			// panel's scrollbar is reset to 0.
			controlHintPanel.gameObject.SetActive(false);
			GameController.instance.TogglePause();
			Scrollbar scroll = uiCanvas.pausePanel.transform.GetComponentInChildren<Scrollbar>();
			scroll.value = 0f;
		}

		stick.snapToInitialTouch = GameController.instance.settings.FloatingStick;

		yield return new WaitForSeconds(1f);
		arrowBlink.Kill(false);
		StartCoroutine(TeleportToNextTutorial());
	}

	private IEnumerator TeleportToNextTutorial() {
		Image fadeImage = uiCanvas.transform.Find("FadeImage").GetComponent<Image>();
		fadeImage.gameObject.SetActive(true);
		fadeImage.color = new Color(0f, 0f, 0f, 0f);
		yield return fadeImage.DOFade(1f, 0.5f).WaitForCompletion();

		// Move level elements
		Vector3 offset = teleportOnComplete.transform.position - zeppelin.transform.position;
		zeppelin.transform.position = teleportOnComplete.transform.position;
		// Leaves the zeppelin moving right at 7 units per second.
		zeppelin.GetComponent<Rigidbody2D>().velocity = new Vector2(7f, 0f);

		// Move parallax layers
		parallaxLayer.WarpCamera(offset);

		yield return new WaitForSeconds(0.5f);

		yield return fadeImage.DOFade(0f, 0.5f).WaitForCompletion();
		fadeImage.gameObject.SetActive(false);
		// BombingTutorial must be on this same GameObject.
		GetComponent<BombingTutorial>().TriggerTutorial();
	}
}
