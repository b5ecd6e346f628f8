// The main menu scene and the options panel that the menu and the pause panel share.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Build;

static partial class Scenes {
    /// <summary>A sliding panel on its root, moving in the given direction, with its slide sound.</summary>
    static T Panel<T>(RectTransform root, MoveDirection direction) where T : SlidablePanel {
        // The callback sets the slide direction and creates an AudioSource on a new "SlideSound"
        // child of the root. The panel component goes on the root's own game object, so each panel
        // built here slides with everything under that root.
        return Add<T>(root.gameObject, p => {
            p.moveDirection = direction;
            p.slideSound = Add<AudioSource>(Obj("SlideSound", root), a => a.clip = Sound("Slide", 0.3f));
        });
    }

    /// <summary>A row of the objective lists: thumbnail, description and banana.</summary>
    public static GameObject ObjectiveRowPrefab => Engine.Prefab("ObjectiveRow", g => {
        // The RectTransform is added before any child is created, so the thumbnail, description
        // and banana groups are parented under a UI transform.
        g.AddComponent<RectTransform>();
        // Each value is nested in its own panel: Thumbnail under ThumbPanel, Description under
        // DescriptionPanel and Banana under BananaPanel. Other code looks these children up by
        // name and nesting, so keep both.
        Picture("Thumbnail", Picture("ThumbPanel", g.transform).transform);
        Label("Description", Picture("DescriptionPanel", g.transform).transform);
        Picture("Banana", Picture("BananaPanel", g.transform).transform);
        // ObjectiveRow is added after its children, so they already exist when the component is
        // attached.
        Add<ObjectiveRow>(g, r => {
            r.setBananaIcon = Art("BananaSet");
            r.unsetBananaIcon = Art("BananaUnset");
            // A set banana is tinted warm yellow (1, 0.85, 0.3); an unset one keeps white, which
            // leaves its sprite's own colours unchanged.
            r.bananaSetColor = new Color(1f, 0.85f, 0.3f);
            r.bananaUnsetColor = Color.white;
        });
    });

    public static ObjectiveLayout ObjectiveList(string name, Transform parent) {
        var rt = Ui(name, parent, 900, 500);
        // Each list is a 900 by 500 UI rect. Its layout fills rows from ObjectiveRowPrefab, which
        // goes through Engine.Prefab on every read of the property.
        return Add<ObjectiveLayout>(rt.gameObject, l => l.rowPrefab = ObjectiveRowPrefab);
    }

