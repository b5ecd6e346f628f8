using UnityEngine;
using UnityEngine.Serialization;


/// <summary>
/// Base class for all objectives, this is a Mono class so it can run Update() logic,
/// but should be placed as a prefab and not directly on the Level object
/// Also can define dialogue as part of the objective prefab, so it can show speechbubbles independendtly
/// of everything else
/// </summary>
public abstract class LevelObjective : MonoBehaviour
{
    [FormerlySerializedAs("objectiveId")]
    [Tooltip("Use id 0-4 for banana objectives, 5+ for dialogue-only objectives")]
    public int id = -1;
    public string description;
    public bool awardsBanana;

    // Stuff common to objectives with a trigger volume
    public GameObject goalObject;
    protected EdgeCollider2D goalTrigger;

    virtual protected void SetupGoalTrigger()
    {
        // Without a goalObject no collider is added and goalTrigger stays null.
        if (goalObject != null)
        {
            gameObject.layer = LayerMask.NameToLayer("Level");
            goalTrigger = gameObject.AddComponent<EdgeCollider2D>();

            Vector2[] points = new Vector2[2];
            // Vertical line at the goal's x from y -50 to 50, so crossing that x anywhere in that
            // height range hits it.
            points[0] = new Vector2(goalObject.transform.position.x, -50);
            points[1] = new Vector2(goalObject.transform.position.x, 50);
            goalTrigger.points = points;

            // A trigger reports overlaps without blocking movement.
            goalTrigger.isTrigger = true;
        }
    }

    virtual protected void ObjectiveComplete()
    {
        LevelObjectiveEvent objectiveEvent = new LevelObjectiveEvent();
        objectiveEvent.objective = this;

        Events.instance.Raise(objectiveEvent);
    }
}
