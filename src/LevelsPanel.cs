using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using System.Collections.Generic;

/// <summary>
/// The level list: a button for each level between the menu and the tutorial, with its best score
/// and bananas, locked until the player has the bananas it needs. Selecting a level shows its
/// briefing with the objectives, and Play starts it.
/// </summary>
public class LevelsPanel : SlidablePanel
{
	public GameObject levelButtonPrefab;
	public RectTransform buttonContent;
	public Scrollbar scrollbar;
	public GameObject briefingPanel;
	public Text briefingTitle;
	public Text briefingDescription;
	public ObjectiveLayout objectiveLayout;

	private List<Button> buttons;
	private int selectedLevel;

	public override void Start()
	{
		base.Start();
		objectiveLayout.Initialize();
		briefingPanel.SetActive(false);
		BuildButtons();
		// A save adopted from the cloud, after signing in from Options, can change scores and locks.
		GameController.instance.settings.onSaveGameChanged += UpdateButtons;
	}

	public void OnDestroy()
	{
		if (GameController.instance != null && GameController.instance.settings != null)
		{
			GameController.instance.settings.onSaveGameChanged -= UpdateButtons;
		}
	}

	// Level 0 is the main menu and the last entry the tutorial, so neither gets a button.
	void BuildButtons()
	{
		List<LevelDescription> levels = GameController.instance.LevelData;
		buttons = new List<Button>();
		for (int i = 1; i < levels.Count - 1; i++)
		{
			GameObject go = Instantiate(levelButtonPrefab);
			go.transform.SetParent(buttonContent, false);
			go.GetComponent<Image>().sprite = levels[i].levelButtonImage;
			go.transform.Find("Title").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue(levels[i].title);

			Button button = go.GetComponent<Button>();
			int index = i;
			button.onClick.AddListener(() => SelectLevel(index, true));
			buttons.Add(button);
		}
		UpdateButtons();
	}

	/// <summary>
	/// Shows each level's best score and bananas, and locks it until the player has the bananas it
	/// needs.
	/// </summary>
	void UpdateButtons()
	{
		GameController controller = GameController.instance;
		int totalBananas = controller.settings.GetTotalBananas();
		for (int i = 0; i < buttons.Count; i++)
		{
			LevelDescription level = controller.LevelData[i + 1];
			Transform buttonTransform = buttons[i].transform;
			bool locked = !controller.levelsUnlockedDebug && (!level.isEnabled || totalBananas < level.bananasToUnlock);
			buttonTransform.Find("Score").GetComponent<Text>().text = controller.settings.GetLevelScore(level.sceneName).ToString();
			buttonTransform.Find("Bananas").GetComponent<Text>().text = controller.settings.GetNumberOfBananas(level.sceneName) + "/5";
			buttonTransform.Find("Lock").gameObject.SetActive(locked);
			buttons[i].interactable = !locked;
		}
	}

	/// <summary>
	/// Shows the level's briefing; its bananas drop in one by one when animated.
	/// </summary>
	public void SelectLevel(int level, bool animated)
	{
		selectedLevel = level;
		LevelDescription description = GameController.instance.LevelData[level];
		briefingPanel.SetActive(true);
		briefingTitle.text = LanguageManager.Instance.GetTextValue(description.title);
		briefingDescription.text = LanguageManager.Instance.GetTextValue(description.description);
		objectiveLayout.SetLevelData(description);
		objectiveLayout.SetBananas(GameController.instance.settings.GetLevelBananas(description.sceneName), animated);
	}

	/// <summary>
	/// Scrolls the list so that the level's button is in view.
	/// </summary>
	public void ScrollToButton(int level)
	{
		if (buttons.Count > 1)
		{
			scrollbar.value = Mathf.Clamp01((float)(level - 1) / (buttons.Count - 1));
		}
	}

	public void OnPlayPressed()
	{
		GameController.instance.LoadLevel(selectedLevel);
	}
}
