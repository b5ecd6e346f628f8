using UnityEngine;

/* File containg other game Events that don't warrant a file on their own
 * 
 */

public class AnimalFreeEvent : GameEvent
{
    /// <summary>
    /// The freed animal's GameObject, raised when it starts running.
    /// </summary>
    public GameObject animal;
}
