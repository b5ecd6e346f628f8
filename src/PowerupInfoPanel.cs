/*
 * Scrollable list of every powerup, built on the first Show with one row per entry in the
 * PowerupData resource, in the same order. Rows are refilled on each Show and whenever the save
 * game changes, through a subscription that OnDestroy removes.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using DG.Tweening;

public class PowerupInfoPanel : MonoBehaviour
{
	public GameObject rowPrefab;
	public int rowHeight;

	const string unlockFormatKey = "Powerup.UnlockedAt";
	
	PowerupInfoRow[] rows;
	
	PowerupData powerupData;

	void Initialize()
	{
		RectTransform content = (RectTransform)transform.Find("PowerupScrollView/PowerupContent");
		powerupData = Resources.Load("PowerupData") as PowerupData;
		rows = new PowerupInfoRow[powerupData.powerups.Count];

		for (int i = 0; i < powerupData.powerups.Count; i++)
		{
			GameObject o = Instantiate(rowPrefab);
			o.transform.SetParent(content, false);
			
			rows[i] = o.GetComponent<PowerupInfoRow>();
			rows[i].Initialize();
		}		

		// make the scroll view rect extend to the total row sizes
		content.sizeDelta = new Vector2(content.sizeDelta.x, rowHeight * rows.Length + 10 * rows.Length + 10);

		GameController.instance.settings.onSaveGameChanged += UpdateRows;
	}

	public void OnDestroy()
	{
		// Guarded because the controller or its settings may already be gone when this panel is
		// destroyed.
		if (GameController.instance != null && GameController.instance.settings != null)
		{
			GameController.instance.settings.onSaveGameChanged -= UpdateRows;
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
		
		if (rows == null)
		{
			Initialize();
		}
		
		UpdateRows();
		
		CanvasGroup group = GetComponent<CanvasGroup>();
		group.alpha = 0;
		group.DOFade(1, 0.3f);
	}
	
	public void Hide()
	{
		CanvasGroup group = GetComponent<CanvasGroup>();
		group.DOFade(0, 0.3f).OnComplete(()=>
		{
			gameObject.SetActive(false);
		});
	}
	
	public void UpdateRows()
	{
		for (int i = 0; i < rows.Length; i++)
		{
			PowerupDescription desc = powerupData.powerups[i];
			rows[i].Icon = desc.unlockImage;
			if (IsUnlocked(desc.id))
			{
				rows[i].Title = LanguageManager.Instance.GetTextValue(desc.displayName);
				rows[i].Description = LanguageManager.Instance.GetTextValue(desc.helpText);
			}
			else
			{
				// Locked powerups hide their name and show, in orange, how many bananas unlock
				// them.
				rows[i].Title = "???";
				string format = "<color=#e19c14>" + LanguageManager.Instance.GetTextValue(unlockFormatKey) + "</color>";
				rows[i].Description = string.Format(format, desc.bananasToUnlock);
			}
		}
	}
	
	bool IsUnlocked(string powerupId)
	{
		// Linear scan of the unlocked list by id; with an empty list every row shows as locked.
		var powerups = GameController.instance.settings.UnlockedPowerups;
		for (int i = 0; i < powerups.Count; i++)
		{
			if (powerups[i].id == powerupId)
			{
				return true;
			}
		}
		return false;
	}
}
