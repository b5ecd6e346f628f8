/*
 * Keeps a kill race score between the player and the apes. Both death events add a point to the
 * player for bomb damage and to the apes for animal damage. When the player enters the goal
 * trigger, the objective completes with a win only if the player leads, and then it stops
 * listening.
 */
using UnityEngine;

public class KillCountRaceObjective : LevelObjective 
{
	public GUIText scoreText;
	
	int playerScore;
	int othersScore;
	
	public void Start()
	{
		playerScore = 0;
		othersScore = 0;
		scoreText.text = "You: 0\nApes: 0";
		
		Events.instance.AddListener<TargetDeadEvent>(OnTargetDead);
		Events.instance.AddListener<ThingDeadEvent>(OnThingDead);
		SetupGoalTrigger();
	}
	
	public void OnDestroy()
	{
		if (Events.instance != null)
		{
			Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
			Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
		}
	}
	
	public void OnTargetDead(TargetDeadEvent e)
	{
		// Ignore trees
		if (e.target.CompareTag("tree")) return;
		
		// Any damage type other than Bomb or Animal adds no point, but the text is still
		// rewritten.
		if (e.damage.type == DamageType.Bomb)
			playerScore++;
		else
		if (e.damage.type == DamageType.Animal)
			othersScore++;
		
		scoreText.text = "You: " + playerScore + "\nApes: " + othersScore;
	}
	
	/// <summary>
	/// Same scoring as OnTargetDead, but with no tree check.
	/// </summary>
	public void OnThingDead(ThingDeadEvent e)
	{
		if (e.damage.type == DamageType.Bomb)
			playerScore++;
		else
		if (e.damage.type == DamageType.Animal)
			othersScore++;
		
		scoreText.text = "You: " + playerScore + "\nApes: " + othersScore;
	}
	
	public new void OnTriggerEnter2D (Collider2D other) {
		if (other.gameObject.CompareTag("Player"))
		{
			// A tie counts as a failure, so the player must lead strictly.
			if (playerScore > othersScore)
				scoreText.text = "You win!";
			else
				scoreText.text = "You failed.";
			
			ObjectiveComplete();
			Destroy(goalTrigger);
			Events.instance.RemoveListener<TargetDeadEvent>(OnTargetDead);
			Events.instance.RemoveListener<ThingDeadEvent>(OnThingDead);
		}
	}
}
