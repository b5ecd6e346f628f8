using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using InControl;

/// <summary>
/// The in-game HUD: score and combo, bananas, the pause panel, the power-up icon with its timer,
/// the power-up help dialog and the touch controls. Scripts reach it through Instance; children
/// such as PauseButton, DialoguePanel and FadeImage are found by name.
/// </summary>
public class UICanvas : MonoBehaviour
{
	public static UICanvas Instance { get; private set; }

	public RectTransform aimAssistIcon;
	public GameObject bombButton;
	public BananaPanel bananaPanel;
	public Text scoreDisplay;
	public Text multiplierDisplay;
	public PausePanel pausePanel;
	public GameObject powerupPanel;
	public Image powerupIcon;
	public Image powerupDurationGauge;
	public GameObject powerupHelpDialogPrefab;

	/// <summary>
	/// The canvas size that UI positions are given in, whatever the screen size.
	/// </summary>
	public Vector2 referenceResolution
	{
		get { return GetComponent<CanvasScaler>().referenceResolution; }
	}

	/// <summary>
	/// Remaining share of the active power-up's time, 1 when it starts and 0 when it runs out.
	/// </summary>
	public float PowerupDuration
	{
		set { powerupDurationGauge.fillAmount = value; }
	}

	public void Awake()
	{
		Instance = this;
	}

	public void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Shows the help dialog for a power-up picked up for the first time and waits for its OK.
	/// </summary>
	public IEnumerator ShowPowerupHelp(PowerupDescription description)
	{
		GameObject dialogObject = Instantiate(powerupHelpDialogPrefab);
		dialogObject.transform.SetParent(transform, false);
		PowerupHelpDialog dialog = dialogObject.GetComponent<PowerupHelpDialog>();
		dialog.PowerupName = description.displayName;
		dialog.HelpText = description.helpText;
		dialog.PowerupIcon = description.unlockImage;
		dialog.IconOffset = description.imageOffset;

		bool closed = false;
		dialog.onOkButton = () => closed = true;
		while (!closed)
		{
			yield return null;
		}
	}

	public void ShowPowerup(Sprite icon)
	{
		powerupIcon.sprite = icon;
		powerupDurationGauge.fillAmount = 1;
		powerupPanel.SetActive(true);
	}

	public void HidePowerup()
	{
		powerupPanel.SetActive(false);
	}

	/// <summary>
	/// Takes the HUD and the controls away, for the endings that leave the level without the
	/// debriefing.
	/// </summary>
	public void HideUI()
	{
		EnableControls(false);
		scoreDisplay.gameObject.SetActive(false);
		multiplierDisplay.gameObject.SetActive(false);
		bananaPanel.gameObject.SetActive(false);
		powerupPanel.SetActive(false);
		transform.Find("PauseButton").gameObject.SetActive(false);
	}

	public void EnableControls(bool enable)
	{
		TouchManager.ControlsEnabled = enable;
		bombButton.SetActive(enable);
	}

	public void ChangeControlOpacity(float opacity)
	{
		bombButton.GetComponent<BombButton>().SetOpacity(opacity);
	}

	/// <summary>
	/// A floating stick centres itself where the thumb lands; a floating bomb button follows the
	/// touch in its corner of the screen.
	/// </summary>
	public void SetFloatingControls(bool stick, bool bomb)
	{
		TouchStickControl stickControl = FindObjectOfType<TouchStickControl>();
		if (stickControl != null)
		{
			stickControl.snapToInitialTouch = stick;
		}
		bombButton.GetComponent<BombButton>().SetFloating(bomb);
	}
}