    /// <summary>The options: sound, music, dialogue, control opacity and layout, analytics, Google Play.</summary>
    public static OptionsPanel Options(string name, Transform parent, GameObject mainMenu) {
        RectTransform root = Ui(name, parent, 1920, 1080);
        // The chain root → OptionsBgPanel → ScrollView → OptionsContent puts the scrolling content
        // three levels down. Every toggle, slider and button below, except Back, is placed in that
        // content.
        RectTransform content = Ui("OptionsContent", Ui("ScrollView", Ui("OptionsBgPanel", root)));
        var panel = Panel<OptionsPanel>(root, MoveDirection.Left);
        panel.mainMenuPanel = mainMenu;
        panel.clickSound = Add<AudioSource>(Obj("ClickSound", root), a => a.clip = Sound("Click", 0.1f));
        // The confirm dialog is a prefab, so each reset request can get its own instance.
        // ResetSaveConfirmDialog is added last, after its label and the Cancel and Reset buttons
        // are in place.
        panel.resetConfirmDialogPrefab = Engine.Prefab("ResetConfirmDialog", d => {
            d.AddComponent<RectTransform>();
            d.AddComponent<CanvasGroup>();
            RectTransform dialog = Ui("ResetDialog", d.transform);
            Label("Description", dialog);
            ButtonNamed("CancelButton", dialog);
            ButtonNamed("ResetButton", dialog);
            d.AddComponent<ResetSaveConfirmDialog>();
        });
        // Since C# 5, each foreach pass has its own variable, so each lambda captures its own
        // toggle. The bool argument is ignored, and OnToggle is given the toggle itself to tell
        // them apart.
        foreach (string toggle in new[] { "PlaySoundsToggle", "PlayMusicToggle", "DialogueTextToggle", "DialogueVoiceToggle", "FloatingStickToggle", "FloatingBombButtonToggle" }) {
            Toggle t = ToggleNamed(toggle, content);
            t.onValueChanged.AddListener(on => panel.OnToggle(t));
        }
        // The analytics toggle sits one level deeper, under AnalyticsOptout, so it is wired
        // separately with the same OnToggle handler.
        Toggle analytics = ToggleNamed("AnalyticsToggle", Ui("AnalyticsOptout", content));
        analytics.onValueChanged.AddListener(on => panel.OnToggle(analytics));
        // All four sliders are named "Slider". Only their parent group (Volume, MusicVolume,
        // DialogueSettings, ControlOpacity) tells them apart, and each group feeds a different
        // handler.
        SliderNamed("Slider", Ui("Volume", content)).onValueChanged.AddListener(panel.OnVolumeChanged);
        SliderNamed("Slider", Ui("MusicVolume", content)).onValueChanged.AddListener(panel.OnMusicVolumeChanged);
        SliderNamed("Slider", Ui("DialogueSettings", content)).onValueChanged.AddListener(panel.OnDialogueVolumeChanged);
        SliderNamed("Slider", Ui("ControlOpacity", content)).onValueChanged.AddListener(panel.OnControlOpacityChanged);
        RectTransform gp = Ui("GooglePlay", content);
        var gpPanel = gp.gameObject.AddComponent<GooglePlayOptionsPanel>();
        gpPanel.signInButton = ButtonNamed("SignInButton", gp, gpPanel.OnSignIn).gameObject;
        gpPanel.signOutButton = ButtonNamed("SignOutButton", gp, gpPanel.OnSignOut).gameObject;
        // Sign-in and sign-out go to the GooglePlay sub-panel, but the save-game button calls the
        // options panel itself.
        gpPanel.saveGameButton = ButtonNamed("SaveGameButton", gp, panel.OnSaveGameButton).gameObject;
        ButtonNamed("ResetSaveButton", content, panel.OnResetSaveButton);
        ButtonNamed("TermsButton", content, panel.OnTermsConditionsButton);
        // The cast gives the conditional operator a single delegate type, because two method
        // groups have no common type on their own. With a menu the button calls OnBack; without
        // one (pause) it calls TogglePanel.
        ButtonNamed("BackButton", root, mainMenu != null ? (UnityEngine.Events.UnityAction)panel.OnBack : panel.TogglePanel);
        return panel;
    }

