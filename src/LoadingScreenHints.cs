using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

/// <summary>
/// Puts a random hint, by its localization key, into the loading screen's "LoadingHint" text.
/// </summary>
public class LoadingScreenHints : MonoBehaviour
{
	public string[] hintKeys;

	public void ShowRandomHint()
	{
		if (hintKeys.Length == 0)
		{
			return;
		}
		Text hintText = transform.Find("LoadingHint").GetComponent<Text>();
		hintText.text = LanguageManager.Instance.GetTextValue(hintKeys[Random.Range(0, hintKeys.Length)]);
	}
}
