/*
 * Displays one objective as a thumbnail, localized text and a banana marker that shows whether the
 * objective is met. Awake binds the child RectTransforms by path, with the thumbnail part
 * optional. SetBanana and SetBossBananas swap the sprite and tint the panel backgrounds. An
 * animated set banana scales down from three times its size, and BananaComplete then plays the
 * splat sound, tints the row and shakes it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ObjectiveRow : MonoBehaviour {
    public RectTransform thumbPanel; 
    public RectTransform thumbnail;
	
	public Sprite Thumbnail {
		get {
			return thumbnail.GetComponent<Image>().sprite;
		}
		set {
			thumbnail.GetComponent<Image>().sprite = value;
		}
	}
	
    public RectTransform descriptionPanel;
    public RectTransform description;
	
	public string Description {
		get {
			return description.GetComponent<Text>().text;
		}
		set {
			description.GetComponent<Text>().text = value;
		}
	}

    public RectTransform bananaPanel;
    public RectTransform banana;
    
    public Sprite setBananaIcon;
    public Sprite unsetBananaIcon;
    public Color bananaSetColor;
    public Color bananaUnsetColor;

    private AudioClip bananaSplatSound;
	
	public AudioClip BananaSplatSound {
		set {
			bananaSplatSound = value;
		}
	}

    public void Awake() {
        // levels version no thumb panel
        var tp = transform.Find("ThumbPanel");
        if (tp != null) {
            thumbPanel = transform.Find("ThumbPanel").GetComponent<RectTransform>();
            thumbnail = transform.Find("ThumbPanel/Thumbnail").GetComponent<RectTransform>();
        }
        descriptionPanel = transform.Find("DescriptionPanel").GetComponent<RectTransform>();
        description = transform.Find("DescriptionPanel/Description").GetComponent<RectTransform>();

        bananaPanel = transform.Find("BananaPanel").GetComponent<RectTransform>();
        banana = transform.Find("BananaPanel/Banana").GetComponent<RectTransform>();
    }

    public void SetBossBananas(bool isSet)
    {
        // Every child of bananaPanel gets the sprite, not just banana, so several banana images on
        // a boss row change together.
        foreach (Transform b in bananaPanel) {
            var im = b.GetComponent<Image>();
            im.sprite = isSet ? setBananaIcon: unsetBananaIcon;
        }
        SetColor(isSet ? bananaSetColor : bananaUnsetColor);
    }

    /// <summary>
    /// Shows the banana as set or unset; animated, a set banana drops in and BananaComplete
    /// colours and shakes the row when it lands.
    /// </summary>
    public void SetBanana(bool isSet, bool animated)
    {
        // An unset banana is hidden, so its unset sprite only matters once the banana is shown.
        banana.gameObject.SetActive(isSet);
        banana.GetComponent<Image>().sprite = isSet ? setBananaIcon : unsetBananaIcon;
        if (animated && isSet) {
            // For animated set bananas the row colour is left unchanged here; BananaComplete
            // applies it when the 0.3 s scale from 3 to 1 ends.
            banana.localScale = new Vector3(3f, 3f, 1f);
            banana.DOScale(Vector3.one, 0.3f).SetEase(Ease.InQuad).OnComplete(BananaComplete);
        } else {
            SetColor(isSet ? bananaSetColor : bananaUnsetColor);
        }
    }

    private void SetColor(Color c)
    {
        if (thumbPanel != null) {
            thumbPanel.GetComponent<Image>().color = c;
        }
        descriptionPanel.GetComponent<Image>().color = c;
        bananaPanel.GetComponent<Image>().color = c;
    }

    private void BananaComplete()
    {
        // No sound plays when BananaSplatSound was never given; ObjectiveLayout passes whatever
        // clip Initialize received, which defaults to null.
        if (bananaSplatSound != null) {
            var source = AudioController.instance.Play(bananaSplatSound, null);
            source.volume = 0.75f;
            source.pitch = 0.75f;
        }
        // The banana's active state is read when the animation completes, so a SetBanana(false)
        // call during the drop ends with the unset colour.
        SetColor(banana.gameObject.activeSelf ? bananaSetColor : bananaUnsetColor);
        transform.DOShakePosition(0.2f, 7, 20).SetEase(Ease.OutBounce);
        transform.DOShakeRotation(0.2f, 2, 15);
    }	
}
