/*
 * Pause overlay that freezes game time while open and switches between an optional objectives tab
 * and an options tab. Start finds children by path and restores the last chosen tab from a static
 * flag. TogglePanel saves Time.timeScale before setting it to 0. AnimationComplete restores it and
 * deactivates the object once the closing slide ends. Closing, going to the menu and resetting all
 * first save preferences if the options panel reports changes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PausePanel : SlidablePanel
{
	/// <summary>
	/// Static, so the chosen tab outlives this panel and the next Start shows it again.
	/// </summary>
	public static bool optionsTabActive = false;

	GameObject objectiveTab;
	GameObject optionsTab;
	ObjectiveLayout objectiveLayout;
	OptionsPanel optionsPanel;
	
	Button menuButton;
	Button resetButton;
	Button objectivesTabButton;
	Button optionsTabButton;
	ColorBlock activeTabColors;
	ColorBlock inactiveTabColors;

	float oldTimeScale;
		
	public override void Start()
	{
		base.Start();
		
		var objectives = transform.Find("ObjectiveTab");
		// Scenes without an ObjectiveTab child leave objectiveTab, objectiveLayout and
		// objectivesTabButton null, and later code checks for that before touching them.
		if (objectives != null)
		{
			objectiveTab = transform.Find("ObjectiveTab").gameObject;
			objectiveLayout = transform.Find("ObjectiveTab/ObjectiveLayout").GetComponent<ObjectiveLayout>();
			if (objectiveLayout.enabled)
			{
				objectiveLayout.Initialize();
			}
		}
		
		optionsTab = transform.Find("OptionsTab").gameObject;
		optionsPanel = optionsTab.GetComponent<OptionsPanel>();
		optionsPanel.Show(objectives == null);

		Transform tabButtons = transform.Find("TabButtons");
		if (objectives != null)
		{
			objectivesTabButton = tabButtons.Find("ObjectivesTabButton").GetComponent<Button>();
		}
		optionsTabButton = tabButtons.Find("OptionsTabButton").GetComponent<Button>();

		menuButton = transform.Find("MenuButton").GetComponent<Button>();
		resetButton = transform.Find("ResetButton").GetComponent<Button>();

		menuButton.onClick.AddListener(OnMenuButton);
		resetButton.onClick.AddListener(OnResetButton);

		activeTabColors = ColorBlock.defaultColorBlock;
		// Highlighted matches normal, so hovering never changes a tab's shade; the active tab is a
		// lighter grey (0.6) than the inactive one (0.3).
		activeTabColors.normalColor = new Color(0.6f, 0.6f, 0.6f, 1);
		activeTabColors.highlightedColor = activeTabColors.normalColor;

		inactiveTabColors = ColorBlock.defaultColorBlock;
		inactiveTabColors.normalColor = new Color(0.3f, 0.3f, 0.3f, 1);
		inactiveTabColors.highlightedColor = inactiveTabColors.normalColor;

		SetTabsState();
	}
	
	public bool InTransition
	{
		get
		{
			return isInTransition;
		}
	}
	
	public void TogglePanel()
	{
		// Toggles during a slide are dropped, so a close cannot start before the open animation
		// finishes.
		if (isInTransition)
		{
			return;
		}

		if (!isVisible)
		{
			gameObject.SetActive(true);

			if (objectiveLayout != null && objectiveLayout.enabled)
			{
				LevelDescription levelDescription = GameController.instance.LevelData[GameController.instance.selectedLevel];
				// The boss scene gets its own objective view instead of the level's data.
				if (levelDescription.sceneName == "LevelBoss")
				{
					objectiveLayout.SetBoss();
				}
				else
				{
					objectiveLayout.SetLevelData(levelDescription);
				}
				objectiveLayout.SetBananas(GameController.instance.Bananas);
			}
			
			oldTimeScale = Time.timeScale;
			Time.timeScale = 0;

			optionsPanel.SetWidgetValues();
			// Cleared after the widgets are loaded with current values, so only edits made while
			// paused trigger a save on close.
			optionsPanel.settingsChanged = false;

			Show();
			transform.SetAsLastSibling();
		}
		else
		{
			if (optionsPanel.settingsChanged)
			{
				GameController.instance.settings.SavePreferences();
			}

			Hide();
		}
	}
	
	public override void AnimationComplete()
	{
		base.AnimationComplete();
		
		// Time is restored and the object deactivated only when the slide ended hidden, so the
		// panel stays drawn while sliding out.
		if (!isVisible)
		{
			Time.timeScale = oldTimeScale;
			gameObject.SetActive(false);
		}
	}
	
	public void OnMenuButton()
	{
		// Leaving the level bypasses TogglePanel, so pending option changes are saved here
		// instead.
		if (optionsPanel.settingsChanged)
		{
			GameController.instance.settings.SavePreferences();
		}
		
		GameController.instance.LoadMainMenu(MainMenuLoadState.ShowLevels, GameController.instance.selectedLevel);
	}
	
	public void OnResetButton()
	{
		if (optionsPanel.settingsChanged)
		{
			GameController.instance.settings.SavePreferences();
		}
		
		GameController.instance.RestartLevel();
	}
	
	void SetTabsState()
	{
		if (optionsTabActive)
		{
			if (objectiveTab != null)
			{
				objectiveTab.SetActive(false);
				objectivesTabButton.colors = inactiveTabColors;
			}
			optionsTab.SetActive(true);
			optionsTabButton.colors = activeTabColors;
		}
		else
		{
			if (objectiveTab != null)
			{
				objectiveTab.SetActive(true);
				objectivesTabButton.colors = activeTabColors;
				optionsTab.SetActive(false);
				optionsTabButton.colors = inactiveTabColors;
			}
		}
	}
	
	public void OnObjectiveTab()
	{
		optionsTabActive = false;
		SetTabsState();
	}
	
	public void OnOptionsTab()
	{
		optionsTabActive = true;
		SetTabsState();
	}
}
