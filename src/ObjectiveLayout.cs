/*
 * Builds and fills five objective rows from a prefab, laid out top to bottom inside this panel,
 * with an optional child named BossObjectiveRow that replaces them on boss levels. Initialize must
 * run first, because every other method reads the rows array it creates. SetLevelData then fills
 * thumbnails and text, and SetBananas marks which objectives are met, either all at once or one
 * after another with a pause after each set banana.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ObjectiveLayout : MonoBehaviour {
    public GameObject rowPrefab;
    private GameObject bossRow;

    private AudioClip bananaSplatSound;

    private const float verticalSpacing = 10;
    private GameObject[] rows;

    private const float panelPadding = 2;
    private const float horizontalPadding = 10;

    public void Initialize(AudioClip bananaSound = null)
    {
        // The boss row is optional; when it is absent, bossRow stays null, which SetLevelData and
        // SetBananas check.
        var child = transform.Find("BossObjectiveRow");
        if (child != null) {
            bossRow = child.gameObject;
            bossRow.SetActive(false);
        }
        
        bananaSplatSound = bananaSound;
        
        rows = new GameObject[5];
        RectTransform parentRect = GetComponent<RectTransform>();

        for (int i = 0; i < 5; ++i) {
			rows[i] = Instantiate(rowPrefab);
            // Passing false keeps the prefab's local layout values rather than its world position,
            // so LayoutRows works in parent space.
            rows[i].transform.SetParent(parentRect, false);
        }

        LayoutRows();
    }

    public void SetBoss()
    {
        bossRow.SetActive(true);
        for (int i = 0; i < 5; i++) {
            rows[i].gameObject.SetActive(false);
        }
    }
    
    public void SetBossBananas(bool isSet)
    {
        bossRow.GetComponent<ObjectiveRow>().SetBossBananas(isSet);
    }
    
    public void SetLevelData(LevelDescription level)
    {
        if (bossRow != null) {
            bossRow.SetActive(false);
        }
        
        for (int i = 0; i < 5; ++i) {
            var row = rows[i].GetComponent<ObjectiveRow>();
            row.gameObject.SetActive(true);
			row.Thumbnail = level.objectiveThumbnails[i];
            // The fifth row shows the score objective, formatting a localized template with
            // scoreObjectiveValue; rows 0 to 3 use objectiveDescriptions as localization keys.
            if (i == 4) {
                string localized = SmartLocalization.LanguageManager.Instance.GetTextValue("Level.ScoreObjective");
                row.Description = string.Format(localized, level.scoreObjectiveValue);
            } else {
				row.Description = SmartLocalization.LanguageManager.Instance.GetTextValue(level.objectiveDescriptions[i]);
            }
			
			row.BananaSplatSound = bananaSplatSound;
            
            row.SetBanana(false, false);
        }
    }

    public void SetBananas(bool[] bananas, bool animated = false)
    {
        // While the boss row is showing, only bananas[0] is read, and the five normal rows are
        // left untouched.
        if (bossRow != null && bossRow.activeSelf) {
            bossRow.GetComponent<ObjectiveRow>().SetBossBananas(bananas[0]);
            return;
        }
        if (animated) {
            StartCoroutine(SetBananasAnimated(bananas));
        } else {
            for (int i = 0; i < 5; ++i) {
                var row = rows[i].GetComponent<ObjectiveRow>();
                row.SetBanana(bananas[i], false);
            }
        }
    }

    IEnumerator SetBananasAnimated(bool[] bananas)
    {
        for (int i = 0; i < 5; i++) {
            var row = rows[i].GetComponent<ObjectiveRow>();
            row.SetBanana(bananas[i], true);
            // Only set bananas add a 0.4 s pause, so three set bananas take about 1.2 s, while
            // unset ones resolve with no wait.
            if (bananas[i] == true) {
                yield return new WaitForSeconds(0.4f);
            }
        }
    }

    private void LayoutRows()
    {
        RectTransform parentRect = GetComponent<RectTransform>();

        float top = 0;

        // Each slot is a fifth of the panel height, and the row inside it is 10 shorter: a panel
        // 300 tall gives 60 per slot and rows 50 tall, with slot tops at 0, -60, -120 and so on.
        float perRowHeight = parentRect.rect.height / 5;

        float rowHeight = perRowHeight - verticalSpacing;
        
        for (int i = 0; i < 5; ++i) {
            ObjectiveRow row = rows[i].GetComponent<ObjectiveRow>();
            RectTransform rowRect = rows[i].GetComponent<RectTransform>();
            rowRect.sizeDelta = new Vector2(rowRect.sizeDelta.x, rowHeight);
            // x is half the parent width and y is the slot top minus half the row height, which
            // centres the row vertically in its slot.
            rowRect.anchoredPosition = new Vector2(parentRect.rect.width * 0.5f, top - rowRect.rect.height * 0.5f);

            row.thumbPanel.sizeDelta = new Vector2(rowHeight, rowHeight);
            row.thumbPanel.anchoredPosition = Vector2.zero;

            // A negative sizeDelta makes the child smaller than its anchor area, here by 4 in each
            // dimension.
            row.thumbnail.sizeDelta = new Vector2(-panelPadding * 2, -panelPadding * 2);

            row.bananaPanel.sizeDelta = new Vector2(rowHeight, rowHeight);
            row.bananaPanel.anchoredPosition = Vector2.zero;
            row.banana.sizeDelta = new Vector2(-12, -12);

            // The description width is the row width minus two square panels of rowHeight and 20
            // more; it is placed right of the thumbnail panel plus 10 padding.
            row.descriptionPanel.sizeDelta = new Vector2(rowRect.rect.width - 2 * row.thumbPanel.sizeDelta.x - 20, rowHeight);
            row.descriptionPanel.anchoredPosition = new Vector2(row.thumbPanel.rect.width + horizontalPadding, 0);

            top -= perRowHeight;
        }
    }
}
