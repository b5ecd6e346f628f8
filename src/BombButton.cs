/*
 * Drives the bomb fire button. Normal bombs launch on press, while bouncy and shrapnel bombs
 * charge while held, with a gauge needle showing the charge, and launch on release with the charge
 * as a fraction. Presses come from controller Action1, from the public down and up handlers, or,
 * in floating mode, from a touch that begins in a bottom-right screen region; that touch also
 * moves the button under the finger. The zeppelin's bomb-selection callback fades the gauge in or
 * out when the game switches between charged and uncharged bomb types. Positions are given as
 * percentages of the canvas reference resolution.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using InControl;
using DG.Tweening;

public class BombButton : MonoBehaviour {
	[Tooltip("Percent of screen area, bottom-right anchor")]
	public Vector2 defaultPosition;

	[Tooltip("Percent of screen area, bottom-right anchor")]
	public Vector2 floatingButtonArea;

	public Sprite standardBombButtonImage;

	public Sprite bouncyBombButtonImage;

	public float maxBounceHoldTime = 1.25f;

	/// <summary>
	/// No charge points the needle at 135 degrees and full charge at -60.
	/// </summary>
	const float needleAngleMin = 135f;
	const float needleAngleMax = -60f;

	private Zeppelin zeppelin;
	private Button button;
	private GameObject bombGauge;
	private CanvasGroup bombGaugeGroup;
	private Transform needleTransform;
	private float controlOpacity;
	private bool floating;
	/// <summary>
	/// Set by FloatingSetup when TouchManager raises OnSetup.
	/// </summary>
	private Rect worldActiveArea;
	/// <summary>
	/// The touch that owns the floating button until it ends or is canceled.
	/// </summary>
	private InControl.Touch currentTouch;
	private EventTrigger buttonEventTrigger;

	private Color normalButtonColor;
	private Color pressedButtonColor;

	private Vector2 dragStart;
	/// <summary>
	/// True between the press and the release of a charged bomb.
	/// </summary>
	private bool launchingBouncy;
	private float bouncyBombTimer;
	private BombType previousBombType;

	public void Awake () {
		button = transform.Find("Button").GetComponent<Button>();
		bombGauge = transform.Find("BouncingBombGauge").gameObject;
		bombGaugeGroup = bombGauge.GetComponent<CanvasGroup>();
		needleTransform = bombGauge.transform.Find("Needle");
		buttonEventTrigger = button.GetComponent<EventTrigger>();
	}

	// Use this for initialization
	public void Start () {
		zeppelin = GameController.instance.zeppelin;
		zeppelin.onBombSelected += OnBombSelected;
		previousBombType = BombType.Normal;
		launchingBouncy = false;
		bouncyBombTimer = 0.0f;
		bombGauge.SetActive(false);
		UpdateNeedle();

		ResetButtonPosition();
		TouchManager.OnSetup += FloatingSetup;
	}

	private void ResetButtonPosition() {
		Vector2 reference = UICanvas.Instance.referenceResolution;

		// Example: defaultPosition (10, 15) on a 1920x1080 reference gives (1728, 162).
		Vector2 defaultWorldPosition = new Vector2(reference.x * (100f - defaultPosition.x) * 0.01f, reference.y * defaultPosition.y * 0.01f);
		(transform as RectTransform).anchoredPosition = defaultWorldPosition;
	}

	public void FloatingSetup() {
		// The region hugs the right edge from the bottom. An area of (30, 50) covers x from 70 to
		// 100 percent and y from 0 to 50 percent.
		Rect activeArea = new Rect(100f - floatingButtonArea.x, 0f, floatingButtonArea.x, floatingButtonArea.y);
		worldActiveArea = TouchManager.ConvertToWorld(activeArea, TouchUnitType.Percent);
	}// Update is called once per frame

	public void Update () {
		if (zeppelin.ActiveBombType == BombType.Bouncy || zeppelin.ActiveBombType == BombType.Shrapnel) {
			if (launchingBouncy) {
				// Charge rises 1 per second while held, capped at maxBounceHoldTime. It falls
				// three times faster once released, so a full 1.25 drains in about 0.42 s.
				bouncyBombTimer = Mathf.Clamp(bouncyBombTimer + Time.deltaTime, 0.0f, maxBounceHoldTime);
			} else {
				bouncyBombTimer = Mathf.Clamp(bouncyBombTimer - Time.deltaTime * 3.0f, 0.0f, maxBounceHoldTime);
			}
			UpdateNeedle();
		}

		// Controller input is read every frame, whether or not the button is floating.
		if (InputManager.ActiveDevice.Action1.WasPressed) {
			HandleButtonDown();
		}

		if (InputManager.ActiveDevice.Action1.WasReleased) {
			HandleButtonUp();
		}

		if (floating) {
			HandleFloatButton();
		}
	}

	void HandleFloatButton () {
		if (!TouchManager.ControlsEnabled)
			return;

		if (currentTouch != null) {
			//If touch ends or cancels
			if (currentTouch.phase == TouchPhase.Ended || currentTouch.phase == TouchPhase.Canceled) {
				ColorBlock colors = button.colors;
				colors.normalColor = normalButtonColor;
				button.colors = colors;
				HandleButtonUp();
				currentTouch = null;
			}
			return;
		}

		for (int i = 0; i < TouchManager.TouchCount; i++) {
			var touch = TouchManager.Touches[i];

			// Only touches that begin this frame inside the region can claim the button.
			if (touch.phase != TouchPhase.Began) {
				continue;
			}

			var worldTouchPosition = TouchManager.ScreenToWorldPoint(touch.position);

			if (!worldActiveArea.Contains(worldTouchPosition)) {
				continue;
			}

			currentTouch = touch;

			Vector2 reference = UICanvas.Instance.referenceResolution;
			Vector3 touchViewportPosition = TouchManager.Camera.ScreenToViewportPoint(touch.position);
			(transform as RectTransform).anchoredPosition = new Vector2(reference.x * touchViewportPosition.x, ((reference.x / Camera.main.aspect) * touchViewportPosition.y));

			ColorBlock colors = button.colors;
			// Shows the button as pressed while the touch is held; the release branch above
			// restores the normal color.
			colors.normalColor = pressedButtonColor;
			button.colors = colors;
			HandleButtonDown();
			return;
		}
	}

	public void SetOpacity(float opacity) {
		controlOpacity = opacity;
		// The pressed color is 0.25 more opaque than normal, clamped to 1.
		normalButtonColor = new Color(1f, 1f, 1f, Mathf.Clamp01(opacity));
		pressedButtonColor = new Color(1f, 1f, 1f, Mathf.Clamp01(opacity + 0.25f));

		ColorBlock colors = button.colors;
		colors.normalColor = normalButtonColor;
		colors.highlightedColor = normalButtonColor;
		colors.pressedColor = pressedButtonColor;
		colors.disabledColor = colors.normalColor;
		button.colors = colors;
	}

	public void SetFloating(bool isFloating) {
		floating = isFloating;
		// The button's own EventTrigger is off while floating, so only claimed touches and
		// controller input drive it.
		buttonEventTrigger.enabled = !isFloating;

		if (!floating) {
			ResetButtonPosition();
		}
	}

	void OnBombSelected(BombType bomb) {
		if (bomb == BombType.Bouncy || bomb == BombType.Shrapnel) {
			// The gauge fades in only on a switch from an uncharged type to a charged one.
			// Switching between bouncy and shrapnel leaves it as it is.
			if (previousBombType != BombType.Bouncy && previousBombType != BombType.Shrapnel) {
				// A fade-out still running from the last switch would hide the gauge when it ends.
				bombGaugeGroup.DOKill();
				bombGauge.SetActive(true);
				bombGaugeGroup.alpha = 0;
				bombGaugeGroup.DOFade(controlOpacity, 0.3f);
				// Cleared so a press held from before the switch does not launch on release.
				launchingBouncy = false;
			}
		}
		if (bomb != BombType.Bouncy && bomb != BombType.Shrapnel) {
			if (previousBombType == BombType.Bouncy || previousBombType == BombType.Shrapnel) {
				bombGaugeGroup.DOFade(0f, 0.3f).OnComplete(() => 
					bombGauge.SetActive(false)
				);
			}
		}

		previousBombType = bomb;
	}

	public void HandleButtonDown() {
		if (zeppelin.ActiveBombType == BombType.Bouncy || zeppelin.ActiveBombType == BombType.Shrapnel) {
			bouncyBombTimer = 0f;
			launchingBouncy = true;
			// The gauge is brighter while charging; an opacity of 0.5 becomes 0.75.
			bombGaugeGroup.alpha = Mathf.Clamp01(controlOpacity + 0.25f);
		} else {
			// Other bomb types fire at once on press, and HandleButtonUp ignores them.
			zeppelin.LaunchBomb();
		}
	}

	public void HandleButtonUp() {
		if (zeppelin.ActiveBombType == BombType.Bouncy || zeppelin.ActiveBombType == BombType.Shrapnel) {
			if (launchingBouncy) {
				// The charge is passed as a 0 to 1 fraction. Holding for 0.5 s of a 1.25 s maximum
				// gives 0.4.
				zeppelin.LaunchBomb(bouncyBombTimer/maxBounceHoldTime);
				launchingBouncy = false;
				bombGaugeGroup.alpha = Mathf.Clamp01(controlOpacity);
			}
		}
	}

	private void UpdateNeedle() {
		float percent = bouncyBombTimer / maxBounceHoldTime;

		// Example: a charge of 0.4 gives Lerp(135, -60, 0.4) = 57 degrees.
		needleTransform.rotation = Quaternion.Euler(0, 0, Mathf.Lerp(needleAngleMin, needleAngleMax, percent));
	}
}
