using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A level's leaderboard with three tabs: all players around the player, friends, and the top
/// ten. Rows show rank, name and score; the player's own row is highlighted.
/// </summary>
public class LeaderboardPanel : MonoBehaviour
{
	public GameObject rowPrefab;
	public RectTransform content;
	public Text emptyText;
	public Color playerColor = Color.yellow;

	private int level;
	private SocialManager.LeaderboardScope scope = SocialManager.LeaderboardScope.All;
	private int lastRequest;

	public void Show(int levelNumber)
	{
		level = levelNumber;
		gameObject.SetActive(true);
		Load();
	}

	public void OnAllTab()
	{
		scope = SocialManager.LeaderboardScope.All;
		Load();
	}

	public void OnFriendsTab()
	{
		scope = SocialManager.LeaderboardScope.Friends;
		Load();
	}

	public void OnTopTab()
	{
		scope = SocialManager.LeaderboardScope.Top;
		Load();
	}

	public void OnClose()
	{
		gameObject.SetActive(false);
	}

	void Load()
	{
		foreach (Transform row in content)
		{
			Destroy(row.gameObject);
		}
		emptyText.gameObject.SetActive(false);
		int request = ++lastRequest;
		GameController.instance.Social.GetScores(level, scope, (success, scores) => {
			// An answer to an earlier tab or level, or to a panel since destroyed, is dropped.
			if (this == null || request != lastRequest)
			{
				return;
			}
			// An empty board comes back as null.
			emptyText.gameObject.SetActive(scores == null);
			if (scores == null)
			{
				return;
			}
			foreach (SocialManager.Score score in scores)
			{
				GameObject row = Instantiate(rowPrefab);
				row.transform.SetParent(content, false);
				Text rank = row.transform.Find("Rank").GetComponent<Text>();
				Text name = row.transform.Find("Name").GetComponent<Text>();
				Text points = row.transform.Find("Score").GetComponent<Text>();
				rank.text = score.rank.ToString();
				name.text = score.name ?? string.Empty;
				points.text = score.score;
				if (score.isPlayer)
				{
					rank.color = name.color = points.color = playerColor;
				}
			}
		});
	}
}
