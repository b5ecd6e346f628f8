/*
 * Popup announcing a picked-up powerup. Its setters fill localized text, the icon and the icon
 * position. OK slides the panel off to the left and destroys the whole dialog when the slide ends,
 * while onOkButton runs right away.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using SmartLocalization;
using DG.Tweening;

public class PowerupHelpDialog : MonoBehaviour
{
	const string pickupTextKey = "Powerup.PickedUp";
	
	RectTransform panel;
	Text pickupText;
	Text helpText;
	Image icon;
	
	public Action onOkButton;
	
	public string PowerupName
	{
		set
		{
			string powerupName = LanguageManager.Instance.GetTextValue(value);
			// Brackets in the localized format become orange rich-text tags: "[{0}] found" becomes
			// "<color=#e19c14>{0}</color> found" before the name fills {0}.
			string format = LanguageManager.Instance.GetTextValue(pickupTextKey).Replace("[", "<color=#e19c14>").Replace("]", "</color>");
			pickupText.text = string.Format(format, powerupName);
		}
	}
	
	public string HelpText
	{
		set
		{
			string resultText = LanguageManager.Instance.GetTextValue(value);
			helpText.text = resultText.Replace("[", "<color=#e19c14>").Replace("]", "</color>");
		}
	}
	
	public Sprite PowerupIcon
	{
		set
		{
			icon.sprite = value;
		}
	}

	public Vector2 IconOffset
	{
		set
		{
			RectTransform iconRect = (RectTransform)icon.transform;
			iconRect.anchoredPosition = value;
		}
	}
	
	public void Awake()
	{
		panel = (RectTransform)transform.Find("Panel");		
		pickupText = transform.Find("Panel/PickupText").GetComponent<Text>();
		helpText = transform.Find("Panel/HelpText").GetComponent<Text>();
		icon = transform.Find("Panel/IconBg/Icon").GetComponent<Image>();
		
		Button okButton = transform.Find("Panel/OkButton").GetComponent<Button>();
		okButton.onClick.AddListener(OkPressed);
	}
	
	public void Hide()
	{
		Vector2 referenceResolution = UICanvas.Instance.referenceResolution;
		Vector2 pos = new Vector2(-referenceResolution.x, panel.anchoredPosition.y);
		// SetUpdate(true) runs the tween on unscaled time, so it still moves while Time.timeScale
		// is 0.
		panel.DOAnchorPos(pos, 0.3f).SetUpdate(true).SetEase(Ease.OutQuad).OnComplete(() =>
		{
			Destroy(gameObject);
		});
	}
	
	public void OkPressed()
	{
		Hide();
		onOkButton.Invoke();
	}
}
