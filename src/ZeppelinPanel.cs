/*
 * Skin-selection panel. Start lays out a three-row grid and instantiates six skin elements. Each
 * element's Use button stores that skin's id in the settings and refreshes every element. Show
 * refreshes the elements before sliding in. The back action saves settings and hands over to the
 * extras panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZeppelinPanel : SlidablePanel
{
	public ExtrasPanel extrasPanel;
	public GameObject skinElement;
    private ZeppelinSkinData skins;

    public override void Start()
    {
        base.Start();
        SetupGrid();
    }

    private void SetupGrid()
    {
        RectTransform gridRT = (RectTransform)this.transform.Find("SkinLayout");
        GridLayoutGroup layout = gridRT.GetComponent<GridLayoutGroup>();
        // Leftover height after three rows is split in quarters for the top padding and the row
        // gaps. For a 900-high grid with 250-high cells, extra = 150, padding = 37 (integer
        // division after the cast) and spacing = 37.5.
        float extraSpace = gridRT.rect.size.y - layout.cellSize.y*3;
        layout.padding = new RectOffset(0, 0, (int)extraSpace/4, 0);
        layout.spacing = new Vector2(layout.spacing.x, extraSpace/4);

        AudioSource buttonSound = GameObject.Find("ButtonSound").GetComponent<AudioSource>();

        skins = (Resources.Load("ZeppelinSkins") as ZeppelinSkinData);
        // Assumes the skin asset has at least six entries, since index i is used into
        // zeppelinSkins.
        for (int i = 0; i < 6; i++)
        {
            GameObject go = Instantiate(skinElement);
            go.transform.SetParent(gridRT, false);

            // A fresh copy per iteration gives each listener its own index instead of the shared
            // loop variable.
            int id = i;
            Button useButton = go.transform.Find("UseButton").GetComponent<Button>();
            useButton.onClick.AddListener(() => OnUseButton(id));
            useButton.onClick.AddListener(() => buttonSound.Play());
        }
    }

    public void OnBackPressed()
    {
        GameController.instance.settings.SaveGame();
        Hide(true);
        extrasPanel.Show(true);
    }

    public void OnUseButton(int index)
    {
        GameController.instance.settings.ZeppelinSkin = skins.zeppelinSkins[index].id;
        UpdateElements();
    }

    public override void Show(bool animated = true)
    {
        // Refreshing first means the panel is current as it becomes visible.
        UpdateElements();
        base.Show(animated);
    }

    private void UpdateElements()
    {
        Transform gridRT = this.transform.Find("SkinLayout");
        SettingsHandler settings = GameController.instance.settings;
        string activeSkin = settings.ValidateZeppelinSkin(skins);
        for (int i = 0; i < 6; i++)
        {
            ZeppelinSkin skin = skins.zeppelinSkins[i];
            // Child i matches skin i because SetupGrid parented the elements in that order.
            ZeppelinSkinElement element = gridRT.GetChild(i).GetComponent<ZeppelinSkinElement>();
            element.Title = skin.title;
            element.PreviewImage = skin.skin;
            
            ZeppelinSkinElement.ElementStatus status;
            if (settings.IsZeppelinSkinUnlocked(skin))
            {
                element.Description = skin.description;
                status = ZeppelinSkinElement.ElementStatus.Unlocked;
            }
            else
            {
                element.Description = skin.unlockDescription;
                status = ZeppelinSkinElement.ElementStatus.Locked;
            }
            // An active skin overrides the locked or unlocked state, but it keeps the description
            // chosen above.
            element.Status = (skin.id == activeSkin) ? ZeppelinSkinElement.ElementStatus.Active : status;
        }

    }
}
