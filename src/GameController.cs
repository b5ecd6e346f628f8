/*
 * A single persistent controller that survives scene loads and owns the settings, the score and
 * multiplier, the banana objective flags, the loading-screen canvas and the flow between scenes.
 * Each non-menu, non-splash scene load reaches OnLevelWasLoaded, which calls StartLevel.
 * StartLevel swaps in the skinned zeppelin, listens for objectives, sets Prewarming and runs
 * WarmupLevel, whose closing Fade(false) switches the state to Playing. Leaving a scene goes the
 * other way: LoadLevel, LoadMainMenu or RestartLevel run Fade(true), which calls ReallyLoadLevel
 * for an async load with a gauge. The selected level and the pending menu state are static, so
 * they carry across loads.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;
using System.Collections;
using System.Collections.Generic;

// Singleton game controller
public class GameController : MonoBehaviour {
    /// <summary>
    /// When false, the next ShowLoadingScreen call ignores its arguments and shows an opaque black
    /// screen, then sets this to true.
    /// </summary>
    private bool firstStartupDone = false;

    public GameObject gameOverScreen;

    private UICanvas uiCanvas;
    internal Canvas loadingCanvas;
    internal Image loadingScreen;
    private GameObject loadingText;
    private GameObject loadingGauge;
    private GameObject loadingHint;

    /// <summary>
    /// Invoked with the new value after every score change the score setter accepts.
    /// </summary>
    public ScoreChangedDelegate onScoreChanged;

    public SettingsHandler settings;

    public AudioClip inGameMusic;
    public AudioClip deathMusic;

    /// <summary>
    /// Changed through the score setter, which blocks updates after death or level end. WarmupLevel
    /// resets it directly to start a level at zero.
    /// </summary>
    private int _score = 0;

    public System.Collections.Generic.List<LevelDescription> LevelData {
        get {
            return _levels.levels;
        }
    }

    /// <summary>
    /// Banana flags indexed by objective id. The array is null until WarmupLevel clones the level's
    /// saved flags into it.
    /// </summary>
    private bool[] _bananas;
    /// <summary>
    /// Start of the currently open play-time interval, measured in unscaled time.
    /// </summary>
    private float _lastContinueTimestamp;
    /// <summary>
    /// Seconds from play intervals that a pause has closed but that TimePlayedSinceLastCheck has
    /// not yet collected.
    /// </summary>
    private float _playedTimeAdded;

    /// <summary>
    /// Static so it survives the scene change, and OnLevelWasLoaded applies it once the menu scene
    /// exists.
    /// </summary>
    private static MainMenuLoadState menuState = MainMenuLoadState.Default;
    private static int selectedMenuLevel = 0;

    public string debugLanguage = "";

    internal Zeppelin zeppelin;

	public bool levelsUnlockedDebug;

    private LevelData _levels;		// all the levels

    /// <summary>
    /// Index into LevelData. In this code 0 means the main menu, Count-1 the tutorial, and Count+1
    /// the credits, which lies outside the list. It is static, so the choice outlives scene loads.
    /// </summary>
    private static int _selectedLevel = -1;

    private GameState _gameState = GameState.None;

    public bool isPaused = false;

    public int selectedLevel {
        get {
            return _selectedLevel;
        }
        set {
            _selectedLevel = value;
        }
    }

    public GameState gameState { get { return _gameState; } }

    /// <summary>
    /// Bomb travel distance at which CalculateScore's distance factor reaches its 2x cap.
    /// </summary>
    public float maxBombPath = 25.0f;

    private SocialManager _socialManager;

    /// <summary>
    /// True from the start of a scene change until OnLevelWasLoaded clears it.
    /// </summary>
    [HideInInspector]
    public static bool sceneEnding = false;


    public SocialManager Social {
        get {
            return _socialManager;
        }
    }

    public bool[] Bananas{
        get{
            return _bananas;
        }
    }

    private static GameController _instance = null;

    /// <summary>
    /// Lazily finds the scene's controller and initializes it. Awake then sees _instance already
    /// set and does not initialize it a second time.
    /// </summary>
    public static GameController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<GameController>();
                if (_instance != null) {
                    _instance.Initialize();
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// The first controller found becomes the instance. Any later one, such as the copy in a newly
    /// loaded scene, destroys itself so the persistent one stays alone.
    /// </summary>
    public void Awake () {
        if (_instance == null) {
            _instance = FindObjectOfType<GameController>();
            _instance.Initialize();
        }
        else if (this != _instance) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Requires a Canvas and an Image on this object, plus children named LoadingText, LoadingGauge
    /// and LoadingHint. Transform.Find returns null for a missing child, and the .gameObject access
    /// on that null throws.
    /// </summary>
    private void Initialize() {
        DontDestroyOnLoad(gameObject);
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // The "as" cast leaves _levels null if the resource is missing or has another type, and
        // every LevelData access then fails.
        _levels = Resources.Load("LevelData") as LevelData;
        _lastContinueTimestamp = Time.unscaledTime;
        _playedTimeAdded = 0;

        settings = new SettingsHandler();
        settings.Initialize();
        settings.Load();
        AudioListener.volume = settings.Volume;
        CheckPlaySounds();

        _socialManager = SocialManager.Instance();
        if (!_socialManager.IsInitialized()) {
            _socialManager.Initialize();
        }
        // Removed again in OnDestroy, so a destroyed duplicate leaves no stale handler behind.
        CloudSaveManager.Instance.onCloudSaveReceived += OnSaveChanged;

        loadingCanvas = GetComponent<Canvas>();
        loadingScreen = GetComponent<Image>();
        loadingScreen.enabled = false;
        loadingText = transform.Find("LoadingText").gameObject;
        loadingGauge = transform.Find("LoadingGauge").gameObject;
        loadingHint = transform.Find("LoadingHint").gameObject;

        SmartLocalization.LanguageManager.SetDontDestroyOnLoad();
        SetLanguage();
    }

    private void CheckPlaySounds() {
        if (!settings.PlaySounds) {
            AudioController.instance.MuteSounds();
        }
    }

    public void OnDestroy() {
        if (CloudSaveManager.GetInstance() != null) {
            CloudSaveManager.Instance.onCloudSaveReceived -= OnSaveChanged;
        }
    }

    /// <summary>
    /// Pausing closes the open interval into _playedTimeAdded. Both pausing and resuming restart
    /// the timestamp, so time spent in the background is never counted. For example, resuming at
    /// 100 s and pausing at 190 s adds 90, which passes 60 and triggers a save.
    /// </summary>
    public void OnApplicationPause (bool pauseStatus) {
        if (pauseStatus) {
            _playedTimeAdded += (Time.unscaledTime - _lastContinueTimestamp);
        }
        _lastContinueTimestamp = Time.unscaledTime;
        if (_playedTimeAdded > 60) {
            settings.SaveGame();
        }
    }

    /// <summary>
    /// A received cloud save restarts the play-time interval and re-applies an analytics opt-out it
    /// may carry.
    /// </summary>
    public void OnSaveChanged() {
        _lastContinueTimestamp = Time.unscaledTime;
        if (settings.AnalyticsEnabled == false) {
            EnableAnalytics(false);
        }
    }

    /// <summary>
    /// Returns the closed intervals plus the open one, then starts counting from zero. For example,
    /// with 30 s stored, a timestamp of 200 and a current time of 250, it returns 80.
    /// </summary>
    public float TimePlayedSinceLastCheck() {
        float timeDiff = _playedTimeAdded + (Time.unscaledTime - _lastContinueTimestamp);
        _lastContinueTimestamp = Time.unscaledTime;
        _playedTimeAdded = 0;
        return timeDiff;
    }

    public void ResetTimePlayed() {
        _lastContinueTimestamp = Time.unscaledTime;
        _playedTimeAdded = 0;
    }

    /// <summary>
    /// Raises the event even when the state does not change. Completion is reported only for Ended
    /// while Zeppelin.isDead is false, so a death that ends the level is not counted as a
    /// completion.
    /// </summary>
    public void SetGameState(GameState state) {
        _gameState = state;
        Events.instance.Raise(new GameStateChangedEvent(state));

        if (state == GameState.Ended && !Zeppelin.isDead) {
            Analytics.LevelComplete(LevelData[selectedLevel].sceneName, score);
        }
    }

    /// <summary>
    /// Only disabling has any effect: passing true does nothing, and an analytics object that is
    /// already inactive is left alone.
    /// </summary>
    public void EnableAnalytics(bool enabled) {
        if (enabled == false) {
            GameAnalyticsSDK.GameAnalytics ga_script = FindObjectOfType<GameAnalyticsSDK.GameAnalytics>();
            if (ga_script != null && ga_script.gameObject != null && ga_script.gameObject.activeSelf) {
                ga_script.GetComponent<GameAnalyticsSDK.GameAnalytics>().enabled = false;
                ga_script.GetComponent<GameAnalyticsSDK.Events.GA_SpecialEvents>().enabled = false;
                ga_script.gameObject.SetActive(false);
            }
        }
    }

    public void Start() {
        if (gameState != GameState.Prewarming) {
            // Starts at 1 because index 0 is the main menu. This covers starting a level scene
            // directly; a controller that is already Prewarming does nothing here.
            for (int i = 1; i < LevelData.Count; ++i) {
                if (LevelData[i].sceneName == Application.loadedLevelName) {
                    selectedLevel = i;
                    StartLevel();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Objectives count only while Playing and only if they award a banana. If settings.CheckBanana
    /// returns true for this level and id, nothing is recorded or shown.
    /// </summary>
    private void OnLevelObjective(LevelObjectiveEvent e) {
        if (gameState != GameState.Playing || !e.objective.awardsBanana) {
            return;
        }

        if (settings.CheckBanana(LevelData[selectedLevel].sceneName, e.objective.id)) {
            return;
        }

        // The objective id must be a valid index into the cloned banana array.
        _bananas[e.objective.id] = true;

        string objectiveText = SmartLocalization.LanguageManager.Instance.GetTextValue(e.objective.description);

        // Score objectives have a localized text with a format slot that is filled with their
        // target score.
        ScoreObjective scoreObj = e.objective as ScoreObjective;
        if (scoreObj != null) {
            uiCanvas.bananaPanel.AddBananaWithText(string.Format(objectiveText, scoreObj.targetScore));
        }
        else {
            uiCanvas.bananaPanel.AddBananaWithText(objectiveText);
        }
    }

    public int score {
        get {
            return _score;
        }
        set {
            // Points that arrive after death or after the level ends are dropped. This setter also
            // requires uiCanvas to have been set by StartLevel.
            if (Zeppelin.isDead || gameState == GameState.Ended) {
                return;
            }

            _score = value;

            uiCanvas.scoreDisplay.text = _score.ToString();

            if (onScoreChanged != null) {
                onScoreChanged(_score);
            }
        }
    }

    private int _multiplier = 1;

    public int multiplier {
        get {
            return _multiplier;
        }
        set {
            // Same end-of-level guard as score, so the combo freezes on death.
            if (Zeppelin.isDead || gameState == GameState.Ended) {
                return;
            }
            _multiplier = value;
            // Out-of-range values re-enter the setter with the bound, and both calls then show the
            // clamped value. For example, 7 is stored briefly, then the nested call stores 5 and
            // "X 5" is displayed.
            if (_multiplier > 5) {
                multiplier = 5;
            }
            else if (_multiplier < 1) {
                multiplier = 1;
            }

            uiCanvas.multiplierDisplay.text = "X " + _multiplier;
        }
    }

    /// <summary>
    /// Counts only the first five flags, so a non-null array must hold at least five entries.
    /// </summary>
    public int NumberOfBananas() {
        int bananaCount = 0;
        if (_bananas != null) {
            for (int i = 0; i < 5; ++i) {
                if (_bananas[i]) {
                    bananaCount += 1;
                }
            }
        }
        return bananaCount;
    }

    void Update() {
        // GetKeyDown fires once per press, so holding Escape loads the main menu once.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            // Scene index 0 quits the app. Any other scene loads the menu at once, skipping Fade,
            // after restoring the time scale and remembering the level.
            if (Application.loadedLevel == 0) {
                Application.Quit();
            }
            else {
                Time.timeScale = 1f;
                sceneEnding = true;

                settings.LastPlayedLevel = selectedLevel;

                loadingCanvas.enabled = true;
                loadingScreen.enabled = true;
                Application.LoadLevel("MainMenu");
            }
        }
    }

    private void SetLanguage()
	{
        // The device culture is used when supported. Simplified Chinese is the only fallback, and
        // otherwise the language manager's current language stays.
        SmartLocalization.SmartCultureInfo device_culture = SmartLocalization.LanguageManager.Instance.GetDeviceCultureIfSupported();
        if (device_culture != null) {
            SmartLocalization.LanguageManager.Instance.ChangeLanguage(device_culture);
        }
        else if (Application.systemLanguage == SystemLanguage.ChineseSimplified) {
            // XXX: Smartlocalization doesn't load zh_Hans_CN id directly without -s argument for some reason, so set it here
            SmartLocalization.LanguageManager.Instance.ChangeLanguage("zh-CHS");
        }
    }

    /// <summary>
    /// Returns the points for a hit and, as a side effect, adds them and adjusts the multiplier. A
    /// zero base returns 0 with no effects. Any other base reads damage.type, so damage must be
    /// non-null.
    /// </summary>
    public int CalculateScore(Damage damage, int basePointValue, int multiplierFactor=1) {
        int scoreValue;

        bool actualDamage = false;
        if (damage != null && damage.owner != null && damage.owner.CompareTag("Player")) {
            actualDamage = true;
        }

        // Penalties are the base times ten, for example -3 becomes -30, and they lower the
        // multiplier, which clamps at 1.
        if (basePointValue < 0) {
            scoreValue = Mathf.RoundToInt(basePointValue)*10;
            instance.multiplier -= multiplierFactor;
        }
        else if (basePointValue > 0) {
            // The factor grows linearly from 1 at a distance of 1 to 2 at maxBombPath. With a path
            // of 25 and a distance of 7, the factor is 6/24+1=1.25, and a base of 5 gives
            // RoundToInt(6.25)=6, times ten, or 60.
            float distX = damage.position.x - damage.startPosition.x;
            float distY = damage.position.y - damage.startPosition.y;;
            float dist = Mathf.Sqrt(distX*distX + distY*distY);
            float multFactor = Mathf.Clamp((dist-1.0f)/(maxBombPath-1.0f) + 1.0f,1.0f,2.0f);
            scoreValue = Mathf.RoundToInt(multFactor * basePointValue)*10;

            if (damage.scoreMultiplier > 0) {
                scoreValue = Mathf.RoundToInt(scoreValue * damage.scoreMultiplier);
            }

            // Only player-owned damage uses the combo. The current multiplier is applied before
            // the increment, so the bonus from this hit counts from the next one.
            if (actualDamage) {
                scoreValue *= multiplier;
                instance.multiplier += multiplierFactor;
            }
        }
        else {
            return 0;
        }

        // The computed value is returned even when it is not added, as with damage not owned by
        // the player.
        switch(damage.type) {
            case DamageType.Woodcutter:
                // we want to give points for woodcutter damage but not increment the multiplier or use it to
                // increase the point pot
                instance.score += scoreValue;
                break;
            default:
                if (actualDamage) {
                    instance.score += scoreValue;
                }
                break;
        }

        return scoreValue;
    }

    public void OnApplicationQuit() {
        sceneEnding = true;
        // Sets sceneEnding so other code can tell the scene is going away, then persists settings.
        settings.SaveGame();
    }

    public void TogglePause() {
        // Ignored mid-transition so isPaused and the panel's visible state cannot drift apart.
        if (uiCanvas.pausePanel.InTransition) {
            return;
        }

        isPaused = !isPaused;
        uiCanvas.pausePanel.TogglePanel();

        if (isPaused) {
            SetGameState(GameState.Paused);
            uiCanvas.EnableControls(false);
        }
        else {
            SetGameState(GameState.Playing);
            uiCanvas.EnableControls(true);
        }
    }

    public void ChangeControlOpacity(float opacity) {
        if (uiCanvas != null) {
            uiCanvas.ChangeControlOpacity(opacity);
        }
    }

    public void SetFloatingControls(bool stick, bool bombButton) {
        if (uiCanvas != null) {
            uiCanvas.SetFloatingControls(stick, bombButton);
        }
    }

    /// <summary>
    /// After the first call, showText=false toggles only the backdrop and leaves the text, gauge
    /// and hint as they were.
    /// </summary>
    public void ShowLoadingScreen(bool show, bool showText = true) {
        if (!firstStartupDone) {
            loadingCanvas.enabled = true;
            loadingScreen.enabled = true;
            loadingScreen.color = Color.black;

            firstStartupDone = true;
        }
        else {
            loadingCanvas.enabled = show;
            loadingScreen.enabled = show;
            if (showText) {
                loadingText.SetActive(show);
                loadingGauge.SetActive(show);
                loadingHint.SetActive(show);
            }
            loadingScreen.color = show ? Color.white : Color.clear;
        }
    }

    /// <summary>
    /// The order matters. Settings are reloaded before the UI and the zeppelin skin read them.
    /// Prewarming is set last, so objective events are ignored and Start does not restart the level
    /// until Fade(false) sets Playing.
    /// </summary>
    public void StartLevel() {
        settings.Load();

        uiCanvas = UICanvas.Instance;
        if (uiCanvas != null) {
            Button pauseButton = uiCanvas.transform.Find("PauseButton").GetComponent<Button>();
            pauseButton.onClick.AddListener(TogglePause);
            SetFloatingControls(settings.FloatingStick, settings.FloatingBombButton);
            ChangeControlOpacity(settings.ControlOpacity);
        }

        CreateZeppelin();

        Events.instance.AddListener<LevelObjectiveEvent>(OnLevelObjective);

        loadingCanvas.enabled = true;
        loadingScreen.enabled = true;

        SetGameState(GameState.Prewarming);
        StartCoroutine(WarmupLevel());
    }

    /// <summary>
    /// Replaces the scene object named "Zeppelin" with the chosen skin's prefab at the same
    /// position. It carries over boss mode, height limit, bomb prefab and the sprite colour and
    /// material. With no such object it returns early and leaves the zeppelin field unchanged.
    /// </summary>
    private void CreateZeppelin() {
        ZeppelinSkinData skinData = Resources.Load("ZeppelinSkins") as ZeppelinSkinData;
        string skinName = settings.ValidateZeppelinSkin(skinData);
        GameObject prefabToUse = skinData.Get(skinName).zeppelinPrefab;

        GameObject oldZeppelinObject = GameObject.Find("Zeppelin");
        if (oldZeppelinObject == null) {
            return;
        }
        bool bossFightMode = oldZeppelinObject.GetComponent<Zeppelin>().bossFightMode;
        float maxY = oldZeppelinObject.GetComponent<Zeppelin>().maxYPos;
        GameObject bomb = oldZeppelinObject.GetComponent<Zeppelin>().bombType1Prefab;
        Vector3 offsetPosition = oldZeppelinObject.transform.position;
        Color colourToUse = oldZeppelinObject.GetComponent<SpriteRenderer>().color;
        Material matToUse = oldZeppelinObject.GetComponent<SpriteRenderer>().sharedMaterial;
        Object.Destroy(oldZeppelinObject);

        GameObject newZeppelinObject = (GameObject) Instantiate(prefabToUse, offsetPosition, Quaternion.identity);
        zeppelin = newZeppelinObject.GetComponent<Zeppelin>();
        zeppelin.maxYPos = maxY;
        zeppelin.bombType1Prefab = bomb;
        zeppelin.bossFightMode = bossFightMode;

        SpriteRenderer[] sprites = newZeppelinObject.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer sprite in sprites)
        {
            sprite.color = colourToUse;
            sprite.sharedMaterial = matToUse;
        }
    }

    /// <summary>
    /// Random.Range with int bounds excludes the maximum, so the pick covers every track. Music
    /// always starts and is then paused when disabled, which keeps the track ready to resume.
    /// </summary>
    IEnumerator WarmupLevel() {
        AudioController.instance.SetMusicVolume(settings.MusicVolume);
        if (AudioController.instance.inGameMusic.Length > 0) {
            AudioClip soundtrack = AudioController.instance.inGameMusic[Random.Range(0, AudioController.instance.inGameMusic.Length)];
            AudioController.instance.PlayMusic(soundtrack);
        }
        else {
            AudioController.instance.PlayMusic(inGameMusic);
        }

        if (settings.PlayMusic == false) {
            AudioController.instance.PauseMusic();
        }

        //Pre-warm all shaders so that there should never be hitches from having to them because they aren't used in the opening cutscene
        Shader.WarmupAllShaders();

        MainCamera mainCamera = Camera.main.GetComponent<MainCamera>();

        if (mainCamera != null) {
            yield return StartCoroutine(mainCamera.RunWarmup());
        }
        // Assigned directly because the setters also write to the UI and check the death flag.
        _score = 0;
        _multiplier = 1;

        if (uiCanvas != null && uiCanvas.bananaPanel != null) {
            bool[] bananaCheck = settings.GetLevelBananas(LevelData[selectedLevel].sceneName);
            // The clone keeps banana pickups from changing the saved per-level array until
            // SaveBananas writes them back.
            _bananas = (bool[]) bananaCheck.Clone();
            uiCanvas.bananaPanel.AddBananas(NumberOfBananas(), false, false);
        }

        TouchManager.Instance.controlsEnabled = true;

        //Force GC and reclaim of unused assets from previous level
        System.GC.Collect();
        yield return Resources.UnloadUnusedAssets();

        // Fade(false) is what finally sets the Playing state.
        StartCoroutine(Fade(false));
        isPaused = false;
	}

    /// <summary>
    /// Fading to black calls ReallyLoadLevel, which reloads the unchanged selectedLevel.
    /// </summary>
    public void RestartLevel() {
        if (uiCanvas != null) {
            uiCanvas.gameObject.SetActive(false);
        }

        StartCoroutine(Fade(true));
    }

    public void LoadLevel(int level) {
        sceneEnding = true;

        selectedLevel = level;

        if (uiCanvas != null) {
            uiCanvas.gameObject.SetActive(false);
        }
        // Excludes the menu, the tutorial at Count-1 and the credits sentinel, so only regular
        // levels are remembered.
        if (level > 0 && level < LevelData.Count-1) {
            settings.LastPlayedLevel = selectedLevel;
        }

        StartCoroutine(Fade(true));
    }

    /// <summary>
    /// The state and level are applied by OnLevelWasLoaded once the menu scene exists.
    /// </summary>
    public void LoadMainMenu(MainMenuLoadState state, int level) {
        sceneEnding = true;
        selectedLevel = 0;
        menuState = state;
        selectedMenuLevel = level;

        StartCoroutine(Fade(true));
    }

    public void LoadTutorial() {
        // A visible loading screen means a transition is already running, so a second request is
        // dropped.
        if(loadingScreen.enabled){
            return;
        }
        LoadLevel(LevelData.Count-1);
    }

    public void LoadCredits() {
        // The boss level is the only place allowed to start the credits while the loading screen
        // is up.
        if (loadingScreen.enabled && Application.loadedLevelName != "LevelBoss") {
            return;
        }
        LoadLevel(LevelData.Count+1);
    }

    /// <summary>
    /// All timing uses unscaled time, so the fade runs while the game is paused. The credits
    /// sentinel fades through black instead of white.
    /// </summary>
    IEnumerator Fade(bool toBlack) {
        loadingCanvas.enabled = true;
        loadingScreen.enabled = true;

        Color notClear = selectedLevel == LevelData.Count + 1 ? Color.black : Color.white;
        Color startColor = toBlack ? Color.clear : notClear;
        Color endColor = toBlack ? notClear : Color.clear;

        if (!toBlack) {
            yield return new WaitForSeconds(0.1f);

            loadingText.SetActive(false);
            loadingGauge.SetActive(false);
            loadingHint.SetActive(false);
            yield return new WaitForSeconds(0.2f);

            if( uiCanvas != null && uiCanvas.pausePanel != null) {
                uiCanvas.pausePanel.gameObject.SetActive(false);
            }

        }

        // Get the game ready to switch levels
        if (!toBlack) {
            if (uiCanvas != null) {
                uiCanvas.gameObject.SetActive(true);
            }
            SetGameState(GameState.Playing);
            yield return null;
        }
       
        // The fade is skipped only when leaving LevelBoss for the credits.
        if(Application.loadedLevelName != "LevelBoss" || selectedLevel != LevelData.Count+1) {
		    // A fade to black that already shows its end colour skips the lerp and loads at once.
		    if (!toBlack || loadingScreen.color != endColor) {
                float t = Time.unscaledTime;
                float duration = 0.3f;
                while (Time.unscaledTime < t + duration) {
                    loadingScreen.color = Color.Lerp(startColor, endColor, (Time.unscaledTime - t) / duration);
                    yield return null;
                }

                // Ensure we hit the end colour
                loadingScreen.color = endColor;
		    }
	    }

        // Restored so a level left while paused does not start frozen.
        Time.timeScale = 1.0f;

        if (toBlack) {
            ReallyLoadLevel();
        }
        else {
            loadingCanvas.enabled = false;
            loadingScreen.enabled = false;
        }
    }

    /// <summary>
    /// Maps the index to a scene. The credits scene gets no loading text, gauge or hint.
    /// </summary>
    public void ReallyLoadLevel() {
        string sceneName;
        if (selectedLevel == 0) {
            sceneName = "MainMenu";
        }
        else if (selectedLevel == LevelData.Count + 1) {
            sceneName = "CreditsLevel";
        }
        else {
            sceneName = LevelData[selectedLevel].sceneName;
        }

        if (sceneName != "CreditsLevel") {
            loadingText.SetActive(true);
            loadingGauge.SetActive(true);
            LoadingScreenHints hints = GetComponent<LoadingScreenHints>();
            if (hints != null) {
                hints.ShowRandomHint();
                loadingHint.SetActive(true);
            }
        }

        AsyncOperation async = Application.LoadLevelAsync(sceneName);
        StartCoroutine(UpdateLoadingProgress(async));
    }

    /// <summary>
    /// The coroutine runs on this persistent object, so it keeps turning the needle across the
    /// load. A progress of 0.5 gives Lerp(135,-42,0.5)=46.5 degrees.
    /// </summary>
    private IEnumerator UpdateLoadingProgress(AsyncOperation async) {
        RectTransform needle = (RectTransform)transform.Find("LoadingGauge/Needle");
        if (needle == null) {
            yield break;
        }
        while (!async.isDone) {
            needle.rotation = Quaternion.Euler(0.0f, 0.0f, Mathf.Lerp(135, -42, async.progress));
            yield return null;
        }
        needle.rotation = Quaternion.Euler(0.0f, 0.0f, -42);
    }

    /// <summary>
    /// Only the surviving instance reacts. Every scene other than MainMenu and SplashScreen is
    /// treated as playable and started.
    /// </summary>
    void OnLevelWasLoaded(int level) {
        if( this != _instance ) {
            return;
        }

        CheckPlaySounds();
        sceneEnding = false;
        if (Application.loadedLevelName == "MainMenu") {
            if (menuState != MainMenuLoadState.Default) {
                MainMenu mainMenu = FindObjectOfType<MainMenu>();
                mainMenu.SetMenuState(menuState, selectedMenuLevel);
                menuState = MainMenuLoadState.Default;
                selectedMenuLevel = 0;
            }
        }
        else if (Application.loadedLevelName != "SplashScreen") {
            StartLevel();
        }
    }

    public void PlayerDead(DeathReason reason = DeathReason.None) {
        SetGameState(GameState.Ended);

        // The zeppelin field must have been set by CreateZeppelin, because its x position is
        // reported.
        Analytics.LevelFailed(LevelData[selectedLevel].sceneName, reason, zeppelin.transform.position.x);

        if (settings.PlayMusic && deathMusic != null) {
            AudioController.instance.PlayMusic(deathMusic);
        }
    }

    public void SaveBananas() {
        // Stores the live flags, so it requires WarmupLevel to have created them.
        settings.SetLevelBananas(LevelData[selectedLevel].sceneName, _bananas);
    }

    public void ShowGameOverScreen() {
        // The referenced object is cloned and activated for every game over.
        GameObject go = Object.Instantiate(gameOverScreen);
        go.SetActive(true);
    }

    public delegate void ScoreChangedDelegate(int newScore);
}
