/*
 * Completes the first time the game's score reaches targetScore, then unsubscribes so it cannot
 * complete again.
 */
using UnityEngine;

public class ScoreObjective : LevelObjective 
{
	public int targetScore;
	
	public void Start()
	{
		GameController.instance.onScoreChanged += OnScoreChanged;
	}
	
	public void OnScoreChanged(int score)
	{
		if (score >= targetScore)
		{
			ObjectiveComplete();
			
			GameController.instance.onScoreChanged -= OnScoreChanged;
		}
	}
	
	public void OnDestroy()
	{
		if (GameController.instance != null)
			GameController.instance.onScoreChanged -= OnScoreChanged;
	}
}
