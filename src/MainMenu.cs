/*
 * Runs the main menu screen. On load it starts the menu music, then shows the levels and options
 * panels once with UI sound muted. It waits for both panels to report the end of their slide
 * through the delegate callback, hides everything, and only then shows the state requested by
 * SetMenuState. Button handlers ignore input while the loading screen is up. Play goes through the
 * intro movie and tutorial flags, and Extras slides this panel up and fades the main buttons,
 * which BackFromExtras reverses using the saved Y position.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using System.Collections;
using DG.Tweening;

public class MainMenu : SlidablePanel, SlidablePanelDelegate {
	public GameObject mainMenuPanel;
	public SlidablePanel optionsPanel;
	public SlidablePanel levelsPanel;
    public ExtrasPanel extrasPanel;
    public SlidablePanel zeppelinPanel;
    public AudioMixer audioMixer;
    public AudioClip mainMusic;

    public Image playButton;
    public Image optionsExtrasButton;

    internal SettingsHandler settings;

    private GameObject activePanel;
    private bool optionsInitialized;
    private bool levelsInitialized;
	
    /// <summary>
    /// initialState and initialSelectedLevel are set by SetMenuState before ReallyStart runs, and
    /// are reset to Default and 0 at its end, so a requested state applies to one load only.
    /// </summary>
    private MainMenuLoadState initialState;
    private int initialSelectedLevel;
    /// <summary>
    /// Anchored Y saved by OnExtrasPressed so that BackFromExtras can slide the panel back to the
    /// same height.
    /// </summary>
    private float originalY;
	
	public void Awake() {
        Application.targetFrameRate = 60;
        
        settings = GameController.instance.settings;

        // Play the main music
        AudioController.instance.PlayMusic(mainMusic);
        if (!settings.PlayMusic) {
            AudioController.instance.PauseMusic();
        }
	}
	
	public override void Start () {
        base.Start();
        
        // initialize to zero so that it's not uninitialized
        optionsInitialized = false;
        levelsInitialized = false;

        // With this menu as delegate, PanelAnimationComplete learns when each panel finishes its
        // first slide; the delegates are cleared again once options and levels have both reported.
        optionsPanel.panelDelegate = this;
        levelsPanel.panelDelegate = this;
        zeppelinPanel.panelDelegate = this;

        // The loading screen stays up through the muted warm-up and is hidden in ReallyStart by
        // whichever state branch runs.
        GameController.instance.ShowLoadingScreen(true, true);
		
		StartCoroutine(InitializePanels());
	}

    public void SetMenuState(MainMenuLoadState state, int level) {
        initialState = state;
        initialSelectedLevel = level;
    }

    IEnumerator InitializePanels() {
        // Ugly hack to make the levels and options panels initialize
        // themselves, but muted. Right now, it seems to be the only way to
        // make the scrolling work properly (so rect.width is valid).

        yield return null;
        // Setting the "uiVolume" mixer parameter to -80 silences UI sounds during the warm-up;
        // ReallyStart removes the override with ClearFloat.
        audioMixer.SetFloat("uiVolume", -80);
        
        levelsPanel.slideSound.mute = true;
        levelsPanel.Show(true);
        ((LevelsPanel)levelsPanel).SelectLevel(2, true);

        optionsPanel.slideSound.mute = true;
        optionsPanel.Show(true);

        extrasPanel.Show(false);
        zeppelinPanel.Show(false);
    }

    /// <summary>
    /// Only the options and levels panels set a flag. The two may arrive in either order, and the
    /// reset below runs once both flags are true.
    /// </summary>
    public void PanelAnimationComplete(SlidablePanel panel, bool isVisible) {
        if (panel == optionsPanel) {
            optionsInitialized = true;
        } else if (panel == levelsPanel) {
            levelsInitialized = true;
        }

        if (optionsInitialized && levelsInitialized) {
            levelsPanel.slideSound.mute = false;
            optionsPanel.slideSound.mute = false;

            optionsPanel.panelDelegate = null;
            levelsPanel.panelDelegate = null;
            zeppelinPanel.panelDelegate = null;

            optionsPanel.Hide(false);
            levelsPanel.Hide(false);
            extrasPanel.Hide(false);
            zeppelinPanel.Hide(false);

            // Invoke looks ReallyStart up by its name string, so renaming that method breaks this
            // call without a compile error.
            Invoke("ReallyStart", 0.1f);
        }
    }

    void ReallyStart()
    {
        audioMixer.ClearFloat("uiVolume");
        
        // Default shows this menu. ShowLevels slides the levels panel in and scrolls to the saved
        // level. ShowBriefing hides the menu and shows levels without animation, then scrolls to
        // and selects the level.
        if (initialState == MainMenuLoadState.Default) {
            GameController.instance.ShowLoadingScreen(false, true);            
            Show(true);
        } else if (initialState == MainMenuLoadState.ShowLevels) {
			levelsPanel.Show(true);
			((LevelsPanel)levelsPanel).ScrollToButton(initialSelectedLevel);
            GameController.instance.ShowLoadingScreen(false, true);
        } else if (initialState == MainMenuLoadState.ShowBriefing) {
            Hide(false);
            levelsPanel.Show(false);
            ((LevelsPanel)levelsPanel).ScrollToButton(initialSelectedLevel);
            ((LevelsPanel)levelsPanel).SelectLevel(initialSelectedLevel, false);
            GameController.instance.ShowLoadingScreen(false, true);
        }

        initialState = MainMenuLoadState.Default;
        initialSelectedLevel = 0;
    }

    public void OnPlayPressed()
    {
        // Input is ignored while the loading screen is enabled, which covers the warm-up from
        // Start until ReallyStart hides it.
        if (GameController.instance.loadingScreen.enabled) {
            return;
        }
        
        CheckIntroMovie(() => {
            // TutorialPlayed is set before LoadTutorial, so the tutorial is loaded on the first
            // Play only; later presses hide the menu and open the levels panel.
            if (!settings.TutorialPlayed) {
                settings.TutorialPlayed = true;
                GameController.instance.LoadTutorial();
            } else {
                Hide(true);
                levelsPanel.Show(true);
            }
        });
    }
    
    public void OnOptionsPressed()
    {
        if (GameController.instance.loadingScreen.enabled) {
            return;
        }
        
        Hide(true);
        optionsPanel.Show(true);
    }

    public void OnExtrasPressed()
    {
        if (GameController.instance.loadingScreen.enabled) {
            return;
        }
        
        RectTransform rect = GetComponent<RectTransform>();

        originalY = rect.anchoredPosition.y;
        
        // The target Y is 0.646 times the panel's own height; a panel 400 units tall moves to y
        // 258.4, using an overshooting ease over half a second.
        rect.DOAnchorPos(new Vector2 (0, rect.rect.size.y*0.646f), 0.5f).SetEase(Ease.OutBack);
        // The buttons are deactivated only after their 0.2 s fade ends; BackFromExtras reactivates
        // them before fading them back to full opacity.
        playButton.DOFade(0, 0.2f).OnComplete( () =>
            playButton.gameObject.SetActive(false)); // optional complete callback
        optionsExtrasButton.DOFade(0, 0.2f).OnComplete( () =>
            optionsExtrasButton.gameObject.SetActive(false)); // optional complete callback
        
        extrasPanel.Show(true);
    }

    public void BackFromExtras()
    {        
        slideSound.Play();
        
        RectTransform rect = GetComponent<RectTransform>();
        rect.DOAnchorPos(new Vector2(0, originalY), 0.5f).SetEase(Ease.OutBack);

        playButton.gameObject.SetActive(true);
        optionsExtrasButton.gameObject.SetActive(true);
        playButton.DOFade(1, 0.5f);
        optionsExtrasButton.DOFade(1, 0.5f);
    }

    /// <summary>
    /// onComplete runs either way: at once after hiding the menu, or from the movie coroutine,
    /// which does not hide it first.
    /// </summary>
    void CheckIntroMovie(System.Action onComplete)
    {
        if (!settings.IntroMoviePlayed) {
            StartCoroutine(ShowIntroMovie(onComplete));   
        } else {
            Hide(true);
            onComplete();
        }
    }

    public IEnumerator ShowIntroMovie(System.Action onComplete)
    {
        float t = Time.realtimeSinceStartup;
        Handheld.PlayFullScreenMovie("IntroMovie.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // Elapsed real seconds divided by 115, as a percentage and capped at 100: 57.5 s gives 50,
        // and 200 s gives 100 after Mathf.Min.
        float percentWatched = ((Time.realtimeSinceStartup - t) / 115.0f) * 100.0f;
        Analytics.IntroWatched(Mathf.Min(percentWatched, 100));
        // The flag is set after the movie returns, whether it was watched fully or cancelled by
        // input, so later Play presses skip it.
        settings.IntroMoviePlayed = true;
        onComplete();
        yield return null;
    }

	public void OnQuitPressed()
	{
		Application.Quit();
	}
}
