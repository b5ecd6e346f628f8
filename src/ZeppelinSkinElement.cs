/*
 * One cell of the skin grid. Start finds its child text, image and button components by path. The
 * write-only properties push a title, preview sprite, localized description and status onto them.
 * Because the setters use the fields filled in Start, they must only be called after Start has
 * run.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZeppelinSkinElement : MonoBehaviour
{
    /// <summary>
    /// Status decides whether the Use button responds and which tint is applied.
    /// </summary>
    public enum ElementStatus { Locked, Unlocked, Active };
    static readonly Color lockedColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
    static readonly Color unlockedColor = new Color(0.95f, 0.89f, 0.83f, 1.0f);
    static readonly Color activeColor = new Color(0.88f, 0.61f, 0.078f, 1.0f);

    Text title;
    Image preview;
    Text description;
    Button useButton;
    Image border;

    public void Start()
    {
        title = this.transform.Find("Title").GetComponent<Text>();
        preview = this.transform.Find("Preview").GetComponent<Image>();
        description = this.transform.Find("Panel/Description").GetComponent<Text>();
        useButton = this.transform.Find("UseButton").GetComponent<Button>();
        border = this.transform.Find("Panel").GetComponent<Image>();

    }

    public string Title
    {
        set {  title.text = value; }
    }

    public Sprite PreviewImage
    {
        set { preview.sprite = value; }
    }

    public string Description
    {
        // The value is treated as a localization key and replaced with its translated text.
        set { description.text = SmartLocalization.LanguageManager.Instance.GetTextValue(value); }
    }

    public ElementStatus Status
    {

        set {
            // Only an unlocked skin can be selected. A locked or already-active skin disables the
            // button and shares its colour across the title, border and description.
            switch (value)
            {
                case ElementStatus.Locked:
                    useButton.interactable = false;
                    title.color = ZeppelinSkinElement.lockedColor;
                    border.color = ZeppelinSkinElement.lockedColor;
                    description.color = ZeppelinSkinElement.lockedColor;
                    break;
                case ElementStatus.Unlocked:
                    useButton.interactable = true;
                    title.color = ZeppelinSkinElement.unlockedColor;
                    border.color = ZeppelinSkinElement.unlockedColor;
                    description.color = ZeppelinSkinElement.unlockedColor;
                    break;
                case ElementStatus.Active:
                    useButton.interactable = false;
                    title.color = ZeppelinSkinElement.activeColor;
                    border.color = ZeppelinSkinElement.activeColor;
                    description.color = ZeppelinSkinElement.activeColor;
                    break;
            }
        }
    }
}
