/*
 * Reusable popup announcing a newly unlocked powerup. Its setters fill the localized description,
 * the next-unlock hint, the icon and the icon offset. Show slides the panel in; OK slides it out
 * and deactivates the object rather than destroying it.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using DG.Tweening;

public class PowerupUnlockDialog : MonoBehaviour
{
	const string descriptionFormatKey = "Powerup.NewPowerup";
	const string nextUnlockFormatKey = "Powerup.NextPowerup";
	
	RectTransform unlockPanel;
	Text descriptionText;
	Text nextUnlockText;
	Image powerupImage;
	Button okButton;
	
	public string Description
	{
		set
		{
			// Brackets in the localized format become orange color tags, then the localized
			// powerup name fills its first placeholder.
			string format = LanguageManager.Instance.GetTextValue(descriptionFormatKey).Replace("[", "<color=#e19c14>").Replace("]", "</color>");
			descriptionText.text = string.Format(format, LanguageManager.Instance.GetTextValue(value));
		}
	}
	
	public int NextUnlock
	{
		set
		{
			// -1 means there is no further unlock, which blanks the hint; any other value, such as
			// 50, fills the format's placeholder.
			if (value != -1)
			{
				string format = LanguageManager.Instance.GetTextValue(nextUnlockFormatKey);
				nextUnlockText.text = string.Format(format, value);
			}
			else
			{
				nextUnlockText.text = string.Empty;
			}
		}
	}
	
	public Sprite PowerupIcon
	{
		get
		{
			return powerupImage.sprite;
		}
		set
		{
			powerupImage.sprite = value;
		}
	}

	public Vector2 IconOffset
	{
		set
		{
			RectTransform iconRect = (RectTransform)powerupImage.transform;
			iconRect.anchoredPosition = value;
		}
	}
	
	public void Awake()
	{
		unlockPanel = (RectTransform)transform.Find("UnlockPanel");
		descriptionText = unlockPanel.Find("Description").GetComponent<Text>();
		nextUnlockText = unlockPanel.Find("NextUnlockText").GetComponent<Text>();
		powerupImage = unlockPanel.Find("PowerupImage").GetComponent<Image>();		
		okButton = unlockPanel.Find("OkButton").GetComponent<Button>();
		okButton.onClick.AddListener(OkPressed);
	}
	
	/// <summary>
	/// Counterpart of Hide: the panel slides in from the right.
	/// </summary>
	public void Show()
	{
		gameObject.SetActive(true);
		Vector2 referenceResolution = UICanvas.Instance.referenceResolution;
		// With a reference width of 1080 the panel starts at x 1080 and tweens to 0, and Hide
		// later sends it to -1080, keeping its y.
		unlockPanel.anchoredPosition = new Vector2(referenceResolution.x, unlockPanel.anchoredPosition.y);
		unlockPanel.DOAnchorPos(new Vector2(0, unlockPanel.anchoredPosition.y), 0.3f).SetEase(Ease.OutQuad);
	}

	public void Hide()
	{
		Vector2 referenceResolution = UICanvas.Instance.referenceResolution;
		Vector2 pos = new Vector2(-referenceResolution.x, unlockPanel.anchoredPosition.y);
		unlockPanel.DOAnchorPos(pos, 0.3f).SetEase(Ease.OutQuad).OnComplete(() =>
		{
			gameObject.SetActive(false);
		});
	}
	
	public void OkPressed()
	{
		Hide();
	}
}
