/*
 * Counts balloons popped by the zeppelin and completes once the count reaches numberOfBalloons.
 * The test runs after the increment, so a count of zero still needs one pop.
 */
using UnityEngine;

public class PopBalloonsObjective : LevelObjective 
{
	public int numberOfBalloons;
	
	private int balloonsPopped;
	
	public void Start()
	{
		Events.instance.AddListener<BalloonPoppedEvent>(OnBalloonPopped);
	}
	
	public void OnDestroy()
	{
		if (Events.instance != null)
			Events.instance.RemoveListener<BalloonPoppedEvent>(OnBalloonPopped);
	}
	
	public void OnBalloonPopped(BalloonPoppedEvent e)
	{
		if (!e.poppedByZeppelin)
			return;
			
		balloonsPopped ++;
		
		if (balloonsPopped >= numberOfBalloons)
		{
			ObjectiveComplete();
			Events.instance.RemoveListener<BalloonPoppedEvent>(OnBalloonPopped);
		}
	}
}
