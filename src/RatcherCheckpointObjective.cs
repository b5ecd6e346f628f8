/*
 * Completes when a checkpoint event of the configured type arrives, then stops listening. A null
 * checkpointObject accepts any object of that type; otherwise the objects must match.
 */
using UnityEngine;

public class RatcherCheckpointObjective : LevelObjective
{
	public RatcherCheckpointType type;
	public GameObject checkpointObject;

	public void Start() 
	{
		Events.instance.AddListener<RatcherCheckpointEvent>(OnCheckpoint);
	}
	
	public void OnDestroy()
	{
		if (Events.instance != null)
			Events.instance.RemoveListener<RatcherCheckpointEvent>(OnCheckpoint);
	}

	public void OnCheckpoint(RatcherCheckpointEvent e)
	{
		if (e.type == type)
		{
			if (checkpointObject == null || e.checkpointObject == checkpointObject)
			{
				ObjectiveComplete();
				Events.instance.RemoveListener<RatcherCheckpointEvent>(OnCheckpoint);
			}
		}
	}
}
