/*
 * Runs the options screen, used both in the main menu and in game. Start looks up the controls,
 * and SetWidgetValues copies the settings into them. Each change handler writes back to the shared
 * settings object and raises settingsChanged, which leads to SavePreferences on close, on leaving
 * to the menu or on restart. ignoreChanges keeps the callbacks fired by SetWidgetValues from
 * counting as edits. In game, where mainMenuPanel is unset, opening pauses time and enables the
 * object, and the end of the hide animation resumes time and disables it.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using DG.Tweening;

public class OptionsPanel : SlidablePanel {
    private const string termsConditionsURL = "http://www.publisher.example/game-terms-and-conditions";

    public GameObject mainMenuPanel;
    public GameObject resetConfirmDialogPrefab;
    
    public AudioSource clickSound;

    /// <summary>
    /// Raised by the handlers after an edit and cleared when the panel is shown, so only edits from
    /// the current visit lead to SavePreferences.
    /// </summary>
    internal bool settingsChanged;

    public bool InTransition { get { return isInTransition; } }

    private MainMenu mainMenu;

    private Toggle soundToggle;
    private Toggle musicToggle;
    private Slider volumeSlider;
    private Slider musicVolumeSlider;
    private Slider dialogueVolumeSlider;
    private Toggle dialogueTextToggle;
    private Toggle dialogueVoiceToggle;
    private Slider transparencySlider;
    private Toggle floatingStickToggle;
    private Toggle floatingBombButtonToggle;
    private Toggle analyticsToggle;

    private Button menuButton;
    private Button resetButton;

    private Toggle unlockLevelsToggle;
    private Toggle unlockPowerupsToggle;

    /// <summary>
    /// True only while SetWidgetValues assigns values; setting Toggle.isOn or Slider.value raises
    /// their change events, which would otherwise count as edits and play clicks.
    /// </summary>
    private bool ignoreChanges;

    private GameObject resetConfirmDialog;

    private GooglePlayOptionsPanel gpPanel;
	private GameObject gpSaveButton;
	
    // Use this for initialization
    public override void Start () {
		base.Start();
		
		// An unset mainMenuPanel marks the in-game copy, which TogglePanel and AnimationComplete
		// check.
		if (mainMenuPanel != null) {
			mainMenu = mainMenuPanel.GetComponent<MainMenu>();
		}

        Transform contents = transform.Find("OptionsBgPanel/ScrollView/OptionsContent");
        
        gpPanel = GetComponentInChildren<GooglePlayOptionsPanel>();

        // Toggles are found by GameObject.Find across the scene, which finds active objects only;
        // the sliders are found by relative path under contents.
        soundToggle = GameObject.Find("PlaySoundsToggle").GetComponent<Toggle>();
        musicToggle = GameObject.Find("PlayMusicToggle").GetComponent<Toggle>();
        
        volumeSlider = contents.Find("Volume/Slider").GetComponent<Slider>();
        musicVolumeSlider = contents.Find("MusicVolume/Slider").GetComponent<Slider>();
        dialogueVolumeSlider = contents.Find("DialogueSettings/Slider").GetComponent<Slider>();

        dialogueTextToggle = GameObject.Find("DialogueTextToggle").GetComponent<Toggle>();
        dialogueVoiceToggle = GameObject.Find("DialogueVoiceToggle").GetComponent<Toggle>();

        transparencySlider = contents.Find("ControlOpacity/Slider").GetComponent<Slider>();

        floatingStickToggle = GameObject.Find("FloatingStickToggle").GetComponent<Toggle>();
        floatingBombButtonToggle = GameObject.Find("FloatingBombButtonToggle").GetComponent<Toggle>();

        // This object may not exist if the user has opted out of analytics already
        var analyticsOption = GameObject.Find("AnalyticsOptout");
        if (analyticsOption != null) {
            analyticsToggle = analyticsOption.transform.Find("AnalyticsToggle").GetComponent<Toggle>();
        }

        // The debug toggles stay null when DebugOptions is absent, and SetWidgetValues checks for
        // that.
        Transform debugOptions = contents.Find("DebugOptions");
        if (debugOptions != null) {
            unlockLevelsToggle = debugOptions.Find("UnlockLevelsToggle").GetComponent<Toggle>();
            unlockPowerupsToggle = debugOptions.Find("UnlockPowerupsToggle").GetComponent<Toggle>();
        }
        
        SetWidgetValues();

        settingsChanged = false;
    }

    public void SetWidgetValues()
    {
        // soundToggle is null until Start has run, so an earlier call returns without touching any
        // widget.
        if (soundToggle == null) {
            return;
        }

        ignoreChanges = true;

        soundToggle.isOn = GameController.instance.settings.PlaySounds;
        musicToggle.isOn = GameController.instance.settings.PlayMusic;
        
        volumeSlider.value = GameController.instance.settings.Volume;
        musicVolumeSlider.value = GameController.instance.settings.MusicVolume;
        dialogueVolumeSlider.value = GameController.instance.settings.DialogueVolume;

        dialogueTextToggle.isOn = GameController.instance.settings.ShowDialogueText;
        dialogueVoiceToggle.isOn = GameController.instance.settings.PlayDialogueVoice;

        // The slider shows transparency, the inverse of ControlOpacity: an opacity of 0.8 displays
        // as 0.2, and OnControlOpacityChanged converts it back.
        transparencySlider.value = 1 - GameController.instance.settings.ControlOpacity;

        floatingStickToggle.isOn = GameController.instance.settings.FloatingStick;
        floatingBombButtonToggle.isOn = GameController.instance.settings.FloatingBombButton;
        
        if (analyticsToggle != null) {
            analyticsToggle.isOn = GameController.instance.settings.AnalyticsEnabled;
        }

        if (unlockLevelsToggle != null) {
            unlockLevelsToggle.isOn = GameController.instance.levelsUnlockedDebug;
        }
        if (unlockPowerupsToggle != null) {
            unlockPowerupsToggle.isOn = SettingsHandler.powerupsUnlockedDebug;
        }

        ignoreChanges = false;
    }

    public void TogglePanel()
    {
        // Presses during a slide are ignored, so Show and Hide never overlap here.
        if (isInTransition) {
            return;
        }
        
        if (!isVisible) {
            // If mainMenuPanel is null, we're in the game and the panel
            // starts off as disabled, so we need to enable it (so the
            // coroutine can execute).
            if (mainMenuPanel == null) {
                gameObject.SetActive(true);
            }
            
            // Time stays frozen while the panel is open; AnimationComplete sets it back to 1 only
            // after the hide finishes.
            Time.timeScale = 0;
            SetWidgetValues();
            settingsChanged = false;
            Show(true);
        } else {
            // Ensure we save changes before exiting, in case we pause the game
            // and it's killed. If mainMenuPanel is null, we're in the game
            // so make sure we continue the game.
            if (settingsChanged) {
                GameController.instance.settings.SavePreferences();
            }
            Hide(true);
        }
    }
	
    public override void Show(bool animated = true) {
        // Show also clears settingsChanged, so opening through Show directly, as MainMenu does,
        // starts a fresh set of edits too.
        settingsChanged = false;
        
        if (gpPanel != null) {
            gpPanel.UpdatePanel(true);
        }

        base.Show(animated);
    }
	
	public override void AnimationComplete()
	{
		base.AnimationComplete();

        // On hide, this restores the time scale in both menu and game, and disables the in-game
        // copy until TogglePanel enables it again.
        if (!isVisible) {
            Time.timeScale = 1;
        	
            if (mainMenuPanel == null) {
            	gameObject.SetActive(false);
            }
    	}
	}

    public void OnMenuButton()
    {
        // Pending edits are saved before loading level 0, because leaving through this path skips
        // OnBack and TogglePanel.
        if (settingsChanged) {
            GameController.instance.settings.SavePreferences();
        }
        GameController.instance.LoadLevel(0);
    }

    public void OnResetButton()
    {
        if (settingsChanged) {
            GameController.instance.settings.SavePreferences();
        }
        GameController.instance.RestartLevel();
    }

    public void OnToggle(Toggle t)
    {
        if (ignoreChanges) {
            return;
        }

        SettingsHandler s = GameController.instance.settings;
        if (t == soundToggle) {
            s.PlaySounds = t.isOn;
        } else if (t == musicToggle) {
            s.PlayMusic = t.isOn;
        } else if (t == dialogueTextToggle) {
            s.ShowDialogueText = t.isOn;
        } else if (t == dialogueVoiceToggle) {
            s.PlayDialogueVoice = t.isOn;
        } else if (t == floatingStickToggle || t == floatingBombButtonToggle) {
            s.FloatingStick = floatingStickToggle.isOn;
            s.FloatingBombButton = floatingBombButtonToggle.isOn;
            // Inform the HUD controller so it can update the HUD
            GameController.instance.SetFloatingControls(s.FloatingStick, s.FloatingBombButton);
            GameController.instance.ChangeControlOpacity(s.ControlOpacity);
        } else if (t == unlockLevelsToggle) {
            GameController.instance.levelsUnlockedDebug = t.isOn;
        } else if (t == unlockPowerupsToggle) {
            SettingsHandler.powerupsUnlockedDebug = t.isOn;
        } else if (t == analyticsToggle) {
            s.AnalyticsEnabled = t.isOn;
        }
        // The sound toggle clicks only when it is switched on; every other toggle clicks on any
        // change.
        if (clickSound != null) {
            if (t == soundToggle) {
                if (t.isOn) {
                    clickSound.Play();
                }
            } else {
                clickSound.Play();
            }
        }
        settingsChanged = true;
    }

    public void OnVolumeChanged(float volume)
    {
        if (ignoreChanges) {
            return;
        }
        GameController.instance.settings.Volume = volume;
        settingsChanged = true;
    }

    public void OnMusicVolumeChanged(float musicVolume)
    {
        if (ignoreChanges) {
            return;
        }
        GameController.instance.settings.MusicVolume = musicVolume;
        settingsChanged = true;
    }

    public void OnDialogueVolumeChanged(float dialogueVolume)
    {
        if (ignoreChanges) {
            return;
        }
        GameController.instance.settings.DialogueVolume = dialogueVolume;
        settingsChanged = true;
    }

    public void OnControlOpacityChanged(float opacity)
    {
        if (ignoreChanges) {
            return;
        }
        // The stored and applied opacity is 1 minus the slider value: a slider at 0.3 gives an
        // opacity of 0.7.
        GameController.instance.settings.ControlOpacity = 1 - opacity;
        GameController.instance.ChangeControlOpacity(1 - opacity);
        settingsChanged = true;
    }
    
    public void OnBack()
    {
        if (settingsChanged) {
            GameController.instance.settings.SavePreferences();
        }
        Hide(true);
        // mainMenu is assigned in Start only when mainMenuPanel is set.
        mainMenu.Show(true);
    }
	
	public void OnSaveGameButton() 
	{
        CloudSaveManager.Instance.ChooseGPSave();
    }

    public void OnResetSaveButton()
    {
        resetConfirmDialog = Instantiate(resetConfirmDialogPrefab);
        // The dialog is parented to this panel's parent rather than to this panel. Its answer
        // arrives through onComplete, which destroys it.
        resetConfirmDialog.transform.SetParent(transform.parent, false);

        Text dialogText = resetConfirmDialog.transform.Find("ResetDialog/Description").GetComponent<Text>();
        dialogText.text = LanguageManager.Instance.GetTextValue("Menu.ResetWarningGP");

        ResetSaveConfirmDialog dialogScript = resetConfirmDialog.GetComponent<ResetSaveConfirmDialog>();
        dialogScript.onComplete = OnResetSaveDialogComplete;
    }

    private void OnResetSaveDialogComplete(bool shouldReset)
    {
        // Scores are reset only on confirmation; the dialog is destroyed either way.
        if (shouldReset) {
            GameController.instance.settings.ResetScores(true);
        }
        
        Destroy(resetConfirmDialog);
    }
    
    public void OnTermsConditionsButton()
    {
        Application.OpenURL(termsConditionsURL);
    }
}
