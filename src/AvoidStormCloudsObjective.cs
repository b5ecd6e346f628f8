/*
 * Completes the objective when the player enters the goal trigger, unless a cloud collision comes
 * first. Either way the goal trigger is disabled and destroyed and the cloud listener removed, so
 * whichever happens first decides the outcome.
 */
using UnityEngine;

public class AvoidStormCloudsObjective : LevelObjective {
	
	// Use this for initialization
	public void Start () {
		SetupGoalTrigger();
		Events.instance.AddListener<CloudCollisionEvent>(OnCloudCollision);
	}

	public void OnDestroy() {
		if (Events.instance != null)
			Events.instance.RemoveListener<CloudCollisionEvent>(OnCloudCollision);
	}
	
	public void OnTriggerEnter2D(Collider2D other){
		if(other.gameObject.CompareTag("Player")){
			ObjectiveComplete();
			goalTrigger.enabled = false;
			Object.Destroy(goalTrigger);
			Events.instance.RemoveListener<CloudCollisionEvent>(OnCloudCollision);
		}
	}

	/// <summary>
	/// A cloud hit makes the goal unreachable without ever calling ObjectiveComplete.
	/// </summary>
	public void OnCloudCollision(CloudCollisionEvent e) {
		goalTrigger.enabled = false;
		Object.Destroy(goalTrigger);
		Events.instance.RemoveListener<CloudCollisionEvent>(OnCloudCollision);
	}
}