    static void Menu() {
        Persistent();
        MainCamera(false);
        RectTransform canvas = Canvas("MenuCanvas");

        RectTransform menuRoot = Ui("MainMenu", canvas, 1920, 1080);
        var menu = Panel<MainMenu>(menuRoot, MoveDirection.Down);
        // The menu panel's mainMenuPanel is its own root.
        menu.mainMenuPanel = menuRoot.gameObject;
        menu.audioMixer = mixer;
        menu.mainMusic = Sound("MenuMusic", 90);
        menu.playButton = ButtonNamed("PlayButton", menuRoot, menu.OnPlayPressed).GetComponent<Image>();
        // The OptionsExtras picture is the parent of the Options and Extras buttons, so hiding or
        // moving it affects both.
        menu.optionsExtrasButton = Picture("OptionsExtras", menuRoot);
        ButtonNamed("OptionsButton", menu.optionsExtrasButton.transform, menu.OnOptionsPressed);
        ButtonNamed("ExtrasButton", menu.optionsExtrasButton.transform, menu.OnExtrasPressed);
        ButtonNamed("QuitButton", menuRoot, menu.OnQuitPressed);

        // menuRoot is passed as mainMenu, so this options panel's back button calls OnBack rather
        // than TogglePanel.
        menu.optionsPanel = Options("OptionsPanel", canvas, menuRoot.gameObject);

        RectTransform levelsRoot = Ui("LevelsPanel", canvas, 1920, 1080);
        var levels = Panel<LevelsPanel>(levelsRoot, MoveDirection.Left);
        levels.buttonContent = Ui("LevelButtons", levelsRoot, 600, 1000);
        levels.scrollbar = Ui("Scrollbar", levelsRoot).gameObject.AddComponent<Scrollbar>();
        levels.levelButtonPrefab = Engine.Prefab("LevelButton", b => {
            b.AddComponent<RectTransform>();
            b.AddComponent<Image>();
            b.AddComponent<Button>();
            Label("Title", b.transform);
            Label("Score", b.transform);
            Label("Bananas", b.transform);
            Picture("Lock", b.transform, "Lock");
        });
        RectTransform briefing = Ui("Briefing", levelsRoot, 1000, 1000);
        levels.briefingPanel = briefing.gameObject;
        levels.briefingTitle = Label("Title", briefing);
        levels.briefingDescription = Label("Description", briefing);
        levels.objectiveLayout = ObjectiveList("ObjectiveLayout", briefing);
        ButtonNamed("PlayButton", briefing, levels.OnPlayPressed);
        // The levels panel is hidden before the menu is shown.
        ButtonNamed("BackButton", levelsRoot, () => { levels.Hide(true); menu.Show(true); });
        menu.levelsPanel = levels;

        RectTransform extrasRoot = Ui("ExtrasPanel", canvas, 1920, 400);
        var extras = Panel<ExtrasPanel>(extrasRoot, MoveDirection.Up);
        extras.mainMenu = menu;
        menu.extrasPanel = extras;

        RectTransform skinsRoot = Ui("ZeppelinPanel", canvas, 1920, 1080);
        var skins = Panel<ZeppelinPanel>(skinsRoot, MoveDirection.Left);
        skins.extrasPanel = extras;
        RectTransform grid = Ui("SkinLayout", skinsRoot, 1500, 700);
        // With 400 by 200 cells in a 1500 by 700 rect and no spacing set, three columns (1200) and
        // three rows (600) fit. A fourth column would need 1600.
        Add<GridLayoutGroup>(grid.gameObject, l => l.cellSize = new Vector2(400, 200));
        skins.skinElement = Engine.Prefab("SkinElement", e => {
            e.AddComponent<RectTransform>();
            Label("Title", e.transform);
            Picture("Preview", e.transform);
            Label("Description", Picture("Panel", e.transform).transform);
            ButtonNamed("UseButton", e.transform);
            e.AddComponent<ZeppelinSkinElement>();
        });
        ButtonNamed("BackButton", skinsRoot, skins.OnBackPressed);
        // The same skins panel is referenced by both the menu and the extras panel.
        menu.zeppelinPanel = skins;
        extras.zeppelinPanel = skins;

        RectTransform infoRoot = Ui("PowerupInfoPanel", canvas, 1920, 1080);
        infoRoot.gameObject.AddComponent<CanvasGroup>();
        Ui("PowerupContent", Ui("PowerupScrollView", infoRoot));
        // The powerup info panel is added directly rather than through Panel, so it gets no slide
        // direction or slide sound. It relies on the CanvasGroup added above.
        var info = Add<PowerupInfoPanel>(infoRoot.gameObject, p => {
            p.rowHeight = 100;
            p.rowPrefab = Engine.Prefab("PowerupInfoRow", r => {
                r.AddComponent<RectTransform>();
                Label("Title", r.transform);
                RectTransform rowInfo = Ui("Info", r.transform);
                Picture("Icon", rowInfo);
                Label("Description", rowInfo);
                r.AddComponent<PowerupInfoRow>();
            });
        });
        ButtonNamed("BackButton", infoRoot, info.Hide);
        // The panel starts inactive, after all its children and the Back button exist.
        infoRoot.gameObject.SetActive(false);
        extras.powerupInfoPanel = info;

        // The extras buttons are made last, after the zeppelin and powerup panels they lead to are
        // assigned.
        ButtonNamed("ZeppelinsButton", extrasRoot, extras.OnZeppelinsPressed);
        ButtonNamed("PowerupsButton", extrasRoot, extras.OnPowerupsPressed);
        ButtonNamed("BackButton", extrasRoot, extras.OnBackPressed);
    }
}
